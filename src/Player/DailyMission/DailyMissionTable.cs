/*
 * Turns the daily mission table text into rows keyed by mission id and exposes them through a
 * lazily fetched shared table. Init loads the text resource and hands it to
 * DailyMissionInfoTable.Parse. Parse reads each row's category, ordering, level and count columns,
 * plus up to two reward column groups. Mission data uses the result to rebuild items by id and to
 * map server ids to mission types.
 */
using System.Collections.Generic;
using LocalizationSystem;

namespace Player.DailyMission
{
    public class DailyMissionInfoTable
    {
        /// <summary>
        /// The number of numbered reward column groups read per row, using suffixes 1 and 2.
        /// </summary>
        const int MAX_REWARD = 2;

        public string id;
        public DailyMissionType missionType;
        public int sortOrder;
        public int startTownhallLevel;
        public int missionLevel;
        public int completeCount;
        public string title;
        public string desc;

        public List<DailyMissionReward> dailyMissionRewardList;

        public static Dictionary<string, DailyMissionInfoTable> Parse(string tableName)
        {
            // Despite the parameter name, Init passes the table's full text, not a name.
            RenriVo.AssistantSystem.J.JInOut.Table table = new RenriVo.AssistantSystem.J.JInOut.Table(tableName);
            Dictionary<string, DailyMissionInfoTable> newTable = new Dictionary<string, DailyMissionInfoTable>(table.rowCount);

            // Row 0 is skipped, as are rows whose first column or id is empty.
            for (int i = 1; i < table.Rows.Count; i++)
            {
                if (string.IsNullOrEmpty(table.GetValue(i, 0)))
                {
                    continue;
                }
                var row = new DailyMissionInfoTable();
                string value = string.Empty;

                row.id = table.GetValue(i, "id", true);
                if (string.IsNullOrEmpty(row.id)) continue;

                value = table.GetValue(i, "category", true);
                // The value is upper-cased and then parsed by name. An unknown name makes
                // Enum.Parse throw and stops the whole parse, while a blank cell gives NONE.
                row.missionType = !string.IsNullOrEmpty(value) ? (DailyMissionType)System.Enum.Parse(typeof(DailyMissionType), value.ToUpper()) : DailyMissionType.NONE;

                value = table.GetValue(i, "order", true);
                // Blank numeric cells become 0; non-numeric text makes Convert.ToInt32 throw.
                row.sortOrder = !string.IsNullOrEmpty(value) ? System.Convert.ToInt32(value) : 0;

                value = table.GetValue(i, "startTownhallLevel", true);
                row.startTownhallLevel = !string.IsNullOrEmpty(value) ? System.Convert.ToInt32(value) : 0;

                value = table.GetValue(i, "missionLevel", true);
                row.missionLevel = !string.IsNullOrEmpty(value) ? System.Convert.ToInt32(value) : 0;

                value = table.GetValue(i, "completeCount", true);
                // This becomes each item's maxCount, so a mission with 0 here counts as complete
                // from the start.
                row.completeCount = !string.IsNullOrEmpty(value) ? System.Convert.ToInt32(value) : 0;

                List<DailyMissionReward> dailyMissionRewardList = new List<DailyMissionReward>();
                for (int rewardIndex = 0; rewardIndex < MAX_REWARD; ++rewardIndex)
                {
                    // The keys are rewardType1, pid1 and rewardCount1 for the first group, then
                    // the same names with suffix 2.
                    string rewardTypeKey = "rewardType" + (rewardIndex + 1);
                    string productIDKey = "pid" + (rewardIndex + 1);
                    string countKey = "rewardCount" + (rewardIndex + 1);

                    var dailyMissionReward = new DailyMissionReward();

                    value = table.GetValue(i, rewardTypeKey, true);
                    dailyMissionReward.rewardType = !string.IsNullOrEmpty(value) ? (DailyMissionRewardType)System.Enum.Parse(typeof(DailyMissionRewardType), value.ToUpper()) : DailyMissionRewardType.NONE;

                    // A blank or NONE type skips that group, so the list holds zero to two rewards
                    // and keeps column order.
                    if (dailyMissionReward.rewardType == DailyMissionRewardType.NONE)
                        continue;

                    value = table.GetValue(i, productIDKey, true);
                    dailyMissionReward.productId = !string.IsNullOrEmpty(value) ? value : string.Empty;

                    value = table.GetValue(i, countKey, true);
                    dailyMissionReward.rewardCount = !string.IsNullOrEmpty(value) ? System.Convert.ToInt32(value) : 0;

                    dailyMissionRewardList.Add(dailyMissionReward);
                }

                row.dailyMissionRewardList = dailyMissionRewardList;

                value = table.GetValue(i, "title", true);
                // Title and desc keep the raw cell text; DailyMissionItem localizes them when it
                // is built.
                row.title = !string.IsNullOrEmpty(value) ? value : string.Empty;

                value = table.GetValue(i, "desc", true);
                row.desc = !string.IsNullOrEmpty(value) ? value : string.Empty;

                // A repeated id makes Dictionary.Add throw ArgumentException.
                newTable.Add(row.id, row);
            }

            return newTable;
        }
    }

    public class DailyMissionTable : RenriVo.Base.Table
    {
        private static DailyMissionTable _instance = null;
        
        public static DailyMissionTable instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = RenriVo.Base.TableManager.instance.GetTable<DailyMissionTable>();
                }

                return _instance;
            }
        }

        public Dictionary<string, DailyMissionInfoTable> dailyMissionInfoTable { get; private set; }
        
        public override bool Init()
        {
            UnityEngine.TextAsset textAsset = RenriVo.Manager.ResourceManager.instance.LoadResource<UnityEngine.TextAsset>("Table/DailyMissionInfoTable");
            // When the resource is missing, Init reports failure and dailyMissionInfoTable keeps
            // its old value, which is null if it was never loaded.
            if (textAsset == null)
            {
                return false;
            }

            dailyMissionInfoTable = DailyMissionInfoTable.Parse(textAsset.text);

            return true;
        }

        public override void Destroy()
        {
            _instance = null;
        }
    }
}
