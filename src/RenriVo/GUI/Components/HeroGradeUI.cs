namespace RenriVo.GUI.Components
{
	public class HeroGradeUI
	{
		/// <summary>
		/// Hero grades (HeroProductTable.grade) by the colour of their card: 4 copper, 5 silver,
		/// 6 gold, 7 legend (also gold).
		/// </summary>
		[Beebyte.Obfuscator.Skip]
		public enum HeroUiGrade
		{
			COPPER = 4,
			SILVER = 5,
			GOLD = 6,
			LEGEND = 7,
		}
	}
}
