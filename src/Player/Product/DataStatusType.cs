/*
 * Data status values running from CLEAN at 0 to ERROR at 3.
 */
namespace Player.Product
{	
	[Beebyte.Obfuscator.Skip]
	public enum DataStatusType 
	{
        CLEAN,
        DIRTY,
        DELETED,
        ERROR
	}
}
