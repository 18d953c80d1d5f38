/*
 * Sends game-server requests for notices, broadcasts, rewards, presets, KakaoTalk and Facebook
 * friends, daily missions and chat, and turns each reply into a value for a caller's callback.
 * Most features come as a pair: a Request method builds a payload dictionary and hands Request a
 * JWWW.WWWCallback that binds the matching Response method to the caller's delegate. The Response
 * method checks the item with CheckServerError, takes objDownloaded as a dictionary, calls
 * item.Unload and invokes the delegate with the server error code. When isActionLog is true,
 * several requests instead park their path, callback and payload in the shared temp fields and
 * sync the action log first. Notice list and available time keep their callbacks in fields, so
 * only one request of each kind can be waiting at a time.
 */
using UnityEngine;
using System.Collections.Generic;
using MiniJSON;
using JInOut;

public partial class NetworkManager: MonoBehaviour 
{
	/// <summary>
	/// Receives the lock time read from the response, or -1 when the request failed or the response
	/// did not pass the checks.
	/// </summary>
	public delegate void AvailableTimeDelegate(long seconds);
	/// <summary>
	/// Reads "matching_lock_time" only if every check passes; any failed check leaves seconds at -1
	/// and that value is still sent to _availableTimeCallback.
	/// </summary>
	private void DidGetAvailableTime(WWW p_www)
	{
		// A transport error returns without calling the callback; FailedGetAvailableTime is the
		// path that reports -1 in that case.
		if (p_www.error != null)
			return;

		// Stays null when the HASH header is absent, which also makes the comparison below fail.
		string hash = null;
		// Starts true and is only ever cleared; any later check can veto the parse, but none can
		// restore it.
		bool bool_check = true;
		
		// The expected hash travels in the response header, apart from the body it covers.
		if (p_www.responseHeaders.ContainsKey("HASH"))
			hash = p_www.responseHeaders.GetString("HASH");
		else
			bool_check = false;
		
		// Hashes the trimmed body with a fixed suffix appended and compares it to the trimmed
		// header value.
		if (hash == null || Encoder.H(p_www.text.Trim() + "RESPONSE_HASH_SALT") != hash.Trim()) bool_check = false;

		// Decodes only to test that the body is valid Base64; the result is discarded and the
		// exception is just a failed check.
		try 
		{
            // A non-Base64 body throws here, and the catch turns that into bool_check = false
            // rather than letting it escape.
            System.Convert.FromBase64String(p_www.text.Trim());
		}
		catch(System.Exception)
		{
			// Decoding still runs below even after this, but its result is only parsed when
			// bool_check is still true.
			bool_check = false;
		}
		
		// Null or empty output from the decoder counts as a failed check as well.
		string decoded = Encoder.Decode(p_www.text.Trim());

		if (string.IsNullOrEmpty(decoded)) 
			bool_check = false;
		
		// -1 is the value callers get for every failure, so a real lock time is expected to be
		// zero or more.
		long seconds = -1;
		
		if (bool_check == true)
		{
		    // Expects a JSON object whose "data" member is itself an object holding
		    // matching_lock_time.
		    var json = Json.Deserialize(decoded) as Dictionary<string, System.Object>;
		    var data = json.GetObject("data") as Dictionary<string, System.Object>;
		    seconds = data.GetLong("matching_lock_time");
		}
		
		// Runs on success and on a failed check alike; only the value of seconds differs.
		if (_availableTimeCallback != null)
			_availableTimeCallback(seconds);
	}
	/// <summary>
	/// Calls back with -1 only when an error is set; a call without an error does nothing.
	/// </summary>
	private void FailedGetAvailableTime(WWW p_www)
	{
		if (p_www.error != null)
			if (_availableTimeCallback != null)
				_availableTimeCallback(-1);
	}

	/// <summary>
	/// Receives the deserialized notice array, or null on failure or when the body is not a JSON
	/// array.
	/// </summary>
	public delegate void NoticeListDelegate(List<object> list);
	
	//---------------------------
	// 게임 기능
	//---------------------------
	#region Request & Response - Notice List
	public void RequestNoticeList(NoticeListDelegate callback)
	{
		// Held in a field, so calling this again before the reply arrives replaces the callback
		// and both replies go to the newer one.
		_noticeListCallback = callback;

		// 서버에 보낼 주소를 만든다.
		string url = JWWW.instance.serverMessage.gameServerUrl + "/notice/list";
		// Uses JWWW.SimpleWWW with a null payload rather than the Request wrapper, so
		// CheckServerError and the action-log sync are not involved.
		JWWW.SimpleWWW(url, null, ResponseSuccessNoticeList, ResponseFailedNoticeList);
	}

	/// <summary>
	/// Notice list 성공 응답.
	/// </summary>
	/// <param name="p_www">P_www.</param>
	public void ResponseSuccessNoticeList(WWW p_www)
	{
		// Returns without calling back when an error is set; ResponseFailedNoticeList covers that
		// case.
		if (p_www.error != null)
			return;

		// The body is plain JSON here; a top-level value that is not an array turns into null
		// through the as cast.
		var list = Json.Deserialize(p_www.text.Trim()) as List<System.Object>;

		// The callback can receive null, so callers must check before reading the list.
		if(_noticeListCallback != null)
			_noticeListCallback(list);
	}

	/// <summary>
	/// Notice list 실패 응답.
	/// </summary>
	/// <param name="p_www">P_www.</param>
	public void ResponseFailedNoticeList(WWW p_www)
	{
		// Reports null only when an error is present, matching the success handler, which returns
		// early in that case.
		if (p_www.error != null)
			if(_noticeListCallback != null)
				_noticeListCallback(null);
	}


	#endregion



	#region Request & Response - Broadcasting Info
	
	/// <summary>
	/// Broadcasting msg를 요청한다.
	/// </summary>
	/// <param name="callbackFunction">Callback function.</param>
	public void RequestBroadcastingMsg(JWWW.DelegateCallbackNoParam callbackFunction)
	{		
		// Sends no payload and passes false in the slot where the chat requests pass
		// showProgressDialog; the response still calls HideProgressDialog.
		Request("/game/broadcast", new JWWW.WWWCallback(ResponseBroadcastingMsg, callbackFunction), null, false, null);
	}

	/// <summary>
	/// 서버로 부터전달받은 정보를 처리.
	/// </summary>
	/// <param name="item">Item.</param>
	/// <param name="callbackFunction">Callback function.</param>
	private void ResponseBroadcastingMsg(JWWW.WWWItem item, System.Object callbackFunction)
	{
		// On a server error it returns without calling the callback or hiding the progress dialog.
		if(!CheckServerError(item))
			return;

		// The local reference is taken before item.Unload, and all later reads go through it.
		Dictionary<string, System.Object> dicData = item.objDownloaded as Dictionary<string, System.Object>;
		
		// Unload runs before the broadcast list is walked, which works because dicData already
		// holds the parsed data.
		item.Unload();
		
		// A reply without "broadcast" skips straight to the callback, adding nothing to
		// broadcastingMsg.
		if(dicData.ContainsKey("broadcast"))
		{
			// A "broadcast" value that is not an array turns into null and is skipped by the check
			// below.
			var broadcastMsgs = dicData["broadcast"] as List<System.Object>;

			// Reused across iterations; entries that are not objects become null and are passed
			// over.
			Dictionary<string, System.Object> broadcasting = null;

			if(broadcastMsgs != null)
			{
				// 방송 메세지들 추출.
				for (int i = 0; i < broadcastMsgs.Count; i++)
				{
					// Each entry must carry ts, type, sub, uid and nick; the indexer throws
					// KeyNotFoundException if one is missing.
					broadcasting = broadcastMsgs[i] as Dictionary<string, System.Object>;

					// 방송 메세지의 타임스탬프(ts)가 가장 최근인것만 새로 담는다.
					if(broadcasting != null)
					{	
						// 방송 타임스탬프 체크.
						long ts = System.Convert.ToInt64(broadcasting["ts"]);
						// _lastBroadcastingTimestamp is raised as soon as a message passes, so
						// order matters: with it at 100 and ts values 120, 110, 130, the messages
						// at 120 and 130 are added and 110 is skipped.
						if(ts > _lastBroadcastingTimestamp)
						{
							// Persists across calls, so a message already shown in an earlier
							// reply is not added again.
							_lastBroadcastingTimestamp = ts;

							// Built only for messages newer than the stored timestamp; older ones
							// never reach broadcastingMsg.
							UIBroadcastingInfo.BroadcastingMsg msg = new UIBroadcastingInfo.BroadcastingMsg();

							// The raw integers are cast straight to the enums with no range check,
							// so an unknown value becomes an enum value with no named member.
							int broadcastingType = System.Convert.ToInt32(broadcasting["type"]);
							// The "sub" field maps to subType; it is read for every type,
							// including those the switch ignores.
							int broadcastingSubType = System.Convert.ToInt32(broadcasting["sub"]);

							// ts, type, subType, uid and userName are set for every accepted
							// message before the type-specific field.
							msg.ts = ts;
							// The type decides below which field the shared "tid" value goes into.
							msg.type = (UIBroadcastingInfo.BroadcastingMsgType)broadcastingType;
							// subType is stored as is; this method does not read it again.
							msg.subType = (UIBroadcastingInfo.BroadcastingMsgSubType)broadcastingSubType;
							// uid goes through Convert.ToInt32, so a value outside the int range
							// throws OverflowException.
							msg.uid = System.Convert.ToInt32(broadcasting["uid"]);
							// Convert.ToString on a null nick gives an empty string rather than
							// throwing.
							msg.userName = System.Convert.ToString(broadcasting["nick"]);

							// Routes the one "tid" field to a different member by type; types not
							// listed leave all four members unset.
							switch(msg.type)
							{
							// For HERO, tid is a hero identifier.
							case UIBroadcastingInfo.BroadcastingMsgType.HERO:
								// Stored as a string whatever its JSON type.
								msg.heroId = System.Convert.ToString(broadcasting["tid"]);
								// Each case ends with break, so only one member is set.
								break;
							// For EQUIPMENT, tid is an equipment identifier.
							case UIBroadcastingInfo.BroadcastingMsgType.EQUIPMENT:
								// Stored in equipmentId.
								msg.equipmentId = System.Convert.ToString(broadcasting["tid"]);
								// Ends the EQUIPMENT case.
								break;
							// ATTACK carries no tid-based member.
							case UIBroadcastingInfo.BroadcastingMsgType.ATTACK:
								// Ends the ATTACK case with nothing set.
								break;
							// DEFENSE also carries no tid-based member.
							case UIBroadcastingInfo.BroadcastingMsgType.DEFENSE:
								// Ends the DEFENSE case with nothing set.
								break;
							// For ACHIEVEMENT, tid is an achievement identifier.
							case UIBroadcastingInfo.BroadcastingMsgType.ACHIEVEMENT:
								// Stored in achievementId.
								msg.achievementId = System.Convert.ToString(broadcasting["tid"]);
								// Ends the ACHIEVEMENT case.
								break;
							// For GUILDWAR, tid holds the enemy guild's name rather than an id.
							case UIBroadcastingInfo.BroadcastingMsgType.GUILDWAR:
								// Stored in enemyGuildName.
								msg.enemyGuildName = System.Convert.ToString(broadcasting["tid"]);
								// Ends the GUILDWAR case.
								break;
							}

							// Appends to the shared broadcastingMsg collection, which this file
							// never clears.
							broadcastingMsg.Add(msg);
						}
						else continue;
					} 
				}
			}
		}

		// The callback takes no arguments, so callers read the new messages from broadcastingMsg
		// themselves.
		if(callbackFunction != null) ((JWWW.DelegateCallbackNoParam)callbackFunction)();

		// Hidden only after a successful reply; the early error return leaves it showing.
		NguiController.instance.HideProgressDialog(false);		
	}
	#endregion




	#region Request & Response - FiveRocks Reward
	
	/// <summary>
	/// FiveRocks 보상을 요청한다.
	/// </summary>
	/// <param name="itemId">Item id.</param>
	/// <param name="callbackFunction">Callback function.</param>
	public void RequestFiveRocksReward(string itemId, JWWW.DelegateCallbackObjectData callbackFunction)
	{
		// The payload has one field, itemId, passed through as the caller gave it.
		Dictionary<string, System.Object> dicData = new Dictionary<string, System.Object>();
		dicData.Add("itemId", itemId);
		
		// Passes true in the slot where the chat requests pass showProgressDialog, matching the
		// HideProgressDialog at the end of the response.
		Request("/5rocks/offer", new JWWW.WWWCallback(ResponseFiveRocksReward, callbackFunction), dicData, true, null);
	}
	
	/// <summary>
	/// FiveRocks 보상 응답.
	/// </summary>
	/// <param name="item">Item.</param>
	/// <param name="callbackObject">Callback object.</param>
	public void ResponseFiveRocksReward(JWWW.WWWItem item, System.Object callbackObject)
	{
		// Both paths hand the callback a dictionary carrying "errorcode", so callers can read the
		// code from the data too.
		Dictionary<string, System.Object> dicData = null;

		// On error the callback gets a new dictionary with only the error code, and the progress
		// dialog is left as it is.
		if(!CheckServerError(item))
		{
			dicData = new Dictionary<string, System.Object>();
			// Stores the raw error value; the callback's first argument carries the same value
			// cast to ServerErrorType.
			dicData.Add("errorcode", item.gameServerResponseError);
			if(callbackObject != null)
				((JWWW.DelegateCallbackObjectData)callbackObject)((JInOut.ServerErrorType)item.gameServerResponseError, dicData);

			return;
		}
		
		// Success reuses the downloaded dictionary itself and adds the code to it.
		dicData = item.objDownloaded as Dictionary<string, System.Object>;
		
		// Dictionary.Add throws if the server reply already has an "errorcode" key.
		dicData.Add("errorcode", 0);
		
		// Unload comes after the code is added, and the callback gets the dictionary through the
		// local reference.
		item.Unload();
		
		// gameServerResponseError is read after Unload as the success code.
		if(callbackObject != null) ((JWWW.DelegateCallbackObjectData)callbackObject)((JInOut.ServerErrorType)item.gameServerResponseError, dicData);
		
		// Runs only on success.
		NguiController.instance.HideProgressDialog(false);		
	}
	#endregion

	#region Request & Response - Preset

	/// <summary>
	/// Presets Lode 요청.
	/// </summary>
	/// <param name="callbackFunction">Callback function.</param>
	public void RequestPresetLoad(JWWW.DelegateCallbackDictionary callbackFunction)
	{
		// Empty payload; the server needs no input to load presets.
		Dictionary<string, System.Object> dicData = new Dictionary<string, System.Object>();
		
		// With the action log active, the load waits until SyncActionLogData finishes and
		// ResponseActionLogSync runs; this branch never builds a callback to ResponsePresetLoad.
		if (isActionLog == true)
		{
			// The temp fields are one shared slot, so a second parked request before the sync
			// finishes overwrites this one.
			tempProtocalName = "/game/preset/load";
			tempCallbackDictionary = callbackFunction;
			tempDicData = dicData;
			
			// Only the callback and three flags go to the sync; the parked request lives in the
			// temp fields.
			Main.instance.myPlayerDataManager.SyncActionLogData(ResponseActionLogSync, true, false, true);
		}
		else
			Request("/game/preset/load", new JWWW.WWWCallback(ResponsePresetLoad, callbackFunction), dicData, true, null);
	}
	
	/// <summary>
	/// Presets 로드 응답.
	/// </summary>
	/// <param name="item">Item.</param>
	/// <param name="callbackFunction">Callback function.</param>
	public void ResponsePresetLoad(JWWW.WWWItem item, System.Object callbackFunction)
	{
		// On error the callback is called without a null check and gets null data.
		if(!CheckServerError(item))
		{
			((JWWW.DelegateCallbackDictionary)callbackFunction)((JInOut.ServerErrorType)item.gameServerResponseError, null);
			return;
		}
		
		// On success the callback gets the full downloaded dictionary; this method reads nothing
		// from it.
		Dictionary<string, System.Object> dicData = item.objDownloaded as Dictionary<string, System.Object>;
		
		item.Unload();
		
		// Unlike the error path, a null callback is skipped here.
		if(callbackFunction != null) ((JWWW.DelegateCallbackDictionary)callbackFunction)((JInOut.ServerErrorType)item.gameServerResponseError, dicData);
	}

	/// <summary>
	/// Presets Save 요청.
	/// </summary>
	/// <param name="callbackFunction">Callback function.</param>
	public void RequestPresetSave(int ver, string encodedPresetData, JWWW.DelegateCallbackDictionary callbackFunction)
	{
		// The payload carries the caller's version number and already-encoded preset data; neither
		// is checked here.
		Dictionary<string, System.Object> dicData = new Dictionary<string, System.Object>();
		
		dicData.Add("ver", ver);	
		dicData.Add("preset", encodedPresetData);
		
		
		// Same action-log deferral as RequestPresetLoad, parking the save path, callback and
		// payload.
		if (isActionLog == true)
		{
			tempProtocalName = "/game/preset/save";
			tempCallbackDictionary = callbackFunction;
			tempDicData = dicData;
			
			Main.instance.myPlayerDataManager.SyncActionLogData(ResponseActionLogSync, true, false, true);
		}
		else
			Request("/game/preset/save", new JWWW.WWWCallback(ResponsePresetSave, callbackFunction), dicData, true, null);
	}
	
	/// <summary>
	/// 프리셋 저장 응답.
	/// </summary>
	/// <param name="item">Item.</param>
	/// <param name="callbackFunction">Callback function.</param>
	public void ResponsePresetSave(JWWW.WWWItem item, System.Object callbackFunction)
	{
		// Same shape as ResponsePresetLoad: null data on error, downloaded dictionary on success.
		if(!CheckServerError(item))
		{
			((JWWW.DelegateCallbackDictionary)callbackFunction)((JInOut.ServerErrorType)item.gameServerResponseError, null);
			return;
		}
		
		Dictionary<string, System.Object> dicData = item.objDownloaded as Dictionary<string, System.Object>;
		
		item.Unload();
		
		if(callbackFunction != null) ((JWWW.DelegateCallbackDictionary)callbackFunction)((JInOut.ServerErrorType)item.gameServerResponseError, dicData);
	}

	#endregion
	

	#region Request & Response - Defense Reward

	/// <summary>
	/// Asks for the defense reward of one battle, sending battleId as "battle_id".
	/// </summary>
	public void RequestDefenseReward(int battleId, JWWW.DelegateCallbackDictionary callbackFunction)
	{
		Dictionary<string, System.Object> dicData = new Dictionary<string, System.Object>();
		dicData.Add ("battle_id", battleId);

		// With the action log active, the reward request is parked in the temp fields and the
		// action log is synced first.
		if (isActionLog == true)
		{
			tempProtocalName = "/game/reward/defense";
			tempCallbackDictionary = callbackFunction;
			tempDicData = dicData;

			Main.instance.myPlayerDataManager.SyncActionLogData(ResponseActionLogSync, true, false, true);
		}
		else
			Request("/game/reward/defense", new JWWW.WWWCallback(ResponseDefenseReward, callbackFunction), dicData, true, null);
	}

	/// <summary>
	/// Passes the server's reward dictionary on to the caller, or null on error.
	/// </summary>
	public void ResponseDefenseReward(JWWW.WWWItem item, System.Object callbackFunction)
	{
		// Hides the progress dialog before the error check, so it closes on both paths.
		NguiController.instance.HideProgressDialog(false);
		if(!CheckServerError(item))
		{
			((JWWW.DelegateCallbackDictionary)callbackFunction)((JInOut.ServerErrorType)item.gameServerResponseError, null);
			return;
		}
		
		Dictionary<string, System.Object> dicData = item.objDownloaded as Dictionary<string, System.Object>;
		
		item.Unload();
		
		if(callbackFunction != null) ((JWWW.DelegateCallbackDictionary)callbackFunction)((JInOut.ServerErrorType)item.gameServerResponseError, dicData);
	}

	#endregion	

	#region Request & Response - League Statue

	/// <summary>
	/// Sends the background object's id as "bg_uid"; bgObject must not be null.
	/// </summary>
	public void RequestHarvestLeagueStatue(Player.Bg.BgObject bgObject, JWWW.DelegateCallbackDictionary callbackFunction)
	{
		Dictionary<string, System.Object> dicData = new Dictionary<string, System.Object>();
		dicData.Add("bg_uid", bgObject.id);

		// Uses the same action-log deferral as the other reward requests.
		if (isActionLog == true)
		{
			tempProtocalName = "/bg/harvest_league_statue";
			tempCallbackDictionary = callbackFunction;
			tempDicData = dicData;
		
			Main.instance.myPlayerDataManager.SyncActionLogData(ResponseActionLogSync, true, false, true);
		}
		else
			Request("/bg/harvest_league_statue", new JWWW.WWWCallback(ResponseHarvestLeagueStatue, callbackFunction), dicData, true, null);
	}
	
	/// <summary>
	/// Same flow as ResponseDefenseReward: the dialog closes first, then null or the dictionary
	/// goes to the callback.
	/// </summary>
	public void ResponseHarvestLeagueStatue(JWWW.WWWItem item, System.Object callbackFunction)
	{
		// Runs before the error check, so the dialog closes on both paths.
		NguiController.instance.HideProgressDialog(false);
		if(!CheckServerError(item))
		{
			((JWWW.DelegateCallbackDictionary)callbackFunction)((JInOut.ServerErrorType)item.gameServerResponseError, null);
			return;
		}
		
		Dictionary<string, System.Object> dicData = item.objDownloaded as Dictionary<string, System.Object>;
		
		item.Unload();
		
		if(callbackFunction != null) ((JWWW.DelegateCallbackDictionary)callbackFunction)((JInOut.ServerErrorType)item.gameServerResponseError, dicData);
	}
	#endregion
	#region Request & Response - CloudAltarSummon



	/// <summary>
	/// 구름제단 요청
	/// </summary>
	/// <param name="summonCloudAltarResultCallback">Summon cloud altar result callback.</param>
	public void RequestCloudAltarSummon(JWWW.DelegateCallbackDictionary summonCloudAltarResultCallback)
	{
		// Uses the two-argument Request overload, so payload and the other options take that
		// overload's defaults.
		Request("/cloudaltar/pray", new JWWW.WWWCallback(ResponseCloudAltarSummon, summonCloudAltarResultCallback));
	}
	
	/// <summary>
	/// 구름제단 응답
	/// </summary>
	/// <param name="item">Item.</param>
	/// <param name="callbackObject">Callback object.</param>
	public void ResponseCloudAltarSummon(JWWW.WWWItem item, System.Object callbackObject)
	{
		// On error the callback is called without a null check and gets null data.
		if(!CheckServerError(item))
		{
			((JWWW.DelegateCallbackDictionary)callbackObject)((JInOut.ServerErrorType)item.gameServerResponseError, null);
			return;
		}

		Dictionary<string, System.Object> dicData = item.objDownloaded as Dictionary<string, System.Object>;

		item.Unload();
		
		// Does not hide the progress dialog on either path.
		if(callbackObject != null) ((JWWW.DelegateCallbackDictionary)callbackObject)((JInOut.ServerErrorType)item.gameServerResponseError, dicData);
	}

	#endregion
	#region Request & Response - Check KakaoTalk
	
	/// <summary>
	/// 카카오챗 로그인 요청
	/// </summary>
	/// <param name="callback">Callback.</param>
	/// <param name="dic">Dic.</param>
	public void RequestLoginNPAWithKakao(JWWW.DelegateCallbackDictionary callback, Dictionary<string, System.Object> dic)
	{
		// The caller builds the login payload; this method passes it through untouched.
		Request("/auth/kakao", new JWWW.WWWCallback(ResponseLoginNPAWithKakao, callback), dic);
	}
	
	/// <summary>
	/// 카카오챗 로그인 응답
	/// </summary>
	/// <param name="item">Item.</param>
	/// <param name="callbackObject">Callback object.</param>
	public void ResponseLoginNPAWithKakao(JWWW.WWWItem item, object callbackObject)
	{
		// On error the callback gets null data; on success, the downloaded dictionary.
		if(!CheckServerError(item))
		{
			((JWWW.DelegateCallbackDictionary)callbackObject)((JInOut.ServerErrorType)item.gameServerResponseError, null);
			return;
		}
		
		// The caller reads the login result from this dictionary; nothing is taken from it here.
		Dictionary<string, System.Object> dicData = item.objDownloaded as Dictionary<string, System.Object>;
		
		item.Unload();
		
		if(callbackObject != null) ((JWWW.DelegateCallbackDictionary)callbackObject)((JInOut.ServerErrorType)item.gameServerResponseError, dicData);
	}
	#endregion
	#region Request & Response - Friend List Kakao

	/// <summary>
	/// 친구 리스트 요청
	/// </summary>
	/// <param name="callback">Callback.</param>
	/// <param name="dic">Dic.</param>
	public void RequestFriendListKakao(JWWW.DelegateCallbackObjectData callback, Dictionary<string, System.Object> dic)
	{
		// The caller supplies the payload dictionary as is.
		Request("/friend/list/kakao", new JWWW.WWWCallback(ResponseFriendListKakao, callback), dic);
	}
	
	/// <summary>
	/// 친구 리스트 응답
	/// </summary>
	/// <param name="item">Item.</param>
	/// <param name="callbackObject">Callback object.</param>
	public void ResponseFriendListKakao(JWWW.WWWItem item, System.Object callbackObject)
	{
		// Errors give the callback null, while a successful reply without friends gives it an
		// empty list, so callers can tell the two apart.
		if(!CheckServerError(item))
		{
			((JWWW.DelegateCallbackObjectData)callbackObject)((JInOut.ServerErrorType)item.gameServerResponseError, null);
			return;
		}

		Dictionary<string, System.Object> dicData = item.objDownloaded as Dictionary<string, System.Object>;

		item.Unload();

		// Stays empty when "friend_list" is missing or not an array.
		List<Player.Social.FriendInfo> friendList = new List<Player.Social.FriendInfo>();

		if(dicData.ContainsKey("friend_list"))
		{
			// Read with GetObject, and the as cast gives null for a non-array value.
			var friendListData = dicData.GetObject("friend_list") as List<System.Object>;

			if (friendListData != null)
			{
				foreach(var friendData in friendListData)
				{
					// Every entry is expected to be an object; the field reads below go through
					// this reference without a null check.
					var dicFriendData = friendData as Dictionary<string, System.Object>;
					
					Player.Social.FriendInfo friendInfo = new Player.Social.FriendInfo();

					friendInfo.level = dicFriendData.GetInt("level");
					friendInfo.nick = dicFriendData.GetString("nick");
					friendInfo.trophy = dicFriendData.GetInt("trophy");
					// uid is read as int here, though guild_uid on the same record is read as
					// long.
					friendInfo.uid = dicFriendData.GetInt("uid");
					// The server's boostingGold and boostingNectar go into resourceGold and
					// resourceNectar.
					friendInfo.resourceGold = dicFriendData.GetInt("boostingGold");
					friendInfo.resourceNectar = dicFriendData.GetInt("boostingNectar");
					friendInfo.guildUid = dicFriendData.GetLong("guild_uid");
					friendInfo.guildName = dicFriendData.GetString("guild_name");
					friendInfo.guildTextureId = dicFriendData.GetString("guild_symbol");
					// kakao_id fills kakaoId; the Facebook handler puts fb_id into the same field.
					friendInfo.kakaoId = dicFriendData.GetString("kakao_id");
					
					friendList.Add(friendInfo);
				}
			}
		}
		
		// Passes a List of FriendInfo as the object data, so callers must cast it back.
		if(callbackObject != null) ((JWWW.DelegateCallbackObjectData)callbackObject)((JInOut.ServerErrorType)item.gameServerResponseError, friendList);

		// Hidden only after a successful reply; the error path returns before this.
		NguiController.instance.HideProgressDialog(false);
	}
	#endregion
	#region Request & Response - Friend Inivite Kakao

	/// <summary>
	/// 친구 초대 요청
	/// </summary>
	/// <param name="callback">Callback.</param>
	public void RequestFriendInviteKakao(JWWW.DelegateCallbackDictionary callback)
	{
		// Sends an empty payload dictionary instead of null.
		Dictionary<string, System.Object> dic = new Dictionary<string, System.Object>();
		
		Request("/friend/invite/kakao", new JWWW.WWWCallback(ResponseFriendInviteKakao, callback), dic);
	}
	
	/// <summary>
	/// 친구 초대 응답
	/// </summary>
	/// <param name="item">Item.</param>
	/// <param name="callbackObject">Callback object.</param>
	private void ResponseFriendInviteKakao(JWWW.WWWItem item, System.Object callbackObject)
	{
		// Skips CheckServerError, so the callback runs on error replies too, with whatever
		// objDownloaded holds and the raw error code.
		Dictionary<string, System.Object> dicData = item.objDownloaded as Dictionary<string, System.Object>;

		item.Unload();
		
		if(callbackObject != null) ((JWWW.DelegateCallbackDictionary)callbackObject)((JInOut.ServerErrorType)item.gameServerResponseError, dicData);

		// Runs on every path, since this handler has no early return.
		NguiController.instance.HideProgressDialog(false);
	}

	#endregion

	#region Request & Response - 카카오 친구 부스팅

	/// <summary>
	/// 부스팅 요청
	/// </summary>
	/// <param name="friendUid">Friend uid.</param>
	/// <param name="resource_type">Resource_type.</param>
	/// <param name="resource_value">Resource_value.</param>
	/// <param name="callbackFunction">Callback function.</param>
	public void RequestKakaoFriendBoosting(long friendUid, string resource_type, int resource_value, JWWW.DelegateCallbackObjectData callbackFunction)
	{
		//json 초기화 
		Dictionary<string, System.Object> dicData = new Dictionary<string, System.Object>();
		
		// The friend's uid is sent as a long, though friend lists read uid as int.
		dicData.Add("friend_uid", friendUid);
		// resource_type and resource_value go to the server without checks; the reply says only
		// whether the request succeeded.
		dicData.Add("resource_type", resource_type);
		dicData.Add("resource_value", resource_value);

		// Passes true in the slot where the chat requests pass showProgressDialog; the dialog is
		// hidden only on success.
		Request("/friend/boosting/kakao", new JWWW.WWWCallback(ResponseKakaoFriendBoosting, callbackFunction), dicData, true, null);
	}
	
	/// <summary>
	/// 부스팅 응답
	/// </summary>
	/// <param name="item">Item.</param>
	/// <param name="callbackFunction">Callback function.</param>
	public void ResponseKakaoFriendBoosting(JWWW.WWWItem item, System.Object callbackFunction)
	{
		// The callback gets boolean false on error and true on success; the reply body is never
		// read.
		if(!CheckServerError(item))
		{
			((JWWW.DelegateCallbackObjectData)callbackFunction)((JInOut.ServerErrorType)item.gameServerResponseError, false);
			return;
		}
			
		// Released without reading objDownloaded.
		item.Unload();

		if(callbackFunction != null) ((JWWW.DelegateCallbackObjectData)callbackFunction)((JInOut.ServerErrorType)item.gameServerResponseError, true);

		NguiController.instance.HideProgressDialog(false);
	}
	#endregion
	#region Request & Response - Friend List Facebook
	
	/// <summary>
	/// 페이스북 친구 리스트 요청
	/// </summary>
	/// <param name="callback">Callback.</param>
	/// <param name="dic">Dic.</param>
	public void RequestFriendListFacebook(JWWW.DelegateCallbackObjectData callback, Dictionary<string, System.Object> dic)
	{
		// Same flow as the KakaoTalk friend list, on the "/friend/list/fb" path.
		Request("/friend/list/fb", new JWWW.WWWCallback(ResponseFriendListFacebook, callback), dic);
	}
	
	/// <summary>
	/// 친구 리스트 응답
	/// </summary>
	/// <param name="item">Item.</param>
	/// <param name="callbackObject">Callback object.</param>
	public void ResponseFriendListFacebook(JWWW.WWWItem item, System.Object callbackObject)
	{
		// Returns null on error and an empty list when "friends" is missing or not an array.
		if(!CheckServerError(item))
		{
			((JWWW.DelegateCallbackObjectData)callbackObject)((JInOut.ServerErrorType)item.gameServerResponseError, null);
			return;
		}

		Dictionary<string, System.Object> dicData = item.objDownloaded as Dictionary<string, System.Object>;

		item.Unload();

		List<Player.Social.FriendInfo> friendList = new List<Player.Social.FriendInfo>();

		// The Facebook reply uses "friends", not "friend_list" as in the KakaoTalk reply.
		if(dicData.ContainsKey("friends"))
		{
			var friendListData = dicData.GetObject("friends") as List<System.Object>;

			if (friendListData != null)
			{
				foreach(var friendData in friendListData)
				{
					var dicFriendData = friendData as Dictionary<string, System.Object>;
					
					Player.Social.FriendInfo friendInfo = new Player.Social.FriendInfo();

					friendInfo.level = dicFriendData.GetInt("level");
					friendInfo.nick = dicFriendData.GetString("nick");
					friendInfo.trophy = dicFriendData.GetInt("trophy");
					friendInfo.uid = dicFriendData.GetInt("uid");
					friendInfo.resourceGold = dicFriendData.GetInt("boostingGold");
					friendInfo.resourceNectar = dicFriendData.GetInt("boostingNectar");
					friendInfo.guildUid = dicFriendData.GetLong("guild_uid");
					friendInfo.guildName = dicFriendData.GetString("guild_name");
					friendInfo.guildTextureId = dicFriendData.GetString("guild_symbol");
					// Stores fb_id in kakaoId, so that field holds the platform-specific id for
					// whichever list was fetched.
					friendInfo.kakaoId = dicFriendData.GetString("fb_id");
					
					friendList.Add(friendInfo);
				}
			}
		}

		// Passes a List of FriendInfo as object data, as the KakaoTalk handler does.
		if(callbackObject != null) ((JWWW.DelegateCallbackObjectData)callbackObject)((JInOut.ServerErrorType)item.gameServerResponseError, friendList);

		NguiController.instance.HideProgressDialog(false);
	}

	#endregion
	#region Request & Response - Friend Inivite Facebook


	/// <summary>
	/// 친구 초대 요청
	/// </summary>
	/// <param name="callback">Callback.</param>
	public void RequestFriendInviteFacebook(JWWW.DelegateCallbackDictionary callback)
	{
		// Empty payload, as in the KakaoTalk invite.
		Dictionary<string, System.Object> dic = new Dictionary<string, System.Object>();
		
		Request("/friend/invite/fb", new JWWW.WWWCallback(ResponseFriendInviteFacebook, callback), dic);
	}
	
	/// <summary>
	/// 친구 초대 응답
	/// </summary>
	/// <param name="item">Item.</param>
	/// <param name="callbackObject">Callback object.</param>
	private void ResponseFriendInviteFacebook(JWWW.WWWItem item, System.Object callbackObject)
	{
		// Like the KakaoTalk invite handler, there is no CheckServerError, so error replies reach
		// the callback too.
		Dictionary<string, System.Object> dicData = item.objDownloaded as Dictionary<string, System.Object>;
		
		item.Unload();
		
		if(callbackObject != null) ((JWWW.DelegateCallbackDictionary)callbackObject)((JInOut.ServerErrorType)item.gameServerResponseError, dicData);

		// Runs on every path, since this handler has no early return.
		NguiController.instance.HideProgressDialog(false);
	}
	#endregion
	#region Request & Response - Daily Mission Reward
	
	/// <summary>
	/// Sends the mission id as "dailymission_id", parking the request behind an action-log sync
	/// when isActionLog is true.
	/// </summary>
	public void RequestDailyMissionReward(string dailyMissionId, JWWW.DelegateCallbackDictionary callback)
	{
		Dictionary<string, System.Object> dicData = new Dictionary<string, System.Object>();
		dicData.Add("dailymission_id", dailyMissionId);

		if (isActionLog == true)
		{
			tempDicData = dicData;
			tempProtocalName = "/dailymission/get_reward";
			tempCallbackDictionary = callback;
			Main.instance.myPlayerDataManager.SyncActionLogData(ResponseActionLogSync, true, false, true);
		}
		else
			Request("/dailymission/get_reward", new JWWW.WWWCallback(ResponseDailyMissionReward, callback), dicData, true, null);
	}
	
	/// <summary>
	/// 데일리 미션 보상 응답.
	/// </summary>
	/// <param name="item">Item.</param>
	/// <param name="callbackFunction">Callback function.</param>
	public void ResponseDailyMissionReward(JWWW.WWWItem item, System.Object callbackFunction)
	{
		// An error returns without calling back, so the caller hears nothing about a failed
		// reward.
		if(!CheckServerError(item))
			return;
		
		// With a null callback, item.Unload is never called.
		if(callbackFunction != null)
		{
			// Read only when someone will receive it.
			Dictionary<string, System.Object> dicData = item.objDownloaded as Dictionary<string, System.Object>;
			
			item.Unload();
			
			((JWWW.DelegateCallbackDictionary)callbackFunction)((JInOut.ServerErrorType)item.gameServerResponseError, dicData);
		}	
	}
	#endregion
	#region Request & Response - Daily reset all
	
	/// <summary>
	/// 데일리 미션 초기화 요청.
	/// </summary>
	/// <param name="callback">Callback.</param>
	public void RequestDailyMissionReset(JWWW.DelegateCallbackDictionary callback)
	{
		// Empty payload; the reset needs no parameters.
		Dictionary<string, System.Object> dicData = new Dictionary<string, System.Object>();

		// Same action-log deferral as the reward request, sharing the same temp fields.
		if (isActionLog == true)
		{
			tempDicData = dicData;
			tempProtocalName = "/dailymission/reset_all";
			tempCallbackDictionary = callback;
			Main.instance.myPlayerDataManager.SyncActionLogData(ResponseActionLogSync, true, false, true);
		}
		else
			Request("/dailymission/reset_all", new JWWW.WWWCallback(ResponseDailyMissionReset, callback), dicData, true, null);
	}
	
	/// <summary>
	/// 데일리 미션 초기화 응답.
	/// </summary>
	/// <param name="item">Item.</param>
	/// <param name="callbackFunction">Callback function.</param>
	public void ResponseDailyMissionReset(JWWW.WWWItem item, System.Object callbackFunction)
	{
		// Same as the reward handler: an error means no callback, and a null callback means no
		// Unload.
		if(!CheckServerError(item))
			return;
		
		if(callbackFunction != null)
		{
			Dictionary<string, System.Object> dicData = item.objDownloaded as Dictionary<string, System.Object>;
			
			item.Unload();
			
			((JWWW.DelegateCallbackDictionary)callbackFunction)((JInOut.ServerErrorType)item.gameServerResponseError, dicData);
		}	
	}
	#endregion




	#region Global Chatting - Local Chatting & Chatting Ban List
	/// <summary>
	/// 채팅 메세지 목록을 읽어 딕셔너리에 담는다.
	/// </summary>
	/// <param name="dataList">Data list.</param>
	public void GetChatMsg(List<System.Object> dataList, ref Dictionary<string, GlobalChattingWindow.ChattingUserMsg> dicChatUserMsg)
	{
		// A null list leaves the caller's dictionary untouched.
		if(dataList == null)
			return;
		// Entries are added in list order, keyed by message id.
		for(int i = 0; i < dataList.Count; i++)
		{
			GlobalChattingWindow.ChattingUserMsg chatUserMsg = new GlobalChattingWindow.ChattingUserMsg();

			// Each entry must be an object with an "author" object; neither reference is checked
			// for null before fields are read.
			var data = dataList[i] as Dictionary<string, System.Object>;
			chatUserMsg.id = data.GetString("id");

			chatUserMsg.created_ts = data.GetLong("created_ts");
			chatUserMsg.message = data.GetString("message");
			chatUserMsg.channel = data.GetString("channel");

			// Author fields are copied into chatUserMsg.userInfo one by one.
			var author = data.GetObject("author");
			var author_dic = author as Dictionary<string, System.Object>;
		
			chatUserMsg.userInfo.uid = author_dic.GetLong("uid");
			chatUserMsg.userInfo.level = author_dic.GetInt("level");
			chatUserMsg.userInfo.guild_symbol = author_dic.GetString("guild_symbol");
			chatUserMsg.userInfo.guild_name = author_dic.GetString("guild_name");
			chatUserMsg.userInfo.guild_uid = author_dic.GetLong("guild_uid");
			chatUserMsg.userInfo.nickname = author_dic.GetString("nickname");
		
			// The first message with a given id is kept and later duplicates are dropped, so ids
			// "a","b","a" give two entries.
			if (dicChatUserMsg.ContainsKey(chatUserMsg.id) == false)
				dicChatUserMsg.Add(chatUserMsg.id, chatUserMsg);
		}
	}

	/// <summary>
	/// 지역채팅병 채팅 방 리스트 요청
	/// </summary>
	public void RequestLocalChattingList(string countryCode, int channel, long lastgetTS, JWWW.DelegateCallbackDic<System.Object, long> callbackFunction, bool showProgressDialog = true)
	{
		// lastget_ts is the point the caller has read up to; the reply returns a new value to send
		// next time.
		Dictionary<string, System.Object> dicData = new Dictionary<string, System.Object>();

		dicData.Add("country", countryCode);
		dicData.Add("channel", channel);
		dicData.Add("lastget_ts", lastgetTS);

		// showProgressDialog lets polling callers skip the progress dialog.
		Request("/chat/local/list", new JWWW.WWWCallback(ResponseLocalChattingList, callbackFunction), dicData, showProgressDialog);
	}

	/// <summary>
	/// 지역채팅병 채팅 방 리스트 응답
	/// </summary>
	public void ResponseLocalChattingList(JWWW.WWWItem item, System.Object callbackFunction)
	{
		// On a server error, no callback runs and the dialog is not hidden here.
		if(!CheckServerError(item)) return;
		
		var dicData = item.objDownloaded as Dictionary<string, System.Object>;
		// "msgs" that is missing or not an array becomes null, and GetChatMsg then returns an
		// empty dictionary.
		var dataList = dicData.GetObject("msgs") as List<System.Object>;
		// Read before Unload, together with the message list.
		long lastgetTS = dicData.GetLong("lastget_ts");
		
		item.Unload();

		// A new dictionary for each reply, so only this reply's messages reach the callback, with
		// duplicates by id removed.
		Dictionary<string, GlobalChattingWindow.ChattingUserMsg> dicChatUserMsg = new Dictionary<string, GlobalChattingWindow.ChattingUserMsg>();
		
		GetChatMsg(dataList, ref dicChatUserMsg);
		
		// Hands back the messages together with the server's new lastget_ts.
		if(callbackFunction != null)
			((JWWW.DelegateCallbackDic<System.Object, long>)callbackFunction)(dicChatUserMsg, lastgetTS);
		
		// Runs even when the request was sent with showProgressDialog false.
		NguiController.instance.HideProgressDialog(false);
	}

	/// <summary>
	/// 지역채팅병 채팅 방 보내기 요청
	/// </summary>
	public void RequestSendLocalChattingMsg(int channel, long lastgetTS, string msg, JWWW.DelegateCallbackDic<System.Object, long> callbackFunction)
	{
		// Sends the local channel, the caller's lastget_ts and the message text; no country code
		// is sent for writes.
		Dictionary<string, System.Object> dicData = new Dictionary<string, System.Object>();

		dicData.Add("channel", channel);
		dicData.Add("lastget_ts", lastgetTS);
		dicData.Add("msg", msg);
		
		// Uses the default progress dialog setting; the reply carries the messages since
		// lastget_ts, including the one just sent if the server returns it.
		Request("/chat/local/write", new JWWW.WWWCallback(ResponseSendLocalChattingMsg, callbackFunction), dicData);
	}

	/// <summary>
	/// 지역채팅병 채팅 방 보내기 응답
	/// </summary>
	public void ResponseSendLocalChattingMsg(JWWW.WWWItem item, System.Object callbackFunction)
	{
		// An error returns without a callback, so a failed send gives the caller no signal here.
		if(!CheckServerError(item) )
			return;

		var dicData = item.objDownloaded as Dictionary<string, System.Object>;
		var dataList = dicData.GetObject("msgs") as List<System.Object>;
		long lastgetTS = dicData.GetLong("lastget_ts");

		item.Unload();
		
		// Parsed the same way as the list replies, so callers can merge both into one view.
		Dictionary<string, GlobalChattingWindow.ChattingUserMsg> dicChatUserMsg = new Dictionary<string, GlobalChattingWindow.ChattingUserMsg>();
		
		GetChatMsg(dataList, ref dicChatUserMsg);
		
		if(callbackFunction != null)
			((JWWW.DelegateCallbackDic<System.Object, long>)callbackFunction)(dicChatUserMsg, lastgetTS);
		
		NguiController.instance.HideProgressDialog(false);
	}

	/// <summary>
	/// 전체 채팅 방 리스트 요청
	/// </summary>
	public void RequestGlobalChattingList(string countryCode, int channel, long lastgetTS, JWWW.DelegateCallbackDic<System.Object, long> callbackFunction, bool showProgressDialog = true)
	{
		// Same payload as the local list request: country, channel and lastget_ts.
		Dictionary<string, System.Object> dicData = new Dictionary<string, System.Object>();
		
		dicData.Add("country", countryCode);
		dicData.Add("channel", channel);
		dicData.Add("lastget_ts", lastgetTS);

		// Only the path differs from the local request.
		Request("/chat/global/list", new JWWW.WWWCallback(ResponseGlobalChattingList, callbackFunction), dicData, showProgressDialog);
	}
	
	/// <summary>
	/// 전체 채팅 방 리스트 응답
	/// </summary>
	public void ResponseGlobalChattingList(JWWW.WWWItem item, System.Object callbackFunction)
	{
		// Same handling as ResponseLocalChattingList, for the global channel.
		if(!CheckServerError(item) )
			return;
		
		var dicData = item.objDownloaded as Dictionary<string, System.Object>;
		var dataList = dicData.GetObject("msgs") as List<System.Object>;
		long lastgetTS = dicData.GetLong("lastget_ts");
		
		item.Unload();
		
		// A new dictionary per reply; duplicate ids within it are dropped by GetChatMsg.
		Dictionary<string, GlobalChattingWindow.ChattingUserMsg> dicChatUserMsg = new Dictionary<string, GlobalChattingWindow.ChattingUserMsg>();
		
		GetChatMsg(dataList, ref dicChatUserMsg);
		
		if(callbackFunction != null)
			((JWWW.DelegateCallbackDic<System.Object, long>)callbackFunction)(dicChatUserMsg, lastgetTS);
		
		// Hidden after every successful reply.
		NguiController.instance.HideProgressDialog(false);
	}

	/// <summary>
	/// 유저의 채팅 정지 확인 
	/// </summary>
	public void RequestGetGlobalChattingBanList(JWWW.DelegateCallback<System.Object> callbackFunction)
	{
		// Sends no payload and binds ResponseGetGlobalChattingBanList with the caller's
		// single-argument callback.
		Request("/chat/ban/list", new JWWW.WWWCallback(ResponseGetGlobalChattingBanList, callbackFunction));
	}

	#endregion
}
