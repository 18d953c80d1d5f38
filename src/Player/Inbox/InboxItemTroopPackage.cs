/*
 * Represents an inbox entry that carries troop counts keyed by troop type, held in one private map
 * that the accessors, the serializer and the deserializer share. Deserialize fills the map from
 * the nested ITEM/TROOPS dictionary after the base class has read the common fields, and Serialize
 * writes it back under the same keys. OpenAllowed returns false in every case, so this item never
 * passes the open check.
 */
using System;
using System.Collections.Generic;
using RenriVo.Base;
using Player.Troop;
using RenriVo.Manager;

namespace Player.Inbox
{
	public class InboxItemTroopPackage : InboxItem
	{
		/// <summary>
		/// Maps each troop type to its count; a type absent from the map reads as zero in
		/// GetTroopCount.
		/// </summary>
		private Dictionary<Player.Troop.TroopType, int> _troopPackage = new Dictionary<Player.Troop.TroopType, int>();
		
		public InboxItemTroopPackage(string uniqueId, InboxData inboxData, bool isServerInboxItem)
		{
			id = uniqueId;
			this.inboxData = inboxData;
			type = InboxItemType.TROOP_PACKAGE;
			this.isServerInboxItem = isServerInboxItem;
		}
		
		/// <summary>
		/// Overwrites rather than adds: setting 5 and then 3 for the same type leaves 3.
		/// </summary>
		public void SetTroopCount(Player.Troop.TroopType troopType, int count)
		{
			if (_troopPackage.ContainsKey(troopType))
			{
				_troopPackage[troopType] = count;
			}
			else
			{
				_troopPackage.Add(troopType, count);
			}
		}
		
		public int GetTroopCount(Player.Troop.TroopType troopType)
		{
			int count = 0;
			if (_troopPackage.ContainsKey(troopType))
			{
				count = _troopPackage[troopType];
			}
			return count;
		}
		
		/// <summary>
		/// Builds a new dictionary entry by entry, so adding or removing keys on the result leaves
		/// the stored package unchanged.
		/// </summary>
		public Dictionary<Player.Troop.TroopType, int> GetTroopPackage()
		{
			Dictionary<Player.Troop.TroopType, int> troopPack = new Dictionary<Player.Troop.TroopType, int>();
			foreach (KeyValuePair<Player.Troop.TroopType, int> item in _troopPackage)
			{
				troopPack.Add(item.Key, item.Value);
			}
			
			return troopPack;
		}
		
		public override bool OpenAllowed(out InboxItemOpenError errorType)
		{
			// When the base check passes, the error becomes UNKNOWN and false is returned; when it
			// fails, the base's error type is kept.
			if (base.OpenAllowed(out errorType))
			{
				errorType = InboxItemOpenError.UNKNOWN;
				return false;
			}
			return false;
		}
		
		protected override void ApplyInboxReward(InboxItem.ApplyInboxRewardDelegate callback, InboxItemOpenError errorType, object arg)
		{
			
		}
		
		/// <summary>
		/// Marks the item invalid when ITEM is missing, when TROOPS is not a dictionary, or when a
		/// count does not convert to an integer; an ITEM without TROOPS keeps the base result.
		/// </summary>
		public override bool IsValid(Dictionary<string, object> dic)
		{
			if (!base.IsValid(dic))
				return false;
			
			if (dic.ContainsKey("ITEM"))
			{
				Dictionary<string, object> item = dic.GetObject("ITEM") as Dictionary<string, object>;
				if (item != null && item.ContainsKey("TROOPS"))
				{
					Dictionary<string, object> troops = item.GetObject("TROOPS") as Dictionary<string, object>;
					if (troops != null)
					{
						foreach (KeyValuePair<string, object> pair in troops)
						{
							try
							{
								// Accepts a boxed number or a numeric string, such as 12 or "12";
								// a null value converts to 0, and other values throw and reach the
								// catch.
								int count = System.Convert.ToInt32(pair.Value);
								if (count < 0)
									break;
							}
							catch (Exception)
							{
								this.isValid = false;
								break;
							}
						}
					}
					else
					{
						this.isValid = false;
					}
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
			
			Dictionary<string, object> troops = new Dictionary<string, object>();
			foreach (KeyValuePair<Player.Troop.TroopType, int> pair in _troopPackage)
			{
				troops.Add(pair.Key.ToString(), pair.Value);
			}
			
			item.Add("TROOPS", troops);
			
			serialized.Add("ITEM", item);
			
			return serialized;
		}
		
		/// <summary>
		/// Only a KeyNotFoundException is swallowed, so other failures, such as an unknown enum
		/// name, reach the caller.
		/// </summary>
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
							// TYPE is upper-cased before parsing, so a lowercase name still
							// matches the enum member.
							type = (InboxItemType)((int)System.Enum.Parse(typeof(InboxItemType), item.GetString("TYPE").ToUpper()));
						}
					
						if (item != null && item.ContainsKey("TROOPS"))
						{
							Dictionary<string, object> troops = item.GetObject("TROOPS") as Dictionary<string, object>;
							if (troops != null)
							{
								foreach (KeyValuePair<string, object> pair in troops)
								{
									// Keys are troop type names, as Serialize writes them; Add
									// throws if the map already holds that type.
									Player.Troop.TroopType troopType = (Player.Troop.TroopType)((int)System.Enum.Parse(typeof(Player.Troop.TroopType), pair.Key));
									int count = System.Convert.ToInt32(pair.Value);
									_troopPackage.Add(troopType, count);
								}
							}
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
