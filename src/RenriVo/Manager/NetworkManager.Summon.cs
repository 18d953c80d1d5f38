/*
 * Builds request payloads for the summon, wing, term-hero, voucher, enhance, combine and transcend
 * server endpoints, and routes each reply back to the caller. Every Request method either sends
 * directly through Request with a WWWCallback that pairs a Response handler with the caller's
 * callback, or, when isActionLog is set, stores the protocol name, payload and callback in the
 * shared temp fields and calls SyncActionLogData with ResponseActionLogSync instead. Those temp
 * fields are instance state, so each action-log request overwrites what the previous one stored.
 * Most Response handlers run CheckServerError, unload the WWWItem and pass the decoded dictionary
 * with the server error code to a DelegateCallbackDictionary. Hero enhance takes no caller
 * callback and instead writes the parsed reply into the player's hero data.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using RenriVo.AssistantSystem.J;
using System;
using RenriVo.Controller;
using Player;
using Player.Hero;
using RenriVo.GUI;

namespace RenriVo.Manager
{
    public partial class NetworkManager : MonoBehaviour
    {
        /**************************************************

        SUMMON RESPONSE

        **************************************************/

        public void ResponseSummonDragon(WWWItem item, object callbackFunction)
        {
            // CheckServerError decides whether the reply is usable. On failure the caller is still
            // told, with the server error code cast to ServerErrorType and null data, so whatever
            // waits on the callback can finish.
            if (CheckServerError(item) == false)
            {
                // The callback is optional here; with a null callback a failed reply just ends the
                // method.
                if (callbackFunction != null) {
                    ((DelegateCallbackDictionary)callbackFunction).Invoke((ServerErrorType)item.gameServerResponseError, null);
                }
                return;
            }

            // The payload is read and the item unloaded only when a callback is registered; with a
            // null callback the successful item is left as it is.
            if (callbackFunction != null) {
                // The cast uses as, so a body that is not a string-keyed dictionary reaches the
                // callback as null instead of throwing.
                var dicData = item.objDownloaded as Dictionary<string, object>;
                // The dictionary reference is captured before Unload(true) runs, and the callback
                // receives that captured reference.
                item.Unload(true);
                ((DelegateCallbackDictionary)callbackFunction).Invoke((ServerErrorType)item.gameServerResponseError, dicData);
            }
        }

        #region >> Request func - EmbUpgrade

        /// <summary>
        /// Asks the server to charge summon material for one emblem, sending the emblem id under
        /// the key emblem_tid.
        /// </summary>
        public void RequestSummonDragonChargeMaterial( string emblemId, DelegateCallbackDictionary callback )
        {
            Dictionary<string, object> dicData = new Dictionary<string, object>();
            dicData.Add("emblem_tid", emblemId);

            // Action-log mode: protocol, payload and callback are parked in the temp fields, and
            // SyncActionLogData runs with ResponseActionLogSync as its continuation. This branch
            // makes no call to Request itself. All three fields are set before the sync call, so
            // their order among themselves does not matter.
            if( isActionLog ) {
                this.tempDicData = dicData;
                this.tempProtocalName = "/summon/dragon/charge/material";
                this.tempCallbackDictionary = callback;
                SyncActionLogData(ResponseActionLogSync);
            }
            else {
                // Direct mode: ResponseSummonDragonChargeMaterial receives the reply together with
                // the caller's callback as its second argument.
                Request (
                    "/summon/dragon/charge/material",
                    new WWWCallback(ResponseSummonDragonChargeMaterial, callback), dicData
                );
            }
        }
        #endregion

        /***********************************************************

        SUMMON MATERIAL CHARGE RESPONSE

        ***********************************************************/

        public void ResponseSummonDragonChargeMaterial(WWWItem item, object callbackFunction)
        {
            // Same handling as ResponseSummonDragon: error code with null data on failure, and on
            // success the item is unloaded only when a callback exists.
            if (CheckServerError(item) == false)
            {
                if (callbackFunction != null) {
                    ((DelegateCallbackDictionary)callbackFunction).Invoke((ServerErrorType)item.gameServerResponseError, null);
                }
                return;
            }

            if (callbackFunction != null) {
                var dicData = item.objDownloaded as Dictionary<string, object>;
                item.Unload(true);
                ((DelegateCallbackDictionary)callbackFunction).Invoke((ServerErrorType)item.gameServerResponseError, dicData);
            }
        }

        #region >> Request func - Wing

        /// <summary>
        /// Summons a wing, optionally tied to an event.
        /// </summary>
        public void RequestSummonWing(string eventId, DelegateCallbackDictionary summonResultCallback)
        {
            // The payload starts as null and is built only when there is something to send.
            Dictionary<string, object> dicData = null;
            // For example, eventId "" or null sends a null dictionary both to the temp field and
            // to Request, while eventId "e1" sends {"event_id": "e1"}.
            if( string.IsNullOrEmpty(eventId) == false ) {
                dicData = new Dictionary<string, object>();
                dicData.Add("event_id", eventId);
            }

            if( isActionLog ) {
                this.tempProtocalName = "/summon/wing";
                this.tempCallbackDictionary = summonResultCallback;
                this.tempDicData = dicData;
                SyncActionLogData(ResponseActionLogSync);
            }
            else {
                Request(
                    "/summon/wing",
                    new WWWCallback(ResponseSummonWing, summonResultCallback), dicData
                );
            }
        }

        /// <summary>
        /// The error branch invokes the callback without testing it for null, so this handler
        /// expects a non-null callback whenever the server reports an error.
        /// </summary>
        public void ResponseSummonWing(WWWItem item, object callbackObject)
        {
            if (CheckServerError(item) == false)
            {
                ((DelegateCallbackDictionary)callbackObject).Invoke((ServerErrorType)item.gameServerResponseError, null);
                return;
            }

            // Unlike the dragon handlers, the item is unloaded on success even when no callback is
            // registered.
            var dicData = item.objDownloaded as Dictionary<string, object>;
            item.Unload(true);

            if (callbackObject != null) {
                ((DelegateCallbackDictionary)callbackObject).Invoke((ServerErrorType)item.gameServerResponseError, dicData);
            }
        }

        /// <summary>
        /// Redeems a wing voucher from an inbox. Here is_ingame_inbox is sent as an int, whereas
        /// the hero voucher requests below send a bool under the same key.
        /// </summary>
        public void RequestSummonWingVoucher(string inboxId, int isIngameInbox, DelegateCallbackDictionary summonResultCallback)
        {
            Dictionary<string, object> dicData = new Dictionary<string, object>();
            dicData.Add("inbox_item_id", inboxId);
            dicData.Add("is_ingame_inbox", isIngameInbox);

            if( isActionLog ) {
                this.tempProtocalName = "/summon/wing_voucher";
                this.tempCallbackDictionary = summonResultCallback;
                this.tempDicData = dicData;
                SyncActionLogData(ResponseActionLogSync);
            }
            else {
                Request(
                    "/summon/wing_voucher",
                    new WWWCallback(ResponseSummonWingVoucher, summonResultCallback), dicData
                );
            }
        }

        /// <summary>
        /// Same pattern as ResponseSummonWing, with one extra step after the callback.
        /// </summary>
        public void ResponseSummonWingVoucher(WWWItem item, object callbackObject)
        {
            if (CheckServerError(item) == false)
            {
                ((DelegateCallbackDictionary)callbackObject).Invoke((ServerErrorType)item.gameServerResponseError, null);
                return;
            }

            var dicData = item.objDownloaded as Dictionary<string, object>;
            item.Unload(true);

            if (callbackObject != null) {
                ((DelegateCallbackDictionary)callbackObject).Invoke((ServerErrorType)item.gameServerResponseError, dicData);
            }

            // Only the success path reaches HideProgressDialog, and it runs after the callback.
            // The error branch returns before it.
            NguiController.instance.HideProgressDialog();
        }

        /// <summary>
        /// Rerolls or changes one stat on a wing item that is either equipped on a hero or stored
        /// in the inventory.
        /// </summary>
        public void RequestWingStatChange(
            string equipmentProductId,
            string eventId,
            HeroWing.StatFlag statFlag,
            string heroId,
            string invenId,
            DelegateCallbackDictionary changeResultCallback
        ) {
            // GetStatNameOnTable maps the flag to the stat name the server expects. A null or
            // empty name means there is no mapping, so the callback gets InvalidParameter at once
            // and nothing is sent. The callback is invoked here without a null test.
            string statName = HeroWing.GetStatNameOnTable(statFlag);
            if (string.IsNullOrEmpty(statName)) {
                changeResultCallback.Invoke(ServerErrorType.InvalidParameter, null);
                return;
            }

            Dictionary<string, object> dicData = new Dictionary<string, object>();
            dicData.Add("item_pid", equipmentProductId);
            dicData.Add( "stat_name", statName );
            // Where the item lives is decided by invenId alone. For example, invenId "" gives
            // "equipped" and adds hero_uid, while invenId "i9" gives "inventory" and adds
            // inven_uid. Exactly one of the two id keys is ever sent.
            dicData.Add( "item_location", string.IsNullOrEmpty( invenId ) ? "equipped" : "inventory" );
            if( string.IsNullOrEmpty( invenId ) ) {
                dicData.Add( "hero_uid", heroId );
            } else {
                dicData.Add( "inven_uid", invenId );
            }
            // event_id is added only when an event id is given, so the key is absent rather than
            // empty otherwise.
            if( string.IsNullOrEmpty(eventId) == false ) {
                dicData.Add("event_id", eventId);
            }

            // The stat change goes to the hero item endpoint, not a summon path, but it uses the
            // same action-log or direct split.
            if( isActionLog ) {
                this.tempProtocalName = "/hero/item_stat_change";
                this.tempCallbackDictionary = changeResultCallback;
                this.tempDicData = dicData;
                SyncActionLogData(ResponseActionLogSync);
            }
            else {
                Request(
                    "/hero/item_stat_change",
                    new WWWCallback(ResponseWingStatChange, changeResultCallback), dicData
                );
            }
        }

        /// <summary>
        /// Error replies forward the server code with null data. Success unloads the item and
        /// forwards the dictionary if a callback exists.
        /// </summary>
        public void ResponseWingStatChange(WWWItem item, object callbackObject)
        {
            if (CheckServerError(item) == false)
            {
                ((DelegateCallbackDictionary)callbackObject).Invoke((ServerErrorType)item.gameServerResponseError, null);
                return;
            }

            var dicData = item.objDownloaded as Dictionary<string, object>;
            item.Unload(true);

            if (callbackObject != null) {
                ((DelegateCallbackDictionary)callbackObject).Invoke((ServerErrorType)item.gameServerResponseError, dicData);
            }
        }
        #endregion

        #region >> Request func - Common

        /// <summary>
        /// Requests a normal hero summon. The endpoint takes no payload, so no dictionary is built.
        /// </summary>
        public void RequestHeroIdToSummonNormalHero(DelegateCallbackDictionary summonHeroResultCallback)
        {
            // With no payload, the action-log branch sets only the protocol name and the callback.
            if( isActionLog ) {
                this.tempProtocalName = "/hero/summon_normal_hero";
                this.tempCallbackDictionary = summonHeroResultCallback;
                SyncActionLogData(ResponseActionLogSync);
            }
            else {
                // This Request call uses the overload without a data argument.
                Request(
                    "/hero/summon_normal_hero",
                    new WWWCallback(ResponseHeroIdToSummon, summonHeroResultCallback)
                );
            }
        }

        /// <summary>
        /// Shared handler for the normal summon reply. It follows the same
        /// error-then-unload-then-callback order as the wing handlers.
        /// </summary>
        public void ResponseHeroIdToSummon(WWWItem item, object callbackObject)
        {
            if (CheckServerError(item) == false)
            {
                ((DelegateCallbackDictionary)callbackObject).Invoke((ServerErrorType)item.gameServerResponseError, null);
                return;
            }

            var dicData = item.objDownloaded as Dictionary<string, object>;
            item.Unload(true);

            if (callbackObject != null) {
                ((DelegateCallbackDictionary)callbackObject).Invoke((ServerErrorType)item.gameServerResponseError, dicData);
            }
        }

        #endregion

        #region >> Request func - Term

        /// <summary>
        /// Buys a term hero permanently, identified by its hero uid.
        /// </summary>
        public void RequestBuyTermHero(string heroId, DelegateCallbackDictionary summonHeroResultCallback)
        {
            Dictionary<string, object> dicData = new Dictionary<string, object>();
            dicData.Add("hero_uid", heroId);


            if( isActionLog ) {
                this.tempProtocalName = "/hero/permanent_term_hero_buy";
                this.tempCallbackDictionary = summonHeroResultCallback;
                this.tempDicData = dicData;
                SyncActionLogData(ResponseActionLogSync);
            }
            else {
                Request (
                    "/hero/permanent_term_hero_buy",
                    new WWWCallback(ResponseBuyTermHero, summonHeroResultCallback), dicData
                );
            }
        }

        /// <summary>
        /// Forwards the purchase reply through the callback, or the server error code with null
        /// data on failure.
        /// </summary>
        public void ResponseBuyTermHero(WWWItem item, object callbackObject)
        {
            if (CheckServerError(item) == false)
            {
                ((DelegateCallbackDictionary)callbackObject).Invoke((ServerErrorType)item.gameServerResponseError, null);
                return;
            }

            var dicData = item.objDownloaded as Dictionary<string, object>;
            item.Unload(true);

            if (callbackObject != null) {
                ((DelegateCallbackDictionary)callbackObject).Invoke((ServerErrorType)item.gameServerResponseError, dicData);
            }
        }

        #endregion

        #region >> Request func - Cheat

        public void RequestCheatSummonHero(DelegateCallbackDictionary summonHeroResultCallback, string heroIdToSummon)
        {
        }

        public void RequestCheatResetSummonCount(DelegateCallbackObjectData callback)
        {
		}
        /// <summary>
        /// Each cheat response handler passes the error code with null data to a
        /// DelegateCallbackObjectData, then unloads the item if there is one.
        /// </summary>
        private void ResponseCheatResetSummonCount(WWWItem item, object callbackObject)
        {
            ((DelegateCallbackObjectData)callbackObject).Invoke((ServerErrorType)item.gameServerResponseError, null);
            if (item != null) {
                item.Unload(true);
            }
        }

        public void RequestCheatUpgradeAllBg(DelegateCallbackObjectData callback)
        {
		}
        /// <summary>
        /// Same shape as ResponseCheatResetSummonCount.
        /// </summary>
        private void ResponseCheatUpgradeAllBg(WWWItem item, object callbackObject)
        {
            ((DelegateCallbackObjectData)callbackObject).Invoke((ServerErrorType)item.gameServerResponseError, null);
            if (item != null) {
                item.Unload(true);
            }
        }

        public void RequestCheatSendGem(DelegateCallbackObjectData callback)
        {
		}
        /// <summary>
        /// Same shape as ResponseCheatResetSummonCount.
        /// </summary>
        private void ResponseCheatSendGem(WWWItem item, object callbackObject)
        {
            ((DelegateCallbackObjectData)callbackObject).Invoke((ServerErrorType)item.gameServerResponseError, null);
            if (item != null) {
                item.Unload(true);
            }
        }

        public void RequestCheatSetUserInfo(int level, int exp, DelegateCallbackObjectData callback)
        {
		}
        /// <summary>
        /// Same shape as ResponseCheatResetSummonCount.
        /// </summary>
        private void ResponseCheatSetUserInfo(WWWItem item, object callbackObject)
        {
            ((DelegateCallbackObjectData)callbackObject).Invoke((ServerErrorType)item.gameServerResponseError, null);
            if (item != null) {
                item.Unload(true);
            }
        }

        public void RequestCheatSetHeroLevel(int level, DelegateCallbackObjectData callback)
        {
		}
        /// <summary>
        /// Same shape as ResponseCheatResetSummonCount.
        /// </summary>
        private void ResponseCheatSetHeroLevel(WWWItem item, object callbackObject)
        {
            ((DelegateCallbackObjectData)callbackObject).Invoke((ServerErrorType)item.gameServerResponseError, null);
            if (item != null) {
                item.Unload(true);
            }
        }
        #endregion

        #region >> Request func - "InboxHero"

        /// <summary>
        /// Summons a hero from a voucher held in an inbox. The bool records whether the voucher
        /// came from the in-game inbox.
        /// </summary>
        public void RequestHeroIdToSummonWithVoucher(string inboxItemId, bool isFromIngameInboxItem,
            DelegateCallbackDictionary summonHeroResultCallback)
        {
            Dictionary<string, object> dicData = new Dictionary<string, object>();
            dicData.Add("inbox_item_id", inboxItemId);
            dicData.Add("is_ingame_inbox", isFromIngameInboxItem);

            // The temp fields are filled in a different order here than in the wing requests,
            // which has no effect because SyncActionLogData is called last.
            if( isActionLog ) {
                this.tempDicData = dicData;
                this.tempProtocalName = "/hero/summon_hero_by_voucher";
                this.tempCallbackDictionary = summonHeroResultCallback;
                SyncActionLogData(ResponseActionLogSync);
            }
            else {
                Request (
                    "/hero/summon_hero_by_voucher",
                    new WWWCallback(ResponseHeroIdToSummonWithVoucher, summonHeroResultCallback), dicData
                );
            }
        }

        /// <summary>
        /// Standard dictionary-reply handler for the voucher summon.
        /// </summary>
        public void ResponseHeroIdToSummonWithVoucher(WWWItem item, object callbackObject)
        {
            if (CheckServerError(item) == false)
            {
                ((DelegateCallbackDictionary)callbackObject).Invoke((ServerErrorType)item.gameServerResponseError, null);
                return;
            }

            var dicData = item.objDownloaded as Dictionary<string, object>;
            item.Unload(true);

            if (callbackObject != null) {
                ((DelegateCallbackDictionary)callbackObject).Invoke((ServerErrorType)item.gameServerResponseError, dicData);
            }
        }

        /// <summary>
        /// Same payload as the hero voucher request, sent to the term-hero voucher endpoint.
        /// </summary>
        public void RequestHeroIdToSummonWithTermHeroVoucher(string inboxItemId, bool isFromIngameInboxItem,
            DelegateCallbackDictionary summonHeroResultCallback)
        {
            Dictionary<string, object> dicData = new Dictionary<string, object>();
            dicData.Add("inbox_item_id", inboxItemId);
            dicData.Add("is_ingame_inbox", isFromIngameInboxItem);

            if( isActionLog ) {
                this.tempDicData = dicData;
                this.tempProtocalName = "/hero/summon_term_hero_by_voucher";
                this.tempCallbackDictionary = summonHeroResultCallback;
                SyncActionLogData(ResponseActionLogSync);
            }
            else {
                Request (
                    "/hero/summon_term_hero_by_voucher",
                    new WWWCallback(ResponseHeroIdToSummonWithTermHeroVoucher, summonHeroResultCallback), dicData
                );
            }
        }

        /// <summary>
        /// Standard dictionary-reply handler for the term-hero voucher summon.
        /// </summary>
        public void ResponseHeroIdToSummonWithTermHeroVoucher(WWWItem item, object callbackObject)
        {
            if (CheckServerError(item) == false)
            {
                ((DelegateCallbackDictionary)callbackObject).Invoke((ServerErrorType)item.gameServerResponseError, null);
                return;
            }

            var dicData = item.objDownloaded as Dictionary<string, object>;
            item.Unload(true);

            if (callbackObject != null) {
                ((DelegateCallbackDictionary)callbackObject).Invoke((ServerErrorType)item.gameServerResponseError, dicData);
            }
        }

        /// <summary>
        /// Same inbox payload, sent to the hero gift endpoint.
        /// </summary>
        public void RequestHeroIdToSummonWithHeroGift(string inboxItemId, bool isFromIngameInboxItem,
            DelegateCallbackDictionary summonHeroResultCallback)
        {
            Dictionary<string, object> dicData = new Dictionary<string, object>();
            dicData.Add("inbox_item_id", inboxItemId);
            dicData.Add("is_ingame_inbox", isFromIngameInboxItem);

            if( isActionLog ) {
                this.tempDicData = dicData;
                this.tempProtocalName = "/hero/summon_hero_by_gift";
                this.tempCallbackDictionary = summonHeroResultCallback;
                SyncActionLogData(ResponseActionLogSync);
            }
            else {
                Request (
                    "/hero/summon_hero_by_gift",
                    new WWWCallback(ResponseHeroIdToSummonWithHeroGift, summonHeroResultCallback), dicData
                );
            }
        }

        /// <summary>
        /// Standard dictionary-reply handler for the gift summon.
        /// </summary>
        public void ResponseHeroIdToSummonWithHeroGift(WWWItem item, object callbackObject)
        {
            if (CheckServerError(item) == false)
            {
                ((DelegateCallbackDictionary)callbackObject).Invoke((ServerErrorType)item.gameServerResponseError, null);
                return;
            }

            var dicData = item.objDownloaded as Dictionary<string, object>;
            item.Unload(true);

            if (callbackObject != null) {
                ((DelegateCallbackDictionary)callbackObject).Invoke((ServerErrorType)item.gameServerResponseError, dicData);
            }
        }

        /// <summary>
        /// Claims a term hero item from the inbox through /inbox/get_term_item.
        /// </summary>
        public void RequestHeroIdToSummonWithTermHero(string inboxItemId, bool isFromIngameInboxItem,
            DelegateCallbackDictionary summonHeroResultCallback)
        {
            Dictionary<string, object> dicData = new Dictionary<string, object>();
            dicData.Add("inbox_item_id", inboxItemId);
            dicData.Add("is_ingame_inbox", isFromIngameInboxItem);

            if( isActionLog ) {
                this.tempDicData = dicData;
                this.tempProtocalName = "/inbox/get_term_item";
                this.tempCallbackDictionary = summonHeroResultCallback;
                SyncActionLogData(ResponseActionLogSync);
            }
            else {
                Request (
                    "/inbox/get_term_item",
                    new WWWCallback(ResponseHeroIdToSummonWithTermHero, summonHeroResultCallback), dicData
                );
            }
        }

        /// <summary>
        /// Standard dictionary-reply handler for the term item claim.
        /// </summary>
        public void ResponseHeroIdToSummonWithTermHero(WWWItem item, object callbackObject)
        {
            if (CheckServerError(item) == false)
            {
                ((DelegateCallbackDictionary)callbackObject).Invoke((ServerErrorType)item.gameServerResponseError, null);
                return;
            }

            var dicData = item.objDownloaded as Dictionary<string, object>;
            item.Unload(true);

            if (callbackObject != null) {
                ((DelegateCallbackDictionary)callbackObject).Invoke((ServerErrorType)item.gameServerResponseError, dicData);
            }
        }

        /// <summary>
        /// Sends the same endpoint and the same payload as RequestHeroIdToSummonWithTermHero. Only
        /// the wired response handler differs, and the two handlers behave identically.
        /// </summary>
        public void RequestHeroIdToSummonWithTermGrowthHero(string inboxItemId, bool isFromIngameInboxItem,
            DelegateCallbackDictionary summonHeroResultCallback)
        {
            Dictionary<string, object> dicData = new Dictionary<string, object>();
            dicData.Add("inbox_item_id", inboxItemId);
            dicData.Add("is_ingame_inbox", isFromIngameInboxItem);

            if( isActionLog ) {
                this.tempDicData = dicData;
                this.tempProtocalName = "/inbox/get_term_item";
                this.tempCallbackDictionary = summonHeroResultCallback;
                SyncActionLogData(ResponseActionLogSync);
            }
            else {
                Request (
                    "/inbox/get_term_item",
                    new WWWCallback(ResponseHeroIdToSummonWithTermGrowthHero, summonHeroResultCallback), dicData
                );
            }
        }

        /// <summary>
        /// Standard dictionary-reply handler for the term growth hero claim.
        /// </summary>
        public void ResponseHeroIdToSummonWithTermGrowthHero(WWWItem item, object callbackObject)
        {
            if (CheckServerError(item) == false)
            {
                ((DelegateCallbackDictionary)callbackObject).Invoke((ServerErrorType)item.gameServerResponseError, null);
                return;
            }

            var dicData = item.objDownloaded as Dictionary<string, object>;
            item.Unload(true);

            if (callbackObject != null) {
                ((DelegateCallbackDictionary)callbackObject).Invoke((ServerErrorType)item.gameServerResponseError, dicData);
            }
        }
        #endregion

        /**********************************************

        HERO ENHANCE RESPONSE

        **********************************************/

        #region >> Request func - Hero Enhance

        public void RequestEnhanceHero( bool isPremium, List<string> materialHeroIdList, int marbleCount, Dictionary<string,int> expStones, string targetHeroId )
        {
            // Analytics is recorded before the payload is built and before the server answers, so
            // a failed request is still tracked. materialHeroIdList must be non-null because its
            // count is read here.
            if (isPremium) {
                FiveRocksManager.instance.TrackEnhanceHero(FiveRocksManager.PARAM_ENHANCE_HERO_TYPE.SPECIAL, materialHeroIdList.Count());
            }
            else {
                FiveRocksManager.instance.TrackEnhanceHero(FiveRocksManager.PARAM_ENHANCE_HERO_TYPE.NORMAL, materialHeroIdList.Count());
            }
            // The payload carries the premium flag, the material hero ids, the marble count, an
            // exp stone map and the target hero uid. The lists and maps are added as references.
            Dictionary<string, object> dicData = new Dictionary<string, object>();
            dicData.Add( "is_premium", isPremium);
            dicData.Add( "sources", materialHeroIdList );
            dicData.Add( "marble", marbleCount );
            dicData.Add( "expstone", expStones );
            dicData.Add( "target_hero_uid", targetHeroId );

            // No callback is stored in action-log mode, because the enhance result is applied
            // through ResponseEnchantHero rather than returned to a caller.
            if( isActionLog ) {
                this.tempDicData = dicData;
                this.tempProtocalName = "/hero/enchant_hero";
                SyncActionLogData(ResponseActionLogSync);
            }
            else {
                // The WWWCallback is built with the handler only; ResponseEnchantHero takes no
                // callback argument.
                Request(
                    "/hero/enchant_hero",
                    new WWWCallback(ResponseEnchantHero), dicData
                );
            }
        }

        /// <summary>
        /// Applies an enhance result to the local player's hero data instead of notifying a caller.
        /// </summary>
        public void ResponseEnchantHero(WWWItem item)
        {
            // On a server error nothing reaches the hero data, and no caller is notified here.
            if (CheckServerError(item) == false) {
                return;
            }

            string jackpotId = null;
            // The reply body is dereferenced right after the cast, so it must be a dictionary.
            Dictionary<string, object> dicData = item.objDownloaded as Dictionary<string, object>;
            item.Unload(true);
            // Each field is optional, with fallbacks of a null jackpotId, exp 0 and an empty
            // heroProductId. For example, a reply of {"hero_exp": 1200} leads to
            // ResponseEnhanceHero(null, "", 1200).
            if( dicData.ContainsKey( "jackpot_id" ) ) {
                jackpotId = dicData.GetString( "jackpot_id" );
            }

            int exp = 0;
            if( dicData.ContainsKey( "hero_exp" ) ) {
                exp = dicData.GetInt( "hero_exp" );
            }

            string heroProductId = string.Empty;
            if( dicData.ContainsKey( "hero_producttable_id" ) ) {
                heroProductId = dicData.GetString( "hero_producttable_id" );
            }

            // Only the fields parsed above are passed on; the rest of the reply is not used here.
            Main.instance.myPlayerDataManager.playerData.heroData.ResponseEnhanceHero( jackpotId, heroProductId, exp );
        }

        #endregion

        /**************************************************

        HERO COMBINE RESPONSE

        **************************************************/

        #region >> Request func -  Hero Combine

        public void RequestCombineHero( string targetHeroId, string materialHeroId,
                                        DelegateCallbackDictionary callback )
        {
            // Both heroes are looked up in local player data before anything is sent.
            PlayerData playerData = Main.instance.myPlayerDataManager.playerData;
            HeroObject targetHero = playerData.heroData.GetHeroObjectByHeroID(targetHeroId);
            // If the target hero is missing locally, the handler is called directly with a null
            // item, so the callback gets InvalidParameter at once and no request goes out.
            if (targetHero == null) {
                ResponseCombineHero(null, callback);
                return;
            }

            HeroObject materialHero = playerData.heroData.GetHeroObjectByHeroID(materialHeroId);
            // The material hero is checked the same way.
            if (materialHero == null) {
                ResponseCombineHero(null, callback);
                return;
            }

            // The server identifies the heroes as base_uid for the target and material_uid for the
            // hero consumed.
            Dictionary<string, object> dicData = new Dictionary<string, object>();
            dicData.Add("base_uid", targetHeroId);
            dicData.Add("material_uid", materialHeroId);

            // Combine requests use the same action-log or direct split as the summon requests.
            if( isActionLog ) {
                this.tempDicData = dicData;
                this.tempProtocalName = "/hero/combine_hero";
                this.tempCallbackDictionary = callback;
                SyncActionLogData(ResponseActionLogSync);
            }
            else {
                Request(
                    "/hero/combine_hero",
                    new WWWCallback(ResponseCombineHero, callback),
                    dicData
                );
            }
        }

        /// <summary>
        /// On a server error the callback gets the error code with null data, as with transcend.
        /// </summary>
        public void ResponseCombineHero( WWWItem item, object callbackFunction )
        {
            // RequestCombineHero passes a null item when a hero is missing locally. In that case
            // CheckServerError is skipped, and InvalidParameter is reported in place of a server
            // code.
            if (item == null || CheckServerError(item) == false) {
                if (callbackFunction != null) {
                    ((DelegateCallbackDictionary)callbackFunction).Invoke(item != null ? (ServerErrorType)item.gameServerResponseError : ServerErrorType.InvalidParameter, null);
                }
                return;
            }

            // As in the dragon handlers, the item is read and unloaded only when a callback is
            // registered.
            if (callbackFunction != null) {
                var dicData = item.objDownloaded as Dictionary<string, object>;
                item.Unload(true);
                ((DelegateCallbackDictionary)callbackFunction).Invoke((ServerErrorType)item.gameServerResponseError, dicData);
            }
        }
        #endregion

        /**************************************************

        HERO TRANSCEND RESPONSE

        **************************************************/

        #region >> Request func - Hero Transcend

        public void RequestTranscedHero( string targetHeroId, string materialHeroId,
                                         DelegateCallbackDictionary callback )
        {
            // Transcend uses the same local validation as combine: both heroes must exist in the
            // player's hero data.
            PlayerData playerData = Main.instance.myPlayerDataManager.playerData;
            HeroObject targetHero = playerData.heroData.GetHeroObjectByHeroID(targetHeroId);
            if (targetHero == null) {
                // A missing target hero makes the callback receive InvalidParameter synchronously
                // through ResponseTranscendHero.
                ResponseTranscendHero(null, callback);
                return;
            }

            HeroObject materialHero = playerData.heroData.GetHeroObjectByHeroID(materialHeroId);
            if (materialHero == null) {
                // A missing material hero is handled the same way, and no request is built.
                ResponseTranscendHero(null, callback);
                return;
            }

            // The payload keys match combine; only the endpoint differs.
            Dictionary<string, object> dicData = new Dictionary<string, object>();
            dicData.Add("base_uid", targetHeroId);
            dicData.Add("material_uid", materialHeroId);


            if( isActionLog ) {
                this.tempDicData = dicData;
                this.tempProtocalName = "/hero/transcend_hero";
                this.tempCallbackDictionary = callback;
                SyncActionLogData(ResponseActionLogSync);
            }
            else {
                Request(
                    "/hero/transcend_hero",
                    new WWWCallback(ResponseTranscendHero, callback),
                    dicData
                );
            }
        }

        /// <summary>
        /// Mirrors ResponseCombineHero: a null item or a server error gives the error code with
        /// null data, and success gives the dictionary.
        /// </summary>
        public void ResponseTranscendHero( WWWItem item, object callbackFunction )
        {
            // A null item can only be told apart from a server error by the InvalidParameter code
            // it produces.
            if (item == null || CheckServerError(item) == false) {
                if (callbackFunction != null) {
                    ((DelegateCallbackDictionary)callbackFunction).Invoke(item != null ? (ServerErrorType)item.gameServerResponseError : ServerErrorType.InvalidParameter, null);
                }
                return;
            }

            // On success the reply is read and the item unloaded only when a callback is
            // registered.
            if (callbackFunction != null) {
                var dicData = item.objDownloaded as Dictionary<string, object>;
                item.Unload(true);
                ((DelegateCallbackDictionary)callbackFunction).Invoke((ServerErrorType)item.gameServerResponseError, dicData);
            }
        }

        #endregion
    }
}
