/*
 * Loads exp stone crafting rows from a named table, keyed by id. Each row gives the stone grade
 * produced, the count of lower-grade stones consumed and a cost type with its amount.
 */
using RenriVo.AssistantSystem.J.JInOut;
using static RenriVo.GUI.NguiController;
using System;
using System.Collections.Generic;

namespace Player.Hero
{
	public class HeroExpStoneMakeTable
    {
        public string id { get; private set; }
        public int makeStoneGrade { get; private set; }
        public int prevStoneCnt { get; private set; }
        public CostType costType { get; private set; }
        public int cost { get; private set; }

        public static Dictionary<string, HeroExpStoneMakeTable> Parse(string tableName)
        {
            var table = new Table(tableName);

            var data = new Dictionary<string, HeroExpStoneMakeTable>(table.rowCount);

            int idIndex = table.GetKeyIndex("id");
            int makeStoneGradeIndex = table.GetKeyIndex("makeStoneGrade");
            int prevStoneCntIndex = table.GetKeyIndex("prevStoneCnt");
            int costTypeIndex = table.GetKeyIndex("costType");
            int costIndex = table.GetKeyIndex("cost");

            for (int i = 1; i < table.Rows.Count; i++)  // index 0 = Header
            {
                // Rows whose first cell is exactly string.Empty are skipped.
                if (table.GetValue(i, 0) == string.Empty)
                    continue;

                var info = new HeroExpStoneMakeTable();
                string value = string.Empty;

                info.id = table.GetValue(i, idIndex);

                value = table.GetValue(i, makeStoneGradeIndex);
                // makeStoneGrade, prevStoneCnt and cost are parsed without an empty check. A blank
                // cell throws FormatException from Convert.ToInt32.
                info.makeStoneGrade = Convert.ToInt32(value);

                value = table.GetValue(i, prevStoneCntIndex);
                info.prevStoneCnt = Convert.ToInt32(value);

                value = table.GetValue(i, costTypeIndex);
                // An empty cell gives CostType.NONE. Any other text is uppercased and trimmed
                // before Enum.Parse, which throws on unknown names.
                info.costType = string.IsNullOrEmpty(value) ? CostType.NONE : (CostType)Enum.Parse(typeof(CostType), value.ToUpper().Trim());

                value = table.GetValue(i, costIndex);
                info.cost = Convert.ToInt32(value);

                data.Add(info.id, info);
            }

            return data;
        }
    }
}
