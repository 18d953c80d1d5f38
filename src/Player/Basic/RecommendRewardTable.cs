/*
 * Parses the recommend reward sheet into entries keyed by the type column, each carrying a
 * condition value, a gem amount, a hero voucher id and count, and a string id, with column
 * positions looked up once by header name.
 */
using System.Collections.Generic;
using RenriVo.AssistantSystem.J.JInOut;

namespace Player.Basic
{
    /// <summary>
    /// 혜택 보상 데이터 테이블
    /// </summary>
    public class RecommendRewardTable
    {
        // key : type
        public string type { get; private set; }
        public int condition { get; private set; }
        public int gemReward { get; private set; }
        public string heroVoucherId { get; private set; }
        public int heroVoucherCount { get; private set; }
        public string stringId { get; private set; }

        static public Dictionary<string, RecommendRewardTable> Parse(string tableName)
        {
            Table table = new Table(tableName);
            Dictionary<string, RecommendRewardTable> retDic = new Dictionary<string, RecommendRewardTable>(table.rowCount);

            int type_key_index = table.GetKeyIndex("type", true);
            int condition_key_index = table.GetKeyIndex("condition", true);
            int gemReward_key_index = table.GetKeyIndex("gemReward", true);
            int heroVoucherId_key_index = table.GetKeyIndex("heroVoucherId", true);
            int heroVoucherCount_key_index = table.GetKeyIndex("heroVoucherCount", true);
            // stringId is read from the column headed name.
            int stringId_key_index = table.GetKeyIndex("name", true);

            for (int i = 1; i < table.Rows.Count; ++i)
            {
                RecommendRewardTable data = new RecommendRewardTable();
                

                data.type = System.Convert.ToString(table.GetValue(i, type_key_index));
                // Every integer column must be filled: Convert.ToInt32 throws FormatException on
                // an empty cell, unlike the empty-to-0 handling in DailyLoginRewardTable.
                data.condition = System.Convert.ToInt32(table.GetValue(i, condition_key_index));
                data.gemReward = System.Convert.ToInt32(table.GetValue(i, gemReward_key_index));
                data.heroVoucherId = System.Convert.ToString(table.GetValue(i, heroVoucherId_key_index));
                data.heroVoucherCount = System.Convert.ToInt32(table.GetValue(i, heroVoucherCount_key_index));
                data.stringId = System.Convert.ToString(table.GetValue(i, stringId_key_index));
                // Types must be unique; a repeated type makes Add throw ArgumentException.
                retDic.Add(data.type, data);
            }

            return retDic;
        }
    }//end of class RecommendRewardTable
}//end of namespace
