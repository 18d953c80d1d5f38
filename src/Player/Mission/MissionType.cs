/*
 * Mission kinds numbered from 0, with ATTACK as the default value.
 */
namespace Player.Mission
{
	[Beebyte.Obfuscator.Skip]
	public enum MissionType 
	{
		ATTACK,
		DEFENSE,
		SPEND,
		PANRESCUE,
		SPECIAL_DEFENSE,
	}
}
