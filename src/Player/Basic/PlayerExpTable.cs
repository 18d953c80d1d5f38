/*
 * Parses the player exp sheet into one PlayerExpTable per level, keyed by level, and reports a
 * maximum level through an out parameter.
 */
using System.Collections.Generic;
using RenriVo.AssistantSystem.J.JInOut;

namespace Player.Basic
{
    /// <summary>
    /// 플레이어 경험치 테이블
    /// </summary>
    public class PlayerExpTable
    {
        /// <summary>
        /// 레벨
        /// </summary>
        public int level { get; private set; }

        /// <summary>
        /// 해당 레벨을 만족하기 위한 누적 경험치
        /// </summary>
        public int accumulateExp { get; private set; }

        /// <summary>
        /// 레벨업을 위해 필요한 경험치, 최대 레벨에서는 0으로 표시된다.
        /// </summary>
        public int needExp { get; private set; }

        /// <summary>
        /// 레벨업 시 받는 보석
        /// </summary>
        public int rewardGem { get; private set; }

        #region
        static public Dictionary<int, PlayerExpTable> Parse(string tableName, out int maxLevel)
        {
            Table table = new Table(tableName);

            Dictionary<int, PlayerExpTable> retDic = new Dictionary<int, PlayerExpTable>(table.rowCount);
            // An empty sheet leaves maxLevel at 0 and returns an empty dictionary.
            maxLevel = 0;

            int level_key_index = table.GetKeyIndex("level", true);
            int accumulateExp_key_index = table.GetKeyIndex("accumulateExp", true);
            int needExp_key_index = table.GetKeyIndex("needExp", true);
            int rewardGem_key_index = table.GetKeyIndex("rewardGem", true);

            for (int i = 1; i < table.Rows.Count; ++i)
            {
                PlayerExpTable data = new PlayerExpTable();

                // All four columns must hold integers: an empty or non-numeric cell makes
                // Convert.ToInt32 throw, and a repeated level makes Add throw.
                data.level = System.Convert.ToInt32(table.GetValue(i, level_key_index));
                data.accumulateExp = System.Convert.ToInt32(table.GetValue(i, accumulateExp_key_index));
                data.needExp = System.Convert.ToInt32(table.GetValue(i, needExp_key_index));
                data.rewardGem = System.Convert.ToInt32(table.GetValue(i, rewardGem_key_index));
                retDic.Add(data.level, data);

                // Overwritten on each row, so it ends as the last row's level; that is the highest
                // level only when rows are sorted ascending, e.g. rows 1 to 30 give 30.
                maxLevel = data.level;
            }

            return retDic;
        }
        #endregion
    }
}
