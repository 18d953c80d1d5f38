/*
 * Plays back a recorded battle. Activate takes a battle log, downloads the replay data from the
 * log's URL and parses it; ReplayBegin then rebuilds both sides' player data, spawns scenery,
 * units, buildings, effect and audio objects and shot pools, and schedules each recorded command
 * on the TimerManager at its recorded delay. While replaying, Update counts down from the recorded
 * battle length and ends the battle at zero, which idles the units and then opens a result window.
 * Exit and Repeat both tear down through DestroyAll and Deactivate. Exit then returns to the build
 * controller with the player data saved at activation, while Repeat rebuilds the same replay from
 * the parsed data already held. Command handlers look up actors and targets by id in one shared
 * entity dictionary.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Player;
using Player.Bg;
using Player.Bg.FSM;
using Player.BattleLog;
using Player.Builder;
using Player.Common;
using Player.Common.FSM;
using Player.Common.Interface;
using Player.Component.Interface;
using Player.DataTableExtension;
using Player.Guild;
using Player.Hero;
using Player.Hero.FSM;
using Player.Replay;
using Player.Skill;
using Player.Social;
using Player.Troop;
using Player.Troop.FSM;
using Player.Troop.Interface;
using EasyExtensions;
using LocalizationSystem;

public class ReplayController : MonoBehaviour {
	/// <summary>
	/// Path prefixes for per-type audio controller prefabs. The hero and troop prefixes get the
	/// type value and "_Prefab" appended, so a troop type T loads
	/// "Audio/TroopAudioController/AudioController_T_Prefab". The skill prefix gets the skill type
	/// and "_Prefab" appended.
	/// </summary>
	protected const string _heroAudioControllerPath = "Audio/HeroAudioController/AudioController_";
	protected const string _skillAudioControllerPath = "Audio/SkillAudioController/AudioController_Skill";
	protected const string _troopAudioControllerPath = "Audio/TroopAudioController/AudioController_";
	
	/// <summary>
	/// Result of ParseReplayData. It is null when the URL is empty, the download reports an error,
	/// or the replay manager returns null; SetupReplay turns a null into an error popup. Repeat
	/// reuses this value without downloading again.
	/// </summary>
	protected ReplayData					_parsedReplayData;
	
	private ReplayHud						_replayHud;
	
	/// <summary>
	/// Serialized player data handed back to the build controller on Exit. It is either the
	/// dictionary passed to Activate or a fresh serialization of the local player's current data.
	/// </summary>
	protected Dictionary<string, object>	_myPlayerDataDicBackup;
	
	/// <summary>
	/// Filled by SetupReplay from the battle log. Which of the two is the log's publisher depends
	/// on isDefenseLog. The result window and the guild mark material read these values.
	/// </summary>
	public Player.BattleLog.BattleLog.ReplayUserInfo	defenderPlayerUserInfo;
	public Player.BattleLog.BattleLog.ReplayUserInfo	attackerPlayerUserInfo;
	/// <summary>
	/// Counter behind GetTimerKey. Init does not reset it, so keys stay unique across repeats of
	/// the same replay.
	/// </summary>
	protected int				_timerCount;
	/// <summary>
	/// True from the end of ReplayBegin until the battle ends or Exit or Repeat runs. It gates the
	/// countdown in Update, and EndBattleCoroutine only opens the result window while it is still
	/// set.
	/// </summary>
	protected bool				_isReplaying;
	/// <summary>
	/// Passed to ChangeAniStateBattleEnd, and it chooses between the "Win" and "Lose" music in
	/// CreateReplayResultUI.
	/// </summary>
	protected bool				_winBattle;
	protected Player.BattleLog.BattleLog _battleLog;
	/// <summary>
	/// Copied from the battle log in Activate, after an optional override from the ini replayUrl.
	/// ParseReplayData downloads from it.
	/// </summary>
	protected string			_replayUrl;
	
	public PlayerData			defenderPlayerData{ get; set; }
	public PlayerData			attackerPlayerData{ get; set; }
	
	/// <summary>
	/// Resource paths of the guild mark materials. CreateGuildMarkMaterial loads them and sets
	/// their texture to the matching guild logo.
	/// </summary>
	[MaterialWeakRef]
	public string attackerGuildMarkMatrial;
	[MaterialWeakRef]
	public string defenderGuildMarkMatrial;
	
	/// <summary>
	/// Material most recently loaded by CreateGuildMarkMaterial. DestoryGuildMarkMaterial clears
	/// its texture and drops the reference.
	/// </summary>
	protected Material	_guildMarkMaterial;
	
	/// <summary>
	/// Prefab path of the backdrop scenery that CreateScenery instantiates.
	/// </summary>
	[GameObjectWeakRef]
	public string	sceneryResourcePath				= "System/Bg/Scenery/Scenery_EnemySky";
	[GameObjectWeakRef]
	public string	bgIslandCoverCloudResourcePath	= "System/Bg/BgIslandCoverCloud/BgIslandCoverCloud_GuildCloud";
	/// <summary>
	/// Root instance of the scenery. Destroying it also removes its children.
	/// </summary>
	protected GameObject _goScenery;
	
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
	/// <summary>
	/// Backing field of guildTownType, which starts as NONE. The property getter and setter pass
	/// the value straight through.
	/// </summary>
	private GuildTownType _guildTownType = GuildTownType.NONE;
	
	[GameObjectWeakRef]
	public string	jEffectResourcePath = "Effect/JEffect_Attack_Prefab";
	/// <summary>
	/// JEffect component on the instantiated attack effect prefab. It stays null if the prefab
	/// failed to load.
	/// </summary>
	protected JEffect _compJEffect;
	
    [GameObjectWeakRef]
    public string audioResourcePath = "Audio/AudioController_Attack_Prefab";
	protected GameObject _goAudioController;
	/// <summary>
	/// These three maps hold at most one audio controller instance per hero type, troop type or
	/// skill type. Their Create methods skip types already present, and their Destroy methods
	/// destroy every instance and clear the map.
	/// </summary>
	protected Dictionary<string, GameObject> _dicHeroAudioController = new Dictionary<string, GameObject>();     //heroType, audioController
	protected Dictionary<TroopType, GameObject> _dicTroopAudioController = new Dictionary<TroopType, GameObject>();     //troopType, audioController
	protected Dictionary<SkillType, GameObject> _dicSkillAudioController = new Dictionary<SkillType, GameObject>();     //skillType, audioController
	
	/// <summary>
	/// Maps entity ids to replayable entities. Troops and heroes are stored as their components,
	/// and buildings as BgObject itself. SetupReplay fills it with Dictionary.Add, which throws
	/// ArgumentException on a duplicate id. This is why CreateDefenderHeroObjectGo checks
	/// ContainsKey first.
	/// </summary>
	protected Dictionary<string, IDestructible>	_replayEntity	= new Dictionary<string, IDestructible>(); 
	/// <summary>
	/// Recorded battle length in seconds, taken from the parsed data. replayRemainedTime is
	/// recomputed from it every frame while replaying.
	/// </summary>
	public float replayTotalTime{ get; set; }
	public float replayRemainedTime{ get; set; }
	/// <summary>
	/// Time.time at the moment the recorded commands were scheduled. It is the zero point of the
	/// countdown in Update.
	/// </summary>
	public float replayStartTime{ get; set; }
	/// <summary>
	/// Keys of every timer item this controller scheduled, so DestroyAll can remove them one by
	/// one.
	/// </summary>
	private List<string> _replayTimerKeys = new List<string>();
	/// <summary>
	/// Units are registered here when deployed. It is initialized in Activate and cleared three
	/// seconds after the battle ends.
	/// </summary>
	public TrackingMap trackMap = new TrackingMap();
	
	#region Util Method - 
	/// <summary>
	/// Returns null for an unknown id. RunReplayCommand instead uses the indexer, which throws
	/// KeyNotFoundException.
	/// </summary>
	public IDestructible GetReplayEntity(string entityId)
	{
		if(_replayEntity.ContainsKey(entityId))
		{
			return _replayEntity[entityId];
		}
		
		return null;
	}
	
	/// <summary>
	/// Empties the entity map and the list of timer keys. It does not cancel scheduled timers. It
	/// runs before each setup so ids from a previous run do not collide with the Add calls in
	/// SetupReplay.
	/// </summary>
	public void Init()
	{
		_replayEntity.Clear();
		_replayTimerKeys.Clear();
	}
	#endregion
	
	#region Activate, Exit - 
	/// <summary>
	/// Entry point when switching to replay mode. It first saves the player data for the return
	/// trip and blocks input, then resets state. A null argument stops here, leaving the game mode
	/// and loading state untouched. Otherwise the argument is taken as the battle log to play, and
	/// the rest continues in a coroutine.
	/// </summary>
	public virtual void Activate(Dictionary<string, object> myPlayerDataDic, object argument)
	{ // 다른 Controller에서 현재 Controller로 이동할 때, 해야할 것들 (UI에서 각각의 props 값들을 set 하는 부분 제외)
		Main.instance.backButtonAction = null;
		Main.instance.currentReplayController = this;
		
		// Without a passed dictionary, the current local player data is serialized so Exit has
		// something to restore.
		if(myPlayerDataDic != null) {
			_myPlayerDataDicBackup = myPlayerDataDic;
		}
		else {
			_myPlayerDataDicBackup = Main.instance.myPlayerDataManager.playerData.Serialize();
		}
		// Input is only blocked once the tutorial is complete. ReplayBegin re-enables it under the
		// same condition.
		if(Main.instance.myPlayerDataManager.isTutorialComplete == true) {
			JGUI.instance.isGameInputAllowed = false;
		}
		
		Init();
		
		if(argument == null) {
			return;
		}
		
		_battleLog = argument as Player.BattleLog.BattleLog;
		
		// A non-empty ini replayUrl overrides the URL, and it is written into the battle log
		// itself.
		if(!string.IsNullOrEmpty(JWWW.instance.myIni.replayUrl)) {
			_battleLog.replayURL = JWWW.instance.myIni.replayUrl;
		}
		
		this._replayUrl = this._battleLog.replayURL;
		
		Main.instance.gameMode = Main.GameModeType.REPLAY;
		Main.instance.gameModeLoadingState = Main.GameModeLoadingState.LOADING;
		
		// Clears the unit tracking before any unit is registered.
		trackMap.Init();
		WindowManager.instance.PopAllWindow();
		
		// Downloading and building the scene run across frames from here on.
		StartCoroutine(ActivateInterval());
	}
	
	/// <summary>
	/// Waits for the download to finish before starting ReplayBegin, so _parsedReplayData is
	/// already set or null when SetupReplay reads it.
	/// </summary>
	protected IEnumerator ActivateInterval()
	{
		yield return StartCoroutine(ParseReplayData());
		StartCoroutine(ReplayBegin());
	}
	
	/// <summary>
	/// Builds the playable scene, reporting loading progress at 20, 40, 60 and 100 percent. It also
	/// runs again from RepeatInterval, reusing the same parsed data.
	/// </summary>
	protected virtual IEnumerator ReplayBegin()
	{
		// On low-spec devices, invisible windows are destroyed before unused assets are unloaded.
		if(JWWW.instance.myIni.lowSpec == true) {
			PopupManager.instance.DestroyInvisibleWindows();
			WindowManager.instance.DestroyInvisibleWindows();
		}
		
		// Unity's Destroy takes effect at the end of the frame, so one frame is waited before
		// unloading assets.
		yield return null;
		
		yield return StartCoroutine(ResourceManager.instance.UnloadUnusedAssets());
		
		// The general audio controller prefab is instantiated before any music or volume call in
		// this method.
		CreateAudioController();
		if(Settings.instance.music == true) {
			if(AudioController.IsValidAudioID("BattleLobby") == true) {
				AudioController.PlayMusic("BattleLobby", Settings.instance.musicVolume, 2.0f, 0.0f);
			}
		}
		AudioController.SetCategoryVolume("SFX", Settings.instance.soundVolume);
		
		yield return StartCoroutine(NguiController.instance.SetLoadingProgress(20.0f, string.Empty));
		
		// The quarter-map camera is activated with the configured scroll bounds before
		// CreateScenery, which reads that camera's orthographic range and the camera itself.
		Main.instance.quarterMapSubController.Activate(null, 
			ConfigDataTable.instance.scrollMinX, ConfigDataTable.instance.scrollMaxX, 
			ConfigDataTable.instance.scrollMinZ, ConfigDataTable.instance.scrollMaxZ);
		
		CreateScenery();
		CreateJEffect();
		
		yield return StartCoroutine(NguiController.instance.SetLoadingProgress(40.0f, string.Empty));
		// 리플레이 배치(아군 유닛, 적 유닛)
		if(SetupReplay(this._parsedReplayData) == false) { // 유효하지 않은 리플레이 데이터인 경우
			yield break;
		}
		
		yield return StartCoroutine(NguiController.instance.SetLoadingProgress(60.0f, string.Empty));
		// Shot pools are created after SetupReplay because they read the attacker and defender
		// player data built there.
		CreateHeroShot();
		CreateTroopShot();
		CreateBgShot();
		CreateGuildMarkMaterial();
		
		yield return StartCoroutine(NguiController.instance.SetLoadingProgress(100.0f, string.Empty));
		
		Main.instance.gameModeLoadingState = Main.GameModeLoadingState.LOAD_COMPLETE;
		// Waits 0.51 seconds, just past the 0.5-second white-out, before the scene is enabled and
		// the loading HUD removed.
		WhiteInOut.instance.WhiteOut(0.5f);
		yield return new WaitForSeconds(0.51f);
		
		// Enabling the component lets Unity call Update, which runs the countdown and the camera.
		// Deactivate turns it off again.
		enabled = true;
		
		yield return StartCoroutine(NguiController.instance.DeactivateLoadingHud());
		yield return StartCoroutine(ResourceManager.instance.UnloadUnusedAssets());
		
		NguiController.instance.ActivateHud(NguiController.HudType.Replay);
		
		// The HUD component is only fetched after the Replay HUD has been activated.
		_replayHud = NguiController.instance.replayHud.GetComponent<ReplayHud>();
		_replayHud.Init();
		WhiteInOut.instance.WhiteIn(2.0f);
		
		if(Main.instance.myPlayerDataManager.isTutorialComplete == true) {
			JGUI.instance.isGameInputAllowed = true;
		}

		// From here Update counts down the remaining time.
		_isReplaying = true;
			
		if(Settings.instance.music == true) {
			if(AudioController.IsValidAudioID("AttackMusic") == true) {
				AudioController.PlayMusic("AttackMusic", Settings.instance.musicVolume);
			}
		}
		
		// Schedules the recorded commands and sets replayStartTime to now, so command delays and
		// the countdown share the same start.
		SetupRecordedCommandsTimer();
		if(Main.instance.myPlayerDataManager.isTutorialComplete == true) {
			JGUI.instance.isGameInputAllowed = true;
		}
	}
	
	/// <summary>
	/// Called from Update when the countdown reaches zero. It restores normal timer speed and
	/// finishes in a coroutine.
	/// </summary>
	private void EndBattle(object args)
	{
		TimerManager.instance.speed = 1.0f;
		StartCoroutine(EndBattleCoroutine());
	}
	
	/// <summary>
	/// All units are set to idle first. After three seconds the tracking map is cleared, and the
	/// result window opens only if replaying is still flagged. If Exit or Repeat cleared the flag
	/// during the wait, no window appears.
	/// </summary>
	private IEnumerator EndBattleCoroutine()
	{
		ChangeAniStateBattleEnd(_winBattle);
		
		yield return new WaitForSeconds(3.0f);
		trackMap.Clear();
		
		if(_isReplaying == true) {
			_isReplaying = false;
			CreateReplayResultUI();
		}
	}
	
	/// <summary>
	/// Stops the battle music, plays the win or lose jingle if music is on, and opens the result
	/// window. Without a battle log the window receives default arguments.
	/// </summary>
	protected virtual void CreateReplayResultUI()
	{
		AudioController.StopMusic();
		
		if(_winBattle == true) {
			if(Settings.instance.music == true) {
				if(AudioController.IsValidAudioID("Win") == true) {
					AudioController.PlayMusic("Win", Settings.instance.musicVolume);
				}
			}
		}
		else {
			if(Settings.instance.music == true) {
				if(AudioController.IsValidAudioID("Lose") == true) {
					AudioController.PlayMusic("Lose", Settings.instance.musicVolume);
				}
			}
		}
		
		ReplayResultWindow.InitArguments initArguments = new ReplayResultWindow.InitArguments();
		if(this._battleLog != null) {
			initArguments.alreadyWin = this._battleLog.isWon;
			
			// 최대 강탈 가능 양
			int maxPlunderableGoldFromPlayer = this.defenderPlayerData.bgData.totalPlunderableGold;
			int maxPlunderableNectarFromPlayer = this.defenderPlayerData.bgData.totalPlunderableNectar;
			// 전투로 인해 획득한 금액
			int obtainedGold = Mathf.Abs(this._battleLog.plunderedGold);
			int obtainedNectar = Mathf.Abs(this._battleLog.plunderedNectar);
			
			initArguments.attackUserName = attackerPlayerUserInfo.nickName;
			initArguments.attackUserLevel = attackerPlayerUserInfo.level;
			initArguments.attackUserChangedTrophy = attackerPlayerUserInfo.changedTrophy;
			initArguments.obtainedGold = obtainedGold;
			initArguments.obtainedNectar = obtainedNectar;
			initArguments.attackUserGuildUid = attackerPlayerUserInfo.guildUid;
			initArguments.attackUserGuildName = attackerPlayerUserInfo.guildName;
			initArguments.attackUserGuildSymbol = attackerPlayerUserInfo.guildSymbol;
			
			initArguments.defenceUserName = defenderPlayerUserInfo.nickName;
			initArguments.defenceUserLevel = defenderPlayerUserInfo.level;
			initArguments.defenceUserChangedTrophy = defenderPlayerUserInfo.changedTrophy;
			// Loot still available is the maximum minus what was taken. For example, a maximum of
			// 5000 gold and plunderedGold -1200 gives obtainedGold 1200 and availableLootGold
			// 3800.
			initArguments.availableLootGold = maxPlunderableGoldFromPlayer - obtainedGold;
			initArguments.availableLootNectar = maxPlunderableNectarFromPlayer - obtainedNectar;
			initArguments.defenceUserGuildUid = defenderPlayerUserInfo.guildUid;
			initArguments.defenceUserGuildName = defenderPlayerUserInfo.guildName;
			initArguments.defenceUserGuildSymbol = defenderPlayerUserInfo.guildSymbol;
			
			initArguments.deployedTroopObjectsCountByTroopType = this._battleLog.deployedTroopObjectsCountByTroopType;
			initArguments.deployedHeroInfoList = this._battleLog.deployedHeroInfoList;
			initArguments.destroyedRate = this._battleLog.destroyedRate;
			initArguments.starCount = this._battleLog.starsFromBattle;
		}
		// The battle HUD is hidden before the result window is pushed.
		NguiController.instance.ActivateHud(NguiController.HudType.None);
 		WindowManager.instance.PushWindow<ReplayResultWindow>(initArguments, true);
	}
	
	/// <summary>
	/// Leaves the replay. It is called from the result flow or from the error popup through
	/// ReturnToBuildMode. Timer speed is reset because SetupReplay freezes it at 0 when parsing
	/// fails.
	/// </summary>
	public void Exit() 
	{ // 종료할 때, 해야할 것들
		this._isReplaying = false;
		
		TimerManager.instance.speed = 1.0f;
		StartCoroutine(ExitInterval());
	}
	
	/// <summary>
	/// The loading HUD covers the teardown. DestroyAll removes this controller's timer items by key
	/// before Deactivate clears the TimerManager. The one-frame yield lets Unity finish the pending
	/// Destroy calls before the build controller is activated with the saved player data.
	/// </summary>
	protected virtual IEnumerator ExitInterval()
	{
		yield return StartCoroutine(NguiController.instance.ActivateLoadingHud(NguiController.LoadingType.BUILD, 0, true));
		WindowManager.instance.PopAllWindow();
		
		DestroyAll();
		
		Deactivate();
		
		yield return null;
		
		Main.instance.buildController.Activate(_myPlayerDataDicBackup, true);
	}
	
	/// <summary>
	/// Resets the loading state, stops Update, clears the TimerManager and deactivates the
	/// quarter-map camera. On low-spec devices the replay HUD object is destroyed instead of kept.
	/// </summary>
	public void Deactivate()
	{
		Main.instance.gameModeLoadingState = Main.GameModeLoadingState.NONE;
		enabled = false;
	
		TimerManager.instance.Clear();
		
		Main.instance.quarterMapSubController.Deactivate();
		
		if(JWWW.instance.myIni.lowSpec == true) {
			Destroy(NguiController.instance.replayHud.gameObject);
		}
	}
	
	/// <summary>
	/// Tears down everything the replay created. Timers go first so no recorded command runs
	/// against units being destroyed. Shot pools are deleted while the player data that names them
	/// still exists. The helpers that read player data check for null first, so this also works
	/// when SetupReplay failed before building it.
	/// </summary>
	public virtual void DestroyAll()
	{ // 컨트롤러를 벗어났을 때, 파괴해야할 것들
		foreach(string timerKey in _replayTimerKeys) {
			TimerManager.instance.RemoveTimerItem(timerKey);
		}
		
		DestroyScenery();
		DestroyBgIslandCoverCloud();
		
		DestroyTroopObjectGo();
		DestroyHeroGo();
		DestroyAllBgObjectGo();
		
		DestroyJEffect();
		DestroyAudioController();
		DestroyHeroAudioController();
		DestroySkillAudioController();
		DestroyTroopAudioController();
		
		DestroyHeroShot();
		DestroyTroopShot();
		DestroyBgShot();
		DestoryGuildMarkMaterial();
		DestroyTemporaryTrojanHorseTroop();
		
		WindowManager.instance.PopAllWindow();
		NguiController.instance.RemoveProgressBarAll();
		NguiController.instance.ActivateHud(NguiController.HudType.None);
	}
	#endregion

	#region Create, Destroy Scenery - 
	/// <summary>
	/// Places the scenery 35 steps back along QUATER_CAMERA_POS from (22, 0, -22), the same map
	/// point DeployHero turns heroes toward. Each moving-plane effect inside then receives the
	/// camera's orthographic range and the camera itself, and rescales.
	/// </summary>
	protected void CreateScenery()
	{ 
		_goScenery = Instantiate(ResourceManager.instance.LoadResource<GameObject>(this.sceneryResourcePath),
			new Vector3(22, 0, -22) - QuarterMapSubController.QUATER_CAMERA_POS * 35, 
			Quaternion.Euler(0, 0, 0)) as GameObject;
		
		Effect_MovingPlaneForOrthoCamera[] effectMovingPlaneForOrthoCamera = 
			_goScenery.GetComponentsInChildren<Effect_MovingPlaneForOrthoCamera>();
		
		foreach(Effect_MovingPlaneForOrthoCamera compEffect in effectMovingPlaneForOrthoCamera) {
			compEffect.minOrthographicSize = Main.instance.quarterMapSubController.orthographicSizeMin;
			compEffect.maxOrthographicSize = Main.instance.quarterMapSubController.orthographicSizeMax;
			compEffect.lookAtCamera = Main.instance.quarterMapSubController.quarterMapCamera;
			compEffect.UpdateScale();
		}
	}

	/// <summary>
	/// Destroying the root also destroys its children.
	/// </summary>
	protected virtual void DestroyScenery()
	{ // child object 포함해서 삭제. (AudioController 등)
		GameObject goTarget = this._goScenery;
		Destroy(goTarget);
		this._goScenery = null;
	}
	
	/// <summary>
	/// Does nothing here; overrides may create the cloud cover. DestroyAll calls the matching
	/// destroy hook.
	/// </summary>
	protected virtual void CreateBgIslandCoverCloud()
	{
	}
	
	protected virtual void DestroyBgIslandCoverCloud()
	{
	}

	#endregion
	
	#region Create, Destroy Effect - 
	/// <summary>
	/// Unity objects convert to false when missing, so a prefab that fails to load leaves
	/// _compJEffect null. Deploy effects are played through JEffect.instance, not through this
	/// field.
	/// </summary>
	protected void CreateJEffect()
	{ 
		GameObject goJEffect = ResourceManager.instance.LoadResource<GameObject>(this.jEffectResourcePath);
		if(goJEffect == false) {
			return;
		}
		
		GameObject goJEffectClone	= Instantiate(goJEffect) as GameObject;
		
		this._compJEffect			= goJEffectClone.GetComponent<JEffect>();
	}

	/// <summary>
	/// Destroys the GameObject holding the component, not just the component.
	/// </summary>
	private void DestroyJEffect()
	{ 
		if(this._compJEffect != null)
		{
			Destroy(this._compJEffect.gameObject);
			this._compJEffect = null; 
		}
	}
	#endregion
	
	#region CreateDestroy Audio Controller - 
	/// <summary>
	/// Instantiates the general audio controller prefab. If loading fails, the field stays as it
	/// was.
	/// </summary>
	protected void CreateAudioController()
	{
		GameObject goAudioController = ResourceManager.instance.LoadResource<GameObject>(this.audioResourcePath);
		if(goAudioController == false) {
			return;
		}
		
        this._goAudioController = Instantiate(goAudioController) as GameObject;
	}
	
	/// <summary>
	/// All audio is stopped before the controller object is destroyed.
	/// </summary>
	private void DestroyAudioController()
	{
		AudioController.StopAll();
		Destroy(this._goAudioController);
		this._goAudioController = null;
	}
	
	/// <summary>
	/// Loads at most one audio controller per hero type. A failed load or instantiate returns
	/// without recording the type, so a later call for the same type tries again.
	/// </summary>
	private void CreateHeroAudioController(HeroObject heroObject)
	{
		if(_dicHeroAudioController.Keys.Contains(heroObject.heroProductTable.heroType)) {
			return;
		}
		
		GameObject instanceAudioController = null;
		
		string path = string.Format(_heroAudioControllerPath + heroObject.heroProductTable.heroType + "_Prefab");
		GameObject goAudioController = ResourceManager.instance.LoadResource<GameObject>(path);
        if (goAudioController == false) {
            return;
        }
        instanceAudioController = (GameObject)Instantiate(goAudioController, new Vector3(0, 0, 0), Quaternion.Euler(0, 0, 0));
        if (instanceAudioController == false) {
            return;
        }
				
		_dicHeroAudioController.Add(heroObject.heroProductTable.heroType, instanceAudioController);
	}
	
	private void DestroyHeroAudioController()
	{
		foreach(GameObject instance in _dicHeroAudioController.Values) {
			Destroy(instance);	
		}
		_dicHeroAudioController.Clear();
	}
	
	/// <summary>
	/// Same pattern as the hero version, keyed by the skill type of the hero's current active
	/// skill.
	/// </summary>
	private void CreateSkillAudioController(HeroObject heroObject)
	{
		if(_dicSkillAudioController.Keys.Contains(heroObject.currentHeroActiveSkillTable.skillType)) {
			return;
		}
		
		GameObject instanceAudioController = null;
		
		string path = string.Format(_skillAudioControllerPath + heroObject.currentHeroActiveSkillTable.skillType + "_Prefab");
		GameObject goAudioController = ResourceManager.instance.LoadResource<GameObject>(path);
        if (goAudioController == false) {
            return;
        }
        instanceAudioController = (GameObject)Instantiate(goAudioController, new Vector3(0, 0, 0), Quaternion.Euler(0, 0, 0));
        if (instanceAudioController == false) {
            return;
        }
				
		_dicSkillAudioController.Add(heroObject.currentHeroActiveSkillTable.skillType, instanceAudioController);
	}

	private void DestroySkillAudioController()
	{
		foreach(GameObject instance in _dicSkillAudioController.Values) {
			Destroy(instance);	
		}
		_dicSkillAudioController.Clear();
	}
	
	/// <summary>
	/// Loads troop audio controllers for a sequence of troop types, casting each element to
	/// TroopType. Types already loaded are skipped.
	/// </summary>
	private void CreateTroopAudioController(IEnumerable troopTypes)
	{
		foreach(TroopType troopType in troopTypes) {
			if(_dicTroopAudioController.ContainsKey(troopType)) {
				continue;
			}
			
			GameObject instanceAudioController = null;
			
			string path = string.Format(_troopAudioControllerPath + troopType + "_Prefab");
			GameObject goAudioController = ResourceManager.instance.LoadResource<GameObject>(path);
	        if (goAudioController == false) {
	            return;
	        }
			instanceAudioController = (GameObject)Instantiate(goAudioController, new Vector3(0, 0, 0), Quaternion.Euler(0, 0, 0));
	        if (instanceAudioController == false) {
	            return;
	        }
					
			_dicTroopAudioController.Add(troopType, instanceAudioController);
		}
	}
	
	/// <summary>
	/// Single-type version used by CreateTroopGoWithEffect. A troop type's audio is therefore
	/// loaded when the first troop of that type is deployed.
	/// </summary>
	private void CreateTroopAudioController(TroopType troopType)
	{
		if(_dicTroopAudioController.ContainsKey(troopType)) {
			return;
		}
		
		GameObject goAudioController = ResourceManager.instance.LoadResource<GameObject>(_troopAudioControllerPath + troopType + "_Prefab");
		if(goAudioController == null) {
			return;
		}
		
        GameObject instanceAudioController = (GameObject)Instantiate(goAudioController, new Vector3(0, 0, 0), Quaternion.Euler(0, 0, 0));
		if(instanceAudioController == null) {
			return;
		}
					
		_dicTroopAudioController.Add(troopType, instanceAudioController);
	}

	private void DestroyTroopAudioController()
	{
		foreach(GameObject instance in _dicTroopAudioController.Values) {
			Destroy(instance);	
		}
		_dicTroopAudioController.Clear();
	}
	
	#endregion
	
	#region Create, Destroy Shot - 
	/// <summary>
	/// Creates one shot pool of size 1 per hero, keyed by shotName, for both sides' heroes. Heroes
	/// whose table has no shot prefab path are skipped.
	/// </summary>
	protected void CreateHeroShot()
	{
		foreach(HeroObject hero in attackerPlayerData.heroData.heroObjects) {
			// shotPrefabFullPath가 없는 경우에도 풀은 생성하지 않는다.	(샷이 없으니 평타만 칠 것이다.) 
			if(string.IsNullOrEmpty(hero.heroProductTable.shotPrefabFullPath)) {
				continue;
			}
			
			JPool.instance.CreatePool(ResourceManager.instance.LoadResource<GameObject>(hero.heroProductTable.shotPrefabFullPath), hero.heroProductTable.shotName, 1);
		}
		
		foreach(HeroObject hero in defenderPlayerData.heroData.heroObjects) {
			// shotPrefabFullPath가 없는 경우에도 풀은 생성하지 않는다.	(샷이 없으니 평타만 칠 것이다.) 
			if(string.IsNullOrEmpty(hero.heroProductTable.shotPrefabFullPath)) {
				continue;
			}
			JPool.instance.CreatePool(ResourceManager.instance.LoadResource<GameObject>(hero.heroProductTable.shotPrefabFullPath), hero.heroProductTable.shotName, 1);
		}
	}
	
	/// <summary>
	/// Runs only when both player data objects exist, that is, when SetupReplay got past parsing.
	/// </summary>
	private void DestroyHeroShot()
	{
		if(attackerPlayerData == null || defenderPlayerData == null) {
			return;
		}
		foreach(HeroObject hero in attackerPlayerData.heroData.heroObjects) {
			// shotPrefabFullPath가 없는 경우에도 풀은 생성하지 않았기 때문에 풀은 제외한다.	(샷이 없으니 평타만 칠 것이다.)
			// 배치된 히어로만 풀 제거
			if(string.IsNullOrEmpty(hero.heroProductTable.shotPrefabFullPath) || string.IsNullOrEmpty(hero.currentBgHeroTempleId) || hero.sleepStartTime != 0) {
				continue;
			}
			
			JPool.instance.DeletePool(hero.heroProductTable.shotName);
		}
		
		foreach(HeroObject hero in defenderPlayerData.heroData.heroObjects) {
			// shotPrefabFullPath가 없는 경우에도 풀은 생성하지 않았기 때문에 풀은 제외한다.	(샷이 없으니 평타만 칠 것이다.)
			// 배치된 히어로만 풀 제거
			if(string.IsNullOrEmpty(hero.heroProductTable.shotPrefabFullPath) || string.IsNullOrEmpty(hero.currentBgHeroTempleId)) {
				continue;
			}
			JPool.instance.DeletePool(hero.heroProductTable.shotName);
		}
	}
	
	/// <summary>
	/// Gathers the attacker's own, trojan-horse and donated troops plus the defender's donated
	/// troops into one list. It then creates a pool of 20 shots for each troop whose table has a
	/// shot prefab.
	/// </summary>
	protected void CreateTroopShot()
	{
		
		List<TroopObject> troopObjects = new List<TroopObject>();
		foreach(TroopObject troopObject in attackerPlayerData.troopData.troopObjects) { // 건물 수급함 밖에 있는 유닛
			troopObjects.Add(troopObject);
		}
		foreach(TroopObject troopObject in attackerPlayerData.troopData.troopObjectsInTrojanHorse) { // 목마 속에 있는 유닛
			troopObjects.Add(troopObject);
		}
		foreach(TroopObject troopObject in attackerPlayerData.troopData.troopObjectsListInDonation) { // 공격자의 지원군으로 행성에서 공수되어온 유닛
			troopObjects.Add(troopObject);
		}
		
		foreach(TroopObject troopObject in defenderPlayerData.troopData.troopObjectsListInDonation) { // 방위자의 지원군으로 행성에서 공수되어온 유닛
			troopObjects.Add(troopObject);
		}
		
		foreach(TroopObject troopObject in troopObjects) {
			// shotPrefabFullPath가 없는 경우에도 풀은 생성하지 않는다.	(샷이 없으니 평타만 칠 것이다.) 
			if(troopObject.troopProductTable == null || string.IsNullOrEmpty(troopObject.troopProductTable.shotPrefabFullPath)) {
				continue;
			}
			
			JPool.instance.CreatePool(ResourceManager.instance.LoadResource<GameObject>(troopObject.troopProductTable.shotPrefabFullPath), troopObject.troopProductTable.shotName, 20);
		}
	}
	
	/// <summary>
	/// Deletes shot pools by shotName for the attacker's stored troops and then for its deployed
	/// troops. Entries without a table or shot path are skipped.
	/// </summary>
	private void DestroyTroopShot()
	{
		if(attackerPlayerData != null) { 
			// 기존 데이터 베이스에 집어넣어진 것
			foreach(TroopObject targetTroopObject in attackerPlayerData.troopData.troopObjects) {
				// shotPrefabFullPath가 없는 경우에도 풀은 생성하지 않았기 때문에 풀은 제외한다.	(샷이 없으니 평타만 칠 것이다.)
				if(targetTroopObject.troopProductTable == null || string.IsNullOrEmpty(targetTroopObject.troopProductTable.shotPrefabFullPath)) {
					continue;
				}
				
				JPool.instance.DeletePool(targetTroopObject.troopProductTable.shotName);
			}
		}
		
		if(attackerPlayerData != null) { 
			// 건물 수급함의 외부에서 생성된 것들. (목마, 지원군 유닛)
			foreach(TroopObject targetTroopObject in attackerPlayerData.troopData.deployedTroopObjects) {
				// shotPrefabFullPath가 없는 경우에도 풀은 생성하지 않았기 때문에 풀은 제외한다.	(샷이 없으니 평타만 칠 것이다.)
				if(targetTroopObject.troopProductTable == null || string.IsNullOrEmpty(targetTroopObject.troopProductTable.shotPrefabFullPath)) {
					continue;
				}
				
				JPool.instance.DeletePool(targetTroopObject.troopProductTable.shotName);
			}
		}
	}
	
	/// <summary>
	/// Creates a pool of 20 shots for each building the defender's background data reports as able
	/// to shoot.
	/// </summary>
	protected void CreateBgShot()
	{
		List<BgObject> bgShootPossibles = defenderPlayerData.bgData.GetShootableBgObjects();
		foreach(BgObject bg in bgShootPossibles) {
			JPool.instance.CreatePool(ResourceManager.instance.LoadResource<GameObject>(bg.bgProductTable.shotPrefabFullPath), bg.bgProductTable.shotName, 20);
		}
	}
	
	/// <summary>
	/// Deletes the shot pools of the same shootable buildings, asking the background data again for
	/// the list.
	/// </summary>
	private void DestroyBgShot()
	{
		if(defenderPlayerData != null) {
			List<BgObject> bgShootPossibles = defenderPlayerData.bgData.GetShootableBgObjects();
			foreach(BgObject bg in bgShootPossibles) {
				JPool.instance.DeletePool(bg.bgProductTable.shotName);
			}
		}
	}
	#endregion

	#region Create, Destroy Tomb - 
	/// <summary>
	/// Death callback handed to troop, hero and building creation. Destroyed troops and heroes
	/// leave a tomb at their position; any other object is ignored.
	/// </summary>
	protected void CheckGameOver(object destroyedObject)
	{ // 1단계 무덤만 건물 건설시 삽입된다.
		if(destroyedObject is TroopObject) {
			CreateTomb((destroyedObject as TroopObject).position, false);
		}
		else if(destroyedObject is HeroObject) {
			CreateTomb((destroyedObject as HeroObject).position, true);
		}
	}
	
	/// <summary>
	/// Finds the level 1 tomb table and converts the world position to a tile. A tomb is created
	/// only on an empty tile, so a unit dying on an occupied tile leaves none. The flag records
	/// whether the owner was a hero.
	/// </summary>
	private void CreateTomb(Vector3 position, bool isTombForHero)
	{
		int tombLevel = 1; // 이 Controller는 리플레이에서 사용되는데, 사용되는 유닛들은 모두 레벨 1로 고정되기 때문에 무덤의 유닛 레벨도 1로 고정할 수 밖에 없다
		
		List<BgProductTable> bgProductTables = BgTable.instance.bgProductTablesForSearch[BgType.TOMB];
		
		BgProductTable bgProductTable = null;
		for(int i = 0; i < bgProductTables.Count; i++) {
			if(bgProductTables[i].level == tombLevel) {
				bgProductTable = bgProductTables[i];
				break;
			}
		}
		if(bgProductTable == null) {
			return;
		}	
		
		IntVector2 tilePos = defenderPlayerData.bgData.ConvertPosToTilePos(position);
		
		BgTileObject targetBgTileObject = defenderPlayerData.bgData.GetTile(tilePos.x, tilePos.y);
        if (targetBgTileObject == null) {
			targetBgTileObject = defenderPlayerData.bgData.CreateNewBgTileObject(bgProductTable, tilePos, false, true);
			(targetBgTileObject as BgTomb).isTombOwnerHero = isTombForHero;
        }
	}
	#endregion
	
	/// <summary>
	/// Puts the attacker's troops and heroes, the defender's heroes and the defender's attackable
	/// buildings into their idle states.
	/// </summary>
	private void ChangeAniStateBattleEnd(bool isDefenderWin)
	{
		attackerPlayerData.troopData.ChangeIdleAllTroop();
		attackerPlayerData.heroData.ChangAniStateIdleAllHero(true);
		defenderPlayerData.heroData.ChangAniStateIdleAllHero(false);
		defenderPlayerData.bgData.ChangeIdleAllAttackableBg();
	}	
	
	/// <summary>
	/// Replays the same battle from the start. Flags and the entity map are reset right away, and
	/// the rest runs in a coroutine.
	/// </summary>
	public void Repeat()
	{
		NetworkManager.instance.RequestHeartBeat(null);
		this._isReplaying = false;
		Init();
		
		StartCoroutine(RepeatInterval());
	}
	
	/// <summary>
	/// Shows the ATTACK loading HUD, pops windows and hides the HUD, then destroys and deactivates
	/// everything. After one frame it runs ReplayBegin again, which re-enables the component and
	/// rebuilds from _parsedReplayData without downloading.
	/// </summary>
	private IEnumerator RepeatInterval()
	{
		yield return StartCoroutine(NguiController.instance.ActivateLoadingHud(NguiController.LoadingType.ATTACK, 0, true));
		WindowManager.instance.PopAllWindow();
		
		NguiController.instance.RemoveProgressBarAll();
		NguiController.instance.ActivateHud(NguiController.HudType.None);
		
		DestroyAll();
		
		Deactivate();
		
		yield return null;
		
		StartCoroutine(ReplayBegin());
	}
	#region Gameplay - 
	/// <summary>
	/// Re-arranges the four orthogonal neighbours of a destroyed wall; the tile at y - 1 counts as
	/// up.
	/// </summary>
	private void ArrangeDestroyedWall(BgWall bgWall)
	{
		ArrangeWall(bgWall.tileCoord.x, bgWall.tileCoord.y - 1); // up
		ArrangeWall(bgWall.tileCoord.x + 1, bgWall.tileCoord.y); // right
		ArrangeWall(bgWall.tileCoord.x, bgWall.tileCoord.y + 1); // down
		ArrangeWall(bgWall.tileCoord.x - 1, bgWall.tileCoord.y); // left
	}
	
	/// <summary>
	/// Only a live wall with a wall component on that tile is re-arranged. An empty tile or any
	/// other building is left alone.
	/// </summary>
	private void ArrangeWall(int x, int y)
	{
		BgTileObject bgTileObject = defenderPlayerData.bgData.GetTile(x, y);
		
        if (bgTileObject != null) {
			if(bgTileObject.bgType == BgType.WALL) {
				BgWall bgWall = bgTileObject as BgWall;
				if(bgWall.isAlive == true) {
		            if (bgWall.compBgWall != null) {
						bgWall.compBgWall.Arrange();
					}
				}
			}
		}
	}
	#endregion
	
	#region Parse Option - 
	/// <summary>
	/// Downloads the replay text and lets the replay manager parse it. The previous result is
	/// cleared first, so an empty URL or a download error ends with null. The using block disposes
	/// the WWW object after the text is read.
	/// </summary>
	private IEnumerator ParseReplayData()
	{
		this._parsedReplayData = null;
		if(this._replayUrl.Length == 0) { // replayUrl이 없다면 리턴.
			yield break;
		}
		using(WWW www = new WWW(this._replayUrl)) {
			yield return www;

			if(www.error != null) {
				yield break;
			}	
			
			this._parsedReplayData = ReplayManager.instance.GetReplayData(www.text);
		}
	}
	#endregion
	
	#region Start, Run Recorded Commands Option - 
	/// <summary>
	/// Button handler of the parse-failure popup. It removes the popup from the queue and then
	/// leaves the replay.
	/// </summary>
	protected void ReturnToBuildMode(object arg)
	{
		PopupManager.instance.Dequeue();
		
		Exit();
	}
	
	/// <summary>
	/// Builds both sides from the parsed replay and the battle log, creates their GameObjects and
	/// registers every entity commands can target. It returns false, after showing a popup, only
	/// when there is no parsed data.
	/// </summary>
	protected virtual bool SetupReplay(ReplayData parsedReplayData)
	{
		if(parsedReplayData == null) { // 파싱에 실패한 경우에는 파싱된 리플레이 데이터가 null이다.
			// Local game time is frozen while the error popup is shown. Exit restores it to 1.
			TimerManager.instance.speed = 0f;
			
         	SystemOneButtonPopup.InitArguments popupInitArg = new SystemOneButtonPopup.InitArguments();
			popupInitArg.resourceType = BasePopup.ResourceType.NONE;
            popupInitArg.titleText = LocalizationTable.instance.GetString(LocalizationType.ServerError_Title);
            popupInitArg.descText = LocalizationTable.instance.GetString(LocalizationType.ServerError_MongoDBReadFailed);
            popupInitArg.resourceType = BasePopup.ResourceType.NONE;
            popupInitArg.buttonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Confirm);
            popupInitArg.buttonClickHandler = ReturnToBuildMode;
            
            PopupManager.instance.Enqueue<SystemOneButtonPopup>(popupInitArg, BasePopup.PopupType.SYSTEM);
			return false;
		}
		// Remaining time starts equal to the total and is then recomputed every frame in Update.
		this.replayTotalTime = parsedReplayData.battleTimeInSeconds;
		this.replayRemainedTime = this.replayTotalTime;

		Player.BattleLog.BattleLog.ReplayUserInfo defenderPlayerUserInfo;
		Player.BattleLog.BattleLog.ReplayUserInfo attackerPlayerUserInfo;
		
		// In a defense log the log's publisher defended and the enemy attacked; otherwise the
		// roles swap. The publisher's trophy change is acquiredTrophy and the enemy's is its
		// negation, so acquiredTrophy 12 gives the publisher +12 and the enemy -12.
		if(this._battleLog.isDefenseLog == true) {
			attackerPlayerUserInfo = new Player.BattleLog.BattleLog.ReplayUserInfo();
			attackerPlayerUserInfo.nickName = this._battleLog.enemyNickname;
			attackerPlayerUserInfo.level = this._battleLog.enemyLevel;
			attackerPlayerUserInfo.id = this._battleLog.enemyUid;
			attackerPlayerUserInfo.trophy = this._battleLog.enemyTrohpy;
			attackerPlayerUserInfo.changedTrophy = -this._battleLog.acquiredTrophy;
			attackerPlayerUserInfo.guildUid = this._battleLog.enemyGuildUid;
			attackerPlayerUserInfo.guildName = this._battleLog.enemyGuildName;
			attackerPlayerUserInfo.guildSymbol = this._battleLog.enemyGuildSymbol;
			
			defenderPlayerUserInfo = this._battleLog.publisherInfo;
			defenderPlayerUserInfo.trophy = this._battleLog.myTrohpy;
			defenderPlayerUserInfo.changedTrophy = this._battleLog.acquiredTrophy;
		}
		else {
			attackerPlayerUserInfo = this._battleLog.publisherInfo;
			attackerPlayerUserInfo.trophy = this._battleLog.myTrohpy;
			attackerPlayerUserInfo.changedTrophy = this._battleLog.acquiredTrophy;
			
			defenderPlayerUserInfo = new Player.BattleLog.BattleLog.ReplayUserInfo();
			defenderPlayerUserInfo.nickName = this._battleLog.enemyNickname;
			defenderPlayerUserInfo.level = this._battleLog.enemyLevel;
			defenderPlayerUserInfo.id = this._battleLog.enemyUid;
			defenderPlayerUserInfo.trophy = this._battleLog.enemyTrohpy;
			defenderPlayerUserInfo.changedTrophy = -this._battleLog.acquiredTrophy;
			defenderPlayerUserInfo.guildUid = this._battleLog.enemyGuildUid;
			defenderPlayerUserInfo.guildName = this._battleLog.enemyGuildName;
			defenderPlayerUserInfo.guildSymbol = this._battleLog.enemyGuildSymbol;
		}
		
		this.attackerPlayerUserInfo = attackerPlayerUserInfo;
		this.defenderPlayerUserInfo = defenderPlayerUserInfo;
		
		// Only the sections present in the replay are added to the dictionary, so
		// DeserializeReplay sees just those keys.
		this.defenderPlayerData		 = new PlayerData(this.defenderPlayerUserInfo.id, false);
		defenderPlayerData.basicData.nickname = defenderPlayerUserInfo.nickName;
		
		var defenderPlayerDataDic = new Dictionary<string, object>();
		if(parsedReplayData.defenderHeroData != null) {
			defenderPlayerDataDic["heroData"] = parsedReplayData.defenderHeroData;
		}
		if(parsedReplayData.defenderBgData != null) {
			defenderPlayerDataDic["bgData"] = parsedReplayData.defenderBgData;
		}
		if(parsedReplayData.defenderTroopData != null) {
			defenderPlayerDataDic["troopData"] = parsedReplayData.defenderTroopData;
		}
		
		// 레벨은 1로 고정한다.
		for(int troopIndex = 0; troopIndex < 16; troopIndex++) {
			defenderPlayerData.troopData.troopLevels.Add((TroopType)troopIndex, 1);
		}
		
		defenderPlayerData.DeserializeReplay(defenderPlayerDataDic);
		
		// Game-play state is reset before arranging. The plunder ratios and the resource
		// calculation time from the log are applied before bgData.ArrangeData runs.
		defenderPlayerData.heroData.ResetGamePlayData();
		defenderPlayerData.bgData.ResetGamePlayData();
		
		defenderPlayerData.heroData.ArrangeData();
		
		if(_battleLog != null) {
			defenderPlayerData.bgData.SetPlunderableRatio(
				_battleLog.resourcePlunderableRatio, 
				_battleLog.storagePlunderableRatio, 
				_battleLog.townhallPlunderableRatio
			);
            defenderPlayerData.bgData.SetResourceCalculationTime(_battleLog.battleStartTime);
		}
		defenderPlayerData.bgData.ArrangeData();
		

		// The attacker side gets troops, heroes and guild data. Guild data is read from the same
		// dictionary, and a guild buff is applied when the replay has one.
		this.attackerPlayerData  = new PlayerData(this.attackerPlayerUserInfo.id, true);
		attackerPlayerData.basicData.nickname = attackerPlayerUserInfo.nickName;
		
		var attackerPlayerDataDic = new Dictionary<string, object>();
		if(parsedReplayData.attackerTroopData != null) {
			attackerPlayerDataDic["troopData"] = parsedReplayData.attackerTroopData;
		}
		if(parsedReplayData.attackerHeroData != null) {
			attackerPlayerDataDic["heroData"] = parsedReplayData.attackerHeroData;
		}
		
		attackerPlayerData.DeserializeReplay(attackerPlayerDataDic);
		
		GuildData guildData = new GuildData(attackerPlayerData);
		guildData.Deserialize(attackerPlayerDataDic);
		guildData.ArrangeData();

		attackerPlayerData.SetGuildData(guildData);
		
		if(parsedReplayData.attackerGuildBuffData != null) {
			SetupGuildDataWithGuildBuff(attackerPlayerData.guildData, parsedReplayData.attackerGuildBuffData);
		}
		
		attackerPlayerData.troopData.ResetGamePlayData();
		attackerPlayerData.heroData.ResetGamePlayData();
		
		attackerPlayerData.troopData.ArrangeData();
		attackerPlayerData.heroData.ArrangeData();
		
		
		// The two sides are linked to each other before any unit GameObject is created.
		defenderPlayerData.enemyPlayerData = attackerPlayerData;
		attackerPlayerData.enemyPlayerData = defenderPlayerData;
		
		// Runs before CreateAllTroopGo.
		SetupTrojanHorse();
		
		attackerPlayerData.troopData.CreateAllTroopGo(
			Vector3.zero, CheckGameOver, TroopRaceType.HUMAN, false
		);
		
		// Registers attacker troops from all three lists under their ids. A duplicate id makes Add
		// throw.
		foreach(TroopObject troopObject in attackerPlayerData.troopData.troopObjects) {
			RegisterEntity(troopObject);
		}
		foreach(TroopObject troopObject in attackerPlayerData.troopData.troopObjectsInTrojanHorse) {
			RegisterEntity(troopObject);
		}
		foreach(TroopObject troopObject in attackerPlayerData.troopData.troopObjectsListInDonation) {
			RegisterEntity(troopObject);
		}
		
		// Defender donation troops get no death callback, so they leave no tomb.
		defenderPlayerData.troopData.CreateDonationTroopGo(
			Vector3.zero, null, TroopRaceType.HUMAN, false, true
		);
		foreach(TroopObject troopObject in defenderPlayerData.troopData.troopObjectsListInDonation) {
			RegisterEntity(troopObject);
		}
		
		// Every attacker hero is registered, but only heroes listed in deployedHeroObjectIds get a
		// GameObject, hidden and inactive until deployed. An undeployed hero may be stored with a
		// null component.
		foreach(HeroObject heroObject in attackerPlayerData.heroData.heroObjects) {
			var isDeployed = false;
			
			for(int i = 0; i < parsedReplayData.deployedHeroObjectIds.Count; i++) {
				if(heroObject.id == parsedReplayData.deployedHeroObjectIds[i]) {
					isDeployed = true;
					break;
				}
			}
			
			if(isDeployed == true) {
				CreateHeroObjectGo(heroObject);
			}
			_replayEntity.Add(heroObject.id, heroObject.compHeroObject);
		}
		
		// Buildings are registered as BgObject itself, not as a component. This is why
		// RunReplayCommand checks entity is BgObject.
		CreateAllBgObjectGo();
		foreach(BgObject bgObject in defenderPlayerData.bgData.GetAliveBgObjectsOrderByDistance(BgType.NONE, Vector3.zero)) {
			_replayEntity.Add(bgObject.id, bgObject as IDestructible);
		}
		
		// Defender heroes come last because they are placed at hero temples found among the
		// buildings created just above.
		CreateDefenderHeroObjectGo();
		
		return true;
	}
	
	/// <summary>
	/// replayStartTime is set before the empty check, so the countdown still works with no
	/// commands. Each command is scheduled in milliseconds with the fraction truncated:
	/// waitTimeInSeconds 2.75 becomes 2750.
	/// </summary>
	protected void SetupRecordedCommandsTimer()
	{
		replayStartTime = Time.time;
		if(this._parsedReplayData.replayCommands == null || this._parsedReplayData.replayCommands.Count == 0) {
			return;
		}
		
		foreach(ReplayCommandBase recordedCommand in this._parsedReplayData.replayCommands) {
			string timerKey = GetTimerKey();
			
			TimerManager.instance.AddTimerItem(TimerManager.TimerType.LocalGameTime, timerKey, this.OnRunReplayCommand, recordedCommand, (int)(recordedCommand.waitTimeInSeconds*1000));
			_replayTimerKeys.Add(timerKey);
		}
	}
	
	/// <summary>
	/// Timer callback; an argument that is not a recorded command is ignored.
	/// </summary>
	private void OnRunReplayCommand(object arg)
	{
		ReplayCommandBase recordedCommand = arg as ReplayCommandBase;
		if(recordedCommand == null) {
			return;
		}
		
		recordedCommand.Execute();
	}
	
	/// <summary>
	/// Pre-increment makes the first key "ReplayTimer_1".
	/// </summary>
	private string GetTimerKey()
	{
		return "ReplayTimer_" + ++this._timerCount;
	}
	
	/// <summary>
	/// Stores the troop's component under the troop's id. Dictionary.Add throws ArgumentException
	/// if the id is already registered.
	/// </summary>
	public void RegisterEntity(TroopObject troopObject)
	{
		this._replayEntity.Add(troopObject.id, troopObject.compTroopObject);
	}
	#endregion
	
	#region SetupTestScenario - 
	/// <summary>
	/// When the attacker has trojan horse housing space but no deployable horse, one is created
	/// from the current-level table. Nothing happens if that table is missing.
	/// </summary>
	protected void SetupTrojanHorse()
	{
		if(attackerPlayerData.troopData.trojanHorseHousingSpace > 0 && attackerPlayerData.troopData.GetDeployableTroopObjectCount(TroopType.TROJANHORSE) <= 0) {
			TroopProductTable table = attackerPlayerData.troopData.GetCurrentLevelTroopProductTable(TroopType.TROJANHORSE);
			if(table != null) {
				attackerPlayerData.troopData.CreateNewTroopObject(table, true, false, new Vector3(0,0,0), false, true);
			}
		}
	}
	
	/// <summary>
	/// If the attacker has any deployable trojan horse, every troop of that type is deleted.
	/// </summary>
	private void DestroyTemporaryTrojanHorseTroop()
	{
		if(attackerPlayerData != null && attackerPlayerData.troopData.GetDeployableTroopObjectCount(TroopType.TROJANHORSE) > 0) {
			attackerPlayerData.troopData.DeleteTroopByType(TroopType.TROJANHORSE);
		}
	}
	
	/// <summary>
	/// Schedules a deploy, move, attack, move-to-building and destruct item for each troop through
	/// OnStartReplayItem. Each troop's items are 0.5 s apart (0.1 s for attacks), with gaps between
	/// phases. For three troops, deploys fire at 3.0, 3.5 and 4.0 s at z -5, -7 and -9. Moves fire
	/// at 4.5, 5.0 and 5.5 s, attacks at 11.0, 11.1 and 11.2 s, building moves at 21.3, 21.8 and
	/// 22.3 s, and destructs at 37.8, 38.3 and 38.8 s.
	/// </summary>
	private void ConfigureTroopTest(List<IDestructible> testTroops)
	{ 
		float waitTime = 10f;
		float defaultZ = 0;
		float stepZ = -5f;
		float touchWaitTime = 3f;
		
		#region 병력 배치
		foreach(IDestructible troop in testTroops) {				
			ReplayItem replayItem = new ReplayItem();
			replayItem.command = ReplayCommand.DEPLOY;
			Dictionary<string, object> arg = new Dictionary<string, object>();
			arg.Add("entityId",((troop as CompTroopObject).troopObject.id));
			// The DEPLOY handler reads x, y and z as the position, so troops appear at x 10, y 0
			// and the stepped z.
			arg.Add("x", waitTime);
			arg.Add("y", defaultZ);
			arg.Add("z", stepZ);
			replayItem.arg = arg;
			
			string timerKey = GetTimerKey();
			TimerManager.instance.AddTimerItem(TimerManager.TimerType.LocalGameTime, timerKey, OnStartReplayItem, replayItem, (int)(touchWaitTime*1000)); 
			_replayTimerKeys.Add(timerKey);
			
			stepZ -= 2f;
			touchWaitTime += 0.5f;
		}
		#endregion
		
		#region 병력 이동
		// The path runs from (10, 0, -3) to the world position of tile (20, 21).
		List<Vector3> path = new List<Vector3>();
		Vector3 worldPositionFromTilePosition = defenderPlayerData.bgData.ConvertToPosition(new Vector2(20,21));
		path.Add(new Vector3(10, 0, -3));
		path.Add(worldPositionFromTilePosition);
		
		foreach(IDestructible troop in testTroops) {
			ReplayItem replayItem = new ReplayItem();
			replayItem.command = ReplayCommand.MOVE;
			Dictionary<string, object> arg = new Dictionary<string, object>();
			arg.Add("entityId",((troop as CompTroopObject).troopObject.id));
			// A literal entity id that RunReplayCommand resolves through the entity map.
			arg.Add("targetId", "1");
			arg.Add("path", path);
			replayItem.arg = arg;
			
			string timerKey = GetTimerKey();
			TimerManager.instance.AddTimerItem(TimerManager.TimerType.LocalGameTime, timerKey, OnStartReplayItem, replayItem, (int)(touchWaitTime*1000));
			_replayTimerKeys.Add(timerKey);
			
			touchWaitTime += 0.5f;
		}
		#endregion
		
		touchWaitTime += 5f;
		
		foreach(IDestructible troop in testTroops) {
			#region 병력 공격
			ReplayItem replayItem = new ReplayItem();
			replayItem.command = ReplayCommand.ATTACK;
			Dictionary<string, object> arg = new Dictionary<string, object>();
			arg.Add("entityId",((troop as CompTroopObject).troopObject.id));
			arg.Add("targetId", "1");
			replayItem.arg = arg;
			
			string timerKey = GetTimerKey();
			TimerManager.instance.AddTimerItem(TimerManager.TimerType.LocalGameTime, timerKey, OnStartReplayItem, replayItem, (int)(touchWaitTime*1000));
			_replayTimerKeys.Add(timerKey);
			#endregion
			touchWaitTime += 0.1f;
		}
		touchWaitTime += 10f;
		
		path.Clear();
			
		foreach(IDestructible troop in testTroops) {
			#region 병력 이동(건물로)
			// Uses the troop's position at scheduling time, then the world position of tile (26,
			// 24).
			path.Add((troop as CompTroopObject).troopObject.position);
			worldPositionFromTilePosition = defenderPlayerData.bgData.ConvertToPosition(new Vector2(26,24));
			path.Add(worldPositionFromTilePosition);
			
			ReplayItem replayItem = new ReplayItem();
			replayItem.command = ReplayCommand.MOVE;
			Dictionary<string, object> arg = new Dictionary<string, object>();
			arg.Add("entityId",((troop as CompTroopObject).troopObject.id));
			arg.Add("targetId", "8");
			arg.Add("path", path);
			replayItem.arg = arg;
			
			string timerKey = GetTimerKey();
			TimerManager.instance.AddTimerItem(TimerManager.TimerType.LocalGameTime, timerKey, OnStartReplayItem, replayItem, (int)(touchWaitTime*1000));
			_replayTimerKeys.Add(timerKey);
			touchWaitTime += 0.5f;
			#endregion
		}
		touchWaitTime += 15f;
		
		foreach(IDestructible troop in testTroops) {
			#region 병력 사망
			ReplayItem replayItem = new ReplayItem();
			replayItem.command = ReplayCommand.DESTRUCT;
			Dictionary<string, object> arg = new Dictionary<string, object>();
			arg.Add("entityId",((troop as CompTroopObject).troopObject.id));
			replayItem.arg = arg;
			string timerKey = GetTimerKey();
			TimerManager.instance.AddTimerItem(TimerManager.TimerType.LocalGameTime, timerKey, OnStartReplayItem, replayItem, (int)(touchWaitTime*1000));
			_replayTimerKeys.Add(timerKey);
			touchWaitTime += 0.5f;
			#endregion
		}
	}
	
	/// <summary>
	/// Schedules five DAMAGE items of 100 against entity "1", credited to attackers "T0" to "T4"
	/// with hit point (1, 0, 0), at 20.0, 20.5, 21.0, 21.5 and 22.0 seconds.
	/// </summary>
	private void ConfigureDamageTest()
	{
		float waitTime = 20;
		for(int i = 0; i < 5; i++) {
			ReplayItem replayItem = new ReplayItem();
			replayItem.command = ReplayCommand.DAMAGE;
			Dictionary<string, object> arg = new Dictionary<string, object>();
			arg.Add("entityId","1");
			arg.Add("damage",100);
			arg.Add("attackerId", "T" + i);
			arg.Add("x",1);
			arg.Add("y",0);
			arg.Add("z",0);
			replayItem.arg = arg;
			
			string timerKey = GetTimerKey();
			TimerManager.instance.AddTimerItem(TimerManager.TimerType.LocalGameTime, timerKey, OnStartReplayItem, replayItem, (int)(waitTime*1000));
			_replayTimerKeys.Add(timerKey);
			waitTime += 0.5f;
		}
	}
	
	/// <summary>
	/// Same pattern for heroes: deploy, move, attack, skill, destruct. For two heroes, deploys fire
	/// at 3.0 and 3.5 s at x 5 and z -5 and -7. Moves fire at 4.0 and 4.5 s, attacks at 35.0 and
	/// 35.1 s, skills at 40.2 and 40.4 s, and destructs at 55.6 and 56.1 s.
	/// </summary>
	private void ConfigureHeroTest(List<IDestructible> testHeroes)
	{
		float waitTime = 5;
		float defaultZ = 0;
		float stepZ = -5f;
		float touchWaitTime = 3f;
		
		#region 히어로 배치
		foreach(IDestructible hero in testHeroes) {
			ReplayItem replayItem = new ReplayItem();
			replayItem.command = ReplayCommand.DEPLOY;
			Dictionary<string, object> arg = new Dictionary<string, object>();
			arg.Add("entityId",(hero as CompHeroObject).heroObject.id);
			arg.Add("x", waitTime);
			arg.Add("y", defaultZ);
			arg.Add("z", stepZ);
			replayItem.arg = arg;
			
			string timerKey = GetTimerKey();
			TimerManager.instance.AddTimerItem(TimerManager.TimerType.LocalGameTime, timerKey, OnStartReplayItem, replayItem, (int)(touchWaitTime*1000)); 
			_replayTimerKeys.Add(timerKey);
			
			stepZ -= 2f;
			touchWaitTime += 0.5f;
		}
		#endregion
		
		int stepX = 0;
		foreach(IDestructible hero in testHeroes) {
			#region 히어로 이동
			ReplayItem replayItem = new ReplayItem();
			replayItem.command = ReplayCommand.MOVE;
			Dictionary<string, object> arg = new Dictionary<string, object>();
			arg.Add("entityId",(hero as CompHeroObject).heroObject.id);
			arg.Add("targetId", "8");
			
			// Each hero gets its own path list. The first point shifts 2 units in z per hero
			// (stepX 0, -2, ...), then the path passes (12, 0, -5) and ends at tile (26, 24).
			List<Vector3> path = new List<Vector3>();
			Vector3 worldPositionFromTilePosition = defenderPlayerData.bgData.ConvertToPosition(new Vector2(26,24));
			path.Add(new Vector3(5, 0, -5+stepX));
			path.Add(new Vector3(12, 0, -5));
			path.Add(worldPositionFromTilePosition);
			arg.Add("path", path);
			replayItem.arg = arg;
			
			string timerKey = GetTimerKey();
			TimerManager.instance.AddTimerItem(TimerManager.TimerType.LocalGameTime, timerKey, OnStartReplayItem, replayItem, (int)(touchWaitTime*1000));
			_replayTimerKeys.Add(timerKey);
			touchWaitTime += 0.5f;
			stepX -= 2;
			#endregion
		}
		
		touchWaitTime += 30f;
		
		foreach(IDestructible hero in testHeroes) {
			#region 히어로 공격
			ReplayItem replayItem = new ReplayItem();
			replayItem.command = ReplayCommand.ATTACK;
			Dictionary<string, object> arg = new Dictionary<string, object>();
			arg.Add("entityId",(hero as CompHeroObject).heroObject.id);
			arg.Add("targetId", "8");
			replayItem.arg = arg;
			
			string timerKey = GetTimerKey();
			TimerManager.instance.AddTimerItem(TimerManager.TimerType.LocalGameTime, timerKey, OnStartReplayItem, replayItem, (int)(touchWaitTime*1000));
			_replayTimerKeys.Add(timerKey);
			touchWaitTime += 0.1f;
			#endregion
		}
		touchWaitTime += 5f;
		
		foreach(IDestructible hero in testHeroes) {
			#region 히어로 스킬
			ReplayItem replayItem = new ReplayItem();
			replayItem.command = ReplayCommand.HEROSKILL;
			Dictionary<string, object> arg = new Dictionary<string, object>();
			arg.Add("entityId",(hero as CompHeroObject).heroObject.id);
			// Every hero casts its skill at the fixed point (15, 0, -15).
			arg.Add("x", 15f);
			arg.Add("y", 0.0f);
			arg.Add("z", -15f);
			replayItem.arg = arg;
			
			string timerKey = GetTimerKey();
			TimerManager.instance.AddTimerItem(TimerManager.TimerType.LocalGameTime, timerKey, OnStartReplayItem, replayItem, (int)(touchWaitTime*1000));
			_replayTimerKeys.Add(timerKey);
			touchWaitTime += 0.2f;
			#endregion
		}
		
		touchWaitTime += 15f;
		
		foreach(IDestructible hero in testHeroes) {
			#region 히어로 사망
			ReplayItem replayItem = new ReplayItem();
			replayItem.command = ReplayCommand.DESTRUCT;
			Dictionary<string, object> arg = new Dictionary<string, object>();
			arg.Add("entityId",(hero as CompHeroObject).heroObject.id);
			replayItem.arg = arg;
			string timerKey = GetTimerKey();
			TimerManager.instance.AddTimerItem(TimerManager.TimerType.LocalGameTime, timerKey, OnStartReplayItem, replayItem, (int)(touchWaitTime*1000));
			_replayTimerKeys.Add(timerKey);
			touchWaitTime += 0.5f;
			#endregion
		}
	}
	
	/// <summary>
	/// Pairs the building at index i with troop id "T" + i. Only defense buildings whose paired
	/// troop is registered get an ATTACK item, starting at 10 s and 0.1 s apart. Skipped ones do
	/// not advance the clock. After a 30 s gap every building gets a DESTRUCT item 0.3 s apart.
	/// With two defenses, attacks fire at 10.0 and 10.1 s and destructs at 40.2 and 40.5 s.
	/// </summary>
	private void ConfigureBgTest(List<IDestructible> testBgs)
	{ 
		float waitTime = 10f;
		
		for(int i = 0; i < testBgs.Count; i++) {
			BgObject bg = testBgs[i] as BgObject;
			
			if(bg.compBgObject is CompBgDefense) {
				#region 건물 방어
				ReplayItem replayItem = new ReplayItem();
				replayItem.command = ReplayCommand.ATTACK;
				Dictionary<string, object> arg = new Dictionary<string, object>();
				arg.Add("entityId",bg.id);
	
				if(_replayEntity.ContainsKey("T" + i)) {
					arg.Add("targetId", "T" + i);
				}
				else {
					continue;
				}
				
				replayItem.arg = arg;
				
				string timerKey = GetTimerKey();
				TimerManager.instance.AddTimerItem(TimerManager.TimerType.LocalGameTime, timerKey, OnStartReplayItem, replayItem, (int)(waitTime*1000));
				_replayTimerKeys.Add(timerKey);
				waitTime += 0.1f;
				#endregion
			}
		}
		
		waitTime += 30f;
		
		foreach(IDestructible bg in testBgs) {
			#region 건물 사망
			ReplayItem replayItem = new ReplayItem();
			replayItem.command = ReplayCommand.DESTRUCT;
			Dictionary<string, object> arg = new Dictionary<string, object>();
			arg.Add("entityId",(bg as BgObject).id);
			replayItem.arg = arg;
			
			string timerKey = GetTimerKey();
			TimerManager.instance.AddTimerItem(TimerManager.TimerType.LocalGameTime, timerKey, OnStartReplayItem, replayItem, (int)(waitTime*1000));
			_replayTimerKeys.Add(timerKey);
			waitTime += 0.3f;
			#endregion
		}
	}
	
	/// <summary>
	/// Timer callback for the items scheduled by the Configure methods.
	/// </summary>
	private void OnStartReplayItem(object arg)
	{
		ReplayItem replayItem = arg as ReplayItem;
		RunReplayCommand(replayItem.command, replayItem.arg);
	}
	
	/// <summary>
	/// Resolves the acting entity by id and applies one command to it. Ids come through the
	/// dictionary indexer, so an unregistered entity, target or attacker id throws
	/// KeyNotFoundException.
	/// </summary>
	private void RunReplayCommand(ReplayCommand command, Dictionary<string, object> arg)
	{
		string entityId = arg.GetString("entityId");
		IDestructible entity = _replayEntity[entityId];
		
		// Deploys a troop or hero component at the given position. Other entities are ignored.
		if(command == ReplayCommand.DEPLOY) {
			Vector3 pos = Vector3.zero;
			pos.x = arg.GetFloat("x");
			pos.y = arg.GetFloat("y");
			pos.z = arg.GetFloat("z");
			
			if(entity is CompTroopObject) {
				DeployTroop(pos, (entity as CompTroopObject).troopObject);
			}
			else if(entity is CompHeroObject) {
				DeployHero(pos, (entity as CompHeroObject).heroObject);
			}
		}
		else if(command == ReplayCommand.DESTRUCT) {
			entity.Destruct();
		}
		else if(command == ReplayCommand.MOVE) {
			string targetEntityId = arg.GetString("targetId");
			IDestructible targetEntity = _replayEntity[targetEntityId];
			
			if(entity is BgObject) {
				return;
			}
			else {
				List<Vector3> path = arg.GetObject("path") as List<Vector3>;
				(entity as ICompMovable).ForcePath(path);
				(entity as ICompFindTarget).SetTarget(targetEntity);
				
				if(entity is CompTroopObject) {
					(entity as CompTroopObject).fsm.PerformTransition(TroopTransitionType.FOUND_TARGET, true);
				}
				else if(entity is CompHeroObject) {
					(entity as CompHeroObject).fsm.PerformTransition(HeroTransitionType.FOUND_TARGET, true);
				}
			}
		}
		else if(command == ReplayCommand.ATTACK) {
			// Troops and heroes take the target and switch to REPLAY_ATTACK. Defense buildings
			// only receive the target. Other buildings ignore the command.
			string targetEntityId = arg.GetString("targetId");
			IDestructible targetEntity = _replayEntity[targetEntityId];
			
			if(entity is CompTroopObject) {
				(entity as ICompFindTarget).SetTarget(targetEntity);
				(entity as CompTroopObject).fsm.PerformTransition(TroopTransitionType.REPLAY_ATTACK, true);
			}
			else if(entity is CompHeroObject) {
				(entity as ICompFindTarget).SetTarget(targetEntity);
				(entity as CompHeroObject).fsm.PerformTransition(HeroTransitionType.REPLAY_ATTACK, true);
			}
			else if(entity is BgObject && (entity as BgObject).compBgObject is CompBgDefense) {
				((entity as BgObject).compBgObject as CompBgDefense).SetTarget(targetEntity);
			}
		}
		else if(command == ReplayCommand.DAMAGE) {
			// Applies the recorded damage at the hit point, credited to the resolved attacker
			// entity.
			string attackerEntityId = arg.GetString("attackerId");
			IDestructible attackerEntity = _replayEntity[attackerEntityId];
			
			int damage = arg.GetInt("damage");
			
			Vector3 hitPos = Vector3.zero;
			hitPos.x = arg.GetFloat("x");
			hitPos.y = arg.GetFloat("y");
			hitPos.z = arg.GetFloat("z");
			
			entity.Damage(damage, hitPos, attackerEntity);
		}
		else if(command == ReplayCommand.HEROSKILL) {
			// Only heroes can use the active skill. The camera shakes each time one is used.
			if(entity is CompHeroObject) {
				Vector3 point = Vector3.zero;
				point.x = arg.GetFloat("x");
				point.y = arg.GetFloat("y");
				point.z = arg.GetFloat("z");
				
				(entity as CompHeroObject).UseActiveSkill(point);
				Main.instance.quarterMapSubController.ShakeCamera();
			}
		}
	}
	#endregion
	#region Troop Option - 
	/// <summary>
	/// A null troop is ignored. isMine decides which side's troop data records the deployment
	/// before the GameObject is shown.
	/// </summary>
	public void DeployTroop(Vector3 worldPos, TroopObject troopObject)
	{
		if(troopObject == null) {
			return;
		}
		Vector3 position = worldPos;
		
		if(troopObject.isMine == true) {
			this.attackerPlayerData.troopData.DeployExternalTroopObject(troopObject);
		}
		else {
			this.defenderPlayerData.troopData.DeployExternalTroopObject(troopObject);
		}
		
		bool createResult = CreateTroopGoWithEffect(troopObject, position);
		if(createResult == false) {
			return;
		}
	}
	
	#endregion
	#region Hero Option - 
	/// <summary>
	/// Shows a hero at the given point facing (22, 0, -22). A hero at (10, 0, -10) looks along (12,
	/// 0, -12). The method returns true in every case, and the sleep start time is stamped even if
	/// no GameObject exists.
	/// </summary>
	public bool DeployHero(Vector3 worldPos, HeroObject heroObject)
	{
		Vector3 position = worldPos;
		Vector3 characterToCameraDirection = (new Vector3(22, 0, -22) - position);
		Quaternion rotation = Quaternion.LookRotation(characterToCameraDirection);

		// The deployment is recorded in the attacker's hero data.
		attackerPlayerData.heroData.DeployHero(heroObject);
		
		// Returns the existing or newly created GameObject, hidden and inactive. It is
		// reactivated, placed and rotated here, and the LOST_TARGET transition starts its target
		// search.
		GameObject goHero = CreateHeroObjectGo(heroObject);
		if(goHero != null) {
			goHero.SetActive(true);
			goHero.transform.position = position;
			goHero.transform.rotation = rotation;
			heroObject.isDeployed = true;
			
		CompHeroObject compHeroObject = goHero.GetComponent<CompHeroObject>();
			compHeroObject.fsm.PerformTransition(HeroTransitionType.LOST_TARGET, true);
			compHeroObject.ShowHeroInfo();

			JEffect.instance.Play("Hero_Spawn", position, Quaternion.Euler(0, 0, 0), new Vector3(1, 1, 1));
			if(Settings.instance.sound == true) {
			    if(AudioController.IsValidAudioID("DeployHero") == true) {
				    AudioController.Play("DeployHero");
			    }
            }
			
			// Per-hero deploy audio only plays when the market type is EDITOR.
			if(JWWW.instance.myIni.marketType == JWWW.MyIni.MarketType.EDITOR) {
				HeroTypeInfoTable heroTypeInfoTable = HeroTable.instance.GetHeroTypeInfoTable(heroObject.heroProductTable.heroType);
				if(Settings.instance.sound == true) {
				    if(AudioController.IsValidAudioID(heroTypeInfoTable.deployAudioId) == true) {
					    AudioController.Play(heroTypeInfoTable.deployAudioId);
				    }
	            }
			}
			
			compHeroObject.isAttacker = true;
			trackMap.RegisterUnit(compHeroObject, true);
		}
		// The sleep start is the current server timestamp.
		heroObject.sleepStartTime = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();
		return true;
	}
	
	/// <summary>
	/// Activates an existing troop GameObject at the given position, marks it deployed and sends
	/// LOST_TARGET so its state machine looks for a target. It also loads the troop type's audio on
	/// first use and registers the troop with the tracking map. Donation troops get no spawn
	/// effect. A null troop plays the warning sound and shows a five-second system message instead.
	/// </summary>
	private bool CreateTroopGoWithEffect(TroopObject troopObject, Vector3 pos)
	{
		bool		result			= true;
		
		if(troopObject != null) {
			this.CreateTroopAudioController(troopObject.troopType);
			
			troopObject.compTroopObject.gameObject.SetActive(true);
			troopObject.transformTroop.position = pos;
			troopObject.isDeploy = true;
			troopObject.compTroopObject.fsm.PerformTransition(TroopTransitionType.LOST_TARGET, true);
			
			if(Settings.instance.sound == true) {
			    if(AudioController.IsValidAudioID("TroopSpawn") == true) {
				    AudioController.Play("TroopSpawn");
			    }
	        }
			if(!troopObject.isDonationTroop) {
				JEffect.instance.Play("Troop_Spawn", pos, Quaternion.identity, Vector3.one);
			}
			
			troopObject.compTroopObject.isAttacker = true;
			trackMap.RegisterUnit(troopObject.compTroopObject, troopObject.compTroopObject.isAttacker);
		}
		// 실패
		else {
			if(Settings.instance.sound == true) {
			    if(AudioController.IsValidAudioID("Warning") == true) {
				    AudioController.Play("Warning");
			    }
	        }
			NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_ChooseOtherTroop), 5.0f);
			result = false;
		}
		
		return result;
	}
	
	/// <summary>
	/// Each side's troop GameObjects are destroyed only when that side's data exists.
	/// </summary>
	private void DestroyTroopObjectGo()
	{
		if(attackerPlayerData != null) {
			attackerPlayerData.troopData.DestroyAllTroopGo();
		}
		
		if(defenderPlayerData != null && defenderPlayerData.troopData != null) {
			defenderPlayerData.troopData.DestroyAllTroopGo();
		}
	}
	
	/// <summary>
	/// Reuses the hero's existing GameObject when it has a component. Otherwise it creates one at
	/// the origin with scale 1.5 and the death callback, and loads the hero and skill audio. In
	/// both cases the info display is hidden and the object deactivated until DeployHero shows it.
	/// It returns null only if creation returned null.
	/// </summary>
	public GameObject CreateHeroObjectGo(HeroObject heroObject)
	{
		GameObject goHero = null;
		
		if(heroObject.compHeroObject != null) {
			goHero = heroObject.compHeroObject.gameObject;
		}
		else {
			Vector3 scale = new Vector3(1.5f, 1.5f, 1.5f);
			goHero = heroObject.CreateHeroGo(Vector3.zero, Quaternion.identity, scale, CheckGameOver, false, false);
			
			this.CreateHeroAudioController(heroObject);
			this.CreateSkillAudioController(heroObject);
		}
		
		if(goHero != null) {
			goHero.GetComponent<CompHeroObject>().HideHeroInfo();
			goHero.gameObject.SetActive(false);
		}
		
		return goHero;
	}
	
	/// <summary>
	/// Only defender heroes whose temple id matches an existing temple get a GameObject, placed 2
	/// units toward -z from the temple centre and set as non-attacker. Each one is deployed in the
	/// defender's hero data and started with LOST_TARGET. It gets hero audio but not skill audio,
	/// and is registered unless its id is already in the map.
	/// </summary>
	protected void CreateDefenderHeroObjectGo()
	{
		foreach(HeroObject heroObject in defenderPlayerData.heroData.heroObjects) {
			if(!string.IsNullOrEmpty(heroObject.currentBgHeroTempleId)) {
				heroObject.currentBgHeroTemple= defenderPlayerData.bgData.GetBgObject(heroObject.currentBgHeroTempleId) as BgHeroTemple;
				
				if(heroObject.currentBgHeroTemple != null) {
					heroObject.CreateHeroGo(heroObject.currentBgHeroTemple.compBgObject.centerPoint - Vector3.forward * 2.0f, false);
					heroObject.compHeroObject.cachedTempleCenterPoint = heroObject.currentBgHeroTemple.compBgObject.centerPoint;
					heroObject.compHeroObject.isAttacker = false;
					defenderPlayerData.heroData.DeployHero(heroObject);
					heroObject.compHeroObject.fsm.PerformTransition(HeroTransitionType.LOST_TARGET, true);
					heroObject.compHeroObject.ShowHeroInfo();
					
					this.CreateHeroAudioController(heroObject);
					if(!_replayEntity.ContainsKey(heroObject.id)) {
						_replayEntity.Add(heroObject.id, heroObject.compHeroObject);
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Each hero's skills are destroyed before its GameObject, on both sides. Each side is skipped
	/// when its data is null.
	/// </summary>
	private void DestroyHeroGo()
	{
		if(defenderPlayerData != null) {
			foreach(HeroObject heroObject in defenderPlayerData.heroData.heroObjects) {
				if(heroObject.compHeroObject != null) {
					heroObject.compHeroObject.DestroyAllSkill(true);
				}
				heroObject.DestroyHeroGo();
			}
		}
		
		if(attackerPlayerData != null) {
			foreach(HeroObject heroObject in attackerPlayerData.heroData.heroObjects) {
				if(heroObject.compHeroObject != null) {
					heroObject.compHeroObject.DestroyAllSkill(true);
				}
				heroObject.DestroyHeroGo();
			}
		}
	}
	#endregion
	#region Bg Option - 
	/// <summary>
	/// Creates every defender building GameObject with CheckGameOver as the death callback.
	/// Overrides may replace this.
	/// </summary>
	protected virtual void CreateAllBgObjectGo()
	{
		defenderPlayerData.bgData.CreateAllBgObjectGo(CheckGameOver);
	}
	
	/// <summary>
	/// The path finder's current path is cleared after the buildings are removed.
	/// </summary>
	private void DestroyAllBgObjectGo()
	{
		if(defenderPlayerData != null) {
			defenderPlayerData.bgData.DestroyAllBgObjectGo();
		}
		Main.instance.quarterMapSubController.pathFinder.ClearPath();
	}
	#endregion
	
	/// <summary>
	/// Expects a map from troop type name to a map from buff type name to number; for example {"T":
	/// {"B": 5}} gives one table for troop type T with buff B = 5. An unknown name makes Enum.Parse
	/// throw, and a non-dictionary value makes the inner loop throw. The catch ends parsing but
	/// keeps every table completed before that point. Only the collected tables are applied.
	/// </summary>
	protected void SetupGuildDataWithGuildBuff(GuildData targetGuildData, Dictionary<string, object> buffData)
	{
		List<GuildBuffTable> buffTables = new List<GuildBuffTable>();
		
		try {
			foreach(var kvp in buffData) {
				TroopType troopType = (TroopType)Enum.Parse(typeof(TroopType), kvp.Key);
				var attributes = kvp.Value as Dictionary<string, object>;
				
				var guildBuffTable = new GuildBuffTable();
				guildBuffTable.troopType = troopType;
				
				foreach(var attribute in attributes) {
					GuildBuffTable.GuildBuffType buffType = (GuildBuffTable.GuildBuffType)Enum.Parse(typeof(GuildBuffTable.GuildBuffType), attribute.Key);
					// Convert.ToInt32 rounds fractional values to the nearest even integer, so 2.5
					// becomes 2.
					int buffValue = Convert.ToInt32(attribute.Value);
					guildBuffTable.buffValues.Add(buffType, buffValue);
				}
				
				buffTables.Add(guildBuffTable);
			}
		}
		catch(Exception) {
		}
		
		foreach(var buffTable in buffTables) {
			targetGuildData.SetBuffDataFromGuildBuffTable(buffTable);
		}
	}

	/// <summary>
	/// Both branches run only when attacker data exists. Each loads its configured material and
	/// gives it the logo texture of that side's guild symbol. A symbol missing from the logo table
	/// leaves the material unloaded. When both sides qualify, the field ends up holding the
	/// defender's material.
	/// </summary>
	protected void CreateGuildMarkMaterial()
	{
		if(attackerPlayerData != null) {
			if(!string.IsNullOrEmpty(attackerGuildMarkMatrial) && !string.IsNullOrEmpty(attackerPlayerUserInfo.guildSymbol)) {
				GuildLogoTable guildLogoTable = null;
				SocialTable.instance.guildLogoTables.TryGetValue(attackerPlayerUserInfo.guildSymbol, out guildLogoTable);

				if(guildLogoTable != null) {
					_guildMarkMaterial = ResourceManager.instance.LoadResource<Material>(attackerGuildMarkMatrial);
					_guildMarkMaterial.mainTexture = guildLogoTable.logoTexture;
				}
			}
		
			if(!string.IsNullOrEmpty(defenderGuildMarkMatrial) && defenderPlayerData != null) {
				if(!string.IsNullOrEmpty(defenderPlayerUserInfo.guildSymbol)) {
					GuildLogoTable guildLogoTable = null;
					SocialTable.instance.guildLogoTables.TryGetValue(defenderPlayerUserInfo.guildSymbol, out guildLogoTable);

					if(guildLogoTable != null) {
						_guildMarkMaterial = ResourceManager.instance.LoadResource<Material>(defenderGuildMarkMatrial);
						_guildMarkMaterial.mainTexture = guildLogoTable.logoTexture;
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Clears the texture on the material last loaded and drops the reference.
	/// </summary>
	protected void DestoryGuildMarkMaterial()
	{
		if(_guildMarkMaterial != null) {
			_guildMarkMaterial.mainTexture = null;
			_guildMarkMaterial = null;
		}
	}
	
	private void OnDestroy()
	{
		_replayHud = null;
	}
	
	/// <summary>
	/// Counts down as the total minus the time elapsed since replayStartTime, clamped at 0. With a
	/// total of 180 and a start at 10.0, Time.time 100.0 leaves 90. From 190.0 on the result is 0
	/// and EndBattle is called. The camera only updates while game input is allowed.
	/// </summary>
	private void Update()
	{
		if(this._isReplaying == true) {
			replayRemainedTime = replayTotalTime - (Time.time - replayStartTime);
			replayRemainedTime = System.Math.Max(replayRemainedTime, 0);
			if(replayRemainedTime == 0){
				EndBattle(null);
			}
		}
		
		if(JGUI.instance.isGameInputAllowed == false) {
			return;
		}
		Main.instance.quarterMapSubController.UpdateCamera();
	}

	/// <summary>
	/// One scheduled command and its argument dictionary, passed as the timer argument to
	/// OnStartReplayItem.
	/// </summary>
	public class ReplayItem
	{
		public ReplayCommand command;
		public Dictionary<string, object> arg;
	}
}
