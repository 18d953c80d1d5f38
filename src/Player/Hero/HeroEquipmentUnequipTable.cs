/*
 * Loads unequip cost rows from a named table, keyed by id. Each row ties a hero grade, an item
 * grade and an upgrade level to a cost type and to separate armor and weapon costs.
 */
using RenriVo.AssistantSystem.J.JInOut;
using static RenriVo.GUI.NguiController;
using System;
using System.Collections.Generic;

namespace Player.Hero
{
	public class HeroEquipmentUnequipTable
    {
        public string id { get; private set; }
        public int heroGrade { get; private set; }
        public int itemGrade { get; private set; }
        public int upgradeLv { get; private set; }
        public CostType costType { get; private set; }
        public int armorCost { get; private set; }
        public int weaponCost { get; private set; }

        public static Dictionary<string, HeroEquipmentUnequipTable> Parse(string tableName)
        {
            var table = new Table(tableName);

            var data = new Dictionary<string, HeroEquipmentUnequipTable>(table.rowCount);

            int idIndex = table.GetKeyIndex("id");
            int heroGradeIndex = table.GetKeyIndex("heroGrade");
            int itemGradeIndex = table.GetKeyIndex("itemGrade");
            int upgradeLvIndex = table.GetKeyIndex("upgradeLv");
            int costTypeIndex = table.GetKeyIndex("costType");
            int armorCostIndex = table.GetKeyIndex("armorCost");
            int weaponCostIndex = table.GetKeyIndex("weaponCost");

            for (int i = 1; i < table.Rows.Count; i++)  // index 0 = Header
            {
                // A row is skipped only when its first cell equals string.Empty, not when it is
                // null.
                if (table.GetValue(i, 0) == string.Empty)
                    continue;

                var info = new HeroEquipmentUnequipTable();
                string value = string.Empty;

                info.id = table.GetValue(i, idIndex);

                value = table.GetValue(i, heroGradeIndex);
                // The numeric cells here have no empty check. An empty or non-numeric cell makes
                // Convert.ToInt32 throw FormatException instead of yielding 0.
                info.heroGrade = Convert.ToInt32(value);

                value = table.GetValue(i, itemGradeIndex);
                info.itemGrade = Convert.ToInt32(value);

                value = table.GetValue(i, upgradeLvIndex);
                info.upgradeLv = Convert.ToInt32(value);

                value = table.GetValue(i, costTypeIndex);
                // An empty cell gives CostType.NONE. Any other text is uppercased and trimmed, so
                // " gold " and "GOLD" parse to the same member, provided CostType has such a
                // member.
                info.costType = string.IsNullOrEmpty(value) ? CostType.NONE : (CostType)Enum.Parse(typeof(CostType), value.ToUpper().Trim());

                value = table.GetValue(i, armorCostIndex);
                info.armorCost = Convert.ToInt32(value);

                value = table.GetValue(i, weaponCostIndex);
                info.weaponCost = Convert.ToInt32(value);

                // A repeated id makes Dictionary.Add throw ArgumentException.
                data.Add(info.id, info);
            }

            return data;
        }
    }
}
