/*
 * Troop races HUMAN at 0 and DARK at 1, so HUMAN is the default value.
 */
namespace Player.Troop
{
	[Beebyte.Obfuscator.Skip]
	public enum TroopRaceType
	{
		HUMAN = 0,
		DARK,
	}
}
