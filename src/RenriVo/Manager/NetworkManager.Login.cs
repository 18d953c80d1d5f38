/*
 * Builds request payloads for the game server's login, account-linking, sync, heartbeat,
 * inventory-slot and matching endpoints, and routes each reply back to a delegate supplied by the
 * caller. Each Request method fills a string-keyed dictionary and passes it to Request with a
 * WWWCallback that pairs a Response method with the caller's delegate. The Response method runs
 * CheckServerError, reads objDownloaded as a dictionary, unloads the item and invokes the delegate
 * with the server error code and the result. Several requests first check isActionLog; when it is
 * set they store the endpoint, payload and callback in shared temp fields and start
 * SyncActionLogData instead of sending. The action-log methods pass records to _actionLogManager,
 * and RequestSyncGameData uploads the stored logs and records _lastTimestamp so that
 * ResponseSyncGameData can delete them once the server accepts them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using RenriVo.GUI;
using RenriVo.Controller;
using RenriVo.AssistantSystem;
using RenriVo.AssistantSystem.J;

namespace RenriVo.Manager
{
	public partial class NetworkManager : MonoBehaviour
	{
        #region Inven_slot
        /// <summary>
        /// Sends one HERO_TERM_GROWTH_VIEW log for the whole uid list, then reports each hero found
        /// to TrackTermGrowthHeroLevelComplete with its hero type, the player level and term_get_ts
        /// minus term_start_ts; for example, start 1000 and get 4600 give 3600. A null list is
        /// still logged, and only the per-hero loop is skipped.
        /// </summary>
        public void RequestActionLogTermGrowthHeroView(List<string> heroUidList)
        {
            Dictionary<string, object> dicData = new Dictionary<string, object>();
            dicData.Add("HERO_UID_LIST", heroUidList);
            // Each action log in this file is stamped with the current hero data version as its
            // third argument.
            _actionLogManager.RequestActionLog(ActionLogType.HERO_TERM_GROWTH_VIEW, dicData, Controller.Main.instance.myPlayerDataManager.playerData.heroData.version);
            if(heroUidList != null) {
                for(int i = 0; i < heroUidList.Count; i++) {
                    string heroUid = heroUidList[i];
                    Player.Hero.HeroObject heroObject = Controller.Main.instance.myPlayerDataManager.playerData.heroData.GetHeroObjectByHeroID(heroUid);
                    // A uid that no longer resolves to a hero is skipped without any error.
                    if(heroObject != null) {
                        Manager.FiveRocksManager.instance.TrackTermGrowthHeroLevelComplete(
                            heroObject.heroProductTable.heroType, 
                            Controller.Main.instance.myPlayerDataManager.playerData.basicData.level, 
                            heroObject.term_get_ts - heroObject.term_start_ts);
                    }
                }
            }
        }
        public void RequestActionLogMakeExpStone(int grade, int count)
        {
            Dictionary<string, object> dicData = new Dictionary<string, object>();
            // Grade and count go into the payload as strings, not as numbers.
            dicData.Add("MAKE_STONE_GRADE", grade.ToString());
            dicData.Add("CNT", count.ToString());
            _actionLogManager.RequestActionLog(ActionLogType.HERO_EXPSTONE_MAKE, dicData, Controller.Main.instance.myPlayerDataManager.playerData.heroData.version);
        }
        public void RequestActionLogEquipmentBreakdown(string itemId)
        {
            Dictionary<string, object> dicData = new Dictionary<string, object>();
            dicData.Add("ITEM_UID", itemId);
            _actionLogManager.RequestActionLog(ActionLogType.HERO_ITEM_BREAKDOWN, dicData, Controller.Main.instance.myPlayerDataManager.playerData.heroData.version);
        }
        /// <summary>
        /// The item location is chosen from itemId alone: itemId "a1" gives ITEM_LOCATION INVEN
        /// with ITEM_UID "a1", while a null or empty itemId gives EQUIPPED with HERO_UID set to
        /// heroId. ITEM_PRODUCTTABLE_ID is added in both cases.
        /// </summary>
        public void RequestActionLogEquipmentUpgrade(string itemId, string heroId, string productId)
        {
            Dictionary<string, object> dicData = new Dictionary<string, object>();
            if (!string.IsNullOrEmpty(itemId))
            {
                dicData.Add("ITEM_LOCATION", "INVEN");
                dicData.Add("ITEM_UID", itemId);
            }
            else
            {
                dicData.Add("ITEM_LOCATION", "EQUIPPED");
                dicData.Add("HERO_UID", heroId);
            }
            dicData.Add("ITEM_PRODUCTTABLE_ID", productId);

            _actionLogManager.RequestActionLog(ActionLogType.HERO_ITEM_UPGRADE, dicData, Controller.Main.instance.myPlayerDataManager.playerData.heroData.version);
        }

        /// <summary>
        /// Asks the server to expand the inventory limit by count. The value is sent as an int
        /// under the key "count".
        /// </summary>
        public void RequestPurchaseInvenSlot(JWWW.DelegateCallbackDictionary callbackObject, int count)
        {
            Dictionary<string, object> dicData = new Dictionary<string, object>();
            dicData.Add("count", count);

            // The request is not sent from here. The endpoint, payload and callback go into shared
            // temp fields for ResponseActionLogSync, and SyncActionLogData runs first. If another
            // deferring method is called before the sync is handled, the stored values are
            // replaced.
            if (isActionLog)
            {
                tempProtocalName = @"/hero/expand_inven_limit_count";
                tempDicData = dicData;
                tempCallbackDictionary = callbackObject;
                this.SyncActionLogData(ResponseActionLogSync, true, false);
                return;
            }

            this.Request(@"/hero/expand_inven_limit_count",
                new JWWW.WWWCallback(ResponsePurchaseInvenSlot, callbackObject), dicData);
        }

        private void ResponsePurchaseInvenSlot(JWWW.WWWItem item, object callbackObject)
        {
            // On a server error the delegate receives the error code and a null result, and the
            // item is not unloaded on this path.
            if (!this.CheckServerError(item))
            {
                ((JWWW.DelegateCallbackDictionary)callbackObject).Invoke((ServerErrorType)item.gameServerResponseError, null);
                return;
            }

            // The result is read before the item is unloaded. The `as` cast yields null if the
            // download is not a string-keyed dictionary.
            Dictionary<string, object> dicResult = item.objDownloaded as Dictionary<string, object>;

            item.Unload(true);

            if (callbackObject != null)
            {
                ((JWWW.DelegateCallbackDictionary)callbackObject).Invoke((ServerErrorType)item.gameServerResponseError, dicResult);
            }
        }
        #endregion

        /// <summary>
        /// Logs whether a hero's wing is shown. IS_VISIBLE is stored as a bool, not a string, and
        /// this is the only action log here that passes true as a fourth argument to
        /// RequestActionLog.
        /// </summary>
        public void RequestActionLogWingVisible(string heroId, bool isVisible)
        {
            Dictionary<string, object> dicData = new Dictionary<string, object>();
            dicData.Add("HERO_UID", heroId);
            dicData.Add("IS_VISIBLE", isVisible);

            _actionLogManager.RequestActionLog(ActionLogType.WING_VISIBLE, dicData, Controller.Main.instance.myPlayerDataManager.playerData.heroData.version, true);
        }

        /// <summary>
        /// Restarts the repeating SendActionLog timer. The invoke is re-registered one frame after
        /// it is cancelled, and its first delay equals actionLogCycle, so the next periodic send
        /// comes a full cycle after this point.
        /// </summary>
        private IEnumerator RestartSendActionLog()
        {
            CancelInvoke("SendActionLog");
            yield return null;
            InvokeRepeating("SendActionLog", actionLogCycle, actionLogCycle);            
        }

        #region [SyncGameData]

        /// <summary>
        /// Uploads every stored action log to /sync/sync_gamedata. Before sending, it raises each
        /// log's retry count, remembers the newest timestamp in _lastTimestamp and saves the logs
        /// back.
        /// </summary>
        public void RequestSyncGameData(JWWW.DelegateCallback delegateFunction, bool showProgressDialog = true,
            bool resetInvoke = true, Dictionary<JWWW.OptionType, object> options=null)
        {
            Dictionary<string, object> dicData = new Dictionary<string, object>();

            // The timer restart runs even when there turn out to be no logs to send.
            if(resetInvoke)
                StartCoroutine(RestartSendActionLog());

            List<Dictionary<string, object>> list = _actionLogManager.LoadActionLogs();
            if (list != null && list.Count > 0)
            {
                Dictionary<string, object> log = null;
                for (int i = 0; i < list.Count; i++)
                {
                    log = list[i];
                    // Example: a log with tcnt 2 is sent with tcnt 3, and a log without the key
                    // gets tcnt 1. Convert.ToInt32 accepts both boxed ints and numeric strings
                    // here.
                    if (log.ContainsKey("tcnt"))
                    {
                        int cnt = Convert.ToInt32(log["tcnt"]);
                        log["tcnt"] = cnt + 1;
                    }
                    else
                    {
                        log.Add("tcnt", 1);
                    }
                }

                // Only the last entry's timestamp is read, with "timestamp" taking priority over
                // "ts". If neither key is present, ts stays 0 and _lastTimestamp does not change.
                Dictionary<string, object> lastLog = list[list.Count - 1];
                long ts = 0;
                if (lastLog.ContainsKey("timestamp"))
                    ts = Convert.ToInt64(lastLog["timestamp"]);
                else if (lastLog.ContainsKey("ts"))
                    ts = Convert.ToInt64(lastLog["ts"]);
                // _lastTimestamp only moves forward. A batch whose last entry is older than a
                // value already recorded leaves the value unchanged.
                if (ts > _lastTimestamp) _lastTimestamp = ts;
                dicData.Add("action_logs", list);

                // The raised tcnt values are saved back before the request, so they persist even
                // if the sync then fails.
                _actionLogManager.SaveActionLog(list);
            }
            else
            {
                // With no stored logs, nothing is sent and the delegate is called at once with a
                // null item. showProgressDialog and options are ignored on this path.
                if (delegateFunction != null)
                    delegateFunction(null);
                return;
            }

            // The snapshot time comes from the client's server-time estimate, not from the local
            // clock.
            dicData.Add("snapshot_time", JWWW.instance.serverTimestamp.GetCurrentServerTimestamp());

            Request("/sync/sync_gamedata", 
                new JWWW.WWWCallback(ResponseSyncGameData, delegateFunction), 
                dicData, showProgressDialog, options);
        }

        /// <summary>
        /// On success, it clears the uploaded logs and hands the raw item to the delegate. On a
        /// server error it returns at once: the delegate is not called and the logs stay stored
        /// with their raised tcnt for the next sync.
        /// </summary>
        public void ResponseSyncGameData(JWWW.WWWItem item, object callbackObject)
        {
            if (!CheckServerError(item))
            {
                return;
            }

            // Stored logs are cleared only here, after a successful response, and only with the
            // newest timestamp recorded when the request was built.
            DeleteActionLog(_lastTimestamp);

            // This delegate receives the WWWItem itself rather than a dictionary, so it runs
            // before the item is unloaded.
            if (callbackObject != null)
                ((JWWW.DelegateCallback)callbackObject)(item);

            item.Unload(true);

            // The progress dialog is hidden only if this request asked for one.
            if (NguiController.instance != null && item.showProgressDialog)
                NguiController.instance.HideProgressDialog();
        }

        #endregion

        #region [Heart Beat]
        /// <summary>
        /// Pings the server with no body and no progress dialog. Failures are ignored by the
        /// transport, the request skips the exclusive channel and logging, and it checks latency
        /// only while isCheckLatency is set.
        /// </summary>
        public void RequestHeartBeat(JWWW.DelegateCallbackObjectData callback)
        {
            Dictionary<JWWW.OptionType, object> options = JWWW.Options(JWWW.OptionType.IGNORE_FAIL, true, JWWW.OptionType.USE_EXCLUSIVE_CHANNEL, false, JWWW.OptionType.SHOW_LOG, false, JWWW.OptionType.CHECK_LATENCY, isCheckLatency);
            Request("/game/ping", new JWWW.WWWCallback(ResponseHeartBeat, callback), null, false, options);
        }

        public void ResponseHeartBeat(JWWW.WWWItem item, object callback)
        {
            // On error, the delegate gets the error code and item.status, if a delegate was given.
            // A successful ping does not call the delegate at all.
            if (!CheckServerError(item)) {
                if(callback != null) 
                    ((JWWW.DelegateCallbackObjectData)callback)((ServerErrorType)item.gameServerResponseError, item.status);
                return;
            }
            
            item.Unload(true);

            // Latency is reported once, after four successful pings: the count goes 1, 2, 3, and
            // on the fourth ping _averageLatency is multiplied by 1000 and tracked with the
            // player's country code.
            if(isCheckLatency) {
                _latencyCheckCount ++;
                if(_latencyCheckCount >= 4) {
                    // Any exception from tracking is swallowed before isCheckLatency is cleared.
                    // The check stays on, and because the count is already at least 4, reporting
                    // is tried again after every later successful ping.
                    try {
                        FiveRocksManager.instance.TrackLatency(_averageLatency * 1000f, Controller.Main.instance.myPlayerDataManager.playerData.basicData.countryCode);
                        isCheckLatency = false;
                    } catch(Exception) {
                    }
                }
            }
        }
        #endregion
        #region [Login NPA Common]
        /// <summary>
        /// 서버에 로그인
        /// </summary>
        public void RequestLoginNPA(JWWW.DelegateCallbackDictionary callback, Dictionary<string, object> dic)
        {
            // The caller's dictionary is sent unchanged as the login body. The reply goes to
            // ResponseLoginNPA.
            this.Request("/auth/npa", new JWWW.WWWCallback(ResponseLoginNPA, callback), dic);
        }

        /// <summary>
        /// 로그인 응답 콜백
        /// </summary>
        public void ResponseLoginNPA(JWWW.WWWItem item, object callbackObject)
        {

            // Same reply handling as the other dictionary endpoints: on error, the error code and
            // null; on success, the parsed dictionary once the item is unloaded.
            if (!CheckServerError(item))
            {
                ((JWWW.DelegateCallbackDictionary)callbackObject).Invoke((ServerErrorType)item.gameServerResponseError, null);
                return;
            }

            Dictionary<string, object> dicResult = item.objDownloaded as Dictionary<string, object>;

            item.Unload(true);

            if (callbackObject != null)
            {
                ((JWWW.DelegateCallbackDictionary)callbackObject).Invoke((ServerErrorType)item.gameServerResponseError, dicResult);
            }
        }
        #endregion

        #region [Login GlobalToNPA]
        public void RequestLoginGlobal(JWWW.DelegateCallbackDictionary callback, Dictionary<string, object> dic)
        {
            // Sends the caller's dictionary unchanged to /auth/signin.
            this.Request("/auth/signin", new JWWW.WWWCallback(ResponseLoginGlobal, callback), dic);
        }

        public void ResponseLoginGlobal(JWWW.WWWItem item, object callbackObject)
        {
            if (!CheckServerError(item))
            {
                ((JWWW.DelegateCallbackDictionary)callbackObject).Invoke((ServerErrorType)item.gameServerResponseError, null);
                return;
            }

            Dictionary<string, object> dicResult = item.objDownloaded as Dictionary<string, object>;
            item.Unload(true);
            if (callbackObject != null)
            {
                ((JWWW.DelegateCallbackDictionary)callbackObject).Invoke((ServerErrorType)item.gameServerResponseError, dicResult);
            }
        }
        #endregion

        #region [Logout Global]

        public void RequestLogoutGlobal(JWWW.DelegateCallbackDictionary callback, string token)
        {
            Dictionary<string, object> dicData = new Dictionary<string, object>();

            // A null token is sent as an empty string, so the "token" key is always present.
            if (string.IsNullOrEmpty(token))
                dicData.Add("token", string.Empty);
            else
                dicData.Add("token", token);


            // Sign-out is deferred behind the action-log sync in the same way as the other
            // requests that check isActionLog.
            if (isActionLog)
            {
                tempProtocalName = @"/auth/signout";
                tempCallbackDictionary = callback;
                tempDicData = dicData;
                this.SyncActionLogData(ResponseActionLogSync, true, false);
                return;
            }

            this.Request(@"/auth/signout",
                new JWWW.WWWCallback(ResponseLogoutGlobal, callback), dicData);
        }

        public void ResponseLogoutGlobal(JWWW.WWWItem item, object callbackFunction)
        {
            // On a sign-out error the delegate still receives the error code, with a null result.
            if (!CheckServerError(item))
            {
                ((JWWW.DelegateCallbackDictionary)callbackFunction).Invoke((ServerErrorType)item.gameServerResponseError, null);
                return;
            }

            Dictionary<string, object> dicResult = item.objDownloaded as Dictionary<string, object>;

            item.Unload(true);

            if (callbackFunction != null)
            {
                ((JWWW.DelegateCallbackDictionary)callbackFunction).Invoke((ServerErrorType)item.gameServerResponseError, dicResult);
            }
        }
        #endregion

        #region [Login Editor]
        /// <summary>
        /// 서버에 로그인
        /// </summary>
        public void RequestLoginEditor(JWWW.DelegateCallbackDictionary callback, Dictionary<string, object> dic)
        {
            // Sends the caller's dictionary unchanged. The reply is handled by ResponseLoginEditor
            // with the same pattern as the other login replies.
            this.Request("/auth/talvotor", new JWWW.WWWCallback(ResponseLoginEditor, callback), dic);
        }

        /// <summary>
        /// 로그인 응답 콜백
        /// </summary>
        public void ResponseLoginEditor(JWWW.WWWItem item, object callbackObject)
        {

            if (!CheckServerError(item))
            {
                ((JWWW.DelegateCallbackDictionary)callbackObject).Invoke((ServerErrorType)item.gameServerResponseError, null);
                return;
            }

            Dictionary<string, object> dicResult = item.objDownloaded as Dictionary<string, object>;


            item.Unload(true);

            if (callbackObject != null)
            {
                ((JWWW.DelegateCallbackDictionary)callbackObject).Invoke((ServerErrorType)item.gameServerResponseError, dicResult);
            }
        }
        #endregion

        #region FindGID
        public void RequestFindGID(JWWW.DelegateCallbackDictionary callback, Dictionary<string, object> dic)
        {
            // Sends the caller's dictionary unchanged to /auth/findgid.
            this.Request("/auth/findgid", new JWWW.WWWCallback(ResponseFindGID, callback), dic);
        }

        private void ResponseFindGID(JWWW.WWWItem item, object callbackObject)
        {
            if (!CheckServerError(item))
            {
                ((JWWW.DelegateCallbackDictionary)callbackObject).Invoke((ServerErrorType)item.gameServerResponseError, null);
                return;
            }

            Dictionary<string, object> dicResult = item.objDownloaded as Dictionary<string, object>;

            item.Unload(true);

            if (callbackObject != null)
            {
                ((JWWW.DelegateCallbackDictionary)callbackObject).Invoke((ServerErrorType)item.gameServerResponseError, dicResult);
            }

            // The progress dialog is hidden after the delegate returns, and only on success. An
            // error leaves it open for the caller to handle.
            NguiController.instance.HideProgressDialog();
        }
        #endregion

        #region IntegrateGID
        public void RequestIntegrateGID(JWWW.DelegateCallbackDictionary callback, Dictionary<string, object> dic)
        {
            // Sends the caller's dictionary unchanged to /auth/integrate.
            this.Request("/auth/integrate", new JWWW.WWWCallback(ResponseIntegrateGID, callback), dic);
        }

        public void ResponseIntegrateGID(JWWW.WWWItem item, object callbackObject)
        {
            if (!CheckServerError(item))
            {
                ((JWWW.DelegateCallbackDictionary)callbackObject).Invoke((ServerErrorType)item.gameServerResponseError, null);
                return;
            }

            Dictionary<string, object> dicResult = item.objDownloaded as Dictionary<string, object>;

            item.Unload(true);

            if (callbackObject != null)
            {
                ((JWWW.DelegateCallbackDictionary)callbackObject).Invoke((ServerErrorType)item.gameServerResponseError, dicResult);
            }

            // As with FindGID, the dialog is hidden only after a successful reply, once the
            // delegate has run.
            NguiController.instance.HideProgressDialog();
        }
        #endregion

        #region Detach
        public void RequestDetach(JWWW.DelegateCallbackDictionary callback, Dictionary<string, object> dic)
        {
            // Sends the caller's dictionary unchanged to /auth/detach.
            this.Request("/auth/detach", new JWWW.WWWCallback(ResponseDetach, callback), dic);
        }

        public void ResponseDetach(JWWW.WWWItem item, object callbackObject)
        {
            if (!CheckServerError(item))
            {
                ((JWWW.DelegateCallbackDictionary)callbackObject).Invoke((ServerErrorType)item.gameServerResponseError, null);
                return;
            }

            Dictionary<string, object> dicResult = item.objDownloaded as Dictionary<string, object>;

            item.Unload(true);

            if (callbackObject != null)
            {
                ((JWWW.DelegateCallbackDictionary)callbackObject).Invoke((ServerErrorType)item.gameServerResponseError, dicResult);
            }

            // The dialog is hidden on success only, after the delegate runs.
            NguiController.instance.HideProgressDialog();
        }
        #endregion

        #region AuthMigrate
        public void RequestAuthMigrate(JWWW.DelegateCallbackDictionary callback, Dictionary<string, object> dic)
        {
            // Sends the caller's dictionary unchanged to /auth/migrate.
            this.Request("/auth/migrate", new JWWW.WWWCallback(ResponseAuthMigrate, callback), dic);
        }

        public void ResponseAuthMigrate(JWWW.WWWItem item, object callbackObject)
        {
            if (!CheckServerError(item))
            {
                ((JWWW.DelegateCallbackDictionary)callbackObject).Invoke((ServerErrorType)item.gameServerResponseError, null);
                return;
            }

            Dictionary<string, object> dicResult = item.objDownloaded as Dictionary<string, object>;

            item.Unload(true);

            if (callbackObject != null)
            {
                ((JWWW.DelegateCallbackDictionary)callbackObject).Invoke((ServerErrorType)item.gameServerResponseError, dicResult);
            }

            // The dialog is hidden on success only, after the delegate runs.
            NguiController.instance.HideProgressDialog();
        }
        #endregion

        #region GetAccountLinkedReward
        public void RequestAccountLinkedReward(JWWW.DelegateCallback<bool> callbackFunction, Dictionary<string, object> dic)
        {
            // The caller gets only a bool. The reward response body is never parsed or passed on.
            this.Request("/auth/get_integration_reward", new JWWW.WWWCallback(ResponseAccountLinkedReward, callbackFunction), dic);
        }

        private void ResponseAccountLinkedReward(JWWW.WWWItem item, object callbackFunction)
        {
            // A server error reports false, and the progress dialog stays open.
            if (!CheckServerError(item))
            {
                if (callbackFunction != null)
                {
                    ((JWWW.DelegateCallback<bool>)callbackFunction).Invoke(false);
                }
                return;
            }

            item.Unload(true);

            // On success the dialog is hidden before the delegate receives true, unlike the
            // account endpoints above, which hide it afterwards.
            NguiController.instance.HideProgressDialog();

            if (callbackFunction != null)
            {
                ((JWWW.DelegateCallback<bool>)callbackFunction).Invoke(true);
            }
        }
        #endregion

        #region AccountLinked for NPA
        public void RequestAccountLinked(JWWW.DelegateCallback<bool> callbackFunction, Dictionary<string, object> dic)
        {
            // Sends the caller's dictionary unchanged and reports the outcome as a bool through
            // ResponseAccountLinked.
            this.Request("/auth/npaintegration", new JWWW.WWWCallback(ResponseAccountLinked, callbackFunction), dic);
        }

        private void ResponseAccountLinked(JWWW.WWWItem item, object callbackFunction)
        {
            if (!CheckServerError(item))
            {
                if (callbackFunction != null)
                {
                    ((JWWW.DelegateCallback<bool>)callbackFunction).Invoke(true);
                }
                return;
            }

            item.Unload(true);

            if (callbackFunction != null)
            {
                ((JWWW.DelegateCallback<bool>)callbackFunction).Invoke(false);
            }
        }
        #endregion

        #region ResourceInfo
        public void RequestResourceInfo(JWWW.DelegateCallbackDictionary callback, Dictionary<string, object> dic)
        {
            // Sends the caller's dictionary unchanged to /pkginfo. The parsed reply reaches the
            // delegate, and this handler does not touch the progress dialog.
            this.Request("/pkginfo", new JWWW.WWWCallback(ResponseResourceInfo, callback), dic);
        }

        public void ResponseResourceInfo(JWWW.WWWItem item, object callbackObject)
        {

            if (!CheckServerError(item))
            {
                ((JWWW.DelegateCallbackDictionary)callbackObject).Invoke((ServerErrorType)item.gameServerResponseError, null);
                return;
            }

            Dictionary<string, object> dicResult = item.objDownloaded as Dictionary<string, object>;


            item.Unload(true);

            if (callbackObject != null)
            {
                ((JWWW.DelegateCallbackDictionary)callbackObject).Invoke((ServerErrorType)item.gameServerResponseError, dicResult);
            }
        }
        #endregion

        #region [Winning Streak]

        #region [Winning Streak - Read]
        /// <summary>
        /// A value of -1 omits an id. For example, (prevUserId -1, userId 77, revive false) sends
        /// only target_uid 77 and nvr true, while a revive adds "revive": true. The "nvr" flag is
        /// sent on every call.
        /// </summary>
        public void RequestMatchingRead(JWWW.DelegateCallbackObjectData callbackFunction, long prevUserId, long userId, bool isMatchingAfterRevive)
        {
            Dictionary<string, object> dicData = new Dictionary<string, object>();

            if (userId != -1)
                dicData.Add("target_uid", userId);

            if (prevUserId != -1)
                dicData.Add("prev_uid", prevUserId);

            if (isMatchingAfterRevive)
                dicData.Add("revive", true);

            dicData.Add("nvr", true);

            // Matching is deferred behind the action-log sync, and it uses the object-data temp
            // callback field rather than the dictionary one.
            if (isActionLog)
            {
                tempProtocalName = @"/game/winning_streak/matching";
                tempCallbackObjectData = callbackFunction;
                tempDicData = dicData;
                this.SyncActionLogData(ResponseActionLogSync, true, false);
                return;
            }

            this.Request(@"/game/winning_streak/matching",
                new JWWW.WWWCallback(ResponseMatchingRead, callbackFunction), dicData);
        }

        public void ResponseMatchingRead(JWWW.WWWItem item, object playerDataObj)
        {
            // The error path invokes the delegate with the error code and a null result.
            if (!CheckServerError(item))
            {
                ((JWWW.DelegateCallbackObjectData)playerDataObj).Invoke((ServerErrorType)item.gameServerResponseError, null);
                return;
            }

            Dictionary<string, object> dicResult = item.objDownloaded as Dictionary<string, object>;

            item.Unload(true);

            ((JWWW.DelegateCallbackObjectData)playerDataObj).Invoke((ServerErrorType)item.gameServerResponseError, dicResult);
            // The dialog is hidden after the delegate runs, on success only.
            NguiController.instance.HideProgressDialog();
        }

        //=========[[[원수갚기]]]

        //원수갚기 매칭 요청
        public void RequestRevengeMatchingRead(JWWW.DelegateCallbackObjectData callbackFunction, int battleLogId)
        {
            // Unlike RequestRevengeStart, this goes straight to Request without checking
            // isActionLog.
            Dictionary<string, object> dicData = new Dictionary<string, object>();

            dicData.Add("battle_id", battleLogId);

            this.Request(@"/game/revenge/matching",
                new JWWW.WWWCallback(ResponseRevengeMatching, callbackFunction), dicData);
        }

        //원수갚기 매칭 응답
        public void ResponseRevengeMatching(JWWW.WWWItem item, object playerDataObj)
        {
            // On error, the delegate gets the error code and null, and the dialog is left as it
            // is.
            if (!CheckServerError(item))
            {
                ((JWWW.DelegateCallbackObjectData)playerDataObj).Invoke((ServerErrorType)item.gameServerResponseError, null);
                return;
            }

            Dictionary<string, object> dicResult = item.objDownloaded as Dictionary<string, object>;
            // The result is taken before unload, passed to the delegate, and only then is the
            // dialog hidden.
            item.Unload(true);
            ((JWWW.DelegateCallbackObjectData)playerDataObj).Invoke((ServerErrorType)item.gameServerResponseError, dicResult);

            NguiController.instance.HideProgressDialog();
        }

        //원수갚기 진입 요청
        public void RequestRevengeStart(JWWW.DelegateCallbackObjectData callbackFunction, int battleLogId)
        {
            // Sends the battle log id as "battle_id", the same key that revenge matching uses.
            Dictionary<string, object> dicData = new Dictionary<string, object>();

            dicData.Add("battle_id", battleLogId);

            // Entering a revenge battle is deferred behind the action-log sync when isActionLog is
            // set.
            if (isActionLog)
            {
                tempProtocalName = @"/game/revenge/start";
                tempCallbackObjectData = callbackFunction;
                tempDicData = dicData;
                this.SyncActionLogData(ResponseActionLogSync, true, false);
                return;
            }

            this.Request(@"/game/revenge/start",
                new JWWW.WWWCallback(ResponseRevengeStart, callbackFunction), dicData);
        }

        //원수갚기 진입 응답
        public void ResponseRevengeStart(JWWW.WWWItem item, object playerDataObj)
        {
            // On error, the delegate gets the error code and null, and the dialog stays open.
            if (!CheckServerError(item))
            {
                ((JWWW.DelegateCallbackObjectData)playerDataObj).Invoke((ServerErrorType)item.gameServerResponseError, null);
                return;
            }

            Dictionary<string, object> dicResult = item.objDownloaded as Dictionary<string, object>;
            item.Unload(true);
            ((JWWW.DelegateCallbackObjectData)playerDataObj).Invoke((ServerErrorType)item.gameServerResponseError, dicResult);

            NguiController.instance.HideProgressDialog();
        }
        #endregion

        #region [Winning Streak - ReadAll]
        /// <summary>
        /// Requests every field for the local player by sending their own userId as target_uid.
        /// </summary>
        public void RequestReadAll(JWWW.DelegateCallbackDictionary callbackFunction)
        {
            Dictionary<string, object> dicData = new Dictionary<string, object>();
            dicData.Add("target_uid", Controller.Main.instance.myPlayerDataManager.userId);

            // Read-all is deferred behind the action-log sync when isActionLog is set.
            if (isActionLog)
            {
                tempProtocalName = @"/game/readall";
                tempCallbackDictionary = callbackFunction;
                tempDicData = dicData;
                this.SyncActionLogData(ResponseActionLogSync, true, false);
                return;
            }

            this.Request(@"/game/readall", new JWWW.WWWCallback(ResponseReadAll, callbackFunction), dicData);
        }

        public void ResponseReadAll(JWWW.WWWItem item, object callbackFunction)
        {
            if (!CheckServerError(item))
            {
                ((JWWW.DelegateCallbackDictionary)callbackFunction).Invoke((ServerErrorType)item.gameServerResponseError, null);
                return;
            }

            Dictionary<string, object> dicResult = item.objDownloaded as Dictionary<string, object>;

            item.Unload(true);
            
            // When the reply carries "ts", the client's server-time estimate is updated before the
            // delegate sees the data, so the callback already works with the fresh server time.
            if (dicResult.ContainsKey("ts"))
            {
                long ts = dicResult.GetLong("ts");
                JWWW.instance.serverTimestamp.SetServerTimestamp(ts);
            }

            if (callbackFunction != null)
            {
                ((JWWW.DelegateCallbackDictionary)callbackFunction).Invoke((ServerErrorType)item.gameServerResponseError, dicResult);
            }
        }
        #endregion

        #region [Winning Streak - PartialRead]
        /// <summary>
        /// Requests only the named fields for the local player. The list is sent as given under
        /// "fields".
        /// </summary>
        public void RequestPartialRead(JWWW.DelegateCallbackDictionary callbackFunction, List<string> requestingDatas)
        {
            Dictionary<string, object> dicData = new Dictionary<string, object>();
            dicData.Add("target_uid", Controller.Main.instance.myPlayerDataManager.userId);
            dicData.Add("fields", requestingDatas);

            // Partial reads are deferred behind the action-log sync when isActionLog is set.
            if (isActionLog)
            {
                tempProtocalName = @"/game/partialread";
                tempCallbackDictionary = callbackFunction;
                tempDicData = dicData;
                this.SyncActionLogData(ResponseActionLogSync, true, false);
                return;
            }

            this.Request(@"/game/partialread", new JWWW.WWWCallback(ResponsePartialRead, callbackFunction), dicData);
        }

        public void ResponsePartialRead(JWWW.WWWItem item, object callbackFunction)
        {
            // On error, the delegate gets the error code and null, and the dialog is not hidden.
            if (!CheckServerError(item))
            {
                ((JWWW.DelegateCallbackDictionary)callbackFunction).Invoke((ServerErrorType)item.gameServerResponseError, null);
                return;
            }

            Dictionary<string, object> dicResult = item.objDownloaded as Dictionary<string, object>;

            item.Unload(true);

            if (callbackFunction != null)
            {
                ((JWWW.DelegateCallbackDictionary)callbackFunction).Invoke((ServerErrorType)item.gameServerResponseError, dicResult);
            }

            // The dialog is hidden after the delegate runs, on success only. ResponseReadAll, by
            // contrast, leaves the dialog alone.
            NguiController.instance.HideProgressDialog();
        }
        #endregion

        #endregion
	}
}
