/*
 * Kinds of item an inbox entry can hold, with NONE at 0 and no explicit values after it.
 */
namespace Player.Inbox
{
	[Beebyte.Obfuscator.Skip]
	public enum InboxItemType 
	{
		NONE = 0,
		GOLD,
		NECTAR,
		AETHER,
		GEM,
		EQUIPMENT,
		WEAPON_VOUCHER,
		ARMOR_VOUCHER,
		TROOP_PACKAGE,
		HERO_VOUCHER,
		BOOSTING,
		HERO_GIFT,
		EXP_STONE,
		SPMISSION_TICKET,
		TERM_HERO,
		TERM_GROWTH_HERO,
		TERM_HERO_VOUCHER,
		TRAP_REFILL,
		CHANGE_NICK,
		WING,
		WING_VOUCHER,
		EMBLEM,
		/// <summary>
		/// Hero takes value 22, directly after EMBLEM at 21.
		/// </summary>
		Hero,
	}
}
