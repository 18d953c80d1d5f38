/*
 * Sends guild requests to the game server and turns each reply into data for a caller-supplied
 * callback. Each Request method builds an optional key/value payload, posts it to a /guild path
 * through Request, and names its paired Response method as the handler, carrying the caller's
 * callback along as an object. Each handler checks the server error first, takes the parsed
 * dictionary, unloads the item, extracts one key, calls the callback with the error code and the
 * result, then hides the progress dialog. Create and modify may instead be parked in shared temp
 * fields behind an action-log sync when isActionLog is set.
 */
using UnityEngine;
using System.Collections.Generic;
using RenriVo.AssistantSystem.J;
using RenriVo.GUI.Components;
using RenriVo.GUI;

namespace RenriVo.Manager
{
    public partial class NetworkManager : MonoBehaviour
    {

        #region Recommend Guild

        /// <summary>
        /// 추천 길드 목록을 요청
        /// </summary>
        public void RequestRecommendGuildList(DelegateCallbackObjectData callbackFunction)
        {
            // Sends no payload; ReponseGuildRecommendList receives the reply, and callbackFunction
            // travels inside the WWWCallback until then.
            Request("/guild/recommend", new WWWCallback(ReponseGuildRecommendList, callbackFunction));
        }

        /// <summary>
        /// 길드 목록 요청에 대한 응답 처리
        /// </summary>
        public void ReponseGuildRecommendList(WWWItem item, object callbackFunction)
        {
            // On a server error the callback gets only the error code, and the method returns
            // before Unload and before the progress dialog is hidden below.
            if (CheckServerError(item) == false)
            {
                ((DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError);
                return;
            }
            // The payload is read into a local before Unload, and every later step works from this
            // reference instead of item.
            Dictionary<string, object> dicServerObject = item.objDownloaded as Dictionary<string, object>;

            item.Unload();

            List<object> listGuildRecommendList = null;

            // The raw List<object> is passed on unconverted; if the reply has no guilds key, the
            // callback receives null, not an empty list.
            if (dicServerObject.ContainsKey("guilds") == true)
            {
                listGuildRecommendList = dicServerObject.GetObject("guilds") as List<object>;
            }

            if (callbackFunction != null)
                ((DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError, listGuildRecommendList);

            // HideProgressDialog(false) runs only on the success path and after the callback, so
            // the callback runs while the dialog is still shown.
            GUI.NguiController.instance.HideProgressDialog(false);
        }

        #endregion

        #region Find Guild

        /// <summary>
        /// 길드 이름으로 검색 요청
        /// </summary>
        public void RequestFindGuild(string guildname, DelegateCallbackObjectData callbackFunction)
        {
            Dictionary<string, object> dicSearch = new Dictionary<string, object>();
            // The search text goes under keyword with no trimming or length check here.
            dicSearch.Add("keyword", guildname);

            Request("/guild/find", new WWWCallback(ResponseFindGuild, callbackFunction), dicSearch);
        }

        /// <summary>
        /// 길드 이름으로 검색한 응답 처리
        /// </summary>
        public void ResponseFindGuild(WWWItem item, object callbackFunction)
        {
            if (CheckServerError(item) == false)
            {
                ((DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError);
                return;
            }
            Dictionary<string, object> dicServerObject = item.objDownloaded as Dictionary<string, object>;

            item.Unload();

            // Unlike the recommend handler, this one always hands the callback a list: with no
            // guilds key or a non-list value, it stays empty.
            List<GuildListComponent.GuildListInfo> guildInfoList = new List<GuildListComponent.GuildListInfo>();

            List<object> listGuildList = null;

            if (dicServerObject.ContainsKey("guilds") == true)
            {
                listGuildList = dicServerObject.GetObject("guilds") as List<object>;
            }

            if (listGuildList != null)
            {
                foreach (object obj in listGuildList)
                {
                    // Each element is cast to a dictionary and parsed by
                    // GuildListInfo.DeserializeGuildListInfo; order is kept, so three server
                    // entries give three infos in the same order.
                    Dictionary<string, object> dicGuildList = obj as Dictionary<string, object>;
                    GuildListComponent.GuildListInfo guildInfo = new GuildListComponent.GuildListInfo();
                    guildInfo.DeserializeGuildListInfo(dicGuildList);
                    guildInfoList.Add(guildInfo);
                }
            }

            if (callbackFunction != null)
                ((DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError, guildInfoList);

            GUI.NguiController.instance.HideProgressDialog(false);
        }

        #endregion

        #region Guild info

        /// <summary>
        /// uid값을 이용한 길드 정보 요청
        /// </summary>
        public void RequestGuildInfo(long oid, DelegateCallbackDictionary callbackFunction, bool isMember = true)
        {
            Dictionary<string, object> dicGuildInfo = new Dictionary<string, object>();
            // guild_uid carries the oid argument; is_member defaults to true when the caller omits
            // it.
            dicGuildInfo.Add("guild_uid", oid);
            dicGuildInfo.Add("is_member", isMember);

            Request("/guild/info", new WWWCallback(ReponseGuildInfo, callbackFunction), dicGuildInfo);
        }

        /// <summary>
        /// 길드 정보 요청에 대한 응답을 처리
        /// </summary>
        public void ReponseGuildInfo(WWWItem item, object callbackFunction)
        {
            if (CheckServerError(item) == false)
            {
                ((DelegateCallbackDictionary)callbackFunction)((ServerErrorType)item.gameServerResponseError);
                return;
            }
            Dictionary<string, object> dicServerObject = item.objDownloaded as Dictionary<string, object>;

            item.Unload();

            Dictionary<string, object> dicGuildInfo = null;

            // Only the nested guild dictionary is handed on, through the dictionary-typed
            // callback; it is null if that key is missing.
            if (dicServerObject.ContainsKey("guild") == true)
            {
                dicGuildInfo = dicServerObject.GetObject("guild") as Dictionary<string, object>;
            }

            if (callbackFunction != null)
                ((DelegateCallbackDictionary)callbackFunction)((ServerErrorType)item.gameServerResponseError, dicGuildInfo);

            GUI.NguiController.instance.HideProgressDialog(false);
        }

        #endregion

        #region Guild Create

        /// <summary>
        /// 길드 생성
        /// </summary>
        public void RequestGuildCreate(Dictionary<string, object> guildInfo, DelegateCallbackObjectData callbackFunction)
        {
            // With isActionLog set, the request is not sent here: path, callback and payload are
            // stored in the shared temp fields, and SyncActionLogData is started with
            // ResponseActionLogSync. ReponseGuildCreate is not referenced on this path. Because
            // the temp fields hold one request, another deferred call made before they are used
            // replaces them.
            if (isActionLog)
            {
                tempProtocalName = "/guild/create";
                tempCallbackObjectData = callbackFunction;
                tempDicData = guildInfo;
                SyncActionLogData(ResponseActionLogSync, true, false, true);
            }
            else
            {
                Request("/guild/create", new WWWCallback(ReponseGuildCreate, callbackFunction), guildInfo);
            }
        }

        /// <summary>
        /// 길드 생성에 대한 응답 처리
        /// </summary>
        public void ReponseGuildCreate(WWWItem item, object callbackFunction)
        {
            if (CheckServerError(item) == false)
            {
                ((DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError);
                return;
            }
            Dictionary<string, object> dicServerObject = item.objDownloaded as Dictionary<string, object>;

            item.Unload();

            //길드생성에 성공했기 때문에 보유자원을 까야해서 base정보를 직접 처리해준다.
            if (dicServerObject.ContainsKey("cur_guild_uid") == true)
            {
                // Each of the three fields is written into the local player's basic data only when
                // its key is present, so a missing key leaves the old value in place.
                RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.basicData.guildUid = dicServerObject.GetLong("cur_guild_uid");
            }

            if (dicServerObject.ContainsKey("is_master") == true)
            {
                RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.basicData.isMaster = dicServerObject.GetBool("is_master");
            }

            if (dicServerObject.ContainsKey("joined_time") == true)
            {
                //가입시간값을 추가해준다.
                RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.basicData.joinedTime = dicServerObject.GetLong("joined_time");
            }

            // The callback gets null as data; the new guild state exists only in the player data
            // written above.
            if (callbackFunction != null)
                ((DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError, null);

            GUI.NguiController.instance.HideProgressDialog(false);
        }

        #endregion

        #region Guild Edit

        /// <summary>
        /// 길드 수정 요청
        /// </summary>
        public void RequestGuildEdit(Dictionary<string, object> guildEditInfo, DelegateCallbackObjectData callbackFunction)
        {
            // Same deferral as creation, under /guild/modify, sharing the same temp fields.
            if (isActionLog)
            {
                tempProtocalName = "/guild/modify";
                tempCallbackObjectData = callbackFunction;
                tempDicData = guildEditInfo;
                SyncActionLogData(ResponseActionLogSync, true, false, true);
            }
            else
            {
                Request("/guild/modify", new WWWCallback(ReponseGuildEdit, callbackFunction), guildEditInfo);
            }
        }

        /// <summary>
        /// 길드 수정 요청에 대한 응답 처리
        /// </summary>
        public void ReponseGuildEdit(WWWItem item, object callbackFunction)
        {
            if (CheckServerError(item) == false)
            {
                ((DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError);
                return;
            }
            Dictionary<string, object> dicServerObjectGe = item.objDownloaded as Dictionary<string, object>;

            item.Unload();

            // When updated is present, the guild uid and symbol are copied into both the player's
            // basic data and guildDataManager.myGuildData, keeping the two copies in step; the
            // symbol becomes guildTextureId there.
            if (dicServerObjectGe.ContainsKey("updated"))
            {
                Dictionary<string, object> updated = dicServerObjectGe.GetObject("updated") as Dictionary<string, object>;
                RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.basicData.guildUid = updated.GetLong("guild_uid");
                RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.basicData.guildSymbol = updated.GetString("symbol");
                RenriVo.Controller.Main.instance.guildDataManager.myGuildData.guildUid = updated.GetLong("guild_uid");
                RenriVo.Controller.Main.instance.guildDataManager.myGuildData.guildTextureId = updated.GetString("symbol");
            }

            if (callbackFunction != null)
                ((DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError, null);

            GUI.NguiController.instance.HideProgressDialog(false);
        }

        #endregion

    }
}
