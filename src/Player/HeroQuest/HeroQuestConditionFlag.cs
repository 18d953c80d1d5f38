/*
 * Outcome of checking hero quest conditions; NONCONDITIONAL is 0, so an unset value reads as
 * NONCONDITIONAL.
 */
namespace Player.HeroQuest
{
	[Beebyte.Obfuscator.Skip]
	public enum HeroQuestConditionFlag 
	{
		NONCONDITIONAL = 0,
		ALL_CONDITION_SATISFIED,
		CONDITION_NOT_SATISFIED,
	}
}
