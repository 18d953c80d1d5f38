/*
 * Plain data holder for one hero quest entry: two identifiers, start and end timestamps, a
 * rewarded flag, a display order, a condition flag, and lists of reward and hero dictionaries.
 */
using System.Collections.Generic;
using RenriVo.AssistantSystem.J.JInOut;
using Player.Inbox;

namespace Player.HeroQuest
{
    public class HeroQuestItem
    {
        public string uid;
        public string qid;
        public long startTs;
        public long endTs;
        public bool isRewarded;
        public int sortingOrder;
        public HeroQuestConditionFlag conditionFlag;

        public List<Dictionary<InboxItemType, object>> rewards = new List<Dictionary<InboxItemType, object>>();
        public List<Dictionary<string, long>> heroes = new List<Dictionary<string, long>>();
        
    }
}
