/*
 * Runs an attack battle, either against an opponent matched by the server or against a mission map
 * loaded from a local preset. Activation loads both players' data, builds the enemy base, heroes
 * and troops in a staged loading coroutine, then shows the deploy HUD with a scouting countdown.
 * The first deployment, or the end of that countdown, calls EnterAttackMode, which starts the
 * battle countdown. Destruction and death callbacks lead into CheckGameOver and EndBattle, whose
 * guard flag lets the end-of-battle coroutine run only once; that coroutine records results and
 * opens the result window. Retreat, Refresh, scouting and Exit leave through loading-screen
 * coroutines that tear the scene down and reactivate this controller, another controller or the
 * base, with uiMode ending the countdown loops.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Beebyte.Obfuscator;
using RenriVo.Base;
using RenriVo.Base.Event;
using RenriVo.GUI;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Components;
using RenriVo.GUI.Hud;
using RenriVo.GUI.Popup;
using RenriVo.GUI.WhiteInOut;
using RenriVo.Manager;
using LocalizationSystem;
using Player;
using Player.Boosting;
using Player.Bg;
using Player.Bg.Interface;
using Player.Common.Interface;
using Player.DailyMission;
using Player.Guild;
using Player.Hero;
using Player.Mission;
using Player.Product;
using Player.Troop;
using Player.Troop.FSM;
using UnityEngine;
using RenriVo.AssistantSystem.J;

namespace RenriVo.Controller.MainController
{
    public class AttackController : BattleController
    {
        /// <summary>
        /// Sets up the empty collections and fixed values the class relies on. These are the scout
        /// and battle countdown keys "AttackStart" and "AttackEnd", the 0.1 second pause that
        /// ActivateResultWindow waits before opening a window, and a revenge id of
        /// DEFAULT_BATTLE_LOG_ID, which marks an ordinary battle.
        /// </summary>
        public AttackController() {
            _selectedButtonTroopType = TroopType.NONE;
            _toBeDeployTroopType = TroopType.NONE;
            _deployButtons = new Dictionary<TroopType, AttackDeployButton>();
            _presetDeploybuttons = new Dictionary<TroopType, AttackDeployButton>();
            _heroDeployButton = new List<AttackDeployButton>();
            attackStartTimerKey = "AttackStart";
            attackEndTimerKey = "AttackEnd";
            _delayTime = 0.1f;

            _presetHeroObjects = new List<HeroObject>();
            newTombsCreated = new List<BgObject>();
            _receivedRewardListForMission = new List<MissionReward>();
            _revengeBattleId = DEFAULT_BATTLE_LOG_ID;
            _myTrojanHorseId = string.Empty;
        }

        /// <summary>
        /// Resource path of the hero selection marker. When it is empty, NormalUI and
        /// SetHeroSelectEffect create no marker, and the code that uses the marker skips it.
        /// </summary>
        [GameObjectWeakRef]
        public string heroSelectionPrefabRes;

        /// <summary>
        /// Holds the mission preset heroes made by SetupPresetHero. DestroyAllPresetHeroGo destroys
        /// their game objects and empties the list, and Init also clears it for each new battle.
        /// </summary>
        private List<HeroObject> _presetHeroObjects;
        
        /// <summary>
        /// Holds the raw matching response, stored by ActivateInterval in ATTACK mode only. The
        /// mode-specific ExitInterval clears it when the controller leaves toward another mode.
        /// </summary>
        private Dictionary<string, object> _backupEnemyPlayerData;
        /// <summary>
        /// Yields the live list lazily, so a caller sees the heroes present when its enumeration
        /// begins, not a copy taken earlier.
        /// </summary>
        public IEnumerable<HeroObject> presetHeroObjects
        {
            get
            {
                foreach (HeroObject heroObject in this._presetHeroObjects)
                {
                    yield return heroObject;
                }
                yield break;
            }
        }
        /// <summary>
        /// Taken from the "max" entry of the matching data in ATTACK mode, while loseTrophy below
        /// comes from "min". Init resets both to 0, so missions show 0.
        /// </summary>
        public int winTrophy { get; private set; }

        public int loseTrophy { get; private set; }

        /// <summary>
        /// Taken from the "attack_event_type" entry of the matching data. It is cast directly from
        /// the integer the server sends.
        /// </summary>
        public EventType bonusEventType { get; private set; }

        public Dictionary<string, object> backupEnemyPlayerData { get { return _backupEnemyPlayerData; } }

        /// <summary>
        /// Tombs that CreateTomb added to the enemy map during this battle. Init clears the list.
        /// </summary>
        public List<BgObject> newTombsCreated;

        /// <summary>
        /// Mission rewards computed by CreateMissionResult. They are handed to the mission result
        /// window, and Init clears them.
        /// </summary>
        private List<MissionReward> _receivedRewardListForMission;
        /// <summary>
        /// The revenge battle log id. It is compared with DEFAULT_BATTLE_LOG_ID to choose the exit
        /// path, the result request and the revenge start request.
        /// </summary>
        private int _revengeBattleId;
        /// <summary>
        /// Makes sure RequestAcquiredStar goes out at most once per battle. It is reset in Init.
        /// </summary>
        private bool _isAcquiredStarRequestSent;
        /// <summary>
        /// Guards Retreat and Refresh so that only the first call starts a scene change. Init sets
        /// it back to true for the next battle.
        /// </summary>
        private bool _isSceneChangeAllowed;
        /// <summary>
        /// True when ActivateInterval receives no player dictionary, as on a refresh, a scout or a
        /// mission restart. In that case the existing player data, trojan horse id, camera size and
        /// scenery are kept instead of rebuilt.
        /// </summary>
        private bool _isNextMode;
        /// <summary>
        /// Set from the "revive" argument of a refresh. When it is true, RefreshInterval charges no
        /// gold for the new search.
        /// </summary>
        private bool _isMatchingAfterRevive = false;

        private Dictionary<string, object> _myPlayerDataDic;

        /// <summary>
        /// Trojan horse id returned by the first full activation. A next-mode activation passes it
        /// back to SetupTrojanHorse so the same horse is kept.
        /// </summary>
        private string _myTrojanHorseId;

        #region Override Functions

        protected override bool IsDeployAllowed()
        {
            return true;
        }

        protected override bool IsDeployAllowedAtPos(Vector3 worldPos)
        {
            // Both deploy checks ask the defender's base, because troops land on the enemy map.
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

        public override PlayerData GetDefender()
        {
            // The defender is always the enemy linked to myPlayerData. ActivateInterval sets that
            // link in both directions, and Deactivate breaks it.
            return myPlayerData.enemyPlayerData;
        }

        protected override PlayerData GetAttacker()
        {
            return myPlayerData;
        }

        /// <summary>
        /// Returns the origin when no defender exists. A point dragged over a blocked tile is moved
        /// by that tile's fixed offset, but only when the moved point can take a deployment; trojan
        /// horses skip this correction. When the tile under the original point holds an obstacle,
        /// the result is then pushed one unit directly away from the obstacle's center: a point 3
        /// units east of the center ends 4 units east.
        /// </summary>
        protected override Vector3 GetDeployablePosFromPos(TroopType deployTroopType, Vector3 pos)
        {
            Vector3 result = pos;
            PlayerData defender = this.GetDefender();
            if (defender == null)
            {
                return Vector3.zero;
            }
            IntVector2 pos2 = defender.bgData.ConvertPosToTilePos(pos);
            if (!this.IsDeployAllowedAtTile(pos2) && deployTroopType != TroopType.TROJANHORSE)
            {
                Vector3 vec = pos + defender.bgData.GetFixedPosition(pos2);
                if (this._fingerInput.isDragging && this.IsDeployAllowedAtPos(vec))
                {
                    result = vec;
                }
            }
            if (defender.bgData.GetTile(pos2.x, pos2.y) is BgObstacle)
            {
                result += (result - defender.bgData.GetTile(pos2.x, pos2.y).compBgTileObject.centerPoint).normalized;
            }
            return result;
        }

        protected override Vector3 GetWalkablePos(Vector3 pos)
        {
            return pos;
        }

        /// <summary>
        /// Everything counts as deployed only when all troops are out and the number of deployed
        /// heroes equals the number of heroes chosen for this attack.
        /// </summary>
        protected override bool IsAllDeployed()
        {
            return this.myPlayerData.troopData.isAllTroopObjectsDeployed && this.myPlayerData.heroData.deployedHeroObjectCount == this.heroObjectsInHeroTemple.Count;
        }

        public bool isHeroDeployed { get; private set; }

        /// <summary>
        /// Null until the server answers RequestAttackResult. The attack result window shows a
        /// trophy count only if this answer has already arrived when the window opens.
        /// </summary>
        public AttackResultServerParam attackResult { get; private set; }

        /// <summary>
        /// Server timestamp stamped when the enemy data is built. Init resets it to 0, and the
        /// mission log and mission window report it.
        /// </summary>
        public long battleStartTime { get; private set; }

        /// <summary>
        /// When true, EndBattleCoroutine skips its one-second pause. The confirm popup sets it, and
        /// so does Retreat outside ATTACK mode; Init clears it.
        /// </summary>
        public bool isEndImmediately { get; set; }

        // 복수전 로그 Id
        public int revengeBattleId
        {
            get
            {
                return _revengeBattleId;
            }
        }

        public bool isSceneChangeAllowed
        {
            get
            {
                return _isSceneChangeAllowed;
            }
            set
            {
                _isSceneChangeAllowed = value;
            }
        }

        /// <summary>
        /// Leaves the current battle once per activation. While still scouting in ATTACK mode, it
        /// tells the server the matching has ended, then either returns to the multi-search list or
        /// exits to the base. While scouting in a mission, or at any point during the battle, it
        /// ends the battle instead, which leads into the result flow.
        /// </summary>
        public void Retreat()
        {
            if (!_isSceneChangeAllowed)
            {
                return;
            }
            _isSceneChangeAllowed = false;

            if (state == StateType.NORMAL)
            {
                Main.instance.backButtonAction = null;
                if (Main.instance.gameMode == Main.GameModeType.ATTACK)
                {
                    // A revenge battle (_revengeBattleId other than DEFAULT_BATTLE_LOG_ID) always exits to the base,
                    // even during a multi-search session.
                    if(Main.instance.myPlayerDataManager.isMultiSearchAttack && _revengeBattleId == DEFAULT_BATTLE_LOG_ID)
                    {
                        NetworkManager.instance.RequestMatchingEnd(MoveToMultiSearch, myPlayerData.enemyPlayerData.userId, _revengeBattleId);
                    }
                    else
                    {
                        NetworkManager.instance.RequestMatchingEnd(Exit, myPlayerData.enemyPlayerData.userId, _revengeBattleId);
                    }
                }
                else
                {
                    isEndImmediately = true;
                    EndBattle(null);

                }
            }
            else if(state == StateType.BATTLE)
            {
                EndBattle(null);
            }
        }

        /// <summary>
        /// Single entry point for ending a battle, reached from CheckGameOver, the battle timer,
        /// the confirm popup and Retreat. It takes an object argument so it can serve as a timer
        /// callback. _endBattleInvoked lets only the first call through, so a base wipe and troop
        /// deaths in the same frame end the battle once. Any open popup is dismissed first, and
        /// isWon copies _winBattle as it stands at that moment.
        /// </summary>
        public void EndBattle(object args)
        {
            if(_endBattleInvoked == false)
            {
                if (PopupManager.instance.IsPopupActive())
                {
                    PopupManager.instance.Dequeue();
                }

                _endBattleInvoked = true;
                Main.instance.backButtonAction = null;
                SetBattleEndTime();

                isWon = _winBattle;
                StartCoroutine(EndBattleCoroutine());
            }
        }

        /// <summary>
        /// Tears the battle down in a fixed order. Units are cleared and the battle result is
        /// recorded first. Mission results are built locally, before own troops are restored and
        /// the result UI starts. Only after one more frame does a non-mission battle ask the server
        /// for its result.
        /// </summary>
        IEnumerator EndBattleCoroutine()
        {
            // Missions show no progress dialog, because their result is computed locally and no
            // server round trip follows.
            if (currentMissionTable == null)
            {
                NguiController.instance.ShowProgressDialog();
            }
            ChangeAniStateBattleEnd(true);
            GetDefender().troopData.DestroyGarrisonTroop();

            // The delayed start notice to the server is no longer needed once the battle ends.
            if (RenriVo.Base.TimerManager.instance.IsTimerExist(GetAttackStartTimerKey()))
            {
                RenriVo.Base.TimerManager.instance.RemoveTimerItem(GetAttackStartTimerKey());
            }
            RenriVo.Base.TimerManager.instance.speed = 1;

			// Waits one second before teardown unless isEndImmediately is set.
			if(isEndImmediately != true)
			{
    		    yield return new WaitForSeconds(1f);
			}

            RemovePresetTroops();
            myPlayerData.troopData.RemoveAllSummonedTroops();

            // On a loss every deployed troop is marked dead, so GetDeadDeployedTroopObjects below
            // counts all of them.
            if (!_winBattle)
            {
                foreach (TroopObject troopObject in myPlayerData.troopData.deployedTroopObjects)
                {
                    troopObject.isAlive = false;
                }
            }

            if (_winBattle)
            {
                EventManager.instance.battleResult = EventManager.battleResultState.WIN;
            }
            else
            {
                EventManager.instance.battleResult = EventManager.battleResultState.LOSE;
            }

            // Donation troops that were deployed are marked dead whatever the outcome.
            if (isDeployedDonationTroops == true)
            {
                for (int i = 0; i < deployedTroopObjectsInDonation.Count; i++)
                {
                    deployedTroopObjectsInDonation[i].isAlive = false;
                }
            }
            
            deadTroopObjects = myPlayerData.troopData.GetDeadDeployedTroopObjects();

            DestroyBgShot();
            DestroyTroopShot();
            NguiController.instance.RemoveGarrisonEffect();
			
            // Missions build their rewards, progress and action log here; ATTACK battles get
            // theirs from the server further down.
            if (currentMissionTable != null)
            {
                CreateMissionResult(_winBattle);
            }
			
			Main.instance.myPlayerDataManager.playerData.troopData.RestoreHealthyTroops();
			
            CreateBattleResultUI(_winBattle);

            // Replays are stripped of hero objects and saved only for ATTACK battles, not for
            // missions.
            if (Main.instance.gameMode == Main.GameModeType.ATTACK)
            {
                ReplayManager.instance.StripHeroObjects();
                ReplayManager.instance.SaveRecords();
            }

            yield return null;

            // Runs one frame after the result UI started. ResponseAttackResult applies the answer
            // when it arrives.
            if (currentMissionTable == null)
            {
                RequestAttackResult(ResponseAttackResult, _revengeBattleId);
            }
        }

        /// <summary>
        /// Clears popups, the top window and progress bars, then sets the WIN or LOSE state. The
        /// *_ENTERING ui mode is replaced in the same call by WinInterval or LoseInterval, because
        /// a coroutine runs up to its first yield inside StartCoroutine.
        /// </summary>
        void CreateBattleResultUI(bool isWon)
        {
            PopupManager.instance.Clear();
            WindowManager.instance.PopWindow();
            NguiController.instance.RemoveProgressBarAll();

            if (isWon == true)
            {
                state = StateType.WIN;
                uiMode = UIModeType.WIN_ENTERING;
                StartCoroutine(WinInterval());
            }
            else
            {
                state = StateType.LOSE;
                uiMode = UIModeType.LOSE_ENTERING;
                StartCoroutine(LoseInterval());
            }

        }

        /// <summary>
        /// Callback type passed to NetworkManager for the attack result.
        /// </summary>
        public delegate void AttackResultDelegate(AttackResultServerParam param);

        /// <summary>
        /// Server attack-result values. ResponseAttackResult applies next_fever,
        /// deployedHeroExpList, the final resource totals and winningStreakCnt. The attack result
        /// window reads trophyToAdd.
        /// </summary>
        public class AttackResultServerParam
        {
            public AttackResultServerParam()
            {
            }

            public bool next_fever
            {
                get;
                set;
            }

            public int trophyToAdd
            {
                get;
                set;
            }

            public List<AttackReward> rewards
            {
                get;
                set;
            }

            public Dictionary<string, int> deployedHeroExpList
            {
                get;
                set;
            }

            public int defenderTownhallLevel
            {
                get;
                set;
            }

            public int finalGold
            {
                get;
                set;
            }

            public int finalNectar
            {
                get;
                set;
            }

            public int finalAether
            {
                get;
                set;
            }

            public EventType eventType
            {
                get;
                set;
            }
            public int winningStreakCnt
            {
                get;
                set;
            }

            public AttackReward specialReward
            {
                get;
                set;
            }
        }

        /// <summary>
        /// Applies the server's attack result to local data. A null result changes nothing,
        /// including the daily mission counts.
        /// </summary>
        void ResponseAttackResult(AttackResultServerParam param)
        {
            if (param != null)
            {
                attackResult = param;
                myPlayerData.basicData.feverMode = attackResult.next_fever;

                // Hero experience only ever moves up here. A server value of 900 over a local 850
                // sets 900, while 800 leaves the local 850 alone.
                if (param.deployedHeroExpList != null)
                {
                    foreach (KeyValuePair<string, int> deployHero in param.deployedHeroExpList)
                    {
                        string heroId = deployHero.Key;

                        if (!String.IsNullOrEmpty(heroId))
                        {
                            int exp = deployHero.Value;
                            HeroObject heroObject = this.myPlayerData.heroData.GetHeroObjectByHeroID(heroId);
                            if (heroObject != null)
                            {
                                if (heroObject.exp < exp)
                                {
                                    heroObject.exp = exp;
                                }
                            }
                        }

                    }
                }

                // Resources are synced by storing only the shortfall. With finalGold at 5000 and a
                // local total of 4200, StoreGold receives 800. A final value of 0, or one not
                // above the local total, changes nothing, and the leftover out value is not used.
                if (param.finalGold > 0)
                {
                    int currentGold = this.myPlayerData.bgData.totalGold;
                    if (param.finalGold > currentGold)
                    {
                        int diffGold = param.finalGold - currentGold;
                        int remainingInGoldStorage;
                        this.myPlayerData.bgData.StoreGold(diffGold, out remainingInGoldStorage);
                    }
                }

                // Nectar follows the same shortfall rule as gold.
                if (param.finalNectar > 0)
                {
                    int currentNectar = this.myPlayerData.bgData.totalNectar;
                    if (param.finalNectar > currentNectar)
                    {
                        int diffNectar = param.finalNectar - currentNectar;
                        int remainingInNectarStorage;
                        this.myPlayerData.bgData.StoreNectar(diffNectar, out remainingInNectarStorage);
                    }
                }
                // Aether follows the same shortfall rule as gold.
                if (param.finalAether > 0)
                {
                    int currentAether = this.myPlayerData.bgData.totalAether;
                    if (param.finalAether > currentAether)
                    {
                        int diffAether = param.finalAether - currentAether;
                        int remainingInAetherStorage;
                        this.myPlayerData.bgData.StoreAether(diffAether, out remainingInAetherStorage);
                    }
                }
                
                // A won battle counts toward the VICTORY daily mission. In multi-search sessions,
                // wins and losses are also tallied for the all-clear tracking below.
                if (_winBattle)
                {
                    Main.instance.myPlayerDataManager.playerData.dailyMissionData.AddDailyMissionCount(DailyMissionType.VICTORY, 1);
                    
                    if (Main.instance.myPlayerDataManager.isMultiSearchAttack)
                    {
                        Main.instance.myPlayerDataManager.multiSearchWinEnemyCount++;
                    }
                }
                else
                {
                    if (Main.instance.myPlayerDataManager.isMultiSearchAttack)
                    {
                        Main.instance.myPlayerDataManager.multiSearchLostEnemyCount++;
                    }
                }

                // 연승전 정보
                if (param.winningStreakCnt > 0)
                {
                    // A streak count of 0 or less leaves the stored count unchanged.
                    Main.instance.myPlayerDataManager.playerData.battleData.winningStreakBattleInfo.cnt = param.winningStreakCnt;
                }

                // 5rocks 전체 멀티서치 완료에 대한 Track
                // 멀티서치를 한판이라도 플레이한 상태, 전멸한 상태
                // 여기서 전멸 여부에 대한 체크를 하는 이유는
                // 멀티서치 후 공격이 아닌 뒤로가기등으로 나갈경우 전멸했는지를 체크하기 어렵기 때문
                try
                {
                    // Any exception from this tracking call is caught and dropped, so it cannot
                    // stop the rest of the result from being applied.
                    if (Main.instance.myPlayerDataManager.isMultiSearchAttack && Main.instance.myPlayerDataManager.isMultiSearchEnemyAllClear == true)
                    {
                        FiveRocksManager.instance.TrackMultiSearchAllClear(Main.instance.myPlayerDataManager.multiSearchEnemyCount,
                            Main.instance.myPlayerDataManager.playerData.basicData.trophy,
                            Main.instance.myPlayerDataManager.multiSearchWinEnemyCount,
                            Main.instance.myPlayerDataManager.multiSearchLostEnemyCount);
                    }
                }
                catch (System.Exception)
                {

                }

                // Every applied result counts as one battle for daily missions, whether it was won
                // or lost.
                Main.instance.myPlayerDataManager.playerData.dailyMissionData.AddDailyMissionCount(DailyMissionType.BATTLE, 1);
            }
        }

        /// <summary>
        /// Asks for confirmation with a two-button popup. It uses end-battle wording once
        /// _winBattle is set, and retreat wording before that. Confirm ends the battle at once
        /// without the pause, while cancel only closes the popup.
        /// </summary>
        void CallBack_EndBattle()
        {
            TwoButtonPopup.InitArguments initPopupArgs = new TwoButtonPopup.InitArguments();

            initPopupArgs.titleText = _winBattle ?
                    LocalizationTable.instance.GetString(LocalizationType.EndBattlePopup_Title) :
                    LocalizationTable.instance.GetString(LocalizationType.RetreatPopup_Title);

            initPopupArgs.descText = _winBattle ?
                    LocalizationTable.instance.GetString(LocalizationType.EndBattlePopup_Desc) :
                    LocalizationTable.instance.GetString(LocalizationType.RetreatPopup_Desc);
            initPopupArgs.resourceType = BasePopup.ResourceType.NONE;
            initPopupArgs.firstButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Confirm);
            initPopupArgs.firstButtonClickHandler = ConfirmEndBattleInPopup;
            initPopupArgs.firstButtonArg = null;
            initPopupArgs.secondButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Cancel);
            initPopupArgs.secondButtonClickHandler = CancelEndBattleInPopup;
            initPopupArgs.secondButtonArg = null;

            initPopupArgs.dontApplyTargetFrame = true;

            PopupManager.instance.Enqueue<TwoButtonPopup>(initPopupArgs);
        }

        void ConfirmEndBattleInPopup(object arg)
        {
            PopupManager.instance.Dequeue();
            isEndImmediately = true;
            EndBattle(null);
        }

        void CancelEndBattleInPopup(object arg)
        {
            PopupManager.instance.Dequeue();
        }

        /// <summary>
        /// Sends the id of a bonus-attack event running at the current server time. With several
        /// such events the last one enumerated is sent, and with none the id is null. Multi-search
        /// and revenge battles use the plain result request; all other attacks use the
        /// winning-streak result request.
        /// </summary>
        void RequestAttackResult(AttackResultDelegate callback, int revengeBattleId)
        {
            string eventId = null;
            foreach (KeyValuePair<string, BaseEvent> k in EventManager.instance.battleEvent)
            {
                // The event window is strict at both ends: an event starting or ending exactly at
                // the current timestamp does not count.
                if (k.Value.startTime < JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() && k.Value.endTime > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
                {
                    if (k.Value.eventType == BaseEvent.EventType.BONUS_ATTACK)
                    {
                        eventId = k.Value.id;
                    }
                }
            }

            if (Main.instance.myPlayerDataManager.isMultiSearchAttack || _revengeBattleId != DEFAULT_BATTLE_LOG_ID)
            {
                NetworkManager.instance.RequestAttackResult(callback, revengeBattleId, eventId);
            }
            else
            {
                NetworkManager.instance.RequestWinningStreakAttackResult(callback, revengeBattleId, eventId);
            }
        }

        /// <summary>
        /// Switches to the lose music if music is enabled, sets the LOSE ui mode and opens the
        /// result window. It finishes in the frame it starts.
        /// </summary>
        IEnumerator LoseInterval()
        {
            AudioController.StopMusic();

            if (Settings.instance.music && !AudioController.IsPlaying("Lose"))
            {
                AudioController.PlayMusic("Lose", Settings.instance.musicVolume);
            }

            uiMode = UIModeType.LOSE;

            UIResult();

            yield break;
        }

        /// <summary>
        /// Same as LoseInterval, with the win music and the WIN ui mode.
        /// </summary>
        IEnumerator WinInterval()
        {
            AudioController.StopMusic();

            if (Settings.instance.music && !AudioController.IsPlaying("Win"))
            {
                AudioController.PlayMusic("Win", Settings.instance.musicVolume);
            }

            uiMode = UIModeType.WIN;

            UIResult();

            yield break;
        }

        /// <summary>
        /// Turns the scouting phase into the battle. It is the scout timer's callback and is also
        /// called by the first successful Deploy or DeployHero. Once uiMode is BATTLE, later
        /// deploys skip it and the scout countdown loop removes its own timer, so it takes effect
        /// once per battle.
        /// </summary>
        void EnterAttackMode(object args = null)
        {
            try
            {
                FiveRocksManager.PARAM_ATTACK_TYPE attackType = FiveRocksManager.PARAM_ATTACK_TYPE.NORMAL;
                if (Main.instance.gameMode == Main.GameModeType.ATTACK_MISSION)
                {
                    attackType = FiveRocksManager.PARAM_ATTACK_TYPE.MISSION;
                }
                
                if(Main.instance.myPlayerDataManager.isMultiSearchAttack == false)
                {
                    attackType = FiveRocksManager.PARAM_ATTACK_TYPE.WIN_STREAK;
                }

                FiveRocksManager.instance.TrackAttackStart(attackType, Main.instance.myPlayerDataManager.playerData.basicData.countryCode);
                FiveRocksManager.instance.TrackAttackSearchCount(Main.instance.myPlayerDataManager.playerData.basicData.trophy, Main.instance.myPlayerDataManager.attackSearchCount);
                // The search counters are reported and then reset to 0, so each one counts the
                // searches made since the last battle started. Exceptions from tracking are caught
                // and dropped.
                Main.instance.myPlayerDataManager.attackSearchCount = 0;

                FiveRocksManager.instance.TrackMultiSearchCount(Main.instance.myPlayerDataManager.playerData.basicData.trophy, Main.instance.myPlayerDataManager.multiSearchAttackSearchCount);
                Main.instance.myPlayerDataManager.multiSearchAttackSearchCount = 0; // 전투시작시 멀티서치 공격카운트를 0으로 한다.
            }
            catch (System.Exception)
            {
            }

            if (Settings.instance.music && !AudioController.IsPlaying("AttackMusic"))
            {
                AudioController.PlayMusic("AttackMusic", Settings.instance.musicVolume);
            }
            uiMode = UIModeType.BATTLE;
            state = StateType.BATTLE;

            _attackUI.InitAttackUI(false);

            // Enemy villagers evacuate and builders leave as soon as the battle starts.
            myPlayerData.enemyPlayerData.troopData.TransitionVillager(TroopTransitionType.EVACUATE);
            myPlayerData.enemyPlayerData.troopData.EvacuateBuilders();

            // 복수전일 경우 리벤지 시작 API 호출
            if (_revengeBattleId != DEFAULT_BATTLE_LOG_ID)
            {
                NetworkManager.instance.RequestRevengeStart(ResponseRevengeStart, _revengeBattleId);
            }

            // In ATTACK mode the start notice is sent after
            // attackStartSendTimeSinceEnterAttackMode, and an older timer with the same key is
            // replaced first. A star won before then cancels it in UpdatePreBattleMode; the end of
            // the battle and DestroyAll remove it too.
            if(Main.instance.gameMode == Main.GameModeType.ATTACK)
            {
                if (RenriVo.Base.TimerManager.instance.IsTimerExist(GetAttackStartTimerKey()))
                {
                    RenriVo.Base.TimerManager.instance.RemoveTimerItem(GetAttackStartTimerKey());
                }
                RenriVo.Base.TimerManager.instance.AddTimerItem(RenriVo.Base.TimerManager.TimerType.LocalGameTime, GetAttackStartTimerKey(), OnTimerRequestAttackStart, null, Base.ConfigDataTable.instance.attackStartSendTimeSinceEnterAttackMode);
            }

            // Starts the battle countdown and hides the scouting deploy area.
            AttackUI();

            SetBattleStartTime();
        }

        /// <summary>
        /// Key of the delayed start-notice timer. It is separate from attackStartTimerKey, which
        /// times the scouting countdown.
        /// </summary>
        private string GetAttackStartTimerKey()
        {
            return "ATTACK_START_TIMER_KEY";
        }

        private void OnTimerRequestAttackStart(object arg)
        {
            NetworkManager.instance.RequestAttackStart(ResponseRevengeStart);
        }

        /// <summary>
        /// Shared response handler for the revenge start and attack start requests. It takes no
        /// action on either an error or a success.
        /// </summary>
        void ResponseRevengeStart(ServerErrorType errorType, object data)
        {
            if(errorType != ServerErrorType.NONE)
            {
                return;
            }
        }

        /// <summary>
        /// Used as the RequestMatchingEnd callback when a multi-search attack is abandoned. It
        /// stops all timers and asks for a new multi-search list, using the forced enemy uid from
        /// Settings when that flag is on. The scene is not torn down here; DidRequestMultiSearch
        /// pushes the result window over it.
        /// </summary>
        public void MoveToMultiSearch(object argument = null)
        {
            RenriVo.Base.TimerManager.instance.Clear();
            RenriVo.Base.TimerManager.instance.speed = 1;

            uiMode = UIModeType.EXITING;
            Main.instance.backButtonAction = null;

            // 강제로 엔웨이를 지정하는 설정 플래그가 있을 경우 해당 엔웨이로 멀티 서치 요청
            if (Settings.instance.isForceEnemyUid == true)
            {
                NetworkManager.instance.RequestMultiSearch(DidRequestMultiSearch, false, false, Settings.instance.enemyUid);
            }
            else
            {
                NetworkManager.instance.RequestMultiSearch(DidRequestMultiSearch, false, false);
            }
        }

        /// <summary>
        /// On an error nothing is shown. On success the list is passed as a fresh, non-refresh
        /// window, and only then is the progress dialog hidden.
        /// </summary>
        void DidRequestMultiSearch(ServerErrorType errorType, object p_object)
        {
            if (errorType != ServerErrorType.NONE)
            {
                return;
            }

            List<GUI.Windows.MultiSearchUserInfo> userInfoList = p_object as List<GUI.Windows.MultiSearchUserInfo>;

            GUI.Windows.MultiSearchResultWindow.InitArguments windowArg = new GUI.Windows.MultiSearchResultWindow.InitArguments();
            windowArg.userInfoList = userInfoList;
            windowArg.isRefresh = false;
            WindowManager.instance.PushWindow<RenriVo.GUI.Windows.MultiSearchResultWindow>(windowArg);

            NguiController.instance.HideProgressDialog();
        }

        /// <summary>
        /// Callback-friendly exit to the base. It stops all timers, resets their speed and starts
        /// the loading-screen teardown.
        /// </summary>
        public void Exit(object argument = null)
        {
            RenriVo.Base.TimerManager.instance.Clear();
            RenriVo.Base.TimerManager.instance.speed = 1;

            uiMode = UIModeType.EXITING;
            StartCoroutine(ExitInterval(argument));
        }

        /// <summary>
        /// Exit toward a given mode. The argument dictionary carries the data that mode needs.
        /// </summary>
        public override void Exit(Main.GameModeType mode, object argument)
        {
            RenriVo.Base.TimerManager.instance.Clear();
            RenriVo.Base.TimerManager.instance.speed = 1;

            uiMode = UIModeType.EXITING;
            StartCoroutine(ExitInterval(mode, argument));
        }

        /// <summary>
        /// Shows the loading HUD, destroys this battle, then hands over according to the mode.
        /// DEFENSE_MISSION reads PLAYER_DATA and MISSION_INFO_TABLE from the argument, falling back
        /// to the current player data. TRAINING reads PLAYER_DATA and ENEMY_DATA and asks for the
        /// retry-attack result type. Any other mode reloads everything from the server and then
        /// reactivates the base.
        /// </summary>
        IEnumerator ExitInterval(Main.GameModeType gameMode, object argument)
        {
            yield return StartCoroutine(NguiController.instance.ActivateLoadingHud(NguiController.LoadingType.BUILD));

            WindowManager.instance.PopAllWindow();
            DestroyAll();
            Deactivate();

            yield return StartCoroutine(NguiController.instance.SetLoadingProgress(10.0f));

            switch (gameMode)
            {
                case Main.GameModeType.DEFENSE_MISSION:
                    {
                        Dictionary<string, object> argDic = argument as Dictionary<string, object>;
                        Dictionary<string, object> playerData = null;

                        if (argDic.ContainsKey("PLAYER_DATA"))
                        {
                            playerData = argDic.GetObject("PLAYER_DATA") as Dictionary<string, object>;
                        }

                        MissionCommonTable missionInfoTable = null;

                        if (argDic.ContainsKey("MISSION_INFO_TABLE"))
                        {
                            missionInfoTable = argDic.GetObject("MISSION_INFO_TABLE") as MissionCommonTable;
                        }

                        DefenseMissionController.BattleParam param = new DefenseMissionController.BattleParam();
                        if (playerData == null)
                        {
                            playerData = myPlayerData.Serialize();
                        }
                        param.playerData = playerData;
                        param.missionTable = missionInfoTable;

                        Main.instance.defenseMissionController.Activate(param);
                    }
                    break;
                case Main.GameModeType.TRAINING:
                    {
                        Dictionary<string, object> argDic = argument as Dictionary<string, object>;
                        Dictionary<string, object> playerData = null;

                        if (argDic.ContainsKey("PLAYER_DATA"))
                        {
                            playerData = argDic.GetObject("PLAYER_DATA") as Dictionary<string, object>;
                        }

                        Dictionary<string, object> enemyData = null;

                        if (argDic.ContainsKey("ENEMY_DATA"))
                        {
                            enemyData = argDic.GetObject("ENEMY_DATA") as Dictionary<string, object>;
                        }

                        TrainingController.TrainingBattleParam param = new TrainingController.TrainingBattleParam();
                        param.playerData = playerData;
                        param.enemyPlayerData = enemyData;
                        param.traingModeResultType = TrainingController.TraingModeResultType.RETRY_ATTACK_RESULT;

                        Main.instance.trainingController.Activate(param);
                    }
                    break;
                default:
                    {
                        NetworkManager.instance.RequestReadAll(ResponseReadAll);
                    }
                    break;
            }

            // The stored matching response is emptied once the next mode has been started.
            if (_backupEnemyPlayerData != null)
            {
                _backupEnemyPlayerData.Clear();
            }
        }

        /// <summary>
        /// Default exit to the base. A missing or non-dictionary argument means no player data and
        /// zoom on. Leaving a mission rebuilds the base from local data with no server call;
        /// leaving any other mode first reads the full data from the server.
        /// </summary>
        IEnumerator ExitInterval(object argument = null)
        {
            yield return StartCoroutine(NguiController.instance.ActivateLoadingHud(NguiController.LoadingType.BUILD));

            WindowManager.instance.PopAllWindow();
            PopupManager.instance.Clear();
            DestroyAll();
            Deactivate();


            // On the first app loading it only waits a frame instead of setting the progress to
            // 10.
            if (Main.instance.isFirstLoading)
            {
                yield return null;
            }
            else
            {
                yield return StartCoroutine(NguiController.instance.SetLoadingProgress(10.0f));
            }
            
            Dictionary<string, object> playerData = null;
            bool isUseZoom = true;
            if (argument != null)
            {
                Dictionary<string, object> argDic = argument as Dictionary<string, object>;

                if (argDic != null)
                {
                    if (argDic.ContainsKey("PLAYER_DATA"))
                    {
                        playerData = argDic.GetObject("PLAYER_DATA") as Dictionary<string, object>;
                    }
                    
                    if(argDic.ContainsKey("IS_ZOOM"))
                    {
                        isUseZoom = argDic.GetBool("IS_ZOOM");
                    }
                }
            }


            if (Main.instance.gameMode == Main.GameModeType.ATTACK_MISSION)
            {
                if (playerData == null)
                {
                    playerData = Main.instance.myPlayerDataManager.playerData.Serialize();
                }

                Main.instance.buildController.Activate(playerData, isUseZoom);
            }
            else
            {
                NetworkManager.instance.RequestReadAll(ResponseReadAll);
            }
        }

        /// <summary>
        /// On an error it returns and leaves the loading screen up. On success it hides the
        /// progress dialog and activates the base with the server data.
        /// </summary>
        public void ResponseReadAll(ServerErrorType errorType, Dictionary<string, object> myPlayerDataDic)
        {
            if (errorType != ServerErrorType.NONE)
            {
                return;
            }

            NguiController.instance.HideProgressDialog();

            Main.instance.buildController.Activate(myPlayerDataDic);
        }

        /// <summary>
        /// Looks for another opponent. It is guarded like Retreat, so repeated taps start only one
        /// refresh.
        /// </summary>
        public void Refresh(object arg = null)
        {
            if (!_isSceneChangeAllowed)
            {
                return;
            }
            _isSceneChangeAllowed = false;

            StartCoroutine(RefreshInterval(arg));
        }

        /// <summary>
        /// Tears the current battle down behind the loading HUD, then requests a new opponent. The
        /// answer goes to DidLoadEnemyPlayerData, which reactivates this controller.
        /// </summary>
        public IEnumerator RefreshInterval(object arg)
        {
            yield return StartCoroutine(NguiController.instance.ActivateLoadingHud(NguiController.LoadingType.ATTACK));

            uiMode = UIModeType.NONE;
            RenriVo.Base.TimerManager.instance.Clear();
            RenriVo.Base.TimerManager.instance.speed = 1;
            DestroyAll(true);

            yield return null;

            // A "revive" entry in the argument marks a re-match after revive. Without it, each
            // search costs gold equal to the town hall's produce value: a produce of 300 takes 300
            // gold.
            _isMatchingAfterRevive = false;
            if (arg != null)
            {
                Dictionary<string, object> matchingArg = arg as Dictionary<string, object>;
                if (matchingArg.ContainsKey("revive"))
                {
                    _isMatchingAfterRevive = matchingArg.GetBool("revive");
                }
            }
            if (_isMatchingAfterRevive == false)
            {
                Main.instance.myPlayerDataManager.playerData.bgData.SpendGold(Main.instance.myPlayerDataManager.playerData.bgData.cachedBgTownHall.bgProductTable.produce);
            }

            // 개발시에는 지정된 유저로 요청
            if (Settings.instance.isForceEnemyUid == true)
            {
                NetworkManager.instance.RequestMatchingRead(DidLoadEnemyPlayerData, -1, Settings.instance.enemyUid, _isMatchingAfterRevive);
            }
            else
            {
                // A normal refresh passes the current enemy's user id and -1 in the forced-uid
                // slot; the forced request swaps the two.
                NetworkManager.instance.RequestMatchingRead(DidLoadEnemyPlayerData, myPlayerData.enemyPlayerData.userId, -1, _isMatchingAfterRevive);
            }
        }

        /// <summary>
        /// Shared by refresh and scout. On an error it exits to the base. On success it
        /// deactivates, counts one more search and reactivates with no player dictionary, which
        /// sends ActivateInterval down the next-mode path.
        /// </summary>
        void DidLoadEnemyPlayerData(ServerErrorType errorType, object enemyPlayerData)
        {
            if (errorType != ServerErrorType.NONE)
            {
                Exit();
                return;
            }

            Deactivate();

            Main.instance.myPlayerDataManager.attackSearchCount++;

            Activate(null, enemyPlayerData as Dictionary<string, object>, null);
        }

        /// <summary>
        /// Restarts a mission behind the loading HUD, using the MISSION_INFO_TABLE entry of the
        /// argument.
        /// </summary>
        public void RefreshMission(object arg) 
        {
            StartCoroutine(RefreshMissionInterval(arg));
        }
 
        IEnumerator RefreshMissionInterval(object arg)
        {
            yield return StartCoroutine(NguiController.instance.ActivateLoadingHud(NguiController.LoadingType.ATTACK));

            uiMode = UIModeType.NONE;
            RenriVo.Base.TimerManager.instance.Clear();
            RenriVo.Base.TimerManager.instance.speed = 1;
            DestroyAll(true);
            Deactivate();

            yield return null;

            Dictionary<string, object> dic = arg as Dictionary<string, object>;
            // An argument that is not a dictionary exits to the base instead of restarting.
            if (dic == null)
            {
                Exit();
                yield break;
            }

            MissionInfoTable missionInfoTable = null;

            if (dic.ContainsKey("MISSION_INFO_TABLE"))
            {
                missionInfoTable = dic.GetObject("MISSION_INFO_TABLE") as MissionInfoTable;
            }

            BattleParam param = new BattleParam();
            // A null player dictionary makes ActivateInterval reuse the current player data in
            // next mode.
            param.playerData = null;
            param.missionTable = missionInfoTable;

            Activate(param);

            yield break;
        }

        #endregion

        /// <summary>
        /// Per-battle state is reset here. _isSceneChangeAllowed goes back to true so Retreat and
        /// Refresh work again, and _revengeBattleId returns to DEFAULT_BATTLE_LOG_ID, which means not a revenge
        /// battle.
        /// </summary>
        public override void Init()
        {
            base.Init();

            // These resets happen after a one-frame wait in ActivateInterval, so values set before
            // that frame would be overwritten.
            _isNextMode = false;
            _isSceneChangeAllowed = true;

            isHeroDeployed = false;
            _receivedRewardListForMission.Clear();

            _toBeDeployTroopType = TroopType.NONE;
            _presetHeroObjects.Clear();

            battleStartTime = 0;
            winTrophy = 0;
            loseTrophy = 0;

            newTombsCreated.Clear();

            attackResult = null;

            deadTroopObjects.Clear();

            _winBattle = false;
            isEndImmediately = false;

            _revengeBattleId = DEFAULT_BATTLE_LOG_ID;

            _isAcquiredStarRequestSent = false;
        }

        /// <summary>
        /// Public entry point: runs the base activation, then the attack-specific setup. A null
        /// param runs only the base part.
        /// </summary>
        public override void Activate(BattleController.BattleParam param)
        {
            base.Activate(param);

            if (param == null)
            {
                return;
            }
            Activate(param.playerData, param.enemyPlayerData, param.missionTable, param.revengeBattleLogId);
        }

        /// <summary>
        /// Overload used by refresh and scout; it passes -1 as the revenge id.
        /// </summary>
        void Activate(Dictionary<string, object> myPlayerDataDic, Dictionary<string, object> enemyPlayerDataDic, MissionCommonTable missionTable)
        {
            Activate(myPlayerDataDic, enemyPlayerDataDic, missionTable, -1);
        }

        /// <summary>
        /// Registers this controller as the current battle controller and blocks game input until
        /// loading ends, but only after the tutorial. A mission table that is not a
        /// MissionInfoTable is passed on as null.
        /// </summary>
        void Activate(Dictionary<string, object> myPlayerDataDic, Dictionary<string, object> enemyPlayerDataDic, MissionCommonTable missionTable, int revengeBattleId)
        {
            // back버튼 작동
            Main.instance.backButtonAction = null;

            Main.instance.currentBattleController = this;
            if (Main.instance.myPlayerDataManager.isTutorialComplete == true)
            {
                JGUI.instance.isGameInputAllowed = false;
            }

            MissionInfoTable realMissionTable = null;
            if (missionTable != null)
            {
                realMissionTable = missionTable as MissionInfoTable;
            }

            StartCoroutine(ActivateInterval(myPlayerDataDic, enemyPlayerDataDic, realMissionTable, revengeBattleId));
        }

        /// <summary>
        /// Loads a battle in stages behind the loading HUD: player data, the enemy (matched or from
        /// a mission preset), the map and camera, base objects, troops, heroes, shots, then the
        /// HUD. It hands off to the scouting UI with a white-out transition. Each stage raises the
        /// loading progress, so reordering stages also changes what the progress bar shows.
        /// </summary>
        IEnumerator ActivateInterval(Dictionary<string, object> myPlayerDataDic, 
            Dictionary<string, object> enemyPlayerDataDic,
            MissionInfoTable missionTable,
            int revengeBattleId)
        {
            List<TroopType> undeployedTroopTypes = null;
            if (Main.instance.myPlayerDataManager.isTutorialComplete == true)
            {
                GameQualityTable.GameQuailityRecord gameQuality = GameQualityTable.instance.GetGameQualityRecordByType(Settings.instance.gameQualityType);

                // On low-spec devices, or when the quality setting or Main asks for it, hidden
                // popups and windows are destroyed before loading starts.
                if (JWWW.instance.myIni.lowSpec || gameQuality.clearWindowPopup || Main.instance.clearWindowPopup)
                {
                    // 로그 다 보고 pop이 남아있었음
                    PopupManager.instance.DestroyInvisibleWindows();
                    WindowManager.instance.DestroyInvisibleWindows();
                }
            }

            yield return null;

            Init();

            // App실행하고 한번도 메인화면을 불러 들이지 않았다면, 공격화면으로 넘어가려 하면서
            // myPlayerDataDic Null들어옴.
            if(myPlayerDataDic == null)
            {
                _isNextMode = true;
            }

            // Set after Init, which would otherwise reset it to the default.
            _revengeBattleId = revengeBattleId;

            // The game mode depends only on whether a mission table was given.
            if (missionTable == null)
            {
                Main.instance.gameMode = Main.GameModeType.ATTACK;
            }
            else
            {
                Main.instance.gameMode = Main.GameModeType.ATTACK_MISSION;
            }

            // A fresh player dictionary replaces the manager's player data with a new object.
            // Without one, the existing data is kept as it is.
            if (myPlayerDataDic != null)
            {
                myPlayerData = new PlayerData(Main.instance.myPlayerDataManager.userId, true);
                Main.instance.myPlayerDataManager.playerData = myPlayerData;

                myPlayerData.Deserialize(myPlayerDataDic);
            }
            else
            {
                myPlayerData = Main.instance.myPlayerDataManager.playerData;
            }

            myPlayerData.SetGuildData(Main.instance.guildDataManager.myGuildData);
            myPlayerData.boostingData.RemoveExpiredBoostingCoupon();

            PlayerData enemyPlayerData = null;
            // In ATTACK mode the matching response carries the player's guild buff data under
            // myData, the trophy range and bonus event under matchingData, and the opponent under
            // enemyData. For example, matchingData with max 30 and min 12 sets winTrophy to 30 and
            // loseTrophy to 12.
            if (Main.instance.gameMode == Main.GameModeType.ATTACK)
            {
                _backupEnemyPlayerData = enemyPlayerDataDic;

                if (enemyPlayerDataDic.ContainsKey("myData"))
                {
                    Dictionary<string, object> tempMyPlayerData = enemyPlayerDataDic.GetObject("myData") as Dictionary<string, object>;
                    if (tempMyPlayerData.ContainsKey("guildBuffData"))
                    {
                        Main.instance.guildDataManager.myGuildData.DeserializeBuffData(tempMyPlayerData.GetObject("guildBuffData") as Dictionary<string, object>);
                    }
                }

                if (enemyPlayerDataDic.ContainsKey("matchingData"))
                {
                    Dictionary<string, object> tempMatchingData = enemyPlayerDataDic.GetObject("matchingData") as Dictionary<string, object>;
                    if (tempMatchingData.ContainsKey("max"))
                    {
                        winTrophy = tempMatchingData.GetInt("max");
                    }

                    if (tempMatchingData.ContainsKey("min"))
                    {
                        loseTrophy = tempMatchingData.GetInt("min");
                    }

                    if (tempMatchingData.ContainsKey("attack_event_type"))
                    {
                        bonusEventType = (EventType)tempMatchingData.GetInt("attack_event_type");
                    }
                }

                enemyPlayerData = CreateEnemyPlayerData(enemyPlayerDataDic);
                if (enemyPlayerData == null)
                {
                    // CreateEnemyPlayerData has already started an exit when it returns null.
                    yield break;
                }
            }
            else
            {
                enemyPlayerData = ActivateMissionMode(missionTable);
                if (enemyPlayerData == null)
                {
                    // A null result means no preset map was found, and loading stops at this
                    // point.
                    yield break;
                }
            }

            myPlayerData.ArrangeData();

            myPlayerData.ResetGamePlayData();

            // The troop snapshot is saved before any deployment changes the troop counts.
            myPlayerData.troopData.SaveSnapshot();

            myPlayerData.heroData.attackHeroList.Clear();
            // The attacking heroes are the manager's chosen hero ids, looked up in order.
            // heroObjectsInHeroTemple is then assigned this same list, not a copy.
            for (int i = 0; i < Main.instance.myPlayerDataManager.attackHeroList.Count; i++)
            {
                HeroObject heroObject = myPlayerData.heroData.GetHeroObjectByHeroID(Main.instance.myPlayerDataManager.attackHeroList[i]);
                myPlayerData.heroData.attackHeroList.Add(heroObject);
            }

            heroObjectsInHeroTemple = myPlayerData.heroData.attackHeroList;

            // Next mode keeps the trojan horse from the first activation. A full activation sets
            // one up and remembers its id.
            if (_isNextMode == true)
            {
                SetupTrojanHorse(_myTrojanHorseId);
            }
            else
            {
                _myTrojanHorseId = SetupTrojanHorse(null);
            }

            // 아이디지정시 후원유닛 초기화
            SetupDonationTroops();
            isDeployedDonationTroops = false;

            // Links the two players in both directions so each side's enemyPlayerData points at
            // the other; GetDefender depends on this link.
            myPlayerData.enemyPlayerData = enemyPlayerData;
            myPlayerData.enemyPlayerData.enemyPlayerData = myPlayerData;
            myPlayerData.enemyPlayerData.ResetGamePlayData();

            Main.instance.gameModeLoadingState = Main.GameModeLoadingState.LOADING;
            
            // The audio controller is created only on a full activation, not on refresh or scout.
            if(_isNextMode == false)
            {
                CreateAudioController();
            }

            selectedHero = null;

            // The progress steps go 55, 60, 65, 70, 75, 80 and 90 on the first app loading, and
            // 15, 20, 30, 50, 60, 70 and 80 on later loads. Both end at 100.
            if (Main.instance.isFirstLoading)
            {
                yield return StartCoroutine(NguiController.instance.SetLoadingProgress(55));
            }
            else
            {
                yield return StartCoroutine(NguiController.instance.SetLoadingProgress(15));
            }
            PopupManager.instance.CreateAllPreloadWindows();

            if (Main.instance.isFirstLoading)
            {
                yield return StartCoroutine(NguiController.instance.SetLoadingProgress(60));
            }
            else
            {
                yield return StartCoroutine(NguiController.instance.SetLoadingProgress(20));
            }
            WindowManager.instance.CreateAllPreloadWindows();

            // A mission with a map resource table uses its own island, scroll bounds and deploy
            // area size. Without one, the config scroll bounds are used.
            if (missionTable != null)
            {
                MissionMapResourceTable mapResourceTable = missionTable.missionMapResourceTable;
                if (mapResourceTable != null)
                {
                    Main.instance.quarterMapSubController.Activate(mapResourceTable.islandPath,
                        mapResourceTable.scrollMinX, mapResourceTable.scrollMaxX, mapResourceTable.scrollMinZ, mapResourceTable.scrollMaxZ);

                    base.deployAreaWidth = mapResourceTable.deployAreaWidth;
                    base.deployAreaHeight = mapResourceTable.deployAreaHeight;
                }
                else
                {
                    Main.instance.quarterMapSubController.Activate(null,
                        RenriVo.Base.ConfigDataTable.instance.scrollMinX, RenriVo.Base.ConfigDataTable.instance.scrollMaxX,
                        RenriVo.Base.ConfigDataTable.instance.scrollMinZ, RenriVo.Base.ConfigDataTable.instance.scrollMaxZ);
                }
            }
            else if (_isNextMode == false)
            {
                Main.instance.quarterMapSubController.Activate(null,
                    RenriVo.Base.ConfigDataTable.instance.scrollMinX, RenriVo.Base.ConfigDataTable.instance.scrollMaxX,
                    RenriVo.Base.ConfigDataTable.instance.scrollMinZ, RenriVo.Base.ConfigDataTable.instance.scrollMaxZ);

                // The first attack starts zoomed out 5 beyond the camera's current size, so 20
                // becomes 25; the size is then clamped to the camera's allowed range.
                if (lastCameraOrthoSize == 0)
                {
                    lastCameraOrthoSize = Main.instance.quarterMapSubController.quarterMapCamera.orthographicSize + 5;
                }
                
                Main.instance.quarterMapSubController.ApplyOrthographicSize(Mathf.Clamp(lastCameraOrthoSize, Main.instance.quarterMapSubController.orthographicSizeMin, Main.instance.quarterMapSubController.orthographicSizeMax));
            }
            else // entered next mode
            {
                // save the last orthographicSize of the camera in next mode
                lastCameraOrthoSize = Main.instance.quarterMapSubController.quarterMapCamera.orthographicSize;
                // The camera transform is reset while its last size is kept.
                Main.instance.quarterMapSubController.ResetCameraTransform();
                
                Main.instance.quarterMapSubController.ApplyOrthographicSize(Mathf.Clamp(lastCameraOrthoSize, Main.instance.quarterMapSubController.orthographicSizeMin, Main.instance.quarterMapSubController.orthographicSizeMax));
            }
            // A mission map with no scenery path gets a solid black background on its depth-0
            // cameras. Next mode keeps the scenery that is already present.
            if (missionTable != null && missionTable.missionMapResourceTable != null)
            {
                if (string.IsNullOrEmpty(missionTable.missionMapResourceTable.sceneryPath) == true)
                {
                    foreach (Camera camera in Main.instance.quarterMapSubController.quarterMapCameras)
                    {
                        if (camera.depth == 0)
                        {
                            camera.backgroundColor = Color.black;
                            camera.clearFlags = CameraClearFlags.SolidColor;
                        }
                    }
                }
                else
                {
                    CreateScenery(missionTable.missionMapResourceTable.sceneryPath);
                }
            }
            else if (_isNextMode != true)
            {
                CreateScenery(sceneryResourcePath);
            }

            CreateJEffect();

            if (Main.instance.isFirstLoading)
            {
                yield return StartCoroutine(NguiController.instance.SetLoadingProgress(65));
            }
            else
            {
                yield return StartCoroutine(NguiController.instance.SetLoadingProgress(30));
            }

            // Enemy base objects are built here, and their destruction callbacks go to
            // CheckGameOver.
            yield return StartCoroutine(CreateAllBgObjectGo());

            if (Main.instance.isFirstLoading)
            {
                yield return StartCoroutine(NguiController.instance.SetLoadingProgress(70));
            }
            else
            {
                yield return StartCoroutine(NguiController.instance.SetLoadingProgress(50));
            }

            // Troop death callbacks also go to CheckGameOver.
            CreateTroopObjectGo(CheckGameOver, null);

            if (Main.instance.isFirstLoading)
            {
                yield return StartCoroutine(NguiController.instance.SetLoadingProgress(75));
            }
            else
            {
                yield return StartCoroutine(NguiController.instance.SetLoadingProgress(60));
            }
            // The player's own heroes are created hidden; enemy heroes are created at their
            // temples.
            CreateHeroObjectGo(true);
            CreateHeroAudio(true);
            CreateHeroObjectGo(false);
            CreateHeroAudio(false);
            // Deploy tiles are tinted red here, and ActivateResultWindow sets them back to white.
            Main.instance.quarterMapSubController.InitTileCanDeploy(Color.red);
            if (Main.instance.isFirstLoading)
            {
                yield return StartCoroutine(NguiController.instance.SetLoadingProgress(80));
            }
            else
            {
                yield return StartCoroutine(NguiController.instance.SetLoadingProgress(70));
            }
            CreateHeroShot();
            CreateTroopShot();
            CreateBgShot();
			CreateGuildMarkMaterial();
			
            if (Main.instance.isFirstLoading)
            {
                yield return StartCoroutine(NguiController.instance.SetLoadingProgress(90));
            }
            else
            {
                yield return StartCoroutine(NguiController.instance.SetLoadingProgress(80));
            }

            // Shows the deploy area for scouting; AttackUI calls the same method with false when
            // the battle starts.
            myPlayerData.enemyPlayerData.bgData.UpdateCanDeployArea(true);

            yield return StartCoroutine(NguiController.instance.SetLoadingProgress(100));

            // The component is enabled only once every object exists. uiMode and state become
            // NORMAL one frame later.
            enabled = true;

            yield return null;

            uiMode = UIModeType.NORMAL;
            state = StateType.NORMAL;

            NormalUI();

            Main.instance.gameModeLoadingState = Main.GameModeLoadingState.LOAD_COMPLETE;

            // The white-out lasts 0.5 s and the wait lasts 0.51 s, so the loading HUD is removed
            // only once the fade has fully finished.
            WhiteInOut.instance.WhiteOut(0.5f);
            yield return new WaitForSeconds(0.51f);

            yield return StartCoroutine(NguiController.instance.DeactivateLoadingHud());
            yield return StartCoroutine(ResourceManager.instance.UnloadUnusedAssets());

            if (Settings.instance.music && !AudioController.IsPlaying("BattleLobby"))
            {
                AudioController.PlayMusic("BattleLobby", Settings.instance.musicVolume);
            }

            if (Settings.instance.sound)
            {
                AudioController.SetCategoryVolume("SFX", Settings.instance.soundVolume);
            }
            else
            {
                AudioController.SetCategoryVolume("SFX", 0.0f);
            }

            WhiteInOut.instance.WhiteIn(1.0f);

            // Game input is allowed again only at the very end, and only after the tutorial.
            if (Main.instance.myPlayerDataManager.isTutorialComplete == true)
            {
                JGUI.instance.isGameInputAllowed = true;
            }
        }

        /// <summary>
        /// Builds the opponent from the enemyData entry. Without enemyData or its uid, it starts
        /// Exit and returns null. It also stamps battleStartTime, starts replay recording, and
        /// copies the player's undeployed troop counts and levels into troopCounts and troopLevels,
        /// skipping donation troops.
        /// </summary>
        PlayerData CreateEnemyPlayerData(Dictionary<string, object> enemyPlayerDataDic)
        {
            Dictionary<string, object> enemyData = null;
            if (enemyPlayerDataDic.ContainsKey("enemyData"))
            {
                enemyData = enemyPlayerDataDic.GetObject("enemyData") as Dictionary<string, object>;
            }

            PlayerData enemyPlayerData = null;
            battleStartTime = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();

            if (enemyData != null && enemyData.ContainsKey("uid"))
            {
                int userId = enemyData.GetInt("uid");
                enemyPlayerData = new PlayerData(userId, false);
                enemyPlayerData.Deserialize(enemyData);

                // The enemy's guild data comes from the guild data manager, and its buffs are
                // overwritten only when the response includes them.
                GuildData enemyGuildData = enemyPlayerData.SetGuildData(Main.instance.guildDataManager.enemyGuildData);
                if (enemyData.ContainsKey("guildBuffData"))
                {
                    enemyGuildData.DeserializeBuffData(enemyData.GetObject("guildBuffData") as Dictionary<string, object>);
                }

                enemyPlayerData.ArrangeData();
            }
            else
            {
                Exit();
                return null;
            }
            ReplayManager.instance.StartRecords(enemyPlayerData.userId.ToString(), myPlayerData, enemyPlayerData, false);

            foreach (KeyValuePair<TroopType, int> troopTypeCount in myPlayerData.troopData.undeployedTroopTypeCounts)
            {
                if(troopTypeCount.Key == TroopType.DONATION)
                {
                    continue;
                }

                troopCounts.Add(troopTypeCount.Key, troopTypeCount.Value);
                troopLevels.Add(troopTypeCount.Key, myPlayerData.troopData.GetCurrentLevelTroopProductTable(troopTypeCount.Key).level);
            }

            return enemyPlayerData;
        }

        /// <summary>
        /// Builds a mission opponent from a local preset and applies the mission's modifiers to it.
        /// It returns null when the preset cannot be loaded, and in that case it changes no mission
        /// state.
        /// </summary>
        PlayerData ActivateMissionMode(MissionInfoTable missionTable)
        {
            PlayerData enemyPlayerData = null;
            battleStartTime = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();

            // For a missionMapId of 12, the preset path is "Presets/Mission/12".
            string presetPath = "Presets/Mission/" + missionTable.missionMapId;

            Dictionary<string, object> playerDataInMapRes = Main.instance.myPlayerDataManager.GetPlayerDataFromRes(presetPath);

            if (playerDataInMapRes == null)
            {
                return null;
            }

            // The mission becomes current only after its preset has loaded.
            currentMissionTable = missionTable;

            long id = playerDataInMapRes.GetLong("uid");
            enemyPlayerData = new PlayerData(id, false);
            enemyPlayerData.Deserialize(playerDataInMapRes);
            // The preset's own resources are emptied, then refilled from the player's progress
            // info for this mission, but only when the mission has that reward. Later GOLD or
            // NECTAR entries overwrite earlier ones, so the last entry decides; a final GOLD entry
            // of 1500 stocks 1500 gold.
            enemyPlayerData.bgData.EmptyAllResource();

            MissionProgressInfo missionProgressInfo = Main.instance.myPlayerDataManager.playerData.missionData.GetMissionProgressInfo(currentMissionTable.id);
            
            int doneMissionGold = 0;
            int doneMissionNectar = 0;
            if (missionProgressInfo != null)
            {
                foreach (MissionReward reward in missionProgressInfo.rewardList)
                {
                    if (reward.type == MissionRewardType.GOLD)
                        doneMissionGold = reward.count;
                    else if (reward.type == MissionRewardType.NECTAR)
                        doneMissionNectar = reward.count;
                }
            }
            
            if (missionTable.goldReward > 0)
            {
                int remainingInGoldStorage;
                enemyPlayerData.bgData.StoreGold(doneMissionGold, out remainingInGoldStorage);
            }

            if (missionTable.nectarReward > 0)
            {
                int remainingInNectarStorage;
                enemyPlayerData.bgData.StoreNectar(doneMissionNectar, out remainingInNectarStorage);
            }
            // Mission resource buildings can be plundered in full.
            IEnumerable bgResources = enemyPlayerData.bgData.GetBgObjectsByCategory(BgTargetCategoryType.RESOURCE);
            foreach (BgObject bgResource in bgResources)
            {
                if (bgResource is IBgPlunderable)
                {
                    (bgResource as IBgPlunderable).plunderableRatio = 1.0f;
                }
            }
            List<BgObject> bgObjects = enemyPlayerData.bgData.GetAllBgObjectsToList();
            foreach (BgObject bgObject in bgObjects)
            {
                // When the mission names a wall product table and it exists, every wall is
                // re-initialized with it.
                if (missionTable.wallBgProductTableId > 0)
                {
                    if (bgObject.bgType == BgType.WALL || bgObject.bgType == BgType.MISSIONWALL)
                    {
                        BgProductTable wallBgProductTable = null;

                        if (BgTable.instance.bgProductTables.TryGetValue(missionTable.wallBgProductTableId, out wallBgProductTable))
                        {
                            bgObject.Init(bgObject.id, wallBgProductTable, bgObject.bgData);
                            
                        }
                    }
                }
                // Each buff applies only when its rate is above 0. For an air defense, the general
                // damage rate is set first and the air-defense damage rate is set after it, so the
                // air-defense rate wins when both are set.
                if (missionTable.hpBuffRate > 0 && bgObject is IDestructible)
                {
                    (bgObject as IDestructible).hpBuffRate = missionTable.hpBuffRate;
                }
                if (missionTable.dmgBuffRate > 0 && bgObject is BgDefense)
                {
                    (bgObject as BgDefense).dmgBuffRate = missionTable.dmgBuffRate;
                }
                if (missionTable.airDefenseDmgBuffRate > 0 && bgObject.bgType == BgType.AIRDEFENSE)
                {
                    (bgObject as BgDefense).dmgBuffRate = missionTable.airDefenseDmgBuffRate;
                }
                if (missionTable.airDefenseHpBuffRate > 0 && bgObject.bgType == BgType.AIRDEFENSE)
                {
                    (bgObject as BgDefense).hpBuffRate = missionTable.airDefenseHpBuffRate;
                }
                if (missionTable.atkRangeBuffRate > 0 && bgObject is BgDefense)
                {
                    bgObject.attackRangeBuffRate = missionTable.atkRangeBuffRate;
                }
                if (missionTable.atkIntervalBuffRate > 0 && bgObject is BgDefense)
                {
                    (bgObject as BgDefense).attackIntervalBuffRate = missionTable.atkIntervalBuffRate;
                }
            }

            // Garrisons are set before ArrangeData, and paths are found only after every change to
            // the base.
            SetupGarrison(enemyPlayerData, missionTable);

            enemyPlayerData.ArrangeData();

            SetupPresetTroops(missionTable);
            SetupPresetHero(missionTable);

            // Preset-exclusive missions offer only the preset troops; other missions add the
            // player's own undeployed troops, except donation troops.
            if (!currentMissionTable.isPresetExclusive)
            {
                foreach (KeyValuePair<TroopType, int> troopTypeCount in myPlayerData.troopData.undeployedTroopTypeCounts)
                {
                    if (troopTypeCount.Key == TroopType.DONATION)
                        continue;

                    troopCounts.Add(troopTypeCount.Key, troopTypeCount.Value);
                    troopLevels.Add(troopTypeCount.Key, myPlayerData.troopData.GetCurrentLevelTroopProductTable(troopTypeCount.Key).level);
                }
            }

            // The mission dialogue is loaded from "Table/MissionTalkingTable_" plus the talk id. A
            // missing asset leaves the list unset.
            if (!String.IsNullOrEmpty(currentMissionTable.talkId))
            {
                TextAsset textAsset = ResourceManager.instance.LoadResource<TextAsset>("Table/MissionTalkingTable_" + currentMissionTable.talkId);
                if (textAsset != null)
                {
                    currentMissionTable.missionTalkingList = MissionTalkingTable.Parse(textAsset.text);
                }
            }

            enemyPlayerData.bgData.FindAllPaths();

            return enemyPlayerData;
        }

        /// <summary>
        /// Detaches this controller from the game. It clears the mission, the current-controller
        /// reference and the enemy link on the manager's player data, disables the component and
        /// stops all timers.
        /// </summary>
        public void Deactivate()
        {
            currentMissionTable = null;

            selectedHero = null;

            Main.instance.gameModeLoadingState = Main.GameModeLoadingState.NONE;

            Main.instance.currentBattleController = null;

            isHeroDeployed = false;
            Main.instance.myPlayerDataManager.playerData.enemyPlayerData = null;
            enabled = false;

            RenriVo.Base.TimerManager.instance.Clear();

            GameQualityTable.GameQuailityRecord gameQuality = GameQualityTable.instance.GetGameQualityRecordByType(Settings.instance.gameQualityType);
            // 메모리가 부족하거나, 공격화면에서 다른화면으로 안전하게 넘어가는 시점임.
            if (gameQuality.clearHud == true || Main.instance.clearHud == true)
            {
                // AttackHud 삭제
                RenriVo.GUI.Hud.Hud attackHud = GetHud();
                if (attackHud != null && attackHud.gameObject != null)
                {
                    Destroy(attackHud.gameObject);
                }
            }
        }

		  /// <summary>
		  /// Destroys the battle scene on top of the base cleanup. It clears the enemy tiles, enemy
		  /// and preset heroes, the selection marker and the start-notice timer.
		  /// </summary>
		  public override void DestroyAll(bool refreshMode = false) {
			base.DestroyAll(refreshMode);

            if (myPlayerData != null)
            {
                if (myPlayerData.enemyPlayerData != null)
                {
                    if(myPlayerData.enemyPlayerData.bgData != null)
                    {
                        myPlayerData.enemyPlayerData.bgData.ClearTile();
                    }

                }
            }

            DestroyEnemyHeroGo();
            DestroyAllPresetHeroGo();
            DestroyHeroSelectionEffect();

            if (TimerManager.instance != null)
            {
                if (RenriVo.Base.TimerManager.instance.IsTimerExist(GetAttackStartTimerKey()))
                {
                    RenriVo.Base.TimerManager.instance.RemoveTimerItem(GetAttackStartTimerKey());
                }
            }
            
            // Setting uiMode to NONE ends both countdown loops, which then remove their timers.
            uiMode = UIModeType.NONE;
        }

        /// <summary>
        /// For the player, creates a hidden game object at the origin for each attack hero. For the
        /// enemy, heroes with no temple id or no matching temple are skipped. Each remaining one is
        /// placed 2 units toward negative z from its temple's center, deployed and registered with
        /// trackMap.
        /// </summary>
        void CreateHeroObjectGo(bool isMine)
        {
            PlayerData playerData;
            if (isMine)
            {
                playerData = myPlayerData;

                foreach (HeroObject heroObject in playerData.heroData.attackHeroList)
                {
                    heroObject.CreateHeroGo(Vector3.zero, false, CheckGameOver);

                    heroObject.compHeroObject.gameObject.SetActive(false);
                }
            }
            else
            {
                playerData = myPlayerData.enemyPlayerData;

                foreach (HeroObject heroObject in playerData.heroData.heroObjects)
                {
                    if (heroObject != null)
                    {
                        if (String.IsNullOrEmpty(heroObject.currentBgHeroTempleId) == true)
                        {
                            continue;
                        }
                        
                        heroObject.currentBgHeroTemple = playerData.bgData.GetBgObject(heroObject.currentBgHeroTempleId) as BgHeroTemple;

                        if (heroObject.currentBgHeroTemple != null)
                        {
                            heroObject.CreateHeroGo(heroObject.currentBgHeroTemple.compBgObject.centerPoint - Vector3.forward * 2, false, CheckGameOver);
                            heroObject.compHeroObject.cachedTempleCenterPoint = heroObject.currentBgHeroTemple.compBgObject.centerPoint;

                            playerData.heroData.DeployHero(heroObject);
                            trackMap.RegisterUnit(heroObject.compHeroObject, false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Marks every enemy base object alive, then creates game objects for all of them except
        /// army ships and trojan horses.
        /// </summary>
        IEnumerator CreateAllBgObjectGo()
        {
            myPlayerData.enemyPlayerData.bgData.SetAllBgAlive();

            List<BgType> bgTypeToFilter = new List<BgType>();
            bgTypeToFilter.Add(BgType.ARMYSHIP);
            bgTypeToFilter.Add(BgType.TROJANHORSE);
            myPlayerData.enemyPlayerData.bgData.CreateAllBgObjectGoExceptBgType(bgTypeToFilter, CheckGameOver, true);

            yield return null;
        }

        #region Normal Mode
        /// <summary>
        /// A skill input takes priority; a tap is handled as a deployment only when no skill was
        /// used.
        /// </summary>
        protected override void UpdateNormalMode()
        {
            if (ProcessSkill() == true)
            {
                return;
            }

            if (ProcessDeploy() == true)
            {
                return;
            }
        }

        /// <summary>
        /// Checks the win condition each frame before the battle logic runs. It returns true while
        /// game input is blocked.
        /// </summary>
        protected override bool UpdatePreBattleMode()
        {
            IsWin();

            if (Main.instance.gameMode == Main.GameModeType.ATTACK)
            {
                // In ATTACK mode the first star cancels the delayed start notice and sends a
                // single acquired-star request instead.
                if (_isAcquiredStarRequestSent == false && myPlayerData.enemyPlayerData.bgData.starsFromBattle == 1)
                {
                    if (RenriVo.Base.TimerManager.instance.IsTimerExist(GetAttackStartTimerKey()))
                    {
                        RenriVo.Base.TimerManager.instance.RemoveTimerItem(GetAttackStartTimerKey());
                    }
                    _isAcquiredStarRequestSent = true;
                    NetworkManager.instance.RequestAcquiredStar();
                }
            }

            if (JGUI.instance.isGameInputAllowed == false)
            {
                return true;
            }

            return false;
        }

        void OnDestroy()
        {
            _attackUI = null;
        }

        void OnDisable()
        {
            _heroSelectionEffect = null;
        }
        #endregion

        #region Active
        /// <summary>
        /// A skill is ready only when a deployed hero exists, is in skill input mode and the HUD's
        /// skill button is pressed.
        /// </summary>
        protected override bool IsReadyToUseSkill()
        {
            if ((myDeployedHero != null) && (myDeployedHero.isHeroSkillInputMode == true) && (myDeployedHero.isDeployed == true) && (_attackUI.isPressedSkillButton == true))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Turns the controller's transform toward the target, hides the hero's skill buttons,
        /// fires the skill, leaves skill input mode and shakes the camera once.
        /// </summary>
        public override void UseSkill(Vector3 worldPos)
        {
            Vector3 distance = worldPos - this.transform.position;
            this.transform.rotation = Quaternion.LookRotation(distance);

            _attackUI.ShowSkillButtons(myDeployedHero.id, false);
            myDeployedHero.compHeroObject.UseActiveSkill(worldPos);
            myDeployedHero.isHeroSkillInputMode = false;

            Main.instance.quarterMapSubController.ShakeCamera(true,WrapMode.Once);
        }
        #endregion

        #region Deploy
        /// <summary>
        /// After a successful base deployment, the first one starts the battle, and every one
        /// refreshes the troop counts on the buttons.
        /// </summary>
        protected override bool Deploy(Vector3 worldPos)
        {
            bool result = base.Deploy(worldPos);
            if (result == true)
            {
                if (uiMode != UIModeType.BATTLE)
                {
                    EnterAttackMode();
                }

                UpdateTroopUI();

                return true;
            }
            return false;
        }

        /// <summary>
        /// After a successful hero deployment, the first deployment starts the battle. The skill
        /// buttons are then shown for selectedHero and bound to myDeployedHero.
        /// </summary>
        public override bool DeployHero(Vector3 worldPos)
        {
            bool result = base.DeployHero(worldPos);
            if (result == true)
            {
                if (uiMode != UIModeType.BATTLE)
                {
                    EnterAttackMode();
                }

                if (myDeployedHero != null)
                {
                    _attackUI.ShowSkillButtons(selectedHero.id, true);
                    _attackUI.ChangeActiveSkillButton(myDeployedHero);

                    _attackUI.isHeroDeployed = true;
                }
                return true;
            }
            return false;
        }
        #endregion

        #region Tomb
        /// <summary>
        /// Places a level-1 tomb where a unit died, but only on an empty tile. If no level-1 tomb
        /// table exists, or the enemy base is gone, it does nothing.
        /// </summary>
        private void CreateTomb(Vector3 position, bool isTombForHero)
        {
            if (myPlayerData.enemyPlayerData == null || myPlayerData.enemyPlayerData.bgData == null)
            {
                return;
            }

            int tileObjectLevel = 1;
            List<BgProductTable> tableList = BgTable.instance.bgProductTablesForSearch[BgType.TOMB];
            BgProductTable bgProductTable = null;
            for (int i = 0; i < tableList.Count; i++)
            {
                if (tableList[i].level == tileObjectLevel)
                {
                    bgProductTable = tableList[i];
                    break;
                }
            }

            if (bgProductTable == null)
            {
                return;
            }

            IntVector2 pos = myPlayerData.enemyPlayerData.bgData.ConvertPosToTilePos(position);
            BgTileObject tileObject = myPlayerData.enemyPlayerData.bgData.GetTile(pos.x, pos.y);
            if (tileObject == null)
            {
                BgObject bgTileObject = myPlayerData.enemyPlayerData.bgData.CreateNewBgTileObject(bgProductTable, pos, false, true);
                (bgTileObject as BgTomb).isTombOwnerHero = isTombForHero;
                newTombsCreated.Add(bgTileObject);
            }
        }
        #endregion

        #region Check End Battle
        /// <summary>
        /// Called whenever a base object, troop or hero is destroyed. A destroyed base object can
        /// win the battle when none are left; it also rearranges walls and releases a garrison. A
        /// dead unit leaves a tomb, and the battle ends once every troop, preset troop and hero has
        /// been deployed and all of them are dead.
        /// </summary>
        void CheckGameOver(object destroyedObject)
        {
            BgObject bgObject = destroyedObject as BgObject;
            if (bgObject != null)
            {
                if (myPlayerData.enemyPlayerData.bgData.IsAllBgObjectsDestroyed == true || false)
                {
                    _winBattle = true;
                    // EndBattle ignores repeat calls, so later destruction callbacks in the same
                    // battle are harmless.
                    EndBattle(null);
                }

                if (bgObject.bgType == BgType.WALL)
                {
                    ArrangeDestroyedWall(bgObject as BgWall);
                }

                // A destroyed wall with a garrison releases its troops.
                if (bgObject is IGarrison)
                {
                    if ((bgObject as IGarrison).isGarrison == true)
                    {
                        (bgObject as IGarrison).DeployGarrison();
                    }
                }
                return;
            }

            if (destroyedObject is TroopObject)
            {
                // 외부 유닛일경우, trackMap.RegisterUnit이 호출 안되기 때문에, deployedTroopObjects에서 finalize시에 타겟 찾다가 문제생김.
                TroopObject checkTroopExternal = destroyedObject as TroopObject;
                if (checkTroopExternal.isExternal == true)
                {
                    myPlayerData.troopData.deployedTroopObjects.Remove(checkTroopExternal);
                }
            }

            // External troops leave no tomb; other troops and heroes do.
            if (destroyedObject is TroopObject && !(destroyedObject as TroopObject).isExternal)
            {
                CreateTomb((destroyedObject as TroopObject).position, false);
            }
            else if (destroyedObject is HeroObject)
            {
                CreateTomb((destroyedObject as HeroObject).position, true);
            }

            // 만약에 모두 배치된 상태이고 모두 사망한 상태라면 게임 종료.
            if (myPlayerData.troopData.isAllTroopObjectsDeployed &&
                myPlayerData.troopData.isAllDeployedTroopObjectsDead &&
                totalPresetTroopCount == _deployedPresetTroopObjects.Count &&
                myPlayerData.heroData.deployedHeroObjectCount == heroObjectsInHeroTemple.Count &&
                myPlayerData.heroData.deadHeroObjectCount == myPlayerData.heroData.deployedHeroObjectCount)
            {
                // Ends the battle without setting _winBattle, unless the win condition was already
                // met earlier.
                EndBattle(null);
            }
            else
            {
                // 모두 배치된 상태에서 취할수 있는 리소스 획득 종료.
                if(myPlayerData.troopData.isAllTroopObjectsDeployed &&
                totalPresetTroopCount == _deployedPresetTroopObjects.Count)
                {
                    // When everything is deployed and the only troop still alive is a trojan
                    // horse, with every hero deployed and dead, the battle ends as well.
                    List<TroopObject> aliveTroops = myPlayerData.troopData.GetAliveDeployedTroopObject();
                    // 트로이가 마지막남은 상태.
                    if (aliveTroops.Count() == 1 && aliveTroops[0].troopType == TroopType.TROJANHORSE &&
                        myPlayerData.heroData.deployedHeroObjectCount == heroObjectsInHeroTemple.Count &&
                        myPlayerData.heroData.deadHeroObjectCount == myPlayerData.heroData.deployedHeroObjectCount)
                    {
                        EndBattle(null);
                    }
                }
                // 모든 유닛이 배치된 상태에서 트로이 제외 전투가능한 유닛이 1명이라면
                // 고정 유닛에대한 호출을 고려해서, 여기서는 게임 종료를 처리하지 않는다.

            }
        }
        #endregion

        #region Mission
        /// <summary>
        /// Creates the mission's preset troops and groups them by troop type. Object ids are
        /// "presetTroop{id}_{index}": 2 troops of id 101 become presetTroop101_0 and
        /// presetTroop101_1. Unknown troop ids are skipped.
        /// </summary>
        void SetupPresetTroops(MissionInfoTable missionTable)
        {
            foreach (KeyValuePair<int, int> item in missionTable.presetTroopList)
            {
                int troopId = item.Key;
                int count = item.Value;

                if (TroopTable.instance.troopProductTables.ContainsKey(troopId))
                {
                    TroopProductTable troopProductTable = TroopTable.instance.troopProductTables[troopId];
                    for (int i = 0; i < count; i++)
                    {
                        string objectId = string.Format("presetTroop{0}_{1}", troopId, i);
                        TroopObject troopObject = TroopObject.Create(objectId, troopProductTable, myPlayerData.troopData, false);

                        troopObject.ArrangeData(true, TroopObject.OwnedType.ArmyShip);
                        List<TroopObject> troopObjectList;

                        if (_presetTroopObjects.TryGetValue(troopObject.troopType, out troopObjectList))
                        {
                            troopObjectList.Add(troopObject);
                        }
                        else
                        {
                            troopObjectList = new List<TroopObject>();
                            troopObjectList.Add(troopObject);

                            _presetTroopObjects.Add(troopObject.troopType, troopObjectList);
                        }
                    }
                }
            }

            // 트로이가 가지고 있는 유닛을 생성해준다.
            if (missionTable.presetTrojanTroopList.Count > 0)
            {
                // When the mission has trojan contents, one trojan horse is created from
                // trojanHorseProductTableId first. If that table is missing, it returns before
                // creating any contents.
                TroopProductTable trojanTroopProductTable = null;
                if (TroopTable.instance.troopProductTables.ContainsKey(missionTable.trojanHorseProductTableId))
                {
                    trojanTroopProductTable = TroopTable.instance.troopProductTables[missionTable.trojanHorseProductTableId];
                    string objectId = string.Format("presetTroop{0}", trojanTroopProductTable.id);
                    TroopObject troopObject = TroopObject.Create(objectId, trojanTroopProductTable, myPlayerData.troopData, false);

                    troopObject.ArrangeData(true, TroopObject.OwnedType.ArmyShip);
                    List<TroopObject> troopObjectList;

                    if (_presetTroopObjects.TryGetValue(troopObject.troopType, out troopObjectList))
                    {
                        troopObjectList.Add(troopObject);
                    }
                    else
                    {
                        troopObjectList = new List<TroopObject>();
                        troopObjectList.Add(troopObject);

                        _presetTroopObjects.Add(troopObject.troopType, troopObjectList);
                    }
                }

                if (trojanTroopProductTable == null)
                {
                    return;
                }

                // The trojan contents go into their own map, with ids of the form
                // "presetTrojanTroop{id}_{index}".
                foreach (KeyValuePair<int, int> item in missionTable.presetTrojanTroopList)
                {
                    int troopId = item.Key;
                    int count = item.Value;

                    if (TroopTable.instance.troopProductTables.ContainsKey(troopId))
                    {
                        TroopProductTable troopProductTable = TroopTable.instance.troopProductTables[troopId];
                        for (int i = 0; i < count; i++)
                        {
                            string objectId = string.Format("presetTrojanTroop{0}_{1}", troopId, i);
                            TroopObject troopObject = TroopObject.Create(objectId, troopProductTable, myPlayerData.troopData, false);

                            troopObject.ArrangeData(true, TroopObject.OwnedType.ArmyShip);
                            List<TroopObject> troopObjectList;

                            if (_presetTroopObjectsInTrojanHorse.TryGetValue(troopObject.troopType, out troopObjectList))
                            {
                                troopObjectList.Add(troopObject);
                            }
                            else
                            {
                                troopObjectList = new List<TroopObject>();
                                troopObjectList.Add(troopObject);

                                _presetTroopObjectsInTrojanHorse.Add(troopObject.troopType, troopObjectList);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates the preset heroes as "presetHero{heroId}_{index}". The index is the list
        /// position, so it still advances past hero ids that are skipped because they are unknown.
        /// </summary>
        void SetupPresetHero(MissionInfoTable missionTable)
        {
            for (int i = 0; i < missionTable.presetHeroList.Count; i++)
            {
                string heroId = missionTable.presetHeroList[i];
                if (HeroTable.instance.heroProductTables.ContainsKey(heroId))
                {
                    string objectId = string.Format("presetHero{0}_{1}", heroId, i);
                    HeroProductTable heroProductTable = HeroTable.instance.heroProductTables[heroId];

                    HeroObject heroObject = BaseHeroObject.Create(objectId, myPlayerData.heroData, heroProductTable) as HeroObject;
                    heroObject.ArrangeData(true);

                    _presetHeroObjects.Add(heroObject);
                }
            }
        }

        /// <summary>
        /// Destroys skills and game objects only for heroes that have a game object, then empties
        /// the list.
        /// </summary>
        void DestroyAllPresetHeroGo()
        {
            foreach (HeroObject heroObject in _presetHeroObjects)
            {
                if (heroObject.heroObjectGo)
                {
                    heroObject.compHeroObject.DestroyAllSkill(true);
                    heroObject.DestroyHeroGo();
                }
            }
            _presetHeroObjects.Clear();
        }

        /// <summary>
        /// Builds the mission rewards and records progress, the action log and tracking. Plundered
        /// gold and nectar are capped by free storage: a capacity of 10000 holding 9500 caps a
        /// plunder of 800 to 500. Hero experience scales the progress info's HERO_EXP value by the
        /// destruction rate: 200 at 75% gives (int)(200*75/100) = 150, split among deployed heroes.
        /// </summary>
        void CreateMissionResult(bool isComplete)
        {
            if (currentMissionTable == null)
            {
                return;
            }


            MissionProgressInfo missionProgressInfo = Main.instance.myPlayerDataManager.playerData.missionData.GetMissionProgressInfo(currentMissionTable.id);

            int destroyedRate = myPlayerData.enemyPlayerData.bgData.destroyedRate;

            List<MissionReward> rewardList = new List<MissionReward>();

            int plunderedGold = myPlayerData.enemyPlayerData.bgData.totalPlunderedGold;
            if (plunderedGold > 0)
            {
                MissionReward goldReward = new MissionReward();
                goldReward.type = MissionRewardType.GOLD;
                int goldStorageFreeSpace = myPlayerData.bgData.totalGoldCapacity - myPlayerData.bgData.totalGold;
                goldReward.count = goldStorageFreeSpace >= plunderedGold ? plunderedGold : goldStorageFreeSpace;
                rewardList.Add(goldReward);
            }

            int plunderedNectar = myPlayerData.enemyPlayerData.bgData.totalPlunderedNectar;
            if (plunderedNectar > 0)
            {
                MissionReward nectarReward = new MissionReward();
                nectarReward.type = MissionRewardType.NECTAR;
                int nectarStorageFreeSpace = myPlayerData.bgData.totalNectarCapacity - myPlayerData.bgData.totalNectar;
                nectarReward.count = nectarStorageFreeSpace >= plunderedNectar ? plunderedNectar : nectarStorageFreeSpace;
                rewardList.Add(nectarReward);
            }

            float expReward = 0.0f;
            for (int i = 0; i < missionProgressInfo.rewardList.Count; i++)
            {
                if (missionProgressInfo.rewardList[i].type == MissionRewardType.HERO_EXP)
                {
                    expReward = missionProgressInfo.rewardList[i].count;
                    break;
                }
            }

            if (expReward > 0 && myPlayerData.heroData.deployedHeroObjectCount > 0 && destroyedRate > 0)
            {
                int totalExpAmount = (int)(expReward * destroyedRate / 100);
                List<HeroObject> deployedHeroList = new List<HeroObject>();
                foreach(BaseHeroObject hero in myPlayerData.heroData.deployedHeroObjects)
                {
                    if (hero is HeroObject)
                    {
                        deployedHeroList.Add(hero as HeroObject);
                    }
                }

            

                // The reward records the value that DistributeHeroExp returns.
                int remainderExpAcountAfterDistribution = myPlayerData.heroData.DistributeHeroExp(totalExpAmount, deployedHeroList);
                MissionReward heroExpReward = new MissionReward();
                heroExpReward.type = MissionRewardType.HERO_EXP;
                heroExpReward.count = remainderExpAcountAfterDistribution;
                rewardList.Add(heroExpReward);
            }

            // On success, the listed item rewards from the progress info are copied into the
            // reward list when their count is above 0.
            if (isComplete)
            {
                for (int i = 0; i < missionProgressInfo.rewardList.Count; i++)
                {
                    switch (missionProgressInfo.rewardList[i].type)
                    {
                        case MissionRewardType.AETHER:
                        case MissionRewardType.GEM:
                        case MissionRewardType.EQUIPMENT_VOUCHER:
                        case MissionRewardType.HERO_EXP_STONE_GRADE_1:
                        case MissionRewardType.HERO_EXP_STONE_GRADE_2:
                        case MissionRewardType.HERO_EXP_STONE_GRADE_3:
                        case MissionRewardType.HERO_EXP_STONE_GRADE_4:
                        case MissionRewardType.HERO_EXP_STONE_GRADE_5:
                        case MissionRewardType.HERO_EXP_STONE_GRADE_6:
                            {
                                if (missionProgressInfo.rewardList[i].count > 0)
                                {
                                    MissionReward reward = new MissionReward();
                                    reward.id = missionProgressInfo.rewardList[i].id;
                                    reward.type = missionProgressInfo.rewardList[i].type;
                                    reward.count = missionProgressInfo.rewardList[i].count;
                                    rewardList.Add(reward);
                                }
                            }
                            break;
                    }
                }
            }

            _receivedRewardListForMission = rewardList;
            myPlayerData.missionData.UpdateMissionProgressInfo(currentMissionTable.id, isComplete, myPlayerData.enemyPlayerData.bgData.starsFromBattle, rewardList);

            CreateActionLogAttackMissionResult(rewardList, destroyedRate);

            FiveRocksManager.instance.TrackMissionFinish(currentMissionTable, isWon, battleTimeInMs);
        }

        /// <summary>
        /// Sends the mission action log. It counts dead troops by type name, skipping external and
        /// donation troops, and sets the trojan flag whenever a trojan horse is among the deployed
        /// troops. It also stamps a sleep start time on each deployed hero and checks whether a
        /// town hall was destroyed.
        /// </summary>
        void CreateActionLogAttackMissionResult(List<MissionReward> rewardList, int destroyedRate)
        {
            Dictionary<string, object> dicTroopCount = new Dictionary<string, object>();
            List<object> heroIdList = new List<object>();

            bool isTrojanDestroyed = false;
            bool isTownhallDestroyed = false;
            bool isDonationDestroyed = false;

            TroopData myTroopData = Main.instance.myPlayerDataManager.playerData.troopData;

            foreach(TroopObject troop in myTroopData.deployedTroopObjects)
            {
                if(troop.isExternal == true)
                {
                    continue;
                }

                if (troop.troopType == TroopType.TROJANHORSE)
                {
                    isTrojanDestroyed = true;
                    continue;
                }

                if (troop.isDonationTroop == true)
                {
                    isDonationDestroyed = true;
                    continue;
                }


                string tempTileName = troop.troopTypeName;

                if (troop.isAlive == false)
                {
                    if (dicTroopCount.ContainsKey(tempTileName) == true)
                    {
                        int tempCount = Convert.ToInt32(dicTroopCount[tempTileName]);
                        dicTroopCount[tempTileName] = tempCount += 1;
                    }
                    else
                    {
                        dicTroopCount.Add(troop.troopTypeName, 1);
                    }
                }
            }

            HeroData myHeroData     = Main.instance.myPlayerDataManager.playerData.heroData;

            foreach(BaseHeroObject baseHero in myHeroData.deployedHeroObjects)
            {
                if (baseHero is HeroObject)
                {
                    HeroObject hero = baseHero as HeroObject;
                    hero.sleepStartTime = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();
                    heroIdList.Add(hero.id);
                }
            }

            List<BgObject> destroyedBgList = Main.instance.myPlayerDataManager.playerData.enemyPlayerData.bgData.GetDestroyedBgObjects();
            if (destroyedBgList != null)
            {
                foreach (BgObject bg in destroyedBgList)
                {
                    if(bg.bgType == BgType.TOWNHALL || bg.bgType == BgType.MISSIONTOWNHALL)
                    {
                        isTownhallDestroyed = true;
                        break;
                    }
                }
            }
            
            NetworkManager.instance.RequestActionLogMission(currentMissionTable.id, rewardList, isTownhallDestroyed, dicTroopCount, heroIdList, 
                isTrojanDestroyed, destroyedRate, null, isDonationDestroyed, battleStartTime, ActionLogType.MISSION_ATTACK_END);
        }

        /// <summary>
        /// Only mission attacks get garrisons. Up to grnCount walls chosen by
        /// GetRandomGarrisonObjects receive the squad's troops by type, level and count; no squad
        /// table, or an empty one, means none.
        /// </summary>
        void SetupGarrison(PlayerData enemyPlayerData, MissionInfoTable missionTable)
        {
            if (Main.instance.gameMode != Main.GameModeType.ATTACK_MISSION)
            {
                return;
            }

            if (missionTable == null)
            {
                return;
            }

            int count = missionTable.grnCount;
            MissionGarrisonSquadTable garrisonSquadTable = MissionTable.instance.GetMissionGarrisonSquadTableById(missionTable.grnSquadId);
            if (garrisonSquadTable == null)
            {
                return;
            }

            Dictionary<TroopType, Dictionary<int, int>> missionGarrisonTroops = garrisonSquadTable.GetTroopTypeLevelCountInfo();

            if (missionGarrisonTroops.Count > 0)
            {
                List<BgType> types = new List<BgType>();
                types.Add(BgType.MISSIONWALL);
                types.Add(BgType.WALL);

                List<BgObject> garrisons = enemyPlayerData.bgData.GetRandomGarrisonObjects(types, count);
                if (garrisons != null)
                {
                    for (int i = 0; i < garrisons.Count; i++)
                    {
                        (garrisons[i] as IGarrison).isGarrison = true;
                        (garrisons[i] as IGarrison).SetGarrison(missionGarrisonTroops);
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Fever applies when the server's fever flag is set in ATTACK mode, or when a BATTLE_FEVER
        /// boost coupon is active in any mode.
        /// </summary>
        public override bool IsFeverMode()
        {
            bool isFever = (myPlayerData.basicData.feverMode == true && Main.instance.gameMode == Main.GameModeType.ATTACK) ||
                myPlayerData.boostingData.CheckBoostingCouponAppliedByType(BoostingCouponType.BATTLE_FEVER);

            return isFever;
        }

        /// <summary>
        /// The player's unit deaths feed the end-of-battle check.
        /// </summary>
        public override void OnDeathMyTroop(object destroyedObject)
        {
            CheckGameOver(destroyedObject);
        }

        /// <summary>
        /// Enemy unit deaths do not affect the battle's end.
        /// </summary>
        public override void OnDeathEnemyTroop(object destroyedObject)
        {
        }

        /// <summary>
        /// Creates enemy donation troops when there are any, always creates garrison troops, and
        /// adds audio for the enemy troop types.
        /// </summary>
        protected override void CreateEnemyTroop(CallbackTroopObjectDelegate cbEnemyTroopDeath)
        {
            if (myPlayerData.enemyPlayerData.troopData != null)
            {
                if(myPlayerData.enemyPlayerData.troopData.totalTroopObjectCountInDonation > 0)
                {
                    myPlayerData.enemyPlayerData.troopData.CreateDonationTroopGo(Vector3.zero, cbEnemyTroopDeath, TroopRaceType.HUMAN, false, true);
                }

                myPlayerData.enemyPlayerData.troopData.CreateGarrisonTroopGo(Vector3.zero, cbEnemyTroopDeath, TroopRaceType.HUMAN, false, false);

                CreateTroopAudioController(myPlayerData.enemyPlayerData.troopData.troopTypes);
            }
        }

        /// <summary>
        /// Always creates 7 villagers. They use race type 2 in missions and 1 otherwise.
        /// </summary>
        protected override void CreateVillagers()
        {
            int villagerRaceType = 1;
            if (Main.instance.gameMode == Main.GameModeType.ATTACK_MISSION)
            {
                villagerRaceType = 2;
            }

            for (int i = 0; i < 7; i++)
            {
                myPlayerData.enemyPlayerData.troopData.CreateNewVillgerObject(false, true, TroopRaceType.HUMAN, villagerRaceType);
            }
        }

        /// <summary>
        /// Builders are refreshed only for matched opponents, not for missions.
        /// </summary>
        protected override void CreateBuilders()
        {
            if (Main.instance.gameMode == Main.GameModeType.ATTACK)
            {
                myPlayerData.enemyPlayerData.bgData.RefreshBuilders(false);
            }
        }

        protected override RenriVo.GUI.Hud.Hud GetHud()
        {
            return _attackUI;
        }

        /// <summary>
        /// Same teardown as a refresh, but it requests the scouted enemy id, charges no gold and
        /// always clears the revive flag.
        /// </summary>
        public void OnClickMultiSearchScout()
        {
            StartCoroutine(StartMultiSearchScout());
        }
        public IEnumerator StartMultiSearchScout()
        {
            yield return StartCoroutine(NguiController.instance.ActivateLoadingHud(NguiController.LoadingType.ATTACK));

            uiMode = UIModeType.NONE;
            RenriVo.Base.TimerManager.instance.Clear();
            RenriVo.Base.TimerManager.instance.speed = 1;
            DestroyAll(true);

            yield return null;

            _isMatchingAfterRevive = false;
            NetworkManager.instance.RequestMultiSearchScout(DidLoadEnemyPlayerData, Main.instance.myPlayerDataManager.enemyId);
        }

        #region Deploy Mode
        /// <summary>
        /// A hero selection sets the HERO product type; anything else sets TROOP.
        /// </summary>
        public override void SetDeployTroopType(TroopType troopType)
        {
            if (troopType == TroopType.HERO)
            {
                _toBeDeployProductType = ProductType.HERO;
            }
            else
            {
                _toBeDeployProductType = ProductType.TROOP;
            }

            _toBeDeployTroopType = troopType;
        }
        #endregion
        /// <summary>
        /// Write-only pass-through to the HUD's skill button flag.
        /// </summary>
        public bool isPressActiveButton
        {
            set
            {
                _attackUI.isPressedSkillButton = value;
            }
        }

        #region Normal Mode
        /// <summary>
        /// Marker shown under the selected hero. It is created from heroSelectionPrefabRes, cleared
        /// on disable and destroyed in DestroyAll.
        /// </summary>
        private GameObject _heroSelectionEffect;
        RenriVo.GUI.Hud.AttackHud _attackUI;
        /// <summary>
        /// Deploy buttons keyed by troop type; preset troops have their own separate map.
        /// </summary>
        private readonly Dictionary<TroopType, AttackDeployButton> _deployButtons;
        private readonly Dictionary<TroopType, AttackDeployButton> _presetDeploybuttons;
        private TroopType _selectedButtonTroopType;
        private ProductType _toBeDeployProductType;
        private TroopType _toBeDeployTroopType;

        private List<AttackDeployButton> _heroDeployButton;

        private string attackStartTimerKey;
        private string attackEndTimerKey;
        private float _delayTime;

        /// <summary>
        /// Builds the scouting HUD: hero and troop buttons with their counts, then a default
        /// selection. That is the first hero if any, else the first regular troop, else the first
        /// preset troop. It also creates the hidden selection marker and, outside missions, starts
        /// the scouting countdown.
        /// </summary>
        void NormalUI()
        {
            _winBattle = false;

            NguiController.instance.ActivateHud(NguiController.HudType.Attack);
            _attackUI = NguiController.instance.attackHud.GetComponent<RenriVo.GUI.Hud.AttackHud>();
            _attackUI.onInitFinishedHandler = OnInitFinish;
            _attackUI.InitAttackUI(true);

            CreateHeroUI();
            CreateTroopDeployUI();

            UpdateTroopUI();

            if (heroObjectsInHeroTemple.Count > 0)
            {
                _heroDeployButton.ElementAt(0).Process();
            }
            else
            {
                if (_deployButtons.Count > 0)
                {
                    _deployButtons.ElementAt(0).Value.Process();
                }
                else if (_presetDeploybuttons.Count > 0)
                {
                    _presetDeploybuttons.ElementAt(0).Value.Process();
                }
            }

            if (!string.IsNullOrEmpty(heroSelectionPrefabRes))
            {
                _heroSelectionEffect = Instantiate(ResourceManager.instance.LoadResource<GameObject>(heroSelectionPrefabRes), Vector3.zero, Quaternion.identity) as GameObject;

                if (_heroSelectionEffect != null)
                {
                    _heroSelectionEffect.SetActive(false);
                }
            }
            if (Main.instance.gameMode == Main.GameModeType.ATTACK_MISSION)
            {

            }
            else
            {
                StartCoroutine(ShowRemainStartBattleTime());
            }
        }

        void OnInitFinish()
        {

        }

        /// <summary>
        /// Hides the scouting deploy area and, in ATTACK mode, starts the battle countdown.
        /// </summary>
        void AttackUI()
        {
            myPlayerData.enemyPlayerData.bgData.UpdateCanDeployArea(false);

            if (Main.instance.gameMode == Main.GameModeType.ATTACK)
            {
                StartCoroutine(ShowRemainEndBattleTime());
            }
        }

        /// <summary>
        /// Rebuilds all deploy buttons. A single trojan horse or donation entry shows the level of
        /// its building (the trojan horse or the guild hall); other types use troopLevels. Preset
        /// buttons take the first troop's level. Only regular buttons are counted for
        /// ArrangeDeployButtons.
        /// </summary>
        void CreateTroopDeployUI()
        {
            _deployButtons.Clear();
            _presetDeploybuttons.Clear();
            _attackUI.RemoveButtons();

            int deployButtonCount = 0;

            foreach (KeyValuePair<TroopType, int> troopCount in troopCounts)
            {
                AttackDeployButton attackDeployButton = null;
                
                if (troopCount.Key == TroopType.TROJANHORSE && troopCount.Value == 1)
                {
                    attackDeployButton = _attackUI.CreateDeployButton(troopCount.Key, troopCount.Value, myPlayerData.bgData.cachedTrojanHorse.bgProductTable.level, false);
                }
                else if (troopCount.Key == TroopType.DONATION && troopCount.Value == 1)
                {
                    attackDeployButton = _attackUI.CreateDeployButton(troopCount.Key, troopCount.Value, myPlayerData.bgData.cachedGuildHall.bgProductTable.level, false);
                }
                else
                {
                    attackDeployButton = _attackUI.CreateDeployButton(troopCount.Key, troopCount.Value, troopLevels[troopCount.Key], false);
                }

                if (attackDeployButton != null)
                {
                    deployButtonCount++;
                    _deployButtons.Add(troopCount.Key, attackDeployButton);
                    attackDeployButton.isPressed = false;
                }
            }

            foreach (KeyValuePair<TroopType, List<TroopObject>> presetTroopItem in _presetTroopObjects)
            {
                AttackDeployButton attackDeployButton = null;

                if (presetTroopItem.Value.Count == 0)
                {
                    continue;
                }

                TroopObject troop = presetTroopItem.Value.ElementAt(0);
                int level = troop.troopProductTable.level;

                attackDeployButton = _attackUI.CreateDeployButton(presetTroopItem.Key, presetTroopItem.Value.Count, level, true);

                if (attackDeployButton != null)
                {
                    _presetDeploybuttons.Add(presetTroopItem.Key, attackDeployButton);
                    attackDeployButton.isPressed = false;
                }
            }

            _attackUI.ArrangeDeployButtons(deployButtonCount);
        }

        /// <summary>
        /// One hero button per chosen hero, indexed by its position in the list, followed by the
        /// skill button and skill effect setup.
        /// </summary>
        void CreateHeroUI()
        {
            int maxHeroCount = heroObjectsInHeroTemple.Count;
            _heroDeployButton = new List<AttackDeployButton>();

            for (int i = 0; i < maxHeroCount; ++i)
            {
                _heroDeployButton.Add(_attackUI.CreateHeroDeployButton(i, false, heroObjectsInHeroTemple[i]));
            }

            NguiController.instance.attackHud.GetComponent<RenriVo.GUI.Hud.AttackHud>().InitSkillButton();
            NguiController.instance.attackHud.GetComponent<RenriVo.GUI.Hud.AttackHud>().InitSkillEffect();
        }

        /// <summary>
        /// Adds the scouting timer only if it is absent. Its expiry calls EnterAttackMode, which
        /// ends the scouting phase. The label is rewritten only when the remaining time changes,
        /// and the loop ends with the timer removed once uiMode leaves NORMAL.
        /// </summary>
        IEnumerator ShowRemainStartBattleTime()
        {
            if (RenriVo.Base.TimerManager.instance.IsTimerExist(attackStartTimerKey) == false)
            {
                RenriVo.Base.TimerManager.instance.AddTimerItem(RenriVo.Base.TimerManager.TimerType.LocalGameTime, attackStartTimerKey, EnterAttackMode, null, Base.ConfigDataTable.instance.attackScoutTime);
            }

            _attackUI.remainTimeStateLabel.text = LocalizationTable.instance.GetString(LocalizationType.AttackHud_RemainStartBattleTime);

            long oldRemainedTime = 0;
            while (uiMode == UIModeType.NORMAL)
            {
                long currentRemainedTime = RenriVo.Base.TimerManager.instance.GetRemainingTime(attackStartTimerKey);

                if (currentRemainedTime != oldRemainedTime)
                {
                    oldRemainedTime = currentRemainedTime;
                    _attackUI.remainTimeLabel.text = JWWW.instance.serverTimestamp.GetRemainingTimeToString(currentRemainedTime);
                }

                yield return null;
            }

            RenriVo.Base.TimerManager.instance.RemoveTimerItem(attackStartTimerKey);
        }

        /// <summary>
        /// Adds the battle timer only if it is absent; its expiry calls EndBattle. The loop runs
        /// while uiMode is BATTLE and removes the timer when it ends.
        /// </summary>
        IEnumerator ShowRemainEndBattleTime()
        {
            if (RenriVo.Base.TimerManager.instance.IsTimerExist(attackEndTimerKey) == false)
            {
                RenriVo.Base.TimerManager.instance.AddTimerItem(RenriVo.Base.TimerManager.TimerType.LocalGameTime, attackEndTimerKey, EndBattle, null, Base.ConfigDataTable.instance.attackTime);
            }
            
            _attackUI.remainTimeStateLabel.text = LocalizationTable.instance.GetString(LocalizationType.AttackHud_RemainEndBattleTime);
            
            long oldRemainingTime = 0;
            while (uiMode == UIModeType.BATTLE)
            {
                long currentRemainingTime = RenriVo.Base.TimerManager.instance.GetRemainingTime(attackEndTimerKey);
                if (currentRemainingTime != oldRemainingTime)
                {
                    oldRemainingTime = currentRemainingTime;
                    _attackUI.remainTimeLabel.text = JWWW.instance.serverTimestamp.GetRemainingTimeToString(currentRemainingTime);
                }
                yield return null;
            }

            RenriVo.Base.TimerManager.instance.RemoveTimerItem(attackEndTimerKey);
        }

        /// <summary>
        /// Refreshes the counts on the regular buttons from troopCounts, and on the preset buttons
        /// from the preset list sizes.
        /// </summary>
        void UpdateTroopUI()
        {
            foreach (KeyValuePair<TroopType, int> troopCount in troopCounts)
            {
                AttackDeployButton button;
                if (_deployButtons.TryGetValue(troopCount.Key, out button))
                {
                    button.UpdateTroopCount(troopCount.Value);
                }
            }

            foreach (KeyValuePair<TroopType, List<TroopObject>> troopItem in _presetTroopObjects)
            {
                AttackDeployButton button = null;
                if (_presetDeploybuttons.TryGetValue(troopItem.Key, out button))
                {
                    button.UpdateTroopCount(troopItem.Value.Count);
                }
            }
        }

        /// <summary>
        /// Handles a deploy button tap. Every other button is released, across both the regular and
        /// preset maps. A troop selection takes effect only when GetDeployableTroopObjectCount is
        /// above 0; otherwise the selection is cleared so nothing deploys.
        /// </summary>
        public void OnDeployButtonClick(TroopType selectedButtonTroopType, bool isSelectedPresetTroop = false)
        {
            if (myDeployedHero != null && selectedButtonTroopType != TroopType.NONE)
            {
                myDeployedHero.isHeroSkillInputMode = false;
            }

            if (isSelectedPresetTroop != isPresetTroop)
            {
                isPresetTroop = isSelectedPresetTroop;
            }

            Dictionary<TroopType, AttackDeployButton> selectedButtons = isSelectedPresetTroop ? _presetDeploybuttons : _deployButtons;
            foreach (AttackDeployButton item in selectedButtons.Values)
            {
                if (item.deployTroopType != selectedButtonTroopType)
                {
                    item.isPressed = false;
                }
            }

            Dictionary<TroopType, AttackDeployButton> unselectedButtons = !isSelectedPresetTroop ? _presetDeploybuttons : _deployButtons;
            foreach (AttackDeployButton item in unselectedButtons.Values)
            {
                item.isPressed = false;
            }

            // Hero buttons whose hero is not selectedHero are released, and the marker follows
            // selectedHero while it is alive. Before any hero is deployed, the next tap deploys a
            // hero. Afterwards the troop type is cleared, and the product type stays HERO only
            // while some chosen hero is still undeployed.
            if (selectedButtonTroopType == TroopType.HERO)
            {
                for (int i = 0; i < heroObjectsInHeroTemple.Count; ++i)
                {
                    if (_attackUI.heroDeployButtons[i].currentHeroObject != selectedHero)
                    {
                        _attackUI.heroDeployButtons[i].isPressed = false;
                    }
                }

                if (_heroSelectionEffect != null)
                {
                    if (selectedHero.isAlive == true)
                    {
                        SetHeroSelectEffect(selectedHero, true);
                    }
                    else
                    {
                        SetHeroSelectEffect(null, false);
                    }
                }

                // 영웅배치를 하지 않는 상태에서 클릭했다.
                if (isHeroDeployed == false)
                {
                    _toBeDeployTroopType = TroopType.HERO;
                    _selectedButtonTroopType = TroopType.HERO;
                    _toBeDeployProductType = ProductType.HERO;
                }
                else
                {
                    _toBeDeployTroopType = TroopType.NONE;
                    _selectedButtonTroopType = TroopType.NONE;

                    //모든 영웅이 배치된 경우는 별다른 처리가 필요없기 때문에 NONE 처리를 해 놓는다.
                    bool isAllDeployed = true;
                    foreach (HeroObject member in heroObjectsInHeroTemple)
                    {
                        if (member.isDeployed == false)
                        {
                            isAllDeployed = false;
                            break;
                        }
                    }

                    if (isAllDeployed == true)
                    {
                        _toBeDeployProductType = ProductType.NONE;
                    }
                    else
                    {
                        _toBeDeployProductType = ProductType.HERO;
                    }
                }

                return;
            }

            // Hero 배치 이외의 것이 눌린다면 Hero 버튼 초기화
            int heroButtonCount = heroObjectsInHeroTemple.Count;
            // Selecting anything other than a hero releases every hero button.
            for (int i = 0; i < heroButtonCount; ++i)
            {
                _heroDeployButton[i].isPressed = false;
            }

            // 배치할 수 있는 것이 남아 있는 지를 체크한다.
            int count = GetDeployableTroopObjectCount(selectedButtonTroopType, isSelectedPresetTroop);
            if (count > 0)
            {
                _selectedButtonTroopType = selectedButtonTroopType;
                _toBeDeployProductType = ProductType.TROOP;
                _toBeDeployTroopType = selectedButtonTroopType;
            }
            else
            {
                _selectedButtonTroopType = TroopType.NONE;
                _toBeDeployProductType = ProductType.NONE;
                _toBeDeployTroopType = TroopType.NONE;
            }
        }

        /// <summary>
        /// Creates the marker on first use, returning when no prefab path is set or loading fails.
        /// It is hidden when deactivated, and shown at the hero only if the hero is deployed. If
        /// the hero's object is active, the marker is parented to it and kept upright by a
        /// coroutine on the hero's component.
        /// </summary>
        public override void SetHeroSelectEffect(HeroObject selectedHero, bool activate)
        {
            if (_heroSelectionEffect == null)
            {
                if (!string.IsNullOrEmpty(heroSelectionPrefabRes))
                {
                    _heroSelectionEffect = Instantiate(ResourceManager.instance.LoadResource<GameObject>(heroSelectionPrefabRes), Vector3.zero, Quaternion.identity) as GameObject;
                    
                    if (_heroSelectionEffect != null)
                    {
                        _heroSelectionEffect.SetActive(false);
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
                _heroSelectionEffect.SetActive(false);
                return;
            }

            if (selectedHero == null)
            {
                return;
            }

            _heroSelectionEffect.transform.position = selectedHero.position;
            _heroSelectionEffect.transform.localScale = Vector3.one;

            if (selectedHero.isDeployed == true)
            {
                _heroSelectionEffect.SetActive(true);
            }
            else
            {
                _heroSelectionEffect.SetActive(false);
            }

            if (selectedHero.compHeroObject != null)
            {
                if (selectedHero.compHeroObject.gameObject.activeSelf == true)
                {
                    _heroSelectionEffect.transform.parent = selectedHero.compHeroObject.transform;
                    selectedHero.compHeroObject.StartCoroutine(HeroSelectionEffectFixedRotation());
                }
            }
        }

        /// <summary>
        /// Resets the marker's rotation every frame while it exists and is active. Because it runs
        /// on the hero's component, it also stops when that component's game object is deactivated
        /// or destroyed.
        /// </summary>
        IEnumerator HeroSelectionEffectFixedRotation()
        {
            while (_heroSelectionEffect != null && _heroSelectionEffect.activeSelf == true)
            {
                _heroSelectionEffect.transform.rotation = Quaternion.identity;
                yield return null;
            }
        }

        /// <summary>
        /// Sets _winBattle once the enemy base has enough stars. One star is enough, except in
        /// ATTACK battles outside multi-search, which use the winning-streak star count: with a
        /// condition of 2 stars, 1 star does not win. Once set, the end-battle button's label
        /// switches to the end-battle text.
        /// </summary>
        void IsWin()
        {
            if (_winBattle == true)
            {
                return;
            }

            // 보스전 1개 획득해도 승리
            int winConditionStarCount = 1;
            if (Main.instance.gameMode == Main.GameModeType.ATTACK && Main.instance.myPlayerDataManager.isMultiSearchAttack == false)
            {
                winConditionStarCount = Main.instance.myPlayerDataManager.playerData.battleData.winningStreakWinConditionStarCount;
            }

            if (myPlayerData.enemyPlayerData != null && myPlayerData.enemyPlayerData.bgData.starsFromBattle >= winConditionStarCount)
            {
                _winBattle = true;

                if (_attackUI != null)
                {
                    if (_attackUI.endBattleButtonGo != null)
                    {
                        if (_attackUI.endBattleButtonGo.gameObject.activeInHierarchy == true)
                        {
                            _attackUI.endBattleButtonGo.GetComponentsInChildren<UILabel>(true)[0].text = LocalizationTable.instance.GetString(LocalizationType.AttackHud_EndBattle);
                        }
                    }
                }
            }
        }

        void DestroyHeroSelectionEffect()
        {
            if (_heroSelectionEffect != null)
            {
                Destroy(_heroSelectionEffect);
            }
        }

        #endregion
        

        #region Result Mode
        void UIResult()
        {
            StartCoroutine(ActivateResultWindow());
        }

        /// <summary>
        /// Waits _delayTime (0.1 s), then opens the mission window or the attack result window with
        /// the battle's plunder, stars and destruction rate. Tiles return to white at the end.
        /// </summary>
        IEnumerator ActivateResultWindow()
        {
            RenriVo.Base.TimerManager.instance.speed = 1;
            yield return new WaitForSeconds(_delayTime);
            if (Main.instance.gameMode == Main.GameModeType.ATTACK_MISSION)
            {
                var arguments = new RenriVo.GUI.Windows.MissionWindow.InitArguments();
                arguments.isMissionSuccess = _winBattle;
                arguments.doneMissionId = currentMissionTable.id;
                arguments.receivedRewardListForMissision = _receivedRewardListForMission;
                arguments.windowType = RenriVo.GUI.Windows.MissionWindow.WindowType.RESULT;
                arguments.startTime = battleStartTime;
                arguments.starCount = myPlayerData.enemyPlayerData.bgData.starsFromBattle;

                RenriVo.GUI.BaseSystem.WindowManager.instance.PushWindow<RenriVo.GUI.Windows.MissionWindow>(arguments);
            }
            else
            {
#region Param
                RenriVo.GUI.Windows.AttackBattleResultWindow.InitArguments initArgs = new RenriVo.GUI.Windows.AttackBattleResultWindow.InitArguments();
                initArgs.alreadyWin = _winBattle;
                initArgs.gold = myPlayerData.enemyPlayerData.bgData.totalPlunderedGold;
                initArgs.nectar = myPlayerData.enemyPlayerData.bgData.totalPlunderedNectar;
                initArgs.aether = myPlayerData.enemyPlayerData.bgData.totalPlunderedAether;
                initArgs.leagueBonusGold = myPlayerData.enemyPlayerData.bgData.totalLeagueBonusGold;
                initArgs.leagueBonusNectar = myPlayerData.enemyPlayerData.bgData.totalLeagueBonusNectar;
                initArgs.leagueBonusAether = myPlayerData.enemyPlayerData.bgData.totalLeagueBonusAether;
                if (attackResult != null)
                {
                    initArgs.trophy = attackResult.trophyToAdd;
                }
                initArgs.destroyedRate = myPlayerData.enemyPlayerData.bgData.destroyedRate;
                initArgs.starCount = myPlayerData.enemyPlayerData.bgData.starsFromBattle;

                initArgs.isRevengeBattle = _revengeBattleId != DEFAULT_BATTLE_LOG_ID ? true : false;

#endregion

                RenriVo.GUI.BaseSystem.WindowManager.instance.PushWindow<RenriVo.GUI.Windows.AttackBattleResultWindow>(initArgs);
            }

            Main.instance.quarterMapSubController.InitTileCanDeploy(Color.white);
        }
        #endregion

        /// <summary>
        /// Closes through the base class, then runs the default exit to the base.
        /// </summary>
        public override void Close()
        {
            base.Close();
            StartCoroutine(ExitInterval());
        }

        /// <summary>
        /// One reward entry from the server's attack result. Only one field is expected to be set,
        /// and GetRewardType reports which one.
        /// </summary>
        public class AttackReward
        {
            public int nectar;
            public int gold;
            public int aether;

            public int expstone;
            public Player.Hero.HeroEquipmentVoucherTable voucher;
            public Player.Hero.HeroEquipmentProductTable equipment;

            public Player.Hero.HeroSummonVoucherTable heroVoucher;

            public string termheroId;


            public string keyId;



            public string emblemId;


            public AttackReward()
            {
            }

            /// <summary>
            /// Checks the fields in a fixed order and returns the first that is set. With nectar 0,
            /// gold 300 and expstone 2, the result is GOLD. An expstone grade outside 1 to 6 gives
            /// UNKNOWN without checking the later fields.
            /// </summary>
            public RewardType GetRewardType()
            {
                if (nectar > 0)
                {
                    return RewardType.NECTAR;
                }

                if (gold > 0)
                {
                    return RewardType.GOLD;
                }

                if (aether > 0)
                {
                    return RewardType.AETHER;
                }

                if (expstone > 0)
                {
                    switch (expstone)
                    {
                        case 1:
                            return RewardType.HERO_EXP_STONE_GRADE_1;
                        case 2:
                            return RewardType.HERO_EXP_STONE_GRADE_2;
                        case 3:
                            return RewardType.HERO_EXP_STONE_GRADE_3;
                        case 4:
                            return RewardType.HERO_EXP_STONE_GRADE_4;
                        case 5:
                            return RewardType.HERO_EXP_STONE_GRADE_5;
                        case 6:
                            return RewardType.HERO_EXP_STONE_GRADE_6;
                        default:
                            return RewardType.UNKNOWN;
                    }
                }

                if (voucher != null)
                {
                    return RewardType.EQUIPMENT_VOUCHER;
                }

                if (equipment != null)
                {
                    return RewardType.EQUIPMENT;
                }

                if (heroVoucher != null)
                {
                    return RewardType.HERO_VOUCHER;
                }

                if (!string.IsNullOrEmpty(termheroId))
                {
                    return RewardType.TERM_HERO;
                }

                if (!string.IsNullOrEmpty(keyId))
                {
                    return RewardType.HELL_GATE_KEY;
                }

                if (!string.IsNullOrEmpty(emblemId))
                {
                    return RewardType.EMBLEM;
                }

                return RewardType.UNKNOWN;
            }

            /// <summary>
            /// Reward kinds reported by GetRewardType, with UNKNOWN as 0.
            /// </summary>
            [Beebyte.Obfuscator.SkipAttribute]
            public enum RewardType
            {
                UNKNOWN = 0,

                GOLD,
                NECTAR,
                AETHER,
                GEM,

                HERO_VOUCHER,
                TERM_HERO,

                EQUIPMENT,
                EQUIPMENT_VOUCHER,

                HERO_EXP_STONE_GRADE_1,
                HERO_EXP_STONE_GRADE_2,
                HERO_EXP_STONE_GRADE_3,
                HERO_EXP_STONE_GRADE_4,
                HERO_EXP_STONE_GRADE_5,
                HERO_EXP_STONE_GRADE_6,

                HELL_GATE_KEY,
                EMBLEM,
            }

        }

        /// <summary>
        /// Callback type for a single attack reward.
        /// </summary>
        public delegate void AttackRewardDelegate(AttackReward param);
    }
}
