/*
 * Holds the player's inventory: equipment-like items keyed by unique id, a separate count per
 * emblem id, a slot limit and a running counter used to make new ids. Items enter through
 * CreateInventoryItem, which builds one with a generated or given id, or through AddItem and
 * AddWing, which take items deserialized from other data. Stored items count against the slot
 * limit that isFull and availableSpace report. Serialize and Deserialize save the items, emblems,
 * counter and limit, and Deserialize reads both a map layout (version 100) and a list layout.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using RenriVo.Base;
using RenriVo.Manager;
using Player.Inventory;

namespace Player.Inventory
{
	public class InventoryData : BaseData
	{
		/// <summary>
		/// Last number handed out by CreateUniqueId; ids are its decimal text, so after 3 ids the
		/// next one is "4".
		/// </summary>
		private int _accumCount;
		
		private Dictionary<string, InventoryItem> _equipments = new Dictionary<string, InventoryItem>();
		/// <summary>
		/// Emblem counts are kept apart from _equipments and use no inventory slots.
		/// </summary>
		private Dictionary<string, int> _emblems = new Dictionary<string, int>();
		
		/// <summary>
		/// Starts at 50 until Deserialize sets it from saved data or the config table.
		/// </summary>
		private int _inventorySlotCount = 50;
		
		public InventoryData(PlayerData playerData)
		{
			this.playerData = playerData;
			version = 100;
		}
		
		public bool isFull
		{
			get { return availableSpace == 0; }
		}

		public int availableSpace
		{
			// Clamped at zero, so a limit lowered below the item count gives 0; for example 50
			// slots and 48 items leave 2.
			get { return UnityEngine.Mathf.Max(0, inventorySlotCount - _equipments.Count); }
		}

		public int expandableInvenSlotCount
		{
			// Slots left before the configured maximum, for example 200 minus 50 gives 150, never
			// below 0.
			get { return UnityEngine.Mathf.Max(0, RenriVo.Base.ConfigDataTable.instance.equipmentLimitMaxCount - inventorySlotCount); }
		}
		
		public int count
		{
			get { return _equipments.Count; }
		}
		
		public int inventorySlotCount
		{
			get { return _inventorySlotCount; }
			set { _inventorySlotCount = value; }
		}
		
		public override void ResetGamePlayData()
		{
		}
		
		public override void ArrangeData()
		{
		}
		
		public InventoryItem CreateInventoryItem(string uniqueId, string productId, InventoryItemType type)
		{
			// With no space, nothing is created and the caller gets null.
			if (availableSpace == 0)
				return null;
			
			// A null or empty id takes the next counter value; a given id is used as is and does
			// not advance the counter.
			string id = string.IsNullOrEmpty(uniqueId) ? CreateUniqueId() : uniqueId;
			InventoryItem item = new InventoryItem(this, id, productId, type);
			
			// Only these five types are stored; an item of any other type is returned but not
			// kept.
			if (type == InventoryItemType.EQUIPMENT || type == InventoryItemType.WEAPON_VOUCHER ||
			    type == InventoryItemType.ARMOR_VOUCHER || type == InventoryItemType.WING ||
			    type == InventoryItemType.WING_VOUCHER)
			{
				_equipments.Add(id, item);
			}
			
			return item;
		}
		
		public InventoryItem CreateInventoryItem(string productId, InventoryItemType type)
		{
			// The id is generated before the space check, so the counter advances even when the
			// call returns null.
			return CreateInventoryItem(CreateUniqueId(), productId, type);
		}
		
		private string CreateUniqueId()
		{
			_accumCount++;
			return _accumCount.ToString();
		}

		public List<InventoryItem> equipments
		{
			get { return _equipments.Values.ToList<InventoryItem>(); }
		}

		public List<InventoryItem> GetItemByType(InventoryItemType type)
		{
			List<InventoryItem> retList = new List<InventoryItem>();
			foreach(KeyValuePair<string, InventoryItem> pair in _equipments)
			{
				if(pair.Value.type == type)
				{
					retList.Add(pair.Value);
				}
			}
			
			return retList;
		}
		
		/// <summary>
		/// Looks up by the dictionary key, which is the item's uid, and returns null when absent.
		/// </summary>
		public InventoryItem GetItem(string productid)
		{
			InventoryItem ret = null;
			if(_equipments.ContainsKey(productid) == true)
			{
				ret = _equipments[productid];
			}
			
			return ret;
		}
		
		/// <summary>
		/// A uid already present is rejected with false; a successful add also advances the id
		/// counter by one.
		/// </summary>
		public bool AddItem(InventoryItem item)
		{
			if(_equipments.ContainsKey(item.uid) == false)
			{
				_equipments.Add(item.uid, item);
				CreateUniqueId();
			}
			else
			{
				return false;	
			}
			
			return true;
		}
		
		public bool AddWing(Dictionary<string, object> wingDic)
		{
			InventoryItem invenItem = new InventoryItem();
			invenItem.Deserialize(wingDic);
			return AddItem(invenItem);
		}
			
		public bool RemoveItem(string uniqueId)
		{
			if(_equipments.ContainsKey(uniqueId) == true)
			{
				_equipments.Remove(uniqueId);
				return true;
			}
			
			return false;
		}
		
		public void SetEmblemCount(string id, int count)
		{
			// Only updates an emblem already present; an unknown id is ignored, unlike AddEmblem.
			if(_emblems.ContainsKey(id) == true)
			{
				_emblems[id] = count;
			}
		}
		
		public int GetEmblemCount(string id)
		{
			if(_emblems.ContainsKey(id) == true)
			{
				return _emblems[id];
			}
			
			return 0;
		}
		
		public void AddEmblem(string id, int count)
		{
			if(_emblems.ContainsKey(id) == true)
			{
				_emblems[id] = _emblems[id] + count;
			}
			else
			{
				_emblems.Add(id, count);
			}
		}
		
		public bool RemoveEmblem(string id, int count)
		{
			// Needs a positive stored count; removing more than is held drops the entry, so 3 held
			// minus 5 removes the emblem and still returns true.
			if(_emblems.ContainsKey(id) == true && _emblems[id] > 0)
			{
				_emblems[id] = _emblems[id] - count;
				if(_emblems[id] <= 0)
				{
					_emblems.Remove(id);
				}
				
				return true;
			}
			
			return false;
		}
		
		public override Dictionary<string, object> Serialize()
		{
			Dictionary<string, object> source = new Dictionary<string, object>();
			Dictionary<string, object> equipmentsAll = new Dictionary<string, object>();
			
			foreach (KeyValuePair<string, InventoryItem> pair in _equipments)
			{
				equipmentsAll.Add(pair.Key, pair.Value.Serialize());
			}
			
			source.Add("INVENTORY_EQUIPMENT_ITEMS", equipmentsAll);
			// VER carries the current version field, which the constructor sets to 100 and which
			// selects the read layout in Deserialize.
			source.Add("VER", version);
			
			
			source.Add("CREATED_COUNT", _accumCount);
			source.Add("LIMIT_COUNT", _inventorySlotCount);
			
			source.Add("EMBLEMS", _emblems);
			
			return source;
		}

		public override void Deserialize(Dictionary<string, object> dic)
		{
			// A missing VER counts as 0, which selects the list layout below.
			if(dic.ContainsKey("VER"))
			{
				version = dic.GetInt("VER");
			}
			else
			{
				version = 0;
			}
			
			if(version == 100)
			{
				// In the map layout, the map's own keys are ignored and each item is re-keyed by
				// its deserialized uid.
				Dictionary<string, object> equipments = dic.GetObject("INVENTORY_EQUIPMENT_ITEMS") as Dictionary<string, object>;
				foreach (KeyValuePair<string, object> pair in equipments)
				{
					InventoryItem newItem = new InventoryItem();
					newItem.Deserialize(pair.Value as Dictionary<string, object>);
					_equipments.Add(newItem.uid, newItem);
				}
			}
			else
			{
				// Any other version stores items as a plain list of item dictionaries.
				List<object> equipments = dic.GetObject("INVENTORY_EQUIPMENT_ITEMS") as List<object>;
				foreach (object obj in equipments)
				{
					InventoryItem newItem = new InventoryItem();
					newItem.Deserialize(obj as Dictionary<string, object>);
					_equipments.Add(newItem.uid, newItem);
				}
			}
			
			if (dic.ContainsKey("EMBLEMS"))
			{
				Dictionary<string, object> emblems = dic.GetObject("EMBLEMS") as Dictionary<string, object>;
				foreach (KeyValuePair<string, object> pair in emblems)
				{
					_emblems.Add(pair.Key, System.Convert.ToInt32(pair.Value));
				}
			}
			
			if (dic.ContainsKey("CREATED_COUNT"))
			{
				_accumCount = dic.GetInt("CREATED_COUNT");
			}
			
			// Without a saved limit, the slot count falls back to the config table's
			// equipmentLimitCount instead of 50.
			if (dic.ContainsKey("LIMIT_COUNT"))
			{
				_inventorySlotCount = dic.GetInt("LIMIT_COUNT");
			}
			else
			{
				_inventorySlotCount = RenriVo.Base.ConfigDataTable.instance.equipmentLimitCount;
			}
		}
	}
}
