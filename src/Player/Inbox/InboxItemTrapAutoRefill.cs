/*
 * Represents an inbox entry that turns on trap auto-refill until a time supplied by the server. It
 * has no OpenAllowed override, so the base rules decide whether it may open. ApplyInboxReward
 * expects the server reply as arg and copies its trap_refill_ts into the player's basic data. It
 * then calls RechargeAll, queues a success popup for the product named by tid, and reports
 * success. IsValid makes sure tid names a row of the trap auto-refill product table, which the
 * popup lookup depends on.
 */
using RenriVo.Base;
using RenriVo.Controller;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Popup;
using LocalizationSystem;
using Player.Bg;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Player.Inbox
{
    public class InboxItemTrapAutoRefill : InboxItem
    {
        public InboxItemTrapAutoRefill(string uniqueId, InboxData inboxData, bool isServerInboxItem)
        {
            this.id = uniqueId;
            this.inboxData = inboxData;
            this.type = InboxItemType.TRAP_REFILL;
            this.isServerInboxItem = isServerInboxItem;
        }

        /// <summary>
        /// Key into the trap auto-refill product table. It is set by Deserialize and checked by
        /// IsValid.
        /// </summary>
        public string tid { get; set; }

        protected override void ApplyInboxReward(ApplyInboxRewardDelegate callback, InboxItemOpenError errorType, object arg)
        {
            // Stored in the inherited field, so the result is reported through applyRewardCallback
            // rather than through the parameter.
            this.applyRewardCallback = callback;
            
            if (arg != null)
            {
                // The reply must be a dictionary containing trap_refill_ts. A non-dictionary reply
                // or a missing key reports UNKNOWN failure.
                Dictionary<string, object> serverData = arg as Dictionary<string, object>;
                if (serverData != null && serverData.ContainsKey("trap_refill_ts"))
                {
                    // The end time is written before the popup is built, because the popup's
                    // remaining-time text is read from this value.
                    Main.instance.myPlayerDataManager.playerData.basicData.trapAutoRefillEndTime = serverData.GetLong("trap_refill_ts");
                    Main.instance.myPlayerDataManager.playerData.bgData.RechargeAll(true);

                    // Indexing by tid relies on IsValid having confirmed that the key exists. A
                    // missing key would throw KeyNotFoundException here.
                    ShowTrapAutoRefillOpenSuccessPopup(BgTable.instance.bgTrapAutoRefillProductTable[tid]);

                    // Success is reported only after the popup has been queued.
                    if (applyRewardCallback != null)
                    {
                        applyRewardCallback(true, InboxItemOpenError.NONE);
                    }
                }
                else
                {
                    if (this.applyRewardCallback != null)
                    {
                        this.applyRewardCallback(false, InboxItemOpenError.UNKNOWN);
                    }
                }
            }

        }

        private void ShowTrapAutoRefillOpenSuccessPopup(BgTrapAutoRefillProductTable purchasedProduct)
        {
            // A null product queues no popup. Otherwise the popup is queued with PopupManager as a
            // NORMAL popup rather than shown directly.
            if (purchasedProduct != null)
            {
                TrapAutoRefillBuySuccessPopup.InitArguments autoRefillOpenSuccessPopupArg = new TrapAutoRefillBuySuccessPopup.InitArguments();
                autoRefillOpenSuccessPopupArg.titleText = LocalizationTable.instance.GetString(LocalizationType.AutoRefill_ConfirmPopupTitle);
                // The product's term fills the description placeholder.
                autoRefillOpenSuccessPopupArg.descText = string.Format(LocalizationTable.instance.GetString(LocalizationType.AutoRefill_CollectPopupDesc), purchasedProduct.term);
                // Formatted from the end time that ApplyInboxReward has just stored.
                autoRefillOpenSuccessPopupArg.remainingTimeText = string.Format(LocalizationTable.instance.GetString(LocalizationType.AutoRefill_ConfirmPopupDesc2), Main.instance.myPlayerDataManager.playerData.basicData.GetTrapAutoRefillRemainTimeInString());
                autoRefillOpenSuccessPopupArg.buttonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Confirm);
                PopupManager.instance.Enqueue<TrapAutoRefillBuySuccessPopup>(autoRefillOpenSuccessPopupArg, RenriVo.GUI.BaseSystem.BasePopup.PopupType.NORMAL);
            }
        }
        
        #region HandleData
        /// <summary>
        /// Returns the inherited isValid flag. Both TID checks clear it and return at once. The
        /// local tid hides the property, so validating does not set the property.
        /// </summary>
        public override bool IsValid(Dictionary<string, object> dic)
        {
            if (base.IsValid(dic) == false)
            {
                return false;
            }

            string tid = string.Empty;
            if (dic.ContainsKey("ITEM"))
            {
                Dictionary<string, object> itemDictionary = dic.GetObject("ITEM") as Dictionary<string, object>;
                if (itemDictionary != null && itemDictionary.ContainsKey("TID"))
                {
                    tid = itemDictionary.GetString("TID");
                    if (string.IsNullOrEmpty(tid))
                    {
                        isValid = false;
                        return isValid;
                    }

                    // This is the same table that ApplyInboxReward indexes by tid, so passing this
                    // check keeps that lookup from missing.
                    if (BgTable.instance.bgTrapAutoRefillProductTable.ContainsKey(tid) == false)
                    {
                        isValid = false;
                        return isValid;
                    }
                }
                else
                {
                    isValid = false;
                }
            }
            else
            {
                // Missing ITEM is invalid; an ITEM block without TID is invalid too.
                isValid = false;
            }

            return isValid;
        }

        public override Dictionary<string, object> Serialize()
        {
            // Writes TYPE and TID into a new ITEM block, matching the keys that Deserialize reads.
            Dictionary<string, object> dic = base.Serialize();
            Dictionary<string, object> itemData = new Dictionary<string, object>();
            itemData.Add("TYPE", type);
            itemData.Add("TID", tid);
            dic.Add("ITEM", itemData);
            return dic;
        }

        public override void Deserialize(Dictionary<string, object> dic)
        {
            try
            {
                if (dic != null)
                {
                    // The base read comes first, and entries it marked invalid skip the ITEM
                    // block.
                    base.Deserialize(dic);

                    if (isValid == false)
                    {
                        return;
                    }

                    if (dic.ContainsKey("ITEM"))
                    {
                        Dictionary<string, object> itemDictionary = dic.GetObject("ITEM") as Dictionary<string, object>;
                        if (itemDictionary != null && itemDictionary.ContainsKey("TYPE"))
                        {
                            // The upper-cased TYPE string must name an InboxItemType member, or
                            // Enum.Parse throws.
                            this.type = (InboxItemType)Enum.Parse(typeof(InboxItemType), itemDictionary.GetString("TYPE").ToUpper());
                        }
                        if (itemDictionary != null && itemDictionary.ContainsKey("TID"))
                        {
                            this.tid = itemDictionary.GetString("TID");
                        }
                    }
                }
                else
                {
                }
            }
            catch (KeyNotFoundException)
            {
            }
        }
        #endregion
    }
}
