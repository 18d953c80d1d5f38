/*
 * Inbox item that adds an amount of aether to storage when opened. Opening is refused while aether
 * storage is full. The amount comes from ITEM.CNT in the saved or server data, which IsValid
 * checks before Deserialize reads it.
 */
using System;
using System.Collections.Generic;
using RenriVo.Controller;

namespace Player.Inbox
{
    public class InboxItemAether : InboxItem
    {
        /// <summary>
        /// Amount of aether granted, unrelated to InboxData.count.
        /// </summary>
        public int count
        {
            get;
            set;
        }

        public InboxItemAether(string uniqueId, InboxData inboxData, bool isServerInboxItem, int count = 0)
        {
            id = uniqueId;
            this.inboxData = inboxData;
            type = InboxItemType.AETHER;
            this.count = count;
            this.isServerInboxItem = isServerInboxItem;
        }

        /// <summary>
        /// Adds the storage-full check after the expiry check, so an expired item reports EXPIRED
        /// first.
        /// </summary>
        public override bool OpenAllowed(out InboxItemOpenError errorType)
        {
            if (base.OpenAllowed(out errorType))
            {
                if (!RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.bgData.isAetherStorageFull)
                {
                    return true;
                }
                errorType = InboxItemOpenError.INSUFFICIENT_AETHER_STORAGE;
                return false;
            }
            return false;
        }

        /// <summary>
        /// Always reports success to the callback; the delta from StoreAether is not used.
        /// </summary>
        protected override void ApplyInboxReward(ApplyInboxRewardDelegate callback, InboxItemOpenError errorType, object arg)
        {
            int delta = 0;
            RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.bgData.StoreAether(count, out delta);
            if (callback != null)
            {
                callback(true, errorType);
            }
        }

        /// <summary>
        /// Needs an ITEM entry. A negative CNT, or one that makes GetInt throw, makes the item
        /// invalid, while an ITEM without CNT stays valid with count 0.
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
                if (dictionary != null && dictionary.ContainsKey("CNT"))
                {
                    try
                    {
                        int tmpCount = dictionary.GetInt("CNT");
                        if (tmpCount < 0)
                        {
                            isValid = false;
                        }
                    }
                    catch (Exception)
                    {
                        string tmpCount = dictionary.GetString("CNT");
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
            itemData.Add("CNT", count);
            dictionary.Add("ITEM", itemData);
            return dictionary;
        }

        /// <summary>
        /// base.Deserialize runs this class's IsValid through the virtual call, so isValid already
        /// includes the CNT checks here. A KeyNotFoundException is swallowed and leaves the item
        /// partly filled, while other exceptions propagate.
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
                            // Enum.Parse throws on an unknown name; InboxData checks the name
                            // before it creates the item.
                            type = (InboxItemType)(int)Enum.Parse(typeof(InboxItemType), dictionary.GetString("TYPE").ToUpper());
                        }
                        if (dictionary != null && dictionary.ContainsKey("CNT"))
                        {
                            count = dictionary.GetInt("CNT");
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
