/*
 * Holds one mission's saved state and its remaining rewards, and converts them to and from a flat
 * string-keyed dictionary. Serialize writes one key per reward kind, and Deserialize turns the
 * same keys back into AddReward calls. A few keys go through OptimizationKeyTable.GetReplaceKey on
 * both sides, so both must use the same mapping for a save to load back.
 */
using System.Collections.Generic;
using RenriVo.Base;
using Player.Mission;

namespace Player
{
    public class MissionProgressInfo
    {
        #region property (public)

        public string                   id                      { get; set; }
        public bool                     isLocked                { get; set; }
        public bool                     isComplete              { get; set; }
        /// <summary>
        /// Not saved on its own: loading sets it equal to isComplete.
        /// </summary>
        public bool                     isUnlockConfirmed       { get; set; }
        /// <summary>
        /// Highest star count reached; MissionData only raises it.
        /// </summary>
        public int                      stars                   { get; set; }

        /// <summary>
        /// The latest run's stars, for display; not serialized, so it is 0 after a load.
        /// </summary>
        public int                      starCountForUi          { get; set; }

        #endregion property (public)


        #region member variables (public)

        /// <summary>
        /// MissionData lowers these counts in place as rewards are taken, so they hold what is
        /// still left to give.
        /// </summary>
        public List<MissionReward>      rewardList              = new List<MissionReward>();

        #endregion member variables (public)


        #region public methods

        /// <summary>
        /// Appends without merging, so two calls with the same type give two entries.
        /// </summary>
        public void AddReward(MissionRewardType type, int count, string id)
        {
            MissionReward   reward  = new MissionReward();
            reward.type = type;
            reward.count = count;
            reward.id = id;
            rewardList.Add(reward);
        }

        #endregion public methods        


        #region json data method
        public Dictionary<string, object> Serialize()
        {
            Dictionary<string, object>      returnValue          = new Dictionary<string, object>();

            // The mission id and completion keys are replaced through OptimizationKeyTable, while
            // IS_LOCKED, IS_UNLOCK_CONFIRMED and STARS are written as they are.
            returnValue.Add(OptimizationKeyTable.instance.GetReplaceKey("MISSION_ID")           , id);
            returnValue.Add("IS_LOCKED"                                                         , isLocked);
            returnValue.Add(OptimizationKeyTable.instance.GetReplaceKey("IS_COMPLETE")          , isComplete);
            returnValue.Add("IS_UNLOCK_CONFIRMED"                                               , isUnlockConfirmed);
            returnValue.Add("STARS"                                                             , stars);

            // Every reward kind maps to one fixed key, so the list may hold at most one reward per
            // key; a second gold entry or two exp stone grades make Add throw on the repeated key.
            foreach(MissionReward reward in rewardList)
            {
                switch(reward.type)
                {
                    case MissionRewardType.GOLD:
                        returnValue.Add("GOLD"                      , reward.count);
                        break;
                    case MissionRewardType.NECTAR:
                        returnValue.Add("NECTAR"                    , reward.count);
                        break;
                    case MissionRewardType.GEM:
                        returnValue.Add("GEM"                       , reward.count);
                        break;
                    case MissionRewardType.AETHER:
                        returnValue.Add("AETHER"                    , reward.count);
                        break;
                    case MissionRewardType.HERO_EXP_STONE_GRADE_1:
                    case MissionRewardType.HERO_EXP_STONE_GRADE_2:
                    case MissionRewardType.HERO_EXP_STONE_GRADE_3:
                    case MissionRewardType.HERO_EXP_STONE_GRADE_4:
                    case MissionRewardType.HERO_EXP_STONE_GRADE_5:
                    case MissionRewardType.HERO_EXP_STONE_GRADE_6:
                        // All stone grades share the EXP_STONE key and keep the grade in tid,
                        // which Deserialize parses to pick the grade type back.
                        Dictionary<string, object>              expStone       = new Dictionary<string, object>();
                        expStone.Add("tid"                      , reward.id);
                        expStone.Add("cnt"                      , reward.count);
                        returnValue.Add("EXP_STONE"             , expStone);
                        break;
                    case MissionRewardType.EQUIPMENT_VOUCHER:
                        Dictionary<string, object>              equipment       = new Dictionary<string, object>();
                        equipment.Add("tid"                     , reward.id);
                        equipment.Add("cnt"                     , reward.count);
                        returnValue.Add("EQUIPMENT"             , equipment);
                        break;
                    case MissionRewardType.BUILDING:
                        // Only the id is saved; building rewards load back with count 0.
                        returnValue.Add("BG_ID"                 , reward.id);
                        break;
                    case MissionRewardType.HERO_EXP:
                        returnValue.Add(OptimizationKeyTable.instance.GetReplaceKey("HERO_EXP"), reward.count);
                        break;                        
                }
            }
            return returnValue;
        }

        public void Deserialize(Dictionary<string, object> missionProgressInfo)
        {            
            // Id, completion and hero exp are read under the same replaced keys that Serialize
            // wrote.
            id                                  = missionProgressInfo.GetString(OptimizationKeyTable.instance.GetReplaceKey("MISSION_ID"));
            // IS_LOCKED is optional, so entries without it keep isLocked at its current value,
            // false on a new instance.
            if (missionProgressInfo.ContainsKey("IS_LOCKED"))
                isLocked                        = missionProgressInfo.GetBool("IS_LOCKED");
            // A completed mission loads with both isComplete and isUnlockConfirmed true, and an
            // incomplete one with both false.
            isComplete                          = isUnlockConfirmed = missionProgressInfo.GetBool(OptimizationKeyTable.instance.GetReplaceKey("IS_COMPLETE"));
            stars                               = missionProgressInfo.GetInt("STARS");

            // Rewards are appended to the current list; MissionData calls this on a new instance,
            // so the list starts empty.
            if (missionProgressInfo.ContainsKey("GOLD"))
            {
                AddReward(MissionRewardType.GOLD, missionProgressInfo.GetInt("GOLD"), null);
            }
            if (missionProgressInfo.ContainsKey("NECTAR"))
            {
                AddReward(MissionRewardType.NECTAR, missionProgressInfo.GetInt("NECTAR"), null);
            }
            if (missionProgressInfo.ContainsKey("GEM"))
            {
                AddReward(MissionRewardType.GEM, missionProgressInfo.GetInt("GEM"), null);
            }
            if (missionProgressInfo.ContainsKey("AETHER"))
            {
                AddReward(MissionRewardType.AETHER, missionProgressInfo.GetInt("AETHER"), null);
            }

            if (missionProgressInfo.ContainsKey("EXP_STONE"))
            {
                // EXP_STONE is read as a nested dictionary, the shape Serialize writes.
                Dictionary<string, object>          expStoneInfo      = missionProgressInfo.GetObject("EXP_STONE") as Dictionary<string, object>;
                // Both tid and cnt must be present, or the stone reward is left out.
                if(expStoneInfo.ContainsKey("tid") && expStoneInfo.ContainsKey("cnt"))
                {
                    string                          idString    = expStoneInfo.GetString("tid");
                    int                             count       = expStoneInfo.GetInt("cnt");

                    // int.Parse throws on a non-numeric tid. A tid of 3 with cnt 5 adds a grade 3
                    // stone reward of 5, and numbers outside 1 to 6 add nothing.
                    int                             id          = int.Parse(idString);
                    switch (id)
                    {                             
                        case 1:
                            AddReward(MissionRewardType.HERO_EXP_STONE_GRADE_1, count, idString);
                            break;
                        case 2:
                            AddReward(MissionRewardType.HERO_EXP_STONE_GRADE_2, count, idString);
                            break;
                        case 3:
                            AddReward(MissionRewardType.HERO_EXP_STONE_GRADE_3, count, idString);
                            break;
                        case 4:
                            AddReward(MissionRewardType.HERO_EXP_STONE_GRADE_4, count, idString);
                            break;
                        case 5:
                            AddReward(MissionRewardType.HERO_EXP_STONE_GRADE_5, count, idString);
                            break;
                        case 6:
                            AddReward(MissionRewardType.HERO_EXP_STONE_GRADE_6, count, idString);
                            break;
                    }
                }
            }
            if (missionProgressInfo.ContainsKey("EQUIPMENT"))
            {
                Dictionary<string, object>          voucherInfo         = missionProgressInfo.GetObject("EQUIPMENT") as Dictionary<string, object>;
                // A voucher keeps its tid as the reward id, with no parsing.
                if(voucherInfo.ContainsKey("tid") && voucherInfo.ContainsKey("cnt"))
                {
                    string                          idString    = voucherInfo.GetString("tid");
                    int                             count       = voucherInfo.GetInt("cnt");
                    AddReward(MissionRewardType.EQUIPMENT_VOUCHER, count, idString);
                }
            }
            
            if (missionProgressInfo.ContainsKey("BG_ID"))
            {
                AddReward(MissionRewardType.BUILDING, 0, missionProgressInfo.GetString("BG_ID"));
            }
            if(missionProgressInfo.ContainsKey(OptimizationKeyTable.instance.GetReplaceKey("HERO_EXP")))
            {
                AddReward(MissionRewardType.HERO_EXP, missionProgressInfo.GetInt(OptimizationKeyTable.instance.GetReplaceKey("HERO_EXP")), null);
            }
        }
        #endregion json data method
    }
}
