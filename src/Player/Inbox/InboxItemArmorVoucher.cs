/*
 * Inbox item that grants an armor voucher inventory item for the template id tid. Opening is
 * refused while the inventory is full. tid comes from ITEM.TID and must name an entry in
 * HeroTable's equipment voucher table for the data to be valid.
 */
using System;
using System.Collections.Generic;
using RenriVo.Controller;
using Player.Hero;
using Player.Inventory;

namespace Player.Inbox
{
    public class InboxItemArmorVoucher : InboxItem
    {
        /// <summary>
        /// Template id passed to CreateInventoryItem and checked against HeroTable in IsValid.
        /// </summary>
        public string tid
        {
            get;
            set;
        }

        public InboxItemArmorVoucher(string uniqueId, InboxData inboxData, bool isServerInboxItem)
        {
            id = uniqueId;
            this.inboxData = inboxData;
            type = InboxItemType.ARMOR_VOUCHER;
            this.isServerInboxItem = isServerInboxItem;
        }

        /// <summary>
        /// The inventory-full check runs after the expiry check, so an expired item reports
        /// EXPIRED.
        /// </summary>
        public override bool OpenAllowed(out InboxItemOpenError errorType)
        {
            if (base.OpenAllowed(out errorType))
            {
                if (!RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.inventoryData.isFull)
                {
                    return true;
                }
                errorType = InboxItemOpenError.INVENTORY_FULL;
                return false;
            }
            return false;
        }

        /// <summary>
        /// Creates the inventory item with null as its first argument and always reports success.
        /// </summary>
        protected override void ApplyInboxReward(ApplyInboxRewardDelegate callback, InboxItemOpenError errorType, object arg)
        {
            RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.inventoryData.CreateInventoryItem(null, tid, InventoryItemType.ARMOR_VOUCHER);
            if (callback != null)
            {
                callback(true, errorType);
            }
        }

        /// <summary>
        /// Needs an ITEM entry. A TID that is empty or unknown to the equipment voucher table makes
        /// the item invalid, while an ITEM without TID stays valid with tid null.
        /// </summary>
        public override bool IsValid(Dictionary<string, object> dic)
        {
            if (!base.IsValid(dic))
            {
                return false;
            }
            if (dic.ContainsKey("ITEM"))
            {
                Dictionary<string, object> dictionary = dic.GetObject("ITEM") as Dictionary<string, object>;
                if (dictionary != null && dictionary.ContainsKey("TID"))
                {
                    string tmpTid = dictionary.GetString("TID");
                    if (!string.IsNullOrEmpty(tmpTid))
                    {
                        if (HeroTable.instance.GetHeroEquipmentVoucherTable(tmpTid) == null)
                        {
                            isValid = false;
                        }
                    }
                    else
                    {
                        isValid = false;
                    }
                }
            }
            else
            {
                isValid = false;
            }
            return isValid;
        }

        public override Dictionary<string, object> Serialize()
        {
            Dictionary<string, object> dictionary = base.Serialize();
            Dictionary<string, object> itemData = new Dictionary<string, object>();
            itemData.Add("TYPE", type);
            itemData.Add("TID", tid);
            dictionary.Add("ITEM", itemData);
            return dictionary;
        }

        /// <summary>
        /// base.Deserialize runs this class's IsValid through the virtual call, and the voucher
        /// fields are read only when the data passed. A KeyNotFoundException is swallowed and
        /// leaves tid unset.
        /// </summary>
        public override void Deserialize(Dictionary<string, object> dic)
        {
            try
            {
                if (dic != null)
                {
                    base.Deserialize(dic);
                    if (!isValid)
                    {
                        return;
                    }
                    if (dic.ContainsKey("ITEM"))
                    {
                        Dictionary<string, object> dictionary = dic.GetObject("ITEM") as Dictionary<string, object>;
                        if (dictionary != null && dictionary.ContainsKey("TYPE"))
                        {
                            type = (InboxItemType)(int)Enum.Parse(typeof(InboxItemType), dictionary.GetString("TYPE").ToUpper());
                        }
                        if (dictionary != null && dictionary.ContainsKey("TID"))
                        {
                            tid = dictionary.GetString("TID");
                        }
                    }
                }
            }
            catch (KeyNotFoundException)
            {
            }
        }
    }
}
