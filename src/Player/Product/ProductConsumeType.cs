/*
 * Product consume kinds: COUNT at 0, DURATION at 1, NONCONSUMABLE at 2.
 */
namespace Player.Product
{	
	[Beebyte.Obfuscator.Skip]
	public enum ProductConsumeType 
	{
		COUNT = 0,
		DURATION,
		NONCONSUMABLE,
	}
}
