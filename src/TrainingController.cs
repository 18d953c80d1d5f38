/*
 * Runs a training battle against a base built from the player's own data or from a supplied enemy
 * record. Activation loads both players' data, links them as each other's enemy, builds the scene
 * behind a loading bar, then opens a scouting phase with a countdown. That phase ends when the
 * countdown fires or on the first successful deploy, and the attack phase starts. The battle ends
 * on a second countdown, a retreat, or when building or unit deaths reported to CheckGameOver meet
 * an end rule. A result window follows. Exit reloads all data from the server into the build mode,
 * and Refresh replays the same battle from the stored parameters.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using Player;
using Player.Bg;
using Player.Hero;
using Player.Product;
using Player.Product.BuffProduct;
using Player.Troop;
using LocalizationSystem;

/// <summary>
/// Drives the training battle flow on top of BattleController. The uiMode and state fields move
/// NORMAL → BATTLE → WIN/LOSE, and the countdown coroutines poll uiMode to decide when to stop.
/// </summary>
public class TrainingController : BattleController
{
	// =========================
	// public
	// =========================
	// common
	[GameObjectWeakRef]	public string heroSelectionPrefabRes;
	
	/// <summary>
	/// Instantiated on demand from heroSelectionPrefabRes by NormalUI or SetHeroSelectEffect,
	/// destroyed by DestroyAll, and nulled by OnDisable.
	/// </summary>
	private GameObject _heroSelectionEffect;
	/// <summary>
	/// Read by the base deploy logic through GetDeployProductType. OnDeployButtonClick and
	/// SetDeployTroopType set it to TROOP, HERO or NONE.
	/// </summary>
	private Product.ProductType _toBeDeployProductType;

	// =========================
	// private
	// =========================
	private TroopType _selectedButtonTroopType = TroopType.NONE;
	/// <summary>
	/// Troop type the next deploy will use. NONE means nothing is selected or nothing of the
	/// selected type is left.
	/// </summary>
	private TroopType _toBeDeployTroopType = TroopType.NONE;

	/// <summary>
	/// Null until NormalUI fetches the TrainingHud component, so the UI helpers here must not run
	/// before NormalUI.
	/// </summary>
	private TrainingHud _trainingUI;
	/// <summary>
	/// Set by IsWin once any star is earned, or by CheckGameOver when every building is destroyed.
	/// Init and NormalUI clear it, and EndBattleCoroutine and the result window read it.
	/// </summary>
	private bool _winBattle;

	/// <summary>
	/// Deploy buttons for regular troops, keyed by type and rebuilt from troopCounts in
	/// CreateTroopDeployUI.
	/// </summary>
	private Dictionary<TroopType, AttackDeployButton> _deployButtons = new Dictionary<TroopType, AttackDeployButton>();
	/// <summary>
	/// Deploy buttons for preset troop groups, kept apart so a selection in one collection can
	/// clear the other.
	/// </summary>
	private Dictionary<TroopType, AttackDeployButton> _presetDeploybuttons = new Dictionary<TroopType, AttackDeployButton>();
	/// <summary>
	/// One button per hero in heroObjectsInHeroTemple, in the same index order.
	/// </summary>
	private List<AttackDeployButton> _heroDeployButton = new List<AttackDeployButton>();

	private string attackStartTimerKey = "AttackStart";
	private string attackEndTimerKey = "AttackEnd";
	/// <summary>
	/// Kept so RefreshInterval can rebuild the same battle from the same player and enemy
	/// dictionaries.
	/// </summary>
	private BattleController.BattleParam initArg = new BattleController.BattleParam();
	/// <summary>
	/// Enemy built by ActivateAttackMode. The self-targeting path copies the previous value, and
	/// the result window uses its user id to tell guild training from plain training.
	/// </summary>
	private PlayerData _enemyPlayerData;

	/// <summary>
	/// Seconds ActivateResultWindow waits before building the result window.
	/// </summary>
	private float _delayTime = 0.1f;

	/// <summary>
	/// One-shot guard for Retreat and Refresh so a repeated tap cannot start a second scene change.
	/// Init re-arms it.
	/// </summary>
	private bool _isSceneChangeAllowed;
	/// <summary>
	/// True when activation reuses the existing scene (refresh or no new own-player data). In that
	/// case scenery, map bounds and the audio controller are kept and only the camera is reset.
	/// </summary>
	private bool _isNextMode;

	// =========================
	// protected
	// =========================
	protected override bool IsDeployAllowed()
	{
		// Always permits deploying. Placement is limited only by the position and tile checks
		// below.
		return true;
	}
	
	protected override bool IsDeployAllowedAtPos(Vector3 worldPos)
	{
		// Placement rules come from the enemy base layout, since the defender is the enemy data.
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

	protected override Product.ProductType GetDeployProductType()
	{
		return _toBeDeployProductType;
	}

	protected override PlayerData GetDefender()
	{
		// Valid only after ActivateInterval links the two players. Deactivate clears the link
		// again.
		return myPlayerData.enemyPlayerData;
	}

	protected override PlayerData GetAttacker()
	{
		return myPlayerData;
	}
	
	/// <summary>
	/// If the tile under pos is not deployable, a non-Trojan-horse troop being dragged is shifted
	/// by the tile's fixed-position offset, but only when the shifted point is deployable. A point
	/// on an obstacle tile is then pushed one unit away from the obstacle centre. Example: pos
	/// (5,0,5) on an obstacle centred at (4,0,5) becomes (6,0,5).
	/// </summary>
	protected override Vector3 GetDeployablePosFromPos(TroopType deployTroopType, Vector3 pos)
	{
		Vector3 deployablePos = pos;
		
		PlayerData defender = GetDefender();
		
		if (defender == null)
		{
			// Without a defender there is no map to test, so the origin is returned.
			return Vector3.zero;
		}

		IntVector2 deployTile = defender.bgData.ConvertPosToTilePos(pos);

		if (IsDeployAllowedAtTile (deployTile) == false)
		{	
			if (deployTroopType != TroopType.TROJANHORSE)
			{
				Vector3 deployPos = pos + defender.bgData.GetFixedPosition(deployTile);
				if (_fingerInput.isDragging && IsDeployAllowedAtPos(deployPos) == true)
				{
					deployablePos = deployPos;
				}
			}
		}

		// The obstacle test uses the tile of the original pos, even when the point was shifted
		// above.
		if (defender.bgData.GetTile(deployTile.x, deployTile.y) is BgObstacle)
		{
			// normalized yields a zero vector when the point sits on the centre, so in that case
			// no push happens.
			deployablePos += (deployablePos - defender.bgData.GetTile(deployTile.x, deployTile.y).compBgTileObject.centerPoint).normalized;
		}

		return deployablePos;
	}
	
	protected override Vector3 GetWalkablePos(Vector3 pos)
	{
		// Training does no walkable-position correction.
		return pos;
	}
	
	protected override bool IsAllDeployed()
	{
		// All deployed means every troop is out and the count of deployed heroes equals the number
		// of heroes in the temple list.
		return 	myPlayerData.troopData.isAllTroopObjectsDeployed &&
				myPlayerData.heroData.deployedHeroObjectCount == heroObjectsInHeroTemple.Count;
	}

	// =========================
	// public
	// =========================
	public void Retreat()
	{
		if (_isSceneChangeAllowed == false)
			return;
		_isSceneChangeAllowed = false;
		
		// Before the battle starts, retreating ends at once and skips the one-second pause in
		// EndBattleCoroutine.
		if (state == StateType.NORMAL)
		{
			Main.instance.backButtonAction = null;
			isEndImmediately = true;
			EndBattle(null);
		}
		else if (state == StateType.BATTLE)
		{
			// 공격 도중에 포기할 경우, 이겼는지 졌는지 계산한다.
			EndBattle(null);
		}
	}

    /// <summary>
    /// Takes an object argument so it can serve as the end-of-battle timer callback.
    /// _endBattleInvoked makes every call after the first do nothing.
    /// </summary>
    public void EndBattle(object args)
    {
        if (_endBattleInvoked == false)
        {   
            // play flow대기 중이면 껐다.
            if (PopupManager.instance.IsPopupActive())
            {
                // Dequeues the active popup before the result flow takes over the screen.
                PopupManager.instance.Dequeue();
            }

            _endBattleInvoked = true;
            Main.instance.backButtonAction = null;
            StartCoroutine(EndBattleCoroutine());
        }
    }

    /// <summary>
    /// Reset to false by Init and Deactivate. OnDeployButtonClick branches on it to choose between
    /// hero selection and "all heroes used".
    /// </summary>
    public bool isHeroDeployed
    {
        get;
        private set;
    }

	/// <summary>
	/// When true, EndBattleCoroutine skips its one-second wait. Retreat sets it, and Init clears
	/// it.
	/// </summary>
	public bool isEndImmediately { get; set; }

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
	/// Removes the start timer, restores timer speed, optionally waits a second, publishes WIN or
	/// LOSE from _winBattle, then builds the result UI and frees the shot resources.
	/// </summary>
	private IEnumerator EndBattleCoroutine()
    {
		ChangeAniStateBattleWin();

		// 타이머 제거
		if (TimerManager.instance.IsTimerExist(GetAttackStartTimerKey()))
			TimerManager.instance.RemoveTimerItem(GetAttackStartTimerKey());

        // Puts timer speed back to normal so result timing runs at real speed.
        TimerManager.instance.speed = 1.0f;

		if (isEndImmediately == false)
		{
			yield return new WaitForSeconds(1.0f);
		}

		if (_winBattle == true)
		{
			EventManager.instance.battleResult = EventManager.battleResultState.WIN;
		}
		else
        {
            EventManager.instance.battleResult = EventManager.battleResultState.LOSE;
        }

        CreateBattleResultUI(_winBattle);
        DestroyBgShot();
        DestroyTroopShot();

		yield return null;
	}

	/// <summary>
	/// Clears popups, windows and progress bars first so the result screen is the only UI. The
	/// *_ENTERING uiMode ends the battle countdown loop.
	/// </summary>
	private void CreateBattleResultUI(bool isWon)
	{
		PopupManager.instance.Clear();
        WindowManager.instance.PopWindow(null);
		NguiController.instance.RemoveProgressBarAll();
        
        // 뷰 상태 변경, ui 상태 변경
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
    /// Only PlayMusic is under the if. uiMode becomes LOSE whatever the music settings are.
    /// </summary>
    private IEnumerator LoseInterval()
    {
        AudioController.StopMusic();
        if (Settings.instance.music == true && AudioController.IsValidAudioID("Lose") && !AudioController.IsPlaying("Lose"))
            AudioController.PlayMusic("Lose", Settings.instance.musicVolume);
            uiMode = UIModeType.LOSE;
        UIResult();
        yield break;
    }

    /// <summary>
    /// As in LoseInterval, the if covers only PlayMusic, and uiMode is always set to WIN.
    /// </summary>
    private IEnumerator WinInterval()
    {
        AudioController.StopMusic();
        if (Settings.instance.music == true && !AudioController.IsPlaying("Win") && AudioController.IsValidAudioID("Win"))
            AudioController.PlayMusic("Win", Settings.instance.musicVolume);
            uiMode = UIModeType.WIN;
        UIResult();
        yield break;
    }

    /// <summary>
    /// Reached either as the scouting timer callback or from the first successful Deploy or
    /// DeployHero. Setting uiMode to BATTLE ends the scouting countdown loop, and AttackUI starts
    /// the battle countdown.
    /// </summary>
    private void EnterAttackMode(object args = null)
    {
		if (Settings.instance.music == true && AudioController.IsPlaying("AttackMusic") == false && AudioController.IsValidAudioID("AttackMusic") == true)
			AudioController.PlayMusic("AttackMusic", Settings.instance.musicVolume);

		uiMode = UIModeType.BATTLE;
		state = StateType.BATTLE;

		_trainingUI.InitAttackUI (false);

	    // Enemy villagers evacuate and builders are sent away once the attack begins.
	    myPlayerData.enemyPlayerData.troopData.TransitionVillager (Player.Troop.FSM.TroopTransitionType.EVACUATE);
	    myPlayerData.enemyPlayerData.troopData.EvacuateBuilders ();

		AttackUI ();
	}

    private string GetAttackStartTimerKey()
    {
        return "ATTACK_START_TIMER_KEY";
    }

    /// <summary>
    /// Clears every timer first so no battle callback fires during teardown, then marks EXITING and
    /// tears down asynchronously.
    /// </summary>
    public void Exit(object argument = null)
	{
		TimerManager.instance.Clear();
        TimerManager.instance.speed = 1.0f;
		
		uiMode = UIModeType.EXITING;
		StartCoroutine(ExitInterval(argument));
	}
	
	/// <summary>
	/// Shows the loading HUD, removes all windows and battle objects, and deactivates before asking
	/// the server for fresh data. Build mode is entered only from ResponseReadAll.
	/// </summary>
	private IEnumerator ExitInterval(object argument = null)
	{
		yield return StartCoroutine(NguiController.instance.ActivateLoadingHud(NguiController.LoadingType.BUILD));
		
		WindowManager.instance.PopAllWindow();
		
		DestroyAll(false);

		Deactivate();

		yield return StartCoroutine(NguiController.instance.SetLoadingProgress(10.0f, string.Empty));

		Dictionary<string, object> playerData = null;
        
        bool isUseZoom = true;
				
		// 인자에 따른 분기
		if (argument != null)
		{
			Dictionary<string, object> arg = argument as Dictionary<string, object>;
			if (arg != null)
			{
				if (arg.ContainsKey("PLAYER_DATA"))
				{
					playerData = arg.GetObject("PLAYER_DATA") as Dictionary<string, object>;
				}
                if (arg.ContainsKey("IS_ZOOM"))
                {
                    isUseZoom = arg.GetBool("IS_ZOOM");
                }
			}
		}


		// gameMode is still TRAINING here because Deactivate does not change it, so the read-all
		// request is made.
		if (Main.instance.gameMode == Main.GameModeType.TRAINING)
		{
            NetworkManager.instance.RequestReadAll(ResponseReadAll);
		}
    }

    /// <summary>
    /// Any error code returns without hiding the progress dialog or activating the build
    /// controller.
    /// </summary>
    public void ResponseReadAll(ServerErrorType errorType, Dictionary<string, object> myPlayerDataDic)
    {
        if (errorType != ServerErrorType.NONE)
            return;

        NguiController.instance.HideProgressDialog();

        Main.instance.buildController.Activate(myPlayerDataDic);
    }

    //--------------------------------------------------------------------------------
	// BattleController / Public
	//--------------------------------------------------------------------------------
	public override void Init()
	{
        base.Init();

		_isSceneChangeAllowed = true;
		
        // 변수 초기화
        isHeroDeployed = false;
        _toBeDeployTroopType = TroopType.NONE;

		_winBattle = false;
        isEndImmediately = false;
	}

	/// <summary>
	/// Stores the parameters for later refreshes. A null param runs only the base activation.
	/// </summary>
	public override void Activate(BattleParam param)
	{
		base.Activate (param);
		
		if (param != null) {
			initArg = param;
			Activate (initArg.playerData, initArg.enemyPlayerData);
		}
	}

	/// <summary>
	/// Input is blocked for players past the tutorial and re-enabled at the end of
	/// ActivateInterval.
	/// </summary>
	private void Activate(Dictionary<string, object> myPlayerDataDic, Dictionary<string, object> enemyPlayerDataDic)
	{
        Main.instance.backButtonAction = null;
        // 현재 배틀 컨트롤러 셋팅
        Main.instance.currentBattleController = this;
        
		// 버튼 못 누르게 조치
		if (Main.instance.myPlayerDataManager.isTutorialComplete == true)
		{
			JGUI.instance.isGameInputAllowed = false;
		}
		
		StartCoroutine(ActivateInterval(myPlayerDataDic, enemyPlayerDataDic));
	}
	
	/// <summary>
	/// Loads data, then builds the scene while reporting progress at 20, 30, 50, 60, 70, 80 and 100
	/// percent. It then enters NORMAL mode, fades, removes the loading HUD and sets audio. The
	/// steps depend on order, because the enemy link must exist before any bg, troop or hero
	/// objects are created.
	/// </summary>
	private IEnumerator ActivateInterval(Dictionary<string, object> myPlayerDataDic, Dictionary<string, object> enemyPlayerDataDic)
	{
		// On low-spec devices, hidden windows are destroyed before unloading assets to free
		// memory.
		if (JWWW.instance.myIni.lowSpec == true)
		{
			PopupManager.instance.DestroyInvisibleWindows();
			WindowManager.instance.DestroyInvisibleWindows();
		}
		yield return null;
		
		yield return StartCoroutine(ResourceManager.instance.UnloadUnusedAssets());
		
		Init();
		
		Main.instance.gameMode = Main.GameModeType.TRAINING;

		// my data

		if (myPlayerDataDic == null)
		{
			_isNextMode = true;

			myPlayerData = Main.instance.myPlayerDataManager.playerData;
			myPlayerData.ArrangeData();
		}
		else
		{
			myPlayerData = new PlayerData(Main.instance.myPlayerDataManager.userId, true);
			Main.instance.myPlayerDataManager.playerData = myPlayerData;
			myPlayerData.Deserialize(myPlayerDataDic);
			myPlayerData.ArrangeData();
		}

        // guild data
        GuildData myGuildData = Main.instance.guildDataManager.myGuildData;
        // Guild data is built only when none is cached, and it is then shared through the guild
        // data manager.
        if (myGuildData == null)
        {
            myGuildData = new GuildData(myPlayerData);
            Main.instance.guildDataManager.myGuildData = myGuildData;
            myGuildData.Deserialize(myPlayerDataDic);
            myGuildData.ArrangeData();
        }
        myPlayerData.SetGuildData(myGuildData);

		// enemy data
		
		_enemyPlayerData = ActivateAttackMode(enemyPlayerDataDic);
		
		yield return null;
		
		// my settings
		
		myPlayerData.ResetGamePlayData();
        
        // 스냅샷을 저장한다.
        Main.instance.myPlayerDataManager.playerData.troopData.SaveSnapshot();

		// 용병사인지 확인
		List<HeroObject> heroTemple = myPlayerData.heroData.guildAttackHeroList;
        // heroObjectsInHeroTemple is replaced only when the guild attack list exists. Otherwise
        // the earlier list stays.
        if (heroTemple != null)
			heroObjectsInHeroTemple = heroTemple;
		
		SetupTrojanHorse (null);

        SetupDonationTroops();
        isDeployedDonationTroops = false;

		// enemy settings
		
		myPlayerData.enemyPlayerData = _enemyPlayerData;
		// Links the two players to each other. GetDefender and most enemy lookups below depend on
		// this link.
		myPlayerData.enemyPlayerData.enemyPlayerData = myPlayerData;
		myPlayerData.enemyPlayerData.ResetGamePlayData();
		
		Main.instance.gameModeLoadingState = Main.GameModeLoadingState.LOADING;
		
		// 전장

		if (_isNextMode == false)
		{
			CreateAudioController();
		}
		
		selectedHero = null;
		
		yield return StartCoroutine(NguiController.instance.SetLoadingProgress(20.0f, string.Empty));

		if (_isNextMode == false)
		{
			// Only the first activation sets map scroll bounds and builds scenery. A rebuild keeps
			// them and just resets the camera.
			Main.instance.quarterMapSubController.Activate(null,
															ConfigDataTable.instance.scrollMinX,
															ConfigDataTable.instance.scrollMaxX,
															ConfigDataTable.instance.scrollMinZ,
															ConfigDataTable.instance.scrollMaxZ);

			CreateScenery(sceneryResourcePath);
		}
		else
		{
			Main.instance.quarterMapSubController.ResetCameraTransform();
		}

		CreateJEffect();
		
		yield return StartCoroutine(NguiController.instance.SetLoadingProgress(30.0f, string.Empty));

		CreateAllBgObjectGo();
		
		yield return StartCoroutine(NguiController.instance.SetLoadingProgress(50.0f, string.Empty));
		
		// CheckGameOver is passed as the death callback so every troop death can end the battle.
		CreateTroopObjectGo(CheckGameOver);

		yield return StartCoroutine(NguiController.instance.SetLoadingProgress(60.0f, string.Empty));
		
		// Own heroes are created before enemy heroes, and each group gets its audio right after
		// its objects.
		CreateHeroObjectGo(true);
		CreateHeroAudio(true);
		CreateHeroObjectGo(false);
		CreateHeroAudio(false);

		// 배치 가능 지역을 설정
		Main.instance.quarterMapSubController.InitTileCanDeploy(Color.red);
		
		yield return StartCoroutine(NguiController.instance.SetLoadingProgress(70.0f, string.Empty));
		
		CreateHeroShot();
		CreateTroopShot();
		CreateBgShot();
        CreateGuildMarkMaterial();
		
		yield return StartCoroutine(NguiController.instance.SetLoadingProgress(80.0f, string.Empty));
		
		// Passing true leaves non-deployable areas during scouting. AttackUI recomputes with false
		// when the attack starts.
		myPlayerData.enemyPlayerData.bgData.UpdateCanDeployArea(true);
		
		yield return StartCoroutine(NguiController.instance.SetLoadingProgress(100.0f, string.Empty));
		
		// Enabling the component starts its update logic only after every object exists.
		enabled = true;
		yield return null;
		
		// uiMode must be NORMAL before NormalUI, because the scouting countdown it starts loops
		// only while uiMode is NORMAL. Otherwise the loop would exit at once and remove its timer.
		uiMode = UIModeType.NORMAL;
		state = StateType.NORMAL;
		
		NormalUI();
		
		Main.instance.gameModeLoadingState = Main.GameModeLoadingState.LOAD_COMPLETE;
		
		// The wait is slightly longer than the 0.5-second fade so the fade finishes before the
		// loading HUD goes away.
		WhiteInOut.instance.WhiteOut(0.5f);
		
		yield return new WaitForSeconds(0.51f);
		
		yield return StartCoroutine(NguiController.instance.DeactivateLoadingHud());
		yield return StartCoroutine(ResourceManager.instance.UnloadUnusedAssets());
		
		if (Settings.instance.music == true && AudioController.IsValidAudioID("BattleLobby") && AudioController.IsPlaying("BattleLobby") == false)
		{
			AudioController.PlayMusic("BattleLobby", Settings.instance.musicVolume);
		}
		
		// SFX volume follows the sound setting. Turning sound off mutes the category instead of
		// stopping sounds.
		if (Settings.instance.sound == true)
		{
			AudioController.SetCategoryVolume("SFX", Settings.instance.soundVolume);
		}
		else
		{
			AudioController.SetCategoryVolume("SFX", 0.0f);
		}

		WhiteInOut.instance.WhiteIn(1.0f);

		// 버튼 작동 시킴
		if (Main.instance.myPlayerDataManager.isTutorialComplete == true)
		{
			JGUI.instance.isGameInputAllowed = true;
		}
	}

	/// <summary>
	/// With a uid the enemy comes from the given record, and any matching buff data is applied to
	/// the player's guild before troop data is rearranged. Without one, the base is a
	/// serialize/deserialize copy of the previous enemy under the player's own id. It then fills
	/// troopCounts and troopLevels from undeployed troops except DONATION. Dictionary.Add throws on
	/// existing keys, so those collections must not already hold these types.
	/// </summary>
	private PlayerData ActivateAttackMode(Dictionary<string, object> enemyPlayerDataDic)
	{
		PlayerData enemyPlayerData;
		
		if (enemyPlayerDataDic != null && enemyPlayerDataDic.ContainsKey("uid") == true)
		{
			// BASE GUARD 의 경우
			int userId = enemyPlayerDataDic.GetInt("uid");
			enemyPlayerData = new PlayerData(userId, false);
			enemyPlayerData.Deserialize(enemyPlayerDataDic);
			enemyPlayerData.ArrangeData();

            if (enemyPlayerDataDic.ContainsKey("matchingData"))
            {
                Dictionary<string, object> matchingData = enemyPlayerDataDic["matchingData"] as Dictionary<string, object>;

                if (matchingData.ContainsKey("buffData"))
                {
                    myPlayerData.guildData.DeserializeBuffData(matchingData.GetObject("buffData") as Dictionary<string, object>);
                    myPlayerData.troopData.ArrangeData();
                }
            }
		}
		else
		{
			// 스스로 타겟팅하는 경우
			enemyPlayerData = new PlayerData(myPlayerData.userId, false);
			// The round trip gives an independent copy, so the battle does not change the previous
			// enemy object.
			enemyPlayerData.Deserialize(_enemyPlayerData.Serialize());
			enemyPlayerData.ArrangeData();
		}

        // Enemy guild data is always rebuilt, even when the enemy is a copy of the player.
        GuildData enemyGuildData = new GuildData(enemyPlayerData);
        Main.instance.guildDataManager.enemyGuildData = enemyGuildData;
        enemyGuildData.Deserialize(enemyPlayerDataDic);
        enemyGuildData.ArrangeData();
        enemyPlayerData.SetGuildData(enemyGuildData);

		// 트룹을 셋팅
		foreach (KeyValuePair<TroopType, int> pair in myPlayerData.troopData.undeployedTroopTypeCounts)
		{
            // Prevent donation
            if (pair.Key == TroopType.DONATION)
                continue;

			troopCounts.Add(pair.Key, pair.Value);
			troopLevels.Add(pair.Key, myPlayerData.troopData.GetCurrentLevelTroopProductTable(pair.Key).level);
		}

        return enemyPlayerData;
	}

    /// <summary>
    /// Unlinks the battle from Main and from the player data, and disables the component. That
    /// triggers OnDisable, which clears _isNextMode and the effect reference.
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
        TimerManager.instance.Clear();

        // On low-spec devices the HUD object is destroyed to free memory, and NormalUI fetches it
        // again.
        if (JWWW.instance.myIni.lowSpec == true)
        {
            Hud hud = GetHud();
            if (hud != null && hud.gameObject != null)
            {
                GameObject.Destroy(hud.gameObject);
            }
        }
    }

	/// <summary>
	/// Also removes enemy hero objects and the hero selection effect, and sets uiMode to NONE so
	/// running countdown loops stop.
	/// </summary>
	public override void DestroyAll(bool refreshMode = false)
	{
		base.DestroyAll (refreshMode);
        DestroyEnemyHeroGo();
        DestroyHeroSelectionEffect();

		uiMode = UIModeType.NONE;
	}

	// ===============================================================================================
	// 케릭터 객체 생성
	private void CreateHeroObjectGo(bool isMine)
	{
		PlayerData pd = isMine ? myPlayerData : myPlayerData.enemyPlayerData;

		if (isMine == true)
		{
			foreach (HeroObject heroObject in pd.heroData.guildAttackHeroList)
			{
				heroObject.CreateHeroGo(Vector3.zero, false, CheckGameOver);
				heroObject.compHeroObject.gameObject.SetActive(false);
			}
		}
		else
		{
			foreach (HeroObject heroObject in pd.heroData.heroObjects)
			{
				// Heroes without a temple id are skipped, so they never appear on the enemy base.
				if (heroObject == null || String.IsNullOrEmpty(heroObject.currentBgHeroTempleId))
				{
					continue;
				}
				
				heroObject.currentBgHeroTemple = pd.bgData.GetBgObject(heroObject.currentBgHeroTempleId) as BgHeroTemple;
				if (heroObject.currentBgHeroTemple != null)
				{
					heroObject.CreateHeroGo(heroObject.currentBgHeroTemple.compBgObject.centerPoint - Vector3.forward * 2.0f, false, CheckGameOver);
					heroObject.compHeroObject.cachedTempleCenterPoint = heroObject.currentBgHeroTemple.compBgObject.centerPoint;
					pd.heroData.DeployHero(heroObject);

					trackMap.RegisterUnit(heroObject.compHeroObject);
				}
			}
		}
	}

	/// <summary>
	/// Walks heroData.heroObjects on both sides, not the guild attack list. Own heroes get hero and
	/// skill audio, and enemy heroes get hero audio only when their temple exists.
	/// </summary>
	private void CreateHeroAudio(bool isMine)
	{
		PlayerData pd = isMine ? myPlayerData : myPlayerData.enemyPlayerData;
		
		foreach (HeroObject heroObject in pd.heroData.heroObjects)
		{
			if (heroObject == null || String.IsNullOrEmpty(heroObject.currentBgHeroTempleId))
			{
				continue;
			}

			if (isMine == true)
			{
				CreateHeroAudioController(heroObject);
                CreateSkillAudioController(heroObject);
			}
			else
			{
				heroObject.currentBgHeroTemple = pd.bgData.GetBgObject(heroObject.currentBgHeroTempleId) as BgHeroTemple;
				if (heroObject.currentBgHeroTemple != null)
				{
					CreateHeroAudioController(heroObject);
				}
			}
		}
	}

	/// <summary>
	/// Marks every enemy building alive, then creates objects for all types except army ships and
	/// Trojan horses.
	/// </summary>
	private void CreateAllBgObjectGo()
	{
		myPlayerData.enemyPlayerData.bgData.SetAllBgAlive();
		
		List<BgType> list = new List<BgType>();
		list.Add(BgType.ARMYSHIP);
		list.Add(BgType.TROJANHORSE);
		
		myPlayerData.enemyPlayerData.bgData.CreateAllBgObjectGoExceptBgType(list, CheckGameOver);
	}
	// ===============================================================================================

	public void Refresh()
	{
		if (_isSceneChangeAllowed == false)
			return;
		_isSceneChangeAllowed = false;
		
		StartCoroutine(RefreshInterval());
	}

	/// <summary>
	/// Tears down with refresh mode, then deactivates and activates again from initArg. _isNextMode
	/// is set after Deactivate because disabling the component runs OnDisable, which would clear
	/// it.
	/// </summary>
	public IEnumerator RefreshInterval()
	{
		yield return StartCoroutine(NguiController.instance.ActivateLoadingHud(NguiController.LoadingType.ATTACK));
		
		uiMode = UIModeType.NONE;
		TimerManager.instance.Clear();

		TimerManager.instance.speed = 1.0f;

		DestroyAll(true);
		
		yield return null;
		
		Deactivate();
		_isNextMode = true;
		Activate(initArg.playerData, initArg.enemyPlayerData);
	}

	// ===============================================================================================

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
	/// Checks for a star win on every call, and returns true to hold the battle while game input is
	/// blocked.
	/// </summary>
	protected override bool UpdatePreBattleMode()
	{
		IsWin();

		if (JGUI.instance.isGameInputAllowed == false)
		{
			return true;
		}

		return false;
	}

	// ===============================================================================================

	private void OnDestroy()
	{
		_trainingUI = null;
	}

    /// <summary>
    /// Disabling, which Deactivate does, clears per-run state so the next activation starts from a
    /// full build unless RefreshInterval sets it again.
    /// </summary>
    private void OnDisable()
    {
		_heroSelectionEffect = null;
		_isNextMode = false;
    }

	// ===============================================================================================
	protected override bool IsReadyToUseSkill()
	{
		if (myDeployedHero != null &&
			myDeployedHero.isHeroSkillInputMode == true &&
			myDeployedHero.isDeployed &&
			_trainingUI.isPressedSkillButton == true)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Turns the controller toward the target point, hides the hero's skill buttons, fires the
	/// skill, leaves skill input mode and shakes the camera.
	/// </summary>
	public override void UseSkill(Vector3 worldPos)
	{
		Vector3 lookPos = worldPos - transform.position;
		transform.rotation = Quaternion.LookRotation(lookPos);
		
		_trainingUI.ShowSkillButtons(myDeployedHero.id, false);
		myDeployedHero.compHeroObject.UseActiveSkill(worldPos);
		myDeployedHero.isHeroSkillInputMode = false;
		
		Main.instance.quarterMapSubController.ShakeCamera();
	}

	public void SetDeployTroopType(TroopType troopType)
	{
		_toBeDeployProductType = Product.ProductType.TROOP;
		_toBeDeployTroopType = troopType;
	}

	/// <summary>
	/// Write-only shortcut to the HUD's skill button flag, which IsReadyToUseSkill reads.
	/// </summary>
	public bool isPressActiveButton { set { _trainingUI.isPressedSkillButton = value; } }

	/// <summary>
	/// The first successful deploy during scouting starts the attack early. Every success refreshes
	/// button counts.
	/// </summary>
	protected override bool Deploy(Vector3 worldPos)
	{
		if (base.Deploy(worldPos))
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
	/// Same early start as Deploy. When an own hero is out, its skill buttons are shown for
	/// selectedHero's id.
	/// </summary>
	public override bool DeployHero(Vector3 worldPos)
	{
		if (base.DeployHero(worldPos) == true)
		{
			if (uiMode != UIModeType.BATTLE)
			{
				EnterAttackMode();
			}
			
			if (myDeployedHero != null)
			{
				_trainingUI.ShowSkillButtons(selectedHero.id, true);
				_trainingUI.ChangeActiveSkillButton(myDeployedHero);
                _trainingUI.isHeroDeployed = true;
			}
			
			return true;
		}
		return false;
	}

	// ===============================================================================================

	private void IsWin()
	{
		if (_winBattle == true)
			return;

		if (myPlayerData.enemyPlayerData.bgData.starsFromBattle == 0)
			return;

		_winBattle = true;

        if (_trainingUI != null && _trainingUI.endBattleButtonGo.gameObject.activeInHierarchy)    
                _trainingUI.endBattleButtonGo.GetComponentInChildren<UILabel>().text = LocalizationTable.instance.GetString(LocalizationType.AttackHud_EndBattle);
	}

    /// <summary>
    /// Building deaths can only cause a win, and only when IsAllBgObjectsDestroyed holds. Unit
    /// deaths end the battle with _winBattle unchanged. That happens when everything is deployed
    /// and dead, or when the only survivor is a Trojan horse and all heroes are out and dead.
    /// </summary>
    void CheckGameOver(object destroyedObject)
    {
        BgObject bgObject = destroyedObject as BgObject;
        if (bgObject != null)
        {
            // 뻥튀기를 막기 위해서 isAllTroopObjectsDied 대신 isAllBgObjectsDestroyed 를 사용한다. 
            if (myPlayerData.enemyPlayerData.bgData.IsAllBgObjectsDestroyed)
            {
                // 부숴야되는 모든 건물을 부쉈거나 부서진 것만 남았을 때, 
                _winBattle = true;
                EndBattle(null);
            }

            // Destroyed walls are handed on so the remaining walls are rearranged.
            if (bgObject.bgType == BgType.WALL)
                ArrangeDestroyedWall(bgObject as BgWall);
        }
        else
        {
            // Lose check: all troops and presets deployed, all deployed troops dead, and every
            // temple hero deployed and dead.
            if (myPlayerData.troopData.isAllTroopObjectsDeployed &&
                myPlayerData.troopData.isAllDeployedTroopObjectsDead &&
                totalPresetTroopCount == _deployedPresetTroopObjects.Count && 
                myPlayerData.heroData.deployedHeroObjectCount == heroObjectsInHeroTemple.Count && 
                myPlayerData.heroData.deadHeroObjectCount == myPlayerData.heroData.deployedHeroObjectCount)
            {
                EndBattle(null);
            }
            else if (myPlayerData.troopData.isAllTroopObjectsDeployed && 
                     totalPresetTroopCount == _deployedPresetTroopObjects.Count)   // 배치가능인원이 0이 되고 살아있는 유닛이 기도사 한명일때
            {
                List<TroopObject> activeTroopObjects = myPlayerData.troopData.GetAliveDeployedTroopObject();
                if (activeTroopObjects.Count() == 1 && 
                    activeTroopObjects[0].troopType == TroopType.TROJANHORSE &&
                    myPlayerData.heroData.deployedHeroObjectCount == heroObjectsInHeroTemple.Count && 
                    myPlayerData.heroData.deadHeroObjectCount == myPlayerData.heroData.deployedHeroObjectCount)
                {
                    EndBattle(null);
                }
            }
        }
    }

    /// <summary>
    /// Training never enters fever mode, and both paths return false.
    /// </summary>
    public override bool IsFeverMode()
    {
        if (Main.instance.gameMode == Main.GameModeType.TRAINING)
            return false;

		return false;
    }
    
    public override void OnDeathMyTroop(object destroyedObject)
    {
		// Own troop deaths go through the same end-of-battle check as building deaths.
		CheckGameOver(destroyedObject);
    }

	public override void OnDeathEnemyTroop(object destroyedObject)
	{
		// 부대가 죽었을 때
	}

	/// <summary>
	/// Spawns seven human villagers on the enemy side, all with reward level 1.
	/// </summary>
	protected override void CreateVillagers()
	{
        int completeRewardLevel = 1;
		for (int i = 0; i < 7; i++)
		{
			myPlayerData.enemyPlayerData.troopData.CreateNewVillgerObject(false, true, TroopRaceType.HUMAN, completeRewardLevel);
		}
	}
	
	protected override void CreateBuilders()
    {
		if (Main.instance.gameMode == Main.GameModeType.TRAINING)
        {
            myPlayerData.enemyPlayerData.bgData.RefreshBuilders(false);
		}
    }

	protected override Hud GetHud()
	{
		return _trainingUI;
	}

    /// <summary>
    /// Builds the HUD and buttons, then preselects the first available button: a hero if any, else
    /// a regular troop, else a preset group. It then prepares the selection effect and starts the
    /// scouting countdown.
    /// </summary>
    private void NormalUI()
    {
		_winBattle = false;

        NguiController.instance.ActivateHud(NguiController.HudType.Training);
        _trainingUI = NguiController.instance.trainingHud.GetComponent<TrainingHud>();
        _trainingUI.onInitFinishedHandler = OnInitFinish;
        _trainingUI.InitAttackUI(true);

		CreateHeroUI();
        CreateTroopDeployUI();
		UpdateTroopUI();

		if (heroObjectsInHeroTemple.Count > 0)
		{
			// CreateHeroUI builds one button per temple hero, so index 0 exists whenever the count
			// is positive.
			_heroDeployButton.ElementAt(0).Process();
		}
		else if (_deployButtons.Count > 0)
		{
			_deployButtons.ElementAt(0).Value.Process();
		}
		else if (_presetDeploybuttons.Count > 0)
		{
			_presetDeploybuttons.ElementAt(0).Value.Process();
		}

		if (!String.IsNullOrEmpty(heroSelectionPrefabRes))
		{	
			_heroSelectionEffect = (GameObject)Instantiate((GameObject)ResourceManager.instance.LoadResource<GameObject>(heroSelectionPrefabRes), Vector3.zero, Quaternion.identity);
			if (_heroSelectionEffect != null)
			{
				_heroSelectionEffect.SetActive(false);
			}
		}

        StartCoroutine(ShowRemainStartBattleTime());
    }

    void OnInitFinish()
    {
    }

    /// <summary>
    /// Redraws deploy areas without the scouting restrictions and starts the battle countdown.
    /// </summary>
    private void AttackUI()
    {
        // 배치 가능 지역을 설정
        // true 로 하면 배치할 수 없는 지역이 생김
        myPlayerData.enemyPlayerData.bgData.UpdateCanDeployArea(false);

		if (Main.instance.gameMode == Main.GameModeType.TRAINING)
		{
			StartCoroutine(ShowRemainEndBattleTime());
		}
    }

	/// <summary>
	/// A Trojan horse or donation entry with count 1 gets a button levelled from the player's
	/// cached building. Other types get a button only when their count is above zero. Example:
	/// {TROJANHORSE:1, A:5, B:0} gives two buttons and count 2. Preset buttons are added afterwards
	/// and not counted.
	/// </summary>
	private void CreateTroopDeployUI()
    {
        _deployButtons.Clear();
		_presetDeploybuttons.Clear();

		_trainingUI.InitDeployButtons();

		int count = 0;
		
		foreach (KeyValuePair<TroopType, int> pair in troopCounts)
		{
			AttackDeployButton button = null;
			
			if (pair.Key == TroopType.TROJANHORSE && pair.Value == 1)
			{
				button = _trainingUI.CreateDeployButton(pair.Key, pair.Value, myPlayerData.bgData.cachedTrojanHorse.bgProductTable.level, false);
			}
            else if (pair.Key == TroopType.DONATION && pair.Value == 1)
            {
                button = _trainingUI.CreateDeployButton(pair.Key, pair.Value, myPlayerData.bgData.cachedGuildHall.bgProductTable.level, false);
            }
			else
			{
				if (pair.Value > 0)
				{
					button = _trainingUI.CreateDeployButton(pair.Key, pair.Value, troopLevels[pair.Key]);
				}
			}
			
			if (button != null)
			{
				count++;
				
				_deployButtons.Add(pair.Key, button);
				button.isPressed = false;
			}
		}
		
		// 프리셋 트룹 버튼 생성
		
		foreach (KeyValuePair<TroopType, List<TroopObject>> trooppair in _presetTroopObjects)
		{
			AttackDeployButton button = null;
			
			if (trooppair.Value.Count == 0)
			{
				continue;
			}
			
			TroopObject troopObject = trooppair.Value.ElementAt(0);
			int level = troopObject.troopProductTable.level;
	
			button = _trainingUI.CreateDeployButton(trooppair.Key, trooppair.Value.Count, level, true);
			
			if (button != null)
			{
				_presetDeploybuttons.Add(trooppair.Key, button);
				button.isPressed = false;
			}
		}

        // Only regular troop buttons are counted when buttons are repositioned.
        _trainingUI.ArrangeDeployButtons(count);       // 버튼들의 위치를 재배치
    }
	
	/// <summary>
	/// Replaces the hero button list, so index i always refers to heroObjectsInHeroTemple[i], then
	/// sets up the HUD's skill button and effect.
	/// </summary>
	private void CreateHeroUI()
    {
		int temlpeCount = heroObjectsInHeroTemple.Count;
		_heroDeployButton = new List<AttackDeployButton>();
		
		for (int i = 0; i < temlpeCount; ++i)
		{
			_heroDeployButton.Add(_trainingUI.CreateHeroDeployButton(i, false, heroObjectsInHeroTemple[i]));
        }
        
		GameObject NguiBattle = NguiController.instance.trainingHud;
        NguiBattle.GetComponent<TrainingHud>().InitSkillButton();
        NguiBattle.GetComponent<TrainingHud>().InitSkillEffect();
    }
    
	/// <summary>
	/// Types with no button are skipped, so counts that reached zero before the UI was built stay
	/// hidden.
	/// </summary>
	private void UpdateTroopUI()
    {       
        // 트룹
        foreach (KeyValuePair<TroopType, int> pair in troopCounts)
        {
			AttackDeployButton button;
			if (_deployButtons.TryGetValue(pair.Key, out button) == true)
            {
          		button.UpdateTroopCount(pair.Value);
            }
        }
		
		// 프리셋 트룹
		foreach (KeyValuePair<TroopType, List<TroopObject>> pair in _presetTroopObjects)
		{
			AttackDeployButton button = null;
			if (_presetDeploybuttons.TryGetValue(pair.Key, out button) == true)
			{
				button.UpdateTroopCount(pair.Value.Count);
			}
		}
    }

	/// <summary>
	/// Makes one button the exclusive selection and sets the deploy fields. A hero choice targets
	/// heroes unless isHeroDeployed. A troop choice succeeds only while deployable objects of that
	/// type remain, and otherwise every selection field goes to NONE.
	/// </summary>
	public void OnDeployButtonClick(TroopType selectedButtonTroopType, bool isSelectedPresetTroop)
	{
		// Choosing any troop button takes the deployed hero out of skill input mode.
		if (myDeployedHero != null && selectedButtonTroopType != TroopType.NONE)
		{
			myDeployedHero.isHeroSkillInputMode = false;
		}
		
		if (isSelectedPresetTroop != isPresetTroop)
		{
			isPresetTroop = isSelectedPresetTroop;
		}
		
		// 트룹 버튼들 중에 선택된 것만 활성화
		foreach (AttackDeployButton button in (isSelectedPresetTroop == true ? _presetDeploybuttons : _deployButtons).Values)
		{
			if (button.deployTroopType != selectedButtonTroopType)
			{
				button.isPressed = false;
			}
		}

		// 다른 컬렉션 내의 트룹 버튼들도 해제한다.
		foreach (AttackDeployButton button in (!isSelectedPresetTroop ? _presetDeploybuttons : _deployButtons).Values)
		{
			button.isPressed = false;
		}
		
		// 용병 버튼들 중에 선택된 것만 활성화
		if (selectedButtonTroopType == TroopType.HERO)
		{
			for (int i = 0; i < heroObjectsInHeroTemple.Count; i++)
			{
				if (_trainingUI.heroDeployButtons[i].currentHeroObject != selectedHero)
				{
					_trainingUI.heroDeployButtons[i].isPressed = false;
				}
			}
			
			// 설정
			if (_heroSelectionEffect != null)
			{
				// selectedHero must be set before a hero button is handled whenever the selection
				// effect exists.
				if (selectedHero.isAlive == true)
				{
					SetHeroSelectEffect(selectedHero, true);
				}
				else
				{
					SetHeroSelectEffect(null, false);
				}
			}

			// Once isHeroDeployed is true, the product type stays HERO while any temple hero is
			// still undeployed, and is NONE when all are out.
			if (isHeroDeployed == false)
			{
				_toBeDeployTroopType = TroopType.HERO;
				_selectedButtonTroopType = TroopType.HERO;
				_toBeDeployProductType = Product.ProductType.HERO;
			}
			else
			{
				_toBeDeployTroopType = TroopType.NONE;
				_selectedButtonTroopType = TroopType.NONE;
				
				// 용병사의 용병이 모두 배치된 경우...
				bool isAllHeroDeployed = true;
				
                foreach (HeroObject heroObject in heroObjectsInHeroTemple)
                {
                    if (heroObject.isDeployed == false)
                    {
                        isAllHeroDeployed = false;
						break;
					}
				}
				
				if (isAllHeroDeployed == true)
				{
					_toBeDeployProductType = Product.ProductType.NONE;
				}
				else
				{
					_toBeDeployProductType = Product.ProductType.HERO;
				}
			}
		}
		else
		{
			for (int i = 0, count = heroObjectsInHeroTemple.Count; i < count; i++)
			{
				_heroDeployButton[i].isPressed = false;
			}
			
			// 트룹 버튼들 중에 선택된 것만 활성화
			int count2 = GetDeployableTroopObjectCount(selectedButtonTroopType, isSelectedPresetTroop);
			
			if (count2 > 0)
			{
				_selectedButtonTroopType = selectedButtonTroopType;
				_toBeDeployProductType = Product.ProductType.TROOP;
				_toBeDeployTroopType = selectedButtonTroopType;
			}
			else
			{
				_selectedButtonTroopType = TroopType.NONE;
				_toBeDeployProductType = Product.ProductType.NONE;
				_toBeDeployTroopType = TroopType.NONE;
			}
		}
	}
	
	/// <summary>
	/// Creates the effect on demand, or returns if no prefab is set. Deactivation always succeeds.
	/// A null hero leaves the effect as it is. Otherwise the effect moves to the hero, shows only
	/// when the hero is deployed, and is parented to an active hero so it follows it.
	/// </summary>
	public override void SetHeroSelectEffect(HeroObject selectedHero,bool activate)
	{
		if (_heroSelectionEffect == null)
		{
			if (String.IsNullOrEmpty(heroSelectionPrefabRes))
			{
				return;
			}

			_heroSelectionEffect = (GameObject)Instantiate((GameObject)ResourceManager.instance.LoadResource<GameObject>(heroSelectionPrefabRes), Vector3.zero, Quaternion.identity);
			if (_heroSelectionEffect != null)
			{
				_heroSelectionEffect.SetActive(false);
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

		if (selectedHero.compHeroObject != null && selectedHero.compHeroObject.gameObject.activeSelf == true)
		{
			_heroSelectionEffect.transform.parent = selectedHero.compHeroObject.transform;
			// The rotation coroutine runs on the hero's component, so it stops with that hero
			// rather than with this controller.
			selectedHero.compHeroObject.StartCoroutine(HeroSelectionEffectFixedRotation());
		}
	}
	
	/// <summary>
	/// The effect's world rotation is reset to identity every frame so it does not turn with its
	/// parent. The loop ends once the effect is inactive or destroyed.
	/// </summary>
	private IEnumerator HeroSelectionEffectFixedRotation()
	{
		while (_heroSelectionEffect != null && _heroSelectionEffect.activeSelf)
		{
			_heroSelectionEffect.transform.rotation = Quaternion.identity;
			yield return null;
		}
	}
	
	private void DestroyHeroSelectionEffect()
	{
		if (_heroSelectionEffect != null)
		{
			Destroy(_heroSelectionEffect);
		}
	}
	
    /// <summary>
    /// Adds the scouting timer once, with EnterAttackMode as its callback, and updates the label
    /// only when the remaining time changes. After an early deploy switches uiMode to BATTLE, the
    /// loop exits and the timer is removed, so EnterAttackMode does not run a second time at
    /// expiry.
    /// </summary>
    private IEnumerator ShowRemainStartBattleTime()
    {
		if (TimerManager.instance.IsTimerExist(attackStartTimerKey) == false)
		{
			TimerManager.instance.AddTimerItem(TimerManager.TimerType.LocalGameTime,
                    attackStartTimerKey,
                    EnterAttackMode,
					null,
                                           ConfigDataTable.instance.attackScoutTime);
		}

		_trainingUI.remainTimeStateLabel.text = LocalizationTable.instance.GetString(LocalizationType.AttackHud_RemainStartBattleTime);
		long oldRemainedTime = 0;
		while (uiMode == UIModeType.NORMAL)
        {
			long currentRemainedTime = TimerManager.instance.GetRemainingTime(attackStartTimerKey);
			if(currentRemainedTime !=oldRemainedTime)
			{
				oldRemainedTime = currentRemainedTime;
				_trainingUI.remainTimeLabel.text = JWWW.instance.serverTimestamp.GetRemainingTimeToString(currentRemainedTime);
			}
            yield return null;
        }
		TimerManager.instance.RemoveTimerItem (attackStartTimerKey);
    }

	/// <summary>
	/// Adds the battle timer with EndBattle as its callback. The loop ends when the result UI sets
	/// an *_ENTERING mode, and the timer is then removed.
	/// </summary>
	private IEnumerator ShowRemainEndBattleTime()
	{
		if (TimerManager.instance.IsTimerExist(attackEndTimerKey) == false)
		{
			TimerManager.instance.AddTimerItem(TimerManager.TimerType.LocalGameTime,
					attackEndTimerKey,
					EndBattle, null, ConfigDataTable.instance.attackTime);
		}

		_trainingUI.remainTimeStateLabel.text = LocalizationTable.instance.GetString(LocalizationType.AttackHud_RemainEndBattleTime);
		long oldRemainedTime = 0;
		while (uiMode == UIModeType.BATTLE)
		{

			long currentRemainingTime = TimerManager.instance.GetRemainingTime(attackEndTimerKey);
			if(currentRemainingTime != oldRemainedTime)
			{
				oldRemainedTime = currentRemainingTime;
				_trainingUI.remainTimeLabel.text = JWWW.instance.serverTimestamp.GetRemainingTimeToString(currentRemainingTime);
			}
			yield return null;
		}
		
		TimerManager.instance.RemoveTimerItem (attackEndTimerKey);
	}

    private void UIResult()
    {
        StartCoroutine(ActivateResultWindow());
    }

    /// <summary>
    /// Collects one entry per deployed own hero and groups deployed troops by type. Example: three
    /// deployed objects of one type give a single entry with deployedCount 3 and the level of the
    /// first. The entries are passed with the win flag, destroyed rate and stars to the result
    /// window.
    /// </summary>
    private IEnumerator ActivateResultWindow()
    {
        TimerManager.instance.speed = 1.0f;
        
        yield return new WaitForSeconds(_delayTime);

        if (Main.instance.gameMode == Main.GameModeType.TRAINING)
        {
            // 훈련장의 경우
            List<BattleLog.DeployedHeroInfo> deployedHeroInfo = new List<BattleLog.DeployedHeroInfo>();
            Dictionary<TroopType, BattleLog.DeployedTroopInfo> deployedTroopInfo = new Dictionary<TroopType, BattleLog.DeployedTroopInfo>();
            
            foreach (HeroObject heroObject in Main.instance.myPlayerDataManager.playerData.heroData.deployedHeroObjects)
            {
                BattleLog.DeployedHeroInfo hero = new BattleLog.DeployedHeroInfo();
                hero.heroProductTableID = heroObject.heroProductTable.id;
                hero.ownerID = Main.instance.myPlayerDataManager.userId.ToString();
                deployedHeroInfo.Add(hero);
            }

            foreach (TroopObject troopObject in Main.instance.myPlayerDataManager.playerData.troopData.deployedTroopObjects)
            {
                if (deployedTroopInfo.ContainsKey(troopObject.troopType))
                {
                    deployedTroopInfo[troopObject.troopType].deployedCount++;
                }
                else
                {
                    BattleLog.DeployedTroopInfo troopInfo = new BattleLog.DeployedTroopInfo();
                    troopInfo.deployedCount = 1;
                    troopInfo.level = troopObject.troopProductTable.level;
                    troopInfo.troopType = troopObject.troopType;

                    deployedTroopInfo.Add(troopInfo.troopType, troopInfo);
                }
            }
            
            TrainingResultWindow.InitArguments arguments = new TrainingResultWindow.InitArguments(); 
            arguments.alreadyWin = _winBattle;
            arguments.deployedHeroInfoList = deployedHeroInfo;
            arguments.deployedTroopObjectsCountByTroopType = deployedTroopInfo;
            arguments.destroyedRate = Main.instance.myPlayerDataManager.playerData.enemyPlayerData.bgData.destroyedRate;
            arguments.starCount = Main.instance.myPlayerDataManager.playerData.enemyPlayerData.bgData.starsFromBattle;            
            // Counts as guild training whenever the enemy's user id is nonzero.
            arguments.isGuildTrainingMode = _enemyPlayerData.userId != 0;
            
            WindowManager.instance.PushWindow<TrainingResultWindow>(arguments);
        }
        
        // Deploy tiles go back to white after the red used while the battle was active.
        Main.instance.quarterMapSubController.InitTileCanDeploy(Color.white);
		yield break;
    }

	/// <summary>
	/// Goes straight to the exit teardown, without the timer clearing and EXITING mode that Exit
	/// applies first.
	/// </summary>
	public void Close()
	{
		StartCoroutine(ExitInterval());
	}
}
