/*
 * Reads enchant cost rows into a dictionary keyed by id, each holding a grade and two float rates.
 * Every numeric cell falls back to 0 when empty, so only non-numeric text stops the parse.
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
    public class HeroEnchantCostTable
    {
        #region Property
        public string id { get; private set; }

        /// <summary>
        /// 드래곤 승천 등급
        /// </summary>
        public int grade { get; private set; }

        /// <summary>
        /// 강화/옵션 부여에 필요한 아르카나(정수)
        /// </summary>
        public float nectarRate { get; private set; }

        /// <summary>
        /// 강화/옵션 부여에 필요한 아르카나(영혼)
        /// </summary>
        public float aetherRate { get; private set; }
        #endregion

        #region Parse
        public static Dictionary<string, HeroEnchantCostTable> Parse(string tableName)
        {
            Table J_Table = new Table(tableName);
            Dictionary<string, HeroEnchantCostTable> tableDic = new Dictionary<string, HeroEnchantCostTable>(J_Table.rowCount);

            #region Index
            int idIndex = J_Table.GetKeyIndex("id");
            int gradeIndex = J_Table.GetKeyIndex("grade");
            int nectarRateIndex = J_Table.GetKeyIndex("nectarRate");
            int aetherRateIndex = J_Table.GetKeyIndex("aetherRate");
            #endregion

            #region Parse
            // Row 0 is not read as data; a row with an empty first cell is skipped.
            for (int i = 1; i < J_Table.Rows.Count; i++)
            {
                HeroEnchantCostTable rowData = new HeroEnchantCostTable();

                if (J_Table.GetValue(i, 0) == string.Empty)
                    continue;

                rowData.id      = J_Table.GetValue(i, idIndex);
                string value    = J_Table.GetValue(i, gradeIndex);
                // An empty grade gives 0; other non-integer text makes Convert.ToInt32 throw
                // FormatException.
                rowData.grade   = string.IsNullOrEmpty(value) ?     0    : System.Convert.ToInt32(value);
                value           = J_Table.GetValue(i, nectarRateIndex);
                // Convert.ToSingle parses using the invariant culture, so the decimal separator in
                // the table is a point.
                rowData.nectarRate = string.IsNullOrEmpty(value) ?   0f   : System.Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture);
                value           = J_Table.GetValue(i, aetherRateIndex);
                // Parsed the same way as nectarRate; an empty cell gives 0f.
                rowData.aetherRate = string.IsNullOrEmpty(value) ?   0f   : System.Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture);

                // A repeated id makes Dictionary.Add throw ArgumentException.
                tableDic.Add(rowData.id, rowData);
            }
            #endregion

            return tableDic;
        }
        #endregion
    }
}
