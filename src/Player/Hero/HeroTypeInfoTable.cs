/*
 * Turns a hero type text table into a dictionary of per-hero definitions keyed by heroType. Parse
 * resolves every column index once by header key, then walks the rows from index 1, skipping any
 * whose first cell is empty. It fills one entry per row with numbers, flags, an enum category and
 * several lists of equipment, skill and comment ids. Optional cells fall back to defaults such as
 * 0, false, an empty string or null. Multi-column groups are compacted into lists that keep only
 * the non-empty cells.
 */
using System.Collections.Generic;
using UnityEngine;
using RenriVo.AssistantSystem.J.JInOut;
using System;

namespace Player.Hero
{
	public class HeroTypeInfoTable
	{
		#region PROPERTY
		public string heroType
		{ get; private set; }
		public HeroCategory heroCategory
		{ get; private set; }
		public int grade
		{ get; private set; }
		public int gender
		{ get; private set; }
		public bool isEpicHero
		{ get; private set; }
		public bool isJoker
		{ get; private set; }
		public bool transcendable
		{ get; private set; }
		public int portalEnergy
		{ get; private set; }
		/// <summary>
		/// produceCoolTime is the only float field, and it is 0.0f when its cell is empty.
		/// </summary>
		public float produceCoolTime
		{ get; private set; }
		/// <summary>
		/// Each list field is created with its instance, so every entry owns separate lists and
		/// Parse only appends to them.
		/// </summary>
		public List<string> heroCommentList = new List<string>();
		/// <summary>
		/// heroEquipmentList1 to 4 each gather up to three cells, from the equipment{n}_grade1 to
		/// grade3 columns with the same n, in grade order.
		/// </summary>
		public List<string> heroEquipmentList1 = new List<string>();
		public List<string> heroEquipmentList2 = new List<string>();
		public List<string> heroEquipmentList3 = new List<string>();
		public List<string> heroEquipmentList4 = new List<string>();
		public List<HeroEquipSlotType> heroEquipSlotTypeList = new List<HeroEquipSlotType>();
		public string evolveHero
		{ get; private set; }
		public List<string> passiveSkillList = new List<string>();
		public List<string> activeSkillList = new List<string>();
		/// <summary>
		/// defenseSkill and the four audio id fields have no else branch in Parse, so they stay
		/// null when their cell is empty.
		/// </summary>
		public string defenseSkill;
		public int heroCombineTime; // 조합 시간
		public string commentAudioId;
		public string deployAudioId;
		public string deathAudioId;
		public string skillVoiceAudioId;
		#endregion PROPERTY

		#region INTERFACE
		#endregion INTERFACE

		#region METHOD
		#endregion METHOD

		#region STATIC_METHOD
		public static Dictionary<string, HeroTypeInfoTable> Parse(string tableName)
		{
			Table table = new Table(tableName);
			// rowCount only presizes the dictionary; the loop bound is table.Rows.Count.
			int rowCount = table.rowCount;
			Dictionary<string, HeroTypeInfoTable> dictionary = new Dictionary<string, HeroTypeInfoTable>(rowCount);

			// Column indexes are looked up once here, before the loop, so each row costs only
			// GetValue calls.
			int heroTypeIndex = table.GetKeyIndex("heroType");
			int heroCategoryIndex = table.GetKeyIndex("heroCategory");
			int gradeIndex = table.GetKeyIndex("grade");
			int genderIndex = table.GetKeyIndex("gender");
			int isEpicHeroIndex = table.GetKeyIndex("isEpicHero");
			int isJokerIndex = table.GetKeyIndex("isJoker");
			int transcendableIndex = table.GetKeyIndex("transcendable");
			int heroPortalEnergyIndex = table.GetKeyIndex("heroPortalEnergy");
			int produceCoolTimeIndex = table.GetKeyIndex("produceCoolTime");
			int heroCommentIndex = table.GetKeyIndex("hero_comment");
			int evolveHeroIndex = table.GetKeyIndex("evolveHero");
			int equipment1_1Index = table.GetKeyIndex("equipment1_grade1");
			int equipment1_2Index = table.GetKeyIndex("equipment1_grade2");
			int equipment1_3Index = table.GetKeyIndex("equipment1_grade3");
			int equipment2_1Index = table.GetKeyIndex("equipment2_grade1");
			int equipment2_2Index = table.GetKeyIndex("equipment2_grade2");
			int equipment2_3Index = table.GetKeyIndex("equipment2_grade3");
			int equipment3_1Index = table.GetKeyIndex("equipment3_grade1");
			int equipment3_2Index = table.GetKeyIndex("equipment3_grade2");
			int equipment3_3Index = table.GetKeyIndex("equipment3_grade3");
			int equipment4_1Index = table.GetKeyIndex("equipment4_grade1");
			int equipment4_2Index = table.GetKeyIndex("equipment4_grade2");
			int equipment4_3Index = table.GetKeyIndex("equipment4_grade3");
			int passiveSkill1Index = table.GetKeyIndex("passiveSkill1");
			int passiveSkill2Index = table.GetKeyIndex("passiveSkill2");
			int activeSkill1Index = table.GetKeyIndex("activeSkill1");
			int activeSkill2Index = table.GetKeyIndex("activeSkill2");
			int activeSkill3Index = table.GetKeyIndex("activeSkill3");
			int activeSkill4Index = table.GetKeyIndex("activeSkill4");
			int activeSkill5Index = table.GetKeyIndex("activeSkill5");
			int activeSkill6Index = table.GetKeyIndex("activeSkill6");
			int activeSkill7Index = table.GetKeyIndex("activeSkill7");
			int activeSkill8Index = table.GetKeyIndex("activeSkill8");
			int defenseSkillIndex = table.GetKeyIndex("defenseSkill");
			int combineTimeIndex = table.GetKeyIndex("combineTime");
			int commentAudioIdIndex = table.GetKeyIndex("commentAudioId");
			int deployAudioIdIndex = table.GetKeyIndex("deployAudioId");
			int deathAudioIdIndex = table.GetKeyIndex("deathAudioId");
			int skillVoiceAudioIdIndex = table.GetKeyIndex("skillVoiceAudioId");

			for (int i = 1; i < table.Rows.Count; ++i)
			{
				HeroTypeInfoTable info = new HeroTypeInfoTable();
				// A row whose first column is empty produces no entry.
				if (table.GetValue(i, 0) == String.Empty)
					continue;

				string valueString = string.Empty;

				// heroType is taken as read, with no empty check, and later becomes the dictionary
				// key.
				info.heroType = table.GetValue(i, heroTypeIndex);
				valueString = table.GetValue(i, heroCategoryIndex);
				// The category text is upper-cased before Enum.Parse, so "melee" and "MELEE" match
				// the same member; an empty cell gives NORMAL and unknown text throws.
				info.heroCategory = !string.IsNullOrEmpty(valueString) ? (HeroCategory)Enum.Parse(typeof(HeroCategory), valueString.ToUpper()) : HeroCategory.NORMAL;
				// grade and gender have no empty-cell fallback. Convert.ToInt32 throws a
				// FormatException on an empty string or non-numeric text, so both columns must be
				// filled for every kept row.
				info.grade = Convert.ToInt32(table.GetValue(i, gradeIndex));
				info.gender = Convert.ToInt32(table.GetValue(i, genderIndex));
				valueString = table.GetValue(i, isEpicHeroIndex);
				// A flag is true only when the cell reads "T" in either case. "TRUE", "1" or an
				// empty cell all give false, and the same rule applies to isJoker and
				// transcendable.
				info.isEpicHero = !string.IsNullOrEmpty(valueString) ? (valueString.ToUpper().Equals("T") ? true : false) : false;
				valueString = table.GetValue(i, isJokerIndex);
				info.isJoker = !string.IsNullOrEmpty(valueString) ? (valueString.ToUpper().Equals("T") ? true : false) : false;
				valueString = table.GetValue(i, transcendableIndex);
				info.transcendable = !string.IsNullOrEmpty(valueString) ? (valueString.ToUpper().Equals("T") ? true : false) : false;
				valueString = table.GetValue(i, heroPortalEnergyIndex);
				// portalEnergy is read from the heroPortalEnergy column, and an empty cell gives
				// 0.
				info.portalEnergy = !string.IsNullOrEmpty(valueString) ? Convert.ToInt32(valueString) : 0;
				valueString = table.GetValue(i, produceCoolTimeIndex);
				// The cool time is read with Convert.ToSingle using the invariant culture's
				// decimal separator.
				info.produceCoolTime = !string.IsNullOrEmpty(valueString) ? Convert.ToSingle(valueString, System.Globalization.CultureInfo.InvariantCulture) : 0.0f;
				valueString = table.GetValue(i, heroCommentIndex);
				// The comment column is a single cell, so Parse adds at most one comment to
				// heroCommentList.
				if (!string.IsNullOrEmpty(valueString))
					info.heroCommentList.Add(valueString);
				// evolveHero is set on both branches, so after Parse it is never null: an empty
				// cell yields string.Empty.
				valueString = table.GetValue(i, evolveHeroIndex);
				if (!string.IsNullOrEmpty(valueString))
					info.evolveHero = valueString;
				else
					info.evolveHero = string.Empty;

				// Empty cells are skipped rather than added, so list position does not equal
				// grade. With grade1 empty and grade2 holding "X", heroEquipmentList1 holds only
				// "X", at index 0.
				valueString = table.GetValue(i, equipment1_1Index);
				if (!string.IsNullOrEmpty(valueString))
					info.heroEquipmentList1.Add(valueString);
				valueString = table.GetValue(i, equipment1_2Index);
				if (!string.IsNullOrEmpty(valueString))
					info.heroEquipmentList1.Add(valueString);
				valueString = table.GetValue(i, equipment1_3Index);
				if (!string.IsNullOrEmpty(valueString))
					info.heroEquipmentList1.Add(valueString);

				valueString = table.GetValue(i, equipment2_1Index);
				if (!string.IsNullOrEmpty(valueString))
					info.heroEquipmentList2.Add(valueString);
				valueString = table.GetValue(i, equipment2_2Index);
				if (!string.IsNullOrEmpty(valueString))
					info.heroEquipmentList2.Add(valueString);
				valueString = table.GetValue(i, equipment2_3Index);
				if (!string.IsNullOrEmpty(valueString))
					info.heroEquipmentList2.Add(valueString);

				valueString = table.GetValue(i, equipment3_1Index);
				if (!string.IsNullOrEmpty(valueString))
					info.heroEquipmentList3.Add(valueString);
				valueString = table.GetValue(i, equipment3_2Index);
				if (!string.IsNullOrEmpty(valueString))
					info.heroEquipmentList3.Add(valueString);
				valueString = table.GetValue(i, equipment3_3Index);
				if (!string.IsNullOrEmpty(valueString))
					info.heroEquipmentList3.Add(valueString);

				valueString = table.GetValue(i, equipment4_1Index);
				if (!string.IsNullOrEmpty(valueString))
					info.heroEquipmentList4.Add(valueString);
				valueString = table.GetValue(i, equipment4_2Index);
				if (!string.IsNullOrEmpty(valueString))
					info.heroEquipmentList4.Add(valueString);
				valueString = table.GetValue(i, equipment4_3Index);
				if (!string.IsNullOrEmpty(valueString))
					info.heroEquipmentList4.Add(valueString);

				// The skill lists are compacted the same way: up to two passive and up to eight
				// active ids, in column order with the gaps removed.
				valueString = table.GetValue(i, passiveSkill1Index);
				if (!string.IsNullOrEmpty(valueString))
					info.passiveSkillList.Add(valueString);
				valueString = table.GetValue(i, passiveSkill2Index);
				if (!string.IsNullOrEmpty(valueString))
					info.passiveSkillList.Add(valueString);

				valueString = table.GetValue(i, activeSkill1Index);
				if (!string.IsNullOrEmpty(valueString))
					info.activeSkillList.Add(valueString);
				valueString = table.GetValue(i, activeSkill2Index);
				if (!string.IsNullOrEmpty(valueString))
					info.activeSkillList.Add(valueString);
				valueString = table.GetValue(i, activeSkill3Index);
				if (!string.IsNullOrEmpty(valueString))
					info.activeSkillList.Add(valueString);
				valueString = table.GetValue(i, activeSkill4Index);
				if (!string.IsNullOrEmpty(valueString))
					info.activeSkillList.Add(valueString);
				valueString = table.GetValue(i, activeSkill5Index);
				if (!string.IsNullOrEmpty(valueString))
					info.activeSkillList.Add(valueString);
				valueString = table.GetValue(i, activeSkill6Index);
				if (!string.IsNullOrEmpty(valueString))
					info.activeSkillList.Add(valueString);
				valueString = table.GetValue(i, activeSkill7Index);
				if (!string.IsNullOrEmpty(valueString))
					info.activeSkillList.Add(valueString);
				valueString = table.GetValue(i, activeSkill8Index);
				if (!string.IsNullOrEmpty(valueString))
					info.activeSkillList.Add(valueString);

				valueString = table.GetValue(i, defenseSkillIndex);
				if (!string.IsNullOrEmpty(valueString))
					info.defenseSkill = valueString;
				valueString = table.GetValue(i, combineTimeIndex);
				// heroCombineTime comes from the combineTime column and is 0 when that cell is
				// empty.
				info.heroCombineTime = !string.IsNullOrEmpty(valueString) ? Convert.ToInt32(valueString) : 0;
				valueString = table.GetValue(i, commentAudioIdIndex);
				if (!string.IsNullOrEmpty(valueString))
					info.commentAudioId = valueString;
				valueString = table.GetValue(i, deployAudioIdIndex);
				if (!string.IsNullOrEmpty(valueString))
					info.deployAudioId = valueString;
				valueString = table.GetValue(i, deathAudioIdIndex);
				if (!string.IsNullOrEmpty(valueString))
					info.deathAudioId = valueString;
				valueString = table.GetValue(i, skillVoiceAudioIdIndex);
				if (!string.IsNullOrEmpty(valueString))
					info.skillVoiceAudioId = valueString;

				// A repeated heroType makes Dictionary.Add throw ArgumentException, which ends the
				// whole parse.
				dictionary.Add(info.heroType, info);
			}
			return dictionary;
		}
		#endregion STATIC_METHOD
	}
}
