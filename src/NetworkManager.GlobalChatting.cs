/*
 * Wraps the server calls for the global chat ban list, adding and removing a ban, sending a chat
 * message, changing the country code and starting a practice match. Each Request method packs its
 * arguments into a post dictionary and gives Request a WWWCallback that pairs the matching
 * Response method with the caller's delegate. On success the Response method casts that object
 * back to the delegate type it was created with, reads the downloaded dictionary, calls
 * item.Unload, invokes the delegate and hides the progress dialog. The cast in each Response
 * method must match the delegate type its Request passed in, or the cast throws
 * InvalidCastException.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;

public partial class NetworkManager : MonoBehaviour
{
	///////////////////////////////////////////////////////////////////////////
	#region 글로벌 채팅의 차단 정보를 가져온다.
	public void ResponseGetGlobalChattingBanList(JWWW.WWWItem item, object callbackFunction)
	{
		// When CheckServerError reports a failure the caller gets null instead of a list, so null
		// marks failure while an empty list means no users are banned.
		if (CheckServerError(item) == false)
		{
			((JWWW.DelegateCallback<object>)callbackFunction)(null);
			return;
		}
		var resultDic = item.objDownloaded as Dictionary<string, object>;
		item.Unload();
		// Each ban_list entry is a dictionary holding one banned user's uid, nickname, level and
		// guild fields; an empty ban_list still produces an empty, non-null banUserList.
		var banList = resultDic.GetObject("ban_list") as List<object>;
		var banUserList = new List<GlobalChattingWindow.ChattingUserInfo>();
		if (banList.Count > 0)
		{
			for (int i = 0; i < banList.Count; i++)
			{
				var tmpUserDic = banList[i] as Dictionary<string, object>;
				var chatUser = new GlobalChattingWindow.ChattingUserInfo();
				chatUser.uid = tmpUserDic.GetLong("uid");
				chatUser.nickname = tmpUserDic.GetString("nickname");
				chatUser.level = tmpUserDic.GetInt("level");
				chatUser.guild_uid = tmpUserDic.GetLong("guild_uid");
				chatUser.guild_symbol = tmpUserDic.GetString("guild_symbol");
				chatUser.guild_name = tmpUserDic.GetString("guild_name");
				banUserList.Add(chatUser);
			}
		}
		// On the success path a null callback is allowed and the built list is simply dropped.
		if (callbackFunction != null)
		{
			((JWWW.DelegateCallback<object>)callbackFunction)(banUserList);
		}
		NguiController.instance.HideProgressDialog(false);
	}
	///////////////////////////////////////////////////////////////////////////
	public void RequestGlobalChattingBanUser(long uid, JWWW.DelegateCallback<object> callbackFunction)
	{
		// The target uid is sent as ban_uid; the response handler calls the delegate with the
		// banned user's ChattingUserInfo on success and with null on error.
		var postData = new Dictionary<string, object>();
		postData.Add("ban_uid", uid);
		Request("/chat/ban/add",
			new JWWW.WWWCallback(ResponseGlobalChattingBanUser, callbackFunction), postData, true);
	}
	public void ResponseGlobalChattingBanUser(JWWW.WWWItem item, object callbackFunction)
	{
		if (CheckServerError(item) == false)
		{
			((JWWW.DelegateCallback<object>)callbackFunction)(null);
			return;
		}
		var resultDic = item.objDownloaded as Dictionary<string, object>;
		// The server returns the banned user under banned_user, which is mapped to the same
		// ChattingUserInfo fields as a ban list entry.
		var chatDic = resultDic.GetObject("banned_user") as Dictionary<string, object>;
		item.Unload();
		var chatUser = new GlobalChattingWindow.ChattingUserInfo();
		chatUser.uid = chatDic.GetLong("uid");
		chatUser.nickname = chatDic.GetString("nickname");
		chatUser.level = chatDic.GetInt("level");
		chatUser.guild_uid = chatDic.GetLong("guild_uid");
		chatUser.guild_symbol = chatDic.GetString("guild_symbol");
		chatUser.guild_name = chatDic.GetString("guild_name");
		if (callbackFunction != null)
		{
			((JWWW.DelegateCallback<object>)callbackFunction)(chatUser);
		}
		NguiController.instance.HideProgressDialog(false);
	}
	///////////////////////////////////////////////////////////////////////////
	public void RequestGlobalChattingBanRemove(long uid, JWWW.DelegateCallback<bool> callbackFunction)
	{
		// Removal reports only the outcome, so its delegate takes a bool: false when
		// CheckServerError fails and true otherwise, without reading the response body.
		var postData = new Dictionary<string, object>();
		postData.Add("ban_uid", uid);
		Request("/chat/ban/remove",
			new JWWW.WWWCallback(ResponseGlobalChattingBanRemove, callbackFunction), postData, true);
	}
	public void ResponseGlobalChattingBanRemove(JWWW.WWWItem item, object callbackFunction)
	{
		if (CheckServerError(item) == false)
		{
			((JWWW.DelegateCallback<bool>)callbackFunction)(false);
			return;
		}
		item.Unload();
		if (callbackFunction != null)
		{
			((JWWW.DelegateCallback<bool>)callbackFunction)(true);
		}
		NguiController.instance.HideProgressDialog(false);
	}
	#endregion
	///////////////////////////////////////////////////////////////////////////
	#region 글로벌 채팅을 보낸다.
	public void RequestSendGlobalChattingMsg(int channel, long lastgetTS, string msg,
		JWWW.DelegateCallbackDic<object, long> callbackFunction)
	{
		// The reply carries msgs and a new lastget_ts, and both reach the callback as msgDic and
		// getTS.
		var postData = new Dictionary<string, object>();
		postData.Add("channel", channel);
		postData.Add("lastget_ts", lastgetTS);
		postData.Add("msg", msg);
		Request("/chat/global/write",
			new JWWW.WWWCallback(ResponseSendGlobalChattingMsg, callbackFunction), postData, true);
	}
	public void ResponseSendGlobalChattingMsg(JWWW.WWWItem item, object callbackFunction)
	{
		// On a server error this handler returns without invoking the callback or hiding the
		// progress dialog.
		if (CheckServerError(item) == false)
		{
			return;
		}
		var resultDic = item.objDownloaded as Dictionary<string, object>;
		var msgList = resultDic.GetObject("msgs") as List<object>;
		long getTS = resultDic.GetLong("lastget_ts");
		item.Unload();
		var msgDic = new Dictionary<string, GlobalChattingWindow.ChattingUserMsg>();
		// GetChatMsg fills msgDic from the raw msgs list, so the callback receives a dictionary
		// with string keys and ChattingUserMsg values.
		GetChatMsg(msgList, ref msgDic);
		if (callbackFunction != null)
		{
			((JWWW.DelegateCallbackDic<object, long>)callbackFunction)(msgDic, getTS);
		}
		NguiController.instance.HideProgressDialog(false);
	}
	#endregion
	///////////////////////////////////////////////////////////////////////////
	#region 국가 코드 변경
	public void RequestCountryCodeChange(string countryCode, JWWW.DelegateCallbackObjectData callbackFunction)
	{
		// The country code is posted under the key CN; the callback receives the server error type
		// and, on success, the whole response dictionary.
		var postData = new Dictionary<string, object>();
		postData.Add("CN", countryCode);
		Request("/game/change/cn",
			new JWWW.WWWCallback(ResponseCountryCodeChange, callbackFunction), postData, true);
	}
	private void ResponseCountryCodeChange(JWWW.WWWItem item, object callbackFunction)
	{
		if (CheckServerError(item) == false)
		{
			((JWWW.DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError, null);
			return;
		}
		var resultDic = item.objDownloaded as Dictionary<string, object>;
		item.Unload();
		if (callbackFunction != null)
		{
			((JWWW.DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError, resultDic);
		}
		NguiController.instance.HideProgressDialog(false);
	}
	#endregion
	///////////////////////////////////////////////////////////////////////////
	#region 훈련소 매칭
	public void RequestTrainingMatchingRead(JWWW.DelegateCallbackObjectData callbackFunction, long userId)
	{
		Dictionary<string, object> postData = new Dictionary<string, object>();

		// A userId of -1 leaves target_uid out of the request; any other value, including 0, is
		// sent as the target.
		if(userId != -1)
		{
			postData.Add("target_uid", (long)userId);
		}

		Request(
			"/game/practice/start",
			new JWWW.WWWCallback(ResponseTrainingMatchingRead, callbackFunction),
			postData,
			true);
	}

	public void ResponseTrainingMatchingRead(JWWW.WWWItem item, object playerDataObj)
	{
		// This handler invokes the delegate without a null check on both paths, so callers must
		// supply a callback.
		if (!CheckServerError(item))
		{
			((JWWW.DelegateCallbackObjectData)playerDataObj)((ServerErrorType)item.gameServerResponseError, null);
			return;
		}

		Dictionary<string, object> playerData = item.objDownloaded as Dictionary<string, object>;
		item.Unload();

		((JWWW.DelegateCallbackObjectData)playerDataObj)((ServerErrorType)item.gameServerResponseError, playerData);

		NguiController.instance.HideProgressDialog(false);
	}

	public delegate void NoticeListDelegate(List<object> noticeList);
	public delegate void AvailableTimeDelegate(long availableTime);
	#endregion
}
