/*
 * Drives app startup and acts as the single scene-wide hub that every game-mode controller and
 * data manager is reached through. Start runs its stages in a fixed order: loading HUD, a
 * low-memory warning, the server status message, asset bundle download and registration, platform
 * service sign-in, and then a counter-driven chain of login, tables, user data and UI loading.
 * That chain ends by starting either the tutorial or the build mode. The static instance, the
 * guest ID kept in PlayerPrefs and a set of waiting flags are shared between coroutines and server
 * callbacks. Each coroutine polls its flag each frame until a callback clears or sets it. The same
 * object also links and unlinks platform accounts, routes the back key and syncs player data on
 * pause or quit.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Player;
using Player.Guild;

/// <summary>
/// Each controller listed here is fetched with GetComponent in InitComponent and has Init called on
/// it straight away. Requiring them on the same GameObject makes those lookups always succeed, so a
/// new controller needs both an attribute here and a line there.
/// </summary>
[RequireComponent(typeof(GuildController))]
[RequireComponent(typeof(GuildWarController))]
[RequireComponent(typeof(GuildEditController))]
[RequireComponent(typeof(TrainingController))]
[RequireComponent(typeof(ReplayGuildAttackController))]
[RequireComponent(typeof(QuarterMapSubController))]
[RequireComponent(typeof(AttackController))]
[RequireComponent(typeof(BuildController))]
[RequireComponent(typeof(DefenseMissionController))]
[RequireComponent(typeof(TutorialController))]
[RequireComponent(typeof(AudioController))]
[RequireComponent(typeof(ReplayController))]
[RequireComponent(typeof(GuideSubController))]
[RequireComponent(typeof(GuildAttackController))]
[RequireComponent(typeof(VisitController))]
[RequireComponent(typeof(EditController))]
[RequireComponent(typeof(HintSubController))]

public class Main : MonoBehaviour
{
    /// <summary>
    /// 게임센터, 구글플러스, 페이스북 정보 받아오는 동안의 최대 기다리는 시간
    /// </summary>
    public const float MAX_WAIT_SECOND_FOR_SERVICE_LOGIN = 30.0f;

    /// <summary>
    /// Set in Awake and cleared in OnDestroy. Other code and the lambdas in this class reach the
    /// manager through it, so it is null before Awake and after the object is destroyed.
    /// </summary>
    public static Main instance;

    /// <summary>
    /// Signature for the handler LateUpdate calls when the Escape key is not consumed by a popup,
    /// tooltip or window.
    /// </summary>
    public delegate void BackButtonAction();

    /// <summary>
    /// Called only after the tutorial is complete. When it is null or the tutorial is still
    /// running, Escape opens the quit confirmation instead.
    /// </summary>
    public BackButtonAction backButtonAction;

    public enum GameModeType
    {
        LOADING,
        BUILD,
        EDIT,
        EDIT_GUILD,
        ATTACK,
        ATTACK_MISSION,
        TRAINING,
        DEFENSE,
        DEFENSE_MISSION,
        REPLAY,
        VISIT,
        GUILD,
        GUILD_FORT,
        GUILD_ATTACK,
        GUILD_WAR,

        TEST,
    }

    /// <summary>
    /// The order matters to the gameModeLoadingState setter. In BUILD mode popups stay hidden
    /// through LOADING and LOAD_COMPLETE and show only at ZOOM_COMPLETE or NONE. In other modes
    /// they are hidden only during LOADING.
    /// </summary>
    public enum GameModeLoadingState
    {
        NONE,
        LOADING,
        LOAD_COMPLETE,
        ZOOM_COMPLETE,
    }

    /// <summary>
    /// The values are compared with the integer "blockType" from the login response, so they must
    /// match what the server sends.
    /// </summary>
    public enum BlockType
    {
        BLOCK_TYPE_NONE = 0,
        BLOCK_TYPE_BEING_ATTACKED = 1,
        BLOCK_TYPE_BLOCKED = 2,   // 2 : 차단
    }

    /// <summary>
    /// The declaration order is the order in which InitNextStep runs the startup steps. Each value
    /// below LAST_STEP is an index into the two step-count arrays, and LAST_STEP itself only marks
    /// the final action.
    /// </summary>
    public enum InitStepType
    {
        LOGIN,
        TABLES,
        GET_USER_DATA,
        LOADING_UI,
        LAST_STEP,
    }

    /// <summary>
    /// Equals the number of InitStepType values before LAST_STEP, so the count arrays hold one slot
    /// per real step. LAST_STEP is never used as an index.
    /// </summary>
    private const int TotalStep = 4;

    /// <summary>
    /// Set only in DidInitStepLogIn after a successful login. RequestIntegrateGID and RequestDetach
    /// wait on it before they send anything.
    /// </summary>
    private bool _loginSucceeded = false;
    /// <summary>
    /// Set only by DidInitStepGetSystemMessage. GetServerMessage, and so Start, waits until it
    /// becomes true.
    /// </summary>
    private bool _isSystemMessageStepDone = false;

    /// <summary>
    /// Stays -1 until the download-info callback reports how many bundles need fetching. While it
    /// is zero or less, DownloadAssetBundle shows progress 0 with the resource-loading message.
    /// </summary>
    private int _countToDownload = -1;
    private bool _inactiveUserReward = false;
    private bool _isTapjoyTarget = false;

    /// <summary>
    /// Public flag for other code. Nothing in this class reads or changes it after it starts as
    /// true.
    /// </summary>
    private bool _isFirstLoading = true;

    /// <summary>
    /// The number of completions each startup step needs before the next one may start.
    /// InitNextStep sets every entry to 1.
    /// </summary>
    private int[] _numInitStepHavetoCompleteCount = new int[TotalStep];
    /// <summary>
    /// Incremented by each step's completion callback. A step counts as done only when its entry
    /// equals the matching required count exactly.
    /// </summary>
    private int[] _numInitStepCompleteCount = new int[TotalStep];
    /// <summary>
    /// The step most recently started. It starts at -1, so the first InitNextStep call always
    /// starts LOGIN (step 0).
    /// </summary>
    private int _currentStep = -1;

    public bool loginSucceeded
    {
        get { return _loginSucceeded; }
    }

    public bool isFirstLoading
    {
        get { return _isFirstLoading; }
        set { _isFirstLoading = value; }
    }

    public bool inactiveUserReward
    {
        get { return _inactiveUserReward; }
        set { _inactiveUserReward = value; }
    }
    
    public bool isTapjoyTarget
    {
        get { return _isTapjoyTarget; }
        set { _isTapjoyTarget = value; }
    }

    /// <summary>
    /// Account ID stored under the "GuestID" key in PlayerPrefs. It stays empty until LoadGuestID
    /// finds a saved value or the server returns one. An empty value makes WaitForGameServiceLogin
    /// show the login window.
    /// </summary>
    private string _guestId = string.Empty;

    /// <summary>
    /// Sent as "market" and "service" in the login data, and as "market" when a gid is looked up.
    /// Awake overwrites both fields from the configured market type.
    /// </summary>
    private string market = "google";
    private string provider = "google";

    /// <summary>
    /// The full user-data response kept from ResponseReadAll. InitStepFinishStep hands it to the
    /// tutorial or build controller.
    /// </summary>
    private Dictionary<string, object> _playerDataDic = null;

    private ISocialFriends _iSocialFriends = null;
    public ISocialFriends iSocialFriends { get { return _iSocialFriends; } }

    /// <summary>
    /// The service the player chose in the login window or that Facebook auto-connect used. None
    /// stands for a guest login. GetLoginData and InitStepLogIn read it to decide whether to attach
    /// service verification data.
    /// </summary>
    private GameServiceManager.GameServiceType _selectedServiceType;

    /// <summary>
    /// One flag per service type, indexed by the enum value cast to int, so the array is sized to
    /// reach Facebook. A false entry means a connect request for that service is still in flight.
    /// </summary>
    bool[] _gameServiceConnected = new bool[(int)GameServiceManager.GameServiceType.Facebook + 1];

    /// <summary>
    /// Cleared by the gid lookup response, by a guest choice, or by a failure path.
    /// WaitForGameServiceLogin polls it, and it is set back to true when the player must try again.
    /// </summary>
    private bool _waitingForGidFromServer = true;
    /// <summary>
    /// Cleared only by the next button of the terms-of-service window.
    /// </summary>
    private bool _waitingForTermOfServiceAgreement = true;
    /// <summary>
    /// Cleared only by CallbackFromNativeNotice, which the native notice banner calls when it
    /// closes.
    /// </summary>
    private bool _waitingForNoticeCallback = true;

    private TrainingController _trainingController = null;
    public TrainingController trainingController { get { return _trainingController; } }

    private AttackController _attackController = null;
    public AttackController attackController { get { return _attackController; } }

    private BuildController _buildController = null;
    public BuildController buildController { get { return _buildController; } }

    private EditController _townEditController = null;
    public EditController townEditController { get { return _townEditController; } }

    private GuildEditController _guildEditController = null;
    public GuildEditController guildEditController { get { return _guildEditController; } }

    private DefenseMissionController _defenseMissionController = null;
    public DefenseMissionController defenseMissionController { get { return _defenseMissionController; } }

    private TutorialController _tutorialController = null;
    public TutorialController tutorialController { get { return _tutorialController; } }

    private VisitController _visitController = null;
    public VisitController visitController { get { return _visitController; } }

    private ReplayController _replayController = null;
    public ReplayController replayController { get { return _replayController; } }

    private GuildController _guildController = null;
    public GuildController guildController { get { return _guildController; } }

    private GuildAttackController _guildAttackController = null;
    public GuildAttackController guildAttackController { get { return _guildAttackController; } }

    private GuildWarController _guildWarController = null;
    public GuildWarController guildWarController { get { return _guildWarController; } }

    private ReplayGuildAttackController _replayGuildAttackController = null;
    public ReplayGuildAttackController replayGuildAttackController { get { return _replayGuildAttackController; } }

    // 현재 실행중인 컨트롤러
    private BaseController _currentController = null;
    public BaseController currentController 
    {
        get 
        {
            return _currentController;
        }
        set
        {
            _currentController = value;
        }
    }

    private ReplayController _currentReplayController = null;
    public ReplayController currentReplayController
    {
        get
        {
            return _currentReplayController;
        }
        set
        {
            _currentReplayController = value;
        }
    }

    private BattleController _currentBattleController = null;
    public BattleController currentBattleController 
    {
        get { return _currentBattleController; }
        set { _currentBattleController = value; }
    }
    
    private QuarterMapSubController _quarterMapSubController = null;
    public QuarterMapSubController quarterMapSubController { get { return _quarterMapSubController; } }

    private GuideSubController _guideSubController = null;
    public GuideSubController guideSubController { get { return _guideSubController; } }

    private HintSubController _hintSubController = null;
    public HintSubController hintSubController { get { return _hintSubController; } }

    private MyPlayerDataManager _myPlayerDataManager = null;
    public MyPlayerDataManager myPlayerDataManager { get { return _myPlayerDataManager; } }

    private GuildDataManager _guildDataManager = null;
    public GuildDataManager guildDataManager { get { return _guildDataManager; } }

    /// <summary>
    /// Held true from the resource-info request until CR_LoadResourcesAfterDownload finishes.
    /// DownloadAssetBundle keeps updating the progress bar while it is true.
    /// </summary>
    private bool _isAssetBundleDownloading = false;

    /// <summary>
    /// Auto-property that other code can read and write. This class never touches it.
    /// </summary>
    public bool isPressedStartButton { get; set; }

    private string _tid;

	/// <summary>
	/// True when the account is linked to a platform service, as computed from the login and link
	/// responses. Cleared by a successful detach.
	/// </summary>
	private bool _integrationOK = false;
	public bool IntegrationOK
	{
		get
		{
			return _integrationOK;
		}
	}

    /// <summary>
    /// Asks the Java runtime for the default time zone through JNI and returns its ID string. The
    /// using blocks dispose both Java references once the string has been read.
    /// </summary>
    private static string _getTimeZoneInfo()
    {
        string timeZoneId = string.Empty;
        using (AndroidJavaClass timeZoneClass = new AndroidJavaClass("java.util.TimeZone"))
        {
            using (AndroidJavaObject defaultTimeZone = timeZoneClass.CallStatic<AndroidJavaObject>("getDefault"))
            {
                timeZoneId = defaultTimeZone.Call<string>("getID");
            }
        }
        return timeZoneId;
    }

    /// <summary>
    /// Only Android has a native lookup. Every other platform returns an empty string, and that
    /// empty string is sent as "timezone_name" in GetLoginData.
    /// </summary>
    public static string GetTimeZoneInfo()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            return _getTimeZoneInfo();
        }
        return string.Empty;
    }
	
    private GameModeType _gameMode;
    public GameModeType gameMode
    {
        get { return _gameMode; }
        set { _gameMode = value; }
    }

    /// <summary>
    /// Setting this value also pauses or resumes the game timers and shows or hides popups, so a
    /// new loading state should be set through this property rather than the field.
    /// </summary>
    private GameModeLoadingState _gameModeLoadingState;
    public GameModeLoadingState gameModeLoadingState
    {
        get { return _gameModeLoadingState; }
        set 
        { 
            _gameModeLoadingState = value;

            // Timers are disabled while loading. Every other state re-enables them and restores
            // the kernel's target frame rate.
            if (_gameModeLoadingState == GameModeLoadingState.LOADING)
            {
                TimerManager.instance.enabled = false;
            }
            else
            {
                Application.targetFrameRate = Kernel.instance.targetFrameRate;
                TimerManager.instance.enabled = true;
            }

            // The build map keeps popups hidden one state longer, until ZOOM_COMPLETE, so they do
            // not appear before its zoom finishes.
            if (gameMode == GameModeType.BUILD)
            {
                if (_gameModeLoadingState == GameModeLoadingState.LOADING
                    || _gameModeLoadingState == GameModeLoadingState.LOAD_COMPLETE)
                    PopupManager.instance.SetPopupActive(false);
                else
                    PopupManager.instance.SetPopupActive(true);
            }
            else
            {
                if (_gameModeLoadingState == GameModeLoadingState.LOADING)
                    PopupManager.instance.SetPopupActive(false);
                else
                    PopupManager.instance.SetPopupActive(true);
            }
        }

    }

    private bool _screenshotMode;
    /// <summary>
    /// Mirrors the value into the UI controller and recalculates the deployable area each time it
    /// is set. Turning it off also closes the background menu and returns the build controller to
    /// NORMAL state.
    /// </summary>
    public bool screenshotMode 
    { 
        get
        {
            return _screenshotMode;
        }
        set
        {
            _screenshotMode = value;
            NguiController.instance.screenshotMode = value;

            myPlayerDataManager.playerData.bgData.UpdateCanDeployArea();

            if (value == false)
            {
                buildController.CloseBgMenu();
                buildController.state = BaseController.StateType.NORMAL;
            }
        }
    }

    /// <summary>
    /// Runs the capture in a coroutine so it can wait before the plugin call. The callback is
    /// passed straight to the plugin.
    /// </summary>
    public void TakeScreenshot(JWWW.DelegateCallbackNoParam callbackFunction)
    {
        StartCoroutine(StartScreenshot(callbackFunction));
    }

    IEnumerator StartScreenshot(JWWW.DelegateCallbackNoParam callbackFunction)
    {
        // Waits half a second before the capture, letting the screen settle after the UI switches
        // into screenshot mode.
        yield return new WaitForSeconds(0.5f);
        UnityPluginManager.instance.TakeScreenshot(callbackFunction);
    }

    /// <summary>
    /// Mirrors the last OnApplicationPause argument. OnApplicationQuit reads it so that the save
    /// work runs from only one of the two handlers.
    /// </summary>
    private bool _pauseState = false;
    
    /// <summary>
    /// Waits one frame, then opens the photo share popup with the bytes of the last screenshot.
    /// Without a captured texture it does nothing.
    /// </summary>
    public IEnumerator FacebookPost()
    {
        yield return 0;

        if (UnityPluginManager.instance.screenshotTexture != null)
        {
            var args = new SocialShareArgs();
            args.pictureSrc = UnityPluginManager.instance.GetScreenshotByte();

            FacebookPhotoSharePopup.InitArguments initArgs = new FacebookPhotoSharePopup.InitArguments();
            initArgs.shareArgs = args;
            PopupManager.instance.Enqueue<FacebookPhotoSharePopup>(initArgs, BasePopup.PopupType.NORMAL);
        }
    }

    /// <summary>
    /// Set false in Awake and true in OnDestroy. InitNextStep checks it so that no new startup step
    /// starts while the object is being torn down.
    /// </summary>
    public bool finishing { get; set; }

    /// <summary>
    /// Awake runs before every Start, so the static instance and all controllers are ready before
    /// any coroutine or other component's Start uses them.
    /// </summary>
    void Awake()
    {
        instance = this;
        finishing = false;

        // Picks the market and provider strings for the configured store. Only the two store
        // builds start install tracking, and only when statistics are enabled.
        switch (JWWW.instance.myIni.marketType) {
        case JWWW.MyIni.MarketType.EDITOR:
            {
                market = "google";
                provider = "google";
            } break;
        case JWWW.MyIni.MarketType.GOOGLE_GLOBAL:
            {
                market = "google";
                provider = "google";

                if (JWWW.instance.myIni.useStatistic)
                {
                    AppsFlyer.setAppsFlyerKey("YOUR_APPSFLYER_KEY");
                    AppsFlyer.trackAppLaunch();
                }
            } break;
        case JWWW.MyIni.MarketType.APPSTORE_GLOBAL:
            {
                market = "apple";
                provider = "apple";

                if (JWWW.instance.myIni.useStatistic)
                {
                    AppsFlyer.setAppsFlyerKey("YOUR_APPSFLYER_KEY");
                    AppsFlyer.setAppID("YOUR_APP_ID");
                    AppsFlyer.trackAppLaunch();
                }
            } break;
        case JWWW.MyIni.MarketType.FACEBOOK_CANVAS:
            {
                market = "facebook";
                provider = "facebook";
            } break;
        }

        if (JWWW.instance.myIni.useStatistic)
        {
            GoogleConversionTracking.reportWithConversionId("YOUR_CONVERSION_ID", "1.00");
        }

        // Must run here rather than in Start, because the download completion path already calls
        // quarterMapSubController.LoadBgIslandMaterials.
        InitComponent();
        NguiController.instance.uiCamera.allowMultiTouch = false;
    }

    /// <summary>
    /// Runs the startup stages in order, yielding on each one so a stage starts only after the
    /// previous one finishes. From InitNextStep onward, progress is driven by server callbacks
    /// instead of this coroutine.
    /// </summary>
    IEnumerator Start()
    {
		Screen.sleepTimeout = SleepTimeout.NeverSleep;

        // Goes through the property setter, which pauses the timers and hides popups for the whole
        // startup.
        gameModeLoadingState = GameModeLoadingState.LOADING;

        yield return StartCoroutine(NguiController.instance.ActivateLoadingHud(NguiController.LoadingType.FIRST));

        yield return StartCoroutine(CheckSystemInfo());

        // Blocks here until the server-message flow marks its step done. On force-update,
        // maintenance or error results that never happens, and the player leaves through the popup
        // buttons.
        yield return StartCoroutine(GetServerMessage());

        yield return StartCoroutine(DownloadAssetBundle());

        // 게임센터, 구글 연결. 안해도 게임자체에는 문제없음.
        StartCoroutine(ConnectToGameService(GameServiceManager.GameServiceType.None));

        UnityPluginManager.instance.DetermindDeviceTokenForiOS();
        
        // Editor builds skip the login window and service sign-in, so the login step runs with
        // whatever guest ID is saved.
        if (JWWW.instance.myIni.marketType != JWWW.MyIni.MarketType.EDITOR)
        {
            yield return StartCoroutine(WaitForGameServiceLogin());
        }

        // Kicks off the step chain. Each step's completion callback calls InitNextStep again to
        // start the next one.
        StartCoroutine(InitNextStep());

        if (Settings.instance.music && !AudioController.IsPlaying("LoadingBGM") && AudioController.IsValidAudioID("LoadingBGM"))
        {
            AudioController.PlayMusic("LoadingBGM", Settings.instance.musicVolume);
        }

        // The placement events are sent without waiting. CheckTapjoyTargetCallback sets the flag
        // only if the second event calls it back.
        FiveRocksManager.instance.InitPlacement();
        FiveRocksManager.instance.RequestFiveRocksEvent("test", null);
        FiveRocksManager.instance.RequestFiveRocksEvent("Check Tapjoy Target", CheckTapjoyTargetCallback);
    }
    
    /// <summary>
    /// Shows the native notice banner only on Android or iPhone, and only for the two global store
    /// markets. It then waits until the native side calls CallbackFromNativeNotice.
    /// </summary>
    public IEnumerator StartNoticeBanner()
    {
        if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
        {
			switch (JWWW.instance.myIni.marketType)
			{
			case JWWW.MyIni.MarketType.APPSTORE_GLOBAL:
			case JWWW.MyIni.MarketType.GOOGLE_GLOBAL:
				{
					// The native side receives this object's name and the string
					// "CallbackFromNativeNotice". Renaming either of them stops the callback from
					// arriving, and the wait loop below would never end.
					UnityPluginManager.instance.ShowNoticeBanner(JWWW.instance.serverMessage.gameServerUrl, LocalizationSystem.LocalizationTable.instance.languageCode.ToString(),
                        LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.NoticeBanner_24hours), name, "CallbackFromNativeNotice");
					
					yield return new WaitForSeconds(0.3f);
					
					if (Settings.instance.music && !AudioController.IsPlaying("LoadingBGM") && AudioController.IsValidAudioID("LoadingBGM"))
					{
						AudioController.PlayMusic("LoadingBGM", Settings.instance.musicVolume);
					}
					
					while (_waitingForNoticeCallback)
					{
						yield return 0;
					}
				}
				break;
			}
        }

    }
    
    private bool _closedCheckSystemInfo = false;
    /// <summary>
    /// Warns low-memory devices with a one-button popup and blocks startup until the button is
    /// pressed. On other devices it returns at once.
    /// </summary>
    IEnumerator CheckSystemInfo()
    {

        if (Kernel.instance.lowMemory)
        {
            var initArguments = new SystemOneButtonPopup.InitArguments()
			{
				titleText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.System_SpecAlertTitle),
				descText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.System_SpecAlert),
				resourceType = BasePopup.ResourceType.NONE,
				buttonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.System_SpecAlertButton),
				buttonClickHandler = CloseCheckSystemInfo,
			};
            PopupManager.instance.Enqueue<SystemOneButtonPopup>(initArguments, BasePopup.PopupType.SYSTEM);

            while (_closedCheckSystemInfo == false)
                yield return null;
        }
    }

    void CloseCheckSystemInfo(object arg)
    {
        _closedCheckSystemInfo = true;
    }

    public void CallbackFromNativeNotice()
    {
        _waitingForNoticeCallback = false;
    }

	/// <summary>
	/// These two argument objects are shared by the alarm, update, check and waiting popups. Each
	/// method overwrites the fields it needs, but a field set by an earlier use, such as
	/// updateDelegate, keeps its value until something overwrites it.
	/// </summary>
	private SystemOneButtonPopup.InitArguments oneButtoninitArguments = new SystemOneButtonPopup.InitArguments();
	private SystemTwoButtonPopup.InitArguments twoButtonPopupinitArguments = new SystemTwoButtonPopup.InitArguments();

    /// <summary>
    /// Puts the localized service name into the failure text and appends the extra code in
    /// parentheses. For example, "0x004" adds a new line reading "(0x004)". Without a callback the
    /// button just closes the popup.
    /// </summary>
    public void ShowGameServiceLoginFailPopup(GameServiceManager.GameServiceType type, string extra, SystemOneButtonPopup.OneButtonClickDelegate callback = null)
    {
        // Clears the skip flag first, so the hide call below takes effect even while a login flow
        // has asked for the dialog to stay up.
        NguiController.instance.skipHideProgressDialog = false;
        NguiController.instance.HideProgressDialog();

        string serviceString = string.Empty;
        switch (type)
        {
            case GameServiceManager.GameServiceType.GameCenter:
                serviceString = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SettingWindow_GameCenterText);
                break;
            case GameServiceManager.GameServiceType.GooglePlay:
                serviceString = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SettingWindow_GooglePlusText);
                break;
            case GameServiceManager.GameServiceType.Facebook:
                serviceString = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SettingWindow_FaceBookText);
                break;
            default:
                break;
        }

        string descString = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GameServiceLoginFailPopup_Desc), serviceString);
        if(!string.IsNullOrEmpty(extra)) descString += "\n(" + extra + ")";

        var initArguments = new SystemOneButtonPopup.InitArguments()
        {
            titleText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GameServiceLoginFailPopup_Title),
            descText = descString,
            resourceType = BasePopup.ResourceType.NONE,
            buttonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Popup_Confirm),
        };

        if (callback == null)
        {
            initArguments.buttonClickHandler = arg =>
            {
                PopupManager.instance.Dequeue();
            };
        }
        else
            initArguments.buttonClickHandler = callback;
        

        PopupManager.instance.Enqueue<SystemOneButtonPopup>(initArguments, BasePopup.PopupType.SYSTEM);
    }

    /// <summary>
    /// Gets the player an account identity before the login step runs. Facebook canvas builds
    /// auto-connect to Facebook. Other builds reuse a saved guest ID, or else show the terms of
    /// service and the login window until a gid lookup ends in a guest or authenticated state.
    /// </summary>
    public IEnumerator WaitForGameServiceLogin()
    {
        yield return 0;
        if (JWWW.instance.myIni.marketType == JWWW.MyIni.MarketType.FACEBOOK_CANVAS)
        {
            NguiController.instance.ShowProgressDialog();
            // Keeps the progress dialog up while the connect and gid lookup run. Each failure path
            // clears this flag before hiding the dialog.
            NguiController.instance.skipHideProgressDialog = true;
            GameServiceManager.instance.AutoConnect(GameServiceManager.GameServiceType.Facebook, true, (bool success, GameServiceManager.GameServiceType type) =>
            {
                if (success)
                {
                    GameServiceConnected(success, type);

                    StartCoroutine(instance.RequestGidFromGameServiceID(type));
                }
                else
                {
                    NguiController.instance.skipHideProgressDialog = false;
                    NguiController.instance.HideProgressDialog();
                    ShowGameServiceLoginFailPopup(GameServiceManager.GameServiceType.Facebook, "0x000");
                }
            });

            // Only the gid lookup coroutine or its response clears this flag. If connecting fails,
            // the flag stays set and this loop keeps waiting behind the failure popup.
            while (_waitingForGidFromServer)
            {
                yield return 0;
            }
        }
        else
        {
            // With a saved guest ID nothing else happens here, and login goes on with that ID.
            LoadGuestID();

            if (string.IsNullOrEmpty(_guestId))
            {
                yield return StartCoroutine(ShowTermOfService());
                
                GlobalLoginWindow.InitArguments arg = new GlobalLoginWindow.InitArguments()
                {
                    cannotChoiceGuest = false,
                    cannotChoiceFacebook = false,
                    loginCallback = (type, success) =>
                    {
                        if (success)
                        {
                            StartCoroutine(instance.RequestGidFromGameServiceID(type));
                        }
                        else
                        {
                            NguiController.instance.skipHideProgressDialog = false;
                            NguiController.instance.HideProgressDialog();
                        }
                    },
                };
                Window window = WindowManager.instance.PushWindow<GlobalLoginWindow>(arg);
                
                // Each time a lookup finishes, the window closes only if the choice was a guest or
                // the chosen service is now authenticated. Otherwise the flag is reset and the
                // loop waits for another attempt from the window.
                while (true)
                {
                    if (_waitingForGidFromServer)
                    {
                        yield return 0;
                        continue;
                    }

                    if (_selectedServiceType == GameServiceManager.GameServiceType.None//guest
                        || GameServiceManager.instance.GetAuthenticated(_selectedServiceType))
                    {
                        WindowManager.instance.PopWindow();

                        yield break;
                    }
                    else
                    {
                        _waitingForGidFromServer = true;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Starts connects for the services this market supports: Game Center and Facebook on the App
    /// Store, Google Play and Facebook on Google. With a specific type it connects only that one
    /// and waits up to 30 seconds for its flag. With None it returns without waiting.
    /// </summary>
    public IEnumerator ConnectToGameService(GameServiceManager.GameServiceType selectedType)
    {
        if (JWWW.instance.myIni.marketType == JWWW.MyIni.MarketType.FACEBOOK_CANVAS) yield break;

        // Every flag starts true, and only the services connected below are set false. Services
        // this market does not use therefore never block a waiter.
        for (var i = 0; i <= (int)GameServiceManager.GameServiceType.Facebook; ++i)
        {
            _gameServiceConnected[i] = true;
        }

        switch (JWWW.instance.myIni.marketType)
        {
            case JWWW.MyIni.MarketType.APPSTORE_GLOBAL:
                if (selectedType == GameServiceManager.GameServiceType.None || selectedType == GameServiceManager.GameServiceType.GameCenter)
                {
                    _gameServiceConnected[(int)GameServiceManager.GameServiceType.GameCenter] = false;
                    GameServiceManager.instance.Connect(GameServiceManager.GameServiceType.GameCenter, GameServiceConnected);
                }
                if (selectedType == GameServiceManager.GameServiceType.None || selectedType == GameServiceManager.GameServiceType.Facebook)
                {
                    _gameServiceConnected[(int)GameServiceManager.GameServiceType.Facebook] = false;
                    GameServiceManager.instance.AutoConnect(GameServiceManager.GameServiceType.Facebook, false, GameServiceConnected);
                }
                break;
            case JWWW.MyIni.MarketType.GOOGLE_GLOBAL:
                if (selectedType == GameServiceManager.GameServiceType.None || selectedType == GameServiceManager.GameServiceType.GooglePlay)
                {
                    _gameServiceConnected[(int)GameServiceManager.GameServiceType.GooglePlay] = false;
                    GameServiceManager.instance.Connect(GameServiceManager.GameServiceType.GooglePlay, GameServiceConnected);
                }
                if (selectedType == GameServiceManager.GameServiceType.None || selectedType == GameServiceManager.GameServiceType.Facebook)
                {
                    _gameServiceConnected[(int)GameServiceManager.GameServiceType.Facebook] = false;
                    GameServiceManager.instance.AutoConnect(GameServiceManager.GameServiceType.Facebook, false, GameServiceConnected);
                }

                break;
        }

        if (selectedType != GameServiceManager.GameServiceType.None)
        {
            // Counts down by frame time, so the limit is about 30 seconds of real time whatever
            // the frame rate. When it runs out the coroutine just ends, and callers check
            // authentication themselves.
            float waitingTimer = MAX_WAIT_SECOND_FOR_SERVICE_LOGIN;
            while (!_gameServiceConnected[(int)selectedType])
            {
                yield return 0;
                waitingTimer -= Time.deltaTime;
                if(waitingTimer <= 0.0f)
                {
                    yield break;
                }
            }
        }
    }

    /// <summary>
    /// Connect callback. It marks the service's flag true whether or not the connect succeeded, so
    /// waiters move on and check authentication separately. If the manager is already gone it
    /// returns early and leaves the flag false.
    /// </summary>
    void GameServiceConnected(bool success, GameServiceManager.GameServiceType connectedType)
    {
        if (GameServiceManager.instance == null) return;

        if (success)
        {
            string playerId = GameServiceManager.instance.GetPlayerId(connectedType);
            string playerName = GameServiceManager.instance.GetPlayerName(connectedType);
        }

        _gameServiceConnected[(int)connectedType] = true;
    }

    /// <summary>
    /// 계정연동 해주는 곳
    /// </summary>
    public IEnumerator RequestIntegrateGID(GameServiceManager.GameServiceType type, JWWW.DelegateCallbackDictionary callback)
    {
        while (!_loginSucceeded)
        {
            yield return 0;
        }

        string playerId = string.Empty;
        // Polls every frame without a timeout, so this waits as long as the service never returns
        // a player ID.
        while (string.IsNullOrEmpty(playerId))
        {
            playerId = GameServiceManager.instance.GetPlayerId(type);
            yield return 0;
        }

        yield return StartCoroutine(GameServiceManager.instance.RequestVerificationInformation(type));
        Dictionary<string, object> verificationInfo = GameServiceManager.instance.GetVerificationInformation(type);

        if (verificationInfo == null)
        {
            instance.ShowGameServiceLoginFailPopup(type, "0x010");
            yield break;
        }
        
        string playerName = GameServiceManager.instance.GetPlayerName(type);
        
        if (GameServiceManager.instance.GetCurrentIntegratedServiceID(type) != playerId)
        {
            Dictionary<string, object> integrateDic = new Dictionary<string, object>();
            integrateDic.Add("gid", _guestId);
            integrateDic.Add("provider", GameServiceManager.GetGameServiceNameString(type));
            integrateDic.Add("playerId", playerId);
            integrateDic.Add("displayName", playerName);
            integrateDic.Add("params", verificationInfo);
            
            NetworkManager.instance.RequestIntegrateGID(callback, integrateDic);
        }
		else if (callback != null)
		{
			callback(ServerErrorType.Succeed, null);
		}
    }

    /// <summary>
    /// Handles the link response. A returned gid equal to the local guest ID means the link belongs
    /// to this account. A different gid means another account already owns the identity, so a popup
    /// offers to load that account and the method returns. Otherwise the linked state is rebuilt
    /// from provider and playerId.
    /// </summary>
    public void ResponseIntegrateGID(ServerErrorType errorType, Dictionary<string, object> data)
    {
		// An access-token error signs out of Facebook and shows a five-second message. Processing
		// then stops at the check below, because the error is not Succeed.
		if(errorType == ServerErrorType.AccessTokenError)
		{
			GameServiceManager.instance.Disconnect(GameServiceManager.GameServiceType.Facebook, (bool success, GameServiceManager.GameServiceType type) =>
			{
				NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ServerError_AccessTokenError), 5.0f);
			});
		}

		if (errorType != ServerErrorType.Succeed || data == null)
		{
			return;
		}

		if (data.ContainsKey("gid") == true)
		{
			string gid = data.GetString("gid");
			if (gid == _guestId)
			{
				_integrationOK = true;
			}
			else
			{
				// The variable named playerLevel holds the other account's nickname. Town level
				// and trophy are read but not used in the text.
				string playerLevel = string.Empty;
				int userLevel = 0;
				int townLevel = 0;
				int trophy = 0;
				
				if (data.ContainsKey("beforeUserData"))
				{
					Dictionary<string, object> beforeUserData = data.GetObject("beforeUserData") as Dictionary<string, object>;
					playerLevel = beforeUserData.GetString("nickname");
					userLevel = beforeUserData.GetInt("level");
					townLevel = beforeUserData.GetInt("townhallLevel");
					trophy = beforeUserData.GetInt("trophy");
					
					string desc = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GameCenterNoticePopup_OtherViligeDesc), playerLevel, userLevel);
					// Reads _integrationOK as it stood before this response. The extra
					// connect-option line is added only when the current account is not linked
					// yet.
					if (!_integrationOK)
					{
						desc = desc + "\n" + LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GameCenterNoticePopup_ConnectOptionDesc);
					}
					var initArguments = new SystemTwoButtonPopup.InitArguments()
					{
						titleText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GameCenter_title),
						descText = desc,
						resourceType = BasePopup.ResourceType.NONE,
						firstButtonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GameCenter_Load),
						firstButtonClickHandler = ReloadWithNewGID,
						firstButtonArg = gid,
						
						secondButtonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GameCenter_Cancel),
						secondButtonClickHandler = (arg) =>
						{
							PopupManager.instance.Dequeue();
						},
					};
					PopupManager.instance.Enqueue<SystemTwoButtonPopup>(initArguments, BasePopup.PopupType.SYSTEM);
				}
				else
				{
					var initArguments = new SystemTwoButtonPopup.InitArguments()
					{
						titleText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GameCenter_title),
						descText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GameCenterNoticePopup_NewAccountDesc),
						resourceType = BasePopup.ResourceType.NONE,
						firstButtonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GameCenter_Load),
						firstButtonClickHandler = ReloadWithNewGID,
						firstButtonArg = gid,
						
						secondButtonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GameCenter_Cancel),
						secondButtonClickHandler = (arg) =>
						{
							PopupManager.instance.Dequeue();
						},
					};
					PopupManager.instance.Enqueue<SystemTwoButtonPopup>(initArguments, BasePopup.PopupType.SYSTEM);
				}
				return;
			}
		}

		if (data.ContainsKey("uid"))
		{
			int uid = data.GetInt("uid");
		}

		// The flag is recomputed here from provider and playerId. The true value set above for a
		// matching gid is therefore replaced by whatever SetIntegrated returns.
		_integrationOK = false;
		if (data.ContainsKey("provider"))
		{
			string provider = data.GetString("provider");
			if (string.IsNullOrEmpty(provider) == false && data.ContainsKey("playerId"))
			{
				string integratedID = data.GetString("playerId");
				GameServiceManager.GameServiceType type = GameServiceManager.GetGameServiceType(provider);
				_integrationOK = _integrationOK || GameServiceManager.instance.SetIntegrated(type, integratedID);
			}
		}
    }

    /// <summary>
    /// 계정연동 해제하는 부분(로그인 상태가 아니면 안보내진다.)
    /// </summary>
    public IEnumerator RequestDetach(GameServiceManager.GameServiceType type, JWWW.DelegateCallbackDictionary callback)
    {
        while (!_loginSucceeded)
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
    /// On success the linked state and the service's list of linked IDs are cleared. Errors leave
    /// both unchanged.
    /// </summary>
    public void ResponseDetach(ServerErrorType errorType, Dictionary<string, object> data)
    {
        if (errorType == ServerErrorType.Succeed)
        {
            _integrationOK = false;
            GameServiceManager.instance.InitializeIntegratedList();
        }
    }

    /// <summary>
    /// Resolves the gid for a service identity. It waits for the connect flag, reconnects if the
    /// service is not authenticated, polls up to 30 seconds for a player ID, fetches verification
    /// data, and asks the server to find the gid. A guest choice skips all of this and clears the
    /// waiting flag at once.
    /// </summary>
    public IEnumerator RequestGidFromGameServiceID(GameServiceManager.GameServiceType type)
    {
        // Stored before any checks, so GetLoginData and InitStepLogIn later know which service was
        // chosen, even after a failure.
        _selectedServiceType = type;

        if (type == GameServiceManager.GameServiceType.None)
        {
            NguiController.instance.skipHideProgressDialog = false;
            NguiController.instance.HideProgressDialog();
            _waitingForGidFromServer = false;
            yield break;
        }

        // No timeout here. It relies on ConnectToGameService having set each unused service's flag
        // and on the connect callback setting the used ones.
        while (!_gameServiceConnected[(int) type])
        {
            yield return 0;
        }

        if (GameServiceManager.instance.GetAuthenticated(type) == false)
        {
            yield return StartCoroutine(ConnectToGameService(type));

            if (GameServiceManager.instance.GetAuthenticated(type) == false)
            {
                NguiController.instance.skipHideProgressDialog = false;
                NguiController.instance.HideProgressDialog();
                _waitingForGidFromServer = false;
                ShowGameServiceLoginFailPopup(type, "0x004");
                yield break;
            }
        }

        float waitingTimer = MAX_WAIT_SECOND_FOR_SERVICE_LOGIN;
        string playerId = string.Empty;
        // The timer is checked before each poll. With 30 seconds at about 60 frames per second,
        // that gives roughly 1800 polls before the failure popup appears.
        while (string.IsNullOrEmpty(playerId))
        {
            waitingTimer -= Time.deltaTime;
            if (waitingTimer <= 0.0f)
            {
                NguiController.instance.skipHideProgressDialog = false;
                NguiController.instance.HideProgressDialog();
                _waitingForGidFromServer = false;
                ShowGameServiceLoginFailPopup(type, "0x005");
                yield break;
            }

            playerId = GameServiceManager.instance.GetPlayerId(type);
            yield return 0;
        }

        yield return StartCoroutine(GameServiceManager.instance.RequestVerificationInformation(type));
        Dictionary<string, object> verificationInfo = GameServiceManager.instance.GetVerificationInformation(type);

        if (verificationInfo == null)
        {
            instance.ShowGameServiceLoginFailPopup(type, "0x011");
            yield break;
        }


        string playerName = GameServiceManager.instance.GetPlayerName(type);

        Dictionary<string, object> requestBody = new Dictionary<string, object>();
        requestBody["market"] = market;
        requestBody.Add("displayName", playerName);
        requestBody.Add("playerId", playerId);
        requestBody.Add("provider", GameServiceManager.GetGameServiceNameString(type));
        requestBody.Add("params", verificationInfo);
        NetworkManager.instance.RequestFindGID(ResponseGidFromGameServiceID, requestBody);
    }

	/// <summary>
	/// On success it saves the returned gid as the guest ID. Other errors only fall through to
	/// clear the waiting flag and hide the dialog, so WaitForGameServiceLogin decides the next
	/// move.
	/// </summary>
	private void ResponseGidFromGameServiceID(ServerErrorType errorType, Dictionary<string, object> data)
    {
        if (errorType == ServerErrorType.Succeed)
        {
            if (data != null)
            {
                string gid = data.GetString("gid");
                _guestId = gid;

                SaveGuestID();
            }
		}
		else 
		{
			// An access-token error signs out of Facebook and reloads the scene. It returns
			// without clearing the waiting flag, because the reload ends the wait.
			if(errorType == ServerErrorType.AccessTokenError)
			{
                NguiController.instance.skipHideProgressDialog = false;
                NguiController.instance.HideProgressDialog();
				GameServiceManager.instance.Disconnect(GameServiceManager.GameServiceType.Facebook, (bool success, GameServiceManager.GameServiceType type) =>
				{
                    instance.Reload();
                });
                return;
            }
            if (data != null)
            {
                string errorString = data.GetString("error");
            }
        }

        _waitingForGidFromServer = false;

        NguiController.instance.skipHideProgressDialog = false;
        NguiController.instance.HideProgressDialog();
    }

    /// <summary>
    /// On these markets, logging out signs out of Facebook and then reloads with an empty guest ID.
    /// That erases the saved ID, so the next startup shows the login window again.
    /// </summary>
    public void DidLogout(bool result, string error)
    {
        switch (JWWW.instance.myIni.marketType)
        {
            case JWWW.MyIni.MarketType.EDITOR:
            case JWWW.MyIni.MarketType.APPSTORE_GLOBAL:
            case JWWW.MyIni.MarketType.GOOGLE_GLOBAL:
            {
                GameServiceManager.instance.Disconnect(GameServiceManager.GameServiceType.Facebook, (bool success, GameServiceManager.GameServiceType type) =>
                {
                    ReloadWithNewGID(string.Empty);
                });
            }
                break;
        }
    }

    /// <summary>
    /// Handles the Escape key, which is the back button on Android, by offering it to each layer in
    /// turn: popups, then the tooltip, then windows. Only when none of them handles it does the
    /// registered back action run or the quit confirmation open.
    /// </summary>
    void LateUpdate()
    {
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            if (PopupManager.instance != null)
            {
                bool eventProcessed = PopupManager.instance.OnCloseButtonPressed();

                if (!eventProcessed && Tooltip.instance != null)
                {
                    eventProcessed = Tooltip.instance.OnClickAnywhere();
                }

                if (!eventProcessed)
                {
                    if (WindowManager.instance != null)
                    {
                        eventProcessed = WindowManager.instance.OnCloseButtonPressed();
                    }

                    if (!eventProcessed)
                    {
                        if (backButtonAction != null && myPlayerDataManager != null && myPlayerDataManager.isTutorialComplete == true)
                        {
                            backButtonAction();
                        }
                        else
                        {
                            var initArguments = new SystemTwoButtonPopup.InitArguments()
                            {
                                titleText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.QuitPopup_Title),
                                descText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.QuitPopup_Desc),
                                resourceType = BasePopup.ResourceType.NONE,
                                firstButtonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.QuitPopup_Quit),
                                firstButtonClickHandler = QuitRightNow,
                                secondButtonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Popup_Cancel),
                                secondButtonClickHandler = CancelQuitRightNow,
                            };
                            PopupManager.instance.Enqueue<SystemTwoButtonPopup>(initArguments, BasePopup.PopupType.SYSTEM);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Drops the controller references and sets finishing before clearing the static instance, so
    /// later InitNextStep calls stop at once.
    /// </summary>
    void OnDestroy()
    {
        _quarterMapSubController = null;
        _trainingController = null;
        _attackController = null;
        _buildController = null;
        _townEditController = null;
        _guildEditController = null;
        _defenseMissionController = null;
        _tutorialController = null;
        _visitController = null;
        _replayController = null;
        _guildController = null;
        _guildAttackController = null;
        _guildWarController = null;
        _replayGuildAttackController = null;
        _guideSubController = null;
        _hintSubController = null;

        finishing = true;
        instance = null;
    }

    /// <summary>
    /// Runs the save work only if the app is quitting without having been paused first, because
    /// OnApplicationPause(true) has already done the same work. Either the tutorial must be
    /// complete or the tutorial-skip setting on.
    /// </summary>
    void OnApplicationQuit()
    {
        if (_pauseState == false)
        {
            if (myPlayerDataManager.isTutorialComplete || Settings.instance.renriVoSettings.skipTutorial)
            {
                Settings.instance.AddNotifications();
                // The argument list matches the one used on pause. The REVIEW_BUTTON_CLICK flag is
                // then reset so that a pending review reward is not claimed on the next pause.
                myPlayerDataManager.SyncActionLogData(null, true, false, true);

                PlayerPrefs.SetInt("REVIEW_BUTTON_CLICK", 0);
                PlayerPrefs.Save();

                if (myPlayerDataManager != null && myPlayerDataManager.playerData != null &&
                    myPlayerDataManager.playerData.basicData != null && myPlayerDataManager.playerData.bgData != null)
                {
                    string nickname = myPlayerDataManager.playerData.basicData.nickname;
                    int level = myPlayerDataManager.playerData.basicData.level;
                    int trophy = myPlayerDataManager.playerData.basicData.trophy;
                    string guildName = string.Empty;
                    // A guild name is sent only when the guild uid is positive. Otherwise an empty
                    // string goes out.
                    if (myPlayerDataManager.playerData.basicData.guildUid > 0)
                        guildName = myPlayerDataManager.playerData.basicData.guildName;

                    int gold = myPlayerDataManager.playerData.bgData.totalGold;
                    int nectar = myPlayerDataManager.playerData.bgData.totalNectar;
                    int gem = myPlayerDataManager.playerData.basicData.gem;

                    if (UnityPluginManager.instance != null)
                        UnityPluginManager.instance.SendUserInfoToSmartBulletin(nickname, level, trophy, guildName
                            , gold, nectar, gem);
                }
            }
        }
    }

    void OnApplicationFocus(bool focusStatus)
    {
    }

    /// <summary>
    /// On pause it claims a pending review reward, schedules notifications, syncs the action log
    /// outside LOADING mode and sends the player summary. On resume it hides any leftover progress
    /// dialog and reloads settings.
    /// </summary>
    void OnApplicationPause(bool pauseStatus)
    {
        _pauseState = pauseStatus;

        if (pauseStatus) 
        {
            if (myPlayerDataManager != null && Settings.instance.renriVoSettings != null)
            {
                if (myPlayerDataManager.isTutorialComplete || Settings.instance.renriVoSettings.skipTutorial)
                {
                    int reviewButtonClick = PlayerPrefs.GetInt("REVIEW_BUTTON_CLICK");

                    // A positive REVIEW_BUTTON_CLICK value means the review button was pressed
                    // before the app left the foreground. The reward is requested once, and the
                    // key is reset to 0 below.
                    if (reviewButtonClick > 0)
                    {
                        NetworkManager.instance.RequestActionLogReviewReward();
                        NguiController.instance.buildHud.GetComponent<BuildHud>().CheckInboxCount();
                        instance.myPlayerDataManager.playerData.basicData.isReviewed = true;

                        PopupManager.instance.ShowReviewAfterPopup();

                        PlayerPrefs.SetInt("REVIEW_BUTTON_CLICK", 0);
                        PlayerPrefs.Save();
                    }

                    // Skipped during LOADING, when the player data has not been read yet.
                    if (_gameMode != GameModeType.LOADING)
                    {
                        Settings.instance.AddNotifications();
                        myPlayerDataManager.SyncActionLogData(null, true, false, true);
                    }

                    if (myPlayerDataManager != null && myPlayerDataManager.playerData != null &&
                        myPlayerDataManager.playerData.basicData != null && myPlayerDataManager.playerData.bgData != null)
                    {
                        string nickname = myPlayerDataManager.playerData.basicData.nickname;
                        int level = myPlayerDataManager.playerData.basicData.level;
                        int trophy = myPlayerDataManager.playerData.basicData.trophy;
                        string guildName = string.Empty;
                        if (myPlayerDataManager.playerData.basicData.guildUid > 0)
                            guildName = myPlayerDataManager.playerData.basicData.guildName;

                        int gold = myPlayerDataManager.playerData.bgData.totalGold;
                        int nectar = myPlayerDataManager.playerData.bgData.totalNectar;
                        int gem = myPlayerDataManager.playerData.basicData.gem;

                        if (UnityPluginManager.instance != null)
                            UnityPluginManager.instance.SendUserInfoToSmartBulletin(nickname, level, trophy, guildName
                                , gold, nectar, gem);
                    }
                }
            }
        }
        else
        {
			if (NguiController.instance != null)
				NguiController.instance.HideProgressDialog();

            Settings.instance.Load();
        }
    }

    void InitStepGetServerMessage()
    {
        JWWW.instance.serverMessage.GetServerMessage(DidInitStepGetServerMessage);
    }

    /// <summary>
    /// Routes the server-status result. ONLIVE goes on to alarm and standby checks. An update
    /// result shows the update flow. An error result offers a reload. A maintenance result shows
    /// the check popup. Only the ONLIVE and recommended-update paths can reach
    /// DidInitStepGetSystemMessage and release Start.
    /// </summary>
    void DidInitStepGetServerMessage(string errorMsg = null)
    {
        switch (JWWW.instance.serverMessage.systemMessageResult)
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
            default :
                break;
        }
    }
    
    /// <summary>
    /// Starts the status request, then yields each frame until DidInitStepGetSystemMessage sets the
    /// done flag.
    /// </summary>
    IEnumerator GetServerMessage()
    {
        InitStepGetServerMessage();

        while (_isSystemMessageStepDone == false)
        {
            yield return null;
        }
    }


    /// <summary>
    /// A connection status of 2 starts the download with no prompt. Any other status first asks the
    /// player with a yes/no popup, and choosing no quits the app.
    /// </summary>
    void InitStepShowAskPopup()
    {
        switch (RenriVo.Base.RenriVoUtility.GetConnectionStatus())
        {
            case 2: 
                DidInitStepShowAskPopup(null);
                break;
            default: 
                PopupManager.instance.ShowMessageYesNo(LocalizationSystem.LocalizationType.MainDownloadAskPopup_Title, LocalizationSystem.LocalizationType.MainDownloadAskPopup_Desc, DidInitStepShowAskPopup, QuitRightNow, BasePopup.PopupType.SYSTEM);
                break;
        }
    }
    void DidInitStepShowAskPopup(object arg)
    {
        JWWW.instance.assetBundleDownloader.Download(DidAssetBundlesDownload);
    }

    /// <summary>
    /// Resets the downloader each time, so every retry starts clean. When assets are disabled it
    /// skips the network and goes straight to the completion handler with null. In that case the
    /// downloading flag is never set, and DownloadAssetBundle returns at once.
    /// </summary>
    void InitStepAssetBundle()
    {
        JWWW.instance.assetBundleDownloader.Reset();
        if (JWWW.instance.myIni.downloadAssets)
        {
            _isAssetBundleDownloading = true;

            Dictionary<string, object> requestBody = new Dictionary<string, object>();
            requestBody.Add("uid", JWWW.instance.uid);
            requestBody.Add("sid", JWWW.instance.sid);
            // Only the App Store market reports "iOS". Every other market, the editor included,
            // asks for the Android bundles.
            requestBody.Add("buildType", JWWW.instance.myIni.marketType == JWWW.MyIni.MarketType.APPSTORE_GLOBAL ? "iOS" : "Android");
            requestBody.Add("version", JWWW.instance.myIni.bundleVersion);

            NetworkManager.instance.RequestResourceInfo(DidInitStepResourceInfo, requestBody);

            if (Settings.instance.music && AudioController.IsValidAudioID("LoadingBGM"))
            {
                AudioController.PlayMusic("LoadingBGM", Settings.instance.musicVolume);
            }
        }
        else
        {
            DidAssetBundlesDownload(null);
        }
    }

    /// <summary>
    /// Keeps the loading bar in step with the downloader until the download chain clears
    /// _isAssetBundleDownloading. Each error popup reruns InitStepAssetBundle, which sets the flag
    /// again, so this loop keeps waiting across retries.
    /// </summary>
    IEnumerator DownloadAssetBundle()
    {
        InitStepAssetBundle();
        float progress = 0f;
        int percent = 0;
        string fileCountTxt = string.Empty;
        string desc = string.Empty;

        while (_isAssetBundleDownloading)
        {
            if (_countToDownload <= 0)
            {
                        yield return StartCoroutine(NguiController.instance.SetLoadingProgress(0f, LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.AssetBundleLoadingMessage_LoadingResource)));
                }
                else if (JWWW.instance.assetBundleDownloader.GetDownloadingAssetBundleItemsCount() > 0)
                {
                    progress = JWWW.instance.assetBundleDownloader.GetCurrentProgress();
                    // Progress is a fraction between 0 and 1 scaled to a whole percent. For
                    // example, 0.456 becomes 45.
                    percent = (int)(progress * 100.0f);
                    fileCountTxt = JWWW.instance.assetBundleDownloader.GetDownloadToString();
                    // Bytes are converted to megabytes. For example, 52428800 bytes gives 50.0,
                    // and at progress 0.456 the label reads "(22.8MB / 50.0MB)".
                    float sizeToDownload = JWWW.instance.assetBundleDownloader.GetSizeOfDownloadingAssetBundle() / (1024.0f * 1024.0f);

                    // Bundles loaded from local storage show only the file count with the loading
                    // text. Remote ones also show the downloaded and total size.
                    if (JWWW.instance.assetBundleDownloader.IsCurrentLoadingInLocal() == true)
                        desc = string.Format("[{0}] {1}", fileCountTxt, LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.AssetBundleLoadingMessage_LoadingResource));
                    else
                        desc = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.AssetBundleLoadingMessage_DownloadingResource), fileCountTxt) + string.Format(" ({0:F1}MB / {1:F1}MB)", sizeToDownload * progress, sizeToDownload);

                    yield return StartCoroutine(NguiController.instance.SetLoadingProgress((float)percent, desc));
                }
                else
                {
                    yield return null;
                }
            }
        }

        /// <summary>
        /// Gets the descriptor URL from the resource-info response and starts the download. A
        /// missing or bad URL shows an error popup marked [0] whose button retries the whole step.
        /// A non-success error does nothing here, and the downloading flag stays set.
        /// </summary>
        void DidInitStepResourceInfo(ServerErrorType errorType, Dictionary<string, object> dic)
        {
            if (errorType == ServerErrorType.Succeed)
            {
                try
                {
                    string url = dic.GetString("url").Trim();
                    StartCoroutine(CR_DownloadAssetBundles(url));
                }
                catch (System.Exception ex)
                {
                    PopupManager.instance.ShowMessageOK(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ServerError_Title), "[0]" + LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.AssetBundleErrorMessage_InfoError) + " " + ex.Message,

                        arg =>
                        {
                            InitStepAssetBundle();
                        }, BasePopup.PopupType.SYSTEM);
                }
            }
        }

        /// <summary>
        /// Downloads the resource version descriptor and hands its bundle list to the downloader,
        /// with the descriptor's folder as the base URL. A URL configured in the ini file replaces
        /// the one from the server.
        /// </summary>
        IEnumerator CR_DownloadAssetBundles(string rvdUrl)
        {
            if (!string.IsNullOrEmpty(JWWW.instance.myIni.assetRVDUrl))
            {
                rvdUrl = JWWW.instance.myIni.assetRVDUrl;
            }

            string baseUrl = string.Empty;
            WWW rvdDownloader = null;
            try
            {
                // Keeps everything before the last slash. For example, "cdn/v1/list.rvd" gives the
                // base "cdn/v1". A URL with no slash makes Substring throw, and the catch below
                // shows the [1] error with a retry.
                baseUrl = rvdUrl.Substring(0, rvdUrl.LastIndexOf('/'));
                rvdDownloader = new WWW(rvdUrl);
            }
            catch (System.Exception ex)
            {
                PopupManager.instance.ShowMessageOK(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ServerError_Title), "[1]" + LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.AssetBundleErrorMessage_InfoError) + " " + ex.Message,
                    arg =>
                    {
                        InitStepAssetBundle();
                    }, BasePopup.PopupType.SYSTEM);

                rvdDownloader = null;
            }

            if (rvdDownloader != null)
                yield return rvdDownloader;
            else
                yield break;

            try
            {
                ResourceVersionDescriptor rvd = new ResourceVersionDescriptor(rvdDownloader.text);

                // The raw download is disposed once it has been parsed into the descriptor and is
                // not needed any more.
                rvdDownloader.Dispose();
                rvdDownloader = null;

                JWWW.instance.assetBundleDownloader.SetAssetBundleList(rvd, baseUrl);
                JWWW.instance.assetBundleDownloader.CheckDownloadInfo(DidAssetBundlesDownloadInfo);
            }
            catch (Exception ex)
            {
                PopupManager.instance.ShowMessageOK(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ServerError_Title), "[2]" + LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.AssetBundleErrorMessage_InfoError) + " " + ex.Message,
                    arg =>
                    {
                        InitStepAssetBundle();
                    }, BasePopup.PopupType.SYSTEM);
            }
        }

        /// <summary>
        /// Stores how many bundles must be fetched. When the count is positive the player may be
        /// asked first. When it is zero the downloader runs straight away to load what it already
        /// has.
        /// </summary>
        void DidAssetBundlesDownloadInfo(JWWW.AssetBundleDownloader downloader)
        {
            _countToDownload = downloader.countToDownload;

            if (downloader.countToDownload > 0)
            {
                InitStepShowAskPopup();
            }
            else
            {
                JWWW.instance.assetBundleDownloader.Download(DidAssetBundlesDownload);
            }
        }

        /// <summary>
        /// Adds each downloaded bundle to the resource manager. Non-scene bundles are also
        /// registered for asset lookups, and scene bundles are only added. Any exception shows a
        /// download error whose button retries the whole step.
        /// </summary>
        void DidAssetBundlesDownload(JWWW.AssetBundleDownloader downloader)
        {
            try
            {
                if (downloader != null)
                {
                    foreach (var item in downloader.assetBundles.Values)
                    {
                        // Items without a WWW result are skipped, so a bundle that produced
                        // nothing is not added.
                        if (item.wwwItem != null)
                        {
                            AssetBundle ab = item.wwwItem.objDownloaded as AssetBundle;
                            ResourceManager.instance.AddAssetBundle(item.name, ab, item.url, item.version);
                            if (!item.isScene)
                                ResourceManager.instance.RegisterAssetBundle(item.name, ab);
                        }
                    }
                }

                StartCoroutine(CR_LoadResourcesAfterDownload());
            }
            catch (System.Exception)
            {
                PopupManager.instance.ShowMessageOK(LocalizationSystem.LocalizationType.ServerError_Title, LocalizationSystem.LocalizationType.AssetBundleErrorMessage_DownloadError,
                    obj => { InitStepAssetBundle(); }, BasePopup.PopupType.SYSTEM);
            }
        }

        /// <summary>
        /// 전부 다운로드 되고 나서 해줄 부분
        /// </summary>
        IEnumerator CR_LoadResourcesAfterDownload()
        {
            ResourceManager.instance.SetAtlas();
            ResourceManager.instance.SetFonts();

            quarterMapSubController.LoadBgIslandMaterials();

            TableManager.instance.AddTable<ConfigDataTable>();
			TableManager.instance.AddTable<GuildWarConfigDataTable>();
			TableManager.instance.AddTable<LoadingTipTable>();
            TableManager.instance.AddTable<LocalizationSystem.LocalizationTable>();

            NguiController.instance.CreateScreenshotUi();
            NguiController.instance.HideProgressDialog();

            yield return StartCoroutine(NguiController.instance.SetLoadingProgress(5f, LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.MainLoadingMessage_Login)));

            // Cleared last, after the progress update, so Start moves on only once every resource
            // above has been loaded.
            _isAssetBundleDownloading = false;
        }

        /// <summary>
        /// Creates the two data managers and initializes every required controller. It runs once,
        /// from Awake.
        /// </summary>
        void InitComponent()
        {
            _myPlayerDataManager = new MyPlayerDataManager();
            _guildDataManager = new GuildDataManager();
            _quarterMapSubController = GetComponent<QuarterMapSubController>();
            _quarterMapSubController.Init();
            _trainingController = GetComponent<TrainingController>();
            _trainingController.Init();
            _attackController = GetComponent<AttackController>();
            _attackController.Init();
            _buildController = GetComponent<BuildController>();
            _buildController.Init();
            _townEditController = GetComponent<EditController>();
            _townEditController.Init();
            _guildEditController = GetComponent<GuildEditController>();
            _guildEditController.Init();
            _defenseMissionController = GetComponent<DefenseMissionController>();
            _defenseMissionController.Init();
            _tutorialController = GetComponent<TutorialController>();
            _tutorialController.Init();
            _visitController = GetComponent<VisitController>();
            _visitController.Init();
            _replayController = GetComponent<ReplayController>();
            _replayController.Init();
            _guildController = GetComponent<GuildController>();
            _guildController.Init();
            _guideSubController = GetComponent<GuideSubController>();
            _guideSubController.Init();
            _hintSubController = GetComponent<HintSubController>();
            _hintSubController.Init();
            _guildAttackController = GetComponent<GuildAttackController>();
            _guildAttackController.Init();
            _guildWarController = GetComponent<GuildWarController>();
            _guildWarController.Init();
            _replayGuildAttackController = GetComponent<ReplayGuildAttackController>();
            _replayGuildAttackController.Init();
            JCurve.Init(); // 이동곡선 초기화
        }

        /// <summary>
        /// Finds the first step after the highest step whose completion count equals its
        /// requirement, and starts that step if it is beyond the current one. For example, with
        /// LOGIN and TABLES done, nStep is 2 and GET_USER_DATA starts. Calling this again before
        /// that step completes does nothing, because _currentStep already equals 2.
        /// </summary>
        public IEnumerator InitNextStep()
        {
            if (finishing) yield break;

            _numInitStepHavetoCompleteCount[(int)InitStepType.LOGIN] = 1;
            _numInitStepHavetoCompleteCount[(int)InitStepType.TABLES] = 1;
            _numInitStepHavetoCompleteCount[(int)InitStepType.GET_USER_DATA] = 1;
            _numInitStepHavetoCompleteCount[(int)InitStepType.LOADING_UI] = 1;

            int nStep = 0;
            // Walks from LOGIN up to, but not including, LAST_STEP. With the four steps done,
            // nStep becomes 4, which is LAST_STEP.
            for (InitStepType type = InitStepType.LOGIN; type < InitStepType.LAST_STEP; ++type)
            {
                if (_numInitStepCompleteCount[(int)type] == _numInitStepHavetoCompleteCount[(int)type])
                {
                    nStep = (int)type + 1;
                }
            }

            // This guard is what lets CheckedActionLog and the completion callbacks call in at any
            // time without starting a step twice.
            if (_currentStep < nStep)
            {
                _currentStep = nStep;

                switch ((InitStepType)_currentStep)
                {
                    case InitStepType.LOGIN:
                        StartCoroutine(NguiController.instance.SetLoadingProgress(10f, LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.MainLoadingMessage_Login)));
                        StartCoroutine(InitStepLogIn());
                        break;
                    case InitStepType.TABLES:
                        StartCoroutine(NguiController.instance.SetLoadingProgress(20f, LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.MainLoadingMessage_ConfirmData)));
                        InitStepTables();
                        break;
                    case InitStepType.GET_USER_DATA:
                        StartCoroutine(NguiController.instance.SetLoadingProgress(30f, LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.MainLoadingMessage_GetUserData)));
                        InitStepGetUserInfo();
                        break;
                    case InitStepType.LOADING_UI:
                        StartCoroutine(NguiController.instance.SetLoadingProgress(40f, LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.MainLoadingMessage_GetUserData)));
                        StartCoroutine(InitStepLoadingUi());
                        break;
                    case InitStepType.LAST_STEP:
                        StartCoroutine(NguiController.instance.SetLoadingProgress(50f, LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.MainLoadingMessage_GetUserData)));
                        InitStepFinishStep();
                        break;
                }
            }
        }

        /// <summary>
        /// Re-checks the step chain. It starts a step only when a new step has been completed.
        /// </summary>
        public void CheckedActionLog()
        {
            StartCoroutine(InitNextStep());
        }

        /// <summary>
        /// Builds the login request body from the market, uid, saved guest ID, push token, version
        /// and device details. When no guest ID is saved and a service was chosen, it also attaches
        /// that service's identity and verification data with integrate set to 1, so the server can
        /// create or link the account.
        /// </summary>
        public Dictionary<string, object> GetLoginData()
        {
            Dictionary<string, object> dataDic = new Dictionary<string, object>();
            dataDic.Add("market", market);
            dataDic.Add("uid", instance.myPlayerDataManager.userId);
            dataDic.Add("service", provider);
            // Reloads from PlayerPrefs so that the gid matches what was last saved, including a
            // debug override.
            LoadGuestID();

            dataDic.Add("gid", _guestId);

            dataDic.Add("device_token", UnityPluginManager.instance.pushToken);

            Dictionary<string, object> verificationInfo = GameServiceManager.instance.GetVerificationInformation(_selectedServiceType);

            if (string.IsNullOrEmpty(_guestId))
            {
                if (_selectedServiceType != GameServiceManager.GameServiceType.None)
                {
                    dataDic.Add("provider", GameServiceManager.GetGameServiceNameString(_selectedServiceType));
                    dataDic.Add("integrate", 1);
                    dataDic.Add("playerId", GameServiceManager.instance.GetPlayerId(_selectedServiceType));
                    dataDic.Add("displayName", GameServiceManager.instance.GetPlayerName(_selectedServiceType));
                    dataDic.Add("params", verificationInfo);
                }
            }

            dataDic.Add("version", JWWW.instance.myIni.bundleVersion);

            string timeZoneName = GetTimeZoneInfo();

            Dictionary<string, object> deviceInfoDic = new Dictionary<string, object>();
            // Only whole hours of the offset are sent. For example, an offset of +05:30 sends 5
            // and -03:30 sends -3.
            TimeSpan timeSpan = System.TimeZone.CurrentTimeZone.GetUtcOffset(System.DateTime.Now);
            deviceInfoDic.Add("utc_offset", timeSpan.Hours);
            deviceInfoDic.Add("timezone_name", timeZoneName);
            string os_type = "unknown";

			// Overwrites the "unknown" default, so os_type is "android" on every platform.
			os_type = "android";
            deviceInfoDic.Add("os_type", os_type);

            deviceInfoDic.Add("os_version", SystemInfo.operatingSystem);
            deviceInfoDic.Add("device_model", SystemInfo.deviceModel);
            deviceInfoDic.Add("carrier", "unknown테스트");
            deviceInfoDic.Add("language", LocalizationSystem.LocalizationTable.instance.languageCode.ToString());
            deviceInfoDic.Add("deviceID", SystemInfo.deviceUniqueIdentifier);

            // The signature hash is attached only on Android. Login errors AuthInvalidHash and
            // AuthNotFIndHash make DidInitStepLogIn quit the app.
            if (Application.platform == RuntimePlatform.Android)
            {
                string hash = ProtectApp.GetApkSignatureHashString();
                dataDic.Add("h", hash);
            }

            dataDic.Add("device_info", deviceInfoDic);

            return dataDic;
        }

        public void AccountLinked(JWWW.DelegateCallback<bool> callbackFunction)
        {
            StartCoroutine(AccountLinked_Coroutine(callbackFunction));
        }

        /// <summary>
        /// Waits one frame and refreshes the chosen service's verification data. It then sends the
        /// full login data as an account-linked request. Missing verification shows the failure
        /// popup, whose button clears the guest ID and reloads.
        /// </summary>
        IEnumerator AccountLinked_Coroutine(JWWW.DelegateCallback<bool> callbackFunction)
        {
            yield return 0;

            if (_selectedServiceType != GameServiceManager.GameServiceType.None)
            {
                yield return StartCoroutine(GameServiceManager.instance.RequestVerificationInformation(_selectedServiceType));
                Dictionary<string, object> verificationInfo = GameServiceManager.instance.GetVerificationInformation(_selectedServiceType);

                if (verificationInfo == null)
                {
                    instance.ShowGameServiceLoginFailPopup(_selectedServiceType, "0x012",
                        (arg) =>
                        {
                            ReloadWithNewGID(string.Empty);
                        });
                    yield break;
                }
            }

            Dictionary<string, object> dataDic = GetLoginData();

            NetworkManager.instance.RequestAccountLinked(callbackFunction, dataDic);
        }

        /// <summary>
        /// Refreshes the chosen service's verification data, builds the login data and sends the
        /// editor or global login request for the current market. DidInitStepLogIn receives the
        /// result and completes the LOGIN step.
        /// </summary>
        IEnumerator InitStepLogIn()
        {
            if (_selectedServiceType != GameServiceManager.GameServiceType.None)
            {
                yield return StartCoroutine(GameServiceManager.instance.RequestVerificationInformation(_selectedServiceType));
                Dictionary<string, object> verificationInfo = GameServiceManager.instance.GetVerificationInformation(_selectedServiceType);

                // Null verification data stops the login. The popup's button clears the saved
                // guest ID and reloads, so the next run starts from the login window.
                if (verificationInfo == null)
                {
                    instance.ShowGameServiceLoginFailPopup(_selectedServiceType, "0x012",
                        (arg) =>
                        {
                            ReloadWithNewGID(string.Empty);
                        });
                    yield break;
                }
            }

            Dictionary<string, object> dataDic = GetLoginData();

            switch (JWWW.instance.myIni.marketType)
            {
                case JWWW.MyIni.MarketType.EDITOR:
                    NetworkManager.instance.RequestLoginEditor(DidInitStepLogIn, dataDic);
                    break;
                case JWWW.MyIni.MarketType.APPSTORE_GLOBAL:
                case JWWW.MyIni.MarketType.GOOGLE_GLOBAL:
                case JWWW.MyIni.MarketType.FACEBOOK_CANVAS:
                    NetworkManager.instance.RequestLoginGlobal(DidInitStepLogIn, dataDic);
                    break;
            }

            yield break;
        }

        /// <summary>
        /// On success it stores the gid and uid, rebuilds the linked-service state, applies account
        /// flags and server options, and only then counts LOGIN as done. A response without "uid"
        /// leaves the step uncounted. Block results send the player to the wait scene or a quit
        /// popup instead of going on.
        /// </summary>
        public void DidInitStepLogIn(ServerErrorType errorType, Dictionary<string, object> dic)
        {
            if (errorType == ServerErrorType.Succeed)
            {
                if (dic != null)
                {
                    if (dic.ContainsKey("gid"))
                    {
                        string gid = dic.GetString("gid");

                        _guestId = gid;

                        SaveGuestID();
                    }

                    // Newer responses give a single provider and playerId. Otherwise separate Game
                    // Center, Facebook and Google Play IDs are each recorded. The account counts
                    // as linked if any of them is accepted.
                    _integrationOK = false;
                    if (dic.ContainsKey("provider"))
                    {
                        string integratedProvider = dic.GetString("provider");
                        if (string.IsNullOrEmpty(integratedProvider) == false && dic.ContainsKey("playerId"))
                        {
                            string integratedID = dic.GetString("playerId");
                            GameServiceManager.GameServiceType type = GameServiceManager.GetGameServiceType(integratedProvider);
                            _integrationOK = _integrationOK || GameServiceManager.instance.SetIntegrated(type, integratedID);
                        }
                    }
                    else
                    {
                        string gameCenterID = string.Empty;
                        if (dic.ContainsKey("gcId"))
                        {
                            gameCenterID = dic.GetString("gcId");
                            _integrationOK = _integrationOK || GameServiceManager.instance.SetIntegrated(GameServiceManager.GameServiceType.GameCenter, gameCenterID, false);
                        }

                        string facebookID = string.Empty;
                        if (dic.ContainsKey("fbId"))
                        {
                            facebookID = dic.GetString("fbId");
                            _integrationOK = _integrationOK || GameServiceManager.instance.SetIntegrated(GameServiceManager.GameServiceType.Facebook, facebookID, false);
                        }

                        string googlePlayID = string.Empty;
                        if (dic.ContainsKey("gpId"))
                        {
                            googlePlayID = dic.GetString("gpId");
                            _integrationOK = _integrationOK || GameServiceManager.instance.SetIntegrated(GameServiceManager.GameServiceType.GooglePlay, googlePlayID, false);
                        }
                    }

                    if (dic.ContainsKey("inactive_user_reward"))
                    {
                        bool inactiveUserReward = dic.GetBool("inactive_user_reward");
                        this.inactiveUserReward = inactiveUserReward;
                    }

                    if (dic.ContainsKey("uid"))
                    {
                        JWWW.instance.uid = dic.GetLong("uid");
                        myPlayerDataManager.userId = JWWW.instance.uid;
                        FiveRocksManager.instance.SetUserId(myPlayerDataManager.userId.ToString());
                        if (JWWW.instance.myIni.useStatistic)
                        {
                            AppsFlyer.setCustomerUserID(myPlayerDataManager.userId.ToString());
                        }

                        if (dic.ContainsKey("dailyRewardReceiveTime"))
                        {
                            myPlayerDataManager.dailyRewardReceiveTime = dic.GetLong("dailyRewardReceiveTime");
                        }

                        if (dic.ContainsKey("vip_on"))
                        {
                            myPlayerDataManager.vipOn = dic.GetBool("vip_on");
                        }
                        else
                        {
                            myPlayerDataManager.vipOn = false;
                        }
                        if (dic.ContainsKey("blockType"))
                        {
                            int blockType = dic.GetInt("blockType");

                            // A temporary block: only while availableTime is still in the future
                            // does it load the "Wait" scene and stop here. A time that has already
                            // passed falls through to normal login.
                            if (blockType == (int)BlockType.BLOCK_TYPE_BEING_ATTACKED)
                            {
                                if (dic.ContainsKey("availableTime"))
                                {
                                    myPlayerDataManager.availableTime = dic.GetLong("availableTime");

                                    if (myPlayerDataManager.availableTime > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
                                    {
                                        myPlayerDataManager.blockType = BlockType.BLOCK_TYPE_BEING_ATTACKED;
                                        Application.LoadLevel("Wait");

                                        return;
                                    }
                                }
                            }
                            else if (blockType == (int)BlockType.BLOCK_TYPE_BLOCKED)
                            {
                                NguiController.instance.HideProgressDialog(true);
                                if (dic.ContainsKey("availableTime"))
                                {
                                    DateTime date = JWWW.ServerTimestamp.GetLocalTime(dic.GetLong("availableTime"));

                                    SystemOneButtonPopup.InitArguments arg = new SystemOneButtonPopup.InitArguments()
                                    {
                                        resourceType = BasePopup.ResourceType.NONE,
                                        titleText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ServerSystemMessage_AlarmTitle),
                                        descText = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemPopup_BlockedUser), date.ToString()),
                                        buttonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Popup_Quit),
                                        buttonClickHandler = (obj) =>
                                        {
                                            instance.QuitRightNow(null);
                                        }
                                    };
                                    PopupManager.instance.Enqueue<SystemOneButtonPopup>(arg, BasePopup.PopupType.SYSTEM);
                                }
                                return;
                            }
                        }

                        if (dic.ContainsKey("guildWarStatus"))
                        {
                            Dictionary<string, object> guildWarStatus = dic.GetObject("guildWarStatus") as Dictionary<string, object>;
                            if (guildWarStatus != null)
                            {
                                if (guildWarStatus.ContainsKey("war"))
                                {
                                    instance.guildDataManager.guildWarStatus = (GuildWarStatus)Enum.ToObject(typeof(GuildWarStatus), guildWarStatus.GetInt("war"));
                                }

                                if (guildWarStatus.ContainsKey("guild"))
                                {
                                    instance.guildDataManager.guildWarGuildStatus = (GuildWarGuildStatus)Enum.ToObject(typeof(GuildWarStatus), guildWarStatus.GetInt("guild"));
                                }

                                if (guildWarStatus.ContainsKey("next"))
                                {
                                    instance.guildDataManager.guildWarNextTimestamp = guildWarStatus.GetLong("next");
                                }

                                if (guildWarStatus.ContainsKey("is_reward"))
                                {
                                    instance.guildDataManager.isGuildWarRewardGet = guildWarStatus.GetBool("is_reward");
                                }
                            }
                        }

                        if (dic.ContainsKey("exeOption"))
                        {
                            // Maps the option string to guide mode and HUD visibility: "0" gives
                            // continuous with the HUD off, "1" continuous with it on, "2" once
                            // with it off, "3" once with it on. Any other value falls back to
                            // continuous with the HUD off.
                            string guideTypeString = dic.GetString("exeOption").ToLower();
                            
                            switch (guideTypeString)
                            {
                                case "0":
                                    myPlayerDataManager.guideType = Player.Guide.GuideType.CONTINUOUS;
                                    myPlayerDataManager.hudToggle = false;
                                    break;
                                case "1":
                                    myPlayerDataManager.guideType = Player.Guide.GuideType.CONTINUOUS;
                                    myPlayerDataManager.hudToggle = true;
                                    break;
                                case "2":
                                    myPlayerDataManager.guideType = Player.Guide.GuideType.ONCE;
                                    myPlayerDataManager.hudToggle = false;
                                    break;
                                case "3":
                                    myPlayerDataManager.guideType = Player.Guide.GuideType.ONCE;
                                    myPlayerDataManager.hudToggle = true;
                                    break;
                                default:
                                    myPlayerDataManager.guideType = Player.Guide.GuideType.CONTINUOUS;
                                    myPlayerDataManager.hudToggle = false;
                                    break;
                            }
							if (guideTypeString != null && guideTypeString.Length > 0)
							{
								FiveRocksManager.instance.SetGuideAndHudType(guideTypeString);
							}
                        }

                        if (dic.ContainsKey("balanceType"))
                        {
                            string balanceTypeString = dic.GetString("balanceType").ToLower();

                            // "0" sets giant damage unchanged at 1.0, and "1" doubles it by
                            // multiplying by 2.0. Other values leave the current balance option as
                            // it was.
                            switch (balanceTypeString)
                            {
                                case "0":
                                    myPlayerDataManager.troopBalanceOption = Player.Troop.TroopBalanceOption.Create(
                                        Player.Troop.TroopType.GIANT, Player.Troop.BalanceOpType.NONE, Player.Troop.BalanceAttribute.DAMAGE, 1.0f);
                                    break;
                                case "1":
                                    myPlayerDataManager.troopBalanceOption = Player.Troop.TroopBalanceOption.Create(
                                        Player.Troop.TroopType.GIANT, Player.Troop.BalanceOpType.MULTIPLY, Player.Troop.BalanceAttribute.DAMAGE, 2.0f);
                                    break;
                                default:
                                    break;
                            }
							if (balanceTypeString != null && balanceTypeString.Length > 0)
							{
								FiveRocksManager.instance.SetBalanceType(balanceTypeString);
							}
                        }

                        // Releases the coroutines waiting on login and starts the TABLES step.
                        _loginSucceeded = true;

                        _numInitStepCompleteCount[(int)InitStepType.LOGIN]++;
                        StartCoroutine(InitNextStep());
                    }
                }
            }
            else
            {
                // A rejected signature hash quits the app.
                if (errorType == ServerErrorType.AuthInvalidHash || errorType == ServerErrorType.AuthNotFIndHash)
                {
                    Debug.LogError("변조클라이언트!!");
                    Application.Quit();
                }

                // These auth failures show a reload popup whose button passes an empty string to
                // ReloadWithNewGID, clearing the saved guest ID.
                if (errorType == ServerErrorType.AuthNPAValidationFail || errorType == ServerErrorType.AuthNPARegisterPushFail)
                {
                    var arguments = new SystemOneButtonPopup.InitArguments();
                    arguments.buttonClickHandler = instance.ReloadWithNewGID;
                    arguments.buttonArg = string.Empty;
                    arguments.buttonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Popup_Reload);
                    arguments.titleText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ServerSystemMessage_Waiting_Title);
                    arguments.descText = string.Concat(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GameCenter_LoginFail), LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ServerError_Append_RestartGameMsg));
                    PopupManager.instance.Enqueue<SystemOneButtonPopup>(arguments, BasePopup.PopupType.SYSTEM);
                }

                if (errorType == ServerErrorType.AccessTokenError)
                {
                    GameServiceManager.instance.Disconnect(GameServiceManager.GameServiceType.Facebook, (bool success, GameServiceManager.GameServiceType type) =>
                    {
                        instance.Reload();
                    });


                }

                return;
            }

            NguiController.instance.HideProgressDialog();
        }

        /// <summary>
        /// Registers the game data tables, then waits for the store product list. The TABLES step
        /// is counted only in that fetch's callback.
        /// </summary>
        void InitStepTables()
        {
            TableManager.instance.AddTable<Player.Basic.BasicTable>();
            TableManager.instance.AddTable<Player.Vip.VipTable>();
            TableManager.instance.AddTable<Player.Hero.HeroTable>();
            TableManager.instance.AddTable<Player.Bg.BgTable>();
            TableManager.instance.AddTable<Player.Troop.TroopTable>();
            TableManager.instance.AddTable<Player.Skill.SkillTable>();
            TableManager.instance.AddTable<Player.Mission.MissionTable>();
            TableManager.instance.AddTable<Player.Social.SocialTable>();
            TableManager.instance.AddTable<ShopTable>();
            TableManager.instance.AddTable<Player.Achievement.AchievementTable>();
            TableManager.instance.AddTable<Player.Hint.HintTable>();
            TableManager.instance.AddTable<Player.BanWords.BanWordsTable>();
            TableManager.instance.AddTable<Player.Guild.GuildTable>();
            TableManager.instance.AddTable<Player.Boosting.Tables.BoostingTable>();
            TableManager.instance.AddTable<Player.DailyMission.DailyMissionTable>();
            TableManager.instance.AddTable<Player.Language.GlobalLanguageTable>();
            TableManager.instance.AddTable<Player.Language.CountryCodeTable>();
            TableManager.instance.AddTable<GuildWarRewardTable>();

            IAPManager.instance.GetProductItem(DidInitTableNextStep);
        }

        public void DidInitTableNextStep()
        {
            _numInitStepCompleteCount[(int)InitStepType.TABLES]++;
            StartCoroutine(InitNextStep());
        }

        void InitStepGetUserInfo()
        {
            NetworkManager.instance.RequestReadAll(ResponseReadAll);
        }

        /// <summary>
        /// On failure it returns without counting the step, so the chain stays on GET_USER_DATA. On
        /// success it keeps the data and reads the tutorial-complete flag through its optimized key
        /// name.
        /// </summary>
        public void ResponseReadAll(ServerErrorType errorType, Dictionary<string, object> dicData)
        {
            if (errorType != ServerErrorType.Succeed)
            {
                return;
            }

            NguiController.instance.HideProgressDialog();

            _playerDataDic = dicData;

            // 튜토리얼이 다 끝났는지 확인
            myPlayerDataManager.isTutorialComplete = DictionaryExtension.GetBool<string, object>(_playerDataDic.GetObject("tutorialData") as Dictionary<string, object>, OptimizationKeyTable.instance.GetReplaceKey("IS_COMPLETE"));
            // Records whether the tutorial was already finished at login, separately from
            // isTutorialComplete, which changes later.
            myPlayerDataManager.loginAfterTutorialEnd = myPlayerDataManager.isTutorialComplete;

            DidInitStepGetUserInfo();
        }

        public void DidInitStepGetUserInfo()
        {
            _numInitStepCompleteCount[(int)InitStepType.GET_USER_DATA]++;
            StartCoroutine(InitNextStep());

        }

        /// <summary>
        /// Loads UI resources and preloads shared assets, shows 45 percent, and then counts
        /// LOADING_UI, which leads to LAST_STEP.
        /// </summary>
        IEnumerator InitStepLoadingUi()
        {
            NguiController.instance.LoadResources();
            ResourceManager.instance.PreloadResources();

            yield return StartCoroutine(NguiController.instance.SetLoadingProgress(45f, LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.MainLoadingMessage_GetUserData)));

            _numInitStepCompleteCount[(int)InitStepType.LOADING_UI]++;
            StartCoroutine(InitNextStep());
        }

        /// <summary>
        /// Releases the downloaded item and then counts LOADING_UI, the same counter
        /// InitStepLoadingUi advances.
        /// </summary>
        void DidInitStepSaveMyPlayerData(JWWW.WWWItem item)
        {
            if (item != null)
                item.Unload();

            _numInitStepCompleteCount[(int)InitStepType.LOADING_UI]++;
            StartCoroutine(InitNextStep());
        }

        /// <summary>
        /// Recalculates the UI resolution and then chooses the first mode. An unfinished tutorial
        /// starts the tutorial, unless the skip setting is on. In that case the tutorial end is
        /// reported and the build mode starts after fresh data is read. A finished tutorial
        /// discards the tutorial controller and starts the build mode.
        /// </summary>
        void InitStepFinishStep()
        {
            JGUI.instance.CalcResolution();

            if (!myPlayerDataManager.isTutorialComplete)
            {
                if (!Settings.instance.renriVoSettings.skipTutorial)
                {
                    PopupManager.instance.SetPopupActive(true);
                    instance.tutorialController.Activate(_playerDataDic);
                }
                else
                {
                    // The current game time in seconds, as a string, serves as the request ID.
                    string tid = Time.time.ToString();
                    NetworkManager.instance.RequestTutorialEnd(tid, ResponseTutorialEnd);
                }
            }
            else
            {
                instance.tutorialController.Destroy();
                PopupManager.instance.SetPopupActive(false);

                instance.buildController.Activate(_playerDataDic);
            }
        }

        void ResponseTutorialEnd(object pData)
        {
            NetworkManager.instance.RequestReadAll(ResponseReadAllAfterTutorial);
        }

        /// <summary>
        /// Uses the fresh user data from after the tutorial ended. The uid is inserted before the
        /// build controller receives it. A failed read returns, and no mode starts.
        /// </summary>
        void ResponseReadAllAfterTutorial(ServerErrorType errorType, Dictionary<string, object> data)
        {
            if (errorType != ServerErrorType.Succeed)
            {
                return;
            }

            NguiController.instance.HideProgressDialog();

            data["uid"] = instance.myPlayerDataManager.userId;

            instance.myPlayerDataManager.isTutorialComplete = DictionaryExtension.GetBool<string, object>(data.GetObject("tutorialData") as Dictionary<string, object>, OptimizationKeyTable.instance.GetReplaceKey("IS_COMPLETE"));
        
            instance.buildController.Activate(data);
        }
        
        /// <summary>
        /// Saves the given string as the guest ID and reloads the scene. A non-string argument
        /// becomes null through the as cast, and an empty string clears the saved ID.
        /// </summary>
        void ReloadWithNewGID(object newGID)
        {
            _guestId = newGID as string;

            SaveGuestID();
            
            Reload();
        }

		public void SaveGuestID() {
			PlayerPrefs.SetString("GuestID", _guestId);
			PlayerPrefs.Save();
		}

		/// <summary>
		/// Leaves _guestId unchanged when nothing is saved. Debug builds with useGuestId replace
		/// the saved value with the ini's guest ID, but only when a saved value exists.
		/// </summary>
		void LoadGuestID() {
			if(PlayerPrefs.HasKey("GuestID")) {
				_guestId = PlayerPrefs.GetString("GuestID");
				if(Debug.isDebugBuild && JWWW.instance.myIni.useGuestId) {
					_guestId = JWWW.instance.myIni.guestId;
				}
			}
		}

		/// <summary>
		/// Shows the error text with the message appended. Confirming reloads the scene, which
		/// restarts startup from the beginning.
		/// </summary>
		public void ShowResultErrorPopup(string errorMsg)
    {
        SystemOneButtonPopup.InitArguments arg = new SystemOneButtonPopup.InitArguments()
        {
            titleText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ServerError_Title),
            descText = "에러 발생! 개발팀에게 에러 코드와 함께 알려주시기 바랍니다.\n에러 : " + errorMsg,
            resourceType = BasePopup.ResourceType.NONE,
            buttonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Popup_Confirm),
            buttonArg = true,
            buttonClickHandler = (obj) =>
            {
                instance.Reload();
            },
        };

        PopupManager.instance.Enqueue<SystemOneButtonPopup>(arg, BasePopup.PopupType.SYSTEM);
    }

    /// <summary>
    /// Shows the server alarm in Korean when the system language is Korean and in English
    /// otherwise. A detail URL adds a detail button, making it a two-button popup. If the quit flag
    /// is set, the closing button quits. Otherwise it finishes the status step and lets startup go
    /// on.
    /// </summary>
    public void ShowAlarmPopup()
    {
        bool isKorean = Application.systemLanguage.ToString().ToLower().Equals("korean") ? true : false;

        if (JWWW.instance.serverMessage.isDetailUrlExist)
        {
			twoButtonPopupinitArguments.resourceType = BasePopup.ResourceType.NONE;
			twoButtonPopupinitArguments.titleText  =   LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ServerSystemMessage_AlarmTitle);
            if (isKorean)
                twoButtonPopupinitArguments.descText = JWWW.instance.serverMessage.alarmMessageTextKr;
            else
                twoButtonPopupinitArguments.descText = JWWW.instance.serverMessage.alarmMessageTextEng;
			twoButtonPopupinitArguments.firstButtonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ServerSystemMessage_Check_DetailButton);
			twoButtonPopupinitArguments.firstButtonClickHandler = MoveToDetailUrl;

			if (JWWW.instance.serverMessage.alarmPopupQuitFlag)
            {
                twoButtonPopupinitArguments.secondButtonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Popup_Quit);
                twoButtonPopupinitArguments.secondButtonClickHandler = QuitRightNow;
            }
            else
            {
                twoButtonPopupinitArguments.secondButtonClickHandler = DidInitStepGetSystemMessage;
                twoButtonPopupinitArguments.secondButtonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ServerSystemMessage_Check_CloseButton);
            }
			PopupManager.instance.Enqueue<SystemTwoButtonPopup>(twoButtonPopupinitArguments, BasePopup.PopupType.SYSTEM);
        }
            
        
        else
        {
			oneButtoninitArguments.resourceType = BasePopup.ResourceType.NONE;
			oneButtoninitArguments.titleText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ServerSystemMessage_AlarmTitle);
            if (isKorean)
				oneButtoninitArguments.descText = JWWW.instance.serverMessage.alarmMessageTextKr;
            else
				oneButtoninitArguments.descText = JWWW.instance.serverMessage.alarmMessageTextEng;

            if (JWWW.instance.serverMessage.alarmPopupQuitFlag)
            {
				oneButtoninitArguments.buttonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Popup_Quit);
				oneButtoninitArguments.buttonClickHandler = QuitRightNow;
            }
            else
            {
				oneButtoninitArguments.buttonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ServerSystemMessage_Check_CloseButton);
                oneButtoninitArguments.buttonClickHandler = DidInitStepGetSystemMessage;
            }
			PopupManager.instance.Enqueue<SystemOneButtonPopup>(oneButtoninitArguments, BasePopup.PopupType.SYSTEM);
        }
    }

    /// <summary>
    /// A forced update shows a single button that opens the store page. That button does not finish
    /// the status step, so startup never gets past it. A recommended update only goes on to the
    /// alarm check.
    /// </summary>
    public void ShowNeedUpdatePopup()
    {
        if (JWWW.instance.serverMessage.systemMessageResult == JWWW.ServerMessage.ServerMessageResultType.NEED_FORCE_UPDATE)
        {
			oneButtoninitArguments.resourceType = BasePopup.ResourceType.NONE;
			oneButtoninitArguments.titleText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ServerSystemMessage_Update_Title);
			oneButtoninitArguments.descText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ServerSystemMessage_Update_Desc);
			oneButtoninitArguments.buttonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ServerSystemMessage_Update_NowButton);
			oneButtoninitArguments.buttonClickHandler = DoUpdateNow;

			PopupManager.instance.Enqueue<SystemOneButtonPopup>(oneButtoninitArguments, BasePopup.PopupType.SYSTEM);
        }
        else if (JWWW.instance.serverMessage.systemMessageResult == JWWW.ServerMessage.ServerMessageResultType.NEED_RECOMMEND_UPDATE)
        {
            CheckAlarmMessage(null);
        }
    }

    /// <summary>
    /// Picks the maintenance title for the result type and shows the time left until the end
    /// timestamp. updateDelegate refreshes that time while the popup is open. Every button either
    /// opens the detail URL or quits, so startup never goes on from here.
    /// </summary>
    public void ShowCheckPopup()
    {
        string checkPopupTitle = string.Empty;

        if (JWWW.instance.serverMessage.systemMessageResult == JWWW.ServerMessage.ServerMessageResultType.SERVER_REG_CHECK)
            checkPopupTitle = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ServerSystemMessage_RegCheck);
        else if (JWWW.instance.serverMessage.systemMessageResult == JWWW.ServerMessage.ServerMessageResultType.SERVER_EMG_CHECK)
            checkPopupTitle = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ServerSystemMessage_EmgCheck);
        else if (JWWW.instance.serverMessage.systemMessageResult == JWWW.ServerMessage.ServerMessageResultType.SERVER_TMP_CHECK)
            checkPopupTitle = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ServerSystemMessage_TmpCheck);

        if (JWWW.instance.serverMessage.isDetailUrlExist)
        {
			twoButtonPopupinitArguments.resourceType = BasePopup.ResourceType.NONE;
			twoButtonPopupinitArguments.titleText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ServerSystemMessage_Check_Title);
			twoButtonPopupinitArguments.descText = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ServerSystemMessage_Check_Desc), checkPopupTitle, JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(JWWW.instance.serverMessage.endTimestamp - JWWW.instance.serverTimestamp.GetCurrentServerTimestamp()));
			twoButtonPopupinitArguments.firstButtonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ServerSystemMessage_Check_DetailButton);
			twoButtonPopupinitArguments.firstButtonClickHandler = MoveToDetailUrl;
			twoButtonPopupinitArguments.secondButtonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ServerSystemMessage_Check_CloseButton);
			twoButtonPopupinitArguments.secondButtonClickHandler = QuitRightNow;

			twoButtonPopupinitArguments.updateDelegate = UpdateCheckRemaning;

			PopupManager.instance.Enqueue<SystemTwoButtonPopup>(twoButtonPopupinitArguments, BasePopup.PopupType.SYSTEM);
        }
        else
        {
			oneButtoninitArguments.resourceType = BasePopup.ResourceType.NONE;
			oneButtoninitArguments.titleText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ServerSystemMessage_Check_Title);
			oneButtoninitArguments.descText = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ServerSystemMessage_Check_Desc), checkPopupTitle, JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(JWWW.instance.serverMessage.endTimestamp - JWWW.instance.serverTimestamp.GetCurrentServerTimestamp()));
			oneButtoninitArguments.buttonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ServerSystemMessage_Check_CloseButton);
			oneButtoninitArguments.buttonClickHandler = QuitRightNow;
			oneButtoninitArguments.updateDelegate = UpdateCheckRemaning;

			PopupManager.instance.Enqueue<SystemOneButtonPopup>(oneButtoninitArguments, BasePopup.PopupType.SYSTEM);
        }
    }

    /// <summary>
    /// Shows the standby notice with the time left until the end timestamp, refreshed by
    /// UpdateWaitRemaning. Its closing button quits the app.
    /// </summary>
    public void ShowWaitingPopup()
    {
        string waitingPopupTitle = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ServerSystemMessage_Waiting);
        
        if (JWWW.instance.serverMessage.isDetailUrlExist)
        {
			twoButtonPopupinitArguments.resourceType = BasePopup.ResourceType.NONE;
			twoButtonPopupinitArguments.titleText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ServerSystemMessage_Waiting_Title);
			twoButtonPopupinitArguments.descText = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ServerSystemMessage_Waiting_Desc), waitingPopupTitle, JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(JWWW.instance.serverMessage.endTimestamp - JWWW.instance.serverTimestamp.GetCurrentServerTimestamp()));
			twoButtonPopupinitArguments.firstButtonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ServerSystemMessage_Check_DetailButton);
			twoButtonPopupinitArguments.firstButtonClickHandler = MoveToDetailUrl;
			twoButtonPopupinitArguments.secondButtonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ServerSystemMessage_Check_CloseButton);
			twoButtonPopupinitArguments.secondButtonClickHandler = QuitRightNow;
			
			twoButtonPopupinitArguments.updateDelegate = UpdateWaitRemaning;

			PopupManager.instance.Enqueue<SystemTwoButtonPopup>(twoButtonPopupinitArguments, BasePopup.PopupType.SYSTEM);
        }
        else
        {
			oneButtoninitArguments.resourceType = BasePopup.ResourceType.NONE;
			oneButtoninitArguments.titleText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ServerSystemMessage_Waiting_Title);
			oneButtoninitArguments.descText = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ServerSystemMessage_Waiting_Desc), waitingPopupTitle, JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(JWWW.instance.serverMessage.endTimestamp - JWWW.instance.serverTimestamp.GetCurrentServerTimestamp()));
			oneButtoninitArguments.buttonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ServerSystemMessage_Check_CloseButton);
			oneButtoninitArguments.buttonClickHandler = QuitRightNow;
			oneButtoninitArguments.updateDelegate = UpdateWaitRemaning;

			PopupManager.instance.Enqueue<SystemOneButtonPopup>(oneButtoninitArguments, BasePopup.PopupType.SYSTEM);
        }
    }

    /// <summary>
    /// Recomputes the time left each time it is called and rewrites the label. Once the end time
    /// has passed, it leaves the last text in place.
    /// </summary>
    private void UpdateCheckRemaning(UILabel popupDescLabel)
    {
        long remainingTime = JWWW.instance.serverMessage.endTimestamp - JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();

        if (remainingTime > 0)
        {
            string checkPopupTitle = string.Empty;

            if (JWWW.instance.serverMessage.systemMessageResult == JWWW.ServerMessage.ServerMessageResultType.SERVER_REG_CHECK)
                checkPopupTitle = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ServerSystemMessage_RegCheck);
            else if (JWWW.instance.serverMessage.systemMessageResult == JWWW.ServerMessage.ServerMessageResultType.SERVER_EMG_CHECK)
                checkPopupTitle = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ServerSystemMessage_EmgCheck);
            else if (JWWW.instance.serverMessage.systemMessageResult == JWWW.ServerMessage.ServerMessageResultType.SERVER_TMP_CHECK)
                checkPopupTitle = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ServerSystemMessage_TmpCheck);

            popupDescLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ServerSystemMessage_Check_Desc), checkPopupTitle, JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(remainingTime));
        }
    }

    /// <summary>
    /// Works like UpdateCheckRemaning but formats the waiting description, with the title picked
    /// from the same three maintenance result types.
    /// </summary>
    private void UpdateWaitRemaning(UILabel popupDescLabel)
    {
        long remainingTime = JWWW.instance.serverMessage.endTimestamp - JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();

        if (remainingTime > 0)
        {
            string checkPopupTitle = string.Empty;

            if (JWWW.instance.serverMessage.systemMessageResult == JWWW.ServerMessage.ServerMessageResultType.SERVER_REG_CHECK)
                checkPopupTitle = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ServerSystemMessage_RegCheck);
            else if (JWWW.instance.serverMessage.systemMessageResult == JWWW.ServerMessage.ServerMessageResultType.SERVER_EMG_CHECK)
                checkPopupTitle = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ServerSystemMessage_EmgCheck);
            else if (JWWW.instance.serverMessage.systemMessageResult == JWWW.ServerMessage.ServerMessageResultType.SERVER_TMP_CHECK)
                checkPopupTitle = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ServerSystemMessage_TmpCheck);

            popupDescLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ServerSystemMessage_Waiting_Desc), checkPopupTitle, JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(remainingTime));
        }
    }


    public void MoveToDetailUrl(object arg)
    {
        Application.OpenURL(JWWW.instance.serverMessage.detailUrl);
    }

    /// <summary>
    /// Closes the current popup, then shows the alarm if one exists. Otherwise it goes on to the
    /// standby check, which ends the status step when there is no standby.
    /// </summary>
    public void CheckAlarmMessage(object arg)
    {
        PopupManager.instance.Dequeue();

        if (JWWW.instance.serverMessage.isAlarmExist)
        {
            ShowAlarmPopup();
        }
        else
        {
            CheckWaitingPopup();
        }
    }

    public void CheckWaitingPopup()
    {
        if (JWWW.instance.serverMessage.isStandby)
        {
            ShowWaitingPopup();
        }
        else
        {
            DidInitStepGetSystemMessage(null);
        }
    }

    /// <summary>
    /// Marks the server-message step done, releasing GetServerMessage, and closes the popup that
    /// called it.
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

    /// <summary>
    /// Loads the "Reload" scene. Startup state held by this object goes with the scene, and the
    /// next run reads the guest ID from PlayerPrefs again.
    /// </summary>
    public void Reload()
    {
        Application.LoadLevel("Reload");
    }

    /// <summary>
    /// Stops build-mode input, then quits after half a second. Invoke finds QuitAfterDelay by its
    /// name string, so renaming it breaks the quit.
    /// </summary>
    public void Quit()
    {
        buildController.enabled = false;
        Invoke("QuitAfterDelay", 0.5f);
    }

    private void QuitAfterDelay()
    {
        QuitRightNow(null);
    }

    public void QuitRightNow(object arg)
    {
        Application.Quit();
    }

    void CancelQuitRightNow(object arg)
    {
        PopupManager.instance.Dequeue();
    }
    
	/// <summary>
	/// Called back only by the "Check Tapjoy Target" event requested in Start. The flag is never
	/// set back to false here.
	/// </summary>
	public void CheckTapjoyTargetCallback()
	{
		_isTapjoyTarget = true;
	}

    /// <summary>
    /// Shows the terms-of-service window only when the system language is Korean or the device
    /// country code is "KR". It waits for the next button and then closes the window. Other players
    /// pass through after two frames.
    /// </summary>
    public IEnumerator ShowTermOfService()
    {
        yield return null;

        if (Application.systemLanguage == SystemLanguage.Korean || UnityPluginManager.instance.GetCountryCode() == "KR")
        {
            TermOfServiceAgreeWindow.InitArguments arg = new TermOfServiceAgreeWindow.InitArguments()
            {
                nextButtonCallback = () =>
                {
                    _waitingForTermOfServiceAgreement = false;
                }
            };
            Window termOfServiceAgreeWindow = WindowManager.instance.PushWindow<TermOfServiceAgreeWindow>(arg);

            while (_waitingForTermOfServiceAgreement)
            {
                yield return null;
            }
            WindowManager.instance.PopWindow();
        }

        yield return null;
    }
}
