/*
 * Drives the guild war screen. It picks a lobby panel or a battlefield map from the war phase and
 * the guild's status, reads battlefield and map status data from the server, and lays out the fort
 * and protector slot buttons, the guild chat and notice panel, and the end-of-war rewards. Init
 * picks the ally or enemy view and sends the first battlefield request. Each battlefield response
 * fills the shared guild data, calls RefreshGuildWarHud and then asks for map status messages.
 * Update polls timers each frame for periodic and phase-change re-reads, guarded by _isRefreshing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

using Beebyte.Obfuscator;
using UnityEngine;
using RenriVo.GUI.Components;
using LocalizationSystem;
using RenriVo.AssistantSystem.J;
using Player.BanWords;
using Player.Basic;
using Player.Social;
using RenriVo.Manager;
using RenriVo.Controller;
using RenriVo.Base;
using Player.Guild;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Windows;
using RenriVo.GUI.Popup;
using RenriVo.GUI.Components.GuildWar;
using System.Linq;


namespace RenriVo.GUI.Hud {
    public class GuildWarHud : Hud {
        /// <summary>
        /// Base y scale of the notice background. CreateNotifyMessage uses it alone for the default
        /// notice and adds the label's rendered height on top of it when the guild has its own
        /// notice.
        /// </summary>
        private const float BACKGROUND_HEIGHT = 200f;
        private const float TAB_WIDTH = 180f;
        private const float TAB_HEIGHT = 100f;
        /// <summary>
        /// Denominator of the lobby member label, so a guild of 23 members reads as 23/50. In this
        /// class the value is only displayed and limits nothing.
        /// </summary>
        private const int MAX_MEMBER = 50;
        /// <summary>
        /// Seconds between periodic battlefield re-reads in Update. The timer is reset when such a
        /// request goes out and when either map tab is clicked.
        /// </summary>
        private const float REFRESH_TIME = 30f;
        /// <summary>
        /// Y scale of the map status message box while the chat panel is closed and only one status
        /// line is written. SetChatListGameObject swaps it with the two-line value below.
        /// </summary>
        private const float DEFAULT_GUILDWAR_STATUS_MESSAGE_HEIGT = 50f;
        private const float TWO_LINE_GUILDWAR_STATUS_MESSAGE_HEIGT = 70f;

        #region Control_variable

        /// <summary>
        /// One-shot flag. The END-phase result frame and reward list are built on the first refresh
        /// that sees END and not again for this component, since nothing in this class sets the
        /// flag back.
        /// </summary>
        private bool _isResultShowAllowed = true;
        /// <summary>
        /// One-shot flag for the matching-failed popup in WAR1 and WAR2. It is cleared after the
        /// first popup and never set back here, unlike _isPopupActive, which the READY-phase popup
        /// uses.
        /// </summary>
        private bool _isUnmatchedShowAllowed = true;
        #endregion
        [SerializeField]
        public GameObject lobbyFrameGo = null;

        #region GuildWarLobby
        [SerializeField]
        public GameObject warJoinMasterGo = null;
        [SerializeField]
        public GameObject warJoinMemberGo = null;
        [SerializeField]
        public GameObject guildWarGo = null;
        [SerializeField]
        public GameObject noGuildWarGo = null;
        [SerializeField]
        public GameObject guildWarAppliedGo = null;
        [SerializeField]
        public UITexture lobbyGuildMarkTexture = null;
        [SerializeField]
        public UILabel lobbyGuildWarStatusLabel = null;
        [SerializeField]
        public UILabel lobbyGuildNameLabel = null;
        [SerializeField]
        public UILabel lobbyMemberLabel = null;
        [SerializeField]
        public UILabel lobbyScoreLabel = null;
        [SerializeField]
        public UILabel lobbyRankLabel = null;
        [SerializeField]
        public UILabel lobbyWinStraightLabel = null;
        [SerializeField]
        public UILabel lobbyRequestLabel = null;
        [SerializeField]
        public UILabel lobbyTimeLeftLabel = null;
        [SerializeField]
        public UILabel lobbyAppliedLabel = null;


        #endregion

        [SerializeField]
        public GameObject mapFrameGo = null;
        #region GuildWarMap

        [SerializeField]
        public GuildWarProtectorButton[] protectorButtonList = null;
        [SerializeField]
        public GuildWarFortButton[] fortButtonList = null;
        [SerializeField]
        public GameObject reconButtonGo = null;
        [SerializeField]
        public GameObject battleButtonGo = null;
        [SerializeField]
        public GameObject battleInfoParentGo = null;
        [SerializeField]
        public GameObject updateSlotGo = null;
        [SerializeField]
        public GameObject battleScoreGo = null;
        [SerializeField]
        public GameObject battleLogButtonGo = null;
        [SerializeField]
        public UICheckbox allyCheckBox = null;
        [SerializeField]
        public UICheckbox enemyCheckBox = null;
        [SerializeField]
        public UISprite backgroundMapSprite = null;
        [SerializeField]
        public UILabel updateTimeLeftLabel = null;
        [SerializeField]
        public UILabel guildWarStatusLabel = null;
        [SerializeField]
        public UITexture allyGuildMarkTexture = null;
        [SerializeField]
        public UILabel allyGuildNameLabel = null;
        [SerializeField]
        public UILabel allyGuildPointLabel = null;
        [SerializeField]
        public UITexture enemyGuildMarkTexture = null;
        [SerializeField]
        public UILabel enemyGuildNameLabel = null;
        [SerializeField]
        public UILabel enemyGuildPointLabel = null;
        [SerializeField]
        public UILabel allyMedalCountLabel = null;
        [SerializeField]
        public UILabel enemyMedalCountLabel = null;
        [SerializeField]
        public UILabel nextModeTimeLeftLabel = null;
        [SerializeField]
        public UILabel reconButtonLabel = null;
        [SerializeField]
        public GameObject guildWarStatusMessageGo = null;
        [SerializeField]
        public GameObject guildChatWindowGo = null;
        [SerializeField]
        public GameObject chatNoticeGo = null;
        [SerializeField]
        public GameObject chatListComponentPrefab = null;
        [SerializeField]
        public GameObject replayChatListComponentPrefab = null;
        [SerializeField]
        public GameObject guildNoticeBackgroundGo = null;
        [SerializeField]
        public GameObject pushNotifyButton = null;
        [SerializeField]
        public UITable guildChatListTable = null;
        [SerializeField]
        public UILabel guildChatInputLabel = null;
        [SerializeField]
        public UILabel noMessageExistLabel = null;
        [SerializeField]
        public UILabel guildNoticeLabel = null;
        [SerializeField]
        public UILabel guildNoticeButtonLabel = null;
        [SerializeField]
        public UILabel guildWarStatusMessageLabel = null;

        [SerializeField]
        public GameObject guildWarResultFrameGo = null;
        [SerializeField]
        public GameObject guildWarResultWinGo = null;
        [SerializeField]
        public GameObject guildWarResultLoseGo = null;
        [SerializeField]
        public UIGrid guildRewardGrid = null;
        [SerializeField]
        public UIGrid memberRewardGrid = null;
        [SerializeField]
        public GameObject rewardListComponentPrefab = null;
        [SerializeField]
        public GameObject guildWarContributionRankingBoardGo = null;
        #endregion
        /// <summary>
        /// _curSlotButton is the selected map slot that the recon, battle, update and battle log
        /// buttons act on. _oldSlotButton keeps the previous selection so OnClickSlotButton can
        /// detect a repeated click and unhighlight the former button. Init and both tab buttons
        /// clear the pair.
        /// </summary>
        private GuildWarBaseButton _oldSlotButton = null;
        private GuildWarBaseButton _curSlotButton = null;
        /// <summary>
        /// True while the chat panel is open. The status message handlers read it to write two
        /// status lines instead of one.
        /// </summary>
        private bool _isChatListOn = false;
        private bool _isNoticeOn = false;
        /// <summary>
        /// Loop condition of UpdateRemainingPushTime. It is set when the countdown starts and
        /// cleared when the cooldown ends, when the player is not the master, or by Close.
        /// </summary>
        private bool _isStartCoroutine = false;
        /// <summary>
        /// Blocks overlapping chat requests in RefreshGuildChatList. It is set before a request and
        /// cleared by the success paths of both chat response handlers and by
        /// OnClickChatOpenButton.
        /// </summary>
        private bool _isChatRefreshing = false;
        /// <summary>
        /// Set every frame by Update in the READY phase, and true only once the guild's update
        /// cooldown has passed. OnClickProtectorUpdateButton sends nothing while it is false.
        /// </summary>
        private bool _isProtectorUpdateAllowed = false;
        private bool _isReconAllowed = false;
        /// <summary>
        /// True while a battlefield request is outstanding, so Update does not queue another one
        /// every frame. Both battlefield response handlers clear it, on success and on error.
        /// </summary>
        private bool _isRefreshing = false;
        /// <summary>
        /// Stops the READY-phase matching-failed popup from being queued again on every refresh
        /// while one is already queued. Its OK and close handlers set it back to false.
        /// </summary>
        private bool _isPopupActive = false;
        /// <summary>
        /// Makes the protector notice popup appear at most once for this component, even though
        /// RefreshGuildWarHud runs on every battlefield response.
        /// </summary>
        private bool _isSeeProtectorPopup = false;
        /// <summary>
        /// Local copy of the guild's join request count. InitGuildWarLobby seeds it, and a
        /// successful join request increments it so the label updates without a refetch.
        /// </summary>
        private int _requestCount = 0;
        /// <summary>
        /// Seconds counted while recon is not allowed. Update allows recon again after 5 seconds
        /// and resets this to zero.
        /// </summary>
        private float _reconAllowTime = 0.0f;

        /// <summary>
        /// Chat messages from the last full list response, sorted newest first. Index 0 supplies
        /// the message id that later news requests start from.
        /// </summary>
        private List<Player.Basic.BasicData.MsgInfo> _guildChatList = new List<Player.Basic.BasicData.MsgInfo>();
        /// <summary>
        /// Pool of row objects under the chat table from the previous build. GetChashedComponent
        /// takes reusable rows out of it. CreateChatList then deactivates what is left and refills
        /// the pool with every child of the table.
        /// </summary>
        private List<GameObject> _chatComponentGoList = new List<GameObject>();
        private long _lastChatRefreshTime = 0;
        /// <summary>
        /// Accumulates Time.deltaTime. Reaching REFRESH_TIME triggers a battlefield re-read and
        /// resets it to zero.
        /// </summary>
        private float _mapRefreshTimer = 0.0f;
        /// <summary>
        /// Id of the newest known chat message, mirrored in PlayerPrefs under MSG_OID. While it is
        /// set, RefreshGuildChatList asks only for news after it instead of the whole list.
        /// </summary>
        private string _msg_oid;
        /// <summary>
        /// Handle of the running push countdown, kept so it can be stopped before a new one starts
        /// and when the HUD closes.
        /// </summary>
        private Coroutine _coroutineForUpdateRemainingPushTime;
        /// <summary>
        /// Last trigger sent to the notice animator. ChackNotifyMsg reads it so it does not toggle
        /// the notice panel closed when the last trigger already opened it.
        /// </summary>
        private string currentAnimatorTriggerName = string.Empty;
        /// <summary>
        /// Maps each slot button's ID string to its button, for both protectors and forts. The
        /// status message handlers look server keys up here and then parse them with int.Parse, so
        /// button IDs must be integer strings.
        /// </summary>
        private Dictionary<string, GuildWarBaseButton> _guildWarBaseButtonList = new Dictionary<string, GuildWarBaseButton>();
        /// <summary>
        /// Entries from the latest map status response that passed the filters. They are sorted by
        /// start time before effects and text are applied.
        /// </summary>
        private List<GuildWarStatusMessage> _guildWarStatusMessageList = new List<GuildWarStatusMessage>();
        private Dictionary<string, object> _enemyDataDic = new Dictionary<string, object>();

        /// <summary>
        /// One active slot event from the map status response: the slot key parsed to int, whether
        /// it is an attack or a scout, its start and expiry times, and the acting player's name.
        /// </summary>
        public struct GuildWarStatusMessage
        {
            public int uid;
            public GuildWarSlotStatus status;
            public long startTime;
            public long endTime;
            public string attackerName;
        }

        /// <summary>
        /// Which view the map shows. The battlefield responses, the periodic refresh and the slot,
        /// battle log and ranking buttons all use it to choose between enemy data and the player's
        /// own guild data.
        /// </summary>
        public GuildWarHudType currentHudType
        {
            get { return _currentHudType; }
        }
        /// <summary>
        /// When set to ALLY or ENEMY, Init opens that view instead of deriving one from the war
        /// phase and guild status.
        /// </summary>
        public GuildWarHudType replayComebackHudType { get; set; }
        private GuildWarHudType _currentHudType = GuildWarHudType.NONE;
        [SkipAttribute]
        public enum GuildWarHudType : int
        {
            NONE,
            LOBBY,
            ALLY,
            ENEMY
        }

        /// <summary>
        /// Prepares the HUD: it resets the selection, timers and flags, hides the slot action
        /// buttons and the result frame, picks the view and requests its battlefield, then indexes
        /// the slot buttons by ID. The status message handlers depend on that index being filled.
        /// </summary>
        public void Init()
        {
            _isProtectorUpdateAllowed = false;
            _isReconAllowed = true;
            _isRefreshing = false;
            _isPopupActive = false;
            _requestCount = 0;
            _reconAllowTime = 0.0f;
            _mapRefreshTimer = 0.0f;
            _curSlotButton = null;
            _oldSlotButton = null;
            reconButtonGo.SetActive(false);
            updateSlotGo.SetActive(false);
            battleButtonGo.SetActive(false);
            guildWarResultFrameGo.SetActive(false);
            battleLogButtonGo.SetActive(false);

            GuildWarStatus guildWarStatus = Main.instance.guildDataManager.guildWarStatus;
            GuildWarGuildStatus guildWarGuildStatus = Main.instance.guildDataManager.guildWarGuildStatus;

            _currentHudType = GuildWarHudType.NONE;

            bool isAlly = false;

            // The enemy view is the default only during WAR1 or WAR2 for a guild whose status is
            // STANDARD; every other combination opens the ally view unless replayComebackHudType
            // overrides it. For example, WAR2 with STANDARD gives ENEMY, while READY with STANDARD
            // or WAR1 with UNMATCHED gives ALLY.
            if ((guildWarStatus == GuildWarStatus.WAR1 ||
                guildWarStatus == GuildWarStatus.WAR2) &&
                guildWarGuildStatus == GuildWarGuildStatus.STANDARD)
            {
                isAlly = false;
            }
            else
            {
                isAlly = true;
            }

            if (replayComebackHudType != GuildWarHudType.NONE)
            {
                isAlly = replayComebackHudType == GuildWarHudType.ALLY;
            }

            if (isAlly)
            {
                _currentHudType = GuildWarHudType.ALLY;
                NetworkManager.instance.RequestGuildWarBattlefieldReadAlly(ResponseGuildWarBattlefieldAlly);
            }
            else
            {
                _currentHudType = GuildWarHudType.ENEMY;
                NetworkManager.instance.RequestGuildWarBattlefieldReadEnemy(ResponseGuildWarBattlefieldEnemy);
            }

            // The index is rebuilt from scratch each time. Add throws if two buttons report the
            // same ID, including a protector and a fort that share one.
            _guildWarBaseButtonList.Clear();
            for (int i = 0; i < protectorButtonList.Length; i++)
            {
                _guildWarBaseButtonList.Add(protectorButtonList[i].GetButtonID(), protectorButtonList[i]);
            }
            for (int i = 0; i < fortButtonList.Length; i++)
            {
                _guildWarBaseButtonList.Add(fortButtonList[i].GetButtonID(), fortButtonList[i]);
            }
        }

        /// <summary>
        /// Ends the chat-side activity: it stops the push countdown loop, hides the chat panel and
        /// restores the one-line height of the status message box. OnDisable also calls it, so
        /// disabling the HUD object has the same effect.
        /// </summary>
        public void Close()
        {
            _isStartCoroutine = false;
            _isChatListOn = false;
            SetChatListGameObject(false);
            if (_coroutineForUpdateRemainingPushTime != null)
            {
                StopCoroutine(_coroutineForUpdateRemainingPushTime);
                _coroutineForUpdateRemainingPushTime = null;
            }
        }

        /// <summary>
        /// Switches between the lobby and the map from the war phase and the guild's status. It
        /// uses enemy data when the enemy view is open and the player's own guild data otherwise.
        /// Both battlefield responses call it after filling the guild data. It also queues the
        /// phase-specific popups and, in END, builds the result view once.
        /// </summary>
        private void RefreshGuildWarHud()
        {
            GuildWarStatus guildWarStatus = Main.instance.guildDataManager.guildWarStatus;
            GuildWarGuildStatus guildWarGuildStatus = Main.instance.guildDataManager.guildWarGuildStatus;

            Player.Guild.GuildData guildData;
            if (_currentHudType == GuildWarHudType.ENEMY)
            {
                guildData = Main.instance.guildDataManager.enemyGuildData;
            }
            else
            {
                guildData = Main.instance.guildDataManager.myGuildData;
            }

            // Runs the shared reset before every layout. It marks chat closed for the status
            // formatting and hides the update button, which the READY branch below may show again
            // for the player's own protector slot.
            InitBattlefieldInfo();

            switch (guildWarStatus)
            {
                case GuildWarStatus.NONE:
                    InitGuildWarLobby(guildData);
                    break;

                case GuildWarStatus.REGISTER:
                    InitGuildWarLobby(guildData);
                    break;

                // In READY, an unregistered guild sees the lobby, an unmatched guild sees the
                // lobby plus a matching-failed popup, and any other status sees the map.
                case GuildWarStatus.READY:
                    if (guildWarGuildStatus == GuildWarGuildStatus.UNREGISTERED)
                    {
                        InitGuildWarLobby(guildData);
                    }
                    else if (guildWarGuildStatus == GuildWarGuildStatus.UNMATCHED)
                    {

                        InitGuildWarLobby(guildData);
                        // The popup's OK and close handlers clear _isPopupActive. Once dismissed,
                        // it can be queued again on a later refresh, unlike the WAR1/WAR2 popup.
                        if (!_isPopupActive)
                        {
                            OneButtonPopup.InitArguments popupArguments = new OneButtonPopup.InitArguments();
                            popupArguments.titleText = LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapWindow_MatchingFailTitle);		// "매치 실패" 
                            popupArguments.descText = LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapWindow_MatchingFailDesc);          // "타 길드와 매칭되지 않아\n 길드전에 진행되지 않습니다." 
                            popupArguments.resourceType = BasePopup.ResourceType.NONE;
                            popupArguments.buttonText = LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Popup_Confirm); 					// "확인" 
                            popupArguments.buttonClickHandler = OnClickMatchingFailedPopupOkButton;
                            popupArguments.buttonArg = null;
                            popupArguments.closeButtonClilckHandler = OnClickMatchingFailedPopupCloseButton;
                            popupArguments.closeButtonArg = null;
                            PopupManager.instance.Enqueue<OneButtonPopup>(popupArguments);
                            _isPopupActive = true;
                        }
                    }
                    else
                    {
                        // Any other guild status in READY shows the map. On the ally view, if the
                        // player is one of the guild's protectors, a notice popup appears once and
                        // the player's own slot is selected with the visit and update buttons
                        // shown. Every protector entry is scanned, so the selection ends on the
                        // last matching slot.
                        InitGuildWarMap(guildData);

                        //기존 보호막 슬롯을 체크하여 UI에 보여줌.
                        if (allyCheckBox.isChecked)
                        {
                            for (int i = 0; i < guildData.protectorInfoList.Count; i++)
                            {
                                if (guildData.protectorInfoList[i].uid == Main.instance.myPlayerDataManager.playerData.userId)
                                {
                                    if (!_isSeeProtectorPopup)
                                    {
                                        OneButtonPopup.InitArguments popupArguments = new OneButtonPopup.InitArguments();
                                        popupArguments.titleText = LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapPopUp_SelectedGuardian);		// "보호막 선정" 
                                        popupArguments.descText = LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapPopUp_GuardianNotice);		// "당신은 보호막입니다\n적의 공격을 받지\n않도록 주의해 주세요." 
                                        popupArguments.resourceType = BasePopup.ResourceType.NONE;
                                        popupArguments.buttonText = LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.AttackHud_OK);		// "확인" 
                                        popupArguments.buttonClickHandler = (object arg) =>
                                        {
                                            PopupManager.instance.Dequeue();
                                        };
                                        popupArguments.buttonArg = null;
                                        PopupManager.instance.Enqueue<OneButtonPopup>(popupArguments);
                                        _isSeeProtectorPopup = true;
                                    }

                                    // The protector entry is matched to a button by slot value.
                                    // The previous selection moves to _oldSlotButton and is not
                                    // unhighlighted here.
                                    for (int j = 0; j < protectorButtonList.Length; j++)
                                    {
                                        if (protectorButtonList[j].slot == guildData.protectorInfoList[i].slot)
                                        {
                                            _oldSlotButton = _curSlotButton;
                                            _curSlotButton = protectorButtonList[j];
                                            _curSlotButton.ChangeButtonState(true);

                                            updateSlotGo.SetActive(true);
                                            reconButtonGo.SetActive(true);
                                            battleLogButtonGo.SetActive(false);
                                            reconButtonLabel.text = LocalizationTable.instance.GetString(LocalizationType.GuildWarHud_Visit);	// "방문" 
                                        }
                                    }
                                }
                            }
                        }
                    }
                    break;

                // WAR1 and WAR2 share one branch. Unregistered and unmatched guilds get the lobby,
                // with the matching-failed popup only the first time; other guilds get the map.
                case GuildWarStatus.WAR1:
                case GuildWarStatus.WAR2:
                    if (guildWarGuildStatus == GuildWarGuildStatus.UNREGISTERED)
                    {
                        InitGuildWarLobby(guildData);
                    }
                    else if (guildWarGuildStatus == GuildWarGuildStatus.UNMATCHED)
                    {
                        InitGuildWarLobby(guildData);
                        if (_isUnmatchedShowAllowed)
                        {
                            OneButtonPopup.InitArguments popupArguments = new OneButtonPopup.InitArguments();
                            popupArguments.titleText = LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapWindow_MatchingFailTitle);		// "매치 실패" 
                            popupArguments.descText = LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapWindow_MatchingFailDesc);          // "타 길드와 매칭되지 않아\n 길드전에 진행되지 않습니다." 
                            popupArguments.resourceType = BasePopup.ResourceType.NONE;
                            popupArguments.buttonText = LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Popup_Confirm); 					// "확인" 
                            popupArguments.buttonClickHandler = (object param) =>
                            {
                                PopupManager.instance.Dequeue();
                            };
                            popupArguments.buttonArg = null;
                            PopupManager.instance.Enqueue<OneButtonPopup>(popupArguments);

                            _isUnmatchedShowAllowed = false;
                        }
                    }
                    else
                    {
                        InitGuildWarMap(guildData);
                    }
                    break;

                // SCORING shows the map only to guilds that took part. Unregistered and unmatched
                // guilds stay on the lobby.
                case GuildWarStatus.SCORING:
                    if (guildWarGuildStatus == GuildWarGuildStatus.UNREGISTERED ||
                        guildWarGuildStatus == GuildWarGuildStatus.UNMATCHED)
                    {
                        InitGuildWarLobby(guildData);
                    }
                    else
                    {
                        InitGuildWarMap(guildData);
                    }
                    break;

                // In END, STANDARD, UNMATCHED and UNREGISTERED guilds see the lobby, and any other
                // status, such as WINNER or LOSER, sees the map.
                case GuildWarStatus.END:
                    if (guildWarGuildStatus == GuildWarGuildStatus.STANDARD ||
                        guildWarGuildStatus == GuildWarGuildStatus.UNMATCHED ||
                        guildWarGuildStatus == GuildWarGuildStatus.UNREGISTERED)
                    {
                        InitGuildWarLobby(guildData);
                    }
                    else
                    {
                        InitGuildWarMap(guildData);
                    }

                    // Runs once per component. The result frame appears only for WINNER or LOSER,
                    // together with the matching win or lose panel, but the reward list is rebuilt
                    // whatever the status.
                    if (_isResultShowAllowed)
                    {
                        bool isWinOrLose = (guildWarStatus == GuildWarStatus.END) && (
                                            (guildWarGuildStatus == GuildWarGuildStatus.WINNER) ||
                                            (guildWarGuildStatus == GuildWarGuildStatus.LOSER) );

                        guildWarResultFrameGo.SetActive(isWinOrLose);
                        guildWarResultWinGo.SetActive(guildWarGuildStatus == GuildWarGuildStatus.WINNER);
                        guildWarResultLoseGo.SetActive(guildWarGuildStatus == GuildWarGuildStatus.LOSER);

                        CreateGuildWarRewardListUi(guildWarStatus, guildWarGuildStatus);
                    
                        _isResultShowAllowed = false;
                    }
                    break;

                // TRUCE uses the lobby. A phase that this switch does not handle leaves the
                // previous layout in place.
                case GuildWarStatus.TRUCE:
                    InitGuildWarLobby(guildData);
                    break;
            }
        }

        /// <summary>
        /// Fills the lobby panel from the given guild's data and chooses among the apply, applied
        /// and no-war panels. Only the REGISTER phase can show the apply or applied panels; every
        /// other phase shows the no-war panel. The master and member join groups are then shown by
        /// role, whatever the phase.
        /// </summary>
        private void InitGuildWarLobby(Player.Guild.GuildData guildData)
        {
            bool isTrue = true;

            lobbyFrameGo.SetActive(true);
            mapFrameGo.SetActive(false);

            lobbyGuildMarkTexture.mainTexture = guildData.guildSymbolTexture;
            lobbyGuildNameLabel.text = guildData.guildName;
            lobbyMemberLabel.text = guildData.memberCount.ToString() + "/" + MAX_MEMBER.ToString();
            lobbyScoreLabel.text = guildData.guildScore.ToString();
            lobbyRankLabel.text = guildData.guildWarRank.ToString();
            lobbyWinStraightLabel.text = guildData.guildWarWinCount.ToString();
            lobbyRequestLabel.text = guildData.requestCount.ToString();
            _requestCount = guildData.requestCount;

            string guildGradeString = Main.instance.myPlayerDataManager.playerData.basicData.guildRole;
            GuildUserRoleType guildUserGrade = Main.instance.myPlayerDataManager.playerData.basicData.GetGuildRoleFromServerString(guildGradeString);
            GuildWarStatus guildWarStatus = Main.instance.guildDataManager.guildWarStatus;
            GuildWarGuildStatus guildWarGuildStatus = Main.instance.guildDataManager.guildWarGuildStatus;

            // During REGISTER, an unregistered guild shows the apply panel until a join request
            // exists, then the applied panel with a message that depends on the player's role. A
            // STANDARD guild shows the applied panel. Other guild statuses in REGISTER leave these
            // three panels as they were.
            if (guildWarStatus == GuildWarStatus.REGISTER)
            {
                if (guildWarGuildStatus == GuildWarGuildStatus.UNREGISTERED)
                {
                    guildWarGo.SetActive(!guildData.isRequest);
                    guildWarAppliedGo.SetActive(guildData.isRequest == isTrue);
                    noGuildWarGo.SetActive(false);

                    if (guildData.isRequest)
                    {
                        if (guildUserGrade == GuildUserRoleType.MASTER || guildUserGrade == GuildUserRoleType.VICE)
                        {
                            lobbyAppliedLabel.text = LocalizationTable.instance.GetString(LocalizationType.GuildWarHud_GuildWarMasterApplied);		// "마스터 대리가 길드전에 신청하였습니다." 
                        }
                        else
                        {
                            lobbyAppliedLabel.text = LocalizationTable.instance.GetString(LocalizationType.GuildWarHud_GuildWarMemberRequest);		// "길드원이 길드전에 참가신청하였습니다." 
                        }
                    }
                }
                else if (guildWarGuildStatus == GuildWarGuildStatus.STANDARD)
                {
                    guildWarGo.SetActive(false);
                    noGuildWarGo.SetActive(false);
                    guildWarAppliedGo.SetActive(true);
                    lobbyAppliedLabel.text = LocalizationTable.instance.GetString(LocalizationType.GuildWarHud_GuildWarMasterApplied);		// "마스터 대리가 길드전에 신청하였습니다." 
                }
            }
            else
            {
                guildWarGo.SetActive(false);
                noGuildWarGo.SetActive(true);
                guildWarAppliedGo.SetActive(false);
            }

            // 신청완료시 재진입이 되기 때문에...
            warJoinMasterGo.SetActive(guildUserGrade == GuildUserRoleType.MASTER || guildUserGrade == GuildUserRoleType.VICE);
            // Together with the line above: MASTER and VICE get the master group, ELITE, MEMBER
            // and NEWBIE get the member group, and any other role sees neither.
            warJoinMemberGo.SetActive(guildUserGrade == GuildUserRoleType.ELITE || guildUserGrade == GuildUserRoleType.MEMBER || guildUserGrade == GuildUserRoleType.NEWBIE);
        }

        /// <summary>
        /// Shared reset before each layout in RefreshGuildWarHud. It marks the chat list closed for
        /// the status message formatting, hides the update button and shows the battle info panel.
        /// </summary>
        private void InitBattlefieldInfo()
        {
            _isChatListOn = false;
            updateSlotGo.SetActive(false);
            battleInfoParentGo.SetActive(true);
        }

        /// <summary>
        /// Shows the map panel and rebuilds every slot button from the guild's protector and fort
        /// lists. All buttons are first reset with null so that slots missing from the data appear
        /// empty. Each entry then initialises the button with the matching slot: protectors by
        /// slot, forts by type. A null guild leaves both panels unchanged.
        /// </summary>
        private void InitGuildWarMap(Player.Guild.GuildData guildData)
        {
            if (guildData == null)
            {
                return;
            }

            lobbyFrameGo.SetActive(false);
            mapFrameGo.SetActive(true);

            List<GuildProtectorInfo> guildProtectorInfoList = guildData.protectorInfoList;

            for (int i = 0; i < protectorButtonList.Length; i++)
            {
                if (protectorButtonList[i] != null)
                {
                    protectorButtonList[i].Init(null);
                }
            }

            for (int i = 0; i < guildProtectorInfoList.Count; i++)
            {
                for (int j = 0; j < protectorButtonList.Length; j++)
                {
                    if (protectorButtonList[j] != null)
                    {
                        if (protectorButtonList[j].slot == guildProtectorInfoList[i].slot)
                        {
                            protectorButtonList[j].Init(guildProtectorInfoList[i]);
                        }
                    }
                }
            }

            List<GuildFortInfo> guildFortInfoList = guildData.fortInfoList;

            for (int i = 0; i < fortButtonList.Length; i++)
            {
                if (fortButtonList[i] != null)
                {
                    fortButtonList[i].Init(null);
                }
            }

            for (int i = 0; i < guildFortInfoList.Count; i++)
            {
                for (int j = 0; j < fortButtonList.Length; j++)
                {
                    if (fortButtonList[j] != null)
                    {
                        if (fortButtonList[j].slot == guildFortInfoList[i].type)
                        {
                            fortButtonList[j].Init(guildFortInfoList[i]);
                        }
                    }
                }
            }
            // Restores the selection highlight after the buttons were reinitialised, so a refresh
            // keeps the chosen slot marked.
            if (_curSlotButton != null)
            {
                _curSlotButton.ChangeButtonState(true);
            }
        }

        /// <summary>
        /// Per-frame polling. It refreshes chat while the chat window is open and its cache has
        /// expired, shows the protector update cooldown in READY, counts down to the next phase and
        /// re-reads the battlefield when that time arrives, runs the thirty-second periodic refresh
        /// and runs the recon cooldown. Battlefield requests are guarded by _isRefreshing and chat
        /// requests by _isChatRefreshing.
        /// </summary>
        private void Update()
        {
            GuildWarStatus guildWarStatus = Main.instance.guildDataManager.guildWarStatus;

            Player.Guild.GuildData guildData;
            if (_currentHudType == GuildWarHudType.ENEMY)
            {
                guildData = Main.instance.guildDataManager.enemyGuildData;
            }
            else
            {
                guildData = Main.instance.guildDataManager.myGuildData;
            }

            // Fires only after a first chat load has stored a connection time and the caching
            // period since then has passed. RefreshGuildChatList checks the same period again and
            // does nothing while a chat request is pending.
            if (guildChatWindowGo.activeSelf)
            {
                if (Main.instance.myPlayerDataManager.playerData.basicData.chatListConnectedTime > 0 &&
                   JWWW.instance.serverTimestamp.GetDuration(Main.instance.myPlayerDataManager.playerData.basicData.chatListConnectedTime + ConfigDataTable.instance.chatListCachingTime) > 0)
                {
                    RefreshGuildChatList();
                }
            }

            if (guildWarStatus == GuildWarStatus.READY)
            {
                // Time left on the guild's protector update cooldown. While it is positive the
                // label shows it and updates are blocked. At zero or below the label shows the
                // update text and OnClickProtectorUpdateButton may send.
                long remainingTick = guildData.updateCooltime - JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();

                if (remainingTick > 0)
                {
                    updateTimeLeftLabel.text = JWWW.instance.serverTimestamp.GetRemainingTimeToString(remainingTick, false);
                    _isProtectorUpdateAllowed = false;
                }
                else
                {
                    updateTimeLeftLabel.text = LocalizationTable.instance.GetString(LocalizationType.GuildWarMapWindow_UpdateSlot);		// "갱신" 
                    _isProtectorUpdateAllowed = true;
                }
            }

            // A zero timestamp means no phase deadline is known, and the countdown is skipped.
            // When the deadline passes, the HUD hides the slot actions and re-reads the ally
            // battlefield, forcing the ally view, to pick up the new phase. _isRefreshing stops
            // this from firing every frame until the response arrives.
            if (Main.instance.guildDataManager.guildWarNextTimestamp > 0)
            {
                long remannigTime = Main.instance.guildDataManager.guildWarNextTimestamp - JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();

                //서버인증시간 끝나면 현재 Hud업데이트
                if (remannigTime <= 0 && !_isRefreshing && guildWarStatus != GuildWarStatus.NONE)
                {
                    reconButtonGo.SetActive(false);
                    updateSlotGo.SetActive(false);
                    battleButtonGo.SetActive(false);

                    _currentHudType = GuildWarHudType.ALLY;
                    NetworkManager.instance.RequestGuildWarBattlefieldReadAlly(this.ResponseGuildWarBattlefieldAlly);
                    _isRefreshing = true;
                }

                // Both countdown labels get the same string. Once the deadline has passed, the
                // remaining time is zero or negative and is still handed to the formatter.
                string timerString = string.Empty;
                timerString = JWWW.instance.serverTimestamp.GetRemainingTimeToString(remannigTime, false);
                lobbyTimeLeftLabel.text = timerString;
                nextModeTimeLeftLabel.text = timerString;
            }

            _mapRefreshTimer += Time.deltaTime;

            // Example: at 60 frames per second the timer reaches 30 after about 1800 frames. If a
            // request is still pending, the timer keeps growing and the request goes out on the
            // first frame after _isRefreshing clears.
            if (_mapRefreshTimer >= REFRESH_TIME && !_isRefreshing)
            {
                if (_currentHudType == GuildWarHudType.ENEMY)
                {
                    NetworkManager.instance.RequestGuildWarBattlefieldReadEnemy(ResponseGuildWarBattlefieldEnemy);
                }
                else
                {
                    NetworkManager.instance.RequestGuildWarBattlefieldReadAlly(ResponseGuildWarBattlefieldAlly);
                }
                // If a battlefield request fails, the error handlers also clear this flag, so
                // periodic refreshes carry on.
                _isRefreshing = true;
                _mapRefreshTimer = 0.0f;
            }

            // Recon is allowed again 5 seconds after it was blocked. OnClickReconButton does
            // nothing while the flag is false.
            if (!_isReconAllowed)
            {
                _reconAllowTime += Time.deltaTime;

                if (_reconAllowTime > 5.0f)
                {
                    _isReconAllowed = true;
                    _reconAllowTime = 0.0f;
                }
            }
        }//Update()

        private void OnDisable()
        {
            Close();
        }


        /// <summary>
        /// Shows or hides the chat window and records the state for the status message formatting.
        /// It also resizes the status message box: the two-line y scale when chat opens and the
        /// default one when it closes. Null objects are skipped, but the flag is updated either
        /// way.
        /// </summary>
        private void SetChatListGameObject(bool value)
        {
            if (guildChatWindowGo != null)
            {
                guildChatWindowGo.SetActive(value);
            }
            _isChatListOn = value;
            if (value)
            {
                if (guildWarStatusMessageGo != null)
                {
                    guildWarStatusMessageGo.transform.localScale = new Vector3(guildWarStatusMessageGo.transform.localScale.x, TWO_LINE_GUILDWAR_STATUS_MESSAGE_HEIGT, guildWarStatusMessageGo.transform.localScale.z);
                }
            }
            else
            {
                if (guildWarStatusMessageGo != null)
                {
                    guildWarStatusMessageGo.transform.localScale = new Vector3(guildWarStatusMessageGo.transform.localScale.x, DEFAULT_GUILDWAR_STATUS_MESSAGE_HEIGT, guildWarStatusMessageGo.transform.localScale.z);
                }
            }
        }

        /// <summary>
        /// Rebuilds the chat rows from _guildChatList after refreshing the notice. A row reuses a
        /// pooled object with the right component and instantiates the matching prefab only when
        /// none is free. Each row is parented to the chat table and named after its index, so the
        /// sorted table keeps list order. HERO messages get no row.
        /// </summary>
        private void CreateChatList()
        {
            CreateNotifyMessage();

            // With no messages only the empty label is shown, and the pool is emptied before
            // returning.
            if (_guildChatList.Count == 0)
            {
                noMessageExistLabel.gameObject.SetActive(true);

                _chatComponentGoList.Clear();
                return;
            }
            else
            {
                noMessageExistLabel.gameObject.SetActive(false);
            }

            // The notify button can appear only on the first CHAT row posted by the current
            // player, only when that player is the master, and only if that message is not already
            // the guild notice. Because the list is newest first, this row is the master's latest
            // chat message.
            bool isFirst = true;
            //Chat List 생성
            for (int i = 0; i < _guildChatList.Count; i++)
            {
                GameObject chatListGo = null;
                ChatListComponent chatListComponent = null;
                Components.Guild.ReplayComponent replayComponent = null;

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
                        chatListComponent = GetChashedComponent<ChatListComponent>();
                        if (chatListComponent == null)
                        {
                            chatListGo = UnityEngine.Object.Instantiate(chatListComponentPrefab) as GameObject;
                            chatListComponent = chatListGo.GetComponent<ChatListComponent>();
                        }
                        chatListComponent.Init(_guildChatList[i], CreateNotifyMessage);
                        chatListComponent.transform.parent = guildChatListTable.transform;
                        chatListComponent.transform.localPosition = Vector3.zero;
                        chatListComponent.transform.localScale = Vector3.one;
                        // Two-digit zero-padded names such as 00, 07 and 12 make the table's name
                        // sort match list order for indexes 0 to 99.
                        chatListComponent.name = string.Format("{0:D2}", i);

                        chatListComponent.notifyButtonGo.SetActive(false);
                        if ((_guildChatList[i].type == GuildMsgType.CHAT) && isFirst &&
                            (_guildChatList[i].userInfo.uid == Main.instance.myPlayerDataManager.playerData.userId &&
                             Main.instance.myPlayerDataManager.playerData.basicData.isMaster)
                            )
                        {
                            isFirst = false;
                            if (_guildChatList[i].msg_oid != Main.instance.guildDataManager.notifyOid)
                            {
                                chatListComponent.notifyButtonGo.SetActive(true);
                            }
                        }
                        break;

                    case GuildMsgType.HISTORY:
                        chatListComponent = GetChashedComponent<ChatListComponent>();
                        if (chatListComponent == null)
                        {
                            chatListGo = UnityEngine.Object.Instantiate(chatListComponentPrefab) as GameObject;
                            chatListComponent = chatListGo.GetComponent<ChatListComponent>();
                        }
                        chatListComponent.Init(_guildChatList[i], CreateNotifyMessage);
                        chatListComponent.transform.parent = guildChatListTable.transform;
                        chatListComponent.transform.localPosition = Vector3.zero;
                        chatListComponent.transform.localScale = Vector3.one;
                        chatListComponent.name = string.Format("{0:D2}", i);

                        chatListComponent.notifyButtonGo.SetActive(false);
                        break;

                    case GuildMsgType.BATTLELOG:
                        replayComponent = GetChashedComponent<Components.Guild.ReplayComponent>();
                        if (replayComponent == null)
                        {
                            chatListGo = UnityEngine.Object.Instantiate(replayChatListComponentPrefab) as GameObject;
                            replayComponent = chatListGo.GetComponent<Components.Guild.ReplayComponent>();
                        }
                        // BATTLELOG entries must be ReplayMsgInfo instances for this cast to
                        // succeed.
                        replayComponent.Init((BasicData.ReplayMsgInfo)_guildChatList[i]);
                        replayComponent.transform.parent = guildChatListTable.transform;
                        replayComponent.transform.localPosition = Vector3.zero;
                        replayComponent.transform.localScale = Vector3.one;
                        replayComponent.name = string.Format("{0:D2}", i);
                        break;

                    case GuildMsgType.HERO:
                        break;

                }

            }

            // Rows not reused in this build are deactivated, not destroyed. The pool is then
            // rebuilt from every child of the table, active or not, so the next build can reuse
            // any of them.
            for (int i = 0; i < _chatComponentGoList.Count; i++)
            {
                _chatComponentGoList[i].SetActive(false);
            }
            _chatComponentGoList.Clear();
            for (int i = 0; i < guildChatListTable.transform.childCount; i++)
            {
                _chatComponentGoList.Add(guildChatListTable.transform.GetChild(i).gameObject);
            }

            // Sorting by name and repositioning lays the rows out in index order.
            guildChatListTable.sorted = true;
            guildChatListTable.Reposition();
            guildChatListTable.transform.localPosition = new Vector3(guildChatListTable.transform.localPosition.x, guildChatListTable.transform.localPosition.y, guildChatListTable.transform.localPosition.z);
        }

        /// <summary>
        /// Shows the guild notice, or the default text when none is set. For a set notice the
        /// background's y scale grows by the label's rendered height: with relativeSize.y of 2 and
        /// maxFontSize of 24 it becomes 200 + 48 = 248. The push button is shown only when a notice
        /// exists, and only to the master.
        /// </summary>
        public void CreateNotifyMessage()
        {
            if (string.IsNullOrEmpty(Main.instance.guildDataManager.notifyMessage))
            {
                guildNoticeLabel.text = LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildNotification_DefaultValue); 		// "다른 작전 수행 중입니다." 
                guildNoticeBackgroundGo.transform.localScale = new Vector3(guildNoticeBackgroundGo.transform.localScale.x, BACKGROUND_HEIGHT, guildNoticeBackgroundGo.transform.localScale.z);
                pushNotifyButton.gameObject.SetActive(false);
            }
            else
            {
                guildNoticeLabel.text = Main.instance.guildDataManager.notifyMessage;
                guildNoticeBackgroundGo.transform.localScale = new Vector3(guildNoticeBackgroundGo.transform.localScale.x, BACKGROUND_HEIGHT + guildNoticeLabel.relativeSize.y * guildNoticeLabel.maxFontSize, guildNoticeBackgroundGo.transform.localScale.z);
                pushNotifyButton.gameObject.SetActive(Main.instance.myPlayerDataManager.playerData.basicData.isMaster);
            }
        }

        /// <summary> 재활용 가능한 Chat List Component 리스트에서 타입을 검색해서 리턴하는 함수 </summary>
        private T GetChashedComponent<T>() where T : Component
        {
            // Scans the pool for the first object that carries a T. That object is reactivated and
            // removed from the pool, so each pooled row is used at most once per build. Returns
            // null when no object has a T, and the caller then instantiates a prefab.
            T returnValue = default(T);
            //검색
            for (int i = 0; i < _chatComponentGoList.Count; i++)
            {
                returnValue = _chatComponentGoList[i].GetComponent<T>();
                if (returnValue != null)
                {
                    returnValue.gameObject.SetActive(true);
                    _chatComponentGoList.Remove(returnValue.gameObject);
                    return returnValue;
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Requests chat data unless a request is pending. On first load it asks for the full list.
        /// Once the caching period has passed, it asks for news after the stored message id, or for
        /// the full list when no id is known. Within the caching period it sends nothing.
        /// </summary>
        private void RefreshGuildChatList()
        {
            if (_isChatRefreshing)
                return;

            if (Main.instance.myPlayerDataManager.playerData.basicData.chatListConnectedTime == 0)
            {//최초 등록
                _isChatRefreshing = true;
                NetworkManager.instance.RequestGuildChatList(Main.instance.myPlayerDataManager.playerData.basicData.guildUid, ResponseGuildChatList);
                
            }
            else
            {
                // The elapsed duration since the last connection is compared with the caching
                // time. With a caching time of 60, a duration of 75 sends a request and a duration
                // of 40 sends nothing.
                long currentTimeStamp = JWWW.instance.serverTimestamp.GetDuration(Main.instance.myPlayerDataManager.playerData.basicData.chatListConnectedTime);
                if (currentTimeStamp > ConfigDataTable.instance.chatListCachingTime)
                {
                    _isChatRefreshing = true;
            
                    // Falls back to the id stored in PlayerPrefs when the in-memory one is empty.
                    if (string.IsNullOrEmpty(_msg_oid))
                    {
                        _msg_oid = PlayerPrefs.GetString("MSG_OID");
                    }

                    // When no id is stored, the full list is requested instead of the news.
                    if (!string.IsNullOrEmpty(_msg_oid))
                    {
                        Dictionary<string, object> ht = new Dictionary<string, object>();
                        ht.Add("msg_oid", _msg_oid);
                        ht.Add("guild_uid", Main.instance.myPlayerDataManager.playerData.basicData.guildUid);
                        NetworkManager.instance.RequestChatNews(ht, DidGetChatNews);
                    }
                    else
                    {
                        NetworkManager.instance.RequestGuildChatList(Main.instance.myPlayerDataManager.playerData.basicData.guildUid, ResponseGuildChatList);
                    }
                }
            }
            _lastChatRefreshTime = JWWW.instance.serverTimestamp.GetCurrerntTimestamp();
        }

        /// <summary>
        /// Handles the full chat list. A GuildNotInMember error re-reads the player's basic data to
        /// check guild membership; other errors show a system message. On success the list is
        /// sorted newest first, the newest id is stored for news requests, the connection time is
        /// set to now and the rows are rebuilt.
        /// </summary>
        private void ResponseGuildChatList(ServerErrorType errorType, object data)
        {
            if(errorType != ServerErrorType.NONE)
            {
                if(errorType == ServerErrorType.GuildNotInMember)
                {
                    RefreshMyGuildData();
                }
                else
                {
                    NetworkManager.instance.ShowSystemMessageServerError(errorType, 5f);
                }
                return;
            }

            _guildChatList = data as List<BasicData.MsgInfo>;
            // Sorts by createdTime, newest first: comparing cmp2 to cmp1 puts a message created at
            // 200 ahead of one created at 150.
            _guildChatList.Sort((cmp1, cmp2) => { return cmp2.createdTime.CompareTo(cmp1.createdTime); });

            if(_guildChatList.Count > 0)
            {
                _msg_oid = _guildChatList[0].msg_oid;
                PlayerPrefs.SetString("MSG_OID", _msg_oid);
                PlayerPrefs.Save();

                if (NguiController.instance.buildHud != null)
                {
                    NguiController.instance.buildHud.GetComponent<BuildHud>().CheckNewGuildMsg(0);
                }
            }
            else
            {
                // An empty list clears both the stored message id and the notice id, so the next
                // refresh asks for the full list again.
                PlayerPrefs.SetString("MSG_OID", string.Empty);
                _msg_oid = string.Empty;

                Main.instance.guildDataManager.SetNotifyOid(string.Empty, true);
                PlayerPrefs.Save();
            }

            _isChatRefreshing = false;
            Main.instance.myPlayerDataManager.playerData.basicData.SetChatConnectedTime(JWWW.instance.serverTimestamp.GetCurrentServerTimestamp());

            CreateChatList();
        }

        /// <summary>
        /// Handles the news response. Errors are ignored. Otherwise the connection time is set to
        /// now and the notice message and id are applied. A full list is requested only when the
        /// server reports new messages.
        /// </summary>
        private void DidGetChatNews(ServerErrorType errorType, object data)
        {
            if (errorType != ServerErrorType.NONE)
            {
                return;
            }
            _isChatRefreshing = false;
            Main.instance.myPlayerDataManager.playerData.basicData.SetChatConnectedTime(JWWW.instance.serverTimestamp.GetCurrentServerTimestamp());

            Dictionary<string, object> resDic = data as Dictionary<string, object>;
            int new_msg_count = resDic.GetInt("new_msg_count");
            string notify_oid = string.Empty;
            string notify_message = string.Empty;
            if(resDic.ContainsKey("notify_id"))
            {
                notify_oid = resDic.GetString("notify_id");
            }
            if(resDic.ContainsKey("notify_message"))
            {
                notify_message = resDic.GetString("notify_message");
                Main.instance.guildDataManager.SetNotifyMessage(notify_message);
            }
            // Runs even when no notify_id came back, passing an empty id, which ChackNotifyMsg
            // ignores.
            ChackNotifyMsg(notify_oid);
            if(new_msg_count > 0)
            {
                NetworkManager.instance.RequestGuildChatList(Main.instance.myPlayerDataManager.playerData.basicData.guildUid, ResponseGuildChatList);
            }

        }

        /// <summary>
        /// Re-reads the player's basic data. The response then checks that the player still belongs
        /// to a guild before the chat list is refreshed.
        /// </summary>
        private void RefreshMyGuildData()
        {
            NetworkManager.instance.RequestReadSelect(ResponseReadSelect);
        }

        /// <summary>
        /// Errors are ignored. Basic data is replaced only when the response carries it, and
        /// CheckBanUser runs in both cases.
        /// </summary>
        private void ResponseReadSelect(ServerErrorType errorType, Dictionary<string, object> dic)
        {
            if (errorType != ServerErrorType.NONE)
            {
                return;
            }

            Dictionary<string, object> basicDataDic = dic.GetObject("basicData") as Dictionary<string, object >;
            if (basicDataDic != null)
            {
                //Server에서 받아온 Basic Data로 시트 초기화
                Main.instance.myPlayerDataManager.playerData.basicData.Deserialize(basicDataDic);
            }
            CheckBanUser();
        }

        /// <summary>
        /// A guild uid of zero or less means the player is no longer in a guild. If a guild hall is
        /// cached, the guild UI and the stored chat and notice ids are cleared. In all such cases
        /// donation data is reset, a message is shown and every window is popped. Otherwise the
        /// chat list is refreshed, which does nothing while another chat request is pending.
        /// </summary>
        private void CheckBanUser()
        {
            if (Main.instance.myPlayerDataManager.playerData.basicData.guildUid <= 0)
            {
                if (Main.instance.myPlayerDataManager.playerData.bgData.cachedGuildHall != null)
                {//캐쉬 되어 있는 길드 정보 초기화
                    NguiController.instance.RemoveUIGuildInfo();
                    NguiController.instance.RemoveGuildWarEffect();				

                    PlayerPrefs.SetString("MSG_OID", string.Empty);
                    _msg_oid = string.Empty;

                    Main.instance.guildDataManager.SetNotifyOid(string.Empty, true);
                    PlayerPrefs.Save();
                }
                Main.instance.myPlayerDataManager.playerData.troopData.ResetDonationData();				

                NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.GuildJoinUserWindow_BanUserMessage), 5f);
                WindowManager.instance.PopAllWindow();
            }
            else
            {//정상 상태 이므로 채팅 리스트 요청
                RefreshGuildChatList();
            }
        }

        #region Receive GuildWarBattlefieldReadAlly Data
        /// <summary>
        /// Used by both tab buttons. Unlike ResetStatusEffects it also unhighlights every slot
        /// button, so no slot stays selected after switching views.
        /// </summary>
        private void ResetButtonState()
        {
            for (int i = 0; i < fortButtonList.Length; i++)
            {
                fortButtonList[i].attackEffectGo.SetActive(false);
                fortButtonList[i].reconEffectGo.SetActive(false);
                fortButtonList[i].ChangeButtonState(false);
            }
            for (int i = 0; i < protectorButtonList.Length; i++)
            {
                protectorButtonList[i].attackEffectGo.SetActive(false);
                protectorButtonList[i].reconEffectGo.SetActive(false);
                protectorButtonList[i].ChangeButtonState(false);
            }
            // The status message list is cleared together with the effects. Both status message
            // handlers also clear it before appending, so entries from one map do not mix with
            // the next.
            _guildWarStatusMessageList.Clear();
        }

        /// <summary>
        /// Turns off every attack and recon effect on both button arrays and empties the pending
        /// status messages, leaving the selection highlight as it is.
        /// </summary>
        private void ResetStatusEffects()
        {
            for (int i = 0; i < fortButtonList.Length; i++)
            {
                fortButtonList[i].attackEffectGo.SetActive(false);
                fortButtonList[i].reconEffectGo.SetActive(false);
            }
            for (int i = 0; i < protectorButtonList.Length; i++)
            {
                protectorButtonList[i].attackEffectGo.SetActive(false);
                protectorButtonList[i].reconEffectGo.SetActive(false);
            }
            _guildWarStatusMessageList.Clear();
        }

        /// <summary>
        /// Applies the enemy view's map status. A response for a guild other than the one shown is
        /// dropped, and a response with no guild id shows the default message. It then collects
        /// slot events, lights their effects and writes one or two status lines. The ally handler
        /// below takes the same steps with different message texts.
        /// </summary>
        private void ResponseGuildWarMapStatusMessageEnemy(ServerErrorType errorType, Dictionary<string, object> statusMessage)
        {
            if(errorType != ServerErrorType.NONE)
            {
                NetworkManager.instance.ShowSystemMessageServerError(errorType, 5f);
                return;
            }

            Player.Guild.GuildData guildData;
            if (_currentHudType == GuildWarHudType.ENEMY)
            {
                guildData = Main.instance.guildDataManager.enemyGuildData;
            }
            else
            {
                guildData = Main.instance.guildDataManager.myGuildData;
            }

            //길드 확인.            
            if (statusMessage.ContainsKey("guild_uid"))
            {
                long guild_uid = statusMessage.GetLong("guild_uid");
                // Drops late responses that belong to the other view, for example an ally status
                // that arrives after the player switched to the enemy tab.
                if (guildData.guildUid != guild_uid)
                {
                    return;
                }
            }
            else
            {
                guildWarStatusMessageLabel.text = LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapWindow_DefaultMessage);		// "승패를 가르는 공방 중!" 
                return;
            }


            ResetStatusEffects();

            // Only keys that match a slot button are read. An entry is dropped when a field that
            // is present holds an empty value: status NONE, start 0, expired 0 or an empty
            // attacker. A missing field keeps the struct default, and the entry is kept.
            foreach (string key in statusMessage.Keys)
            {
                if (_guildWarBaseButtonList.ContainsKey(key))
                {
                    GuildWarStatusMessage message = new GuildWarStatusMessage();
                    Dictionary<string, object> innerMessage = (statusMessage[key] as Dictionary<string, object>);

                    message.uid = int.Parse(key);
                    if (innerMessage.ContainsKey("status"))
                    {
                        message.status = (GuildWarSlotStatus)innerMessage.GetInt("status");
                        if(message.status == GuildWarSlotStatus.NONE)
                        {
                            continue;
                        }
                    }
                    if (innerMessage.ContainsKey("start"))
                    {
                        message.startTime = innerMessage.GetLong("start");
                        if(message.startTime == 0)
                        {
                            continue;
                        }
                    }
                    if (innerMessage.ContainsKey("expired"))
                    {
                        message.endTime = innerMessage.GetLong("expired");
                        if(message.endTime == 0)
                        {
                            continue;
                        }
                    }
                    if (innerMessage.ContainsKey("attacker"))
                    {
                        message.attackerName = innerMessage.GetString("attacker");
                        if(string.IsNullOrEmpty(message.attackerName))
                        {
                            continue;
                        }
                    }

                    _guildWarStatusMessageList.Add(message);
                }
            }

            if(_guildWarStatusMessageList.Count == 0)
            {
                guildWarStatusMessageLabel.text = LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapWindow_DefaultMessage);		// "승패를 가르는 공방 중!" 
                return;
            }
            // Oldest event first, so the earliest attack or scout fills the first status line.
            _guildWarStatusMessageList.Sort((cmp1, cmp2) => { return cmp1.startTime.CompareTo(cmp2.startTime); });

            //정렬된 순서대로 통치모드 초기화
            for (int i = 0; i < _guildWarStatusMessageList.Count; i++)
            {
                // ATTACK entries light the attack effect and SCOUT entries the recon effect on the
                // slot's button. Other statuses light nothing but still go on to the message loop.
                if (_guildWarStatusMessageList[i].status == GuildWarSlotStatus.ATTACK)
                {
                    _guildWarBaseButtonList[_guildWarStatusMessageList[i].uid.ToString()].attackEffectGo.SetActive(true);
                }
                else if (_guildWarStatusMessageList[i].status == GuildWarSlotStatus.SCOUT)
                {
                    _guildWarBaseButtonList[_guildWarStatusMessageList[i].uid.ToString()].reconEffectGo.SetActive(true);
                }
            }

            //Map 메세지 초기화   
            string mapMessage = string.Empty;
            // Ids below PROTECTOR_SLOT_MAX are read as town types, and only FORT_A, FORT_B and
            // FORT_C add text. Higher ids are protector slots and use the nickname on that
            // button's protector info.
            for (int i = 0; i < _guildWarStatusMessageList.Count; i++)
            {
                if (_guildWarStatusMessageList[i].status == GuildWarSlotStatus.SCOUT)
                {
                    if (_guildWarStatusMessageList[i].uid < (int)GuildTownType.PROTECTOR_SLOT_MAX)
                    {
                        GuildTownType resultSlotType = (GuildTownType)_guildWarStatusMessageList[i].uid;
                        switch (resultSlotType)
                        {
                            case GuildTownType.FORT_A:
                                mapMessage += string.Format(LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapWindow_ReconEnemyFort), 			// "적 {0}님이 {1}를 정찰 중!" 
                                    _guildWarStatusMessageList[i].attackerName, LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapChat_FortA));		// "A" 
                                break;
                            case GuildTownType.FORT_B:
                                mapMessage += string.Format(LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapWindow_ReconEnemyFort), 			// "적 {0}님이 {1}를 정찰 중!" 
                                    _guildWarStatusMessageList[i].attackerName, LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapChat_FortB));		// "B" 
                                break;
                            case GuildTownType.FORT_C:
                                mapMessage += string.Format(LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapWindow_ReconEnemyFort), 			// "적 {0}님이 {1}를 정찰 중!" 
                                    _guildWarStatusMessageList[i].attackerName, LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapChat_FortC));		// "C" 
                                break;
                        }
                    }
                    else
                    {
                        mapMessage += string.Format(LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapWindow_ReconEnemyVill), _guildWarStatusMessageList[i].attackerName, (_guildWarBaseButtonList[_guildWarStatusMessageList[i].uid.ToString()] as GuildWarProtectorButton).protectorInfo.nickName);		// "적 {0}님이 {1} 마을을 정찰 중!" 
                    }
                }
                else if (_guildWarStatusMessageList[i].status == GuildWarSlotStatus.ATTACK)
                {
                    if (_guildWarStatusMessageList[i].uid < (int)GuildTownType.PROTECTOR_SLOT_MAX)
                    {
                        GuildTownType resultSlotType = (GuildTownType)_guildWarStatusMessageList[i].uid;
                        switch (resultSlotType)
                        {
                            case GuildTownType.FORT_A:
                                mapMessage += string.Format(LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapWindow_AttackEnemyFort), 			// "적 {0}님이 {1} 기지에 공격 중!" 
                                    _guildWarStatusMessageList[i].attackerName, LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapChat_FortA));		// "A" 
                                break;
                            case GuildTownType.FORT_B:
                                mapMessage += string.Format(LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapWindow_AttackEnemyFort), 			// "적 {0}님이 {1} 기지에 공격 중!" 
                                    _guildWarStatusMessageList[i].attackerName, LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapChat_FortB));		// "B" 
                                break;
                            case GuildTownType.FORT_C:
                                mapMessage += string.Format(LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapWindow_AttackEnemyFort), 			// "적 {0}님이 {1} 기지에 공격 중!" 
                                    _guildWarStatusMessageList[i].attackerName, LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapChat_FortC));		// "C" 
                                break;
                        }
                    }
                    else
                    {
                        mapMessage += string.Format(LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapWindow_AttackEnemyVill), _guildWarStatusMessageList[i].attackerName, (_guildWarBaseButtonList[_guildWarStatusMessageList[i].uid.ToString()] as GuildWarProtectorButton).protectorInfo.nickName);		// "적 {0}님이 {1} 마을에 공격 중!" 
                    }
                }

                // With chat closed the loop stops after the first event. With chat open the first
                // event is followed by a newline and the second event ends the loop, so at most
                // two lines appear: events starting at 10, 20 and 30 show only the first two.
                if (_isChatListOn)
                {
                    if (i > 0)
                    {
                        break;
                    }
                    else
                    {
                        mapMessage += "\n";
                    }
                }
                else
                {
                    break;
                }
            }//Map 메세지 끝
            guildWarStatusMessageLabel.text = mapMessage;
        }

        /// <summary> Slot_protector로 Response가 온애들 slot_Statusmessage Dictionary 키 = Protector Slot int </summary>
        private void ResponseGuildWarMapStatusMessageAlly(ServerErrorType errorType, Dictionary<string, object> statusMessage)
        {
            // Same steps as the enemy handler, with ally wording: a scout on a fort or protector
            // uses the member monitoring texts and an attack uses the member attack texts.
            if (errorType != ServerErrorType.NONE)
            {
                NetworkManager.instance.ShowSystemMessageServerError(errorType, 5f);
                return;
            }
            Player.Guild.GuildData guildData;

            if (_currentHudType == GuildWarHudType.ENEMY)
            {
                guildData = Main.instance.guildDataManager.enemyGuildData;
            }
            else
            {
                guildData = Main.instance.guildDataManager.myGuildData;
            }

            //길드 확인.            
            if (statusMessage.ContainsKey("guild_uid"))
            {
                long guild_uid = statusMessage.GetLong("guild_uid");
                if (guildData.guildUid != guild_uid)
                {
                    return;
                }
            }
            else
            {
                guildWarStatusMessageLabel.text = LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapWindow_DefaultMessage); 		// "승패를 가르는 공방 중!" 
                return;
            }

            ResetStatusEffects();

            foreach (string key in statusMessage.Keys)
            {
                // Void_Num string -> int -> slot -> 버튼 ID 키 -> 상태
                if (_guildWarBaseButtonList.ContainsKey(key))
                {
                    GuildWarStatusMessage message = new GuildWarStatusMessage();
                    Dictionary<string, object> innerMessage = (statusMessage[key] as Dictionary<string, object>);

                    message.uid = int.Parse(key);
                    if (innerMessage.ContainsKey("status"))
                    {
                        message.status = (GuildWarSlotStatus)innerMessage.GetInt("status");
                        if (message.status == GuildWarSlotStatus.NONE)
                        {
                            continue;
                        }
                    }
                    if (innerMessage.ContainsKey("start"))
                    {
                        message.startTime = innerMessage.GetLong("start");
                        if (message.startTime == 0)
                        {
                            continue;
                        }
                    }
                    if (innerMessage.ContainsKey("expired"))
                    {
                        message.endTime = innerMessage.GetLong("expired");
                        if (message.endTime == 0)
                        {
                            continue;
                        }
                    }
                    if (innerMessage.ContainsKey("attacker"))
                    {
                        message.attackerName = innerMessage.GetString("attacker");
                        if (string.IsNullOrEmpty(message.attackerName))
                        {
                            continue;
                        }
                    }

                    _guildWarStatusMessageList.Add(message);
                }
            }

            if (_guildWarStatusMessageList.Count == 0)
            {
                guildWarStatusMessageLabel.text = LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapWindow_DefaultMessage);		// "승패를 가르는 공방 중!" 
                return;
            }
            _guildWarStatusMessageList.Sort((cmp1, cmp2) => { return cmp1.startTime.CompareTo(cmp2.startTime); });

            //정렬된 순서대로 통치모드 초기화
            for (int i = 0; i < _guildWarStatusMessageList.Count; i++)
            {
                if (_guildWarStatusMessageList[i].status == GuildWarSlotStatus.ATTACK)
                {
                    _guildWarBaseButtonList[_guildWarStatusMessageList[i].uid.ToString()].attackEffectGo.SetActive(true);
                }
                else if(_guildWarStatusMessageList[i].status == GuildWarSlotStatus.SCOUT)
                {
                    _guildWarBaseButtonList[_guildWarStatusMessageList[i].uid.ToString()].reconEffectGo.SetActive(true);
                }
            }

            //Map 메세지 초기화  
            string mapMessage = string.Empty;
            for (int i = 0; i < _guildWarStatusMessageList.Count; i++)
            {
                if (_guildWarStatusMessageList[i].status == GuildWarSlotStatus.SCOUT)
                {//마을에 방문한 사용자가 있는 경우			
                    if (_guildWarStatusMessageList[i].uid < (int)GuildTownType.PROTECTOR_SLOT_MAX)
                    {//근거지 방문 메세지				
                        GuildTownType resultSlotType = (GuildTownType)_guildWarStatusMessageList[i].uid;
                        switch (resultSlotType)
                        {
                            case GuildTownType.FORT_A:
                                mapMessage += string.Format(LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapWindow_MonitoringMemberFort), 		// "아군 {0}님이 {1} 기지를 살펴보고 있습니다." 
                                    _guildWarStatusMessageList[i].attackerName, LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapChat_FortA));		// "A" 
                                break;
                            case GuildTownType.FORT_B:
                                mapMessage += string.Format(LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapWindow_MonitoringMemberFort), 		// "아군 {0}님이 {1} 기지를 살펴보고 있습니다." 
                                    _guildWarStatusMessageList[i].attackerName, LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapChat_FortB));		// "B" 
                                break;
                            case GuildTownType.FORT_C:
                                mapMessage += string.Format(LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapWindow_MonitoringMemberFort), 		// "아군 {0}님이 {1} 기지를 살펴보고 있습니다." 
                                    _guildWarStatusMessageList[i].attackerName, LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapChat_FortC));		// "C" 
                                break;
                        }
                    }
                    else
                    {//마을 방문 메세지
                        mapMessage += string.Format(LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapWindow_MonitoringMemberVill), _guildWarStatusMessageList[i].attackerName, (_guildWarBaseButtonList[_guildWarStatusMessageList[i].uid.ToString()] as GuildWarProtectorButton).protectorInfo.nickName);		// "아군 {0}님이 {1} 보호막을 감시 중!" 
                    }
                }
                else if (_guildWarStatusMessageList[i].status == GuildWarSlotStatus.ATTACK)
                {//마을을 공격한 사용자가 있는 경우			
                    if (_guildWarStatusMessageList[i].uid < (int)GuildTownType.PROTECTOR_SLOT_MAX)
                    {//근거지 공격 메세지				
                        GuildTownType resultSlotType = (GuildTownType)_guildWarStatusMessageList[i].uid;
                        switch (resultSlotType)
                        {
                            case GuildTownType.FORT_A:
                                mapMessage += string.Format(LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapWindow_AttackMemberFort), 		// "아군 {0}님이 {1} 기지를 공격 중!" 
                                    _guildWarStatusMessageList[i].attackerName, LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapChat_FortA));        // "A" 
                                break;
                            case GuildTownType.FORT_B:
                                mapMessage += string.Format(LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapWindow_AttackMemberFort), 		// "아군 {0}님이 {1} 기지를 공격 중!" 
                                    _guildWarStatusMessageList[i].attackerName, LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapChat_FortB));        // "B" 
                                break;
                            case GuildTownType.FORT_C:
                                mapMessage += string.Format(LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapWindow_AttackMemberFort), 		// "아군 {0}님이 {1} 기지를 공격 중!" 
                                    _guildWarStatusMessageList[i].attackerName, LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapChat_FortC));        // "C" 
                                break;
                        }
                    }
                    else
                    {//마을 공격 메세지
                        mapMessage += string.Format(LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapWindow_AttackMemberVill), _guildWarStatusMessageList[i].attackerName, (_guildWarBaseButtonList[_guildWarStatusMessageList[i].uid.ToString()] as GuildWarProtectorButton).protectorInfo.nickName);		// "아군 {0}님이 {1} 보호막을 공격 중!" 
                    }
                }

                if (_isChatListOn)
                {
                    if (i > 0)
                    {
                        break;
                    }
                    else
                    {
                        mapMessage += "\n";
                    }
                }
                else
                {
                    break;
                }
            }//Map 메세지 끝
            guildWarStatusMessageLabel.text = mapMessage;
        }

        /// <summary>
        /// Builds the END reward rows. The chat panel is closed first and both grids are emptied.
        /// The guild grid gets one gem row: the win amount for WINNER, the lose amount for any
        /// other status. The member grid gets each table record whose ticket count equals the
        /// guild's used tickets exactly and whose victory flag matches the result.
        /// </summary>
        private void CreateGuildWarRewardListUi(GuildWarStatus guildWarStatus, GuildWarGuildStatus guildWarGuildStatus)
        {
            if (guildChatWindowGo != null && guildChatWindowGo.activeSelf)
            {
                OnClickChatCloseButton();
            }

            RenriVoUtility.DeleteChildObject(guildRewardGrid.gameObject, false);
            RenriVoUtility.DeleteChildObject(memberRewardGrid.gameObject, false);

            // 길드 보상 시작
            //보석
            int gemReward = 0;
            if (guildWarGuildStatus == GuildWarGuildStatus.WINNER)
            {
                gemReward = ConfigDataTable.instance.guildWarWinGem;
            }
            else
            {
                gemReward = ConfigDataTable.instance.guildWarLoseGem;
            }

            GameObject gemGo = UnityEngine.Object.Instantiate(rewardListComponentPrefab) as GameObject;
            if (gemGo == null)
            {
                return;
            }
            GuildWarRewardListComponent gemComponent = gemGo.GetComponent<GuildWarRewardListComponent>();
            if (gemComponent == null)
            {
                return;
            }

            gemComponent.transform.parent = guildRewardGrid.transform;
            gemComponent.transform.localScale = Vector3.one;
            gemComponent.transform.localPosition = new Vector3(0.0f, 0.0f, -1.0f);
            gemComponent.Init(GuildWarRewardType.GEM, null, gemReward, LocalizationTable.instance.GetString(LocalizationType.Resource_Gem));

            // The guild's used ticket count selects the member rewards below. The lowest ticket
            // count in the table is the threshold below which no member reward is shown.
            int usedTicketCount = Main.instance.guildDataManager.myGuildData.usedTicketCount;

            List<GuildWarRewardTableRecord> rewardList = GuildWarRewardTable.instance.guildWarWinRewardList.Values.ToList();
            rewardList.Sort((cmp1, cmp2) => { return cmp1.usedTicketCount.CompareTo(cmp2.usedTicketCount); });
            // rewardList[0] needs at least one record in the win reward table.
            GuildWarRewardTableRecord guildBonus = rewardList[0];

            // Example: with records at 3, 5 and 10 tickets, a winning guild that used 5 gets the
            // winning 5-ticket rows. One that used 7 passes the threshold but matches no record
            // and gets none. One that used 2 is below the threshold.
            if (usedTicketCount >= guildBonus.usedTicketCount)
            {
                foreach (KeyValuePair<string, GuildWarRewardTableRecord> warRewardInfo in GuildWarRewardTable.instance.guildWarWinRewardList)
                {
                    GuildWarRewardTableRecord record = warRewardInfo.Value;
                    if (record.usedTicketCount == usedTicketCount && record.isVictory == (guildWarGuildStatus == GuildWarGuildStatus.WINNER))
                    {
                        GameObject rewardListComponentGo = UnityEngine.Object.Instantiate(rewardListComponentPrefab) as GameObject;
                        if (rewardListComponentGo == null)
                        {
                            return;
                        }
                        GuildWarRewardListComponent rewardListComponent = rewardListComponentGo.GetComponent<GuildWarRewardListComponent>();
                        if (rewardListComponent == null)
                        {
                            return;
                        }

                        rewardListComponent.transform.parent = memberRewardGrid.transform;
                        rewardListComponent.transform.localScale = Vector3.one;
                        rewardListComponent.transform.localPosition = new Vector3(0.0f, 0.0f, -1.0f);
                        rewardListComponent.Init(record.rewardType, record.rewardValue, record.rewardCount, record.rewardName);
                    }
                }
            }

            // Lays out the rows added above. It is reached only when every instantiate and
            // component lookup succeeded.
            guildRewardGrid.Reposition();
            memberRewardGrid.Reposition();

            // 길드 보상 처리 끝
        }

        #endregion

        #region GuildWarLobby
        /// <summary>
        /// Apply button. Only MASTER and VICE can go on, and only when the guild has at least the
        /// configured member count. The protector selection window then opens and reports back
        /// through OnGuardianSelectFinished.
        /// </summary>
        [SkipRename]
        private void OnClickGuildWarApplyButton()
        {
            //버튼 상에서 한번 걸러 주지만...
            string guildGradeString = Main.instance.myPlayerDataManager.playerData.basicData.guildRole;
            GuildUserRoleType guildUserGrade = Main.instance.myPlayerDataManager.playerData.basicData.GetGuildRoleFromServerString(guildGradeString);

            if (guildUserGrade == GuildUserRoleType.MASTER || guildUserGrade == GuildUserRoleType.VICE)
            {
                if (Main.instance.guildDataManager.myGuildData.memberCount < ConfigDataTable.instance.guildWarApplyAvailableMemberCount)
                {
                    NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.GuildWarMap_CantApply), 5f);		// "15명 이상의 길드원이 필요합니다." 
                    return;
                }

                GuildWarSelectUserWindow.GuildWarSelectUserWindowData windowData;
                windowData.onGuardianSelectFinished = new GuildWarSelectUserWindow.OnGuardianSelectFinished(this.OnGuardianSelectFinished);
                WindowManager.instance.PushWindow<GuildWarSelectUserWindow>(windowData);
            }
        }

        /// <summary>
        /// After a successful selection the lobby switches to the applied panel. The local guild
        /// status is set to STANDARD, so later refreshes treat the guild as registered without a
        /// refetch.
        /// </summary>
        private void OnGuardianSelectFinished(bool isSucceed)
        {
            if (isSucceed)
            {
                guildWarGo.SetActive(false);
                guildWarAppliedGo.SetActive(true);
                lobbyAppliedLabel.text = LocalizationTable.instance.GetString(LocalizationType.GuildWarHud_GuildWarMasterApplied);		// "마스터 대리가 길드전에 신청하였습니다."
                Main.instance.guildDataManager.guildWarGuildStatus = GuildWarGuildStatus.STANDARD;
            }
        }
        /// <summary>
        /// Join request button for ELITE, MEMBER or NONE roles. On success the response bumps the
        /// local request count and shows the applied panel.
        /// </summary>
        [SkipRename]
        private void OnClickGuildWarJoinButton()
        {
            string guildGradeString = Main.instance.myPlayerDataManager.playerData.basicData.guildRole;
            GuildUserRoleType guildUserGrade = Main.instance.myPlayerDataManager.playerData.basicData.GetGuildRoleFromServerString(guildGradeString);

            if (guildUserGrade == GuildUserRoleType.ELITE || guildUserGrade == GuildUserRoleType.MEMBER || guildUserGrade == GuildUserRoleType.NONE)
            {
                NetworkManager.instance.RequestGuildWarRegister(ResponseGuildWarRegisterRequest);
            }
        }

        private void ResponseGuildWarRegisterRequest(ServerErrorType errorType, Dictionary<string, object> dic)
        {
            if (errorType != ServerErrorType.NONE)
            {
                NetworkManager.instance.ShowSystemMessageServerError(errorType, 5f);
                return;
            }

            NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.GuildWarHud_GuildWarMemberRequest), 5f);		// "길드원이 길드전에 참가신청하였습니다." 
            // The pre-increment shows the new count, so a label at 4 becomes 5. Both join groups
            // are hidden, so the request cannot be sent again from this panel.
            lobbyRequestLabel.text = (++_requestCount).ToString();
            warJoinMasterGo.SetActive(false);
            warJoinMemberGo.SetActive(false);
            guildWarAppliedGo.SetActive(true);
            lobbyAppliedLabel.text = LocalizationTable.instance.GetString(LocalizationType.GuildWarHud_GuildWarMemberRequest); 	// "길드원이 길드전에 참가신청하였습니다."
        }

        [SkipRename]
        private void OnClickGuildWarInfoButton()
        {
            PopupManager.instance.Enqueue<GuildWarInfoPopup>(Main.instance.guildDataManager.guildWarStatus, BasePopup.PopupType.NORMAL);
        }

        /// <summary>
        /// Close and OK both clear _isPopupActive so the READY matching-failed popup may be queued
        /// again. Only OK dequeues the popup itself.
        /// </summary>
        private void OnClickMatchingFailedPopupCloseButton(object arg)
        {
            _isPopupActive = false;
        }

        private void OnClickMatchingFailedPopupOkButton(object arg)
        {
            PopupManager.instance.Dequeue();
            _isPopupActive = false;
        }
        #endregion

        #region GuildWarMap
        /// <summary>
        /// Ally tab. It clears the selection and refresh timer, removes all effects and highlights,
        /// hides the slot actions and closes chat. A battlefield request goes out only when coming
        /// from another view; clicking the tab that is already open just resets the UI.
        /// </summary>
        [SkipRename]
        private void OnClickAllyGuildMapTabButton()
        {
            _oldSlotButton = null;
            _curSlotButton = null;
            _mapRefreshTimer = 0.0f;
            ResetButtonState();

            battleInfoParentGo.SetActive(true);
            reconButtonGo.SetActive(false);
            battleButtonGo.SetActive(false);
            SetChatListGameObject(false);

            if (_currentHudType != GuildWarHudType.ALLY)
            {
                battleLogButtonGo.SetActive(false);
                _currentHudType = GuildWarHudType.ALLY;
                NetworkManager.instance.RequestGuildWarBattlefieldReadAlly(ResponseGuildWarBattlefieldAlly);
            }
            _currentHudType = GuildWarHudType.ALLY;
        }

        /// <summary>
        /// Handles the ally battlefield read. Each section present is deserialized into the shared
        /// guild data: enemy_info into the enemy guild, and info, forts and protectors into the
        /// player's guild, with the header labels following. The map is then laid out, the phase
        /// label set and the ally map status requested.
        /// </summary>
        private void ResponseGuildWarBattlefieldAlly(ServerErrorType errorType, Dictionary<string, object> dic)
        {
            if (errorType != ServerErrorType.NONE)
            {
                NetworkManager.instance.ShowSystemMessageServerError(errorType, 5f);
                _isRefreshing = false;
                return;
            }

            Player.Guild.GuildData myGuildData = Main.instance.guildDataManager.myGuildData;
            Player.Guild.GuildData enemyGuildData = Main.instance.guildDataManager.enemyGuildData;

            if (dic.ContainsKey("enemy_info"))
            {
                Dictionary<string, object> enemy_info = dic.GetObject("enemy_info") as Dictionary<string, object>;
                enemyGuildData.DeserializeBattlefieldInfo(enemy_info);
                
                enemyGuildMarkTexture.mainTexture = enemyGuildData.guildSymbolTexture;
                enemyGuildNameLabel.text = enemyGuildData.guildName;
                // The #,##0 format groups thousands and drops decimals: 1234567 shows as 1,234,567
                // and 0 as 0.
                enemyGuildPointLabel.text = enemyGuildData.guildWarScore.ToString("#,##0");
                enemyMedalCountLabel.text = "x" + enemyGuildData.guildWarCycle;
            }

            if (dic.ContainsKey("info"))
            {
                Dictionary<string, object> info = dic.GetObject("info") as Dictionary<string, object>;
                myGuildData.DeserializeBattlefieldInfo(info);
                allyGuildMarkTexture.mainTexture = myGuildData.guildSymbolTexture;
                allyGuildNameLabel.text = myGuildData.guildName;
                allyGuildPointLabel.text = myGuildData.guildWarScore.ToString("#,##0");
                allyMedalCountLabel.text = "x" + myGuildData.guildWarCycle;
            }

            if (dic.ContainsKey("forts"))
            {
                Dictionary<string, object> forts = dic.GetObject("forts") as Dictionary<string, object>;
                myGuildData.DeserializeBattlefieldForts(forts);
            }

            if (dic.ContainsKey("protectors"))
            {
                Dictionary<string, object> protectors = dic.GetObject("protectors") as Dictionary<string, object>;
                myGuildData.DeserializeBattlefieldProtectors(protectors);
            }

            // The checkbox state marks the ally view. RefreshGuildWarHud and OnClickSlotButton
            // read allyCheckBox to choose visit over recon or battle.
            allyCheckBox.isChecked = true;
            enemyCheckBox.isChecked = false;
            RefreshGuildWarHud();

            //상태 Label
            GuildWarStatus guildWarStatus = Main.instance.guildDataManager.guildWarStatus;
            string guildWarStatusLabelString = string.Empty;

            // The lobby and map status labels show the same phase text. A phase outside this
            // switch leaves both empty.
            switch (guildWarStatus)
            {
                case GuildWarStatus.NONE:
                    guildWarStatusLabelString = LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapWindow_None); 		// "예 약" 
                    break;
                case GuildWarStatus.REGISTER:
                    guildWarStatusLabelString = LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapWindow_Register); 		// "접 수 중" 
                    break;
                case GuildWarStatus.READY:
                    guildWarStatusLabelString = LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapWindow_Ready); 		// "준 비 중" 
                    break;
                case GuildWarStatus.WAR1:
                    guildWarStatusLabelString = LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapWindow_War1); 		// "1 차 방 어 대 전" 
                    break;
                case GuildWarStatus.WAR2:
                    guildWarStatusLabelString = LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapWindow_War2); 		// "2 차 방 어 대 전" 
                    break;
                case GuildWarStatus.SCORING:
                    guildWarStatusLabelString = LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapWindow_Scoring); 		// "정 산 중" 
                    break;
                case GuildWarStatus.END:
                    guildWarStatusLabelString = LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapWindow_End); 		// "종 료" 
                    break;
                case GuildWarStatus.TRUCE:
                    guildWarStatusLabelString = LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapWindow_Truce); 		// "휴 전 기간" 
                    break;
            }

            lobbyGuildWarStatusLabel.text = guildWarStatusLabelString;
            guildWarStatusLabel.text = guildWarStatusLabelString;

            // The score panel shows for WAR1, WAR2, SCORING and END, and the ally map uses the
            // untinted background.
            bool isGuildWarBattle = (guildWarStatus == GuildWarStatus.WAR1) ||
                                        (guildWarStatus == GuildWarStatus.WAR2) ||
                                         (guildWarStatus == GuildWarStatus.SCORING) ||
                                        (guildWarStatus == GuildWarStatus.END);
            battleScoreGo.SetActive(isGuildWarBattle);
            backgroundMapSprite.color = Color.white;

            NetworkManager.instance.RequestGuildWarMapStatusMessage(Main.instance.guildDataManager.myGuildData.guildUid, ResponseGuildWarMapStatusMessageAlly);
            // Cleared after the status request is sent, so the next periodic or phase-change read
            // may run.
            _isRefreshing = false;
        }
        /// <summary>
        /// Enemy tab. It does the same reset as the ally tab, without closing chat, and requests
        /// the enemy battlefield only when coming from another view.
        /// </summary>
        [SkipRename]
        private void OnClickEnemyGuildMapTabButton()
        {
            _oldSlotButton = null;
            _curSlotButton = null;
            _mapRefreshTimer = 0.0f;
            ResetButtonState();

            battleInfoParentGo.SetActive(true);
            reconButtonGo.SetActive(false);
            battleButtonGo.SetActive(false);
            if (_currentHudType != GuildWarHudType.ENEMY)
            {
                battleLogButtonGo.SetActive(false);
                _currentHudType = GuildWarHudType.ENEMY;
                NetworkManager.instance.RequestGuildWarBattlefieldReadEnemy(ResponseGuildWarBattlefieldEnemy);
            }
            _currentHudType = GuildWarHudType.ENEMY;
        }

        /// <summary>
        /// Handles the enemy battlefield read. my_info updates the player's guild, and info, forts
        /// and protectors update the enemy guild, each only when present and a dictionary. The map
        /// is forced visible, the enemy checkbox set, the layout refreshed and both headers filled,
        /// then the enemy map status is requested.
        /// </summary>
        private void ResponseGuildWarBattlefieldEnemy(ServerErrorType errorType, Dictionary<string, object> dic)
        {
            if (errorType != ServerErrorType.NONE)
            {
                NetworkManager.instance.ShowSystemMessageServerError(errorType, 5f);
                _isRefreshing = false;
                return;
            }

            Player.Basic.BasicData basicData = Main.instance.myPlayerDataManager.playerData.basicData;

            Player.Guild.GuildData myGuildData = Main.instance.guildDataManager.myGuildData;
            Player.Guild.GuildData enemyGuildData = Main.instance.guildDataManager.enemyGuildData;

            if (dic.ContainsKey("my_info"))
            {
                Dictionary<string, object> my_info = dic.GetObject("my_info") as Dictionary<string, object>;
                if (my_info != null)
                {
                    myGuildData.DeserializeBattlefieldInfo(my_info);
                }
            }

            if (dic.ContainsKey("info"))
            {
                Dictionary<string, object> info = dic.GetObject("info") as Dictionary<string, object>;
                if (info != null)
                {
                    enemyGuildData.DeserializeBattlefieldInfo(info);
                }
            }

            if (dic.ContainsKey("forts"))
            {
                Dictionary<string, object> forts = dic.GetObject("forts") as Dictionary<string, object>;
                if (forts != null)
                {
                    enemyGuildData.DeserializeBattlefieldForts(forts);
                }
            }

            if (dic.ContainsKey("protectors"))
            {
                Dictionary<string, object> protectors = dic.GetObject("protectors") as Dictionary<string, object>;
                if (protectors != null)
                {
                    enemyGuildData.DeserializeBattlefieldProtectors(protectors);
                }
            }


            lobbyFrameGo.SetActive(false);
            mapFrameGo.SetActive(true);
            allyCheckBox.isChecked = false;
            enemyCheckBox.isChecked = true;
            RefreshGuildWarHud();

            // 내 길드 정보(내가 매칭된 길드의 것)
            GuildLogoTable allyGuildLogo;
            // On this view the ally header comes from the player's basic data and the logo table
            // keyed by guild symbol, not from the battlefield response.
            SocialTable.instance.guildLogoTables.TryGetValue(basicData.guildSymbol, out allyGuildLogo);
            allyGuildMarkTexture.mainTexture = allyGuildLogo.logoTexture;
            allyGuildNameLabel.text = basicData.guildName;
            allyGuildPointLabel.text = myGuildData.guildWarScore.ToString("#,##0");
            allyMedalCountLabel.text = "x" + myGuildData.guildWarCycle;
            // 상대 길드 정보
            enemyGuildMarkTexture.mainTexture = enemyGuildData.guildSymbolTexture;
            enemyGuildNameLabel.text = enemyGuildData.guildName;
            enemyGuildPointLabel.text = enemyGuildData.guildWarScore.ToString("#,##0");
            enemyMedalCountLabel.text = "x" + enemyGuildData.guildWarCycle;
            //상태 Label
            GuildWarStatus guildWarStatus = Main.instance.guildDataManager.guildWarStatus;
            string guildWarStatusLabelString = string.Empty;
            switch (guildWarStatus)
            {
                case GuildWarStatus.NONE:
                    guildWarStatusLabelString = LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapWindow_None); 		// "예 약" 
                    break;
                case GuildWarStatus.REGISTER:
                    guildWarStatusLabelString = LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapWindow_Register); 		// "접 수 중" 
                    break;
                case GuildWarStatus.READY:
                    guildWarStatusLabelString = LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapWindow_Ready); 		// "준 비 중" 
                    break;
                case GuildWarStatus.WAR1:
                    guildWarStatusLabelString = LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapWindow_War1); 		// "1 차 방 어 대 전" 
                    break;
                case GuildWarStatus.WAR2:
                    guildWarStatusLabelString = LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapWindow_War2); 		// "2 차 방 어 대 전" 
                    break;
                case GuildWarStatus.SCORING:
                    guildWarStatusLabelString = LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapWindow_Scoring); 		// "정 산 중" 
                    break;
                case GuildWarStatus.END:
                    guildWarStatusLabelString = LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapWindow_End); 		// "종 료" 
                    break;
                case GuildWarStatus.TRUCE:
                    guildWarStatusLabelString = LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarMapWindow_Truce); 		// "휴 전 기간" 
                    break;
            }
            lobbyGuildWarStatusLabel.text = guildWarStatusLabelString;
            guildWarStatusLabel.text = guildWarStatusLabelString;

            // On the enemy view the score panel shows only for WAR1, WAR2 and END. The background
            // gets one fixed tint for WAR1, another for WAR2, and white otherwise.
            bool isGuildWarBattle = (guildWarStatus == GuildWarStatus.WAR1) ||
                                    (guildWarStatus == GuildWarStatus.WAR2) ||
                                    (guildWarStatus == GuildWarStatus.END);
            battleScoreGo.SetActive(isGuildWarBattle);

            if (guildWarStatus == GuildWarStatus.WAR1)
            {
                backgroundMapSprite.color = new Color(0.3882353f, 0.54509807f, 1f);
            }
            else if (guildWarStatus == GuildWarStatus.WAR2)
            {
                backgroundMapSprite.color = new Color(0.64705884f, 0.5058824f, 0.5764706f);
            }
            else
            {
                backgroundMapSprite.color = Color.white;
            }

            _isRefreshing = false;
            NetworkManager.instance.RequestGuildWarMapStatusMessage(Main.instance.guildDataManager.enemyGuildData.guildUid, ResponseGuildWarMapStatusMessageEnemy);
        }

        private System.Collections.IEnumerator LerpMapColor(Color targetColor)
        {
            Color curColor = backgroundMapSprite.color;

            while (curColor != targetColor)
            {
                curColor = Color.Lerp(curColor, targetColor, Time.deltaTime * 2);
                backgroundMapSprite.color = curColor;
                yield return null;
            }
        }

        /// <summary>
        /// Recon or visit button. It needs a selected slot and recon to be allowed; it stores the
        /// target in the attack controller and then asks the server to visit it.
        /// </summary>
        [SkipRename]
        private void OnClickReconButton()
        {
            if (_curSlotButton != null)
            {
                if (_isReconAllowed)
                {
                    OnClickReconBattleButton();
                    ReconGuildUser();
                }
            }
        }

        /// <summary>
        /// Writes the selected target into the shared attack controller: the shown guild's uid,
        /// plus either the fort's town type or the protector's slot, with the other field reset to
        /// NONE. Recon and battle both call this before their requests.
        /// </summary>
        private void OnClickReconBattleButton()
        {
            GuildData targetGuildData;
            if (_currentHudType == GuildWarHudType.ENEMY)
            {
                targetGuildData = Main.instance.guildDataManager.enemyGuildData;
            }
            else
            {
                targetGuildData = Main.instance.guildDataManager.myGuildData;
            }

            Main.instance.guildAttackController.guildTownType = GuildTownType.NONE;
            Main.instance.guildAttackController.guildProtectorSlot = ProtectorSlot.NONE;
            Main.instance.guildAttackController.guildUid = targetGuildData.guildUid;

            if (_curSlotButton is GuildWarFortButton)
            {
                GuildTownType fortSlotType = (_curSlotButton as GuildWarFortButton).slot;
                Main.instance.guildAttackController.guildTownType = fortSlotType;
            }
            else if (_curSlotButton is GuildWarProtectorButton)
            {
                GuildProtectorInfo guildProtectorInfo = (_curSlotButton as GuildWarProtectorButton).protectorInfo;
                Main.instance.guildAttackController.guildProtectorSlot = guildProtectorInfo.slot;
            }
        }

        /// <summary>
        /// Visits a fort when a town type is set, and otherwise a protector when a slot is set.
        /// With neither set, no request is sent.
        /// </summary>
        public void ReconGuildUser()
        {
            if (Main.instance.guildAttackController.guildTownType != GuildTownType.NONE)
            {
                NetworkManager.instance.RequestVisitGuildWarPort(Main.instance.guildAttackController.guildUid,
                    Main.instance.guildAttackController.guildTownType, ResponseGuildAttackData);
            }
            else if (Main.instance.guildAttackController.guildProtectorSlot != ProtectorSlot.NONE)
            {
                NetworkManager.instance.RequestVisitGuildWarProtector(Main.instance.guildAttackController.guildUid,
                    (int)Main.instance.guildAttackController.guildProtectorSlot, ResponseGuildAttackData);
            }
        }

        /// <summary>
        /// On success it shows the attack loading screen, clears all timers and leaves guild war
        /// mode for guild attack mode, passing the response under the ENEMY_DATA key. Membership
        /// errors show the guild war error popup; other errors show a system message.
        /// </summary>
        private void ResponseGuildAttackData(ServerErrorType errorType, Dictionary<string, object> playerDataDic)
        {
            if (errorType != ServerErrorType.NONE)
            {
                if (errorType == ServerErrorType.GuildWarNonGuildMember ||
                   errorType == ServerErrorType.GuildNotInMember)
                {
                    Main.instance.guildWarController.ShowGuildWarErrorPopup();
                }
                else
                {
                    NetworkManager.instance.ShowSystemMessageServerError(errorType, 5f);
                }
                return;
            }

            StartCoroutine(NguiController.instance.ActivateLoadingHud(NguiController.LoadingType.ATTACK, 0, true));
            TimerManager.instance.Clear();
            
            Dictionary<string, object> data = new Dictionary<string, object>();
            data.Add("ENEMY_DATA", playerDataDic);
            Main.instance.guildWarController.Exit(Main.GameModeType.GUILD_ATTACK, data);
        }

        /// <summary>
        /// Battle button. It refuses when the guild's registerTime is earlier than the player's
        /// joinedTime, that is, when the guild registered before the player joined. Otherwise it
        /// resets the donation ranking time, records the target and requests battle readiness.
        /// </summary>
        [SkipRename]
        private void OnClickBattleButton()
        {
            if (_curSlotButton != null)
            {
                if (Main.instance.guildDataManager.myGuildData.registerTime < Main.instance.myPlayerDataManager.playerData.basicData.joinedTime)
                {
                    NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarHud_CannotBattle), 5f);
                    return;
                }
                
                Main.instance.myPlayerDataManager.playerData.basicData.ResetGuildTownDonationRankingListConnectedTime();
                
                OnClickReconBattleButton();
                NetworkManager.instance.RequestGuildWarBattlefieldReady(ResponseGuildWarBattlefieldReady);
            }
        }

        /// <summary>
        /// Stores the ticket count and any hero lists from the server, then opens the battle
        /// window. Errors other than the two membership errors return without a message.
        /// </summary>
        private void ResponseGuildWarBattlefieldReady(int errorType, int ticketCount , List<string> deadHeroList, List<string> selectedHeroList)
        {
            if (errorType != (int)ServerErrorType.NONE)
            {
                if (errorType == (int)ServerErrorType.GuildWarNonGuildMember ||
                   errorType == (int)ServerErrorType.GuildNotInMember)
                {
                    Main.instance.guildWarController.ShowGuildWarErrorPopup();
                }
                return;
            }

            Main.instance.guildDataManager.currentGuildWarTicketCount = ticketCount;
            if (deadHeroList != null)
            {
                Main.instance.myPlayerDataManager.playerData.heroData.guildAttackDeadHeroList = deadHeroList;
            }
            if (selectedHeroList != null)
            {
                Main.instance.myPlayerDataManager.playerData.heroData.guildAttackSelectedHeroList = selectedHeroList;
            }
            WindowManager.instance.PushWindow<GuildWarBattleWindow>();
        }

        /// <summary>
        /// Slot selection. Clicking the selected, checked slot again unhighlights it and hides all
        /// slot actions. Otherwise the previous slot is unhighlighted and the new one highlighted.
        /// The actions shown then depend on the button type, on the ally or enemy view read from
        /// allyCheckBox, and on the phase.
        /// </summary>
        public void OnClickSlotButton(GuildWarBaseButton slotButton)
        {
            _oldSlotButton = _curSlotButton;
            _curSlotButton = slotButton;

            if (_oldSlotButton == _curSlotButton && _curSlotButton.isChecked == true)
            {
                //같은 버튼을 눌렀을 때 UI도를 초기화.
                _curSlotButton.ChangeButtonState(false);

                reconButtonGo.SetActive(false);
                battleButtonGo.SetActive(false);
                battleLogButtonGo.SetActive(false);
                GuildWarProtectorButton protectorButton = _curSlotButton as GuildWarProtectorButton;
                if (protectorButton != null)
                {
                    updateSlotGo.SetActive(false);
                }
                return;
            }

            // 버튼이 다를 땐 이전 버튼을 비활성화 함.
            if (_oldSlotButton != null)
            {
                _oldSlotButton.ChangeButtonState(false);
            }

            GuildWarStatus guildWarStatus = Main.instance.guildDataManager.guildWarStatus;
            if (_curSlotButton != null)
            {
                _curSlotButton.ChangeButtonState(true);

                if (_curSlotButton is GuildWarProtectorButton)
                {
                    GuildWarProtectorButton protectorButton = _curSlotButton as GuildWarProtectorButton;
                    if (protectorButton != null)
                    {
                        // Update is offered only in READY, to a player who is a guild protector,
                        // on that player's own slot. Battle log needs a placed protector and a
                        // WAR1, WAR2, SCORING or END phase.
                        bool isUpdatableProtector = guildWarStatus == GuildWarStatus.READY && 
                                                    Main.instance.guildDataManager.myGuildData.isGuildWarProtector &&
                                                    protectorButton.isMine;
                        
                        updateSlotGo.SetActive(isUpdatableProtector);
                        battleLogButtonGo.SetActive(protectorButton.isPlaced &&
                                                    (guildWarStatus == GuildWarStatus.WAR1 || guildWarStatus == GuildWarStatus.WAR2 ||
                                                    guildWarStatus == GuildWarStatus.SCORING ||guildWarStatus == GuildWarStatus.END));

                        // 현재 정찰가능 상황
                        if(allyCheckBox.isChecked)
                        {
                            // On the ally view, a placed protector below 100 percent destruction
                            // can be visited. On the enemy view it can be scouted in READY,
                            // SCORING and END, and attacked in WAR1 and WAR2; a destroyedRate of
                            // 100 hides both.
                            reconButtonGo.SetActive(protectorButton.isPlaced && protectorButton.destroyedRate < 100);
                            battleButtonGo.SetActive(false);
                            reconButtonLabel.text = LocalizationTable.instance.GetString(LocalizationType.GuildWarHud_Visit); // 방문
                        }
                        else if(guildWarStatus == GuildWarStatus.READY || 
                                guildWarStatus == GuildWarStatus.SCORING ||
                                guildWarStatus == GuildWarStatus.END)
                        {
                            reconButtonGo.SetActive(protectorButton.isPlaced && protectorButton.destroyedRate < 100);
                            battleButtonGo.SetActive(false);
                            reconButtonLabel.text = LocalizationTable.instance.GetString(LocalizationType.GuildWarHud_Recon); // 정찰
                        }
			            // 공격 가능 상황
                        else if (guildWarStatus == GuildWarStatus.WAR1 || guildWarStatus == GuildWarStatus.WAR2)
                        {
                            reconButtonGo.SetActive(false);
                            battleButtonGo.SetActive(protectorButton.isPlaced && protectorButton.destroyedRate < 100);
                        }
                    }
                }
                else if (_curSlotButton is GuildWarFortButton)
                {
                    GuildWarFortButton fortButton = _curSlotButton as GuildWarFortButton;
                    if (fortButton != null)
                    {
                        // Forts never offer the update action. On the ally view any fort below 100
                        // percent destruction can be visited. On the enemy view a locked fort
                        // offers no recon, attack or battle log.
                        updateSlotGo.SetActive(false);

                        //현재 정찰 가능 상황
                        if (allyCheckBox.isChecked)
                        {
                            battleLogButtonGo.SetActive(guildWarStatus == GuildWarStatus.WAR1 || guildWarStatus == GuildWarStatus.WAR2 ||
                                                        guildWarStatus == GuildWarStatus.SCORING ||
                                                        guildWarStatus == GuildWarStatus.END);
                            reconButtonGo.SetActive(fortButton.destroyedRate < 100);
                            battleButtonGo.SetActive(false);
                            reconButtonLabel.text = LocalizationTable.instance.GetString(LocalizationType.GuildWarHud_Visit); // 방문
                        }
                        else
                        {
                            battleLogButtonGo.SetActive(!fortButton.isLock &&
                                                        (guildWarStatus == GuildWarStatus.WAR1 || guildWarStatus == GuildWarStatus.WAR2 ||
                                                        guildWarStatus == GuildWarStatus.SCORING ||
                                                        guildWarStatus == GuildWarStatus.END));
                            if (guildWarStatus == GuildWarStatus.READY ||
                                guildWarStatus == GuildWarStatus.SCORING ||
                                guildWarStatus == GuildWarStatus.END)
                            {
                                reconButtonGo.SetActive(!fortButton.isLock && fortButton.destroyedRate < 100);
                                battleButtonGo.SetActive(false);
                                reconButtonLabel.text = LocalizationTable.instance.GetString(LocalizationType.GuildWarHud_Recon); // 정찰
                            }
                            else if (guildWarStatus == GuildWarStatus.WAR1 || guildWarStatus == GuildWarStatus.WAR2)
                            {
                                reconButtonGo.SetActive(false);
                                battleButtonGo.SetActive(!fortButton.isLock && fortButton.destroyedRate < 100);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sends the protector update only when the selected slot is the player's own, the player
        /// is a guild protector and Update has seen the cooldown end. In any other case the click
        /// does nothing.
        /// </summary>
        [SkipRename]
        private void OnClickProtectorUpdateButton()
        {
            GuildWarProtectorButton targetButton = _curSlotButton as GuildWarProtectorButton;
            if (targetButton != null)
            {
                if (Main.instance.guildDataManager.myGuildData.isGuildWarProtector && 
                    targetButton.isMine &&
                    _isProtectorUpdateAllowed)
                {
                    NetworkManager.instance.RequestGuildWarProtectorUpdate(ResponseGuildWarProtectorUpdate);
                }
            }
        }

        /// <summary>
        /// On success only a confirmation message is shown; the map is not re-read here.
        /// </summary>
        private void ResponseGuildWarProtectorUpdate(ServerErrorType errorType, Dictionary<string, object> playerDataDic)
        {
            if (errorType != ServerErrorType.NONE)
            {
                NetworkManager.instance.ShowSystemMessageServerError(errorType, 5f);
                return;
            }

            NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_SaveSetting), 5f);
        }

        /// <summary>
        /// Opens the battle log for the selected slot of the shown guild. A protector slot supplies
        /// the name, level and slot from its button labels, so the level label must hold an integer
        /// for Convert.ToInt32. A fort supplies its localized letter as the name and its town type
        /// as the position.
        /// </summary>
        [SkipRename]
        private void OnClickBattleLogButton()
        {
            GuildWarBattleLogPopup.InitArguments configData = new GuildWarBattleLogPopup.InitArguments();
            if (_currentHudType == GuildWarHudType.ENEMY)
            {
                GuildData enemyGuildData = Main.instance.guildDataManager.enemyGuildData;
                configData.guildName = enemyGuildData.guildName;
                configData.guildSymbol = enemyGuildData.guildTextureId;
                configData.guildUid = enemyGuildData.guildUid;
                configData.cycle = Main.instance.guildDataManager.myGuildData.guildWarCycle;
                configData.isMyGuild = false;
            }
            else
            {
                GuildData myGuildData = Main.instance.guildDataManager.myGuildData;
                configData.guildName = myGuildData.guildName;
                configData.guildSymbol = myGuildData.guildTextureId;
                configData.guildUid = myGuildData.guildUid;
                configData.cycle = Main.instance.guildDataManager.enemyGuildData.guildWarCycle;
                configData.isMyGuild = true;
            }

            if (_curSlotButton is GuildWarProtectorButton)
            {
                GuildWarProtectorButton protectorButton = _curSlotButton as GuildWarProtectorButton;
                configData.userName = protectorButton.userNameLabel.text;
                configData.userLevel = Convert.ToInt32(protectorButton.userLevelLabel.text.ToString().Trim());
                configData.pos = (int)protectorButton.slot;
                configData.isProtector = true;
            }
            else if (_curSlotButton is GuildWarFortButton)
            {
                GuildWarFortButton fortButton = _curSlotButton as GuildWarFortButton;
                switch (fortButton.slot)
                {
                    case GuildTownType.FORT_A:
                        configData.userName = LocalizationTable.instance.GetString(LocalizationType.GuildWarMapChat_FortA); 		// "A" 
                        break;
                    case GuildTownType.FORT_B:
                        configData.userName = LocalizationTable.instance.GetString(LocalizationType.GuildWarMapChat_FortB); 		// "B" 
                        break;
                    case GuildTownType.FORT_C:
                        configData.userName = LocalizationTable.instance.GetString(LocalizationType.GuildWarMapChat_FortC); 		// "C" 
                        break;
                }
                configData.pos = (int)fortButton.slot;
                configData.isProtector = false;
            }

            PopupManager.instance.Enqueue<GuildWarBattleLogPopup>(configData);
        }
        #endregion

        #region GuildWarMap_Chat
        /// <summary>
        /// Compares the server's notice id with the one saved under NOTIFY_OID. A new, non-empty id
        /// is stored, the notice text is rebuilt, and the notice panel is toggled open unless the
        /// last trigger already opened it. An empty or unchanged id does nothing.
        /// </summary>
        private void ChackNotifyMsg(string serverNotifyOID)
        {
            string localNotifyOID = PlayerPrefs.GetString("NOTIFY_OID");

            if (localNotifyOID != serverNotifyOID && !string.IsNullOrEmpty(serverNotifyOID))
            {
                Main.instance.guildDataManager.SetNotifyOid(serverNotifyOID, true);
                CreateNotifyMessage();
                if (currentAnimatorTriggerName != "on")
                {
                    OnClickNoticeButton();
                }
            }
        }

        /// <summary>
        /// Chat open button. It shows the chat panel and closes the notice at once, then checks the
        /// notice id and clears the chat request guard. It starts the push countdown if it is not
        /// running, resets the cached connection times, and refreshes both the chat list and the
        /// player's guild data.
        /// </summary>
        [SkipRename]
        private void OnClickChatOpenButton()
        {
            SetChatListGameObject(true);

            Animator animator = chatNoticeGo.GetComponent<Animator>();

            if (animator != null)
            {
                // Playing at normalized time 1.0 jumps to the last frame of the off state, and
                // Update applies it in this frame instead of the next.
                animator.Play("off", 0, 1.0f);
                animator.Update(Time.deltaTime);
            }

            _isNoticeOn = false;

            if (_isChatListOn)
            {
                guildChatInputLabel.text = LocalizationTable.instance.GetString(LocalizationType.GuildJoinUserWindow_MessageGuide); 		// "내용을 입력해 주세요." 
                ChackNotifyMsg(Main.instance.guildDataManager.notifyOid);
                _isChatRefreshing = false;

                if (_isStartCoroutine == false)
                {
                    if (_coroutineForUpdateRemainingPushTime != null)
                    {
                        StopCoroutine(_coroutineForUpdateRemainingPushTime);
                        _coroutineForUpdateRemainingPushTime = null;
                    }
                    _coroutineForUpdateRemainingPushTime = StartCoroutine(UpdateRemainingPushTime());
                }

                Main.instance.myPlayerDataManager.playerData.basicData.ResetChatConnectedTime();
                Main.instance.myPlayerDataManager.playerData.basicData.ResetGuildInfoConnectedTime();
                RefreshGuildChatList();
                RefreshMyGuildData();
            }
        }

        [SkipRename]
        private void OnClickChatCloseButton()
        {
            SetChatListGameObject(false);
        }

        /// <summary>
        /// Push result. An error hides the push button. Success stores the new cooldown, records
        /// the gem use for tracking and restarts the countdown so the label shows the new remaining
        /// time.
        /// </summary>
        private void ResponseGuildNotifyPush(ServerErrorType errorType, object data)
        {
            //길드장 푸시 버튼 @@ 챗푸시
            if (errorType != ServerErrorType.NONE)
            {
                pushNotifyButton.gameObject.SetActive(false);
                return;
            }

            Dictionary<string, object> resDic = data as Dictionary<string, object>;
            long cooltime = resDic.GetLong("push_cooltime");
            Main.instance.guildDataManager.SetPushNotifyCoolTime(cooltime);
            FiveRocksManager.instance.TrackUsedGemToSendPush(ConfigDataTable.instance.guildPushGem);

            if (_coroutineForUpdateRemainingPushTime != null)
            {
                StopCoroutine(_coroutineForUpdateRemainingPushTime);
                _coroutineForUpdateRemainingPushTime = null;
            }
            _coroutineForUpdateRemainingPushTime = StartCoroutine(UpdateRemainingPushTime());
        }

        /// <summary>
        /// Countdown for the master's push button. For non-masters the button is hidden and the
        /// loop is skipped. For masters it checks once per second: while cooldown remains the label
        /// shows the short remaining time, and at zero the label returns to the push text and the
        /// loop ends. Close stops it early.
        /// </summary>
        private IEnumerator UpdateRemainingPushTime()
        {
            _isStartCoroutine = true;
            if (Main.instance.myPlayerDataManager.playerData.basicData.isMaster)
            {
                pushNotifyButton.gameObject.SetActive(true);
            }
            else
            {
                pushNotifyButton.gameObject.SetActive(false);
                _isStartCoroutine = false;
            }

            while (_isStartCoroutine)
            {
                // The first check comes one second after start, so the label keeps its previous
                // text for that second.
                yield return new WaitForSeconds(1.0f);
                long remaining = JWWW.instance.serverTimestamp.GetRemainingTime(Main.instance.guildDataManager.pushNotifyCoolTime);

                if (remaining > 0)
                {
                    guildNoticeButtonLabel.text = JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(remaining, false);
                }
                else
                {
                    _isStartCoroutine = false;
                    guildNoticeButtonLabel.text = LocalizationTable.instance.GetString(LocalizationType.GuildNotification_Push);          // "푸시" 
                }
            }
        }

        /// <summary>
        /// Sends the typed chat text. Empty input or the unchanged placeholder shows the guide
        /// message instead. The text goes through the ban word filter and newlines become spaces;
        /// it is then sent with the message type chat, the lower-cased CHAT name.
        /// </summary>
        [SkipRename]
        private void OnClickMessageSendButton()
        {
            if (string.IsNullOrEmpty(guildChatInputLabel.text.Trim()) || 
                string.Equals(guildChatInputLabel.text, LocalizationTable.instance.GetString(LocalizationType.GuildJoinUserWindow_MessageGuide)))
            {
                NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.GuildJoinUserWindow_MessageGuide),  5f);		// "내용을 입력해 주세요." 
                return;
            }

            string guildChatText = guildChatInputLabel.text;

            #region 채팅 필터링
            guildChatText = BanWordsTable.instance.FilterBanMsg(guildChatText);
            guildChatText = guildChatText.Replace("\n", " ");
            #endregion

            Dictionary<string, object> ht = new Dictionary<string, object>();
            ht.Add("guild_uid", Main.instance.myPlayerDataManager.playerData.basicData.guildUid);
            ht.Add("msg_text", guildChatText);
            ht.Add("msg_type", GuildMsgType.CHAT.ToString().ToLower());

            NetworkManager.instance.RequestGuildChatSend(ht, ResponseMessageSend);
        }

        /// <summary>
        /// Send result. A GuildNotInMember error re-reads the player's data to check guild
        /// membership; other errors show a message. On success the input returns to the
        /// placeholder, chat is refreshed and the list scrolls to its start, where the newest
        /// messages sit.
        /// </summary>
        private void ResponseMessageSend(ServerErrorType errorType, object data)
        {
            //보내기 실패
            if(errorType != ServerErrorType.NONE)
            {
                if(errorType == ServerErrorType.GuildNotInMember)
                {
                    RefreshMyGuildData();
                }
                else
                {
                    NetworkManager.instance.ShowSystemMessageServerError(errorType, 5f);
                }
                return;
            }
            //보내기 성공
            Main.instance.myPlayerDataManager.playerData.basicData.ResetChatConnectedTime();
            guildChatInputLabel.text = LocalizationTable.instance.GetString(LocalizationType.GuildJoinUserWindow_MessageGuide);                          // "내용을 입력해 주세요." 
            RefreshGuildChatList();

            UIDraggablePanel panel = guildChatListTable.transform.parent.GetComponent<UIDraggablePanel>();
            if (panel != null)
            {
                panel.SetDragAmount(0.0f, 0.0f, false);
            }
        }

        /// <summary>
        /// Toggles the notice panel by firing the trigger opposite to the current state and
        /// remembering which one was sent. Without an Animator nothing changes, not even the state
        /// flag.
        /// </summary>
        [SkipRename]
        private void OnClickNoticeButton()
        {
            Animator animator = chatNoticeGo.GetComponent<Animator>();

            if (animator != null)
            {
                string animatorTriggerName;

                if (_isNoticeOn)
                {
                    animatorTriggerName = "off";
                }
                else
                {
                    animatorTriggerName = "on";
                }

                animator.SetTrigger(animatorTriggerName);
                currentAnimatorTriggerName = animatorTriggerName;
                _isNoticeOn = !_isNoticeOn;
            }
        }

        /// <summary>
        /// Push button. It refuses while the cooldown is running. Otherwise it asks for
        /// confirmation in a two-button gem popup whose first button shows the configured gem
        /// price.
        /// </summary>
        [SkipRename]
        private void OnClickPushSendButton()
        {
            long remaining = JWWW.instance.serverTimestamp.GetRemainingTime(Main.instance.guildDataManager.pushNotifyCoolTime);

            if (remaining > 0)
            {
                NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.GuildNotification_PushCoolTimeSysmessage), 5f);		// "푸시는 30분마다 보낼 수 있습니다." 
                return;
            }

            TwoButtonPopup.InitArguments popupArguments = new TwoButtonPopup.InitArguments();
            popupArguments.resourceType = BasePopup.ResourceType.GEM;
            //팝업타이틀 제목
            popupArguments.titleText = LocalizationTable.instance.GetString(LocalizationType.GuildNotification_PopUpTitle);                         // "길드장 푸시 알림" 
            //팝업 내용
            popupArguments.descText = LocalizationTable.instance.GetString(LocalizationType.GuildNotification_UesGemDesc);                          // "보석 사용하여 길드원에게\n 길드장 푸시 알림을 전송합니다.\n(보석은 30분마다 5개가 소모됩니다.)\n계속 진행하시겠습니까?" 
            popupArguments.firstButtonClickHandler = OnClickYesButton;
            popupArguments.firstButtonText = ConfigDataTable.instance.guildPushGem.ToString();
            popupArguments.secondButtonClickHandler = OnClickNoButton;
            popupArguments.secondButtonText = LocalizationTable.instance.GetString(LocalizationType.GuildNotification_PopupNo);                     // "아니요" 
            PopupManager.instance.Enqueue<TwoButtonPopup>(popupArguments);
        }

        #region Push btn
        /// <summary>
        /// UseGem must return true before the push is requested and the popup closed. Otherwise the
        /// need-gem message is shown and the popup stays open.
        /// </summary>
        private void OnClickYesButton(object obj)
        {
            if (Main.instance.myPlayerDataManager.playerData.basicData.UseGem(ConfigDataTable.instance.guildPushGem))
            {
                NetworkManager.instance.RequestGuildNotifyPush(ResponseGuildNotifyPush);

                PopupManager.instance.Dequeue();
            }
            else
            {
                NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.Popup_NeedGem), 5f);
            }
        }

        private void OnClickNoButton(object obj)
        {
            PopupManager.instance.Dequeue();
        }
        #endregion
        #endregion

        #region GuildWarResult
        /// <summary>
        /// The win and lose buttons send the same reward request. The response hides the result
        /// frame whether it succeeds or fails, and an error also shows a message.
        /// </summary>
        [SkipRename]
        private void OnClickWinRewardReceiveButton()
        {
            NetworkManager.instance.RequestRegisterGuildWarReward(ResponseReceiveGuildWarReward);
        }

        [SkipRename]
        private void OnClickLoseRewardReceiveButton()
        {
            NetworkManager.instance.RequestRegisterGuildWarReward(ResponseReceiveGuildWarReward);
        }

        private void ResponseReceiveGuildWarReward(ServerErrorType errorType, Dictionary<string, object> dic)
        {
            if (errorType != ServerErrorType.NONE)
            {
                NetworkManager.instance.ShowSystemMessageServerError(errorType, 5f);
                guildWarResultFrameGo.SetActive(false);//승패 Hud 종료
                return;
            }

            guildWarResultFrameGo.SetActive(false);
        }
        #endregion

        #region GuildWarContributionRanking
        /// <summary>
        /// Shows the contribution ranking board and fills it with the guild of the current view. If
        /// the object lacks the board component, it stays active without being filled.
        /// </summary>
        [SkipRename]
        private void OnClickLeaderBoardButton()
        {
            guildWarContributionRankingBoardGo.SetActive(true);
            GuildWarContributionRankingBoard contributionRankingBoard = guildWarContributionRankingBoardGo.GetComponent<GuildWarContributionRankingBoard>();
            if(contributionRankingBoard == null)
            {
                return;
            }

            GuildData guildData;
            if (_currentHudType == GuildWarHudType.ENEMY)
            {
                guildData = Main.instance.guildDataManager.enemyGuildData;
            }
            else
            {
                guildData = Main.instance.guildDataManager.myGuildData;
            }
            contributionRankingBoard.CreateGuildWarContributionList(guildData);

        }
        #endregion

        /// <summary>
        /// Leaves guild war mode for build mode.
        /// </summary>
        [SkipRename]
        private void OnClickCloseButton()
        {
            Main.instance.guildWarController.Exit(Main.GameModeType.BUILD);
        }
    }
}
