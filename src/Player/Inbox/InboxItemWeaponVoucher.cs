/*
 * Represents an inbox entry holding one weapon voucher, identified by tid, that becomes an
 * inventory item when opened. OpenAllowed adds an inventory-full check to the base rules,
 * ApplyInboxReward creates the voucher item locally and reports success, and the remaining methods
 * check and store tid inside the nested ITEM dictionary.
 */
using System;
using System.Collections.Generic;
using RenriVo.Base;
using RenriVo.Controller;
using Player.Hero;
using Player.Inventory;

namespace Player.Inbox
{
	public class InboxItemWeaponVoucher : InboxItem
	{
		public InboxItemWeaponVoucher(string uniqueId, InboxData inboxData, bool isServerInboxItem)
		{
			id = uniqueId;
			this.inboxData = inboxData;
			type = InboxItemType.WEAPON_VOUCHER;
			this.isServerInboxItem = isServerInboxItem;
		}
		
		/// <summary>
		/// Voucher table id; IsValid requires it to resolve in the hero equipment voucher table.
		/// </summary>
		public string tid
		{
			get;
			set;
		}
		
		public override bool OpenAllowed(out InboxItemOpenError errorType)
		{
			if (base.OpenAllowed(out errorType))
			{
				// Checked only after the base rules pass, so INVENTORY_FULL replaces the error
				// only in that case.
				if (!Main.instance.myPlayerDataManager.playerData.inventoryData.isFull)
					return true;
				
				errorType = InboxItemOpenError.INVENTORY_FULL;
				return false;
			}
			return false;
		}
		
		protected override void ApplyInboxReward(InboxItem.ApplyInboxRewardDelegate callback, InboxItemOpenError errorType, object arg)
		{
			// A null unique id makes the inventory generate the next numeric id.
			Main.instance.myPlayerDataManager.playerData.inventoryData.CreateInventoryItem(null, this.tid, InventoryItemType.WEAPON_VOUCHER);
			if (callback != null)
				callback(true, errorType);
		}
		
		public override bool IsValid(Dictionary<string, object> dic)
		{
			if (!base.IsValid(dic))
				return false;
			
			// A missing ITEM marks the item invalid, as does a TID that is empty or not in the
			// voucher table; an ITEM without TID keeps the base result.
			if (dic.ContainsKey("ITEM"))
			{
				Dictionary<string, object> item = dic.GetObject("ITEM") as Dictionary<string, object>;
				if (item != null && item.ContainsKey("TID"))
				{
					string arg = item.GetString("TID");
					if (!string.IsNullOrEmpty(arg))
					{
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
