/*
 * Builds action-log payloads for missions, revives, friend harvests, preset changes and training
 * mode, and hands each to _actionLogManager with a version taken from the matching part of the
 * player data. Some of these calls first credit rewards to local player data. RequestSyncGameData
 * bumps a retry counter on every pending log, records the newest timestamp in _lastTimestamp,
 * saves the logs and posts them with the game data. ResponseSyncGameData deletes logs up to that
 * timestamp only after the server check passes. The remaining Request/Response pairs post to auth
 * and game endpoints, carry the caller's delegate as the callback object, and hand back the
 * downloaded dictionary, or null on a server error. When isActionLog is set, several requests put
 * their endpoint, callback and payload in temp fields and start an action-log sync instead of
 * sending.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using ParadoxNotion;
using RenriVo.Base;
using Object = UnityEngine.Object;

public partial class NetworkManager : MonoBehaviour
{
	/// <summary>
	/// Applies the mission's resource gains to local player data, then queues an action log whose
	/// fields depend on actionLogType. MISSION_SPEND_END carries only the mission id, and any other
	/// type also falls through with only that key.
	/// </summary>
	public void RequestActionLogMission(string missionId, int acquiredGold, int acquireNectar, int acquireGem, bool isTownhallDestroyed, Dictionary<string, object> deadTroops, List<object> deployedHeroList, bool deployedTrojan, int destroyRate, List<object> triggeredTrapList, bool isGuildTroopUsed, ActionLogType actionLogType)
	{
		// A zero amount skips the store call entirely. The amount that StoreGold reports through
		// excessedAmount is not used here.
		if (acquiredGold != 0)
		{
			int	excessedAmount;
			Main.instance.myPlayerDataManager.playerData.bgData.StoreGold(acquiredGold, out excessedAmount);
		}
	
		if (acquireNectar != 0)
		{
			int	excessedAmount;
			Main.instance.myPlayerDataManager.playerData.bgData.StoreNectar(acquireNectar, out excessedAmount);
		}

		// Gems are added to basicData and also reported to FiveRocksManager under the MISSION earn
		// type, so the two stay in step.
		if (acquireGem != 0)
		{
			Main.instance.myPlayerDataManager.playerData.basicData.AddGems(acquireGem);
			FiveRocksManager.instance.TrackEarnGem(FiveRocksManager.GEM_EARN_TYPE.MISSION, acquireGem);
		}

		Dictionary<string, object> dicData	=	new Dictionary<string, object>();

		// Only the mission id key goes through GetReplaceKey; every other key in these payloads is
		// written literally.
		dicData.Add(OptimizationKeyTable.instance.GetReplaceKey("MISSION_ID"), missionId);

		switch (actionLogType)
		{
		// Attack logs also carry the acquired gold, the acquired nectar and the townhall flag,
		// which defense logs leave out.
		case	ActionLogType.MISSION_ATTACK_END:
			dicData.Add("DEAD_TROOPS", deadTroops);
			dicData.Add("DEPLOYED_HERO", deployedHeroList);
			dicData.Add("IS_TROJAN_DEPLOYED", deployedTrojan);
			dicData.Add("DESTROY_RATE", destroyRate);
			dicData.Add("ACQUIRED_GOLD", acquiredGold);
			dicData.Add("ACQUIRED_NECTAR", acquireNectar);
			dicData.Add("TOWNHALL_DESTROYED", isTownhallDestroyed);
			dicData.Add("hp", RenriVoUtility.hp);
			dicData.Add("IS_GUILDTROOP_USED", isGuildTroopUsed);
			break;

		case	ActionLogType.MISSION_DEFENSE_END:
			dicData.Add("DEAD_TROOPS", deadTroops);
			dicData.Add("DEPLOYED_HERO", deployedHeroList);
			dicData.Add("DESTROY_RATE", destroyRate);
			dicData.Add("hp", RenriVoUtility.hp);

			// The TRAPS key is present only when a list was passed, so the receiver must treat it
			// as optional.
			if (triggeredTrapList != null)
				dicData.Add("TRAPS", triggeredTrapList);

			dicData.Add("IS_GUILDTROOP_USED", isGuildTroopUsed);
			dicData.Add("IS_TROJAN_DEPLOYED", deployedTrojan);
			break;

		case	ActionLogType.MISSION_SPEND_END:
			break;
		}

		// The version passed with mission logs comes from missionData, not from the data the
		// rewards were stored in.
		_actionLogManager.RequestActionLog(actionLogType, dicData, Main.instance.myPlayerDataManager.playerData.missionData.version);
	}

	/// <summary>
	/// Credits rewards only when reward is non-null and destroyRate is at least 100, but sends the
	/// log in every case. For example, destroyRate 99 stores nothing and still logs DESTROY_RATE 99
	/// with its wave and record.
	/// </summary>
	public void RequestActionLogSpecialMission(string missionId, int wave, DefenseMissionController.DefenseReward reward, Dictionary<string, object> deadTroops, List<object> deployedHeroList, bool deployedTrojan, bool deployedGuildTroops, int destroyRate, List<object> triggeredTrapList, long waveClearTime, ActionLogType actionLogType)
	{
		if (reward != null)	// when mission is cleared. (only defense missions can trace with wave)
		{
			if (destroyRate >= 100)
			{
				if (reward.gold > 0)
				{
					int	excessedAmount;
					Main.instance.myPlayerDataManager.playerData.bgData.StoreGold(reward.gold, out excessedAmount);
				}

				if (reward.nectar > 0)
				{
					int	excessedAmount;
					Main.instance.myPlayerDataManager.playerData.bgData.StoreNectar(reward.nectar, out excessedAmount);
				}

				// Exp stones are granted only when deployedHeroList is non-null. Each entry of
				// heroExpStones is passed to AddExpStones as a key and amount pair, and a false
				// return changes nothing here.
				if (reward.heroExpStones.Count > 0 && deployedHeroList != null)
				{
					for (int i = 0; i < reward.heroExpStones.Count; ++i)
					{
						if (!Main.instance.myPlayerDataManager.playerData.expStonesData.AddExpStones(reward.heroExpStones.ElementAt(i).Key, reward.heroExpStones.ElementAt(i).Value))
						{
						}
					}
				}
			}
		}
	
		// Unlike RequestActionLogMission, this payload has a fixed shape: it adds WAVE and RECORD
		// (the wave clear time) and no acquired-resource fields.
		Dictionary<string, object> dicData	=	new Dictionary<string, object>();

		dicData.Add(OptimizationKeyTable.instance.GetReplaceKey("MISSION_ID"), missionId);
		dicData.Add("WAVE", wave);
		dicData.Add("DEAD_TROOPS", deadTroops);
		dicData.Add("DEPLOYED_HERO", deployedHeroList);
		dicData.Add("IS_TROJAN_DEPLOYED", deployedTrojan);
		dicData.Add("DESTROY_RATE", destroyRate);
		dicData.Add("RECORD", waveClearTime);
		dicData.Add("hp", RenriVoUtility.hp);
		dicData.Add("IS_GUILDTROOP_USED", deployedGuildTroops);

		if (triggeredTrapList != null)
			dicData.Add("TRAPS", triggeredTrapList);

		_actionLogManager.RequestActionLog(actionLogType, dicData, Main.instance.myPlayerDataManager.playerData.missionData.version);
	}

	/// <summary>
	/// EVENT_ID is added only when an event id is given. The version comes from battleLogData.
	/// </summary>
	public void RequestActionLogMissionRevive(bool reviveItemUsed, string eventId = null)
	{
		Dictionary<string, object> dicData	=	new Dictionary<string, object>();

		dicData.Add("REVIVE_ITEM_USED", reviveItemUsed);
		if (eventId != null)
			dicData.Add("EVENT_ID", eventId);

		_actionLogManager.RequestActionLog(ActionLogType.MISSION_REVIVE, dicData, Main.instance.myPlayerDataManager.playerData.battleLogData.version);
	}

	/// <summary>
	/// The harvested friend id list is sent as-is under HARVESTED, versioned by socialData.
	/// </summary>
	public void RequestActionLogFriendResourceCollected(List<object> fuidList)
	{
		Dictionary<string, object> dicData	=	new Dictionary<string, object>();

		dicData.Add("HARVESTED", fuidList);

		_actionLogManager.RequestActionLog(ActionLogType.SOCIAL_RESOURCE_COLLECTED, dicData, Main.instance.myPlayerDataManager.playerData.socialData.version);
	}



	/// <summary>
	/// Coalesces preset changes. If LoadActionLog returns a stored PRESET_SLOT_CHANGE log, its
	/// PRESET_NUM is overwritten and re-requested with the extra true argument. Otherwise a new log
	/// is created. For example, if slot 2 is still pending when slot 3 is chosen, the stored log's
	/// PRESET_NUM becomes 3.
	/// </summary>
	public void RequestActionLogPresetSlotChange(int slotNum)
	{
		Dictionary<string, object> dicData	=	_actionLogManager.LoadActionLog(ActionLogType.PRESET_SLOT_CHANGE);

		if (dicData == null)
		{
			dicData	=	new Dictionary<string, object>();

			dicData.Add("PRESET_NUM", slotNum);

			_actionLogManager.RequestActionLog(ActionLogType.PRESET_SLOT_CHANGE, dicData, Main.instance.myPlayerDataManager.playerData.bgData.version);
		}
		else
		{
			// Removing before adding avoids the duplicate-key exception that Dictionary.Add
			// throws.
			if (dicData.ContainsKey("PRESET_NUM"))
				dicData.Remove("PRESET_NUM");

			dicData.Add("PRESET_NUM", slotNum);

			_actionLogManager.RequestActionLog(ActionLogType.PRESET_SLOT_CHANGE, dicData, Main.instance.myPlayerDataManager.playerData.bgData.version, true);
		}
	}

	/// <summary>
	/// Sends an empty payload; only the log type and the heroData version carry meaning.
	/// </summary>
	public void RequestActionLogTrainingMode()
	{
		Dictionary<string, object> dicData	=	new Dictionary<string, object>();
		
		_actionLogManager.RequestActionLog(ActionLogType.TRAINING_MODE, dicData, Main.instance.myPlayerDataManager.playerData.heroData.version);
	}

	/// <summary>
	/// Cancels the repeating SendActionLog, waits one frame and schedules it again with
	/// actionLogCycle as both delay and period, so the next periodic send is a full cycle away.
	/// </summary>
	IEnumerator RestartSendActionLog()
	{
		CancelInvoke("SendActionLog");

		yield return 0;

		InvokeRepeating("SendActionLog", actionLogCycle, actionLogCycle);
	}

	/// <summary>
	/// Returns early through delegateFunction(null) when no logs are pending; then no request is
	/// made and dicData is never sent. Otherwise every pending log's tcnt is incremented for this
	/// attempt: an absent value becomes 1, and 2 becomes 3.
	/// </summary>
	public void RequestSyncGameData(JWWW.DelegateCallback delegateFunction, Dictionary<string, object> dicData, bool  showProgressDialog = true, bool resetInvoke = true, Dictionary<JWWW.OptionType, object> options	=	null)
	{
		Dictionary<string, object> dic = new Dictionary<string, object>();
		
		// Restarting the timer here keeps the periodic send from firing right after this explicit
		// sync.
		if (resetInvoke)
		{
			StartCoroutine(RestartSendActionLog());
		}
		
		List<Dictionary<string, object>>	actionLog = _actionLogManager.LoadActionLogs();
		if (actionLog != null && actionLog.Count > 0)
		{
			Dictionary<string, object>	lastLog	=	null;

			for (int i = 0; i < actionLog.Count; ++i)
			{
				lastLog	=	actionLog[i];

				if (lastLog.ContainsKey("tcnt"))
				{
					int	count		=	Convert.ToInt32(lastLog["tcnt"]);

					lastLog["tcnt"]	=	count + 1;
				}
				else
					lastLog.Add("tcnt", 1);
			}

			// The timestamp comes from the last entry in the list, read from "timestamp" or,
			// failing that, from "ts". If neither key exists it stays 0 and _lastTimestamp is left
			// unchanged.
			Dictionary<string, object>	logDic	=	actionLog[actionLog.Count - 1];

			long	timestamp	=	0L;

			if (logDic.ContainsKey("timestamp"))
				timestamp	=	Convert.ToInt64(logDic["timestamp"]);
			else if (logDic.ContainsKey("ts"))
				timestamp	=	Convert.ToInt64(logDic["ts"]);

			// _lastTimestamp only ever rises. If it is 500 and the last log says 450, it stays
			// 500, and that is the cutoff ResponseSyncGameData deletes up to.
			if (timestamp > _lastTimestamp)
				_lastTimestamp	=	timestamp;

			dic.Add("action_logs", actionLog as object);
			// The incremented tcnt values are saved back before the request, so they persist even
			// if the request fails. A copy is also written to actionLogs.txt one folder above
			// Application.dataPath.
			_actionLogManager.SaveActionLog(actionLog);

			_actionLogManager.SaveActionLogToFile(actionLog, Application.dataPath + "/../actionLogs.txt");
		}
		else
		{
			if (delegateFunction != null)
			{
				delegateFunction(null);
			}
			
			return;
		}
		
		dic.Add("gamedata", dicData as object);
		// snapshot_time comes from the server-timestamp clock kept by JWWW, not from the local
		// clock.
		dic.Add("snapshot_time", JWWW.instance.serverTimestamp.GetCurrentServerTimestamp());
		// delegateFunction travels as the callback object and is invoked by ResponseSyncGameData.
		Request("/sync/sync_gamedata", new JWWW.WWWCallback(ResponseSyncGameData, delegateFunction), dic, showProgressDialog, options);
	}
	
	/// <summary>
	/// On a server error this returns without deleting logs, calling back or hiding the dialog, so
	/// the logs stay stored. On success it calls DeleteActionLog with _lastTimestamp first, then
	/// the callback, then unloads.
	/// </summary>
	public void ResponseSyncGameData(JWWW.WWWItem item, object callbackObject)
	{
		if (!CheckServerError(item))
			return;
		
		DeleteActionLog(_lastTimestamp);
		
		// The callback runs before item.Unload, so the delegate can still read the item's data.
		if (callbackObject != null)
			((JWWW.DelegateCallback)callbackObject)(item);
		
		item.Unload();

		// The null check lets this run when no NguiController instance exists; several responses
		// below hide the dialog without that check.
		if (NguiController.instance != null)
			NguiController.instance.HideProgressDialog();
	}
	
	#region heart_beat/ping
	
	/// <summary>
	/// Ping runs without a payload or progress dialog, with IGNORE_FAIL true, USE_EXCLUSIVE_CHANNEL
	/// false and SHOW_LOG false.
	/// </summary>
	public void RequestHeartBeat(JWWW.DelegateCallbackObjectData callback)
	{
		Request("/game/ping", new JWWW.WWWCallback(ResponseHeartBeat, callback), null, false, JWWW.Options(JWWW.OptionType.IGNORE_FAIL, true, JWWW.OptionType.USE_EXCLUSIVE_CHANNEL, false, JWWW.OptionType.SHOW_LOG, false));
	}
	
	/// <summary>
	/// Skips CheckServerError, so the callback sees the error and status even when the ping failed.
	/// </summary>
	public void ResponseHeartBeat(JWWW.WWWItem item, object callback)
	{
		if (callback != null)
			((JWWW.DelegateCallbackObjectData)callback)(item.gameServerResponseError, item.status);

		item.Unload();
	}

	#endregion

	#region login - npa

	/// <summary>
	/// Follows the shared login pattern. On a server error the callback is cast and called without
	/// a null check, so callers must always pass one; only the success path checks for null.
	/// </summary>
	public void RequestLoginNPA(JWWW.DelegateCallbackDictionary callback, Dictionary<string, object> dic)
	{
		Request("/auth/npa", new JWWW.WWWCallback(ResponseLoginNPA, callback), dic, true);
	}
	
	public void ResponseLoginNPA(JWWW.WWWItem item, object callbackObject)
	{
		if (!CheckServerError(item))
		{
			((JWWW.DelegateCallbackDictionary)callbackObject)(item.gameServerResponseError, null);
			
			return;
		}
		
		// objDownloaded is read before Unload. The as cast yields null when the body is not a
		// dictionary, and that null reaches the callback.
		Dictionary<string, object> dic = item.objDownloaded as Dictionary<string, object>;
		
		item.Unload();
		
		if (callbackObject != null)
			((JWWW.DelegateCallbackDictionary)callbackObject)(item.gameServerResponseError, dic);
	}

	#endregion

	#region login - global
	
	/// <summary>
	/// Same request and response shape as the NPA login, posted to /auth/signin.
	/// </summary>
	public void RequestLoginGlobal(JWWW.DelegateCallbackDictionary callback, Dictionary<string, object> dic)
	{
		Request("/auth/signin", new JWWW.WWWCallback(ResponseLoginGlobal, callback), dic, true);
	}
	
	public void ResponseLoginGlobal(JWWW.WWWItem item, object callbackObject)
	{
		if (!CheckServerError(item))
		{
			((JWWW.DelegateCallbackDictionary)callbackObject)(item.gameServerResponseError, null);
			
			return;
		}
		
		Dictionary<string, object> dic = item.objDownloaded as Dictionary<string, object>;
		
		item.Unload();
		
		if (callbackObject != null)
			((JWWW.DelegateCallbackDictionary)callbackObject)(item.gameServerResponseError, dic);
	}
	
	#endregion

	#region logout - global

	/// <summary>
	/// A null or empty token is sent as an empty string, so the token key is always present.
	/// </summary>
	public void RequestLogoutGlobal(JWWW.DelegateCallbackDictionary callback, string token)
	{
		Dictionary<string, object>	dic	=	new Dictionary<string, object>();

		if (string.IsNullOrEmpty(token))
			dic.Add("token", string.Empty);
		else
			dic.Add("token", token);

		// In action-log mode the signout is not sent here. The endpoint, callback and payload go
		// into single temp fields and SyncActionLogData runs with ResponseActionLogSync as its
		// continuation. A second deferred request made before that continuation runs overwrites
		// these fields.
		if (isActionLog) {
			tempProtocalName = "/auth/signout";
			tempCallbackDictionary = callback;
			tempDicData	=	dic;
			Main.instance.myPlayerDataManager.SyncActionLogData(ResponseActionLogSync);
			return;
		}

		Request("/auth/signout", new JWWW.WWWCallback(ResponseLogoutGlobal, callback), dic, true);
	}

	public void ResponseLogoutGlobal(JWWW.WWWItem item, object callbackFunction)
	{
		if (!CheckServerError(item))
		{
			((JWWW.DelegateCallbackDictionary)callbackFunction)(item.gameServerResponseError, null);
			
			return;
		}
		
		Dictionary<string, object> dic = item.objDownloaded as Dictionary<string, object>;
		
		item.Unload();
		
		if (callbackFunction != null)
			((JWWW.DelegateCallbackDictionary)callbackFunction)(item.gameServerResponseError, dic);
	}

	#endregion

	#region login - editor

	/// <summary>
	/// Editor only. login - test guest
	/// </summary>
	public void RequestLoginEditor(JWWW.DelegateCallbackDictionary callback, Dictionary<string, object> dic)
	{
		// Same pattern as the other logins, posted to /auth/talvotor.
		Request("/auth/talvotor", new JWWW.WWWCallback(ResponseLoginEditor, callback), dic, true);
	}
	
	public void ResponseLoginEditor(JWWW.WWWItem item, object callbackObject)
	{
		if (!CheckServerError(item))
		{
			((JWWW.DelegateCallbackDictionary)callbackObject)(item.gameServerResponseError, null);
			
			return;
		}
		
		Dictionary<string, object> dic = item.objDownloaded as Dictionary<string, object>;
		
		item.Unload();
		
		if (callbackObject != null)
			((JWWW.DelegateCallbackDictionary)callbackObject)(item.gameServerResponseError, dic);
	}

	#endregion

	#region GID

	/// <summary>
	/// Posts to /auth/findgid. The response also hides the progress dialog after calling back.
	/// </summary>
	public void RequestFindGID(JWWW.DelegateCallbackDictionary callback, Dictionary<string, object> dic)
	{
		Request("/auth/findgid", new JWWW.WWWCallback(ResponseFindGID, callback), dic, true);
	}
	
	/// <summary>
	/// Unlike ResponseSyncGameData, this hides the dialog through NguiController.instance without a
	/// null check.
	/// </summary>
	void ResponseFindGID(JWWW.WWWItem item, object callbackObject)
	{
		if (!CheckServerError(item))
		{
			((JWWW.DelegateCallbackDictionary)callbackObject)(item.gameServerResponseError, null);
			
			return;
		}
		
		Dictionary<string, object> dic = item.objDownloaded as Dictionary<string, object>;
		
		item.Unload();
		
		if (callbackObject != null)
			((JWWW.DelegateCallbackDictionary)callbackObject)(item.gameServerResponseError, dic);
		
		NguiController.instance.HideProgressDialog();
	}
	
	/// <summary>
	/// Same shape as RequestFindGID, posted to /auth/integrate.
	/// </summary>
	public void RequestIntegrateGID(JWWW.DelegateCallbackDictionary callback, Dictionary<string, object> dic)
	{
		Request("/auth/integrate", new JWWW.WWWCallback(ResponseIntegrateGID, callback), dic, true);
	}
	
	public void ResponseIntegrateGID(JWWW.WWWItem item, object callbackObject)
	{
		if (!CheckServerError(item))
		{
			((JWWW.DelegateCallbackDictionary)callbackObject)(item.gameServerResponseError, null);
			
			return;
		}
		
		Dictionary<string, object> dic = item.objDownloaded as Dictionary<string, object>;
		
		item.Unload();
		
		if (callbackObject != null)
			((JWWW.DelegateCallbackDictionary)callbackObject)(item.gameServerResponseError, dic);
		
		NguiController.instance.HideProgressDialog();
	}

	/// <summary>
	/// Same shape as RequestFindGID, posted to /auth/detach.
	/// </summary>
	public void RequestDetach(JWWW.DelegateCallbackDictionary callback, Dictionary<string, object> dic)
	{
		Request("/auth/detach", new JWWW.WWWCallback(ResponseDetach, callback), dic, true);
	}
	
	public void ResponseDetach(JWWW.WWWItem item, object callbackObject)
	{
		if (!CheckServerError(item))
		{
			((JWWW.DelegateCallbackDictionary)callbackObject)(item.gameServerResponseError, null);
			
			return;
		}
		
		Dictionary<string, object> dic = item.objDownloaded as Dictionary<string, object>;
		
		item.Unload();
		
		if (callbackObject != null)
			((JWWW.DelegateCallbackDictionary)callbackObject)(item.gameServerResponseError, dic);

		NguiController.instance.HideProgressDialog();
	}

	/// <summary>
	/// The callback gets false on a server error and true on success. On success the dialog is
	/// hidden before the callback runs.
	/// </summary>
	public void RequestAccountLinkedReward(JWWW.DelegateCallback<bool> callbackFunction, Dictionary<string, object> dic)
	{
		Request("/auth/get_integration_reward", new JWWW.WWWCallback(ResponseAccountLinkedReward, callbackFunction), dic, true);
	}

	/// <summary>
	/// The error path does not unload the item or hide the dialog; only the success path does both.
	/// </summary>
	void ResponseAccountLinkedReward(JWWW.WWWItem item, object callbackFunction)
	{
		if (!CheckServerError(item))
		{
			if (callbackFunction != null)
			{
				((JWWW.DelegateCallback<bool>)callbackFunction)(false);
			}

			return;
		}

		item.Unload();

		NguiController.instance.HideProgressDialog();

		if (callbackFunction != null)
		{
			((JWWW.DelegateCallback<bool>)callbackFunction)(true);
		}
	}

	#endregion

	#region ACCOUNT LINK

	/// <summary>
	/// Posts to /auth/npaintegration and reports a bool through the callback.
	/// </summary>
	public void RequestAccountLinked(JWWW.DelegateCallback<bool> callbackFunction, Dictionary<string, object> dic)
	{
		Request("/auth/npaintegration", new JWWW.WWWCallback(ResponseAccountLinked, callbackFunction), dic, true);
	}

	/// <summary>
	/// The callback receives true when CheckServerError fails and false when it passes, the reverse
	/// of ResponseAccountLinkedReward.
	/// </summary>
	void ResponseAccountLinked(JWWW.WWWItem item, object callbackFunction)
	{
		if (!CheckServerError(item))
		{
			if (callbackFunction != null)
			{
				((JWWW.DelegateCallback<bool>)callbackFunction)(true);
			}

			return;
		}

		item.Unload();

		if (callbackFunction != null)
		{
			((JWWW.DelegateCallback<bool>)callbackFunction)(false);
		}
	}

	#endregion

	#region packageinfo
	
	/// <summary>
	/// Posts to /pkginfo and returns the dictionary the same way the login responses do.
	/// </summary>
	public void RequestResourceInfo(JWWW.DelegateCallbackDictionary callback, Dictionary<string, object> dic)
	{
		Request("/pkginfo", new JWWW.WWWCallback(ResponseResourceInfo, callback), dic, true);
	}
	
	public void ResponseResourceInfo(JWWW.WWWItem item, object callbackObject)
	{
		if (!CheckServerError(item))
		{
			((JWWW.DelegateCallbackDictionary)callbackObject)(item.gameServerResponseError, null);
			
			return;
		}
		
		Dictionary<string, object> dic = item.objDownloaded as Dictionary<string, object>;
		
		item.Unload();
		
		if (callbackObject != null)
			((JWWW.DelegateCallbackDictionary)callbackObject)(item.gameServerResponseError, dic);
	}

	#endregion

	#region game - enqueue

	/// <summary>
	/// -1 is the marker for leaving an id out. For example, prevUserId -1, userId 42 and no revive
	/// sends only target_uid 42. The revive key is added only when true.
	/// </summary>
	public void RequestMatchingRead(JWWW.DelegateCallbackObjectData callbackFunction, long prevUserId, long userId, bool isMatchingAfterRevive)
	{
		Dictionary<string, object>	dic				=	new Dictionary<string, object>();

		if (userId != -1L)
			dic.Add("target_uid", userId);

		if (prevUserId != -1L)
			dic.Add("prev_uid", prevUserId);

		if (isMatchingAfterRevive)
			dic.Add("revive", true);

		// Deferred like signout, but the callback goes into tempCallbackObjectData, the field for
		// the object-data delegate type.
		if (isActionLog) {
			tempProtocalName = "/game/matchingread";
			tempCallbackObjectData = callbackFunction;
			tempDicData	=	dic;
			Main.instance.myPlayerDataManager.SyncActionLogData(ResponseActionLogSync);
			return;
		}
		
		Request("/game/matchingread", new JWWW.WWWCallback(ResponseMatchingRead, callbackFunction), dic, true);
	}

	/// <summary>
	/// The callback is called with no null check on either path, so a callback is required.
	/// </summary>
	public void ResponseMatchingRead(JWWW.WWWItem item, object playerDataObj)
	{
		if (!CheckServerError(item))
		{
			((JWWW.DelegateCallbackObjectData)playerDataObj)(item.gameServerResponseError, null);
			
			return;
		}
		
		Dictionary<string, object> dic = item.objDownloaded as Dictionary<string, object>;
	
		item.Unload();
		
		((JWWW.DelegateCallbackObjectData)playerDataObj)(item.gameServerResponseError, dic);
		
		NguiController.instance.HideProgressDialog();
	}

	#endregion

	#region game - revenge/enqueue

	/// <summary>
	/// The revenge lookup always sends at once, even when isActionLog is set, unlike revenge start
	/// below.
	/// </summary>
	public void RequestRevengeMatchingRead(JWWW.DelegateCallbackObjectData callbackFunction, int battleLogId)
	{
		Dictionary<string, object>	dic				= new Dictionary<string, object>();

		dic.Add("battle_id", battleLogId);

		Request("/game/revenge/matching", new JWWW.WWWCallback(ResponseRevengeMatching, callbackFunction), dic, true);
	}

	public void ResponseRevengeMatching(JWWW.WWWItem item, object playerDataObj)
	{
		if (!CheckServerError(item))
		{
			((JWWW.DelegateCallbackObjectData)playerDataObj)(item.gameServerResponseError, null);
			
			return;
		}
		
		Dictionary<string, object> dic = item.objDownloaded as Dictionary<string, object>;

		item.Unload();

		((JWWW.DelegateCallbackObjectData)playerDataObj)(item.gameServerResponseError, dic);
		

		NguiController.instance.HideProgressDialog();
	}

	#endregion

	#region game - revenge/start

	/// <summary>
	/// Sends the same battle_id key as the revenge lookup, but in action-log mode it defers through
	/// the temp fields.
	/// </summary>
	public void RequestRevengeStart(JWWW.DelegateCallbackObjectData callbackFunction, int battleLogId)
	{
		Dictionary<string, object>	dic				=	new Dictionary<string, object>();

		dic.Add ("battle_id",	battleLogId);

		if (isActionLog) {
			tempProtocalName = "/game/revenge/start";
			tempCallbackObjectData = callbackFunction;
			tempDicData	=	dic;
			Main.instance.myPlayerDataManager.SyncActionLogData(ResponseActionLogSync);
			return;
		}

		Request("/game/revenge/start", new JWWW.WWWCallback(ResponseRevengeStart, callbackFunction), dic, true);
	}

	public void ResponseRevengeStart(JWWW.WWWItem item, object playerDataObj)
	{
		if (!CheckServerError(item))
		{
			((JWWW.DelegateCallbackObjectData)playerDataObj)(item.gameServerResponseError, null);
			
			return;
		}
		
		Dictionary<string, object> dic = item.objDownloaded as Dictionary<string, object>;
		
		item.Unload();
		
		((JWWW.DelegateCallbackObjectData)playerDataObj)(item.gameServerResponseError, dic);
		

		NguiController.instance.HideProgressDialog();
	}

	#endregion

	#region game - readall

	/// <summary>
	/// target_uid is always the local player's own userId.
	/// </summary>
	public void RequestReadAll(JWWW.DelegateCallbackDictionary callbackFunction)
	{
		Dictionary<string, object>	dic				= new Dictionary<string, object>();
		
		dic.Add("target_uid", Main.instance.myPlayerDataManager.userId);

		if (isActionLog) {
			tempProtocalName = "/game/readall";
			tempCallbackDictionary = callbackFunction;
			tempDicData	=	dic;
			Main.instance.myPlayerDataManager.SyncActionLogData(ResponseActionLogSync);
			return;
		}

		Request("/game/readall", new JWWW.WWWCallback(ResponseReadAll, callbackFunction), dic, true);
	}

	/// <summary>
	/// Unlike the partial and select reads, this response does not hide the progress dialog.
	/// </summary>
	public void ResponseReadAll(JWWW.WWWItem item, object callbackFunction)
	{
		if (!CheckServerError(item))
		{
			((JWWW.DelegateCallbackDictionary)callbackFunction)(item.gameServerResponseError, null);
			
			return;
		}
		
		Dictionary<string, object> dic = item.objDownloaded as Dictionary<string, object>;
		
		item.Unload();
		
		if (callbackFunction != null)
			((JWWW.DelegateCallbackDictionary)callbackFunction)(item.gameServerResponseError, dic);
	}

	#endregion

	#region game - partialread

	/// <summary>
	/// Asks for only the named fields of the local player's data, sent under "fields".
	/// </summary>
	public void RequestPartialRead(JWWW.DelegateCallbackDictionary callbackFunction, List<string>requestingDatas)
	{
		Dictionary<string, object> dic = new Dictionary<string, object>();
		
		dic.Add("target_uid", Main.instance.myPlayerDataManager.userId);
		dic.Add("fields", requestingDatas);

		if (isActionLog) {
			tempProtocalName = "/game/partialread";
			tempCallbackDictionary = callbackFunction;
			tempDicData	=	dic;
			Main.instance.myPlayerDataManager.SyncActionLogData(ResponseActionLogSync);
			return;
		}

		Request("/game/partialread", new JWWW.WWWCallback(ResponsePartialRead, callbackFunction), dic, true);
	}

	public void ResponsePartialRead(JWWW.WWWItem item, object callbackFunction)
	{
		if (!CheckServerError(item))
		{
			((JWWW.DelegateCallbackDictionary)callbackFunction)(item.gameServerResponseError, null);
			
			return;
		}
		
		Dictionary<string, object> dic = item.objDownloaded as Dictionary<string, object>;
		
		item.Unload();
		
		if (callbackFunction != null)
			((JWWW.DelegateCallbackDictionary)callbackFunction)(item.gameServerResponseError, dic);
		
		NguiController.instance.HideProgressDialog();
	}

	#endregion

	#region game - readselect

	/// <summary>
	/// The payload always targets "basicData"; callers cannot choose the section.
	/// </summary>
	public void RequestReadSelect(JWWW.DelegateCallbackDictionary callbackFunction)
	{
		Dictionary<string, object> dic = new Dictionary<string, object>();
		
		dic.Add("target", "basicData");

		if (isActionLog) {
			tempProtocalName = "/game/readselect";
			tempCallbackDictionary = callbackFunction;
			tempDicData	=	dic;
			Main.instance.myPlayerDataManager.SyncActionLogData(ResponseActionLogSync);
			return;
		}
		
		Request("/game/readselect", new JWWW.WWWCallback(ResponseReadSelect, callbackFunction), dic, true);
	}
	
	/// <summary>
	/// Hides the dialog after the callback runs, and only on success.
	/// </summary>
	public void ResponseReadSelect(JWWW.WWWItem item, object callbackFunction)
	{
		if (!CheckServerError(item))
		{
			((JWWW.DelegateCallbackDictionary)callbackFunction)(item.gameServerResponseError, null);
			
			return;
		}
		
		Dictionary<string, object> dic = item.objDownloaded as Dictionary<string, object>;
		
		item.Unload();
		
		if (callbackFunction != null)
			((JWWW.DelegateCallbackDictionary)callbackFunction)(item.gameServerResponseError, dic);

		NguiController.instance.HideProgressDialog();
	}

	#endregion
}
