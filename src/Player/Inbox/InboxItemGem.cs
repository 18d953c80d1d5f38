/*
 * Represents an inbox entry granting a count of gems. IsValid requires ITEM and rejects a negative
 * or unreadable CNT. Deserialize fills count from CNT, and Serialize writes TYPE and CNT under
 * ITEM. Opening adds count gems to basic data, records the earn event tagged INBOX with the same
 * count, and reports success.
 */
using System;
using System.Collections.Generic;
using RenriVo.Controller;
using RenriVo.Manager;
using static Player.PlayerData;

namespace Player.Inbox
{
	public class InboxItemGem : InboxItem 
	{
        /// <summary>
        /// Defaults to 0 from the constructor, so until Deserialize reads CNT, opening calls
        /// AddGems with 0.
        /// </summary>
        public int count { get; set; }

        public InboxItemGem(string uniqueId, InboxData inboxData, bool isServerInboxItem, int count = 0)
        {
            this.id = uniqueId;
            this.inboxData = inboxData;
            this.type = InboxItemType.GEM;
            this.count = count;
            this.isServerInboxItem = isServerInboxItem;
        }

        #region public method

        /// <summary>
        /// No capacity limit applies to gems; only the base rule and its error code matter.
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
        /// Credits the gems before tracking the earn event, then calls the callback with true. Both
        /// calls use the same count, so a CNT of 50 passes 50 to each.
        /// </summary>
        protected override void ApplyInboxReward (InboxItem.ApplyInboxRewardDelegate callback, InboxItemOpenError errorType, object arg)
        {
            RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.basicData.AddGems(count);
            FiveRocksManager.instance.TrackEarnGem(FiveRocksManager.GEM_EARN_TYPE.INBOX, count, null);
            if (callback != null)
                callback(true, errorType);
        }

        /// <summary>
        /// Gem entries carry no TID, so only CNT is checked. A CNT of 0 passes, while -1 or a value
        /// GetInt throws on clears isValid; an ITEM without CNT keeps the base result.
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
                // Returns without reading ITEM when the base pass left the record invalid.
                if (!this.isValid) return;

                if (dic.ContainsKey("ITEM"))
                {
                    Dictionary<string, object> itemDic = dic.GetObject("ITEM") as Dictionary<string, object>;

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
