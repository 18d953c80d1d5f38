/*
 * Builds guild-town, guild-war, guild-camp and guild-name requests for the server and passes each
 * reply back to the caller's delegate. Each public Request method packs its arguments into a
 * string-keyed dictionary. When isActionLog is true, it stores the endpoint, callback and payload
 * in the shared temp fields and calls SyncActionLogData with ResponseActionLogSync. Otherwise it
 * calls Request with a WWWCallback that pairs a Response handler with the caller's callback. Every
 * Response handler first runs CheckServerError. On error it hands the error code and null (or
 * false) to the callback and returns. Otherwise it takes the downloaded dictionary, unloads the
 * item, calls the callback and, in most handlers, hides the progress dialog.
 */
#region Base
using UnityEngine;
using System;
using System.Collections.Generic;

using RenriVo.GUI;
using RenriVo.Controller;

using RenriVo.AssistantSystem.J;

#endregion

namespace RenriVo.Manager
{
	public partial class NetworkManager : MonoBehaviour
	{
		//길드 대표맵 업그레이드 요청
		public void RequestGuildBuildingUpgrade(string bgId, DelegateCallbackDictionary callbackFunction, Player.Guild.GuildTownType townType = Player.Guild.GuildTownType.TOWN, bool isUpgradeOnly = true)
		{
			// The payload keys are the field names the server reads. The building id is sent
			// exactly as given, with no check for null or empty here.
			Dictionary<string, object> dicSendData = new Dictionary<string, object>();
			dicSendData.Add("bg_uid", bgId);
			// Reads the star count kept on the shared guild data, so the value sent depends on
			// whatever other code has added to it before this call.
			dicSendData.Add("exchanged_star", Controller.Main.instance.guildDataManager.myGuildData.guildStarExchangedByGem);
			dicSendData.Add("town_type", (int)townType);
			// The flag is the inverse of the parameter. With the default isUpgradeOnly = true the
			// server gets is_instant = false, and passing false gives is_instant = true.
			dicSendData.Add("is_instant", !isUpgradeOnly);	//instant인지 보통 앱(업그레이드)인지
			
			// The counter is cleared as soon as it goes into the payload, and nothing here
			// restores it if the request fails. For example, with 5 stored, this call sends 5 and
			// any following upgrade call sends 0.
			Controller.Main.instance.guildDataManager.myGuildData.guildStarExchangedByGem = 0;

			// The temp fields are single slots on this instance. A second action-logged request
			// made before the sync path uses them replaces the protocol name, callback and data
			// stored here.
			if (isActionLog == true)
			{
				tempProtocalName = "/guild/town/bg/upgrade";
				tempCallbackDictionary = callbackFunction;
				tempDicData = dicSendData;
				// In this branch the method returns without calling Request itself, so the
				// endpoint call is left to the action-log sync path.
				SyncActionLogData(new DelegateCallback(ResponseActionLogSync), true);				
			}
			else
			{
				// WWWCallback carries both the response handler and the caller's delegate. The
				// handler later receives that delegate typed only as object.
				Request("/guild/town/bg/upgrade", new WWWCallback(new DelegateCallbackObject(ResponseGuildBuildingUpgrade), callbackFunction), dicSendData);								
			}			
		}
	
		/// <summary>
		/// callbackFunction arrives as object and is cast to DelegateCallbackDictionary. Passing
		/// any other delegate type through this route makes the cast throw InvalidCastException.
		/// </summary>
		private void ResponseGuildBuildingUpgrade(RenriVo.AssistantSystem.J.JWWW.WWWItem item, System.Object callbackFunction)
		{
			// On a server error the callback gets the error code and a null dictionary. The early
			// return skips Unload and leaves the progress dialog shown.
			if(CheckServerError(item) == false)
			{
				((DelegateCallbackDictionary)callbackFunction)((ServerErrorType)(item.gameServerResponseError), null);
				return;
			}
						
			// The as cast yields null instead of throwing when the downloaded object is not a
			// string-keyed dictionary, so callers must allow for null data even on success.
			Dictionary<string,object> dicReceivedData = item.objDownloaded as System.Collections.Generic.Dictionary<string,object>;  // parsing json to dictionary
			// The parsed data is taken out of the item before Unload is called on it.
			item.Unload();
			
			// On the success path a null callback is skipped, so the request can be fired without
			// a listener.
			if(callbackFunction != null)
			{
				((DelegateCallbackDictionary)callbackFunction)((ServerErrorType)(item.gameServerResponseError), dicReceivedData);
			}
			// Only reached after a successful reply, once the callback has run.
			NguiController.instance.HideProgressDialog();
		}
		
		//길드 대표맵 업그레이드 다중요청
		public void RequestGuildBuildingMultiUpgrade(List<string> bgObjects, DelegateCallbackDictionary callbackFunction, Player.Guild.GuildTownType townType = Player.Guild.GuildTownType.TOWN, bool isUpgradeOnly = true)
		{
			Dictionary<string, object> dicSendData = new Dictionary<string, object>();
			// The caller's list object itself goes into the payload, and an empty list is sent as
			// it is.
			dicSendData.Add("bg_uid_list", bgObjects);
			// Same shared star counter as the single upgrade. Calling single and multi upgrades
			// back to back sends the stored count only with the first of them.
			dicSendData.Add("exchanged_star", Controller.Main.instance.guildDataManager.myGuildData.guildStarExchangedByGem);
			dicSendData.Add("town_type", (int)townType);
			dicSendData.Add("is_instant", !isUpgradeOnly);	//instant인지 보통 앱(업그레이드)인지
			
			// Cleared here for the same reason as in the single upgrade, before either send path
			// runs.
			Controller.Main.instance.guildDataManager.myGuildData.guildStarExchangedByGem = 0;
			
			if (isActionLog == true)
			{
				tempProtocalName = "/guild/town/bg/upgrade_multi";
				tempCallbackDictionary = callbackFunction;
				tempDicData = dicSendData;
				SyncActionLogData(new DelegateCallback(ResponseActionLogSync), true);				
			}
			else
			{
				// Uses the upgrade_multi endpoint and its own handler, which has the same shape as
				// the single-upgrade handler.
				Request("/guild/town/bg/upgrade_multi", new WWWCallback(new DelegateCallbackObject(ResponseGuildBuildingMultiUpgrade), callbackFunction), dicSendData);								
			}
		}
		
		private void ResponseGuildBuildingMultiUpgrade(RenriVo.AssistantSystem.J.JWWW.WWWItem item, System.Object callbackFunction)
		{
			if(CheckServerError(item) == false)
			{
				((DelegateCallbackDictionary)callbackFunction)((ServerErrorType)(item.gameServerResponseError), null);
				return;
			}
			
			Dictionary<string,object> dicReceivedData = item.objDownloaded as System.Collections.Generic.Dictionary<string,object>;  // parsing json to dictionary
			item.Unload();
			
			if(callbackFunction != null)
			{
				((DelegateCallbackDictionary)callbackFunction)((ServerErrorType)(item.gameServerResponseError), dicReceivedData);
			}
			NguiController.instance.HideProgressDialog();
		}
		
		//길드 대표맵 바로 업그레이드 요청
		public void RequestGuildBuildingFinishUpgradeNow(string bgId, DelegateCallbackDictionary callbackFunction, Player.Guild.GuildTownType townType = Player.Guild.GuildTownType.TOWN)
		{
			// Finishing an upgrade at once sends only the building id and town type. It neither
			// reads nor clears the gem-exchanged star counter.
			Dictionary<string, object> dicSendData = new Dictionary<string, object>();
			dicSendData.Add("bg_uid", bgId);
			// The enum goes over the wire as its underlying int value.
			dicSendData.Add("town_type", (int)townType);
			
			if (isActionLog == true)
			{
				tempProtocalName = "/guild/town/bg/upgrade_qc";
				tempCallbackDictionary = callbackFunction;
				tempDicData = dicSendData;
				SyncActionLogData(new DelegateCallback(ResponseActionLogSync), true);				
			}
			else
			{
				Request("/guild/town/bg/upgrade_qc", new WWWCallback(new DelegateCallbackObject(ResponseGuildBuildingFinishUpgradeNow), callbackFunction), dicSendData);								
			}
		}
		
		private void ResponseGuildBuildingFinishUpgradeNow(RenriVo.AssistantSystem.J.JWWW.WWWItem item, System.Object callbackFunction)
		{
			if(CheckServerError(item) == false)
			{
				((DelegateCallbackDictionary)callbackFunction)((ServerErrorType)(item.gameServerResponseError), null);
				return;
			}
			
			Dictionary<string,object> dicReceivedData = item.objDownloaded as System.Collections.Generic.Dictionary<string,object>;  // parsing json to dictionary
			item.Unload();
			
			if(callbackFunction != null)
			{
				((DelegateCallbackDictionary)callbackFunction)((ServerErrorType)(item.gameServerResponseError), dicReceivedData);
			}
			NguiController.instance.HideProgressDialog();
		}
		
		//길드 대표맵 업그레이드 취소 요청
		public void RequestGuildBuildingCancelUpgrade(string bgId, DelegateCallbackDictionary callbackFunction, Player.Guild.GuildTownType townType = Player.Guild.GuildTownType.TOWN)
		{
			// Cancelling sends the same two fields as the instant finish and leaves the star
			// counter untouched.
			Dictionary<string, object> dicSendData = new Dictionary<string, object>();
			dicSendData.Add("bg_uid", bgId);
			dicSendData.Add("town_type", (int)townType);
			
			if (isActionLog == true)
			{
				tempProtocalName = "/guild/town/bg/upgrade_cancel";
				tempCallbackDictionary = callbackFunction;
				tempDicData = dicSendData;
				SyncActionLogData(new DelegateCallback(ResponseActionLogSync), true);				
			}
			else
			{
				Request("/guild/town/bg/upgrade_cancel", new WWWCallback(new DelegateCallbackObject(ResponseGuildBuildingCancelUpgrade), callbackFunction), dicSendData);
			}			
		}
	
		private void ResponseGuildBuildingCancelUpgrade(RenriVo.AssistantSystem.J.JWWW.WWWItem item, System.Object callbackFunction)
		{
			if(CheckServerError(item) == false)
			{
				((DelegateCallbackDictionary)callbackFunction)((ServerErrorType)(item.gameServerResponseError), null);
				return;
			}
			
			Dictionary<string,object> dicReceivedData = item.objDownloaded as System.Collections.Generic.Dictionary<string,object>;  // parsing json to dictionary
			item.Unload();
			
			if(callbackFunction != null)
			{
				((DelegateCallbackDictionary)callbackFunction)((ServerErrorType)(item.gameServerResponseError), dicReceivedData);
			}
			NguiController.instance.HideProgressDialog();
		}
		
		//길드 자원 기부 요청
		public void RequestResourcesDonationToGuild(int gold, int nectar, int gem, DelegateCallbackDictionary callbackFunction)
		{
			// The three amounts are sent unchanged. Zero or negative values are not checked here
			// and are left to the server.
			Dictionary<string, object> dicSendData = new Dictionary<string, object>();
			dicSendData.Add("gold", gold);
			dicSendData.Add("nectar", nectar);
			dicSendData.Add("gem", gem);
						
			// This request has no action-log branch and passes a fourth argument of true to
			// Request, unlike the other town requests.
			Request("/guild/town/donate", new WWWCallback(new DelegateCallbackObject(ResponseResourcesDonationToGuild), callbackFunction), dicSendData, true);
		}
		
		private void ResponseResourcesDonationToGuild(RenriVo.AssistantSystem.J.JWWW.WWWItem item, System.Object callbackFunction)
		{
			if(CheckServerError(item) == false)
			{
				((DelegateCallbackDictionary)callbackFunction)((ServerErrorType)(item.gameServerResponseError), null);
				return;
			}
			
			Dictionary<string,object> dicReceivedData = item.objDownloaded as System.Collections.Generic.Dictionary<string,object>;  // parsing json to dictionary
			item.Unload();
			
			if(callbackFunction != null)
			{
				((DelegateCallbackDictionary)callbackFunction)((ServerErrorType)(item.gameServerResponseError), dicReceivedData);
			}
			NguiController.instance.HideProgressDialog();
		}
		
		//길드성 방문 요청
		public void RequestGuildTownVisit(long guildUid, Player.Guild.GuildTownType townType, DelegateCallbackDictionary callbackFunction)
		{
			Dictionary<string, object> dicSendData = new Dictionary<string, object>();
			// The guild uid is a long here, and the town type is cast to int as in the building
			// requests.
			dicSendData.Add("guild_uid", guildUid);
			dicSendData.Add("town_type", (int)townType);
			
			if (isActionLog == true)
			{
				tempProtocalName = "/guild/town/visit";
				tempCallbackDictionary = callbackFunction;
				tempDicData = dicSendData;
				SyncActionLogData(new DelegateCallback(ResponseActionLogSync), true);				
			}
			else
			{
				Request("/guild/town/visit", new WWWCallback(new DelegateCallbackObject(ResponseGuildTownVisit), callbackFunction), dicSendData);
			}			
		}
		
		private void ResponseGuildTownVisit(RenriVo.AssistantSystem.J.JWWW.WWWItem item, System.Object callbackFunction)
		{
			if(CheckServerError(item) == false)
			{
				((DelegateCallbackDictionary)callbackFunction)((ServerErrorType)(item.gameServerResponseError), null);
				return;
			}
			
			Dictionary<string,object> dicReceivedData = item.objDownloaded as System.Collections.Generic.Dictionary<string,object>;  // parsing json to dictionary
			item.Unload();
			
			if(callbackFunction != null)
			{
				((DelegateCallbackDictionary)callbackFunction)((ServerErrorType)(item.gameServerResponseError), dicReceivedData);
			}
			NguiController.instance.HideProgressDialog();
		}
		
		//길드성 1위 영지 요청
		public void RequestGuildTownLeaderBoard(DelegateCallbackDictionary callbackFunction, long guildUid)
		{
			// The leaderboard request takes the callback as its first parameter and has no
			// action-log branch.
			Dictionary<string, object> dicSendData = new Dictionary<string, object>();
			dicSendData.Add("guild_uid", guildUid);
			
			Request("/guild/town/ranking", new WWWCallback(new DelegateCallbackObject(ResponseGuildTownLeaderBoard), callbackFunction), dicSendData);
		}
		
		private void ResponseGuildTownLeaderBoard(RenriVo.AssistantSystem.J.JWWW.WWWItem item, System.Object callbackFunction)
		{
			if(CheckServerError(item) == false)
			{
				((DelegateCallbackDictionary)callbackFunction)((ServerErrorType)(item.gameServerResponseError), null);
				return;
			}
			
			Dictionary<string,object> dicReceivedData = item.objDownloaded as System.Collections.Generic.Dictionary<string,object>;  // parsing json to dictionary
			item.Unload();
			
			if(callbackFunction != null)
			{
				((DelegateCallbackDictionary)callbackFunction)((ServerErrorType)(item.gameServerResponseError), dicReceivedData);
			}
			NguiController.instance.HideProgressDialog();
		}
		
		//길드 요새 위치변경 요청
		public void RequestGuildFortEdit(int townNumber, Dictionary<string, object> data, DelegateCallbackObjectData callbackFunction)
		{
			Dictionary<string, object> dicSendData = new Dictionary<string, object>();
			// The caller's dictionary is nested whole under placed_state, so any change the caller
			// makes to it before the request is serialised is sent too.
			dicSendData.Add("placed_state", data);
			// town_type is taken as a plain int here rather than cast from the GuildTownType enum.
			dicSendData.Add("town_type", townNumber);
			
			Request("/guild/town/bg/move", new WWWCallback(new DelegateCallbackObject(ReponseGuildFortEdit), callbackFunction), dicSendData);
		}
		
		/// <summary>
		/// This handler is public and casts to DelegateCallbackObjectData, matching the delegate
		/// type the fort edit request takes.
		/// </summary>
		public void ReponseGuildFortEdit(RenriVo.AssistantSystem.J.JWWW.WWWItem item, System.Object callbackFunction)
		{
			if(CheckServerError(item) == false)
			{
				((DelegateCallbackObjectData)callbackFunction)((ServerErrorType)(item.gameServerResponseError), null);
				return;
			}
			
			Dictionary<string,object> dicReceivedData = item.objDownloaded as System.Collections.Generic.Dictionary<string,object>;  // parsing json to dictionary
			item.Unload();
			
			if(callbackFunction != null)
			{
				((DelegateCallbackObjectData)callbackFunction)((ServerErrorType)(item.gameServerResponseError), dicReceivedData);
			}
			NguiController.instance.HideProgressDialog();
		}
		
		//길드전 현황 요청
		public void RequestGuildWarStatus(DelegateCallbackDictionary callbackFunction)
		{
			// Sends no payload and passes false as the fourth argument to Request.
			Request("/guild/war/status", new WWWCallback(new DelegateCallbackObject(ResponseGuildWarStatus), callbackFunction), null, false);
		}
		
		/// <summary>
		/// Same error and success shape as the other handlers, but this one never calls
		/// HideProgressDialog.
		/// </summary>
		public void ResponseGuildWarStatus(RenriVo.AssistantSystem.J.JWWW.WWWItem item, System.Object callbackFunction)
		{
			if(CheckServerError(item) == false)
			{
				((DelegateCallbackDictionary)callbackFunction)((ServerErrorType)(item.gameServerResponseError), null);
				return;
			}
			
			Dictionary<string,object> dicReceivedData = item.objDownloaded as System.Collections.Generic.Dictionary<string,object>;  // parsing json to dictionary
			item.Unload();
			
			if(callbackFunction != null)
			{
				((DelegateCallbackDictionary)callbackFunction)((ServerErrorType)(item.gameServerResponseError), dicReceivedData);
			}
		}
		
		//길드광고 요청
		public void RequestGuildAd(DelegateCallbackDictionary callbackFunction)
		{
			// The ad registration carries no data. In the direct path Request is given a null
			// payload.
			if (isActionLog == true)
			{
				tempProtocalName = "/guild/recommend/register";
				tempCallbackDictionary = callbackFunction;
				SyncActionLogData(new DelegateCallback(ResponseActionLogSync), true);				
			}
			else
			{
				Request("/guild/recommend/register", new WWWCallback(new DelegateCallbackObject(ResponseGuildAd), callbackFunction), null);								
			}			
		}
		
		public void ResponseGuildAd(RenriVo.AssistantSystem.J.JWWW.WWWItem item, System.Object callbackFunction)
		{
			if(CheckServerError(item) == false)
			{
				((DelegateCallbackDictionary)callbackFunction)((ServerErrorType)(item.gameServerResponseError), null);
				return;
			}
			
			Dictionary<string,object> dicReceivedData = item.objDownloaded as System.Collections.Generic.Dictionary<string,object>;  // parsing json to dictionary
			item.Unload();
			
			if(callbackFunction != null)
			{
				((DelegateCallbackDictionary)callbackFunction)((ServerErrorType)(item.gameServerResponseError), dicReceivedData);
			}
			NguiController.instance.HideProgressDialog();
		}
		
		//유료 길드명 변경 요청
		public void RequestPurchaseChangeGuildName(string guildName, DelegateCallbackObjectData callbackFunction)
		{
			Dictionary<string, object> dicSendData = new Dictionary<string, object>();
			// The requested name is sent as typed, with no length or content check here.
			dicSendData.Add("name", guildName);
			
			if (isActionLog == true)
			{
				tempProtocalName = "/guild/name/change";
				// This request uses tempCallbackObjectData rather than tempCallbackDictionary
				// because its callback is a DelegateCallbackObjectData.
				tempCallbackObjectData = callbackFunction;
				tempDicData = dicSendData;
				SyncActionLogData(new DelegateCallback(ResponseActionLogSync), true);				
			}
			else
			{
				Request("/guild/name/change", new WWWCallback(new DelegateCallbackObject(ResponsePurchaseChangeGuildName), callbackFunction), dicSendData);
			}				
		}
		
		/// <summary>
		/// The reported result is a bool rather than data: false on a server error and true on
		/// success.
		/// </summary>
		public void ResponsePurchaseChangeGuildName(RenriVo.AssistantSystem.J.JWWW.WWWItem item, System.Object callbackObject)
		{
			if(CheckServerError(item) == false)
			{
				// Unlike most handlers, this one null-checks the callback on the error path as
				// well.
				if(callbackObject != null)
				{
					((DelegateCallbackObjectData)callbackObject)((ServerErrorType)(item.gameServerResponseError), false);
				}
				return;
			}
						
			// The reply body is never read, so any data the server returns for a name change is
			// dropped.
			item.Unload();
			
			if(callbackObject != null)
			{
				((DelegateCallbackObjectData)callbackObject)((ServerErrorType)(item.gameServerResponseError), true);
			}
			NguiController.instance.HideProgressDialog();
		}	
		
		//지원요청 요청
		public void RequestGuildCampInfo(DelegateCallbackObjectData callbackFunction)
		{
			if (isActionLog == true)
			{
				tempProtocalName = "/guild/camp/info";
				// No tempDicData is set because the camp info request has no payload.
				tempCallbackObjectData = callbackFunction;
				
				SyncActionLogData(new DelegateCallback(ResponseActionLogSync), true);				
			}
			else
			{
				Request("/guild/camp/info", new WWWCallback(new DelegateCallbackObject(ReponseGuildCampInfo), callbackFunction), null);												
			}
		}
		
		public void ReponseGuildCampInfo(RenriVo.AssistantSystem.J.JWWW.WWWItem item, System.Object callbackFunction)
		{
			if(CheckServerError(item) == false)
			{
				((DelegateCallbackObjectData)callbackFunction)((ServerErrorType)(item.gameServerResponseError), null);
				return;
			}
			
			Dictionary<string,object> dicReceivedData = item.objDownloaded as System.Collections.Generic.Dictionary<string,object>;  // parsing json to dictionary
			item.Unload();
			
			if(callbackFunction != null)
			{
				((DelegateCallbackObjectData)callbackFunction)((ServerErrorType)(item.gameServerResponseError), dicReceivedData);
			}
			
			// Hides the dialog with a false argument, unlike the argument-less calls in the other
			// handlers.
			NguiController.instance.HideProgressDialog(false);
		}
		
		//지원 요청
		public void RequestDonationTroop(Dictionary<string, object> troopDic, DelegateCallbackObjectData callbackFunction)
		{
			if (isActionLog == true)
			{
				tempProtocalName = "/guild/camp/donate";
				tempCallbackObjectData = callbackFunction;
				// The caller's troop dictionary is used directly as both the stored temp data and
				// the payload, with no copy made here.
				tempDicData = troopDic;
				
				SyncActionLogData(new DelegateCallback(ResponseActionLogSync), true);				
			}
			else
			{
				Request("/guild/camp/donate", new WWWCallback(new DelegateCallbackObject(ResponseDonationTroop), callbackFunction), troopDic);																
			}			
		}
		
		/// <summary>
		/// This handler also never calls HideProgressDialog, in the same way as the war status
		/// handler.
		/// </summary>
		public void ResponseDonationTroop(RenriVo.AssistantSystem.J.JWWW.WWWItem item, System.Object callbackFunction)
		{
			if(CheckServerError(item) == false)
			{
				((DelegateCallbackObjectData)callbackFunction)((ServerErrorType)(item.gameServerResponseError), null);
				return;
			}
			
			Dictionary<string,object> dicReceivedData = item.objDownloaded as System.Collections.Generic.Dictionary<string,object>;  // parsing json to dictionary
			item.Unload();
			
			if(callbackFunction != null)
			{
				((DelegateCallbackObjectData)callbackFunction)((ServerErrorType)(item.gameServerResponseError), dicReceivedData);
			}
		}
		
		//기부 병력 가져오기 요청
		public void RequestTransferTroop(bool use_gem, DelegateCallbackObjectData callbackFunction)
		{
			Dictionary<string, object> dicSendData = new Dictionary<string, object>();
			// The boolean goes into the payload unchanged under the use_gem key.
			dicSendData.Add("use_gem", use_gem);
			
			if (isActionLog == true)
			{
				tempProtocalName = "/guild/camp/take";
				tempCallbackObjectData = callbackFunction;
				tempDicData = dicSendData;
				
				SyncActionLogData(new DelegateCallback(ResponseActionLogSync), true);				
			}
			else
			{
				Request("/guild/camp/take", new WWWCallback(new DelegateCallbackObject(ResponseTransferTroop), callbackFunction), dicSendData);																
			}		
		}
		
		public void ResponseTransferTroop(RenriVo.AssistantSystem.J.JWWW.WWWItem item, System.Object callbackFunction)
		{
			if(CheckServerError(item) == false)
			{
				((DelegateCallbackObjectData)callbackFunction)((ServerErrorType)(item.gameServerResponseError), null);
				return;
			}
			
			Dictionary<string,object> dicReceivedData = item.objDownloaded as System.Collections.Generic.Dictionary<string,object>;  // parsing json to dictionary
			item.Unload();
			
			if(callbackFunction != null)
			{
				((DelegateCallbackObjectData)callbackFunction)((ServerErrorType)(item.gameServerResponseError), dicReceivedData);
			}
			NguiController.instance.HideProgressDialog();
		}
		
		//타이머 즉시 완료 요청
		public void RequestFinishCooltime(string cooltimeType, DelegateCallbackObjectData callbackFunction)
		{
			Dictionary<string, object> dicSendData = new Dictionary<string, object>();
			// The cooldown type string is sent as given. Which values the server accepts is not
			// checked here.
			dicSendData.Add("cooltime_type", cooltimeType);
			
			if (isActionLog == true)
			{
				tempProtocalName = "/guild/camp/complete/cooltime";
				tempCallbackObjectData = callbackFunction;
				tempDicData = dicSendData;
				
				SyncActionLogData(new DelegateCallback(ResponseActionLogSync), true);				
			}
			else
			{
				Request("/guild/camp/complete/cooltime", new WWWCallback(new DelegateCallbackObject(ResponseFinishCooltime), callbackFunction), dicSendData);
			}																
		}
		
		public void ResponseFinishCooltime(RenriVo.AssistantSystem.J.JWWW.WWWItem item, System.Object callbackFunction)
		{
			if(CheckServerError(item) == false)
			{
				((DelegateCallbackObjectData)callbackFunction)((ServerErrorType)(item.gameServerResponseError), null);
				return;
			}
			
			Dictionary<string,object> dicReceivedData = item.objDownloaded as System.Collections.Generic.Dictionary<string,object>;  // parsing json to dictionary
			item.Unload();
			
			if(callbackFunction != null)
			{
				((DelegateCallbackObjectData)callbackFunction)((ServerErrorType)(item.gameServerResponseError), dicReceivedData);
			}
			NguiController.instance.HideProgressDialog();
		}
		//병사 배정 요청
		public void RequestRegisterGuildWarProtector(List<Player.Guild.GuildUserInfo> guildUserInfo, DelegateCallbackDictionary callbackFunction)
		{	
			// Only the uid of each member is sent. For example, members with uids 10 and 20 become
			// protector_uid_list [10, 20].
			List<long> list = new List<long>();
			
			// A null list throws NullReferenceException at Count before any request is made. An
			// empty list sends an empty uid list.
			for(int i = 0 ; i < guildUserInfo.Count ; i++)
			{
				list.Add(guildUserInfo[i].uid);
			}
			
			Dictionary<string, object> dicSendData = new Dictionary<string, object>();
			dicSendData.Add("protector_uid_list", list);
			
			// Protector registration has no action-log branch and always goes straight to Request.
			Request("/guild/war/register", new WWWCallback(new DelegateCallbackObject(ResponseRegisterGuildWarProtector), callbackFunction), dicSendData);
		}
		
		private void ResponseRegisterGuildWarProtector(RenriVo.AssistantSystem.J.JWWW.WWWItem item, System.Object callbackFunction)
		{
			if(CheckServerError(item) == false)
			{
				((DelegateCallbackDictionary)callbackFunction)((ServerErrorType)(item.gameServerResponseError), null);
				return;
			}
			
			Dictionary<string,object> dicReceivedData = item.objDownloaded as System.Collections.Generic.Dictionary<string,object>;  // parsing json to dictionary
			item.Unload();
			
			if(callbackFunction != null)
			{
				((DelegateCallbackDictionary)callbackFunction)((ServerErrorType)(item.gameServerResponseError), dicReceivedData);
			}
			NguiController.instance.HideProgressDialog();
		}	
		
		//길드전 보상 등록
		public void RequestRegisterGuildWarReward(DelegateCallbackDictionary callbackFunction)
		{
			// Called with only an endpoint and a callback pair, with no payload argument.
			Request("/guild/war/reward", new WWWCallback(new DelegateCallbackObject(ResponseRegisterGuildWarProtector), callbackFunction));
		}
		
		private void ResponseRegisterGuildWarReward(RenriVo.AssistantSystem.J.JWWW.WWWItem item, System.Object callbackFunction)
		{
			if(CheckServerError(item) == false)
			{
				((DelegateCallbackDictionary)callbackFunction)((ServerErrorType)(item.gameServerResponseError), null);
				return;
			}
			
			Dictionary<string,object> dicReceivedData = item.objDownloaded as System.Collections.Generic.Dictionary<string,object>;  // parsing json to dictionary
			item.Unload();
			
			if(callbackFunction != null)
			{
				((DelegateCallbackDictionary)callbackFunction)((ServerErrorType)(item.gameServerResponseError), dicReceivedData);
			}
			NguiController.instance.HideProgressDialog();
		}	
		
		//병사방문 요청
		public void RequestVisitGuildWarProtector(long uid, int pos, DelegateCallbackDictionary callbackFunction)
		{
			Dictionary<string, object> dicSendData = new Dictionary<string, object>();
			// The uid parameter is sent under the guild_uid key, together with a position index
			// under pos.
			dicSendData.Add("guild_uid", uid);
			dicSendData.Add("pos", pos);
			
			if (isActionLog == true)
			{
				tempProtocalName = "/guild/war/protector/visit";
				tempCallbackDictionary = callbackFunction;
				tempDicData = dicSendData;

				SyncActionLogData(new DelegateCallback(ResponseActionLogSync), true);				
			}
			else
			{
				Request("/guild/war/protector/visit", new WWWCallback(new DelegateCallbackObject(ResponseVisitGuildWarProtector), callbackFunction), dicSendData);
			}				
		}
		
		private void ResponseVisitGuildWarProtector(RenriVo.AssistantSystem.J.JWWW.WWWItem item, System.Object callbackFunction)
		{
			if(CheckServerError(item) == false)
			{
				((DelegateCallbackDictionary)callbackFunction)((ServerErrorType)(item.gameServerResponseError), null);
				return;
			}
			
			Dictionary<string,object> dicReceivedData = item.objDownloaded as System.Collections.Generic.Dictionary<string,object>;  // parsing json to dictionary
			item.Unload();
			
			if(callbackFunction != null)
			{
				((DelegateCallbackDictionary)callbackFunction)((ServerErrorType)(item.gameServerResponseError), dicReceivedData);
			}
			NguiController.instance.HideProgressDialog();
		}
		
		//길드전 요새 방문요청 요청
		public void RequestVisitGuildWarPort(long guildUid, Player.Guild.GuildTownType townType, DelegateCallbackDictionary callbackFunction)
		{
			Dictionary<string, object> dicSendData = new Dictionary<string, object>();
			dicSendData.Add("guild_uid", guildUid);
			// The town type's int value is sent under the pos key, the same key the protector
			// visit uses for its position.
			dicSendData.Add("pos", (int)townType);
			
			if (isActionLog == true)
			{
				tempProtocalName = "/guild/war/fort/visit";
				tempCallbackDictionary = callbackFunction;
				tempDicData = dicSendData;
				
				SyncActionLogData(new DelegateCallback(ResponseActionLogSync), true);				
			}
			else
			{
				Request("/guild/war/fort/visit", new WWWCallback(new DelegateCallbackObject(ResponseVisitGuildWarPort), callbackFunction), dicSendData);
			}				
		}
		
		/// <summary>
		/// Same shape as the protector-visit handler: on error the callback gets null data, and on
		/// success it gets the parsed dictionary before the dialog is hidden.
		/// </summary>
		private void ResponseVisitGuildWarPort(RenriVo.AssistantSystem.J.JWWW.WWWItem item, System.Object callbackFunction)
		{
			if(CheckServerError(item) == false)
			{
				((DelegateCallbackDictionary)callbackFunction)((ServerErrorType)(item.gameServerResponseError), null);
				return;
			}
			
			Dictionary<string,object> dicReceivedData = item.objDownloaded as System.Collections.Generic.Dictionary<string,object>;  // parsing json to dictionary
			item.Unload();
			
			if(callbackFunction != null)
			{
				((DelegateCallbackDictionary)callbackFunction)((ServerErrorType)(item.gameServerResponseError), dicReceivedData);
			}
			NguiController.instance.HideProgressDialog();
		}
	}
}
