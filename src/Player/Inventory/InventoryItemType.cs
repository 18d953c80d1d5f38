/*
 * Inventory item kinds; EQUIPMENT is 0, so a default value reads as EQUIPMENT.
 */
namespace Player.Inventory
{
	[Beebyte.Obfuscator.Skip]
	public enum InventoryItemType 
	{
		/// <summary>
		/// EQUIPMENT is 5 in InboxItemType, so a plain cast between the two enums does not keep the
		/// same member.
		/// </summary>
		EQUIPMENT = 0,
		WEAPON_VOUCHER,
		ARMOR_VOUCHER,
		WING_VOUCHER,
		WING,
	}
}
