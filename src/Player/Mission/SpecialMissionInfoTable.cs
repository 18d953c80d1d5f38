/*
 * Extends the common mission row parser with special mission fields. Create hands out a fresh
 * instance typed as the base class. Parse lets the base read the shared columns, then overwrites
 * useTroop and adds the event id and the recommended level. Two helpers each turn an id/count
 * column pair into an entry of a preset troop list.
 */
using System;
using RenriVo.AssistantSystem.J.JInOut;

namespace Player.Mission
{
    public class SpecialMissionInfoTable : MissionCommonTable
    {
        public string missionEventId { get; private set; }
        public string recommendedLevel { get; private set; }

        public static MissionCommonTable Create()
        {
            return new SpecialMissionInfoTable();
        }

        public override void Parse(Table table, int row)
        {
            // Base parsing runs first, so any useTroop value the base sets is replaced below.
            base.Parse(table, row);

            int useTroopIndex = table.GetKeyIndex("useTroop", true);
            int missionEventIdIndex = table.GetKeyIndex("missionEventId", true);
            // The column is named "recommendedTHWLv" while the property is recommendedLevel, and
            // the value is kept as a raw string.
            int recommendedLevelKeyIndex = table.GetKeyIndex("recommendedTHWLv", true);

            var value = table.GetValue(row, useTroopIndex);
            useTroop = string.IsNullOrEmpty(value) ? false : value.ToLower().Equals("t");
            missionEventId = table.GetValue(row, missionEventIdIndex);
            recommendedLevel = table.GetValue(row, recommendedLevelKeyIndex);
        }

        void ParsePresetTroop(Table table, int row, string troopIdKey, string troopCountKey)
        {
            // An empty id cell means there is no preset troop and nothing is added. A non-numeric
            // cell makes Convert.ToInt32 throw.
            string troopIdTxt = table.GetValue(row, troopIdKey, true);

            if (!string.IsNullOrEmpty(troopIdTxt))
            {
                var troopId = Convert.ToInt32(troopIdTxt);

                troopIdTxt = table.GetValue(row, troopCountKey, true);

                var troopCount = string.IsNullOrEmpty(troopIdTxt) ? 0 : Convert.ToInt32(troopIdTxt);

                // A missing or zero count skips the entry, so an id of 5 with a count of 0 adds
                // nothing.
                if (troopCount != 0)
                {
                    presetTroopList.Add(troopId, troopCount);
                }
            }
        }

        void ParsePresetTrojanTroop(Table table, int row, string troopIdKey, string troopCountKey)
        {
            // Works like ParsePresetTroop but fills presetTrojanTroopList instead.
            string troopIdTxt = table.GetValue(row, troopIdKey, true);

            if (!string.IsNullOrEmpty(troopIdTxt))
            {
                var troopId = Convert.ToInt32(troopIdTxt);

                troopIdTxt = table.GetValue(row, troopCountKey, true);

                var troopCount = string.IsNullOrEmpty(troopIdTxt) ? 0 : Convert.ToInt32(troopIdTxt);

                if (troopCount != 0)
                {
                    presetTrojanTroopList.Add(troopId, troopCount);
                }
            }
        }
    }
}
