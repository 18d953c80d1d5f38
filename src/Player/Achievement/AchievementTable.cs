/*
 * Loads the achievement text asset, parses it into items keyed by id, then groups those items into
 * lists keyed by subId. The singleton is fetched lazily from TableManager, and Init must run
 * before lookups find anything.
 */
using UnityEngine;
using System.Collections.Generic;
using RenriVo.Base;
using RenriVo.Manager;

namespace Player.Achievement
{
	public class AchievementTable : Table {
	
		private static AchievementTable _instance = null;
	
		private Dictionary<string, List<AchievementItem>> _achievementItemGroups = new Dictionary<string, List<AchievementItem>>();
		public Dictionary<string, List<AchievementItem>> achievementItemGroups { get { return _achievementItemGroups; } }
		private Dictionary<string, AchievementItem> _achievementItems = new Dictionary<string, AchievementItem>();
	
		public static AchievementTable instance
		{
			get	
			{
				if( _instance == null )
				{
					_instance = TableManager.instance.GetTable<AchievementTable>();
				}
				return _instance;
			}
		}
		
		
		public override bool Init()
		{
			TextAsset achievementTable = ResourceManager.instance.LoadResource<TextAsset>("Table/AchievementTable");
			
			if(achievementTable == null)
				return false;
			
			// Groups are cleared so a second Init does not hit existing keys in Add; the item
			// dictionary is replaced wholesale by the parse result instead.
			_achievementItemGroups.Clear();
			
			_achievementItems = AchievementItem.Parse( achievementTable.text );
			
			string achievementId = string.Empty;
			List<AchievementItem> achievementItems = null;
			// Groups form from runs of equal subId in enumeration order, so items sharing a subId
			// must come out consecutively; a subId seen again after a different one reaches Add
			// with an existing key and throws.
			foreach(KeyValuePair<string, AchievementItem> item in _achievementItems)
			{
				if( achievementId != item.Value.subId )	// 새로운 업적 Id를 발견
				{
					achievementId = item.Value.subId;
					achievementItems = new List<AchievementItem>();
					achievementItems.Add(item.Value);
					_achievementItemGroups.Add(achievementId, achievementItems);
				}
				else
				{
					achievementItems.Add(item.Value);	// subId를 재사용
				}
			}
			
			return true;
		}
			
		public override void Destroy()
		{
			_instance = null;			
		}
		
		public AchievementItem GetAchievementTable(string id)
		{
			if(_achievementItems.ContainsKey(id))
				return _achievementItems[id];
			
			return null;
		}
	}
}
