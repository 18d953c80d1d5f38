/*
 * Builds request bodies for game-server endpoints and turns their JSON replies into caller
 * callbacks, as one part of the NetworkManager component. Most Request methods fill a string-keyed
 * dictionary and pass it to Request with a JWWW.WWWCallback that pairs their Response handler with
 * the caller's delegate. The handler later receives the downloaded item plus that delegate as a
 * plain object, casts it back, and invokes it with the server error code and a parsed result.
 * Friend, chat and ban replies are mapped into FriendInfo and chat window records. Notice lists go
 * through JWWW.SimpleWWW and a stored callback field instead. The daily mission reward and reset
 * requests can be diverted into an action log sync through shared temp fields.
 */
using System;
using System.Collections.Generic;
using MiniJSON;
using RenriVo;
using RenriVo.AssistantSystem;
using RenriVo.AssistantSystem.J;
using UnityEngine;
using Player;
using Player.Social;
using RenriVo.Base.Event;
using RenriVo.GUI;
using RenriVo.GUI.Windows;

namespace RenriVo
{
	namespace Manager
	{
		public partial class NetworkManager : MonoBehaviour
		{
			/// <summary>
			/// Hides the progress dialog before the server error check, so it closes on the error
			/// path as well as on success. On error the dictionary callback gets the error code and
			/// null. On success it gets the same code and the reply, which is null if the reply is
			/// not a JSON object.
			/// </summary>
			public void ResponseHarvestLeagueStatue(JWWW.WWWItem item, object callbackFunction) 
			{
				GUI.NguiController.instance.HideProgressDialog(false);
				
				if(!CheckServerError(item))
				{
					// The caller's delegate arrives as object and is cast back with as before
					// being invoked, the pattern the handlers below repeat.
					if(callbackFunction != null)
						(callbackFunction as JWWW.DelegateCallbackDictionary)((ServerErrorType)item.gameServerResponseError, null);
					return;
				}
				
				var data = item.objDownloaded as Dictionary<string, object>;
				
				item.Unload(true);
				
				if(callbackFunction != null)
					(callbackFunction as JWWW.DelegateCallbackDictionary)((ServerErrorType)item.gameServerResponseError, data);
			}

			/// <summary>
			/// Adds event_id only when a discount event is given, so without one the body is an
			/// empty dictionary.
			/// </summary>
			public void RequestCloudAltarSummon(DiscountCloudAltarNectar discountEvent, JWWW.DelegateCallbackDictionary summonCloudAltarResultCallback)
			{
				var dic = new Dictionary<string, object>();
				
				if(discountEvent != null)
					dic.Add("event_id", discountEvent.id);
				
				Request("/cloudaltar/pray", new JWWW.WWWCallback(new JWWW.DelegateCallbackObject(ResponseCloudAltarSummon), summonCloudAltarResultCallback), dic, true, null);
			}
			
			/// <summary>
			/// Reports the error code and null on failure, or the code and the reply dictionary on
			/// success. Unlike the handler above, it does not touch the progress dialog.
			/// </summary>
			public void ResponseCloudAltarSummon(JWWW.WWWItem item, object callbackObject)
			{
				if(!CheckServerError(item))
				{
					if(callbackObject != null)
						(callbackObject as JWWW.DelegateCallbackDictionary)((ServerErrorType)item.gameServerResponseError, null);
					return;
				}
				
				var data = item.objDownloaded as Dictionary<string, object>;
				
				item.Unload(true);
				
				if(callbackObject != null)
					(callbackObject as JWWW.DelegateCallbackDictionary)((ServerErrorType)item.gameServerResponseError, data);
			}

			/// <summary>
			/// Forwards the caller-built dic unchanged as the body. The handler below hands the raw
			/// reply dictionary to callback.
			/// </summary>
			public void RequestLoginNPAWithKakao(JWWW.DelegateCallbackDictionary callback, Dictionary<string, object> dic)
			{
				Request("/auth/kakao", new JWWW.WWWCallback(new JWWW.DelegateCallbackObject(ResponseLoginNPAWithKakao), callback), dic, true, null);
			}
			
			public void ResponseLoginNPAWithKakao(JWWW.WWWItem item, object callbackObject)
			{
				if(!CheckServerError(item))
				{
					if(callbackObject != null)
						(callbackObject as JWWW.DelegateCallbackDictionary)((ServerErrorType)item.gameServerResponseError, null);
					return;
				}
				
				var data = item.objDownloaded as Dictionary<string, object>;
				
				item.Unload(true);
				
				if(callbackObject != null)
					(callbackObject as JWWW.DelegateCallbackDictionary)((ServerErrorType)item.gameServerResponseError, data);
			}

			public void RequestFriendListKakao(JWWW.DelegateCallbackObjectData callback, Dictionary<string, object> dic)
			{
				Request("/friend/list/kakao", new JWWW.WWWCallback(new JWWW.DelegateCallbackObject(ResponseFriendListKakao), callback), dic, true, null);
			}
			
			/// <summary>
			/// On a server error the callback gets null. On success it gets a List of FriendInfo,
			/// which is empty rather than null when "friend_list" is missing or not a list, so a
			/// caller can tell failure from having no friends. The progress dialog is hidden only
			/// on the success path, after the callback runs.
			/// </summary>
			public void ResponseFriendListKakao(JWWW.WWWItem item, object callbackObject) 
			{
				if(!CheckServerError(item))
				{
					if(callbackObject != null)
						(callbackObject as JWWW.DelegateCallbackObjectData)((ServerErrorType)item.gameServerResponseError, null);
					return;
				}
				
				var retVal = item.objDownloaded as Dictionary<string, object>;
				
				item.Unload(true);
				
				List<FriendInfo> friendList = new List<FriendInfo>();
				if(retVal.ContainsKey ("friend_list"))
				{
					var arr = retVal.GetObject ("friend_list") as List<object>;
					
					if (arr != null) {
						foreach (var obj in arr) {
							var dic = obj as Dictionary<string, object>;
							
							// Each entry copies level, nick, trophy, uid, the two boosting amounts
							// and the guild fields, plus "kakao_id" as socialId. The two other
							// list parsers below differ only in the list key and this id key.
							var b = new FriendInfo ();
							
							b.level = dic.GetInt ("level");
							b.nick = dic.GetString ("nick");
							b.trophy = dic.GetInt ("trophy");
							b.uid = dic.GetInt ("uid");
							b.resourceGold = dic.GetInt ("boostingGold");
							b.resourceNectar = dic.GetInt ("boostingNectar");
							
							b.guildUid = dic.GetLong ("guild_uid");
							b.guildName = dic.GetString ("guild_name");
							b.guildTextureId = dic.GetString ("guild_symbol");
							b.socialId = dic.GetString ("kakao_id");
							
							friendList.Add (b);
						}
					}
				}

				if(callbackObject != null)
					(callbackObject as JWWW.DelegateCallbackObjectData)((ServerErrorType)item.gameServerResponseError, friendList);
				
				GUI.NguiController.instance.HideProgressDialog(false);
			}
			
			public void RequestFriendInviteKakao(JWWW.DelegateCallbackDictionary callback)
			{
				var dic = new Dictionary<string, object>();
				
				Request("/friend/invite/kakao", new JWWW.WWWCallback(new JWWW.DelegateCallbackObject(ResponseFriendInviteKakao), callback), dic, true, null);
			}
			
			/// <summary>
			/// Passes the reply dictionary and error code straight to the callback without calling
			/// CheckServerError. The callback therefore receives whatever arrived, error or not,
			/// and must inspect the code itself.
			/// </summary>
			private void ResponseFriendInviteKakao(JWWW.WWWItem item, object callbackObject) 
			{
				var retVal = item.objDownloaded as Dictionary<string, object>;
				
				item.Unload(true);
				
				if(callbackObject != null)
					(callbackObject as JWWW.DelegateCallbackDictionary)((ServerErrorType)item.gameServerResponseError, retVal);
				
				GUI.NguiController.instance.HideProgressDialog(false);
			}
			
			/// <summary>
			/// friendUid is sent as a long, and resource_type and resource_value are sent exactly
			/// as given, with no check here on the type string or the amount.
			/// </summary>
			public void RequestKakaoFriendBoosting(long friendUid, string resource_type, int resource_value, JWWW.DelegateCallbackObjectData callbackFunction)
			{
				var dic = new Dictionary<string, object>();
				
				dic.Add("friend_uid", friendUid);
				dic.Add("resource_type", resource_type);
				dic.Add("resource_value", resource_value);
				
				Request("/friend/boosting/kakao", new JWWW.WWWCallback(new JWWW.DelegateCallbackObject(ResponseKakaoFriendBoosting), callbackFunction), dic, true, null);
			}
			
			/// <summary>
			/// Reports only success or failure: the callback gets false with the error code on a
			/// server error, or true on success. The reply body is never read.
			/// </summary>
			public void ResponseKakaoFriendBoosting(JWWW.WWWItem item, object callbackFunction) 
			{
				if(!CheckServerError(item))
				{
					if(callbackFunction != null)
						(callbackFunction as JWWW.DelegateCallbackObjectData)((ServerErrorType)item.gameServerResponseError, false);
					return;
				}
				
				item.Unload(true);
				
				if(callbackFunction != null)
					(callbackFunction as JWWW.DelegateCallbackObjectData)((ServerErrorType)item.gameServerResponseError, true);
				
				GUI.NguiController.instance.HideProgressDialog(false);
			}

			/// <summary>
			/// Same flow as the list request above, against "/friend/list/fb", with the reply
			/// parsed by ResponseFriendListFacebook.
			/// </summary>
			public void RequestFriendListFacebook(JWWW.DelegateCallbackObjectData callback, Dictionary<string, object> dic)
			{
				Request("/friend/list/fb", new JWWW.WWWCallback(new JWWW.DelegateCallbackObject(ResponseFriendListFacebook), callback), dic, true, null);
			}
			
			public void ResponseFriendListFacebook(JWWW.WWWItem item, object callbackObject) 
			{
				if(!CheckServerError(item))
				{
					if(callbackObject != null)
						(callbackObject as JWWW.DelegateCallbackObjectData)((ServerErrorType)item.gameServerResponseError, null);
					return;
				}
				
				var retVal = item.objDownloaded as Dictionary<string, object>;
				
				item.Unload(true);
				
				List<FriendInfo> friendList = new List<FriendInfo>();
				// Reads the "friends" key here, not "friend_list". A missing key or a non-list
				// value again yields an empty list rather than null.
				if(retVal.ContainsKey("friends"))
				{
					var arr = retVal.GetObject ("friends") as List<object>;
					
					if (arr != null) {
						foreach (var obj in arr) {
							var dic = obj as Dictionary<string, object>;
							
							var b = new FriendInfo ();
							
							b.level = dic.GetInt ("level");
							b.nick = dic.GetString ("nick");
							b.trophy = dic.GetInt ("trophy");
							b.uid = dic.GetInt ("uid");
							b.resourceGold = dic.GetInt ("boostingGold");
							b.resourceNectar = dic.GetInt ("boostingNectar");
							
							b.guildUid = dic.GetLong ("guild_uid");
							b.guildName = dic.GetString ("guild_name");
							b.guildTextureId = dic.GetString ("guild_symbol");
							// socialId comes from "fb_id" for this list.
							b.socialId = dic.GetString ("fb_id");
							
							friendList.Add (b);
						}
					}
				}

				if(callbackObject != null)
					(callbackObject as JWWW.DelegateCallbackObjectData)((ServerErrorType)item.gameServerResponseError, friendList);
				
				GUI.NguiController.instance.HideProgressDialog(false);
			}
			
			public void RequestFriendInviteFacebook(JWWW.DelegateCallbackDictionary callback)
			{
				var dic = new Dictionary<string, object>();
				
				Request("/friend/invite/fb", new JWWW.WWWCallback(new JWWW.DelegateCallbackObject(ResponseFriendInviteFacebook), callback), dic, true, null);
			}
			
			/// <summary>
			/// Like the other invite handler, this passes the reply and code through without an
			/// error check.
			/// </summary>
			private void ResponseFriendInviteFacebook(JWWW.WWWItem item, object callbackObject) 
			{				
				var retVal = item.objDownloaded as Dictionary<string, object>;
				
				item.Unload(true);
				
				if(callbackObject != null)
					(callbackObject as JWWW.DelegateCallbackDictionary)((ServerErrorType)item.gameServerResponseError, retVal);
				
				GUI.NguiController.instance.HideProgressDialog(false);
			}

			public void RequestFriendListLine(JWWW.DelegateCallbackObjectData callback, Dictionary<string, object> dic)
			{
				Request("/friend/list/line", new JWWW.WWWCallback(new JWWW.DelegateCallbackObject(ResponseFriendListLine), callback), dic, true, null);
			}
			
			/// <summary>
			/// Null on error, otherwise a possibly empty FriendInfo list built from "friends".
			/// </summary>
			public void ResponseFriendListLine(JWWW.WWWItem item, object callbackObject) 
			{
				if(!CheckServerError(item))
				{
					if(callbackObject != null)
						(callbackObject as JWWW.DelegateCallbackObjectData)((ServerErrorType)item.gameServerResponseError, null);
					return;
				}
				
				var retVal = item.objDownloaded as Dictionary<string, object>;
				
				item.Unload(true);
				
				List<FriendInfo> friendList = new List<FriendInfo>();
				if(retVal.ContainsKey("friends"))
				{
					var arr = retVal.GetObject ("friends") as List<object>;
					
					if (arr != null) {
						foreach (var obj in arr) {
							var dic = obj as Dictionary<string, object>;
							
							var b = new FriendInfo ();
							
							b.level = dic.GetInt ("level");
							b.nick = dic.GetString ("nick");
							b.trophy = dic.GetInt ("trophy");
							b.uid = dic.GetInt ("uid");
							b.resourceGold = dic.GetInt ("boostingGold");
							b.resourceNectar = dic.GetInt ("boostingNectar");
							
							b.guildUid = dic.GetLong ("guild_uid");
							b.guildName = dic.GetString ("guild_name");
							b.guildTextureId = dic.GetString ("guild_symbol");
							// socialId is read from "line_id"; every other field matches the two
							// list parsers above.
							b.socialId = dic.GetString ("line_id");
							
							friendList.Add (b);
						}
					}
				}

				if(callbackObject != null)
					(callbackObject as JWWW.DelegateCallbackObjectData)((ServerErrorType)item.gameServerResponseError, friendList);
				
				GUI.NguiController.instance.HideProgressDialog(false);
			}
			
			public void RequestFriendInviteLine(JWWW.DelegateCallbackDictionary callback)
			{
				var dic = new Dictionary<string, object>();
				
				Request("/friend/invite/line", new JWWW.WWWCallback(new JWWW.DelegateCallbackObject(ResponseFriendInviteLine), callback), dic, true, null);
			}
			
			private void ResponseFriendInviteLine(JWWW.WWWItem item, object callbackObject) 
			{
				var retVal = item.objDownloaded as Dictionary<string, object>;
				
				item.Unload(true);
				
				if(callbackObject != null)
					(callbackObject as JWWW.DelegateCallbackDictionary)((ServerErrorType)item.gameServerResponseError, retVal);
				
				GUI.NguiController.instance.HideProgressDialog(false);
			}

			/// <summary>
			/// When isActionLog is set, the endpoint name, body and callback are parked in the
			/// shared tempProtocalName, tempDicData and tempCallbackDictionary fields. An action
			/// log sync is then started with ResponseActionLogSync, and nothing is sent from here.
			/// Those fields hold a single pending request, so a second diverted call before they
			/// are used overwrites the first.
			/// </summary>
			public void RequestDailyMissionReward(string dailyMissionId, JWWW.DelegateCallbackDictionary callback)
			{
				var dic = new Dictionary<string, object>();
				
				dic.Add("dailymission_id", dailyMissionId);
				
				if(isActionLog)
				{
					tempDicData = dic;
					tempProtocalName = "/dailymission/get_reward";
					tempCallbackDictionary = callback;
					SyncActionLogData(new JWWW.DelegateCallback(ResponseActionLogSync), true, false, true);
					return;
				}
				
				// Without action logging the request goes out directly and the reply reaches
				// ResponseDailyMissionReward.
				Request("/dailymission/get_reward", new JWWW.WWWCallback(new JWWW.DelegateCallbackObject(ResponseDailyMissionReward), callback), dic, true, null);
			}
			
			/// <summary>
			/// On a server error this returns without calling the callback, so the caller gets no
			/// reply. The item is read and unloaded only when a callback is present.
			/// </summary>
			public void ResponseDailyMissionReward(JWWW.WWWItem item, object callbackFunction)
			{
				if(!CheckServerError(item))
				{
					return;
				}
				
				if(callbackFunction != null)
				{
					var data = item.objDownloaded as Dictionary<string, object>;
					
					item.Unload(true);
					
					(callbackFunction as JWWW.DelegateCallbackDictionary)((ServerErrorType)item.gameServerResponseError, data);
				}
			}
			
			/// <summary>
			/// Diverted through the action log sync in the same way as the reward request, here
			/// with an empty body.
			/// </summary>
			public void RequestDailyMissionReset(JWWW.DelegateCallbackDictionary callback)
			{
				var dic = new Dictionary<string, object>();
				
				if(isActionLog)
				{
					tempDicData = dic;
					tempProtocalName = "/dailymission/reset_all";
					tempCallbackDictionary = callback;
					SyncActionLogData(new JWWW.DelegateCallback(ResponseActionLogSync), true, false, true);
					return;
				}
				
				Request("/dailymission/reset_all", new JWWW.WWWCallback(new JWWW.DelegateCallbackObject(ResponseDailyMissionReset), callback), dic, true, null);
			}
			
			/// <summary>
			/// Handles the reply the same way as ResponseDailyMissionReward: no callback on error,
			/// and the raw dictionary on success.
			/// </summary>
			public void ResponseDailyMissionReset(JWWW.WWWItem item, object callbackFunction)
			{
				if(!CheckServerError(item))
				{
					return;
				}
				
				if(callbackFunction != null)
				{
					var data = item.objDownloaded as Dictionary<string, object>;
					
					item.Unload(true);
					
					(callbackFunction as JWWW.DelegateCallbackDictionary)((ServerErrorType)item.gameServerResponseError, data);
				}
			}
			
			/// <summary>
			/// Unlike the reward and reset requests, this one is never diverted through the action
			/// log sync.
			/// </summary>
			public void RequestDailyMissionToday(JWWW.DelegateCallbackDictionary callback)
			{
				var dic = new Dictionary<string, object>();
				
				Request("/dailymission/refresh", new JWWW.WWWCallback(new JWWW.DelegateCallbackObject(ResponseDailyMissionToday), callback), dic, true, null);
			}
			
			public void ResponseDailyMissionToday(JWWW.WWWItem item, object callbackFunction)
			{						
				if(!CheckServerError(item))
				{
					return;
				}
				
				if(callbackFunction != null)
				{
					var data = item.objDownloaded as Dictionary<string, object>;
				
					item.Unload(true);
					
					(callbackFunction as JWWW.DelegateCallbackDictionary)((ServerErrorType)item.gameServerResponseError, data);
				}
			}
			
			/// <summary>
			/// Does not go through Request: the URL is built here and fetched with JWWW.SimpleWWW.
			/// The callback is kept in the _noticeListCallback field. A second call before the
			/// first reply arrives therefore replaces it, and both replies go to the newer
			/// callback.
			/// </summary>
			public void RequestNoticeList(string languageCode, string countryCode, NoticeListDelegate callback)
			{
				_noticeListCallback = callback;
				
				// The query carries vv set to the current server timestamp, then lang and CN. For
				// example, languageCode "en" and countryCode "KR" end the URL with
				// "&lang=en&CN=KR".
				string url = JWWW.instance.serverMessage.gameServerUrl + "/notice/list?vv=" + JWWW.instance.serverTimestamp.GetCurrerntTimestamp() + "&lang=" + languageCode + "&CN=" + countryCode;
				
				JWWW.SimpleWWW(url, null, new JWWW.DelegateCallbackWWW(ResponseSuccessNoticeList), new JWWW.DelegateCallbackWWW(ResponseFailedNoticeList));
			}
			
			/// <summary>
			/// Returns without calling back when the request carries an error. The trimmed text is
			/// parsed with MiniJSON and cast to a list, so a reply whose top level is not a JSON
			/// array reaches the callback as null.
			/// </summary>
			public void ResponseSuccessNoticeList(WWW p_www)
			{
				if (p_www.error != null)
				{
					return;
				}
				
				var retVal = Json.Deserialize (p_www.text.Trim ()) as List<object>;

				if (_noticeListCallback != null)
					_noticeListCallback (retVal);
			}
			
			/// <summary>
			/// Calls back with null only when an error is set. A failure with no error text
			/// produces no callback at all.
			/// </summary>
			public void ResponseFailedNoticeList (WWW p_www)
			{	
				if (p_www.error != null && _noticeListCallback != null)
					_noticeListCallback (null);
			}
			
			/// <summary>
			/// Fills dicChatUserMsg in place, keyed by message id. Null entries are skipped. A
			/// message whose "author" is not a dictionary is also dropped, after its own fields
			/// have already been read.
			/// </summary>
			public void GetChatMsg(List<object>dataList, ref Dictionary<string, GlobalChattingWindow.ChattingUserMsg> dicChatUserMsg)
			{
				if(dataList == null)
					return;
				for (int i = 0; i < dataList.Count; i ++)
				{
					if(dataList[i] == null)
						continue;
					
					GlobalChattingWindow.ChattingUserMsg chattingInfo = new GlobalChattingWindow.ChattingUserMsg();
					
					var dic = dataList[i] as Dictionary<string, object>;
					chattingInfo.id = dic.GetString("id");
					chattingInfo.created_ts = dic.GetLong("created_ts");
					chattingInfo.message = dic.GetString("message");
					chattingInfo.channel = dic.GetString("channel");
					
					var objAuthor = dic.GetObject("author");
					var dicAuthor = objAuthor as Dictionary<string, object>;
					if(dicAuthor == null)
					{
						continue;
					}
					chattingInfo.userInfo.uid = dicAuthor.GetLong("uid");
					chattingInfo.userInfo.level = dicAuthor.GetInt("level");
					chattingInfo.userInfo.guild_symbol = dicAuthor.GetString("guild_symbol");
					chattingInfo.userInfo.guild_name = dicAuthor.GetString("guild_name");
					chattingInfo.userInfo.guild_uid = dicAuthor.GetLong("guild_uid");
					chattingInfo.userInfo.nickname = dicAuthor.GetString("nickname");
					
			
					// Keying by id means an id already present keeps its first entry, so
					// duplicates in a batch are ignored instead of making Add throw.
					if(!dicChatUserMsg.ContainsKey(chattingInfo.id))
						dicChatUserMsg.Add(chattingInfo.id, chattingInfo);
				}
			}
			
			/// <summary>
			/// showProgressDialog is passed to Request in the slot the other requests fill with
			/// true. The reply's lastget_ts comes back to the caller beside the messages, under the
			/// same key this body sends.
			/// </summary>
			public void RequestLocalChattingList(string countryCode, int channel, long lastgetTS, JWWW.DelegateCallbackDic<object, long> callbackFunction, bool showProgressDialog = true)
			{
				var dic = new Dictionary<string, object>();
				
				dic.Add("country", countryCode);
				dic.Add("channel", channel);
				dic.Add("lastget_ts", lastgetTS);
				
				Request("/chat/local/list", new JWWW.WWWCallback(new JWWW.DelegateCallbackObject(ResponseLocalChattingList), callbackFunction), dic, showProgressDialog, null);
			}
			
			/// <summary>
			/// Returns with no callback on a server error or an empty download. Otherwise the
			/// callback gets the id-keyed message map and the reply's lastget_ts as its long
			/// argument.
			/// </summary>
			public void ResponseLocalChattingList(JWWW.WWWItem item, object callbackFunction)
			{
				if(!CheckServerError(item) || item.objDownloaded == null)
					return;
				
				var dic = item.objDownloaded as Dictionary<string, object>;
				var chatMsgData = dic.GetObject("msgs") as List<object>;
				var nextGetTime = dic.GetLong("lastget_ts");
				item.Unload(true);
				
				Dictionary<string, GlobalChattingWindow.ChattingUserMsg> dicChatUserMsg = new Dictionary<string, GlobalChattingWindow.ChattingUserMsg>();
				// A response without msgs gives null here, which GetChatMsg treats as no
				// messages.
				GetChatMsg(chatMsgData, ref dicChatUserMsg);
					
				if(callbackFunction != null)
					(callbackFunction as JWWW.DelegateCallbackDic<object, long>)(dicChatUserMsg, nextGetTime);
				
				GUI.NguiController.instance.HideProgressDialog(false);
			}
			
			/// <summary>
			/// Sends channel, lastget_ts and the text, but no country. The write reply is expected
			/// to carry msgs and lastget_ts like a list reply.
			/// </summary>
			public void RequestSendLocalChattingMsg(int channel, long lastgetTS, string msg, JWWW.DelegateCallbackDic<object, long> callbackFunction)
			{
				var dic = new Dictionary<string, object>();
				
				dic.Add("channel", channel);
				dic.Add("lastget_ts", lastgetTS);
				dic.Add("msg", msg);
				
				Request("/chat/local/write", new JWWW.WWWCallback(new JWWW.DelegateCallbackObject(ResponseSendLocalChattingMsg), callbackFunction), dic, true, null);
			}
			
			/// <summary>
			/// On a server error nothing is called back. On success the caller gets the messages
			/// returned with the write, keyed by id, plus the reply's lastget_ts.
			/// </summary>
			public void ResponseSendLocalChattingMsg(JWWW.WWWItem item, object callbackFunction){
				if(!CheckServerError(item))
				{
					return;
				}
				
				var dic = item.objDownloaded as Dictionary<string, object>;
				var chatMsgData = dic.GetObject("msgs") as List<object>;
				var nextGetTime = dic.GetLong("lastget_ts");
				item.Unload(true);
				
				Dictionary<string, GlobalChattingWindow.ChattingUserMsg> dicChatUserMsg = new Dictionary<string, GlobalChattingWindow.ChattingUserMsg>();
				GetChatMsg(chatMsgData, ref dicChatUserMsg);
					
				if(callbackFunction != null)
					(callbackFunction as JWWW.DelegateCallbackDic<object, long>)(dicChatUserMsg, nextGetTime);
				
				GUI.NguiController.instance.HideProgressDialog(false);
			}

			/// <summary>
			/// Same body as the local list request, sent to the global chat endpoint.
			/// </summary>
			public void RequestGlobalChattingList(string countryCode, int channel, long lastgetTS, JWWW.DelegateCallbackDic<object, long> callbackFunction, bool showProgressDialog = true)
			{
				var dic = new Dictionary<string, object>();
				
				dic.Add("country", countryCode);
				dic.Add("channel", channel);
				dic.Add("lastget_ts", lastgetTS);
				
				Request("/chat/global/list", new JWWW.WWWCallback(new JWWW.DelegateCallbackObject(ResponseGlobalChattingList), callbackFunction), dic, showProgressDialog, null);
			}
			
			/// <summary>
			/// Returns silently on a server error. Otherwise it builds the same id-keyed message
			/// map and lastget_ts pair as the local list handler.
			/// </summary>
			public void ResponseGlobalChattingList(JWWW.WWWItem item, object callbackFunction)
			{
				if(!CheckServerError(item))
					return;
				
				var dic = item.objDownloaded as Dictionary<string, object>;
				var chatMsgData = dic.GetObject("msgs") as List<object>;
				var nextGetTime = dic.GetLong("lastget_ts");
				item.Unload(true);
				
				Dictionary<string, GlobalChattingWindow.ChattingUserMsg> dicChatUserMsg = new Dictionary<string, GlobalChattingWindow.ChattingUserMsg>();
				GetChatMsg(chatMsgData, ref dicChatUserMsg);
					
				if(callbackFunction != null)
					(callbackFunction as JWWW.DelegateCallbackDic<object, long>)(dicChatUserMsg, nextGetTime);
				
				GUI.NguiController.instance.HideProgressDialog(false);
			}
			
			/// <summary>
			/// Passes null as the body rather than an empty dictionary.
			/// </summary>
			public void RequestGetGlobalChattingBanList(JWWW.DelegateCallback<object> callbackFunction)
			{
				Request("/chat/ban/list", new JWWW.WWWCallback(new JWWW.DelegateCallbackObject(ResponseGetGlobalChattingBanList), callbackFunction), null, true, null);
			}
			
			/// <summary>
			/// The callback gets null on a server error or an empty download. Otherwise it gets a
			/// List of ChattingUserInfo, which is empty when "ban_list" is missing, is not a list,
			/// or has no entries. The progress dialog is hidden only on the success path.
			/// </summary>
			public void ResponseGetGlobalChattingBanList(JWWW.WWWItem item, object callbackFunction)
			{
				if(!CheckServerError(item) || item.objDownloaded == null)
				{
					if(callbackFunction != null)
						(callbackFunction as JWWW.DelegateCallback<object>) (null);
					return;
				}
				var dic = item.objDownloaded as Dictionary<string, object>;
				item.Unload(true);
				
				var dataList = dic.GetObject("ban_list") as List<object>;
				List<GlobalChattingWindow.ChattingUserInfo> chattingUserInfoList = new List<GlobalChattingWindow.ChattingUserInfo>();
				
				if(dataList != null && dataList.Count > 0)
				{
					for (int i = 0; i < dataList.Count; i ++)
					{
						var _dic = dataList[i] as Dictionary<string, object>;
						
						GlobalChattingWindow.ChattingUserInfo chattingInfo = new GlobalChattingWindow.ChattingUserInfo();
						chattingInfo.uid =  _dic.GetLong("uid");
						chattingInfo.nickname = _dic.GetString("nickname");
						chattingInfo.level = _dic.GetInt("level");
						chattingInfo.guild_uid = _dic.GetLong("guild_uid");
						chattingInfo.guild_symbol = _dic.GetString("guild_symbol");
						chattingInfo.guild_name = _dic.GetString("guild_name");
						
						chattingUserInfoList.Add(chattingInfo);
					}
				}
				
				if(callbackFunction != null)
					(callbackFunction as JWWW.DelegateCallback<object>) (chattingUserInfoList);
				
				GUI.NguiController.instance.HideProgressDialog(false);
			}
			
			/// <summary>
			/// Sends the target's uid under "ban_uid". The reply is routed to
			/// ResponseGlobalChattingBanUser together with callbackFunction.
			/// </summary>
			public void RequestGlobalChattingBanUser(long uid, JWWW.DelegateCallback<object> callbackFunction)
			{
				var dic = new Dictionary<string, object>();
				
				dic.Add("ban_uid", uid);
				
				Request("/chat/ban/add", new JWWW.WWWCallback(new JWWW.DelegateCallbackObject(ResponseGlobalChattingBanUser), callbackFunction), dic, true, null);
			}
		}
	}
}
