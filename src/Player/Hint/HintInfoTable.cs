/*
 * Parses hint rows into a dictionary keyed by id. Each entry holds a minimum town hall level, a
 * background type with a level and a count, a trophy value, an achievement id and count, and a
 * description. Optional cells are not turned into zero. An empty integer cell stores
 * HintIntNullValue, an empty achievement id stores null and an empty bgType stores BgType.NONE.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using RenriVo.AssistantSystem.J.JInOut;
using Player.Bg;
using LocalizationSystem;

namespace Player.Hint
{
    public class HintInfoTable
    {
		#region Defines
		/// <summary>
		/// Compare against this constant before using an integer field: an empty cell yields
		/// -2147483648 rather than 0.
		/// </summary>
		public const int HintIntNullValue = int.MinValue;
		public const string HintStringNullValue = null;
		public const BgType HintBgTypeNullValue = BgType.NONE;
		#endregion Defines

		#region Public Property
		public string id { get; private set; }
		public int minTownhallLevel { get; private set; }
		public BgType bgType { get; private set; }
		public int bgTypeLevel { get; private set; }
		public int bgTypeCount { get; private set; }
		public int trophy { get; private set; }
		public string achievementSubId { get; private set; }
		public int achievementCount { get; private set; }
		public string desc { get; private set; }
		#endregion Public Property

		#region Methods
		#region static Methods
		public static Dictionary<string, HintInfoTable> Parse(string tableName)
        {
            Table table = new Table(tableName);

			int rowCount = table.rowCount;
			Dictionary<string, HintInfoTable> dictionary = new Dictionary<string, HintInfoTable>(rowCount);

			int idIndex = table.GetKeyIndex("id");
			int minTownhallLevelIndex = table.GetKeyIndex("minTownhallLevel");
			int bgTypeIndex = table.GetKeyIndex("bgType");
			int bgTypeLevelIndex = table.GetKeyIndex("bgTypeLevel");
			int bgTypeCountIndex = table.GetKeyIndex("bgTypeCount");
			int trophyIndex = table.GetKeyIndex("trophy");
			int achievementSubIdIndex = table.GetKeyIndex("achievementSubId");
			int achievementCountIndex = table.GetKeyIndex("achievementCount");
			int descIndex = table.GetKeyIndex("desc");
			
			// Row 0 never becomes an entry, and rows whose first column is empty are skipped.
			for (int i = 1; i < table.Rows.Count; ++i)
			{
				HintInfoTable info = new HintInfoTable();
				if (table.GetValue(i, 0) == String.Empty)
					continue;

				info.id = table.GetValue(i, idIndex);

				string valueString = table.GetValue(i,minTownhallLevelIndex);
				info.minTownhallLevel = !string.IsNullOrEmpty(valueString) ? Convert.ToInt32(valueString) : HintIntNullValue;
				
				valueString = table.GetValue(i,bgTypeIndex);
				// bgType is upper-cased before Enum.Parse, so letter case in the cell does not
				// matter, but text naming no member throws ArgumentException.
				info.bgType = !string.IsNullOrEmpty(valueString) ? (BgType)System.Enum.Parse(typeof(BgType), valueString.ToUpper()) : BgType.NONE;
				
				valueString = table.GetValue(i,bgTypeLevelIndex);
				info.bgTypeLevel = !string.IsNullOrEmpty(valueString) ? Convert.ToInt32(valueString) : HintIntNullValue;
				
				valueString = table.GetValue(i,bgTypeCountIndex);
				info.bgTypeCount = !string.IsNullOrEmpty(valueString) ? Convert.ToInt32(valueString) : HintIntNullValue;
				
				valueString = table.GetValue(i,trophyIndex);
				info.trophy = !string.IsNullOrEmpty(valueString) ? Convert.ToInt32(valueString) : HintIntNullValue;
				
				valueString = table.GetValue(i,achievementSubIdIndex);
				info.achievementSubId = !string.IsNullOrEmpty(valueString) ? valueString : HintStringNullValue;
				
				valueString = table.GetValue(i,achievementCountIndex);
				info.achievementCount = !string.IsNullOrEmpty(valueString) ? Convert.ToInt32(valueString) : HintIntNullValue;

				valueString = table.GetValue(i,descIndex);
				// desc has no empty check. The cell text is passed as a key to
				// LocalizationTable.instance.GetString and the returned string is stored, so the
				// localization table must be usable before hints are parsed.
				info.desc = LocalizationTable.instance.GetString(valueString);
				
				// Dictionary.Add throws ArgumentException if two rows share an id.
				dictionary.Add(info.id, info);
			}

			return dictionary;
        }
		#endregion static Methods
		#endregion Methods
	}
}
