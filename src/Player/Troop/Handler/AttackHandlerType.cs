/*
 * Attack handler kinds, NONE at 0 through SLIME_ATTACK at 4.
 */
namespace Player.Troop.Handler
{
	[Beebyte.Obfuscator.Skip]
	public enum AttackHandlerType
	{
		NONE = 0,
		SINGLE_ATTACK,
		SPLASH_ATTACK,
		CHAIN_ATTACK,
        SLIME_ATTACK,
	}
}
