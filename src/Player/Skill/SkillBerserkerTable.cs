/*
 * Skill table row for the berserker skill. After the common columns it reads a speed increase rate
 * and an attack interval decrease rate, each 0 when blank, and fills the speed rate into the
 * localized description.
 */
using UnityEngine;
using RenriVo.AssistantSystem.J;
using System;

namespace Player.Skill
{
	public class SkillBerserkerTable : SkillCommonTable
	{
		public float speedIncreaseRate;
		public float attackIntervalDecreaseRate;

		public override void Parse(RenriVo.AssistantSystem.J.JInOut.Table table, int row)
		{
			base.Parse(table, row);

			string value = table.GetValue(row, "speedIncreaseRate", true);
			speedIncreaseRate = string.IsNullOrEmpty(value) ? 0f : Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture);
            value = table.GetValue(row, "attackIntervaldecreaseRate", true);
			attackIntervalDecreaseRate = string.IsNullOrEmpty(value) ? 0f : Convert.ToSingle(value, System.Globalization.CultureInfo.InvariantCulture);
            // A rate of 0.3 puts 30 into the description's {0} placeholder.
            desc = string.Format(desc, speedIncreaseRate*100f);

		}

		public static SkillCommonTable Create()
		{
			return new SkillBerserkerTable();
		}
	}
}
