/*
 * Runs the guild town and guild fort modes. Activate swaps the local player's data for a town
 * described by a server dictionary and carries over gems and notification fields, then
 * ActivateInterval builds the map, buildings and HUD across frames while stepping the loading bar.
 * Touch input drives a state machine: a long press to move a building, multi-select moves, and a
 * try-product mode that drags a placement guide. Exit only proceeds after OnTweenZoomComplete
 * allows it. It refreshes basicData from the server into the saved player dictionary, and
 * ExitInterval then tears this mode down and activates the requested mode with that dictionary.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RenriVo.Base;
using LocalizationSystem;
using MiniJSON;
using Player;
using Player.BattleLog;
using Player.Bg;
using Player.Guild;
using UnityEngine;

public class GuildController : BaseController
{
	/// <summary>
	/// Set only from Activate's isMyGuildHallRepaired argument, and passed back into Activate when
	/// ExitInterval re-enters a guild mode.
	/// </summary>
	private bool _isRepairedGuildHall;
	public bool isRepairedGuildHall{ get{ return _isRepairedGuildHall;}}
	/// <summary>
	/// Init resets this to NONE, and so does a failed town_type cast; when guildDic has no
	/// town_type it keeps its previous value.
	/// </summary>
	public GuildTownType townType { get; private set; }
	/// <summary>
	/// The PlayerData the town is built from; after Activate it is the same object as myPlayerData,
	/// and the create and destroy helpers below all go through it.
	/// </summary>
	private PlayerData _guildTownData;
	/// <summary>
	/// Player data kept for leaving the town: either the dictionary passed to Activate or a
	/// serialization of the player data current before the town replaced it. Its basicData entry is
	/// swapped before ExitInterval hands it to the next controller.
	/// </summary>
	private Dictionary<string, object> _myPlayerDataDicBackup;
	/// <summary>
	/// False from Init until the entry zoom completes; Exit does nothing while it is false.
	/// </summary>
	private bool _isExitAllowed;
	/// <summary>
	/// Exit stores the requested mode and argument here because the server callback that continues
	/// the exit receives neither.
	/// </summary>
	private Main.GameModeType _targetExitGameModeType = Main.GameModeType.BUILD;
	private object _exitArgument;
	
	/// <summary>
	/// These fields are resource paths, not loaded objects; EnterTryProductMode loads them through
	/// ResourceManager when it builds a guide.
	/// </summary>
	[GameObjectWeakRef]
	public string guiTileRangeObjectPrefab;
	
	[GameObjectWeakRef]
	public string guiTileNearRangeObjectPrefab;
	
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
	/// Root of the placement guide; the tile guide, model, floor and range objects are parented
	/// under it, so destroying this root removes them all together.
	/// </summary>
	private GameObject _guiBgGuideGo;
	private GameObject _guiBgGuideResGo;
	private GameObject _guiBgGuideFloorGo;
	private GameObject _guiTileRangeObjectGo;
	private GameObject _guiTileNearRangeObjectGo;
	private GameObject _guiTileGuideGo;
	
	/// <summary>
	/// Where a try-product touch began, compared against the guide's touch rect to decide whether a
	/// drag starts.
	/// </summary>
	private Vector3 _oldTriedProductHitPos;
	
	/// <summary>
	/// The finger's distance from the center of the guide's first tile, subtracted while dragging
	/// so the guide does not jump under the finger.
	/// </summary>
	private Vector3 _offsetTriedProduct;
	
	private BgTileObject _newlyCreatedBgObject;
	
	/// <summary>
	/// When true, loading ends with a 0.5 s white-out (only if the WhiteInOut object is inactive)
	/// and the town appears with a 2 s white-in.
	/// </summary>
	public bool useWhiteInOutEffect = true;
	
	/// <summary>
	/// Chosen per Activate call; false skips the zoom tween and calls OnTweenZoomComplete directly.
	/// </summary>
	private bool _isEnterByZoomingIn = true;
	
    /// <summary>
    /// Resets the exit target to BUILD with no argument, so a later Exit has to set both again.
    /// </summary>
    public override void Init()
	{
		_isExitAllowed = false;
		_targetExitGameModeType = Main.GameModeType.BUILD;
		_exitArgument = null;
		townType = GuildTownType.NONE;
	}
	
	/// <summary>
	/// The local player's data must still be in myPlayerDataManager here, because gems and
	/// notification fields are read from it before the town PlayerData replaces it. Returns early,
	/// without starting the loader, when guild_info or guildtown is missing or town_type fails to
	/// cast; by then the backup and the game mode have already changed.
	/// </summary>
	public void Activate(
		Dictionary<string, object> myPlayerDataDic, 
		Dictionary<string, object> guildDic, 
		long myGuildUid, 
		bool isMyGuildHallRepaired, 
		Main.GameModeType gameModeType,
		bool isZoomIn = true)
	{
		// Marks input as fresh so Update's idle-reload check does not fire because of time spent
		// loading.
		JGUI.instance.lastInputedTime = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();
		currentControllerType = ControllerType.GUILD;
		Main.instance.currentController = this;
		Main.instance.backButtonAction = null;
		TimerManager.instance.speed = 1f;
		Main.instance.gameMode = gameModeType;
		Main.instance.gameModeLoadingState = Main.GameModeLoadingState.LOADING;
		
		long userId = 0;
		_isRepairedGuildHall = isMyGuildHallRepaired;
		// Copied before the player data is replaced; the values are written onto the town data
		// after the guild block.
		int gems = Main.instance.myPlayerDataManager.playerData.basicData.gem;
		string backupNotifyMessage = Main.instance.myPlayerDataManager.playerData.basicData.notifyMessage;
		long backupPushNotifyCoolTime = Main.instance.myPlayerDataManager.playerData.basicData.pushNotifyCoolTime;
		string backupNotifyOid = Main.instance.myPlayerDataManager.playerData.basicData.notifyOid;
		
		if(myPlayerDataDic != null)
		{
			userId = myPlayerData.userId;
			_myPlayerDataDicBackup = myPlayerDataDic;
		}
		else
		{
			userId = Main.instance.myPlayerDataManager.userId;
			// With no dictionary passed in, the current player data is serialized now, before it
			// is replaced below.
			_myPlayerDataDicBackup = Main.instance.myPlayerDataManager.playerData.Serialize();
		}
		
		if(guildDic != null)
		{
			Dictionary<string, object> guildInfoDic = null;
			Dictionary<string, object> guildTownDic = null;
			
			if(guildDic.ContainsKey("guild_info"))
			{
				guildInfoDic = guildDic.GetObject("guild_info") as Dictionary<string, object>;
			}
			else
			{
				return;
			}
			
			if(guildInfoDic.ContainsKey("guildtown"))
			{
				guildTownDic = guildInfoDic["guildtown"] as Dictionary<string, object>;
			}
			else
			{
				return;
			}
			
			// town_type is optional; a failed cast leaves the town type NONE and aborts
			// activation.
			if(guildDic.ContainsKey("town_type"))
			{
				try
				{
					townType = (GuildTownType)guildDic.GetInt("town_type");
				}
				catch (Exception)
				{
					townType = GuildTownType.NONE;
					return;
				}
			}
			
			// Installed in the manager before Deserialize and ArrangeData run, so from here on the
			// manager's player data is the guild town, not the local player's.
			myPlayerData = new PlayerData(userId, true);
			Main.instance.myPlayerDataManager.playerData = myPlayerData;
			myPlayerData.Deserialize(guildTownDic);
			if(guildDic.ContainsKey("is_master"))
			{
				myPlayerData.basicData.isMaster = guildDic.GetBool("is_master");
			}
			myPlayerData.basicData.guildUid = myGuildUid;
			myPlayerData.ArrangeData();
			
			// An existing GuildData is reused and only its guild info is refreshed; a new one is
			// built from myPlayerDataDic only when none exists yet.
			GuildData guildData = Main.instance.guildDataManager.myGuildData;
			if(guildData == null)
			{
				guildData = new GuildData(myPlayerData);
				Main.instance.guildDataManager.myGuildData = guildData;
				guildData.Deserialize(myPlayerDataDic);
				guildData.ArrangeData();
			}
			guildData.DeserializeGuildInfo(guildInfoDic);
			myPlayerData.SetGuildData(guildData);
		}
		
		// AddGems adds the saved count onto whatever gem value the town data deserialized. The
		// notify fields are set on the manager's data, which is now the town.
		myPlayerData.basicData.AddGems(gems);
		Main.instance.myPlayerDataManager.playerData.basicData.SetNotifyMessage(backupNotifyMessage);
		Main.instance.myPlayerDataManager.playerData.basicData.SetPushNotifyCoolTime(backupPushNotifyCoolTime);
		Main.instance.myPlayerDataManager.playerData.basicData.SetNotifyOid(backupNotifyOid);
		_guildTownData = myPlayerData;
		_isEnterByZoomingIn = isZoomIn;
		StartCoroutine(ActivateInterval());
	}
	
	/// <summary>
	/// Loading sequence spread over frames, with progress reported at 20, 40, 60, 80 and 100 after
	/// each stage. GUILD uses the normal scroll bounds, scenery and normal cloud cover; any other
	/// mode uses the guild fort bounds and cloud, without scenery.
	/// </summary>
	private IEnumerator ActivateInterval()
	{
		// On low-spec devices hidden windows are destroyed to free memory before assets are
		// unloaded.
		if(JWWW.instance.myIni.lowSpec)
		{
			PopupManager.instance.DestroyInvisibleWindows();
			WindowManager.instance.DestroyInvisibleWindows();
		}
		
		yield return null;
		
		yield return StartCoroutine(ResourceManager.instance.UnloadUnusedAssets());
		CreateAudioController();
		yield return StartCoroutine(NguiController.instance.SetLoadingProgress(20f));
		
		state = StateType.NORMAL;
		
		if(Main.instance.gameMode == Main.GameModeType.GUILD)
		{
			Main.instance.quarterMapSubController.Activate(null, ConfigDataTable.instance.scrollMinX, ConfigDataTable.instance.scrollMaxX, ConfigDataTable.instance.scrollMinZ, ConfigDataTable.instance.scrollMaxZ);
			CreateScenery();
			CreateBgIslandCoverCloud(bgIslandCoverCloudNormalResourcePath);
		}
		else
		{
			Main.instance.quarterMapSubController.Activate(null, ConfigDataTable.instance.guildFortScrollMinX, ConfigDataTable.instance.guildFortScrollMaxX, ConfigDataTable.instance.guildFortScrollMinZ, ConfigDataTable.instance.guildFortScrollMaxZ);
			CreateBgIslandCoverCloud(BgIslandCoverCloudGuildResourcePath);
		}
		
		Main.instance.quarterMapSubController.activeCloudGo = false;
		
		yield return StartCoroutine(NguiController.instance.SetLoadingProgress(40f));
		
		// 이펙트
		CreateJEffect();
		CreateAllBgObjectGo();
		
		yield return StartCoroutine(NguiController.instance.SetLoadingProgress(60f));
		
		// 링크 그림
		Main.instance.quarterMapSubController.InitTileCanDeploy(Color.white);
		
		yield return StartCoroutine(NguiController.instance.SetLoadingProgress(80f));
		
		
		// Enabling the component lets Unity start calling Update; Deactivate sets it false again.
		enabled = true;
		
		yield return StartCoroutine(NguiController.instance.SetLoadingProgress(100f));
		
		if(_guildTownData.bgData != null)
		{
			_guildTownData.bgData.RefreshBuilders(true);
		}
		
		_guildTownData.bgData.UpdateCanDeployArea(true);
		
		Main.instance.gameModeLoadingState = Main.GameModeLoadingState.LOAD_COMPLETE;
		if(useWhiteInOutEffect && !WhiteInOut.instance.gameObject.activeSelf)
		{
			WhiteInOut.instance.WhiteOut(0.5f);
			// Waits 0.51 s, just past the 0.5 s white-out, before the loading HUD is hidden.
			yield return new WaitForSeconds(0.51f);
		}
		
		yield return null;
		
		yield return StartCoroutine(NguiController.instance.DeactivateLoadingHud());
		
		yield return StartCoroutine(ResourceManager.instance.UnloadUnusedAssets());
		
		NguiController.instance.ActivateHud(NguiController.HudType.GuildTown);
		
		yield return null;
		
		PlayBackgroundMusic();
		
		if(useWhiteInOutEffect)
		{
			WhiteInOut.instance.WhiteIn(2f);
		}
		
		// OnTweenZoomComplete is the step that allows Exit and enables HUD interaction, so both
		// branches have to reach it.
		if(_isEnterByZoomingIn == true)
		{
			float targetZoom = 28f;
			Main.instance.quarterMapSubController.TweenZoom(
				Main.instance.quarterMapSubController.quarterMapCameraParentGo.transform.position,
				targetZoom,
				Main.instance.quarterMapSubController.quarterMapCameraParentGo.transform.position,
				10f,
				1.3f,
				OnTweenZoomComplete);
		}
		else
		{
			OnTweenZoomComplete();
		}
		
		// Touch handling is created only at the end of loading, so no touches are routed while the
		// town is being built.
		multiSelectableObjectGroup = new BgMultiSelectableObject(null);
		selectArrowController = new SelectArrowController();
		_touchController = new TouchController();
		_touchController.OnTouchBeganHandler += OnTouchBegan;
		_touchController.OnTouchMovedHandler += OnTouchMovedGuild;
		_touchController.OnTouchEndedHandler += OnTouchEnded;
		
		JGUI.instance.lastInputedTime = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();
		Main.instance.isFirstLoading = false;
		
		Main.instance.myPlayerDataManager.playerData.basicData.ResetGuildTownDonationRankingListConnectedTime();
	}
	
	/// <summary>
	/// Long press to move: in NORMAL state, while a finger holds a ray hit over a selected object
	/// without dragging, Time.deltaTime accumulates. Past 0.5 s the tile object enters select-move
	/// mode and the state becomes SELECT_MOVE_DRAG. Any drag, lost hit or missing selection resets
	/// the timer; at 60 fps about 31 steady frames (31 × 0.0167 ≈ 0.517 s) pass the threshold.
	/// </summary>
	public void OnTouchMovedGuild(BgObject selectedBgObject, JGUI.FingerInput fingerInput)
	{
		if(Main.instance.myPlayerDataManager.isTutorialComplete == false)
		{
			return;
			
		}
		if(state == StateType.NORMAL)
		{
			if(fingerInput.isRayhit == true && fingerInput.isDragging == false && _selectedBgObject != null)
			{
				_buttonHoldingTime += Time.deltaTime;
				if(_buttonHoldingTime > 0.5f)
				{
					_buttonHoldingTime = 0f;
					if(_selectedBgObject is BgTileObject &&
						selectedBgObject != null
					   )
					{
						BgTileObject selectedBgTileObject = _selectedBgObject as BgTileObject;
						
						Vector3 selectedTilesCenterPos = _selectedBgObject.compBgObject.transform.position;
						_bgGuideTileCoord = Main.instance.quarterMapSubController.ConvertToTileCoord(selectedTilesCenterPos);
						// Keeps the grab point: the tile center in world space is (x + 0.5, 0, -(y
						// + 0.5)). Example: tile (3,4) gives center (3.5, 0, -4.5), so a hit at
						// (4.0, 0, -5.0) stores offset (0.5, 0, -0.5).
						_offsetSelectedMoveBgObject = fingerInput.currentRayhitPosition - 
							new Vector3(_bgGuideTileCoord.x + 0.5f, 0f , - _bgGuideTileCoord.y - 0.5f);
						
						EnterSelectMoveMode(selectedBgTileObject);
						// Obstacles get no undo entry when picked up.
						if(!(selectedBgObject is BgObstacle))
						{
							CreateUndoDataForSelectOrDeselectObject((selectedBgObject as BgTileObject),null,true,true);
						}
						
						state = StateType.SELECT_MOVE_DRAG;
					}
				}
			}
			else
			{
				_buttonHoldingTime = 0f;
			}
		}
	}
	
	/// <summary>
	/// Switches to multi-move only when both tiles share a bgType, both allow multi-select, the
	/// group finds them connected and already holds a multi selection. Returns true only in that
	/// case; false leaves the caller's single-selection handling in place.
	/// </summary>
	protected override bool CheckMultiSelectionMode(BgTileObject oldTileObject, BgTileObject newTileObject)
	{
		if(newTileObject.bgType == oldTileObject.bgType &&
			newTileObject.bgMultiSelectableObject.isActiveMultiSelect &&
			oldTileObject.bgMultiSelectableObject.isActiveMultiSelect)
		{
			// BgTileObject이면서 같은 BgType이고 다중 선택이 가능한 상태
			bool isConnected = multiSelectableObjectGroup.FindConnectedSelectableObjects(
				oldTileObject.bgMultiSelectableObject,
				newTileObject.bgMultiSelectableObject);
			if(multiSelectableObjectGroup.hasMultiSelectedObject && isConnected)
			{
				QuitSelectMoveMode();
				state = StateType.SELECT_MULTI_MOVE;
				
				OpenBgMenu(newTileObject);
				multiSelectableObjectGroup.SelectMultoMoveMode();
				multiSelectableObjectGroup.SetLastPlaceableCoord();
				// The arrow guide spans the group's rect size; its position maps the rect's (x, y)
				// to world (x, 0, -y) and adds QUATER_CAMERA_POS.
				Rect showBounds = new Rect(0f,0f,multiSelectableObjectGroup.GetMultiSelectRect().width,multiSelectableObjectGroup.GetMultiSelectRect().height);
				Vector3 showArrowPos = new Vector3(multiSelectableObjectGroup.GetMultiSelectRect().x , 0 , -multiSelectableObjectGroup.GetMultiSelectRect().y);
				_selectArrowController.ShowGuideTile(showArrowPos + QuarterMapSubController.QUATER_CAMERA_POS * 1f,showBounds);
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// Marks the end of entry: sets the loading state, recomputes deploy areas, allows Exit and
	/// turns on HUD and mouse input.
	/// </summary>
	private void OnTweenZoomComplete()
	{
		Main.instance.gameModeLoadingState = Main.GameModeLoadingState.ZOOM_COMPLETE;
		if(_guildTownData != null)
		{
			_guildTownData.bgData.UpdateCanDeployArea(false);
		}
		// Exit clears this flag again, so only one exit can be in progress at a time.
		_isExitAllowed = true;
		GuildTownHud guildTownHud = NguiController.instance.guildTownHud.GetComponent<GuildTownHud>();
		if(guildTownHud != null)
		{
			guildTownHud.interactionEnabled = true;
		}
		NguiController.instance.uiCamera.useMouse = true;
	}
	
	/// <summary>
	/// Tears the mode down in roughly the reverse order of ActivateInterval; disabling the
	/// component early stops Update. On low-spec devices the guild town HUD object is destroyed
	/// rather than kept.
	/// </summary>
	public override void Deactivate()
	{
		CloseBgMenu();
		NguiController.instance.RemoveProgressBarAll();
		NguiController.instance.ActivateHud(NguiController.HudType.None);
		
		
		Main.instance.gameModeLoadingState = Main.GameModeLoadingState.NONE;
		enabled = false;
		DestroyBgIslandCoverCloud();
		DestroyScenery();
		
		Main.instance.quarterMapSubController.Deactivate();
		
		DestroyAllBgObjectGo();
		DestroyAllTroopGo();
		// Bg 이펙트 제거
		DestroyJEffect();
		
		multiSelectableObjectGroup = null;
		selectArrowController.Destroy();
		
		DestroyAudioController();
		
		TimerManager.instance.Clear();
		Main.instance.currentController = null;
		
		if(JWWW.instance.myIni.lowSpec)
		{
			UnityEngine.Object.Destroy(NguiController.instance.guildTownHud.gameObject);
		}
	}
	
	/// <summary>
	/// Four types (ARMYSHIP, TROJANHORSE, HEROHIGHALTAR, HEROALTAR) get no GameObject in this mode;
	/// SetAllBgAlive runs before creation.
	/// </summary>
	protected override void CreateAllBgObjectGo()
	{
		// 살려야될 건물 체크하기
		_guildTownData.bgData.SetAllBgAlive();
		List<BgType> muteBgs = new List<BgType>{BgType.ARMYSHIP, BgType.TROJANHORSE, BgType.HEROHIGHALTAR, BgType.HEROALTAR};
		_guildTownData.bgData.CreateAllBgObjectGoExceptBgType(muteBgs);
	}
	
	protected override void DestroyAllBgObjectGo()
	{
		_guildTownData.bgData.DestroyAllBgObjectGo();
		Main.instance.quarterMapSubController.pathFinder.ClearPath();
	}
	
	private void DestroyAllTroopGo()
	{
		_guildTownData.troopData.DestroyAllTroopGo();
	}
	
	/// <summary>
	/// Order matters: once the idle popup is shown nothing else runs. The camera updates except in
	/// the three drag states, so dragging does not also pan. Touches and placement run only while
	/// game input is allowed.
	/// </summary>
	private void Update()
	{
		if(_showReloadingPopup == true)
		{
			return;
		}
		
		// Idle reload runs only after the tutorial and once an input time exists. Example: with
		// reloadTimeWhenNoInput 600 and last input at 1000, it fires once the server time passes
		// 1600.
		if(JGUI.instance.lastInputedTime != 0 &&
			Main.instance.myPlayerDataManager.isTutorialComplete &&
			JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() - JGUI.instance.lastInputedTime > ConfigDataTable.instance.reloadTimeWhenNoInput)
		{
			// 리로드 팝업
			PopupManager.instance.ShowMessageOK(
				LocalizationTable.instance.GetString(LocalizationType.SessionPopup_Title),
				LocalizationTable.instance.GetString(LocalizationType.SessionPopup_Desc),
				delegate {
						Main.instance.Reload();
					},
				BasePopup.PopupType.SYSTEM,
				false,
				true);
			// Restores the system sleep setting; _showReloadingPopup keeps the popup from being
			// shown again each frame.
			Screen.sleepTimeout = SleepTimeout.SystemSetting;
			_showReloadingPopup = true;
			return;
		}
		
		if(state != StateType.TRY_PRODUCT_DRAG &&
			state != StateType.SELECT_MOVE_DRAG &&
			state != StateType.SELECT_MULTI_MOVE_DRAG)
		{
			Main.instance.quarterMapSubController.UpdateCamera();
		}
		
		if(JGUI.instance.isGameInputAllowed == false)
		{
			return;
		}
		
		if(_touchController != null)
		{
			_touchController.Update();
		}
		
		if(state == StateType.TRY_PRODUCT ||
			state == StateType.TRY_PRODUCT_DRAG)
		{
			UpdateTryProductMode();
		}
	}
	
	
	/// <summary>
	/// Holds the table passed in, even a level-0 one, and UpdateTryProductMode and
	/// QuitTryProductMode read the tile size from it.
	/// </summary>
	public BgProductTable triedBgProductTable { get; private set; }
	
	/// <summary>
	/// Builds the placement guide: a root with a size-matched tile guide, the building model with
	/// its shadow renderers hidden, an optional floor, and attack and detection range markers
	/// scaled by attackRange and nearRange. It then places the guide on an available tile near the
	/// camera center and tweens the camera there.
	/// </summary>
	private void EnterTryProductMode(BgProductTable bgProductTableToTry)
	{
		BgProductTable bgProductTable = null;
		
		state = StateType.TRY_PRODUCT;
		
		if(bgProductTableToTry.level == 0)
		{
			triedBgProductTable = bgProductTableToTry;
			
			// 0레벨짜리 건물이면 1레벨 데이터 사용
			bgProductTable = (from bgProductTable2 in BgTable.instance.bgProductTables 
						where bgProductTable2.Value.name == triedBgProductTable.name && bgProductTable2.Value.level == 1
						select bgProductTable2.Value).ElementAt(0);
		}
		else
		{
			triedBgProductTable = bgProductTableToTry;
			bgProductTable = bgProductTableToTry;
		}
		
		int gridSize = bgProductTable.bgResourceTable.tileSize;
		QuarterMapSubController quarterMap = Main.instance.quarterMapSubController;
		Vector3 centerPosition = quarterMap.quarterMapCameraParentGo.transform.position;
		IntVector2 availableTile = quarterMap.GetAvailableTile(
			centerPosition,
			gridSize);
		
		Vector3 bgPosition = quarterMap.GetPositionFromLayer(0f, 0f, -4f);
		// Centers the range markers on the footprint; a 3-tile building puts them at (1.5, -1.5)
		// from the guide root.
		Vector3 bgRangePosition = quarterMap.GetPositionFromLayer(gridSize * 0.5f, - gridSize * 0.5f, -3.8f);
		Vector3 bgGuidePosition = quarterMap.GetPositionFromLayer(0f, 0f, -2.6f);
		Vector3 bgFloorPosition = quarterMap.GetPositionFromLayer(0f, 0f, -2.5f);
		
		_guiBgGuideGo = new GameObject("BgGuide");
		_guiBgGuideGo.transform.position = centerPosition;
		
		// 가이드라인 생성
		GameObject guiTileGuidePrefab = null;
		// Tile sizes 1 to 6 each map to their own guide prefab.
		switch(gridSize)
		{
			case 1:
				guiTileGuidePrefab = ResourceManager.instance.LoadResource<GameObject>(guiTileGuide1x1Prefab);
				break;
			case 2:
				guiTileGuidePrefab = ResourceManager.instance.LoadResource<GameObject>(guiTileGuide2x2Prefab);
				break;
			case 3:
				guiTileGuidePrefab = ResourceManager.instance.LoadResource<GameObject>(guiTileGuide3x3Prefab);
				break;
			case 4:
				guiTileGuidePrefab = ResourceManager.instance.LoadResource<GameObject>(guiTileGuide4x4Prefab);
				break;
			case 5:
				guiTileGuidePrefab = ResourceManager.instance.LoadResource<GameObject>(guiTileGuide5x5Prefab);
				break;
			case 6:
				guiTileGuidePrefab = ResourceManager.instance.LoadResource<GameObject>(guiTileGuide6x6Prefab);
				break;
		}
		
		_guiTileGuideGo = UnityEngine.Object.Instantiate(guiTileGuidePrefab) as GameObject;
		_guiTileGuideGo.transform.parent = _guiBgGuideGo.transform;
		_guiTileGuideGo.transform.localPosition = bgGuidePosition;
		
		// 폐허 모델링 생성
		_guiBgGuideResGo = UnityEngine.Object.Instantiate(
			ResourceManager.instance.LoadResource<GameObject>(bgProductTable.bgResourceTable.resourcePrefabFullPath)) as GameObject;
		_guiBgGuideResGo.transform.parent = _guiBgGuideGo.transform;
		_guiBgGuideResGo.transform.localPosition = bgPosition;
		
		if(!string.IsNullOrEmpty(bgProductTable.bgResourceTable.floorType))
		{
			// 폐허 깔판 생성
			_guiBgGuideFloorGo = UnityEngine.Object.Instantiate(
				ResourceManager.instance.LoadResource<GameObject>(BgTable.instance.bgFloorResourceTables[bgProductTable.bgResourceTable.floorType].resourcePrefabFullPath)) as GameObject;
			_guiBgGuideFloorGo.transform.parent = _guiBgGuideGo.transform;
			_guiBgGuideFloorGo.transform.localPosition = bgFloorPosition;
			_guiBgGuideFloorGo.transform.localRotation = Quaternion.identity;
		}
		
		// 공격 범위 생성
		GameObject guiTileRangeObjectPrefab = ResourceManager.instance.LoadResource<GameObject>(this.guiTileRangeObjectPrefab);
		_guiTileRangeObjectGo = UnityEngine.Object.Instantiate(guiTileRangeObjectPrefab) as GameObject;
		_guiTileRangeObjectGo.transform.parent = _guiBgGuideGo.transform;
		_guiTileRangeObjectGo.transform.localScale = new Vector3((float)bgProductTable.attackRange, 1f, (float)bgProductTable.attackRange);
		_guiTileRangeObjectGo.transform.localPosition = bgRangePosition;
		
		// 감지 범위 생성
		GameObject guiTileNearRangeObjectPrefab = ResourceManager.instance.LoadResource<GameObject>(this.guiTileNearRangeObjectPrefab);
		_guiTileNearRangeObjectGo = UnityEngine.Object.Instantiate(guiTileNearRangeObjectPrefab) as GameObject;
		_guiTileNearRangeObjectGo.transform.parent = _guiBgGuideGo.transform;
		_guiTileNearRangeObjectGo.transform.localScale = new Vector3((float)bgProductTable.nearRange, 1f, (float)bgProductTable.nearRange);
		_guiTileNearRangeObjectGo.transform.localPosition = bgRangePosition;
		
		// Children are matched by lowercased name, so a renderer named "Shadow_01" is hidden as
		// well.
		Renderer[] renderers = _guiBgGuideResGo.GetComponentsInChildren<Renderer>();
		foreach(Renderer render in renderers)
		{
			string name = render.gameObject.name.ToLower();
			if(name.Contains("shadow"))
			{
				render.gameObject.SetActive(false);
			}
		}
		
		RenriVoUtility.SetLayerRecursively(_guiBgGuideGo, "Default");
		
		SetBgGuidePosition(
			availableTile,
			gridSize,
			BgData.NewTileObject);
		
		Main.instance.quarterMapSubController.TweenZoom(
			new Vector3(availableTile.x, 0, -availableTile.y), quarterMap.quarterMapCamera.orthographicSize,
			0.3f, null);
	}
	
	/// <summary>
	/// Moves the guide root to pos and records pos as the guide coordinate, even on failure.
	/// Returns false without recoloring if any footprint tile reports a guide type above NONE.
	/// Otherwise it returns true and tints green or red depending on CheckAvailableTile. Example:
	/// pos (10,5) with size 2 checks (10,5), (11,5), (10,6) and (11,6).
	/// </summary>
	private bool SetBgGuidePosition(IntVector2 pos, int tileSize, BgTileObject eachBgObject)
	{
		_bgGuideTileCoord = pos;
		_guiBgGuideGo.transform.localPosition = Main.instance.quarterMapSubController.GetPositionFromLayer(pos.x, -pos.y, -5f);
		
		for(int i = 0 ; i < tileSize ; i++)
		{
			for(int j = 0 ; j < tileSize ; j++)
			{
				QuarterMapSubController.GuideTileType guideTileType =
					Main.instance.quarterMapSubController.IsPlaceableTile(pos.x + j, pos.y + i);
				
				if(guideTileType > QuarterMapSubController.GuideTileType.NONE)
				{
					_isPlaceableBgGuide = false;
					return false;
				}
			}
		}
		
		_isPlaceableBgGuide = true;
		if(myPlayerData.bgData.CheckAvailableTile(_bgGuideTileCoord.x, _bgGuideTileCoord.y,tileSize,tileSize ,eachBgObject))
		{
			_isPlaceableBgGuide = true;
			// Index 0 requires the guide prefab to hold at least one JMaterialColorSinAnimation,
			// inactive children included.
			_guiTileGuideGo.GetComponentsInChildren<JMaterialColorSinAnimation>(true)[0].ChangeColor(new Color(0.2f, 1f, 0f));
		}
		else
		{
			_isPlaceableBgGuide = false;
			_guiTileGuideGo.GetComponentsInChildren<JMaterialColorSinAnimation>(true)[0].ChangeColor(new Color(1f, 0.1f, 0f));
		}
		
		return true;
	}
	
	/// <summary>
	/// Reads only the first finger. A Began touch inside the guide's enlarged rect starts
	/// TRY_PRODUCT_DRAG. Moved or Stationary while dragging converts the offset-adjusted hit to a
	/// tile. Canceled, Ended and any other phase return to TRY_PRODUCT.
	/// </summary>
	private void UpdateTryProductMode()
	{
		if(JGUI.instance.fingerInputs.Count > 0)
		{
			JGUI.FingerInput fingerInput = JGUI.instance.fingerInputs.ElementAt(0).Value;
			if(fingerInput.touchPhase == TouchPhase.Canceled)
			{
				state = StateType.TRY_PRODUCT;
			}
			else if(fingerInput.touchPhase == TouchPhase.Began)
			{
				if(fingerInput.isRayhit)
				{
					_oldTriedProductHitPos = fingerInput.currentRayhitPosition;
					
					float tileSize = triedBgProductTable.bgResourceTable.tileSize;
					Rect tileSizeRect = new Rect(_bgGuideTileCoord.x, _bgGuideTileCoord.y, tileSize, tileSize);
					tileSizeRect = GetLargeTouchRect(tileSizeRect);
					
					// Compared in tile space: world z is negated to get the tile y that the rect
					// uses.
					if(tileSizeRect.Contains(
						   new Vector2(_oldTriedProductHitPos.x, -_oldTriedProductHitPos.z)))
					{
						state = StateType.TRY_PRODUCT_DRAG;
						
						_offsetTriedProduct = fingerInput.currentRayhitPosition - 
							new Vector3(_bgGuideTileCoord.x + 0.5f, 0f , - _bgGuideTileCoord.y - 0.5f);
					}
				}
			}
			else if(fingerInput.touchPhase == TouchPhase.Moved || fingerInput.touchPhase == TouchPhase.Stationary)
			{
				if(fingerInput.isRayhit && state == StateType.TRY_PRODUCT_DRAG)
				{
					int tileSize = triedBgProductTable.bgResourceTable.tileSize;
					IntVector2 newTileCoordPos = Main.instance.quarterMapSubController.ConvertToTileCoord(
						fingerInput.currentRayhitPosition - _offsetTriedProduct,tileSize,2);
					
					// Re-evaluates placement only when the footprint actually lands on a different
					// tile.
					if(!newTileCoordPos.Equals(_bgGuideTileCoord))
					{
						SetBgGuidePosition(newTileCoordPos,tileSize,BgData.NewTileObject);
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
	/// With no created object, removes the guide and returns true. For a wall, water or trap
	/// without forceQuit, while another of that type can still be created, the mode stays open and
	/// the guide moves to the next spot; returns false. Otherwise the object's states are
	/// initialized, the guide is removed and BuildHud's count is refreshed.
	/// </summary>
	public bool QuitTryProductMode(bool forceQuit = true)
	{
		if(_newlyCreatedBgObject == null)
		{
			state = StateType.NORMAL;
			UnityEngine.Object.Destroy(_guiBgGuideGo);
			triedBgProductTable = null;
			_newlyCreatedBgObject = null;
			
			return true;
		}
		
		// Wall, Water, Trap이면서
		// forceQuit이 들어오지 않으면서
		if(forceQuit == false &&
			(_newlyCreatedBgObject is BgGuildWall ||
			_newlyCreatedBgObject is BgWater ||
			_newlyCreatedBgObject is BgTrap))
		{
			ArrangeAroundGo(new[]{_bgGuideTileCoord});
			
			if(Main.instance.myPlayerDataManager.playerData.bgData.CanCreateBgObject(_newlyCreatedBgObject.bgType))
			{
				// Prefers the spot FindNextBgObjectCoord suggests; if that footprint is not
				// available, falls back to GetAvailableTile near the current guide.
				IntVector2 findCoord = FindNextBgObjectCoord(_bgGuideTileCoord,_newlyCreatedBgObject.bgType,this.triedBgProductTable.bgResourceTable.tileSize);
				if(Main.instance.myPlayerDataManager.playerData.bgData.CheckAvailableTile(findCoord.x, findCoord.y ,this.triedBgProductTable.bgResourceTable.tileSize,this.triedBgProductTable.bgResourceTable.tileSize,null))
				{
					_bgGuideTileCoord = findCoord;
				}
				else
				{
					_bgGuideTileCoord = Main.instance.quarterMapSubController.GetAvailableTile(_bgGuideTileCoord,this.triedBgProductTable.bgResourceTable.tileSize);
				}
				
				SetBgGuidePosition(
					_bgGuideTileCoord, triedBgProductTable.bgResourceTable.tileSize, BgData.NewTileObject);
				return false;
			}
		}

		_newlyCreatedBgObject.compBgTileObject.InitAllStates(!_newlyCreatedBgObject.bgResourceTable.hasCollider);
		state = StateType.NORMAL;
		UnityEngine.Object.Destroy(_guiBgGuideGo);
		triedBgProductTable = null;
		_newlyCreatedBgObject = null;
		
		NguiController.instance.buildHud.GetComponent<BuildHud>().CheckAvailableBgCount();
		
		return true;
	}
	
	
	// 건물 UI
	public override void OpenBgMenu(BgObject bgObject)
	{
		CloseBgMenu();
		NguiController.instance.bgMenuUi.OpenBgMenu(bgObject, true);
		selectedUIbgObject = bgObject;
	}
	
	public override void CloseBgMenu()
	{
		NguiController.instance.bgMenuUi.CloseBgMenu(null);
	}
	
	
	/// <summary>
	/// First half of a two-step exit. Clearing the flag drops repeated calls, and only basicData is
	/// requested; ResponsePartialReadBasicData continues the exit.
	/// </summary>
	public override void Exit(Main.GameModeType modeType, object argument)
	{
		if(_isExitAllowed == true)
		{
			_isExitAllowed = false;
			TimerManager.instance.speed = 1f;
			
			_targetExitGameModeType = modeType;
			_exitArgument = argument;
			
			// 0. 기본 데이터 갱신
			List<string> partialReadKeys = new List<string>();
			partialReadKeys.Add("basicData");
			NetworkManager.instance.RequestPartialRead(ResponsePartialReadBasicData, partialReadKeys);
		}
	}
	
	/// <summary>
	/// On failure Exit is allowed again and the town stays active. On success basicData in the
	/// backup is replaced with the server's copy; Remove comes first because Dictionary.Add throws
	/// on an existing key.
	/// </summary>
	private void ResponsePartialReadBasicData(ServerErrorType errorType, Dictionary<string, object> partialPlayerData)
	{
		if(errorType != ServerErrorType.SUCCESS)
		{
			_isExitAllowed = true;
			return;
		}
		
		// 1. 데이터 갱신
		_myPlayerDataDicBackup.Remove("basicData");
		_myPlayerDataDicBackup.Add("basicData", partialPlayerData["basicData"]);
		
		StartCoroutine(ExitInterval(_targetExitGameModeType, _exitArgument));
	}
	
	/// <summary>
	/// Closes windows, shows the BUILD loading HUD, leaves the select-move and try-product modes,
	/// deactivates, fades audio over 2 s, then activates the target mode with the backup.
	/// QuitTryProductMode runs with its default forceQuit, so it always leaves that mode.
	/// </summary>
	private IEnumerator ExitInterval(Main.GameModeType modeType, object argument)
	{
		WindowManager.instance.PopAllWindow();
		
		yield return null;
		
		yield return StartCoroutine(NguiController.instance.ActivateLoadingHud(NguiController.LoadingType.BUILD, 0, true));
		
		QuitSelectMoveMode();
		QuitTryProductMode();
		Deactivate();
		
		yield return null;
		
		AudioController.StopAll(2f);
		
		yield return StartCoroutine(NguiController.instance.SetLoadingProgress(10f));
		
		if(modeType == Main.GameModeType.BUILD)
		{
			Main.instance.buildController.Activate(_myPlayerDataDicBackup, true);
		}
		else if(modeType == Main.GameModeType.GUILD ||
			modeType == Main.GameModeType.GUILD_FORT)
		{
			// GUILD and GUILD_FORT re-enter this same controller, with the exit argument as the
			// new guild dictionary.
			Main.instance.guildController.Activate(
				_myPlayerDataDicBackup, 
				argument as Dictionary<string, object>, 
				myPlayerData.basicData.guildUid, 
				_isRepairedGuildHall,
				modeType);
		}
		else if(modeType == Main.GameModeType.REPLAY)
		{
			BattleLog battleLog = argument as BattleLog;
			Main.instance.replayController.Activate(_myPlayerDataDicBackup, battleLog);
		}
		else if(modeType == Main.GameModeType.VISIT)
		{
			// VISIT needs a FRIEND_PLAYER_DATA entry in the argument; without it no controller is
			// activated.
			if(argument != null)
			{
				Dictionary<string, object> args = argument as Dictionary<string, object>;
				if(args.ContainsKey("FRIEND_PLAYER_DATA"))
				{
					object friendPlayerDataDic = args.GetObject("FRIEND_PLAYER_DATA");
					Main.instance.visitController.Activate(_myPlayerDataDicBackup, friendPlayerDataDic as Dictionary<string, object>, null);
				}
			}
		}
		else if(modeType == Main.GameModeType.EDIT)
		{
			// The edit controllers receive the backup as a JSON string rather than as a
			// dictionary.
			string mybuildTownBackup = Json.Serialize(_myPlayerDataDicBackup);
			Main.instance.townEditController.Activate(argument as Dictionary<string, object>, -1, mybuildTownBackup);
		}
		else if(modeType == Main.GameModeType.EDIT_GUILD)
		{
			string mybuildTownBackup = Json.Serialize(_myPlayerDataDicBackup);
			Main.instance.guildEditController.Activate(argument as Dictionary<string, object>, -1, mybuildTownBackup);
		}
	}
}
