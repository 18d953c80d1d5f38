/*
 * Sends the guild and friend HTTP requests and turns their replies into lists, dictionaries and
 * player-data updates for the caller. Each Request method builds a request dictionary and passes
 * Request a path plus a JWWW.WWWCallback that pairs the matching Reponse handler with the caller's
 * delegate. Most handlers then run CheckServerError, read objDownloaded, call Unload, apply any
 * state, invoke the delegate and hide the progress dialog. When isActionLog is set, several guild
 * actions are not sent at once. Instead their path, callback and data go into the shared temp
 * fields, and an action-log sync is started with ResponseActionLogSync.
 */
using UnityEngine;
using Player.Social;
using System.Collections.Generic;

public partial class NetworkManager : MonoBehaviour {

	#region Guild
	/// <summary> 길드 추천 리스트 조회 </summary>
	public void RequestRecommendGuildList(JWWW.DelegateCallbackObjectData callbackFunction) {
		// The guild recommendation call sends no request dictionary; the reply is handled by
		// ReponseGuildRecommendList.
		Request("/guild/recommend", new JWWW.WWWCallback(ReponseGuildRecommendList, callbackFunction));
	}

	/// <summary>
	/// Returns the raw JSON list under "guilds" without building GuildListInfo objects, so the
	/// caller receives List&lt;object&gt; entries that are still dictionaries.
	/// </summary>
	public void ReponseGuildRecommendList(JWWW.WWWItem item, object callbackFunction) {
		// On a server error the delegate gets the error code and null data and the method returns
		// before Unload, so the later steps are skipped.
		if (false == CheckServerError(item)) {
			((JWWW.DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError, null);
			return;
		}

		Dictionary<string, object> downloaded_dic = item.objDownloaded as Dictionary<string, object>;
		item.Unload();

		// Stays null when the reply has no "guilds" key, so the caller gets null rather than an
		// empty list in that case.
		List<object> guildJsonList = null;
		if (downloaded_dic.ContainsKey("guilds")) {
			guildJsonList = downloaded_dic.GetObject("guilds") as List<object>;
		}

		// Even on success the error argument is the item's gameServerResponseError cast to
		// ServerErrorType, so callers receive whatever code the reply carried.
		if (callbackFunction != null) {
			((JWWW.DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError, guildJsonList);
		}

		// The progress dialog is hidden only after the delegate has run, so any UI the callback
		// opens appears while the dialog is still up.
		NguiController.instance.HideProgressDialog();
	}

	/// <summary> 길드 찾기 </summary>
	public void RequestFindGuild(string guildname, JWWW.DelegateCallbackObjectData callbackFunction) {
		Dictionary<string, object> requestData = new Dictionary<string, object>();
		// The search text is sent under "keyword" exactly as passed, with no trimming or empty
		// check here.
		requestData.Add("keyword", guildname);
		Request("/guild/find", new JWWW.WWWCallback(ResponseFindGuild, callbackFunction), requestData);
	}

	/// <summary>
	/// Unlike the recommendation handler, this one turns each guild entry into a
	/// GuildListComponent.GuildListInfo through DeserializeGuildListInfo.
	/// </summary>
	public void ResponseFindGuild(JWWW.WWWItem item, object callbackFunction) {
		if (false == CheckServerError(item)) {
			((JWWW.DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError, null);
			return;
		}

		Dictionary<string, object> downloaded_dic = item.objDownloaded as Dictionary<string, object>;
		item.Unload();

		// Created before the key check, so a reply without "guilds" gives the caller an empty list
		// instead of null.
		List<GuildListComponent.GuildListInfo> guildList = new List<GuildListComponent.GuildListInfo>();
		List<object> guildJsonList = null;
		if (downloaded_dic.ContainsKey("guilds")) {
			guildJsonList = downloaded_dic.GetObject("guilds") as List<object>;
			// The result keeps the server's order. For example, three entries in "guilds" become
			// three GuildListInfo objects at indexes 0, 1 and 2.
			foreach (object o in guildJsonList) {
				Dictionary<string, object> guildInfoDic = o as Dictionary<string, object>;
				GuildListComponent.GuildListInfo guildInfo = new GuildListComponent.GuildListInfo();
				guildInfo.DeserializeGuildListInfo(guildInfoDic);
				guildList.Add(guildInfo);
			}
		}

		if (callbackFunction != null) {
			((JWWW.DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError, guildList);
		}

		NguiController.instance.HideProgressDialog();
	}

	/// <summary> 길드 정보 조회 </summary>
	/// <param name="oid"> 길드 oid </param>
	/// <param name="isMember"> false는 리더보드에서 길드 조회할 경우 </param>
	public void RequestGuildInfo(long oid, JWWW.DelegateCallbackDictionary callbackFunction, bool isMember = true) {
		Dictionary<string, object> jsonData = new Dictionary<string, object>();
		// The guild id goes out as "guild_uid", with "is_member" alongside it, so the server can
		// tell a member lookup from an outside one.
		jsonData.Add("guild_uid", oid);
		jsonData.Add("is_member", isMember);
		Request("/guild/info", new JWWW.WWWCallback(ReponseGuildInfo, callbackFunction), jsonData);
	}

	/// <summary>
	/// Passes only the inner "guild" dictionary to a DelegateCallbackDictionary, not the whole
	/// reply.
	/// </summary>
	public void ReponseGuildInfo(JWWW.WWWItem item, object callbackFunction) {
		if (false == CheckServerError(item)) {
			((JWWW.DelegateCallbackDictionary)callbackFunction)((ServerErrorType)item.gameServerResponseError, null);
			return;
		}

		Dictionary<string, object> downloaded_dic = item.objDownloaded as Dictionary<string, object>;
		item.Unload();

		// Stays null when the reply has no "guild" key, so callers must handle a successful call
		// that carries null data.
		Dictionary<string, object> data = null;
		if (downloaded_dic.ContainsKey("guild")) {
			data = downloaded_dic.GetObject("guild") as Dictionary<string, object>;
		}

		if (callbackFunction != null) {
			((JWWW.DelegateCallbackDictionary)callbackFunction)((ServerErrorType)item.gameServerResponseError, data);
		}

		NguiController.instance.HideProgressDialog();
	}

	/// <summary> 길드 생성 </summary>
	public void RequestGuildCreate(Dictionary<string, object> guildInfo, JWWW.DelegateCallbackObjectData callbackFunction) {
		// In action-log mode the create request is held back. The path, callback and guild data go
		// into tempProtocalName, tempCallbackObjectData and tempDicData, the sync is started, and
		// nothing is sent here. A later deferred call overwrites these three fields.
		if(isActionLog) {
			tempProtocalName = "/guild/create";
			tempCallbackObjectData = callbackFunction;
			tempDicData = guildInfo;
			Main.instance.myPlayerDataManager.SyncActionLogData(ResponseActionLogSync, true, false, true);
			return;
		}
		// Without action-log mode the guildInfo dictionary is sent unchanged as the request body.
		Request("/guild/create", new JWWW.WWWCallback(ReponseGuildCreate, callbackFunction), guildInfo);
	}

	public void ReponseGuildCreate(JWWW.WWWItem item, object callbackFunction) {
		if (false == CheckServerError(item)) {
			((JWWW.DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError, null);
			return;
		}

		Dictionary<string, object> data = item.objDownloaded as Dictionary<string, object>;
		item.Unload();

		// PlayerData 반영
		if (data.ContainsKey("cur_guild_uid")) {
			// Each of cur_guild_uid, is_master and joined_time is copied into the player's basic
			// data only when its key is present; a missing key leaves that field at its previous
			// value. The delegate then receives null data, so callers read the new guild state
			// from playerData.
			Main.instance.myPlayerDataManager.playerData.basicData.guildUid = data.GetLong("cur_guild_uid");
		}
		if (data.ContainsKey("is_master")) {
			Main.instance.myPlayerDataManager.playerData.basicData.isMaster = data.GetBool("is_master");
		}
		if (data.ContainsKey("joined_time")) {
			Main.instance.myPlayerDataManager.playerData.basicData.joinedTime = data.GetLong("joined_time");
		}

		if (callbackFunction != null) {
			((JWWW.DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError, null);
		}

		NguiController.instance.HideProgressDialog();
	}

	/// <summary> 길드 수정 </summary>
	public void RequestGuildEdit(Dictionary<string, object> guildEditInfo, JWWW.DelegateCallbackObjectData callbackFunction) {
		// Deferred the same way as guild creation, with "/guild/modify" as the stored path.
		if(isActionLog) {
			tempProtocalName = "/guild/modify";
			tempCallbackObjectData = callbackFunction;
			tempDicData = guildEditInfo;
			Main.instance.myPlayerDataManager.SyncActionLogData(ResponseActionLogSync, true, false, true);
			return;
		}
		Request("/guild/modify", new JWWW.WWWCallback(ReponseGuildEdit, callbackFunction), guildEditInfo);
	}

	public void ReponseGuildEdit(JWWW.WWWItem item, object callbackFunction) {
		if (false == CheckServerError(item)) {
			((JWWW.DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError, null);
			return;
		}

		Dictionary<string, object> data = item.objDownloaded as Dictionary<string, object>;
		item.Unload();

		// Without an "updated" key, neither the player data nor the guild data manager is changed,
		// but the callback still runs.
		if (data.ContainsKey("updated")) {
			Dictionary<string, object> ModifyInfo = data.GetObject("updated") as Dictionary<string, object>;
			// The guild uid and symbol are written both to the player's basic data and to
			// guildDataManager.myGuildData, so the two copies hold the same values after an edit.
			// For example, symbol "a" becomes guildSymbol and guildTextureId alike.
			Main.instance.myPlayerDataManager.playerData.basicData.guildUid = 	ModifyInfo.GetLong("guild_uid");
			Main.instance.myPlayerDataManager.playerData.basicData.guildSymbol = ModifyInfo.GetString("symbol");
                Main.instance.guildDataManager.myGuildData.guildUid = ModifyInfo.GetLong("guild_uid");
				Main.instance.guildDataManager.myGuildData.guildTextureId = ModifyInfo.GetString("symbol");
		}

		if (callbackFunction != null) {
			((JWWW.DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError, null);
		}

		NguiController.instance.HideProgressDialog();
	}
	#endregion

	#region Guild Join leave
	/// <summary> 길드 가입 </summary>
	public void RequestGuildJoin(object oid, JWWW.DelegateCallbackObjectData callbackFunction) {
		// The request body is built before the action-log check, so the deferred path stores this
		// same dictionary in tempDicData.
		Dictionary<string, object> guildOid = new Dictionary<string, object>();
		guildOid.Add("guild_uid", oid);
		if(isActionLog) {
			tempProtocalName = "/guild/join";
			tempCallbackObjectData = callbackFunction;
			tempDicData = guildOid;
			Main.instance.myPlayerDataManager.SyncActionLogData(ResponseActionLogSync, true, false, true);
			return;
		}
		// The oid is passed through as an object, so the server receives whatever type the caller
		// supplied under "guild_uid".
		Request("/guild/join", new JWWW.WWWCallback(ReponseGuildJoin, callbackFunction), guildOid);
	}

	/// <summary>
	/// Applies the same three player-data fields as the create handler, each only when its key is
	/// present.
	/// </summary>
	public void ReponseGuildJoin(JWWW.WWWItem item, object callbackFunction) {
		if (false == CheckServerError(item)) {
			((JWWW.DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError, null);
			return;
		}

		Dictionary<string, object> data = item.objDownloaded as Dictionary<string, object>;
		item.Unload();

		// PlayerData 반영
		if (data.ContainsKey("cur_guild_uid")) {
			Main.instance.myPlayerDataManager.playerData.basicData.guildUid = data.GetLong("cur_guild_uid");
		}
		if (data.ContainsKey("is_master")) {
			Main.instance.myPlayerDataManager.playerData.basicData.isMaster = data.GetBool("is_master");
		}
		if (data.ContainsKey("joined_time")) {
			Main.instance.myPlayerDataManager.playerData.basicData.joinedTime = data.GetLong("joined_time");
		}

		if (callbackFunction != null) {
			((JWWW.DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError, null);
		}

		NguiController.instance.HideProgressDialog();
	}

	/// <summary> 길드 탈퇴 </summary>
	public void RequestGuildLeave(object oid, JWWW.DelegateCallbackObjectData callbackFunction) {
		// Built before the action-log check, as in the join request, so the deferred and direct
		// paths carry the same body.
		Dictionary<string, object> guildOid = new Dictionary<string, object>();
		guildOid.Add("guild_uid", oid);
		if(isActionLog) {
			tempProtocalName = "/guild/leave";
			tempCallbackObjectData = callbackFunction;
			tempDicData = guildOid;
			Main.instance.myPlayerDataManager.SyncActionLogData(ResponseActionLogSync, true, false, true);
			return;
		}
		Request("/guild/leave", new JWWW.WWWCallback(ReponseGuildLeave, callbackFunction), guildOid);
	}

	/// <summary>
	/// Updates guildUid and isMaster only; joinedTime is not touched by this handler.
	/// </summary>
	public void ReponseGuildLeave(JWWW.WWWItem item, object callbackFunction) {
		if (false == CheckServerError(item)) {
			((JWWW.DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError, null);
			return;
		}

		Dictionary<string, object> data = item.objDownloaded as Dictionary<string, object>;
		item.Unload();

		// PlayerData 반영
		if (data.ContainsKey("cur_guild_uid")) {
			Main.instance.myPlayerDataManager.playerData.basicData.guildUid = data.GetLong("cur_guild_uid");
		}
		if (data.ContainsKey("is_master")) {
			Main.instance.myPlayerDataManager.playerData.basicData.isMaster = data.GetBool("is_master");
		}

		if (callbackFunction != null) {
			((JWWW.DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError, null);
		}

		NguiController.instance.HideProgressDialog();
	}

	/// <summary> 길드 유저 강퇴 </summary>
	public void RequestGuildUserBan(Dictionary<string, object> p_DicData, JWWW.DelegateCallbackObjectData callbackFunction) {
		// Deferred through the action-log sync with "/guild/kickout" as the stored path, holding
		// the caller's dictionary as given.
		if(isActionLog) {
			tempProtocalName = "/guild/kickout";
			tempCallbackObjectData = callbackFunction;
			tempDicData = p_DicData;
			Main.instance.myPlayerDataManager.SyncActionLogData(ResponseActionLogSync, true, false, true);
			return;
		}
		Request("/guild/kickout", new JWWW.WWWCallback(ReponseGuildLeave, callbackFunction), p_DicData);        
	}

	/// <summary>
	/// Reads no data from the reply. It unloads the item and passes null to the delegate.
	/// </summary>
	public void ReponseGuildUserBan (JWWW.WWWItem item, object callbackFunction) {
		if (false == CheckServerError(item)) {
			((JWWW.DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError, null);
			return;
		}
		item.Unload();

		if (callbackFunction != null) {
			((JWWW.DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError, null);
		}
		NguiController.instance.HideProgressDialog();
	}
	#endregion

	#region Guild chat
	/// <summary> 길드 채팅 조회 </summary>
	public void RequestGuildChatList(object oid, JWWW.DelegateCallbackObjectData callbackFunction) {
		// Only the guild id is sent. The extra false argument to Request is passed through as is.
		Dictionary<string, object> requestData = new Dictionary<string, object>();
		requestData.Add("guild_uid", oid);
		Request("/guild/msg/list", new JWWW.WWWCallback(ReponseGuildChatList, callbackFunction), requestData, false);
	}

	/// <summary>
	/// Builds typed message objects from "messages" and skips entries it cannot place. This handler
	/// does not call HideProgressDialog itself.
	/// </summary>
	public void ReponseGuildChatList(JWWW.WWWItem item, object callbackFunction) {
		if (false == CheckServerError(item)) {
			((JWWW.DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError, null);
			return;
		}

		Dictionary<string, object> downloaded_dic = item.objDownloaded as Dictionary<string, object>;
		item.Unload();

		// Created before the key check, so a reply with no "messages" gives an empty list.
		List<Player.Basic.BasicData.MsgInfo> chatList = new List<Player.Basic.BasicData.MsgInfo>();

		if (downloaded_dic.ContainsKey("messages")) {
			List<object> chatJsonList = downloaded_dic.GetObject("messages") as List<object>;
			foreach (object o in chatJsonList) {
				Dictionary<string, object> chatInfo = o as Dictionary<string, object>;
				Player.Basic.BasicData.MsgInfo data = null;
				// Entries without a "type" key keep data null and are dropped from the result.
				if (chatInfo.ContainsKey("type")) {
					// The message's type string is looked up in the player's msgTypeTable, and the
					// stored value is unboxed as int before the cast to GuildMsgType. The table is
					// therefore what maps server type names to enum values.
					Player.Guild.GuildMsgType msgType = (Player.Guild.GuildMsgType)(int)Main.instance.myPlayerDataManager.playerData.basicData.msgTypeTable.GetObject(chatInfo.GetString("type"));
					// Most types share the plain MsgInfo. BATTLELOG gets the ReplayMsgInfo
					// subtype, and any value not listed falls through with data still null.
					switch (msgType) {
						case Player.Guild.GuildMsgType.CHAT:
						case Player.Guild.GuildMsgType.ROLE:
						case Player.Guild.GuildMsgType.HANDOVER:
						case Player.Guild.GuildMsgType.CREATE:
						case Player.Guild.GuildMsgType.JOIN:
						case Player.Guild.GuildMsgType.LEAVE:
						case Player.Guild.GuildMsgType.KICKOUT:
						case Player.Guild.GuildMsgType.HISTORY:
						case Player.Guild.GuildMsgType.DONATE:
						case Player.Guild.GuildMsgType.GUILDWAR:
							data = new Player.Basic.BasicData.MsgInfo();
							break;
						case Player.Guild.GuildMsgType.BATTLELOG:
							data = new Player.Basic.BasicData.ReplayMsgInfo();
							break;
						// HERO messages are matched on purpose but get no object, so they never
						// reach the chat list.
						case Player.Guild.GuildMsgType.HERO:
							break;
					}
				}
				// Only entries that got an object are loaded and added. For example, a CHAT, a
				// HERO and a BATTLELOG entry give a list of two, a MsgInfo then a ReplayMsgInfo.
				if (data != null) {
					data.loadFromDictionary(chatInfo);
					chatList.Add(data);
				}
			}
		}

		if (callbackFunction != null) {
			((JWWW.DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError, chatList);
		}
	}

	/// <summary> 길드 채팅 새소식 조회 </summary>
	public void RequestChatNews(Dictionary<string, object> p_DicData, JWWW.DelegateCallbackObjectData callbackFunction) {
		// The caller's dictionary is sent unchanged, with the same extra false argument as the
		// chat list request.
		Request("/guild/msg/news", new JWWW.WWWCallback(ReponseChatNews, callbackFunction), p_DicData, false);
	}

	public void ReponseChatNews(JWWW.WWWItem item, object callbackFunction) {
		if (false == CheckServerError(item)) {
			((JWWW.DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError, null);
			return;
		}

		Dictionary<string, object> downloaded_dic = item.objDownloaded as Dictionary<string, object>;
		item.Unload();

		// Hands the whole reply dictionary to the caller without reading any keys.
		if (callbackFunction != null) {
			((JWWW.DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError, downloaded_dic);
		}
		NguiController.instance.HideProgressDialog();
	}

	/// <summary> 길드 공지사항 수정 </summary>
	public void RequestNotificationUpdate(string oid, string message, JWWW.DelegateCallbackObjectData callbackFunction) {
		Dictionary<string, object> requestData = new Dictionary<string, object>();
		// The guild id comes from the player's basic data, not from the oid parameter; oid is sent
		// only as "notify_id".
		requestData.Add("guild_uid", Main.instance.myPlayerDataManager.playerData.basicData.guildUid);
		requestData.Add("notify_id", oid);
		requestData.Add("message", message);

		Request("/guild/notify/update", new JWWW.WWWCallback(ReponseNotificationUpdate, callbackFunction), requestData);
	}

	/// <summary>
	/// Like the news handler, passes the full reply dictionary through unparsed.
	/// </summary>
	public void ReponseNotificationUpdate(JWWW.WWWItem item, object callbackFunction) {
		if (false == CheckServerError(item)) {
			((JWWW.DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError, null);
			return;
		}

		Dictionary<string, object> downloaded_dic = item.objDownloaded as Dictionary<string, object>;
		item.Unload();

		if (callbackFunction != null) {
			((JWWW.DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError, downloaded_dic);
		}
		NguiController.instance.HideProgressDialog();
	}

    /// <summary> 길드 노티 채팅으로 전송 </summary>
    public void RequestGuildNotifyPush(JWWW.DelegateCallbackObjectData callbackFunction) {
        Dictionary<string, object> requestData = new Dictionary<string, object>();
        // Both values are read from the player's basic data when the request is built, so
        // notifyMessage must already hold the text to push.
        requestData.Add("guild_uid", Main.instance.myPlayerDataManager.playerData.basicData.guildUid);
        requestData.Add("message", Main.instance.myPlayerDataManager.playerData.basicData.notifyMessage);

        Request("/guild/notify/push", new JWWW.WWWCallback(ReponseGuildNotifyPush, callbackFunction), requestData);
    }

    public void ReponseGuildNotifyPush(JWWW.WWWItem item, object callbackFunction) {
        if (false == CheckServerError(item)) {
            ((JWWW.DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError, null);
            return;
        }

        Dictionary<string, object> downloaded_dic = item.objDownloaded as Dictionary<string, object>;
        item.Unload();

        if (callbackFunction != null) {
            ((JWWW.DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError, downloaded_dic);
        }
        NguiController.instance.HideProgressDialog();
    }

	/// <summary> 길드 채팅 전송 </summary>
	public void RequestGuildChatSend(Dictionary<string, object> p_dic, JWWW.DelegateCallbackObjectData callbackFunction) {
        // Chat sends are deferred through the action-log sync like the other guild actions,
        // holding p_dic as the request body.
        if(isActionLog) {
			tempProtocalName = "/guild/msg/send";
			tempCallbackObjectData = callbackFunction;
			tempDicData = p_dic;
			Main.instance.myPlayerDataManager.SyncActionLogData(ResponseActionLogSync, true, false, true);
			return;
		}
		Request("/guild/msg/send", new JWWW.WWWCallback(ReponseGuildChatSend, callbackFunction), p_dic);
	}

	/// <summary>
	/// Reads nothing from the reply and passes null data on success.
	/// </summary>
	public void ReponseGuildChatSend(JWWW.WWWItem item, object callbackFunction) {
		if (false == CheckServerError(item)) {
			((JWWW.DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError, null);
			return;
		}
		if (callbackFunction != null) {
			((JWWW.DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError, null);
		}
		NguiController.instance.HideProgressDialog();
	}
	#endregion

    #region Friends
    /// <summary> 친구 수락 </summary>
    public void RequestFriendAccept(long friendUid, bool allow, JWWW.DelegateCallbackObjectData callbackFunction) {
        // The decision travels as the boolean "allow" together with "friend_uid", so the same
        // endpoint handles both answers.
        Dictionary<string, object> requestData = new Dictionary<string, object>();
        requestData.Add("friend_uid", friendUid);
        requestData.Add("allow", allow);
        Request("/friend/accept", new JWWW.WWWCallback(ReponseFriendAccept, callbackFunction), requestData);
    }

    public void ReponseFriendAccept(JWWW.WWWItem item, object callbackFunction) {
        // The error code is read before CheckServerError so the same value feeds both branches.
        ServerErrorType errorType = (ServerErrorType)item.gameServerResponseError;

        if (false == CheckServerError(item)) {
            // On failure the data argument is the error code as an int. Together with 0 on success
            // this gives callers a single integer result; for example, a failed reply with code 5
            // passes data 5.
            if (null != callbackFunction) {
                ((JWWW.DelegateCallbackObjectData)callbackFunction)(errorType, (int)errorType);
            }
            return;
        }

        // On success the reply body is not read; the call only unloads the item and reports data
        // 0.
        item.Unload();
        if (callbackFunction != null) {
            ((JWWW.DelegateCallbackObjectData)callbackFunction)(errorType, 0);
        }
        NguiController.instance.HideProgressDialog();
    }

    /// <summary> 친구 삭제 </summary>
    public void RequestFriendDelete(long friendUid, JWWW.DelegateCallbackObjectData callbackFunction) {
        Dictionary<string, object> requestData = new Dictionary<string, object>();
        requestData.Add("friend_uid", friendUid);

        Request("/friend/delete", new JWWW.WWWCallback(ReponseFriendDelete, callbackFunction), requestData);
    }

    public void ReponseFriendDelete(JWWW.WWWItem item, object callbackFunction) {
        if (false == CheckServerError(item)) {
            // Failure reports false as the data value and success reports true, so callers can
            // test the data alone.
            if (null != callbackFunction) {
                ((JWWW.DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError, false);
            }
            return;
        }

        item.Unload();

        if (callbackFunction != null) {
            ((JWWW.DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError, true);
        }

        NguiController.instance.HideProgressDialog();
    }

    /// <summary> 친구 목록 조회 </summary>
    public void RequestFriendList(JWWW.DelegateCallbackObjectData callbackFunction) {
        // Null is passed as the request data, so the friend list call carries no body fields.
        Request("/friend/list", new JWWW.WWWCallback(ReponseFriendList, callbackFunction), null);
    }

    public void ReponseFriendList(JWWW.WWWItem item, object callbackFunction) {
        if (false == CheckServerError(item)) {
            ((JWWW.DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError, null);
            return;
        }

        Dictionary<string, object> downloaded_dic = item.objDownloaded as Dictionary<string, object>;
        item.Unload();

        // Created before the key check, so a reply without "friendList" gives an empty list.
        List<FriendInfo> friendList = new List<FriendInfo>();
        if (downloaded_dic.ContainsKey("friendList")) {
            List<object> friendListJson = downloaded_dic.GetObject("friendList") as List<object>;
            foreach (object o in friendListJson) {
                Dictionary<string, object> friendInfoDic = o as Dictionary<string, object>;
                FriendInfo friendInfo = new FriendInfo();
                // The reply's "isNew", "boostingGold" and "boostingNectar" keys are stored under
                // the differently named fields newuser, resourceGold and resourceNectar.
                friendInfo.boostingTime = friendInfoDic.GetLong("boostingTime");
                friendInfo.newuser = friendInfoDic.GetBool("isNew");
                friendInfo.level = friendInfoDic.GetInt("level");
                friendInfo.nick = friendInfoDic.GetString("nick");
                friendInfo.relationTime = friendInfoDic.GetLong("relationTime");
                friendInfo.lastLoginTime = friendInfoDic.GetLong("lastLoginTime");
                friendInfo.trophy = friendInfoDic.GetInt("trophy");
                // The user uid is read with GetInt, while guild_uid on the next lines is read with
                // GetLong.
                friendInfo.uid = friendInfoDic.GetInt("uid");
                friendInfo.resourceGold = friendInfoDic.GetInt("boostingGold");
                friendInfo.resourceNectar = friendInfoDic.GetInt("boostingNectar");
                friendInfo.guildUid = friendInfoDic.GetLong("guild_uid");
                friendInfo.guildName = friendInfoDic.GetString("guild_name");
                friendInfo.guildTextureId = friendInfoDic.GetString("guild_symbol");
                friendList.Add(friendInfo);
            }
        }

        if (callbackFunction != null) {
            ((JWWW.DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError, friendList);
        }

        NguiController.instance.HideProgressDialog();
    }

    /// <summary> 친구 추천 리스트 조회 </summary>
    public void RequestFriendRecommendList(JWWW.DelegateCallbackObjectData callbackFunction) {
        Request("/friend/recommend", new JWWW.WWWCallback(ReponseFriendRecommendList, callbackFunction));
    }

    public void ReponseFriendRecommendList(JWWW.WWWItem item, object callbackFunction) {
        if (false == CheckServerError(item)) {
            ((JWWW.DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError, null);
            return;
        }

        Dictionary<string, object> downloaded_dic = item.objDownloaded as Dictionary<string, object>;
        item.Unload();

        // Recommendation entries fill only the level, nick, trophy, uid and guild fields. The
        // boosting, relation and login fields keep FriendInfo's default values.
        List<FriendInfo> recommendList = new List<FriendInfo>();
        if (downloaded_dic.ContainsKey("recommendList")) {
            List<object> recommendListJson = downloaded_dic.GetObject("recommendList") as List<object>;
            foreach (object o in recommendListJson) {
                Dictionary<string, object> friendInfoDic = o as Dictionary<string, object>;
                FriendInfo friendInfo = new FriendInfo();
                friendInfo.level = friendInfoDic.GetInt("level");
                friendInfo.nick = friendInfoDic.GetString("nick");
                friendInfo.trophy = friendInfoDic.GetInt("trophy");
                friendInfo.uid = friendInfoDic.GetInt("uid");
                friendInfo.guildUid = friendInfoDic.GetLong("guild_uid");
                friendInfo.guildName = friendInfoDic.GetString("guild_name");
                friendInfo.guildTextureId = friendInfoDic.GetString("guild_symbol");
                recommendList.Add(friendInfo);
            }
        }

        if (callbackFunction != null) {
            ((JWWW.DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError, recommendList);
        }

        NguiController.instance.HideProgressDialog();
    }

    /// <summary> 친구 요청 전송 </summary>
    public void RequestFriendRequest(long friendUid, JWWW.DelegateCallbackObjectData callbackFunction) {
        Dictionary<string, object> requestData = new Dictionary<string, object>();
        // Only the target uid is sent; a true or false result reports whether the server accepted
        // the request.
        requestData.Add("friend_uid", friendUid);

        Request("/friend/request", new JWWW.WWWCallback(ReponseFriendRequest, callbackFunction), requestData);
    }

    public void ReponseFriendRequest(JWWW.WWWItem item, object callbackFunction) {
        if (false == CheckServerError(item)) {
            if (null != callbackFunction) {
                ((JWWW.DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError, false);
            }
            return;
        }

        item.Unload();
        if (callbackFunction != null) {
            ((JWWW.DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError, true);
        }
        NguiController.instance.HideProgressDialog();
    }

    /// <summary> 친구 요청 대기 리스트 조회 </summary>
    public void RequestFriendWaitingList(JWWW.DelegateCallbackObjectData callbackFunction) {
        Request("/friend/waiting", new JWWW.WWWCallback(ReponseFriendWaitingList, callbackFunction));
    }

    public void ReponseFriendWaitingList(JWWW.WWWItem item, object callbackFunction) {
        if (false == CheckServerError(item)) {
            ((JWWW.DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError, null);
            return;
        }

        Dictionary<string, object> downloaded_dic = item.objDownloaded as Dictionary<string, object>;
        item.Unload();

        // Created before the key check, so a reply without "waitingList" gives an empty list.
        List<FriendInfo> waitingList = new List<FriendInfo>();
        if (downloaded_dic.ContainsKey("waitingList")) {
            List<object> waitingListJson = downloaded_dic.GetObject("waitingList") as List<object>;
            foreach (object o in waitingListJson) {
                Dictionary<string, object> friendInfoDic = o as Dictionary<string, object>;
                FriendInfo friendInfo = new FriendInfo();
                // Waiting entries are read with the dictionary indexer rather than the Get
                // helpers. Each of the seven keys must be present, or the indexer throws
                // KeyNotFoundException. A value that is not a string gives null through the as
                // casts.
                friendInfo.level = System.Convert.ToInt32(friendInfoDic["level"]);
                friendInfo.nick = friendInfoDic["nick"] as string;
                friendInfo.trophy = System.Convert.ToInt32(friendInfoDic["trophy"]);
                friendInfo.uid = System.Convert.ToInt32(friendInfoDic["uid"]);
                // guild_uid is converted to long to match the long field, so a guild uid above
                // int.MaxValue (2,147,483,647) is parsed without overflow.
                friendInfo.guildUid = System.Convert.ToInt64(friendInfoDic["guild_uid"]);
                friendInfo.guildName = friendInfoDic["guild_name"] as string;
                friendInfo.guildTextureId = friendInfoDic["guild_symbol"] as string;
                waitingList.Add(friendInfo);
            }
        }

        if (callbackFunction != null) {
            ((JWWW.DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError, waitingList);
        }

        NguiController.instance.HideProgressDialog();
    }

    /// <summary> 상대 유저 정보 조회 </summary>
    public void RequestUserInfo(object uid, JWWW.DelegateCallbackObjectData callbackFunction) {
        Dictionary<string, object> requestData = new Dictionary<string, object>();
        // The uid is passed through as an object under "target_uid", in whatever type the caller
        // supplied.
        requestData.Add("target_uid", uid);

        Request("/friend/info", new JWWW.WWWCallback(ReponseUserInfoRequest, callbackFunction), requestData);
    }

    /// <summary>
    /// On failure the data is false; on success it is the whole reply dictionary. Callers must
    /// check the type of the data before using it.
    /// </summary>
    public void ReponseUserInfoRequest(JWWW.WWWItem item, object callbackFunction) {
        if (false == CheckServerError(item)) {
            if (null != callbackFunction) {
                ((JWWW.DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError, false);
            }
            return;
        }

        Dictionary<string, object> downloaded_dic = item.objDownloaded as Dictionary<string, object>;
        item.Unload();

        if (callbackFunction != null) {
            ((JWWW.DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError, downloaded_dic);
        }

        NguiController.instance.HideProgressDialog();
    }
    #endregion
}
