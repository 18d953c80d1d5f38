/*
 * Base skill data parsed from one row of a J table. Parse reads the shared columns: it turns the
 * name, desc and shortDesc keys into localized text through LocalizationTable and parses category
 * and type into enums. Blank numeric columns default to 0 and blank flags to false. Subclasses
 * call it first, then read their own columns, and may reformat desc through its public setter.
 * iconTexture loads its texture from skill/icon/ on first access.
 */
using UnityEngine;
using RenriVo.AssistantSystem.J;
using RenriVo.Manager;
using System;
using LocalizationSystem;

namespace Player.Skill
{
	public class SkillCommonTable
	{
		public string id { get; private set;}
		public string iconResourceName;
		private Texture2D _iconTexture;
		public string skillResourcePath { get; private set; }
		public string skillResourcePath2 { get; private set; }
		public float delay;
		public float lifeTime;
		public SkillCategoryType skillCategory { get; private set; }
		public SkillType skillType;
		public int level;
		public string desc { get; set; }
		public string shortDesc { get; private set; }
		public float coolTime;
		public string name;
		public bool groundTroop;
		public bool airTroop;
		public string skillAudioId { get; private set; }
		public string texturePath { get; private set;}
		public string skillDamageDesc {get;private set;}

		public Texture2D iconTexture
		{
			get
			{
				// A failed load leaves the field null, so each later access retries the load and
				// logs the error again.
				if (_iconTexture == null)
				{
                    _iconTexture = ResourceManager.instance.LoadResource<Texture2D>("skill/icon/" + iconResourceName);
					if (_iconTexture == null)
					{
						Debug.LogError("icon(" + iconResourceName + ") not found");
					}
				}
				return _iconTexture;
			}
		}

		public virtual void Parse(RenriVo.AssistantSystem.J.JInOut.Table table, int row)
		{
			id = table.GetValue(row, "id", true);
			iconResourceName = table.GetValue(row, "iconResourceName", true);
			skillResourcePath = table.GetValue(row, "skillResourcePath", false);
			skillResourcePath2 = table.GetValue(row, "skillResourcePath2", false);
			string tableKey = table.GetValue(row, "name", true);
			name = LocalizationTable.instance.GetString(tableKey);
			// ToUpper lets lower-case cells match upper-case enum names; an unknown name makes
			// Enum.Parse throw.
			skillCategory = (SkillCategoryType)Enum.Parse(typeof(SkillCategoryType), table.GetValue(row, "skillCategory", true).ToUpper());

			{
				string value = table.GetValue(row, "delay", false);
				delay = string.IsNullOrEmpty(value) ? 0f : Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture);
			}
			skillType = (SkillType)Enum.Parse(typeof(SkillType), table.GetValue(row, "skillType", true).ToUpper());
			{
				string value = table.GetValue(row, "level", true);
				// Convert.ToInt32 without a culture throws on a fraction such as "1.5".
				level = string.IsNullOrEmpty(value) ? 0 : Convert.ToInt32(value);
				
			}
			tableKey = table.GetValue(row, "desc", true);
			desc = LocalizationTable.instance.GetString(tableKey);
			tableKey = table.GetValue(row, "shortDesc", true);
			shortDesc = LocalizationTable.instance.GetString(tableKey);
			{
				string value = table.GetValue(row, "lifeTime", false);
				lifeTime = string.IsNullOrEmpty(value) ? 0f : Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture);
			}
			{
				string value = table.GetValue(row, "coolTime", false);
				coolTime = string.IsNullOrEmpty(value) ? 0f : Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture);
				// Cool time is raised to at least lifeTime, so coolTime 3 with lifeTime 5 becomes
				// 5. This depends on lifeTime having been read just above.
				if (coolTime < lifeTime)
				{
					coolTime = lifeTime;
				}
			}
			
			{
				string value = table.GetValue(row, "groundTroop", false);
				// Only "T" or "t" count as true; "TRUE" or "1" give false.
				groundTroop = string.IsNullOrEmpty(value) ? false : value.ToUpper().Equals("T");
			}
			
			{
				string value = table.GetValue(row, "airTroop", false);
				airTroop = string.IsNullOrEmpty(value) ? false : value.ToUpper().Equals("T");
			}
			{
				string value = table.GetValue(row, "texturePath", false);
				// Blank paths become null rather than empty strings.
				texturePath = string.IsNullOrEmpty(value) ? null : Convert.ToString(value);
			}
			{
				string value = table.GetValue(row, "skillDamageDesc", false);
				skillDamageDesc = string.IsNullOrEmpty(value) ? null : Convert.ToString(value);
			}
			// skillAudioId is kept exactly as returned, with no blank-to-null step.
			skillAudioId = table.GetValue(row, "skillAudioId", false);
		}
	}
}
