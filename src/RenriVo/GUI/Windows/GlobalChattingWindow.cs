/*
 * Drives a chat window with four tabs: local channel chat, global channel chat, guild chat, and a
 * list of blocked users. Only one tab's panel is shown at a time. Local and global chat each keep
 * a dictionary of messages keyed by id, merge every server reply into it, trim it to the 30 newest
 * and redraw rows from a sorted copy. Update polls the server and re-enables the send buttons on
 * timers read from ConfigDataTable. Guild chat first reloads the player's guild data, then fetches
 * either the full list or a lighter news check keyed by the newest known message id, kept in
 * PlayerPrefs; row objects are pooled per tab and handed out by GetChashedComponent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using RenriVo.AssistantSystem.J;
using LocalizationSystem;
using RenriVo.Base;
using RenriVo.Manager;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Popup;
using RenriVo.GUI.Hud;
using RenriVo.Controller;
using RenriVo.GUI.Components;
using RenriVo.GUI.Components.Guild;
using Player.Guild;
using Player.BanWords;


namespace RenriVo.GUI.Windows
{
    /// <summary>
    /// Window behaviour whose panels, tables, inputs and row prefabs come from the public fields;
    /// most entry points are button handlers plus the per-frame polling in Update.
    /// </summary>
    public class GlobalChattingWindow : BaseWindow
    {
        /// <summary>
        /// Base y scale of the guild notice background; CreateNotifyMessage adds the notice text
        /// height on top of it.
        /// </summary>
        private const float BACKGROUND_SIZE_Y = 200;
        private const int REFRESH_BUTTON_COOLTIME = 3;

        /// <summary>
        /// Tab kinds; GetChashedComponent uses them to choose which pool of row objects to draw
        /// from.
        /// </summary>
        [Beebyte.Obfuscator.SkipAttribute]
        public enum ChattingTabType
        {
            LOCAL,
            GLOBAL,
            GUILD,
            BLOCK
        }
        
        public GameObject helpButton;

        /// <summary>
        /// Tab toggles; Init checks exactly one of them to match the visible panel and then
        /// dispatches on whichever is checked.
        /// </summary>
        public UICheckbox localChatCheckBtn;
        public UICheckbox globalChatCheckBtn;
        public UICheckbox guildChatCheckBtn;
        public UICheckbox banListCheckBtn;

        // Local Chat
        public GameObject localChatGo;
        public GameObject globalChatGo;
        public GameObject guildChatGo;
        public GameObject banListGo;
        public UILabel localChannelLabel;
        public UIInput localUIInput;
        public UIImageButton localMsgSendButton;

        public GameObject localChatComponent;
        public UITable localChatListTable;
        public UILabel InputLocalMessageLabel;

        /// <summary>
        /// Placeholder text last written by ResetInputMsgLabel; send handlers treat an input equal
        /// to it as empty. It is shared by all three tabs, so the most recent reset wins.
        /// </summary>
        private string _defaultInputText = string.Empty;
        /// <summary>
        /// Local messages keyed by message id; the key check on merge keeps repeated server results
        /// from being added twice, and SortChattingMsgDic trims it to the 30 newest.
        /// </summary>
        private Dictionary<string, ChattingUserMsg> _localChattingMsgDic = new Dictionary<string, ChattingUserMsg>();
        /// <summary>
        /// Pool of local row objects now in the table; CreateLocalChatList takes reusable rows from
        /// it and then refills it with the rows it drew.
        /// </summary>
        private List<GameObject> _localChatListComponentGo = new List<GameObject>();

        /// <summary>
        /// Newest-first copy of the dictionary values, rebuilt by SortChattingMsgDic and walked by
        /// CreateLocalChatList.
        /// </summary>
        private List<ChattingUserMsg> _localChattingMsgList = new List<ChattingUserMsg>();
        /// <summary>
        /// Server timestamp sent with each local fetch or send so the server returns only messages
        /// after it; every reply replaces it.
        /// </summary>
        private long _localChatLastgetTS = 0;
        /// <summary>
        /// Time of the last local send or fetch. It starts both the send cooldown and the poll
        /// interval checked in Update; 0 marks a poll in flight, which pauses both checks until
        /// DidGetLocalChatMsg sets it again.
        /// </summary>
        private long _localChatLastTime = 0;
        /// <summary>
        /// Starts at 0, so the first OnChangeLocalChannel treats any valid positive number in the
        /// label as a switch.
        /// </summary>
        private int _currentLocalChannel;

        // Global Chat
        public UILabel globalChannelLabel;
        public UIInput globalUIInput;
        public UIImageButton globalMsgSendButton;

        /// <summary>
        /// Row prefab instantiated for both local and global messages when the tab's pool has no
        /// free row.
        /// </summary>
        public GameObject globalChatComponent;
        public UITable globalChatListTable;
        public UILabel InputGlobalMessageLabel;

        /// <summary>
        /// Same role as the local dictionary, for the global tab; trimmed to 30 by
        /// SortChattingMsgDic.
        /// </summary>
        private Dictionary<string, ChattingUserMsg> _globalChattingMsgDic = new Dictionary<string, ChattingUserMsg>();
        private List<GameObject> _globalChatListComponentGo = new List<GameObject>();

        private List<ChattingUserMsg> _globalChattingMsgList = new List<ChattingUserMsg>();
        /// <summary>
        /// Global counterpart of _localChatLastgetTS, sent with each global fetch or send.
        /// </summary>
        private long _globalChatLastgetTS = 0;
        /// <summary>
        /// Global counterpart of _localChatLastTime: drives the global send cooldown and poll
        /// interval, with 0 marking a poll in flight.
        /// </summary>
        private long _globalChatLastTime = 0;
        private int _currentGlobalChannel;
        private long _lastRefreshChatTime = -1;

        // Guild Chat
        public GameObject nothingLabel;
        public UILabel pushNotifyLabel;
        public UIImageButton pushNotifyButton;
        public UILabel notifyLabel;
        public GameObject notifyBackground;
        public UILabel InputGuildMessageLabel;
        /// <summary>
        /// Prefab for guild chat, event and history rows.
        /// </summary>
        public GameObject guildChatListComponent;
        /// <summary>
        /// Prefab for guild battle-log rows.
        /// </summary>
        public GameObject guildReplayComponent;
        public UITable guildChatListTable;

        /// <summary>
        /// True while UpdateRemainingPushButton's loop should keep running; Close and the loop
        /// itself clear it, which ends the loop at its next tick.
        /// </summary>
        private bool _isStartCoroutine = false;
        /// <summary>
        /// Set while a guild list or news request is pending so RefreshGuildChatList, which Update
        /// may call every frame, sends at most one request at a time; both reply handlers clear it.
        /// </summary>
        private bool _isRefreshingChat = false;
        /// <summary>
        /// Guild messages sorted newest first by DidOnChatList; index 0 supplies the id saved as
        /// MSG_OID.
        /// </summary>
        private List<Player.Basic.BasicData.MsgInfo> _guildChatList = new List<Player.Basic.BasicData.MsgInfo>();
        /// <summary>
        /// Pool of guild row objects, mixing chat and replay rows; GetChashedComponent picks
        /// entries by component type.
        /// </summary>
        private List<GameObject> _guildChatListComponentGo = new List<GameObject>();
        /// <summary>
        /// Id of the newest guild message seen, mirrored in PlayerPrefs under MSG_OID so a news
        /// check can still be made after a restart.
        /// </summary>
        private string _msg_oid;

        //차단 유저 목록
        public GameObject globalChatBlockUserComponent;
        public UITable globalChatBlockUserListTable;

        /// <summary>
        /// Blocked users keyed by uid, so each uid is present at most once.
        /// </summary>
        private Dictionary<long, ChattingUserInfo> _blockUserDic = new Dictionary<long, ChattingUserInfo>();
        /// <summary>
        /// Pool of rows in the block list; RemoveBanList also destroys entries from it.
        /// </summary>
        private List<GameObject> _blockUserListComponentGo = new List<GameObject>();

        /// <summary>
        /// User details attached to a chat message or a block-list entry; uid is the key used for
        /// blocking.
        /// </summary>
        public class ChattingUserInfo
        {
            public long uid = 0;
            public int level;
            public string guild_symbol;
            public string guild_name;
            public long guild_uid;
            public string nickname;
        }

        /// <summary>
        /// One local or global chat line. Entries with isChangeChannel set are made on the client
        /// by OnChangeLocalChannel or OnChangeGlobalChannel to announce a channel switch, using the
        /// current server timestamp as both id and created_ts.
        /// </summary>
        public class ChattingUserMsg
        {
            public string id;
            public long created_ts;
            public string country;
            public string message;
            public string channel;
            public ChattingUserInfo userInfo = new ChattingUserInfo();
            public bool isChangeChannel;
        }

        /// <summary>
        /// One-shot callback run after DidOnRequestReadSelect has stored fresh guild data;
        /// OnClickGuildChatButton sets it to RefreshGuildChatList so the chat list is fetched with
        /// up-to-date guild fields.
        /// </summary>
        private event Action _refreshMyGuildDataHandler = null;

        
        /// <summary>
        /// Runs every frame: re-enables each send button once globalChatMsgSendCoolTime has passed
        /// since its last send or fetch, polls the visible local or global tab every
        /// globalChatMsgGetIntervalTime, and refreshes the guild tab once the caching window after
        /// the last guild load has passed.
        /// </summary>
        protected override void Update()
        {
            // The isEnabled check keeps this from assigning the button again on every frame once
            // it is back on.
            if (_localChatLastTime > 0 && !localMsgSendButton.isEnabled &&
                JWWW.instance.serverTimestamp.GetDuration(_localChatLastTime) >= ConfigDataTable.instance.globalChatMsgSendCoolTime)
            {
                localMsgSendButton.isEnabled = true;
            }

            if (_globalChatLastTime > 0 && !globalMsgSendButton.isEnabled &&
                JWWW.instance.serverTimestamp.GetDuration(_globalChatLastTime) >= ConfigDataTable.instance.globalChatMsgSendCoolTime)
            {
                globalMsgSendButton.isEnabled = true;
            }

            // Zeroing the timestamp before the request keeps the following frames from sending
            // duplicate polls; DidGetLocalChatMsg restores it, which restarts the interval. With
            // an interval of 5, the next poll comes 5 after the previous reply, not after the
            // previous request.
            if (localChatGo.activeSelf && _localChatLastTime > 0 &&
                JWWW.instance.serverTimestamp.GetDuration(_localChatLastTime) >= ConfigDataTable.instance.globalChatMsgGetIntervalTime)
            {
                _localChatLastTime = 0;
                RefreshLocalChatList();
            }

            // Same poll step for the global tab, paused by the zeroed timestamp until
            // DidGetGlobalChatMsg sets it again.
            if (globalChatGo.activeSelf && _globalChatLastTime > 0 &&
                JWWW.instance.serverTimestamp.GetDuration(_globalChatLastTime) >= ConfigDataTable.instance.globalChatMsgGetIntervalTime)
            {
                _globalChatLastTime = 0;
                RefreshGlobalChatList();
            }

            // Holds once the current time passes the last guild load time plus
            // chatListCachingTime, and stays true on later frames; the _isRefreshingChat guard and
            // the new load time set by each reply keep this from sending repeated requests.
            if (guildChatGo.activeSelf && Main.instance.myPlayerDataManager.playerData.basicData.chatListConnectedTime > 0 &&
                JWWW.instance.serverTimestamp.GetDuration(Main.instance.myPlayerDataManager.playerData.basicData.chatListConnectedTime + ConfigDataTable.instance.chatListCachingTime) > 0)
            {
                RefreshGuildChatList();
            }
        }

        // 초기설정
        public override void Init(object windowInitArg)
        {
            base.Init(windowInitArg);

            // Checks the toggle of whichever panel is already active, falling back to local when
            // none is, so a reopened window comes back on its previous tab.
            if (localChatGo.activeSelf)
            {
                localChatCheckBtn.isChecked = true;
                globalChatCheckBtn.isChecked = false;
                guildChatCheckBtn.isChecked = false;
                banListCheckBtn.isChecked = false;
            }
            else if (globalChatGo.activeSelf)
            {
                localChatCheckBtn.isChecked = false;
                globalChatCheckBtn.isChecked = true;
                guildChatCheckBtn.isChecked = false;
                banListCheckBtn.isChecked = false;
            }
            else if (guildChatGo.activeSelf)
            {
                localChatCheckBtn.isChecked = false;
                globalChatCheckBtn.isChecked = false;
                guildChatCheckBtn.isChecked = true;
                banListCheckBtn.isChecked = false;
            }
            else if (banListGo.activeSelf)
            {
                localChatCheckBtn.isChecked = false;
                globalChatCheckBtn.isChecked = false;
                guildChatCheckBtn.isChecked = false;
                banListCheckBtn.isChecked = true;
            }
            else 
            {
                //초기화면을 로컬로 배치
                localChatCheckBtn.isChecked = true;
                globalChatCheckBtn.isChecked = false;
                guildChatCheckBtn.isChecked = false;
                banListCheckBtn.isChecked = false;
            }

            if (guildChatCheckBtn.isChecked)
            {
                // With a guild load time of 0 the panel is hidden, so OnClickGuildChatButton gets
                // past its already-active check and runs its full setup. The local and global
                // handlers return early on an active panel, so a reopened local or global tab is
                // not set up again here and relies on the polling in Update.
                if (Main.instance.myPlayerDataManager.playerData.basicData.chatListConnectedTime == 0)
                {
                    guildChatGo.SetActive(false);
                }
                OnClickGuildChatButton();
            }
            else if (localChatCheckBtn.isChecked)
            {
                OnClickLocalChatButton();
            }
            else if (globalChatCheckBtn.isChecked)
            {
                OnClickGlobalChatButton();
            }

            // Limits typed length in both chat inputs to globalChatMsgMaxLength.
            localUIInput.maxChars = ConfigDataTable.instance.globalChatMsgMaxLength;
            globalUIInput.maxChars = ConfigDataTable.instance.globalChatMsgMaxLength;

            //글로벌 채팅 차단 리스트를 받는다.
            RenriVo.Manager.NetworkManager.instance.RequestGetGlobalChattingBanList(ResponseGlobalChattingBanList);
        }

        /// <summary>
        /// Merges the server's block list into _blockUserDic, skipping uids already present so
        /// earlier entries are kept and no duplicate key is added; a null reply leaves the
        /// dictionary unchanged.
        /// </summary>
        void ResponseGlobalChattingBanList(object obj)
        {
            if (obj != null)
            {
                List<ChattingUserInfo> resultList = obj as List<ChattingUserInfo>;

                for (int i = 0; i < resultList.Count; i++)
                {
                    if (!_blockUserDic.ContainsKey(resultList[i].uid))
                        _blockUserDic.Add(resultList[i].uid, resultList[i]);
                }
            }
        }
        public override void Close()
        {
            // Clearing the flag after the base close lets the push countdown coroutine leave its
            // loop at its next tick.
            base.Close();

            _isStartCoroutine = false;
        }

        #region 채팅창 
        [Beebyte.Obfuscator.SkipRenameAttribute]
		void OnClickCloseButton()
        {
            WindowManager.instance.PopWindow(null);
        }
        
        /// <summary>
        /// Writes the placeholder into the input label and remembers it as _defaultInputText, so
        /// sending right after a reset is rejected as an empty message.
        /// </summary>
        void ResetInputMsgLabel(UILabel messageLabel, string msg)
        {
            messageLabel.text = msg;
            _defaultInputText = messageLabel.text;
        }
        #endregion //메인

        #region 로컬 채팅
        [Beebyte.Obfuscator.SkipRenameAttribute]
		void OnChangeLocalChannel()
        {
            // Strips '|' from the label, then removes every non-digit; the input is valid only
            // when nothing more was removed. For example "12" gives "12" and passes, while "1a2"
            // gives "12", the lengths 3 and 2 differ, and it is rejected.
            var temporaryLabelText = localChannelLabel.text.Replace("|", string.Empty);
            var pureNumberStr = Regex.Replace(temporaryLabelText, @"\D", string.Empty);

            if (pureNumberStr.Length == 0 || temporaryLabelText.Length != pureNumberStr.Length)
            {
                // On bad input the label is put back to the current channel one frame later
                // through ResetLocalChannelLabel.
                NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.GlobalChattingWindow_EnterChannelError), 5);
                StartCoroutine(ResetLocalChannelLabel());
                return;
            }

            // Entering the current channel again does nothing, so no second announcement row is
            // added.
            if (pureNumberStr != _currentLocalChannel.ToString())
            {
                var intNumber = System.Convert.ToInt32(pureNumberStr);
                // Inputs such as "0" or "00" pass the digit check but convert to 0 and are
                // rejected here.
                if (intNumber <= 0)
                {
                    NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.GlobalChattingWindow_EnterChannelError), 5);
                    StartCoroutine(ResetLocalChannelLabel());
                    return;
                }
                _currentLocalChannel = intNumber;
                localChannelLabel.text = _currentLocalChannel.ToString();

                // Adds a client-made announcement row keyed by the current server timestamp, so
                // the switch appears among the server's messages in time order.
                ChattingUserMsg newChatMsg = new ChattingUserMsg();
                newChatMsg.id = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp().ToString();
                newChatMsg.created_ts = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();
                newChatMsg.message = string.Format(LocalizationTable.instance.GetString(LocalizationType.GlobalChattingWindow_EnterChannel), _currentLocalChannel);
                newChatMsg.isChangeChannel = true;

                _localChattingMsgDic.Add(newChatMsg.id, newChatMsg);

                SortChattingMsgDic(ref _localChattingMsgList, ref _localChattingMsgDic);
                CreateLocalChatList();

                // Setting the fetch timestamp to now makes later polls ask only for messages sent
                // after the switch; messages from the old channel stay in the dictionary until the
                // 30-entry trim drops them.
                _localChatLastTime = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();
                _localChatLastgetTS = _localChatLastTime;
            }
        }

        /// <summary>
        /// Waits one frame before writing the channel number back into the label.
        /// </summary>
        IEnumerator ResetLocalChannelLabel()
        {
            yield return null;
            localChannelLabel.text = _currentLocalChannel.ToString();
        }

        [Beebyte.Obfuscator.SkipRenameAttribute]
		public void OnClickLocalMsgSendButton()
        {
            // Rejects blank input and the unchanged placeholder text with a system message.
            if (string.IsNullOrEmpty(InputLocalMessageLabel.text.Trim()) || string.Equals(InputLocalMessageLabel.text, _defaultInputText))
            {
                NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.GlobalChattingWindow_MessageLocal), 5);
                return;
            }

            var msg = InputLocalMessageLabel.text;
            // Banned words are filtered and line breaks turned into spaces, so the message is sent
            // as a single line.
            msg = BanWordsTable.instance.FilterBanMsg(msg);
            msg = msg.Replace("\n", " ");

            // Starts the send cooldown; Update re-enables the button after
            // globalChatMsgSendCoolTime. The same timestamp also postpones the next poll.
            _localChatLastTime = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();
            localMsgSendButton.isEnabled = false;

            // Sends with the last fetch timestamp so the reply can carry messages since then; the
            // callback receives the server's new timestamp.
            NetworkManager.instance.RequestSendLocalChattingMsg(_currentLocalChannel, _localChatLastgetTS, msg, DidOnClickLocalMsgSendButton);
        }

        /// <summary>
        /// Merges the reply, stores the new fetch timestamp, and puts the placeholder back into the
        /// input.
        /// </summary>
        void DidOnClickLocalMsgSendButton(object objData, long lastgetTS)
        {
            bool isRefresh = ParseLocalChatMsg(objData);
            _localChatLastgetTS = lastgetTS;

            ResetInputMsgLabel(InputLocalMessageLabel, LocalizationTable.instance.GetString(LocalizationType.GlobalChattingWindow_MessageLocal));

            if (isRefresh)
            {
                CreateLocalChatList();

                // Drag amount (0, 0) moves the scroll panel to its start, where the newest rows
                // sit because the list is sorted newest first.
                var draggablePanel = localChatListTable.transform.parent.GetComponent<UIDraggablePanel>();
                if (draggablePanel != null)
                {
                    draggablePanel.SetDragAmount(0, 0, false);
                }
            }
        }

        /// <summary>
        /// Adds each received message whose id is not yet known. Returns false when nothing new was
        /// added, so callers skip the redraw; returns true after re-sorting, and also when objData
        /// is null.
        /// </summary>
        bool ParseLocalChatMsg(object objData)
        {
            if (objData != null)
            {
                var resultDic = objData as Dictionary<string, ChattingUserMsg>;
                var oldCount = _localChattingMsgDic.Count;

                foreach (var data in resultDic)
                {
                    if (!_localChattingMsgDic.ContainsKey(data.Key))
                        _localChattingMsgDic.Add(data.Key, data.Value);
                }

                if (oldCount == _localChattingMsgDic.Count)
                {
                    return false;
                }

                SortChattingMsgDic(ref _localChattingMsgList, ref _localChattingMsgDic);
            }

            return true;
        }

        /// <summary>
        /// Rebuilds the list from the dictionary, sorts it by created_ts descending, keeps at most
        /// the first 30 and rebuilds the dictionary from those, so both hold the same newest
        /// messages. For example 35 entries leave the 30 newest and drop the 5 oldest from both.
        /// The parameters are ref because the list is replaced by a new object.
        /// </summary>
        void SortChattingMsgDic(ref List<ChattingUserMsg> _chattingMsgList, ref Dictionary<string, ChattingUserMsg> _chattingMsgDic)
        {
            _chattingMsgList = _chattingMsgDic.Values.ToList();
            if (_chattingMsgList.Count > 0)
            {
                _chattingMsgList.Sort(delegate(ChattingUserMsg cmp1, ChattingUserMsg cmp2)
                    { return cmp2.created_ts.CompareTo(cmp1.created_ts); });

                // Clamp caps the count at 30 and never exceeds the list length, so GetRange(0,
                // count) stays in bounds.
                var count = Mathf.Clamp(_chattingMsgList.Count, 0, 30);
                _chattingMsgList = _chattingMsgList.GetRange(0, count);

                //짤린 Dic을 다시 만들어 준다
                _chattingMsgDic.Clear();
                for (int i = 0; i < _chattingMsgList.Count; i++)
                {
                    if (!_chattingMsgDic.ContainsKey(_chattingMsgList[i].id))
                        _chattingMsgDic.Add(_chattingMsgList[i].id, _chattingMsgList[i]);
                }
            }
        }

        /// <summary>
        /// Asks for messages in the player's country and current local channel since
        /// _localChatLastgetTS; DidGetLocalChatMsg handles the reply.
        /// </summary>
        void RefreshLocalChatList()
        {
            NetworkManager.instance.RequestLocalChattingList(Main.instance.myPlayerDataManager.playerData.basicData.countryCode, _currentLocalChannel, _localChatLastgetTS, DidGetLocalChatMsg, false);
        }

        /// <summary>
        /// Stores the new fetch timestamp and restarts the poll interval even when nothing new
        /// arrived; redraws only when new messages were merged.
        /// </summary>
        void DidGetLocalChatMsg(object objData, long lastgetTS)
        {
            bool isRefresh = ParseLocalChatMsg(objData);
            _localChatLastgetTS = lastgetTS;
            _localChatLastTime = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();

            if (isRefresh)
                CreateLocalChatList();
        }


        /// <summary>
        /// Shows the local panel and hides the others; a click on the already active tab does
        /// nothing.
        /// </summary>
        [Beebyte.Obfuscator.SkipRenameAttribute]
		public void OnClickLocalChatButton()
        {
            if (localChatGo.activeSelf)
            {
                return;
            }

            localChatGo.SetActive(true);
            globalChatGo.SetActive(false);
            guildChatGo.SetActive(false);
            banListGo.SetActive(false);

            helpButton.SetActive(true);
            DeactivateWindowHelp();

            ResetInputMsgLabel(InputLocalMessageLabel, LocalizationTable.instance.GetString(LocalizationType.GlobalChattingWindow_MessageLocal));

            // Restarts the poll interval from now.
            _localChatLastTime = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();

            //있던 데이터에서 새로 고침을 해준다
            if (_localChattingMsgDic.Count == 0)
            {
                // With no messages yet, the channel in the label is entered as a switch, which
                // adds the announcement row and sets the fetch start to now; otherwise only
                // messages since the last fetch are requested.
                _localChatLastgetTS = _localChatLastTime;
                OnChangeLocalChannel();
            }
            else
            {
                RefreshLocalChatList();
            }
        }

        /// <summary>
        /// Draws one row per sorted message, reusing pooled rows before instantiating new ones.
        /// Each row is parented to the table with zero position and unit scale and named by its
        /// index; afterwards the pool holds exactly the rows just drawn. An empty dictionary leaves
        /// the table as it is.
        /// </summary>
        public void CreateLocalChatList()
        {
            if (_localChattingMsgDic == null || _localChattingMsgDic.Count == 0)
            {
                return;
            }

            var instanceObjectList = new List<GameObject>();

            for (int i = 0; i < _localChattingMsgList.Count; i++)
            {
                GameObject component = null;
                GlobalChattingComponent currentComponent = null;				
                currentComponent = GetChashedComponent<GlobalChattingComponent>(ChattingTabType.LOCAL);
                if (currentComponent == null)
                {
                    component = Instantiate(globalChatComponent) as GameObject;
                    currentComponent = component.GetComponent<GlobalChattingComponent>();
                }
                
                currentComponent.Init(_localChattingMsgList[i]);

                currentComponent.transform.parent = localChatListTable.transform;
                currentComponent.transform.localPosition = Vector3.zero;
                currentComponent.transform.localScale = Vector3.one;
                currentComponent.name = string.Format("{0}_LocalChatListComponent", i);

                instanceObjectList.Add(currentComponent.gameObject);
            }
            
            //활성화 된 컴포넌트 리셋
            _localChatListComponentGo.Clear();

            for (int i = 0; i < instanceObjectList.Count; ++i)
                _localChatListComponentGo.Add(instanceObjectList[i]);

            // repositionNow makes the UITable lay out its children again on its next update.
            localChatListTable.repositionNow = true;
            localChatListTable.transform.localPosition = new Vector3(localChatListTable.transform.localPosition.x, localChatListTable.transform.localPosition.y, localChatListTable.transform.localPosition.z); ;
        }

        #endregion //로컬 채팅


        #region 글로벌 채팅
        /// <summary>
        /// Same validation and switch steps as OnChangeLocalChannel, applied to the global channel
        /// label and the global message store.
        /// </summary>
        [Beebyte.Obfuscator.SkipRenameAttribute]
		void OnChangeGlobalChannel()
        {
            var temporaryLabelText = globalChannelLabel.text.Replace("|", string.Empty);
            var pureNumberStr = Regex.Replace(temporaryLabelText, @"\D", string.Empty);


            if (pureNumberStr.Length == 0 || temporaryLabelText.Length != pureNumberStr.Length)
            {
                NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.GlobalChattingWindow_EnterChannelError), 5);
                StartCoroutine(ResetGlobalChannelLabel());
                return;
            }

            if (pureNumberStr != _currentGlobalChannel.ToString())
            {
                var intNumber = System.Convert.ToInt32(pureNumberStr);
                if (intNumber <= 0)
                {
                    NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.GlobalChattingWindow_EnterChannelError), 5);
                    StartCoroutine(ResetGlobalChannelLabel());
                    return;
                }
                _currentGlobalChannel = intNumber;
                globalChannelLabel.text = _currentGlobalChannel.ToString();

                ChattingUserMsg newChatMsg = new ChattingUserMsg();
                newChatMsg.id = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp().ToString();
                newChatMsg.created_ts = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();
                newChatMsg.message = string.Format(
                    LocalizationTable.instance.GetString(LocalizationType.GlobalChattingWindow_EnterChannel),
                    _currentGlobalChannel);
                newChatMsg.isChangeChannel = true;

                _globalChattingMsgDic.Add(newChatMsg.id, newChatMsg);

                SortChattingMsgDic(ref _globalChattingMsgList, ref _globalChattingMsgDic);
                CreateGlobalChatList();

                _globalChatLastTime = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();
                _globalChatLastgetTS = _globalChatLastTime;
            }
        }

        /// <summary>
        /// Waits one frame before writing the global channel number back into its label.
        /// </summary>
        IEnumerator ResetGlobalChannelLabel()
        {
            yield return null;
            globalChannelLabel.text = _currentGlobalChannel.ToString();
        }

        /// <summary>
        /// Same checks, filtering and cooldown as the local send; empty input shows the same
        /// placeholder message as the local tab.
        /// </summary>
        [Beebyte.Obfuscator.SkipRenameAttribute]
		public void OnClickGlobalMsgSendButton()
        {
            if (string.IsNullOrEmpty(InputGlobalMessageLabel.text.Trim()) ||
                string.Equals(InputGlobalMessageLabel.text, _defaultInputText))
            {
                NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.GlobalChattingWindow_MessageLocal), 5);
                return;
            }

            var msg = InputGlobalMessageLabel.text;
            msg = BanWordsTable.instance.FilterBanMsg(msg); // 관리자 설정 금지 단어 필터링 처리
            msg = msg.Replace("\n", " ");

            _globalChatLastTime = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();
            globalMsgSendButton.isEnabled = false;

            NetworkManager.instance.RequestSendGlobalChattingMsg(_currentGlobalChannel, _globalChatLastgetTS, msg, DidOnClickGlobalMsgSendButton);
        }

        /// <summary>
        /// Mirrors DidOnClickLocalMsgSendButton for the global tab, scrolling back to the newest
        /// messages after a redraw.
        /// </summary>
        void DidOnClickGlobalMsgSendButton(object objData, long lastgetTS)
        {
            bool isRefresh = ParseGlobalChatMsg(objData);
            _globalChatLastgetTS = lastgetTS;

            ResetInputMsgLabel(InputGlobalMessageLabel, LocalizationTable.instance.GetString(LocalizationType.GlobalChattingWindow_MessageLocal));

            if (isRefresh)
            {
                CreateGlobalChatList();

                var draggablePanel = globalChatListTable.transform.parent.GetComponent<UIDraggablePanel>();
                if (draggablePanel != null)
                {
                    draggablePanel.SetDragAmount(0, 0, false);
                }
            }
        }

        /// <summary>
        /// Same row drawing as CreateLocalChatList, using the global list, pool and table.
        /// </summary>
        public void CreateGlobalChatList()
        {
            if (_globalChattingMsgDic == null || _globalChattingMsgDic.Count == 0)
            {
                return;
            }

            var instanceObjectList = new List<GameObject>();

            for (int i = 0; i < _globalChattingMsgList.Count; i++)
            {
                GameObject component = null;
                GlobalChattingComponent currentComponent = null;
                currentComponent = GetChashedComponent<GlobalChattingComponent>(ChattingTabType.GLOBAL);
                if (currentComponent == null)
                {
                    component = Instantiate(globalChatComponent) as GameObject;
                    currentComponent = component.GetComponent<GlobalChattingComponent>();
                }
                
                currentComponent.Init(_globalChattingMsgList[i]);

                currentComponent.transform.parent = globalChatListTable.transform;
                currentComponent.transform.localPosition = Vector3.zero;
                currentComponent.transform.localScale = Vector3.one;
                currentComponent.name = string.Format("{0}_globalChatListComponent", i);

                instanceObjectList.Add(currentComponent.gameObject);
            }

            //활성화 된 컴포넌트 리셋
            _globalChatListComponentGo.Clear();

            for (int i = 0; i < instanceObjectList.Count; ++i)
                _globalChatListComponentGo.Add(instanceObjectList[i]);

            globalChatListTable.repositionNow = true;
            globalChatListTable.transform.localPosition = new Vector3(globalChatListTable.transform.localPosition.x, globalChatListTable.transform.localPosition.y, globalChatListTable.transform.localPosition.z); ;
        }

        /// <summary>
        /// Same merge rule as ParseLocalChatMsg for the global store: false when no new id arrived,
        /// true otherwise, including for null data.
        /// </summary>
        bool ParseGlobalChatMsg(object objData)
        {
            if (objData != null && objData != null)
            {
                var resultDic = objData as Dictionary<string, ChattingUserMsg>;
                var oldCount = _globalChattingMsgDic.Count;

                foreach (var data in resultDic)
                {
                    if (!_globalChattingMsgDic.ContainsKey(data.Key))
                        _globalChattingMsgDic.Add(data.Key, data.Value);
                }

                if (oldCount == _globalChattingMsgDic.Count)
                {
                    return false;
                }

                SortChattingMsgDic(ref _globalChattingMsgList, ref _globalChattingMsgDic);
            }

            return true;
        }

        /// <summary>
        /// Requests global messages for the player's country and current global channel since
        /// _globalChatLastgetTS.
        /// </summary>
        void RefreshGlobalChatList()
        {
            NetworkManager.instance.RequestGlobalChattingList(Main.instance.myPlayerDataManager.playerData.basicData.countryCode, _currentGlobalChannel, _globalChatLastgetTS, DidGetGlobalChatMsg, false);
        }

        /// <summary>
        /// Stores the new fetch timestamp and restarts the global poll interval; redraws only if
        /// new messages arrived.
        /// </summary>
        void DidGetGlobalChatMsg(object objData, long lastgetTS)
        {
            var isRefresh = ParseGlobalChatMsg(objData);
            _globalChatLastgetTS = lastgetTS;
            _globalChatLastTime = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();

            if (isRefresh)
                CreateGlobalChatList();
        }

        /// <summary>
        /// Mirrors OnClickLocalChatButton for the global tab.
        /// </summary>
        [Beebyte.Obfuscator.SkipRenameAttribute]
		public void OnClickGlobalChatButton()
        {
            if (globalChatGo.activeSelf)
            {
                return;
            }

            localChatGo.SetActive(false);
            globalChatGo.SetActive(true);
            guildChatGo.SetActive(false);
            banListGo.SetActive(false);

            helpButton.SetActive(true);
            DeactivateWindowHelp();

            ResetInputMsgLabel(InputGlobalMessageLabel, LocalizationTable.instance.GetString(LocalizationType.GlobalChattingWindow_MessageLocal));

            _globalChatLastTime = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();

            //있던 데이터에서 새로 고침을 해준다
            if (_globalChattingMsgDic.Count == 0)
            {
                // The first visit enters the labelled global channel; later visits only fetch what
                // is new.
                _globalChatLastgetTS = _globalChatLastTime;
                OnChangeGlobalChannel();
            }
            else
            {
                RefreshGlobalChatList();
            }
        }
        #endregion //글로벌 채팅

        #region 길드 채팅
        /// <summary>
        /// Without a guild uid or a cached guild hall, shows a message and hides every panel and
        /// the help button, leaving no tab visible.
        /// </summary>
        [Beebyte.Obfuscator.SkipRenameAttribute]
		public void OnClickGuildChatButton()
        {
            if (Main.instance.myPlayerDataManager.playerData.basicData.guildUid <= 0 ||
                Main.instance.myPlayerDataManager.playerData.bgData.cachedGuildHall == null)
            {
                NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.DontaionSystemMessage_NotAddedGuild), 5);

                localChatGo.SetActive(false);
                globalChatGo.SetActive(false);
                guildChatGo.SetActive(false);
                banListGo.SetActive(false);

                helpButton.SetActive(false);
                return;
            }

            // The countdown starts before the already-active check, so a click on the visible
            // guild tab can restart it after it has stopped.
            if (!_isStartCoroutine)
            {
                StartCoroutine(UpdateRemainingPushButton());
            }

            if (guildChatGo.activeSelf)
            {
                return;
            }

            localChatGo.SetActive(false);
            globalChatGo.SetActive(false);
            guildChatGo.SetActive(true);
            banListGo.SetActive(false);

            helpButton.SetActive(false);
            DeactivateWindowHelp();

            ResetInputMsgLabel(InputGuildMessageLabel, LocalizationTable.instance.GetString(LocalizationType.GuildJoinUserWindow_MessageGuide));
            // Shows the server's current notice when it differs from the locally saved one.
            ChackNotifyMsg(Main.instance.guildDataManager.notifyOid);

            // The chat list is refreshed only after DidOnRequestReadSelect has stored fresh guild
            // data, through the one-shot handler.
            _refreshMyGuildDataHandler = RefreshGuildChatList;
            RefreshMyGuildData();
        }

        public void RefreshMyGuildData()
        {
            NetworkManager.instance.RequestReadSelect(DidOnRequestReadSelect);
        }

        /// <summary>
        /// Copies each guild field present in basicData into the player data, leaving absent ones
        /// unchanged, then runs and clears the pending handler. On a server error it returns before
        /// both, so the handler stays set for the next successful reply.
        /// </summary>
        public void DidOnRequestReadSelect(ServerErrorType errorType, Dictionary<string, object> dic)
        {
            if (errorType != ServerErrorType.NONE)
                return;

            var data = dic.GetObject("basicData") as Dictionary<string, object>;
            if (data != null)
            {
                if (data.ContainsKey("guildUid"))
                    Main.instance.myPlayerDataManager.playerData.basicData.guildUid = data.GetLong("guildUid");
                if (data.ContainsKey("isMaster"))
                    Main.instance.myPlayerDataManager.playerData.basicData.isMaster = data.GetBool("isMaster");
                if (data.ContainsKey("GUILD_ROLE"))
                    Main.instance.myPlayerDataManager.playerData.basicData.guildRole = data.GetString("GUILD_ROLE");
                if (data.ContainsKey("GUILD_NAME"))
                    Main.instance.myPlayerDataManager.playerData.basicData.guildName = data.GetString("GUILD_NAME");
                if (data.ContainsKey("GUILD_SYMBOL"))
                    Main.instance.myPlayerDataManager.playerData.basicData.guildSymbol = data.GetString("GUILD_SYMBOL");
            }

            if (_refreshMyGuildDataHandler != null)
            {
                _refreshMyGuildDataHandler();
                _refreshMyGuildDataHandler = null;
            }
        }

        // 남은 시간 업데이트
        private IEnumerator UpdateRemainingPushButton()
        {
            // Only guild masters see the push button; for others the flag is cleared at once and
            // the loop below never runs.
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
                // The label first changes one second after the start, so it keeps its previous
                // text until then.
                yield return new WaitForSeconds(1.0f); // 1초에 한번씩 갱신

                var remaining = JWWW.instance.serverTimestamp.GetRemainingTime(Main.instance.guildDataManager.pushNotifyCoolTime);
                if (remaining > 0)
                {
                    pushNotifyLabel.text = JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(remaining);
                }
                else
                {
                    // Once the cooldown has run out the loop ends and the button shows its push
                    // text again.
                    _isStartCoroutine = false;
                    pushNotifyLabel.text = LocalizationTable.instance.GetString(LocalizationType.GuildNotification_Push);
                }
            }
        }

        //새로운 채팅 갱신
        public void RefreshGuildChatList()
        {
            // Returns while a guild request is pending, so frame-by-frame calls from Update send
            // nothing extra.
            if (_isRefreshingChat)
            {
                return;
            }

            // A load time of 0 means no list is cached, so the full list is requested.
            if (Main.instance.myPlayerDataManager.playerData.basicData.chatListConnectedTime == 0)
            {
                _isRefreshingChat = true;
                NetworkManager.instance.RequestGuildChatList(Main.instance.myPlayerDataManager.playerData.basicData.guildUid, DidOnChatList);
            }
            else
            {
                var duration = JWWW.instance.serverTimestamp.GetDuration(
                    Main.instance.myPlayerDataManager.playerData.basicData.chatListConnectedTime);
                // Within the caching window no request is made; past it, a news check is preferred
                // over a full reload.
                if (duration > ConfigDataTable.instance.chatListCachingTime)
                {
                    _isRefreshingChat = true;

                    if (string.IsNullOrEmpty(_msg_oid)) //서버에서 내려오는 타임스탬프 캐싱처리를 해주고 있어서 로그아웃 후 재접속시 해당 데이터가 날아가는 오류가 있어서 넣은 처리
                    {
                        // Falls back to the id saved in PlayerPrefs when the in-memory one is
                        // empty, for example after a restart.
                        _msg_oid = PlayerPrefs.GetString("MSG_OID");
                    }

                    // Without a known message id the full list is requested instead.
                    if (!string.IsNullOrEmpty(_msg_oid))
                    {
                        // The news check sends the newest known message id and the guild uid;
                        // DidGetChatNews decides from its reply whether a full reload is needed.
                        Dictionary<string, object> param = new Dictionary<string, object>();
                        param.Add("msg_oid", _msg_oid);
                        param.Add("guild_uid", Main.instance.myPlayerDataManager.playerData.basicData.guildUid);
                        NetworkManager.instance.RequestChatNews(param, DidGetChatNews);
                    }
                    else
                    {
                        NetworkManager.instance.RequestGuildChatList(Main.instance.myPlayerDataManager.playerData.basicData.guildUid, DidOnChatList);
                    }
                }
            }

            _lastRefreshChatTime = JWWW.instance.serverTimestamp.GetCurrerntTimestamp();
        }


        //길드 채팅 리스트 요청
        void DidOnChatList(ServerErrorType errorType, object data)
        {
            // Clears the pending flag first, so an error reply still allows the next refresh.
            _isRefreshingChat = false;
            if (errorType != ServerErrorType.NONE)
            {
                // A GuildNotInMember error means the player is no longer in the guild, and
                // BanGuildUser clears the local guild state.
                if (errorType == ServerErrorType.GuildNotInMember)
                {
                    BanGuildUser();
                }
                else
                {
                    NetworkManager.instance.ShowSystemMessageServerError(errorType);
                }
                return;
            }

            _guildChatList = data as List<Player.Basic.BasicData.MsgInfo>;

            // The delegate's parameters are named in reverse, so the comparison is descending by
            // createdTime: newest first. For times 10 and 20, the message at 20 ends up at index
            // 0.
            _guildChatList.Sort(delegate(Player.Basic.BasicData.MsgInfo cmp2, Player.Basic.BasicData.MsgInfo cmp1)
                { return cmp1.createdTime.CompareTo(cmp2.createdTime); });

            if (_guildChatList.Count > 0)
            {
                // The newest message id is saved for later news checks, and the build HUD's
                // new-message count is set to 0.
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
                // An empty list clears both the saved message id and the notice id, so the next
                // refresh past the caching window requests the full list again.
                PlayerPrefs.SetString("MSG_OID", string.Empty);
                _msg_oid = string.Empty;

                Main.instance.guildDataManager.SetNotifyOid(string.Empty, true);
                PlayerPrefs.Save();
            }

            // Marks the list as loaded now, which starts a new caching window for Update and
            // RefreshGuildChatList.
            Main.instance.myPlayerDataManager.playerData.basicData.SetChatConnectedTime(
                JWWW.instance.serverTimestamp.GetCurrentServerTimestamp());

            CreateChatList();
        }

        //길드 채팅을 스크롤 리스트에 추가 한다
        void CreateChatList()
        {
            // Redraws the notice first, then one row per guild message in newest-first order,
            // taking rows from the guild pool before instantiating prefabs. With no messages it
            // shows the empty label and clears the pool without touching existing rows.
            CreateNotifyMessage();

            if (_guildChatList.Count == 0)
            {
                nothingLabel.SetActive(true);
                _guildChatListComponentGo.Clear();
                return;
            }
            nothingLabel.SetActive(false);

            // Only the first CHAT message written by the player is considered for the notice
            // button, and only when the player is master.
            var firstNotify = true;

            for (int i = 0; i < _guildChatList.Count; i++)
            {
                GameObject component = null;

                // Chat and guild event types use the chat row prefab; HISTORY uses the same prefab
                // without the notice button; BATTLELOG uses the replay prefab; HERO messages get
                // no row.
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
                        ChatListComponent chatComponent = null;
                        chatComponent = GetChashedComponent<ChatListComponent>(ChattingTabType.GUILD);
                        if (chatComponent == null)
                        {
                            component = Instantiate(guildChatListComponent) as GameObject;
                            chatComponent = component.GetComponent<ChatListComponent>();
                        }
                        chatComponent.Init(_guildChatList[i], CreateNotifyMessage);

                        chatComponent.transform.parent = guildChatListTable.transform;
                        chatComponent.transform.localPosition = Vector3.zero;
                        chatComponent.transform.localScale = Vector3.one;
                        // Names are the index padded to two digits, for example 7 becomes "07", so
                        // name order matches list order for indices 0 to 99 when the table sorts
                        // by name.
                        chatComponent.name = string.Format("{0:D2}", i);

                        chatComponent.notifyButtonGo.SetActive(false);
                        if (_guildChatList[i].type == GuildMsgType.CHAT && firstNotify &&
                            _guildChatList[i].userInfo.uid == Main.instance.myPlayerDataManager.playerData.userId &&
                            Main.instance.myPlayerDataManager.playerData.basicData.isMaster)
                        {
                            firstNotify = false;
                            // The button is shown unless that message is already the current
                            // notice.
                            if (_guildChatList[i].msg_oid != Main.instance.guildDataManager.notifyOid)
                            {
                                chatComponent.notifyButtonGo.SetActive(true);
                            }
                        }
                        break;

                    case GuildMsgType.HISTORY:
                        ChatListComponent historyComponent = null;
                        historyComponent = GetChashedComponent<ChatListComponent>(ChattingTabType.GUILD);
                        if (historyComponent == null)
                        {
                            component = Instantiate(guildChatListComponent) as GameObject;
                            historyComponent = component.GetComponent<ChatListComponent>();
                        }
                        historyComponent.Init(_guildChatList[i], CreateNotifyMessage);

                        historyComponent.transform.parent = guildChatListTable.transform;
                        historyComponent.transform.localPosition = Vector3.zero;
                        historyComponent.transform.localScale = Vector3.one;
                        historyComponent.name = string.Format("{0:D2}", i);

                        historyComponent.notifyButtonGo.SetActive(false);
                        break;

                    case GuildMsgType.BATTLELOG:
                        RenriVo.GUI.Components.Guild.ReplayComponent replayComponent = null;
                        replayComponent = GetChashedComponent<ReplayComponent>(ChattingTabType.GUILD);
                        if (replayComponent == null)
                        {
                            component = Instantiate(guildReplayComponent) as GameObject;
                            replayComponent = component.GetComponent<ReplayComponent>();
                        }
                        // Battle-log entries are cast to ReplayMsgInfo, which the replay row needs
                        // for its data.
                        replayComponent.Init((Player.Basic.BasicData.ReplayMsgInfo)_guildChatList[i]);
                        
                        replayComponent.transform.parent = guildChatListTable.transform;
                        replayComponent.transform.localPosition = Vector3.zero;
                        replayComponent.transform.localScale = Vector3.one;
                        replayComponent.name = string.Format("{0:D2}", i);
                        break;

                    case GuildMsgType.HERO:
                        break;
                }
            }

            //이전에 생성됐던 컴포넌트 비활성화
            for (int i = 0; i < _guildChatListComponentGo.Count; i++)
            {
                // Pool entries still left here were not reused this round, so they are hidden.
                _guildChatListComponentGo[i].SetActive(false);
            }

            //활성화 된 컴포넌트 리셋
            _guildChatListComponentGo.Clear();
            
            // The pool is refilled from all children of the table, including the rows just hidden,
            // so they can be reused on the next redraw.
            for (int i = 0; i < guildChatListTable.transform.childCount; ++i)
                _guildChatListComponentGo.Add(guildChatListTable.transform.GetChild(i).gameObject);

            // With sorted set, the table orders its children by name before laying them out.
            guildChatListTable.sorted = true;
            guildChatListTable.repositionNow = true;
            guildChatListTable.transform.localPosition = new Vector3(guildChatListTable.transform.localPosition.x, guildChatListTable.transform.localPosition.y, guildChatListTable.transform.localPosition.z); ;
        }
        #region 동적 테이블 관련 처리 부분
        /// <summary>
        /// Takes the first live pooled object of the tab that has a T component, activates it and
        /// removes it from the pool so it is not handed out twice; returns null when none fits.
        /// Filtering by type matters for the guild pool, which mixes chat and replay rows.
        /// </summary>
        T GetChashedComponent<T>(ChattingTabType chatType) where T : UnityEngine.Component
        {
            T component = null;
            List<GameObject> currentComponentList = null;
            switch (chatType)
            {
                case ChattingTabType.LOCAL:
                    currentComponentList = _localChatListComponentGo;
                    break;
                case ChattingTabType.GLOBAL:
                    currentComponentList = _globalChatListComponentGo;
                    break;
                case ChattingTabType.GUILD:
                    currentComponentList = _guildChatListComponentGo;
                    break;
                case ChattingTabType.BLOCK:
                    currentComponentList = _blockUserListComponentGo;
                    break;
                default:
                    break;
            }
            
            // Only a tab type outside the four cases leaves the list null.
            if (currentComponentList == null)
            {
                return component;
            }
            for (int i = 0; i < currentComponentList.Count; i++)
            {
                // Destroyed objects compare equal to null in Unity and are skipped.
                if (currentComponentList[i] != null)
                {
                    component = currentComponentList[i].GetComponent<T>();
                    if (component != null)
                    {
                        component.gameObject.SetActive(true);
                        currentComponentList.Remove(component.gameObject);
                        return component;
                    }
                }
            }
            return component;
        }

        #endregion
        /// <summary>
        /// When the server's notice id is non-empty and differs from the one saved under
        /// NOTIFY_OID, stores the new id, redraws the notice and calls OnClickHelpButton unless
        /// currentAnimatorTriggerName is already "on".
        /// </summary>
        void ChackNotifyMsg(string serverNotifyOID)
        {
            var currentNotifyOid = PlayerPrefs.GetString("NOTIFY_OID");
            if (currentNotifyOid != serverNotifyOID &&
                !string.IsNullOrEmpty(serverNotifyOID))
            {
                Main.instance.guildDataManager.SetNotifyOid(serverNotifyOID, true);

                CreateNotifyMessage();

                if (currentAnimatorTriggerName != "on")
                {
                    OnClickHelpButton();
                }
            }
        }

        /// <summary>
        /// Handles the news check: clears the pending flag, marks the list as loaded now, stores
        /// any notice text and checks the notice id. Then, only while the guild tab is visible, it
        /// asks for the full list when new_msg_count is positive or the table has no rows yet.
        /// </summary>
        void DidGetChatNews(ServerErrorType errorType, object data)
        {
            _isRefreshingChat = false;
            if (errorType != ServerErrorType.NONE)
            {
                return;
            }

            // The load time is set before the reply is read, so the caching window restarts even
            // when nothing is new.
            Main.instance.myPlayerDataManager.playerData.basicData.SetChatConnectedTime(
                JWWW.instance.serverTimestamp.GetCurrentServerTimestamp());

            var result = data as Dictionary<string, object>;

            var newMsgCount = result.GetInt("new_msg_count");
            var notifyOid = string.Empty;
            var notifyMessage = string.Empty;

            if (result.ContainsKey("notify_id"))
            {
                notifyOid = result.GetString("notify_id");
            }

            if (result.ContainsKey("notify_message"))
            {
                notifyMessage = result.GetString("notify_message");
                Main.instance.guildDataManager.SetNotifyMessage(notifyMessage);
            }

            ChackNotifyMsg(notifyOid); // 새로운 알림 메시지

            if (guildChatListTable == null)
            {
                return;
            }
            if (!guildChatGo.activeSelf)
            {
                return;
            }

            if (newMsgCount > 0 ||
                (guildChatListTable.transform != null && guildChatListTable.transform.childCount == 0))
            {
                NetworkManager.instance.RequestGuildChatList(
                    Main.instance.myPlayerDataManager.playerData.basicData.guildUid, DidOnChatList);
            }
        }

        // 파괴 길드 원에 대한 처리 부분
        public void BanGuildUser()
        {
            //통신을 하고 리턴값으로 길드에서 밴 처리가 되었으면
            if(Main.instance.myPlayerDataManager.playerData.bgData.cachedGuildHall != null)
            {
                // With a cached guild hall, clears the local guild state: guild UI and war
                // effects, guild uid set to -1, donation data, saved message and notice ids,
                // ranking and guild info cache times, guild war fields and the HUD icon, then
                // deletes the chat rows. The ban message is shown in either case.
                NguiController.instance.RemoveUIGuildInfo();
                NguiController.instance.RemoveGuildWarEffect();
                Main.instance.myPlayerDataManager.playerData.basicData.guildUid = -1;
                Main.instance.myPlayerDataManager.playerData.troopData.ResetDonationData();

                PlayerPrefs.SetString("MSG_OID", string.Empty);
                _msg_oid = string.Empty;
                Main.instance.guildDataManager.SetNotifyOid(string.Empty, true);

                PlayerPrefs.Save();

                var myPlayerInfo = Main.instance.myPlayerDataManager.playerData;
                myPlayerInfo.basicData.ResetUserRankingListConnectedTime();
                myPlayerInfo.basicData.ResetGuildRankingListConnectedTime();
                myPlayerInfo.basicData.ResetGuildInfoTownConnectedTime();
                myPlayerInfo.basicData.ResetGuildInfoConnectedTime();

                Main.instance.guildDataManager.guildWarNextTimestamp = 0;
                Main.instance.guildDataManager.isGuildWarRewardGet = false;
                Main.instance.guildDataManager.guildWarStatus = GuildWarStatus.NONE;
                Main.instance.guildDataManager.guildWarGuildStatus = GuildWarGuildStatus.STANDARD;

                BuildHud buildHud = NguiController.instance.buildHud.GetComponent<BuildHud>();
                if (buildHud != null)
                {
                    buildHud.SetGuildWarIcon();
                }

                Base.RenriVoUtility.DeleteChildObject(guildChatListTable.gameObject,false);
                //MessageBox : 길드에서 추방당했습니다.
            }

            NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.GuildJoinUserWindow_BanUserMessage), 5);
        }

        /// <summary>
        /// Shows the guild notice, or a default text when there is none. The background's y scale
        /// grows with the label: a relativeSize.y of 3 and a maxFontSize of 20 give 200 + 3 × 20 =
        /// 260. The push button is shown only to masters and only when a notice exists.
        /// </summary>
        public void CreateNotifyMessage()
        {
            if (string.IsNullOrEmpty(Main.instance.guildDataManager.notifyMessage))
            {
                notifyLabel.text = LocalizationTable.instance.GetString(LocalizationType.GuildNotification_DefaultValue);
                notifyBackground.transform.localScale = new Vector3(notifyBackground.transform.localScale.x,
                                                                       BACKGROUND_SIZE_Y,
                                                                       notifyBackground.transform.localScale.z);

                pushNotifyButton.gameObject.SetActive(false);
            }
            else
            {
                notifyLabel.text = Main.instance.guildDataManager.notifyMessage;
                notifyBackground.transform.localScale = new Vector3(notifyBackground.transform.localScale.x,
                                                                       BACKGROUND_SIZE_Y + notifyLabel.relativeSize.y * notifyLabel.maxFontSize,
                                                                       notifyBackground.transform.localScale.z);

                pushNotifyButton.gameObject.SetActive(Main.instance.myPlayerDataManager.playerData.basicData.isMaster);
            }
        }

        /// <summary>
        /// Builds a guild chat request after the same blank and placeholder checks, filtering and
        /// line-break replacement as the other tabs; msg_type is the lowercased enum name, "chat".
        /// </summary>
        [Beebyte.Obfuscator.SkipRenameAttribute]
		void OnClickGuildMsgSendButton()
        {
            if (string.IsNullOrEmpty(InputGuildMessageLabel.text.Trim()) ||
                string.Equals(InputGuildMessageLabel.text, _defaultInputText))
            {
                NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.GuildJoinUserWindow_MessageGuide), 5);
                return;
            }

            var msg = InputGuildMessageLabel.text;
            msg = BanWordsTable.instance.FilterBanMsg(msg); // 관리자 설정 금지 단어 필터링 처리
            msg = msg.Replace("\n", " ");

            var param = new Dictionary<string, object>();
            param.Add("guild_uid", Main.instance.myPlayerDataManager.playerData.basicData.guildUid);
            param.Add("msg_text", msg);
            param.Add("msg_type", GuildMsgType.CHAT.ToString().ToLower());

            NetworkManager.instance.RequestGuildChatSend(param, DidOnClickMsgSendButton);
        }

        /// <summary>
        /// A GuildNotInMember error is ignored here; other errors show the server message. On
        /// success the cached load time is reset, the placeholder restored, the list refreshed and
        /// the view scrolled to the newest messages at the top.
        /// </summary>
        void DidOnClickMsgSendButton(ServerErrorType errorType, object data)
        {
            if (errorType != ServerErrorType.NONE)
            {
                if (errorType == ServerErrorType.GuildNotInMember)
                {
                    return;
                }

                NetworkManager.instance.ShowSystemMessageServerError(errorType);
                return;
            }

            Main.instance.myPlayerDataManager.playerData.basicData.ResetChatConnectedTime();
            ResetInputMsgLabel(InputGuildMessageLabel, LocalizationTable.instance.GetString(LocalizationType.GuildJoinUserWindow_MessageGuide));

            RefreshGuildChatList();
            var draggablePanel = guildChatListTable.transform.parent.GetComponent<UIDraggablePanel>();
            if (draggablePanel != null)
            {
                draggablePanel.SetDragAmount(0, 0, false);
            }
        }

        #region SendPush
        /// <summary>
        /// While the push cooldown runs only a message is shown; afterwards a two-button popup asks
        /// whether to spend guildPushGem gems.
        /// </summary>
        [Beebyte.Obfuscator.SkipRenameAttribute]
		void OnClickPushSendButton()
        {
            var remaining = JWWW.instance.serverTimestamp.GetRemainingTime(Main.instance.guildDataManager.pushNotifyCoolTime);
            if (remaining > 0)
            {
                NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.GuildNotification_PushCoolTimeSysmessage), 5);
            }
            else
            {
                var initArguments = new TwoButtonPopup.InitArguments()
                    {
                        resourceType = BasePopup.ResourceType.GEM,
                        titleText = LocalizationTable.instance.GetString(LocalizationType.GuildNotification_PopUpTitle),
                        descText = LocalizationTable.instance.GetString(LocalizationType.GuildNotification_UesGemDesc),
                        firstButtonClickHandler = OnClickYesButton,
                        firstButtonText = ConfigDataTable.instance.guildPushGem.ToString(),
                        secondButtonClickHandler = OnClickNoButton,
                        secondButtonText = LocalizationTable.instance.GetString(LocalizationType.GuildNotification_PopupNo)
                    };

                PopupManager.instance.Enqueue<TwoButtonPopup>(initArguments);
            }
        }

        /// <summary>
        /// Sends the push and closes the popup only if UseGem succeeds; otherwise the popup stays
        /// open and a not-enough-gems message appears.
        /// </summary>
        void OnClickYesButton(object obj)
        {
            if (Main.instance.myPlayerDataManager.playerData.basicData.UseGem(ConfigDataTable.instance.guildPushGem))
            {
                NetworkManager.instance.RequestGuildNotifyPush(DidSendPushGuildNotify);
                PopupManager.instance.Dequeue();
            }
            else
            {
                NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.Popup_NeedGem), 5);
            }
        }

        /// <summary>
        /// An error hides the push button. On success the new cooldown from push_cooltime is
        /// stored, the gem use is tracked and the countdown coroutine is started.
        /// </summary>
        void DidSendPushGuildNotify(ServerErrorType errorType, object data)
        {
            if (errorType != ServerErrorType.NONE)
            {
                pushNotifyButton.gameObject.SetActive(false);
                return;
            }

            var result = data as Dictionary<string, object>;

            Main.instance.guildDataManager.SetPushNotifyCoolTime(result.GetLong("push_cooltime"));
            FiveRocksManager.instance.TrackUsedGemToSendPush(ConfigDataTable.instance.guildPushGem);

            StartCoroutine(UpdateRemainingPushButton());
        }

        void OnClickNoButton(object obj)
        {
            PopupManager.instance.Dequeue();
        }

        #endregion

        #endregion //길드 채팅

        #region 밴리스트
        /// <summary>
        /// Shows the block-list panel, hides the others and draws the list; a click on the already
        /// active tab does nothing.
        /// </summary>
        [Beebyte.Obfuscator.SkipRenameAttribute]
		public void OnClickBanListButton()
        {
            if (banListGo.activeSelf)
            {
                return;
            }

            localChatGo.SetActive(false);
            globalChatGo.SetActive(false);
            guildChatGo.SetActive(false);
            banListGo.SetActive(true);

            helpButton.SetActive(true);
            DeactivateWindowHelp();

            CreateBanList();
        }
        /// <summary>
        /// Draws one row per blocked user, reusing pooled rows, then makes the pool hold exactly
        /// the rows drawn.
        /// </summary>
        void CreateBanList()
        {
            var index = 0;
            var instanceObjectList = new List<GameObject>();

            //bandic에서 리스트를 꺼내옴
            foreach (KeyValuePair<long, ChattingUserInfo> info in _blockUserDic)
            {
                GameObject component = null;
                GlobalChattingBlockUserComponent currentComponent = null;
                currentComponent = GetChashedComponent<GlobalChattingBlockUserComponent>(ChattingTabType.BLOCK);
                if (currentComponent == null)
                {
                    component = Instantiate(globalChatBlockUserComponent) as GameObject;
                    currentComponent = component.GetComponent<GlobalChattingBlockUserComponent>();
                }
                
                currentComponent.Init(info.Value);

                currentComponent.transform.parent = globalChatBlockUserListTable.transform;
                currentComponent.transform.localPosition = Vector3.zero;
                currentComponent.transform.localScale = Vector3.one;
                currentComponent.name = string.Format("{0}_blockUser", index);

                instanceObjectList.Add(currentComponent.gameObject);

                index++;
            }
            
            //활성화 된 컴포넌트 리셋
            _blockUserListComponentGo.Clear();
            for (int i = 0; i < instanceObjectList.Count; ++i)
                _blockUserListComponentGo.Add(instanceObjectList[i]);

            globalChatBlockUserListTable.repositionNow = true;
        }
        /// <summary>
        /// Finds the first pooled row whose component reports the uid, removes and destroys it,
        /// then asks the table to lay out again. The loop stops right after the removal, so
        /// changing the list does not disturb the iteration.
        /// </summary>
        void RemoveBanList(long uid)
        {
            for (var index = 0 ; index < _blockUserListComponentGo.Count ; index++)
            {
                var component = _blockUserListComponentGo[index];
                var banListComponent = component.GetComponent<GlobalChattingBlockUserComponent>();
                if (banListComponent.isRemoveBanUser(uid))
                {
                    // Detaching first takes the row out of the table's children at once, since
                    // Unity only destroys the object later in the frame.
                    component.transform.parent = null;
                    _blockUserListComponentGo.Remove(component);
                    DestroyObject(component);
                    break;
                }
            }

            globalChatBlockUserListTable.repositionNow = true;
        }
        /// <summary>
        /// Adds a user only if the uid is not blocked yet, showing the block message with the
        /// nickname; a repeated uid is ignored without a message. The parameterless isEnableBlock
        /// reports whether there is room for more.
        /// </summary>
        public void AddBanUser(ChattingUserInfo banUser)
        {
            if (!_blockUserDic.ContainsKey(banUser.uid))
            {
                NguiController.instance.SystemMessage(
                    string.Format(LocalizationTable.instance.GetString(LocalizationType.GlobalChattingWindow_Blockmessage),
                                  banUser.nickname), 5);

                _blockUserDic.Add(banUser.uid, banUser);
            }
        }

        /// <summary>
        /// Shows the unblock message with the stored nickname, then removes the user from the
        /// dictionary and their row from the list; unknown uids are ignored.
        /// </summary>
        public void RemoveBanUser(long uid)
        {
            if (_blockUserDic.ContainsKey(uid))
            {
                var nickname = _blockUserDic[uid].nickname;
                NguiController.instance.SystemMessage(
                    string.Format(LocalizationTable.instance.GetString(LocalizationType.GlobalChattingWindow_UnBlockMessage), nickname), 5);
                _blockUserDic.Remove(uid);
                RemoveBanList(uid);
            }
        }

        /// <summary>
        /// True only when the uid is in the block list.
        /// </summary>
        public bool isEnableBlock(long id)
        {
            if (_blockUserDic.Count == 0)
                return false;

            if (_blockUserDic.ContainsKey(id))
                return true;

            return false;
        }

        /// <summary>
        /// True while fewer users are blocked than globalChatBanListMaxCount; with a limit of 50,
        /// 49 blocked gives true and 50 gives false.
        /// </summary>
        public bool isEnableBlock()
        {
            if(_blockUserDic.Count < ConfigDataTable.instance.globalChatBanListMaxCount)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        #endregion //밴리스트
    }
}
