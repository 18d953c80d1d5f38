/*
 * Base Unity component for battle scenes. Each frame it reads the touch list, uses the first
 * finger, and turns it into a skill cast, a troop or hero deployment, or a hero move order. It
 * also loads and tears down the per-battle resources: audio controller prefabs, scenery, cloud
 * cover, effect host, bullet pools and guild mark material. Subclasses supply the rules through
 * abstract hooks such as whether deployment is allowed, which troop type is picked, and who
 * attacks and defends. Init resets the shared lists, counters and flags before a battle, Update
 * dispatches on state, and DestroyAll releases what the Create methods built. Deploy clamps the
 * touch into the deploy area and branches by product and troop type, and coroutines spread grouped
 * troops over time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using LocalizationSystem;

using RenriVo.Base;
using RenriVo.AssistantSystem.J;
using FingerInput = RenriVo.AssistantSystem.J.JGUI.FingerInput;
using RenriVo.Manager;
using RenriVo.Controller.SubController;
using RenriVo.GUI;
using RenriVo.GUI.BaseSystem;

using Player;
using Player.Bg;
using Player.Hero;
using Player.Troop;
using Player.Product;
using Player.Skill;
using Player.Component.Effect;
using Player.Component.Utilities;
using Player.Social;
using Player.Mission;
using Player.Replay;

namespace RenriVo.Controller.MainController
{
	public abstract class BattleController : MonoBehaviour
	{
		/// <summary>
		/// Sentinel for "no battle log"; BattleParam starts its revengeBattleLogId at this value.
		/// </summary>
		public const int DEFAULT_BATTLE_LOG_ID = -1;
		
		/// <summary>
		/// Prefab path that CreateAudioController loads and instantiates; if nothing loads from it,
		/// no controller is created.
		/// </summary>
		[GameObjectWeakRef]
		public string audioResourcePath = "Audio/AudioController_Attack_Prefab";
		/// <summary>
		/// Prefix for per-hero audio prefabs; CreateHeroAudioController appends the hero type and
		/// "_Prefab".
		/// </summary>
		private const string _heroAudioControllerPath = "Audio/HeroAudioController/AudioController_";		
		/// <summary>
		/// Prefix for per-skill audio prefabs, completed with the skill type and "_Prefab" for both
		/// active and defense skills.
		/// </summary>
		private const string _skillAudioControllerPath = "Audio/SkillAudioController/AudioController_Skill";	
		/// <summary>
		/// Prefix for per-troop audio prefabs, completed with the troop type's name and "_Prefab".
		/// </summary>
		private const string _troopAudioControllerPath = "Audio/TroopAudioController/AudioController_";
		
		[GameObjectWeakRef]
		public string sceneryResourcePath;
		[GameObjectWeakRef]
		public string bgIslandCoverCloudResourcePath;
		[GameObjectWeakRef]
		public string jEffectResourcePath;
		
		/// <summary>
		/// Material path used when the attacking player has a guild symbol that has a logo entry.
		/// </summary>
		[MaterialWeakRef]
		public string attackerGuildMarkMatrial;
		/// <summary>
		/// Material path used when the enemy player has a guild symbol that has a logo entry.
		/// </summary>
		[MaterialWeakRef]
		public string defenderGuildMarkMatrial;
		/// <summary>
		/// Holds whichever guild material CreateGuildMarkMaterial loaded last. When both sides
		/// qualify, the defender's material replaces the attacker's here.
		/// </summary>
		protected Material _guildMarkMaterial;

		/// <summary>
		/// Update switches on this value; only LOADING, NORMAL and BATTLE have cases.
		/// </summary>
		public BattleController.StateType state {get; set;}

		/// <summary>
		/// The troop spawning coroutines read this to decide whether the battle is already ending.
		/// </summary>
		public BattleController.UIModeType uiMode {get; set;}

		public PlayerData myPlayerData {get; protected set;}

		public MissionCommonTable currentMissionTable {get; protected set;}

		/// <summary>
		/// Preset troops grouped by type. DeployTroopObject takes them from the front of each list,
		/// so a list's length is the number still available for that type.
		/// </summary>
		protected Dictionary<TroopType, List<TroopObject>> _presetTroopObjects = new Dictionary<TroopType, List<TroopObject>>();		
		/// <summary>
		/// Flattened, lazily evaluated view of every remaining preset troop, in dictionary order.
		/// Changing the dictionary or a list while a caller is still iterating invalidates the
		/// enumerator.
		/// </summary>
		public IEnumerable<TroopObject> presetTroopObjects
		{
			get
			{
				foreach (KeyValuePair<TroopType, List<TroopObject>> pair in _presetTroopObjects)
				{
					foreach (TroopObject troopObject in pair.Value)
					{
						yield return troopObject;
					}
				}
				yield break;
			}
		}
		/// <summary>
		/// Number of preset troops whose GameObjects CreateMyTroopObject built, including those
		/// inside the trojan horse; Init sets it back to 0.
		/// </summary>
		protected int totalPresetTroopCount;

		/// <summary>
		/// Preset troops that ride inside the trojan horse. DeployTroopObjectInTrojanHorse(bool)
		/// releases all of them at once and then clears this dictionary.
		/// </summary>
		protected Dictionary<TroopType, List<TroopObject>> _presetTroopObjectsInTrojanHorse = new Dictionary<TroopType, List<TroopObject>>();
		public IEnumerable<TroopObject> presetTroopObjectsInTrojanHorse
		{
			get
			{
				foreach (KeyValuePair<TroopType, List<TroopObject>> pair in _presetTroopObjectsInTrojanHorse)
				{
					foreach (TroopObject troopObject in pair.Value)
					{
						yield return troopObject;
					}
				}
				yield break;
			}
		}

		/// <summary>
		/// Remaining slot count per troop type for non-preset deployment. DeployTroopObject
		/// decrements it, and SetupTrojanHorse and SetupDonationTroops raise their type to at least
		/// 1 so the slot can be used.
		/// </summary>
		public Dictionary<TroopType, int> troopCounts = new Dictionary<TroopType, int>();
		/// <summary>
		/// Per-type troop level, cleared in Init.
		/// </summary>
		public Dictionary<TroopType, int> troopLevels = new Dictionary<TroopType, int>();
		
		/// <summary>
		/// Once true, Deploy refuses every request; Init sets it back to false.
		/// </summary>
		protected bool _endBattleInvoked;
		public bool isEndBattle
		{
			get
			{
				return this._endBattleInvoked;
			}
		}
		protected bool _winBattle;
		
		/// <summary>
		/// Heroes available for this battle. Deploy and DeployHero compare its count with the
		/// number of deployed heroes to tell whether every hero is already out.
		/// </summary>
		public List<HeroObject> heroObjectsInHeroTemple = new List<HeroObject>();
		/// <summary>
		/// Hero the player has picked for the next hero deployment or move order; Init clears it.
		/// </summary>
		public HeroObject selectedHero;

		/// <summary>
		/// Hold-to-deploy flag. While it is set, Update skips camera updates and ProcessDeploy
		/// deploys at every finger on a fixed interval.
		/// </summary>
		protected bool _isAutoDeployMode;
		/// <summary>
		/// Seconds the first finger has stayed on a valid spot without dragging. It is reset when a
		/// touch begins or ends and compared against the configured auto-deploy start time.
		/// </summary>
		private float _buttonHoldTime;
		/// <summary>
		/// Time.time of the most recent auto deploy, used to space repeated deploys by the
		/// configured interval.
		/// </summary>
		private float _lastDeployTime;
		/// <summary>
		/// First entry of JGUI's finger input list, refreshed at the start of each Process method
		/// that reads input.
		/// </summary>
		protected FingerInput _fingerInput;
		/// <summary>
		/// Whether the spot where the current touch began allowed deployment. Auto deploy can only
		/// start from a valid starting spot.
		/// </summary>
		private bool _canDeployInFirstTouch;
		/// <summary>
		/// Limits the "can't deploy" and "choose troop" messages to one per touch; it is re-armed
		/// when a new touch begins.
		/// </summary>
		private bool _wasWarningMessageShown;

		/// <summary>
		/// Troop table to troop count map taken from GetTroopProductTableCounts. CreateTroopShot
		/// uses the counts as pool sizes, and DestroyTroopShot uses the keys to delete exactly
		/// those pools.
		/// </summary>
		protected Dictionary<Player.Troop.TroopProductTable, int> _troopProductTableCounts = new Dictionary<Player.Troop.TroopProductTable, int>();

		/// <summary>
		/// Preset troops already handed to the player's troop data. They are kept so their
		/// GameObjects can be destroyed and removed later.
		/// </summary>
		protected List<TroopObject> _deployedPresetTroopObjects = new List<TroopObject>();
		/// <summary>
		/// Milliseconds between the stored start and end stamps. For example, a start at Time.time
		/// 12.5 and an end at 95.0 give 95000 − 12500 = 82500. Init sets both stamps to 0.
		/// </summary>
		public long battleTimeInMs
		{
			get
			{
				return this._battleEndTimestamp - this._battleStartTimestamp;
			}
		}

		protected long _battleStartTimestamp {get; set;}
		protected long _battleEndTimestamp {get; set;}

		/// <summary>
		/// Troops just released from a trojan horse. The spawning coroutine walks this list using
		/// _deployTroopObjectInTrojanHorse as its index, then clears it.
		/// </summary>
		private List<TroopObject> _troopObjectsInTrojanHorse = new List<TroopObject>();

		/// <summary>
		/// Index of the next donation troop to spawn in the donation coroutine; it is reset to 0
		/// before and after each group.
		/// </summary>
		private int _deployTroopObjectInDonationIndex;
		/// <summary>
		/// Index of the next trojan horse passenger to spawn in the passenger coroutine.
		/// </summary>
		private int _deployTroopObjectInTrojanHorse;

		/// <summary>
		/// Donation troops released by the attacker's most recent donation deploy; DeployDonation
		/// replaces the list rather than appending to it.
		/// </summary>
		public List<TroopObject> deployedTroopObjectsInDonation = new List<TroopObject>();
		/// <summary>
		/// Donation troops deployed on the defending side. It accumulates across calls to
		/// DeployDefenseTroopObjectInDonation.
		/// </summary>
		public List<TroopObject> deployedTroopObjectsInDonationForDefender = new List<TroopObject>();

		/// <summary>
		/// Hero id mapped to the hero's exp at its first deployment in this battle. Redeploying the
		/// same id keeps the earlier value.
		/// </summary>
		public Dictionary<string, int> deployedHeroObjectExp = new Dictionary<string, int>();

		/// <summary>
		/// Position and facing used by the last DeployHero call.
		/// </summary>
		private Vector3 _myDeployedHeroPosition;
		private Quaternion _myDeployedHeroRotation;
		public HeroObject myDeployedHero;

		public bool isWon {get; set;}

		public float lastCameraOrthoSize {get; set;}

		public List<TroopObject> deadTroopObjects = new List<TroopObject>();

		private GameObject _goAudioController;
		private GameObject _goScenery;
		private GameObject _bgIslandCoverCloudGo;
		private JEffect _compJEffectAttack;

		/// <summary>
		/// Audio controller instances keyed by hero type, skill type and troop type, so each key is
		/// instantiated at most once per battle. The matching Destroy methods empty them.
		/// </summary>
		private Dictionary<string, GameObject> _dicHeroAudioController = new Dictionary<string, GameObject>();
		private Dictionary<SkillType, GameObject> _dicSkillAudioController = new Dictionary<SkillType, GameObject>();
		private Dictionary<TroopType, GameObject> _dicTroopAudioController = new Dictionary<TroopType, GameObject>();
		
		/// <summary>
		/// Units are registered here when their GameObject is deployed; Init and DestroyAll reset
		/// it.
		/// </summary>
		public TrackingMap trackMap = new TrackingMap();

		/// <summary>
		/// Takes the mission table from the parameters when they are given and otherwise keeps the
		/// current one, then clears MonoController's stop flag.
		/// </summary>
		public virtual void Activate(BattleController.BattleParam param)
		{
			if(param != null)
			{
				this.currentMissionTable = param.missionTable;
			}
			
			MonoController.isStop = false;
		}
		
		public abstract void Exit(Main.GameModeType gameMode, object argument);

		public virtual void Close()
		{

		}
		
		/// <summary>
		/// Resets all per-battle state (player data, mission, flags, troop and hero lists,
		/// counters, timestamps and tracking map) so nothing from an earlier battle leaks into the
		/// next setup.
		/// </summary>
		public virtual void Init()
		{
			Main.instance.isMemoryFlushed = false;
			this.myPlayerData = null;
			this.currentMissionTable = null;
			this._endBattleInvoked = false;
			this.isDeployedDonationTroops = false;
			
			this._isAutoDeployMode = false;
			
			
			this.troopCounts.Clear();
			this.troopLevels.Clear();
			this._troopObjectsInTrojanHorse.Clear();
			this.deployedTroopObjectsInDonation.Clear();
			
			this._presetTroopObjects.Clear();
			this._presetTroopObjectsInTrojanHorse.Clear();
			this._deployedPresetTroopObjects.Clear();
			this.deployedTroopObjectsInDonationForDefender.Clear();
			this.totalPresetTroopCount = 0;
			
			this._deployTroopObjectInDonationIndex = 0;
			this._deployTroopObjectInTrojanHorse = 0;
			
			this._troopProductTableCounts.Clear();
			
			this.selectedHero = null;
			this.heroObjectsInHeroTemple.Clear();
			this._myDeployedHeroPosition = Vector3.zero;
			this.myDeployedHero = null;
			this.deployedHeroObjectExp.Clear();

			// The deploy area defaults to the whole map. With the formulas in Deploy this gives x
			// from 0 to MAP_WIDTH and z from −MAP_HEIGHT to 0; subclasses can narrow it
			// afterwards.
			this.deployAreaWidth = BgData.MAP_WIDTH;
			this.deployAreaHeight = BgData.MAP_HEIGHT;

			this._battleStartTimestamp = this._battleEndTimestamp = 0L;

			this.trackMap.Init();
		}
		
		/// <summary>
		/// Runs once per frame. The camera is updated only when auto deploy is off, and the state
		/// then picks which per-mode handler runs.
		/// </summary>
		protected virtual void Update()
		{
			if(this._isAutoDeployMode == false)
				Main.instance.quarterMapSubController.UpdateCamera();
			
			switch (this.state)
			{
				case BattleController.StateType.LOADING:
					break;
				case BattleController.StateType.NORMAL:
					this.UpdateNormalMode();
					break;
				case BattleController.StateType.BATTLE:
					{
						// A subclass can claim the whole frame during its pre-battle phase by
						// returning true, in which case battle input is not processed.
						if (this.UpdatePreBattleMode() == true)
							return;
						
						this.UpdateBattleMode();
					}
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Hook for the NORMAL state; empty by default.
		/// </summary>
		protected virtual void UpdateNormalMode()
		{
		}
		
		/// <summary>
		/// Hook for a pre-battle phase inside the BATTLE state; returning false lets normal battle
		/// input run.
		/// </summary>
		protected virtual bool UpdatePreBattleMode()
		{
			return false;
		}

		/// <summary>
		/// Skill input takes priority: deployment input is looked at only in frames where no skill
		/// was cast.
		/// </summary>
		protected virtual void UpdateBattleMode()
		{
            if (this.ProcessSkill())
                return;
            
			if (this.ProcessDeploy() == true)
				return;
		}
		
		/// <summary>
		/// Casts a skill at the first finger's ray hit when the subclass reports a skill is ready
		/// and that finger has just lifted without dragging. It returns true only when UseSkill was
		/// called. A release outside the deploy area shows a message and returns false, which lets
		/// ProcessDeploy see the same touch in the same frame.
		/// </summary>
		protected bool ProcessSkill()
		{
            if (this.IsReadyToUseSkill() && JGUI.instance.fingerInputs.Count > 0)
            {
                this._fingerInput = JGUI.instance.fingerInputs.ElementAt(0).Value;

                if (this._fingerInput.touchPhase == TouchPhase.Ended && this._fingerInput.isDragging == false)
                {
                    // Deploy area bounds in world space, centred on the map, with the map lying
                    // along negative z. For example, with a map 100 wide and 100 high and an area
                    // of 80 by 80: left = 10, right = 90, bottom = −100 + 10 = −90, top = −10. The
                    // right and top edges count as outside.
                    float worldLeft = (BgData.MAP_WIDTH - this.deployAreaWidth) * 0.5f;
                    float worldRight = worldLeft + this.deployAreaWidth;
                    float worldBottom = -BgData.MAP_HEIGHT + (BgData.MAP_HEIGHT - this.deployAreaHeight) * 0.5f;
                    float worldTop = worldBottom + this.deployAreaHeight;

                    if (this._fingerInput.currentRayhitPosition.x<worldLeft || this._fingerInput.currentRayhitPosition.x>=worldRight || this._fingerInput.currentRayhitPosition.z<worldBottom || this._fingerInput.currentRayhitPosition.z>=worldTop)
                    {
                        NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.AttackMode_CantUseSkill), 5f);

                        return false;
                    }

                    this.UseSkill(this._fingerInput.currentRayhitPosition);
                    return true;
                }
            }

            return false;
        }

		/// <summary>
		/// Turns touch phases into deployments and manages hold-to-auto-deploy. It returns true
		/// whenever Deploy was called this frame, even if that deploy was refused. It does nothing
		/// when the subclass forbids deployment.
		/// </summary>
		protected bool ProcessDeploy()
		{
			if (this.IsDeployAllowed() == false)
				return false;

			bool deployed = false;
			
			if (JGUI.instance.fingerInputs.Count > 0)
			{
				this._fingerInput = JGUI.instance.fingerInputs.ElementAt(0).Value;

				if (this._fingerInput.touchPhase == TouchPhase.Ended)
				{
					// 1개 Touch
					if (JGUI.instance.fingerInputs.Count == 1)
					{
						this._buttonHoldTime = 0f;

						if (Main.instance.quarterMapSubController.isCameraZoomed == false &&
							this._fingerInput.isRayhit == true && this._fingerInput.isDragging == false && 
							this._isAutoDeployMode == false)
						{	
							this.Deploy(this._fingerInput.currentRayhitPosition);
							deployed = true;
						}

						this._isAutoDeployMode = false;
						Main.instance.quarterMapSubController.isCameraZoomed = false;
					}
					// N개 Touch
					else
					{
						// With several fingers, the auto and zoom flags are cleared only once
						// every finger has lifted.
						bool allTouchesEnded = true;
						foreach(KeyValuePair<int, FingerInput> pair in JGUI.instance.fingerInputs)
						{
							if(pair.Value.touchPhase != TouchPhase.Ended)
							{
								allTouchesEnded = false;
								break;
							}
						}
						if(allTouchesEnded == true)
						{
							this._isAutoDeployMode = false;
							Main.instance.quarterMapSubController.isCameraZoomed = false;
						}
					}
				}
				//TouchPhase.Began도 포함 (버그 픽스 : 배치 버튼 꾹 누르기 시)
				else if (this._fingerInput.touchPhase == TouchPhase.Began)
				{
					// A new touch restarts the hold timer. Auto mode is cleared only when every
					// finger is just beginning, which is always true for a single finger.
					this._buttonHoldTime = 0f;

					bool alltouchesBegan = true;
					if(JGUI.instance.fingerInputs.Count > 1)
					{
						foreach(KeyValuePair<int, FingerInput> pair in JGUI.instance.fingerInputs)
						{
							if(pair.Value.touchPhase != TouchPhase.Began)
							{
								alltouchesBegan = false;
								break;
							}
						}
						
					}
					if(alltouchesBegan == true)
					{
						this._isAutoDeployMode = false;
					}	
					
					// The start position is remembered because auto deploy may only begin from a
					// deployable spot, and each new touch may show its warning once again.
					this._canDeployInFirstTouch = this.IsDeployAllowedAtPos(this._fingerInput.currentRayhitPosition);
					this._wasWarningMessageShown = false;
				}
				else if (this._fingerInput.touchPhase == TouchPhase.Moved ||
						  this._fingerInput.touchPhase == TouchPhase.Stationary)
				{
					// In auto mode, every finger deploys once per interval. For example, with an
					// interval of 0.1 s and two fingers down, about two deploys happen every 0.1
					// s. Only the first finger's ray hit is checked before deploying.
					if (this._fingerInput.isRayhit == true && this._isAutoDeployMode == true)
					{ 
						if (Time.time - this._lastDeployTime > ConfigDataTable.instance.autoDeployIntervalTime)
						{
							this._lastDeployTime = Time.time;
							foreach (FingerInput finger in JGUI.instance.fingerInputs.Values)
							{
                                this.Deploy(finger.currentRayhitPosition);
                                deployed = true;
                            }
						}
					}
					else if (this._fingerInput.isRayhit == true && this._fingerInput.isDragging == false)
					{
						this._buttonHoldTime += Time.deltaTime;

                        if (this._canDeployInFirstTouch == true &&
						    this._buttonHoldTime > ConfigDataTable.instance.autoDeployStartTime)
                        {

                            if (this.GetDeployableTroopObjectCount(this.GetDeployTroopType(), this.isPresetTroop) > 0)
                                this._isAutoDeployMode = true;
                            else if (this.GetDeployProductType() == ProductType.HERO && this.selectedHero != null)
                                this._isAutoDeployMode = true;
                        }
					}
				}
				else
				{
					// Any other phase, such as a cancelled touch, stops auto mode and resets the
					// hold timer.
					this._isAutoDeployMode = false;
					this._buttonHoldTime = 0f;
				}
			}
			return deployed;
		}

		/// <summary>
		/// Sends the selected, deployed, living hero to a tapped point, shows the move marker and
		/// switches its state machine to move-to-point. It returns false only when there is no such
		/// hero or the hero is disappearing. Otherwise it returns true even when no move was issued
		/// this frame.
		/// </summary>
		protected bool ProcessHeroMove()
		{
			if (this.GetDeployProductType() != ProductType.HERO || this.selectedHero == null)
				return false;

			if(this.selectedHero.isDeployed == false || this.selectedHero.isAlive == false)
				return false;

			if(this.selectedHero.compHeroObject.fsm.currentState.stateId == Player.Hero.FSM.HeroStateType.HERO_DISAPPEAR)
				return false;

			if(JGUI.instance.fingerInputs.Count > 0)
			{
				this._fingerInput = JGUI.instance.fingerInputs.ElementAt(0).Value;
				if(this._fingerInput.touchPhase == TouchPhase.Ended)
				{
					if(JGUI.instance.fingerInputs.Count == 1)
					{
						this._buttonHoldTime = 0f;
						if(Main.instance.quarterMapSubController.isCameraZoomed == false && 
						    this._fingerInput.isRayhit == true && this._fingerInput.isDragging == false)
						{
							this.selectedHero.compHeroObject.targetPosition = this._fingerInput.currentRayhitPosition;
							StartCoroutine(SetMoveIndicator(this.selectedHero.compHeroObject.targetPosition));
							this.selectedHero.compHeroObject.fsm.PerformTransition(Player.Hero.FSM.HeroTransitionType.MOVE_TO_POINT, true);
						}
					}
				}
			}
			return true;
		}

		public bool IsDuringBattle()
		{
			return (this.state == BattleController.StateType.BATTLE);
		}
		
		/// <summary>
		/// Hooks the subclass provides. Deploy, ProcessDeploy and ProcessSkill decide everything
		/// about legality, troop choice and sides through them.
		/// </summary>
		public abstract bool IsFeverMode();
		
        protected abstract bool IsReadyToUseSkill();
		public abstract void UseSkill(Vector3 worldPos);
		protected abstract bool IsDeployAllowed();
		protected abstract bool IsDeployAllowedAtPos(Vector3 worldPos);
		protected abstract bool IsDeployAllowedAtTile(IntVector2 tilePos);
		protected abstract TroopType GetDeployTroopType();
		protected abstract ProductType GetDeployProductType();
		
		public abstract PlayerData GetDefender();
		protected abstract PlayerData GetAttacker();

		protected abstract Vector3 GetDeployablePosFromPos(TroopType deployTroopType, Vector3 pos);
		protected abstract Vector3 GetWalkablePos(Vector3 pos);
		protected abstract bool IsAllDeployed();
		protected abstract RenriVo.GUI.Hud.Hud GetHud();
		/// <summary>
		/// Move marker shown where the hero was sent; it is created once and reused.
		/// </summary>
		public GameObject heroIndicator{get; private set;}
		/// <summary>
		/// Instantiates the marker prefab only if no live marker exists.
		/// </summary>
		protected void CreateHeroIndicator()
		{
			if(this.heroIndicator == null)
			{
				this.heroIndicator = UnityEngine.Object.Instantiate(ResourceManager.instance.LoadResource<GameObject>("Effect/Hero_Movemaker/Hero_Movemaker"));
			}
			else
			{
			}
		}

		/// <summary>
		/// Destroys the marker but leaves the reference in place. Unity's equality check treats a
		/// destroyed object as null afterwards, so CreateHeroIndicator will build a new one.
		/// </summary>
		protected void DestoryIndicator()
		{
			if(this.heroIndicator != null)
			{
				Destroy(this.heroIndicator);
			}
			else
			{
			}
		}

		/// <summary>
		/// Cancels any pending hide timer, hides the marker and moves it, waits one frame, shows it
		/// again, then schedules a hide after 1000 ms on the local game time timer.
		/// </summary>
		protected IEnumerator SetMoveIndicator(Vector3 pos)
		{
			if(this.heroIndicator != null)
			{
				TimerManager.instance.RemoveTimerItem("HeroMoveIndicator");
				this.heroIndicator.SetActive(false);
				this.heroIndicator.transform.position = pos;
				yield return null;
				this.heroIndicator.SetActive(true);
				TimerManager.instance.AddTimerItem(TimerManager.TimerType.LocalGameTime,"HeroMoveIndicator", OnHeroMoveIndicatorTimer, this, 1000L);
			}
		}


		/// <summary>
		/// Timer callback that hides the move marker once its display time runs out.
		/// </summary>
		void OnHeroMoveIndicatorTimer(object arg)
		{
			if(this.heroIndicator != null)
			{
				this.heroIndicator.SetActive(false);
			}
		}

		/// <summary>
		/// Tears down the player's hero GameObjects, destroying each hero's skills first while its
		/// component still exists. myPlayerData must be set.
		/// </summary>
		protected void DestroyMyHeroGo()
		{
			foreach (HeroObject heroObject in this.myPlayerData.heroData.heroObjects)
			{
				if (heroObject.compHeroObject != null) {
					heroObject.compHeroObject.DestroyAllSkill (true);
				}
				heroObject.DestroyHeroGo();
			}
		}
		
		/// <summary>
		/// Same teardown for the enemy's heroes; it is skipped when there is no enemy data.
		/// </summary>
		protected void DestroyEnemyHeroGo()
		{
			if(this.myPlayerData.enemyPlayerData != null)
			{
				foreach (HeroObject heroObject in this.myPlayerData.enemyPlayerData.heroData.heroObjects)
				{
					if (heroObject.compHeroObject != null) {
						heroObject.compHeroObject.DestroyAllSkill (true);
					}
					heroObject.DestroyHeroGo();
				}
			}
		}
		
		public abstract void OnDeathMyTroop(object destroyedObject);
		public abstract void OnDeathEnemyTroop(object destroyedObject);

		protected abstract void CreateVillagers();
		protected abstract void CreateBuilders();

		/// <summary>
		/// Default skill permission check; subclasses can override it to reject a position.
		/// </summary>
		protected virtual bool isUseSkill(Vector3 worldPos)
		{
			return true;
		}

#region Audio
		/// <summary>
		/// Loads audio for one side's heroes. The player's side uses the attack hero list plus
		/// active skill sounds. The enemy side uses only heroes whose temple id resolves to a hero
		/// temple in its map data, caches that temple on the hero, and adds defense skill sounds.
		/// </summary>
		protected virtual void CreateHeroAudio(bool isMine)
		{
			PlayerData playerData = isMine ? this.myPlayerData : this.myPlayerData.enemyPlayerData;
			if(isMine == true)
			{
				foreach(var heroObject in playerData.heroData.attackHeroList)
				{
					this.CreateHeroAudioController(heroObject);
					this.CreateActiveSkillAudioController(heroObject);
				}
			}
			else
			{
				foreach(var heroObject in playerData.heroData.heroObjects)
				{
					if(heroObject != null && string.IsNullOrEmpty(heroObject.currentBgHeroTempleId) == false)
					{
						heroObject.currentBgHeroTemple = playerData.bgData.GetBgObject(heroObject.currentBgHeroTempleId) as Player.Bg.BgHeroTemple;
						if(heroObject.currentBgHeroTemple != null)
						{
							this.CreateHeroAudioController(heroObject);
							this.CreateDefenseSkillAudioController(heroObject);
						}
					}
				}		
			}
		}

		/// <summary>
		/// Loads and instantiates the shared attack audio controller; a path that loads nothing
		/// leaves no controller.
		/// </summary>
		protected void CreateAudioController()
		{
			GameObject goAudioControll = ResourceManager.instance.LoadResource<GameObject>(this.audioResourcePath);
			if(goAudioControll == null)
			{
				return;
			}
			
			this._goAudioController = UnityEngine.Object.Instantiate(goAudioControll, new Vector3(0,0,0), Quaternion.Euler(0,0,0)) as GameObject;
		}
		
		/// <summary>
		/// Stops every playing sound before destroying the shared controller.
		/// </summary>
		protected void DestroyAudioController()
		{
			AudioController.StopAll();
			UnityEngine.Object.Destroy(this._goAudioController);
			this._goAudioController = null;
		}
		
		/// <summary>
		/// Instantiates a hero type's audio prefab once. For example, a type named X loads
		/// "Audio/HeroAudioController/AudioController_X_Prefab". A type already in the map, or a
		/// prefab that fails to load, is left alone.
		/// </summary>
		protected void CreateHeroAudioController(BaseHeroObject heroObject)
		{
			if (this._dicHeroAudioController.Keys.Contains(heroObject.heroProductTable.heroType) == true)
			{
				return;
			}
			
			GameObject goHeroAudioController = ResourceManager.instance.LoadResource<GameObject>(BattleController._heroAudioControllerPath + heroObject.heroProductTable.heroType + "_Prefab");
			if(goHeroAudioController == null)
			{
				return;
			}
			
			GameObject go = UnityEngine.Object.Instantiate(goHeroAudioController, new Vector3(0,0,0), Quaternion.Euler(0,0,0)) as GameObject;
			if(go == null)
			{
				return;
			}
			
			this._dicHeroAudioController.Add(heroObject.heroProductTable.heroType, go);
		}
		
		/// <summary>
		/// Destroys every hero audio instance and empties the map so the next battle loads fresh
		/// ones.
		/// </summary>
		protected void DestroyHeroAudioController()
		{
			foreach(GameObject go in this._dicHeroAudioController.Values)
			{
				UnityEngine.Object.Destroy(go);
			}
			this._dicHeroAudioController.Clear();
		}
		
		/// <summary>
		/// Batch loader for troop audio. Each element is cast to TroopType by the foreach, so the
		/// sequence must contain only troop types. Donation entries and already loaded types are
		/// skipped.
		/// </summary>
		public void CreateTroopAudioController(IEnumerable troopTypes)
		{
			foreach(TroopType troopType in troopTypes)
			{
				if(troopType == TroopType.DONATION)
				{
					continue;
				}
				if(this._dicTroopAudioController.ContainsKey(troopType) == true)
				{
					continue;
				}
				GameObject goTroopAudioController = ResourceManager.instance.LoadResource<GameObject>(BattleController._troopAudioControllerPath + troopType + "_Prefab");
				if(goTroopAudioController == null)
				{
					return;
				}
				
				GameObject go = UnityEngine.Object.Instantiate(goTroopAudioController, new Vector3(0,0,0), Quaternion.Euler(0,0,0)) as GameObject;
				if(go == null)
				{
					return;
				}
				
				this._dicTroopAudioController.Add(troopType, go);
			}
		}
		
		/// <summary>
		/// Single-type loader. Unlike the batch version it does not skip the donation type.
		/// </summary>
		public void CreateTroopAudioController(TroopType troopType)
		{
			if(this._dicTroopAudioController.ContainsKey(troopType) == true)
			{
				return;
			}
			GameObject goTroopAudioController = ResourceManager.instance.LoadResource<GameObject>(BattleController._troopAudioControllerPath + troopType + "_Prefab");
			if(goTroopAudioController == null)
			{
				return;
			}

			GameObject go = UnityEngine.Object.Instantiate(goTroopAudioController, new Vector3(0,0,0), Quaternion.Euler(0,0,0)) as GameObject;
			if(go == null)
			{
				return;
			}
			
			this._dicTroopAudioController.Add(troopType, go);
		}

		/// <summary>
		/// Destroys every troop audio instance and empties the map.
		/// </summary>
		protected void DestroyTroopAudioController()
		{
			foreach(GameObject go in this._dicTroopAudioController.Values)
			{
				UnityEngine.Object.Destroy(go);
			}
			this._dicTroopAudioController.Clear();
		}
		/// <summary>
		/// Loads audio for a hero's active skill. Active and defense skills share one map keyed by
		/// skill type, so a type loaded for either use is not loaded again.
		/// </summary>
		protected void CreateActiveSkillAudioController(HeroObject heroObject)
		{
			if (this._dicSkillAudioController.Keys.Contains(heroObject.currentHeroActiveSkillTable.skillType) == true)
			{
				return;
			}
			
			GameObject goSkillAudioController = ResourceManager.instance.LoadResource<GameObject>(BattleController._skillAudioControllerPath + heroObject.currentHeroActiveSkillTable.skillType + "_Prefab");
			if(goSkillAudioController == null)
			{
				return;
			}
			
			GameObject go = UnityEngine.Object.Instantiate(goSkillAudioController, new Vector3(0,0,0), Quaternion.Euler(0,0,0)) as GameObject;
			if(go == null)
			{
				return;
			}
			
			this._dicSkillAudioController.Add(heroObject.currentHeroActiveSkillTable.skillType, go);
		}

		/// <summary>
		/// Loads audio for a hero's defense skill; heroes without a defense skill table are
		/// skipped.
		/// </summary>
		protected void CreateDefenseSkillAudioController(HeroObject heroObject)
		{
			if(heroObject.currentHeroDefenseSkillTable == null)
			{
				return;
			}

			if (this._dicSkillAudioController.Keys.Contains(heroObject.currentHeroDefenseSkillTable.skillType) == true)
			{
				return;
			}
			
			GameObject goSkillAudioController = ResourceManager.instance.LoadResource<GameObject>(BattleController._skillAudioControllerPath + heroObject.currentHeroDefenseSkillTable.skillType + "_Prefab");
			if(goSkillAudioController == null)
			{
				return;
			}
			
			GameObject go = UnityEngine.Object.Instantiate(goSkillAudioController, new Vector3(0,0,0), Quaternion.Euler(0,0,0)) as GameObject;
			if(go == null)
			{
				return;
			}
			
			this._dicSkillAudioController.Add(heroObject.currentHeroDefenseSkillTable.skillType, go);
		}

		/// <summary>
		/// Destroys every skill audio instance and empties the shared skill map.
		/// </summary>
		protected void DestroySkillAudioController()
		{
			foreach(GameObject go in this._dicSkillAudioController.Values)
			{
				UnityEngine.Object.Destroy(go);
			}
			this._dicSkillAudioController.Clear();
		}


#endregion

#region Ground
		
		/// <summary>
		/// Places the scenery at the map centre (MAP_WIDTH/2, 0, −MAP_HEIGHT/2), offset by −35
		/// times the quarter camera vector. Each moving-plane effect then gets the camera's ortho
		/// size limits and camera reference, and rescales to the current zoom.
		/// </summary>
		protected void CreateScenery(string resourcePath)
		{
			this._goScenery = UnityEngine.Object.Instantiate(ResourceManager.instance.LoadResource<GameObject>(resourcePath), new Vector3(BgData.MAP_WIDTH*0.5f, 0, -BgData.MAP_HEIGHT*0.5f) - QuarterMapSubController.QUATER_CAMERA_POS*35.0f, Quaternion.Euler (0,0,0)) as GameObject;

			Effect_MovingPlaneForOrthoCamera[] effects = this._goScenery.GetComponentsInChildren<Effect_MovingPlaneForOrthoCamera>();
			foreach(Effect_MovingPlaneForOrthoCamera effect in effects )
			{
				effect.minOrthographicSize = Main.instance.quarterMapSubController.orthographicSizeMin;
				effect.maxOrthographicSize = Main.instance.quarterMapSubController.orthographicSizeMax;
				effect.lookAtCamera = Main.instance.quarterMapSubController.quarterMapCamera;
				effect.UpdateScale();
			}
		}
		/// <summary>
		/// Destroys the scenery if it exists and clears the reference.
		/// </summary>
		protected void DestroyScenery()
		{
			if(this._goScenery != null)
			{
				GameObject tempGo = this._goScenery; 
				UnityEngine.Object.Destroy(tempGo);
				this._goScenery = null;
			}
		}
		/// <summary>
		/// Builds the cloud cover once, and only when a path is configured. It sits at the map
		/// centre offset by +4.4 times the quarter camera vector, on the other side from the
		/// scenery, and its effects are tied to the camera the same way.
		/// </summary>
		protected void CreateBgIslandCoverCloud()
		{
			if(this._bgIslandCoverCloudGo == null && string.IsNullOrEmpty(this.bgIslandCoverCloudResourcePath) == false)
			{
				this._bgIslandCoverCloudGo = UnityEngine.Object.Instantiate(ResourceManager.instance.LoadResource<GameObject>(this.bgIslandCoverCloudResourcePath), new Vector3(BgData.MAP_WIDTH*0.5f, 0, -BgData.MAP_HEIGHT*0.5f) + QuarterMapSubController.QUATER_CAMERA_POS * 4.4f, Quaternion.Euler (0,0,0)) as GameObject;

				Effect_MovingPlaneForOrthoCamera[] effects = this._bgIslandCoverCloudGo.GetComponentsInChildren<Effect_MovingPlaneForOrthoCamera>();
				foreach(Effect_MovingPlaneForOrthoCamera effect in effects )
				{
					effect.minOrthographicSize = Main.instance.quarterMapSubController.orthographicSizeMin;
					effect.maxOrthographicSize = Main.instance.quarterMapSubController.orthographicSizeMax;
					effect.lookAtCamera = Main.instance.quarterMapSubController.quarterMapCamera;
					effect.UpdateScale();
				}
			}
		}
		/// <summary>
		/// Destroys the cloud cover if it exists and clears the reference.
		/// </summary>
		protected void DestroyBgIslandCoverCloud()
		{
			if(this._bgIslandCoverCloudGo != null)
			{
				GameObject tempGo = this._bgIslandCoverCloudGo; 
				UnityEngine.Object.Destroy(tempGo);
				this._bgIslandCoverCloudGo = null;
			}
		}
		
		/// <summary>
		/// Instantiates the effect host prefab and keeps only its JEffect component; the instance
		/// is destroyed later through that component's GameObject.
		/// </summary>
		protected void CreateJEffect()
		{
			GameObject prefabJni = ResourceManager.instance.LoadResource<GameObject>(this.jEffectResourcePath);
			if (!prefabJni)
			{
				return;
			}
			
			GameObject goJniEffect = GameObject.Instantiate(prefabJni) as GameObject;
			// Attack
			this._compJEffectAttack = goJniEffect.GetComponent<JEffect>();
		}

		/// <summary>
		/// Toggles update culling on every effect in the host; it does nothing before CreateJEffect
		/// has run.
		/// </summary>
		protected void EnableJEffectUpdateCull(bool bIsEnable)
		{
			if (this._compJEffectAttack == null)
			{
				return;
			}
			this._compJEffectAttack.EnableAllEffectUpdateCull(bIsEnable);
		}
		
		/// <summary>
		/// Destroys the effect host through its component and clears the reference.
		/// </summary>
		protected void DestroyJEffect()
		{
			if (this._compJEffectAttack != null)
			{
				UnityEngine.Object.Destroy(this._compJEffectAttack.gameObject);
				this._compJEffectAttack = null;
			}
		}
		
		/// <summary>
		/// After a wall falls, asks the four neighbouring tiles (below, right, above, left) to
		/// re-arrange their wall pieces. Attacking troops and heroes alive within 10 units of the
		/// wall that still hold a target are then sent LOST_TARGET so they pick a new one.
		/// </summary>
		protected void ArrangeDestroyedWall(BgWall bgWall)
		{
			this.ArrangeWall(bgWall.tileCoord.x    , bgWall.tileCoord.y - 1);
			this.ArrangeWall(bgWall.tileCoord.x + 1, bgWall.tileCoord.y);
			this.ArrangeWall(bgWall.tileCoord.x    , bgWall.tileCoord.y + 1);
			this.ArrangeWall(bgWall.tileCoord.x - 1, bgWall.tileCoord.y);
			
			// 새로이 배열된 벽 확인하는 타겟 없음으로 전이
			var attacker = this.GetAttacker();
			if(attacker == null)
			{
				return;
			}

			foreach(var troopObject in attacker.troopData.deployedTroopObjects)
			{
				if(troopObject.isAlive == true)
				{
					if(Vector3.Distance(bgWall.position, troopObject.transformTroop.position) < 10.0f && troopObject.compTroopObject.originalTarget != null)
					{
						troopObject.compTroopObject.fsm.PerformTransition(Player.Troop.FSM.TroopTransitionType.LOST_TARGET, false);
					}
				}
			}

			foreach(var heroObject in attacker.heroData.deployedHeroObjects)
			{
				if(heroObject.isAlive == true)
				{
					if(Vector3.Distance(bgWall.position, heroObject.transformHero.position) < 10.0f && heroObject.compHeroObject.originalTarget != null)
					{
						heroObject.compHeroObject.fsm.PerformTransition(Player.Hero.FSM.HeroTransitionType.LOST_TARGET, false);
					}
				}
			}
		}
		
		/// <summary>
		/// Re-arranges one tile's wall piece if that tile holds a living wall with a component.
		/// Tiles with nothing on them are skipped. It needs GetDefender to return data.
		/// </summary>
		private void ArrangeWall(int x, int y)
		{
			var defender = this.GetDefender();
			var bg = defender.bgData.GetTile(x, y);
			if(bg != null)
			{
				if(bg.bgType == BgType.WALL)
				{
					var bgWall = bg as BgWall;
					if(bgWall.isAlive == true && bgWall.compBgWall != null)
					{
						bgWall.compBgWall.Arrange();
					}
				}
			}
		}
		#region Bullet
		
		/// <summary>
		/// Creates one shot pool of 20 per shootable defender building, named by the building's
		/// shot name.
		/// </summary>
		protected void CreateBgShot()
		{
			var defender = this.GetDefender();
			if(defender == null)
			{
				return;
			}
			
			var shootableBgObjects = defender.bgData.GetShootableBgObjects();
			foreach(var bgObject in shootableBgObjects)
			{
				JPool.instance.CreatePool(ResourceManager.instance.LoadResource<GameObject>(bgObject.bgProductTable.shotPrefabFullPath), bgObject.bgProductTable.shotName, 20, true, false);
			}
		}
		
		/// <summary>
		/// Deletes the defender buildings' shot pools by the same names that CreateBgShot used.
		/// </summary>
		protected void DestroyBgShot()
		{
			if(this.GetDefender() != null)
			{
				var shootableBgObjects = this.GetDefender().bgData.GetShootableBgObjects();
				foreach(var bgObject in shootableBgObjects)
				{
					JPool.instance.DeletePool(bgObject.bgProductTable.shotName);
				}
			}
		}
		
		/// <summary>
		/// Counts every troop that may fire in this battle, grouped by troop table. The player's
		/// own groups, plus enemy donation and garrison troops, are counted only when deployment is
		/// allowed; enemy base troops are always counted. For example, three troops sharing one
		/// table and one troop on another table give {first: 3, second: 1}. Troops with no table
		/// are skipped.
		/// </summary>
		protected virtual Dictionary<Player.Troop.TroopProductTable, int> GetTroopProductTableCounts()
		{
			List<TroopObject> troopObjects = new List<TroopObject>();
			
			//자기의 공격 부대 총합
			if (this.IsDeployAllowed() == true)
			{
				//내 슬롯에 뽑혀있고 위치에 배치된 부대
				foreach(var troopObject in this.myPlayerData.troopData.troopObjects)
				{
					troopObjects.Add(troopObject);
				}
				
				//내 슬롯에 뽑혀있고 트로이 목마에 들어가서 배치된 부대
				foreach(var troopObject in this.myPlayerData.troopData.troopObjectsInTrojanHorse)
				{
					troopObjects.Add(troopObject);
				}
				
				//사전 배치 부대
				foreach(var troopObject in this.presetTroopObjects)
				{
					troopObjects.Add(troopObject);
				}
				
				//사전 배치 트로이목마에 들어있던 부대
				foreach(var troopObject in this.presetTroopObjectsInTrojanHorse)
				{
					troopObjects.Add(troopObject);
				}
				
				//내 리벤지 부대
				foreach(var troopObject in this.myPlayerData.troopData.troopObjectsListInDonation)
				{
					troopObjects.Add(troopObject);
				}

				if(this.myPlayerData.enemyPlayerData != null)
				{
					foreach(var troopObject in this.myPlayerData.enemyPlayerData.troopData.troopObjectsListInDonation)
					{
						troopObjects.Add(troopObject);
					}
					foreach(var troopObject in this.myPlayerData.enemyPlayerData.troopData.troopObjectsListInGarrison)
					{
						troopObjects.Add(troopObject);
					}
				}
			}
			
			if (this.myPlayerData.enemyPlayerData != null)
			{
				// 적 부대
				foreach (var troopObject in this.myPlayerData.enemyPlayerData.troopData.troopObjects)
				{
					troopObjects.Add(troopObject);
				}
			}
			
			Dictionary<TroopProductTable, int> troopProductTableCounts = new Dictionary<TroopProductTable, int>();
			foreach(var troopObject in troopObjects)
			{
                if (troopObject.troopProductTable == null)
                    continue;

                if(troopProductTableCounts.ContainsKey(troopObject.troopProductTable) == false)
                {
                    troopProductTableCounts.Add(troopObject.troopProductTable, 0);
                }
                ++troopProductTableCounts[troopObject.troopProductTable];
            }
			
			return troopProductTableCounts;
		}
		
		/// <summary>
		/// Builds one shot pool per troop table, sized to how many troops share that table (a count
		/// of 3 gives a pool of 3). Tables without a shot prefab are skipped, and the counts are
		/// stored for DestroyTroopShot.
		/// </summary>
		protected virtual void CreateTroopShot()
		{
			this._troopProductTableCounts = this.GetTroopProductTableCounts();
			foreach(KeyValuePair<Player.Troop.TroopProductTable, int> pair in this._troopProductTableCounts)
			{
				if(string.IsNullOrEmpty(pair.Key.shotPrefabFullPath) == true)
				{
					continue;
				}
				JPool.instance.CreatePool(ResourceManager.instance.LoadResource<GameObject>(pair.Key.shotPrefabFullPath), pair.Key.shotName, pair.Value, true, true);
			}
		}
		
		/// <summary>
		/// Deletes the pools recorded by CreateTroopShot and empties the record. Nothing is deleted
		/// when no player data is set or when the pool singleton is already gone.
		/// </summary>
		protected virtual void DestroyTroopShot()
		{
			if(this.myPlayerData != null)
			{
				foreach(var pair in this._troopProductTableCounts)
				{
					if(string.IsNullOrEmpty(pair.Key.shotPrefabFullPath) == true)
					{
						continue;
					}
					
					if(JPool.instance != null)
					{
						JPool.instance.DeletePool(pair.Key.shotName);
					}
				}
				
				this._troopProductTableCounts.Clear();
			}
		}
		
		/// <summary>
		/// Builds a one-object shot pool for each attack hero with a shot prefab, and for each
		/// enemy hero that has both a shot prefab and a temple id. It needs enemy player data.
		/// </summary>
		protected virtual void CreateHeroShot()
		{
			foreach(var heroObject in this.myPlayerData.heroData.attackHeroList)
			{
				if(string.IsNullOrEmpty(heroObject.heroProductTable.shotPrefabFullPath) == true)
				{
					continue;
				}
				JPool.instance.CreatePool(ResourceManager.instance.LoadResource<GameObject>(heroObject.heroProductTable.shotPrefabFullPath), heroObject.heroProductTable.shotName, 1, true, false);
			}
			
			foreach (var heroObject in this.myPlayerData.enemyPlayerData.heroData.heroObjects)
			{
				if(string.IsNullOrEmpty(heroObject.heroProductTable.shotPrefabFullPath) == true || string.IsNullOrEmpty(heroObject.currentBgHeroTempleId) == true)
				{
					continue;
				}
				JPool.instance.CreatePool(ResourceManager.instance.LoadResource<GameObject>(heroObject.heroProductTable.shotPrefabFullPath), heroObject.heroProductTable.shotName, 1, true, false);
			}
		}
		
		/// <summary>
		/// Deletes hero shot pools by shot name. For the player's heroes it skips null heroes,
		/// heroes without a shot prefab or temple id, and heroes with a non-zero sleep start time.
		/// For enemy heroes it skips those without a shot prefab or temple id.
		/// </summary>
		protected virtual void DestroyHeroShot()
		{
			if(this.myPlayerData != null)
			{
				foreach(var heroObject in this.myPlayerData.heroData.heroObjects)
				{
					if(heroObject == null || string.IsNullOrEmpty(heroObject.heroProductTable.shotPrefabFullPath) == true || string.IsNullOrEmpty(heroObject.currentBgHeroTempleId) == true ||
							heroObject.sleepStartTime != 0)
					{
						continue;
					}

					if(JPool.instance != null)
					{
						JPool.instance.DeletePool(heroObject.heroProductTable.shotName);
					}
				}

				if(this.myPlayerData.enemyPlayerData != null)
				{
					foreach (var heroObject in this.myPlayerData.enemyPlayerData.heroData.heroObjects)
					{
						if(heroObject == null || string.IsNullOrEmpty(heroObject.heroProductTable.shotPrefabFullPath) == true || string.IsNullOrEmpty(heroObject.currentBgHeroTempleId) == true)
						{
							continue;
						}
						
						if(JPool.instance != null)
						{
							JPool.instance.DeletePool(heroObject.heroProductTable.shotName);
						}
					}
				}
			}
		}
		#endregion
		
		/// <summary>
		/// Tears the battle down. A refresh keeps the camera, scenery, clouds and shared audio
		/// controller. In attack mode, a refresh deactivates building GameObjects and clears tiles
		/// instead of destroying them. After the GameObjects and pools are gone, the audio maps,
		/// guild material and tracking map are emptied and all windows, progress bars and the HUD
		/// are closed.
		/// </summary>
		public virtual void DestroyAll(bool refreshMode = false)
		{	
			if(refreshMode == false)
			{
				Main.instance.quarterMapSubController.Deactivate();
				this.DestroyScenery();
				this.DestroyBgIslandCoverCloud();
				this.DestroyAudioController();
			}
			
			if(Main.instance.gameMode != Main.GameModeType.ATTACK || refreshMode == false)
			{
				this.DestroyAllBgObjectGo();
			}
			else if(Main.instance.gameMode == Main.GameModeType.ATTACK && refreshMode == true)
			{
				this.DeactivateAllBgObjectGo();
			}
			Main.instance.quarterMapSubController.pathFinder.ClearPath();
			
			this.DestroyMyHeroGo();
			this.DestroyTroopObjectGo();
			this.DestroyJEffect();

			this.DestroyHeroShot();
			this.DestroyTroopShot();
			this.DestroyBgShot();
			
			NguiController.instance.RemoveGarrisonEffect();
			this.DestroyTemporaryTrojanHorseTroop();
			
			this.DestroyTroopAudioController();
			this.DestroySkillAudioController();
			this.DestroyHeroAudioController();
			
			this.DestoryGuildMarkMaterial();
			
			this.trackMap.Clear();
			
			WindowManager.instance.PopAllWindow();
			NguiController.instance.RemoveProgressBarAll();
			NguiController.instance.ActivateHud(NguiController.HudType.None);
		}
		
		/// <summary>
		/// Switches every side's units and defenses to idle, or out of idle, at battle end.
		/// Deployment-allowed checks decide whether the player's troops are included.
		/// </summary>
		protected virtual void ChangeAniStateBattleEnd(bool isIdle = true)
		{
			// 내 부대는 공격 모드일 때만 유효
			if(this.IsDeployAllowed() == true)
			{
				this.myPlayerData.troopData.ChangeIdleAllTroop(isIdle);
			}
			
			// 영웅요정은 항상 유효
			bool isIgnoreNotDeployedRootHero = this.myPlayerData.heroData.deployedHeroObjectCount > 0;
			this.myPlayerData.heroData.ChangAniStateIdleAllHero(isIgnoreNotDeployedRootHero, isIdle);
			
			// 방어 건물과 적 부대는 항상 유효
            this.GetDefender().bgData.ChangeIdleAllAttackableBg(isIdle);
			this.GetDefender().troopData.ChangeIdleAllTroop(isIdle);

            // 적 영웅신전은 항상 무시
            this.GetDefender().heroData.ChangAniStateIdleAllHero(false, isIdle);

			this.CheckDefense();
		}
		
		protected void CheckDefense()
		{
		}
		/// <summary>
		/// Deletes any trojan horse still waiting in the player's slots, for example the one
		/// SetupTrojanHorse created for the slot display.
		/// </summary>
		protected void DestroyTemporaryTrojanHorseTroop()
		{
			if (this.myPlayerData.troopData.GetDeployableTroopObjectCount(TroopType.TROJANHORSE) > 0)
			{
				this.myPlayerData.troopData.DeleteTroopByType(TroopType.TROJANHORSE);
			}
		}
		/// <summary>
		/// Ensures a trojan horse slot exists when the player has horse housing space, unless the
		/// mission is preset-exclusive. If no horse is deployable, one is created at the current
		/// level. The new horse's id is returned only when it was created without a forced id; in
		/// every other case the result is empty.
		/// </summary>
		protected string SetupTrojanHorse(string forceTrojanHorseId)
		{
			string troopObjectId = string.Empty;
			
			if(this.currentMissionTable != null && this.currentMissionTable.isPresetExclusive == true)
			{
				return troopObjectId;
			}
			
			if(this.myPlayerData.troopData.trojanHorseHousingSpace > 0)
			{
				//트로이 목마가 없는 공격일 경우 1단레벨의 troopObject만들어서 배치에 표시!
				if(this.myPlayerData.troopData.GetDeployableTroopObjectCount(TroopType.TROJANHORSE) <= 0)
				{
					TroopProductTable troopProductTable = this.myPlayerData.troopData.GetCurrentLevelTroopProductTable(TroopType.TROJANHORSE);
					if(troopProductTable != null)
					{	
						if(string.IsNullOrEmpty(forceTrojanHorseId) == true)
						{
							TroopObject troopObject = this.myPlayerData.troopData.CreateNewTroopObject(troopProductTable, true, false, Vector3.zero, false, true);
							troopObjectId = troopObject.id;
						}
						else
						{
							this.myPlayerData.troopData.CreateNewTroopObject(forceTrojanHorseId, troopProductTable, true, false, Vector3.zero, false, true);
						}
					}
				}
				
				// The slot count for the horse is raised to 1 if it is missing or 0, and left
				// alone if it is already higher.
				int count = 0;
				if(this.troopCounts.TryGetValue(TroopType.TROJANHORSE, out count) == false)
				{
					this.troopCounts.Add(TroopType.TROJANHORSE, 1);
				}
				else
				{
					if(count == 0)
					{
						this.troopCounts[TroopType.TROJANHORSE] = 1;
					}
				}
			}
			
			return troopObjectId;
		}
		
		/// <summary>
		/// Gives the donation type a slot count of 1 when the player holds any donation troops,
		/// whatever their number, because the whole group deploys in one action.
		/// </summary>
		protected void SetupDonationTroops()
		{
			if(this.myPlayerData.troopData.totalTroopObjectCountInDonation > 0)
			{
				int count = 0;
				if(this.troopCounts.TryGetValue(TroopType.DONATION, out count) == false)
				{
					this.troopCounts.Add(TroopType.DONATION, 1);
				}
				else
				{
					if(count == 0)
					{
						this.troopCounts[TroopType.DONATION] = 1;
					}
				}
			}
		}
		
		/// <summary>
		/// Destroys all defender building GameObjects when defender data exists; subclasses may
		/// override this.
		/// </summary>
		protected virtual void DestroyAllBgObjectGo()
		{
			if(this.GetDefender() != null)
			{
				this.GetDefender().bgData.DestroyAllBgObjectGo();
			}
		}
		/// <summary>
		/// Deactivates defender building GameObjects and clears the tile grid without destroying
		/// the GameObjects.
		/// </summary>
		protected void DeactivateAllBgObjectGo()
		{
			if(this.GetDefender() != null)
			{
				this.GetDefender().bgData.DeactivateAllBgObjectGo();
				this.GetDefender().bgData.ClearTile();
			}
		}

		/// <summary>
		/// Loads a guild mark material and sets its main texture to the guild logo found in
		/// SocialTable under the player's guild symbol. The attacker is checked first, then the
		/// enemy. A symbol with no logo entry leaves the field unchanged.
		/// </summary>
		protected void CreateGuildMarkMaterial()
		{
			if (this.myPlayerData != null) {
				if (string.IsNullOrEmpty(this.attackerGuildMarkMatrial) == false){
					if(string.IsNullOrEmpty(this.myPlayerData.basicData.guildSymbol) == false) {
						GuildLogoTable guildLogoTable = null;
						SocialTable.instance.guildLogoTables.TryGetValue (this.myPlayerData.basicData.guildSymbol, out guildLogoTable );
						if (guildLogoTable != null) {
							this._guildMarkMaterial = ResourceManager.instance.LoadResource<Material>(this.attackerGuildMarkMatrial);
							this._guildMarkMaterial.mainTexture = guildLogoTable.logoTexture;
						}
						else {
						}
					}
				}
				
				if (string.IsNullOrEmpty(this.defenderGuildMarkMatrial) == false && this.myPlayerData.enemyPlayerData != null) {
					if(string.IsNullOrEmpty(this.myPlayerData.enemyPlayerData.basicData.guildSymbol) == false) {
						GuildLogoTable guildLogoTable = null;
						SocialTable.instance.guildLogoTables.TryGetValue (this.myPlayerData.enemyPlayerData.basicData.guildSymbol, out guildLogoTable );
						if (guildLogoTable != null) {
							this._guildMarkMaterial = ResourceManager.instance.LoadResource<Material>(this.defenderGuildMarkMatrial);
							this._guildMarkMaterial.mainTexture = guildLogoTable.logoTexture;
						}
						else {
						}
					}
				}
				else {
				}
			}
			else {
			}
		}
		
		/// <summary>
		/// Unsets the material's texture before dropping the reference.
		/// </summary>
		protected void DestoryGuildMarkMaterial()
		{
			if(this._guildMarkMaterial != null) {
				this._guildMarkMaterial.mainTexture = null;
				this._guildMarkMaterial = null;
			}
		}
#endregion

#region Util
		/// <summary>
		/// Setup arguments for Activate. Player data arrives as raw dictionaries, and
		/// revengeBattleLogId stays at the sentinel −1 unless a caller sets it.
		/// </summary>
		public class BattleParam
		{
			private int _revengeBattleLogId = BattleController.DEFAULT_BATTLE_LOG_ID;

			public Dictionary<string, object> playerData{get; set;}
			public Dictionary<string, object> enemyPlayerData{get; set;}
			public MissionCommonTable missionTable{get; set;}
			public string hadesMissionId{get; set;}
			public int revengeBattleLogId
			{
				get{return this._revengeBattleLogId;}
				set{this._revengeBattleLogId = value;}
			}
		}
	
	
		/// <summary>
		/// Stores Time.time in whole milliseconds; for example, 3.2504 s gives 3250. Time.time
		/// follows Unity's time scale.
		/// </summary>
		public void SetBattleStartTime()
		{
			this._battleStartTimestamp = (long)(Time.time * 1000f);
		}
		public void SetBattleEndTime()
		{
			this._battleEndTimestamp = (long)(Time.time * 1000f);
		}
		
		/// <summary>
		/// Releases the garrison troops of one building. Attack, guild attack and training
		/// controllers take them from the enemy's troop data; other controllers take them from the
		/// player's own data. Each troop is scattered by up to half the configured random spread on
		/// x and z (a spread of 4 gives offsets between −2 and 2), then moved to a walkable spot.
		/// </summary>
		public void DeployTroopsInGarrison(BgObject garrisonBgObject)
		{
			TroopData troopData = null;
			if (this is AttackController || this is GuildAttackController || this is TrainingController) {
				troopData = this.myPlayerData.enemyPlayerData.troopData;
			}
			else {
				troopData = this.myPlayerData.troopData;
			}
			
			var deployedTroopObjects = troopData.DeployTroopObjectInGarrison(garrisonBgObject);
			if(deployedTroopObjects != null)
			{
				var garrisonBuildingPos = garrisonBgObject.position;
				
				for(int i=0; i<deployedTroopObjects.Count; ++i)
				{
					float deployRandomPosition = ConfigDataTable.instance.deployRandomPosition * 0.5f;
					Vector3 deployPos = garrisonBuildingPos;
					deployPos.x += UnityEngine.Random.Range(-deployRandomPosition, deployRandomPosition);
					deployPos.z += UnityEngine.Random.Range(-deployRandomPosition, deployRandomPosition);
					deployPos = Main.instance.quarterMapSubController.GetWalkablePos(deployPos, false);
					
					this.CreateTroopGoWithEffect(deployedTroopObjects[i], deployPos);
				}
			}
		}
#endregion
		
#region Create/Destroy Troop
        /// <summary>
        /// Size of the deploy area, centred on the map. Init resets it to the full map, and
        /// ProcessSkill and Deploy derive their bounds from it.
        /// </summary>
        public int deployAreaWidth {get; protected set;}
        public int deployAreaHeight {get; protected set;}

        /// <summary>
        /// Selects whether counting and deploying use the preset lists or the player's troop slots.
        /// </summary>
        public bool isPresetTroop { get; set; }
        public bool isDeployedDonationTroops {get; protected set;}

		/// <summary>
		/// Remaining units of a type. For presets this is the list length, with a missing type
		/// giving 0; otherwise the player's troop data is asked.
		/// </summary>
		protected virtual int GetDeployableTroopObjectCount(TroopType troopType, bool isPresetTroop)
		{
			int count = 0;
			if(isPresetTroop == true)
			{
				List<TroopObject> troopObjects;
				if (this._presetTroopObjects.TryGetValue(troopType, out troopObjects) == true)
				{
					count = troopObjects.Count;
				}
			}
			else
			{
				count = this.myPlayerData.troopData.GetDeployableTroopObjectCount(troopType);
			}
			
			return count;
		}
		/// <summary>
		/// Hook for choosing the troop type to deploy; empty by default.
		/// </summary>
		public virtual void SetDeployTroopType(TroopType troopType)
		{
		}
		/// <summary>
		/// Deploys without touch input: it chooses the type first, then goes through the same
		/// Deploy path as a tap.
		/// </summary>
		public void AutoDeploy(TroopType troopType, Vector3 worldPos)
		{
			SetDeployTroopType(troopType);
			this.Deploy(worldPos);
		}

        /// <summary>
        /// Deploys the current product at a touch point. It returns false on a refused or failed
        /// deploy and true otherwise, including when there were no troops left to place. After the
        /// battle has ended it refuses immediately.
        /// </summary>
        protected virtual bool Deploy(Vector3 worldPos)
		{
			if (this._endBattleInvoked == true)
				return false;
			
			bool result = true;
			
			//경계선 값 및 배치 영역 값을 구하여 "모서리"에서 벗어날 경우 경계선안값(모서리값)으로 바꾸기
			float deployRandomPosition = ConfigDataTable.instance.deployRandomPosition;
			float worldLeft = (BgData.MAP_WIDTH - this.deployAreaWidth) * 0.5f;
			float worldRight = worldLeft + this.deployAreaWidth;
			float worldBottom = -BgData.MAP_HEIGHT + (BgData.MAP_HEIGHT - this.deployAreaHeight) * 0.5f;
			float worldTop = worldBottom + this.deployAreaHeight;

			// Clamps the point into the deploy area before converting it to a tile. For example,
			// with left = 10 and right = 90, a touch at x = 5 becomes 10.
			Vector3 deployPos = new Vector3(Mathf.Clamp(worldPos.x, worldLeft, worldRight), 0f, Mathf.Clamp(worldPos.z, worldBottom, worldTop));
			
			IntVector2 deployTilePos = this.GetDefender().bgData.ConvertPosToTilePos(deployPos);
			
				
			worldPos.x += UnityEngine.Random.Range(-deployRandomPosition, deployRandomPosition);
			worldPos.z += UnityEngine.Random.Range(-deployRandomPosition, deployRandomPosition);
			
			//트로이 목마가 아니면 배치 타일인지 확인
			if(!this.IsDeployAllowedAtTile(deployTilePos) && this.GetDeployTroopType() != TroopType.TROJANHORSE)
			{
				deployPos = this.GetDeployablePosFromPos(this.GetDeployTroopType(), deployPos);
				
				if(!this.IsDeployAllowedAtPos(deployPos))
				{	
					if (this.GetDefender() != null)
					{
						this.GetDefender().bgData.UpdateCanDeployArea(false);
					}
					
					if (this._wasWarningMessageShown == false)
					{
						if (Settings.instance.sound == true)
						{
							AudioController.Play("Warning");
						}
						NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_CantDeploy), 5f);
						
						this._wasWarningMessageShown = true;
					}
					
					return false;
				}
			}
			
			//제품 타입별 배치 
			if(this.GetDeployProductType() == ProductType.TROOP)
			{
				//트로이 목마
				if(this.GetDeployTroopType() == TroopType.TROJANHORSE)
				{
					if(this.GetDeployableTroopObjectCount(this.GetDeployTroopType(), this.isPresetTroop) <= 0)
                    {
                        return false;
                    }
					
					TroopObject troopObject = this.DeployTroopObject(this.GetDeployTroopType(), this.isPresetTroop);
					bool success = this.CreateTroopGoWithEffect(troopObject, deployPos);
					
					if(success == false)
					{
						return false;
					}
					
					if(this.isPresetTroop == false)
					{
						var trojanHorse = this.myPlayerData.bgData.cachedTrojanHorse;
						if(trojanHorse != null)
						{
							((Player.Bg.Interface.IBgRebuildable)trojanHorse).isRebuilt = false;
						}
					}
					
					base.StartCoroutine(this.DeployTrojanHorse(deployPos));
					
					// The fever notice appears only for the first unit deployed while fever mode
					// is active.
					if(this.myPlayerData.troopData.isFirstDeployTroopObject() == true)
					{
						if(this.IsFeverMode() == true)
						{
							NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_AttackFeverMode), 5f);
						}
					}
				}
				else if(this.GetDeployTroopType() == TroopType.DONATION)
				{
					if(this.GetDeployableTroopObjectCount(this.GetDeployTroopType(), this.isPresetTroop) <= 0)
					{
						return false;
					}
					
					this.DeployTroopObject(this.GetDeployTroopType(), this.isPresetTroop);
					
					base.StartCoroutine(this.DeployDonation(deployPos));
				}
				//그 외 부대
				else
				{
					//배치할 부대가 있다면 
					if(this.GetDeployableTroopObjectCount(this.GetDeployTroopType(), this.isPresetTroop) > 0)
					{
						TroopObject troopObject = this.DeployTroopObject(this.GetDeployTroopType(), this.isPresetTroop);
						if(troopObject == null)
						{
							return false;
						}
						bool success = this.CreateTroopGoWithEffect(troopObject, deployPos);
						if(success == false)
						{
							return false;
						}	
						
						if(this.myPlayerData.troopData.isFirstDeployTroopObject() == true)
						{
							if(this.IsFeverMode() == true)
							{
								NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_AttackFeverMode), 5f);
							}
						}
					}
					//배치할 부대가 없다면
					else
					{
						// With nothing left of the chosen type, the message says whether
						// everything, troops and temple heroes alike, has been deployed or another
						// troop should be picked.
						if(this._wasWarningMessageShown == false)
						{
							if(this.myPlayerData.troopData.isAllTroopObjectsDeployed == true && this.myPlayerData.heroData.deployedHeroObjectCount == this.heroObjectsInHeroTemple.Count)
							{
								NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_EndTroop), 5f);
							}
							else
							{
								NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_ChooseTroop), 5f);
							}
							this._wasWarningMessageShown = true;
						}
					}
				}
			}
			else if(this.GetDeployProductType() == ProductType.HERO && this.selectedHero != null)
			{
				if(this.DeployHero(deployPos) == false)
				{
					return false;
				}
				//영웅 배치 확인
				if(this.myPlayerData.heroData.isFirstDeployHeroObject() == true)
				{
					if(this.IsFeverMode() == true)
					{
						NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_AttackFeverMode), 5f);
					}
				}
			}

            return result;
		}

		/// <summary>
		/// Takes one unit of a type. Presets come from the head of their list, so callers must
		/// first check that the count is above 0, because indexing an empty list throws. Slot
		/// troops decrement troopCounts, which must already hold the type, and play the deploy
		/// sound of the type's level-1 table for non-donation types.
		/// </summary>
		protected virtual TroopObject DeployTroopObject(TroopType troopType, bool isPresetTroop)
        {
            TroopObject deployedTroopObject = null;
            if(isPresetTroop == true)
            {
                List<TroopObject> troopObjects = null;
                if(this._presetTroopObjects.TryGetValue(troopType, out troopObjects))
                {
                    deployedTroopObject = troopObjects[0];
                    if (deployedTroopObject != null)
                    {
                        this.myPlayerData.troopData.DeployExternalTroopObject(deployedTroopObject);
                        troopObjects.RemoveAt(0);
                        this._deployedPresetTroopObjects.Add(deployedTroopObject);
                    }
                }
            }
            else
            {
                --this.troopCounts[troopType];
                deployedTroopObject = this.myPlayerData.troopData.DeployTroopObject(troopType);
                
                if (troopType != TroopType.DONATION)
                {
                    TroopProductTable troopProductTable = TroopTable.instance.GetTroopProductTable(troopType, 1);
                    if (troopProductTable != null && Settings.instance.sound == true)
                    {
	                    AudioController.Play(troopProductTable.deploySoundId);
                    }
                }
            }
            return deployedTroopObject;
        }
        
        /// <summary>
        /// Puts a troop onto the field in this order: replay record, activation, move to a walkable
        /// position, deployed flag, LOST_TARGET so it starts looking for a target, sound, spawn
        /// effect, and tracking registration. Donation troops get no per-troop spawn effect. A
        /// troop without a GameObject component causes a warning and a false result.
        /// </summary>
        protected bool CreateTroopGoWithEffect(TroopObject troopObject, Vector3 pos)
        {
            bool success = true;
            if (troopObject != null && troopObject.compTroopObject != null)
            {
	            ReplayManager.instance.Record(ReplayCommand.DEPLOY, troopObject.compTroopObject, null, pos);

                troopObject.compTroopObject.gameObject.SetActive(true);
                troopObject.transformTroop.position = this.GetWalkablePos(pos);
				
				troopObject.isDeploy = true;
                troopObject.compTroopObject.fsm.PerformTransition(Player.Troop.FSM.TroopTransitionType.LOST_TARGET, true);
				
                if (Settings.instance.sound == true)
                {
                    AudioController.Play(troopObject.troopProductTable.deploySoundId, Settings.instance.soundVolume, 0f, 0f);
                }
				
				if(troopObject.isDonationTroop == false)
				{
					if(this.IsFeverMode() == true)
					{
						JEffect.instance.Play("Troop_Spawn_fever", pos,Quaternion.identity,Vector3.one);
					}
					else
					{
						JEffect.instance.Play("Troop_Spawn", pos,Quaternion.identity,Vector3.one);
					}
				}
				
                this.trackMap.RegisterUnit(troopObject.compTroopObject, troopObject.compTroopObject.isAttacker);
            }
            else
            {
                if (Settings.instance.sound == true)
                {
                    AudioController.Play("Warning");
                }
				NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_ChooseOtherTroop), 5f);
                success = false;
            }
            return success;
        }
		
		/// <summary>
		/// Waits 0.3 s after the horse lands, collects its passengers, and starts spawning them one
		/// at a time.
		/// </summary>
		private IEnumerator DeployTrojanHorse(Vector3 pos)
		{
			yield return new WaitForSeconds (0.3f);
			
			this._troopObjectsInTrojanHorse = this.DeployTroopObjectInTrojanHorse(this.isPresetTroop);
			this._deployTroopObjectInTrojanHorse = 0;
			
			base.StartCoroutine(this.DeployTroopObjectInTrojanHorse(pos));
		}
		
		/// <summary>
		/// Waits one frame, takes the donation group, marks donations as used, plays the guild
		/// spawn effect and records the drop for replay before spawning the troops.
		/// </summary>
		private IEnumerator DeployDonation(Vector3 pos)
		{
			yield return 0;
			
			this.deployedTroopObjectsInDonation = this.DeployTroopObjectInDonation(this.isPresetTroop);
			this.isDeployedDonationTroops = true;
			this._deployTroopObjectInDonationIndex = 0;
			
			JEffect.instance.Play("Troop_Spawn_Guild", pos, Quaternion.identity, Vector3.one);
			ReplayManager.instance.Record(ReplayCommand.DONATION, null, null, pos);
			
			base.StartCoroutine(this.DeployTroopObjectInDonation(pos));
		}
		
		/// <summary>
		/// Spawns one passenger every 0.1 s around the horse. For example, five passengers appear
		/// at about 0.1, 0.2, 0.3, 0.4 and 0.5 s after this starts. If the UI is already in an
		/// ending or result mode when it starts, nothing spawns. Afterwards the index and list are
		/// reset.
		/// </summary>
		private IEnumerator DeployTroopObjectInTrojanHorse(Vector3 pos)
		{
			yield return new WaitForSeconds (0.1f);
			
			bool isGameOver = false;
			if (this.uiMode == UIModeType.EXITING || this.uiMode == UIModeType.LOSE || this.uiMode == UIModeType.LOSE_ENTERING || this.uiMode == UIModeType.WIN || this.uiMode == UIModeType.WIN_ENTERING)
			{
				isGameOver = true;
			}

			while(this._troopObjectsInTrojanHorse.Count > this._deployTroopObjectInTrojanHorse && isGameOver == false)
			{
				// 원 중심으로 랜덤 이동
				float deployRandomPosition = ConfigDataTable.instance.deployRandomPosition * 0.5f;
				Vector3 deployPos = pos;
				deployPos.x += UnityEngine.Random.Range(-deployRandomPosition, deployRandomPosition);
				deployPos.z += UnityEngine.Random.Range(-deployRandomPosition, deployRandomPosition);
				deployPos = Main.instance.quarterMapSubController.GetWalkablePos(deployPos, false);
				
				this.CreateTroopGoWithEffect(this._troopObjectsInTrojanHorse[this._deployTroopObjectInTrojanHorse], deployPos);
				++this._deployTroopObjectInTrojanHorse;
				
				yield return new WaitForSeconds(0.1f);
			}
			
			this._deployTroopObjectInTrojanHorse = 0;
			this._troopObjectsInTrojanHorse.Clear();
		}
		
		/// <summary>
		/// Collects the passengers to spawn. Preset passengers are made targetable and alive,
		/// handed to the player's troop data and tracked as deployed presets. The preset dictionary
		/// is then cleared so they are released once; slot passengers come from the troop data.
		/// </summary>
		private List<TroopObject> DeployTroopObjectInTrojanHorse(bool isPresetTroop)
		{
			List<TroopObject> deployedTroopObjects = new List<TroopObject>();
			
			if(isPresetTroop == true)
			{
				foreach(var troopObject in this.presetTroopObjectsInTrojanHorse)
				{
					if(troopObject.compTroopObject != null)
					{
						troopObject.compTroopObject.isTargetable = true;
					}

					troopObject.isAlive = true;
					this.myPlayerData.troopData.DeployExternalTroopObject(troopObject);
					this._deployedPresetTroopObjects.Add(troopObject);
					
					deployedTroopObjects.Add(troopObject);
				}
				this._presetTroopObjectsInTrojanHorse.Clear();
			}
			else
			{
				deployedTroopObjects = this.myPlayerData.troopData.DeployTroopObjectInTrojanHorse();
			}
			
			return deployedTroopObjects;
		}
		
		/// <summary>
		/// Spawns one donation troop per frame around the drop point, unless the battle was already
		/// ending when it started.
		/// </summary>
		IEnumerator DeployTroopObjectInDonation(Vector3 pos)
		{
			bool isGameOver = false;
			if (this.uiMode == UIModeType.EXITING || this.uiMode == UIModeType.LOSE || this.uiMode == UIModeType.LOSE_ENTERING || this.uiMode == UIModeType.WIN || this.uiMode == UIModeType.WIN_ENTERING)
			{
				isGameOver = true;
			}			
			while(this.deployedTroopObjectsInDonation.Count > this._deployTroopObjectInDonationIndex && isGameOver == false)
			{
				// 원 중심으로 랜덤 이동
				float deployRandomPosition = ConfigDataTable.instance.deployRandomPosition * 0.5f;
				Vector3 deployPos = pos;
				deployPos.x += UnityEngine.Random.Range(-deployRandomPosition, deployRandomPosition);
				deployPos.z += UnityEngine.Random.Range(-deployRandomPosition, deployRandomPosition);
				deployPos = Main.instance.quarterMapSubController.GetWalkablePos(deployPos, false);
				
				this.CreateTroopGoWithEffect(this.deployedTroopObjectsInDonation[this._deployTroopObjectInDonationIndex], deployPos);
				++this._deployTroopObjectInDonationIndex;
				
				yield return 0;
			}
			this._deployTroopObjectInDonationIndex = 0;
		}
		
		/// <summary>
		/// Preset deployment has no donation group, so an empty list is returned for it.
		/// </summary>
		protected virtual List<TroopObject> DeployTroopObjectInDonation(bool isPresetTroop)
		{
			List<TroopObject> deployedTroopObjects = new List<TroopObject>();
			
			if(isPresetTroop == true)
			{
				return deployedTroopObjects;
			}
			else
			{
				deployedTroopObjects = this.myPlayerData.troopData.DeployTroopObjectInDonation();
			}
			
			return deployedTroopObjects;
		}
		
		//리벤지 부대 배치
		//리벤지는 아군 유닛 부대만 배치 (나 부대 , 8:8 적에 대한 부대)
		public void DeployDefenseTroopObjectInDonation(Vector3 pos, bool deployGroundTroops=true)
		{
			// Chooses the defender's troop data the same way DeployTroopsInGarrison does. The
			// defender's donation troops are recorded and all spawn in this one call, each
			// jittered around the point and moved to a walkable spot.
			TroopData targetTroopData = null;
			List<TroopObject> donationTroopObjects = null;
			
			if (this is AttackController || this is GuildAttackController || this is TrainingController) {
				targetTroopData = this.myPlayerData.enemyPlayerData.troopData;
			}
			else {
				targetTroopData = this.myPlayerData.troopData;
			}
			
			donationTroopObjects = targetTroopData.DeployTroopObjectInDonation(deployGroundTroops);
			
			for (int i=0; i<donationTroopObjects.Count; i++) {
				this.deployedTroopObjectsInDonationForDefender.Add (donationTroopObjects[i]);
			}
			
			for(int i = 0; i < donationTroopObjects.Count; ++i)
			{
				// 원 중심으로 랜덤 이동
				float deployRandomPosition = ConfigDataTable.instance.deployRandomPosition * 0.5f;
				Vector3 deployPos = pos;
				deployPos.x += UnityEngine.Random.Range(-deployRandomPosition, deployRandomPosition);
				deployPos.z += UnityEngine.Random.Range(-deployRandomPosition, deployRandomPosition);
				deployPos = Main.instance.quarterMapSubController.GetWalkablePos(deployPos, false);
				
				this.CreateTroopGoWithEffect(donationTroopObjects[i], deployPos);
			}
		}
		
		/// <summary>
		/// Deploys the selected hero at a point. It is refused with a one-per-touch message when
		/// every temple hero is out or the selected hero is already deployed, and it returns false
		/// if the hero has no GameObject component.
		/// </summary>
		public virtual bool DeployHero(Vector3 worldPos)
		{

			if (this.myPlayerData.heroData.deployedHeroObjectCount == heroObjectsInHeroTemple.Count || this.selectedHero.isDeployed == true)
			{
				if (this._wasWarningMessageShown == false)
				{
					if(this.IsAllDeployed())
					{
						NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_EndTroop), 5f);
					}
					else
					{
						NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_ChooseTroop), 5f);
					}
					this._wasWarningMessageShown = true;
				}

				return false;
			}
			
			this._myDeployedHeroPosition = worldPos;

			this.selectedHero.isMine = true;
			
			// The hero faces the map centre. For example, a hero at the origin looks toward +x and
			// −z, because the centre is at (MAP_WIDTH/2, 0, −MAP_HEIGHT/2).
			Vector3 dir = new Vector3(BgData.MAP_WIDTH*0.5f, 0, -0.5f*BgData.MAP_HEIGHT) - this._myDeployedHeroPosition;
			this._myDeployedHeroRotation = Quaternion.LookRotation(dir);
			
			this.myPlayerData.heroData.DeployHero(this.selectedHero);
			this.myDeployedHero = this.selectedHero;
			
			GameObject heroGo = null;
			if(this.myDeployedHero.compHeroObject != null)
			{
				heroGo = this.myDeployedHero.compHeroObject.gameObject;
			}
			else
			{
				return false;
			}
			
			if(heroGo != null)
			{
				heroGo.SetActive(true);
				heroGo.transform.position = this._myDeployedHeroPosition;
				heroGo.transform.rotation = this._myDeployedHeroRotation;

				this.SetHeroSelectEffect(this.selectedHero, true);
				this.myDeployedHero.isDeployed = true;
				this.myDeployedHero.compHeroObject.fsm.PerformTransition(Player.Hero.FSM.HeroTransitionType.LOST_TARGET, true);
				
				if(this.IsFeverMode() == true)
				{
					JEffect.instance.Play("Hero_Spawn_fever", this._myDeployedHeroPosition, Quaternion.Euler(0f, 0f, 0f), new Vector3(1f, 1f, 1f));
				}
				else
				{
					JEffect.instance.Play("Hero_Spawn", this._myDeployedHeroPosition, Quaternion.Euler(0f, 0f, 0f), new Vector3(1f, 1f, 1f));
				}
				
				if(Settings.instance.sound == true)
				{
					AudioController.Play("DeployHero");
				}
				
				// Only the first deployment of each hero id records its starting exp.
				if(this.deployedHeroObjectExp.ContainsKey(this.myDeployedHero.id) == false)
				{
					this.deployedHeroObjectExp.Add(this.myDeployedHero.id, this.myDeployedHero.exp);
				}
				
				this.trackMap.RegisterUnit(this.myDeployedHero.compHeroObject, this.myDeployedHero.compHeroObject.isAttacker);
			}
			else
			{
			}

			ReplayManager.instance.Record(ReplayCommand.DEPLOY, this.myDeployedHero.compHeroObject, null, worldPos);

			return true;
		}


		/// <summary>
		/// Hook for showing or hiding a hero's selection effect; empty by default.
		/// </summary>
		public virtual void SetHeroSelectEffect(HeroObject selectedHero, bool activate)
		{
		}
		
		/// <summary>
		/// Removes preset troops (deployed, waiting and in the horse) and every DARK-race troop
		/// deployed in the main player data from this battle's deployed list. Everything is
		/// collected into a separate list first, so the removals do not change a collection that is
		/// being enumerated.
		/// </summary>
		protected void RemovePresetTroops()
		{
			List<TroopObject> removeTargetTroopObjects = new List<TroopObject>();
			removeTargetTroopObjects.AddRange(this._deployedPresetTroopObjects);
			foreach(var troopObject in this.presetTroopObjects)
			{
				removeTargetTroopObjects.Add(troopObject);
			}
			foreach(var troopObject in this.presetTroopObjectsInTrojanHorse)
			{
				removeTargetTroopObjects.Add(troopObject);
			}
			foreach(var troopObject in Main.instance.myPlayerDataManager.playerData.troopData.deployedTroopObjects)
			{
				if(troopObject.troopRaceType == TroopRaceType.DARK)
				{
					removeTargetTroopObjects.Add(troopObject);
				}
			}
			
			foreach(var removeTargetTroopObject in removeTargetTroopObjects)
			{
				this.myPlayerData.troopData.RemoveFromDeployedTroops(removeTargetTroopObject);
			}
		}
		/// <summary>
		/// Builds the player's troops, then the enemy's, then villagers and builders, passing each
		/// side its death callback.
		/// </summary>
		protected void CreateTroopObjectGo(CallbackTroopObjectDelegate cbMyTroopDeath, CallbackTroopObjectDelegate cbEnemyTroopDeath)
		{
			this.CreateMyTroopObject(cbMyTroopDeath);
			this.CreateEnemyTroop(cbEnemyTroopDeath);

			this.CreateVillagers();
			this.CreateBuilders();
		}
		/// <summary>
		/// Builds GameObjects for the player's slot troops and preset troops when deployment is
		/// allowed, as HUMAN race at the origin, and loads their audio. Preset troops are hidden
		/// until deployed and are added to totalPresetTroopCount.
		/// </summary>
		protected virtual void CreateMyTroopObject(CallbackTroopObjectDelegate cbMyTroopDeath)
		{
			if(this.IsDeployAllowed() == true)
			{
	            this.myPlayerData.troopData.CreateAllTroopGo(Vector3.zero, cbMyTroopDeath, TroopRaceType.HUMAN, false);
				this.CreateTroopAudioController (this.myPlayerData.troopData.troopTypes);
	            
				//사전 배치 일반부대 (슬롯에 섞임)
				if(this._presetTroopObjects.Count > 0)
				{
					foreach(var troopObject in this.presetTroopObjects)
					{
						troopObject.CreateTroopGo(Vector3.zero, cbMyTroopDeath, TroopRaceType.HUMAN, false);
						troopObject.compTroopObject.gameObject.SetActive(false);
						++this.totalPresetTroopCount;
					}
					this.CreateTroopAudioController(this._presetTroopObjects.Keys);
				}
				
				//사전 배치 트로이 목마에 들어간 부대 (트로이목마에 위치)
				if(this._presetTroopObjectsInTrojanHorse.Count > 0)
				{
					foreach(var troopObject in this.presetTroopObjectsInTrojanHorse)
					{
						troopObject.CreateTroopGo(Vector3.zero, cbMyTroopDeath, TroopRaceType.HUMAN, false);
						troopObject.compTroopObject.gameObject.SetActive(false);
						++this.totalPresetTroopCount;
					}
					this.CreateTroopAudioController(this._presetTroopObjectsInTrojanHorse.Keys);
				}
			}
		}
		/// <summary>
		/// Builds enemy troops as DARK race when there are any, and loads their audio even when
		/// there are none. It needs enemy player data.
		/// </summary>
		protected virtual void CreateEnemyTroop(CallbackTroopObjectDelegate cbEnemyTroopDeath)
		{
			if (this.myPlayerData.enemyPlayerData.troopData != null)
			{
				if(this.myPlayerData.enemyPlayerData.troopData.troopObjectCount > 0)
				{
	            	this.myPlayerData.enemyPlayerData.troopData.CreateAllTroopGo(Vector3.zero, cbEnemyTroopDeath, TroopRaceType.DARK, false);
				}
				this.CreateTroopAudioController(this.myPlayerData.enemyPlayerData.troopData.troopTypes); //역전된 경우, 부대 사운드 불능 현상 대처 (원본 PlayerData와 무관하게 별도 로드함)
			}
		}
		
		/// <summary>
		/// Destroys the player's troop GameObjects when deployment is allowed, the enemy's when
		/// enemy data exists, and then all preset troop GameObjects.
		/// </summary>
		protected void DestroyTroopObjectGo()
		{
			if(this.IsDeployAllowed() == true)
			{
				this.myPlayerData.troopData.DestroyAllTroopGo();
			}
			
			if(this.myPlayerData.enemyPlayerData != null)
			{
				this.myPlayerData.enemyPlayerData.troopData.DestroyAllTroopGo();
			}
			
			this.DestroyAllPresetTroopGo();
		}
		
		/// <summary>
		/// Destroys the GameObjects of waiting, in-horse and deployed preset troops, then empties
		/// all three collections.
		/// </summary>
		protected void DestroyAllPresetTroopGo()
		{
			foreach(var troopObject in this.presetTroopObjects)
			{
				if(troopObject.troopGo != null)
				{
					UnityEngine.Object.Destroy(troopObject.troopGo);
				}
			}
			
			foreach(var troopObject in this.presetTroopObjectsInTrojanHorse)
			{
				if(troopObject.troopGo != null)
				{
					UnityEngine.Object.Destroy(troopObject.troopGo);
				}
			}
			
			foreach(var troopObject in this._deployedPresetTroopObjects)
			{
				if(troopObject.troopGo != null)
				{
					UnityEngine.Object.Destroy(troopObject.troopGo);
				}
			}
			
			this._presetTroopObjects.Clear();
			this._presetTroopObjectsInTrojanHorse.Clear();
			this._deployedPresetTroopObjects.Clear();
		}
#endregion

		[Beebyte.Obfuscator.Skip]
		public enum EventType
		{
			NONE,
			AttackEndBonus_Trophy2,
			AttackEndBonus_Resource2,
			AttackEndBonus_EXP2,
			AttackEndBonus_Trophy1Half,
			AttackEndBonus_Resource1Half,
			AttackEndBonus_EXP1Half,
		}

		[Beebyte.Obfuscator.Skip]
		public enum StateType
		{
			LOADING,
			NORMAL,
			BATTLE,
			WIN,
			LOSE,
		}

		[Beebyte.Obfuscator.Skip]
		public enum UIModeType
		{
			NONE,
			NORMAL,
			BATTLE,
			WIN_ENTERING,
			WIN,
			LOSE_ENTERING,
			LOSE,
			EXITING,
		}
	}
}
