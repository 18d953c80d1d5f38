/*
 * Destruction handler kinds: NONE at 0 or GHOST at 1.
 */
namespace Player.Troop.Handler
{	
	[Beebyte.Obfuscator.Skip]
	public enum DestructionHandlerType
	{
		NONE = 0,
		GHOST,
	}
	
}
