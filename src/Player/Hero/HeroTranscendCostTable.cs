/*
 * Reads transcend cost rows from a text table into a dictionary keyed by id, one entry per row
 * whose first cell holds text. Each row gives a grade, a step and four currency costs. Any of
 * these six cells left empty reads as 0, while non-numeric text makes Convert.ToInt32 throw a
 * FormatException.
 */
using RenriVo.AssistantSystem.J.JInOut;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Player.Hero
{
	public class HeroTranscendCostTable
	{
		#region PROPERTY
		public string id
		{ get; private set; }
		public int grade
		{ get; private set; }
		public int step
		{ get; private set; }
		public int goldCost
		{ get; private set; }
		public int nectarCost
		{ get; private set; }
		public int aetherCost
		{ get; private set; }
		public int gemCost
		{ get; private set; }
		#endregion PROPERTY

		#region INTERFACE
		#endregion INTERFACE

		#region METHOD
		#endregion METHOD

		#region STATIC_METHOD
		public static Dictionary<string, HeroTranscendCostTable> Parse(string tableName)
		{
			Table table = new Table(tableName);
			int rowCount = table.rowCount;
			// rowCount only presizes the dictionary; the loop itself walks table.Rows.Count.
			Dictionary<string, HeroTranscendCostTable> dictionary = new Dictionary<string, HeroTranscendCostTable>(rowCount);

			int idIndex = table.GetKeyIndex("id");
			int gradeIndex = table.GetKeyIndex("grade");
			int stepIndex = table.GetKeyIndex("step");
			int goldCostIndex = table.GetKeyIndex("goldCost");
			int nectarCostIndex = table.GetKeyIndex("nectarCost");
			int aetherCostIndex = table.GetKeyIndex("aetherCost");
			int gemCostIndex = table.GetKeyIndex("gemCost");

			// Row 0 never becomes an entry, and a row whose first column is empty is skipped
			// before any field is read.
			for (int i = 1; i < table.Rows.Count; ++i)
			{
				HeroTranscendCostTable info = new HeroTranscendCostTable();
				if (table.GetValue(i, 0) == String.Empty)
					continue;

				info.id = table.GetValue(i, idIndex);

				string valueString = table.GetValue(i, gradeIndex);
				info.grade = !string.IsNullOrEmpty(valueString) ? Convert.ToInt32(valueString) : 0;

				valueString = table.GetValue(i, stepIndex);
				info.step = !string.IsNullOrEmpty(valueString) ? Convert.ToInt32(valueString) : 0;

				valueString = table.GetValue(i, goldCostIndex);
				info.goldCost = !string.IsNullOrEmpty(valueString) ? Convert.ToInt32(valueString) : 0;

				valueString = table.GetValue(i, nectarCostIndex);
				info.nectarCost = !string.IsNullOrEmpty(valueString) ? Convert.ToInt32(valueString) : 0;

				valueString = table.GetValue(i, aetherCostIndex);
				info.aetherCost = !string.IsNullOrEmpty(valueString) ? Convert.ToInt32(valueString) : 0;

				valueString = table.GetValue(i, gemCostIndex);
				info.gemCost = !string.IsNullOrEmpty(valueString) ? Convert.ToInt32(valueString) : 0;

				// Dictionary.Add throws ArgumentException when two rows share an id, so ids must
				// be unique across the table.
				dictionary.Add(info.id, info);
			}
			return dictionary;
		}
		#endregion STATIC_METHOD
	}
}
