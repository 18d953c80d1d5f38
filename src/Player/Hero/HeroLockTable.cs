namespace Player.Hero
{
	public class HeroLockTable
	{
		/// <summary>
		/// Grades above HeroTable.HERO_MAX_GRADE. GENESIS reads the grade10Exp column of the
		/// level experience table.
		/// </summary>
		[Beebyte.Obfuscator.Skip]
		public enum Grade
		{
			GENESIS = 10,
		}
	}
}
