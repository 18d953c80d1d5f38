/*
 * Loads the map resource table and builds one map layout per non-blank row, keyed by id. Each
 * layout gives a scenery path, an island path, a deploy-area size and camera scroll bounds. Parse
 * reads the whole table text at once. It fills empty size cells from the BgData map constants and
 * empty scroll cells with 0. MissionTable stores the result, and MissionInfoTable.Parse looks
 * entries up in it by the mission's map resource id.
 */
using System;
using System.Collections.Generic;
using LocalizationSystem;
using RenriVo.AssistantSystem.J.JInOut;
using Player.Bg;

namespace Player.Mission
{
	public class MissionMapResourceTable  
	{
		/// <summary>
		/// The scroll bounds are public writable fields, unlike the parsed properties below. Each
		/// one is 0 when its cell is empty.
		/// </summary>
		public float	scrollMinX;
		public float	scrollMaxX;
		public float	scrollMinZ;
		public float	scrollMaxZ;

		
		public MissionMapResourceTable ()
		{
			
		}
		
		public string		id  				{ get; private set; }  // 아이디.
	 	public string		sceneryPath  				{ get; private set; }  // 배경 파일위치.
		public string		islandPath				{ get; private set; }
		/// <summary>
		/// Falls back to BgData.MAP_WIDTH, and deployAreaHeight to BgData.MAP_HEIGHT, when the cell
		/// is empty.
		/// </summary>
		public int			deployAreaWidth			{ get; private set; } // 전투가 가능한 넓이
		public int			deployAreaHeight		{ get; private set; } // 전투가 가능한 높이

		public static Dictionary<string, MissionMapResourceTable> Parse(string tableName)
		{
			RenriVo.AssistantSystem.J.JInOut.Table	table = new RenriVo.AssistantSystem.J.JInOut.Table(tableName); 
			Dictionary<string, MissionMapResourceTable> _missionMapResourceTables = new Dictionary<string, MissionMapResourceTable>(table.rowCount); 
			
			var idIndex = table.GetKeyIndex("id", true);
			var sceneryPathIndex = table.GetKeyIndex("sceneryPath", true);
			var islandPathIndex = table.GetKeyIndex("islandPath", true);
			var deployAreaWidthIndex = table.GetKeyIndex("deployAreaWidth", true);
			var deployAreaHeightIndex = table.GetKeyIndex("deployAreaHeight", true);
			var scrollMinXIndex = table.GetKeyIndex("scrollMinX", true);
			var scrollMaxXIndex = table.GetKeyIndex("scrollMaxX", true);
			var scrollMinZIndex = table.GetKeyIndex("scrollMinZ", true);
			var scrollMaxZIndex = table.GetKeyIndex("scrollMaxZ", true);
			
			for (int i = 1; i < table.Rows.Count; ++i)
			{
				var missionMapResourceTable =new MissionMapResourceTable();
				
				// Rows whose first column equals string.Empty are skipped. The instance created
				// above for such a row is simply discarded.
				if (table.GetValue(i,0) == string.Empty)
					continue;
				
				missionMapResourceTable.id = table.GetValue(i,idIndex);
				missionMapResourceTable.sceneryPath = table.GetValue(i,sceneryPathIndex);
				missionMapResourceTable.islandPath = table.GetValue(i,islandPathIndex);
				
				var value = table.GetValue(i,deployAreaWidthIndex);
				missionMapResourceTable.deployAreaWidth = !string.IsNullOrEmpty(value) ? Convert.ToInt32(value) : 
					BgData.MAP_WIDTH;
				value = table.GetValue(i,deployAreaHeightIndex);
				missionMapResourceTable.deployAreaHeight = !string.IsNullOrEmpty(value) ? Convert.ToInt32(value) : 
					BgData.MAP_HEIGHT;

				value = table.GetValue(i,scrollMinXIndex);
				// Parsed with the invariant culture, so "12.5" reads as 12.5 even on systems whose
				// culture uses a comma for decimals.
				missionMapResourceTable.scrollMinX = !string.IsNullOrEmpty(value) ? Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture) : 
					0f;
				value = table.GetValue(i,scrollMaxXIndex);
				missionMapResourceTable.scrollMaxX = !string.IsNullOrEmpty(value) ? Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture) : 
					0f;
				value = table.GetValue(i,scrollMinZIndex);
				missionMapResourceTable.scrollMinZ = !string.IsNullOrEmpty(value) ? Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture) : 
					0f;
				value = table.GetValue(i,scrollMaxZIndex);
				missionMapResourceTable.scrollMaxZ = !string.IsNullOrEmpty(value) ? Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture) : 
					0f;

				// A duplicate id throws ArgumentException from Dictionary.Add.
				_missionMapResourceTables.Add(missionMapResourceTable.id, missionMapResourceTable);
			}
			
			return _missionMapResourceTables;
		}

	}
}
