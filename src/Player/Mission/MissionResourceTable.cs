/*
 * Parses a table of mission image names into records keyed by id. Each record holds the sprite
 * names for before and after the mission is complete.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Player.Mission
{
    /// <summary>
    /// 미션 이미지 리소스 모음
    /// </summary>
    public class MissionResourceTable
    {   
        public MissionResourceTable() {
        }

        #region Properties
        public string id
        {
            get;
            private set;
        }

        public string beforeCompleteSprite
        {
            get;
            private set;
        }

        public string afterCompleteSprite
        {
            get;
            private set;
        }       
        #endregion

        
        /// <summary>
        /// The string is passed straight to the Table constructor, and columns are found by header
        /// key. Every row from index 0 is read, rows with an empty first column are skipped, and a
        /// repeated id makes Dictionary.Add throw.
        /// </summary>
        public static Dictionary<string, Player.Mission.MissionResourceTable> Parse(string tableName)
        {
            // 테이블 인스턴스 생성
            RenriVo.AssistantSystem.J.JInOut.Table table = new RenriVo.AssistantSystem.J.JInOut.Table(tableName);
            Dictionary<string, MissionResourceTable> retList = new Dictionary<string, MissionResourceTable>(table.rowCount);
            
            // 칼럼 정보 인덱스
            int id_column = table.GetKeyIndex("id");
            
            int beforeCompleteSprite_column = table.GetKeyIndex("beforeCompleteSprite");
            int afterCompleteSprite_column = table.GetKeyIndex("afterCompleteSprite");

            // 모든 행을 파싱해 가져옴
            for (int i = 0; i < table.Rows.Count; i++)
            {
                // The record is created before the empty-row check; a skipped row simply drops it.
                MissionResourceTable rowIdx = new MissionResourceTable();
                
                if (table.GetValue(i, 0) == string.Empty)
                    continue;

                // 아이디
                rowIdx.id = table.GetValue(i, id_column);
                // before 이미지 이름
                rowIdx.beforeCompleteSprite = table.GetValue(i, beforeCompleteSprite_column);
                // after 이미지 이름
                rowIdx.afterCompleteSprite = table.GetValue(i, afterCompleteSprite_column);
                               
                retList.Add(rowIdx.id, rowIdx);
            }
            
            return retList;
        }
    }
}
