namespace Player.Hero
{
	/// <summary>
	/// Named hero grades (HeroProductTable.grade) that pick a hero card: 4 copper, 5 silver,
	/// 6 and 7 gold.
	/// </summary>
	[Beebyte.Obfuscator.Skip]
	public enum HeroGrade
	{
		NORMAL2 = 4,
		ELITE = 5,
		LEGEND = 6,
		MYTHOLODY = 7,
	}
}
