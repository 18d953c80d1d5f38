/*
 * Turns a text table into research entries grouped by their research type, one list per type in
 * row order. Parse reads each data row, converts numeric cells, looks up localized name and
 * description strings, and appends the entry to its type's list. The large thumbnail is not loaded
 * while parsing; it is fetched from resources the first time thumbnailLarge is read and then kept
 * on the instance.
 */
using System.Collections.Generic;
using RenriVo.Manager;
using LocalizationSystem;
using UnityEngine;

namespace Player.Bg
{
	public class BgMultiSearchTable
	{
		public int id;
		public int resourceId;
		public MultiSearchResearchType type = MultiSearchResearchType.NONE;
		public string name = string.Empty;
		public int level;
		public int upgradeRequiredLaboratoryLevel;
		public int upgradeGold;
		public int upgradeNectar;
		public int upgradeAether;
		public long upgradeTime;
		public string desc = string.Empty;
		public string resultDesc = string.Empty;
		public string thumbnailName;
		/// <summary>
		/// Cache for thumbnailLarge; stays null until the first successful load.
		/// </summary>
		private Texture2D _thumnailLarge;
		public Texture2D thumbnailLarge
		{
			get
			{
				// A failed load leaves the cache null, so every later read tries the load again.
				// For thumbnailName "abc" the path is "GUIImages/abcL".
				if (_thumnailLarge == null)
				{
					_thumnailLarge = RenriVo.Manager.ResourceManager.instance.LoadResource<Texture2D>("GUIImages/" + thumbnailName + "L");
					if (_thumnailLarge == null)
					{
					}
				}
				return _thumnailLarge;
			}
		}

		/// <summary>
		/// Row 0 is skipped as the header row, and so is any row whose first cell is empty. id and
		/// resourceId have no empty-cell default, so non-numeric text there throws. The type cell
		/// is upper-cased before Enum.Parse, so "basic" and "BASIC" match the same name, and an
		/// unknown name throws and ends the whole parse.
		/// </summary>
		public static Dictionary<MultiSearchResearchType, List<BgMultiSearchTable>> Parse(string tableName)
		{
			RenriVo.AssistantSystem.J.JInOut.Table table = new RenriVo.AssistantSystem.J.JInOut.Table(tableName);
			Dictionary<MultiSearchResearchType, List<BgMultiSearchTable>> tables = new Dictionary<MultiSearchResearchType, List<BgMultiSearchTable>>();

			int KEY_ID = table.GetKeyIndex("id", true);
			int KEY_RESOURCEID = table.GetKeyIndex("resourceId", true);
			int KEY_TYPE = table.GetKeyIndex("type", true);
			int KEY_NAME = table.GetKeyIndex("name", true);
			int KEY_THUMBNAIL_NAME = table.GetKeyIndex("thumnailName", true);
			int KEY_LEVEL = table.GetKeyIndex("level", true);
			int KEY_UPGRADE_REQUIRED_LABORATORY_LEVEL = table.GetKeyIndex("upgradeRequiredLaboratoryLevel", true);
			int KEY_GOLD = table.GetKeyIndex("upgradeGold", true);
			int KEY_NECTAR = table.GetKeyIndex("upgradeNectar", true);
			int KEY_AETHER = table.GetKeyIndex("upgradeAether", true);
			int KEY_UPGRADE_TIME = table.GetKeyIndex("upgradeTime", true);
			int KEY_DESC = table.GetKeyIndex("desc", true);
			int KEY_RESULT = table.GetKeyIndex("result", true);

			// Holds only the list most recently created for a new type; existing lists are reached
			// through the dictionary.
			List<BgMultiSearchTable> researchList = null;
			for (int i = 1; i < table.Rows.Count; i++)
			{
				BgMultiSearchTable t = new BgMultiSearchTable();
				if (table.GetValue(i, 0) == string.Empty)
					continue;

				t.id = System.Convert.ToInt32(table.GetValue(i, KEY_ID));

				string value = table.GetValue(i, KEY_RESOURCEID);
				t.resourceId = System.Convert.ToInt32(value);

				t.type = (MultiSearchResearchType)System.Enum.Parse(typeof(MultiSearchResearchType), table.GetValue(i, KEY_TYPE).ToUpper());

				// The entry is added before its remaining fields are filled. The list keeps a
				// reference to the object, so the assignments below still show up in the returned
				// lists.
				if (!tables.ContainsKey(t.type))
				{
					researchList = new List<BgMultiSearchTable>();
					researchList.Add(t);
					tables.Add(t.type, researchList);
				}
				else
				{
					tables[t.type].Add(t);
				}

				t.name = LocalizationTable.instance.GetString(table.GetValue(i, KEY_NAME));
				t.thumbnailName = table.GetValue(i, KEY_THUMBNAIL_NAME);

				value = table.GetValue(i, KEY_LEVEL);
				// From here on, an empty cell gives 0 instead of throwing.
				t.level = !string.IsNullOrEmpty(value) ? System.Convert.ToInt32(value) : 0;

				value = table.GetValue(i, KEY_UPGRADE_REQUIRED_LABORATORY_LEVEL);
				t.upgradeRequiredLaboratoryLevel = !string.IsNullOrEmpty(value) ? System.Convert.ToInt32(value) : 0;

				value = table.GetValue(i, KEY_GOLD);
				t.upgradeGold = !string.IsNullOrEmpty(value) ? System.Convert.ToInt32(value) : 0;

				value = table.GetValue(i, KEY_NECTAR);
				t.upgradeNectar = !string.IsNullOrEmpty(value) ? System.Convert.ToInt32(value) : 0;

				value = table.GetValue(i, KEY_AETHER);
				t.upgradeAether = !string.IsNullOrEmpty(value) ? System.Convert.ToInt32(value) : 0;

				value = table.GetValue(i, KEY_UPGRADE_TIME);
				// The cell value is multiplied by 60000 before it is stored, so 5 becomes 300000.
				t.upgradeTime = !string.IsNullOrEmpty(value) ? System.Convert.ToInt32(value) * 60000 : 0;

				t.desc = LocalizationTable.instance.GetString(table.GetValue(i, KEY_DESC));
				t.resultDesc = LocalizationTable.instance.GetString(table.GetValue(i, KEY_RESULT));
			}

			return tables;
		}
	}
}
