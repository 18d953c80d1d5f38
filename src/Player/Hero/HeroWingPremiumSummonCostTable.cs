/*
 * Loads premium summon cost rows into a dictionary keyed by id, skipping rows whose first cell is
 * empty. Each entry pairs a count with a gem cost. Either cell left empty reads as 0, and a
 * repeated id makes Dictionary.Add throw.
 */
using RenriVo.AssistantSystem.J.JInOut;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Player.Hero
{
	public class HeroWingPremiumSummonCostTable
	{
		#region PROPERTY
		public string id
		{ get; private set; }
		public int count
		{ get; private set; }
		public int gemCost
		{ get; private set; }
		#endregion PROPERTY

		#region INTERFACE
		#endregion INTERFACE

		#region METHOD
		#endregion METHOD

		#region STATIC_METHOD
		public static Dictionary<string, HeroWingPremiumSummonCostTable> Parse(string tableName)
		{
			Table table = new Table(tableName);
			int rowCount = table.rowCount;
			Dictionary<string, HeroWingPremiumSummonCostTable> dictionary = new Dictionary<string, HeroWingPremiumSummonCostTable>(rowCount);

			int idIndex = table.GetKeyIndex("id");
			int countIndex = table.GetKeyIndex("count");
			int gemCostIndex = table.GetKeyIndex("gemCost");

			for (int i = 1; i < table.Rows.Count; ++i)
			{
				HeroWingPremiumSummonCostTable info = new HeroWingPremiumSummonCostTable();
				if (table.GetValue(i, 0) == String.Empty)
					continue;

				info.id = table.GetValue(i, idIndex);

				// count and gemCost are read independently. A row with count 10 and an empty
				// gemCost cell yields gemCost 0.
				string valueString = table.GetValue(i, countIndex);
				info.count = !string.IsNullOrEmpty(valueString) ? Convert.ToInt32(valueString) : 0;

				valueString = table.GetValue(i, gemCostIndex);
				info.gemCost = !string.IsNullOrEmpty(valueString) ? Convert.ToInt32(valueString) : 0;

				dictionary.Add(info.id, info);
			}
			return dictionary;
		}
		#endregion STATIC_METHOD
	}
}
