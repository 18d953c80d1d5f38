/*
 * Loads wing upgrade rows into a dictionary keyed by id, one entry per row whose first cell is
 * non-empty. Each entry holds an item grade and an upgrade level with hp, speed and damage values.
 * It also holds cost fields: a stone grade and count, plus a NguiController.CostType with an
 * amount.
 */
using RenriVo.AssistantSystem.J.JInOut;
using RenriVo.GUI;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Player.Hero
{
	public class HeroWingUpgradeTable
	{
		#region PROPERTY
		public string id
		{ get; private set; }
		public int itemGrade
		{ get; private set; }
		public int upgradeLv
		{ get; private set; }
		public int hp
		{ get; private set; }
		public float speed
		{ get; private set; }
		public int damage
		{ get; private set; }
		public int costStoneGrade
		{ get; private set; }
		public int costStoneCnt
		{ get; private set; }
		public NguiController.CostType costType
		{ get; private set; }
		public int cost
		{ get; private set; }
		#endregion PROPERTY

		#region INTERFACE
		#endregion INTERFACE

		#region METHOD
		#endregion METHOD

		#region STATIC_METHOD
		public static Dictionary<string, HeroWingUpgradeTable> Parse(string tableName)
		{
			Table table = new Table(tableName);
			int rowCount = table.rowCount;
			Dictionary<string, HeroWingUpgradeTable> dictionary = new Dictionary<string, HeroWingUpgradeTable>(rowCount);

			int idIndex = table.GetKeyIndex("id");
			int itemGradeIndex = table.GetKeyIndex("itemGrade");
			int upgradeLvIndex = table.GetKeyIndex("upgradeLv");
			int hpIndex = table.GetKeyIndex("hp");
			int speedIndex = table.GetKeyIndex("speed");
			int damageIndex = table.GetKeyIndex("damage");
			int costStoneGradeIndex = table.GetKeyIndex("costStoneGrade");
			int costStoneCntIndex = table.GetKeyIndex("costStoneCnt");
			int costTypeIndex = table.GetKeyIndex("costType");
			int costIndex = table.GetKeyIndex("cost");

			for (int i = 1; i < table.Rows.Count; ++i)
			{
				if (table.GetValue(i, 0) == String.Empty)
					continue;

				HeroWingUpgradeTable info = new HeroWingUpgradeTable();
				string valueString = string.Empty;

				info.id = table.GetValue(i, idIndex);
				// Every integer column here is read with Convert.ToInt32 and no empty-cell
				// fallback, so each must hold integer text. An empty string throws a
				// FormatException and stops the parse.
				valueString = table.GetValue(i, itemGradeIndex);
				info.itemGrade = Convert.ToInt32(valueString);
				valueString = table.GetValue(i, upgradeLvIndex);
				info.upgradeLv = Convert.ToInt32(valueString);
				valueString = table.GetValue(i, hpIndex);
				info.hp = Convert.ToInt32(valueString);
				valueString = table.GetValue(i, speedIndex);
				// speed is parsed with the invariant culture, so a dot is always the decimal
				// separator.
				info.speed = Convert.ToSingle(valueString, System.Globalization.CultureInfo.InvariantCulture);
				valueString = table.GetValue(i, damageIndex);
				info.damage = Convert.ToInt32(valueString);
				valueString = table.GetValue(i, costStoneGradeIndex);
				info.costStoneGrade = Convert.ToInt32(valueString);
				valueString = table.GetValue(i, costStoneCntIndex);
				info.costStoneCnt = Convert.ToInt32(valueString);
				valueString = table.GetValue(i, costTypeIndex);
				// Only costType has a default: an empty cell gives GOLD. Otherwise the text is
				// upper-cased and trimmed before Enum.Parse, so " gold " becomes GOLD, and text
				// naming no member throws ArgumentException.
				info.costType = string.IsNullOrEmpty(valueString) ? NguiController.CostType.GOLD : (NguiController.CostType)Enum.Parse(typeof(NguiController.CostType), valueString.ToUpper().Trim());
				valueString = table.GetValue(i, costIndex);
				info.cost = Convert.ToInt32(valueString);

				// A repeated id makes Dictionary.Add throw ArgumentException.
				dictionary.Add(info.id, info);
			}
			return dictionary;
		}
		#endregion STATIC_METHOD
	}
}
