/*
 * Keeps the player's daily mission progress: one item per mission type, a refresh timestamp, a
 * reset count, and two summary flags derived from the items. Progress updates and server replies
 * both change items and then rerun CheckDailyMissionCompleteOrDone so the flags stay in step. Each
 * server call stores its callback in a field and sends the request with a matching Response
 * method. That method hides the progress dialog, checks the error and payload, updates state, and
 * only then invokes the stored callback. Serialize and Deserialize convert the state to and from a
 * dictionary, rebuilding items from the daily mission table by id.
 */
using System.Collections.Generic;

namespace Player.DailyMission
{
    public class DailyMissionData : BaseData
    {
        public delegate void ReceiveRewardResultDelegate(DailyMissionType dailyMissionType);
        public delegate void ReceiveCompleteRewardDelegate();
        public delegate void ResetDailyMissionCountDelegate();
        public delegate void DailyMissionTodayDelegate();

        ReceiveRewardResultDelegate _receiveRewardResultCallback;
        ReceiveCompleteRewardDelegate _receiveCompleteRewardResultCallback;
        ResetDailyMissionCountDelegate _resetDailyMissionCountCallback;
        DailyMissionTodayDelegate _dailyMissionTodayCallback;

        /// <summary>
        /// Keyed by mission type, so there is at most one mission per type; the list is filled only
        /// by Deserialize.
        /// </summary>
        Dictionary<DailyMissionType, DailyMissionItem> _dailyMissionItemList = new Dictionary<DailyMissionType, DailyMissionItem>();

        /// <summary>
        /// True when some item is complete but its reward has not yet been received; recomputed by
        /// CheckDailyMissionCompleteOrDone.
        /// </summary>
        public bool isCompleteAny { get; private set; }

        /// <summary>
        /// A server-time value compared by IsRenewDailyMissionToday; once the current server time
        /// passes it, missions count as due for renewal.
        /// </summary>
        public long localRefreshTime { get; private set; }

        public bool isRewardedAll { get; private set; }

        public int resetCount { get; private set; }

        public DailyMissionData(PlayerData playerData)
        {
            this.playerData = playerData;
            // Written out as VER by Serialize and overwritten by Deserialize when the data has
            // one.
            version = 100;
        }

        public Dictionary<DailyMissionType, DailyMissionItem> dailyMissionItemList
        {
            get { return _dailyMissionItemList; }
        }

        public override void ArrangeData()
        {
            // Only the flags are recomputed here, since isCompleteAny is not saved and must be
            // derived from the loaded items.
            CheckDailyMissionCompleteOrDone();
        }

        public override void ResetGamePlayData()
        {
        }

        public void AddDailyMissionCount(DailyMissionType dailyMissioinType, int count)
        {
            // Progress for a type with no loaded item is dropped silently.
            if (!_dailyMissionItemList.ContainsKey(dailyMissioinType))
            {
                return;
            }

            DailyMissionItem dailyMissionItem = _dailyMissionItemList[dailyMissioinType];
            dailyMissionItem.AddCount(count);

            // Rerun so that a mission which just reached its maximum raises isCompleteAny.
            CheckDailyMissionCompleteOrDone();
        }

        public void CheckDailyMissionCompleteOrDone()
        {
            // Start from "all rewarded, none pending" and let any item disprove it; with no items
            // the flags stay true and false. Example: item A complete and unrewarded plus item B
            // rewarded gives isCompleteAny true and isRewardedAll false.
            isRewardedAll = true;
            isCompleteAny = false;
            foreach (KeyValuePair<DailyMissionType, DailyMissionItem> pair in _dailyMissionItemList)
            {
                DailyMissionItem dailyMissionItem = pair.Value;
                if (dailyMissionItem.isComplete && dailyMissionItem.isRewarded == false)
                {
                    isCompleteAny = true;
                }

                if (dailyMissionItem.isRewarded == false)
                {
                    isRewardedAll = false;
                }
            }
        }

        public void RefreshDailyMissionData()
        {
            foreach (KeyValuePair<DailyMissionType, DailyMissionItem> pair in _dailyMissionItemList)
            {
                DailyMissionItem dailyMissionItem = pair.Value;
                if (dailyMissionItem != null)
                    dailyMissionItem.Refresh();
            }

            // The flags are set directly instead of by the check; with every item unrewarded, this
            // matches the check for any non-empty list whose items need at least one count.
            isCompleteAny = false;
            isRewardedAll = false;
        }

        public DailyMissionItem GetDailyMissionItemByType(DailyMissionType type)
        {
            if (!_dailyMissionItemList.ContainsKey(type))
                return null;

            return _dailyMissionItemList[type];
        }

        public int CalcRewardedDailyMissionCount()
        {
            // An empty list returns 0 before looping; the same guard opens the two counters below.
            if (_dailyMissionItemList == null
                || _dailyMissionItemList.Count == 0)
            {
                return 0;
            }

            int count = 0;
            foreach (var dailyMissionItem in _dailyMissionItemList.Values)
            {
                if (dailyMissionItem.isRewarded)
                {
                    ++count;
                }
            }

            return count;
        }
        public int CalcCompletedDailyMissionCount()
        {
            if (_dailyMissionItemList == null
                || _dailyMissionItemList.Count == 0)
            {
                return 0;
            }

            int count = 0;
            foreach (var dailyMissionItem in _dailyMissionItemList.Values)
            {
                if (dailyMissionItem.isComplete)
                {
                    ++count;
                }
            }

            return count;
        }

        public int CalcRewardedAndCompletedDailyMissionCount()
        {
            if (_dailyMissionItemList == null
                || _dailyMissionItemList.Count == 0)
            {
                return 0;
            }

            int count = 0;
            foreach (var dailyMissionItem in _dailyMissionItemList.Values)
            {
                // Excludes items marked rewarded whose count is below the maximum, which the
                // rewarded-only count would include.
                if (dailyMissionItem.isComplete && dailyMissionItem.isRewarded)
                {
                    ++count;
                }
            }

            return count;
        }

        public void SetRefreshTime(long newTime)
        {
            localRefreshTime = newTime;
        }

        /// <summary>
        /// Extends the stored refresh timestamp and returns the new value; for example, 1000 plus
        /// 86400 stores and returns 87400.
        /// </summary>
        public long AddRefreshTime(long addTime)
        {
            localRefreshTime += addTime;

            return localRefreshTime;
        }

        public bool IsRenewDailyMissionToday()
        {
            long nowTime = RenriVo.AssistantSystem.J.JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();
            // Positive while the refresh time is still ahead. Example: refresh 5000 and now 5200
            // give -200, so renewal is due; equal times give 0 and return false.
            long remainTime = localRefreshTime - nowTime;

            bool isRenewDailyMission = remainTime < 0;

            return isRenewDailyMission;
        }

        public void RequestDailyMissionReward(DailyMissionType dailyMissionType, ReceiveRewardResultDelegate callback)
        {
            // An unknown type sends nothing and never invokes the callback.
            if (!_dailyMissionItemList.ContainsKey(dailyMissionType))
            {
                return;
            }

            DailyMissionItem dailyMissionItem = _dailyMissionItemList[dailyMissionType];
            // Only one pending callback is kept; a second request before the reply replaces the
            // first.
            _receiveRewardResultCallback = callback;

            // The reply arrives in ResponseDailyMissionReward, which finds the item again by the
            // id the server returns.
            RenriVo.Manager.NetworkManager.instance.RequestDailyMissionReward(dailyMissionItem.id, ResponseDailyMissionReward);
        }

        public void ResponseDailyMissionReward(ServerErrorType errorType, Dictionary<string, object> dic)
        {
            // The dialog is hidden before any check so it closes even when the reply is an error
            // or is dropped below.
            RenriVo.GUI.NguiController.instance.HideProgressDialog(false);

            // On an error or missing data the method returns early and the stored callback is not
            // invoked.
            if (errorType != ServerErrorType.NONE)
            {
                return;
            }

            Dictionary<string, object> data = dic as Dictionary<string, object>;
            if (data == null)
            {
                return;
            }

            string dailyMissionId = string.Empty;
            if (data.ContainsKey("dailymission_id"))
                dailyMissionId = data.GetString<string, object>("dailymission_id");

            if (string.IsNullOrEmpty(dailyMissionId))
            {
                return;
            }

            // The server id is mapped through the daily mission table to its type, because local
            // items are keyed by type, not by id.
            if (!DailyMissionTable.instance.dailyMissionInfoTable.ContainsKey(dailyMissionId))
            {
                return;
            }

            DailyMissionInfoTable missionTable = DailyMissionTable.instance.dailyMissionInfoTable[dailyMissionId];
            DailyMissionType dailyMissionType = missionTable.missionType;

            if (!_dailyMissionItemList.ContainsKey(dailyMissionType))
            {
                return;
            }

            DailyMissionItem dailyMissionItem = _dailyMissionItemList[dailyMissionType];
            // The item is marked rewarded and the flags are recomputed before the callback, so UI
            // code it runs sees the updated state.
            dailyMissionItem.MakeRewardReceived();
            CheckDailyMissionCompleteOrDone();

            if (_receiveRewardResultCallback != null)
            {
                _receiveRewardResultCallback(dailyMissionType);
            }
        }

        public void RequestResetDailyMission(ResetDailyMissionCountDelegate callback)
        {
            // Same request pattern as rewards: the callback fires from ResponseResetDailyMission
            // only after a successful reply.
            _resetDailyMissionCountCallback = callback;

            RenriVo.Manager.NetworkManager.instance.RequestDailyMissionReset(ResponseResetDailyMission);
        }

        public void ResponseResetDailyMission(ServerErrorType errorType, Dictionary<string, object> dic)
        {
            RenriVo.GUI.NguiController.instance.HideProgressDialog(false);

            if (errorType != ServerErrorType.NONE)
            {
                return;
            }

            Dictionary<string, object> data = dic as Dictionary<string, object>;
            if (data == null)
            {
                return;
            }

            // reset_count is optional in the reply; if it is absent the old count stays, while the
            // items are still reset.
            if (data.ContainsKey("reset_count"))
                resetCount = data.GetInt<string, object>("reset_count");

            // After a successful reset every item goes back to count zero and unrewarded.
            RefreshDailyMissionData();

            if (_resetDailyMissionCountCallback != null)
                _resetDailyMissionCountCallback();
        }

        public void RequestDailyMissionToday(DailyMissionTodayDelegate callback)
        {
            _dailyMissionTodayCallback = callback;

            RenriVo.Manager.NetworkManager.instance.RequestDailyMissionToday(ResponseDailyMissionToday);
        }

        public void ResponseDailyMissionToday(ServerErrorType errorType, Dictionary<string, object> dic)
        {
            RenriVo.GUI.NguiController.instance.HideProgressDialog(false);

            if (errorType != ServerErrorType.NONE)
            {
                return;
            }

            Dictionary<string, object> data = dic as Dictionary<string, object>;
            if (data == null)
            {
                return;
            }

            // The nested dailyMissionData replaces the whole local state through Deserialize;
            // without it the method returns and the callback does not fire.
            if (data.ContainsKey("dailyMissionData"))
            {
                Dictionary<string, object> dailyMissionData = data.GetObject<string, object>("dailyMissionData") as Dictionary<string, object>;
                Deserialize(dailyMissionData);
            }
            else
            {
                return;
            }

            if (_dailyMissionTodayCallback != null)
                _dailyMissionTodayCallback();
        }

        public override Dictionary<string, object> Serialize()
        {
            Dictionary<string, object> dic = new Dictionary<string, object>();
            // The layout is VER, REFRESH_TS, IS_REWARDED, then LIST of id to COUNT and
            // IS_REWARDED, then RESET_COUNT. isCompleteAny, titles and rewards are not written
            // because they are derived or come from the table.
            dic.Add("VER", version);
            dic.Add("REFRESH_TS", localRefreshTime);
            dic.Add("IS_REWARDED", isRewardedAll);

            Dictionary<string, object> dailyMissionItems = new Dictionary<string, object>();
            foreach (KeyValuePair<DailyMissionType, DailyMissionItem> pair in _dailyMissionItemList)
            {
                string dailyMissionId = pair.Value.id;
                int count = pair.Value.count;
                bool isRewarded = pair.Value.isRewarded;

                Dictionary<string, object> missionItem = new Dictionary<string, object>();
                missionItem.Add("COUNT", count);
                missionItem.Add("IS_REWARDED", isRewarded);
                // Keyed by mission id rather than type so Deserialize can look the row up in the
                // daily mission table.
                dailyMissionItems.Add(dailyMissionId, missionItem);
            }

            dic.Add("LIST", dailyMissionItems);

            dic.Add("RESET_COUNT", resetCount);
            return dic;
        }

        public override void Deserialize(Dictionary<string, object> dic)
        {
            // Existing items are dropped first, so anything absent from the data is lost rather
            // than merged.
            _dailyMissionItemList.Clear();

            if (dic.ContainsKey("VER"))
                version = dic.GetInt<string, object>("VER");

            if (dic.ContainsKey("REFRESH_TS"))
                localRefreshTime = dic.GetLong<string, object>("REFRESH_TS");

            if (dic.ContainsKey("IS_REWARDED"))
                isRewardedAll = dic.GetBool<string, object>("IS_REWARDED");

            if (dic.ContainsKey("LIST"))
            {
                Dictionary<string, object> dailyMissionItems = dic.GetObject<string, object>("LIST") as Dictionary<string, object>;

                // Returning here also skips RESET_COUNT, leaving resetCount at its old value.
                if (dailyMissionItems == null)
                {
                    return;
                }

                foreach (KeyValuePair<string, object> pair in dailyMissionItems)
                {
                    Dictionary<string, object> missionItem = pair.Value as Dictionary<string, object>;
                    if (missionItem == null)
                    {
                        continue;
                    }

                    // Ids no longer in the table are skipped, so their saved progress is
                    // discarded.
                    if (!DailyMissionTable.instance.dailyMissionInfoTable.ContainsKey(pair.Key))
                    {
                        continue;
                    }

                    DailyMissionInfoTable table = DailyMissionTable.instance.dailyMissionInfoTable[pair.Key];
                    int count = missionItem.GetInt<string, object>("COUNT");
                    bool isRewarded = missionItem.GetBool<string, object>("IS_REWARDED");

                    DailyMissionItem newMissionItem = new DailyMissionItem(table, count, isRewarded);
                    // Stored under the type read from the table; if two saved ids share a type,
                    // Dictionary.Add throws ArgumentException.
                    _dailyMissionItemList.Add(newMissionItem.dailyMissionType, newMissionItem);
                }
            }

            if (dic.ContainsKey("RESET_COUNT"))
                resetCount = dic.GetInt<string, object>("RESET_COUNT");
        }
    }
}
