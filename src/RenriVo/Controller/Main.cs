/*
 * Boots the game client and keeps its session state in one Main component, reachable through the
 * static instance. The Start coroutine walks a fixed loading pipeline: component setup, device
 * check, server notices, asset bundles, game-service sign-in, login, data tables, user data and UI
 * preload. It then hands the read-all player data to either the tutorial or the build controller.
 * Each stage fires a network or platform request and polls a private flag that the matching
 * response callback sets, so a callback that returns without setting its flag leaves loading
 * waiting at that stage. The guest ID is the account key: it lives in PlayerPrefs, is refreshed by
 * game-service lookups and login replies, and goes with login, link and detach requests. The class
 * also holds the mode controllers, tracks the game mode and loading state that gate timers and
 * popups, and handles the back key, pause, quit, memory warnings, server notices, reloads and
 * quitting.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using RenriVo.AssistantSystem.AssetBundleSystem;
using RenriVo.AssistantSystem.DataUtility;
using RenriVo.AssistantSystem.J;
using LocalizationSystem;
using Player.Basic;
using Player.Bg;
using Player.Vip;
using Player.Hero;
using Player.Troop;
using Player.Skill;
using Player.Mission;
using Player.Social;
using Player.Achievement;
using Player.Hint;
using Player.BanWords;
using Player.Guild;
using Player.Boosting.Tables;
using Player.DailyMission;
using Player.Language;
using Player.HeroQuest;
using Player.Tutorial;
using UnityEngine;
using RenriVo.GUI;
using RenriVo.GUI.Hud;
using RenriVo.GUI.Windows;
using RenriVo.Base;
using RenriVo.Manager;
using RenriVo.Manager.GameService;
using RenriVo.GUI.Popup;
using RenriVo.GUI.BaseSystem;
using RenriVo.Controller.MainController;
using RenriVo.Controller.SubController;
using Beebyte.Obfuscator;
using RenriVo.AssistantSystem;

namespace RenriVo.Controller
{
	/// <summary>
	/// Requiring these components makes Unity add any missing one when Main is added, so each
	/// GetComponent call in InitComponent finds its controller; dropping an entry here while
	/// InitComponent still fetches that type would leave the property null and its Init call would
	/// throw.
	/// </summary>
	[RequireComponent(typeof(QuarterMapSubController))]
	[RequireComponent(typeof(AttackController))]
	[RequireComponent(typeof(BuildController))]
	[RequireComponent(typeof(DefenseMissionController))]
	[RequireComponent(typeof(TutorialController))]
	[RequireComponent(typeof(AudioController))]
	[RequireComponent(typeof(ReplayController))]
	[RequireComponent(typeof(GuideSubController))]
	[RequireComponent(typeof(HintSubController))]
	[RequireComponent(typeof(EditController))]
	[RequireComponent(typeof(GuildController))]
	[RequireComponent(typeof(HadesMissionController))]
	[RequireComponent(typeof(VisitController))]
	[RequireComponent(typeof(ReplayGuildAttackController))]
	[RequireComponent(typeof(TrainingController))]
	[RequireComponent(typeof(GuildEditController))]
	[RequireComponent(typeof(GuildWarController))]
	[RequireComponent(typeof(GuildAttackController))]
	public class Main : MonoBehaviour {
		/// <summary>
		/// Set by other code to take over the back key. LateUpdate calls it only after popups,
		/// tooltip and windows all declined the key and only once the tutorial is complete;
		/// otherwise the quit prompt is shown instead.
		/// </summary>
		public delegate void BackButtonAction();
		public BackButtonAction backButtonAction;

		/// <summary>
		/// Seconds budget, counted down with Time.deltaTime, for waiting on a connection attempt in
		/// ConnectToGameService and on a player ID in RequestGidFromGameServiceID; at 60 frames per
		/// second it lasts about 1800 frames.
		/// </summary>
		public const float MAX_WAIT_SECOND_FOR_SERVICE_LOGIN = 30f;
		
		/// <summary>
		/// Compared with the integer blockType of the login reply in DidInitStepLogIn, so these
		/// numeric values must match what the server sends.
		/// </summary>
		[Skip]
		public enum BlockType {
			BLOCK_TYPE_NONE				= 0,
			BLOCK_TYPE_BEING_ATTACKED	= 1,
			BLOCK_TYPE_BLOCKED			= 2,
		}
		
		#region Instance
		/// <summary>
		/// Assigned in Awake and cleared in OnDestroy. Static helpers such as
		/// SendNotificationDataToTapjoy and several popup handlers reach the live object through
		/// it, so calling them before Awake or after destruction dereferences null.
		/// </summary>
		public static Main instance = null;
		#endregion
		
		#region Data
		private bool		 	_isFirstLoading = true;
		public	bool		 	isFirstLoading{
			get { return _isFirstLoading; }
			set { _isFirstLoading = value; }
		}
		
		//--- 로그인 응답
		private bool			_isFirstLoginToday = false;			// 오늘 첫 로그인 여부
		/// <summary>
		/// Filled by DidInitStepLogIn from the isFirst field, and forced to true for a new user
		/// even when the server reports false.
		/// </summary>
		public	bool			isFirstLoginToday{
			get { return _isFirstLoginToday; }
			set { _isFirstLoginToday = value; }
		}
		/// <summary>
		/// Login time from the reply's lastLogin field, or the current server timestamp when that
		/// field is absent; SendNotificationDataToTapjoy reports it with each push event.
		/// </summary>
		private long			_lastLoginTime = 0;					// 마지막 로그인 시간
		public	long			lastLoginTime{
			get { return _lastLoginTime; }
		}
		private bool			_inactiveUserReward = false;
		public	bool			inactiveUserReward{
			get { return _inactiveUserReward; }
			set { _inactiveUserReward = value; }
		}
		/// <summary>
		/// Set true by CheckTapjoyTargetCallback, which Awake registers with its event request; it
		/// stays false if that callback never arrives.
		/// </summary>
		private bool			_isTapjoyTarget = false;
		public	bool			isTapjoyTarget{
			get { return _isTapjoyTarget; }
			set { _isTapjoyTarget = value; }
		}
		/// <summary>
		/// Account key sent as gid in login, link and detach requests. LoadGuestID overwrites it
		/// from PlayerPrefs, so a new value must be stored through SaveGuestID before GetLoginData
		/// runs or it is lost.
		/// </summary>
		private string			_guestId = string.Empty;				// 게스트 아이디
		/// <summary>
		/// Whole read-all reply kept by ResponseReadAll and passed unchanged to the tutorial or
		/// build controller in InitStepFinishStep.
		/// </summary>
		private Dictionary<string, object> _playerDataDic = null;
		#endregion

		#region SNS
		private ISocialFriends 	_iSocialFriends = null;
		public ISocialFriends	iSocialFriends {
			get { return _iSocialFriends; }
		}

		/// <summary>
		/// Service the player picked during sign-in, set by RequestGidFromGameServiceID.
		/// GetLoginData and InitStepLogIn read it to attach verification data; None means a plain
		/// guest login.
		/// </summary>
		private GameServiceManager.GameServiceType _selectedServiceType = GameServiceManager.GameServiceType.None;
		#endregion

		#region AsseteBundle
		/// <summary>
		/// Starts at the DateTime default, so the first memory warning of a session always takes
		/// the full-clear branch in ReceivedMemoryWarning.
		/// </summary>
		private DateTime _lastMemoryClearTime;
		/// <summary>
		/// Set true by the throttled branch of ReceivedMemoryWarning to skip repeated asset
		/// unloads; nothing in this class sets it back to false.
		/// </summary>
		public bool isMemoryFlushed {
			get; set;
		}
		#endregion
		
		public bool hideFacebookLoginButton
		{
			get;
			set;
		}

		public bool freeUnusedResource
		{
			get;
			set;
		}

		public bool clearWindowPopup
		{
			get;
			set;
		}		

		public bool clearHud
		{
			get;
			set;
		}

		#region Controller
		/// <summary>
		/// These controller properties are filled by InitComponent from the required components and
		/// set to null in OnDestroy; each stays null until InitComponent reaches it.
		/// </summary>
		public TrainingController 		trainingController {get; private set;}
		public AttackController 		attackController {get; private set;}
		public BuildController 			buildController {get; private set;}
		public EditController			townEditController {get; private set;}
		public GuildEditController		guildEditController { get; private set; }
		public DefenseMissionController defenseMissionController {get; private set;}
		public TutorialController 		tutorialController {get; private set;}
		public VisitController			visitController {get; private set;}
		public ReplayController 		replayController {get; private set;}
		public GuildController			guildController { get; private set; }
		public GuildAttackController	guildAttackController { get; private set; }
		public GuildWarController		guildWarController { get; private set; }		
		public ReplayGuildAttackController	replayGuildAttackController { get; private set; }
		public HadesMissionController	hadesMissionController {get; private set;}

		private BaseController			_currentController = null;
		public	BaseController			currentController{
			get { return _currentController; }
			set { _currentController = value; }
		}
		private ReplayController		_currentReplayController = null;
		public	ReplayController		currentReplayController{
			get { return _currentReplayController; }
			set { _currentReplayController = value; }
		}
		private BattleController		_currentBattleController = null;
		public	BattleController		currentBattleController{
			get { return _currentBattleController; }
			set { _currentBattleController = value; }
		}
		public QuarterMapSubController	quarterMapSubController {get; private set;}

		public GuideSubController		guideSubController {get; private set;}
		public HintSubController		hintSubController {get; private set;}
		#endregion

		#region Manager
		/// <summary>
		/// Created in Awake, which runs before any Start of this object, so the managers exist
		/// before the loading coroutine or its callbacks use them.
		/// </summary>
		public MyPlayerDataManager myPlayerDataManager{ get; private set; }

		public GuildDataManager guildDataManager { get; private set; }
		#endregion
		
		#region AssetBundle
		/// <summary>
		/// Created in Awake and released in OnDestroy; InitStepAssetBundle calls its Init again
		/// each time the bundle chain is retried.
		/// </summary>
		public AssetBundleDownloadManager assetBundleDownloadManager {get; private set;}
		/// <summary>
		/// True while the bundle chain runs; DownloadAssetBundle loops until
		/// CR_LoadResourcesAfterDownload clears it, so clearing it signals that bundles, atlases,
		/// fonts and the early tables are in place.
		/// </summary>
		private bool _isAssetBundleDownloading = false;
		#endregion
		
		#region Start_Step
		public	bool		isPressedStartButton {get; set; }
		/// <summary>
		/// Set only when a login reply with a uid passes every block check; InitStepLogIn,
		/// RequestIntegrateGID and RequestDetach all wait on it.
		/// </summary>
		private bool		_loginStepCompleted = false;
		public	bool		loginStepCompleted{
			get { return _loginStepCompleted; }
		}
		/// <summary>
		/// Set by the IAP product-list callback at the end of InitStepTables; the table step waits
		/// on it.
		/// </summary>
		private bool		_tableStepCompleted = false;
		/// <summary>
		/// Set by ResponseReadAll on a successful read-all reply; InitStepGetUserInfo waits on it.
		/// </summary>
		private bool		_userInfoStepCompleted = false;
		private bool		_firstLoadingStepCompleted = false;
		/// <summary>
		/// Gates LateUpdate's back-key handling; Start turns it on only after server messages are
		/// processed, so the key is ignored during component setup, the device check and the notice
		/// popups.
		/// </summary>
		private bool 		_canProcessESCKey = false;
		private string 		_tid = "";
		/// <summary>
		/// Whether the account is linked to a game service. Login and link replies recompute it
		/// from SetIntegrated, a successful detach clears it, and the link reply reads it to word
		/// its popup.
		/// </summary>
		private bool 		_integrationOK = false;
		public	bool	IntegrationOK {
			get { return _integrationOK; }	
		}
		#endregion
		
		//--- View
		[Skip]
		public enum GameModeType {
			LOADING				= 0,
			
			BUILD				= 1,
			EDIT				= 2,
			EDIT_GUILD			= 3,
			ATTACK				= 4,
			ATTACK_MISSION		= 5,
			TRAINING			= 6,
			DEFENSE				= 7,
			DEFENSE_MISSION		= 8,
			REPLAY				= 9,
			VISIT				= 10,
			GUILD				= 11,
			GUILD_FORT			= 12,
			GUILD_ATTACK		= 13,
			GUILD_WAR			= 14,
			HADES_MISSION		= 15,
			TEST				= 16,
		};

		public enum GameModeLoadingState {
			NONE = 0,
			LOADING,
			LOAD_COMPLETE,
			ZOOM_COMPLETE,
		}

		private  GameModeType 			_gameMode = GameModeType.BUILD;
		public	GameModeType 			gameMode {
			get { return _gameMode; }
			// Every assignment, even of the same mode, moves the old value into _prevGameMode:
			// setting BUILD, then ATTACK, then ATTACK again leaves prevGameMode as ATTACK, not
			// BUILD.
			set { 
				_prevGameMode = _gameMode;
				_gameMode = value;
			}
		}
		private GameModeType _prevGameMode = GameModeType.BUILD;

		public GameModeType prevGameMode{
			get { return _prevGameMode; }
		}

		/// <summary>
		/// Starts at LOADING; Start assigns LOADING again through the setter so the timer and popup
		/// side effects actually run.
		/// </summary>
		private GameModeLoadingState _gameModeLoadingState = GameModeLoadingState.LOADING;
		public GameModeLoadingState gameModeLoadingState {
			get { return _gameModeLoadingState; }
			set {
				_gameModeLoadingState = value;

				// Timers pause while a mode loads; any other state restores the kernel's target
				// frame rate and restarts them.
				if (_gameModeLoadingState == GameModeLoadingState.LOADING) {
					TimerManager.instance.enabled = false;
				}
				else {
					Application.targetFrameRate = Kernel.instance.targetFrameRate;
					TimerManager.instance.enabled = true;
				}
				// In build mode popups stay hidden through LOADING and LOAD_COMPLETE and appear
				// only at ZOOM_COMPLETE, while other modes show them as soon as the state leaves
				// LOADING. NONE counts as not loading in both branches, so it shows popups.
				if(gameMode == GameModeType.BUILD)
				{
					if (_gameModeLoadingState == GameModeLoadingState.LOADING 
					    || _gameModeLoadingState == GameModeLoadingState.LOAD_COMPLETE)
					{
						PopupManager.instance.SetPopupActive(false);
					}
					else
					{
						PopupManager.instance.SetPopupActive(true);
					}
					
				}
				else
				{
					if (_gameModeLoadingState == GameModeLoadingState.LOADING)
					{
						PopupManager.instance.SetPopupActive(false);
					}
					else
					{
						PopupManager.instance.SetPopupActive(true);
					}
				}
			}
		}

		private bool _screenshotMode;
		public bool screenshotMode {
			get { return _screenshotMode; }
			set {
				// Besides the UI flag this recomputes the deployable area through
				// myPlayerDataManager.playerData.bgData, so that chain must be non-null whenever
				// the setter runs.
				_screenshotMode = value;
				NguiController.instance.screenshotMode = value;
				myPlayerDataManager.playerData.bgData.UpdateCanDeployArea ();
				if(!value) {		// 스크린샷모드 끄기로 전환하면 바텀메뉴를 닫는다 - Select All로 StageModeButton(취소)가 있어 상태가 무시되기 때문
						buildController.CloseBgMenu();
						buildController.state = BaseController.StateType.NORMAL;
					}
			}
		}
		
		/// <summary>
		/// Capture starts half a second after the call, inside a coroutine on this object, and the
		/// callback is handed to the plugin, which decides when to invoke it.
		/// </summary>
		public void TakeScreenshot(Action callbackFunction)
		{
			StartCoroutine(StartScreenshot(callbackFunction));
		}

		private IEnumerator StartScreenshot(Action callbackFunction)
		{
			yield return new WaitForSeconds(0.5f);
			UnityPluginManager.instance.TakeScreenshot(callbackFunction);
		}
		
		/// <summary>
		/// Waits one frame, then queues the photo share popup with the screenshot bytes only if a
		/// screenshot texture exists; with no screenshot it does nothing.
		/// </summary>
		public IEnumerator FacebookPost()
		{
			yield return 0;
			
			if(UnityPluginManager.instance.screenshotTexture != null)
			{
				SocialShareArgs args = new SocialShareArgs();
				args.pictureSrc = UnityPluginManager.instance.GetScreenshotByte();
				
				FacebookPhotoSharePopup.InitArguments initArgs = new FacebookPhotoSharePopup.InitArguments();
				initArgs.shareArgs = args;
				
				PopupManager.instance.Enqueue<FacebookPhotoSharePopup>(initArgs, BasePopup.PopupType.NORMAL);
			}
		}
		#region Data
		public bool finishing
		{
			get; set;
		}
		#endregion
		public bool _canLineGameCenterMigrate = false;
		public enum LineGameCenterDataLinkState {
			SHOWED_POPUP = 1,
			DONE = 16,
  		}
		public Action lineGameCenterMigrateCallbackForGlobalSettingWindow
		{
			get; set;
		}
		/// <summary>
		/// Publishes the singleton, picks the market and provider strings by market type and
		/// creates the data managers before any Start runs. A market type not in the switch keeps
		/// the "google" defaults for both strings.
		/// </summary>
		private void Awake()
		{
			instance = this;
			
			name = "Main";
			finishing = false;
			
			// initialize pipeline
			switch(JWWW.instance.myIni.marketType)
			{
				case JWWW.MyIni.MarketType.EDITOR:
					market = "google";
					provider = "google";
					break;
				case JWWW.MyIni.MarketType.GOOGLE_GLOBAL:
					market = "google";
					provider = "google";
					// The statistics calls in this method run only when the ini enables
					// statistics.
					if(JWWW.instance.myIni.useStatistic) 
					{
						AppsFlyer.setAppsFlyerKey("YOUR_APPSFLYER_DEV_KEY");
						AppsFlyer.loadConversionData("AppsFlyerTrackerCallbacks","didReceiveConversionData", "didReceiveConversionDataWithError");
						AppsFlyer.trackAppLaunch();
					}
					break;
				case JWWW.MyIni.MarketType.APPSTORE_GLOBAL:
					market = "apple";
					provider = "apple";
					break;
				case JWWW.MyIni.MarketType.FACEBOOK_CANVAS:
					market = "facebook";
					provider = "facebook";
					break;
				case JWWW.MyIni.MarketType.WINDOWS_STORE:
					provider = "windows";
					market = "windowsstore";
					break;
			}

			if(JWWW.instance.myIni.useStatistic)
			{
				GoogleConversionTracking.reportWithConversionId("YOUR_CONVERSION_ID", "1.00");
			}

			FiveRocksManager.instance.InitPlacement();
			FiveRocksManager.instance.RequestFiveRocksEvent("test");
			FiveRocksManager.instance.RequestFiveRocksEvent("Check Tapjoy Target",CheckTapjoyTargetCallback);
			
			myPlayerDataManager = new MyPlayerDataManager();
			guildDataManager = new GuildDataManager();
			assetBundleDownloadManager = new AssetBundleDownloadManager();
			// Multi-touch is turned off on the UI camera, so only one touch is handled there at a
			// time.
			NguiController.instance.uiCamera.allowMultiTouch = false;

			AdMobManager.instance.Init(true, false, true);
		}
		
		// Use this for initialization
		private IEnumerator Start ()
		{
			// Keeps the screen awake, then runs the loading stages strictly in order, moving the
			// bar between them: 1 to 5 before sign-in, 8 and 9 around login, 10 to 32 inside
			// InitStepTables, then 35, 40, 45 and 50. A stage whose completion flag is never set
			// stops the sequence there, and InitStepFinishStep runs only after every stage
			// returned.
			Screen.sleepTimeout = (int)SleepTimeout.NeverSleep;
			_firstLoadingStepCompleted = false;
			_canProcessESCKey = false;
			
			// Assigned through the property so timers pause and popups stay hidden while loading.
			gameModeLoadingState = GameModeLoadingState.LOADING;

			yield return StartCoroutine(NguiController.instance.ActivateLoadingHud(NguiController.LoadingType.FIRST));
			yield return StartCoroutine(NguiController.instance.SetLoadingProgress(1f, LocalizationTable.instance.GetString(LocalizationType.MainLoadingMessage_Login)));
			
			// initialize components
			yield return StartCoroutine(InitComponent());
			
			yield return StartCoroutine(NguiController.instance.SetLoadingProgress(2f, LocalizationTable.instance.GetString(LocalizationType.MainLoadingMessage_Login)));
			// Blocks only on low-memory devices, until the warning popup's button is pressed.
			yield return StartCoroutine(CheckSystemInfo());
			
			yield return StartCoroutine(NguiController.instance.SetLoadingProgress(3f, LocalizationTable.instance.GetString(LocalizationType.MainLoadingMessage_Login)));
			yield return StartCoroutine(GetServerMessage());
			// Loading music starts after the server-message step has finished, and only if music
			// is on and not already playing.
			if(Base.Settings.instance.music && !AudioController.IsPlaying("LoadingBGM")){
				AudioController.PlayMusic("LoadingBGM", Base.Settings.instance.musicVolume);
			}
			// From here on the back key can close popups or open the quit prompt.
			_canProcessESCKey = true;
			
			yield return StartCoroutine(NguiController.instance.SetLoadingProgress(4f, LocalizationTable.instance.GetString(LocalizationType.MainLoadingMessage_Login)));
			
			// When this returns, bundles are registered and the config, guild war config, loading
			// tip and localization tables have been added.
			yield return StartCoroutine(DownloadAssetBundle());
			
			yield return StartCoroutine(NguiController.instance.SetLoadingProgress(5f, LocalizationTable.instance.GetString(LocalizationType.MainLoadingMessage_Login)));

			// 게임 서비스 연결 및 GID 요청
			StartCoroutine(ConnectToGameService(GameServiceManager.GameServiceType.None));

			UnityPluginManager.instance.DetermindDeviceTokenForiOS();
			// ConnectToGameService just above was started without waiting for it; the sign-in wait
			// and the GID lookup later poll its result through _gameServiceConnected. In the
			// editor market the login wait is skipped, so whatever guest ID is stored or set in
			// the ini is used as it is.
			if (JWWW.instance.myIni.marketType != JWWW.MyIni.MarketType.EDITOR)
			{
				yield return StartCoroutine(WaitForGameServiceLogin());
			}
			yield return null;

			yield return StartCoroutine(NguiController.instance.SetLoadingProgress(8f, LocalizationTable.instance.GetString(LocalizationType.MainLoadingMessage_Login)));
			// Login comes before tables and user data; DidInitStepLogIn stores the uid in JWWW and
			// in the data manager and saves the gid before those steps run.
			yield return StartCoroutine(InitStepLogIn());
			
			yield return StartCoroutine(NguiController.instance.SetLoadingProgress(9f, LocalizationTable.instance.GetString(LocalizationType.MainLoadingMessage_ConfirmData)));
			yield return StartCoroutine(InitStepTables());
			
			yield return StartCoroutine(NguiController.instance.SetLoadingProgress(35f, LocalizationTable.instance.GetString(LocalizationType.MainLoadingMessage_GetUserData)));
			yield return StartCoroutine(InitStepGetUserInfo());
			
			yield return StartCoroutine(NguiController.instance.SetLoadingProgress(40f, LocalizationTable.instance.GetString(LocalizationType.MainLoadingMessage_GetUserData)));
			yield return StartCoroutine(InitStepLoadingUi());
			_firstLoadingStepCompleted = true;
			
			yield return StartCoroutine(NguiController.instance.SetLoadingProgress(50f, LocalizationTable.instance.GetString(LocalizationType.MainLoadingMessage_GetUserData)));
			// Chooses tutorial or build mode from the tutorial flag that ResponseReadAll read.
			InitStepFinishStep();
		}

		/// <summary>
		/// Calls the action at once on the calling thread; nothing is queued and no thread is
		/// switched.
		/// </summary>
		public static void EnqueueMethodToMainThread(Action action)
		{
			action();
		}
		
		/// <summary>
		/// Back-key chain: each handler gets the key only if the previous one returned false, in
		/// the order popup, tooltip, window, backButtonAction, then the quit prompt.
		/// backButtonAction is skipped before the tutorial completes, so during the tutorial the
		/// quit prompt appears instead.
		/// </summary>
		private void LateUpdate()
		{
			if(_canProcessESCKey && Input.GetKeyUp(KeyCode.Escape) && PopupManager.instance != null){
				bool result = PopupManager.instance.OnCloseButtonPressed();
				if(!result){
					if(Tooltip.instance != null){
						result = Tooltip.instance.OnClickAnywhere();
					}
					
					if(!result){
						if(WindowManager.instance != null){
							result = WindowManager.instance.OnCloseButtonPressed();
						}
						
						if(!result){
							
							if (backButtonAction != null && myPlayerDataManager != null && myPlayerDataManager.isTutorialComplete)
							{
								backButtonAction();
							}
							else{
								if(LocalizationTable.instance != null){
									SystemTwoButtonPopup.InitArguments initArguments;
									initArguments = new SystemTwoButtonPopup.InitArguments();
									initArguments.titleText = LocalizationTable.instance.GetString(LocalizationType.QuitPopup_Title);
									initArguments.descText = LocalizationTable.instance.GetString(LocalizationType.QuitPopup_Desc);
									initArguments.resourceType = BasePopup.ResourceType.NONE;
									initArguments.firstButtonText = LocalizationTable.instance.GetString(LocalizationType.QuitPopup_Quit);
									initArguments.firstButtonClickHandler = QuitRightNow;
									initArguments.secondButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Cancel);
									initArguments.secondButtonClickHandler = CancelQuitRightNow;
									PopupManager.instance.Enqueue<SystemTwoButtonPopup>(initArguments, BasePopup.PopupType.SYSTEM);
								}
								
								if(AdMobManager.instance != null)
								{
									// A quit-game banner is requested together with the prompt;
									// CancelQuitRightNow hides it again, and QuitRightNow hides
									// banners before quitting.
									AdMobManager.instance.RequestBanner(AdMobManager.BannerType.QUIT_GAME);
								}
							}
						}
					}
				}
			}
		}

		#region System
		/// <summary>
		/// Drops every controller reference, shuts down the sprite data, releases the download
		/// manager, sets finishing and clears the singleton, so code checking finishing or instance
		/// can tell this object is gone.
		/// </summary>
		private void OnDestroy()
		{
			quarterMapSubController = null;
			trainingController = null;
			attackController = null;
			buildController = null;
			townEditController = null;
			guildEditController = null;
			defenseMissionController = null;
			tutorialController = null;
			visitController = null;
			replayController = null;
			guildController = null;
			guildAttackController = null;
			guildWarController = null;
			replayGuildAttackController = null;
			guideSubController = null;
			hintSubController = null;
			hadesMissionController = null;
			
			JSpriteDataMgr.Shutdown();
			
			assetBundleDownloadManager.Destory();
			
			finishing = true;
			instance = null;
		}
		
		/// <summary>
		/// Sends the final sync only when the app is not paused, because OnApplicationPause already
		/// does the same work on pause; it also needs a finished or skipped tutorial.
		/// </summary>
		private void OnApplicationQuit()
		{
			if(!_pauseState)
			{
				if(myPlayerDataManager.isTutorialComplete || Settings.instance.renriVoSettings.skipTutorial)
				{
					Settings.instance.AddNotifications();
					NetworkManager.instance.SyncActionLogData(null, true, false, true);
					
					// The review-click marker is reset on quit, so a click recorded before
					// quitting is not rewarded at a later pause.
					PlayerPrefs.SetInt("REVIEW_BUTTON_CLICK", 0);
					PlayerPrefs.Save();
					
					// Each link of the chain is checked so quitting before player data is loaded
					// skips the summary instead of throwing.
					if(myPlayerDataManager != null && myPlayerDataManager.playerData != null && myPlayerDataManager.playerData.basicData != null && myPlayerDataManager.playerData.bgData != null)
					{
						string nickname = myPlayerDataManager.playerData.basicData.nickname;
						int level = myPlayerDataManager.playerData.basicData.level;
						int trophy = myPlayerDataManager.playerData.basicData.trophy;
						
						string guildName = string.Empty;
						// A guildUid of zero or less sends an empty guild name.
						if(myPlayerDataManager.playerData.basicData.guildUid > 0)
						{
							guildName = myPlayerDataManager.playerData.basicData.guildName;
						}
						
						int gold = myPlayerDataManager.playerData.bgData.totalGold;
						int elixir = myPlayerDataManager.playerData.bgData.totalNectar;
						int gem = myPlayerDataManager.playerData.basicData.gem;
						
						if(UnityPluginManager.instance != null)
						{
							UnityPluginManager.instance.SendUserInfoToSmartBulletin(nickname, level, trophy, guildName, gold, elixir, gem); 
						}
					}
				}
			}
		}
		
		private void OnApplicationFocus(bool focusStatus)
		{
		}
		private bool _pauseState;
		/// <summary>
		/// Records the pause state for OnApplicationQuit. On pause, with the tutorial done or
		/// skipped, it pays out a pending review click, syncs logs unless the mode is LOADING and
		/// sends the player summary; on resume it hides any progress dialog, reloads settings and
		/// reports stored push data.
		/// </summary>
		private void OnApplicationPause(bool pauseStatus)
		{
			_pauseState = pauseStatus;
			
			if(pauseStatus)
			{
				if(myPlayerDataManager != null && Settings.instance.renriVoSettings != null)
				{
					
					if(myPlayerDataManager.isTutorialComplete || Settings.instance.renriVoSettings.skipTutorial)
					{
						int reviewClick = PlayerPrefs.GetInt("REVIEW_BUTTON_CLICK"); 
						// A positive REVIEW_BUTTON_CLICK value triggers the reward request, marks
						// the player reviewed and shows the after-review popup, then is reset to 0
						// so the next pause does not repeat it.
						if(reviewClick > 0)
						{
							NetworkManager.instance.RequestActionLogReviewReward();
							NguiController.instance.buildHud.GetComponent<BuildHud>().CheckInboxCount();
							
							instance.myPlayerDataManager.playerData.basicData.isReviewed = true;
							PopupManager.instance.ShowReviewAfterPopup();
							
							PlayerPrefs.SetInt("REVIEW_BUTTON_CLICK", 0);
							PlayerPrefs.Save();
						}
						
						// Notifications and the log sync are skipped while gameMode is LOADING.
						if(gameMode != GameModeType.LOADING) {
							Settings.instance.AddNotifications();
							NetworkManager.instance.SyncActionLogData(null, true, false, true);
						}
						
						if(myPlayerDataManager != null && myPlayerDataManager.playerData != null && myPlayerDataManager.playerData.basicData != null && myPlayerDataManager.playerData.bgData != null)
						{
							string nickname = myPlayerDataManager.playerData.basicData.nickname;
							int level = myPlayerDataManager.playerData.basicData.level;
							int trophy = myPlayerDataManager.playerData.basicData.trophy;
							
							string guildName = string.Empty;
							if(myPlayerDataManager.playerData.basicData.guildUid > 0)
							{
								guildName = myPlayerDataManager.playerData.basicData.guildName;
							}
							
							int gold = myPlayerDataManager.playerData.bgData.totalGold;
							int elixir = myPlayerDataManager.playerData.bgData.totalNectar;
							int gem = myPlayerDataManager.playerData.basicData.gem;
							
							if(UnityPluginManager.instance != null)
							{
								UnityPluginManager.instance.SendUserInfoToSmartBulletin(nickname, level, trophy, guildName, gold, elixir, gem); 
							}
						}
					}
				}
			}
			else
			{
				if(NguiController.instance != null)
				{
					NguiController.instance.HideProgressDialog(false);
				}
				
				
				Settings.instance.Load();
				StartCoroutine(SendNotificationDataToTapjoy());
			}
		}
		
		/// <summary>
		/// Set by the low-memory popup's button; CheckSystemInfo polls it every frame until then.
		/// </summary>
		private bool _closedCheckSystemInfo = false;
		private IEnumerator CheckSystemInfo()
		{
			if(Kernel.instance.lowMemory)
			{
				SystemOneButtonPopup.InitArguments initArguments;
				initArguments = new SystemOneButtonPopup.InitArguments();
				initArguments.titleText = LocalizationTable.instance.GetString(LocalizationType.System_SpecAlertTitle);
				initArguments.descText = LocalizationTable.instance.GetString(LocalizationType.System_SpecAlert);
				initArguments.resourceType = BasePopup.ResourceType.NONE;
				initArguments.buttonText = LocalizationTable.instance.GetString(LocalizationType.System_SpecAlertButton);
				initArguments.buttonClickHandler = CloseCheckSystemInfo;
				PopupManager.instance.Enqueue<SystemOneButtonPopup>(initArguments, BasePopup.PopupType.SYSTEM);
				
				while(!_closedCheckSystemInfo) yield return null;
			}
		}
		
		private void CloseCheckSystemInfo(object arg)
		{
			_closedCheckSystemInfo = true;
		}
		
		/// <summary>
		/// Static so it can be started from outside, so it reads Main.instance. It reports each
		/// stored push notification with the last login time and player level, half a second apart,
		/// so three entries take about 1.5 seconds; the stored data is deleted only after all were
		/// reported. Nothing happens while player data is still null.
		/// </summary>
		public static IEnumerator SendNotificationDataToTapjoy()
		{
			yield return null;
			
			if(instance.myPlayerDataManager.playerData == null)
			{
				yield break;
			}
			
			yield return null;
			string[] notiDatas = UnityPluginManager.instance.GetNotificationData((int)UnityPluginManager.NotificationType.PUSH);
			
			yield return null;
			if(notiDatas != null)
			{
				int playerLevel = instance.myPlayerDataManager.playerData.basicData.level;
				long lastLoginTime = instance.lastLoginTime;
				
				for(int i = 0; i < notiDatas.Length; i++)
				{
					FiveRocksManager.instance.TrackPushEvent(notiDatas[i], lastLoginTime, playerLevel);
					yield return new WaitForSeconds(0.5f);
				}
				
				UnityPluginManager.instance.DeleteNotificationData();
			}
			
			yield return null;
		}
		
		#region Connect to Game Service
		public void CallbackFromNativeNotice()
		{
			_waitingForNoticeCallback = false;
		}

		/// <summary>
		/// Shows a one-button failure popup naming the service and returns only after its button is
		/// pressed. The name stays empty for types not in the switch. Non-empty extra text is
		/// appended on its own line in parentheses, so extra "E1" adds a line "(E1)". A given
		/// callback replaces the default Dequeue, so it must close the popup or leave the scene
		/// itself.
		/// </summary>
		public IEnumerator ShowGameServiceLoginFailPopup(GameServiceManager.GameServiceType type, string extra, SystemOneButtonPopup.OneButtonClickDelegate callback = null)
		{
			yield return null;
			
			// skipHideProgressDialog is set back to false before hiding, the same pairing used
			// after every sign-in attempt in this class.
			NguiController.instance.skipHideProgressDialog = false;
			NguiController.instance.HideProgressDialog(false);
			
			yield return null;
			
			string serviceName = string.Empty;
			switch(type)
			{
			case GameServiceManager.GameServiceType.GameCenter:
				serviceName = LocalizationTable.instance.GetString(LocalizationType.SettingWindow_GameCenterText);
				break;
			case GameServiceManager.GameServiceType.GooglePlay:
				serviceName = LocalizationTable.instance.GetString(LocalizationType.SettingWindow_GooglePlusText);
				break;
			case GameServiceManager.GameServiceType.Facebook:
				serviceName = LocalizationTable.instance.GetString(LocalizationType.SettingWindow_FaceBookText);
				break;
			case GameServiceManager.GameServiceType.Line:
				serviceName = LocalizationTable.instance.GetString(LocalizationType.SettingWindow_LineText);
				break;
			}
			
			yield return null;
			
			string desc = string.Format( LocalizationTable.instance.GetString(LocalizationType.GameServiceLoginFailPopup_Desc), serviceName);

			if(!string.IsNullOrEmpty(extra))
			{
				desc += "\n(" + extra + ")";
			}
			
			yield return null;
			bool loop = true;
			
			SystemOneButtonPopup.InitArguments initArguments;
			initArguments = new SystemOneButtonPopup.InitArguments();
			initArguments.titleText = LocalizationTable.instance.GetString(LocalizationType.GameServiceLoginFailPopup_Title);
			initArguments.descText = desc;
			initArguments.resourceType = BasePopup.ResourceType.NONE;
			initArguments.buttonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Confirm);
			if(callback == null)
			{
				initArguments.buttonClickHandler =  delegate(object arg)
				{
					PopupManager.instance.Dequeue();
					loop = false;
				};
			}
			else
			{
				initArguments.buttonClickHandler =  delegate(object arg)
				{
					callback(arg);
					loop = false;
				};
			}
			
			PopupManager.instance.Enqueue<SystemOneButtonPopup>(initArguments, BasePopup.PopupType.SYSTEM);
			
			yield return null;
			// The do-while waits at least one frame after queuing, then until the button handler
			// clears loop.
			do
			{
				yield return null;
			} while(loop);
		}
		
		/// <summary>
		/// Result of the login window. On the canvas market nothing happens here, because that
		/// market signs in inside WaitForGameServiceLogin. Success starts the GID lookup; failure
		/// only hides the progress dialog and leaves _waitingForGidFromServer true, so
		/// WaitForGameServiceLogin keeps the window open.
		/// </summary>
		private void GameServiceLoginResultCallback(GameServiceManager.GameServiceType type, bool success)
		{
			if(JWWW.instance.myIni.marketType == JWWW.MyIni.MarketType.FACEBOOK_CANVAS)
			{
			}
			else
			{
				if(success)
				{
					StartCoroutine(RequestGidFromGameServiceID(type));
				}
				else
				{
					NguiController.instance.skipHideProgressDialog = false;
					NguiController.instance.HideProgressDialog(false);
				}
			}
		}
		
		/// <summary>
		/// Awake overwrites these per market type; market goes into login and GID lookup requests,
		/// and provider is sent as service at login.
		/// </summary>
		private string market = "google";
		private string provider = "google";
		
		/// <summary>
		/// Indexed by (int)GameServiceType, so every service type used here must cast to 0 through
		/// 5. true means no attempt is pending, whether none was started or one finished with or
		/// without success; it does not mean the service is signed in.
		/// </summary>
		private bool[] _gameServiceConnected = new bool[6];
		/// <summary>
		/// Starts true; cleared when a GID lookup ends or fails, and set true again by
		/// WaitForGameServiceLogin to wait for another attempt.
		/// </summary>
		private bool _waitingForGidFromServer = true;
		/// <summary>
		/// Blocks loading until the player has an account key. On the canvas market it signs in
		/// automatically and waits for the GID. Elsewhere a stored guest ID skips everything;
		/// without one, the login window stays up and each finished attempt is checked: a guest
		/// choice (None) or an authenticated service closes the window, any other result re-arms
		/// the wait.
		/// </summary>
		public IEnumerator WaitForGameServiceLogin()
		{
			yield return 0;

			if (JWWW.instance.myIni.marketType == JWWW.MyIni.MarketType.FACEBOOK_CANVAS)
			{
				NguiController.instance.ShowProgressDialog();
				NguiController.instance.skipHideProgressDialog = true;

				// Success records the connection and looks up the GID; failure shows a popup whose
				// button reloads the scene, and the wait below stays armed until then.
				GameServiceManager.instance.AutoConnect(GameServiceManager.GameServiceType.Facebook, true, delegate(bool success, GameServiceManager.GameServiceType type) {
					if(success)
					{
						GameServiceConnected(success, type);
						StartCoroutine(RequestGidFromGameServiceID(type));
					}
					else
					{
						NguiController.instance.skipHideProgressDialog = false;
						NguiController.instance.HideProgressDialog(false);

						StartCoroutine(ShowGameServiceLoginFailPopup(GameServiceManager.GameServiceType.Facebook, "0x000 : " + GameServiceManager.instance.lastErrorMessage, delegate(object arg) {
							Reload();
						}));
					}
				});
				
				while(_waitingForGidFromServer)
				{
					yield return 0;
				}
			}
			else
			{
				// Loading the guest ID here lets a stored or ini-supplied ID skip the login window
				// entirely.
				LoadGuestID();
				if(string.IsNullOrEmpty(_guestId))
				{
					GlobalLoginWindow.InitArguments args = new GlobalLoginWindow.InitArguments();
					args.cannotChoiceGuest = false;
					args.cannotChoiceFacebook = false;
					args.loginCallback = GameServiceLoginResultCallback;
					args.showTermOfService = true;
					args.enableNetworkCheck = true;
					WindowManager.instance.PushWindow<GlobalLoginWindow>(args, true);

					while(true)
					{
						if(_waitingForGidFromServer)
						{
							yield return 0;
						}
						else
						{
							// An attempt that ended without authentication sets the flag back to
							// true, so the loop waits for the player's next choice in the
							// still-open window.
							if(_selectedServiceType == GameServiceManager.GameServiceType.None || GameServiceManager.instance.GetAuthenticated(_selectedServiceType))
							{
								WindowManager.instance.PopWindow();
								break;
							}
							else
							{
								_waitingForGidFromServer = true;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Starts connection attempts by market and marks each started one pending in
		/// _gameServiceConnected. None tries the market's native service plus Facebook
		/// auto-connect, a specific type tries only that one, and Line is tried only when picked.
		/// The editor market and unlisted markets start nothing. With a specific type it then waits
		/// up to MAX_WAIT_SECOND_FOR_SERVICE_LOGIN and returns silently on timeout; callers check
		/// GetAuthenticated afterwards.
		/// </summary>
		public IEnumerator ConnectToGameService(GameServiceManager.GameServiceType selectedType)
		{
			if (JWWW.instance.myIni.marketType == JWWW.MyIni.MarketType.FACEBOOK_CANVAS)
			{
				yield break;
			}

			// Resetting all six slots to true first means only services started below can keep a
			// wait open.
			for(int i = 0; i < 6; ++i)
			{
				_gameServiceConnected[i] = true;
			}
			
			switch(JWWW.instance.myIni.marketType)
			{
			case JWWW.MyIni.MarketType.APPSTORE_GLOBAL:
				if(selectedType == GameServiceManager.GameServiceType.None || selectedType == GameServiceManager.GameServiceType.GameCenter)
				{
					_gameServiceConnected[(int)GameServiceManager.GameServiceType.GameCenter] = false;
					GameServiceManager.instance.Connect(GameServiceManager.GameServiceType.GameCenter, GameServiceConnected);
				}
				if(selectedType == GameServiceManager.GameServiceType.Line)
				{
					_gameServiceConnected[(int)GameServiceManager.GameServiceType.Line] = false;
					GameServiceManager.instance.Connect(GameServiceManager.GameServiceType.Line, GameServiceConnected);
				}
				if(selectedType == GameServiceManager.GameServiceType.None || selectedType == GameServiceManager.GameServiceType.Facebook)
				{
					_gameServiceConnected[(int)GameServiceManager.GameServiceType.Facebook] = false;
					GameServiceManager.instance.AutoConnect(GameServiceManager.GameServiceType.Facebook, false, GameServiceConnected);
				}
				break;
			case JWWW.MyIni.MarketType.GOOGLE_GLOBAL:
				if(selectedType == GameServiceManager.GameServiceType.None || selectedType == GameServiceManager.GameServiceType.GooglePlay)
				{
					_gameServiceConnected[(int)GameServiceManager.GameServiceType.GooglePlay] = false;
					GameServiceManager.instance.Connect(GameServiceManager.GameServiceType.GooglePlay, GameServiceConnected);
				}
				if(selectedType == GameServiceManager.GameServiceType.Line)
				{
					_gameServiceConnected[(int)GameServiceManager.GameServiceType.Line] = false;
					GameServiceManager.instance.Connect(GameServiceManager.GameServiceType.Line, GameServiceConnected);
				}
				if(selectedType == GameServiceManager.GameServiceType.None || selectedType == GameServiceManager.GameServiceType.Facebook)
				{
					_gameServiceConnected[(int)GameServiceManager.GameServiceType.Facebook] = false;
					GameServiceManager.instance.AutoConnect(GameServiceManager.GameServiceType.Facebook, false, GameServiceConnected);
				}
				break;
			
			//Single login service on Windows Platform
			case JWWW.MyIni.MarketType.WINDOWS_STORE:
				if(selectedType == GameServiceManager.GameServiceType.None || selectedType == GameServiceManager.GameServiceType.MicrosoftLive)
				{
					_gameServiceConnected[(int)GameServiceManager.GameServiceType.MicrosoftLive] = false;
					GameServiceManager.instance.Connect(GameServiceManager.GameServiceType.MicrosoftLive, GameServiceConnected);
				}
				if(selectedType == GameServiceManager.GameServiceType.None || selectedType == GameServiceManager.GameServiceType.Facebook)
				{
					_gameServiceConnected[(int)GameServiceManager.GameServiceType.Facebook] = false;
					GameServiceManager.instance.AutoConnect(GameServiceManager.GameServiceType.Facebook, false, GameServiceConnected);
				}
				break;
			}

			if(selectedType != GameServiceManager.GameServiceType.None)
			{
				float waitingTimer = MAX_WAIT_SECOND_FOR_SERVICE_LOGIN;
				
				// At 30 frames per second the 30-second budget allows roughly 900 frame waits
				// before giving up.
				while(!_gameServiceConnected[(int)selectedType])
				{
					yield return 0;
					
					waitingTimer -= Time.deltaTime;
					if(waitingTimer <= 0)
					{
						yield break;
					}
				}
			}
		}
		
		/// <summary>
		/// Connection callback: on success it asks for verification data, and in every case it
		/// marks the type's attempt done, which is what the waits in ConnectToGameService and
		/// RequestGidFromGameServiceID poll.
		/// </summary>
		private void GameServiceConnected(bool success, GameServiceManager.GameServiceType connectedType)
		{
			if(success)
			{
				GameServiceManager.instance.GetVerificationInformation(connectedType);
				
				string playerId = GameServiceManager.instance.GetPlayerId(connectedType);
				string playerName = GameServiceManager.instance.GetPlayerName(connectedType);
			}
			else
			{
				
			}
			_gameServiceConnected[(int)connectedType] = true;
		}
		
		/// <summary>
		/// Links the current account to a service: waits for login, then for a player ID with no
		/// time limit, then fresh verification data. If the service is already linked to this
		/// player ID it calls back with success and null data and sends nothing; otherwise it sends
		/// gid, provider, playerId, displayName and params. Missing verification shows a failure
		/// popup and the callback is not called.
		/// </summary>
		public IEnumerator RequestIntegrateGID(GameServiceManager.GameServiceType type, JWWW.DelegateCallbackDictionary callback)
		{
			while(!_loginStepCompleted)
			{
				yield return 0;
			}
			
			string playerId = string.Empty;
			while(string.IsNullOrEmpty(playerId))
			{
				playerId = GameServiceManager.instance.GetPlayerId(type);
			
				yield return 0;
			}
			yield return StartCoroutine(GameServiceManager.instance.RequestVerificationInformation(type));
			Dictionary<string, object> verificationInfo = GameServiceManager.instance.GetVerificationInformation(type);
			if(verificationInfo == null)
			{
				StartCoroutine(ShowGameServiceLoginFailPopup(type, "0x010"));
				yield break;
			}
			
			string playerName = GameServiceManager.instance.GetPlayerName(type);
			
			if(GameServiceManager.instance.GetCurrentIntegratedServiceID(type) != playerId)
			{
				Dictionary<string, object> integrateDic = new Dictionary<string, object>();
				integrateDic.Add("gid", _guestId);
				integrateDic.Add("provider", GameServiceManager.GetGameServiceNameString(type));
				integrateDic.Add("playerId", playerId);
				integrateDic.Add("displayName", playerName);
				integrateDic.Add("params", verificationInfo);
				
				NetworkManager.instance.RequestIntegrateGID(callback, integrateDic);
			}
			else
			{
				if(callback != null)
				{
					callback(ServerErrorType.Succeed, null);
				}
			}
		}
		
		/// <summary>
		/// Handles the link reply. An access-token error disconnects the Facebook service and shows
		/// a notice, and any non-success stops there. A returned gid different from the current one
		/// means the service already belongs to another account: the player may load it through
		/// ReloadWithNewGID or cancel, with the other village's nickname and level shown when
		/// beforeUserData is present.
		/// </summary>
		public void ResponseIntegrateGID(ServerErrorType errorType, Dictionary<string, object> data)
		{
			if(errorType == ServerErrorType.AccessTokenError)
			{
				GameServiceManager.instance.Disconnect(GameServiceManager.GameServiceType.Facebook, delegate(bool success, GameServiceManager.GameServiceType type) {
					NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.ServerError_AccessTokenError), 5);
				});
			}
			
			if(errorType != ServerErrorType.Succeed)
			{
				return;
			}
			
			if(data != null)
			{
				if(data.ContainsKey("gid"))
				{
					string newGID = data.GetString("gid");
					
					if(newGID == _guestId)
					{
						// Execution falls through to the provider check below, which resets
						// _integrationOK and recomputes it from SetIntegrated, so this value does
						// not survive on its own.
						_integrationOK = true;
					}
					else
					{
						string nickname = string.Empty;
						int level = 0;
						
						if(data.ContainsKey("beforeUserData"))
						{
							Dictionary<string, object> beforeUserData = data.GetObject("beforeUserData") as Dictionary<string, object>;
							nickname = beforeUserData.GetString("nickname");
							level = beforeUserData.GetInt("level");

							string desc = string.Format(LocalizationTable.instance.GetString(LocalizationType.GameCenterNoticePopup_OtherViligeDesc), nickname, level);
							// The extra connect-option line is added only while this account is
							// not yet linked.
							if(!_integrationOK)
							{
								desc += "\n" + LocalizationTable.instance.GetString(LocalizationType.GameCenterNoticePopup_ConnectOptionDesc);
							}
							
							SystemTwoButtonPopup.InitArguments initArguments;
							initArguments = new SystemTwoButtonPopup.InitArguments();
							initArguments.titleText = LocalizationTable.instance.GetString(LocalizationType.GameCenter_title);
							initArguments.descText = desc;
							initArguments.resourceType = BasePopup.ResourceType.NONE;
							
							initArguments.firstButtonText = LocalizationTable.instance.GetString(LocalizationType.GameCenter_Load);
							initArguments.firstButtonClickHandler = ReloadWithNewGID;
							initArguments.firstButtonArg = newGID;
							
							initArguments.secondButtonText = LocalizationTable.instance.GetString(LocalizationType.GameCenter_Cancel);
							initArguments.secondButtonClickHandler = delegate(object arg) { 
								PopupManager.instance.Dequeue();
							};
							
							PopupManager.instance.Enqueue<SystemTwoButtonPopup>(initArguments, BasePopup.PopupType.SYSTEM);
						}
						else
						{
							SystemTwoButtonPopup.InitArguments initArguments;
							initArguments = new SystemTwoButtonPopup.InitArguments();
							initArguments.titleText = LocalizationTable.instance.GetString(LocalizationType.GameCenter_title);
							initArguments.descText = LocalizationTable.instance.GetString(LocalizationType.GameCenterNoticePopup_NewAccountDesc);
							initArguments.resourceType = BasePopup.ResourceType.NONE;
							
							initArguments.firstButtonText = LocalizationTable.instance.GetString(LocalizationType.GameCenter_Load);
							initArguments.firstButtonClickHandler = ReloadWithNewGID;
							initArguments.firstButtonArg = newGID;
							
							initArguments.secondButtonText = LocalizationTable.instance.GetString(LocalizationType.GameCenter_Cancel);
							initArguments.secondButtonClickHandler = delegate(object arg) { 
								PopupManager.instance.Dequeue();
							};
							
							PopupManager.instance.Enqueue<SystemTwoButtonPopup>(initArguments, BasePopup.PopupType.SYSTEM);
						}
						
						return;
					}
				}
				
				// _integrationOK ends true only if the reply names a non-empty provider and a
				// playerId and SetIntegrated accepts them.
				_integrationOK = false;
				
				if(data.ContainsKey("provider"))
				{
					string incomingProvider = data.GetString("provider");
					if(!string.IsNullOrEmpty(incomingProvider) && data.ContainsKey("playerId"))
					{
						string playerId = data.GetString("playerId");
						GameServiceManager.GameServiceType type = GameServiceManager.GetGameServiceType(incomingProvider);
						
						_integrationOK |= GameServiceManager.instance.SetIntegrated(type, playerId, true);
					}
				}
			}
		}

		/// <summary>
		/// Waits for login, then asks the server to unlink the given service from the current gid
		/// using the stored integrated player ID; the reply goes to the caller's callback.
		/// </summary>
		public IEnumerator RequestDetach(GameServiceManager.GameServiceType type, JWWW.DelegateCallbackDictionary callback)
		{
			while(!_loginStepCompleted)
			{
				yield return null;
			}
			
			Dictionary<string, object> integrateDic = new Dictionary<string, object>();
			integrateDic.Add("gid", _guestId);
			integrateDic.Add("provider", GameServiceManager.GetGameServiceNameString(type));
			integrateDic.Add("playerId", GameServiceManager.instance.GetCurrentIntegratedServiceID(type));
			
			NetworkManager.instance.RequestDetach(callback, integrateDic);
		}
		
		/// <summary>
		/// On success clears the link flag, resets the integrated list and tells the friends window
		/// the social platform changed; any other result changes nothing.
		/// </summary>
		public void ResponseDetach(ServerErrorType errorType, Dictionary<string, object> data)
		{
			if(errorType == ServerErrorType.Succeed)
			{
				_integrationOK = false;
				
				GameServiceManager.instance.InitializeIntegratedList();
				
				WindowManager.instance.GetWindow<FriendsWindow>().SocialPlatformChanged();
			}
		}
		
		/*
		 * 메인화면에서 자동으로 무작위 기본 GID 발급을 받거나 수동으로 발급을 받을 때 사용
		 */
		public IEnumerator RequestGidFromGameServiceID(GameServiceManager.GameServiceType type)
		{
			// Finds the account key for a chosen service. None means guest: the wait is released
			// and the login window can close. Otherwise it waits for the background connection
			// attempt, reconnects once if not authenticated, polls for a player ID within
			// MAX_WAIT_SECOND_FOR_SERVICE_LOGIN seconds, fetches verification data and asks the
			// server for the GID. On the request path the wait is released later by
			// ResponseGidFromGameServiceID.
			_selectedServiceType = type;
			
			if(type == GameServiceManager.GameServiceType.None)
			{
				NguiController.instance.skipHideProgressDialog = false;
				NguiController.instance.HideProgressDialog(false);
				_waitingForGidFromServer = false;
				yield break;
			}
			else
			{
				// This wait has no time limit; it ends only when the connection callback marks the
				// attempt done.
				while(!_gameServiceConnected[(int)type])
				{
					yield return null;
				}

				// A connection that finished unauthenticated gets one more try through
				// ConnectToGameService, which itself waits within the same time budget.
				if (!GameServiceManager.instance.GetAuthenticated (type))
				{
					yield return StartCoroutine(ConnectToGameService(type));
					
					if (!GameServiceManager.instance.GetAuthenticated (type))
					{
						NguiController.instance.skipHideProgressDialog = false;
						NguiController.instance.HideProgressDialog(false);
						_waitingForGidFromServer = false;
						StartCoroutine(ShowGameServiceLoginFailPopup(type, "0x004"));
						yield break;
					}
				}
			}
				
			float waitingTimer = MAX_WAIT_SECOND_FOR_SERVICE_LOGIN;
			string playerId = string.Empty;
			while(string.IsNullOrEmpty(playerId))
			{
				// The budget is charged before each lookup, including the first, so it counts
				// frames spent polling.
				waitingTimer -= Time.deltaTime;
				if(waitingTimer <= 0)
				{
					NguiController.instance.skipHideProgressDialog = false;
					NguiController.instance.HideProgressDialog(false);
					_waitingForGidFromServer = false;
					StartCoroutine(ShowGameServiceLoginFailPopup(type, "0x005"));
					yield break;
				}
				
				playerId = GameServiceManager.instance.GetPlayerId(type);
			
				yield return 0;
			}
			yield return StartCoroutine(GameServiceManager.instance.RequestVerificationInformation(type));
			Dictionary<string, object> verificationInfo = GameServiceManager.instance.GetVerificationInformation(type);
			// Like the 0x004 and 0x005 paths, this one clears _waitingForGidFromServer.
			if(verificationInfo == null)
			{
				NguiController.instance.skipHideProgressDialog = false;
				NguiController.instance.HideProgressDialog(false);
				_waitingForGidFromServer = false;
				StartCoroutine(ShowGameServiceLoginFailPopup(type, "0x011"));
				yield break;
			}
			
			string playerName = GameServiceManager.instance.GetPlayerName(type);

			// market comes from Awake, and params carries the verification data fetched just
			// above.
			Dictionary<string, object> requestBody = new Dictionary<string, object>();
			requestBody.Add("market", market);
			requestBody.Add("displayName", playerName);
			requestBody.Add("playerId", playerId);
			requestBody.Add("provider", GameServiceManager.GetGameServiceNameString(type));
			requestBody.Add("params", verificationInfo);
			
			NetworkManager.instance.RequestFindGID(ResponseGidFromGameServiceID, requestBody);
		}
		
		/// <summary>
		/// Cleared only when the terms window is answered with agree; ShowTermOfService waits on
		/// it.
		/// </summary>
		private bool _waitingForTermOfServiceAgreement = true;
		private bool _waitingForNoticeCallback = true;
		/// <summary>
		/// GID lookup reply. On success the returned gid becomes the guest ID and is saved at once,
		/// because GetLoginData reloads the guest ID from PlayerPrefs. An access-token error
		/// disconnects Facebook and reloads with an empty GID, returning before the wait is
		/// released. Other errors keep the old guest ID but still release the wait, so
		/// WaitForGameServiceLogin rechecks authentication.
		/// </summary>
		private void ResponseGidFromGameServiceID(ServerErrorType errorType, Dictionary<string, object> data)
		{
			if(errorType == ServerErrorType.Succeed)
			{
				if(data != null)
				{
					string gid = data.GetString("gid");
					_guestId = gid;
					SaveGuestID();
				}
			}
			else
			{
				if(errorType == ServerErrorType.AccessTokenError)
				{
					NguiController.instance.skipHideProgressDialog = false;
					NguiController.instance.HideProgressDialog(false);
					
					GameServiceManager.instance.Disconnect(GameServiceManager.GameServiceType.Facebook, delegate(bool success, GameServiceManager.GameServiceType type) {
						ReloadWithNewGID(string.Empty);
					});
					return;
				}
				
				if(data != null)
				{
					string message = data.GetString("error");
				}
			}
			_waitingForGidFromServer = false;
			
			NguiController.instance.skipHideProgressDialog = false;
			NguiController.instance.HideProgressDialog(false);
		}

		/// <summary>
		/// On store and editor markets, logout disconnects the currently linked service, clears
		/// live tiles and reloads with an empty GID, so the next start shows the login window
		/// unless the ini supplies a guest ID. The canvas market does nothing, but every market
		/// clears the mission cache first.
		/// </summary>
		public void DidLogout(bool result, string error)
		{
			MissionWindow.ClearLastMissionCachingData();
			switch(JWWW.instance.myIni.marketType)
			{
			case JWWW.MyIni.MarketType.EDITOR:
			case JWWW.MyIni.MarketType.APPSTORE_GLOBAL:
			case JWWW.MyIni.MarketType.GOOGLE_GLOBAL:
			case JWWW.MyIni.MarketType.WINDOWS_STORE:
				GameServiceManager.instance.Disconnect(GameServiceManager.instance.currentIntegratedServiceType, delegate(bool success, GameServiceManager.GameServiceType type) {
					UnityPluginManager.instance.ClearAllLiveTile();
					ReloadWithNewGID(string.Empty);
				});
				break;
			
			// not need. no need to logout in this case.
			case JWWW.MyIni.MarketType.FACEBOOK_CANVAS:
				break;
			}
		}
		#endregion
			
		/// <summary>
		/// Two-speed memory response; static BgData caches are always cleared. After more than 30
		/// seconds since the last clear, resource caches are cleared and a garbage collection runs.
		/// Within 30 seconds the first warning also unloads unused assets, and later ones return
		/// early. Example: warnings at 0, 10, 20 and 45 seconds do a full clear, a flush, only the
		/// BgData clear, then a full clear again.
		/// </summary>
		[SkipRename]
		public void ReceivedMemoryWarning( string message )
		{
			Player.Bg.BgData.ClearStaticCaches();
			if (DateTime.Now.Subtract(_lastMemoryClearTime).TotalSeconds > 30) 
			{
				ResourceManager.instance.ClearResourceCaches();
				GC.Collect();
			} else
			{
				if (isMemoryFlushed)
					return;
				isMemoryFlushed = true;
				ResourceManager.instance.ClearResourceCaches ();
				// The enumerator is stepped to its end within this call instead of being started
				// as a coroutine, so whatever it yields is not waited on.
				IEnumerator e = ResourceManager.instance.UnloadUnusedAssets();
				while( e.MoveNext() )
					;
			}
			// Skipped by the early return, so the 30-second window counts from the last warning
			// that did real work.
			_lastMemoryClearTime = DateTime.Now;
		}

		#region Step
		private void InitStepGetServerMessage()
		{
			JWWW.instance.serverMessage.GetServerMessage(DidInitStepGetServerMessage);
		}
		
		/// <summary>
		/// Routes the server-message result: a live service moves on to the alarm and standby
		/// checks, updates show the update popup, errors show a reload popup and maintenance shows
		/// a quit popup. Only paths that reach DidInitStepGetSystemMessage release
		/// GetServerMessage; a result matching no case leaves it waiting.
		/// </summary>
		private void DidInitStepGetServerMessage(string errorMsg = null)
		{
			switch(JWWW.instance.serverMessage.systemMessageResult)
			{
			case JWWW.ServerMessage.ServerMessageResultType.ONLIVE:
				CheckAlarmMessage(null);
				break;
			case JWWW.ServerMessage.ServerMessageResultType.NEED_FORCE_UPDATE:
			case JWWW.ServerMessage.ServerMessageResultType.NEED_RECOMMEND_UPDATE:
				ShowNeedUpdatePopup();
				break;
			case JWWW.ServerMessage.ServerMessageResultType.RESULT_ERROR:
			case JWWW.ServerMessage.ServerMessageResultType.HTTP_ERROR:
				ShowResultErrorPopup(errorMsg);
				break;
			case JWWW.ServerMessage.ServerMessageResultType.SERVER_REG_CHECK:
			case JWWW.ServerMessage.ServerMessageResultType.SERVER_EMG_CHECK:
			case JWWW.ServerMessage.ServerMessageResultType.SERVER_TMP_CHECK:
				ShowCheckPopup();
				break;
			default:
				break;
			}
		}
		
		/// <summary>
		/// Set by DidInitStepGetSystemMessage; GetServerMessage polls it each frame.
		/// </summary>
		private bool _isSystemMessageStepDone = false;
		private IEnumerator GetServerMessage()
		{
			InitStepGetServerMessage();
			
			while(!_isSystemMessageStepDone)
			{
				yield return null;
			}
			CreateEveryplayManager();
		}

		/// <summary>
		/// Loads the ManagersAfterSysMsg prefab from Resources and instantiates its
		/// everyplayManager entry, renaming the copy to the prefab's name so it carries no
		/// "(Clone)" suffix.
		/// </summary>
		private void CreateEveryplayManager()
		{
			ManagersAfterSysMsg managersAfterSysMsg = (Resources.Load("Prefabs/ManagersAfterSysMsg") as GameObject).GetComponent<ManagersAfterSysMsg>();
			GameObject everyplayManager = GameObject.Instantiate(managersAfterSysMsg.everyplayManager) as GameObject;
			everyplayManager.name = managersAfterSysMsg.everyplayManager.name;
		}
		
		/// <summary>
		/// Decides whether to download. Free disk at or below the required size shows a popup that
		/// quits. On Wi-Fi, or for a download under 2 MiB (2 × 1048576 = 2097152 bytes), it starts
		/// at once; a larger download on another connection asks first, and declining quits.
		/// Example: 1,500,000 bytes on mobile data starts without asking.
		/// </summary>
		private void InitStepShowAskPopup(long requiredDiskSize, long sizeToReadDownload)
		{
			bool sizeChecking = true;
			
			long freeDiskSize = UnityPluginManager.GetFreeDiskSpace();
			
			System.Text.StringBuilder builder = new System.Text.StringBuilder();
			builder.Append("FreeDiskSpace  : ").Append(freeDiskSize).Append("\n");
			builder.Append("RequiredDiskSpace : ").Append(requiredDiskSize).Append("\n");
			builder.Append("SizeToDownload : ").Append(sizeToReadDownload).Append("\n");
			
			if(freeDiskSize <= requiredDiskSize)
			{
				sizeChecking = false;
			}

			if(sizeChecking)
			{
				// if wifi, skip popup
				if(RenriVoUtility.GetConnectionStatus() == (int)RenriVoUtility.ConnectionType.WIFI)
				{
					DidInitStepShowAskPopup(null);
				}
				else
				{
					// 1M is 1048576
					if(sizeToReadDownload >= 1048576 * 2)
					{
						PopupManager.instance.ShowMessageYesNo(LocalizationType.MainDownloadAskPopup_Title,LocalizationType.MainDownloadAskPopup_Desc, DidInitStepShowAskPopup, QuitRightNow, BasePopup.PopupType.SYSTEM);
					}
					else
					{
						DidInitStepShowAskPopup(null);
					}
				}
			}
			else
			{
				PopupManager.instance.ShowMessageOK(LocalizationType.NotAvailableFreeDiskSpace_Title, LocalizationType.NotAvailableFreeDiskSpace_Desc, QuitRightNow);
			}
		}
		
		/// <summary>
		/// Yes handler of the download question and the direct path when no question is needed; the
		/// download reports back to DidAssetBundlesDownload.
		/// </summary>
		private void DidInitStepShowAskPopup(object arg)
		{
			StartCoroutine(assetBundleDownloadManager.Download(DidAssetBundlesDownload));
		}
		
		/// <summary>
		/// Drives the loading bar while the bundle chain runs through callbacks, until
		/// _isAssetBundleDownloading turns false. During DOWNLOAD with files to fetch the bar shows
		/// progress × 100 and megabytes: 10485760 bytes in total at progress 0.25 show 25 and
		/// "(2.5MB / 10.0MB)".
		/// </summary>
		private IEnumerator DownloadAssetBundle()
		{
			InitStepAssetBundle ();
			
			float progress = 0.0f;
			int percent = 0;
			string fileCountTxt = string.Empty;
			string desc = string.Empty;
			
			// With downloads off, InitStepAssetBundle has already run the whole chain in the same
			// call and the flag is false, so this loop is skipped.
			while(_isAssetBundleDownloading)
			{
				switch(assetBundleDownloadManager.downloadStep)
				{
				case AssetBundleDownloadManager.DownloadStep.INITIALIZED:
				{
					yield return StartCoroutine(NguiController.instance.SetLoadingProgress(0, LocalizationTable.instance.GetString(LocalizationType.AssetBundleLoadingMessage_LoadingResource)));
				}
				break;
				case AssetBundleDownloadManager.DownloadStep.READY:
				{
					yield return null;
				}
				break;
				case AssetBundleDownloadManager.DownloadStep.LOCALLOADING:
				{
					yield return null;
				}
				break;
				case AssetBundleDownloadManager.DownloadStep.DOWNLOAD:
				{
					if(assetBundleDownloadManager.countToDownload <= 0)
					{
						yield return StartCoroutine(NguiController.instance.SetLoadingProgress(0, LocalizationTable.instance.GetString(LocalizationType.AssetBundleLoadingMessage_LoadingResource)));
					}
					else
					{
						progress = assetBundleDownloadManager.GetCurrentDownloadProgress();
						percent = (int)(progress * 100f);
						fileCountTxt = assetBundleDownloadManager.GetDownloadToString();
						float total = assetBundleDownloadManager.GetSizeOfDownloadingAssetBundle()/1048576f;
						desc = string.Format(LocalizationTable.instance.GetString(LocalizationType.AssetBundleLoadingMessage_DownloadingResource), fileCountTxt) + string.Format(" ({0:F1}MB / {1:F1}MB)", total * progress, total);
						yield return StartCoroutine(NguiController.instance.SetLoadingProgress(percent, desc));
					}
				}
					break;
				}
			}
		}
		/// <summary>
		/// Entry and retry point of the bundle chain; the error popups of later steps call it
		/// again. With downloads enabled it requests resource info, sending buildType "iOS" only
		/// for the App Store market and "Android" for every other one; with downloads disabled it
		/// calls DidAssetBundlesDownload with no manager, which skips bundle registration.
		/// </summary>
		private void InitStepAssetBundle()
		{
			assetBundleDownloadManager.Init();
			if(JWWW.instance.myIni.downloadAssets == true)
			{
				_isAssetBundleDownloading = true;
				Dictionary<string, object> dic = new Dictionary<string, object>();
				dic.Add("uid", JWWW.instance.uid);
				dic.Add("sid", JWWW.instance.sid);
				dic.Add("buildType", JWWW.instance.myIni.marketType == JWWW.MyIni.MarketType.APPSTORE_GLOBAL ? "iOS" : "Android");
				dic.Add("version", JWWW.instance.myIni.bundleVersion);
				dic.Add("market_region", UnityPluginManager.instance.GetMarketRegion());
				
				NetworkManager.instance.RequestResourceInfo(DidInitStepResourceInfo, dic);
			}
			else
			{
				DidAssetBundlesDownload(null);
			}
		}
		
		/// <summary>
		/// Takes the descriptor URL from the url field, trimmed; a missing field or any other
		/// exception here shows a popup whose button restarts the chain.
		/// </summary>
		private void DidInitStepResourceInfo(ServerErrorType errorType, Dictionary<string, object> dic)
		{
			if(errorType != ServerErrorType.Succeed)
			{
				return;
			}
			
			try
			{
				string rvdUrl = dic.GetString ("url").Trim ();
				StartCoroutine (DownloadRvd (rvdUrl));
			}
			catch(Exception e)
			{
				PopupManager.instance.ShowMessageOK(LocalizationTable.instance.GetString(LocalizationType.NetworkError_Title), "[0]"+LocalizationTable.instance.GetString (LocalizationType.AssetBundleErrorMessage_InfoError) + " " + e.Message, delegate(object arg ) {
					InitStepAssetBundle ();
				});
		
			}
		}
		
		private IEnumerator DownloadRvd(string rvdUrl)
		{
			if (!string.IsNullOrEmpty (JWWW.instance.myIni.assetRVDUrl)) {
				rvdUrl = JWWW.instance.myIni.assetRVDUrl;
			}
			string baseUrl = string.Empty;
			string wwwUrl = string.Empty;
			WWW rvdDownloader = null;
			try {
				if (rvdUrl.Contains ("http://") || rvdUrl.Contains ("https://")) {
					baseUrl = rvdUrl.Substring (0, rvdUrl.LastIndexOf ('/'));
					wwwUrl = rvdUrl;
				} else {
					baseUrl = "file://" + System.IO.Path.GetDirectoryName (rvdUrl);
					wwwUrl = "file://" + rvdUrl;
					
				}
				rvdDownloader = new WWW (wwwUrl);
			}
			catch(Exception e)
			{
				PopupManager.instance.ShowMessageOK(LocalizationTable.instance.GetString(LocalizationType.NetworkError_Title), "[1]" + LocalizationTable.instance.GetString (LocalizationType.AssetBundleErrorMessage_InfoError) + " " + e.Message, delegate(object arg ) {
					InitStepAssetBundle ();
				});
				rvdDownloader = null;
			}
			
			if (rvdDownloader == null) {
				yield break;
			}
			
			// Yielding a WWW object suspends this coroutine until the request completes, with or
			// without an error.
			yield return rvdDownloader;
			
			if (!string.IsNullOrEmpty (rvdDownloader.error)) {
				rvdDownloader.Dispose ();
				rvdDownloader = null;
				StartCoroutine (DownloadRvd (rvdUrl));
				yield break;
			}
			try {
				
				ResourceVersionDescriptor rvd = new ResourceVersionDescriptor (rvdDownloader.text);
				rvdDownloader.Dispose ();
				rvdDownloader = null;
				StartCoroutine(assetBundleDownloadManager.PrepareDownload(rvd, baseUrl, DidPrepareDownload));
			}
			catch(Exception e)
			{
				PopupManager.instance.ShowMessageOK(LocalizationTable.instance.GetString(LocalizationType.ResourceError_Title), "[2]" + LocalizationTable.instance.GetString (LocalizationType.AssetBundleErrorMessage_InfoError) + " " + e.Message, delegate(object arg ) {
					InitStepAssetBundle ();
				});
			}
		}
		
		/// <summary>
		/// After preparation, local bundles are checked before anything is downloaded.
		/// </summary>
		private void DidPrepareDownload(AssetBundleDownloadManager downloadManager)
		{
			StartCoroutine (downloadManager.LocalLoading (DidAssetBundleLocalLoading));
		}
		
		/// <summary>
		/// Only a non-zero download count goes through the disk space and connection question;
		/// otherwise Download runs without asking.
		/// </summary>
		private void DidAssetBundleLocalLoading (AssetBundleDownloadManager downloadManager)
		{
			if (downloadManager.countToDownload > 0) {
				InitStepShowAskPopup (downloadManager.requiredDiskSpace, downloadManager.realDownloadSize);
			} else {
				StartCoroutine (downloadManager.Download (DidAssetBundlesDownload));
			}
		}
		/// <summary>
		/// Registers each non-null loaded bundle with ResourceManager, both as a bundle and for its
		/// assets, then loads atlases, fonts and early tables. Any exception shows a popup whose
		/// button restarts the chain from InitStepAssetBundle.
		/// </summary>
		private void DidAssetBundlesDownload(AssetBundleDownloadManager downloadManager)
		{
			try
			{
				if(downloadManager != null)
				{
					foreach(KeyValuePair<string,AssetBundle> kv in downloadManager.loadedAssetBundles)
					{
						string abName = kv.Key;
						AssetBundle ab = kv.Value;
						if (ab != null) {
							ResourceManager.instance.AddAssetBundle (abName, ab);

							ResourceManager.instance.RegisterAssets(abName, ab);
						}
					}
				}
				
				StartCoroutine(CR_LoadResourcesAfterDownload());
			}
			catch(Exception)
			{
				PopupManager.instance.ShowMessageOK(LocalizationType.ResourceError_Title, LocalizationType.AssetBundleErrorMessage_DownloadError,
					delegate(object obj) {
						InitStepAssetBundle();
					});
			}
		}
		
		/// <summary>
		/// Has no yield before its end, so StartCoroutine runs it completely in the calling frame.
		/// Clearing _isAssetBundleDownloading last releases DownloadAssetBundle only after the
		/// tables are added and the progress dialog is hidden.
		/// </summary>
		private IEnumerator CR_LoadResourcesAfterDownload()
		{
			ResourceManager.instance.SetAtlas();
			ResourceManager.instance.SetFonts();
			quarterMapSubController.LoadBgIslandMaterials();
			
			TableManager.instance.AddTable<ConfigDataTable>();	
			TableManager.instance.AddTable<GuildWarConfigDataTable>();	
			
			TableManager.instance.AddTable<LoadingTipTable>();	
			TableManager.instance.AddTable<LocalizationTable>();	// AssetBundle로 내려 갔기 때문에 이 위치로 옮김(로딩이 늦어지더라도 다운로드 완료 후 로딩할 수 있도록 함)
			
			NguiController.instance.CreateScreenshotUi();
			NguiController.instance.HideProgressDialog(false);
			_isAssetBundleDownloading = false;
			yield break;
		}
		
		/// <summary>
		/// Fetches and initialises each required controller, one per frame, then JCurve.
		/// quarterMapSubController must be initialised before CR_LoadResourcesAfterDownload loads
		/// island materials through it, which Start ensures by running this step first.
		/// </summary>
		private IEnumerator InitComponent()
		{
			yield return null;
			quarterMapSubController = GetComponent<QuarterMapSubController>();
			quarterMapSubController.Init();
			
			// Controller
			yield return null;
			trainingController = GetComponent<TrainingController>();
			trainingController.Init();
			
			yield return null;
			attackController = GetComponent<AttackController>();
			attackController.Init();
			
			yield return null;
			buildController = GetComponent<BuildController>();
			buildController.Init();
			
			yield return null;
			townEditController = GetComponent<EditController>();
			townEditController.Init();

			yield return null;
			guildEditController = GetComponent<GuildEditController>();
			guildEditController.Init();
			
			yield return null;
			defenseMissionController = GetComponent<DefenseMissionController>();
			defenseMissionController.Init();
			
			yield return null;
			tutorialController = GetComponent<TutorialController>();
			tutorialController.Init();
			
			yield return null;
			visitController = GetComponent<VisitController>();
			visitController.Init();

			yield return null;
			replayController = GetComponent<ReplayController>();
			replayController.Init();
			
			yield return null;
			guildController = GetComponent<GuildController>();
			guildController.Init();
			
			yield return null;
			guideSubController = GetComponent<GuideSubController>();
			guideSubController.Init();
			
			yield return null;
			hintSubController = GetComponent<HintSubController>();
			hintSubController.Init();
			
			yield return null;
			guildAttackController = GetComponent<GuildAttackController>();
			guildAttackController.Init();
			
			yield return null;
			guildWarController = GetComponent<GuildWarController>();
			guildWarController.Init();

			yield return null;
			replayGuildAttackController = GetComponent<ReplayGuildAttackController>();
			replayGuildAttackController.Init();
			
			yield return null;
			hadesMissionController = GetComponent<HadesMissionController>();
			hadesMissionController.Init();

			// curve
			yield return null;
			// JCurve is initialised last, one frame after the final controller.
			JCurve.Init();
		}
		#endregion
		
		#region Login
		/// <summary>
		/// Builds the login request body, reloading the guest ID from PlayerPrefs or the ini first.
		/// The integrate block with provider, playerId, displayName and verification params is
		/// added only when there is no guest ID and a service was chosen, so a player with a known
		/// guest ID logs in by gid alone.
		/// </summary>
		public Dictionary<string, object> GetLoginData()
		{
			// login data
			Dictionary<string, object> dic = new Dictionary<string, object>();
			
			// 기본 로그인 정보
			dic.Add("market", market);
			dic.Add("uid", myPlayerDataManager.userId);
			dic.Add("service", provider);
			
			// gid
			LoadGuestID();
			dic.Add("gid", _guestId);
			dic.Add("device_token", UnityPluginManager.instance.pushToken);
			
			Dictionary<string, object> gsVerificationInfo = GameServiceManager.instance.GetVerificationInformation(_selectedServiceType);
			
			if(string.IsNullOrEmpty(_guestId) && _selectedServiceType != GameServiceManager.GameServiceType.None)
			{
				dic.Add("provider", GameServiceManager.GetGameServiceNameString(_selectedServiceType));
				dic.Add("integrate", 1);
				dic.Add("playerId", GameServiceManager.instance.GetPlayerId(_selectedServiceType));
				dic.Add("displayName", GameServiceManager.instance.GetPlayerName(_selectedServiceType));
				dic.Add("params", gsVerificationInfo);
			}
			
			// 버전
			dic.Add("version", JWWW.instance.myIni.bundleVersion);
			
			// 시간정보
			string currentTimeZone = UnityPluginManager.instance.GetTimeZoneInfo();
			
			// device info
			Dictionary<string, object> deviceInfo = new Dictionary<string, object>();

			// Only whole hours are sent: an offset of +05:30 gives 5 and one of -03:30 gives -3.
			TimeSpan utc = System.TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now);
			deviceInfo.Add("utc_offset", utc.Hours);
			deviceInfo.Add("timezone_name", currentTimeZone);
			
			string osType = "unknown";
			
			osType = "android";
			
			deviceInfo.Add ("os_type", osType);
			deviceInfo.Add ("os_version", SystemInfo.operatingSystem);
			deviceInfo.Add ("device_model", SystemInfo.deviceModel);
			deviceInfo.Add("carrier" , "unknown테스트");
			deviceInfo.Add ("language", LocalizationTable.instance.languageCode.ToString());
			deviceInfo.Add ("deviceID", SystemInfo.deviceUniqueIdentifier);
			deviceInfo.Add ("advertiseID", UnityPluginManager.instance.AdvertisingID);
			deviceInfo.Add ("market_region", UnityPluginManager.instance.GetMarketRegion());
			
			// The signature hash field h is added only when running on Android.
			if(Application.platform == RuntimePlatform.Android) {
				string hash = ProtectApp.GetApkSignatureHashString();
				dic.Add("h", hash);
			}
			
			dic.Add ("device_info", deviceInfo);
			
			return dic;
		}
		
		/// <summary>
		/// With a chosen service, verification data is refreshed first; if it is missing, the
		/// failure popup waits for its button, whose handler reloads with an empty GID. The login
		/// request goes to the editor or the global endpoint by market, and the coroutine then
		/// waits until DidInitStepLogIn sets _loginStepCompleted.
		/// </summary>
		private IEnumerator InitStepLogIn()
		{
			if(_selectedServiceType != GameServiceManager.GameServiceType.None)
			{
				yield return StartCoroutine(GameServiceManager.instance.RequestVerificationInformation(_selectedServiceType));
				Dictionary<string, object> gsVerificationInfo = GameServiceManager.instance.GetVerificationInformation(_selectedServiceType);
				if(gsVerificationInfo == null)
				{
					yield return StartCoroutine(ShowGameServiceLoginFailPopup(_selectedServiceType, "0x012", delegate(object arg) {
						ReloadWithNewGID(string.Empty);
					}));
					yield break;
				}
			}
			
			Dictionary<string, object> dataDic = GetLoginData();
			
			switch(JWWW.instance.myIni.marketType)
			{
			case JWWW.MyIni.MarketType.EDITOR:
				NetworkManager.instance.RequestLoginEditor(DidInitStepLogIn, dataDic);
				break;
			case JWWW.MyIni.MarketType.APPSTORE_GLOBAL:
			case JWWW.MyIni.MarketType.GOOGLE_GLOBAL:
			case JWWW.MyIni.MarketType.FACEBOOK_CANVAS:
			case JWWW.MyIni.MarketType.WINDOWS_STORE:
			
				NetworkManager.instance.RequestLoginGlobal(DidInitStepLogIn, dataDic);
				break;
			}
			
			do
			{
				yield return null;
			}while(!_loginStepCompleted);
		}
		
		/// <summary>
		/// Login reply. Any non-zero error returns without completing login, so loading stays at
		/// this step; hash errors quit and an access-token error disconnects Facebook and reloads.
		/// On success it stores the gid, login flags, link state and reward flag. Only when uid is
		/// present does it store user ID, daily reward time, VIP flag, block state, guild war
		/// status and guide options, then mark login complete.
		/// </summary>
		public void DidInitStepLogIn(ServerErrorType errorType, Dictionary<string, object> dic)
		{

			if(errorType != 0)
			{
				if(errorType == ServerErrorType.AuthInvalidHash || errorType == ServerErrorType.AuthNotFIndHash)
				{
					// no message
					Application.Quit();
				}
				if(errorType == ServerErrorType.AccessTokenError)
				{
					GameServiceManager.instance.Disconnect(GameServiceManager.GameServiceType.Facebook, delegate(bool success, GameServiceManager.GameServiceType type) {
						Reload();
					});
				}
				
				return;
			}
			
			if(dic != null)
			{
				if(dic.ContainsKey("gid"))
				{
					string gameId = dic.GetString("gid");
					_guestId = gameId;
					SaveGuestID();
				}
				
				if(dic.ContainsKey("isFirst"))
				{
					bool isNewUser = false;
					if(dic.ContainsKey("isNewUser"))
					{
						isNewUser = dic.GetBool("isNewUser");
					}
					
					_isFirstLoginToday = dic.GetBool("isFirst");
					
					// A new user always counts as a first login today, even when isFirst says
					// otherwise.
					if(isNewUser && !_isFirstLoginToday)
					{
						_isFirstLoginToday = true;
					}
				
					NetworkManager.instance.isCheckLatency = true;
				}
				
				if(dic.ContainsKey("lastLogin"))
				{
					_lastLoginTime = dic.GetLong("lastLogin");
				}
				else
				{
					// Without lastLogin the current server time is used, so push tracking still
					// gets a value.
					_lastLoginTime = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();
				}
				
				_integrationOK = false;
				if(dic.ContainsKey("provider"))
				{
					string incomingProvider = dic.GetString("provider");
					if(!string.IsNullOrEmpty(incomingProvider) && dic.ContainsKey("playerId"))
					{
						string playerId = dic.GetString("playerId");
						GameServiceManager.GameServiceType type = GameServiceManager.GetGameServiceType(incomingProvider);
						
						_integrationOK |= GameServiceManager.instance.SetIntegrated(type, playerId, true);
					}
				}

				if(dic.ContainsKey("inactive_user_reward"))
				{
					bool value = dic.GetBool("inactive_user_reward");
					inactiveUserReward = value;
				}
				
				if(dic.ContainsKey("uid"))
				{
					JWWW.instance.uid = dic.GetLong("uid");
					myPlayerDataManager.userId = JWWW.instance.uid;
					FiveRocksManager.instance.SetUserId(myPlayerDataManager.userId.ToString());
					
					if(JWWW.instance.myIni.useStatistic)
					{
						AppsFlyer.setCustomerUserID(myPlayerDataManager.userId.ToString());
					}
					
					if(dic.ContainsKey("dailyRewardReceiveTime"))
					{
						myPlayerDataManager.dailyRewardReceiveTime = dic.GetLong("dailyRewardReceiveTime");
					}
					if(dic.ContainsKey("vip_on"))
					{
						myPlayerDataManager.vipOn = dic.GetBool("vip_on");
					}
					else
					{
						myPlayerDataManager.vipOn = false;
					}
					
					if(dic.ContainsKey("blockType"))
					{
						int blockType = dic.GetInt("blockType");
						
						// A being-attacked block sends the player to the Wait scene only while
						// availableTime is still in the future; an expired block continues the
						// normal login.
						if(blockType == (int)BlockType.BLOCK_TYPE_BEING_ATTACKED)
						{
							if(dic.ContainsKey("availableTime"))
							{
								myPlayerDataManager.availableTime = dic.GetLong("availableTime");
								
								if(myPlayerDataManager.availableTime > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
								{
									myPlayerDataManager.blockType = BlockType.BLOCK_TYPE_BEING_ATTACKED;
									Application.LoadLevel("Wait");
									return;
								}
							}
						}
						else if(blockType == (int)BlockType.BLOCK_TYPE_BLOCKED)
						{
							// A hard block always stops login: with availableTime the popup shows
							// the unblock time converted to local time and its only button quits;
							// without it no popup is queued, but login still does not complete.
							NguiController.instance.HideProgressDialog(true);

							if(dic.ContainsKey("availableTime"))
							{
								DateTime time = JWWW.ServerTimestamp.GetLocalTime(dic.GetLong("availableTime"));
								
								SystemOneButtonPopup.InitArguments initArguments;
								initArguments = new SystemOneButtonPopup.InitArguments();
								initArguments.resourceType = BasePopup.ResourceType.NONE;
								initArguments.titleText = LocalizationTable.instance.GetString(LocalizationType.ServerSystemMessage_AlarmTitle);
								initArguments.descText = string.Format(LocalizationTable.instance.GetString(LocalizationType.SystemPopup_BlockedUser), time.ToString());
								initArguments.resourceType = BasePopup.ResourceType.NONE;
								initArguments.buttonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Quit);
								initArguments.buttonClickHandler = delegate(object arg) {
									instance.QuitRightNow(null);
								};
								
								PopupManager.instance.Enqueue<SystemOneButtonPopup>(initArguments, BasePopup.PopupType.SYSTEM);
							}
							
							return;
						}
					}
					
					if(dic.ContainsKey("guildWarStatus"))
					{
						Dictionary<string, object> obj = dic.GetObject("guildWarStatus") as Dictionary<string, object>;
						if(obj != null)
						{
							if(obj.ContainsKey("war"))
							{
								guildDataManager.guildWarStatus = (Player.Guild.GuildWarStatus)Enum.ToObject(typeof(Player.Guild.GuildWarStatus), obj.GetInt("war"));
							}
							if(obj.ContainsKey("guild"))
							{
								guildDataManager.guildWarGuildStatus = (Player.Guild.GuildWarGuildStatus)Enum.ToObject(typeof(Player.Guild.GuildWarStatus), obj.GetInt("guild"));
							}
							if(obj.ContainsKey("next"))
							{
								guildDataManager.guildWarNextTimestamp = obj.GetLong("next");
							}
							if(obj.ContainsKey("is_reward"))
							{
								guildDataManager.isGuildWarRewardGet = obj.GetBool("is_reward");
							}
						}
					}
					
					if(dic.ContainsKey("exeOption"))
					{
						// exeOption is lowercased and matched against 0 to 3; any other value,
						// including empty, gives a continuous guide with the HUD hidden, and only
						// a non-empty code is passed to FiveRocksManager.
						string exeCode = dic.GetString("exeOption").ToLower();
						switch(exeCode)
						{
							case "0":	// 계속 보기, HUD 감춤
								myPlayerDataManager.guideType = Player.Guide.GuideType.CONTINUOUS;
								myPlayerDataManager.hudToggle = false;
								break;
							case "1":	// 계속 보기, HUD 표시
								myPlayerDataManager.guideType = Player.Guide.GuideType.CONTINUOUS;
								myPlayerDataManager.hudToggle = true;
								break;
							case "2":	// 단 한 번, HUD 감춤
								myPlayerDataManager.guideType = Player.Guide.GuideType.ONCE;
								myPlayerDataManager.hudToggle = false;
								break;
							case "3":	// 단 한 번, HUD 표시
								myPlayerDataManager.guideType = Player.Guide.GuideType.ONCE;
								myPlayerDataManager.hudToggle = true;
								break;
							default:
								myPlayerDataManager.guideType = Player.Guide.GuideType.CONTINUOUS;
								myPlayerDataManager.hudToggle = false;
								break;
						}
						
						if(string.IsNullOrEmpty(exeCode) == false){
							FiveRocksManager.instance.SetGuideAndHudType(exeCode);
						}
					}
					// Reached only on the uid path, after no block check returned early.
					_loginStepCompleted = true;
				}
			}
			NguiController.instance.HideProgressDialog(false);
		}

		/// <summary>
		/// Adds the gameplay tables one per step, moving the bar from 10 to 32: BasicTable at 10,
		/// TutorialTable at 29, PushTable at 30, quality and attack tables together at 31, product
		/// fetch at 32. It ends only when the IAP product-list callback fires; if that never
		/// happens, loading stays here.
		/// </summary>
		private IEnumerator InitStepTables()
		{
			yield return null;
			int step = 10;
			yield return StartCoroutine(NguiController.instance.SetLoadingProgress(step++, LocalizationTable.instance.GetString(LocalizationType.MainLoadingMessage_ConfirmData)));
			TableManager.instance.AddTable<BasicTable>();
			yield return null;
			yield return StartCoroutine(NguiController.instance.SetLoadingProgress(step++, LocalizationTable.instance.GetString(LocalizationType.MainLoadingMessage_ConfirmData)));
			TableManager.instance.AddTable<VipTable>();
			yield return null;
			yield return StartCoroutine(NguiController.instance.SetLoadingProgress(step++, LocalizationTable.instance.GetString(LocalizationType.MainLoadingMessage_ConfirmData)));
			TableManager.instance.AddTable<HeroTable>();
			yield return null;
			yield return StartCoroutine(NguiController.instance.SetLoadingProgress(step++, LocalizationTable.instance.GetString(LocalizationType.MainLoadingMessage_ConfirmData)));
			TableManager.instance.AddTable<BgTable>();
			yield return null;
			yield return StartCoroutine(NguiController.instance.SetLoadingProgress(step++, LocalizationTable.instance.GetString(LocalizationType.MainLoadingMessage_ConfirmData)));
			TableManager.instance.AddTable<TroopTable>();
			yield return null;
			yield return StartCoroutine(NguiController.instance.SetLoadingProgress(step++, LocalizationTable.instance.GetString(LocalizationType.MainLoadingMessage_ConfirmData)));
			TableManager.instance.AddTable<SkillTable>();
			yield return null;
			yield return StartCoroutine(NguiController.instance.SetLoadingProgress(step++, LocalizationTable.instance.GetString(LocalizationType.MainLoadingMessage_ConfirmData)));
			TableManager.instance.AddTable<MissionTable>();
			yield return null;
			yield return StartCoroutine(NguiController.instance.SetLoadingProgress(step++, LocalizationTable.instance.GetString(LocalizationType.MainLoadingMessage_ConfirmData)));
			TableManager.instance.AddTable<SocialTable>();
			yield return null;
			yield return StartCoroutine(NguiController.instance.SetLoadingProgress(step++, LocalizationTable.instance.GetString(LocalizationType.MainLoadingMessage_ConfirmData)));
			TableManager.instance.AddTable<ShopTable>();
			yield return null;
			yield return StartCoroutine(NguiController.instance.SetLoadingProgress(step++, LocalizationTable.instance.GetString(LocalizationType.MainLoadingMessage_ConfirmData)));
			TableManager.instance.AddTable<AchievementTable>();
			yield return null;
			yield return StartCoroutine(NguiController.instance.SetLoadingProgress(step++, LocalizationTable.instance.GetString(LocalizationType.MainLoadingMessage_ConfirmData)));
			TableManager.instance.AddTable<HintTable>();
			yield return null;
			yield return StartCoroutine(NguiController.instance.SetLoadingProgress(step++, LocalizationTable.instance.GetString(LocalizationType.MainLoadingMessage_ConfirmData)));
			TableManager.instance.AddTable<BanWordsTable>();
			yield return null;
			yield return StartCoroutine(NguiController.instance.SetLoadingProgress(step++, LocalizationTable.instance.GetString(LocalizationType.MainLoadingMessage_ConfirmData)));
			TableManager.instance.AddTable<GuildTable>();
			yield return null;
			yield return StartCoroutine(NguiController.instance.SetLoadingProgress(step++, LocalizationTable.instance.GetString(LocalizationType.MainLoadingMessage_ConfirmData)));
			TableManager.instance.AddTable<BoostingTable>();
			yield return null;
			yield return StartCoroutine(NguiController.instance.SetLoadingProgress(step++, LocalizationTable.instance.GetString(LocalizationType.MainLoadingMessage_ConfirmData)));
			TableManager.instance.AddTable<DailyMissionTable>();
			yield return null;
			yield return StartCoroutine(NguiController.instance.SetLoadingProgress(step++, LocalizationTable.instance.GetString(LocalizationType.MainLoadingMessage_ConfirmData)));
			TableManager.instance.AddTable<GlobalLanguageTable>();
			yield return null;
			yield return StartCoroutine(NguiController.instance.SetLoadingProgress(step++, LocalizationTable.instance.GetString(LocalizationType.MainLoadingMessage_ConfirmData)));
			TableManager.instance.AddTable<CountryCodeTable>();
			yield return null;
			yield return StartCoroutine(NguiController.instance.SetLoadingProgress(step++, LocalizationTable.instance.GetString(LocalizationType.MainLoadingMessage_ConfirmData)));
			TableManager.instance.AddTable<GuildWarRewardTable>();
			yield return null;
			yield return StartCoroutine(NguiController.instance.SetLoadingProgress(step++, LocalizationTable.instance.GetString(LocalizationType.MainLoadingMessage_ConfirmData)));
			TableManager.instance.AddTable<HeroQuestTable>();
			yield return null;
			yield return StartCoroutine(NguiController.instance.SetLoadingProgress(step++, LocalizationTable.instance.GetString(LocalizationType.MainLoadingMessage_ConfirmData)));
			TableManager.instance.AddTable<TutorialTable>();



			yield return null;
			yield return StartCoroutine(NguiController.instance.SetLoadingProgress(step++, LocalizationTable.instance.GetString(LocalizationType.MainLoadingMessage_ConfirmData)));
			TableManager.instance.AddTable<PushTable>();

			yield return null;
			yield return StartCoroutine(NguiController.instance.SetLoadingProgress(step++, LocalizationTable.instance.GetString(LocalizationType.MainLoadingMessage_ConfirmData)));
			TableManager.instance.AddTable<GameQualityTable>();
			TableManager.instance.AddTable<AttackTable>();
			
			yield return StartCoroutine(NguiController.instance.SetLoadingProgress(step++, LocalizationTable.instance.GetString(LocalizationType.MainLoadingMessage_ConfirmData)));
			IAPManager.instance.GetProductItem(() =>
			                          {
				_tableStepCompleted = true;	
			});

			do
			{
				yield return null;
			}while(!_tableStepCompleted);
		}
		
		//--------------------------------------------------------------------------------------------
		// 상태(State) : 유저 정보 불러오기
		//--------------------------------------------------------------------------------------------
		private IEnumerator InitStepGetUserInfo()
		{
			// Requests all player data and waits for ResponseReadAll; an error reply leaves
			// _userInfoStepCompleted false, so loading waits here.
			yield return null;
			NetworkManager.instance.RequestReadAll(ResponseReadAll);
			do
			{
				yield return null;
			}while(!_userInfoStepCompleted);
		}
		
		/// <summary>
		/// Keeps the full data for InitStepFinishStep and reads tutorial completion through the key
		/// OptimizationKeyTable maps IS_COMPLETE to. loginAfterTutorialEnd copies that value, so it
		/// is true only when the tutorial was already finished at this login.
		/// </summary>
		public void ResponseReadAll(ServerErrorType errorType, Dictionary<string, object> dicData)
		{
			if(errorType != ServerErrorType.Succeed)
			{
				return;
			}

			_playerDataDic = dicData;
			
			NguiController.instance.HideProgressDialog(false);
			myPlayerDataManager.isTutorialComplete = (dicData.GetObject("tutorialData") as Dictionary<string, object>).GetBool(OptimizationKeyTable.instance.GetReplaceKey("IS_COMPLETE"));
			myPlayerDataManager.loginAfterTutorialEnd = myPlayerDataManager.isTutorialComplete;
			_userInfoStepCompleted = true;
		}
		
		private IEnumerator InitStepLoadingUi()
		{
			// Starts UI and resource preloading, then moves the bar to 45.
			NguiController.instance.LoadResources();
			ResourceManager.instance.PreloadResources();
			yield return StartCoroutine(NguiController.instance.SetLoadingProgress(45, LocalizationTable.instance.GetString(LocalizationType.MainLoadingMessage_GetUserData)));
		}
		
		/// <summary>
		/// Three endings: an unfinished tutorial shows popups and starts the tutorial with the
		/// read-all data; a tutorial skipped by settings tells the server it ended and reads all
		/// data again before build mode; a finished tutorial removes the tutorial controller, hides
		/// popups and starts build mode.
		/// </summary>
		private void InitStepFinishStep()
		{
			JGUI.instance.CalcResolution();
			
			if(!myPlayerDataManager.isTutorialComplete)
			{
				if(!Settings.instance.renriVoSettings.skipTutorial)
				{
					PopupManager.instance.SetPopupActive(true);
					tutorialController.Activate(_playerDataDic);
				}
				else
				{
					object str = Time.time;
					NetworkManager.instance.RequestTutorialEnd(str.ToString(), ResponseTutorialEnd);
				}
			}
			else
			{
				tutorialController.Destroy();
				PopupManager.instance.SetPopupActive(false);
				
				buildController.Activate(_playerDataDic, true);
			}
		}
		
		private void ResponseTutorialEnd(object pData)
		{
			NetworkManager.instance.RequestReadAll(ResponseReadAllAfterTutorial);
		}
		
		private void ResponseReadAllAfterTutorial(ServerErrorType errorType, Dictionary<string, object> data)
		{
			if(errorType != ServerErrorType.Succeed)
			{
				return;
			}
			
			NguiController.instance.HideProgressDialog(false);
			
			// The known user ID is written into the reply as uid before the tutorial flag is
			// refreshed and build mode starts with this data.
			data["uid"] = instance.myPlayerDataManager.userId;
			
			myPlayerDataManager.isTutorialComplete = (data.GetObject("tutorialData") as Dictionary<string, object>).GetBool(OptimizationKeyTable.instance.GetReplaceKey("IS_COMPLETE"));
			buildController.Activate(data, true);
		}
		#endregion
		#endregion
		
		#region GuestId
		private void ReloadWithNewGID(object newGID)
		{
			// 서버쪽에 해당 GID인 아이디 삭제하지 않은 이유는
			// 통합정보가 없으므로 해당 아이디를 계정복구할 수 없기 때문.
			
			_guestId = newGID as string;
			// An argument that is not a string becomes null before saving.
			SaveGuestID();
			
			Reload();
		}
		
		public void SaveGuestID()
		{
			PlayerPrefs.SetString( "GuestID", _guestId );
			// Save writes the preferences right away so the new key is on disk before a reload or
			// quit.
			PlayerPrefs.Save();
		}
		
		/// <summary>
		/// A stored PlayerPrefs value replaces the in-memory ID, and the ini guest ID, when
		/// enabled, replaces both; with neither, _guestId keeps its current value.
		/// </summary>
		private void LoadGuestID()
		{
			if(PlayerPrefs.HasKey("GuestID"))
			{
				_guestId = PlayerPrefs.GetString( "GuestID" );
			}
			else
			{
				// New
			}
			
			// auto guest id
			if(JWWW.instance.myIni.useGuestId)
			{
				_guestId = JWWW.instance.myIni.guestId;
			}
		}
		
		/// <summary>
		/// Hides banners, then switches to the Reload scene; ReloadWithNewGID and the error popups
		/// use it to restart loading.
		/// </summary>
		public void Reload()
		{
			if(AdMobManager.instance != null)
			{
				AdMobManager.instance.HideBanner(AdMobManager.BannerType.COUNT);
			}
			
			Application.LoadLevel ("Reload");
		}
		
		public void Quit()
		{
			// Disables the build controller, then quits half a second later; Invoke finds
			// QuitAfterDelay by its name string, so renaming that method stops the delayed quit.
			buildController.enabled = false;
			// wait for hide notice
			Invoke("QuitAfterDelay", 0.5f);
		}
		
		[SkipRename]
		private void QuitAfterDelay()
		{
			QuitRightNow(null);
		}
		
		/// <summary>
		/// Takes an object argument so it can serve directly as a popup button handler; the
		/// argument is ignored.
		/// </summary>
		[SkipRename]
		public void QuitRightNow(object arg)
		{
			AdMobManager.instance.HideBanner ( AdMobManager.BannerType.COUNT );
			Application.Quit();
		}
		
		/// <summary>
		/// Cancel handler of the quit prompt: hides the quit-game banner requested by LateUpdate
		/// and dequeues the prompt.
		/// </summary>
		private void CancelQuitRightNow(object arg)
		{
			if(AdMobManager.instance != null)
			{
				AdMobManager.instance.HideBanner(AdMobManager.BannerType.QUIT_GAME);
			}
			PopupManager.instance.Dequeue();
		}
		#endregion

		#region Server MSG
		/// <summary>
		/// The server's error text goes on a new line under the default message, and the button
		/// reloads the game.
		/// </summary>
		public void ShowResultErrorPopup(string errorMsg)
		{
			SystemOneButtonPopup.InitArguments initArguments;
			initArguments = new SystemOneButtonPopup.InitArguments();
			initArguments.titleText = LocalizationTable.instance.GetString(LocalizationType.ServerError_Title);
			initArguments.descText = LocalizationTable.instance.GetString(LocalizationType.ServerError_DefaultErrorMsg) + "\n" + errorMsg;
			initArguments.resourceType = BasePopup.ResourceType.NONE;
			initArguments.buttonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Confirm);
			initArguments.buttonArg = true;
			initArguments.buttonClickHandler = delegate(object arg) {
				instance.Reload();
			};
			
			PopupManager.instance.Enqueue<SystemOneButtonPopup>(initArguments, BasePopup.PopupType.SYSTEM);
		}

		/// <summary>
		/// Uses the Korean text when the system language name is Korean and the English text
		/// otherwise. With a detail URL an extra button opens it; the remaining button either quits
		/// or, when quitting is not required, continues loading through
		/// DidInitStepGetSystemMessage.
		/// </summary>
		public void ShowAlarmPopup()
		{
			bool languageCheck = Application.systemLanguage.ToString().ToLower().Equals("korean") ? true : false;
			
			if(JWWW.instance.serverMessage.isDetailUrlExist)
			{
				twoButtonPopupinitArguments.resourceType = BasePopup.ResourceType.NONE;
				twoButtonPopupinitArguments.titleText = LocalizationTable.instance.GetString(LocalizationType.ServerSystemMessage_AlarmTitle);
				if(languageCheck)
				{
					twoButtonPopupinitArguments.descText = JWWW.instance.serverMessage.alarmMessageTextKr;
				}
				else
				{
					twoButtonPopupinitArguments.descText = JWWW.instance.serverMessage.alarmMessageTextEng;
				}
				
				twoButtonPopupinitArguments.firstButtonText = LocalizationTable.instance.GetString(LocalizationType.ServerSystemMessage_Check_DetailButton);
				twoButtonPopupinitArguments.firstButtonClickHandler = MoveToDetailUrl;
				
				if(JWWW.instance.serverMessage.alarmPopupQuitFlag)
				{
					twoButtonPopupinitArguments.secondButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Quit);
					twoButtonPopupinitArguments.secondButtonClickHandler = QuitRightNow;
				}
				else
				{
					twoButtonPopupinitArguments.secondButtonClickHandler = DidInitStepGetSystemMessage;
					twoButtonPopupinitArguments.secondButtonText = LocalizationTable.instance.GetString(LocalizationType.ServerSystemMessage_Check_CloseButton);
				}

				PopupManager.instance.Enqueue<SystemTwoButtonPopup>(twoButtonPopupinitArguments, BasePopup.PopupType.SYSTEM);
			}
			else
			{
				oneButtoninitArguments.resourceType = BasePopup.ResourceType.NONE;
				oneButtoninitArguments.titleText = LocalizationTable.instance.GetString(LocalizationType.ServerSystemMessage_AlarmTitle);
				
				if(languageCheck)
				{
					oneButtoninitArguments.descText = JWWW.instance.serverMessage.alarmMessageTextKr;
				}
				else
				{
					oneButtoninitArguments.descText = JWWW.instance.serverMessage.alarmMessageTextEng;
				}
				
				if(JWWW.instance.serverMessage.alarmPopupQuitFlag)
				{
					oneButtoninitArguments.buttonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Quit);
					oneButtoninitArguments.buttonClickHandler = QuitRightNow;
				}
				else
				{
					oneButtoninitArguments.buttonText = LocalizationTable.instance.GetString(LocalizationType.ServerSystemMessage_Check_CloseButton);
					oneButtoninitArguments.buttonClickHandler = DidInitStepGetSystemMessage;
				}
				
				PopupManager.instance.Enqueue<SystemOneButtonPopup>(oneButtoninitArguments, BasePopup.PopupType.SYSTEM);
			}
		}

		/// <summary>
		/// A forced update leaves a popup whose only button opens the store, so loading does not
		/// continue; a recommended update goes on to the alarm and standby checks.
		/// </summary>
		public void ShowNeedUpdatePopup()
		{
			if(JWWW.instance.serverMessage.systemMessageResult == JWWW.ServerMessage.ServerMessageResultType.NEED_FORCE_UPDATE)
			{
				oneButtoninitArguments.resourceType = BasePopup.ResourceType.NONE;
				oneButtoninitArguments.titleText = LocalizationTable.instance.GetString(LocalizationType.ServerSystemMessage_Update_Title);
				oneButtoninitArguments.descText = LocalizationTable.instance.GetString(LocalizationType.ServerSystemMessage_Update_Desc);
				
				oneButtoninitArguments.buttonText = LocalizationTable.instance.GetString(LocalizationType.ServerSystemMessage_Update_NowButton);
				oneButtoninitArguments.buttonClickHandler = DoUpdateNow;
				
				PopupManager.instance.Enqueue<SystemOneButtonPopup>(oneButtoninitArguments, BasePopup.PopupType.SYSTEM);
			}
			else if(JWWW.instance.serverMessage.systemMessageResult == JWWW.ServerMessage.ServerMessageResultType.NEED_RECOMMEND_UPDATE)
			{
				CheckAlarmMessage(null);
			}
		}

		/// <summary>
		/// Maintenance notice with a countdown kept current by UpdateCheckRemaning; apart from
		/// opening the detail URL, every button quits.
		/// </summary>
		public void ShowCheckPopup()
		{
			string operation = string.Empty;
			
			if(JWWW.instance.serverMessage.systemMessageResult == JWWW.ServerMessage.ServerMessageResultType.SERVER_REG_CHECK)
			{
				operation = LocalizationTable.instance.GetString(LocalizationType.ServerSystemMessage_RegCheck);
			}
			else if(JWWW.instance.serverMessage.systemMessageResult == JWWW.ServerMessage.ServerMessageResultType.SERVER_EMG_CHECK)
			{
				operation = LocalizationTable.instance.GetString(LocalizationType.ServerSystemMessage_EmgCheck);
			}
			else if(JWWW.instance.serverMessage.systemMessageResult == JWWW.ServerMessage.ServerMessageResultType.SERVER_TMP_CHECK)
			{
				operation = LocalizationTable.instance.GetString(LocalizationType.ServerSystemMessage_TmpCheck);
			}
			
			if(JWWW.instance.serverMessage.isDetailUrlExist)
			{
				twoButtonPopupinitArguments.resourceType = BasePopup.ResourceType.NONE;
				twoButtonPopupinitArguments.titleText = LocalizationTable.instance.GetString(LocalizationType.ServerSystemMessage_Check_Title);
				// The remaining time is endTimestamp minus the current server time, formatted by
				// GetRemainingTimeToShortString.
				twoButtonPopupinitArguments.descText = string.Format(LocalizationTable.instance.GetString(LocalizationType.ServerSystemMessage_Check_Desc), operation, JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(JWWW.instance.serverMessage.endTimestamp - JWWW.instance.serverTimestamp.GetCurrentServerTimestamp()));
				twoButtonPopupinitArguments.firstButtonText = LocalizationTable.instance.GetString(LocalizationType.ServerSystemMessage_Check_DetailButton);
				twoButtonPopupinitArguments.firstButtonClickHandler = MoveToDetailUrl;
				
				twoButtonPopupinitArguments.secondButtonText = LocalizationTable.instance.GetString(LocalizationType.ServerSystemMessage_Check_CloseButton);
				twoButtonPopupinitArguments.secondButtonClickHandler = QuitRightNow;

				twoButtonPopupinitArguments.updateDelegate = UpdateCheckRemaning;
				
				PopupManager.instance.Enqueue<SystemTwoButtonPopup>(twoButtonPopupinitArguments, BasePopup.PopupType.SYSTEM);
			}
			else
			{
				oneButtoninitArguments.resourceType = BasePopup.ResourceType.NONE;
				oneButtoninitArguments.titleText = LocalizationTable.instance.GetString(LocalizationType.ServerSystemMessage_Check_Title);
				oneButtoninitArguments.descText = string.Format(LocalizationTable.instance.GetString(LocalizationType.ServerSystemMessage_Check_Desc), operation, JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(JWWW.instance.serverMessage.endTimestamp - JWWW.instance.serverTimestamp.GetCurrentServerTimestamp()));
				oneButtoninitArguments.buttonText = LocalizationTable.instance.GetString(LocalizationType.ServerSystemMessage_Check_CloseButton);
				oneButtoninitArguments.buttonClickHandler = QuitRightNow;
				
				oneButtoninitArguments.updateDelegate = UpdateCheckRemaning;
				
				PopupManager.instance.Enqueue<SystemOneButtonPopup>(oneButtoninitArguments, BasePopup.PopupType.SYSTEM);
			}
		}

		/// <summary>
		/// Standby notice built like the maintenance notice but with the waiting texts and
		/// UpdateWaitRemaning; its close button also quits.
		/// </summary>
		public void ShowWaitingPopup()
		{
			string operation = LocalizationTable.instance.GetString(LocalizationType.ServerSystemMessage_Waiting);

			if(JWWW.instance.serverMessage.isDetailUrlExist)
			{
				twoButtonPopupinitArguments.resourceType = BasePopup.ResourceType.NONE;
				twoButtonPopupinitArguments.titleText = LocalizationTable.instance.GetString(LocalizationType.ServerSystemMessage_Waiting_Title);
				twoButtonPopupinitArguments.descText = string.Format(LocalizationTable.instance.GetString(LocalizationType.ServerSystemMessage_Waiting_Desc), operation, JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(JWWW.instance.serverMessage.endTimestamp - JWWW.instance.serverTimestamp.GetCurrentServerTimestamp()));
				twoButtonPopupinitArguments.firstButtonText = LocalizationTable.instance.GetString(LocalizationType.ServerSystemMessage_Check_DetailButton);
				twoButtonPopupinitArguments.firstButtonClickHandler = MoveToDetailUrl;
				
				twoButtonPopupinitArguments.secondButtonText = LocalizationTable.instance.GetString(LocalizationType.ServerSystemMessage_Check_CloseButton);
				twoButtonPopupinitArguments.secondButtonClickHandler = QuitRightNow;

				twoButtonPopupinitArguments.updateDelegate = UpdateWaitRemaning;

				PopupManager.instance.Enqueue<SystemTwoButtonPopup>(twoButtonPopupinitArguments, BasePopup.PopupType.SYSTEM);
			}
			else
			{
				oneButtoninitArguments.resourceType = BasePopup.ResourceType.NONE;
				oneButtoninitArguments.titleText = LocalizationTable.instance.GetString(LocalizationType.ServerSystemMessage_Waiting_Title);
				oneButtoninitArguments.descText = string.Format(LocalizationTable.instance.GetString(LocalizationType.ServerSystemMessage_Waiting_Desc), operation, JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(JWWW.instance.serverMessage.endTimestamp - JWWW.instance.serverTimestamp.GetCurrentServerTimestamp()));
				oneButtoninitArguments.buttonText = LocalizationTable.instance.GetString(LocalizationType.ServerSystemMessage_Check_CloseButton);
				oneButtoninitArguments.buttonClickHandler = QuitRightNow;
				
				oneButtoninitArguments.updateDelegate = UpdateWaitRemaning;
				
				PopupManager.instance.Enqueue<SystemOneButtonPopup>(oneButtoninitArguments, BasePopup.PopupType.SYSTEM);
			}
		}

		/// <summary>
		/// Called by the popup to refresh its text; it recomputes the remaining time each call and
		/// leaves the label unchanged once that reaches zero or less. Example: endTimestamp 5000
		/// and server time 4940 pass 60 to the formatter.
		/// </summary>
		private void UpdateCheckRemaning(UILabel popupDescLabel)
		{
			long remainingTime = JWWW.instance.serverMessage.endTimestamp - JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();
			if(remainingTime > 0)
			{
				string operation = string.Empty;
				
				if(JWWW.instance.serverMessage.systemMessageResult == JWWW.ServerMessage.ServerMessageResultType.SERVER_REG_CHECK)
				{
					operation = LocalizationTable.instance.GetString(LocalizationType.ServerSystemMessage_RegCheck);
				}
				else if(JWWW.instance.serverMessage.systemMessageResult == JWWW.ServerMessage.ServerMessageResultType.SERVER_EMG_CHECK)
				{
					operation = LocalizationTable.instance.GetString(LocalizationType.ServerSystemMessage_EmgCheck);
				}
				else if(JWWW.instance.serverMessage.systemMessageResult == JWWW.ServerMessage.ServerMessageResultType.SERVER_TMP_CHECK)
				{
					operation = LocalizationTable.instance.GetString(LocalizationType.ServerSystemMessage_TmpCheck);
				}
				
				popupDescLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.ServerSystemMessage_Check_Desc), operation,JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(remainingTime));
			}
		}

		/// <summary>
		/// Same refresh for the standby popup, writing the waiting description with the recomputed
		/// remaining time.
		/// </summary>
		private void UpdateWaitRemaning(UILabel popupDescLabel)
		{
			long remainingTime = JWWW.instance.serverMessage.endTimestamp - JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();
			if(remainingTime > 0)
			{
				string operation = string.Empty;
				
				if(JWWW.instance.serverMessage.systemMessageResult == JWWW.ServerMessage.ServerMessageResultType.SERVER_REG_CHECK)
				{
					operation = LocalizationTable.instance.GetString(LocalizationType.ServerSystemMessage_RegCheck);
				}
				else if(JWWW.instance.serverMessage.systemMessageResult == JWWW.ServerMessage.ServerMessageResultType.SERVER_EMG_CHECK)
				{
					operation = LocalizationTable.instance.GetString(LocalizationType.ServerSystemMessage_EmgCheck);
				}
				else if(JWWW.instance.serverMessage.systemMessageResult == JWWW.ServerMessage.ServerMessageResultType.SERVER_TMP_CHECK)
				{
					operation = LocalizationTable.instance.GetString(LocalizationType.ServerSystemMessage_TmpCheck);
				}
				
				popupDescLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.ServerSystemMessage_Waiting_Desc), operation, JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(remainingTime));
			}
		}

		public void MoveToDetailUrl(object arg)
		{
			Application.OpenURL(JWWW.instance.serverMessage.detailUrl);
		}
		
		/// <summary>
		/// Argument objects shared by all server-message popups; each show method sets only some
		/// fields, so a field it leaves out keeps the value an earlier popup assigned.
		/// </summary>
		SystemOneButtonPopup.InitArguments oneButtoninitArguments = new SystemOneButtonPopup.InitArguments();
		SystemTwoButtonPopup.InitArguments twoButtonPopupinitArguments = new SystemTwoButtonPopup.InitArguments();
		
		/// <summary>
		/// Serves both as a button handler and as a direct call with null; it calls Dequeue first,
		/// then shows the alarm or moves on to the standby check.
		/// </summary>
		public void CheckAlarmMessage(object arg)
		{
			PopupManager.instance.Dequeue();
			
			if(JWWW.instance.serverMessage.isAlarmExist)
			{
				ShowAlarmPopup();
			}
			else
			{
				CheckWaitingPopup();
			}
		}

		/// <summary>
		/// Standby shows the waiting popup; otherwise the server-message step ends here.
		/// </summary>
		public void CheckWaitingPopup()
		{
			if(JWWW.instance.serverMessage.isStandby)
			{
				ShowWaitingPopup();
			}
			else
			{
				DidInitStepGetSystemMessage(null);
			}

		}

		/// <summary>
		/// Releases GetServerMessage and dequeues the current popup.
		/// </summary>
		public void DidInitStepGetSystemMessage(object arg)
		{
			_isSystemMessageStepDone = true;
			PopupManager.instance.Dequeue();
		}
		
		public void DoUpdateNow(object arg)
		{
			Application.OpenURL(JWWW.instance.serverMessage.marketUrl);
		}
		
		public void CheckTapjoyTargetCallback()
		{
			_isTapjoyTarget = true;
		}
		#endregion

		#region Etc
		public void StartShowTermOfService(Action<bool> callback)
		{
			StartCoroutine(ShowTermOfService(callback));
		}

		/// <summary>
		/// Shows the terms window only for a Korean system language or country code KR; elsewhere
		/// it reports agreement at once. The window callback pops the window and passes the answer
		/// on, but only agreement clears the wait, so after a refusal this coroutine keeps waiting.
		/// </summary>
		public IEnumerator ShowTermOfService(Action<bool> callback)
		{
			// loading, login 이후에 진행하기 
			yield return null;
			
			bool showTermOfService = false;
			
			if(Application.systemLanguage == SystemLanguage.Korean || UnityPluginManager.instance.GetCountryCode() == "KR")
			{
				showTermOfService = true;
			}
			
			if(showTermOfService)
			{
				_waitingForTermOfServiceAgreement = true;
				
				TermOfServiceAgreeWindow.InitArguments arg = new TermOfServiceAgreeWindow.InitArguments();
				arg.nextButtonCallback = delegate(bool agree) { 
					if(agree)
					{
						_waitingForTermOfServiceAgreement = false;
					}
					WindowManager.instance.PopWindow();
					if(callback != null)
					{
						callback(agree);
					}
				};
				WindowManager.instance.PushWindow<TermOfServiceAgreeWindow>(arg, true);
				
				while(_waitingForTermOfServiceAgreement)
				{
					yield return null;
				}
			}
			else
			{
				if(callback != null)
				{
					callback(true);
				}
			}
			
			yield return null;
		}
		
		/// <summary>
		/// Loops until stopped, checking once a minute and showing the full-screen warning whenever
		/// the game runs windowed.
		/// </summary>
		public IEnumerator WarningWindowMode()
		{
			yield return null;
			
			while(true)
			{
				if(!Screen.fullScreen && NguiController.instance != null)
				{
					NguiController.instance.SystemMessage("Warning! Please turn to Fullscreen! [F8]", 5.0f);
				}
				yield return new WaitForSeconds(60);
			}
		}
		#endregion
	}
}
