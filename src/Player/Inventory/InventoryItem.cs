/*
 * Represents one inventory entry: a unique id, a product table id and a type, plus a
 * HeroEquipmentObject that carries the upgrade level and wing stats. The grade properties choose
 * by type between the equipment product table, a fixed value or the equipment object for wings,
 * and the voucher table. Serialize and Deserialize map these fields to a flat dictionary, with the
 * product id stored under a key that OptimizationKeyTable supplies.
 */
using System;
using System.Collections.Generic;
using RenriVo.Base;
using RenriVo.Controller;
using Player.Hero;
using Player.Inventory;

namespace Player.Inventory
{
	public class InventoryItem
	{
		public HeroEquipmentObject heroEquipmentObject = new HeroEquipmentObject();
		
		public InventoryItem()
		{
			
		}
		
		/// <summary>
		/// Items built with the parameterless constructor get these values only from Deserialize
		/// and keep a null inventoryData.
		/// </summary>
		public InventoryItem(InventoryData inventoryData, string uid, string productTableId, InventoryItemType type)
		{
			this.uid = uid;
			this.productTableId = productTableId;
			this.type = type;
			this.inventoryData = inventoryData;
		}
		
		public string uid
		{
			get; 
			private set;
		}
		
		public string productTableId
		{
			get;
			private set; 
		}
		
		public InventoryItemType type
		{
			get;
			private set;
		}
		
		public string heroType
		{
			get
			{
				// Every other type returns an empty string without a table lookup.
				if (type == InventoryItemType.EQUIPMENT)
				{
					HeroEquipmentProductTable productTable = HeroTable.instance.GetEquipmentProductTable(productTableId);
					return productTable.heroType;
				}
				return string.Empty;
			}
		}
		
		public int heroGrade
		{
			get
			{
				if (type == InventoryItemType.EQUIPMENT)
				{
					// get equipment product table.
					HeroEquipmentProductTable equipmentProductTable = HeroTable.instance.GetEquipmentProductTable(productTableId);
					// Equipment takes the grade of the hero that its product table names.
					return HeroTable.instance.GetHeroProductTable(equipmentProductTable.heroType).grade; 
				}
				else if(type == InventoryItemType.WING || type == InventoryItemType.WING_VOUCHER)
				{
					// Wing and wing voucher items report a fixed grade of 7 with no table lookup.
					return 7;	
				}
				
				// get equipment voucher table.
				HeroEquipmentVoucherTable data = HeroTable.instance.heroEquipmentVoucherTables[productTableId];
				// Every remaining type reads its hero grade from the voucher table entry for
				// productTableId.
				return data.heroGrade;
			}
		}
		
		public int itemGrade
		{
			get
			{
				if (type == InventoryItemType.EQUIPMENT)
				{
					// get equipment product table.
					HeroEquipmentProductTable equipmentProductTable = HeroTable.instance.GetEquipmentProductTable(productTableId);
					return equipmentProductTable.grade; 
				}
				else if(type == InventoryItemType.WING || type == InventoryItemType.WING_VOUCHER)
				{
					// Wing grade comes from the equipment object rather than a table.
					return heroEquipmentObject.wingGrade;	
				}
				
				// get equipment voucher table.
				HeroEquipmentVoucherTable data = HeroTable.instance.heroEquipmentVoucherTables[productTableId];
				return data.equipmentGrade;
			}
		}
		
		public InventoryData inventoryData
		{
			get;
			private set;
		}
		
		public virtual Dictionary<string, object> Serialize()
		{
			// Keys must match the ones Deserialize reads; TYPE is written as the enum name so
			// Enum.Parse can read it back.
			return new Dictionary<string, object>()
			{
				{"UID", uid},
				{RenriVo.Base.OptimizationKeyTable.instance.GetReplaceKey("PRODUCTTABLE_ID"), productTableId},
				{"TYPE", type.ToString()},
				{"UP_LV", heroEquipmentObject.upgradeLevel},
				{"SPEED", heroEquipmentObject.wingSpeedBase},
				{"HP", heroEquipmentObject.wingHpBase},
				{"DAMAGE", heroEquipmentObject.wingDamageBase}
			};
		}
		
		public virtual void Deserialize(Dictionary<string, object> inventoryItemInfo)
		{
			uid = inventoryItemInfo.GetString("UID");
			
			productTableId = inventoryItemInfo.GetString(RenriVo.Base.OptimizationKeyTable.instance.GetReplaceKey("PRODUCTTABLE_ID"));
		
			// Enum.Parse here is case-sensitive, matching the names Serialize writes.
			type = (InventoryItemType)((int)System.Enum.Parse(typeof(InventoryItemType), inventoryItemInfo.GetString("TYPE")));
		
			// The product table is attached only when a product id is present.
			if(string.IsNullOrEmpty(productTableId) == false)
				heroEquipmentObject.heroEquipmentProductTable = HeroTable.instance.GetEquipmentProductTable(productTableId);
		
			// Each stat is read only when its key exists; a missing one keeps the equipment
			// object's current value.
			if(inventoryItemInfo.ContainsKey("UP_LV"))
				heroEquipmentObject.upgradeLevel = inventoryItemInfo.GetInt("UP_LV");
				
			if(inventoryItemInfo.ContainsKey("SPEED"))
				heroEquipmentObject.wingSpeedBase = inventoryItemInfo.GetFloat("SPEED");
			
			if(inventoryItemInfo.ContainsKey("HP"))
				heroEquipmentObject.wingHpBase = inventoryItemInfo.GetInt("HP");
			
			if(inventoryItemInfo.ContainsKey("DAMAGE"))
				heroEquipmentObject.wingDamageBase = inventoryItemInfo.GetInt("DAMAGE");
		}
	}
}
