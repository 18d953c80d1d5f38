/*
 * Runs the base-editing mode, where the player rearranges placed objects, keeps up to three layout
 * presets and can undo each step. Activate copies the player data into a working copy and an
 * untouched snapshot, then the ActivateInterval coroutine builds the scene and HUD and loads
 * presets, taking a locally saved session over the server copy when one is newer. Edits go through
 * the MoveToInventory/MoveFromInventory/ChangeSlot paths, which push UndoCommandData onto a stack
 * and track unsaved changes. Preset data is stored as JSON, deflated and Base64-encoded, both on
 * the server and in PlayerPrefs. Exiting saves or sends the layout, then hands the snapshot to the
 * build or guild controller.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using ICSharpCode.SharpZipLib.Zip.Compression.Streams;

using UnityEngine;

using Player.Bg;
using Player.Bg.Interface;
using Player.Buff;
using Player.Guild;

using LocalizationSystem;

using MiniJSON;

public class EditController : BaseController
{
	#region Member Variable
	/// <summary>
	/// PlayerPrefs keys for the local session copy: preset version, selected slot, all presets, and
	/// the placed objects. SaveTemporaryAllData writes all four and DeleteTemporaryAllData removes
	/// all four, so they are always kept as a set.
	/// </summary>
	private const string PREF_KEY_VER = "VER";
	private const string PREF_KEY_SELECTED_SLOT = "SELECTED_SLOT";
	private const string PREF_KEY_PRESET_DATA = "PRESET_DATA";
	private const string PREF_KEY_VISIBLE_BGDATA = "VISIBLE_BGDATA";

	/// <summary>
	/// Non-null only while the try-edit buttons are shown; UpdateEdit does nothing while it is
	/// null.
	/// </summary>
	private BgProductTable _triedBgProductTable = null;
	private EditHud _editHud = null;
	/// <summary>
	/// Town data from the last successful guild town read, handed to the guild controller when the
	/// guild branch of ExitInterval runs.
	/// </summary>
	private object _exitParam = null;

	/// <summary>
	/// Set only when the server has no preset version; the guild branch of ExitInterval later
	/// parses it as JSON.
	/// </summary>
	private string _encodedPresetData = null;

	protected Player.PlayerData _originalPlayerData = null; // 진입시점 혹은 저장시점의 PlayerData.
	/// <summary>
	/// The three preset slots plus the version they were loaded at; RequestPresetSave uploads it as
	/// version + 1.
	/// </summary>
	private PresetData _presetData = null;
	/// <summary>
	/// Slot shown on the board, 0 to 2; CreatePresetData briefly sets it to -1 so ChangeSlot cannot
	/// treat the first load as a no-op.
	/// </summary>
	private int _currentSelectedSlot = 0;
	/// <summary>
	/// Slot the server considers current; ExitInterval writes it back into the snapshot so an
	/// unsaved slot switch is not carried out of edit mode.
	/// </summary>
	private int _serverSelectedSlot = 0;
	/// <summary>
	/// Version read from PlayerPrefs, or -1 when no local session exists.
	/// </summary>
	private int _temporarySavePresetVer = 0;

	/// <summary>
	/// Objects taken off the board during this session. ApplyToMyBgData refuses to save until it is
	/// empty, so every object must be placed again.
	/// </summary>
	private List<TempInventoryData> _temporaryBgInventory = null;
	/// <summary>
	/// Undo history; the HUD undo button is enabled exactly while it holds entries (see
	/// CheckUndoCount).
	/// </summary>
	private Stack<UndoCommandData> _undoCommandList = null;
	private bool _savedCurrentStatus = true;
	/// <summary>
	/// Count of undoable changes since the last save; savedCurrentStatus turns true again when it
	/// drops back to zero.
	/// </summary>
	private int _changeCount = 0;

	/// <summary>
	/// Transforms of the try-edit buttons currently shown; UpdateEdit positions them each late
	/// frame.
	/// </summary>
	private List<Transform> _tryEditButtons = new List<Transform>();
	private List<TryEditBgButton> _cachedTryEditButton = new List<TryEditBgButton>();

	/// <summary>
	/// While true, tapping an object sends it straight to the inventory instead of selecting it.
	/// Undo and MoveFromInventory switch it off.
	/// </summary>
	private bool _isRemoveMode = false;
	#endregion

	#region Override Property
	/// <summary>
	/// False when the board differs from the current slot; ChangeSlot reads it to decide whether to
	/// ask the player to save first.
	/// </summary>
	public bool savedCurrentStatus
	{
		get { return _savedCurrentStatus; }
		private set { _savedCurrentStatus = value; }
	}
	#endregion

	#region Function
	#region Initializing
	#region Abstract Function Overriding
	public override void QuitTryProduct()
	{
	}

	/// <summary>
	/// Handles a tap on a map object. Obstacles and external objects are ignored. A guild hall at
	/// level -1 gets only its name label: it can neither be removed nor offered edit buttons. In
	/// remove mode other objects are recorded as a select for undo and then sent to the inventory
	/// with their own undo entry.
	/// </summary>
	public override void OpenBgMenu(BgObject bgObject)
	{
		if (bgObject is BgObstacle || bgObject is BgExternalObject)
			return;

		bool skip = false;

		if (bgObject.bgType == BgType.GUILDHALL && bgObject.bgProductTable.level == -1)
		{
			// 길드 건물지를 Edit으로 들어갔을때 없을 경우
			skip = true;
		}

		if (_isRemoveMode && skip == false)
		{
			// The select entry is pushed before the removal entry, so undoing the removal
			// afterwards also pops this select (see the tail of Undo).
			CreateUndoDataForSelectOrDeselectObject(bgObject as BgTileObject, null, true, true);
			MoveToInventory(Convert.ToInt32(bgObject.id), true, true, false);
		}
		else
		{
			_editHud.OpenBgNameLabel(bgObject);
			selectedUIbgObject = bgObject;

			if (skip == false)
				TryEdit(bgObject.bgProductTable);
		}
	}

	public override void CloseBgMenu()
	{
		_editHud.CloseBgNameLabel();
		DestroyTryEditButtons();
	}
	#endregion

	public override void Init()
	{
	}

	/// <summary>
	/// Entry point of edit mode. Builds two separately constructed PlayerData objects from the same
	/// dictionary: myPlayerData is edited on the board, while _originalPlayerData stays as the
	/// comparison base for move logs and the data handed back on exit. Guild data is created only
	/// when none is cached yet. The heavy scene setup continues in ActivateInterval over several
	/// frames.
	/// </summary>
	public virtual void Activate(Dictionary<string, object> playerDataDic, int serverPresetVer, string EncodedPresetData)
	{
		// Resets the idle timer that Update compares against the reload timeout, so time spent
		// before entering does not count.
		JGUI.instance.lastInputedTime = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();

		currentControllerType = ControllerType.EDIT;
		Main.instance.currentController = this;
		Main.instance.backButtonAction = null;
		TimerManager.instance.speed = 1f;
		Main.instance.gameMode = Main.GameModeType.EDIT;

		Main.instance.gameModeLoadingState = Main.GameModeLoadingState.LOADING;

		_showReloadingPopup = false;

		myPlayerData = new Player.PlayerData(Main.instance.myPlayerDataManager.userId, true);
		_originalPlayerData = new Player.PlayerData(Main.instance.myPlayerDataManager.userId, true);
		Main.instance.myPlayerDataManager.playerData = myPlayerData;
		myPlayerData.Deserialize(playerDataDic);
		myPlayerData.ArrangeData();

		GuildData guildData = Main.instance.guildDataManager.myGuildData;
		if (guildData == null)
		{
			guildData = new GuildData(myPlayerData);
			Main.instance.guildDataManager.myGuildData = guildData;

			guildData.Deserialize(playerDataDic);
			guildData.ArrangeData();
		}

		myPlayerData.SetGuildData(guildData);

		_originalPlayerData.Deserialize(playerDataDic);
		_originalPlayerData.bgData.ArrangeData();

		StartCoroutine(ActivateInterval(serverPresetVer, EncodedPresetData));
	}

	/// <summary>
	/// Builds the edit scene step by step and moves the loading bar through 40, 60, 80 and 100. The
	/// HUD is created before CreatePresetData because loading presets already calls _editHud to
	/// mark slots and list inventory items. Touch handlers, base.enabled and game input are
	/// switched on only at the end, so Update and LateUpdate cannot run against a half-built scene.
	/// </summary>
	protected IEnumerator ActivateInterval(int serverPresetVer, string EncodedPresetData)
	{
		// On low-spec devices hidden popups and windows are destroyed first to free memory before
		// assets are unloaded.
		if (JWWW.instance.myIni.lowSpec)
		{
			PopupManager.instance.DestroyInvisibleWindows();
			WindowManager.instance.DestroyInvisibleWindows();
		}

		yield return null;

		yield return StartCoroutine(ResourceManager.instance.UnloadUnusedAssets());

		yield return StartCoroutine(NguiController.instance.SetLoadingProgress(40.0f));

		// Audio 생성.
		CreateAudioController();

		state = StateType.NORMAL;

		// QuarterMap. 카메라 생성 후 맵 위치 조정.
		switch (Main.instance.gameMode)
		{
			case Main.GameModeType.EDIT:
			{
				Main.instance.quarterMapSubController.Activate(
					null,
					ConfigDataTable.instance.scrollMinX,
					ConfigDataTable.instance.scrollMaxX,
					ConfigDataTable.instance.scrollMinZ,
					ConfigDataTable.instance.scrollMaxZ);

				// Scenery 생성.
				CreateScenery();
				CreateBgIslandCoverCloud(bgIslandCoverCloudNormalResourcePath);
			}
			break;

			case Main.GameModeType.EDIT_GUILD:
			{
				Main.instance.quarterMapSubController.Activate(
					null,
					ConfigDataTable.instance.guildFortScrollMinX,
					ConfigDataTable.instance.guildFortScrollMaxX,
					ConfigDataTable.instance.guildFortScrollMinZ,
					ConfigDataTable.instance.guildFortScrollMaxZ);

				CreateBgIslandCoverCloud(BgIslandCoverCloudGuildResourcePath);
			}
			break;
		}

		yield return StartCoroutine(NguiController.instance.SetLoadingProgress(60.0f));

		CreateJEffect();

		yield return StartCoroutine(NguiController.instance.SetLoadingProgress(80.0f));

		CreateAllBgObjectGo();

		Main.instance.quarterMapSubController.InitTileCanDeploy(Color.white);

		CreateHeroObjectGo();

		yield return StartCoroutine(NguiController.instance.SetLoadingProgress(100.0f));
		NguiController.instance.ActivateHud(NguiController.HudType.Edit);
		_editHud = NguiController.instance.editHud.GetComponent<EditHud>();
		_editHud.Init();

		// Must run after the HUD and all object GameObjects exist, because it may hide objects,
		// restore them and update the HUD list.
		CreatePresetData(serverPresetVer, EncodedPresetData);

		// Loading presets may have moved objects; the history starts empty so those moves cannot
		// be undone.
		ClearUndoList();
		CheckUndoCount();

		Main.instance.gameModeLoadingState = Main.GameModeLoadingState.LOAD_COMPLETE;

		yield return null;

		PlayBackgroundMusic();

		myPlayerData.bgData.UpdateCanDeployArea(true);

		multiSelectableObjectGroup = new BgMultiSelectableObject(null);
		selectArrowController = new SelectArrowController();
		_touchController = new TouchController();
		_touchController.OnTouchBeganHandler += OnTouchBegan;
		_touchController.OnTouchMovedHandler += OnTouchMoved;
		_touchController.OnTouchEndedHandler += OnTouchEnded;
		yield return StartCoroutine(NguiController.instance.DeactivateLoadingHud());

		yield return StartCoroutine(ResourceManager.instance.UnloadUnusedAssets());
		NguiController.instance.HideProgressDialog();
		base.enabled = true;
		JGUI.instance.isGameInputAllowed = true;
	}

	/// <summary>
	/// Chooses where the starting layout comes from. With a server version above zero, a local
	/// session at the same or a higher version wins and leaves the state marked unsaved; otherwise
	/// the server presets are decoded and the server's selected slot is applied. With version zero
	/// there are no presets, so every object is moved to the inventory and slot 0 is used.
	/// </summary>
	private void CreatePresetData(int serverPresetVer, string EncodedPresetData)
	{
		_temporaryBgInventory = new List<TempInventoryData>();
		_undoCommandList = new Stack<UndoCommandData>();

		_presetData = new PresetData(serverPresetVer);

		if (serverPresetVer > 0)
		{
			// The restore path returns before InitializeChangeCount, so the board is treated as
			// unsaved even though the change count stays zero.
			if (CheckTemporaryAllData(serverPresetVer) == true)
			{
				_savedCurrentStatus = false;
				_editHud.ActivateSlot(_currentSelectedSlot);
				return;
			}
			else
			{
				if (string.IsNullOrEmpty(EncodedPresetData) == false)
				{
					// Server preset format: Base64 text of deflated UTF-8 JSON, the same format
					// that Encode plus Convert.ToBase64String produce.
					byte[] decodedData = Convert.FromBase64String(EncodedPresetData);
					string serializedData = Decode(decodedData);
					Dictionary<string, object> dic = Json.Deserialize(serializedData) as Dictionary<string, object>;

					_presetData.Deserialize(dic);
				}

				// ChangeSlot returns early when the slot equals the current one and shows a save
				// prompt when unsaved; -1 together with a saved state makes it load the server's
				// slot silently.
				_currentSelectedSlot = -1;
				_savedCurrentStatus = true;
				ChangeSlot(_originalPlayerData.basicData.currentSelectedPresetSlot, false);
				_serverSelectedSlot = _currentSelectedSlot;

				_editHud.ActivateSlot(_currentSelectedSlot);
			}
		}
		else
		{
			_encodedPresetData = EncodedPresetData;

			// 데이터 버전이 0일때
			_currentSelectedSlot = 0;
			_savedCurrentStatus = true;
			_serverSelectedSlot = _currentSelectedSlot;

			_editHud.ActivateSlot(_currentSelectedSlot);

			MoveToInventoryAll(false);
		}

		InitializeChangeCount();
	}

	/// <summary>
	/// Restores a session kept in PlayerPrefs. -1 means nothing was stored. A stored version lower
	/// than the server's is stale and is deleted: server 5 with local 4 discards the copy, while 5
	/// with 5 (or local 6) restores it. Restoring empties the board, puts back each saved object at
	/// its saved tile, loads all presets and queues a notice popup. Returns true only when a
	/// restore happened.
	/// </summary>
	private bool CheckTemporaryAllData(int serverPresetVer)
	{
		_temporarySavePresetVer = PlayerPrefs.GetInt(PREF_KEY_VER, -1);

		if (_temporarySavePresetVer == -1)
		{
			return false;
		}

		if (serverPresetVer > _temporarySavePresetVer)
		{
			DeleteTemporaryAllData();
			return false;
		}

		_currentSelectedSlot = PlayerPrefs.GetInt(PREF_KEY_SELECTED_SLOT);

		#region PresetData
		Dictionary<string, object> dicPresetData = null;
		Dictionary<string, object> dicVisibleData = null;

		string presetDataStr = PlayerPrefs.GetString(PREF_KEY_PRESET_DATA, string.Empty);
		if (string.IsNullOrEmpty(presetDataStr) == false)
		{
			byte[] decodedPresetData = Convert.FromBase64String(presetDataStr);
			// Decode returns an empty string for empty bytes, which the next check turns into a
			// null dictionary instead of a JSON parse.
			presetDataStr = Decode(decodedPresetData);
			if (string.IsNullOrEmpty(presetDataStr) == false)
			{
				dicPresetData = Json.Deserialize(presetDataStr) as Dictionary<string, object>;
			}
		}

		string visibleDataStr = PlayerPrefs.GetString(PREF_KEY_VISIBLE_BGDATA, string.Empty);
		if (string.IsNullOrEmpty(visibleDataStr) == false)
		{
			byte[] decodedVisibleData = Convert.FromBase64String(visibleDataStr);
			visibleDataStr = Decode(decodedVisibleData);
			if (string.IsNullOrEmpty(visibleDataStr) == false)
			{
				dicVisibleData = Json.Deserialize(visibleDataStr) as Dictionary<string, object>;
			}
		}

		MoveToInventoryAll(false);

		List<BgObjectTileCoordData> bgList = new List<BgObjectTileCoordData>();

		Dictionary<string, object> dicVisibleResult = DictionaryExtension.GetObject(dicVisibleData, "BGOBJECTS") as Dictionary<string, object>;
		List<string> bgKeys = new List<string>(dicVisibleResult.Keys);
		// Ids are ordered numerically, so "9" comes before "10", which plain string order would
		// reverse.
		bgKeys.Sort((string cmp1, string cmp2) =>
		{
			return Convert.ToInt32(cmp1).CompareTo(Convert.ToInt32(cmp2));
		});

		for (int i = 0; i < bgKeys.Count; ++i)
		{
			string id = bgKeys[i];

			BgObjectTileCoordData data = new BgObjectTileCoordData();
			data.Deserialize(dicVisibleResult[id] as Dictionary<string, object>);

			bgList.Add(data);
		}

		// onlyRecovery true places objects without selecting them, moving the camera or playing
		// effects, and writes no undo entry.
		UndoMoveToInventory(bgList, false, true);

		_presetData.Deserialize(dicPresetData);

		// 임시저장 팝업
		OneButtonPopup.InitArguments args = new OneButtonPopup.InitArguments();
		args.titleText = LocalizationTable.instance.GetString(LocalizationType.ServerSystemMessage_Waiting_Title);
		args.descText = LocalizationTable.instance.GetString(LocalizationType.EditMode_RecoverSession);
		args.buttonText = LocalizationTable.instance.GetString(LocalizationType.AttackHud_OK);
		args.buttonClickHandler = DequeuePopup;
		args.buttonArg = null;

		PopupManager.instance.Enqueue<OneButtonPopup>(args);

		#endregion

		return true;
	}

	/// <summary>
	/// Writes the whole session to PlayerPrefs in the same deflate-and-Base64 format as the server
	/// upload. Nothing is written without presets or player data, or in guild edit mode, so guild
	/// edits never leave a local copy to restore.
	/// </summary>
	private void SaveTemporaryAllData()
	{
		if (_presetData == null || myPlayerData == null)
		{
			return;
		}

		if (Main.instance.gameMode == Main.GameModeType.EDIT_GUILD)
		{
			return;
		}

		PlayerPrefs.SetInt(PREF_KEY_VER, _presetData.presetDataVersion);
		PlayerPrefs.SetInt(PREF_KEY_SELECTED_SLOT, _currentSelectedSlot);

		string presetDataStr = Json.Serialize(_presetData.Serialize());
		byte[] decodedPresetData = Encode(presetDataStr);
		PlayerPrefs.SetString(PREF_KEY_PRESET_DATA, Convert.ToBase64String(decodedPresetData));

		// Only placed tile objects are stored; objects still in the inventory are left out and
		// return there when the session is restored.
		string visibleDataStr = Json.Serialize(myPlayerData.bgData.SerializeSimpleOnlyBgTileObject(true));
		decodedPresetData = Encode(visibleDataStr);
		PlayerPrefs.SetString(PREF_KEY_VISIBLE_BGDATA, Convert.ToBase64String(decodedPresetData));

		PlayerPrefs.Save();
	}

	private void DeleteTemporaryAllData()
	{
		PlayerPrefs.DeleteKey(PREF_KEY_VER);
		PlayerPrefs.DeleteKey(PREF_KEY_SELECTED_SLOT);
		PlayerPrefs.DeleteKey(PREF_KEY_PRESET_DATA);
		PlayerPrefs.DeleteKey(PREF_KEY_VISIBLE_BGDATA);
		PlayerPrefs.Save();
	}

	/// <summary>
	/// Tears down edit mode in roughly the reverse of the build order, then drops the preset data,
	/// inventory and undo stack. Disabling the component first stops Update and LateUpdate. Callers
	/// that need _originalPlayerData must read it before this runs, because it is set to null here.
	/// </summary>
	public override void Deactivate()
	{
		CloseBgMenu();

		NguiController.instance.RemoveProgressBarAll();

		#region Hud.
		NguiController.instance.ActivateHud(NguiController.HudType.None);
		#endregion

		Main.instance.gameModeLoadingState = Main.GameModeLoadingState.NONE;
		base.enabled = false;

		DestroyBgIslandCoverCloud();

		// 배경 관련 파괴.
		DestroyScenery();

		// QuarterMap.
		Main.instance.quarterMapSubController.Deactivate();

		// Object를 통한 돌아다니는 영웅 파괴.
		DestroyHeroObjectGo();
		DestroyAllBgObjectGo();

		DestroyJEffect();

		multiSelectableObjectGroup = null;
		selectArrowController.Destroy();

		DestroyAudioController();
		TimerManager.instance.Clear();

		_originalPlayerData = null;

		_presetData = null;
		_temporaryBgInventory.Clear();
		_temporaryBgInventory = null;

		_undoCommandList.Clear();
		_undoCommandList = null;

		Main.instance.currentController = null;

		if (JWWW.instance.myIni.lowSpec)
			Destroy(NguiController.instance.editHud.gameObject);
	}
	#endregion

	#region Control
	/// <summary>
	/// Closes the front popup only while an edit mode is active, so a late button click after
	/// leaving edit mode cannot pop another mode's popup.
	/// </summary>
	public void DequeuePopup(object arg)
	{
		if (Main.instance.gameMode == Main.GameModeType.EDIT ||
			Main.instance.gameMode == Main.GameModeType.EDIT_GUILD)
		{
			PopupManager.instance.Dequeue();
		}
	}

	/// <summary>
	/// Commits the board layout. Returns false without doing anything while the inventory holds any
	/// object. In normal edit mode the layout is stored in the current slot and moves are logged
	/// and folded into the snapshot; in guild mode the moves are sent to the server instead.
	/// </summary>
	public bool ApplyToMyBgData()
	{
		QuitSelectMoveMode();

		if (IsInventoryEmpty() == false)
		{
			return false;
		}

		if (Main.instance.gameMode == Main.GameModeType.EDIT)
		{
			SaveToCurrentSlot();

			CreateBuildingMoveActionLog(); // 단순 배치가 아닌, 위치가 변한 경우
		}
		else
		{
			// guild edit.
			CreateBuildingMoveNetworkRequest(ResponseBuidingMove);
		}

		return true;
	}

	/// <summary>
	/// Guild-mode reply to the move request sent by ApplyToMyBgData. Success needs nothing further;
	/// on error the message is shown and the town is read again.
	/// </summary>
	private void ResponseBuidingMove(ServerErrorType errorType, object data)
	{
		if (errorType != ServerErrorType.NONE)
		{
			NetworkManager.instance.ShowSystemMessageServerError(errorType);
			NetworkManager.instance.RequestMyGuildTownRead(Main.instance.guildController.townType, ResponseGuildTownRead);
			return;
		}
	}

	/// <summary>
	/// Leaves edit mode. arg is a boxed bool: true means keep the edits. In normal edit mode the
	/// presets are uploaded either way, with the current board saved into its slot first only when
	/// true. In guild mode true sends the moves and exits once the server replies, while false only
	/// rereads the town and exits with it.
	/// </summary>
	public void ExitToBuildMode(object arg)
	{
		QuitSelectMoveMode();

		bool activateDialog = false;
		if (arg != null)
		{
			activateDialog = (bool)arg;
		}

		PopupManager.instance.Dequeue();

		QuitSelectMoveMode();

		WindowManager.instance.PopAllWindow();

		if (Main.instance.gameMode == Main.GameModeType.EDIT)
		{
			if (activateDialog == true)
			{
				SaveToCurrentSlot();
			}

			StartCoroutine(RequestPresetSave());
		}
		else
		{
			if (activateDialog == true)
			{
				CreateBuildingMoveNetworkRequest(ResponseBuildingMove);
			}
			else
			{
				NetworkManager.instance.RequestMyGuildTownRead(Main.instance.guildController.townType, ResponseGuildTownRead);
			}
		}
	}

	/// <summary>
	/// Reply to the guild move request sent when leaving. On error the popup stack is cleared and a
	/// single OK popup rereads the town when closed; on success the town is read at once. Either
	/// way the exit starts from ResponseGuildTownRead.
	/// </summary>
	private void ResponseBuildingMove(ServerErrorType errorType, object data)
	{
		if (errorType != ServerErrorType.NONE)
		{
			if (Main.instance.gameMode == Main.GameModeType.EDIT_GUILD)
			{
				PopupManager.instance.Dequeue();

				OneButtonPopup.InitArguments args = new OneButtonPopup.InitArguments();
				args.titleText = LocalizationTable.instance.GetString(LocalizationType.GuildWarEdit_FailedTitle);

				// NOTE. 2015-03-12. 길드지 수정 팝업에서 실패 했을 경우 재 시도 버튼은 없애주세요라는 요청에 따라 팝업 내용도 변경 처리.
				args.descText = LocalizationTable.instance.GetString(LocalizationType.GuildWarEdit_FailedDesc);

				args.buttonText = LocalizationTable.instance.GetString(LocalizationType.AttackHud_OK);
				args.buttonClickHandler = delegate (object arg)
				{
					PopupManager.instance.Dequeue();

					// NOTE. 2015-03-12. 팝업 없애고, 타운 재요청으로 변경.
					NetworkManager.instance.RequestMyGuildTownRead(Main.instance.guildController.townType, ResponseGuildTownRead);
				};
				args.buttonArg = null;

				PopupManager.instance.Enqueue<OneButtonPopup>(args, BasePopup.PopupType.NORMAL);
			}

			return;
		}

		NetworkManager.instance.RequestMyGuildTownRead(Main.instance.guildController.townType, ResponseGuildTownRead);
	}

	/// <summary>
	/// Exit is continued only after a successful town read, because the guild controller needs that
	/// data; on error edit mode stays open.
	/// </summary>
	private void ResponseGuildTownRead(ServerErrorType errorType, object data)
	{
		if (errorType != ServerErrorType.NONE)
		{
			return;
		}

		_exitParam = data;
		StartCoroutine(ExitInterval());
	}

	public override void Exit(Main.GameModeType mode, object argument)
	{
		StartCoroutine(ExitInterval());
	}

	/// <summary>
	/// Finishes leaving edit mode. The data for the next controller is taken before Deactivate,
	/// since Deactivate sets _originalPlayerData to null, and one frame is waited between teardown
	/// and activation.
	/// </summary>
	private IEnumerator ExitInterval()
	{
		if (Main.instance.isFirstLoading)
		{
			yield return null;
		}
		else
		{
			yield return StartCoroutine(NguiController.instance.SetLoadingProgress(10.0f));
		}

		NguiController.instance.HideProgressDialog();

		if (Main.instance.gameMode == Main.GameModeType.EDIT)
		{
			// The snapshot's slot is reset to the server's slot, so a local switch that was never
			// uploaded is not passed on.
			_originalPlayerData.basicData.currentSelectedPresetSlot = _serverSelectedSlot;
			Dictionary<string, object> data = _originalPlayerData.Serialize();

			Deactivate();

			yield return null;

			Main.instance.buildController.Activate(data, true);
		}
		else
		{
			Dictionary<string, object> data = Json.Deserialize(_encodedPresetData) as Dictionary<string, object>;

			Deactivate();

			yield return null;

			Main.instance.guildController.Activate(data, _exitParam as Dictionary<string, object>,
				Main.instance.myPlayerDataManager.playerData.basicData.guildUid, false, Main.GameModeType.GUILD_FORT, true);
		}
	}

	/// <summary>
	/// Compares each tile object (obstacles, external objects and tombs excluded) with the snapshot
	/// and logs a move for each one whose tile changed. The snapshot is then overwritten with the
	/// current layout and the slots are aligned, so the next call only reports moves made after
	/// this one.
	/// </summary>
	private void CreateBuildingMoveActionLog()
	{
		float startTime = Time.realtimeSinceStartup;
		List<BgObject> bgObjectList = myPlayerData.bgData.GetBgObjectsByType<BgTileObject>();

		for (int i = 0; i < bgObjectList.Count; ++i)
		{
			BgObject bgObject = bgObjectList[i];

			if (bgObject is BgObstacle ||
				bgObject is BgExternalObject ||
				bgObject is BgTomb)
			{
				continue;
			}

			BgTileObject bgTileObject = bgObject as BgTileObject;
			string findId = bgTileObject.id;
			IntVector2 nowCoord = bgTileObject.tileCoord;

			BgTileObject findBg = _originalPlayerData.bgData.GetBgObject(findId) as BgTileObject;
			if (findBg.tileCoord.Equals(nowCoord) == false)
			{
				NetworkManager.instance.RequestActionLogBuildingMove(bgTileObject);
			}
		}

		Dictionary<string, object> dicAfter = myPlayerData.bgData.SerializeSimpleOnlyBgTileObject(false);

		// 이동 후 Intersect Area 제거 후 다시 입력.
		_originalPlayerData.bgData.SetBgObjectsAreaTileToNull();
		_originalPlayerData.bgData.DeserializeSimpleOnlyBgTileObject(dicAfter);
		_originalPlayerData.basicData.currentSelectedPresetSlot = _serverSelectedSlot = _currentSelectedSlot;
	}

	/// <summary>
	/// Builds the guild move request from objects whose tile differs from the snapshot: an object
	/// with id 12 moved from (3,4) to (5,4) adds "12" mapped to {5, 4}. Objects that did not move
	/// are not sent. The snapshot is updated right after the request is sent, without waiting for
	/// the reply.
	/// </summary>
	private void CreateBuildingMoveNetworkRequest(JWWW.DelegateCallbackObjectData callback)
	{
		Dictionary<string, object> paramData = new Dictionary<string, object>();

		float startTime = Time.realtimeSinceStartup;
		List<BgObject> bgObjectList = myPlayerData.bgData.GetBgObjectsByType<BgTileObject>();

		for (int i = 0; i < bgObjectList.Count; ++i)
		{
			BgObject bgObject = bgObjectList[i];

			if (bgObject is BgObstacle ||
				bgObject is BgExternalObject ||
				bgObject is BgTomb)
			{
				continue;
			}

			BgTileObject bgTileObject = bgObject as BgTileObject;
			string findId = bgTileObject.id;
			IntVector2 nowCoord = bgTileObject.tileCoord;

			BgTileObject findBg = _originalPlayerData.bgData.GetBgObject(findId) as BgTileObject;
			if (findBg.tileCoord.Equals(nowCoord) == false)
			{
				int[] coordArr = { bgTileObject.tileCoord.x, bgTileObject.tileCoord.y };
				paramData.Add(bgTileObject.id, coordArr);
			}
		}

		NetworkManager.instance.RequestGuildFortEdit((int)Main.instance.guildController.townType, paramData, callback);

		Dictionary<string, object> dicAfter = myPlayerData.bgData.SerializeSimpleOnlyBgTileObject(false);

		// 이동 후 Intersect Area 제거 후 다시 입력.
		_originalPlayerData.bgData.SetBgObjectsAreaTileToNull();
		_originalPlayerData.bgData.DeserializeSimpleOnlyBgTileObject(dicAfter);
		_originalPlayerData.basicData.currentSelectedPresetSlot = _serverSelectedSlot = _currentSelectedSlot;
	}

	/// <summary>
	/// Uploads the presets when leaving normal edit mode. The local copy is written before the
	/// request, so if the upload fails a session remains to restore later; ResponsePresetSave
	/// deletes it on success. The version sent is the loaded one plus one, for example 3 becomes 4.
	/// </summary>
	private IEnumerator RequestPresetSave()
	{
		NguiController.instance.ShowProgressDialog();

		yield return StartCoroutine(NguiController.instance.ActivateLoadingHud(NguiController.LoadingType.BUILD, 0, true));

		NetworkManager.instance.RequestActionLogPresetSlotChange(_serverSelectedSlot);

		yield return null;

		SaveTemporaryAllData();

		yield return null;

		Dictionary<string, object> presetData = _presetData.Serialize();
		string strData = Json.Serialize(presetData);
		byte[] encodedData = Encode(strData);

		NetworkManager.instance.RequestPresetSave(_presetData.presetDataVersion + 1, Convert.ToBase64String(encodedData), ResponsePresetSave);
	}

	/// <summary>
	/// Appends one JSON line plus a blank line to presetLog.txt in the temporary cache folder, with
	/// the local time, the version and the preset data.
	/// </summary>
	private void WritePresetSaveLog(int nextVer, Dictionary<string, object> data)
	{
		string logFilePath = System.IO.Path.Combine(Application.temporaryCachePath, "presetLog.txt");
		using (System.IO.StreamWriter sw = new System.IO.StreamWriter(logFilePath, true, System.Text.Encoding.UTF8))
		{
			Dictionary<string, object> wrapData = new Dictionary<string, object>();
			wrapData.Add("Time", System.DateTime.Now.ToShortTimeString());
			wrapData.Add("Next Version", nextVer);
			wrapData.Add("Preset Data", data);

			string json = Json.Serialize(wrapData);
			sw.WriteLine(json);
			sw.WriteLine();
		}
	}

	/// <summary>
	/// Same log file and layout as WritePresetSaveLog, recording a loaded version instead of a
	/// saved one.
	/// </summary>
	private void WritePresetLoadLog(int loadVer, Dictionary<string, object> data)
	{
		string logFilePath = System.IO.Path.Combine(Application.temporaryCachePath, "presetLog.txt");
		using (System.IO.StreamWriter sw = new System.IO.StreamWriter(logFilePath, true, System.Text.Encoding.UTF8))
		{
			Dictionary<string, object> wrapData = new Dictionary<string, object>();
			wrapData.Add("Time", System.DateTime.Now.ToShortTimeString());
			wrapData.Add("Load Version", loadVer);
			wrapData.Add("Preset Data", data);

			string json = Json.Serialize(wrapData);
			sw.WriteLine(json);
			sw.WriteLine();
		}
	}

	/// <summary>
	/// Exits in both cases; only a successful save removes the local session copy, and an error is
	/// shown before leaving.
	/// </summary>
	public void ResponsePresetSave(ServerErrorType errorType, Dictionary<string, object> data)
	{
		if (errorType == ServerErrorType.NONE)
		{
			// NOTE. 2015-02-25. 다녀온 후 로비에서 세이브 임시 파일이 나오던 버그 확인됨. 따라서, 저장에 성공하면 임시 파일 지움.
			DeleteTemporaryAllData();

			StartCoroutine(ExitInterval());
		}
		else
		{
			NetworkManager.instance.ShowSystemMessageServerError(errorType);
			StartCoroutine(ExitInterval());
		}
	}

	/// <summary>
	/// Saves the session when the app goes to the background and deletes it when the app returns,
	/// so a copy survives only if the process ends while paused. Ignored while the controller is
	/// disabled, which covers loading and teardown.
	/// </summary>
	private void OnApplicationPause(bool pauseStatus)
	{
		if (base.enabled == false)
		{
			return;
		}

		if (pauseStatus == true)
		{
			// 가려질 때.
			SaveTemporaryAllData();
		}
		else
		{
			// 다시 보일 때.
			DeleteTemporaryAllData();
		}
	}

	/// <summary>
	/// Runs the idle check, camera and touch input each frame. Once the reload popup is shown, all
	/// further updates stop.
	/// </summary>
	private void Update()
	{
		if (_showReloadingPopup == true)
		{
			return;
		}

		// NOTE. 2015-10-07 / #8004 게임 입력이 없을 경우 15분 후 출력될 팝업을 띄워줌.
		bool isShowAutoLogoutPopup = false;

		// A zero timestamp means no input time is recorded, so the idle check is skipped.
		if (JGUI.instance.lastInputedTime != 0)
		{
			long currentServerTimestamp = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();
			long diffTime = currentServerTimestamp - JGUI.instance.lastInputedTime;

			ConfigDataTable configDataTable = ConfigDataTable.instance;
			if (Main.instance.myPlayerDataManager.isTutorialComplete == true &&
				diffTime > configDataTable.reloadTimeWhenNoInput)
			{
				isShowAutoLogoutPopup = true;
			}
		}

		if (isShowAutoLogoutPopup == true)
		{
			// Save Action Log.
			Main.instance.myPlayerDataManager.SyncActionLogData(null, true, false, true);

			// 공지사항 팝업 출력.
			SaveTemporaryAllData();

			PopupManager.instance.ShowMessageOK(
				LocalizationTable.instance.GetString(LocalizationType.SessionPopup_Title),
				LocalizationTable.instance.GetString(LocalizationType.SessionPopup_Desc),
				delegate(object arg) { Main.instance.Reload(); },
				BasePopup.PopupType.SYSTEM,
				false, true);

			// Hands screen sleep back to the system setting while the idle popup waits.
			Screen.sleepTimeout = SleepTimeout.SystemSetting;

			_showReloadingPopup = true;
			return;
		}

		// The camera is not updated while an object or group is being dragged, so it does not
		// follow the drag.
		if ((state != StateType.SELECT_MOVE_DRAG) && (state != StateType.SELECT_MULTI_MOVE_DRAG))
		{
			Main.instance.quarterMapSubController.UpdateCamera();
		}

		if (_touchController != null)
		{
			_touchController.Update();
		}
	}

	/// <summary>
	/// UpdateEdit runs after other updates have moved objects, so the try-edit buttons follow this
	/// frame's positions.
	/// </summary>
	private void LateUpdate()
	{
		UpdateEdit();
	}

	private void OnDestroy()
	{
		_cachedTryEditButton.Clear();
		_editHud = null;
	}
	#endregion

	// CloudSave
	#region ChangeSlot
	private void InitializeChangeCount()
	{
		_changeCount = 0;
		_savedCurrentStatus = true;
	}

	private void IncreaseChangeCount()
	{
		++_changeCount;
		_savedCurrentStatus = false;
	}

	/// <summary>
	/// Called once per undone change; reaching zero marks the board saved again. Two moves give a
	/// count of 2 and an unsaved state, and two undos bring it back to 0 and saved. The value is
	/// clamped so extra undos never make it negative.
	/// </summary>
	private void DecreaseChangeCount()
	{
		--_changeCount;

		if (_changeCount <= 0)
		{
			_savedCurrentStatus = true;
			_changeCount = 0;
		}
	}
	public bool SaveToCurrentSlot()
	{
		SaveToSlot(_currentSelectedSlot);
		return true;
	}

	/// <summary>
	/// Accepts only slots 0 to 2 and ignores a null string.
	/// </summary>
	private void LoadToSlot(int slotNum, string serializedData)
	{
		if (slotNum < 0 || slotNum > 2 || serializedData == null)
			return;

		Dictionary<string, object> deserializedData = Json.Deserialize(serializedData) as Dictionary<string, object>;
		_presetData.DeserializeFromMyBgData(deserializedData, slotNum);
	}

	/// <summary>
	/// Copies the placed objects into the given slot and marks the board saved. The JSON round trip
	/// hands DeserializeFromMyBgData a parsed dictionary of the same kind it receives from stored
	/// strings, rather than the serializer's own objects.
	/// </summary>
	private void SaveToSlot(int slotNum)
	{
		Dictionary<string, object> serializedBgData = myPlayerData.bgData.SerializeSimpleOnlyBgTileObject(true);
		string serializedData = Json.Serialize(serializedBgData);
		Dictionary<string, object> deserializedData = Json.Deserialize(serializedData) as Dictionary<string, object>;

		_presetData.DeserializeFromMyBgData(deserializedData, slotNum);

		InitializeChangeCount();
	}
	#endregion

	// Undo.
	#region Undo
	protected override void CreateUndoDataForSelectOrDeselectObject(
		BgTileObject firstBg, BgTileObject lastBg, bool isSelect, bool createUndoData)
	{
		if (firstBg == null)
			return;

		if (firstBg.bgType == BgType.GUILDHALL && firstBg.bgProductTable.level == -1)
		{
			// 길드 건물지를 Edit으로 들어갔을때 없을 경우
			return;
		}

		// #1242. 무덤은 아웃 인벤토리에 포함 안됨.
		if (firstBg is BgTomb)
		{
			return;
		}

		if (isSelect == false && _undoCommandList.Count == 0)
		{
			// 스택에 아무것도 없음에도 Deselect를 하지 않도록.
			createUndoData = false;
		}

		if (createUndoData)
		{
			// Undo를 할 때는 Command가 Undo 스택에 쌓이지 않게.
			// isSelect.
			if (_undoCommandList.Count > 0)
			{
				UndoCommandData lastCmd = _undoCommandList.Peek();

				if (lastCmd.type == UndoCommandData.UndoCommandType.SelectObject)
				{
					if (lastCmd.bgList.ElementAt(0).uid == Convert.ToInt32(firstBg.id))
					{
						// 연속된 Select의 경우, 쌓이지 않게.
						// 같은 객체인 경우, 쌓이지 않게.
						_undoCommandList.Pop();
						return;
					}
				}

				if (isSelect == true)
				{
					if (lastCmd.type != UndoCommandData.UndoCommandType.DeselectObject &&
						lastCmd.type != UndoCommandData.UndoCommandType.ChangeSlot)
					{
						if (lastCmd.bgList.ElementAt(0).uid == Convert.ToInt32(firstBg.id))
						{
							// 중복을 없앰.
							return;
						}
					}
				}
			}

			UndoCommandData cmd = new UndoCommandData(UndoCommandData.UndoCommandType.NONE);
			if (isSelect == true)
			{
				cmd.type = UndoCommandData.UndoCommandType.SelectObject;
			}
			else
			{
				cmd.type = UndoCommandData.UndoCommandType.DeselectObject;
			}

			if (firstBg != null)
			{
				cmd.bgList.Add(new BgObjectTileCoordData(Convert.ToInt32(firstBg.id), firstBg.bgType,
					new IntVector2(firstBg.tileCoord.x, firstBg.tileCoord.y)));
			}

			if (lastBg != null)
			{
				cmd.bgList.Add(new BgObjectTileCoordData(Convert.ToInt32(lastBg.id), lastBg.bgType,
					new IntVector2(lastBg.tileCoord.x, lastBg.tileCoord.y)));
			}

			PushUndo(cmd, false);
		}
	}

	/// <summary>
	/// Reverses a select or deselect. Undoing a select leaves select mode, and if a deselect lies
	/// under it that is undone too, which reselects the previous object. Undoing a deselect
	/// reselects the single object or the group from its first and last entries and moves the
	/// camera to the first one.
	/// </summary>
	private void UndoSelectOrDeselectObject(List<BgObjectTileCoordData> list, UndoCommandData.UndoCommandType undoType)
	{
		if (undoType == UndoCommandData.UndoCommandType.SelectObject)
		{
			QuitSelectMoveMode();

			if (_undoCommandList.Count > 0)
			{
				UndoCommandData lastCmd = _undoCommandList.Peek();
				if (lastCmd.type == UndoCommandData.UndoCommandType.DeselectObject)
				{
					Undo(true, false);
				}
			}
		}
		else if (undoType == UndoCommandData.UndoCommandType.DeselectObject)
		{
			QuitSelectMoveMode();

			if (list == null || list.Count < 1)
				return;

			BgData bgData = myPlayerData.bgData;

			BgTileObject firstBg = bgData.GetBgObject(list.ElementAt(0).uid.ToString()) as BgTileObject;

			if (list.Count == 1)
			{
				if (firstBg != null)
				{
					EnterSelectMoveMode(firstBg);

					if (firstBg is IBgMultiSelectable)
					{
						// NOTE. 2016-01-26. #4804 one body단, 이동간 라운드 이펙트 끝부분 잔상 남는 문제 해결.
						myPlayerData.bgData.SetTile(firstBg.tileCoord.x, firstBg.tileCoord.y, null);
						ArrangeAroundGo(new IntVector2[1] { firstBg.tileCoord });
						myPlayerData.bgData.SetTile(firstBg.tileCoord.x, firstBg.tileCoord.y, firstBg);

						(firstBg as IBgMultiSelectable).ArrangeToInitialTile();
					}
				}
			}
			else
			{
				BgTileObject lastBg = bgData.GetBgObject(list.ElementAt(list.Count - 1).uid.ToString()) as BgTileObject;

				if (CheckMultiSelectionMode(firstBg, lastBg))
				{
					_multiSelectableObjectGroup.ArrangeInitially();

					_bgGuideTileCoord = firstBg.tileCoord;
					_lastSelectedMultiTileCoord = new IntVector2(firstBg.tileCoord.x, firstBg.tileCoord.y);
					_didSelectMoved = false;
				}
			}

			Main.instance.quarterMapSubController.TweenZoom(
				new Vector3((float)firstBg.tileCoord.x, 0.0f, (float)-firstBg.tileCoord.y),
				Main.instance.quarterMapSubController.quarterMapCamera.orthographicSize,
				0.3f, null);
		}
	}

	// ==============================
	// 오브젝트 위치 이동.

	protected override void CreateUndoDataForMovingOneBg(BgTileObject bg, IntVector2 oldPos, bool placeablePosition, bool createUndoData)
	{
		if (createUndoData == true)
		{
			UndoCommandData cmd = new UndoCommandData(UndoCommandData.UndoCommandType.MovePosition);
			cmd.bgList.Add(new BgObjectTileCoordData(Convert.ToInt32(bg.id), bg.bgType,
				new IntVector2(oldPos.x, oldPos.y)));
			cmd.isPlaceablePosition = placeablePosition;

			PushUndo(cmd, true);
		}
	}

	/// <summary>
	/// Moves the currently selected object back to pos; the uId argument is not used, so the object
	/// selected when the undo runs is the one moved. MoveTemp decides whether pos is placeable. A
	/// placeable pos different from the current tile is committed, and select mode is reentered so
	/// the guide matches the new tile. Otherwise only the guide arrow and the multi-selectable tile
	/// bookkeeping are updated.
	/// </summary>
	private void UndoMoveBgObject(int uId, IntVector2 pos, bool showEffect)
	{
		// uId는 무시됨.
		BgObject sBgObject = _selectedBgObject;
		if (sBgObject != null && sBgObject is BgTileObject)
		{
			BgTileObject selectedBg = sBgObject as BgTileObject;

			IntVector2 oldTileCoord = _bgGuideTileCoord;
			_bgGuideTileCoord = pos;
			_isPlaceableBgGuide = selectedBg.MoveTemp(_bgGuideTileCoord);

			if (_isPlaceableBgGuide == true)
			{
				if (!selectedBg.tileCoord.Equals(_bgGuideTileCoord))
				{
                    _isSomethingMoved = true;
                    _movedOldTileCoord = selectedBg.tileCoord;
					_movedNewTileCoord = _bgGuideTileCoord;

                    if (_movedOldTileCoord.x != _movedNewTileCoord.x || _movedOldTileCoord.y != _movedNewTileCoord.y)
					{
						selectedBg.tileCoord = _movedNewTileCoord;
					}

					BgTileObject momo = selectedBg;

					QuitSelectMoveMode();
					EnterSelectMoveMode(momo);
				}
				else
				{
					// 선택된 장식구가 도착한 타일
					if (selectedBg is IBgMultiSelectable)
					{
						myPlayerData.bgData.SetTile(selectedBg.tileCoord.x, selectedBg.tileCoord.y, selectedBg);
					}
				}

				if (showEffect == true)
				{
					List<BgObject> list = new List<BgObject>(1);
					list.Add(sBgObject);

					PlayPlaceEffectAndSound(list);
				}
			}
			else
			{
				// 최초 위치로 돌아왔을 때 방어벽, 지뢰는 돌아오지 않았었음. 
				if (_selectArrowController != null)
				{
					Vector3 newPos = Main.instance.quarterMapSubController.GetPositionFromLayer(
						_bgGuideTileCoord.x, -_bgGuideTileCoord.y, -3.8f);

					_selectArrowController.SetGuideArrowPos(newPos, _isPlaceableBgGuide);
				}

				// For multi-selectable objects the old tile is cleared only if it still holds this
				// object, or if the last guide tile was placeable.
				if (selectedBg is IBgMultiSelectable)
				{
					if (myPlayerData.bgData.GetTile(oldTileCoord.x, oldTileCoord.y) == selectedBg || _isLastTilePlaceableTile)
					{
						myPlayerData.bgData.SetTile(oldTileCoord.x, oldTileCoord.y, null);
						ArrangeAroundGo(new IntVector2[1] { oldTileCoord });
					}

					if (_isPlaceableBgGuide == true)
					{
						myPlayerData.bgData.SetTile(_bgGuideTileCoord.x, _bgGuideTileCoord.y, selectedBg);
						ArrangeAroundGo(new IntVector2[1] { _bgGuideTileCoord });
						myPlayerData.bgData.SetTile(_bgGuideTileCoord.x, _bgGuideTileCoord.y, null);

						(selectedBg as IBgMultiSelectable).ArrangeByTileCoordinate(_bgGuideTileCoord);
					}
					else if (_isLastTilePlaceableTile == true)
					{
						(selectedBg as IBgMultiSelectable).ArrangeToInitialTile();
					}

					// Remembers whether this guide tile was placeable, for the clearing check on
					// the next call.
					_isLastTilePlaceableTile = _isPlaceableBgGuide;
				}
			}

			Main.instance.quarterMapSubController.TweenZoom(new Vector3((float)pos.x, 0.0f, (float)-pos.y),
				Main.instance.quarterMapSubController.quarterMapCamera.orthographicSize,
				0.3f, null);
		}
	}
	///////////////////////////////
	// 그룹 배치.
	protected override void CreateUndoDataForMovingMultiBg(IntVector2 oldPos, bool placeablePosition, bool createUndoData)
	{
		if (createUndoData == true)
		{
			UndoCommandData cmd = new UndoCommandData(UndoCommandData.UndoCommandType.MultiMovePosition);
			cmd.isPlaceablePosition = placeablePosition;

			for (int i = 0; i < multiSelectableObjectGroup.bgMultiSelectableObjectList.Count; ++i)
			{
				BgMultiSelectableObject bgMulti = multiSelectableObjectGroup.bgMultiSelectableObjectList[i];

				IntVector2 oldIntVector2 = new IntVector2(bgMulti.lastPlaceableCoordPos.x, bgMulti.lastPlaceableCoordPos.y);

				cmd.bgList.Add(new BgObjectTileCoordData(Convert.ToInt32(bgMulti.bgObject.id), bgMulti.bgObject.bgType,
					oldIntVector2));
				cmd.lastPlaceablePosList.Add(oldIntVector2);
			}

			PushUndo(cmd, true);
		}
	}

	/// <summary>
	/// Moves the selected group back to the first entry's recorded tile. If that temporary move is
	/// not placeable and the top of the stack is an unplaceable move or rotate of the same group
	/// (same first and last ids, same member count), that entry's last placeable tiles are copied
	/// into the members so a later undo still has a valid place to return to. The guide arrow and
	/// floor colour are redrawn either way.
	/// </summary>
	private void UndoMultiMoveBgObject(List<BgObjectTileCoordData> list, bool showEffect)
	{
		BgData bgData = myPlayerData.bgData;
		BgTileObject firstBg = bgData.GetBgObject(list.ElementAt(0).uid.ToString()) as BgTileObject;
		BgTileObject lastBg = bgData.GetBgObject(list.ElementAt(list.Count - 1).uid.ToString()) as BgTileObject;
		IntVector2 oldTileCoord = list.ElementAt(0).tileCoord;

		if (firstBg != null && lastBg != null)
		{
			selectArrowController.HideGuideArrow();
			multiSelectableObjectGroup.SetCorrectVecByClick(firstBg.tileCoord);

			state = StateType.SELECT_MULTI_MOVE;
			if (multiSelectableObjectGroup.MoveTempTileGridPosForGroup(oldTileCoord, true, showEffect, false, true))
			{
				multiSelectableObjectGroup.SetTileGridPosForGroup(oldTileCoord, true, showEffect, false, true);
				multiSelectableObjectGroup.SetLastPlaceableCoord();
			}
			else
			{
				UndoCommandData top = _undoCommandList.Count > 0 ? _undoCommandList.Peek() : new UndoCommandData(UndoCommandData.UndoCommandType.NONE);
				if (top.type == UndoCommandData.UndoCommandType.MultiRotate ||
					top.type == UndoCommandData.UndoCommandType.MultiMovePosition)
				{
					if (top.isPlaceablePosition == false &&
						_multiSelectableObjectGroup.bgMultiSelectableObjectList.ElementAt(0).bgObject.id.CompareTo(firstBg.id) == 0 &&
						_multiSelectableObjectGroup.bgMultiSelectableObjectList.ElementAt(_multiSelectableObjectGroup.bgMultiSelectableObjectList.Count - 1).bgObject.id.CompareTo(lastBg.id) == 0 &&
						top.lastPlaceablePosList.Count == _multiSelectableObjectGroup.bgMultiSelectableObjectList.Count)
					{
						for (int i = 0; i < top.lastPlaceablePosList.Count; ++i)
						{
							IntVector2 lastPlaceblePos = top.lastPlaceablePosList[i];
							_multiSelectableObjectGroup.bgMultiSelectableObjectList[i].lastPlaceableCoordPos = new IntVector2(lastPlaceblePos.x, lastPlaceblePos.y);
						}
					}
				}
			}

			Vector3 pos = new Vector3(multiSelectableObjectGroup.GetMultiSelectRect().x,
				0.0f,
				-multiSelectableObjectGroup.GetMultiSelectRect().y);
			Rect rect = new Rect(0f, 0f, multiSelectableObjectGroup.GetMultiSelectRect().width, multiSelectableObjectGroup.GetMultiSelectRect().height);
			selectArrowController.ShowGuideArrow(null, pos + QuarterMapSubController.QUATER_CAMERA_POS * 1f,
				rect, -1, true);
			_selectArrowController.SetColorFloorSelectedTiles(_multiSelectableObjectGroup.isPlaceableInTempMoving);

			_lastSelectedMultiTileCoord = new IntVector2(firstBg.tileCoord.x, firstBg.tileCoord.y);
			_didSelectMoved = false;

			CheckBgGuideTileCoordForMultiBg();

			Main.instance.quarterMapSubController.TweenZoom(
				new Vector3((float)oldTileCoord.x, 0.0f, (float)-oldTileCoord.y),
				Main.instance.quarterMapSubController.quarterMapCamera.orthographicSize,
				0.3f, null);
		}
	}

	// ==============================
	// 그룹 회전.
	protected override void CreateUndoDataForRotatingMultiBg(IntVector2 oldPos, bool placeablePosition, bool createUndoData)
	{
		if (createUndoData == true)
		{
			UndoCommandData cmd = new UndoCommandData(UndoCommandData.UndoCommandType.MultiRotate);
			cmd.isPlaceablePosition = placeablePosition;

			for (int i = 0; i < multiSelectableObjectGroup.bgMultiSelectableObjectList.Count; ++i)
			{
				BgMultiSelectableObject bgMulti = multiSelectableObjectGroup.bgMultiSelectableObjectList[i];

				IntVector2 oldIntVector2 = new IntVector2(bgMulti.lastPlaceableCoordPos.x, bgMulti.lastPlaceableCoordPos.y);

				cmd.bgList.Add(new BgObjectTileCoordData(Convert.ToInt32(bgMulti.bgObject.id), bgMulti.bgObject.bgType,
					oldIntVector2));
				cmd.lastPlaceablePosList.Add(oldIntVector2);
			}

			PushUndo(cmd, true);
		}
	}

	/// <summary>
	/// Ignores its arguments and reverses the rotation through RotateMultipleObject(true).
	/// </summary>
	private void UndoForRotatingMultiBg(List<BgObjectTileCoordData> list, bool isPlaceablePosition, bool showEffect)
	{
		RotateMultipleObject(true);
	}
	#endregion

	// 인벤토리.
	#region MoveTo/FromInventory
	// 인벤토리 이동.
	public void MoveToInventory(bool createUndoData)
	{
		if (state == StateType.SELECT_MULTI_MOVE ||
			state == StateType.SELECT_MULTI_ROTATE)
		{
			if (_multiSelectableObjectGroup.bgMultiSelectableObjectList.Count > 0)
			{
				MoveToInventory(_multiSelectableObjectGroup.GetSelectedBgObjectsList(), createUndoData, true);
			}
		}
		else if (state == StateType.SELECT_MOVE)
		{
			if (_selectedBgObject != null && (_selectedBgObject is BgTileObject) &&
				!(_selectedBgObject is BgObstacle) && !(_selectedBgObject is BgTomb))
			{
				MoveToInventory(Convert.ToInt32(_selectedBgObject.id), createUndoData, true, false);
			}
		}
	}

	// 배열로 무더기 보내기.
	private void MoveToInventory(List<BgObject> bgList, bool createUndoData, bool showEffect)
	{
		if (bgList == null || bgList.Count < 1)
			return;

		if (bgList.Count > 1)
		{
			// multi-select가 배치 가능 때에는 선택 구역이 풀리지 않게. #1096
			if (_multiSelectableObjectGroup.isPlaceableInTempMoving == false)
			{
				QuitSelectMoveMode();
			}
		}

		UndoCommandData cmd = new UndoCommandData(UndoCommandData.UndoCommandType.MoveToInventory);

		// -Loop.
		for (int i = 0; i < bgList.Count; ++i)
		{
			BgObject bg = bgList[i];
			BgTileObject bgTile = bg as BgTileObject;

			if (_temporaryBgInventory.Exists(x => x.uId == Convert.ToInt32(bg.id)) == false)
			{
				if (myPlayerData.bgData.HideBgObject(bg, true) == true)
				{
					_temporaryBgInventory.Add(
						new TempInventoryData(bg.bgType, Convert.ToInt32(bg.id), bg.bgProductTable.level,
							bgTile.tileSize));

					// End.
					_editHud.AddBgListComponent(bg);

					if (createUndoData)
					{
						cmd.bgList.Add(new BgObjectTileCoordData(Convert.ToInt32(bg.id), bg.bgType, bgTile.tileCoord));
					}

					// NOTE. 2016-01-26. #4804 one body단, 이동간 라운드 이펙트 끝부분 잔상 남는 문제 해결.
					if (bgTile is IBgMultiSelectable)
					{
						ArrangeAroundGo(new IntVector2[1] { bgTile.tileCoord });
					}

					// Hidden objects all receive this same coordinate, so the entry's tile must be
					// captured before this line.
					bgTile.tileCoord = new IntVector2(44, 44);
				}
			}
		}

		if (createUndoData == true)
		{
			PushUndo(cmd, true);
		}

		if (showEffect == true)
		{
			PlayPlaceEffectAndSound(bgList);
		}

		QuitSelectMoveMode();
	}

	/// <summary>
	/// Sends one object to the inventory by id. A guild hall at level -1 and objects already in the
	/// inventory are left alone. The tile is still the real one until the end of the method, so the
	/// undo entry, the neighbour arrangement and the camera tween all use the old position. A hero
	/// temple also loses its hero object.
	/// </summary>
	private void MoveToInventory(int uId, bool createUndoData, bool showEffect, bool moveCamera)
	{
		BgData bgData = myPlayerData.bgData;
		BgObject bgObject = bgData.GetBgObject(uId.ToString());

		if (bgObject != null &&
			bgObject.bgType == BgType.GUILDHALL && bgObject.bgProductTable.level == -1)
		{
			// 길드 건물지를 Edit으로 들어갔을때 없을 경우
			return;
		}

		// Find InventoryData.
		if (_temporaryBgInventory.Exists(x => x.uId == uId) == false)
		{
			BgTileObject bgTile = bgObject as BgTileObject;
			if (bgTile != null)
			{
				if (myPlayerData.bgData.HideBgObject(bgTile, true))
				{
					_temporaryBgInventory.Add(new TempInventoryData(bgTile.bgType, Convert.ToInt32(bgTile.id),
						bgTile.bgProductTable.level, bgTile.tileSize));

					// End.
					_editHud.AddBgListComponent(bgTile);

					if (createUndoData == true)
					{
						UndoCommandData cmd = new UndoCommandData(UndoCommandData.UndoCommandType.MoveToInventory);
						cmd.bgList.Add(new BgObjectTileCoordData(Convert.ToInt32(bgTile.id), bgTile.bgType, bgTile.tileCoord));
						PushUndo(cmd, true);
					}

					QuitSelectMoveMode();

					// NOTE. 2016-01-26. #4804 one body단, 이동간 라운드 이펙트 끝부분 잔상 남는 문제 해결.
					if (bgTile is IBgMultiSelectable)
					{
						myPlayerData.bgData.SetTile(bgTile.tileCoord.x, bgTile.tileCoord.y, null);
						ArrangeAroundGo(new IntVector2[1] { bgTile.tileCoord });						
					}

					if (moveCamera == true)
					{
						Main.instance.quarterMapSubController.TweenZoom(
							new Vector3((float)bgTile.tileCoord.x, 0.0f, (float)-bgTile.tileCoord.y),
							Main.instance.quarterMapSubController.quarterMapCamera.orthographicSize,
							0.3f, null);
					}

					if (showEffect == true)
					{
						List<BgObject> list = new List<BgObject>(1);
						list.Add(bgTile);
						PlayPlaceEffectAndSound(list);
					}

					if (bgTile != null)
                        bgTile.tileCoord = new IntVector2(44, 44);

					if (bgTile is BgHeroTemple)
					{
						DestroyHeroObjectGo((bgTile as BgHeroTemple).currentHero);
					}
				}
			}
		}
	}
	#endregion

	// 인벤토리 모두 보내고, 모두 가져오기.
	#region MoveTo/FromInventory/All

	public void MoveToInventoryAll(bool createUndoData)
	{
		QuitSelectMoveMode();

		List<BgObject> list = myPlayerData.bgData.HideBgObjectAll();

		if (list != null && list.Count > 0)
		{
			UndoCommandData cmd = new UndoCommandData(UndoCommandData.UndoCommandType.MoveToInventoryAll);

			for (int i = 0; i < list.Count; ++i)
			{
				BgObject bg = list[i];
				if (_temporaryBgInventory.Exists(x => x.uId == Convert.ToInt32(bg.id)) == false)
				{
					_temporaryBgInventory.Add(new TempInventoryData(bg.bgType, Convert.ToInt32(bg.id),
						bg.bgProductTable.level, ((BgTileObject)bg).tileSize));

					// End.
					_editHud.AddBgListComponent(bg);

					if (createUndoData == true)
					{
						IntVector2 nowTileCoord = new IntVector2(((BgTileObject)bg).tileCoord.x, ((BgTileObject)bg).tileCoord.y);
						cmd.bgList.Add(new BgObjectTileCoordData(Convert.ToInt32(bg.id), bg.bgType, nowTileCoord));
					}

					if (bg != null)
						((BgTileObject)bg).tileCoord = new IntVector2(44, 44);
					
					if (bg is BgHeroTemple)
					{
						DestroyHeroObjectGo((bg as BgHeroTemple).currentHero);
					}
				}
			}

			if (createUndoData == true)
				PushUndo(cmd, true);
		}
	}

	/// <summary>
	/// Takes the first inventory entry with the given type and level. On a miss List.Find yields a
	/// default struct, and the NONE check skips it. A placement tile is then chosen: if the
	/// selected object is a wall, water or trap of the same type, the next tile beside it is tried
	/// and kept if free, else the nearest free tile to that object is used; in every other case the
	/// nearest free tile to the camera is used. The object is then shown, selected and focused.
	/// </summary>
	public void MoveFromInventory(BgType bgType, int level, bool createUndoData)
	{
        // Find InventoryData.
        TempInventoryData tileData = _temporaryBgInventory.Find(x => x.bgType == bgType && x.level == level);

		// Move Bg To New Position
		if (tileData.bgType != BgType.NONE)
		{
			if (_temporaryBgInventory.Remove(tileData))
			{
				if (createUndoData == true)
				{
                    UndoCommandData cmd = new UndoCommandData(UndoCommandData.UndoCommandType.MoveFromInventory);
                    // The undo entry only needs the id, because undoing MoveFromInventory sends
                    // the object back by id.
                    cmd.bgList.Add(new BgObjectTileCoordData(tileData.uId, bgType, new IntVector2(44, 44)));
					PushUndo(cmd, true);
				}

				QuarterMapSubController quarterMapSubController = Main.instance.quarterMapSubController;
				Vector3 cameraPos = quarterMapSubController.quarterMapCameraParentGo.transform.position;

				IntVector2 availableTile = new IntVector2(0, 0);

				if (_selectedBgObject != null)
				{
					if (_selectedBgObject is BgWall || _selectedBgObject is BgWater || _selectedBgObject is BgTrap)
					{
						if (_selectedBgObject.bgType == bgType)
						{
							IntVector2 nowPos = (_selectedBgObject as BgTileObject).tileCoord;
							IntVector2 nextTileCoord = FindNextBgObjectCoord(nowPos, bgType, tileData.tileSize);

							if (myPlayerData.bgData.CheckAvailableTile(nextTileCoord.x, nextTileCoord.y, tileData.tileSize, tileData.tileSize, null))
							{
								// #4997. 다음에 배치할 수 있는 자리가 있을 경우.
								availableTile = nextTileCoord;
							}
							else
							{
								// 다른 위치를 반환.
								availableTile = Main.instance.quarterMapSubController.GetAvailableTile(nowPos, tileData.tileSize);
							}

						}
						else
						{
							availableTile = quarterMapSubController.GetAvailableTile(cameraPos, tileData.tileSize);
						}
					}
					else
					{
						availableTile = quarterMapSubController.GetAvailableTile(cameraPos, tileData.tileSize);
					}
				}
				else
				{
					availableTile = quarterMapSubController.GetAvailableTile(cameraPos, tileData.tileSize);
				}

				IntVector2 tempIntVecNormal = new IntVector2(availableTile.x, availableTile.y);

				QuitSelectMoveMode();
				BgObject newBg = myPlayerData.bgData.ShowBgObject(tileData.uId.ToString(), tempIntVecNormal, true);
				newBg.compBgObject.CalculatePositions();

				_isRemoveMode = false;

				if (newBg is BgHeroTemple)
				{
					CreateHeroObjectGo((newBg as BgHeroTemple).currentHero);
				}

				EnterSelectMoveMode(newBg);

				_movedOldTileCoord = tempIntVecNormal;
				_movedNewTileCoord = tempIntVecNormal;

				List<BgObject> list = new List<BgObject>(1);
				list.Add(newBg);
				PlayPlaceEffectAndSound(list);

				Main.instance.quarterMapSubController.TweenZoom(
					new Vector3((float)tempIntVecNormal.x, 0.0f, (float)-tempIntVecNormal.y),
					Main.instance.quarterMapSubController.quarterMapCamera.orthographicSize,
					0.3f, null);
			}
		}
	}

	/// <summary>
	/// Resets the current slot to the layout held in the snapshot, which is the entry layout or the
	/// last applied one. The board is emptied and refilled from that slot, and the history is
	/// cleared so the reset cannot be undone.
	/// </summary>
	public void LoadFromOriginalBgData(object args)
	{
		QuitSelectMoveMode();

		if (_originalPlayerData == null)
			return;
		DequeuePopup(null);

		MoveToInventoryAll(false);

		Dictionary<string, object> originSerialized = _originalPlayerData.bgData.SerializeSimpleOnlyBgTileObject(false);
		Dictionary<string, object> deserializedData = Json.Deserialize(Json.Serialize(originSerialized)) as Dictionary<string, object>;
		_presetData.DeserializeFromMyBgData(deserializedData, _currentSelectedSlot);

		Dictionary<string, BgObjectTileCoordData> dic = _presetData.GetPresetSlotData(_currentSelectedSlot);
		List<BgObjectTileCoordData> bgList = new List<BgObjectTileCoordData>(dic.Values);
		UndoMoveToInventoryAll(bgList, false);

		ClearUndoList();
	}

	/// <summary>
	/// Places the listed objects back at their recorded tiles in one call and drops each placed one
	/// from the inventory and the HUD list. Objects not found in the inventory are placed but not
	/// touched further.
	/// </summary>
	private void UndoMoveToInventoryAll(List<BgObjectTileCoordData> list, bool showEffect)
	{
		List<BgObject> bgObjectList = myPlayerData.bgData.ShowBgObject(list);

		for (int i = 0; i < bgObjectList.Count; ++i)
		{
			BgObject bg = bgObjectList[i];
			if (bg != null)
			{
				TempInventoryData tileData = _temporaryBgInventory.Find(x => x.uId == Convert.ToInt32(bg.id));
				if (tileData.bgType != BgType.NONE)
				{
					if (_temporaryBgInventory.Remove(tileData))
					{
						// End.
						_editHud.DestroyBgListComponent(bg);

						BgTileObject tempBg = bg as BgTileObject;

						// NOTE. 2016-01-26. #4804 one body단, 이동간 라운드 이펙트 끝부분 잔상 남는 문제 해결.
						if (tempBg is IBgMultiSelectable)
						{
							(tempBg as IBgMultiSelectable).ArrangeByTileCoordinate(tempBg.tileCoord);
							myPlayerData.bgData.SetTile(tempBg.tileCoord.x, tempBg.tileCoord.y, tempBg);

							ArrangeAroundGo(new IntVector2[1] { tempBg.tileCoord });
						}

						tempBg.compBgObject.CalculatePositions();

						if (bg is BgHeroTemple)
						{
							CreateHeroObjectGo((bg as BgHeroTemple).currentHero);
						}
					}
				}
			}
		}

		if (showEffect == true)
		{
			PlayPlaceEffectAndSound(bgObjectList);
		}

		QuitSelectMoveMode();
	}
	#endregion

	#region UndoMoveToInventory
	/// <summary>
	/// Places listed inventory objects back at their recorded tiles. With onlyRecovery, used while
	/// restoring a session, it stops after placing them and only fixes multi-selectable tile links.
	/// Otherwise two or more objects are reselected as a group from the first and last entries, a
	/// single one is selected, and the camera moves to the first object.
	/// </summary>
	private void UndoMoveToInventory(List<BgObjectTileCoordData> list, bool showEffect, bool onlyRecovery)
	{
		if (list == null || list.Count < 1)
			return;

		QuitSelectMoveMode();

		List<BgObject> bgList = new List<BgObject>(list.Count);

		BgData bgData = myPlayerData.bgData;
		BgTileObject firstBg = bgData.GetBgObject(list.ElementAt(0).uid.ToString()) as BgTileObject;
		BgTileObject lastBg = bgData.GetBgObject(list.ElementAt(list.Count - 1).uid.ToString()) as BgTileObject;

		// -Loop.
		for (int i = 0; i < list.Count; ++i)
		{
			BgObjectTileCoordData itemData = list[i];

			// Find InventoryData.
			TempInventoryData tileData = _temporaryBgInventory.Find(x => x.uId == itemData.uid);

			if (tileData.bgType != BgType.NONE)
			{
				string id = tileData.uId.ToString();

				if (_temporaryBgInventory.Remove(tileData))
				{
					BgObject bg = myPlayerData.bgData.ShowBgObject(id, itemData.tileCoord, true);

					if (bg != null)
					{
						_editHud.DestroyBgListComponent(bg);

						bg.compBgObject.CalculatePositions();

						// NOTE. 2016-01-26. #4804 one body단, 이동간 라운드 이펙트 끝부분 잔상 남는 문제 해결.
						if (onlyRecovery && bg is IBgMultiSelectable)
						{
							BgTileObject tempBg = bg as BgTileObject;

							ArrangeAroundGo(new IntVector2[1] { tempBg.tileCoord });
							myPlayerData.bgData.SetTile(tempBg.tileCoord.x, tempBg.tileCoord.y, tempBg);
						}

						bgList.Add(bg);
					}

					if (bg is BgHeroTemple)
					{
						CreateHeroObjectGo((bg as BgHeroTemple).currentHero);
					}
				}
			}
		}

		if (onlyRecovery == true)
		{
			return;
		}

		if (list.Count >= 2)
		{
			if (firstBg != null && lastBg != null && CheckMultiSelectionMode(firstBg, lastBg))
			{
				_multiSelectableObjectGroup.ArrangeInitially();

				CheckBgGuideTileCoordForMultiBg();
			}
		}
		else if (firstBg != null)
		{
			EnterSelectMoveMode(firstBg);
		}

		Main.instance.quarterMapSubController.TweenZoom(
			new Vector3((float)firstBg.tileCoord.x, 0.0f, (float)-firstBg.tileCoord.y),
			Main.instance.quarterMapSubController.quarterMapCamera.orthographicSize,
			0.3f, null);

		// -Effect
		if (showEffect == true)
		{
			PlayPlaceEffectAndSound(bgList);
		}
	}
	#endregion

	// 저장된 프리셋 로드. 슬롯 변경 처리.
	#region ChangeSlot
	private void SetBgObjectsWithPresetData(int slotNum, bool createUndoData, bool showEffect)
	{
		if (slotNum < 0 || slotNum > 2)
			return;

		QuitSelectMoveMode();

		MoveToInventoryAll(false);

		List<BgObjectTileCoordData> itemList =
			_presetData.GetPresetSlotData(slotNum).Values.ToList<BgObjectTileCoordData>();

		// -Loop.
		List<BgObject> effectList = new List<BgObject>();
		for (int i = 0; i < itemList.Count; ++i)
		{
			BgObjectTileCoordData itemData = itemList[i];

			BgObject bg = myPlayerData.bgData.ShowBgObject(itemData.uid.ToString(), itemData.tileCoord, false);

			if (bg != null)
			{
				bg.compBgObject.CalculatePositions();

				// NOTE. 2016-01-26. #4804 one body단, 이동간 라운드 이펙트 끝부분 잔상 남는 문제 해결.
				if (bg is IBgMultiSelectable)
				{
					BgTileObject tempBg = bg as BgTileObject;

					ArrangeAroundGo(new IntVector2[1] { tempBg.tileCoord });
					myPlayerData.bgData.SetTile(tempBg.tileCoord.x, tempBg.tileCoord.y, tempBg);
				}

				// Find InventoryData.
				TempInventoryData tileData = _temporaryBgInventory.Find(x => x.uId == Convert.ToInt32(bg.id));

				if (tileData.bgType != BgType.NONE)
				{
					if (_temporaryBgInventory.Remove(tileData))
					{
						// End.
						_editHud.DestroyBgListComponent(bg);

						effectList.Add(bg);
					}
				}

				if (bg is BgHeroTemple)
				{
					CreateHeroObjectGo((bg as BgHeroTemple).currentHero);
				}
			}
		}

		if (createUndoData == true)
		{
			UndoCommandData cmd = new UndoCommandData(UndoCommandData.UndoCommandType.ChangeSlot);
			cmd.previosSlot = _currentSelectedSlot;
			// A slot change does not increase the change count, yet undoing it decreases the
			// count.
			PushUndo(cmd, false);
		}

		if (showEffect == true)
		{
			PlayPlaceEffectAndSound(effectList);
		}
	}
	#endregion

	// 뒤로 가기.
	#region Undo
	/// <summary>
	/// Undo.
	/// </summary>
	/// <returns>돌리기 전까지의 위치가 배치 가능한 곳이었는가 여부.</returns>
	public bool Undo(bool showEffect, bool popUntilFirstPlaceable)
	{
		// Pops and reverses the newest entry; with an empty stack it only leaves select mode and
		// returns true. popUntilFirstPlaceable, used by ForceUndo, instead discards entries that
		// are unplaceable or rotations without applying them, stopping at the first other entry,
		// which is kept. Select and deselect undos do not change the change count; every other
		// kind decreases it once per reversed object.
		_isRemoveMode = false;

		if (_undoCommandList.Count == 0)
		{
			QuitSelectMoveMode();
			return true;
		}

		if (popUntilFirstPlaceable == true)
		{
			do
			{
				UndoCommandData peekCmd = _undoCommandList.Peek();

				if (peekCmd.isPlaceablePosition == false ||
					peekCmd.type == UndoCommandData.UndoCommandType.MultiRotate)
				{
					_undoCommandList.Pop();
					DecreaseChangeCount();
				}
				else
				{
					break;
				}
			}
			while (_undoCommandList.Count > 0);

			return true;
		}

		UndoCommandData cmd = _undoCommandList.Pop();

		switch (cmd.type)
		{
			case UndoCommandData.UndoCommandType.NONE:
			break;

			case UndoCommandData.UndoCommandType.SelectObject:
			case UndoCommandData.UndoCommandType.DeselectObject:
			{
				UndoSelectOrDeselectObject(cmd.bgList, cmd.type);
			}
			break;

			case UndoCommandData.UndoCommandType.MoveToInventoryAll:
			{
				UndoMoveToInventoryAll(cmd.bgList, false);
				DecreaseChangeCount();
			}
			break;

			case UndoCommandData.UndoCommandType.MultiMovePosition:
			{
				UndoMultiMoveBgObject(cmd.bgList, showEffect);
				DecreaseChangeCount();
			}
			break;

			case UndoCommandData.UndoCommandType.ChangeSlot:
			{
				// The slot is reloaded without an undo entry, or undoing a slot change would push
				// a new slot change.
				SetBgObjectsWithPresetData(cmd.previosSlot, false, false);
				_currentSelectedSlot = cmd.previosSlot;
				_editHud.ActivateSlot(_currentSelectedSlot);
				DecreaseChangeCount();
			}
			break;

			case UndoCommandData.UndoCommandType.MultiRotate:
			{
				UndoForRotatingMultiBg(cmd.bgList, cmd.isPlaceablePosition, showEffect);
				DecreaseChangeCount();
			}
			break;

			case UndoCommandData.UndoCommandType.MoveToInventory:
			{
				UndoMoveToInventory(cmd.bgList, showEffect, false);
				DecreaseChangeCount();
			}
			break;

			default:
			{
				// MovePosition and MoveFromInventory are undone per object, so an entry naming two
				// objects lowers the change count twice.
				for (int i = 0; i < cmd.bgList.Count; ++i)
				{
					BgObjectTileCoordData bgItem = cmd.bgList[i];

					int uId = bgItem.uid;
					IntVector2 pos = bgItem.tileCoord;

					switch (cmd.type)
					{
						case UndoCommandData.UndoCommandType.MovePosition:
						{
							UndoMoveBgObject(uId, pos, showEffect);
							DecreaseChangeCount();
						}
						break;

						case UndoCommandData.UndoCommandType.MoveFromInventory:
						{
							MoveToInventory(uId, false, showEffect, true);
							DecreaseChangeCount();
						}
						break;

						default:
						{
						}
						break;
					}
				}
			}
			break;
		}

		// 연속 선택 Deselect만 해야할 상황에 Deselect + Select가 될 경우를 막기.
		if (_undoCommandList.Count > 0)
		{
			UndoCommandData lastCmd = _undoCommandList.Peek();

			if (cmd.type != UndoCommandData.UndoCommandType.SelectObject &&
				cmd.type != UndoCommandData.UndoCommandType.DeselectObject &&
				lastCmd.type == UndoCommandData.UndoCommandType.SelectObject)
			{
				_undoCommandList.Pop();
			}
		}

		CheckUndoCount();

		// Tells the caller whether the undone step had left the object on a placeable tile.
		return cmd.isPlaceablePosition;
	}

	/// <summary>
	/// NONE entries are never stored, so every stored entry has a real type.
	/// </summary>
	private void PushUndo(UndoCommandData undoData, bool increaseChangeCount)
	{
		if (undoData.type != UndoCommandData.UndoCommandType.NONE)
		{
			_undoCommandList.Push(undoData);
			CheckUndoCount();

			if (increaseChangeCount == true)
			{
				IncreaseChangeCount();
			}
		}
	}

	private void CheckUndoCount()
	{
		if (_undoCommandList != null)
		{
			if (_undoCommandList.Count == 0)
			{
				_editHud.undoButton.isEnabled = false;
			}
			else
			{
				_editHud.undoButton.isEnabled = true;
			}
		}
	}

	private void ClearUndoList()
	{
		if (_undoCommandList != null)
		{
			_undoCommandList.Clear();
			_editHud.undoButton.isEnabled = false;
		}
	}

	/// <summary>
	/// Called from the shared controller code; it drops unplaceable steps silently, without
	/// effects.
	/// </summary>
	protected override void ForceUndo()
	{
		Undo(false, true);
	}
	#endregion

	/// <summary>
	/// Returns true only when the board was switched. Same slot returns false. With unsaved edits a
	/// popup offers save, discard or cancel, and the switch is left to its handlers. Slots outside
	/// 0 to 2 are rejected after the unsaved check.
	/// </summary>
	public bool ChangeSlot(int slotNum, bool createUndoData)
	{
		QuitSelectMoveMode();

		if (_currentSelectedSlot == slotNum)
		{
			return false;
		}

		// 안 저장되었을 때.
		if (_savedCurrentStatus == false)
		{
			TwoButtonPopup.InitArguments args = new TwoButtonPopup.InitArguments();
			args.titleText = LocalizationTable.instance.GetString(LocalizationType.EditMode_ChangeSlotTitle);
			args.descText = LocalizationTable.instance.GetString(LocalizationType.EditMode_ChangeSlotDesc);
			args.resourceType = BasePopup.ResourceType.NONE;
			args.firstButtonArg = slotNum;
			args.firstButtonClickHandler = ChangeSlotWithSave;
			args.firstButtonText = LocalizationTable.instance.GetString(LocalizationType.EditMode_SaveEdit);
			args.secondButtonArg = slotNum;
			args.secondButtonClickHandler = ChangeSlotWithoutSave;
			args.secondButtonText = LocalizationTable.instance.GetString(LocalizationType.EditMode_NoSaveEdit);
			args.closeButtonArg = _currentSelectedSlot;
			// Cancel gets the current slot, so closing the popup keeps the board as it is.
			args.closeButtonClilckHandler = CancelChangeSlot;

			PopupManager.instance.Enqueue<TwoButtonPopup>(args);

			return false;
		}

		if (slotNum < 0 || slotNum > 2)
			return false;

		SetBgObjectsWithPresetData(slotNum, createUndoData, false);
		_currentSelectedSlot = slotNum;

		return true;
	}

	/// <summary>
	/// Popup handler: stores the current board in its slot first, so ChangeSlot then sees a saved
	/// state and switches without asking again. The switch is undoable.
	/// </summary>
	public void ChangeSlotWithSave(object arg)
	{
		int slotNum = (int)arg;

		if (slotNum < 0 || slotNum > 2)
			return;

		if (_currentSelectedSlot == slotNum)
			return;

		SaveToCurrentSlot();
		ChangeSlot(slotNum, true);
		_editHud.CheckPresetButton(slotNum);
		PopupManager.instance.Dequeue();
	}

	/// <summary>
	/// Popup handler: marks the board saved so ChangeSlot switches without asking; edits not stored
	/// in the old slot are replaced by the new slot's layout.
	/// </summary>
	public void ChangeSlotWithoutSave(object arg)
	{
		int slotNum = (int)arg;

		if (slotNum < 0 || slotNum > 2)
			return;

		if (_currentSelectedSlot == slotNum)
			return;

		_savedCurrentStatus = true;
		ChangeSlot(slotNum, true);
		_editHud.CheckPresetButton(slotNum);
		PopupManager.instance.Dequeue();
	}

	public void CancelChangeSlot(object arg)
	{
		int slotNum = (int)arg;

		if (slotNum < 0 || slotNum > 2)
			return;

		// Do Nothing~
	}

	/// <summary>
	/// Leaving select mode first keeps a selected object from staying selected in remove mode.
	/// </summary>
	public void ChangeRemoveMode(bool isRemoveMode)
	{
		QuitSelectMoveMode();

		_isRemoveMode = isRemoveMode;
	}

	public bool IsInventoryEmpty()
	{
		if (_temporaryBgInventory.Count == 0)
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// Shows the try-edit buttons for the tapped object. CreateTryEditButtons refuses while buttons
	/// are already up, so the product table is replaced only on a fresh open.
	/// </summary>
	public void TryEdit(BgProductTable bgProductTable)
	{
		if (CreateTryEditButtons() == false)
			return;

		_triedBgProductTable = bgProductTable;

		NguiController.instance.DisableTouchActionButton(true, false);
	}

	/// <summary>
	/// Places the try-edit buttons beside the guide tile, or beside the group's first object in
	/// multi states, shifted right by the product's tile size. Scale is half the info UI scale;
	/// with UI scale 1 each button gets scale 0.5, moves up 60 units, and two buttons sit at -30
	/// and +30 units. A single button is not shifted sideways.
	/// </summary>
	public void UpdateEdit()
	{
		if (_triedBgProductTable == null)
			return;

		int x = _bgGuideTileCoord.x;
		int y = _bgGuideTileCoord.y;

		if (state == StateType.SELECT_MULTI_MOVE || 
			state == StateType.SELECT_MULTI_MOVE_DRAG ||
			state == StateType.SELECT_MULTI_ROTATE)
		{
			if (multiSelectableObjectGroup.bgMultiSelectableObjectList.Count > 0)
			{
				BgObject firstBgObject = multiSelectableObjectGroup.bgMultiSelectableObjectList.ElementAt(0).bgObject;
				BgTileObject firstBgTileObject = firstBgObject as BgTileObject;
				x = firstBgTileObject.tileCoord.x;
				y = firstBgTileObject.tileCoord.y;
			}
		}

		int tileSize = _triedBgProductTable.bgResourceTable.tileSize;

		Vector3 pos = Main.instance.quarterMapSubController.GetPositionFromLayer(x, -y, -3.8f);
		Vector3 drawPos = pos + new Vector3(tileSize, 0.0f, 0.0f);
		for (int i = 0; i < _tryEditButtons.Count; ++i)
		{
			// Set Depth.
			NguiController.instance.TransformWorldToNGUI(_tryEditButtons[i], drawPos);

			Vector3 newVec3 = _tryEditButtons[i].localPosition;
			float scale = NguiController.instance.GetInformationUiScale() * 0.5f;

			if (_tryEditButtons.Count > 1)
				newVec3.x += (120.0f * i - 60.0f) * scale;
			newVec3.y += 120.0f * scale;

			_tryEditButtons[i].localScale = new Vector3(scale, scale, 1);
			_tryEditButtons[i].localPosition = newVec3;
		}
	}

	/// <summary>
	/// Builds the button set once until DestroyTryEditButtons resets the flag. Only the
	/// SELECT_MULTI_MOVE state gets remove and rotate; every other state gets remove alone.
	/// </summary>
	private bool CreateTryEditButtons()
	{
		if (_isInitialized == true)
			return false;

		_isInitialized = true;

		if (state == StateType.SELECT_MULTI_MOVE)
		{
			Transform tryRemoveButton = NguiController.instance.tryActionButtons[BaseTryActionOnBgButton.TryActionType.REMOVE];
			_tryEditButtons.Add(tryRemoveButton);
			tryRemoveButton.gameObject.SetActive(true);
			tryRemoveButton.localScale = new Vector3(0.5f, 0.5f, 1f);
			_cachedTryEditButton.Add(tryRemoveButton.GetComponent<TryEditBgButton>());

			Transform tryRotateButton = NguiController.instance.tryActionButtons[BaseTryActionOnBgButton.TryActionType.ROTATE];
			_tryEditButtons.Add(tryRotateButton);
			tryRotateButton.gameObject.SetActive(true);
			tryRotateButton.localScale = new Vector3(0.5f, 0.5f, 1f);
			_cachedTryEditButton.Add(tryRotateButton.GetComponent<TryEditBgButton>());
		}
		else
		{
			Transform tryRemoveButton = NguiController.instance.tryActionButtons[BaseTryActionOnBgButton.TryActionType.REMOVE];
			_tryEditButtons.Add(tryRemoveButton);
			tryRemoveButton.gameObject.SetActive(true);
			tryRemoveButton.localScale = new Vector3(0.5f, 0.5f, 1f);
			_cachedTryEditButton.Add(tryRemoveButton.GetComponent<TryEditBgButton>());
		}

		return true;
	}

	/// <summary>
	/// Hides the buttons, empties the list and reenables touch action buttons; after this
	/// UpdateEdit stops and TryEdit can create the buttons again.
	/// </summary>
	private void DestroyTryEditButtons()
	{
		if (_isInitialized == true)
			_isInitialized = false;

		if (_tryEditButtons.Count > 0)
		{
			for (int i = 0; i < _tryEditButtons.Count; ++i)
			{
				Transform tryButton = _tryEditButtons[i];
				if (tryButton.gameObject != null)
					tryButton.gameObject.SetActive(false);
			}
			_tryEditButtons.Clear();
		}

		_triedBgProductTable = null;

		NguiController.instance.DisableTouchActionButton(false, false);
	}
	#endregion

	/// <summary>
	/// Compresses UTF-8 text with SharpZipLib's deflater. The nested usings dispose the writer and
	/// then the deflater stream, which flushes the final compressed block before memory.ToArray
	/// reads the bytes.
	/// </summary>
	private byte[] Encode(string input)
	{
		using (System.IO.MemoryStream memory = new System.IO.MemoryStream())
		{
			using (DeflaterOutputStream outStream = new DeflaterOutputStream(memory))
			{
				using (System.IO.StreamWriter writer = new System.IO.StreamWriter(outStream, System.Text.Encoding.UTF8))
				{
					writer.Write(input);
				}
			}

			return memory.ToArray();
		}
	}

	/// <summary>
	/// Inverse of Encode. Null or empty input gives an empty string, which callers check before
	/// parsing JSON.
	/// </summary>
	private string Decode(byte[] input)
	{
		if (input == null || input.Length == 0)
		{
			return string.Empty;
		}

		using (System.IO.MemoryStream memory = new System.IO.MemoryStream(input))
		{
			using (InflaterInputStream outStream = new InflaterInputStream(memory))
			{
				using (System.IO.StreamReader writer = new System.IO.StreamReader(outStream, System.Text.Encoding.UTF8))
				{
					return writer.ReadToEnd();
				}
			}
		}
	}

	#region Etc.
	/// <summary>
	/// One undoable step. Being a struct it is copied by value, but the two lists are shared
	/// references between copies. Only the constructor allocates them, so every entry should be
	/// made through it.
	/// </summary>
	public struct UndoCommandData
	{
		public enum UndoCommandType
		{
			NONE,						// 뒤집을 command가 없음
			SelectObject,				// 선택
			DeselectObject,				// 선택 해제
			MovePosition,				// 위치 조정
			MultiMovePosition,			// 위치 조정 (그룹)
			MultiRotate,				// 회전 (그룹)
			MoveToInventory,			// 인벤토리로 보내기
			MoveToInventoryAll,			// 인벤토리로 모두 보내기
			MoveFromInventory,			// 인벤토리에서 꺼내기
			ChangeSlot,					// 슬롯 바꿈
		};
		public UndoCommandType type;
		public int previosSlot;			// 슬롯 다시 돌려야 하는 경우
		/// <summary>
		/// Defaults to true; only the move and rotate records set it from the actual placement.
		/// </summary>
		public bool isPlaceablePosition;

		public List<IntVector2> lastPlaceablePosList;		// 그룹의 마지막 배치 가능 위치
		public List<BgObjectTileCoordData> bgList;			// 대상 객체와 위치

		public UndoCommandData(UndoCommandType type_)
		{
			type = type_;

			previosSlot = -1;
			bgList = new List<BgObjectTileCoordData>();
			lastPlaceablePosList = new List<IntVector2>();
			isPlaceablePosition = true;
		}

		public override string ToString()
		{
			string r = string.Empty;
			r += type.ToString() + " : ";
			for (int i = 0; i < bgList.Count; ++i)
			{
				BgObjectTileCoordData itemData = bgList[i];
				r += itemData.uid.ToString();
				r += itemData.tileCoord + ", ";
			}

			r += isPlaceablePosition.ToString();

			return r;
		}
	};

	/// <summary>
	/// Three fixed layout slots, each mapping an object id string to its tile data, plus the data
	/// version. Serialize writes one entry per slot under "0", "1" and "2" and "SLOTCOUNT" for the
	/// count; Deserialize reads that shape back by index.
	/// </summary>
	public class PresetData
	{
		private int _presetDataVer;
		private List<Dictionary<string, BgObjectTileCoordData>> _bgPresetList;

		public PresetData(int presetDataVer)
		{
			_presetDataVer = presetDataVer;
			_bgPresetList = new List<Dictionary<string, BgObjectTileCoordData>>(3);
			_bgPresetList.Add(new Dictionary<string, BgObjectTileCoordData>());
			_bgPresetList.Add(new Dictionary<string, BgObjectTileCoordData>());
			_bgPresetList.Add(new Dictionary<string, BgObjectTileCoordData>());
		}

		public int presetDataVersion
		{
			get { return _presetDataVer; }
			set { _presetDataVer = value; }
		}

		public int presetTotalCount
		{
			get { return _bgPresetList.Count; }
		}

		public Dictionary<string, BgObjectTileCoordData> GetPresetSlotData(int slotNum)
		{
			if (slotNum < 0 || slotNum > _bgPresetList.Count)
				return null;

			return _bgPresetList[slotNum];
		}

		public Dictionary<string, object> Serialize()
		{
			Dictionary<string, object> r = new Dictionary<string, object>();

			for (int i = 0; i < presetTotalCount; ++i)
			{
				Dictionary<string, object> presetData = SerializeOnlyOneSlot(i);
				r.Add(i.ToString(), presetData);
			}

			r.Add("SLOTCOUNT", presetTotalCount);

			return r;
		}

		public Dictionary<string, object> SerializeOnlyOneSlot(int slotNum)
		{
			if (slotNum < 0 || slotNum > _bgPresetList.Count)
				return null;

			Dictionary<string, object> r = new Dictionary<string, object>();

			Dictionary<string, object> bgPresetListDic = new Dictionary<string, object>();
			for (int i = 0; i < _bgPresetList[slotNum].Count; ++i)
			{
				KeyValuePair<string, BgObjectTileCoordData> item = _bgPresetList[slotNum].ElementAt(i);
				Dictionary<string, object> serializedTileCoordData = item.Value.Serialize();
				bgPresetListDic.Add(item.Key, serializedTileCoordData);
			}

			r.Add("BGOBJECTS", bgPresetListDic);
			r.Add("BGCOUNT", bgPresetListDic.Count);
			r.Add("SLOTNUM", slotNum);

			return r;
		}

		public void Deserialize(Dictionary<string, object> presetInfo)
		{
			int totalCount = DictionaryExtension.GetInt(presetInfo, "SLOTCOUNT");
			// Slots are filled by their position; the SLOTNUM and BGCOUNT values read here are not
			// used for placement.
			for (int i = 0; i < totalCount; ++i)
			{
				Dictionary<string, object> presetResult = new Dictionary<string, object>();
				Dictionary<string, object> bgPresetListDic = new Dictionary<string, object>();
				presetResult = DictionaryExtension.GetObject(presetInfo, i.ToString()) as Dictionary<string, object>;

				int slotNum = DictionaryExtension.GetInt(presetResult, "SLOTNUM");
				int bgCount = DictionaryExtension.GetInt(presetResult, "BGCOUNT");

				bgPresetListDic = DictionaryExtension.GetObject(presetResult, "BGOBJECTS") as Dictionary<string, object>;

				_bgPresetList[i].Clear();

				for (int n = 0; n < bgPresetListDic.Count; n++)
				{
					KeyValuePair<string, object> item = bgPresetListDic.ElementAt(n);
					Dictionary<string, object> desData = item.Value as Dictionary<string, object>;

					BgObjectTileCoordData data = new BgObjectTileCoordData();

					data.Deserialize(desData);

					_bgPresetList[i].Add(item.Key, data);
				}
			}
		}

		/// <summary>
		/// Replaces one slot with the objects under "BGOBJECTS", adding them in numeric id order.
		/// </summary>
		public void DeserializeFromMyBgData(Dictionary<string, object> info, int slotNum)
		{
			Dictionary<string, object> bgPresetListDic = DictionaryExtension.GetObject(info, "BGOBJECTS") as Dictionary<string, object>;

			List<string> bgKeys = new List<string>(bgPresetListDic.Keys);
			bgKeys.Sort((string cmp1, string cmp2) =>
			{
				return Convert.ToInt32(cmp1).CompareTo(Convert.ToInt32(cmp2));
			});

			_bgPresetList[slotNum].Clear();

			for (int j = 0; j < bgKeys.Count; ++j)
			{
				string id = bgKeys[j];

				BgObjectTileCoordData data = new BgObjectTileCoordData();
				data.Deserialize(bgPresetListDic[id] as Dictionary<string, object>);

				_bgPresetList[slotNum].Add(id, data);
			}
		}
	}

	/// <summary>
	/// Inventory record kept per hidden object; MoveFromInventory matches on type and level, the
	/// other paths match on uId.
	/// </summary>
	public struct TempInventoryData
	{
		public BgType bgType;
		public int uId;
		public int level;
		public int tileSize;

		public TempInventoryData(BgType bgType_, int uId_, int level_, int tileSize_)
		{
			bgType = bgType_;
			uId = uId_;
			level = level_;
			tileSize = tileSize_;
		}

		public Dictionary<string, object> Serialize()
		{
			return new Dictionary<string, object>
			{
				{ "UID", uId },
				{ "LEVEL", level },
				{ "TILESIZE", tileSize },
				{ "BGTYPE", (int)bgType }
			};
		}

		/// <summary>
		/// Keys that are missing leave their fields unchanged, and a null dictionary changes
		/// nothing.
		/// </summary>
		public void Deserialize(Dictionary<string, object> dic)
		{
			if (dic == null)
				return;

			object uidObj;
			if (dic.TryGetValue("UID", out uidObj))
			{
				uId = Convert.ToInt32(uidObj);
			}

			object levelObj;
			if (dic.TryGetValue("LEVEL", out levelObj))
			{
				level = Convert.ToInt32(levelObj);
			}

			object tileSizeObj;
			if (dic.TryGetValue("TILESIZE", out tileSizeObj))
			{
				tileSize = Convert.ToInt32(tileSizeObj);
			}

			object bgTypeObj;
			if (dic.TryGetValue ("BGTYPE", out bgTypeObj))
			{
				bgType = (BgType)Convert.ToInt32 (bgTypeObj);
			}
		}
	};
	#endregion
}
