/*
 * Troop AI kinds; LENGTH is 3, counting NONE, WALLBREAKER and SLIME.
 */
namespace Player.Troop
{
	[Beebyte.Obfuscator.Skip]
	public enum TroopAiType
	{
		NONE = 0,
		WALLBREAKER,
        SLIME,
		LENGTH,
	}
}
