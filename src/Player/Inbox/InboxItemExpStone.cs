/*
 * Represents an inbox entry granting experience stones of one grade. The grade travels under the
 * TID key in both Serialize and Deserialize, next to CNT and TYPE inside ITEM. IsValid rejects a
 * negative or unreadable CNT and an empty TID. Opening asks the player's exp stone data to add
 * count stones of that grade, then passes that call's success or failure to the callback.
 */
using System;
using System.Collections.Generic;

namespace Player.Inbox
{
	public class InboxItemExpStone : InboxItem 
	{
        /// <summary>
        /// Stored under the dictionary key TID rather than a key named after the field.
        /// </summary>
        public string grade { get; set; }
        /// <summary>
        /// Starts at 0 unless the constructor receives a value; Deserialize overwrites it from CNT.
        /// </summary>
        public int count { get; set; }

        public InboxItemExpStone(string uniqueId, InboxData inboxData, bool isServerInboxItem, int count = 0)
        {
            this.id = uniqueId;
            this.inboxData = inboxData;
            this.type = InboxItemType.EXP_STONE;
            this.count = count;
            this.isServerInboxItem = isServerInboxItem;
        }

        #region public method

        /// <summary>
        /// Only the base rule decides; nothing about stone storage is checked before adding.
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
        /// If AddExpStones fails the callback is invoked with a failure result, so the caller
        /// always hears success or failure.
        /// </summary>
        protected override void ApplyInboxReward (InboxItem.ApplyInboxRewardDelegate callback, InboxItemOpenError errorType, object arg)
        {
            // On both paths the callback receives the error code this method was given; a failed
            // add sets no specific code of its own.
            if (!RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.expStonesData.AddExpStones(grade, count))
            {
                if (callback != null)
                    callback(false, errorType);
                return;
            }
            if (callback != null)
                callback(true, errorType);
        }

        /// <summary>
        /// A CNT of 0 passes and -5 fails, and a CNT that GetInt cannot read clears isValid through
        /// the catch. TID is checked only for emptiness, with no table lookup for the grade.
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
                        if (string.IsNullOrEmpty(tmpTid))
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
            itemDic.Add("CNT", count);
            // The grade goes under TID so that IsValid and Deserialize read it back from that same
            // key.
            itemDic.Add("TID", grade);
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
                // Returns before reading ITEM when the base pass left the record invalid, so grade
                // stays null and count keeps its constructor value.
                if (!this.isValid) return;

                if (dic.ContainsKey("ITEM"))
                {
                    Dictionary<string, object> itemDic = dic.GetObject("ITEM") as Dictionary<string, object>;

                    if (itemDic != null && itemDic.ContainsKey("TYPE"))
                        type = (InboxItemType)System.Enum.Parse(typeof(InboxItemType), itemDic.GetString("TYPE").ToUpper());
                    if (itemDic != null && itemDic.ContainsKey("CNT"))
                        count = itemDic.GetInt("CNT");
                    if (itemDic != null && itemDic.ContainsKey("TID"))
                        grade = itemDic.GetString("TID");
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
