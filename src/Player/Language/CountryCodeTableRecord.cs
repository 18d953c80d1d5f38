/*
 * Parses table text into country code records keyed by id, finding the id, code and name columns
 * by their header names.
 */
using System.Collections.Generic;
using UnityEngine;
using RenriVo.Manager;
using RenriVo.AssistantSystem.J.JInOut;

namespace Player.Language
{
	public class CountryCodeTableRecord
	{
		public string id;
		public string code;
		public string name;

		public static Dictionary<string, CountryCodeTableRecord> Parse(string assetCSVText)
		{
			Table countryCodeTable = new Table(assetCSVText);

			if (countryCodeTable == null)
			{
				return null;
			}

			int idIndex = countryCodeTable.GetKeyIndex("id", true);
			int codeIndex = countryCodeTable.GetKeyIndex("code", true);
			int nameIndex = countryCodeTable.GetKeyIndex("name", true);

			Dictionary<string, CountryCodeTableRecord> countryCodeInfo = new Dictionary<string, CountryCodeTableRecord>(countryCodeTable.rowCount);
			// Starts at row 1, past the row that holds the column names.
			for (int i = 1; i < countryCodeTable.Rows.Count; i++)
			{
				// Rows with an empty first cell are skipped.
				if (countryCodeTable.GetValue(i, 0) == string.Empty)
				{
					continue;
				}

				CountryCodeTableRecord tableRecord = new CountryCodeTableRecord();
				tableRecord.id = countryCodeTable.GetValue(i, idIndex);
				tableRecord.code = countryCodeTable.GetValue(i, codeIndex);
				tableRecord.name = countryCodeTable.GetValue(i, nameIndex);
				
				// Add throws on a repeated id, so ids must be unique across rows.
				countryCodeInfo.Add(tableRecord.id, tableRecord);
			}

			return countryCodeInfo;
		}
	}
}
