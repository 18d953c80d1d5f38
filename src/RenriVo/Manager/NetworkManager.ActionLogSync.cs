/*
 * Sends game-server requests for reading selected data, buying hero slots, summoning heroes and
 * waking dragons, with an optional action-log sync step before each one. Every Request method
 * builds its payload first. When isActionLog is false it calls Request at once with a response
 * handler. When isActionLog is true it stores the protocol path, payload and callback in the
 * shared temp fields, then calls SyncActionLogData with ResponseActionLogSync as its callback;
 * that method later sends the stored request and clears the fields. The Response handlers check
 * for a server error, pull the downloaded dictionary, unload the item and pass the result to the
 * caller's callback.
 */
using UnityEngine;
using System.Collections.Generic;

using RenriVo.AssistantSystem.J;

using RenriVo.GUI;

namespace RenriVo.Manager
{
    public partial class NetworkManager : MonoBehaviour
    {
        #region != -UTIL-
        /// <summary>
        /// Asks the server for the "basicData" target of /game/readselect. The reply reaches
        /// callbackFunction through ResponseReadSelect, either directly or after the action-log
        /// sync.
        /// </summary>
        public void RequestReadSelect( JWWW.DelegateCallbackDictionary callbackFunction )
        {
            Dictionary<string, object> dicData = new Dictionary<string, object>();
            // The payload is built before the isActionLog branch, so both paths send the same
            // "target" entry.
            dicData.Add("target", "basicData");

            // With action logging on, the request is deferred: path, callback and payload go into
            // the temp fields that ResponseActionLogSync reads.
            if( isActionLog )
            {
                // The path stored here must match a case label in ResponseActionLogSync exactly,
                // or the sync finishes without sending anything.
                tempProtocalName = "/game/readselect";

                tempCallbackDictionary = callbackFunction;
                tempDicData = dicData;

                // Nothing is sent to /game/readselect here. The stored values wait until
                // ResponseActionLogSync runs as the sync's callback.
                SyncActionLogData(new DelegateCallback(ResponseActionLogSync));
            }
            else
            {
                // Without action logging the request goes straight out, with callbackFunction
                // carried inside the WWWCallback so ResponseReadSelect gets it back.
                Request("/game/readselect", new WWWCallback(ResponseReadSelect, callbackFunction), dicData, true);
            }
        }
        /// <summary>
        /// Shared reply handler for both the direct and the deferred readselect paths.
        /// callbackFunction is whatever object was wrapped in the WWWCallback and is cast back to
        /// DelegateCallbackDictionary.
        /// </summary>
        public void ResponseReadSelect( WWWItem item, object callbackFunction )
        {
            // On a server error the callback gets the error type and null data, and the method
            // returns early. That path skips the HideProgressDialog call at the end.
            if (CheckServerError(item) == false)
            {
				((DelegateCallbackDictionary)callbackFunction)((ServerErrorType)item.gameServerResponseError, null);
                return;
            }

            // The "as" cast yields null if the downloaded object is not a Dictionary<string,
            // object>, so the callback can receive null data even on success.
            Dictionary<string, object> objDownloaded = item.objDownloaded as Dictionary<string, object>;
            // objDownloaded is copied into a local before Unload is called, and the callback uses
            // that local.
            item.Unload( true );

            // Only the success path checks callbackFunction for null; the error branch above casts
            // and invokes it without a check.
            if (callbackFunction != null)
                ((DelegateCallbackDictionary)callbackFunction)((ServerErrorType)item.gameServerResponseError, objDownloaded);

            // Runs on the success path whether or not a callback was supplied.
            NguiController.instance.HideProgressDialog(false);
        }
        #endregion

        /// <summary>
        /// Callback handed to SyncActionLogData by the deferred Request methods. It dispatches the
        /// stored tempProtocalName to the matching Request call and response handler. Because the
        /// stash holds one request at a time, a second deferred request must not be started until
        /// this method has run for the first.
        /// </summary>
        public void ResponseActionLogSync (WWWItem item)
        {
            // The path picks both the response handler and which stored callback travels with it.
            // Some cases pass tempCallbackDictionary and others tempCallbackObjectData, depending
            // on what that handler casts its argument to.
            switch( tempProtocalName )
            {
            // Multi and single premium summon use different handlers: ResponseHeroIdsToMultiSummon
            // here, ResponseHeroIdToSummon for the single summon below.
            case "/hero/summon_multi_premium_hero" :
                    Request(tempProtocalName , new WWWCallback(ResponseHeroIdsToMultiSummon, tempCallbackDictionary ), tempDicData, true);
            break;
            
            case "/hero/summon_premium_hero" :
                    Request(tempProtocalName , new WWWCallback(ResponseHeroIdToSummon, tempCallbackDictionary), tempDicData, true);
            break;

            case "/hero/summon_normal_hero" :
                    // This case sends null instead of tempDicData, so any stored payload is
                    // dropped for the normal summon. The same holds for every other case that
                    // passes null.
                    Request(tempProtocalName, new WWWCallback(ResponseHeroIdToSummon, tempCallbackDictionary), null, true);
            break;

            case "/hero/summon_hero_by_voucher":
                    Request(tempProtocalName, new WWWCallback(ResponseHeroIdToSummonWithVoucher, tempCallbackDictionary), tempDicData, true);
             break;

            case "/hero/summon_hero_by_gift" :
                    Request(tempProtocalName, new WWWCallback(ResponseHeroIdToSummonWithHeroGift, tempCallbackDictionary), tempDicData, true);
            break;

            case "/hero/combine_hero" :
                    Request(tempProtocalName , new WWWCallback(ResponseCombineHero, tempCallbackDictionary), tempDicData, true);
            break;

            case "/hero/transcend_hero" :
                    Request(tempProtocalName , new WWWCallback(ResponseTranscendHero, tempCallbackDictionary), tempDicData, true);
            break;

            case "/hero/enchant_hero" :
                    // No stored callback is attached here, so neither temp callback reaches
                    // ResponseEnchantHero.
                    Request(tempProtocalName , new WWWCallback(ResponseEnchantHero), tempDicData, true);
            break;

            case "/shop/purchase/log" :
                    // Shop purchase cases carry tempCallbackObjectData rather than
                    // tempCallbackDictionary. The Request method that stored the path must
                    // therefore have filled that field.
                    Request(tempProtocalName , new WWWCallback(ResponsePurchaseGemReady, tempCallbackObjectData ), tempDicData, true);
            break;

            case "/shop/purchase/resource" :
                    Request(tempProtocalName , new WWWCallback(ResponsePurchaseResource, tempCallbackObjectData ), tempDicData, true);
            break;

            case "/shop/purchase/shield" :
                    Request(tempProtocalName , new WWWCallback(ResponsePurchaseShield, tempCallbackObjectData ), tempDicData, true);
            break;

            case "/game/readall" :
                    Request(tempProtocalName , new WWWCallback(ResponseReadAll, tempCallbackDictionary), tempDicData, true);
            break;

            case "/game/partialread" :
                    Request(tempProtocalName, new WWWCallback(ResponsePartialRead, tempCallbackDictionary), tempDicData, true);
            break;

            case "/game/winning_streak/matching":
                    Request(tempProtocalName , new WWWCallback(ResponseMatchingRead, tempCallbackObjectData), tempDicData, true);
            break;

            case "/game/visitread":
                    Request(tempProtocalName , new WWWCallback(ResponseFriendVisit, tempCallbackObjectData), tempDicData, true);
            break;

            case "/inbox/get_item" :
                    Request(tempProtocalName , new WWWCallback(ResponseServerInboxGetItem, tempCallbackObjectData ), tempDicData, true);
            break;

            case  "/game/inboxread":
					Request (tempProtocalName, new WWWCallback (ResponseServerInboxRead, tempCallbackDictionary), tempDicData, true);
            break;
            //GUILD
            case "/guild/create" :
                    Request(tempProtocalName , new WWWCallback(ReponseGuildCreate, tempCallbackObjectData ), tempDicData, true);
            break;

            case "/guild/modify":
                    Request(tempProtocalName, new WWWCallback(ReponseGuildEdit, tempCallbackObjectData), tempDicData, true);
            break;

            case "/guild/join":
                    Request(tempProtocalName , new WWWCallback(ReponseGuildJoin, tempCallbackObjectData ), tempDicData, true);
            break;

            case "/guild/leave" :
                    Request(tempProtocalName , new WWWCallback(ReponseGuildLeave, tempCallbackObjectData ), tempDicData, true);
            break;

            case "/guild/kickout" :
                    Request(tempProtocalName , new WWWCallback(ReponseGuildUserBan, tempCallbackObjectData ), tempDicData, true);
            break;

            case "/guild/msg/send" :
                    Request(tempProtocalName , new WWWCallback(ReponseGuildChatSend, tempCallbackObjectData ), tempDicData, true);
            break;

            case "/guild/invite/send" :
                    Request(tempProtocalName , new WWWCallback(ReponseGuildInvite, tempCallbackObjectData ), tempDicData, true);
            break;

            case "/guild/invite/accept" :
                    Request(tempProtocalName , new WWWCallback(ReponseGuildInviteAccept, tempCallbackObjectData ), tempDicData, true);
            break;

            case "/guild/invite/reject" :
                    Request(tempProtocalName , new WWWCallback(ReponseGuildInviteReject, tempCallbackObjectData ), tempDicData, true);
            break;

            case "/guild/role/change" :
					Request (tempProtocalName, new WWWCallback (ResponseGuildRoleChange, tempCallbackObjectData), tempDicData, true);
            break;
            //Mission
            case "/mission/special_mission_start" :
					Request (tempProtocalName, new WWWCallback (ResponseSpecialMissionStart, tempCallbackDictionary), tempDicData, true);
            break;

            case "/mission/get_special_mission" :
					Request (tempProtocalName, new WWWCallback (ResponseGetSpecialMission, tempCallbackDictionary), tempDicData, true);
            break;

            case "/game/preset/load" :
					Request (tempProtocalName, new WWWCallback (ResponsePresetLoad, tempCallbackDictionary), tempDicData, true);
            break;

            case "/game/preset/save" :
					Request (tempProtocalName, new WWWCallback (ResponsePresetSave, tempCallbackDictionary), tempDicData, true);
            break;

            case "/game/reward/defense":
					Request (tempProtocalName, new WWWCallback (ResponseDefenseReward, tempCallbackDictionary), tempDicData, true);
            break;

            case "/bg/harvest_league_statue":
					Request (tempProtocalName, new WWWCallback (ResponseHarvestLeagueStatue, tempCallbackDictionary), tempDicData, true);
            break;
                //Guild camp
            case "/guild/camp/info":
                // The camp info request is sent without a payload, whatever tempDicData holds.
                Request(tempProtocalName, new WWWCallback(ReponseGuildCampInfo, tempCallbackObjectData), null, true);
            break;

            case "/guild/camp/donate":
                Request(tempProtocalName, new WWWCallback(ResponseDonationTroop, tempCallbackObjectData), tempDicData, true);
            break;

            case "/guild/camp/take":
                Request(tempProtocalName, new WWWCallback(ResponseTransferTroop, tempCallbackObjectData), tempDicData, true);
            break;

            case "/guild/camp/complete/cooltime":
                Request(tempProtocalName, new WWWCallback(ResponseFinishCooltime, tempCallbackObjectData), tempDicData, true);
            break;
                // My Town
            case "/guild/town/read":
					Request (tempProtocalName, new WWWCallback (ResponseMyGuildTownRead, tempCallbackDictionary), tempDicData, true);
            break;
                // Guild Building
            case "/guild/town/bg/repair":
					Request (tempProtocalName, new WWWCallback (ResponseGuildBuildingRepair, tempCallbackDictionary), tempDicData, true);
            break;

            case "/guild/town/bg/repair_qc":
					Request (tempProtocalName, new WWWCallback (ResponseGuildBuildingFinishRepairNow, tempCallbackDictionary), tempDicData, true); 
            break;

            case "/guild/town/bg/repair_cancel":
					Request (tempProtocalName, new WWWCallback (ResponseGuildBuildingCancelRepair, tempCallbackDictionary), tempDicData, true);
            break;

            case "/guild/town/bg/upgrade":
					Request (tempProtocalName, new WWWCallback (ResponseGuildBuildingUpgrade, tempCallbackDictionary), tempDicData, true);
            break;

            case "/guild/town/bg/upgrade_qc":
					Request (tempProtocalName, new WWWCallback (ResponseGuildBuildingFinishUpgradeNow, tempCallbackDictionary), tempDicData, true);
            break;

            case "/guild/town/bg/upgrade_cancel":
					Request (tempProtocalName, new WWWCallback (ResponseGuildBuildingCancelUpgrade, tempCallbackDictionary), tempDicData, true);
            break;

            case "/friend/resource/read":
					Request (tempProtocalName, new WWWCallback (ResponseFriendBoostingResourceRead, tempCallbackObjectData), tempDicData, true);
            break;
            //Ranking
            case "/ranking/hero":
                // Hero ranking, purchase info, guild ad registration, dispatch mission list, both
                // hades cases, insight use, wing summon and winning-streak reward are also sent
                // with a null payload.
                Request(tempProtocalName, new WWWCallback(ResponseHeroLeaderBoard, tempCallbackObjectData), null, true);
            break;
            //Mission
            case "/dailymission/get_reward":
                Request(tempProtocalName, new WWWCallback(ResponseDailyMissionReward, tempCallbackDictionary), tempDicData, true);
            break;

            case "/dailymission/reset_all":
                Request(tempProtocalName, new WWWCallback(ResponseDailyMissionReset, tempCallbackDictionary), tempDicData, true);
            break;

            case "/mission/purchase/special_mission_ticket":
                Request(tempProtocalName, new WWWCallback(ResponsePurchaseSpecialMissionTicket, tempCallbackDictionary), tempDicData, true);
            break;

            case "/shop/purchase/info":
                Request(tempProtocalName, new WWWCallback(ResponsePurchaseInfo, tempCallbackObjectData), null, true);
            break;

            case "/guild/war/protector/visit":
                Request(tempProtocalName, new WWWCallback(ResponseVisitGuildWarProtector, tempCallbackDictionary), tempDicData, true);
            break;

            case "/game/readselect" :
					// This is the deferred half of RequestReadSelect, and it reaches the same
					// ResponseReadSelect handler as the direct path.
					Request (tempProtocalName, new WWWCallback (ResponseReadSelect, tempCallbackDictionary), tempDicData, true);
            break;

            case "/auth/signout" :
					Request (tempProtocalName, new WWWCallback (ResponseLogoutGlobal, tempCallbackDictionary), tempDicData, true);
            break;

            case "/hero/expand_limit_count":
					Request (tempProtocalName, new WWWCallback (ResponsePurchaseHeroSlot, tempCallbackDictionary), tempDicData, true );
            break;

            case "/guild/recommend/register" :
					Request (tempProtocalName, new WWWCallback (ResponseGuildAd, tempCallbackDictionary), null, true);
                break;

            case "/game/change/nick":
                Request(tempProtocalName, new WWWCallback(ResponsePurchaseChangeNickname, tempCallbackObjectData), tempDicData, true);
            break;

            case "/guild/name/change":
                Request(tempProtocalName, new WWWCallback(ResponsePurchaseChangeGuildName, tempCallbackObjectData), tempDicData, true);
            break;
            
            case "/inbox/get_term_item":
                Request(tempProtocalName, new WWWCallback(ResponseHeroIdToSummonWithTermHero, tempCallbackDictionary), tempDicData, true);
            break;

            case "/mission/get_dispatch_mission":
                // The dispatch mission list and /hero/dispatch_hero below share
                // ResponseHeroQuestList. Only the dispatch request carries the stored payload.
                Request(tempProtocalName, new WWWCallback(ResponseHeroQuestList, tempCallbackDictionary), null, true);
            break;

            case "/hero/dispatch_hero":
                Request(tempProtocalName, new WWWCallback(ResponseHeroQuestList, tempCallbackDictionary), tempDicData, true);
            break; 

            case "/bg/purchase/trap_autorefill":
                Request(tempProtocalName, new WWWCallback(ResponseBuyTrapAutoRefill, tempCallbackDictionary), tempDicData, true);
            break;

            case "/mission/hades/get_data":
                Request(tempProtocalName, new WWWCallback(ResponseHadesMissionStartData, tempCallbackObjectData), null, true);
            break;

            case "/mission/hades/read":
                Request( tempProtocalName, new WWWCallback(ResponseHadesMissionDataRead, tempCallbackObjectData), null, true);
            break;
            
            case "/hero/permanent_term_hero_buy" :
                Request(tempProtocalName, new WWWCallback(ResponseBuyTermHero, tempCallbackDictionary), tempDicData, true);
            break;

            case "/shop/purchase/event_shop_item":
                Request(tempProtocalName, new WWWCallback(ResponseBuyEventShopProduct, tempCallbackDictionary), tempDicData, true);
            break;

            case "/game/multi_search/matching":
                Request(tempProtocalName, new WWWCallback(ResponseMultiSearch, tempCallbackObjectData), tempDicData, true);
            break;
    			
            case "/game/multi_search/use_insight":
                Request( tempProtocalName, new WWWCallback(ResponseMultiSearchUseInsight, tempCallbackObjectData), null, true);
            break;

            case "/game/multi_search/scout":
                Request(tempProtocalName, new WWWCallback(ResponseMultiSearchScout, tempCallbackObjectData), tempDicData, true);
            break;

            case "/summon/wing":
                Request(tempProtocalName, new WWWCallback(ResponseSummonWing, tempCallbackDictionary), null, true);
            break;
            
            case "/hero/item_stat_change":
                Request(tempProtocalName, new WWWCallback(ResponseWingStatChange, tempCallbackDictionary), tempDicData, true);
            break;

            case "/summon/wing_voucher":
                Request(tempProtocalName, new WWWCallback(ResponseSummonWingVoucher, tempCallbackDictionary), tempDicData, true);
            break;

            case "/summon/dragon/wake":
                Request(tempProtocalName, new WWWCallback(ResponseSummonDragon, tempCallbackDictionary), tempDicData, true);
            break;

            case "/summon/dragon/charge/material":
                Request(tempProtocalName, new WWWCallback(ResponseSummonDragonChargeMaterial, tempCallbackDictionary), tempDicData, true);
            break;

            case "/hero/expand_inven_limit_count":
                Request(tempProtocalName, new WWWCallback(ResponsePurchaseInvenSlot, tempCallbackDictionary), tempDicData, true );
            break;

            case "/shop/purchase/emblem":
                Request(tempProtocalName, new WWWCallback( ResponsePurchaseEmblem, tempCallbackObjectData), tempDicData, true);
            break;

            case "/game/winning_streak/get_reward":
                Request(tempProtocalName, new WWWCallback( ResponseWinningStreakGetReward, tempCallbackDictionary), null, true);
            break;
            }
            // Clearing runs after every case and also when no case matched. An unknown path
            // therefore drops the stored request silently, and its callback is never invoked.
            tempDicData = null;
            tempCallbackDictionary = null;
            tempCallbackObjectData = null;
        }

        /// <summary>
        /// Buys count extra hero slots through /hero/expand_limit_count. count is sent as given,
        /// with no range check here.
        /// </summary>
        public void RequestPurchaseHeroSlot(JWWW.DelegateCallbackDictionary callbackObject, int count)
        {
            Dictionary<string, object> dicData = new Dictionary<string, object>();
            dicData.Add("count", count);

            // The deferred path stores the values that the "/hero/expand_limit_count" case of
            // ResponseActionLogSync reads back.
            if (isActionLog)
            {
                tempProtocalName = "/hero/expand_limit_count";

                tempDicData = dicData;
                tempCallbackDictionary = callbackObject;

                SyncActionLogData(new DelegateCallback( ResponseActionLogSync));
            }
            else
            {
                // The direct path passes callbackObject through WWWCallback so
                // ResponsePurchaseHeroSlot can cast it back.
                Request("/hero/expand_limit_count", new WWWCallback(ResponsePurchaseHeroSlot, callbackObject), dicData, true);
            }
        }
        /// <summary>
        /// Same error/success pattern as ResponseReadSelect, except that it does not hide the
        /// progress dialog on success.
        /// </summary>
        void ResponsePurchaseHeroSlot(WWWItem item, object callbackObject)
        {
            if (CheckServerError(item) == false)
            {
                ((DelegateCallbackDictionary)callbackObject)((ServerErrorType)item.gameServerResponseError, null);
                return;
            }

            // If the reply is not a dictionary, the callback gets null data with the reported
            // error type.
            Dictionary<string, object> objDownloaded = item.objDownloaded as Dictionary<string, object>;
            item.Unload(true);

            if (callbackObject != null)
                ((DelegateCallbackDictionary)callbackObject)((ServerErrorType)item.gameServerResponseError, objDownloaded);
        }
        #region != Summon
        /// <summary>
        /// Requests a multi premium summon. The reply goes to ResponseHeroIdsToMultiSummon either
        /// directly or via the deferred dispatch.
        /// </summary>
        public void RequestHeroIdToSummonMultiPremiumHero(DelegateCallbackDictionary summonMultiHeroResultCallback, string discountEventId)
        {
            Dictionary<string, object> dicData = new Dictionary<string, object>();

            // The "event_id" key is added only when an id is given. With a null id the payload is
            // empty rather than holding a null entry.
            if (discountEventId != null) 
                dicData.Add("event_id", discountEventId);

            if (isActionLog)
            {
                tempProtocalName = "/hero/summon_multi_premium_hero";
                tempDicData = dicData;
                tempCallbackDictionary = summonMultiHeroResultCallback;

                // The payload may be empty here, and the "/hero/summon_multi_premium_hero" case
                // still sends it as tempDicData.
                SyncActionLogData(new DelegateCallback(ResponseActionLogSync));
            }
            else
            {
                Request("/hero/summon_multi_premium_hero", new WWWCallback(ResponseHeroIdsToMultiSummon, summonMultiHeroResultCallback), dicData, true);
            }
        }
        /// <summary>
        /// Error replies reach the callback with null data. Successful ones pass the downloaded
        /// dictionary, which is null if the reply had another shape.
        /// </summary>
        void ResponseHeroIdsToMultiSummon(WWWItem item, object callbackObject)
        {
            if (CheckServerError(item) == false)
            {
                ((DelegateCallbackDictionary)callbackObject)((ServerErrorType)item.gameServerResponseError, null);
                return;
            }

            Dictionary<string, object> objDownloaded = item.objDownloaded as Dictionary<string, object>;
            item.Unload(true);

            if (callbackObject != null)
                ((DelegateCallbackDictionary)callbackObject)((ServerErrorType)item.gameServerResponseError, objDownloaded);
        }

        /// <summary>
        /// Requests a single premium summon, handled by ResponseHeroIdToSummon. Unlike the multi
        /// summon, this payload always holds both keys.
        /// </summary>
        public void RequestHeroIdToSummonPremiumHero(DelegateCallbackDictionary summonHeroResultCallback, bool isResetPremiumSummonCount, string discountEventId)
        {
            Dictionary<string, object> dicData = new Dictionary<string, object>();
            // The flag is sent under "reset" as a boolean value.
            dicData.Add("reset", isResetPremiumSummonCount);
            // Added even when discountEventId is null, so the payload can carry an "event_id" key
            // with a null value.
            dicData.Add("event_id", discountEventId);

            if (isActionLog)
            {
                tempProtocalName = "/hero/summon_premium_hero";
                tempDicData = dicData;
                tempCallbackDictionary = summonHeroResultCallback;

                SyncActionLogData(new DelegateCallback(ResponseActionLogSync));
            }
            else
            {
                // The direct path uses the same handler as the "/hero/summon_premium_hero" case of
                // ResponseActionLogSync.
                Request("/hero/summon_premium_hero", new WWWCallback(ResponseHeroIdToSummon, summonHeroResultCallback), dicData, true);
            }
        }
        #endregion

        #region != Summon Dragon
        /// <summary>
        /// Wakes a dragon by consuming the hero with id materialHeroId. It first confirms that the
        /// hero exists in the local player data, then sends the id in the "material_hero_uid" field
        /// of /summon/dragon/wake.
        /// </summary>
        public void RequestSummonDragon(string materialHeroId, DelegateCallbackDictionary callback)
        {
            Player.PlayerData playerData = Controller.Main.instance.myPlayerDataManager.playerData;

            // The lookup only checks that the hero exists; the request still sends materialHeroId
            // itself, not data from summonTargetHero.
            Player.Hero.HeroObject summonTargetHero = playerData.heroData.GetHeroObjectByHeroID(materialHeroId);

            // For an id missing from local hero data, no request is sent. Failure is reported by
            // calling ResponseTranscendHero with a null item and the caller's callback.
            if(summonTargetHero == null)
            {
                 ResponseTranscendHero(null, callback);      // OnProcessFail
                return;
            }

            Dictionary<string, object> dicData = new Dictionary<string, object>();
            dicData.Add("material_hero_uid", materialHeroId);

            if (isActionLog)
            {
                // Here the payload is stored before the path, unlike the other methods. Order does
                // not matter, since ResponseActionLogSync reads all three fields together.
                tempDicData = dicData;
                tempProtocalName = "/summon/dragon/wake";
                tempCallbackDictionary = callback;
                // ResponseActionLogSync is passed as a method group, which converts to the same
                // DelegateCallback that the other methods build with new.
                SyncActionLogData(ResponseActionLogSync);
            }
            else 
                Request("/summon/dragon/wake", new WWWCallback(ResponseSummonDragon, callback), dicData, true);
        }
        #endregion
    }
}
