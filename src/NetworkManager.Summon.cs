/*
 * Sends hero summon, hero slot, enhance, combine and attack-start requests to the game server and
 * hands the decoded replies back to callers. Most request methods build a payload dictionary, then
 * either send it at once or, when isActionLog is set, store the endpoint name, payload and
 * callback in the shared temp fields and ask the player data manager to sync the action log first.
 * ResponseActionLogSync runs after that sync, reads the stored endpoint name and sends the stored
 * request with the matching response handler. The summon, slot and combine handlers check for a
 * server error, cast the downloaded object to a dictionary, unload the item and pass the error
 * code and result to the caller's delegate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JWWW;
using Player;
using Player.Hero;
using Player.Troop;
using UnityEngine;

public partial class NetworkManager : MonoBehaviour
{
	/// <summary>
	/// Resumes a request that was held back until the action log sync finished. The switch matches
	/// tempProtocalName against endpoint names and resends tempDicData with the callback field that
	/// the handler expects: tempCallbackDictionary for dictionary handlers, tempCallbackObjectData
	/// for object handlers. The item argument is not read, and a name with no matching case sends
	/// nothing. The temp fields hold a single pending request, so the request method must fill them
	/// before it calls SyncActionLogData, as each isActionLog branch below does.
	/// </summary>
	public void ResponseActionLogSync (WWWItem item)
	{
		switch (tempProtocalName) {
		case "/hero/summon_multi_premium_hero":
			// The summon cases reuse the same response handlers as the direct path, so results
			// reach callers the same way whether or not the log was synced first.
			this.Request ("/hero/summon_multi_premium_hero", new WWWCallback (ResponseHeroIdsToMultiSummon, tempCallbackDictionary), tempDicData);
			break;

		case "/hero/summon_premium_hero":
			this.Request ("/hero/summon_premium_hero", new WWWCallback (ResponseHeroIdToSummon, tempCallbackDictionary), tempDicData);
			break;

		case "/hero/summon_normal_hero":
			// No payload is sent, which matches RequestHeroIdToSummonNormalHero: it never sets
			// tempDicData, so any value left there is ignored.
			this.Request ("/hero/summon_normal_hero", new WWWCallback (ResponseHeroIdToSummon, tempCallbackDictionary));
			break;

		case "/hero/summon_hero_by_voucher":
			this.Request ("/hero/summon_hero_by_voucher", new WWWCallback (ResponseHeroIdToSummonWithVoucher, tempCallbackDictionary), tempDicData);				
			break;

		case "/hero/summon_hero_by_gift":
			this.Request ("/hero/summon_hero_by_gift", new WWWCallback (this.ResponseHeroIdToSummonWithHeroGift, tempCallbackDictionary), tempDicData);
			break;

		case "/hero/combine_hero":
			this.Request ("/hero/combine_hero", new WWWCallback (ResponseCombineHero, tempCallbackDictionary), tempDicData);
			break;

		case "/hero/enchant_hero":
			// The enhance handler takes no callback, so no callback field is read;
			// ResponseEnchantHero writes its result straight into the player's hero data.
			this.Request ("/hero/enchant_hero", new WWWCallback (ResponseEnchantHero), tempDicData);
			break;

		case "/shop/purchase/log":
			// From here on each case passes tempCallbackObjectData or tempCallbackDictionary
			// according to the delegate type its handler casts to, so the caller must have set the
			// matching field.
			this.Request ("/shop/purchase/log", new WWWCallback (this.ResponsePurchaseGemReady, tempCallbackObjectData), tempDicData);
			break;

		case "/shop/purchase/resource":
			this.Request ("/shop/purchase/resource", new WWWCallback (this.ResponsePurchaseResource, tempCallbackObjectData), tempDicData);
			break;

		case "/shop/purchase/shield":
			this.Request ("/shop/purchase/shield", new WWWCallback (ResponsePurchaseShield, tempCallbackObjectData), tempDicData);
			break;

		case "/game/readall":
			this.Request ("/game/readall", new WWWCallback (ResponseReadAll, tempCallbackDictionary), tempDicData);
			break;

		case "/game/partialread":
			this.Request ("/game/partialread", new WWWCallback (ResponsePartialRead, tempCallbackDictionary), tempDicData);
			break;

		case "/game/matchingread":
			this.Request ("/game/matchingread", new WWWCallback (ResponseMatchingRead, tempCallbackObjectData), tempDicData);
			break;

		case "/game/visitread":
			this.Request ("/game/visitread", new WWWCallback (this.ResponseFriendVisit, tempCallbackObjectData), tempDicData);
			break;

		case "/inbox/get_item":
			this.Request ("/inbox/get_item", new WWWCallback (this.ResponseServerInboxGetItem, tempCallbackObjectData), tempDicData);
			break;

		case "/game/inboxread":
			this.Request ("/game/inboxread", new WWWCallback (ResponseServerInboxRead, tempCallbackDictionary), tempDicData);
			break;

		case "/guild/create":
			this.Request ("/guild/create", new WWWCallback (this.ReponseGuildCreate, tempCallbackObjectData), tempDicData);
			break;

		case "/guild/modify":
			this.Request ("/guild/modify", new WWWCallback (this.ReponseGuildEdit, tempCallbackObjectData), tempDicData);
			break;

		case "/guild/join":
			this.Request ("/guild/join", new WWWCallback (ReponseGuildJoin, tempCallbackObjectData), tempDicData);
			break;

		case "/guild/leave":
			this.Request ("/guild/leave", new WWWCallback (ReponseGuildLeave, tempCallbackObjectData), tempDicData);
			break;

		case "/guild/kickout":
			this.Request ("/guild/kickout", new WWWCallback (ReponseGuildUserBan, tempCallbackObjectData), tempDicData);
			break;

		case "/guild/msg/send":
			this.Request ("/guild/msg/send", new WWWCallback (this.ReponseGuildChatSend, tempCallbackObjectData), tempDicData);
			break;

		case "/guild/invite/send":
			this.Request ("/guild/invite/send", new WWWCallback (this.ReponseGuildInvite, tempCallbackObjectData), tempDicData);
			break;

		case "/guild/invite/accept":
			this.Request ("/guild/invite/accept", new WWWCallback (this.ReponseGuildInviteAccept, tempCallbackObjectData), tempDicData);
			break;

		case "/guild/invite/reject":
			this.Request ("/guild/invite/reject", new WWWCallback (this.ReponseGuildInviteReject, tempCallbackObjectData), tempDicData);
			break;

		case "/guild/role/change":
			this.Request ("/guild/role/change", new WWWCallback (this.ResponseGuildRoleChange, tempCallbackObjectData), tempDicData);
			break;

		case "/mission/special_mission_start":
			this.Request ("/mission/special_mission_start", new WWWCallback (ResponseSpecialMissionStart, tempCallbackDictionary), tempDicData);
			break;

		case "/mission/get_special_mission":
			this.Request ("/mission/get_special_mission", new WWWCallback (ResponseGetSpecialMission, tempCallbackDictionary), tempDicData);
			break;

		case "/game/preset/load":
			this.Request ("/game/preset/load", new WWWCallback (this.ResponsePresetLoad, tempCallbackDictionary), tempDicData);
			break;

		case "/game/preset/save":
			this.Request ("/game/preset/save", new WWWCallback (this.ResponsePresetSave, tempCallbackDictionary), tempDicData);
			break;

		case "/game/reward/defense":
			this.Request ("/game/reward/defense", new WWWCallback (ResponseDefenseReward, tempCallbackDictionary), tempDicData);
			break;

		case "/bg/harvest_league_statue":
			this.Request ("/bg/harvest_league_statue", new WWWCallback (ResponseHarvestLeagueStatue, tempCallbackDictionary), tempDicData);
			break;

		case "/guild/camp/info":
			// This case, like the hero ranking, purchase info and guild recommend cases below,
			// sends no payload.
			this.Request ("/guild/camp/info", new WWWCallback (this.ReponseGuildCampInfo, tempCallbackObjectData));
			break;

		case "/guild/camp/donate":
			this.Request ("/guild/camp/donate", new WWWCallback (this.ResponseDonationTroop, tempCallbackObjectData), tempDicData);
			break;

		case "/guild/camp/take":
			this.Request ("/guild/camp/take", new WWWCallback (this.ResponseTransferTroop, tempCallbackObjectData), tempDicData);
			break;

		case "/guild/camp/complete/cooltime":
			this.Request ("/guild/camp/complete/cooltime", new WWWCallback (this.ResponseFinishCooltime, tempCallbackObjectData), tempDicData);
			break;

		case "/guild/town/read":
			this.Request ("/guild/town/read", new WWWCallback (ResponseMyGuildTownRead, tempCallbackDictionary), tempDicData);
			break;

		case "/guild/town/bg/repair":
			this.Request ("/guild/town/bg/repair", new WWWCallback (ResponseGuildBuildingRepair, tempCallbackDictionary), tempDicData);
			break;

		case "/guild/town/bg/repair_qc":
			this.Request ("/guild/town/bg/repair_qc", new WWWCallback (ResponseGuildBuildingFinishRepairNow, tempCallbackDictionary), tempDicData);
			break;

		case "/guild/town/bg/repair_cancel":
			this.Request ("/guild/town/bg/repair_cancel", new WWWCallback (ResponseGuildBuildingCancelRepair, tempCallbackDictionary), tempDicData);
			break;

		case "/guild/town/bg/upgrade":
			this.Request ("/guild/town/bg/upgrade", new WWWCallback (ResponseGuildBuildingUpgrade, tempCallbackDictionary), tempDicData);
			break;

		case "/guild/town/bg/upgrade_qc":
			this.Request ("/guild/town/bg/upgrade_qc", new WWWCallback (ResponseGuildBuildingFinishUpgradeNow, tempCallbackDictionary), tempDicData);
			break;

		case "/guild/town/bg/upgrade_cancel":
			this.Request ("/guild/town/bg/upgrade_cancel", new WWWCallback (ResponseGuildBuildingCancelUpgrade, tempCallbackDictionary), tempDicData);
			break;

		case "/friend/resource/read":
			this.Request ("/friend/resource/read", new WWWCallback (ResponseFriendBoostingResourceRead, tempCallbackObjectData), tempDicData);
			break;

		case "/ranking/hero":
			this.Request ("/ranking/hero", new WWWCallback (this.ResponseHeroLeaderBoard, tempCallbackObjectData));
			break;

		case "/dailymission/get_reward":
			this.Request ("/dailymission/get_reward", new WWWCallback (ResponseDailyMissionReward, tempCallbackDictionary), tempDicData);
			break;

		case "/dailymission/reset_all":
			this.Request ("/dailymission/reset_all", new WWWCallback (ResponseDailyMissionReset, tempCallbackDictionary), tempDicData);
			break;

		case "/mission/purchase/special_mission_ticket":
			this.Request ("/mission/purchase/special_mission_ticket", new WWWCallback (ResponsePurchaseSpecialMissionTicket, tempCallbackDictionary), tempDicData);
			break;

		case "/shop/purchase/info":
			this.Request ("/shop/purchase/info", new WWWCallback (this.ResponsePurchaseInfo, tempCallbackObjectData));
			break;

		case "/guild/war/protector/visit":
			this.Request ("/guild/war/protector/visit", new WWWCallback (ResponseVisitGuildWarProtector, tempCallbackDictionary), tempDicData);
			break;

		case "/game/readselect":
			this.Request ("/game/readselect", new WWWCallback (ResponseReadSelect, tempCallbackDictionary), tempDicData);
			break;

		case "/auth/signout":
			this.Request ("/auth/signout", new WWWCallback (this.ResponseLogoutGlobal, tempCallbackDictionary), tempDicData);
			break;

		case "/hero/expand_limit_count":
			this.Request ("/hero/expand_limit_count", new WWWCallback (ResponsePurchaseHeroSlot, tempCallbackDictionary), tempDicData);
			break;

		case "/guild/recommend/register":
			this.Request("/guild/recommend/register", new WWWCallback(ResponseGuildAd, tempCallbackDictionary));
			break;
		}
	}

	#region Hero Slot
	/// <summary>
	/// Asks to expand the hero limit by count, sent as the "count" field. With isActionLog set, the
	/// action log is synced first and the "/hero/expand_limit_count" case in ResponseActionLogSync
	/// sends the same request later.
	/// </summary>
	public void RequestPurchaseHeroSlot (DelegateCallbackDictionary callbackObject, int count)
	{
		Dictionary<string, object> dicData = new Dictionary<string, object> ();
		dicData.Add ("count", count);

		if (this.isActionLog) {
			tempProtocalName = "/hero/expand_limit_count";
			tempDicData = dicData;
			tempCallbackDictionary = callbackObject;

			// The three temp fields must be set before this call, because ResponseActionLogSync
			// reads them when the sync completes.
			Main.instance.myPlayerDataManager.SyncActionLogData (ResponseActionLogSync, true, false, true);
		} else {
			Request ("/hero/expand_limit_count", new WWWCallback (ResponsePurchaseHeroSlot, callbackObject), dicData);
		}
	}

	/// <summary>
	/// On a server error the callback gets the error code and a null dictionary. Otherwise it gets
	/// the downloaded object cast with as, which is null if the reply is not a string-keyed
	/// dictionary.
	/// </summary>
	private void ResponsePurchaseHeroSlot (WWWItem item, object callbackObject)
	{
		if (!CheckServerError (item)) {
			((DelegateCallbackDictionary)callbackObject) ((ServerErrorType)item.gameServerResponseError, null);
			return;
		}

		// The result is taken before Unload is called, and the error code is read from the item
		// afterwards for the callback.
		Dictionary<string, object> dicResult = item.objDownloaded as Dictionary<string, object>;
		item.Unload ();

		if (callbackObject != null) {
			((DelegateCallbackDictionary)callbackObject) ((ServerErrorType)item.gameServerResponseError, dicResult);
		}
	}
	#endregion

	#region HeadHunting

	/**
	 * @param discountEventId 多人勇者召喚에 사용할 이벤트의 uid
	 */
	public void RequestHeroIdToSummonMultiPremiumHero (DelegateCallbackDictionary summonMultiHeroResultCallback, string discountEventId)
	{  
		Dictionary<string, object> dicData = new Dictionary<string, object> (); 

		// The event id is optional here: when it is null the field is left out entirely. The
		// single premium summon below always sends event_id.
		if (discountEventId != null) {
			dicData.Add ("event_id", discountEventId);
		}

		if (this.isActionLog) {
			tempProtocalName = "/hero/summon_multi_premium_hero";
			tempDicData = dicData;
			tempCallbackDictionary = summonMultiHeroResultCallback;
			Main.instance.myPlayerDataManager.SyncActionLogData (ResponseActionLogSync, true, false, true);
		} else {
			this.Request ("/hero/summon_multi_premium_hero", new WWWCallback (ResponseHeroIdsToMultiSummon, summonMultiHeroResultCallback), dicData);
		}
	}

	/// <summary>
	/// Follows the same error and success handling as ResponseHeroIdToSummon. The dictionary holds
	/// whatever the multi summon endpoint returned.
	/// </summary>
	private void ResponseHeroIdsToMultiSummon (WWWItem item, object callbackObject)
	{
		if (!CheckServerError (item)) {
			((DelegateCallbackDictionary)callbackObject) ((ServerErrorType)item.gameServerResponseError, null);
			return;
		}

		Dictionary<string, object> resultHeroList = item.objDownloaded as Dictionary<string, object>;
		item.Unload ();

		if (callbackObject != null) {
			((DelegateCallbackDictionary)callbackObject) ((ServerErrorType)item.gameServerResponseError, resultHeroList);
		}
	}

	/** 모험가 소환 */
	public void RequestHeroIdToSummonPremiumHero (DelegateCallbackDictionary summonHeroResultCallback, bool isResetPremiumSummonCount, string discountEventId)
	{  
		Dictionary<string, object> dicData = new Dictionary<string, object> (); 
		// The reset field carries isResetPremiumSummonCount, and event_id is added even when
		// discountEventId is null.
		dicData.Add ("reset", isResetPremiumSummonCount);
		dicData.Add ("event_id", discountEventId);

		if (this.isActionLog) {
			tempProtocalName = "/hero/summon_premium_hero";
			tempDicData = dicData;
			tempCallbackDictionary = summonHeroResultCallback;

			Main.instance.myPlayerDataManager.SyncActionLogData (ResponseActionLogSync, true, false, true);
		} else {
			this.Request ("/hero/summon_premium_hero", new WWWCallback (ResponseHeroIdToSummon, summonHeroResultCallback), dicData);
		}
	}

	/** 일반 모험가 소환 */
	public void RequestHeroIdToSummonNormalHero (DelegateCallbackDictionary summonHeroResultCallback)
	{
		// The normal summon sends no payload, so only the endpoint name and callback are stored
		// for the deferred path.
		if (this.isActionLog) {
			tempProtocalName = "/hero/summon_normal_hero";
			tempCallbackDictionary = summonHeroResultCallback;
			Main.instance.myPlayerDataManager.SyncActionLogData (ResponseActionLogSync, true, false, true);
		} else {
			this.Request ("/hero/summon_normal_hero", new WWWCallback (ResponseHeroIdToSummon, summonHeroResultCallback));
		}
	}

	/// <summary>
	/// Shared by the premium and normal single summons, on both the direct path and the action log
	/// path.
	/// </summary>
	public void ResponseHeroIdToSummon (WWWItem item, object callbackObject)
	{
		if (!CheckServerError (item)) {
			((DelegateCallbackDictionary)callbackObject) ((ServerErrorType)item.gameServerResponseError, null);
			return;
		}

		Dictionary<string, object> resultHeroList = item.objDownloaded as Dictionary<string, object>;
		item.Unload ();

		if (callbackObject != null) {
			((DelegateCallbackDictionary)callbackObject) ((ServerErrorType)item.gameServerResponseError, resultHeroList);
		}
	}

	public void RequestCheatSummonHero (DelegateCallbackDictionary summonHeroResultCallback, string heroIdToSummon)
	{
	}

	public void RequestCheatResetSummonCount (DelegateCallbackObjectData callback)
	{
	}

	private void ResponseCheatResetSummonCount (WWWItem item, object callbackObject)
	{
		((DelegateCallbackObjectData)callbackObject) ((ServerErrorType)item.gameServerResponseError, null);
	}

	public void RequestCheatUpgradeAllBg (DelegateCallbackObjectData callback)
	{
	}

	private void ResponseCheatUpgradeAllBg (WWWItem item, object callbackObject)
	{
		((DelegateCallbackObjectData)callbackObject) ((ServerErrorType)item.gameServerResponseError, null);
	}

	public void RequestCheatSendGem (DelegateCallbackObjectData callback)
	{
	}

	private void ResponseCheatSendGem (WWWItem item, object callbackObject)
	{
		((DelegateCallbackObjectData)callbackObject) ((ServerErrorType)item.gameServerResponseError, null);
	}

	public void RequestCheatSetUserInfo (int level, int exp, DelegateCallbackObjectData callback)
	{
	}

	private void ResponseCheatSetUserInfo (WWWItem item, object callbackObject)
	{
		((DelegateCallbackObjectData)callbackObject) ((ServerErrorType)item.gameServerResponseError, null);
	}

	public void RequestCheatSetHeroLevel(int level, DelegateCallbackObjectData callback)
	{
	}

	private void ResponseCheatSetHeroLevel(WWWItem item, object callbackObject)
	{
		((DelegateCallbackObjectData)callbackObject) ((ServerErrorType)item.gameServerResponseError, null);
	}

	/** 용병 소환증명서로 용병 소환 */
	public void RequestHeroIdToSummonWithVoucher (string inboxItemId, bool isFromIngameInboxItem, DelegateCallbackDictionary summonHeroResultCallback)
	{  
		Dictionary<string, object> dicData = new Dictionary<string, object> (); 
		// The voucher and gift summons send the same two fields, the inbox item id and whether it
		// came from the in-game inbox. They differ only in endpoint and response handler.
		dicData.Add ("inbox_item_id", inboxItemId);
		dicData.Add ("is_ingame_inbox", isFromIngameInboxItem);

		if (this.isActionLog) {
			tempDicData = dicData;
			tempProtocalName = "/hero/summon_hero_by_voucher";
			tempCallbackDictionary = summonHeroResultCallback;

			Main.instance.myPlayerDataManager.SyncActionLogData (ResponseActionLogSync, true, false, true);
		} else {
			this.Request ("/hero/summon_hero_by_voucher", new WWWCallback (ResponseHeroIdToSummonWithVoucher, summonHeroResultCallback), dicData);
		}
	}

	/// <summary>
	/// Same pattern as the other summon handlers: error code with null on failure, error code with
	/// the result dictionary on success.
	/// </summary>
	public void ResponseHeroIdToSummonWithVoucher (WWWItem item, object callbackObject)
	{
		if (!CheckServerError (item)) {
			((DelegateCallbackDictionary)callbackObject) ((ServerErrorType)item.gameServerResponseError, null);
			return;
		}

		Dictionary<string, object> resultHeroList = item.objDownloaded as Dictionary<string, object>;
		item.Unload ();

		if (callbackObject != null) {
			((DelegateCallbackDictionary)callbackObject) ((ServerErrorType)item.gameServerResponseError, resultHeroList);
		}
	}

	/** 확정소환권으로 용병 소환 */
	public void RequestHeroIdToSummonWithHeroGift (string inboxItemId, bool isFromIngameInboxItem, DelegateCallbackDictionary summonHeroResultCallback)
	{  
		Dictionary<string, object> dicData = new Dictionary<string, object> (); 
		dicData.Add ("inbox_item_id", inboxItemId);
		dicData.Add ("is_ingame_inbox", isFromIngameInboxItem);

		if (this.isActionLog) {
			// Here tempDicData is set before the name. The order of the three assignments does not
			// matter, as long as all of them happen before SyncActionLogData.
			tempDicData = dicData;
			tempProtocalName = "/hero/summon_hero_by_gift";
			tempCallbackDictionary = summonHeroResultCallback;
			Main.instance.myPlayerDataManager.SyncActionLogData (ResponseActionLogSync, true, false, true);
		} else {
			this.Request ("/hero/summon_hero_by_gift", new WWWCallback (ResponseHeroIdToSummonWithHeroGift, summonHeroResultCallback), dicData);
		}
	}

	/// <summary>
	/// Handles gift summon replies, direct or resent by ResponseActionLogSync, in the same way as
	/// the voucher handler.
	/// </summary>
	public void ResponseHeroIdToSummonWithHeroGift (WWWItem item, object callbackObject)
	{
		if (!CheckServerError (item)) {
			((DelegateCallbackDictionary)callbackObject) ((ServerErrorType)item.gameServerResponseError, null);
			return;
		}

		Dictionary<string, object> resultHeroList = item.objDownloaded as Dictionary<string, object>;
		item.Unload ();

		if (callbackObject != null) {
			((DelegateCallbackDictionary)callbackObject) ((ServerErrorType)item.gameServerResponseError, resultHeroList);
		}
	}
	#endregion

	#region HeroLevelup
	/// <summary>
	/// Records an analytics event before sending. The type is SPECIAL when isPremium is true and
	/// NORMAL otherwise, and the count is the number of material heroes, so three materials log a
	/// count of 3. materialHeroIdList must not be null, because Count() is called on it.
	/// </summary>
	public void RequestEnhanceHero (bool isPremium, List<string> materialHeroIdList, int marbleCount, Dictionary<string, int> expStones, string targetHeroId)
	{
		// Kpi 추가 - 강화 횟수 트래킹을 위해
		int count = materialHeroIdList.Count();
		
		if (isPremium) {
			FiveRocksManager.instance.TrackEnhanceHero (FiveRocksManager.PARAM_ENHANCE_HERO_TYPE.SPECIAL, count);
		} else {
			FiveRocksManager.instance.TrackEnhanceHero (FiveRocksManager.PARAM_ENHANCE_HERO_TYPE.NORMAL, count);
		}
		
		Dictionary<string, object> dicData = new Dictionary<string, object> ();
		// Payload fields are is_premium, sources (the material hero ids), marble, expstone (the
		// expStones dictionary as given) and target_hero_uid.
		dicData.Add ("is_premium", isPremium);
		dicData.Add ("sources", materialHeroIdList);
		dicData.Add ("marble", marbleCount);
		dicData.Add ("expstone", expStones);
		dicData.Add ("target_hero_uid", targetHeroId);

		if (this.isActionLog) {
			tempDicData = dicData;
			// No callback is stored here, because the enchant case in ResponseActionLogSync uses a
			// handler that takes none.
			tempProtocalName = "/hero/enchant_hero";
			
			Main.instance.myPlayerDataManager.SyncActionLogData (ResponseActionLogSync, true, false, true);
		} else {
			this.Request ("/hero/enchant_hero", new WWWCallback (ResponseEnchantHero), dicData);
		}
	}

	/// <summary>
	/// On a server error it returns without touching hero data. Otherwise each of the three fields
	/// is optional: jackpotId defaults to null, baseHeroExp to 0 and producttableID to an empty
	/// string. For example, a reply holding only hero_exp 120 passes null, the empty string and
	/// 120. The values go to heroData.ResponseEnhanceHero in jackpot, product table, exp order.
	/// </summary>
	public void  ResponseEnchantHero (WWWItem item)
	{
		if (!CheckServerError (item)) {
			return;
		}
		
		string jackpotId = null;
		Dictionary<string, object> resultLevelup = item.objDownloaded as Dictionary<string, object>;
		if (resultLevelup.ContainsKey ("jackpot_id")) {
			jackpotId = resultLevelup.GetString ("jackpot_id");
		}
		
		int baseHeroExp = 0;
		if (resultLevelup.ContainsKey ("hero_exp")) {
			baseHeroExp = resultLevelup.GetInt ("hero_exp");
		}

		string producttableID = string.Empty;
		if (resultLevelup.ContainsKey("hero_producttable_id"))
		{
			producttableID = resultLevelup.GetString("hero_producttable_id");
		}
		
		Main.instance.myPlayerDataManager.playerData.heroData.ResponseEnhanceHero (jackpotId, producttableID, baseHeroExp);
	}
	#endregion

	#region HeroCombine
	/// <summary>
	/// Both heroes must exist in the local hero data. If either lookup returns null, no request is
	/// sent and ResponseCombineHero is called at once with a null item and the caller's callback.
	/// </summary>
	public void RequestCombineHero (string targetHeroId, string materialHeroId, DelegateCallbackDictionary callback)
	{
		PlayerData playerData = Main.instance.myPlayerDataManager.playerData;
		
		HeroObject baseHero = playerData.heroData.GetHeroObjectByHeroID (targetHeroId);
		if (baseHero == null) {
			ResponseCombineHero (null, callback);
			return;
		}
		
		HeroObject materialHero = playerData.heroData.GetHeroObjectByHeroID (materialHeroId);
		if (materialHero == null) {
			ResponseCombineHero (null, callback);
			return;
		}
		
		Dictionary<string, object> dicData = new Dictionary<string, object> ();
		dicData.Add ("base_uid", targetHeroId);
		dicData.Add ("material_uid", materialHeroId);
		
		if (this.isActionLog) {
			tempDicData = dicData;
			tempProtocalName = "/hero/combine_hero";
			tempCallbackDictionary = callback;
			
			Main.instance.myPlayerDataManager.SyncActionLogData (ResponseActionLogSync, true, false, true);
		} else {
			this.Request ("/hero/combine_hero", new WWWCallback (ResponseCombineHero, callback), dicData);
		}
	}
	
	/// <summary>
	/// Unlike the summon handlers, a server error returns without calling the callback, so the
	/// caller is told only of success. On success the callback receives the error code and the
	/// result dictionary.
	/// </summary>
	public void  ResponseCombineHero (WWWItem item, object callbackFunction)
	{
		if (!CheckServerError (item)) {
			return;
		}
		
		if (callbackFunction != null) {
			Dictionary<string, object> dicResult = item.objDownloaded as Dictionary<string, object>;
			item.Unload ();
			((DelegateCallbackDictionary)callbackFunction) ((ServerErrorType)item.gameServerResponseError, dicResult);
		}
	}
	#endregion

	#region Attak
	/// <summary>
	/// Counts the player's own deployed troops, keyed by product table id as a string, and sends
	/// the counts straight away without the action log path. For example, three deployed troops
	/// with table id 101 and one with 205 give {"101": 3, "205": 1}.
	/// </summary>
	public void RequestAttackStart (DelegateCallbackObjectData callbackFunction)
	{
		PlayerData playerData = Main.instance.myPlayerDataManager.playerData;
		Dictionary<string, object> mainDictionary = new Dictionary<string, object> ();
		Dictionary<string, object> deployedTroopDictionary = new Dictionary<string, object> ();

		TroopData troopData = playerData.troopData;
		bool trojanHorseDeployed = false;
		// A troop is skipped and not counted if it is external, has the DONATION type, is flagged
		// as a donation troop or has no product table.
		foreach (TroopObject troopObject in troopData.deployedTroopObjects) {
			// 친구 용병 또는 기부 용병은 제외
			if (troopObject.isExternal)
			{
				continue;
			}

			if (troopObject.troopType == TroopType.DONATION)
			{
				continue;
			}

			if (troopObject.isDonationTroop)
			{
				continue;
			}

			if (troopObject.troopProductTable == null)
			{
				continue;
			}

			// The first troop with an id stores 1. Later troops with that id read the count back,
			// add one and store it.
			if (deployedTroopDictionary.ContainsKey (troopObject.troopProductTable.id.ToString ())) {
				int count = deployedTroopDictionary.GetInt (troopObject.troopProductTable.id.ToString ());
				count ++;
				deployedTroopDictionary [troopObject.troopProductTable.id.ToString ()] = count;
			} else {
				deployedTroopDictionary.Add (troopObject.troopProductTable.id.ToString (), 1);
			}

			// The flag is set only for trojan horses that passed the filters above, so a skipped
			// trojan horse leaves it false.
			if (troopObject.troopType == TroopType.TROJANHORSE) {
				trojanHorseDeployed = true;
			}
		}

		mainDictionary.Add ("deployedTroop", deployedTroopDictionary); 
		mainDictionary.Add ("isTrojanHorseDeployed", trojanHorseDeployed);

		// The options turn IGNORE_FAIL on and turn USE_EXCLUSIVE_CHANNEL and SHOW_LOG off.
		this.Request ("/game/attackstart", new WWWCallback (ResponseAttackStart, callbackFunction), mainDictionary, false, 
		              Options (OptionType.IGNORE_FAIL, true,
		              OptionType.USE_EXCLUSIVE_CHANNEL, false,
		              OptionType.SHOW_LOG, false));
	}
	
	/// <summary>
	/// The callback is called only on a server error, with false as its data. A successful reply
	/// produces no callback at all.
	/// </summary>
	private void ResponseAttackStart (WWWItem item, object callbackFunction)
	{
		if (!CheckServerError (item)) {
			if (callbackFunction != null)
				((DelegateCallbackObjectData)callbackFunction) ((ServerErrorType)item.gameServerResponseError, false);
			return;
		}
	}
	
	public void RequestAcquiredStar ()
	{
		// Sends no payload and registers a handler that takes no callback, with the same options
		// as the attack start request.
		this.Request ("/game/attack/acquiredstar", new WWWCallback (ResponseAcquiredStar), null, false, 
		              Options (OptionType.IGNORE_FAIL, true,
		              OptionType.USE_EXCLUSIVE_CHANNEL, false,
		              OptionType.SHOW_LOG, false));
	}
	
	/// <summary>
	/// Only runs the server error check, and uses nothing from a successful reply.
	/// </summary>
	private void ResponseAcquiredStar (WWWItem item)
	{
		if (!CheckServerError (item)) {
			return;
		}
	}
	#endregion
}
