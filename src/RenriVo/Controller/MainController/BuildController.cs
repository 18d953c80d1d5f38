/*
 * Runs the player's own town mode. Activate rebuilds PlayerData from a dictionary and starts
 * ActivateInterval, a coroutine that creates scenery, buildings, heroes, troops, windows and HUD
 * while stepping the loading bar, then zooms in and finishes in OnTweenZoomComplete. Each frame
 * Update checks idle time, moves the camera, feeds touches and drives placement mode, whose
 * methods share the guide objects, _bgGuideTileCoord, _isPlaceableBgGuide and triedBgProductTable.
 * Exit and ExitInterval tear down with Deactivate and hand a keyed dictionary to the next
 * controller. Attack and edit paths snapshot data into tempMyPlayerDataDic first and reactivate
 * from it on failure.
 */
using System;
using System.Linq;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using RenriVo.AssistantSystem.J;
using RenriVo.AssistantSystem.JTransform;
using RenriVo.Base;
using RenriVo.Controller.SubController;
using GameQualityTable = RenriVo.Base.GameQualityTable;
using RenriVo.GUI;
using RenriVo.GUI.Hud;
using RenriVo.GUI.Windows;
using RenriVo.GUI.Components.TryActionOnBg;
using RenriVo.GUI.Popup;
using RenriVo.GUI.WhiteInOut;
using RenriVo.Manager;
using RenriVo.Manager.GameService;
using Player.Bg.Interface;
using Player.BattleLog;
using Player.Bg;
using Player.Hero;
using Player.Mission;
using Player.Troop;
using Player;
using RenriVo.GUI.BaseSystem;
using UnityEngine;
using LocalizationSystem;

namespace RenriVo.Controller.MainController
{
	/// <summary>
	/// Town controller. Fields such as state, _touchController, _isInitialized, _bgGuideTileCoord,
	/// _selectedBgObject and _showReloadingPopup are not declared in this class and come from
	/// BaseController, so their meaning is shared with the other controllers.
	/// </summary>
	public class BuildController : BaseController
	{
		/// <summary>
		/// Here it times only the white-out in ActivateInterval: the coroutine fades out over this
		/// many seconds and then waits the same time plus 0.01s, so the fade has finished before
		/// the loading HUD is removed.
		/// </summary>
		public const float GUI_BG_GUIDE_SCALE_TWEEN_TIME = 0.5f;					// 건물 짓기시 사이즈 변하는 속도
		
		/// <summary>
		/// Filled by CreateJumpAniObject and emptied by DestroyJumpAniObject, which Deactivate
		/// calls, so spawned slash objects do not outlive the mode.
		/// </summary>
		private List<GameObject> _jumpAniObjectList;								// 보드 유닛 도착시 슬래쉬 생성할 오브젝트들
		/// <summary>
		/// Set only in OnTweenZoomComplete after the defense history window is pushed and never
		/// cleared, so this instance shows that window at most once even across later
		/// reactivations.
		/// </summary>
		private bool _defenseHistoryWindowShowed;									// 방어 보고서 윈도우
		/// <summary>
		/// True from the constructor. When true, ActivateInterval whites out before removing the
		/// loading HUD and whites in after the HUD is shown.
		/// </summary>
		public bool useWhiteInOutEffect;											// 화이트아웃 연출 사용할지... (SearchWindow에서 상대 데이터 갱신시에는 사용하지 않게)
		/// <summary>
		/// Copied from Activate's isZoomIn argument. False skips the camera zoom tween and calls
		/// OnTweenZoomComplete at once.
		/// </summary>
		private bool _isEnterByZoomingIn;											// 바닥을 내려보는 형식으로 열릴 경우, 줌인해서 열릴지... (DefensResult에서는 줌인 불필요)
		/// <summary>
		/// Created near the end of ActivateInterval, so Update's null check skips it while loading;
		/// it is also skipped until the tutorial is complete and in screenshot mode.
		/// </summary>
		private Player.Bg.DoubleTouchController _doubleTouchController;				// 더블 터치 컨트롤러 (x축 회전)
		
		public List<BgObject> bgTouchableObjectList;								// Bg Touchable Object List
		
		/// <summary>
		/// The string fields marked GameObjectWeakRef hold resource paths, not objects; they are
		/// turned into prefabs through ResourceManager.LoadResource when needed. This one is the
		/// prefab CreateJumpAniObject instantiates.
		/// </summary>
		[GameObjectWeakRef]
		public string troopJumpPrefabPath;
		
		/// <summary>
		/// Range marker prefab; EnterTryProductMode scales its x and z by the building's
		/// attackRange.
		/// </summary>
		[GameObjectWeakRef]
		public string guiTileRangeObjectPrefab;
		/// <summary>
		/// Inner range marker prefab; scaled by the building's nearRange.
		/// </summary>
		[GameObjectWeakRef]
		public string guiTileNearRangeObjectPrefab;
		/// <summary>
		/// Footprint guide prefabs, one per square size from 1x1 to 6x6, picked by tile size in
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
		
		/// <summary>
		/// Root of the placement guide. Every other guide object is parented under it, so one
		/// Destroy of this root in QuitTryProductMode or DeleteSelectedBgObject removes the whole
		/// guide.
		/// </summary>
		private GameObject _guiBgGuideGo;
		private GameObject _guiBgGuideResGo;
		private GameObject _guiBgGuideFloorGo;
		/// <summary>
		/// Children of the guide root: building model, floor, the two range markers and the
		/// footprint tile guide whose colour shows whether the spot is free.
		/// </summary>
		private GameObject _guiTileRangeObjectGo;
		private GameObject _guiTileNearRangeObjectGo;
		private GameObject _guiTileGuideGo;
		
		/// <summary>
		/// World ray-hit point of the touch that began in placement mode; it is compared against
		/// the guide's tile rectangle to decide whether a drag starts.
		/// </summary>
		private Vector3 _oldTriedProductHitPos;										// Try할 때 터치한 위치
		/// <summary>
		/// Example: guide at tile (10,4) and touch hit (11.2,0,-5.1); the first tile centre is
		/// (10.5,0,-4.5), so the offset is (0.7,0,-0.6). Subtracting it while dragging keeps the
		/// guide from jumping under the finger.
		/// </summary>
		private Vector3 _offsetTriedProduct;										// Try할 때 가이드 가운데 위치와 터치한 위치와의에의 오프셋
		
		
		// Try & Create 있는 것들에 대해서는 뉴비라도 getter를 최대한 안만든다.
		// 그 이유는 new 지어 놓고 Set을 안하여 생기는 실수를 최소화 시키기 위해서다.
		public BgProductTable triedBgProductTable { get; private set; }				// Try하려는 BgProductTable
		/// <summary>
		/// Non-null from CompleteProduct until QuitTryProductMode clears it; QuitTryProductMode
		/// treats null as a plain cancel with nothing built.
		/// </summary>
		private BgTileObject _newlyCreatedBgObject;									// Try하기로 한 Bg. 건물 고르고 나서 Build 누를 때 만들어짐.
		/// <summary>
		/// Blocks repeat EnterEditMode calls while the sync and preset load are running;
		/// MoveToEditMode clears it.
		/// </summary>
		private bool _clickedEditModeButton;

		
		// partial read 이후 처리되어야 하는 action (배틀모드로 넘어가기전 partial read해야하는 것들 처리위해 temp으로 구현한거라 Action으로 구현함)
		private Action partialReadDelegate;
		
		// try product 시에 생성되는 좌표 컨펌할 때 나오는 버튼들에 대한 레퍼런스들
		private GameObject _tryProductButtonPrefab;									// Try할 때 나오는 취소, 건설하기버튼 프리팹
		/// <summary>
		/// Index 0 is the cancel button and index 1 the build button, both taken from
		/// NguiController's shared try-action buttons. Null outside placement mode.
		/// </summary>
		private Transform[] _tryProductButtons;										// Try할 때 나오는 취소, 건설하기버튼에 대한 레퍼런스들
		/// <summary>
		/// Components of the same two buttons; index 1 is refreshed every LateUpdate with
		/// _isPlaceableBgGuide.
		/// </summary>
		private TryProductBgButton[] _batchTryProductButton = new TryProductBgButton[2];
		
		/// <summary>
		/// Sets defaults before any Activate call: white-in/out and zoom-in entry are on.
		/// </summary>
		public BuildController()
		{
			_jumpAniObjectList = new List<GameObject>();
			useWhiteInOutEffect = true;
			_isEnterByZoomingIn = true;
		}


		
		/// <summary>
		/// Per-frame order matters: idle reload check first, then the camera, then the input gate,
		/// then touch handling, then placement updates; the camera still moves while game input is
		/// blocked.
		/// </summary>
		private void Update ()
		{
			// Once the reload popup is up, all per-frame work stops for good; the only way forward
			// is the popup's reload.
			if (_showReloadingPopup)
				return;
			
			// A lastInputedTime of 0 means no input has been recorded, so the idle check waits for
			// it. Example: last input at 1000 and a reload limit of 600 reloads once the server
			// clock passes 1600.
			if (JGUI.instance.lastInputedTime != 0 && Main.instance.myPlayerDataManager.isTutorialComplete && JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() - JGUI.instance.lastInputedTime > ConfigDataTable.instance.reloadTimeWhenNoInput)
			{
				// 액션로그를 보내지 않고 reload하면 복구 로직이 실패한다.
				NetworkManager.instance.SyncActionLogData(null, true, false, true);
				
				// The OK handler reloads the whole game through Main.Reload.
				PopupManager.instance.ShowMessageOK(LocalizationTable.instance.GetString(LocalizationType.SessionPopup_Title), LocalizationTable.instance.GetString(LocalizationType.SessionPopup_Desc), delegate(object arg) { Main.instance.Reload(); }, BasePopup.PopupType.SYSTEM, false, true);
				// Hands the screen sleep timeout back to the system, since the game now just waits
				// on this popup.
				Screen.sleepTimeout = SleepTimeout.SystemSetting;
				// Ensures the idle check and popup fire only once.
				_showReloadingPopup = true;

				AdMobManager.instance.RequestBanner(AdMobManager.BannerType.WHERE_ARE_YOU);
				
				return;
			}

			
			// During any drag the camera is left alone so the finger moves the dragged object
			// instead of scrolling the map.
			if (state != StateType.TRY_PRODUCT_DRAG &&
				state != StateType.SELECT_MOVE_DRAG && state != StateType.SELECT_MULTI_MOVE_DRAG)
			{
				Main.instance.quarterMapSubController.UpdateCamera();
			}
			
			if (!JGUI.instance.isGameInputAllowed)							// 인풋 막혀 있는지 확인
				return;
			
			// 새로 시작하는 유저는 startupcontroller에서 만든 튜토리얼을 위해 생성한 bgData를 튜토리얼에서 사용하기때문에 튜토리얼 전까지는 빌드컨트롤러에서 더블터치 컨트롤러를 사용하지 않는다.
			if (Main.instance.myPlayerDataManager.isTutorialComplete && _doubleTouchController != null && Main.instance.screenshotMode == false)
				_doubleTouchController.Update();

			// Null until ActivateInterval creates it after starting the zoom, so touches are
			// ignored during loading.
			if (_touchController != null)
				_touchController.Update();
			
			// try product mode의 update
			if (state == StateType.TRY_PRODUCT || state == StateType.TRY_PRODUCT_DRAG)	// try product
			{
				UpdateTryProductMode();
			}
		}

		// try product 중이면 건설 확인 버튼 위치를 가이드에 맞춘다
		private void LateUpdate()
		{
			// Runs after Update has moved the guide, so the confirm buttons follow its final
			// position for this frame.
			if (state == StateType.TRY_PRODUCT || state == StateType.TRY_PRODUCT_DRAG)
			{
				TryProduct();
			}
		}

		#region initialize

		/// <summary>
		/// Drops the button references; the button objects belong to NguiController and are not
		/// destroyed here.
		/// </summary>
		private void OnDestroy()
		{
			_tryProductButtons = null;
			_batchTryProductButton = null;
		}

		
		// BuildController가 데이터를 로딩안해도 Setting에 필요한 기본 적인 셋팅을 초기화
		public override void Init()
		{
			base.Init();
		}
		
		/// <summary>
		/// Synchronous half of entering build mode; the rest runs in ActivateInterval. For players
		/// past the tutorial, the event list is fetched first and loading starts from its callback.
		/// </summary>
		public void Activate(Dictionary<string, object> playerDataDic, bool isZoomIn = true)
		{
			Main.instance.myPlayerDataManager.isMultiSearchAttack = false;

			// 최초 Activate시에 lastInputedTime 초기화
			JGUI.instance.lastInputedTime = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();
			currentControllerType = ControllerType.BUILD;
            Main.instance.currentController = this;
            Main.instance.backButtonAction = null;

			// Input stays blocked while loading only for players past the tutorial;
			// ActivateInterval re-enables it under the same condition.
			if (Main.instance.myPlayerDataManager.isTutorialComplete)
				JGUI.instance.isGameInputAllowed = false;
			
			// 쿼터뷰 게임맵에 대한 기본 초기화
			Player.Bg.BgData.ChangeMapSize(40, 40);
			TimerManager.instance.speed = 1;

			Main.instance.gameMode = Main.GameModeType.BUILD;
			Main.instance.gameModeLoadingState = Main.GameModeLoadingState.LOADING;

			
			// 내 데이터...myPlayerData를 만든다.
			myPlayerData = new PlayerData(Main.instance.myPlayerDataManager.userId, true);
			Main.instance.myPlayerDataManager.playerData = myPlayerData;
			myPlayerData.Deserialize(playerDataDic);
			myPlayerData.ArrangeData();
			
			if(Main.instance.isFirstLoading == true)
				StartCoroutine(Main.SendNotificationDataToTapjoy());

			_isEnterByZoomingIn = isZoomIn;
			
			// Guild data and expired boosting coupons are applied after deserializing, since
			// Deserialize starts from an empty object.
			myPlayerData.SetGuildData(Main.instance.guildDataManager.myGuildData);
			myPlayerData.boostingData.RemoveExpiredBoostingCoupon();
			
			Main.instance.myPlayerDataManager.revengeAttack = false;

			// 튜토리얼을 기중이면 다시 튜토리얼부터 시작한다.
			if (Main.instance.tutorialController.IsTutorialInProgress())
			{
				Main.instance.myPlayerDataManager.isTutorialComplete = false;
			}
			
			// Players past the tutorial wait for the event list before loading; the callback
			// DidFetchEventList starts the same coroutine.
			if (Main.instance.myPlayerDataManager.isTutorialComplete)
				EventManager.instance.FetchEventList(DidFetchEventList);
			else
				StartCoroutine(ActivateInterval());
		}

		void DidFetchEventList()
		{
			StartCoroutine(ActivateInterval());
		} 
		
		/// <summary>
		/// Builds the town in a fixed order with progress steps between stages. On first loading
		/// the bar runs 55 to 100 with a message; later activations run 20 to 100 without one.
		/// </summary>
		private IEnumerator ActivateInterval()
		{
			// This quality record decides window cleanup here and whether clouds are created
			// below.
			GameQualityTable.GameQuailityRecord gameQuality = GameQualityTable.instance.GetGameQualityRecordByType(Settings.instance.gameQualityType);
			if (Main.instance.myPlayerDataManager.isTutorialComplete)
			{
				// Hidden windows and popups are destroyed on low-spec devices or when the quality
				// record or Main asks for it.
				if (JWWW.instance.myIni.lowSpec || gameQuality.clearWindowPopup || Main.instance.clearWindowPopup)
				{
					PopupManager.instance.DestroyInvisibleWindows();
					WindowManager.instance.DestroyInvisibleWindows();
				}	
			}

			if (Main.instance.myPlayerDataManager.isTutorialComplete)
			{
				EventManager.instance.FetchLimitedEventList(null);
			}
			
			yield return null;
			
			// 사운드 컨트롤러 생성
			CreateAudioController();

			if(Main.instance.isFirstLoading)
				yield return StartCoroutine(NguiController.instance.SetLoadingProgress(55, LocalizationTable.instance.GetString(LocalizationType.MainLoadingMessage_GetUserData)));
			else
				yield return StartCoroutine(NguiController.instance.SetLoadingProgress(20));

			// Back to the normal state before the map and objects exist, so placement or drag
			// states left over from earlier do not carry into the new session.
			state = StateType.NORMAL;
			
			// The camera scroll limits come from the config table.
			Main.instance.quarterMapSubController.Activate(null, ConfigDataTable.instance.scrollMinX, ConfigDataTable.instance.scrollMaxX, ConfigDataTable.instance.scrollMinZ, ConfigDataTable.instance.scrollMaxZ);
			
			CreateScenery();

			if (gameQuality.cloud)
			{
				CreateBgIslandCoverCloud(bgIslandCoverCloudNormalResourcePath);
			}

			if(Main.instance.isFirstLoading)
			    yield return StartCoroutine(NguiController.instance.SetLoadingProgress(60, LocalizationTable.instance.GetString(LocalizationType.MainLoadingMessage_GetUserData)));
			else
				yield return StartCoroutine(NguiController.instance.SetLoadingProgress(30));
			
			CreateJEffect();
			CreateAllBgObjectGo();
			
			if(Main.instance.isFirstLoading)
			    yield return StartCoroutine(NguiController.instance.SetLoadingProgress(65, LocalizationTable.instance.GetString(LocalizationType.MainLoadingMessage_GetUserData)));
			else
				yield return StartCoroutine(NguiController.instance.SetLoadingProgress(40));
			
			// Deployable tiles are marked after every building exists, since the marking depends
			// on placed objects.
			Main.instance.quarterMapSubController.InitTileCanDeploy(Color.white);
			
			// 제우스 업데이트 관련
			CreateHeroObjectGo();
			
			if(Main.instance.isFirstLoading)
			    yield return StartCoroutine(NguiController.instance.SetLoadingProgress(70, LocalizationTable.instance.GetString(LocalizationType.MainLoadingMessage_GetUserData)));
			else
				yield return StartCoroutine(NguiController.instance.SetLoadingProgress(50));
			
			// The loop runs over a ToList copy, so any change to troopObjects during
			// RefreshMyArmyShip cannot break the enumeration.
			if (myPlayerData.troopData != null)
			{			
				// 개별적 부대 오브젝트 초기화				
				List<TroopObject> troopList = myPlayerData.troopData.troopObjects.ToList();

				foreach (TroopObject troopObject in troopList) {
					myPlayerData.troopData.RefreshMyArmyShip(troopObject);
				}
			}

			// Troops are created after buildings and heroes, from whose data they are placed.
			CreateAllTroopGo();

			if(Main.instance.isFirstLoading)
			    yield return StartCoroutine(NguiController.instance.SetLoadingProgress(80, LocalizationTable.instance.GetString(LocalizationType.MainLoadingMessage_GetUserData)));
			else
				yield return StartCoroutine(NguiController.instance.SetLoadingProgress(70));

			// Turns on Update and LateUpdate; Deactivate turns them off again.
			this.enabled = true;
			
			// 미리 생성해야 하는 창들 생성
			WindowManager.instance.CreateAllPreloadWindows();
			
			if(Main.instance.isFirstLoading)
			    yield return StartCoroutine(NguiController.instance.SetLoadingProgress(90, LocalizationTable.instance.GetString(LocalizationType.MainLoadingMessage_GetUserData)));
			else
				yield return StartCoroutine(NguiController.instance.SetLoadingProgress(80));
			
			// 미리 생성해야 하는 팝업창들 생성
			PopupManager.instance.CreateAllPreloadWindows();
			
			if(Main.instance.isFirstLoading)
			    yield return StartCoroutine(NguiController.instance.SetLoadingProgress(100, LocalizationTable.instance.GetString(LocalizationType.MainLoadingMessage_GetUserData)));
			else
				yield return StartCoroutine(NguiController.instance.SetLoadingProgress(100));

			if (Main.instance.isFirstLoading)
			{
				// Login level and trophies are reported only on the first load of the session.
				FiveRocksManager.instance.TrackUserLoginLevel(Main.instance.myPlayerDataManager.playerData.basicData.level, Main.instance.myPlayerDataManager.playerData.basicData.trophy);
			}

			// The rebuild of troop queues, builders, upgrade signs and finished obstacles happens
			// after every building object exists.
			if (myPlayerData.bgData != null)
			{
				// 기존건설, 완료되지 않은 건설 목록을 재구성
				myPlayerData.bgData.RefreshTroopQueue(true, false);
				myPlayerData.bgData.RefreshBuilders(true);
				myPlayerData.bgData.RefreshUpgradableSign();
				myPlayerData.bgData.RefreshCompletedObstacle();
			}
			
			// The friend effect is attached to the cached town hall's object, so bgData and its
			// town hall must already be built.
			if(myPlayerData.socialData != null)
				myPlayerData.socialData.CreateSocialFreindEffect(myPlayerData.bgData.cachedBgTownHall.compBgObject.transform, true);
			
			if (myPlayerData.heroData != null)
				myPlayerData.heroData.RefreshTermGrowthHero();
			
			if (myPlayerData.achievementData != null)
				myPlayerData.achievementData.IsAchieve();
			
			// 가이드 진행 상태에 따라서 Ui를 불러온다
			if (Main.instance.myPlayerDataManager.isTutorialComplete && !Main.instance.myPlayerDataManager.playerData.guideData.isGuideComplete)
				NguiController.instance.CreateGuideUi();
			else if (Main.instance.myPlayerDataManager.playerData.basicData.isGuideCompleteNoticeViewed)
				NguiController.instance.CreateHintUi();

			// 땅이 넓어진 만큼 해당 영역을 설치 가능하도록 제한을 풀어주어야 한다.
			Main.instance.myPlayerDataManager.playerData.bgData.UpdateCanDeployArea(true);

			// ShowNoticeList waits for the next state, ZOOM_COMPLETE, which OnTweenZoomComplete
			// sets.
			Main.instance.gameModeLoadingState = Main.GameModeLoadingState.LOAD_COMPLETE;
			
			// The fade is started only if the white overlay is not already showing.
			if (useWhiteInOutEffect == true && WhiteInOut.instance.gameObject.activeSelf == false)
			{
				WhiteInOut.instance.WhiteOut(GUI_BG_GUIDE_SCALE_TWEEN_TIME); // 어느정도 기다렸다가 WhiteIn한다.
				yield return new WaitForSeconds(GUI_BG_GUIDE_SCALE_TWEEN_TIME + .01f);				
			}

			yield return null;

			// The loading HUD is removed and unused assets unloaded before the build HUD appears.
			yield return StartCoroutine(NguiController.instance.DeactivateLoadingHud());
			yield return StartCoroutine(ResourceManager.instance.UnloadUnusedAssets());

			NguiController.instance.ActivateHud(NguiController.HudType.Build);
			// The coupon UI is refreshed only when the HUD object has a BuildHud component.
			BuildHud buildHud = NguiController.instance.buildHud.GetComponent<BuildHud>();
			if(buildHud != null)
			{
				buildHud.UpdateBoostingCouponUi();
			}

			yield return null;
			
			// 배경음 틀어줘
			PlayBackgroundMusic();
			
			// end condition - 게임 시작하자마자 WhiteIn을 추가..
			if (useWhiteInOutEffect == true)
				WhiteInOut.instance.WhiteIn(2f);
			
			// 게임 입장시 카메라를 servertime을 내려보는 뷰에서 줌인해서 연출한다.
			if (_isEnterByZoomingIn)
			{
				// 항상 일정한 높이에서 회전줌인으로 시작하는데, 이때 쿼터카메라의 높이에 따라서 줌인 영역이 변경될 수 있으므로
				// 맵의 크기에 따라서 변경해줍니다.
				float orthographicSize = (Main.instance.quarterMapSubController.scrollMaxZ - Main.instance.quarterMapSubController.quarterMapCameraParentGo.transform.position.y) * 0.5f;

				// 맵을 보여줘라
				Main.instance.quarterMapSubController.TweenZoom(
					Main.instance.quarterMapSubController.quarterMapCameraParentGo.transform.position,
					orthographicSize,
					Main.instance.quarterMapSubController.quarterMapCameraParentGo.transform.position,		// focus도 그대로 유지시켜서 회전하지 않게 한다
					10f,
					1.3f,
					OnTweenZoomComplete);
			}
			else
			{
				// With no zoom, completion runs right away, before the touch controllers below
				// exist.
				OnTweenZoomComplete();	// 바로 컨트롤러 활성화						
			}
			
			// Selection, arrow and touch controllers are created after the zoom starts; until the
			// TouchController exists, Update skips touch handling.
			multiSelectableObjectGroup = new BgMultiSelectableObject(null);
			selectArrowController = new SelectArrowController();	// 연결되지 않은 터치 컨트롤러
			
			_doubleTouchController = new DoubleTouchController(false);
			

			_touchController = new TouchController();		// 동기화된 PlayerData가 완성되면 바로 TouchController을 생성해지도록 구현
			// All four touch events are routed to handlers inherited from BaseController.
			_touchController.OnTouchBeganHandler += OnTouchBegan;
			_touchController.OnTouchMovedHandler += OnTouchMoved;
			_touchController.OnTouchEndedHandler += OnTouchEnded;
			_touchController.OnTouchPressurePressedHandler += OnTouchPressurePressed;

			// 파괴된 오브젝트가 있다면 데미지 표시하기
			myPlayerData.bgData.ShowDamagedAllBgObject();

			// 리뷰 팝업 체크
			int show_review = PlayerPrefs.GetInt("SHOW_REVIEW");
			if (show_review > 0)
			{
				PlayerPrefs.SetInt("SHOW_REVIEW", 0);
				PlayerPrefs.Save();
				PopupManager.instance.ShowReviewBeforePopup();
			}
			
			// 인앱결재 확인
			if (IAPManager.instance.IsTransaction)
			{
				IAPManager.instance.IsTransaction = false;
				PopupManager.instance.ShowMessageOK(LocalizationType.PurchasePopup_Title, LocalizationType.PurchasePopup_Desc, null, BasePopup.PopupType.SYSTEM, true, false);
			}

			// 메시지 체크
			if (Main.instance.myPlayerDataManager.playerData.basicData.guildUid > 0)
			{
				string msg_oid = PlayerPrefs.GetString("MSG_OID");
				if (!string.IsNullOrEmpty(msg_oid))
				{
					// 받았던 놈인지 검사
					// 로컬에 지난 메시지의 ID를 가지고 있고
					// 서버에 메시지를 새롭게 받았는지 체크한다 
					Dictionary<string, object> p_Data = new Dictionary<string, object>();
					p_Data.Add("msg_oid", msg_oid);
					p_Data.Add("guild_uid", Main.instance.myPlayerDataManager.playerData.basicData.guildUid);
					NetworkManager.instance.RequestChatNews(p_Data, DidGetChatNews);
				}
			}
			
			FiveRocksManager.instance.SetTownHallLevel(myPlayerData.bgData.GetTownHallLevel());
			FiveRocksManager.instance.SetUserTrophy(myPlayerData.basicData.trophy);

			//튜토리얼 완료 상태일경우, FiveRocks의 Interstitial 네트워크를 통한 Ad Request를 합니다.
			if (Main.instance.myPlayerDataManager.isTutorialComplete && FiveRocksManager.instance.HasPlacementContent("test"))
			{
				FiveRocksManager.instance.ShowPlacementContent("test");
			}

			// These reports run once per day: the flag is cleared after sending.
			if (Main.instance.isFirstLoginToday)
			{
				FiveRocksManager.instance.TrackPossessionGemAether(Main.instance.myPlayerDataManager.playerData.basicData.gem, Main.instance.myPlayerDataManager.playerData.bgData.totalAether, Main.instance.myPlayerDataManager.playerData.basicData.trophy);
				FiveRocksManager.instance.TrackPossessionGoldNectar(Main.instance.myPlayerDataManager.playerData.bgData.totalGold, Main.instance.myPlayerDataManager.playerData.bgData.totalNectar);
				FiveRocksManager.instance.TrackPossessionHero(Main.instance.myPlayerDataManager.playerData.heroData.GetHeroCountByGrade(6), Main.instance.myPlayerDataManager.playerData.heroData.GetHeroCountByGrade(5), Main.instance.myPlayerDataManager.playerData.heroData.GetHeroCountByGrade(4));
				FiveRocksManager.instance.TrackPossessionHero2(Main.instance.myPlayerDataManager.playerData.heroData.GetHeroCountByGrade(7));
				FiveRocksManager.instance.TrackPossessionTranscendHero(Main.instance.myPlayerDataManager.playerData.heroData.GetTranscendedHeroCountByGrade(5), Main.instance.myPlayerDataManager.playerData.heroData.GetTranscendedHeroCountByGrade(6), Main.instance.myPlayerDataManager.playerData.heroData.GetTranscendedHeroCountByGrade(7));
				EmblemTable gloryEmblemTable = HeroTable.instance.GetEmblemTable(EmblemTable.EmblemType.EMBLEM_GLORY);
				EmblemTable fireEmblemTable = HeroTable.instance.GetEmblemTable(EmblemTable.EmblemType.EMBLEM_FIRE);
				EmblemTable wisdomEmblemTable = HeroTable.instance.GetEmblemTable(EmblemTable.EmblemType.EMBLEM_WISDOM);
				EmblemTable greedEmblemTable = HeroTable.instance.GetEmblemTable(EmblemTable.EmblemType.EMBLEM_GREED);
				EmblemTable adventureEmblemTable = HeroTable.instance.GetEmblemTable(EmblemTable.EmblemType.EMBLEM_ADVENTURE);
				FiveRocksManager.instance.TrackPossessionEmblem(Main.instance.myPlayerDataManager.playerData.inventoryData.GetEmblemCount(gloryEmblemTable.id), Main.instance.myPlayerDataManager.playerData.inventoryData.GetEmblemCount(fireEmblemTable.id), Main.instance.myPlayerDataManager.playerData.inventoryData.GetEmblemCount(wisdomEmblemTable.id));
				FiveRocksManager.instance.TrackPossessionEmblem1(Main.instance.myPlayerDataManager.playerData.inventoryData.GetEmblemCount(greedEmblemTable.id), Main.instance.myPlayerDataManager.playerData.inventoryData.GetEmblemCount(adventureEmblemTable.id));
				FiveRocksManager.instance.TrackVipLevel((int)Main.instance.myPlayerDataManager.playerData.vipData.vipPointAdded, (int)Main.instance.myPlayerDataManager.playerData.vipData.vipPoint, Main.instance.myPlayerDataManager.playerData.vipData.grade);
				
				FiveRocksManager.instance.TrackReturningUser(Main.instance.myPlayerDataManager.playerData.bgData.GetTownHallLevel(), Main.instance.myPlayerDataManager.playerData.basicData.level, Main.instance.lastLoginTime);
				FiveRocksManager.instance.TrackConnectedService(Main.instance.myPlayerDataManager.playerData.basicData.level, Main.instance.myPlayerDataManager.playerData.bgData.GetTownHallLevel(), GameServiceManager.instance.currentIntegratedServiceType);
				FiveRocksManager.instance.TrackDeviceSpec();
				FiveRocksManager.instance.TrackGraphicMode(Settings.instance.gameQualityType);
				
				Main.instance.isFirstLoginToday = false;
			}

			// Shown only when the welcome notice was seen and at least one hero collection reward
			// is waiting.
			if (Main.instance.myPlayerDataManager.playerData.basicData.isWelcomeNoticeViewed && Main.instance.myPlayerDataManager.playerData.heroData.heroCollectionRewardCount > 0)
			{
				NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.HeroCollectionReward_Enable), 4f);
			}

			Main.instance.myPlayerDataManager.playerData.basicData.ResetHeroRankingListConnectedTime();
			
			// 최초 게임 입장시 lastInputedTime 초기화    튜토리얼이 끝났을 경우에만 lastInputedTime 초기화
			JGUI.instance.lastInputedTime = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();
			if (Main.instance.myPlayerDataManager.isTutorialComplete)
				JGUI.instance.isGameInputAllowed = true;
			
			// Notices are fetched only on the first load of the session and only for players past
			// the tutorial.
			if (Main.instance.isFirstLoading && Main.instance.myPlayerDataManager.isTutorialComplete)
			{
				PlayerPrefs.SetInt("AttackMode", 0);
				EventManager.instance.FetchNoticeList(FetchNoticeCallback);
			}
			
			// Cleared here, so every first-loading branch earlier in this coroutine applies only
			// on the first run.
			Main.instance.isFirstLoading = false;
			
			//게임 품질 체크
			if(Main.instance.myPlayerDataManager.isTutorialComplete && string.IsNullOrEmpty(PlayerPrefs.GetString("gamequalitycheck")) && JWWW.instance.myIni.marketType != AssistantSystem.J.JWWW.MyIni.MarketType.FACEBOOK_CANVAS)
			{
				OneButtonPopup.InitArguments arguments = new OneButtonPopup.InitArguments();
				arguments.titleText = LocalizationTable.instance.GetString(LocalizationType.GameQualityCheckPopup_Title);
				arguments.descText = LocalizationTable.instance.GetString(LocalizationType.GameQualityCheckPopup_Desc);
				arguments.buttonText = LocalizationTable.instance.GetString(LocalizationType.AttackHud_OK);
				arguments.buttonClickHandler = CloseGameQualityPopup;
				arguments.closeButtonClilckHandler = CloseGameQualityPopup;
				PopupManager.instance.Enqueue<OneButtonPopup>(arguments, BasePopup.PopupType.NORMAL);
			}
		}
		
		/// <summary>
		/// Handles both the button and the close box, so either one marks the check as done.
		/// </summary>
		private void CloseGameQualityPopup(object arg)
		{
			PopupManager.instance.Dequeue();
			
			PlayerPrefs.SetString("gamequalitycheck", "ok");
		}
		
		/// <summary>
		/// Stores "ticks;count;showPopUp" in PlayerPrefs; for example 1234, 2, true gives
		/// "1234;2;True", since bool appends as True or False.
		/// </summary>
		private void SaveAccountLink(long ticks, int count, bool showPopUp)
		{
			StringBuilder builder = new StringBuilder();
			builder.Append(ticks);
			builder.Append(";");
			builder.Append(count);
			builder.Append(";");
			builder.Append(showPopUp);
			PlayerPrefs.SetString("AccountLink", builder.ToString());
			PlayerPrefs.Save();
		}

		private void OnRefreshServerInboxData()
		{
			NguiController.instance.buildHud.GetComponent<BuildHud>().CheckInboxCount();
		}
		
		/// <summary>
		/// Last stage of entering; sets ZOOM_COMPLETE and shows post-login popups for logged-in
		/// players past the tutorial.
		/// </summary>
		private void OnTweenZoomComplete()
		{
			Main.instance.gameModeLoadingState = Main.GameModeLoadingState.ZOOM_COMPLETE;
				
			if (Main.instance.tutorialController.isShowContinueTutorialPopup)
				Main.instance.tutorialController.OpenTutorialContinuePopup();
			
			if (Main.instance.myPlayerDataManager.isTutorialComplete && !Main.instance.myPlayerDataManager.playerData.guideData.isGuideComplete)
				Main.instance.guideSubController.Activate();
			else if (Main.instance.myPlayerDataManager.playerData.basicData.isGuideCompleteNoticeViewed)
				Main.instance.hintSubController.Activate();
			
			if (Main.instance.loginStepCompleted && Main.instance.myPlayerDataManager.isTutorialComplete)
			{
				// 방어기록이 있다면 알림 팝업을 띄운다
				NguiController.instance.buildHud.GetComponent<BuildHud>().SetNewBattleLogIcon(false);
				
				if (Main.instance.myPlayerDataManager.playerData.battleLogData.battleLogs.Count() > 0)
				{
					List<BattleLog> battleLog = Main.instance.myPlayerDataManager.playerData.battleLogData.battleLogs.ToList();
					// Only defense logs count; attack logs are dropped.
					List<BattleLog> battleLogDefenseOnly = battleLog.Where(battleLog1 => battleLog1.isDefenseLog == true).ToList();
					
					if (battleLogDefenseOnly.Count > 0)
					{
						// Arguments are swapped in the compare, so the sort is newest first.
						// Example: start times 100, 300, 200 become 300, 200, 100, and element 0
						// is the latest.
						battleLogDefenseOnly.Sort(delegate(BattleLog cmp2, BattleLog cmp1) { return cmp1.battleStartTime.CompareTo(cmp2.battleStartTime); });

						// Only a defense that started after the previous login opens the report
						// and lights the icon.
						if (battleLogDefenseOnly.ElementAt(0).battleStartTime - Main.instance.myPlayerDataManager.playerData.prevLoginTime > 0)
						{
							if (_defenseHistoryWindowShowed == false)
							{
								NguiController.instance.buildHud.GetComponent<BuildHud>().SetNewBattleLogIcon(true);
								
								WindowManager.instance.PushWindow<DefenseHistoryWindow>(battleLogDefenseOnly);
								_defenseHistoryWindowShowed = true;
							}
						}
					}
				}
				
				EventManager.instance.CheckSpecialOffer();

				// The comeback popup's close handler clears inactiveUserReward, so it is not
				// queued again.
				if (Main.instance.inactiveUserReward)
				{
					ComebackPopup.InitArgument arg = new ComebackPopup.InitArgument();
					arg.closeButtonClickHandler = OnComebackUserPopupViewed;
					PopupManager.instance.Enqueue<ComebackPopup>(arg, BasePopup.PopupType.NORMAL);
				}
				
				// The daily reward is requested only after the tutorial, when the manager asks for
				// it and the welcome notice has been seen.
				if (Main.instance.myPlayerDataManager.loginAfterTutorialEnd && Main.instance.myPlayerDataManager.showDailyReward && Main.instance.myPlayerDataManager.playerData.basicData.isWelcomeNoticeViewed)
				{
					NetworkManager.instance.RequestDailyReward(false);
				}
				
				if (Main.instance.myPlayerDataManager.playerData.basicData.isGodLeagueViewAllowed)
				{
					PopupManager.instance.Enqueue<GodLeaaguePopup>(null, BasePopup.PopupType.NORMAL);
				}
				
				List<string> achievements = myPlayerData.achievementData.completedAchievementsIDs.ToList();
				// Trophies and completed achievements are pushed to the game service of the
				// current market; other markets do nothing here.
				switch (JWWW.instance.myIni.marketType)
				{
					case JWWW.MyIni.MarketType.APPSTORE_GLOBAL:
						GameServiceManager.instance.SetLeaderboardPoint(GameServiceManager.GameServiceType.GameCenter, GameServiceManager.LeaderboardType.Trophy, Main.instance.myPlayerDataManager.playerData.basicData.trophy);
						GameServiceManager.instance.SyncAchievements(GameServiceManager.GameServiceType.GameCenter, achievements);
						break;
					case JWWW.MyIni.MarketType.GOOGLE_GLOBAL:
						GameServiceManager.instance.SetLeaderboardPoint(GameServiceManager.GameServiceType.GooglePlay, GameServiceManager.LeaderboardType.Trophy, Main.instance.myPlayerDataManager.playerData.basicData.trophy);
						GameServiceManager.instance.SyncAchievements(GameServiceManager.GameServiceType.GooglePlay, achievements);
						break;
					case JWWW.MyIni.MarketType.WINDOWS_STORE:
						UnityPluginManager.instance.UpdateLiveTileForTrophy(Main.instance.myPlayerDataManager.playerData.basicData.trophy);
						break;
					default:
						break;
				}
			}

			// Called with false here after ActivateInterval called it with true during loading.
			Main.instance.myPlayerDataManager.playerData.bgData.UpdateCanDeployArea(false);
		}

		/// <summary>
		/// Tears down in roughly the reverse of ActivateInterval: UI and windows, map and clouds,
		/// heroes, troops, buildings, effects, then controllers, audio and timers.
		/// </summary>
		public override void Deactivate()
		{
			CloseBgMenu();

			WindowManager.instance.PopAllWindow();
			NguiController.instance.RemoveProgressBarAll();
			NguiController.instance.ActivateHud(NguiController.HudType.None);
			Main.instance.gameModeLoadingState = Main.GameModeLoadingState.NONE;

			DestroyBgIslandCoverCloud();
			DestroyScenery();
			Main.instance.quarterMapSubController.Deactivate();

			if (Main.instance.hintSubController.IsActive())
			{
				Main.instance.hintSubController.Deactivate();
			}
			DestroyHeroObjectGo();
			DestroyAllTroopGo();
			DestroyAllBgObjectGo();
			DestroyJEffect();
			
			// The selection group is dropped and the arrow controller destroyed; ActivateInterval
			// creates fresh ones on the next activation.
			multiSelectableObjectGroup = null;
			selectArrowController.Destroy();
			DestroyJumpAniObject();
			
			DestroyAudioController();

			// Clearing timers stops building and hero timers that refer to objects just destroyed.
			TimerManager.instance.Clear();
			Main.instance.currentController = null;
			
			GameQualityTable.GameQuailityRecord gameQuality = GameQualityTable.instance.GetGameQualityRecordByType(Settings.instance.gameQualityType);
			// The build HUD object is destroyed outright only when the quality record or Main asks
			// for it.
			if (gameQuality.clearHud || Main.instance.clearHud)
			{
				UnityEngine.Object.Destroy(NguiController.instance.buildHud.gameObject);
			}
			
			// Stops Update and LateUpdate until ActivateInterval enables the controller again.
			this.enabled = false;
		}

		
		// 다른 Controller로 넘어간다.
		public override void Exit(Main.GameModeType gameMode, object argument)
		{
			// BuildController를 떠날때 진행중인 애니메이션이 종료되는 것을 기다린다.
			// 진행을 조금이라도 차단하려는 목적으로 ExitInterval에서 조건문 처리를 하고 있는데,
			// 해당 조건문이 실행되서 메소드 종료되기전에 빌드 컨트롤러 활성 상태가 false로 변경되어 강제종료되면서... Destroy처리 조건에 체크되지 않고, 그대로 메모리 상에 남게 된다.
			// 이것을 방지하기 위해서 변경되더라도 상관이 없는 부분이라고 생각되므로 StartCoroutine으로 ed.
			StartCoroutine(ExitInterval(gameMode, argument));
		}
		
		/// <summary>
		/// Pops the top window, waits a frame, leaves move and placement modes, deactivates, waits
		/// another frame, stops audio, then starts the target mode with the keys read from
		/// argument.
		/// </summary>
		private IEnumerator ExitInterval(Main.GameModeType gameMode, object argument)
		{
			WindowManager.instance.PopWindow();
			
			yield return null;
			
			QuitSelectMoveMode();

			QuitTryProductMode();
			DestroyTryProductButtons();
			Deactivate();

			yield return null;
			AudioController.StopAll(2f);
			
			// new Mode Activate
			switch(gameMode)
			{
				case Main.GameModeType.BUILD:
                {
                    // BUILD reactivates this controller. Without PLAYER_DATA the data is null, and
                    // without IS_ZOOM the entry zooms in.
                    Dictionary<string, object> dic = argument as Dictionary<string, object>;

                    Dictionary<string, object> playerData = null;
                    if (dic.ContainsKey("PLAYER_DATA"))
                        playerData = dic.GetObject("PLAYER_DATA") as Dictionary<string, object>;

                    bool isZoomIn = true;
                    if (dic.ContainsKey("IS_ZOOM"))
                        isZoomIn = dic.GetBool("IS_ZOOM");

                    Activate(playerData, isZoomIn);

                    break;
                }
				
				case Main.GameModeType.REPLAY:
					// REPLAY expects argument to be the BattleLog itself.
					BattleLog battleLog = argument as BattleLog;
					Main.instance.replayController.Activate(null, battleLog);
					break;

				case Main.GameModeType.TRAINING:
					Dictionary<string, object> paramDic = argument as Dictionary<string, object>; 

					Dictionary<string, object> trainingPlayerData = null;
					if (paramDic.ContainsKey("PLAYER_DATA"))
						trainingPlayerData = paramDic.GetObject("PLAYER_DATA") as Dictionary<string, object>;

					Dictionary<string, object> enemyPlayerData = null;
					if (paramDic.ContainsKey("ENEMY_DATA"))
						enemyPlayerData = paramDic.GetObject("ENEMY_DATA") as Dictionary<string, object>;
					
					MissionInfoTable missionInfoTableForTraining = null;
					if (paramDic.ContainsKey("MISSION_INFO_TABLE"))
						missionInfoTableForTraining = (paramDic.GetObject("MISSION_INFO_TABLE") as MissionInfoTable);
					
					// DEFAULT_BATTLE_LOG_ID means the battle is not a revenge.
					int revengeBattleLogId = BattleController.DEFAULT_BATTLE_LOG_ID;
					if (paramDic.ContainsKey("REVENGE_BATTLE_ID"))
						revengeBattleLogId = (int)paramDic.GetInt("REVENGE_BATTLE_ID");
					
					// Training results are always of the self-attack kind here.
					TrainingController.TraingModeResultType resultType = TrainingController.TraingModeResultType.SELF_ATTACK_RESULT;
					
					TrainingController.TrainingBattleParam trainingParam = new TrainingController.TrainingBattleParam();
					trainingParam.playerData = trainingPlayerData;
					trainingParam.enemyPlayerData = enemyPlayerData;
					trainingParam.missionTable = missionInfoTableForTraining;
					trainingParam.revengeBattleLogId = revengeBattleLogId;
					trainingParam.traingModeResultType = resultType;
					
					Main.instance.trainingController.Activate(trainingParam);
					break;

				case Main.GameModeType.ATTACK:
					// ATTACK uses the same keys as TRAINING; the revenge id stays
					// DEFAULT_BATTLE_LOG_ID unless REVENGE_BATTLE_ID is present.
					Dictionary<string, object> paramDicForAttack = argument as Dictionary<string, object>; 

					Dictionary<string, object> attackPlayerData = null;
					if (paramDicForAttack.ContainsKey("PLAYER_DATA"))
						attackPlayerData = paramDicForAttack.GetObject("PLAYER_DATA") as Dictionary<string, object>;

					Dictionary<string, object> enemyPlayerDataForAttack = null;
					if (paramDicForAttack.ContainsKey("ENEMY_DATA"))
						enemyPlayerDataForAttack = paramDicForAttack.GetObject("ENEMY_DATA") as Dictionary<string, object>;
					
					MissionInfoTable missionInfoTable = null;
					if(paramDicForAttack.ContainsKey("MISSION_INFO_TABLE"))
						missionInfoTable = (paramDicForAttack.GetObject("MISSION_INFO_TABLE") as MissionInfoTable);
					
					int revengeAttackId = BattleController.DEFAULT_BATTLE_LOG_ID;
					if (paramDicForAttack.ContainsKey("REVENGE_BATTLE_ID"))
						revengeAttackId = (int)paramDicForAttack.GetInt("REVENGE_BATTLE_ID");
					
					BattleController.BattleParam attackParam = new BattleController.BattleParam();
					attackParam.playerData = attackPlayerData;
					attackParam.enemyPlayerData = enemyPlayerDataForAttack;
					attackParam.missionTable = missionInfoTable;
					attackParam.revengeBattleLogId = revengeAttackId;
					
					Main.instance.attackController.Activate(attackParam);
					break;

				case Main.GameModeType.ATTACK_MISSION:
					Dictionary<string, object> paramDicForAttackMission = argument as Dictionary<string, object>;

					MissionInfoTable missionInfoTableForAttackMission = null;
					if (paramDicForAttackMission.ContainsKey("MISSION_INFO_TABLE"))
						missionInfoTableForAttackMission = (paramDicForAttackMission.GetObject("MISSION_INFO_TABLE") as MissionInfoTable);
					
					BattleController.BattleParam attackMissionParam = new BattleController.BattleParam();
					// Player data comes from tempMyPlayerDataDic, not from argument, so the
					// snapshot should be up to date before Exit is called with this mode.
					attackMissionParam.playerData = tempMyPlayerDataDic;
					attackMissionParam.missionTable = missionInfoTableForAttackMission;
					Main.instance.attackController.Activate(attackMissionParam);

					break;
				
				case Main.GameModeType.DEFENSE_MISSION:
					Dictionary<string, object> paramDicForDefenseMision = argument as Dictionary<string, object>;

					MissionCommonTable missionCommonTableForDefenseMission = null;
					if (paramDicForDefenseMision.ContainsKey("MISSION_INFO_TABLE"))
						missionCommonTableForDefenseMission = paramDicForDefenseMision.GetObject("MISSION_INFO_TABLE") as MissionCommonTable;
					
					BattleController.BattleParam defenseMissionParam = new BattleController.BattleParam();
					defenseMissionParam.playerData = tempMyPlayerDataDic;
					defenseMissionParam.missionTable = missionCommonTableForDefenseMission;
					
					Main.instance.defenseMissionController.Activate(defenseMissionParam);

					break;

				case Main.GameModeType.GUILD:
				case Main.GameModeType.GUILD_FORT:
					// Both guild modes do nothing when argument is null.
					if (argument != null)
					{
						// 길드홀 수리 여부와 현재 자원을 넘겨준다
						bool isRepaired = false;
						// The guild hall counts as unrepaired when it is not cached.
						if (myPlayerData.bgData.cachedGuildHall != null)
							isRepaired = myPlayerData.bgData.cachedGuildHall.isRepaired;

						// The current gem and nectar totals are handed to the guild controller
						// under GEM and NECTAR.
						Dictionary<string, int> resourceDicBackup = new Dictionary<string, int>();
						resourceDicBackup.Add("GEM", myPlayerData.basicData.gem);
						resourceDicBackup.Add("NECTAR", myPlayerData.bgData.totalNectar);

						Dictionary<string, object> paramDicForGuild = argument as Dictionary<string, object>;

						Main.instance.guildController.Activate(null, paramDicForGuild, myPlayerData.basicData.guildUid, isRepaired, gameMode, resourceDicBackup, true);
					}
					break;

				case Main.GameModeType.GUILD_ATTACK:
					if (argument != null)
					{
						Dictionary<string, object> guildAttackParam = argument as Dictionary<string, object>;

						Dictionary<string, object> paramGuildAttackPlayerData = null;
						if (guildAttackParam.ContainsKey("PLAYER_DATA"))
							paramGuildAttackPlayerData = guildAttackParam.GetObject("PLAYER_DATA") as Dictionary<string, object>;

						Dictionary<string, object> paramGuildAttackEnemyPlayerData = null;
						if (guildAttackParam.ContainsKey("ENEMY_DATA"))
							paramGuildAttackEnemyPlayerData = guildAttackParam.GetObject("ENEMY_DATA") as Dictionary<string, object>;

						BattleController.BattleParam param = new BattleController.BattleParam();
						param.playerData = paramGuildAttackPlayerData;
						param.enemyPlayerData = paramGuildAttackEnemyPlayerData;

						Main.instance.guildAttackController.Activate(param);
					}
					break;

				case Main.GameModeType.GUILD_WAR:
					if (argument != null)
					{
						Dictionary<string, object> guildWarParam = argument as Dictionary<string, object>;

						Dictionary<string, object> playerData = null;
						if (guildWarParam.ContainsKey("PLAYER_DATA"))
							playerData = guildWarParam.GetObject("PLAYER_DATA") as Dictionary<string, object>;

						GuildWarController.ReadyParam param = new GuildWarController.ReadyParam();
						param.playerData = playerData;
						
						Main.instance.guildWarController.Activate(param);
					}
					break;

				case Main.GameModeType.VISIT:
					if (argument != null)
					{
						// Only a FRIEND_PLAYER_DATA entry starts a visit; otherwise the mode
						// switch ends with nothing activated.
						Dictionary<string, object> paramDicForVisit = argument as Dictionary<string, object>;

						// 친구 유저의 기존데이터 복제한 데이터 형태
						if (paramDicForVisit.ContainsKey("FRIEND_PLAYER_DATA"))
						{
							object friendPlayerDataDic = paramDicForVisit.GetObject("FRIEND_PLAYER_DATA");
							Main.instance.visitController.Activate(null, friendPlayerDataDic as Dictionary<string, object>, null);
						}
					}
					break;

				case Main.GameModeType.HADES_MISSION:
					if (argument != null)
					{
						Dictionary<string, object> paramGuildAttackPlayerData = null;

						Dictionary<string, object> paramDicForVisit = argument as Dictionary<string, object>;
						if (paramDicForVisit.ContainsKey("PLAYER_DATA"))
							paramGuildAttackPlayerData = paramDicForVisit.GetObject("PLAYER_DATA") as Dictionary<string, object>;

						Dictionary<string, object> paramGuildAttackEnemyPlayerData = null;
						if (paramDicForVisit.ContainsKey("ENEMY_DATA"))
							paramGuildAttackEnemyPlayerData = paramDicForVisit.GetObject("ENEMY_DATA") as Dictionary<string, object>;

						// Stays empty when MISSION_ID is absent.
						string missionId = string.Empty;
						if (paramDicForVisit.ContainsKey("MISSION_ID"))
							missionId = paramDicForVisit.GetString ("MISSION_ID");
						
						BattleController.BattleParam param = new BattleController.BattleParam();
						param.playerData = paramGuildAttackPlayerData;
						param.enemyPlayerData = paramGuildAttackEnemyPlayerData;
						param.hadesMissionId = missionId;
						
						Main.instance.hadesMissionController.Activate(param);
					}

					break;
			}
		}
		#endregion initialize


		#region Troop

		// Troop 생성 및 움직임 시작
		private void CreateAllTroopGo()
		{
			// 건물 내에서의 유닛의 생성
			myPlayerData.troopData.CreateAllTroopGo(Vector3.zero, null, TroopRaceType.HUMAN, true);
			
			// 마을에서 보이는 주민 생성
			for (int i = 0; i < 7; i++)
			{
				myPlayerData.troopData.CreateNewVillgerObject(true, true, TroopRaceType.HUMAN, 1);
			}
		}
		
		// Troop 삭제
		private void DestroyAllTroopGo()
		{
			myPlayerData.troopData.DestroyAllTroopGo();
		}
		
		#endregion Troop
		
		#region Audio
		
		// Audio 컨트롤러 생성
		protected override void CreateAudioController()
		{
			base.CreateAudioController();
		}
		
		// Audio 컨트롤러 삭제
		protected override void DestroyAudioController()
		{
			base.DestroyAudioController();
		}

		#endregion Audio

		#region DynamicData- TryProduct, JumpAni, Temp Player, Touch에서 현재 State에서 필요한 데이터..)

		// Temp Player Data를 저장
		public void SaveMyTempPlayerData()
		{
			// Replaces the snapshot with a fresh serialization of the live player data; attack,
			// edit and reload paths all read this dictionary.
			tempMyPlayerDataDic = Main.instance.myPlayerDataManager.playerData.Serialize();
		}

		/// <summary>
		/// Shared snapshot used by Exit, the partial-read merge and every failure path that calls
		/// Activate.
		/// </summary>
		public Dictionary<string, object> tempMyPlayerDataDic { get; set; }

		/// <summary>
		/// Makes a snapshot if none exists, then swaps the value only for a key that is already
		/// there; an unknown key leaves the dictionary unchanged.
		/// </summary>
		public void ChangeMyTempPlayerData(string key, object data)
		{
			if (tempMyPlayerDataDic == null)
				tempMyPlayerDataDic = Main.instance.myPlayerDataManager.playerData.Serialize();

			if (tempMyPlayerDataDic.ContainsKey(key))
			{
				tempMyPlayerDataDic.Remove(key);
				tempMyPlayerDataDic.Add(key, data);
			}
		}
		#endregion DynamicData- TryProduct, JumpAni, Temp Player Data, Touch에서 현재 State에서 필요한 데이터..)

		#region Try & Create Bg

		// 건설할 건물을 골랐다. 확인 버튼을 만들고 건물 배치 모드로 들어간다.
		public void TryProduct(BgProductTable bgProductTable)
		{
			// A false result means buttons are already set up, so a second placement request while
			// one is active is ignored.
			if (!CreateTryProductButtons())
				return;

			QuitSelectMoveMode();
			NguiController.instance.DisableTouchActionButton(true, false);
			EnterTryProductMode(bgProductTable);
		}

		// 취소, 건설하기 버튼 활성화
		private bool CreateTryProductButtons()
		{
			// _isInitialized is true while placement buttons are shown; DestroyTryProductButtons
			// clears it.
			if (_isInitialized)
				return false;

			_isInitialized = true;
			_tryProductButtons = new Transform[2];

			// The two shared buttons are turned on and their components cached: index 0 cancel,
			// index 1 build.
			_tryProductButtons[0] = NguiController.instance.tryActionButtons[BaseTryActionOnBgButton.TryActionType.CANCEL];
			_tryProductButtons[0].gameObject.SetActive(true);
			_batchTryProductButton[0] = _tryProductButtons[0].GetComponent<TryProductBgButton>();

			_tryProductButtons[1] = NguiController.instance.tryActionButtons[BaseTryActionOnBgButton.TryActionType.BUILD];
			_tryProductButtons[1].gameObject.SetActive(true);
			_batchTryProductButton[1] = _tryProductButtons[1].GetComponent<TryProductBgButton>();
			// The build button starts showing the placeable flag from the last guide position;
			// EnterTryProductMode then sets the real one.
			_batchTryProductButton[1].Activate(_isPlaceableBgGuide, true);

			return true;
		}

		// 취소, 건설하기 버튼 비활성화
		private void DestroyTryProductButtons()
		{
			// Clears the guard first, hides any button still held, drops the array and re-enables
			// the touch action buttons disabled by TryProduct.
			_isInitialized = false;

			if (_tryProductButtons != null)
			{
				foreach (Transform button in _tryProductButtons)
				{
					if (button.gameObject != null)
						button.gameObject.SetActive(false);
				}
				_tryProductButtons = null;
			}

			NguiController.instance.DisableTouchActionButton(false, false);
		}

		/// <summary>
		/// Cancel path: buttons go first, then the mode is left with a forced quit.
		/// </summary>
		public override void QuitTryProduct()
		{
			DestroyTryProductButtons();
			QuitTryProductMode(true);
		}

		// 건설하기 버튼을 눌렀을 때
		public void BuyProduct()
		{
			// A blocked spot only shows a message. When no builder is free, the popup retries
			// BuyProduct through its callback.
			if (_isPlaceableBgGuide)
			{
				if (!myPlayerData.bgData.IsBuilderFree(triedBgProductTable))
				{
					PopupHelper.instance.NeedBuilderPopup(BuyProduct);
					return;
				}

				CompleteProduct();
			}
			else
			{
				NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_CantPlace), 5f);
			}
		}

		// 자원을 소비하고 실제로 건물을 만든다
		public void CompleteProduct()
		{
			if (triedBgProductTable.level == 0)
			{
				BgProductTable nextTable = Main.instance.myPlayerDataManager.playerData.bgData.GetNextUpgradeBgProductTable(triedBgProductTable);
				if (nextTable.priceGold > Main.instance.myPlayerDataManager.playerData.bgData.totalGold || Main.instance.myPlayerDataManager.playerData.bgData.GetNextUpgradeBgProductTable(triedBgProductTable).priceNectar > Main.instance.myPlayerDataManager.playerData.bgData.totalNectar)
				{
					// On a shortfall the popup is given CompleteProduct as a callback, so the
					// build can resume.
					PopupHelper.instance.NeedResourcePopup(triedBgProductTable, CompleteProduct);
					return;
				}
			}
			else
			{
				if (triedBgProductTable.priceGold > Main.instance.myPlayerDataManager.playerData.bgData.totalGold || triedBgProductTable.priceNectar > Main.instance.myPlayerDataManager.playerData.bgData.totalNectar)
				{
					PopupHelper.instance.NeedResourcePopup(triedBgProductTable, CompleteProduct);
					return;
				}

				// Only the first positive price is deducted, in the order gold, nectar, gem.
				// Example: priceGold 500 and priceNectar 200 spends 500 gold and no nectar.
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
						// The first-builder report is sent while fewer than three builders' huts
						// exist.
						if (myPlayerData.bgData.GetBgTypeCount(BgType.BUILDERSHUT) < 3)
							FiveRocksManager.instance.TrackBuyFirstBuilder(myPlayerData.bgData.GetTownHallLevel(), myPlayerData.createdAt, myPlayerData.basicData.level);
					}
					else if (triedBgProductTable.bgType == BgType.GODSTATUE1)
					{
						FiveRocksManager.instance.TrackUseGem(FiveRocksManager.GEM_USE_TYPE.BUY_GOD_STATUE, triedBgProductTable.priceGem, null);
					}
					else
					{
						FiveRocksManager.instance.TrackUseGem(FiveRocksManager.GEM_USE_TYPE.BUY_BUILDING, triedBgProductTable.priceGem, null);
					}

					myPlayerData.basicData.UseGem(triedBgProductTable.priceGem);
				}
			}

			// The new object is created at the guide's current tile with the tried table; later
			// steps work on it through _newlyCreatedBgObject.
			_newlyCreatedBgObject = Main.instance.myPlayerDataManager.playerData.bgData.CreateNewBgTileObject(triedBgProductTable, _bgGuideTileCoord, true, true);

			// 새로 지은 건물 연출
			if (_newlyCreatedBgObject.bgProductTable.level == 1)
			{
				JEffect.instance.Play("Bg_Spawn", _newlyCreatedBgObject.compBgObject.centerPoint, Quaternion.identity, Vector3.one);
				JEffect.instance.Play("Bg_SpawnLight", _newlyCreatedBgObject.compBgObject.centerPoint, Quaternion.identity, Vector3.one);
				JEffect.instance.Play("Bg_DropRing", _newlyCreatedBgObject.compBgObject.centerPoint + QuarterMapSubController.QUATER_CAMERA_POS, Quaternion.identity, Vector3.one);

				if (Settings.instance.sound)
					AudioController.Play("BgUpgrade");
			}

			// Every build is sent to the server as a building action log.
			NetworkManager.instance.RequestBuildingActionLog(_newlyCreatedBgObject, ActionLogType.BUILDING, null, null, Player.Boosting.BoostingCouponType.NONE);

			// A new builders' hut is registered as a builder right away.
			if (_newlyCreatedBgObject is BgBuildersHut)
			{
				BgBuildersHut buildersHut = _newlyCreatedBgObject as BgBuildersHut;
				Main.instance.myPlayerDataManager.playerData.bgData.AddBuilder(buildersHut);
			}

			// Any building that can be recharged starts fully charged.
			IBgRechargeable rechargeable = _newlyCreatedBgObject as IBgRechargeable;
			if (rechargeable != null)
				rechargeable.isCharged = true;

			// QuitTryProductMode(false) returns false when a wall, water or trap can be placed
			// again; the buttons are then kept for the next piece.
			if (QuitTryProductMode(false))
				DestroyTryProductButtons();

			// Links between objects are rebuilt after the new one is added.
			Main.instance.myPlayerDataManager.playerData.bgData.SetLinkedList();
		}

		// 취소, 건설하기 버튼을 가이드 옆에 붙여준다
		private void TryProduct()
		{
			// The buttons anchor one footprint width to the right of the guide root, then spread
			// apart. With a UI scale of 1, cancel sits 60 left and build 60 right of the anchor,
			// both raised by 60.
			float tileSize = triedBgProductTable.bgResourceTable.tileSize;
			Vector3 buttonWorldPos = _guiBgGuideGo.transform.position + new Vector3(tileSize, 0f, 0f);

			for (int i = 0; i < 2; i++)
			{
				// Stops if a button was cleared, for example by DestroyTryProductButtons earlier
				// in the frame.
				if (_tryProductButtons[i] == null)
					return;

				NguiController.instance.TransformWorldToNGUI(_tryProductButtons[i], buttonWorldPos);

				Vector3 localPos = _tryProductButtons[i].localPosition;
				float uiScale = NguiController.instance.GetInformationUiScale();
				localPos.x += (120f * i - 60f) * uiScale;
				localPos.y += 60f * uiScale;
				_tryProductButtons[i].localPosition = localPos;
			}

			// Refreshes the build button with the current placeable flag every frame.
			_batchTryProductButton[1].Activate(_isPlaceableBgGuide, false);
		}

		/// <summary>
		/// Builds the guide for the chosen table at a free tile near the camera centre and zooms
		/// the camera to that tile.
		/// </summary>
		private void EnterTryProductMode(BgProductTable bgProductTableToTry)
		{
			state = StateType.TRY_PRODUCT;
			
			BgProductTable triedBgProductTableWithoutRotate = null;
			
			// 0Lv 건물인 경우 rotate처리를 위해 1Lv 건물로 옮김..이유는 건물 정보 팝업창에서 0Lv건물인 경우 회전 버튼을 보여주지 않으려고 구분함..
			if (bgProductTableToTry.level == 0)
			{
				// A level 0 table is kept as the tried table, but the guide is built from the
				// first level 1 table with the same name, so model, ranges and footprint come from
				// level 1.
				triedBgProductTable = bgProductTableToTry;
				triedBgProductTableWithoutRotate = Player.Bg.BgTable.instance.bgProductTables.Where(bgProductTable => bgProductTable.Value.name == triedBgProductTable.name && bgProductTable.Value.level == 1).Select(bgProductTable => bgProductTable.Value).ElementAt(0);
			}
			else
			{
				triedBgProductTable = bgProductTableToTry;
				triedBgProductTableWithoutRotate = bgProductTableToTry;
			}


			int triedBgTileSize = triedBgProductTableWithoutRotate.bgResourceTable.tileSize;
			QuarterMapSubController quarterMapC = Main.instance.quarterMapSubController;
			Vector3 currentCameraCenter = quarterMapC.quarterMapCameraParentGo.transform.position;
			// A free tile for the footprint near the current camera centre.
			IntVector2 adjustedTile = quarterMapC.GetAvailableTile(currentCameraCenter, triedBgTileSize);
			Vector3 posGuiBase = quarterMapC.GetPositionFromLayer(0f, 0f, -4.0f);
			// Range markers sit at the footprint centre, half a tile size in from the origin.
			Vector3 posGuiTileInfo = quarterMapC.GetPositionFromLayer(triedBgTileSize * 0.5f, -triedBgTileSize * 0.5f, -3.8f);
			Vector3 posGuiBgInfo = quarterMapC.GetPositionFromLayer(0f, 0f, -2.6f);
			Vector3 posGuiFloor = quarterMapC.GetPositionFromLayer(0f, 0f, -2.5f);
			
			
			/////////////////부속물들 새로 생성
			_guiBgGuideGo = new GameObject("BgGuide");
			_guiBgGuideGo.transform.position = currentCameraCenter;
			
			// 타일 가이드
			GameObject guiTileGuideGoResource = null;
			// Only sizes 1..6 are mapped. Any other size leaves the resource null before it is
			// instantiated.
			switch (triedBgTileSize)
			{
			case 1: guiTileGuideGoResource = ResourceManager.instance.LoadResource<GameObject>(guiTileGuide1x1Prefab); break;
			case 2: guiTileGuideGoResource = ResourceManager.instance.LoadResource<GameObject>(guiTileGuide2x2Prefab); break;
			case 3: guiTileGuideGoResource = ResourceManager.instance.LoadResource<GameObject>(guiTileGuide3x3Prefab); break;
			case 4: guiTileGuideGoResource = ResourceManager.instance.LoadResource<GameObject>(guiTileGuide4x4Prefab); break;
			case 5: guiTileGuideGoResource = ResourceManager.instance.LoadResource<GameObject>(guiTileGuide5x5Prefab); break;
			case 6: guiTileGuideGoResource = ResourceManager.instance.LoadResource<GameObject>(guiTileGuide6x6Prefab); break;
			default: break;
			}
			
			// The tile guide is parented under the root, so moving the root moves every guide
			// piece together.
			_guiTileGuideGo = GameObject.Instantiate(guiTileGuideGoResource) as GameObject;
			_guiTileGuideGo.transform.parent = _guiBgGuideGo.transform;
			_guiTileGuideGo.transform.localPosition = posGuiBgInfo;
			
			// 건물
			_guiBgGuideResGo = GameObject.Instantiate(ResourceManager.instance.LoadResource<GameObject>(triedBgProductTableWithoutRotate.bgResourceTable.resourcePrefabFullPath)) as GameObject;
			_guiBgGuideResGo.transform.parent = _guiBgGuideGo.transform;
			_guiBgGuideResGo.transform.localPosition = posGuiBase;
			
			// 건물 하부 타일
			if (!string.IsNullOrEmpty(triedBgProductTableWithoutRotate.bgResourceTable.floorType)) 
			{
				_guiBgGuideFloorGo = GameObject.Instantiate(ResourceManager.instance.LoadResource<GameObject>(Player.Bg.BgTable.instance.bgFloorResourceTables[triedBgProductTableWithoutRotate.bgResourceTable.floorType].resourcePrefabFullPath)) as GameObject;
				_guiBgGuideFloorGo.transform.parent = _guiBgGuideGo.transform;
				_guiBgGuideFloorGo.transform.localPosition = posGuiFloor;
				_guiBgGuideFloorGo.transform.localRotation = Quaternion.identity;
			}
			
			// 건물 범위
			GameObject guiTileRangeObjectGoResource = ResourceManager.instance.LoadResource<GameObject>(guiTileRangeObjectPrefab);
			_guiTileRangeObjectGo = GameObject.Instantiate(guiTileRangeObjectGoResource) as GameObject;
			_guiTileRangeObjectGo.transform.parent = _guiBgGuideGo.transform;
			_guiTileRangeObjectGo.transform.localScale = new Vector3(triedBgProductTableWithoutRotate.attackRange, 1, triedBgProductTableWithoutRotate.attackRange);
			_guiTileRangeObjectGo.transform.localPosition = posGuiTileInfo;
			
			// 건물 발사체 도달거리
			GameObject guiTileNearRangeObjectGoResource = ResourceManager.instance.LoadResource<GameObject>(guiTileNearRangeObjectPrefab);
			_guiTileNearRangeObjectGo = GameObject.Instantiate(guiTileNearRangeObjectGoResource) as GameObject;
			_guiTileNearRangeObjectGo.transform.parent = _guiBgGuideGo.transform;
			_guiTileNearRangeObjectGo.transform.localScale = new Vector3(triedBgProductTableWithoutRotate.nearRange, 1, triedBgProductTableWithoutRotate.nearRange);
			_guiTileNearRangeObjectGo.transform.localPosition = posGuiTileInfo;

			
			// 그림자 비활성화 처리
			Renderer[] renderers = _guiBgGuideResGo.GetComponentsInChildren<Renderer>();			
			foreach(Renderer r in renderers)
			{
				string name = r.gameObject.name.ToLower();
				if(name.Contains("shadow"))
					r.gameObject.SetActive(false);
			}

			
			// The whole guide tree is moved to the Default layer.
			RenriVoUtility.SetLayerRecursively(_guiBgGuideGo, "Default");
			// First placement at the found tile; this also sets _isPlaceableBgGuide and the guide
			// colour.
			SetBgGuidePosition(adjustedTile, triedBgTileSize, BgData.NewTileObject);
			
			// whipTobase 연출하다가 화면 중앙기준으로 zoom out 연출로 바꾸면서 zoomouttobase 연출로 변경됨-알수없는 현상에 대응한 임시 코드
			Main.instance.quarterMapSubController.TweenZoom(new Vector3(adjustedTile.x, 0, -adjustedTile.y), quarterMapC.quarterMapCamera.orthographicSize, 0.3f);
		}
		
		// tileSize에 해당하는 오브젝트를 pos 위치에 놓아본다.. 여기서 타일센터를 기준으로 계산하니 주의
		/// <returns>false: 놓을 수 없는 위치 true: 놓을 수 있는 위치</returns>
		private bool SetBgGuidePosition(IntVector2 pos, int tileSize, BgTileObject eachBgObject)
		{
			// 인터페이스상의 사각형 위치 설정
			_bgGuideTileCoord = pos;
			// The root always moves to pos first, even when the spot then proves to be blocked.
			_guiBgGuideGo.transform.localPosition = Main.instance.quarterMapSubController.GetPositionFromLayer(pos.x, -pos.y, -5f);

			// 맵을 벗어나거나 다른 건물이 있는 자리인지 판단
			for (int i = 0; i < tileSize; i++)
			{
				for (int j = 0; j < tileSize; j++)
				{
					QuarterMapSubController.GuideTileType isPlaceable = Main.instance.quarterMapSubController.IsPlaceableTile(pos.x + j, pos.y + i);
					if (isPlaceable > 0)
					{
						_isPlaceableBgGuide = false;
						return false;
					}
				}
			}

			_isPlaceableBgGuide = true;

			// gem, 자원을 소비하여 짓는 옵션이라면 gem 쓰는지는 나중에 확인한다.
			if (myPlayerData.bgData.CheckAvailableTile(_bgGuideTileCoord.x, _bgGuideTileCoord.y, tileSize, tileSize, eachBgObject))
			{
				_isPlaceableBgGuide = true;
				// Green when the building data says the tiles are free.
				_guiTileGuideGo.GetComponentsInChildren<JMaterialColorSinAnimation>(true)[0].ChangeColor(new Color(0.2F, 1F, 0F));
			}
			else
			{
				_isPlaceableBgGuide = false;
				// Red when they are not; this still returns true because the spot lies inside the
				// map.
				_guiTileGuideGo.GetComponentsInChildren<JMaterialColorSinAnimation>(true)[0].ChangeColor(new Color(1F, 0.1F, 0F));
			}
			return true;
		}
		

		// TryProduct 모드에서 특정건물을 선택했다. 건물을 짓기 위해 타일의 이곳 저곳을 놓아 본다..
		private void UpdateTryProductMode()
		{
			// Only the first entry in the finger dictionary drives placement.
			if (JGUI.instance.fingerInputs.Count == 0)
				return;

			JGUI.FingerInput input = JGUI.instance.fingerInputs.ElementAt(0).Value;
			// A cancelled touch drops back to TRY_PRODUCT without moving the guide.
			if (input.touchPhase == TouchPhase.Canceled)
			{
				state = StateType.TRY_PRODUCT;
			}
			else if (input.touchPhase == TouchPhase.Began)
			{
				if (input.isRayhit == true)
				{
					_oldTriedProductHitPos = input.currentRayhitPosition;
					
					float tileSize = triedBgProductTable.bgResourceTable.tileSize;
					// The rectangle is in tile units; GetLargeTouchRect widens the hit area. World
					// z is negated to match tile y, so a hit at z -4.3 tests y 4.3.
					Rect tileRect = new Rect(_bgGuideTileCoord.x, _bgGuideTileCoord.y, tileSize, tileSize);
					tileRect = GetLargeTouchRect(tileRect);
					
					if (tileRect.Contains(new Vector2(_oldTriedProductHitPos.x, -_oldTriedProductHitPos.z)))
					{
						state = StateType.TRY_PRODUCT_DRAG;

						// 이동시작시 가운데 위치와 터치한 위치와의의 계산
						_offsetTriedProduct = input.currentRayhitPosition - new Vector3(_bgGuideTileCoord.x + 0.5f, 0, -_bgGuideTileCoord.y - 0.5f);
					}
				}
			}
			else if (input.touchPhase == TouchPhase.Moved || input.touchPhase == TouchPhase.Stationary)
			{
				// Dragging the guide is disabled until the tutorial is complete.
				if (Main.instance.myPlayerDataManager.isTutorialComplete)
				{
					if (input.isRayhit == true && state == StateType.TRY_PRODUCT_DRAG)
					{
						int tileSize = triedBgProductTable.bgResourceTable.tileSize;
						// The drag offset is removed before converting to a tile, so the guide
						// moves in whole tiles with the finger.
						IntVector2 pos = Main.instance.quarterMapSubController.ConvertToTileCoord(input.currentRayhitPosition - _offsetTriedProduct, tileSize, 2);

						// SetBgGuidePosition runs only when the tile actually changes, which keeps
						// colour and button updates off unchanged frames.
						if(!pos.Equals(_bgGuideTileCoord))
						{
							SetBgGuidePosition(pos, tileSize, BgData.NewTileObject);
						}
					}
				}
			}
			else
			{
				// Ended and any other phase stop the drag but stay in placement mode.
				state = StateType.TRY_PRODUCT;
			}
		}

		// 버튼 누르면 달려있는 함...하지만 isTutorialComplete = false이면 강제적으로 튜토리얼을 종료시킴
		public bool QuitTryProductMode(bool forceQuit = true)
		{
			// Three outcomes: nothing built, so cancel; a wall, water or trap with more allowed,
			// so stay and move the guide; otherwise finish.
			if (_newlyCreatedBgObject == null) // null 이면...그냥 취소 해 버림
			{
				state = StateType.NORMAL;
				GameObject.Destroy(_guiBgGuideGo);
				triedBgProductTable = null;
				_newlyCreatedBgObject = null;

				return true;
			}
			
			if (forceQuit == false)
			{
				// 장애물의 경우 움직이는 상태로 돌아간다...
				if (_newlyCreatedBgObject is BgWall || _newlyCreatedBgObject is BgWater || _newlyCreatedBgObject is BgTrap)
				{
					// 이전 상황의 건설도로 및 주위 건설 도로의 이미지를 갱신
					// 현재 있는 도로의 이미지를 갱신
					ArrangeAroundGo(new IntVector2[] { _bgGuideTileCoord });

					// 그리고 다른 장애물을 만들 수 있는지 체크해본다
					if (Main.instance.myPlayerDataManager.playerData.bgData.CanCreateBgObject(_newlyCreatedBgObject.bgType))
					{
						// The next spot comes from FindNextBgObjectCoord; if its tiles are not
						// free, the nearest free tile from GetAvailableTile is used.
						IntVector2 newBgCoord = FindNextBgObjectCoord(_bgGuideTileCoord, _newlyCreatedBgObject.bgType, triedBgProductTable.bgResourceTable.tileSize);
						
						if (Main.instance.myPlayerDataManager.playerData.bgData.CheckAvailableTile(newBgCoord.x, newBgCoord.y, triedBgProductTable.bgResourceTable.tileSize, triedBgProductTable.bgResourceTable.tileSize, null))
						{
							_bgGuideTileCoord = newBgCoord;
						}
						else
						{
							// 할수있는 칸이 바로 정해지지 않아서 비슷한 칸 검색한다
							_bgGuideTileCoord = Main.instance.quarterMapSubController.GetAvailableTile(_bgGuideTileCoord, triedBgProductTable.bgResourceTable.tileSize);
						}					
						
						
						SetBgGuidePosition(_bgGuideTileCoord, triedBgProductTable.bgResourceTable.tileSize, BgData.NewTileObject);
						// The state, guide and buttons are kept; _newlyCreatedBgObject still holds
						// the last placed piece.
						return false; //  움직이는 단계로 넘어간다...
					}				
				}
			}			

			// The placed object's states are initialised, with the argument being the inverse of
			// the resource's hasCollider.
			_newlyCreatedBgObject.compBgTileObject.InitAllStates(!_newlyCreatedBgObject.bgResourceTable.hasCollider);
			
			state = StateType.NORMAL;
			GameObject.Destroy(_guiBgGuideGo);
			triedBgProductTable = null;
			_newlyCreatedBgObject = null;
			
			// Updates the HUD's available building counts after the mode ends.
			NguiController.instance.buildHud.GetComponent<BuildHud>().CheckAvailableBgCount();			
			
            return true;
		}
		
		public void RefreshHeroTemple()
		{
			// For each temple with a hero id, the hero object is created if missing, or the
			// temple's hero is cleared when the id is unknown. Each found hero starts one
			// guide-move coroutine.
			List<BgHeroTemple> bgHeroTemple = myPlayerData.bgData.cachedBgHeroTemple;
			
			foreach(BgHeroTemple templeInfo in bgHeroTemple)
			{
				if(string.IsNullOrEmpty(templeInfo.currentHeroId) == false)
				{
					HeroObject hero = myPlayerData.heroData.GetHeroObjectByHeroID(templeInfo.currentHeroId);
					
					if(hero != null)
					{
						if(hero.compHeroObject == null) // 있는데...인스턴스가 없으면 만들어준다
							hero.CreateHeroGo(templeInfo.compBgObject.centerPoint, true, null);
						
						StartCoroutine(MoveHeroGuide());						
					}
					else
						templeInfo.currentHero = null;
				}
			}
		}
		
		//진급한 영웅 데이터를 받아 왔을 경우 템플에 보이는 영웅을 변경해준다 
		public void SetHeroTemple(HeroObject selectHero, BgHeroTemple bgHeroTemple)
		{			
			// Starts from the hero the temp hero data holds for this temple.
			_templeHeroObject = myPlayerData.heroData.GetHeroObjectInTempHero(bgHeroTemple.id); 
			
			//진급 영웅을 받아왔을 경우 새로운 영웅을 생성하여 셋팅한다.
			if(selectHero != null)
			{
				// 진급한 영웅이 선택된다면 이전 영웅과 id가 다르기 때문에
				// 이전 자리에 있었던 영웅 데이터를 지우고 새로운 영웅을 선정해 입력한다
				if(_templeHeroObject != null && selectHero.id != _templeHeroObject.id)
				{
					// A different hero takes the place, so the old hero is unlinked and its object
					// removed.
					_templeHeroObject.currentBgHeroTemple = null;
					_templeHeroObject.DestroyHeroGo();
				}
				
				_templeHeroObject = myPlayerData.heroData.GetHeroObjectByHeroID(selectHero.id);
				
				if(_templeHeroObject != null)
				{
					_templeHeroObject.currentBgHeroTemple = bgHeroTemple;			
					
					// An object is created only when the hero has none; it is placed at the temple
					// centre and switched to its temple look.
					if(_templeHeroObject.compHeroObject == null) 
					{
						_templeHeroObject.CreateHeroGo(_templeHeroObject.currentBgHeroTemple.compBgObject.centerPoint, false, null);
						_templeHeroObject.compHeroObject.SetUIHeroToTempleHero();
					}
				}
				
				StartCoroutine(MoveHeroGuide());
			}
			else if(_templeHeroObject != null)  //스크롤 박스에서 선택되지 않았다면 기존 팀이 오브젝트를 지우지만  memory에서는 살린다 
			{
				// With no choice, the current hero is put to sleep and its object removed, while
				// the hero data itself remains.
				_templeHeroObject.compHeroObject.CompleteSleep();
				_templeHeroObject.currentBgHeroTemple = null;
				_templeHeroObject.DestroyHeroGo();
			}
		}		
		System.Collections.IEnumerator MoveHeroGuide()
		{
			// Waits two frames before moving the guide to the temple, giving the hero objects
			// created this frame time to set up.
			yield return null;
			yield return null;
			MoveHeroTempleToGuide();
		}

		#endregion Try & Create Bg

		#region Select & Move Bg

		// BgMenu에서 이동하기를 눌러서 여기 들어오기 전에 이미 이동하려는 건물을 골라주었고,
		// 따로 돌아갈 필요 없이 이동할 건물으 정했기 때문에 따로 인자로 건물을 넘겨주어 이동할 건물을 미리 잡아준다.
		public void EnterMoveMode(BgObject selectedMoveBgObject)
		{
			// The building to move is passed in directly, since the menu already selected it.
			EnterSelectMoveMode(selectedMoveBgObject);
		}

		// 선택된 건물 삭제하기.. CityCenter는 예외 처리하자..
		public void DeleteSelectedBgObject()
		{
			if (_selectedBgObject == null)
				return;
			
			// Back to normal, the arrow hidden and the guide root destroyed, before the object is
			// deleted from the data.
			state = StateType.NORMAL;
			selectArrowController.HideGuideArrow();
			MoveGuideToHeroTemple();
			
			GameObject.Destroy(_guiBgGuideGo);
			
			// 데이터상에서 건물을 무시하여 터치 및 공격 대상에서 제외하기.. 스태틱 데이터에서는 보유 갯수정도만 쓰이므로 따로 건드리지 않음
			myPlayerData.bgData.DeleteBgObject(_selectedBgObject);
			
			// 현재 있던 자리가 도로였으면... 주위 타일도 재배치
			_movedOldTileCoord = (_selectedBgObject as BgTileObject).tileCoord;

			// 자신이 없애진 장소 주위의 타일의 이미지를 갱신
			ArrangeAroundGo(new IntVector2[] { _movedOldTileCoord });

			// Clears the selection so later moves do not act on the deleted object.
			_isSomethingMoved = false;
			_selectedBgObject = null;
			
			CloseBgMenu();
		}

		public override void OpenBgMenu(BgObject bgObject)
		{
			// Closes any open menu first, so only one menu is open at a time.
			CloseBgMenu();
			
			NguiController.instance.bgMenuUi.OpenBgMenu(bgObject, true);
			selectedUIbgObject = bgObject;
		}
		
		public override void CloseBgMenu()
		{
			NguiController.instance.bgMenuUi.CloseBgMenu();
		}
	    #endregion Select & Move Bg

		#region Effect- Jump, Etc

		// 골드 습득시 이펙트
		public static void PlayEffect_CollectGold(Vector3 pos, bool moveToGoldStorage = true)
		{
			// Spawns 30 coin effects, ten of each of three types, each on a random curve lasting
			// 1.5 to 2 seconds to a spot within 5 units of pos on x and z.
			List<GameObject> collectGolds = new List<GameObject>();
			
			string[] collectGoldEffects = { "CollectGold01", "CollectGold02", "CollectGold03" };
			for (int i = 0 ; i < 3 ; i++)
			{
				for (int j = 0 ; j < 10; j++)
				{
					GameObject anotherGo = JEffect.instance.Play(collectGoldEffects[i], pos + QuarterMapSubController.QUATER_CAMERA_POS * 3, Quaternion.identity, new Vector3(0.7f, 0.7f, 0.7f));
					JTransform_PositionYCurve anotherGoC = anotherGo.GetComponent<JTransform_PositionYCurve>();
					anotherGoC.yCurve = JCurve.GetCurve("CollectGold");
					anotherGoC.multiplyCurve = UnityEngine.Random.Range(5f, 13f);
					anotherGoC.speedCurve = JCurve.GetCurve("CollectSpeed");
					anotherGoC.isTargetLocalPosition = false;
					anotherGoC.tweenTime = UnityEngine.Random.Range(1.5f, 2f);
					anotherGoC.targetPosition = new Vector3(pos.x + UnityEngine.Random.Range(-5f, 5f), 0, pos.z + UnityEngine.Random.Range(-5f, 5f)) + QuarterMapSubController.QUATER_CAMERA_POS * 3;
					anotherGoC.PlayFromCurrentPosition();
					collectGolds.Add(anotherGoC.gameObject);
				}
			}
			
			if(moveToGoldStorage)
			{
				// The nearest gold storage within 1000 is taken as the target; with none, a
				// message is shown instead.
				IEnumerable<BgObject> goldStorageTable = Main.instance.buildController.myPlayerData.bgData.GetBgObjectsByTypeOrderByDistance(BgType.GOLDSTORAGE, pos, 1000);
				BgObject goldStorageData = (BgObject)goldStorageTable.ElementAt(0);
				if(goldStorageData == null)
				{
                    GUI.NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_NeedGoldStorage2), 5f);
				}
				else
				{
					// Static method, so it reaches the live controller through Main to run the
					// coroutine.
					Main.instance.buildController.PlayEffectCollectGoldToGoldStorage(collectGolds, goldStorageData);
				}
			}
			
		}
		
		// 공격하는 이펙트인 GoldGather의 목적지가 이펙트에 심어져 있고, 비동기화에 걸리므로 이펙트가 컨텐츠가 분리되어야함
		private void PlayEffectCollectGoldToGoldStorage(List<GameObject> collectGolds, BgObject goldStorage)
		{
			StartCoroutine(CRPlayEffectCollectGoldToGoldStorage(collectGolds, goldStorage));
		}
		
		// GoldStorage로 빨려드는 골드를 실행
		private IEnumerator CRPlayEffectCollectGoldToGoldStorage(List<GameObject> collectGolds, BgObject goldStorage)
		{
			// Waits 1.5 seconds, the shortest curve time, then moves every coin to the storage
			// centre in 0.2 to 0.5 seconds and pulses the storage 0.3 seconds later.
			yield return new WaitForSeconds(1.5f);
			
			Vector3 targetPos = goldStorage.compBgObject.centerPoint;

			foreach (GameObject collectGold in collectGolds)
			{
				iTween.MoveTo(collectGold, iTween.Hash ("x", targetPos.x, "y", targetPos.y, "z", targetPos.z, "easeType", iTween.EaseType.easeInOutSine, "time", UnityEngine.Random.Range(0.2f,0.5f)));
			}

			yield return new WaitForSeconds(0.3f);
			
			goldStorage.compBgObject.centerGo.GetComponent<JTransform_ScaleCurve>().Play();
		}
		
		// 유닛 도착점에 슬래쉬를 그려주기 위해서 생성하는 gameobject
		public GameObject CreateJumpAniObject(Vector3 pos)
		{
			// Each new slash object is tracked, so DestroyJumpAniObject can remove it when the
			// mode ends.
			GameObject anotherGo = (GameObject)GameObject.Instantiate((GameObject)ResourceManager.instance.LoadResource<GameObject>(troopJumpPrefabPath), transform.position, Quaternion.identity);
			_jumpAniObjectList.Add(anotherGo);
			return anotherGo;
		}
		
		//유닛 도착점에 슬래쉬를 그려주는 부분 삭제..
		public void DestroyJumpAniObject()
		{
			foreach(GameObject go in _jumpAniObjectList)
			{
				// Unity objects destroyed elsewhere compare equal to null and are skipped.
				if(go != null)
				{
					GameObject.Destroy(go);
				}
			}
			
			_jumpAniObjectList.Clear();
		}
		#endregion Effect- Jump, Etc
		
		#region Attack & Defense
		
		// Attack 버튼을 누르면...공격 리스트를 변경하거나 유닛 숫자를 변경하기... 조건 만족을 시도해본다 
		public void DidOnClickAttackButton()
		{
			// With an active shield the player confirms first; confirm continues to the inventory
			// check and cancel closes the popup.
			if (myPlayerData.basicData.shieldEndTime > 0)
			{
				TwoButtonPopup.InitArguments arguments = new TwoButtonPopup.InitArguments();
				arguments.titleText = LocalizationTable.instance.GetString(LocalizationType.Popup_ShieldRemovalTitle);
				arguments.descText = string.Format(LocalizationTable.instance.GetString(LocalizationType.Popup_ShieldTimeReduceDesc), ConfigDataTable.instance.shieldTimeReduce);
				arguments.resourceType = BasePopup.ResourceType.NONE;
				arguments.firstButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Confirm);
				arguments.firstButtonClickHandler = CheckInventorySpaceAvailablity;
				arguments.secondButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Cancel);
				arguments.secondButtonClickHandler = ButtonClickCancelAttack;
				PopupManager.instance.Enqueue<TwoButtonPopup>(arguments, BasePopup.PopupType.NORMAL);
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

		// 전투에 나가기가 가능한지 상태를 체크
		private bool IsPreparedForAttack()
		{
			// False only when no troop housing is used and either no attack heroes are set or all
			// of them are sleeping; only the first case shows a message. Example: no troops and
			// two sleeping heroes returns false silently.
			if (myPlayerData.troopData.totalTroopObjectHousingSpace == 0)
			{
				if (myPlayerData.heroData.attackHeroList.Count == 0)
				{
					NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_TroopCountHeroCountError), 5);
					return false;
				}
				else
				{
					bool IsSleepingHero = true;
					foreach (HeroObject hero in myPlayerData.heroData.attackHeroList)
					{
						if (hero.state != HeroState.SLEEPING)
						{
							IsSleepingHero = false;
							break;
						}
					}
					if (IsSleepingHero)
					{						 
						return false;
					}
				}
			}
			return true;
		}		

		// 인벤토리의 빈 공간이 충분한지 체크
		private void CheckInventorySpaceAvailablity(object arg)
		{
			// Dequeue runs on every path, including the direct call made when no shield popup was
			// queued.
			PopupManager.instance.Dequeue();
			
			// A full inventory asks for confirmation before going on; otherwise it continues at
			// once.
			if (myPlayerData.inventoryData.isFull)
			{
				TwoButtonPopup.InitArguments arguments = new TwoButtonPopup.InitArguments();
				arguments.titleText = LocalizationTable.instance.GetString(LocalizationType.Popup_InsufficientSpaceForEquipmentReward_Title);
				arguments.descText = LocalizationTable.instance.GetString(LocalizationType.Popup_InsufficientSpaceForEquipmentReward_Desc);
				arguments.resourceType = BasePopup.ResourceType.NONE;
				arguments.firstButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Confirm);
				arguments.firstButtonClickHandler = OnHeroPreparedForBattle;
				arguments.secondButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Cancel);
				arguments.secondButtonClickHandler = ButtonClickCancelAttack;
				PopupManager.instance.Enqueue<TwoButtonPopup>(arguments, BasePopup.PopupType.NORMAL);
			}
			else
			{
				OnHeroPreparedForBattle();
			}
		}
		
		private void OnHeroPreparedForBattle(object arg)
		{
			PopupManager.instance.Dequeue();
			
			// 공격 찾아가기
			if (Main.instance.myPlayerDataManager.isTutorialComplete)
			{
				// Multi-search spends gold and requests results; revenge reads the target; a
				// normal attack clears timers and syncs action logs before StartAttack.
				if (Main.instance.myPlayerDataManager.isMultiSearchAttack)
				{
					if (Main.instance.myPlayerDataManager.revengeAttack)
					{
						NetworkManager.instance.RequestRevengeMatchingRead(DidRevengeLoadEnemyPlayerData, Main.instance.myPlayerDataManager.revengeBattleLogId);
					}
					else
					{
						int multySearchGold = Main.instance.myPlayerDataManager.playerData.researchData.GetMultiSearchCost();
						
						// Example: cost 300 with 120 gold fails, so the popup asks for the missing
						// 180 and retries this method afterwards.
						if (myPlayerData.bgData.SpendGold(multySearchGold))
						{
							if (Settings.instance.isForceEnemyUid)
							{
								NetworkManager.instance.RequestMultiSearch(DidRequestMultiSearch, true, true, Settings.instance.enemyUid);
							}
							else
								NetworkManager.instance.RequestMultiSearch(DidRequestMultiSearch, true, true);
						}
						else
						{
							PopupHelper.instance.NeedResourcePopup(multySearchGold - myPlayerData.bgData.totalGold, NguiController.CostType.GOLD, OnHeroPreparedForBattle);
						}
					}
				}
				else if (Main.instance.myPlayerDataManager.revengeAttack)
				{
					NetworkManager.instance.RequestRevengeMatchingRead(DidRevengeLoadEnemyPlayerData, Main.instance.myPlayerDataManager.revengeBattleLogId);
				}
				else
				{
					TimerManager.instance.Clear();
					NetworkManager.instance.SyncActionLogData(StartAttack);
				}
			}
		}
		
		// 공격 찾아 이동
		private void OnHeroPreparedForBattle()
		{
			// Parameterless overload so the method can serve as a callback without an argument.
			OnHeroPreparedForBattle(null);
		}

		/// <summary>
		/// Marks the shield time as changed for the HUD, then shows the loading HUD and reads fresh
		/// data.
		/// </summary>
		private void StartAttack(JWWW.WWWItem item)
		{
			NguiController.instance.buildHud.GetComponent<BuildHud>().isChangedShieldTime = true;
			StartCoroutine(OnClickAttackButton());
		}

		private void DidRequestMultiSearch(ServerErrorType errorType, object p_object)
		{
			// Any error shows the reload popup and stops here.
			if (errorType != ServerErrorType.Succeed)
			{
				PopupHelper.instance.ShowReloadPopUp();
				return;
			}

			long remainingTime = JWWW.instance.serverTimestamp.GetRemainingTime(Main.instance.myPlayerDataManager.playerData.basicData.shieldEndTime);
			// While a shield is active, its end time is moved one hour earlier after a search.
			if (remainingTime > 0)
			{
				Main.instance.myPlayerDataManager.playerData.basicData.shieldEndTime -= JWWW.TIME_VALUE_MILLISECOND_HOUR; // 1시간을 빼아버리 기
			}
			
			List<MultiSearchUserInfo> multiSearchPlayerDataDic = p_object as List<MultiSearchUserInfo>;
			MultiSearchResultWindow.InitArguments arguments = new MultiSearchResultWindow.InitArguments();
			arguments.userInfoList = multiSearchPlayerDataDic;
			arguments.isRefresh = true;
			WindowManager.instance.PushWindow<MultiSearchResultWindow>(arguments);
			
			NguiController.instance.HideProgressDialog();
		}
		
		// 멀티 서치를 하려고...
		public void OnClickMultiSearchScout()
		{
			// Timers are cleared and action logs synced before scouting, the same order as a
			// normal attack.
			TimerManager.instance.Clear();
			NetworkManager.instance.SyncActionLogData(MultiSearchScout);
		}
		
		private void MultiSearchScout(JWWW.WWWItem item)
		{
			NguiController.instance.buildHud.GetComponent<BuildHud>().isChangedShieldTime = true;
			StartCoroutine(StartMultiSearchScout());
		}
		
		public IEnumerator StartMultiSearchScout()
		{
			yield return StartCoroutine(NguiController.instance.ActivateLoadingHud(NguiController.LoadingType.ATTACK));

			// The scout request runs only after troop and hero data are reread from the server.
			RequestPartialReadForAttack(RequestMultiSearchScout);
		}
		
		private void RequestMultiSearchScout()
		{
			// Barrack and obstacle timers are removed once the enemy request is sent.
			NetworkManager.instance.RequestMultiSearchScout(DidLoadEnemyPlayerData, Main.instance.myPlayerDataManager.enemyId);

			RemoveTimeBarrack();
			RemoveTimeObstacle();
		}

		// 상대 데이터를 받아왔다면 공격 모드로 넘어간다
		private void DidLoadEnemyPlayerData(ServerErrorType errorType, object enemyPlayerDataDic)
		{
			if (errorType != ServerErrorType.Succeed)
			{
				// On most errors build mode is reloaded from the snapshot; the two winning-streak
				// errors leave the controller as it is.
				if (errorType != ServerErrorType.WinningStreakCannotStartNextChallengeYet && errorType != ServerErrorType.WinningStreakAlreadyExpired)
				{
					Activate(tempMyPlayerDataDic, true);
				}
			}
			else
			{
				// A successful load resets the search count to 1 and exits to ATTACK with the
				// snapshot and the enemy data.
				Main.instance.myPlayerDataManager.attackSearchCount = 1;

				Dictionary<string, object> paramDic = new Dictionary<string, object>();
				paramDic.Add("PLAYER_DATA", tempMyPlayerDataDic);
				paramDic.Add("ENEMY_DATA", enemyPlayerDataDic as Dictionary<string, object>);
				Main.instance.buildController.Exit(Main.GameModeType.ATTACK, paramDic);
			}
		}

		// 복수할 상대 데이터를 받아왔다
		private void DidRevengeLoadEnemyPlayerData(ServerErrorType errorType, object enemyPlayerDataDic)
		{
			if (errorType != ServerErrorType.Succeed)
			{
				LocalizationType errorDesc = LocalizationType.ServerError_MatchingEtcError;
				// Matching errors map to their own message; anything else gets the generic
				// matching text, and the attack stops.
				switch (errorType)
				{
					case ServerErrorType.MatchingOnline:
						errorDesc = LocalizationType.ServerError_MatchingOnline;
						break;
					case ServerErrorType.MatchingShield:
						errorDesc = LocalizationType.ServerError_MatchingShield;
						break;
					case ServerErrorType.MatchingAlreadyBeenAttacked:
						errorDesc = LocalizationType.ServerError_MatchingAlreadyBeenAttacked;
						break;
					default:
						errorDesc = LocalizationType.ServerError_MatchingEtcError;
						break;
				}

				NguiController.instance.HideProgressDialog(false);
				PopupManager.instance.ShowMessageOK(LocalizationType.ServerError_MatchingError_Title, errorDesc, null, BasePopup.PopupType.NORMAL, true, false);
				return;
			}

			TimerManager.instance.Clear();
			// The enemy data is stored on the manager, where RequestRevengeMatchingRead reads it
			// after the sync and partial read.
			Main.instance.myPlayerDataManager.enemyPlayerDataDic = enemyPlayerDataDic as Dictionary<string, object>;
			NetworkManager.instance.SyncActionLogData(StartAttack);
		}

		// 병영의 유닛 생산 타이머 제거
		public void RemoveTimeBarrack()
		{
			// Production timers on every barrack are removed before leaving for battle.
			foreach (BgBarrack barrack in myPlayerData.bgData.cachedBgBarracks)
			{
				barrack.RemoveTroopTimer();
			}
		}

		// 장애물 타이머 제거
		public void RemoveTimeObstacle()
		{
			foreach (BgObstacle obstacle in myPlayerData.bgData.cachedBgObstacles)
			{
				obstacle.RemoveTimer();
			}
		}

		public IEnumerator OnClickAttackButton()
		{
			// Loading HUD first, then a partial read; its callback picks revenge or normal
			// matching.
			yield return StartCoroutine(NguiController.instance.ActivateLoadingHud(NguiController.LoadingType.ATTACK));

			if (Main.instance.myPlayerDataManager.revengeAttack)
				RequestPartialReadForAttack(RequestRevengeMatchingRead);
			else
				RequestPartialReadForAttack(RequestMatchingRead);
		}

		// 전투에 들어가기 전 부대, 영웅 데이터를 서버에서 다시 읽어온다
		public void RequestPartialReadForAttack(Action callBackFunction)
		{
			// The callback waits in partialReadDelegate until ResponsePartialReadAllForAttack has
			// merged the reply.
			partialReadDelegate = callBackFunction;

			List<string> readKeys = new List<string>();
			readKeys.Add("troopData");
			readKeys.Add("heroData");
			NetworkManager.instance.RequestPartialRead(ResponsePartialReadAllForAttack, readKeys);
		}

		private void ResponsePartialReadAllForAttack(ServerErrorType errorType, Dictionary<string, object> partialPlayerData)
		{
			// On failure build mode is reloaded from a fresh snapshot, as on a matching error.
			if (errorType != ServerErrorType.Succeed)
			{
				SaveMyTempPlayerData();
				Activate(tempMyPlayerDataDic, true);
				return;
			}

			// A fresh snapshot is taken, then its troopData and heroData are replaced with the
			// server's values, so the battle uses server data for those two keys.
			SaveMyTempPlayerData();

			tempMyPlayerDataDic.Remove("troopData");
			tempMyPlayerDataDic.Remove("heroData");
			// A reply missing either key throws here.
			tempMyPlayerDataDic.Add("troopData", partialPlayerData["troopData"]);
			tempMyPlayerDataDic.Add("heroData", partialPlayerData["heroData"]);

			if (partialReadDelegate != null)
				partialReadDelegate();
		}

		private void RequestRevengeMatchingRead()
		{
			RemoveTimeBarrack();
			RemoveTimeObstacle();

			NguiController.instance.HideProgressDialog(false);

			// Exits to ATTACK with the snapshot, the stored enemy data and the revenge log id.
			Dictionary<string, object> paramDic = new Dictionary<string, object>();
			paramDic.Add("PLAYER_DATA", tempMyPlayerDataDic);
			paramDic.Add("ENEMY_DATA", Main.instance.myPlayerDataManager.enemyPlayerDataDic);
			paramDic.Add("REVENGE_BATTLE_ID", Main.instance.myPlayerDataManager.revengeBattleLogId);
			Main.instance.buildController.Exit(Main.GameModeType.ATTACK, paramDic);

			FiveRocksManager.instance.TrackTryRevenge();
		}

		private void RequestMatchingRead()
		{
			// A forced enemy id from Settings is passed when set; otherwise both ids are -1L.
			if (Settings.instance.isForceEnemyUid)
				NetworkManager.instance.RequestMatchingRead(DidLoadEnemyPlayerData, -1L, Settings.instance.enemyUid, false);
			else
				NetworkManager.instance.RequestMatchingRead(DidLoadEnemyPlayerData, -1L, -1L, false);

			RemoveTimeBarrack();
			RemoveTimeObstacle();
		}

		// 방어 미션으로 넘어간다
		public IEnumerator OnClickDefenseButton()
		{
			// Tears down in place instead of going through Exit, then starts the defense mission
			// with a fresh serialization of live data rather than the snapshot.
			yield return StartCoroutine(NguiController.instance.ActivateLoadingHud(NguiController.LoadingType.ATTACK));

			NguiController.instance.RemoveProgressBarAll();
			QuitSelectMoveMode();
			QuitTryProductMode(true);
			DestroyTryProductButtons();
			RemoveTimeBarrack();
			RemoveTimeObstacle();
			Deactivate();

			yield return null;

			WindowManager.instance.PopWindow();

			BattleController.BattleParam param = new BattleController.BattleParam();
			param.playerData = Main.instance.myPlayerDataManager.playerData.Serialize();
			Main.instance.defenseMissionController.Activate(param);
		}

		#endregion Attack
		
		// 제우스 세팅
		protected override void CreateHeroObjectGo()
		{
			// Only heroes assigned to a temple get an object, placed at the temple centre, and a
			// term reminder check.
			IEnumerable<HeroObject> heroObjects = myPlayerData.heroData.heroObjects;
			if(heroObjects != null)
			{
				foreach(HeroObject heroObject in heroObjects)
				{
					if(heroObject.currentBgHeroTempleId != null && heroObject.currentBgHeroTempleId != string.Empty)
					{
						heroObject.currentBgHeroTemple = myPlayerData.bgData.GetBgObject(heroObject.currentBgHeroTempleId) as BgHeroTemple;

						heroObject.CreateHeroGo(heroObject.currentBgHeroTemple.compBgObject.centerPoint, false, null);
						CheckTimeTermGrowthHero(heroObject);
					}	
				}	
			}
		}

		public void CheckTimeTermGrowthHero(HeroObject hero)
		{
			if(hero != null && hero.isOnlyTermGrowthHeroType == true)
			{
				// Schedules one reminder at the next threshold: a day left, half a day left, or an
				// hour left. Example: a day plus 2 hours remaining fires in 2 hours; under an
				// hour, nothing is scheduled.
				long terminTime = JWWW.instance.serverTimestamp.GetRemainingTime(hero.term_end_ts);

				if(terminTime > 0 && terminTime < 90000000L)
				{
					if(terminTime > JWWW.TIME_VALUE_MILLISECOND_DAY)
					{
						// Timers are keyed by "termGrowthHero" plus the hero id.
						TimerManager.instance.AddTimerItem(TimerManager.TimerType.LocalGameTime, "termGrowthHero" + hero.id, new TimerManager.InvokeDelegate(ShowRemainingTimeTermGrowthHero), hero, terminTime - JWWW.TIME_VALUE_MILLISECOND_DAY);
					}
					else if(terminTime > JWWW.TIME_VALUE_MILLISECOND_HALF_DAY)
					{
						TimerManager.instance.AddTimerItem(TimerManager.TimerType.LocalGameTime, "termGrowthHero" + hero.id, new TimerManager.InvokeDelegate(ShowRemainingTimeTermGrowthHero), hero, terminTime - JWWW.TIME_VALUE_MILLISECOND_HALF_DAY);
					}
					else if(terminTime > JWWW.TIME_VALUE_MILLISECOND_HOUR)
					{
						TimerManager.instance.AddTimerItem(TimerManager.TimerType.LocalGameTime, "termGrowthHero" + hero.id, new TimerManager.InvokeDelegate(ShowRemainingTimeTermGrowthHero), hero, terminTime - JWWW.TIME_VALUE_MILLISECOND_HOUR);
					}
				}
			}
		}
		/// <summary>
		/// Timer callback: shows the remaining time, then calls CheckTimeTermGrowthHero again so
		/// the next, smaller threshold is scheduled.
		/// </summary>
		public void ShowRemainingTimeTermGrowthHero(object arg)
		{
			HeroObject hero = (HeroObject)arg;
			
			if(hero != null && hero.isOnlyTermGrowthHeroType == true)
			{
				long terminTime = JWWW.instance.serverTimestamp.GetRemainingTime(hero.term_end_ts);

				if(terminTime > 0)
				{
					string remainingTime = JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(terminTime, false);
					// # 기간제 영웅 만료까지 {0} 남았습니다!
					NguiController.instance.SystemMessage(string.Format(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_remainingTimeGrowthTermHero), remainingTime), 5f);
				}
				
				CheckTimeTermGrowthHero(hero);
			}
		}		

		#region City Right Side
		
		private void DidGetChatNews(ServerErrorType errorType, object data)
		{
			// Errors and empty replies leave the HUD unchanged.
			if (errorType != ServerErrorType.Succeed || data == null)
				return;

			Dictionary<string, object> returns = data as Dictionary<string, object>;
			int messageCount = returns.GetInt("new_msg_count");

			Main.instance.guildDataManager.SetNotifyOid(returns.GetString("notify_id"), false);
			Main.instance.guildDataManager.SetNotifyMessage(returns.GetString("notify_message"));
			Main.instance.guildDataManager.SetPushNotifyCoolTime(returns.GetLong("push_cooltime"));
			
			string notifyOid = PlayerPrefs.GetString("NOTIFY_OID");
			// A notify id that differs from the one stored in PlayerPrefs counts as one more
			// unread message.
			if (notifyOid != Main.instance.guildDataManager.notifyOid)
			{
				++messageCount;
			}
			
			NguiController.instance.buildHud.GetComponent<BuildHud>().CheckNewGuildMsg(messageCount);
		}

		#endregion
		
		#region Edit Mode

		// 커스터마이징에 진입을 시도하기 위해서 Preset Data 를 Request
		public void EnterEditMode()
		{
			// Ignores repeat taps until MoveToEditMode clears the flag.
			if (_clickedEditModeButton == true)
				return;
			
			NetworkManager.instance.SyncActionLogData(EditModeStart);
			_clickedEditModeButton = true;
		}
		private void EditModeStart(JWWW.WWWItem item)
		{
			// The snapshot taken after the sync is what edit mode, or a failed attempt, starts
			// from.
			SaveMyTempPlayerData();
			StartCoroutine(RequestPresetData());
		}
	
		// 서버에 있는 프리셋 데이터 요청하기
		public IEnumerator RequestPresetData()
		{
			// Leaves move and placement modes and removes timers before requesting presets.
			yield return StartCoroutine(NguiController.instance.ActivateLoadingHud(NguiController.LoadingType.BUILD));
			
			QuitSelectMoveMode();
			QuitTryProductMode(true);
			DestroyTryProductButtons();
			yield return StartCoroutine(NguiController.instance.SetLoadingProgress(20));
			
			RemoveTimeBarrack();
			RemoveTimeObstacle();
			
			NetworkManager.instance.RequestPresetLoad(DidLoadPresetData);
		}
		
		private void DidLoadPresetData(ServerErrorType errorType, object presetData)
		{
			StartCoroutine(MoveToEditMode(errorType, presetData));
		}

		private IEnumerator MoveToEditMode(ServerErrorType errorType, object presetData)
		{
			// The controller is deactivated before the result is checked; on failure it is rebuilt
			// from the snapshot.
			this.Deactivate(); // Constroller 끔
			yield return null;
			
			// presetData를 못얻어왔다면 원복
			if (errorType != ServerErrorType.Succeed)
			{
				Activate(tempMyPlayerDataDic);
			}
			else
			{
				// presetData를 가져왔다면 
				Dictionary<string, object> pData = presetData as Dictionary<string, object>;
				int ver = pData.GetInt("ver");
				string url = pData.GetString("url");

				// Version 0 or an empty URL means no saved preset, so edit mode starts with null
				// preset text.
				bool first = ver == 0 || string.IsNullOrEmpty(url);

				if (first == false)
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

			// Cleared on both paths; for a URL, the download is still running when this line runs.
			_clickedEditModeButton = false;
		}
		
		private IEnumerator LoadPresetFromUrl(int ver, string url)
		{
			// On a download error build mode is restored from the snapshot; otherwise the
			// downloaded text goes to edit mode.
			using (WWW www = new WWW(url))
			{
				yield return www;
				
				if (www.error != null)
				{
					// 다시 원복
					Main.instance.buildController.Activate(tempMyPlayerDataDic);
					yield break;
				}

				NguiController.instance.RemoveProgressBarAll();
				WindowManager.instance.PopWindow();
				Main.instance.townEditController.Activate(tempMyPlayerDataDic, ver, www.text);
			}
		}

		#endregion Edit Mode

		#region System System Popup -> 이넘어가야 함.. detustRange 같은걸로...
		
		private void OnComebackUserPopupViewed()
		{
			// Clears the comeback reward flag, so OnTweenZoomComplete does not queue the popup
			// again.
			Main.instance.inactiveUserReward = false;
		}
		
		#endregion System System Popup -> 이넘어가야 함.. detustRange 같은걸로...
		
		private void FetchNoticeCallback()
		{
			// Shows a progress dialog until ShowNoticeList finishes waiting.
			NguiController.instance.ShowProgressDialog();
			StartCoroutine(ShowNoticeList());
		}
		
		private IEnumerator ShowNoticeList()
		{
			while (true)
			{
				// Waits each frame until OnTweenZoomComplete sets ZOOM_COMPLETE.
				if (Main.instance.gameModeLoadingState != Main.GameModeLoadingState.ZOOM_COMPLETE)
				{
					yield return null;
				}
				else
					break;
			}
			
			// Takes the first notice that has an image URL and waits until that image is in the
			// inbox image cache.
			string imageUrl = string.Empty;
			for (int i = 0; i < EventManager.instance.noticeList.Count; ++i)
			{
				if (EventManager.instance.noticeList[i].imageUrl != null && EventManager.instance.noticeList[i].imageUrl.Length > 0)
				{
					imageUrl = EventManager.instance.noticeList[i].imageUrl;
					break;
				}
			}
			while (!string.IsNullOrEmpty(imageUrl) && !Main.instance.myPlayerDataManager.playerData.inboxData.ImageCachingTable.ContainsKey(imageUrl))
				yield return null;
			
			NguiController.instance.HideProgressDialog();
			
			for (int i = 0; i < EventManager.instance.noticeList.Count; ++i)
			{
				// Queues every popup notice that has an image and whose next show time has passed.
				if (EventManager.instance.noticeList[i].popup == true && EventManager.instance.PassedNextTime(EventManager.instance.noticeList[i]) && EventManager.instance.noticeList[i].imageUrl != null && EventManager.instance.noticeList[i].imageUrl.Length > 0)
				{
					PopupManager.instance.Enqueue<NoticePopup>(EventManager.instance.noticeList[i], BasePopup.PopupType.NORMAL);
				}
			}
		}
	}
}
