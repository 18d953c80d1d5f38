/*
 * Reads jackpot rows into a dictionary keyed by id: an experience ratio percentage, a normal
 * probability and a reference description. Separately, JackpotIdToType maps jackpot id strings to
 * the JackpotType enum. Parse does not call it and sets no type on the rows.
 */
using System.Collections.Generic;
using RenriVo.AssistantSystem.J.JInOut;

/// <summary>
/// 전체 정제
/// 12.13
/// </summary>
/// 
namespace Player.Hero
{
    public class HeroDragonChargeJackpotTable
    {
        #region enum
        /// <summary>
        /// None is the fallback that JackpotIdToType returns for any unrecognized id.
        /// </summary>
        public enum JackpotType
        {
            None,
            Small,
            Big,
            Huge
        }
        #endregion

        #region Property
        #region 컬럼
        public string id { get; private set; }
        /// <summary>
        /// Stored exactly as the cell's integer, unlike HeroEnchantJackpotTable, which subtracts
        /// 100.
        /// </summary>
        public int expRatioPercentage { get; private set; }
        public int normalProbability { get; private set; }
        /// <summary>
        /// 개발하면서 참고용으로 쓰는 내용... String
        /// </summary>
        public string stringDesc { get; private set; }
        #endregion
        #endregion

        #region Parse
        /// <summary>
        /// 데이터 테이블 파싱
        /// </summary>
        /// <param name="tableName">테이블 이름</param>
        /// <returns></returns>
        public static Dictionary<string, HeroDragonChargeJackpotTable> Parse(string tableName)
        {
            Table J_Table = new Table( tableName );
            Dictionary<string, HeroDragonChargeJackpotTable> tableDic = new Dictionary<string, HeroDragonChargeJackpotTable>( J_Table.rowCount );

            #region Index
            int idIndex = J_Table.GetKeyIndex("id");
            int expRatioPercentageIndex = J_Table.GetKeyIndex("expRatioPercentage");
            int normalProbabilityIndex = J_Table.GetKeyIndex("normalProbability");
            int stringDescIndex = J_Table.GetKeyIndex("stringDesc");
            #endregion

            #region Parse
            // Row 0 is not read as data; a row whose first cell is empty is skipped before any
            // field is parsed. A repeated id makes Dictionary.Add throw ArgumentException.
            for ( int i = 1; i < J_Table.Rows.Count; i++ )
            {
                if ( J_Table.GetValue(i, 0) == string.Empty )
                    continue;

                HeroDragonChargeJackpotTable  rowData = new HeroDragonChargeJackpotTable();
                string value = string.Empty;
                rowData.id = J_Table.GetValue(i, idIndex);

                // 경험치 획득량 %
                value = J_Table.GetValue(i, expRatioPercentageIndex);
                // Neither percentage column has an empty-cell fallback here. Convert.ToInt32
                // throws FormatException on an empty string, so both cells must hold integers.
                rowData. expRatioPercentage = System.Convert.ToInt32(value);

                // 정상 확률 %
                value = J_Table.GetValue(i, normalProbabilityIndex);
                rowData.normalProbability = System.Convert.ToInt32(value);

                // 참고용 설명 문자열
                rowData.stringDesc = J_Table.GetValue(i, stringDescIndex);

                // Data Add
                tableDic.Add( rowData.id, rowData );
            }
            #endregion

            return tableDic;
        }
        #endregion

        #region Function
        /// <summary>
        /// 잭팟 타입을 enum으로 변경하자.
        /// </summary>
        /// <param name="jackpotId">잭팟 아이디</param>
        /// <returns></returns>
        public static JackpotType JackpotIdToType(string jackpotId)
        {
            // Matching is exact and case-sensitive. "jackpot_small" maps to Small, but
            // "Jackpot_Small", a padded string or null all fall through to None.
            switch (jackpotId)
            {
                case "jackpot_small":
                    return JackpotType.Small;
                case "jackpot_big":
                    return JackpotType.Big;
                case "jackpot_huge":
                    return JackpotType.Huge;
                default:
                    return JackpotType.None;
            }
        }
        #endregion
    }
}
