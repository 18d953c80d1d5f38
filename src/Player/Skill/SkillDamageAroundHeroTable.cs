/*
 * Skill table row for damage dealt around the hero. After the common columns it reads damage, the
 * damage interval, an integer range, a blood-suck rate and a separate damage value for the target
 * hero, each 0 when blank. It then fills lifeTime into the localized description.
 */
using UnityEngine;
using RenriVo.AssistantSystem.J;
using System;

namespace Player.Skill
{
	public class SkillDamageAroundHeroTable : SkillCommonTable
	{
		public float damage;
		public float tick;
		public int range;
		public float bloodSuckRate;
		public float targetHeroDamage;

		public override void Parse(RenriVo.AssistantSystem.J.JInOut.Table table, int row)
		{
			base.Parse(table, row);


			{
				string value = table.GetValue(row, "damage", true);
				damage = string.IsNullOrEmpty(value) ? 0f : Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture);
			}
			{
				string value = table.GetValue(row, "damageInterval", true);
				// The damageInterval column is stored in tick.
				tick = string.IsNullOrEmpty(value) ? 0f : Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture);
			}
			{
				string value = table.GetValue(row, "range", true);
				// Range is an integer, so a cell such as "2.5" makes Convert.ToInt32 throw.
				range = string.IsNullOrEmpty(value) ? 0 : Convert.ToInt32(value);
			}
			{
				string value = table.GetValue(row, "bloodsuckrate", true);
				bloodSuckRate = string.IsNullOrEmpty(value)? 0f : Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture);
			}
			{
				string value = table.GetValue(row,"targetdamage", true);
				targetHeroDamage = string.IsNullOrEmpty(value)? 0f : Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture);
			}
            // A lifeTime of 8 puts 8 into the description's {0} placeholder.
            desc = string.Format(desc, lifeTime);
		}

		public static SkillCommonTable Create()
		{
			return new SkillDamageAroundHeroTable();
		}
	}
}
