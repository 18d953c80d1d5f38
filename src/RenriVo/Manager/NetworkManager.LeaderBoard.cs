/*
 * Sends game-server requests for rankings, special missions, inbox actions, preset books, rewards,
 * broadcasts and a matching lock time, and hands each parsed JSON reply to a delegate supplied by
 * the caller. Most requests build a parameter dictionary and pass it to Request together with a
 * WWWCallback that pairs the matching Response handler with the caller's delegate. When
 * isActionLog is set, several requests instead park their endpoint, delegate and parameters in the
 * shared temp fields and call SyncActionLogData with ResponseActionLogSync. Most handlers run
 * CheckServerError, take objDownloaded as a dictionary, call Unload, invoke the delegate and then
 * hide the progress dialog. RequestAvailableTime bypasses Request and checks a HASH response
 * header before it trusts the body.
 */
using UnityEngine;
using System.Collections.Generic;
using MiniJSON;
using Player.Bg;
using RenriVo.AssistantSystem.J;
using System;
using RenriVo.GUI;
using RenriVo.Controller;
using WWWItem = RenriVo.AssistantSystem.J.JWWW.WWWItem;
using WWWCallback = RenriVo.AssistantSystem.J.JWWW.WWWCallback;
using DelegateCallbackObjectData = RenriVo.AssistantSystem.J.JWWW.DelegateCallbackObjectData;
using DelegateCallbackDictionary = RenriVo.AssistantSystem.J.JWWW.DelegateCallbackDictionary;
using BroadcastingMsg = RenriVo.GUI.UIBroadcastingInfo.BroadcastingMsg;
using BroadcastingMsgType = RenriVo.GUI.UIBroadcastingInfo.BroadcastingMsgType;
using BroadcastingMsgSubType = RenriVo.GUI.UIBroadcastingInfo.BroadcastingMsgSubType;

namespace RenriVo.Manager
{
	public partial class NetworkManager : MonoBehaviour 
	{
		/// <summary>
		/// Sends no parameters; the caller's delegate travels inside the WWWCallback and comes back
		/// to ResponseGetMyRecommendation as callbackObject.
		/// </summary>
		public void RequestGetMyRecommendation(DelegateCallbackObjectData callbackFunction)
		{   
			Request("/game/recommendation/get", new WWWCallback(ResponseGetMyRecommendation, callbackFunction), null);
		}

		public void ResponseGetMyRecommendation(WWWItem item, object callbackObject)
		{
			Dictionary<string, object> jsonResult = null;
			
			if (!CheckServerError(item))
			{
				// On a server error the delegate still gets a dictionary, holding only
				// "errorcode", so callers can read the code from the payload as well as from the
				// first argument.
				jsonResult = new Dictionary<string, object>();
				jsonResult.Add("errorcode", item.gameServerResponseError);
				
				if(callbackObject != null)
				{
					((DelegateCallbackObjectData)callbackObject)((ServerErrorType)item.gameServerResponseError, jsonResult);
				}
				
				return;
			}
			
			
			
			// The "as" cast yields null if the payload is not a dictionary, and the delegate then
			// receives null with the item's error code.
			jsonResult = item.objDownloaded as Dictionary<string, object>;
			// Unload is called only after the parsed result has been taken out of the item.
			item.Unload();

			if(callbackObject != null)
			{
				((DelegateCallbackObjectData)callbackObject)((ServerErrorType)item.gameServerResponseError, jsonResult);
			}
			
			// The dialog is hidden after the delegate returns, so it stays up while the caller
			// handles the result.
			NguiController.instance.HideProgressDialog();
			
		}

		// 랭킹 보드 보기
		public void RequestWorldLeaderBoard(DelegateCallbackObjectData callbackFunction)
		{
			// World trophy ranking needs no parameters.
			Request("/ranking/trophy", new WWWCallback(ResponseWorldLeaderBoard, callbackFunction), null);
		}

		public void ResponseWorldLeaderBoard(WWWItem item, object callbackFunction)
		{
			// On an error this handler returns without calling the delegate or hiding the dialog;
			// the local, guild, star, resource, hero and guild-war ranking handlers below follow
			// the same pattern.
			if (!CheckServerError(item))
			{
				return;
			}
			
			Dictionary<string, object> jsonResult = item.objDownloaded as Dictionary<string, object>;
			item.Unload();

			if(callbackFunction != null)
			{
				((DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError, jsonResult);
			}
			
			NguiController.instance.HideProgressDialog();
		}

		public void RequestLocalLeaderBoard(DelegateCallbackObjectData callbackFunction)
		{
			Dictionary<string, object> dicData = new Dictionary<string, object>();	
			
			// The local ranking is scoped by the country code read from the player data at request
			// time; the key is "country_name" but the value is the code.
			dicData.Add("country_name", Main.instance.myPlayerDataManager.playerData.basicData.countryCode);
			
			Request("/ranking/trophy/local", new WWWCallback(ResponseLocalLeaderBoard, callbackFunction), dicData);
		}
		
		public void ResponseLocalLeaderBoard(WWWItem item, object callbackFunction)
		{
			if (!CheckServerError(item))
			{
				return;
			}
			
			Dictionary<string, object> jsonResult = item.objDownloaded as Dictionary<string, object>;
			item.Unload();

			if(callbackFunction != null)
			{
				((DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError, jsonResult);
			}
			
			NguiController.instance.HideProgressDialog();
		}

		public void RequestGuildLeaderBoard(DelegateCallbackObjectData callbackFunction)
		{
			// Guild ranking, sent with no parameters.
			Request("/ranking/guild", new WWWCallback(ResponseGuildLeaderBoard, callbackFunction), null);
		}
		
		public void ResponseGuildLeaderBoard(WWWItem item, object callbackFunction)
		{
			if (!CheckServerError(item))
			{
				return;
			}
			
			Dictionary<string, object> jsonResult = item.objDownloaded as Dictionary<string, object>;
			item.Unload();

			if(callbackFunction != null)
			{
				((DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError, jsonResult);
			}
			
			NguiController.instance.HideProgressDialog();
		}

		public void RequestUserStarLeaderBoard(DelegateCallbackObjectData callbackFunction)
		{
			// Star ranking, sent with no parameters.
			Request("/ranking/star", new WWWCallback(ResponseUserStarLeaderBoard, callbackFunction), null);
		}
		
		public void ResponseUserStarLeaderBoard(WWWItem item, object callbackFunction)
		{
			if (!CheckServerError(item))
			{
				return;
			}
			
			Dictionary<string, object> jsonResult = item.objDownloaded as Dictionary<string, object>;
			item.Unload();

			if(callbackFunction != null)
			{
				((DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError, jsonResult);
			}
			
			NguiController.instance.HideProgressDialog();
		}
		
		public void RequestUserResourceLeaderBoard(DelegateCallbackObjectData callbackFunction)
		{
			// Resource ranking, sent with no parameters.
			Request("/ranking/resource", new WWWCallback(ResponseUserResourceLeaderBoard, callbackFunction), null);
		}
		
		public void ResponseUserResourceLeaderBoard(WWWItem item, object callbackFunction)
		{
			if (!CheckServerError(item))
			{
				return;
			}
			
			Dictionary<string, object> jsonResult = item.objDownloaded as Dictionary<string, object>;
			item.Unload();

			if(callbackFunction != null)
			{
				((DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError, jsonResult);
			}
			
			NguiController.instance.HideProgressDialog();
		}

		public void RequestHeroLeaderBoard(DelegateCallbackObjectData callbackFunction)
		{
			// With isActionLog set, the request is not sent here: its endpoint and delegate go
			// into the shared temp fields and SyncActionLogData runs with ResponseActionLogSync.
			// The temp fields are shared, so another deferred request made before that sync
			// finishes overwrites them.
			if(isActionLog)
			{
				tempProtocalName = "/ranking/hero";
				tempCallbackObjectData = callbackFunction;
				SyncActionLogData(ResponseActionLogSync);
			}
			else
			Request("/ranking/hero", new WWWCallback(ResponseHeroLeaderBoard, callbackFunction), null);
		}
		
		/// <summary>
		/// Same handling as the other ranking handlers: the delegate is called only on success.
		/// </summary>
		public void ResponseHeroLeaderBoard(WWWItem item, object callbackFunction)
		{
			if (!CheckServerError(item))
			{
				return;
			}
			
			Dictionary<string, object> jsonResult = item.objDownloaded as Dictionary<string, object>;
			item.Unload();

			if(callbackFunction != null)
			{
				((DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError, jsonResult);
			}
			
			NguiController.instance.HideProgressDialog();
		}
		
		// 길드전 리더보드
		public void RequestGuildWarLeaderBoard(DelegateCallbackObjectData callbackFunction)
		{
			// Guild-war guild ranking, sent with no parameters.
			Request("/guild/war/ranking/guild", new WWWCallback(ResponseGuildWarLeaderBoard, callbackFunction), null);
		}

		public void ResponseGuildWarLeaderBoard(WWWItem item, object callbackFunction)
		{
			if (!CheckServerError(item))
			{
				return;
			}
			
			Dictionary<string, object> jsonResult = item.objDownloaded as Dictionary<string, object>;
			item.Unload();
			
			if(callbackFunction != null)
			{
				((DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError, jsonResult);
			}
			
			NguiController.instance.HideProgressDialog();
		}
		
		// 공적점수
		public void RequestGuildWarRankingContribution(long guildUid, DelegateCallbackObjectData callbackFunction)
		{
			Dictionary<string, object> dicData = new Dictionary<string, object>();	
			// The guild uid is sent as a long under "guild_uid".
			dicData.Add("guild_uid", guildUid);
			
			Request("/guild/war/ranking/contribution", new WWWCallback(ResponseGuildWarRankingContribution, callbackFunction), dicData);
		}
		
		public void ResponseGuildWarRankingContribution(WWWItem item, object callbackFunction)
		{
			// Unlike the ranking handlers, this one reports an error to the delegate, with the
			// error code and a null dictionary.
			if (!CheckServerError(item))
			{
				((DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError, null);
				return;
			}
			
			Dictionary<string, object> jsonResult = item.objDownloaded as Dictionary<string, object>;
			item.Unload();
			
			if(callbackFunction != null)
			{
				((DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError, jsonResult);
			}
			
			NguiController.instance.HideProgressDialog();
		}
		
		public void RequestSpecialMissionStart(string missionId, DelegateCallbackDictionary callbackFunction)
		{
			Dictionary<string, object> dicData = new Dictionary<string, object>();
			// The parameters are built before the isActionLog branch, so the deferred path and the
			// direct path carry the same "mid" value.
			dicData.Add("mid", missionId);
			if(isActionLog)
			{
				tempProtocalName = "/mission/special_mission_start";
				tempCallbackDictionary = callbackFunction;
				tempDicData = dicData;
				SyncActionLogData(ResponseActionLogSync);
				return;
			}
			Request("/mission/special_mission_start", new WWWCallback(ResponseSpecialMissionStart, callbackFunction), dicData);
		}

		public void ResponseSpecialMissionStart(WWWItem item, object callbackFunction)
		{
			// Errors reach the delegate as the error code with a null dictionary.
			if (!CheckServerError(item))
			{
				((DelegateCallbackDictionary)callbackFunction)((ServerErrorType)item.gameServerResponseError, null);
				return;
			}
			
			Dictionary<string, object> jsonResult = item.objDownloaded as Dictionary<string, object>;
			item.Unload();

			if(callbackFunction != null)
			{
				((DelegateCallbackDictionary)callbackFunction)((ServerErrorType)item.gameServerResponseError, jsonResult);
			}
			
			NguiController.instance.HideProgressDialog();
		}
		
		public void RequestGetSpecialMission(DelegateCallbackDictionary callbackFunction)
		{
			// An empty dictionary is passed rather than null, so the deferred path also stores a
			// non-null tempDicData.
			Dictionary<string, object> dicData = new Dictionary<string, object>();
			if(isActionLog)
			{
				tempProtocalName = "/mission/get_special_mission";
				tempCallbackDictionary = callbackFunction;
				tempDicData = dicData;
				SyncActionLogData(ResponseActionLogSync);
				return;
			}
			Request("/mission/get_special_mission", new WWWCallback(ResponseGetSpecialMission, callbackFunction), dicData);
		}
		
		private void ResponseGetSpecialMission(WWWItem item, object callbackFunction)
		{
			// Errors end here without calling the delegate.
			if (!CheckServerError(item))
			{
				return;
			}
			
			Dictionary<string, object> jsonResult = item.objDownloaded as Dictionary<string, object>;
			item.Unload();

			if(callbackFunction != null)
			{
				((DelegateCallbackDictionary)callbackFunction)((ServerErrorType)item.gameServerResponseError, jsonResult);
			}
			
			NguiController.instance.HideProgressDialog();
		}
		
		public void RequestPurchaseSpecialMissionTicket(DelegateCallbackDictionary callbackFunction, string eventId = null)
		{
			Dictionary<string, object> dicData = new Dictionary<string, object>();
			// "event_id" is added only for a non-empty id, so null and "" both send no such key.
			if(string.IsNullOrEmpty(eventId) == false)
				dicData.Add("event_id", eventId);
			if(isActionLog)
			{
				tempProtocalName = "/mission/purchase/special_mission_ticket";
				tempCallbackDictionary = callbackFunction;
				tempDicData = dicData;
				SyncActionLogData(ResponseActionLogSync);
				return;
			}
			Request("/mission/purchase/special_mission_ticket", new WWWCallback(ResponsePurchaseSpecialMissionTicket, callbackFunction), dicData);
		}
		
		private void ResponsePurchaseSpecialMissionTicket(WWWItem item, object callbackFunction)
		{
			if (!CheckServerError(item))
			{
				// An error is shown to the user as a system message for 5 seconds and does not
				// reach the delegate.
				instance.ShowSystemMessageServerError((ServerErrorType)item.gameServerResponseError, 5.0f);
				return;
			}
			
			Dictionary<string, object> jsonResult = item.objDownloaded as Dictionary<string, object>;
			item.Unload();

			if(callbackFunction != null)
			{
				((DelegateCallbackDictionary)callbackFunction)((ServerErrorType)item.gameServerResponseError, jsonResult);
			}
			
			NguiController.instance.HideProgressDialog();
		}
		
		// 서버에서 인박스 메시지 읽었음을 표시
		public void RequestServerInboxRead(DelegateCallbackDictionary callbackFunction)
		{
			// Marking the inbox as read carries no parameters on either path.
			if(isActionLog)
			{
				tempProtocalName = "/game/inboxread";
				tempCallbackDictionary = callbackFunction;
				SyncActionLogData(ResponseActionLogSync);
			}
			else
			Request("/game/inboxread", new WWWCallback(ResponseServerInboxRead, callbackFunction), null);	
		}

		private void ResponseServerInboxRead(WWWItem item, object callbackFunction)
		{
			if (!CheckServerError(item))
			{
				return;
			}

			// This handler does not hide the progress dialog on either path.
			Dictionary<string, object> jsonResult = item.objDownloaded as Dictionary<string, object>;
			item.Unload();
			
			if(callbackFunction != null)
			{
				((DelegateCallbackDictionary)callbackFunction)((ServerErrorType)item.gameServerResponseError, jsonResult);
			}
		}
		
		// 인박스 아이템 받아오기
		public void RequestServerInboxGetItem(string inboxId, DelegateCallbackObjectData callbackFunction)
		{
			Dictionary<string, object> dicData = new Dictionary<string, object>();
			// The inbox entry is identified by "inbox_uid", given as a string.
			dicData.Add("inbox_uid", inboxId);
			if(isActionLog)
			{
				tempProtocalName = "/inbox/get_item";
				tempCallbackObjectData = callbackFunction;
				tempDicData = dicData;
				SyncActionLogData(ResponseActionLogSync);
			}
			else
			Request("/inbox/get_item", new WWWCallback(ResponseServerInboxGetItem, callbackFunction), dicData);	
		}
		
		public void ResponseServerInboxGetItem(WWWItem item, object callbackFunction)
		{
			// There is no CheckServerError step here; the delegate receives the item's error code
			// together with whatever dictionary objDownloaded holds.
			Dictionary<string, object> jsonResult = item.objDownloaded as Dictionary<string, object>;
			item.Unload();
			
			if(callbackFunction != null)
			{
				((DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError, jsonResult);
			}
		}
		
		/// <summary>
		/// The delegate receives the lock timestamp, or -1 when the request fails or the response
		/// fails the checks below.
		/// </summary>
		public delegate void AvailableTimeDelegate(long availableTimestamp);
		public void RequestAvailableTime(AvailableTimeDelegate callback)
		{
			// The delegate is kept in one field, so a second call before the first reply arrives
			// replaces it and both replies go to the newer delegate.
			_availableTimeCallback = callback;
			
			// The URL is built by hand from the game server URL, the uid and the current server
			// timestamp as "vv", so none of Request's error or action-log handling applies.
			string url = JWWW.instance.serverMessage.gameServerUrl + "/auth/availabletime?uid=" + JWWW.instance.uid.ToString() + "&vv=" + JWWW.instance.serverTimestamp.GetCurrerntTimestamp();
			
			// SimpleWWW is given separate success and failure handlers; FailedGetAvailableTime
			// reports -1.
			JWWW.SimpleWWW(url, null, DidGetAvailableTime, FailedGetAvailableTime);
		}
		
		private void DidGetAvailableTime(WWW p_www)
		{
			// A reply with an error returns here without calling the delegate, leaving that case
			// to FailedGetAvailableTime.
			if(p_www.error != null)	return;
			
			string hashString = null;
			// The flag starts true and each failed check below clears it; the checks do not
			// short-circuit, so all of them run.
			bool isRightHash = true;
			
			// A missing HASH header fails the check and leaves hashString null.
			if(p_www.responseHeaders.ContainsKey("HASH"))
				hashString = p_www.responseHeaders.GetString("HASH");
			else
				isRightHash = false;
			
			// Encoder.H over the trimmed body plus a fixed suffix must equal the trimmed header
			// value; a null hashString fails before H is evaluated.
			if(hashString == null || RenriVo.AssistantSystem.J.JInOut.Encoder.H(p_www.text.Trim() + "HASH_SALT_PLACEHOLDER") != hashString.Trim())
				isRightHash = false;
			
			try
			{
				// The Base64 parse only tests that the body is valid Base64; its result is
				// discarded and a FormatException clears the flag.
				System.Convert.FromBase64String(p_www.text.Trim());
			}
			catch(Exception)
			{
				isRightHash = false;
			}
			
			// Decode runs even when earlier checks failed; an empty or null result also clears the
			// flag.
			string decodeToJson = RenriVo.AssistantSystem.J.JInOut.Encoder.Decode(p_www.text.Trim());
			
			if(string.IsNullOrEmpty(decodeToJson))
				isRightHash = false;
			
			// -1 is what the delegate gets whenever any check failed.
			long availableTime = -1;
			
			if(isRightHash)
			{
				// Only a body that passed every check is parsed; the value comes from "data" then
				// "matching_lock_time".
				Dictionary<string, object> json = Json.Deserialize(decodeToJson) as Dictionary<string, object>;
				
				Dictionary<string, object> data = json.GetObject("data") as Dictionary<string, object>;
				
				availableTime = data.GetLong("matching_lock_time");
			}
			
			if(_availableTimeCallback != null)
				_availableTimeCallback(availableTime);
		}
		
		private void FailedGetAvailableTime(WWW p_www)
		{
			// The delegate gets -1 only when the WWW object reports an error.
			if(p_www.error != null)
			{
				if(_availableTimeCallback != null)
					_availableTimeCallback(-1);
			}
		}
		
		public void RequestBroadcastingMsg(Action callbackFunction)
		{
			// The delegate here is a plain Action, and Request gets an extra false argument that
			// the other requests leave at its default.
			Request("/game/broadcast", new WWWCallback(ResponseBroadcastingMsg, callbackFunction), null, false);
		}
		
		private void ResponseBroadcastingMsg(WWWItem item, object callbackFunction)
		{
			if (!CheckServerError(item))
			{
				return;
			}
			
			Dictionary<string, object> jsonResult = item.objDownloaded as Dictionary<string, object>;
			item.Unload();
			
			// The result dictionary is used without a null check, and a missing or non-list
			// "broadcast" simply adds nothing.
			if(jsonResult.ContainsKey("broadcast"))
			{
				List<object> broadcast = jsonResult["broadcast"] as List<object>;
				Dictionary<string, object> mb;
				
				if(broadcast != null)
				{
					for(int i =0; i < broadcast.Count; i++)
					{
						mb = broadcast[i] as Dictionary<string, object>;
						
						if(mb == null) continue;
						
						// Only entries newer than _lastBroadcastingTimestamp are kept, and each
						// one moves that mark forward, so repeated polls do not add the same
						// message twice. Example: with the mark at 100 and entries 90, 120, 110 in
						// that order, 90 is skipped, 120 is added and raises the mark to 120, and
						// 110 is then skipped.
						long ts = Convert.ToInt64(mb["ts"]);
						
						if(ts > _lastBroadcastingTimestamp)
						{
							_lastBroadcastingTimestamp = ts;
							BroadcastingMsg msg = new BroadcastingMsg();
							
							// Type and sub come as JSON numbers and are cast to the enums without
							// a range check.
							int type = Convert.ToInt32(mb["type"]);
							int sub = Convert.ToInt32(mb["sub"]);
							msg.ts = ts;
							msg.type = (BroadcastingMsgType)type;
							msg.subType = (BroadcastingMsgSubType)sub;
							msg.uid = Convert.ToInt32(mb["uid"]);
							msg.userName = Convert.ToString(mb["nick"]);
							
							// The meaning of "tid" depends on the type: a hero id, an equipment id
							// for both EQUIPMENT and WING3, an achievement id or the enemy guild
							// name; ATTACK, DEFENSE and unlisted types do not read it.
							switch(msg.type)
							{
							case BroadcastingMsgType.HERO:
								msg.heroId = Convert.ToString(mb["tid"]);
								break;
							case BroadcastingMsgType.EQUIPMENT:
								msg.equipmentId = Convert.ToString(mb["tid"]);
								break;
							case BroadcastingMsgType.ATTACK:
								break;
							case BroadcastingMsgType.DEFENSE:
								break;
							case BroadcastingMsgType.ACHIEVEMENT:
								msg.achievementId = Convert.ToString(mb["tid"]);
								break;
							case BroadcastingMsgType.GUILDWAR:
								msg.enemyGuildName = Convert.ToString(mb["tid"]);
								break;
							case BroadcastingMsgType.WING3:
								msg.equipmentId = Convert.ToString(mb["tid"]);
								break;
							}
							
							// New messages are appended to the shared broadcastingMsg list for the
							// UI to pick up.
							broadcastingMsg.Add(msg);
						}
					}
				}
			}
			
			// The delegate runs even when no new message was found.
			if(callbackFunction != null)
			{
				((Action)callbackFunction)();
			}
			
			NguiController.instance.HideProgressDialog();
		}
		
		public void RequestFiveRocksReward(string itemId, DelegateCallbackObjectData callbackFunction)
		{
			Dictionary<string, object> dicData = new Dictionary<string, object>();	
			
			// The key "itemId" is camel case, unlike the snake-case keys used by the other
			// requests.
			dicData.Add("itemId", itemId);
			
			Request("/5rocks/offer", new WWWCallback(ResponseFiveRocksReward, callbackFunction), dicData);
		}
		
		public void ResponseFiveRocksReward(WWWItem item, object callbackObject)
		{
			Dictionary<string, object> jsonResult = null;
			
			if (!CheckServerError(item))
			{
				jsonResult = new Dictionary<string, object>();
				// The error path gives the delegate a dictionary with only "errorcode", like
				// ResponseGetMyRecommendation.
				jsonResult.Add("errorcode", item.gameServerResponseError);
				
				if(callbackObject != null)
				{
					((DelegateCallbackObjectData)callbackObject)((ServerErrorType)item.gameServerResponseError, jsonResult);
				}
				
				return;
			}

			jsonResult = item.objDownloaded as Dictionary<string, object>;
			// Adding "errorcode" = 0 gives callers the same key on success and on error;
			// Dictionary.Add throws if the reply already contains that key.
			jsonResult.Add("errorcode", 0);

			item.Unload();
			
			if(callbackObject != null)
			{
				((DelegateCallbackObjectData)callbackObject)((ServerErrorType)item.gameServerResponseError, jsonResult);
			}
			
			NguiController.instance.HideProgressDialog();
		}
		
		// 프리셋북 불러오기
		public void RequestPresetLoad(DelegateCallbackDictionary callbackFunction)
		{	
			// The preset load sends an empty dictionary on both paths.
			Dictionary<string, object> dicData = new Dictionary<string, object>();	

			if(isActionLog)
			{
				tempProtocalName = "/game/preset/load";
				tempCallbackDictionary = callbackFunction;
				tempDicData = dicData;
				SyncActionLogData(ResponseActionLogSync);
			}
			else
			Request("/game/preset/load", new WWWCallback(ResponsePresetLoad, callbackFunction), dicData);
		}

		public void ResponsePresetLoad(WWWItem item, object callbackFunction)
		{
			// Errors reach the delegate as the error code with a null dictionary; neither preset
			// handler hides the progress dialog.
			if (!CheckServerError(item))
			{
				((DelegateCallbackDictionary)callbackFunction)((ServerErrorType)item.gameServerResponseError, null);
				return;
			}
			
			Dictionary<string, object> jsonResult = item.objDownloaded as Dictionary<string, object>;
			item.Unload();
			
			if(callbackFunction != null)
			{
				((DelegateCallbackDictionary)callbackFunction)((ServerErrorType)item.gameServerResponseError, jsonResult);
			}
		}
		
		// 프리셋북 저장
		public void RequestPresetSave(int ver, string encodedPresetData, DelegateCallbackDictionary callbackFunction)
		{	
			Dictionary<string, object> dicData = new Dictionary<string, object>();	
			// The format version and the encoded preset string are sent together under "ver" and
			// "preset".
			dicData.Add("ver", ver);
			dicData.Add("preset", encodedPresetData);
			
			if(isActionLog)
			{
				tempProtocalName = "/game/preset/save";
				tempCallbackDictionary = callbackFunction;
				tempDicData = dicData;
				SyncActionLogData(ResponseActionLogSync);
			}
			else
			Request("/game/preset/save", new WWWCallback(ResponsePresetSave, callbackFunction), dicData);
		}
		
		public void ResponsePresetSave(WWWItem item, object callbackFunction)
		{
			if (!CheckServerError(item))
			{
				((DelegateCallbackDictionary)callbackFunction)((ServerErrorType)item.gameServerResponseError, null);
				return;
			}
			
			Dictionary<string, object> jsonResult = item.objDownloaded as Dictionary<string, object>;
			item.Unload();
			
			if(callbackFunction != null)
			{
				((DelegateCallbackDictionary)callbackFunction)((ServerErrorType)item.gameServerResponseError, jsonResult);
			}
		}
		public void RequestDefenseReward( int battleId, DelegateCallbackDictionary callbackFunction)
		{
			Dictionary<string, object> dicData = new Dictionary<string, object>();	
			// The reward is tied to a battle through "battle_id".
			dicData.Add("battle_id", battleId);
			
			if(isActionLog)
			{
				tempProtocalName = "/game/reward/defense";
				tempCallbackDictionary = callbackFunction;
				tempDicData = dicData;
				SyncActionLogData(ResponseActionLogSync);
			}
			else
			Request("/game/reward/defense", new WWWCallback(ResponseDefenseReward, callbackFunction), dicData);
		}
		public void ResponseDefenseReward(WWWItem item, object callbackFunction)
		{
			// The dialog is hidden before the error check, so it is hidden on both the error path
			// and the success path.
			NguiController.instance.HideProgressDialog();

			if (!CheckServerError(item))
			{
				((DelegateCallbackDictionary)callbackFunction)((ServerErrorType)item.gameServerResponseError, null);
				return;
			}
			
			Dictionary<string, object> jsonResult = item.objDownloaded as Dictionary<string, object>;
			item.Unload();
			
			if(callbackFunction != null)
			{
				((DelegateCallbackDictionary)callbackFunction)((ServerErrorType)item.gameServerResponseError, jsonResult);
			}
		}
		
		public void RequestHarvestLeagueStatue(BgObject bgObject, DelegateCallbackDictionary callbackFunction)
		{
			Dictionary<string, object> dicData = new Dictionary<string, object>();
			// The statue is identified by the id of the BgObject, sent as "bg_uid".
			dicData.Add("bg_uid", bgObject.id);
			
			if(isActionLog)
			{
				tempProtocalName = "/bg/harvest_league_statue";
				tempCallbackDictionary = callbackFunction;
				tempDicData = dicData;
				SyncActionLogData(ResponseActionLogSync);
			}
			else
			Request("/bg/harvest_league_statue", new WWWCallback(ResponseHarvestLeagueStatue, callbackFunction), dicData);
		}
		
		
	}
}
