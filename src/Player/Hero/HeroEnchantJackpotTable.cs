/*
 * Reads enchant jackpot rows into a dictionary keyed by id. Each row's experience percentage is
 * stored as its amount over 100.
 */
using System.Collections.Generic;

/// <summary>
/// 전체 정제
/// 12.13
/// </summary>
/// 
namespace Player.Hero
{
    public class HeroEnchantJackpotTable
    {
        #region Property
        #region 컬럼
        public string id { get; private set; }
        /// <summary>
        /// Holds the cell value minus 100: a cell of 150 is stored as 50, and a cell of 100 as 0.
        /// </summary>
        public int expRatioPercentage { get; private set; }
        #endregion
        #endregion

        #region Parse
        /// <summary>
        /// 데이터 테이블 파싱
        /// </summary>
        /// <param name="tableName">테이블 이름</param>
        /// <returns></returns>
        public static Dictionary<string, HeroEnchantJackpotTable> Parse(string tableName)
        {
            RenriVo.AssistantSystem.J.JInOut.Table J_Table = new RenriVo.AssistantSystem.J.JInOut.Table(tableName);
            Dictionary<string, HeroEnchantJackpotTable> tableDic = new Dictionary<string, HeroEnchantJackpotTable>(J_Table.rowCount);

            #region Index
            int idIndex = J_Table.GetKeyIndex("id");
            int expRatioPercentageIndex = J_Table.GetKeyIndex("expRatioPercentage");
            #endregion

            #region Parse
            // Row 0 is not read as data; a row with an empty first cell is skipped. A repeated id
            // makes Dictionary.Add throw ArgumentException.
            for (int i = 1; i < J_Table.Rows.Count; i++)
            {
                if (J_Table.GetValue(i, 0) == string.Empty)
                    continue;

                HeroEnchantJackpotTable rowData = new HeroEnchantJackpotTable();
                string value = string.Empty;

                rowData.id = J_Table.GetValue(i, idIndex);

                // 경험치 획득량 %
                value = J_Table.GetValue(i, expRatioPercentageIndex);
                // An empty cell also gives 0, so it cannot be told apart from a cell of 100.
                // Values under 100 come out negative: 80 gives -20.
                rowData.expRatioPercentage = string.IsNullOrEmpty(value) ? 0 : System.Convert.ToInt32(value) - 100;

                // Data Add
                tableDic.Add(rowData.id, rowData);
            }
            #endregion

            return tableDic;
        }
        #endregion
    }
}
