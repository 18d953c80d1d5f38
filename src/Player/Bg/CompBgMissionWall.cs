/*
 * Mission wall component that ignores Damage and gives all its child sprites one connection sprite
 * based on which neighbouring tiles join it. Arrange checks the four map neighbours for living
 * walls, and ArrangeByList checks them against a list of selected tile positions. Both feed
 * SetArrangeSprite, which maps the four flags to a single sprite id. ArrangeByTileCoordinate
 * builds that list from nearby tiles of the same type, and ArrangeToInitialTile resets to the
 * unconnected sprite. pathPenalty and InitAllStates use 1, while GetPenalty reports 10000.
 */
using System.Collections.Generic;
using RenriVo.AssistantSystem.J;
using UnityEngine;

namespace Player.Bg
{
    public class CompBgMissionWall : CompBgWall
    {
        private BgMissionWall _bgMissionWall;
        /// <summary>
        /// Collected once in Init, inactive children included, so SetSprite can update every child
        /// sprite without searching again.
        /// </summary>
        private JSprite[] _cachedJSprites;

        public CompBgMissionWall()
        {

        }

        /// <summary>
        /// Fixed at 1, while GetPenalty separately returns 10000.
        /// </summary>
        public override int pathPenalty{
            get {
                return 1;
            }
        }

        public override void Init( BgObject bgObject ){
            _bgMissionWall = bgObject as BgMissionWall;

            base.Init( bgObject );

            // The true argument includes inactive children in the cache.
            _cachedJSprites = GetComponentsInChildren<JSprite>( true );
        }

        public override void Arrange()
        {
            base.Arrange();

            bool isLeft = false;
            bool isRight = false;
            bool isTop = false;
            bool isBottom = false;

            // Each direction is bounds-checked against 0 and the map size before GetTile. A
            // neighbour counts only if it is a WALL tile whose BgWall is alive.
            if (_bgMissionWall.tileCoord.x - 1 >= 0)
            {
                BgTileObject bgTileObject = _bgObject.bgData.GetTile(_bgMissionWall.tileCoord.x - 1, _bgMissionWall.tileCoord.y);
                if (bgTileObject != null)
                {
                    if (bgTileObject.bgType == BgType.WALL)
                    {
                        if ((bgTileObject as BgWall).isAlive)
                        {
                            isLeft = true;
                        }
                    }
                }
            }

            if (_bgMissionWall.tileCoord.x + 1 < BgData.MAP_WIDTH)
            {
                BgTileObject bgTileObject = _bgObject.bgData.GetTile(_bgMissionWall.tileCoord.x + 1, _bgMissionWall.tileCoord.y);
                if (bgTileObject != null)
                {
                    if (bgTileObject.bgType == BgType.WALL)
                    {
                        if ((bgTileObject as BgWall).isAlive)
                        {
                            isRight = true;
                        }
                    }
                }
            }

            // Top is y - 1 and bottom is y + 1 in tile coordinates.
            if (_bgMissionWall.tileCoord.y - 1 >= 0)
            {
                BgTileObject bgTileObject = _bgObject.bgData.GetTile(_bgMissionWall.tileCoord.x, _bgMissionWall.tileCoord.y - 1);
                if (bgTileObject != null)
                {
                    if (bgTileObject.bgType == BgType.WALL)
                    {
                        if ((bgTileObject as BgWall).isAlive)
                        {
                            isTop = true;
                        }
                    }
                }
            }

            if (_bgMissionWall.tileCoord.y + 1 < BgData.MAP_HEIGHT)
            {
                BgTileObject bgTileObject = _bgObject.bgData.GetTile(_bgMissionWall.tileCoord.x, _bgMissionWall.tileCoord.y + 1);
                if (bgTileObject != null)
                {
                    if (bgTileObject.bgType == BgType.WALL)
                    {
                        if ((bgTileObject as BgWall).isAlive)
                        {
                            isBottom = true;
                        }
                    }
                }
            }

            SetArrangeSprite(isLeft, isRight, isTop, isBottom);
        }

        private void SetArrangeSprite(bool isLeft, bool isRight, bool isTop, bool isBottom)
        {
            // Only the top and right flags pick a joined sprite; left and bottom only matter in
            // the end-piece cases. Top and right gives ne, and top plus bottom without left gives
            // sn. Right plus left without bottom gives se, while left or bottom alone gives none.
            if (isTop && isRight)
            {
                SetSprite("ne");
            }
            else if (isTop)
            {
                if (!isLeft && isBottom)
                {
                    SetSprite("sn");
                }
                else
                {
                    SetSprite("n");
                }
            }
            else if (isRight)
            {
                if (!isBottom && isLeft)
                {
                    SetSprite("se");
                }
                else
                {
                    SetSprite("e");
                }
            }
            else
            {
                SetSprite("none");
            }
        }

        private void SetSprite(string spriteId)
        {
            // Does nothing before Init caches the sprites or after OnDestroy clears them.
            // Destroyed children are skipped by the null check.
            if (_cachedJSprites != null)
            {
                foreach (JSprite jSprite in _cachedJSprites)
                {
                    if (jSprite != null)
                    {
                        jSprite.SetSprite(spriteId);
                    }
                }
            }
        }

        public void ArrangeByList(List<IntVector2> selectedTilePosList)
        {
            IntVector2 bgGoTilePos = new IntVector2();
            // The tile position comes from the world position: x from transform x and y from the
            // negated z, each truncated toward zero by the int cast. For example, (3.7, 0, -5.2)
            // gives tile (3, 5).
            bgGoTilePos.x = (int)_bgObject.bgGo.transform.position.x;
            bgGoTilePos.y = -(int)_bgObject.bgGo.transform.position.z;

            bool isLeft = false;
            bool isRight = false;
            bool isTop = false;
            bool isBottom = false;

            // left
            if (bgGoTilePos.x - 1 >= 0)
            {
                // A neighbour counts if any list entry matches its position, so duplicates make no
                // difference. Unlike Arrange, tile type and alive state are not checked.
                bool isSelectedTile = selectedTilePosList.Exists(data => data.x == bgGoTilePos.x - 1 && data.y == bgGoTilePos.y);

                if (isSelectedTile)
                {
                    isLeft = true;
                }
            }

            // right
            if (bgGoTilePos.x + 1 < BgData.MAP_WIDTH)
            {
                bool isSelectedTile = selectedTilePosList.Exists(data => data.x == bgGoTilePos.x + 1 && data.y == bgGoTilePos.y);

                if (isSelectedTile)
                {
                    isRight = true;
                }
            }

            // top
            if (bgGoTilePos.y - 1 >= 0)
            {
                bool isSelectedTile = selectedTilePosList.Exists(data => data.x == bgGoTilePos.x && data.y == bgGoTilePos.y - 1);

                if (isSelectedTile)
                {
                    isTop = true;
                }
            }

            // bottom
            if (bgGoTilePos.y + 1 < BgData.MAP_HEIGHT)
            {
                bool isSelectedTile = selectedTilePosList.Exists(data => data.x == bgGoTilePos.x && data.y == bgGoTilePos.y + 1);

                if (isSelectedTile)
                {
                    isBottom = true;
                }
            }

            SetArrangeSprite(isLeft, isRight, isTop, isBottom);
        }
        
        public void ArrangeByTileCoordinate(IntVector2 coordinate)
        {
            // arrange by same type wall which have tileObj side
            List<IntVector2> tempTileCoordinates = new List<IntVector2>();
            // The three probed positions are (x, y-1), (x+1, y) and (x+1, y-1). Each becomes a
            // list entry only if its tile exists and has the same bgType as this object.
            IntVector2 left = new IntVector2(coordinate.x, coordinate.y - 1);
            IntVector2 right = new IntVector2(coordinate.x + 1, coordinate.y);
            IntVector2 top = new IntVector2(coordinate.x + 1, coordinate.y - 1);
            List<IntVector2> tempList = new List<IntVector2>();
            tempList.Add(left);
            tempList.Add(right);
            tempList.Add(top);

            foreach (IntVector2 temp in tempList)
            {
                BgObject tile = _bgObject.bgData.GetTile(temp.x, temp.y);
                if (tile != null)
                {
                    if (tile.bgType == _bgObject.bgType)
                    {
                        IntVector2 coord = new IntVector2(temp.x, temp.y);
                        tempTileCoordinates.Add(coord);
                    }
                }
            }
            // The list is matched against this object's own tile position taken from its
            // transform, not against coordinate.
            ArrangeByList(tempTileCoordinates);
        }

        public void ArrangeToInitialTile()
        {
            // All flags false selects the none sprite.
            SetArrangeSprite(false, false, false, false);
        }

        /// <summary>
        /// An empty override: damage to a mission wall is dropped here, and the base handler is not
        /// called.
        /// </summary>
        public override void Damage( int damage, Vector3 attackDirection ){
        }

        public override int GetPenalty()
        {
            return 10000;
        }

        public override void InitAllStates( bool walkable ){
            // The walkable flag is passed through with a fixed third argument of 1, and the base
            // method is not called.
            RenriVo.Controller.Main.instance.quarterMapSubController.pathFinder.SetPathNodes( _pathNodes, walkable, 1 );
        }

        protected override void OnDestroy()
        {
            _bgMissionWall = null;
            _cachedJSprites = null;

            base.OnDestroy();
        }
    }
}
