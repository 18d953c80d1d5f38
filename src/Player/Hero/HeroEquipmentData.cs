namespace Player.Hero
{
	public class HeroEquipmentData
	{
		/// <summary>
		/// Equipment grades, 1 to HeroTable.EQUIPMENT_MAX_GRADE, as int constants so they can
		/// label a switch on HeroEquipmentVoucherTable.equipmentGrade.
		/// </summary>
		public static class EquipmentGrade
		{
			public const int BAD = 1;
			public const int GOOD = 2;
			public const int BEST = 3;
		}
	}
}
