/*
 * Represents an inbox entry granting gold, which goes into the player's gold storage. Opening is
 * refused when that storage is already full; otherwise StoreGold receives count and the callback
 * reports success. IsValid requires ITEM and, when CNT is present, a non-negative readable value.
 * Serialize and Deserialize carry TYPE and CNT under ITEM.
 */
using System;
using System.Collections.Generic;
using RenriVo.Controller;
using static Player.PlayerData;


namespace Player.Inbox
{
	public class InboxItemGold : InboxItem 
	{
        /// <summary>
        /// Starts at 0 unless the constructor receives a value, and is replaced by CNT in
        /// Deserialize.
        /// </summary>
        public int count { get; set; }

        public InboxItemGold(string uniqueId, InboxData inboxData, bool isServerInboxItem, int count = 0)
        {
            this.id = uniqueId;
            this.inboxData = inboxData;
            this.type = InboxItemType.GOLD;
            this.count = count;
            this.isServerInboxItem = isServerInboxItem;
        }

        #region public method

        /// <summary>
        /// The base rule runs first, and on its failure the base error code is kept. Only a full
        /// storage gives INSUFFICIENT_GOLD_STORAGE, so a partly filled storage still lets the item
        /// open.
        /// </summary>
        public override bool OpenAllowed(out InboxItemOpenError errorType)
        {
            if (base.OpenAllowed(out errorType))
            {
                if (!RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.bgData.isGoldStorageFull)
                    return true;
                else
                {
                    errorType = InboxItemOpenError.INSUFFICIENT_GOLD_STORAGE;
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

		#endregion
		
		#region protected method
		
        /// <summary>
        /// StoreGold writes the storage amount back into curStorageAmount, and the callback reports
        /// true once StoreGold returns, whatever that amount is.
        /// </summary>
        protected override void ApplyInboxReward (InboxItem.ApplyInboxRewardDelegate callback, InboxItemOpenError errorType, object arg)
        {
            int curStorageAmount = 0;
            RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.bgData.StoreGold(count, out curStorageAmount);
            if (callback != null)
                callback(true, errorType);
        }

        /// <summary>
        /// A CNT of 0 passes, while a negative CNT or one GetInt throws on clears isValid. No TID
        /// is expected for gold.
        /// </summary>
        public override bool IsValid (Dictionary<string, object> dic)
        {
            if (!base.IsValid(dic))
                return false;

            if (dic.ContainsKey("ITEM"))
            {
                Dictionary<string, object> itemDic = dic.GetObject("ITEM") as Dictionary<string, object>;

                if (itemDic != null && itemDic.ContainsKey("CNT"))
                {
                    try
                    {
                        int tmpCount = itemDic.GetInt("CNT");
                        if (tmpCount < 0)
                            isValid = false;
                    }
                    catch (Exception e)
                    {
                        string tmpCount = itemDic.GetString("CNT");
                        isValid = false;
                    }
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
            itemDic.Add("CNT", count);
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
                // Returns before reading ITEM when the base pass marked the record invalid,
                // leaving count as constructed.
                if (!this.isValid) return;

                if (dic.ContainsKey("ITEM"))
                {
                    Dictionary<string, object> itemDic = dic.GetObject("ITEM") as Dictionary<string, object>;

                    // TYPE is upper-cased before parsing, so a lower-case name still matches. An
                    // unmatched name makes Enum.Parse throw ArgumentException, which escapes the
                    // KeyNotFoundException handler.
                    if (itemDic != null && itemDic.ContainsKey("TYPE"))
                        type = (InboxItemType)System.Enum.Parse(typeof(InboxItemType), itemDic.GetString("TYPE").ToUpper());
                    if (itemDic != null && itemDic.ContainsKey("CNT"))
                        count = itemDic.GetInt("CNT");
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
