/*
 * Shows another player's profile in a popup and wires its buttons to friend, guild, chat-block and
 * training actions. Init hides the frame and starts a chain of callbacks: refresh the local
 * player's guild fields from the server, refresh the friend list, then load the target user from
 * the social cache or the server. CreateUserInfo fills the labels and sets which buttons are
 * visible from both players' guild data and the game mode. The buttons open confirmation popups,
 * send requests and, on success, reset cached timestamps and refresh whichever window is current.
 * Most steps read or write the shared player data reached through Main.instance.
 */
using UnityEngine;
using System.Collections.Generic;
using LocalizationSystem;
using Player.Guild;
using Player.Social;

/// <summary>
/// Popup that uses the same InitArguments for its whole life. _userInfo is null until
/// CreateUserInfo runs, so every button handler that reads it expects the load chain to have
/// finished first.
/// </summary>
public class UserInfoPopup : BasePopup {

    /// <summary>
    /// Settings passed to Init. Init ignores any argument that is not of this struct type.
    /// </summary>
    public struct InitArguments {
        public VisitUserDelegate visitUserButtonClickHandler;
        /// <summary>
        /// Boxed uid of the user being shown. It is cast to long in GetUserInfoData and in the
        /// delete and ban callbacks, so it must hold a boxed long or the cast throws.
        /// </summary>
        public object visitButtonArg;
        public bool isWaitingFriend;
        public bool isOpenedGuildInfoWindow;
        public bool isOpenedChattingWindow;
    }

    public delegate void VisitUserDelegate(object arg);

    /// <summary>
    /// Thirty days in milliseconds: 30 × 24 × 60 × 60 × 1000 = 2,592,000,000. It is added to the
    /// last interaction timestamp, so it assumes server timestamps are on the same millisecond
    /// scale.
    /// </summary>
    const long Month = 30L * 24L * 60L * 60L * 1000L;

    public GameObject frame;

    public UILabel titleLabel;
    public UILabel nicknameLabel;
    public UILabel levelLabel;
    public UILabel trophyLabel;
    public UILabel guildnameLabel;
    public UITexture guildSymbol;
    public UILabel lastVisitTimeLabel;
    public UIImageButton visitButton;
    public UIImageButton manageFriendButton;
    public UIImageButton manageFriendWaitingButton;
    public UIImageButton guildInfoButton;
    public UIImageButton guildInfoButtonDisabled;
    public UIImageButton banButton;
    public UIImageButton inviteButton;
    public UIImageButton inviteButtonDisabled;
    public UILabel visitButtonLabel;
    public UIImageButton changePositionButton;
    public UILabel manageFriendButtonLabel;
    public GameObject buttonGo;
    public GameObject blockChatUserButtonGo;

    public GameObject traniningButtonGo;


    /// <summary>
    /// Argument handed to visitUserButtonClickHandler. CreateUserInfo copies it from
    /// InitArguments.visitButtonArg.
    /// </summary>
    private object _visitDelegateParam;

    /// <summary>
    /// Copy of InitArguments.isWaitingFriend taken in CreateUserInfo. UpdateFriendButtonUI reads it
    /// to show the waiting button.
    /// </summary>
    private bool _isWaitingFriend;

    /// <summary>
    /// Stops the visit handler from firing twice. Init clears it, and the first visit click sets
    /// it.
    /// </summary>
    private bool _visitButtonClicked;

    /// <summary>
    /// Profile being shown. It comes from the social cache or from a server reply, and every action
    /// reads its uid and guild fields.
    /// </summary>
    private GuildUserInfo _userInfo;

    /// <summary>
    /// Arguments from the most recent Init. Later callbacks read visitButtonArg and the window
    /// flags from it.
    /// </summary>
    private InitArguments _initArgs;

    /// <summary>
    /// CreateUserInfo assigns the caller's handler here with "=", so any earlier subscriber is
    /// replaced rather than added to.
    /// </summary>
    public event VisitUserDelegate visitUserButtonClickHandler;
    
	/// <summary>
	/// Sets the layout for the chat context, then starts the load chain. Nothing else is shown
	/// until that chain ends in CreateUserInfo.
	/// </summary>
	public override void Init (object arg)
    {
        base.Init(arg);
        // If the argument is missing or of another type, the popup is left after base.Init only:
        // no reset, no layout change and no load.
        if(false == (arg is InitArguments))
        {
            return;
        }
        // The frame stays hidden until CreateUserInfo, so partly filled labels are never shown. If
        // any step of the chain stops early, the frame stays hidden.
        frame.SetActive(false);
        _initArgs = (InitArguments)arg;
        // Reset here because the popup object can be opened again, and the flag would otherwise
        // still block the visit handler.
        _visitButtonClicked = false;
        
        // When opened from the chat window, the button row moves left by 120 units to make room
        // for the block-chat button. Otherwise the row sits at its origin and that button is
        // hidden.
        if(_initArgs.isOpenedChattingWindow == true)
        {
            buttonGo.transform.localPosition = new Vector3(-120.0f, 0.0f, 0.0f);

            blockChatUserButtonGo.SetActive(true);

        }
        else
        {
            buttonGo.transform.localPosition = Vector3.zero;
            blockChatUserButtonGo.SetActive(false);
        }
        // First step of the chain. The local player's guild state must be fresh before the
        // target's guild buttons are chosen, because UpdateGuildActionButtonUI compares the two.
        RefreshMyBasicData();
    }

    //1. 내 정보 갱신
    public void RefreshMyBasicData()
    {
        // The reply goes to DidOnRequestReadSelect, which continues the chain.
        NetworkManager.instance.RequestReadSelect(DidOnRequestReadSelect);
    }

    /// <summary>
    /// Copies guild fields from the reply into the local player's basicData, then moves on to the
    /// friend list. On any error it returns and the chain stops, so the popup stays hidden.
    /// </summary>
    public void DidOnRequestReadSelect(ServerErrorType errorType, Dictionary<string, object> dic)
    {
        //받는 즉시 최신 데이터로 갱신한다.
        if(errorType != ServerErrorType.SUCCESS)
            return;
        
        //서버로부터 받은 guild uid 가 0이 아니면 길드에 가입한 상태로 판단
        //0이면 길드에 가입하지 않은 상태

        Dictionary<string, object> basicData = dic.GetObject("basicData") as Dictionary<string, object>;
        // Each field is written only when its key is present. A missing key keeps the previous
        // local value instead of clearing it.
        if(basicData != null)
        {
            if(basicData.ContainsKey("guildUid") == true)
            {
                Main.instance.myPlayerDataManager.playerData.basicData.guildUid = basicData.GetLong("guildUid");
            }

            if(basicData.ContainsKey("isMaster") == true)
            {
                Main.instance.myPlayerDataManager.playerData.basicData.isMaster = basicData.GetBool("isMaster");
            }

            if(basicData.ContainsKey("GUILD_ROLE") == true)
            {
                Main.instance.myPlayerDataManager.playerData.basicData.guildRole = basicData.GetString("GUILD_ROLE");
            }

            if(basicData.ContainsKey("GUILD_NAME") == true)
            {
                Main.instance.myPlayerDataManager.playerData.basicData.guildName = basicData.GetString("GUILD_NAME");
            }
            if(basicData.ContainsKey("GUILD_SYMBOL") == true)
            {
                Main.instance.myPlayerDataManager.playerData.basicData.guildSymbol = basicData.GetString("GUILD_SYMBOL");
            }

        }

        // Runs even when basicData is absent from the reply, so a success without that entry still
        // goes on to load the target user.
        GetFriendList();
    }
    
    public void GetFriendList()
    {
        // RefreshFriendList calls GetUserInfoData back. The friend list is refreshed before the
        // friend button's label is chosen from IsFriend.
        Main.instance.myPlayerDataManager.playerData.socialData.RefreshFriendList(GetUserInfoData);
    }

    //2. 상대방 정보 갱신
    public void GetUserInfoData()
    {
        // Uid of the user being shown, unboxed from the init arguments.
        long lastVisitedUserUid = (long)_initArgs.visitButtonArg;

        // The cached profile is used only when an entry exists and it is younger than
        // userInfoCachingTime. For example, with a caching time of 60000 and an entry cached 30000
        // ago, it is reused. At exactly 60000 the check fails and the server is asked again.
        if(Main.instance.myPlayerDataManager.playerData.socialData.isExistCachingUser(lastVisitedUserUid) == true
           && ZALLELOR.instance.serverTimestamp.GetDuration(Main.instance.myPlayerDataManager.playerData.socialData.GetCachingUser(lastVisitedUserUid).lastCachedTime) < ConfigDataTable.instance.userInfoCachingTime)
        {
            _userInfo = Main.instance.myPlayerDataManager.playerData.socialData.GetCachingUser(lastVisitedUserUid);
            CreateUserInfo();

        }
        else
        {
            // A cache miss or a stale entry goes to the server. DidOnRequestUserInfo stores the
            // reply in the cache and then builds the view.
            NetworkManager.instance.RequestUserInfo(lastVisitedUserUid, DidOnRequestUserInfo);
        }
    }

    /// <summary>
    /// Last step of the load chain. It shows the frame, fills the labels, takes over the visit
    /// handler, then sets the guild, chat, training, guild-action and friend buttons from _userInfo
    /// and the local player's data.
    /// </summary>
    public void CreateUserInfo()
    {
        frame.SetActive(true);

        // Captured here rather than in Init, so UpdateFriendButtonUI reads the value belonging to
        // this display.
        _isWaitingFriend = _initArgs.isWaitingFriend;

        if(nicknameLabel != null)
        {
            nicknameLabel.text  = _userInfo.nickName;
        }

        if(levelLabel != null)
        {
            levelLabel.text     = _userInfo.level.ToString();
        }

        if(trophyLabel != null)
        {
            trophyLabel.text    = _userInfo.trophy.ToString();
        }

        if(guildnameLabel != null)
        {
            // A guild uid above zero means the user is in a guild. Zero or below gets the no-guild
            // symbol and label.
            if(_userInfo.guildUid > 0)
            {
                guildnameLabel.text = _userInfo.guildName;
                Main.instance.myPlayerDataManager.playerData.basicData.OutGuildTextureImage(guildSymbol, _userInfo.guildIconName);
            }
            else
            {             
                Main.instance.myPlayerDataManager.playerData.basicData.SetNoGuildUserInfo(guildSymbol, guildnameLabel);
            }
        }

        if(lastVisitTimeLabel != null)
        {
            // The time text is shown only if the last interaction is less than Month before the
            // current server time. For example, an interaction 10 days ago passes (last +
            // 2,592,000,000 is still in the future), while one 31 days ago falls through to the
            // "none" text.
            if(_userInfo.lastInteractionTime + Month > ZALLELOR.instance.serverTimestamp.GetCurrentServerTimestamp())
            {
                string remainingTime = ZALLELOR.instance.serverTimestamp.GetRemainingTimeToShortString(ZALLELOR.instance.serverTimestamp.GetDuration(_userInfo.lastInteractionTime));
                // An empty duration string also falls back to the "none" text, so the format
                // string is never filled with an empty value.
                if(string.IsNullOrEmpty(remainingTime))
                {
                    lastVisitTimeLabel.text = LocalizationTable.instance.GetString(LocalizationType.FriendWindow_LastInteractionNone);
                }
                else
                {
                    lastVisitTimeLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.FriendWindow_LastInteraction), remainingTime);
                }
            }
            else
            {
                lastVisitTimeLabel.text = LocalizationTable.instance.GetString(LocalizationType.FriendWindow_LastInteractionNone);
            }
        }

        // Handler and argument are taken only when a visit button exists. Without one, the visit
        // handler is left as it was.
        if(visitButton != null)
        {
            _visitDelegateParam = _initArgs.visitButtonArg;
            this.visitUserButtonClickHandler = _initArgs.visitUserButtonClickHandler;
        }

        // Exactly one of three guild buttons is shown. Change-position appears when the local
        // player is master of the target's guild, the info button appears for any other guild, and
        // the disabled info button appears when the target has no guild.
        if(guildInfoButton != null)
        {
            long guildUid = _userInfo.guildUid;
            if(guildUid > 0)
            {
                if(Main.instance.myPlayerDataManager.playerData.basicData.isMaster == true
                   && guildUid == Main.instance.myPlayerDataManager.playerData.basicData.guildUid)
                {
                    changePositionButton.gameObject.SetActive(true);
                    guildInfoButton.gameObject.SetActive(false);
                    guildInfoButtonDisabled.gameObject.SetActive(false);
                }
                else
                {
                    changePositionButton.gameObject.SetActive(false);
                    guildInfoButton.gameObject.SetActive(true);
                    guildInfoButtonDisabled.gameObject.SetActive(false);
                }
            }
            else
            {
                changePositionButton.gameObject.SetActive(false);
                guildInfoButton.gameObject.SetActive(false);
                guildInfoButtonDisabled.gameObject.SetActive(true);
                // The component is disabled as well as shown. The comment below says that without
                // this, or an explicit colour, the button's colour changes when it resets to its
                // default state.
                guildInfoButtonDisabled.enabled = false;
            }
            //false일경우 class에서 초기상태값으로 만드는데 색이 바뀜. 따라서 enable은
            //false로 명시적으로 해주던지 아니면 컬러 세팅을 하던지 해줘야한다.            
        }
        
        // Only in the chat context is the block button's state set, and only when the current
        // window really is the global chat window.
        if(_initArgs.isOpenedChattingWindow == true)
        {
            GlobalChattingWindow globalChattingWindow = WindowManager.instance.curWindow as GlobalChattingWindow;
            if(globalChattingWindow != null)
            {
                // The block button is enabled exactly when isEnableBlock for this uid returns
                // false.
                if(globalChattingWindow.isEnableBlock(_userInfo.uid) == true)
                {
                    blockChatUserButtonGo.GetComponent<UIImageButton>().isEnabled = false;
                }
                else
                {
                    blockChatUserButtonGo.GetComponent<UIImageButton>().isEnabled = true;
                }
            }
        }



        // Training is offered only for members of the local player's guild, using
        // guildDataManager's guild uid, and only while the game is in BUILD mode.
        if(_userInfo.guildUid > 0 && _userInfo.guildUid == Main.instance.guildDataManager.myGuildData.guildUid && Main.instance.gameMode == Main.GameModeType.BUILD)
        {
            traniningButtonGo.SetActive(true);
        }
        else
        {
            traniningButtonGo.SetActive(false);
        }


        // The target's role comes from guildStatus, which is parsed as a localization string. The
        // local player's role is parsed from a server string inside UpdateGuildActionButtonUI.
        GuildUserRoleType convertedTargetRole = Main.instance.myPlayerDataManager.playerData.basicData.GetGuildRoleFromLocalizationString(_userInfo.guildStatus);
        UpdateGuildActionButtonUI(convertedTargetRole);

        UpdateFriendButtonUI();
    }
    
    /// <summary>
    /// Shows either the waiting button or the manage button. When the manage button is shown, its
    /// label says delete for a friend and request for anyone else.
    /// </summary>
    public void UpdateFriendButtonUI()
    {
        // A pending request is detected from the init flag or from the local record of sent
        // requests, so a request made in this session counts too.
        if(_isWaitingFriend == true || Main.instance.myPlayerDataManager.isAlreadyRequestFriend(_userInfo.uid) == true)
        {
            manageFriendButton.gameObject.SetActive(false);
            manageFriendWaitingButton.gameObject.SetActive(true);
            // Disabled as well as shown, the same way as the disabled guild info button above.
            manageFriendWaitingButton.enabled = false;
        }
        else
        {
            manageFriendButton.gameObject.SetActive(true);
            manageFriendWaitingButton.gameObject.SetActive(false);

            if(Main.instance.myPlayerDataManager.playerData.socialData.IsFriend(_userInfo.uid) == true)
            {
                manageFriendButtonLabel.text = LocalizationTable.instance.GetString(LocalizationType.FriendDeletePopup_Title);
            }
            else
            {
                manageFriendButtonLabel.text = LocalizationTable.instance.GetString(LocalizationType.FriendWindow_RequestButton);
            }
        }
    }

    /// <summary>
    /// Sets ban and invite visibility from the local player's role, the target's guild and
    /// isRepaired, and from whether both players share a guild. Guild game modes then hide every
    /// guild button, including the ones CreateUserInfo showed.
    /// </summary>
    public void UpdateGuildActionButtonUI(GuildUserRoleType targetUserRole)
    {
        // The local player's role is parsed from the server-format guildRole that
        // DidOnRequestReadSelect refreshed. A role matching no case leaves all three buttons
        // unchanged.
        GuildUserRoleType myUserRole = Main.instance.myPlayerDataManager.playerData.basicData.GetGuildRoleFromServerString(Main.instance.myPlayerDataManager.playerData.basicData.guildRole);

        switch(myUserRole)
        {
            // Newbies and members get neither ban nor invite buttons.
            case GuildUserRoleType.NEWBIE:
            case GuildUserRoleType.MEMBER:
            {
                banButton.gameObject.SetActive(false);
                inviteButton.gameObject.SetActive(false);
                inviteButtonDisabled.gameObject.SetActive(false);
            }
            break;

            case GuildUserRoleType.ELITE:
            {
                // For ELITE, VICE and MASTER, an unrepaired target always gets the disabled invite
                // button. A repaired target with no guild gets the live invite button.
                if(_userInfo.isRepaired == true)
                {
                    if(_userInfo.guildUid <= 0)
                    {
                        inviteButton.gameObject.SetActive(true);
                        inviteButtonDisabled.gameObject.SetActive(false);
                        banButton.gameObject.SetActive(false);
                    }
                    else
                    {
                        inviteButton.gameObject.SetActive(false);
                        inviteButtonDisabled.gameObject.SetActive(true);
                        banButton.gameObject.SetActive(false);
                    }
                }
                else
                {
                    inviteButton.gameObject.SetActive(false);
                    inviteButtonDisabled.gameObject.SetActive(true);
                    banButton.gameObject.SetActive(false);
                }
            }
            break;

            case GuildUserRoleType.VICE:
            {
                if(_userInfo.isRepaired == true)
                {
                    if(_userInfo.guildUid <= 0)
                    {
                        inviteButton.gameObject.SetActive(true);
                        inviteButtonDisabled.gameObject.SetActive(false);
                        banButton.gameObject.SetActive(false);
                    }
                    else
                    {
                        if(Main.instance.myPlayerDataManager.playerData.basicData.guildUid == _userInfo.guildUid)
                        {
                            // A vice may ban only members and newbies of the same guild. Higher
                            // roles in that guild get the disabled invite button instead.
                            if(targetUserRole == GuildUserRoleType.MEMBER
                               || targetUserRole == GuildUserRoleType.NEWBIE)
                            {                            
                                banButton.gameObject.SetActive(true);                                
                                inviteButton.gameObject.SetActive(false);
                                inviteButtonDisabled.gameObject.SetActive(false);
                            }
                            else
                            {
                                inviteButton.gameObject.SetActive(false);
                                inviteButtonDisabled.gameObject.SetActive(true);
                                banButton.gameObject.SetActive(false);
                            }
                        }
                        else
                        {
                            inviteButton.gameObject.SetActive(false);
                            inviteButtonDisabled.gameObject.SetActive(true);
                            banButton.gameObject.SetActive(false);
                        }
                    }
                }
                else
                {
                    inviteButton.gameObject.SetActive(false);
                    inviteButtonDisabled.gameObject.SetActive(true);
                    banButton.gameObject.SetActive(false);
                }
            }
            break;

            case GuildUserRoleType.MASTER:
            {
                if(_userInfo.isRepaired == true)
                {
                    if(_userInfo.guildUid <= 0)
                    {
                        inviteButton.gameObject.SetActive(true);
                        inviteButtonDisabled.gameObject.SetActive(false);
                        banButton.gameObject.SetActive(false);
                    }
                    else
                    {
                        // A master may ban anyone in the same guild except themself. The uid check
                        // stops the ban button from appearing on the master's own profile.
                        if(Main.instance.myPlayerDataManager.playerData.basicData.guildUid == _userInfo.guildUid && Main.instance.myPlayerDataManager.playerData.userId != _userInfo.uid)
                        {
                            banButton.gameObject.SetActive(true);
                            inviteButton.gameObject.SetActive(false);
                            inviteButtonDisabled.gameObject.SetActive(false);
                        }
                        else
                        {
                            inviteButton.gameObject.SetActive(false);
                            inviteButtonDisabled.gameObject.SetActive(true);
                            banButton.gameObject.SetActive(false);
                        }
                    }
                }
                else
                {
                    inviteButton.gameObject.SetActive(false);
                    inviteButtonDisabled.gameObject.SetActive(true);
                    banButton.gameObject.SetActive(false);
                }
            }
            break;
        }


        // In GUILD and GUILD_FORT modes, all six guild-related buttons are hidden, whatever the
        // switch above and CreateUserInfo chose.
        if(Main.instance.gameMode == Main.GameModeType.GUILD || Main.instance.gameMode == Main.GameModeType.GUILD_FORT)
        {
            inviteButton.gameObject.SetActive(false);
            inviteButtonDisabled.gameObject.SetActive(false);
            banButton.gameObject.SetActive(false);
            changePositionButton.gameObject.SetActive(false);
            guildInfoButton.gameObject.SetActive(false);
            guildInfoButtonDisabled.gameObject.SetActive(false);
        }
        
    }

    /// <summary>
    /// Clears the text labels so a reopened popup does not show the previous user while the new
    /// load chain runs.
    /// </summary>
    public override void Close()
    {
        base.Close();
        titleLabel.text = null;
        nicknameLabel.text = null;
        guildnameLabel.text = null;
        levelLabel.text = null;
        trophyLabel.text = null;
        lastVisitTimeLabel.text = null;
    }

    /// <summary>
    /// The back button uses the same path as the close button, dequeuing this popup.
    /// </summary>
    public override void BackButton()
    {
        OnClickCloseButton();
    }

    //친구방문
    void OnClickVisitButton()
    {
        // The handler fires once per Init. A second click is ignored until the next Init clears
        // _visitButtonClicked.
        if(this.visitUserButtonClickHandler != null
           && _visitButtonClicked == false)
        {
            this.visitUserButtonClickHandler(_visitDelegateParam);
           _visitButtonClicked = true;
        }
    }

    //친구관리하기
    void OnClickManageFriendButton()
    {
        // This popup is dequeued before the delete or request confirmation is enqueued. The branch
        // reads IsFriend at click time, not the label chosen earlier.
        OnClickCloseButton();

        if(Main.instance.myPlayerDataManager.playerData.socialData.IsFriend(_userInfo.uid) == true)
        {
            OnClickDeleteButton();
            //친구 삭제 행위에 대한 처리
        }
        else
        {
            OnClickRequestButton();
            //친구 요청
        }
    }

    //친구요청
    void OnClickRequestButton()
    {
        // Confirmation popup. Confirm sends the request and cancel only closes it.
        TwoButtonPopup.InitArguments initArgs = new TwoButtonPopup.InitArguments();
        initArgs.titleText              = LocalizationTable.instance.GetString(LocalizationType.FriendPopup_RequestSendTitle);
        initArgs.descText               = string.Format(LocalizationTable.instance.GetString(LocalizationType.FriendPopup_RequestSendDesc), _userInfo.nickName);
        initArgs.resourceType           = BasePopup.ResourceType.NONE;
        initArgs.firstButtonText        = LocalizationTable.instance.GetString(LocalizationType.Popup_Confirm);
        initArgs.firstButtonClickHandler = ConfirmRequest;
        initArgs.firstButtonArg         = null;
        initArgs.secondButtonText       = LocalizationTable.instance.GetString(LocalizationType.Popup_Cancel);
        initArgs.secondButtonClickHandler = ClosePopup;
        initArgs.secondButtonArg          = null;
        PopupManager.instance.Enqueue<TwoButtonPopup>(initArgs, BasePopup.PopupType.NORMAL);
    }
    void ConfirmRequest(object arg)
    {
        // Closes the confirmation popup before the request is sent.
        PopupManager.instance.Dequeue();
        NetworkManager.instance.RequestFriendRequest(_userInfo.uid, DidFriendRequest);
    }

    //친구요청 완료
    public void DidFriendRequest(ServerErrorType errorType, object data)
    {
        // On failure the server error is shown for 5 seconds and nothing local changes.
        if(errorType != ServerErrorType.SUCCESS)
        {
            NetworkManager.instance.ShowSystemMessageServerError(errorType, 5.0f);
            return;
        }

        // Records the sent request locally so UpdateFriendButtonUI shows waiting for this uid. It
        // also resets the recommend-list timestamp, presumably so that list is fetched again.
        Main.instance.myPlayerDataManager.AddRequestFriendList(_userInfo.uid);
        Main.instance.myPlayerDataManager.playerData.socialData.ResetRecommendFriendConnectedTime();

        OneButtonPopup.InitArguments initArgs = new OneButtonPopup.InitArguments();
        initArgs.titleText          = LocalizationTable.instance.GetString(LocalizationType.FriendPopup_RequestSentTitle);
        initArgs.descText           = LocalizationTable.instance.GetString(LocalizationType.FriendPopup_RequestSentDesc);
        initArgs.resourceType       = BasePopup.ResourceType.NONE;
        initArgs.buttonText         = LocalizationTable.instance.GetString(LocalizationType.Popup_Confirm);
        // Both the button and the close icon dequeue the popup and drop this user from an open
        // friends window's recommendations.
        initArgs.buttonClickHandler = ClosePopupAndRefreshFriendRecommendList;
        initArgs.closeButtonClilckHandler = ClosePopupAndRefreshFriendRecommendList;
        
        PopupManager.instance.Enqueue<OneButtonPopup>(initArgs, BasePopup.PopupType.NORMAL);
    }

    //친구삭제
    void OnClickDeleteButton()
    {
        // Confirmation popup for deleting a friend. Confirm sends the delete and cancel only
        // closes it.
        TwoButtonPopup.InitArguments initArgs = new TwoButtonPopup.InitArguments();
        initArgs.titleText              = LocalizationTable.instance.GetString(LocalizationType.FriendDeletePopup_Title);
        initArgs.descText               = string.Format(LocalizationTable.instance.GetString(LocalizationType.FriendDeletePopup_Desc), _userInfo.nickName);
        initArgs.resourceType           = BasePopup.ResourceType.NONE;
        initArgs.firstButtonText        = LocalizationTable.instance.GetString(LocalizationType.FriendDeletePopup_Delete);
        initArgs.firstButtonArg         = null;
        initArgs.firstButtonClickHandler = OnClickDeleteConfirm;
        initArgs.secondButtonText       = LocalizationTable.instance.GetString(LocalizationType.Popup_Cancel);
        initArgs.secondButtonArg        = null;
        initArgs.secondButtonClickHandler = ClosePopup;
        
        PopupManager.instance.Enqueue<TwoButtonPopup>(initArgs, BasePopup.PopupType.NORMAL);
    }
    void OnClickDeleteConfirm(object arg)
    {
        // Closes the confirmation popup before the delete request is sent.
        PopupManager.instance.Dequeue();
        NetworkManager.instance.RequestFriendDelete(_userInfo.uid, DidOnClickDeleteButton);
    }

    /// <summary>
    /// After a successful delete, resets the friend-list timestamp and drops the cached profile, so
    /// the next open fetches fresh data.
    /// </summary>
    public void DidOnClickDeleteButton(ServerErrorType errorType, object data)
    {
        if(errorType != ServerErrorType.SUCCESS)
        {
            NetworkManager.instance.ShowSystemMessageServerError(errorType, 5.0f);
            return;
        }

        // The cache key comes from the init arguments, which hold the same uid that
        // GetUserInfoData used.
        long lastVisitedUserUid = (long)_initArgs.visitButtonArg;

        Main.instance.myPlayerDataManager.playerData.socialData.ResetFriendConnectedTime();
        Main.instance.myPlayerDataManager.playerData.socialData.RemoveUserInfoFromCache(lastVisitedUserUid);

        OneButtonPopup.InitArguments initArgs = new OneButtonPopup.InitArguments();
        initArgs.titleText          = LocalizationTable.instance.GetString(LocalizationType.FriendPopup_RequestDeletedTitle);
        initArgs.descText           = LocalizationTable.instance.GetString(LocalizationType.FriendPopup_RequestDeletedDesc);
        initArgs.resourceType       = BasePopup.ResourceType.NONE;
        initArgs.buttonText         = LocalizationTable.instance.GetString(LocalizationType.Popup_Confirm);
        // Both dismiss paths refresh an open friends window and close this result popup.
        initArgs.buttonClickHandler = ClosePopupAndRefreshFriendList;
        initArgs.closeButtonClilckHandler = ClosePopupAndRefreshFriendList;
        
        PopupManager.instance.Enqueue<OneButtonPopup>(initArgs, BasePopup.PopupType.NORMAL);
    }

    //길드정보
    void OnClickGuildInfoButton()
    {
        // Nothing happens when the target has no guild. Only with a guild is this popup closed
        // before a window is pushed.
        long guildUid = _userInfo.guildUid;
        if(guildUid > 0)
        {
            PopupManager.instance.Dequeue();

            // The local player's own guild opens the member management window on its info tab. Any
            // other guild opens the info window by uid.
            if(Main.instance.myPlayerDataManager.playerData.basicData.guildUid > 0
               && guildUid == Main.instance.myPlayerDataManager.playerData.basicData.guildUid)
            {
                //내 길드면 길드원 가입관리 창으로 연결한다.
                GuildJoinUserWindow.InitArguments initArgs = new GuildJoinUserWindow.InitArguments();
                initArgs.setGuildInfoTab  = true;
                WindowManager.instance.PushWindow<GuildJoinUserWindow>(initArgs, true);
            }
            else
            {
                WindowManager.instance.PushWindow<GuildInfoWindow>(guildUid, true);
            }
        }
    }

    //길드에서 추방
    void OnClickBanButton()
    {
        // This popup is closed first. The yes/no prompt then calls RequestBanUser on confirmation.
        PopupManager.instance.Dequeue();
        PopupManager.instance.ShowMessageYesNo(LocalizationType.UserInfoPopup_BanPopup_Title, LocalizationType.UserInfoPopup_BanPopup_Desc, RequestBanUser, null, BasePopup.PopupType.NORMAL, true, false);
    }
    void RequestBanUser(object arg)
    {
        //길드 추방 API호출
        Dictionary<string, object> parameter = new Dictionary<string, object>();
        // The ban uses the target's guild uid. The ban button is shown only when that matches the
        // local player's guild.
        parameter.Add("guild_uid", _userInfo.guildUid);        
        parameter.Add("member_uid", _userInfo.uid);
        
        NetworkManager.instance.RequestGuildUserBan(parameter, DidOnRequestBanUser); 
    }

    public void DidOnRequestBanUser(ServerErrorType errorType, object data)
    {
        if(errorType != ServerErrorType.SUCCESS)
        {
            NetworkManager.instance.ShowSystemMessageServerError(errorType, 5.0f);
            return;
        }

        // After a successful ban, resets chat and guild-info timestamps and drops the target's
        // cached profile.
        long lastVisitedUserUid = (long)_initArgs.visitButtonArg;

        Main.instance.myPlayerDataManager.playerData.basicData.ResetChatConnectedTime();
        Main.instance.myPlayerDataManager.playerData.basicData.ResetGuildInfoConnectedTime();
        Main.instance.myPlayerDataManager.playerData.socialData.RemoveUserInfoFromCache(lastVisitedUserUid);
        
        // An open member management window is refreshed on whichever tab is checked. The info tab
        // is deactivated before being reopened.
        bool refreshedGuildTabButton = WindowManager.instance.curWindow is GuildJoinUserWindow;
        if(refreshedGuildTabButton == true)
        {
            GuildJoinUserWindow guildJoinUserWindow = WindowManager.instance.GetWindow<GuildJoinUserWindow>();
            if(guildJoinUserWindow.chatTabButton.isChecked == true)
            {
                guildJoinUserWindow.OnClickChatTabButton();
            }
            else
            {
                guildJoinUserWindow.infoTab.SetActive(false);
                guildJoinUserWindow.OnClickInfoTabButton();
            }
        }

        // An open guild info window reloads its data so the banned member no longer appears.
        bool refreshedGuildInfo = WindowManager.instance.curWindow is GuildInfoWindow;
        if(refreshedGuildInfo == true)
        {
            GuildInfoWindow guildInfoWindow = WindowManager.instance.GetWindow<GuildInfoWindow>();
            guildInfoWindow.RefreshGuildInfo();
        }

        NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.Guild_GuildBanMessage), 5.0f);
    }

    //길드 초대
    void OnClickInviteButton(object arg)
    {        
        // The server check is repeated here: an invite is sent only for a target without a guild,
        // and only by an elite, vice or master.
        GuildUserRoleType currentUserRole = Main.instance.myPlayerDataManager.playerData.basicData.GetGuildRoleFromServerString(Main.instance.myPlayerDataManager.playerData.basicData.guildRole);

        if(_userInfo.guildUid <= 0)
        {
            if(currentUserRole == GuildUserRoleType.MASTER
               || currentUserRole == GuildUserRoleType.VICE
               || currentUserRole == GuildUserRoleType.ELITE)
            {
                NetworkManager.instance.RequestGuildInvite(_userInfo.uid, DidOnRequestInvitation);
            }
        }
    }

    public void DidOnRequestInvitation(ServerErrorType errorType, object data)
    {
        // The popup is dequeued before the result is checked, so it closes on both success and
        // failure.
        PopupManager.instance.Dequeue();

        if(errorType != ServerErrorType.SUCCESS)
        {
            NetworkManager.instance.ShowSystemMessageServerError(errorType, 5.0f);
            return;
        }

        NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_InviteDone), 5.0f);
    }

    //길드초대(비활성화)
    void OnClickGuildInviteDisabledButton(object arg)
    {
        // Explains why the invite is disabled. Unrepaired is reported first, then an existing
        // guild. A repaired target with no guild gets no message.
        GuildUserRoleType currentUserRole = Main.instance.myPlayerDataManager.playerData.basicData.GetGuildRoleFromServerString(Main.instance.myPlayerDataManager.playerData.basicData.guildRole);

        if(currentUserRole == GuildUserRoleType.MASTER
           || currentUserRole == GuildUserRoleType.VICE
           || currentUserRole == GuildUserRoleType.ELITE)
        {
            if(_userInfo.isRepaired == false)
            {
                NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.UserInfoPopup_InviteErrorMessageByNotFixGuildhall), 5.0f);
            }
            else
            {
                if(_userInfo.guildUid > 0)
                {
                    NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.UserInfoPopup_InviteErrorMessageByAlreadyJoin), 5.0f);
                }
            }
        }
    }

    //직위 변경
    void OnClickChangePositionButton(object arg)
    {

        // Closes this popup and opens the position editor. The chosen role comes back to
        // OnClickConfirmPosition as a localization string.
        PopupManager.instance.Dequeue();

        GuildPositionSettingPopup.InitArguments initArgs = new GuildPositionSettingPopup.InitArguments();
        initArgs.confirmPositionClickHandler = OnClickConfirmPosition;
        initArgs.userInfo = this._userInfo;
        initArgs.confirmButtonArg = this._userInfo.uid;
        
        GuildUserRoleType convertedCurrentRole = Main.instance.myPlayerDataManager.playerData.basicData.GetGuildRoleFromLocalizationString(_userInfo.guildStatus);
        // A newbie is shown as a member in the editor. Any other role passes its original
        // guildStatus string through unchanged.
        if(convertedCurrentRole == GuildUserRoleType.NEWBIE)
        {
            convertedCurrentRole = GuildUserRoleType.MEMBER;
            initArgs.currentRole = Main.instance.myPlayerDataManager.playerData.basicData.ConvertRoleTypeToLocalizationString(convertedCurrentRole);
        }
        else
        {
            initArgs.currentRole = this._userInfo.guildStatus;
        }

        PopupManager.instance.Enqueue<GuildPositionSettingPopup>(initArgs, BasePopup.PopupType.NORMAL);
    }

    void OnClickConfirmPosition(object arg)
    {
        PopupManager.instance.Dequeue();

        // The argument is the role's localization string and is parsed back into a role type.
        string role = (string)arg;
        GuildUserRoleType roleType = Main.instance.myPlayerDataManager.playerData.basicData.GetGuildRoleFromLocalizationString(role);

        // Handing over master first needs a non-closable yes/no confirmation. Every other role is
        // sent at once.
        if(roleType == GuildUserRoleType.MASTER)
        {
            //길드장 주기 한정
            TwoButtonPopup.InitArguments initArgs = new TwoButtonPopup.InitArguments();
            initArgs.titleText              = LocalizationTable.instance.GetString(LocalizationType.GuildHandOverPopup_Title);
            initArgs.descText               = string.Format(LocalizationTable.instance.GetString(LocalizationType.GuildHandOverPopup_Desc), _userInfo.nickName, Main.instance.myPlayerDataManager.playerData.basicData.guildName);
            initArgs.disableClose           = true;
            initArgs.resourceType           = BasePopup.ResourceType.NONE;
            // The chosen role string is passed through so RequestGuildRoleChange receives the same
            // argument on either path.
            initArgs.firstButtonArg         = arg; 
            initArgs.firstButtonText        = LocalizationTable.instance.GetString(LocalizationType.GuildJoinUserWindow_LeavePopup_Yes);
            initArgs.firstButtonClickHandler = RequestGuildRoleChange;
            initArgs.secondButtonClickHandler = ClosePopup;
            initArgs.secondButtonText       = LocalizationTable.instance.GetString(LocalizationType.GuildJoinUserWindow_LeavePopup_No);
            PopupManager.instance.Enqueue<TwoButtonPopup>(initArgs, BasePopup.PopupType.NORMAL);
        }
        else
        {
            RequestGuildRoleChange(arg);
        }
    }

    void RequestGuildRoleChange(object arg)
    {
        // Dequeues the popup on top, which is the position editor or the hand-over confirmation.
        PopupManager.instance.Dequeue();

        string role = (string)arg;
        Dictionary<string, object> parameter = new Dictionary<string, object>();
        parameter.Add("guild_uid", Main.instance.myPlayerDataManager.playerData.basicData.guildUid);
        parameter.Add("user_uid", _userInfo.uid);

        GuildUserRoleType roleType = Main.instance.myPlayerDataManager.playerData.basicData.GetGuildRoleFromLocalizationString(role);
        // The role goes to the server in server-string form, after converting from localization
        // string to type to server string.
        parameter.Add("new_role", Main.instance.myPlayerDataManager.playerData.basicData.ConvertRoleTypeToServerString(roleType));

        NetworkManager.instance.RequestGuildRoleChange(parameter, DidOnRequestGuildRoleChange);
    }

    public void DidOnRequestGuildRoleChange(ServerErrorType errorType, object data)
    {
        if(errorType != ServerErrorType.SUCCESS)
        {
            NetworkManager.instance.ShowSystemMessageServerError(errorType, 5.0f);
            return;
        }

        // Reads the optional master-switch fields from the reply. A missing flag means no switch,
        // and a missing previous role defaults to "member".
        Dictionary<string, object> serverData = data as Dictionary<string, object>;

        bool isMasterSwitched = false;
        string prevMasterRole = "member";
        if(serverData.ContainsKey("is_master_switched") == true)
        {
            isMasterSwitched = serverData.GetBool("is_master_switched");
        }

        if(serverData.ContainsKey("prev_master_role") == true)
        {
            prevMasterRole = serverData.GetString("prev_master_role");
        }

        if(isMasterSwitched == true)
        {
            // Inside this branch the expression evaluates to false, so after a hand-over the local
            // player is no longer master and takes the previous role sent by the server.
            Main.instance.myPlayerDataManager.playerData.basicData.isMaster = isMasterSwitched ? false : true;
            Main.instance.myPlayerDataManager.playerData.basicData.guildRole = prevMasterRole;
            ///길드장 주기를 했을 경우에는 isMaster 와 guild_role 값이 바뀐다.
            ///isMasterSwitched == true 이면 , prev_master_role는 원래 길드장이 길드장 위임을 하기 전 role값이 내려진다.
            ///따라서 길드장 위임 했을 경우에는 이 값을 myPlayerDataManager.playerData.basicData.isMaster 와 guild_role에 기입해줘야한다.
        }

        // Reset so the guild info and chat data are fetched again and show the new roles.
        Main.instance.myPlayerDataManager.playerData.basicData.ResetGuildInfoConnectedTime();
        Main.instance.myPlayerDataManager.playerData.basicData.ResetChatConnectedTime();



        // 상단 탭버튼 refresh

        bool refreshedGuildTabButton = WindowManager.instance.curWindow is GuildJoinUserWindow;
        if(refreshedGuildTabButton == true)
        {
            GuildJoinUserWindow guildJoinUserWindow = WindowManager.instance.GetWindow<GuildJoinUserWindow>();
            // Unity objects test true when they exist, so these checks ask whether the tab button
            // objects are present. The info tab is reopened when its button exists, otherwise the
            // chat tab.
            if(guildJoinUserWindow.infoTabButton)
            {
                guildJoinUserWindow.OnClickInfoTabButton();
            }
            else if(guildJoinUserWindow.chatTabButton)
            {
                guildJoinUserWindow.OnClickChatTabButton();
            }
        }
    }

    //글로벌 채팅 차단 버튼 클릭
    void OnClickBlockChatUserButton()
    {
        // Members of the local player's own guild cannot be blocked. That case returns with a
        // message before any request is sent.
        if(_userInfo.guildUid > 0
           && Main.instance.myPlayerDataManager.playerData.basicData.guildUid == _userInfo.guildUid)
        {
            NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.GlobalChattingWindow_BanGuildUserError), 5.0f);
            return;
        }

        GlobalChattingWindow globalChattingWindow = WindowManager.instance.curWindow as GlobalChattingWindow;
        // isEnableBlock() with no uid returning false shows an error and stops. When the current
        // window is not the chat window, the check is skipped and the request is sent.
        if(globalChattingWindow != null && globalChattingWindow.isEnableBlock() == false)
        {
            NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.GlobalChattingWindow_BanError), 5.0f);
            return;
        }
        NetworkManager.instance.RequestGlobalChattingBanUser(_userInfo.uid, DidOnClickBlockChatuserButton);
    }

    /// <summary>
    /// A null result means nothing happens and the popup stays open. A non-null result is added to
    /// the chat window's ban list and then this popup closes.
    /// </summary>
    void DidOnClickBlockChatuserButton(object obj)
    {
        if(obj != null)
        {
            GlobalChattingWindow.ChattingUserInfo banUser = obj as GlobalChattingWindow.ChattingUserInfo;

            GlobalChattingWindow globalChattingWindow = WindowManager.instance.curWindow as GlobalChattingWindow;
            if(globalChattingWindow != null)
            {
                globalChattingWindow.AddBanUser(banUser);
            }

            OnClickCloseButton();
        }
    }

    //단독전투 버튼 

    void OnClickTrainButton()
    {
        // Newbies cannot start training. For other roles the window is pushed with the target uid,
        // and then this popup is dequeued.
        GuildUserRoleType myUserRole = Main.instance.myPlayerDataManager.playerData.basicData.GetGuildRoleFromServerString(Main.instance.myPlayerDataManager.playerData.basicData.guildRole);
        if(myUserRole == GuildUserRoleType.NEWBIE)
        {
            NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_NotAvailable), 5.0f);
            return;
        }
        WindowManager.instance.PushWindow<TrainingBattleWindow>(_userInfo.uid, true);
        PopupManager.instance.Dequeue();
    }

    //팝업창 닫기
    void OnClickCloseButton()
    {
        PopupManager.instance.Dequeue();
    }

    void ClosePopup(object obj)
    {
        PopupManager.instance.Dequeue();
    }

    /// <summary>
    /// Marks an open friends window for refresh and redraws its last tab, then closes the top popup
    /// either way.
    /// </summary>
    void ClosePopupAndRefreshFriendList(object arg)
    {
        bool currentWindowIsFriendWindow = WindowManager.instance.curWindow is FriendsWindow;
        if(currentWindowIsFriendWindow == true)
        {
            FriendsWindow friendWindow = WindowManager.instance.GetWindow<FriendsWindow>();
            friendWindow.needRefresh = true;
            friendWindow.RefreshLastOpenedTab();
        }
        PopupManager.instance.Dequeue();
    }

    /// <summary>
    /// Like ClosePopupAndRefreshFriendList, but first removes the requested user from the friends
    /// window's recommendation list.
    /// </summary>
    void ClosePopupAndRefreshFriendRecommendList(object arg)
    {
        bool currentWindowIsFriendWindow = WindowManager.instance.curWindow is FriendsWindow;
        if(currentWindowIsFriendWindow == true)
        {
            FriendsWindow friendWindow = WindowManager.instance.GetWindow<FriendsWindow>();
            friendWindow.RemoveFriendRecommend(_userInfo.uid);
            friendWindow.needRefresh = true;
            friendWindow.RefreshLastOpenedTab();
        }
        PopupManager.instance.Dequeue();
    }

    /// <summary>
    /// Server path of GetUserInfoData. On failure the error is shown and the frame stays hidden.
    /// </summary>
    public void DidOnRequestUserInfo(ServerErrorType errorType, object data)
    {
        if(errorType != ServerErrorType.SUCCESS)
        {
            NetworkManager.instance.ShowSystemMessageServerError(errorType, 5.0f);
            return;
        }

        // Builds a new profile from the reply, caches it for later opens within
        // userInfoCachingTime, and then builds the view.
        Dictionary<string, object> serverData = data as Dictionary<string, object>;
        _userInfo = new GuildUserInfo();
        _userInfo.loadFromDictionary(serverData);   
        // The cache key is the uid cast to int.
        Main.instance.myPlayerDataManager.playerData.socialData.AddUserInfoToCache((int)_userInfo.uid, _userInfo);
        CreateUserInfo();
    }
}
