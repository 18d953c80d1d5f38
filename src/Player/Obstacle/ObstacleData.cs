/*
 * Holds obstacle entries for a player's background map. Deserialize reads the stored list and
 * walks it from the last entry to the first. Each entry is turned into a placed background object
 * through the player's bgData, and the list is then emptied. Serialize writes whatever list
 * remains, together with the version, so a save right after loading writes an empty "OBJS" list.
 */
using System.Collections.Generic;
using RenriVo.Base;
using RenriVo.Controller;
using Player.Bg;
using RenriVo.Manager;

namespace Player.Obstacle
{
    public class ObstacleData : BaseData
    {
        #region Fields
        long _createdBgObstacleCount = 0;

        List<object> _remainingObstacles = new List<object>();
        #endregion Fields

        #region Constructors
        /// <summary>
        /// 생성
        /// </summary>
        public ObstacleData(PlayerData playerData)
        {
            this.playerData = playerData;
        }

        #endregion Constructors

        #region Methods
        /// <summary>
        /// 초기화
        /// </summary>
        public override void ArrangeData() 
        {
            
        }

        /// <summary>
        /// 게임 초기화
        /// </summary>
        public override void ResetGamePlayData()
        {

        }

        /// <summary>
        /// 직렬화
        /// </summary>
        public override Dictionary<string, object> Serialize()
        {
            Dictionary<string, object> dic = new Dictionary<string, object>();

            List<object> obstacles = new List<object>();

            // Entries are copied into a new list, so the returned dictionary does not share the
            // field's list.
            foreach (var item in _remainingObstacles)
            {
                obstacles.Add(item);
            }

            dic.Add("OBJS", obstacles);
            dic.Add("VER", version);


            return dic;
        }

        public override void Deserialize(Dictionary<string, object> dic)
        {
            if (dic.ContainsKey("VER"))
            {
                version = dic.GetInt("VER");
            }

            if (dic.ContainsKey("OBJS"))
            {
                _remainingObstacles = dic.GetObject("OBJS") as List<object>;
                
                // Each entry is expected to be a string-keyed dictionary that describes one
                // obstacle.
                for (int i = _remainingObstacles.Count - 1; i >= 0; i--)
                {
                    CreateBgObject(_remainingObstacles[i] as Dictionary<string, object>);
                }
                _remainingObstacles.Clear();
            }
        }

        void CreateBgObject(Dictionary<string, object> bgObjectInfo)
        {
            // The product id key is resolved through OptimizationKeyTable, so the stored key name
            // is whatever that table maps "PRODUCTTABLE_ID" to.
            var objId = bgObjectInfo.GetInt(OptimizationKeyTable.instance.GetReplaceKey("PRODUCTTABLE_ID"));
            BgProductTable bgProductTable;

            if (!BgTable.instance.bgProductTables.TryGetValue(objId, out bgProductTable))
            {
                return;
            }

            // Obstacles that are for build mode only are not placed on another player's map unless
            // the game is in build mode.
            if (!playerData.isMine && bgProductTable.isBuildModeOnly && Main.instance.gameMode != Main.GameModeType.BUILD)
            {
                return;
            }
            
            var bgObjCoord = playerData.bgData.GetPossibleRandomCoord(bgProductTable);

            // A coordinate of (0,0) is treated as no free spot, and the obstacle is dropped.
            if (bgObjCoord.x == 0 && bgObjCoord.y == 0)
            {
                return;
            }

            var bgObject = playerData.bgData.CreateNewBgTileObject(bgProductTable, bgObjCoord, playerData.isMine, false);

            // The creation is reported as an action log through NetworkManager only in build mode.
            if (Main.instance.gameMode == Main.GameModeType.BUILD)
            {
                NetworkManager.instance.RequestBuildingActionLog(bgObject, ActionLogType.BUILDING_OBSTACLE_CREATE);
            }
        } 
        #endregion Methods
    }
}
