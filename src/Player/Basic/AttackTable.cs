/*
 * Loads the winning-streak reward asset and buckets its rows by league tier 1 to 4.
 * GetWinningStreakRewardTable maps a league type onto one of those tiers and returns that tier's
 * rows, so Init must run first or the dictionary is still null. The singleton is resolved lazily
 * through TableManager, and Destroy only clears the cached reference.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using RenriVo.Manager;
using RenriVo.Base;
using Player.Social;

namespace Player.Basic
{
    public class AttackTable : Table
    {
        private static AttackTable _instance = null;

        private Dictionary<int, List<WinningStreakRewardTable>> _winningStreakRewardTables;

        public Dictionary<int, List<WinningStreakRewardTable>> winningStreakRewardTables { get { return _winningStreakRewardTables; } }

        public static AttackTable instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = TableManager.instance.GetTable<AttackTable>();
                }
                return _instance;
            }
        }


        public override bool Init()
        {
            TextAsset winningStreakRewardTable = ResourceManager.instance.LoadResource<TextAsset>("Table/WinningStreakRewardTable");

            if (winningStreakRewardTable == null)
                return false;

            _winningStreakRewardTables = WinningStreakRewardTable.Parse(winningStreakRewardTable.text);

            return true;
        }

        public override void Destroy()
        {
            _instance = null;
        }

        /// <summary>
        /// Eleven league types fold into four tiers: NONE, JUNIOR and SENIOR to 1; MASTER, CAPTAIN
        /// and COMMANDER to 2; GENERAL, KING and EMPEROR to 3; DEMIGOD and GOD to 4; any other
        /// value to 1. Example: CAPTAIN gives tier 2 and the list built from rows whose league is
        /// 2.
        /// </summary>
        public List<WinningStreakRewardTable> GetWinningStreakRewardTable(LeagueTable leagueTable)
        {
            int tableId = 1;
            switch (leagueTable.leagueType)
            {
                case LeagueTable.LeagueType.NONE:
                    tableId = 1;
                    break;
                case LeagueTable.LeagueType.JUNIOR:
                    tableId = 1;
                    break;
                case LeagueTable.LeagueType.SENIOR:
                    tableId = 1;
                    break;
                case LeagueTable.LeagueType.MASTER:
                    tableId = 2;
                    break;
                case LeagueTable.LeagueType.CAPTAIN:
                    tableId = 2;
                    break;
                case LeagueTable.LeagueType.COMMANDER:
                    tableId = 2;
                    break;
                case LeagueTable.LeagueType.GENERAL:
                    tableId = 3;
                    break;
                case LeagueTable.LeagueType.KING:
                    tableId = 3;
                    break;
                case LeagueTable.LeagueType.EMPEROR:
                    tableId = 3;
                    break;
                case LeagueTable.LeagueType.DEMIGOD:
                    tableId = 4;
                    break;
                case LeagueTable.LeagueType.GOD:
                    tableId = 4;
                    break;
                default:
                    tableId = 1;
                    break;
            }
            // Callers get a fresh empty list rather than null when the tier key is absent.
            if (_winningStreakRewardTables.ContainsKey(tableId))
            {
                return _winningStreakRewardTables[tableId];
            }
            return new List<WinningStreakRewardTable>();
        }
    }

    /// <summary>
    /// One reward row: the league tier it belongs to, the streak count, an inbox item type, and an
    /// amount and id for the resource.
    /// </summary>
    public class WinningStreakRewardTable
    {
        public string id { get; private set; }
        public int league { get; private set; }
        public int winningStreak { get; private set; }
        public Player.Inbox.InboxItemType rewardType { get; private set; }
        public int resourceAmount { get; private set; }
        public string resourceId { get; private set; }

        public static Dictionary<int, List<WinningStreakRewardTable>> Parse(string tableName)
        {
            RenriVo.AssistantSystem.J.JInOut.Table t = new RenriVo.AssistantSystem.J.JInOut.Table(tableName);

            Dictionary<int, List<WinningStreakRewardTable>> dic = new Dictionary<int, List<WinningStreakRewardTable>>(t.rowCount);

            List<WinningStreakRewardTable> originTables = new List<WinningStreakRewardTable>();

            // Row 0 is never read as data; numeric columns go through Convert.ToInt32 without a
            // guard, so a non-numeric value throws and aborts the whole parse.
            for (int i = 1; i < t.Rows.Count; ++i)
            {
                WinningStreakRewardTable _base = new WinningStreakRewardTable();

                _base.id = t.GetValue(i, "id", true);
                _base.league = System.Convert.ToInt32(t.GetValue(i, "league", true));
                _base.winningStreak = System.Convert.ToInt32(t.GetValue(i, "winningStreak", true));

                // rewardType은 Inbox Item Type 으로, 여기서 정의한 이넘 타입이 아님.
                try
                {
                    // The text is uppercased before Enum.Parse, so lowercase text matches an
                    // uppercase member name; a row whose type matches no member is dropped by the
                    // catch below.
                    _base.rewardType = (Player.Inbox.InboxItemType)System.Enum.Parse(typeof(Player.Inbox.InboxItemType), t.GetValue(i, "rewardType", true).ToUpper());
                }
                catch (Exception)
                {
                    continue;
                }

                _base.resourceAmount = System.Convert.ToInt32(t.GetValue(i, "resourceAmount", true));
                _base.resourceId = t.GetValue(i, "resourceId", true);

                originTables.Add(_base);
            }

            // 4개의 티어로 Dictionary 키를 나누고
            List<WinningStreakRewardTable> tiers = null;
            // Keys 1 to 4 are always added, even with no rows, and rows whose league lies outside
            // that range appear in no tier; within a tier, rows keep their file order.
            for (int i = 1; i < 5; ++i)
            {
                tiers = new List<WinningStreakRewardTable>();

                for (int j = 0; j < originTables.Count; ++j)
                {
                    if (i == originTables[j].league)
                    {
                        tiers.Add(originTables[j]);
                    }
                }

                dic.Add(i, tiers);
            }

            return dic;
        }

    }
}
