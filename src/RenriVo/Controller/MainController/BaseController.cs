/*
 * Provides the shared base for the map's game-mode controllers, a Unity component that turns touch
 * events into selecting, dragging, rotating and placing background objects on the player's tile
 * grid. OnTouchBegan, OnTouchMoved and OnTouchEnded each read and advance the `state` machine.
 * EnterSelectMoveMode and the Quit methods open and close a selection, and they keep the
 * `_selectedBgObject`, `_bgGuideTileCoord` and `_isPlaceableBgGuide` fields in step. Grid cells
 * live in `myPlayerData.bgData`, and after cells change, ArrangeAroundGo refreshes neighbouring
 * tiles. Multi-selection is delegated to the `BgMultiSelectableObject` group. The class also
 * builds and tears down scenery, cloud cover, effects, audio and hero objects, and it leaves undo
 * recording to overridable hooks.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RenriVo.Base;
using RenriVo.Manager;
using Beebyte.Obfuscator;
using RenriVo.AssistantSystem.J;
using RenriVo.AssistantSystem.JTransform;

using Player;
using Player.Bg;
using Player.Bg.Interface;
using Player.Component.Effect;
using Player.Hero;
using Player.Hero.FSM;

using NetworkManager = RenriVo.Manager.NetworkManager;
using QuarterMapSubController = RenriVo.Controller.SubController.QuarterMapSubController;
using NguiController = RenriVo.GUI.NguiController;
using FingerInput = RenriVo.AssistantSystem.J.JGUI.FingerInput;

namespace RenriVo.Controller.MainController
{
	/// <summary>
	/// Subclasses must implement Deactivate and Exit and must assign myPlayerData before any touch
	/// arrives, because nearly every grid operation here reads `myPlayerData.bgData`.
	/// </summary>
	public abstract class BaseController : MonoBehaviour
	{
		/// <summary>
		/// NORMAL means nothing is selected. The plain SELECT states mean an object or group is
		/// selected but not following the finger, and the _DRAG variants mean it follows the
		/// finger. A second finger downgrades a _DRAG state to its plain form until the touch ends.
		/// </summary>
		[Skip]
		public enum StateType
		{
			NORMAL,
			TRY_PRODUCT,
			TRY_PRODUCT_DRAG,
			SELECT_MOVE,
			SELECT_MOVE_DRAG,
			SELECT_MULTI_MOVE,
			SELECT_MULTI_MOVE_DRAG,
			SELECT_MULTI_ROTATE,
		}

		/// <summary>
		/// Decides how a tap is handled: BUILD may run a building's touch action and logs moves to
		/// the server, EDIT records undo data, and GUILD selects only when the guild is the
		/// player's own.
		/// </summary>
		[Skip]
		public enum ControllerType
		{
			BUILD,
			EDIT,
			GUILD,
		}

		protected TouchController _touchController;
		protected BgMultiSelectableObject _multiSelectableObjectGroup;
		protected SelectArrowController _selectArrowController;
		/// <summary>
		/// Set when a second finger downgrades a drag state; OnTouchEnded restores lastState once
		/// and clears this flag.
		/// </summary>
		protected bool didSaveLastState = false;
		/// <summary>
		/// Seconds the finger has rested on one object without dragging in NORMAL state;
		/// OnTouchMoved starts a drag-move once this passes 0.5.
		/// </summary>
		protected float _buttonHoldingTime = 0;

		/// <summary>
		/// Tile where the moving object's guide currently sits; QuitSelectOneObjectMoveMode snaps
		/// the object here when `_isPlaceableBgGuide` is true.
		/// </summary>
		protected IntVector2 _bgGuideTileCoord;
		/// <summary>
		/// Result of the last MoveTemp call, meaning whether the guide tile is a legal spot; if
		/// false, quitting rolls the object back.
		/// </summary>
		protected bool _isPlaceableBgGuide = true;
		/// <summary>
		/// True once a drag has changed tiles since the current touch began; OnTouchBegan resets
		/// it, and OnTouchEnded uses it to decide whether to commit a move.
		/// </summary>
		protected bool _didSelectMoved;
                /// <summary>
                /// Tile under the finger when a group drag started; compared with
                /// `_lastSelectedMultiTileCoord` to tell whether the group really moved and passed
                /// as the old position for undo.
                /// </summary>
                protected IntVector2 _selectBeginTileCoord;
                /// <summary>
                /// Last tile the group was temporarily moved to, so OnTouchMoved only moves the
                /// group when the finger enters a new tile.
                /// </summary>
                protected IntVector2 _lastSelectedMultiTileCoord;
		/// <summary>
		/// Holds the placeability reported by the last group rotation.
		/// </summary>
		protected bool _isCurrectRotationBefore = true;

		protected bool _isInitialized = false;
		
		protected bool _showReloadingPopup = false;

		public Shader guideGoShaderAtSelectMoveMode;

		/// <summary>
		/// These resource paths are loaded through ResourceManager by the matching Create methods
		/// below, and the loaded prefab is then instantiated.
		/// </summary>
		[GameObjectWeakRef]
		public string sceneryResourcePath;

		[GameObjectWeakRef]
		public string bgIslandCoverCloudNormalResourcePath;

		[GameObjectWeakRef]
		public string BgIslandCoverCloudGuildResourcePath;

		[GameObjectWeakRef]
		public string jEffectResourcePath;

		[GameObjectWeakRef]
		public string audioResourcePath;

		protected GameObject _sceneryGo;
		protected GameObject _bgIslandCoverCloudGo;
		protected JEffect _compJEffect;
		protected GameObject _audioControllerGo;

		/// <summary>
		/// Object touched in NORMAL state, or the object currently selected for moving; the Quit
		/// methods set it back to null.
		/// </summary>
		protected BgObject _selectedBgObject;
		/// <summary>
		/// World hit point of the finger when the touch began, compared against the guide or group
		/// rectangle to decide whether the touch starts a drag.
		/// </summary>
		protected Vector3 _oldSelectedMoveBgObjectHitPos;
		/// <summary>
		/// Offset from the guide tile's centre to the finger's hit point, subtracted before
		/// converting the finger to a tile so the object does not jump. Example: guide at (3,4) has
		/// centre (3.5,0,-4.5); a hit at (3.8,0,-4.2) stores (0.3,0,0.3).
		/// </summary>
		protected Vector3 _offsetSelectedMoveBgObject;

		/// <summary>
		/// Whether the previous drag step landed on a placeable tile, for multi-selectable objects;
		/// this tells the next step whether it must clear that cell. It is reset when a
		/// single-object touch ends.
		/// </summary>
		protected bool _isLastTilePlaceableTile;
		/// <summary>
		/// Tile object whose single selection ended most recently; later taps re-arrange its
		/// neighbours.
		/// </summary>
		protected BgTileObject _lastSelectedMoveBgObject;
		/// <summary>
		/// Pending move recorded by OnTouchEnded together with `_movedOldTileCoord` and
		/// `_movedNewTileCoord`; QuitSelectOneObjectMoveMode applies it and then clears this flag.
		/// </summary>
		protected bool _isSomethingMoved;
		protected IntVector2 _movedNewTileCoord; 
		protected IntVector2 _movedOldTileCoord;


		/// <summary>
		/// Hero that is parented to a hero temple while the temple is selected;
		/// MoveGuideToHeroTemple detaches it again.
		/// </summary>
		protected HeroObject _templeHeroObject;


		/// <summary>
		/// Subclass overrides should call this base version so that `Main.instance.isMemoryFlushed`
		/// is cleared when the mode starts.
		/// </summary>
		public virtual void Init()
		{
			Main.instance.isMemoryFlushed = false;
		}

		public abstract void Deactivate();
		public abstract void Exit(Main.GameModeType mode, object argument = null);

		public PlayerData myPlayerData { get; protected set; }

		/// <summary>
		/// Current touch-interaction state; the touch handlers read and rewrite it on every event.
		/// </summary>
		public StateType state { get; set; }

		public ControllerType currentControllerType { get; set;}

		public BgMultiSelectableObject multiSelectableObjectGroup
		{
			get
			{
				return _multiSelectableObjectGroup;
			}
			set
			{
				_multiSelectableObjectGroup = value;
			}
		}

		public SelectArrowController selectArrowController
		{
			get
			{
				return _selectArrowController;
			}
			set
			{
				_selectArrowController = value;
			}
		}

		/// <summary>
		/// State saved when a second finger downgrades a drag, restored in OnTouchEnded.
		/// </summary>
		public StateType lastState { get; set; }

		public bool showReloadingPopup
		{
			get {return _showReloadingPopup;}
		}

		public BgObject selectedMoveBgObject
		{
			get { return _selectedBgObject; }
			private set { _selectedBgObject = value; }
		}

		/// <summary>
		/// Object whose menu was last opened through OpenBgMenu; CloseBgMenu does not clear it.
		/// </summary>
		public BgObject selectedUIbgObject { get; protected set; }

		/// <summary>
		/// Plays one drop effect per object at its centre point offset by the camera constant, then
		/// plays the place sound once if any objects were given; an empty list plays nothing.
		/// </summary>
		protected void PlayPlaceEffectAndSound(List<BgObject> targetBgs)
		{
			foreach (BgObject bgObject in targetBgs) {
				JEffect.instance.Play("Bg_DropRing", 
									  bgObject.compBgObject.centerPoint + QuarterMapSubController.QUATER_CAMERA_POS,
                                      Quaternion.Euler(0f, 0f, 0f), new Vector3(1f, 1f, 1f));
			}

			if (Settings.instance.sound && targetBgs.Count > 0) AudioController.Play("BgPlace");
		}

		/// <summary>
		/// Picks the next tile for a new object of the same type beside tileCoord. The first
		/// neighbour of the same type found decides the step: one above means move down (y +
		/// tileSize), one to the right means move left, one below means move up, and none means
		/// move right. Each step is skipped if the bound check fails. Example: (5,5) with a
		/// same-type tile at (5,4) and tileSize 1 gives (5,6) when 6 &lt; MAP_PLACEABLE_AREA_HEIGHT
		/// + 2.
		/// </summary>
		protected IntVector2 FindNextBgObjectCoord(IntVector2 tileCoord, BgType bgType, int tileSize)
		{
			BgTileObject topBgObject = myPlayerData.bgData.GetTile(tileCoord.x, tileCoord.y - 1);
			BgTileObject rightBgObject = myPlayerData.bgData.GetTile(tileCoord.x + 1, tileCoord.y);
			BgTileObject bottomBgObject = myPlayerData.bgData.GetTile(tileCoord.x, tileCoord.y + 1);
			if (topBgObject != null && topBgObject.bgType == bgType) {
				if (tileCoord.y + 1 < BgData.MAP_PLACEABLE_AREA_HEIGHT + 2) {
					tileCoord.y += tileSize;
				}
			} else if (rightBgObject != null && rightBgObject.bgType == bgType) {
				if (tileCoord.x - 1 > 1) {
					tileCoord.x -= tileSize;
				}
			} else if (bottomBgObject != null && bottomBgObject.bgType == bgType) {
				if (tileCoord.y - 1 > 1) {
					tileCoord.y -= tileSize;
				}
			} else {
				if (tileCoord.x + 1 < BgData.MAP_PLACEABLE_AREA_WIDTH + 2) {
					tileCoord.x += tileSize;
				}
			}
			return tileCoord;
		}

		/// <summary>
		/// Opens single selection on an object; a null object or screenshot mode returns without
		/// changing state. The order of the steps below matters, because later helpers read the
		/// state and selection set here.
		/// </summary>
		protected void EnterSelectMoveMode(BgObject selectedMoveBgObject_)
		{
			if (selectedMoveBgObject_ == null)
				return;

			if (Main.instance.screenshotMode) {
				// Not responding on screenshot mode
				return;
			}


			// State is set before CreateGuideGo runs, because it checks for SELECT_MULTI_MOVE;
			// with SELECT_MOVE it draws the single-object arrow sized to the object.
			state = StateType.SELECT_MOVE;
			// Stored before MoveHeroTempleToGuide, which reads `_selectedBgObject` to find the
			// temple.
			_selectedBgObject = selectedMoveBgObject_;

			// 타일 오브젝트인 경우
			if (selectedMoveBgObject_ is BgTileObject) {
				BgTileObject selectedMoveBgTileObject = selectedMoveBgObject_ as BgTileObject;

				//  이동, 회전 가능하도록 만든다.
                selectedMoveBgTileObject.MakeMovable();
                // 그림자용 프라자 제작
                CreateGuideGo(selectedMoveBgTileObject);
                // 영웅 신전에 속한 영웅 따라가게 함
                MoveHeroTempleToGuide();

				// Forces the flag on for unmovable level -1 objects, so quitting snaps to
				// `_bgGuideTileCoord` instead of rolling back.
				if (selectedMoveBgTileObject is IBgUnMovable && selectedMoveBgObject_.bgProductTable.level == -1)
					_isPlaceableBgGuide = true;


				// Briefly empties the object's own cell so its neighbours re-arrange as if it were
				// absent, then puts it back and shows the object in its initial, unconnected form.
				if (selectedMoveBgTileObject != null && selectedMoveBgTileObject is IBgMultiSelectable) {
					myPlayerData.bgData.SetTile(
						selectedMoveBgTileObject.tileCoord.x,
						selectedMoveBgTileObject.tileCoord.y, null);

					ArrangeAroundGo(selectedMoveBgTileObject.tileCoord);

					myPlayerData.bgData.SetTile(
						selectedMoveBgTileObject.tileCoord.x,
						selectedMoveBgTileObject.tileCoord.y, selectedMoveBgTileObject);

					(selectedMoveBgTileObject as IBgMultiSelectable).ArrangeToInitialTile();
				}
			}
			else if (selectedMoveBgObject_ is BgExternalObject) {
				// 외성 오브젝트인 경우
				if (currentControllerType == ControllerType.BUILD || currentControllerType == ControllerType.GUILD) {
					// 아주 약간 움직이는 애니. (터치 애니)
					BgExternalObject selectedMoveExtObject = selectedMoveBgObject_ as BgExternalObject;
					// External objects never get a guide; in BUILD and GUILD they only play the
					// touch animation.
					selectedMoveExtObject.compBgExternalObject.PlayTouchAnimation();
				}
			}

			// 선택 시 오디오
            string selectBgAudioResource = selectedMoveBgObject_.bgProductTable.bgSelectAudio;
            // The select sound comes from the object's product table and plays only when sound is
            // enabled.
            if (Settings.instance.sound)
            	AudioController.Play(selectBgAudioResource);

			// 바닥면 메뉴 띄움
			OpenBgMenu(selectedMoveBgObject_);
		}

		/// <summary>
		/// Grows a rect by one tile on every side. Example: (3,4,1,1) becomes (2,3,3,3), so a tap
		/// just beside a one-tile object still counts as a hit.
		/// </summary>
		protected Rect GetLargeTouchRect(Rect originalRect)
		{
			// 작은 물건 히트하기 쉽게 일부러 터치 범위를 넓힘.
			Rect largeTouchRange = new Rect(originalRect.x - 1, originalRect.y - 1, 
				                            originalRect.width + 2, originalRect.height + 2);
			return largeTouchRange;
		}

		/// <summary>
		/// Routes to the matching quit method for the current state; NORMAL does nothing.
		/// </summary>
		public void QuitSelectMoveMode()
		{
			switch (state) {
				case StateType.SELECT_MOVE:
				case StateType.SELECT_MOVE_DRAG:
					QuitSelectOneObjectMoveMode();
					break;
				case StateType.SELECT_MULTI_MOVE:
				case StateType.SELECT_MULTI_MOVE_DRAG:
				case StateType.SELECT_MULTI_ROTATE:
					QuitSelectMultiMoveMode();
					break;
				case StateType.TRY_PRODUCT:
				case StateType.TRY_PRODUCT_DRAG:
					QuitTryProduct();
					break;
			}
		}

		/// <summary>
		/// Sets state to NORMAL even when nothing is selected. A tile object is snapped to the
		/// guide if placeable or rolled back otherwise, and then either the pending move is applied
		/// or the object is re-registered where it was.
		/// </summary>
		public void QuitSelectOneObjectMoveMode()
		{
			state = StateType.NORMAL;

			if (_selectedBgObject == null)
				return;

			if (_selectedBgObject is BgTileObject) {
				BgTileObject selectedMoveTileObject = _selectedBgObject as BgTileObject;
				if (_isPlaceableBgGuide) {
					// Snaps the object to the last guide tile; RollbackGridPos is used when the
					// last MoveTemp reported an illegal spot.
					selectedMoveTileObject.SetTileGridPos(_bgGuideTileCoord);
				} else {
					selectedMoveTileObject.RollbackGridPos();

				}

				// Detaches any temple hero before the object settles, undoing
				// MoveHeroTempleToGuide.
				MoveGuideToHeroTemple();

				if (_selectArrowController != null)
					_selectArrowController.HideGuideArrow();

				// A move recorded by OnTouchEnded: the new coordinate is applied, both the old and
				// new surroundings are re-arranged, and builder state is refreshed for the moved
				// object.
				if (_isSomethingMoved) {
					selectedMoveTileObject.tileCoord = _movedNewTileCoord;
					if (selectedMoveTileObject is IBgMultiSelectable) {
						(selectedMoveTileObject as IBgMultiSelectable).ArrangeByTileCoordinate(selectedMoveTileObject.tileCoord);
					}

					ArrangeAroundGo(_movedOldTileCoord, _movedNewTileCoord);
					myPlayerData.bgData.RefreshBuildersState(selectedMoveTileObject);					


					_isSomethingMoved = false;
				} else {
					if (selectedMoveTileObject is IBgMultiSelectable) {
						(selectedMoveTileObject as IBgMultiSelectable).ArrangeByTileCoordinate(selectedMoveTileObject.tileCoord);
					}

					// No move happened, so the object is written back into its tileSize by
					// tileSize footprint, undoing cells cleared while it was dragged.
					myPlayerData.bgData.SetAreaTile(
						selectedMoveTileObject.tileCoord.x,
						selectedMoveTileObject.tileCoord.y,
						selectedMoveTileObject.tileSize,
						selectedMoveTileObject.tileSize,
						selectedMoveTileObject);

					ArrangeAroundGo(selectedMoveTileObject.tileCoord);
				}

				// Remembered so that later touch ends can re-arrange this object's neighbours.
				_lastSelectedMoveBgObject = selectedMoveTileObject;
			}

			// Clears the selection last, after all grid updates above have read it.
			_selectedBgObject = null;

			CloseBgMenu();
		}

		/// <summary>
		/// Leaves group mode, rolling the group back first if its temporary spot is illegal. With
		/// isCloseBgMenu false it tries to re-find a connected group, and if one is found it stays
		/// in SELECT_MULTI_MOVE with the menu reopened and returns early. Passing true always ends
		/// in NORMAL with the arrow hidden.
		/// </summary>
		public void QuitSelectMultiMoveMode(bool isCloseBgMenu = false)
		{
			// 가능한 위치에 배치 한게 아니면 롤백 한다.
			if (!_multiSelectableObjectGroup.isPlaceableInTempMoving) {
				_multiSelectableObjectGroup.RollbackTileGridPos(true);
			}

			if (!isCloseBgMenu) {
				multiSelectableObjectGroup.SetLastPlaceableCoord();
				bool result = multiSelectableObjectGroup.FindConnectedSelectableObjects();
				if (result) {
					CloseBgMenu();
					state = StateType.SELECT_MULTI_MOVE;
					// The menu is reopened on the group's `destSelectableObject`, not on the
					// object that was touched.
					OpenBgMenu(multiSelectableObjectGroup.destSelectableObject.bgObject);

					multiSelectableObjectGroup.SelectMultiMoveMode();

					return;
				}
			}
			
			state = StateType.NORMAL;

			_selectArrowController.HideGuideArrow();

			multiSelectableObjectGroup.QuitSelectMultiMoveMode();

			CloseBgMenu();
		}

		/// <summary>
		/// Switches from single selection to group mode when the old and new objects share a
		/// bgType, both allow multi-select, and the group finds them connected with more than one
		/// member. On success it quits single selection, opens the menu on the new object and draws
		/// the arrow around the group. It returns true only when group mode was entered.
		/// </summary>
		protected virtual bool CheckMultiSelectionMode(BgTileObject oldTileObject, BgTileObject newTileObject)
		{
			if (newTileObject.bgType == oldTileObject.bgType) {
				if (newTileObject.bgMultiSelectableObject.isActiveMultiSelect && 
					oldTileObject.bgMultiSelectableObject.isActiveMultiSelect) {

					bool result = multiSelectableObjectGroup.FindConnectedSelectableObjects(oldTileObject.bgMultiSelectableObject,
						newTileObject.bgMultiSelectableObject);

					if (multiSelectableObjectGroup.hasMultiSelectedObject && result) {
						// Called while state is still SELECT_MOVE, so this closes the single
						// selection before state becomes SELECT_MULTI_MOVE.
						QuitSelectMoveMode();
						state = StateType.SELECT_MULTI_MOVE;

						OpenBgMenu(newTileObject);

						multiSelectableObjectGroup.SelectMultiMoveMode();
						multiSelectableObjectGroup.SetLastPlaceableCoord();
						// The arrow rect has a zero origin and the group's size, while its
						// position comes from the group rect's x and negated y, because map rows
						// run along negative z.
						Rect arrowRect = new Rect(0f, 0f,
						                          multiSelectableObjectGroup.GetMultiSelectRect().width, multiSelectableObjectGroup.GetMultiSelectRect().height);
						UnityEngine.Vector3 arrowCenterPos = new UnityEngine.Vector3(
							multiSelectableObjectGroup.GetMultiSelectRect().x,
							0f,
							-multiSelectableObjectGroup.GetMultiSelectRect().y);
						_selectArrowController.ShowGuideArrow(null, arrowCenterPos + QuarterMapSubController.QUATER_CAMERA_POS * 1f, arrowRect, -1, true);
						_selectArrowController.SetColorFloorSelectedTiles(true);
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// For each coordinate, arranges that cell and its eight neighbours. Example: (5,5)
		/// arranges every cell with x from 4 to 6 and y from 4 to 6. Passing two overlapping
		/// coordinates arranges the shared cells twice.
		/// </summary>
		public void ArrangeAroundGo(params IntVector2[] tileCoords)
		{
			for (int i = 0; i < tileCoords.Length; i++) {
				ArrangeTile(tileCoords[i].x, tileCoords[i].y);
				ArrangeTile(tileCoords[i].x, tileCoords[i].y - 1);
				ArrangeTile(tileCoords[i].x + 1, tileCoords[i].y);
				ArrangeTile(tileCoords[i].x, tileCoords[i].y + 1);
				ArrangeTile(tileCoords[i].x - 1, tileCoords[i].y);
				ArrangeTile(tileCoords[i].x - 1, tileCoords[i].y - 1);
				ArrangeTile(tileCoords[i].x - 1, tileCoords[i].y + 1);
				ArrangeTile(tileCoords[i].x + 1, tileCoords[i].y - 1);
				ArrangeTile(tileCoords[i].x + 1, tileCoords[i].y + 1);
			}
		}

		/// <summary>
		/// Empty cells and tiles without a scene component are skipped silently.
		/// </summary>
		void ArrangeTile(int x, int y)
		{
			BgTileObject bgTileObject = myPlayerData.bgData.GetTile(x, y);
			if (bgTileObject != null) {
				CompBgObject compBgObject = bgTileObject.compBgObject;
				if (compBgObject != null) {
					compBgObject.Arrange();
				}
			}
		}

		/// <summary>
		/// Only tile objects with a scene component get a guide. Their world position is converted
		/// to a tile coordinate and stored as the guide tile. The arrow is shown when an arrow
		/// controller exists, the object's level is not -1, and the mode is not GUILD, GUILD_FORT
		/// or VISIT; otherwise only the centre object's scale pulse plays.
		/// </summary>
		protected void CreateGuideGo(BgObject selectedMoveBgObject)
		{
			if (selectedMoveBgObject is BgTileObject && 
				selectedMoveBgObject.compBgObject != null) {
				Vector3 position = selectedMoveBgObject.compBgObject.transform.position;
				int tileSize = selectedMoveBgObject.bgResourceTable.tileSize;
				IntVector2 tileCoord = Main.instance.quarterMapSubController.ConvertToTileCoord(position, tileSize);
				_bgGuideTileCoord = tileCoord;

				if (_selectArrowController != null && 
					selectedMoveBgObject.bgProductTable.level != -1 && 
					Main.instance.gameMode != Main.GameModeType.GUILD && 
					Main.instance.gameMode != Main.GameModeType.GUILD_FORT &&
					Main.instance.gameMode != Main.GameModeType.VISIT) {
						// 선택된 BgObject의 타일의 크기 만큼 범위 진동하게 한다.
						if (state == StateType.SELECT_MULTI_MOVE) {
							// In group mode the arrow uses the group rect's size, with no object
							// and -1 as tile size.
							Rect arrowRect = new Rect(0f, 0f,
													  multiSelectableObjectGroup.GetMultiSelectRect().width, 
													  multiSelectableObjectGroup.GetMultiSelectRect().height);
							_selectArrowController.ShowGuideArrow(null, position + QuarterMapSubController.QUATER_CAMERA_POS * 1f, arrowRect, -1, false);
						} else {
							// For a single object the arrow is a square of the object's tile size,
							// and the object itself is passed to the arrow controller.
							Rect arrowRect = new Rect(0f, 0f,
                                                      (selectedMoveBgObject as BgTileObject).bgResourceTable.tileSize, 
                                                      (selectedMoveBgObject as BgTileObject).bgResourceTable.tileSize);
							_selectArrowController.ShowGuideArrow(selectedMoveBgObject, position + QuarterMapSubController.QUATER_CAMERA_POS * 1f, arrowRect, tileSize, false);
						}
				}
				else {
					// 터치 당시에만 반짝 반짝
					JTransform_ScaleCurve comp = selectedMoveBgObject.compBgObject.centerGo.GetComponent<JTransform_ScaleCurve>();
					comp.Play();
				}
			}
		}

		/// <summary>
		/// In any group state, resets the guide tile from the world position of the group's
		/// standard object; other states leave it unchanged.
		/// </summary>
		protected void CheckBgGuideTileCoordForMultiBg()
		{
			if (state == StateType.SELECT_MULTI_MOVE || 
				state == StateType.SELECT_MULTI_MOVE_DRAG ||
				state == StateType.SELECT_MULTI_ROTATE) {
					Vector3 position = _multiSelectableObjectGroup.standardSelectableObject.bgObject.compBgObject.transform.position;
					int tileSize = _multiSelectableObjectGroup.standardSelectableObject.bgObject.bgResourceTable.tileSize;
					IntVector2 tileCoord = Main.instance.quarterMapSubController.ConvertToTileCoord(position, tileSize);
					_bgGuideTileCoord = tileCoord;
			}
		}

		/// <summary>
		/// Rotates the whole group, then redraws the arrow around the rotated rect and tints the
		/// floor by whether the new layout is placeable. A user rotation records undo data keyed by
		/// the first group member's tile, while a rotation replayed by undo only resyncs the guide
		/// tile.
		/// </summary>
		public void RotateMultipleObject(bool fromUndo)
		{
			state = StateType.SELECT_MULTI_ROTATE;

			_selectArrowController.HideGuideArrow();

			bool isCurrentPlacedPossible = _multiSelectableObjectGroup.RotateTileGridPosForGroup(fromUndo);

			UnityEngine.Vector3 arrowCenterPos = new UnityEngine.Vector3(multiSelectableObjectGroup.GetMultiSelectRect().x, 
			                                                             0f, 
			                                                             -multiSelectableObjectGroup.GetMultiSelectRect().y);
			Rect arrowRect = new Rect(0f, 0f,
                                      _multiSelectableObjectGroup.GetMultiSelectRect().width, _multiSelectableObjectGroup.GetMultiSelectRect().height);
			_selectArrowController.ShowGuideArrow(null, arrowCenterPos + QuarterMapSubController.QUATER_CAMERA_POS * 1f, arrowRect, -1, false);
			_selectArrowController.SetColorFloorSelectedTiles(_multiSelectableObjectGroup.isPlaceableInTempMoving);

			if (fromUndo == false) {
				// The first member of the group list provides the coordinate stored with the undo
				// record.
				BgTileObject bgTileObject = _multiSelectableObjectGroup.bgMultiSelectableObjectList.ElementAt(0).bgObject as BgTileObject;

				CreateUndoDataForRotatingMultiBg(bgTileObject.tileCoord,
                                                 isCurrentPlacedPossible, true);
			} else {
				CheckBgGuideTileCoordForMultiBg();
			}

            _isCurrectRotationBefore = isCurrentPlacedPossible;
		}

		/// <summary>
		/// Returns the group to its saved position and redraws the arrow there; state and floor
		/// tint are left unchanged.
		/// </summary>
		public void RollbackMultipleObject()
		{
			_multiSelectableObjectGroup.RollbackTileGridPos(true);

			UnityEngine.Vector3 arrowCenterPos = new UnityEngine.Vector3(_multiSelectableObjectGroup.GetMultiSelectRect().x, 
			                                                             0f, 
			                                                             -multiSelectableObjectGroup.GetMultiSelectRect().y);
			Rect arrowRect = new Rect(0f, 0f,
                                      _multiSelectableObjectGroup.GetMultiSelectRect().width, _multiSelectableObjectGroup.GetMultiSelectRect().height);
			_selectArrowController.ShowGuideArrow(null, arrowCenterPos + QuarterMapSubController.QUATER_CAMERA_POS * 1f, arrowRect, -1, false);
		}

		/// <summary>
		/// The undo hooks below do nothing in this class; subclasses that support undo override
		/// them, and the touch handlers call them at each select, deselect, move and rotate.
		/// </summary>
		protected virtual void CreateUndoDataForSelectOrDeselectObject(
			BgTileObject firstBg, BgTileObject lastBg, bool isSelect, bool createUndoData)
		{
		}

		protected virtual void CreateUndoDataForMovingOneBg(
			BgTileObject bg, IntVector2 oldPos, bool placeablePosition, bool createUndoData)
		{
		}

		protected virtual void CreateUndoDataForMovingMultiBg(
			IntVector2 oldPos, bool placeablePosition, bool createUndoData)
		{
		}

		protected virtual void CreateUndoDataForRotatingMultiBg(
			IntVector2 oldPos, bool placeablePosition, bool createUndoData)
		{
		}

		/// <summary>
		/// Called in EDIT mode when a group is released at an illegal spot, in place of BUILD's
		/// plain rollback.
		/// </summary>
		protected virtual void ForceUndo()
		{
		}

		/// <summary>
		/// Empty here; QuitSelectMoveMode reaches it from the TRY_PRODUCT states.
		/// </summary>
		public virtual void QuitTryProduct()
		{}

		/// <summary>
		/// Closes any open menu first so that only one menu is shown, then records the object as
		/// `selectedUIbgObject`.
		/// </summary>
		public virtual void OpenBgMenu(BgObject bgObject)
		{
			CloseBgMenu();

			NguiController.instance.bgMenuUi.OpenBgMenu(bgObject, true);

			selectedUIbgObject = bgObject;
		}

		public virtual void CloseBgMenu()
		{
			NguiController.instance.bgMenuUi.CloseBgMenu();
		}

		/// <summary>
		/// Places the scenery at the map centre (half width, 0, minus half height), shifted by -35
		/// times QUATER_CAMERA_POS. Each moving plane inside gets the camera's orthographic size
		/// range and the camera itself, then rescales once.
		/// </summary>
		protected void CreateScenery()
		{
			// 큰 바닥면 축적용 바닥면 생성
			_sceneryGo = Instantiate(
				ResourceManager.instance.LoadResource<GameObject>(sceneryResourcePath), 
				new Vector3(BgData.MAP_WIDTH * 0.5f, 0f, -BgData.MAP_HEIGHT * 0.5f) - QuarterMapSubController.QUATER_CAMERA_POS * 35f, 
				Quaternion.Euler(0f, 0f, 0f)) as GameObject;
			Effect_MovingPlaneForOrthoCamera[] movingPlaneComps = _sceneryGo.GetComponentsInChildren<Effect_MovingPlaneForOrthoCamera>();
			foreach (Effect_MovingPlaneForOrthoCamera movingPlaneComp in movingPlaneComps) {
				movingPlaneComp.minOrthographicSize = Main.instance.quarterMapSubController.orthographicSizeMin;
				movingPlaneComp.maxOrthographicSize = Main.instance.quarterMapSubController.orthographicSizeMax;
				movingPlaneComp.lookAtCamera = Main.instance.quarterMapSubController.quarterMapCamera;
				movingPlaneComp.UpdateScale();
			}
		}

		protected void DestroyScenery()
		{
			// Unity defers Destroy until the end of the frame, but the field is cleared at once so
			// CreateScenery can run again.
			GameObject bigSceneryGo = _sceneryGo;
			MonoBehaviour.Destroy(bigSceneryGo);
			_sceneryGo = null;
		}

		protected virtual void CreateAllBgObjectGo()
		{
			
			// Builds every background object's GameObject, passing null to bgData.
			myPlayerData.bgData.CreateAllBgObjectGo(null);
		}

		protected virtual void DestroyAllBgObjectGo()
		{
           
			myPlayerData.bgData.DestroyAllBgObjectGo();
			// The path finder's path is cleared along with the objects.
			Main.instance.quarterMapSubController.pathFinder.ClearPath();
		}

		protected virtual void CreateAudioController()
		{
			// A missing prefab leaves `_audioControllerGo` null, and DestroyAudioController then
			// skips its destroy step.
			GameObject resourceAudioController = ResourceManager.instance.LoadResource<GameObject>(audioResourcePath);
			if (resourceAudioController == null) {
				return;
			}

			_audioControllerGo = Instantiate(resourceAudioController) as GameObject;
		}

		protected virtual void DestroyAudioController()
		{
			// All audio is stopped even when no controller object was created.
			AudioController.StopAll();

			if (_audioControllerGo != null) {
				Destroy(_audioControllerGo);
				_audioControllerGo = null;
			}
		}

		/// <summary>
		/// Uses the same centre as the scenery but shifted by +4.4 times QUATER_CAMERA_POS, the
		/// opposite direction from the scenery's shift. The path is a parameter so callers can pick
		/// a cloud prefab.
		/// </summary>
		protected void CreateBgIslandCoverCloud(string cloudResourcePath)
		{
			_bgIslandCoverCloudGo = Instantiate(
				ResourceManager.instance.LoadResource<GameObject>(cloudResourcePath), 
				new Vector3(BgData.MAP_WIDTH * 0.5f, 0f, -BgData.MAP_HEIGHT * 0.5f) + QuarterMapSubController.QUATER_CAMERA_POS * 4.4f, 
				Quaternion.Euler(0f, 0f, 0f)) as GameObject;
			Effect_MovingPlaneForOrthoCamera[] movingPlaneComps = _bgIslandCoverCloudGo.GetComponentsInChildren<Effect_MovingPlaneForOrthoCamera>();
			foreach (Effect_MovingPlaneForOrthoCamera movingPlaneComp in movingPlaneComps) {
				movingPlaneComp.minOrthographicSize = Main.instance.quarterMapSubController.orthographicSizeMin;
				movingPlaneComp.maxOrthographicSize = Main.instance.quarterMapSubController.orthographicSizeMax;
				movingPlaneComp.lookAtCamera = Main.instance.quarterMapSubController.quarterMapCamera;
				movingPlaneComp.UpdateScale();
			}
		}

		protected void DestroyBgIslandCoverCloud()
		{
			GameObject bigSceneryGo = _bgIslandCoverCloudGo;
			MonoBehaviour.Destroy(bigSceneryGo);
			_bgIslandCoverCloudGo = null;		
		}

		protected void CreateJEffect()
		{
			GameObject objectJEffect = ResourceManager.instance.LoadResource<GameObject>(jEffectResourcePath);
			// Uses Unity's implicit object-to-bool test, so a failed load returns without creating
			// anything.
			if (!objectJEffect) {
				return;
			}

			GameObject go = Instantiate(objectJEffect) as GameObject;
			// Only the component is kept; DestroyJEffect destroys its whole GameObject through it.
			_compJEffect = go.GetComponent<JEffect>();

		}

		protected void DestroyJEffect()
		{
			if (_compJEffect != null) {
				Destroy(_compJEffect.gameObject);
				_compJEffect = null;
			}
		}

		protected void PlayBackgroundMusic()
		{
			// Stops everything first; background music restarts only when the music setting is on,
			// while the SFX volume is applied either way.
			AudioController.StopAll(2f);
			if (Settings.instance.music) {
				AudioController.PlayMusic("PeaceMusic", 1f, 2f);
				AudioController.SetCategoryVolume("BGM", Settings.instance.musicVolume);
			}
			AudioController.SetCategoryVolume("SFX", Settings.instance.soundVolume);
		}

		/// <summary>
		/// Heroes with a non-empty temple id are linked to that temple, looked up in bgData, and
		/// spawned at its centre point. Heroes without an id get no GameObject, and a null hero
		/// list does nothing.
		/// </summary>
		protected virtual void CreateHeroObjectGo()
		{
			IEnumerable<HeroObject> heroObjects = myPlayerData.heroData.heroObjects;
			if (heroObjects != null) {
				foreach (HeroObject heroObject in heroObjects) {
					if (heroObject.currentBgHeroTempleId != null &&
						heroObject.currentBgHeroTempleId != string.Empty) {

						heroObject.currentBgHeroTemple = myPlayerData.bgData.GetBgObject(heroObject.currentBgHeroTempleId) as BgHeroTemple;

						heroObject.CreateHeroGo(heroObject.currentBgHeroTemple.compBgObject.centerPoint);
					}
				}
			}
		}

		/// <summary>
		/// Single-hero form of the same step; a null hero or an empty temple id does nothing.
		/// </summary>
		protected virtual void CreateHeroObjectGo(HeroObject heroObject)
		{
			if (heroObject != null) {
				if (heroObject.currentBgHeroTempleId != null &&
					heroObject.currentBgHeroTempleId != string.Empty) {

					heroObject.currentBgHeroTemple = myPlayerData.bgData.GetBgObject(heroObject.currentBgHeroTempleId) as BgHeroTemple;
					heroObject.CreateHeroGo(heroObject.currentBgHeroTemple.compBgObject.centerPoint);
				}
			}
		}

		/// <summary>
		/// Destroys the GameObject of every hero in heroData, with or without a temple.
		/// </summary>
		protected virtual void DestroyHeroObjectGo()
		{
			foreach (HeroObject heroObject in myPlayerData.heroData.heroObjects) {
				heroObject.DestroyHeroGo();
			}
		}

		protected virtual void DestroyHeroObjectGo(HeroObject heroObject)
		{
			if (heroObject != null) {
				heroObject.DestroyHeroGo();
			}
		}

		/// <summary>
		/// Reverses MoveHeroTempleToGuide: unparents the hero, clears the wait flag on its
		/// STAY_IN_TEMPLE state if present, and forgets the hero.
		/// </summary>
		protected virtual void MoveGuideToHeroTemple()
		{
			if (_templeHeroObject != null && _templeHeroObject.transformHero != null) {
				_templeHeroObject.transformHero.parent = null;
				if (_templeHeroObject.compHeroObject.fsm != null && _templeHeroObject.compHeroObject.fsm.GetState(HeroStateType.STAY_IN_TEMPLE) != null) {
					(_templeHeroObject.compHeroObject.fsm.GetState(HeroStateType.STAY_IN_TEMPLE) as StayInTemple).isWait = false;
				}
				_templeHeroObject = null;
			}
		}

		/// <summary>
		/// Runs only when the selected object is a hero temple with a scene component. The hero is
		/// parented to the temple so it moves with the dragged temple, scaled 1.5, turned 180
		/// degrees about y, and set at the footprint centre. Example: tileSize 2 gives a local
		/// position of (1, 0.02, -1).
		/// </summary>
		protected virtual void MoveHeroTempleToGuide()
		{
			if (_selectedBgObject == null || _selectedBgObject.compBgObject == null || _selectedBgObject.bgType != BgType.HEROTEMPLE) {
				return;
			}

			_templeHeroObject = Main.instance.myPlayerDataManager.playerData.heroData.GetHeroObjectInTempHero(_selectedBgObject.id);
			if (_templeHeroObject != null) {
				float tileSize = _selectedBgObject.bgResourceTable.tileSize;

				if (_templeHeroObject.compHeroObject.fsm != null && _templeHeroObject.compHeroObject.fsm.GetState(HeroStateType.STAY_IN_TEMPLE) != null) {
					(_templeHeroObject.compHeroObject.fsm.GetState(HeroStateType.STAY_IN_TEMPLE) as StayInTemple).isWait = true;
				}

				if (_templeHeroObject.transformHero != null) {
					_templeHeroObject.transformHero.parent = _selectedBgObject.compBgObject.transform;
					_templeHeroObject.transformHero.localScale = new Vector3(1.5f, 1.5f, 1.5f);
					_templeHeroObject.transformHero.rotation = Quaternion.Euler(0f, 180f, 0f);
					_templeHeroObject.transformHero.localPosition = new Vector3(tileSize / 2f, 0.02f, -(tileSize / 2f));
				}

				_templeHeroObject.compHeroObject.PlayAniAction();
			}
		}



		public void OnTouchBegan(BgObject selectedBgObject, FingerInput fingerInput)
		{
			// With more than one finger down, a drag is downgraded to its non-drag state and the
			// old state is saved, so that pinching does not move the selection.
			if (JGUI.instance.fingerInputs.Count > 1) {
				if (state == StateType.SELECT_MOVE_DRAG) {
					lastState = state;
					state = StateType.SELECT_MOVE;
					didSaveLastState = true;
				} else if (state == StateType.SELECT_MULTI_MOVE_DRAG) {
					lastState = state;
					state = StateType.SELECT_MULTI_MOVE;
					didSaveLastState = true;
				}
			}

			// A new touch in NORMAL resets the hold timer. It remembers the touched object only if
			// that object is active; touching nothing clears the selection and closes the menu.
			if (state == StateType.NORMAL) {
				_buttonHoldingTime = 0;

				if (selectedBgObject != null) {

					if (selectedBgObject.compBgObject.gameObject.activeSelf) {
						_selectedBgObject = selectedBgObject;
					}
				} else {
					_selectedBgObject = null;

					if (NguiController.instance.bgMenuUi.gameObject.activeSelf && 
						NguiController.instance.bgMenuUi.gameObject.activeSelf) {
							CloseBgMenu();
					}
				}
			}

			// A touch that lands inside the enlarged guide rect starts a single-object drag. The
			// hit's z is negated to compare it with tile rows. Example: guide (3,4) with tileSize
			// 1 becomes (2,3,3,3), and a hit at (4.5,0,-5.2) gives (4.5,5.2), which is inside.
			if (state == StateType.SELECT_MOVE || state == StateType.SELECT_MOVE_DRAG) {
				_oldSelectedMoveBgObjectHitPos = fingerInput.currentRayhitPosition;

				float tileSize = _selectedBgObject.bgResourceTable.tileSize;
				Rect guideTileRange = new Rect(
					_bgGuideTileCoord.x, _bgGuideTileCoord.y, tileSize, tileSize);
				guideTileRange = GetLargeTouchRect(guideTileRange);
				if (guideTileRange.Contains(
					new Vector2(_oldSelectedMoveBgObjectHitPos.x, -_oldSelectedMoveBgObjectHitPos.z))) {
					state = StateType.SELECT_MOVE_DRAG;
					// The offset is taken from the guide tile's centre, so the object keeps its
					// position under the finger while dragging.
					_offsetSelectedMoveBgObject = fingerInput.currentRayhitPosition - 
						new Vector3(_bgGuideTileCoord.x + 0.5f, 0f, -_bgGuideTileCoord.y - 0.5f);
				}

				_didSelectMoved = false;
			}

			// A touch inside the enlarged group rect starts a group drag, and records the starting
			// tile after subtracting the same stored offset that OnTouchMoved subtracts, so the
			// two coordinates are comparable.
			if (state == StateType.SELECT_MULTI_MOVE || state == StateType.SELECT_MULTI_MOVE_DRAG ||
				state == StateType.SELECT_MULTI_ROTATE) {
                
					_oldSelectedMoveBgObjectHitPos = fingerInput.currentRayhitPosition;
					
					Rect touchRect = multiSelectableObjectGroup.GetMultiSelectRect();
					touchRect = GetLargeTouchRect(touchRect);
					if (touchRect.Contains(
						new Vector2(
							_oldSelectedMoveBgObjectHitPos.x, 
							-_oldSelectedMoveBgObjectHitPos.z))) {
                            
							int tileSize = multiSelectableObjectGroup.standardSelectableObject.bgObject.bgResourceTable.tileSize;
							
							_selectBeginTileCoord = 
								Main.instance.quarterMapSubController.ConvertToTileCoord(
									fingerInput.currentRayhitPosition - _offsetSelectedMoveBgObject, tileSize);
							multiSelectableObjectGroup.SetCorrectVecByClick(_selectBeginTileCoord);

							state = StateType.SELECT_MULTI_MOVE_DRAG;
					}

					_didSelectMoved = false;
			}
		}

		public void OnTouchMoved(BgObject selectedBgObject, FingerInput fingerInput)
		{
			// Drag and long-press handling is ignored until the tutorial is complete.
			if (!Main.instance.myPlayerDataManager.isTutorialComplete) {
				return;
			}

			if (JGUI.instance.fingerInputs.Count > 1) {
				if (state == StateType.SELECT_MOVE_DRAG) {
					lastState = state;
					state = StateType.SELECT_MOVE;
					didSaveLastState = true;
				} else if (state == StateType.SELECT_MULTI_MOVE_DRAG) {
					lastState = state;
					state = StateType.SELECT_MULTI_MOVE;
					didSaveLastState = true;
				}
			}

			// Long press: while the finger rests on a remembered object without dragging,
			// Time.deltaTime accumulates, and past 0.5 s (about 30 frames at 60 fps) a movable
			// tile object enters selection and starts dragging. Moving the finger or losing the
			// ray hit resets the timer.
			if (state == StateType.NORMAL) {
				if (fingerInput.isRayhit && !fingerInput.isDragging && _selectedBgObject != null) {
					_buttonHoldingTime += Time.deltaTime;

					if (_buttonHoldingTime > 0.5f) {
						_buttonHoldingTime = 0;
						if (_selectedBgObject is BgTileObject && 
							!(_selectedBgObject is IBgUnMovable) &&
							selectedBgObject != null) {

								BgTileObject selectedMoveBgTileObject = _selectedBgObject as BgTileObject;

								Vector3 position = _selectedBgObject.compBgObject.transform.position;
								_bgGuideTileCoord = Main.instance.quarterMapSubController.ConvertToTileCoord(position);
								_offsetSelectedMoveBgObject = fingerInput.currentRayhitPosition - 
									new Vector3(_bgGuideTileCoord.x + 0.5f, 0f, -_bgGuideTileCoord.y - 0.5f);

								EnterSelectMoveMode(selectedMoveBgTileObject);
								if (!(selectedBgObject is BgObstacle)) {
									// Obstacles are selected without an undo record.
									CreateUndoDataForSelectOrDeselectObject(selectedBgObject as BgTileObject, null, true, true);
								}
	
	                            // EnterSelectMoveMode leaves state at SELECT_MOVE, so this
	                            // override makes the same finger keep dragging; the return skips
	                            // the drag step on this frame.
	                            state = StateType.SELECT_MOVE_DRAG;
	                            return;
						}
					}
				}
				else {
					_buttonHoldingTime = 0;
				}
			}

			// Only movable tile objects with a level other than -1 follow the finger; anything
			// else drops back to SELECT_MOVE. Work is done only when the finger reaches a
			// different tile.
			if (state == StateType.SELECT_MOVE_DRAG) {
				// 이동모드일 때
                // 외성 오브젝트는 이동 불가
				if (_selectedBgObject is BgTileObject && 
					!(_selectedBgObject is IBgUnMovable) &&
					_selectedBgObject.bgProductTable.level != -1) {
					BgTileObject selectedMoveBgTileObject = _selectedBgObject as BgTileObject;

					int tileSize = selectedMoveBgTileObject.bgResourceTable.tileSize;
					IntVector2 tileCoord = Main.instance.quarterMapSubController.
						ConvertToTileCoord(fingerInput.currentRayhitPosition - _offsetSelectedMoveBgObject, tileSize);
					if (!tileCoord.Equals(_bgGuideTileCoord)) {
						// 움직인 경우
						// 그림자용 프라자 제작
						IntVector2 lastBgGuideTileCoord = _bgGuideTileCoord;
						_didSelectMoved = true;
						_bgGuideTileCoord = tileCoord;

						// MoveTemp moves the object provisionally and reports whether the new tile
						// is legal; the arrow colour and the eventual commit both use this result.
						_isPlaceableBgGuide = selectedMoveBgTileObject.MoveTemp(_bgGuideTileCoord);

						// 다른 곳으로 옮기면서 가능한 곳인지 바꾼다.
						if (_selectArrowController != null) {
							Vector3 tempPosition = Main.instance.quarterMapSubController
								.GetPositionFromLayer(_bgGuideTileCoord.x, -_bgGuideTileCoord.y, -3.8f);
							_selectArrowController.SetGuideArrowPos(tempPosition, _isPlaceableBgGuide);
						}

						// For multi-selectable objects, the previous guide cell is cleared if it
						// held this object or was placeable. The new cell is then filled just long
						// enough for its neighbours to arrange around it, and emptied again so the
						// object stays off the grid while dragging.
						if (_selectedBgObject is IBgMultiSelectable) {
							if (myPlayerData.bgData.GetTile(lastBgGuideTileCoord.x, lastBgGuideTileCoord.y)
								== _selectedBgObject || _isLastTilePlaceableTile) {
								myPlayerData.bgData.SetTile(
									lastBgGuideTileCoord.x, lastBgGuideTileCoord.y, null);
								ArrangeAroundGo(lastBgGuideTileCoord);
							}

							if (_isPlaceableBgGuide) {
								myPlayerData.bgData.SetTile(
									_bgGuideTileCoord.x, _bgGuideTileCoord.y, selectedMoveBgTileObject);
								ArrangeAroundGo(_bgGuideTileCoord);

                            	myPlayerData.bgData.SetTile(
                                    _bgGuideTileCoord.x, _bgGuideTileCoord.y, null);

								(_selectedBgObject as IBgMultiSelectable).ArrangeByTileCoordinate(_bgGuideTileCoord);
							} else if (_isLastTilePlaceableTile) {
								(_selectedBgObject as IBgMultiSelectable).ArrangeToInitialTile();
							}


							_isLastTilePlaceableTile = _isPlaceableBgGuide;
						}
					}
				}
				else {
					state = StateType.SELECT_MOVE;
				}
			}

			// Group drag: nothing happens while the finger is still on the starting tile and no
			// move has happened yet, so small jitter does not start a move. After that, the group
			// moves provisionally each time the finger enters a new tile, and the arrow follows
			// the group rect.
			if (state == StateType.SELECT_MULTI_MOVE_DRAG) {
				// 다중 이동모드
				int tileSize = multiSelectableObjectGroup.standardSelectableObject.bgObject.bgResourceTable.tileSize;
				IntVector2 tileCoord = Main.instance.quarterMapSubController.
					ConvertToTileCoord(fingerInput.currentRayhitPosition - _offsetSelectedMoveBgObject, tileSize, 1);
				if (tileCoord.Equals(_selectBeginTileCoord) && _didSelectMoved == false)
					return;

				_bgGuideTileCoord = tileCoord;
				
				if (!tileCoord.Equals(_lastSelectedMultiTileCoord)) {
					multiSelectableObjectGroup.MoveTempTileGridPosForGroup(tileCoord, true, false, false);

					_lastSelectedMultiTileCoord = tileCoord;
					_didSelectMoved = true;

					UnityEngine.Vector3 arrowCenterPos = new UnityEngine.Vector3(multiSelectableObjectGroup.GetMultiSelectRect().x, 
			                                                             0f, 
			                                                             -multiSelectableObjectGroup.GetMultiSelectRect().y);
					_selectArrowController.SetGuideArrowPos(arrowCenterPos + QuarterMapSubController.QUATER_CAMERA_POS * 1f, true);
				}
			}
		}

		public void OnTouchEnded(BgObject selectedBgObject, bool isMovedEnded, FingerInput fingerInput)
		{
			// A state downgraded by a second finger is restored before the touch end is handled.
			if (didSaveLastState) {
				state = lastState;
				didSaveLastState = false;
			}

			// A tap in NORMAL on an active object either runs its touch action or opens selection,
			// depending on the controller type. A drag ending in NORMAL, or a tap on nothing, only
			// clears the remembered object.
			if (state == StateType.NORMAL) {
				_buttonHoldingTime = 0f;

				// 새로 선택한 경우
				if (isMovedEnded == false &&
					selectedBgObject != null &&
					selectedBgObject.compBgObject.gameObject.activeSelf) {
					// Starts as the previously ended selection; it is replaced by the tapped
					// object only in the non-action branch below.
					BgObject lastBgObject = _lastSelectedMoveBgObject;

					if (currentControllerType == ControllerType.BUILD &&
						selectedBgObject.compBgObject.infoUiType == CompBgObject.InfoUiType.TOUCH_ACITON_BUTTON) {
						BgData bgData = myPlayerData.bgData;
						// A production building whose resource storage is full is selected instead
						// of being collected from. Example: a gold mine tapped while gold storage
						// is full opens selection and does not run the touch action.
						if (selectedBgObject is BgGoldMine && bgData.isGoldStorageFull ||
							selectedBgObject is BgFarm && bgData.isNectarStorageFull ||
							selectedBgObject is BgAetherSpring && bgData.isAetherStorageFull) {

							// 터치되는 액션을 발생시키지 않고 선택 모드에 진입한다.
							EnterSelectMoveMode(selectedBgObject);
						} else {
							selectedBgObject.compBgObject.RunTouchAction();
						}
					} else {
						if (currentControllerType == ControllerType.BUILD ||
							currentControllerType == ControllerType.EDIT) {
							// Tombs are never selected in BUILD or EDIT mode.
							if (!(selectedBgObject is BgTomb)) {
								EnterSelectMoveMode(selectedBgObject);
							}
						}	

						if (currentControllerType == ControllerType.GUILD &&
							myPlayerData.guildData.isMyGuild) {
								EnterSelectMoveMode(selectedBgObject);	
						}

					lastBgObject = selectedBgObject;

						// Obstacles and tombs are selected without undo records.
						if (selectedBgObject is BgTileObject && 
							!(selectedBgObject is BgObstacle) && !(selectedBgObject is BgTomb)) {
							CreateUndoDataForSelectOrDeselectObject(selectedBgObject as BgTileObject, null, true, true);
						}
					}

					// Reset multi selectable group and current object
					if (lastBgObject != null && lastBgObject is BgTileObject && lastBgObject is IBgMultiSelectable) {
						// Empties the cell briefly so neighbours re-arrange without the object,
						// then restores it and shows its initial form.
						BgTileObject lastBgTileObject = lastBgObject as BgTileObject;
						myPlayerData.bgData.SetTile(
							lastBgTileObject.tileCoord.x,
							lastBgTileObject.tileCoord.y, null);

						ArrangeAroundGo(lastBgTileObject.tileCoord);

						myPlayerData.bgData.SetTile(
							lastBgTileObject.tileCoord.x,
							lastBgTileObject.tileCoord.y, lastBgTileObject);

						(lastBgObject as IBgMultiSelectable).ArrangeToInitialTile();
					}
				} else {
					_selectedBgObject = null;
				}
			} else if (state == StateType.SELECT_MOVE || state == StateType.SELECT_MOVE_DRAG) {
				// 한 물건 이동,회전 모드
				if (isMovedEnded || _didSelectMoved) {
					// A drag or move that ended on a legal tile commits the move. Illegal,
					// unmovable or level -1 objects are left for QuitSelectOneObjectMoveMode to
					// roll back later.
					if (_isPlaceableBgGuide &&
						!(_selectedBgObject is IBgUnMovable) &&
						_selectedBgObject.bgProductTable.level != -1) {

						// 이동됨
						BgTileObject selectedMoveTileObject = _selectedBgObject as BgTileObject;
						bool isReselected = false;
						if (selectedMoveTileObject != null) {
							if (!selectedMoveTileObject.tileCoord.Equals(_bgGuideTileCoord)) {
								_isSomethingMoved = true;
		                        _movedOldTileCoord = selectedMoveTileObject.tileCoord;
		                        _movedNewTileCoord = _bgGuideTileCoord;
								if (_movedOldTileCoord.x != _movedNewTileCoord.x ||
			                        _movedOldTileCoord.y != _movedNewTileCoord.y) {

			                        // The tile coordinate is updated before logging, so the server
			                        // request and the undo record see the new position, while
			                        // `_movedOldTileCoord` keeps the old one.
			                        selectedMoveTileObject.tileCoord = _movedNewTileCoord;

			                        switch (currentControllerType) {
			                            case ControllerType.BUILD:
			                                // BUILD reports the move to the server; EDIT records
			                                // undo data instead, except for obstacles.
			                                NetworkManager.instance.RequestActionLogBuildingMove(selectedMoveTileObject);
			                                break;

			                            case ControllerType.EDIT:
			                                if (!(selectedMoveTileObject is BgObstacle)) {
			                                    CreateUndoDataForMovingOneBg(selectedMoveTileObject, _movedOldTileCoord, true, true);
			                                }
			                                break;
			                        }
			                    }

								// Kept locally because QuitSelectMoveMode clears
								// `_selectedBgObject`; quitting applies the pending move, and
								// re-entering keeps the object selected after the drop.
								BgTileObject tempSelectedMoveTileObject = selectedMoveTileObject;
								QuitSelectMoveMode();

	                            // 좌표 이동에 대한 이펙트
	                            List<BgObject> bgObjects = new List<BgObject>(1);
	                            bgObjects.Add(tempSelectedMoveTileObject);
	                            PlayPlaceEffectAndSound(bgObjects);

								EnterSelectMoveMode(tempSelectedMoveTileObject);
								
								isReselected = true;
							}
						}

						// 배치가 제대로 되었는지 확인, 한번 지나간 타일 리셋
						if (!isReselected && selectedMoveTileObject != null && selectedMoveTileObject is IBgMultiSelectable) {
							myPlayerData.bgData.SetTile(
								selectedMoveTileObject.tileCoord.x,
								selectedMoveTileObject.tileCoord.y, selectedMoveTileObject);
						}
						
                        if (selectedMoveTileObject != null && selectedMoveTileObject is IBgMultiSelectable) {
                            if (_isLastTilePlaceableTile) {
                                myPlayerData.bgData.SetTile(
                                    selectedMoveTileObject.tileCoord.x,
                                    selectedMoveTileObject.tileCoord.y, selectedMoveTileObject);
                            }

							ArrangeAroundGo(selectedMoveTileObject.tileCoord);
                        }
					}

					// A single-object touch end always leaves an active selection in the non-drag
					// state.
					state = StateType.SELECT_MOVE;
				} else {
					// 이동되지 않음, 다른 오브젝트 터치됨
					if (_selectedBgObject != null && selectedBgObject != null &&
						_selectedBgObject != selectedBgObject &&
						selectedBgObject.compBgObject.gameObject.activeSelf) {
						if (selectedBgObject is BgTileObject && _selectedBgObject is BgTileObject) {
							BgTileObject newTileObject = selectedBgObject as BgTileObject;
							BgTileObject oldTileObject = _selectedBgObject as BgTileObject;
							
							if (CheckMultiSelectionMode(oldTileObject, newTileObject)) {
								_multiSelectableObjectGroup.ArrangeInitially();
								_lastSelectedMultiTileCoord = new IntVector2(oldTileObject.tileCoord.x, oldTileObject.tileCoord.y);
								_didSelectMoved = false;

			                    // Two undo records: one deselects the old object alone, then one
			                    // selects the old and new objects together.
			                    CreateUndoDataForSelectOrDeselectObject(oldTileObject, null, false, true);
			                    CreateUndoDataForSelectOrDeselectObject(oldTileObject, newTileObject, true, true);
								// This early return also skips the `_isLastTilePlaceableTile`
								// reset at the end of this branch.
								return;
							}
						}

						if (_selectedBgObject is BgTileObject && 
							!(_selectedBgObject is BgObstacle) && !(_selectedBgObject is BgTomb)) {
							CreateUndoDataForSelectOrDeselectObject(_selectedBgObject as BgTileObject, null, false, true);
						}

						// The old selection is closed first; the new tap is then handled the same
						// way as a tap in NORMAL.
						QuitSelectMoveMode();

						if (_lastSelectedMoveBgObject != null && _lastSelectedMoveBgObject is IBgMultiSelectable) {
							BgTileObject tileObject = _lastSelectedMoveBgObject;
							ArrangeAroundGo(tileObject.tileCoord);
						}

						if (currentControllerType == ControllerType.BUILD &&
							selectedBgObject.compBgObject.infoUiType == CompBgObject.InfoUiType.TOUCH_ACITON_BUTTON) {
							// As in the NORMAL branch, only a full storage building enters selection.
							if (selectedBgObject is BgGoldMine && myPlayerData.bgData.isGoldStorageFull ||
								selectedBgObject is BgFarm && myPlayerData.bgData.isNectarStorageFull ||
								selectedBgObject is BgAetherSpring && myPlayerData.bgData.isAetherStorageFull) {

								// 터치되는 액션을 발생시키지 않고 선택 모드에 진입한다.
								EnterSelectMoveMode(selectedBgObject);
							} else {
								selectedBgObject.compBgObject.RunTouchAction();
							}
						} else {
							// The && operators bind tighter than ||, so the object is selected
							// when the mode is BUILD or EDIT and it is not a tomb, or when the
							// mode is GUILD and the guild is the player's own.
							if ((currentControllerType == ControllerType.BUILD ||
								currentControllerType == ControllerType.EDIT) && !(selectedBgObject is BgTomb) ||
								currentControllerType == ControllerType.GUILD && myPlayerData.guildData.isMyGuild) {
								EnterSelectMoveMode(selectedBgObject);
							}

							if (selectedBgObject is BgTileObject && 
								!(selectedBgObject is BgObstacle) && !(selectedBgObject is BgTomb)) {
								CreateUndoDataForSelectOrDeselectObject(selectedBgObject as BgTileObject, null, true, true);
							}

							// Reset multi selectable group and current object
							if (selectedBgObject != null && selectedBgObject is IBgMultiSelectable && selectedBgObject is BgTileObject) {
								BgTileObject tileObject = selectedBgObject as BgTileObject;
								// The coordinate is captured before the cell is emptied, and the
								// object is written back to that same cell.
								IntVector2 lastTileCoord = tileObject.tileCoord;
								myPlayerData.bgData.SetTile(
									tileObject.tileCoord.x,
									tileObject.tileCoord.y, null);

								ArrangeAroundGo(tileObject.tileCoord);

								myPlayerData.bgData.SetTile(
									lastTileCoord.x,
									lastTileCoord.y, tileObject);

								(selectedBgObject as IBgMultiSelectable).ArrangeToInitialTile();
							}
						}
					} else if (_selectedBgObject != null && selectedBgObject != null &&
						_selectedBgObject == selectedBgObject) {
						// 이동 취소
						if (_selectedBgObject is BgTileObject && 
							!(_selectedBgObject is BgObstacle) && !(_selectedBgObject is BgTomb)) {
							CreateUndoDataForSelectOrDeselectObject(_selectedBgObject as BgTileObject, null, false, true);
						}

						QuitSelectMoveMode();
					} else {
						if (_selectedBgObject is BgTileObject && 
							!(_selectedBgObject is BgObstacle) && !(_selectedBgObject is BgTomb)) {
							CreateUndoDataForSelectOrDeselectObject(_selectedBgObject as BgTileObject, null, false, true);
						}

						QuitSelectMoveMode();
						_lastSelectedMoveBgObject = null;
					}
				}

				// Cleared after every single-object touch end that reaches this point.
				_isLastTilePlaceableTile = false;
			} else if (state == StateType.SELECT_MULTI_MOVE || state == StateType.SELECT_MULTI_MOVE_DRAG ||
				state == StateType.SELECT_MULTI_ROTATE) {
				if (isMovedEnded) {
					// A group drag is committed only if it actually moved and both placeability
					// checks pass. changed is true when the end tile differs from the start tile,
					// and the undo record stores the start tile as the old position.
					if (_didSelectMoved && state == StateType.SELECT_MULTI_MOVE_DRAG &&
						multiSelectableObjectGroup.isPlaceableInTempMoving &&
						multiSelectableObjectGroup.isPlaceable()) {

						bool changed = _selectBeginTileCoord.Equals(_lastSelectedMultiTileCoord) == false;
	                    multiSelectableObjectGroup.SetTileGridPosForGroup(_lastSelectedMultiTileCoord, true, true, changed);
	                    CreateUndoDataForMovingMultiBg(_selectBeginTileCoord, true, true);

						multiSelectableObjectGroup.SetLastPlaceableCoord();
						UnityEngine.Vector3 arrowCenterPos = new UnityEngine.Vector3(multiSelectableObjectGroup.GetMultiSelectRect().x, 
				                                                             0f, 
				                                                             -multiSelectableObjectGroup.GetMultiSelectRect().y);
						_selectArrowController.SetGuideArrowPos(arrowCenterPos + QuarterMapSubController.QUATER_CAMERA_POS * 1f, true);

						_didSelectMoved = false;
					}

					// Any group touch that ends with movement leaves the group selected in
					// SELECT_MULTI_MOVE.
					state = StateType.SELECT_MULTI_MOVE;
				} else {
					// A tap without movement ends group mode: a placeable layout is kept where the
					// standard object sits, while an illegal one is rolled back in BUILD or undone
					// in EDIT. EDIT records the deselection using the first and last selected
					// objects.
					if (multiSelectableObjectGroup.isPlaceableInTempMoving) {
						if (state == StateType.SELECT_MULTI_MOVE ||
							state == StateType.SELECT_MULTI_MOVE_DRAG ||
							state == StateType.SELECT_MULTI_ROTATE) {
							// 배치 유지
							BgTileObject firstTileObject = multiSelectableObjectGroup.standardSelectableObject.bgObject as BgTileObject;
							multiSelectableObjectGroup.SetTileGridPosForGroup(firstTileObject.tileCoord, false, true, true, false);
							multiSelectableObjectGroup.SetLastPlaceableCoord();
							
			                if (currentControllerType ==  ControllerType.EDIT) {
			                    List<BgObject> bgObjects = _multiSelectableObjectGroup.GetSelectedBgObjectsList();
			                    CreateUndoDataForSelectOrDeselectObject(bgObjects.ElementAt(0) as BgTileObject,
			                                                            bgObjects.ElementAt(bgObjects.Count - 1) as BgTileObject, false, true);
			                }
						}
					} else {
						if (currentControllerType ==  ControllerType.BUILD) {
							multiSelectableObjectGroup.RollbackTileGridPos(true);
						} else if (currentControllerType ==  ControllerType.EDIT) {
			                ForceUndo();

							List<BgObject> bgObjects = _multiSelectableObjectGroup.GetSelectedBgObjectsList();
							CreateUndoDataForSelectOrDeselectObject(bgObjects.ElementAt(0) as BgTileObject,
			                                                        bgObjects.ElementAt(bgObjects.Count - 1) as BgTileObject, false, true);
						}
					}

					UnityEngine.Vector3 arrowCenterPos = new UnityEngine.Vector3(multiSelectableObjectGroup.GetMultiSelectRect().x, 
			                                                             0f, 
			                                                             -multiSelectableObjectGroup.GetMultiSelectRect().y);
					_selectArrowController.SetGuideArrowPos(arrowCenterPos + QuarterMapSubController.QUATER_CAMERA_POS * 1f, true);

					_oldSelectedMoveBgObjectHitPos = fingerInput.currentRayhitPosition;
					_lastSelectedMoveBgObject = null;
					// Passing true forces a full exit to NORMAL, so the recursive call below
					// handles this same tap as a NORMAL touch; `didSaveLastState` is already
					// false, so nothing is restored again.
					QuitSelectMultiMoveMode(true);
					OnTouchEnded(selectedBgObject, isMovedEnded, fingerInput);
				}
			}
		}
		
		public void OnTouchPressurePressed(BgObject selectedBgObject, FingerInput fingerInput)
		{ }

		/// <summary>
		/// Coroutine that waits for the loading display to activate, clears all timers, and sends
		/// the visit request; the switch happens later in DidOnClickFriendVisit.
		/// </summary>
		public IEnumerator OnClickFriendVisit(long friendUid)
		{
			yield return StartCoroutine(NguiController.instance.ActivateLoadingHud(
				NguiController.LoadingType.BUILD, 0, true));

			TimerManager.instance.Clear();
			
			NetworkManager.instance.RequestFriendVisit(friendUid, DidOnClickFriendVisit);
		}
		
		private void DidOnClickFriendVisit(ServerErrorType errorType, object friendPlayerDataDic)
		{
			// Any server error returns without leaving the current mode.
			if (errorType != ServerErrorType.NONE) {
				return;
			}

			// The friend's data is passed under the key FRIEND_PLAYER_DATA, and the controller
			// then exits into VISIT mode with it.
			Dictionary<string, object> argument = new Dictionary<string, object>();
			argument.Add("FRIEND_PLAYER_DATA", friendPlayerDataDic);
			Exit(Main.GameModeType.VISIT, argument);
		}
	}
}
