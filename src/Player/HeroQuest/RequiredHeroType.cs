/*
 * Hero type a quest may require; LENGTH is 3, counting NONE, MALE and FEMALE.
 */
namespace Player.HeroQuest
{
	[Beebyte.Obfuscator.Skip]
	public enum RequiredHeroType 
	{
		NONE = 0,
		MALE,
		FEMALE,
		LENGTH,
	}
}
