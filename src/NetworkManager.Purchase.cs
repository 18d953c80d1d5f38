/*
 * Sends game-server requests for store purchases, events, limited heroes and special offers, gift
 * codes, recommendations, leaderboards, special missions, the server inbox and available time.
 * Most features are a Request/Response pair: the Request method builds a Dictionary payload and
 * calls Request with an endpoint path and a JWWW.WWWCallback that pairs the response handler with
 * the caller's delegate. The handler usually runs CheckServerError, reads objDownloaded, calls
 * Unload, passes the server error code and a result to the delegate, then hides the progress
 * dialog. When isActionLog is set, several requests instead store their path, callback and payload
 * in shared temp fields and start SyncActionLogData, which completes through
 * ResponseActionLogSync.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Singleton Class
/// 
/// Network manager
/// Handle to Communicat with Server and Local data process
/// </summary>
public partial class NetworkManager : MonoBehaviour
{
    #region Store
    /// <summary>
    /// Builds the fields shared by the store purchase requests; each store method then adds its own
    /// proof fields to the returned dictionary. Keys are sent exactly as written, so event_id stays
    /// snake_case while the others are camelCase. A null tid or eventId is still stored as a key
    /// with a null value, unlike RequestPurchaseResource, which leaves event_id out when it is
    /// null. isTest passes through unchanged and defaults to false in every caller.
    /// </summary>
    public Dictionary<string, object> GetPurchaseDicData(string packageName, int productId, string service, string tid, string eventId, bool isTest)
    {
        return new Dictionary<string, object>()
        {
            {"packageName", packageName}
            , {"productId", productId}
            , {"service", service}
            , {"tid", tid}
            , {"event_id", eventId}
            , {"isTest", isTest}
        };
    }

    /// <summary>
    /// Sends a Google purchase to the server with token, signature and signedData on top of the
    /// common fields. All five store methods route their response to ResponsePurchase, so the
    /// callback receives only an error code and a bool, never the response body.
    /// </summary>
    public void RequestPurchaseGoogle(bool specialOffer, string packageName, int productId, string service, string tid, string token, string signature, string signedData, string eventId, JWWW.DelegateCallbackObjectData callback = null, bool isTest = false)
    {
        Dictionary<string, object> dicData = GetPurchaseDicData(packageName, productId, service, tid, eventId, isTest);
        // Dictionary.Add throws ArgumentException on a repeated key, so any new store-specific
        // field must not reuse a key already set by GetPurchaseDicData.
        dicData.Add("token", token);
        dicData.Add("signature", signature);
        dicData.Add("signedData", signedData);

        // true selects /special_offer/purchase/gem and false selects /shop/purchase/gem. The
        // payload and response handler are the same either way, so only the server route differs.
        if (specialOffer == true)
        {
            Request("/special_offer/purchase/gem", new JWWW.WWWCallback(ResponsePurchase, callback), dicData, true);
        }
        else
        {
            Request("/shop/purchase/gem", new JWWW.WWWCallback(ResponsePurchase, callback), dicData, true);
        }
    }

    /// <summary>
    /// Follows the same flow as RequestPurchaseGoogle but uses txid and signdata as proof. The key
    /// is spelled signdata in lower case, unlike signedData in the Google and NStore requests, and
    /// Dictionary keys are case-sensitive.
    /// </summary>
    public void RequestPurchaseTStore(bool specialOffer, string packageName, int productId, string service, string tid, string txid, string eventId, string signdata, JWWW.DelegateCallbackObjectData callback = null, bool isTest = false)
    {
        Dictionary<string, object> dicData = GetPurchaseDicData(packageName, productId, service, tid, eventId, isTest);
        dicData.Add("txid", txid);
        dicData.Add("signdata", signdata);
        if (specialOffer == true)
        {
            Request("/special_offer/purchase/gem", new JWWW.WWWCallback(ResponsePurchase, callback), dicData, true);
        }
        else
        {
            Request("/shop/purchase/gem", new JWWW.WWWCallback(ResponsePurchase, callback), dicData, true);
        }
    }

    /// <summary>
    /// Sends signature and signedData like the Google request, but without a token.
    /// </summary>
    public void RequestPurchaseNStore(bool specialOffer, string packageName, int productId, string service, string tid, string eventId, string signature, string signedData, JWWW.DelegateCallbackObjectData callback = null, bool isTest = false)
    {
        Dictionary<string, object> dicData = GetPurchaseDicData(packageName, productId, service, tid, eventId, isTest);
        dicData.Add("signature", signature);
        dicData.Add("signedData", signedData);
        if (specialOffer == true)
        {
            Request("/special_offer/purchase/gem", new JWWW.WWWCallback(ResponsePurchase, callback), dicData, true);
        }
        else
        {
            Request("/shop/purchase/gem", new JWWW.WWWCallback(ResponsePurchase, callback), dicData, true);
        }
    }

    /// <summary>
    /// Adds a single receiptData field to the common ones and reaches the same two endpoints and
    /// ResponsePurchase as the other store methods.
    /// </summary>
    public void RequestPurchaseApple(bool specialOffer, string packageName, int productId, string service, string tid, string receiptData, string eventId, JWWW.DelegateCallbackObjectData callback = null, bool isTest = false)
    {
        Dictionary<string, object> dicData = GetPurchaseDicData(packageName, productId, service, tid, eventId, isTest);
        dicData.Add("receiptData", receiptData);
        if (specialOffer == true)
        {
            Request("/special_offer/purchase/gem", new JWWW.WWWCallback(ResponsePurchase, callback), dicData, true);
        }
        else
        {
            Request("/shop/purchase/gem", new JWWW.WWWCallback(ResponsePurchase, callback), dicData, true);
        }
    }

    /// <summary>
    /// Builds exactly the same payload as RequestPurchaseApple, so only the caller's choice of
    /// method tells the two apart here.
    /// </summary>
    public void RequestPurchaseFacebook(bool specialOffer, string packageName, int productId, string service, string tid, string receiptData, string eventId, JWWW.DelegateCallbackObjectData callback = null, bool isTest = false)
    {
        Dictionary<string, object> dicData = GetPurchaseDicData(packageName, productId, service, tid, eventId, isTest);
        dicData.Add("receiptData", receiptData);
        if (specialOffer == true)
        {
            Request("/special_offer/purchase/gem", new JWWW.WWWCallback(ResponsePurchase, callback), dicData, true);
        }
        else
        {
            Request("/shop/purchase/gem", new JWWW.WWWCallback(ResponsePurchase, callback), dicData, true);
        }
    }

    /// <summary>
    /// Sends only the transaction id to /shop/purchase/cancel. There is no action-log branch, so
    /// the request goes out at once.
    /// </summary>
    public void RequestCancelPurchase(string tid, JWWW.DelegateCallbackObjectData callback)
    {
        Dictionary<string, object> dicData = new Dictionary<string, object>();
        dicData.Add("tid", tid);

        Request("/shop/purchase/cancel", new JWWW.WWWCallback(ResponseCancelPurchase, callback), dicData, true);
    }

    public void ResponseCancelPurchase(JWWW.WWWItem item, object callbackObject)
    {
        // The delegate receives true on both this error branch and the success branch below, so a
        // caller must tell them apart by the ServerErrorType argument, not the bool. This branch
        // returns before HideProgressDialog is reached.
        if (CheckServerError(item) == false)
        {
            if (callbackObject != null)
            {
                ((JWWW.DelegateCallbackObjectData)callbackObject)((ServerErrorType)item.gameServerResponseError, true);
            }
            return;
        }

        // Release downloaded data
        item.Unload();

        if (callbackObject != null)
        {
            ((JWWW.DelegateCallbackObjectData)callbackObject)((ServerErrorType)item.gameServerResponseError, true);
        }

        NguiController.instance.HideProgressDialog();
    }

    /// <summary>
    /// Shared handler for the five store purchase requests. On a server error it gives the delegate
    /// false and returns early. On success it may update the player's summon base time from the
    /// body, then calls the delegate with true.
    /// </summary>
    public void ResponsePurchase(JWWW.WWWItem item, object callbackObject)
    {
        if (CheckServerError(item) == false)
        {
            if (callbackObject != null)
            {
                ((JWWW.DelegateCallbackObjectData)callbackObject)((ServerErrorType)item.gameServerResponseError, false);
            }
            return;
        }

        // The body is read before Unload below, and ContainsKey runs on the result of the as-cast,
        // so this handler expects the response body to be a dictionary.
        Dictionary<string, object> dicData = item.objDownloaded as Dictionary<string, object>;
        if (dicData.ContainsKey("normal_summon_basetime")) // 보석 구매후 일반 장비 소환 무료횟수가 업데이트 될 경우 시간 정보 갱신
        {
            // GetLong is called on the dictionary with instance syntax, so it is an extension
            // method; its long result is written to heroData.summonBaseTime.
            long summonBaseTime = dicData.GetLong("normal_summon_basetime");
            Player.PlayerData playerData = Main.instance.myPlayerDataManager.playerData;
            // If player data is not loaded yet, the new base time is dropped instead of being
            // stored.
            if (playerData != null)
            {
                playerData.heroData.summonBaseTime = summonBaseTime;
            }
        }

        // Release downloaded data
        item.Unload();

        // true tells the caller the purchase succeeded; the error branch above sends false.
        if (callbackObject != null)
        {
            ((JWWW.DelegateCallbackObjectData)callbackObject)((ServerErrorType)item.gameServerResponseError, true);
        }

        NguiController.instance.HideProgressDialog();
    }

    /// <summary>
    /// productId is a string here, unlike the int used by the store purchase requests. event_id is
    /// added only when eventId is non-null, so in that case the server gets no key at all rather
    /// than a null value.
    /// </summary>
    public void RequestPurchaseResource(string productId, JWWW.DelegateCallbackObjectData callbackFunction, string eventId = null)
    {
        Dictionary<string, object> dicData = new Dictionary<string, object>();
        dicData.Add("productId", productId);
        if (eventId != null)
            dicData.Add("event_id", eventId);

        // With action logging on, the request is not sent from this method. The path, callback and
        // payload are written to fields shared across the class, and SyncActionLogData is started
        // with ResponseActionLogSync as its completion handler. Each call overwrites those fields,
        // so they hold only the latest request's values.
        if (isActionLog)
        {
            //Before Request, ActionLog Server Sync
            tempProtocalName = "/shop/purchase/resource";
            tempCallbackObjectData = callbackFunction;
            tempDicData = dicData;

            Main.instance.myPlayerDataManager.SyncActionLogData(delegate (object arg1, object arg2)
            {
                ResponseActionLogSync(arg1, arg2);
            });
        }
        else
        {
            // Without action logging the request goes out directly and is handled by
            // ResponsePurchaseResource.
            Request("/shop/purchase/resource", new JWWW.WWWCallback(ResponsePurchaseResource, callbackFunction), dicData, true);
        }
    }



    /// <summary>
    /// Same shape as ResponsePurchase without the summon update: the delegate gets false plus the
    /// error code on failure, true on success, and the body is never passed on.
    /// </summary>
    public void ResponsePurchaseResource(JWWW.WWWItem item, object callbackObject)
    {
        if (CheckServerError(item) == false)
        {
            if (callbackObject != null)
            {
                ((JWWW.DelegateCallbackObjectData)callbackObject)((ServerErrorType)item.gameServerResponseError, false);
            }
            return;
        }

        // Release downloaded data
        item.Unload();

        if (callbackObject != null)
        {
            ((JWWW.DelegateCallbackObjectData)callbackObject)((ServerErrorType)item.gameServerResponseError, true);
        }
        NguiController.instance.HideProgressDialog();
    }



    /// <summary>
    /// Mirrors RequestPurchaseResource for the shield endpoint, with the same action-log branch but
    /// no optional event id.
    /// </summary>
    public void RequestPurchaseShield(string productId, JWWW.DelegateCallbackObjectData callbackFunction)
    {
        Dictionary<string, object> dicData = new Dictionary<string, object>();
        dicData.Add("productId", productId);

        if (isActionLog)
        {
            //Before Request, ActionLog Server Sync
            tempProtocalName = "/shop/purchase/shield";
            tempCallbackObjectData = callbackFunction;
            tempDicData = dicData;

            Main.instance.myPlayerDataManager.SyncActionLogData(delegate (object arg1, object arg2)
            {
                ResponseActionLogSync(arg1, arg2);
            });
        }
        else
        {
            Request("/shop/purchase/shield", new JWWW.WWWCallback(ResponsePurchaseShield, callbackFunction), dicData, true);
        }
   }

    /// <summary>
    /// Behaves the same as ResponsePurchaseResource; only the endpoint that leads here differs.
    /// </summary>
    public void ResponsePurchaseShield(JWWW.WWWItem item, object callbackObject)
    {
        if (CheckServerError(item) == false)
        {
            if (callbackObject != null)
            {
                ((JWWW.DelegateCallbackObjectData)callbackObject)((ServerErrorType)item.gameServerResponseError, false);
            }
            return;
        }

        // Release downloaded data
        item.Unload();

        if (callbackObject != null)
        {
            ((JWWW.DelegateCallbackObjectData)callbackObject)((ServerErrorType)item.gameServerResponseError, true);
        }
        NguiController.instance.HideProgressDialog();
    }
    #endregion

    #region Events
    /// <summary>
    /// Sends an empty dictionary rather than null. The event data comes back through the response
    /// dictionary handed to the callback.
    /// </summary>
    public void RequestEventCheck(JWWW.DelegateCallbackObjectData callbackFunction)
    {
        Dictionary<string, object> dicData = new Dictionary<string, object>();

        Request("/game/events", new JWWW.WWWCallback(ResponseEventCheck, callbackFunction), dicData, true);
    }

    public void ResponseEventCheck(JWWW.WWWItem item, object callbackObject)
    {
        if (CheckServerError(item) == false)
        {
            if (callbackObject != null)
            {
                ((JWWW.DelegateCallbackObjectData)callbackObject)((ServerErrorType)item.gameServerResponseError, null);
            }
            return;
        }

        // Unlike the purchase handlers, this one passes the response dictionary itself as the
        // second delegate argument, or null on error, so the caller reads the event data from it.
        Dictionary<string, object> dicData = item.objDownloaded as Dictionary<string, object>;

        // Release downloaded data
        item.Unload();

        if (callbackObject != null)
        {
            ((JWWW.DelegateCallbackObjectData)callbackObject)((ServerErrorType)item.gameServerResponseError, dicData);
        }
        NguiController.instance.HideProgressDialog();
    }

    /// <summary>
    /// Same pattern as RequestEventCheck, against the /game/events/count endpoint.
    /// </summary>
    public void RequestCheckCountableEvent(JWWW.DelegateCallbackObjectData callbackFunction)
    {
        Dictionary<string, object> dicData = new Dictionary<string, object>();

        Request("/game/events/count", new JWWW.WWWCallback(ResponseCheckCountableEvent, callbackFunction), dicData, true);
    }

    public void ResponseCheckCountableEvent(JWWW.WWWItem item, object callbackObject)
    {
        // On a server error the delegate is invoked without the null check used further down, so
        // this request needs a non-null callback.
        if (CheckServerError(item) == false)
        {
            ((JWWW.DelegateCallbackObjectData)callbackObject)((ServerErrorType)item.gameServerResponseError, null);
            return;
        }

        Dictionary<string, object> dicData = item.objDownloaded as Dictionary<string, object>;

        // Release downloaded data
        item.Unload();

        if (callbackObject != null)
        {
            ((JWWW.DelegateCallbackObjectData)callbackObject)((ServerErrorType)item.gameServerResponseError, dicData);
        }

        NguiController.instance.HideProgressDialog();
    }
    #endregion

    #region Limited Hero, Package
    /// <summary>
    /// Buys the limited hero tied to the given event id; the response dictionary is forwarded to
    /// the callback.
    /// </summary>
    public void RequestPurchaseLimitedHero(string eventId, JWWW.DelegateCallbackObjectData callbackFunction)
    {
        Dictionary<string, object> dicData = new Dictionary<string, object>();
        dicData.Add("event_id", eventId);

        Request("/shop/purchase/limited_hero", new JWWW.WWWCallback(ResponsePurchaseLimitedHero, callbackFunction), dicData, true);
    }

    public void ResponsePurchaseLimitedHero(JWWW.WWWItem item, object callbackObject)
    {
        if (CheckServerError(item) == false)
        {

        }

        Dictionary<string, object> dicData = item.objDownloaded as Dictionary<string, object>;

        // Release downloaded data
        item.Unload();

        if (callbackObject != null)
        {
            ((JWWW.DelegateCallbackObjectData)callbackObject)((ServerErrorType)item.gameServerResponseError, dicData);
        }
        NguiController.instance.HideProgressDialog();
    }

    public void RequestSpecialOfferRegister(string eventId, JWWW.DelegateCallbackObjectData callbackFunction)
    {
        Dictionary<string, object> dicData = new Dictionary<string, object>();
        dicData.Add("event_id", eventId);

        Request("/special_offer/register", new JWWW.WWWCallback(ResponseSpecialOfferRegister, callbackFunction), dicData, true);
    }

    public void ResponseSpecialOfferRegister(JWWW.WWWItem item, object callbackObject)
    {
        // No CheckServerError call is made here. The body and the raw error code reach the
        // callback in every case, so the caller decides how to treat a failure.
        Dictionary<string, object> dicData = item.objDownloaded as Dictionary<string, object>;

        // Release downloaded data
        item.Unload();

        if (callbackObject != null)
        {
            ((JWWW.DelegateCallbackObjectData)callbackObject)((ServerErrorType)item.gameServerResponseError, dicData);
        }
        NguiController.instance.HideProgressDialog();
    }
    #endregion

    #region GiftCode
    public void RequestGiftCodeUse(string giftcode, JWWW.DelegateCallbackObjectData callbackFunction)
    {
        Dictionary<string, object> dicData = new Dictionary<string, object>();
        // The gift code is sent under the key couponId.
        dicData.Add("couponId", giftcode);

        Request("/coupon/use", new JWWW.WWWCallback(ResponseGiftCodeUse, callbackFunction), dicData, true);
    }

    public void ResponseGiftCodeUse(JWWW.WWWItem item, object callbackObject)
    {
        Dictionary<string, object> returnData = null;

        // The callback always receives a dictionary with an errorcode entry. On failure it is a
        // fresh dictionary holding only the server code, for example {errorcode: 3} for a code of
        // 3. On success it is the response body with errorcode set to 0. The entry stores the raw
        // int from item, not the ServerErrorType cast used for the first argument.
        if (CheckServerError(item) == false)
        {
            returnData = new Dictionary<string, object>();
            returnData.Add("errorcode", item.gameServerResponseError);

            if (callbackObject != null)
            {
                ((JWWW.DelegateCallbackObjectData)callbackObject)((ServerErrorType)item.gameServerResponseError, returnData);
            }
            return;
        }

        returnData = item.objDownloaded as Dictionary<string, object>;
        // The entry is added to the downloaded dictionary itself, before Unload. Add throws
        // ArgumentException if the body already holds an errorcode key.
        returnData.Add("errorcode", 0);

        // Release downloaded data
        item.Unload();

        if (callbackObject != null)
        {
            ((JWWW.DelegateCallbackObjectData)callbackObject)((ServerErrorType)item.gameServerResponseError, returnData);
        }
        NguiController.instance.HideProgressDialog();
    }
    #endregion

    #region InputRecommendation
    /// <summary>
    /// Registers a recommender by nickname. The response uses the same errorcode convention as
    /// ResponseGiftCodeUse, so a caller can test that one key on both paths.
    /// </summary>
    public void RequestInputRecommendation(string nickname, JWWW.DelegateCallbackObjectData callbackFunction)
    {
        Dictionary<string, object> dicData = new Dictionary<string, object>();
        dicData.Add("nickname", nickname);

        Request("/game/recommendation", new JWWW.WWWCallback(ResponseInputRecommendation, callbackFunction), dicData, true);
    }

    public void ResponseInputRecommendation(JWWW.WWWItem item, object callbackObject)
    {
        Dictionary<string, object> returnData = null;

        if (CheckServerError(item) == false)
        {
            returnData = new Dictionary<string, object>();
            returnData.Add("errorcode", item.gameServerResponseError);

            if (callbackObject != null)
            {
                ((JWWW.DelegateCallbackObjectData)callbackObject)((ServerErrorType)item.gameServerResponseError, returnData);
            }
            return;
        }

        returnData = item.objDownloaded as Dictionary<string, object>;
        returnData.Add("errorcode", 0);

        // Release downloaded data
        item.Unload();

        if (callbackObject != null)
        {
            ((JWWW.DelegateCallbackObjectData)callbackObject)((ServerErrorType)item.gameServerResponseError, returnData);
        }
        NguiController.instance.HideProgressDialog();
    }

    public void RequestGetMyRecommendation(JWWW.DelegateCallbackObjectData callbackFunction)
    {
        // Sends null instead of a payload dictionary, since fetching the player's own
        // recommendation needs no fields.
        Request("/game/recommendation/get", new JWWW.WWWCallback(ResponseGetMyRecommendation, callbackFunction), null, true);
    }

    public void ResponseGetMyRecommendation(JWWW.WWWItem item, object callbackObject)
    {
        Dictionary<string, object> returnData = null;

        if (CheckServerError(item) == false)
        {
            returnData = new Dictionary<string, object>();
            returnData.Add("errorcode", item.gameServerResponseError);

            if (callbackObject != null)
            {
                ((JWWW.DelegateCallbackObjectData)callbackObject)((ServerErrorType)item.gameServerResponseError, returnData);
            }
            return;
        }

        // The error branch above adds errorcode, but on success the body is passed on as received
        // with no errorcode key. A caller testing that key must allow for it to be missing.
        returnData = item.objDownloaded as Dictionary<string, object>;

        // Release downloaded data
        item.Unload();

        if (callbackObject != null)
        {
            ((JWWW.DelegateCallbackObjectData)callbackObject)((ServerErrorType)item.gameServerResponseError, returnData);
        }
        NguiController.instance.HideProgressDialog();
    }
    #endregion

    #region Leaderboards
    public void RequestWorldLeaderBoard(JWWW.DelegateCallbackObjectData callbackFunction)
    {
        // The leaderboard requests in this region send no payload, except the local board, which
        // adds a country code, and the guild war contribution request, which adds a guild uid.
        Request("/ranking/trophy", new JWWW.WWWCallback(ResponseWorldLeaderBoard, callbackFunction), null, true);
    }

    public void ResponseWorldLeaderBoard(JWWW.WWWItem item, object callbackFunction)
    {
        // On a server error this handler returns without calling the delegate or hiding the
        // progress dialog, so the caller hears back only on success. The other leaderboard
        // handlers in this region behave the same way, except ResponseGuildWarRankingContribution.
        if (CheckServerError(item) == false)
        {
            return;
        }

        Dictionary<string, object> dicData = item.objDownloaded as Dictionary<string, object>;

        // Release downloaded data
        item.Unload();

        if (callbackFunction != null)
        {
            ((JWWW.DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError, dicData);
        }
        NguiController.instance.HideProgressDialog();
    }

    public void RequestLocalLeaderBoard(JWWW.DelegateCallbackObjectData callbackFunction)
    {
        Dictionary<string, object> dicData = new Dictionary<string, object>();
        // The country code is read straight from the loaded player data, so playerData and its
        // basicData must be non-null before this call, or a NullReferenceException is thrown.
        dicData.Add("country_name", Main.instance.myPlayerDataManager.playerData.basicData.countryCode);

        Request("/ranking/trophy/local", new JWWW.WWWCallback(ResponseLocalLeaderBoard, callbackFunction), dicData, true);
    }

    public void ResponseLocalLeaderBoard(JWWW.WWWItem item, object callbackFunction)
    {
        if (CheckServerError(item) == false)
        {
            return;
        }

        Dictionary<string, object> dicData = item.objDownloaded as Dictionary<string, object>;

        // Release downloaded data
        item.Unload();

        if (callbackFunction != null)
        {
            ((JWWW.DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError, dicData);
        }

        NguiController.instance.HideProgressDialog();
    }

    public void RequestGuildLeaderBoard(JWWW.DelegateCallbackObjectData callbackFunction)
    {
        Request("/ranking/guild", new JWWW.WWWCallback(ResponseGuildLeaderBoard, callbackFunction), null, true);
    }

    public void ResponseGuildLeaderBoard(JWWW.WWWItem item, object callbackFunction)
    {
        if (CheckServerError(item) == false)
        {
            return;
        }

        Dictionary<string, object> dicData = item.objDownloaded as Dictionary<string, object>;

        // Release downloaded data
        item.Unload();

        if (callbackFunction != null)
        {
            ((JWWW.DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError, dicData);
        }
        NguiController.instance.HideProgressDialog();
    }

    public void RequestUserStarLeaderBoard(JWWW.DelegateCallbackObjectData callbackFunction)
    {
        Request("/ranking/star", new JWWW.WWWCallback(ResponseUserStarLeaderBoard, callbackFunction), null, true);
    }

    public void ResponseUserStarLeaderBoard(JWWW.WWWItem item, object callbackFunction)
    {
        if (CheckServerError(item) == false)
        {
            return;
        }

        Dictionary<string, object> dicData = item.objDownloaded as Dictionary<string, object>;

        // Release downloaded data
        item.Unload();

        if (callbackFunction != null)
        {
            ((JWWW.DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError, dicData);
        }
        NguiController.instance.HideProgressDialog();
    }

    public void RequestUserResourceLeaderBoard(JWWW.DelegateCallbackObjectData callbackFunction)
    {
        Request("/ranking/resource", new JWWW.WWWCallback(ResponseUserResourceLeaderBoard, callbackFunction), null, true);
    }

    public void ResponseUserResourceLeaderBoard(JWWW.WWWItem item, object callbackFunction)
    {
        if (CheckServerError(item) == false)
        {
            return;
        }

        Dictionary<string, object> dicData = item.objDownloaded as Dictionary<string, object>;

        // Release downloaded data
        item.Unload();

        if (callbackFunction != null)
        {
            ((JWWW.DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError, dicData);
        }
        NguiController.instance.HideProgressDialog();
    }

    public void RequestHeroLeaderBoard(JWWW.DelegateCallbackObjectData callbackFunction)
    {
        // Only the path and callback are stored on the action-log branch; tempDicData is not
        // assigned, matching the null payload sent on the direct path.
        if (isActionLog)
        {
            //Before Request, ActionLog Server Sync
            tempProtocalName = "/ranking/hero";
            tempCallbackObjectData = callbackFunction;

            Main.instance.myPlayerDataManager.SyncActionLogData(delegate (object arg1, object arg2)
            {
                ResponseActionLogSync(arg1, arg2);
            });
        }
        else
        {
            Request("/ranking/hero", new JWWW.WWWCallback(ResponseHeroLeaderBoard, callbackFunction), null, true);
        }
    }

    public void ResponseHeroLeaderBoard(JWWW.WWWItem item, object callbackFunction)
    {
        if (CheckServerError(item) == false)
        {
            return;
        }

        Dictionary<string, object> dicData = item.objDownloaded as Dictionary<string, object>;

        // Release downloaded data
        item.Unload();

        if (callbackFunction != null)
        {
            ((JWWW.DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError, dicData);
        }
        NguiController.instance.HideProgressDialog();
    }

    public void RequestGuildWarLeaderBoard(JWWW.DelegateCallbackObjectData callbackFunction)
    {
        Request("/guild/war/ranking/guild", new JWWW.WWWCallback(ResponseGuildWarLeaderBoard, callbackFunction), null, true);
    }

    public void ResponseGuildWarLeaderBoard(JWWW.WWWItem item, object callbackFunction)
    {
        if (CheckServerError(item) == false)
        {
            return;
        }

        Dictionary<string, object> dicData = item.objDownloaded as Dictionary<string, object>;

        // Release downloaded data
        item.Unload();

        if (callbackFunction != null)
        {
            ((JWWW.DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError, dicData);
        }
        NguiController.instance.HideProgressDialog();
    }

    public void RequestGuildWarRankingContribution(long guildUid, JWWW.DelegateCallbackObjectData callbackFunction)
    {
        Dictionary<string, object> dicData = new Dictionary<string, object>();
        // The guild is identified by a long uid sent under guild_uid.
        dicData.Add("guild_uid", guildUid);

        Request("/guild/war/ranking/contribution", new JWWW.WWWCallback(ResponseGuildWarRankingContribution, callbackFunction), dicData, true);
    }

    public void ResponseGuildWarRankingContribution(JWWW.WWWItem item, object callbackFunction)
    {
        // Unlike the other leaderboard handlers, the error branch invokes the delegate with null
        // data, and without a null check, so this request requires a callback.
        if (CheckServerError(item) == false)
        {
            ((JWWW.DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError, null);
            return;
        }

        Dictionary<string, object> dicData = item.objDownloaded as Dictionary<string, object>;

        // Release downloaded data
        item.Unload();

        if (callbackFunction != null)
        {
            ((JWWW.DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError, dicData);
        }
        NguiController.instance.HideProgressDialog();
    }
    #endregion

    #region Special Mission
    /// <summary>
    /// The special-mission requests take a DelegateCallbackDictionary rather than
    /// DelegateCallbackObjectData and store it in tempCallbackDictionary on the action-log branch.
    /// The WWWCallback holds it as an object, and the handlers cast it back to the same delegate
    /// type.
    /// </summary>
    public void RequestSpecialMissionStart(string missionId, JWWW.DelegateCallbackDictionary callbackFunction)
    {
        Dictionary<string, object> dicData = new Dictionary<string, object>();
        // The mission id is sent under the short key mid.
        dicData.Add("mid", missionId);

        if (isActionLog)
        {
            //Before Request, ActionLog Server Sync
            tempProtocalName = "/mission/special_mission_start";
            tempCallbackDictionary = callbackFunction;
            tempDicData = dicData;

            Main.instance.myPlayerDataManager.SyncActionLogData(delegate (object arg1, object arg2)
            {
                ResponseActionLogSync(arg1, arg2);
            });
        }
        else
        {
            Request("/mission/special_mission_start", new JWWW.WWWCallback(ResponseSpecialMissionStart, callbackFunction), dicData, true);
        }
    }

    public void ResponseSpecialMissionStart(JWWW.WWWItem item, object callbackFunction)
    {
        // On error the delegate is called with null data and without a null check, so callers must
        // supply one.
        if (CheckServerError(item) == false)
        {
            ((JWWW.DelegateCallbackDictionary)callbackFunction)((ServerErrorType)item.gameServerResponseError, null);
            return;
        }

        Dictionary<string, object> dicData = item.objDownloaded as Dictionary<string, object>;

        // Release downloaded data
        item.Unload();

        if (callbackFunction != null)
        {
            ((JWWW.DelegateCallbackDictionary)callbackFunction)((ServerErrorType)item.gameServerResponseError, dicData);
        }
        NguiController.instance.HideProgressDialog();
    }

    public void RequestGetSpecialMission(JWWW.DelegateCallbackDictionary callbackFunction)
    {
        // An empty dictionary is still created, so tempDicData receives a non-null payload on the
        // action-log branch.
        Dictionary<string, object> dicData = new Dictionary<string, object>();

        if (isActionLog)
        {
            //Before Request, ActionLog Server Sync
            tempProtocalName = "/mission/get_special_mission";
            tempCallbackDictionary = callbackFunction;
            tempDicData = dicData;

            Main.instance.myPlayerDataManager.SyncActionLogData(delegate (object arg1, object arg2)
            {
                ResponseActionLogSync(arg1, arg2);
            });
        }
        else
        {
            Request("/mission/get_special_mission", new JWWW.WWWCallback(ResponseGetSpecialMission, callbackFunction), dicData, true);
        }
    }

    private void ResponseGetSpecialMission(JWWW.WWWItem item, object callbackFunction)
    {
        // Errors return quietly here: no callback is made and the progress dialog is not hidden.
        if (CheckServerError(item) == false)
        {
            return;
        }

        Dictionary<string, object> dicData = item.objDownloaded as Dictionary<string, object>;

        // Release downloaded data
        item.Unload();

        if (callbackFunction != null)
        {
            ((JWWW.DelegateCallbackDictionary)callbackFunction)((ServerErrorType)item.gameServerResponseError, dicData);
        }
        NguiController.instance.HideProgressDialog();
    }
    public void RequestPurchaseSpecialMissionTicket(JWWW.DelegateCallbackDictionary callbackFunction)
    {
        Dictionary<string, object> dicData = new Dictionary<string, object>();

        if (isActionLog)
        {
            //Before Request, ActionLog Server Sync
            tempProtocalName = "/mission/purchase/special_mission_ticket";
            tempCallbackDictionary = callbackFunction;
            tempDicData = dicData;

            Main.instance.myPlayerDataManager.SyncActionLogData(delegate (object arg1, object arg2)
            {
                ResponseActionLogSync(arg1, arg2);
            });
        }
        else
        {
            Request("/mission/purchase/special_mission_ticket", new JWWW.WWWCallback(ResponsePurchaseSpecialMissionTicket, callbackFunction), dicData, true);
        }
    }

    private void ResponsePurchaseSpecialMissionTicket(JWWW.WWWItem item, object callbackFunction)
    {
        if (CheckServerError(item) == false)
        {
            // On error the server message is shown from here through ShowSystemMessageServerError
            // with 5f as its second argument. The callback is not invoked.
            instance.ShowSystemMessageServerError((ServerErrorType)item.gameServerResponseError, 5f);
            return;
        }

        Dictionary<string, object> dicData = item.objDownloaded as Dictionary<string, object>;

        // Release downloaded data
        item.Unload();

        if (callbackFunction != null)
        {
            ((JWWW.DelegateCallbackDictionary)callbackFunction)((ServerErrorType)item.gameServerResponseError, dicData);
        }
        NguiController.instance.HideProgressDialog();
    }
    #endregion

    #region Server Inbox
    public void RequestServerInboxRead(JWWW.DelegateCallbackDictionary callbackFunction)
    {
        // The inbox read sends no payload, so on the action-log branch only the path and the
        // dictionary callback are stored.
        if (isActionLog)
        {
            //Before Request, ActionLog Server Sync
            tempProtocalName = "/game/inboxread";
            tempCallbackDictionary = callbackFunction;

            Main.instance.myPlayerDataManager.SyncActionLogData(delegate (object arg1, object arg2)
            {
                ResponseActionLogSync(arg1, arg2);
            });
        }
        else
        {
            Request("/game/inboxread", new JWWW.WWWCallback(ResponseServerInboxRead, callbackFunction), null, true);
        }
    }

    /// <summary>
    /// HideProgressDialog is not called on either path here, and errors return without invoking the
    /// callback.
    /// </summary>
    private void ResponseServerInboxRead(JWWW.WWWItem item, object callbackFunction)
    {
        if (CheckServerError(item) == false)
        {
            return;
        }

        Dictionary<string, object> dicData = item.objDownloaded as Dictionary<string, object>;

        // Release downloaded data
        item.Unload();

        if (callbackFunction != null)
        {
            ((JWWW.DelegateCallbackDictionary)callbackFunction)((ServerErrorType)item.gameServerResponseError, dicData);
        }
    }

    public void RequestServerInboxGetItem(string inboxId, JWWW.DelegateCallbackObjectData callbackFunction)
    {
        Dictionary<string, object> dicData = new Dictionary<string, object>();
        // The inbox entry to claim is identified by a string sent under inbox_uid.
        dicData.Add("inbox_uid", inboxId);

        if (isActionLog)
        {
            //Before Request, ActionLog Server Sync
            tempProtocalName = "/inbox/get_item";
            tempCallbackObjectData = callbackFunction;
            tempDicData = dicData;

            Main.instance.myPlayerDataManager.SyncActionLogData(delegate (object arg1, object arg2)
            {
                ResponseActionLogSync(arg1, arg2);
            });
        }
        else
        {
            Request("/inbox/get_item", new JWWW.WWWCallback(ResponseServerInboxGetItem, callbackFunction), dicData, true);
        }
    }

    public void ResponseServerInboxGetItem(JWWW.WWWItem item, object callbackFunction)
    {
        // As in ResponseSpecialOfferRegister, no CheckServerError call is made. The callback gets
        // the body and the raw error code and must judge success itself, and the progress dialog
        // is not hidden here.
        Dictionary<string, object> dicData = item.objDownloaded as Dictionary<string, object>;

        // Release downloaded data
        item.Unload();

        if (callbackFunction != null)
        {
            ((JWWW.DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError, dicData);
        }
    }
    #endregion

    /// <summary>
    /// Bypasses Request. The URL is built by hand and sent through SimpleWWW, which receives
    /// separate success and failure handlers instead of a WWWCallback.
    /// </summary>
    public void RequestAvailableTime(AvailableTimeDelegate callback)
    {
        // The caller's delegate is kept in a field because SimpleWWW receives only the two
        // handlers. Another call replaces it, so only the latest caller's delegate is held.
        _availableTimeCallback = callback;

        // The uid goes into the query string; for a uid of 42 the URL is gameServerUrl followed by
        // /auth/availabletime?uid=42.
        string url = JWWW.instance.serverMessage.gameServerUrl + "/auth/availabletime?uid=" + JWWW.instance.uid.ToString();
        JWWW.SimpleWWW(url
            , null
            , DidGetAvailableTime
            , FailedGetAvailableTime
            );
    }
}
