/*
 * Loads equipment upgrade cost rows from a named table, keyed by id. Each row, identified by hero
 * grade, item grade and upgrade level, gives an exp stone grade and count plus separate cost types
 * and amounts for armor and weapons. CostType comes from the static NguiController import.
 */
using RenriVo.AssistantSystem.J.JInOut;
using static RenriVo.GUI.NguiController;
using System;
using System.Collections.Generic;

namespace Player.Hero
{
	public class HeroEquipmentUpgradeTable
    {
        public string id { get; private set; }
        public int heroGrade { get; private set; }
        public int itemGrade { get; private set; }
        public int upgradeLv { get; private set; }
        public int costStoneGrade { get; private set; }
        public int costStoneCnt { get; private set; }
        public CostType armorCostType { get; private set; }
        public int armorCost { get; private set; }
        public CostType weaponCostType { get; private set; }
        public int weaponCost { get; private set; }

        public static Dictionary<string, HeroEquipmentUpgradeTable> Parse(string tableName)
        {
            var table = new Table(tableName);

            var data = new Dictionary<string, HeroEquipmentUpgradeTable>(table.rowCount);

            int idIndex = table.GetKeyIndex("id");
            int heroGradeIndex = table.GetKeyIndex("heroGrade");
            int itemGradeIndex = table.GetKeyIndex("itemGrade");
            int upgradeLvIndex = table.GetKeyIndex("upgradeLv");
            int costStoneGradeIndex = table.GetKeyIndex("costStoneGrade");
            int costStoneCntIndex = table.GetKeyIndex("costStoneCnt");
            int armorCostTypeIndex = table.GetKeyIndex("armorCostType");
            int armorCostIndex = table.GetKeyIndex("armorCost");
            int weaponCostTypeIndex = table.GetKeyIndex("weaponCostType");
            int weaponCostIndex = table.GetKeyIndex("weaponCost");

            for (int i = 1; i < table.Rows.Count; i++)  // index 0 = Header
            {
                // A row is skipped only when its first cell is exactly string.Empty.
                if (table.GetValue(i, 0) == string.Empty)
                    continue;

                var info = new HeroEquipmentUpgradeTable();
                string value = string.Empty;

                info.id = table.GetValue(i, idIndex);
                
                value = table.GetValue(i, heroGradeIndex);
                // Every integer column is parsed without an empty check. A blank heroGrade,
                // itemGrade, upgradeLv, stone or cost cell throws FormatException and stops the
                // parse.
                info.heroGrade = Convert.ToInt32(value);

                value = table.GetValue(i, itemGradeIndex);
                info.itemGrade = Convert.ToInt32(value);

                value = table.GetValue(i, upgradeLvIndex);
                info.upgradeLv = Convert.ToInt32(value);

                value = table.GetValue(i, costStoneGradeIndex);
                info.costStoneGrade = Convert.ToInt32(value);

                value = table.GetValue(i, costStoneCntIndex);
                info.costStoneCnt = Convert.ToInt32(value);

                value = table.GetValue(i, armorCostTypeIndex);
                // Armor and weapon keep independent cost types. Each empty cell becomes
                // CostType.NONE, and otherwise the text is uppercased and trimmed before
                // Enum.Parse, which throws on a name that is not in CostType.
                info.armorCostType = string.IsNullOrEmpty(value) ? CostType.NONE : (CostType)Enum.Parse(typeof(CostType), value.ToUpper().Trim());

                value = table.GetValue(i, armorCostIndex);
                info.armorCost = Convert.ToInt32(value);

                value = table.GetValue(i, weaponCostTypeIndex);
                info.weaponCostType = string.IsNullOrEmpty(value) ? CostType.NONE : (CostType)Enum.Parse(typeof(CostType), value.ToUpper().Trim());

                value = table.GetValue(i, weaponCostIndex);
                info.weaponCost = Convert.ToInt32(value);

                // Ids must be unique, because Dictionary.Add throws on a duplicate.
                data.Add(info.id, info);
            }

            return data;
        }
    }
}
