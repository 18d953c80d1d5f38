/*
 * Turns a text table into a map from each row's prefabName value to its textureFullPath value,
 * looking both columns up by header name.
 */
using System.Collections.Generic;
using RenriVo.AssistantSystem.J.JInOut;

namespace Player.Tutorial
{
	public class TutorialTextureTable
	{
		public TutorialTextureTable() { }

		public static Dictionary<string, string> Parse(string tableName)
		{
			Table table = new Table(tableName);

			var dic = new Dictionary<string, string>(table.rowCount);

			var nameIdx = table.GetKeyIndex("prefabName");
			var pathIdx = table.GetKeyIndex("textureFullPath");

			// Starts at row zero, so unlike the VIP tables no row is kept back as a default; a row
			// with an empty name or path is skipped.
			for (int rowIdx = 0; rowIdx < table.Rows.Count; rowIdx++)
			{
				var parsedName = table.GetValue(rowIdx, nameIdx).ToString();
				var parsedPath = table.GetValue(rowIdx, pathIdx);

				if (string.IsNullOrEmpty(parsedName) || string.IsNullOrEmpty(parsedPath))
					continue;

				// Dictionary.Add throws on a repeated prefab name, so every name in the table must
				// be unique.
				dic.Add(table.GetValue(rowIdx, nameIdx).ToString(), parsedPath);
			}

			return dic;
		}
	}
}
