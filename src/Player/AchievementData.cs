/*
 * Holds the player's progress on every achievement, one AchievementProgressData for each group in
 * AchievementTable, and saves and restores it through the BaseData overrides. Deserialize calls
 * Init first and then lays the saved COUNT, STEP and completion flag over the new entries. Counts
 * change through UpdateAchievementCount, which only raises a value, or
 * AccumulateAchievementTargetCount, which adds to it. Both then run IsAchieve, which in build mode
 * marks newly reached tiers, queues them for animation and notifies the build HUD. The query
 * methods count completed and rewardable entries, sum steps, and list the store ids of claimed
 * tiers.
 */
using UnityEngine;
using System.Collections.Generic;
using RenriVo.Controller;
using JWWW = RenriVo.AssistantSystem.J.JWWW;
using RenriVo.GUI;
using RenriVo.Base;
using RenriVo.GUI.Hud;
using System.Collections;

namespace Player
{
    public class AchievementData : BaseData
    {
        /// <summary>
        /// Keyed by the group key from AchievementTable. The same key is the subId passed to the
        /// count methods and the key written to save data.
        /// </summary>
        public Dictionary<string, AchievementProgressData> achievementProgressDataList = new Dictionary<string, AchievementProgressData>();

        /// <summary>
        /// IsAchieve only appends to this list. When it is non-empty and the build HUD is active,
        /// the HUD's achievement animation is played.
        /// </summary>
        public List<AchievementProgressData> achievementProgressDataListForAnimation = new List<AchievementProgressData>();

        public AchievementData(PlayerData playerData)
        {
            this.playerData = playerData;

            // Starting version; Serialize writes it as "VER" and Deserialize overwrites it with
            // the saved value.
            version = 100;
        }

        /// <summary>
        /// A lazy iterator that, for each achievement, yields the store id of every tier below
        /// step, which is every tier whose reward has been received. With step 2 it yields the ids
        /// of items 0 and 1. It yields nothing when JWWW.instance is null, and nothing for market
        /// types other than the two handled.
        /// </summary>
        public IEnumerable<string> completedAchievementsIDs
        {
            get
            {
                if (JWWW.instance == null)
                {
                    yield break;
                }

                Dictionary<string, AchievementProgressData>.Enumerator iter = achievementProgressDataList.GetEnumerator();

                while (iter.MoveNext())
                {
                    for (int i = 0; i < iter.Current.Value.step; i++)
                    {
                        switch (JWWW.instance.myIni.marketType)
                        {
                            case JWWW.MyIni.MarketType.APPSTORE_GLOBAL:
                                yield return iter.Current.Value.achievementTableList[i].appstoreId;
                                break;
                            case JWWW.MyIni.MarketType.GOOGLE_GLOBAL:
                                yield return iter.Current.Value.achievementTableList[i].androidId;
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Counts entries whose current tier is reached but not yet claimed, because ReceiveReward
        /// clears isComplete.
        /// </summary>
        public int GetCompleteCount()
        {
            int count = 0;

            foreach (KeyValuePair<string, AchievementProgressData> iter in achievementProgressDataList)
            {
                if(iter.Value.isComplete)
                {
                    count++;
                }
            }

            return count;
        }

        /// <summary>
        /// Builds the same ids as completedAchievementsIDs, but for a market type given by the
        /// caller and eagerly into a new list, with no JWWW.instance check.
        /// </summary>
        public List<string> GetCompleteIDs(JWWW.MyIni.MarketType marketType)
        {
            Dictionary<string, AchievementProgressData>.Enumerator iter = achievementProgressDataList.GetEnumerator();

            List<string> answer = new List<string>();

            while(iter.MoveNext())
            {
                for (int i = 0; i < iter.Current.Value.step; i++)
                {
                    switch (marketType)
                    {
                        case JWWW.MyIni.MarketType.APPSTORE_GLOBAL:
                            answer.Add(iter.Current.Value.achievementTableList[i].appstoreId);
                            break;
                        case JWWW.MyIni.MarketType.GOOGLE_GLOBAL:
                            answer.Add(iter.Current.Value.achievementTableList[i].androidId);
                            break;
                    }
                }
            }

            return answer;
        }

        /// <summary>
        /// 각 업적의 스텝을 합한 값.
        /// </summary>
        public int GetStepCount()
        {
            int count = 0;

            foreach (KeyValuePair<string, AchievementProgressData> iter in achievementProgressDataList)
            {
                count += iter.Value.step;
            }

            return count;
        }

        /// <summary>
        /// An entry counts when isComplete is set and step is below MAX_STEP, as IsGetReward
        /// reports.
        /// </summary>
        public int GetRewardableCount()
        {
            int count = 0;

            foreach (KeyValuePair<string, AchievementProgressData> iter in achievementProgressDataList)
            {
                if (iter.Value.IsGetReward)
                {
                    count++;
                }
            }

            return count;
        }

        /// <summary>
        /// Dictionary.Add throws if a key is already present, so Init can run only once on a fresh
        /// instance. Deserialize calls it itself, so callers must not call Init before Deserialize.
        /// </summary>
        public void Init()
        {
            Dictionary<string, List<Achievement.AchievementItem>> tempAchievementTableList = Achievement.AchievementTable.instance.achievementItemGroups;

            foreach (KeyValuePair<string, List<Achievement.AchievementItem>> iter in tempAchievementTableList)
            {
                AchievementProgressData temp = new AchievementProgressData(playerData);
                temp.achievementTableList = iter.Value;
                achievementProgressDataList.Add(iter.Key, temp);
            }
        }

        /// <summary>
        /// Only raises the count: a value at or below the stored one is ignored, and so is an
        /// unknown subId. In both cases no achievement check runs.
        /// </summary>
        public void UpdateAchievementCount(string subId, int count)
        {
            if (achievementProgressDataList.ContainsKey(subId))
            {
                if (count > achievementProgressDataList[subId].currentTargetCount)
                {
                    achievementProgressDataList[subId].currentTargetCount = count;
                    IsAchieve();
                }
            }
        }

        public void IsAchieve()
        {
            // Outside BUILD mode the counts still change, but no tier is marked complete until a
            // later call runs in build mode.
            if (Main.instance.gameMode != Main.GameModeType.BUILD)
            {
                return;
            }

            BuildHud buildHud = NguiController.instance.buildHud.GetComponent<BuildHud>();

            foreach (KeyValuePair<string, AchievementProgressData> iter in achievementProgressDataList)
            {
                // AchievementProgressData.IsAchieve returns false once isComplete is set, so each
                // reached tier is queued here only once until its reward is claimed.
                if (iter.Value.IsAchieve())
                {
                    achievementProgressDataListForAnimation.Add(iter.Value);

                    // CheckAchievementCount is called once for each newly completed entry, and
                    // only while the HUD object is active.
                    if(buildHud != null && buildHud.gameObject.activeSelf)
                    {
                        buildHud.CheckAchievementCount();
                    }
                }
            }

            if (achievementProgressDataListForAnimation.Count > 0)
            {
                if (buildHud != null)
                {
                    if (buildHud.gameObject.activeSelf)
                    {
                        buildHud.PlayAchievementAnimation();
                    }
                }
            }
        }

        /// <summary>
        /// Unlike UpdateAchievementCount, this adds to the count and runs IsAchieve even when subId
        /// is not a known key.
        /// </summary>
        public void AccumulateAchievementTargetCount(string subId, int addCount = 1)
        {
            if (achievementProgressDataList.ContainsKey(subId))
            {
                achievementProgressDataList[subId].currentTargetCount = achievementProgressDataList[subId].currentTargetCount + addCount;
            }

            IsAchieve();
        }

        public override void ArrangeData()
        {
        }

        public override void ResetGamePlayData()
        {
        }

        /// <summary>
        /// The result has the shape { "ACHIEVEMENT_PROGRESS_LIST": { key: { "COUNT", "STEP",
        /// completion flag } }, "VER": version }.
        /// </summary>
        public override Dictionary<string, object> Serialize()
        {
            Dictionary<string, object> ret = new Dictionary<string, object>();
            
            Dictionary<string, object> achievementList = new Dictionary<string, object>();

            foreach (KeyValuePair<string, AchievementProgressData> iter in achievementProgressDataList)
            {
                Dictionary<string, object> temp = new Dictionary<string, object>();
                temp.Add("COUNT", iter.Value.currentTargetCount);
                temp.Add("STEP", iter.Value.step);
                // The key name comes from OptimizationKeyTable, so Deserialize must look it up
                // through the same mapping to read the value back.
                temp.Add(OptimizationKeyTable.instance.GetReplaceKey("IS_COMPLETE"), iter.Value.isComplete);

                achievementList.Add(iter.Key, temp);
            }

            ret.Add("ACHIEVEMENT_PROGRESS_LIST", achievementList);
            ret.Add("VER", version);

            return ret;
        }

        public override void Deserialize(Dictionary<string, object> achievementList)
        {
            // Init comes first so that every table group exists. Saved keys that match no current
            // group are dropped.
            Init();

            if (achievementList.ContainsKey("VER"))
            {
                version = achievementList.GetInt("VER");
            }

            // A save with any other version keeps the fresh state from Init, while version keeps
            // the loaded value and is written back by Serialize.
            if (version == 100 || version == 101 || version == 102)
            {
                if (achievementList.ContainsKey("ACHIEVEMENT_PROGRESS_LIST"))
                {
                    Dictionary<string, object> temp = achievementList.GetObject("ACHIEVEMENT_PROGRESS_LIST") as Dictionary<string, object>;

                    foreach (KeyValuePair<string, object> iter in temp)
                    {
                        Dictionary<string, object> tempItem = iter.Value as Dictionary<string, object>;

                        if (achievementProgressDataList.ContainsKey(iter.Key))
                        {
                            // Read with GetLong because currentTargetCount is a long.
                            achievementProgressDataList[iter.Key].currentTargetCount = tempItem.GetLong("COUNT");
                            achievementProgressDataList[iter.Key].step = tempItem.GetInt("STEP");

                            // The completion flag is optional in save data; when it is absent,
                            // isComplete stays false.
                            if (tempItem.ContainsKey(OptimizationKeyTable.instance.GetReplaceKey("IS_COMPLETE")))
                            {
                                achievementProgressDataList[iter.Key].isComplete = tempItem.GetBool(OptimizationKeyTable.instance.GetReplaceKey("IS_COMPLETE"));
                            }
                        }
                    }
                }
            }
        }
    }
}
