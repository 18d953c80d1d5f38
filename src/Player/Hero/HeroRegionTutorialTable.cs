/*
 * Parses the named table into HeroRegionTutorialTable rows keyed by id, each pairing a hero
 * product id with a power hero product id. The cells are copied as raw strings with no conversion.
 */
using UnityEngine;
using System.Collections.Generic;
using RenriVo.AssistantSystem.J;
using RenriVo.AssistantSystem.J.JInOut;

namespace Player.Hero
{
	public class HeroRegionTutorialTable
	{
		public string id { get; private set; }
		public string heroProductId { get; private set; }
		public string powerHeroProductId { get; private set; }
		
		public static Dictionary<string, HeroRegionTutorialTable> Parse(string tableName)
		{
			Table table = new Table(tableName);
			
			Dictionary<string, HeroRegionTutorialTable> tables = new Dictionary<string, HeroRegionTutorialTable>(table.rowCount);
			
			int colId = table.GetKeyIndex("id", true);
			int colHeroProductId = table.GetKeyIndex("heroProductId", true);
			int colPowerHeroProductId = table.GetKeyIndex("powerHeroProductId", true);
			
			for (int i=1;i<table.Rows.Count;i++)
			{
				HeroRegionTutorialTable row = new HeroRegionTutorialTable();
				
				if (table.GetValue(i, 0) == string.Empty)
				{
					continue;
				}
				
				row.id = table.GetValue(i, colId);
				
				row.heroProductId = table.GetValue(i, colHeroProductId);
				
				row.powerHeroProductId = table.GetValue(i, colPowerHeroProductId);

				// Rows with an empty first cell are skipped before this point, and a repeated id
				// makes Dictionary.Add throw ArgumentException.
				tables.Add(row.id, row);
			}
			
			return tables;
		}		
	}
}
