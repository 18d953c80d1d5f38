/*
 * Product status values, with OK as 0 and CREATING as 3.
 */
namespace Player.Product
{	
	[Beebyte.Obfuscator.Skip]
	public enum ProductStatusType
	{
        OK = 0,		
        OUTDATE,
        DELETED,
        CREATING
	}
}
