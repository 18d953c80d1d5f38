/*
 * Kinds of hero quest condition, starting from NONE at 0.
 */
namespace Player.HeroQuest
{
	[Beebyte.Obfuscator.Skip]
	public enum HeroQuestConditionType 
	{
		NONE = 0,
		HERO_TYPE,
		NORMAL_GRADE,
		EPIC_GRADE,
		/// <summary>
		/// LENGTH is 4, the count of members before it including NONE.
		/// </summary>
		LENGTH,
	}
}
