/*
 * Represents an inbox entry that creates one equipment item from a table id. IsValid requires ITEM
 * and, when TID is present, a non-empty id known to HeroTable's equipment product table.
 * Deserialize then copies TID into tid. Opening needs a non-full inventory, after which an
 * EQUIPMENT inventory item is created from tid and success is reported; Serialize writes TYPE and
 * TID under ITEM.
 */
using System;
using System.Collections.Generic;
using Player.Inventory;
using Player.Hero;
using Player.Inbox;

namespace Player.Inbox
{
	public class InboxItemEquipment : InboxItem 
	{
        public string tid { get; set; }

        public InboxItemEquipment(string uniqueId, InboxData inboxData, bool isServerInboxItem)
        {
            this.id = uniqueId;
            this.inboxData = inboxData;
            this.type = InboxItemType.EQUIPMENT;
            this.isServerInboxItem = isServerInboxItem;
        }

        #region public method

        /// <summary>
        /// Checks the base rule first; inventory fullness is read only if that passes, and a full
        /// inventory gives INVENTORY_FULL.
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
        /// Creates the item from tid with type EQUIPMENT, then reports true. Because tid is filled
        /// only by Deserialize, an item that was never deserialized passes a null id.
        /// </summary>
        protected override void ApplyInboxReward (InboxItem.ApplyInboxRewardDelegate callback, InboxItemOpenError errorType, object arg)
        {
            RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.inventoryData.CreateInventoryItem(null, tid, InventoryItemType.EQUIPMENT);
            if (callback != null)
                callback(true, errorType);
        }

        /// <summary>
        /// An empty TID, or one with no HeroEquipmentProductTable, clears isValid. An ITEM lacking
        /// TID keeps the base result, and a missing ITEM clears it.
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
                    if (!string.IsNullOrEmpty(tmpTid))
                    {
                        HeroEquipmentProductTable table = Player.Hero.HeroTable.instance.GetEquipmentProductTable(tmpTid);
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
                // Returns before reading ITEM when the base pass marked the record invalid.
                if (!this.isValid) return;

                if (dic.ContainsKey("ITEM"))
                {
                    Dictionary<string, object> itemDic = dic.GetObject("ITEM") as Dictionary<string, object>;

                    // TYPE is upper-cased before parsing, so a lower-case name still matches the
                    // enum. A name that matches nothing makes Enum.Parse throw ArgumentException,
                    // which the catch below does not handle.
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
