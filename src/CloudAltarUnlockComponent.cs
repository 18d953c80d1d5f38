/*
 * Fills an unlock display for one cloud altar item in the same way as CloudAltarItemComponent:
 * look up the id in BgTable, then set texture, background sprite and name label by item type. The
 * one difference is that equipment vouchers show their table's name rather than inboxName. Hero
 * vouchers still show inboxName. An unknown id or an unhandled type leaves the widgets unchanged.
 */
using LocalizationSystem;
using Player.Bg;
using Player.Hero;
using Player.Inbox;
using UnityEngine;

public class CloudAltarUnlockComponent : MonoBehaviour
{
    public UITexture itemTexture;
    public UISprite itemBackgroundSprite;
    public UILabel nameLabel;

    public void Init(string itemId)
    {
        if (BgTable.instance.bgCloudAltarItemListTables.ContainsKey(itemId))
        {
            BgCloudAltarItemListTable itemTable = BgTable.instance.bgCloudAltarItemListTables[itemId];
            switch (itemTable.itemType)
            {
                case InboxItemType.GOLD:
                    itemTexture.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("Icon/Result/GoldNoTrim");
                    itemBackgroundSprite.spriteName = "TicketBaseBig_Resource";
                    // The amount is grouped by thousands in the current culture, so a gold value
                    // of 25000 shows as 25,000 where the separator is a comma.
                    nameLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.Item_Gold), itemTable.gold.ToString("#,0"));
                    break;
                case InboxItemType.GEM:
                    itemTexture.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("Icon/Result/GemNoTrim");
                    itemBackgroundSprite.spriteName = "TicketBaseBig_Resource";
                    nameLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.Item_Gem), itemTable.gem.ToString("#,0"));
                    break;
                case InboxItemType.WEAPON_VOUCHER:
                    // The voucher id comes from this table and is then looked up again in
                    // heroEquipmentVoucherTables for the grade background. The label is set from
                    // name even if that second lookup fails.
                    var weaponVoucherTable1 = HeroTable.instance.GetHeroEquipmentVoucherTable(itemTable.equipVoucher);
                    SetEquipmentVoucherThumbnail(weaponVoucherTable1.id);
                    nameLabel.text = weaponVoucherTable1.name;
                    break;
                case InboxItemType.ARMOR_VOUCHER:
                    var armorVoucherTable = HeroTable.instance.GetHeroEquipmentVoucherTable(itemTable.equipVoucher);
                    SetEquipmentVoucherThumbnail(armorVoucherTable.id);
                    nameLabel.text = armorVoucherTable.name;
                    break;
                case InboxItemType.HERO_VOUCHER:
                    var heroVoucherTable = HeroTable.instance.GetHeroSummonVoucherTable(itemTable.heroVoucher);
					
					// With no hero voucher table, the texture, sprite and label keep their
					// previous values.
					if (heroVoucherTable == null){
						break;
					}
					
                    itemTexture.mainTexture = heroVoucherTable.thumbnail as Texture;
                    itemBackgroundSprite.spriteName = "TicketBaseBig_Resource";
                    nameLabel.text = heroVoucherTable.inboxName;
                    break;
            }    
        }
    }

    /// <summary>
    /// Returns without changes for an id not in heroEquipmentVoucherTables. Otherwise the thumbnail
    /// is always replaced, and grades 1 to 3 map to the Bad, Good and Best backgrounds. Any other
    /// grade leaves the sprite as it was.
    /// </summary>
    void SetEquipmentVoucherThumbnail(string id)
    {
        if (!HeroTable.instance.heroEquipmentVoucherTables.ContainsKey(id))
        {
            return;
        }
            
        var voucherTable = HeroTable.instance.heroEquipmentVoucherTables[id];
        itemTexture.mainTexture = voucherTable.thumbnail as Texture;

        switch (voucherTable.equipmentGrade)
        {
            case 1:
                this.itemBackgroundSprite.spriteName = "TicketBaseBig_Bad";
                break;
            case 2:
                this.itemBackgroundSprite.spriteName = "TicketBaseBig_Good";
                break;
            case 3:
                this.itemBackgroundSprite.spriteName = "TicketBaseBig_Best";
                break;
        }
    }
}
