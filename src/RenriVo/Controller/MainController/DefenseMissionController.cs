/*
 * Runs a wave-based defense battle in which table-driven enemy troops attack the player's own
 * base, with heroes, defenses, traps and optional player troops fighting back. Activation rebuilds
 * player data, caps mission rewards, creates the whole enemy troop pool up front in SetupWaveData,
 * and then runs the ActivateInterval coroutine to load the scene, heroes and HUD. The HUD's
 * init-finished callback calls EnterDefenseMode. After that, each battle frame advances the
 * UpdateWave state machine, which deploys timed sub-waves. Death callbacks feed CheckGameOver and
 * OnDeathMyTroop, which track the destroyed enemy HP rate and call EndBattle once. EndBattle
 * computes rewards, sends action logs and shows a result window; Exit and Close tear everything
 * down and hand control to another controller.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Beebyte.Obfuscator;
using Player;
using Player.Bg;
using Player.Component;
using Player.Troop;
using Player.Troop.FSM;
using Player.Hero;
using Player.Mission;
using RenriVo.AssistantSystem.J;
using RenriVo.Base;
using RenriVo.GUI;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Hud;
using RenriVo.GUI.Windows;
using RenriVo.Manager;

namespace RenriVo.Controller.MainController
{
	/// <summary>
	/// For DEFENSE and SPECIAL_DEFENSE missions the base controller's roles are inverted: the local
	/// player is the defender and the generated enemy data is the attacker (see GetDefender and
	/// GetAttacker). Most per-battle fields below are reset in Init, so one instance is reused
	/// across battles.
	/// </summary>
	public class DefenseMissionController : BattleController
	{
		/// <summary>
		/// Seconds waited after each enemy troop is successfully spawned inside one sub-wave by
		/// DeploySubWaveInterval.
		/// </summary>
		public const float DEPLOY_INTERVAL = 0.1f;
		/// <summary>
		/// Defense map key used when the mission table has no missionMapId, and for every wave
		/// lookup when there is no mission table at all.
		/// </summary>
		public const string DEFAULT_MISSION_ID = "1001";
		public const float DEPLOY_POS_RANDOM = 1f;
		
		public const string DEFENSE_TIMER_KEY = "Defense";
		
		private BaseDefenseHud _defenseHud = null; 
		
		/// <summary>
		/// Drives UpdateWave. It starts at PREPARE_NEXT_WAVE, so the first battle-mode frame bumps
		/// currentWave from -1 to 0 and starts wave 0.
		/// </summary>
		private WaveState _waveState = WaveState.PREPARE_NEXT_WAVE;
		
		/// <summary>
		/// Deploy bounds in map units, kept in sync with BgData's map size. x runs from LEFT to
		/// RIGHT and z runs downward from TOP (-1) to BOTTOM (a negative value). For a hypothetical
		/// 44 by 44 map these are LEFT 1, RIGHT 42, TOP -1, BOTTOM -42, and both spread distances
		/// are 14. Init assigns the same values again.
		/// </summary>
		private int LEFT = 1;
		private int BOTTOM = -1 * (Player.Bg.BgData.MAP_HEIGHT - 2);
		private int TOP = -1;
		private int RIGHT = Player.Bg.BgData.MAP_WIDTH - 2;
		private int VERTICAL_DISTANCE = Player.Bg.BgData.MAP_HEIGHT / 3;
		private int HORIZONTAL_DISTANCE = Player.Bg.BgData.MAP_WIDTH / 3;
		/// <summary>
		/// Twelve spawn anchors, three on each map edge, keyed by DeploySector. They are filled
		/// once by InitDeploySector and read by RandomizeDeployPosition.
		/// </summary>
		public Dictionary<DeploySector, Vector3> deploySectorList = new Dictionary<DeploySector, Vector3>();
		/// <summary>
		/// Rewards actually granted by CreateMissionResult, kept so ActivateResultWindow can pass
		/// them to the result window.
		/// </summary>
		private List<MissionReward> _receivedRewardListForMission = new List<MissionReward>();
		
		/// <summary>
		/// Wave rows from the mission's defense table. Rows that share a wave number are sub-waves.
		/// UpdateWave expects the rows of one wave to be contiguous and the wave numbers to ascend,
		/// because it scans forward from _currentWaveListIndex and stops at the first different
		/// wave number.
		/// </summary>
		private List<Player.Mission.DefenseMissionWave> _listCDefenseMissionWave = null;
		/// <summary>
		/// Remaining reward amounts taken from the mission progress info, one per type; the last
		/// matching row wins. They stay null for SPECIAL_DEFENSE, when there is no mission table,
		/// or when the mission has no reward of that type. When set, CheckGameOver scales them by
		/// the destroyed HP rate.
		/// </summary>
		private MissionReward _goldRewardLeft = null;
		private MissionReward _nectarRewardLeft = null;
		private MissionReward _aetherRewardLeft = null;
		/// <summary>
		/// Copied from the first wave row. With TIME, a wave also ends once its last sub-wave's
		/// lifeTime has elapsed, even if enemies are still alive.
		/// </summary>
		private DefenseWaveType _waveType;
		/// <summary>
		/// Only troops that already have an entry here get the nectar effect in
		/// PlayEffectCollectNectar. Init and Deactivate clear it.
		/// </summary>
		private Dictionary<TroopObject, ParticleSystem> _nectarCollectEffectList = new Dictionary<TroopObject, ParticleSystem>();
		/// <summary>
		/// Dead troops and heroes are recorded per wave and cleared at each wave start.
		/// _triggeredTraps persists across waves, so each trap id is reported to the
		/// special-mission log only once.
		/// </summary>
		private Dictionary<string, TroopObject> _deadTroopsDuringWave = new Dictionary<string, TroopObject>();
		private Dictionary<string, HeroObject> _deadHeroesDuringWave = new Dictionary<string, HeroObject>();
		private Dictionary<string, BgTrap> _triggeredTraps = new Dictionary<string, BgTrap>();
		
		/// <summary>
		/// Row of the last wave whose enemies were all killed. It is null until a wave is won, and
		/// EndBattleCoroutine uses it to show the last cleared wave.
		/// </summary>
		private Player.Mission.DefenseMissionWave _lastWonWaveTable = null;
		
		/// <summary>
		/// Wave numbers are zero-based, so this is the last row's wave number plus one.
		/// </summary>
		private int _totalWaveCount = 0;
		private WaveTroopInfo _currentWaveAttackerTroopInfo = null;

		/// <summary>
		/// One-shot flags: Trojan horse use and guild troop use are reported only in the first
		/// special-mission wave log after they happen.
		/// </summary>
		private bool _isTrojanHorseActionLogAllowed = true;
		private bool _isGuildTroopsActionLogAllowed = true;

		private SecureInt _gold = new SecureInt();
		/// <summary>
		/// _totalWaveReward accumulates the rewards of fully cleared special-defense waves.
		/// _waveRewardList maps each wave number to its reward, taken from the first row of that
		/// wave.
		/// </summary>
		private DefenseReward _totalWaveReward = new DefenseReward();
		private Dictionary<int, DefenseReward> _waveRewardList = new Dictionary<int, DefenseReward>();

		/// <summary>
		/// -1 before the first wave. UpdateWave pre-increments it, so the first wave played is 0.
		/// </summary>
		private SecureInt _currentWave = new SecureInt();
		/// <summary>
		/// Index of the next wave row to deploy. It only moves forward during a battle, and Init
		/// and EnterDefenseMode reset it to zero.
		/// </summary>
		private int _currentWaveListIndex = 0;
		private float _waveStartTime = 0;
		/// <summary>
		/// Set when every row has been deployed or no row matches the next wave. From then on
		/// UpdateBattleMode skips UpdateWave entirely.
		/// </summary>
		private bool _isAllDeployed = false;
		/// <summary>
		/// Counts exclude defenses that are being upgraded. Both feed the "alive / total" HUD
		/// label.
		/// </summary>
		private int _totalDefenses = 0;
		private int _totalAliveDefenses = 0;
		
		/// <summary>
		/// The setter discards the value; the HUD is assigned only in CreateDefenseUI.
		/// </summary>
		public BaseDefenseHud defenseHud
		{
			get { return _defenseHud; }
			set { }
		}
		
		public int acquiredGold { get; private set; }
		
		public int acquiredNectar { get; private set; }
		
		public int acquiredAether { get; private set; }
		
		public float waveTotalHp { get; private set; }

		public List<DefenseMissionWave> listCDefenseMissionWave
		{
			get { return _listCDefenseMissionWave; }
		}

		public long startTime { get; private set; }
		
		public long endTime { get; private set; }
		
		/// <summary>
		/// The setter discards the value; the reward object is reset through DefenseReward.Init,
		/// never replaced.
		/// </summary>
		public DefenseReward totalWaveReward
		{
			get { return _totalWaveReward; }
			set { }
		}

		public bool isHeroSkillInputMode
		{
			get; set;
		}
		
		public int totalWaveCount
		{
			get { return _totalWaveCount; }
		}
		
		/// <summary>
		/// Invoked through the HUD's init-finished callback, so battle mode starts only after the
		/// HUD is ready. Setting state to BATTLE here also lets DeploySubWaveInterval spawn troops,
		/// since it only spawns in that state. Villagers and builders are evacuated before fighting
		/// starts.
		/// </summary>
		public void EnterDefenseMode()
		{
			currentWave = -1;
			_currentWaveListIndex = 0;
			_isAllDeployed = false;

			uiMode = UIModeType.BATTLE;
			state = StateType.BATTLE;
			
			myPlayerData.troopData.TransitionVillager(TroopTransitionType.EVACUATE);

			myPlayerData.troopData.EvacuateBuilders();
			
			// Game time in milliseconds since startup. endTime uses the same clock, so endTime -
			// startTime gives the battle duration reported in the special-mission logs and
			// results.
			startTime = (long)(Time.time * 1000);

			SetBattleStartTime();
		}

		//-------------------------------------------------------------------------
		public override void Init()
		{
			// Resets every per-battle field. Activate calls it before any data setup and
			// DestroyAll calls it after teardown, so the same controller can run another battle.
			base.Init();

			currentWave = -1;
			LEFT = 1;
			BOTTOM = -1 * (Player.Bg.BgData.MAP_HEIGHT - 2);
			TOP = -1;
			RIGHT = Player.Bg.BgData.MAP_WIDTH - 2;
			VERTICAL_DISTANCE = Player.Bg.BgData.MAP_HEIGHT / 3;
			HORIZONTAL_DISTANCE = Player.Bg.BgData.MAP_WIDTH / 3;
			// InitDeploySector returns early once the sectors exist, so repeated Init calls do not
			// try to re-add keys.
			this.InitDeploySector();
			
			_winBattle = false;
			_receivedRewardListForMission.Clear();
			waveTotalHp = 0;
			remainingWaveTotalHp = 0;
			
			_endBattleInvoked = false;
			
			acquiredNectar = acquiredGold = 0;
			
			_nectarCollectEffectList.Clear();
			
			_goldRewardLeft = _nectarRewardLeft = _aetherRewardLeft = null;
			_waveType = DefenseWaveType.TIME;
			
			startTime = 0;
			endTime = 0;
			
			_currentWaveAttackerTroopInfo = null;
			
			deadTroopObjects.Clear();
			_deadTroopsDuringWave.Clear();
			_deadHeroesDuringWave.Clear();
			_triggeredTraps.Clear();
			totalWaveReward.Init();
			_waveRewardList.Clear();
			
			_lastWonWaveTable = null;
			_isTrojanHorseActionLogAllowed = true;
			_isGuildTroopsActionLogAllowed = true;
			
			_waveState = WaveState.PREPARE_NEXT_WAVE;
			
			trackMap.Init();
		}

		/// <summary>
		/// Each edge gets anchors at its centre and at the midpoints between the centre and both
		/// corners. With the 44 by 44 example, verticalCenter is -21.5 and horizontalCenter is
		/// 21.5. LEFT_TOP is then (1, 0, -11.25), LEFT_BOTTOM is (1, 0, -31.75) and TOP_RIGHT is
		/// (31.75, 0, -1).
		/// </summary>
		private void InitDeploySector()
		{
			// Dictionary.Add throws on a duplicate key, so the anchors must be built only once.
			if (deploySectorList.Count > 0)
			{
				return;
			}
			
			float verticalCenter = (TOP + BOTTOM) * 0.5f;
			float horizontalCenter = (LEFT + RIGHT) * 0.5f;
			
			// 왼쪽
			deploySectorList.Add(DeploySector.LEFT_TOP, new Vector3(LEFT, 0, (TOP + verticalCenter) * 0.5f));
			deploySectorList.Add(DeploySector.LEFT_CENTER, new Vector3(LEFT, 0, verticalCenter));
			deploySectorList.Add(DeploySector.LEFT_BOTTOM, new Vector3(LEFT, 0, (verticalCenter + BOTTOM) * 0.5f));
			
			// 오른쪽
			deploySectorList.Add(DeploySector.RIGHT_TOP, new Vector3(RIGHT, 0, (TOP + verticalCenter) * 0.5f));
			deploySectorList.Add(DeploySector.RIGHT_CENTER, new Vector3(RIGHT, 0, verticalCenter));
			deploySectorList.Add(DeploySector.RIGHT_BOTTOM, new Vector3(RIGHT, 0, (verticalCenter + BOTTOM) * 0.5f));
			
			// 위쪽
			deploySectorList.Add(DeploySector.TOP_LEFT, new Vector3((LEFT + horizontalCenter) * 0.5f, 0, TOP));
			deploySectorList.Add(DeploySector.TOP_CENTER, new Vector3(horizontalCenter, 0, TOP));
			deploySectorList.Add(DeploySector.TOP_RIGHT, new Vector3((horizontalCenter + RIGHT) * 0.5f, 0, TOP));
			
			// 아래쪽
			deploySectorList.Add(DeploySector.BOTTOM_LEFT, new Vector3((LEFT + horizontalCenter) * 0.5f, 0, BOTTOM));
			deploySectorList.Add(DeploySector.BOTTOM_CENTER, new Vector3(horizontalCenter, 0, BOTTOM));
			deploySectorList.Add(DeploySector.BOTTOM_RIGHT, new Vector3((horizontalCenter + RIGHT) * 0.5f, 0, BOTTOM));
		}
		
		/// <summary>
		/// The base class activates even when param is null; only the mission-specific setup is
		/// skipped in that case.
		/// </summary>
		public override void Activate(BattleController.BattleParam param)
		{
			base.Activate(param);

			if (param == null)
			{
				return;
			}

			this.Activate(
				param.playerData,
				param.missionTable
				);
		}

		//-------------------------------------------------------------------------
		private void Activate(Dictionary<string, object> myPlayerDataDic, MissionCommonTable missionTable = null)
		{
			// Order matters here. Init clears the previous battle, then the game mode is chosen
			// from whether a mission table exists, then player data is built, and SetupWaveData
			// needs that player data. Loading finishes asynchronously in ActivateInterval.
			Main.instance.backButtonAction = null;
			Main.instance.currentBattleController = this;

			var myPlayerDataManager = Main.instance.myPlayerDataManager;
			var myGuildDataManager = Main.instance.guildDataManager;

			// Input stays blocked during loading. It is re-enabled at the end of ActivateInterval
			// under the same tutorial condition.
			if (myPlayerDataManager.isTutorialComplete)
			{
				JGUI.instance.isGameInputAllowed = false;
			}

			this.Init();

			if (missionTable == null)
			{
				Main.instance.gameMode = Main.GameModeType.DEFENSE;
			}
			else
			{
				Main.instance.gameMode = Main.GameModeType.DEFENSE_MISSION;
				//-------------------------
				this.currentMissionTable = missionTable;
				
				// The talk table is optional; a missing resource simply leaves missionTalkingList
				// unchanged.
				if (!string.IsNullOrEmpty(this.currentMissionTable.talkId))
				{
					TextAsset missionTalkTextAsset = ResourceManager.instance.LoadResource<TextAsset>("Table/MissionTalkingTable_" + this.currentMissionTable.talkId);
					
					if (missionTalkTextAsset != null)
					{
						this.currentMissionTable.missionTalkingList = MissionTalkingTable.Parse(missionTalkTextAsset.text);
					}
				}
			}
			
			var guildData = myGuildDataManager.myGuildData;
			
			// 데이터 셋업
			if (myPlayerDataDic != null)
			{
				// With serialized data, a fresh PlayerData replaces the manager's current one and
				// is rebuilt from the dictionary; without it, the existing player data is reused
				// as is.
				myPlayerData = new PlayerData(myPlayerDataManager.userId, true);
				myPlayerDataManager.playerData = myPlayerData;
				myPlayerData.Deserialize(myPlayerDataDic);
				myPlayerData.ResetGamePlayData();
                myPlayerData.SetGuildData(guildData);
				myPlayerData.ArrangeData();
			}
			else
			{
				myPlayerData = myPlayerDataManager.playerData;
			}
			
			// A snapshot is taken before any battle changes to troop data. EndBattleCoroutine
			// later writes troop health back through RestoreHealthyTroops.
			myPlayerData.troopData.SaveSnapshot();
			
			//-------------------------
			// 미션 보상
			if (myPlayerData != null && missionTable != null && missionTable.missionType != MissionType.SPECIAL_DEFENSE)
			{
				// These caps are read from progress info, so they reflect what is left of the
				// mission's rewards rather than the full table amounts.
				MissionProgressInfo missionProgressInfo = this.myPlayerData.missionData.GetMissionProgressInfo(this.currentMissionTable.id);
				
				for (int i = 0; i < missionProgressInfo.rewardList.Count; i++)
				{
					if (missionProgressInfo.rewardList[i].type == MissionRewardType.GOLD)
					{
						_goldRewardLeft = missionProgressInfo.rewardList[i];
					}
					else if (missionProgressInfo.rewardList[i].type == MissionRewardType.NECTAR)
					{
						_nectarRewardLeft = missionProgressInfo.rewardList[i];
					}
					else if (missionProgressInfo.rewardList[i].type == MissionRewardType.AETHER)
					{
						_aetherRewardLeft = missionProgressInfo.rewardList[i];
					}
				}
			}
			
			// Stays LOADING until CreateDefenseUI has finished in ActivateInterval.
			Main.instance.gameModeLoadingState = Main.GameModeLoadingState.LOADING;
			
			this.SetupWaveData();
			
			this.StartCoroutine(this.ActivateInterval());
		}
		
		/// <summary>
		/// Rebuilds a BattleParam from the PLAYER_DATA (a PlayerData, which is serialized) and
		/// MISSION_INFO_TABLE entries. A key that is present with the wrong type aborts silently,
		/// while a missing key leaves that field null. The rebuild itself runs in RefreshInterval.
		/// </summary>
		public void Refresh(object arg)
		{
			if(arg == null)
			{
				return;
			}
			
			BattleParam param = new BattleParam();
			var dic = arg as Dictionary<string, object>;
			
			if(dic.ContainsKey("PLAYER_DATA") == true)
			{
				var playerData = dic.GetObject<string, object>("PLAYER_DATA") as PlayerData;
				
				if(playerData == null)
				{
					return;
				}
				
				param.playerData = playerData.Serialize();
			}
			
			if(dic.ContainsKey("MISSION_INFO_TABLE") == true)
			{
				param.missionTable = dic.GetObject<string, object>("MISSION_INFO_TABLE") as MissionInfoTable;
				
				if (param.missionTable == null)
				{
					return;
				}
			}
			
			this.StartCoroutine(this.RefreshInterval(param));
		}
		
		/// <summary>
		/// Tears the battle down behind the loading HUD and waits one frame before activating
		/// again, so the new battle starts on a fresh frame after DestroyAll and Deactivate.
		/// </summary>
		private IEnumerator RefreshInterval(BattleParam param)
		{
			yield return this.StartCoroutine(NguiController.instance.ActivateLoadingHud(NguiController.LoadingType.BUILD, 0, true));
			
			WindowManager.instance.PopWindow();
			
			this.DestroyAll();
			this.Deactivate();
			
			yield return null;
			
			this.Activate(param);
		}
		
		/// <summary>
		/// The HUD type follows the mission type. The init callback is attached before Init so that
		/// the HUD's completion triggers EnterDefenseMode. The label written after one frame is
		/// rewritten in ActivateInterval once defenses have been counted.
		/// </summary>
		private IEnumerator CreateDefenseUI()
		{
			if (this.currentMissionTable.missionType == MissionType.DEFENSE)
			{
				this._defenseHud = NguiController.instance.defenseHud.GetComponent<DefenseHud>();
				NguiController.instance.ActivateHud(NguiController.HudType.Defense);
			}
			else if (this.currentMissionTable.missionType == MissionType.SPECIAL_DEFENSE)
			{
				this._defenseHud = NguiController.instance.specialDefenseHud.GetComponent<SpecialDefenseHud>();
				NguiController.instance.ActivateHud(NguiController.HudType.SpecialDefense);
			}

			_defenseHud.onInitFinishedHandler = this.OnFinishHudInitialization;
			_defenseHud.Init();
			
			yield return null;
			
			_defenseHud.destroyedRateLabel.text = _totalAliveDefenses + " / " + _totalDefenses;
		}

		private void OnFinishHudInitialization()
		{
			this.EnterDefenseMode();
		}
		
		//-------------------------------------------------------------------------
		private void SetupWaveData()
		{
			// Every enemy troop for all waves is created here, undeployed at the origin, one
			// object per unit of each row's count. For example, rows (wave 0, count 5), (wave 0,
			// count 3) and (wave 1, count 4) create 12 troops, take rewards from the first wave-0
			// row and the wave-1 row, and give _totalWaveCount = 2.
			if (this.currentMissionTable != null)
			{
				string missionId = string.IsNullOrEmpty(this.currentMissionTable.missionMapId) ? DEFAULT_MISSION_ID : this.currentMissionTable.missionMapId;
				
				// The enemy side is a throwaway PlayerData with int.MaxValue as its id, linked
				// back to the player below.
				myPlayerData.enemyPlayerData = new PlayerData(int.MaxValue, false);
				_listCDefenseMissionWave = new List<DefenseMissionWave>();
				_listCDefenseMissionWave = MissionTable.instance.defenseMissionTables[missionId].defenseMissionWaveList;
				
				_waveRewardList.Clear();
				foreach(DefenseMissionWave defenseMissionWave in this._listCDefenseMissionWave)
				{
					for (int i = 0; i < defenseMissionWave.count; i++)
					{
						myPlayerData.enemyPlayerData.troopData.CreateNewTroopObject(defenseMissionWave.troopProductTable, false, false, Vector3.zero, false, true);
					}
					
					if (!_waveRewardList.ContainsKey(defenseMissionWave.wave))
					{
						var defenseReward = new DefenseReward();
						defenseReward.gold = defenseMissionWave.goldReward;
						defenseReward.nectar = defenseMissionWave.nectarReward;
						defenseReward.heroExpStones = new Dictionary<string, int>();
						defenseReward.heroExpStones = defenseMissionWave.heroExpStones;
												
						_waveRewardList.Add(defenseMissionWave.wave, defenseReward);
					}
				}
			}
			else
			{
				myPlayerData.enemyPlayerData = new PlayerData(int.MaxValue, false);
				_listCDefenseMissionWave = new List<DefenseMissionWave>();
				_listCDefenseMissionWave = MissionTable.instance.defenseMissionTables[DEFAULT_MISSION_ID].defenseMissionWaveList;
				
				foreach(DefenseMissionWave defenseMissionWave in this._listCDefenseMissionWave)
				{
					for (int i = 0; i < defenseMissionWave.count; i++)
					{
						myPlayerData.enemyPlayerData.troopData.CreateNewTroopObject(defenseMissionWave.troopProductTable, false, false, Vector3.zero, false, true);
					}
				}
			}

			// The HP of the whole enemy pool is the denominator for waveHpDestroyedRate.
			// remainingWaveTotalHp starts equal to it and drops as enemies die.
			waveTotalHp = 0;
			
			foreach(TroopObject troopObject in this.myPlayerData.enemyPlayerData.troopData.troopObjects)
			{
				waveTotalHp += troopObject.hp;
			}
			
			remainingWaveTotalHp = waveTotalHp;

			// This relies on the last row carrying the highest wave number.
			_totalWaveCount = this._listCDefenseMissionWave[this._listCDefenseMissionWave.Count - 1].wave + 1;
			
			if (_listCDefenseMissionWave[0] != null)
			{
				_waveType = _listCDefenseMissionWave[0].waveType;
			}

			// The two PlayerData objects point at each other before ArrangeData and
			// ResetGamePlayData run on the enemy side.
			myPlayerData.enemyPlayerData.enemyPlayerData = myPlayerData;
			myPlayerData.enemyPlayerData.ArrangeData();
			myPlayerData.enemyPlayerData.ResetGamePlayData();
		}

		private IEnumerator ActivateInterval()
		{
			// 메모리 및 임시 데이터 정리
			GameQualityTable.GameQuailityRecord gameQuality = GameQualityTable.instance.GetGameQualityRecordByType(Settings.instance.gameQualityType);
			// Invisible windows are destroyed before loading on low-spec devices or when quality
			// settings ask for it.
			if (JWWW.instance.myIni.lowSpec || gameQuality.clearWindowPopup || Main.instance.clearWindowPopup)
			{
				PopupManager.instance.DestroyInvisibleWindows();
				WindowManager.instance.DestroyInvisibleWindows();
			}
			
			yield return null;

			this.state = StateType.NORMAL;

			myPlayerData.heroData.attackHeroList.Clear();
			// Heroes chosen for battle are paired with hero temples. A hero with no current temple
			// takes the first free one from the list, and that temple is removed so no two heroes
			// share it. A hero left without a temple keeps no defenseBgObject and is later placed
			// at the origin.
			List<BgHeroTemple> bgHeroTempleList = myPlayerData.bgData.GetBgHeroTempleList(Main.instance.myPlayerDataManager.attackHeroList);

			for (int i = 0; i < Main.instance.myPlayerDataManager.attackHeroList.Count; i++)
			{
				HeroObject heroObject = myPlayerData.heroData.GetHeroObjectByHeroID(Main.instance.myPlayerDataManager.attackHeroList[i]);
				BgHeroTemple bgHeroTemple = null;
				
				if (heroObject.currentBgHeroTemple == null)
				{
					if (bgHeroTempleList.Count > 0)
					{
						bgHeroTemple = bgHeroTempleList.ElementAt(0);
						bgHeroTempleList.RemoveAt(0);
					}

					if (bgHeroTemple != null)
					{
						heroObject.defenseNearRange = bgHeroTemple.bgProductTable.nearRange;
						heroObject.defenseAttackRange = bgHeroTemple.bgProductTable.attackRange;
						heroObject.defenseBgObject = bgHeroTemple;
					}
				}
				
				myPlayerData.heroData.attackHeroList.Add(heroObject);
			}
			
			// This is the same list instance as heroData.attackHeroList, not a copy.
			heroObjectsInHeroTemple = myPlayerData.heroData.attackHeroList;

			yield return this.StartCoroutine(NguiController.instance.SetLoadingProgress(20f));

			// Starting experience is recorded once per hero id, before any rewards are applied.
			foreach (HeroObject heroObject in heroObjectsInHeroTemple)
			{
				if (!this.deployedHeroObjectExp.ContainsKey(heroObject.id))
				{
					this.deployedHeroObjectExp.Add(heroObject.id, heroObject.exp);
				}
			}
			
			if (this.currentMissionTable.useTroop)
			{
				foreach (KeyValuePair<TroopType, int> pair in myPlayerData.troopData.undeployedTroopTypeCounts)
				{
					// Donation troops are left out of the manual counts because
					// SetupDonationTroops places them automatically.
					if (pair.Key == TroopType.DONATION)
					{
						// 길드서포트 미션의 경우 부대 준비화면에서 선택한 서포트 부대를 자동으로 배치해준다.
					}
					else
					{
						this.troopCounts.Add(pair.Key, pair.Value);
						this.troopLevels.Add(pair.Key, myPlayerData.troopData.GetCurrentLevelTroopProductTable(pair.Key).level);
					}
				}

				this.SetupTrojanHorse(null);
				// 길드서포트 부대를 자동으로 배치해준다.
				this.SetupDonationTroops();
			}
			
			Main.instance.quarterMapSubController.Activate(
				null,
				ConfigDataTable.instance.scrollMinX,
				ConfigDataTable.instance.scrollMaxX,
				ConfigDataTable.instance.scrollMinZ,
				ConfigDataTable.instance.scrollMaxZ
				);
			
			CreateScenery(this.sceneryResourcePath);
			
			CreateJEffect();
			CreateAudioController();
			
			yield return this.StartCoroutine(NguiController.instance.SetLoadingProgress(60f));
			
			CreateAllBgObjectGo();
			// Player troop deaths go to OnDeathMyTroop. Enemy troop deaths go through
			// OnDeathEnemyTroop to CheckGameOver, which drives wave HP and the win check.
			CreateTroopObjectGo(new CallbackTroopObjectDelegate(OnDeathMyTroop), newIntroText => OnDeathEnemyTroop(newIntroText));
			
			yield return this.StartCoroutine(NguiController.instance.SetLoadingProgress(70f));
			
			CreateHeroShot();
			CreateTroopShot();
			CreateBgShot();
			CreateHeroObjectGo();
			
			yield return this.StartCoroutine(NguiController.instance.SetLoadingProgress(80f));
			
			yield return this.StartCoroutine(NguiController.instance.SetLoadingProgress(100f));
			
			// Enabling the component lets Unity resume per-frame updates now that the scene
			// objects exist.
			enabled = true;
			
			yield return this.StartCoroutine(CreateDefenseUI());
			
			Main.instance.gameModeLoadingState = Main.GameModeLoadingState.LOAD_COMPLETE;
			
			// The white fade takes 0.5 seconds, and the 0.51-second wait lets it finish before the
			// loading HUD is removed.
			GUI.WhiteInOut.WhiteInOut.instance.WhiteOut(0.5f);
			yield return new WaitForSeconds(0.51f);
			
			yield return this.StartCoroutine(NguiController.instance.DeactivateLoadingHud());
			
			yield return this.StartCoroutine(ResourceManager.instance.UnloadUnusedAssets());

			this._totalDefenses = 0;
			// Defenses under upgrade are excluded, which matches the recount done in
			// CheckGameOver.
			IEnumerable<Player.Bg.BgObject> bgObjects = myPlayerData.bgData.GetBgObjectsByCategory(Player.Bg.BgTargetCategoryType.DEFENSE);
			foreach (Player.Bg.BgDefense bgDefense in bgObjects)
			{
				if (!bgDefense.isBeingUpgraded)
				{
					this._totalDefenses++;
				}
			}
			this._totalAliveDefenses = this._totalDefenses;
			_defenseHud.destroyedRateLabel.text = _totalAliveDefenses + " / " + _totalDefenses;

			GUI.WhiteInOut.WhiteInOut.instance.WhiteIn(1f);
			
			if (Settings.instance.music && !AudioController.IsPlaying("AttackMusic"))
			{
				AudioController.PlayMusic("AttackMusic", Settings.instance.musicVolume);
			}

			if (Main.instance.myPlayerDataManager.isTutorialComplete)
			{
				JGUI.instance.isGameInputAllowed = true;
			}

			// Each special defense play counts toward the PLAYHELLGATE daily mission, once per
			// activation.
			if (this.currentMissionTable.missionType == MissionType.SPECIAL_DEFENSE)
			{
				Main.instance.myPlayerDataManager.playerData.dailyMissionData.AddDailyMissionCount(Player.DailyMission.DailyMissionType.PLAYHELLGATE, 1);
			}
		}
		
		public void Deactivate()
		{
			// Clears the global references to this battle and disables updates. Clearing
			// TimerManager also drops the time-limit timer.
			Main.instance.gameModeLoadingState = Main.GameModeLoadingState.NONE;
			Main.instance.currentBattleController = null;
			Main.instance.myPlayerDataManager.playerData.enemyPlayerData = null;
			this.enabled = false;
			
			currentMissionTable = null;
			
			_nectarCollectEffectList.Clear();

			TimerManager.instance.Clear();
			
			GameQualityTable.GameQuailityRecord gameQuality = GameQualityTable.instance.GetGameQualityRecordByType(Settings.instance.gameQualityType);
			// Whether the HUD object is destroyed on exit depends on the quality record or a
			// global flag.
			if (gameQuality.clearHud || Main.instance.clearHud)
			{
				var targetHud = GetHud();
				if (targetHud != null && targetHud.gameObject != null)
				{
					Object.Destroy(targetHud.gameObject);
				}
			}
		}

		/// <summary>
		/// Server callback: on OK it hides the progress dialog and opens build mode with the
		/// returned data. On any error it returns and leaves the dialog as it is.
		/// </summary>
		public void ResponseReadAll(ServerErrorType errorType, Dictionary<string, object> dicData)
		{
			if (errorType != ServerErrorType.OK)
			{
				return;
			}

			NguiController.instance.HideProgressDialog();

			var buildController = Main.instance.buildController;
			buildController.Activate(dicData, true);
		}
		
		//-------------------------------------------------------------------------
		public override void DestroyAll(bool refreshMode = false)
		{
			// ChangeAniStateBattleEnd must run before Init, because it still needs
			// currentMissionTable to pick the attacker and defender data.
			base.DestroyAll(refreshMode);

			ChangeAniStateBattleEnd();

			this.Init();
		}

		/// <summary>
		/// Puts every troop, hero and attackable building on both sides into the idle (or end)
		/// animation, then runs the base CheckDefense.
		/// </summary>
		protected override void ChangeAniStateBattleEnd(bool isIdle = true)
		{
			GetAttacker().troopData.ChangeIdleAllTroop(isIdle);
			GetAttacker().heroData.ChangAniStateIdleAllHero(false, isIdle);

			GetDefender().troopData.ChangeIdleAllTroop(isIdle);
			GetDefender().heroData.ChangAniStateIdleAllHero(false, isIdle);
			GetDefender().bgData.ChangeIdleAllAttackableBg(isIdle);
			CheckDefense();
		}
		
		//-------------------------------------------------------------------------
		public override void Exit(Main.GameModeType gameMode, object arg = null)
		{
			// Setting LOSE before the coroutine starts stops DeploySubWaveInterval from spawning
			// further troops during teardown.
			this.state = StateType.LOSE;
			this.uiMode = UIModeType.EXITING;
			
			this.StartCoroutine(this.ExitInterval(gameMode, arg));
		}
		
		/// <summary>
		/// After a common teardown, this activates the controller for the requested mode. BUILD
		/// accepts an optional PLAYER_DATA and IS_ZOOM (zoom defaults to true) and falls back to
		/// serializing the current player data. ATTACK_MISSION and DEFENSE_MISSION build a
		/// BattleParam from the argument dictionary. Any other mode activates nothing after the
		/// teardown.
		/// </summary>
		private IEnumerator ExitInterval(Main.GameModeType gameMode, object argument)
		{
			yield return this.StartCoroutine(NguiController.instance.ActivateLoadingHud(NguiController.LoadingType.BUILD, 0, true));
			
			WindowManager.instance.PopAllWindow();
			
			DestroyAll();
			Deactivate();

			Main.instance.quarterMapSubController.Deactivate();
			
			yield return this.StartCoroutine(NguiController.instance.SetLoadingProgress(10f));
			
			switch (gameMode)
			{
			case Main.GameModeType.BUILD:
			{
				Dictionary<string, object> buildPlayerData = null;
				bool isUseZoom = true;
				
				if(argument != null)
				{
					var dic = argument as Dictionary<string, object>; 
					
					if(dic != null)
					{
						if (dic.ContainsKey("PLAYER_DATA"))
						{
							buildPlayerData = dic.GetObject<string, object>("PLAYER_DATA") as Dictionary<string, object>;
						}
						
						if (dic.ContainsKey("IS_ZOOM"))
						{
							isUseZoom = dic.GetBool<string, object>("IS_ZOOM");
						}
					}
				}
				
				if (buildPlayerData == null)
				{
					buildPlayerData = Main.instance.myPlayerDataManager.playerData.Serialize();
				}
				
				Main.instance.buildController.Activate(buildPlayerData, isUseZoom);
				break;
			}
			case Main.GameModeType.ATTACK_MISSION:
			{
				var dataset = argument as Dictionary<string, object>;
				Dictionary<string, object> attackerPlayerData = null;
				
				if (dataset.ContainsKey("PLAYER_DATA"))
				{
					attackerPlayerData = dataset.GetObject<string, object>("PLAYER_DATA") as Dictionary<string, object>;
				}
				
				MissionCommonTable missionInfoTable = null;
				
				if (dataset.ContainsKey("MISSION_INFO_TABLE"))
				{
					missionInfoTable = dataset.GetObject<string, object>("MISSION_INFO_TABLE") as MissionCommonTable;
				}
				
				BattleParam param = new BattleParam();
				
				if (attackerPlayerData == null)
				{
					attackerPlayerData = Main.instance.myPlayerDataManager.playerData.Serialize();
				}
				
				param.playerData = attackerPlayerData;
				param.missionTable = missionInfoTable;
				
				Main.instance.attackController.Activate(param);
				break;
			}
			case Main.GameModeType.DEFENSE_MISSION:
			{
				var dataset = argument as Dictionary<string, object>;
				
				Dictionary<string, object> myPlayerDataset = null;
				
				if(dataset.ContainsKey("PLAYER_DATA") == true)
				{
					myPlayerDataset = dataset.GetObject<string, object>("PLAYER_DATA") as Dictionary<string, object>;
				}
				
				MissionCommonTable missionCommonTable = null;
				
				if(dataset.ContainsKey("MISSION_INFO_TABLE") == true)
				{
					missionCommonTable = dataset.GetObject<string, object>("MISSION_INFO_TABLE") as MissionCommonTable;
				}
				
				BattleParam param = new BattleParam();
				param.playerData = myPlayerDataset;
				param.missionTable = missionCommonTable;
				
				Main.instance.defenseMissionController.Activate(param);
				break;
			}
			}
		}
		
		/// <summary>
		/// Used by Close. It always returns to build mode and, unlike the other overload, also
		/// clears pending popups.
		/// </summary>
		private IEnumerator ExitInterval(object argument = null)
		{
			yield return this.StartCoroutine(NguiController.instance.ActivateLoadingHud(NguiController.LoadingType.BUILD, 0, true));
			
			WindowManager.instance.PopAllWindow();
			PopupManager.instance.Clear();
			
			DestroyAll();
			Deactivate();

			Main.instance.quarterMapSubController.Deactivate();
			
			yield return this.StartCoroutine(NguiController.instance.SetLoadingProgress(10f));
			
			Dictionary<string, object> buildPlayerData = null;
			bool isUseZoom = true;
			
			if(argument != null)
			{
				var dic = argument as Dictionary<string, object>; 
				
				if(dic != null)
				{
					if (dic.ContainsKey("PLAYER_DATA"))
					{
						buildPlayerData = dic.GetObject<string, object>("PLAYER_DATA") as Dictionary<string, object>;
					}
					
					if (dic.ContainsKey("IS_ZOOM"))
					{
						isUseZoom = dic.GetBool<string, object>("IS_ZOOM");
					}
				}
			}
			
			if (buildPlayerData == null)
			{
				buildPlayerData = Main.instance.myPlayerDataManager.playerData.Serialize();
			}
			
			Main.instance.buildController.Activate(buildPlayerData, isUseZoom);
		}
		

		//-------------------------------------------------------------------------
		private void CreateHeroObjectGo()
		{
			// Each hero spawns facing 180 degrees at 1.5 scale, with CheckGameOver as its death
			// callback. It is then moved 2 units toward negative z from its temple's centre and
			// switched to LOST_TARGET so it starts looking for enemies. Finally it is registered
			// with trackMap under its own side.
			foreach (HeroObject heroObject in this.heroObjectsInHeroTemple)
			{
				var targetScale = new Vector3(1.5f, 1.5f, 1.5f);
				var heroGo = heroObject.CreateHeroGo(Vector3.zero, Quaternion.Euler(0, 180, 0), targetScale, new CallbackHeroObjectDelegate(this.CheckGameOver), false, false);
				
				myPlayerData.heroData.DeployHero(heroObject);
				CreateHeroAudioController(heroObject);
				CreateActiveSkillAudioController(heroObject);
				CreateDefenseSkillAudioController(heroObject);
				
				BgObject bgObject = heroObject.defenseBgObject;
				CompHeroObject compHeroObject = heroGo.GetComponent<CompHeroObject>();
				
				if (bgObject != null)
				{
					compHeroObject.transform.localPosition = bgObject.compBgObject.centerPoint - Vector3.forward * 2f;
					compHeroObject.cachedTempleCenterPoint = bgObject.compBgObject.centerPoint;
				}
				else
				{
					compHeroObject.transform.localPosition = Vector3.zero;
					compHeroObject.cachedTempleCenterPoint = Vector3.zero;
				}
				
				compHeroObject.fsm.PerformTransition(Player.Hero.FSM.HeroTransitionType.LOST_TARGET, true);
				trackMap.RegisterUnit(heroObject.compHeroObject, heroObject.compHeroObject.isAttacker);
			}
		}
		
		private void CreateAllBgObjectGo()
		{
			// Building deaths also go to CheckGameOver, which handles defenses, the town hall and
			// walls.
			myPlayerData.bgData.CreateAllBgObjectGo(this.CheckGameOver);
		}
		
		//-------------------------------------------------------------------------
		private void OnDestroy()
		{
			// Drops the HUD reference when the component is destroyed.
			_defenseHud = null;
		}
		
		//-------------------------------------------------------------------------
		protected override void UpdateNormalMode()
		{
		}
		
		protected override void UpdateBattleMode()
		{
			// Once everything is deployed, no further waves are started or ended here; the final
			// outcome then comes from the death callbacks, time limit or retreat.
			base.UpdateBattleMode();
			
			if (_isAllDeployed)
			{
				return;
			}
			
			this.UpdateWave();
		}
		
		public int gold
		{
			get { return _gold.value; }
			set { _gold.value = value; }
		}

		public int currentWave
		{
			get { return _currentWave.value; }
			private set { _currentWave.value = value; }
		}

		public float waveStartTime
		{
			get { return _waveStartTime; }
		}
		
		/// <summary>
		/// PREPARE_NEXT_WAVE starts the next wave number, PLAYING deploys its sub-waves and detects
		/// its end, and END waits for PrepareNextWave, normally called back by the HUD.
		/// </summary>
		private void UpdateWave()
		{
			switch(_waveState)
			{
				case WaveState.PREPARE_NEXT_WAVE:
				{
					this._waveStartTime = Time.time;
					int nextWave = ++this.currentWave;
					
					// 현재의 웨이브 번호에 해당하는 웨이브가 첫 번째로 나오는 순서(인덱스)를 구한다.
					int waveListIndexToStart = nextWave;
					// The search runs forward from the current index. With rows [w0 c5, w0 c3, w1
					// c4], preparing wave 1 after wave 0 finds index 2. If no row carries the next
					// wave number, every wave has been played.
					int startingIndex = -1;
					for (int i = this._currentWaveListIndex; i < this._listCDefenseMissionWave.Count; i++)
					{
						if (this._listCDefenseMissionWave[i].wave == waveListIndexToStart)
						{
							startingIndex = i;
							break;
						}
					}
					
					if (startingIndex > -1 && startingIndex < this._listCDefenseMissionWave.Count)
					{
						this._currentWaveListIndex = startingIndex;
						
						// Table seconds are converted to milliseconds, and an existing limit timer
						// is replaced. If the limit expires, OnTimeLimit ends the battle as a
						// loss.
						if (this._listCDefenseMissionWave[this._currentWaveListIndex].timeLimit > 0)
						{
							SetTimeLimit((long)(this._listCDefenseMissionWave[this._currentWaveListIndex].timeLimit * 1000));
						}
						
						if (this._currentWaveAttackerTroopInfo == null)
						{
							this._currentWaveAttackerTroopInfo = new WaveTroopInfo();
						}
						
						if (this._currentWaveAttackerTroopInfo != null)
						{
							// Sums the counts of the contiguous rows of this wave: 5 + 3 = 8 for
							// wave 0 in the example above. The alive count starts at the same
							// value and CheckGameOver decrements it.
							this._currentWaveAttackerTroopInfo.aliveTroopCount = this._currentWaveAttackerTroopInfo.totalTroopCount = 0;
							
							for (int i = startingIndex; i < this._listCDefenseMissionWave.Count; i++)
							{
								if (_listCDefenseMissionWave[i].wave == waveListIndexToStart)
								{
									this._currentWaveAttackerTroopInfo.totalTroopCount += this._listCDefenseMissionWave[i].count;
								}
								else
								{
									break;
								}
							}
							
							this._currentWaveAttackerTroopInfo.aliveTroopCount = this._currentWaveAttackerTroopInfo.totalTroopCount;
						}

						_deadHeroesDuringWave.Clear();
						_deadTroopsDuringWave.Clear();
						
						// The state switches to PLAYING before the HUD is told about the new wave.
						this.PlayWave();
						
						if (_defenseHud != null)
						{
							this._defenseHud.OnWaveChanged(_listCDefenseMissionWave[this._currentWaveListIndex]);
						}
					}
					else
					{
						this._isAllDeployed = true;
					}
					
					break;
				}
				// If the row at the current index already belongs to a later wave, every sub-wave
				// of the current wave has been deployed and only the end conditions are checked.
				// Otherwise the current row is deployed once its time offset has passed.
				case WaveState.PLAYING:
				{
					// 웨이브가 끝났는지 확인
					if (this._listCDefenseMissionWave[this._currentWaveListIndex].wave > currentWave) // 다음 웨이브
					{
						if (this._waveType == DefenseWaveType.TIME)
						{
							// The previous row is the last sub-wave of the current wave, and its
							// lifeTime bounds how long a TIME wave lasts.
							int checkWaveListIndex = this._currentWaveListIndex - 1;
							
							if (Time.time - this._waveStartTime >= this._listCDefenseMissionWave[checkWaveListIndex].lifeTime)
							{
								this.StopWave();
								//---------------------------
								if (_defenseHud != null)
								{
									// The HUD shows the end of the wave and calls PrepareNextWave
									// when the next wave should start; without a HUD the next wave
									// is prepared immediately.
									this._defenseHud.OnWaveEnd(
										this._listCDefenseMissionWave[checkWaveListIndex],
										new BaseDefenseHud.StartNextWaveDelegate(this.PrepareNextWave)
										);
								}
								else
								{
									this.PrepareNextWave();
								}
								return;
							}
						}
						
						// Both counts cover every enemy deployed so far, so this holds only when
						// all deployed enemies are dead. The greater-than-zero check keeps a wave
						// from ending before anything has spawned.
						if ((this.myPlayerData.enemyPlayerData.troopData.deployedTroopObjectCount > 0) &&
								 (this.myPlayerData.enemyPlayerData.troopData.deployedTroopObjectCount == this.myPlayerData.enemyPlayerData.troopData.deadTroopObjectCount))
						{
							this.StopWave();

							// Logs the finished wave for special defense missions (this returns
							// early for other types) and records it as the last won wave.
							CreateSpecialMissionActionLog(currentWave);

							_lastWonWaveTable = this._listCDefenseMissionWave[this._currentWaveListIndex - 1];
							//---------------------------
							if (_defenseHud != null)
							{
								this._defenseHud.OnWaveEnd(
									this._listCDefenseMissionWave[this._currentWaveListIndex - 1],
									new BaseDefenseHud.StartNextWaveDelegate(this.PrepareNextWave)
									);
							}
							else
							{
								this.PrepareNextWave();
							}
							return;
						}
					}
					else
					{
						// A row's time is its offset in seconds from the wave start. A row with
						// time 5 deploys on the first frame after more than 5 seconds have passed.
						if (Time.time - this._waveStartTime > this._listCDefenseMissionWave[this._currentWaveListIndex].time)
						{
							if (this._listCDefenseMissionWave[this._currentWaveListIndex].wave == currentWave)
							{
								this.DeploySubWave(this._listCDefenseMissionWave[this._currentWaveListIndex]);
								this._currentWaveListIndex++;
							}

							// After the last row is deployed, UpdateWave stops running, so the
							// final wave's end is detected in CheckGameOver rather than in the
							// PLAYING branch.
							if (this._currentWaveListIndex == this._listCDefenseMissionWave.Count)
							{
								this._isAllDeployed = true;
								return;
							}
						}
					}
					
					break;
				}
				case WaveState.END:
				{
					break;
				}
			}
		}

		/// <summary>
		/// Passed to the HUD as a delegate so that the HUD decides when the next wave begins.
		/// </summary>
		private void PrepareNextWave()
		{
			this._waveState = WaveState.PREPARE_NEXT_WAVE;
		}
		
		private void PlayWave()
		{
			this._waveState = WaveState.PLAYING;
		}

		private void StopWave()
		{
			this._waveState = WaveState.END;
		}

		private void DeploySubWave(DefenseMissionWave defenseMissionWave)
		{
			this.StartCoroutine(this.DeploySubWaveInterval(defenseMissionWave));
		}
		
		/// <summary>
		/// Spawns the row's troops one by one with DEPLOY_INTERVAL between them. Units that come up
		/// while the state is not BATTLE are skipped without waiting, and a failed spawn ends the
		/// coroutine early, skipping the retarget step. Afterwards, any living player troop without
		/// a target is sent to LOST_TARGET so it picks up the new enemies.
		/// </summary>
		private IEnumerator DeploySubWaveInterval(DefenseMissionWave defenseMissionWave)
		{
			for (int i = 0; i < defenseMissionWave.count; i++)
			{
				if (this.state == StateType.BATTLE)
				{
					// Takes an undeployed enemy of the row's troop type from the pool built in
					// SetupWaveData.
					TroopObject troopObject = myPlayerData.enemyPlayerData.troopData.DeployTroopObject(defenseMissionWave.troopProductTable.troopResourceTable.troopType);
					
					Vector3 pos = this.RandomizeDeployPosition(defenseMissionWave);
					
					if (this.CreateTroopGoWithEffect(troopObject, pos))
					{
						yield return new WaitForSeconds(DEPLOY_INTERVAL);
					}
					else
					{
						yield break;
					}
				}
			}
			
			if (myPlayerData.troopData.deployedTroopObjectCount > 0)
			{
				foreach(TroopObject troopObject in myPlayerData.troopData.deployedTroopObjects)
				{
					if(troopObject.isAlive == true && troopObject.compTroopObject.targetObject == null)
					{
						troopObject.compTroopObject.fsm.PerformTransition(TroopTransitionType.LOST_TARGET, true);
					}
				}
			}
		}
		
		/// <summary>
		/// Edge sectors on the left and right spread along z by up to half a third of the map
		/// height, and top and bottom sectors spread along x. The row's random value then adds a
		/// further offset, and the result is clamped to the deploy bounds. For LEFT_CENTER on the
		/// 44 by 44 example, the base z is -21.5, the spread is ±7 and random 2 adds ±2, so z falls
		/// in [-30.5, -12.5], which is inside [-42, -1].
		/// </summary>
		private Vector3 RandomizeDeployPosition(DefenseMissionWave defenseMissionWave)
		{
			Vector3 finalDeployPosition = this.deploySectorList[defenseMissionWave.deploySector];
			
			var isHorizontal = false;
			if (defenseMissionWave.deploySector == DeploySector.LEFT_TOP ||
				defenseMissionWave.deploySector == DeploySector.LEFT_CENTER ||
				defenseMissionWave.deploySector == DeploySector.LEFT_BOTTOM ||
				defenseMissionWave.deploySector == DeploySector.RIGHT_TOP ||
				defenseMissionWave.deploySector == DeploySector.RIGHT_CENTER ||
				defenseMissionWave.deploySector == DeploySector.RIGHT_BOTTOM)
			{
				isHorizontal = true;
			}
			
			if (isHorizontal)
			{
				var halfOfVerticalDistance = VERTICAL_DISTANCE * 0.5f;
				finalDeployPosition.z += Random.Range(-halfOfVerticalDistance, halfOfVerticalDistance);
			}
			else
			{
				var halfOfHorizontalDistance = HORIZONTAL_DISTANCE * 0.5f;
				finalDeployPosition.x += Random.Range(-halfOfHorizontalDistance, halfOfHorizontalDistance);
			}
			
			var randomBoost = Random.Range(-defenseMissionWave.random, defenseMissionWave.random);
			
			if (isHorizontal)
			{
				finalDeployPosition.z = Mathf.Clamp(finalDeployPosition.z + randomBoost, BOTTOM, TOP);
			}
			else
			{
				finalDeployPosition.x = Mathf.Clamp(finalDeployPosition.x + randomBoost, LEFT, RIGHT);
			}
			
			return finalDeployPosition;
		}
		
		/// <summary>
		/// Lowered by each killed enemy's table HP in CheckGameOver.
		/// </summary>
		public float remainingWaveTotalHp
		{
			get; private set;
		}
		
		/// <summary>
		/// Fraction from 0 to 1 of the enemy pool's HP destroyed. With a total of 1000 and 250
		/// remaining, it returns 0.75; with no enemy HP it returns 0 to avoid dividing by zero.
		/// </summary>
		public float waveHpDestroyedRate
		{
			get
			{
				if (waveTotalHp > 0)
				{
					return 1 - (remainingWaveTotalHp / waveTotalHp);
				}
				
				return 0;
			}
		}
		
		/// <summary>
		/// Retreating still counts as a win when IsMissionSuccess holds, for example a DEFENSE
		/// mission that has already reached the one-star destroy rate.
		/// </summary>
		public void Retreat()
		{
			this.StopWave();
			
			if (this.IsMissionSuccess())
			{
				this._winBattle = true;
			}
			else
			{
				this._winBattle = false;
			}

			this.EndBattle(null);
		}
		
		/// <summary>
		/// Shared death callback for enemy troops, heroes and buildings. An enemy death updates the
		/// wave's alive count, the HUD, the destroyed HP and the scaled rewards, and ends the
		/// battle as a win once the whole enemy pool is deployed and dead. Hero and building deaths
		/// only set isGameOver, and the final outcome is then decided by IsMissionSuccess.
		/// </summary>
		private void CheckGameOver(object destroyedObject)
		{
			if (destroyedObject is Player.Troop.TroopObject)
			{
				if (_currentWaveAttackerTroopInfo != null)
				{
					_currentWaveAttackerTroopInfo.aliveTroopCount--;
					
					if (_defenseHud != null)
					{
						this._defenseHud.OnTroopInfoChanged(_currentWaveAttackerTroopInfo.aliveTroopCount);
					}
				}
				
				Player.Troop.TroopObject defensorTroopObject = destroyedObject as Player.Troop.TroopObject;
				
				// Subtracts the troop table's HP rather than the object's current hp field.
				remainingWaveTotalHp -= defensorTroopObject.troopProductTable.hp;
				
				if (Main.instance.gameMode == Main.GameModeType.DEFENSE_MISSION && this.currentMissionTable.missionType == MissionType.DEFENSE)
				{
					PlayEffectCollectGold(defensorTroopObject);
					PlayEffectCollectNectar(defensorTroopObject);
				}
				
				if (this._goldRewardLeft != null)
				{
					// These values are overwritten rather than accumulated, because the rate is
					// already cumulative. For example, 500 gold left times a rate of 0.75 gives
					// 375.
					this.acquiredGold = (int)(this._goldRewardLeft.count * this.waveHpDestroyedRate);
				}
				
				if (this._nectarRewardLeft != null)
				{
					this.acquiredNectar = (int)(this._nectarRewardLeft.count * this.waveHpDestroyedRate);
				}
				
				if (this._aetherRewardLeft != null)
				{
					this.acquiredAether = (int)(this._aetherRewardLeft.count * this.waveHpDestroyedRate);
				}
				
				if (this.IsDeployedEnemyTroopAllDead())
				{
					// The last deployed row belongs to the final wave, which becomes the last won
					// wave.
					_lastWonWaveTable = this._listCDefenseMissionWave[this._currentWaveListIndex - 1];
					
					this._winBattle = true;
					this.EndBattle(null);
				}
				
				return;
			}
			else
			{
				bool isGameOver = false;
				
				if (destroyedObject is Player.Hero.HeroObject)
				{
					if (this.currentMissionTable.missionType == MissionType.DEFENSE)
					{
						if (this.IsDefenseMissionGameOver())
						{
							isGameOver = true;
						}
					}
					
					// Dead heroes are recorded by id for the current wave; Dictionary.Add throws
					// if the same id is added twice in one wave.
					_deadHeroesDuringWave.Add((destroyedObject as HeroObject).id, (destroyedObject as HeroObject));

					if (this.currentMissionTable.missionType == MissionType.SPECIAL_DEFENSE)
					{
						_defenseHud.OnHeroKilled(destroyedObject as HeroObject);
					}
				}
				
				if (destroyedObject is BgObject)
				{
					var tempBgObject = destroyedObject as BgObject;
					
					if (tempBgObject.bgTargetCategory == BgTargetCategoryType.DEFENSE)
					{
						// Alive defenses are recounted from scratch, with the same upgrade filter
						// used for the total, so the HUD label stays consistent.
						this._totalAliveDefenses = 0;
						
						IEnumerable<BgObject> bgObjects = myPlayerData.bgData.GetBgObjectsByCategory(BgTargetCategoryType.DEFENSE);
						foreach (BgDefense bgDefense in bgObjects)
						{
							if (!bgDefense.isBeingUpgraded && bgDefense.isAlive)
							{
								this._totalAliveDefenses++;
							}
						}
						_defenseHud.destroyedRateLabel.text = _totalAliveDefenses + " / " + _totalDefenses;
					}
					
					// A special defense is lost only when every building is gone. Other missions
					// also end when the town hall falls or IsDefenseMissionGameOver holds.
					if (this.currentMissionTable.missionType == MissionType.SPECIAL_DEFENSE)
					{
						if(this.myPlayerData.bgData.IsAllBgObjectsDestroyed == true)
						{
							isGameOver = true;
						}
					}
					else
					{
						if (tempBgObject.bgType == BgType.TOWNHALL)
						{
							isGameOver = true;
						}

						if (this.IsDefenseMissionGameOver())
						{
							isGameOver = true;
						}
					}

					var bgWall = destroyedObject as BgWall;
					if (bgWall != null)
					{
						ArrangeDestroyedWall(bgWall);
					}
				}
				
				// Reaching game over does not decide the outcome; a DEFENSE mission that has
				// destroyed enough enemy HP still counts as won.
				if(isGameOver == true)
				{
					if (this.IsMissionSuccess())
					{
						this._winBattle = true;
					}
					else
					{
						this._winBattle = false;
					}

					this.EndBattle(null);
				}
			}
		}
		
		/// <summary>
		/// Every condition must hold: all deployed heroes are dead (trivially true when none were
		/// deployed, since 0 == 0), no counted defense is alive, and every player troop is deployed
		/// and dead.
		/// </summary>
		private bool IsDefenseMissionGameOver()
		{
			if (myPlayerData.heroData.deadHeroObjectCount == myPlayerData.heroData.deployedHeroObjectCount &&
				this._totalAliveDefenses <= 0 &&
				myPlayerData.troopData.isAllTroopObjectsDeployed &&
				myPlayerData.troopData.isAllDeployedTroopObjectsDead)
			{
				return true;
			}
			
			return false;
		}
		
		public override void OnDeathMyTroop(object destroyedObject)
		{
			// Only the player's own HUMAN troops are counted; external troops are ignored here.
			if (destroyedObject is TroopObject && (destroyedObject as TroopObject).troopRaceType == TroopRaceType.HUMAN && !(destroyedObject as TroopObject).isExternal)
			{
				// Only DEFENSE missions end on these deaths; SPECIAL_DEFENSE just records them for
				// the wave log.
				TroopObject defensorTroopObject = destroyedObject as TroopObject;
				_deadTroopsDuringWave.Add(defensorTroopObject.id, defensorTroopObject);
				deadTroopObjects.Add(defensorTroopObject);

				if (this.currentMissionTable.missionType == MissionType.DEFENSE && this.IsDefenseMissionGameOver())
				{
					if (this.IsMissionSuccess())
					{
						this._winBattle = true;
					}
					else
					{
						this._winBattle = false;
					}

					this.EndBattle(null);
				}
			}
		}
		
		public override void OnDeathEnemyTroop(object destroyedObject)
		{
			CheckGameOver(destroyedObject);
		}
		
		/// <summary>
		/// DEFENSE missions succeed on the destroyed HP percentage alone; with a one-star threshold
		/// of 50, a rate of 0.6 gives 60, which succeeds. Other types succeed only when the current
		/// wave is the final one and every enemy is deployed and dead.
		/// </summary>
		private bool IsMissionSuccess()
		{
			if (this.currentMissionTable.missionType == MissionType.DEFENSE)
			{
				return (this.waveHpDestroyedRate * 100 >= ConfigDataTable.instance.defenseMissionOneStarDestroyRate);
			}
			else if (this.IsFinalWave(this.currentWave) && this.IsDeployedEnemyTroopAllDead())
			{
				return true;
			}
			
			return false;
		}
		
		private bool IsDeployedEnemyTroopAllDead()
		{
			if (this.myPlayerData.enemyPlayerData.troopData.isAllTroopObjectsDeployed &&
				this.myPlayerData.enemyPlayerData.troopData.isAllDeployedTroopObjectsDead)
			{
				return true;
			}
			
			return false;
		}
		
		protected override bool Deploy(Vector3 worldPos)
		{
			// The troop UI refreshes only when the base class actually deployed a troop.
			if (base.Deploy(worldPos))
			{
				_defenseHud.UpdateTroopUI();
				
				return true;
			}

			return false;
		}
		
		protected override bool IsDeployAllowed()
		{
			// Manual deployment requires a mission table with useTroop. The position and tile
			// checks below accept any location, and GetDeployablePosFromPos returns the position
			// unchanged.
			if (this.currentMissionTable != null && this.currentMissionTable.useTroop)
			{
				return true;
			}
			
			return false;
		}
		
		protected override bool IsDeployAllowedAtPos(Vector3 worldPos)
		{
			return true;
		}
		
		protected override bool IsDeployAllowedAtTile(IntVector2 tilePos)
		{
			return true;
		}
		
		protected override TroopType GetDeployTroopType()
		{
			// The troop and product types come from the HUD's current selection, with NONE when no
			// HUD exists.
			if (_defenseHud != null)
			{
				return _defenseHud.deployTroopType;
			}
			
			return TroopType.NONE;
		}
		
		protected override Player.Product.ProductType GetDeployProductType()
		{
			if (_defenseHud != null)
			{
				return _defenseHud.deployProductType;
			}
			
			return Player.Product.ProductType.NONE;
		}
		
		public override PlayerData GetDefender()
		{
			// Both DEFENSE and SPECIAL_DEFENSE make the local player the defender; any other
			// mission type gives the base controller's normal attacker-defender mapping.
			if (this.currentMissionTable.missionType == MissionType.DEFENSE
				||
				this.currentMissionTable.missionType == MissionType.SPECIAL_DEFENSE)
			{
				return myPlayerData;
			}
			
			return myPlayerData.enemyPlayerData;
		}
		
		protected override PlayerData GetAttacker()
		{
			if (this.currentMissionTable.missionType == MissionType.DEFENSE
				||
				this.currentMissionTable.missionType == MissionType.SPECIAL_DEFENSE)
			{
				return myPlayerData.enemyPlayerData;
			}
			
			return myPlayerData;
		}
		
		protected override Vector3 GetDeployablePosFromPos(TroopType deployTroopType, Vector3 pos)
		{
			return pos;
		}

		protected override Vector3 GetWalkablePos(Vector3 pos)
		{
			return Main.instance.quarterMapSubController.GetWalkablePos(pos, true);
		}
		
		protected override bool IsAllDeployed()
		{
			// Refers to the local player's troops, not the enemy pool.
			return myPlayerData.troopData.isAllTroopObjectsDeployed;
		}
		
		/// <summary>
		/// Special defense wave report. It collects a Trojan horse flag, per-type death counts from
		/// this wave's recorded deaths, a guild troop flag, hero ids, traps first triggered since
		/// the last report, a percentage of this wave's attackers killed, and a time record that is
		/// filled only for the final wave. Intermediate waves are logged from UpdateWave; a wave in
		/// progress when the battle ends is logged from EndBattleCoroutine.
		/// </summary>
		private void CreateSpecialMissionActionLog(int wave)
		{
			if (this.currentMissionTable.missionType != MissionType.SPECIAL_DEFENSE)
			{
				return;
			}

			var actionType = Manager.ActionLogType.SPECIAL_MISSION_WAVE_END;

			var attackerTroopDieds = new Dictionary<string, object>();
			var attackerHeroList = new List<object>();
			var isUseTrojanHorse = false;
			var isUseGuildTroop = false;
			var getStarCount = 0;
			List<object> triggeredTrapIdList = null;
			
			string missionId = this.currentMissionTable.id;
			int missionWave = wave;
			
			attackerTroopDieds = new Dictionary<string, object>();
			TroopData transportTroopData = myPlayerData.troopData;
			
			if (this._isTrojanHorseActionLogAllowed)
			{
				// The loop stops at the first Trojan horse found, and the flag is consumed so
				// later waves do not report it again.
				foreach (TroopObject deployedTroopObject in transportTroopData.deployedTroopObjects)
				{
					if (deployedTroopObject.isExternal)
					{
						continue;
					}
					
					if (deployedTroopObject.isDonationTroop)
					{
						continue;
					}
					
					if (deployedTroopObject.troopType == TroopType.TROJANHORSE)
					{
						isUseTrojanHorse = true;
						this._isTrojanHorseActionLogAllowed = false;
						break;
					}
				}
			}
			
			// External, donation and Trojan horse troops are left out of the counts. Two dead
			// troops of the same type produce one entry with the value 2.
			foreach (KeyValuePair<string, TroopObject> pair in this._deadTroopsDuringWave)
			{
				TroopObject deployedTroopObject2 = pair.Value;
				
				if (deployedTroopObject2.isExternal)
				{
					continue;
				}
				
				if (deployedTroopObject2.isDonationTroop)
				{
					continue;
				}
				
				string troopObjectTroopTypeName = deployedTroopObject2.troopTypeName;
				
				if (deployedTroopObject2.troopType == TroopType.TROJANHORSE)
				{
					continue;
				}
				
				if (!deployedTroopObject2.isAlive)
				{
					if (attackerTroopDieds.ContainsKey(troopObjectTroopTypeName))
					{
						var count = System.Convert.ToInt32(attackerTroopDieds[troopObjectTroopTypeName]);
						attackerTroopDieds[troopObjectTroopTypeName] = ++count;
					}
					else
					{
						attackerTroopDieds.Add(deployedTroopObject2.troopTypeName, 1);
					}
				}
			}
			
			if (isDeployedDonationTroops)
			{
				if (this._isGuildTroopsActionLogAllowed)
				{
					this._isGuildTroopsActionLogAllowed = false;
					isUseGuildTroop = true;
				}
			}
			
			attackerHeroList = new List<object>();
			foreach (HeroObject heroObject in this.heroObjectsInHeroTemple)
			{
				attackerHeroList.Add(heroObject.id);
					
				// The sleep start of each hero's live object is stamped with the current server
				// time.
				if (this.myPlayerData.heroData.GetHeroObjectByHeroID(heroObject.id) != null)
				{
					this.myPlayerData.heroData.GetHeroObjectByHeroID(heroObject.id).sleepStartTime = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();
				}
			}
			
			List<BgObject> defenderTraps = this.myPlayerData.bgData.GetBgObjectsByType<BgTrap>();
			triggeredTrapIdList = new List<object>();
			
			foreach (BgTrap bgTrap in defenderTraps)
			{
				CompBgTrap compBgTrap = bgTrap.compBgTrap;

				// Only traps not logged before are reported, so a trap that stays triggered
				// appears in a single wave report.
				if (compBgTrap.isTrapTriggered)
				{
					if (this._triggeredTraps.ContainsKey(bgTrap.id))
					{
						// Nothing
					}
					else
					{
						this._triggeredTraps.Add(bgTrap.id, bgTrap);
						triggeredTrapIdList.Add(bgTrap.id);
					}
				}
			}

			long timeRecord = 0;
			
			if (IsFinalWave(wave))
			{
				timeRecord = this.endTime - this.startTime;
			}
			
			var waveTroopInfo = this.GetCurrentWaveAttackerTroopInfo();
			
			// Float division: 6 killed out of 8 gives 75. GetCurrentWaveAttackerTroopInfo returns
			// a copy, so reading it does not change the live counts.
			float numberOfAttackerDied = waveTroopInfo.totalTroopCount - waveTroopInfo.aliveTroopCount;
			float numberOfTotalAttacker = waveTroopInfo.totalTroopCount;
			
			getStarCount = (int)(numberOfAttackerDied / numberOfTotalAttacker * 100);
			
			if (getStarCount >= 100)
			{
				//웨이브 시작후 정보를 가지고 서버에 보내기 때문에 마지막 웨이브는 보상을 저장해 놓고 다른 보상을 더해준다.
				this.totalWaveReward.gold += this._waveRewardList[missionWave].gold;
				// A wave's reward joins the running total only when 100 percent of that wave's
				// attackers died. Hero experience stones are merged by key, adding counts for keys
				// already present.
				this.totalWaveReward.nectar += this._waveRewardList[missionWave].nectar;
				
				if (this._waveRewardList[missionWave].heroExpStones != null && this._waveRewardList[missionWave].heroExpStones.Count > 0)
				{
					for (int i = 0; i < this._waveRewardList[missionWave].heroExpStones.Count; i++)
					{
						if (this.totalWaveReward.heroExpStones.ContainsKey(this._waveRewardList[missionWave].heroExpStones.ElementAt(i).Key))
						{
							this.totalWaveReward.heroExpStones[this._waveRewardList[missionWave].heroExpStones.ElementAt(i).Key] += this._waveRewardList[missionWave].heroExpStones.ElementAt(i).Value;
						}
						else
						{
							this.totalWaveReward.heroExpStones.Add(this._waveRewardList[missionWave].heroExpStones.ElementAt(i).Key, this._waveRewardList[missionWave].heroExpStones.ElementAt(i).Value);
						}
					}
				}
			}
			
			NetworkManager.instance.RequestActionLogSpecialMission(
				missionId, missionWave, this.GetWaveReward(wave), attackerTroopDieds, attackerHeroList, isUseTrojanHorse, isUseGuildTroop, getStarCount, triggeredTrapIdList, timeRecord, actionType
				);
			
			
			// After the final wave's report, the pending action logs are synced.
			if (IsFinalWave(wave))
			{
				NetworkManager.instance.SyncActionLogData(null, true, false, true);
			}
		}
		
		/// <summary>
		/// Turns the destroyed HP rate into stars and rewards for regular defense missions. The
		/// thresholds come from configuration; with hypothetical thresholds of 40, 70 and 100, a
		/// rate of 75 gives 2 stars. Rewards are computed only on completion with a positive
		/// percentage, and the progress info and action log are updated either way.
		/// </summary>
		private void CreateMissionResult(bool isComplete)
		{
			MissionData missionData = Main.instance.myPlayerDataManager.playerData.missionData;
			
			MissionProgressInfo missionProgressInfo = missionData.GetMissionProgressInfo(this.currentMissionTable.id);
				
			int stars = 0;
			int destroyedRate = (int)(waveHpDestroyedRate * 100);
			
			int percentage = destroyedRate;
			
			List<MissionReward> receivedRewardListForMission = new List<MissionReward>();
			
			if (isComplete)
			{
				if (destroyedRate >= ConfigDataTable.instance.defenseMissionOneStarDestroyRate)
				{
					stars = 1;
				}
				
				if (destroyedRate >= ConfigDataTable.instance.defenseMissionTwoStarDestroyRate)
				{
					stars = 2;
				}
				
				if (destroyedRate >= ConfigDataTable.instance.defenseMissionThreeStarDestroyRate)
				{
					stars = 3;
				}
			
				if (percentage > 0)
				{
					for (int i = 0; i < missionProgressInfo.rewardList.Count; i++)
					{
						float count = missionProgressInfo.rewardList[i].count;
						
						MissionReward receivedRewardForMission = new MissionReward();
						// The table amount is scaled by the percentage with integer division: 1000
						// at 75 percent gives 750.
						receivedRewardForMission.count = (int)(count * percentage) / 100;
						receivedRewardForMission.type = missionProgressInfo.rewardList[i].type;
						
						switch (missionProgressInfo.rewardList[i].type)
						{
						case MissionRewardType.GOLD:
						{
							// Gold and nectar are cut to the free storage space; with a capacity
							// of 5000 and 4600 stored, at most 400 is granted.
							int capacityOfGoldLeft = myPlayerData.bgData.totalGoldCapacity - myPlayerData.bgData.totalGold;
							receivedRewardForMission.count = (receivedRewardForMission.count <= capacityOfGoldLeft) ? receivedRewardForMission.count : capacityOfGoldLeft;
							break;
						}
						case MissionRewardType.NECTAR:
						{
							int capacityOfNectarLeft = myPlayerData.bgData.totalNectarCapacity - myPlayerData.bgData.totalNectar;
							receivedRewardForMission.count = (receivedRewardForMission.count <= capacityOfNectarLeft) ? receivedRewardForMission.count : capacityOfNectarLeft;
							break;
						}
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
							// These types ignore the percentage and grant the full amount from
							// progress info, along with its id.
							if (isComplete)
							{
								receivedRewardForMission.id = missionProgressInfo.rewardList[i].id;
								receivedRewardForMission.count = missionProgressInfo.rewardList[i].count;
							}
							break;
						}
						case MissionRewardType.HERO_EXP:
						{
							// Heroes at max level are skipped. The rest are sorted by the
							// experience they still need, with ties kept in temple order through
							// heroIndexDic. Each step takes the neediest-first list head and gives
							// it its equal share of what is left, capped at its need, then removes
							// it. For 300 experience and needs of 50, 200 and 400, the heroes get
							// 50, then 125, then 125, 300 in total. Anything left once every hero
							// is served is not granted.
							if (this.heroObjectsInHeroTemple.Count > 0)
							{
								List<HeroObject> heroObjectsNeedMoreExp = new List<HeroObject>();
								Dictionary<HeroObject,int> heroIndexDic = new Dictionary<HeroObject,int>();//Sort하면 순서가 섞이기 때문에 배치의 순서를 저장한다.
								int heroIndex = 0;
								
								foreach (HeroObject heroObject in this.heroObjectsInHeroTemple)
								{
									heroIndexDic.Add(heroObject, heroIndex);
									heroIndex++;

									if(heroObject.isMaxLevel)
									{
										continue;
									}
									
									heroObjectsNeedMoreExp.Add(heroObject);
								}
								
								heroObjectsNeedMoreExp.Sort(delegate (HeroObject cmp1, HeroObject cmp2)
								{
									int remainingExpCmp1 = HeroTable.instance.GetHeroMaxExp(cmp1.heroProductTable.grade) - cmp1.exp;
									int remainingExpCmp2 = HeroTable.instance.GetHeroMaxExp(cmp2.heroProductTable.grade) - cmp2.exp; 
									
									if (remainingExpCmp1 == remainingExpCmp2)
									{
										int indexCmp1 = heroIndexDic[cmp1];
										int indexCmp2 = heroIndexDic[cmp2];
										
										return indexCmp1.CompareTo(indexCmp2);
									}
									else
									{
										return remainingExpCmp1.CompareTo(remainingExpCmp2);
									}
								});
								
								int expLeftAfterDistributed = (int)(count * percentage / 100.0f);
								
								int receivedExpTotal = 0;
								while (expLeftAfterDistributed > 0)
								{
									int heroCount = heroObjectsNeedMoreExp.Count;
									
									if (heroCount == 0)
									{
										break;
									}
									
									HeroObject heroObject = heroObjectsNeedMoreExp.ElementAt(0);
									
									// An integer share can be 0 when less experience is left than
									// there are heroes; that hero then gets nothing and is still
									// removed.
									int expGivenToHero = expLeftAfterDistributed / heroCount;
									
									int expHeroNeed = HeroTable.instance.GetHeroMaxExp(heroObject.heroProductTable.grade) - heroObject.exp;

									if (expGivenToHero > expHeroNeed)
									{
										heroObject.exp += expHeroNeed;
										expLeftAfterDistributed -= expHeroNeed;
										receivedExpTotal += expHeroNeed;
									}
									else
									{
										heroObject.exp += expGivenToHero;
										expLeftAfterDistributed -= expGivenToHero;
										receivedExpTotal += expGivenToHero;
									}
									
									heroObjectsNeedMoreExp.RemoveAt(0);
								}
								
								// The reported count is the experience actually handed out, which
								// can be below the scaled table amount.
								receivedRewardForMission.count = receivedExpTotal;
							}
							else
							{
								receivedRewardForMission.count = 0;
							}
							
							break;
						}
						}
						
						receivedRewardListForMission.Add(receivedRewardForMission);
					}
				}
			}
			
			// Every battle hero gets a sleep start stamp, whether or not the mission was
			// completed.
			foreach (HeroObject heroObject in this.heroObjectsInHeroTemple)
			{
				heroObject.sleepStartTime = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();
			}
			
			this._receivedRewardListForMission = receivedRewardListForMission;
			missionData.UpdateMissionProgressInfo(this.currentMissionTable.id, isComplete, stars, receivedRewardListForMission);
			CreateActionLogDefenseMissionResult(receivedRewardListForMission, (int)(waveHpDestroyedRate * 100));
			FiveRocksManager.instance.TrackMissionFinish(this.currentMissionTable, this.isWon, this.battleTimeInMs);
			FiveRocksManager.instance.TrackMissionEnd(this.currentMissionTable.id, MissionTable.instance.missionInfoTables[this.currentMissionTable.id].difficulty, stars);
		}
		
		/// <summary>
		/// End-of-mission log for regular defense missions. Unlike the wave log, it counts deaths
		/// across all deployed troops of the manager's player data and reports every trap currently
		/// triggered. The trap list is null when the base has no traps.
		/// </summary>
		private void CreateActionLogDefenseMissionResult(List<MissionReward> rewardList, int destroyedRate)
		{
			var attackerTroopDieds = new Dictionary<string, object>();
			var attackerHeroList = new List<object>();
			
			var isUseTrojanHorse = false;
			var isUseGuildTroop = false;
			
			foreach (HeroObject heroObject in Main.instance.defenseMissionController.heroObjectsInHeroTemple)
			{
				attackerHeroList.Add(heroObject.id);
			}
			
			List<BgObject> bgObjects = myPlayerData.bgData.GetBgObjectsByType<BgTrap>();
			List<object> triggeredTrapIdList = null;
			
			if (bgObjects.Count > 0)
			{
				triggeredTrapIdList = new List<object>();
				
				foreach (BgTrap bgTrap in bgObjects)
				{
					var compBgTrap = bgTrap.compBgTrap;
					
					if (compBgTrap.isTrapTriggered)
					{ 
						triggeredTrapIdList.Add(bgTrap.id);
					}
				}
			}
			
			TroopData transportTroopData = Main.instance.myPlayerDataManager.playerData.troopData;
			foreach (TroopObject deployedTroopObject in transportTroopData.deployedTroopObjects)
			{
				if (deployedTroopObject.isExternal)
				{
					continue;
				}
				
				// A Trojan horse or donation troop only raises its flag; every other troop type
				// feeds the death counts.
				if (deployedTroopObject.troopType == TroopType.TROJANHORSE)
				{
					isUseTrojanHorse = true;
				}
				else if (deployedTroopObject.isDonationTroop)
				{
					isUseGuildTroop = true;
				}
				else
				{
					var troopObjectTroopTypeName = deployedTroopObject.troopTypeName;

					if (!deployedTroopObject.isAlive)
					{
						if(attackerTroopDieds.ContainsKey(troopObjectTroopTypeName))
						{
							var count = System.Convert.ToInt32(attackerTroopDieds[troopObjectTroopTypeName]);
							attackerTroopDieds[troopObjectTroopTypeName] = ++count;
						}
						else
						{
							attackerTroopDieds.Add(deployedTroopObject.troopTypeName, 1);
						}
					}
				}
			}
			
			NetworkManager.instance.RequestActionLogMission(
				currentMissionTable.id,
				rewardList,
				false,
				attackerTroopDieds,
				attackerHeroList,
				isUseTrojanHorse,
				destroyedRate,
				triggeredTrapIdList,
				isUseGuildTroop,
				startTime,
				ActionLogType.MISSION_DEFENSE_END
			);
		}
		
		//-------------------------------------------------------------------------
		public void EndBattle(object args)
		{
			// _endBattleInvoked makes this run only once per battle; later deaths, the time limit
			// or a retreat are ignored until Init resets the flag. The limit timer is removed so
			// OnTimeLimit cannot fire after the result is decided.
			if (!_endBattleInvoked)
			{
				if (PopupManager.instance.IsPopupActive())
				{
					PopupManager.instance.Dequeue();
				}

				_endBattleInvoked = true;

				Main.instance.backButtonAction = null;
				
				if (this.currentMissionTable.missionType == MissionType.SPECIAL_DEFENSE)
				{
					_defenseHud.endBattleButtonGo.SetActive(false);
				}
				
				if (TimerManager.instance.IsTimerExist(this.GetTimeLimitTimerKey()))
				{
					TimerManager.instance.RemoveTimerItem(this.GetTimeLimitTimerKey());
				}
				
				// Uses the same millisecond game clock as startTime.
				endTime = (long)(Time.time * 1000);

				SetBattleEndTime();
				
				isWon = _winBattle;
				
				if (_winBattle)
				{
					state = StateType.WIN;
				}
				else
				{
					state = StateType.LOSE;
				}

				this.StartCoroutine(EndBattleCoroutine());
			}
		}

		/// <summary>
		/// Resets game speed, idles every unit and waits 2 seconds before settling troops and
		/// results. On a loss all deployed player troops are marked dead, and deployed donation
		/// troops are marked dead in every case. Troop health is then written back to the manager's
		/// player data. Special defense shows its own result window here, while other missions
		/// compute rewards and go through CreateBattleResultUI.
		/// </summary>
		private IEnumerator EndBattleCoroutine()
		{
			if (currentMissionTable == null)
			{
				NguiController.instance.ShowProgressDialog();
			}
			
			TimerManager.instance.speed = 1;
			
			ChangeAniStateBattleEnd();
			
			yield return new WaitForSeconds(2);

			if (currentMissionTable.useTroop)
			{
				myPlayerData.troopData.RemoveAllSummonedTroops();

				if (!_winBattle)
				{
					foreach (TroopObject deployedTroopObject in myPlayerData.troopData.deployedTroopObjects)
					{
						deployedTroopObject.isAlive = false;
					}
				}
				
				if (isDeployedDonationTroops)
				{
					for (int i = 0; i < this.deployedTroopObjectsInDonation.Count; i++)
					{
						deployedTroopObjectsInDonation[i].isAlive = false;
					}
				}
				// 부대의 체력 데이터를 원본 플레이어 데이터에 반영해준다.
				Main.instance.myPlayerDataManager.playerData.troopData.RestoreHealthyTroops();
			}
			
			// Replaces the dead-troop list with the dead deployed troops, after the loss marking
			// above.
			deadTroopObjects = myPlayerData.troopData.GetDeadDeployedTroopObjects();
			
			if (currentMissionTable.missionType == MissionType.SPECIAL_DEFENSE)
			{
				CreateSpecialMissionActionLog(currentWave);
				
				EventManager.instance.battleResult = EventManager.battleResultState.SPECIALDEFENSE;
				
				SpecialMissionResultWindow.InitArguments initArgs = new SpecialMissionResultWindow.InitArguments();
                initArgs.alreadyWin = _winBattle;
				initArgs.gold = totalWaveReward.gold;
				initArgs.nectar = totalWaveReward.nectar;
				initArgs.heroExpStones = totalWaveReward.heroExpStones;
				initArgs.timeRecord = endTime - startTime;
				
                if (_lastWonWaveTable != null)
                {
                    initArgs.lastWaveName = _lastWonWaveTable.name;
                    // Wave numbers are zero-based, so a last won wave of 2 is shown as 3 cleared
                    // waves.
                    initArgs.lastClearedWaveNum = _lastWonWaveTable.wave + 1;

                    FiveRocksManager.instance.TrackSpecialMission(this.currentMissionTable.id, _lastWonWaveTable.wave, _winBattle);

                    if (_winBattle)
                    {
                        FiveRocksManager.instance.TrackClearSpecialMission(this.currentMissionTable.id);
                    }
                }
                else
                {
                    // When no wave was won, a localization key name is passed as the wave name and
                    // zero waves are reported.
                    initArgs.lastWaveName = LocalizationSystem.LocalizationType.SpecialMissionWindow_Nowave.ToString();
                    initArgs.lastClearedWaveNum = 0;

                    FiveRocksManager.instance.TrackSpecialMission(this.currentMissionTable.id, -1, _winBattle);
                }

				WindowManager.instance.PushWindow<SpecialMissionResultWindow>(initArgs, true);
				
				FiveRocksManager.instance.SetUserTrophy(Main.instance.myPlayerDataManager.playerData.basicData.trophy);
				
				_defenseHud.gameObject.SetActive(false);
			}
			else if (this.currentMissionTable != null)
			{
				CreateMissionResult(_winBattle);
				CreateBattleResultUI(_winBattle);
			}
		}
		
		private void CreateBattleResultUI(bool isWon)
		{
			// Clears windows, popups, progress bars and the HUD before the result flow starts.
			WindowManager.instance.PopWindow();
			PopupManager.instance.Clear();
			NguiController.instance.RemoveProgressBarAll();
			NguiController.instance.ActivateHud(NguiController.HudType.None);

			if (isWon)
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

        private IEnumerator LoseInterval()
		{
			uiMode = UIModeType.LOSE;
			// The music switch happens right away; the result window itself appears after the
			// one-second wait in ActivateResultWindow.
			UIResult(false);
			AudioController.StopMusic();
			
			if (Settings.instance.music && !AudioController.IsPlaying("Lose"))
			{
				AudioController.PlayMusic("Lose", Settings.instance.musicVolume);
			}
            yield break;
		}

		private IEnumerator WinInterval()
		{
			uiMode = UIModeType.WIN;
			UIResult(true);
			GUI.WhiteInOut.WhiteInOut.instance.WhiteIn(0.5f);
			AudioController.StopMusic();
			
			if (Settings.instance.music && !AudioController.IsPlaying("Win"))
			{
				AudioController.PlayMusic("Win", Settings.instance.musicVolume);
			}

            yield break;
		}
		
		//-------------------------------------------------------------------------
		private void SetTimeLimit(long timeLimit)
		{
			// Values of zero or less are ignored. A new limit replaces any running one under the
			// same key.
			if (timeLimit > 0)
			{
				if (TimerManager.instance.IsTimerExist(this.GetTimeLimitTimerKey()))
				{
					TimerManager.instance.RemoveTimerItem(this.GetTimeLimitTimerKey());
				}
				TimerManager.instance.AddTimerItem(TimerManager.TimerType.LocalGameTime, this.GetTimeLimitTimerKey(), this.OnTimeLimit, null, timeLimit);
			}
		}
		
		public string GetTimeLimitTimerKey()
		{
			return "DefenseMissionTimeLimit";
		}
		
		/// <summary>
		/// Running out of time always loses, whatever the destroyed rate is.
		/// </summary>
		private void OnTimeLimit(object arg)
		{
			this._winBattle = false;
			this.EndBattle(null);
		}
		
		//-------------------------------------------------------------------------
		public static void PlayEffectCollectGold(TroopObject troopObject)
		{
			// Spawns five coin effects at the troop, each chosen at random from three names at 0.7
			// scale. Each flies along a curve to a ground point within ±4 units in x and z over 1
			// to 1.5 seconds. The loop stops at the first effect that fails to spawn.
			Vector3 effectPos = troopObject.position;
			
			string[] coinList = {
				"CollectGold01",
				"CollectGold02",
				"CollectGold03"
			};
			
			for (int i = 0; i < 5; i++)
			{
				GameObject effect = JEffect.instance.Play(coinList[UnityEngine.Random.Range(0, coinList.Length)], effectPos, Quaternion.Euler(0, 0, 0), new Vector3(0.7f, 0.7f, 0.7f));
				
				if (effect == null)
				{
					return;
				}
				
				AssistantSystem.JTransform.JTransform_PositionYCurve jTransformPositionYCurve = effect.GetComponent<AssistantSystem.JTransform.JTransform_PositionYCurve>();
				jTransformPositionYCurve.yCurve = JCurve.GetCurve("CollectGold");
				jTransformPositionYCurve.multiplyCurve = UnityEngine.Random.Range(5f, 10f);
				jTransformPositionYCurve.speedCurve = JCurve.GetCurve("CollectSpeed");
				
				jTransformPositionYCurve.isTargetLocalPosition = false;
				jTransformPositionYCurve.tweenTime = UnityEngine.Random.Range(1.0f, 1.5f);
				jTransformPositionYCurve.targetPosition = new Vector3(
					effectPos.x + UnityEngine.Random.Range(-4f, 4f),
					0,
					effectPos.z + UnityEngine.Random.Range(-4f, 4f));
				
				jTransformPositionYCurve.PlayFromCurrentPosition();
			}
		}
		
		/// <summary>
		/// Only troops with a registered particle system get this effect. It is moved to the troop
		/// and plays for 0.2 seconds before callBackDisableEmission turns emission off. The
		/// particle count is scaled by the troop's share of the total wave HP: 100 max particles
		/// for a 50 HP troop out of 1000 gives 5. The clamp keeps at least one particle.
		/// </summary>
		private void PlayEffectCollectNectar(TroopObject troopObject)
		{
			if (_nectarCollectEffectList.ContainsKey(troopObject) == true)
			{
				ParticleSystem effect = _nectarCollectEffectList[troopObject];
				
				if (effect != null)
				{
					effect.gameObject.transform.position = troopObject.position;		// 나이티스 위치로 이펙트 재 조정
					
					// The timer key is per troop id, so a new kill restarts that troop's timer
					// instead of stacking timers.
					string effectTimerKey = "stealEffect_" + troopObject.id;
					
					if (TimerManager.instance.IsTimerExist(effectTimerKey) == true)
					{
						TimerManager.instance.RemoveTimerItem(effectTimerKey);
					}
					
					//First Play 0.2초 후 비활성화
					float firstPlayDuration = 0.2f;
					float rate = troopObject.troopProductTable.hp / waveTotalHp;
					TimerManager.instance.AddTimerItem(TimerManager.TimerType.LocalGameTime, effectTimerKey, this.callBackDisableEmission, effect, (int)(firstPlayDuration * 1000));
					
					int particles = (int)(effect.maxParticles * rate);
					effect.maxParticles = Mathf.Clamp(particles, 1, particles);
					effect.enableEmission = true;
				}
			}
		}

		private void callBackDisableEmission(object arg)
		{
			ParticleSystem effect = arg as ParticleSystem;
			
			if (effect != null)
			{
				effect.enableEmission = false;
			}
		}
		
		/// <summary>
		/// The gold and nectar values are copied, but the returned reward shares the same
		/// heroExpStones dictionary as the stored one. It returns null for a wave with no reward
		/// row.
		/// </summary>
		public DefenseReward GetWaveReward(int wave)
		{
			if (_waveRewardList.Count > 0 && _waveRewardList.ContainsKey(wave))
			{
				return new DefenseReward
				{
					gold = this._waveRewardList[wave].gold,
					nectar = this._waveRewardList[wave].nectar,
					heroExpStones = this._waveRewardList[wave].heroExpStones
				};
			}
			
			return null;
		}

		/// <summary>
		/// Returns a snapshot so callers cannot change the live counts; it is null before the first
		/// wave starts.
		/// </summary>
		public WaveTroopInfo GetCurrentWaveAttackerTroopInfo()
		{
			if (this._currentWaveAttackerTroopInfo != null)
			{
				return new WaveTroopInfo
				{
					totalTroopCount = this._currentWaveAttackerTroopInfo.totalTroopCount,
					aliveTroopCount = this._currentWaveAttackerTroopInfo.aliveTroopCount
				};
			}
			
			return null;
		}
		
		/// <summary>
		/// Preset counts come from the preset troop lists and the others from troopCounts; a type
		/// in neither gives 0.
		/// </summary>
		public int GetTroopObjectCount(TroopType troopType, bool isPreset)
		{
			if (isPreset)
			{
				if (_presetTroopObjects.ContainsKey(troopType))
				{
					return _presetTroopObjects[troopType].Count;
				}
			}
			else
			{
				if (troopCounts.ContainsKey(troopType))
				{
					return troopCounts[troopType];
				}
			}
			
			return 0;
		}
		
		/// <summary>
		/// Compares against the last row's wave number, the same assumption used for
		/// _totalWaveCount.
		/// </summary>
		private bool IsFinalWave(int wave)
		{
			return (this._listCDefenseMissionWave[this._listCDefenseMissionWave.Count - 1].wave == wave);
		}
		
		/// <summary>
		/// Reward amounts are stored through SecureInt. Init zeroes them and replaces the stone
		/// dictionary rather than clearing it, so earlier holders of the old dictionary keep their
		/// data.
		/// </summary>
		public class DefenseReward
		{
			private SecureInt _gold = new SecureInt();
			private SecureInt _nectar = new SecureInt();
			private SecureInt _aether = new SecureInt();
			private Dictionary<string, int> _heroExpStones = new Dictionary<string, int>();
			
			public int gold
			{
				get { return _gold.value; }
				set { _gold.value = value; }
			}
			
			public int nectar
			{
				get { return _nectar.value; }
				set { _nectar.value = value; }
			}
			
			public int aether
			{
				get { return _aether.value; }
				set { _aether.value = value; }
			}
			
			public Dictionary<string, int> heroExpStones
			{
				get { return _heroExpStones; }
				set { _heroExpStones = value; }
			}
			
			public void Init()
			{
				this.aether = this.nectar = this.gold = 0;
				this.heroExpStones = new Dictionary<string, int>();
			}
		}
		
		public class WaveTroopInfo
		{
			public int totalTroopCount { get; set; }
			
			public int aliveTroopCount { get; set; }
		}

		/// <summary>
		/// The states cycle PREPARE_NEXT_WAVE, then PLAYING, then END, then back to
		/// PREPARE_NEXT_WAVE when PrepareNextWave is called.
		/// </summary>
		[Skip]
		private enum WaveState
		{
			PREPARE_NEXT_WAVE = 0,
			PLAYING = 1,
			END = 2,
		}

		/// <summary>
		/// A skill fires only when battle heroes exist, the HUD has a current hero in skill input
		/// mode, and the skill button is being held.
		/// </summary>
		protected override bool IsReadyToUseSkill()
		{
			if (Main.instance.defenseMissionController.heroObjectsInHeroTemple.Count == 0)
			{
				return false;
			}

			BaseDefenseHud defenseHud = this._defenseHud;

			if (defenseHud.currentHero == null)
			{
				return false;
			}

			if (!defenseHud.currentHero.isHeroSkillInputMode)
			{
				return false;
			}

			// 유저가 버튼을 클릭하고 드래그 할때까지 대기(버튼을 클릭하고 있지 않을경우 false)
			if (!defenseHud.isPressedSkillButton)
			{
				return false;
			}
			
			return true;
		}

		/// <summary>
		/// Fires the current hero's active skill at the position, shakes the camera once and lets
		/// the HUD update its skill state.
		/// </summary>
		public override void UseSkill(Vector3 worldPos)
		{
			BaseDefenseHud defenseHud = this._defenseHud;

			defenseHud.currentHero.compHeroObject.UseActiveSkill(worldPos, -1);
			Main.instance.quarterMapSubController.ShakeCamera(true, WrapMode.Once);
			defenseHud.OnUsedHeroSkill();
		}
		
		public override bool IsFeverMode()
		{
			return false;
		}

		protected override void CreateVillagers()
		{
			// Always creates seven villagers of the DARK race.
			for(int i = 0; i < 7; i++)
			{
				myPlayerData.troopData.CreateNewVillgerObject(true, true, Player.Troop.TroopRaceType.DARK, 1);
			}
		}
		
		protected override void CreateBuilders()
		{
			myPlayerData.bgData.RefreshBuilders(false);
		}

		protected override Hud GetHud()
		{
			return _defenseHud;
		}

		private void UIResult(bool isWin)
		{
            // Restores normal game speed before the result window is scheduled.
            TimerManager.instance.speed = 1;

            StartCoroutine(ActivateResultWindow(isWin));
		}

		/// <summary>
		/// After one second, only non-special missions get the mission result window; special
		/// defense already pushed its own window in EndBattleCoroutine.
		/// </summary>
		private IEnumerator ActivateResultWindow(bool isWin)
		{
			yield return new WaitForSeconds(1);
			
			if (this.currentMissionTable.missionType == MissionType.SPECIAL_DEFENSE)
			{
			}
			else
			{
				MissionWindow.InitArguments arguments = new MissionWindow.InitArguments();
				arguments.windowType = MissionWindow.WindowType.RESULT;
				arguments.isMissionSuccess = isWin;
				arguments.doneMissionId = this.currentMissionTable.id;
				arguments.receivedRewardListForMissision = this._receivedRewardListForMission;
				arguments.startTime = this.startTime;
				
				WindowManager.instance.PushWindow<MissionWindow>(arguments, true);
			}
		}
		
		//-------------------------------------------------------------------------
		public override void Close()
		{
			// Closing always leads back to build mode through the single-argument ExitInterval.
			base.Close();

			StartCoroutine(this.ExitInterval());
		}
	}
}
