/*
 * Represents an inbox entry granting a number of emblems of one table id. IsValid rejects a CNT
 * that is negative or unreadable, and a TID that is empty or absent from HeroTable's emblem table.
 * Deserialize then fills tid and count. Opening adds the emblems straight to inventory and reports
 * success, and Serialize writes TYPE, TID and CNT under ITEM.
 */
using System;
using System.Collections.Generic;
using Player.Inventory;
using Player.Hero;
using Player.Inbox;

namespace Player.Inbox
{
	public class InboxItemEmblem : InboxItem 
	{
        public string tid { get; set; }
        /// <summary>
        /// Defaults to 1 from the constructor and is replaced by CNT when Deserialize finds that
        /// key.
        /// </summary>
        public int count { get; set; }

        public InboxItemEmblem(string uniqueId, InboxData inboxData, bool isServerInboxItem, int count = 1)
        {
            this.id = uniqueId;
            this.inboxData = inboxData;
            this.type = InboxItemType.EMBLEM;
            this.isServerInboxItem = isServerInboxItem;
            this.count = count;
        }

        #region public method

        /// <summary>
        /// There is no inventory capacity check here; only the base rule decides, and its error
        /// code passes through unchanged.
        /// </summary>
        public override bool OpenAllowed(out InboxItemOpenError errorType)
        {
            if (base.OpenAllowed(out errorType))
                return true;
            else
            {
                return false;
            }
        }

		#endregion
		
		#region protected method
		
        /// <summary>
        /// Passes tid and count to AddEmblem, then calls the callback with true. For example, a
        /// deserialized CNT of 3 hands AddEmblem the pair (tid, 3).
        /// </summary>
        protected override void ApplyInboxReward (InboxItem.ApplyInboxRewardDelegate callback, InboxItemOpenError errorType, object arg)
        {
            RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.inventoryData.AddEmblem(tid, count);
            if (callback != null)
                callback(true, errorType);
        }

        /// <summary>
        /// A CNT of 0 passes, while -1 or a value GetInt throws on clears isValid. Each key is
        /// checked only if present, so an ITEM with neither key keeps the base result; a missing
        /// ITEM always clears it.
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
                        isValid = false;
                    }
                }
                if(itemDic != null && itemDic.ContainsKey("TID"))
                {
                    try
                    {
                        string tmpTid = itemDic.GetString("TID");
                        // The empty check comes first, so the emblem table lookup is skipped for
                        // an empty id.
                        if (string.IsNullOrEmpty(tmpTid) || Player.Hero.HeroTable.instance.GetEmblemTable(tmpTid) == null)
                            isValid = false;
                    }
                    catch (Exception e)
                    {
                        string tmpTid = itemDic.GetString("TID");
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
            itemDic.Add("TID", tid);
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
                // Skips ITEM when the base pass left the record invalid, so tid and count keep
                // their constructor values.
                if (!this.isValid) return;

                if (dic.ContainsKey("ITEM"))
                {
                    Dictionary<string, object> itemDic = dic.GetObject("ITEM") as Dictionary<string, object>;

                    if (itemDic != null && itemDic.ContainsKey("TYPE"))
                        type = (InboxItemType)System.Enum.Parse(typeof(InboxItemType), itemDic.GetString("TYPE").ToUpper());
                    if (itemDic != null && itemDic.ContainsKey("TID"))
                        tid = itemDic.GetString("TID");
                    // CNT is taken as given here; the non-negative rule is enforced only in
                    // IsValid.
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
