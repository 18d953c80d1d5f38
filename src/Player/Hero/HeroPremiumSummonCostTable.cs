/*
 * Parses the named table into HeroPremiumSummonCostTable rows keyed by id, one for each data row
 * whose first cell is not empty. count and gemCost are read as integers, and an empty cell gives
 * 0.
 */
using UnityEngine;
using System.Collections.Generic;
using RenriVo.AssistantSystem.J;
using RenriVo.AssistantSystem.J.JInOut;

namespace Player.Hero
{
	public class HeroPremiumSummonCostTable
	{
		public string id { get; private set; }
		public int count { get; private set; }
		public int gemCost { get; private set; }
		
		public static Dictionary<string, HeroPremiumSummonCostTable> Parse(string tableName)
		{
			Table table = new Table(tableName);
			
			Dictionary<string, HeroPremiumSummonCostTable> tables = new Dictionary<string, HeroPremiumSummonCostTable>(table.rowCount);
			
			int colId = table.GetKeyIndex("id", true);
			int colCount = table.GetKeyIndex("count", true);
			int colgemCost = table.GetKeyIndex("gemCost", true);
			
			// Starts at index 1, so row 0 is never read as data.
			for (int i=1;i<table.Rows.Count;i++)
			{
				HeroPremiumSummonCostTable row = new HeroPremiumSummonCostTable();
				
				if (table.GetValue(i, 0) == string.Empty)
				{
					continue;
				}
				
				row.id = table.GetValue(i, colId);

				string valueStr = table.GetValue(i, colCount);
				row.count = string.IsNullOrEmpty(valueStr) ? 0 : System.Convert.ToInt32(valueStr);
				
				valueStr = table.GetValue(i, colgemCost);
				row.gemCost = string.IsNullOrEmpty(valueStr) ? 0 : System.Convert.ToInt32(valueStr);

				// A repeated id makes Dictionary.Add throw ArgumentException, so ids must be
				// unique across the table.
				tables.Add(row.id, row);
			}
			
			return tables;
		}
	}
}
