/*
 * Reads a table of level-up ratios per experience-stone grade into a dictionary keyed by the row's
 * baseGrade value as a string. Each row holds one integer ratio for each of six stone grades.
 * Every numeric cell falls back to 0 when empty, so a blank cell never stops the parse.
 */
using System.Collections.Generic;
using UnityEngine;
using RenriVo.AssistantSystem.J.JInOut;

/// <summary>
/// 전체 정제
/// 12.13
/// </summary>
namespace Player.Hero
{
    public class ExpStoneLevelUpRatioTable
    {
        #region Property
        /// <summary>
        /// Filled from the baseGrade column, and its string form is the dictionary key: a baseGrade
        /// of 3 is stored under "3".
        /// </summary>
        public int targetGrade { get; private set; }

        /// <summary>
        /// 1등급 경험치석이 이걸 기준으로 레벨업할 확률
        /// </summary>
        public int grade1Ratio { get; private set; }

        /// <summary>
        /// 2등급 경험치석이 이걸 기준으로 레벨업할 확률
        /// </summary>
        public int grade2Ratio { get; private set; }

        /// <summary>
        /// 3등급 경험치석이 이걸 기준으로 레벨업할 확률
        /// </summary>
        public int grade3Ratio { get; private set; }

        /// <summary>
        /// 4등급 경험치석이 이걸 기준으로 레벨업할 확률
        /// </summary>
        public int grade4Ratio { get; private set; }

        /// <summary>
        /// 5등급 경험치석이 이걸 기준으로 레벨업할 확률
        /// </summary>
        public int grade5Ratio { get; private set; }

        /// <summary>
        /// 6등급 경험치석이 이걸 기준으로 레벨업할 확률
        /// </summary>
        public int grade6Ratio { get; private set; }

        #endregion

        #region Parse
        public static Dictionary<string, ExpStoneLevelUpRatioTable> Parse(string tableName)
        {
            Table J_Table = new RenriVo.AssistantSystem.J.JInOut.Table(tableName);
            Dictionary<string, ExpStoneLevelUpRatioTable> tableDic = new Dictionary<string, ExpStoneLevelUpRatioTable>(J_Table.rowCount);

            #region Index
            int baseGradeIndex = J_Table.GetKeyIndex("baseGrade");
            int grade1Index = J_Table.GetKeyIndex("grade1");
            int grade2Index = J_Table.GetKeyIndex("grade2");
            int grade3Index = J_Table.GetKeyIndex("grade3");
            int grade4Index = J_Table.GetKeyIndex("grade4");
            int grade5Index = J_Table.GetKeyIndex("grade5");
            int grade6Index = J_Table.GetKeyIndex("grade6");
            #endregion

            #region Parse
            // Row 0 is not read as data; rows with an empty first cell are skipped.
            for (int i = 1; i < J_Table.Rows.Count; i++)
            {
                ExpStoneLevelUpRatioTable rowData = new ExpStoneLevelUpRatioTable();

                if (J_Table.GetValue(i, 0) == string.Empty)
                    continue;

                string value = string.Empty;
                value = J_Table.GetValue(i, baseGradeIndex);
                // An empty baseGrade becomes 0, so the row is keyed "0". Two rows that end up with
                // the same grade make Dictionary.Add throw ArgumentException.
                rowData.targetGrade = string.IsNullOrEmpty(value) ? 0 : System.Convert.ToInt32(value);

                // Columns grade1 to grade6 fill grade1Ratio to grade6Ratio one for one. An empty
                // cell gives 0; any other non-integer text makes Convert.ToInt32 throw
                // FormatException.
                value = J_Table.GetValue(i, grade1Index);
                rowData.grade1Ratio = string.IsNullOrEmpty(value) ? 0 : System.Convert.ToInt32(value);

                value = J_Table.GetValue(i, grade2Index);
                rowData.grade2Ratio = string.IsNullOrEmpty(value) ? 0 : System.Convert.ToInt32(value);

                value = J_Table.GetValue(i, grade3Index);
                rowData.grade3Ratio = string.IsNullOrEmpty(value) ? 0 : System.Convert.ToInt32(value);

                value = J_Table.GetValue(i, grade4Index);
                rowData.grade4Ratio = string.IsNullOrEmpty(value) ? 0 : System.Convert.ToInt32(value);

                value = J_Table.GetValue(i, grade5Index);
                rowData.grade5Ratio = string.IsNullOrEmpty(value) ? 0 : System.Convert.ToInt32(value);

                value = J_Table.GetValue(i, grade6Index);
                rowData.grade6Ratio = string.IsNullOrEmpty(value) ? 0 : System.Convert.ToInt32(value);

                // Callers look a row up by the grade's decimal text, not by the int itself.
                tableDic.Add(rowData.targetGrade.ToString(), rowData);
            }
            #endregion

            return tableDic;
        }
        #endregion
    }
}
