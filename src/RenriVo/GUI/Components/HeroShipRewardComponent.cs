/*
 * Fills one reward slot's icon, amount or name, and bonus label from the first entry of a
 * dictionary keyed by inbox item type. Gold, nectar, aether and gem load a fixed icon and show
 * base plus bonus as the amount. Equipment, weapon and armor vouchers, exp stones and emblems look
 * up a HeroTable entry by the "base" string and take its thumbnail and name. Other types leave the
 * slot as it was.
 */
using UnityEngine;
using Player.Inbox;
using Player.Hero;
using RenriVo.Manager;
using System.Collections.Generic;
using System.Linq;
using LocalizationSystem;

namespace RenriVo.GUI.Components
{
    public class HeroShipRewardComponent : MonoBehaviour
    {
        public UITexture rewardImage;
        public UITexture rewardBackground;
        public UILabel rewardName;
        public UILabel bonusRewardLabel;

        /// <summary>
        /// The entry's value is expected to be a Dictionary&lt;string, object&gt; holding "base"
        /// and, for currencies, "bonus". The `as` cast gives null for any other value type.
        /// </summary>
        public void Init(Dictionary<InboxItemType, object> rewardDic)
        {
            // With an empty dictionary nothing is touched, so a reused slot keeps whatever texture
            // and text it showed before.
            if (rewardDic.Count <= 0)
            {
                return;
            }

            // Only the first pair in the dictionary's enumeration order is shown. Any further
            // reward types in the same dictionary are ignored.
            InboxItemType type = rewardDic.ElementAt(0).Key;
            Dictionary<string, object> args = rewardDic.ElementAt(0).Value as Dictionary<string, object>;

            switch (type)
            {
                case InboxItemType.GOLD:
                    if (ResourceManager.instance.LoadResource<Texture2D>("Icon/Result/Gold") == null) { }
                    rewardImage.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("Icon/Result/Gold");
                    // The amount label shows the total, not the base. For example, base 100 and
                    // bonus 20 show "120", and the bonus label shows "+20".
                    rewardName.text = ((args.GetInt("base") + args.GetInt("bonus"))).ToString();
                    // A bonus of zero or less clears the bonus label, so a reused slot does not
                    // keep an earlier "+N".
                    if (args.GetInt("bonus") > 0)
                    {
                        bonusRewardLabel.text = string.Format("+{0}", args.GetString("bonus"));
                    }
                    else
                    {
                        bonusRewardLabel.text = string.Empty;
                    }
                    break;

                case InboxItemType.NECTAR:
                    if (ResourceManager.instance.LoadResource<Texture2D>("Icon/Result/Nectar") == null) { }
                    rewardImage.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("Icon/Result/Nectar");
                    rewardName.text = ((args.GetInt("base") + args.GetInt("bonus"))).ToString();
                    if (args.GetInt("bonus") > 0)
                    {
                        bonusRewardLabel.text = string.Format("+{0}", args.GetString("bonus"));
                    }
                    else
                    {
                        bonusRewardLabel.text = string.Empty;
                    }
                    break;

                case InboxItemType.AETHER:
                    if (ResourceManager.instance.LoadResource<Texture2D>("Icon/Result/Aether") == null) { }
                    rewardImage.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("Icon/Result/Aether");
                    rewardName.text = ((args.GetInt("base") + args.GetInt("bonus"))).ToString();
                    if (args.GetInt("bonus") > 0)
                    {
                        bonusRewardLabel.text = string.Format("+{0}", args.GetString("bonus"));
                    }
                    else
                    {
                        bonusRewardLabel.text = string.Empty;
                    }
                    break;
                case InboxItemType.GEM:
                    if (ResourceManager.instance.LoadResource<Texture2D>("Icon/Result/Gem") == null) { }
                    rewardImage.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("Icon/Result/Gem");
                    rewardName.text = ((args.GetInt("base") + args.GetInt("bonus"))).ToString();
                    if (args.GetInt("bonus") > 0)
                    {
                        bonusRewardLabel.text = string.Format("+{0}", args.GetString("bonus"));
                    }
                    else
                    {
                        bonusRewardLabel.text = string.Empty;
                    }
                    break;

                case InboxItemType.EQUIPMENT:
                    // For item rewards, "base" holds a table id string rather than an amount. If
                    // the lookup returns null, the method returns before any label or texture is
                    // changed.
                    HeroEquipmentProductTable table = HeroTable.instance.GetHeroEquipmentProductTable(args.GetString("base"));
                    if (table == null)
                        return;
                  
                    rewardImage.mainTexture = table.thumbnail;
                    rewardName.text = table.inboxName;
                    bonusRewardLabel.text = string.Empty;
                    break;

                // Weapon and armor vouchers share one voucher table lookup and display path.
                case InboxItemType.WEAPON_VOUCHER:
                case InboxItemType.ARMOR_VOUCHER:
                    HeroEquipmentVoucherTable voucherTable = HeroTable.instance.GetHeroEquipmentVoucherTable(args.GetString("base"));
                    if (voucherTable == null)
                        return;

                    rewardImage.mainTexture = voucherTable.thumbnail;
                    rewardName.text = voucherTable.inboxName;
                    bonusRewardLabel.text = string.Empty;                    
                    break;

                case InboxItemType.EXP_STONE:
                    HeroExpStoneTable expStoneTable = HeroTable.instance.GetHeroExpStoneTable(args.GetString("base"));
                    if (expStoneTable == null)
                        return;

                    rewardImage.mainTexture = expStoneTable.thumbnail;
                    // Exp stones use the table's name field, while the other item types use
                    // inboxName.
                    rewardName.text = expStoneTable.name;
                    bonusRewardLabel.text = string.Empty;    
                    break;

                case InboxItemType.EMBLEM:
                    EmblemTable emblemTable = HeroTable.instance.GetEmblemTable(args.GetString("base"));
                    if (emblemTable == null)
                        return;

                    rewardImage.mainTexture = emblemTable.thumbnailTexture;
                    // The emblem's inboxName is treated as a format string, and any {0}
                    // placeholder is filled with the count 1.
                    rewardName.text = string.Format(emblemTable.inboxName, 1);
                    bonusRewardLabel.text = string.Empty;    
                    break;

                // Unlisted types fall through without changing the slot.
                default:
                    break;
            }


        }
    }
}
