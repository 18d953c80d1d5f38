/*
 * Places a background object on a grid of map tiles and keeps three things in step: the stored
 * tile coordinate, the square of cells it occupies in bgData, and the path nodes and world
 * position of its component and GameObject. Init or Deserialize first records the coordinate and
 * claims the area. CreateBgObjectGo then builds or reuses the GameObject and caches the component
 * that later moves depend on. RefreshTile, Hide and Show move, release and reclaim the area, while
 * MakeMovable, MoveTemp and RollbackGridPos move only the visual during placement. Serialization
 * writes the coordinate as a two-element [x, y] list.
 */
using UnityEngine;
using System.Collections.Generic;
using RenriVo.Base;
using RenriVo.Manager;
using Player.Common.Interface;
using Player.Bg.Interface;
using RenriVo.AssistantSystem.J;
using RenriVo.Controller;

namespace Player.Bg {    
    public abstract class BgTileObject : BgObject
    {
        // 타일 좌표계는 칸 구조로 좌하단 가장 앞줄부터 (left-top이 기본인 유니티 UI 좌표계와는 완전 반대 방향이다)값이 증가한다.
        // 따라서 타일 좌표 기준 상단 방향 즉, Z축 -방향이 유니티 상 Y좌표값이 증가하는 방향이므로, 주의해서 계산해야 한다!     
        private IntVector2 _tileCoord;
        /// <summary>
        /// Assigning goes through RefreshTile, so an out-of-range or unchanged value is silently
        /// ignored. A new value also moves the claimed area and the path nodes.
        /// </summary>
        public IntVector2 tileCoord
        {
            get { return _tileCoord; }
            set { RefreshTile(value); }
        }
        /// <summary>
        /// Side length in tiles of the square the object covers. It is copied from bgResourceTable
        /// in Init, and every area call passes it as both width and height.
        /// </summary>
        public int tileSize { get; private set; }
        /// <summary>
        /// Snapshot taken by MakeMovable and read back by RollbackGridPos.
        /// </summary>
        private IntVector2 _lastPlaceableCoordPos;

        public CompBgTileObject compBgTileObject = null;        
        /// <summary>
        /// Tile y maps to negative world z, so tile (3, 5) sits at world (3, 0, -5). The height is
        /// always 0.
        /// </summary>
        public override Vector3 position { get { return new Vector3(tileCoord.x, 0f, -tileCoord.y); } }
        public bool isSelected { get; set; } //EditWindow에서 office type일 때, 선택된 object인지 아닌지 판단

        private BgMultiSelectableObject _bgMultiSelectableObject;
        public BgMultiSelectableObject bgMultiSelectableObject { get { return _bgMultiSelectableObject; } }        

        /// <summary>
        /// Writes the field directly rather than through tileCoord. No old area is released, and
        /// path nodes and the GameObject position are not touched; only the new tileSize square is
        /// claimed in bgData.
        /// </summary>
        public virtual void Init(IntVector2 tileCoordPos)
        {
            _tileCoord = tileCoordPos;
            tileSize = bgResourceTable.tileSize;

            bgData.SetAreaTile(tileCoordPos.x, tileCoordPos.y, tileSize, tileSize, this);
        }
        /// <summary>
        /// Claims the area at tileValue and adds path nodes without releasing the previous area or
        /// clearing old nodes. compBgTileObject must already exist from CreateBgObjectGo. The last
        /// AddPathNodes argument is true when the resource table has no collider.
        /// </summary>
        public void RegisterTilePath(IntVector2 tileValue)
        {
            _tileCoord = tileValue;
            bgData.SetAreaTile(_tileCoord.x, _tileCoord.y, tileSize, tileSize, this);
            compBgTileObject.AddPathNodes(_tileCoord.x, _tileCoord.y, !bgResourceTable.hasCollider);

            if (bgGo != null)
            {
                Vector3 vVal = this.position;
                bgGo.transform.position = vVal;
            }
        }
        //tileValue가 Unit 간격 값이 아니여도 가능하도록 유연성있게 잡음 
        //강제로 변경을 시킨다 
        public void RefreshTile(IntVector2 tileValue, bool forcedChange =false,bool onlySetNewPos = false)
        {                       
            // An origin outside 0..MAP_WIDTH-1 or 0..MAP_HEIGHT-1 returns without changing
            // anything.
            if (tileValue.x < 0 || tileValue.x >= BgData.MAP_WIDTH || tileValue.y < 0 || tileValue.y >= BgData.MAP_HEIGHT)
            {                
                return;
            }
            // A matching coordinate is skipped unless forcedChange is set. Show sets it so the
            // area is reclaimed even when the object returns to the cell it left.
            if (forcedChange == false && _tileCoord.Equals(tileValue))
            {                
                return;
            }
            int tileSize = bgResourceTable.tileSize;
            // onlySetNewPos skips releasing the old area, for callers whose old cells are already
            // free, such as after Hide. Otherwise the old square is set to null and all path nodes
            // are removed before the new ones are added.
            if (!onlySetNewPos)
            {
                bgData.SetAreaTile(_tileCoord.x, _tileCoord.y, tileSize, tileSize, null);
                compBgTileObject.ClearAllPathNodes();
            }

            // The field is assigned before the area is claimed, so position, read below, already
            // reflects the new cell.
            _tileCoord = tileValue;
  
            bgData.SetAreaTile(_tileCoord.x, _tileCoord.y, tileSize, tileSize, this);
            compBgTileObject.AddPathNodes(_tileCoord.x, _tileCoord.y, !bgResourceTable.hasCollider);

            if (bgGo != null)
            {
                Vector3 vVal = this.position;
                bgGo.transform.position = vVal;
            }
        }

        /// <summary>
        /// 빌드할 수 없는 오브젝트는 이 함수를 필요에 따라 호출해서 비활성화 대신 사용한다.
        /// </summary>
        public void Hide()
        {
            // Acts only while the GameObject is active, so calling Hide twice releases the area
            // and clears path nodes only once.
            if (compBgObject.gameObject.activeSelf)
            {
                int tileSize = bgResourceTable.tileSize;
                bgData.SetAreaTile(_tileCoord.x, _tileCoord.y, tileSize, tileSize, null);
                compBgTileObject.ClearAllPathNodes();
                compBgObject.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Hide로 Active를 false했더라도 빌드가 가능한 오브젝트가 deserialize 과정에서 다시 가시적으로 만들때 호출해줘야 한다.
        /// </summary>
        public void Show(IntVector2 tilePos, bool onlySetNewPos = false)
        {
            // Does nothing if the object is already active. Otherwise it activates first and then
            // forces RefreshTile, passing onlySetNewPos through so the caller can skip releasing
            // the area Hide already freed.
            if (compBgObject.gameObject.activeSelf == false)
            {
                compBgObject.gameObject.SetActive(true);
                RefreshTile(tilePos, true, onlySetNewPos);
            }
        }

        /// <summary>
        /// Clears path nodes and stores the coordinate without touching bgData, so the claimed area
        /// stays at the old cells. New path nodes and the position update are applied only when
        /// bgGo exists.
        /// </summary>
        public void SetTileCoordDirect(IntVector2 value)
        {
            compBgTileObject.ClearAllPathNodes();
            _tileCoord = value;
            if (bgGo != null)
            {
                Vector3 vVal = this.position;
                bgGo.transform.position = vVal;
                compBgTileObject.AddPathNodes(_tileCoord.x, _tileCoord.y, !bgResourceTable.hasCollider);
            }
        }

        public override void CreateBgObjectGo()
        {
            //Object Pool에게 물어보고, 새로운 게임 오브젝트를 생성하거나 Pool에 있는 것을 재사용한다. (대신 다른 오브젝트 데이터로 변경하기 위해 component를 재컨펙스한다. 전체 initialize)
            if(bgGo == null)
            {
                // AddComponent is the subclass override, so the concrete object decides which
                // component type is attached.
                bgGo = new GameObject();
                this.compBgObject = this.AddComponent(bgGo);
            }
            else
            {
                // A reused GameObject is deactivated here and reactivated only after reparenting
                // and positioning. Its components therefore see a disable/enable cycle at the new
                // place.
                this.compBgObject = bgGo.GetComponent<CompBgObject>();
                bgGo.SetActive(false);
            }
                        
            bgGo.transform.parent = ResourceManager.instance.bgObjectsParent;
            bgGo.transform.localPosition = this.position;
            bgGo.transform.localRotation = Quaternion.identity;
            if (bgGo.activeSelf  == false)
            {
                bgGo.SetActive(true);    
            }
                                                
            // The cast yields null when the component is not a CompBgTileObject. RefreshTile, Hide
            // and the other move methods call compBgTileObject without a check and would then
            // throw.
            this.compBgTileObject = this.compBgObject as CompBgTileObject;
            this.compBgObject.Init(this);
            this.compBgObject.Arrange();

            // A new BgMultiSelectableObject is created on every call, replacing any earlier one.
            _bgMultiSelectableObject = new BgMultiSelectableObject(this as BgTileObject);
        }

        public override Dictionary<string, object> SerializeActionLog(ActionLogType actionLogType)
        {
            // Dictionary.Add throws on a key already present, so the base output must not already
            // hold the id or the TILECOORD key added below. Other action types return the base
            // dictionary unchanged.
            Dictionary<string, object> toReturn = base.SerializeActionLog(actionLogType);

            //커스텀 데이터들
            switch (actionLogType)
            {
                // Move logs are keyed by the object's own id with an [x, y] list, for example {id:
                // [3, 5]}. Creation logs use the shared TILECOORD key instead.
                case ActionLogType.BUILDING_MOVE:
                    {
                        List<int> tileArr = new List<int>();
                        tileArr.Add(this.tileCoord.x);
                        tileArr.Add(this.tileCoord.y);

                        toReturn.Add(this.id, tileArr);
                    }
                    break;

                case ActionLogType.BUILDING:
                case ActionLogType.BUILDING_OBSTACLE_CREATE:
                    {
                        List<int> tileArr = new List<int>();
                        tileArr.Add(this.tileCoord.x);
                        tileArr.Add(this.tileCoord.y);
                        toReturn.Add(OptimizationKeyTable.instance.GetReplaceKey("TILECOORD"), tileArr);
                    }
                    break;
            }

            return toReturn;
        }

        public Dictionary<string, object> SerializeOnlyTileCoord()
        {
            Dictionary<string, object> toReturn = new Dictionary<string, object>();
            toReturn.Add("UID", this.id);
            toReturn.Add("BGTYPE", (int)this.bgType);

            List<int> tileArr = new List<int>();
            tileArr.Add(this.tileCoord.x);
            tileArr.Add(this.tileCoord.y);
            toReturn.Add(OptimizationKeyTable.instance.GetReplaceKey("TILECOORD"), tileArr);

            return toReturn;
        }

        public void DeserializeOnlyTileCoord(Dictionary<string, object> data)
        {
            // Reads the value as List<int> and sets only the field; no area is claimed and the
            // GameObject is not moved. If the cast yields null, indexing throws.
            List<int> tileArr = data.GetObject(OptimizationKeyTable.instance.GetReplaceKey("TILECOORD")) as List<int>;
            _tileCoord = new IntVector2(tileArr[0], tileArr[1]);
        }

        public override Dictionary<string, object> Serialize()
        {
            Dictionary<string, object> BgObjectInfo = base.Serialize();
            List<int> tileArr = new List<int>();
            tileArr.Add(this.tileCoord.x);
            tileArr.Add(this.tileCoord.y);
            BgObjectInfo.Add(OptimizationKeyTable.instance.GetReplaceKey("TILECOORD"), tileArr);
            
            return BgObjectInfo;
        }

        public override void Deserialize(Dictionary<string, object> bgObjectInfo)
        {
            // Each element goes through Convert.ToInt32, so any boxed numeric type in the list is
            // accepted. Init then claims the area at that coordinate.
            List<object> tileArr = bgObjectInfo.GetObject(OptimizationKeyTable.instance.GetReplaceKey("TILECOORD")) as List<object>;
            IntVector2 tilePos = new IntVector2(System.Convert.ToInt32(tileArr[0]), System.Convert.ToInt32(tileArr[1]));
            this.Init(tilePos);
        }

#region Placement related functions

        /// <summary>
        /// 현재 타일 위치를 마지막으로 배치 가능했던 위치로 기억한다.
        /// </summary>
        public void MakeMovable()
        {
            // Copies the current coordinate. Call this before a placement drag so RollbackGridPos
            // has a target.
            _lastPlaceableCoordPos = new IntVector2(_tileCoord.x, _tileCoord.y);
        }

        /// <summary>
        /// 현재 타일위치에서 요청된 타일과 이동 비교해보고 갈 수 있는 곳이면 임시로 이동시킴~
        /// </summary>
        /// <param name="destGridPos"></param>
        /// <returns>이동이 가능하여 실제로 이동되었다면 true, 이동 불가능해서 제자리에 else false반환</returns>
        public bool MoveTemp(IntVector2 destGridPos)
        {            
            // Availability is checked against the player data held by Main, not against this
            // object's bgData.
            PlayerData tempPlayerData = RenriVo.Controller.Main.instance.myPlayerDataManager.playerData;

            if (bgGo != null)
            {
                // The preview is lifted along QUATER_CAMERA_POS, scaled by 2 by default and by 0
                // for WATER, so water stays flat on its cell.
                float tempQTVal = 2f;
                switch(this.bgType)
                {
                    case BgType.WATER:
                        tempQTVal = 0f;
                        break;
                }

                // Only the GameObject moves. The stored coordinate, bgData area and path nodes are
                // left alone, so the object still claims its old cells during the check.
                bgGo.transform.position = new Vector3(destGridPos.x, 0f, -destGridPos.y) + RenriVo.Controller.SubController.QuarterMapSubController.QUATER_CAMERA_POS * tempQTVal;
            }

            // The result is the availability check alone; the visual has already moved whether or
            // not it returns true.
            if (tempPlayerData.bgData.CheckAvailableTile(destGridPos.x, destGridPos.y, tileSize, tileSize, this))
            {                
                return true;
            }
            return false;
        }

        /// <summary>
        /// TripleBattle에서 PlayerBase 관련 Item으로 수타 내릴 때 임시로 1회용으로 생성했던 BgObject를 삭제하지 않고 post에서 계산을 맞추기 위해 placement 없이 그대로 놓기 위해 제작
        /// </summary>
        /// <param name="destGridPos"></param>
        public void SetTileGridPos(IntVector2 destGridPos)
        {
            // Goes through the tileCoord setter, so RefreshTile applies its range and equality
            // checks and moves the area and path nodes.
            this.tileCoord = new IntVector2(destGridPos.x, destGridPos.y);
            if (bgGo != null)
            {
                // Sets the flat position again. This also moves the GameObject when RefreshTile
                // returned early.
                bgGo.transform.position = new Vector3(destGridPos.x, 0f, -destGridPos.y);
            }
        }

        /// <summary>
        /// 타일에 배치를 실패했을 시, 마지막 타일 위치로 돌려준다. MoveTemp -> RollbackGridPos가 기본 placement 시퀀스이다.
        /// </summary>
        public void RollbackGridPos()
        {
            // MoveTemp places the lifted preview and its return value is ignored. The next lines
            // then override that with the flat position of the saved cell.
            MoveTemp(_lastPlaceableCoordPos);
            if (bgGo != null)
            {
                bgGo.transform.position = new Vector3(_lastPlaceableCoordPos.x, 0f, -_lastPlaceableCoordPos.y);
            }
        }
#endregion
    }
}
