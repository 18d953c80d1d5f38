/*
 * Parses special hero product rows into a dictionary keyed by productId, each entry naming a
 * heroType and up to four equipment ids. Parsing also has a side effect. Every non-empty equipment
 * cell is passed, with the row's heroType, to
 * HeroTable.instance.SetHeroTypeInEquipmentProductTable, so HeroTable.instance must be reachable
 * whenever Parse runs.
 */
using System.Collections.Generic;
using RenriVo.AssistantSystem.J.JInOut;
using System;

namespace Player.Hero
{
	public class SpecialHeroTypeInfoTable
	{
		#region PROPERTY
		public string productId
		{ get; private set; }
		public string heroType
		{ get; private set; }
		public List<string> heroEquipmentList = new List<string>();
		#endregion PROPERTY

		#region INTERFACE

		#endregion INTERFACE

		#region METHOD
		#endregion METHOD

		#region STATIC_METHOD
		public static Dictionary<string, SpecialHeroTypeInfoTable> Parse(string tableName)
		{
			Table table = new Table(tableName);
			int rowCount = table.rowCount;
			Dictionary<string, SpecialHeroTypeInfoTable> dictionary = new Dictionary<string, SpecialHeroTypeInfoTable>(rowCount);

			int productIdIndex = table.GetKeyIndex("productId");
			int heroTypeIndex = table.GetKeyIndex("heroType");
			int equipment1Index = table.GetKeyIndex("equipment1");
			int equipment2Index = table.GetKeyIndex("equipment2");
			int equipment3Index = table.GetKeyIndex("equipment3");
			int equipment4Index = table.GetKeyIndex("equipment4");

			for (int i = 1; i < table.Rows.Count; ++i)
			{
				SpecialHeroTypeInfoTable info = new SpecialHeroTypeInfoTable();
				if (table.GetValue(i, 0) == String.Empty)
					continue;

				string valueString = string.Empty;

				info.productId = table.GetValue(i, productIdIndex);
				// heroType is assigned before the equipment columns are read, because each
				// SetHeroTypeInEquipmentProductTable call below passes it.
				info.heroType = table.GetValue(i, heroTypeIndex);

				// An empty equipment cell is skipped entirely: nothing is added to the list and
				// HeroTable is not called. The list therefore holds only the filled cells, in
				// column order.
				valueString = table.GetValue(i, equipment1Index);
				if (!string.IsNullOrEmpty(valueString))
				{
					info.heroEquipmentList.Add(valueString);
					HeroTable.instance.SetHeroTypeInEquipmentProductTable(valueString, info.heroType);
				}

				valueString = table.GetValue(i, equipment2Index);
				if (!string.IsNullOrEmpty(valueString))
				{
					info.heroEquipmentList.Add(valueString);
					HeroTable.instance.SetHeroTypeInEquipmentProductTable(valueString, info.heroType);
				}

				valueString = table.GetValue(i, equipment3Index);
				if (!string.IsNullOrEmpty(valueString))
				{
					info.heroEquipmentList.Add(valueString);
					HeroTable.instance.SetHeroTypeInEquipmentProductTable(valueString, info.heroType);
				}

				valueString = table.GetValue(i, equipment4Index);
				if (!string.IsNullOrEmpty(valueString))
				{
					info.heroEquipmentList.Add(valueString);
					HeroTable.instance.SetHeroTypeInEquipmentProductTable(valueString, info.heroType);
				}

				// The HeroTable calls for this row have already run by the time Add throws on a
				// repeated productId.
				dictionary.Add(info.productId, info);
			}
			return dictionary;
		}
		#endregion STATIC_METHOD
	}
}
