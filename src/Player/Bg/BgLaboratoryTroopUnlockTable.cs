/*
 * Reads a named table into a lookup from lab level to the highest upgrade level each of the first
 * 18 TroopType values may reach. Every row gets an entry for all 18 types.
 */
using System;
using System.Collections.Generic;
using RenriVo.AssistantSystem.J.JInOut;
using Player.Troop;

namespace Player.Bg
{
    public class BgLaboratoryTroopUnlockTable
    {
        public int labLevel = 0;
        public Dictionary<TroopType, int> troopMaxUpgradeLevel = new Dictionary<TroopType, int>();


        public static Dictionary<int, BgLaboratoryTroopUnlockTable> Parse(string tableName)
        {
            var table = new Table(tableName);
            var bgProducts = new Dictionary<int, BgLaboratoryTroopUnlockTable>(table.rowCount);

            for (int i = 1; i < table.Rows.Count; ++i)
            {
                if (table.GetValue(i, 0) == string.Empty)
                    continue;

                var unlockTable = new BgLaboratoryTroopUnlockTable();
                unlockTable.labLevel = Convert.ToInt32(table.GetValue(i, "labLevel", true));
                // Troop types are the enum values 0 through 17, taken by cast, so each row's
                // dictionary always holds exactly 18 keys. A type whose cell is empty gets 0.
                for (int typeIndex = 0; typeIndex < 18; ++typeIndex)
                {
                    TroopType troopType = (TroopType)typeIndex;
                    var value = table.GetValue(i, troopType.ToString(), false);
                    if (!string.IsNullOrEmpty(value))
                    {
                        int maxLevel = Convert.ToInt32(table.GetValue(i, troopType.ToString().ToLower(), false));
                        unlockTable.troopMaxUpgradeLevel.Add(troopType, maxLevel);
                    }
                    else
                    {
                        unlockTable.troopMaxUpgradeLevel.Add(troopType, 0);
                    }
                }

                // Rows are keyed by their labLevel, and a repeated level throws from Add.
                bgProducts.Add(unlockTable.labLevel, unlockTable);
            }

            return bgProducts;
        }
    }
}
