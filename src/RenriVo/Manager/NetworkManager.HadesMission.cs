using UnityEngine;
using RenriVo.AssistantSystem.J;
using System.Collections.Generic;

namespace RenriVo.Manager
{
    public partial class NetworkManager : MonoBehaviour
    {
        /// <summary>
        /// Turns the server's banned-user record into a ChattingUserInfo and hands it to a
        /// DelegateCallback&lt;object&gt;, so the caller receives either that object or null.
        /// </summary>
        public void ResponseGlobalChattingBanUser(WWWItem item, object callbackFunction)
        {
            // On a server error the caller gets null and the method returns before
            // HideProgressDialog, so this path leaves the progress dialog alone.
            if (CheckServerError(item) == false)
            {
                DelegateCallback<object> callback = callbackFunction as DelegateCallback<object>;
                callback(null);
                return;
            }
            Dictionary<string, object> dicData = item.objDownloaded as Dictionary<string, object>;
            // The user's fields sit one level down, under banned_user, rather than at the top of
            // the response; the payload is read out here before the item is unloaded.
            Dictionary<string, object> dicChattingUser = dicData.GetObject("banned_user") as Dictionary<string, object>;
            item.Unload();

            RenriVo.GUI.Windows.GlobalChattingWindow.ChattingUserInfo userInfo = new RenriVo.GUI.Windows.GlobalChattingWindow.ChattingUserInfo();

            // Each field is copied by key with a typed getter: uid and guild_uid as long, level as
            // int, and the nickname and guild fields as strings.
            userInfo.uid = dicChattingUser.GetLong("uid");
            userInfo.nickname = dicChattingUser.GetString("nickname");
            userInfo.level = dicChattingUser.GetInt("level");
            userInfo.guild_uid = dicChattingUser.GetLong("guild_uid");
            userInfo.guild_symbol = dicChattingUser.GetString("guild_symbol");
            userInfo.guild_name = dicChattingUser.GetString("guild_name");

            if (callbackFunction != null)
            {
                DelegateCallback<object> callback = callbackFunction as DelegateCallback<object>;
                callback(userInfo);
            }
            GUI.NguiController.instance.HideProgressDialog();
        }

        /// <summary>
        /// Asks the server to lift the chat ban on the user with this uid; the caller learns only
        /// whether the call succeeded, as a bool.
        /// </summary>
        public void RequestGlobalChattingBanRemove(long uid, DelegateCallback<bool> callbackFunction) 
        {
            Dictionary<string, object> dicData = new Dictionary<string, object>();
            dicData.Add("ban_uid", uid);
            Request("/chat/ban/remove", new WWWCallback(ResponseGlobalChattingBanRemove, callbackFunction), dicData);
        }

        public void ResponseGlobalChattingBanRemove(WWWItem item, object callbackFunction)
        {
            if (CheckServerError(item) == false)
            {
                // Failure is reported as false and success as true; the response body is never
                // parsed, because the callback carries nothing but the outcome.
                DelegateCallback<bool> callback = callbackFunction as DelegateCallback<bool>;
                callback(false);
                return;
            }            
            item.Unload();
            if (callbackFunction != null)
            {
                DelegateCallback<bool> callback = callbackFunction as DelegateCallback<bool>;
                callback(true);
            }
            GUI.NguiController.instance.HideProgressDialog();
        }

        /// <summary>
        /// Posts a message to a global chat channel and sends lastget_ts, the timestamp the caller
        /// last fetched up to. The reply comes back as the message set plus a new timestamp.
        /// </summary>
        public void RequestSendGlobalChattingMsg(int channel, long lastgetTS, string msg, DelegateCallbackDic<object, long> callbackFunction)
        {
            Dictionary<string, object> dicData = new Dictionary<string, object>();
            dicData.Add("channel", channel);
            dicData.Add("lastget_ts", lastgetTS);
            dicData.Add("msg", msg);            

            Request("/chat/global/write", new WWWCallback(ResponseSendGlobalChattingMsg, callbackFunction), dicData);
        }

        public void ResponseSendGlobalChattingMsg(WWWItem item, object callbackFunction)
        {
            // On a server error this handler returns without invoking the callback or hiding the
            // progress dialog, so the caller receives no reply at all for a failed send.
            if (CheckServerError(item) == false)
            {
                return;
            }

            Dictionary<string, object> dicData = item.objDownloaded as Dictionary<string, object>;
            List<object> arrMsgData = dicData.GetObject("msgs") as List<object>;
            // The server's lastget_ts is the same field the request sends, and it is handed back
            // to the caller together with the messages.
            long lastgetTS = dicData.GetLong("lastget_ts");
            item.Unload();

            Dictionary<string, RenriVo.GUI.Windows.GlobalChattingWindow.ChattingUserMsg> msgDic = new Dictionary<string, RenriVo.GUI.Windows.GlobalChattingWindow.ChattingUserMsg>();

            // GetChatMsg fills msgDic from the raw msgs list through the ref parameter; the
            // dictionary is created empty just above so it starts with no entries.
            GetChatMsg(arrMsgData, ref msgDic);

            if (callbackFunction != null)
            {
                DelegateCallbackDic<object, long> callback = callbackFunction as DelegateCallbackDic<object, long>;
                // DelegateCallbackDic delivers two values at once: the parsed message dictionary,
                // boxed as object, and the new timestamp.
                callback(msgDic, lastgetTS);
            }
            GUI.NguiController.instance.HideProgressDialog();
        }

        public void RequestCountryCodeChange(string countryCode, DelegateCallbackObjectData callbackFunction)
        {
            Dictionary<string, object> dicData = new Dictionary<string, object>();
            // The country code is sent under the key CN to /game/change/cn.
            dicData.Add("CN", countryCode);
            Request("/game/change/cn", new WWWCallback(ResponseCountryCodeChange, callbackFunction), dicData);
        }

        void ResponseCountryCodeChange(WWWItem item, object callbackFunction)
        {
            if(CheckServerError(item) == false)
            {
                DelegateCallbackObjectData callback = callbackFunction as DelegateCallbackObjectData;
                // On error the caller gets the server's error code cast to ServerErrorType with
                // null data, so it can tell which failure occurred rather than only that one did.
                callback((ServerErrorType)item.gameServerResponseError, null);
                return;
            }

            Dictionary<string, object> dicData = item.objDownloaded as Dictionary<string, object>;
            item.Unload();
            if (callbackFunction != null)
            {
                DelegateCallbackObjectData callback = callbackFunction as DelegateCallbackObjectData;
                // On success the whole response dictionary is passed through untouched, alongside
                // the error value read from the item.
                callback((ServerErrorType)item.gameServerResponseError, dicData);
            }
            GUI.NguiController.instance.HideProgressDialog();
        }

        //수련모드 매칭
        public void RequestTrainingMatchingRead(DelegateCallbackObjectData callbackFunction, long userId)
        {
            // The payload starts empty and stays empty unless a target is given, so a plain
            // practice start sends no fields.
            Dictionary<string, object> dicData = new Dictionary<string, object>();

            // A userId of -1 means no specific opponent: target_uid is left out of the payload,
            // and any other value is sent as the requested target.
            if(userId != -1)
            {
                dicData.Add("target_uid", userId);
            }

            Request("/game/practice/start", new WWWCallback(ResponseTrainingMatchingRead, callbackFunction), dicData);
        }

        /// <summary>
        /// The parameter name differs from the other handlers, but it holds the same
        /// DelegateCallbackObjectData that RequestTrainingMatchingRead passed in; errors go back
        /// with null data.
        /// </summary>
        public void ResponseTrainingMatchingRead(WWWItem item, object playerDataObj)
        {
            if (CheckServerError(item) == false)
            {
                DelegateCallbackObjectData playerDataCallback = playerDataObj as DelegateCallbackObjectData;
                playerDataCallback((ServerErrorType)item.gameServerResponseError, null);
                return;
            }

            Dictionary<string, object> dicData = item.objDownloaded as Dictionary<string, object>;

            item.Unload();

            DelegateCallbackObjectData PlayerData = playerDataObj as DelegateCallbackObjectData;
            PlayerData((ServerErrorType)item.gameServerResponseError, dicData);
			GUI.NguiController.instance.HideProgressDialog();
        }

        //------------------------------------지옥섬 미션------------------------------------//
        public void RequestHadesMissionDataRead(DelegateCallbackObjectData callbackFunction)
        {
            // With action logging on, the read is not sent here. The endpoint and callback go into
            // the shared temp fields and SyncActionLogData is started with ResponseActionLogSync
            // as its handler, and the method returns.
            if (isActionLog)
            {
                tempProtocalName = "/mission/hades/read";
                tempCallbackObjectData = callbackFunction;
                // Clearing tempDicData keeps a payload left by an earlier stashed call from being
                // carried along with this endpoint, which takes no payload.
                tempDicData = null;
                SyncActionLogData(ResponseActionLogSync, true, false, true);
                return;
            }
            // The direct path sends no payload dictionary, matching the null stashed on the
            // action-log path.
            Request("/mission/hades/read", new WWWCallback(ResponseHadesMissionDataRead, callbackFunction));
        }

        public void ResponseHadesMissionDataRead(WWWItem item, object callbackFunction)
        {
            // A server error ends the handler silently: no callback, no HideProgressDialog.
            if (CheckServerError(item) == false)
            {
                return;
            }

            Dictionary<string, object> dicData = item.objDownloaded as Dictionary<string, object>;

            item.Unload();

            if (callbackFunction != null)
            {
                DelegateCallbackObjectData callback = callbackFunction as DelegateCallbackObjectData;
                callback((ServerErrorType)item.gameServerResponseError, dicData);
            }
            GUI.NguiController.instance.HideProgressDialog();
        }

        public void RequestHadesMissionStartData(DelegateCallbackObjectData callbackFunction)
        {

            // Follows the same action-log pattern as RequestHadesMissionDataRead, but stashes the
            // /mission/hades/get_data endpoint and again clears tempDicData.
            if (isActionLog)
            {
                tempProtocalName = "/mission/hades/get_data";
                tempCallbackObjectData = callbackFunction;
                tempDicData = null;
                SyncActionLogData(ResponseActionLogSync, true, false, true);
                return;
            }
            Request("/mission/hades/get_data", new WWWCallback(ResponseHadesMissionStartData, callbackFunction));
        }

        public void ResponseHadesMissionStartData(WWWItem item, object callbackFunction)
        {
            if (CheckServerError(item) == false)
            {
                return;
            }

            Dictionary<string, object> dicData = item.objDownloaded as Dictionary<string, object>;

            item.Unload();

            if (callbackFunction != null)
            {
                DelegateCallbackObjectData callback = callbackFunction as DelegateCallbackObjectData;
                callback((ServerErrorType)item.gameServerResponseError, dicData);
            }
            GUI.NguiController.instance.HideProgressDialog();
        }

        public void RequestHadesMissionRecentRanking(DelegateCallbackObjectData callbackFunction)
        {
            Dictionary<string, object> dicData = new Dictionary<string, object>();
            // prev set to false asks the shared ranking endpoint for the current ranking;
            // RequestHadesMissionLastRanking sends true to the same endpoint, and the two handlers
            // treat the reply the same way.
            dicData.Add("prev", false);

            Request("/mission/hades/ranking", new WWWCallback(ResponseHadesMissionRecentRanking, callbackFunction), dicData);
        }

        public void ResponseHadesMissionRecentRanking(WWWItem item, object callbackFunction)
        {
            if (CheckServerError(item) == false)
            {
                return;
            }

            Dictionary<string, object> dicData = item.objDownloaded as Dictionary<string, object>;

            item.Unload();

            if (callbackFunction != null)
            {
                DelegateCallbackObjectData callback = callbackFunction as DelegateCallbackObjectData;
                callback((ServerErrorType)item.gameServerResponseError, dicData);
            }
            GUI.NguiController.instance.HideProgressDialog();
        }

        public void RequestHadesMissionLastRanking(DelegateCallbackObjectData callbackFunction)
        {
            Dictionary<string, object> dicData = new Dictionary<string, object>();
            // prev set to true selects the previous ranking from /mission/hades/ranking; this is
            // the only field that separates this call from the recent-ranking one.
            dicData.Add("prev", true);

            Request("/mission/hades/ranking", new WWWCallback(ResponseHadesMissionLastRanking, callbackFunction), dicData);
        }

        public void ResponseHadesMissionLastRanking(WWWItem item, object callbackFunction)
        {
            if (CheckServerError(item) == false)
            {
                return;
            }

            Dictionary<string, object> dicData = item.objDownloaded as Dictionary<string, object>;

            item.Unload();

            if (callbackFunction != null)
            {
                DelegateCallbackObjectData callback = callbackFunction as DelegateCallbackObjectData;
                callback((ServerErrorType)item.gameServerResponseError, dicData);
            }
            GUI.NguiController.instance.HideProgressDialog();
        }

        /// <summary>
        /// The caller builds the whole end-of-mission payload, and the callback is a System.Action
        /// taking the parsed result object rather than a raw dictionary.
        /// </summary>
        public void RequestHadesMissionEnd(System.Action<Controller.MainController.HadesMissionController.HadesMissionResultServerParam> attackResultCallback, Dictionary<string, object> dicData)
        {
            Request("/mission/hades/end", new WWWCallback(ResponseHadesMissionEnd, attackResultCallback), dicData);
        }

        public void ResponseHadesMissionEnd(WWWItem item, object callbackObject)
        {
            if (CheckServerError(item) == false)
            {
                // On a server error the Action is never invoked, so the mission controller
                // receives no result object for a failed end call.
                return;
            }

            // The result object is created before parsing, so a null or partial response still
            // yields an object, with unset fields left at their defaults, for the callback.
            Controller.MainController.HadesMissionController.HadesMissionResultServerParam resultParam = new Controller.MainController.HadesMissionController.HadesMissionResultServerParam();

            Dictionary<string, object> dicData = item.objDownloaded as Dictionary<string, object>;

            item.Unload();



            //parsing//
            if (dicData != null)
            {
                if (dicData.ContainsKey("rewards"))
                {
                    resultParam.rewards = new List<Controller.MainController.AttackController.AttackReward>();
                    Dictionary<string, object> dicResult = dicData.GetObject("rewards") as Dictionary<string, object>;

                    // Rewards are looked up only under the fixed keys 0, 1 and 2, in that order,
                    // and missing keys are skipped. For example, rewards holding keys 0 and 2
                    // gives a two-item list: reward 0, then reward 2.
                    if (dicResult.ContainsKey("0"))
                    {
                        Controller.MainController.AttackController.AttackReward reward0 = ParseAttackReward(dicResult.GetObject("0") as Dictionary<string, object>);

                        resultParam.rewards.Add(reward0);
                    }

                    if (dicResult.ContainsKey("1"))
                    {
                        Controller.MainController.AttackController.AttackReward reward1 = ParseAttackReward(dicResult.GetObject("1") as Dictionary<string, object>);

                        resultParam.rewards.Add(reward1);
                    }

                    if (dicResult.ContainsKey("2"))
                    {
                        Controller.MainController.AttackController.AttackReward reward2 = ParseAttackReward(dicResult.GetObject("2") as Dictionary<string, object>);

                        resultParam.rewards.Add(reward2);
                    }
                }

                //heroEXP//
                if (dicData.ContainsKey("heroes"))
                {
                    // Hero experience is collected into a fresh map from hero id to EXP and
                    // assigned to the result only when the response has a heroes entry.
                    Dictionary<string, int> add_hero_exps = new Dictionary<string, int>();

                    Dictionary<string, object> dicHero = dicData.GetObject("heroes") as Dictionary<string, object>;
                    foreach (KeyValuePair<string, object> pair in dicHero)
                    {
                        string heroId = pair.Key;
                        int heroExp = 0;
                        Dictionary<string, object> heroData = pair.Value as Dictionary<string, object>;
                        // A hero entry without EXP is still recorded, with 0 experience.
                        if (heroData.ContainsKey("EXP"))
                        {
                            heroExp = heroData.GetInt("EXP");
                        }

                        // Empty hero ids are dropped. The ids come from the keys of the source
                        // dictionary, so Add never meets a duplicate here.
                        if (string.IsNullOrEmpty(heroId) == false)
                        {
                            add_hero_exps.Add(heroId, heroExp);
                        }
                    }

                    resultParam.deployedHeroExpList = add_hero_exps;
                }

                // gold, nectar and aether are each set only when present in the response; an
                // absent key leaves that result field at its default value.
                if (dicData.ContainsKey("gold"))
                {
                    resultParam.finalGold = dicData.GetInt("gold");
                }

                if (dicData.ContainsKey("nectar"))
                {
                    resultParam.finalNectar = dicData.GetInt("nectar");
                }

                if (dicData.ContainsKey("aether"))
                {
                    resultParam.finalAether = dicData.GetInt("aether");
                }
            }


            // The stored object is cast back to the exact Action type RequestHadesMissionEnd
            // accepted before the parsed result is delivered.
            if (callbackObject != null)
            {
                System.Action<Controller.MainController.HadesMissionController.HadesMissionResultServerParam> callback = callbackObject as System.Action<Controller.MainController.HadesMissionController.HadesMissionResultServerParam>;
                callback(resultParam);
            }
            GUI.NguiController.instance.HideProgressDialog();
        }


        //-------------------------------------------------길드 타운-------------------------------------------------//
        public void RequestGuildTownGuardianHire(DelegateCallbackDictionary callbackFunction, string shopId, int insufficientStar)
        {
            Dictionary<string, object> dicData = new Dictionary<string, object>();
            // shop_tid names the guardian's shop entry, and exchanged_star carries the
            // insufficientStar argument under a different name.
            dicData.Add("shop_tid", shopId);
            dicData.Add("exchanged_star", insufficientStar);
            Request("/guild/town/guardian/hire", new WWWCallback(ResponseGuildTownGuardianHire, callbackFunction), dicData);
        }

        public void ResponseGuildTownGuardianHire(WWWItem item, object callbackFunction)
        {
            if (CheckServerError(item) == false)
            {
                DelegateCallbackDictionary DelCallback = callbackFunction as DelegateCallbackDictionary;
                // Unlike the Hades handlers, the guild-town handlers report errors to the caller
                // with the error code and null data.
                DelCallback((ServerErrorType)item.gameServerResponseError, null);
                return;
            }

            Dictionary<string, object> dicData = item.objDownloaded as Dictionary<string, object>;
            item.Unload();

            if (callbackFunction != null)
            {
                DelegateCallbackDictionary DelCallback = callbackFunction as DelegateCallbackDictionary;
                DelCallback((ServerErrorType)item.gameServerResponseError, dicData);
            }
            GUI.NguiController.instance.HideProgressDialog();
        }

        public void RequestGuildTownGuardianIncLimitCount(DelegateCallbackDictionary callbackFunction, int increaseCount)
        {
            Dictionary<string, object> dicData = new Dictionary<string, object>();
            // inc_cnt is the only field sent: the amount by which the guardian limit is to be
            // raised.
            dicData.Add("inc_cnt", increaseCount);
            Request("/guild/town/guardian/inc_limit_cnt", new WWWCallback(ResponseGuildTownGuardianIncLimitCount, callbackFunction), dicData);
        }

        public void ResponseGuildTownGuardianIncLimitCount(WWWItem item, object callbackFunction)
        {
            if (CheckServerError(item) == false)
            {
                DelegateCallbackDictionary DelCallback = callbackFunction as DelegateCallbackDictionary;
                DelCallback((ServerErrorType)item.gameServerResponseError, null);
                return;
            }

            Dictionary<string, object> dicData = item.objDownloaded as Dictionary<string, object>;
            item.Unload();

            if (callbackFunction != null)
            {
                DelegateCallbackDictionary DelCallback = callbackFunction as DelegateCallbackDictionary;
                DelCallback((ServerErrorType)item.gameServerResponseError, dicData);
            }
            GUI.NguiController.instance.HideProgressDialog();
        }

        public void RequestGuildTownGuardianPlaceTo(DelegateCallbackDictionary callbackFunction, Dictionary<string, Dictionary<string, string>> guardianPlaceInfo)
        {
            Dictionary<string, object> dicData = new Dictionary<string, object>();
            // The nested string map is placed as a single value under placed_state, so the whole
            // placement layout is sent in one request.
            dicData.Add("placed_state", guardianPlaceInfo);
            Request("/guild/town/guardian/place_to", new WWWCallback(ResponseGuildTownGuardianPlaceTo, callbackFunction), dicData);
        }

        public void ResponseGuildTownGuardianPlaceTo(WWWItem item, object callbackFunction)
        {
            if (CheckServerError(item) == false)
            {
                DelegateCallbackDictionary DelCallback = callbackFunction as DelegateCallbackDictionary;
                DelCallback((ServerErrorType)item.gameServerResponseError, null);
                return;
            }

            Dictionary<string, object> dicData = item.objDownloaded as Dictionary<string, object>;
            item.Unload();

            if (callbackFunction != null)
            {
                DelegateCallbackDictionary DelCallback = callbackFunction as DelegateCallbackDictionary;
                DelCallback((ServerErrorType)item.gameServerResponseError, dicData);
            }
            GUI.NguiController.instance.HideProgressDialog();
        }

        public void RequestGuildTownGuardianLvUpByHero(DelegateCallbackDictionary callbackFunction, Dictionary<string, object> data)
        {
            // The caller's dictionary is sent as the payload unchanged; no fields are added or
            // checked here.
            Request("/guild/town/guardian/lvup_by_hero", new WWWCallback(ResponseGuildTownGuardianLvUpByHero, callbackFunction), data);
        }

        public void ResponseGuildTownGuardianLvUpByHero(WWWItem item, object callbackFunction)
        {
            if (CheckServerError(item) == false)
            {
                DelegateCallbackDictionary DelCallback = callbackFunction as DelegateCallbackDictionary;
                DelCallback((ServerErrorType)item.gameServerResponseError, null);
                return;
            }

            Dictionary<string, object> dicData = item.objDownloaded as Dictionary<string, object>;
            item.Unload();

            if (callbackFunction != null)
            {
                DelegateCallbackDictionary DelCallback = callbackFunction as DelegateCallbackDictionary;
                DelCallback((ServerErrorType)item.gameServerResponseError, dicData);
            }
            GUI.NguiController.instance.HideProgressDialog();
        }

        public void RequestHeroQuestList(DelegateCallbackDictionary callbackFunction)
        {
            // The callback is stashed in tempCallbackDictionary, not tempCallbackObjectData,
            // because the temp callback field used matches the delegate type the request accepts.
            if (isActionLog)
            {
                tempProtocalName = "/mission/get_dispatch_mission";
                tempCallbackDictionary = callbackFunction;
                SyncActionLogData(ResponseActionLogSync, true, false, true);
                return;
            }

            Request("/mission/get_dispatch_mission", new WWWCallback(ResponseHeroQuestList, callbackFunction));
        }

        public void ResponseHeroQuestList(WWWItem item, object callbackFunction)
        {
            if (CheckServerError(item) == false)
            {
                return;
            }

            Dictionary<string, object> dicData = item.objDownloaded as Dictionary<string, object>;

            item.Unload();

            if (callbackFunction != null)
            {
                DelegateCallbackDictionary callback = callbackFunction as DelegateCallbackDictionary;
                callback((ServerErrorType)item.gameServerResponseError, dicData);
            }
            GUI.NguiController.instance.HideProgressDialog();
        }

        public void RequestDispatchHero(DelegateCallbackDictionary callbackFunction, string questId, List<string> heroes)
        {
            Dictionary<string, object> dicData = new Dictionary<string, object>();
            // The quest goes under quest_key and the hero id list under heroes. The payload is
            // built before the isActionLog check so both paths carry it.
            dicData.Add("quest_key", questId);
            dicData.Add("heroes", heroes);

            if (isActionLog)
            {
                // The full payload is stashed with the endpoint and callback, so the deferred
                // dispatch keeps the chosen quest and heroes.
                tempDicData = dicData;
                tempProtocalName = "/hero/dispatch_hero";
                tempCallbackDictionary = callbackFunction;
                SyncActionLogData(ResponseActionLogSync, true, false, true);
                return;
            }

            Request("/hero/dispatch_hero", new WWWCallback(ResponseDispatchHero, callbackFunction), dicData);
        }

        public void ResponseDispatchHero(WWWItem item, object callbackFunction)
        {
            if (CheckServerError(item) == false)
            {
                // A failed dispatch returns silently, like the hero quest list handler, without
                // calling back or hiding the dialog.
                return;
            }

            Dictionary<string, object> dicData = item.objDownloaded as Dictionary<string, object>;

            item.Unload();

            if (callbackFunction != null)
            {
                DelegateCallbackDictionary callback = callbackFunction as DelegateCallbackDictionary;
                callback((ServerErrorType)item.gameServerResponseError, dicData);
            }
            GUI.NguiController.instance.HideProgressDialog();
        }

        //------------------------------------함정 자동 충전 결제------------------------------------//
        public void RequestBuyTrapAutoRefill(string productId, DelegateCallbackDictionary callback)
        {
            Dictionary<string, object> dicData = new Dictionary<string, object>();

            // Only the product id is sent; the payload is built first so the action-log path can
            // stash it in tempDicData.
            dicData.Add("product_id", productId);

            if (isActionLog)
            {
                tempDicData = dicData;
                tempProtocalName = "/bg/purchase/trap_autorefill";
                tempCallbackDictionary = callback;
                SyncActionLogData(ResponseActionLogSync, true, false, true);
                return;
            }
            Request("/bg/purchase/trap_autorefill", new WWWCallback(ResponseBuyTrapAutoRefill, callback), dicData);
        }

        public void ResponseBuyTrapAutoRefill(WWWItem item, object callbackFunction)
        {
            if (CheckServerError(item) == false)
            {
                return;
            }

            Dictionary<string, object> result = item.objDownloaded as Dictionary<string, object>;
            item.Unload();
            if (callbackFunction != null)
            {
                DelegateCallbackDictionary callback = callbackFunction as DelegateCallbackDictionary;
                callback((ServerErrorType)item.gameServerResponseError, result);
            }
            GUI.NguiController.instance.HideProgressDialog();
        }

        public void RequestBuyEventShopProduct(string eventId, DelegateCallbackDictionary callback, int purchaseCount = 1)
        {
            Dictionary<string, object> dicData = new Dictionary<string, object>();

            dicData.Add("event_id", eventId);
            // cnt is added only for a positive purchaseCount. The default of 1 sends cnt=1, while
            // 0 or a negative value leaves cnt out of the payload entirely.
            if (purchaseCount > 0)
            {
                dicData.Add("cnt", purchaseCount);
            }

            if (isActionLog)
            {
                tempDicData = dicData;
                tempProtocalName = "/shop/purchase/event_shop_item";
                tempCallbackDictionary = callback;
                SyncActionLogData(ResponseActionLogSync, true, false, true);
                return;
            }
            Request("/shop/purchase/event_shop_item", new WWWCallback(ResponseBuyEventShopProduct, callback), dicData);
        }

        public void ResponseBuyEventShopProduct(WWWItem item, object callbackFunction)
        {
            if (CheckServerError(item) == false)
            {
                return;
            }

            Dictionary<string, object> result = item.objDownloaded as Dictionary<string, object>;
            item.Unload();
            if (callbackFunction != null)
            {
                DelegateCallbackDictionary callback = callbackFunction as DelegateCallbackDictionary;
                callback((ServerErrorType)item.gameServerResponseError, result);
            }
            GUI.NguiController.instance.HideProgressDialog();
        }

        //매칭 신규
        public void RequestMultiSearch(DelegateCallbackObjectData callbackFunction, bool isNew = true, bool decrease_shield = false, long uid = -1, bool needProgressDialog = true)
        {
            Dictionary<string, object> dicData = new Dictionary<string, object>();

            // is_new and decrease_shield are always sent; target_uid is added only when uid is not
            // the -1 sentinel.
            dicData.Add("is_new", isNew);
            dicData.Add("decrease_shield", decrease_shield);

            if(uid != -1)
            {
                dicData.Add("target_uid", uid);
            }
            
            // The attack search counter goes up only for a new target, and it does so before the
            // isActionLog check, so deferred and direct searches are both counted.
            if(isNew)// 신규타겟
                Controller.Main.instance.myPlayerDataManager.multiSearchAttackSearchCount++;
            
            if (isActionLog)
            {
                tempProtocalName = "/game/multi_search/matching";
                tempCallbackObjectData = callbackFunction;
                tempDicData = dicData;
                SyncActionLogData(ResponseActionLogSync, true, false, true);
                return;
            }
            // needProgressDialog is forwarded only on the direct path; the action-log path stashes
            // no such flag, so that option does not carry over to a deferred search.
            Request("/game/multi_search/matching", new WWWCallback(ResponseMultiSearch, callbackFunction), dicData, needProgressDialog);
        }
    }
}
