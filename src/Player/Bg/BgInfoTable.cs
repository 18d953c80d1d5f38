/*
 * Builds, from a named data table, a lookup from each BgType to sixteen on/off display flags.
 * Parse opens the table and finds each flag column's index once from its header text. It then
 * walks the rows and turns each cell into one flag. Only a cell's presence counts: any non-empty
 * text sets the flag, and only an empty or null cell leaves it false. Rows whose first column is
 * empty are skipped, and every other row must name a different BgType.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using RenriVo.Manager;

namespace Player.Bg
{
    /// <summary>
    /// One row's display flags. Parse sets every property; an instance built with the plain
    /// constructor has all flags false.
    /// </summary>
    public class BgInfoTable
    {
        public bool showNectarCapacity { get; set; }
        public bool showGoldCapacity { get; set; }
        public bool showStarCapacity { get; set; }
        public bool showAetherCapacity { get; set; }
        public bool showTroopCapacity { get; set; }
        public bool showNectarProductionRate { get; set; }
        public bool showGoldProductionRate { get; set; }
        public bool showAetherProductionRate { get; set; }
        public bool showDamagePerSecond { get; set; }
        public bool showHitpoints { get; set; }
        public bool showSlowRate { get; set; }
        public bool showDamage { get; set; }
        public bool showDamageIncreaseRate { get; set; }
        public bool showHPIncreaseRate { get; set; }
        public bool showAttackSpeedIncreaseRate { get; set; }
        public bool showMoveIncreaseRate { get; set; }

        public BgInfoTable()
        {

        }

        /// <summary>
        /// Row 0 is never read as data because the loop starts at 1, and the dictionary is presized
        /// to table.rowCount. It throws from Enum.Parse when a row's BgType cell, after
        /// upper-casing, names no BgType member. It throws from Dictionary.Add when two rows name
        /// the same BgType.
        /// </summary>
        public static Dictionary<BgType, BgInfoTable> Parse(string bgInfoTableName)
        {
            RenriVo.AssistantSystem.J.JInOut.Table table = new RenriVo.AssistantSystem.J.JInOut.Table(bgInfoTableName);
            var bgInfoTableDict = new Dictionary<BgType, BgInfoTable>(table.rowCount);

            // Column indices are resolved once here so the row loop can read by index. Each header
            // string has to stay in step with the column names in the data table.
            int bgTypeKeyIndex = table.GetKeyIndex("BgType");
            int showNectarCapacityKeyIndex = table.GetKeyIndex("Show Nectar Capacity");
            int showGoldCapacityKeyIndex = table.GetKeyIndex("Show Gold Capacity");
            int showStarCapacityKeyIndex = table.GetKeyIndex("Show Star Capacity");
            int showAetherCapacityKeyIndex = table.GetKeyIndex("Show Aether Capacity");
            int showTroopCapacityKeyIndex = table.GetKeyIndex("Show Troop Capacity");
            int showNectarProductionRateKeyIndex = table.GetKeyIndex("Show Nectar Production Rate");
            int showGoldProductionRateKeyIndex = table.GetKeyIndex("Show Gold Production Rate");
            int showAetherProductionRateKeyIndex = table.GetKeyIndex("Show Aether Production Rate");
            int showDamagePerSecondKeyIndex = table.GetKeyIndex("Show Damage Per Second");
            int showHitpointsKeyIndex = table.GetKeyIndex("Show Hitpoints");
            int showSlowRateKeyIndex = table.GetKeyIndex("Show Slow Rate");
            int showDamageKeyIndex = table.GetKeyIndex("Show Damage");
            int showDamageIncreaseRateKeyIndex = table.GetKeyIndex("Show Damage Increase Rate");
            int showHPIncreaseRateKeyIndex = table.GetKeyIndex("Show HP Increase Rate");
            int showAttackSpeedIncreaseRateKeyIndex = table.GetKeyIndex("Show Attack Speed Increase Rate");
            int showMoveIncreaseRateKeyIndex = table.GetKeyIndex("Show Move Increase Rate");

            for (int i = 1; i < table.Rows.Count; ++i)
            {
                // Column 0 works as the row marker: a row whose first cell is empty is dropped
                // whole, so blank rows never reach Enum.Parse.
                if (table.GetValue(i, 0) == string.Empty)
                    continue;

                // This Enum.Parse overload is case-sensitive, so upper-casing the cell lets text
                // such as "abc" match a member named ABC. Members with lower-case letters in their
                // names can never match.
                var bgType = (BgType)Enum.Parse(typeof(BgType), table.GetValue(i, bgTypeKeyIndex).ToUpper());
                var bgInfo = new BgInfoTable();

                string value = table.GetValue(i, showNectarCapacityKeyIndex);
                // The cell's content is never inspected, so "0", "false" or any other non-empty
                // text still sets the flag. Every flag below uses the same test.
                bgInfo.showNectarCapacity = !string.IsNullOrEmpty(value) ? true : false;

                value = table.GetValue(i, showGoldCapacityKeyIndex);
                bgInfo.showGoldCapacity = !string.IsNullOrEmpty(value) ? true : false;
 
                value = table.GetValue(i, showStarCapacityKeyIndex);
                bgInfo.showStarCapacity = !string.IsNullOrEmpty(value) ? true : false;

                value = table.GetValue(i, showAetherCapacityKeyIndex);
                bgInfo.showAetherCapacity = !string.IsNullOrEmpty(value) ? true : false;

                value = table.GetValue(i, showTroopCapacityKeyIndex);
                bgInfo.showTroopCapacity = !string.IsNullOrEmpty(value) ? true : false;

                value = table.GetValue(i, showNectarProductionRateKeyIndex);
                bgInfo.showNectarProductionRate = !string.IsNullOrEmpty(value) ? true : false;

                value = table.GetValue(i, showGoldProductionRateKeyIndex);
                bgInfo.showGoldProductionRate = !string.IsNullOrEmpty(value) ? true : false;

                value = table.GetValue(i, showAetherProductionRateKeyIndex);
                bgInfo.showAetherProductionRate = !string.IsNullOrEmpty(value) ? true : false;

                value = table.GetValue(i, showDamagePerSecondKeyIndex);
                bgInfo.showDamagePerSecond = !string.IsNullOrEmpty(value) ? true : false;

                value = table.GetValue(i, showHitpointsKeyIndex);
                bgInfo.showHitpoints = !string.IsNullOrEmpty(value) ? true : false;

                value = table.GetValue(i, showSlowRateKeyIndex);
                bgInfo.showSlowRate = !string.IsNullOrEmpty(value) ? true : false;

                value = table.GetValue(i, showDamageKeyIndex);
                bgInfo.showDamage = !string.IsNullOrEmpty(value) ? true : false;

                value = table.GetValue(i, showDamageIncreaseRateKeyIndex);
                bgInfo.showDamageIncreaseRate = !string.IsNullOrEmpty(value) ? true : false;

                value = table.GetValue(i, showHPIncreaseRateKeyIndex);
                bgInfo.showHPIncreaseRate = !string.IsNullOrEmpty(value) ? true : false;

                value = table.GetValue(i, showAttackSpeedIncreaseRateKeyIndex);
                bgInfo.showAttackSpeedIncreaseRate = !string.IsNullOrEmpty(value) ? true : false;

                value = table.GetValue(i, showMoveIncreaseRateKeyIndex);
                bgInfo.showMoveIncreaseRate = !string.IsNullOrEmpty(value) ? true : false;

                // Add, unlike the indexer, throws ArgumentException on a repeated BgType instead
                // of overwriting the earlier row.
                bgInfoTableDict.Add(bgType, bgInfo);
            }

            return bgInfoTableDict;
        }
    }
}
