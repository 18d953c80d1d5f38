/*
 * Holds the two localization ids for one tutorial prefab, and parses the label table text into a
 * map from prefab name to such an entry. TutorialConfiguration reads tutorialLocalizationId
 * through TutorialTable.labelList.
 */
using System.Collections.Generic;

using RenriVo.AssistantSystem.J.JInOut;

namespace Player.Tutorial
{
	public class TutorialLabelTable 
	{
		/// <summary>
		/// Id of the text shown on a step's targetLabel; TutorialConfiguration uses it only when it
		/// names a defined LocalizationType.
		/// </summary>
		public string tutorialLocalizationId { get; set; }
		public string lineTutorialLocalizationId { get; set; }

        public static Dictionary<string, TutorialLabelTable> Parse(string tableName)
		{
			Table table = new Table(tableName); // It loads automatically.

			// Presized to the row count, since each row yields at most one entry.
			Dictionary<string, TutorialLabelTable> dict = new Dictionary<string, TutorialLabelTable>(table.rowCount);
			
			int prefabNameIndex = table.GetKeyIndex("prefabName", true);
			int localizationIdIndex = table.GetKeyIndex("localizationId", true);
            int lineLocalizationIdIndex = table.GetKeyIndex("lineLocalizationId", true);
			
			for (int i = 0; i < table.Rows.Count; i++)
			{
				string prefabName = table.GetValue(i, prefabNameIndex).ToString();
				string localizationId = table.GetValue(i, localizationIdIndex);
			    string lineLocalizationId = table.GetValue(i, lineLocalizationIdIndex);

				// Empty prefab names are dropped, and a repeated name makes Dictionary.Add throw,
				// so names must be unique. Localization cells are stored as read, so an entry can
				// carry empty ids.
				if (!string.IsNullOrEmpty(prefabName))
				{
					TutorialLabelTable labelTable = new TutorialLabelTable();
					labelTable.tutorialLocalizationId = localizationId;
					labelTable.lineTutorialLocalizationId = lineLocalizationId;
					
					dict.Add(table.GetValue(i, prefabNameIndex).ToString(), labelTable);
				}
			}

			return dict;
		}
	}
}
