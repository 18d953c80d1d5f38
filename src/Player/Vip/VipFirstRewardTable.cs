/*
 * Parses the VIP first-reward text table into records keyed by their id column. Each record holds
 * a point amount, four id/count pairs for reward items, and an inbox title and message. Row 0 is
 * skipped as the default row, and so is any row whose first cell is empty. VipTable finds these
 * records by their position in the returned dictionary rather than by id, so row order decides
 * which grade each record serves.
 */
using System;
using System.Collections.Generic;
using RenriVo.AssistantSystem.J.JInOut;

namespace Player.Vip
{
	public class VipFirstRewardTable
	{
		public string id;
		/// <summary>
		/// Points added to the VIP total when this grade is first reached; VipData.AddVipPoint adds
		/// it to both the running total and vipPointAdded.
		/// </summary>
		public int point;

		public string heroVoucherId;
		public int heroVoucherCount;

		public string heroWeaponId;
		public int heroWeaponCount;

		public string expStoneId;
		public int expStoneCount;

		public string bgQcId;
		public int bgQcCount;

		public string inboxTitle;
		public string inboxMsg;

		public VipFirstRewardTable() { }

		public static Dictionary<string, VipFirstRewardTable> Parse(string tableName)
		{
			Table table = new Table(tableName);

			var dic = new Dictionary<string, VipFirstRewardTable>(table.rowCount);
			var idIdx = table.GetKeyIndex("id");
			var pointIdx = table.GetKeyIndex("point");

			var heroVoucherIdIdx = table.GetKeyIndex("heroVoucherId");
			var heroVoucherCountIdx = table.GetKeyIndex("heroVoucherCount");

			var heroWeaponIdIdx = table.GetKeyIndex("heroWeaponId");
			var heroWeaponCountIdx = table.GetKeyIndex("heroWeaponCount");

			var expStoneIdIdx = table.GetKeyIndex("expStoneId");
			var expStoneCountIdx = table.GetKeyIndex("expStoneCount");

			var bgQcIdIdx = table.GetKeyIndex("bgQcId");
			var bgQcCountIdx = table.GetKeyIndex("bgQcCount");

			var inboxTitleIdx = table.GetKeyIndex("inboxTitle");
			var inboxMsgIdx = table.GetKeyIndex("inboxMsg");

			//Row0은 디폴트 값.
			for (int rowIdx = 1; rowIdx < table.Rows.Count; rowIdx++)
			{
				VipFirstRewardTable vipFirstRewardTable = new VipFirstRewardTable();

				// Checks column 0, not the id column, to decide whether the row is blank.
				if (table.GetValue(rowIdx, 0) == string.Empty)
					continue;

				vipFirstRewardTable.id = table.GetValue(rowIdx, idIdx);
				// Counts have no empty-cell fallback here, unlike VipRewardTable: Convert.ToInt32
				// throws FormatException on an empty or non-numeric cell.
				vipFirstRewardTable.point = Convert.ToInt32(table.GetValue(rowIdx, pointIdx));

				vipFirstRewardTable.heroVoucherId = table.GetValue(rowIdx, heroVoucherIdIdx);
				vipFirstRewardTable.heroVoucherCount = Convert.ToInt32(table.GetValue(rowIdx, heroVoucherCountIdx));

				vipFirstRewardTable.heroWeaponId = table.GetValue(rowIdx, heroWeaponIdIdx);
				vipFirstRewardTable.heroWeaponCount = Convert.ToInt32(table.GetValue(rowIdx, heroWeaponCountIdx));

				vipFirstRewardTable.expStoneId = table.GetValue(rowIdx, expStoneIdIdx);
				vipFirstRewardTable.expStoneCount = Convert.ToInt32(table.GetValue(rowIdx, expStoneCountIdx));

				vipFirstRewardTable.bgQcId = table.GetValue(rowIdx, bgQcIdIdx);
				vipFirstRewardTable.bgQcCount = Convert.ToInt32(table.GetValue(rowIdx, bgQcCountIdx));

				vipFirstRewardTable.inboxTitle = table.GetValue(rowIdx, inboxTitleIdx);
				vipFirstRewardTable.inboxMsg = table.GetValue(rowIdx, inboxMsgIdx);

				// A repeated id makes Dictionary.Add throw.
				dic.Add(vipFirstRewardTable.id, vipFirstRewardTable);
			}

			return dic;
		}
	}
}
