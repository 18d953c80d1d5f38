/*
 * Holds four balance and reward tables loaded from text assets under Table/ and exposes them
 * through a lazily fetched shared instance. Init must run before the lookups return data: it loads
 * and parses the level balance, exp, recommend reward and daily login reward tables in that order,
 * replacing each dictionary as it goes, and takes maxLevel from the exp parse. Destroy only drops
 * the cached instance reference, so the next access asks TableManager again.
 */
using System.Collections.Generic;
using UnityEngine;
using RenriVo.Base;
using RenriVo.Manager;
using LocalizationSystem;
using Player;

namespace Player.Basic
{
    /// <summary>
    /// 기본 테이블
    /// </summary>
    public class BasicTable : Table
    {
        static private BasicTable _instance = null;

        /// <summary>
        /// 플레이어 레벨별 기본 스탯 밸런스 테이블
        /// </summary>
        private Dictionary<int, BasicLevelBalanceTable> _basicLevelBalanceTables = new Dictionary<int, BasicLevelBalanceTable>();

        /// <summary>
        /// player exp table
        /// </summary>
        private Dictionary<int, PlayerExpTable> _playerExpTables = new Dictionary<int, PlayerExpTable>();

        /// <summary>
        /// recommend reward table
        /// </summary>
        private Dictionary<string, RecommendRewardTable> _recommendRewardTable = new Dictionary<string, RecommendRewardTable>();

        /// <summary>
        /// daily login reward table
        /// </summary>
        private Dictionary<int, List<DailyLoginRewardTable>> _dailyLoginRewardTables = new Dictionary<int, List<DailyLoginRewardTable>>();

        #region property
        static public BasicTable instance
        {
            get
            {
                if (_instance == null)
                {
                    // Fetched from TableManager on first access and cached until Destroy clears
                    // it; while TableManager returns null, every access asks again.
                    _instance = TableManager.instance.GetTable<BasicTable>();
                }
                return _instance;
            }
        }

        public Dictionary<int, PlayerExpTable> playerExpTables
        {
            get
            {
                return _playerExpTables;
            }
        }

        public Dictionary<string, RecommendRewardTable> recommendRewardTable
        {
            get
            {
                return _recommendRewardTable;
            }
        }

        public Dictionary<int, List<DailyLoginRewardTable>> dailyLoginRewardTables
        {
            get
            {
                return _dailyLoginRewardTables;
            }
        }

        public int maxLevel { get; private set; }
        #endregion

        public override bool Init()
        {
            TextAsset textAsset = null;

            textAsset = ResourceManager.instance.LoadResource<TextAsset>("Table/BasicLevelBalanceTable");
            // A missing asset stops loading and returns false; dictionaries already replaced keep
            // their new data and later ones keep their previous contents.
            if (textAsset == null)
            {
                return false;
            }
            // Each Parse method receives the asset's text.
            _basicLevelBalanceTables = BasicLevelBalanceTable.Parse(textAsset.text);

            textAsset = ResourceManager.instance.LoadResource<TextAsset>("Table/PlayerExpTable");
            if (textAsset == null)
            {
                return false;
            }
            int level = 0;
            _playerExpTables = PlayerExpTable.Parse(textAsset.text, out level);
            // maxLevel is the level of the last data row in the exp sheet, not a computed maximum.
            maxLevel = level;

            textAsset = ResourceManager.instance.LoadResource<TextAsset>("Table/RecommendRewardTable");
            if (textAsset == null)
            {
                return false;
            }
            _recommendRewardTable = RecommendRewardTable.Parse(textAsset.text);

            textAsset = ResourceManager.instance.LoadResource<TextAsset>("Table/DailyLoginRewardTable");
            if (textAsset == null)
            {
                return false;
            }
            _dailyLoginRewardTables = DailyLoginRewardTable.Parse(textAsset.text);
            
            return true;
        }

        public override void Destroy()
        {
            _instance = null;
        }

        public PlayerExpTable GetPlayerExpTableFromLevel(int level)
        {
            if (_playerExpTables.ContainsKey(level) == true)
            {
                return _playerExpTables[level];
            }
            // Returns null for a level with no row, such as one above maxLevel.
            return null;
        }

        public List<DailyLoginRewardTable> GetDailyLoginRewardTable(int townhallLevel)
        {
            List<int> keys = new List<int>(_dailyLoginRewardTables.Keys);

            int targetTownHallLv = 1;

            // Keeps the last key in enumeration order that does not exceed townhallLevel: with
            // keys 1, 5, 10 enumerated in that order and townhallLevel 7, it ends at 5. This is
            // the largest qualifying key only if keys enumerate in ascending order.
            for (int i=0; i< keys.Count; ++i)
            {
                int key = keys[i];
                if(townhallLevel >= key)
                {
                    targetTownHallLv = key;
                }
            }

            // If no key is at or below townhallLevel the fallback is 1, and the indexer throws
            // KeyNotFoundException when 1 is not a key.
            return _dailyLoginRewardTables[targetTownHallLv];
        }
    }//end of class 
}//end of namespace
