/*
 * Parses the daily login reward sheet into lists of rows grouped by townHallMinLv, each list keyed
 * by that level and keeping the sheet's row order. Column positions are looked up once by header
 * name; empty numeric cells become 0, an unknown rewardType becomes NONE and an empty specialTag
 * becomes false.
 */
using System.Collections.Generic;
using RenriVo.AssistantSystem.J.JInOut;

namespace Player.Basic
{
    public class DailyLoginRewardTable
    {
        public string id { get; private set; }
        public int townHallMinLv { get; private set; }
        public int day { get; private set; }
        public DailyLoginRewardType rewardType { get; private set; }
        public string resourceId { get; private set; }
        public int rewardCount { get; private set; }
        public int vipGrade { get; private set; }
        public int vipRewardMultiple { get; private set; }
        public bool specialTag { get; private set; }

        static public Dictionary<int, List<DailyLoginRewardTable>> Parse(string tableName)
        {
            Dictionary<int, List<DailyLoginRewardTable>> retDic = new Dictionary<int, List<DailyLoginRewardTable>>();

            Table table = new Table(tableName);

            int index_id = table.GetKeyIndex("id", true);
            int index_townHallMinLv = table.GetKeyIndex("townHallMinLv", true);
            int index_day = table.GetKeyIndex("day", true);
            int index_rewardType = table.GetKeyIndex("rewardType", true);
            int index_resourceId = table.GetKeyIndex("resourceId", true);
            int index_rewardCount = table.GetKeyIndex("rewardCount", true);
            int index_vipGrade = table.GetKeyIndex("vipGrade", true);
            int index_vipRewardMultiple = table.GetKeyIndex("vipRewardMultiple", true);
            int index_specialTag = table.GetKeyIndex("specialTag", true);

            int prevTownHallLv = 0;
            List<DailyLoginRewardTable> rewardTable = null;
            for (int i = 1; i < table.Rows.Count; ++i)
            {
                DailyLoginRewardTable data = new DailyLoginRewardTable();

                string temp = string.Empty;

                temp = table.GetValue(i, index_id);
                data.id = temp;

                temp = table.GetValue(i, index_townHallMinLv);
                data.townHallMinLv = string.IsNullOrEmpty(temp) ? 0 : System.Convert.ToInt32(temp);

                temp = table.GetValue(i, index_day);
                data.day = string.IsNullOrEmpty(temp) ? 0 : System.Convert.ToInt32(temp);

                temp = table.GetValue(i, index_rewardType);
                // The cell is upper-cased before matching enum names, so lower-case sheet values
                // still parse; any other text, empty included, yields NONE.
                if(System.Enum.IsDefined(typeof(DailyLoginRewardType), temp.ToUpper()))
                {
                    data.rewardType = (DailyLoginRewardType)System.Enum.Parse(typeof(DailyLoginRewardType), (string)temp.ToUpper());
                }
                else
                {
                    data.rewardType = DailyLoginRewardType.NONE;
                }

                temp = table.GetValue(i, index_resourceId);
                data.resourceId = temp;

                temp = table.GetValue(i, index_rewardCount);
                data.rewardCount = string.IsNullOrEmpty(temp) ? 0 : System.Convert.ToInt32(temp);

                temp = table.GetValue(i, index_vipGrade);
                data.vipGrade = string.IsNullOrEmpty(temp) ? 0 : System.Convert.ToInt32(temp);

                temp = table.GetValue(i, index_vipRewardMultiple);
                data.vipRewardMultiple = string.IsNullOrEmpty(temp) ? 0 : System.Convert.ToInt32(temp);

                temp = table.GetValue(i, index_specialTag);
                // Only the letter T, in either case, sets specialTag; any other text gives false.
                data.specialTag = string.IsNullOrEmpty(temp) ? false : temp.ToUpper().Equals("T");

                // A new group starts whenever townHallMinLv differs from the previous row's, so
                // rows with levels 1,1,5,5,5 yield {1: 2 rows, 5: 3 rows}. Each level must form
                // one contiguous run, since a level reappearing later makes retDic.Add throw on
                // the duplicate key, and the first row needs a nonzero level because
                // prevTownHallLv starts at 0 and no list exists yet.
                if(prevTownHallLv != data.townHallMinLv)
                {
                    prevTownHallLv = data.townHallMinLv;
                    rewardTable = new List<DailyLoginRewardTable>();

                    rewardTable.Add(data);

                    retDic.Add(data.townHallMinLv, rewardTable);
                }
                else
                {
                    // Appends to the list created for the current run, which is the same instance
                    // already stored in retDic.
                    rewardTable.Add(data);
                }
            }

            return retDic;
        }
    }//end of class DailyLoginRewardTable
}//end of namespace
