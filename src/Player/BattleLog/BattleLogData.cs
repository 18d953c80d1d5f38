/*
 * Keeps the player's battle logs in a list sorted newest first by battle start time. It also holds
 * the count of defense rewards received today, which BattleLog.IsGetReward reads. Add and
 * Deserialize both re-sort after inserting. Serialize stores every log's dictionary under
 * BATTLELOGS together with the version and the reward count, and Deserialize reads them back as
 * plain BattleLog objects.
 */
#define USE_GPGS_ANTI_HACK


using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

using RenriVo.Base;
using RenriVo.Controller;
using RenriVo.Manager;

namespace Player.BattleLog
{
    public class BattleLogData : BaseData
    {
        private List<BattleLog> _battleLogs = new List<BattleLog>();
        private int _currentReceivedRewardToday;

        public BattleLogData(PlayerData playerData)
        {
            this.playerData = playerData;
            // Starting version, replaced by VER when a saved record has one.
            version = 100;
        }

        /// <summary>
        /// Yields from the live list, so adding a log while a caller is still iterating makes List
        /// throw InvalidOperationException on the next step.
        /// </summary>
        public IEnumerable<BattleLog> battleLogs
        {
            get
            {
                foreach (BattleLog battleLog in _battleLogs)
                {
                    yield return battleLog;
                }
            }
        }

        public int Count
        {
            get
            {
                return _battleLogs.Count;
            }
        }

        public int CurrentReceivedRewardToday
        {
            get
            {
                return _currentReceivedRewardToday;
            }
            set
            {
                _currentReceivedRewardToday = value;
            }
        }

        public override void ArrangeData()
        {
        }
        
        public override void ResetGamePlayData()
        {
        }

        /// <summary>
        /// Null logs are ignored; every other log triggers a full re-sort.
        /// </summary>
        public void Add(BattleLog log)
        {
            if(log == null)
                return;

            _battleLogs.Add(log);
            SortBattleLogs();
        }

        private void SortBattleLogs()
        {
            // The comparator compares the second argument against the first, which gives
            // descending start times: logs started at 100 and 200 come out as 200, then 100.
            _battleLogs.Sort(delegate(BattleLog cmp2, BattleLog cmp1)
            {
                return cmp1.battleStartTime.CompareTo(cmp2.battleStartTime);
            });
        }

        public override Dictionary<string, object> Serialize()
        {
            Dictionary<string, object> dic = new Dictionary<string, object>();

            List<object> battleLogList = new List<object>();
            foreach (BattleLog log in _battleLogs)
            {
                var obj = log.Serialize();
                battleLogList.Add(obj);
            }

            dic.Add("BATTLELOGS", battleLogList);
            dic.Add("VER", version);

            dic.Add("GEM_RECEIVED", _currentReceivedRewardToday);

            return dic;
        }

        public override void Deserialize(Dictionary<string, object> dic)
        {
            if(dic == null)
                return;

            // A KeyNotFoundException from any read is swallowed. Logs added before it stay in the
            // list, and the final sort is skipped.
            try
            {
                if (dic.ContainsKey("VER"))
                    version = dic.GetInt("VER");
                if (dic.ContainsKey("GEM_RECEIVED"))
                    _currentReceivedRewardToday = dic.GetInt("GEM_RECEIVED");


                List<object> battleLogList = dic.GetObject("BATTLELOGS") as List<object>;
                // Loaded logs are appended to the current list. Every entry becomes a base
                // BattleLog, and an entry that is not a dictionary reaches BattleLog.Deserialize
                // as null, leaving a default log in the list.
                foreach (object log in battleLogList)
                {
                    BattleLog battleLog = new BattleLog();
                    battleLog.Deserialize(log as Dictionary<string, object>);
                    _battleLogs.Add(battleLog);
                }

                SortBattleLogs();
            }
            catch (KeyNotFoundException)
            {
            }
        }
    }
}
