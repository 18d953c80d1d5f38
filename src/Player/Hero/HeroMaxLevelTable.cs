/*
 * Builds one HeroMaxLevelTable from every data row of the named table and fills two views of the
 * same data together. The first is a flat list of level values in row order. The second maps each
 * baseGrade to that level followed by the row's transcend levels. A row with an empty first cell
 * adds to neither view.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using RenriVo.AssistantSystem.J;
using RenriVo.AssistantSystem.J.JInOut;

namespace Player.Hero
{
	public class HeroMaxLevelTable
	{
		public List<int> maxlevelList { get; private set; }
		public Dictionary<int, List<int>> transcendMaxLevelsDictionary { get; private set; }

		public static HeroMaxLevelTable Parse(string tableName)
		{
			Table table = new Table(tableName);
			
			HeroMaxLevelTable row = new HeroMaxLevelTable();			
			row.maxlevelList = new List<int>();
			row.transcendMaxLevelsDictionary = new Dictionary<int, List<int>>();

			int colLevel = table.GetKeyIndex("level", true);
			for (int i=1;i<table.rowCount;i++)
			{
				if (table.GetValue(i, 0) == string.Empty)
				{
					continue;
				}
				string valueStr = table.GetValue(i, colLevel);
				int maxLevel = string.IsNullOrEmpty(valueStr) ? 0 : System.Convert.ToInt32(valueStr);
				row.maxlevelList.Add(maxLevel);

				// baseGrade is not checked for empty, and a repeated grade makes Dictionary.Add
				// throw ArgumentException.
				int baseGrade = System.Convert.ToInt32(table.GetValue(i,"baseGrade",true));
				row.transcendMaxLevelsDictionary.Add(baseGrade, new List<int>(){maxLevel});

				int transcendIndex=1;
				// Level 30 with level_transcend1 = 35, level_transcend2 = 40 and an empty third
				// cell gives [30, 35, 40].
				while (true)
				{
					string maxVlaue = table.GetValue(i, "level_transcend"+transcendIndex, false);
					if (string.IsNullOrEmpty(maxVlaue))
					{
						break;
					}
					else
					{
						row.transcendMaxLevelsDictionary[baseGrade].Add(Convert.ToInt32(maxVlaue));
						transcendIndex++;
					}
				}
			}			
			return row;
		}
	}
}
