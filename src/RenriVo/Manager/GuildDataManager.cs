/*
 * Holds guild and guild-war state for the player, plus push-notification values, and loads the
 * player's guild info from the server. GetGuildInfo stores a callback and either sends a request
 * or calls back at once. The response handler fills myGuildData, stamps the connected time and
 * then runs the stored callback, so the request is only sent while that time is still zero.
 */
using UnityEngine;
using System.Collections.Generic;
using RenriVo.AssistantSystem.J;
using RenriVo.Controller;

namespace RenriVo.Manager
{
public class GuildDataManager
{
	public Player.Guild.GuildWarStatus guildWarStatus {get;set;}
	public Player.Guild.GuildWarGuildStatus guildWarGuildStatus {get;set;}
	public long guildWarNextTimestamp { get; set;}
	public bool isGuildWarRewardGet { get; set;}
	public int currentGuildWarTicketCount { get; set;}

	/// <summary>
	/// Stored unchanged; no conversion is applied to the value passed to the setter.
	/// </summary>
	private long _pushNotifyCoolTime = 0;
	public void SetPushNotifyCoolTime(long lastConnectionTime)
	{
		_pushNotifyCoolTime = lastConnectionTime;
	}
	public long pushNotifyCoolTime
	{
		get
		{
			return _pushNotifyCoolTime;
		}
	}
	
	private long _notifyCreatedTime = 0;
	public void SetNotifyCreatedTime(long lastConnectionTime)
	{
		_notifyCreatedTime = lastConnectionTime;
	}
	public long notifyCreatedTime
	{
		get
		{
			return _notifyCreatedTime;
		}
	}
	
	private string _notifyOid = null;
	/// <summary>
	/// By default the OID is also written to PlayerPrefs under NOTIFY_OID, so it persists beyond
	/// this object; pass false to keep it in memory only.
	/// </summary>
	public void SetNotifyOid(string notifyOid, bool setPlayerPrefs = true)
	{
		_notifyOid = notifyOid;
		if ( setPlayerPrefs == true){
			PlayerPrefs.SetString("NOTIFY_OID", _notifyOid);
		}
	}
	public string notifyOid
	{
		get
		{
			return _notifyOid;
		}
	}
	
	private string _notifyMessage = null;
	public void SetNotifyMessage(string notifyMessage)
	{
		_notifyMessage = notifyMessage;
	}
	public string notifyMessage
	{
		get
		{
			return _notifyMessage;
		}
	}

	public Player.Guild.GuildData myGuildData { get; set;}
	public Player.Guild.GuildData enemyGuildData { get; set;}

	/// <summary>
	/// Only one pending callback is kept, so a second GetGuildInfo call before the response arrives
	/// replaces the first.
	/// </summary>
	private System.Action _callbackFunction = null;
	public void GetGuildInfo(System.Action callbackFunction)
	{
		_callbackFunction = callbackFunction;

		Player.PlayerData playerData = Main.instance.myPlayerDataManager.playerData;
		// Requests only for a guild member (uid above 0) whose guild info has not been fetched yet
		// (connected time still 0); otherwise the callback runs at once with the data already
		// held.
		if(playerData.basicData.guildUid > 0 && playerData.basicData.guildInfoConnectedTime == 0 )
		{
			NetworkManager.instance.RequestGuildInfo(playerData.basicData.guildUid, DidGetGuildInfo, true);
		}
		else
		{ 
			_callbackFunction();
		}
	}
	
	private void DidGetGuildInfo(ServerErrorType errorType, object data)
	{
		// GuildNotInMember counts as a normal reply; any other error shows a message and returns
		// without running the callback.
		if(errorType != ServerErrorType.Ok && errorType != ServerErrorType.GuildNotInMember) 
		{
			NetworkManager.instance.ShowSystemMessageServerError( errorType);
			return;
		}
		
		Dictionary<string, object> param = data as Dictionary<string, object>;
		Main.instance.guildDataManager.myGuildData.DeserializeGuildInfo(param);

		// Stamping the current server time makes the connected time nonzero, so later GetGuildInfo
		// calls skip the request.
		Main.instance.myPlayerDataManager.playerData.basicData.SetGuildInfoConnectedTime(JWWW.instance.serverTimestamp.GetCurrentServerTimestamp());

		if(_callbackFunction != null)
		{
			_callbackFunction();
		}
	}
}
}
