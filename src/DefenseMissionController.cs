/*
 * Runs a base-defense battle in which scripted enemy waves from a mission table attack the
 * player's own base, heroes and, when allowed, troops. Activation loads player and guild data and
 * builds every enemy troop up front from the wave table. A loading coroutine then creates the
 * scene objects and the HUD, and the HUD's init callback switches the controller into battle
 * state. Each battle-mode update drives a wave state machine that deploys sub-waves on timers and
 * moves on when time runs out or every deployed enemy is dead. Death callbacks feed CheckGameOver,
 * which calls EndBattle once; EndBattle computes stars and rewards or wave totals, sends action
 * logs and shows a result window, and Deactivate then returns to build mode.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Player.Bg;
using Player.Hero;
using Player.Troop;
using Player.Mission;
using Player;
using RenriVo.Base;

public class DefenseMissionController : BattleController
{
	/// <summary>
	/// Seconds waited between two enemy troops of one sub-wave in DeploySubWaveInterval.
	/// </summary>
	public const float DEPLOY_INTERVAL = 0.1f;

	/// <summary>
	/// States of UpdateWave. PREPARE_NEXT_WAVE starts the next wave. PLAYING deploys sub-waves and
	/// checks for the wave's end. END idles until PrepareNextWave is called, either by the HUD's
	/// wave-end callback or directly when there is no HUD.
	/// </summary>
	enum WaveState
	{
		PREPARE_NEXT_WAVE,
		PLAYING,
	    END,
	}

	/// <summary>
	/// Map id that SetupWaveData uses when the mission table gives no map id or no mission table is
	/// passed.
	/// </summary>
	public const string DEFAULT_MISSION_ID = "1001";
	public const float DEPLOY_POS_RANDOM = 1f;

	public const int MAP_LEFT = 2;
	public const int MAP_RIGHT = 42;
	public const int MAP_TOP = 2;
	public const int MAP_BOTTOM = 42;
	/// <summary>
	/// Edge coordinates for the deploy sectors: enemies enter along x = LEFT or RIGHT, or along z =
	/// TOP or BOTTOM. RandomizeDeployPosition clamps the spread to these bounds, so z runs from -1
	/// down to -42.
	/// </summary>
	public const int LEFT = 1;
	public const int BOTTOM = -42;
	public const int TOP = -1;
	public const int RIGHT = 42;
	public const int VERTICAL_DISTANCE = 14;
	public const int HORIZONTAL_DISTANCE = 14;
	public const string DEFENSE_TIMER_KEY = "Defense";

	/// <summary>
	/// Null until CreateDefenseUI assigns the normal or special defense HUD, and null again after
	/// OnDestroy, which is why the wave code checks it before use.
	/// </summary>
	BaseDefenseHud _defenseHud;
	WaveState _waveState;
	/// <summary>
	/// Outcome set before EndBattle; EndBattle reads it to pick WIN or LOSE, and the result
	/// coroutines read it later.
	/// </summary>
	bool _winBattle;

	// wave
	List<DefenseMissionWave> _listCDefenseMissionWave;

	/// <summary>
	/// Gold and nectar entries from the mission progress reward list, captured in Activate for
	/// non-special missions only. CheckGameOver scales their counts by the destroyed-HP rate to
	/// give the acquired amounts.
	/// </summary>
	MissionReward _goldRewardLeft;
	MissionReward _nectarRewardLeft;

	// membership
	List<MissionReward> _receivedRewardListForMission = new List<MissionReward>();

	// troop death effect.
	Dictionary<TroopObject, ParticleSystem> _nectarCollectEffectList = new Dictionary<TroopObject, ParticleSystem>();
			
	/// <summary>
	/// Taken from the first wave entry and applied to every wave. With TIME, a wave also ends when
	/// its lifetime passes; otherwise only killing every deployed enemy ends it.
	/// </summary>
	DefenseWaveType _waveType;

	/// <summary>
	/// Table entry of the most recently won wave, which EndBattleCoroutine turns into the last
	/// cleared wave name and number.
	/// </summary>
	DefenseMissionWave _lastWonWaveTable = null;

	public BaseDefenseHud defenseHud {
		get { return _defenseHud; }
		set { }
	}

	public int acquiredGold { get; private set; }
	public int acquiredNectar { get; private set; }

	/// <summary>
	/// Sum of hp of every enemy troop across all waves, computed once in SetupWaveData and used as
	/// the base for waveHpDestroyedRate.
	/// </summary>
	public float waveTotalHp { get; private set; }

	public List<DefenseMissionWave> listCDefenseMissionWave {
		get { return _listCDefenseMissionWave; }
	}

	/// <summary>
	/// Milliseconds of Time.time when battle mode starts and when EndBattle runs; their difference
	/// is the special mission time record.
	/// </summary>
	public long startTime { get; private set; }
	public long endTime { get; private set; }

	/// <summary>
	/// Player LIGHT troops and heroes that died since the current wave began. UpdateWave clears
	/// both at each wave start, so the action log covers one wave.
	/// </summary>
	Dictionary<string, TroopObject> _deadTroopsDuringWave = new Dictionary<string, TroopObject>();
	Dictionary<string, HeroObject> _deadHeroesDuringWave = new Dictionary<string, HeroObject>();
	/// <summary>
	/// Traps already reported by CreateSpecialMissionActionLog, so a trap that stays triggered is
	/// logged in only one wave.
	/// </summary>
	Dictionary<string, BgTrap> _triggeredTraps = new Dictionary<string, BgTrap>();
	
	/// <summary>
	/// Fixed entry point per sector on the map edge, filled once by InitDeploySector and kept
	/// across battles.
	/// </summary>
	public Dictionary<DeploySector, Vector3> deploySectorList = new Dictionary<DeploySector, Vector3>();
	
	/// <summary>
	/// Gold, nectar and hero exp stone amounts. Used both for one wave's table reward and for the
	/// running total across won waves; gold and nectar are held in SecureInt.
	/// </summary>
	public class DefenseReward
	{
		private SecureInt _gold = new SecureInt();
		private SecureInt _nectar = new SecureInt();
		private Dictionary<string, int> _heroExpStones = new Dictionary<string, int>();
		
		public DefenseReward()
		{
			
		}
		
		public int gold
		{
			get
			{
				return _gold.value;
			}
			set	
			{
				_gold.value = value;
			}
		}
		public int nectar
		{
			get
			{
				return _nectar.value;
			}
			set
			{
				_nectar.value = value;
			}
		}
		
		public Dictionary<string, int> heroExpStones
		{
			get
			{
				return _heroExpStones;
			}
			set
			{
				_heroExpStones = value;
			}
		}
		
		/// <summary>
		/// Zeroes the amounts and assigns a new dictionary, so totals from an earlier battle are
		/// not carried into later merges.
		/// </summary>
		public void Init()
		{
			gold = nectar = 0;
			heroExpStones = new Dictionary<string, int>();
		}		
	}
	
	/// <summary>
	/// Sum of the rewards of every wave killed to 100 percent in a special mission.
	/// CreateSpecialMissionActionLog fills it and the special result window shows it.
	/// </summary>
	DefenseReward _totalWaveReward = new DefenseReward();
	public DefenseReward totalWaveReward 
	{
		get {
			return _totalWaveReward;
		}
		set {
		}
	}
	
	/// <summary>
	/// Once-per-battle flags: the trojan horse and guild troop facts are reported in the first wave
	/// log where they apply and not again.
	/// </summary>
	bool _isTrojanHorseActionLogAllowed = true;
	bool _isGuildTroopsActionLogAllowed = true;
	
	/// <summary>
	/// Table reward per wave number, built in SetupWaveData from the first table entry of each
	/// wave.
	/// </summary>
	Dictionary<int, DefenseReward> _waveRewardList = new Dictionary<int, DefenseReward>();

	public bool isHeroSkillInputMode { get; set; }
	public int totalWaveCount { get { return _totalWaveCount; } }

	#region daemon
	/// <summary>
	/// Called when the HUD finishes initializing. BATTLE state is what lets UpdateBattleMode run
	/// the wave loop, and currentWave -1 makes the first PREPARE_NEXT_WAVE step start wave 0.
	/// </summary>
	public void EnterDefenseMode()
	{
		currentWave = -1;
		_currentWaveListIndex = 0;
		_isAllDeployed = false;
		uiMode = UIModeType.BATTLE;
		
		state = StateType.BATTLE;
		
		// transition effect change villager state to attack state.
		myPlayerData.troopData.TransitionVillager(Player.Troop.FSM.TroopTransitionType.EVACUATE);
		myPlayerData.troopData.EvacuateBuilders();
		// Milliseconds, to match endTime set in EndBattle.
		startTime = (long)(Time.time*1000);
	}
	#endregion
	
	/// <summary>
	/// Returns per-battle state to its start values. Activate calls it before loading and
	/// DestroyAll calls it after teardown; _currentWaveListIndex and _isAllDeployed are reset in
	/// EnterDefenseMode instead.
	/// </summary>
	public override void Init()
	{
		base.Init();
		currentWave = -1;
		InitDeploySector();
		_winBattle = false;
		
		_receivedRewardListForMission.Clear();
		waveTotalHp = 0f;
		remainingWaveTotalHp = 0f;
		
		// Clearing the guard lets EndBattle run again in the new battle.
		_endBattleInvoked = false;
		acquiredGold = acquiredNectar = 0;

		_nectarCollectEffectList.Clear();
		
		_goldRewardLeft = _nectarRewardLeft = null;

		_waveType = Player.Mission.DefenseWaveType.TIME;
		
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
	/// Returns early when the sectors are already filled, because Dictionary.Add throws on a
	/// repeated key. Side sectors sit at x LEFT or RIGHT and split z around maxZ: LEFT_TOP gets z =
	/// (-1 + -21.5) * 0.5 = -11.25, and LEFT_BOTTOM gets z = (-21.5 + -42) * 0.5 = -31.75. Top and
	/// bottom sectors do the same along x, so TOP_LEFT has x = (1 + 21.5) * 0.5 = 11.25.
	/// </summary>
	void InitDeploySector()
	{
		if( deploySectorList.Count > 0 )
			return;
		
		float maxZ = -21.5f;
		float maxX = 21.5f;
		
		deploySectorList.Add(DeploySector.LEFT_TOP, new Vector3(LEFT, 0f, (TOP + maxZ)*0.5f));
		deploySectorList.Add(DeploySector.LEFT_CENTER, new Vector3(LEFT, 0f, maxZ));
		deploySectorList.Add(DeploySector.LEFT_BOTTOM, new Vector3(LEFT, 0f, (maxZ + BOTTOM)*0.5f));
		
		deploySectorList.Add(DeploySector.RIGHT_TOP, new Vector3(RIGHT, 0f, (TOP + maxZ)*0.5f));
		deploySectorList.Add(DeploySector.RIGHT_CENTER, new Vector3(RIGHT, 0f, maxZ));
		deploySectorList.Add(DeploySector.RIGHT_BOTTOM, new Vector3(RIGHT, 0f, (maxZ + BOTTOM)*0.5f));
		
		deploySectorList.Add(DeploySector.TOP_LEFT, new Vector3((LEFT + maxX)*0.5f, 0f, TOP));
		deploySectorList.Add(DeploySector.TOP_CENTER, new Vector3(maxX, 0f, TOP));
		deploySectorList.Add(DeploySector.TOP_RIGHT, new Vector3((maxX + RIGHT)*0.5f, 0f, TOP));
		
		deploySectorList.Add(DeploySector.BOTTOM_LEFT, new Vector3(((LEFT + maxX)*0.5f), 0f, BOTTOM));
		deploySectorList.Add(DeploySector.BOTTOM_CENTER, new Vector3(maxX, 0f, BOTTOM));
		deploySectorList.Add(DeploySector.BOTTOM_RIGHT, new Vector3(((maxX + RIGHT)*0.5f), 0f, BOTTOM));
	}

	/// <summary>
	/// A null parameter leaves only the base class activation done, with no data loaded.
	/// </summary>
	public override void Activate(BattleParam param)
	{
		base.Activate(param);

		if (param == null)
		{
			return;
		}
		
		Activate(param.playerData, param.missionTable);
	}

	/// <summary>
	/// A null mission table means plain DEFENSE mode. Otherwise the mode is DEFENSE_MISSION, the
	/// table is stored, and its talk lines are loaded when a talk id is set. Game input is turned
	/// off for players past the tutorial and turned back on at the end of ActivateInterval.
	/// </summary>
	void Activate(Dictionary<string, object> myPlayerDataDic, MissionCommonTable missionTable = null)
	{
		Main.instance.backButtonAction = null;
		
		Main.instance.currentBattleController = this;

		if(Main.instance.myPlayerDataManager.isTutorialComplete)
			JGUI.instance.isGameInputAllowed = false;
		
		Init();
		
		if (missionTable == null)
		{
			Main.instance.gameMode = Main.GameModeType.DEFENSE;
		}
		else
		{
			Main.instance.gameMode = Main.GameModeType.DEFENSE_MISSION;
			
			currentMissionTable = missionTable;
			
			if( !string.IsNullOrEmpty(currentMissionTable.talkId) )
			{
				TextAsset myTextAsset = ResourceManager.instance.LoadResource<TextAsset>("Table/MissionTalkingTable_" + currentMissionTable.talkId);
				if(myTextAsset != null)
				{
					currentMissionTable.missionTalkingList = MissionTalkingTable.Parse(myTextAsset.text);
				}
			}
		}
		
		// set player data.
		if (myPlayerDataDic != null)
		{
			// When serialized data is given, a fresh PlayerData replaces the manager's copy and
			// its play state is reset; otherwise the manager's current data is used as is.
			myPlayerData = new PlayerData(Main.instance.myPlayerDataManager.userId, true);
			Main.instance.myPlayerDataManager.playerData = myPlayerData;
			
			myPlayerData.Deserialize(myPlayerDataDic);
			// reset player data.
			myPlayerData.ResetGamePlayData();
			myPlayerData.ArrangeData();
		}
		else
		{
			myPlayerData = Main.instance.myPlayerDataManager.playerData;
		}

		// reset guild data for test.
		var guilddata = Main.instance.guildDataManager.myGuildData;
		// Guild data is built from the same dictionary only when none exists yet.
		if (guilddata == null)
		{
			guilddata = new GuildData(myPlayerData);
			Main.instance.guildDataManager.myGuildData = guilddata;
			guilddata.Deserialize(myPlayerDataDic);
			guilddata.ArrangeData();
		}
		myPlayerData.SetGuildData(guilddata);		
		myPlayerData.troopData.SaveSnapshot();
		
		// Special defense gets no HP-scaled gold or nectar, so both reward references stay null
		// there. If the list holds several gold entries, the last one is kept.
		if (myPlayerData != null && missionTable != null && missionTable.missionType != MissionType.SPECIAL_DEFENSE )
		{
			MissionProgressInfo missionProgressInfo = myPlayerData.missionData.GetMissionProgressInfo(currentMissionTable.id); 
			for ( int i = 0; i < missionProgressInfo.rewardList.Count; i++ ){
				if( missionProgressInfo.rewardList[i].type.Equals(MissionRewardType.GOLD) ){
					_goldRewardLeft = missionProgressInfo.rewardList[i];
				}else if( missionProgressInfo.rewardList[i].type.Equals(MissionRewardType.NECTAR) ){
					_nectarRewardLeft = missionProgressInfo.rewardList[i];
				}
			}
				
		}

		Main.instance.gameModeLoadingState = Main.GameModeLoadingState.LOADING;
				
		// Wave data must exist before ActivateInterval, which creates troop game objects for the
		// enemy player built here.
		SetupWaveData();
		
		// create instances.
		StartCoroutine(ActivateInterval());
	}

    /// <summary>
    /// Picks the HUD by mission type and registers OnFinishHudInitialization before calling Init,
    /// so EnterDefenseMode runs once the HUD is ready. The label written after one frame is
    /// rewritten by ActivateInterval once defenses are counted.
    /// </summary>
    IEnumerator CreateDefenseUI()
    {
		if( currentMissionTable.missionType == MissionType.DEFENSE )
		{
	        _defenseHud = NguiController.instance.defenseHud.GetComponent<DefenseHud>();
	        NguiController.instance.ActivateHud(NguiController.HudType.Defense);
		}
		else if( currentMissionTable.missionType == MissionType.SPECIAL_DEFENSE )
		{
	        _defenseHud = NguiController.instance.specialDefenseHud.GetComponent<SpecialDefenseHud>();
	        NguiController.instance.ActivateHud(NguiController.HudType.SpecialDefense);
		}

        _defenseHud.onInitFinishedHandler = OnFinishHudInitialization;
        _defenseHud.Init();
		
		yield return null;
		
        _defenseHud.destroyedRateLabel.text = _totalAliveDefenses + " / " + _totalDefenses;
    }

    void OnFinishHudInitialization()
    {
        EnterDefenseMode();
    }	

	/// <summary>
	/// Creates an enemy PlayerData and, for each table entry, count troop objects up front;
	/// sub-waves later deploy these by troop type. The list is expected in wave order, because the
	/// wave count reads the last entry and UpdateWave searches forward. For example, entries with
	/// waves 0, 0, 1, 2 give _totalWaveCount = 2 + 1 = 3.
	/// </summary>
	void SetupWaveData()
	{
		
		if (currentMissionTable != null)
		{
			string defenseMissionMapId = (!string.IsNullOrEmpty(currentMissionTable.missionMapId)) ? currentMissionTable.missionMapId : DEFAULT_MISSION_ID;
            myPlayerData.enemyPlayerData = new PlayerData(int.MaxValue, false);
            _listCDefenseMissionWave = new List<DefenseMissionWave>();
			
			_listCDefenseMissionWave = MissionTable.instance.defenseMissionTables[defenseMissionMapId].defenseMissionWaveList;
			
			_waveRewardList.Clear();
			
            // make enemy data.
            foreach (DefenseMissionWave missionWaveTable in _listCDefenseMissionWave)
            {
                for (int i = 0; i < missionWaveTable.count; ++i)
                {
                    myPlayerData.enemyPlayerData.troopData.CreateNewTroopObject(
                        missionWaveTable.troopProductTable,
                        false, false, Vector3.zero, false, true);
                }	
				
				// Only the first entry of a wave sets its reward; later sub-wave entries of the
				// same wave are ignored here.
				if(!_waveRewardList.ContainsKey(missionWaveTable.wave))
				{
					var waveReward = new DefenseReward();
					waveReward.gold = missionWaveTable.goldReward;
					waveReward.nectar = missionWaveTable.nectarReward;
					waveReward.heroExpStones = new Dictionary<string, int>();
					// The stored reward holds the table's own dictionary instance, not a copy.
					waveReward.heroExpStones = missionWaveTable.heroExpStones;
					_waveRewardList.Add(missionWaveTable.wave, waveReward);					
				}
            }
			
		}
		else	// DefaultMission for test..
		{
            myPlayerData.enemyPlayerData = new PlayerData(int.MaxValue, false);
            _listCDefenseMissionWave = new List<DefenseMissionWave>();
			
			_listCDefenseMissionWave = MissionTable.instance.defenseMissionTables[DEFAULT_MISSION_ID].defenseMissionWaveList;
			
            // make enemy data.
            foreach (DefenseMissionWave missionWaveTable in _listCDefenseMissionWave)
            {
                for (int i = 0; i < missionWaveTable.count; ++i)
                {
                    myPlayerData.enemyPlayerData.troopData.CreateNewTroopObject(
                        missionWaveTable.troopProductTable,
                        false, false, Vector3.zero, false, true);
                }
            }
		}

        // set total hp
        waveTotalHp = 0f;
        // Uses each troop's current hp. The sum spans every wave, so waveHpDestroyedRate measures
        // progress over the whole battle.
        foreach (TroopObject troopObject in myPlayerData.enemyPlayerData.troopData.troopObjects)
        {
            waveTotalHp += troopObject.hp;
        }
        remainingWaveTotalHp = waveTotalHp;
		
		_totalWaveCount = _listCDefenseMissionWave[_listCDefenseMissionWave.Count-1].wave+1;
		
		if(_listCDefenseMissionWave[0] != null)
		{
			_waveType = _listCDefenseMissionWave[0].waveType;
		}
		
        // Links the enemy back to the player before arranging and resetting the enemy's data.
        myPlayerData.enemyPlayerData.enemyPlayerData = myPlayerData;
        myPlayerData.enemyPlayerData.ArrangeData();
        myPlayerData.enemyPlayerData.ResetGamePlayData();
	}

    #region IEnumerator
    /// <summary>
    /// Loading sequence that reports progress 20, 60, 70, 80 and 100 while creating heroes,
    /// scenery, buildings, troops and shots. It then enables the behaviour and builds the HUD.
    /// After the fade, it counts defenses not under upgrade for the destroyed-rate label, starts
    /// music and re-enables input.
    /// </summary>
    IEnumerator ActivateInterval()
	{
		if(JWWW.instance.myIni.lowSpec)
		{
			PopupManager.instance.DestroyInvisibleWindows();
			WindowManager.instance.DestroyInvisibleWindows();
		}
		
		yield return null;
		
		yield return StartCoroutine(ResourceManager.instance.UnloadUnusedAssets());

		state = StateType.NORMAL;

		// init heroes
		heroObjectsInHeroTemple = myPlayerData.heroData.GetHeroObjectListInTemple();
		// Loops backward so RemoveAt does not skip the next hero. Heroes with a nonzero
		// sleepStartTime are left out; the result code stamps that time on temple heroes after a
		// battle.
		for (int index = heroObjectsInHeroTemple.Count - 1; index >= 0; --index)
		{
			if (heroObjectsInHeroTemple[index].sleepStartTime != 0)
			{
				heroObjectsInHeroTemple.RemoveAt(index);
			}
		}

		yield return StartCoroutine(NguiController.instance.SetLoadingProgress(20f));
		
		foreach (HeroObject heroObject in heroObjectsInHeroTemple)
		{
			// Exp per hero id recorded before any reward exp is added.
			deployedHeroObjectExp.Add(heroObject.id, heroObject.exp);
		}

		if( currentMissionTable.useTroop )
		{
			foreach (KeyValuePair<TroopType, int> pair in myPlayerData.troopData.undeployedTroopTypeCounts)
			{
				// Donation troops are kept out of troopCounts; SetupDonationTroops sets them up
				// separately.
				if( pair.Key == TroopType.DONATION )
				{
					continue;
				}

				troopCounts.Add(pair.Key, pair.Value);
				troopLevels.Add(pair.Key, myPlayerData.troopData.GetCurrentLevelTroopProductTable(pair.Key).level);
			}
			SetupTrojanHorse();
			SetupDonationTroops();
		}

		Main.instance.quarterMapSubController.Activate(null, ConfigDataTable.instance.scrollMinX, ConfigDataTable.instance.scrollMaxX, ConfigDataTable.instance.scrollMinZ, ConfigDataTable.instance.scrollMaxZ);
		
		// create resource object
		CreateScenery(sceneryResourcePath);
		CreateJEffect();
		CreateAudioController();
		
		yield return StartCoroutine(NguiController.instance.SetLoadingProgress(60f));
		
		// create object
		CreateAllBgObjectGo();
		CreateTroopObjectGo(OnDeathMyTroop, OnDeathEnemyTroop);
		
		yield return StartCoroutine(NguiController.instance.SetLoadingProgress(70f));
		
		CreateHeroShot();
		CreateTroopShot();
		CreateBgShot();
		
		CreateHeroObjectGo();

        yield return StartCoroutine(NguiController.instance.SetLoadingProgress(80f));
		
		yield return StartCoroutine(NguiController.instance.SetLoadingProgress(100f));
		
		// Enabling the behaviour lets Unity call its update methods again; the wave loop still
		// waits for the BATTLE state that EnterDefenseMode sets.
		enabled = true;
		
		// create ui.
        yield return StartCoroutine(CreateDefenseUI());
		
		Main.instance.gameModeLoadingState = Main.GameModeLoadingState.LOAD_COMPLETE;
		
		WhiteInOut.instance.WhiteOut();
		
        yield return new WaitForSeconds(0.51f);
		
		yield return StartCoroutine(NguiController.instance.DeactivateLoadingHud());
		yield return StartCoroutine(ResourceManager.instance.UnloadUnusedAssets());

		// Defenses being upgraded are not counted, matching the recount in CheckGameOver.
		_totalDefenses = 0;
		var defenses = myPlayerData.bgData.GetBgObjectsByCategory(BgTargetCategoryType.DEFENSE);
		foreach(BgDefense defense in defenses)
		{
			if(!defense.isBeingUpgraded) 
				_totalDefenses++;
		}
		_totalAliveDefenses = _totalDefenses;
		_defenseHud.destroyedRateLabel.text = _totalAliveDefenses + " / " + _totalDefenses;
		
		WhiteInOut.instance.WhiteIn(1);
		
        if (Settings.instance.music && AudioController.IsValidAudioID("AttackMusic"))
        {
            AudioController.PlayMusic("AttackMusic", Settings.instance.musicVolume);
        }
        
        if(Main.instance.myPlayerDataManager.isTutorialComplete)
			JGUI.instance.isGameInputAllowed = true;

        // dailyMission count.
        if (currentMissionTable.missionType == MissionType.SPECIAL_DEFENSE)
        {
            Main.instance.myPlayerDataManager.playerData.dailyMissionData.AddDailyMissionCount(Player.DailyMission.DailyMissionType.PLAYHELLGATE, 1);
        }
    }

    /// <summary>
    /// Clears the loading state and Main's current battle controller at once; the rest runs in
    /// DeactivateInterval.
    /// </summary>
    public void Deactivate()
	{
        Main.instance.gameModeLoadingState = Main.GameModeLoadingState.NONE;
        Main.instance.currentBattleController = null;
		StartCoroutine(DeactivateInterval());
	}

	/// <summary>
	/// Waits one frame after disabling, then clears all timers and returns to build mode. A
	/// DEFENSE_MISSION rebuilds build mode from the local serialized player data, while plain
	/// DEFENSE asks the server for all data and continues in ResponseReadAll. On low-spec devices
	/// the HUD object is destroyed.
	/// </summary>
	IEnumerator DeactivateInterval()
	{
		Main.instance.quarterMapSubController.Deactivate();

		enabled = false;
		currentMissionTable = null;

		_nectarCollectEffectList.Clear();

		yield return null;

		TimerManager.instance.Clear();

		if (Main.instance.gameMode == Main.GameModeType.DEFENSE_MISSION)
		{
			Main.instance.buildController.Activate(Main.instance.myPlayerDataManager.playerData.Serialize(), true);
		}
		else
		{
			NetworkManager.instance.RequestReadAll(ResponseReadAll);
		}		
		
		if(JWWW.instance.myIni.lowSpec)
		{
			var hud = GetHud();
			if(hud != null && hud.gameObject != null)
			{
				Destroy(hud.gameObject);
			}
		}
	}

    /// <summary>
    /// On any server error it returns without hiding the progress dialog or activating build mode.
    /// </summary>
    public void ResponseReadAll(ServerErrorType errorType, Dictionary<string, object> dicData)
    {
        if (errorType != ServerErrorType.NONE)
        {
            return;
        }

        NguiController.instance.HideProgressDialog(false);

        Main.instance.buildController.Activate(dicData, true);
    }

    public override void DestroyAll(bool refreshMode = false)
	{
		base.DestroyAll(refreshMode);
		ChangeAniStateBattleWin();
		Init();
	}

	/// <summary>
	/// Gives up the battle: sets LOSE and EXITING, and ExitInterval shows the build loading screen
	/// before destroying and deactivating. No mission result or action log is made on this path.
	/// </summary>
	public void Exit()
	{
		state = StateType.LOSE;
		uiMode = UIModeType.EXITING;
		StartCoroutine(ExitInterval());
	}

	IEnumerator ExitInterval()
	{
		yield return StartCoroutine(NguiController.instance.ActivateLoadingHud(NguiController.LoadingType.BUILD, 0, true));
		
		WindowManager.instance.PopWindow();

		DestroyAll();
		Deactivate();
	}
	
	/// <summary>
	/// Spawns each temple hero at scale 1.5, turned 180 degrees, and places it 2 units toward
	/// negative z from its temple's center. LOST_TARGET makes it start looking for enemies, and
	/// CheckGameOver is its death callback.
	/// </summary>
	void CreateHeroObjectGo()
	{
		foreach(HeroObject heroObject in heroObjectsInHeroTemple)
		{
			Vector3 localScale = new Vector3(1.5f, 1.5f, 1.5f);
			GameObject heroGo = heroObject.CreateHeroGo(Vector3.zero, Quaternion.Euler(0f, 180f, 0f), localScale, CheckGameOver);
			
			myPlayerData.heroData.DeployHero(heroObject);
			CreateHeroAudioController(heroObject);
			CreateSkillAudioController(heroObject);
			
			BgObject bgObject = heroObject.currentBgHeroTemple;
			CompHeroObject compHeroObject = heroGo.GetComponent<CompHeroObject>();
			compHeroObject.transform.localPosition = bgObject.compBgObject.centerPoint - Vector3.forward*2;
			compHeroObject.cachedTempleCenterPoint = bgObject.compBgObject.centerPoint;
            compHeroObject.fsm.PerformTransition(Player.Hero.FSM.HeroTransitionType.LOST_TARGET, true);
        
            trackMap.RegisterUnit(heroObject.compHeroObject); 

		}
	}

	/// <summary>
	/// Buildings report their destruction through CheckGameOver.
	/// </summary>
	void CreateAllBgObjectGo()
	{
		myPlayerData.bgData.CreateAllBgObjectGo(CheckGameOver);
	}

	void OnDestroy()
	{
		_defenseHud = null;
	}
	#endregion

	#region Battle Wave

	protected override void UpdateNormalMode()
	{
		
	}
	
	/// <summary>
	/// Once _isAllDeployed is set, UpdateWave is no longer called; from then on only death
	/// callbacks, the time limit or a retreat end the battle.
	/// </summary>
	protected override void UpdateBattleMode()
	{
		base.UpdateBattleMode();
		if (_isAllDeployed)
		{
			return;
		}
		UpdateWave();
	}
		
    public int gold
    {
        get
        {
            return _gold.value;
        }
        set
        {
            _gold.value = value;
        }
    }	

	/// <summary>
	/// Zero-based wave number, -1 before the first wave, kept in a SecureInt.
	/// </summary>
	public int currentWave
	{
		get
		{
			return _currentWave.value;
		}
		private set
		{
			_currentWave.value = value;

		}
	}
	
	public float waveStartTime { 
		get { 
			return _waveStartTime;
		}
	}
	
    SecureInt _gold = new SecureInt();
    SecureInt _currentWave = new SecureInt();
	/// <summary>
	/// Per-frame wave state machine. PREPARE_NEXT_WAVE increments the wave, finds its first table
	/// entry, sums the counts of consecutive entries with that wave number and switches to PLAYING.
	/// PLAYING deploys entries whose time offset has passed. Once the index points past the wave's
	/// last entry, it ends the wave by lifetime (TIME type) or when every deployed enemy is dead.
	/// </summary>
	void UpdateWave()
	{
		if (_waveState == WaveState.PREPARE_NEXT_WAVE)
		{
			// initialize wave data.
			
			_waveStartTime = Time.time;
			
			this.currentWave = this.currentWave + 1;
			
			// get last list index of current wave.
			
			int waveNumber = this.currentWave;
			
			int currentWaveListIndex = -1;
			// The search starts at the current index because earlier entries belong to past waves.
			// No match means the table has no entry for this wave number.
			for (int i = _currentWaveListIndex; i < _listCDefenseMissionWave.Count; i++)
			{
				if (_listCDefenseMissionWave[i].wave == waveNumber)
				{
					currentWaveListIndex = i;
					break;
				}
			}
			
			if(currentWaveListIndex > -1 && currentWaveListIndex < _listCDefenseMissionWave.Count)
			{
				_currentWaveListIndex = currentWaveListIndex;
				
				// A positive limit in seconds restarts the battle time limit; for example, 90
				// becomes 90000 ms.
				if(_listCDefenseMissionWave[_currentWaveListIndex].timeLimit > 0)
				{
					SetTimeLimit((long)(_listCDefenseMissionWave[_currentWaveListIndex].timeLimit*1000));
				}
						
				//NOTE: 방어전 웨이브당 공격 유닛 총 수 체크.
				if(_currentWaveAttackerTroopInfo == null)
				{
					_currentWaveAttackerTroopInfo = new WaveTroopInfo();
				}
				_currentWaveAttackerTroopInfo.aliveTroopCount = _currentWaveAttackerTroopInfo.totalTroopCount = 0;				
				
				// For example, wave 2 entries with counts 5 and 3, followed by a wave 3 entry,
				// give a total of 8; the loop stops at the first entry of another wave.
				for(int i = currentWaveListIndex; i< _listCDefenseMissionWave.Count; i++)
				{
					if(_listCDefenseMissionWave[i].wave == waveNumber)
					{
						_currentWaveAttackerTroopInfo.totalTroopCount += _listCDefenseMissionWave[i].count;
					}
					else
					{
						break;
					}
				}//for
				
				_currentWaveAttackerTroopInfo.aliveTroopCount = _currentWaveAttackerTroopInfo.totalTroopCount;
				
				
				_deadHeroesDuringWave.Clear();
				_deadTroopsDuringWave.Clear();
				
				PlayWave();
				
				if(_defenseHud != null)
				{
					_defenseHud.OnWaveChanged(_listCDefenseMissionWave[_currentWaveListIndex]);
				}
				
			}
			else	// No more data -> deploy all
			{
				// With no entry for the next wave number, wave processing stops.
				_isAllDeployed = true;
			}
		}
		// in wave.
		else if (_waveState == WaveState.PLAYING)
		{
			// Check Next wave.
			
			if (_listCDefenseMissionWave[_currentWaveListIndex].wave > this.currentWave) 
			{
				if(_waveType == DefenseWaveType.TIME)
				{
					// The previous entry is the last deployed one, which belongs to the current
					// wave; its lifeTime counts from the wave start.
					int prevWaveListIndex = (_currentWaveListIndex-1);
					
					// Wave Timing Over -> Next Wave.
					if(Time.time - _waveStartTime >= _listCDefenseMissionWave[prevWaveListIndex].lifeTime)
					{
						StopWave ();
						
						if(_defenseHud != null)
						{
							// The HUD plays its wave-end display and calls PrepareNextWave when
							// done, while the END state keeps UpdateWave idle.
							_defenseHud.OnWaveEnd(_listCDefenseMissionWave[prevWaveListIndex], PrepareNextWave);
						}
						else
						{
							PrepareNextWave(); 
						}
						
						return;
					}
				}
				
				// All Enemies destroyed -> Next Wave.
				if (myPlayerData.enemyPlayerData.troopData.deployedTroopObjectCount > 0 &&
					myPlayerData.enemyPlayerData.troopData.deployedTroopObjectCount == myPlayerData.enemyPlayerData.troopData.deadTroopObjectCount)
				{
					// The enemy counts are cumulative, so equality means every enemy deployed so
					// far is dead. This wave's log is sent before the next wave starts.
					StopWave ();
					
					CreateSpecialMissionActionLog(this.currentWave);
					_lastWonWaveTable = _listCDefenseMissionWave[_currentWaveListIndex-1];
					
					if(_defenseHud != null)
					{
						_defenseHud.OnWaveEnd(_listCDefenseMissionWave[_currentWaveListIndex-1], PrepareNextWave);
					}
					else
					{
						PrepareNextWave(); 
					}
					
					return;
				}
			}
			else	// Deploy SubWave
			{
				// An entry's time is its delay from the wave start. At most one entry is taken per
				// call, in list order.
				if (Time.time - _waveStartTime > _listCDefenseMissionWave[_currentWaveListIndex].time)
				{
					if(_listCDefenseMissionWave[_currentWaveListIndex].wave == this.currentWave)
					{
						DeploySubWave(_listCDefenseMissionWave[_currentWaveListIndex]);
						_currentWaveListIndex++;
					}
					
					// After the last entry deploys, UpdateWave stops being called, so the final
					// wave's end is handled by CheckGameOver.
					if (_currentWaveListIndex == _listCDefenseMissionWave.Count)
					{
						_isAllDeployed = true;
						return;
					}
				}
			}
		}
	}

	void PrepareNextWave() {
		_waveState = WaveState.PREPARE_NEXT_WAVE;
	}
	
	void PlayWave() {
		_waveState = WaveState.PLAYING;
	}
	
	void StopWave() {
		_waveState = WaveState.END;
	}

	void DeploySubWave(DefenseMissionWave defenseMissionWave)
	{
		StartCoroutine(DeploySubWaveInterval(defenseMissionWave));
	}

	/// <summary>
	/// Deploys count troops of the entry's troop type, 0.1 s apart. While the state is not BATTLE,
	/// an iteration deploys nothing and does not wait. A failed game object creation ends the
	/// sub-wave early.
	/// </summary>
	IEnumerator DeploySubWaveInterval(DefenseMissionWave defenseMissionWave)
	{

		for (int index = 0; index < defenseMissionWave.count; ++index)
		{
			if(state == StateType.BATTLE)
			{
				TroopObject troopObject = myPlayerData.enemyPlayerData.troopData.DeployTroopObject( defenseMissionWave.troopProductTable.troopResourceTable.troopType );
				Vector3 deployPos = RandomizeDeployPosition(defenseMissionWave);
				if (CreateTroopGoWithEffect(troopObject, deployPos))
				{
					yield return new WaitForSeconds(DEPLOY_INTERVAL);
				}
				else
				{
					yield break;
				}
			}
		}

		// Player troops left without a target get LOST_TARGET so they look for the newly deployed
		// enemies.
		if(myPlayerData.troopData.deployedTroopObjectCount > 0)
		{
			foreach(TroopObject playerTroopObject in myPlayerData.troopData.deployedTroopObjects)
			{
				if(playerTroopObject.compTroopObject.targetObject == null)
					playerTroopObject.compTroopObject.fsm.PerformTransition(Player.Troop.FSM.TroopTransitionType.LOST_TARGET, true);
			}
		}
		
	}	

	/// <summary>
	/// Starts at the sector's point, spreads along the edge by up to 7 units, adds the entry's
	/// random offset and clamps that axis to the map bounds. For example, LEFT_CENTER at z -21.5
	/// with spread 3 and random -2 gives z -20.5, and any result above -1 becomes -1. The x of side
	/// sectors and the z of top and bottom sectors stay fixed.
	/// </summary>
	Vector3 RandomizeDeployPosition(DefenseMissionWave defenseMissionWave)
	{
		Vector3 deployCenterPos = deploySectorList[defenseMissionWave.deploySector];
		
		bool isLeftRightDeploy = false;
		if(defenseMissionWave.deploySector == DeploySector.LEFT_TOP ||
			defenseMissionWave.deploySector == DeploySector.LEFT_CENTER ||
			defenseMissionWave.deploySector == DeploySector.LEFT_BOTTOM ||
			defenseMissionWave.deploySector == DeploySector.RIGHT_TOP ||
			defenseMissionWave.deploySector == DeploySector.RIGHT_CENTER ||
			defenseMissionWave.deploySector == DeploySector.RIGHT_BOTTOM)
		{
			isLeftRightDeploy = true;
		}
		
		if(isLeftRightDeploy)
		{
			float toTop = 7f;
			deployCenterPos.z = deployCenterPos.z + Random.Range(-toTop, toTop);	// spread to top and bottom
		}
		else
		{
			float toTop = 7f;
			deployCenterPos.x = deployCenterPos.x + Random.Range(-toTop, toTop);	// spread to left and right
		}
		
		float random = Random.Range(-defenseMissionWave.random, defenseMissionWave.random); 
		if(isLeftRightDeploy)
		{
			deployCenterPos.z = Mathf.Clamp(deployCenterPos.z + random, BOTTOM, TOP);
		}
		else
		{
			deployCenterPos.x = Mathf.Clamp(deployCenterPos.x + random, LEFT, RIGHT);
		}
		
		return deployCenterPos;
		
	}

	public float remainingWaveTotalHp { get; private set; }

	/// <summary>
	/// Share of total enemy HP destroyed: a total of 2000 with 500 remaining gives 0.75. It is 0
	/// when the total is 0.
	/// </summary>
	public float waveHpDestroyedRate
	{
		get
		{
			if (waveTotalHp > 0f)
			{
				return ((waveTotalHp - remainingWaveTotalHp) / waveTotalHp);
			}
			return 0f;
		}
	}
    #endregion

    #region Destroy
    /// <summary>
    /// Player-chosen end. It stops the wave loop and takes the outcome from IsMissionSuccess, so a
    /// DEFENSE retreat still wins when enough enemy HP was destroyed.
    /// </summary>
    public void Retreat()
	{
        StopWave();
		if(IsMissionSuccess())
		{
			_winBattle = true;
		}
		else
		{
			_winBattle = false;
		}
		EndBattle(null);
	}

	// ugly codes having most logic..
	void CheckGameOver(object destroyedObject)
	{
		// Death callback for enemy troops, heroes and buildings. An enemy troop lowers the wave's
		// alive count and remaining HP, updates acquired rewards and wins the battle when every
		// enemy is deployed and dead. A hero or building checks the loss conditions for the
		// mission type and ends the battle with the outcome from IsMissionSuccess.
		if (destroyedObject is TroopObject)
		{
			//NOTE: 공격 유닛 관련 업데이트.
			if(_currentWaveAttackerTroopInfo != null)
			{
				_currentWaveAttackerTroopInfo.aliveTroopCount --;
				
				if(_defenseHud != null)
				{
					_defenseHud.OnTroopInfoChanged( _currentWaveAttackerTroopInfo.aliveTroopCount );
				}
			}
			
			TroopObject destroyedTroopObject = destroyedObject as TroopObject;
			// Subtracts the troop type's table hp; for example, with a total of 2000, a dead troop
			// with table hp 100 raises the rate by 0.05.
			remainingWaveTotalHp -= destroyedTroopObject.troopProductTable.hp;
			
			if (Main.instance.gameMode == Main.GameModeType.DEFENSE_MISSION && currentMissionTable.missionType == MissionType.DEFENSE)
			{
				PlayEffectCollectGold(destroyedTroopObject);
				PlayEffectCollectNectar(destroyedTroopObject);
			}
			
			if (_goldRewardLeft != null)
			{
				// For example, a 1000 gold reward at rate 0.35 gives 350 acquired; the cast
				// truncates.
				acquiredGold = (int)((float)_goldRewardLeft.count * waveHpDestroyedRate);
			}
			
			if (_nectarRewardLeft != null)
			{
				acquiredNectar = (int)((float)_nectarRewardLeft.count * waveHpDestroyedRate);
			}
			
			// defense mission destory is over when all enemy tropps are dead
			// last wave clear is over when all  is dead.
			if ( IsDeployedEnemyTroopAllDead() )
			{
				// The enemy has no undeployed troops left and all deployed ones are dead. The last
				// deployed table entry becomes the last won wave.
				_lastWonWaveTable = _listCDefenseMissionWave[_currentWaveListIndex-1];
				_winBattle = true;
				EndBattle(null);
			}
		}
		else
		{
			bool isGameOver = false;
			
			// check hero
			if (destroyedObject is HeroObject)
			{
				// In DEFENSE, a hero death ends the battle only when IsDefenseMissionGameOver also
				// holds.
				if(currentMissionTable.missionType == MissionType.DEFENSE)
				{
					if ( IsDefenseMissionGameOver() )
					{
						isGameOver = true;
					}
				}
				
				// Keyed by hero id; the dictionary is cleared at each wave start.
				_deadHeroesDuringWave.Add( (destroyedObject as HeroObject).id, destroyedObject as HeroObject );
				
				if(currentMissionTable.missionType == MissionType.SPECIAL_DEFENSE)
				{
					_defenseHud.OnHeroKilled( (destroyedObject as HeroObject) );
				}
			}

			// check bgobject
			if (destroyedObject is BgObject)
			{
				BgObject destroyedBgObject = destroyedObject as BgObject;
				if (destroyedBgObject.bgTargetCategory == BgTargetCategoryType.DEFENSE)
				{
					// recaculate
					_totalAliveDefenses = 0;
					
					// Recounts from scratch, skipping defenses under upgrade, so the label matches
					// the count made at load.
					var defenses = myPlayerData.bgData.GetBgObjectsByCategory(BgTargetCategoryType.DEFENSE);
					foreach(BgDefense defense in defenses)
					{
						if(!defense.isBeingUpgraded && defense.isAlive)
							_totalAliveDefenses++;
					}
					_defenseHud.destroyedRateLabel.text = _totalAliveDefenses + " / " + _totalDefenses;
				}
				
				// Special defense is lost only when every building is destroyed. Other missions
				// end when the town hall falls or when IsDefenseMissionGameOver holds.
				if(currentMissionTable.missionType == MissionType.SPECIAL_DEFENSE)
				{
					// no defence, no hall..
					if(myPlayerData.bgData.IsAllBgObjectsDestroyed)
					{
						isGameOver = true;
					}
				}
				else
				{
					if(destroyedBgObject.bgType == BgType.TOWNHALL)
					{
						isGameOver = true;
					}
					
					if ( IsDefenseMissionGameOver() )
					{
						isGameOver = true;
					}
				}

                BgWall destroyedBgWall = destroyedBgObject as BgWall;
                if (destroyedBgWall != null)
                {
                    ArrangeDestroyedWall(destroyedBgWall);
                }                
			}
			
			if (isGameOver)
			{
				// The outcome still comes from IsMissionSuccess: a DEFENSE battle that lost its
				// town hall counts as won if the destroyed-HP percent reached the one-star
				// threshold.
				if(IsMissionSuccess())
				{
					_winBattle = true;
				}
				else
				{
					_winBattle = false;
				}

				EndBattle(null);
			}
		}
	}

	/// <summary>
	/// True only when every deployed hero is dead, no usable defense is alive, and the player's
	/// troops are all deployed and all dead. With no heroes deployed, 0 == 0 satisfies the hero
	/// part.
	/// </summary>
	bool IsDefenseMissionGameOver()
	{
		if(myPlayerData.heroData.deadHeroObjectCount == myPlayerData.heroData.deployedHeroObjectCount &&
			_totalAliveDefenses <= 0 &&
			myPlayerData.troopData.isAllTroopObjectsDeployed &&
			myPlayerData.troopData.isAllDeployedTroopObjectsDead)
		{
			return true;
		}
		
		return false;
	}	

	/// <summary>
	/// Handles deaths of the player's own troops and counts LIGHT race troops only; the villagers
	/// made in CreateVillagers are DARK and do not match. Each death is recorded for the wave log
	/// and for the battle, then a DEFENSE mission checks for its end.
	/// </summary>
	public override void OnDeathMyTroop(object destroyedObject)
	{
		if (destroyedObject is TroopObject && (destroyedObject as TroopObject).troopRaceType == TroopRaceType.LIGHT)
		{
			TroopObject troopObject = destroyedObject as TroopObject;
			_deadTroopsDuringWave.Add(troopObject.id, troopObject);
			
			deadTroopObjects.Add(troopObject);

			if ( currentMissionTable.missionType == MissionType.DEFENSE && IsDefenseMissionGameOver() )
			{
				if(IsMissionSuccess())
				{
					_winBattle = true;
				}
				else
				{
					_winBattle = false;
				}
				EndBattle(null);
			}
		}
	}

	public override void OnDeathEnemyTroop(object destroyedObject)
	{
		CheckGameOver(destroyedObject);
	}

	/// <summary>
	/// DEFENSE succeeds when the destroyed-HP percent reaches the one-star threshold; for example,
	/// rate 0.42 against threshold 40 gives 42 &gt;= 40. Other types need the final wave to be
	/// current and every enemy to be deployed and dead.
	/// </summary>
	bool IsMissionSuccess()
	{
		if (currentMissionTable.missionType == MissionType.DEFENSE)
		{
			return (waveHpDestroyedRate * 100 >= ConfigDataTable.instance.defenseMissionOneStarDestroyRate);
		}
		else
		{
			if (IsFinalWave( currentWave ) &&
				IsDeployedEnemyTroopAllDead())
			{
				return true;
			}
		}
		
		return false;
	}

	bool IsDeployedEnemyTroopAllDead()
	{
		if(myPlayerData.enemyPlayerData.troopData.isAllTroopObjectsDeployed &&
			myPlayerData.enemyPlayerData.troopData.isAllDeployedTroopObjectsDead)
		{
			return true;
		}
		
		return false;
	}
	#endregion
	
	#region User input
	protected override bool Deploy(Vector3 worldPos)
	{
		// After a successful deploy, the HUD refreshes its troop counts.
		if (base.Deploy(worldPos))
		{
			_defenseHud.UpdateTroopUI();
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// Troop deployment is allowed only for missions with useTroop; the position and tile checks
	/// below accept any point.
	/// </summary>
	protected override bool IsDeployAllowed()
	{
		if (currentMissionTable != null && currentMissionTable.useTroop == true)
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

	protected override Player.Troop.TroopType GetDeployTroopType()
	{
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
	
	/// <summary>
	/// The player defends, and the enemy PlayerData built in SetupWaveData attacks.
	/// </summary>
	protected override PlayerData GetDefender()
	{
		return myPlayerData;
	}

	protected override PlayerData GetAttacker()
	{
		if (myPlayerData != null)
		{
			return myPlayerData.enemyPlayerData;
		}
		return null;
	}

	/// <summary>
	/// Positions are used unchanged; the quarter map controller resolves walkable points in
	/// GetWalkablePos.
	/// </summary>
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
		return myPlayerData.troopData.isAllTroopObjectsDeployed;
	}
	
	#endregion
	
	/// <summary>
	/// Builds and sends one wave's log, for special defense only. It runs when a wave is won and
	/// again from EndBattleCoroutine for the wave in progress. The once-only flags, the per-wave
	/// dead lists and _triggeredTraps keep each fact from being reported twice.
	/// </summary>
	private void CreateSpecialMissionActionLog(int wave)
	{
		if( currentMissionTable.missionType != MissionType.SPECIAL_DEFENSE )
			return;
		
        ActionLogType logType = ActionLogType.SPECIAL_MISSION_WAVE_END;
        
        // for rank
        string missionId = currentMissionTable.id;
        // The wave number also serves as the key into _waveRewardList.
        int missionLevel = wave;

        Dictionary<string, object> attackedTroopCounts = null;
        
        List<object> attackedHeros = null;
   
        bool isAttackedTrojanHorse = false;
        bool isAttackedGuildTroops = false;
        int attackedPercent = 0;       

        List<object> usedTraps = null;

        attackedTroopCounts = new Dictionary<string, object>();
        var troopData = myPlayerData.troopData;

        if(_isTrojanHorseActionLogAllowed)
        {
			// Reports the first trojan horse among deployed troops that is neither external nor
			// donated, then blocks the flag for later waves.
			foreach (TroopObject troopObject in troopData.deployedTroopObjects)
			{
                if(troopObject.isExternal)
                    continue;

                if(troopObject.isDonationTroop)
                    continue;
				
				if (troopObject.troopType == TroopType.TROJANHORSE)
				{
					isAttackedTrojanHorse = true;
                    _isTrojanHorseActionLogAllowed = false;
					break;
				}
			}
		}

		// troop count.
		foreach (KeyValuePair<string, TroopObject> pair in _deadTroopsDuringWave)
		{
            var deadTroopObject = pair.Value;

            if(deadTroopObject.isExternal)
                continue;
            if(deadTroopObject.isDonationTroop)
                continue;

            // Counts this wave's dead troops by type name, leaving out external, donation and
            // trojan horse troops.
            string troopType = deadTroopObject.troopType.ToString();

			if (deadTroopObject.troopType == TroopType.TROJANHORSE)
                continue;
			
			if (!deadTroopObject.isAlive)
			{
				if (attackedTroopCounts.ContainsKey(troopType))
				{
					int troopCount = System.Convert.ToInt32(attackedTroopCounts[troopType]);
					attackedTroopCounts[troopType] = ++troopCount;
				}
				else
				{
                    attackedTroopCounts.Add(deadTroopObject.troopType.ToString(), 1);
				}
			}
		}
		
		// has been deployed in donation.
        if (isDeployedDonationTroops && _isGuildTroopsActionLogAllowed)
        {
			_isGuildTroopsActionLogAllowed = false;
            isAttackedGuildTroops = true;
        }

		//hero info.
        attackedHeros = new List<object>();
        foreach (HeroObject hero in heroObjectsInHeroTemple)
        {
            attackedHeros.Add(hero.id);

            // Every temple hero is listed and stamped with the current server time; a nonzero
            // stamp makes ActivateInterval leave the hero out.
            if (myPlayerData.heroData.GetHeroObjectByHeroID(hero.id) != null)
            {
				myPlayerData.heroData.GetHeroObjectByHeroID(hero.id).sleepStartTime = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();
            }
        }
		
		usedTraps = new List<object>();
		List<BgObject> trapList = myPlayerData.bgData.GetBgObjectsByType<BgTrap>();
        foreach (BgTrap bgTrap in trapList)
        {
            CompBgTrap compBgTrap = bgTrap.compBgTrap;
            // Only traps not reported in an earlier log of this battle are added.
            if (compBgTrap.isTrapTriggered && !_triggeredTraps.ContainsKey(bgTrap.id))
            {
				_triggeredTraps.Add(bgTrap.id, bgTrap);
                usedTraps.Add(bgTrap.id);
            }
        }
		
		long timerecord = 0;
		
		// The time record is sent for the final wave only. endTime is set in EndBattle, so a log
		// sent before it uses an endTime of 0.
		if(IsFinalWave(wave))
		{
			timerecord = endTime - startTime;
		}
		
		var attackTroopInfo = GetCurrentWaveAttackerTroopInfo();
		
		// Percent of the wave's troops killed, truncated: a total of 20 with 5 alive gives 75.
		// Only a full 100 adds the wave reward to the totals.
		float numerator = (attackTroopInfo.totalTroopCount - attackTroopInfo.aliveTroopCount);
		float denominator = attackTroopInfo.totalTroopCount;
            
		attackedPercent = (int)( (numerator / denominator) * 100);
		
		if(attackedPercent >= 100)
		{
			//NOTE: 웨이브 보상 누적.
			totalWaveReward.gold +=  _waveRewardList[missionLevel].gold;
			totalWaveReward.nectar +=  _waveRewardList[missionLevel].nectar;
			
			// Merges stone counts by key: a total of {a:2} plus a wave with {a:3, b:1} gives {a:5,
			// b:1}.
			if(_waveRewardList[missionLevel].heroExpStones != null && _waveRewardList[missionLevel].heroExpStones.Count > 0)
			{
				for(int i =0; i<_waveRewardList[missionLevel].heroExpStones.Count; i++)
				{
					if(totalWaveReward.heroExpStones.ContainsKey(_waveRewardList[missionLevel].heroExpStones.ElementAt(i).Key))
					{
						totalWaveReward.heroExpStones[_waveRewardList[missionLevel].heroExpStones.ElementAt(i).Key] += _waveRewardList[missionLevel].heroExpStones.ElementAt(i).Value;
					}
					else
					{
						totalWaveReward.heroExpStones.Add(_waveRewardList[missionLevel].heroExpStones.ElementAt(i).Key, _waveRewardList[missionLevel].heroExpStones.ElementAt(i).Value);
					}
				}
			}

		}
		
		// GetWaveReward returns null for a wave with no table reward.
		NetworkManager.instance.RequestActionLogSpecialMission(missionId, wave, GetWaveReward(wave), attackedTroopCounts, attackedHeros,isAttackedTrojanHorse, isAttackedGuildTroops, attackedPercent, usedTraps, timerecord, logType);

		// The stored action logs are synced after the final wave only.
		if(IsFinalWave(wave))
		{
			Main.instance.myPlayerDataManager.SyncActionLogData(null, true, false, true);
		}
    }
	
	/// <summary>
	/// For non-special missions. It derives stars from the destroyed-HP percent, scales each
	/// mission reward by that percent, caps gold and nectar by free storage and hands out hero exp.
	/// It then stamps heroes asleep and stores the progress; a lost battle gets 0 stars and an
	/// empty reward list.
	/// </summary>
	void CreateMissionResult(bool isComplete)
	{
		PlayerData playerData = Main.instance.myPlayerDataManager.playerData;
		
		MissionData missionData = playerData.missionData;
		MissionProgressInfo missionProgressInfo = missionData.GetMissionProgressInfo(currentMissionTable.id);
		
		int rate = 0;
		int healthRate = (int)(waveHpDestroyedRate * 100);
		int missionAchiveRate = healthRate;
		
		List<MissionReward> rewardList = new List<MissionReward>();

		int gem = 0;
		int gold = 0;
		int nectar = 0;
		
		// Thresholds are checked in rising order so the highest one reached sets the stars; 70
		// against thresholds 40, 60 and 90 gives 2.
		if (isComplete) {
			if (healthRate >= ConfigDataTable.instance.defenseMissionOneStarDestroyRate) {
				rate = 1;
			}
			if (healthRate >= ConfigDataTable.instance.defenseMissionTwoStarDestroyRate) {
				rate = 2;
			}
			if (healthRate >= ConfigDataTable.instance.defenseMissionThreeStarDestroyRate) {
				rate = 3;
			}
			
			if (missionAchiveRate > 0) {
				// reward
				for ( int i = 0; i < missionProgressInfo.rewardList.Count; i++ ){

					float originCount = (float)missionProgressInfo.rewardList[i].count;
					MissionReward reward = new MissionReward();
					
					// The cast comes before the division: 1000 gold at 45 percent gives 45000 /
					// 100 = 450.
					reward.count = (int)(originCount * missionAchiveRate) / 100;

					if( missionProgressInfo.rewardList[i].type.Equals(MissionRewardType.GOLD) ){
						
						// Capped by free storage: with capacity 5000 and 4700 stored, 450 becomes
						// 300.
						int maxGoldGoldCapacity = myPlayerData.bgData.totalGoldCapacity - myPlayerData.bgData.totalGold;
						reward.count = ( maxGoldGoldCapacity >= reward.count )? reward.count: maxGoldGoldCapacity;
						gold = reward.count;
						reward.type = MissionRewardType.GOLD;
						
					}else if( missionProgressInfo.rewardList[i].type.Equals(MissionRewardType.NECTAR) ){
						
						int maxNectarCapacity = myPlayerData.bgData.totalNectarCapacity - myPlayerData.bgData.totalNectar;
						reward.count = ( maxNectarCapacity >= reward.count)? reward.count: maxNectarCapacity;
						nectar = reward.count;
						reward.type = MissionRewardType.NECTAR;
						
					}else if ( missionProgressInfo.rewardList[i].type == MissionRewardType.GEM ) 
					{
						// Gems are not scaled by the percent; the full count is given.
						reward.type = MissionRewardType.GEM;
						if ( isComplete ){
							reward.count = missionProgressInfo.rewardList[i].count;
							gem = missionProgressInfo.rewardList[i].count;
						}
					}else if ( missionProgressInfo.rewardList[i].type == MissionRewardType.HERO_EXP )
					{
						reward.type = MissionRewardType.HERO_EXP;
						
						// Hero exp goes only to temple heroes below max level. The list holds the
						// same HeroObject instances, so the exp is added to the real heroes.
						if ( heroObjectsInHeroTemple.Count > 0 ) { 
							
							List<HeroObject> clonedHeroObjects = new List<HeroObject>();
							Dictionary<HeroObject, int> heroIndexDic = new Dictionary<HeroObject, int>(); // 영웅 sort를 위해서 추가함.
							int heroIndex = 0;
							foreach(HeroObject obj in heroObjectsInHeroTemple)
							{
								heroIndexDic.Add(obj, heroIndex);
								heroIndex++;
								
								if (obj.isMaxLevel) continue;
								clonedHeroObjects.Add(obj);
							}
							
							// Sorted by exp still needed, smallest first, with ties kept in temple
							// order through heroIndexDic.
							clonedHeroObjects.Sort( (HeroObject cmp1, HeroObject cmp2)=>
								{
									int heroOneNeedExp = HeroTable.instance.GetHeroMaxExp(cmp1.heroProductTable.grade) - cmp1.exp;
									int heroTwoNeedExp = HeroTable.instance.GetHeroMaxExp(cmp2.heroProductTable.grade) - cmp2.exp;
									
									if( heroOneNeedExp == heroTwoNeedExp ) {
										int indexCmp1 = heroIndexDic[cmp1];
										int indexCmp2 = heroIndexDic[cmp2];
										
										return indexCmp1.CompareTo(indexCmp2);
									}
									
									return heroOneNeedExp.CompareTo(heroTwoNeedExp);
								}
							);
							
							int restExp = (int)(originCount * missionAchiveRate / 100f);
							
							int totalGotExp = 0;
							// Each step gives the first hero an even share of what is left, capped
							// at its need, then removes it. For example, 300 exp with needs 50,
							// 200 and 500 gives shares 100, 125 and 125, paid as 50, 125 and 125.
							// Exp left when the list empties is not given.
							while(restExp > 0)
							{
								int totalHero = clonedHeroObjects.Count;
								if (totalHero == 0)
								{
									break;
								}
								
								HeroObject checkHero = clonedHeroObjects.ElementAt(0);
								
								int shareExp = (restExp/totalHero);	// fix: 소수점은 버림...
								
								int heroNeedExp = HeroTable.instance.GetHeroMaxExp(checkHero.heroProductTable.grade) - checkHero.exp;
								
								if(shareExp > heroNeedExp)	// 보유해야 할 최댓값 초과할 시.
								{
									checkHero.exp += heroNeedExp;
									
									restExp -= heroNeedExp;
									totalGotExp += heroNeedExp;
								}
								else
								{
									checkHero.exp += shareExp;
									
									restExp -= shareExp;
									totalGotExp += shareExp;
								}
								
								clonedHeroObjects.RemoveAt(0);
							}
							
							// The reported reward is the exp actually given, not the scaled
							// amount.
							reward.count = totalGotExp;
						} else {
							reward.count = 0;
						}
					}	// else
					
					rewardList.Add(reward);
				}
			}// achive
		}
		
		// Every temple hero is stamped, won or lost.
		foreach(HeroObject heroObj in heroObjectsInHeroTemple)
		{
			heroObj.sleepStartTime = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();
		}
		
		// Kept for the result window that ActivateResultWindow pushes.
		_receivedRewardListForMission = rewardList;
		missionData.UpdateMissionProgressInfo(currentMissionTable.id, isComplete, rate, rewardList);
		
		CreateActionLogDefenseMissionResult(gem, gold, nectar, (int)(waveHpDestroyedRate*100));
	}
	
	/// <summary>
	/// Reports the mission end with rewards, destroyed percent, temple hero ids and triggered trap
	/// ids, which stay null when the base has no traps. Dead deployed player troops are counted by
	/// type name; trojan horse and donation troops only set flags, and external ones are skipped.
	/// </summary>
	void CreateActionLogDefenseMissionResult(int gem, int gold, int nectar, int destroyedRate)
	{
		Dictionary<string, object> troops = new Dictionary<string, object>();

        List<object> attackedHeroIds = new List<object>();
        foreach (HeroObject hero in Main.instance.defenseMissionController.heroObjectsInHeroTemple)
        {
            attackedHeroIds.Add(hero.id);
        }

		// trap
		bool isTrojanHorse = false;
		bool isDonationTroop = false;
        List<BgObject> trapList = myPlayerData.bgData.GetBgObjectsByType<BgTrap>();
        List<object> attackedTrapObjs = null;
        if (trapList.Count > 0)
        {
            attackedTrapObjs = new List<object>();
            foreach (BgTrap bgTrap in trapList)
            {
                CompBgTrap compBgTrap = bgTrap.compBgTrap;
                if (compBgTrap.isTrapTriggered)
                {
                    attackedTrapObjs.Add(bgTrap.id);
                }
            }
        }

		// troop count.
		PlayerData attackPlayerData = Main.instance.myPlayerDataManager.playerData;
		TroopData troopData = attackPlayerData.troopData;
		foreach (TroopObject to in troopData.deployedTroopObjects)
		{
            if (to.isExternal)
                continue;
			
			if (to.troopType == TroopType.TROJANHORSE)
			{
				isTrojanHorse = true;
				continue;
			}
			
			if (to.isDonationTroop)
			{
				isDonationTroop = true;
				continue;
			}
						
			string troopType = to.troopType.ToString();
			
			if (!to.isAlive)
			{
				if (troops.ContainsKey(troopType))
				{
					int troopCount = System.Convert.ToInt32(troops[troopType]);
					troops[troopType] = ++troopCount;
				}
				else
				{
					troops.Add(to.troopType.ToString(), 1);
				}
			}
		}	
		
		NetworkManager.instance.RequestActionLogMission(currentMissionTable.id, gold, nectar, gem, false, troops, attackedHeroIds, isTrojanHorse, destroyedRate, attackedTrapObjs, isDonationTroop, ActionLogType.MISSION_DEFENSE_END);
    }
    #region BattleResult

    /// <summary>
    /// Single path for finishing a battle, reached from death checks, retreat and the time limit.
    /// _endBattleInvoked makes later calls do nothing until Init. It removes the time limit timer,
    /// records endTime and sets WIN or LOSE from _winBattle before starting the result coroutine.
    /// </summary>
    public void EndBattle(object args)
	{
		if( _endBattleInvoked == false )
		{
			if (PopupManager.instance.IsPopupActive())
			{
				PopupManager.instance.Dequeue();
			}

			_endBattleInvoked = true;
			
			Main.instance.backButtonAction = null;

			if( currentMissionTable.missionType == MissionType.SPECIAL_DEFENSE)
			{
				_defenseHud.endBattleButtonGo.SetActive(false); // this is for bug fixings after ending battle
			}
			
            if (TimerManager.instance.IsTimerExist(GetTimeLimitTimerKey()))
            {
                TimerManager.instance.RemoveTimerItem(GetTimeLimitTimerKey());
            }

			endTime = (long)(Time.time*1000);

            if (_winBattle)
            {
                state = StateType.WIN;
            }
            else
            {
                state = StateType.LOSE;
            }
			
			StartCoroutine(EndBattleCoroutine());
		}
	}

	/// <summary>
	/// Waits 2 seconds at normal timer speed, then settles troops and shows results.
	/// </summary>
	IEnumerator EndBattleCoroutine()
	{
		if (currentMissionTable == null)
		{
			NguiController.instance.ShowProgressDialog();
		}

		TimerManager.instance.speed = 1f;
		ChangeAniStateBattleWin();
		// 흔들림 끝나가는 것 보여주기
		yield return new WaitForSeconds(2f);
		
		// For troop missions: on a loss every deployed troop is marked dead, summons are removed
		// and donated troops are marked dead, then RestoreHealthyTroops runs.
		if(currentMissionTable.useTroop)
		{
			if (_winBattle == false)
			{
				foreach( TroopObject to in myPlayerData.troopData.deployedTroopObjects)
				{
					to.isAlive = false;
				}		
			}
			myPlayerData.troopData.RemoveAllSummonedTroops();

			if(isDeployedDonationTroops)
            {
                for (int index = 0; index < deployedTroopObjectsInDonation.Count; ++index)
                {
                    deployedTroopObjectsInDonation[index].isAlive = false;
                }
            }
            // return spared tropp
			Main.instance.myPlayerDataManager.playerData.troopData.RestoreHealthyTroops();
		}

		// get contents from special mission need to save win status, so it is not checked in the previous.

		if ( currentMissionTable.missionType == MissionType.SPECIAL_DEFENSE )
		{
			// Logs the wave in progress, then shows the totals from fully killed waves. Wave
			// numbers are zero-based, so lastClearedWaveNum adds 1; with no won wave it is 0 and
			// the tracking call gets -1.
			CreateSpecialMissionActionLog(this.currentWave);
			
			EventManager.instance.battleResult = EventManager.battleResultState.SPECIALDEFENSE;
            SpecialMissionResultWindow.InitArguments initArgs= new SpecialMissionResultWindow.InitArguments();
            initArgs.alreadyWin = _winBattle;
            initArgs.gold =  totalWaveReward.gold;
            initArgs.nectar = totalWaveReward.nectar;
            initArgs.heroExpStones = totalWaveReward.heroExpStones;
            initArgs.timeRecord = endTime-startTime;
			if(_lastWonWaveTable != null)
			{
				initArgs.lastWaveName = _lastWonWaveTable.name;
				initArgs.lastClearedWaveNum = _lastWonWaveTable.wave+1;
				
				FiveRocksManager.instance.TrackSpecialMission(currentMissionTable.id,  _lastWonWaveTable.wave, _winBattle);
				if(_winBattle)
					FiveRocksManager.instance.TrackClearSpecialMission(currentMissionTable.id);
			}
			else
			{
				initArgs.lastWaveName = LocalizationSystem.LocalizationType.SpecialMissionWindow_Nowave.ToString();
				initArgs.lastClearedWaveNum = 0;
				
				FiveRocksManager.instance.TrackSpecialMission(currentMissionTable.id, -1, _winBattle);
			}

			WindowManager.instance.PushWindow<SpecialMissionResultWindow>(initArgs);
			FiveRocksManager.instance.SetUserTrophy(Main.instance.myPlayerDataManager.playerData.basicData.trophy);

			_defenseHud.gameObject.SetActive(false);
			
		}else if (currentMissionTable != null)
		{
			// Rewards and progress are stored before the win or lose UI is built.
			CreateMissionResult(_winBattle);
			CreateBattleResultUI(_winBattle); // fixed for win, lose popup. in tutorial
		}
	}	

	/// <summary>
	/// Pops the top window, clears popups and progress bars and hides the HUD, then enters the WIN
	/// or LOSE UI mode so battle input ends.
	/// </summary>
	void CreateBattleResultUI(bool isWon)
	{
		// win 상태가 결정된 상태에서 할 수 있는 액션을 차단 하기 위한 용도로 UIMode를 사용
		// 클릭/드래그 동작을 차단하기 위해서 My player 가 지닌 UI mode를 초기화
		//My HUD destroy
		WindowManager.instance.PopWindow();
		PopupManager.instance.Clear();
		NguiController.instance.RemoveProgressBarAll();
		NguiController.instance.ActivateHud(NguiController.HudType.None);

		if (isWon) {
			state = StateType.WIN;
			uiMode = UIModeType.WIN_ENTERING;
			StartCoroutine(WinInterval());
		} else {
			state = StateType.LOSE;
			uiMode = UIModeType.LOSE_ENTERING;
			StartCoroutine(LoseInterval());
		}
	}

	IEnumerator LoseInterval()
	{
		uiMode = UIModeType.LOSE;
		UIResult(false);
		
		AudioController.StopMusic ();
		if(Settings.instance.music && AudioController.IsValidAudioID("Lose")){
			AudioController.PlayMusic("Lose", Settings.instance.musicVolume);
		}
		yield break;
	}

	IEnumerator WinInterval()
	{
		uiMode = UIModeType.WIN;
		UIResult(true);
		
		WhiteInOut.instance.WhiteIn(0.5f);
      
        AudioController.StopMusic();
        if (Settings.instance.music && AudioController.IsValidAudioID("Win"))
        {
            AudioController.PlayMusic("Win", Settings.instance.musicVolume);
        }
		yield break;
	}
	
    #region TimeOver
	
	/// <summary>
	/// Replaces any running timer under the same key, so each wave with a limit restarts the
	/// countdown from its own value. OnTimeLimit then ends the battle as lost.
	/// </summary>
	void SetTimeLimit(long timeLimit)
	{
		if(timeLimit > 0)
		{
			if (TimerManager.instance.IsTimerExist(GetTimeLimitTimerKey()))
			{
				TimerManager.instance.RemoveTimerItem(GetTimeLimitTimerKey());
			}
			TimerManager.instance.AddTimerItem(TimerManager.TimerType.LocalGameTime, GetTimeLimitTimerKey(), OnTimeLimit, null, timeLimit);
		}
    }

    public string GetTimeLimitTimerKey()
    {
        return "DefenseMissionTimeLimit";
    }
	
	void OnTimeLimit(object arg)
	{
		_winBattle = false;
		EndBattle(null);
	}
	
	#endregion
	
    #endregion

	/// <summary>
	/// Spawns 5 coin effects at the troop's position, each picked at random from 3 prefabs and
	/// scaled 0.7. Each is tweened over 1 to 1.5 seconds to a ground-height point within 4 units on
	/// x and z.
	/// </summary>
	public static void PlayEffectCollectGold(TroopObject troopObject)
	{
		Vector3 pos = troopObject.position;

		string[] goldEffectArray = { "CollectGold01", "CollectGold02", "CollectGold03" };
		int effectCount = 5;
		for (int i = 0; i < effectCount; ++i)
		{
			GameObject effect = JEffect.instance.Play( goldEffectArray[ Random.Range(0,goldEffectArray.Length) ],
				pos,
				Quaternion.Euler(0f, 0f, 0f),
				new Vector3(0.7f, 0.7f, 0.7f) );

			JTransform_PositionYCurve tween = effect.GetComponent<JTransform_PositionYCurve>();
			tween.yCurve = JCurve.GetCurve( "CollectGold" );

			tween.multiplyCurve = Random.Range(5.0f, 10.0f );
			tween.speedCurve = JCurve.GetCurve( "CollectSpeed" );
			
			tween.isTargetLocalPosition = false;
			
			tween.tweenTime = Random.Range( 1.0f, 1.5f );
			tween.targetPosition = new Vector3( pos.x + Random.Range( -4.0f, 4.0f ), 0f, pos.z + Random.Range( -4.0f, 4.0f ) );
			
			tween.PlayFromCurrentPosition();
		}
	}

	/// <summary>
	/// Only troops with a registered effect show nectar. The effect moves to the troop and any
	/// pending stop timer for that troop is replaced by a new 200 ms one. The particle cap is
	/// scaled by the troop's share of total HP with a minimum of 1; cap 100 and share 0.05 give 5.
	/// </summary>
	void PlayEffectCollectNectar(TroopObject troopObject)
	{
		if (_nectarCollectEffectList.ContainsKey(troopObject))
		{
			ParticleSystem effect = _nectarCollectEffectList[troopObject];
			if (effect != null)
			{
				effect.gameObject.transform.position = troopObject.position;
					

				//NOTE: Delete exist timer.
				if(TimerManager.instance.IsTimerExist("stealEffect_"+troopObject.id))
				{
					TimerManager.instance.RemoveTimerItem("stealEffect_"+troopObject.id);
				}
				
				float liveTime = 0.2f;
					
				float healthRate = troopObject.troopProductTable.hp / waveTotalHp;
				TimerManager.instance.AddTimerItem(TimerManager.TimerType.LocalGameTime, "stealEffect_"+troopObject.id, CallBackDisableEmission, effect, (int)(1000f * liveTime) );

				int addAmount = (int)((float)effect.maxParticles * healthRate);
				effect.maxParticles = Mathf.Clamp(addAmount, 1, addAmount);
				
				effect.enableEmission = true;
			}
		}
	}

	/// <summary>
	/// Timer callback; the argument is the ParticleSystem passed when the timer was added.
	/// </summary>
	void CallBackDisableEmission(object arg)
	{
		ParticleSystem effect = arg as ParticleSystem;
		
		if(effect != null)
			effect.enableEmission = false;
	}

	/// <summary>
	/// Copies gold and nectar into a new reward, but heroExpStones is the same dictionary as the
	/// stored one. Returns null for a wave with no reward.
	/// </summary>
	public DefenseReward GetWaveReward(int wave)
	{
		if(_waveRewardList.Count > 0 && _waveRewardList.ContainsKey(wave))
		{
			return new DefenseReward(){
				gold = _waveRewardList[wave].gold, 
				nectar = _waveRewardList[wave].nectar,
				heroExpStones = _waveRewardList[wave].heroExpStones
			};
		}
		else
		{
			return null;
		}
    }

	/// <summary>
	/// Returns a copy, so changes to it don't touch the live counts; null before the first wave
	/// starts.
	/// </summary>
	public WaveTroopInfo GetCurrentWaveAttackerTroopInfo()
	{
		if(this._currentWaveAttackerTroopInfo != null)
		{
			return new WaveTroopInfo()
			{
				totalTroopCount = this._currentWaveAttackerTroopInfo.totalTroopCount,
				aliveTroopCount = this._currentWaveAttackerTroopInfo.aliveTroopCount
			};
		}

		return null;
	}

	/// <summary>
	/// Troop count of the current wave and how many are still alive; CheckGameOver decrements the
	/// alive count on each enemy death.
	/// </summary>
	public class WaveTroopInfo
	{
		public int totalTroopCount{ get; set;}
		public int aliveTroopCount{ get; set;}
		
		public WaveTroopInfo()
		{
		}
	}

	WaveTroopInfo _currentWaveAttackerTroopInfo = null;

	/// <summary>
	/// Index into the wave list. During PLAYING it is the next entry to deploy; once the wave is
	/// fully out it points at the next wave's first entry, or equals the count at the end.
	/// </summary>
	int _currentWaveListIndex = 0;
	float _waveStartTime = 0;

	/// <summary>
	/// Set when no entries remain; UpdateBattleMode then stops calling UpdateWave.
	/// </summary>
	bool _isAllDeployed = false;

	/// <summary>
	/// Defenses not under upgrade at load, and how many of them are alive; both feed the HUD label
	/// and the loss check.
	/// </summary>
	int _totalDefenses = 0;
	int _totalAliveDefenses = 0;
	
	int _totalWaveCount = 0;

	/// <summary>
	/// In preset mode, counts the preset troops of the type; otherwise returns the count taken from
	/// undeployed troops in ActivateInterval. Unknown types give 0.
	/// </summary>
	public int GetTroopObjectCount(Player.Troop.TroopType troopType, bool isPreset)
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
	/// Compares with the wave number of the last table entry, which relies on the list being in
	/// wave order.
	/// </summary>
	bool IsFinalWave(int wave)
	{
		return (_listCDefenseMissionWave[_listCDefenseMissionWave.Count-1].wave == wave);
	}
	
	/// <summary>
	/// Ready only when there are temple heroes and the HUD's current hero is in skill input mode
	/// with its skill button pressed.
	/// </summary>
	protected override bool IsReadyToUseSkill()
	{
		// check if cancel..
		
		if(Main.instance.defenseMissionController.heroObjectsInHeroTemple.Count == 0)
			return false;
		
		if(_defenseHud.currentHero != null && _defenseHud.currentHero.isHeroSkillInputMode && _defenseHud.isPressedSkillButton)
			return true;
		
		return false;
	}
	
	/// <summary>
	/// Fires the active skill of the HUD's current hero at the world point, shakes the camera and
	/// lets the HUD update its skill state.
	/// </summary>
	public override void UseSkill(Vector3 worldPos)
	{
		_defenseHud.currentHero.compHeroObject.UseActiveSkill(worldPos);
		Main.instance.quarterMapSubController.ShakeCamera();
		_defenseHud.OnUsedHeroSkill();
	}
	
	public override bool IsFeverMode()
	{
		return false;
	}
	
    /// <summary>
    /// Seven DARK race villagers, whose deaths OnDeathMyTroop ignores.
    /// </summary>
    protected override void CreateVillagers()
    {
        for (int i = 0; i < 7; ++i)
        {
            myPlayerData.troopData.CreateNewVillgerObject(true, true, TroopRaceType.DARK);
        }
    }

    protected override void CreateBuilders()
	{
		myPlayerData.bgData.RefreshBuilders();
	}
	
	protected override Hud GetHud()
	{
		return _defenseHud;
	}

	void UIResult(bool isWin)
	{
		TimerManager.instance.speed = 1f;
		
		StartCoroutine(ActivateResultWindow(isWin));
	}

	/// <summary>
	/// After 1 second, non-special missions get the mission result window with the stored reward
	/// list; special defense pushes its own window in EndBattleCoroutine.
	/// </summary>
	IEnumerator ActivateResultWindow(bool isWin)
	{
		yield return new WaitForSeconds(1.0f);

		if (currentMissionTable.missionType == MissionType.SPECIAL_DEFENSE)
		{
			//decided to using pop-up notice...
		}
		else
		{
			MissionWindow.InitArguments arguments = new MissionWindow.InitArguments();
			arguments.windowType = MissionWindow.WindowType.RESULT;
			arguments.isMissionSuccess = isWin;
			arguments.doneMissionId = currentMissionTable.id;
			arguments.receivedRewardListForMissision = _receivedRewardListForMission;
			
			WindowManager.instance.PushWindow<MissionWindow>(arguments);
		}
	}
	
    // from timeover in mission battle mode exiting
    public void Close()
    {
        // Runs the same exit sequence as Exit without setting LOSE or EXITING.
        StartCoroutine(ExitInterval());
    }
}
