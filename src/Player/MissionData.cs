/*
 * Keeps the player's per-mission progress keyed by mission id, plus the id of the next mission to
 * play and a pending chapter prompt flag. Entries come from Deserialize on load, or are built from
 * the mission table the first time GetMissionProgressInfo asks for an id.
 * UpdateMissionProgressInfo then records a finished run: it feeds star gains into achievement
 * counts, trims rewards already taken and unlocks the missions whose unlock id is this one.
 * Serialize writes the map back under fixed keys, together with the version field that Deserialize
 * uses to pick the layout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using RenriVo.Controller;
using Player.Mission;

namespace Player
{
    public class MissionData : BaseData
    {
        #region property

        /// <summary>
        /// Set when a run opens a non-optional mission that was locked or had no entry yet, or
        /// restored from a save.
        /// </summary>
        public  string                                                                  nextAvailableMissionId                      { get; private set; }
        /// <summary>
        /// Set true when an unlock reaches a later chapter; nothing here clears it, and it is
        /// saved.
        /// </summary>
        public  bool                                                                    isChapterConfirmRequired                    { get; set; }
        public  int                                                                     availableDifficulty
        {
            get
            {
                // Parses the single character at index 1 of the next mission id, so an id whose
                // second character is 2 gives 2. Throws if the id is null, shorter than two
                // characters, or that character isn't a digit.
                return Convert.ToInt32(nextAvailableMissionId.Substring(1, 1));
            }
        }

        #endregion property


        #region member variables

        /// <summary>
        /// Stored progress per mission id, filled on load, on first request and when a completion
        /// unlocks a mission.
        /// </summary>
        private Dictionary<string, MissionProgressInfo>                                 _missionProgressList = new Dictionary<string, MissionProgressInfo>();

        #endregion member variables


        #region init / destroy

        public MissionData(PlayerData playerData)
        {
            this.playerData = playerData;

            // Version 100 selects the keyed-map layout in Deserialize.
            version = 100;
        }

        public override void ArrangeData()
        {

        }

        public override void ResetGamePlayData()
        {
            
        }

        #endregion init / destroy


        #region public method

        public bool IsMissionProgressInfoExist(string missionId)
        {
            // Null and empty ids give false without reaching the dictionary, which throws on a
            // null key; no entry is created here.
            if (!string.IsNullOrEmpty(missionId))
            {
                return _missionProgressList.ContainsKey(missionId);
            }

            return false;
        }

        public string GetNextMissionId(string missionId)
        {
            string                      returnValue             = string.Empty;

            // Walks the table's entries in the order its dictionary enumerates them and returns
            // the id right after the match; with A, B, C, asking for B gives C.
            List<MissionInfoTable>      missionInfo             = MissionTable.instance.missionInfoTables.Values.ToList();
            for (int i = 0; i < missionInfo.Count; ++i)
            {
                // Stopping before the last index keeps i + 1 in range, so the last mission and
                // unknown ids give an empty string.
                if ((i + 1) == missionInfo.Count) break;

                if (missionInfo[i].id == missionId)
                {
                    returnValue             = missionInfo[i + 1].id;
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Progress is created on first request. If the id is not in the mission table, null is
        /// returned and nothing is stored.
        /// </summary>
        public MissionProgressInfo GetMissionProgressInfo(string missionId)
        {
            MissionProgressInfo         returnValue             = null;
            if (_missionProgressList.TryGetValue(missionId, out returnValue) == false)
            {
                returnValue                 = CreateMissionProgressInfo(missionId);
                if (returnValue != null)
                {
                    _missionProgressList.Add(missionId, returnValue);
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Builds a fresh entry from the mission's table row without storing it; returns null for
        /// an id not in the table.
        /// </summary>
        private MissionProgressInfo CreateMissionProgressInfo(string missionId)
        {
            MissionInfoTable            missionInfo;
            if (MissionTable.instance.missionInfoTables.TryGetValue(missionId, out missionInfo) == false)
            {
                return null;
            }


            MissionProgressInfo         returnValue             = new MissionProgressInfo();
            // 정보 초기화.
            returnValue.id              = missionInfo.id;
            returnValue.isComplete      = false;
            returnValue.isUnlockConfirmed = false;
            // A mission starts locked only when its row names another mission that unlocks it.
            returnValue.isLocked        = string.IsNullOrEmpty(missionInfo.unlockMissionId) ? false : true;
            returnValue.stars           = 0;

            // 보상 리스트 초기화.
            if (missionInfo.goldReward > 0)
            {
                // Only positive amounts are listed, so the list holds just the reward kinds this
                // mission gives.
                returnValue.AddReward(MissionRewardType.GOLD, missionInfo.goldReward, null);
            }
            if (missionInfo.nectarReward > 0)
            {
                returnValue.AddReward(MissionRewardType.NECTAR, missionInfo.nectarReward, null);
            }
            if (missionInfo.gemReward > 0)
            {
                returnValue.AddReward(MissionRewardType.GEM, missionInfo.gemReward, null);
            }
            if (missionInfo.aetherReward > 0)
            {
                returnValue.AddReward(MissionRewardType.AETHER, missionInfo.aetherReward, null);
            }
            if (missionInfo.equipmentVoucherCount > 0)
            {
                returnValue.AddReward(MissionRewardType.EQUIPMENT_VOUCHER, missionInfo.equipmentVoucherCount, missionInfo.equipmentVoucherReward);
            }
            if (missionInfo.heroExpStoneGrade1 > 0)
            {
                // The exp stone grade is kept as text in the reward id; MissionProgressInfo saves
                // it and parses it back on load to pick the grade.
                returnValue.AddReward(MissionRewardType.HERO_EXP_STONE_GRADE_1, missionInfo.heroExpStoneGrade1, "1");
            }
            if (missionInfo.heroExpStoneGrade2 > 0)
            {
                returnValue.AddReward(MissionRewardType.HERO_EXP_STONE_GRADE_2, missionInfo.heroExpStoneGrade2, "2");
            }
            if (missionInfo.heroExpStoneGrade3 > 0)
            {
                returnValue.AddReward(MissionRewardType.HERO_EXP_STONE_GRADE_3, missionInfo.heroExpStoneGrade3, "3");
            }
            if (missionInfo.heroExpStoneGrade4 > 0)
            {
                returnValue.AddReward(MissionRewardType.HERO_EXP_STONE_GRADE_4, missionInfo.heroExpStoneGrade4, "4");
            }
            if (missionInfo.heroExpStoneGrade5 > 0)
            {
                returnValue.AddReward(MissionRewardType.HERO_EXP_STONE_GRADE_5, missionInfo.heroExpStoneGrade5, "5");
            }
            if (missionInfo.heroExpStoneGrade6 > 0)
            {
                returnValue.AddReward(MissionRewardType.HERO_EXP_STONE_GRADE_6, missionInfo.heroExpStoneGrade6, "6");
            }
            if(missionInfo.heroExpReward > 0)
            {
                returnValue.AddReward(MissionRewardType.HERO_EXP, missionInfo.heroExpReward, null);
            }
            if(!string.IsNullOrEmpty(missionInfo.bgProductIdReward))
            {
                // A building reward carries only its product id, with count 0.
                returnValue.AddReward(MissionRewardType.BUILDING, 0, missionInfo.bgProductIdReward);
            }

            return returnValue;
        }

        public void UpdateMissionProgressInfo(string missionId, bool isComplete, int stars, List<MissionReward> receivedRewardList)
        {
            // 등장한 적이 있는 미션은 상태를 업데이트 한다.
            if (_missionProgressList.ContainsKey(missionId))
            {
                if (isComplete == true)
                {
                    // Star achievements count only gains. Finishing an already complete 2-star
                    // mission with 3 stars adds 1, and with 1 star gives -1 and adds nothing. A
                    // first completion adds every star.
                    int             accumulateCount = 0;

                    // 미션이 이미 완료된 상태였다면, 변환된 별의 개수에 대해서만 누적시킨다.
                    if (_missionProgressList[missionId].isComplete == true)
                    {
                        accumulateCount     = stars - _missionProgressList[missionId].stars;
                    }
                    else
                    {
                        accumulateCount     = stars;
                        _missionProgressList[missionId].isComplete   = isComplete;
                    }

                    if (accumulateCount > 0)
                    {
                        // The table indexer throws if the mission is missing; difficulty 0, 1 or 2
                        // picks the achievement key, and any other difficulty counts nothing.
                        MissionInfoTable            mit     = MissionTable.instance.missionInfoTables[missionId];
                        switch (mit.difficulty)
                        {
                            case 0:
                                Main.instance.myPlayerDataManager.playerData.achievementData.AccumulateAchievementTargetCount("count_missionStar", accumulateCount);
                                break;
                            case 1:
                                Main.instance.myPlayerDataManager.playerData.achievementData.AccumulateAchievementTargetCount("count_missionStarNormal", accumulateCount);
                                break;
                            case 2:
                                Main.instance.myPlayerDataManager.playerData.achievementData.AccumulateAchievementTargetCount("count_missionStarHard", accumulateCount);
                                break;
                        }
                    }
                }

                // 별의 개수는 더 큰 개수로 Update한다.
                if (stars > _missionProgressList[missionId].stars)
                {
                    // Best stars only rise, while starCountForUi below takes this run's count even
                    // when it is lower.
                    _missionProgressList[missionId].stars   = stars;
                }

                // Map에서 별을 보여주는 용도.
                _missionProgressList[missionId].starCountForUi  = stars;

                // 미션을 통해 받을 수 있는 보상중, 3성 보상등에 사용한 재화만큼 보상에서 차감한다.
                if (receivedRewardList != null && receivedRewardList.Count > 0)
                {
                    // Each received reward lowers every listed reward of the same type, matched by
                    // type alone and floored at 0. With 100 gold listed, receiving 30 leaves 70,
                    // while receiving 130 leaves 0.
                    foreach (MissionReward receivedReward in receivedRewardList)
                    {
                        foreach (MissionReward reward in _missionProgressList[missionId].rewardList)
                        {
                            if (reward.type == receivedReward.type)
                            {
                                reward.count    = Mathf.Clamp(reward.count - receivedReward.count, 0, reward.count);
                            }
                        }
                    }
                }
            }
            else
            {
                // A mission with no stored progress is ignored entirely, including its unlocks.
                return;
            }

            // 미션이 완료됐을 경우 이 미션으로 해금될 수 있는 미션을 찾아 해당 미션의 해금여부를 업데이트 한다.
            if (isComplete)
            {
                // Every table mission whose unlockMissionId is this one is opened, getting a new
                // entry if it had none; this repeats on every completion, not only the first.
                foreach (KeyValuePair<string, MissionInfoTable> missionInfo in MissionTable.instance.missionInfoTables)
                {
                    if (missionInfo.Value.unlockMissionId == missionId)
                    {
                        string          unlockedMissionId   = missionInfo.Value.id;

                        // flag marks a mission that was already open before this run, so it
                        // doesn't move nextAvailableMissionId.
                        bool            flag                = false;
                        if (_missionProgressList.ContainsKey(unlockedMissionId))
                        {
                            if (_missionProgressList[unlockedMissionId].isLocked == false)
                            {
                                flag                = true;
                            }
                            else
                            {
                                _missionProgressList[unlockedMissionId].isLocked    = false;
                            }
                        }
                        else
                        {
                            MissionProgressInfo         missionProgressInfo     = null;
                            if (_missionProgressList.TryGetValue(unlockedMissionId, out missionProgressInfo) == false)
                            {
                                missionProgressInfo     = CreateMissionProgressInfo(unlockedMissionId);
                                _missionProgressList.Add(unlockedMissionId, missionProgressInfo);
                            }

                            _missionProgressList[unlockedMissionId].isLocked    = false;
                        }


                        // Optional missions open but never set the chapter prompt or become the
                        // next mission.
                        if (missionInfo.Value.isOptional == false)
                        {
                            // With no next mission yet, the current chapter counts as 1. Opening a
                            // chapter 2 mission while the next mission is in chapter 1 sets the
                            // prompt, even when flag is true.
                            int         currChapter = 1;
                            if (string.IsNullOrEmpty(nextAvailableMissionId) == false)
                                currChapter   = MissionTable.instance.missionInfoTables[nextAvailableMissionId].chapter;

                            if (currChapter < MissionTable.instance.missionInfoTables[unlockedMissionId].chapter)
                            {// 새로운 챕터가 오픈되는 경우, 챕터 확인창 표시 하도록 설정.
                                isChapterConfirmRequired    = true;
                            }
                            if (flag == false)
                            {
                                // If several locked non-optional missions open at once, the one
                                // enumerated last becomes the next mission.
                                nextAvailableMissionId = unlockedMissionId;
                            }
                        }
                    }
                }
            }
        }
        #endregion public method


        #region json data method

        public override Dictionary<string, object> Serialize()
        {
            Dictionary<string, object>      returnValue             = new Dictionary<string, object>();

            Dictionary<string, object>      missionProgressInfoList = new Dictionary<string, object>();
            foreach (KeyValuePair<string, MissionProgressInfo> missionProgressPair in _missionProgressList)
            {
                // Each entry writes its own fields, and the map key is the dictionary key it was
                // stored under.
                Dictionary<string, object>          missionProgressInfo     = missionProgressPair.Value.Serialize();
                missionProgressInfoList.Add(missionProgressPair.Key, missionProgressInfo);
            }

            returnValue.Add("MISSION_PROGRESS_INFO_LIST",       missionProgressInfoList);
            returnValue.Add("NEXT_AVAILABLE_MISSION_ID",        nextAvailableMissionId);
            returnValue.Add("IS_CHAPTER_CONFIRM_REQUIRED",      isChapterConfirmRequired);
            // The version written is the field's current value, which Deserialize may have
            // replaced with the loaded one.
            returnValue.Add("VER",                              version);

            return returnValue;
        }

        public override void Deserialize(Dictionary<string, object> missionList)
        {
            // A null input leaves the data as it was. Entries are added to the existing map, and
            // Add throws on an id already present, so this expects an empty map.
            if (missionList != null)
            {
                // KeyNotFoundException from anywhere below is swallowed, so a missing required key
                // such as MISSION_PROGRESS_INFO_LIST ends loading quietly with what was read so
                // far; other exceptions pass through.
                try
                {
                    if (missionList.ContainsKey("VER"))
                    {
                        // Without VER the version stays as it is, 100 from the constructor on a
                        // fresh object, so such data is read as the keyed-map layout.
                        version = Convert.ToInt32(missionList["VER"]);
                    }

                    // Version 100 stores progress as a map from id to entry; any other version
                    // stores a plain list of entries, each keyed here by the id it carries.
                    if (version == 100)
                    {
                        Dictionary<string, object> missionProgressInfoList = missionList["MISSION_PROGRESS_INFO_LIST"] as Dictionary<string, object>;
                        foreach (KeyValuePair<string, object> missionProgressInfoPair in missionProgressInfoList)
                        {
                            Dictionary<string, object> missionProgressInfo = missionProgressInfoPair.Value as Dictionary<string, object>;

                            MissionProgressInfo newMissionProgressInfo = new MissionProgressInfo();
                            newMissionProgressInfo.Deserialize(missionProgressInfo);

                            _missionProgressList.Add(newMissionProgressInfo.id, newMissionProgressInfo);
                        }
                    }
                    else
                    {
                        List<object>    missionProgressInfoList = missionList["MISSION_PROGRESS_INFO_LIST"] as List<object>;
                        foreach(object missionProgressInfoObject in missionProgressInfoList)
                        {
                            Dictionary<string, object> missionProgressInfo = missionProgressInfoObject as Dictionary<string, object>;

                            MissionProgressInfo newMissionProgressInfo = new MissionProgressInfo();
                            newMissionProgressInfo.Deserialize(missionProgressInfo);

                            _missionProgressList.Add(newMissionProgressInfo.id, newMissionProgressInfo);
                        }
                    }

                    object flag;
                    // Optional keys: when a key is absent, the current value is kept.
                    if (missionList.TryGetValue("NEXT_AVAILABLE_MISSION_ID", out flag))
                    {
                        nextAvailableMissionId = missionList["NEXT_AVAILABLE_MISSION_ID"] as string;
                    }

                    if (missionList.TryGetValue("IS_CHAPTER_CONFIRM_REQUIRED", out flag))
                    {
                        isChapterConfirmRequired = (bool)missionList["IS_CHAPTER_CONFIRM_REQUIRED"];
                    }
                }
                catch (KeyNotFoundException)
                {
                }
            }
        }

        #endregion json data method
    }
}
