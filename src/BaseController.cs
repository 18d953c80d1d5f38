/*
 * Turns touch input into selecting, dragging and placing background objects on a tile grid, and
 * builds and tears down the scene pieces that go with a map (scenery, cloud cover, effects, audio,
 * heroes). OnTouchBegan, OnTouchMoved and OnTouchEnded drive the StateType machine: a tap or a
 * held touch in NORMAL enters single-object SELECT_MOVE, a drag moves a temporary guide position,
 * and release commits it and reselects the object. Tapping a connected object of the same type
 * switches to group move or rotate through the shared BgMultiSelectableObject. Fields such as
 * _selectedBgObject, _bgGuideTileCoord, _isPlaceableBgGuide and _didSelectMoved carry state from
 * one callback to the next. Subclasses supply Init, Deactivate and Exit, and may override the undo
 * hooks, which do nothing here.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using Player;
using Player.Bg;
using Player.Bg.Interface;
using Player.Hero;
using Player.Hero.FSM;

using JWWW;

/// <summary>
/// Derived controllers must implement Init, Deactivate and Exit. The protected virtual undo hooks
/// are empty here, so undo history is only recorded where a subclass overrides them.
/// </summary>
public abstract class BaseController : MonoBehaviour
{
    //////////////////////////////////////////////////////////////////////////
    // constant
    //////////////////////////////////////////////////////////////////////////

    public enum StateType
    {
        /// <summary>
        /// Nothing is held for moving. A tap selects an object, and a touch held over 0.5 s on a
        /// movable tile jumps straight to SELECT_MOVE_DRAG.
        /// </summary>
        NORMAL,
        /// <summary>
        /// Both TRY_PRODUCT states are handled here only by QuitSelectMoveMode, which routes them
        /// to the virtual QuitTryProduct.
        /// </summary>
        TRY_PRODUCT,
        TRY_PRODUCT_DRAG,
        /// <summary>
        /// One object is selected and its guide is shown, but no drag is running; a touch that
        /// begins inside the enlarged guide rect promotes this to SELECT_MOVE_DRAG.
        /// </summary>
        SELECT_MOVE,
        /// <summary>
        /// The finger is dragging the selected object; each move recomputes the guide tile and
        /// calls MoveTemp.
        /// </summary>
        SELECT_MOVE_DRAG,
        /// <summary>
        /// A group of connected multi-selectable objects is selected; entered only through
        /// CheckMultiSelectionMode.
        /// </summary>
        SELECT_MULTI_MOVE,
        /// <summary>
        /// The group follows the finger tile by tile through MoveTempTileGridPosForGroup.
        /// </summary>
        SELECT_MULTI_MOVE_DRAG,
        /// <summary>
        /// Set by RotateMultipleObject; the touch handlers treat it like the other group states.
        /// </summary>
        SELECT_MULTI_ROTATE,
    }

    /// <summary>
    /// BUILD allows touch actions such as collecting and logs moves to the server; EDIT records
    /// undo data for moves; GUILD allows moving only when guildData.isMyGuild is true.
    /// </summary>
    public enum ControllerType
    {
        BUILD,EDIT,  GUILD
    }

    //////////////////////////////////////////////////////////////////////////
    // variable
    //////////////////////////////////////////////////////////////////////////

    // component ref
    protected TouchController _touchController;
    /// <summary>
    /// Every group state reads this without a null check, so it must be assigned before
    /// CheckMultiSelectionMode can succeed.
    /// </summary>
    protected BgMultiSelectableObject _multiSelectableObjectGroup;
    /// <summary>
    /// The single-object paths allow this to be null, but the group and rotate paths call it
    /// directly, so it must be set before those states are entered.
    /// </summary>
    protected SelectArrowController _selectArrowController;
    /// <summary>
    /// Set when a second finger interrupts a drag; OnTouchEnded then restores lastState before
    /// handling the release, so the release is treated as the end of that drag.
    /// </summary>
    protected bool didSaveLastState = false;

    // temp variable
    protected float _buttonHoldingTime = 0.0f;
    /// <summary>
    /// Tile coordinate of the temporary (guide) position of the object being moved; on quit it is
    /// committed through SetTileGridPos only if _isPlaceableBgGuide is true.
    /// </summary>
    protected IntVector2 _bgGuideTileCoord;
    /// <summary>
    /// Becomes true once a drag has changed the guide tile during the current touch; cleared at
    /// every touch begin, so a release without it counts as a tap.
    /// </summary>
    protected bool _didSelectMoved = false;
    /// <summary>
    /// Tile under the finger (minus the stored offset) when a group drag began; compared with
    /// _lastSelectedMultiTileCoord to tell a real move and passed as the old position to the undo
    /// hook.
    /// </summary>
    protected IntVector2 _selectBeginTileCoord;
    /// <summary>
    /// Last tile the group was moved to; repeated moves onto the same tile skip
    /// MoveTempTileGridPosForGroup.
    /// </summary>
    protected IntVector2 _lastSelectedMultiTileCoord;
    protected bool _isInitialized = false;
    protected bool _showReloadingPopup = false;
    public Shader guideGoShaderAtSelectMoveMode;
    /// <summary>
    /// Holds the result of the latest MoveTemp; starts true, so a selection that never moved counts
    /// as placeable.
    /// </summary>
    protected bool _isPlaceableBgGuide = true;
    /// <summary>
    /// Remembers whether the most recent group rotation landed in a placeable spot.
    /// </summary>
    protected bool _isCurrectRotationBefore = true;

    //////////////////////////////////////////////////////////////////////////
    // prefab variable
    //////////////////////////////////////////////////////////////////////////

    [GameObjectWeakRef]
    public string sceneryResourcePath;
    
    /// <summary>
    /// CreateBgIslandCoverCloud takes its path as a parameter, so a subclass chooses between this
    /// normal cloud and the guild cloud below.
    /// </summary>
    [GameObjectWeakRef]
    public string bgIslandCoverCloudNormalResourcePath;

    /// <summary>
    /// Guild counterpart of the cover cloud path above.
    /// </summary>
    [GameObjectWeakRef]
    public string BgIslandCoverCloudGuildResourcePath;

    /// <summary>
    /// Loaded by CreateJEffect; if the prefab is missing, _compJEffect stays unset.
    /// </summary>
    [GameObjectWeakRef]
    public string jEffectResourcePath;

    /// <summary>
    /// Loaded by CreateAudioController; a missing resource means no audio controller object is
    /// created.
    /// </summary>
    [GameObjectWeakRef]
    public string audioResourcePath;

    //////////////////////////////////////////////////////////////////////////
    // internal variable
    //////////////////////////////////////////////////////////////////////////

    protected GameObject _sceneryGo;
    /// <summary>
    /// Owned by CreateBgIslandCoverCloud and DestroyBgIslandCoverCloud.
    /// </summary>
    protected GameObject _bgIslandCoverCloudGo;
    /// <summary>
    /// The JEffect component on the instance that CreateJEffect made; DestroyJEffect destroys that
    /// component's whole game object.
    /// </summary>
    protected JEffect _compJEffect;
    /// <summary>
    /// Instance from CreateAudioController; DestroyAudioController stops all audio before
    /// destroying it.
    /// </summary>
    protected GameObject _audioControllerGo;
    protected BgObject _selectedBgObject; // valid at acting moving BgObject
    /// <summary>
    /// World ray-hit point at touch begin; its x and negated z are tested against the touch rect in
    /// tile space.
    /// </summary>
    protected Vector3 _oldSelectedMoveBgObjectHitPos;
    /// <summary>
    /// Offset from the finger's hit point to the centre of the guide tile (x + 0.5, -y - 0.5).
    /// Subtracting it during a drag keeps the object from jumping so its centre sits under the
    /// finger.
    /// </summary>
    protected Vector3 _offsetSelectedMoveBgObject;
    /// <summary>
    /// For multi-selectable drags, tells whether the previous guide tile was placeable and so was
    /// written into the grid; reset at the end of each single-object release.
    /// </summary>
    protected bool _isLastTilePlaceableTile;
    /// <summary>
    /// Last object whose single selection was quit; used later to rearrange the neighbours of a
    /// multi-selectable object after another object is chosen.
    /// </summary>
    protected BgTileObject _lastSelectedMoveBgObject;
    /// <summary>
    /// Hero parented to a hero temple while that temple is being moved; cleared by
    /// MoveGuideToHeroTemple.
    /// </summary>
    protected HeroObject _templeHeroObject;
    /// <summary>
    /// Set in OnTouchEnded when a release commits a new tile coordinate, together with the old and
    /// new coordinates below; QuitSelectOneObjectMoveMode reads all three and then clears this
    /// flag.
    /// </summary>
    protected bool _isSomethingMoved = false;
    protected IntVector2 _movedNewTileCoord;
    protected IntVector2 _movedOldTileCoord;

    //////////////////////////////////////////////////////////////////////////
    // property
    //////////////////////////////////////////////////////////////////////////

    public PlayerData myPlayerData { get; protected set; }
    /// <summary>
    /// Public setter: other code can change the mode directly, which skips the quit logic that
    /// restores tiles.
    /// </summary>
    public StateType state { get; set; }
    public ControllerType currentControllerType { get; set; }
    public BgMultiSelectableObject multiSelectableObjectGroup { get { return _multiSelectableObjectGroup; } set { _multiSelectableObjectGroup = value; } }
    public SelectArrowController selectArrowController { get { return _selectArrowController; } set { _selectArrowController = value; } }
    
    /// <summary>
    /// State saved when a second finger downgrades a drag; only meaningful while didSaveLastState
    /// is true.
    /// </summary>
    public StateType lastState { get; set; }
    public bool showReloadingPopup { get { return _showReloadingPopup; } }
    /// <summary>
    /// Read-only view of _selectedBgObject, which is set while touching in NORMAL and while an
    /// object is selected for moving.
    /// </summary>
    public BgObject selectedMoveBgObject { get { return _selectedBgObject; } private set { _selectedBgObject = value; } }
    /// <summary>
    /// Set by OpenBgMenu and left unchanged by CloseBgMenu, so it keeps the last object whose menu
    /// was opened.
    /// </summary>
    public BgObject selectedUIbgObject { get; protected set; }

    //////////////////////////////////////////////////////////////////////////
    // abstract
    //////////////////////////////////////////////////////////////////////////

    public abstract void Init();
    public abstract void Deactivate();
    /// <summary>
    /// DidOnClickFriendVisit calls this with VISIT and a dictionary holding the friend's player
    /// data.
    /// </summary>
    public abstract void Exit(Main.GameModeType mode, object argument);

    //////////////////////////////////////////////////////////////////////////
    // private - common method
    //////////////////////////////////////////////////////////////////////////

    protected void PlayPlaceEffectAndSound(List<BgObject> targetBgs)
    {
        // Plays one drop-ring effect per object at its centre point, shifted by QUATER_CAMERA_POS.
        foreach(BgObject targetBg in targetBgs)
        {
            JEffect.instance.Play("Bg_DropRing", targetBg.compBgObject.centerPoint + QuarterMapSubController.QUATER_CAMERA_POS, Quaternion.Euler(0, 0, 0), new Vector3(1.0f, 1.0f, 1.0f));
        }
        // With an empty list neither effects nor sound play; otherwise the sound plays once
        // however many objects there are.
        if (Settings.instance.sound && AudioController.IsValidAudioID("BgPlace") && targetBgs.Count > 0)
        {
            // 하나의 사운드만 내도록. 여러건이면 폭음이 되어버림
            AudioController.Play("BgPlace");
        }
    }

    /// <summary>
    /// Checks the neighbours above, to the right and below, in that order; the first one with the
    /// same bgType picks the direction, and the coordinate steps by tileSize away from it. Example:
    /// (10,10), tileSize 2, with a matching tile at (10,9) gives (10,12). If no neighbour matches,
    /// x grows by tileSize.
    /// </summary>
    protected IntVector2 FindNextBgObjectCoord(IntVector2 tileCoord, BgType bgType, int tileSize)
    {
        // 반시계방향으로 탐색
        BgTileObject upper = myPlayerData.bgData.GetTile(tileCoord.x, tileCoord.y - 1);
        BgTileObject right = myPlayerData.bgData.GetTile(tileCoord.x + 1, tileCoord.y);
        BgTileObject down = myPlayerData.bgData.GetTile(tileCoord.x, tileCoord.y + 1);

        if (upper != null && upper.bgType == bgType)
        {
            // Each bound check looks only one tile ahead of the current coordinate, whatever
            // tileSize is.
            if (tileCoord.y + 1 < 42)
                tileCoord.y += tileSize;
        }
        else if (right != null && right.bgType == bgType)
        {
            if (tileCoord.x - 1 > 1)
                tileCoord.x -= tileSize;
        }
        else if (down != null && down.bgType == bgType)
        {
            if (tileCoord.y - 1 > 1)
                tileCoord.y -= tileSize;
        }
        else
        {
            // UpperLeft
            if (tileCoord.x + 1 < 42)
                tileCoord.x += tileSize;
        }

        return tileCoord;
    }

    // call by touch & longpress
    protected void EnterSelectMoveMode(BgObject selectedMoveBgObject_)
    {
        // Null input or screenshot mode returns without touching state. Otherwise state becomes
        // SELECT_MOVE; callers such as the long-press path then raise it to SELECT_MOVE_DRAG.
        if (selectedMoveBgObject_ == null)
            return;

        // screenshotMode if
        if (Main.instance.screenshotMode)
            return;
        
        state = StateType.SELECT_MOVE;
        // Must be set before MoveHeroTempleToGuide, which reads _selectedBgObject to find the
        // temple.
        _selectedBgObject = selectedMoveBgObject_;
        if (selectedMoveBgObject_ is BgTileObject)
        {
            BgTileObject bgTileObject = selectedMoveBgObject_ as BgTileObject;
            // CreateGuideGo reads the object's current transform position to compute
            // _bgGuideTileCoord, so the guide starts where the object stands.
            bgTileObject.MakeMovable();

            // so here we create temp bg
            CreateGuideGo(bgTileObject);
            MoveHeroTempleToGuide();

            // Forcing placeable here means QuitSelectOneObjectMoveMode commits the guide
            // coordinate instead of rolling it back for these objects.
            if ((bgTileObject is IBgUnMovable) == true
                && selectedMoveBgObject_.bgProductTable.level == -1) // Temple이나 유닛 생산Bg는 무조건 배치가능한 위치로..
                _isPlaceableBgGuide = true;

            // The cell is cleared, the 3x3 neighbourhood is rearranged as if the object were
            // absent, and then the object is written back and arranged on its initial tile.
            if (bgTileObject != null && (bgTileObject is IBgMultiSelectable) == true)
            {
                // Switch off Gate
                myPlayerData.bgData.SetTile(bgTileObject.tileCoord.x, bgTileObject.tileCoord.y, null);
                ArrangeAroundGo(new IntVector2[] { bgTileObject.tileCoord });
                myPlayerData.bgData.SetTile(bgTileObject.tileCoord.x, bgTileObject.tileCoord.y, bgTileObject);
                (bgTileObject as IBgMultiSelectable).ArrangeToInitialTile();
            }
        }
        else if (selectedMoveBgObject_ is BgExternalObject)
        {
            // External objects only play a touch animation, and only in BUILD or GUILD; they get
            // no guide or temple handling.
            if (currentControllerType == ControllerType.BUILD
                || currentControllerType == ControllerType.GUILD)
            {
                BgExternalObject bgExternalObject = selectedMoveBgObject_ as BgExternalObject;
                bgExternalObject.compBgExternalObject.PlayTouchAnimation();
            }
        }

        // sound
        string audioID = selectedMoveBgObject_.bgProductTable.bgSelectAudio;
        // The selection sound depends on the object's product table and plays only when sound is
        // on and the audio ID exists.
        if (Settings.instance.sound && AudioController.IsValidAudioID(audioID))
        {
            AudioController.Play(audioID);
        }

        // OpenBgMenu first closes any open menu, so a new selection replaces the previous menu.
        OpenBgMenu(selectedMoveBgObject_);
    }

    //영역 가로세로 1씩 증가
    protected Rect GetLargeTouchRect(Rect originalRect)
    {
        // Example: Rect(5,7,2,2) becomes Rect(4,6,4,4), a one-tile margin on every side.
        Rect intRect = new Rect(originalRect.x - 1, originalRect.y - 1, originalRect.width + 2, originalRect.height + 2);
        return intRect;
    }


    public void QuitSelectMoveMode()
    {
        // NORMAL falls through every case and does nothing.
        switch (state)
        {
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

    public void QuitSelectOneObjectMoveMode()
    {
        // State goes back to NORMAL first, so even with no selected object the controller leaves
        // move mode.
        state = StateType.NORMAL;
        
        // BgObject가 없으면 바로 리턴합니다.
        if (_selectedBgObject == null)
            return;

        if (_selectedBgObject is BgTileObject)
        {
            BgTileObject bgTileObject = _selectedBgObject as BgTileObject;
            // A placeable guide is committed to the grid position; otherwise the object returns to
            // where it was before the drag.
            if ( _isPlaceableBgGuide)
                bgTileObject.SetTileGridPos(_bgGuideTileCoord);
            else
                bgTileObject.RollbackGridPos();

            // Detaches any hero that was carried along with a moving temple.
            MoveGuideToHeroTemple();

            // 화살표가 있다면 화살표는 없애도록.
            if (_selectArrowController != null)
                _selectArrowController.HideGuideArrow();


            
            
            // Set by a committed release in OnTouchEnded. Both the old and new neighbourhoods are
            // rearranged so the tiles next to both places update, then builder state is refreshed
            // for the moved object.
            if (_isSomethingMoved == true)
            {
                bgTileObject.tileCoord = _movedNewTileCoord;

                if ((bgTileObject is IBgMultiSelectable) == true)
                    (bgTileObject as IBgMultiSelectable).ArrangeByTileCoordinate(bgTileObject.tileCoord);
                
                ArrangeAroundGo(new IntVector2 [] { _movedOldTileCoord, _movedNewTileCoord });
                myPlayerData.bgData.RefreshBuildersState(bgTileObject);
                _isSomethingMoved = false;
            }
            else
            {
                // No move happened: the object is written back into every cell of its tileSize by
                // tileSize area, since a drag may have cleared its cell.
                if ((bgTileObject is IBgMultiSelectable) == true)
                    (bgTileObject as IBgMultiSelectable).ArrangeByTileCoordinate(bgTileObject.tileCoord);

                // Switch On Gate
                myPlayerData.bgData.SetAreaTile((int)(bgTileObject.tileCoord.x), (int)(bgTileObject.tileCoord.y), bgTileObject.tileSize, bgTileObject.tileSize, bgTileObject);
                ArrangeAroundGo(new IntVector2[] { bgTileObject.tileCoord });
            }

            // Remembered so the next selection in OnTouchEnded can rearrange this object's
            // neighbours.
            _lastSelectedMoveBgObject = bgTileObject;
        }
        // Cleared for every object type, and the menu closes on every path after the null check.
        _selectedBgObject = null;
        CloseBgMenu();
    }

    public void QuitSelectMultiMoveMode()
    {
        // An unplaceable temporary group position is rolled back before leaving the mode, so the
        // group never stays where it cannot be placed.
        if (multiSelectableObjectGroup.isPlaceableInTempMoving == false)
        {
            _multiSelectableObjectGroup.RollbackTileGridPos(true);
        }

        state = StateType.NORMAL;
        _selectArrowController.HideGuideArrow();
        multiSelectableObjectGroup.QuitSelectMultiMoveMode();
        CloseBgMenu();
    }

    /// <summary>
    /// Needs the same bgType, multi-select active on both objects, and a connection between them;
    /// the connection search runs first and its result is combined with hasMultiSelectedObject. On
    /// success, the current single selection is quit (QuitSelectMoveMode still sees SELECT_MOVE),
    /// the state becomes SELECT_MULTI_MOVE and true is returned. On false, the state is left
    /// unchanged.
    /// </summary>
    protected virtual bool CheckMultiSelectionMode(BgTileObject oldTileObject, BgTileObject newTileObject)
    {
        //같은 Type이고 만능조합이 가능하다면
        if (newTileObject.bgType == oldTileObject.bgType && newTileObject.bgMultiSelectableObject.isActiveMultiSelect && oldTileObject.bgMultiSelectableObject.isActiveMultiSelect)
        {
            bool isConnected = multiSelectableObjectGroup.FindConnectedSelectableObjects(oldTileObject.bgMultiSelectableObject, newTileObject.bgMultiSelectableObject);
            if (multiSelectableObjectGroup.hasMultiSelectedObject && isConnected)
            {
                QuitSelectMoveMode();
                state = StateType.SELECT_MULTI_MOVE;
                OpenBgMenu(newTileObject);
                multiSelectableObjectGroup.SelectMultoMoveMode();
                multiSelectableObjectGroup.SetLastPlaceableCoord();


                // The arrow rect has the group's size at the origin; the group's position goes in
                // as a separate offset, with tile y negated into world z.
                Rect tempRect = new Rect(0, 0, multiSelectableObjectGroup.GetMultiSelectRect().width, multiSelectableObjectGroup.GetMultiSelectRect().height);
                Vector3 offsetPos = new Vector3(multiSelectableObjectGroup.GetMultiSelectRect().x, 0, -multiSelectableObjectGroup.GetMultiSelectRect().y);

                _selectArrowController.ShowGuideArrow(null, offsetPos + QuarterMapSubController.QUATER_CAMERA_POS * 1f, tempRect, -1, true);
                _selectArrowController.SetColorFloorSelectedTiles(true);

                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Each coordinate rearranges itself and its eight neighbours, nine ArrangeTile calls each. Two
    /// coordinates give 18 calls, and cells in overlapping neighbourhoods are arranged twice.
    /// </summary>
    public void ArrangeAroundGo(params IntVector2[] tileCoords)
    {
        for (int i = 0; i < tileCoords.Length; i++)
        {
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
    /// Empty cells and objects without a CompBgObject are skipped.
    /// </summary>
    private void ArrangeTile(int x, int y)
    {
        BgTileObject bg = myPlayerData.bgData.GetTile(x, y);
        if (bg != null)
        {
            CompBgObject compBgObject = bg.compBgObject;
            if (compBgObject != null)
            {
                compBgObject.Arrange();
            }
        }
    }


    /// <summary>
    /// Only tile objects with a component get a guide. The guide coordinate comes from the object's
    /// current world position using its tileSize.
    /// </summary>
    protected void CreateGuideGo(BgObject selectedMoveBgObject)
    {
        if (selectedMoveBgObject is BgTileObject && selectedMoveBgObject.compBgObject != null) // bgObstacle인 경우도 포함함
        {
            Vector3 pos = selectedMoveBgObject.compBgObject.transform.position;
            int tileSize = selectedMoveBgObject.bgResourceTable.tileSize;

            IntVector2 bgGuideTileCoord = Main.instance.quarterMapSubController.ConvertToTileCoord(pos, tileSize, 2);
            _bgGuideTileCoord = bgGuideTileCoord;

            // tutorial이 끝난 이후에만 화살표가 보이게 처리합니다.
            if(_selectArrowController != null && selectedMoveBgObject.bgProductTable.level != -1 && Main.instance.gameMode != Main.GameModeType.GUILD && Main.instance.gameMode != Main.GameModeType.GUILD_FORT && Main.instance.gameMode != Main.GameModeType.VISIT)
            {    if (state == StateType.SELECT_MULTI_MOVE)
                {   Rect tempRect = new Rect(0, 0, multiSelectableObjectGroup.GetMultiSelectRect().width, multiSelectableObjectGroup.GetMultiSelectRect().height);
                    // In group mode the arrow gets no object and size -1 and uses the group's
                    // width and height; the single branch uses a square of tileSize.
                    _selectArrowController.ShowGuideArrow(null,pos + QuarterMapSubController.QUATER_CAMERA_POS * 1f, tempRect, -1, false);

                }
                else
                {   Rect tempRect = new Rect(0, 0, ((selectedMoveBgObject as BgTileObject).bgResourceTable.tileSize), ((selectedMoveBgObject as BgTileObject).bgResourceTable.tileSize));
                    _selectArrowController.ShowGuideArrow(selectedMoveBgObject, pos + QuarterMapSubController.QUATER_CAMERA_POS * 1f, tempRect, tileSize, false);
                }
                
            }
            else
            {
                // Fallback feedback: plays the scale curve on the object's centre object.
                JTransform_ScaleCurve playTouchAni = selectedMoveBgObject.compBgObject.centerGo.GetComponent<JTransform_ScaleCurve>();
                playTouchAni.Play();
            }
        }
    }

    /// <summary>
    /// Only in a group state, re-derives the guide tile from the group's standard object; in any
    /// other state it does nothing.
    /// </summary>
    protected void CheckBgGuideTileCoordForMultiBg()
    {
        if (state == StateType.SELECT_MULTI_MOVE || state == StateType.SELECT_MULTI_MOVE_DRAG || state == StateType.SELECT_MULTI_ROTATE)
        {
            Vector3 pos = _multiSelectableObjectGroup.standardSelectableObject.bgObject.compBgObject.transform.position;
            int tileSize = _multiSelectableObjectGroup.standardSelectableObject.bgObject.bgResourceTable.tileSize;
            _bgGuideTileCoord = Main.instance.quarterMapSubController.ConvertToTileCoord(pos, tileSize, 2);
        }
    }

    /// <summary>
    /// Enters the rotate state, hides the arrow, rotates the group and shows the arrow again over
    /// the new bounds, with the floor colour set by whether the temporary placement is valid.
    /// </summary>
    public void RotateMultipleObject(bool fromUndo)
    {
        state = StateType.SELECT_MULTI_ROTATE;
        _selectArrowController.HideGuideArrow();
        bool isPlaceableRotation = _multiSelectableObjectGroup.RotateTileGridPosForGroup(fromUndo);

        Vector3 offsetPos = new Vector3(multiSelectableObjectGroup.GetMultiSelectRect().x, 0, -multiSelectableObjectGroup.GetMultiSelectRect().y);
        Rect tempRect = new Rect(0, 0, _multiSelectableObjectGroup.GetMultiSelectRect().width, _multiSelectableObjectGroup.GetMultiSelectRect().height);

        _selectArrowController.ShowGuideArrow(null,offsetPos + QuarterMapSubController.QUATER_CAMERA_POS * 1f, tempRect, -1, false);

        _selectArrowController.SetColorFloorSelectedTiles(_multiSelectableObjectGroup.isPlaceableInTempMoving);

        // A user rotation records undo data using the first listed object's coordinate; a rotation
        // replayed from undo records nothing and only re-syncs _bgGuideTileCoord.
        if(fromUndo == false)
        {
            // ElementAt(0) needs a non-empty group list.
            BgTileObject bg = _multiSelectableObjectGroup.bgMultiSelectableObjectList.ElementAt(0).bgObject as BgTileObject;
            CreateUndoDataForRotatingMultiBg(bg.tileCoord, isPlaceableRotation, true);
        }
        else
        {
            CheckBgGuideTileCoordForMultiBg();
        }

        // Stores the placeability that RotateTileGridPosForGroup returned, not the floor-colour
        // flag used above.
        _isCurrectRotationBefore = isPlaceableRotation;
    }

    public void RollbackMultipleObject()
    {
        // Moves the group back and redraws the arrow; it changes neither state nor floor colour.
        _multiSelectableObjectGroup.RollbackTileGridPos(true);

        Vector3 offsetPos = new Vector3(_multiSelectableObjectGroup.GetMultiSelectRect().x, 0, -multiSelectableObjectGroup.GetMultiSelectRect().y);
        Rect tempRect = new Rect(0, 0, _multiSelectableObjectGroup.GetMultiSelectRect().width, _multiSelectableObjectGroup.GetMultiSelectRect().height);

        _selectArrowController.ShowGuideArrow(null, offsetPos + QuarterMapSubController.QUATER_CAMERA_POS * 1f, tempRect, -1, false);
    }


    //overide each controller
    protected virtual void CreateUndoDataForSelectOrDeselectObject(BgTileObject firstBg, BgTileObject lastBg, bool isSelect, bool createUndoData)
    {
    }
    protected virtual void CreateUndoDataForMovingOneBg(BgTileObject bg, IntVector2 oldPos, bool placeablePosition, bool createUndoData)
    {
    }
    protected virtual void CreateUndoDataForMovingMultiBg(IntVector2 oldPos, bool placeablePosition, bool createUndoData)
    {
    }
    protected virtual void CreateUndoDataForRotatingMultiBg(IntVector2 oldPos, bool placeablePosition, bool createUndoData)
    {

    }
    /// <summary>
    /// EDIT releases of an unplaceable group call this before recording the deselect.
    /// </summary>
    protected virtual void ForceUndo()
    {
    }

    /// <summary>
    /// The only handler for the TRY_PRODUCT states; it does nothing unless a subclass overrides it.
    /// </summary>
    public virtual void QuitTryProduct()
    {
    }

    /// <summary>
    /// Closing first keeps one menu open at a time; selectedUIbgObject follows the newest menu.
    /// </summary>
    public virtual void OpenBgMenu(BgObject bgObject)
    {
        CloseBgMenu();
        NguiController.instance.bgMenuUi.OpenBgMenu(bgObject);
        selectedUIbgObject = bgObject;
    }

    public virtual void CloseBgMenu()
    {
        NguiController.instance.bgMenuUi.CloseBgMenu();
    }

    //////////////////////////////////////////////////////////////////////////
    // private - create / destroy game object method
    //////////////////////////////////////////////////////////////////////////
    protected void CreateScenery()
    {
        // The scenery prefab is placed at (22, 0, -22) moved back by 35 times QUATER_CAMERA_POS.
        _sceneryGo = MonoBehaviour.Instantiate(ResourceManager.instance.LoadResource<GameObject>(sceneryResourcePath),new Vector3(22f,  0, -22f) - QuarterMapSubController.QUATER_CAMERA_POS * 35f , Quaternion.Euler(0, 0, 0)) as GameObject;

        // Each moving plane gets the camera's orthographic size range and the camera itself before
        // UpdateScale, so the scale is computed from those values.
        Effect_MovingPlaneForOrthoCamera[] effect_MovingPlaneForOrthoCameras = _sceneryGo.GetComponentsInChildren<Effect_MovingPlaneForOrthoCamera>();
        foreach(Effect_MovingPlaneForOrthoCamera effect in effect_MovingPlaneForOrthoCameras)
        {
            effect.minOrthographicSize = Main.instance.quarterMapSubController.orthographicSizeMin;
            effect.maxOrthographicSize = Main.instance.quarterMapSubController.orthographicSizeMax;

            effect.lookAtCamera = Main.instance.quarterMapSubController.quarterMapCamera;
            effect.UpdateScale();
        }
    }

    /// <summary>
    /// Drops the reference after destroying, so a later CreateScenery starts fresh.
    /// </summary>
    protected void DestroyScenery()
    {
        GameObject shadowPlane = _sceneryGo;
        MonoBehaviour.Destroy(shadowPlane);
        _sceneryGo = null;
    }

    /// <summary>
    /// Virtual so subclasses can build extra objects; objects are created where their data places
    /// them.
    /// </summary>
    protected virtual void CreateAllBgObjectGo()
    {
        // 건물은 자기가 배치되어있는 곳에 생성
        myPlayerData.bgData.CreateAllBgObjectGo();
    }

    protected virtual void DestroyAllBgObjectGo()
    {
        // The path graph is cleared after the objects are destroyed.
        myPlayerData.bgData.DestroyAllBgObjectGo();

        // Path Graph Destroy
        Main.instance.quarterMapSubController.pathFinder.ClearPath();
    }

    protected virtual void CreateAudioController()
    {
        // If the resource is missing, the method returns early and _audioControllerGo keeps
        // whatever it held before.
        GameObject audioControllerResource = ResourceManager.instance.LoadResource<GameObject>(audioResourcePath);
        if (audioControllerResource == null)
            return;

        _audioControllerGo = MonoBehaviour.Instantiate(audioControllerResource) as GameObject;
    }

    protected virtual void DestroyAudioController()
    {
        // Audio stops whether or not an audio controller object exists.
        AudioController.StopAll();

        if (_audioControllerGo != null)
        {
            MonoBehaviour.Destroy(_audioControllerGo);
            _audioControllerGo = null;
        }
    }

    protected void CreateBgIslandCoverCloud(string cloudResourcePath)
    {
        // Same set-up as the scenery, but shifted forward by 4.4 times QUATER_CAMERA_POS instead
        // of back by 35.
        _bgIslandCoverCloudGo = MonoBehaviour.Instantiate(ResourceManager.instance.LoadResource<GameObject>(cloudResourcePath), new Vector3(22f, 0, -22f) + QuarterMapSubController.QUATER_CAMERA_POS * 4.4f, Quaternion.Euler(0, 0, 0)) as GameObject;

        Effect_MovingPlaneForOrthoCamera[] effect_MovingPlaneForOrthoCameras = _bgIslandCoverCloudGo.GetComponentsInChildren<Effect_MovingPlaneForOrthoCamera>();
        foreach (Effect_MovingPlaneForOrthoCamera effect in effect_MovingPlaneForOrthoCameras)
        {
            effect.minOrthographicSize = Main.instance.quarterMapSubController.orthographicSizeMin;
            effect.maxOrthographicSize = Main.instance.quarterMapSubController.orthographicSizeMax;

            effect.lookAtCamera = Main.instance.quarterMapSubController.quarterMapCamera;
            effect.UpdateScale();
        }
    }

    protected void DestroyBgIslandCoverCloud()
    {
        GameObject cloud = _bgIslandCoverCloudGo;
        MonoBehaviour.Destroy(cloud);
        _bgIslandCoverCloudGo = null;
    }

    protected void CreateJEffect()
    {
        GameObject prefab = ResourceManager.instance.LoadResource<GameObject>(jEffectResourcePath);
        // Uses Unity's object truth test, so a missing or destroyed prefab returns early.
        if (!prefab)
            return;

        GameObject go = MonoBehaviour.Instantiate(prefab) as GameObject;
        // Stays null if the instance has no JEffect component.
        _compJEffect = go.GetComponent<JEffect>();
    }

    protected void DestroyJEffect()
    {
        if (_compJEffect != null)
        {
            MonoBehaviour.Destroy(_compJEffect.gameObject);
            _compJEffect = null;
        }
    }

    /// <summary>
    /// Stops current audio and starts PeaceMusic if it exists. The BGM volume is applied only in
    /// that case, while the SFX volume is always applied from Settings.
    /// </summary>
    protected void PlayBackgroundMusic()
    {
        AudioController.StopAll(2f);

        if (AudioController.IsValidAudioID("PeaceMusic"))
        {
            AudioController.PlayMusic("PeaceMusic", 1f, 2f);
            AudioController.SetCategoryVolume("BGM", Settings.instance.musicVolume); // setting value	
        }

        AudioController.SetCategoryVolume("SFX", Settings.instance.soundVolume);
    }

    /// <summary>
    /// Only heroes with a non-empty temple ID get a game object, created at their temple's centre
    /// point; the temple reference is re-resolved from bgData each time.
    /// </summary>
    protected virtual void CreateHeroObjectGo()
    {
        IEnumerable<HeroObject> heroObjs = myPlayerData.heroData.heroObjects;
        if (heroObjs != null)
        {
            foreach (HeroObject heroObj in heroObjs)
            {
                if (heroObj.currentBgHeroTempleId != null && heroObj.currentBgHeroTempleId != String.Empty)
                {
                    heroObj.currentBgHeroTemple = myPlayerData.bgData.GetBgObject(heroObj.currentBgHeroTempleId) as BgHeroTemple;
                    heroObj.CreateHeroGo(heroObj.currentBgHeroTemple.compBgObject.centerPoint);
                }
            } 
        }
        else
        {
        }
    }

    /// <summary>
    /// Same rule for one hero: null input or an empty temple ID does nothing.
    /// </summary>
    protected virtual void CreateHeroObjectGo(HeroObject heroObject)
    {
        if (heroObject != null)
        {
            if (heroObject.currentBgHeroTempleId != null && heroObject.currentBgHeroTempleId != String.Empty)
            {
                heroObject.currentBgHeroTemple = myPlayerData.bgData.GetBgObject(heroObject.currentBgHeroTempleId) as BgHeroTemple;
                heroObject.CreateHeroGo(heroObject.currentBgHeroTemple.compBgObject.centerPoint);
            }
        }
        else
        {
        }
    }

    /// <summary>
    /// Destroys the game object of every hero, temple or not.
    /// </summary>
    protected virtual void DestroyHeroObjectGo()
    {
        foreach (HeroObject heroObject in myPlayerData.heroData.heroObjects)
        {
            heroObject.DestroyHeroGo();
        }
    }

    protected virtual void DestroyHeroObjectGo(HeroObject heroObject)
    {
        if (heroObject != null)
        {
            heroObject.DestroyHeroGo();
        }
    }

    /// <summary>
    /// Undoes MoveHeroTempleToGuide: the hero goes back to the scene root and its StayInTemple
    /// state stops waiting.
    /// </summary>
    protected virtual void MoveGuideToHeroTemple()
    {
        if (_templeHeroObject != null && _templeHeroObject.transformHero != null)
        {
            _templeHeroObject.transformHero.parent = null;

            if (_templeHeroObject.compHeroObject.fsm != null && _templeHeroObject.compHeroObject.fsm.GetState(HeroStateType.STAY_IN_TEMPLE) != null)
                (_templeHeroObject.compHeroObject.fsm.GetState(HeroStateType.STAY_IN_TEMPLE) as StayInTemple).isWait = false;                

            _templeHeroObject = null;
        }
    }

    /// <summary>
    /// Acts only when the selected object is a HEROTEMPLE with a component and has a hero.
    /// </summary>
    protected virtual void MoveHeroTempleToGuide()
    {
        if (_selectedBgObject == null
             || _selectedBgObject.compBgObject == null
             || _selectedBgObject.bgType != BgType.HEROTEMPLE)
            return;

        _templeHeroObject = Main.instance.myPlayerDataManager.playerData.heroData.GetHeroObjectInTempHero(_selectedBgObject.id);
        if (_templeHeroObject != null)
        {
            // The variable holds the full tileSize; the halving happens in localPosition, which
            // centres the hero on the footprint. Example: tileSize 3 gives a local position of
            // (1.5, 0.02, -1.5).
            float halfTileSize = _selectedBgObject.bgResourceTable.tileSize;

            if (_templeHeroObject.compHeroObject.fsm != null && _templeHeroObject.compHeroObject.fsm.GetState(HeroStateType.STAY_IN_TEMPLE) != null)
                (_templeHeroObject.compHeroObject.fsm.GetState(HeroStateType.STAY_IN_TEMPLE) as StayInTemple).isWait = true;

            if (_templeHeroObject.transformHero != null)
            {
                // Parenting to the temple makes the hero move with it while it is dragged; scale
                // 1.5 and a 180-degree yaw are applied for the carried pose.
                _templeHeroObject.transformHero.parent = _selectedBgObject.compBgObject.transform;
                _templeHeroObject.transformHero.localScale = new Vector3(1.5f, 1.5f, 1.5f);
                _templeHeroObject.transformHero.rotation = Quaternion.Euler(0, 180, 0);
                _templeHeroObject.transformHero.localPosition = new Vector3(halfTileSize / 2, 0.02f, -(halfTileSize / 2));
            }

            _templeHeroObject.compHeroObject.PlayAniAction();
        }
    }

    //////////////////////////////////////////////////////////////////////////
    // public
    //////////////////////////////////////////////////////////////////////////
    public void OnTouchBegan(BgObject selectedBgObject, JGUI.FingerInput fingerInput)
    {
        // A second finger turns a running drag back into its non-drag state and saves the old one
        // for OnTouchEnded. The blocks below still run, so a touch inside the rect can start a
        // drag again.
        if (JGUI.instance.fingerInputs.Count > 1) //Two fingers touch
        {
            if (state == StateType.SELECT_MOVE_DRAG)
            {
                lastState = state;
                state = StateType.SELECT_MOVE;
                didSaveLastState = true;
            }
            else if (state == StateType.SELECT_MULTI_MOVE_DRAG)
            {
                lastState = state;
                state = StateType.SELECT_MULTI_MOVE;
                didSaveLastState = true;
            }
        }

        // Resets the long-press timer. A touched object is remembered only if its game object is
        // active, so touching an inactive one keeps the earlier selection. Touching empty ground
        // clears the selection and closes an open menu.
        if (state == StateType.NORMAL)
        {
            _buttonHoldingTime = 0.0f;
            
            if (selectedBgObject != null)
            {
                if (selectedBgObject.compBgObject.gameObject.activeSelf == true)
                {
                    _selectedBgObject = selectedBgObject;
                }
            }
            else
            {
                _selectedBgObject = null;
                if (NguiController.instance.bgMenuUi.gameObject.activeSelf == true
                    && NguiController.instance.bgMenuUi.gameObject.activeSelf == true)
                    CloseBgMenu();
            }
        }

        // Example: guide (10,4) with tileSize 2 gives the rect (9,3,4,4) after enlarging. A hit at
        // (11.2, 0, -5.7) tests as (11.2, 5.7), which is inside, so a drag starts with offset
        // (0.7, 0, -1.2).
        if (state == StateType.SELECT_MOVE || state == StateType.SELECT_MOVE_DRAG)
        {
            _oldSelectedMoveBgObjectHitPos = fingerInput.currentRayhitPosition;

            // _selectedBgObject must be non-null in these states; EnterSelectMoveMode sets it.
            float halfTileSize = _selectedBgObject.bgResourceTable.tileSize;
            Rect tempRect = new Rect(_bgGuideTileCoord.x, _bgGuideTileCoord.y, halfTileSize, halfTileSize);
            tempRect = GetLargeTouchRect(tempRect);
            if (tempRect.Contains(new Vector2(_oldSelectedMoveBgObjectHitPos.x, -_oldSelectedMoveBgObjectHitPos.z)))
            {
                state = StateType.SELECT_MOVE_DRAG;
                _offsetSelectedMoveBgObject = fingerInput.currentRayhitPosition - new Vector3(_bgGuideTileCoord.x + 0.5f, 0, -_bgGuideTileCoord.y - 0.5f);
            }

            // Reset on every touch begin, so OnTouchEnded sees only movement from this touch.
            _didSelectMoved = false;
        }

        // The group starts dragging only if the touch falls inside its enlarged bounds. The start
        // tile subtracts whatever offset was last stored, and SetCorrectVecByClick is given that
        // tile.
        if (state == StateType.SELECT_MULTI_MOVE || state == StateType.SELECT_MULTI_MOVE_DRAG || state == StateType.SELECT_MULTI_ROTATE)
        {
            _oldSelectedMoveBgObjectHitPos = fingerInput.currentRayhitPosition;
            Rect tempRect = multiSelectableObjectGroup.GetMultiSelectRect();
            tempRect = GetLargeTouchRect(tempRect);
            if (tempRect.Contains(new Vector2(_oldSelectedMoveBgObjectHitPos.x, -_oldSelectedMoveBgObjectHitPos.z)))
            {
                int halfTileSize = multiSelectableObjectGroup.standardSelectableObject.bgObject.bgResourceTable.tileSize;
                _selectBeginTileCoord = Main.instance.quarterMapSubController.ConvertToTileCoord(fingerInput.currentRayhitPosition - _offsetSelectedMoveBgObject, halfTileSize, 2);
                multiSelectableObjectGroup.SetCorrectVecByClick(_selectBeginTileCoord);
                state = StateType.SELECT_MULTI_MOVE_DRAG;
            }

            _didSelectMoved = false;
        }

    }

    public void OnTouchMoved(BgObject selectedBgObject, JGUI.FingerInput fingerInput)
    {
        // Before the tutorial is complete, moves are ignored entirely: no long press and no drag.
        if (Main.instance.myPlayerDataManager.isTutorialComplete == false)
            return;

        if (JGUI.instance.fingerInputs.Count > 1) //Two fingers touch
        {
            if (state == StateType.SELECT_MOVE_DRAG)
            {
                lastState = state;
                state = StateType.SELECT_MOVE;
                didSaveLastState = true;
            }
            else if (state == StateType.SELECT_MULTI_MOVE_DRAG)
            {
                lastState = state;
                state = StateType.SELECT_MULTI_MOVE;
                didSaveLastState = true;
            }
        }

        // The hold time grows by frame time only while the ray hits, the finger is not dragging
        // and an object is remembered; any other frame resets it. Past 0.5 s, a movable tile is
        // selected.
        if (state == StateType.NORMAL)
        {
            if (fingerInput.isRayhit == true && fingerInput.isDragging == false &&
                _selectedBgObject != null)
            {
                _buttonHoldingTime += Time.deltaTime;
                if (_buttonHoldingTime > 0.5f)
                {
                    _buttonHoldingTime = 0.0f;
                    if (_selectedBgObject is BgTileObject && (_selectedBgObject is IBgUnMovable) == false && selectedBgObject != null)
                    // Printed Bg OR Gate B
                    {
                        BgTileObject bgTileObject = _selectedBgObject as BgTileObject;
                        Vector3 pos = _selectedBgObject.compBgObject.transform.position;
                        // Uses the default ConvertToTileCoord overload. EnterSelectMoveMode then
                        // recomputes _bgGuideTileCoord through CreateGuideGo using the tile size.
                        _bgGuideTileCoord = Main.instance.quarterMapSubController.ConvertToTileCoord(pos);
                        _offsetSelectedMoveBgObject = fingerInput.currentRayhitPosition - new Vector3(_bgGuideTileCoord.x + 0.5f, 0, -_bgGuideTileCoord.y - 0.5f);
                        
                        EnterSelectMoveMode(bgTileObject);
                        if (!(selectedBgObject is BgObstacle))
                            CreateUndoDataForSelectOrDeselectObject(selectedBgObject as BgTileObject, null, true, true);
                        state = StateType.SELECT_MOVE_DRAG; // 바로 드래그 시작
                        // Returning here means drag handling starts on the next move event.
                        return;
                    }
                }
            }
            else
            {
                _buttonHoldingTime = 0.0f;
            }
        }

        // Only movable tiles whose level is not -1 can be dragged; anything else falls back to
        // SELECT_MOVE.
        if (state == StateType.SELECT_MOVE_DRAG)
        {
            if (_selectedBgObject is BgTileObject && (_selectedBgObject is IBgUnMovable) == false && _selectedBgObject.bgProductTable.level != -1)
            // Printed Bg OR Gate B
            {
                BgTileObject bgTileObject = _selectedBgObject as BgTileObject;
                int tileSize = bgTileObject.bgResourceTable.tileSize;
                // The offset is removed before conversion, so the object keeps the grip point it
                // was picked up by.
                IntVector2 tileCoord = Main.instance.quarterMapSubController.ConvertToTileCoord(fingerInput.currentRayhitPosition - _offsetSelectedMoveBgObject, tileSize, 2);

                // All work below runs only when the finger crosses into a new tile, so MoveTemp is
                // not repeated for the same tile.
                if (tileCoord.Equals(_bgGuideTileCoord) == false)
                {
                    IntVector2 oldBgGuideTileCoord = _bgGuideTileCoord;

                    _didSelectMoved = true;
                    _bgGuideTileCoord = tileCoord;
                    _isPlaceableBgGuide = (bgTileObject).MoveTemp(_bgGuideTileCoord);

                    if (_selectArrowController != null)
                    {
                        // The arrow is placed on the -3.8 layer at the new tile, with y negated,
                        // and drawn according to whether the spot is placeable.
                        Vector3 pos=Main.instance.quarterMapSubController.GetPositionFromLayer(_bgGuideTileCoord.x, -_bgGuideTileCoord.y, -3.8f);
                        _selectArrowController.SetGuideArrowPos(pos, _isPlaceableBgGuide);
                    }

                    // The old guide cell is cleared if it holds this object or was written on the
                    // last step. A placeable new cell holds the object only long enough to
                    // rearrange its neighbours and is then cleared again, so the grid does not
                    // keep the object at a guide position until release.
                    if (_selectedBgObject is IBgMultiSelectable)
                    {
                        // 임시이동. 전에 있었던 곳에서 삭제
                        if (myPlayerData.bgData.GetTile(oldBgGuideTileCoord.x, oldBgGuideTileCoord.y) == _selectedBgObject
                            || _isLastTilePlaceableTile == true)
                        {
                            myPlayerData.bgData.SetTile(oldBgGuideTileCoord.x, oldBgGuideTileCoord.y, null);
                            ArrangeAroundGo(new IntVector2[] { oldBgGuideTileCoord });
                        }


                        if (_isPlaceableBgGuide)
                        {
                            // 임시이동하여 배치되어 있다.
                            myPlayerData.bgData.SetTile(_bgGuideTileCoord.x, _bgGuideTileCoord.y, bgTileObject);
                            ArrangeAroundGo(new IntVector2[] { _bgGuideTileCoord });
                            myPlayerData.bgData.SetTile(_bgGuideTileCoord.x, _bgGuideTileCoord.y, null);

                            (_selectedBgObject as IBgMultiSelectable).ArrangeByTileCoordinate(_bgGuideTileCoord);
                        }
                        else if (_isLastTilePlaceableTile == true)
                        {
                            // 임시이동하여 빈 곳에 두었다가 원상복귀됨.
                            (_selectedBgObject as IBgMultiSelectable).ArrangeToInitialTile();
                        }
                        // The next step reads this to decide whether the cell it leaves must be
                        // cleared.
                        _isLastTilePlaceableTile = _isPlaceableBgGuide;
                    }
                }
            }
            else
                state = StateType.SELECT_MOVE;
        }

        // The group does not move until the finger first leaves its start tile. After that, the
        // guide tile follows every move, and the group and arrow update only when the tile
        // changes.
        if (state == StateType.SELECT_MULTI_MOVE_DRAG)
        {

            int halfTileSize = multiSelectableObjectGroup.standardSelectableObject.bgObject.bgResourceTable.tileSize;
            // Converted with 1 as the last argument, while the group's start tile at touch begin
            // used 2.
            IntVector2 tileCoord = Main.instance.quarterMapSubController.ConvertToTileCoord(fingerInput.currentRayhitPosition - _offsetSelectedMoveBgObject, halfTileSize, 1);
            if (tileCoord.Equals(_selectBeginTileCoord) && !_didSelectMoved)
                return;
            _bgGuideTileCoord = tileCoord;
            if (tileCoord.Equals(_lastSelectedMultiTileCoord) == false)
            {
                multiSelectableObjectGroup.MoveTempTileGridPosForGroup(tileCoord, true, false, false,false);
                _lastSelectedMultiTileCoord = tileCoord;
                _didSelectMoved = true;
                Vector3 offsetPos = new Vector3(multiSelectableObjectGroup.GetMultiSelectRect().x, 0, -multiSelectableObjectGroup.GetMultiSelectRect().y);
                _selectArrowController.SetGuideArrowPos(offsetPos + QuarterMapSubController.QUATER_CAMERA_POS * 1f, true);
                
            }
        }
    }

    //미동시 터치 시작과 끝 - _isMovedEnded = false
    //상호동시 터치 끝 - _isMovedEnded = true
    //드래그 후 터치 떼면 - _isMovedEnded =true 
    public void OnTouchEnded(BgObject selectedBgObject, bool isMovedEnded, JGUI.FingerInput fingerInput)
    {
        // Must run before the state branches so a release after a two-finger interruption is
        // treated as the end of the original drag.
        if (didSaveLastState == true)
        {
            state = lastState;
            didSaveLastState = false;
        }
        if (state == StateType.NORMAL)
        {
            _buttonHoldingTime = 0.0f;

            // Counts as a tap only when the finger did not move and the object is active;
            // otherwise the else branch forgets the selection.
            if (isMovedEnded == false && selectedBgObject != null && selectedBgObject.compBgObject.gameObject.activeSelf == true)
            {
                // Starts from the last object that was quit, so a multi-selectable object just
                // left behind also gets its neighbours rearranged below.
                BgObject newSelectedMoveBgObject = _lastSelectedMoveBgObject;
                
                //BgObject : Quest/Collect
                if (currentControllerType == ControllerType.BUILD && selectedBgObject.compBgObject.infoUiType == CompBgObject.InfoUiType.TOUCH_ACITON_BUTTON)
                {
                    bool isContainFullGoldStorage = myPlayerData.bgData.isGoldStorageFull;
                    bool isContainFullNectarStorage = myPlayerData.bgData.isNectarStorageFull;
                    if ((selectedBgObject is BgGoldMine && isContainFullGoldStorage) || 
                        (selectedBgObject is BgFarm && isContainFullNectarStorage))
                        EnterSelectMoveMode(selectedBgObject);
                    else
                        selectedBgObject.compBgObject.RunTouchAction();
                }                
                //BgObject : Move Start
                else
                {
                    // && binds tighter than ||, so this reads (BUILD or EDIT, and not a tomb) or
                    // (GUILD and own guild).
                    if ((currentControllerType == ControllerType.BUILD || currentControllerType == ControllerType.EDIT) && !(selectedBgObject is BgTomb)
                        || currentControllerType == ControllerType.GUILD && myPlayerData.guildData.isMyGuild)
                        EnterSelectMoveMode(selectedBgObject);

                    newSelectedMoveBgObject = selectedBgObject;
                    // The select undo entry is recorded even when the condition above did not
                    // enter move mode.
                    if (selectedBgObject is BgTileObject && !(selectedBgObject is BgObstacle) && !(selectedBgObject is BgTomb))
                        CreateUndoDataForSelectOrDeselectObject(selectedBgObject as BgTileObject, null, true, true);
                }

                // GateA / GateB
                if (newSelectedMoveBgObject != null && (newSelectedMoveBgObject is IBgMultiSelectable) == true)
                {
                    BgTileObject newSelectedMoveBgTileObject = newSelectedMoveBgObject as BgTileObject;

                    myPlayerData.bgData.SetTile(newSelectedMoveBgTileObject.tileCoord.x, newSelectedMoveBgTileObject.tileCoord.y, null);
                    ArrangeAroundGo(new IntVector2[] { newSelectedMoveBgTileObject.tileCoord });
                    myPlayerData.bgData.SetTile(newSelectedMoveBgTileObject.tileCoord.x, newSelectedMoveBgTileObject.tileCoord.y, newSelectedMoveBgTileObject);
                    (newSelectedMoveBgObject as IBgMultiSelectable).ArrangeToInitialTile();
                }
            }
            else
            {
                _selectedBgObject = null;
            }
        }
        else if (state == StateType.SELECT_MOVE || state == StateType.SELECT_MOVE_DRAG)
        {
            // Handles the end of a drag, or a release reported as moved, as a placement attempt.
            if (isMovedEnded || _didSelectMoved)
            {
                // Only a placeable guide for a movable object whose level is not -1 is committed;
                // otherwise the object is left to QuitSelectOneObjectMoveMode, which rolls it
                // back.
                if (_isPlaceableBgGuide && (_selectedBgObject is IBgUnMovable) == false && _selectedBgObject.bgProductTable.level != -1)
                {
                    BgTileObject bgTileObject = _selectedBgObject as BgTileObject;
                    if (bgTileObject != null)
                    {
                        // The old and new coordinates are recorded for
                        // QuitSelectOneObjectMoveMode, and tileCoord is updated here before
                        // quitting.
                        if (bgTileObject.tileCoord.Equals(_bgGuideTileCoord) == false)
                        {
                            _isSomethingMoved = true;
                            _movedOldTileCoord = bgTileObject.tileCoord;
                            _movedNewTileCoord = _bgGuideTileCoord;
                            if ((_movedOldTileCoord.x != _movedNewTileCoord.x) || (_movedOldTileCoord.y != _movedNewTileCoord.y))
                            {
                                 bgTileObject.tileCoord = _movedNewTileCoord;
                                 
                                // BUILD sends a move log request; EDIT records undo with the old
                                // coordinate, except for obstacles.
                                switch(currentControllerType)
                                {
                                    case ControllerType.BUILD:
                                        NetworkManager.instance.RequestActionLogBuildingMove(bgTileObject);
                                        break;
                                    case ControllerType.EDIT:
                                        if (!(bgTileObject is BgObstacle))
                                            CreateUndoDataForMovingOneBg(bgTileObject, _movedOldTileCoord, true, true);
                                        break;
                                }
                            }

                            // QuitSelectMoveMode clears _selectedBgObject, so the object is kept
                            // in a local. After the effect plays it is selected again, so it stays
                            // selected after the drop.
                            BgTileObject placedObject = bgTileObject;
                            QuitSelectMoveMode();

                            //Playpluse effect & Sound
                            List<BgObject> objects = new List<BgObject>(1);
                            objects.Add(placedObject);
                            PlayPlaceEffectAndSound(objects);

                            EnterSelectMoveMode(placedObject);
           
                        }
                        else if ((bgTileObject is IBgMultiSelectable) == true)
                        {
                            // Dropped on its own tile: the cell is written back, since the drag
                            // may have cleared it.
                            myPlayerData.bgData.SetTile(bgTileObject.tileCoord.x, bgTileObject.tileCoord.y, bgTileObject);
                        }
                    }

                    if (bgTileObject != null && (bgTileObject is IBgMultiSelectable) == true)
                    {
                        // A drag that ended on a placeable tile cleared the cell after arranging,
                        // so it is written again before the final neighbour rearrange.
                        if (_isLastTilePlaceableTile == true)
                        {
                            // 배치상태에서 이동후 배치 -> 이동 없이 배치. 보드게이트 연결상태가 갱신되지 않을 수 잇으므로
                            myPlayerData.bgData.SetTile(bgTileObject.tileCoord.x, bgTileObject.tileCoord.y, bgTileObject);
                        }
                        ArrangeAroundGo(new IntVector2[] { bgTileObject.tileCoord });
                    }
                }

                // Every release from a drag returns to SELECT_MOVE; the object stays selected
                // unless something above quit it.
                state = StateType.SELECT_MOVE;
            }
            else
            {

                // A tap without movement while something is selected: another active object
                // switches the selection, the same object deselects, and anything else clears it.
                if (_selectedBgObject != null && 
                    selectedBgObject != null && 
                    _selectedBgObject != selectedBgObject && 
                    selectedBgObject.compBgObject.gameObject.activeSelf == true)
                {
                    //선택 상태에서 다른오브젝트로 넘어갈시 확인
                    if (selectedBgObject is BgTileObject && _selectedBgObject is BgTileObject)
                    {
                        BgTileObject newTileObject = selectedBgObject as BgTileObject;
                        BgTileObject oldTileObject = _selectedBgObject as BgTileObject;

                        // On success the group is arranged and the multi coordinate starts at the
                        // old object's tile. Undo records a deselect of the old object, then a
                        // selection spanning old to new; the return skips the single-selection
                        // handling below.
                        if (CheckMultiSelectionMode(oldTileObject, newTileObject) == true)
                        {
                            _multiSelectableObjectGroup.ArrangeInitially();
                            _lastSelectedMultiTileCoord = new IntVector2(oldTileObject.tileCoord.x, oldTileObject.tileCoord.y);
                            _didSelectMoved = false;

                            CreateUndoDataForSelectOrDeselectObject(oldTileObject, null, false, true);
                            CreateUndoDataForSelectOrDeselectObject(oldTileObject, newTileObject, true, true);
                            return; //lastBgMode는 다중 선택 모드의 제일 첫번째
                        }
                    }


                    // The old object is recorded as deselected and its selection quit. Then the
                    // newly tapped object is handled exactly as a tap in NORMAL would be.
                    if (_selectedBgObject is BgTileObject && !(_selectedBgObject is BgObstacle) && !(_selectedBgObject is BgTomb))
                        CreateUndoDataForSelectOrDeselectObject(_selectedBgObject as BgTileObject, null, false, true);

                    QuitSelectMoveMode();

                    // Rearranges the neighbours of the multi-selectable object just left, which
                    // QuitSelectOneObjectMoveMode stored.
                    if (_lastSelectedMoveBgObject != null && (_lastSelectedMoveBgObject is IBgMultiSelectable) == true)
                    {
                        BgTileObject lastMoveBgTileObject = _lastSelectedMoveBgObject as BgTileObject;
                        ArrangeAroundGo(new IntVector2[] { lastMoveBgTileObject.tileCoord });
                    }
                    //BgObject : Quest/Collect
                    if (currentControllerType == ControllerType.BUILD && selectedBgObject.compBgObject.infoUiType == CompBgObject.InfoUiType.TOUCH_ACITON_BUTTON)
                    {
                        if ((selectedBgObject is BgGoldMine && myPlayerData.bgData.isGoldStorageFull) ||
                            (selectedBgObject is BgFarm && myPlayerData.bgData.isNectarStorageFull))
                            EnterSelectMoveMode(selectedBgObject);
                        else
                            selectedBgObject.compBgObject.RunTouchAction();
                    }                    
                    //BgObject : Move Start
                    else
                    {
                        if ((currentControllerType == ControllerType.BUILD || currentControllerType == ControllerType.EDIT) && !(selectedBgObject is BgTomb)
                            || currentControllerType == ControllerType.GUILD && myPlayerData.guildData.isMyGuild)
                            EnterSelectMoveMode(selectedBgObject);
                        if (selectedBgObject is BgTileObject && !(selectedBgObject is BgObstacle) && !(_selectedBgObject is BgTomb))
                            CreateUndoDataForSelectOrDeselectObject(selectedBgObject as BgTileObject, null, true, true);

                        //Arrenge Gate When click gate
                        if (selectedBgObject != null && (selectedBgObject is IBgMultiSelectable) == true)
                        {
                            BgTileObject gateUndoBgTileObject = selectedBgObject as BgTileObject;
                            IntVector2 gateTempCoord = gateUndoBgTileObject.tileCoord;

                            myPlayerData.bgData.SetTile(gateUndoBgTileObject.tileCoord.x, gateUndoBgTileObject.tileCoord.y, null);
                            ArrangeAroundGo(new IntVector2[] { gateUndoBgTileObject.tileCoord });
                            myPlayerData.bgData.SetTile(gateTempCoord.x, gateTempCoord.y, gateUndoBgTileObject);
                            (selectedBgObject as IBgMultiSelectable).ArrangeToInitialTile();
                        }
                    }
                }
                else if (_selectedBgObject != null && 
                         selectedBgObject != null && 
                         _selectedBgObject == selectedBgObject)
                {
                    // Tapping the selected object again deselects it.
                    if (_selectedBgObject is BgTileObject && !(_selectedBgObject is BgObstacle) && !(_selectedBgObject is BgTomb))
                        CreateUndoDataForSelectOrDeselectObject(_selectedBgObject as BgTileObject, null, false, true);

                    QuitSelectMoveMode();
                }
                else
                {
                    // A tap on empty ground or an inactive object deselects and also forgets the
                    // last moved object.
                    if (_selectedBgObject is BgTileObject && !(_selectedBgObject is BgObstacle) && !(_selectedBgObject is BgTomb)) 
                        CreateUndoDataForSelectOrDeselectObject(_selectedBgObject as BgTileObject, null, false, true);


                    QuitSelectMoveMode();
                    _lastSelectedMoveBgObject = null;
                }
            }
            // Reset after every single-object release, so the next drag starts with no cell
            // written from a previous one.
            _isLastTilePlaceableTile = false;
        }
        else if (state == StateType.SELECT_MULTI_MOVE || state == StateType.SELECT_MULTI_MOVE_DRAG || state == StateType.SELECT_MULTI_ROTATE)
        {
            if (isMovedEnded) //완료버튼 누른 경우
            {
                // The drag is committed only if the group actually moved during a drag and both
                // the temporary and final placement checks pass. isMovedOrRotated is false when
                // the finger came back to its start tile.
                if (_didSelectMoved && state == StateType.SELECT_MULTI_MOVE_DRAG && multiSelectableObjectGroup.isPlaceableInTempMoving && multiSelectableObjectGroup.isPlaceable())
                {
                    bool isMovedOrRotated = !_selectBeginTileCoord.Equals(_lastSelectedMultiTileCoord);
                    multiSelectableObjectGroup.SetTileGridPosForGroup(_lastSelectedMultiTileCoord, true, true, isMovedOrRotated, true);
                    // The start tile is passed as the old position so undo can move the group
                    // back.
                    CreateUndoDataForMovingMultiBg(_selectBeginTileCoord, true, true);
                    multiSelectableObjectGroup.SetLastPlaceableCoord();

                    Vector3 offsetPos = new Vector3(multiSelectableObjectGroup.GetMultiSelectRect().x, 0, -multiSelectableObjectGroup.GetMultiSelectRect().y);
                    _selectArrowController.SetGuideArrowPos(offsetPos + QuarterMapSubController.QUATER_CAMERA_POS * 1f, true);
                    _didSelectMoved = false;
                }
                // Every group release that is flagged as moved ends in SELECT_MULTI_MOVE, whether
                // or not the placement was committed.
                state = StateType.SELECT_MULTI_MOVE;
            }
            else
            {
                // A tap releases the group: a placeable group is fixed at its standard object's
                // current coordinate. Otherwise BUILD rolls back, and EDIT forces an undo and then
                // records the deselect.
                if (multiSelectableObjectGroup.isPlaceableInTempMoving && (state == StateType.SELECT_MULTI_MOVE || state == StateType.SELECT_MULTI_MOVE_DRAG || state == StateType.SELECT_MULTI_ROTATE))
                {
                    BgTileObject gateTouchedBgTileObject = (multiSelectableObjectGroup.standardSelectableObject.bgObject as BgTileObject);
                    multiSelectableObjectGroup.SetTileGridPosForGroup(gateTouchedBgTileObject.tileCoord, false, true, true, false);
                    multiSelectableObjectGroup.SetLastPlaceableCoord();

                    if (currentControllerType == ControllerType.EDIT)
                    {
                        List<BgObject> bgObjectList = _multiSelectableObjectGroup.GetSelectedBgObjectsList();
                        // First and last entries give the selection range, so the list must not be
                        // empty.
                        CreateUndoDataForSelectOrDeselectObject(bgObjectList.ElementAt(0) as BgTileObject, bgObjectList.ElementAt(bgObjectList.Count - 1) as BgTileObject, false, true);
                    }
                }
                else
                {
                    if (currentControllerType == ControllerType.BUILD)
                        multiSelectableObjectGroup.RollbackTileGridPos(true);
                    else if (currentControllerType == ControllerType.EDIT)
                    {
                        ForceUndo();
                        List<BgObject> bgObjectList = _multiSelectableObjectGroup.GetSelectedBgObjectsList();
                        CreateUndoDataForSelectOrDeselectObject(bgObjectList.ElementAt(0) as BgTileObject, bgObjectList.ElementAt(bgObjectList.Count - 1) as BgTileObject, false, true);
                    }
                }

                Vector3 offsetPos = new Vector3(multiSelectableObjectGroup.GetMultiSelectRect().x, 0, -multiSelectableObjectGroup.GetMultiSelectRect().y);
                _selectArrowController.SetGuideArrowPos(offsetPos + QuarterMapSubController.QUATER_CAMERA_POS * 1f, true);

                // 상태 초기화
                _oldSelectedMoveBgObjectHitPos = fingerInput.currentRayhitPosition;
                _lastSelectedMoveBgObject = null;
                // The state becomes NORMAL here, so the recursive call below handles the same
                // touch as a plain tap on selectedBgObject, and the recursion goes only one level
                // deep.
                QuitSelectMultiMoveMode();

                // 하나짜리 선택
                OnTouchEnded(selectedBgObject, isMovedEnded, fingerInput);
            }
        }
    }


    /// <summary>
    /// Must be run through StartCoroutine. It waits for the loading HUD, clears all timers, then
    /// requests the visit with DidOnClickFriendVisit as the callback.
    /// </summary>
    public IEnumerator OnClickFriendVisit(long friendUid)
    {
        yield return StartCoroutine(NguiController.instance.ActivateLoadingHud(NguiController.LoadingType.BUILD));

        TimerManager.instance.Clear();
        NetworkManager.instance.RequestFriendVisit(friendUid, DidOnClickFriendVisit);
    }

    private void DidOnClickFriendVisit(ServerErrorType errorType, object friendPlayerDataDic)
    {
        // On any server error it returns without changing mode.
        if (errorType != ServerErrorType.NONE_ERROR)
        {
            return;
        }

        Dictionary<String, object> arg = new Dictionary<String, object>();
        // Exit receives the friend data under the FRIEND_PLAYER_DATA key.
        arg.Add("FRIEND_PLAYER_DATA", friendPlayerDataDic);

        Exit(Main.GameModeType.VISIT, arg);
    }
}
