/*
 * Product function kinds, holding only NONE at 0.
 */
namespace Player.Product
{	
	[Beebyte.Obfuscator.Skip]
	public enum ProductFunctionType 
	{
        NONE = 0,
	}
}
