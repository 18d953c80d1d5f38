using System.Collections.Generic;
using TroopTable = Player.Troop.TroopTable;
using TroopProductTable = Player.Troop.TroopProductTable;
using DeploySector = Player.Mission.DeploySector;
using DefenseWaveType = Player.Mission.DefenseWaveType;
using RenriVo.Base;
using RenriVo.Controller;
using RenriVo.AssistantSystem.J.JInOut;

namespace Player.Mission
{
	/// <summary>
	/// One troop entry for a single object index inside a Hades deployment line.
	/// </summary>
	public class HadesMissionLineDeployTroopData
	{
		public TroopProductTable troopProductTable;

		public int objectIndex;

		public int random;

		public int troopProductId;

		public int count;
	}

	/// <summary>
	/// Groups the deployment troops of one object line for one mission.
	/// </summary>
	public class HadesMissionLineDeployTable
	{
		/// <summary>
		/// 오브젝트 groupId
		/// </summary>
		public int objectLineIndex;

		/// <summary>
		/// 미션 ID
		/// </summary>
		public string missionId = string.Empty;

		public List<HadesMissionLineDeployTroopData> hadesMissionLineDeployList = new List<HadesMissionLineDeployTroopData>();

		/// <summary>
		/// 하데스 미션 오브젝트 targeting 테이블을 파싱한다.
		/// </summary>
		/// <param name="tableName"></param>
		/// <returns></returns>
		public static Dictionary<string, List<HadesMissionLineDeployTable>> Parse(string tableName)
		{
			// Rows must be grouped by missionId and objectLineIndex. A new line table starts when
			// either changes from the previous row.
			RenriVo.AssistantSystem.J.JInOut.Table table = new RenriVo.AssistantSystem.J.JInOut.Table(tableName);
			var resultList = new Dictionary<string, List<HadesMissionLineDeployTable>>(table.rowCount);
			var stageKey = table.GetKeyIndex("missionId", true);
			var stageGroupKey = table.GetKeyIndex("objectLineIndex", true);
			var subStageIdKey = table.GetKeyIndex("objectIndex", true);
			var subStageIdRandomKey = table.GetKeyIndex("random", true);
			var troopProductIdKey = table.GetKeyIndex("troopProductId", true);
			var troopCountKey = table.GetKeyIndex("DeployCount", true);
			int tempTroopStageId = 0;
			int subStageId = 0;
			// Starts at 0; a first row whose objectLineIndex is also 0 still opens a line table
			// because no line table exists yet.
			int groupIndex = 0;
			HadesMissionLineDeployTroopData hadesMissionLineDeployTroopData = null;
			HadesMissionLineDeployTable hadesMissionLineDeployTable = null;
			// 첫번째 행은 테이블 가이드이므로 제외
			for (int r = 1; r < table.Rows.Count; r++)
			{
				int tempGroupIndex = System.Convert.ToInt32(table.GetValue(r, stageGroupKey));
				string stageId = table.GetValue(r, stageKey);
				if (hadesMissionLineDeployTable == null || groupIndex != tempGroupIndex || hadesMissionLineDeployTable.missionId != stageId)
				{
					groupIndex = tempGroupIndex;

					hadesMissionLineDeployTable = new HadesMissionLineDeployTable();

					hadesMissionLineDeployTable.objectLineIndex = tempGroupIndex;
					hadesMissionLineDeployTable.missionId = stageId;
					hadesMissionLineDeployTroopData = null;

					if (resultList.ContainsKey(stageId))
					{
						resultList[stageId].Add(hadesMissionLineDeployTable);
					}
					else
					{
						var list = new List<HadesMissionLineDeployTable>();
						list.Add(hadesMissionLineDeployTable);
						resultList.Add(stageId, list);
					}
				}

				subStageId = System.Convert.ToInt32(table.GetValue(r, subStageIdKey));
				// Consecutive rows of one line table that share an objectIndex reuse the same troop
				// object. Each row overwrites that object's fields and adds it again, so the list
				// then holds several references to one object that carries the last row's values.
				if (tempTroopStageId != subStageId)
				{
					tempTroopStageId = subStageId;
					hadesMissionLineDeployTroopData = new HadesMissionLineDeployTroopData();
				}
				if (hadesMissionLineDeployTroopData == null)
				{
					hadesMissionLineDeployTroopData = new HadesMissionLineDeployTroopData();
				}

				hadesMissionLineDeployTroopData.objectIndex = subStageId;
				hadesMissionLineDeployTroopData.random = System.Convert.ToInt32(table.GetValue(r, subStageIdRandomKey));
				hadesMissionLineDeployTroopData.troopProductId = System.Convert.ToInt32(table.GetValue(r, troopProductIdKey));
				hadesMissionLineDeployTroopData.count = System.Convert.ToInt32(table.GetValue(r, troopCountKey));

				// An unknown troopProductId leaves troopProductTable null rather than failing the
				// parse.
				if (TroopTable.instance.troopProductTables.ContainsKey(hadesMissionLineDeployTroopData.troopProductId))
					hadesMissionLineDeployTroopData.troopProductTable = TroopTable.instance.troopProductTables[hadesMissionLineDeployTroopData.troopProductId];

				hadesMissionLineDeployTable.hadesMissionLineDeployList.Add(hadesMissionLineDeployTroopData);
			}
			return resultList;
		}
	}

	/// <summary>
	/// Each row is one troop deployment for a Hades attack mission. Rows are grouped by missionId
	/// in file order.
	/// </summary>
	public class HadesMissionTable
	{
		/// <summary>
		/// 미션레벨 ID
		/// </summary>
		public string missionId = string.Empty;

		/// <summary>
		/// 전투가 시작되고 지정된 attackTime에 해당하는 시간 후에 모든 병력들을 배치 
		/// </summary>
		public float attackTime;
		/// <summary>
		/// 부대 배치 위치
		/// </summary>
		public DeploySector deploySector;

		//부대별 배치 확률
		public int random;

		/// <summary>
		/// 이 레벨(stageData.stageId)에 등장할 유닛데이타를 정의하는 아이디
		/// </summary>
		public int troopProductId;
		public int count;
		public int score;
		//획득 포탈에너지
		public int portalEnergy;

		/// <summary>
		/// 부대 테이블의 유닛 프로덕트 테이블 데이터
		/// </summary>
		public TroopProductTable troopProductTable;

		/// <summary>
		/// 하데스 공격미션 테이블을 파싱한다.
		/// </summary>
		/// <param name="tableName"></param>
		/// <returns></returns>
		public static Dictionary<string, List<HadesMissionTable>> Parse(string tableName)
		{
			RenriVo.AssistantSystem.J.JInOut.Table table = new RenriVo.AssistantSystem.J.JInOut.Table(tableName);
			var resultList = new Dictionary<string, List<HadesMissionTable>>(table.rowCount);
			var missionIdKey = table.GetKeyIndex("missionId", true);
			var attackTimeKey = table.GetKeyIndex("attackTime", true);
			var deploySectorKey = table.GetKeyIndex("deploySector", true);
			var randomKey = table.GetKeyIndex("random", true);
			var troopProductIdKey = table.GetKeyIndex("troopProductId", true);
			var troopCountKey = table.GetKeyIndex("count", true);
			var scoreKey = table.GetKeyIndex("score", true);
			var portalEnergyKey = table.GetKeyIndex("portalEnergy", true);
			// Row 0 is the column guide and is skipped.
			for (int rowIndex = 1; rowIndex < table.Rows.Count; rowIndex++)
			{
				HadesMissionTable hadesMissionTable = new HadesMissionTable();

				hadesMissionTable.missionId = table.GetValue(rowIndex, missionIdKey);

				hadesMissionTable.attackTime = System.Convert.ToSingle(table.GetValue(rowIndex, attackTimeKey), System.Globalization.CultureInfo.InvariantCulture);

				// The sector text is upper-cased before enum parsing, so the table may use any
				// case. An unknown name throws.
				hadesMissionTable.deploySector = (DeploySector)System.Enum.Parse(typeof(DeploySector), table.GetValue(rowIndex, deploySectorKey).ToUpper());

				hadesMissionTable.random = System.Convert.ToInt32(table.GetValue(rowIndex, randomKey));

				hadesMissionTable.troopProductId = System.Convert.ToInt32(table.GetValue(rowIndex, troopProductIdKey));
				if (TroopTable.instance.troopProductTables.ContainsKey(hadesMissionTable.troopProductId))
					hadesMissionTable.troopProductTable = TroopTable.instance.troopProductTables[hadesMissionTable.troopProductId];

				hadesMissionTable.count = System.Convert.ToInt32(table.GetValue(rowIndex, troopCountKey));
				hadesMissionTable.score = System.Convert.ToInt32(table.GetValue(rowIndex, scoreKey));
				hadesMissionTable.portalEnergy = System.Convert.ToInt32(table.GetValue(rowIndex, portalEnergyKey));

				if (resultList.ContainsKey(hadesMissionTable.missionId))
				{
					resultList[hadesMissionTable.missionId].Add(hadesMissionTable);
				}
				else
				{
					var list = new List<HadesMissionTable>();
					list.Add(hadesMissionTable);
					resultList.Add(hadesMissionTable.missionId, list);
				}
			}
			return resultList;
		}
	}

}
