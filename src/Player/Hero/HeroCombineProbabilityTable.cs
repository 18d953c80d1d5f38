/*
 * Reads combine probabilities into a list of rows in table order. Each row holds a level and
 * thirty probabilities taken from the columns named "1" to "30". GetProbability then picks one of
 * those thirty by a 1-based position.
 */
using System.Collections.Generic;
using UnityEngine;
using RenriVo.AssistantSystem.J.JInOut;

namespace Player.Hero
{
    public partial class HeroCombineProbabilityTable
    {

        // 드래곤 등급별 확률 : 검색 키 index + 1 = 등급(grade)
        private List<float> _probabilityList = new List<float>();
        /// <summary>
        /// level is 1-based: level 5 returns the value from column "5", stored at list index 4. Any
        /// level above 30 returns 0. Level 0 or below indexes before the start of the list and
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        public float GetProbability(int level)
        {
            if (level <= this._probabilityList.Count)
            {
                return this._probabilityList[level - 1];
            }

            return 0.0f;
        }
    }


    public partial class HeroCombineProbabilityTable
    {
        #region property
        public int level { get; private set; } // 드래곤 레벨
        #endregion





        #region Parse
        public static List<HeroCombineProbabilityTable> Parse(string tableName)
        {
            Table J_Table = new Table(tableName);
            List<HeroCombineProbabilityTable> tableDic = new List<HeroCombineProbabilityTable>(J_Table.rowCount);

            #region Index
            int levelIndex = J_Table.GetKeyIndex("level");
            #endregion

            #region Parse
            for (int i = 1; i < J_Table.Rows.Count; i++)
            {
                HeroCombineProbabilityTable rowData = new HeroCombineProbabilityTable();

                if (J_Table.GetValue(i, 0) == string.Empty)
                    continue;

                string value = J_Table.GetValue(i, levelIndex);
                rowData.level = string.IsNullOrEmpty(value) ? 0 : System.Convert.ToInt32(value);

                // Always appends exactly thirty values per row, with an empty cell giving 0, so
                // each parsed row's list holds 30 entries. Values are parsed with the invariant
                // culture, so "0.25" reads as 0.25 on any device locale.
                for (int ii = 1; ii <= 30; ii++)
                {
                    string str = ii.ToString();
                    value = J_Table.GetValue(i, str, true);
                    rowData._probabilityList.Add(string.IsNullOrEmpty(value) ? 0.0f : System.Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture));
                }

                tableDic.Add(rowData);
            }
            #endregion

            return tableDic;
        }
        #endregion
    }
}
