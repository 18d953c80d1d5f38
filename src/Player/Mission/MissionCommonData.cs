using System;
using System.Text;
using System.Collections.Generic;
using Player;
using RenriVo.AssistantSystem.J.JInOut;
using RenriVo.Controller.MainController;
using Player.Troop;

namespace Player.Mission
{
	public class MissionCommonTable
	{
		/// <summary>
		/// MissionData.csv의 id 
		/// </summary>
		public string id { get; private set; }
		
		/// <summary>
		/// 미션 타입
		/// </summary>
		public MissionType missionType { get; private set; }
		
		/// <summary>
		/// 전장 이름
		/// </summary>
		public string missionMapId { get; private set; }

		/// <summary>
		/// 이 미션이 잠금해제되려면 먼저 클리어해야할 스테이지 id
		/// </summary>
		public string unlockMissionId { get; private set; }

		/// <summary>
		/// 전투시작 전 표시할 메세지 내용
		/// </summary>
		/// <value>The mission talking list.</value>
		public List<MissionTalkingTable> missionTalkingList { get; set; }
		
		/// <summary>
		/// 이 미션을 반복수행 할 수 있는지 여부
		/// </summary>
		public bool isRepeat { get; private set; }

		/// <summary>
		/// 지역 제목
		/// </summary>
		/// <value>The mission region.</value>
		public string missionTitle { get; private set; }

		/// <summary>
		/// 유저 부대를 사용하는지 여부. Used in DefenseMission
		/// </summary>
		public bool useTroop { get; protected set; }

		/// <summary>
		/// 시작 전 병사가 하는 대사
		/// </summary>
		public string talkId { get; set; }

		/// <summary>
		/// 선택한 부대 ID를 사용할 것인가. 기본은 ( Default: True )
		/// </summary>
		public bool isPresetExclusive { get; private set; }

		/// <summary>
		/// 선택할 부대와 트로이 부대 구분해서 출병할 경우 설정. 값이 있으면 해당 병력의 버전을 유저가 사용하지 않아도 사용
		/// </summary>
		public int trojanHorseProductTableId { get; private set; }

		/// <summary>
		/// 해당 데이터 설정 부터는 utility_passive_item_01 ~ 03의 효과를 사용하지 않는다. 기존 미션 데이터 삭제 후 사용 권장.
		/// </summary>
		public bool useDefenseSkill { get; private set; }

		/// <summary>
		/// 프리셋 병력 목록
		/// </summary>
		public Dictionary<int, int> presetTroopList = new Dictionary<int, int>();

		/// <summary>
		/// 프리셋 트로이 용 병력 목록
		/// </summary>
		public Dictionary<int, int> presetTrojanTroopList = new Dictionary<int, int>();

		/// <summary>
		/// 프리셋 영웅 목록
		/// </summary>
		public List<string> presetHeroList = new List<string>();

		/// <summary>
		/// Reads one row of the mission table. Flag columns count as true only for "t" in any case,
		/// and empty or any other value gives false.
		/// </summary>
		public virtual void Parse(Table table, int row)
		{
			var idKey = table.GetKeyIndex("id", true);
			var typeKey = table.GetKeyIndex("type", true);
			var mapIdKey = table.GetKeyIndex("mapId", true);
			var unlockMissionIdKey = table.GetKeyIndex("unlockMissionId", true);
			var isRepeatKey = table.GetKeyIndex("isRepeat", true);
			var titleDescKey = table.GetKeyIndex("titleDesc", true);
			var isPresetExclusiveKey = table.GetKeyIndex("isPresetExclusive", true);
			var trojanHorseKey = table.GetKeyIndex("trojanHorse", true);

			var heroPreset1Key = table.GetKeyIndex("heroPreset1", true);

			var useTroopKey = table.GetKeyIndex("useTroop", true);
			var talkIdKey = table.GetKeyIndex("talkId", true);
			var useDefenseSkillKey = table.GetKeyIndex("useDefenseSkill", true);

			id = table.GetValue(row, idKey);

			var tempStr = table.GetValue(row, typeKey);
			// An empty type leaves missionType at the enum default.
			if (tempStr != string.Empty)
				missionType = (MissionType)System.Enum.Parse(typeof(MissionType), tempStr.ToUpper());

			missionMapId = table.GetValue(row, mapIdKey);

			talkId = table.GetValue(row, talkIdKey);

			unlockMissionId = table.GetValue(row, unlockMissionIdKey);

			tempStr = table.GetValue(row, isRepeatKey);
			isRepeat = !string.IsNullOrEmpty(tempStr) && tempStr.ToLower().Equals("t") ? true : false;

			tempStr = table.GetValue(row, titleDescKey);
			if (!string.IsNullOrEmpty(tempStr))
			{
				missionTitle = LocalizationSystem.LocalizationTable.instance.GetString(tempStr);
			}

			// 반드시 포함시킬 부대가 있으면 추가한다.
			tempStr = table.GetValue(row, isPresetExclusiveKey);
			isPresetExclusive = !string.IsNullOrEmpty(tempStr) && tempStr.ToLower().Equals("t") ? true : false;

			// Reads columns troop1 to troop7. The loop bound is exclusive, so a troop8 column
			// would be ignored.
			for (int i = 1; i < 8; i++)
			{
				
				// 각 병종 ID는 "troop1 ~ troopN" 
				// 각 병종에 해당하는 유닛 수는 troop1의 경우 "troop1Count"
				var troopIdKey = string.Format("troop{0}", i);
				var troopCountKey = troopIdKey + "Count";
				ParsePresetTroop(table, row, troopIdKey, troopCountKey);
			}

			tempStr = table.GetValue(row, trojanHorseKey);
			trojanHorseProductTableId = !string.IsNullOrEmpty(tempStr) ? System.Convert.ToInt32(tempStr) : 0;

			// trojanTroop1 = 1 ~ 4
			for (int i = 1; i < 5; i++)
			{
				var troopIdKey = string.Format("trojanTroop{0}", i);
				var troopCountKey = troopIdKey + "Count";
				ParsePresetTrojanTroop(table, row, troopIdKey, troopCountKey);
			}

			// Only heroPreset1 is read, so the list gets at most one hero for each Parse call.
			tempStr = table.GetValue(row, heroPreset1Key);
			if (!string.IsNullOrEmpty(tempStr))
			{
				presetHeroList.Add(tempStr);
			}

			tempStr = table.GetValue(row, useTroopKey);
			useTroop = !string.IsNullOrEmpty(tempStr) && tempStr.ToLower().Equals("t") ? true : false;
			tempStr = table.GetValue(row, useDefenseSkillKey);
			useDefenseSkill = !string.IsNullOrEmpty(tempStr) && tempStr.ToLower().Equals("t") ? true : false;
		}

		/// <summary>
		/// The same troop id appearing in two columns of a row makes Dictionary.Add throw.
		/// </summary>
		private void ParsePresetTroop(Table table, int row, string troopIdKey, string troopCountKey)
		{
			var tempStr = table.GetValue(row, troopIdKey, true);

			if (!string.IsNullOrEmpty(tempStr))
			{
				int troopProductId = System.Convert.ToInt32(tempStr);

				tempStr = table.GetValue(row, troopCountKey, true);
				
				// A blank count means 0, so that troop is skipped.
				int troopCount = !string.IsNullOrEmpty(tempStr) ? System.Convert.ToInt32(tempStr) : 0;

				// 넣었을 때 0 이면 추가를 하지 않는다.
				if (troopCount != 0)
					presetTroopList.Add(troopProductId, troopCount);
			}
		}

		private void ParsePresetTrojanTroop(Table table, int row, string troopIdKey, string troopCountKey)
		{
			var tempStr = table.GetValue(row, troopIdKey, true);

			if (!string.IsNullOrEmpty(tempStr))
			{
				int troopProductId = System.Convert.ToInt32(tempStr);

				tempStr = table.GetValue(row, troopCountKey, true);
				
				int troopCount = !string.IsNullOrEmpty(tempStr) ? System.Convert.ToInt32(tempStr) : 0;

				// 넣었을 때 0 이면 추가를 하지 않는다.
				if (troopCount != 0)
					presetTrojanTroopList.Add(troopProductId, troopCount);
			}
		}
	}

	/// <summary>
	/// Wave rows for one tower-defense mission, gathered in file order from rows that share a
	/// missionId.
	/// </summary>
	public class MissionDefenseTable
	{
		/// <summary>
		/// 미션레벨 ID
		/// </summary>
		public string missionId = string.Empty;

		public List<DefenseMissionWave> defenseMissionWaveList = new List<DefenseMissionWave>();

		/// <summary>
		/// 타워 디팬스 미션 테이블을 파싱한다.
		/// </summary>
		/// <param name="tableName"></param>
		/// <returns>Key: MissionId, Value: DefenseMissionWave </returns>
		public static Dictionary<string, MissionDefenseTable> Parse(string tableName)
		{
			Table table = new Table(tableName);
			var resultList = new Dictionary<string, MissionDefenseTable>(table.rowCount);
			var missionIdKey = table.GetKeyIndex("missionId", true);
			var waveKey = table.GetKeyIndex("wave", true);
			var lifeTimeKey = table.GetKeyIndex("lifeTime", true);
			var timeStampKey = table.GetKeyIndex("time", true);
			var timeLimitKey = table.GetKeyIndex("timeLimit", true);
			var nameKey = table.GetKeyIndex("name", true);
			var deploySectorKey = table.GetKeyIndex("deploySector", true);
			var randomKey = table.GetKeyIndex("random", true);
			var troopProductIdKey = table.GetKeyIndex("troopProductId", true);
			var troopCountKey = table.GetKeyIndex("count", true);
			var computeType = table.GetKeyIndex("type", true);
			var goldRewardKey = table.GetKeyIndex("goldReward", true);
			var nectarRewardKey = table.GetKeyIndex("nectarReward", true);

			var expriencePoint1Key = table.GetKeyIndex("heroExpStoneGrade1", true);
			var expriencePoint2Key = table.GetKeyIndex("heroExpStoneGrade2", true);
			var expriencePoint3Key = table.GetKeyIndex("heroExpStoneGrade3", true);
			var expriencePoint4Key = table.GetKeyIndex("heroExpStoneGrade4", true);
			var expriencePoint5Key = table.GetKeyIndex("heroExpStoneGrade5", true);
			var expriencePoint6Key = table.GetKeyIndex("heroExpStoneGrade6", true);

			TroopTable troopTable = TroopTable.instance;

			// 첫번째 행은 테이블 가이드이므로 제외
			for (int r = 1; r < table.Rows.Count; r++)
			{
				DefenseMissionWave defenseMissionWave = new DefenseMissionWave();

				defenseMissionWave.missionId = table.GetValue(r, missionIdKey);

				defenseMissionWave.wave = System.Convert.ToInt32(table.GetValue(r, waveKey));

				string tempValue = table.GetValue(r, computeType);
				// A blank type column defaults to TIME; any other text must name a
				// DefenseWaveType after upper-casing.
				defenseMissionWave.waveType = (string.IsNullOrEmpty(tempValue)
											? DefenseWaveType.TIME
											: (DefenseWaveType)System.Enum.Parse(typeof(DefenseWaveType), table.GetValue(r, computeType).ToUpper()));
				
				tempValue = table.GetValue(r, lifeTimeKey);
				defenseMissionWave.lifeTime = !string.IsNullOrEmpty(tempValue) ? System.Convert.ToSingle(tempValue, System.Globalization.CultureInfo.InvariantCulture) : 0;
				// The time column has no blank guard, so an empty cell fails Convert.ToSingle.
				defenseMissionWave.time = System.Convert.ToSingle(table.GetValue(r, timeStampKey), System.Globalization.CultureInfo.InvariantCulture);
				defenseMissionWave.name = table.GetValue(r, nameKey);
				defenseMissionWave.deploySector = (DeploySector)System.Enum.Parse(typeof(DeploySector), table.GetValue(r, deploySectorKey).ToUpper());

				defenseMissionWave.random = System.Convert.ToInt32(table.GetValue(r, randomKey));

				defenseMissionWave.troopProductId = System.Convert.ToInt32(table.GetValue(r, troopProductIdKey));
				if (troopTable.troopProductTables.ContainsKey(defenseMissionWave.troopProductId))
					defenseMissionWave.troopProductTable = troopTable.troopProductTables[defenseMissionWave.troopProductId];

				defenseMissionWave.count = System.Convert.ToInt32(table.GetValue(r, troopCountKey));

				tempValue = table.GetValue(r, timeLimitKey);
				defenseMissionWave.timeLimit = !string.IsNullOrEmpty(tempValue) ? System.Convert.ToSingle(table.GetValue(r, timeLimitKey), System.Globalization.CultureInfo.InvariantCulture) : 0;

				tempValue = table.GetValue(r, goldRewardKey);
				defenseMissionWave.goldReward = !string.IsNullOrEmpty(tempValue) ? System.Convert.ToInt32(table.GetValue(r, goldRewardKey)) : 0;

				tempValue = table.GetValue(r, nectarRewardKey);
				defenseMissionWave.nectarReward = !string.IsNullOrEmpty(tempValue) ? System.Convert.ToInt32(table.GetValue(r, nectarRewardKey)) : 0;

				defenseMissionWave.heroExpStones = new Dictionary<string, int>();
				tempValue = table.GetValue(r, expriencePoint1Key);
				if (!string.IsNullOrEmpty(tempValue))
				{
					// Only positive stone counts are kept, so a grade with 0 has no entry in the
					// map.
					if (System.Convert.ToInt32(tempValue) > 0)
						defenseMissionWave.heroExpStones.Add("1", System.Convert.ToInt32(tempValue));
				}

				tempValue = table.GetValue(r, expriencePoint2Key);
				if (!string.IsNullOrEmpty(tempValue))
				{
					if (System.Convert.ToInt32(tempValue) > 0)
						defenseMissionWave.heroExpStones.Add("2", System.Convert.ToInt32(tempValue));
				}

				tempValue = table.GetValue(r, expriencePoint3Key);
				if (!string.IsNullOrEmpty(tempValue))
				{
					if (System.Convert.ToInt32(tempValue) > 0)
						defenseMissionWave.heroExpStones.Add("3", System.Convert.ToInt32(tempValue));
				}

				tempValue = table.GetValue(r, expriencePoint4Key);
				if (!string.IsNullOrEmpty(tempValue))
				{
					if (System.Convert.ToInt32(tempValue) > 0)
						defenseMissionWave.heroExpStones.Add("4", System.Convert.ToInt32(tempValue));
				}

				tempValue = table.GetValue(r, expriencePoint5Key);
				if (!string.IsNullOrEmpty(tempValue))
				{
					if (System.Convert.ToInt32(tempValue) > 0)
						defenseMissionWave.heroExpStones.Add("5", System.Convert.ToInt32(tempValue));
				}

				tempValue = table.GetValue(r, expriencePoint6Key);
				if (!string.IsNullOrEmpty(tempValue))
				{
					if (System.Convert.ToInt32(tempValue) > 0)
						defenseMissionWave.heroExpStones.Add("6", System.Convert.ToInt32(tempValue));
				}

				// Add to result list
				if (resultList.ContainsKey(defenseMissionWave.missionId))
				{
					resultList[defenseMissionWave.missionId].defenseMissionWaveList.Add(defenseMissionWave);
				}
				else
				{
					var missionDefenseTable = new MissionDefenseTable();
					missionDefenseTable.missionId = defenseMissionWave.missionId;
					missionDefenseTable.defenseMissionWaveList.Add(defenseMissionWave);
					resultList.Add(defenseMissionWave.missionId, missionDefenseTable);
				}
			}

			foreach (var resultPair in resultList)
			{
				var waveList = resultPair.Value.defenseMissionWaveList;

				#region  set default life time
				// 없으면 넣어주기
				// Add life time if no one
				// 일부 지정된 웨이브만 라이프타임을 지정한 경우
				float defaultLifeTime = 0;
				// The first positive lifeTime in file order is given to every wave whose lifeTime
				// is not positive, and given values are kept. If none is positive, all stay 0.
				foreach (var defenseMissionWave in waveList)
				{
					if (defenseMissionWave.lifeTime > 0)
					{
						defaultLifeTime = defenseMissionWave.lifeTime;
						break;
					}
				}

				if (defaultLifeTime > 0)
				{
					foreach (var defenseMissionWave in waveList)
					{
						if (defenseMissionWave.lifeTime <= 0)
							defenseMissionWave.lifeTime = defaultLifeTime;
					}
				}

				#endregion

				#region  set default rewards
				// WAVE 별 REWARD 수정 
				var tempRewards = new Dictionary<int, DefenseMissionController.DefenseReward>();
				// Rows of the same wave number share one reward. For each field, the last positive
				// value among those rows wins. With gold 100 on one row and 0 on another row of
				// wave 2, both rows end with gold 100.
				foreach (var defenseMissionWave in waveList)
				{
					if (!tempRewards.ContainsKey(defenseMissionWave.wave))
					{
						var defenseReward = new DefenseMissionController.DefenseReward();
						defenseReward.gold = defenseReward.nectar = 0;
						defenseReward.heroExpStones = new Dictionary<string, int>();
						tempRewards.Add(defenseMissionWave.wave, defenseReward);
					}

					if (defenseMissionWave.goldReward > 0)
						tempRewards[defenseMissionWave.wave].gold = defenseMissionWave.goldReward;
				}

				foreach (var defenseMissionWave in waveList)
				{
					if (defenseMissionWave.nectarReward > 0)
						tempRewards[defenseMissionWave.wave].nectar = defenseMissionWave.nectarReward;
				}

				foreach (var defenseMissionWave in waveList)
				{
					if (defenseMissionWave.heroExpStones.Count > 0)
						tempRewards[defenseMissionWave.wave].heroExpStones = defenseMissionWave.heroExpStones;
				}

				foreach (var defenseMissionWave in waveList)
				{
					if (tempRewards.ContainsKey(defenseMissionWave.wave))
					{
						defenseMissionWave.goldReward = tempRewards[defenseMissionWave.wave].gold;
						defenseMissionWave.nectarReward = tempRewards[defenseMissionWave.wave].nectar;
						// All rows of a wave then reference one shared stones dictionary, so
						// editing it for one row changes it for the others.
						defenseMissionWave.heroExpStones = tempRewards[defenseMissionWave.wave].heroExpStones;
					}
				}
				#endregion
			}

			return resultList;
		}
	}
	/// <summary>
	/// One spawn row of a defense wave. Several rows can share a wave number, and after parsing
	/// they carry the same rewards.
	/// </summary>
	public class DefenseMissionWave
	{
		/// <summary>
		/// 미션레벨 ID
		/// </summary>
		public string missionId = string.Empty;

		/// <summary>
		/// 몇 번째 웨이브인지
		/// </summary>
		public int wave;

		/// <summary>
		/// 이 웨이브의 라이프 타임. 웨이브가 끝나고 이 타임스텝(초)이 되면 다음 웨이브가 등장
		/// 지정하지 않으면 다음 웨이브까지의 시간이 지나면 다음 웨이브 등장
		/// 만약 다음 웨이브도 없거나 마지막 웨이브인 경우 라이프타임 동안만 미션이 존재
		/// </summary>
		public float lifeTime;

		/// <summary>
		/// 웨이브가 몇 초 후에 등장할지
		/// </summary>
		/// <value>The time last.</value>
		public float time;

		/// <summary>
		/// 웨이브를 클리어해야하는 시간
		/// 이 시간 내에 클리어시 보상이 주어짐
		/// </summary>
		public float timeLimit;

		/// <summary>
		/// 웨이브 클리어 보상 골드
		/// </summary>
		public int goldReward;

		/// <summary>
		/// 웨이브 클리어 보상 넥타르
		/// </summary>
		public int nectarReward;

		/// <summary>
		/// 부대 배치 위치
		/// </summary>
		public DeploySector deploySector;

		/// <summary>
		/// 부대별 배치 확률
		/// </summary>
		public int random;

		/// <summary>
		/// This determines the units for level (stageData.stageId)
		/// </summary>
		public int troopProductId;

		/// <summary>
		/// 부대 개수
		/// </summary>
		public int count;

		/// <summary>
		/// Table of a unit in the troop table
		/// </summary>
		public TroopProductTable troopProductTable;

		/// <summary>
		/// 맵에 등장하는 병력 유형이 일반(대지/공중), 광역, 버프 중 무엇인지.
		/// </summary>
		public DefenseWaveType waveType;

		/// <summary>
		/// 웨이브 클리어 보상 영웅 경험치석. Key: 경험치석 등급 Value: acquire amount
		/// </summary>
		public Dictionary<string, int> heroExpStones = new Dictionary<string, int>();

		/// <summary>
		/// 웨이브 이름
		/// </summary>
		public string name = string.Empty;
	}
	
}
