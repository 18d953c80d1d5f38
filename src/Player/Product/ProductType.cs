/*
 * Product kinds numbered from NONE at 0 to TROOP at 3.
 */
namespace Player.Product
{	
	[Beebyte.Obfuscator.Skip]
	public enum ProductType 
	{
        NONE = 0,
        HERO,
        BG,
        TROOP,
	}
}
