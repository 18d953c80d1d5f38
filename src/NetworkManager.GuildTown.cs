/*
 * Sends the guild and guild-town requests to the game server and hands each reply back to the
 * caller's delegate. Each request method builds a parameter dictionary and either sends it at once
 * through Request, with a WWWCallback that pairs its response handler with the caller's callback,
 * or, when isActionLog is true, parks the protocol name, callback and payload in the shared temp
 * fields and starts SyncActionLogData with ResponseActionLogSync. The matching response handler
 * checks the reply with CheckServerError, takes the downloaded dictionary, unloads the item, calls
 * the callback with the server error code and data, and usually hides the progress dialog. The
 * pending temp fields and myGuildData.guildStarExchangedByGem are shared across these calls.
 */
using UnityEngine;
using System.Collections.Generic;
using Extension;
using JWWW;
using CodeStage.AntiCheat.ObscuredTypes;
using Player;
using KingSupport.Api.Content;
using Newtonsoft.Json;
using Facebook.MiniJSON;
using Newtonsoft.Json.Linq;
using DeviceKit;
using Player.Basic;
using WildCard.Api.TapJoy.Api;

public partial class NetworkManager : MonoBehaviour
{
    #region Guild

    /// <summary>
    /// Asks the server to invite the player with the given uid; the uid is sent under INVITEE_UID
    /// without any conversion, so the caller decides its runtime type.
    /// </summary>
    public void RequestGuildInvite(object uid, DelegateCallbackObjectData callbackFunction)
    {
        Dictionary<string, object> dicData = new Dictionary<string, object>();
        dicData.Add(DefinePacket.Param.INVITEE_UID, uid);

        // When action logging is on, nothing is sent here: the protocol name, callback and payload
        // are stored in the shared temp fields and SyncActionLogData is started with
        // ResponseActionLogSync as its completion callback. Every deferred request in this file
        // writes these same fields, so a second deferred call made before the sync completes
        // replaces the values stored by the first.
        if (isActionLog == true)
        {
            tempProtocalName = DefinePacket.ProtocalName.GUILD_INVITE_SEND;
            tempCallbackObjectData = callbackFunction;
            tempDicData = dicData;
            Main.instance.myPlayerDataManager.SyncActionLogData(ResponseActionLogSync);
        }
        else
        {
            // Direct path: the WWWCallback carries both the response handler and the caller's
            // delegate, and the delegate comes back to the handler as a plain object that the
            // handler casts back to DelegateCallbackObjectData.
            Request(DefinePacket.ProtocalName.GUILD_INVITE_SEND, new WWWCallback(ReponseGuildInvite, callbackFunction), dicData);
        }
    }
    /// <summary>
    /// Handles the invite reply. The server's payload is never read: on success the caller gets the
    /// error code and null data.
    /// </summary>
    public void ReponseGuildInvite(WWWItem item, object callbackFunction)
    {
        // On a failed check the callback gets the error code with null data and the method returns
        // at once, so the item is not unloaded and the progress dialog is not hidden on this path.
        if (CheckServerError(item) == false)
        {
            ((DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError, null);
            return;
        }

        // Nothing is read from the reply, so the item is unloaded straight away.
        item.Unload();

        if (callbackFunction != null)
        {
            ((DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError, null);
        }

        // Runs only after a successful check, whether or not a callback was supplied.
        NguiController.instance.HideProgressDialog();
    }
    /// <summary>
    /// Reads the pending invitations for a uid. This request is always sent directly and never goes
    /// through the action-log sync.
    /// </summary>
    public void RequestGuildInvitationList(object uid, DelegateCallbackObjectData callbackFunction)
    {
        Dictionary<string, object> dicData = new Dictionary<string, object>();
        dicData.Add(DefinePacket.Param.INVITEE_UID, uid);

        Request(DefinePacket.ProtocalName.GUILD_INVITE_LIST, new WWWCallback(ReponseGuildInvitationList, callbackFunction), dicData);
    }
    public void ReponseGuildInvitationList(WWWItem item, object callbackFunction)
    {
        if (CheckServerError(item) == false)
        {
            ((DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError, null);
            return;
        }

        // The downloaded object is taken into a local before item.Unload(), so the parsing below
        // works only from this reference and not from the item.
        Dictionary<string, object> receivedData = item.objDownloaded as Dictionary<string, object>;
        item.Unload();

        // The list is created before any parsing, so a reply without an INVITATIONS key, or one
        // whose value is not a List<object>, still gives the callback an empty list rather than
        // null.
        List<Player.Basic.BasicData.GuildInvitation> guildInvitationList = new List<Player.Basic.BasicData.GuildInvitation>();
        if (receivedData.ContainsKey(DefinePacket.Param.INVITATIONS))
        {
            // GetObject is an extension on the dictionary; the "as" cast turns any non-list value
            // into null, which skips the loop.
            var invitationDicList = receivedData.GetObject(DefinePacket.Param.INVITATIONS) as List<object>;
            if (invitationDicList != null)
            {
                foreach (var invitation in invitationDicList)
                {

                    // Each element is cast to a dictionary and loaded into a fresh
                    // GuildInvitation, so a reply holding three invitation objects gives a list of
                    // three entries in the same order.
                    Dictionary<string, object> guildInvitationDic = invitation as Dictionary<string, object>;
                    BasicData.GuildInvitation guildInvitation = new BasicData.GuildInvitation();
                    guildInvitation.loadFromDictionary(guildInvitationDic);
                    guildInvitationList.Add(guildInvitation);
                }
            }
        }

        // The callback receives the built list as its data object; callers cast it back to
        // List<BasicData.GuildInvitation>.
        if (callbackFunction != null)
        {
            ((DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError, guildInvitationList);
        }

        NguiController.instance.HideProgressDialog();
    }
    /// <summary>
    /// Accepts an invitation by its id. Like the other state-changing guild calls, it is deferred
    /// through the action-log sync when isActionLog is set.
    /// </summary>
    public void RequestGuildInviteAccept(object invitation_id, DelegateCallbackObjectData callbackFunction)
    {
        Dictionary<string, object> dicData = new Dictionary<string, object>();
        dicData.Add(DefinePacket.Param.INVITATION_ID, invitation_id);

        if (isActionLog == true)
        {
            tempProtocalName = DefinePacket.ProtocalName.GUILD_INVITE_ACCEPT;
            tempCallbackObjectData = callbackFunction;
            tempDicData = dicData;
            Main.instance.myPlayerDataManager.SyncActionLogData(ResponseActionLogSync);
        }
        else
        {
            Request(DefinePacket.ProtocalName.GUILD_INVITE_ACCEPT, new WWWCallback(ReponseGuildInviteAccept, callbackFunction), dicData);
        }
    }
    /// <summary>
    /// On success, copies the new guild membership from the reply into the local player's basicData
    /// before telling the caller.
    /// </summary>
    public void ReponseGuildInviteAccept(WWWItem item, object callbackFunction)
    {
        if (CheckServerError(item) == false)
        {
            ((DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError, null);
            return;
        }

        Dictionary<string, object> receivedData = item.objDownloaded as Dictionary<string, object>;
        item.Unload();

        // Each field is written only when its key is present, so a reply without, for example,
        // IS_MASTER leaves the previous isMaster value in place while guildUid and joinedTime are
        // still updated.
        if (receivedData.ContainsKey(DefinePacket.Param.CUR_GUILD_UID))
            Main.instance.myPlayerDataManager.playerData.basicData.guildUid = receivedData.GetLong(DefinePacket.Param.CUR_GUILD_UID);
        if (receivedData.ContainsKey(DefinePacket.Param.IS_MASTER))
            Main.instance.myPlayerDataManager.playerData.basicData.isMaster = receivedData.GetBool(DefinePacket.Param.IS_MASTER);
        if (receivedData.ContainsKey(DefinePacket.Param.JOINED_TIME))
            Main.instance.myPlayerDataManager.playerData.basicData.joinedTime = receivedData.GetLong(DefinePacket.Param.JOINED_TIME);

        // The callback gets null data; a caller wanting the new guild uid, master flag or join
        // time reads them from playerData.basicData, which has already been updated by the lines
        // above.
        if (callbackFunction != null)
        {
            ((DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError, null);
        }

        NguiController.instance.HideProgressDialog();
    }
    /// <summary>
    /// Rejects an invitation by id; the reply handler passes only the error code back to the
    /// caller.
    /// </summary>
    public void RequestGuildInviteReject(object invitation_id, DelegateCallbackObjectData callbackFunction)
    {
        Dictionary<string, object> dicData = new Dictionary<string, object>();
        dicData.Add(DefinePacket.Param.INVITATION_ID, invitation_id);

        if (isActionLog == true)
        {
            tempProtocalName = DefinePacket.ProtocalName.GUILD_INVITE_REJECT;
            tempCallbackObjectData = callbackFunction;
            tempDicData = dicData;
            Main.instance.myPlayerDataManager.SyncActionLogData(ResponseActionLogSync);
        }
        else
        {
            Request(DefinePacket.ProtocalName.GUILD_INVITE_REJECT, new WWWCallback(ReponseGuildInviteReject, callbackFunction), dicData);
        }
    }
    public void ReponseGuildInviteReject(WWWItem item, object callbackFunction)
    {
        if (CheckServerError(item) == false)
        {
            ((DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError, null);
            return;
        }

        item.Unload();

        if (callbackFunction != null)
        {
            ((DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError, null);
        }

        NguiController.instance.HideProgressDialog();
    }

    /// <summary>
    /// Sends the caller's dictionary itself as the payload, without copying it, so its keys must
    /// already match what GUILD_ROLE_CHANGE expects. In the deferred path that same dictionary
    /// object is stored in tempDicData.
    /// </summary>
    public void RequestGuildRoleChange(Dictionary<string, object> p_DicData, DelegateCallbackObjectData callbackFunction)
    {
        if (isActionLog == true)
        {
            tempProtocalName = DefinePacket.ProtocalName.GUILD_ROLE_CHANGE;
            tempCallbackObjectData = callbackFunction;
            tempDicData = p_DicData;
            Main.instance.myPlayerDataManager.SyncActionLogData(ResponseActionLogSync);
        }
        else
        {
            Request(DefinePacket.ProtocalName.GUILD_ROLE_CHANGE, new WWWCallback(ResponseGuildRoleChange, callbackFunction), p_DicData);
        }
    }

    /// <summary>
    /// Passes the whole reply dictionary to the caller as the data object, without interpreting any
    /// of it.
    /// </summary>
    public void ResponseGuildRoleChange(WWWItem item, object callbackFunction)
    {
        if (CheckServerError(item) == false)
        {
            ((DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError, null);
            return;
        }

        Dictionary<string, object> receivedData = item.objDownloaded as Dictionary<string, object>;
        item.Unload();

        if (callbackFunction != null)
        {
            ((DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError, receivedData);
        }

        NguiController.instance.HideProgressDialog();
    }
    #endregion

    #region GuildTown

    /// <summary>
    /// 연맹체 마을 조회하기.
    /// </summary>
    /// <param name="townType"></param>
    /// <param name="callbackFunction"></param>
    public void RequestMyGuildTownRead(Guild.GuildTownType townType, DelegateCallbackDictionary callbackFunction)
    {
        // The town type enum is sent as its integer value under TOWN_TYPE.
        Dictionary<string, object> dicData = new Dictionary<string, object>();
        dicData.Add(DefinePacket.Param.TOWN_TYPE, (int)townType);
        
        // Always sent directly; this read has no action-log branch.
        Request(DefinePacket.ProtocalName.GUILD_TOWN_READ, new WWWCallback(ResponseMyGuildTownRead, callbackFunction), dicData);
    }

    /// <summary>
    /// Uses the dictionary-typed delegate, so the callback stored in the WWWCallback must be a
    /// DelegateCallbackDictionary or the cast below throws.
    /// </summary>
    private void ResponseMyGuildTownRead(WWWItem item, object callbackFunction)
    {
        if (CheckServerError(item) == false)
        {
            ((DelegateCallbackDictionary)callbackFunction)((ServerErrorType)item.gameServerResponseError, null);
            return;
        }

        Dictionary<string, object> receivedData = item.objDownloaded as Dictionary<string, object>;
        item.Unload();
        if (callbackFunction != null)
        {
            ((DelegateCallbackDictionary)callbackFunction)((ServerErrorType)item.gameServerResponseError, receivedData);
        }

        NguiController.instance.HideProgressDialog();
    }

    /// <summary>
    /// 건물 수리하기
    /// </summary>
    /// <param name="bgId"></param>
    /// <param name="callbackFunction"></param>
    public void RequestGuildBuildingRepair(string bgId, DelegateCallbackDictionary callbackFunction, Guild.GuildTownType townType = Guild.GuildTownType.Default)
    {
        // The payload carries the building uid, the guild stars bought with gems and the town
        // type, which defaults to Guild.GuildTownType.Default when the caller leaves it out.
        var dicData = new Dictionary<string, object>();

        dicData.Add(DefinePacket.Param.BG_UID, bgId);
        // The pending gem-exchanged star count is copied into the payload here, before the reset
        // below.
        dicData.Add(DefinePacket.Param.EXCHAGED_STAR, Main.instance.guildDataManager.myGuildData.guildStarExchangedByGem);
        dicData.Add(DefinePacket.Param.TOWN_TYPE, (int)townType);

        // Reset right after it is copied, so the stars are reported with exactly one request. With
        // a count of 5, the payload holds 5 and the field becomes 0, in both the direct and the
        // deferred path, and it stays 0 even if the request later fails.
        Main.instance.guildDataManager.myGuildData.guildStarExchangedByGem = 0;

        // Deferred requests with dictionary callbacks store their callback in
        // tempCallbackDictionary rather than tempCallbackObjectData.
        if (isActionLog == true)
        {
            tempProtocalName = DefinePacket.ProtocalName.GUILD_BUILDING_REPAIR;
            tempCallbackDictionary = callbackFunction;
            tempDicData = dicData;
            Main.instance.myPlayerDataManager.SyncActionLogData(ResponseActionLogSync);
        }
        else
        {
            Request(DefinePacket.ProtocalName.GUILD_BUILDING_REPAIR, new WWWCallback(ResponseGuildBuildingRepair, callbackFunction), dicData);
        }
    }

    /// <summary>
    /// Returns the raw reply dictionary to the caller; no player or guild data is changed here.
    /// </summary>
    private void ResponseGuildBuildingRepair(WWWItem item, object callbackFunction)
    {
        if (CheckServerError(item) == false)
        {
            ((DelegateCallbackDictionary)callbackFunction)((ServerErrorType)item.gameServerResponseError, null);
            return;
        }

        Dictionary<string, object> receivedData = item.objDownloaded as Dictionary<string, object>;
        item.Unload();
        if (callbackFunction != null)
        {
            ((DelegateCallbackDictionary)callbackFunction)((ServerErrorType)item.gameServerResponseError, receivedData);
        }

        NguiController.instance.HideProgressDialog();
    }

    /// <summary>
    /// 건물 즉시수리 완료하기
    /// </summary>
    /// <param name="bgId"></param>
    /// <param name="callbackFunction"></param>
    public void RequestGuildBuildingFinishRepairNow(string bgId, DelegateCallbackDictionary callbackFunction, Guild.GuildTownType townType = Guild.GuildTownType.Default)
    {
        // Unlike the repair request, this payload carries no exchanged-star count, and
        // guildStarExchangedByGem is left untouched.
        var dicData = new Dictionary<string, object>();

        dicData.Add(DefinePacket.Param.BG_UID, bgId);
        dicData.Add(DefinePacket.Param.TOWN_TYPE, (int)townType);

        if (isActionLog == true)
        {
            tempProtocalName = DefinePacket.ProtocalName.GUILD_BUILDING_FINISH_REPAIR_NOW;
            tempCallbackDictionary = callbackFunction;
            tempDicData = dicData;
            Main.instance.myPlayerDataManager.SyncActionLogData(ResponseActionLogSync);
        }
        else
        {
            Request(DefinePacket.ProtocalName.GUILD_BUILDING_FINISH_REPAIR_NOW, new WWWCallback(ResponseGuildBuildingFinishRepairNow, callbackFunction), dicData);
        }
    }

    /// <summary>
    /// Same reply handling as the other building calls: error code plus raw dictionary, then the
    /// progress dialog is hidden.
    /// </summary>
    private void ResponseGuildBuildingFinishRepairNow(WWWItem item, object callbackFunction)
    {
        if (CheckServerError(item) == false)
        {
            ((DelegateCallbackDictionary)callbackFunction)((ServerErrorType)item.gameServerResponseError, null);
            return;
        }

        Dictionary<string, object> receivedData = item.objDownloaded as Dictionary<string, object>;
        item.Unload();
        if (callbackFunction != null)
        {
            ((DelegateCallbackDictionary)callbackFunction)((ServerErrorType)item.gameServerResponseError, receivedData);
        }

        NguiController.instance.HideProgressDialog();
    }

    /// <summary>
    /// 건물 수리 취소하기.
    /// </summary>
    /// <param name="bgId"></param>
    /// <param name="callbackFunction"></param>
    public void RequestGuildBuildingCancelRepair(string bgId, DelegateCallbackDictionary callbackFunction, Guild.GuildTownType townType = Guild.GuildTownType.Default)
    {
        // Cancel requests send only the building uid and town type.
        var dicData = new Dictionary<string, object>();

        dicData.Add(DefinePacket.Param.BG_UID, bgId);
        dicData.Add(DefinePacket.Param.TOWN_TYPE, (int)townType);

        if (isActionLog == true)
        {
            tempProtocalName = DefinePacket.ProtocalName.GUILD_BUILDING_CANCEL_REPAIR;
            tempCallbackDictionary = callbackFunction;
            tempDicData = dicData;
            Main.instance.myPlayerDataManager.SyncActionLogData(ResponseActionLogSync);
        }
        else
        {
            Request(DefinePacket.ProtocalName.GUILD_BUILDING_CANCEL_REPAIR, new WWWCallback(ResponseGuildBuildingCancelRepair, callbackFunction), dicData);
        }
    }

    /// <summary>
    /// Hands the raw cancel reply to the caller without reading any of it.
    /// </summary>
    private void ResponseGuildBuildingCancelRepair(WWWItem item, object callbackFunction)
    {
        if (CheckServerError(item) == false)
        {
            ((DelegateCallbackDictionary)callbackFunction)((ServerErrorType)item.gameServerResponseError, null);
            return;
        }

        Dictionary<string, object> receivedData = item.objDownloaded as Dictionary<string, object>;
        item.Unload();
        if (callbackFunction != null)
        {
            ((DelegateCallbackDictionary)callbackFunction)((ServerErrorType)item.gameServerResponseError, receivedData);
        }

        NguiController.instance.HideProgressDialog();
    }

    /// <summary>
    /// 건물 업그레이드
    /// </summary>
    /// <param name="bgId"></param>
    /// <param name="callbackFunction"></param>
    public void RequestGuildBuildingUpgrade(string bgId, DelegateCallbackDictionary callbackFunction, Guild.GuildTownType townType = Guild.GuildTownType.Default, bool isUpgradeOnly = true)
    {
        // Builds the same fields as the repair request plus an instant flag.
        var dicData = new Dictionary<string, object>();

        dicData.Add(DefinePacket.Param.BG_UID, bgId);
        dicData.Add(DefinePacket.Param.EXCHAGED_STAR, Main.instance.guildDataManager.myGuildData.guildStarExchangedByGem);
        dicData.Add(DefinePacket.Param.TOWN_TYPE, (int)townType);
        // IS_INSTANT is the inverse of isUpgradeOnly: the default true sends false, and passing
        // false sends true.
        dicData.Add(DefinePacket.Param.IS_INSTANT, !isUpgradeOnly);

        // Cleared after copying, exactly as in the repair request, so the pending star count goes
        // with this upgrade only.
        Main.instance.guildDataManager.myGuildData.guildStarExchangedByGem = 0;

        if (isActionLog == true)
        {
            tempProtocalName = DefinePacket.ProtocalName.GUILD_BUILDING_UPGRADE;
            tempCallbackDictionary = callbackFunction;
            tempDicData = dicData;
            Main.instance.myPlayerDataManager.SyncActionLogData(ResponseActionLogSync);
        }
        else
        {
            Request(DefinePacket.ProtocalName.GUILD_BUILDING_UPGRADE, new WWWCallback(ResponseGuildBuildingUpgrade, callbackFunction), dicData);
        }
    }

    /// <summary>
    /// Returns the raw upgrade reply dictionary to the caller without interpreting it.
    /// </summary>
    private void ResponseGuildBuildingUpgrade(WWWItem item, object callbackFunction)
    {
        if (CheckServerError(item) == false)
        {
            ((DelegateCallbackDictionary)callbackFunction)((ServerErrorType)item.gameServerResponseError, null);
            return;
        }

        Dictionary<string, object> receivedData = item.objDownloaded as Dictionary<string, object>;
        item.Unload();
        if (callbackFunction != null)
        {
            ((DelegateCallbackDictionary)callbackFunction)((ServerErrorType)item.gameServerResponseError, receivedData);
        }

        NguiController.instance.HideProgressDialog();
    }

    /// <summary>
    /// 건물 멀티 업그레이드
    /// </summary>
    /// <param name="bgObjects"></param>
    /// <param name="callbackFunction"></param>
    /// <param name="townType"></param>
    /// <param name="isUpgradeOnly"></param>
    public void RequestGuildBuildingMultiUpgrade(List<string> bgObjects, DelegateCallbackDictionary callbackFunction, Guild.GuildTownType townType = Guild.GuildTownType.Default, bool isUpgradeOnly = true)
    {
        // Multi-building form of the upgrade request: the same star, town and instant fields, but
        // with a list of building uids in place of a single one.
        var dicData = new Dictionary<string, object>();

        // The caller's list object is placed in the payload as is; an empty list is sent
        // unchanged.
        dicData.Add(DefinePacket.Param.BG_UID_LIST, bgObjects);
        dicData.Add(DefinePacket.Param.EXCHAGED_STAR, Main.instance.guildDataManager.myGuildData.guildStarExchangedByGem);
        dicData.Add(DefinePacket.Param.TOWN_TYPE, (int)townType);
        dicData.Add(DefinePacket.Param.IS_INSTANT, !isUpgradeOnly);

        // The pending star count is sent once for the whole batch and then reset to 0.
        Main.instance.guildDataManager.myGuildData.guildStarExchangedByGem = 0;

        if (isActionLog == true)
        {
            tempProtocalName = DefinePacket.ProtocalName.GUILD_BUILDING_UPGRADE_MULTI;
            tempCallbackDictionary = callbackFunction;
            tempDicData = dicData;
            Main.instance.myPlayerDataManager.SyncActionLogData(ResponseActionLogSync);
        }
        else
        {
            Request(DefinePacket.ProtocalName.GUILD_BUILDING_UPGRADE_MULTI, new WWWCallback(ResponseGuildBuildingMultiUpgrade, callbackFunction), dicData);
        }
    }

    /// <summary>
    /// The caller gets one reply dictionary for the whole batch rather than one per building.
    /// </summary>
    private void ResponseGuildBuildingMultiUpgrade(WWWItem item, object callbackFunction)
    {
        if (CheckServerError(item) == false)
        {
            ((DelegateCallbackDictionary)callbackFunction)((ServerErrorType)item.gameServerResponseError, null);
            return;
        }

        Dictionary<string, object> receivedData = item.objDownloaded as Dictionary<string, object>;
        item.Unload();

        if (callbackFunction != null)
        {
            ((DelegateCallbackDictionary)callbackFunction)((ServerErrorType)item.gameServerResponseError, receivedData);
        }

        NguiController.instance.HideProgressDialog();
    }

    /// <summary>
    /// 건물 즉시업그레이드 완료하기
    /// </summary>
    /// <param name="bgId"></param>
    /// <param name="callbackFunction"></param>
    public void RequestGuildBuildingFinishUpgradeNow(string bgId, DelegateCallbackDictionary callbackFunction, Guild.GuildTownType townType = Guild.GuildTownType.Default)
    {
        // Sends only the building uid and town type; no star count or instant flag is included.
        var dicData = new Dictionary<string, object>();

        dicData.Add(DefinePacket.Param.BG_UID, bgId);
        dicData.Add(DefinePacket.Param.TOWN_TYPE, (int)townType);

        if (isActionLog == true)
        {
            tempProtocalName = DefinePacket.ProtocalName.GUILD_BUILDING_FINISH_UPGRADE_NOW;
            tempCallbackDictionary = callbackFunction;
            tempDicData = dicData;
            Main.instance.myPlayerDataManager.SyncActionLogData(ResponseActionLogSync);
        }
        else
        {
            Request(DefinePacket.ProtocalName.GUILD_BUILDING_FINISH_UPGRADE_NOW, new WWWCallback(ResponseGuildBuildingFinishUpgradeNow, callbackFunction), dicData);
        }
    }

    /// <summary>
    /// Hands the raw finish-now reply to the caller.
    /// </summary>
    private void ResponseGuildBuildingFinishUpgradeNow(WWWItem item, object callbackFunction)
    {
        if (CheckServerError(item) == false)
        {
            ((DelegateCallbackDictionary)callbackFunction)((ServerErrorType)item.gameServerResponseError, null);
            return;
        }

        Dictionary<string, object> receivedData = item.objDownloaded as Dictionary<string, object>;
        item.Unload();
        if (callbackFunction != null)
        {
            ((DelegateCallbackDictionary)callbackFunction)((ServerErrorType)item.gameServerResponseError, receivedData);
        }

        NguiController.instance.HideProgressDialog();
    }

    /// <summary>
    /// 건물 업그레이드 취소하기
    /// </summary>
    /// <param name="bgId"></param>
    /// <param name="callbackFunction"></param>
    public void RequestGuildBuildingCancelUpgrade(string bgId, DelegateCallbackDictionary callbackFunction, Guild.GuildTownType townType = Guild.GuildTownType.Default)
    {
        // Cancels a building upgrade; the payload is the building uid and town type only.
        var dicData = new Dictionary<string, object>();

        dicData.Add(DefinePacket.Param.BG_UID, bgId);
        dicData.Add(DefinePacket.Param.TOWN_TYPE, (int)townType);
        
        if (isActionLog == true)
        {
            tempProtocalName = DefinePacket.ProtocalName.GUILD_BUILDING_UPGRADE_CANCEL;
            tempCallbackDictionary = callbackFunction;
            tempDicData = dicData;
            Main.instance.myPlayerDataManager.SyncActionLogData(ResponseActionLogSync);
        }
        else
        {
            Request(DefinePacket.ProtocalName.GUILD_BUILDING_UPGRADE_CANCEL, new WWWCallback(ResponseGuildBuildingCancelUpgrade, callbackFunction), dicData);
        }
    }

    /// <summary>
    /// Hands the raw cancel-upgrade reply to the caller.
    /// </summary>
    private void ResponseGuildBuildingCancelUpgrade(WWWItem item, object callbackFunction)
    {
        if (CheckServerError(item) == false)
        {
            ((DelegateCallbackDictionary)callbackFunction)((ServerErrorType)item.gameServerResponseError, null);
            return;
        }

        Dictionary<string, object> receivedData = item.objDownloaded as Dictionary<string, object>;
        item.Unload();
        if (callbackFunction != null)
        {
            ((DelegateCallbackDictionary)callbackFunction)((ServerErrorType)item.gameServerResponseError, receivedData);
        }

        NguiController.instance.HideProgressDialog();
    }

    /// <summary>
    /// 연맹체에 자원 기부하기
    /// </summary>
    /// <param name="gold"></param>
    /// <param name="nectar"></param>
    /// <param name="gem"></param>
    /// <param name="callbackFunction"></param>
    public void RequestResourcesDonationToGuild(int gold, int nectar, int gem, DelegateCallbackDictionary callbackFunction)
    {
        // The three amounts are sent exactly as given, zeros included; nothing here checks them
        // against the player's holdings.
        Dictionary<string, object> sendData = new Dictionary<string, object>();

        sendData.Add(DefinePacket.Param.GOLD, gold);
        sendData.Add(DefinePacket.Param.NECTAR, nectar);
        sendData.Add(DefinePacket.Param.GEM, gem);


        // Always sent directly, with no action-log branch.
        Request(DefinePacket.ProtocalName.GUILD_RESOURCE_DONATION, new WWWCallback(ResponseResourcesDonationToGuild, callbackFunction), sendData);
    }

    /// <summary>
    /// This handler uses the brace-less form, but the flow is the same: error code plus reply, then
    /// the progress dialog is hidden.
    /// </summary>
    private void ResponseResourcesDonationToGuild(WWWItem item, object callbackFunction)
    {
        if (CheckServerError(item) == false)
        {
            ((DelegateCallbackDictionary)callbackFunction)((ServerErrorType)item.gameServerResponseError, null);
            return;
        }

        Dictionary<string, object> receivedData = item.objDownloaded as Dictionary<string, object>;
        item.Unload();

        if (callbackFunction != null)
            ((DelegateCallbackDictionary)callbackFunction)((ServerErrorType)item.gameServerResponseError, receivedData);

        NguiController.instance.HideProgressDialog();
    }

    /// <summary>
    /// 연맹체 방문하기.
    /// </summary>
    /// <param name="guildUid"></param>
    /// <param name="townType"></param>
    /// <param name="callbackFunction"></param>
    public void RequestGuildTownVisit(long guildUid, Guild.GuildTownType townType, DelegateCallbackDictionary callbackFunction)
    {
        // Visiting another guild's town sends that guild's uid as a long together with the town
        // type as an int.
        Dictionary<string, object> sendData = new Dictionary<string, object>();

        sendData.Add(DefinePacket.Param.GUILD_UID, guildUid);
        sendData.Add(DefinePacket.Param.TOWN_TYPE, (int)townType);

        if (isActionLog == true)
        {
            tempProtocalName = DefinePacket.ProtocalName.GUILD_TOWN_VISIT;
            tempCallbackDictionary = callbackFunction;
            tempDicData = sendData;
            Main.instance.myPlayerDataManager.SyncActionLogData(ResponseActionLogSync);
        }
        else
        {
            Request(DefinePacket.ProtocalName.GUILD_TOWN_VISIT, new WWWCallback(ResponseGuildTownVisit, callbackFunction), sendData);
        }
    }

    /// <summary>
    /// The raw visit reply goes to the caller unchanged.
    /// </summary>
    private void ResponseGuildTownVisit(WWWItem item, object callbackFunction)
    {
        if (CheckServerError(item) == false)
        {
            ((DelegateCallbackDictionary)callbackFunction)((ServerErrorType)item.gameServerResponseError, null);
            return;
        }

        Dictionary<string, object> receivedData = item.objDownloaded as Dictionary<string, object>;
        item.Unload();
        if (callbackFunction != null)
        {
            ((DelegateCallbackDictionary)callbackFunction)((ServerErrorType)item.gameServerResponseError, receivedData);
        }

        NguiController.instance.HideProgressDialog();
    }

    /// <summary>
    /// The callback comes before the guild uid in this signature, which is the reverse of most
    /// requests in this file.
    /// </summary>
    public void RequestGuildTownLeaderBoard(DelegateCallbackDictionary callbackFunction, long guildUid)
    {
        Dictionary<string, object> dicData = new Dictionary<string, object>();
        dicData.Add(DefinePacket.Param.GUILD_UID, guildUid);
        Request(DefinePacket.ProtocalName.GUILD_TOWN_RANKING, new WWWCallback(ResponseGuildTownLeaderBoard, callbackFunction), dicData);

    }

    /// <summary>
    /// Hands the ranking reply to the caller as a raw dictionary.
    /// </summary>
    private void ResponseGuildTownLeaderBoard(WWWItem item, object callbackFunction)
    {
        if (CheckServerError(item) == false)
        {
            ((DelegateCallbackDictionary)callbackFunction)((ServerErrorType)item.gameServerResponseError, null);
            return;
        }

        Dictionary<string, object> receivedData = item.objDownloaded as Dictionary<string, object>;
        item.Unload();
        if (callbackFunction != null)
        {
            ((DelegateCallbackDictionary)callbackFunction)((ServerErrorType)item.gameServerResponseError, receivedData);
        }

        NguiController.instance.HideProgressDialog();
    }

    /// <summary>
    /// The town number is sent as a raw int rather than converted from Guild.GuildTownType, and the
    /// caller's placement data is nested whole under the "placed_state" key.
    /// </summary>
    public void RequestGuildFortEdit(int townNumber, Dictionary<string, object> data, DelegateCallbackObjectData callbackFunction)
    {
        Dictionary<string, object> dicData = new Dictionary<string, object>();

        dicData.Add("placed_state", data);
        dicData.Add(DefinePacket.Param.TOWN_TYPE, townNumber);

        // Always sent directly under GUILD_TOWN_BG_MOVE, with no action-log branch.
        Request(DefinePacket.ProtocalName.GUILD_TOWN_BG_MOVE, new WWWCallback(ReponseGuildFortEdit, callbackFunction), dicData);
    }

    /// <summary>
    /// Although the callback is the object-data delegate, the data it receives is the reply
    /// dictionary.
    /// </summary>
    public void ReponseGuildFortEdit(WWWItem item, object callbackFunction)
    {
        if (CheckServerError(item) == false)
        {
            ((DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError, null);
            return;
        }

        Dictionary<string, object> receivedData = item.objDownloaded as Dictionary<string, object>;
        item.Unload();

        if (callbackFunction != null)
        {
            ((DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError, receivedData);
        }

        NguiController.instance.HideProgressDialog();
    }

    /// <summary>
    /// 연맹체 전쟁 기간 조회하기
    /// </summary>
    /// <param name="callbackFunction"></param>
    public void RequestGuildWarStatus(DelegateCallbackDictionary callbackFunction)
    {
        // Sends no payload and passes false as the fourth argument of Request, unlike the other
        // calls in this file.
        Request(DefinePacket.ProtocalName.GUILD_WAR_STATUS, new WWWCallback(ResponseGuildWarStatus, callbackFunction), null, false);
    }

    /// <summary>
    /// Unlike most handlers here, the success path ends after the callback and does not call
    /// HideProgressDialog.
    /// </summary>
    public void ResponseGuildWarStatus(WWWItem item, object callbackFunction)
    {
        if (CheckServerError(item) == false)
        {
            ((DelegateCallbackDictionary)callbackFunction)((ServerErrorType)item.gameServerResponseError, null);
            return;
        }

        Dictionary<string, object> receivedData = item.objDownloaded as Dictionary<string, object>;
        item.Unload();

        if (callbackFunction != null)
        {
            ((DelegateCallbackDictionary)callbackFunction)((ServerErrorType)item.gameServerResponseError, receivedData);
        }
    }

    /// <summary>
    /// Builds no payload, so the deferred branch stores only the protocol name and callback before
    /// starting the sync, and the direct branch passes null as the data.
    /// </summary>
    public void RequestGuildAd(DelegateCallbackDictionary callbackFunction)
    {
        if (isActionLog == true)
        {
            tempProtocalName = DefinePacket.ProtocalName.GUILD_RECOMMEND_REGISTER;
            tempCallbackDictionary = callbackFunction;
            Main.instance.myPlayerDataManager.SyncActionLogData(ResponseActionLogSync);
        }
        else
        {
            Request(DefinePacket.ProtocalName.GUILD_RECOMMEND_REGISTER, new WWWCallback(ResponseGuildAd, callbackFunction), null);
        }
    }

    /// <summary>
    /// Returns the raw registration reply to the caller.
    /// </summary>
    public void ResponseGuildAd(WWWItem item, object callbackFunction)
    {
        if (CheckServerError(item) == false)
        {
            ((DelegateCallbackDictionary)callbackFunction)((ServerErrorType)item.gameServerResponseError, null);
            return;
        }

        Dictionary<string, object> receivedData = item.objDownloaded as Dictionary<string, object>;
        item.Unload();

        if (callbackFunction != null)
        {
            ((DelegateCallbackDictionary)callbackFunction)((ServerErrorType)item.gameServerResponseError, receivedData);
        }

        NguiController.instance.HideProgressDialog();
    }

    /// <summary>
    /// 길드 캠프 조회.
    /// </summary>
    /// <param name="callbackFunction"></param>
    public void RequestGuildCampInfo(DelegateCallbackObjectData callbackFunction)
    {
        // Camp info takes no parameters; as with the guild ad request, only the protocol name and
        // callback are stored when deferring.
        if (isActionLog == true)
        {
            tempProtocalName = DefinePacket.ProtocalName.GUILD_CAMP_INFO;
            tempCallbackObjectData = callbackFunction;
            Main.instance.myPlayerDataManager.SyncActionLogData(ResponseActionLogSync);
        }
        else
        {
            Request(DefinePacket.ProtocalName.GUILD_CAMP_INFO, new WWWCallback(ReponseGuildCampInfo, callbackFunction), null);
        }

    }

    /// <summary>
    /// The camp reply dictionary is passed to the object-data callback unchanged.
    /// </summary>
    public void ReponseGuildCampInfo(WWWItem item, object callbackFunction)
    {
        if (CheckServerError(item) == false)
        {
            ((DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError, null);
            return;
        }

        Dictionary<string, object> receivedData = item.objDownloaded as Dictionary<string, object>;
        item.Unload();

        if (callbackFunction != null)
        {
            ((DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError, receivedData);
        }

        NguiController.instance.HideProgressDialog();
    }

    /// <summary>
    /// 길드 캠프 기부.
    /// </summary>
    /// <param name="troopDic"></param>
    /// <param name="callbackFunction"></param>
    public void RequestDonationTroop(Dictionary<string, object> troopDic, DelegateCallbackObjectData callbackFunction)
    {
        // The caller's troop dictionary is the request payload itself, so its keys must already be
        // in the form GUILD_CAMP_DONATE expects.
        if (isActionLog == true)
        {
            tempProtocalName = DefinePacket.ProtocalName.GUILD_CAMP_DONATE;
            tempCallbackObjectData = callbackFunction;
            tempDicData = troopDic;
            Main.instance.myPlayerDataManager.SyncActionLogData(ResponseActionLogSync);
        }
        else
        {
            Request(DefinePacket.ProtocalName.GUILD_CAMP_DONATE, new WWWCallback(ResponseDonationTroop, callbackFunction), troopDic);
        }
    }

    /// <summary>
    /// The reply is passed straight to the callback; this handler's success path does not call
    /// HideProgressDialog.
    /// </summary>
    public void ResponseDonationTroop(WWWItem item, object callbackFunction)
    {
        if (CheckServerError(item) == false)
        {
            ((DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError, null);
            return;
        }

        Dictionary<string, object> receivedData = item.objDownloaded as Dictionary<string, object>;
        item.Unload();

        if (callbackFunction != null)
        {
            ((DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError, receivedData);
        }
    }

    /// <summary>
    /// 길드 캠프에서 용병 가져오기
    /// </summary>
    /// <param name="use_gem">젬으로 구매하기</param>
    /// <param name="callbackFunction"></param>
    public void RequestTransferTroop(bool use_gem, DelegateCallbackObjectData callbackFunction)
    {
        var dicData = new Dictionary<string, object>();
        // The use_gem flag is sent as given under USE_GEM; the reply handler does not look at it.
        dicData.Add(DefinePacket.Param.USE_GEM, use_gem);

        if (isActionLog == true)
        {
            tempProtocalName = DefinePacket.ProtocalName.GUILD_CAMP_TAKE;
            tempCallbackObjectData = callbackFunction;
            tempDicData = dicData;
            Main.instance.myPlayerDataManager.SyncActionLogData(ResponseActionLogSync);
        }
        else
        {
            Request(DefinePacket.ProtocalName.GUILD_CAMP_TAKE, new WWWCallback(ResponseTransferTroop, callbackFunction), dicData);
        }
    }

    /// <summary>
    /// Returns the take reply dictionary to the caller and then hides the progress dialog.
    /// </summary>
    public void ResponseTransferTroop(WWWItem item, object callbackFunction)
    {
        if (CheckServerError(item) == false)
        {
            ((DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError, null);
            return;
        }

        Dictionary<string, object> receivedData = item.objDownloaded as Dictionary<string, object>;
        item.Unload();

        if (callbackFunction != null)
        {
            ((DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError, receivedData);
        }

        NguiController.instance.HideProgressDialog();
    }
    #endregion
}
