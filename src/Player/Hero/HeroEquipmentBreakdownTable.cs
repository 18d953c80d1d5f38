/*
 * Reads equipment breakdown rows into a dictionary keyed by id. Each row pairs a hero grade and an
 * item grade with the stone grade and stone count the breakdown yields, and with the cost type and
 * amount it charges. Unlike the colour and enchant cost tables, the numeric cells here have no
 * empty fallback, so each must hold an integer. Only costType has a default.
 */
using System.Collections.Generic;
using UnityEngine;
using RenriVo.GUI;

/// <summary>
/// 전체 정제
/// 12.13
/// </summary>
namespace Player.Hero
{
    public class HeroEquipmentBreakdownTable
    {
        #region Property
        #region 컬럼
        public string                           id            { get; private set; }
        public int                              heroGrade     { get; private set; }
        public int                              itemGrade     { get; private set; }
        public int                              getStoneGrade { get; private set; }
        public int                              getStoneCnt   { get; private set; }
        /// <summary>
        /// NONE when the costType cell is empty; otherwise the member whose name equals the cell
        /// upper-cased and trimmed.
        /// </summary>
        public NguiController.CostType          costType      { get; private set; }
        public int                              cost          { get; private set; }
        #endregion
        #endregion

        #region Parse
        /// <summary>
        /// 데이터 테이블 파싱
        /// </summary>
        /// <param name="tableName">테이블 이름</param>
        /// <returns></returns>
        public static Dictionary<string, HeroEquipmentBreakdownTable> Parse(string tableName)
        {
            RenriVo.AssistantSystem.J.JInOut.Table J_Table = new RenriVo.AssistantSystem.J.JInOut.Table(tableName);
            Dictionary<string, HeroEquipmentBreakdownTable> tableDic = new Dictionary<string, HeroEquipmentBreakdownTable>(J_Table.rowCount);

            #region Index
            int idIndex             = J_Table.GetKeyIndex("id");
            int heroGradeIndex      = J_Table.GetKeyIndex("heroGrade");
            int itemGradeIndex      = J_Table.GetKeyIndex("itemGrade");
            int getStoneGradeIndex  = J_Table.GetKeyIndex("getStoneGrade");
            int getStoneCntIndex    = J_Table.GetKeyIndex("getStoneCnt");
            int costTypeIndex       = J_Table.GetKeyIndex("costType");
            int costIndex           = J_Table.GetKeyIndex("cost");
            #endregion

            #region Parse
            // Row 0 is not read as data; a row with an empty first cell is skipped. A repeated id
            // makes the later Dictionary.Add throw ArgumentException.
            for (int i = 1; i < J_Table.Rows.Count; i++)
            {
                if (J_Table.GetValue(i, 0) == string.Empty)
                    continue;

                HeroEquipmentBreakdownTable rowData = new HeroEquipmentBreakdownTable();
                string value = string.Empty;

                // ID
                rowData.id = J_Table.GetValue(i, idIndex);

                // 드래곤 등급
                value = J_Table.GetValue(i, heroGradeIndex);
                // heroGrade, itemGrade, getStoneGrade, getStoneCnt and cost all go straight to
                // Convert.ToInt32, which throws FormatException on an empty string.
                rowData.heroGrade = System.Convert.ToInt32(value);

                // 아이템 등급
                value = J_Table.GetValue(i, itemGradeIndex);
                rowData.itemGrade = System.Convert.ToInt32(value);

                value = J_Table.GetValue(i, getStoneGradeIndex);
                rowData.getStoneGrade = System.Convert.ToInt32(value);

                // 재료 개수
                value = J_Table.GetValue(i, getStoneCntIndex);
                rowData.getStoneCnt = System.Convert.ToInt32(value);

                // 재료 타입
                value = J_Table.GetValue(i, costTypeIndex);
                // Upper-casing and trimming let " none " match NONE. A non-empty name that is not
                // a CostType member makes Enum.Parse throw ArgumentException, because, unlike
                // EmblemTable's Enum.IsDefined check, nothing tests the name first.
                rowData.costType = string.IsNullOrEmpty(value) ? NguiController.CostType.NONE : (NguiController.CostType)System.Enum.Parse(typeof(NguiController.CostType), value.ToUpper().Trim());

                // 가격
                value = J_Table.GetValue(i, costIndex);
                rowData.cost = System.Convert.ToInt32(value);


                // Data Add
                tableDic.Add(rowData.id, rowData);
            }
            #endregion

            return tableDic;
        }
        #endregion
    }
}
