/*
 * Product distribution values; HIDE is 0, so an unset value reads as HIDE.
 */
namespace Player.Product
{	
	[Beebyte.Obfuscator.Skip]
	public enum ProductDistributionType
	{
        HIDE = 0,
		SALE,
		GIFT,
        EVENT,
	}
}
