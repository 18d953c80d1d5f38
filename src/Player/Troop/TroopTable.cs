/*
 * Holds the troop product and resource tables, loaded together by Init and reached through the
 * lazily fetched singleton instance. Init parses the resource table first, then the product table.
 * It keeps a cloned copy of every product, links each product to its resource entry by resourceId,
 * and finally caches each troop type's max level for isTroopMaxLevel. GetTroopProductTable and
 * GetMaxLevel rely on that linking having been done.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using RenriVo.Base;
using RenriVo.Manager;
using Player;

namespace Player.Troop
{
	public class TroopTable : Table
    {
        private static TroopTable _instance = null;
        public static TroopTable instance
        {
            get
            {
                // Fetched from TableManager on first access and cached. Destroy clears the cache,
                // so the next access fetches again.
                if (_instance == null)
                {
                    _instance = TableManager.instance.GetTable<TroopTable>();
                }
                return _instance;
            }
        }

        private Dictionary<int, TroopProductTable> _troopProductTables = null;
        public Dictionary<int, TroopProductTable> troopProductTables
        {
            get
            {
                return _troopProductTables;
            }
        }

        private Dictionary<int, TroopResourceTable> _troopResourceTableList = null;

        private Dictionary<int, TroopProductTable> _troopProductTables2 = null;
        public Dictionary<int, TroopProductTable> troopProductTables2
        {
            get
            {
                return _troopProductTables2;
            }
        }

        public override bool Init()
        {
            TextAsset textAsset = ResourceManager.instance.LoadResource<TextAsset>("Table/TroopResourceTable");

            if (textAsset == null)
            {
                // A missing resource asset returns before anything is replaced. A missing product
                // asset returns after the resource dictionary has already been replaced.
                return false;
            }

			_troopResourceTableList = TroopResourceTable.Parse(textAsset.text);
            textAsset = ResourceManager.instance.LoadResource<TextAsset>("Table/TroopProductTable");

            if (textAsset == null)
            {
                return false;
            }

            _troopProductTables = TroopProductTable.Parse(textAsset.text);

            // Clones are taken before the linking loop below, so that loop writes only to the
            // originals. What each clone holds depends on TroopSecure.Clone.
            _troopProductTables2 = new Dictionary<int, TroopProductTable>(_troopProductTables.Count);
			foreach (var item in _troopProductTables)
			{
                _troopProductTables2.Add(item.Key, RenriVo.Base.TroopSecure.Clone(item.Value));
            }

            foreach (var item in _troopProductTables)
			{
				// Products with an unknown resourceId keep a null troopResourceTable. The lookups
				// below skip such a product.
				if (!_troopResourceTableList.ContainsKey(item.Value.resourceId))
				{
					continue;
				}

				item.Value.troopResourceTable = _troopResourceTableList[item.Value.resourceId];

				// The thumbnail path and name feed troopPose. With no texture variation the name
				// is just resourceName; otherwise it is resourceName + "_" + variation.
				item.Value.thumbnailLocalPath = item.Value.troopResourceTable.resourcePath;
                item.Value.thumbnailLocalName = item.Value.troopResourceTable.resourceName
                    + (string.IsNullOrEmpty(item.Value.troopResourceTable.mainTextureVariationName) ? string.Empty : "_" + item.Value.troopResourceTable.mainTextureVariationName);
            }

            // Clearing first lets Init run again without Add throwing on duplicate keys.
            _troopMaxLevels.Clear();
            // Caches levels for TroopType values 0 to 13 only. Types outside that range are absent
            // from _troopMaxLevels.
            for (int i = 0; i < 14; ++i)
            {
                TroopType type = (TroopType)i;
                int maxLevel = GetMaxLevel(type);
                _troopMaxLevels.Add(type, maxLevel);
            }

            return true;
        }

        public override void Destroy()
		{
            _instance = null;
        }

        public TroopProductTable GetTroopProductTable(TroopType troopType, int level = 1)
        {
            TroopProductTable table = null;

            // A linear scan that returns the first match in dictionary enumeration order, or null
            // when no linked product has that type and level.
            foreach (var item in _troopProductTables)
            {
                if ((item.Value.troopResourceTable != null) && (item.Value.troopResourceTable.troopType == troopType) && (item.Value.level == level))
                {
                    table = item.Value;
                    break;
                }
            }

            return table;
        }

        /// <summary>
        /// 주어진 테이블 병사의 최대 레벨을 리턴하다
        /// </summary>
        public int GetMaxLevel(TroopType troopType)
        {
            // Starting at 1 means a type with no linked products still reports max level 1.
            int level = 1;             

            foreach (var item in _troopProductTables)
            {
                if (item.Value.troopResourceTable != null && item.Value.troopResourceTable.troopType == troopType && item.Value.level > level)
                {
                    level = item.Value.level;
                }
            }

            return level;
        }

        private Dictionary<TroopType, int> _troopMaxLevels = new Dictionary<TroopType, int>();

        public bool isTroopMaxLevel(TroopType type, int currentLevel)
        {            
            // Throws KeyNotFoundException for a type not cached by Init. Only exact equality
            // counts, so a level above the cached max returns false.
            if (_troopMaxLevels[type] == currentLevel)
                return true;

            return false;
        }
	}
}
