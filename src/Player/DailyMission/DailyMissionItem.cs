/*
 * Holds one player's progress on a single daily mission: its current count, the table maximum, a
 * rewarded flag, and display text localized when the item is built. The owning mission data adds
 * progress with AddCount, marks rewards after a server reply, and resets items with Refresh.
 */
using System.Collections.Generic;

namespace Player.DailyMission
{
    public class DailyMissionItem
    {
        string _id;
        DailyMissionType _dailyMissionType;
        int _count;
        int _maxCount;
        int _startTownhallLevel;
        bool _isRewarded;

        string _title;
        string _desc;

        List<DailyMissionReward> _dailyMissionRewardList;

        public DailyMissionItem(DailyMissionInfoTable infoTable, int count, bool isRewarded)
        {
            _id = infoTable.id;
            _dailyMissionType = infoTable.missionType;
            // Clamp uses the count itself as the minimum, so it only caps the value: count 7 with
            // completeCount 5 becomes 5, while -2 stays -2.
            _count = UnityEngine.Mathf.Clamp(count, count, infoTable.completeCount);
            _maxCount = infoTable.completeCount;
            _title = LocalizationSystem.LocalizationTable.instance.GetString(infoTable.title);
            _desc = LocalizationSystem.LocalizationTable.instance.GetString(infoTable.desc);
            _startTownhallLevel = infoTable.startTownhallLevel;
            _isRewarded = isRewarded;
            // A new list holding the same reward objects, so adding or removing entries does not
            // touch the table row's list.
            _dailyMissionRewardList = new List<DailyMissionReward>(infoTable.dailyMissionRewardList);
        }

        public string id
        {
            get { return _id; }
        }

        public DailyMissionType dailyMissionType
        {
            get { return _dailyMissionType; }
        }

        public int count
        {
            get { return _count; }
        }

        public int maxCount
        {
            get { return _maxCount; }
        }

        public int startTownhallLevel
        {
            get { return _startTownhallLevel; }
        }

        public bool isComplete
        {
            // Exact equality holds because AddCount and the constructor cap the count at the
            // maximum.
            get { return _count == _maxCount; }
        }

        public bool isRewarded
        {
            get { return _isRewarded; }
        }

        public string title
        {
            get { return _title; }
        }

        public string desc
        {
            get { return _desc; }
        }

        public List<DailyMissionReward> dailyMissionRewardList
        {
            get { return _dailyMissionRewardList; }
        }


        public void AddCount(int count)
        {
            //이미 100%되었으면 다음 접속할 때까지 update 하지 않음.
            if (_count >= _maxCount)
            {
                // This also pulls an over-limit count back to the maximum.
                _count = _maxCount;
                return;
            }

            // Example: count 3, max 5, add 4 gives 7, which is capped to 5 and the clear is
            // tracked once; later calls return above without tracking.
            _count += count;
            if (_count >= _maxCount)
            {
                _count = _maxCount;

                //Five Rocks Track Module
                RenriVo.Manager.FiveRocksManager.instance.TrackClearDailyMissionId(id, RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.basicData.level, RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.basicData.trophy, RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.bgData.GetTownHallLevel());
            }
        }

        public void Refresh()
        {
            // Clearing the count and the reward flag makes the item incomplete and claimable
            // again.
            _count = 0;
            _isRewarded = false;
        }

        public void MakeRewardReceived()
        {
            _isRewarded = true;
        }
    }

    public class DailyMissionReward
    {
        public DailyMissionRewardType rewardType;
        public string productId;
        public int rewardCount;
    }
}
