/*
 * Represents an inbox entry for a nickname change, keyed by a table id that is checked against
 * ShopTable's nickname change entries. Opening requires the base check to pass and the inventory
 * not to be full. The reward step only reports success to the callback and changes no player data
 * itself. Serialize and Deserialize carry TYPE and TID inside an ITEM sub-dictionary.
 */
using System;
using System.Collections.Generic;
using Player.Inventory;
using Player.Hero;
using Player.Inbox;
using RenriVo.Base;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Windows;
namespace Player.Inbox
{
	public class InboxItemChangeNickname : InboxItem 
	{
        /// <summary>
        /// Set only by Deserialize; IsValid reads TID from the dictionary without storing it here.
        /// </summary>
        public string tid { get; set; }
        public InboxItemChangeNickname(string uid, InboxData inboxData, bool isServerInboxItem)
        {
            this.id = uid;
            this.inboxData = inboxData;
            this.type = InboxItemType.CHANGE_NICK;
            this.isServerInboxItem = isServerInboxItem;
        }

		#region public method
		
        /// <summary>
        /// A full inventory blocks opening with INVENTORY_FULL, while a base failure keeps the
        /// base's own error code.
        /// </summary>
        public override bool OpenAllowed(out InboxItemOpenError errorType)
        {
            if (base.OpenAllowed(out errorType))
            {
                if (!RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.inventoryData.isFull)
                    return true;
                else
                {
                    errorType = InboxItemOpenError.INVENTORY_FULL;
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
        /// Calls the callback with true and the error code it was given; no reward is applied
        /// inside this method.
        /// </summary>
        protected override void ApplyInboxReward (InboxItem.ApplyInboxRewardDelegate callback, InboxItemOpenError errorType, object arg)
        {
            if (callback != null)
                callback(true, errorType);
        }

        /// <summary>
        /// A missing ITEM, an empty TID, or a TID with no ChangeNicknameTable clears isValid. An
        /// ITEM without a TID key leaves the base result in place.
        /// </summary>
        public override bool IsValid (Dictionary<string, object> dic)
        {
            if (!base.IsValid(dic))
                return false;

            if (dic.ContainsKey("ITEM"))
            {
                Dictionary<string, object> itemDic = dic.GetObject("ITEM") as Dictionary<string, object>;
                if(itemDic != null && itemDic.ContainsKey("TID"))
                {
                    string tmpTid = itemDic.GetString("TID");
                    if (string.IsNullOrEmpty(tmpTid))
                        isValid = false;

                    ChangeNicknameTable nicknameTable = ShopTable.instance.GetChangeNicknameTable(tmpTid);
                    if (nicknameTable == null)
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

        /// <summary>
        /// Reads ITEM only when the base pass kept the record valid. TYPE is upper-cased before
        /// Enum.Parse, so "change_nick" maps to CHANGE_NICK. An unknown name throws
        /// ArgumentException, which the KeyNotFoundException handler does not catch.
        /// </summary>
        public override void Deserialize (Dictionary<string, object> dic)
        {
		    try
			{
            if (dic != null)
            {
                base.Deserialize(dic);
                if (!this.isValid) return;

                if (dic.ContainsKey("ITEM"))
                {
                    Dictionary<string, object> itemDic = dic.GetObject("ITEM") as Dictionary<string, object>;

                    if (itemDic != null && itemDic.ContainsKey("TYPE"))
                        type = (InboxItemType)System.Enum.Parse(typeof(InboxItemType), itemDic.GetString("TYPE").ToUpper());
                    if (itemDic != null && itemDic.ContainsKey("TID"))
                        tid = itemDic.GetString("TID");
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
