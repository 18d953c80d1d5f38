/*
 * Skill categories ACTIVE, PASSIVE and DEFENSE; LENGTH is 3.
 */
namespace Player.Skill
{
	[Beebyte.Obfuscator.Skip]
	public enum SkillCategoryType
	{
		ACTIVE = 0,
		PASSIVE,
		DEFENSE,
		LENGTH,
	}
}
