/*
 * Tracks one achievement's progress through its ordered tiers in achievementTableList. step is
 * both the number of rewards received and the index of the current tier, while isComplete means
 * that tier is reached but its reward is not yet received. IsAchieve tests the current tier
 * against a running count, or against building levels for UPGRADE, and sets isComplete.
 * ReceiveReward then advances step, stopping at MAX_STEP, and at once checks the next tier.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace Player
{
    public class AchievementProgressData
    {
        public List<Achievement.AchievementItem> achievementTableList = new List<Achievement.AchievementItem>();
        /// <summary>
        /// For count types, AchievementData adds to or raises this value. For UPGRADE,
        /// IsAchieveUpgrade overwrites it with building levels.
        /// </summary>
        public long currentTargetCount;
        public int step;
        public bool isComplete;
        /// <summary>
        /// GetCurrentAchievement falls back to index 2 when step is out of range, so the list needs
        /// at least three items or that call throws.
        /// </summary>
        public const int MAX_STEP = 3;
        private PlayerData _playerData;

        public AchievementProgressData(PlayerData playerData)
        {
            _playerData = playerData;
        }

        public bool IsGetReward
        {
            get
            {
                // For example, isComplete with step 2 gives true, while step 3 gives false because
                // every tier is claimed.
                return (isComplete && step < MAX_STEP) ? true : false;
            }
        }

        /// <summary>
        /// Does nothing unless isComplete is set. From step 0 it moves to step 1, clears the flag
        /// and runs IsAchieve, so a count already past tier 1's threshold completes it at once.
        /// From step 2 it reaches 3, which is clamped, and the entry stays finished.
        /// </summary>
        public void ReceiveReward()
        {
            if (isComplete)
            {
                step++;

                if (step >= MAX_STEP)
                {
                    isComplete = false;
                    step = MAX_STEP;
                }
                else
                {
                    isComplete = false;
                    IsAchieve();
                }
            }
        }

        public bool IsAchieve()
        {
            // Fetched before the early returns; with step at MAX_STEP it returns the item at index
            // 2.
            Achievement.AchievementItem currentAchievement = GetCurrentAchievement();

            if (isComplete) return false;
            if (step >= MAX_STEP) return false;

            switch (currentAchievement.type)
            {
                case Achievement.AchievementType.UPGRADE:
                    return IsAchieveUpgrade(currentAchievement);

                case Achievement.AchievementType.COUNT:
                case Achievement.AchievementType.REMOVE:
                case Achievement.AchievementType.DESTROY:
                case Achievement.AchievementType.WIN:
                case Achievement.AchievementType.KILL:
                case Achievement.AchievementType.STEAL:
                case Achievement.AchievementType.BOOST:
                    return IsAchieveCount(currentAchievement);
            }

            // A type not listed above never completes.
            return false;
        }

        private bool IsAchieveCount(Achievement.AchievementItem currentAchievement)
        {
            if (currentTargetCount >= currentAchievement.count)
            {
                // The assignment sets isComplete and also gives the value returned.
                return isComplete = true;
            }

            return false;
        }

        private bool IsAchieveUpgrade(Achievement.AchievementItem currentAchievement)
        {
            List<Player.Bg.BgObject> bgObjectList = null;

            // The target name picks the buildings to inspect. An unmatched name leaves the list
            // null, and the check returns false.
            switch (currentAchievement.targetname)
            {
                case "goldstorage":
                    bgObjectList = _playerData.bgData.GetBgObjectsByBgType(Player.Bg.BgType.GOLDSTORAGE).ToList<Player.Bg.BgObject>();
                    break;

                case "townhall":
                    bgObjectList = new List<Player.Bg.BgObject>() { _playerData.bgData.cachedBgTownHall };
                    break;

                case "watchTower":
                    bgObjectList = _playerData.bgData.GetBgObjectsByBgType(Player.Bg.BgType.ARCHERTOWER).ToList<Player.Bg.BgObject>();
                    break;

                case "barrack":
                    bgObjectList = _playerData.bgData.GetBgObjectsByBgType(Player.Bg.BgType.BARRACK).ToList<Player.Bg.BgObject>();
                    break;

                case "trojanHorse":
                    bgObjectList = new List<Player.Bg.BgObject>() { _playerData.bgData.cachedTrojanHorse };
                    break;
            }

            if (bgObjectList == null) return false;

            foreach (Player.Bg.BgObject bgObject in bgObjectList)
            {
                if (bgObject != null)
                {
                    // A negative level sets the count to 0; otherwise the count is raised to the
                    // highest level seen so far.
                    if (bgObject.bgProductTable.level < 0)
                    {
                        currentTargetCount = 0;
                    }
                    else if (currentTargetCount < bgObject.bgProductTable.level)
                    {
                        currentTargetCount = bgObject.bgProductTable.level;
                    }

                    // Returns on the first building whose level reaches the threshold. With count
                    // 5 and levels 3 then 6, currentTargetCount becomes 3, then 6, and the tier
                    // completes.
                    if (bgObject.bgProductTable.level >= currentAchievement.count) return isComplete = true;
                }
            }

            return false;
        }

        public int GetCurrentStarCount()
        {
            return step;
        }

        /// <summary>
        /// When step is in range, returns the tier at index step: step 0 gives the first tier.
        /// </summary>
        public Achievement.AchievementItem GetCurrentAchievement()
        {
            if (step >= 0 && step < achievementTableList.Count)
            {
                return achievementTableList[step];
            }

            return achievementTableList[2];
        }

        public Achievement.AchievementType GetAchievementType()
        {
            return GetCurrentAchievement().type;
        }
    }
}
