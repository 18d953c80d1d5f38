/*
 * Parses the tutorial control table text into a map from prefab name to an ignore flag.
 */
using System.Collections.Generic;

using RenriVo.AssistantSystem.J.JInOut;

namespace Player.Tutorial
{
	public class TutorialControlTable
	{
		public static Dictionary<string, bool> Parse(string tableName)
		{
			Table table = new Table(tableName); // It loads automatically.

			Dictionary<string, bool> dict = new Dictionary<string, bool>(table.rowCount);
			
			int prefabNameIndex = table.GetKeyIndex("prefabName", true);
			int ignoreIndex = table.GetKeyIndex("ignore", true);
			
			for (int i = 0; i < table.Rows.Count; i++)
			{
				string prefabName = table.GetValue(i, prefabNameIndex).ToString();
                // Only the exact string "T" sets the flag; "t", "TRUE" and an empty cell all read
                // as false.
                bool ignore = (table.GetValue(i, ignoreIndex) == "T"); // 무시 할 Step 과 ignore variable 이 존재해야 한다

				// Rows with an empty prefabName are skipped, and a repeated name makes
				// Dictionary.Add throw.
				if (!string.IsNullOrEmpty(prefabName))
				{
					dict.Add(table.GetValue(i, prefabNameIndex).ToString(), ignore);
				}
			}

			return dict;
		}
	}
}
