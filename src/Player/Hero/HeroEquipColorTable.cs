/*
 * Reads equipment colour rows into a dictionary keyed by the id column, each holding integer red,
 * green and blue values. Every colour cell falls back to 0 when empty, so a row with only an id
 * parses to 0, 0, 0.
 */
using System.Collections.Generic;

/// <summary>
/// 전체 정제
/// 12.13
/// </summary>
/// 
namespace Player.Hero
{
    public class HeroEquipColorTable
    {
        #region Property

        #region 컬럼
        /// <summary>
        /// 아이템 색상
        /// </summary>
        public string id { get; private set; }
        /// <summary>
        /// 빨강 비율
        /// </summary>
        public int red { get; private set; }
        /// <summary>
        /// 초록 비율
        /// </summary>
        public int green { get; private set; }
        /// <summary>
        /// 파랑 비율
        /// </summary>
        public int blue { get; private set; }
        #endregion
        #endregion

        #region Parse
        /// <summary>
        /// 데이터 테이블 파싱
        /// </summary>
        /// <param name="tableName">테이블 이름</param>
        /// <returns></returns>
        public static Dictionary<string, HeroEquipColorTable> Parse(string tableName)
        {
            RenriVo.AssistantSystem.J.JInOut.Table J_Table = new RenriVo.AssistantSystem.J.JInOut.Table(tableName);
            Dictionary<string, HeroEquipColorTable> tableDic = new Dictionary<string, HeroEquipColorTable>(J_Table.rowCount);

            #region Index
            int idIndex = J_Table.GetKeyIndex("id");
            int redIndex = J_Table.GetKeyIndex("red");
            int greenIndex = J_Table.GetKeyIndex("green");
            int blueIndex = J_Table.GetKeyIndex("blue");
            #endregion

            #region Parse
            // Row 0 is not read as data; a row whose first cell is empty is skipped.
            for (int i = 1; i < J_Table.Rows.Count; i++)
            {
                if (J_Table.GetValue(i, 0) == string.Empty)
                    continue;

                // Each kept row is added under its id; a repeated id makes Dictionary.Add throw
                // ArgumentException.
                HeroEquipColorTable rowData = new HeroEquipColorTable();
                string value = string.Empty;

                // id
                rowData.id = J_Table.GetValue(i, idIndex);

                // Red
                value = J_Table.GetValue(i, redIndex);
                // An empty cell gives 0; other non-integer text makes Convert.ToInt32 throw
                // FormatException. The three values are stored as read, with no range check.
                rowData.red = string.IsNullOrEmpty(value)   ? 0 : System.Convert.ToInt32(value);

                // Green
                value = J_Table.GetValue(i, greenIndex);
                rowData.green = string.IsNullOrEmpty(value) ? 0 : System.Convert.ToInt32(value);

                // blue
                value = J_Table.GetValue(i, blueIndex);
                rowData.blue = string.IsNullOrEmpty(value)  ? 0 : System.Convert.ToInt32(value);

                // Data Add
                tableDic.Add(rowData.id, rowData);
            }
            #endregion

            return tableDic;
        }
        #endregion
    }
}
