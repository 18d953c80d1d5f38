/*
 * Represents an inbox entry for a wing, identified by tid, that can be opened only while the
 * inventory has room. The reward step does not build the item from tid: it reads a finished item
 * from the response passed as arg under gamedata/equip_item, adds it to the inventory and queues a
 * result popup. IsValid, Serialize and Deserialize check and store tid in the nested ITEM
 * dictionary.
 */
using System;
using System.Collections.Generic;
using RenriVo.AssistantSystem.J;
using RenriVo.Controller;
using Player.Hero;
using Player.Inventory;
using RenriVo.Base;
using RenriVo.Manager;

namespace Player.Inbox
{
	public class InboxItemWing : InboxItem
	{
		public InboxItemWing(string uniqueId, InboxData inboxData, bool isServerInboxItem)
		{
			id = uniqueId;
			this.inboxData = inboxData;
			type = InboxItemType.WING;
			this.isServerInboxItem = isServerInboxItem;
		}
		
		public string tid
		{
			get;
			set;
		}
		
		public override bool OpenAllowed(out InboxItemOpenError errorType)
		{
			if (base.OpenAllowed(out errorType))
			{
				if (!Main.instance.myPlayerDataManager.playerData.inventoryData.isFull)
					return true;
				
				errorType = InboxItemOpenError.INVENTORY_FULL;
				return false;
			}
			return false;
		}
		
		protected override void ApplyInboxReward(InboxItem.ApplyInboxRewardDelegate callback, InboxItemOpenError errorType, object arg)
		{
			// If arg is not a dictionary or lacks gamedata, nothing is added, but the callback
			// below still reports success.
			Dictionary<string, object> argDic = arg as Dictionary<string, object>;
			if (argDic != null && argDic.ContainsKey("gamedata"))
			{
				// gamedata is used without a null check, so it must be a dictionary whenever the
				// key is present.
				Dictionary<string, object> obj = argDic.GetObject("gamedata") as Dictionary<string, object>;
				if (obj.ContainsKey("equip_item"))
				{
					InventoryItem newWing = new InventoryItem();
					// The item's uid, product id, type and wing stats all come from equip_item,
					// not from tid.
					newWing.Deserialize(obj["equip_item"] as Dictionary<string, object>);
					Main.instance.myPlayerDataManager.playerData.inventoryData.AddItem(newWing);
					
					// Looked up by the received item's own product id, and supplies the hero id
					// shown in the popup.
					HeroEquipmentProductTable equipmentProductTable = HeroTable.instance.GetEquipmentProductTable(newWing.productTableId);
			
					RenriVo.GUI.Popup.HeroWingSummonResultPopup.InitArguments popupArguments = new RenriVo.GUI.Popup.HeroWingSummonResultPopup.InitArguments();
					popupArguments.heroEquipmentObject= newWing.heroEquipmentObject;
					popupArguments.heroId = equipmentProductTable.id;
					popupArguments.itemId = newWing.uid;
					RenriVo.GUI.BaseSystem.PopupManager.instance.Enqueue<RenriVo.GUI.Popup.HeroWingSummonResultPopup>(popupArguments, RenriVo.GUI.BaseSystem.BasePopup.PopupType.NORMAL);
				}
			}
			// Runs whether or not an item was added.
			if (callback != null)
				callback(true, errorType);
		}
		
		public override bool IsValid(Dictionary<string, object> dic)
		{
			if (!base.IsValid(dic))
				return false;
			
			if (dic.ContainsKey("ITEM"))
			{
				Dictionary<string, object> item = dic.GetObject("ITEM") as Dictionary<string, object>;
				if (item != null && item.ContainsKey("TID"))
				{
					string arg = item.GetString("TID");
					if (!string.IsNullOrEmpty(arg))
					{
						// Here tid must resolve in the equipment product table, not the voucher
						// table.
						if (HeroTable.instance.GetHeroEquipmentProductTable(arg) == null)
							this.isValid = false;
					}
					else
						this.isValid = false;
				}
			}
			else
				isValid = false;
			
			return isValid;
		}
		
		public override Dictionary<string, object> Serialize()
		{
			Dictionary<string, object> serialized = base.Serialize();
			
			Dictionary<string, object> item = new Dictionary<string, object>();
			item.Add("TYPE", type);
			item.Add("TID", tid);
			
			serialized.Add("ITEM", item);
			
			return serialized;
		}
		
		public override void Deserialize(Dictionary<string, object> dic)
		{
			try
			{
				if (dic != null)
				{
					base.Deserialize(dic);
					if(isValid == false)
						return;
					
					if (dic.ContainsKey("ITEM"))
					{
						Dictionary<string, object> item = dic.GetObject("ITEM") as Dictionary<string, object>;
						if (item != null && item.ContainsKey("TYPE"))
						{
							// Upper-casing TYPE lets lowercase names in the data parse.
							type = (InboxItemType)((int)System.Enum.Parse(typeof(InboxItemType), item.GetString("TYPE").ToUpper()));
						}
						
						if (item != null && item.ContainsKey("TID"))
						{
							tid = item.GetString("TID");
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
