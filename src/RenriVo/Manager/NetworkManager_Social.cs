/*
 * Sends friend, social-boost, visit and profile requests to the game server and converts each
 * reply for a caller-supplied callback. Request methods build a small payload and pass it to
 * Request with the matching Response method as handler, with the caller's callback carried along
 * as an object. Handlers check the server error, read the parsed dictionary, unload the item, and
 * hand over the whole dictionary, a FriendInfo list, or a bool or code, then hide the progress
 * dialog. Only the boosting read writes player state, rebuilding the social boosting list and
 * counts. Boosting read and visit can be deferred behind an action-log sync.
 */
using UnityEngine;
using System.Collections.Generic;
using RenriVo.AssistantSystem.J;
using Player.Social;

namespace RenriVo.Manager
{
    public partial class NetworkManager : MonoBehaviour
    {
        #region Friend Boosting

        /// <summary>
        /// 칭찬 부스팅 리스트를 요청
        /// </summary>
        public void RequestFriendBoostingResourceRead(DelegateCallbackObjectData callbackFunction)
        {
            // With isActionLog set, the path and callback are parked in the shared temp fields,
            // with tempDicData cleared to null because this call has no payload. SyncActionLogData
            // then starts with ResponseActionLogSync instead of a direct send.
            if (isActionLog)
            {
                tempProtocalName = "/friend/resource/read";
                tempCallbackObjectData = callbackFunction;
                tempDicData = null;
                SyncActionLogData(ResponseActionLogSync, true, false, true);
            }
            else
            {
                // Direct path: sends no payload and routes the reply to
                // ResponseFriendBoostingResourceRead.
                Request("/friend/resource/read", new WWWCallback(ResponseFriendBoostingResourceRead, callbackFunction));
            }
        }

        /// <summary>
        /// 친구 부스팅 요청에 대한 응답 처리
        /// </summary>
        public void ResponseFriendBoostingResourceRead(WWWItem item, object callbackFunction)
        {
            // On a server error the callback receives only the error code, and the method returns
            // before Unload and before the progress dialog is hidden.
            if (CheckServerError(item) == false)
            {
                ((DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError);
                return;
            }
            Dictionary<string, object> dicServerObject = item.objDownloaded as Dictionary<string, object>;

            item.Unload();

            // Version and boosting data are read from the nested socialData dictionary; each of
            // its two keys is applied only when present, and the stored value is kept otherwise.
            Dictionary<string, object> socialDataInfo = dicServerObject.GetObject("socialData") as Dictionary<string, object>;

            SocialData socialData = Controller.Main.instance.myPlayerDataManager.playerData.socialData;

            if (socialDataInfo.ContainsKey("SOCIALDATA_VERSION") == true)
                socialData.version = socialDataInfo.GetInt("SOCIALDATA_VERSION");

            if (socialDataInfo.ContainsKey("BOOSTING") == true)
            {
                List<object> boostingList = socialDataInfo.GetObject("BOOSTING") as List<object>;
                // The stored list is cleared and rebuilt from scratch, so entries missing from
                // this reply disappear; if BOOSTING is absent, the old list and both counts stay
                // unchanged.
                socialData.boostingDataList.Clear();
                
                //칭찬 부스팅 갯수 초기화
                int mySocialBoostingCount = 0;
                int totalSocialBoostingCount = 0;
                
                for (int i = 0; i < boostingList.Count; i++)
                {
                    Dictionary<string, object> data = boostingList[i] as Dictionary<string, object>;
                    SocialBoostingData socialBoostingData = new SocialBoostingData();
                    // Index is the entry's position in the server list, so it matches its slot in
                    // the freshly cleared boostingDataList.
                    socialBoostingData.Index = i;
                    // Short server keys map onto the data: isMy to isMine, bt to boostingTime, lv
                    // to level, nick to nickname, value to resourceValue, and guild_symbol to
                    // guildTextureId.
                    socialBoostingData.isMine = data.GetBool("isMy");
                    socialBoostingData.boostingTime = data.GetLong("bt");
                    socialBoostingData.fuid = data.GetInt("fuid");
                    socialBoostingData.level = data.GetInt("lv");
                    socialBoostingData.nickname = data.GetString("nick");
                    socialBoostingData.resourceValue = data.GetInt("value");
                    socialBoostingData.guildUid = data.GetLong("guild_uid");
                    socialBoostingData.guildName = data.GetString("guild_name");
                    socialBoostingData.guildTextureId = data.GetString("guild_symbol");
                    socialData.boostingDataList.Add(socialBoostingData);
                    // Counts are rebuilt along with the list. Example: three entries of which one
                    // has isMy true give totalSocialBoostingCount 3 and mySocialBoostingCount 1;
                    // an empty list gives 0 and 0.
                    totalSocialBoostingCount++;

                    if(socialBoostingData.isMine == true)
                    {
                        mySocialBoostingCount++;
                    }
                }

                socialData.mySocialBoostingCount = mySocialBoostingCount;
                socialData.totalSocialBoostingCount = totalSocialBoostingCount;
            }

            // The callback gets the whole reply dictionary, not only socialData, after player
            // state has been updated.
            if (callbackFunction != null)
                ((DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError, dicServerObject);

            // The progress dialog is hidden last, and only on the success path.
            GUI.NguiController.instance.HideProgressDialog(false);
        }

        #endregion

        #region Friend Visit

        /// <summary>
        /// 친구의 정보를 가져온다.
        /// </summary>
        public void RequestFriendVisit(long friendUid, DelegateCallbackObjectData callbackFunction)
        {
            Dictionary<string, object> dicVisit = new Dictionary<string, object>();
            // The friend's uid goes under target_uid; the payload is built before the branch, so
            // both the deferred and direct paths send the same data.
            dicVisit.Add("target_uid", friendUid);

            if (isActionLog)
            {
                tempProtocalName = "/game/visitread";
                tempCallbackObjectData = callbackFunction;
                tempDicData = dicVisit;
                SyncActionLogData(ResponseActionLogSync, true, false, true);
            }
            else
            {
                // Direct path: the reply is handled by ResponseFriendVisit; the deferred path
                // never references that handler.
                Request("/game/visitread", new WWWCallback(ResponseFriendVisit, callbackFunction), dicVisit);
            }
        }

        /// <summary>
        /// 친구 방문 정보에 대한 응답 처리
        /// </summary>
        public void ResponseFriendVisit(WWWItem item, object callbackFunction)
        {
            if (CheckServerError(item) == false)
            {
                ((DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError);
                return;
            }

            // No data is parsed here; the whole reply dictionary goes to the callback unchanged.
            Dictionary<string, object> dicServerObject = item.objDownloaded as Dictionary<string, object>;            

            item.Unload();

            if (callbackFunction != null)
                ((DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError, dicServerObject);

            GUI.NguiController.instance.HideProgressDialog(false);
        }

        #endregion

        #region Friend Multi Boosting

        /// <summary>
        /// 칭찬 부스팅 리스트를 요청
        /// </summary>
        public void RequestFriendMultiBoosting(DelegateCallbackObjectData callbackFunction)
        {
            // Sends no payload; the reply goes through ResponseFriendMultiBoosting, which does not
            // touch player state here.
            Request("/friend/resource/multi_boost_and_collect", new WWWCallback(ResponseFriendMultiBoosting, callbackFunction));
        }

        /// <summary>
        /// 친구 부스팅 요청에 대한 응답 처리
        /// </summary>
        public void ResponseFriendMultiBoosting(WWWItem item, object callbackFunction)
        {
            if (CheckServerError(item) == false)
            {
                ((DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError);
                return;
            }
            Dictionary<string, object> dicServerObject = item.objDownloaded as Dictionary<string, object>;

            item.Unload();

            // The whole reply dictionary is passed on as-is for the caller to interpret.
            if (callbackFunction != null)
                ((DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError, dicServerObject);

            GUI.NguiController.instance.HideProgressDialog(false);
        }

        #endregion

        #region Friend find

        /// <summary>
        /// 닉네임으로 친구를 찾는다.
        /// </summary>
        public void RequestFriendFind(string nickname, DelegateCallbackObjectData callbackFunction)
        {
            Dictionary<string, object> dicSearch = new Dictionary<string, object>();
            // The nickname goes under nick with no trimming or length check here.
            dicSearch.Add("nick", nickname);

            Request("/friend/find_nick", new WWWCallback(ResponseFriendFind, callbackFunction), dicSearch);
        }

        /// <summary>
        /// 닉네임을 이용한 친구찾기 요청에 대한 응답
        /// </summary>
        public void ResponseFriendFind(WWWItem item, object callbackFunction)
        {
            if (CheckServerError(item) == false)
            {
                ((DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError);
                return;
            }

            Dictionary<string, object> dicServerObject = item.objDownloaded as Dictionary<string, object>;

            item.Unload();

            // The list starts empty, so a reply without find_data still gives the callback an
            // empty list rather than null.
            List<FriendInfo> friendInfoList = new List<FriendInfo>();

            if (dicServerObject.ContainsKey("find_data") == true)
            {
                // find_data elements are converted in order, one FriendInfo per entry.
                List<object> listFriendList = dicServerObject.GetObject("find_data") as List<object>;
                for (int i = 0; i < listFriendList.Count; i++)
                {
                    Dictionary<string, object> dicFriendInfo = listFriendList[i] as Dictionary<string, object>;
                    FriendInfo friendInfo = new FriendInfo();
                    // Search results fill only level, nick, trophy, uid and the three guild
                    // fields; boosting, login and relation fields keep FriendInfo's defaults. uid
                    // is read with GetInt, while guildUid uses GetLong.
                    friendInfo.level = dicFriendInfo.GetInt("level");
                    friendInfo.nick = dicFriendInfo.GetString("nick");
                    friendInfo.trophy = dicFriendInfo.GetInt("trophy");
                    friendInfo.uid = dicFriendInfo.GetInt("uid");
                    friendInfo.guildUid = dicFriendInfo.GetLong("guild_uid");
                    friendInfo.guildName = dicFriendInfo.GetString("guild_name");
                    friendInfo.guildTextureId = dicFriendInfo.GetString("guild_symbol");
                    friendInfoList.Add(friendInfo);
                }
            }

            if (callbackFunction != null)
                ((DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError, friendInfoList);

            GUI.NguiController.instance.HideProgressDialog(false);
        }

        #endregion

        #region Friend accept
        /// <summary>
        /// 친구 요청을 수락하거나 거절한다.
        /// </summary>
        public void RequestFriendAccept(long friendUid, bool allow, DelegateCallbackObjectData callbackFunction)
        {
            Dictionary<string, object> dicFriendInfo = new Dictionary<string, object>();
            // allow chooses between accepting and refusing; both go to the same endpoint with the
            // friend's uid.
            dicFriendInfo.Add("friend_uid", friendUid);
            dicFriendInfo.Add("allow", allow);

            Request("/friend/accept", new WWWCallback(ReponseFriendAccept, callbackFunction), dicFriendInfo);
        }

        /// <summary>
        /// 친구 요청에 대한 처리 응답을 처리
        /// </summary>
        public void ReponseFriendAccept(WWWItem item, object callbackFunction)
        {
            // The raw error code is copied before CheckServerError, and the failure branch hands
            // it to the callback as data.
            int gameServerResponseError = item.gameServerResponseError;

            if (CheckServerError(item) == false)
            {
                // Unlike most handlers here, the failure path checks the callback for null and
                // passes the int error code as the data argument.
                if (callbackFunction != null)
                    ((DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError, gameServerResponseError);

                return;
            }

            // The reply body is not read; only the error state matters for this call.
            item.Unload();

            // 0 is passed as the data on success, so callers see 0 for success and the server's
            // code for failure.
            if (callbackFunction != null)
                ((DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError, 0);

            GUI.NguiController.instance.HideProgressDialog(false);
        }

        #endregion

        #region Friend delete

        /// <summary>
        /// 친구를 삭제한다.
        /// </summary>
        public void RequestFriendDelete(long friendUid, DelegateCallbackObjectData callbackFunction)
        {
            Dictionary<string, object> dicFriendInfo = new Dictionary<string, object>();
            dicFriendInfo.Add("friend_uid", friendUid);

            Request("/friend/delete", new WWWCallback(ReponseFriendDelete, callbackFunction), dicFriendInfo);
        }

        /// <summary>
        /// 친구 삭제에 대한 응답을 처리
        /// </summary>
        public void ReponseFriendDelete(WWWItem item, object callbackFunction)
        {
            if (CheckServerError(item) == false)
            {
                // Delete reports its result as a bool: false on a server error, true on success.
                if (callbackFunction != null)
                    ((DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError, false);

                return;
            }

            item.Unload();

            if (callbackFunction != null)
                ((DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError, true);

            GUI.NguiController.instance.HideProgressDialog(false);
        }

        #endregion

        #region Friend list

        /// <summary>
        /// 친구 리스트를 가져온다.
        /// </summary>
        public void RequestFriendList(DelegateCallbackObjectData callbackFunction)
        {
            // No payload; ReponseFriendList builds the fullest FriendInfo records of this file.
            Request("/friend/list", new WWWCallback(ReponseFriendList, callbackFunction));
        }


        /// <summary>
        /// 친구 리스트에 대한 응답 처리
        /// </summary>
        public void ReponseFriendList(WWWItem item, object callbackFunction)
        {
            if (CheckServerError(item) == false)
            {
                ((DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError);
                return;
            }

            Dictionary<string, object> dicServerObject = item.objDownloaded as Dictionary<string, object>;

            item.Unload();

            // The list is empty, not null, when friendList is absent.
            List<FriendInfo> friendInfoList = new List<FriendInfo>();

            if (dicServerObject.ContainsKey("friendList") == true)
            {
                // Each element of friendList is read as a dictionary and becomes one FriendInfo,
                // in the same order.
                List<object> listFriendList = dicServerObject.GetObject("friendList") as List<object>;
                foreach (object obj in listFriendList)
                {
                    Dictionary<string, object> dicFriendInfo = obj as Dictionary<string, object>;
                    FriendInfo friendInfo = new FriendInfo();
                    // Besides the common fields, this mapping fills boostingTime, newuser from
                    // isNew, relationTime, lastLoginTime, and resourceGold and resourceNectar from
                    // boostingGold and boostingNectar.
                    friendInfo.boostingTime = dicFriendInfo.GetLong("boostingTime");
                    friendInfo.newuser = dicFriendInfo.GetBool("isNew");
                    friendInfo.level = dicFriendInfo.GetInt("level");
                    friendInfo.nick = dicFriendInfo.GetString("nick");
                    friendInfo.relationTime = dicFriendInfo.GetLong("relationTime");
                    friendInfo.lastLoginTime = dicFriendInfo.GetLong("lastLoginTime");
                    friendInfo.trophy = dicFriendInfo.GetInt("trophy");
                    friendInfo.uid = dicFriendInfo.GetInt("uid");
                    friendInfo.resourceGold = dicFriendInfo.GetInt("boostingGold");
                    friendInfo.resourceNectar = dicFriendInfo.GetInt("boostingNectar");
                    friendInfo.guildUid = dicFriendInfo.GetLong("guild_uid");
                    friendInfo.guildName = dicFriendInfo.GetString("guild_name");
                    friendInfo.guildTextureId = dicFriendInfo.GetString("guild_symbol");
                    friendInfoList.Add(friendInfo);
                }
            }

            if (callbackFunction != null)
                ((DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError, friendInfoList);

            // The dialog is hidden after the callback, on success only.
            GUI.NguiController.instance.HideProgressDialog(false);
        }

        #endregion

        #region Recommend friend list

        /// <summary>
        /// 친구 추천 리스트를 가져온다.
        /// </summary>
        public void RequestFriendRecommendList(DelegateCallbackObjectData callbackFunction)
        {
            // No payload is sent; the reply lists users under recommendList.
            Request("/friend/recommend", new WWWCallback(ReponseFriendRecommendList, callbackFunction));
        }

        /// <summary>
        /// 추천 친구 목록에 대한 응답 처리
        /// </summary>
        public void ReponseFriendRecommendList(WWWItem item, object callbackFunction)
        {
            if (CheckServerError(item) == false)
            {
                ((DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError);
                return;
            }

            Dictionary<string, object> dicServerObject = item.objDownloaded as Dictionary<string, object>;

            item.Unload();

            // Recommended friends get the same field set as the nickname search; everything else
            // keeps FriendInfo's defaults.
            List<FriendInfo> friendInfoList = new List<FriendInfo>();
      
            if (dicServerObject.ContainsKey("recommendList") == true)
            {
                List<object> listFriendList = dicServerObject.GetObject("recommendList") as List<object>;
                foreach (object obj in listFriendList)
                {
                    Dictionary<string, object> dicFriendInfo = obj as Dictionary<string, object>;
                    FriendInfo friendInfo = new FriendInfo();
                    friendInfo.level = dicFriendInfo.GetInt("level");
                    friendInfo.nick = dicFriendInfo.GetString("nick");
                    friendInfo.trophy = dicFriendInfo.GetInt("trophy");
                    friendInfo.uid = dicFriendInfo.GetInt("uid");
                    friendInfo.guildUid = dicFriendInfo.GetLong("guild_uid");
                    friendInfo.guildName = dicFriendInfo.GetString("guild_name");
                    friendInfo.guildTextureId = dicFriendInfo.GetString("guild_symbol");
                    friendInfoList.Add(friendInfo);
                }
            }

            if (callbackFunction != null)
                ((DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError, friendInfoList);

            GUI.NguiController.instance.HideProgressDialog(false);
        }
        #endregion

        #region Friend request

        /// <summary>
        /// 친구 요청을 보낸다.
        /// </summary>
        public void RequestFriendRequest(long friendUid, DelegateCallbackObjectData callbackFunction)
        {
            Dictionary<string, object> dicFriendInfo = new Dictionary<string, object>();
            // Sends a friend request for friendUid; the handler reads no data from the reply.
            dicFriendInfo.Add("friend_uid", friendUid);

            Request("/friend/request", new WWWCallback(ReponseFriendRequest, callbackFunction), dicFriendInfo);
        }

        /// <summary>
        /// 친구 요청에 대한 응답
        /// </summary>
        public void ReponseFriendRequest(WWWItem item, object callbackFunction)
        {
            if (CheckServerError(item) == false)
            {
                // The result is a bool, like friend delete: false on error, true on success.
                if (callbackFunction != null)
                    ((DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError, false);

                return;
            }

            item.Unload();

            if (callbackFunction != null)
                ((DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError, true);

            GUI.NguiController.instance.HideProgressDialog(false);
        }

        #endregion

        #region Friend waiting list

        /// <summary>
        /// 친구 대기 리스트를 가져온다.
        /// </summary>
        public void RequestFriendWaitingList(DelegateCallbackObjectData callbackFunction)
        {
            // No payload; the reply is read under waitingList with stricter key access than the
            // other lists.
            Request("/friend/waiting", new WWWCallback(ReponseFriendWaitingList, callbackFunction));
        }


        /// <summary>
        /// 친구 대기 리스트에 대한 응답 처리
        /// </summary>
        public void ReponseFriendWaitingList(WWWItem item, object callbackFunction)
        {
            if (CheckServerError(item) == false)
            {
                ((DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError);
                return;
            }

            Dictionary<string, object> dicServerObject = item.objDownloaded as Dictionary<string, object>;

            item.Unload();

            // An empty list is returned when waitingList is absent.
            List<FriendInfo> friendInfoList = new List<FriendInfo>();

            if (dicServerObject.ContainsKey("waitingList") == true)
            {
                List<object> listFriendList = dicServerObject.GetObject("waitingList") as List<object>;
                foreach (object obj in listFriendList)
                {
                    Dictionary<string, object> dicFriendInfo = obj as Dictionary<string, object>;
                    FriendInfo friendInfo = new FriendInfo();
                    // Unlike the other lists, this one indexes the dictionary directly, so every
                    // key read here must be present or the indexer throws KeyNotFoundException;
                    // Convert turns a null value into 0, and as string yields null for a
                    // non-string value.
                    friendInfo.level = System.Convert.ToInt32(dicFriendInfo["level"]);
                    friendInfo.nick = dicFriendInfo["nick"] as string;
                    friendInfo.trophy = System.Convert.ToInt32(dicFriendInfo["trophy"]);
                    friendInfo.uid = System.Convert.ToInt32(dicFriendInfo["uid"]);
                    friendInfo.guildUid = System.Convert.ToInt64(dicFriendInfo["guild_uid"]);
                    friendInfo.guildName = dicFriendInfo["guild_name"] as string;
                    friendInfo.guildTextureId = dicFriendInfo["guild_symbol"] as string;
                    friendInfoList.Add(friendInfo);
                }
            }

            // The callback receives the FriendInfo list in server order.
            if (callbackFunction != null)
                ((DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError, friendInfoList);

            GUI.NguiController.instance.HideProgressDialog(false);
        }

        #endregion

        #region User Profile

        /// <summary>
        /// uid is typed object and is placed into target_uid unchanged, with no conversion here.
        /// </summary>
        public void RequestUserInfo(object uid, DelegateCallbackObjectData callbackFunction)
        {
            Dictionary<string, object> dicFriendInfo = new Dictionary<string, object>();
            dicFriendInfo.Add("target_uid", uid);

            Request("/friend/info", new WWWCallback(ReponseUserInfoRequest, callbackFunction), dicFriendInfo);
        }

        /// <summary>
        /// On a server error the callback, if set, gets false; on success it gets the whole reply
        /// dictionary, so the type of the data argument tells the caller which case occurred.
        /// </summary>
        public void ReponseUserInfoRequest(WWWItem item, object callbackFunction)
        {
            if (CheckServerError(item) == false)
            {
                if (callbackFunction != null)
                    ((DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError, false);

                return;
            }

            Dictionary<string, object> dicServerObject = item.objDownloaded as Dictionary<string, object>;

            item.Unload();

            if (callbackFunction != null)
                ((DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError, dicServerObject);

            GUI.NguiController.instance.HideProgressDialog(false);
        }

        #endregion        
    }
}
