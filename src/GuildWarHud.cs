/*
 * Runs a guild war screen with a lobby panel, a battlefield map for the player's guild or the
 * opposing one, a guild chat panel and an end-of-war reward panel. Init or a tab click requests a
 * battlefield read. Its response fills the shared GuildData on guildDataManager and calls
 * RefreshGuildWarHud, which picks lobby or map from war phase and guild status. It then requests
 * slot status messages that light button effects and fill a short ticker. Update polls each frame
 * for timers and reloads. Slot clicks set _curSlotButton, which the recon, battle, log and update
 * actions read.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Linq;
using System.Collections.Generic;
using Player.Guild;
using RenriVo.Base;
using Player.BanWords;
using Player.Basic;
using Player.Social;

/// <summary>
/// Timers, chat expiry and map re-reads all advance in the Unity Update message. The component has
/// to be enabled for any of them to run, and StartCoroutine drives the push countdown.
/// </summary>
public class GuildWarHud : Hud
{
    /// <summary>
    /// Which guild's battlefield the map shows. Init resets it to NONE and then picks ALLY or
    /// ENEMY; the tab handlers and the phase-deadline reload in Update also set it. Every handler
    /// that needs a GuildData reads enemyGuildData for ENEMY and myGuildData otherwise.
    /// </summary>
    public enum GuildWarHudType
    {
        NONE = 0,
        LOBBY,
        ALLY,
        ENEMY,
    }

    /// <summary>
    /// One in-progress action on a map slot, parsed from a status message response. uid is the
    /// slot's button ID as a number: values under 10 are cast to GuildTownType and named as forts,
    /// larger values are looked up as protector buttons for the owner's nickname. Entries are
    /// sorted by startTime before the ticker text is built.
    /// </summary>
    public struct GuildWarStatusMessage
    {
        public int uid;
        public Player.Guild.GuildWarSlotStatus status;
        public long startTime;
        public long endTime;
        public string attackerName;        
    }

    /// <summary>
    /// Y scale of the notice background when no notice is set, and the base height that
    /// CreateNotifyMessage adds the label height to when one is.
    /// </summary>
    private const float BACKGROUND_HEIGHT = 200f;
    private const float TAB_WIDTH = 180f;
    private const float TAB_HEIGHT = 100f;
    /// <summary>
    /// Only used as the denominator of the lobby member label, e.g. 32 members shows as 32/50.
    /// </summary>
    private const int MAX_MEMBER = 50;
    /// <summary>
    /// Seconds between periodic battlefield re-reads in Update; the timer restarts on each re-read
    /// and on every tab click.
    /// </summary>
    private const float REFRESH_TIME = 30f;
    /// <summary>
    /// Y scale given to the status message object while chat is closed and the ticker holds one
    /// entry; the two-line value below is used while chat is open and the ticker can hold two.
    /// </summary>
    private const float DEFAULT_GUILDWAR_STATUS_MESSAGE_HEIGT = 50f;
    private const float TWO_LINE_GUILDWAR_STATUS_MESSAGE_HEIGT = 70f;

    public GameObject lobbyFrameGo;    
    public GameObject warJoinMasterGo;
    public GameObject warJoinMemberGo;
    public GameObject guildWarGo;
    public GameObject noGuildWarGo;
    public GameObject guildWarAppliedGo;
    public UITexture lobbyGuildMarkTexture;
    public UILabel lobbyGuildWarStatusLabel;
    public UILabel lobbyGuildNameLabel;
    public UILabel lobbyMemberLabel;
    public UILabel lobbyScoreLabel;
    public UILabel lobbyRankLabel;
    public UILabel lobbyWinStraightLabel;
    public UILabel lobbyRequestLabel;
    public UILabel lobbyTimeLeftLabel;
    public UILabel lobbyAppliedLabel;
    
    public GameObject mapFrameGo;
    /// <summary>
    /// Protector and fort buttons are matched to server data by their slot values in
    /// InitGuildWarMap, and by GetButtonID in the lookup that Init builds for status messages.
    /// </summary>
    public GuildWarProtectorButton[] protectorButtonList;
    public GuildWarFortButton[] fortButtonList;
    public GameObject reconButtonGo;
    public GameObject battleButtonGo;
    public GameObject battleInfoParentGo;
    public GameObject updateSlotGo;
    public GameObject battleScoreGo;
    public GameObject battleLogButtonGo;
    /// <summary>
    /// The checked box records which view the last battlefield response filled; RefreshGuildWarHud
    /// and OnClickSlotButton read allyCheckBox to choose ally behaviour.
    /// </summary>
    public UICheckbox allyCheckBox;
    public UICheckbox enemyCheckBox;    
    public UISprite backgroundMapSprite;
    public UILabel updateTimeLeftLabel;
    public UILabel guildWarStatusLabel;
    public UITexture allyGuildMarkTexture;    
    public UILabel allyGuildNameLabel;
    public UILabel allyGuildPointLabel;
    public UITexture enemyGuildMarkTexture;    
    public UILabel enemyGuildNameLabel;
    public UILabel enemyGuildPointLabel;
    public UILabel allyMedalCountLabel;
    public UILabel enemyMedalCountLabel;
    public UILabel nextModeTimeLeftLabel;
    public UILabel reconButtonLabel;
    public GameObject guildWarStatusMessageGo;

    public GameObject guildChatWindowGo;
    public GameObject chatNoticeGo;
    public GameObject chatListComponentPrefab;
    public GameObject replayChatListComponentPrefab;
    public GameObject guildNoticeBackgroundGo;
    public GameObject pushNotifyButton;
    public UITable guildChatListTable;
    public UILabel guildChatInputLabel;
    public UILabel noMessageExistLabel;
    public UILabel guildNoticeLabel;
    public UILabel guildNoticeButtonLabel;
    public UILabel guildWarStatusMessageLabel;

    public GameObject guildWarResultFrameGo;
    public GameObject guildWarResultWinGo;
    public GameObject guildWarResultLoseGo;
    public UIGrid guildRewardGrid;
    public UIGrid memberRewardGrid;
    public GameObject rewardListComponentPrefab;

    public GameObject guildWarContributionRankingBoardGo;  

    /// <summary>
    /// Previous and current selected slot. OnClickSlotButton moves the current one into the old one
    /// before taking the new one, so a second click on the same button can be detected; Init and
    /// both tab handlers clear them.
    /// </summary>
    private GuildWarBaseButton _oldSlotButton = null;
    private GuildWarBaseButton _curSlotButton = null;

    /// <summary>
    /// Set together with the chat window's active state by SetChatListGameObject; the status
    /// handlers build a two-entry ticker only while it is true.
    /// </summary>
    private bool _isChatListOn = false;
    /// <summary>
    /// Whether the notice animator was last triggered on or off, so OnClickNoticeButton knows which
    /// trigger to fire next.
    /// </summary>
    private bool _isNoticeOn = false;
    /// <summary>
    /// Lets the END result panel and reward list be built once; RefreshGuildWarHud clears it after
    /// the first build and Init does not reset it.
    /// </summary>
    private bool _isResultShowAllowed = true;
    /// <summary>
    /// Lets the matching-failed popup of the war phases appear once; unlike _isPopupActive, no
    /// popup callback sets it back.
    /// </summary>
    private bool _isUnmatchedShowAllowed = true;
    /// <summary>
    /// Marks the push countdown coroutine as running and keeps its loop going; setting it false, as
    /// Close does, ends the loop at its next one-second tick.
    /// </summary>
    private bool _isStartCoroutine = false;
    
    /// <summary>
    /// True while a chat list or chat news request is in flight, so RefreshGuildChatList returns
    /// early instead of sending another. The success paths of both responses and
    /// OnClickChatOpenButton clear it.
    /// </summary>
    private bool _isChatRefreshing = false;
    /// <summary>
    /// Recomputed every frame during READY from the guild's update cooldown;
    /// OnClickProtectorUpdateButton sends nothing while it is false.
    /// </summary>
    private bool _isProtectorUpdateAllowed = false;
    /// <summary>
    /// While false, Update adds frame time to _reconAllowTime and sets it back to true after more
    /// than five seconds, resetting the accumulator.
    /// </summary>
    private bool _isReconAllowed = true;
    /// <summary>
    /// True while a battlefield read is in flight. Update skips both its phase-deadline reload and
    /// its periodic re-read while it is set; both battlefield responses clear it on success and on
    /// error.
    /// </summary>
    private bool _isRefreshing = false;    
    /// <summary>
    /// Stops RefreshGuildWarHud from queueing a second matching-failed popup in READY while one is
    /// showing; both popup callbacks clear it, so a later refresh can queue it again.
    /// </summary>
    private bool _isPopupActive = false;
    /// <summary>
    /// Shows the guardian-selected popup once per HUD instance; Init does not reset it.
    /// </summary>
    private bool _isSeeProtectorPopup = false;

    /// <summary>
    /// Local copy of the guild's join-request count, taken when the lobby is built and raised by
    /// one after a successful join request so the label updates without a new read.
    /// </summary>
    private int _requestCount = 0;

    private float _reconAllowTime = 0f;
    private long _lastChatRefreshTime = 0;
    /// <summary>
    /// Seconds since the last periodic re-read. It keeps growing while a read is in flight, so the
    /// next re-read fires on the first frame after the response if 30 seconds have already passed.
    /// </summary>
    private float _mapRefreshTimer = 0f;

    private GuildWarHudType _currentHudType;
    public GuildWarHudType currentHudType
    {
        get { return this._currentHudType; }
    }    

    /// <summary>
    /// When set to anything but NONE, Init uses it instead of the phase-based choice: ALLY gives
    /// the ally view, any other value the enemy view.
    /// </summary>
    public GuildWarHudType replayComebackHudType
    {
        get;
        set;
    }

    /// <summary>
    /// Messages from the last full chat read, replaced wholesale by ResponseGuildChatList and
    /// rendered by CreateChatList.
    /// </summary>
    private List<Player.Basic.BasicData.MsgInfo> _guildChatList = new List<Player.Basic.BasicData.MsgInfo>();
    /// <summary>
    /// Pool of chat row objects. After each CreateChatList it holds every child of the chat table
    /// in order, and the next build takes rows from it through GetChashedComponent before
    /// instantiating new ones.
    /// </summary>
    private List<GameObject> _chatComponentGoList = new List<GameObject>();
    /// <summary>
    /// Slot buttons keyed by GetButtonID, rebuilt by Init. The status handlers use it to filter
    /// response keys and to find each entry's button. They parse the key with int.Parse, so a
    /// matching key that is not numeric throws FormatException.
    /// </summary>
    private Dictionary<string, GuildWarBaseButton> _guildWarBaseButtonList = new Dictionary<string, GuildWarBaseButton>();
    /// <summary>
    /// Entries from the latest status message response; ResetButtonState empties it before each
    /// parse.
    /// </summary>
    private List<GuildWarStatusMessage> _guildWarStatusMessageList = new List<GuildWarStatusMessage>();
    private Dictionary<string, object> _enemyDataDic = new Dictionary<string, object>();
    
    /// <summary>
    /// Resets selection, flags, timers and slot controls, chooses the view, requests its
    /// battlefield data and rebuilds the slot button lookup. Until it has run the lookup is empty,
    /// so every status message entry would be ignored.
    /// </summary>
    public void Init()
    {
        this._isProtectorUpdateAllowed = false;
        this._isReconAllowed = true;
        this._isRefreshing = false;
        this._isPopupActive = false;
        this._requestCount = 0;
        this._reconAllowTime = 0f;
        this._mapRefreshTimer = 0;
        this._curSlotButton = null;
        this._oldSlotButton = null;
        this.reconButtonGo.SetActive(false);
        this.updateSlotGo.SetActive(false);
        this.battleButtonGo.SetActive(false);
        this.guildWarResultFrameGo.SetActive(false);
        this.battleLogButtonGo.SetActive(false);        

        this._currentHudType = GuildWarHudType.NONE;

        GuildData guildData = Main.instance.guildDataManager.myGuildData;
        Player.Guild.GuildWarStatus guildWarStatus = Main.instance.guildDataManager.guildWarStatus;
        Player.Guild.GuildWarGuildStatus guildWarGuildStatus = Main.instance.guildDataManager.guildWarGuildStatus;
        
        bool isAlly = false;
        // && binds tighter than ||, so this reads (not WAR1 and not WAR2) or guild status not
        // STANDARD. isAlly stays false only when a war phase is running and the guild is STANDARD.
        // E.g. WAR1 with STANDARD gives the enemy view; READY with STANDARD, or WAR2 with WINNER,
        // gives the ally view.
        if (guildWarStatus != Player.Guild.GuildWarStatus.WAR1 && guildWarStatus != Player.Guild.GuildWarStatus.WAR2 || guildWarGuildStatus != GuildWarGuildStatus.STANDARD)
            isAlly = true;

        // A replay return overrides the phase-based choice entirely, so isAlly is recomputed from
        // the stored view alone.
        if (this.replayComebackHudType != GuildWarHudType.NONE)
        {
            isAlly = false;
            if (this.replayComebackHudType == GuildWarHudType.ALLY)
                isAlly = true;
        }

        if (isAlly)
        {
            this._currentHudType = GuildWarHudType.ALLY;
            NetworkManager.instance.RequestGuildWarBattlefieldReadAlly(new JWWW.DelegateCallbackDictionary(ResponseGuildWarBattlefieldAlly));
        }
        else
        {
            this._currentHudType = GuildWarHudType.ENEMY;
            NetworkManager.instance.RequestGuildWarBattlefieldReadEnemy(new JWWW.DelegateCallbackDictionary(ResponseGuildWarBattlefieldEnemy));
        }

        // Dictionary.Add throws ArgumentException on a repeated key, so every protector and fort
        // button must return a distinct ID. Clearing first lets Init be called again on the same
        // HUD.
        this._guildWarBaseButtonList.Clear();
        for (int i = 0; i < this.protectorButtonList.Length; ++i)
        {
            this._guildWarBaseButtonList.Add(protectorButtonList[i].GetButtonID(), protectorButtonList[i]);
        }
        for (int i = 0; i < this.fortButtonList.Length; ++i)
        {
            this._guildWarBaseButtonList.Add(fortButtonList[i].GetButtonID(), fortButtonList[i]);
        }
    }

    /// <summary>
    /// Stops the push countdown loop and hides chat. The loop checks its flag only after each
    /// one-second wait, so one more tick may still write the button label.
    /// </summary>
    public void Close()
    {
        this._isStartCoroutine = false;
        this._isChatListOn = false;
        this.SetChatListGameObject(false);        
    }

    /// <summary>
    /// Chooses lobby or map for the current phase and guild status, using enemy data in the ENEMY
    /// view and the player's guild otherwise, and raises the one-time popups and the result panel.
    /// Both battlefield responses call it after they deserialize and set the checkboxes.
    /// </summary>
    private void RefreshGuildWarHud()
    {      
        Player.Guild.GuildWarStatus guildWarStatus = Main.instance.guildDataManager.guildWarStatus;
        Player.Guild.GuildWarGuildStatus guildWarGuildStatus = Main.instance.guildDataManager.guildWarGuildStatus;
        GuildData guildData;
        if (this._currentHudType == GuildWarHudType.ENEMY)
            guildData = Main.instance.guildDataManager.enemyGuildData;
        else
            guildData = Main.instance.guildDataManager.myGuildData;        

        // Clears the chat and notice flags and hides the slot update control before either layout
        // is built.
        this.InitBattlefieldInfo();
        
        switch (guildWarStatus)
        {
            case Player.Guild.GuildWarStatus.NONE:
                this.InitGuildWarLobby(guildData);
                break;

            case Player.Guild.GuildWarStatus.REGISTER:
                this.InitGuildWarLobby(guildData);
                break;

            case Player.Guild.GuildWarStatus.READY:
                // In READY an unregistered or unmatched guild gets the lobby; any other guild
                // status gets the map.
                if (guildWarGuildStatus == Player.Guild.GuildWarGuildStatus.UNREGISTERED)
                {
                    this.InitGuildWarLobby(guildData);
                }
                else if (guildWarGuildStatus == Player.Guild.GuildWarGuildStatus.UNMATCHED)
                {
                    this.InitGuildWarLobby(guildData);

                    // Guarded by _isPopupActive rather than a one-shot flag, so after the player
                    // dismisses it, the next refresh, periodic or manual, queues it again.
                    if (this._isPopupActive == false)
                    {
                        OneButtonPopup.InitArguments popupArgs = new OneButtonPopup.InitArguments();                        
                        popupArgs.titleText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapWindow_MatchingFailTitle);
                        popupArgs.descText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapWindow_MatchingFailDesc);                        
                        popupArgs.resourceType = BasePopup.ResourceType.NONE;
                        popupArgs.buttonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Popup_Confirm);
                        popupArgs.buttonClickHandler = this.OnClickMatchingFailedPopupOkButton;
                        popupArgs.buttonArg = null;
                        popupArgs.closeButtonClilckHandler = this.OnClickMatchingFailedPopupCloseButton;
                        popupArgs.closeButtonArg = null;

                        PopupManager.instance.Enqueue<OneButtonPopup>(popupArgs, BasePopup.PopupType.NORMAL);
                        this._isPopupActive = true;
                    }
                }
                else
                {
                    this.InitGuildWarMap(guildData);


                    // The player's own guardian slot is auto-selected only in the ally view. The
                    // loop scans every protector entry for the player's user ID; the popup inside
                    // appears once, while the slot selection repeats on each refresh.
                    if (this.allyCheckBox.isChecked == true)
                    {
                        for (int i = 0; i < guildData.protectorInfoList.Count; ++i)
                        {
                            if (guildData.protectorInfoList[i].uid == Main.instance.myPlayerDataManager.playerData.userId)
                            {
                                if (this._isSeeProtectorPopup == false)
                                {
                                    OneButtonPopup.InitArguments popupArgs = new OneButtonPopup.InitArguments();
                                    popupArgs.titleText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapPopUp_SelectedGuardian);
                                    popupArgs.descText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapPopUp_GuardianNotice);
                                    popupArgs.resourceType = BasePopup.ResourceType.NONE;
                                    popupArgs.buttonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.AttackHud_OK);
                                    // The OK handler only dequeues; no flag needs clearing because
                                    // _isSeeProtectorPopup was already set when the popup was
                                    // queued.
                                    popupArgs.buttonClickHandler = (arg) =>
                                        {
                                            PopupManager.instance.Dequeue();
                                        };
                                    popupArgs.buttonArg = null;

                                    PopupManager.instance.Enqueue<OneButtonPopup>(popupArgs, BasePopup.PopupType.NORMAL);
                                    this._isSeeProtectorPopup = true;
                                }                                

                                // Selects the protector button whose slot matches the player's
                                // entry, as a click would, and shows the update and visit controls
                                // with the visit wording.
                                for (int j = 0; j < this.protectorButtonList.Length; ++j)
                                {
                                    if (this.protectorButtonList[j].slot == guildData.protectorInfoList[i].slot)
                                    {
                                        this._oldSlotButton = this._curSlotButton;
                                        this._curSlotButton = this.protectorButtonList[j];
                                        this._curSlotButton.ChangeButtonState(true);
                                        this.updateSlotGo.SetActive(true);
                                        this.reconButtonGo.SetActive(true);
                                        this.battleLogButtonGo.SetActive(false);
                                        this.reconButtonLabel.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarHud_Visit);
                                    }
                                }
                            }
                        }
                    }                    
                }
                break;

            case Player.Guild.GuildWarStatus.WAR1:
            case Player.Guild.GuildWarStatus.WAR2:
                // During WAR1 and WAR2 unregistered and unmatched guilds see the lobby; STANDARD
                // and every other status get the map.
                if (guildWarGuildStatus == Player.Guild.GuildWarGuildStatus.UNREGISTERED)
                {
                    this.InitGuildWarLobby(guildData);
                }
                else if (guildWarGuildStatus == Player.Guild.GuildWarGuildStatus.UNMATCHED)
                {
                    this.InitGuildWarLobby(guildData);
                    // Shown once for the HUD's life, since no callback sets the flag back; its OK
                    // handler only dequeues the popup.
                    if (this._isUnmatchedShowAllowed == true)
                    {
                        OneButtonPopup.InitArguments popupArgs = new OneButtonPopup.InitArguments();                        
                        popupArgs.titleText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapWindow_MatchingFailTitle);
                        popupArgs.descText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapWindow_MatchingFailDesc);                        
                        popupArgs.resourceType = BasePopup.ResourceType.NONE;
                        popupArgs.buttonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Popup_Confirm);
                        popupArgs.buttonClickHandler = (param) =>
                            {
                                PopupManager.instance.Dequeue();
                            };
                        popupArgs.buttonArg = null;

                        PopupManager.instance.Enqueue<OneButtonPopup>(popupArgs, BasePopup.PopupType.NORMAL);
                        this._isUnmatchedShowAllowed = false;
                    }
                }
                else
                {
                    this.InitGuildWarMap(guildData);
                }
                break;

            case Player.Guild.GuildWarStatus.SCORING:
                // Scoring keeps the map for every guild that took part and the lobby for
                // unregistered or unmatched ones.
                if (guildWarGuildStatus == Player.Guild.GuildWarGuildStatus.UNREGISTERED || guildWarGuildStatus == Player.Guild.GuildWarGuildStatus.UNMATCHED)
                {
                    this.InitGuildWarLobby(guildData);
                }
                else
                    this.InitGuildWarMap(guildData);
                break;

            case Player.Guild.GuildWarStatus.END:
                // After the war, STANDARD, UNMATCHED and UNREGISTERED guilds fall back to the
                // lobby, so only other statuses such as WINNER and LOSER keep the map.
                if (guildWarGuildStatus == Player.Guild.GuildWarGuildStatus.STANDARD || guildWarGuildStatus == Player.Guild.GuildWarGuildStatus.UNMATCHED || guildWarGuildStatus == Player.Guild.GuildWarGuildStatus.UNREGISTERED)
                    this.InitGuildWarLobby(guildData);
                else
                    this.InitGuildWarMap(guildData);

                // Built once. The frame shows only for WINNER or LOSER, with the matching banner.
                // The reward list is rebuilt whatever the status, and any status other than WINNER
                // gets the lose gem count.
                if (this._isResultShowAllowed == true)
                {
                    bool guildWarResultFrameReady = false;
                    if (guildWarStatus == Player.Guild.GuildWarStatus.END &&
                       (guildWarGuildStatus == Player.Guild.GuildWarGuildStatus.WINNER ||
                        guildWarGuildStatus == Player.Guild.GuildWarGuildStatus.LOSER))
                    {
                        guildWarResultFrameReady = true;
                    }

                    this.guildWarResultFrameGo.SetActive(guildWarResultFrameReady);
                    this.guildWarResultWinGo.SetActive(guildWarGuildStatus == Player.Guild.GuildWarGuildStatus.WINNER);
                    this.guildWarResultLoseGo.SetActive(guildWarGuildStatus == Player.Guild.GuildWarGuildStatus.LOSER);

                    CreateGuildWarRewardListUi(guildWarStatus, guildWarGuildStatus);
                    this._isResultShowAllowed = false;
                }                
                break;

            case Player.Guild.GuildWarStatus.TRUCE:
                this.InitGuildWarLobby(guildData);
                break;
        }
    }

    /// <summary>
    /// Shows the lobby and fills its labels from the given guild. It then picks which of the apply,
    /// applied and no-war groups to show from phase and guild status, and which join group from the
    /// player's role. Outside REGISTER only the no-war group shows.
    /// </summary>
    private void InitGuildWarLobby(GuildData guildData)
    {
        bool bg = true;
        this.lobbyFrameGo.SetActive(true);
        this.mapFrameGo.SetActive(false);
        this.lobbyGuildMarkTexture.mainTexture = guildData.guildSymbolTexture;
        this.lobbyGuildNameLabel.text = guildData.guildName;
        this.lobbyMemberLabel.text = guildData.memberCount.ToString() + "/" + MAX_MEMBER.ToString();
        this.lobbyScoreLabel.text = guildData.guildScore.ToString();
        this.lobbyRankLabel.text = guildData.guildWarRank.ToString();
        this.lobbyWinStraightLabel.text = guildData.guildWarWinCount.ToString();        
        this.lobbyRequestLabel.text = guildData.requestCount.ToString();
        // Kept for ResponseGuildWarRegisterRequest, which raises it locally after a successful
        // join request.
        this._requestCount = guildData.requestCount;

        string guildRole = Main.instance.myPlayerDataManager.playerData.basicData.guildRole;
        Player.Guild.GuildUserRoleType guildUserRoleType = Main.instance.myPlayerDataManager.playerData.basicData.GetGuildRoleFromServerString(guildRole);

        Player.Guild.GuildWarStatus guildWarStatus = Main.instance.guildDataManager.guildWarStatus;
        Player.Guild.GuildWarGuildStatus guildWarGuildStatus = Main.instance.guildDataManager.guildWarGuildStatus;

        if (guildWarStatus == Player.Guild.GuildWarStatus.REGISTER)
        {
            // An unregistered guild in REGISTER shows the apply group until a request exists, then
            // the applied group. The applied text depends on whether the player is master or vice.
            // Any other guild status besides this one and STANDARD leaves the three groups as they
            // were.
            if (guildWarGuildStatus == Player.Guild.GuildWarGuildStatus.UNREGISTERED)
            {
                this.guildWarGo.SetActive(!guildData.isRequest);
                // bg is set to true above and never changed, so this is the same as isRequest.
                this.guildWarAppliedGo.SetActive(guildData.isRequest == bg);
                this.noGuildWarGo.SetActive(false);

                if (guildData.isRequest)
                {
                    if (guildUserRoleType == GuildUserRoleType.MASTER || guildUserRoleType == GuildUserRoleType.VICE)
                    {
                        this.lobbyAppliedLabel.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarHud_GuildWarMasterApplied);
                    }
                    else
                    {
                        this.lobbyAppliedLabel.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarHud_GuildWarMemberRequest);
                    }
                }                    
            }
            else if (guildWarGuildStatus == Player.Guild.GuildWarGuildStatus.STANDARD)
            {
                // OnGuardianSelectFinished sets STANDARD after a successful application, so the
                // next refresh in REGISTER lands here and shows only the applied group.
                this.guildWarGo.SetActive(false);
                this.noGuildWarGo.SetActive(false);
                this.guildWarAppliedGo.SetActive(true);
                this.lobbyAppliedLabel.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarHud_GuildWarMasterApplied);
            }
        }
        else
        {
            this.guildWarGo.SetActive(false);
            this.noGuildWarGo.SetActive(true);
            this.guildWarAppliedGo.SetActive(false);
        }

        // Master and vice get the master join group; elite, member and newbie get the member one;
        // any other role value sees neither.
        this.warJoinMasterGo.SetActive(guildUserRoleType == GuildUserRoleType.MASTER || guildUserRoleType == GuildUserRoleType.VICE);
        this.warJoinMemberGo.SetActive(guildUserRoleType == GuildUserRoleType.ELITE || guildUserRoleType == GuildUserRoleType.MEMBER || guildUserRoleType == GuildUserRoleType.NEWBIE);
    }

    /// <summary>
    /// Only resets the chat and notice flags; the chat window's active state is left to
    /// SetChatListGameObject. It also hides the slot update control and shows the battle info
    /// panel.
    /// </summary>
    private void InitBattlefieldInfo()
    {
        this._isChatListOn = false;
        this._isNoticeOn = false;        
        this.updateSlotGo.SetActive(false);
        this.battleInfoParentGo.SetActive(true);
    }

    /// <summary>
    /// Shows the map and binds each slot button to the guild's protector or fort entry. Every
    /// button is first cleared with Init(null), so a slot with no entry in the new data drops its
    /// old info. Each entry is then matched to the button with the same slot, protectors by slot
    /// and forts by type.
    /// </summary>
    private void InitGuildWarMap(GuildData guildData)
    {
        // A null guild leaves the current frames and buttons as they are.
        if (guildData == null)
            return;

        this.lobbyFrameGo.SetActive(false);
        this.mapFrameGo.SetActive(true);
        
        List<Player.Guild.GuildProtectorInfo> guildProtectorInfoList = guildData.protectorInfoList;        
        for (int i = 0; i < this.protectorButtonList.Length; ++i)
        {
            if (this.protectorButtonList[i] != null)
            {
                this.protectorButtonList[i].Init(null);
            }
        }

        // Nested scan of entries times buttons; a button matched by two entries keeps the later
        // one.
        for (int i = 0; i < guildProtectorInfoList.Count; ++i)
        {
            for (int j = 0; j < this.protectorButtonList.Length; ++j)
            {
                if (this.protectorButtonList[j] != null)
                {
                    if (this.protectorButtonList[j].slot == guildProtectorInfoList[i].slot)
                    {
                        this.protectorButtonList[j].Init(guildProtectorInfoList[i]);
                    }
                }
            }
        }
        
        List<Player.Guild.GuildFortInfo> guildFortInfoList = guildData.fortInfoList;        
        for (int i = 0; i < this.fortButtonList.Length; ++i)
        {
            if (this.fortButtonList[i] != null)
            {
                this.fortButtonList[i].Init(null);
            }
        }

        for (int i = 0; i < guildFortInfoList.Count; ++i)
        {
            for (int j = 0; j < this.fortButtonList.Length; ++j)
            {
                if (this.fortButtonList[j] != null)
                {
                    if (this.fortButtonList[j].slot == guildFortInfoList[i].type)
                    {
                        this.fortButtonList[j].Init(guildFortInfoList[i]);
                    }
                }
            }
        }

        // Reapplies the checked look to the selected slot after its button was re-initialised, so
        // a periodic refresh keeps the selection visible.
        if (this._curSlotButton != null)
        {
            this._curSlotButton.ChangeButtonState(true);            
        }        
    }

    /// <summary>
    /// Per-frame polling in four parts: chat cache expiry while chat is open, the protector update
    /// cooldown in READY, the countdown to the next phase with a forced ally reload once it passes,
    /// and the 30-second map re-read. The recon cooldown is counted last.
    /// </summary>
    private void Update()
    {
        Player.Guild.GuildWarStatus guildWarStatus = Main.instance.guildDataManager.guildWarStatus;
        Player.Guild.GuildWarGuildStatus guildWarGuildStatus = Main.instance.guildDataManager.guildWarGuildStatus;
        GuildData guildData;
        if (this._currentHudType == GuildWarHudType.ENEMY)
            guildData = Main.instance.guildDataManager.enemyGuildData;
        else
            guildData = Main.instance.guildDataManager.myGuildData;

        // Only while the chat window is active and a chat read has set a connected time.
        // RefreshGuildChatList returns early while a request is in flight, so calling it every
        // frame after expiry keeps one request going at a time.
        if (this.guildChatWindowGo.activeSelf)
        {
            if (Main.instance.myPlayerDataManager.playerData.basicData.chatListConnectedTime > 0)
            {
                // GetDuration is read as elapsed time since its argument, as RefreshGuildChatList
                // uses it, so a positive value means connected time plus caching time has passed.
                // E.g. connected at 1000 with caching 60, refreshing starts once server time
                // passes 1060.
                if (JWWW.instance.serverTimestamp.GetDuration(Main.instance.myPlayerDataManager.playerData.basicData.chatListConnectedTime + ConfigDataTable.instance.chatListCachingTime) > 0)
                {
                    this.RefreshGuildChatList();
                }
            }
        }

        if (guildWarStatus == Player.Guild.GuildWarStatus.READY)
        {
            // The cooldown is an absolute server timestamp. E.g. cooltime 1000 and now 940 leave
            // 60: the label counts down and updates are blocked. From 1000 on, the label shows the
            // update text and updates are allowed.
            long remainingCooltime = guildData.updateCooltime - JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();
            if (remainingCooltime > 0)
            {
                this.updateTimeLeftLabel.text = JWWW.instance.serverTimestamp.GetRemainingTimeToString(remainingCooltime);
                this._isProtectorUpdateAllowed = false;
            }
            else
            {
                this.updateTimeLeftLabel.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapWindow_UpdateSlot);
                this._isProtectorUpdateAllowed = true;
            }
        }

        // A zero or negative next timestamp turns off both countdown labels and the phase reload.
        if (Main.instance.guildDataManager.guildWarNextTimestamp > 0)
        {
            long remainingTime = Main.instance.guildDataManager.guildWarNextTimestamp - JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();
            // Once the phase deadline passes, slot controls are hidden and the map is reloaded in
            // the ally view. Setting _isRefreshing stops this from firing every frame until the
            // response clears it. With status NONE nothing is requested.
            if (remainingTime <= 0 && this._isRefreshing == false)
            {
                if (guildWarStatus != GuildWarStatus.NONE)
                {
                    this.reconButtonGo.SetActive(false);
                    this.updateSlotGo.SetActive(false);
                    this.battleButtonGo.SetActive(false);

                    this._currentHudType = GuildWarHudType.ALLY;
                    NetworkManager.instance.RequestGuildWarBattlefieldReadAlly(new JWWW.DelegateCallbackDictionary(ResponseGuildWarBattlefieldAlly));
                    this._isRefreshing = true;
                }
            }

            // Lobby and map countdown labels show the same text, and both keep being written after
            // the deadline has passed.
            string remainingTimeStr = string.Empty;
            remainingTimeStr = JWWW.instance.serverTimestamp.GetRemainingTimeToString(remainingTime);
            this.lobbyTimeLeftLabel.text = remainingTimeStr;
            this.nextModeTimeLeftLabel.text = remainingTimeStr;
        }

        this._mapRefreshTimer += Time.deltaTime;
        // E.g. at 60 fps the timer reaches 30 after about 1800 frames. The read targets the
        // current view, and the timer restarts when the request is sent, not when it returns.
        if (this._mapRefreshTimer >= REFRESH_TIME && this._isRefreshing == false)
        {
            if (this._currentHudType == GuildWarHudType.ENEMY)
            {
                NetworkManager.instance.RequestGuildWarBattlefieldReadEnemy(new JWWW.DelegateCallbackDictionary(ResponseGuildWarBattlefieldEnemy));
            }
            else
            {
                NetworkManager.instance.RequestGuildWarBattlefieldReadAlly(new JWWW.DelegateCallbackDictionary(ResponseGuildWarBattlefieldAlly));
            }
            
            this._isRefreshing = true;
            this._mapRefreshTimer = 0f;
        }

        if (this._isReconAllowed == false)
        {
            this._reconAllowTime += Time.deltaTime;

            // Strictly more than five seconds of frame time must pass before recon is allowed
            // again.
            if (this._reconAllowTime > 5f)
            {
                this._isReconAllowed = true;
                this._reconAllowTime = 0f;
            }
        }
    }

    /// <summary>
    /// Opens or closes the chat window, keeps _isChatListOn in step, and sets the status message
    /// object to the two-line height while chat is open. The ticker text only gains a second entry
    /// at the next status response.
    /// </summary>
    private void SetChatListGameObject(bool value)
    {   
        this.guildChatWindowGo.SetActive(value);
        this._isChatListOn = value;

        if(value)
            this.guildWarStatusMessageGo.transform.localScale = new Vector3(this.guildWarStatusMessageGo.transform.localScale.x, TWO_LINE_GUILDWAR_STATUS_MESSAGE_HEIGT, this.guildWarStatusMessageGo.transform.localScale.z);
        else
            this.guildWarStatusMessageGo.transform.localScale = new Vector3(this.guildWarStatusMessageGo.transform.localScale.x, DEFAULT_GUILDWAR_STATUS_MESSAGE_HEIGT, this.guildWarStatusMessageGo.transform.localScale.z);
    }

    /// <summary>
    /// Rebuilds the chat rows from _guildChatList, reusing pooled rows by component type before
    /// instantiating prefabs. Rows are parented under the chat table in message order and named
    /// with their list index, e.g. the fourth message becomes 3_ChatListComponent. Afterwards
    /// unused pooled rows are hidden, and the pool is refilled from every table child.
    /// </summary>
    private void CreateChatList()
    {
        CreateNotifyMessage();

        // With no messages only the empty label shows. The pool list is emptied without touching
        // the row objects; they stay children of the table and rejoin the pool when a later build
        // relists the table's children.
        if (this._guildChatList.Count == 0)
        {
            this.noMessageExistLabel.gameObject.SetActive(true);
            this._chatComponentGoList.Clear();
            return;
        }
        else
        {
            this.noMessageExistLabel.gameObject.SetActive(false);
        }

        // Only the first CHAT message written by the player can show the notify button, and only
        // when the player is master. isFound flips at that first match whether or not the button
        // ends up shown.
        bool isFound = true;

        for (int i = 0; i < this._guildChatList.Count; i++)
        {
            GameObject go = null;
            ChatListComponent comp = null;
            ReplayComponent replayComp = null;
            // Row kind by message type: most kinds and HISTORY use the chat row, BATTLELOG uses
            // the replay row, and HERO or unknown types produce no row. HISTORY rows never show
            // the notify button.
            switch (this._guildChatList[i].type)
            {
                case Player.Guild.GuildMsgType.CHAT:
                case Player.Guild.GuildMsgType.ROLE:
                case Player.Guild.GuildMsgType.HANDOVER:
                case Player.Guild.GuildMsgType.CREATE:
                case Player.Guild.GuildMsgType.JOIN:
                case Player.Guild.GuildMsgType.LEAVE:
                case Player.Guild.GuildMsgType.KICKOUT:
                case Player.Guild.GuildMsgType.DONATE:
                case Player.Guild.GuildMsgType.GUILDWAR:
                    comp = this.GetChashedComponent<ChatListComponent>();
                    if (comp == null)
                    {
                        go = Instantiate(this.chatListComponentPrefab) as GameObject;
                        comp = go.GetComponent<ChatListComponent>();
                    }

                    comp.Init(this._guildChatList[i], this.CreateNotifyMessage);                    
                    comp.transform.parent = this.guildChatListTable.transform;
                    comp.transform.localPosition = Vector3.zero;
                    comp.transform.localScale = Vector3.one;
                    comp.name = string.Format("{0}_ChatListComponent", i);                    
                    comp.notifyButtonGo.SetActive(false);

                    if(this._guildChatList[i].type == Player.Guild.GuildMsgType.CHAT)
                    {
                        if (isFound == true && this._guildChatList[i].userInfo.uid == Main.instance.myPlayerDataManager.playerData.userId && Main.instance.myPlayerDataManager.playerData.basicData.isMaster == true)
                        {
                            isFound = false;
                            // The button stays hidden when this message is already the current
                            // notice.
                            if(this._guildChatList[i].msg_oid != Main.instance.myPlayerDataManager.playerData.basicData.notifyOid)
                            {
                                comp.notifyButtonGo.SetActive(true);
                            }
                        }
                    }
                    
                    break;

                case Player.Guild.GuildMsgType.HISTORY:
                    comp = this.GetChashedComponent<ChatListComponent>();
                    if (comp == null)
                    {
                        go = Instantiate(this.chatListComponentPrefab) as GameObject;
                        comp = go.GetComponent<ChatListComponent>();
                    }

                    comp.Init(this._guildChatList[i], this.CreateNotifyMessage);
                    comp.transform.parent = this.guildChatListTable.transform;
                    comp.transform.localPosition = Vector3.zero;
                    comp.transform.localScale = Vector3.one;
                    comp.name = string.Format("{0}_ChatListComponent", i);
                    comp.notifyButtonGo.SetActive(false);

                    break;

                case Player.Guild.GuildMsgType.BATTLELOG:
                    replayComp = this.GetChashedComponent<ReplayComponent>();
                    if (replayComp == null)
                    {
                        go = Instantiate(this.replayChatListComponentPrefab) as GameObject;
                        replayComp = go.GetComponent<ReplayComponent>();
                    }

                    // BATTLELOG entries are cast to ReplayMsgInfo; an entry of any other runtime
                    // type throws InvalidCastException here.
                    replayComp.Init((Player.Basic.BasicData.ReplayMsgInfo)this._guildChatList[i]);                    
                    replayComp.transform.parent = this.guildChatListTable.transform;
                    replayComp.transform.localPosition = Vector3.zero;
                    replayComp.transform.localScale = Vector3.one;
                    replayComp.name = string.Format("{0}_ChatListComponent", i);
                    break;

                case Player.Guild.GuildMsgType.HERO:                    
                    break;
                default:                    
                    break;
            }
        }
        
        // 채팅 리스트에 쓰이지 않는 오브젝트에 의한 메모리 누수 방지
        for (int i = 0; i < this._chatComponentGoList.Count; i++)
        {
            // Whatever is still in the pool here was not taken by this build, so it is hidden
            // rather than destroyed and stays a child of the table.
            this._chatComponentGoList[i].SetActive(false);
        }
        this._chatComponentGoList.Clear();

        // 순서 보장을 위해 오브젝트 리스팅
        for (int i = 0; i < this.guildChatListTable.transform.childCount; ++i)
        {
            // childCount includes inactive children, so hidden rows re-enter the pool; pool order
            // follows the table's child order.
            this._chatComponentGoList.Add(this.guildChatListTable.transform.GetChild(i).gameObject);
        }

        // Repositions only after every row has been parented, so the layout covers the full list.
        this.guildChatListTable.Reposition();
        this.guildChatListTable.transform.localPosition = new Vector3(this.guildChatListTable.transform.localPosition.x, this.guildChatListTable.transform.localPosition.y, this.guildChatListTable.transform.localPosition.z);
    }

    /// <summary>
    /// Fills the notice label and sizes its background; public because chat rows receive it as a
    /// callback. With no notice the default text and BACKGROUND_HEIGHT are used and the push button
    /// hides. Otherwise the height grows with the label, e.g. relativeSize.y 3 and maxFontSize 24
    /// give 200 + 72 = 272, and only a master sees the push button.
    /// </summary>
    public void CreateNotifyMessage()
    {
        if(string.IsNullOrEmpty(Main.instance.myPlayerDataManager.playerData.basicData.notifyMessage))
        {
            this.guildNoticeLabel.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildNotification_DefaultValue);
            this.guildNoticeBackgroundGo.transform.localScale = new Vector3(this.guildNoticeBackgroundGo.transform.localScale.x, BACKGROUND_HEIGHT, this.guildNoticeBackgroundGo.transform.localScale.z);
            this.pushNotifyButton.gameObject.SetActive(false);
        }
        else
        {
            this.guildNoticeLabel.text = Main.instance.myPlayerDataManager.playerData.basicData.notifyMessage;
            this.guildNoticeBackgroundGo.transform.localScale 
                = new Vector3((this.guildNoticeBackgroundGo.transform.localScale.x), BACKGROUND_HEIGHT + (this.guildNoticeLabel.relativeSize.y * this.guildNoticeLabel.maxFontSize), this.guildNoticeBackgroundGo.transform.localScale.z);
            this.pushNotifyButton.gameObject.SetActive(Main.instance.myPlayerDataManager.playerData.basicData.isMaster);
        }
    }

    /// <summary>
    /// Takes the first pooled row that has a T component, reactivates it and removes it from the
    /// pool, so one row is never handed out twice. Returns null when no pooled row has T, and the
    /// caller then instantiates. The removal is followed by an immediate return, so the loop never
    /// runs on the shortened list.
    /// </summary>
    private T GetChashedComponent<T>() where T : Component
    {
        T result = default(T);
        
        for (int i = 0; i < this._chatComponentGoList.Count; i++)
        {
            result = this._chatComponentGoList[i].GetComponent<T>();
            if (null != result)
            {
                result.gameObject.SetActive(true);
                this._chatComponentGoList.Remove(result.gameObject);
                return result;
            }
        }

        return result;
    }

    /// <summary>
    /// The first fetch loads the full list; after that a news check is made once the cache is
    /// stale, or the full list again when no last message id is stored.
    /// </summary>
    private void RefreshGuildChatList()
    {
        // Keeps one chat request in flight; the response handlers clear the flag.
        if (this._isChatRefreshing == true)
            return;

        // A zero connected time takes the full-list path.
        if (Main.instance.myPlayerDataManager.playerData.basicData.chatListConnectedTime == 0)
        {
            this._isChatRefreshing = true;
            NetworkManager.instance.RequestGuildChatList(Main.instance.myPlayerDataManager.playerData.basicData.guildUid, new JWWW.DelegateCallbackObjectData(this.ResponseGuildChatList));
        }
        else
        {
            long duration = JWWW.instance.serverTimestamp.GetDuration(Main.instance.myPlayerDataManager.playerData.basicData.chatListConnectedTime);
            // Otherwise nothing is sent until the elapsed time exceeds the caching time, e.g. with
            // 60 seconds of caching a read connected at 1000 is reused until after 1060.
            if (duration > ConfigDataTable.instance.chatListCachingTime)
            {
                this._isChatRefreshing = true;
                // MSG_OID is written by ResponseGuildChatList from the first message of the last
                // full read. With an id stored the news check is sent; without one the full list
                // is requested.
                string notiOid = PlayerPrefs.GetString("MSG_OID");
                if (string.IsNullOrEmpty(notiOid) == false)
                {
                    Dictionary<string, object> param = new Dictionary<string, object>();
                    param.Add("msg_oid", notiOid);
                    param.Add("guild_uid", Main.instance.myPlayerDataManager.playerData.basicData.guildUid);

                    NetworkManager.instance.RequestChatNews(
                        param, 
                        new JWWW.DelegateCallbackObjectData(this.ResponseChatNews));
                }
                else 
                {
                    NetworkManager.instance.RequestGuildChatList(Main.instance.myPlayerDataManager.playerData.basicData.guildUid, new JWWW.DelegateCallbackObjectData(this.ResponseGuildChatList));
                }
            }
        }

        // Written even when the cache was still fresh and nothing was sent.
        this._lastChatRefreshTime = JWWW.instance.serverTimestamp.GetCurrerntTimestamp();
    }

    /// <summary>
    /// Applies a full chat read: stores the list, saves the first message's id as MSG_OID for later
    /// news checks, stamps the connected time and rebuilds the rows. A GuildNotInMember error
    /// re-reads basic data instead, which ends in CheckBanUser.
    /// </summary>
    private void ResponseGuildChatList(ServerErrorType errorType, object data)
    {
        if (ServerErrorType.NONE != errorType)
        {
            if (errorType == ServerErrorType.GuildNotInMember)
            {
                this.RefreshMyGuildData();
                return;
            }

            NetworkManager.instance.ShowSystemMessageServerError(errorType, 5f);
            return;
        }

        // The list is replaced, not merged. A payload that is not this list type makes the cast
        // yield null, and the Count check then throws NullReferenceException.
        this._guildChatList = data as List<Player.Basic.BasicData.MsgInfo>;
        if (this._guildChatList.Count > 0)
        {
            string chatOid = this._guildChatList[0].msg_oid;
            PlayerPrefs.SetString("MSG_OID", chatOid);
            PlayerPrefs.Save();

            if (NguiController.instance.buildHud != null)
            {
                // BUILD 메시지 뉴 마크 업데이트
                NguiController.instance.buildHud.GetComponent<BuildHud>().CheckNewGuildMsg(0);
            }
        }
        else 
        {
            // An empty list clears both the stored message id and the notice id, so the next stale
            // refresh takes the full-list path again.
            PlayerPrefs.SetString("MSG_OID", string.Empty);
            Main.instance.myPlayerDataManager.playerData.basicData.SetNotifyOid(string.Empty);
            PlayerPrefs.Save();
        }

        this._isChatRefreshing = false;
        // Stamping now makes Update wait the full caching time before the next read.
        Main.instance.myPlayerDataManager.playerData.basicData.SetChatConnectedTime(JWWW.instance.serverTimestamp.GetCurrentServerTimestamp());

        this.CreateChatList();
    }

    /// <summary>
    /// Handles the news check: restamps the connected time, may adopt the server's notice, and
    /// requests the full list only when new_msg_count is positive. On an error it returns before
    /// changing any state.
    /// </summary>
    private void ResponseChatNews(ServerErrorType errorType, object data)
    {
        if (ServerErrorType.NONE != errorType)
        {
            return;
        }

        this._isChatRefreshing = false;
        Main.instance.myPlayerDataManager.playerData.basicData.SetChatConnectedTime(JWWW.instance.serverTimestamp.GetCurrentServerTimestamp());

        Dictionary<string, object> dic = data as Dictionary<string, object>;
        int newMsgCount = dic.GetInt("new_msg_count");

        //////////////////////////////////////////////////////////////////////////
        // 공지 변경 확인
        string localNotifyOid = PlayerPrefs.GetString("NOTIFY_OID");
        // The server notice id and message are copied into basic data only when no NOTIFY_OID is
        // stored locally and the server id differs from that empty value.
        if (string.IsNullOrEmpty(localNotifyOid))
        {
            string serverNotifyOid = dic.GetString("notify_id");
            if (localNotifyOid != serverNotifyOid)
            {
                string notifyMessage = dic.GetString("notify_message");
                Main.instance.myPlayerDataManager.playerData.basicData.SetNotifyOid(serverNotifyOid);
                Main.instance.myPlayerDataManager.playerData.basicData.SetNotifyMessage(notifyMessage);
            }
        }

        //////////////////////////////////////////////////////////////////////////
        // 대화
        if (newMsgCount > 0)
        {
            // Requested directly rather than through RefreshGuildChatList, so the in-flight guard
            // is neither checked nor set.
            NetworkManager.instance.RequestGuildChatList(Main.instance.myPlayerDataManager.playerData.basicData.guildUid, new JWWW.DelegateCallbackObjectData(this.ResponseGuildChatList));
        }
    }

    /// <summary>
    /// Re-reads the player's basic data; the response ends in CheckBanUser, which either leaves the
    /// guild screens or refreshes chat.
    /// </summary>
    private void RefreshMyGuildData()
    {
        NetworkManager.instance.RequestReadSelect(new JWWW.DelegateCallbackDictionary(this.ResponseReadSelect));
    }

    /// <summary>
    /// Errors are ignored. basicData, when present, is deserialized before the ban check, so
    /// guildUid reflects the server.
    /// </summary>
    private void ResponseReadSelect(ServerErrorType errorType, Dictionary<string, object> dic)
    {
        if (ServerErrorType.NONE != errorType)
        {
            return;
        }

        // assign basic data
        Dictionary<string, object> subDic = dic.GetObject("basicData") as Dictionary<string, object>;
        if (subDic != null)
        {
            Main.instance.myPlayerDataManager.playerData.basicData.Deserialize(subDic);
        }

        //밴처리
        this.CheckBanUser();
    }

    /// <summary>
    /// A guildUid of zero or less means the player is no longer in a guild. Guild UI and effects
    /// are removed when a guild hall is cached, stored chat and notice ids are cleared, donation
    /// data is reset, a ban message shows and every window is popped. Otherwise chat is refreshed,
    /// subject to the in-flight guard.
    /// </summary>
    private void CheckBanUser()
    {
        if (Main.instance.myPlayerDataManager.playerData.basicData.guildUid <= 0)
        {
            if (Main.instance.myPlayerDataManager.playerData.bgData.cachedGuildHall != null)
            {
                NguiController.instance.RemoveUIGuildInfo();                
                NguiController.instance.RemoveGuildWarEffect();
                PlayerPrefs.SetString("MSG_OID", string.Empty);
                Main.instance.myPlayerDataManager.playerData.basicData.SetNotifyOid(string.Empty);
                PlayerPrefs.Save();
            }

            Main.instance.myPlayerDataManager.playerData.troopData.ResetDonationData();
            NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildJoinUserWindow_BanUserMessage), 5f);
            WindowManager.instance.PopAllWindow();
        }
        else
        {
            this.RefreshGuildChatList();
        }
    }

    /// <summary>
    /// Turns off attack and recon effects and the checked look on every slot button and empties the
    /// status list. It runs before each status parse, so effects reflect only the latest response,
    /// and on every tab click.
    /// </summary>
    private void ResetButtonState()
    {
        for (int i = 0; i < this.fortButtonList.Length; i++)
        {
            this.fortButtonList[i].attackEffectGo.SetActive(false);
            this.fortButtonList[i].reconEffectGo.SetActive(false);
            this.fortButtonList[i].ChangeButtonState(false);
        }

        for (int i = 0; i < this.protectorButtonList.Length; i++)
        {
            this.protectorButtonList[i].attackEffectGo.SetActive(false);
            this.protectorButtonList[i].reconEffectGo.SetActive(false);
            this.protectorButtonList[i].ChangeButtonState(false);
        }

        this._guildWarStatusMessageList.Clear();
    }

    /// <summary>
    /// Turns a status response for the enemy view into slot effects and ticker text. Entries whose
    /// key matches a slot button are parsed, filtered, sorted by start time and marked with attack
    /// or recon effects. The earliest entry, or the earliest two while chat is open, is written to
    /// the label with enemy-view wording.
    /// </summary>
    private void ResponseGuildWarMapStatusMessageEnemy(ServerErrorType errorType, Dictionary<string, object> statusMessage)
    {
        if (ServerErrorType.NONE != errorType)
        {
            NetworkManager.instance.ShowSystemMessageServerError(errorType, 5f);
            return;
        }

        this.ResetButtonState();

        GuildData guildData;
        if (this._currentHudType == GuildWarHudType.ENEMY)
            guildData = Main.instance.guildDataManager.enemyGuildData;
        else
            guildData = Main.instance.guildDataManager.myGuildData;

        // guild_uid must match the guild on screen. A response for the other guild, such as one
        // arriving after a tab switch, is dropped, leaving the effects already cleared by
        // ResetButtonState.
        if (statusMessage.ContainsKey("guild_uid"))
        {
            long tempGuildUid = statusMessage.GetLong("guild_uid");
            if (guildData.guildUid != tempGuildUid)
            {
                return;
            }
        }
        else 
        {
            // Without a guild_uid the default message is shown and no effects are set.
            this.guildWarStatusMessageLabel.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapWindow_DefaultMessage);
            return;
        }

        // Only keys that are slot button IDs are parsed, so guild_uid and any other top-level
        // field are passed over.
        foreach (string key in statusMessage.Keys)
        {
            if (this._guildWarBaseButtonList.ContainsKey(key))
            {
                GuildWarStatusMessage message = new GuildWarStatusMessage();
                Dictionary<string, object> slotDic = statusMessage[key] as Dictionary<string, object>;
                message.uid = int.Parse(key);

                // Each field, when present, can reject the entry: status NONE or SURVIVE, a zero
                // start or expiry time, or an empty attacker name. A missing field leaves the
                // struct's default and does not reject the entry.
                if (slotDic.ContainsKey("status"))
                {
                    message.status = (Player.Guild.GuildWarSlotStatus)slotDic.GetInt("status");
                    if (message.status == GuildWarSlotStatus.NONE || message.status == GuildWarSlotStatus.SURVIVE)
                        continue;
                }

                if (slotDic.ContainsKey("start"))
                {
                    message.startTime = slotDic.GetLong("start");
                    if (message.startTime == 0)
                        continue;
                }

                if (slotDic.ContainsKey("expired"))
                {
                    message.endTime = slotDic.GetLong("expired");
                    if (message.endTime == 0)
                        continue;
                }

                if (slotDic.ContainsKey("attacker"))
                {
                    message.attackerName = slotDic.GetString("attacker");
                    if (string.IsNullOrEmpty(message.attackerName) == true)
                        continue;
                }


                this._guildWarStatusMessageList.Add(message);
            }
        }

        if (this._guildWarStatusMessageList.Count == 0)
        {
            this.guildWarStatusMessageLabel.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapWindow_DefaultMessage);
            return;
        }

        // Entries are ordered by start time ascending, so index 0 is the earliest action still in
        // progress; the effect loop below marks every entry.
        this._guildWarStatusMessageList.Sort((cmp1, cmp2) => { return cmp1.startTime.CompareTo(cmp2.startTime); });

        for (int i = 0; i < this._guildWarStatusMessageList.Count; i++)
        {
            if (this._guildWarStatusMessageList[i].status == GuildWarSlotStatus.ATTACK)
            {
                this._guildWarBaseButtonList[this._guildWarStatusMessageList[i].uid.ToString()].attackEffectGo.SetActive(true);
            }
            else if (this._guildWarStatusMessageList[i].status == GuildWarSlotStatus.SCOUT)
            {
                this._guildWarBaseButtonList[this._guildWarStatusMessageList[i].uid.ToString()].reconEffectGo.SetActive(true);
            }
        }

        string message_each = string.Empty;
        for (int i = 0; i < this._guildWarStatusMessageList.Count; i++)
        {
            if (this._guildWarStatusMessageList[i].status == GuildWarSlotStatus.SCOUT)
            {
                // Slot IDs below 10 are forts: the ID is cast to GuildTownType, and only FORT_A,
                // FORT_B and FORT_C add text, so other values below 10 add nothing. Larger IDs are
                // protectors, named by the protector button's nickname.
                if (this._guildWarStatusMessageList[i].uid < 10)
                {
                    Player.Guild.GuildTownType fortNumber = (Player.Guild.GuildTownType)this._guildWarStatusMessageList[i].uid;
                    switch (fortNumber)
                    {
                        case GuildTownType.FORT_A:
                            message_each += string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapWindow_ReconEnemyFort),
                            this._guildWarStatusMessageList[i].attackerName, LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapChat_FortA));
                            break;
                        case GuildTownType.FORT_B:
                            message_each += string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapWindow_ReconEnemyFort),
                            this._guildWarStatusMessageList[i].attackerName, LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapChat_FortB));
                            break;
                        case GuildTownType.FORT_C:
                            message_each += string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapWindow_ReconEnemyFort),
                            this._guildWarStatusMessageList[i].attackerName, LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapChat_FortC));
                            break;
                    }
                }
                else
                {
                    message_each += string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapWindow_ReconEnemyVill),
                            this._guildWarStatusMessageList[i].attackerName, (this._guildWarBaseButtonList[this._guildWarStatusMessageList[i].uid.ToString()] as GuildWarProtectorButton).protectorInfo.nickName);
                }
            }
            else if (this._guildWarStatusMessageList[i].status == GuildWarSlotStatus.ATTACK)
            {
                if (this._guildWarStatusMessageList[i].uid < 10)
                {
                    Player.Guild.GuildTownType fortNumber = (Player.Guild.GuildTownType)this._guildWarStatusMessageList[i].uid;
                    switch (fortNumber)
                    {
                        case GuildTownType.FORT_A:
                            message_each += string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapWindow_AttackEnemyFort),
                            this._guildWarStatusMessageList[i].attackerName, LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapChat_FortA));
                            break;
                        case GuildTownType.FORT_B:
                            message_each += string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapWindow_AttackEnemyFort),
                            this._guildWarStatusMessageList[i].attackerName, LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapChat_FortB));
                            break;
                        case GuildTownType.FORT_C:
                            message_each += string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapWindow_AttackEnemyFort),
                            this._guildWarStatusMessageList[i].attackerName, LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapChat_FortC));
                            break;
                    }
                }
                else
                {
                    message_each += string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapWindow_AttackEnemyVill),
                            this._guildWarStatusMessageList[i].attackerName, (this._guildWarBaseButtonList[this._guildWarStatusMessageList[i].uid.ToString()] as GuildWarProtectorButton).protectorInfo.nickName);
                }
            }

            // Trims the ticker. With chat closed the loop stops after the first entry; with chat
            // open the first entry gets a newline and the loop stops after the second. E.g. three
            // entries give first with chat closed, and first, newline, second with chat open.
            if (this._isChatListOn == true)
            {
                if (i > 0)
                    break;

                message_each += "\n";
            }
            else
            {
                break;
            }
        }

        this.guildWarStatusMessageLabel.text = message_each;
    }

    /// <summary>
    /// Same parsing, filtering, sorting, effects and one- or two-entry ticker as the enemy handler,
    /// but with the ally-view message texts.
    /// </summary>
    private void ResponseGuildWarMapStatusMessageAlly(ServerErrorType errorType, Dictionary<string, object> statusMessage)
    {
        if (ServerErrorType.NONE != errorType)
        {
            NetworkManager.instance.ShowSystemMessageServerError(errorType, 5f);
            return;
        }

        this.ResetButtonState();

        GuildData guildData;
        if (this._currentHudType == GuildWarHudType.ENEMY)
            guildData = Main.instance.guildDataManager.enemyGuildData;
        else
            guildData = Main.instance.guildDataManager.myGuildData;

        // A response for a guild other than the one on screen is dropped after the effects were
        // already cleared.
        if (statusMessage.ContainsKey("guild_uid"))
        {
            long tempGuildUid = statusMessage.GetLong("guild_uid");
            if (guildData.guildUid != tempGuildUid)
            {
                return;
            }
        }
        else 
        {
            this.guildWarStatusMessageLabel.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapWindow_DefaultMessage);
            return;
        }

        foreach (string key in statusMessage.Keys)
        {
            if (this._guildWarBaseButtonList.ContainsKey(key))
            {
                GuildWarStatusMessage message = new GuildWarStatusMessage();
                Dictionary<string, object> slotDic = statusMessage[key] as Dictionary<string, object>;
                message.uid = int.Parse(key);
                
                if (slotDic.ContainsKey("status"))
                {
                    message.status = (Player.Guild.GuildWarSlotStatus)slotDic.GetInt("status");
                    if (message.status == GuildWarSlotStatus.NONE || message.status == GuildWarSlotStatus.SURVIVE)
                        continue;
                }

                if (slotDic.ContainsKey("start"))
                {
                    message.startTime = slotDic.GetLong("start");
                    if (message.startTime == 0)
                        continue;
                }

                if (slotDic.ContainsKey("expired"))
                {
                    message.endTime = slotDic.GetLong("expired");
                    if (message.endTime == 0)
                        continue;
                }

                if (slotDic.ContainsKey("attacker"))
                {
                    message.attackerName = slotDic.GetString("attacker");
                    if (string.IsNullOrEmpty(message.attackerName) == true)
                        continue;
                }                
                
                this._guildWarStatusMessageList.Add(message);
            }
        }

        if (this._guildWarStatusMessageList.Count == 0) 
        {
            this.guildWarStatusMessageLabel.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapWindow_DefaultMessage);
            return;
        }

        this._guildWarStatusMessageList.Sort((cmp1, cmp2) => { return cmp1.startTime.CompareTo(cmp2.startTime); });
                
        for (int i = 0; i < this._guildWarStatusMessageList.Count; i++)
        {
            if (this._guildWarStatusMessageList[i].status == GuildWarSlotStatus.ATTACK)
            {
                this._guildWarBaseButtonList[this._guildWarStatusMessageList[i].uid.ToString()].attackEffectGo.SetActive(true);
            }
            else if (this._guildWarStatusMessageList[i].status == GuildWarSlotStatus.SCOUT)
            {
                this._guildWarBaseButtonList[this._guildWarStatusMessageList[i].uid.ToString()].reconEffectGo.SetActive(true);
            }
        }

        string message_each = string.Empty;
        for (int i = 0; i < this._guildWarStatusMessageList.Count; i++)
        {
            if (this._guildWarStatusMessageList[i].status == GuildWarSlotStatus.SCOUT)
            {
                if (this._guildWarStatusMessageList[i].uid < 10)
                {
                    Player.Guild.GuildTownType fortNumber = (Player.Guild.GuildTownType)this._guildWarStatusMessageList[i].uid;
                    switch (fortNumber)
                    {
                        case GuildTownType.FORT_A:
                            message_each += string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapWindow_MonitoringMemberFort),
                            this._guildWarStatusMessageList[i].attackerName, LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapChat_FortA));
                            break;
                        case GuildTownType.FORT_B:
                            message_each += string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapWindow_MonitoringMemberFort),
                            this._guildWarStatusMessageList[i].attackerName, LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapChat_FortB));
                            break;
                        case GuildTownType.FORT_C:
                            message_each += string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapWindow_MonitoringMemberFort),
                            this._guildWarStatusMessageList[i].attackerName, LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapChat_FortC));
                            break;
                    }
                }
                else
                {
                    message_each += string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapWindow_MonitoringMemberVill),
                            this._guildWarStatusMessageList[i].attackerName, (this._guildWarBaseButtonList[this._guildWarStatusMessageList[i].uid.ToString()] as GuildWarProtectorButton).protectorInfo.nickName);
                }
            }
            else if (this._guildWarStatusMessageList[i].status == GuildWarSlotStatus.ATTACK)
            {
                if (this._guildWarStatusMessageList[i].uid < 10)
                {
                    Player.Guild.GuildTownType fortNumber = (Player.Guild.GuildTownType)this._guildWarStatusMessageList[i].uid;
                    switch (fortNumber)
                    {
                        case GuildTownType.FORT_A:
                            message_each += string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapWindow_AttackMemberFort),
                            this._guildWarStatusMessageList[i].attackerName, LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapChat_FortA));
                            break;
                        case GuildTownType.FORT_B:
                            message_each += string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapWindow_AttackMemberFort),
                            this._guildWarStatusMessageList[i].attackerName, LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapChat_FortB));
                            break;
                        case GuildTownType.FORT_C:
                            message_each += string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapWindow_AttackMemberFort),
                            this._guildWarStatusMessageList[i].attackerName, LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapChat_FortC));
                            break;
                    }
                }
                else
                {
                    message_each += string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapWindow_AttackMemberVill),
                            this._guildWarStatusMessageList[i].attackerName, (this._guildWarBaseButtonList[this._guildWarStatusMessageList[i].uid.ToString()] as GuildWarProtectorButton).protectorInfo.nickName);
                }
            }

            // Same trimming as the enemy handler: one entry with chat closed, two with chat open.
            if (this._isChatListOn == true)
            {
                if (i > 0)
                    break;

                message_each += "\n";
            }
            else
            {
                break;
            }
        }

        this.guildWarStatusMessageLabel.text = message_each;
    }

    /// <summary>
    /// Rebuilds the reward panel: one guild gem row sized by the win or lose config value, then
    /// member rows from the win reward table. Member rows need the guild's used ticket count to
    /// reach the table's smallest threshold; then only records with exactly that count and the
    /// matching victory flag are added. E.g. thresholds 10, 20 and 30 with 20 used add the 20 rows;
    /// 25 used adds none.
    /// </summary>
    private void CreateGuildWarRewardListUi(Player.Guild.GuildWarStatus guildWarStatus, Player.Guild.GuildWarGuildStatus guildWarGuildStatus)
    {
        // Existing rows are deleted first, so a rebuild does not stack new rows on old ones.
        RenriVoUtility.DeleteChildObject(this.guildRewardGrid.gameObject, false);
        RenriVoUtility.DeleteChildObject(this.memberRewardGrid.gameObject, false);

        GameObject go = Instantiate(this.rewardListComponentPrefab) as GameObject;
        // A failed instantiation returns before either grid is repositioned.
        if (go == null)
            return;

        GuildWarRewardListComponent rewardComponent = go.GetComponent<GuildWarRewardListComponent>();
        if (rewardComponent == null)
            return;

        rewardComponent.transform.parent = this.guildRewardGrid.transform;
        rewardComponent.transform.localScale = Vector3.one;
        rewardComponent.transform.localPosition = new Vector3(0f, 0f, -1f);
        
        int rewardCount = 0;
        if(guildWarGuildStatus == Player.Guild.GuildWarGuildStatus.WINNER)
            rewardCount = ConfigDataTable.instance.guildWarWinGem;
        else
            rewardCount = ConfigDataTable.instance.guildWarLoseGem;

        rewardComponent.Init(GuildWarRewardType.GEM, null, rewardCount, LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Resource_Gem));
        int usedTicketCount = Main.instance.guildDataManager.myGuildData.usedTicketCount;

        // This sorted copy only finds the smallest ticket threshold; an empty table makes
        // rewardList[0] throw ArgumentOutOfRangeException.
        List<GuildWarRewardTableRecord> rewardList = GuildWarRewardTable.instance.guildWarWinRewardList.Values.ToList();
        rewardList.Sort((cmp1, cmp2) => { return cmp1.usedTicketCount.CompareTo(cmp2.usedTicketCount); });
        GuildWarRewardTableRecord temp = rewardList[0];

        if (usedTicketCount >= temp.usedTicketCount)
        {
            // Iterates the unsorted table, so member rows appear in the dictionary's enumeration
            // order.
            foreach(KeyValuePair<string, GuildWarRewardTableRecord> record in GuildWarRewardTable.instance.guildWarWinRewardList)
            {
                GuildWarRewardTableRecord r = record.Value;
                if(r.usedTicketCount == usedTicketCount && r.isVictory == (guildWarGuildStatus == Player.Guild.GuildWarGuildStatus.WINNER))
                {
                    GameObject memberRewardListGo = Instantiate(this.rewardListComponentPrefab) as GameObject;
                    if (memberRewardListGo == null)
                        return;

                    GuildWarRewardListComponent memberRewardComponent = memberRewardListGo.GetComponent<GuildWarRewardListComponent>();
                    if (memberRewardComponent == null)
                        return;

                    memberRewardComponent.transform.parent = this.memberRewardGrid.transform;
                    memberRewardComponent.transform.localScale = Vector3.one;
                    memberRewardComponent.transform.localPosition = new Vector3(0f, 0f, -1f);
                    memberRewardComponent.Init(r.rewardType, r.rewardValue, r.rewardCount, r.rewardName);
                }
            }
        }

        this.guildRewardGrid.Reposition();
        this.memberRewardGrid.Reposition();
    }

    /// <summary>
    /// Master or vice only. With fewer members than guildWarApplyAvailableMemberCount, e.g. 8
    /// against a minimum of 10, a message shows and nothing else happens. Otherwise the guardian
    /// selection window opens with OnGuardianSelectFinished as its callback. Other roles get no
    /// response.
    /// </summary>
    private void OnClickGuildWarApplyButton()
    {
        string guildRole = Main.instance.myPlayerDataManager.playerData.basicData.guildRole;
        Player.Guild.GuildUserRoleType guildUserRoleType = Main.instance.myPlayerDataManager.playerData.basicData.GetGuildRoleFromServerString(guildRole);

        if (    guildUserRoleType == GuildUserRoleType.MASTER 
             || guildUserRoleType == GuildUserRoleType.VICE)
        {
            if ( Main.instance.guildDataManager.myGuildData.memberCount < ConfigDataTable.instance.guildWarApplyAvailableMemberCount )
            {
                NguiController.instance.SystemMessage(
                    LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMap_CantApply),
                    5f);
                return;
            }
        }

        if (guildUserRoleType == GuildUserRoleType.MASTER || guildUserRoleType == GuildUserRoleType.VICE)
        {            
            GuildWarSelectUserWindow.GuildWarSelectUserWindowData guildWarSelectUserWindowData;
            guildWarSelectUserWindowData.onGuardianSelectFinished = OnGuardianSelectFinished;
            WindowManager.instance.PushWindow<GuildWarSelectUserWindow>(guildWarSelectUserWindowData);
        }
    }

    /// <summary>
    /// After a successful guardian selection the lobby switches to the applied state. The guild
    /// status is set locally to STANDARD, so the next refresh in REGISTER takes the registered
    /// branch without a server read.
    /// </summary>
    private void OnGuardianSelectFinished(bool isSucceed)
    {        
        if(isSucceed)
        {
            this.guildWarGo.SetActive(false);
            this.guildWarAppliedGo.SetActive(true);
            this.lobbyAppliedLabel.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarHud_GuildWarMasterApplied);
            Main.instance.guildDataManager.guildWarGuildStatus = GuildWarGuildStatus.STANDARD;
        }
    }

    /// <summary>
    /// Only elite, member and newbie roles send a join request; master and vice go through the
    /// apply button instead.
    /// </summary>
    private void OnClickGuildWarJoinButton()
    {
        string guildRole = Main.instance.myPlayerDataManager.playerData.basicData.guildRole;
        Player.Guild.GuildUserRoleType guildUserRoleType = Main.instance.myPlayerDataManager.playerData.basicData.GetGuildRoleFromServerString(guildRole);

        if (guildUserRoleType == GuildUserRoleType.ELITE || guildUserRoleType == GuildUserRoleType.MEMBER || guildUserRoleType == GuildUserRoleType.NEWBIE)
        {
            NetworkManager.instance.RequestGuildWarRegister(new JWWW.DelegateCallbackDictionary(ResponseGuildWarRegisterRequest));
        }
    }    

    /// <summary>
    /// On success the request count label is raised locally from _requestCount, e.g. 4 becomes 5.
    /// Both join groups hide and the applied group shows the member-request text.
    /// </summary>
    private void ResponseGuildWarRegisterRequest(ServerErrorType errorType, Dictionary<string, object> dic)
    {
        if (errorType != ServerErrorType.NONE)
        {
            NetworkManager.instance.ShowSystemMessageServerError(errorType, 5f);
            return;
        }

        NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarHud_GuildWarMemberRequest), 5f);

        this.lobbyRequestLabel.text = (++this._requestCount).ToString();
        this.warJoinMasterGo.SetActive(false);
        this.warJoinMemberGo.SetActive(false);

        this.guildWarAppliedGo.SetActive(true);
        this.lobbyAppliedLabel.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarHud_GuildWarMemberRequest);
    }

    private void OnClickGuildWarInfoButton()
    {
        PopupManager.instance.Enqueue<GuildWarInfoPopup>(Main.instance.guildDataManager.guildWarStatus);
    }

    /// <summary>
    /// Closing the matching popup only clears the flag; the OK handler also dequeues it.
    /// </summary>
    private void OnClickMatchingFailedPopupCloseButton(object arg)
    {
        this._isPopupActive = false;
    }

    private void OnClickMatchingFailedPopupOkButton(object arg)
    {
        PopupManager.instance.Dequeue();
        this._isPopupActive = false;
    }

    /// <summary>
    /// Drops the selection and effects, restarts the re-read timer, hides slot controls and chat,
    /// and requests ally data only when switching from another view. Staying on ALLY just clears
    /// the screen state.
    /// </summary>
    private void OnClickAllyGuildMapTabButton()
    {        
        this._oldSlotButton = null;
        this._curSlotButton = null;
        this._mapRefreshTimer = 0f;

        this.ResetButtonState();

        this.battleInfoParentGo.SetActive(true);
        this.reconButtonGo.SetActive(false);
        this.battleButtonGo.SetActive(false);

        this.SetChatListGameObject(false);

        if (this._currentHudType != GuildWarHudType.ALLY)
        {
            this.battleLogButtonGo.SetActive(false);
            this._currentHudType = GuildWarHudType.ALLY;
            NetworkManager.instance.RequestGuildWarBattlefieldReadAlly(new JWWW.DelegateCallbackDictionary(ResponseGuildWarBattlefieldAlly));
        }
        this._currentHudType = GuildWarHudType.ALLY;
    }

    /// <summary>
    /// Applies an ally read: enemy_info fills the enemy header, info the ally header, forts and
    /// protectors the player's guild, each only when present. Checkboxes are set before
    /// RefreshGuildWarHud, which reads allyCheckBox for guardian auto-selection. Then the phase
    /// label, score panel and white background are set and ally status messages requested.
    /// </summary>
    private void ResponseGuildWarBattlefieldAlly(ServerErrorType errorType, Dictionary<string, object> dic)
    {
        if (ServerErrorType.NONE != errorType)
        {
            NetworkManager.instance.ShowSystemMessageServerError(errorType, 5f);
            // Clearing the flag on failure lets Update retry at its next deadline or timer check.
            this._isRefreshing = false;
            return;
        }

        GuildData allyGuildData = Main.instance.guildDataManager.myGuildData;
        GuildData enemyGuildData = Main.instance.guildDataManager.enemyGuildData;

        if (dic.ContainsKey("enemy_info"))
        {
            Dictionary<string, object> temp = dic.GetObject("enemy_info") as Dictionary<string, object>;

            enemyGuildData.DeserializeBattlefieldInfo(temp);
            enemyGuildMarkTexture.mainTexture = enemyGuildData.guildSymbolTexture;
            enemyGuildNameLabel.text = enemyGuildData.guildName;
            // Scores use thousands separators, e.g. 12345 shows as 12,345.
            enemyGuildPointLabel.text = enemyGuildData.guildWarScore.ToString("#,##0");
            enemyMedalCountLabel.text = "x" + enemyGuildData.guildWarCycle;
        }

        if (dic.ContainsKey("info"))
        {
            Dictionary<string, object> temp = dic.GetObject("info") as Dictionary<string, object>;

            allyGuildData.DeserializeBattlefieldInfo(temp);
            allyGuildMarkTexture.mainTexture = allyGuildData.guildSymbolTexture;
            allyGuildNameLabel.text = allyGuildData.guildName;
            allyGuildPointLabel.text = allyGuildData.guildWarScore.ToString("#,##0");
            allyMedalCountLabel.text = "x" + allyGuildData.guildWarCycle;
        }

        if (dic.ContainsKey("forts"))
        {
            Dictionary<string, object> temp = dic.GetObject("forts") as Dictionary<string, object>;
            allyGuildData.DeserializeBattlefieldForts(temp);
        }

        if (dic.ContainsKey("protectors"))
        {
            Dictionary<string, object> temp = dic.GetObject("protectors") as Dictionary<string, object>;
            allyGuildData.DeserializeBattlefieldProtectors(temp);
        }

        this.allyCheckBox.isChecked = true;
        this.enemyCheckBox.isChecked = false;
        this.RefreshGuildWarHud();

        Player.Guild.GuildWarStatus guildWarStatus = Main.instance.guildDataManager.guildWarStatus;        
        string guildWarStatusStr = string.Empty;
        switch (guildWarStatus)
        {
            case Player.Guild.GuildWarStatus.NONE:
                guildWarStatusStr = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapWindow_None);
                break;
            case Player.Guild.GuildWarStatus.REGISTER:
                guildWarStatusStr = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapWindow_Register);
                break;
            case Player.Guild.GuildWarStatus.READY:
                guildWarStatusStr = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapWindow_Ready);
                break;
            case Player.Guild.GuildWarStatus.WAR1:
                guildWarStatusStr = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapWindow_War1);
                break;
            case Player.Guild.GuildWarStatus.WAR2:
                guildWarStatusStr = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapWindow_War2);
                break;
            case Player.Guild.GuildWarStatus.SCORING:
                guildWarStatusStr = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapWindow_Scoring);
                break;
            case Player.Guild.GuildWarStatus.END:
                guildWarStatusStr = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapWindow_End);
                break;
            case Player.Guild.GuildWarStatus.TRUCE:
                guildWarStatusStr = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapWindow_Truce);
                break;
        }

        this.lobbyGuildWarStatusLabel.text = guildWarStatusStr;
        this.guildWarStatusLabel.text = guildWarStatusStr;
        // The score panel shows in WAR1, WAR2, SCORING and END.
        bool isBattleScoreReady = guildWarStatus == GuildWarStatus.WAR1 || guildWarStatus == GuildWarStatus.WAR2 || guildWarStatus == GuildWarStatus.SCORING || guildWarStatus == GuildWarStatus.END;
        this.battleScoreGo.SetActive(isBattleScoreReady);
        this.backgroundMapSprite.color = Color.white;

        // Requested for the player's guild; if the view changes before the reply, the guild_uid
        // check in the handler drops it.
        NetworkManager.instance.RequestGuildWarMapStatusMessage(Main.instance.guildDataManager.myGuildData.guildUid, new JWWW.DelegateCallbackDictionary(ResponseGuildWarMapStatusMessageAlly));
        // Cleared after the status request is sent, so the periodic timer can fire again.
        this._isRefreshing = false;
    }

    /// <summary>
    /// Same reset as the ally tab, except the chat window is left as it is; enemy data is requested
    /// only when switching views.
    /// </summary>
    private void OnClickEnemyGuildMapTabButton()
    {
        this._oldSlotButton = null;
        this._curSlotButton = null;
        this._mapRefreshTimer = 0f;

        this.ResetButtonState();       

        this.battleInfoParentGo.SetActive(true);
        this.reconButtonGo.SetActive(false);
        this.battleButtonGo.SetActive(false);

        if (this._currentHudType != GuildWarHudType.ENEMY)
        {
            this.battleLogButtonGo.SetActive(false);
            this._currentHudType = GuildWarHudType.ENEMY;
            NetworkManager.instance.RequestGuildWarBattlefieldReadEnemy(new JWWW.DelegateCallbackDictionary(ResponseGuildWarBattlefieldEnemy));
        }
        this._currentHudType = GuildWarHudType.ENEMY;
    }

    /// <summary>
    /// Applies an enemy read: my_info fills the player's guild summary, while info, forts and
    /// protectors fill the enemy guild. The map frame is forced on before RefreshGuildWarHud, which
    /// may switch back to the lobby. The ally header comes from the player's basic data and the
    /// guild logo table, the enemy header from enemyGuildData.
    /// </summary>
    private void ResponseGuildWarBattlefieldEnemy(ServerErrorType errorType, Dictionary<string, object> dic)
    {
        if (ServerErrorType.NONE != errorType)
        {
            NetworkManager.instance.ShowSystemMessageServerError(errorType, 5f);
            this._isRefreshing = false;
            return;
        }

        Player.Basic.BasicData basicData = Main.instance.myPlayerDataManager.playerData.basicData;
        GuildData allyGuildData = Main.instance.guildDataManager.myGuildData;
        GuildData enemyGuildData = Main.instance.guildDataManager.enemyGuildData;

        if (dic.ContainsKey("my_info"))
        {
            Dictionary<string, object> temp = dic.GetObject("my_info") as Dictionary<string, object>;
            allyGuildData.DeserializeBattlefieldInfo(temp);            
        }

        if (dic.ContainsKey("info"))
        {
            Dictionary<string, object> temp = dic.GetObject("info") as Dictionary<string, object>;
            enemyGuildData.DeserializeBattlefieldInfo(temp);            
        }

        if (dic.ContainsKey("forts"))
        {
            Dictionary<string, object> temp = dic.GetObject("forts") as Dictionary<string, object>;
            enemyGuildData.DeserializeBattlefieldForts(temp);
        }

        if (dic.ContainsKey("protectors"))
        {
            Dictionary<string, object> temp = dic.GetObject("protectors") as Dictionary<string, object>;
            enemyGuildData.DeserializeBattlefieldProtectors(temp);
        }

        this.lobbyFrameGo.SetActive(false);
        this.mapFrameGo.SetActive(true);
        this.allyCheckBox.isChecked = false;
        this.enemyCheckBox.isChecked = true;
        this.RefreshGuildWarHud();

        GuildLogoTable allyGuildLogoTable;
        // TryGetValue leaves allyGuildLogoTable at its default when the symbol has no entry in the
        // logo table.
        SocialTable.instance.guildLogoTables.TryGetValue(basicData.guildSymbol, out allyGuildLogoTable);
        this.allyGuildMarkTexture.mainTexture = allyGuildLogoTable.logoTexture;
        this.allyGuildNameLabel.text = basicData.guildName;
        this.allyGuildPointLabel.text = allyGuildData.guildWarScore.ToString("#,##0");
        this.allyMedalCountLabel.text = "x" + allyGuildData.guildWarCycle;
        this.enemyGuildMarkTexture.mainTexture = enemyGuildData.guildSymbolTexture;
        this.enemyGuildNameLabel.text = enemyGuildData.guildName;
        this.enemyGuildPointLabel.text = enemyGuildData.guildWarScore.ToString("#,##0");
        this.enemyMedalCountLabel.text = "x" + enemyGuildData.guildWarCycle;

        Player.Guild.GuildWarStatus guildWarStatus = Main.instance.guildDataManager.guildWarStatus;
        string guildWarStatusStr = string.Empty;
        switch (guildWarStatus)
        {
            case Player.Guild.GuildWarStatus.NONE:
                guildWarStatusStr = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapWindow_None);
                break;
            case Player.Guild.GuildWarStatus.REGISTER:
                guildWarStatusStr = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapWindow_Register);
                break;
            case Player.Guild.GuildWarStatus.READY:
                guildWarStatusStr = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapWindow_Ready);
                break;
            case Player.Guild.GuildWarStatus.WAR1:
                guildWarStatusStr = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapWindow_War1);
                break;
            case Player.Guild.GuildWarStatus.WAR2:
                guildWarStatusStr = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapWindow_War2);
                break;
            case Player.Guild.GuildWarStatus.SCORING:
                guildWarStatusStr = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapWindow_Scoring);
                break;
            case Player.Guild.GuildWarStatus.END:
                guildWarStatusStr = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapWindow_End);
                break;
            case Player.Guild.GuildWarStatus.TRUCE:
                guildWarStatusStr = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapWindow_Truce);
                break;
        }

        this.lobbyGuildWarStatusLabel.text = guildWarStatusStr;
        this.guildWarStatusLabel.text = guildWarStatusStr;
        // Unlike the ally handler, SCORING is not in this list, so the score panel hides during
        // scoring in the enemy view.
        bool isBattleScoreReady = guildWarStatus == GuildWarStatus.WAR1 || guildWarStatus == GuildWarStatus.WAR2 || guildWarStatus == GuildWarStatus.END;
        this.battleScoreGo.SetActive(isBattleScoreReady);

        // The map is tinted per war phase in the enemy view and set back to white in every other
        // phase.
        if (guildWarStatus == Player.Guild.GuildWarStatus.WAR1)
            this.backgroundMapSprite.color = new Color(99f / 255f, 139f / 255f, 1f, 1f);
        else if (guildWarStatus == Player.Guild.GuildWarStatus.WAR2)
            this.backgroundMapSprite.color = new Color(165f / 255f, 129f / 255f, 147f / 255f, 1f);
        else
            this.backgroundMapSprite.color = Color.white;

        // Here the flag is cleared before the status request, the reverse of the ally handler;
        // either way no battlefield read remains in flight.
        this._isRefreshing = false;
        NetworkManager.instance.RequestGuildWarMapStatusMessage(enemyGuildData.guildUid, new JWWW.DelegateCallbackDictionary(ResponseGuildWarMapStatusMessageEnemy));
    }

    /// <summary>
    /// Each frame moves the color Time.deltaTime * 2 of the remaining way to the target, about 3.3%
    /// per frame at 60 fps, so the gap shrinks geometrically. The loop ends once Color's equality
    /// operator treats the two colors as equal.
    /// </summary>
    private IEnumerator LerpMapColor(Color targetColor)
    {
        Color curColor = this.backgroundMapSprite.color;

        while(curColor != targetColor)
        {
            curColor = Color.Lerp(curColor, targetColor, Time.deltaTime * 2f);
            this.backgroundMapSprite.color = curColor;
            yield return null;
        }
    }

    /// <summary>
    /// Needs a selected slot and an elapsed recon cooldown. The attack target is filled first
    /// because ReconGuildUser reads it from the controller.
    /// </summary>
    private void OnClickReconButton()
    {
        if (this._curSlotButton != null && this._isReconAllowed == true)
        {            
            this.OnClickReconBattleButton();
            this.ReconGuildUser();
        }
    }

    /// <summary>
    /// Writes the selected slot into guildAttackController. Both slot fields are reset to NONE and
    /// the view's guild UID is set, then either the fort town type or the protector slot is filled.
    /// Recon and battle share it, so both act on the same target.
    /// </summary>
    private void OnClickReconBattleButton()
    {
        GuildData guildData;
        if (this._currentHudType == GuildWarHudType.ENEMY)
            guildData = Main.instance.guildDataManager.enemyGuildData;
        else
            guildData = Main.instance.guildDataManager.myGuildData;

        Main.instance.guildAttackController.guildTownType = Player.Guild.GuildTownType.NONE;        
        Main.instance.guildAttackController.guildProtectorSlot = Player.Guild.ProtectorSlot.NONE;
        Main.instance.guildAttackController.guildUid = guildData.guildUid;

        if (this._curSlotButton is GuildWarFortButton)
        {
            Player.Guild.GuildTownType slot = (this._curSlotButton as GuildWarFortButton).slot;
            Main.instance.guildAttackController.guildTownType = slot;
        }
        else if (this._curSlotButton is GuildWarProtectorButton)
        {
            Player.Guild.GuildProtectorInfo protectorInfo = (this._curSlotButton as GuildWarProtectorButton).protectorInfo;
            Main.instance.guildAttackController.guildProtectorSlot = protectorInfo.slot;
        }
    }

    /// <summary>
    /// Sends the visit request for the target held in guildAttackController. A fort target takes
    /// precedence over a protector slot, and with neither set nothing is sent.
    /// </summary>
    public void ReconGuildUser()
    {
        if (Main.instance.guildAttackController.guildTownType != Player.Guild.GuildTownType.NONE)
        {
            NetworkManager.instance.RequestVisitGuildWarPort(Main.instance.guildAttackController.guildUid, Main.instance.guildAttackController.guildTownType, new JWWW.DelegateCallbackDictionary(ResponseGuildAttackData));
        }
        else if (Main.instance.guildAttackController.guildProtectorSlot != Player.Guild.ProtectorSlot.NONE)
        {
            NetworkManager.instance.RequestVisitGuildWarProtector(Main.instance.guildAttackController.guildUid, (int)Main.instance.guildAttackController.guildProtectorSlot, new JWWW.DelegateCallbackDictionary(ResponseGuildAttackData));
        }
    }

    /// <summary>
    /// Membership errors open the guild war error popup, other errors a timed message. On success
    /// the loading HUD starts, timers are cleared and the game leaves guild war mode for
    /// GUILD_ATTACK with the response under ENEMY_DATA.
    /// </summary>
    private void ResponseGuildAttackData(ServerErrorType errorType, Dictionary<string, object> playerDataDic)
    {
        if (ServerErrorType.NONE != errorType)
        {
            if (errorType == ServerErrorType.GuildWarNonGuildMember || errorType == ServerErrorType.GuildNotInMember)
            {
                Main.instance.guildWarController.ShowGuildWarErrorPopup();
            }
            else
            {
                NetworkManager.instance.ShowSystemMessageServerError(errorType, 5f);
            }
            return;
        }

        StartCoroutine(NguiController.instance.ActivateLoadingHud(NguiController.LoadingType.ATTACK));
        TimerManager.instance.Clear();

        Dictionary<string, object> dic = new Dictionary<string, object>();
        dic.Add("ENEMY_DATA", playerDataDic);        
        Main.instance.guildWarController.Exit(Main.GameModeType.GUILD_ATTACK, dic);
    }

    /// <summary>
    /// A player who joined after the guild registered cannot battle, e.g. registered at 1000 and
    /// joined at 1200 is refused. Otherwise the donation ranking connected time is reset, the
    /// target is filled and the server is asked whether battle can start.
    /// </summary>
    private void OnClickBattleButton()
    {
        if (this._curSlotButton != null)
        {
            if (Main.instance.guildDataManager.myGuildData.registerTime < Main.instance.myPlayerDataManager.playerData.basicData.joinedTime)
            {
                NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarHud_CannotBattle), 5f);
                return;
            }

            Main.instance.myPlayerDataManager.playerData.basicData.ResetGuildTownDonationRankingListConnectedTime();
            
            this.OnClickReconBattleButton();
            NetworkManager.instance.RequestGuildWarBattlefieldReady(new JWWW.DelegateCallbackDic<int, int, List<string>, List<string>>(ResponseGuildWarBattlefieldReady));
        }
    }

    /// <summary>
    /// errorType is an int here, with 0 meaning success. Time errors open the error popup and other
    /// errors return silently. On success the ticket count is stored, each hero list replaces the
    /// stored one only when non-null, and the battle window opens.
    /// </summary>
    private void ResponseGuildWarBattlefieldReady(int errorType, int ticketCount, List<string> deadHeroList, List<string> selectedHeroList)
    {
        if (0 != errorType)
        {
            if (errorType == (int)ServerErrorType.GuildWarTimeError
                || errorType == (int)ServerErrorType.ExpeditionTimeError)
            {
                Main.instance.guildWarController.ShowGuildWarErrorPopup();
            }
            return;
        }
                
        Main.instance.guildDataManager.currentGuildWarTicketCount = ticketCount;

        if(null != deadHeroList)
            Main.instance.myPlayerDataManager.playerData.heroData.guildAttackDeadHeroList = deadHeroList;

        if(null != selectedHeroList)
            Main.instance.myPlayerDataManager.playerData.heroData.guildAttackSelectedHeroList = selectedHeroList;

        WindowManager.instance.PushWindow<GuildWarBattleWindow>(null);
    }

    /// <summary>
    /// A second click on the checked slot unchecks it and hides every slot control. Otherwise the
    /// old slot is unchecked, the new one checked, and controls shown by slot kind, view and phase.
    /// After a deselect the same button stays current, so clicking it again finds it unchecked and
    /// selects it.
    /// </summary>
    public void OnClickSlotButton(GuildWarBaseButton slotButton)
    {
        this._oldSlotButton = this._curSlotButton;
        this._curSlotButton = slotButton;

        if (this._oldSlotButton == this._curSlotButton && this._curSlotButton.isChecked == true)
        {
            this._curSlotButton.ChangeButtonState(false);
            this.reconButtonGo.SetActive(false);
            this.battleButtonGo.SetActive(false);
            this.battleLogButtonGo.SetActive(false);
            GuildWarProtectorButton protectorButton = this._curSlotButton as GuildWarProtectorButton;
            if (protectorButton != null)            
                this.updateSlotGo.SetActive(false);
            
            return;
        }

        if (this._oldSlotButton != null)
        {
            this._oldSlotButton.ChangeButtonState(false);
        }

        Player.Guild.GuildWarStatus guildWarStatus = Main.instance.guildDataManager.guildWarStatus;
        if (this._curSlotButton != null)
        {
            this._curSlotButton.ChangeButtonState(true);

            if (this._curSlotButton is GuildWarProtectorButton)
            {
                GuildWarProtectorButton protectorButton = this._curSlotButton as GuildWarProtectorButton;
                if (protectorButton != null)
                {
                    // The update control shows only in READY, for a guild taking part as
                    // protector, on the player's own slot.
                    bool isUpdateSlotActive = guildWarStatus == Player.Guild.GuildWarStatus.READY && Main.instance.guildDataManager.myGuildData.isGuildWarProtector && protectorButton.isMine;
                    this.updateSlotGo.SetActive(isUpdateSlotActive);

                    // The battle log shows only for a placed protector once the war has started:
                    // WAR1, WAR2, SCORING or END.
                    this.battleLogButtonGo.SetActive(protectorButton.isPlaced 
                        && (guildWarStatus == Player.Guild.GuildWarStatus.WAR1 || guildWarStatus == Player.Guild.GuildWarStatus.WAR2 || guildWarStatus == Player.Guild.GuildWarStatus.SCORING|| guildWarStatus == Player.Guild.GuildWarStatus.END));

                    // Ally view: visiting is offered on a placed protector that is not fully
                    // destroyed, so destroyedRate 100 hides it.
                    if (this.allyCheckBox.isChecked == true)
                    {
                        this.reconButtonGo.SetActive(protectorButton.isPlaced && protectorButton.destroyedRate < 100);
                        this.battleButtonGo.SetActive(false);
                        this.reconButtonLabel.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarHud_Visit);
                    }
                    else
                    {
                        // Enemy view: recon outside the fighting phases, battle during WAR1 and
                        // WAR2. In NONE, REGISTER or TRUCE neither control is changed.
                        if (guildWarStatus == Player.Guild.GuildWarStatus.READY || guildWarStatus == Player.Guild.GuildWarStatus.SCORING || guildWarStatus == Player.Guild.GuildWarStatus.END)
                        {
                            this.reconButtonGo.SetActive(protectorButton.isPlaced && protectorButton.destroyedRate < 100);
                            this.battleButtonGo.SetActive(false);
                            this.reconButtonLabel.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarHud_Recon);
                        }
                        else if (guildWarStatus == Player.Guild.GuildWarStatus.WAR1 || guildWarStatus == Player.Guild.GuildWarStatus.WAR2)
                        {
                            this.reconButtonGo.SetActive(false);
                            this.battleButtonGo.SetActive(protectorButton.isPlaced && protectorButton.destroyedRate < 100);
                        }
                    }                    
                }
            }
            else if (this._curSlotButton is GuildWarFortButton)
            {
                GuildWarFortButton fortButton = this._curSlotButton as GuildWarFortButton;
                if (fortButton != null)
                {
                    this.updateSlotGo.SetActive(false);

                    // Ally forts: battle log once the war has started, visit while not fully
                    // destroyed, never battle.
                    if (this.allyCheckBox.isChecked == true)
                    {
                        this.battleLogButtonGo.SetActive((guildWarStatus == Player.Guild.GuildWarStatus.WAR1 || guildWarStatus == Player.Guild.GuildWarStatus.WAR2 || guildWarStatus == Player.Guild.GuildWarStatus.SCORING || guildWarStatus == Player.Guild.GuildWarStatus.END));
                        this.reconButtonGo.SetActive((fortButton.destroyedRate < 100));
                        this.battleButtonGo.SetActive(false);
                        this.reconButtonLabel.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarHud_Visit);
                    }
                    else
                    {
                        // Enemy forts add a lock check to the log, recon and battle controls.
                        this.battleLogButtonGo.SetActive((!fortButton.isLock) && (guildWarStatus == Player.Guild.GuildWarStatus.WAR1 || guildWarStatus == Player.Guild.GuildWarStatus.WAR2 || guildWarStatus == Player.Guild.GuildWarStatus.SCORING || guildWarStatus == Player.Guild.GuildWarStatus.END));
                        
                        if (guildWarStatus == Player.Guild.GuildWarStatus.READY || guildWarStatus == Player.Guild.GuildWarStatus.SCORING || guildWarStatus == Player.Guild.GuildWarStatus.END)
                        {
                            this.reconButtonGo.SetActive((!fortButton.isLock) && (fortButton.destroyedRate < 100));
                            this.battleButtonGo.SetActive(false);
                            this.reconButtonLabel.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarHud_Recon);
                        }
                        else if (guildWarStatus == Player.Guild.GuildWarStatus.WAR1 || guildWarStatus == Player.Guild.GuildWarStatus.WAR2)
                        {
                            this.reconButtonGo.SetActive(false);
                            this.battleButtonGo.SetActive((!fortButton.isLock) && (fortButton.destroyedRate < 100));
                        }
                    }                    
                }                
            }
        }
    }

    /// <summary>
    /// Same conditions as the update control's visibility, plus the cooldown that Update computes.
    /// </summary>
    private void OnClickProtectorUpdateButton()
    {
        GuildWarProtectorButton protectorButton = this._curSlotButton as GuildWarProtectorButton;
        if (protectorButton != null && Main.instance.guildDataManager.myGuildData.isGuildWarProtector && protectorButton.isMine && this._isProtectorUpdateAllowed)
        {
            NetworkManager.instance.RequestGuildWarProtectorUpdate(new JWWW.DelegateCallbackDictionary(this.ResponseGuildWarProtectorUpdate));
        }
    }

    private void ResponseGuildWarProtectorUpdate(ServerErrorType errorType, Dictionary<string, object> playerDataDic)
    {
        if (ServerErrorType.NONE != errorType)
        {
            NetworkManager.instance.ShowSystemMessageServerError(errorType, 5f);
            return;
        }
        
        NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_SaveSetting), 5f);
    }

    /// <summary>
    /// Builds the battle log popup for the selected slot from the guild of the current view. For
    /// protectors the name and level come from the button's labels, and the level is parsed with
    /// Convert.ToInt32 after trimming, so non-numeric text throws FormatException. Forts use the
    /// localized fort name. pos is the slot enum as an int; with no selection neither is filled.
    /// </summary>
    private void OnClickBattleLogButton()
    {
        GuildWarBattleLogPopup.InitArguments popupArgs = new GuildWarBattleLogPopup.InitArguments();

        if (this._currentHudType == GuildWarHudType.ENEMY)
        {
            GuildData enemyGuildData = Main.instance.guildDataManager.enemyGuildData;
            popupArgs.guildName = enemyGuildData.guildName;
            popupArgs.guildSymbol = enemyGuildData.guildTextureId;
            popupArgs.guildUid = enemyGuildData.guildUid;
            popupArgs.cycle = Main.instance.guildDataManager.myGuildData.guildWarCycle;           
            popupArgs.isMyGuild = false;
        }
        else
        {
            GuildData allyGuildData = Main.instance.guildDataManager.myGuildData;
            popupArgs.guildName = allyGuildData.guildName;
            popupArgs.guildSymbol = allyGuildData.guildTextureId;
            popupArgs.guildUid = allyGuildData.guildUid;
            popupArgs.cycle = Main.instance.guildDataManager.enemyGuildData.guildWarCycle;
            popupArgs.isMyGuild = true;            
        }

        if (this._curSlotButton is GuildWarProtectorButton)
        {
            GuildWarProtectorButton protectorButton = this._curSlotButton as GuildWarProtectorButton;
            popupArgs.userName = protectorButton.userNameLabel.text;
            popupArgs.userLevel = System.Convert.ToInt32(protectorButton.userLevelLabel.text.ToString().Trim());
            popupArgs.pos = (int)protectorButton.slot;
            popupArgs.isProtector = true;
        }
        else if (this._curSlotButton is GuildWarFortButton)
        {
            GuildWarFortButton fortButton = this._curSlotButton as GuildWarFortButton;
            switch(fortButton.slot)
            {
                case GuildTownType.FORT_A:
                    popupArgs.userName = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapChat_FortA);
                    break;
                case GuildTownType.FORT_B:
                    popupArgs.userName = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapChat_FortB);
                    break;
                case GuildTownType.FORT_C:
                    popupArgs.userName = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapChat_FortC);
                    break;
            }            
            popupArgs.pos = (int)fortButton.slot;
            popupArgs.isProtector = false;
        }

        PopupManager.instance.Enqueue<GuildWarBattleLogPopup>(popupArgs);
    }

    /// <summary>
    /// Opens chat: the notice animator jumps to the end of its off state, the input shows the guide
    /// text, and the notice opens when the stored NOTIFY_OID differs from the current one. Without
    /// an Animator on the notice object it returns before any refresh.
    /// </summary>
    private void OnClickChatOpenButton()
    {
        this.SetChatListGameObject(true);
        if (this._isChatListOn)
        {
            Animator anim = this.chatNoticeGo.GetComponent<Animator>();
            if (null == anim)
            {
                return;
            }

            // Playing at normalized time 1 starts at the end of the off state, so the notice
            // begins collapsed without animating.
            anim.Play("off", 0, 1);
            this.guildChatInputLabel.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildJoinUserWindow_MessageGuide);

            // When the key has never been stored, nothing is written or shown here.
            if (PlayerPrefs.HasKey("NOTIFY_OID") == true)
            {
                string localNotiOid = PlayerPrefs.GetString("NOTIFY_OID");
                if (localNotiOid != Main.instance.myPlayerDataManager.playerData.basicData.notifyOid)
                {
                    PlayerPrefs.SetString("NOTIFY_OID", Main.instance.myPlayerDataManager.playerData.basicData.notifyOid);
                    anim.SetTrigger("on");
                    this._isNoticeOn = true;
                }
            }

            // Cleared so the refresh below is not skipped by the in-flight guard.
            this._isChatRefreshing = false;
            if (this._isStartCoroutine == false)
            {
                StartCoroutine(this.UpdateRemainingPushTime());
            }

            // Connected times are reset before the chat and basic data requests. The basic data
            // response runs CheckBanUser, which refreshes chat again if the player is still in a
            // guild.
            Main.instance.myPlayerDataManager.playerData.basicData.ResetChatConnectedTime();
            Main.instance.myPlayerDataManager.playerData.basicData.ResetGuildInfoConnectedTime();

            this.RefreshGuildChatList();
            this.RefreshMyGuildData();
        }
    }

    private void OnClickChatCloseButton()
    {
        this.SetChatListGameObject(false);
    }

    /// <summary>
    /// On failure the push button hides. On success the returned cooldown is stored, the gem use is
    /// tracked and the countdown coroutine starts.
    /// </summary>
    private void ResponseGuildNotifyPush(ServerErrorType errorType, object data)
    {
        if (ServerErrorType.NONE != errorType)
        {
            this.pushNotifyButton.gameObject.SetActive(false);
            return;
        }

        Dictionary<string, object> dic = data as Dictionary<string, object>;
        Main.instance.myPlayerDataManager.playerData.basicData.SetPushNotifyCoolTime(dic.GetLong("push_cooltime"));

        FiveRocksManager.instance.TrackUsedGemToSendPush(ConfigDataTable.instance.guildPushGem);        														
        StartCoroutine(this.UpdateRemainingPushTime());
    }

    /// <summary>
    /// Counts down the push cooldown once per second on the notice button. Non-masters get the
    /// button hidden and skip the loop. The loop ends when the remaining time reaches zero,
    /// restoring the push text, or when Close clears the flag.
    /// </summary>
    private IEnumerator UpdateRemainingPushTime()
    {
        this._isStartCoroutine = true;
        if (Main.instance.myPlayerDataManager.playerData.basicData.isMaster == true)
        {
            this.pushNotifyButton.gameObject.SetActive(true);
        }
        else
        {
            this.pushNotifyButton.gameObject.SetActive(false);
            this._isStartCoroutine = false;
        }

        while (this._isStartCoroutine == true)
        {
            // The label is rewritten on every tick, e.g. 90 seconds remaining and then 89.
            yield return new WaitForSeconds(1);
            long remaining = JWWW.instance.serverTimestamp.GetRemainingTime(Main.instance.myPlayerDataManager.playerData.basicData.pushNotifyCoolTime);
            if (remaining > 0)
            {
                this.guildNoticeButtonLabel.text = JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(remaining);
            }
            else
            {                
                this._isStartCoroutine = false;
                this.guildNoticeButtonLabel.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildNotification_Push);
            }
        }
    }

    private void OnClickMessageSendButton()
    {
        // Rejects empty or whitespace input, and the unchanged guide text the input holds after
        // opening chat or after a send.
        if (string.IsNullOrEmpty(this.guildChatInputLabel.text.Trim()) || string.Equals(this.guildChatInputLabel.text, LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildJoinUserWindow_MessageGuide)))
        {
            NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildJoinUserWindow_MessageGuide), 5f);
            return;
        }

        string strBanWord = guildChatInputLabel.text;
        strBanWord = BanWordsTable.instance.FilterBanMsg(strBanWord);
        // 개행을 스페이스로 변경
        strBanWord = strBanWord.Replace("\n", " ");
        Dictionary<string, object> param = new Dictionary<string, object>();
        param.Add("guild_uid", Main.instance.myPlayerDataManager.playerData.basicData.guildUid);
        param.Add("msg_text", strBanWord);
        // The type is sent as the lowercased enum name, chat.
        param.Add("msg_type", GuildMsgType.CHAT.ToString().ToLower());
        NetworkManager.instance.RequestGuildChatSend(param, new JWWW.DelegateCallbackObjectData(ResponseMessageSend));
    }

    /// <summary>
    /// GuildNotInMember re-reads basic data so CheckBanUser can handle a removed member. On success
    /// the input goes back to the guide text and chat is refreshed.
    /// </summary>
    private void ResponseMessageSend(ServerErrorType errorType, object data)
    {
        if (ServerErrorType.NONE != errorType)
        {
            if (errorType == ServerErrorType.GuildNotInMember)
            {
                this.RefreshMyGuildData();
                return;
            }

            NetworkManager.instance.ShowSystemMessageServerError(errorType, 5f);
            return;
        }

        Main.instance.myPlayerDataManager.playerData.basicData.ResetChatConnectedTime();
        this.guildChatInputLabel.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildJoinUserWindow_MessageGuide);
        this.RefreshGuildChatList();
    }

    /// <summary>
    /// Toggles the notice with on and off triggers, tracking state in _isNoticeOn, which
    /// InitBattlefieldInfo and OnClickChatOpenButton also set.
    /// </summary>
    private void OnClickNoticeButton()
    {
        Animator anim = this.chatNoticeGo.GetComponent<Animator>();
        if (null == anim)
        {
            return;
        }

        if (this._isNoticeOn)
        {
            anim.SetTrigger("off");
        }
        else
        {
            anim.SetTrigger("on");
        }
        this._isNoticeOn = !this._isNoticeOn;
    }

    /// <summary>
    /// While the cooldown runs only a message shows. Otherwise a two-button popup offers the push
    /// for guildPushGem gems, with the cost as the first button's text.
    /// </summary>
    private void OnClickPushSendButton()
    {
        long remainingCooltime = JWWW.instance.serverTimestamp.GetRemainingTime(Main.instance.myPlayerDataManager.playerData.basicData.pushNotifyCoolTime);
        if (remainingCooltime > 0)
        {
            NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildNotification_PushCoolTimeSysmessage), 5f);
        }
        else 
        {
            TwoButtonPopup.InitArguments popupArgsUseGem;
            popupArgsUseGem = new TwoButtonPopup.InitArguments();
            popupArgsUseGem.resourceType = BasePopup.ResourceType.GEM;
            popupArgsUseGem.titleText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildNotification_PopUpTitle);
            popupArgsUseGem.descText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildNotification_UesGemDesc);
            popupArgsUseGem.firstButtonClickHandler = OnClickYesButton;
            popupArgsUseGem.firstButtonText = ConfigDataTable.instance.guildPushGem.ToString();
            popupArgsUseGem.secondButtonClickHandler = OnClickNoButton;
            popupArgsUseGem.secondButtonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildNotification_PopupNo);
            PopupManager.instance.Enqueue<TwoButtonPopup>(popupArgsUseGem, BasePopup.PopupType.NORMAL);
        }
    }

    /// <summary>
    /// Only when UseGem reports success is the push requested and the popup closed; otherwise the
    /// popup stays open and a need-gem message shows.
    /// </summary>
    private void OnClickYesButton(object obj)
    {
        if (Main.instance.myPlayerDataManager.playerData.basicData.UseGem(ConfigDataTable.instance.guildPushGem) == true)
        {
            NetworkManager.instance.RequestGuildNotifyPush(new JWWW.DelegateCallbackObjectData(this.ResponseGuildNotifyPush));
            PopupManager.instance.Dequeue();
        }
        else
        {
            NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Popup_NeedGem), 5f);
        }                
    }

    private void OnClickNoButton(object obj)
    {
        PopupManager.instance.Dequeue();
    }

    /// <summary>
    /// The win and lose buttons send the same reward request and share one response handler.
    /// </summary>
    private void OnClickWinRewardReceiveButton()
    {
        NetworkManager.instance.RequestRegisterGuildWarReward(new JWWW.DelegateCallbackDictionary(this.ResponseReceiveGuildWarReward));
    }

    private void OnClickLoseRewardReceiveButton()
    {
        NetworkManager.instance.RequestRegisterGuildWarReward(new JWWW.DelegateCallbackDictionary(this.ResponseReceiveGuildWarReward));
    }

    /// <summary>
    /// The result frame hides on both failure and success; a failure also shows the server error.
    /// </summary>
    private void ResponseReceiveGuildWarReward(ServerErrorType errorType, Dictionary<string, object> dic)
    {
        if (errorType != ServerErrorType.NONE)
        {
            NetworkManager.instance.ShowSystemMessageServerError(errorType, 5f);
            this.guildWarResultFrameGo.SetActive(false);            
            return;
        }

        // dic for reward pending. not currently necessary
        this.guildWarResultFrameGo.SetActive(false);
    }

    /// <summary>
    /// Activates the board before checking for its component, then fills it from the guild of the
    /// current view. In the ENEMY view that is the enemy guild, whatever the local variable is
    /// called.
    /// </summary>
    private void OnClickLeaderBoardButton()
    {
        this.guildWarContributionRankingBoardGo.SetActive(true);

        GuildWarContributionRankingBoard guildWarContributionRankingBoard = this.guildWarContributionRankingBoardGo.GetComponent<GuildWarContributionRankingBoard>();
        if (guildWarContributionRankingBoard == null)
            return;

        GuildData myGuildData;
        if (this._currentHudType == GuildWarHudType.ENEMY)
            myGuildData = Main.instance.guildDataManager.enemyGuildData;
        else
            myGuildData = Main.instance.guildDataManager.myGuildData;

        guildWarContributionRankingBoard.CreateGuildWarContributionList(myGuildData);        
    }

    /// <summary>
    /// Leaves guild war mode for BUILD with no extra data.
    /// </summary>
    private void OnClickCloseButton()
    {
        Main.instance.guildWarController.Exit(Main.GameModeType.BUILD, null);
    }
}
