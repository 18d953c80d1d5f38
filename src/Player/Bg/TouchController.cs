/*
 * Turns a single-finger touch on the quarter map into began, moved and ended events that carry the
 * background object under the finger. Update is polled and does nothing unless exactly one finger
 * is down and it is not over UI. It then branches on the touch phase. _selectedBgObject carries
 * the object picked when the touch begins through each moved frame to the end of the touch, where
 * it is cleared. When a touch begins with a ray hit inside the map bounds, CheckNearTileObject
 * searches the hit tile and its eight neighbours. A hit outside the bounds is tested against the
 * cached external objects instead.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using RenriVo.AssistantSystem.J;
using RenriVo.Controller;

namespace Player.Bg
{
    public class TouchController
    {
        /// <summary>
        /// Tile offsets searched around the touched tile, starting with (0,0) so the tile itself is
        /// tried first, then the four orthogonal neighbours, then the four diagonals. The order
        /// matters: CheckNearTileObject returns early on the first close enough hit, and on equal
        /// scores it keeps the earliest offset.
        /// </summary>
        private List<IntVector2> _directionList;
        /// <summary>
        /// Object picked when the touch began; it is reported on each moved frame and on the end of
        /// the touch, then reset to null.
        /// </summary>
        private BgObject _selectedBgObject = null;

        public delegate void OnTouchBegan(BgObject selectedBgObject, JGUI.FingerInput fingerInput);
        /// <summary>
        /// Update invokes each handler directly, so it must be assigned before a touch reaches the
        /// matching phase.
        /// </summary>
        public OnTouchBegan OnTouchBeganHandler;

        /// <summary>
        /// isMovedEnded is true when the touch ended as a drag; the object is then passed as null.
        /// </summary>
        public delegate void OnTouchEnded(BgObject selectedBgObject, bool isMovedEnded, JGUI.FingerInput fingerInput);
        public OnTouchEnded OnTouchEndedHandler;

        public delegate void OnTouchMoved(BgObject selectedBgObject, JGUI.FingerInput fingerInput);
        public OnTouchMoved OnTouchMovedHandler;

        public delegate void OnTouchPressurePressed(BgObject selectedBGObject, JGUI.FingerInput fingerInput);
        public OnTouchPressurePressed OnTouchPressurePressedHandler;

        public TouchController()
        {
            _directionList = new List<IntVector2>();
            _directionList.Add(new IntVector2(0, 0));
            _directionList.Add(new IntVector2(0, 1));
            _directionList.Add(new IntVector2(-1, 0));
            _directionList.Add(new IntVector2(0, -1));
            _directionList.Add(new IntVector2(1, 0));
            _directionList.Add(new IntVector2(1, 1));
            _directionList.Add(new IntVector2(-1, -1));
            _directionList.Add(new IntVector2(1, -1));
            _directionList.Add(new IntVector2(-1, 1));
        }

        public void Update()
        {

            // Zero fingers or two or more return before any state changes, so a selection made
            // earlier survives until a single-finger frame arrives.
            if (JGUI.instance.fingerInputs.Count != 1)
            {
                return;
            }

            // With exactly one entry, ElementAt(0) takes that finger's input from the keyed
            // collection.
            JGUI.FingerInput fingerInput = JGUI.instance.fingerInputs.ElementAt(0).Value;
            if (fingerInput.isHoveringUI == true)
                return;

            if (fingerInput.touchPhase == TouchPhase.Ended)
            {
                // While the camera is zoomed or screenshot mode is on, no ended event fires and
                // the selection is not cleared.
                if (Main.instance.quarterMapSubController.isCameraZoomed == false && Main.instance.screenshotMode == false)
                {
                    // A drag is never reported as a tap on the object picked at Began.
                    if(fingerInput.isDragging == true)
                    {
                        OnTouchEndedHandler(null, true, fingerInput);
                    }
                    else
                    {
                        OnTouchEndedHandler(_selectedBgObject, false, fingerInput);
                    }
                    
                    _selectedBgObject = null;
                }
                // Reset on every ended touch, so a zoom suppresses only the end of the touch
                // during which it happened.
                Main.instance.quarterMapSubController.isCameraZoomed = false;
            }
            else if (fingerInput.touchPhase == TouchPhase.Began)
            {
                // Without a ray hit the field is left as it was, normally null after the previous
                // end, and is still reported.
                if (fingerInput.isRayhit == true)
                {
                    // World z is negated to get the tile row, and both axes are floored. For
                    // example, a hit at x 3.7, z -2.2 checks tile (3, 2).
                    var placeType = Main.instance.quarterMapSubController.IsPlaceableTile(Mathf.FloorToInt(fingerInput.currentRayhitPosition.x), Mathf.FloorToInt(-fingerInput.currentRayhitPosition.z));
                    if (placeType != RenriVo.Controller.SubController.QuarterMapSubController.GuideTileType.OUT_OF_BOUND)
                    {
                        _selectedBgObject = CheckNearTileObject(fingerInput);
                    }
                    else
                    {
                        _selectedBgObject = CheckExternalObjectTouched(fingerInput);
                    }

                    // In VISIT mode traps cannot be selected, even when they were the nearest
                    // object.
                    if (Main.instance.gameMode == Main.GameModeType.VISIT && _selectedBgObject is BgTrap)
                    {
                        _selectedBgObject = null;
                    }
                }
                
                OnTouchBeganHandler(_selectedBgObject, fingerInput);
            }
            else if (fingerInput.touchPhase == TouchPhase.Moved || fingerInput.touchPhase == TouchPhase.Stationary)
            {
                // Once the camera is zoomed, the selection is dropped for the rest of this touch
                // and moved frames report null.
                if (Main.instance.quarterMapSubController.isCameraZoomed == true)
                {
                    _selectedBgObject = null;
                }
                OnTouchMovedHandler(_selectedBgObject, fingerInput);
            }
        }

        /// <summary>
        /// Returns the first cached external object whose component reports a hit, in the
        /// collection's enumeration order, or null if none is hit.
        /// </summary>
        private BgObject CheckExternalObjectTouched(JGUI.FingerInput fingerInput)
        {
            var bgExternalObjectDic = Main.instance.myPlayerDataManager.playerData.bgData.cachedBgExternalObjects;
            foreach (BgExternalObject externalObject in bgExternalObjectDic)
            {
                if (externalObject.compBgExternalObject.IsHit(fingerInput) == true)
                {
                    return externalObject;
                }
            }

            return null;
        }

        /// <summary>
        /// Scores each tile object in the 3x3 neighbourhood by the distance from its centre
        /// (tileCoord plus half tileSize) to the clamped touch position. If that distance is under
        /// half innerTileSize, the object wins at once. Otherwise the half inner size is subtracted
        /// and the lowest score wins. Example: an object at (4,6) with tileSize 2 has its centre at
        /// (5,7). A touch at (5.5,7) is 0.5 away. With innerTileSize 2 the half is 1, so the object
        /// is returned at once. With innerTileSize 0.5 its score would be 0.25. The method returns
        /// null when no tile object is found.
        /// </summary>
        private BgObject CheckNearTileObject(JGUI.FingerInput fingerInput)
        {
            PlayerData playerData = Main.instance.myPlayerDataManager.playerData;
            IntVector2 tileCoord = Main.instance.quarterMapSubController.ConvertToTileCoord(fingerInput.currentRayhitPosition, 1, 1);
            Vector2 pos = Main.instance.quarterMapSubController.GetClampedPos(fingerInput.currentRayhitPosition, 1, 1);
            float distance = float.MaxValue;
            int direction;

            BgObject selectedTileObject = null;

            for (direction = 0; direction < _directionList.Count; direction++)
            {
                IntVector2 newTileCoord = new IntVector2(tileCoord.x + _directionList[direction].x, tileCoord.y + _directionList[direction].y);
                BgTileObject tileObject = playerData.bgData.GetBgTileObject(newTileCoord);
                if(tileObject != null)
                {
                    // The object currently being moved is returned as soon as it is found, unless
                    // it or the found object is IBgMultiSelectable.
                    BgObject selectedBgObject = Main.instance.currentController.selectedMoveBgObject;
                    if (tileObject == selectedBgObject && !(tileObject is Player.Bg.Interface.IBgMultiSelectable) &&
                        !(selectedBgObject is Player.Bg.Interface.IBgMultiSelectable))
                    {
                        return tileObject;
                    }
                    float innerTileSize = tileObject.bgResourceTable.innerTileSize * 0.5f;
                    float tileSize = tileObject.bgResourceTable.tileSize * 0.5f;
                    float localDistance = Vector2.Distance(new Vector2((tileObject.tileCoord.x + tileSize), (tileObject.tileCoord.y + tileSize)), pos);

                    if (localDistance < innerTileSize)
                    {
                        return tileObject;
                    }

                    localDistance -= innerTileSize;

                    // The comparison is strict, so on equal scores the object found at the earlier
                    // offset is kept.
                    if (localDistance < distance)
                    {
                        distance = localDistance;
                        selectedTileObject = tileObject;
                    }
                }
            }
            return selectedTileObject;
        }
    }
}
