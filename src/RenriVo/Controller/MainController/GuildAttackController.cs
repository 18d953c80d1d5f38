/*
 * Runs one guild war attack as a battle mode. ActivateInterval rebuilds both players' data from
 * server dictionaries, builds the defender's base, heroes and guardians, and opens the HUD in a
 * scouting phase where Deploy and DeployHero refuse everything. EnterAttackMode starts the battle
 * phase and a game-time countdown whose expiry calls EndBattle; the first successful deploy also
 * schedules the server attack-start request. EndBattle runs once per activation: it decides the
 * result, shows the result window, saves the replay and asks the server for final rewards, which
 * ResponseAttackResult applies. Exit tears the scene down and reloads either the guild war map or,
 * after an error, build mode. Shared flags and two differently keyed TimerManager entries carry
 * state between these steps, and Init resets them on each activation.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;

using RenriVo.AssistantSystem.J;
using LocalizationSystem;
using RenriVo.Base;
using RenriVo.Manager;
using RenriVo.GUI;
using RenriVo.GUI.Hud;
using RenriVo.GUI.Windows;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Popup;
using RenriVo.GUI.WhiteInOut;
using Player;
using Player.Bg;
using Player.Troop;
using Player.Product;
using Player.Replay;
using Player.Hero;
using Player.Boosting;
using Player.Guild;

namespace RenriVo.Controller.MainController
{
    /// <summary>
    /// The attacker is always myPlayerData and the defender is that data's enemyPlayerData, which
    /// ActivateInterval links in both directions. Most per-battle fields are reset by Init, which
    /// ActivateInterval calls before loading anything.
    /// </summary>
    public class GuildAttackController : BattleController
    {
        private float				lastPauseTime = 0;
		/// <summary>
		/// Set only by EnterAttackMode and cleared by Init. Deploy and DeployHero return false
		/// while it is false, so nothing can be placed during the scouting phase.
		/// </summary>
		private bool 				_startAttack = false;
		/// <summary>
		/// Latch for FirstDeploy, so the attack-start request timer is scheduled once per
		/// activation no matter how many units are placed; Init clears it.
		/// </summary>
		private bool 				_isFirsetDeploy = false;
		
		/// <summary>
		/// Resource path of the hero selection marker. When it is empty, NormalUI creates no marker
		/// and SetHeroSelectEffect returns early on every call.
		/// </summary>
		[GameObjectWeakRef]
		public string 				heroSelectionPrefabRes;
		private GameObject			_heroSelectionEffect;
		
		/// <summary>
		/// Reset to false by Init and Deactivate. OnDeployButtonClick reads it to decide whether
		/// pressing a hero button arms hero deployment or clears the troop selection.
		/// </summary>
		public bool					isHeroDeployed { get; private set; }
		private List<HeroObject>	_presetHeroObjects = new List<HeroObject>();
		/// <summary>
		/// Tombs that CreateTomb added to the defender's map during this battle. Init clears the
		/// list, so it only holds the current battle's tombs.
		/// </summary>
		public List<BgObject>		newTombsCreated = new List<BgObject>();
		/// <summary>
		/// Both air shares are whole percentages, with -1 meaning not computed yet.
		/// EndBattleCoroutine sends the analytics event only when both are 0 or more, so a battle
		/// with no trained or no deployed capacity sends nothing.
		/// </summary>
		private int 				_deployedAirRate = -1;
		private int 				_trainedAirRate = -1;
		/// <summary>
		/// The base deploy logic reads these three through GetDeployProductType and
		/// GetDeployTroopType. OnDeployButtonClick and SetDeployTroopType write them; NONE means a
		/// tap places nothing.
		/// </summary>
		private ProductType			_toBeDeployProductType = ProductType.TROOP;
		private TroopType			_selectedButtonTroopType = TroopType.NONE;
		private TroopType			_toBeDeployTroopType = TroopType.NONE;
		
		/// <summary>
		/// Buttons for the player's own troops and for preset troops, keyed by troop type so
		/// UpdateTroopUI and OnDeployButtonClick can look them up. CreateTroopDeployUI clears and
		/// refills both.
		/// </summary>
		private Dictionary<TroopType, RenriVo.GUI.Components.AttackDeployButton> _deployButtons = new Dictionary<TroopType, RenriVo.GUI.Components.AttackDeployButton>();
		private Dictionary<TroopType, RenriVo.GUI.Components.AttackDeployButton> _presetDeploybuttons = new Dictionary<TroopType, RenriVo.GUI.Components.AttackDeployButton>();
		/// <summary>
		/// One button per hero in heroObjectsInHeroTemple, at the same index. OnDeployButtonClick
		/// indexes it with that list's count, so the two must stay the same length.
		/// </summary>
		private List<RenriVo.GUI.Components.AttackDeployButton>	_heroDeployButton = new List<RenriVo.GUI.Components.AttackDeployButton>();

		/// <summary>
		/// Reward data from the server's attack-end response. It stays null until
		/// ResponseAttackResult gets a zero error code and a non-null payload, and Init resets it.
		/// </summary>
		public GuildAttackResultServerParam attackResult{get;private set;}
		/// <summary>
		/// Server timestamp taken in CreateEnemyPlayerData, as the enemy data is built; Init sets
		/// it back to 0.
		/// </summary>
		public long battleStartTime{get; private set;}
		private GuildAttackHud	_GuildWarUI;
		
		/// <summary>
		/// When true, EndBattleCoroutine skips its 1.5 second pause. ConfirmEndBattleInPopup sets
		/// it and Init clears it.
		/// </summary>
		public bool isEndImmediately { get; set; }

		/// <summary>
		/// Key of the real-time scouting countdown. It differs from the key GetAttackStartTimerKey
		/// returns, so the scouting timer and the attack-start request timer never replace each
		/// other.
		/// </summary>
		private string attackStartTimerKey = "AttackStart";
        /// <summary>
        /// Key of the game-time battle countdown that ShowRemainEndBattleTime creates; its expiry
        /// calls EndBattle.
        /// </summary>
        private string attackEndTimerKey = "AttackEnd";

		/// <summary>
		/// Last scouting value written to the label. ShowRemainReconTime compares against it so the
		/// text is rebuilt only when the remaining time changes, not every frame.
		/// </summary>
		private long				oldRemainedTime;
		/// <summary>
		/// The target is either a guild town type or a protector slot, set from outside.
		/// guildWarMapPos and GuildWarAttackVisitEnd turn whichever one is not NONE into a map
		/// position, and a town type also selects the fort map bounds and the guardian logic.
		/// </summary>
		private GuildTownType		_guildTownType;
		private ProtectorSlot		_protectorSlot;
		private long				_guildUid;
		private int					_guildHeroIndex;
		
        /// <summary>
        /// Yields from the live list as the caller enumerates, so nothing is copied; adding to or
        /// removing from _presetHeroObjects during that enumeration makes the list enumerator
        /// throw.
        /// </summary>
        public IEnumerable<HeroObject> presetHeroObjects
        {
            get
            {
                foreach (var presetHeroObject in _presetHeroObjects)
                {
                    yield return presetHeroObject;
                }
            }
        }

      
		
		public bool startAttack
		{
			get
			{
				return _startAttack;
			}
		}
        
        /// <summary>
        /// Always true in this mode. What actually gates deployment here is _startAttack in Deploy
        /// and DeployHero and the defender's per-tile check.
        /// </summary>
        protected override bool IsDeployAllowed()
        {
            return true;
        }

        /// <summary>
        /// Asks the defender's map, whose deployable area ActivateInterval and AttackUI recompute
        /// through UpdateCanDeployArea.
        /// </summary>
        protected override bool IsDeployAllowedAtPos(Vector3 worldPos)
        {
            return GetDefender().bgData.CanDeploy(worldPos);
        }

        protected override bool IsDeployAllowedAtTile(IntVector2 tilePos)
        {
            return GetDefender().bgData.CanDeploy(tilePos);
        }

        protected override TroopType GetDeployTroopType()
        {
            return _toBeDeployTroopType;
        }

        protected override ProductType GetDeployProductType()
        {
            return _toBeDeployProductType;
        }
		
		private bool isEnemy;
		private bool isLock;

        public override PlayerData GetDefender()
        {
            return this.myPlayerData.enemyPlayerData;
        }

        protected override PlayerData GetAttacker()
        {
            return this.myPlayerData;
        }

        /// <summary>
        /// Turns a touch point into a spot where a unit may land, and returns Vector3.zero when
        /// there is no defender. On a forbidden tile while dragging, it tries the point shifted by
        /// the map's fixed offset for that tile and keeps it only if that spot is deployable. A
        /// trojan horse skips that correction. Separately, if the original tile holds an obstacle,
        /// the result is pushed one unit straight away from the obstacle's center.
        /// </summary>
        protected override Vector3 GetDeployablePosFromPos(TroopType deployTroopType, Vector3 pos)
        {
            Vector3 result = pos;

            PlayerData targetPlayerData = GetDefender();
            if (targetPlayerData == null)
            {
                return Vector3.zero;
            }

            IntVector2 tilePos = targetPlayerData.bgData.ConvertPosToTilePos(pos);

            // Without a drag, a forbidden tile keeps the raw point; what happens next is up to the
            // base deploy logic.
            if (!IsDeployAllowedAtTile(tilePos) && deployTroopType != TroopType.TROJANHORSE)
            {
                if (_fingerInput.isDragging)
                {
                    Vector3 possiblePos = pos + targetPlayerData.bgData.GetFixedPosition(tilePos);
                    if (this.IsDeployAllowedAtPos(possiblePos))
                    {
                        result = possiblePos;
                    }
                }
            }

            if (targetPlayerData.bgData.GetTile(tilePos.x, tilePos.y) is BgObstacle)
            {
                // The push uses the tile found from the original point, even when the drag
                // correction has already moved the result. For example, an obstacle centered at
                // (10,0,10) and a result of (11,0,10) give the direction (1,0,0), so the result
                // becomes (12,0,10).
                result += (result - targetPlayerData.bgData.GetTile(tilePos.x, tilePos.y).compBgTileObject.centerPoint).normalized * 1f;
            }

            return result;
        }
        
        /// <summary>
        /// No path correction is made in this mode; the point is returned unchanged.
        /// </summary>
        protected override Vector3 GetWalkablePos(Vector3 pos)
        {
            return pos;
        }

        protected override bool IsAllDeployed()
        {
            // True only when every troop is deployed and the number of deployed heroes equals the
            // number of heroes taken into battle. Preset troops are not counted here.
            return myPlayerData.troopData.isAllTroopObjectsDeployed && myPlayerData.heroData.deployedHeroObjectCount == heroObjectsInHeroTemple.Count;
        }
       

		public long guildUid
		{
			get
			{
				return _guildUid;
			}
			set
			{
				_guildUid = value;
			}
		}
		
		/// <summary>
		/// Becomes true when the scouting countdown fires ShowMoveToGuildWarMapPopup. Init clears
		/// it, and the setter allows outside code to change it.
		/// </summary>
		public bool isEndRecon
		{
			get{ return _isEndRecon;}
			set{_isEndRecon = value;}
		}
		/// <summary>
		/// The battle countdown value that ShowRemainEndBattleTime last read. It stops changing
		/// once uiMode leaves BATTLE.
		/// </summary>
		public long currentRemainingTime
		{
			get
			{
				return _currentRemainingTime;
			}
		}
		
		// 공제센터 습격할때 사용
		public GuildTownType guildTownType
		{
			get
			{
				return _guildTownType;
			}
			set
			{
				_guildTownType = value;
			}
		}

		//수호자 슬롯
		public ProtectorSlot guildProtectorSlot
		{
			get
			{
				return _protectorSlot;
			}
			set
			{
				_protectorSlot = value;
			}
		}
		
		/// <summary>
		/// A town type takes precedence over a protector slot, and 0 is returned when both are
		/// NONE. The value is the enum's integer: with no town and a slot whose value is 3, the
		/// result is 3.
		/// </summary>
		public int guildWarMapPos
		{
			get
			{
				int pos = 0;
				if(_guildTownType != GuildTownType.NONE)
				{
					pos = (int)_guildTownType;
				}
				else if(_protectorSlot != ProtectorSlot.NONE)
				{
					pos = (int)_protectorSlot;
				}
				return pos;
			}
		}
		
        //전투중단요청
        public void Retreat()
        {
            // Only the NORMAL and BATTLE states end the battle. In WIN, LOSE or any other state
            // the call does nothing, so a second retreat after the result screen is ignored.
            if (state == StateType.NORMAL)
            {                
                Main.instance.backButtonAction= null;
                this.EndBattle(null);
            }
            else if (state == StateType.BATTLE)
            {
                this.EndBattle(null);
            }
        }      

        /// <summary>
        /// _endBattleInvoked makes the body run once per activation, even though the battle timer,
        /// CheckGameOver, Retreat and the confirm popup can all reach it. The args parameter is
        /// ignored, which is what lets TimerManager call it directly. An active popup is dequeued
        /// first so it does not sit over the result.
        /// </summary>
        public void EndBattle(System.Object args)
        {
            if (_endBattleInvoked == false)
            {
				if (PopupManager.instance.IsPopupActive() == true)
	            {
	                PopupManager.instance.Dequeue();
	            }

                _endBattleInvoked = true;
                Main.instance.backButtonAction = null;
                base.StartCoroutine(EndBattleCoroutine());
            }
        }

        /// <summary>
        /// _winBattle is read here, so the result is fixed by whatever IsWin and CheckGameOver set
        /// before this point. The result UI is built before the replay is saved, and the server
        /// reward request comes after a one-frame yield.
        /// </summary>
        private IEnumerator EndBattleCoroutine()
        {
			NguiController.instance.ShowProgressDialog();
            ChangeAniStateBattleEnd(true);

			// Dropping the first-deploy timer means that, if the battle ends before the timer
			// fires, the attack-start request is never sent.
			if(TimerManager.instance.IsTimerExist(GetAttackStartTimerKey()))
			{
				TimerManager.instance.RemoveTimerItem( GetAttackStartTimerKey() );
			}			
            TimerManager.instance.speed = 1f;
            // The 1.5 second pause lets the battle-end animation play; a confirmed early end skips
            // it.
            if (this.isEndImmediately == false)
            {
                yield return new WaitForSeconds(1.5f);
            }
            this.RemovePresetTroops();
            myPlayerData.troopData.RemoveAllSummonedTroops();
			
			// On a defeat, every deployed troop is marked dead, so the snapshot of dead troops
			// taken below includes them.
			if(_winBattle == false) //패배시
			{
				foreach(TroopObject troop in myPlayerData.troopData.deployedTroopObjects)
				{
					troop.isAlive = false;
				}
			}

            if (_winBattle == true)
            {
                EventManager.instance.battleResult = EventManager.battleResultState.WIN;
            }
            else
            {
                EventManager.instance.battleResult = EventManager.battleResultState.LOSE;
            }

            // Donation troops are marked dead whatever the result.
            if (this.isDeployedDonationTroops == true)
            {
                for (int i = 0; i < this.deployedTroopObjectsInDonation.Count; i++)
                {
                    this.deployedTroopObjectsInDonation[i].isAlive = false;
                }
            }
            
            // The dead troops are captured before RestoreHealthyTroops runs, which rewrites the
            // same troop data.
            this.deadTroopObjects = myPlayerData.troopData.GetDeadDeployedTroopObjects();
            this.DestroyBgShot();
            this.DestroyTroopShot();

            // This runs on the data manager's player data, which ActivateInterval replaced with
            // this battle's myPlayerData.
            Main.instance.myPlayerDataManager.playerData.troopData.RestoreHealthyTroops();
            
            CreateBattleResultUI(_winBattle);

			ReplayManager.instance.StripHeroObjects();
            ReplayManager.instance.SaveRecords();
            yield return null;

            // The reward request is sent only while no mission table is set; ResponseAttackResult
            // handles its reply.
            if (currentMissionTable == null)
            {
                RequestAttackResult(new AttackResultDelegate(ResponseAttackResult));
            }
            
			// Any guild war status other than WAR2, including statuses outside WAR1 and WAR2, is
			// reported as DAY1.
			string day = "DAY1";
			switch(Main.instance.guildDataManager.guildWarStatus)
			{
				case GuildWarStatus.WAR1:
					day = "DAY1";
					break;

				case GuildWarStatus.WAR2:
					day = "DAY2";
					break;
			}
			
			// A town target is reported by its enum name and a protector-slot target as USER. With
			// neither set, nothing is tracked.
			if(guildTownType!=GuildTownType.NONE)
			{
				FiveRocksManager.instance.TrackGuildWarAttack(day, guildTownType.ToString());
			}
			else if(guildProtectorSlot != ProtectorSlot.NONE)
			{
				FiveRocksManager.instance.TrackGuildWarAttack(day, "USER");
			}

			// 출간률 체크
			int totalDeployedCapacity = 0;
			int airDeployedCapacity = 0;
			
			foreach(TroopObject deployedTroop in Main.instance.myPlayerDataManager.playerData.troopData.deployedTroopObjects)
			{
				if(deployedTroop.isDonationTroop == false)
				{
					totalDeployedCapacity += deployedTroop.troopProductTable.housingSpace;
					
					if(deployedTroop.troopProductTable.isGroundTroop == false)
					{
						airDeployedCapacity += deployedTroop.troopProductTable.housingSpace;
					}
				}
			}

			// NOTE: 0으로 나눌 수 없다.
			if( totalDeployedCapacity != 0 )
			{
				// The share is a whole percentage, truncated by integer division: 30 air housing
				// out of 120 gives 25, and 10 out of 30 gives 33. With nothing deployed, the rate
				// stays -1.
				_deployedAirRate = airDeployedCapacity * 100 / totalDeployedCapacity;
			}

			// 공격을 실행할 수 있는 상황
 			if( _trainedAirRate >= 0  && _deployedAirRate >= 0 )
			{
				FiveRocksManager.instance.TrackGuildWarAirUnitPercent(_trainedAirRate, _deployedAirRate);
			}
        }

		
        /// <summary>
        /// Clears popups and the top window, then sets the WIN or LOSE state. The interval
        /// coroutine started here runs at once, without waiting, up to its yield break.
        /// </summary>
        private void CreateBattleResultUI(bool isWon)
        {            
            PopupManager.instance.Clear();
            WindowManager.instance.PopWindow();
            NguiController.instance.RemoveProgressBarAll();

            if (isWon == true)
            {
                this.state = StateType.WIN;
                this.uiMode = UIModeType.WIN_ENTERING;
                StartCoroutine(WinInterval());
            }
            else
            {
                this.state = StateType.LOSE;
                this.uiMode = UIModeType.LOSE_ENTERING;
                StartCoroutine(LoseInterval());
            }
        }
		
		private long _currentRemainingTime;
		
		
		/// <summary>
		/// Applies the server's attack-end reply. On success it keeps the payload in attackResult,
		/// raises hero experience and tops up resources to the server's final totals. Only the
		/// known error codes get a popup; every other error code returns silently.
		/// </summary>
		private void ResponseAttackResult(int errorCode, GuildAttackResultServerParam param)
        {
            if (errorCode != 0)
			{
				// 23101 and 9013 show the guild war error popup and 23003 the not-at-war popup.
				// Both popups leave through Exit(1), the full reload into build mode.
				if(errorCode == 23101 || errorCode == 9013 )
				{
					ShowGuildWarErrorPopup();
				}
				if(errorCode == 23003)
				{
					ShowGuildWarStatusNotWarErrorPopup();
				}
				return;
			}
			
            if (param != null)
            {
				attackResult = param;
			
                // Experience is only ever raised: a server value lower than the local one is
                // ignored, and so are empty hero IDs and IDs with no matching hero.
                if(param.deployedHeroExpList != null)
                {
                    foreach (KeyValuePair<string, int> heroExp in param.deployedHeroExpList)
                    {
                        string heroID = heroExp.Key;
                        if (string.IsNullOrEmpty(heroID))
                        {
                            continue;
                        }
                        int exp = heroExp.Value;

                        HeroObject heroObject = myPlayerData.heroData.GetHeroObjectByHeroID(heroID);
                        if (heroObject != null && heroObject.exp < exp)
                        {
                            heroObject.exp = exp;
                        }
                    }
                }

                // The final amounts are totals, not gains, so only the positive gap over what is
                // stored now is added. For example, finalGold 5000 with 4200 stored adds 800; if
                // 6000 is already stored, nothing changes. Whatever StoreGold reports as over
                // capacity is not used.
                if (param.finalGold > 0)
                {
                    int currentGold = myPlayerData.bgData.totalGold;
                    if (param.finalGold > currentGold)
                    {
                        int gapGold = param.finalGold - currentGold;
                        int overAmountGold;
                        myPlayerData.bgData.StoreGold(gapGold, out overAmountGold);
                    }
                }

                // Same gap rule as gold: only the amount above the current nectar total is stored.
                if (param.finalNectar > 0)
                {
                    int currentNectar = myPlayerData.bgData.totalNectar;
                    if (param.finalNectar > currentNectar)
                    {
                        int gapNectar = param.finalNectar - currentNectar;
                        int overAmountNectar;
                        myPlayerData.bgData.StoreNectar(gapNectar, out overAmountNectar);
                    }
                }

                // Same gap rule for aether; a final value of 0 or less is skipped.
                if (param.finalAether > 0)
                {
                    int currentAether = myPlayerData.bgData.totalAether;
                    if (param.finalAether > currentAether)
                    {
                        int gapAether = param.finalAether - currentAether;
                        int overAmountAether;
                        myPlayerData.bgData.StoreAether(gapAether, out overAmountAether);
                    }
                }
            }
        }
        /// <summary>
        /// Asks before ending the battle. The title and text depend on whether the battle is
        /// already won. Confirm ends it without the 1.5 second pause, and cancel only closes the
        /// popup.
        /// </summary>
        private void CallBack_EndBattle()
        {
            TwoButtonPopup.InitArguments args = new TwoButtonPopup.InitArguments();
            args.titleText = (_winBattle == true) ? LocalizationTable.instance.GetString(LocalizationType.EndBattlePopup_Title) : LocalizationTable.instance.GetString(LocalizationType.RetreatPopup_Title);
            args.descText = (_winBattle == true) ? LocalizationTable.instance.GetString(LocalizationType.EndBattlePopup_Desc) : LocalizationTable.instance.GetString(LocalizationType.RetreatPopup_Desc);
            args.resourceType = BasePopup.ResourceType.NONE;
            args.firstButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Confirm);
            args.firstButtonClickHandler = ConfirmEndBattleInPopup;
            args.firstButtonArg = null;
            args.secondButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Cancel);
            args.secondButtonClickHandler = CancelEndBattleInPopup;
            args.secondButtonArg = null;
            args.dontApplyTargetFrame = true;
            PopupManager.instance.Enqueue<TwoButtonPopup>(args, BasePopup.PopupType.NORMAL);            
        }

        private void ConfirmEndBattleInPopup(System.Object arg)
        {
            PopupManager.instance.Dequeue();
            this.isEndImmediately = true;
            this.EndBattle(null);
        }

        private void CancelEndBattleInPopup(System.Object arg)
        {
            PopupManager.instance.Dequeue();
        }
		
		/// <summary>
		/// The server reply reaches the callback; EndBattleCoroutine passes ResponseAttackResult.
		/// </summary>
		private void RequestAttackResult(AttackResultDelegate callback)
        {
			NetworkManager.instance.RequestGuildWarAttackEnd(callback);
        }

        /// <summary>
        /// There is no yield before the body, so StartCoroutine runs it straight through: uiMode
        /// goes from LOSE_ENTERING to LOSE in the same call and the result window coroutine starts.
        /// </summary>
        private IEnumerator LoseInterval()
        {
            AudioController.StopMusic();    // Stop music immediately.
            // Loss music plays only when music is enabled and the track is not already playing.
            if (Settings.instance.music == true && AudioController.IsPlaying("Lose") == false)
            {
                AudioController.PlayMusic("Lose", Settings.instance.musicVolume);
            }
            this.uiMode = UIModeType.LOSE;
            UIResult();
            yield break;
        }

        /// <summary>
        /// Win counterpart of LoseInterval. It also runs synchronously and moves uiMode from
        /// WIN_ENTERING to WIN at once.
        /// </summary>
        private IEnumerator WinInterval()
        {
            AudioController.StopMusic();    // Stop music immediately.
            if (Settings.instance.music == true && AudioController.IsPlaying("Win") == false)
            {
                AudioController.PlayMusic("Win", Settings.instance.musicVolume);
            }
            this.uiMode = UIModeType.WIN;
            this.UIResult();
            yield break;
        }		
		
		/// <summary>
		/// Ends scouting and starts the battle phase. Moving uiMode off NORMAL ends
		/// ShowRemainReconTime's loop, which then removes the scouting timer. The defender's
		/// villagers evacuate and builders leave, then AttackUI updates the deployable area and
		/// starts the battle countdown. The args parameter is ignored.
		/// </summary>
		public void EnterAttackMode(System.Object args = null)
		{
			_startAttack = true;
			
			if (Settings.instance.music == true && AudioController.IsPlaying("GuildWar") == false)
            {
                AudioController.PlayMusic("GuildWar", Settings.instance.musicVolume);
            }
			
			uiMode = UIModeType.BATTLE;
			state = StateType.BATTLE;
			
			_GuildWarUI.InitAttackUI(false);
			myPlayerData.enemyPlayerData.troopData.TransitionVillager(Player.Troop.FSM.TroopTransitionType.EVACUATE);
			myPlayerData.enemyPlayerData.troopData.EvacuateBuilders();
			
			AttackUI();
		}
		
		//first deploy
		private void FirstDeploy()
		{
			if( _isFirsetDeploy == true ) 
				return;
			
			_isFirsetDeploy = true;
			
			if(TimerManager.instance.IsTimerExist(GetAttackStartTimerKey()))
			TimerManager.instance.RemoveTimerItem( GetAttackStartTimerKey() );
			TimerManager.instance.AddTimerItem(TimerManager.TimerType.LocalGameTime, GetAttackStartTimerKey(), OnTimerRequestAttackStart, null, ConfigDataTable.instance.attackStartSendTimeSinceFirstDeployGuildAttackMode);
		}
		
		/// <summary>
		/// Constant key shared by FirstDeploy, EndBattleCoroutine and DestroyAll, so each can find
		/// and cancel the same pending request.
		/// </summary>
		private string GetAttackStartTimerKey()
		{
			return "ATTACK_START_TIMER_KEY";
		}
		
		
		
        /// <summary>
        /// Timer callback; the timer argument is ignored.
        /// </summary>
        private void OnTimerRequestAttackStart(System.Object arg)
        {
           
				NetworkManager.instance.RequestAttackStart(ResponseAttackStart);
        }

		/// <summary>
		/// Only the two membership errors react, with the error popup that exits to build mode.
		/// Other errors and success change nothing here.
		/// </summary>
		private void ResponseAttackStart(ServerErrorType errorType, System.Object p_object)
        {
            if (errorType != ServerErrorType.None)
            {
				if(errorType == ServerErrorType.GuildWarNonGuildMember || errorType == ServerErrorType.GuildNotInMember)
				{
					ShowGuildWarErrorPopup();
				}
                return;
            }
        }

        
        /// <summary>
        /// The target game mode and the argument are ignored: this always takes the Exit(null)
        /// path, which returns to the guild war map.
        /// </summary>
        public override void Exit(Main.GameModeType gameMode, System.Object argument)
        {
			Exit(null);
        }

		/// <summary>
		/// Clears every TimerManager entry, including both countdowns, restores normal game speed
		/// and marks the UI as exiting before the teardown coroutine runs. A non-null argument
		/// selects the full reload into build mode; the error popups pass 1 for that.
		/// </summary>
		public void Exit(System.Object argument = null)
		{
            TimerManager.instance.Clear();
            TimerManager.instance.speed = 1f;
            uiMode = UIModeType.EXITING;
            StartCoroutine(ExitInterval(argument));
		}
		
        /// <summary>
        /// Shows the loading HUD, pops all windows, destroys the scene objects and deactivates this
        /// controller before any server request, so the reply handlers start from a cleared scene.
        /// </summary>
        private IEnumerator ExitInterval(System.Object argument = null)
        {
            yield return StartCoroutine(NguiController.instance.ActivateLoadingHud(NguiController.LoadingType.BUILD, 0));
            
            WindowManager.instance.PopAllWindow();
            PopupManager.instance.Clear();
            DestroyAll();
			Deactivate();

            yield return StartCoroutine(NguiController.instance.SetLoadingProgress(10, string.Empty));
            
            // A non-null argument means a full player read, and ResponseReadAll then activates
            // build mode.
            if (argument != null)
            {
				NetworkManager.instance.RequestReadAll(ResponseReadAll);

                yield break;
            }

            // Otherwise only troopData is requested, so the guild war map can open with this
            // battle's data plus the server's current troops.
            List<string> requestingDatas = new List<string>();
            requestingDatas.Add("troopData");
            NetworkManager.instance.RequestPartialRead(ResponsePartialReadTroopData, requestingDatas);
        }

        /// <summary>
        /// Merges the server's fresh troop data into a serialization of this battle's player data
        /// and activates the guild war controller with it. Membership errors show the exit popup;
        /// any other error shows a system message and falls back to the full reload.
        /// </summary>
        private void ResponsePartialReadTroopData(ServerErrorType errorType, Dictionary<string, object> paritialPlayerData)
        {
            if (errorType != ServerErrorType.None)
			{
				if(errorType == ServerErrorType.GuildWarNonGuildMember || errorType == ServerErrorType.GuildNotInMember)
				{
					ShowGuildWarErrorPopup();
				}
				else
				{
					// Any other error is shown, and the full reload into build mode runs as after the error popups.
					NetworkManager.instance.ShowSystemMessageServerError(errorType, 5f);
					NetworkManager.instance.RequestReadAll(ResponseReadAll);
				}
                return;
			}

            Dictionary<string, object> partialDic = myPlayerData.Serialize();
            // The troop entry is replaced only when the serialized data already has one; if it is
            // missing, the server's troop data is not added.
            if (partialDic.ContainsKey("troopData"))
            {
                partialDic.Remove("troopData");
                partialDic.Add("troopData", paritialPlayerData["troopData"]);
            }

			
			GuildWarController.ReadyParam param = new GuildWarController.ReadyParam();
			param.playerData = partialDic;
			Main.instance.guildWarController.Activate(param);
        }
		
		
		/// <summary>
		/// Hands the full player data to build mode. On an error it returns without hiding the
		/// progress dialog or activating another mode.
		/// </summary>
		public void ResponseReadAll(ServerErrorType errorType, Dictionary<string, object> myPlayerDataDic)
        {
			
            if (errorType != ServerErrorType.None)
            {
                return;
            }

            NguiController.instance.HideProgressDialog();
			Main.instance.buildController.Activate(myPlayerDataDic);
        }

		
        /// <summary>
        /// Resets every per-battle flag, counter and list, so a new activation never sees the
        /// previous battle's result, timers state, air rates or tombs. The air rates go back to -1
        /// to mark them as not computed.
        /// </summary>
        public override void Init()
        {
            base.Init();
			_startAttack = false;
			_isFirsetDeploy = false;
            this.isHeroDeployed = false;
            this._toBeDeployTroopType = TroopType.NONE;
            this._presetHeroObjects.Clear();
            this.battleStartTime = 0;
            this.newTombsCreated.Clear();
            this.attackResult = null;
            this.deadTroopObjects.Clear();
            this._winBattle = false;
            this.isEndImmediately = false;
			_isEndRecon = false;
			isEnemy = false;
			isLock = false;
			_deployedAirRate = -1; 
			_trainedAirRate = -1;
			currentRemainedReconTime = 0;
			_currentRemainingTime = 0;
			oldRemainedTime = 0;
			_guildHeroIndex = 0;
        }

        /// <summary>
        /// With a null parameter, only the base activation runs and no battle is loaded.
        /// </summary>
        public override void Activate(BattleParam param)
        {
            base.Activate(param);
            if (param == null)
            {
                return;
            }

			Activate(param.playerData, param.enemyPlayerData);
        }


        /// <summary>
        /// Makes this the current battle controller and clears the back button before loading
        /// starts.
        /// </summary>
        private void Activate(Dictionary<string, object> myPlayerDataDic, Dictionary<string, object> enemyPlayerDataDic)
        {
            Main.instance.backButtonAction = null;
            Main.instance.currentBattleController = this;
			
			// Input is blocked only after the tutorial is complete, and the same condition
			// re-enables it at the end of ActivateInterval.
			if( Main.instance.myPlayerDataManager.isTutorialComplete )
			{
    	        JGUI.instance.isGameInputAllowed = false;
    	    }
			
            StartCoroutine(ActivateInterval(myPlayerDataDic, enemyPlayerDataDic));
        }

        /// <summary>
        /// Loads the battle in a fixed order: free memory, reset state, rebuild both players' data,
        /// link them, start replay recording, then create the map, defender buildings, troops,
        /// heroes, guardians and shot pools, with loading progress from 20 to 100. It then opens
        /// the scouting UI, fades in, starts music and computes the trained air share. Each
        /// creation step depends on the player data built above it.
        /// </summary>
        private IEnumerator ActivateInterval(Dictionary<string, object> myPlayerDataDic, Dictionary<string, object> enemyPlayerDataDic)
        {
            GameQualityTable.GameQuailityRecord gameQuality = GameQualityTable.instance.GetGameQualityRecordByType(Settings.instance.gameQualityType);
            // On low-spec devices or when a quality setting asks for it, hidden popups and windows
            // are destroyed before assets are unloaded.
            if (JWWW.instance.myIni.lowSpec == true || gameQuality.clearWindowPopup == true || Main.instance.clearWindowPopup == true)
            {
                PopupManager.instance.DestroyInvisibleWindows();
                WindowManager.instance.DestroyInvisibleWindows();
            }

            yield return null;

            yield return StartCoroutine(ResourceManager.instance.UnloadUnusedAssets());

            this.Init();

            Main.instance.gameMode = Main.GameModeType.GUILD_ATTACK;

            // The player's data is rebuilt from the server dictionary, and the attack hero list is
            // refilled with this data's own hero objects matched by ID.
            if (myPlayerDataDic != null)
            {
                this.myPlayerData = new PlayerData(Main.instance.myPlayerDataManager.userId, true);
                myPlayerData.Deserialize(myPlayerDataDic);
                // The heroes the battle window sent out, as this data's own hero objects.
                foreach (HeroObject heroObject in Main.instance.myPlayerDataManager.playerData.heroData.attackHeroList)
                {
                    myPlayerData.heroData.attackHeroList.Add(myPlayerData.heroData.GetHeroObjectByHeroID(heroObject.id));
                }

				// Guild buffs come from the my_data entry of the enemy dictionary, not from the
				// player's own dictionary.
				GuildData myGuildData = myPlayerData.SetGuildData(Main.instance.guildDataManager.myGuildData);
				
				if(enemyPlayerDataDic != null && enemyPlayerDataDic.ContainsKey("my_data"))
				{
					Dictionary<string, object> enemyData = enemyPlayerDataDic["my_data"] as Dictionary<string, object>;
					if(enemyData.ContainsKey("guildBuffData"))
					{
						myGuildData.DeserializeBuffData(enemyData["guildBuffData"] as Dictionary<string, object>);	
					}
				}

				
                this.myPlayerData.ArrangeData();
                // From here on, the data manager's player data is this battle's copy, which
                // EndBattleCoroutine and NormalUI read through the manager.
                Main.instance.myPlayerDataManager.playerData = myPlayerData;
            }

            //remove expired boosting coupons
            myPlayerData.boostingData.RemoveExpiredBoostingCoupon();

            PlayerData enemyPlayerData = null;

            if (enemyPlayerDataDic != null)
            {
                enemyPlayerData = this.CreateEnemyPlayerData(enemyPlayerDataDic);
                enemyPlayerData.ResetGamePlayData();
            }

            // The troop snapshot is taken after the gameplay reset and before any deployment, so
            // it holds the pre-battle army.
            myPlayerData.ResetGamePlayData();
            myPlayerData.troopData.SaveSnapshot();
            this.heroObjectsInHeroTemple = this.myPlayerData.heroData.attackHeroList;
            this.SetupTrojanHorse(null);
            this.SetupDonationTroops();
            this.isDeployedDonationTroops = false;
            // Links the two players both ways; defender lookups, replay recording and all creation
            // steps below go through this link.
            myPlayerData.enemyPlayerData = enemyPlayerData;
            myPlayerData.enemyPlayerData.enemyPlayerData = myPlayerData;
            ReplayManager.instance.StartRecords(enemyPlayerData.userId.ToString(), myPlayerData, enemyPlayerData, true);
            
            Main.instance.gameModeLoadingState = Main.GameModeLoadingState.LOADING;
            CreateAudioController();

            this.selectedHero = null;

            yield return StartCoroutine(NguiController.instance.SetLoadingProgress(20, string.Empty));

            // Without a guild town target, the normal scroll bounds and scenery are used; a town
            // target uses the fort bounds and the island cloud cover instead.
            if (guildTownType == GuildTownType.NONE)
            {
                Main.instance.quarterMapSubController.Activate(null, ConfigDataTable.instance.scrollMinX, ConfigDataTable.instance.scrollMaxX, ConfigDataTable.instance.scrollMinZ, ConfigDataTable.instance.scrollMaxZ);
                this.CreateScenery(this.sceneryResourcePath);
            }
            else
            {
                Main.instance.quarterMapSubController.Activate(null, ConfigDataTable.instance.guildFortScrollMinX, ConfigDataTable.instance.guildFortScrollMaxX, ConfigDataTable.instance.guildFortScrollMinZ, ConfigDataTable.instance.guildFortScrollMaxZ);
                CreateBgIslandCoverCloud();
            }
            
            CreateJEffect();

            yield return StartCoroutine(NguiController.instance.SetLoadingProgress(30, string.Empty));

            this.CreateAllBgObjectGo();
            
            ReplayManager.instance.SetDamagedBgObjects(enemyPlayerData);

            yield return StartCoroutine(NguiController.instance.SetLoadingProgress(50, string.Empty));

            // Every troop death is routed to CheckGameOver, which can end the battle.
            this.CreateTroopObjectGo(new Player.Troop.CallbackTroopObjectDelegate(this.CheckGameOver), null);

            yield return StartCoroutine(NguiController.instance.SetLoadingProgress(60, string.Empty));

            // Own heroes are created first, hidden until deployed, then the defender's temple
            // heroes; audio is created for each side.
            this.CreateHeroObjectGo(true);
            this.CreateHeroAudio(true);
            this.CreateHeroObjectGo(false);
            this.CreateHeroAudio(false);
			
			// Places the first living guardian; later ones appear one by one as each dies.
			this.CreateEnemyGuildHeroObjectGo();

			Main.instance.quarterMapSubController.InitTileCanDeploy(Color.red);

            yield return StartCoroutine(NguiController.instance.SetLoadingProgress(70, string.Empty));

            this.CreateHeroShot();
            this.CreateTroopShot();
            this.CreateBgShot();

            this.CreateGuildMarkMaterial();

            yield return StartCoroutine(NguiController.instance.SetLoadingProgress(80, string.Empty));

            myPlayerData.enemyPlayerData.bgData.UpdateCanDeployArea(true);

            yield return StartCoroutine(NguiController.instance.SetLoadingProgress(100, string.Empty));

            // Enabling the component is what lets the frame updates, and with them
            // UpdateNormalMode, run.
            this.enabled = true;
            
            yield return null;

            // NORMAL is the scouting phase: NormalUI builds the buttons and may start the scouting
            // countdown, but nothing deploys until EnterAttackMode.
            this.uiMode = UIModeType.NORMAL;
            this.state = StateType.NORMAL;
            this.NormalUI();

            Main.instance.gameModeLoadingState = Main.GameModeLoadingState.LOAD_COMPLETE;
            
            // The 0.51 second wait just outlasts the 0.5 second white-out, so the loading HUD is
            // removed under a full white screen.
            WhiteInOut.instance.WhiteOut(0.5f);
            yield return new WaitForSeconds(0.51f);
            yield return StartCoroutine(NguiController.instance.DeactivateLoadingHud());
            yield return StartCoroutine(ResourceManager.instance.UnloadUnusedAssets());

            if (Settings.instance.music == true && AudioController.IsPlaying("BattleLobby") == false)
            {
                AudioController.PlayMusic("BattleLobby", Settings.instance.musicVolume);
            }
            if (Settings.instance.sound == true)
            {
                AudioController.SetCategoryVolume("SFX", Settings.instance.soundVolume);
            }
            else
            {
                AudioController.SetCategoryVolume("SFX", 0f);
            }

            WhiteInOut.instance.WhiteIn(1f);
			if( Main.instance.myPlayerDataManager.isTutorialComplete )
			{
    	        JGUI.instance.isGameInputAllowed = true;
    	    }
			
			// Trained air share as a whole percentage, truncated: 40 air housing out of 160
			// trained gives 25. Troops without a product table are skipped, and with no capacity
			// the rate stays -1.
			int totalTrainedCapacity= 0;
			int airTrainedCapacity = 0;
			foreach(TroopObject trainedTroop in Main.instance.myPlayerDataManager.playerData.troopData.troopObjects)
			{
				if(trainedTroop.troopProductTable == null)
					continue;
					
				totalTrainedCapacity += trainedTroop.troopProductTable.housingSpace;
				
				if(trainedTroop.troopProductTable.isGroundTroop == false)
				{
					airTrainedCapacity += trainedTroop.troopProductTable.housingSpace;
				}
			}

			if( totalTrainedCapacity != 0 )
			{
				_trainedAirRate = airTrainedCapacity * 100 / totalTrainedCapacity;
			}
		}

        /// <summary>
        /// Builds the defender from the server dictionary, which must hold either a protector entry
        /// or a guild_info entry. It also records the battle start time and the lock flag, fills
        /// the enemy guild's plunderable totals, and fills troopCounts and troopLevels from the
        /// player's undeployed troops.
        /// </summary>
        private PlayerData CreateEnemyPlayerData(Dictionary<string, object> enemyPlayerDataDic)
        {
            PlayerData result = null;
			
			this.battleStartTime = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();
			
			GuildData enemyGuildData = null;
			if(enemyPlayerDataDic != null)
			{
				int uid = 0;
				Dictionary<string, object> received = null;
                Dictionary<string, object> subDic = null;
				
				// The lock flag is kept only when the key is present; together with an enemy guild
				// it turns on the scouting countdown in NormalUI.
				if( enemyPlayerDataDic.ContainsKey("is_lock") )
				{
					isLock = enemyPlayerDataDic.GetBool("is_lock");
				}
				
				GuildData myGuildData = myPlayerData.SetGuildData(Main.instance.guildDataManager.myGuildData);
				
				// A protector target is a player's base, with that player's guild buffs applied to
				// the enemy guild data.
				if(enemyPlayerDataDic.ContainsKey("protector")) //길드수호자
				{
					received = enemyPlayerDataDic["protector"] as Dictionary<string, object>;
					uid = received.GetInt("uid");
					result = new PlayerData(uid, false);
					result.Deserialize(received);
					
					enemyGuildData = result.SetGuildData(Main.instance.guildDataManager.enemyGuildData);
					if(received.ContainsKey("guildBuffData"))
					{
						enemyGuildData.DeserializeBuffData(received["guildBuffData"] as Dictionary<string, object>);	
					}
					
					result.ArrangeData();
				}
				else if(enemyPlayerDataDic.ContainsKey("guild_info")) //길드성
				{
                    // A guild target carries the guild info and, under guildtown, the town base.
                    // The town's player data gets the guild's name, uid and symbol copied into its
                    // basic data.
                    subDic = enemyPlayerDataDic["guild_info"] as Dictionary<string, object>;
					uid = subDic.GetInt("uid");
					if(subDic.ContainsKey("guildtown")) // 공제센터라면
					{
						Dictionary<string, object> subDic2 = subDic["guildtown"] as Dictionary<string, object>;
						result = new PlayerData(uid, false);
						result.Deserialize(subDic2);
						result.ArrangeData();
						result.basicData.guildName = subDic.GetString("name");
						result.basicData.guildUid = subDic.GetInt("uid");
						result.basicData.guildSymbol = subDic.GetString("symbol");
					}
					
					enemyGuildData = result.SetGuildData(Main.instance.guildDataManager.enemyGuildData);
					enemyGuildData.DeserializeGuildInfo(subDic);
					
					// 이 데이터가 유저 데이터에 포함되지 않으므로 일부러 호출해준다
					if(result.guildData.guildUid > 0)
					{
						result.troopData.ArrangeData();
					}

					//길드지키미를 생성해주자
					Dictionary<string, string> queueInfo = enemyGuildData.GetQueueInfo(((int)_guildTownType).ToString());
					// The queue is looked up by the town type's integer written as a string. Each
					// queued uid found in guardianList becomes a guardian hero with its stored exp
					// and hp, in the order the queue enumerates; uids missing from the list are
					// skipped.
					if(queueInfo != null)
					{
						foreach(KeyValuePair<string, string> queue in queueInfo)
						{
							string gUid = queue.Value;
							if(enemyGuildData.guardianList.ContainsKey(gUid))
							{
								GuildData.GuardianInfo guardianInfo = enemyGuildData.guardianList[gUid];
								result.heroData.AddGuardianHeroById( guardianInfo.uid, guardianInfo.pid, guardianInfo.exp, guardianInfo.hp );
							}
						}
					}
				}
				
				// gold and nectar must be present in the dictionary, while aether is optional and
				// defaults to 0.
				int enemyGoldAmount = Convert.ToInt32(enemyPlayerDataDic["gold"]);
				int enemyNectarAmount = Convert.ToInt32(enemyPlayerDataDic["nectar"]);
				int enemyAetherAmount = 0;
				if(enemyPlayerDataDic.ContainsKey("aether"))
				{
					enemyAetherAmount = Convert.ToInt32(enemyPlayerDataDic["aether"]);
				}

				// The plunderable totals are written into the enemy guild data and attached to the
				// defender again.
				if(enemyGuildData != null)
				{
					enemyGuildData.guildWarTotalPlunderableGold = enemyGoldAmount;
					enemyGuildData.guildWarTotalPlunderableNectar = enemyNectarAmount;					
					enemyGuildData.guildWarTotalPlunderableAether = enemyAetherAmount;
					result.SetGuildData(enemyGuildData);
				}
				
				// Donation troops get no entry, so no regular deploy button is built for them from
				// this data.
				foreach (KeyValuePair<TroopType, int> troopTypeCount in this.myPlayerData.troopData.undeployedTroopTypeCounts)
				{
					if(troopTypeCount.Key == TroopType.DONATION)
						continue;
					troopCounts.Add(troopTypeCount.Key, troopTypeCount.Value);
					troopLevels.Add(troopTypeCount.Key, myPlayerData.troopData.GetCurrentLevelTroopProductTable(troopTypeCount.Key).level);
				}
			}
            return result;
        }

        /// <summary>
        /// Detaches this controller from Main and the data manager and disables the component,
        /// which stops the frame updates. It also clears all timers and the audio controller, and
        /// destroys the HUD when the quality setting or Main asks for it.
        /// </summary>
        public void Deactivate()
        {
			this.currentMissionTable = null;
			this.selectedHero = null;
            this.isHeroDeployed = false;

            Main.instance.gameModeLoadingState = Main.GameModeLoadingState.NONE;
            Main.instance.currentBattleController = null;
			// Clears the defender link on the manager's player data, which is this battle's
			// myPlayerData.
			Main.instance.myPlayerDataManager.playerData.enemyPlayerData = null;
            base.enabled = false;
            
            TimerManager.instance.Clear();           
            
            GameQualityTable.GameQuailityRecord gameQuality = GameQualityTable.instance.GetGameQualityRecordByType(Settings.instance.gameQualityType);
            if (gameQuality.clearHud == true || Main.instance.clearHud == true)
            {
                Hud hud = GetHud();
                if (hud != null && hud.gameObject != null)
                {
                    UnityEngine.Object.Destroy(hud.gameObject);
                }
            }
            this.DestroyAudioController();
        }
		

        /// <summary>
        /// Runs the base teardown, then removes the guardian, enemy hero and selection effect
        /// objects and any pending attack-start timer. uiMode is set to NONE, which ends any
        /// countdown loop still running.
        /// </summary>
        public override void DestroyAll(bool refreshMode = false)
        {
			base.DestroyAll(refreshMode);
            
			DestroyEnemyGuildHeroGo();
			DestroyEnemyHeroGo();
			DestroyHeroSelectionEffect();
			
			if(TimerManager.instance.IsTimerExist(GetAttackStartTimerKey()))
			{
				TimerManager.instance.RemoveTimerItem( GetAttackStartTimerKey() );
			}

            this.uiMode = UIModeType.NONE;
        }
		
        /// <summary>
        /// For the player, each attack hero is created at the origin and hidden until deployed. For
        /// the defender, only heroes whose temple exists and is alive are created, placed and
        /// deployed at once, and registered with the track map. Both sides report deaths to
        /// CheckGameOver.
        /// </summary>
        private void CreateHeroObjectGo(bool isMine)
        {
            PlayerData targetPlayerData = isMine ? myPlayerData : myPlayerData.enemyPlayerData;

            if (isMine == true)
            {
                foreach (HeroObject heroObject in targetPlayerData.heroData.attackHeroList)
                {
                    heroObject.CreateHeroGo(Vector3.zero, false, new CallbackHeroObjectDelegate(this.CheckGameOver));
                    heroObject.compHeroObject.gameObject.SetActive(false);
                }
            }
            else
            {   //상대방 영웅들.
                foreach (HeroObject heroObject in targetPlayerData.heroData.heroObjects)
                {
                    if (heroObject != null && string.IsNullOrEmpty(heroObject.currentBgHeroTempleId) == false)
                    {
                        heroObject.currentBgHeroTemple = targetPlayerData.bgData.GetBgObject(heroObject.currentBgHeroTempleId) as BgHeroTemple;
                        if (heroObject.currentBgHeroTemple != null && heroObject.currentBgHeroTemple.isAlive == true)
                        {
                            // The hero appears two units behind the temple center on the z axis: a
                            // center at (5,0,5) gives (5,0,3).
                            heroObject.CreateHeroGo(heroObject.currentBgHeroTemple.compBgObject.centerPoint - Vector3.forward * 2f, false, new CallbackHeroObjectDelegate(this.CheckGameOver));
							heroObject.compHeroObject.cachedTempleCenterPoint = heroObject.currentBgHeroTemple.compBgObject.centerPoint;
                            targetPlayerData.heroData.DeployHero(heroObject);
							trackMap.RegisterUnit(heroObject.compHeroObject, false);
                        }
                    }
                }
            }
        }
		
		
		// 나를 공격하는 애들이므로 상대의 수호자를 데려온다
		private void CreateEnemyGuildHeroObjectGo()
        {
            // Guardians fight one at a time. Only a town target with a living guild hero temple
            // gets one; the first guardian that is alive with hp above 0 is placed on the temple
            // and recorded in the replay.
            if (_guildTownType == GuildTownType.NONE)
            {
                return;
            }

            if (this.myPlayerData.enemyPlayerData.bgData.cachedBgGuildHeroTemple.isAlive == true) //길드수호자 알타가 살아있으면 
            {
                foreach (GuardianHeroObject guardianHeroObject in myPlayerData.enemyPlayerData.heroData.guardianHeroObjects)
                {
                    if (guardianHeroObject.isAlive == true && guardianHeroObject.hp > 0) //살아남았으면
                    {
                        guardianHeroObject.currentBgGuardianHeroTemple = myPlayerData.enemyPlayerData.bgData.cachedBgGuildHeroTemple;
                        guardianHeroObject.currentBgGuardianHeroTemple.representGuardianHeroObject = guardianHeroObject;
                        Vector3 guardianTemplePos = guardianHeroObject.currentBgGuardianHeroTemple.compBgObject.centerPoint;
                        // Its death calls OnDeathEnemyGuildHero, which runs this method again. The
                        // next guardian is picked only if the dead one now fails the alive-and-hp
                        // test.
                        guardianHeroObject.CreateHeroGo(guardianTemplePos, false, new CallbackHeroObjectDelegate(this.OnDeathEnemyGuildHero));
						guardianHeroObject.compHeroObject.cachedTempleCenterPoint = guardianTemplePos;
                        myPlayerData.enemyPlayerData.heroData.DeployHero(guardianHeroObject);
						trackMap.RegisterUnit(guardianHeroObject.compHeroObject, false);
                        CreateHeroAudioController(guardianHeroObject);
                        ReplayManager.instance.Record(ReplayCommand.DEPLOY, guardianHeroObject.compHeroObject, null, guardianTemplePos);
						break;
                    }
                }
            }
        }

        /// <summary>
        /// Skill effects are destroyed before each guardian's game object. Guardians that never
        /// appeared are passed to DestroyHeroGo as well.
        /// </summary>
        private void DestroyEnemyGuildHeroGo()
        {
            if (myPlayerData.enemyPlayerData != null)
            {
                foreach (GuardianHeroObject guardianHeroObject in myPlayerData.enemyPlayerData.heroData.guardianHeroObjects)
                {
                    if (guardianHeroObject.compHeroObject != null)
                    {
                        guardianHeroObject.compHeroObject.DestroyAllSkill(true);
                    }
                    guardianHeroObject.DestroyHeroGo();
                }
            }
        }

        /// <summary>
        /// Revives every defender building, then creates game objects for all except the four
        /// listed types. Building deaths go to CheckGameOver.
        /// </summary>
        private void CreateAllBgObjectGo()
        {
            myPlayerData.enemyPlayerData.bgData.SetAllBgAlive();
            List<BgType> ignoreBgTypeList = new List<BgType>();
            ignoreBgTypeList.Add(BgType.ARMYSHIP);
            ignoreBgTypeList.Add(BgType.TROJANHORSE);
            ignoreBgTypeList.Add(BgType.HEROHIGHALTAR);	//네메시스 대악당
            ignoreBgTypeList.Add(BgType.HEROALTAR);		//네메시스				
			
            myPlayerData.enemyPlayerData.bgData.CreateAllBgObjectGoExceptBgType(ignoreBgTypeList, new CallbackBgObjectDelegate(this.CheckGameOver), true);
        }

        /// <summary>
        /// Pools one projectile prefab per hero that has one: the player's attack heroes, defender
        /// heroes assigned to a temple, and every guardian. DestroyHeroShot deletes the same pools
        /// under the same conditions.
        /// </summary>
        protected override void CreateHeroShot()
        {
            foreach (HeroObject heroObject in myPlayerData.heroData.attackHeroList)
            {
                if (string.IsNullOrEmpty(heroObject.heroProductTable.shotPrefabFullPath) == true)
                {
                    continue;
                }

                JPool.instance.CreatePool(ResourceManager.instance.LoadResource<GameObject>(heroObject.heroProductTable.shotPrefabFullPath), heroObject.heroProductTable.shotName, 1, true);
            }

            foreach (HeroObject heroObject in myPlayerData.enemyPlayerData.heroData.heroObjects)
            {
                if (string.IsNullOrEmpty(heroObject.heroProductTable.shotPrefabFullPath) == true || string.IsNullOrEmpty(heroObject.currentBgHeroTempleId) == true)
                {
                    continue;
                }

                JPool.instance.CreatePool(ResourceManager.instance.LoadResource<GameObject>(heroObject.heroProductTable.shotPrefabFullPath), heroObject.heroProductTable.shotName, 1, true);
            }
			
			foreach (GuardianHeroObject guardianHeroObject in myPlayerData.enemyPlayerData.heroData.guardianHeroObjects)
            {
                if (string.IsNullOrEmpty(guardianHeroObject.heroProductTable.shotPrefabFullPath) == true )
                {
                    continue;
                }

                JPool.instance.CreatePool(ResourceManager.instance.LoadResource<GameObject>(guardianHeroObject.heroProductTable.shotPrefabFullPath), guardianHeroObject.heroProductTable.shotName, 1, true);
            }
        }

        /// <summary>
        /// Mirrors CreateHeroShot, but tolerates missing player data, null heroes and a missing
        /// pool manager, because it can run during teardown.
        /// </summary>
        protected override void DestroyHeroShot()
        {
            if (this.myPlayerData != null)
            {
                foreach (HeroObject heroObject in myPlayerData.heroData.attackHeroList)
                {
                    if (heroObject == null || string.IsNullOrEmpty(heroObject.heroProductTable.shotPrefabFullPath) == true)
                    {
                        continue;
                    }

                    if (JPool.instance != null)
                    {
                        JPool.instance.DeletePool(heroObject.heroProductTable.shotName);
                    }
                }

                if (myPlayerData.enemyPlayerData != null)
                {
                    foreach (HeroObject heroObject in myPlayerData.enemyPlayerData.heroData.heroObjects)
                    {
                        if (heroObject == null || string.IsNullOrEmpty(heroObject.heroProductTable.shotPrefabFullPath) == true || string.IsNullOrEmpty(heroObject.currentBgHeroTempleId) == true)
                        {
                            continue;
                        }

                        if (JPool.instance != null)
                        {
                            JPool.instance.DeletePool(heroObject.heroProductTable.shotName);
                        }
                    }
                }
				
				foreach (GuardianHeroObject guardianHeroObject in myPlayerData.enemyPlayerData.heroData.guardianHeroObjects)
                {
                    if (guardianHeroObject == null || string.IsNullOrEmpty(guardianHeroObject.heroProductTable.shotPrefabFullPath) == true)
                    {
                        continue;
                    }

                    if (JPool.instance != null)
                    {
                        JPool.instance.DeletePool(guardianHeroObject.heroProductTable.shotName);
                    }
                }
            }
        }

        /// <summary>
        /// A skill tap takes priority: when ProcessSkill handles the input, no deploy is tried in
        /// the same frame.
        /// </summary>
        protected override void UpdateNormalMode()
        {
            if (this.ProcessSkill() == true)
            {
                return;
            }

            if (this.ProcessDeploy() == true)
            {
                return;
            }
        }

        /// <summary>
        /// Checks for a win every frame. The return value reports whether input is currently
        /// blocked.
        /// </summary>
        protected override bool UpdatePreBattleMode()
        {
            this.IsWin();

            if (JGUI.instance.isGameInputAllowed == false)
            {
                return true;
            }
            
            return false;
        }
		
		private void OnDestroy()
		{
			_GuildWarUI = null;
		}
		
		private void OnDisable()
		{
			_heroSelectionEffect = null;
		}

        /// <summary>
        /// All four must hold: a deployed hero exists, it is in skill input mode, it is on the
        /// field, and the HUD's skill button is pressed.
        /// </summary>
        protected override bool IsReadyToUseSkill()
        {
            if (this.myDeployedHero != null && this.myDeployedHero.isHeroSkillInputMode == true && this.myDeployedHero.isDeployed == true && this._GuildWarUI.isPressedSkillButton == true)
            {
                return true;
            }
            
            return false;
        }

        /// <summary>
        /// A hero already casting a targeted spell rejects the new skill with a system message.
        /// Otherwise this controller's transform turns toward the point, the skill buttons are
        /// hidden, the skill is fired with -1 as its second argument, input mode ends and the
        /// camera shakes once.
        /// </summary>
        public override void UseSkill(Vector3 worldPos)
        {
            if (this.myDeployedHero.compHeroObject.fsm.currentState.stateId == Player.Hero.FSM.HeroStateType.CAST_SPELL_TARGET)
            {
                NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_SkillReject), 5f);
                return;
            }

            Vector3 diff = worldPos - this.transform.position;
            this.transform.rotation = Quaternion.LookRotation(diff);
			
			_GuildWarUI.ShowSkillButtons(myDeployedHero.id, false);
			
            this.myDeployedHero.compHeroObject.UseActiveSkill(worldPos, -1);
            this.myDeployedHero.isHeroSkillInputMode = false;
			Main.instance.quarterMapSubController.ShakeCamera(true, WrapMode.Once);
        }

        /// <summary>
        /// Refused before EnterAttackMode. After a successful troop deploy, the attack-start timer
        /// is armed once and the button counts are refreshed.
        /// </summary>
        protected override bool Deploy(Vector3 worldPos)
        {
			if(_startAttack == false)
			{
				return false;
			}
			
            if (base.Deploy(worldPos))
            {
				FirstDeploy();
                this.UpdateTroopUI();

                return true;
            }
            return false;
        }

        /// <summary>
        /// Refused before EnterAttackMode as well. On success, the skill buttons are shown for the
        /// selected hero and bound to the deployed hero.
        /// </summary>
        public override bool DeployHero(Vector3 worldPos)
        {
			if(_startAttack == false)
			{
				return false;
			}
			
            if (base.DeployHero(worldPos))
            {
				FirstDeploy();
				if(myDeployedHero != null)
				{
                	_GuildWarUI.ShowSkillButtons(selectedHero.id, true);
					_GuildWarUI.ChangeActiveSkillButton(myDeployedHero);
					_GuildWarUI.isHeroDeployed = true;				
				}
                return true;
            }

            return false;
        }

        /// <summary>
        /// Fever follows the battle fever boosting coupon on the manager's player data.
        /// </summary>
        public override bool IsFeverMode()
        {
            bool isFever = Main.instance.myPlayerDataManager.playerData.boostingData.CheckBoostingCouponAppliedByType(BoostingCouponType.BATTLE_FEVER);
            return isFever;
        }

        /// <summary>
        /// The player's troop deaths go through the same end-of-battle checks as every other death.
        /// </summary>
        public override void OnDeathMyTroop(object destroyedObject)
        {
            this.CheckGameOver(destroyedObject);
        }

        public override void OnDeathEnemyTroop(object destroyedObject)
        {
        }


        /// <summary>
        /// Chains the next guardian onto the temple after one dies.
        /// </summary>
        public void OnDeathEnemyGuildHero(object destroyedObject)
        {
            CreateEnemyGuildHeroObjectGo(); //길드수호자 소환
        }

        /// <summary>
        /// Creates the defender's donation troops, if it has any, and audio controllers for its
        /// troop types.
        /// </summary>
        protected override void CreateEnemyTroop(Player.Troop.CallbackTroopObjectDelegate cbEnemyTroopDeath)
        {
            if (myPlayerData.enemyPlayerData.troopData != null)
            {
                if (myPlayerData.enemyPlayerData.troopData.totalTroopObjectCountInDonation > 0)
                {
                    myPlayerData.enemyPlayerData.troopData.CreateDonationTroopGo(Vector3.zero, cbEnemyTroopDeath, TroopRaceType.HUMAN, false, true);
                }                
                this.CreateTroopAudioController(myPlayerData.enemyPlayerData.troopData.troopTypes);
            }
        }        

        /// <summary>
        /// In this mode the method returns immediately, because ActivateInterval sets the game mode
        /// to GUILD_ATTACK before loading. The seven-villager branch would run only in another
        /// mode.
        /// </summary>
        protected override void CreateVillagers()
        {
			if(Main.instance.gameMode == Main.GameModeType.GUILD_ATTACK)
			{
				return;
			}
			
			int offsetLevel = 1;
			
			// 빌러전에시는 플레이어의 수준에관계없이 무조건 
			for(int i = 0; i < 7; i++)
			{
				myPlayerData.enemyPlayerData.troopData.CreateNewVillgerObject(false, true, TroopRaceType.HUMAN, offsetLevel);
			}
        }

        protected override void CreateBuilders()
        {
        }

        protected override Hud GetHud()
        {
            return this._GuildWarUI;
        }

        /// <summary>
        /// Selecting a troop type this way always means a troop product, never a hero.
        /// </summary>
        public override void SetDeployTroopType(TroopType troopType)
        {
            this._toBeDeployProductType = ProductType.TROOP;
            this._toBeDeployTroopType = troopType;
        }
		
		/// <summary>
		/// Write-only bridge to the HUD's skill button flag, which IsReadyToUseSkill reads.
		/// </summary>
		public bool isPressActiveButton
		{
			set
			{
				_GuildWarUI.isPressedSkillButton = value;
			}
		}
		
        /// <summary>
        /// Builds the scouting-phase HUD: the hero and troop buttons, their counts and sort order,
        /// an initial selection, and the hidden selection marker. For a locked enemy target, it
        /// shows the scouting labels and starts the scouting countdown.
        /// </summary>
        private void NormalUI()
        {
            _winBattle = false;
            NguiController.instance.ActivateHud(NguiController.HudType.GuildWarAttack);
            _GuildWarUI = NguiController.instance.guildAttackHud.GetComponent<GuildAttackHud>();
			_GuildWarUI.onInitFinishedHandler = OnInitFinish;
            _GuildWarUI.InitAttackUI(true);            

            this.CreateHeroUI();
            this.CreateTroopDeployUI();

            this.UpdateTroopUI();
			
			_GuildWarUI.SortAttackDeploybuttons();

            // The initial selection prefers the first hero button, then the first regular troop
            // button the dictionary enumerates, then the first preset button.
            if (this.heroObjectsInHeroTemple.Count > 0)
            {
                this._heroDeployButton.ElementAt(0).Process();
            }
            else if (this._deployButtons.Count > 0)
            {
                this._deployButtons.ElementAt(0).Value.Process();
            }			
			else if(this._presetDeploybuttons.Count > 0)
            {
				this._presetDeploybuttons.ElementAt(0).Value.Process();
			}

            if (string.IsNullOrEmpty(this.heroSelectionPrefabRes) == false)
            {
                this._heroSelectionEffect = Instantiate(ResourceManager.instance.LoadResource<GameObject>(this.heroSelectionPrefabRes), Vector3.zero, Quaternion.identity) as GameObject;
                if (this._heroSelectionEffect != null)
                {
                    this._heroSelectionEffect.SetActive(false);
                }
            }				

			//서버 검증
			PlayerData enemyPlayerData  =  Main.instance.myPlayerDataManager.playerData.enemyPlayerData;

			// Any defender that is not the player's own guild counts as an enemy.
			if(enemyPlayerData .basicData.isMyGuild == false)
			{
				isEnemy = true;
			}
			
			// The scouting countdown runs only for a locked enemy target; otherwise its labels are
			// hidden and no scouting timer exists.
			if(isEnemy && isLock)
			{
				_GuildWarUI.remainReconTimeStateLabel.gameObject.SetActive(true);
				_GuildWarUI.remainReconTimeLabel.gameObject.SetActive(true);
				_GuildWarUI.remainReconDesc.gameObject.SetActive(true);
				
				StartCoroutine(ShowRemainReconTime());
			}
			else
			{
				_GuildWarUI.remainReconTimeStateLabel.gameObject.SetActive(false);
				_GuildWarUI.remainReconTimeLabel.gameObject.SetActive(false);
				_GuildWarUI.remainReconDesc.gameObject.SetActive(false);
			}
        }

		private void OnInitFinish()
		{
		}
		
		/// <summary>
		/// Called when the battle phase starts; the countdown coroutine runs while uiMode stays
		/// BATTLE.
		/// </summary>
		private void AttackUI()
		{
			myPlayerData.enemyPlayerData.bgData.UpdateCanDeployArea(false);
			StartCoroutine(ShowRemainEndBattleTime());
		}
		
        /// <summary>
        /// Rebuilds the regular and preset deploy buttons from troopCounts and _presetTroopObjects.
        /// count is passed to ArrangeDeployButtons and covers only the regular buttons.
        /// </summary>
        private void CreateTroopDeployUI()
        {
            this._deployButtons.Clear();
            this._presetDeploybuttons.Clear();
			
            this._GuildWarUI.DeleteOldButtons();
			
            int count = 0;
			
            foreach (KeyValuePair<TroopType, int> troopTypeCounts in this.troopCounts)
            {
                // NOTE : 여기서 토로이목마는 '플레이어가 소유'하고 있는 토로이목마입니다.
                // 토로이목마는 미션전에 배치되거나 하지는 않습니다.
                RenriVo.GUI.Components.AttackDeployButton deployButton = null;
                // A single trojan horse takes its level from the player's trojan horse building
                // and a single donation entry from the guild hall; every other type uses
                // troopLevels.
                if ((troopTypeCounts.Key == TroopType.TROJANHORSE) && (troopTypeCounts.Value == 1))
                {
                    deployButton = _GuildWarUI.CreateDeployButton(troopTypeCounts.Key, troopTypeCounts.Value, this.myPlayerData.bgData.cachedTrojanHorse.bgProductTable.level, false);
                }
                else if ((troopTypeCounts.Key == TroopType.DONATION) && (troopTypeCounts.Value == 1))
                {
                    deployButton = _GuildWarUI.CreateDeployButton(troopTypeCounts.Key, troopTypeCounts.Value, this.myPlayerData.bgData.cachedGuildHall.bgProductTable.level, false);
                }
                else
                {
                    deployButton = _GuildWarUI.CreateDeployButton(troopTypeCounts.Key, troopTypeCounts.Value, this.troopLevels[troopTypeCounts.Key], false);
                }

                if (deployButton != null)
                {
                    count ++;
                    _deployButtons.Add(troopTypeCounts.Key, deployButton);
                    deployButton.isPressed = false;
                }
            }
			
			// Empty preset groups get no button. A group's level is taken from its first troop.
			foreach (KeyValuePair<TroopType, List<TroopObject>> preSetTroopObject in _presetTroopObjects)
			{
				if(preSetTroopObject.Value.Count == 0)
				{
					continue;
				}
				
				TroopObject representObject = preSetTroopObject.Value.ElementAt(0);
                int level = representObject.troopProductTable.level;
                RenriVo.GUI.Components.AttackDeployButton deployButton = null;

				deployButton = _GuildWarUI.CreateDeployButton(preSetTroopObject.Key, preSetTroopObject.Value.Count, level, true);				
				
                if (deployButton != null)
                {
                    _presetDeploybuttons.Add(preSetTroopObject.Key, deployButton);
                    deployButton.isPressed = false;
                }
			}
			_GuildWarUI.ArrangeDeployButtons(count);
        }

        /// <summary>
        /// The hero buttons are built in heroObjectsInHeroTemple order, and the skill button and
        /// skill effect are then initialised on the same HUD.
        /// </summary>
        private void CreateHeroUI()
        {
            int heroCount = this.heroObjectsInHeroTemple.Count;
            this._heroDeployButton = new List<RenriVo.GUI.Components.AttackDeployButton>();
            for (int i = 0; i < heroCount; i++)
            {
                this._heroDeployButton.Add(this._GuildWarUI.CreateHeroDeployButton(i, false, this.heroObjectsInHeroTemple[i]));
            }
			NguiController.instance.guildAttackHud.GetComponent<GuildAttackHud>().InitSkillButton();
			NguiController.instance.guildAttackHud.GetComponent<GuildAttackHud>().InitSkillEffect();
        }
		
		/// <summary>
		/// Server reply of the attack-end request. The final amounts are absolute totals, which
		/// ResponseAttackResult compares with the stored resources.
		/// </summary>
		public class GuildAttackResultServerParam
		{
			public Dictionary<string, int> deployedHeroExpList { get; set; }
			public int destruction_rate { get; set; }
            public int score { get; set; } // PVP여부에 따라 빈값일 수 있음.
			public int gold { get;set;}
			public int nectar{ get;set;}
			public int aether{ get;set;}
			public int finalGold { get; set; }
			public int finalNectar { get; set; }
			public int finalAether { get; set; }
		}		
		
		
		/// <summary>
		/// Callback shape for RequestAttackResult: a nonzero error code means the payload is not
		/// used.
		/// </summary>
		public delegate void AttackResultDelegate(int errorCode, GuildAttackResultServerParam param);
		
		// 시간
		private IEnumerator ShowRemainReconTime(long remainedTime = 0)
		{
			// Only one scouting timer exists at a time: it is created only when missing, and it
			// lasts either the given time or attackScoutTime. On expiry it calls
			// ShowMoveToGuildWarMapPopup.
			if(!TimerManager.instance.IsTimerExist(attackStartTimerKey))
			{
				long scoutTime = 0;
				if(remainedTime  != 0)
				{
					scoutTime = remainedTime ;
				}
				else
				{
					scoutTime = ConfigDataTable.instance.attackScoutTime;
				}			
				TimerManager.instance.AddTimerItem(TimerManager.TimerType.LocalRealTime, attackStartTimerKey, ShowMoveToGuildWarMapPopup, null, scoutTime);
			}	
			
			_GuildWarUI.remainReconTimeStateLabel.text = LocalizationTable.instance.GetString(LocalizationType.GuildWarReconMode_ReconTime); //s5_guild_101 정찰 시간
			
			// Polls every frame while scouting. When the timer has been paused, the last read
			// value is kept, so the label freezes until ResumeReconTime re-adds the timer.
			while(this.uiMode == UIModeType.NORMAL)  
			{			
				if(TimerManager.instance.IsTimerExist(attackStartTimerKey))
				{
					currentRemainedReconTime = TimerManager.instance.GetRemainingTime(attackStartTimerKey);
				}
				
				if(currentRemainedReconTime != oldRemainedTime)
				{
					oldRemainedTime = currentRemainedReconTime;
					_GuildWarUI.remainReconTimeLabel.text = JWWW.instance.serverTimestamp.GetRemainingTimeToString(currentRemainedReconTime, false);
				}
				yield return null;
			}
			
			// Leaving NORMAL, through EnterAttackMode or Exit, removes the scouting timer so it
			// cannot fire during the battle.
			TimerManager.instance.RemoveTimerItem(attackStartTimerKey);
		}
		
		/// <summary>
		/// Pausing removes the timer outright. currentRemainedReconTime keeps the last value the
		/// countdown loop read, and ResumeReconTime restarts from that value.
		/// </summary>
		public void PauseReconTime()
		{
			if(TimerManager.instance.IsTimerExist(attackStartTimerKey))
			{
				TimerManager.instance.RemoveTimerItem(attackStartTimerKey);
			}
		}
		
		/// <summary>
		/// Re-creates the scouting timer from the last polled remaining time; nothing happens if
		/// the timer still exists.
		/// </summary>
		public void ResumeReconTime()
		{
			if(!TimerManager.instance.IsTimerExist(attackStartTimerKey))
			{
				TimerManager.instance.AddTimerItem(TimerManager.TimerType.LocalRealTime, attackStartTimerKey, ShowMoveToGuildWarMapPopup, null, currentRemainedReconTime);
			}
		}
		
		/// <summary>
		/// Scouting ran out. Any current popup is replaced by a one-button popup whose confirm and
		/// close actions both lead to GuildWarAttackVisitEnd.
		/// </summary>
		public void ShowMoveToGuildWarMapPopup(System.Object arg)
		{
			_isEndRecon = true;
			PopupManager.instance.Dequeue();
			OneButtonPopup.InitArguments args = new OneButtonPopup.InitArguments();
			args.titleText = LocalizationTable.instance.GetString(LocalizationType.GuildWarPopUp_ReconEndTitle); //s5_guildwar_401
			args.descText = LocalizationTable.instance.GetString(LocalizationType.GuildWarPopUp_ReconEndDesc); //s5_guildwar_402  
			args.resourceType = BasePopup.ResourceType.NONE;
			args.buttonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Confirm); //s20_100_st_001
			args.buttonArg = true;
			args.buttonClickHandler = GuildWarAttackVisitEnd;
			args.closeButtonArg = true;
			args.closeButtonClilckHandler = GuildWarAttackVisitEnd;
			PopupManager.instance.Enqueue<OneButtonPopup>(args, BasePopup.PopupType.NORMAL);
		}
		
		/// <summary>
		/// Closes the popup and cancels the scouting timer. A locked target first tells the server
		/// the visit ended, with Exit as the reply callback; an unlocked target exits at once.
		/// </summary>
		public void GuildWarAttackVisitEnd(System.Object arg)
		{
			PopupManager.instance.Dequeue();		
			if(TimerManager.instance.IsTimerExist(attackStartTimerKey))
			{
				TimerManager.instance.RemoveTimerItem(attackStartTimerKey);
			}
			
			if(isLock)
			{
				int mapPos = 0;
				
				// Unlike guildWarMapPos, this checks the protector slot before the town type. When
				// only one of them is set, both give the same number.
				if(guildProtectorSlot != ProtectorSlot.NONE)
				{
					mapPos = (int)guildProtectorSlot;
				}
				else if(guildTownType != GuildTownType.NONE)
				{
					mapPos = (int)guildTownType;
				}
				NetworkManager.instance.RequestGuildWarVisitEnd(guildUid, mapPos, Exit);
			}
			else
			{
				Exit();
			}
		}
		
		
		private bool				_isEndRecon = false;
		
		private long				currentRemainedReconTime = 0;
		
		/// <summary>
		/// The battle countdown runs in game time, so it follows TimerManager's speed. Its expiry
		/// calls EndBattle, and the label is refreshed only when the remaining value changes.
		/// </summary>
		private IEnumerator ShowRemainEndBattleTime()
        {
			if(!TimerManager.instance.IsTimerExist(attackEndTimerKey))
			{
				TimerManager.instance.AddTimerItem(TimerManager.TimerType.LocalGameTime, attackEndTimerKey, EndBattle, null, ConfigDataTable.instance.attackTime);
			}	
			
			
			_GuildWarUI.remainTimeStateLabel.text = LocalizationTable.instance.GetString(LocalizationType.AttackHud_RemainEndBattleTime);
			
			// This local hides the field of the same name, so the scouting and battle countdowns
			// track their labels separately.
			long oldRemainedTime = 0;
			while(this.uiMode == UIModeType.BATTLE)  
			{			
				_currentRemainingTime = TimerManager.instance.GetRemainingTime(attackEndTimerKey);
				if(_currentRemainingTime != oldRemainedTime)
				{
					oldRemainedTime = _currentRemainingTime;
					_GuildWarUI.remainTimeLabel.text = JWWW.instance.serverTimestamp.GetRemainingTimeToString(currentRemainingTime, false);
				}
				yield return null;
			}
			
			// Leaving BATTLE through the result or an exit removes the countdown, so a late expiry
			// cannot call EndBattle again.
			TimerManager.instance.RemoveTimerItem(attackEndTimerKey);
        }
	
	
        /// <summary>
        /// Refreshes counts only on buttons that exist; troop types without a button are skipped.
        /// </summary>
        private void UpdateTroopUI()
        {
            foreach (KeyValuePair<TroopType, int> troopTypeCount in this.troopCounts)
            {
                RenriVo.GUI.Components.AttackDeployButton deployButton = null;

                if (this._deployButtons.TryGetValue(troopTypeCount.Key, out deployButton) == true)
                {
                    deployButton.UpdateTroopCount(troopTypeCount.Value);
                }
            }
			
            foreach (KeyValuePair<TroopType, List<TroopObject>> preSetTroopObject in _presetTroopObjects)
            {
				RenriVo.GUI.Components.AttackDeployButton deployButton = null;

				if (this._presetDeploybuttons.TryGetValue(preSetTroopObject.Key, out deployButton) == true)
                {
					deployButton.UpdateTroopCount(preSetTroopObject.Value.Count);
                }
            }
        }


        private void UIResult()
        {            
            StartCoroutine(ActivateResultWindow());
        }

        /// <summary>
        /// The one-second wait at normal speed lets the end animation show before the result window
        /// is pushed, and the tile colour is reset to white afterwards.
        /// </summary>
        IEnumerator ActivateResultWindow()
        {
			// 애니메이션 완료시 화면전환 없이 연출이 보이도록 추가함
            TimerManager.instance.speed = 1f; 
			yield return new WaitForSeconds(1f);
            WindowManager.instance.PushWindow<GuildAttackResultWindow>();
			
            Main.instance.quarterMapSubController.InitTileCanDeploy(Color.white);
            yield break;
        }
		
		/// <summary>
		/// Closes without the timer clearing and the EXITING mode that Exit sets, and always takes
		/// the guild war map path.
		/// </summary>
		public override void Close()
        {
			StartCoroutine(ExitInterval());
		}
		
		/// <summary>
		/// A system-priority popup whose only button exits through the full reload into build mode.
		/// </summary>
		public void ShowGuildWarErrorPopup()
		{
			SystemOneButtonPopup.InitArguments args = new SystemOneButtonPopup.InitArguments();
			args.titleText = LocalizationTable.instance.GetString(LocalizationType.ServerError_ProgressNotTitle);
			args.descText = LocalizationTable.instance.GetString(LocalizationType.ServerError_ProgressNotDesc); //s20_100_st_046
			args.buttonText = LocalizationTable.instance.GetString(LocalizationType.ServerError_ReturnButton); //s20_100_st_001
			args.buttonClickHandler = ((arg) =>
			{				
				PopupManager.instance.Dequeue();
				Exit(1);				
			});
			PopupManager.instance.Enqueue<SystemOneButtonPopup>(args, BasePopup.PopupType.SYSTEM);
		}
		
		public void ShowGuildWarStatusNotWarErrorPopup()
		{
			SystemOneButtonPopup.InitArguments args = new SystemOneButtonPopup.InitArguments();
			args.titleText = LocalizationTable.instance.GetString(LocalizationType.ServerError_ProgressNotTitle);
			args.descText = LocalizationTable.instance.GetString(LocalizationType.ServerError_GuildWarStatusNotWar); //s20_100_st_047
			args.buttonText = LocalizationTable.instance.GetString(LocalizationType.ServerError_ReturnButton); //s20_100_st_001
			args.buttonClickHandler = ((arg) =>
			{				
				PopupManager.instance.Dequeue();
				Exit(1);				
			});
			PopupManager.instance.Enqueue<SystemOneButtonPopup>(args, BasePopup.PopupType.SYSTEM);
		}
		
        /// <summary>
        /// Places a level-1 tomb on the defender's map where a unit died, if a level-1 tomb entry
        /// exists. The tomb records whether it belongs to a hero and is added to newTombsCreated.
        /// </summary>
        private void CreateTomb(Vector3 position, bool isTombForHero)
        {
            int level = 1;
            List<BgProductTable> tombBgProductTables = Player.Bg.BgTable.instance.bgProductTablesForSearch[BgType.TOMB];
            BgProductTable tombProductTable = null;
            for (int i = 0; i < tombBgProductTables.Count; i++)
            {
                if (tombBgProductTables[i].level == level)
                {
                    tombProductTable = tombBgProductTables[i];
                    break;
                }
            }

            if (tombProductTable == null)
            {
                return;
            }

            IntVector2 tilePos = myPlayerData.enemyPlayerData.bgData.ConvertPosToTilePos(position);
            BgTileObject alreadyExistTile = myPlayerData.enemyPlayerData.bgData.GetTile(tilePos.x, tilePos.y);
            // A tomb is placed only on an empty tile, so a unit that dies on a building or another
            // tomb leaves none.
            if (alreadyExistTile == null)
            {
                BgObject newTomb = myPlayerData.enemyPlayerData.bgData.CreateNewBgTileObject(tombProductTable, tilePos, false, true);
                (newTomb as BgTomb).isTombOwnerHero = isTombForHero;
                this.newTombsCreated.Add(newTomb);
            }
        }
		
		
		
		/// <summary>
		/// Death callback for defender buildings and for troops and heroes on both sides. A
		/// destroyed building can win the battle or rearrange walls, while a unit death adds a tomb
		/// and can end the battle once the player has nothing left to fight with.
		/// </summary>
		private void CheckGameOver(System.Object destroyedObject)
        {
            BgObject bgObject = destroyedObject as BgObject;
            if (bgObject != null)
            {
                // Destroying every defender building sets the win and ends the battle. EndBattle's
                // own latch keeps later deaths from starting it again.
                if (myPlayerData.enemyPlayerData.bgData.IsAllBgObjectsDestroyed == true)
                {
                    _winBattle = true;
                    EndBattle(null);
                }

                if (bgObject.bgType == BgType.WALL || bgObject.bgType == BgType.GUILDWALL)
                {
                    ArrangeDestroyedWall(bgObject as BgWall);
                }
                return;
            }

            if (destroyedObject is TroopObject)
            {
                TroopObject troop = destroyedObject as TroopObject;
                // External troops are taken out of the player's deployed list, so they do not
                // count in the checks below.
                if (troop.isExternal == true)
                {   
                    myPlayerData.troopData.deployedTroopObjects.Remove(troop);
                }
            }

            // Only human troops and heroes leave tombs.
            if (destroyedObject is TroopObject && (destroyedObject as TroopObject).troopRaceType == TroopRaceType.HUMAN)
            {
                CreateTomb((destroyedObject as TroopObject).position, false);
            }
            else if (destroyedObject is HeroObject)
            {
                CreateTomb((destroyedObject as HeroObject).position, true);
            }
           

            // Loss-out check: every troop and preset troop is deployed, all deployed troops are
            // dead, and every hero is deployed and dead. The result stays whatever _winBattle
            // already holds.
            if (myPlayerData.troopData.isAllTroopObjectsDeployed && myPlayerData.troopData.isAllDeployedTroopObjectsDead && totalPresetTroopCount == _deployedPresetTroopObjects.Count && myPlayerData.heroData.deployedHeroObjectCount == heroObjectsInHeroTemple.Count && myPlayerData.heroData.deadHeroObjectCount == myPlayerData.heroData.deployedHeroObjectCount)
            {
                EndBattle(null);
                return;
            }			
            
            // Same end, but when the only living deployed troop is a trojan horse and all heroes
            // are deployed and dead.
            if (myPlayerData.troopData.isAllTroopObjectsDeployed && totalPresetTroopCount == _deployedPresetTroopObjects.Count)
            {
                List<TroopObject> aliveTroops = myPlayerData.troopData.GetAliveDeployedTroopObject();
                if (aliveTroops.Count() == 1 && aliveTroops[0].troopType == TroopType.TROJANHORSE)
                {
                    if (myPlayerData.heroData.deployedHeroObjectCount == heroObjectsInHeroTemple.Count && myPlayerData.heroData.deadHeroObjectCount == myPlayerData.heroData.deployedHeroObjectCount)
                    {
                        EndBattle(null);
                    }
                }
            }			
        }

        /// <summary>
        /// Handles a press on a troop, preset or hero button. It releases the other buttons,
        /// updates the hero selection marker and sets what the next tap will deploy. A troop type
        /// with nothing left to deploy clears the selection.
        /// </summary>
        public void OnDeployButtonClick(Player.Troop.TroopType selectedButtonTroopType, bool isSelectedPresetTroop)
        {
			if(this.myDeployedHero != null && selectedButtonTroopType != TroopType.NONE)
			{
				this.myDeployedHero.isHeroSkillInputMode = false;
			}
			
			if(isSelectedPresetTroop != isPresetTroop)
			{
				isPresetTroop = isSelectedPresetTroop;
			}
			
			//복귀
			foreach (RenriVo.GUI.Components.AttackDeployButton value in isSelectedPresetTroop ? _presetDeploybuttons.Values : _deployButtons.Values)
			{
				// Within the pressed button's own group, only buttons of other types are released.
				if(value.deployTroopType!= selectedButtonTroopType)
				{
					value.isPressed = false;
				}
			}
			// Every button in the other group is released.
			foreach (RenriVo.GUI.Components.AttackDeployButton value in isSelectedPresetTroop ? _deployButtons.Values : _presetDeploybuttons.Values)
			{
				 value.isPressed = false;
			}

            // For the hero button, the marker follows the selected hero while it is alive, and the
            // selected hero's own button stays pressed.
            if (selectedButtonTroopType == TroopType.HERO)
            {
                int heroCount = this.heroObjectsInHeroTemple.Count;
                for (int i = 0; i < heroCount; i++)
                {
                    if (this._GuildWarUI.heroDeployButtons[i].currentHeroObject != this.selectedHero)
                    {
                       this._GuildWarUI.heroDeployButtons[i].isPressed = false;
                    }
                }

                if (this._heroSelectionEffect != null)
                {
                    if (this.selectedHero.isAlive == true)
                    {
                        this.SetHeroSelectEffect(this.selectedHero, true);
                    }
                    else
                    {
                        this.SetHeroSelectEffect(null, false);
                    }
                }

                // While isHeroDeployed is false, the press arms hero deployment. Otherwise troop
                // selection is cleared, and the product type stays HERO only if some hero has not
                // been deployed yet.
                if (this.isHeroDeployed == false)
                {
                    this._toBeDeployTroopType = TroopType.HERO;
                    this._selectedButtonTroopType = TroopType.HERO;
                    this._toBeDeployProductType = ProductType.HERO;
                }
                else
                {
                    this._toBeDeployTroopType = TroopType.NONE;
                    this._selectedButtonTroopType = TroopType.NONE;
                    bool isAllHeroDeployed = true;

                    foreach (HeroObject heroObject in this.heroObjectsInHeroTemple)
                    {
                        if (heroObject.isDeployed == false)
                        {
                            isAllHeroDeployed = false;
                            break;
                        }
                    }

                    if (isAllHeroDeployed == true)
                    {
                        this._toBeDeployProductType = ProductType.NONE;
                    }
                    else
                    {
                        this._toBeDeployProductType = ProductType.HERO;
                    }
                }

                return;
            }

            // Pressing any troop button releases every hero button.
            int heroObjectCount = this.heroObjectsInHeroTemple.Count;
            for (int i = 0; i < heroObjectCount; i++)
            {
                this._heroDeployButton[i].isPressed = false;
            }

            // The count comes from the regular or the preset stock, depending on which group was
            // pressed.
            int deployableTroopObjectCount = this.GetDeployableTroopObjectCount(selectedButtonTroopType,isSelectedPresetTroop);
            if (deployableTroopObjectCount > 0)
            {
                this._selectedButtonTroopType = selectedButtonTroopType;
                this._toBeDeployProductType = ProductType.TROOP;
                this._toBeDeployTroopType = selectedButtonTroopType;
            }
            else
            {
                this._selectedButtonTroopType = TroopType.NONE;
                this._toBeDeployProductType = ProductType.NONE;
                this._toBeDeployTroopType = TroopType.NONE;
            }            
        }



        /// <summary>
        /// Creates the marker lazily if it does not exist yet, and returns quietly when it cannot
        /// be created. The marker is shown only for a deployed hero; if the hero's object is
        /// active, the marker is parented to it and kept upright by a coroutine running on that
        /// hero.
        /// </summary>
        public override void SetHeroSelectEffect(HeroObject selectedHero, bool activate)
        {
            if (this._heroSelectionEffect == null)
            {
                if (string.IsNullOrEmpty(this.heroSelectionPrefabRes) == false)
                {
                    this._heroSelectionEffect = Instantiate(ResourceManager.instance.LoadResource<GameObject>(this.heroSelectionPrefabRes), Vector3.zero, Quaternion.identity) as GameObject;
                    if (this._heroSelectionEffect != null)
                    {
                        this._heroSelectionEffect.SetActive(false);
                    }
                    else
                    {
                        return;
                    }
                }
                else
                {
                    return;
                }
            }

            if (activate == false)
            {
                this._heroSelectionEffect.SetActive(false);
                return;
            }

            if (selectedHero == null)
            {
                return;
            }

            this._heroSelectionEffect.transform.position = selectedHero.position;
            this._heroSelectionEffect.transform.localScale = Vector3.one;
            
            if(selectedHero.isDeployed)
            {
                this._heroSelectionEffect.SetActive(true);
            }
            else
            {
                this._heroSelectionEffect.SetActive(false);
            }
            
            // Because the coroutine runs on the hero's component, it stops when that hero object
            // is destroyed or disabled.
            if (selectedHero.compHeroObject != null && selectedHero.compHeroObject.gameObject.activeSelf == true)
            {
                this._heroSelectionEffect.transform.parent = selectedHero.compHeroObject.transform;
                selectedHero.compHeroObject.StartCoroutine(this.HeroSelectionEffectFixedRotation());
            }            
        }

        /// <summary>
        /// Resets the world rotation every frame while the marker is active, so the hero's turning
        /// does not rotate it.
        /// </summary>
        private IEnumerator HeroSelectionEffectFixedRotation()
        {
            while (this._heroSelectionEffect != null && this._heroSelectionEffect.activeSelf == true)
            {
                this._heroSelectionEffect.transform.rotation = Quaternion.identity;
                yield return null;
            }
        }



        /// <summary>
        /// The first star earned marks the battle as won. The end-battle button is then relabelled,
        /// but the battle keeps running until EndBattle is called.
        /// </summary>
        private void IsWin()
        {
            if (this._winBattle == true)
            {
                return;
            }

            if (myPlayerData.enemyPlayerData.bgData.starsFromBattle == 0)
            {
                return;
            }

            _winBattle = true;

            if (this._GuildWarUI != null && this._GuildWarUI.endBattleButtonGo.gameObject.activeInHierarchy == true)
            {
                this._GuildWarUI.endBattleButtonGo.GetComponentInChildren<UILabel>().text = LocalizationTable.instance.GetString(LocalizationType.AttackHud_EndBattle);
            }
        }

        /// <summary>
        /// The marker may have been parented to a hero, so destroying it here also detaches it from
        /// that hero.
        /// </summary>
        private void DestroyHeroSelectionEffect()
        {
            if (this._heroSelectionEffect != null)
            {
                GameObject.Destroy(this._heroSelectionEffect);
            }
        }
		
		public int GetGuildWarScore()
		{
			int score = 0;

			if(guildTownType != GuildTownType.NONE)
			{
			}
			else if(guildProtectorSlot != ProtectorSlot.NONE)
			{
			}
			
			return score;
		}
		
    }
}
