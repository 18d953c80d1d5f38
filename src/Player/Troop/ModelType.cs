/*
 * Model kinds where JSPRITE, not NONE, is 0 and therefore the default value.
 */
namespace Player.Troop
{
	[Beebyte.Obfuscator.Skip]
	public enum ModelType
	{
		JSPRITE = 0,
		NONE,
	}
}
