/*
 * Reads wing stat rows into a dictionary keyed by id, skipping rows whose first cell is empty.
 * Each entry carries a group name plus min, max and weight floats.
 */
using RenriVo.AssistantSystem.J.JInOut;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Player.Hero
{
	public class HeroWingStatTable
	{
		#region PROPERTY
		public string id
		{ get; private set; }
		public string group
		{ get; private set; }
		public float min
		{ get; private set; }
		public float max
		{ get; private set; }
		public float weight
		{ get; private set; }
		#endregion PROPERTY

		#region INTERFACE
		#endregion INTERFACE

		#region METHOD
		#endregion METHOD

		#region STATIC_METHOD
		public static Dictionary<string, HeroWingStatTable> Parse(string tableName)
		{
			Table table = new Table(tableName);
			int rowCount = table.rowCount;
			Dictionary<string, HeroWingStatTable> dictionary = new Dictionary<string, HeroWingStatTable>(rowCount);

			int idIndex = table.GetKeyIndex("id");
			int groupIndex = table.GetKeyIndex("group");
			int minIndex = table.GetKeyIndex("min");
			int maxIndex = table.GetKeyIndex("max");
			int weightIndex = table.GetKeyIndex("weight");

			for (int i = 1; i < table.Rows.Count; ++i)
			{
				if (table.GetValue(i, 0) == String.Empty)
					continue;

				HeroWingStatTable info = new HeroWingStatTable();
				string valueString = string.Empty;

				info.id = table.GetValue(i, idIndex);
				// group is stored as the raw cell text, with no empty check.
				info.group = table.GetValue(i, groupIndex);
				// min, max and weight have no empty-cell fallback, so Convert.ToSingle throws a
				// FormatException on an empty string. With the invariant culture, "1.5" reads as
				// 1.5 on any device locale.
				valueString = table.GetValue(i, minIndex);
				info.min = Convert.ToSingle(valueString, System.Globalization.CultureInfo.InvariantCulture);
				valueString = table.GetValue(i, maxIndex);
				info.max = Convert.ToSingle(valueString, System.Globalization.CultureInfo.InvariantCulture);
				valueString = table.GetValue(i, weightIndex);
				// weight is parsed as a float, like min and max.
				info.weight = Convert.ToSingle(valueString, System.Globalization.CultureInfo.InvariantCulture);

				// Dictionary.Add throws ArgumentException if two rows share an id.
				dictionary.Add(info.id, info);
			}

			return dictionary;
		}
		#endregion STATIC_METHOD
	}
}
