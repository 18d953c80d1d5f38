/*
 * Sends guild requests to the game server and turns each reply into player-state updates and a
 * callback for the caller. Each request method builds a string-keyed parameter dictionary. It
 * either sends that dictionary with Request, binding a matching response handler and the caller's
 * delegate through WWWCallback, or, when isActionLog is set, stores the route, delegate and
 * parameters in the shared temp fields and starts SyncActionLogData first. Every response handler
 * checks CheckServerError, reads the downloaded dictionary, calls Unload, applies any changes to
 * Main.instance data and invokes the delegate with the server error code; most then hide the
 * progress dialog. Membership replies write guild uid, master flag and join time into the player's
 * basic data before the caller is notified.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;

using RenriVo.AssistantSystem.J;
using RenriVo.Controller;
using RenriVo.GUI;
using Player.Hero;
using static Player.Basic.BasicData;
using Player.Guild;


namespace RenriVo.Manager
{
    public partial class NetworkManager : MonoBehaviour
    {
        // ---------------- Guild GuildWar ---------------- //
        #region Guild

        /// <summary>
        /// 공개길드 가입
        /// 모집상태가 open인 길드만 가입
        /// </summary>
        /// <param name="oid">길드 uid</param>
        /// <param name="callbackFunction"></param>
        public void RequestGuildJoin(object oid, DelegateCallbackObjectData callbackFunction)
        {
            // Join sends only the guild uid, and the client does no recruitment-state check on the
            // guild before sending.
            Dictionary<string, object> tempDicData = new Dictionary<string, object>();
            tempDicData.Add("guild_uid", oid);
            // With action logging on, nothing is sent here. The route, delegate and parameters are
            // stored in the shared temp fields, and SyncActionLogData is started with
            // ResponseActionLogSync. Any later request that sets these fields replaces them, so
            // only the most recently stored call is held.
            if (isActionLog)
            {
                this.tempProtocalName = "/guild/join";
                this.tempCallbackObjectData = callbackFunction;
                this.tempDicData = tempDicData;
                SyncActionLogData(this.ResponseActionLogSync);
            }
            else
            {
                this.Request("/guild/join", new WWWCallback(this.ReponseGuildJoin, callbackFunction), tempDicData);
            }
        }

        /// <summary>
        /// Handles the join reply. On failure the delegate gets the error code and null, and the
        /// progress dialog is left as it is. On success the delegate also gets null data, so
        /// callers read the new membership from the player's basic data; that data is written first
        /// so it is current when the delegate runs.
        /// </summary>
        public void ReponseGuildJoin(WWWItem item, object callbackFunction)
        {
            if (!this.CheckServerError(item))
            {
                ((DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError, null);
                return;
            }
            var paramData = item.objDownloaded as Dictionary<string, object>;
            item.Unload();

            // Each field is copied only if the server sent it, and a missing key leaves the
            // previous value in basic data untouched. For example, a reply holding cur_guild_uid
            // and is_master but no joined_time updates two fields and keeps the old join time.
            if (paramData.ContainsKey("cur_guild_uid"))
            {
                Main.instance.myPlayerDataManager.playerData.basicData.guildUid = paramData.GetLong("cur_guild_uid");
            }

            if (paramData.ContainsKey("is_master"))
            {
                Main.instance.myPlayerDataManager.playerData.basicData.isMaster = paramData.GetBool("is_master");
            }

            if (paramData.ContainsKey("joined_time"))
            {
                Main.instance.myPlayerDataManager.playerData.basicData.joinedTime = paramData.GetLong("joined_time");
            }

            // The success-path delegate is optional and gets null data, and the dialog is hidden
            // only after it returns.
            if (callbackFunction != null)
            {
                ((DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError, null);
            }

            NguiController.instance.HideProgressDialog();
        }

        /// <summary>
        /// 길드 탈퇴 요청
        /// 길드장은 탈퇴할 수 없음
        /// </summary>
        /// <param name="oid"></param>
        /// <param name="callbackFunction"></param>
        public void RequestGuildLeave(object oid, DelegateCallbackObjectData callbackFunction)
        {
            // Leave sends the guild uid, and the client does not check the master flag before
            // sending.
            Dictionary<string, object> tempDicData = new Dictionary<string, object>();
            tempDicData.Add("guild_uid", oid);
            // Same deferred path as in RequestGuildJoin, storing the leave route in the shared
            // temp fields.
            if (isActionLog)
            {
                this.tempProtocalName = "/guild/leave";
                this.tempCallbackObjectData = callbackFunction;
                this.tempDicData = tempDicData;
                SyncActionLogData(this.ResponseActionLogSync);
            }
            else
            {
                this.Request("/guild/leave", new WWWCallback(this.ReponseGuildLeave, callbackFunction), tempDicData);
            }
        }

        /// <summary>
        /// Mirrors ReponseGuildJoin but never touches joinedTime, so after leaving, the stored join
        /// time keeps whatever value it had.
        /// </summary>
        public void ReponseGuildLeave(WWWItem item, object callbackFunction)
        {
            if (!this.CheckServerError(item))
            {
                ((DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError, null);
                return;
            }
            var paramData = item.objDownloaded as Dictionary<string, object>;
            item.Unload();

            // When present, the server's cur_guild_uid replaces the stored uid, and the server's
            // is_master value replaces the stored master flag.
            if (paramData.ContainsKey("cur_guild_uid"))
            {
                Main.instance.myPlayerDataManager.playerData.basicData.guildUid = paramData.GetLong("cur_guild_uid");
            }

            if (paramData.ContainsKey("is_master"))
            {
                Main.instance.myPlayerDataManager.playerData.basicData.isMaster = paramData.GetBool("is_master");
            }

            if (callbackFunction != null)
            {
                ((DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError, null);
            }

            NguiController.instance.HideProgressDialog();
        }

        /// <summary>
        /// 길드원 방출
        /// </summary>
        /// <param name="p_DicData"></param>
        /// <param name="callbackFunction"></param>
        public void RequestGuildUserBan(Dictionary<string, object> p_DicData, DelegateCallbackObjectData callbackFunction)
        {
            // Kick-out forwards the caller's dictionary unchanged, so the caller must supply every
            // key the route needs. With action logging, that same dictionary object is kept in
            // tempDicData rather than a copy of it.
            if (isActionLog)
            {
                this.tempProtocalName = "/guild/kickout";
                this.tempCallbackObjectData = callbackFunction;
                this.tempDicData = p_DicData;
                SyncActionLogData(this.ResponseActionLogSync);
            }
            else
            {
                this.Request("/guild/kickout", new WWWCallback(this.ReponseGuildUserBan, callbackFunction), p_DicData);
            }
        }

        /// <summary>
        /// The kick-out reply carries nothing the client reads: the downloaded object is not
        /// inspected, and the delegate receives only the error code.
        /// </summary>
        public void ReponseGuildUserBan(WWWItem item, object callbackFunction)
        {
            if (!this.CheckServerError(item))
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
        /// 길드 로비 화면에서 최근 대화 내용 요청
        /// </summary>
        /// <param name="oid"></param>
        /// <param name="callbackFunction"></param>
        public void RequestGuildChatList(object oid, DelegateCallbackObjectData callbackFunction)
        {
            // The chat list is fetched with false as the fourth argument to Request and has no
            // action-log branch, unlike the join and leave requests.
            Dictionary<string, object> tempDicData = new Dictionary<string, object>();
            tempDicData.Add("guild_uid", oid);
            this.Request("/guild/msg/list", new WWWCallback(this.ReponseGuildChatList, callbackFunction), tempDicData, false);
        }

        /// <summary>
        /// Builds a typed message list. On success the delegate always receives a list, which is
        /// empty when the reply has no messages key. On failure the delegate receives null. This
        /// handler does not call HideProgressDialog.
        /// </summary>
        public void ReponseGuildChatList(WWWItem item, object callbackFunction)
        {
            if (!this.CheckServerError(item))
            {
                ((DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError, null);
                return;
            }
            var paramData = item.objDownloaded as Dictionary<string, object>;
            item.Unload();

            List<MsgInfo> chatList = new List<MsgInfo>();

            // Messages are added to chatList in the order the server sent them.
            if (paramData.ContainsKey("messages"))
            {
                var messagesRawData = paramData.GetObject("messages") as List<object>;

                foreach (var data in messagesRawData)
                {
                    // An entry without a type key is dropped, because chatData stays null.
                    var dicData = data as Dictionary<string, object>;
                    MsgInfo chatData = null;
                    if (dicData.ContainsKey("type"))
                    {
                        // The type string is looked up in msgTypeTable from the player's basic
                        // data. The result is unboxed with (int), which requires the table to hold
                        // boxed int values, and is then cast to GuildMsgType.
                        GuildMsgType msgType = (GuildMsgType)(int)Main.instance.myPlayerDataManager.playerData.basicData.msgTypeTable.GetObject(dicData.GetString("type"));

                        // Ten ordinary types map to a plain MsgInfo. BATTLELOG maps to
                        // ReplayMsgInfo, which derives from MsgInfo and so fits the same list.
                        // HERO and any value not listed leave chatData null, and the entry is
                        // dropped.
                        switch (msgType)
                        {
                            case GuildMsgType.CHAT:
                            case GuildMsgType.ROLE:
                            case GuildMsgType.HANDOVER:
                            case GuildMsgType.CREATE:
                            case GuildMsgType.JOIN:
                            case GuildMsgType.LEAVE:
                            case GuildMsgType.KICKOUT:
                            case GuildMsgType.HISTORY:
                            case GuildMsgType.DONATE:
                            case GuildMsgType.GUILDWAR:
                                chatData = new MsgInfo();
                                break;
                            case GuildMsgType.BATTLELOG:
                                chatData = new ReplayMsgInfo();
                                break;
                            case GuildMsgType.HERO:
                                break;
                            default:
                                break;
                        }
                    }

                    // Only created objects are filled from the raw dictionary, so
                    // loadFromDictionary runs on the concrete type chosen above. A reply of three
                    // entries typed CHAT, HERO and BATTLELOG yields a list of two: a MsgInfo and a
                    // ReplayMsgInfo.
                    if (chatData != null)
                    {
                        chatData.loadFromDictionary(dicData);
                        chatList.Add(chatData);
                    }
                }
            }

            if (callbackFunction != null)
            {
                ((DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError, chatList);
            }
        }

        /// <summary>
        /// 길드 뉴스 요청
        /// </summary>
        /// <param name="p_DicData"></param>
        /// <param name="callbackFunction"></param>
        public void RequestChatNews(Dictionary<string, object> p_DicData, DelegateCallbackObjectData callbackFunction)
        {
            // The news request passes the caller's dictionary straight through, also with false as
            // the fourth argument, and has no action-log branch.
            this.Request("/guild/msg/news", new WWWCallback(this.ReponseChatNews, callbackFunction), p_DicData, false);
        }

        /// <summary>
        /// The news reply is handed back raw: the delegate gets the whole downloaded dictionary, so
        /// all parsing is left to the caller.
        /// </summary>
        public void ReponseChatNews(WWWItem item, object callbackFunction)
        {
            if (!this.CheckServerError(item))
            {
                ((DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError, null);
                return;
            }
            var paramData = item.objDownloaded as Dictionary<string, object>;
            item.Unload();

            if (callbackFunction != null)
            {
                ((DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError, paramData);
            }

            NguiController.instance.HideProgressDialog();
        }

        /// <summary>
        /// 길드 공지 수정
        /// </summary>
        public void RequestNotificationUpdate(string oid, string message, DelegateCallbackObjectData callbackFunction)
        {
            // The guild uid comes from the player's stored basic data, not from a parameter, so
            // membership must already be loaded. The oid parameter identifies the notice to change
            // and is sent as notify_id.
            Dictionary<string, object> tempDicData = new Dictionary<string, object>();
            tempDicData.Add("guild_uid", Main.instance.myPlayerDataManager.playerData.basicData.guildUid);
            tempDicData.Add("notify_id", oid);
            tempDicData.Add("message", message);

            this.Request("/guild/notify/update", new WWWCallback(this.ReponseNotificationUpdate, callbackFunction), tempDicData);
        }

        /// <summary>
        /// Returns the reply dictionary to the caller unparsed on success, then hides the progress
        /// dialog.
        /// </summary>
        public void ReponseNotificationUpdate(WWWItem item, object callbackFunction)
        {
            if (!this.CheckServerError(item))
            {
                ((DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError, null);
                return;
            }
            var paramData = item.objDownloaded as Dictionary<string, object>;
            item.Unload();

            if (callbackFunction != null)
            {
                ((DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError, paramData);
            }

            NguiController.instance.HideProgressDialog();
        }

        /// <summary>
        /// 메세지를 보낸 수하들에게 메세지 push 공지
        /// </summary>
        /// <param name="callbackFunction"></param>
        public void RequestGuildNotifyPush(DelegateCallbackObjectData callbackFunction)
        {
            // The push text is read from guildDataManager.notifyMessage at call time, so that
            // field must be set before this runs; the method itself takes no message argument.
            Dictionary<string, object> tempDicData = new Dictionary<string, object>();
            tempDicData.Add("guild_uid", Main.instance.myPlayerDataManager.playerData.basicData.guildUid);
            tempDicData.Add("message", Main.instance.guildDataManager.notifyMessage);

            this.Request("/guild/notify/push", new WWWCallback(this.ReponseGuildNotifyPush, callbackFunction), tempDicData);
        }

        /// <summary>
        /// Same shape as the notice-update handler: the delegate gets the raw reply on success and
        /// null on error.
        /// </summary>
        public void ReponseGuildNotifyPush(WWWItem item, object callbackFunction)
        {
            if (!this.CheckServerError(item))
            {
                ((DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError, null);
                return;
            }
            var paramData = item.objDownloaded as Dictionary<string, object>;
            item.Unload();

            if (callbackFunction != null)
            {
                ((DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError, paramData);
            }

            NguiController.instance.HideProgressDialog();
        }

        /// <summary>
        /// 길드 메세지 보내기
        /// 거래로그
        /// </summary>
        /// <param name="p_dic"></param>
        /// <param name="callbackFunction"></param>
        public void RequestGuildChatSend(Dictionary<string, object> p_dic, DelegateCallbackObjectData callbackFunction)
        {
            // Send uses the caller's dictionary as the request body, and under action logging it
            // is stored like the other membership calls.
            if (isActionLog)
            {
                this.tempProtocalName = "/guild/msg/send";
                this.tempCallbackObjectData = callbackFunction;
                this.tempDicData = p_dic;
                SyncActionLogData(this.ResponseActionLogSync);
            }
            else
            {
                this.Request("/guild/msg/send", new WWWCallback(this.ReponseGuildChatSend, callbackFunction), p_dic);
            }
        }

        /// <summary>
        /// Nothing from the reply is read on success. The item is unloaded, and the delegate gets
        /// only the error code with null data.
        /// </summary>
        public void ReponseGuildChatSend(WWWItem item, object callbackFunction)
        {
            if (!this.CheckServerError(item))
            {
                ((DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError, null);
                return;
            }
            if (item != null)
            {
                item.Unload();
            }

            if (callbackFunction != null)
            {
                ((DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError, null);
            }

            NguiController.instance.HideProgressDialog();
        }

        /// <summary>
        /// 길드원 초청
        /// </summary>
        /// <param name="uid"></param>
        /// <param name="callbackFunction"></param>
        public void RequestGuildInvite(object uid, DelegateCallbackObjectData callbackFunction)
        {
            // The invite is keyed only by the invitee's uid, and no guild uid is added on the
            // client.
            Dictionary<string, object> tempDicData = new Dictionary<string, object>();
            tempDicData.Add("invitee_uid", uid);
            if (isActionLog)
            {
                this.tempProtocalName = "/guild/invite/send";
                this.tempCallbackObjectData = callbackFunction;
                this.tempDicData = tempDicData;
                SyncActionLogData(this.ResponseActionLogSync);
            }
            else
            {
                this.Request("/guild/invite/send", new WWWCallback(this.ReponseGuildInvite, callbackFunction), tempDicData);
            }
        }

        /// <summary>
        /// The invite reply is not inspected, and the delegate receives only the error code with
        /// null data.
        /// </summary>
        public void ReponseGuildInvite(WWWItem item, object callbackFunction)
        {
            if (!this.CheckServerError(item))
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
        /// Listing also sends invitee_uid but always goes straight to Request, with no action-log
        /// branch.
        /// </summary>
        public void RequestGuildInvitationList(object uid, DelegateCallbackObjectData callbackFunction)
        {
            Dictionary<string, object> tempDicData = new Dictionary<string, object>();
            tempDicData.Add("invitee_uid", uid);

            this.Request("/guild/invite/list", new WWWCallback(this.ReponseGuildInvitationList, callbackFunction), tempDicData);
        }

        /// <summary>
        /// Every entry under invitations becomes a GuildInvitation with no type filtering, so the
        /// list length matches the server's array. With no invitations key, the delegate gets an
        /// empty list.
        /// </summary>
        public void ReponseGuildInvitationList(WWWItem item, object callbackFunction)
        {
            if (!this.CheckServerError(item))
            {
                ((DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError, null);
                return;
            }
            var paramData = item.objDownloaded as Dictionary<string, object>;
            item.Unload();

            var invitationList = new List<GuildInvitation>();

            if (paramData.ContainsKey("invitations"))
            {
                var inviteRawData = paramData.GetObject("invitations") as List<object>;

                foreach (var data in inviteRawData)
                {
                    var dicData = data as Dictionary<string, object>;
                    GuildInvitation invitationData = new GuildInvitation();
                    invitationData.loadFromDictionary(dicData);
                    invitationList.Add(invitationData);
                }
            }

            if (callbackFunction != null)
            {
                ((DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError, invitationList);
            }

            NguiController.instance.HideProgressDialog();
        }

        /// <summary>
        /// Accept identifies the invitation by its id rather than by guild, and it uses the same
        /// deferred action-log path as the other membership calls.
        /// </summary>
        public void RequestGuildInviteAccept(object invitation_id, DelegateCallbackObjectData callbackFunction)
        {
            Dictionary<string, object> tempDicData = new Dictionary<string, object>();
            tempDicData.Add("invitation_id", invitation_id);
            if (isActionLog)
            {
                this.tempProtocalName = "/guild/invite/accept";
                this.tempCallbackObjectData = callbackFunction;
                this.tempDicData = tempDicData;
                SyncActionLogData(this.ResponseActionLogSync);
            }
            else
            {
                this.Request("/guild/invite/accept", new WWWCallback(this.ReponseGuildInviteAccept, callbackFunction), tempDicData);
            }
        }

        /// <summary>
        /// Accepting moves the player into a guild, so it applies the same three optional
        /// membership fields as ReponseGuildJoin before calling the delegate.
        /// </summary>
        public void ReponseGuildInviteAccept(WWWItem item, object callbackFunction)
        {
            if (!this.CheckServerError(item))
            {
                ((DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError, null);
                return;
            }
            var paramData = item.objDownloaded as Dictionary<string, object>;
            item.Unload();

            if (paramData.ContainsKey("cur_guild_uid"))
            {
                Main.instance.myPlayerDataManager.playerData.basicData.guildUid = paramData.GetLong("cur_guild_uid");
            }

            if (paramData.ContainsKey("is_master"))
            {
                Main.instance.myPlayerDataManager.playerData.basicData.isMaster = paramData.GetBool("is_master");
            }

            if (paramData.ContainsKey("joined_time"))
            {
                Main.instance.myPlayerDataManager.playerData.basicData.joinedTime = paramData.GetLong("joined_time");
            }

            if (callbackFunction != null)
            {
                ((DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError, null);
            }

            NguiController.instance.HideProgressDialog();
        }

        /// <summary>
        /// Reject sends only the invitation id.
        /// </summary>
        public void RequestGuildInviteReject(object invitation_id, DelegateCallbackObjectData callbackFunction)
        {
            Dictionary<string, object> tempDicData = new Dictionary<string, object>();
            tempDicData.Add("invitation_id", invitation_id);
            if (isActionLog)
            {
                this.tempProtocalName = "/guild/invite/reject";
                this.tempCallbackObjectData = callbackFunction;
                this.tempDicData = tempDicData;
                SyncActionLogData(this.ResponseActionLogSync);
            }
            else
            {
                this.Request("/guild/invite/reject", new WWWCallback(this.ReponseGuildInviteReject, callbackFunction), tempDicData);
            }
        }

        /// <summary>
        /// A rejection changes no local state, and the delegate gets only the error code.
        /// </summary>
        public void ReponseGuildInviteReject(WWWItem item, object callbackFunction)
        {
            if (!this.CheckServerError(item))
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
        /// 길드 수하의 역할 업데이트
        /// </summary>
        /// <param name="p_DicData"></param>
        /// <param name="callbackFunction"></param>
        public void RequestGuildRoleChange(Dictionary<string, object> p_DicData, DelegateCallbackObjectData callbackFunction)
        {
            // Role change forwards the caller's dictionary as the request body; the reply
            // dictionary goes back to the caller unparsed.
            if (isActionLog)
            {
                this.tempProtocalName = "/guild/role/change";
                this.tempCallbackObjectData = callbackFunction;
                this.tempDicData = p_DicData;
                SyncActionLogData(this.ResponseActionLogSync);
            }
            else
            {
                this.Request("/guild/role/change", new WWWCallback(this.ResponseGuildRoleChange, callbackFunction), p_DicData);
            }
        }

        public void ResponseGuildRoleChange(WWWItem item, object callbackFunction)
        {
            if (!this.CheckServerError(item))
            {
                ((DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError, null);
                return;
            }
            var paramData = item.objDownloaded as Dictionary<string, object>;
            item.Unload();

            if (callbackFunction != null)
            {
                ((DelegateCallbackObjectData)callbackFunction)((ServerErrorType)item.gameServerResponseError, paramData);
            }

            NguiController.instance.HideProgressDialog();
        }

        /// <summary>
        /// 길드덤 현황판 조회
        /// </summary>
        public void RequestMyGuildTownRead(GuildTownType townType, DelegateCallbackDictionary callbackFunction)
        {
            // The town type is sent as its integer value, so the server sees only the enum's
            // numbering. This request takes a DelegateCallbackDictionary rather than the
            // object-data delegate used by the membership calls.
            Dictionary<string, object> tempDicData = new Dictionary<string, object>();
            tempDicData.Add("town_type", (int)townType);
            this.Request("/guild/town/read", new WWWCallback(this.ResponseMyGuildTownRead, callbackFunction), tempDicData);
        }

        /// <summary>
        /// This private handler is reached only through the WWWCallback built in
        /// RequestMyGuildTownRead. It casts the callback to DelegateCallbackDictionary, the type
        /// that request accepts, and hands back the raw reply.
        /// </summary>
        private void ResponseMyGuildTownRead(WWWItem item, object callbackFunction)
        {
            if (!this.CheckServerError(item))
            {
                ((DelegateCallbackDictionary)callbackFunction)((ServerErrorType)item.gameServerResponseError, null);
                return;
            }
            var paramData = item.objDownloaded as Dictionary<string, object>;
            item.Unload();

            if (callbackFunction != null)
            {
                ((DelegateCallbackDictionary)callbackFunction)((ServerErrorType)item.gameServerResponseError, paramData);
            }

            NguiController.instance.HideProgressDialog();
        }

        /// <summary>
        /// 길드덤 맵의 건물 작업 요청
        /// </summary>
        public void RequestGuildBuildingRepair(string bgId, DelegateCallbackDictionary callbackFunction, GuildTownType townType = GuildTownType.TOWN)
        {
            // The repair request carries the building uid, the count of stars exchanged for gems
            // so far, and the town type as an integer. The town type defaults to TOWN when not
            // given.
            Dictionary<string, object> tempDicData = new Dictionary<string, object>();
            tempDicData.Add("bg_uid", bgId);
            tempDicData.Add("exchanged_star", Main.instance.guildDataManager.myGuildData.guildStarExchangedByGem);
            tempDicData.Add("town_type", (int)townType);

            // The exchanged-star count is cleared as soon as it is copied, before either branch
            // runs, so each stored count is sent once. With 5 stored, this request carries 5 and
            // the field becomes 0, so a second repair sends 0. The reset happens even if the
            // request later fails.
            Main.instance.guildDataManager.myGuildData.guildStarExchangedByGem = 0;

            // The deferred path stores the delegate in tempCallbackDictionary, not
            // tempCallbackObjectData, because these town calls take a DelegateCallbackDictionary.
            if (isActionLog)
            {
                this.tempProtocalName = "/guild/town/bg/repair";
                this.tempCallbackDictionary = callbackFunction;
                this.tempDicData = tempDicData;
                SyncActionLogData(this.ResponseActionLogSync);
            }
            else
            {
                this.Request("/guild/town/bg/repair", new WWWCallback(this.ResponseGuildBuildingRepair, callbackFunction), tempDicData);
            }
        }

        /// <summary>
        /// Repair reply goes back to the caller as the raw dictionary, and the dialog is hidden
        /// afterwards.
        /// </summary>
        private void ResponseGuildBuildingRepair(WWWItem item, object callbackFunction)
        {
            if (!this.CheckServerError(item))
            {
                ((DelegateCallbackDictionary)callbackFunction)((ServerErrorType)item.gameServerResponseError, null);
                return;
            }
            var paramData = item.objDownloaded as Dictionary<string, object>;
            item.Unload();

            if (callbackFunction != null)
            {
                ((DelegateCallbackDictionary)callbackFunction)((ServerErrorType)item.gameServerResponseError, paramData);
            }

            NguiController.instance.HideProgressDialog();
        }

        /// <summary>
        /// 길드덤 맵의 건물 작업 즉시 완료 요청
        /// </summary>
        public void RequestGuildBuildingFinishRepairNow(string bgId, DelegateCallbackDictionary callbackFunction, GuildTownType townType = GuildTownType.TOWN)
        {
            // Finish-now sends no star count and leaves guildStarExchangedByGem untouched, unlike
            // the repair request.
            Dictionary<string, object> tempDicData = new Dictionary<string, object>();
            tempDicData.Add("bg_uid", bgId);
            tempDicData.Add("town_type", (int)townType);

            if (isActionLog)
            {
                this.tempProtocalName = "/guild/town/bg/repair_qc";
                this.tempCallbackDictionary = callbackFunction;
                this.tempDicData = tempDicData;
                SyncActionLogData(this.ResponseActionLogSync);
            }
            else
            {
                this.Request("/guild/town/bg/repair_qc", new WWWCallback(this.ResponseGuildBuildingFinishRepairNow, callbackFunction), tempDicData);
            }
        }

        /// <summary>
        /// Finish-now reply is passed back unparsed, so any reward or cost data in it is read by
        /// the caller.
        /// </summary>
        private void ResponseGuildBuildingFinishRepairNow(WWWItem item, object callbackFunction)
        {
            if (!this.CheckServerError(item))
            {
                ((DelegateCallbackDictionary)callbackFunction)((ServerErrorType)item.gameServerResponseError, null);
                return;
            }
            var paramData = item.objDownloaded as Dictionary<string, object>;
            item.Unload();

            if (callbackFunction != null)
            {
                ((DelegateCallbackDictionary)callbackFunction)((ServerErrorType)item.gameServerResponseError, paramData);
            }

            NguiController.instance.HideProgressDialog();
        }

        /// <summary>
        /// 길드덤 맵의 건물 작업 취소 요청
        /// </summary>
        public void RequestGuildBuildingCancelRepair(string bgId, DelegateCallbackDictionary callbackFunction, GuildTownType townType = GuildTownType.TOWN)
        {
            // Cancel sends the same building uid and town type as finish-now, but under the
            // repair_cancel route.
            Dictionary<string, object> tempDicData = new Dictionary<string, object>();
            tempDicData.Add("bg_uid", bgId);
            tempDicData.Add("town_type", (int)townType);

            if (isActionLog)
            {
                this.tempProtocalName = "/guild/town/bg/repair_cancel";
                this.tempCallbackDictionary = callbackFunction;
                this.tempDicData = tempDicData;
                SyncActionLogData(this.ResponseActionLogSync);
            }
            else
            {
                this.Request("/guild/town/bg/repair_cancel", new WWWCallback(this.ResponseGuildBuildingCancelRepair, callbackFunction), tempDicData);
            }
        }

        /// <summary>
        /// Same shape as the other town handlers: the delegate gets null on error, and the raw
        /// reply on success, after which the progress dialog is hidden.
        /// </summary>
        private void ResponseGuildBuildingCancelRepair(WWWItem item, object callbackFunction)
        {
            if (!this.CheckServerError(item))
            {
                ((DelegateCallbackDictionary)callbackFunction)((ServerErrorType)item.gameServerResponseError, null);
                return;
            }
            var paramData = item.objDownloaded as Dictionary<string, object>;
            item.Unload();

            if (callbackFunction != null)
            {
                ((DelegateCallbackDictionary)callbackFunction)((ServerErrorType)item.gameServerResponseError, paramData);
            }

            NguiController.instance.HideProgressDialog();
        }

        #endregion
    }
}
