/*
 * Builds achievement definitions from a named table, returning them in a dictionary keyed by id.
 * Column positions are looked up once by header name, then each row from index 1 onward becomes
 * one AchievementItem. Blank numeric cells become 0, the type text is mapped to AchievementType,
 * and the reward type is parsed case-insensitively. The setters are private, so Parse is the only
 * code here that fills the properties.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using RenriVo.AssistantSystem.J;

namespace Player.Achievement
{
    public class AchievementItem
    {
        /// <summary>
        /// Key of the dictionary Parse returns; a repeated id in the table makes info.Add throw
        /// ArgumentException.
        /// </summary>
        public string id { get; private set; }     //id

        public string subId { get; private set; }     //subId

        /// <summary>
        /// AchievementData returns this value for finished tiers when the market type is
        /// GOOGLE_GLOBAL.
        /// </summary>
        public string androidId { get; private set; }     //androidId

        /// <summary>
        /// AchievementData returns this value for finished tiers when the market type is
        /// APPSTORE_GLOBAL.
        /// </summary>
        public string appstoreId { get; private set; }     //appstoreId

        public int order { get; private set; }     //순서

        /// <summary>
        /// Keeps the default AchievementType value when the table text matches none of the switch
        /// cases.
        /// </summary>
        public AchievementType type { get; private set; }     //타입

        public string targetname { get; private set; }     //타겟이름

        public int starlevel { get; private set; }     //스타레벨

        /// <summary>
        /// Threshold for the tier: AchievementProgressData compares its running count or a building
        /// level against it.
        /// </summary>
        public int count { get; private set; }     //count

        public Inbox.InboxItemType rewardItemType { get; private set; }     //리워드 타입

        public int rewardCount { get; private set; }     //리워드 갯수

        public string rewardId { get; private set; }     //리워드 ID

        public int expReward { get; private set; }     //Exp 리워드

        public string namedesc { get; private set; }     //이름

        public string desc { get; private set; }     //desc

        public static Dictionary<string, AchievementItem> Parse(string tableName)
        {
            RenriVo.AssistantSystem.J.JInOut.Table table = new RenriVo.AssistantSystem.J.JInOut.Table(tableName);
            // The capacity is set to the table's row count, which may be more than the number of
            // items added, because row 0 and blank rows are skipped.
            Dictionary<string, AchievementItem> info = new Dictionary<string, AchievementItem>(table.rowCount);

            //idx
            int idIndex = table.GetKeyIndex("id");
            int subIdIndex = table.GetKeyIndex("subId");
            int androidIdIndex = table.GetKeyIndex("androidId");
            int appstoreIdIndex = table.GetKeyIndex("appstoreId");
            int appstoreIdLineIndex = table.GetKeyIndex("appstoreIdLine");
            int orderIndex = table.GetKeyIndex("order");
            int typeIndex = table.GetKeyIndex("type");
            int targetnameIndex = table.GetKeyIndex("targetname");
            int starlevelIndex = table.GetKeyIndex("starlevel");
            int countIndex = table.GetKeyIndex("count");
            int rewardTypeIndex = table.GetKeyIndex("rewardType");
            int rewardCountIndex = table.GetKeyIndex("rewardCount");
            int rewardIdIndex = table.GetKeyIndex("rewardId");
            int expRewardIndex = table.GetKeyIndex("expReward");
            int namedescIndex = table.GetKeyIndex("namedesc");
            int descIndex = table.GetKeyIndex("desc");

            // Starts at row 1, so row 0 never becomes an item.
            for (int i = 1; i < table.Rows.Count; i++)
            {
                AchievementItem temp = new AchievementItem();

                // A row whose first column is empty is skipped, and the object made for it above
                // is dropped.
                if (table.GetValue(i, 0) == string.Empty)
                {
                    continue;
                }

                //id
                temp.id = table.GetValue(i, idIndex);
                temp.subId = table.GetValue(i, subIdIndex);
                temp.androidId = table.GetValue(i, androidIdIndex);
                temp.appstoreId = table.GetValue(i, appstoreIdIndex);
                string data = table.GetValue(i, orderIndex);
                // A blank cell gives 0; non-numeric text makes Convert.ToInt32 throw
                // FormatException, which ends the whole parse.
                temp.order = string.IsNullOrEmpty(data) ? 0 : Convert.ToInt32(data);
                data = table.GetValue(i, typeIndex);
                //type
                switch(data.Trim())
                {
                    case "upgrade":
                        temp.type = AchievementType.UPGRADE;
                        break;
                    case "count":
                        temp.type = AchievementType.COUNT;
                        break;
                    case "remove":
                        temp.type = AchievementType.REMOVE;
                        break;
                    case "destroy":
                        temp.type = AchievementType.DESTROY;
                        break;
                    case "win":
                        temp.type = AchievementType.WIN;
                        break;
                    case "kill":
                        temp.type = AchievementType.KILL;
                        break;
                    case "steal":
                        temp.type = AchievementType.STEAL;
                        break;
                    case "boost":
                        temp.type = AchievementType.BOOST;
                        break;
                }
                temp.targetname = table.GetValue(i, targetnameIndex);
                data = table.GetValue(i, starlevelIndex);
                temp.starlevel = string.IsNullOrEmpty(data) ? 0 : Convert.ToInt32(data);
                data = table.GetValue(i, countIndex);
                temp.count = string.IsNullOrEmpty(data) ? 0 : Convert.ToInt32(data);
                data = table.GetValue(i, rewardTypeIndex);
                // Unlike the numeric columns, there is no blank fallback here: an empty or unknown
                // name makes Enum.Parse throw. Letter case is ignored, so "gold" and "GOLD" parse
                // alike.
                temp.rewardItemType = (Inbox.InboxItemType)Enum.Parse(typeof(Inbox.InboxItemType), data, true);
                data = table.GetValue(i, rewardCountIndex);
                temp.rewardCount = string.IsNullOrEmpty(data) ? 0 : Convert.ToInt32(data);
                data = table.GetValue(i, rewardIdIndex);
                temp.rewardId = data;
                data = table.GetValue(i, expRewardIndex);
                temp.expReward = string.IsNullOrEmpty(data) ? 0 : Convert.ToInt32(data);
                temp.namedesc = table.GetValue(i, namedescIndex);
                temp.desc = table.GetValue(i, descIndex);

                // Dictionary.Add throws if two rows share an id.
                info.Add(temp.id, temp);
            }

            return info;
        }
    }
}
