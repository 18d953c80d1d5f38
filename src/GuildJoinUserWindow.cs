/*
 * Drives the guild member's tabbed window for chat, guild info, guild town and guild search. Each
 * tab click shows one panel and then starts a request. The chat and info tabs first go through
 * RefreshMyGuildData, whose reply runs a one-shot handler stored in _refreshMyGuildDataHandler.
 * Every fetch is cached through a connected timestamp in the player's basicData. A zero timestamp
 * forces a server request, and otherwise a new request is sent only after the configured caching
 * time has passed. Chat refresh sends the stored MSG_OID to ask whether news exists before it
 * downloads the full list, and rows are pooled across rebuilds. A GuildNotInMember reply on chat
 * or info requests runs BanGuildUser, which clears guild state and closes every window.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Player.Admin;
using Player.Basic;
using Player.BanWords;
using Player.Bg;
using Player.Guild;
using Player.Quest;
using Player.Troop;
using Player.Unit;
using UnityEngine;
using RenriVo.Base;
using LocalizationSystem;

/// <summary>
/// Selects the tab through Init's InitArguments. Each OnClick*TabButton checks exactly one of the
/// four tab checkboxes and shows the matching panel. The info tab is the exception: its panel is
/// shown only after its data has been built.
/// </summary>
public class GuildJoinUserWindow : BaseWindow
{
    /// <summary>
    /// This is the notice background's y scale when no message is shown. CreateNotifyMessage adds
    /// the label's rendered height on top of it when a notice exists.
    /// </summary>
    private const float BACKGROUND_SIZE_Y = 200.0f;
    private const int REFRESH_BUTTON_COOLTIME = 3;

    public GameObject scoreHelpTooltip;
    public GameObject helpButton;

    /// <summary>
    /// The four checkbox and panel pairs are always switched together. Init reads the checkbox
    /// states to decide which tab to reopen, so the checkboxes must keep matching the visible
    /// panel.
    /// </summary>
    public UICheckbox chatTabButton;
    public UICheckbox infoTabButton;
    public UICheckbox townTabButton;
    public UICheckbox searchTabButton;
    public GameObject chatTab;
    public GameObject infoTab;
    public GameObject townTab;
    public GameObject searchTab;
    public GameObject refreshButton;

    public GameObject leaveGuildButton;
    public GameObject gotoGuildVillageButton;
    public GameObject donateResourceButton;

    public GameObject nothingLabel;

    public UILabel pushNotifyLabel;
    public UIImageButton pushNotifyButton;
    public UILabel notifyLabel;
    public GameObject notifyBackground;

    public UILabel InputMessageLabel;

    public GameObject guildChatListComponent;
    public GameObject guildHeroRequestComponent;
    public GameObject guildReplayComponent;
    public UITable guildChatListTable;

    public UILabel guildRank;
    public UILabel guildName;
    public UILabel guildScore;
    public UILabel guildTotalUser;
    public UILabel guildType;
    public UILabel guildRequiredTrophy;
    public UILabel guildDetailDesc;
    public UITexture guildImage;
    public GameObject editButton;
    public UILabel guildRankingText;
    public GameObject joinUserListComponent;
    public UIGrid guildJoinUserListGrid;
    public UIGrid guildInfoTabButtonGrid;
    public GameObject guildSearchListComponent;
    public UIGrid guildSearchListGrid;
    public UILabel searchInputNameLabel;
    public GameObject guildSearchButton;
    public GameObject guildThumbnail;
    public UILabel guildTownLevelLabel;
    public UILabel guildTownStarLabel;
    public UILabel guildTownGemLabel;
    public UILabel guildTownAccumulationUsedGem;
    public UILabel guildTownResourcesAmount;
    public UIDraggablePanel troopBuffInfoDragPanel;
    public UIGrid troopBuffInfoGrid;

    /// <summary>
    /// OnClickEditButton sets _isTryingEditGuild, and the edit window's callback sets
    /// _isEditComplete. Init reads and clears both when it runs again after the edit window closes.
    /// _isOpenRankingWindow works the same way for the leaderboard window.
    /// </summary>
    private bool _isTryingEditGuild;
    private bool _isOpenRankingWindow;
    private bool _isEditComplete;

    /// <summary>
    /// Tracks which trigger, "on" or "off", was last sent to the score tooltip animator. The next
    /// click sends the opposite trigger.
    /// </summary>
    private bool _isScoreHelpWindowHelpOn;

    private long _lastRefreshChatTime = -1;

    public RefreshMyGuildTownDataCallback _refreshMyGuildTownDataHandler;

    private delegate void RefreshMyGuildDataCallback();

    public delegate void RefreshMyGuildTownDataCallback();

    /// <summary>
    /// This is a one-shot continuation. A tab click assigns it (with =, not +=) before calling
    /// RefreshMyGuildData. DidOnRequestReadSelect invokes it and then nulls it. If two tabs are
    /// clicked while the read is pending, only the last assignment runs.
    /// </summary>
    private event RefreshMyGuildDataCallback _refreshMyGuildDataHandler;

    private List<GuildListComponent.GuildListInfo> _guildSearchList = new List<GuildListComponent.GuildListInfo>();
    private List<BasicData.MsgInfo> _guildChatList = new List<BasicData.MsgInfo>();
    private List<GuildUserInfo> _guildUserInfoList = new List<GuildUserInfo>();

    /// <summary>
    /// Holds the placeholder text of whichever input field the last opened tab filled, chat or
    /// search. The send and search handlers compare against it to reject untouched input.
    /// </summary>
    private string _defaultInputText = string.Empty;
    /// <summary>
    /// Set while a chat news or chat list request is pending, so RefreshChatList cannot start a
    /// second one.
    /// </summary>
    private bool _isRefreshingChat;
    /// <summary>
    /// This is the loop condition of UpdateRemainingPushButton. Close and the coroutine itself set
    /// it to false to stop the countdown, and OnClickChatTabButton starts a new coroutine only
    /// while it is false.
    /// </summary>
    private bool _isStartCoroutine;
    private bool _isRefreshInfo;

    private Dictionary<string, object> _tempMyPlayerDataDic = new Dictionary<string, object>();

    /// <summary>
    /// Blocks repeated town-visit requests. OnClickGuildTownButton clears it, and
    /// ResponseGuildTownRead and Init set it back.
    /// </summary>
    private bool _isVisitGuildTownAllowed = true;

    /// <summary>
    /// isNew selects the chat tab and zeroes the chat and info cache times so both are fetched
    /// again. setGuildInfoTab opens the info tab regardless of the checkbox state.
    /// </summary>
    public struct InitArguments
    {
        public bool isNew;
        public bool setFirstTab;
        public bool setGuildInfoTab;
    }

    /// <summary>
    /// Holds the row objects under the chat table from the last build, including rows hidden
    /// because they were not needed. GetChashedComponent takes rows out of this pool.
    /// CreateChatList hides whatever is left and then refills the pool from the table's children.
    /// </summary>
    private List<GameObject> _chatListComponentGo = new List<GameObject>();

    /// <summary>
    /// Polls for chat expiry only while the chat panel is visible and after one fetch has stamped a
    /// nonzero connected time. GetDuration of connected time plus caching time turns positive once
    /// that sum has passed. Example: stamped at 1000 with caching 30, the check fires after 1030.
    /// RefreshChatList's own in-flight flag keeps the per-frame calls from stacking.
    /// </summary>
    private void Update()
    {
        if (chatTab.activeSelf)
        {
            if (Main.instance.myPlayerDataManager.playerData.basicData.chatListConnectedTime > 0)
            {
                if (JWWW.instance.serverTimestamp.GetDuration(Main.instance.myPlayerDataManager.playerData.basicData.chatListConnectedTime + ConfigDataTable.instance.chatListCachingTime) > 0)
                {
                    RefreshChatList();
                }
            }
        }
    }

    public override void Init(object windowInitArg)
    {
        // The base Init runs before anything else, so the base window setup happens even when the
        // argument is not InitArguments.
        base.Init(windowInitArg);

        // Any other argument, including null, leaves the tab and button state exactly as it was.
        if (!(windowInitArg is InitArguments))
        {
            return;
        }

        var initArguments = (InitArguments)windowInitArg;

        // Both guards are reset on every Init. A town visit or chat request left pending from an
        // earlier display therefore cannot block this one.
        _isVisitGuildTownAllowed = true;
        _isRefreshingChat = false;

        // This branch runs when the window comes back from EditGuildWindow. The chat checkbox is
        // cleared so the chat tab is not reopened. After a finished edit, the info cache time is
        // zeroed to force a fresh guild info fetch. infoTab is hidden so OnClickInfoTabButton does
        // not return early on an already active panel.
        if (_isTryingEditGuild)
        {
            _isTryingEditGuild = false;
            chatTabButton.isChecked = false;

            if (_isEditComplete)
            {
                _isEditComplete = false;
                Main.instance.myPlayerDataManager.playerData.basicData.ResetGuildInfoConnectedTime();
                infoTab.SetActive(false);
                OnClickInfoTabButton();
                return;
            }
        }

        // Coming back from the leaderboard, the chat checkbox is cleared so the code below reopens
        // the info tab (still checked) rather than chat.
        if (_isOpenRankingWindow)
        {
            _isOpenRankingWindow = false;
            chatTabButton.isChecked = false;
        }

        // Both flags use the same rule: the leave, town-visit and donate buttons are shown only
        // outside the GUILD and GUILD_FORT game modes.
        bool isGuild = Main.instance.gameMode != Main.GameModeType.GUILD && Main.instance.gameMode != Main.GameModeType.GUILD_FORT;
        bool isGuildTown = Main.instance.gameMode != Main.GameModeType.GUILD && Main.instance.gameMode != Main.GameModeType.GUILD_FORT;

        // Each optional button is null-checked, so a prefab without it still initializes.
        if (leaveGuildButton != null)
        {
            leaveGuildButton.SetActive(isGuild);
        }
        if (gotoGuildVillageButton != null)
        {
            gotoGuildVillageButton.SetActive(isGuildTown);
        }
        if (donateResourceButton != null)
        {
            donateResourceButton.SetActive(isGuildTown);
        }

        // Zeroing both connected times makes the next RefreshChatList and RefreshGuildInfo go
        // straight to a full server fetch instead of the cache path.
        if (initArguments.isNew)
        {
            chatTabButton.isChecked = true;
            Main.instance.myPlayerDataManager.playerData.basicData.ResetChatConnectedTime();
            Main.instance.myPlayerDataManager.playerData.basicData.ResetGuildInfoConnectedTime();
        }

        // The info tab wins over the other tabs. The early return skips DeactivateScoreHelpWindow
        // because OnClickInfoTabButton already calls it.
        if (initArguments.setGuildInfoTab || infoTabButton.isChecked == true)
        {
            OnClickInfoTabButton();
            return;
        }
        else
        {
            // These two checks are independent. If the search checkbox is the one still checked,
            // neither runs and the panels stay as they were.
            if (chatTabButton.isChecked == true)
            {
                OnClickChatTabButton();
            }
            if (townTabButton.isChecked == true)
            {
                OnClickTownTabButton();
            }
        }
        DeactivateScoreHelpWindow();
    }

    /// <summary>
    /// Clearing the flag ends the push countdown loop at its next one-second tick. This also lets
    /// the next chat tab open start a new one.
    /// </summary>
    public override void Close()
    {
        base.Close();
        _isStartCoroutine = false;
        DeactivateScoreHelpWindow();

    }

    private void OnClickCloseButton()
    {
        WindowManager.instance.PopWindow();
    }

    /// <summary>
    /// Rejects input that is blank after trimming or still equal to the placeholder. Either case
    /// shows the guide text as a five-second system message.
    /// </summary>
    private void OnClickMsgSendButton()
    {
        if (string.IsNullOrEmpty(InputMessageLabel.text.Trim()) ||
            string.Equals(InputMessageLabel.text, _defaultInputText))
        {
            NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.GuildJoinUserWindow_MessageGuide), 5.0f);
            return;
        }

        var sendMsg = InputMessageLabel.text;

        // Banned words are filtered first. Line breaks then become spaces, so the sent text stays
        // on one line.
        sendMsg = BanWordsTable.instance.FilterBanMsg(sendMsg);
        sendMsg = sendMsg.Replace("\n", " ");

        var dic = new Dictionary<string, object>();
        dic.Add("guild_uid", Main.instance.myPlayerDataManager.playerData.basicData.guildUid);
        dic.Add("msg_text", sendMsg);
        // The type is the enum name lower-cased, which for CHAT gives "chat".
        dic.Add("msg_type", GuildMsgType.CHAT.ToString().ToLower());

        NetworkManager.instance.RequestGuildChatSend(dic, DidOnClickMsgSendButton);
    }

    /// <summary>
    /// A GuildNotInMember reply re-reads the player's guild fields through RefreshMyGuildData. Any
    /// handler still pending from a tab click runs then. Other errors only show the server message.
    /// </summary>
    private void DidOnClickMsgSendButton(ServerErrorType errorType, object data)
    {
        if (errorType != ServerErrorType.Success)
        {
            if (errorType == ServerErrorType.GuildNotInMember)
            {
                RefreshMyGuildData();
            }
            else
            {
                NetworkManager.instance.ShowSystemMessageServerError(errorType, 5.0f);
            }
            return;
        }
        // Zeroing the chat time makes the following RefreshChatList skip the news check and
        // download the whole list, so the sent message appears.
        Main.instance.myPlayerDataManager.playerData.basicData.ResetChatConnectedTime();

        // The input is reset to the guide text and recorded as the placeholder, so pressing send
        // again right away is rejected.
        InputMessageLabel.text = LocalizationTable.instance.GetString(LocalizationType.GuildJoinUserWindow_MessageGuide);
        _defaultInputText = InputMessageLabel.text;

        RefreshChatList();
    }

    private void OnClickRegisterNotificationButton()
    {
    }

    /// <summary>
    /// 채팅 탭
    /// </summary>
    public void OnClickChatTabButton()
    {
        // Returns if chat is already open, so a repeated click does not start another request or
        // coroutine. A list whose connected time was reset is still fetched again.
        if (chatTab.activeSelf)
        {
            if (Main.instance.myPlayerDataManager.playerData.basicData.chatListConnectedTime == 0)
            {
                RefreshChatList();
            }
            return;
        }

        // The chat tab hides the help button, unlike the info and town tabs.
        helpButton.SetActive(false);
        DeactivateWindowHelp();
        DeactivateScoreHelpWindow();

        chatTabButton.isChecked = true;
        infoTabButton.isChecked = false;
        townTabButton.isChecked = false;
        searchTabButton.isChecked = false;

        chatTab.SetActive(true);
        infoTab.SetActive(false);
        townTab.SetActive(false);
        searchTab.SetActive(false);

        InputMessageLabel.text = LocalizationTable.instance.GetString(LocalizationType.GuildJoinUserWindow_MessageGuide);
        _defaultInputText = InputMessageLabel.text;

        // When the stored NOTIFY_OID differs from the notice id in basicData, the new id is saved
        // and OnClickHelpButton is called. This happens only once per new notice.
        if (PlayerPrefs.HasKey("NOTIFY_OID"))
        {
            var tmpOid = PlayerPrefs.GetString("NOTIFY_OID");
            if (tmpOid != Main.instance.myPlayerDataManager.playerData.basicData.notifyOid)
            {
                PlayerPrefs.SetString("NOTIFY_OID", Main.instance.myPlayerDataManager.playerData.basicData.notifyOid);
                OnClickHelpButton();
            }
        }

        // The countdown coroutine is started only when none is marked as running, so reopening
        // chat does not add a second loop.
        if (_isStartCoroutine == false)
        {
            StartCoroutine(UpdateRemainingPushButton());
        }

        // The chat list loads only after the guild read returns, so RefreshChatList uses the
        // freshly read guildUid.
        _refreshMyGuildDataHandler = RefreshChatList;
        RefreshMyGuildData();
    }

    public void RefreshMyGuildData()
    {
        // The read is always sent, with no caching. What runs after it depends on
        // _refreshMyGuildDataHandler.
        NetworkManager.instance.RequestReadSelect(DidOnRequestReadSelect);
    }

    /// <summary>
    /// On failure the method returns before touching the handler. A pending tab handler therefore
    /// stays set and runs after the next successful read.
    /// </summary>
    public void DidOnRequestReadSelect(ServerErrorType errorType, Dictionary<string, object> dic)
    {
        if (errorType != ServerErrorType.Success)
        {
            return;
        }
        // Each guild field is copied only when its key is present. A missing key leaves the
        // previous value in basicData instead of clearing it.
        var tmpPlayerDataDic = dic.GetObject("basicData") as Dictionary<string, object>;
        if (tmpPlayerDataDic != null)
        {
            if (tmpPlayerDataDic.ContainsKey("guildUid"))
            {
                Main.instance.myPlayerDataManager.playerData.basicData.guildUid = tmpPlayerDataDic.GetLong("guildUid");
            }
            if (tmpPlayerDataDic.ContainsKey("isMaster"))
            {
                Main.instance.myPlayerDataManager.playerData.basicData.isMaster = tmpPlayerDataDic.GetBool("isMaster");
            }

            if (tmpPlayerDataDic.ContainsKey("GUILD_ROLE"))
            {
                Main.instance.myPlayerDataManager.playerData.basicData.guildRole = tmpPlayerDataDic.GetString("GUILD_ROLE");
            }
            if (tmpPlayerDataDic.ContainsKey("GUILD_NAME"))
            {
                Main.instance.myPlayerDataManager.playerData.basicData.guildName = tmpPlayerDataDic.GetString("GUILD_NAME");
            }
            if (tmpPlayerDataDic.ContainsKey("GUILD_SYMBOL"))
            {
                Main.instance.myPlayerDataManager.playerData.basicData.guildSymbol = tmpPlayerDataDic.GetString("GUILD_SYMBOL");
            }
        }

        // The handler runs once and is then cleared. A later read with no new tab click only
        // refreshes basicData.
        if (_refreshMyGuildDataHandler != null)
        {
            _refreshMyGuildDataHandler();
            _refreshMyGuildDataHandler = null;
        }
    }

    /// <summary>
    /// Leaves the guild locally after the server reports the player is no longer a member. The
    /// state reset runs only when a cached guild hall exists. The system message and the closing of
    /// every window happen in all cases.
    /// </summary>
    public void BanGuildUser()
    {
        if (Main.instance.myPlayerDataManager.playerData.bgData.cachedGuildHall != null)
        {
            NguiController.instance.RemoveUIGuildInfo();
            NguiController.instance.RemoveGuildWarEffect();

            // Setting guildUid to -1 marks the player as guildless. Clearing MSG_OID and the
            // notice id keeps old chat markers from being sent for a later guild.
            Main.instance.myPlayerDataManager.playerData.basicData.guildUid = -1;
            Main.instance.myPlayerDataManager.playerData.troopData.ResetDonationData();

            PlayerPrefs.SetString("MSG_OID", string.Empty);
            Main.instance.myPlayerDataManager.playerData.basicData.SetNotifyOid(string.Empty);

            PlayerPrefs.Save();
            // All four guild cache times are zeroed, so any guild screen opened next fetches
            // again.
            Main.instance.myPlayerDataManager.playerData.basicData.ResetUserRankingListConnectedTime();
            Main.instance.myPlayerDataManager.playerData.basicData.ResetGuildRankingListConnectedTime();
            Main.instance.myPlayerDataManager.playerData.basicData.ResetGuildInfoTownConnectedTime();
            Main.instance.myPlayerDataManager.playerData.basicData.ResetGuildInfoConnectedTime();

            // The guild war fields are returned to their idle values, and the HUD icon is then
            // redrawn from them.
            Main.instance.guildDataManager.guildWarNextTimestamp = 0;
            Main.instance.guildDataManager.isGuildWarRewardGet = false;
            Main.instance.guildDataManager.guildWarStatus = GuildWarStatus.NONE;
            Main.instance.guildDataManager.guildWarGuildStatus = GuildWarGuildStatus.STANDARD;
            var tmpBuildHub = NguiController.instance.buildHud.GetComponent<BuildHud>();
            if (tmpBuildHub != null)
            {
                tmpBuildHub.SetGuildWarIcon();
            }
        }
        NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.GuildJoinUserWindow_BanUserMessage), 5.0f);
        WindowManager.instance.PopAllWindow();
    }

    /// <summary>
    /// 메시지 최근 OID값을 서버로 보내 최근 채팅리스트인가 아닌지 캐싱처리 해줌.
    /// </summary>
    public void RefreshChatList()
    {
        // Only one chat request can be in flight. The flag is cleared in DidOnChatList and in
        // DidGetChatNews.
        if (_isRefreshingChat == true)
        {
            return;
        }

        // A zero connected time means nothing is cached, so the full list is requested directly.
        if (Main.instance.myPlayerDataManager.playerData.basicData.chatListConnectedTime == 0)
        {
            _isRefreshingChat = true;
            NetworkManager.instance.RequestGuildChatList(Main.instance.myPlayerDataManager.playerData.basicData.guildUid, DidOnChatList);
        }
        else
        {
            // Otherwise a news check is sent only once the cache has expired. Example: connected
            // at 1000 with caching 30 gives a duration of 31 at 1031, so a request goes out. At
            // 1020 nothing is sent.
            var duration = JWWW.instance.serverTimestamp.GetDuration(Main.instance.myPlayerDataManager.playerData.basicData.chatListConnectedTime);
            if (duration > ConfigDataTable.instance.chatListCachingTime)
            {
                _isRefreshingChat = true;
                // MSG_OID is the id DidOnChatList saved from the first list entry. The server
                // compares it to decide whether new messages exist. With no stored id, no news
                // request is sent.
                var tmpMsgOid = PlayerPrefs.GetString("MSG_OID");
                if (!string.IsNullOrEmpty(tmpMsgOid))
                {
                    var dic = new Dictionary<string, object>();
                    dic.Add("msg_oid", tmpMsgOid);
                    dic.Add("guild_uid", Main.instance.myPlayerDataManager.playerData.basicData.guildUid);

                    NetworkManager.instance.RequestChatNews(dic, DidGetChatNews);
                }
            }
        }

        _lastRefreshChatTime = JWWW.instance.serverTimestamp.GetCurrerntTimestamp();
    }

    /// <summary>
    /// 채팅 리스트 만들기.
    /// </summary>
    private void CreateChatList()
    {
        // The notice header is rebuilt on every list build, including an empty list.
        CreateNotifyMessage();

        // With no messages, only the placeholder label is shown. The pool reference list is
        // cleared without hiding any rows still under the table.
        if (_guildChatList.Count == 0)
        {
            nothingLabel.SetActive(true);
            _chatListComponentGo.Clear();
        }
        else
        {
            nothingLabel.SetActive(false);

            // Only the first CHAT entry written by this player while master can get a notice
            // button. It shows only when that message's id differs from the current notice id, so
            // at most one row offers to pin itself.
            var isFirstMaster = true;

            for (int i = 0; i < _guildChatList.Count; ++i)
            {
                GameObject tmpComponent = null;
                var tmpChatListComponent = default(ChatListComponent);
                var tmpReplayComponent = default(ReplayComponent);

                // Chat and guild event types share the chat row prefab. HISTORY uses the same row
                // without the notice check. BATTLELOG uses the replay prefab. HERO and any other
                // type create no row.
                switch (_guildChatList[i].type)
                {
                    case GuildMsgType.CHAT:
                    case GuildMsgType.ROLE:
                    case GuildMsgType.HANDOVER:
                    case GuildMsgType.CREATE:
                    case GuildMsgType.JOIN:
                    case GuildMsgType.LEAVE:
                    case GuildMsgType.KICKOUT:
                    case GuildMsgType.DONATE:
                    case GuildMsgType.GUILDWAR:
                        {
                            // A pooled row is reused before a new one is instantiated, so repeated
                            // refreshes do not keep growing the table.
                            tmpChatListComponent = GetChashedComponent<ChatListComponent>();

                            if (tmpChatListComponent == null)
                            {
                                tmpComponent = Instantiate(guildChatListComponent) as GameObject;
                                tmpChatListComponent = tmpComponent.GetComponent<ChatListComponent>();
                            }

                            // The row gets CreateNotifyMessage as its callback, so an action on
                            // the row can redraw the notice header.
                            tmpChatListComponent.Init(_guildChatList[i], CreateNotifyMessage);
                            tmpChatListComponent.transform.parent = guildChatListTable.transform;
                            tmpChatListComponent.transform.localPosition = Vector3.zero;
                            tmpChatListComponent.transform.localScale = Vector3.one;
                            // Row names carry the message index, so a row object's name shows
                            // which entry it displays.
                            tmpChatListComponent.name = string.Format("{0}_ChatListComponent", i);

                            // The notice button is turned off first because a reused row may have
                            // had it on from a previous build.
                            tmpChatListComponent.notifyButtonGo.SetActive(false);

                            if (_guildChatList[i].type == GuildMsgType.CHAT && isFirstMaster)
                            {
                                if (_guildChatList[i].userInfo.uid == Main.instance.myPlayerDataManager.playerData.userId &&
                                    Main.instance.myPlayerDataManager.playerData.basicData.isMaster == true)
                                {
                                    isFirstMaster = false;

                                    if (_guildChatList[i].msg_oid != Main.instance.myPlayerDataManager.playerData.basicData.notifyOid)
                                    {
                                        tmpChatListComponent.notifyButtonGo.SetActive(true);
                                    }
                                }
                            }
                        }
                        break;
                    case GuildMsgType.HISTORY:
                    {
                        tmpChatListComponent = GetChashedComponent<ChatListComponent>();

                        if (tmpChatListComponent == null)
                        {
                            tmpComponent = Instantiate(guildChatListComponent) as GameObject;
                            tmpChatListComponent = tmpComponent.GetComponent<ChatListComponent>();
                        }

                        tmpChatListComponent.Init(_guildChatList[i], CreateNotifyMessage);
                        tmpChatListComponent.transform.parent = guildChatListTable.transform;
                        tmpChatListComponent.transform.localPosition = Vector3.zero;
                        tmpChatListComponent.transform.localScale = Vector3.one;
                        tmpChatListComponent.name = string.Format("{0}_ChatListComponent", i);

                        tmpChatListComponent.notifyButtonGo.SetActive(false);
                    }
                        break;
                    case GuildMsgType.BATTLELOG:
                        {
                            tmpReplayComponent = GetChashedComponent<ReplayComponent>();

                            if (tmpReplayComponent == null)
                            {
                                tmpComponent = Instantiate(guildReplayComponent) as GameObject;
                                tmpReplayComponent = tmpComponent.GetComponent<ReplayComponent>();
                            }
                            // The message is cast through object to ReplayMsgInfo. For a BATTLELOG
                            // entry whose object is not a ReplayMsgInfo, the cast throws
                            // InvalidCastException.
                            tmpReplayComponent.Init((BasicData.ReplayMsgInfo)(object)_guildChatList[i]);
                            tmpReplayComponent.transform.parent = guildChatListTable.transform;
                            tmpReplayComponent.transform.localPosition = Vector3.zero;
                            tmpReplayComponent.transform.localScale = Vector3.one;
                            tmpReplayComponent.name = string.Format("{0}_ChatListComponent", i);
                        }
                        break;
case GuildMsgType.HERO:
                        break;
                    default:
                        break;
                }
            }

            // Pooled rows not taken this time are hidden. The pool is then rebuilt from every
            // child of the table, hidden ones included. Example: 10 old rows and 7 messages gives
            // 7 reused rows, 3 hidden, and a pool of all 10 for the next build.
            for (int i = 0; i < _chatListComponentGo.Count; i++)
            {
                _chatListComponentGo[i].SetActive(false);
            }
            _chatListComponentGo.Clear();

            for (int i = 0; i < guildChatListTable.transform.childCount; i++)
            {
                _chatListComponentGo.Add(guildChatListTable.transform.GetChild(i).gameObject);
            }

            // This asks the table to lay out the rows again on its next update, since the rows
            // were all placed at the origin.
            guildChatListTable.repositionNow = true;

            guildChatListTable.transform.localPosition = new Vector3(guildChatListTable.transform.localPosition.x, guildChatListTable.transform.localPosition.y, guildChatListTable.transform.localPosition.z);
        }
    }

    /// <summary>
    /// Scans the pool in order and takes the first object that carries a T component. It
    /// reactivates that object and removes it from the pool, so it is not handed out twice. Chat
    /// rows and replay rows share the pool, and each caller gets only its own type. With no match
    /// it returns null.
    /// </summary>
    private T GetChashedComponent<T>() where T : Component
    {
        T result = (T)(object)null;

        for (int i = 0; i < _chatListComponentGo.Count; i++)
        {
            result = _chatListComponentGo[i].GetComponent<T>();
            if (result != null)
            {
                result.gameObject.SetActive(true);
                _chatListComponentGo.Remove(result.gameObject);
                return result;
            }
        }
        return result;
    }

    /// <summary>
    /// 응답온 OID가 내가 갖고 있는 OID와 달라야 채팅 리스트를 다시 불러 옴
    /// </summary>
    private void DidGetChatNews(ServerErrorType errorType, object data)
    {
        // The in-flight flag is cleared before the error check, so a failed news request does not
        // block later refreshes.
        _isRefreshingChat = false;

        if (errorType != ServerErrorType.Success)
        {
            return;
        }

        // Stamping the connected time restarts the caching period, so Update and RefreshChatList
        // wait one more interval before the next check.
        Main.instance.myPlayerDataManager.playerData.basicData.SetChatConnectedTime(JWWW.instance.serverTimestamp.GetCurrentServerTimestamp());

        var tmpDataDic = data as Dictionary<string, object>;

        int newMsgCount = tmpDataDic.GetInt("new_msg_count");

        // Only when no NOTIFY_OID is stored locally are the notice id and message from the
        // response written into basicData.
        var tmpOid = PlayerPrefs.GetString("NOTIFY_OID");
        if (string.IsNullOrEmpty(tmpOid))
        {
            var tmpNotifyOid = tmpDataDic.GetString("notify_id");
            if (tmpOid != tmpNotifyOid)
            {
                var tmpNotifyMessage = tmpDataDic.GetString("notify_message");
                Main.instance.myPlayerDataManager.playerData.basicData.SetNotifyOid(tmpNotifyOid);
                Main.instance.myPlayerDataManager.playerData.basicData.SetNotifyMessage(tmpNotifyMessage);
            }

        }

        // The full list is fetched when the server reports new messages, or when the table has no
        // rows yet because nothing has been built.
        if (newMsgCount > 0 || guildChatListTable.transform.childCount == 0)
        {
            NetworkManager.instance.RequestGuildChatList(Main.instance.myPlayerDataManager.playerData.basicData.guildUid, DidOnChatList);
        }
    }

    private void DidOnChatList(ServerErrorType errorType, object data)
    {
        // Every error clears the in-flight flag. A GuildNotInMember error leaves the guild through
        // BanGuildUser, and any other error shows a server message.
        if (errorType != ServerErrorType.Success)
        {
            _isRefreshingChat = false;

            if (errorType == ServerErrorType.GuildNotInMember)
            {
                BanGuildUser();
            }
            else
            {
                NetworkManager.instance.ShowSystemMessageServerError(errorType, 5.0f);
            }

            return;
        }
        _guildChatList = data as List<BasicData.MsgInfo>;

        if(_guildChatList.Count > 0)
        {
            // The first entry's id becomes MSG_OID, the marker the next news check sends.
            // CheckNewGuildMsg(0) is then called on the build HUD.
            var tmpOid = _guildChatList[0].msg_oid;
            PlayerPrefs.SetString("MSG_OID", tmpOid);
            PlayerPrefs.Save();

            if (NguiController.instance.buildHud != null)
            {
                NguiController.instance.buildHud.GetComponent<BuildHud>().CheckNewGuildMsg(0);
            }
        }
        else
        {
            // An empty list clears both MSG_OID and the notice id. Later expired refreshes then
            // send no news request because no marker exists.
            PlayerPrefs.SetString("MSG_OID", string.Empty);
            Main.instance.myPlayerDataManager.playerData.basicData.SetNotifyOid(string.Empty);
            PlayerPrefs.Save();
        }

        _isRefreshingChat = false;

        // The connected time is stamped before the rows are built, so Update's expiry check counts
        // from this fetch.
        Main.instance.myPlayerDataManager.playerData.basicData.SetChatConnectedTime(JWWW.instance.serverTimestamp.GetCurrentServerTimestamp());
        CreateChatList();
    }

    public void CreateNotifyMessage()
    {
        // With no notice, the default text and base height are used and the push button is hidden.
        if (string.IsNullOrEmpty(Main.instance.myPlayerDataManager.playerData.basicData.notifyMessage))
        {
            notifyLabel.text = LocalizationTable.instance.GetString(LocalizationType.GuildNotification_DefaultValue);
            notifyBackground.transform.localScale = new Vector3(notifyBackground.transform.localScale.x, BACKGROUND_SIZE_Y, notifyBackground.transform.localScale.z);

            pushNotifyButton.gameObject.SetActive(false);
        }
        else
        {
            notifyLabel.text = Main.instance.myPlayerDataManager.playerData.basicData.notifyMessage;
            // Example: a label relative height of 2 lines and a max font size of 24 give a y scale
            // of 200 + 48 = 248.
            notifyBackground.transform.localScale = new Vector3(notifyBackground.transform.localScale.x, BACKGROUND_SIZE_Y + (notifyLabel.relativeSize.y * notifyLabel.maxFontSize), notifyBackground.transform.localScale.z);   //이 숫자는 UIWidget의 Pivot이 Top에 있기 때문에 계산해준 높이임.

            // The push button appears only for the guild master and only when a notice exists.
            pushNotifyButton.gameObject.SetActive(Main.instance.myPlayerDataManager.playerData.basicData.isMaster == true);
        }
    }

    private void OnClickPushSendButton()
    {
        // While the stored push cooltime still has time left, only a system message is shown and
        // no popup opens.
        var remainingTime = JWWW.instance.serverTimestamp.GetRemainingTime(Main.instance.myPlayerDataManager.playerData.basicData.pushNotifyCoolTime);
        if (remainingTime > 0)
        {
            NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.GuildNotification_PushCoolTimeSysmessage), 5.0f);
        }
        else
        {
            var initArguments = new TwoButtonPopup.InitArguments();
            initArguments.resourceType = BasePopup.ResourceType.GEM;
            initArguments.titleText = LocalizationTable.instance.GetString(LocalizationType.GuildNotification_PopUpTitle);
            initArguments.descText = LocalizationTable.instance.GetString(LocalizationType.GuildNotification_UesGemDesc);
            initArguments.firstButtonClickHandler = OnClickYesButton;
            // The confirm button shows the configured gem cost as its text.
            initArguments.firstButtonText = ConfigDataTable.instance.guildPushGem.ToString();
            initArguments.secondButtonClickHandler = OnClickNoButton;
            initArguments.secondButtonText = LocalizationTable.instance.GetString(LocalizationType.GuildNotification_PopupNo);

            PopupManager.instance.Enqueue<TwoButtonPopup>(initArguments, BasePopup.PopupType.NORMAL);
        }
    }

    private void OnClickYesButton(object obj)
    {
        // Only when UseGem returns true is the push request sent and the popup removed. Otherwise
        // the popup stays open behind the system message.
        if (Main.instance.myPlayerDataManager.playerData.basicData.UseGem(ConfigDataTable.instance.guildPushGem))
        {
            NetworkManager.instance.RequestGuildNotifyPush(DidSendPushGuildNotify);
            PopupManager.instance.Dequeue();
        }
        else
        {
            NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.Popup_NeedGem), 5.0f);
        }
    }

    private void OnClickNoButton(object obj)
    {
        PopupManager.instance.Dequeue();
    }

    private void DidSendPushGuildNotify(ServerErrorType errorType, object data)
    {
        if (errorType != ServerErrorType.Success)
        {
            // On a failed push, the push button is hidden instead of showing an error.
            pushNotifyButton.gameObject.SetActive(false);
            return;
        }

        var tmpDataDic = data as Dictionary<string, object>;
        // The server's push_cooltime becomes the new cooltime, and the countdown below counts down
        // from it.
        Main.instance.myPlayerDataManager.playerData.basicData.SetPushNotifyCoolTime((long)tmpDataDic.GetLong("push_cooltime"));

        //패킷전송 Gem차감 추적
        FiveRocksManager.instance.TrackUsedGemToSendPush(ConfigDataTable.instance.guildPushGem);

        StartCoroutine(UpdateRemainingPushButton());
    }

    private IEnumerator UpdateRemainingPushButton()
    {
        // The flag is set before the master check, so a non-master run clears it again at once and
        // the loop below never starts.
        _isStartCoroutine = true;

        if (Main.instance.myPlayerDataManager.playerData.basicData.isMaster == true)
        {
            pushNotifyButton.gameObject.SetActive(true);
        }
        else
        {
            pushNotifyButton.gameObject.SetActive(false);
            _isStartCoroutine = false;
        }

        while (_isStartCoroutine == true)
        {
            // The label first changes one second after start. Each tick then shows the remaining
            // time in short form. At zero the label shows the push caption and the loop ends.
            yield return new WaitForSeconds(1.0f);

            var remaining = JWWW.instance.serverTimestamp.GetRemainingTime(Main.instance.myPlayerDataManager.playerData.basicData.pushNotifyCoolTime);
            if (remaining > 0)
            {
                pushNotifyLabel.text = JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(remaining);
            }
            else
            {
                _isStartCoroutine = false;
                pushNotifyLabel.text = LocalizationTable.instance.GetString(LocalizationType.GuildNotification_Push);
            }
        }
    }

    //길드정보 탭
    public void OnClickInfoTabButton()
    {
        // The help button and the tooltip resets run before the early return, so clicking the
        // already open info tab still closes open help.
        helpButton.SetActive(true);
        DeactivateWindowHelp();
        DeactivateScoreHelpWindow();

        if (infoTab.activeSelf)
        {
            return;
        }

        chatTabButton.isChecked = false;
        infoTabButton.isChecked = true;
        townTabButton.isChecked = false;
        searchTabButton.isChecked = false;

        chatTab.SetActive(false);
        // The info panel is hidden on purpose along with the others. CreateGuildInfoList shows it
        // only after the member rows are built, and only if the info checkbox is still checked.
        infoTab.SetActive(false);
        townTab.SetActive(false);
        searchTab.SetActive(false);

        // Uses the same game-mode rule as Init to show or hide the leave button.
        var tmpIsLeaveButtonActive = (Main.instance.gameMode != Main.GameModeType.GUILD && Main.instance.gameMode != Main.GameModeType.GUILD_FORT);

        if (leaveGuildButton != null)
        {
            leaveGuildButton.SetActive(tmpIsLeaveButtonActive);
        }

        _refreshMyGuildDataHandler = RefreshGuildInfo;
        RefreshMyGuildData();
    }

    public void RefreshGuildInfo()
    {
        // Follows the same cache rule as the chat list, but uses guildInfoConnectedTime and
        // guildInfoCachingTime. A valid cache skips the request and redraws from myGuildData.
        if (Main.instance.myPlayerDataManager.playerData.basicData.guildInfoConnectedTime == 0)
        {
            NetworkManager.instance.RequestGuildInfo(Main.instance.myPlayerDataManager.playerData.basicData.guildUid, DidOnRequestGuildInfo, true);
        }
        else
        {
            var duration = JWWW.instance.serverTimestamp.GetDuration(Main.instance.myPlayerDataManager.playerData.basicData.guildInfoConnectedTime);
            if (duration > ConfigDataTable.instance.guildInfoCachingTime)
            {
                NetworkManager.instance.RequestGuildInfo(Main.instance.myPlayerDataManager.playerData.basicData.guildUid, DidOnRequestGuildInfo, true);
            }
            else
            {
                CreateGuildInfoList();
            }
        }
    }

    /// <summary>
    /// Errors follow the chat list's handling: GuildNotInMember leads to BanGuildUser, and other
    /// errors show a message.
    /// </summary>
    public void DidOnRequestGuildInfo(ServerErrorType errorType, object data)
    {
        if (errorType != ServerErrorType.Success)
        {
            if (errorType == ServerErrorType.GuildNotInMember)
            {
                BanGuildUser();
            }
            else
            {
                NetworkManager.instance.ShowSystemMessageServerError(errorType, 5.0f);
            }

            return;
        }

        var tmpDataDic = data as Dictionary<string, object>;

        // The reply is stored in the shared myGuildData, which the info and town tabs both read.
        Main.instance.guildDataManager.myGuildData.DeserializeGuildInfo(tmpDataDic);

        // Stamping the info time starts its caching period. The town tab keeps its own separate
        // timestamp.
        Main.instance.myPlayerDataManager.playerData.basicData.SetGuildInfoConnectedTime(JWWW.instance.serverTimestamp.GetCurrentServerTimestamp());

        CreateGuildInfoList();
    }

    public void CreateGuildInfoList()
    {
        // Old member rows are destroyed before new rows are created, so each call rebuilds the
        // whole grid.
        RenriVoUtility.DeleteChildObject(guildJoinUserListGrid.gameObject, true);
        SetGuildDesc();
        editButton.SetActive(false);

        // The master gets the edit button and the advertise caption on the rank button.
        // OnClickShowRankButton branches on the same master flag.
        if (Main.instance.myPlayerDataManager.playerData.basicData.isMaster == true)
        {
            editButton.SetActive(true);
            guildRankingText.text = LocalizationTable.instance.GetString(LocalizationType.GuildInfoWindow_AdTitle);
        }
        else
        {
            guildRankingText.text = LocalizationTable.instance.GetString(LocalizationType.GuildJoinUserWindow_LeaderBoard);
        }

        // A null member list keeps the previously held list instead of clearing it.
        if (Main.instance.guildDataManager.myGuildData.memberList != null)
        {
            _guildUserInfoList = Main.instance.guildDataManager.myGuildData.memberList;
        }

        for (int i = 0; i < _guildUserInfoList.Count; ++i)
        {
            var go = Instantiate(joinUserListComponent) as GameObject;
            var tmpGuildUserListComponent = go.GetComponent<GuildJoinUserListComponent>();

            tmpGuildUserListComponent.Init(_guildUserInfoList[i]);
            tmpGuildUserListComponent.transform.parent = guildJoinUserListGrid.transform;
            tmpGuildUserListComponent.transform.localPosition = Vector3.zero;
            tmpGuildUserListComponent.transform.localScale = Vector3.one;
        }

        if (guildInfoTabButtonGrid != null)
        {
            guildInfoTabButtonGrid.repositionNow = true;
        }
        guildJoinUserListGrid.repositionNow = true;
        // The drag reset runs two frames later, after the grid has repositioned its rows.
        StartCoroutine(RefreshList(guildJoinUserListGrid.transform.parent));

        // The panel is shown only if the user is still on the info tab when the data arrives.
        if (infoTabButton.isChecked == true)
        {
            infoTab.SetActive(true);
        }
    }

    private void SetGuildDesc()
    {
        GuildData tmpGuildData = Main.instance.guildDataManager.myGuildData;

        // A rank of zero or less leaves the rank label unchanged.
        if (tmpGuildData.guildRank > 0)
        {
            guildRank.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.GuildJoinUserWindow_RankText), tmpGuildData.guildRank);
        }

        if (tmpGuildData.guildName != null)
        {
            guildName.text = tmpGuildData.guildName;
        }

        SetDetailGuildDesc(guildDetailDesc, Main.instance.guildDataManager.myGuildData.guildDesc);

        guildRequiredTrophy.text = Main.instance.guildDataManager.myGuildData.requiredTrophy.ToString();

        if (tmpGuildData.guildType == GuildType.PUBLIC)
        {
            guildType.text = LocalizationTable.instance.GetString(LocalizationType.GuildGuestWindow_GuildType_Open);
        }
        else
        {
            guildType.text = LocalizationTable.instance.GetString(LocalizationType.GuildGuestWindow_GuildType_Closed);
        }

        guildTotalUser.text = string.Format("{0}/{1}", tmpGuildData.memberCount, 50);
        guildScore.text = tmpGuildData.totalTrophy.ToString();
        guildImage.mainTexture = tmpGuildData.guildSymbolTexture;
    }

    /// <summary>
    /// An empty or null description falls back to the localized default. A null label is ignored.
    /// </summary>
    private void SetDetailGuildDesc(UILabel desclabel, string descText)
    {
        string tmpString = descText;

        if (string.IsNullOrEmpty(descText))
        {
            tmpString = LocalizationTable.instance.GetString(LocalizationType.GuildInfoWindow_GuildDefaultDesc);
        }

        if (desclabel != null)
        {
            desclabel.text = tmpString;
        }
    }

    public void OnClickEditButton()    // 길드 정보 수정
    {
        // Init reads this flag when the window comes back from EditGuildWindow.
        _isTryingEditGuild = true;

        var initArguments = new EditGuildWindow.InitArguments();
        initArguments.editCompleteCallback = DidEditGuildComplete;
        WindowManager.instance.PushWindow<EditGuildWindow>(initArguments, true);
    }

    public void DidEditGuildComplete()
    {
        // This only sets a flag. Init then zeroes the info cache time and reloads the info tab.
        _isEditComplete = true;
    }

    public void OnClickShowRankButton()   // 길드 랭킹창 보기
    {
        // A master of a public guild gets the promotion popup. A master of a closed guild gets a
        // system message. A non-master opens the leaderboard and sets the flag Init uses on
        // return.
        if (Main.instance.myPlayerDataManager.playerData.basicData.isMaster == true)
        {
            if (Main.instance.guildDataManager.myGuildData.guildType == GuildType.PUBLIC)
            {
                PopupManager.instance.Enqueue<GuildPromotionPopup>(null, BasePopup.PopupType.NORMAL);
            }
            else
            {
                NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_AdImpossible), 5f);
            }
        }
        else
        {
            var initArguments = new GuildLeaderBoardWindow.InitArguments();
            initArguments.tabType = GuildLeaderBoardWindow.TabType.GUILD_RANKING;
            _isOpenRankingWindow = true;
            WindowManager.instance.PushWindow<GuildLeaderBoardWindow>(initArguments, true);
        }
    }

    public void OnClickLeaveButton()
    {
        PopupManager.instance.ShowMessageYesNo(LocalizationType.GuildJoinUserWindow_LeavePopup_Title, LocalizationType.GuildJoinUserWindow_LeavePopup_Desc, RequestLeaveGuild);
    }

    public void RequestLeaveGuild(object arg)
    {
        // The confirm popup is removed before the leave request is sent. The guild id comes from
        // myGuildData rather than basicData.
        PopupManager.instance.Dequeue();
        NetworkManager.instance.RequestGuildLeave(Main.instance.guildDataManager.myGuildData.guildUid, DidOnRequestGuildLeave);
    }

    public void DidOnRequestGuildLeave(ServerErrorType errorType, object data)
    {
        if (errorType != ServerErrorType.Success)
        {
            NetworkManager.instance.ShowSystemMessageServerError(errorType, 5.0f);
            return;
        }

        // After the server confirms the leave, the cache times and notice fields are cleared and
        // guildUid is set to -1. The HUD guild elements are removed.
        NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.Guild_GuildLeaveMessage), 5.0f);

        Main.instance.myPlayerDataManager.playerData.basicData.ResetUserRankingListConnectedTime();
        Main.instance.myPlayerDataManager.playerData.basicData.ResetGuildRankingListConnectedTime();
        Main.instance.myPlayerDataManager.playerData.basicData.ResetGuildInfoTownConnectedTime();
        Main.instance.myPlayerDataManager.playerData.basicData.ResetGuildInfoConnectedTime();

        Main.instance.myPlayerDataManager.playerData.basicData.SetNotifyCreatedTime(0);
        Main.instance.myPlayerDataManager.playerData.basicData.SetPushNotifyCoolTime(0);
        Main.instance.myPlayerDataManager.playerData.basicData.SetNotifyOid(string.Empty);
        Main.instance.myPlayerDataManager.playerData.basicData.SetNotifyMessage(string.Empty);

        Main.instance.myPlayerDataManager.playerData.basicData.guildUid = -1;

        NguiController.instance.RemoveUIGuildInfo();
        NguiController.instance.RemoveGuildWarEffect();
        Main.instance.myPlayerDataManager.playerData.troopData.ResetDonationData();

        // This window is closed first, and the guest window is then pushed in its place.
        OnClickCloseButton();

        WindowManager.instance.PushWindow<GuildGuestWindow>();

        // The guild war fields are reset to idle as in BanGuildUser, and the HUD icon is redrawn.
        Main.instance.guildDataManager.guildWarNextTimestamp = 0;
        Main.instance.guildDataManager.isGuildWarRewardGet = false;
        Main.instance.guildDataManager.guildWarStatus = GuildWarStatus.NONE;
        Main.instance.guildDataManager.guildWarGuildStatus = GuildWarGuildStatus.STANDARD;
        var tmpBuildHub = NguiController.instance.buildHud.GetComponent<BuildHud>();
        if (tmpBuildHub != null)
        {
            tmpBuildHub.SetGuildWarIcon();
        }
    }

    #region 길드 거점 (마을)
    private void ResponseGuildTownRead(ServerErrorType errorType, Dictionary<string, object> data)
    {
        // On failure the visit guard is reopened so the player can try again.
        if (errorType != ServerErrorType.Success)
        {
            _isVisitGuildTownAllowed = true;
            NetworkManager.instance.ShowSystemMessageServerError(errorType, 5.0f);
            return;
        }

        // After a successful read, action logs are synced and the loading HUD is started. Timers
        // are cleared before the build controller leaves for GUILD mode with the town data.
        Main.instance.myPlayerDataManager.SyncActionLogData(null, true, false, true);

        StartCoroutine(NguiController.instance.ActivateLoadingHud(NguiController.LoadingType.BUILD, 0, true));
        TimerManager.instance.Clear();

        Main.instance.buildController.Exit(Main.GameModeType.GUILD, data);
        _isVisitGuildTownAllowed = true;
    }

    public void OnClickTownTabButton()
    {
        // Unlike the info tab, a repeated click returns before the help state is touched.
        if (townTab.activeSelf)
        {
            return;
        }

        helpButton.SetActive(true);
        DeactivateWindowHelp();
        DeactivateScoreHelpWindow();

        chatTabButton.isChecked = false;
        infoTabButton.isChecked = false;
        townTabButton.isChecked = true;
        searchTabButton.isChecked = false;

        chatTab.SetActive(false);
        infoTab.SetActive(false);
        townTab.SetActive(true);
        searchTab.SetActive(false);

        RequestGuildTownInfo();
    }

    /// <summary>
    /// Uses the same guild info request and caching time as the info tab, but its own timestamp,
    /// guildInfoTownConnectedTime. The donation popup also calls it as its callback.
    /// </summary>
    private void RequestGuildTownInfo()
    {
        if (Main.instance.myPlayerDataManager.playerData.basicData.guildInfoTownConnectedTime == 0)
        {
            NetworkManager.instance.RequestGuildInfo(Main.instance.myPlayerDataManager.playerData.basicData.guildUid, DidOnRequestGuildTownInfo, true);
        }
        else
        {
            var duration = JWWW.instance.serverTimestamp.GetDuration(Main.instance.myPlayerDataManager.playerData.basicData.guildInfoTownConnectedTime);
            if (duration > ConfigDataTable.instance.guildInfoCachingTime)
            {
                NetworkManager.instance.RequestGuildInfo(Main.instance.myPlayerDataManager.playerData.basicData.guildUid, DidOnRequestGuildTownInfo, true);
            }
            else
            {
                CreateGuildTownInfo();
            }
        }
    }

    public void DidOnRequestGuildTownInfo(ServerErrorType errorType, object data)
    {
        if (errorType != ServerErrorType.Success)
        {
            if (errorType == ServerErrorType.GuildNotInMember)
            {
                BanGuildUser();
            }
            else
            {
                NetworkManager.instance.ShowSystemMessageServerError(errorType, 5.0f);
            }

            return;
        }

        var tmpDataDic = data as Dictionary<string, object>;

        // The town reply is stored in myGuildData too, so it also refreshes what the info tab
        // shows.
        Main.instance.guildDataManager.myGuildData.DeserializeGuildInfo(tmpDataDic);

        Main.instance.myPlayerDataManager.playerData.basicData.SetGuildInfoTownConnectedTime(JWWW.instance.serverTimestamp.GetCurrentServerTimestamp());

        CreateGuildTownInfo();
    }

    private void CreateGuildTownInfo()
    {
        RenriVoUtility.DeleteChildObject(guildThumbnail, true);

        GuildData tmpGuildData = Main.instance.guildDataManager.myGuildData;

        // The thumbnail table is indexed by town hall level minus one, so level 3 reads entry 2.
        // The level must be at least 1.
        var go = Instantiate(BgTable.instance.bgProductTablesForSearch[BgType.GUILDTOWNHALL][tmpGuildData.guildTownhallLevel - 1].thumbnailPrefab) as GameObject;
        if (go != null)
        {
            go.transform.parent = guildThumbnail.transform;
            go.transform.localScale = Vector3.one;
            go.transform.localPosition = Vector3.one;
        }

        guildTownLevelLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.GuildTownInfo_Level), tmpGuildData.guildTownhallLevel);
        guildTownStarLabel.text = tmpGuildData.guildStar.ToString();
        guildTownGemLabel.text = tmpGuildData.guildGem.ToString();
        guildTownAccumulationUsedGem.text = tmpGuildData.usedGuildGem.ToString();
        // The label shows gold plus nectar as one number, for example 1200 + 300 gives "1500".
        guildTownResourcesAmount.text = (tmpGuildData.guildGold + tmpGuildData.guildNectar).ToString();
        // The buff buttons are destroyed and then recreated, one for each active buff, from the
        // loaded prefab.
        RenriVoUtility.DeleteChildObject(troopBuffInfoGrid.gameObject, true);

        foreach(var value in tmpGuildData.activeBuffList)
        {
            var troopBuffInfoButton = Instantiate(ResourceManager.instance.LoadResource<GameObject>("GUIPrefabs/GuildBuffTroopInfoButton")) as GameObject;
            troopBuffInfoButton.transform.parent = troopBuffInfoGrid.transform;
            troopBuffInfoButton.transform.localPosition = Vector3.one;
            troopBuffInfoButton.transform.localScale = Vector3.one;
            troopBuffInfoButton.GetComponent<GuildBuffTroopInfoComponent>().Init(value);
        }
        troopBuffInfoGrid.repositionNow = true;
        
        _isRefreshInfo = false;

        StartCoroutine(RefreshList(troopBuffInfoGrid.transform.parent));
    }

    private void OnClickGuildTownButton()
    {
        // Ignores clicks while a town read is pending.
        if (_isVisitGuildTownAllowed == false)
        {
            return;
        }
        _isVisitGuildTownAllowed = false;

        NetworkManager.instance.RequestMyGuildTownRead(GuildTownType.TOWN, ResponseGuildTownRead);
    }

    private void OnClickDonationResourcesButton()
    {
        // Donation requires the player's own town hall to reach the configured minimum level.
        // Below it, the message names that level.
        if (Main.instance.myPlayerDataManager.playerData.bgData.GetTownHallLevel() >= ConfigDataTable.instance.minDonateTownHallLevel)
        {
            ResourcesDonationPopup.InitArguments initArguments;
            initArguments.callback = RequestGuildTownInfo;
            PopupManager.instance.Enqueue<ResourcesDonationPopup>(initArguments, BasePopup.PopupType.NORMAL);
        }
        else
        {
            NguiController.instance.SystemMessage(string.Format(LocalizationTable.instance.GetString(LocalizationType.GuildTownInfo_CanNotDonate), ConfigDataTable.instance.minDonateTownHallLevel), 5f);
        }
    }

    #endregion

    #region 검색
    public void OnClickSearchTabButton()
    {
        if (searchTab.activeSelf)
        {
            return;
        }

        helpButton.SetActive(false);
        DeactivateWindowHelp();
        DeactivateScoreHelpWindow();

        chatTabButton.isChecked = false;
        infoTabButton.isChecked = false;
        townTabButton.isChecked = false;
        searchTabButton.isChecked = true;

        chatTab.SetActive(false);
        infoTab.SetActive(false);
        townTab.SetActive(false);
        searchTab.SetActive(true);

        // The search field gets its own placeholder, which also replaces the shared
        // _defaultInputText.
        searchInputNameLabel.text = LocalizationTable.instance.GetString(LocalizationType.GuildUnrepairedWindow_FindGuildName);
        _defaultInputText = searchInputNameLabel.text;

        // Earlier search results are removed each time the tab opens.
        RenriVoUtility.DeleteChildObject(guildSearchListGrid.gameObject);
    }

    private void OnClickSearchButton()
    {
        // Rejects blank input, the placeholder, and text shorter than two characters. The length
        // is counted on the untrimmed text, so "A" fails and " AB" passes.
        if (string.IsNullOrEmpty(searchInputNameLabel.text.Trim()) ||
            string.Equals(searchInputNameLabel.text, _defaultInputText) ||
            searchInputNameLabel.text.Length < 2)
        {
            NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.Guild_GuildNameLengthError), 5.0f);
            return;
        }

        NetworkManager.instance.RequestFindGuild(searchInputNameLabel.text, DidOnClickSearchButton);
    }

    private void DidOnClickSearchButton(ServerErrorType errorType, object data)
    {
        if (errorType != ServerErrorType.Success)
        {
            NetworkManager.instance.ShowSystemMessageServerError(errorType, 5.0f);
            return;
        }

        // Old result rows and the old list are cleared before the new reply is assigned.
        RenriVoUtility.DeleteChildObject(guildSearchListGrid.gameObject);
        if (_guildSearchList != null)
        {
            _guildSearchList.Clear();
        }

        _guildSearchList = data as List<GuildListComponent.GuildListInfo>;

        // A null or empty reply shows the no-guild message and leaves the grid empty.
        if (_guildSearchList == null || _guildSearchList.Count == 0)
        {
            NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.Guild_SearchErrorNoname), 5.0f);
            return;
        }

        for (int i = 0; i < _guildSearchList.Count; ++i)
        {
            GameObject searchComponent = Instantiate(guildSearchListComponent) as GameObject;
            GuildListComponent tmpSearchComponent = searchComponent.GetComponent<GuildListComponent>();

            tmpSearchComponent.Init(_guildSearchList[i]);
            tmpSearchComponent.transform.parent = guildSearchListGrid.transform;
            tmpSearchComponent.transform.localPosition = Vector3.zero;
            tmpSearchComponent.transform.localScale = Vector3.one;
        }

        guildSearchListGrid.repositionNow = true;
        StartCoroutine(RefreshList(guildSearchListGrid.transform.parent));
    }

    #endregion

    private void OnClickScoreHelpButton()
    {
        // The toggle runs only when the tooltip has an Animator. Without one, the on or off flag
        // is not flipped either.
        var tmpAnimator = scoreHelpTooltip.GetComponent<Animator>();

        if (tmpAnimator != null)
        {
            if (_isScoreHelpWindowHelpOn)
            {
                tmpAnimator.SetTrigger("off");
            }
            else
            {
                tmpAnimator.SetTrigger("on");
            }

            _isScoreHelpWindowHelpOn = !_isScoreHelpWindowHelpOn;
        }
    }

    private void OnClickGuildWarApplyButton()
    {
        // Pushes the guild war selection window with no arguments.
        WindowManager.instance.PushWindow<GuildWarSelectUserWindow>();
    }
    private void OnClickUpdateProtector()
    {
        
    }

    /// <summary>
    /// The tooltip object is activated so its Animator can play. The "off" state is jumped to its
    /// end at normalized time 1, so the tooltip shows closed at once. The flag is cleared so the
    /// next click sends "on".
    /// </summary>
    private void DeactivateScoreHelpWindow()
    {
        var tmpAnimator = scoreHelpTooltip.GetComponent<Animator>();

        if (tmpAnimator != null)
        {
            scoreHelpTooltip.SetActive(true);
            tmpAnimator.Play("off", 0, 1.0f);
            _isScoreHelpWindowHelpOn = false;
        }
    }

    /// <summary>
    /// Waits two frames so the grid's reposition has run. It then resets the drag panel's scroll to
    /// its start. The target must carry a UIDraggablePanel, and an inactive target is skipped.
    /// </summary>
    public IEnumerator RefreshList(Transform targetTrans)
    {
        yield return null;
        yield return null;

        if (targetTrans != null && targetTrans.gameObject.activeInHierarchy == true)
        {
            targetTrans.GetComponent<UIDraggablePanel>().SetDragAmount(0, 0, false);
        }
    }

    /// <summary>
    /// Removes the front popup from the popup queue.
    /// </summary>
    private void ClosePopupHandler(object arg)
    {
        PopupManager.instance.Dequeue();
    }
}
