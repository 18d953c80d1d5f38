/*
 * Result codes for opening an inbox item, where NONE at 0 means no error.
 */
namespace Player.Inbox
{
	[Beebyte.Obfuscator.Skip]
	public enum InboxItemOpenError
	{
		NONE = 0,
		INSUFFICIENT_GOLD_STORAGE,
		INSUFFICIENT_NECTAR_STORAGE,
		INSUFFICIENT_AETHER_STORAGE,
		INVALID_INBOX_ITEM,
		EXPIRED,
		INVENTORY_FULL,
		HERO_SUMMON_FAILED,
		INSUFFICIENT_SPMISSION_KEY,
		HERO_SUMMON_FAILED_MAX,
		/// <summary>
		/// Values are positional, so inserting a member earlier shifts every later value, such as
		/// UNKNOWN at 10.
		/// </summary>
		UNKNOWN,
	}
}
