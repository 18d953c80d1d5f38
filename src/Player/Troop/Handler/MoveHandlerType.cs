/*
 * Movement handler kinds: NONE at 0, GROUND at 1 or AIR at 2.
 */
namespace Player.Troop.Handler
{
	[Beebyte.Obfuscator.Skip]
	public enum MoveHandlerType
	{
		NONE = 0,
		GROUND,
		AIR,
	}
}
