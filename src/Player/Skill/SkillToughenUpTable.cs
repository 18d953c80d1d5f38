/*
 * Reads five numeric columns for the toughen-up skill from one table row after the common fields
 * are parsed; each blank or missing cell becomes 0, and text is parsed with the invariant culture,
 * so a value like 1.5 reads the same under any device locale.
 */
using UnityEngine;
using RenriVo.Base;
using RenriVo.AssistantSystem.J.JInOut;
using RenriVo.AssistantSystem.J;

namespace Player.Skill
{
	public class SkillToughenUpTable : SkillCommonTable
	{
		public float	splashRange;			// 스플래시범위
		public float	movementSpeedIncreaseRate;// 이동속도 증가비율
		public float	attackSpeedIncreaseRate;	// 공격속도 증기비율
		public float	selfHealRate;			// 스스로회복비율
		public float	selfHealInterval;		// 스스로회복 시간간격
		
		#region Public Methods
		public override void Parse(RenriVo.AssistantSystem.J.JInOut.Table table, int row)
		{
			base.Parse(table, row);
			
			string	temp;
			
			temp = table.GetValue(row, "splashRange", true);
			splashRange = !string.IsNullOrEmpty(temp) ? System.Convert.ToSingle(temp, System.Globalization.CultureInfo.InvariantCulture) : 0f;
			
			temp = table.GetValue(row, "movementSpeedIncreaseRate", true);
			movementSpeedIncreaseRate = !string.IsNullOrEmpty(temp) ? System.Convert.ToSingle(temp, System.Globalization.CultureInfo.InvariantCulture) : 0f;
			
			temp = table.GetValue(row, "attackSpeedIncreaseRate", true);
			attackSpeedIncreaseRate = !string.IsNullOrEmpty(temp) ? System.Convert.ToSingle(temp, System.Globalization.CultureInfo.InvariantCulture) : 0f;
			
			temp = table.GetValue(row, "selfHealRate", true);
			selfHealRate = !string.IsNullOrEmpty(temp) ? System.Convert.ToSingle(temp, System.Globalization.CultureInfo.InvariantCulture) : 0f;
			
			temp = table.GetValue(row, "selfHealInterval", true);
			selfHealInterval = !string.IsNullOrEmpty(temp) ? System.Convert.ToSingle(temp, System.Globalization.CultureInfo.InvariantCulture) : 0f;
			
			// Unlike the other skill tables, the description's {0} is filled with the inherited
			// lifeTime, not with a field read here; a desc of "Lasts {0}s" with lifeTime 10
			// becomes "Lasts 10s".
			desc			= string.Format(desc, lifeTime);
			
		}
		public static SkillCommonTable Create()
		{
			return new SkillToughenUpTable();
		}
		#endregion
	}
}
