/*
 * Represents an inbox entry that grants a boosting coupon identified by a table id. IsValid checks
 * the raw ITEM.TID against BoostingTable. Deserialize copies TID into tid and resolves the
 * matching BoostingCouponTable, and Serialize writes TYPE and TID back under ITEM. Opening hands
 * the whole item to the player's boosting data to use the coupon, then reports success to the
 * caller.
 */
using System;
using System.Collections.Generic;
using Player.Inventory;
using Player.Hero;
using Player.Inbox;
using Player.Boosting;
using Player.Boosting.Tables;

namespace Player.Inbox
{
	public class InboxItemBoosting : InboxItem 
	{
        public string tid { get; set; }
        /// <summary>
        /// Resolved from tid during Deserialize; it stays null if the lookup finds nothing or
        /// Deserialize never reaches the TID branch.
        /// </summary>
        public BoostingCouponTable boostingTable { get; set; }

        public InboxItemBoosting(string uniqueId, InboxData inboxData, bool isServerInboxItem)
        {
            this.id = uniqueId;
            this.inboxData = inboxData;
            this.type = InboxItemType.BOOSTING;
            this.isServerInboxItem = isServerInboxItem;
        }

        #region public method

        /// <summary>
        /// Any failure from the base check is reported as INVALID_INBOX_ITEM, replacing whatever
        /// error code the base produced.
        /// </summary>
        public override bool OpenAllowed(out InboxItemOpenError errorType)
        {
            if (base.OpenAllowed(out errorType))
                return true;
            else
            {
                errorType = InboxItemOpenError.INVALID_INBOX_ITEM;
                return false;
            }

        }

		#endregion
		
		#region protected method
		
        /// <summary>
        /// Keeps the callback in applyRewardCallback before using the coupon, then calls it with
        /// true. UseBoostingCoupon receives this item itself, so whatever it reads comes from the
        /// fields Deserialize filled.
        /// </summary>
        protected override void ApplyInboxReward (InboxItem.ApplyInboxRewardDelegate callback, InboxItemOpenError errorType, object arg)
        {
            applyRewardCallback = callback;
            RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.boostingData.UseBoostingCoupon(this);
            if (callback != null)
                callback(true, errorType);
        }

        /// <summary>
        /// Narrows the base result: a missing ITEM, an empty TID, or a TID with no BoostingTable
        /// entry clears isValid. An ITEM without a TID key leaves the flag as the base set it.
        /// </summary>
        public override bool IsValid (Dictionary<string, object> dic)
        {
            if (!base.IsValid(dic))
                return false;

            if (dic.ContainsKey("ITEM"))
            {
                Dictionary<string, object> itemDic = dic.GetObject("ITEM") as Dictionary<string, object>;
                if (itemDic != null && itemDic.ContainsKey("TID"))
                {
                    string tmpTid = itemDic.GetString("TID");
                    if (!string.IsNullOrEmpty(tmpTid))
                    {
                        BoostingCouponTable table = BoostingTable.instance.GetBoostingTable(tmpTid);
                        if (table == null)
                            isValid = false;
                    }
                    else
                        isValid = false;
                }
            }
            else
                isValid = false;

            return this.isValid;
        }

        public override Dictionary<string, object> Serialize ()
        {
            Dictionary<string, object> dic = base.Serialize ();

            Dictionary<string, object> itemDic = new Dictionary<string, object>();
            itemDic.Add("TYPE", type);
            itemDic.Add("TID", tid);

            dic.Add("ITEM", itemDic);
            return dic;
        }

        public override void Deserialize (Dictionary<string, object> dic)
        {
		    try
			{
            if (dic != null)
            {
                base.Deserialize(dic);
                // Stops before reading ITEM when the base pass marked the record invalid, leaving
                // tid and boostingTable unset.
                if (!this.isValid) return;

                if (dic.ContainsKey("ITEM"))
                {
                    Dictionary<string, object> itemDic = dic.GetObject("ITEM") as Dictionary<string, object>;

                    if (itemDic != null && itemDic.ContainsKey("TYPE"))
                        type = (InboxItemType)System.Enum.Parse(typeof(InboxItemType), itemDic.GetString("TYPE").ToUpper());
                    if (itemDic != null && itemDic.ContainsKey("TID"))
                    {
                        tid = itemDic.GetString("TID");
                        boostingTable = BoostingTable.instance.GetBoostingTable(tid);
                    }
                }
            }
            else
            {
            }

			}
			catch (KeyNotFoundException e)
			{
			}            
        }
		#endregion
		
	}
}
