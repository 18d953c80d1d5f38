/*
 * Runs the town layout editing mode. Activate loads the player data twice: a working copy that the
 * user edits and an untouched original that later changes are compared against. The user can move
 * buildings on the quarter map, move them into a temporary inventory and take them out again, and
 * switch between three preset layout slots. Each recorded edit pushes an UndoCommandData onto a
 * stack, and Undo pops entries and reverses them by type; a change counter kept beside the stack
 * decides whether the current slot counts as saved. The session is stored as JSON that is
 * deflate-compressed and Base64-encoded in PlayerPrefs when the app pauses or sits idle, and it is
 * restored at activation if its version is not older than the server's. Leaving the mode sends a
 * preset save and building-move action logs in normal edit mode, or a fort edit request in guild
 * mode, and ExitInterval then hands control back to the build or guild controller.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.IO;
using System.Text;
using System.Linq;
using RenriVo;
using RenriVo.Base;
using RenriVo.Controller.SubController;
using Player;
using Player.Bg;
using Player.Bg.Interface;
using RenriVo.GUI;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Popup;
using MiniJSON;
using RenriVo.Manager;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;
using LocalizationSystem;
using RenriVo.AssistantSystem.J;
using RenriVo.GUI.Hud;
using RenriVo.GUI.Components.TryActionOnBg;

namespace RenriVo.Controller.MainController
{
    /// <summary>
    /// <br>Filename: EditController.cs </br>
    /// <br>Created: 2016. 5. 30.</br>
    /// <br>Purpose: 편집모드 인게임 컨트롤러</br>
    /// </summary>
    public class EditController : BaseController
    {
        #region constants

        /// <summary>
        /// PlayerPrefs keys for the locally kept edit session. SaveTemporaryAllData writes all four
        /// keys and DeleteTemporaryAllData removes all four. CheckTemporaryAllData reads a missing
        /// PREF_KEY_VER as -1 and treats that as no saved session.
        /// </summary>
        private const string PREF_KEY_VER = "VER";
        private const string PREF_KEY_SELECTED_SLOT = "SELECTED_SLOT";
        private const string PREF_KEY_PRESET_DATA = "PRESET_DATA";
        private const string PREF_KEY_VISIBLE_BGDATA = "VISIBLE_BGDATA";

        #endregion

        #region data

        /// <summary>
        /// Transforms of the shared try-action buttons shown above the current selection.
        /// UpdateEdit moves each one every LateUpdate while a product table is set, and
        /// DestroyTryEditButtons hides them and empties the list.
        /// </summary>
        private List<Transform> _tryEditButtons = new List<Transform>();
        /// <summary>
        /// Components of the buttons added by CreateTryEditButtons. CreateTryEditButtons appends to
        /// this list and OnDestroy clears it.
        /// </summary>
        private List<TryEditBgButton> _cachedTryEditButton = new List<TryEditBgButton>();
        /// <summary>
        /// Product table of the object whose menu is open. While it is not null, UpdateEdit keeps
        /// placing the try buttons; DestroyTryEditButtons sets it back to null.
        /// </summary>
        private BgProductTable _triedBgProductTable;

        /// <summary>
        /// Taken from NguiController once the edit hud has been activated in ActivateInterval.
        /// Inventory list entries, slot buttons and the undo button are all updated through it.
        /// </summary>
        private EditHud _editHud;

        /// <summary>
        /// Guild town data received in ResponseGuildTownRead. ExitInterval passes it to the guild
        /// controller.
        /// </summary>
        private object _exitParam;

        /// <summary>
        /// Raw preset string, kept only on the path where the server preset version is 0 or below.
        /// ExitInterval in guild mode hands it to Json.Deserialize as the guild controller's
        /// previous data.
        /// </summary>
        private string _encodedPresetData;

        /// <summary>
        /// 액션로그 fetch로 만들어진 총 사용자 데이터.
        /// </summary>
        protected PlayerData _originalPlayerData;

        /// <summary>
        /// 보낼 배치 데이터.
        /// </summary>
        private PresetData _presetData;

        /// <summary>
        /// 현재 편집모드에서 선택된 프리셋 위치
        /// </summary>
        private int _currentSelectedSlot; 

        /// <summary>
        /// Slot that the server is taken to hold. ExitInterval writes it back into the original
        /// data. It is set at startup and afterwards changes only when CreateBuildingMoveActionLog
        /// or CreateBuildingMoveNetworkRequest commits a layout.
        /// </summary>
        private int _serverSelectedSlot;

        /// <summary>
        /// 저장하기 전의 데이터들을 안전하게 보전하기 위한 로컬 데이터.
        /// </summary>
        private int _temporarySavePresetVer;
        /// <summary>
        /// Objects hidden from the map during editing, one entry per uId. ApplyToMyBgData refuses
        /// to commit while this list has entries, so every object must be placed again before the
        /// layout can be applied.
        /// </summary>
        private List<TempInventoryData> _temporaryBgInventory;
        /// <summary>
        /// Recreated in CreatePresetData. PushUndo and Undo work on it, and CheckUndoCount enables
        /// the hud undo button exactly when it is not empty.
        /// </summary>
        private Stack<UndoCommandData> _undoCommandList; // 언두 커맨드 리스트.

        /// <summary>
        /// While true, tapping an object sends it straight to the inventory instead of showing its
        /// label. Undo, ChangeRemoveMode and a successful MoveFromInventory turn it off.
        /// </summary>
        private bool _isRemoveMode;

        /// <summary>
        /// Records a selection change for undo and folds repeated selections so that they do not
        /// pile up. Banner guild halls (level -1) and tombs never get an entry, and neither does a
        /// null object.
        /// </summary>
        protected override void CreateUndoDataForSelectOrDeselectObject(BgTileObject firstBg, BgTileObject lastBg, bool isSelect, bool createUndoData)
        {
            if (firstBg == null || (firstBg.bgType == BgType.GUILDHALL && firstBg.bgProductTable.level == -1)) return;
            if(firstBg is BgTomb) return;
            // A deselect on an empty stack has no earlier selection to return to, so it is not
            // recorded.
            if (isSelect == false && _undoCommandList.Count == 0) createUndoData = false;

            if (createUndoData == true)
            {
                if (_undoCommandList.Count > 0)
                {
                    UndoCommandData topData = _undoCommandList.Peek();

                    // A select or deselect that follows a select of the same object cancels it
                    // out: the earlier SelectObject entry is popped and nothing is pushed. For
                    // example, selecting object 17 and then deselecting 17 leaves the stack as it
                    // was before the first select.
                    if(topData.type == UndoCommandData.UndoCommandType.SelectObject)
                    {
                        if(topData.bgList.ElementAt(0).uid == Convert.ToInt32(firstBg.id))
                        {
                            _undoCommandList.Pop();
                            return;
                        }
                    }

					// For a select, when the top entry is an action other than a deselect or a
					// slot change, and its first object is this same object, no select entry is
					// added on top of it.
					if(isSelect && topData.type != UndoCommandData.UndoCommandType.DeselectObject && topData.type != UndoCommandData.UndoCommandType.ChangeSlot)
                    {
                        if(topData.bgList.ElementAt(0).uid == Convert.ToInt32(firstBg.id))
                        {
                            return;
                        }
                    }                     
                }

                // The entry starts as NONE and then gets its real type; PushUndo drops NONE
                // entries. Selection entries are pushed with false, so they never count as unsaved
                // changes.
                UndoCommandData undoData = new UndoCommandData(UndoCommandData.UndoCommandType.NONE);
                if (isSelect == true)
                {
                    undoData.type = UndoCommandData.UndoCommandType.SelectObject;
                }
                else
                {
                    undoData.type = UndoCommandData.UndoCommandType.DeselectObject;
                }

                // Only the first and last objects are stored. For a multi-selection these two are
                // what CheckMultiSelectionMode needs to rebuild the group when the entry is
                // undone.
                if (firstBg != null) undoData.bgList.Add(new BgObjectTileCoordData(Convert.ToInt32(firstBg.id), firstBg.bgType, new IntVector2(firstBg.tileCoord.x, firstBg.tileCoord.y)));
                if (lastBg != null) undoData.bgList.Add(new BgObjectTileCoordData(Convert.ToInt32(lastBg.id), lastBg.bgType, new IntVector2(lastBg.tileCoord.x, lastBg.tileCoord.y)));

                PushUndo(undoData, false);
            }
        }

        /// <summary>
        /// Reverses a selection entry after Undo has popped it. Undoing a select drops the current
        /// selection. If the entry now on top is a deselect, that is undone as well, so the
        /// selection from before returns in a single step.
        /// </summary>
        private void UndoSelectOrDeselectObject(List<BgObjectTileCoordData> list, UndoCommandData.UndoCommandType undoType)
        {
            if(undoType == UndoCommandData.UndoCommandType.SelectObject)
            {
                QuitSelectMoveMode();

                if (_undoCommandList.Count > 0)
                {
                    UndoCommandData topData = _undoCommandList.Peek();
                    if(topData.type == UndoCommandData.UndoCommandType.DeselectObject)
                    {
                        Undo(true, false);
                    }
                }
            }
            else if(undoType == UndoCommandData.UndoCommandType.DeselectObject)
            {
                // Undoing a deselect selects the stored objects again. One stored object rebuilds
                // single-object move mode; two stored objects rebuild the multi-selection from the
                // first and the last.
                QuitSelectMoveMode();

                if (list == null || list.Count < 1) return;

                BgData myBgData = myPlayerData.bgData;
                BgTileObject firstBg = myBgData.GetBgObject(System.Convert.ToString(list.ElementAt(0).uid)) as BgTileObject;

                if(list.Count == 1)
                {
                    if (firstBg != null)
                    {
                        EnterSelectMoveMode(firstBg);

                        // For a multi-selectable object, its tile is emptied only for the
                        // ArrangeAroundGo pass on its coordinate and is then filled again. The
                        // neighbours are therefore arranged as if the object were lifted, and
                        // ArrangeToInitialTile then puts the object itself back in its initial
                        // arrangement.
                        if (firstBg is IBgMultiSelectable)
                        {
                            myPlayerData.bgData.SetTile(firstBg.tileCoord.x, firstBg.tileCoord.y, null);

                            ArrangeAroundGo(new IntVector2[1] { firstBg.tileCoord });

                            myPlayerData.bgData.SetTile(firstBg.tileCoord.x, firstBg.tileCoord.y, firstBg);

                            (firstBg as IBgMultiSelectable).ArrangeToInitialTile();
                        }
                    }
                }
                else
                {
                    BgData myBgData2 = myPlayerData.bgData;
                    BgTileObject lastBg = myBgData2.GetBgObject(System.Convert.ToString(list.ElementAt(list.Count - 1).uid)) as BgTileObject;

                    // CheckMultiSelectionMode rebuilds the group from the stored first and last
                    // objects. On success the group is arranged, the guide tile and the last multi
                    // coordinate are set to the first object's tile, and no drag is counted yet.
                    if (CheckMultiSelectionMode(firstBg, lastBg) == true)
                    {                        
                        _multiSelectableObjectGroup.ArrangeInitially();

                        _bgGuideTileCoord = firstBg.tileCoord;
                        _lastSelectedMultiTileCoord = new IntVector2( firstBg.tileCoord.x, firstBg.tileCoord.y );
                        _didSelectMoved = false;
                    }
                }

                // The camera pans to the first object's tile and keeps its current orthographic
                // size, using a 0.3 tween.
                Main.instance.quarterMapSubController.TweenZoom(new Vector3(firstBg.tileCoord.x, 0f, -firstBg.tileCoord.y),
                                                                Main.instance.quarterMapSubController.quarterMapCamera.orthographicSize,
                                                                0.3f);
            }
        }

        /// <summary>
        /// Stores the position an object had before a single move and whether that position was
        /// placeable. The entry counts as an unsaved change.
        /// </summary>
        protected override void CreateUndoDataForMovingOneBg(BgTileObject bg, IntVector2 oldPos, bool placeablePosition, bool createUndoData)
        {
			if (createUndoData == true)
			{		
				UndoCommandData undoData = new UndoCommandData( UndoCommandData.UndoCommandType.MovePosition );
				undoData.bgList.Add(new BgObjectTileCoordData(Convert.ToInt32(bg.id), bg.bgType, new IntVector2(oldPos.x, oldPos.y)));
				undoData.isPlaceablePosition = placeablePosition;

				PushUndo( undoData, true );
			}
        }

        /// <summary>
        /// Moves the current selection back to pos. It works on _selectedBgObject, not on the uid
        /// passed in, so the object to restore must be the one currently selected.
        /// </summary>
        private void UndoMoveBgObject(int destroyedBgUid, IntVector2 pos, bool showEffect)
        {
            BgObject newBgObject = _selectedBgObject;

            if (newBgObject != null && newBgObject is BgTileObject)
            {
                BgTileObject newBg = newBgObject as BgTileObject;

                IntVector2 tempBefore = _bgGuideTileCoord;
                _bgGuideTileCoord = pos;
                // MoveTemp tries the guide position and reports whether it is placeable. The
                // result chooses between committing the move and only moving the guide arrow.
                _isPlaceableBgGuide = newBg.MoveTemp( _bgGuideTileCoord );

                if (_isPlaceableBgGuide == true)
                {
                    // In the commit branch tileCoord is set to pos, the old and new coordinates
                    // are recorded as a move, and leaving and re-entering select-move mode
                    // rebuilds the selection at the new tile.
                    if (newBg.tileCoord.Equals(_bgGuideTileCoord) == false)
                    {
                        _isSomethingMoved = true;
                        _movedOldTileCoord = newBg.tileCoord;
                        _movedNewTileCoord = _bgGuideTileCoord;

                        if (_movedOldTileCoord.x != _movedNewTileCoord.x ||
                            _movedOldTileCoord.y != _movedNewTileCoord.y)
                        {
					        newBg.tileCoord = _movedNewTileCoord;
                        }

                        BgTileObject clickedBgObject = newBg;
                        QuitSelectMoveMode();
                        EnterSelectMoveMode(clickedBgObject);
                    }
                    else
                    {
                        // When the object is already at pos, a multi-selectable object only needs
                        // its tile entry written back.
                        if(newBg is IBgMultiSelectable)
                        {
                            myPlayerData.bgData.SetTile(newBg.tileCoord.x, newBg.tileCoord.y, newBg);
                        }
                    }

                    if (showEffect == true)
                    {
                        List<BgObject> movedBgList = new List<BgObject>(1);
                        movedBgList.Add(newBgObject);
                        PlayPlaceEffectAndSound(movedBgList);
                    }
                }
                else
                {
                    // When the spot is not placeable, only the guide arrow moves and is colored as
                    // blocked; the object's tileCoord is left as it was.
                    if (_selectArrowController != null)
                    {
                        Vector3 guideArrowPos = Main.instance.quarterMapSubController.GetPositionFromLayer(_bgGuideTileCoord.x, -_bgGuideTileCoord.y, -3.8f);
                        _selectArrowController.SetGuideArrowPos(guideArrowPos, _isPlaceableBgGuide);
                    }

                    if(newBgObject is IBgMultiSelectable)
                    {
                        // The old guide tile is emptied and its neighbours arranged again if the
                        // object occupied it, or if the previous spot had been placeable.
                        if (myPlayerData.bgData.GetTile(tempBefore.x, tempBefore.y) == newBgObject || _isLastTilePlaceableTile)
                        {
                            myPlayerData.bgData.SetTile(tempBefore.x, tempBefore.y, null);

                            ArrangeAroundGo(new IntVector2[1] { tempBefore });
                        }

                        if (_isPlaceableBgGuide)
                        {
                            myPlayerData.bgData.SetTile(_bgGuideTileCoord.x, _bgGuideTileCoord.y, newBg);

                            ArrangeAroundGo(new IntVector2[1] { _bgGuideTileCoord });

                            myPlayerData.bgData.SetTile(_bgGuideTileCoord.x, _bgGuideTileCoord.y, null);

                            (newBgObject as IBgMultiSelectable).ArrangeByTileCoordinate(_bgGuideTileCoord);
                        }
                        else if (_isLastTilePlaceableTile)
                        {
                            (newBgObject as IBgMultiSelectable).ArrangeToInitialTile();
                        }

                        // The placeable result for this spot is remembered, so that the next step
                        // knows whether the previous guide tile has to be vacated.
                        _isLastTilePlaceableTile = _isPlaceableBgGuide;
                    }
                }

				// The camera pans to the restored position at its current size.
				Main.instance.quarterMapSubController.TweenZoom(new Vector3(pos.x, 0f, -pos.y),
				                                                Main.instance.quarterMapSubController.quarterMapCamera.orthographicSize,
				                                                0.3f);
            }            
        }

        /// <summary>
        /// Takes a snapshot of every member of the multi-selection at its last placeable
        /// coordinate, in group order. The same coordinates go into bgList and
        /// lastPlaceablePosList: the first list lets undo move the group, the second lets undo
        /// restore those coordinates.
        /// </summary>
        protected override void CreateUndoDataForMovingMultiBg(IntVector2 oldPos, bool placeablePosition, bool createUndoData)
        {
            if (createUndoData == true)
            {
                UndoCommandData undoData = new UndoCommandData(UndoCommandData.UndoCommandType.MultiMovePosition);
                undoData.isPlaceablePosition = placeablePosition;

                for (int i = 0; i < multiSelectableObjectGroup.bgMultiSelectableObjectList.Count; i++)
                {
                    BgMultiSelectableObject multiObj = multiSelectableObjectGroup.bgMultiSelectableObjectList[i];
                    IntVector2 coord = new IntVector2(multiObj.lastPlaceableCoordPos.x, multiObj.lastPlaceableCoordPos.y);
					undoData.bgList.Add(new BgObjectTileCoordData(Convert.ToInt32(multiObj.bgObject.id), multiObj.bgObject.bgType, coord));
                    undoData.lastPlaceablePosList.Add(coord);
                }

                PushUndo(undoData, true);
            }
        }

        /// <summary>
        /// Moves the current multi-selection back so that its first member sits on the first stored
        /// coordinate. The first and last uids are looked up only to check that both still exist
        /// and to anchor the group at the first object's tile.
        /// </summary>
        private void UndoMultiMoveBgObject(List<BgObjectTileCoordData> list, bool showEffect)
        {
            BgObjectTileCoordData tileData = list.ElementAt(0);
            BgData myBgData = myPlayerData.bgData;
            BgTileObject firstBg = myBgData.GetBgObject(tileData.uid.ToString()) as BgTileObject;
            BgObjectTileCoordData tileData2 = list.ElementAt(list.Count - 1);
            BgData myBgData2 = myPlayerData.bgData;
            BgTileObject lastBg = myBgData2.GetBgObject(tileData2.uid.ToString()) as BgTileObject;
            IntVector2 recoveryPos = list.ElementAt(0).tileCoord;

            if (firstBg != null && lastBg != null)
            {
                selectArrowController.HideGuideArrow();

                multiSelectableObjectGroup.SetCorrectVecByClick( firstBg.tileCoord );

                // The state is set to SELECT_MULTI_MOVE before the group is moved, so the group
                // calls and the later arrow update act as they do in an ordinary multi move.
                state = StateType.SELECT_MULTI_MOVE;

                // MoveTempTileGridPosForGroup tests the target position. Only when it fits is the
                // group committed there and its last placeable coordinates refreshed.
                if (multiSelectableObjectGroup.MoveTempTileGridPosForGroup(recoveryPos, true, showEffect, false, true ) == true )
                {
                    multiSelectableObjectGroup.SetTileGridPosForGroup(recoveryPos, true, showEffect, false, true);
                    multiSelectableObjectGroup.SetLastPlaceableCoord();
                }
                else
                {                    
                    // Undo pops this command first, so this reads the entry below it, if any.
                    UndoCommandData undoData = _undoCommandList.Count > 0 ? _undoCommandList.Peek() : new UndoCommandData(UndoCommandData.UndoCommandType.NONE);

                    // If that lower entry is a multi move or rotation that ended unplaceable,
                    // belongs to the same group (same first and last ids, same member count), its
                    // stored coordinates are copied back as the members' last placeable
                    // coordinates.
                    if(undoData.type == UndoCommandData.UndoCommandType.MultiRotate || 
                        undoData.type == UndoCommandData.UndoCommandType.MultiMovePosition)
                    {
                        if (undoData.isPlaceablePosition == false)
                        {
                            if (_multiSelectableObjectGroup.bgMultiSelectableObjectList[0].bgObject.id.CompareTo(firstBg.id) == 0 &&
                                _multiSelectableObjectGroup.bgMultiSelectableObjectList[_multiSelectableObjectGroup.bgMultiSelectableObjectList.Count - 1].bgObject.id.CompareTo(lastBg.id) == 0 )
                            {
                                if (undoData.lastPlaceablePosList.Count == _multiSelectableObjectGroup.bgMultiSelectableObjectList.Count)
                                {
                                    for (int i = 0; i < undoData.lastPlaceablePosList.Count; i++)
                                    {
                                        IntVector2 coord = undoData.lastPlaceablePosList[i];
                                        _multiSelectableObjectGroup.bgMultiSelectableObjectList[i].lastPlaceableCoordPos = new IntVector2(coord.x, coord.y);
                                    }
                                }
                            }
                        }
                    }
                }

                // The guide arrow is placed at the origin of the group's selection rect plus the
                // camera offset, and sized by that rect.
                Vector3 pos = new Vector3(multiSelectableObjectGroup.GetMultiSelectRect().x, 0f, -multiSelectableObjectGroup.GetMultiSelectRect().y);
                Rect pivotRect = new Rect(0f, 0f, multiSelectableObjectGroup.GetMultiSelectRect().width, multiSelectableObjectGroup.GetMultiSelectRect().height);
                selectArrowController.ShowGuideArrow(null, pos + QuarterMapSubController.QUATER_CAMERA_POS * 1.0f, pivotRect, -1, true);

                // Floor tiles under the group are colored by whether its temporary position is
                // placeable.
                _selectArrowController.SetColorFloorSelectedTiles(_multiSelectableObjectGroup.isPlaceableInTempMoving);

                // The drag anchor is reset to the first object, so a following drag starts from
                // where the group now is.
                _lastSelectedMultiTileCoord = new IntVector2( firstBg.tileCoord.x, firstBg.tileCoord.y );
                _didSelectMoved = false;
                CheckBgGuideTileCoordForMultiBg();

                Main.instance.quarterMapSubController.TweenZoom(new Vector3(recoveryPos.x, 0f, -recoveryPos.y),
                                                                Main.instance.quarterMapSubController.quarterMapCamera.orthographicSize,
                                                                0.3f);
            }
        }

        /// <summary>
        /// Takes the same snapshot as a multi move but types the entry MultiRotate. Undo reverses
        /// it by rotating the group, and ForceUndo discards it.
        /// </summary>
        protected override void CreateUndoDataForRotatingMultiBg(IntVector2 oldPos, bool placeablePosition, bool createUndoData)
        {
            if (createUndoData == true)
            {
                UndoCommandData undoData = new UndoCommandData(UndoCommandData.UndoCommandType.MultiRotate);
                undoData.isPlaceablePosition = placeablePosition;

                for (int i = 0; i < multiSelectableObjectGroup.bgMultiSelectableObjectList.Count; i++)
                {
                    BgMultiSelectableObject multiObj = multiSelectableObjectGroup.bgMultiSelectableObjectList[i];
                    IntVector2 lastPlaceableCoord = new IntVector2(multiObj.lastPlaceableCoordPos.x, multiObj.lastPlaceableCoordPos.y);
					undoData.bgList.Add(new BgObjectTileCoordData(Convert.ToInt32(multiObj.bgObject.id), multiObj.bgObject.bgType, lastPlaceableCoord));
                    undoData.lastPlaceablePosList.Add(lastPlaceableCoord);
                }

                PushUndo(undoData, true);
            }
        }

        /// <summary>
        /// Reverses a rotation by calling RotateMultipleObject(true) on the current group.
        /// </summary>
        private void UndoForRotatingMultiBg(List<BgObjectTileCoordData> list, bool isPlaceablePosition, bool showEffect)
        {
            RotateMultipleObject(true);
        }

        /// <summary>
        /// Puts each listed object back from the inventory at its stored coordinate. With
        /// onlyRecovery set, it only restores placement, which is what a restored session needs.
        /// Otherwise it also reselects the objects, pans the camera and can play the place effect.
        /// </summary>
        private void UndoMoveToInventory(List<BgObjectTileCoordData> list, bool showEffect, bool onlyRecovery)
        {
            if (list == null || list.Count < 1) return;

            QuitSelectMoveMode();

            List<BgObject> bgObjectList = new List<BgObject>(list.Count);
            BgObjectTileCoordData tileData = list.ElementAt(0);
            BgData myBgData = myPlayerData.bgData;
            BgTileObject firstBg = myBgData.GetBgObject(tileData.uid.ToString()) as BgTileObject;
            BgObjectTileCoordData tileData2 = list.ElementAt(list.Count-1);
            BgData myBgData2 = myPlayerData.bgData;
            BgTileObject lastBg = myBgData2.GetBgObject(tileData2.uid.ToString()) as BgTileObject;

            for (int i = 0; i < list.Count; i++)
            {
                BgObjectTileCoordData itemData = list[i];

                // Find on this struct list returns a default value, not null, when no uId matches.
                // The code tells that case apart by comparing bgType with NONE.
                TempInventoryData inventoryData = _temporaryBgInventory.Find(x => x.uId == itemData.uid);

                if (inventoryData.bgType != BgType.NONE)
                {
                    string uid = inventoryData.uId.ToString();

                    // ShowBgObject runs only for an entry that was actually removed, so each
                    // object leaves the inventory once.
                    if (_temporaryBgInventory.Remove(inventoryData) == true)
                    {
                        BgObject resultBgObject = myPlayerData.bgData.ShowBgObject(uid, itemData.tileCoord, true);

                        if (resultBgObject != null)
                        {
                            // The object's entry leaves the hud inventory list and its positions
                            // are recalculated for the new tile.
                            _editHud.DestroyBgListComponent(resultBgObject);
                            resultBgObject.compBgObject.CalculatePositions();

                            // In recovery, a multi-selectable object arranges its neighbours and
                            // writes itself into its tile.
                            if(onlyRecovery)
                            {
                                if( resultBgObject is IBgMultiSelectable )
                                {
                                    BgTileObject bg = resultBgObject as BgTileObject;

                                    ArrangeAroundGo(new IntVector2[1] { bg.tileCoord });

                                    myPlayerData.bgData.SetTile(bg.tileCoord.x, bg.tileCoord.y, bg);
                                }
                            }

                            bgObjectList.Add(resultBgObject);
                        }

                        // A hero temple that comes back also gets its hero object created again.
                        if (resultBgObject is BgHeroTemple)
                        {
                            CreateHeroObjectGo((resultBgObject as BgHeroTemple).currentHero);
                        }
                    }
                }
            }


            // Recovery stops here, with no selection, camera move or effect.
            if (onlyRecovery) return;

            // Two or more entries rebuild the multi-selection from the first and last objects; a
            // single entry enters single select-move mode.
            if (list.Count >= 2 )
            {
                if (firstBg != null && lastBg != null && CheckMultiSelectionMode(firstBg, lastBg) == true)
                {                    
                    _multiSelectableObjectGroup.ArrangeInitially();

                    CheckBgGuideTileCoordForMultiBg();
                }
            }
            else
            {
                if (firstBg != null)
                {
                    EnterSelectMoveMode(firstBg);
                }
            }

            // The camera pans to the first restored object at its current size.
            Main.instance.quarterMapSubController.TweenZoom(new Vector3(firstBg.tileCoord.x, 0f, -firstBg.tileCoord.y),
                                                            Main.instance.quarterMapSubController.quarterMapCamera.orthographicSize,
                                                            0.3f);


            if (showEffect == true)
            {
                PlayPlaceEffectAndSound(bgObjectList);
            }
        }

        #endregion


        public EditController() : base()
        {
        }

        public override void QuitTryProduct()
        {
        }

        /// <summary>
        /// Obstacles and external objects get no menu. A guild hall of level -1 counts as a banner:
        /// it shows its name label but opens no try buttons, and remove mode never removes it.
        /// </summary>
        public override void OpenBgMenu(BgObject bgObject)
        {
            if(bgObject is BgObstacle || bgObject is BgExternalObject) return;

            bool isBanner = false;

            if (bgObject.bgType == BgType.GUILDHALL && bgObject.bgProductTable.level == -1) isBanner = true;

            // In remove mode a tap first records a select entry and then moves the object to the
            // inventory with its own entry. A single Undo then returns the object and, through the
            // tail of Undo, also pops the select entry underneath.
            if(_isRemoveMode == true && isBanner == false)
            {
                CreateUndoDataForSelectOrDeselectObject(bgObject as BgTileObject, null, true, true);
                MoveToInventory(System.Convert.ToInt32(bgObject.id), true, true, false);
            }
            else
            {
                _editHud.OpenBgNameLabel(bgObject);

                selectedUIbgObject = bgObject;

                // TryEdit shows the remove button, or remove and rotate in multi move, for this
                // object's product.
                if (isBanner == false) TryEdit(bgObject.bgProductTable);
            }
        }

        /// <summary>
        /// Hides the name label and the try buttons and re-enables the touch action button.
        /// </summary>
        public override void CloseBgMenu()
        {
            _editHud.CloseBgNameLabel();
            DestroyTryEditButtons();
        }

        public override void Init()
        {
            base.Init();
        }

        /// <summary>
        /// Entry point of edit mode. Two PlayerData objects are built from the same dictionary:
        /// myPlayerData is edited and linked to Main, and _originalPlayerData stays as the baseline
        /// that moves are compared against. Guild data is built from the dictionary only when Main
        /// has none yet. Loading continues in ActivateInterval.
        /// </summary>
        public virtual void Activate(Dictionary<string, object> playerDataDic, int serverPresetVer, string EncodedPresetData)
        {
            // The idle timer is reset, so the idle check in Update counts from entry into the
            // mode.
            JGUI.instance.lastInputedTime = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();

            currentControllerType = ControllerType.EDIT;
            Main.instance.currentController = this;
            Main.instance.backButtonAction = null;
            TimerManager.instance.speed = 1f;
            Main.instance.gameMode = Main.GameModeType.EDIT;
            // The loading state stays LOADING until ActivateInterval sets LOAD_COMPLETE.
            Main.instance.gameModeLoadingState = Main.GameModeLoadingState.LOADING;
            _showReloadingPopup = false;

            myPlayerData = new PlayerData(Main.instance.myPlayerDataManager.userId, true);
            _originalPlayerData = new PlayerData(Main.instance.myPlayerDataManager.userId, true);

            // 메인 싱글톤에 링크될 playerData
            Main.instance.myPlayerDataManager.playerData = myPlayerData;
            myPlayerData.Deserialize(playerDataDic);
            myPlayerData.ArrangeData();

            // 길드 정보
            Player.Guild.GuildData guildData = Main.instance.guildDataManager.myGuildData;            
            if (guildData == null)
            {
                guildData = new Player.Guild.GuildData(myPlayerData);
                Main.instance.guildDataManager.myGuildData = guildData;

                guildData.Deserialize(playerDataDic);
                guildData.ArrangeData();
            }
            myPlayerData.SetGuildData(guildData);

            // 임시 버전, 오리지널 버전도 선언해둔다.
            _originalPlayerData.Deserialize(playerDataDic);
            // Only the original copy's bgData is arranged.
            _originalPlayerData.bgData.ArrangeData();

            StartCoroutine(ActivateInterval(serverPresetVer, EncodedPresetData));
        }

        /// <summary>
        /// Loads the scene in steps, with loading progress at 40, 60, 80 and 100, then sets up the
        /// hud, preset data, undo stack and touch input. Game input is allowed only at the very
        /// end, after the loading hud has closed.
        /// </summary>
        protected IEnumerator ActivateInterval(int serverPresetVer, string EncodedPresetData)
        {
            GameQualityTable.GameQuailityRecord gameQuality = GameQualityTable.instance.GetGameQualityRecordByType(Settings.instance.gameQualityType);
            // On low-spec devices, or when the quality settings ask for it, hidden popups and
            // windows are destroyed before unused assets are unloaded.
            if (JWWW.instance.myIni.lowSpec == true || gameQuality.clearWindowPopup == true || Main.instance.clearWindowPopup == true)
            {
                PopupManager.instance.DestroyInvisibleWindows();
                WindowManager.instance.DestroyInvisibleWindows();
            }
            yield return null;

            yield return StartCoroutine(ResourceManager.instance.UnloadUnusedAssets());
            yield return StartCoroutine(NguiController.instance.SetLoadingProgress(40f, string.Empty));
            CreateAudioController();

            state = StateType.NORMAL;

            // Scroll bounds and scenery depend on the game mode. Normal edit uses the town bounds
            // and creates scenery; guild edit uses the fort bounds and creates no scenery.
            switch (Main.instance.gameMode)
            {
                case Main.GameModeType.EDIT:
                    Main.instance.quarterMapSubController.Activate(null, ConfigDataTable.instance.scrollMinX, ConfigDataTable.instance.scrollMaxX, ConfigDataTable.instance.scrollMinZ, ConfigDataTable.instance.scrollMaxZ);
                    CreateScenery();
                    CreateBgIslandCoverCloud(bgIslandCoverCloudNormalResourcePath);
                    break;
                case Main.GameModeType.EDIT_GUILD:
                    Main.instance.quarterMapSubController.Activate(null, ConfigDataTable.instance.guildFortScrollMinX, ConfigDataTable.instance.guildFortScrollMaxX, ConfigDataTable.instance.guildFortScrollMinZ, ConfigDataTable.instance.guildFortScrollMaxZ);
                    CreateBgIslandCoverCloud(BgIslandCoverCloudGuildResourcePath);
                    break;
            }
            yield return StartCoroutine(NguiController.instance.SetLoadingProgress(60f, string.Empty));

            CreateJEffect();
            yield return StartCoroutine(NguiController.instance.SetLoadingProgress(80f, string.Empty));

            CreateAllBgObjectGo();
            Main.instance.quarterMapSubController.InitTileCanDeploy(Color.white);

            CreateHeroObjectGo();

            yield return StartCoroutine(NguiController.instance.SetLoadingProgress(100f, string.Empty));
            NguiController.instance.ActivateHud(NguiController.HudType.Edit);

            // _editHud has to be set before CreatePresetData, which updates the slot buttons and
            // the inventory list through it.
            _editHud = NguiController.instance.editHud.GetComponent<EditHud>();

            _editHud.Init();
            CreatePresetData(serverPresetVer, EncodedPresetData);

            // The undo stack is emptied and the undo button disabled, so nothing done during setup
            // can be undone.
            ClearUndoList();
            CheckUndoCount();

            Main.instance.gameModeLoadingState = Main.GameModeLoadingState.LOAD_COMPLETE;

            yield return null;

            PlayBackgroundMusic();
            myPlayerData.bgData.UpdateCanDeployArea(true);

            // The group, arrow controller and touch handlers are created only after loading is
            // complete; touches are then forwarded from Update.
            multiSelectableObjectGroup = new BgMultiSelectableObject(null);
            selectArrowController = new SelectArrowController();

            _touchController = new TouchController();
            _touchController.OnTouchBeganHandler += OnTouchBegan;
            _touchController.OnTouchMovedHandler += OnTouchMoved;
            _touchController.OnTouchEndedHandler += OnTouchEnded;

            yield return StartCoroutine(NguiController.instance.DeactivateLoadingHud());
            yield return StartCoroutine(ResourceManager.instance.UnloadUnusedAssets());

			NguiController.instance.HideProgressDialog();
            // Enabling the component starts Update and LateUpdate.
            base.enabled = true;
            JGUI.instance.isGameInputAllowed = true;
        }

        /// <summary>
        /// Chooses the starting layout. With a server version above 0, a local session at least as
        /// new is restored; otherwise the server presets are decoded and the player's saved slot is
        /// applied. With version 0 or below, the raw string is kept, slot 0 is used and every
        /// object starts in the inventory.
        /// </summary>
        private void CreatePresetData(int serverPresetVer, string EncodedPresetData)
        {
            _temporaryBgInventory = new List<TempInventoryData>();
            _undoCommandList = new Stack<UndoCommandData>();
            _presetData = new PresetData(serverPresetVer);

            if (serverPresetVer > 0)
            {
                // 임시로 저장된 애들이 있는지 확인부터...
                if (CheckTemporaryAllData(serverPresetVer) == true)
                {
                    // After a restore, _currentSelectedSlot comes from PlayerPrefs while the
                    // server slot comes from the original data, and the session is marked unsaved.
                    _serverSelectedSlot = _originalPlayerData.basicData.currentSelectedPresetSlot;
                    _savedCurrentStatus = false;
                    _editHud.ActivateSlot(_currentSelectedSlot);
                    return;
                }
                else
                {
                    if (string.IsNullOrEmpty(EncodedPresetData) == false)
                    {
                        // Base64 is decoded, the bytes are inflated to UTF-8 JSON, and the JSON is
                        // parsed to a dictionary: the reverse of the steps in RequestPresetSave.
                        byte[] encodedData = System.Convert.FromBase64String(EncodedPresetData);
                        string strData = Decode(encodedData);
                        Dictionary<string, object> deserializedDic = Json.Deserialize(strData) as Dictionary<string, object>;
                        _presetData.Deserialize(deserializedDic);
                    }

                    _currentSelectedSlot = -1; // 서버로부터의 데이터 배치시 비교하면 안되기 때문에 미확정값을 대입.
                    _savedCurrentStatus = true;
                    // _savedCurrentStatus is true at this point, so ChangeSlot applies the slot
                    // directly instead of asking whether to save.
                    ChangeSlot(_originalPlayerData.basicData.currentSelectedPresetSlot, false); // 원래 사용자가 가지고 있던 슬롯의 배치로 바꿔준다.

                    _serverSelectedSlot = _currentSelectedSlot;

					_editHud.ActivateSlot(_currentSelectedSlot);
                }
            }
            else
            {
                _encodedPresetData = EncodedPresetData;
                _currentSelectedSlot = 0;
                _savedCurrentStatus = true;

                _serverSelectedSlot = _currentSelectedSlot;

                _editHud.ActivateSlot(_currentSelectedSlot);
                MoveToInventoryAll(false); // edit 컨트롤러가 시작하자마자 모든걸 inventory로 만들어버린다.
            }

            // This is not reached after a restored session, because of the early return, so a
            // restored session stays marked unsaved.
            InitializeChangeCount();
        }

        /// <summary>
        /// Restores a session kept in PlayerPrefs. It returns false when no version is stored, and
        /// also when the server version is newer, in which case the stale copy is deleted first.
        /// For example, a stored 5 is restored against server 5 or 4 and discarded against server
        /// 6.
        /// </summary>
        private bool CheckTemporaryAllData(int serverPresetVer)
        {
            _temporarySavePresetVer = PlayerPrefs.GetInt(PREF_KEY_VER, -1);
            if (_temporarySavePresetVer == -1) return false;

            if (serverPresetVer > _temporarySavePresetVer)
            {
                DeleteTemporaryAllData();
                return false;
            }

            // GetInt without a default returns 0 when the key is missing.
            _currentSelectedSlot = PlayerPrefs.GetInt(PREF_KEY_SELECTED_SLOT);


            Dictionary<string, object> dicPreset = null;
            string encodedPresetData = PlayerPrefs.GetString(PREF_KEY_PRESET_DATA, string.Empty);
            if (encodedPresetData != string.Empty)
            {
                byte[] decodedPresetData = Convert.FromBase64String(encodedPresetData);
                encodedPresetData = Decode(decodedPresetData);

                if (string.IsNullOrEmpty(encodedPresetData) == false)
                    dicPreset = Json.Deserialize(encodedPresetData) as Dictionary<string, object>;
            }

            Dictionary<string, object> dicSimpleBgData = null;
            string encodedSimpleBgData = PlayerPrefs.GetString(PREF_KEY_VISIBLE_BGDATA, string.Empty);
            if (encodedSimpleBgData != string.Empty)
            {
                byte[] decodedSimpleBgData = Convert.FromBase64String(encodedSimpleBgData);
                encodedSimpleBgData = Decode(decodedSimpleBgData);

                if (string.IsNullOrEmpty(encodedSimpleBgData) == false)
                    dicSimpleBgData = Json.Deserialize(encodedSimpleBgData) as Dictionary<string, object>;
            }


            
            // All objects are hidden first, and then only those in the saved visible layout are
            // shown again, so anything not in that layout stays in the inventory.
            MoveToInventoryAll(false);

            var bgPresetList = new List<BgObjectTileCoordData>();
            var bgHotPreset = DictionaryExtension.GetObject<string, object>(dicSimpleBgData, "BGOBJECTS") as Dictionary<string, object>;
            List<string> keys = bgHotPreset.Keys.ToList();
            // The keys are uid strings sorted by number, so "9", "10", "100" come in that order
            // rather than the string order "10", "100", "9".
            keys.Sort((cmp1, cmp2) => Convert.ToInt32(cmp1).CompareTo(Convert.ToInt32(cmp2)));

            for (int i = 0; i < keys.Count; i++)
            {
                string itemKey = keys[i];
                BgObjectTileCoordData item = new BgObjectTileCoordData();
                item.Deserialize(bgHotPreset[itemKey] as Dictionary<string, object>);
                bgPresetList.Add(item);
            }

            // onlyRecovery is true, so the saved layout is restored without selection, camera
            // move, effect or undo entry.
            UndoMoveToInventory(bgPresetList, false, true);
            // Preset slots and their version are replaced by the saved copy.
            _presetData.Deserialize(dicPreset);

            // A one-button popup tells the user that the session was restored; its button only
            // dequeues the popup.
            var initPopup = new OneButtonPopup.InitArguments();
            initPopup.titleText = LocalizationTable.instance.GetString(LocalizationType.ServerSystemMessage_Waiting_Title);
            initPopup.descText = LocalizationTable.instance.GetString(LocalizationType.EditMode_RecoverSession);
            initPopup.buttonText = LocalizationTable.instance.GetString(LocalizationType.AttackHud_OK);
            initPopup.buttonClickHandler = DequeuePopup;
            initPopup.buttonArg = null;

            PopupManager.instance.Enqueue<OneButtonPopup>(initPopup);

            return true;
        }

        /// <summary>
        /// Writes the session to PlayerPrefs. Nothing is written in guild edit mode or before the
        /// preset data and player data exist. The stored version is _presetData.presetDataVersion,
        /// which CheckTemporaryAllData later compares with the server version.
        /// </summary>
        private void SaveTemporaryAllData()
        {
            if (_presetData == null || myPlayerData == null)
                return;

            if (Main.instance.gameMode == Main.GameModeType.EDIT_GUILD) return;

            // 프리셋 정보.
            PlayerPrefs.SetInt(PREF_KEY_VER, _presetData.presetDataVersion);
            PlayerPrefs.SetInt(PREF_KEY_SELECTED_SLOT, _currentSelectedSlot);
            var presetData = _presetData.Serialize();
            string strData = Json.Serialize(presetData);
            byte[] encodedData = Encode(strData);
            PlayerPrefs.SetString(PREF_KEY_PRESET_DATA, Convert.ToBase64String(encodedData));

            //  배치정보.
            var dicBgData = myPlayerData.bgData.SerializeSimpleOnlyBgTileObject(true);
            var strBgData = Json.Serialize(dicBgData);
            encodedData = Encode(strBgData);
            PlayerPrefs.SetString(PREF_KEY_VISIBLE_BGDATA, Convert.ToBase64String(encodedData));

            // PlayerPrefs.Save writes the keys to storage at once instead of waiting for the app
            // to quit.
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
        /// Tears the mode down. The menu closes and the hud switches off first, then disabling the
        /// component stops Update, and then scene objects, audio and timers are destroyed. The
        /// inventory list and undo stack end up null, so any later use needs a new Activate.
        /// </summary>
        public override void Deactivate()
        {
            CloseBgMenu();

            NguiController.instance.RemoveProgressBarAll();
            NguiController.instance.ActivateHud(NguiController.HudType.None);
            Main.instance.gameModeLoadingState = Main.GameModeLoadingState.NONE;

            base.enabled = false;

            DestroyBgIslandCoverCloud();
            DestroyScenery();
            Main.instance.quarterMapSubController.Deactivate();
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

			GameQualityTable.GameQuailityRecord gameQuality = GameQualityTable.instance.GetGameQualityRecordByType(Settings.instance.gameQualityType);
            // The edit hud object is destroyed only when the quality settings or Main ask for it.
            if (gameQuality.clearHud == true || Main.instance.clearHud == true)
            {
                UnityEngine.Object.Destroy(NguiController.instance.editHud.gameObject);
            }
        }

        /// <summary>
        /// Popup handler that dequeues the popup only while an edit mode is active.
        /// </summary>
        public void DequeuePopup(object arg)
        {
            if (Main.instance.gameMode == Main.GameModeType.EDIT || Main.instance.gameMode == Main.GameModeType.EDIT_GUILD)
            {
                PopupManager.instance.Dequeue();
            }
        }

        /// <summary>
        /// Commits the current layout as the new baseline and returns false, without committing,
        /// while any object is still in the inventory. Normal mode saves the current slot and sends
        /// an action log for each moved building; guild mode sends a fort edit request.
        /// </summary>
        public bool ApplyToMyBgData()
        {
            QuitSelectMoveMode();

            if (IsInventoryEmpty() == false)
                return false;

            
            if (Main.instance.gameMode == Main.GameModeType.EDIT)
            {
                SaveToCurrentSlot();

                CreateBuildingMoveActionLog();
            }
            else
            {
                // In guild mode the request is sent, and the original data is overwritten with the
                // edited layout right away, without waiting for the response. On an error the town
                // is read again from the server.
                CreateBuildingMoveNetworkRequest((errorType, data) =>
                {
                    if (errorType != ServerErrorType.NONE)
                    {
                        NetworkManager.instance.ShowSystemMessageServerError(errorType, 5f);
                        NetworkManager.instance.RequestMyGuildTownRead(Main.instance.guildController.townType, ResponseGuildTownRead);
                        return;
                    }
                });
            }

            return true;
        }

        /// <summary>
        /// Popup handler for leaving the mode. arg is a boxed bool meaning save first; null means
        /// no save.
        /// </summary>
        public void ExitToBuildMode(object arg)
        {
            QuitSelectMoveMode();

            bool isSave = false;
            if (arg != null)
            {
                isSave = (bool)arg;
            }

            PopupManager.instance.Dequeue();
            QuitSelectMoveMode();

            WindowManager.instance.PopAllWindow();

            if (Main.instance.gameMode == Main.GameModeType.EDIT)
            {
                // applylocal || exitsave
                if (isSave == true)
                {
                    SaveToCurrentSlot();
                }

                // Normal mode always requests a preset save, and ResponsePresetSave exits whatever
                // the result.
                StartCoroutine(RequestPresetSave());
            }
            else
            {
                // exit || exitsave
                if(isSave == true)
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
        /// On an error in guild mode, a failure popup is shown whose OK button reads the town
        /// again. On success the town is read, and ResponseGuildTownRead then exits.
        /// </summary>
        private void ResponseBuildingMove(ServerErrorType errorType, object data)
        {
            if(errorType != ServerErrorType.NONE)
            {
                if(Main.instance.gameMode == Main.GameModeType.EDIT_GUILD)
                {
                    PopupManager.instance.Dequeue();

                    var errorPopup = new OneButtonPopup.InitArguments();
                    errorPopup.titleText = LocalizationTable.instance.GetString(LocalizationType.GuildWarEdit_FailedTitle);
                    errorPopup.descText = LocalizationTable.instance.GetString(LocalizationType.GuildWarEdit_FailedDesc);
                    errorPopup.buttonText = LocalizationTable.instance.GetString(LocalizationType.AttackHud_OK);
                    errorPopup.buttonClickHandler = (arg) => 
                    {
                        PopupManager.instance.Dequeue();
                        NetworkManager.instance.RequestMyGuildTownRead(Main.instance.guildController.townType, ResponseGuildTownRead);
                    };
                    errorPopup.buttonArg = null;

                    PopupManager.instance.Enqueue<OneButtonPopup>(errorPopup);
                }
                
                return;
            }

            NetworkManager.instance.RequestMyGuildTownRead(Main.instance.guildController.townType, ResponseGuildTownRead);
        }

        /// <summary>
        /// On a read error it returns without exiting; on success it keeps the data for the guild
        /// controller and exits.
        /// </summary>
        private void ResponseGuildTownRead(ServerErrorType errorType, object data)
        {
            if(errorType != ServerErrorType.NONE) return;
            
            _exitParam = data;

            StartCoroutine(ExitInterval());            
        }

        /// <summary>
        /// The mode and argument are not used; leaving always goes through ExitInterval.
        /// </summary>
        public override void Exit(Main.GameModeType mode, object argument)
        {    
            StartCoroutine(ExitInterval());
        }

        /// <summary>
        /// Leaves the mode after one progress step. Data for the next controller is prepared before
        /// Deactivate, because Deactivate clears _originalPlayerData and the preset data.
        /// </summary>
        private IEnumerator ExitInterval()
        {
            if (Main.instance.isFirstLoading == true)
            {
                yield return null;
            }
            else
            {
                yield return StartCoroutine(NguiController.instance.SetLoadingProgress(10f, string.Empty));
            }
			
			NguiController.instance.HideProgressDialog();

            if (Main.instance.gameMode == Main.GameModeType.EDIT)
            {
                // The original's slot is set to the server slot, so the build controller starts
                // from the last committed slot and not from an uncommitted switch.
                _originalPlayerData.basicData.currentSelectedPresetSlot = this._serverSelectedSlot;

                var data = _originalPlayerData.Serialize();

                Deactivate();
                // One frame passes between Deactivate and activating the next controller.
                yield return null;

                Main.instance.buildController.Activate(data, true);
            }
            else
            {
                // In guild mode _encodedPresetData is parsed as JSON before Deactivate and passed
                // on as the previous data.
                var beforeData = MiniJSON.Json.Deserialize(this._encodedPresetData) as Dictionary<string, object>;
                Deactivate();
                yield return null;

                Main.instance.guildController.Activate(beforeData, _exitParam as Dictionary<string, object>, Main.instance.myPlayerDataManager.playerData.basicData.guildUid, false, Main.GameModeType.GUILD_FORT, null, true);
            }
        }

        /// <summary>
        /// Goes through every tile object except obstacles, external objects and tombs, compares it
        /// with the object of the same id in the original data, and sends one action log for each
        /// object whose tile changed. The original is then overwritten with the working layout and
        /// the slots are synced.
        /// </summary>
        private void CreateBuildingMoveActionLog()
        {
            List<BgObject> bgList = myPlayerData.bgData.GetBgObjectsByType<BgTileObject>();

            for (int i = 0; i < bgList.Count; i++)
            {
                BgObject bg = bgList[i];
                if (bg is BgObstacle || bg is BgExternalObject || bg is BgTomb)
                    continue;

                BgTileObject bgTileObject = bg as BgTileObject;
                // Each id is looked up in the original data to get its tile before editing.
                BgTileObject originalBg = _originalPlayerData.bgData.GetBgObject(bgTileObject.id) as BgTileObject;

                if (originalBg.tileCoord.Equals(bgTileObject.tileCoord) == false)
                {
                    NetworkManager.instance.RequestActionLogBuildingMove(bgTileObject);
                }
            }

            // The working layout is copied into the original: the area tiles are cleared and the
            // simple layout is deserialized into it, so the next comparison starts from this
            // layout.
            var dicBgData = myPlayerData.bgData.SerializeSimpleOnlyBgTileObject(false);
            _originalPlayerData.bgData.SetBgObjectsAreaTileToNull();
            _originalPlayerData.bgData.DeserializeSimpleOnlyBgTileObject(dicBgData);
            // The chained assignment sets both the original's slot and the server slot to the
            // current slot.
            _originalPlayerData.basicData.currentSelectedPresetSlot = _serverSelectedSlot = _currentSelectedSlot;
        }

        /// <summary>
        /// Runs the same comparison as CreateBuildingMoveActionLog but collects the moved buildings
        /// as id to [x, y]; for example, building "42" moved to tile (10, 7) adds "42": [10, 7].
        /// The request goes out with the town type, and the original is overwritten straight away
        /// without waiting for the callback.
        /// </summary>
        private void CreateBuildingMoveNetworkRequest(JWWW.DelegateCallbackObjectData callback)
        {
            var movedBgDic = new Dictionary<string, object>();
            List<BgObject> bgList = myPlayerData.bgData.GetBgObjectsByType<BgTileObject>();

            for (int i = 0; i < bgList.Count; i++)
            {
                BgObject bg = bgList[i];
                if (bg is BgObstacle || bg is BgExternalObject || bg is BgTomb)
                    continue;

                BgTileObject bgTileObject = bg as BgTileObject;
                BgTileObject originalBg = _originalPlayerData.bgData.GetBgObject(bgTileObject.id) as BgTileObject;

                if (originalBg.tileCoord.Equals(bgTileObject.tileCoord) == false)
                {
                    int[] coord = new int[2] { bgTileObject.tileCoord.x, bgTileObject.tileCoord.y };
                    movedBgDic.Add(bgTileObject.id, coord);
                }
            }

            NetworkManager.instance.RequestGuildFortEdit((int)Main.instance.guildController.townType, movedBgDic, callback);

            var dicBgData = myPlayerData.bgData.SerializeSimpleOnlyBgTileObject(false);
            _originalPlayerData.bgData.SetBgObjectsAreaTileToNull();
            _originalPlayerData.bgData.DeserializeSimpleOnlyBgTileObject(dicBgData);
            _originalPlayerData.basicData.currentSelectedPresetSlot = _serverSelectedSlot = _currentSelectedSlot;
        }

        /// <summary>
        /// Shows progress and the loading hud, reports the slot, keeps a local copy of the session,
        /// and then sends the presets. The version sent is one above the current one: presets
        /// loaded as 5 are sent as 6.
        /// </summary>
        private IEnumerator RequestPresetSave()
        {
            NguiController.instance.ShowProgressDialog();
            yield return StartCoroutine(NguiController.instance.ActivateLoadingHud(NguiController.LoadingType.BUILD, 0, true));

            // This reports _serverSelectedSlot, which changes only when ApplyToMyBgData has
            // committed a layout.
            NetworkManager.instance.RequestActionLogPresetSlotChange(_serverSelectedSlot);
            yield return null;

            // The local copy keeps the current version. If the save fails, the copy is kept and
            // the next activation compares its version with the server's.
            SaveTemporaryAllData();
            yield return null;

            var presetData = _presetData.Serialize();
            string strData = Json.Serialize(presetData);
            byte[] encodedData = Encode(strData);
            NetworkManager.instance.RequestPresetSave(_presetData.presetDataVersion + 1, Convert.ToBase64String(encodedData), ResponsePresetSave);
        }

        /// <summary>
        /// Appends one JSON line plus a blank line to presetLog.txt in the temporary cache folder,
        /// with the local short time, the next version and the preset data.
        /// </summary>
        private void WritePresetSaveLog(int nextVer, Dictionary<string, object> data)
        {
            string path = Path.Combine(Application.temporaryCachePath, "presetLog.txt");
            using (StreamWriter writer = new StreamWriter(path, true, Encoding.UTF8))
            {
                var logData = new Dictionary<string, object>();
                logData.Add("Time", DateTime.Now.ToShortTimeString());
                logData.Add("Next Version", nextVer);
                logData.Add("Preset Data", data);

                writer.WriteLine(Json.Serialize(logData));
                writer.WriteLine();
            }
        }

        /// <summary>
        /// Appends a line in the same format, holding the loaded version instead of the next one.
        /// </summary>
        private void WritePresetLoadLog(int loadVer, Dictionary<string, object> data)
        {
            string path = Path.Combine(Application.temporaryCachePath, "presetLog.txt");
            using (StreamWriter writer = new StreamWriter(path, true, Encoding.UTF8))
            {
                var logData = new Dictionary<string, object>();
                logData.Add("Time", DateTime.Now.ToShortTimeString());
                logData.Add("Load Version", loadVer);
                logData.Add("Preset Data", data);

                writer.WriteLine(Json.Serialize(logData));
                writer.WriteLine();
            }
        }

        /// <summary>
        /// Only on success is the local session deleted. An error is shown and the saved copy
        /// kept; the mode is exited either way.
        /// </summary>
        public void ResponsePresetSave(ServerErrorType errorType, Dictionary<string, object> data)
        {
            if (errorType == ServerErrorType.NONE)
            {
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
        /// Acts only while the mode is enabled. Pausing saves the session and resuming deletes it,
        /// so a copy survives only if the app is ended while paused.
        /// </summary>
        private void OnApplicationPause(bool pauseStatus)
        {
            if (base.enabled)
            {
                if (pauseStatus)
                {
                    SaveTemporaryAllData();
                }
                else
                {
                    DeleteTemporaryAllData();
                }
            }
        }

        /// <summary>
        /// Once the reload popup is showing, nothing else runs. Otherwise, after the tutorial, if
        /// the server time since the last input is longer than reloadTimeWhenNoInput, action logs
        /// are synced, the session is saved and a system popup offers a reload. For example, last
        /// input at 1000 with a limit of 600 triggers at 1601.
        /// </summary>
        private void Update()
        {
            if (_showReloadingPopup)
                return;

            if (JGUI.instance.lastInputedTime != 0 &&
                Main.instance.myPlayerDataManager.isTutorialComplete &&
                JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() - JGUI.instance.lastInputedTime > ConfigDataTable.instance.reloadTimeWhenNoInput)
            {
                NetworkManager.instance.SyncActionLogData(null, true, false, true);
                SaveTemporaryAllData();

                PopupManager.instance.ShowMessageOK(LocalizationTable.instance.GetString(LocalizationType.SessionPopup_Title),
                                                    LocalizationTable.instance.GetString(LocalizationType.SessionPopup_Desc),
                                                    (arg) =>
                                                    {
                                                        Main.instance.Reload();
                                                    },
                                                    BasePopup.PopupType.SYSTEM, false, true);

                // Sleep returns to the system setting while the reload popup waits.
                Screen.sleepTimeout = SleepTimeout.SystemSetting;
                _showReloadingPopup = true;
                return;
            }

            // The camera is not updated while an object or a group is being dragged.
            if (state != StateType.SELECT_MOVE_DRAG && state != StateType.SELECT_MULTI_MOVE_DRAG)
            {
                Main.instance.quarterMapSubController.UpdateCamera();
            }

            if (_touchController != null)
            {
                _touchController.Update();
            }
        }

        /// <summary>
        /// LateUpdate runs after every Update, so the try buttons follow a camera that has already
        /// moved this frame.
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

        /// <summary>
        /// In multi-move or rotate states every group member goes to the inventory in one entry. In
        /// single select-move only a selected tile object goes, and never an obstacle or a tomb.
        /// </summary>
        public void MoveToInventory(bool createUndoData)
        {
            if (state == StateType.SELECT_MULTI_MOVE || state == StateType.SELECT_MULTI_ROTATE)
            {
                if (_multiSelectableObjectGroup.bgMultiSelectableObjectList.Count > 0)
                {
                    MoveToInventory(_multiSelectableObjectGroup.GetSelectedBgObjectsList(), createUndoData, true);
                }
            }
            else if (state == StateType.SELECT_MOVE)
            {
                if (_selectedBgObject != null &&
                    _selectedBgObject is BgTileObject &&
                    _selectedBgObject is BgObstacle == false &&
                    _selectedBgObject is BgTomb == false)
                {                    
                    MoveToInventory(Convert.ToInt32(_selectedBgObject.id), createUndoData, true, false);
                }
            }
        }

        // move camera
        private void MoveToInventory(int uId, bool createUndoData, bool showEffect, bool moveCamera)
        {
            // Hides one object by uid and adds it to the inventory. Banners and objects already in
            // the inventory are skipped, and nothing changes if HideBgObject fails.
            BgData myBgData = myPlayerData.bgData;
            BgObject bgObject = myBgData.GetBgObject(uId.ToString());
            if (bgObject != null && bgObject.bgType == BgType.GUILDHALL && bgObject.bgProductTable.level == -1) return;

            if (_temporaryBgInventory.Exists(x => x.uId == uId) == false)
            {
                BgTileObject bg = bgObject as BgTileObject;

                if (bg != null && myPlayerData.bgData.HideBgObject(bg, true) == true)
                {
                    // The entry records type, uid, level and size; MoveFromInventory later picks
                    // an entry by type and level and places it by size.
                    _temporaryBgInventory.Add(new TempInventoryData(bg.bgType, Convert.ToInt32(bg.id), bg.bgProductTable.level, bg.tileSize));
                    _editHud.AddBgListComponent(bg);

                    if (createUndoData == true)
                    {
                        // The entry stores the object's tile, which UndoMoveToInventory uses to
                        // show it there again.
                        UndoCommandData undoData = new UndoCommandData(UndoCommandData.UndoCommandType.MoveToInventory);
                        undoData.bgList.Add(new BgObjectTileCoordData(System.Convert.ToInt32(bg.id), bg.bgType, bg.tileCoord));
                        PushUndo(undoData, true);
                    }

                    QuitSelectMoveMode();

                    // The vacated tile is emptied and the neighbours arranged again without this
                    // object.
                    if (bg is IBgMultiSelectable)
                    {
                        myPlayerData.bgData.SetTile(bg.tileCoord.x, bg.tileCoord.y, null);

                        ArrangeAroundGo(new IntVector2[1] { bg.tileCoord });
                    }

                    if (moveCamera == true)
                    {
                        Main.instance.quarterMapSubController.TweenZoom(new Vector3(bg.tileCoord.x, 0f, -bg.tileCoord.y),
                                                                        Main.instance.quarterMapSubController.quarterMapCamera.orthographicSize,
                                                                        0.3f);
                    }

                    if (showEffect == true)
                    {
                        List<BgObject> destroyedBgList = new List<BgObject>(1);
                        destroyedBgList.Add(bg);
                        PlayPlaceEffectAndSound(destroyedBgList);
                    }

                    // 히어로 사원인 경우 히어로 object 제거
                    if (bg is BgHeroTemple)
                    {
                        DestroyHeroObjectGo((bg as BgHeroTemple).currentHero);
                    }
                }
            }
        }

        // pass camera
        private void MoveToInventory(List<BgObject> bgList, bool createUndoData, bool showEffect)
        {
            // Hides a list of objects as one undo entry. The group leaves select mode first only
            // when it has more than one member and its temporary position is not placeable.
            if (bgList == null || bgList.Count < 1) return;

            if (bgList.Count > 1 && _multiSelectableObjectGroup.isPlaceableInTempMoving == false)
            {
            	QuitSelectMoveMode();
            }

            // A single entry collects every hidden object, so one Undo returns the whole group.
            UndoCommandData undoData = new UndoCommandData(UndoCommandData.UndoCommandType.MoveToInventory);

            for (int i = 0; i < bgList.Count; i++)
            {
                BgObject bg = bgList[i];
                BgTileObject bgTileObject = bg as BgTileObject;

                if (_temporaryBgInventory.Exists(x => x.uId == Convert.ToInt32(bg.id)) == false)
                {
                    if (myPlayerData.bgData.HideBgObject(bg, true) == true)
                    {
                        _temporaryBgInventory.Add(new TempInventoryData(bg.bgType, Convert.ToInt32(bg.id), bg.bgProductTable.level, bgTileObject.tileSize));
                        _editHud.AddBgListComponent(bg);


                        if (createUndoData == true)
                        {                            
                            undoData.bgList.Add(new BgObjectTileCoordData(Convert.ToInt32(bg.id), bg.bgType, bgTileObject.tileCoord));
                        }

                        // Neighbours around each hidden multi-selectable object are arranged
                        // again.
                        if (bgTileObject is IBgMultiSelectable)
                        {
                            ArrangeAroundGo(new IntVector2[1] { bgTileObject.tileCoord });
                        }
                    }
                }
            }

            if(createUndoData == true)
            {
                PushUndo(undoData, true);
            }


            if (showEffect == true)
            {
                PlayPlaceEffectAndSound(bgList);
            }

            QuitSelectMoveMode();
        }

        /// <summary>
        /// HideBgObjectAll returns the objects it hid. Those not already in the inventory are
        /// added, and with createUndoData their coordinates go into one MoveToInventoryAll entry,
        /// which UndoMoveToInventoryAll reverses. Setup, slot changes and reloads pass false and
        /// push nothing.
        /// </summary>
        public void MoveToInventoryAll(bool createUndoData)
        {
            QuitSelectMoveMode();

            List<BgObject> destroyedBgList = myPlayerData.bgData.HideBgObjectAll();

            if (destroyedBgList != null && destroyedBgList.Count > 0)
            {
                UndoCommandData undoData = new UndoCommandData(UndoCommandData.UndoCommandType.MoveToInventoryAll);

                for (int i = 0; i < destroyedBgList.Count; i++)
                {
                    BgObject bg = destroyedBgList[i];
                    
                    if (_temporaryBgInventory.Exists(x => x.uId == Convert.ToInt32(bg.id)) == false)
                    {                    
                        _temporaryBgInventory.Add(new TempInventoryData(bg.bgType, Convert.ToInt32(bg.id), bg.bgProductTable.level, (bg as BgTileObject).tileSize));
                        _editHud.AddBgListComponent(bg);

                        if (createUndoData == true)
                        {
                            IntVector2 coord = new IntVector2((bg as BgTileObject).tileCoord.x, (bg as BgTileObject).tileCoord.y);
                            undoData.bgList.Add(new BgObjectTileCoordData(Convert.ToInt32(bg.id), bg.bgType, coord));
                        }

                        // 히어로 사원인 경우 히어로 object 제거
                        if (bg is BgHeroTemple)
                        {
                            DestroyHeroObjectGo((bg as BgHeroTemple).currentHero);
                        }
                    }
                }

                if (createUndoData == true)
                {
                    PushUndo(undoData, true);
                }
            }
        }

        public void MoveFromInventory(BgType bgType, int level, bool createUndoData)
        {
            // The first inventory entry with this type and level comes out, whatever its uid. With
            // two level-3 walls in the inventory, the one added first is placed.
            TempInventoryData resultData = _temporaryBgInventory.Find(x => x.bgType == bgType && x.level == level);

            if (resultData.bgType != BgType.NONE)
            {
                if(_temporaryBgInventory.Remove(resultData) == true)
                {
                    if(createUndoData == true)
                    {
                        UndoCommandData undoData = new UndoCommandData(UndoCommandData.UndoCommandType.MoveFromInventory);            
                        // The stored coordinate is just the map size. Undoing this entry type uses
                        // only the uid and sends the object back to the inventory.
                        undoData.bgList.Add(new BgObjectTileCoordData(resultData.uId, bgType, new IntVector2(BgData.MAP_WIDTH, BgData.MAP_HEIGHT)));
                        PushUndo(undoData, true);
                    }
                    IntVector2 targetPos;

                    QuarterMapSubController temp = Main.instance.quarterMapSubController;
                    Vector3 cameraPos = temp.quarterMapCameraParentGo.transform.position;

                    if (_selectedBgObject != null)
                    {
                        // For a wall, water or trap placed while an object of the same type is
                        // selected, FindNextBgObjectCoord proposes the spot next to the selection.
                        // If that spot is not free, the nearest free tile to the selection is used
                        // instead.
                        if (_selectedBgObject is BgWall || _selectedBgObject is BgWater || _selectedBgObject is BgTrap)
                        {
                            if (_selectedBgObject.bgType == bgType)
                            {
                                IntVector2 firstBgTilecoord = (_selectedBgObject as BgTileObject).tileCoord;
                                IntVector2 targetPos2 = FindNextBgObjectCoord(firstBgTilecoord, bgType, resultData.tileSize);

                                if (myPlayerData.bgData.CheckAvailableTile(targetPos2.x, targetPos2.y, resultData.tileSize, resultData.tileSize, null))
                                {
                                    targetPos = targetPos2;
                                }
                                else
                                {
                                    targetPos = temp.GetAvailableTile(firstBgTilecoord, resultData.tileSize);
                                }
                            }
                            else
                            {
                                // Any other case looks for the nearest free tile to the camera
                                // position.
                                IntVector2 convertPos = temp.GetAvailableTile(cameraPos, resultData.tileSize);
                                targetPos = new IntVector2(convertPos.x, convertPos.y);
                            }
                        }
                        else
                        {
                            IntVector2 convertPos = temp.GetAvailableTile(cameraPos, resultData.tileSize);
                            targetPos = new IntVector2(convertPos.x, convertPos.y);
                        }
                    }
                    else
                    {
                        IntVector2 convertPos = temp.GetAvailableTile(cameraPos, resultData.tileSize);
                        targetPos = new IntVector2(convertPos.x, convertPos.y);
                    }

                    QuitSelectMoveMode();                

                    BgObject resultBgObject = myPlayerData.bgData.ShowBgObject(resultData.uId.ToString(), targetPos, true);

                    if (resultBgObject != null && resultBgObject.compBgObject != null)
                    {
                        resultBgObject.compBgObject.CalculatePositions();
                        // Remove mode is turned off, so the new object can be tapped without being
                        // removed at once.
                        _isRemoveMode = false;
                        
                        if(resultBgObject is BgHeroTemple)
                        {
                            CreateHeroObjectGo((resultBgObject as BgHeroTemple).currentHero);
                        }

                        EnterSelectMoveMode(resultBgObject);
                        // Old and new move coordinates are the same, so no move is counted yet.
                        _movedOldTileCoord = targetPos;
                        _movedNewTileCoord = targetPos;

                        List<BgObject> movedBgList = new List<BgObject>(1);
                        movedBgList.Add(resultBgObject);
                        PlayPlaceEffectAndSound(movedBgList);

                        Main.instance.quarterMapSubController.TweenZoom(new Vector3(targetPos.x, 0f, -targetPos.y),
                                                                        Main.instance.quarterMapSubController.quarterMapCamera.orthographicSize,
                                                                        0.3f);
                    }
                }
            }
        }

        /// <summary>
        /// Popup handler that resets the current slot to the baseline layout. Everything is hidden,
        /// the baseline is written into the current slot and shown again, and the undo stack is
        /// cleared.
        /// </summary>
        public void LoadFromOriginalBgData(object args)
        {            
            QuitSelectMoveMode();

            if (_originalPlayerData == null)
                return;

            DequeuePopup(null);

            MoveToInventoryAll(false);

            var dicData = _originalPlayerData.bgData.SerializeSimpleOnlyBgTileObject(false);

            // The JSON round trip gives the slot its own copy of the dictionaries, separate from
            // the original's data.
            var tempDic = MiniJSON.Json.Deserialize(MiniJSON.Json.Serialize(dicData)) as Dictionary<string, object>;
            _presetData.DeserializeFromMyBgData(tempDic, _currentSelectedSlot);
         
            var dicBgData = _presetData.GetPresetSlotData(_currentSelectedSlot);
            var bgPresetList = dicBgData.Values.ToList();

            UndoMoveToInventoryAll(bgPresetList, false);

            ClearUndoList();
        }

        /// <summary>
        /// Shows the whole list at once. Each shown object that was in the inventory is then
        /// removed from it, dropped from the hud list, arranged with its neighbours and given its
        /// hero if it is a temple.
        /// </summary>
        private void UndoMoveToInventoryAll(List<BgObjectTileCoordData> list, bool showEffect)
        {
            List<BgObject> resultBgObjectList = myPlayerData.bgData.ShowBgObject(list);

            for (int i = 0; i < resultBgObjectList.Count; i++)
            {
                BgObject resultBgObject = resultBgObjectList[i];

                if (resultBgObject != null)
                {                   
                    TempInventoryData tempData = _temporaryBgInventory.Find(x => x.uId == Convert.ToInt32(resultBgObject.id));
                    if (tempData.bgType != BgType.NONE)
                    {
                        if (_temporaryBgInventory.Remove(tempData) == true)
                        {
                            _editHud.DestroyBgListComponent(resultBgObject);
                            
                            BgTileObject obj = (resultBgObject as BgTileObject);
                            if (obj is IBgMultiSelectable)
                            {
                                (obj as IBgMultiSelectable).ArrangeByTileCoordinate(obj.tileCoord);

                                myPlayerData.bgData.SetTile(obj.tileCoord.x, obj.tileCoord.y, obj);

                                ArrangeAroundGo(new IntVector2[1] { obj.tileCoord });
                            }

                            obj.compBgObject.CalculatePositions();

                            // 히어로 사원인 경우 히어로 object 생성
                            if (resultBgObject is BgHeroTemple)
                            {
                                CreateHeroObjectGo((resultBgObject as BgHeroTemple).currentHero);
                            }
                        }
                    }
                }
            }

            if (showEffect == true)
            {
                PlayPlaceEffectAndSound(resultBgObjectList);
            }

            QuitSelectMoveMode();
        }

        /// <summary>
        /// Replaces the layout with the contents of a slot: everything is hidden, then each saved
        /// object is shown at its coordinate. Slots outside 0 to 2 are ignored.
        /// </summary>
        private void SetBgObjectsWithPresetData(int slotNum, bool createUndoData, bool showEffect)
        {
            if (slotNum < 0 || slotNum > 2)
                return;

            QuitSelectMoveMode();
            MoveToInventoryAll(false);

            var dicBgData = _presetData.GetPresetSlotData(slotNum);
            var bgPresetList = dicBgData.Values.ToList();

            List<BgObject> resultBgObjectList = new List<BgObject>();

            for (int i = 0; i < bgPresetList.Count; i++)
            {
                BgObjectTileCoordData itemData = bgPresetList[i];
                BgObject resultBgObject = myPlayerData.bgData.ShowBgObject(itemData.uid.ToString(), itemData.tileCoord, false);

                if (resultBgObject != null)
                {
                    resultBgObject.compBgObject.CalculatePositions();

                    if(resultBgObject is IBgMultiSelectable && resultBgObject is BgTileObject)
                    {
                        BgTileObject bgTileObject = resultBgObject as BgTileObject;

                        ArrangeAroundGo(new IntVector2[1] { bgTileObject.tileCoord });

                        myPlayerData.bgData.SetTile(bgTileObject.tileCoord.x, bgTileObject.tileCoord.y, bgTileObject);
                    }

                    // Only objects that were in the inventory are collected for the place effect.
                    TempInventoryData tempData = _temporaryBgInventory.Find(x => x.uId == Convert.ToInt32(resultBgObject.id));
                    
                    if (tempData.bgType != BgType.NONE)
                    {
                        if (_temporaryBgInventory.Remove(tempData) == true)
                        {
                            _editHud.DestroyBgListComponent(resultBgObject);
                            resultBgObjectList.Add(resultBgObject);
                        }
                    }

                    // 히어로 사원인 경우 히어로 object 생성
                    if (resultBgObject is BgHeroTemple)
                    {
                        CreateHeroObjectGo((resultBgObject as BgHeroTemple).currentHero);
                    }
                }
            }

            // ChangeSlot assigns _currentSelectedSlot only after this returns, so previosSlot is
            // the slot being left; switching from 0 to 2 stores 0. The entry is pushed without
            // counting as a change.
            if (createUndoData == true)
            {
                UndoCommandData undoData = new UndoCommandData(UndoCommandData.UndoCommandType.ChangeSlot);
                undoData.previosSlot = _currentSelectedSlot;                
                PushUndo(undoData, false);
            }

            if (showEffect == true)
            {
                PlayPlaceEffectAndSound(resultBgObjectList);
            }
        }

        #region selected slot & save current status&

        /// <summary>
        /// Number of counted pushes since the last save; _savedCurrentStatus is true when it is 0.
        /// </summary>
        private int _changeCount;
        private bool _savedCurrentStatus;
        public bool savedCurrentStatus
        {
            get
            {
                return _savedCurrentStatus;
            }
            private set
            {
                _savedCurrentStatus = value;
            }
        }

        private void InitializeChangeCount()
        {
            _changeCount = 0;
            _savedCurrentStatus = true;
        }

        private void IncreaseChangeCount()
        {
            _changeCount++;
            _savedCurrentStatus = false;
        }

        /// <summary>
        /// The count never goes below 0, so undoing past the last save leaves it at 0 and marked
        /// saved.
        /// </summary>
        private void DecreaseChangeCount()
        {
            _changeCount--;

            if (_changeCount <= 0)
            {
                _savedCurrentStatus = true;
                _changeCount = 0;
            }
        }

        /// <summary>
        /// Always returns true.
        /// </summary>
        public bool SaveToCurrentSlot()
        {
            SaveToSlot(_currentSelectedSlot);

            return true;
        }

        /// <summary>
        /// Parses serialized layout JSON into one slot; slots outside 0 to 2 and null input are
        /// ignored.
        /// </summary>
        private void LoadToSlot(int slotNum, string serializedData)
        {
            if (slotNum < 0 || slotNum > 2 || serializedData == null)
                return;

            var dicData = Json.Deserialize(serializedData) as Dictionary<string, object>;
            _presetData.DeserializeFromMyBgData(dicData, slotNum);
        }

        /// <summary>
        /// Copies the working layout into the slot through a JSON round trip and resets the change
        /// count.
        /// </summary>
        private void SaveToSlot(int slotNum)
        {           
            var dicData = myPlayerData.bgData.SerializeSimpleOnlyBgTileObject(true);
            var strData = Json.Serialize(dicData);            
            var tempDic = MiniJSON.Json.Deserialize(strData) as Dictionary<string, object>;
            _presetData.DeserializeFromMyBgData(tempDic, slotNum);

            InitializeChangeCount();
        }

        /// <summary>
        /// Returns true only when the layout is actually switched. With unsaved changes it queues a
        /// popup offering save, discard or close, and returns false; the save and discard handlers
        /// then call it again.
        /// </summary>
        public bool ChangeSlot(int slotNum, bool createUndoData)
        {
            QuitSelectMoveMode();

            // The same slot returns false. At startup _currentSelectedSlot is -1, so any real slot
            // differs from it.
            if (_currentSelectedSlot == slotNum)
                return false;

            if (_savedCurrentStatus == false)
            {
                var popupInitArg = new TwoButtonPopup.InitArguments();
                popupInitArg.titleText = LocalizationTable.instance.GetString(LocalizationType.EditMode_ChangeSlotTitle);
                popupInitArg.descText = LocalizationTable.instance.GetString(LocalizationType.EditMode_ChangeSlotDesc);
                popupInitArg.resourceType = BasePopup.ResourceType.NONE;

                popupInitArg.firstButtonArg = slotNum;
                popupInitArg.firstButtonClickHandler = ChangeSlotWithSave;
                popupInitArg.firstButtonText = LocalizationTable.instance.GetString(LocalizationType.EditMode_SaveEdit);

                popupInitArg.secondButtonArg = slotNum;
                popupInitArg.secondButtonClickHandler = ChangeSlotWithoutSave;
                popupInitArg.secondButtonText = LocalizationTable.instance.GetString(LocalizationType.EditMode_NoSaveEdit);

                popupInitArg.closeButtonArg = _currentSelectedSlot;
                popupInitArg.closeButtonClilckHandler = CancelChangeSlot;

                PopupManager.instance.Enqueue<TwoButtonPopup>(popupInitArg);

                return false;
            }

            if (slotNum < 0 || slotNum > 2)
                return false;

            SetBgObjectsWithPresetData(slotNum, createUndoData, false);
            _currentSelectedSlot = slotNum;

            return true;
        }

        /// <summary>
        /// Saves into the current slot first, which resets the change count, so ChangeSlot then
        /// switches and pushes an undoable ChangeSlot entry.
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

        public void ChangeSlotWithoutSave(object arg)
        {
            int slotNum = (int)arg;

            if (slotNum < 0 || slotNum > 2)
                return;

            if (_currentSelectedSlot == slotNum)
                return;

            // The layout is marked saved without being written, so the edits are dropped when the
            // slot switches.
            _savedCurrentStatus = true;
            ChangeSlot(slotNum, true);
            _editHud.CheckPresetButton(slotNum);
            PopupManager.instance.Dequeue();
        }

        /// <summary>
        /// Close handler; it only checks the range and leaves the slot as it is.
        /// </summary>
        public void CancelChangeSlot(object arg)
        {
            int slotNum = (int)arg;

            if (slotNum < 0 || slotNum > 2)
                return;
        }

        #endregion

        /// <summary>
        /// Leaves select mode before the switch, so no selection carries over into or out of remove
        /// mode.
        /// </summary>
        public void ChangeRemoveMode(bool isRemoveMode)
        {
            QuitSelectMoveMode();
            _isRemoveMode = isRemoveMode;
        }

        public bool IsInventoryEmpty()
        {
            if (_temporaryBgInventory.Count == 0)
                return true;

            return false;
        }

        #region undo handling

        /// <summary>
        /// Being a struct, Peek and Pop return copies, but the two lists are references shared with
        /// the entry on the stack.
        /// </summary>
        public struct UndoCommandData
        {
            [Beebyte.Obfuscator.Skip]
            public enum UndoCommandType
            {
                NONE = 0,
                SelectObject,
                DeselectObject,
                MovePosition,
                MultiMovePosition,
                MultiRotate,
                MoveToInventory,
                MoveToInventoryAll,
                MoveFromInventory,
                ChangeSlot
            }

            public UndoCommandType type;
            /// <summary>
            /// Used only by ChangeSlot entries; -1 otherwise.
            /// </summary>
            public int previosSlot;
            /// <summary>
            /// Defaults to true; false marks a move or rotation that ended on an unplaceable spot.
            /// ForceUndo discards entries with false.
            /// </summary>
            public bool isPlaceablePosition;
            public List<BgObjectTileCoordData> bgList;
            /// <summary>
            /// Filled only for multi moves and rotations, parallel to bgList.
            /// </summary>
            public List<IntVector2> lastPlaceablePosList;

            public UndoCommandData(UndoCommandType type_)
            {
                type = type_;
                previosSlot = -1;
                bgList = new List<BgObjectTileCoordData>();
                lastPlaceablePosList = new List<IntVector2>();
                isPlaceablePosition = true;
            }

            /// <summary>
            /// Produces the type, then each uid followed by its coordinate, then the placeable
            /// flag, for reading an entry during debugging.
            /// </summary>
            public override string ToString()
            {
                string str = string.Empty;

                str += type.ToString() + " : ";
                for (int i = 0; i < bgList.Count; i++)
                {
                    BgObjectTileCoordData bgData = bgList[i];
                    str += bgData.uid.ToString();
                    str += bgData.tileCoord + ", ";
                }
                str += isPlaceablePosition.ToString();

                return str;
            }
        }

        /// <summary>
        /// Discards entries from the top while they are unplaceable or rotations, without replaying
        /// them.
        /// </summary>
        protected override void ForceUndo()
        {
            Undo(false, true);
        }

        /// <summary>
        /// NONE entries are dropped. Each push refreshes the undo button, and only callers passing
        /// true mark the layout unsaved.
        /// </summary>
        private void PushUndo(UndoCommandData undoData, bool increaseChangeCount)
        {
            if (undoData.type == UndoCommandData.UndoCommandType.NONE)
                return;

            _undoCommandList.Push(undoData);
			
            CheckUndoCount();

            if (increaseChangeCount == true)
            {
                IncreaseChangeCount();
            }
        }


        /// <summary>
        /// return value is 'isPlaceable' of undoCommand
        /// </summary>
        /// <returns></returns>
        public bool Undo(bool showEffect, bool popUntilFirstPlaceable)
        {
            // Any undo leaves remove mode.
            _isRemoveMode = false;

            // With an empty stack the selection is dropped and true is returned.
            if (_undoCommandList.Count == 0)
            {
                QuitSelectMoveMode();
                return true;
            }

            if (popUntilFirstPlaceable == true)
            {
                // Example: with the stack from the top as MultiRotate, unplaceable MovePosition,
                // placeable MovePosition, the first two are popped and the count is lowered twice;
                // the third stays. Nothing is replayed and true is returned.
                do
                {
                    UndoCommandData undoPreTestData = _undoCommandList.Peek();
                
                    if (undoPreTestData.isPlaceablePosition == false || undoPreTestData.type == UndoCommandData.UndoCommandType.MultiRotate)
                    {
                        _undoCommandList.Pop();
						DecreaseChangeCount();
                        continue;
                    }

                    break;                
                }
                while(_undoCommandList.Count > 0);

                return true;
            }

            
            // The top entry is popped and reversed by type. Cases that reverse a counted action
            // lower the change count; selection entries leave it alone.
            UndoCommandData undoCommandData = _undoCommandList.Pop();

            switch (undoCommandData.type)
            {
                case UndoCommandData.UndoCommandType.NONE:
                {
                    break;
                }
                case UndoCommandData.UndoCommandType.SelectObject:
                case UndoCommandData.UndoCommandType.DeselectObject:
                {
                    UndoSelectOrDeselectObject(undoCommandData.bgList, undoCommandData.type );
                    break;
                }
                case UndoCommandData.UndoCommandType.MoveToInventoryAll:
                {
                    UndoMoveToInventoryAll(undoCommandData.bgList, false);
					DecreaseChangeCount();
                    break;
                }

                case UndoCommandData.UndoCommandType.MultiMovePosition:
                {
                    UndoMultiMoveBgObject(undoCommandData.bgList, showEffect);
					DecreaseChangeCount();
                    break;
                }

                case UndoCommandData.UndoCommandType.ChangeSlot:
                {
                    SetBgObjectsWithPresetData(undoCommandData.previosSlot, false, false );
                    _currentSelectedSlot = undoCommandData.previosSlot;
                    _editHud.ActivateSlot(_currentSelectedSlot);
					DecreaseChangeCount();
                    break;
                }
                case UndoCommandData.UndoCommandType.MultiRotate:
                {
                    UndoForRotatingMultiBg(undoCommandData.bgList, undoCommandData.isPlaceablePosition, showEffect);
					DecreaseChangeCount();
                    break;
                }
                case UndoCommandData.UndoCommandType.MoveToInventory:
                {
                    UndoMoveToInventory(undoCommandData.bgList, showEffect, false );
					DecreaseChangeCount();
                    break;
                }

                // MovePosition and MoveFromInventory are reversed one listed object at a time.
                default:
                {
                    for (int i = 0; i < undoCommandData.bgList.Count; i++)
                    {
                        BgObjectTileCoordData bgObjectData = undoCommandData.bgList[i];

                        int destroyedBgUid = bgObjectData.uid;
                        IntVector2 pos = bgObjectData.tileCoord;

                        switch (undoCommandData.type)
                        {
                            case UndoCommandData.UndoCommandType.MovePosition:
                            {                                
                                UndoMoveBgObject(destroyedBgUid, pos, showEffect);
								DecreaseChangeCount();
                                break;
                            }

                            case UndoCommandData.UndoCommandType.MoveFromInventory:
                            {
                                MoveToInventory(destroyedBgUid, false, showEffect, true);
                                DecreaseChangeCount();
                                break;
                            }
                        }
                    }

                    
                    break;
                }
            }

            // After a non-selection undo, a SelectObject entry just beneath it is popped as well,
            // because it was recorded together with that action, as in remove mode.
            if (_undoCommandList.Count > 0)
            {
                UndoCommandData tempData = _undoCommandList.Peek();

                if (undoCommandData.type != UndoCommandData.UndoCommandType.SelectObject &&
                    undoCommandData.type != UndoCommandData.UndoCommandType.DeselectObject &&
                    tempData.type == UndoCommandData.UndoCommandType.SelectObject )
                {
                    _undoCommandList.Pop();
                }
            }

            CheckUndoCount();
            // Returns the placeable flag of the undone entry.
            return undoCommandData.isPlaceablePosition;
        }

        /// <summary>
        /// The undo button is enabled exactly when the stack is not empty; nothing happens before
        /// the stack exists.
        /// </summary>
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

        #endregion

        #region try edit button

        /// <summary>
        /// Only works when the buttons are not already shown. CreateTryEditButtons returns false in
        /// that case, and the table then stays as it was.
        /// </summary>
        public void TryEdit(BgProductTable bgProductTable)
        {
            if (CreateTryEditButtons() == false)
                return;

            _triedBgProductTable = bgProductTable;
            NguiController.instance.DisableTouchActionButton(true, false);
        }

        /// <summary>
        /// Places the try buttons above the guide tile, or above the first group member in multi
        /// states. The pivot is shifted by tileSize along x; buttons sit 120 apart and 120 up,
        /// times half the UI scale. With UI scale 1 the scale is 0.5, and two buttons end up at x
        /// -30 and +30, y +60.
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
                    BgObject firstBg = multiSelectableObjectGroup.bgMultiSelectableObjectList.ElementAt(0).bgObject;
                    var firstBgTileObject = firstBg as BgTileObject;
                    x = firstBgTileObject.tileCoord.x;
                    y = firstBgTileObject.tileCoord.y;
                }
            }

            float tileSize = _triedBgProductTable.bgResourceTable.tileSize;
            Vector3 objPos = Main.instance.quarterMapSubController.GetPositionFromLayer(x, -y, -3.8f);
            Vector3 pivotObjPos = objPos + new Vector3(tileSize, 0f, 0f);

            for (int i = 0; i < _tryEditButtons.Count; i++)
            {
                Transform tryInfoTrans = _tryEditButtons[i];
                NguiController.instance.TransformWorldToNGUI(tryInfoTrans, pivotObjPos);
                Vector3 tryInfoTransLocalPos = tryInfoTrans.localPosition;

                float scale = NguiController.instance.GetInformationUiScale() * 0.5f;
                if (_tryEditButtons.Count > 1)
                {
                    tryInfoTransLocalPos.x += ((float)i * 120f - 60f) * scale;
                }
                tryInfoTransLocalPos.y += 120f * scale;
                tryInfoTrans.localScale = new Vector3(scale, scale, 1f);
                tryInfoTrans.localPosition = tryInfoTransLocalPos;
            }
        }

        /// <summary>
        /// _isInitialized serves as the shown flag. In SELECT_MULTI_MOVE remove and rotate are
        /// shown; in any other state only remove. The buttons are shared transforms from
        /// NguiController, which are only activated and scaled here.
        /// </summary>
        private bool CreateTryEditButtons()
        {
            if (_isInitialized == true)
                return false;
            _isInitialized = true;

            if (state == StateType.SELECT_MULTI_MOVE)
            {
                Transform removeButton = NguiController.instance.tryActionButtons[BaseTryActionOnBgButton.TryActionType.REMOVE];
                _tryEditButtons.Add(removeButton);
                removeButton.gameObject.SetActive(true);
                removeButton.localScale = new Vector3(0.5f, 0.5f, 1f);
                _cachedTryEditButton.Add(removeButton.GetComponent<TryEditBgButton>());

                Transform rotateButton = NguiController.instance.tryActionButtons[BaseTryActionOnBgButton.TryActionType.ROTATE];
                _tryEditButtons.Add(rotateButton);
                rotateButton.gameObject.SetActive(true);
                rotateButton.localScale = new Vector3(0.5f, 0.5f, 1f);
                _cachedTryEditButton.Add(rotateButton.GetComponent<TryEditBgButton>());
            }
            else
            {
                Transform removeButton = NguiController.instance.tryActionButtons[BaseTryActionOnBgButton.TryActionType.REMOVE];
                _tryEditButtons.Add(removeButton);
                removeButton.gameObject.SetActive(true);
                removeButton.localScale = new Vector3(0.5f, 0.5f, 1f);
                _cachedTryEditButton.Add(removeButton.GetComponent<TryEditBgButton>());
            }

            return true;
        }

        /// <summary>
        /// Hides and forgets the buttons, clears the table so UpdateEdit stops, and re-enables the
        /// touch action button.
        /// </summary>
        private void DestroyTryEditButtons()
        {
            if (_isInitialized == true)
            {
                _isInitialized = false;
            }

            if (_tryEditButtons.Count > 0)
            {
                for (int i = 0; i < _tryEditButtons.Count; i++)
                {
                    Transform tempTransform = _tryEditButtons[i];
                    if (tempTransform.gameObject != null)
                    {
                        tempTransform.gameObject.SetActive(false);
                    }
                }

                _tryEditButtons.Clear();
            }

            _triedBgProductTable = null;
            NguiController.instance.DisableTouchActionButton(false, false);
        }

        #endregion

        /// <summary>
        /// Writes UTF-8 text through a deflater into memory. ToArray is called after the writer and
        /// deflater have been disposed, so all compressed bytes are flushed; MemoryStream.ToArray
        /// still works on a closed stream.
        /// </summary>
        private byte[] Encode(string input)
        {
            using (var output = new MemoryStream())
            {
                using (var zip = new DeflaterOutputStream(output))
                using (var writer = new StreamWriter(zip, Encoding.UTF8))
                {
                    writer.Write(input);
                }
                return output.ToArray();
            }
        }

        /// <summary>
        /// Reverses Encode. Null or empty input gives an empty string, which the callers treat as
        /// no data.
        /// </summary>
        private string Decode(byte[] input)
        {
            if (input == null || input.Length == 0)
            {
                return string.Empty;
            }

            using (var inString = new MemoryStream(input))
            using (var inStream = new InflaterInputStream(inString))
            using (var reader = new StreamReader(inStream, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// One hidden object. Because it is a value type, Find returns a default instance when
        /// nothing matches.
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
                var result = new Dictionary<string, object>()
                {
                    { "UID", uId},
                    { "LEVEL", level },
                    { "TILESIZE", tileSize },
                    { "BGTYPE", (int)bgType},
                };
                
                return result;
            }

            /// <summary>
            /// Keys that are missing leave their fields as they were; a null dictionary changes
            /// nothing.
            /// </summary>
            public void Deserialize(Dictionary<string, object> dic)
            {
                if (dic == null)
                    return;

                object uidObj = null;
                if (dic.TryGetValue("UID", out uidObj))
                {
                    uId = Convert.ToInt32(uidObj);
                }

                object levelObj = null;
                if (dic.TryGetValue("LEVEL", out levelObj))
                {
                    level = Convert.ToInt32(levelObj);
                }

                object tileObj = null;
                if (dic.TryGetValue("TILESIZE", out tileObj))
                {
                    tileSize = Convert.ToInt32(tileObj);
                }

                object typeObj = null;
                if (dic.TryGetValue("BGTYPE", out typeObj))
                {
                    bgType = (BgType)System.Convert.ToInt32(typeObj);
                }
            }
        }
        
        /// <summary>
        /// Holds three slots, each mapping a uid string to coordinate data, plus a version.
        /// Serialize gives {"0": slot, "1": slot, "2": slot, "SLOTCOUNT": 3}, and each slot is
        /// {"BGOBJECTS": {...}, "BGCOUNT": n, "SLOTNUM": i}.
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
                get
                {
                    return _presetDataVer;
                }

                set
                {
                    _presetDataVer = value;
                }
            }

            public int presetTotalCount
            {
                get
                {
                    return _bgPresetList.Count;
                }
            }

            /// <summary>
            /// Returns the slot dictionary held by this object, so changes to it change the preset.
            /// </summary>
            public Dictionary<string, BgObjectTileCoordData> GetPresetSlotData(int slotNum)
            {
                if (slotNum < 0 || slotNum > _bgPresetList.Count)
                    return null;

                return _bgPresetList[slotNum];
            }

            public Dictionary<string, object> Serialize()
            {
                var result = new Dictionary<string, object>();

                for (int i = 0; i < this.presetTotalCount; i++)
                {
                    var bgPresetList = SerializeOnlyOneSlot(i);
                    result.Add(i.ToString(), bgPresetList);
                }

                result.Add("SLOTCOUNT", presetTotalCount);
                return result;
            }

            public Dictionary<string, object> SerializeOnlyOneSlot(int slotNum)
            {
                if (slotNum < 0 || slotNum > _bgPresetList.Count)
                    return null;
                
                var result = new Dictionary<string, object>();
                var dicBg = new Dictionary<string, object>();
                for (int i = 0; i < _bgPresetList[slotNum].Count; i++)
                {
                    var item = _bgPresetList[slotNum].ElementAt(i);
                    var bgObjData = item.Value.Serialize();
                    dicBg.Add(item.Key, bgObjData);
                }
				
                result.Add("BGOBJECTS", dicBg);	
                result.Add("BGCOUNT", dicBg.Count);
                result.Add("SLOTNUM", slotNum);
                
                return result;
            }            

            /// <summary>
            /// Slot i is filled from key i, for i below SLOTCOUNT. Each slot is cleared before
            /// filling, and slots beyond SLOTCOUNT keep their contents.
            /// </summary>
            public void Deserialize(Dictionary<string, object> presetInfo)
            {
                int slotCount = DictionaryExtension.GetInt(presetInfo, "SLOTCOUNT");
                for (int i = 0; i < slotCount; i++)
                {
                    var bgPresetInfo = new Dictionary<string, object>(); 
                    var dicBgObjData = new Dictionary<string, object>();
                    bgPresetInfo = DictionaryExtension.GetObject(presetInfo, i.ToString()) as Dictionary<string, object>;
                    int slotNum = DictionaryExtension.GetInt(bgPresetInfo, "SLOTNUM");
                    int bgCount = DictionaryExtension.GetInt(bgPresetInfo, "BGCOUNT");
                    dicBgObjData = DictionaryExtension.GetObject(bgPresetInfo, "BGOBJECTS") as Dictionary<string, object>;

                    _bgPresetList[i].Clear();
                    for (int j = 0; j < dicBgObjData.Count; j++)
                    {
                        var item = dicBgObjData.ElementAt(j);
                        var uidToCoordInfo = item.Value as Dictionary<string, object>;
                        BgObjectTileCoordData bgTempData = new BgObjectTileCoordData();
                        bgTempData.Deserialize(uidToCoordInfo);
                        _bgPresetList[i].Add(item.Key, bgTempData);
                    }
                }
            }

            /// <summary>
            /// Reads BGOBJECTS from a layout dictionary, sorts the keys by number so that "2" comes
            /// before "10", clears the slot and inserts the entries in that order.
            /// </summary>
            public void DeserializeFromMyBgData(Dictionary<string, object> info, int slotNum)
            {
                var bgList = DictionaryExtension.GetObject(info, "BGOBJECTS") as Dictionary<string, object>;
                List<string> keys = bgList.Keys.ToList();

                keys.Sort((cmp1, cmp2) => Convert.ToInt32(cmp1).CompareTo(Convert.ToInt32(cmp2)));

                _bgPresetList[slotNum].Clear();

                for (int j = 0; j < keys.Count; j++)
                {
                    var item = keys[j];
                    BgObjectTileCoordData bgTempData = new BgObjectTileCoordData();
                    bgTempData.Deserialize(bgList[item] as Dictionary<string, object>);
                    _bgPresetList[slotNum].Add(item, bgTempData);
                }
            }
        }

    }
}
