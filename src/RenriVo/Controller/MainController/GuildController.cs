/*
 * Loads and runs the guild town and guild fort scenes. Activate rebuilds the player's PlayerData
 * from a guild dictionary, merging in the player's own hero and guild data, and then starts
 * ActivateInterval, which builds the map, buildings and heroes in staged loading steps. It ends
 * with a zoom whose completion calls OnTweenZoomComplete. While the scene is running, Update
 * drives the camera, touch handling and the placement guide used in try-product mode. Exit asks
 * the server for fresh basic, bg and hero data and patches _myPlayerDataDicBackup with it;
 * ExitInterval then tears this scene down and activates the controller for the target mode with
 * that backup. _isExitAllowed lets only one exit run at a time, and none before the entry zoom has
 * finished.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using RenriVo.AssistantSystem.J;
using RenriVo.Base;
using RenriVo.Controller.SubController;
using RenriVo.GUI;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Hud;
using RenriVo.GUI.Popup;
using RenriVo.GUI.WhiteInOut;
using RenriVo.Manager;
using LocalizationSystem;
using Player;
using Player.Bg;
using Player.BattleLog;
using Player.Guild;
using Player.Hero;
using MiniJSON;


namespace RenriVo.Controller.MainController
{
	
	public class GuildController : BaseController
	{
		/// <summary>
		/// Set from isMyGuildHallRepaired in Activate. ExitInterval passes it back into Activate
		/// when moving to another guild mode, so the value carries over between guild town and
		/// fort.
		/// </summary>
		private bool				_isRepairedGuildHall = false;
		
		/// <summary>
		/// False from Init until OnTweenZoomComplete. Exit clears it so a second request is
		/// ignored, and a failed partial read sets it back to true.
		/// </summary>
		private bool				_isExitAllowed				= false;
		/// <summary>
		/// Exit stores the target mode and argument here because they are only needed after the
		/// asynchronous partial-read reply, which forwards them to ExitInterval.
		/// </summary>
		private Main.GameModeType	_targetExitGameModeType		= Main.GameModeType.BUILD;
		private System.Object		_exitArgument;
		
		/// <summary>
		/// Points at the PlayerData built in Activate. The loading, bg-object and troop methods
		/// read the town through this field.
		/// </summary>
		private PlayerData							_guildTownData				= null;
		/// <summary>
		/// Serialized copy of the player's own data: either the dictionary passed to Activate or a
		/// fresh Serialize of the current player data. Activate takes hero and guild data from it,
		/// Exit patches it with server data, and ExitInterval hands it to the next controller.
		/// </summary>
		private Dictionary<string, System.Object>	_myPlayerDataDicBackup		= null;
		
		/// <summary>
		/// Resource path for the attack-range marker. EnterTryProductMode loads it through
		/// ResourceManager and scales it by the product's attackRange.
		/// </summary>
		[GameObjectWeakRef]
		public string					guiTileRangeObjectPrefab;
		
		[GameObjectWeakRef]
		public string					guiTileNearRangeObjectPrefab;
		
		/// <summary>
		/// Tile guide prefabs for footprints of 1 to 6 tiles. EnterTryProductMode picks one from
		/// the product's tileSize.
		/// </summary>
		[GameObjectWeakRef]
		public string					guiTileGuide1x1Prefab;
		[GameObjectWeakRef]
		public string					guiTileGuide2x2Prefab;
		[GameObjectWeakRef]
		public string					guiTileGuide3x3Prefab;
		[GameObjectWeakRef]
		public string					guiTileGuide4x4Prefab;
		[GameObjectWeakRef]
		public string					guiTileGuide5x5Prefab;
		[GameObjectWeakRef]
		public string					guiTileGuide6x6Prefab;
		
		public bool					isRepairedGuildHall						{ get{ return _isRepairedGuildHall; } }
		public GuildTownType		townType								{ get; private set; }
		/// <summary>
		/// Guild gem and nectar totals. Activate fills them from the "GEM" and "NECTAR" entries of
		/// resourceDicBackup, and ExitInterval puts them back into such a dictionary when switching
		/// to another guild mode.
		/// </summary>
		public int					totalNectarBackup						{ get; set; }
		public int					totalGemBackup							{ get; set; }
		
		/// <summary>
		/// When true, ActivateInterval fades the screen to white before hiding the loading HUD and
		/// fades back in after the HUD is switched.
		/// </summary>
		public bool					useWhiteInOutEffect						= true;
		
		
		/// <summary>
		/// Root of the placement guide. The building model, foundation, tile guide and range
		/// markers are all parented to it, so destroying it removes the whole guide.
		/// </summary>
		private GameObject			_guiBgGuideGo						= null;
		private GameObject			_guiBgGuideResGo					= null;
		private GameObject			_guiBgGuideFloorGo					= null;
		
		private GameObject			_guiTileRangeObjectGo				= null;
		private GameObject			_guiTileNearRangeObjectGo			= null;
		private GameObject			_guiTileGuideGo						= null;
		
		/// <summary>
		/// _offsetTriedProduct is the distance from the touch hit to the centre of the guide's
		/// first tile. Subtracting it while dragging keeps the guide at the same spot under the
		/// finger.
		/// </summary>
		private Vector3				_oldTriedProductHitPos				= Vector3.zero;
		private Vector3				_offsetTriedProduct					= Vector3.zero;
		
		/// <summary>
		/// Chooses between the entry zoom tween and calling OnTweenZoomComplete straight away.
		/// </summary>
		private bool				_isEnterByZoomingIn					= true;
		
		
		/// <summary>
		/// When non-null, QuitTryProductMode may keep placing further walls, water or traps instead
		/// of ending try-product mode.
		/// </summary>
		private BgTileObject		_newlyCreatedBgObject				= null;
		
		
		
		#region Init
		
		/// <summary>
		/// Resets exit state, town type and resource totals. Activate does not touch
		/// _isExitAllowed, so it stays false until the entry zoom completes.
		/// </summary>
		public override void Init ()
		{
			base.Init();

			_isExitAllowed		= false;
			_targetExitGameModeType	= Main.GameModeType.BUILD;
			_exitArgument		= null;
			townType			= GuildTownType.NONE;
			totalGemBackup		= 0;
			totalNectarBackup	= 0;
		}
		
		
		/// <summary>
		/// Makes this the current controller in LOADING state, then rebuilds the player data. It
		/// returns early, without starting ActivateInterval, if guild_info or guildtown is missing
		/// or reading town_type throws. The optional resourceDicBackup carries guild resource
		/// totals over from a previous guild scene.
		/// </summary>
		public void Activate(Dictionary<string, System.Object> myPlayerDataDic, Dictionary<string, System.Object> guildDic, long myGuildUid, bool isMyGuildHallRepaired, Main.GameModeType gameModeType, Dictionary<string, int> resourceDicBackup = null, bool isZoomIn = true)
		{
			// Counts entering the scene as input, so Update's idle-reload timer starts from now.
			JGUI.instance.lastInputedTime = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();

			currentControllerType						= ControllerType.GUILD;
			Main.instance.currentController				= this;
			Main.instance.backButtonAction				= null;
			TimerManager.instance.speed				= 1f;
			Main.instance.gameMode						= gameModeType;
			Main.instance.gameModeLoadingState			= Main.GameModeLoadingState.LOADING;
			
			
			long playerId								= 0;
			_isRepairedGuildHall = isMyGuildHallRepaired;

			// These four values are read from the current managers before the player data is
			// replaced, and are written back after the rebuild below so they carry over. The gem
			// count is added to the new data with AddGems.
			int gemBackup = Main.instance.myPlayerDataManager.playerData.basicData.gem;
			string notifyMessageBackup	= Main.instance.guildDataManager.notifyMessage;
			long pushNotifyCoolTimeBackup = Main.instance.guildDataManager.pushNotifyCoolTime;
			string notifyOidBackup = Main.instance.guildDataManager.notifyOid;


			// With a dictionary, the id comes from the current myPlayerData and the dictionary
			// itself becomes the backup. Without one, the backup is serialized from the current
			// player data.
			if( myPlayerDataDic != null )
			{
				playerId						= myPlayerData.userId;
				_myPlayerDataDicBackup		= myPlayerDataDic;
			}
			else
			{
				playerId						= Main.instance.myPlayerDataManager.userId;
				_myPlayerDataDicBackup		= Main.instance.myPlayerDataManager.playerData.Serialize();
			}

			if (resourceDicBackup != null)
			{
				totalGemBackup = resourceDicBackup.GetInt("GEM");
				totalNectarBackup = resourceDicBackup.GetInt("NECTAR");
			}
			
			
			// parse dictionary
			if( guildDic != null )
			{
				Dictionary<string, System.Object> guildInfoDic		= null;
				Dictionary<string, System.Object> guildTownDic		= null;
				
				if( guildDic.ContainsKey("guild_info") == true )
				{
					guildInfoDic	= guildDic.GetObject("guild_info") as Dictionary<string, System.Object>;
				}
				else
				{
					return;
				}
				
				if( guildInfoDic.ContainsKey("guildtown") == true )
					guildTownDic = guildInfoDic["guildtown"] as Dictionary<string, System.Object>;
				else
					return;
				
				// town_type is optional. If the key is absent, townType keeps its previous value;
				// if reading it throws, it becomes NONE and activation stops.
				if( guildDic.ContainsKey("town_type") == true )
				{
					try
					{
						townType = (GuildTownType)guildDic.GetInt("town_type");
					}
					catch (System.Exception)
					{
						townType = GuildTownType.NONE;
						return;
					}
				}
				
				
				// MyPlayer의 Basic/Hero data를 New PlayerData에 set 하기 위함
				myPlayerData = new PlayerData(playerId, true);
				// The new PlayerData is installed in the manager before anything is deserialized
				// into it.
				Main.instance.myPlayerDataManager.playerData	= myPlayerData;
				
				// The hero data comes from the player's own backup, not from the guild dictionary,
				// so after the swap below the town holds the player's heroes.
				HeroData myHeroData = new HeroData(myPlayerData);
				myHeroData.Deserialize( _myPlayerDataDicBackup.GetObject("heroData") as Dictionary<string, System.Object> );
				
				// 해당 Json에는 동일한 Key값이 들어있지 않기 떄문에 Guild 것으로 덮어씌워짐
				guildTownDic.Remove( "heroData" );
				// The key is removed first because Dictionary.Add throws when the key already
				// exists.
				guildTownDic.Add( "heroData", myHeroData.Serialize() );
				myPlayerData.Deserialize( guildTownDic );
				
				if (guildDic.ContainsKey("is_master") == true)
				{
					// Activate 해주는 시점에서 마스터 길드원 여부 바꿔주기.
					myPlayerData.basicData.isMaster = guildDic.GetBool("is_master");
				}
				
				// The guild uid always comes from the argument, overriding whatever the town data
				// held, and ArrangeData runs only after every field is set.
				myPlayerData.basicData.guildUid = myGuildUid;
				myPlayerData.ArrangeData();
				
				
				// PlayerData.GuildData을 New data에 set 하기 위함
				GuildData guildData = myPlayerData.guildData;
				// A GuildData object is only built here when the new PlayerData does not have one
				// yet. In that case it is deserialized from _myPlayerDataDicBackup, which is
				// always set above, even when the caller passed no dictionary.
				if (guildData == null)
				{
					guildData = new GuildData(myPlayerData);
					Main.instance.guildDataManager.myGuildData		= guildData;
					guildData.Deserialize(_myPlayerDataDicBackup);
					guildData.ArrangeData();
				}
				
				// Guild info from the dictionary is applied whether the GuildData was just built
				// or already existed.
				guildData.DeserializeGuildInfo(guildInfoDic);
				
				myPlayerData.SetGuildData(guildData);
				
				HeroData guardianHeroData = myPlayerData.heroData;
				
				// init heroUid
				foreach (KeyValuePair<string, GuildData.GuardianInfo> pair in guildData.guardianList)
				{
					guardianHeroData.AddGuardianHeroById(pair.Value.uid, pair.Value.pid, pair.Value.exp, pair.Value.hp);
				}
				
				// Walks the temple town types from FORT_A to SANC by their underlying int; each
				// queue is looked up by that int as a string. Each queued hero records its temple
				// index and queue slot. Only heroes in the temple matching townType get the cached
				// temple object and its id.
				for (GuildTownType templeIndex = GuildTownType.FORT_A; templeIndex <= GuildTownType.SANC; templeIndex++)
				{
					Dictionary<string, string> queueList = guildData.GetQueueInfo( ((int)templeIndex).ToString() );
					
					if( queueList != null )
					{
						for (int i = 0; i < queueList.Count; i++)
						{
							KeyValuePair<string, string> pair = queueList.ElementAt(i);
							GuardianHeroObject guardianHeroObject = guardianHeroData.GetGuardianHeroObjectByHeroID(pair.Value);
						
							guardianHeroObject.currentBgGuardinHeroTempleIndex = ((int)templeIndex).ToString();
							guardianHeroObject.currentGuardianHeroQueueIndex = pair.Key;

							if(guardianHeroObject.currentBgGuardinHeroTempleIndex == ((int)townType).ToString())
							{
								guardianHeroObject.currentBgGuardianHeroTemple = myPlayerData.bgData.cachedBgGuildHeroTemple;
								guardianHeroObject.currentBgGuardianHeroTempleId = myPlayerData.bgData.cachedBgGuildHeroTemple.id;
							}
						}
					}
				}
			}
			
			// Runs whether or not guildDic was given, and writes the values saved at the start
			// onto the current player data.
			myPlayerData.basicData.AddGems(gemBackup);
			Main.instance.guildDataManager.SetNotifyMessage(notifyMessageBackup);
			Main.instance.guildDataManager.SetPushNotifyCoolTime(pushNotifyCoolTimeBackup);
			Main.instance.guildDataManager.SetNotifyOid(notifyOidBackup, true);
			_guildTownData							= myPlayerData;
			
			
			_isEnterByZoomingIn						= isZoomIn;
			
			
			// The rest of loading runs as a coroutine so the loading bar can update between steps.
			StartCoroutine( ActivateInterval() );
		}
		
		
		/// <summary>
		/// Staged loading that reports 20, 40, 60, 80 and 100 percent. On low-spec devices, or when
		/// the quality setting or Main asks for it, hidden popups and windows are destroyed before
		/// unused assets are unloaded.
		/// </summary>
		private IEnumerator ActivateInterval()
		{
			GameQualityTable.GameQuailityRecord gameQuality = GameQualityTable.instance.GetGameQualityRecordByType(Settings.instance.gameQualityType);
			if (JWWW.instance.myIni.lowSpec == true || gameQuality.clearWindowPopup == true || Main.instance.clearWindowPopup)
			{
				PopupManager.instance.DestroyInvisibleWindows();
				WindowManager.instance.DestroyInvisibleWindows();
			}

			yield return null;
			yield return StartCoroutine( ResourceManager.instance.UnloadUnusedAssets() );
			
			// create audio
			CreateAudioController();
			
			yield return StartCoroutine( NguiController.instance.SetLoadingProgress(20f, string.Empty) );
			
			
			state = StateType.NORMAL;
			
			// GUILD mode uses the normal scroll bounds, scenery and normal cover cloud. Every
			// other mode uses the guild fort bounds and guild cloud, with no scenery.
			if (Main.instance.gameMode == Main.GameModeType.GUILD)
			{
				Main.instance.quarterMapSubController.Activate(null, ConfigDataTable.instance.scrollMinX,
					ConfigDataTable.instance.scrollMaxX, ConfigDataTable.instance.scrollMinZ, ConfigDataTable.instance.scrollMaxZ);
				
				CreateScenery();
				
				CreateBgIslandCoverCloud(bgIslandCoverCloudNormalResourcePath);
			}
			else
			{
				Main.instance.quarterMapSubController.Activate(null, ConfigDataTable.instance.guildFortScrollMinX,
					ConfigDataTable.instance.guildFortScrollMaxX, ConfigDataTable.instance.guildFortScrollMinZ, ConfigDataTable.instance.guildFortScrollMaxZ);
				
				CreateBgIslandCoverCloud(BgIslandCoverCloudGuildResourcePath);
			}

			//hide ground cloud after loading
            Main.instance.quarterMapSubController.activeCloudGo = false;
			
			yield return StartCoroutine( NguiController.instance.SetLoadingProgress(40f, string.Empty) );
			
			
			CreateJEffect();
			CreateAllBgObjectGo();
			
			yield return StartCoroutine( NguiController.instance.SetLoadingProgress(60f, string.Empty) );
			
			// Deploy tiles are set up only after the bg objects exist, and heroes are created
			// after that, at their temple positions.
			Main.instance.quarterMapSubController.InitTileCanDeploy(Color.white);
			
			CreateHeroObjectGo();

			yield return StartCoroutine( NguiController.instance.SetLoadingProgress(80f, string.Empty) );
			
			
			// Enabling the component lets Unity call Update; Deactivate disables it again.
			enabled = true;
			
			yield return StartCoroutine( NguiController.instance.SetLoadingProgress(100f, string.Empty) );
			
			if (_guildTownData.bgData != null)
			{
				_guildTownData.bgData.RefreshBuilders(true);
			}
			
			_guildTownData.bgData.UpdateCanDeployArea(true);
			
			Main.instance.gameModeLoadingState		= Main.GameModeLoadingState.LOAD_COMPLETE;

			// Fades to white only if the overlay is not already showing. The 0.51 s wait is
			// slightly longer than the 0.5 s fade, so the loading HUD is removed behind a fully
			// white screen.
			if (useWhiteInOutEffect)
			{
				if (WhiteInOut.instance.gameObject.activeSelf == false)
				{
					WhiteInOut.instance.WhiteOut(0.5f);
					yield return new WaitForSeconds(0.51f);
				}
			}

			yield return null;

			yield return StartCoroutine( NguiController.instance.DeactivateLoadingHud() );
			yield return StartCoroutine( ResourceManager.instance.UnloadUnusedAssets() );
			
			NguiController.instance.ActivateHud(NguiController.HudType.GuildTown);

			yield return null;

			// not block
			PlayBackgroundMusic();
			
			if (useWhiteInOutEffect)
			{
				WhiteInOut.instance.WhiteIn(2.0f);
			}
			
			// Zooms from the guild map size to the default size over 1.3 s, then calls
			// OnTweenZoomComplete. Without the zoom it is called at once. Either way, Exit is
			// allowed only after that call.
			if (_isEnterByZoomingIn == true)
			{
				float orthographicSize = QuarterMapSubController.ORTHOGRAPHIC_GUILDMAP_SIZE;
				Main.instance.quarterMapSubController.TweenZoom(Main.instance.quarterMapSubController.quarterMapCameraParentGo.transform.position, orthographicSize, Main.instance.quarterMapSubController.quarterMapCameraParentGo.transform.position, QuarterMapSubController.ORTHOGRAPHIC_DEFAULT_SIZE, 1.3f, OnTweenZoomComplete);
			}
			else
			{
				OnTweenZoomComplete();
			}
			
			
			// Each activation builds a new touch controller and subscribes its handlers. Update
			// forwards input only once _touchController exists.
			multiSelectableObjectGroup		= new Player.Bg.BgMultiSelectableObject(null);
			selectArrowController	= new Player.Bg.SelectArrowController();
			_touchController		= new TouchController();
			_touchController.OnTouchBeganHandler	+= OnTouchBegan;
			_touchController.OnTouchMovedHandler	+= OnTouchMovedGuild;
			_touchController.OnTouchEndedHandler	+= OnTouchEnded;


			JGUI.instance.lastInputedTime = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();

			Main.instance.isFirstLoading = false;

			Main.instance.myPlayerDataManager.playerData.basicData.ResetGuildTownDonationRankingListConnectedTime();
		}
		#endregion
		
		
		
		#region Touch
		/// <summary>
		/// Long press to move a building. This works only after the tutorial and in NORMAL state.
		/// While a ray hit stays still on a selected object, the frame time adds up; once it passes
		/// 0.5 s (31 frames at 60 fps) the object enters SELECT_MOVE_DRAG. Any drag, miss or
		/// missing selection resets the timer.
		/// </summary>
		public void OnTouchMovedGuild(BgObject selectedBgObject, JGUI.FingerInput fingerInput)
		{
			if (Main.instance.myPlayerDataManager.isTutorialComplete == false)
				return;
			
			if (state == StateType.NORMAL)
			{
				if (fingerInput.isRayhit == true && fingerInput.isDragging == false && _selectedBgObject != null)
				{
					_buttonHoldingTime	+= Time.deltaTime;
					if (_buttonHoldingTime > 0.5f)
					{
						_buttonHoldingTime	= 0;
						
						if (_selectedBgObject is Player.Bg.BgTileObject && selectedBgObject != null)
						{
							BgTileObject selectedBgTileObject = _selectedBgObject as BgTileObject;
							
							Vector3 startPosition = _selectedBgObject.compBgObject.transform.position;
							_bgGuideTileCoord = Main.instance.quarterMapSubController.ConvertToTileCoord(startPosition);
							
							// Offset from the hit point to the centre of the object's first tile;
							// tile y maps to negative z. For example, tile (3,4) has its centre at
							// (3.5,0,-4.5), so a hit at (4.2,0,-5) gives an offset of
							// (0.7,0,-0.5).
							_offsetSelectedMoveBgObject = fingerInput.currentRayhitPosition - new Vector3(_bgGuideTileCoord.x + 0.5f, 0f, -_bgGuideTileCoord.y - 0.5f);
								
							EnterSelectMoveMode(selectedBgTileObject);
							
							// Undo data is recorded for every selected tile object except
							// obstacles.
							if (!(selectedBgObject is BgObstacle))
							{
								CreateUndoDataForSelectOrDeselectObject(selectedBgObject as BgTileObject, null, true, true);
							}
							
							state = StateType.SELECT_MOVE_DRAG;
						}
					}
				}
				else
				{
					_buttonHoldingTime	= 0;
				}
			}
		}

		/// <summary>
		/// Returns true and switches to SELECT_MULTI_MOVE only when both objects have the same
		/// bgType, both have active multi-select, and the group finds them connected and holds a
		/// multi-selection. In every other case it returns false before changing the controller's
		/// state.
		/// </summary>
		protected override bool CheckMultiSelectionMode(BgTileObject oldTileObject, BgTileObject newTileObject)
		{
			if (newTileObject.bgType != oldTileObject.bgType)
				return false;
			
			if (!newTileObject.bgMultiSelectableObject.isActiveMultiSelect || !oldTileObject.bgMultiSelectableObject.isActiveMultiSelect)
				return false;
			
			bool isPullMirror = multiSelectableObjectGroup.FindConnectedSelectableObjects(oldTileObject.bgMultiSelectableObject, newTileObject.bgMultiSelectableObject);
			
			if (multiSelectableObjectGroup.hasMultiSelectedObject == false || isPullMirror == false)
				return false;

			QuitSelectMoveMode();
			state = StateType.SELECT_MULTI_MOVE;
			OpenBgMenu(newTileObject);
			multiSelectableObjectGroup.SelectMultiMoveMode();
			multiSelectableObjectGroup.SetLastPlaceableCoord();
			// set selected arrow
			Rect multiSelectRect = new Rect(0, 0, multiSelectableObjectGroup.GetMultiSelectRect().width, multiSelectableObjectGroup.GetMultiSelectRect().height);
			
			Vector3 guidePosition = new Vector3(multiSelectableObjectGroup.GetMultiSelectRect().x, 0, -multiSelectableObjectGroup.GetMultiSelectRect().y);
			
			_selectArrowController.ShowGuideTile(guidePosition + QuarterMapSubController.QUATER_CAMERA_POS * 1, multiSelectRect);
			
			return true;
		}
		#endregion
		
		

		
		#region Activation
		/// <summary>
		/// Marks the zoom as complete, allows Exit, and turns on HUD interaction and mouse input on
		/// the UI camera.
		/// </summary>
		private void OnTweenZoomComplete()
		{
			Main.instance.gameModeLoadingState	= Main.GameModeLoadingState.ZOOM_COMPLETE;
			
			if (_guildTownData != null)
			{
				_guildTownData.bgData.UpdateCanDeployArea(false);
			}
			
			_isExitAllowed	= true;
			
			if (NguiController.instance.guildTownHud.GetComponent<GuildTownHud>() != null)
				NguiController.instance.guildTownHud.GetComponent<GuildTownHud>().interactionEnabled = true;
			NguiController.instance.uiCamera.useMouse = true;
		}
		
		
		/// <summary>
		/// Tears the scene down: menu and HUD, then map, heroes, buildings, troops, effects, audio
		/// and timers. Disabling the component stops Update. The guild HUD object is destroyed only
		/// when the quality record or Main asks for it.
		/// </summary>
		public override void Deactivate()
		{
			CloseBgMenu();
			
			NguiController.instance.RemoveProgressBarAll();
			NguiController.instance.ActivateHud(NguiController.HudType.None);
			
			Main.instance.gameModeLoadingState	= Main.GameModeLoadingState.NONE;
			enabled				= false;
			
			DestroyBgIslandCoverCloud();
			DestroyScenery();
			Main.instance.quarterMapSubController.Deactivate();
			
			DestroyHeroObjectGo();
			DestroyAllBgObjectGo();
			DestroyAllTroopGo();
			DestroyJEffect();
			
			multiSelectableObjectGroup			= null;
			
			selectArrowController.Destroy();
			
			DestroyAudioController();
			
			TimerManager.instance.Clear();
			
			Main.instance.currentController		= null;
			
			GameQualityTable.GameQuailityRecord gameQuality = GameQualityTable.instance.GetGameQualityRecordByType(Settings.instance.gameQualityType);
			if (gameQuality.clearHud || Main.instance.clearHud)
			{
				Destroy(NguiController.instance.guildTownHud.gameObject);
			}
		}
		
		
		protected override void DestroyHeroObjectGo()
		{
			// Removes the game objects of every guardian hero in myPlayerData.
			foreach (GuardianHeroObject guardianHeroObject in myPlayerData.heroData.guardianHeroObjects)
			{
				guardianHeroObject.DestroyHeroGo();
			}
		}
		
		/// <summary>
		/// Marks every bg object as alive and creates game objects for all of them except army
		/// ships, trojan horses and the two altar types, which are not shown in the guild scene.
		/// </summary>
		protected override void CreateAllBgObjectGo()
		{
			_guildTownData.bgData.SetAllBgAlive();
			
			List<BgType> excludedBgTypeList = new List<BgType>();
			excludedBgTypeList.Add(BgType.ARMYSHIP);
			excludedBgTypeList.Add(BgType.TROJANHORSE);
			excludedBgTypeList.Add(BgType.HEROHIGHALTAR);
			excludedBgTypeList.Add(BgType.HEROALTAR);
			
			_guildTownData.bgData.CreateAllBgObjectGoExceptBgType(excludedBgTypeList, null, true);
		}
		
		
		protected override void DestroyAllBgObjectGo()
		{
			_guildTownData.bgData.DestroyAllBgObjectGo();
			
			// Also clears the path finder's current path.
			Main.instance.quarterMapSubController.pathFinder.ClearPath();
		}
		
		
		private void DestroyAllTroopGo()
		{
			_guildTownData.troopData.DestroyAllTroopGo();
		}
		
		#endregion
		
		
		
		#region Update
		/// <summary>
		/// While the reload popup is open, nothing else runs. The idle check triggers when a
		/// last-input time is set, the tutorial is done, and the server time elapsed since that
		/// input is greater than reloadTimeWhenNoInput. With a limit of 600 and a last input at
		/// 1000, it fires at 1601 but not at 1600. The popup's OK button reloads the game.
		/// </summary>
		private void Update ()
		{
			if (_showReloadingPopup == true)
			{
				return;
			}

			// reload when there is no input for a while
			if ( (JGUI.instance.lastInputedTime != 0) && (Main.instance.myPlayerDataManager.isTutorialComplete == true) &&
				(JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() - JGUI.instance.lastInputedTime > ConfigDataTable.instance.reloadTimeWhenNoInput) )
			{
                PopupManager.instance.ShowMessageOK(LocalizationTable.instance.GetString(LocalizationType.SessionPopup_Title), LocalizationTable.instance.GetString(LocalizationType.SessionPopup_Desc),
					(object arg) =>
					{
						Main.instance.Reload();
					}, BasePopup.PopupType.SYSTEM, false, true);
				// Gives screen sleep back to the system setting while the reload popup is waiting.
				Screen.sleepTimeout = SleepTimeout.SystemSetting;
				_showReloadingPopup = true;
				return;
			}

			// The camera is frozen during the three drag states, so the finger moves the object
			// instead of the view.
			if (state != StateType.TRY_PRODUCT_DRAG && state != StateType.SELECT_MOVE_DRAG && state != StateType.SELECT_MULTI_MOVE_DRAG)
			{
				Main.instance.quarterMapSubController.UpdateCamera();
			}

			// Touch handling and try-product updates are skipped while game input is blocked; the
			// camera update above still runs.
			if (JGUI.instance.isGameInputAllowed == false)
				return;
			
			if (_touchController != null)
				_touchController.Update();
			
			if (state == StateType.TRY_PRODUCT || state == StateType.TRY_PRODUCT_DRAG)
			{
				UpdateTryProductMode();
			}
		}
		#endregion
		
		
		
		#region Try Product
		/// <summary>
		/// The product the player chose, which may be a level 0 entry. The visuals in
		/// EnterTryProductMode may come from a different, level 1 entry.
		/// </summary>
		public BgProductTable triedBgProductTable { get; private set; }

		// try store product
		private void EnterTryProductMode(BgProductTable bgProductTableToTry)
		{
			// This local shares its name with the property, so the property is written through
			// this. The local holds the table used for the model, size and ranges.
			BgProductTable triedBgProductTable = null;

			state = StateType.TRY_PRODUCT;
			
			// For a level 0 product, the visuals come from the first level 1 entry with the same
			// name. The property keeps the passed table in both branches.
			if ( bgProductTableToTry.level == 0 )
			{
				this.triedBgProductTable = bgProductTableToTry;
				
				// level 1 object 생성
				triedBgProductTable = BgTable.instance.bgProductTables
					.Where(bgProductTable => bgProductTable.Value.name == this.triedBgProductTable.name && bgProductTable.Value.level == 1)
					.Select(bgProductTable => bgProductTable.Value)
					.ElementAt(0);
			}
			else
			{
				this.triedBgProductTable = bgProductTableToTry;
				triedBgProductTable = bgProductTableToTry;
			}

			int tileSize = triedBgProductTable.bgResourceTable.tileSize;
			
			QuarterMapSubController quarterMapSubController = Main.instance.quarterMapSubController; 
			Vector3			camera3dPosition	= quarterMapSubController.quarterMapCameraParentGo.transform.position;
			// Starting tile: an available tile near the camera position that fits the footprint.
			IntVector2		size1v1TilePosition	= quarterMapSubController.GetAvailableTile(camera3dPosition, tileSize);
			
			
			// GuiController - Create GuiPrefabs
			Vector3		bgResource3dLocalPosition	= quarterMapSubController.GetPositionFromLayer(0.0f, 0.0f, -4.0f);
			// Range markers are offset by half the footprint so they sit at its centre; a 3-tile
			// product gives (1.5, -1.5).
			Vector3		tileRange3dLocalPosition	= quarterMapSubController.GetPositionFromLayer(tileSize * 0.5f, -tileSize * 0.5f, -3.8f);
			//let tileRange is always on top of foundation
			Vector3		tileGuide3dLocalPosition	= quarterMapSubController.GetPositionFromLayer(0.0f, 0.0f, -2.6f);

			// foundation
			Vector3 foundation3dLocalPosition = quarterMapSubController.GetPositionFromLayer(0.0f, 0.0f, -2.5f); 

			
			_guiBgGuideGo = new GameObject("BgGuide");
			_guiBgGuideGo.transform.position = camera3dPosition;

			// tile guide
			GameObject guiTileGuidePrefab = null;
			// Picks the guide prefab that matches the footprint, for sizes 1 to 6.
			switch(tileSize)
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
			default:
				break;
			}

			_guiTileGuideGo = Object.Instantiate(guiTileGuidePrefab) as GameObject;
			_guiTileGuideGo.transform.parent = _guiBgGuideGo.transform;
			_guiTileGuideGo.transform.localPosition = tileGuide3dLocalPosition;

			// bgresource
			_guiBgGuideResGo = Object.Instantiate(ResourceManager.instance.LoadResource<GameObject>(triedBgProductTable.bgResourceTable.resourcePrefabFullPath)) as GameObject;
			_guiBgGuideResGo.transform.parent = _guiBgGuideGo.transform;
			_guiBgGuideResGo.transform.localPosition = bgResource3dLocalPosition;
			
			// foundation
			if (string.IsNullOrEmpty(triedBgProductTable.bgResourceTable.floorType) == false)
			{
				_guiBgGuideFloorGo = Object.Instantiate(ResourceManager.instance.LoadResource<GameObject>(BgTable.instance.bgFloorResourceTables[triedBgProductTable.bgResourceTable.floorType].resourcePrefabFullPath)) as GameObject;
				_guiBgGuideFloorGo.transform.parent = _guiBgGuideGo.transform;
				_guiBgGuideFloorGo.transform.localPosition = foundation3dLocalPosition;
				_guiBgGuideFloorGo.transform.localRotation = Quaternion.identity;
			}

			GameObject guiTileRangeObjectPrefabTemp = ResourceManager.instance.LoadResource<GameObject>(guiTileRangeObjectPrefab);
			_guiTileRangeObjectGo = Object.Instantiate(guiTileRangeObjectPrefabTemp) as GameObject;
			_guiTileRangeObjectGo.transform.parent = _guiBgGuideGo.transform;
			// The range markers are scaled in x and z by attackRange and nearRange, with y left at
			// 1.
			_guiTileRangeObjectGo.transform.localScale = new Vector3(triedBgProductTable.attackRange, 1, triedBgProductTable.attackRange);
			_guiTileRangeObjectGo.transform.localPosition = tileRange3dLocalPosition;

			GameObject guiTileNearRangeObjectPrefabTemp = ResourceManager.instance.LoadResource<GameObject>(guiTileNearRangeObjectPrefab);
			_guiTileNearRangeObjectGo = Object.Instantiate(guiTileNearRangeObjectPrefabTemp) as GameObject;
			_guiTileNearRangeObjectGo.transform.parent = _guiBgGuideGo.transform;
			_guiTileNearRangeObjectGo.transform.localScale = new Vector3(triedBgProductTable.nearRange, 1, triedBgProductTable.nearRange);
			_guiTileNearRangeObjectGo.transform.localPosition = tileRange3dLocalPosition;


			//shadow hide
			Renderer[] renderers = _guiBgGuideResGo.GetComponentsInChildren<Renderer>();
			for(int i=0; i<renderers.Length; ++i)
			{
				string name = renderers[i].gameObject.name.ToLower();
				if (name.Contains("shadow"))
				{
					renderers[i].gameObject.SetActive(false);
				}
			}

			// Puts the whole guide on the Default layer, then places it; the placement result is
			// not used here.
			RenriVo.Base.RenriVoUtility.SetLayerRecursively(_guiBgGuideGo, LayerMask.LayerToName(LayerMask.NameToLayer("Default")));
			SetBgGuidePosition(size1v1TilePosition, tileSize, BgData.NewTileObject);

			// The camera tweens to the guide's tile over 0.3 s and keeps its current zoom.
			quarterMapSubController.TweenZoom(new Vector3(size1v1TilePosition.x, 0, -size1v1TilePosition.y), quarterMapSubController.quarterMapCamera.orthographicSize, 0.3f, null, false);
		}

		// return false when set false
		private bool SetBgGuidePosition(IntVector2 pos, int tileSize, BgTileObject eachBgObject)
		{
			// update position
			_bgGuideTileCoord = pos;
			// The first check covers every tile in the footprint; any tile that is not PLACEABLE
			// rejects the position and returns false before the guide colour is updated.
			_guiBgGuideGo.transform.localPosition = Main.instance.quarterMapSubController.GetPositionFromLayer(pos.x, -pos.y, -5.0f);

			// The footprint check covers tile (pos.x + j, pos.y + i). For size 2 at (5,7) that is
			// (5,7), (6,7), (5,8) and (6,8). The guide has already moved even when this check
			// rejects the position.
			for (int i = 0; i < tileSize; i++)
			{
				for (int j = 0; j < tileSize; j++)
				{
					QuarterMapSubController.GuideTileType canPlaceTile = Main.instance.quarterMapSubController.IsPlaceableTile(pos.x + j, pos.y + i);
					if (canPlaceTile != QuarterMapSubController.GuideTileType.PLACEABLE)
					{
						_isPlaceableBgGuide	= false;
						return false;
					}
				}
			}
			_isPlaceableBgGuide = true;

			// Past the map check, the result is always true, and bgData decides the colour: green
			// when the tile range is free for a new object, red when it is not. The colour goes to
			// the first JMaterialColorSinAnimation found, including inactive children.
			if (myPlayerData.bgData.CheckAvailableTile(_bgGuideTileCoord.x, _bgGuideTileCoord.y, tileSize, tileSize, eachBgObject) == true)
			{
				_isPlaceableBgGuide = true;
				JMaterialColorSinAnimation colorSinAnim = _guiTileGuideGo.GetComponentsInChildren<JMaterialColorSinAnimation>(true)[0];
				colorSinAnim.ChangeColor(new Color(0.2f, 1.0f, 0.0f));
			}
			else
			{
				_isPlaceableBgGuide = false;
				JMaterialColorSinAnimation colorSinAnim = _guiTileGuideGo.GetComponentsInChildren<JMaterialColorSinAnimation>(true)[0];
				colorSinAnim.ChangeColor(new Color(1.0f, 0.1f, 0.0f));
			}
			return true;
		}

		// Update find currentRayHitPosition for moving Object
		// And return coordinate using position.
		private void UpdateTryProductMode()
		{
			if (JGUI.instance.fingerInputs.Count > 0)
			{
				JGUI.FingerInput fingerInput = JGUI.instance.fingerInputs.ElementAt(0).Value;

				// if ended, change state
				if (fingerInput.touchPhase == TouchPhase.Ended)
				{
					state = StateType.TRY_PRODUCT;
				}
				// if began, check hit pos in bg and change state
				else if (fingerInput.touchPhase == TouchPhase.Began)
				{
					if (fingerInput.isRayhit == true)
					{
						_oldTriedProductHitPos = fingerInput.currentRayhitPosition;
						
						float tileSize = triedBgProductTable.bgResourceTable.tileSize;
						// The guide's tile rect, widened by GetLargeTouchRect so touches close to
						// the guide still start a drag. A guide at (10,4) of size 2 covers x 10 to
						// 12 and y 4 to 6 before widening; a hit at (11.2,0,-5.1) becomes
						// (11.2,5.1) and lands inside.
						Rect guideRect = new Rect(_bgGuideTileCoord.x, _bgGuideTileCoord.y, tileSize, tileSize);
						
						guideRect = GetLargeTouchRect(guideRect);
						
						//ray hit position's x, z is - left <-> +right, -front  <-> +back
						//ex) up right -> 10, 0, 10
						//X use as left-right
						//z use as up-down with -
						if (guideRect.Contains(new Vector2(_oldTriedProductHitPos.x, -_oldTriedProductHitPos.z)))
						{
							state = StateType.TRY_PRODUCT_DRAG;
							_offsetTriedProduct = fingerInput.currentRayhitPosition - 
									new Vector3(_bgGuideTileCoord.x + 0.5f, 0f, -_bgGuideTileCoord.y - 0.5f);
						}
					}
				}
				// if press or move, update hit pos in bg and change state
				else if (fingerInput.touchPhase == TouchPhase.Stationary || fingerInput.touchPhase == TouchPhase.Moved)
				{
					// set triedBgObject position using fingerInput.
					if (fingerInput.isRayhit == true && state == StateType.TRY_PRODUCT_DRAG)
					{
						int tileSize = triedBgProductTable.bgResourceTable.tileSize; 

						IntVector2 mainHitPos = Main.instance.quarterMapSubController.ConvertToTileCoord(fingerInput.currentRayhitPosition - _offsetTriedProduct, tileSize, 2);

						// The guide is repositioned only when the tile under the finger changes,
						// not on every move.
						if (mainHitPos.Equals(_bgGuideTileCoord) == false)
						{
							SetBgGuidePosition(mainHitPos, tileSize, BgData.NewTileObject);
						}
					}
				}
				// oterwise, change as if it ended
				else
				{
					state = StateType.TRY_PRODUCT;
				}
			}
		}
		
		// set TryBgEnd
		public bool QuitTryProductMode(bool forceQuit = true)
		{
			// cancel creating bgObject
			if (_newlyCreatedBgObject == null)
			{
				state = StateType.NORMAL;
				
				Object.Destroy(_guiBgGuideGo);
				triedBgProductTable = null;
				_newlyCreatedBgObject = null;

				return true;
			}
			else
			{
				if (forceQuit == false)
				{
					if ((_newlyCreatedBgObject as BgGuildWall) != null)
					{
						ArrangeAroundGo(new IntVector2[1]{_bgGuideTileCoord});
						
						// 꽉찬게 아니면 다시 Move Try
						if (Main.instance.myPlayerDataManager.playerData.bgData.CanCreateBgObject(_newlyCreatedBgObject.bgType) == true)
						{
							// Tries the coordinate from FindNextBgObjectCoord first. If that
							// footprint is not free, it falls back to the nearest available tile
							// from the current coordinate.
							IntVector2 newlmtc = FindNextBgObjectCoord(_bgGuideTileCoord, _newlyCreatedBgObject.bgType, triedBgProductTable.bgResourceTable.tileSize);
							if (Main.instance.myPlayerDataManager.playerData.bgData.CheckAvailableTile(newlmtc.x, newlmtc.y, triedBgProductTable.bgResourceTable.tileSize, triedBgProductTable.bgResourceTable.tileSize, null) == true)
							{
								_bgGuideTileCoord = newlmtc;
							}
							else
							{
								_bgGuideTileCoord = Main.instance.quarterMapSubController.GetAvailableTile(_bgGuideTileCoord, triedBgProductTable.bgResourceTable.tileSize);
							}
							SetBgGuidePosition(_bgGuideTileCoord, triedBgProductTable.bgResourceTable.tileSize, BgData.NewTileObject);
							return false;
						}
					}
					else if ((_newlyCreatedBgObject as BgWater) != null || (_newlyCreatedBgObject as BgTrap) != null)
					{
						ArrangeAroundGo(new IntVector2[1]{_bgGuideTileCoord});
						
						// 꽉찬게 아니면 다시 Move Try
						if (Main.instance.myPlayerDataManager.playerData.bgData.CanCreateBgObject(_newlyCreatedBgObject.bgType) == true)
						{
							IntVector2 newlmtc = FindNextBgObjectCoord(_bgGuideTileCoord, _newlyCreatedBgObject.bgType, triedBgProductTable.bgResourceTable.tileSize);
							if (Main.instance.myPlayerDataManager.playerData.bgData.CheckAvailableTile(newlmtc.x, newlmtc.y, triedBgProductTable.bgResourceTable.tileSize, triedBgProductTable.bgResourceTable.tileSize, null) == true)
							{
								_bgGuideTileCoord = newlmtc;
							}
							else
							{
								_bgGuideTileCoord = Main.instance.quarterMapSubController.GetAvailableTile(_bgGuideTileCoord, triedBgProductTable.bgResourceTable.tileSize);
							}
							SetBgGuidePosition(_bgGuideTileCoord, triedBgProductTable.bgResourceTable.tileSize, BgData.NewTileObject);
							return false;
						}
					}
				}
				
				_newlyCreatedBgObject.compBgTileObject.InitAllStates(!_newlyCreatedBgObject.bgResourceTable.hasCollider);
				
				state = StateType.NORMAL;
				
				Object.Destroy(_guiBgGuideGo);
				triedBgProductTable = null;
				_newlyCreatedBgObject = null;

				NguiController.instance.buildHud.GetComponent<BuildHud>().CheckAvailableBgCount();
				return true;
			}
		}
		#endregion
		
		
		
		#region Menu
		public override void OpenBgMenu(BgObject bgObject)
		{
			// The open menu is closed first, so only one bg menu is shown, and the object it
			// belongs to is recorded.
			CloseBgMenu();
			
			NguiController.instance.bgMenuUi.OpenBgMenu(bgObject, true);
			
			selectedUIbgObject = bgObject;
		}

		public override void CloseBgMenu()
		{
			NguiController.instance.bgMenuUi.CloseBgMenu();
		}
		#endregion
		
		
		
		#region Exit
		public override void Exit(Main.GameModeType modeType, System.Object argument)
		{
			// This flag lets only one exit be in progress at a time. Calls before the entry zoom
			// completes do nothing.
			if (_isExitAllowed == true)
			{
				_isExitAllowed = false;
				
				TimerManager.instance.speed	= 1;
				
				_targetExitGameModeType = modeType;
				_exitArgument = argument;

				// The server reply for these three sections replaces the stale copies in
				// _myPlayerDataDicBackup before the next controller gets it.
				List<string> partialRead = new List<string>();
				partialRead.Add("basicData");
				partialRead.Add("bgData");
				partialRead.Add("heroData");

				NetworkManager.instance.RequestPartialRead(ResponsePartialReadBasicData, partialRead);
			}
		}

		private void ResponsePartialReadBasicData (ServerErrorType errorType, Dictionary<string, System.Object> partialPlayerData)
		{
			// On a server error nothing happens, and Exit is allowed again.
			if (errorType != ServerErrorType.NONE)
			{
				_isExitAllowed = true;
				return;
			}

			// Each section is removed before it is added because Add throws on an existing key.
			// The reply must contain all three keys, or the indexer throws.
			_myPlayerDataDicBackup.Remove("basicData");
			_myPlayerDataDicBackup.Add("basicData", partialPlayerData["basicData"]);
			
			_myPlayerDataDicBackup.Remove("bgData");
			_myPlayerDataDicBackup.Add("bgData", partialPlayerData["bgData"]);
			
			_myPlayerDataDicBackup.Remove("heroData");
			_myPlayerDataDicBackup.Add("heroData", partialPlayerData["heroData"]);
			
			StartCoroutine(ExitInterval(_targetExitGameModeType, _exitArgument));
		}

		/// <summary>
		/// The loading HUD is shown before Deactivate so the teardown is hidden, and selection and
		/// try modes are quit before their objects are destroyed. Guild modes re-enter through
		/// Main.instance.guildController, passing the argument as the guild dictionary along with
		/// the guild uid, hall flag and resource totals. VISIT needs a FRIEND_PLAYER_DATA entry in
		/// the argument. The two edit modes receive the backup as a JSON string.
		/// </summary>
		private IEnumerator ExitInterval(Main.GameModeType modeType, System.Object argument)
		{
			WindowManager.instance.PopAllWindow();
			yield return null;
			
			yield return StartCoroutine( NguiController.instance.ActivateLoadingHud(NguiController.LoadingType.BUILD, 0, true) );
			
			QuitSelectMoveMode();
			QuitTryProductMode(true);
			
			Deactivate();
			
			yield return null;
			
			AudioController.StopAll(2.0f);
			
			yield return StartCoroutine( NguiController.instance.SetLoadingProgress(10f, string.Empty) );


			if (modeType == Main.GameModeType.BUILD)
			{
				Main.instance.buildController.Activate(_myPlayerDataDicBackup, true);
			}
			else if (modeType == Main.GameModeType.GUILD || modeType == Main.GameModeType.GUILD_FORT)
			{
				Dictionary<string, int> guildtownResource = new Dictionary<string, int>();
				guildtownResource.Add("GEM", totalGemBackup);
				guildtownResource.Add("NECTAR", totalNectarBackup);
				
				Main.instance.guildController.Activate(_myPlayerDataDicBackup, argument as Dictionary<string, System.Object>, myPlayerData.basicData.guildUid, _isRepairedGuildHall, modeType, guildtownResource, true);
			}
			else if (modeType == Main.GameModeType.REPLAY)
			{
				BattleLog battleLog = argument as BattleLog;
				Main.instance.replayController.Activate(_myPlayerDataDicBackup, battleLog);
			}
			else if (modeType == Main.GameModeType.VISIT)
			{
				if (argument != null)
				{
					Dictionary<string, System.Object> args = argument as Dictionary<string, System.Object>;
					if (args.ContainsKey("FRIEND_PLAYER_DATA"))
					{
						System.Object friendPlayerDataDic = args.GetObject("FRIEND_PLAYER_DATA");
						Main.instance.visitController.Activate(_myPlayerDataDicBackup, friendPlayerDataDic as Dictionary<string, System.Object>, null);
					}
				}
			}
			else if (modeType == Main.GameModeType.EDIT)
			{
				string mybuildTownBackup = Json.Serialize(_myPlayerDataDicBackup);
				Main.instance.townEditController.Activate(argument as Dictionary<string, System.Object>, -1, mybuildTownBackup);
			}
			else if (modeType == Main.GameModeType.EDIT_GUILD)
			{
				string mybuildTownBackup = Json.Serialize(_myPlayerDataDicBackup);
				Main.instance.guildEditController.Activate(argument as Dictionary<string, System.Object>, -1, mybuildTownBackup);
			}
		}
		#endregion
		
		
		
		#region Retouching
		/// <summary>
		/// Looks at queue slots "1" to "3" of the current town's temple and handles only the first
		/// slot that is filled. If that hero has no game object yet, it becomes the temple's
		/// representative and is created at the temple's centre. For example, with slots
		/// {"2":"h7","3":"h9"}, slot "1" is missing, so h7 is chosen and the loop stops.
		/// </summary>
		protected override void CreateHeroObjectGo()
		{
			Dictionary<string, string> TopQueueDic;
			
			// guild에서 만 호출되므로 guildTown status가 nill 인것은 체크하지 않음
			TopQueueDic = Main.instance.myPlayerDataManager.playerData.guildData.GetQueueInfo(((int)Main.instance.guildController.townType).ToString());
			
			if (TopQueueDic != null)
			{
				for (int i = 1; i < 4; ++i)
				{
					if (TopQueueDic.ContainsKey(i.ToString()))
					{
						GuardianHeroObject guardianHeroObject_GuildTown = Main.instance.myPlayerDataManager.playerData.heroData.GetGuardianHeroObjectByHeroID(TopQueueDic[i.ToString()]);
						
						if (guardianHeroObject_GuildTown.compHeroObject == null)
						{
							guardianHeroObject_GuildTown.currentBgGuardianHeroTemple.representGuardianHeroObject = guardianHeroObject_GuildTown;
							guardianHeroObject_GuildTown.CreateHeroGo(guardianHeroObject_GuildTown.currentBgGuardianHeroTemple.compBgObject.centerPoint, false, null);
						}
						break;
					}
				}
			}
		}
		#endregion
	}
}
