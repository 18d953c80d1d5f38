/*
 * Reads the thunder-aura skill's two numeric columns, damageToAdd and range, from one table row on
 * top of the common fields, and fills the description's first placeholder with damageToAdd; Create
 * is the factory SkillTable calls for each row of this type.
 */
using UnityEngine;
using RenriVo.Base;
using RenriVo.AssistantSystem.J.JInOut;
using RenriVo.AssistantSystem.J;

namespace Player.Skill
{
	public class SkillThunderAuraTable : SkillCommonTable
	{
		public float	damageToAdd;		// 추가데미지
		public float	range;				// 사정거리
		
		#region Public Methods
		public override void Parse(RenriVo.AssistantSystem.J.JInOut.Table table, int row)
		{
			base.Parse(table, row);
			
			string temp;
			
			temp = table.GetValue(row, "damageToAdd", true);
			damageToAdd = !string.IsNullOrEmpty(temp) ? System.Convert.ToSingle(temp, System.Globalization.CultureInfo.InvariantCulture) : 0f;
			
			temp = table.GetValue(row, "range", true);
			range = !string.IsNullOrEmpty(temp) ? System.Convert.ToSingle(temp, System.Globalization.CultureInfo.InvariantCulture) : 0f;
			
			desc			= string.Format(desc, damageToAdd);
			
		}
		public static SkillCommonTable Create()
		{
			return new SkillThunderAuraTable();
		}
		#endregion
	}
}
