/*
 * Parses a numeric table that maps a resource production level to a user production amount and a
 * reward amount. Each entry is keyed by its level.
 */
using System;
using System.Collections.Generic;

namespace Player.Social
{
    public class SocialResourceTable
    {
        public int resourceproducelevel { get; private set; }
        public int userproduce { get; private set; }
        public int reward { get; private set; }

        /// <summary>
        /// Skips the header row and rows with an empty first cell. A repeated level makes
        /// Dictionary.Add throw.
        /// </summary>
        public static Dictionary<int, SocialResourceTable> Parse(string tableName)
        {
            RenriVo.AssistantSystem.J.JInOut.Table table = new RenriVo.AssistantSystem.J.JInOut.Table(tableName);
            Dictionary<int, SocialResourceTable> tables = new Dictionary<int, SocialResourceTable>(table.rowCount);
            for (int i = 1; i < table.Rows.Count; i++)
            {
                SocialResourceTable t = new SocialResourceTable();
                if (table.GetValue(i, 0) == string.Empty)
                    continue;
                t.ParseHeroEquipTable(table, i);

                tables.Add(t.resourceproducelevel, t);
            }
            return tables;
        }

        /// <summary>
        /// Reads the three columns by name rather than by index. No empty-cell default is applied,
        /// so non-numeric text in any of them throws.
        /// </summary>
        private void ParseHeroEquipTable(RenriVo.AssistantSystem.J.JInOut.Table table, int row)
        {
            string value = string.Empty;

            value = table.GetValue(row, "resourceproducelevel", true);
            resourceproducelevel = Convert.ToInt32(value);

            value = table.GetValue(row, "userproduce", true);
            userproduce = Convert.ToInt32(value);

            value = table.GetValue(row, "reward", true);
            reward = Convert.ToInt32(value);
        }
    }
}
