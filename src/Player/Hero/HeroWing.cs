/*
 * Holds the rules and server calls for wing equipment: which items are wings and which heroes can
 * wear them, what summoning a wing and rerolling its stats cost, and how its three stats are read,
 * written, graded and shown. Stats are selected through the StatFlag bit set, which maps to the
 * equipment object's damage, HP and speed fields and to table names. Costs start from HeroTable or
 * config values and are lowered by a discount event, found by scanning active hero events against
 * server time. Summon and stat-change requests go through NetworkManager, and the response
 * handlers deduct gems locally and pass results to the caller's callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RenriVo;
using RenriVo.AssistantSystem.J;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Windows;
using RenriVo.Manager;
using LocalizationSystem;
using Player.Inventory;
using Player.Vip;
using UnityEngine;

namespace Player.Hero
{
	public class HeroWing
	{
		/// <summary>
		/// The bit values allow combinations, as GetStatFlags builds them; the per-stat helpers
		/// match only single flags.
		/// </summary>
		[Flags]
		public enum StatFlag
		{
			None = 0,
			Damage = 1,
			Hp = 2,
			MoveSpeed = 4,
		}

		/// <summary>
		/// A plain substring test on the item id, so any id containing "wing_" counts as a wing.
		/// </summary>
		public static bool IsWing(string equipProductTableId)
		{
			return equipProductTableId.Contains("wing_");
		}
		
		public static bool IsWing(InventoryItem inventoryItem)
		{
			return IsWing(inventoryItem.productTableId);
		}

		public static bool IsEquipable(string equipProductTableId, HeroProductTable heroProductTable)
		{
			if (!IsWing(equipProductTableId)) {
				return false;
			}

			// "_all" fits every hero; otherwise the body tag in the item id must also appear in
			// the hero type. Since "_woman" contains "_man", the "_man" check excludes "_woman" on
			// both sides.
			if (equipProductTableId.Contains("_all") ||
				(equipProductTableId.Contains("_man") && !equipProductTableId.Contains("_woman") &&
					heroProductTable.heroType.Contains("_man") && !heroProductTable.heroType.Contains("_woman")) ||
				(equipProductTableId.Contains("_woman") && heroProductTable.heroType.Contains("_woman")) ||
				(equipProductTableId.Contains("_giant") && heroProductTable.heroType.Contains("_giant")) ||
				(equipProductTableId.Contains("_dragon") && heroProductTable.heroType.Contains("_dragon"))) {
				return true;
			}

			return false;
		}
		
		public static bool IsEquipable(InventoryItem inventoryItem, HeroProductTable heroProductTable)
		{
			return IsEquipable(inventoryItem.productTableId, heroProductTable);
		}

		/// <summary>
		/// Returns the gem price of one premium summon. repeatCount is 0 unless an active VIP grade
		/// grants a bonus, in which case it is bonus + 1. The chosen row is the smallest-count row
		/// whose count is at least repeatCount, or the last row if none is large enough.
		/// </summary>
		public static int GetSummonCost()
		{
			PlayerData playerData = RenriVo.Controller.Main.instance.myPlayerDataManager.playerData;
			
			VipRewardTable vipRewardTable = VipTable.instance.GetVipRewardTable(playerData.vipData.grade);
			int repeatCount = 0;
			if (playerData.vipData.isVipEffectOn && vipRewardTable != null && 0 < vipRewardTable.premiumWingSummonCountBonus) {
				repeatCount = vipRewardTable.premiumWingSummonCountBonus + 1;
			}
			
			int gemCost = 0;
			List<HeroWingPremiumSummonCostTable> tables = HeroTable.instance.heroWingPremiumSummonCostTables.Values.ToList();
			// Sorting ascending by count is what makes the first match the smallest row that
			// covers repeatCount.
			tables.Sort((HeroWingPremiumSummonCostTable cmp1, HeroWingPremiumSummonCostTable cmp2) => { return cmp1.count.CompareTo(cmp2.count); });
			HeroWingPremiumSummonCostTable table = null;
			for (int i = 0; i < tables.Count; ++i) {
				HeroWingPremiumSummonCostTable curTable = tables[i];
				// Example: with counts 1, 5 and 10, a bonus of 2 gives repeatCount 3 and picks the
				// count-5 row. A bonus of 12 gives 13, no row matches, and the count-10 row set on
				// each miss remains.
				if (repeatCount <= curTable.count) {
					table = curTable;
					break;
				}
				// 10회까지 다 했으면 10회에 해당하는 가격으로 추측해야함.
				table = tables[tables.Count - 1];
			}
			
			// An empty table yields a cost of 0.
			if (table != null) {
				gemCost = table.gemCost;

				// 이벤트
				string eventId;
				int discountRate;
				if (GetSummonEventInfo(out eventId, out discountRate)) {
					gemCost = EventManager.instance.CalcDiscountedValue(gemCost, discountRate);
				}
			}
			
			return gemCost;
		}

		/// <summary>
		/// Returns the config gem price for a stat reroll, reduced when a stat-change discount
		/// event is active.
		/// </summary>
		public static int GetStatChangeCost()
		{
			int cost = RenriVo.Base.ConfigDataTable.instance.changeWingAbilityGem;
			
			// 이벤트
			string id;
			int discountRate;
			if (GetChangeStatEventInfo(out id, out discountRate)) {
				cost = EventManager.instance.CalcDiscountedValue(cost, discountRate);
			}
			
			return cost;
		}

		/// <summary>
		/// Refuses with a message when the inventory is full. Otherwise it sends the request with
		/// the active summon event id, which is empty when there is none, and returns true for a
		/// sent request, not a finished summon.
		/// </summary>
		public static bool RequestSummon(System.Action<InventoryItem> callback)
		{
			if (RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.inventoryData.isFull) {
				RenriVo.GUI.NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.Popup_InsufficientSpaceForEquipmentReward_Title), 5);
				return false;
			}
			
			string eventId;
			int discountRate;
			GetSummonEventInfo(out eventId, out discountRate);
			
			NetworkManager.instance.RequestSummonWing(eventId, (ServerErrorType errorType, Dictionary<string, object> dic) => {
				ResponseSummonWing(errorType, dic, callback);
			});
			return true;
		}
		
		/// <summary>
		/// Sends the equipment's product id, the active discount event id and the chosen stats. The
		/// result comes back through callback via ResponseChangeWingStat, and true only means the
		/// request was sent.
		/// </summary>
		public static bool RequestChangeWingStat(HeroEquipmentObject equipmentObject, StatFlag statFlag, string heroId, string invenId, System.Action<int, float> callback)
		{
			string id;
			int discountRate;
			GetChangeStatEventInfo(out id, out discountRate);
			
			NetworkManager.instance.RequestWingStatChange(equipmentObject.heroEquipmentProductTable.id, id, statFlag, heroId, invenId, (ServerErrorType errorType, Dictionary<string, object> dic) => {
				ResponseChangeWingStat(errorType, dic, callback);
			});
			return true;
		}
		
		/// <summary>
		/// Sets one bit for each stat with a positive value; for example, damage 10, HP 0 and speed
		/// 0.5 give Damage | MoveSpeed.
		/// </summary>
		public static StatFlag GetStatFlags(HeroEquipmentObject equipmentObject)
		{
			StatFlag statFlags = StatFlag.None;
			
			if (0 < equipmentObject.wingDamage) {
				statFlags |= StatFlag.Damage;
			}
			if (0 < equipmentObject.wingHp) {
				statFlags |= StatFlag.Hp;
			}
			if (0f < equipmentObject.wingSpeed) {
				statFlags |= StatFlag.MoveSpeed;
			}
			
			return statFlags;
		}

		/// <summary>
		/// Only single flags match; None or combined flags return 0.
		/// </summary>
		public static float GetStatBaseValue(HeroEquipmentObject equipmentObject, StatFlag statFlag)
		{
			switch (statFlag) {
				case StatFlag.Damage: return equipmentObject.wingDamageBase;
				case StatFlag.Hp: return equipmentObject.wingHpBase;
				case StatFlag.MoveSpeed: return equipmentObject.wingSpeedBase;
			}
			
			return 0f;
		}
		
		public static float GetStatValue(HeroEquipmentObject equipmentObject, StatFlag statFlag)
		{
			switch (statFlag) {
				case StatFlag.Damage: return equipmentObject.wingDamage;
				case StatFlag.Hp: return equipmentObject.wingHp;
				case StatFlag.MoveSpeed: return equipmentObject.wingSpeed;
			}
			
			return 0f;
		}
		
		/// <summary>
		/// Damage and HP bases are ints, so the value is truncated: 12.9 is stored as 12. Flags
		/// that are not single change nothing.
		/// </summary>
		public static void SetStatBaseValue(HeroEquipmentObject equipmentObject, StatFlag statFlag, float value)
		{
			switch (statFlag) {
				case StatFlag.Damage: equipmentObject.wingDamageBase = (int)value; break;
				case StatFlag.Hp: equipmentObject.wingHpBase = (int)value; break;
				case StatFlag.MoveSpeed: equipmentObject.wingSpeedBase = value; break;
			}
		}
		
		/// <summary>
		/// The cap for a stat is the table's base maximum plus the bonus from the upgrade row for
		/// this grade and level. The base lookup runs before the switch, so the flag must be a key
		/// of wingStatToMaxValue.
		/// </summary>
		public static float GetStatMaxValue(StatFlag statFlag, int wingGrade, int upgradeLevel)
		{
			float statMaxValue = HeroTable.instance.wingStatToMaxValue[statFlag];
			switch (statFlag) {
				case StatFlag.Damage: return statMaxValue + HeroTable.instance.GetHeroWingUpgradeTable(wingGrade, upgradeLevel).damage;
				case StatFlag.Hp: return statMaxValue + HeroTable.instance.GetHeroWingUpgradeTable(wingGrade, upgradeLevel).hp;
				case StatFlag.MoveSpeed: return statMaxValue + HeroTable.instance.GetHeroWingUpgradeTable(wingGrade, upgradeLevel).speed;
			}
			
			return 0f;
		}
		
		/// <summary>
		/// Builds one localized line per positive stat; Trim drops the final line break, and a wing
		/// with no stats gives an empty string.
		/// </summary>
		public static string GetLocalizedStatText(HeroEquipmentObject equipmentObject)
		{
			if (equipmentObject == null) {
				return string.Empty;
			}
			
			StringBuilder statText = new StringBuilder();
			
			if (0 < equipmentObject.wingDamage) {
				statText.AppendLine(string.Format(LocalizationTable.instance.GetString(LocalizationType.Item_DmgIncrease), equipmentObject.wingDamage));
			}
			if (0 < equipmentObject.wingHp) {
				statText.AppendLine(string.Format(LocalizationTable.instance.GetString(LocalizationType.Item_HpIncrease), equipmentObject.wingHp));
			}
			if (0f < equipmentObject.wingSpeed) {
				statText.AppendLine(string.Format(LocalizationTable.instance.GetString(LocalizationType.Item_MoveIncrease), equipmentObject.wingSpeed));
			}

			return statText.ToString().Trim();
		}
		
		public static string GetLocalizedStatTitle(StatFlag statFlag)
		{
			switch (statFlag) {
				case StatFlag.Damage: return LocalizationTable.instance.GetString(LocalizationType.Tooltip_GuildTroopBuff_DMG);
				case StatFlag.Hp: return LocalizationTable.instance.GetString(LocalizationType.Tooltip_GuildTroopBuff_HP);
				case StatFlag.MoveSpeed: return LocalizationTable.instance.GetString(LocalizationType.Tooltip_GuildTroopBuff_MVSPD);
			}
			
			return string.Empty;
		}
		
		/// <summary>
		/// Inverse of GetStatFlagOnTable for the table's stat names; unknown input gives an empty
		/// string here or None there.
		/// </summary>
		public static string GetStatNameOnTable(StatFlag statFlag)
		{
			switch (statFlag) {
				case StatFlag.Damage: return "DAMAGE";
				case StatFlag.Hp: return "HP";
				case StatFlag.MoveSpeed: return "SPEED";
			}
			
			return string.Empty;
		}

		public static StatFlag GetStatFlagOnTable(string name)
		{
			switch (name) {
				case "DAMAGE": return StatFlag.Damage;
				case "HP": return StatFlag.Hp;
				case "SPEED": return StatFlag.MoveSpeed;
			}
			
			return StatFlag.None;
		}

		/// <summary>
		/// Adds the wing's stats onto running totals, so the caller must start them at the hero's
		/// other values or at zero.
		/// </summary>
		public static void ApplyStatToVariables(HeroEquipmentObject equipmentObject, ref int damage, ref int hp, ref float speed)
		{
			damage += equipmentObject.wingDamage;
			hp += equipmentObject.wingHp;
			speed += equipmentObject.wingSpeed;
		}
		
		/// <summary>
		/// The grade is the number of positive stats, from 0 to 3.
		/// </summary>
		public static int GetGrade(HeroEquipmentObject equipmentObject)
		{
			int grade = 0;
			
			if (0 < equipmentObject.wingDamage) {
				++grade;
			}
			if (0 < equipmentObject.wingHp) {
				++grade;
			}
			if (0f < equipmentObject.wingSpeed) {
				++grade;
			}
			
			return grade;
		}
		
		/// <summary>
		/// A grade of 0 shares the lowest sprite with grade 1.
		/// </summary>
		public static string GetGradeSpriteName(HeroEquipmentObject equipmentObject)
		{
			switch (GetGrade(equipmentObject)) {
				case 1: return "TicketBaseBig_Bad";
				case 2: return "TicketBaseBig_Good";
				case 3: return "TicketBaseBig_Best";
			}
			
			return "TicketBaseBig_Bad";
		}

		public static void PushChangeAbilityWindow(HeroEquipmentObject wingEquipmentObject, string heroId, string invenId)
		{
			HeroWingChangeAbilityWindow.InitArguments args = new HeroWingChangeAbilityWindow.InitArguments();
			
			args.selectedEquipmentObject = wingEquipmentObject;
			args.heroId = heroId;
			args.InvenId = invenId;
			
			WindowManager.instance.PushWindow<HeroWingChangeAbilityWindow>(args, true);
		}
		
		/// <summary>
		/// Updates the local flag before sending, and no callback is passed, so the local value is
		/// kept as set here.
		/// </summary>
		public static void RequestActionLogWingVisible(string heroId, bool isVisible)
		{
			HeroObject heroObject = RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.heroData.GetHeroObjectByHeroID(heroId);
			heroObject.isWingVisible = isVisible;
			NetworkManager.instance.RequestActionLogWingVisible(heroId, isVisible);
		}

		/// <summary>
		/// The Is* helpers report only whether the matching event is active and discard its id and
		/// rate.
		/// </summary>
		public static bool IsSummonEvent()
		{
			string tempStr;
			int tempInt;
			return GetSummonEventInfo(out tempStr, out tempInt);
		}

		public static bool IsSummonProbabilityEvent()
		{
			string tempStr;
			int tempInt;
			return GetSummonProbabilityEventInfo(out tempStr, out tempInt);
		}
		
		public static bool IsStatChangeEvent()
		{
			string tempStr;
			int tempInt;
			return GetChangeStatEventInfo(out tempStr, out tempInt);
		}

		/// <summary>
		/// Returns the first hero event of the wing-summon discount type whose start is before, and
		/// whose end is after, the current server time. If there is none, the outputs are empty and
		/// 0. Among several active events, the dictionary's enumeration order decides which one is
		/// returned.
		/// </summary>
		public static bool GetSummonEventInfo(out string id, out int discountRate)
		{
			foreach (KeyValuePair<string, RenriVo.Base.Event.BaseEvent> iter in EventManager.instance.heroEvent) {
				if (iter.Value.startTime < JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() &&
					iter.Value.endTime > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() &&
					iter.Value.eventType == RenriVo.Base.Event.BaseEvent.EventType.DISCOUNT_WINGSUMMONPRICE) {
					id = iter.Value.id;
					discountRate = (iter.Value as RenriVo.Base.Event.DiscountWingSummon).rate;
					return true;
				}
			}
			
			id = string.Empty;
			discountRate = 0;
			return false;
		}

		/// <summary>
		/// Runs the same scan for the summon-probability event type and gives its rate.
		/// </summary>
		public static bool GetSummonProbabilityEventInfo(out string id, out int probabilityRate)
		{
			foreach (KeyValuePair<string, RenriVo.Base.Event.BaseEvent> iter in EventManager.instance.heroEvent) {
				if (iter.Value.startTime < JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() &&
					iter.Value.endTime > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() &&
					iter.Value.eventType == RenriVo.Base.Event.BaseEvent.EventType.PROBABILITY_WINGSUMMON) {
					id = iter.Value.id;
					probabilityRate = (iter.Value as RenriVo.Base.Event.ProbabilitySummonWing).rate;
					return true;
				}
			}
			
			id = string.Empty;
			probabilityRate = 0;
			return false;
		}
		
		/// <summary>
		/// Runs the same scan for the stat-change discount type used by GetStatChangeCost and
		/// RequestChangeWingStat.
		/// </summary>
		public static bool GetChangeStatEventInfo(out string id, out int discountRate)
		{
			foreach (KeyValuePair<string, RenriVo.Base.Event.BaseEvent> iter in EventManager.instance.heroEvent) {
				if (iter.Value.startTime < JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() &&
					iter.Value.endTime > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() &&
					iter.Value.eventType == RenriVo.Base.Event.BaseEvent.EventType.DISCOUNT_ITEMSTATCHANGE) {
					id = iter.Value.id;
					discountRate = (iter.Value as RenriVo.Base.Event.DiscountWingChangeAbility).rate;
					return true;
				}
			}
			
			id = string.Empty;
			discountRate = 0;
			return false;
		}

		/// <summary>
		/// On success, adds the returned wing to the inventory and deducts the server-reported gem
		/// cost locally. The summon is tracked only when both a cost and an item came back.
		/// </summary>
		private static void ResponseSummonWing(ServerErrorType errorType, Dictionary<string, object> dicData, System.Action<InventoryItem> summonCallback) 
		{
			if (errorType != ServerErrorType.SUCCESS) {
				return;
			}
			
			int gemCost = 0;
			InventoryItem inventoryItem = null;
			if (dicData != null) {
				// 기본 인벤에 아이템 추가
				if (dicData.ContainsKey("wing_item")) {
					inventoryItem = new InventoryItem();
					inventoryItem.Deserialize(dicData["wing_item"] as Dictionary<string, object>);
					RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.inventoryData.AddItem(inventoryItem);
				}

				// 쓴 보석 처리
				if (dicData.ContainsKey("gem_cost")) {
					gemCost = System.Convert.ToInt32(dicData["gem_cost"]);
				}
			}
			
			if (0 < gemCost) {
				RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.basicData.UseGem(gemCost);
				
				if (inventoryItem != null) {
					FiveRocksManager.instance.TrackSummonWing(GetGrade(inventoryItem.heroEquipmentObject), RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.basicData.level, gemCost);
				}
			}
			
			// The achievement counts every successful response, even one that returned no item.
			RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.achievementData.AccumulateAchievementTargetCount("count_summonWing", 1);

			// The callback gets null when no wing item was returned; the progress dialog is hidden
			// after the callback runs.
			if (summonCallback != null) {
				summonCallback(inventoryItem);
			}
			
			RenriVo.GUI.NguiController.instance.HideProgressDialog(false);
		}
		
		/// <summary>
		/// Hides the progress dialog before anything else. A failure reports (-1, -1f); a success
		/// reports (gemCost, new stat value), each 0 when its key is missing.
		/// </summary>
		private static void ResponseChangeWingStat(ServerErrorType errorType, Dictionary<string, object> dicData, System.Action<int, float> changeWingStatCallback) 
		{
			RenriVo.GUI.NguiController.instance.HideProgressDialog(false);
			
			if (errorType != ServerErrorType.SUCCESS) {
				if (changeWingStatCallback != null) {
					changeWingStatCallback(-1, -1f);
				}
				return;
			}
			
			float changedStatValue = 0f;
			int gemCost = 0;
			if (dicData != null) {
				// 착용한 아이템의 스탯 변경
				if (dicData.ContainsKey("change_val")) {
					changedStatValue = System.Convert.ToSingle(dicData["change_val"]);
				}
				
				// 쓴 보석 처리
				if (dicData.ContainsKey("cost_gem")) {
					gemCost = System.Convert.ToInt32(dicData["cost_gem"]);
				}
			}
			
			// Only gems are deducted here; the new stat value is passed to the callback and is not
			// written to the equipment.
			if (0 < gemCost) {
				RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.basicData.UseGem(gemCost);
			}

			if (changeWingStatCallback != null) {
				changeWingStatCallback(gemCost, changedStatValue);
			}
		}
	}
}
