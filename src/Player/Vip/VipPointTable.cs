/*
 * Parses the VIP point text table into one record per row, keyed by id, holding the grade number
 * and its upgrade, downgrade and deduct thresholds. VipData.AddVipPoint finds each next grade
 * through VipTable.GetVipPointTableByGrade and compares the running total with its upgradePoint.
 */
using System;
using System.Collections.Generic;
using RenriVo.AssistantSystem.J.JInOut;

namespace Player.Vip
{
	public class VipPointTable
	{
		public string id;
		public int grade;
		/// <summary>
		/// The total at or above which this grade is reached. For example, with 100 for grade 1 and
		/// 300 for grade 2, a total of 320 climbs to grade 2.
		/// </summary>
		public int upgradePoint;
		public int downgradePoint;
		public int deductPoint;

		public VipPointTable() { }

		public static Dictionary<string, VipPointTable> Parse(string tableName)
		{
			Table table = new Table(tableName);

			var dic = new Dictionary<string, VipPointTable>(table.rowCount);
			var idIdx = table.GetKeyIndex("id");
			var gradeIdx = table.GetKeyIndex("grade");
			var upgradePointIdx = table.GetKeyIndex("upgradePoint");
			var downgradePointIdx = table.GetKeyIndex("downgradePoint");
			var deductPointIdx = table.GetKeyIndex("deductPoint");

			//Row0은 디폴트 값.
			for (int rowIdx = 1; rowIdx < table.Rows.Count; rowIdx++)
			{
				VipPointTable vipPointTable = new VipPointTable();

				// A row whose first cell is empty is skipped; an empty cell in any other column
				// makes Convert.ToInt32 throw.
				if (table.GetValue(rowIdx, 0) == string.Empty)
					continue;

				string value = table.GetValue(rowIdx, idIdx);
				vipPointTable.id = value;
				value = table.GetValue(rowIdx, gradeIdx);
				vipPointTable.grade = Convert.ToInt32(value);
				value = table.GetValue(rowIdx, upgradePointIdx);
				vipPointTable.upgradePoint = Convert.ToInt32(value);
				value = table.GetValue(rowIdx, downgradePointIdx);
				vipPointTable.downgradePoint = Convert.ToInt32(value);
				value = table.GetValue(rowIdx, deductPointIdx);
				vipPointTable.deductPoint = Convert.ToInt32(value);

				// A repeated id makes Dictionary.Add throw.
				dic.Add(vipPointTable.id, vipPointTable);
			}

			return dic;
		}
	}
}
