/*
 * Runs the player's home-town build mode. Activate deserializes the server's player dictionary
 * into a fresh PlayerData and starts the ActivateInterval coroutine, which builds the map,
 * scenery, buildings, heroes and troops in stages while moving the loading bar forward, and hands
 * input back to the player once loading ends. Each frame, Update and LateUpdate route touches and
 * keep the placement ghost and its cancel/build buttons on the tile grid. Leaving goes through
 * Exit, which tears everything down with Deactivate and then activates the next controller from a
 * dictionary keyed by "PLAYER_DATA", "ENEMY_DATA" and similar keys. tempMyPlayerDataDic is the
 * shared snapshot: it is taken before edit mode or an attack, and the town is reactivated from it
 * when a request fails.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Runtime;
using System.Collections;
using System.Linq;
using JWWW;
using Player;
using Player.Bg;
using Player.Builder;
using Player.BattleLog;
using Player.Hero;
using Player.Troop;
using Player.Mission;
using HttpSpace;
using LocalizationSystem;

public partial class BuildController : BaseController
{
    /// <summary>
    /// When true, ActivateInterval fades the white overlay out before taking down the loading HUD,
    /// and fades it back in once the build HUD is active.
    /// </summary>
    public bool useWhiteInOutEffect = true;

    /// <summary>
    /// Callback type for PrepareHeroForBattle; the object given alongside it is passed back to the
    /// callback unchanged.
    /// </summary>
    public delegate void PrepareHeroDelegate(object arg);
	/// <summary>
	/// Serialized snapshot of the player's data. SaveMyTempPlayerData fills it; attack, edit and
	/// mission transitions pass it on, and failed requests reactivate the town from it.
	/// </summary>
	public Dictionary<string, object> tempMyPlayerDataDic { get; set; }

	/// <summary>
	/// Once set, later activations of this controller no longer open the defense history window
	/// automatically, even when newer defense logs exist.
	/// </summary>
	private bool _defenseHistoryWindowShowed = false;

	/// <summary>
	/// Copied from Activate's isZoomIn. It decides whether ActivateInterval plays the camera zoom
	/// tween or calls OnTweenZoomComplete straight away.
	/// </summary>
	private bool _isEnterByZoomingIn = true;
	
	/// <summary>
	/// Order matters: the idle check runs first, then the camera, then the input gate. The camera
	/// keeps following the map while input is locked during loading, but no touches are processed.
	/// </summary>
	private void Update()
	{
		// After the reload popup has been shown, every later frame stops here until the game
		// reloads.
		if (_showReloadingPopup)
		{
			return;
		}

		// Idle timeout. It needs at least one recorded input (nonzero) and a finished tutorial.
		// Example: threshold 600, last input at 1000, server time 1601 gives 601 > 600, so the
		// popup opens. Both times come from the same server timestamp, so the threshold is in its
		// units.
		if (JGUI.instance.lastInputedTime != 0 && Main.instance.myPlayerDataManager.isTutorialComplete && JWWW.JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() - JGUI.instance.lastInputedTime > ConfigDataTable.instance.reloadTimeWhenNoInput)
		{
			// Action logs are synced before the popup, so pending actions are sent before
			// Main.Reload runs from the OK handler.
			Main.instance.myPlayerDataManager.SyncActionLogData(null, true, false, true);
			PopupManager.instance.ShowMessageOK(LocalizationTable.instance.GetString(LocalizationType.SessionPopup_Title), LocalizationTable.instance.GetString(LocalizationType.SessionPopup_Desc), (arg) => { Main.instance.Reload(); }, BasePopup.PopupType.SYSTEM, false, true);
			// Gives screen sleep back to the system setting, so the device may sleep while the
			// popup waits.
			Screen.sleepTimeout = SleepTimeout.SystemSetting;
			
			_showReloadingPopup = true;
			return;
		}

		// While an object or the placement ghost is being dragged, the map camera is not updated,
		// so the drag does not also pan the view.
		if (state != StateType.TRY_PRODUCT_DRAG && state != StateType.SELECT_MOVE_DRAG && state != StateType.SELECT_MULTI_MOVE_DRAG)
		{
			Main.instance.quarterMapSubController.UpdateCamera();
		}
		
		// Activate clears this flag for players who finished the tutorial, and ActivateInterval
		// sets it again at its end, so touch handling is off for the whole load.
		if (!JGUI.instance.isGameInputAllowed)
		{
			return;
		}

		if (Main.instance.myPlayerDataManager.isTutorialComplete)
		{
			// Two-finger handling is only active after the tutorial and outside screenshot mode.
			if (_doubleTouchController != null && !Main.instance.screenshotMode)
			{
				_doubleTouchController.Update();
			}
		}

		if (_touchController != null)
		{
			_touchController.Update();
		}

		// The ghost is moved after the touch controllers have run, so it reacts to this frame's
		// finger data.
		if (state == StateType.TRY_PRODUCT || state == StateType.TRY_PRODUCT_DRAG)
		{
			UpdateTryProductMode();
		}
	}
	
	/// <summary>
	/// Runs after every Update, so the cancel/build buttons are placed against the ghost's final
	/// position for this frame.
	/// </summary>
	private void LateUpdate()
	{
		if (state == StateType.TRY_PRODUCT || state == StateType.TRY_PRODUCT_DRAG)
		{
			TryProduct();
		}
	}

	private void OnDestroy()
	{
		// Drops the button references. The buttons themselves belong to NguiController and are not
		// destroyed here.
		_tryProductButtons = null;
		_batchTryProductButton = null;
	}

	public override void Init()
	{

	}

	public void Activate(Dictionary<string, object> playerDataDic, bool isZoomIn = true)
	{
		// Restarts the idle timer, so time spent in the previous mode does not count toward the
		// reload timeout.
		JGUI.instance.lastInputedTime = JWWW.JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();

		currentControllerType = ControllerType.BUILD;
		// Registers this controller as current before loading, so other systems route to it during
		// the load.
		Main.instance.currentController = this;

		Main.instance.backButtonAction = null;
		
		// Only players past the tutorial lose input during loading; the tutorial flow keeps its
		// own control of input.
		if (Main.instance.myPlayerDataManager.isTutorialComplete)
		{
			JGUI.instance.isGameInputAllowed = false;
		}

		// Resets timer speed to normal, whatever speed the previous mode left behind.
		TimerManager.instance.speed = 1.0f;

		Main.instance.gameMode = Main.GameModeType.BUILD;
		Main.instance.gameModeLoadingState = Main.GameModeLoadingState.LOADING;

		// A new PlayerData is built on every activation and put on the manager before Deserialize,
		// so code that reads the manager sees the object being filled.
		myPlayerData = new Player.PlayerData(Main.instance.myPlayerDataManager.userId, true);
		Main.instance.myPlayerDataManager.playerData = myPlayerData;
		
		myPlayerData.Deserialize(playerDataDic);
		myPlayerData.ArrangeData();

		_isEnterByZoomingIn = isZoomIn;

		// Guild data is created from this dictionary only when none exists yet. A later Activate
		// with a different dictionary keeps the existing guild data and only links it to the new
		// PlayerData.
		GuildData myGuildData = Main.instance.guildDataManager.myGuildData;
		if (myGuildData == null)
		{
			myGuildData = new GuildData(myPlayerData);
			Main.instance.guildDataManager.myGuildData = myGuildData;
			myGuildData.Deserialize(playerDataDic);
			myGuildData.ArrangeData();
		}
		myPlayerData.SetGuildData(myGuildData);

		Main.instance.myPlayerDataManager.revengeAttack = false;

		// An unfinished tutorial forces the completion flag off, which switches every later
		// tutorial-dependent branch in this activation (input lock, event fetch, popups).
		if (Main.instance.tutorialController.IsTutorialInProgress())
		{
			Main.instance.myPlayerDataManager.isTutorialComplete = false;
		}
		
		// Players past the tutorial wait for the event list, and ActivateInterval starts from
		// DidFetchEventList. Tutorial players start loading at once.
		if (Main.instance.myPlayerDataManager.isTutorialComplete)
		{
			EventManager.instance.FetchEventList(DidFetchEventList, false);
		}
		else
		{
			StartCoroutine(ActivateInterval());
		}
	}

	private void DidFetchEventList()
	{
		StartCoroutine(ActivateInterval());
	}

	/// <summary>
	/// Staged loader. Each SetLoadingProgress yield lets a frame render. On first load the bar goes
	/// 55, 60, 65, 70, 80, 90, 100 with a message; on later loads it goes 20, 30, 40, 50, 70, 80,
	/// 100 with no text.
	/// </summary>
	private IEnumerator ActivateInterval()
	{
		// On low-spec devices, hidden windows are destroyed before loading, but only once the
		// tutorial is finished.
		if (JWWW.JWWW.instance.myIni.lowSpec)
		{
			if (Main.instance.myPlayerDataManager.isTutorialComplete)
			{
				PopupManager.instance.DestroyInvisibleWindows();
				WindowManager.instance.DestroyInvisibleWindows();
			}
		}

		// Waits one frame, so the destroyed windows are really gone before unused assets are
		// unloaded.
		yield return null;

		yield return StartCoroutine(ResourceManager.instance.UnloadUnusedAssets());

		CreateAudioController();
		
		if (Main.instance.isFirstLoading)
		{
			yield return StartCoroutine(NguiController.instance.SetLoadingProgress(55, LocalizationTable.instance.GetString(LocalizationType.MainLoadingMessage_GetUserData)));
		}
		else
		{
			yield return StartCoroutine(NguiController.instance.SetLoadingProgress(20, string.Empty));
		}

		// State is reset to NORMAL before any world object exists, so the per-frame placement
		// logic does not run during the build.
		state = StateType.NORMAL;

		// Map and camera bounds are set up first, from the configured scroll limits, because
		// scenery and all objects below are placed on this map.
		Main.instance.quarterMapSubController.Activate(null, ConfigDataTable.instance.scrollMinX, ConfigDataTable.instance.scrollMaxX, ConfigDataTable.instance.scrollMinZ, ConfigDataTable.instance.scrollMaxZ);
		CreateScenery();
		CreateBgIslandCoverCloud(bgIslandCoverCloudNormalResourcePath);

		if (Main.instance.isFirstLoading)
		{
			yield return StartCoroutine(NguiController.instance.SetLoadingProgress(60, LocalizationTable.instance.GetString(LocalizationType.MainLoadingMessage_GetUserData)));
		}
		else
		{
			yield return StartCoroutine(NguiController.instance.SetLoadingProgress(30, string.Empty));
		}

		CreateJEffect();
		CreateAllBgObjectGo();

		if (Main.instance.isFirstLoading)
		{
			yield return StartCoroutine(NguiController.instance.SetLoadingProgress(65, LocalizationTable.instance.GetString(LocalizationType.MainLoadingMessage_GetUserData)));
		}
		else
		{
			yield return StartCoroutine(NguiController.instance.SetLoadingProgress(40, string.Empty));
		}

		// Resets the deploy-tile overlay to white once the buildings that occupy tiles exist.
		Main.instance.quarterMapSubController.InitTileCanDeploy(Color.white);

		CreateHeroObjectGo();
		
		if (Main.instance.isFirstLoading)
		{
			yield return StartCoroutine(NguiController.instance.SetLoadingProgress(70, LocalizationTable.instance.GetString(LocalizationType.MainLoadingMessage_GetUserData)));
		}
		else
		{
			yield return StartCoroutine(NguiController.instance.SetLoadingProgress(50, string.Empty));
		}
		
		if (myPlayerData.troopData != null)
		{
			// Iterates a ToList snapshot, so changes to troopObjects during RefreshMyArmyShip
			// cannot disturb the loop.
			List<TroopObject> troopList = myPlayerData.troopData.troopObjects.ToList<TroopObject>();
			foreach (TroopObject troopObject in troopList)
			{
				myPlayerData.troopData.RefreshMyArmyShip(troopObject);
			}
		}
		CreateAllTroopGo();
		
		if (Main.instance.isFirstLoading)
		{
			yield return StartCoroutine(NguiController.instance.SetLoadingProgress(80, LocalizationTable.instance.GetString(LocalizationType.MainLoadingMessage_GetUserData)));
		}
		else
		{
			yield return StartCoroutine(NguiController.instance.SetLoadingProgress(70, string.Empty));
		}
		
		// Turns on Update and LateUpdate only now that the world exists; Deactivate turns them off
		// again.
		enabled = true;

		WindowManager.instance.CreateAllPreloadWindows();
		
		if (Main.instance.isFirstLoading)
		{
			yield return StartCoroutine(NguiController.instance.SetLoadingProgress(90, LocalizationTable.instance.GetString(LocalizationType.MainLoadingMessage_GetUserData)));
		}
		else
		{
			yield return StartCoroutine(NguiController.instance.SetLoadingProgress(80, string.Empty));
		}

		PopupManager.instance.CreateAllPreloadWindows();

		if (Main.instance.isFirstLoading)
		{
			yield return StartCoroutine(NguiController.instance.SetLoadingProgress(100, LocalizationTable.instance.GetString(LocalizationType.MainLoadingMessage_GetUserData)));
		}
		else
		{
			yield return StartCoroutine(NguiController.instance.SetLoadingProgress(100, string.Empty));
		}

		if (Main.instance.isFirstLoading)
		{
			// Login level and trophies are sent to analytics only on the first load of the
			// session.
			FiveRocksManager.instance.TrackUserLoginLevel(Main.instance.myPlayerDataManager.playerData.basicData.level, Main.instance.myPlayerDataManager.playerData.basicData.trophy);
		}
		
		if (myPlayerData.bgData != null)
		{
			// Troop queues, builders and upgrade signs are refreshed, and the social effect is
			// attached to the town hall's transform. This needs a cached town hall whenever bgData
			// exists.
			myPlayerData.bgData.RefreshTroopQueue(true);
			myPlayerData.bgData.RefreshBuilders(true);
			myPlayerData.bgData.RefreshUpgradableSign();

            myPlayerData.socialData.CreateSocialFreindEffect(myPlayerData.bgData.cachedBgTownHall.compBgObject.transform, true);             // 소셜 이펙트
        }

		if (myPlayerData.achievementData != null)
		{
			myPlayerData.achievementData.IsAchieve();
		}

		// Same condition as in OnTweenZoomComplete: the guide UI is built here, and the guide
		// controller is activated after the zoom. The hint UI follows the same split.
		if (Main.instance.myPlayerDataManager.isTutorialComplete && !Main.instance.myPlayerDataManager.playerData.guideData.isGuideComplete)
		{
			NguiController.instance.CreateGuideUi();
		}
        else if (Main.instance.myPlayerDataManager.playerData.basicData.isGuideCompleteNoticeViewed)
		{
			NguiController.instance.CreateHintUi();
		}

		// The deploy area is updated with true here and again with false in OnTweenZoomComplete,
		// around the entry zoom.
		Main.instance.myPlayerDataManager.playerData.bgData.UpdateCanDeployArea(true);

		// The loading state moves to LOAD_COMPLETE here and to ZOOM_COMPLETE when the zoom ends.
		Main.instance.gameModeLoadingState = Main.GameModeLoadingState.LOAD_COMPLETE;
		
		// Fades out only if the overlay is not already showing. The 0.51 s wait just outlasts the
		// 0.5 s fade, so the HUD switch happens after the fade.
		if (useWhiteInOutEffect && !WhiteInOut.instance.gameObject.activeSelf)
		{
			WhiteInOut.instance.WhiteOut(0.5f);
			yield return new WaitForSeconds(0.51f);
		}

		// 로딩화면이 떼고 있지만 배경이 보이면 안되는 타이밍이 존재하기 때문에
		// 한 프레임 뒤에 LoadingHud를 비활성화 시킨다.
		yield return null;

		// The loading HUD is taken down before a second asset unload and before the build HUD is
		// activated.
		yield return StartCoroutine(NguiController.instance.DeactivateLoadingHud());
		yield return StartCoroutine(ResourceManager.instance.UnloadUnusedAssets());

		NguiController.instance.ActivateHud(NguiController.HudType.Build);

		yield return null;

		PlayBackgroundMusic();
		
		if (useWhiteInOutEffect)
		{
			WhiteInOut.instance.WhiteIn(2);
		}

		// zoomSize is half the gap between scrollMaxZ and the camera parent's height. Example:
		// scrollMaxZ 40 and height 10 give 15. OnTweenZoomComplete runs when the 1.3 s tween ends,
		// or at once when the zoom is skipped.
		if (_isEnterByZoomingIn)
		{
			float zoomSize = (Main.instance.quarterMapSubController.scrollMaxZ - Main.instance.quarterMapSubController.quarterMapCameraParentGo.transform.position.y) * 0.5f;
			Main.instance.quarterMapSubController.TweenZoom(Main.instance.quarterMapSubController.quarterMapCameraParentGo.transform.position, zoomSize, Main.instance.quarterMapSubController.quarterMapCameraParentGo.transform.position, 10.0f, 1.3f, OnTweenZoomComplete);
		}
		else
		{
			OnTweenZoomComplete();
		}

		// Selection helpers and touch controllers are rebuilt on each activation. Update
		// null-checks the touch controllers, so touches do nothing until this point.
		multiSelectableObjectGroup = new Player.Bg.BgMultiSelectableObject(null);
		selectArrowController = new Player.Bg.SelectArrowController();
		_doubleTouchController = new DoubleTouchController(false);
		_touchController = new TouchController();
		_touchController.OnTouchBeganHandler += OnTouchBegan;
		_touchController.OnTouchMovedHandler += OnTouchMoved;
		_touchController.OnTouchEndedHandler += OnTouchEnded;

		myPlayerData.bgData.ShowDamagedAllBgObject();
		
		// One-shot flag in PlayerPrefs: it is reset and saved before the review popup opens, so
		// the popup appears only once per set flag.
		int showReview = PlayerPrefs.GetInt("SHOW_REVIEW");
		if(showReview > 0)
		{
			PlayerPrefs.SetInt("SHOW_REVIEW", 0);
			PlayerPrefs.Save();
			PopupManager.instance.ShowReviewBeforePopup();
		}
		
		// A finished purchase flagged by the IAP manager is consumed here: the flag is cleared and
		// a confirmation popup is shown once.
		if (IAPManager.instance.IsTransaction)
		{
			IAPManager.instance.IsTransaction = false;
			PopupManager.instance.ShowMessageOK(LocalizationSystem.LocalizationType.PurchasePopup_Title, LocalizationType.PurchasePopup_Desc, null, BasePopup.PopupType.SYSTEM, true, false);
		}

		// Only for guild members with a stored message id: guild chat news is requested, and
		// DidGetChatNews updates the HUD badge.
		if(Main.instance.myPlayerDataManager.playerData.basicData.guildUid > 0)
		{
			string msgOid = PlayerPrefs.GetString("MSG_OID");
			if(!string.IsNullOrEmpty(msgOid))
			{
				Dictionary<string,object> pdata = new Dictionary<string, object>();
				pdata.Add("msg_oid", msgOid);
				pdata.Add("guild_uid", Main.instance.myPlayerDataManager.playerData.basicData.guildUid);
				NetworkManager.instance.RequestChatNews(pdata, DidGetChatNews);	
			}
						
		}
		FiveRocksManager.instance.SetTownHallLevel(myPlayerData.bgData.GetTownHallLevel());
		FiveRocksManager.instance.SetUserTrophy(myPlayerData.basicData.trophy);

		if (Main.instance.myPlayerDataManager.isTutorialComplete)
		{
			// The "test" placement content is shown only after the tutorial and only when content
			// is available.
			if (FiveRocksManager.instance.HasPlacementContent("test"))
			{
				FiveRocksManager.instance.ShowPlacementContent("test");
			}
		}

		// Announces claimable hero collection rewards for four seconds, once the welcome notice
		// has been seen.
		if(Main.instance.myPlayerDataManager.playerData.basicData.isWelcomeNoticeViewed == true && Main.instance.myPlayerDataManager.playerData.heroData.heroCollectionRewardCount > 0)
		{
			NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.HeroCollectionReward_Enable), 4f);
		}

        Main.instance.myPlayerDataManager.playerData.basicData.ResetHeroRankingListConnectedTime();

        // Resets the idle timer again after loading, so the load itself never counts toward the
        // reload timeout.
        JGUI.instance.lastInputedTime = JWWW.JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();

		if (Main.instance.myPlayerDataManager.isTutorialComplete)
		{
			JGUI.instance.isGameInputAllowed = true;
		}

		if (Main.instance.myPlayerDataManager.isTutorialComplete)
		{
			EventManager.instance.FetchLimitedEventList();
		}
		
		// Notices are fetched only on the session's first load. The flag is cleared right after,
		// so later activations take the short progress path and skip this.
		if(Main.instance.isFirstLoading && Main.instance.myPlayerDataManager.isTutorialComplete == true)
		{
			EventManager.instance.FetchNoticeList(FetchNoticeCallback);
		}

		Main.instance.isFirstLoading = false;

        // Trophies go to the platform leaderboard only for these two market types; other markets
        // post nothing.
        switch (JWWW.JWWW.instance.myIni.marketType)
        {
            case JWWW.MyIni.MarketType.APPSTORE_GLOBAL:
                GameServiceManager.instance.SetLeaderboardPoint(GameServiceManager.GameServiceType.GameCenter, GameServiceManager.LeaderboardType.Trophy, Main.instance.myPlayerDataManager.playerData.basicData.trophy);
                break;
            case JWWW.MyIni.MarketType.GOOGLE_GLOBAL:
                GameServiceManager.instance.SetLeaderboardPoint(GameServiceManager.GameServiceType.GooglePlay, GameServiceManager.LeaderboardType.Trophy, Main.instance.myPlayerDataManager.playerData.basicData.trophy);
                break;
        }
    }
    /// <summary>
    /// Stores "ticks;count;showPopUp" under "AccountLink". Example: 123, 2 and true are stored as
    /// "123;2;True", because bool text is capitalized.
    /// </summary>
    void SaveAccountLink(long ticks, int count, bool showPopUp)
    {
        System.Text.StringBuilder sb = new System.Text.StringBuilder();

        sb.Append(ticks);
        sb.Append(';');
        sb.Append(count);
        sb.Append(';');
        sb.Append(showPopUp);

        PlayerPrefs.SetString("AccountLink", sb.ToString());
        PlayerPrefs.Save();
    }
    
    private void OnRefreshServerInboxData()
    {
        // Refreshes the inbox counter on the build HUD.
        NguiController.instance.buildHud.GetComponent<BuildHud>().CheckInboxCount();
    }

	/// <summary>
	/// Runs once per activation, either when the entry zoom ends or at once when it is skipped. It
	/// marks the zoom complete, starts the tutorial, guide or hint flow, then queues the post-login
	/// popups for players past the tutorial.
	/// </summary>
	private void OnTweenZoomComplete()
	{
		Main.instance.gameModeLoadingState = Main.GameModeLoadingState.ZOOM_COMPLETE;

        if (Main.instance.tutorialController.isShowContinueTutorialPopup)
        {
            Main.instance.tutorialController.OpenTutorialContinuePopup();
        }

        if (Main.instance.myPlayerDataManager.isTutorialComplete && !Main.instance.myPlayerDataManager.playerData.guideData.isGuideComplete)
        {
            Main.instance.guideSubController.Activate();
        }
        else if (Main.instance.myPlayerDataManager.playerData.basicData.isGuideCompleteNoticeViewed)
        {
            Main.instance.hintSubController.Activate();
        }
		
        if (Main.instance.loginSucceeded && Main.instance.myPlayerDataManager.isTutorialComplete)
		{
			// The battle log badge is cleared first and set again only when a defense started
			// after the previous login.
			NguiController.instance.buildHud.GetComponent<BuildHud>().SetNewBattleLogIcon(false);
			if (Main.instance.myPlayerDataManager.playerData.battleLogData.battleLogs.Count() > 0)
			{
				List<BattleLog> battleLogs = Main.instance.myPlayerDataManager.playerData.battleLogData.battleLogs.ToList<BattleLog>();
				// Keeps only defense logs. Attack logs never trigger the history window.
				List<BattleLog> defenseLogs = battleLogs.Where(battleLog => { bool isDefenseLog = true; return battleLog.isDefenseLog == isDefenseLog; }).ToList<BattleLog>();
				if (defenseLogs.Count > 0)
				{
                    // The comparer swaps its arguments, so the list is sorted newest first.
                    // Example: start times 100, 300, 200 become 300, 200, 100.
                    defenseLogs.Sort((cmp2, cmp1) => { return cmp1.battleStartTime.CompareTo(cmp2.battleStartTime); });

					// Example: previous login at 250 and newest defense at 300 gives 50 > 0, so
					// the window opens with the whole sorted defense list.
					if (defenseLogs.ElementAt(0).battleStartTime - Main.instance.myPlayerDataManager.playerData.prevLoginTime > 0 && _defenseHistoryWindowShowed == false)
					{
						NguiController.instance.buildHud.GetComponent<BuildHud>().SetNewBattleLogIcon(true);
                        
                        WindowManager.instance.PushWindow<DefenseHistoryWindow>(defenseLogs);
						_defenseHistoryWindowShowed = true;
					}
				}
			}
			EventManager.instance.CheckSpecialOffer();

			// The comeback popup is queued; closing it clears inactiveUserReward through
			// OnComebackUserPopupViewed.
			if (Main.instance.inactiveUserReward)
			{
                PopupManager.instance.Enqueue<ComebackPopup>(new ComebackPopup.InitArgument 
				{ 
					closeButtonClickHandler = OnComebackUserPopupViewed 
				}, BasePopup.PopupType.NORMAL);
			}

			// The daily reward is requested only when all three conditions hold, and only after
			// the welcome notice has been seen.
			if (Main.instance.myPlayerDataManager.loginAfterTutorialEnd
			    && Main.instance.myPlayerDataManager.showDailyReward
			    && Main.instance.myPlayerDataManager.playerData.basicData.isWelcomeNoticeViewed)
			{
				NetworkManager.instance.RequestDailyReward();
			}

            if (Main.instance.myPlayerDataManager.playerData.basicData.isGodLeagueViewAllowed)
            {
                PopupManager.instance.Enqueue<GodLeaaguePopup>(null, BasePopup.PopupType.NORMAL);
            }
        }

		// Second deploy-area update; ActivateInterval makes the first one with true.
		Main.instance.myPlayerDataManager.playerData.bgData.UpdateCanDeployArea(false);
	}
	
	/// <summary>
	/// Teardown roughly mirrors ActivateInterval: menus, windows and HUD go first, then map, guide
	/// and hint controllers, heroes, troops, buildings and effects. Timers are cleared and
	/// per-frame updates stopped last.
	/// </summary>
	public override void Deactivate()
	{
		CloseBgMenu();

		// Pops every window, including any left open by the player, before the world objects they
		// may refer to are destroyed.
		WindowManager.instance.PopAllWindow();

		NguiController.instance.RemoveProgressBarAll();
		NguiController.instance.ActivateHud(NguiController.HudType.None);
		Main.instance.gameModeLoadingState = Main.GameModeLoadingState.NONE;
		
		DestroyBgIslandCoverCloud();
		DestroyScenery();

		Main.instance.quarterMapSubController.Deactivate();

		if (Main.instance.guideSubController.IsActive())
        {
			Main.instance.guideSubController.Deactivate();
        }

		if (Main.instance.hintSubController.IsActive())
        {
			Main.instance.hintSubController.Deactivate();
        }

		DestroyHeroObjectGo();

		DestroyAllTroopGo();

		DestroyAllBgObjectGo();
		DestroyJEffect();

		// The multi-select group is dropped and the arrow controller is destroyed. Activate
		// creates new instances of both.
		multiSelectableObjectGroup = null;
		selectArrowController.Destroy();

		DestroyJumpAniObject();

		DestroyAudioController();

		// Clears every timer; RemoveTimeBarrack and RemoveTimeObstacle are called before some
		// transitions for the per-building timers.
		TimerManager.instance.Clear();

		Main.instance.currentController = null;

		// On low-spec devices the build HUD object itself is destroyed instead of only being
		// hidden.
		if (JWWW.JWWW.instance.myIni.lowSpec)
		{
			Destroy(NguiController.instance.buildHud.gameObject);
		}

		enabled = false;
	}

	/// <summary>
	/// Runs as a coroutine, so the popped window gets a frame before teardown and the next
	/// controller starts a frame after it.
	/// </summary>
	public override void Exit(Main.GameModeType gameMode, object argument)
	{
		StartCoroutine(ExitInterval(gameMode, argument));
	}

	private IEnumerator ExitInterval(Main.GameModeType gameMode, object argument)
	{
		// Order matters: window pop, one frame, placement and move modes quit, Deactivate, one
		// more frame, audio fades over 2 seconds, and only then the next mode starts.
		WindowManager.instance.PopWindow(null);

		yield return null;

		QuitSelectMoveMode();
		QuitTryProductMode(true);
		DestroyTryProductButtons();
		Deactivate();

		yield return null;
		
		AudioController.StopAll(2.0f);

		// The expected argument depends on the mode. Missing keys leave null, or -1 for revenge
		// ids, and those defaults are passed on. BUILD reactivates this controller, with zoom on
		// unless "IS_ZOOM" says otherwise.
		switch (gameMode)
		{
			case Main.GameModeType.BUILD :
				Dictionary<string, object> dic = argument as Dictionary<string, object>;
				
				Dictionary<string, object> playerData = null;
				if (dic.ContainsKey("PLAYER_DATA"))
				{
					playerData = dic.GetObject("PLAYER_DATA") as Dictionary<string, object>;
				}
				bool isZoomIn = true;
				if (dic.ContainsKey("IS_ZOOM"))
				{
					isZoomIn = dic.GetBool("IS_ZOOM");
				}
				
				Activate(playerData, isZoomIn);
				
				break;

			case Main.GameModeType.REPLAY :
				BattleLog battleLog = argument as BattleLog;
				Main.instance.replayController.Activate(null, battleLog);
				
				break;

			case Main.GameModeType.TRAINING :
				Dictionary<string, object> trainingDic = argument as Dictionary<string, object>;
				
				Dictionary<string, object> trainingPlayerData = null;
				if (trainingDic.ContainsKey("PLAYER_DATA"))
				{
					trainingPlayerData = trainingDic.GetObject("PLAYER_DATA") as Dictionary<string, object>;
				}
				Dictionary<string, object> enemyData = null;
				if (trainingDic.ContainsKey("ENEMY_DATA"))
				{
					enemyData = trainingDic.GetObject("ENEMY_DATA") as Dictionary<string, object>;
				}
				
				MissionInfoTable missionInfoTable = null;
				if (trainingDic.ContainsKey("MISSION_INFO_TABLE"))
				{
					missionInfoTable = trainingDic.GetObject("MISSION_INFO_TABLE") as MissionInfoTable;
				}

				// -1 means not a revenge battle.
				int revengeBattleId = -1;
                if (trainingDic.ContainsKey("REVENGE_BATTLE_ID"))
                {
					revengeBattleId = trainingDic.GetInt("REVENGE_BATTLE_ID");
				}
					
				Main.instance.trainingController.Activate(new BattleController.BattleParam { playerData = trainingPlayerData, enemyPlayerData = enemyData, missionTable = missionInfoTable, revengeBattleLogId = revengeBattleId});
				
				break;

			case Main.GameModeType.ATTACK :
				Dictionary<string, object> attackDic = argument as Dictionary<string, object>;
				
				Dictionary<string, object> attackPlayerData = null;
				if (attackDic.ContainsKey("PLAYER_DATA"))
				{
					attackPlayerData = attackDic.GetObject("PLAYER_DATA") as Dictionary<string, object>;
				}
				Dictionary<string, object> attackEnemyData = null;
				if (attackDic.ContainsKey("ENEMY_DATA"))
				{
					attackEnemyData = attackDic.GetObject("ENEMY_DATA") as Dictionary<string, object>;
				}
				
				MissionInfoTable attackMissionInfoTable = null;
				if (attackDic.ContainsKey("MISSION_INFO_TABLE"))
				{
					attackMissionInfoTable = attackDic.GetObject("MISSION_INFO_TABLE") as MissionInfoTable;
				}

				int attackRevengeBattleId = -1;
                if (attackDic.ContainsKey("REVENGE_BATTLE_ID"))
                {
					attackRevengeBattleId = attackDic.GetInt("REVENGE_BATTLE_ID");
				}

				Main.instance.attackController.Activate(new BattleController.BattleParam { playerData = attackPlayerData, enemyPlayerData = attackEnemyData, missionTable = attackMissionInfoTable, revengeBattleLogId = attackRevengeBattleId });
				break;

			// The player data handed on here is tempMyPlayerDataDic, so SaveMyTempPlayerData must
			// have run before exiting to this mode. The same holds for DEFENSE_MISSION.
			case Main.GameModeType.ATTACK_MISSION:
				Dictionary<string, object> attackMissionDic = argument as Dictionary<string, object>;
				
				Dictionary<string, object> attackMissionPlayerData = null;
				if (attackMissionDic.ContainsKey("PLAYER_DATA"))
				{
					attackMissionPlayerData = attackMissionDic.GetObject("PLAYER_DATA") as Dictionary<string, object>;
				}
				
				MissionInfoTable _missionInfoTable = null;
				if (attackMissionDic.ContainsKey("MISSION_INFO_TABLE"))
				{
					_missionInfoTable = attackMissionDic.GetObject("MISSION_INFO_TABLE") as MissionInfoTable;
				}
				
				Main.instance.attackController.Activate(new BattleController.BattleParam { playerData = tempMyPlayerDataDic, missionTable = _missionInfoTable });
				break;
			case Main.GameModeType.DEFENSE_MISSION:
				Dictionary<string, object> defenseMissionDic = argument as Dictionary<string, object>;
				
				Dictionary<string, object> defenseMissionPlayerData = null;
				if (defenseMissionDic.ContainsKey("PLAYER_DATA"))
				{
					defenseMissionPlayerData = defenseMissionDic.GetObject("PLAYER_DATA") as Dictionary<string, object>;
				}
				
				MissionCommonTable defenseMissionInfoTable = null;
				if (defenseMissionDic.ContainsKey("MISSION_INFO_TABLE"))
				{
					defenseMissionInfoTable = defenseMissionDic.GetObject("MISSION_INFO_TABLE") as MissionCommonTable;
				}
				
                
            
				Main.instance.defenseMissionController.Activate(new BattleController.BattleParam { playerData = tempMyPlayerDataDic, missionTable = defenseMissionInfoTable });
				break;
			// Both guild modes share one path. With a null argument nothing is activated after
			// teardown.
			case Main.GameModeType.GUILD:
			case Main.GameModeType.GUILD_FORT:
				if (argument != null)
				{
					bool isRepaired = false;
					// The repaired flag is false when the town has no cached guild hall.
					if (myPlayerData.bgData.cachedGuildHall != null)
					{
						isRepaired = myPlayerData.bgData.cachedGuildHall.isRepaired;
					}
					Main.instance.guildController.Activate(null, argument as Dictionary<string, object>, myPlayerData.basicData.guildUid, isRepaired, gameMode);
				}
				break;

			case Main.GameModeType.GUILD_ATTACK:
				if (argument != null)
				{
					Dictionary<string, object> guildAttackDic = argument as Dictionary<string, object>;

					Dictionary<string, object> guildAttackPlayerData = null;
					if (guildAttackDic.ContainsKey("PLAYER_DATA"))
					{
						guildAttackPlayerData = guildAttackDic.GetObject("PLAYER_DATA") as Dictionary<string, object>;
					}
					Dictionary<string, object> guildAttackEnemyData = null;
					if (guildAttackDic.ContainsKey("ENEMY_DATA"))
					{
						guildAttackEnemyData = guildAttackDic.GetObject("ENEMY_DATA") as Dictionary<string, object>;
					}

					Main.instance.guildAttackController.Activate(new BattleController.BattleParam { playerData = guildAttackPlayerData, enemyPlayerData = guildAttackEnemyData });
				}
				break;

			case Main.GameModeType.GUILD_WAR:
				if (argument != null)
				{
					Dictionary<string, object> guildWarDic = argument as Dictionary<string, object>;

					Dictionary<string, object> guildWarPlayerData = null;
					if (guildWarDic.ContainsKey("PLAYER_DATA"))
					{
						guildWarPlayerData = guildWarDic.GetObject("PLAYER_DATA") as Dictionary<string, object>;
					}

					Main.instance.guildWarController.Activate(new GuildWarController.ReadyParam { playerData = guildWarPlayerData });
				}
				break;

			// The friend's town opens only when "FRIEND_PLAYER_DATA" is present; otherwise nothing
			// is activated.
			case Main.GameModeType.VISIT :
				if (argument != null)
				{
					Dictionary<string, object> args = argument as Dictionary<string, object>;
					
					if(args.ContainsKey("FRIEND_PLAYER_DATA"))
					{					
						object friendPlayerDataDic = args.GetObject("FRIEND_PLAYER_DATA");
						Main.instance.visitController.Activate(null, friendPlayerDataDic as Dictionary<string, object>, null);
					}
				}

				break;
		}
	}

    void CreateAllTroopGo()
    {        
        // Creates all stored troops, then seven extra human villagers at level 1.
        myPlayerData.troopData.CreateAllTroopGo(Vector3.zero, null, TroopRaceType.HUMAN);
        for (int i = 0; i < 7; ++i)
        {
            myPlayerData.troopData.CreateNewVillgerObject(true, true,TroopRaceType.HUMAN,1);
        }
    }

    void DestroyAllTroopGo()
    {
        myPlayerData.troopData.DestroyAllTroopGo();
    }

    protected override void CreateAllBgObjectGo()
    {
		// Marks damaged buildings before the base class creates their objects, so they are built
		// in that state.
		myPlayerData.bgData.SetDamagedAllBgObject();
        base.CreateAllBgObjectGo();
    }

    protected override void CreateAudioController()
    {
        base.CreateAudioController();
    }

    protected override void DestroyAudioController()
    {
        base.DestroyAudioController();
    }

	public void SaveMyTempPlayerData()
	{
		// Replaces any earlier snapshot with a fresh serialization of the current player data.
		this.tempMyPlayerDataDic = Main.instance.myPlayerDataManager.playerData.Serialize();
	}

	/// <summary>
	/// Takes a snapshot first if none exists. Only keys already present are replaced (removed, then
	/// added again); an unknown key is ignored.
	/// </summary>
	public void ChangeMyTempPlayerData(string key, object data)
	{
		if (tempMyPlayerDataDic == null)
		{
			tempMyPlayerDataDic = Main.instance.myPlayerDataManager.playerData.Serialize();
		}

		if (tempMyPlayerDataDic.ContainsKey(key))
		{
			tempMyPlayerDataDic.Remove(key);
			tempMyPlayerDataDic.Add(key, data);
		}
	}

	// Try Product State
	public BgProductTable triedBgProductTable { get; private set; }

	/// <summary>
	/// World point of the finger when a touch began on the ghost.
	/// </summary>
	private Vector3 _oldTriedProductHitPos = Vector3.zero;
	/// <summary>
	/// Offset from the finger's hit point to the centre of the ghost's origin tile. It is kept
	/// during the drag so the ghost does not jump under the finger.
	/// </summary>
	private Vector3 _offsetTriedProduct = Vector3.zero;

	/// <summary>
	/// Set by CompleteProduct and null while nothing has been built in this placement session.
	/// QuitTryProductMode branches on it.
	/// </summary>
	private BgTileObject _newlyCreatedBgObject;

	/// <summary>
	/// Blocks repeated edit-mode requests until MoveToEditMode clears it.
	/// </summary>
	private bool _clickedEditModeButton = false;

	/// <summary>
	/// Root of the placement ghost. The tile guide, model, floor and range rings are its children,
	/// so destroying it removes all of them.
	/// </summary>
	private GameObject _guiBgGuideGo;
	private GameObject _guiBgGuideResGo;
	private GameObject _guiBgGuideFloorGo;
	private GameObject _guiTileRangeObjectGo;
	private GameObject _guiTileNearRangeObjectGo;
	private GameObject _guiTileGuideGo;
	/// <summary>
	/// Jump animation objects created by CreateJumpAniObject, removed together in
	/// DestroyJumpAniObject.
	/// </summary>
	private List<GameObject> _jumpAniObjectList = new List<GameObject>();

	/// <summary>
	/// Prefab path resolved through ResourceManager.LoadResource when a jump object is created.
	/// </summary>
	[GameObjectWeakRef]
	public string troopJumpPrefabPath;

	[GameObjectWeakRef]
	public string guiTileRangeObjectPrefab;

	[GameObjectWeakRef]
	public string guiTileNearRangeObjectPrefab;

	/// <summary>
	/// Tile-guide prefab paths for footprints of 1 to 6 tiles, picked by tile size in
	/// EnterTryProductMode.
	/// </summary>
	[GameObjectWeakRef]
	public string guiTileGuide1x1Prefab;

	[GameObjectWeakRef]
	public string guiTileGuide2x2Prefab;
	
	[GameObjectWeakRef]
	public string guiTileGuide3x3Prefab;

	[GameObjectWeakRef]
	public string guiTileGuide4x4Prefab;
	
	[GameObjectWeakRef]
	public string guiTileGuide5x5Prefab;

	[GameObjectWeakRef]
	public string guiTileGuide6x6Prefab;
	
	public const float GUI_BG_GUIDE_SCALE_TWEEN_TIME = 0.5f;

    /// <summary>
    /// Continuation saved by RequestPartialReadForAttack and called once the partial read succeeds;
    /// a later call overwrites it.
    /// </summary>
    private DelegateCallbackNoParam partialReadDelegate;
    private DoubleTouchController _doubleTouchController;
    public List<Player.Bg.BgObject> bgTouchableObjectList;

	private GameObject _tryProductButtonPrefab;
	/// <summary>
	/// Index 0 is the cancel button and index 1 the build button, in the order of the actionTypes
	/// array in CreateTryProductButtons.
	/// </summary>
	private Transform[] _tryProductButtons;
	/// <summary>
	/// TryProductBgButton components of the same two buttons. Index 1 (build) is enabled or
	/// disabled from _isPlaceableBgGuide.
	/// </summary>
	private TryProductBgButton[] _batchTryProductButton = new TryProductBgButton[2];

    /// <summary>
    /// Builds the placement ghost for a product row and places it on a free tile near the camera
    /// centre. Level 0 means a new building: its looks and size come from the level-1 row with the
    /// same name, which must exist, while triedBgProductTable keeps the level-0 row.
    /// </summary>
    private void EnterTryProductMode(BgProductTable bgProductTableToTry)
	{
		BgProductTable bgProductTable = null;

		state = StateType.TRY_PRODUCT;

		if (bgProductTableToTry.level == 0)
		{
			triedBgProductTable = bgProductTableToTry;
			bgProductTable = BgTable.instance.bgProductTables.Where(pair => { return pair.Value.name == triedBgProductTable.name && pair.Value.level == 1; }).Select(pair => { return pair.Value; }).ElementAt(0);
		}
		else
		{
			triedBgProductTable = bgProductTableToTry;
			bgProductTable = bgProductTableToTry;
		}
		
		// The footprint is square, tileSize by tileSize, and GetAvailableTile searches for room
		// for it around the camera centre.
		int size = bgProductTable.bgResourceTable.tileSize;
		
		QuarterMapSubController quarterMapController = Main.instance.quarterMapSubController;
		Vector3 cameraCenterPos = quarterMapController.quarterMapCameraParentGo.transform.position;
		IntVector2 availableTile = quarterMapController.GetAvailableTile(cameraCenterPos, size);
		
		// Each ghost part gets its own third argument (-4, -3.8, -2.6, -2.5). The range rings are
		// offset to the footprint centre: size 3 gives (1.5, -1.5).
		Vector3 resPos = quarterMapController.GetPositionFromLayer(0, 0, -4) ;
		Vector3 attackRangePos = quarterMapController.GetPositionFromLayer(size * 0.5f, -size * 0.5f, -3.8f);

		Vector3 effectPos = quarterMapController.GetPositionFromLayer(0, 0, -2.6f);
		Vector3 floorPos = quarterMapController.GetPositionFromLayer(0, 0,-2.5f);
		
		_guiBgGuideGo = new GameObject("BgGuide");
		_guiBgGuideGo.transform.position = cameraCenterPos;
		
		GameObject res = null;
		// Guide prefabs exist only for sizes 1 to 6, so tileSize must lie in that range for res to
		// be set.
		switch (size)
		{
		case 1:
			res = ResourceManager.instance.LoadResource<GameObject>(guiTileGuide1x1Prefab);
			break;
		case 2:
			res = ResourceManager.instance.LoadResource<GameObject>(guiTileGuide2x2Prefab);
			break;
		case 3:
			res = ResourceManager.instance.LoadResource<GameObject>(guiTileGuide3x3Prefab);
			break;
		case 4:
			res = ResourceManager.instance.LoadResource<GameObject>(guiTileGuide4x4Prefab);
			break;
		case 5:
			res = ResourceManager.instance.LoadResource<GameObject>(guiTileGuide5x5Prefab);
			break;
		case 6:
			res = ResourceManager.instance.LoadResource<GameObject>(guiTileGuide6x6Prefab);
			break;
		default:
			break;
		}
		_guiTileGuideGo = Instantiate(res) as GameObject;
		_guiTileGuideGo.transform.parent = _guiBgGuideGo.transform;
		_guiTileGuideGo.transform.localPosition = effectPos;
		
		_guiBgGuideResGo = Instantiate(ResourceManager.instance.LoadResource<GameObject>(bgProductTable.bgResourceTable.resourcePrefabFullPath)) as GameObject;
		_guiBgGuideResGo.transform.parent = _guiBgGuideGo.transform;
		_guiBgGuideResGo.transform.localPosition = resPos;
		
		// A floor is added only when the resource names a floor type, looked up by that name in
		// the floor resource table.
		if (!string.IsNullOrEmpty(bgProductTable.bgResourceTable.floorType) )
		{
			_guiBgGuideFloorGo = Instantiate(ResourceManager.instance.LoadResource<GameObject>(BgTable.instance.bgFloorResourceTables[bgProductTable.bgResourceTable.floorType].resourcePrefabFullPath)) as GameObject;
			_guiBgGuideFloorGo.transform.parent=_guiBgGuideGo.transform;
			_guiBgGuideFloorGo.transform.localPosition = floorPos;
			_guiBgGuideFloorGo.transform.localRotation = Quaternion.identity;
		}
			
		GameObject res2 = ResourceManager.instance.LoadResource<GameObject>(guiTileRangeObjectPrefab);
		_guiTileRangeObjectGo = Instantiate(res2) as GameObject;
		_guiTileRangeObjectGo.transform.parent = _guiBgGuideGo.transform;
		// Range rings are scaled on x and z by attackRange and nearRange, so a range of 0
		// collapses the ring.
		_guiTileRangeObjectGo.transform.localScale = new Vector3(bgProductTable.attackRange, 1.0f, bgProductTable.attackRange);
		_guiTileRangeObjectGo.transform.localPosition = attackRangePos;
		
		GameObject res3 = ResourceManager.instance.LoadResource<GameObject>(guiTileNearRangeObjectPrefab);
		_guiTileNearRangeObjectGo = Instantiate(res3) as GameObject;
		_guiTileNearRangeObjectGo.transform.parent = _guiBgGuideGo.transform;
		_guiTileNearRangeObjectGo.transform.localScale = new Vector3(bgProductTable.nearRange, 1.0f, bgProductTable.nearRange);
		_guiTileNearRangeObjectGo.transform.localPosition = attackRangePos;

		Renderer[]	renderers		= _guiBgGuideResGo.GetComponentsInChildren<Renderer>();
		string name;

		// Renderers whose object name contains "shadow", in any letter case, are hidden on the
		// ghost.
		foreach ( Renderer item in renderers )
		{
			name = item.gameObject.name.ToLower();
			if (name.Contains("shadow")) 
			{
				item.gameObject.SetActive ( false ); 
			}
		}

		RenriVo.Base.RenriVoUtility.SetLayerRecursively(_guiBgGuideGo, "Default");

		// The initial placement check also colours the tile guide. The camera then moves to the
		// tile, and map row y becomes world z = -y.
		SetBgGuidePosition(availableTile, size, BgData.NewTileObject);
		
		Main.instance.quarterMapSubController.TweenZoom(new Vector3((float)availableTile.x, 0, (float)-availableTile.y), quarterMapController.quarterMapCamera.orthographicSize, 0.3f, null, false);
	}

	/// <summary>
	/// Moves the ghost to a tile and records whether it can be placed there. Every tile of the
	/// square must be NORMAL in the map, else it returns false and leaves the colour unchanged.
	/// Example: size 2 at (10,5) checks (10,5), (11,5), (10,6) and (11,6).
	/// </summary>
	private bool SetBgGuidePosition(IntVector2 pos, int tileSize, BgTileObject eachBgObject)
	{
		_bgGuideTileCoord = pos;
		_guiBgGuideGo.transform.localPosition = Main.instance.quarterMapSubController.GetPositionFromLayer(pos.x, -pos.y, -5);
		
		for (var j = 0; j < tileSize; ++j)
		{
			for (var i = 0; i < tileSize; ++i)
			{
				QuarterMapSubController.GuideTileType ret = Main.instance.quarterMapSubController.IsPlaceableTile(pos.x + i, pos.y + j);
				if (ret != QuarterMapSubController.GuideTileType.NORMAL)
				{
					_isPlaceableBgGuide = false;
					return false;
				}
			}
		}

		_isPlaceableBgGuide = true;

		// Inside the map, the player's own buildings decide the colour: green when free and red
		// when occupied. The method still returns true in both cases.
		if (myPlayerData.bgData.CheckAvailableTile(_bgGuideTileCoord.x , _bgGuideTileCoord.y , tileSize,tileSize,eachBgObject))
		{
			_isPlaceableBgGuide = true;
			_guiTileGuideGo.GetComponentsInChildren<JMaterialColorSinAnimation>(true)[0].ChangeColor(new Color(0.2f, 1.0f, 0.0f));
		}
		else
		{
			_isPlaceableBgGuide = false;
			_guiTileGuideGo.GetComponentsInChildren<JMaterialColorSinAnimation>(true)[0].ChangeColor(new Color(1.0f, 0.1f, 0.0f));
		}

		return true;
	}

	private void UpdateTryProductMode()
	{
		// Only the first entry in the finger dictionary is used; further fingers are ignored.
		if (JGUI.instance.fingerInputs.Count > 0)
		{
			JGUI.FingerInput finger = JGUI.instance.fingerInputs.ElementAt(0).Value;
			
			if (finger.touchPhase == TouchPhase.Ended)
			{
				state = StateType.TRY_PRODUCT;
			}
			else if (finger.touchPhase == TouchPhase.Began)
			{
				// A drag starts only when the touch lands in the enlarged footprint rectangle.
				// World z is negated to match tile rows.
				if (finger.isRayhit)
				{
					_oldTriedProductHitPos = finger.currentRayhitPosition;
					
					float size = triedBgProductTable.bgResourceTable.tileSize;
					Rect rect = new Rect(_bgGuideTileCoord.x, _bgGuideTileCoord.y, size, size);
					rect = GetLargeTouchRect(rect);
					
					if (rect.Contains(new Vector2(_oldTriedProductHitPos.x, -_oldTriedProductHitPos.z)))
					{
						state = StateType.TRY_PRODUCT_DRAG;
						// Example: ghost at (10,5) has its centre at (10.5, 0, -5.5); a hit at
						// (11.2, 0, -6.0) gives offset (0.7, 0, -0.5).
						_offsetTriedProduct = finger.currentRayhitPosition - new Vector3(_bgGuideTileCoord.x + 0.5f, 0, -_bgGuideTileCoord.y - 0.5f);

					}
				}
			}
			else if (finger.touchPhase == TouchPhase.Moved || finger.touchPhase == TouchPhase.Stationary)
			{
				// Ghost dragging works only after the tutorial.
				if (Main.instance.myPlayerDataManager.isTutorialComplete)
				{
					if (finger.isRayhit && state == StateType.TRY_PRODUCT_DRAG)
					{
						int size = triedBgProductTable.bgResourceTable.tileSize;
						IntVector2 newPos = Main.instance.quarterMapSubController.ConvertToTileCoord(finger.currentRayhitPosition - _offsetTriedProduct, size, 2);
						
						// The ghost is moved and checked only when the tile actually changes, not
						// on every frame of the drag.
						if (!newPos.Equals(_bgGuideTileCoord))
						{
							SetBgGuidePosition(newPos, size, BgData.NewTileObject);
						}
					}
				}
			}
			else
			{
				state = StateType.TRY_PRODUCT;
			}
		}
	}

	/// <summary>
	/// Returns true when placement mode ended, and false when it stays open for another wall, water
	/// or trap piece. forceQuit true always ends it.
	/// </summary>
	public bool QuitTryProductMode(bool forceQuit = true)
	{
		// Nothing was built: the ghost is removed and the mode simply ends.
		if (_newlyCreatedBgObject == null)
		{
			state = StateType.NORMAL;
			Destroy(_guiBgGuideGo);
			
			triedBgProductTable = null;
			_newlyCreatedBgObject = null;
			return true;
		}

		if (!forceQuit)
		{
			// Chain placement: for these types, if another one can still be built, the ghost moves
			// to the next suggested tile, or the nearest free one if that is taken, and the mode
			// stays open.
			if ( _newlyCreatedBgObject is BgWall || _newlyCreatedBgObject is BgWater || _newlyCreatedBgObject is BgTrap)
			{
				ArrangeAroundGo(new IntVector2[]{_bgGuideTileCoord});		// 새로 생성된 객체 주변을 Arrange 해준다.
				if ( Main.instance.myPlayerDataManager.playerData.bgData.CanCreateBgObject( _newlyCreatedBgObject.bgType ) )
				{
					IntVector2 pos = FindNextBgObjectCoord( _bgGuideTileCoord , _newlyCreatedBgObject.bgType , triedBgProductTable.bgResourceTable.tileSize );
					if ( Main.instance.myPlayerDataManager.playerData.bgData.CheckAvailableTile(pos.x, pos.y,triedBgProductTable.bgResourceTable.tileSize,triedBgProductTable.bgResourceTable.tileSize))
					{
						_bgGuideTileCoord = pos;
					}
					else
					{
						_bgGuideTileCoord = Main.instance.quarterMapSubController.GetAvailableTile( _bgGuideTileCoord , triedBgProductTable.bgResourceTable.tileSize);
					}
					SetBgGuidePosition(_bgGuideTileCoord, triedBgProductTable.bgResourceTable.tileSize, BgData.NewTileObject);
					return false;
				}
			}	
		}

		// The newly built object leaves placement state; the argument is the negation of its
		// resource's hasCollider flag.
		_newlyCreatedBgObject.compBgTileObject.InitAllStates(!_newlyCreatedBgObject.bgResourceTable.hasCollider);
		state = StateType.NORMAL;
		Destroy(_guiBgGuideGo);
		triedBgProductTable = null;
		_newlyCreatedBgObject = null;
				
		// Refreshes the HUD's counts of buildings that can still be built.
		NguiController.instance.buildHud.GetComponent<BuildHud>().CheckAvailableBgCount();
		return true;
	}

    /// <summary>
    /// 영웅신전을 레벨업 할때
    /// </summary>
    public void RefreshHeroTemple()
    {
        // For each temple with a stored hero id, a missing hero object is created at the temple
        // centre. If the id matches no hero, the temple's hero is cleared. Each found hero starts
        // its own delayed guide move.
        List<BgHeroTemple> bgHeroTempleList = myPlayerData.bgData.cachedBgHeroTemple;
        foreach (BgHeroTemple temple in bgHeroTempleList)
        {
            if (string.IsNullOrEmpty(temple.currentHeroId) == false)
            {
                HeroObject hero = myPlayerData.heroData.GetHeroObjectByHeroID(temple.currentHeroId);
                if (hero != null)
                {
                    if (hero.compHeroObject == null)
                    {
                        Vector3 defaultPos = temple.compBgObject.centerPoint; 
                        hero.CreateHeroGo(defaultPos, true, null);
                    }

                    StartCoroutine(MoveHeroGuide()); // 신전 위치 delta
                }
                else
                {
                    temple.currentHero = null;
                }
            }
        }
    }

    /// <summary>
    /// 영웅신전에서 영웅을 셋팅할때
    /// </summary>
    public void SetHeroTemple(HeroObject selectHero, BgHeroTemple bgHeroTemple)
    {
        // Starts from the hero now linked to this temple. A different selection evicts that hero
        // first; a null selection puts it to sleep, unlinks it and destroys its object.
        _templeHeroObject = myPlayerData.heroData.GetHeroObjectInTempHero(bgHeroTemple.id);

        if(selectHero != null)
        {
            if(_templeHeroObject != null && selectHero.id != _templeHeroObject.id)
            {
                _templeHeroObject.currentBgHeroTemple = null;
                _templeHeroObject.DestroyHeroGo();
            }

            _templeHeroObject = myPlayerData.heroData.GetHeroObjectByHeroID(selectHero.id);
            if (_templeHeroObject != null)
            {
                 _templeHeroObject.currentBgHeroTemple = bgHeroTemple;
                if (_templeHeroObject.compHeroObject == null)
                {
                    // A newly created temple hero is spawned at the temple centre and switched to
                    // its temple form.
                    _templeHeroObject.CreateHeroGo(_templeHeroObject.currentBgHeroTemple.compBgObject.centerPoint, false, null);
                    _templeHeroObject.compHeroObject.SetUIHeroToTempleHero();        
                }
            }

            StartCoroutine(MoveHeroGuide());
        }
        else
        {
            if(_templeHeroObject != null)
            {
                    _templeHeroObject.compHeroObject.CompleteSleep();
                    _templeHeroObject.currentBgHeroTemple = null;
                    _templeHeroObject.DestroyHeroGo();
                    return;
                
            }

        }
    }

     /// <summary>
     /// Waits two frames before moving temple heroes to the guide position, so hero objects created
     /// by the caller are in the scene.
     /// </summary>
     IEnumerator MoveHeroGuide()
    {
        yield return null;
        yield return null;
        MoveHeroTempleToGuide();
    }

	public void EnterMoveMode(BgObject selectedMoveBgObject)
	{
		EnterSelectMoveMode(selectedMoveBgObject);
	}
	
	/// <summary>
	/// Does nothing without a selection. Otherwise it deletes the building, rearranges the tiles
	/// around its old position and closes the menu. The selection must be a BgTileObject for its
	/// tile coordinate to be read.
	/// </summary>
	public void DeleteSelectedBgObject()
	{
		if (_selectedBgObject == null)
		{
			return;
		}
		
		state = StateType.NORMAL;
		selectArrowController.HideGuideArrow();

        MoveGuideToHeroTemple();

		Destroy(_guiBgGuideGo);
		myPlayerData.bgData.DeleteBgObject(_selectedBgObject);
		
		// The old coordinate is read from the object itself after deletion from the data, then
		// used to rearrange the surrounding tiles.
		_movedOldTileCoord = (_selectedBgObject as BgTileObject).tileCoord;
		ArrangeAroundGo(new IntVector2[]{_movedOldTileCoord});
		_isSomethingMoved = false;
		
		_selectedBgObject = null;
		
		CloseBgMenu();
	}

	public override void OpenBgMenu(BgObject bgObject)
	{
        // Any open menu is closed first, so only one building menu is open at a time.
        CloseBgMenu();
        NguiController.instance.bgMenuUi.OpenBgMenu(bgObject);
        selectedUIbgObject = bgObject;
	}
	
	public override void CloseBgMenu()
	{
        NguiController.instance.bgMenuUi.CloseBgMenu(null);
	}

	public override void QuitTryProduct()
	{
		// Buttons are hidden before the forced quit, which always ends placement mode.
		DestroyTryProductButtons();
		QuitTryProductMode(true);
	}
	
	/// <summary>
	/// Spawns 30 coin effects, ten of each of three kinds. Each arcs with a random height
	/// multiplier of 5 to 13 over 1.5 to 2.0 s and lands within ±5 of pos on x and z. The camera
	/// offset times 3 moves every point toward the camera.
	/// </summary>
	public static void PlayEffect_CollectGold(Vector3 pos, bool moveToGoldStorage = true)
	{
		List<GameObject> collectGolds = new List<GameObject>();

		string[] effectResource = new string[]{ "CollectGold01", "CollectGold02", "CollectGold03" };
		for (int j = 0; j < 3; j++)
		{
			for (int i = 0; i < 10; i++)
			{
				GameObject eachEffect = JEffect.instance.Play(effectResource[j], pos + QuarterMapSubController.QUATER_CAMERA_POS * 3, Quaternion.identity, new Vector3(0.7f, 0.7f, 0.7f));

				JTransform_PositionYCurve eachTransform = eachEffect.GetComponent<JTransform_PositionYCurve>();
				eachTransform.yCurve = JCurve.GetCurve("CollectGold");
				eachTransform.multiplyCurve = UnityEngine.Random.Range(5f, 13f);
				eachTransform.speedCurve = JCurve.GetCurve("CollectSpeed");
				eachTransform.isTargetLocalPosition = false;
				eachTransform.tweenTime = UnityEngine.Random.Range(1.5f, 2.0f);
				eachTransform.targetPosition = new Vector3(pos.x + UnityEngine.Random.Range(-5f, 5f), 0, pos.z + UnityEngine.Random.Range(-5f, 5f)) + QuarterMapSubController.QUATER_CAMERA_POS * 3;
				
				eachTransform.PlayFromCurrentPosition();
				collectGolds.Add(eachTransform.gameObject);
			}
		}

		if (moveToGoldStorage)
		{
			// 사방 1000 범위
			IEnumerable<Player.Bg.BgObject> bgObjectIE = Main.instance.buildController.myPlayerData.bgData.GetBgObjectsByTypeOrderByDistance(Player.Bg.BgType.GOLDSTORAGE, pos, 1000);
			// The nearest gold storage within range gets the coins. Without one, a message shows
			// for five seconds and the coins stay where they landed.
			BgObject goldStorage = bgObjectIE.FirstOrDefault();
			if (goldStorage == null)
			{
				NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_NeedGoldStorage2), 5.0f);
				return;
			}
			
			// The static method goes through the controller instance, because starting a coroutine
			// needs a MonoBehaviour.
			Main.instance.buildController.PlayEffectCollectGoldToGoldStorage(collectGolds, goldStorage);
		}
	}
	
	private void PlayEffectCollectGoldToGoldStorage(List<GameObject> collectGolds, BgObject goldStorage)
	{
		StartCoroutine(CRPlayEffectCollectGoldToGoldStorage(collectGolds, goldStorage));
	}
	
	/// <summary>
	/// After the 1.5 s throw, each coin flies to the storage centre in 0.2 to 0.5 s. The storage
	/// plays its scale curve 0.3 s later, so slower coins may still be moving.
	/// </summary>
	private IEnumerator CRPlayEffectCollectGoldToGoldStorage(List<GameObject> collectGolds, BgObject goldStorage)
	{
		// 머리위로 던지는 시간
		yield return new WaitForSeconds(1.5f);
		
		// GoldStorage 로 이동
		Vector3 targetPos = goldStorage.compBgObject.centerPoint;
		foreach (GameObject collectGold in collectGolds)
		{
			iTween.MoveTo(collectGold, iTween.Hash("x", targetPos.x, "y", targetPos.y, "z", targetPos.z, "easeType", iTween.EaseType.easeInOutSine, "time", UnityEngine.Random.Range(0.2f, 0.5f)));
		}
		
		// GoldStorage 로 들어가는 시간
		yield return new WaitForSeconds(0.3f);
		
		// GoldStorage의 스케일변경 트위닝
		goldStorage.compBgObject.centerGo.GetComponent<JTransform_ScaleCurve>().Play();
	}

	public GameObject CreateJumpAniObject(Vector3 pos)
	{
		// Each object is tracked in _jumpAniObjectList, so Deactivate can destroy them all through
		// DestroyJumpAniObject.
		GameObject jumpAniObject = Instantiate(ResourceManager.instance.LoadResource<GameObject>(troopJumpPrefabPath), transform.position, Quaternion.identity) as GameObject;
		_jumpAniObjectList.Add(jumpAniObject);
		return jumpAniObject;
	}

	public void DestroyJumpAniObject()
	{
		foreach (GameObject jumpAniObject in _jumpAniObjectList)
		{
			// Skips entries already destroyed elsewhere; Unity reports destroyed objects as null.
			if (jumpAniObject != null)
			{
				Destroy(jumpAniObject as GameObject);
			}
		}
		_jumpAniObjectList.Clear();
	}
	
	/// <summary>
	/// Start of the attack chain: readiness check, shield confirmation, inventory-full
	/// confirmation, waking sleeping heroes, paying the gold cost, syncing logs, then StartAttack,
	/// which loads and matches an enemy.
	/// </summary>
	public void DidOnClickAttackButton()
    {
        if (IsPreparedForAttack() == false)
        {
            NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_TroopCountHeroCountError), 5);
            return;
        }
        
        // A shield end time above 0 means a shield is active. Attacking needs confirmation, and
        // Cancel only dequeues the popup.
        if (myPlayerData.basicData.shieldEndTime > 0)
        {
            PopupManager.instance.Enqueue<TwoButtonPopup>(new TwoButtonPopup.InitArguments
            {
                titleText = LocalizationTable.instance.GetString(LocalizationType.Popup_ShieldRemovalTitle),
                descText = LocalizationTable.instance.GetString(LocalizationType.Popup_ShieldRemovalDesc),
                resourceType = BasePopup.ResourceType.NONE,
                firstButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Confirm),
                firstButtonClickHandler = CheckInventorySpaceAvailablity,
                secondButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Cancel),
                secondButtonClickHandler = ButtonClickCancelAttack
            }, BasePopup.PopupType.NORMAL);
        }
        else
        {
			CheckInventorySpaceAvailablity(null);
        }
	}

	private void ButtonClickCancelAttack(object arg)
	{
		PopupManager.instance.Dequeue();
	}

    /// <summary>
    /// Returns false only when no troops are housed and the temples hold no hero, or only sleeping
    /// ones. Example: 0 troops and two temple heroes, one awake, gives true.
    /// </summary>
    bool IsPreparedForAttack()
    {
        if (myPlayerData.troopData.totalTroopObjectHousingSpace == 0)
        {
            if (myPlayerData.heroData.GetHeroObjectListInTemple().Count == 0)
            {
                return false;
            }
            bool isAllSleep = true;
            List<HeroObject> heroObjectList = myPlayerData.heroData.GetHeroObjectListInTemple();
            foreach (HeroObject heroObject in heroObjectList)
            {
                if (heroObject.state != HeroState.SLEEPING)
                {
                    isAllSleep = false;
                    break;
                }
            }

            if (isAllSleep)
            {
                return false;
            }
        }

        return true;
    }

	private void CheckInventorySpaceAvailablity(object arg)
	{
		// Dequeues the confirmation popup before deciding whether a second one is needed.
		PopupManager.instance.Dequeue();

        if (myPlayerData.inventoryData.isFull)
        {
            PopupManager.instance.Enqueue<TwoButtonPopup>(new TwoButtonPopup.InitArguments
            {
                titleText = LocalizationTable.instance.GetString(LocalizationType.Popup_InsufficientSpaceForEquipmentReward_Title),
                descText = LocalizationTable.instance.GetString(LocalizationType.Popup_InsufficientSpaceForEquipmentReward_Desc),
                resourceType = BasePopup.ResourceType.NONE,
                firstButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Confirm),
                firstButtonClickHandler = PrepareHeroForBattle,
                secondButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Cancel),
                secondButtonClickHandler = ButtonClickCancelAttack
            }, BasePopup.PopupType.NORMAL);
        }
        else
        {
			PrepareHeroForBattle(null);
        }
	}

	private void PrepareHeroForBattle(object arg)
	{
		PopupManager.instance.Dequeue();

		// Calls the public overload with OnHeroPreparedForBattle as the continuation once heroes
		// are ready.
		PrepareHeroForBattle(OnHeroPreparedForBattle, null);
    }

    /// <summary>
    /// Does nothing during the tutorial. Revenge attacks read the target directly. Other attacks
    /// spend the town hall's produce value in gold; on a shortfall the popup gets the missing
    /// amount (cost 500, gold 320 gives 180) and retries this method.
    /// </summary>
    private void OnHeroPreparedForBattle(object arg)
    {
        if (Main.instance.myPlayerDataManager.isTutorialComplete)
        {
            if (Main.instance.myPlayerDataManager.revengeAttack)
            {
                NetworkManager.instance.RequestRevengeMatchingRead(DidRevengeLoadEnemyPlayerData, Main.instance.myPlayerDataManager.revengeBattleLogId);
            }
            else if (myPlayerData.bgData.SpendGold(myPlayerData.bgData.cachedBgTownHall.bgProductTable.produce))
            {
                TimerManager.instance.Clear();
                Main.instance.myPlayerDataManager.SyncActionLogData(StartAttack, true, false, true);
            }
            else
            {
                PopupHelper.instance.NeedResourcePopup(myPlayerData.bgData.cachedBgTownHall.bgProductTable.produce - myPlayerData.bgData.totalGold, NguiController.CostType.GOLD, OnHeroPreparedForBattle);
            }
        }
    }


    /// <summary>
    /// Parameterless form handed to NeedResourcePopup as its retry callback.
    /// </summary>
    private void OnHeroPreparedForBattle()
    {
        OnHeroPreparedForBattle(null);
    }

    private void StartAttack(JWWW.WWWItem item)
    {
        // Starting an attack drops the shield locally, and the HUD is flagged to redraw its shield
        // time.
        myPlayerData.basicData.shieldEndTime = 0;
        NguiController.instance.buildHud.GetComponent<BuildHud>().isChangedShieldTime = true;
        StartCoroutine(OnClickAttackButton());
    }

	/// <summary>
	/// If any temple hero is asleep, the auto-place window takes over and calls back or cancels
	/// later. Otherwise the callback runs at once; cancelCallback is used only by the window.
	/// </summary>
	public void PrepareHeroForBattle(PrepareHeroDelegate callback, object arg, PrepareHeroDelegate cancelCallback = null)
	{
		bool sleeping = false;
		List<HeroObject> heroObjectList = Main.instance.myPlayerDataManager.playerData.heroData.GetHeroObjectListInTemple();
		foreach (HeroObject heroObject in heroObjectList)
		{
			if (heroObject.state == HeroState.SLEEPING)
			{
				sleeping = true;
				break;
			}
		}

		if (sleeping)
		{
			WindowManager.instance.PushWindow<HeroAutoPlaceWindow>(new HeroAutoPlaceWindow.InitArguments
            {
                callback = callback, 
                argumentForCallback = arg, 
                cancelCallback = cancelCallback
            });
		}
		else
		{
			if (callback != null)
			{
				callback(arg);
			}
		}
	}
	
	private void DidGetChatNews(ServerErrorType errorType, object data)
	{
		// On any server error the badge is left as it was.
		if (errorType != ServerErrorType.NONE)
		{
			return;
		}

		Dictionary<string, object> odata = data as Dictionary<string, object>;

		int count = odata.GetInt("new_msg_count");

		Main.instance.myPlayerDataManager.playerData.basicData.SetNotifyOid(odata.GetString("notify_id"));
		Main.instance.myPlayerDataManager.playerData.basicData.SetNotifyMessage(odata.GetString("notify_message"));
		Main.instance.myPlayerDataManager.playerData.basicData.SetPushNotifyCoolTime(odata.GetLong("push_cooltime"));
		string str = null;

		// A stored notice id that differs from the server's adds one to the badge. Example: 3 new
		// messages plus a changed notice show 4. With no stored id nothing is added.
		if(PlayerPrefs.HasKey("NOTIFY_OID"))
		{
			str = PlayerPrefs.GetString("NOTIFY_OID");

			if(str != Main.instance.myPlayerDataManager.playerData.basicData.notifyOid)
				count ++;
		}

		NguiController.instance.buildHud.GetComponent<BuildHud>().CheckNewGuildMsg(count);
	}
	
	public void EnterEditMode()
	{
		// Logs are synced first, and EditModeStart runs only in the sync callback. The flag blocks
		// further taps until MoveToEditMode finishes.
		if (!_clickedEditModeButton)
		{
			Main.instance.myPlayerDataManager.SyncActionLogData(EditModeStart, true, false, true);
		
			_clickedEditModeButton = true;
		}
	}
    
    void EditModeStart(JWWW.WWWItem item)
	{
		// The snapshot is taken after the sync, so both the edit mode and the fallback
		// reactivation use current data.
		SaveMyTempPlayerData();
		StartCoroutine(RequestPresetData());
	}
	
	public IEnumerator RequestPresetData()
	{
		// The loading HUD covers the screen before placement modes and timers are cleared and the
		// preset request goes out.
		yield return StartCoroutine(NguiController.instance.ActivateLoadingHud(NguiController.LoadingType.BUILD, 0, true));
		
		QuitSelectMoveMode();
		QuitTryProductMode();
		DestroyTryProductButtons();
		
		yield return StartCoroutine(NguiController.instance.SetLoadingProgress(20, string.Empty));

		RemoveTimeBarrack();
		RemoveTimeObstacle();

		NetworkManager.instance.RequestPresetLoad(DidLoadPresetData);
	}
	
	private void DidLoadPresetData(ServerErrorType errorType, object presetData)
	{
		StartCoroutine(MoveToEditMode(errorType, presetData));
	}
	
	/// <summary>
	/// The town is always torn down first. On error it is rebuilt from the snapshot. Version 0 or
	/// an empty url opens the editor with no preset; otherwise the preset is downloaded first.
	/// </summary>
	private IEnumerator MoveToEditMode(ServerErrorType errorType, object presetData)
	{
		Deactivate();
		yield return null;
		
		if (errorType != ServerErrorType.NONE)
		{
			Activate(tempMyPlayerDataDic);
		}
		else
		{
			Dictionary<string, object> pData = presetData as Dictionary<string, object>;
			int ver = pData.GetInt("ver");
			string url = pData.GetString("url");
			bool first = (ver == 0) || string.IsNullOrEmpty(url);
			
			if (!first)
			{
				StartCoroutine(LoadPresetFromUrl(ver, url));
			}
			else
			{
				NguiController.instance.RemoveProgressBarAll();
				WindowManager.instance.PopWindow();
				Main.instance.townEditController.Activate(tempMyPlayerDataDic, ver, null);
			}
		}

		// Cleared right after the download starts, not when it ends, because LoadPresetFromUrl
		// runs as its own coroutine.
		_clickedEditModeButton = false;
	}
	
	private IEnumerator LoadPresetFromUrl(int ver, string url)
	{
		// The WWW object is disposed when the block ends. On a download error the build controller
		// is activated again from the snapshot; on success the preset text goes to the editor.
		using (WWW www = new WWW(url))
		{
			yield return www;
			
			if (www.error != null)
			{
				Main.instance.buildController.Activate(tempMyPlayerDataDic);
			}
			else
			{
				NguiController.instance.RemoveProgressBarAll();
				WindowManager.instance.PopWindow();
				
				Main.instance.townEditController.Activate(tempMyPlayerDataDic, ver, www.text);
			}
		}
	}
	
	private void DidLoadEnemyPlayerData(ServerErrorType errorType, object enemyPlayerDataDic)
	{
		// With no match the current town is reactivated from the snapshot; with a match it exits
		// to ATTACK with both players' data.
		if (errorType != ServerErrorType.NONE)
		{
            Activate(tempMyPlayerDataDic);
		}
		else
		{
			Dictionary<string, object> dic = new Dictionary<string, object>();
			dic.Add("PLAYER_DATA", tempMyPlayerDataDic);
			dic.Add("ENEMY_DATA", enemyPlayerDataDic as Dictionary<string, object>);

			Main.instance.buildController.Exit(Main.GameModeType.ATTACK, dic);
		}
	}
	
	private void OnComebackUserPopupViewed()
	{
		Main.instance.inactiveUserReward = false;
	}
	
	private void DidRevengeLoadEnemyPlayerData(ServerErrorType errorType, object enemyPlayerDataDic)
	{
		// Known matching errors get their own message and anything else a generic one; the
		// progress dialog is hidden before the popup.
		if (errorType != ServerErrorType.NONE)
		{
			// 에러처리
			LocalizationType errorMsg = LocalizationType.ServerError_MatchingEtcError;
			
			if (errorType == ServerErrorType.MatchingOnline)
			{
				errorMsg = LocalizationType.ServerError_MatchingOnline;
			}
			else if (errorType == ServerErrorType.MatchingShield)
			{
				errorMsg = LocalizationType.ServerError_MatchingShield;
			}
            else if (errorType == ServerErrorType.MatchingAlreadyBeenAttacked)
            {
                errorMsg = LocalizationType.ServerError_MatchingAlreadyBeenAttacked;
            }
			else
			{
				errorMsg = LocalizationType.ServerError_MatchingEtcError;
			}
			
			NguiController.instance.HideProgressDialog();
			PopupManager.instance.ShowMessageOK(LocalizationType.ServerError_MatchingError_Title, errorMsg, null, BasePopup.PopupType.NORMAL, true, false);
		}
		else
		{
			TimerManager.instance.Clear();
			// The enemy data is stored on the manager because the later RequestRevengeMatchingRead
			// reads it from there after the partial read.
			Main.instance.myPlayerDataManager.enemyPlayerDataDic = enemyPlayerDataDic as Dictionary<string, object>;
			Main.instance.myPlayerDataManager.SyncActionLogData(StartAttack, true, false, true);
		}
	}
	
	public void RemoveTimeBarrack()
	{
		// Removes each barrack's troop timer.
		List<BgBarrack> bgBarracks = myPlayerData.bgData.cachedBgBarracks;
		
		foreach (BgBarrack bgBarrack in bgBarracks)
		{
			bgBarrack.RemoveTroopTimer();
		}
	}
	
	public void RemoveTimeObstacle()
	{
		// Removes each obstacle's timer.
		List<BgObstacle> bgObstacles = myPlayerData.bgData.cachedBgObstacles;
		
		foreach (BgObstacle bgObstacle in bgObstacles)
		{
			bgObstacle.RemoveTimer();
		}
	}
	
	public IEnumerator OnClickAttackButton()
	{
		yield return StartCoroutine(NguiController.instance.ActivateLoadingHud(NguiController.LoadingType.ATTACK, 0, true));

		// The revenge flag picks the continuation that runs after troops and heroes are read
		// again.
		if (Main.instance.myPlayerDataManager.revengeAttack)
		{
			RequestPartialReadForAttack(RequestRevengeMatchingRead);
		}
		else
		{
			RequestPartialReadForAttack(RequestMatchingRead);
		}
	}
	
	/// <summary>
	/// Only troop and hero data are requested. The continuation is kept in partialReadDelegate
	/// until the response arrives.
	/// </summary>
	public void RequestPartialReadForAttack(DelegateCallbackNoParam callBackFunction)
	{
		partialReadDelegate = callBackFunction;
		List<string> pPartialKeyList = new List<string>();
		pPartialKeyList.Add("troopData");
		pPartialKeyList.Add("heroData");
		
		NetworkManager.instance.RequestPartialRead(ResponsePartialReadAllForAttack, pPartialKeyList);
	}
	
	private void ResponsePartialReadAllForAttack(ServerErrorType errorType, Dictionary<string, object> paritialPlayerData)
	{
		if (errorType != ServerErrorType.NONE)
		{
			// The town is rebuilt from the current data, which also takes the loading HUD down.
			SaveMyTempPlayerData();
			Deactivate();
			Activate(tempMyPlayerDataDic);
			return;
		}

		// On success a fresh snapshot is taken and its two keys are swapped for the server's
		// versions. Remove comes before Add because Add throws on an existing key, and the
		// response must hold both keys.
		SaveMyTempPlayerData();
		
		tempMyPlayerDataDic.Remove("troopData");
		tempMyPlayerDataDic.Remove("heroData");
		
		tempMyPlayerDataDic.Add("troopData", paritialPlayerData["troopData"]);
		tempMyPlayerDataDic.Add("heroData", paritialPlayerData["heroData"]);
		
		if (partialReadDelegate != null)
		{
			partialReadDelegate();
		}
	}
	
	private void RequestRevengeMatchingRead()
	{
		// Building timers are removed before the exit to attack mode.
		RemoveTimeBarrack();
		RemoveTimeObstacle();

		NguiController.instance.HideProgressDialog();
		
		Dictionary<string, object> dic = new Dictionary<string, object>();
		dic.Add("PLAYER_DATA", tempMyPlayerDataDic);
		dic.Add("ENEMY_DATA", Main.instance.myPlayerDataManager.enemyPlayerDataDic);
		dic.Add("REVENGE_BATTLE_ID", Main.instance.myPlayerDataManager.revengeBattleLogId);
		Main.instance.buildController.Exit(Main.GameModeType.ATTACK, dic);

		FiveRocksManager.instance.TrackTryRevenge();
	}
	
	private void RequestMatchingRead()
	{
		// Enemy choice order: a uid forced in Settings first, then one from the ini file,
		// otherwise normal matchmaking.
		if (Settings.instance.isForceEnemyUid)
		{
			NetworkManager.instance.RequestMatchingRead(DidLoadEnemyPlayerData, -1, Settings.instance.enemyUid);
		}
		else if (JWWW.JWWW.instance.myIni.useEnemyUID)
		{
			NetworkManager.instance.RequestMatchingRead(DidLoadEnemyPlayerData, -1, JWWW.JWWW.instance.myIni.enemyUID);
		}
		else
		{
			NetworkManager.instance.RequestMatchingRead(DidLoadEnemyPlayerData);
		}
		
		RemoveTimeBarrack();
		RemoveTimeObstacle();
	}

	/// <summary>
	/// Unlike attacks, the defense mission gets a fresh serialization of the live player data, not
	/// tempMyPlayerDataDic.
	/// </summary>
	public IEnumerator OnClickDefenseButton()
	{
		yield return StartCoroutine(NguiController.instance.ActivateLoadingHud(NguiController.LoadingType.ATTACK, 0, true));

		NguiController.instance.RemoveProgressBarAll();
		QuitSelectMoveMode();
		QuitTryProductMode();
		DestroyTryProductButtons();
		
		RemoveTimeBarrack();
		RemoveTimeObstacle();
		
		Deactivate();
		yield return null;
		
		WindowManager.instance.PopWindow();
		
		Main.instance.defenseMissionController.Activate(new BattleController.BattleParam { playerData = Main.instance.myPlayerDataManager.playerData.Serialize() });
	}

	private void FetchNoticeCallback()
	{
		// A notice is queued only when it is a popup notice, its next-show time has passed and it
		// has a non-empty image url.
		for (int i = 0; i < EventManager.instance.noticeList.Count; i++)
		{
			if (EventManager.instance.noticeList[i].popup)
			{
				if (EventManager.instance.PassedNextTime(EventManager.instance.noticeList[i]))
				{
					if (EventManager.instance.noticeList[i].imageUrl != null && EventManager.instance.noticeList[i].imageUrl.Length > 0)
					{
						PopupManager.instance.Enqueue<NoticePopup>(EventManager.instance.noticeList[i], BasePopup.PopupType.NORMAL);
					}
				}
			}
		}
	}

	/// <summary>
	/// Entry point for placing a product. While placement is already open, CreateTryProductButtons
	/// returns false and the call does nothing.
	/// </summary>
	public void TryProduct(BgProductTable bgProductTable)
	{
		if (!CreateTryProductButtons())
		{
			return;
		}

		QuitSelectMoveMode();
		NguiController.instance.DisableTouchActionButton(true, false);
		EnterTryProductMode(bgProductTable);
	}

	/// <summary>
	/// Uses the shared buttons from NguiController instead of new ones. The build button's first
	/// state comes from the previous placement result, and LateUpdate refreshes it every frame
	/// after.
	/// </summary>
	private bool CreateTryProductButtons()
	{
		if (_isInitialized)
		{
			return false;
		}
		_isInitialized = true;

		BaseTryActionOnBgButton.TryActionType[] actionTypes = new BaseTryActionOnBgButton.TryActionType[]
		{
			BaseTryActionOnBgButton.TryActionType.CANCEL,
			BaseTryActionOnBgButton.TryActionType.BUILD
		};

		_tryProductButtons = new Transform[actionTypes.Length];
		for (int i = 0; i < actionTypes.Length; ++i)
		{
			Transform button = NguiController.instance.tryActionButtons[actionTypes[i]];
			_tryProductButtons[i] = button;
			button.gameObject.SetActive(true);
			_batchTryProductButton[i] = button.GetComponent<TryProductBgButton>();
		}

		_batchTryProductButton[1].Activate(_isPlaceableBgGuide, true);
		return true;
	}

	/// <summary>
	/// Hides the buttons without destroying them and resets the guard, so the next TryProduct can
	/// show them again.
	/// </summary>
	private void DestroyTryProductButtons()
	{
		_isInitialized = false;

		if (_tryProductButtons != null)
		{
			foreach (Transform button in _tryProductButtons)
			{
				if (button.gameObject != null)
				{
					button.gameObject.SetActive(false);
				}
			}
			_tryProductButtons = null;
		}

		NguiController.instance.DisableTouchActionButton(false, false);
	}

	/// <summary>
	/// Checks placement, then a free builder; the builder popup retries BuyProduct itself.
	/// </summary>
	public void BuyProduct()
	{
		if (!_isPlaceableBgGuide)
		{
			NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_CantPlace), 5.0f);
			return;
		}

		if (!myPlayerData.bgData.IsBuilderFree(triedBgProductTable))
		{
			PopupHelper.instance.NeedBuilderPopup(BuyProduct);
			return;
		}

		CompleteProduct();
	}

	public void CompleteProduct()
	{
		BgData bgData = Main.instance.myPlayerDataManager.playerData.bgData;

		// 신규 건설은 1레벨 가격으로 확인한다.
		BgProductTable priceTable = triedBgProductTable.level == 0 ? bgData.GetNextUpgradeBgProductTable(triedBgProductTable) : triedBgProductTable;
		// Only gold and nectar are checked here. Example: priceGold 1000 with 800 gold opens the
		// resource popup, which retries CompleteProduct.
		if (priceTable.priceGold > bgData.totalGold || priceTable.priceNectar > bgData.totalNectar)
		{
			PopupHelper.instance.NeedResourcePopup(triedBgProductTable, CompleteProduct);
			return;
		}

		// Existing rows pay only the first nonzero price, in the order gold, nectar, gem. Level-0
		// rows are not charged here.
		if (triedBgProductTable.level != 0)
		{
			if (triedBgProductTable.priceGold > 0)
			{
				myPlayerData.bgData.SpendGold(triedBgProductTable.priceGold);
			}
			else if (triedBgProductTable.priceNectar > 0)
			{
				myPlayerData.bgData.SpendNectar(triedBgProductTable.priceNectar);
			}
			else if (triedBgProductTable.priceGem > 0)
			{
				if (triedBgProductTable.bgType == BgType.BUILDERSHUT)
				{
					FiveRocksManager.instance.TrackUseGem(FiveRocksManager.GEM_USE_TYPE.BUY_BUILDER, triedBgProductTable.priceGem, null);
				}
				myPlayerData.basicData.UseGem(triedBgProductTable.priceGem);
			}
		}

		// The building is created on the ghost's current tile.
		_newlyCreatedBgObject = bgData.CreateNewBgTileObject(triedBgProductTable, _bgGuideTileCoord, true, true);

		// Spawn effects and sound play only for level-1 objects, and the sound only when that
		// audio id exists.
		if (_newlyCreatedBgObject.bgProductTable.level == 1)
		{
			Vector3 centerPoint = _newlyCreatedBgObject.compBgObject.centerPoint;
			JEffect.instance.Play("Bg_Spawn", centerPoint, Quaternion.identity, Vector3.one);
			JEffect.instance.Play("Bg_SpawnLight", centerPoint, Quaternion.identity, Vector3.one);
			JEffect.instance.Play("Bg_DropRing", centerPoint + QuarterMapSubController.QUATER_CAMERA_POS, Quaternion.identity, Vector3.one);

			if (AudioController.IsValidAudioID("BgUpgrade"))
			{
				AudioController.Play("BgUpgrade");
			}
		}

		NetworkManager.instance.RequestBuildingActionLog(_newlyCreatedBgObject, ActionLogType.BUILDING, null, null, null);

		// A new builders' hut adds a builder right away.
		BgBuildersHut buildersHut = _newlyCreatedBgObject as BgBuildersHut;
		if (buildersHut != null)
		{
			bgData.AddBuilder(buildersHut);
		}

		// Rechargeable buildings start fully charged.
		Player.Bg.Interface.IBgRechargeable rechargeable = _newlyCreatedBgObject as Player.Bg.Interface.IBgRechargeable;
		if (rechargeable != null)
		{
			rechargeable.isCharged = true;
		}

		// A false result means a wall, water or trap chain continues, so the buttons stay visible.
		if (QuitTryProductMode(false))
		{
			DestroyTryProductButtons();
		}

		bgData.SetLinkedList();
	}

	/// <summary>
	/// Puts the two buttons beside the ghost. The anchor is the ghost position plus tileSize on x.
	/// Cancel sits 60 to the left and build 60 to the right, both 60 higher, times the UI scale: at
	/// scale 1.5 that is -90 and +90, with +90 up.
	/// </summary>
	private void TryProduct()
	{
		float tileSize = triedBgProductTable.bgResourceTable.tileSize;
		Vector3 buttonAnchorPos = _guiBgGuideGo.transform.position + new Vector3(tileSize, 0, 0);

		for (int i = 0; i < 2; ++i)
		{
			Transform button = _tryProductButtons[i];
			if (button == null)
			{
				return;
			}

			NguiController.instance.TransformWorldToNGUI(button, buttonAnchorPos);

			Vector3 localPos = button.localPosition;
			float uiScale = NguiController.instance.GetInformationUiScale();
			localPos.x += (120.0f * i - 60.0f) * uiScale;
			localPos.y += 60.0f * uiScale;
			button.localPosition = localPos;
		}

		// Enables or disables the build button every frame from the latest placement check.
		_batchTryProductButton[1].Activate(_isPlaceableBgGuide, false);
	}
}
