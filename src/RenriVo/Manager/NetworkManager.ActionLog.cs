/*
 * Builds key-value payloads describing the player's in-game actions and hands each one to
 * _actionLogManager.RequestActionLog, together with a version number read from one section of the
 * player data. Most methods only assemble a dictionary. Several first change local player state
 * (storing gold, nectar or aether, adding or spending gems, creating inbox reward items, granting
 * achievement or mission rewards, or updating hero quests), so local data already reflects the
 * action when its log is requested. Optional fields such as EVENT_ID are added only when supplied.
 * Because Dictionary.Add throws on a repeated key, merged serializer output and appended fields
 * must never share a key.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

using RenriVo.Base;
using RenriVo.AssistantSystem;
using RenriVo.AssistantSystem.J;
using Player;
using Player.Hero;
using RenriVo.Controller;
using Player.Boosting;
using Player.Inbox;
using Player.Troop;
using Player.Bg;

using Player.Achievement;
using LocalizationSystem;


namespace RenriVo.Manager
{
    public partial class NetworkManager : MonoBehaviour
    {
        /// <summary>
        /// Starts from the hero's own serialized fields for HERO_EQUIPMENT_BUY and appends the
        /// bought product id. If the serializer already emitted EQUIP_PRODUCTTABLE_ID or EVENT_ID,
        /// the Add calls below would throw an ArgumentException.
        /// </summary>
        public void RequestActionLogHeroEquipmentBuy(HeroObject heroObject, string equipmentId, string eventId = null)
        {
            Dictionary<string, object> dic = heroObject.SerializeActionLog(ActionLogType.HERO_EQUIPMENT_BUY);
            dic.Add("EQUIP_PRODUCTTABLE_ID", equipmentId);
            // EVENT_ID is sent whenever the argument is non-null, so an empty string is still
            // added here. The level-up method instead skips empty ids through IsNullOrEmpty.
            if (eventId != null)
            {
                dic.Add("EVENT_ID", eventId);
            }

            // The version argument comes from the hero data section, as it does for the other hero
            // and equipment logs in this class.
            _actionLogManager.RequestActionLog(ActionLogType.HERO_EQUIPMENT_BUY, dic, RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.heroData.version);
        }

        /// <summary>
        /// Selling sends only the inventory uid and no hero fields, since no hero object is passed
        /// in.
        /// </summary>
        public void RequestActionLogHeroEquipmentSell(string equipmentId)
        {
            Dictionary<string, object> dic = new Dictionary<string, object>();
            dic.Add("INVENTORY_EQUIP_UID", equipmentId);

            _actionLogManager.RequestActionLog(ActionLogType.HERO_EQUIPMENT_SELL, dic, 
                RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.heroData.version);
        }

        /// <summary>
        /// Equipping combines the hero's serialized fields with the inventory uid of the piece
        /// being put on. Unequip identifies the item by product table id instead.
        /// </summary>
        public void RequestActionLogHeroEquipmentEquip(HeroObject heroObject, string equipmentId)
        {
            Dictionary<string, object> dic = heroObject.SerializeActionLog(ActionLogType.HERO_EQUIPMENT_EQUIP);
            dic.Add("INVENTORY_EQUIP_UID", equipmentId);

            _actionLogManager.RequestActionLog(ActionLogType.HERO_EQUIPMENT_EQUIP, dic, 
                RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.heroData.version);
        }

        /// <summary>
        /// Both strings go into the payload unchanged: the reward type under FLAG and the hero type
        /// under HERO_TYPE.
        /// </summary>
        public void RequestActionLogHeroCollectionReward(string heroType, string rewardType)
        {
            Dictionary<string, object> dic = new Dictionary<string, object>();
            dic.Add("FLAG", rewardType);
            dic.Add("HERO_TYPE", heroType);

            _actionLogManager.RequestActionLog(ActionLogType.HERO_COLLECTION_REWARD, dic,
                RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.heroData.version);
        }

        /// <summary>
        /// The whole uid list is stored as one value under a single key, so the payload holds a
        /// nested list rather than one entry per hero. An empty list is still sent.
        /// </summary>
        public void RequestActionLogTermHeroRemove(List<string> heroUidList)
        {
            Dictionary<string, object> dic = new Dictionary<string, object>();
            dic.Add("HERO_UID_LIST", heroUidList);

            _actionLogManager.RequestActionLog(ActionLogType.HERO_TERM_EXPRIRED, dic,
                RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.heroData.version);
        }

        /// <summary>
        /// The unequip log names the hero by uid and the item by product table id, with no
        /// serialized hero fields.
        /// </summary>
        public void RequestActionLogHeroEquipmentUnequip(string heroUid, string id)
        {
            Dictionary<string, object> dic = new Dictionary<string, object>();
            dic.Add("HERO_UID", heroUid);
            dic.Add("UNEQUIP_PRODUCTTABLE_ID", id);

            _actionLogManager.RequestActionLog(ActionLogType.HERO_EQUIPMENT_DISARM, dic,
                RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.heroData.version);
        }

        /// <summary>
        /// If either troop or bg data is null, the method returns at once and no
        /// TROOP_CURRNET_STATE log is requested at all.
        /// </summary>
        public void RequestActionLogTroopState(TroopData troopData, BgData bgData, long totalTrainingTime = 0, string eventId = null, BoostingCouponType couponType = BoostingCouponType.NONE)
        {
            if (troopData == null || bgData == null)
            {
                return;
            }

            // The payload is a flat merge of two serializer outputs plus extra fields. Troop and
            // bg serializers must therefore use disjoint keys, or an Add in the second loop
            // throws.
            Dictionary<string, object> dic = new Dictionary<string, object>();

            Dictionary<string, object> dicTroop = troopData.SerializeActionLog(ActionLogType.TROOP_CURRNET_STATE);
            foreach (KeyValuePair<string, object> pair in dicTroop)
            {
                dic.Add(pair.Key, pair.Value);
            }

            Dictionary<string, object> dicBg = bgData.SerializeActionLog(ActionLogType.TROOP_CURRNET_STATE);
            foreach (KeyValuePair<string, object> pair in dicBg)
            {
                dic.Add(pair.Key, pair.Value);
            }

            // REDUCED_TIME is always present and defaults to 0 when no training time is passed.
            dic.Add("REDUCED_TIME", totalTrainingTime);

            if (eventId != null)
            {
                dic.Add("EVENT_ID", eventId);
            }
            // BOOST_TYPE is sent only for a real coupon, as the enum member name forced to upper
            // case. NONE is never sent.
            if (couponType != BoostingCouponType.NONE)
            {
                dic.Add("BOOST_TYPE", couponType.ToString().ToUpper());
            }
            // The test reads the overflowedNectar field, while the logged value comes from
            // GetOverflowedNectar. The key is absent when the field is zero or negative.
            if (bgData.overflowedNectar > 0)
                dic.Add("NECTAR_OVERFLOW", bgData.GetOverflowedNectar());

            // Same rule for aether: AETHER_OVERFLOW appears only when overflowedAether is above
            // zero.
            if (bgData.overflowedAether > 0)
                dic.Add("AETHER_OVERFLOW", bgData.GetOverflowedAether());

            // Troop state, troop research and multi-search research logs all take their version
            // from troop data.
            _actionLogManager.RequestActionLog(ActionLogType.TROOP_CURRNET_STATE, dic, RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.troopData.version);
        }

        public void RequestActionLogTroopResearchStart(TroopType troopType, string eventId = null)
        {
            Dictionary<string, object> dic = new Dictionary<string, object>();
            // The enum value itself is stored here, whereas the multi-search method below stores
            // ToString() of its type.
            dic.Add("TROOPTYPE", troopType);
            if (eventId != null)
            {
                dic.Add("EVENT_ID", eventId);
            }

            _actionLogManager.RequestActionLog(ActionLogType.TROOP_RESEARCH_START, dic, RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.troopData.version);
        }

        public void RequestActionLogMultiSearchResearchStart(MultiSearchResearchType type, string eventId = null)
        {
            Dictionary<string, object> dic = new Dictionary<string, object>();
            dic.Add("RESEARCH_TYPE", type.ToString());
            if (eventId != null)
            {
                dic.Add("EVENT_ID", eventId);
            }

            _actionLogManager.RequestActionLog(ActionLogType.MULTISEARCH_RESEARCH_START, dic, RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.troopData.version);
        }

        public void RequestActionLogTroopResearchImmediate(int slotNum)
        {
            Dictionary<string, object> dic = new Dictionary<string, object>();
            // Slot number 0 means no slot: SLOT_NO is left out, and the request goes ahead with an
            // empty payload.
            if (slotNum != 0)
            {
                dic.Add("SLOT_NO", slotNum);
            }

            _actionLogManager.RequestActionLog(ActionLogType.TROOP_RESEARCH_IMMEDIATE, dic, RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.troopData.version);
        }

        public void RequestActionLogMultiSearchResearchImmediate(int slotNum)
        {
            // Same slot-0 rule as the troop research version; only the log type differs.
            Dictionary<string, object> dic = new Dictionary<string, object>();
            if (slotNum != 0)
            {
                dic.Add("SLOT_NO", slotNum);
            }

            _actionLogManager.RequestActionLog(ActionLogType.MULTISEARCH_RESEARCH_IMMEDIATE, dic, RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.troopData.version);
        }

        public void RequestActionLogTroopResearchSlotAdd()
        {
            // Adding a research slot carries no fields, so the log type alone identifies the
            // action.
            Dictionary<string, object> dic = new Dictionary<string, object>();

            _actionLogManager.RequestActionLog(ActionLogType.TROOP_RESEARCH_SLOT_ADD, dic, RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.troopData.version);
        }

        public void RequestActionLogMultiSearchResearchSlotAdd()
        {
            Dictionary<string, object> dic = new Dictionary<string, object>();

            _actionLogManager.RequestActionLog(ActionLogType.MULTISEARCH_RESEARCH_SLOT_ADD, dic, RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.troopData.version);
        }

        public void RequestActionLogTroopTransferImmediate()
        {
            // Immediate troop transfer is likewise sent with an empty payload.
            Dictionary<string, object> dic = new Dictionary<string, object>();

            _actionLogManager.RequestActionLog(ActionLogType.TROOP_TRANSFER_IMMEDIATE, dic, RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.troopData.version);
        }

        /// <summary>
        /// The converted gold is stored in local bg data before the log is requested, so the local
        /// total already includes it. StoreGold's out value is discarded.
        /// </summary>
        public void RequestActionLogGemToGold(int gold)
        {
            int a;

            // store
            RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.bgData.StoreGold(gold, out a);

            Dictionary<string, object> dic = new Dictionary<string, object>();
            dic.Add("PURCHASED_GOLD", gold);
            // All three gem conversion logs take their version from hero data, even though the
            // stored resource lives in bg data.
            _actionLogManager.RequestActionLog(ActionLogType.GEM_TO_GOLD, dic, RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.heroData.version);
        }

        /// <summary>
        /// Same pattern as gold: the purchased nectar is stored locally first, then reported under
        /// PURCHASED_NECTAR.
        /// </summary>
        public void RequestActionLogGemToNectar(int nectar)
        {
            int a;
            // store
            RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.bgData.StoreNectar(nectar, out a);

            Dictionary<string, object> dic = new Dictionary<string, object>();
            dic.Add("PURCHASED_NECTAR", nectar);
            _actionLogManager.RequestActionLog(ActionLogType.GEM_TO_NECTAR, dic, RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.heroData.version);
        }

        /// <summary>
        /// Same pattern for aether: it is stored locally first, then reported under
        /// PURCHASED_AETHER.
        /// </summary>
        public void RequestActionLogGemToAether(int aether)
        {
            int a;
            // store
            RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.bgData.StoreAether(aether, out a);

            Dictionary<string, object> dic = new Dictionary<string, object>();
            dic.Add("PURCHASED_AETHER", aether);
            _actionLogManager.RequestActionLog(ActionLogType.GEM_TO_AETHER, dic, RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.heroData.version);
        }

        /// <summary>
        /// The retry cost is ConfigDataTable.retryAttackPrice, deducted from local gems before the
        /// log is requested.
        /// </summary>
        public void RequestActionLogTrainingRetryGem()
        {
            // gem 차감 처리
            RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.basicData.UseGem(ConfigDataTable.instance.retryAttackPrice);

            // Unlike the other methods, this passes null as the payload rather than an empty
            // dictionary.
            _actionLogManager.RequestActionLog(ActionLogType.TRAINING_RETRY, null, RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.basicData.version);
        }

        public void RequestActionLogGuideCompleteNoticeViewed()
        {
            Dictionary<string, object> dic = new Dictionary<string, object>();
            _actionLogManager.RequestActionLog(ActionLogType.GUIDE_COMPLETE_NOTICE_VIEWED, dic, RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.basicData.version);
        }
        
        /// <summary>
        /// The game mode at call time picks the log type: HADES_MISSION sends HADES_MISSION_REWARD,
        /// and every other mode sends BATTLE_REWARD. Both use an empty payload.
        /// </summary>
        public void RequestActionLogBattleReward()
        {
            Dictionary<string, object> dic = new Dictionary<string, object>();

            if (RenriVo.Controller.Main.instance.gameMode == RenriVo.Controller.Main.GameModeType.HADES_MISSION)
            {
                _actionLogManager.RequestActionLog(ActionLogType.HADES_MISSION_REWARD, dic, RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.heroData.version);
            }
            else
            {
                _actionLogManager.RequestActionLog(ActionLogType.BATTLE_REWARD, dic, RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.heroData.version);
            }

        }

        /// <summary>
        /// Only the achievement id is logged here, with no local reward.
        /// RequestActionLogAchievementComplete below grants the reward and logs the same type.
        /// </summary>
        public void RequestActionLogRewardAchievement(string subId)
        {
            Dictionary<string, object> dic = new Dictionary<string, object>();
            dic.Add("ACHIEVEMENT_ID", subId);

            _actionLogManager.RequestActionLog(ActionLogType.REWARD_ACHIEVEMENT, dic, RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.achievementData.version);
        }

        public void RequestActionLogRewardDailyBox()
        {
            Dictionary<string, object> dic = new Dictionary<string, object>();
            // The daily box log carries no fields and takes its version from inbox data.
            _actionLogManager.RequestActionLog(ActionLogType.REWARD_DAILYBOX, dic, RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.inboxData.version);
        }

        /// <summary>
        /// The reward gems are added locally before the log, and rewardGem itself is not part of
        /// the payload.
        /// </summary>
        public void RequestActionLogUserLevelUp(int rewardGem, string eventId)
        {
            RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.basicData.AddGems(rewardGem);
            Dictionary<string, object> dic = new Dictionary<string, object>();

            // Event에서 보상 받는 경우에 Event ID 를 넣어준다.
            if (!string.IsNullOrEmpty(eventId))
                dic.Add("EVENT_ID", eventId);

            _actionLogManager.RequestActionLog(ActionLogType.REWARD_LEVELUP, dic, RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.basicData.version);
        }

        /// <summary>
        /// Order matters. The current achievement's reward is read first, an inbox item is made,
        /// exp is added and ReceiveReward is called, and only then is the log built.
        /// </summary>
        public void RequestActionLogAchievementComplete(Player.AchievementProgressData achievementProgressData)
        {
            // 업적 보상 우편함 생성
            AchievementItem aiTemp = achievementProgressData.GetCurrentAchievement();

            InboxItem inboxItem = null;
            // GOLD, NECTAR, AETHER, GEM and EXP_STONE each create one inbox item carrying the
            // reward count. Any other type creates none, but exp and ReceiveReward still apply
            // below.
            switch (aiTemp.rewardItemType)
            {
                case InboxItemType.GOLD:
                    inboxItem = RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.inboxData.CreateInboxItem(aiTemp.rewardItemType, false, true, aiTemp.rewardCount);
                    break;
                case InboxItemType.NECTAR:
                    inboxItem = RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.inboxData.CreateInboxItem(aiTemp.rewardItemType, false, true, aiTemp.rewardCount);
                    break;
                case InboxItemType.AETHER:
                    inboxItem = RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.inboxData.CreateInboxItem(aiTemp.rewardItemType, false, true, aiTemp.rewardCount);
                    break;
                case InboxItemType.GEM:
                    inboxItem = RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.inboxData.CreateInboxItem(aiTemp.rewardItemType, false, true, aiTemp.rewardCount);
                    break;
                case InboxItemType.EXP_STONE:
                    // For exp stones, the grade comes from the achievement's rewardId, and the
                    // count is also written onto the item.
                    inboxItem = RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.inboxData.CreateInboxItem(aiTemp.rewardItemType, false, true, aiTemp.rewardCount);
                    (inboxItem as InboxItemExpStone).grade = aiTemp.rewardId;
                    (inboxItem as InboxItemExpStone).count = aiTemp.rewardCount;
                    break;
                default:
                    break;
            }

            if(inboxItem != null)
            {
                // Title and message hold enum member names as strings, for example
                // AchievementReward_InboxTitle. Expiry is the current server timestamp plus
                // ConfigDataTable.defaultTime.
                inboxItem.title = LocalizationType.AchievementReward_InboxTitle.ToString();
                inboxItem.message = LocalizationType.AchievementReward_InboxDesc.ToString();
                inboxItem.expirationTime = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() + ConfigDataTable.instance.defaultTime;
            }

            // Gem rewards are also reported to FiveRocksManager under the ACHIEVEMENT earn type.
            if (aiTemp.rewardItemType == InboxItemType.GEM)
            {
                FiveRocksManager.instance.TrackEarnGem (FiveRocksManager.GEM_EARN_TYPE.ACHIEVEMENT, 
                    aiTemp.rewardCount,
                    null);
            }

            //업적 보상 경험치 보상 추가
            RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.basicData.AddPlayerExp(aiTemp.expReward);
            // ReceiveReward runs before the id is read for the payload.
            achievementProgressData.ReceiveReward();
            
            Dictionary<string, object> dic = new Dictionary<string, object>();
            // The id is read after ReceiveReward, so it is whatever GetCurrentAchievement returns
            // once the reward has been marked as received.
            dic.Add("ACHIEVEMENT_ID", achievementProgressData.GetCurrentAchievement().subId);
            _actionLogManager.RequestActionLog(ActionLogType.REWARD_ACHIEVEMENT, dic, RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.achievementData.version);
        }

        /// <summary>
        /// REVIVE_ITEM_USED is always sent, and EVENT_ID only when an id is given.
        /// </summary>
        public void RequestActionLogImmediateBattle(bool reviveItemUsed, string eventId = null)
        {
            Dictionary<string, object> dic = new Dictionary<string, object>();
            if (eventId != null)
            {
                dic.Add("EVENT_ID", eventId);
            }
            dic.Add("REVIVE_ITEM_USED", reviveItemUsed);

            _actionLogManager.RequestActionLog(ActionLogType.BATTLE_IMMEDIATE, dic, RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.battleLogData.version);
        }
        
        public void RequestActionLogRewardInbox(string inboxUid)
        {
            Dictionary<string, object> dic = new Dictionary<string, object>();
            dic.Add("INBOX_UID", inboxUid);
            // The inbox reward log takes its version from battle log data rather than inbox data.
            _actionLogManager.RequestActionLog(ActionLogType.REWARD_INBOX, dic, RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.battleLogData.version);
        }

        /// <summary>
        /// Server message flags drive this method. reviewFlag is sent under the lower-case key
        /// reward, and reviewRewardFlag decides whether a gem inbox item is created locally.
        /// </summary>
        public void RequestActionLogReviewReward()
        {
            Dictionary<string, object> dic = new Dictionary<string, object>();
            dic.Add("reward", JWWW.instance.serverMessage.reviewFlag);

            // 구글 앱스토어에서 상점 평가 보상을 받은 것인지의 여부를 체크해서 보내주도록 함.
            if (JWWW.instance.serverMessage.reviewRewardFlag)
            {
                // 구글 앱스토어에서 상점평가 보상을 받은 경우
                // 우편함 보상 생성
                InboxItem receiveInboxItem = RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.inboxData.CreateInboxItem(InboxItemType.GEM, false, true, ConfigDataTable.instance.reviewRewardGem);
                // If no inbox item comes back, the method returns before REWARD_REVIEW is
                // requested, so no log is sent in that case.
                if (receiveInboxItem == null) { return; }

                receiveInboxItem.title = LocalizationSystem.LocalizationType.Review_Title.ToString();
                receiveInboxItem.message = LocalizationSystem.LocalizationType.Review_Message.ToString();
                // The review gem item expires after ConfigDataTable.reviewRewardTime rather than
                // defaultTime.
                receiveInboxItem.expirationTime = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() + ConfigDataTable.instance.reviewRewardTime;
            }

            _actionLogManager.RequestActionLog(ActionLogType.REWARD_REVIEW, dic, RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.basicData.version);
        }

        /// <summary>
        /// Grants the mission's rewards locally, then sends one report whose fields depend on
        /// actionLogType.
        /// </summary>
        public void RequestActionLogMission(
            string missionId,
            List<MissionReward> acquiredRewardsList, 
            bool isTownhallDestroyed,
            Dictionary<string, object> deadTroops,
            List<object> deployedHeroList,
            bool deployedTrojan,
            int destroyRate,
            List<object> triggeredTrapList,
            bool isGuildTroopUsed,
            long startTime,
            ActionLogType actionLogType
        )
        {
            // These feed ACQUIRED_GOLD and ACQUIRED_NECTAR in the attack report, and they stay 0
            // when no such reward is present.
            int acquiredGold = 0;
            int acquiredNextar = 0;

            String rewardInboxTitle = LocalizationType.InboxWindow_missionClearRewardTitle.ToString();
            String rewardInboxMessage = LocalizationType.InboxWindow_missionClearRewardDesc.ToString();

            int a;
            int b;

            // A null reward list skips all granting, but the report below is still sent.
            if (acquiredRewardsList != null)
            {
                for (int i = 0; i < acquiredRewardsList.Count; i++)
                {
                    int acquiredRewardCount = acquiredRewardsList[i].count;
                    // Entries with a count of zero or less are skipped entirely.
                    if (acquiredRewardCount > 0)
                    {
                        InboxItem rewardItemAcquired = null;
                        switch (acquiredRewardsList[i].type)
                        {
                            // Gold and nectar go straight into bg data, and gems go into basic
                            // data and are tracked as mission earnings. Aether, vouchers and exp
                            // stones become inbox items instead.
                            case MissionRewardType.GOLD:
                                acquiredGold = acquiredRewardCount;
                                RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.bgData.StoreGold(acquiredGold, out a);
                                break;
                            case MissionRewardType.NECTAR:
                                acquiredNextar = acquiredRewardCount;
                                RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.bgData.StoreNectar(acquiredNextar, out b);
                                break;
                            case MissionRewardType.GEM:
                                RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.basicData.AddGems(acquiredRewardCount);

                                FiveRocksManager.instance.TrackEarnGem (FiveRocksManager.GEM_EARN_TYPE.MISSION, 
                                    acquiredRewardCount,
                                    null);
                                break;
                            case MissionRewardType.AETHER:
                                rewardItemAcquired = RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.inboxData.CreateInboxItem(InboxItemType.AETHER, false, true, acquiredRewardCount);
                                break;
                            // One voucher inbox item is created per unit of count, and each one
                            // gets the title, message and expiry.
                            case MissionRewardType.EQUIPMENT_VOUCHER:
                                // Each voucher item is created with count 0, so the quantity comes
                                // only from the number of loop passes.
                                for (int j = 0; j < acquiredRewardCount; j++)
                                {
                                    string voucherProducttableId = acquiredRewardsList[i].id;
                                    // The id is matched by substring in the order WEAPON, ARMOR,
                                    // WING. An id containing both WEAPON and ARMOR therefore
                                    // becomes a weapon voucher.
                                    if (voucherProducttableId.Contains("WEAPON"))
                                    {
                                        rewardItemAcquired = RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.inboxData.CreateInboxItem(InboxItemType.WEAPON_VOUCHER, false, true, 0);
                                        if (rewardItemAcquired is InboxItemWeaponVoucher)
                                        {
                                            (rewardItemAcquired as InboxItemWeaponVoucher).tid = voucherProducttableId;
                                        }
                                    }
                                    else if (voucherProducttableId.Contains("ARMOR"))
                                    {
                                        rewardItemAcquired = RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.inboxData.CreateInboxItem(InboxItemType.ARMOR_VOUCHER, false, true, 0);
                                        if (rewardItemAcquired is InboxItemArmorVoucher)
                                        {
                                            (rewardItemAcquired as InboxItemArmorVoucher).tid = voucherProducttableId;
                                        }
                                    }
                                    else if (voucherProducttableId.Contains("WING"))
                                    {
                                        rewardItemAcquired = RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.inboxData.CreateInboxItem(InboxItemType.WING_VOUCHER, false, true, 0);
                                        if (rewardItemAcquired is InboxItemWingVoucher)
                                        {
                                            (rewardItemAcquired as InboxItemWingVoucher).tid = voucherProducttableId;
                                        }
                                    }

                                    // Title, message and expiry are set inside the loop, so every
                                    // voucher created gets them, not just the one still held after
                                    // the loop.
                                    if (rewardItemAcquired != null)
                                    {
                                        rewardItemAcquired.title = rewardInboxTitle;
                                        rewardItemAcquired.message = rewardInboxMessage;
                                        rewardItemAcquired.expirationTime = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() + ConfigDataTable.instance.defaultTime;
                                    }
                                }
                                break;
                            // All six grade cases share one path; the grade is taken from the enum
                            // name rather than from the reward id.
                            case MissionRewardType.HERO_EXP_STONE_GRADE_1:
                            case MissionRewardType.HERO_EXP_STONE_GRADE_2:
                            case MissionRewardType.HERO_EXP_STONE_GRADE_3:
                            case MissionRewardType.HERO_EXP_STONE_GRADE_4:
                            case MissionRewardType.HERO_EXP_STONE_GRADE_5:
                            case MissionRewardType.HERO_EXP_STONE_GRADE_6:
                                rewardItemAcquired = RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.inboxData.CreateInboxItem(InboxItemType.EXP_STONE, false, true, acquiredRewardCount);
                                if (rewardItemAcquired != null)
                                {
                                    string expStoneGradeTmp = acquiredRewardsList[i].type.ToString();
                                    // Trace: HERO_EXP_STONE_GRADE_4 ends in 4, so grade is "4".
                                    // Taking one trailing character holds only while grades stay
                                    // single digits.
                                    string grade = expStoneGradeTmp.Substring(expStoneGradeTmp.Length - 1);

                                    (rewardItemAcquired as InboxItemExpStone).grade = grade;
                                    (rewardItemAcquired as InboxItemExpStone).count = acquiredRewardCount;
                                }

                                break;
                        }

                        // Covers the aether item, the exp stone item and the last voucher from the
                        // loop; gold, nectar and gems leave this null.
                        if (rewardItemAcquired != null)
                        {
                            rewardItemAcquired.title = rewardInboxTitle;
                            rewardItemAcquired.message = rewardInboxMessage;
                            rewardItemAcquired.expirationTime = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() + ConfigDataTable.instance.defaultTime;
                        }
                    }
                }


            }
            else
            {
                // 아무런 보상이 없을 경우 MissionData Reward에 담지 않음.
            }


            // 서버에 리포트 날림
            Dictionary<string, object> dic = new Dictionary<string, object>();
            // Only the mission id key passes through OptimizationKeyTable.GetReplaceKey; every
            // other key is literal.
            dic.Add(OptimizationKeyTable.instance.GetReplaceKey("MISSION_ID"), missionId);
            dic.Add("GAME_START_TS", startTime);

            switch(actionLogType)
            {
                // An attack end reports losses, heroes, trojan use, destroy rate, the gold and
                // nectar granted above, the town hall result and guild troop use.
                case ActionLogType.MISSION_ATTACK_END:
                    dic.Add("DEAD_TROOPS", deadTroops);
                    dic.Add("DEPLOYED_HERO", deployedHeroList);
                    dic.Add("IS_TROJAN_DEPLOYED", deployedTrojan);
                    dic.Add("DESTROY_RATE", destroyRate); // 이 위의 경우에는 모두 DestroyRate 전송
                    dic.Add("ACQUIRED_GOLD", acquiredGold);
                    dic.Add("ACQUIRED_NECTAR", acquiredNextar);
                    dic.Add("TOWNHALL_DESTROYED", isTownhallDestroyed);
                    // hp is read from RenriVoUtility at the moment the payload is built.
                    dic.Add("hp", RenriVoUtility.hp);
                    dic.Add("IS_GUILDTROOP_USED", isGuildTroopUsed);
                    break;

                // A defense end has no acquired resources or town hall flag. TRAPS is added only
                // for a non-null list.
                case ActionLogType.MISSION_DEFENSE_END:                    
                    dic.Add("DEAD_TROOPS", deadTroops);
                    dic.Add("DEPLOYED_HERO", deployedHeroList);
                    dic.Add("DESTROY_RATE", destroyRate); // 이 위의 경우에는 모두 DestroyRate 전송
                    dic.Add("hp", RenriVoUtility.hp);
                    if(triggeredTrapList != null)
                    {
                        dic.Add("TRAPS", triggeredTrapList);
                    }
                    dic.Add("IS_GUILDTROOP_USED", isGuildTroopUsed);
                    dic.Add("IS_TROJAN_DEPLOYED", deployedTrojan);
                    break;

                // A spend end, like any other type, sends only the mission id and GAME_START_TS.
                case ActionLogType.MISSION_SPEND_END:

                    break;

                default:
                    break;
            }           

            // Mission logs take their version from mission data.
            _actionLogManager.RequestActionLog(actionLogType, dic, RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.missionData.version);
        }


        /// <summary>
        /// Reports a special mission wave. Rewards are granted only on a full clear, while the
        /// report is always sent.
        /// </summary>
        public void RequestActionLogSpecialMission(
            string missionId,
            int wave,
            RenriVo.Controller.MainController.DefenseMissionController.DefenseReward reward,
            Dictionary<string, object> deadTroops,
            List<object> deployedHeroList,
            bool deployedTrojan,
            bool deployedGuildTroops,
            int destroyRate,
            List<object> triggeredTrapList,
            long waveClearTime,
            ActionLogType actionLogType
        )
        {
            if (reward != null)
            {
                // Rewards need destroyRate of at least 100, so a run at 99 grants nothing but is
                // still logged.
                if(destroyRate >= 100)
                {
                    // 최종 (성공한) 경우만 보상 지급.
                    if (reward.gold > 0)
                    {
                        int temp;
                        RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.bgData.StoreGold(reward.gold, out temp);
                    }
                    if (reward.nectar > 0)
                    {
                        int temp;
                        RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.bgData.StoreNectar(reward.nectar, out temp);
                    }
                    // Exp stones are granted only when deployedHeroList is non-null. Each stone
                    // entry's key and value are passed to AddExpStones.
                    if (reward.heroExpStones.Count > 0 && deployedHeroList != null)
                    {
                        for (int i = 0; i < reward.heroExpStones.Count; i++)
                        {                            
                            // A false result from AddExpStones is only logged, and the loop goes
                            // on with the next stone entry.
                            if (!RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.expStonesData.AddExpStones(reward.heroExpStones.ElementAt(i).Key, reward.heroExpStones.ElementAt(i).Value))
                            {
                                JDebug.Log("ADD Hero EXP error");
                            }
                        }
                    }
                }                                                                
            }

            // Unlike the regular mission report, the full field set is sent for every log type.
            // RECORD carries waveClearTime.
            Dictionary<string, object> dic = new Dictionary<string, object>();
            dic.Add(OptimizationKeyTable.instance.GetReplaceKey("MISSION_ID"), missionId);
            dic.Add("WAVE", wave);
            dic.Add("DEAD_TROOPS", deadTroops);
            dic.Add("DEPLOYED_HERO", deployedHeroList);
            dic.Add("IS_TROJAN_DEPLOYED", deployedTrojan);
            dic.Add("DESTROY_RATE", destroyRate); 
            dic.Add("RECORD", waveClearTime);
            dic.Add("hp", RenriVoUtility.hp);
            dic.Add("IS_GUILDTROOP_USED", deployedGuildTroops);
            if (triggeredTrapList != null)
            {
                dic.Add("TRAPS", triggeredTrapList);
            }
            _actionLogManager.RequestActionLog(actionLogType, dic, RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.missionData.version);
        }

        /// <summary>
        /// The revive log carries the same two fields as the immediate battle log, under
        /// MISSION_REVIVE.
        /// </summary>
        public void RequestActionLogMissionRevive(bool reviveItemUsed, string eventId = null)
        {
            Dictionary<string, object> dic = new Dictionary<string, object>();
            dic.Add("REVIVE_ITEM_USED", reviveItemUsed);
            if (eventId != null)
            {
                dic.Add("EVENT_ID", eventId);
            }

            _actionLogManager.RequestActionLog(ActionLogType.MISSION_REVIVE, dic, RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.battleLogData.version);
        }
        
        /// <summary>
        /// When LoadActionLog returns a stored PRESET_SLOT_CHANGE payload, that payload is reused:
        /// its other fields are kept and only PRESET_NUM is replaced.
        /// </summary>
        public void RequestActionLogPresetSlotChange(int slotNum)
        {
            Dictionary<string, object> dic = _actionLogManager.LoadActionLog(ActionLogType.PRESET_SLOT_CHANGE);

            // 이전 버전과 혼용...presetNum을 추가.
            if (dic == null)
            {
                dic = new Dictionary<string, object>();
                dic.Add("PRESET_NUM", slotNum);
                _actionLogManager.RequestActionLog(ActionLogType.PRESET_SLOT_CHANGE, dic, RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.bgData.version);
            }
            else 
            {
                // The existing key is removed first so that the Add below does not throw when the
                // loaded payload already has PRESET_NUM.
                if (dic.ContainsKey("PRESET_NUM"))
                {
                    dic.Remove("PRESET_NUM");
                }
                dic.Add("PRESET_NUM", slotNum);
                // This branch passes true as an extra fourth argument to RequestActionLog; the
                // fresh-payload branch does not.
                _actionLogManager.RequestActionLog(ActionLogType.PRESET_SLOT_CHANGE, dic, RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.bgData.version, true);
            }
        }

        public void RequestActionLogTrainingMode()
        {
            Dictionary<string, object> dic = new Dictionary<string, object>();
            
            _actionLogManager.RequestActionLog(ActionLogType.TRAINING_MODE, dic, RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.heroData.version);
        }        

        /// <summary>
        /// Local hero quest state changes according to the log type before logging: finish now,
        /// cancel, or receive reward. Any other type is only logged.
        /// </summary>
        public void RequestActionLogHeroQuest(ActionLogType actionLogType, string heroQuestItemId)
        {
            switch (actionLogType)
            {
                case ActionLogType.HERO_QUEST_FINISH_NOW:
                    RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.heroQuestData.FinishHeroQuestNow(heroQuestItemId);
                    break;

                case ActionLogType.HERO_QUEST_CANCEL:
                    RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.heroQuestData.CancelHeroQuest(heroQuestItemId);
                    break;

                case ActionLogType.HERO_QUEST_REWARD:
                    RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.heroQuestData.RecieveReward(heroQuestItemId);
                    break;

                default:
                    break;
            }

            Dictionary<string, object> dic = new Dictionary<string, object>();
            // The quest id goes under the lower-case key quest_key.
            dic.Add("quest_key", heroQuestItemId);

            // The version comes from social data.
            _actionLogManager.RequestActionLog(actionLogType, dic, RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.socialData.version);
        }

        /// <summary>
        /// Logs a continue in a Hades mission, with the continue count always under CONTINUE_NUM.
        /// </summary>
        public void RequestActionLogHadesMissionContinueBattle(int continueCount, JWWW.DelegateCallback callBackFunction = null, string eventId = null)
        {
            Dictionary<string, object> dic = new Dictionary<string, object>();
            if (eventId != null)
            {
                dic.Add("EVENT_ID", eventId);
            }

            dic.Add("CONTINUE_NUM", continueCount);

            _actionLogManager.RequestActionLog(ActionLogType.HADES_MISSION_IMMEDIATE, dic, RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.battleLogData.version);
            // A sync via SyncActionLogData, with false, true, false, starts only when a callback
            // is passed. Otherwise no sync is started here.
            if (callBackFunction != null)
            {
                SyncActionLogData(callBackFunction, false, true, false);
            }
        }

        /// <summary>
        /// The time argument is sent as ADD_PERIOD_HOUR next to the hero uid, and the version comes
        /// from hero data.
        /// </summary>
        public void RequestActionLogTermGrowthHeroRenewal(string heroId, int time)
        {
            Dictionary<string, object> dic = new Dictionary<string, object>();
            dic.Add("HERO_UID", heroId);
            dic.Add("ADD_PERIOD_HOUR", time);

            _actionLogManager.RequestActionLog(ActionLogType.HERO_TERM_GROWTH_RENEWAL, dic, RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.heroData.version);
        }

    }
}
