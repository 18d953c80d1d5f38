/*
 * Loads hero level-up ratio rows from a named table. The rows are keyed by the string form of
 * their base grade rather than by an id. Each row holds integer ratios for grades 1 through 7 and
 * 10, against the row's base grade.
 */
using RenriVo.AssistantSystem.J.JInOut;
using System;
using System.Collections.Generic;

namespace Player.Hero
{
	public class HeroLevelUpRatioTable
    {
        /// <summary>
        /// targetGrade is filled from the column headed "baseGrade". No separate id is stored.
        /// </summary>
        public int targetGrade { get; private set; }
        public int grade1Ratio { get; private set; }
        public int grade2Ratio { get; private set; }
        public int grade3Ratio { get; private set; }
        public int grade4Ratio { get; private set; }
        public int grade5Ratio { get; private set; }
        public int grade6Ratio { get; private set; }
        public int grade7Ratio { get; private set; }
        public int grade10Ratio { get; private set; }

        public static Dictionary<string, HeroLevelUpRatioTable> Parse(string tableName)
        {
            var table = new Table(tableName);
            
            var data = new Dictionary<string, HeroLevelUpRatioTable>(table.rowCount);

            int baseGradeIndex = table.GetKeyIndex("baseGrade");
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
                var info = new HeroLevelUpRatioTable();

                // Rows whose first cell is exactly string.Empty are skipped.
                if (table.GetValue(i, 0) == string.Empty)
                    continue;

                string value = table.GetValue(i, baseGradeIndex);
                // An empty baseGrade cell becomes 0, and that row is then stored under the key
                // "0".
                info.targetGrade = !string.IsNullOrEmpty(value) ? Convert.ToInt32(value) : 0;

                value = table.GetValue(i, grade1Index);
                // Empty ratio cells become 0, so a missing ratio reads as zero rather than being
                // absent.
                info.grade1Ratio = !string.IsNullOrEmpty(value) ? Convert.ToInt32(value) : 0;

                value = table.GetValue(i, grade2Index);
                info.grade2Ratio = !string.IsNullOrEmpty(value) ? Convert.ToInt32(value) : 0;

                value = table.GetValue(i, grade3Index);
                info.grade3Ratio = !string.IsNullOrEmpty(value) ? Convert.ToInt32(value) : 0;

                value = table.GetValue(i, grade4Index);
                info.grade4Ratio = !string.IsNullOrEmpty(value) ? Convert.ToInt32(value) : 0;

                value = table.GetValue(i, grade5Index);
                info.grade5Ratio = !string.IsNullOrEmpty(value) ? Convert.ToInt32(value) : 0;

                value = table.GetValue(i, grade6Index);
                info.grade6Ratio = !string.IsNullOrEmpty(value) ? Convert.ToInt32(value) : 0;

                value = table.GetValue(i, grade7Index);
                info.grade7Ratio = !string.IsNullOrEmpty(value) ? Convert.ToInt32(value) : 0;

                value = table.GetValue(i, grade10Index);
                info.grade10Ratio = !string.IsNullOrEmpty(value) ? Convert.ToInt32(value) : 0;

                // The key is the decimal text of targetGrade. For example, base grade 5 is stored
                // under "5", so lookups must pass the grade as a string. Two rows with the same
                // base grade make Dictionary.Add throw ArgumentException.
                data.Add(info.targetGrade.ToString(), info);
            }

            return data;
        }
    }
}
