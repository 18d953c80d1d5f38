/*
 * Builds a dictionary of hero combine entries from a text table, one entry per row whose first
 * cell is non-empty, keyed by the id column. Each entry stores five material slots as two parallel
 * lists, types and counts, filled in slot order.
 */
using RenriVo.AssistantSystem.J.JInOut;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Player.Hero
{
	public class HeroCombineTable
	{
		#region PROPERTY
		public string id
		{ get; private set; }
		public List<string> materialEmblemTypeList
		{ get; private set; }
		public List<int> materialEmblemCountList
		{ get; private set; }
		#endregion PROPERTY

		#region INTERFACE
		#endregion INTERFACE

		#region METHOD
		#endregion METHOD

		#region STATIC_METHOD
		public static Dictionary<string, HeroCombineTable> Parse(string tableName)
		{
			Table table = new Table(tableName);
			int rowCount = table.rowCount;
			Dictionary<string, HeroCombineTable> dictionary = new Dictionary<string, HeroCombineTable>(rowCount);

			int idIndex = table.GetKeyIndex("id");
			for (int i = 1; i < table.Rows.Count; ++i)
			{
				if (table.GetValue(i, 0) == String.Empty)
					continue;

				HeroCombineTable info = new HeroCombineTable();
				string valueString = string.Empty;

				info.id = table.GetValue(i, idIndex);
				info.materialEmblemTypeList = new List<string>();
				info.materialEmblemCountList = new List<int>();

			
				// Slots 1 to 5 are always read, so both lists end with exactly five items and
				// index k holds slot k+1. An empty type cell is kept as read, while an empty count
				// cell becomes 0.
				for (int j = 1; j < 6; ++j)
				{
					valueString = table.GetValue(i, table.GetKeyIndex("materialEmblem" + j+"Type"));
					info.materialEmblemTypeList.Add(valueString);
					valueString = table.GetValue(i, table.GetKeyIndex("materialEmblem" + j + "Count"));
					info.materialEmblemCountList.Add(string.IsNullOrEmpty(valueString) ? 0 : Convert.ToInt32(valueString));
				}
				dictionary.Add(info.id, info);
			}
			return dictionary;
		}
		#endregion STATIC_METHOD
	}
}
