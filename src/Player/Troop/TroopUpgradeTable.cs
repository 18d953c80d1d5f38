/*
 * Builds an ordered upgrade chain for each troop type. Each row gives an id, a troop type and
 * totalUpgradeCount product ids, which are resolved through
 * TroopTable.instance.troopProductTables. TroopTable must therefore be initialized before Parse
 * runs.
 */
using System;
using System.Collections.Generic;
namespace Player.Troop
{
    public class TroopUpgradeTable
    {
        public int id = 0;
        public TroopType troopType;
        public int totalUpgradeCount;
        public Dictionary<int, TroopProductTable> upgradeProductIdList = new Dictionary<int, TroopProductTable>();

        public static Dictionary<int, TroopUpgradeTable> Parse(string tableName)
        {
            RenriVo.AssistantSystem.J.JInOut.Table t = new RenriVo.AssistantSystem.J.JInOut.Table(tableName);

            Dictionary<int, TroopUpgradeTable> tableList = new Dictionary<int, TroopUpgradeTable>(t.rowCount);
            // Unlike the other parsers, this one starts at row 0, reads columns by name and skips
            // rows whose first cell is empty.
            for (int index = 0; index < t.Rows.Count; ++index)
            {
                if (t.GetValue(index, 0) == string.Empty)
                    continue;

                TroopUpgradeTable d = new TroopUpgradeTable();
                d.id = Convert.ToInt32(t.GetValue(index, "id", true));
                d.troopType = (TroopType)Enum.Parse(typeof(TroopType), t.GetValue(index, "troopType", true).ToUpper());
                d.totalUpgradeCount = Convert.ToInt32(t.GetValue(index, "totalUpgradeCount", true));

                // For example, a totalUpgradeCount of 3 reads columns productId0, productId1 and
                // productId2 into keys 0 to 2.
                for (int i = 0; i < d.totalUpgradeCount; ++i)
                {
                    // A product id that is not in the product table throws KeyNotFoundException.
                    d.upgradeProductIdList.Add(i, Troop.TroopTable.instance.troopProductTables[Convert.ToInt32(t.GetValue(index, "productId" + i.ToString(), true))]);
                }

                // A repeated id throws from Dictionary.Add.
                tableList.Add(d.id, d);
            }

            return tableList;
        }
    }
}
