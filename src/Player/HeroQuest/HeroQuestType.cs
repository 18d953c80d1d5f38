/*
 * Hero quest categories, NONE at 0; LENGTH is 6, counting NONE through ESCORT.
 */
namespace Player.HeroQuest
{	
	[Beebyte.Obfuscator.Skip]
	public enum HeroQuestType 
	{
		NONE = 0,
		COMBAT,
		ERRAND,
		COLLECT,
		PERSUADE,
		ESCORT,
		LENGTH,
	}
}
