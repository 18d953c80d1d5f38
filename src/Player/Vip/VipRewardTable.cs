/*
 * Parses the VIP reward text table into one record per grade, keyed by id, holding the perks that
 * grade grants. Unlike the other VIP tables, every numeric or boolean cell left empty falls back
 * to 0 or false, so a grade can leave any perk blank. VipTable returns these records by position
 * for a grade, and VipData caches the record for the player's grade and reads its summon and
 * harvest bonuses.
 */
using System;
using System.Collections.Generic;
using RenriVo.AssistantSystem.J.JInOut;
using UnityEngine;

namespace Player.Vip
{
	public class VipRewardTable
	{
		public string id;

		public List<string> vipRewardDescList = new List<string>();
		/// <summary>
		/// Stored as a fraction, so a cell of 20 becomes 0.2f. VipData.GetHarvestBonus floors 0.2 ×
		/// 37 + 0.01 = 7.41 to 7. GetharvestRatio turns 0.2 into (int)(100 / 20) = 5, then 5 / 6 ≈
		/// 0.833.
		/// </summary>
		public float harvestBonus;
		public int dailyRevivalItemBonus;
		public string dailyExpStoneId;
		public int dailyExpStoneCount;
		public int hellGateKeyBonus;
		public bool newDailyRewardTable;
		public int battleRewardBoxDiscount;
		public int dailyMissionResetCount;
		public bool replay4x;
		/// <summary>
		/// VipData.GetSpeedUpAllowedGrade returns the first grade, counting from 1, whose record
		/// has this set, or -1 if none does.
		/// </summary>
		public bool attack2x;
		/// <summary>
		/// VipData exposes this through its own property and returns 0 when it has no cached
		/// record.
		/// </summary>
		public int normalHeroSummonCardBonus;
		/// <summary>
		/// The only long here, read with Convert.ToInt64, so it can hold values beyond int range.
		/// </summary>
		public long normalHeroSummonCooltimeReduce;
		public int shieldTimeBonus;
		public int premiumHeroSummonCountBonus;
		public int premiumWingSummonCountBonus;
		public int heroEnhanceExpBonus;
		public int multiSummonDiscount;
		public int multiSearchCostDiscount;

		public VipRewardTable() { }

		public static Dictionary<string, VipRewardTable> Parse(string tableName)
		{
			Table table = new Table(tableName);

			var dic = new Dictionary<string, VipRewardTable>(table.rowCount);
			var idIdx = table.GetKeyIndex("id");
			var harvestBonusIdx = table.GetKeyIndex("harvestBonus");
			var dailyRevivalItemBonusIdx = table.GetKeyIndex("dailyRevivalItemBonus");
			var dailyExpStoneIdIdx = table.GetKeyIndex("dailyExpStoneId");
			var dailyExpStoneCountIdx = table.GetKeyIndex("dailyExpStoneCount");
			var hellGateKeyBonusIdx = table.GetKeyIndex("hellGateKeyBonus");
			var newDailyRewardTableIdx = table.GetKeyIndex("newDailyRewardTable");
			var battleRewardBoxDiscountIdx = table.GetKeyIndex("battleRewardBoxDiscount");
			var dailyMissionResetCountIdx = table.GetKeyIndex("dailyMissionResetCount");
			var replay4xIdx = table.GetKeyIndex("replay4x");
			var attack2xIdx = table.GetKeyIndex("attack2x");
			var normalHeroSummonCardBonusIdx = table.GetKeyIndex("normalHeroSummonCardBonus");
			var normalHeroSummonCooltimeReduceIdx = table.GetKeyIndex("normalHeroSummonCooltimeReduce");
			var shieldTimeBonusIdx = table.GetKeyIndex("shieldTimeBonus");
			var premiumHeroSummonCountBonusIdx = table.GetKeyIndex("premiumHeroSummonCountBonus");
			var premiumWingSummonCountBonusIdx = table.GetKeyIndex("premiumWingSummonCountBonus");
			var heroEnhanceExpBonusIdx = table.GetKeyIndex("heroEnhanceExpBonus");
			var multiSummonDiscountIdx = table.GetKeyIndex("multiSummonDiscount");
			var multiSearchCostDiscountIdx = table.GetKeyIndex("multiSearchCostDiscount");

			//Row0은 디폴트 값.
			for (int rowIdx = 1; rowIdx < table.Rows.Count; rowIdx++)
			{
				// Checks column 0 rather than the id column; a blank row is skipped before any
				// record is built.
				if (table.GetValue(rowIdx, 0) == string.Empty)
					continue;

				VipRewardTable vipRewardTable = new VipRewardTable();

				string value = table.GetValue(rowIdx, idIdx);
				vipRewardTable.id = value;
				value = table.GetValue(rowIdx, harvestBonusIdx);
				// The cell holds a whole-number percent and 0.01f turns it into a fraction, so 15
				// becomes 0.15f. Convert.ToInt32 throws on a decimal cell such as 12.5 rather than
				// rounding it.
				vipRewardTable.harvestBonus = !string.IsNullOrEmpty(value) ? Convert.ToInt32(value) * 0.01f : 0.0f;
				value = table.GetValue(rowIdx, dailyRevivalItemBonusIdx);
				vipRewardTable.dailyRevivalItemBonus = !string.IsNullOrEmpty(value) ? Convert.ToInt32(value) : 0;
				value = table.GetValue(rowIdx, dailyExpStoneIdIdx);
				vipRewardTable.dailyExpStoneId = value;
				value = table.GetValue(rowIdx, dailyExpStoneCountIdx);
				vipRewardTable.dailyExpStoneCount = !string.IsNullOrEmpty(value) ? Convert.ToInt32(value) : 0;
				value = table.GetValue(rowIdx, hellGateKeyBonusIdx);
				vipRewardTable.hellGateKeyBonus = !string.IsNullOrEmpty(value) ? Convert.ToInt32(value) : 0;
				value = table.GetValue(rowIdx, newDailyRewardTableIdx);
				// Convert.ToBoolean accepts only True or False in any letter case, with
				// surrounding spaces allowed; other text, such as 1, throws.
				vipRewardTable.newDailyRewardTable = !string.IsNullOrEmpty(value) ? Convert.ToBoolean(value) : false;
				value = table.GetValue(rowIdx, battleRewardBoxDiscountIdx);
				vipRewardTable.battleRewardBoxDiscount = !string.IsNullOrEmpty(value) ? Convert.ToInt32(value) : 0;
				value = table.GetValue(rowIdx, dailyMissionResetCountIdx);
				vipRewardTable.dailyMissionResetCount = !string.IsNullOrEmpty(value) ? Convert.ToInt32(value) : 0;
				value = table.GetValue(rowIdx, replay4xIdx);
				vipRewardTable.replay4x = !string.IsNullOrEmpty(value) ? Convert.ToBoolean(value) : false;
				value = table.GetValue(rowIdx, attack2xIdx);
				vipRewardTable.attack2x = !string.IsNullOrEmpty(value) ? Convert.ToBoolean(value) : false;
				value = table.GetValue(rowIdx, normalHeroSummonCardBonusIdx);
				vipRewardTable.normalHeroSummonCardBonus = !string.IsNullOrEmpty(value) ? Convert.ToInt32(value) : 0;
				value = table.GetValue(rowIdx, normalHeroSummonCooltimeReduceIdx);
				vipRewardTable.normalHeroSummonCooltimeReduce = !string.IsNullOrEmpty(value) ? Convert.ToInt64(value) : 0;
				value = table.GetValue(rowIdx, shieldTimeBonusIdx);
				vipRewardTable.shieldTimeBonus = !string.IsNullOrEmpty(value) ? Convert.ToInt32(value) : 0;
				value = table.GetValue(rowIdx, premiumHeroSummonCountBonusIdx);
				vipRewardTable.premiumHeroSummonCountBonus = !string.IsNullOrEmpty(value) ? Convert.ToInt32(value) : 0;
				value = table.GetValue(rowIdx, premiumWingSummonCountBonusIdx);
				vipRewardTable.premiumWingSummonCountBonus = !string.IsNullOrEmpty(value) ? Convert.ToInt32(value) : 0;
				value = table.GetValue(rowIdx, heroEnhanceExpBonusIdx);
				vipRewardTable.heroEnhanceExpBonus = !string.IsNullOrEmpty(value) ? Convert.ToInt32(value) : 0;
				value = table.GetValue(rowIdx, multiSummonDiscountIdx);
				vipRewardTable.multiSummonDiscount = !string.IsNullOrEmpty(value) ? Convert.ToInt32(value) : 0;
				value = table.GetValue(rowIdx, multiSearchCostDiscountIdx);
				vipRewardTable.multiSearchCostDiscount = !string.IsNullOrEmpty(value) ? Convert.ToInt32(value) : 0;

				// A repeated id makes Add throw. VipTable.GetVipRewardTable takes the (grade −
				// 1)th entry in Values order, so row order decides which grade each record serves.
				dic.Add(vipRewardTable.id, vipRewardTable);
			}

			return dic;
		}
	}
}
