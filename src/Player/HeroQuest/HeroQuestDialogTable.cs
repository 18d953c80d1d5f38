/*
 * Loads dialog rows from a named table into a dictionary keyed by id, finding the id and dialogId
 * columns by name.
 */
using System.Collections.Generic;

using RenriVo.AssistantSystem.J.JInOut;

using Player.Bg;

namespace Player.HeroQuest
{
	public class HeroQuestDialogTable
	{
		public int			id;
		public string		dialogId;


		public HeroQuestDialogTable()
		{
		}

		public static Dictionary<int, HeroQuestDialogTable> Parse(string tableName)
		{
			Table							table				= new Table(tableName);

			Dictionary<int, HeroQuestDialogTable>		returnValue	= new Dictionary<int, HeroQuestDialogTable>(table.rowCount);

			int								idxMap				= table.GetKeyIndex("id", true);
			int								idxItemName			= table.GetKeyIndex("dialogId", true);

			// Reading starts at row 1 and skips rows whose first cell is empty; a repeated id
			// makes Dictionary.Add throw.
			for ( int y = 1; y < table.Rows.Count; y++ )
			{
				HeroQuestDialogTable		parseTable	= new HeroQuestDialogTable();

				if ( table.GetValue(y, 0) == string.Empty )		continue;

				parseTable.id		= System.Convert.ToInt32(table.GetValue(y, idxMap));

				parseTable.dialogId		= table.GetValue(y, idxItemName);

				returnValue.Add(parseTable.id, parseTable);
			}

			return returnValue;
		}
	}
}
