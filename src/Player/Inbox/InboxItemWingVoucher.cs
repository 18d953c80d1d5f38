/*
 * Represents an inbox entry for a wing voucher whose reward is granted by a server request rather
 * than locally. ApplyInboxReward stores the caller's callback in applyRewardCallback and sends a
 * summon request. SummonCallback later reports the outcome through that stored callback, then adds
 * the returned wing to the inventory and queues a result popup. IsValid, Serialize and Deserialize
 * check and store tid in the nested ITEM dictionary.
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
	public class InboxItemWingVoucher : InboxItem
	{
		public InboxItemWingVoucher(string uniqueId, InboxData inboxData, bool isServerInboxItem)
		{
			id = uniqueId;
			this.inboxData = inboxData;
			type = InboxItemType.WING_VOUCHER;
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
			// Stored in a field because the result arrives later in SummonCallback; a second call
			// before the response replaces it.
			applyRewardCallback = callback;
			if(isServerInboxItem == false)
			{
				// The two requests differ only in their second argument: 1 when isServerInboxItem
				// is false, 0 when it is true.
				NetworkManager.instance.RequestSummonWingVoucher(id, 1, new DelegateCallbackDictionary(SummonCallback));
			}
			else
			{
				NetworkManager.instance.RequestSummonWingVoucher(id, 0, new DelegateCallbackDictionary(SummonCallback));	
			}
		}
		
		private void SummonCallback(ServerErrorType errorType, Dictionary<string, object> dicData)
		{
			// A server error reports failure with error NONE and skips the inventory update.
			if(errorType != ServerErrorType.NO)
			{
				if(applyRewardCallback != null)
					applyRewardCallback(false, InboxItemOpenError.NONE);
				return;		
			}
			// Success is reported before the wing is added, so the callback runs before the
			// inventory and popup change.
			if(applyRewardCallback != null)
				applyRewardCallback(true, InboxItemOpenError.NONE);
			InventoryItem newWing = null;
			
			// If the response lacks inventory_wing_item, success has already been reported but no
			// item is added.
			if(dicData != null && dicData.ContainsKey("inventory_wing_item"))
			{
				newWing = new InventoryItem();
				newWing.Deserialize(dicData["inventory_wing_item"] as Dictionary<string, object>);
				Main.instance.myPlayerDataManager.playerData.inventoryData.AddItem(newWing);
				
				// Looked up by the received item's product id to fill the popup's hero id.
				HeroEquipmentProductTable equipmentProductTable = HeroTable.instance.GetEquipmentProductTable(newWing.productTableId);
		
				RenriVo.GUI.Popup.HeroWingSummonResultPopup.InitArguments popupArguments = new RenriVo.GUI.Popup.HeroWingSummonResultPopup.InitArguments();
				popupArguments.heroEquipmentObject= newWing.heroEquipmentObject;
				popupArguments.heroId = equipmentProductTable.id;
				popupArguments.itemId = newWing.uid;
				RenriVo.GUI.BaseSystem.PopupManager.instance.Enqueue<RenriVo.GUI.Popup.HeroWingSummonResultPopup>(popupArguments, RenriVo.GUI.BaseSystem.BasePopup.PopupType.NORMAL);
			}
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
						// tid must exist in the equipment voucher table.
						if (HeroTable.instance.GetHeroEquipmentVoucherTable(arg) == null)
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
