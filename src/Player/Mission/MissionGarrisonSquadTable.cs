/*
 * Loads a table of garrison squads, where each row gives a squad id, one troop level and a count
 * for each troop kind, and turns a squad into per-troop-type level counts. The static Parse reads
 * the whole table text once and builds every squad into a dictionary keyed by id.
 * GetTroopTypeLevelCountInfo is then called on a single squad. It lists only the troop kinds with
 * a positive count, each paired with the squad's shared level. Parsing fills the private setters,
 * so a squad does not change after Parse returns.
 */
using System;
using System.Collections.Generic;
using LocalizationSystem;
using RenriVo.AssistantSystem.J.JInOut;
using Player.Troop;

namespace Player.Mission
{
	public class MissionGarrisonSquadTable
	{
		public MissionGarrisonSquadTable ()
		{
		}
		
		public string		id  				{ get; private set; }  // 그룹 id. 
		/// <summary>
		/// A single level for the whole row: every troop count below is reported at this same
		/// level.
		/// </summary>
		public int		troopLevel  				{ get; private set; }  // 용병 레벨
		public int  		barbarian  				{ get; private set; }  // 바바리안 수
		public int    		archer  				{ get; private set; }  // 아쳐 수
		public int    		giant  				{ get; private set; }  // 자이언트 수
		public int    		goblin 				{ get; private set; } //고블린
		public int 		wallBreaker				{ get; private set; }  // 월브레이커 수
		public int    		fairy  				{ get; private set; }  // 퐈이리 수
		public int 		bomber  				{ get; private set; }  // 밤바 수
		public int		golem 				{ get; private set; }  // 골렘
		public int 		griffin 				{ get; private set; }  // 그리핀
		public int 		crazyWitch 				{ get; private set; }  // 크레이지 위치
		public int    		slime  				{ get; private set; }  // 슬라임 수
		
		/// <summary>
		/// Builds every squad from the table text and returns a dictionary keyed by squad id.
		/// </summary>
		public static Dictionary<string, MissionGarrisonSquadTable> Parse(string tableName)
		{
			RenriVo.AssistantSystem.J.JInOut.Table	table = new RenriVo.AssistantSystem.J.JInOut.Table(tableName); 
			// Presized to the table's row count, since at most one entry is added per data row.
			Dictionary<string, MissionGarrisonSquadTable> _missionGarrisonSquadTables = new Dictionary<string, MissionGarrisonSquadTable>(table.rowCount); 
			
			// Column positions are resolved once by header name, so the order of columns in the
			// table does not matter to the loop below.
			var idIndex = table.GetKeyIndex("id", true);
			var troopLevel = table.GetKeyIndex("troopLevel", true);
			
			var barbarianIndex = table.GetKeyIndex("barbarian", true);
			var archerIndex = table.GetKeyIndex("archer", true);
			var giantIndex = table.GetKeyIndex("giant", true);
			var goblinIndex = table.GetKeyIndex ("goblin", true);
			var wallBreakerIndex = table.GetKeyIndex("wallBreaker", true);
			var fairyIndex = table.GetKeyIndex("fairy", true);
			var bomberIndex = table.GetKeyIndex("bomber", true);
			var golemIndex = table.GetKeyIndex ("golem", true);
			var griffinIndex = table.GetKeyIndex ("griffin", true);
			var crazyWitchIndex = table.GetKeyIndex ("crazyWitch", true);
			var slimeIndex = table.GetKeyIndex("slime", true);
			
			// Reading starts at row 1, so row 0 is never read as a squad. Rows are not checked for
			// blanks here, and Convert.ToInt32 throws FormatException on an empty or non-numeric
			// count cell.
			for (int i = 1; i < table.Rows.Count; ++i)
			{
				var missionGarrisonSquadTable =new MissionGarrisonSquadTable();
				
				// The id is kept as the raw cell text and becomes the dictionary key.
				missionGarrisonSquadTable.id = table.GetValue(i, idIndex);
				missionGarrisonSquadTable.troopLevel = Convert.ToInt32(table.GetValue(i,troopLevel));
				
				missionGarrisonSquadTable.barbarian = Convert.ToInt32(table.GetValue(i,barbarianIndex));
				missionGarrisonSquadTable.archer = Convert.ToInt32(table.GetValue(i,archerIndex));
				missionGarrisonSquadTable.giant = Convert.ToInt32(table.GetValue(i,giantIndex));
				missionGarrisonSquadTable.goblin = Convert.ToInt32(table.GetValue(i,goblinIndex));
				missionGarrisonSquadTable.wallBreaker = Convert.ToInt32(table.GetValue(i,wallBreakerIndex));
				missionGarrisonSquadTable.fairy = Convert.ToInt32(table.GetValue(i,fairyIndex));
				missionGarrisonSquadTable.bomber = Convert.ToInt32(table.GetValue(i,bomberIndex));
				missionGarrisonSquadTable.golem = Convert.ToInt32(table.GetValue(i,golemIndex));
				missionGarrisonSquadTable.griffin = Convert.ToInt32(table.GetValue(i,griffinIndex));
				missionGarrisonSquadTable.crazyWitch = Convert.ToInt32(table.GetValue(i,crazyWitchIndex));
				missionGarrisonSquadTable.slime = Convert.ToInt32(table.GetValue(i,slimeIndex));
				
				// Dictionary.Add throws ArgumentException if two rows share the same id.
				_missionGarrisonSquadTables.Add(missionGarrisonSquadTable.id, missionGarrisonSquadTable);				
			}
			
			return _missionGarrisonSquadTables;
		}
		
		/// <summary>
		/// Builds a fresh map from troop type to a level-to-count map. For example, troopLevel 3
		/// with barbarian 10, archer 5 and every other count 0 gives {BARBARIAN: {3: 10}, ARCHER:
		/// {3: 5}}.
		/// </summary>
		public Dictionary<TroopType, Dictionary<int,int>> GetTroopTypeLevelCountInfo()
		{
			Dictionary<TroopType, Dictionary<int,int>> dic = new Dictionary<TroopType, Dictionary<int,int>>();
			
			// Zero or negative counts are left out, so a troop type appears in the result only
			// when the squad really fields it.
			if (barbarian > 0)
			{
				Dictionary<int,int> lvInfo = new Dictionary<int, int>();
				
				// Each inner dictionary holds exactly one entry, keyed by the squad's shared
				// troopLevel.
				lvInfo.Add(troopLevel, barbarian);
				dic.Add(TroopType.BARBARIAN, lvInfo);
			}
				
			
			if (archer > 0)
			{
				Dictionary<int,int> lvInfo = new Dictionary<int, int>();
				
				lvInfo.Add(troopLevel, archer);
				dic.Add(TroopType.ARCHER, lvInfo);
			}
				
			
			if (giant > 0)
			{
				Dictionary<int,int> lvInfo = new Dictionary<int, int>();
				
				lvInfo.Add(troopLevel, giant);
				dic.Add(TroopType.GIANT, lvInfo);
			}
				
			
			if (goblin > 0)
			{
				Dictionary<int,int> lvInfo = new Dictionary<int, int>();
				
				lvInfo.Add(troopLevel, goblin);
				dic.Add(TroopType.GOBLIN, lvInfo);
			}
			
			if (wallBreaker > 0)
			{
				Dictionary<int, int> lvInfo = new Dictionary<int, int>();
				
				lvInfo.Add(troopLevel, wallBreaker);
				dic.Add(TroopType.WALLBREAKER, lvInfo);
			}
			
			if (fairy > 0)
			{
				Dictionary<int,int> lvInfo = new Dictionary<int, int>();
				
				lvInfo.Add(troopLevel, fairy);
				dic.Add(TroopType.FAIRY, lvInfo);
			}
				
			
			if (bomber > 0)
			{
				Dictionary<int,int> lvInfo = new Dictionary<int, int>();
				
				lvInfo.Add(troopLevel, bomber);
				dic.Add(TroopType.BOMBER, lvInfo);
			}
				
			
			if (golem > 0)
			{
				Dictionary<int,int> lvInfo = new Dictionary<int, int>();
				
				lvInfo.Add(troopLevel, golem);
				dic.Add(TroopType.GOLEM, lvInfo);
			}
			
			if (griffin > 0)
			{
				Dictionary<int,int> lvInfo = new Dictionary<int, int>();
				
				lvInfo.Add(troopLevel, griffin);
				dic.Add(TroopType.GRIFFIN, lvInfo);
			}
			
			if (crazyWitch > 0)
			{
				Dictionary<int,int> lvInfo = new Dictionary<int, int>();
				
				lvInfo.Add(troopLevel, crazyWitch);
				dic.Add(TroopType.CRAZYWITCH, lvInfo);
			}
			
			if (slime > 0)
			{
				Dictionary<int,int> lvInfo = new Dictionary<int, int>();
				
				lvInfo.Add(troopLevel, slime);
				dic.Add(TroopType.SLIME, lvInfo);
			}
			
			// When every count is zero or below, the result is an empty dictionary. A new one is
			// built on each call, so callers may change it freely.
			return dic;
		}
	}
}
