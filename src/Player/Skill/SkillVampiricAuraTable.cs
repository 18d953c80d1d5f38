/*
 * Reads the vampiric-aura skill's bloodSuckingRate and range from one table row after the common
 * fields, and formats the description with the rate shown as a percentage.
 */
using UnityEngine;
using RenriVo.Base;
using RenriVo.AssistantSystem.J.JInOut;
using RenriVo.AssistantSystem.J;

namespace Player.Skill
{
	public class SkillVampiricAuraTable : SkillCommonTable
	{
		public float	bloodSuckingRate;	// 흡혈비율
		public float	range;				// 사정거리
		
		#region Public Methods
		public override void Parse(RenriVo.AssistantSystem.J.JInOut.Table table, int row)
		{
			base.Parse(table, row);
			
			string temp;
			
			temp = table.GetValue(row, "bloodSuckingRate", true);
			bloodSuckingRate = !string.IsNullOrEmpty(temp) ? System.Convert.ToSingle(temp, System.Globalization.CultureInfo.InvariantCulture) : 0f;
			// Negative rates are clamped to 0; range gets no such clamp.
			if (bloodSuckingRate < 0) bloodSuckingRate = 0;
			
			temp = table.GetValue(row, "range", true);
			range = !string.IsNullOrEmpty(temp) ? System.Convert.ToSingle(temp, System.Globalization.CultureInfo.InvariantCulture) : 0f;
			
			// The rate is scaled by 100 for display, so 0.25 shows as 25.
			desc		= string.Format(desc, bloodSuckingRate * 100f);
		}
		public static SkillCommonTable Create()
		{
			return new SkillVampiricAuraTable();
		}
		#endregion
	}
}
