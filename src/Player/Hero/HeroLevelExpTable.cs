/*
 * Loads the hero level exp table from a named table into rows keyed by id. Each row gives a level
 * and the exp value for each hero grade column: 1 through 7 and 10. There are no grade 8 or 9
 * columns.
 */
using RenriVo.AssistantSystem.J.JInOut;
using System;
using System.Collections.Generic;

namespace Player.Hero
{
	public class HeroLevelExpTable
	{
        public string id { get; private set; }
        public int level { get; private set; }
        public int grade1Exp { get; private set; }
        public int grade2Exp { get; private set; }
        public int grade3Exp { get; private set; }
        public int grade4Exp { get; private set; }
        public int grade5Exp { get; private set; }
        public int grade6Exp { get; private set; }
        public int grade7Exp { get; private set; }
        /// <summary>
        /// grade10Exp is filled from the "grade10" column. No properties or columns exist for
        /// grades 8 and 9.
        /// </summary>
        public int grade10Exp { get; private set; }

        public static Dictionary<string, HeroLevelExpTable> Parse(string tableName)
        {
            var table = new Table(tableName);

            var data = new Dictionary<string, HeroLevelExpTable>(table.rowCount);

            int idIndex = table.GetKeyIndex("id");
            int grade1Index = table.GetKeyIndex("grade1");
            int grade2Index = table.GetKeyIndex("grade2");
            int grade3Index = table.GetKeyIndex("grade3");
            int grade4Index = table.GetKeyIndex("grade4");
            int grade5Index = table.GetKeyIndex("grade5");
            int grade6Index = table.GetKeyIndex("grade6");
            int grade7Index = table.GetKeyIndex("grade7");
            int grade10Index = table.GetKeyIndex("grade10");

            for (int i = 1; i < table.Rows.Count; i++)  // index 0 = Header
            {
                var info = new HeroLevelExpTable();

                // Rows whose first cell is exactly string.Empty are skipped.
                if (table.GetValue(i, 0) == string.Empty)
                    continue;

                info.id = table.GetValue(i, idIndex);

                // Unlike the other columns, level is fetched by header name through a GetValue
                // overload rather than by an index found before the loop.
                string value = table.GetValue(i, "level", true);
                // Empty level and exp cells become 0. Non-numeric text makes Convert.ToInt32 throw
                // FormatException.
                info.level = !string.IsNullOrEmpty(value) ? Convert.ToInt32(value) : 0;

                value = table.GetValue(i, grade1Index);
                info.grade1Exp = !string.IsNullOrEmpty(value) ? Convert.ToInt32(value) : 0;

                value = table.GetValue(i, grade2Index);
                info.grade2Exp = !string.IsNullOrEmpty(value) ? Convert.ToInt32(value) : 0;

                value = table.GetValue(i, grade3Index);
                info.grade3Exp = !string.IsNullOrEmpty(value) ? Convert.ToInt32(value) : 0;

                value = table.GetValue(i, grade4Index);
                info.grade4Exp = !string.IsNullOrEmpty(value) ? Convert.ToInt32(value) : 0;

                value = table.GetValue(i, grade5Index);
                info.grade5Exp = !string.IsNullOrEmpty(value) ? Convert.ToInt32(value) : 0;

                value = table.GetValue(i, grade6Index);
                info.grade6Exp = !string.IsNullOrEmpty(value) ? Convert.ToInt32(value) : 0;

                value = table.GetValue(i, grade7Index);
                info.grade7Exp = !string.IsNullOrEmpty(value) ? Convert.ToInt32(value) : 0;

                value = table.GetValue(i, grade10Index);
                info.grade10Exp = !string.IsNullOrEmpty(value) ? Convert.ToInt32(value) : 0;

                // The dictionary key is the id column, not level. Two rows may share a level, but
                // a repeated id throws ArgumentException.
                data.Add(info.id, info);
            }

            return data;
        }
    }
}
