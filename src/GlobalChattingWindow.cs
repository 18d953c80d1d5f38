/*
 * Runs a chat window with four tabs: local channel chat, global channel chat, guild chat and a
 * list of blocked users. Only one tab's panel is shown at a time. For local and global chat,
 * Update polls the server at a configured interval. Each reply is merged into a dictionary keyed
 * by message id, the 30 newest messages are kept in a sorted list, and the rows are rebuilt from
 * pooled components. Guild chat refreshes once its cached list is older than a configured caching
 * time: it sends an incremental news request when a last message id is stored in PlayerPrefs, and
 * fetches the full list otherwise. Blocked users are requested on Init and kept in a dictionary
 * keyed by uid, which callers query through isEnableBlock.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using RenriVo.Base;
using RenriVo.Data;
using RenriVo.Network.EncodeDecode;
using LocalizationSystem;
using Manager;
using Player;
using Player.BanWords;
using Player.Basic;
using Player.Guild;
using Player.Tutorial;
using UnityEngine;

/// <summary>
/// Each tab has its own message store and its own list of row GameObjects. These row lists also act
/// as pools that GetChashedComponent draws from during a rebuild, so rows are reused instead of
/// created on every refresh.
/// </summary>
public class GlobalChattingWindow : BaseWindow {

	private const float BACKGROUND_SIZE_Y = 200f; //초기 채팅창 사이즈
	private const int REFRESH_BUTTON_COOLTIME = 3; //초!

	// 길드 채팅창 버튼
	public GameObject helpButton; // 길드 채팅 설명

	// 전지역 채팅창
	public UICheckbox localChatCheckBtn;

	// 지역 채팅창
	public UICheckbox globalChatCheckBtn;

	// 길드 채팅창
	public UICheckbox guildChatCheckBtn;

	// 차단 유져 리스트
	public UICheckbox banListCheckBtn;

	// 전지역 채팅창
	public GameObject localChatGo;

	// 지역 채팅창
	public GameObject globalChatGo;

	// 길드 채팅창
	public GameObject guildChatGo;

	// 차단 유져 리스트
	public GameObject banListGo;

	public UILabel localChannelLabel; // 채널 번호 라벨

	public UIInput localUIInput;      // 마을 채팅창 물어보기. UIInput 이 아니라, text 필드를 연결시켜 놓아도 된다.

	public UIImageButton localMsgSendButton; // 전지역 채팅 메시지 전송 버튼 

	public GameObject localChatComponent; //Local Item

	public UITable localChatListTable;  // 지역 채팅 리스트

	public UILabel InputLocalMessageLabel;

	/// <summary>
	/// Sent with every local fetch or send request and replaced by the lastgetTS that each response
	/// callback passes back. Opening the tab for the first time or changing channel sets it to the
	/// current server time.
	/// </summary>
	private long _localChatLastgetTS; // 마지막으로 갱신된 타임스탬프
	/// <summary>
	/// Also marks the start of both the send cooldown and the poll interval that Update checks. A
	/// value of zero means a poll is in flight or the tab was never opened; Update then neither
	/// polls nor re-enables the send button.
	/// </summary>
	private long _localChatLastTime; // 마지막으로 Get 한 시간            ( 클라이언트시간 )
	/// <summary>
	/// Starts at zero, so the first open of the tab takes whatever positive number the channel
	/// label shows. Zero and negative channels are rejected.
	/// </summary>
	private int _currentLocalChannel;     // 채널 숫자

	public UILabel globalChannelLabel; // 채널 번호 라벨

	public UIInput globalUIInput;      // 마을 채팅창 물어보기. UIInput 이 아니라, text 필드를 연결시켜 놓아도 된다.

	public UIImageButton globalMsgSendButton; // 지역 채팅 메시지 전송 버튼 

	public GameObject globalChatComponent; //Local Item

	public UITable globalChatListTable;  // 지역 채팅 리스트

	public UILabel InputGlobalMessageLabel;

	/// <summary>
	/// Global counterparts of the local cursor, timer and channel, used in the same way by the
	/// global tab and by Update.
	/// </summary>
	private long _globalChatLastgetTS; // 마지막으로 갱신된 타임스탬프
	private long _globalChatLastTime; // 마지막으로 Get 한 시간            ( 클라이언트시간 )
	private int _currentGlobalChannel;     // 채널 숫자

	public GameObject nothingLabel; // 대화 없을 시 

	public UILabel pushNotifyLabel; // 푸시 버튼 라벨
	public UIImageButton pushNotifyButton; // 푸시 버튼

	public UILabel notifyLabel; // 가이드 문구
	public GameObject notifyBackground; // 문구 배경

	public UILabel InputGuildMessageLabel;

	public GameObject guildChatListComponent; // 길드채팅 컴포넌트
	public GameObject guildReplayComponent;   // 리플레이 컴포넌트

	public UITable guildChatListTable;  // 길드 채팅 리스트

	/// <summary>
	/// Set while UpdateRemainingPushButton is looping. OnClickGuildChatButton checks it so that no
	/// second countdown loop starts, and the loop clears it when it stops.
	/// </summary>
	private bool _isStartCoroutine;// 코루틴 시작 값
	/// <summary>
	/// True from the moment a guild list or news request is sent until its callback runs.
	/// RefreshGuildChatList returns at once while it is set, which stops Update from sending a
	/// request every frame.
	/// </summary>
	private bool _isRefreshingChat;

	public GameObject globalChatBlockUserComponent; // 지역 채팅 블럭유져 컴포넌트
	public UITable globalChatBlockUserListTable;    // 지역 채팅 블럭유져 리스트

	/// <summary>
	/// The prompt text last put into an input label by ResetInputMsgLabel. Every send handler
	/// refuses a message equal to it, so pressing send on the untouched prompt only shows a hint.
	/// </summary>
	private string _defaultInputText = string.Empty;

	// Local
	private Dictionary<string, ChattingUserMsg> _localChattingMsgDic = new Dictionary<string, ChattingUserMsg>(); // 현재 들어온 Dic ( Recent 30 )
	/// <summary>
	/// Rows built by the last CreateLocalChatList. On the next rebuild, GetChashedComponent removes
	/// each reused row from this list, and the list is then refilled with the rows just used.
	/// </summary>
	private List<GameObject> _localChatListComponentGo = new List<GameObject>(); // 생성된 프리팹들 이름 보관 ( 읽기 전용 )
	/// <summary>
	/// Holds the same messages as the dictionary, sorted newest first by SortChattingMsgDic; rows
	/// are built in this order.
	/// </summary>
	private List<ChattingUserMsg> _localChattingMsgList = new List<ChattingUserMsg>(); // Msg Recent 30

	// Global
	private Dictionary<string, ChattingUserMsg> _globalChattingMsgDic = new Dictionary<string, ChattingUserMsg>(); // 현재 들어온 Dic ( Recent 30 )
	private List<GameObject> _globalChatListComponentGo = new List<GameObject>(); // 생성된 프리팹들 이름 보관 ( 읽기 전용 )
	private List<ChattingUserMsg> _globalChattingMsgList = new List<ChattingUserMsg>(); // Msg Recent 30

	// 차단유저
	private Dictionary<long,ChattingUserInfo> _blockUserDic = new Dictionary<long, ChattingUserInfo>(); // 현재 차단한 유져
	private List<GameObject> _blockUserListComponentGo = new List<GameObject>(); // 생성된 프리팹들 이름 보관 ( 읽기 전용 )

	// Guild
	private long _lastRefreshChatTime = -1;
	/// <summary>
	/// Replaced as a whole by each full guild list reply; CreateChatList builds one row for each
	/// entry of a supported type.
	/// </summary>
	private List<Player.Basic.BasicData.MsgInfo> _guildChatList = new List<Player.Basic.BasicData.MsgInfo>();
	/// <summary>
	/// After CreateChatList this holds every child of the guild table, active or not, so hidden
	/// rows stay available for reuse. ChatListComponent rows and ReplayComponent rows share this
	/// list.
	/// </summary>
	private List<GameObject> _guildChatListComponentGo = new List<GameObject>(); // 생성된 유저 컴포넌트의 게임오브젝트들.

	public GlobalChattingWindow() : base() { }

	/// <summary>
	/// User fields carried by a chat message or by a block list entry; uid is the key used by the
	/// block dictionary and isEnableBlock.
	/// </summary>
	public class ChattingUserInfo {
		public long uid;
		public int level;
		public string guild_symbol;
		public string guild_name;
		public long guild_uid;
		public string nickname;
	}

	/// <summary>
	/// One chat line. id is the dictionary key that drops duplicates when replies overlap, and
	/// created_ts is the sort key that decides which 30 messages are kept.
	/// </summary>
	public class ChattingUserMsg {
		public string id; // Timestamp 로 들어옴	, 서버 기준 시간, 채팅방 기준으로 아이디가 매우 바뀜.
		public long created_ts; // 서버시간
		public string country;	// 시간쓸때 지역.
		public string message;	// 몇번 채널로 입장했는지
		public string channel;	// #1
		public bool isChangeChannel; // 채널이 변경되었는지.
		public ChattingUserInfo userInfo = new ChattingUserInfo();	// if (MSG_TYPE == Msg 타입) 아래 멤버 변수 사용 가능.

	}

	/// <summary>
	/// Selects which row pool GetChashedComponent draws from.
	/// </summary>
	public enum ChattingTabType
	{
		LOCAL,
		GLOBAL,
		GUILD,
		BLOCK,
	}

	/// <summary>
	/// One-shot callback, run after a successful guild data read in DidOnRequestReadSelect and then
	/// cleared so later reads do not trigger it again.
	/// </summary>
	private event Action _refreshMyGuildDataHandler;

	/// <summary>
	/// Runs five independent checks each frame. Each chat poll zeroes its timer before sending, so
	/// one poll goes out per interval, and the next interval starts only when the reply arrives.
	/// </summary>
	void Update() {
		// Msg 지연 시간
		if (_localChatLastTime > 0L && localMsgSendButton.isEnabled == false
			&& JWWW.instance.serverTimestamp.GetDuration(_localChatLastTime) >= ConfigDataTable.instance.globalChatMsgSendCoolTime) { // msg 갱신시간.
			// Re-enables sending once the configured cooldown has passed since the shared
			// timestamp was last set. A send, a poll reply, a tab open or a channel change all set
			// it.
			localMsgSendButton.isEnabled = true ;
		}

		// Msg 지연 시간
		if (_globalChatLastTime > 0L && globalMsgSendButton.isEnabled == false
			&& JWWW.instance.serverTimestamp.GetDuration(_globalChatLastTime) >= ConfigDataTable.instance.globalChatMsgSendCoolTime) { // msg 갱신시간.
			globalMsgSendButton.isEnabled = true ;
		}

		// Local 채팅 갱신
		if (localChatGo.activeSelf == true && _localChatLastTime > 0L && JWWW.instance.serverTimestamp.GetDuration(_localChatLastTime) >= ConfigDataTable.instance.globalChatMsgGetIntervalTime)
		{ // refresh. timestampt 시간마다 한번.
			// Zeroed before the request, so later frames skip this branch until DidGetLocalChatMsg
			// stores a new time. While it is zero, a disabled send button also stays disabled.
			_localChatLastTime = 0L;
			RefreshLocalChatList();
		}

		// Glolbal 채팅 갱신
		if (globalChatGo.activeSelf == true && _globalChatLastTime > 0L && JWWW.instance.serverTimestamp.GetDuration(_globalChatLastTime) >= ConfigDataTable.instance.globalChatMsgGetIntervalTime)
		{ // refresh. timestampt 시간마다 한번.
			_globalChatLastTime = 0L;
			RefreshGlobalChatList();
		}

		// 길드 채팅 갱신
        if(guildChatGo.activeSelf == true 
			&& Main.instance.myPlayerDataManager.playerData.basicData.chatListConnectedTime > 0L
			&& JWWW.instance.serverTimestamp.GetDuration(
				Main.instance.myPlayerDataManager.playerData.basicData.chatListConnectedTime + ConfigDataTable.instance.chatListCachingTime) > 0L )
        {
            // Reached only after a guild list has loaded at least once, so the connected time is
            // above zero. RefreshGuildChatList's own flag and caching check stop this from sending
            // a request every frame while the condition holds.
            RefreshGuildChatList();
        }
	}

	/// <summary>
	/// Syncs the tab checkboxes to whichever panel is already active, defaulting to local. It then
	/// opens the checked tab, caps both input lengths at the configured maximum and requests the
	/// block list.
	/// </summary>
	public override void Init(object windowInitArg) {
		base.Init(windowInitArg);

		// 탭 버튼 상태에 맞추어서 체크 버튼 체크해줌
		if(localChatGo.activeSelf == true) {
			localChatCheckBtn.isChecked = true;
			globalChatCheckBtn.isChecked = false;
            guildChatCheckBtn.isChecked = false;
			banListCheckBtn.isChecked = false;
		}
		else if(globalChatGo.activeSelf == true) {
			localChatCheckBtn.isChecked = false;
			globalChatCheckBtn.isChecked = true;
            guildChatCheckBtn.isChecked = false;
			banListCheckBtn.isChecked = false;
		}
		else if(guildChatGo.activeSelf == true) {
			localChatCheckBtn.isChecked = false;
			globalChatCheckBtn.isChecked = false;
            guildChatCheckBtn.isChecked = true;
			banListCheckBtn.isChecked = false;
		}
		else if(banListGo.activeSelf == true) {
			localChatCheckBtn.isChecked = false;
			globalChatCheckBtn.isChecked = false;
            guildChatCheckBtn.isChecked = false;
            banListCheckBtn.isChecked = true;
		}
		else {
			// display none
			localChatCheckBtn.isChecked = true;
			globalChatCheckBtn.isChecked = false;
            guildChatCheckBtn.isChecked = false;
            banListCheckBtn.isChecked = false;
		}

		// 길드원이면서 길드 채팅창이 선택되어 있다면 리프레시
		if(guildChatCheckBtn.isChecked == true) {
            // Each tab handler returns at once when its panel is already active, so the local and
            // global calls only do work in the fallback case. For guild, a player no longer in a
            // guild still gets all panels hidden.
            OnClickGuildChatButton();
		}
		else if(localChatCheckBtn.isChecked == true) {
			OnClickLocalChatButton();
		} else if(globalChatCheckBtn.isChecked == true) {
			OnClickGlobalChatButton();
		}

		localUIInput.maxChars = ConfigDataTable.instance.globalChatMsgMaxLength;
		globalUIInput.maxChars = ConfigDataTable.instance.globalChatMsgMaxLength;

		// 채팅 밴 목록 요청
		NetworkManager.instance.RequestGetGlobalChattingBanList(ResponseGlobalChattingBanList);
	}

	/// <summary>
	/// Adds each returned user whose uid is not yet blocked, so a repeated Init merges instead of
	/// duplicating. Users already in the dictionary stay, and a null reply leaves it unchanged.
	/// </summary>
	private void ResponseGlobalChattingBanList(object obj) {
		if(obj != null) {
			List<ChattingUserInfo> dataList = obj as List<ChattingUserInfo>;
			for(int i = 0; i < dataList.Count; i++) {
				if(_blockUserDic.ContainsKey(dataList[i].uid) == false) {
					_blockUserDic.Add(dataList[i].uid, dataList[i]);
				}
			}
		}
	}

	public override void Close() {
		base.Close();
	}

	private void OnClickCloseButton() {
		WindowManager.instance.PopWindow();
	}

	/// <summary>
	/// Setting a prompt through this method keeps _defaultInputText equal to the label. Setting the
	/// label directly would let the send handlers accept the prompt as a message.
	/// </summary>
	private void ResetInputMsgLabel(UILabel messageLabel, string msg) {
		messageLabel.text = msg;

		_defaultInputText = messageLabel.text;
	}

	/* Local 채팅 부분 */

	#region Local 

	private void OnChangeLocalChannel() {
		// Checks that the label is a positive whole number. '|' characters are dropped first, and
		// then any other non-digit makes the two lengths differ. For example, '12' passes; '1a'
		// gives digits '1' against length 2 and is rejected; an empty label is rejected.
		string value = localChannelLabel.text.Replace("|", string.Empty);
		string strOnlyNumber = Regex.Replace(value, @"\D", string.Empty);  // 숫자제외 문자 전부 삭제
		if(strOnlyNumber.Length == 0 || value.Length != strOnlyNumber.Length) {
			NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.GlobalChattingWindow_EnterChannelError), 5.0f);

			StartCoroutine(ResetLocalChannelLabel());
		} else {
			// Entering the current channel again does nothing. The comparison is on text, so '07'
			// while on channel 7 still counts as a change and re-enters channel 7.
			if(strOnlyNumber != _currentLocalChannel.ToString()) {
				// Convert.ToInt32 throws OverflowException for a digit string beyond the int
				// range.
				int channel = Convert.ToInt32(strOnlyNumber);
				// Zero gets this far because it is all digits, and is then rejected like malformed
				// text.
				if(channel <= 0) {
					NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.GlobalChattingWindow_EnterChannelError), 5.0f);

					StartCoroutine(ResetLocalChannelLabel());
				} else {
					_currentLocalChannel = channel;

					localChannelLabel.text = _currentLocalChannel.ToString();   // 텍스트 박스 채널 번호 재설정

					// A client-side entry announcing the new channel goes into the message store,
					// so it shows as the newest row. Its id is the current server timestamp as
					// text, and isChangeChannel marks it as a channel notice.
					ChattingUserMsg msg	= new ChattingUserMsg();
					msg.id = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp().ToString();
					msg.created_ts = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();
					msg.message = string.Format(LocalizationTable.instance.GetString(LocalizationType.GlobalChattingWindow_EnterChannel), _currentLocalChannel);
					msg.isChangeChannel = true;
					_localChattingMsgDic.Add(msg.id, msg);
					// Sorting trims the store to the 30 newest messages before the rows are
					// rebuilt.
					SortChattingMsgDic(ref _localChattingMsgList, ref _localChattingMsgDic);
					CreateLocalChatList();
					_localChatLastTime = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();	// 채널을 바꿨으니까, 최초 시간을 잡는다.
					// The fetch cursor and the poll timer both restart at the switch time, so the
					// next poll fires one full interval later.
					_localChatLastgetTS = _localChatLastTime;
				}
			}
		}
	}

	/// <summary>
	/// 채널 Reset
	/// </summary>
	/// <returns></returns>
	private IEnumerator ResetLocalChannelLabel() {
		// Waits one frame, then writes the last accepted channel back so the label does not keep
		// rejected text.
		yield return null;
		localChannelLabel.text = _currentLocalChannel.ToString();  // 텍스트 박스
	}

	/// <summary>
	/// Sending restarts the shared timer, so the send button stays disabled for the configured
	/// cooldown and the next poll also waits a full interval.
	/// </summary>
	public void OnClickLocalMsgSendButton() {
		if (string.IsNullOrEmpty(InputLocalMessageLabel.text.Trim())
			|| string.Equals(InputLocalMessageLabel.text, _defaultInputText)) { // 앞 뒤 스페이스 제거
			NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.GlobalChattingWindow_MessageLocal), 5.0f);
		}
		else {
			string message = InputLocalMessageLabel.text;
			// Ban-word filtering happens here on the client, before the request; line breaks then
			// become spaces.
			message = BanWordsTable.instance.FilterBanMsg(message);
			message = message.Replace("\n", " ");

			_localChatLastTime = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp(); // msg 전송 제한 해제.
			localMsgSendButton.isEnabled = false;  // msg 보낸 직후, 바로 false 로 바꾸어줌.

			// The current fetch cursor goes with the message, and the callback merges whatever
			// messages the reply carries, just as a poll does.
			NetworkManager.instance.RequestSendLocalChattingMsg(_currentLocalChannel, _localChatLastgetTS, message, DidOnClickLocalMsgSendButton);
		}
	}

	/// <summary>
	/// Unlike the poll callback, this does not restart the timer, so the cooldown and the next poll
	/// still count from the send time. The input returns to the prompt even when no new messages
	/// come back.
	/// </summary>
	private void DidOnClickLocalMsgSendButton(object objData, long lastgetTS) {
		bool result = ParseLocalChatMsg(objData);

		_localChatLastgetTS = lastgetTS;

		ResetInputMsgLabel(InputLocalMessageLabel, LocalizationTable.instance.GetString(LocalizationType.GlobalChattingWindow_MessageLocal));

		if(result) {
			CreateLocalChatList();
		}
	}
	
	/// <summary>
	/// Returns false only when a non-null reply adds no new id, which lets callers skip rebuilding
	/// rows; a null reply returns true and the existing rows are rebuilt. Example: with 30 stored
	/// messages and a reply of 3 ids, one of them new, the count becomes 31, so the store is
	/// sorted, trimmed back to 30, and true is returned.
	/// </summary>
	private bool ParseLocalChatMsg(object objData) {
		if(objData != null) {
			Dictionary<string, ChattingUserMsg> recivedMsgDic = objData as Dictionary<string, ChattingUserMsg>;
			int count = _localChattingMsgDic.Count;
			foreach(KeyValuePair<string, ChattingUserMsg> tempMsg in recivedMsgDic) {
				if(_localChattingMsgDic.ContainsKey(tempMsg.Key) == false) {
					_localChattingMsgDic.Add(tempMsg.Key, tempMsg.Value);
				}
			}

			if(count == _localChattingMsgDic.Count) { // 메시지 갱신사항이 없으면 패스
				return false;
			}

			SortChattingMsgDic(ref _localChattingMsgList, ref _localChattingMsgDic);
		}

		return true;	// 채팅 메시지 최신화
	}

	/// <summary>
	/// Keeps the list and dictionary in step. The list is rebuilt from the dictionary, sorted by
	/// created_ts newest first and cut to 30, and the dictionary is refilled from the kept entries.
	/// With 32 stored messages, the two oldest leave both collections. The list is reassigned,
	/// which is why it is passed by ref; an empty dictionary just yields an empty list.
	/// </summary>
	private void SortChattingMsgDic(ref List<ChattingUserMsg> chattingMsgList, ref Dictionary<string, ChattingUserMsg> chattingMsgDic) {
		chattingMsgList = chattingMsgDic.Values.ToList();
		if(chattingMsgList.Count > 0) {
			chattingMsgList.Sort((cmp1, cmp2) => cmp2.created_ts.CompareTo(cmp1.created_ts)); // 최신 메시지가 앞으로
			// Clamp keeps the range at most 30 and never longer than the list, so GetRange cannot
			// run past the end.
			int count = Mathf.Clamp(chattingMsgList.Count, 0, 30);
			chattingMsgList = chattingMsgList.GetRange(0, count);
			chattingMsgDic.Clear();
			for(int i = 0; i < chattingMsgList.Count; i++) {
				if(chattingMsgDic.ContainsKey(chattingMsgList[i].id) == false) {
					chattingMsgDic.Add(chattingMsgList[i].id, chattingMsgList[i]);
				}
			}
		}
	}

	/// <summary>
	/// Rows come from the pool left by the previous rebuild, and new ones are instantiated only
	/// when the pool runs out. Once all rows are placed, the pool becomes exactly the rows used
	/// this time. With an empty store nothing is drawn.
	/// </summary>
	public void CreateLocalChatList() {
		if(_localChattingMsgDic.Count == 0) {
			return;
		}

		List<GameObject> tempLocalChatListComponentGo = new List<GameObject>();

		for(int i = 0; i < _localChattingMsgList.Count; i++) {
			GameObject prefabGo = null;
			// GetChashedComponent takes the row out of the pool and activates it, so the same row
			// is never handed out twice in one rebuild.
			GlobalChattingComponent globalChat = GetChashedComponent<GlobalChattingComponent>(ChattingTabType.LOCAL);
			if(globalChat == null) {
				prefabGo = Instantiate(globalChatComponent) as GameObject;
				globalChat = prefabGo.GetComponent<GlobalChattingComponent>();
			}

			globalChat.Init(_localChattingMsgList[i]);
			globalChat.transform.parent = localChatListTable.transform;
			globalChat.transform.localPosition = Vector3.zero;
			globalChat.transform.localScale = Vector3.one;
			// Row names carry the list index, with 0 for the newest message.
			globalChat.name = string.Format("{0}_LocalChatListComponent", i);
			tempLocalChatListComponentGo.Add(globalChat.gameObject);
		}

		_localChatListComponentGo.Clear();
		for(int i = 0; i < tempLocalChatListComponentGo.Count; i++) {
			_localChatListComponentGo.Add(tempLocalChatListComponentGo[i]);
		}

		// Asks the table to lay out its children again after rows were added or reused.
		localChatListTable.repositionNow = true;
		localChatListTable.transform.localPosition = new Vector3(localChatListTable.transform.localPosition.x, localChatListTable.transform.localPosition.y, localChatListTable.transform.localPosition.z);
	}

	/// <summary>
	/// Sends the country code, channel and fetch cursor; DidGetLocalChatMsg handles the reply.
	/// </summary>
	private void RefreshLocalChatList() {
		NetworkManager.instance.RequestLocalChattingList(
			Main.instance.myPlayerDataManager.playerData.basicData.countryCode,
			_currentLocalChannel,
			_localChatLastgetTS,
			DidGetLocalChatMsg, false);
	}

	/// <summary>
	/// Restarting the timer here is what re-arms the poll in Update after it was zeroed, and it
	/// starts the next interval from the reply instead of from the request.
	/// </summary>
	private void DidGetLocalChatMsg(object objData, long lastgetTS) {
		bool result = ParseLocalChatMsg(objData);

		_localChatLastgetTS = lastgetTS;

		_localChatLastTime = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();

		if(result) {
			CreateLocalChatList();
		}
	}

	#endregion

	/* Global 채팅 부분 */
	#region Global

	private void OnChangeGlobalChannel() {
		// Same check as for the local channel: '|' is removed, and any leftover non-digit or empty
		// text rejects the entry and restores the label on the next frame.
		string value = globalChannelLabel.text.Replace("|", string.Empty);
		string strOnlyNumber = Regex.Replace(value, @"\D", string.Empty);  // 숫자제외 문자 전부 삭제
		if(strOnlyNumber.Length == 0 || value.Length != strOnlyNumber.Length) {
			NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.GlobalChattingWindow_EnterChannelError), 5.0f);

			StartCoroutine(ResetGlobalChannelLabel());
		} else {
			if(strOnlyNumber != _currentGlobalChannel.ToString()) {
				int channel = Convert.ToInt32(strOnlyNumber);
				if(channel <= 0) {
					NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.GlobalChattingWindow_EnterChannelError), 5.0f);

					StartCoroutine(ResetGlobalChannelLabel());
				} else {
					_currentGlobalChannel = channel;

					globalChannelLabel.text = _currentGlobalChannel.ToString();   // 텍스트 박스 채널 번호 재설정

					// Inserts the same kind of channel notice into the global store, stamped with
					// the current server time.
					ChattingUserMsg msg	= new ChattingUserMsg();
					msg.id = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp().ToString();
					msg.created_ts = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();
					msg.message = string.Format(LocalizationTable.instance.GetString(LocalizationType.GlobalChattingWindow_EnterChannel), _currentGlobalChannel);
					msg.isChangeChannel = true;
					_globalChattingMsgDic.Add(msg.id, msg);
					SortChattingMsgDic(ref _globalChattingMsgList, ref _globalChattingMsgDic);
					CreateGlobalChatList();
					_globalChatLastTime = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();	// 채널을 바꿨으니까, 최초 시간을 잡는다.
					// The cursor and poll timer restart at the switch time, as on the local tab.
					_globalChatLastgetTS = _globalChatLastTime;
				}
			}
		}
	}

	/// <summary>
	/// 채널 Reset
	/// </summary>
	/// <returns></returns>
	private IEnumerator ResetGlobalChannelLabel() {
		yield return null;
		globalChannelLabel.text = _currentGlobalChannel.ToString();  // 텍스트 박스
	}

	/// <summary>
	/// Shares the prompt text and the cooldown setting with the local tab, but uses its own timer
	/// and send button.
	/// </summary>
	public void OnClickGlobalMsgSendButton() {
		if (string.IsNullOrEmpty(InputGlobalMessageLabel.text.Trim())
			|| string.Equals(InputGlobalMessageLabel.text, _defaultInputText)) { // 앞 뒤 스페이스 제거
			NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.GlobalChattingWindow_MessageLocal), 5.0f);
		}
		else {
			string message = InputGlobalMessageLabel.text;
			message = BanWordsTable.instance.FilterBanMsg(message);
			message = message.Replace("\n", " ");

			_globalChatLastTime = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp(); // msg 전송 제한 해제.
			globalMsgSendButton.isEnabled = false;  // msg 보낸 직후, 바로 false 로 바꾸어줌.

			NetworkManager.instance.RequestSendGlobalChattingMsg(_currentGlobalChannel, _globalChatLastgetTS, message, DidOnClickGlobalMsgSendButton);
		}
	}

	/// <summary>
	/// Merges the reply, stores its cursor and restores the prompt; the timer keeps counting from
	/// the send.
	/// </summary>
	private void DidOnClickGlobalMsgSendButton(object objData, long lastgetTS) {
		bool result = ParseGlobalChatMsg(objData);

		_globalChatLastgetTS = lastgetTS;

		ResetInputMsgLabel(InputGlobalMessageLabel, LocalizationTable.instance.GetString(LocalizationType.GlobalChattingWindow_MessageLocal));

		if(result) {
			CreateGlobalChatList();
		}
	}

	/// <summary>
	/// Builds the global rows from the global pool with the same reuse rule as the local list. Both
	/// tabs instantiate the globalChatComponent prefab.
	/// </summary>
	public void CreateGlobalChatList() {
		if(_globalChattingMsgDic.Count == 0) {
			return;
		}

		List<GameObject> tempGlobalChatListComponentGo = new List<GameObject>();

		for(int i = 0; i < _globalChattingMsgList.Count; i++) {
			GameObject prefabGo = null;
			GlobalChattingComponent globalChat = GetChashedComponent<GlobalChattingComponent>(ChattingTabType.GLOBAL);
			if(globalChat == null) {
				prefabGo = Instantiate(globalChatComponent) as GameObject;
				globalChat = prefabGo.GetComponent<GlobalChattingComponent>();
			}

			globalChat.Init(_globalChattingMsgList[i]);
			globalChat.transform.parent = globalChatListTable.transform;
			globalChat.transform.localPosition = Vector3.zero;
			globalChat.transform.localScale = Vector3.one;
			globalChat.name = string.Format("{0}_globalChatListComponent", i);
			tempGlobalChatListComponentGo.Add(globalChat.gameObject);
		}

		_globalChatListComponentGo.Clear();
		for(int i = 0; i < tempGlobalChatListComponentGo.Count; i++) {
			_globalChatListComponentGo.Add(tempGlobalChatListComponentGo[i]);
		}

		globalChatListTable.repositionNow = true;
		globalChatListTable.transform.localPosition = new Vector3(globalChatListTable.transform.localPosition.x, globalChatListTable.transform.localPosition.y, globalChatListTable.transform.localPosition.z);
	}

	/// <summary>
	/// Same merge rule as ParseLocalChatMsg: returns false only when a non-null reply adds no new
	/// id; otherwise it sorts, trims to 30 and returns true.
	/// </summary>
	private bool ParseGlobalChatMsg(object objData) {
		if(objData != null) {
			if(objData != null) {
				Dictionary<string, ChattingUserMsg> recivedMsgDic = objData as Dictionary<string, ChattingUserMsg>;
				int count = _globalChattingMsgDic.Count;
				foreach(KeyValuePair<string, ChattingUserMsg> tempMsg in recivedMsgDic) {
					if(_globalChattingMsgDic.ContainsKey(tempMsg.Key) == false) {
						_globalChattingMsgDic.Add(tempMsg.Key, tempMsg.Value);
					}
				}

				if(count == _globalChattingMsgDic.Count) { // 메시지 갱신사항이 없으면 패스
					return false;
				}

				SortChattingMsgDic(ref _globalChattingMsgList, ref _globalChattingMsgDic);
			}
		}

		return true;
	}

	/// <summary>
	/// Sends the global fetch with the global channel and cursor; DidGetGlobalChatMsg handles the
	/// reply.
	/// </summary>
	private void RefreshGlobalChatList() {
		NetworkManager.instance.RequestGlobalChattingList(
			Main.instance.myPlayerDataManager.playerData.basicData.countryCode,
			_currentGlobalChannel,
			_globalChatLastgetTS,
			DidGetGlobalChatMsg, false);
	}

	/// <summary>
	/// Re-arms the global poll timer that Update zeroed before sending.
	/// </summary>
	private void DidGetGlobalChatMsg(object objData, long lastgetTS) {
		bool result = ParseGlobalChatMsg(objData);

		_globalChatLastgetTS = lastgetTS;

		_globalChatLastTime = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();

		if(result) {
			CreateGlobalChatList();
		}
	}

	#endregion

	/* Local 채팅, Global 채팅, Guild 채팅 버튼 */

	#region window init LobalChat or GlobalChat or guildChat

	public void OnClickLocalChatButton() {
		// Reopening the tab that is already shown does nothing, so its timer and cursor are not
		// reset.
		if(localChatGo.activeSelf == true)
			return;

		localChatGo.SetActive(true);
		globalChatGo.SetActive(false);
        guildChatGo.SetActive(false);
		banListGo.SetActive(false);
		// The help button is shown for the local, global and ban list tabs, and hidden for guild.
		helpButton.SetActive(true);

		// button active
		DeactivateWindowHelp();

		ResetInputMsgLabel(InputLocalMessageLabel, LocalizationTable.instance.GetString(LocalizationType.GlobalChattingWindow_MessageLocal));

		// Starts the shared poll and cooldown timer at the moment the tab opens.
		_localChatLastTime = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();

		// On the first open, the cursor is set to now and the channel is read from the label.
		// OnChangeLocalChannel adds a notice only when that channel differs from the current one,
		// which starts at zero. Later opens fetch everything since the stored cursor.
		if(_localChattingMsgDic.Count == 0) {  // 최초 메시지가 비어있으면.
			_localChatLastgetTS = _localChatLastTime;
			OnChangeLocalChannel();
		} else {
			RefreshLocalChatList();
		}
	}

	/// <summary>
	/// Opens the global tab with the same steps as the local one: hide the other panels, reset the
	/// prompt, start the timer, then either apply the channel or fetch since the cursor.
	/// </summary>
	public void OnClickGlobalChatButton() {
		if(globalChatGo.activeSelf == true)
			return;

		localChatGo.SetActive(false);
		globalChatGo.SetActive(true);
        guildChatGo.SetActive(false);
		banListGo.SetActive(false);
		helpButton.SetActive(true);

		// button active
		DeactivateWindowHelp();

		ResetInputMsgLabel(InputGlobalMessageLabel, LocalizationTable.instance.GetString(LocalizationType.GlobalChattingWindow_MessageLocal));

		_globalChatLastTime = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();

		// Same first-open rule as the local tab, using the global label and cursor.
		if(_globalChattingMsgDic.Count == 0) {  // 최초 메시지가 비어있으면.
			_globalChatLastgetTS = _globalChatLastTime;
			OnChangeGlobalChannel();
		} else {
			RefreshGlobalChatList();	// 메시지 갱신.
		}
	}

    public void OnClickGuildChatButton() {
        // A player with no guild uid or no cached guild hall gets a message and all four panels
        // hidden, which leaves the window with no tab content.
        if(Main.instance.myPlayerDataManager.playerData.basicData.guildUid <= 0 || Main.instance.myPlayerDataManager.playerData.bgData.cachedGuildHall == null) {
            NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.DontaionSystemMessage_NotAddedGuild), 5.0f);
			localChatGo.SetActive(false);
			globalChatGo.SetActive(false);
            guildChatGo.SetActive(false);
			banListGo.SetActive(false);
            return;
        }

        if(guildChatGo.activeSelf == true) {
            return;
        }

		localChatGo.SetActive(false);
		globalChatGo.SetActive(false);
        guildChatGo.SetActive(true);
		banListGo.SetActive(false);
		helpButton.SetActive(false);

        // button active
        DeactivateWindowHelp();

        ResetInputMsgLabel(InputGuildMessageLabel, LocalizationTable.instance.GetString(LocalizationType.GuildJoinUserWindow_MessageGuide));

        // When a stored notice id exists and differs from the player's current one, the new id is
        // stored and the help view opens once. With no stored key nothing happens.
        if(PlayerPrefs.HasKey("NOTIFY_OID") == true) {
            string notifyOid = PlayerPrefs.GetString("NOTIFY_OID");
            if(notifyOid != Main.instance.myPlayerDataManager.playerData.basicData.notifyOid) {
                PlayerPrefs.SetString("NOTIFY_OID", Main.instance.myPlayerDataManager.playerData.basicData.notifyOid);
                OnClickHelpButton();
            }
        }
		if(_isStartCoroutine == false) { // 코루틴 시작.
			StartCoroutine(UpdateRemainingPushButton());
		}

		// The guild list refresh waits until the guild data read completes, so
		// RefreshGuildChatList uses the guild uid that the read just copied.
		_refreshMyGuildDataHandler = RefreshGuildChatList;
		RefreshMyGuildData();

	}
	
	/// <summary>
	/// Requests the player's guild fields; DidOnRequestReadSelect copies them and then runs any
	/// pending one-shot callback.
	/// </summary>
	public void RefreshMyGuildData() {
		NetworkManager.instance.RequestReadSelect(DidOnRequestReadSelect);
	}

	/// <summary>
	/// On an error it returns before the pending callback, which then stays set until a later
	/// successful read runs it. Each field is copied only when its key is present, and the callback
	/// runs even when the reply has no basicData.
	/// </summary>
	public void DidOnRequestReadSelect(ServerErrorType errorType, Dictionary<string, object> dic) {
		if(errorType != ServerErrorType.NO_ERROR) {
			return;
		}
		
		Dictionary<string, object> objectToDictionary = dic.GetObject("basicData") as Dictionary<string, object>;
		if(objectToDictionary != null) {
			if(objectToDictionary.ContainsKey("guildUid") == true) {
				Main.instance.myPlayerDataManager.playerData.basicData.guildUid = objectToDictionary.GetLong("guildUid");
			}
			if(objectToDictionary.ContainsKey("isMaster") == true) {
				Main.instance.myPlayerDataManager.playerData.basicData.isMaster = objectToDictionary.GetBool("isMaster");
			}
			if(objectToDictionary.ContainsKey("GUILD_ROLE") == true) {
				Main.instance.myPlayerDataManager.playerData.basicData.guildRole = objectToDictionary.GetString("GUILD_ROLE");
			}
			if(objectToDictionary.ContainsKey("GUILD_NAME") == true) {
				Main.instance.myPlayerDataManager.playerData.basicData.guildName = objectToDictionary.GetString("GUILD_NAME");
			}
			if(objectToDictionary.ContainsKey("GUILD_SYMBOL") == true) {
				Main.instance.myPlayerDataManager.playerData.basicData.guildSymbol = objectToDictionary.GetString("GUILD_SYMBOL");
			}
		}

		if(_refreshMyGuildDataHandler != null) {
			_refreshMyGuildDataHandler();
			_refreshMyGuildDataHandler = null;
		}
	}

	/// <summary>
	/// For non-masters the push button is hidden and the flag cleared, so the loop never runs. For
	/// masters the label updates once a second, the first time after one second, until the push
	/// cooldown reaches zero. It then shows the default push text and the loop ends.
	/// </summary>
	private IEnumerator UpdateRemainingPushButton() {
		_isStartCoroutine = true;

		if(Main.instance.myPlayerDataManager.playerData.basicData.isMaster == true) {
            pushNotifyButton.gameObject.SetActive(true);
		} else {
            pushNotifyButton.gameObject.SetActive(false);
			_isStartCoroutine = false; // 코루틴 종료
		}
		
		while(_isStartCoroutine == true) {  // 푸시 잔여 시간 표시.

			yield return new WaitForSeconds(1);

			long remainingTime = JWWW.instance.serverTimestamp.GetRemainingTime(Main.instance.myPlayerDataManager.playerData.basicData.pushNotifyCoolTime);

			if(remainingTime > 0) {
				pushNotifyLabel.text = JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(remainingTime);
			} else {
				_isStartCoroutine = false; // 코루틴 종료
				pushNotifyLabel.text = LocalizationTable.instance.GetString(LocalizationType.GuildNotification_Push);
			}
		}
	}
#endregion
    #region Guild

    /// <summary>
    /// Does nothing while a request is outstanding. With no connected time yet it fetches the full
    /// list; otherwise it acts only when the duration since the connected time exceeds the caching
    /// time. For example, with a caching time of 10, a duration of 5 sends nothing and a duration
    /// of 11 sends a request.
    /// </summary>
    public void RefreshGuildChatList() {
		if (_isRefreshingChat) {
			return;
		}
		
        if(Main.instance.myPlayerDataManager.playerData.basicData.chatListConnectedTime == 0) {
			if (_isRefreshingChat == false) {
				_isRefreshingChat = true;
				NetworkManager.instance.RequestGuildChatList(
					Main.instance.myPlayerDataManager.playerData.basicData.guildUid,
					DidOnChatList);
			}
		} else {
			long duration = JWWW.instance.serverTimestamp.GetDuration(
                    Main.instance.myPlayerDataManager.playerData.basicData.chatListConnectedTime);
			if (duration > ConfigDataTable.instance.chatListCachingTime) {
				if (_isRefreshingChat == false) {
					// The flag is set before the request goes out, so any frame in between returns
					// at the top.
					_isRefreshingChat = true;
					string msgOid = PlayerPrefs.GetString("MSG_OID");
					// With no stored MSG_OID, the full list is requested instead, and
					// DidOnChatList clears the flag.
					if(string.IsNullOrEmpty(msgOid) == false) {
						Dictionary<string, object> reqParam = new Dictionary<string, object>();
						reqParam.Add("msg_oid", msgOid);
						reqParam.Add("guild_uid", Main.instance.myPlayerDataManager.playerData.basicData.guildUid);
						NetworkManager.instance.RequestChatNews(reqParam, DidGetChatNews);
					} else {
						NetworkManager.instance.RequestGuildChatList(
							Main.instance.myPlayerDataManager.playerData.basicData.guildUid,
							DidOnChatList);
                    }
                }
			}
		}

        _lastRefreshChatTime = JWWW.instance.serverTimestamp.GetCurrerntTimestamp();
    }

    /// <summary>
    /// Errors still clear the flag and restamp the connected time, so polling pauses for one
    /// caching interval instead of retrying every frame. A not-a-member error clears the local
    /// guild state through BanGuildUser.
    /// </summary>
    private void DidOnChatList(ServerErrorType errorType, object data) {
        if(errorType != ServerErrorType.NO_ERROR) {
			_isRefreshingChat = false;
			Main.instance.myPlayerDataManager.playerData.basicData.SetChatConnectedTime(JWWW.instance.serverTimestamp.GetCurrentServerTimestamp());
			if (errorType == ServerErrorType.GuildNotInMember) {
				BanGuildUser();
			} else {
				NetworkManager.instance.ShowSystemMessageServerError(errorType);
			}
            return;
        }

		_guildChatList = data as List<Player.Basic.BasicData.MsgInfo>;

        if(_guildChatList.Count > 0) {
            // The first entry's msg_oid becomes the stored id that later RequestChatNews calls
            // send. An empty list clears it and the notice id, so the next refresh fetches the
            // full list again.
            string msgOid = _guildChatList[0].msg_oid;
            PlayerPrefs.SetString("MSG_OID", msgOid);
            PlayerPrefs.Save();
            if(NguiController.instance.buildHud != null) {
                NguiController.instance.buildHud.GetComponent<BuildHud>().CheckNewGuildMsg();
            }
        } else {
            PlayerPrefs.SetString("MSG_OID" , string.Empty);
            Main.instance.myPlayerDataManager.playerData.basicData.SetNotifyOid(string.Empty);
            PlayerPrefs.Save();
        }
			
		// The flag is cleared here on success and in the error branch above, the same as in
		// DidGetChatNews.
		_isRefreshingChat = false;
        Main.instance.myPlayerDataManager.playerData.basicData.SetChatConnectedTime(JWWW.instance.serverTimestamp.GetCurrentServerTimestamp());
		CreateChatList();
    }

    /// <summary>
    /// Builds a row for each message by type from the guild pool, then hides every pooled row not
    /// reused this time and refills the pool from all table children. The notice header is rebuilt
    /// first, even when the list is empty.
    /// </summary>
    private void CreateChatList() {
		// 필독 메세지 처리
		CreateNotifyMessage();

        // With no messages, the nothing label is shown and the pool is cleared without touching
        // the rows already in the table.
        if(_guildChatList.Count == 0) {
			nothingLabel.SetActive(true);
			_guildChatListComponentGo.Clear();
			return;
		}

		nothingLabel.SetActive(false);

        // Limits the notify button to one row: the first CHAT message in list order written by
        // this player while they are master.
        bool isCanPush = true;

        for(int i=0;i<_guildChatList.Count;i++) {
            GameObject prefabGo = null;
            switch(_guildChatList[i].type) {
				case GuildMsgType.CHAT:
				case GuildMsgType.ROLE:
				case GuildMsgType.HANDOVER:
				case GuildMsgType.CREATE:
				case GuildMsgType.JOIN:
				case GuildMsgType.LEAVE:
				case GuildMsgType.KICKOUT:
				case GuildMsgType.DONATE:
				case GuildMsgType.GUILDWAR:
					ChatListComponent chat = GetChashedComponent<ChatListComponent>(ChattingTabType.GUILD);
					if(chat == null) {
                        prefabGo = Instantiate(guildChatListComponent) as GameObject;
                        chat = prefabGo.GetComponent<ChatListComponent>();
                    }
                    // The row gets CreateNotifyMessage as a callback, so the row can have the
                    // header redrawn.
                    chat.Init(_guildChatList[i], CreateNotifyMessage);
                    chat.transform.parent = guildChatListTable.transform;
                    chat.transform.localPosition = Vector3.zero;
                    chat.transform.localScale = Vector3.one;
                    chat.name = string.Format("{0}_ChatListComponent", i);
                    chat.notifyButtonGo.SetActive(false);
                    if(_guildChatList[i].type == GuildMsgType.CHAT && isCanPush == true && _guildChatList[i].userInfo.uid == Main.instance.myPlayerDataManager.playerData.userId
                        && Main.instance.myPlayerDataManager.playerData.basicData.isMaster == true) {
                        isCanPush = false;
                        // The button stays hidden when that message is already the current notice.
                        if(_guildChatList[i].msg_oid != Main.instance.myPlayerDataManager.playerData.basicData.notifyOid)
                            chat.notifyButtonGo.SetActive(true);
                    }
                    break;
				case GuildMsgType.HISTORY:
					// History entries reuse the chat row type but never show the notify button.
					ChatListComponent historyChat = GetChashedComponent<ChatListComponent>(ChattingTabType.GUILD);
					if(historyChat == null) {
                        prefabGo = Instantiate(guildChatListComponent) as GameObject;
						historyChat = prefabGo.GetComponent<ChatListComponent>();
                    }
					historyChat.Init(_guildChatList[i], CreateNotifyMessage);
					historyChat.transform.parent = guildChatListTable.transform;
					historyChat.transform.localPosition = Vector3.zero;
					historyChat.transform.localScale = Vector3.one;
					historyChat.name = string.Format("{0}_ChatListComponent", i);
					historyChat.notifyButtonGo.SetActive(false);
					break;
                case GuildMsgType.BATTLELOG:
					// Battle log rows need a ReplayComponent. GetChashedComponent skips pooled
					// chat rows that lack one, so each type takes only its own kind of row from
					// the shared pool.
					ReplayComponent replayComponent = GetChashedComponent<ReplayComponent>(ChattingTabType.GUILD);
                    if(replayComponent == null) {
                        prefabGo = Instantiate(guildReplayComponent) as GameObject;
                        replayComponent = prefabGo.GetComponent<ReplayComponent>();
                    }
                    replayComponent.Init((Player.Basic.BasicData.ReplayMsgInfo)_guildChatList[i]);
                    replayComponent.transform.parent = guildChatListTable.transform;
                    replayComponent.transform.localPosition = Vector3.zero;
                    replayComponent.transform.localScale = Vector3.one;
                    replayComponent.name = string.Format("{0}_ChatListComponent", i);
                    break;
                // Hero entries and unknown types get no row.
                case GuildMsgType.HERO:
                    break;
                default:
                    break;
            }
        }

        // Rows still in the pool were not reused for the current list, so they are hidden; rows
        // just placed were activated by GetChashedComponent.
        for(int i = 0; i < _guildChatListComponentGo.Count; i++) {
            _guildChatListComponentGo[i].SetActive(false);
        }
        _guildChatListComponentGo.Clear();
		// Collecting every child, including the hidden ones, keeps all rows available for the next
		// rebuild.
		for (int i = 0; i < guildChatListTable.transform.childCount; i++) {
			_guildChatListComponentGo.Add(guildChatListTable.transform.GetChild(i).gameObject);
        }

        guildChatListTable.repositionNow = true;
        guildChatListTable.transform.localPosition = new Vector3(guildChatListTable.transform.localPosition.x, guildChatListTable.transform.localPosition.y, guildChatListTable.transform.localPosition.z);
    }

	/// <summary>
	/// Picks the pool for the tab and returns the first live entry that has a T, after activating
	/// it and removing it from the pool. Null entries, including destroyed objects that Unity
	/// reports as null, are skipped but stay in the list. With no match it returns null and the
	/// caller instantiates a prefab.
	/// </summary>
	private T GetChashedComponent<T>(ChattingTabType chatType) where T : Component {
		T returnValue = null;
		List<GameObject> chattingListComponentGo = null;
		switch(chatType) {
			case ChattingTabType.LOCAL:
				chattingListComponentGo = _localChatListComponentGo;
				break;
			case ChattingTabType.GLOBAL:
				chattingListComponentGo = _globalChatListComponentGo;
				break;
			case ChattingTabType.GUILD:
				chattingListComponentGo = _guildChatListComponentGo;
				break;
			case ChattingTabType.BLOCK:
				chattingListComponentGo = _blockUserListComponentGo;
				break;
		}

		if (chattingListComponentGo == null) {
			return returnValue;
		}

		for (int i = 0; i < chattingListComponentGo.Count; i++) {
			if (chattingListComponentGo[i] != null) {
				returnValue = chattingListComponentGo[i].GetComponent<T>();
				if (returnValue != null) {
					returnValue.gameObject.SetActive(true);
					chattingListComponentGo.Remove(returnValue.gameObject);
					return returnValue;
				}
			}
		}

		return returnValue;
	}
	
	/// <summary>
	/// The refreshing flag is cleared and the connected time is reset first, so Update waits one
	/// caching interval before polling again.
	/// </summary>
	private void DidGetChatNews(ServerErrorType errorType, object data) {
		if(errorType != ServerErrorType.NO_ERROR) {
			_isRefreshingChat = false;
			Main.instance.myPlayerDataManager.playerData.basicData.SetChatConnectedTime(JWWW.instance.serverTimestamp.GetCurrentServerTimestamp());
			return;
		}
		
		_isRefreshingChat = false;
        Main.instance.myPlayerDataManager.playerData.basicData.SetChatConnectedTime(JWWW.instance.serverTimestamp.GetCurrentServerTimestamp());			

		Dictionary<string, object> objectToDictionary = data as Dictionary<string, object>;

		// guild master 만 알 수 있는 공지
		int newMsgCount = objectToDictionary.GetInt("new_msg_count");

		// The notice from the reply is adopted only when no notice id is stored in PlayerPrefs.
		// With an empty stored id, the inequality holds for any non-empty notify_id.
		string notifyOid = PlayerPrefs.GetString("NOTIFY_OID");
		if (string.IsNullOrEmpty(notifyOid) == true) {
			string newNotifyOid = objectToDictionary.GetString("notify_id");
			if (notifyOid != newNotifyOid) {
				string notifyMessage = objectToDictionary.GetString("notify_message");
				Main.instance.myPlayerDataManager.playerData.basicData.SetNotifyOid(newNotifyOid);
				Main.instance.myPlayerDataManager.playerData.basicData.SetNotifyMessage(notifyMessage);
			}
		}

		// When the guild tab is hidden, the notice data is kept but no list is fetched.
		if (guildChatListTable == null || guildChatGo.activeSelf == false) {
			return;
		}

		// A full list is fetched when the server reports new messages or when the table has no
		// rows yet.
		if (newMsgCount > 0 || (guildChatListTable.transform != null && guildChatListTable.transform.childCount == 0)) { 
			NetworkManager.instance.RequestGuildChatList(
				Main.instance.myPlayerDataManager.playerData.basicData.guildUid,
				DidOnChatList);
		}
	}

	#endregion

	/* Ban */

	public void BanGuildUser() {
		// Only a player whose guild hall is cached has local guild state to clear here; the ban
		// message is shown in either case.
		if (Main.instance.myPlayerDataManager.playerData.bgData.cachedGuildHall != null) {
			NguiController.instance.RemoveUIGuildInfo();
			NguiController.instance.RemoveGuildWarEffect();

			// A uid of -1 fails the guild check in OnClickGuildChatButton, so the guild tab can no
			// longer be opened.
			Main.instance.myPlayerDataManager.playerData.basicData.guildUid = -1;
			Main.instance.myPlayerDataManager.playerData.troopData.ResetDonationData();
            // With the stored message and notice ids cleared, the next guild list load starts from
            // a full fetch.
            PlayerPrefs.SetString("MSG_OID", string.Empty);
            Main.instance.myPlayerDataManager.playerData.basicData.SetNotifyOid(string.Empty);
            PlayerPrefs.Save();

			Main.instance.myPlayerDataManager.playerData.basicData.ResetUserRankingListConnectedTime();
			Main.instance.myPlayerDataManager.playerData.basicData.ResetGuildRankingListConnectedTime();
			Main.instance.myPlayerDataManager.playerData.basicData.ResetGuildInfoTownConnectedTime();
			Main.instance.myPlayerDataManager.playerData.basicData.ResetGuildInfoConnectedTime();

			// The guild war fields are cleared before SetGuildWarIcon is called, so the icon is
			// rebuilt from the cleared state.
			Main.instance.guildDataManager.guildWarNextTimestamp = 0;
			Main.instance.guildDataManager.isGuildWarRewardGet = false;
			Main.instance.guildDataManager.guildWarStatus = GuildWarStatus.NONE;
			Main.instance.guildDataManager.guildWarGuildStatus = GuildWarGuildStatus.STANDARD;


            // 퇴출 직후 길드원 빌드에 길드전관련된 것 재갱신
            BuildHud buildHud = NguiController.instance.buildHud.GetComponent<BuildHud>();
            if(buildHud != null) {
                buildHud.SetGuildWarIcon();
            }


            RenriVoUtility.DeleteChildObject(guildChatListTable.gameObject, false);
		}

		NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.GuildJoinUserWindow_BanUserMessage), 5.0f);
	}

    #region Guild 상단 메세지 처리

    /// <summary>
    /// With no notice, the default text is shown at the base background height and the push button
    /// is hidden. Otherwise the background grows by the label's relative height times its maximum
    /// font size; for example, relativeSize.y 3 and maxFontSize 24 give 200 + 72 = 272. In that
    /// case the push button is shown only to masters.
    /// </summary>
    public void CreateNotifyMessage() {
        if(string.IsNullOrEmpty(Main.instance.myPlayerDataManager.playerData.basicData.notifyMessage)) {
            notifyLabel.text = LocalizationTable.instance.GetString(LocalizationType.GuildNotification_DefaultValue);
            notifyBackground.transform.localScale = new Vector3(notifyBackground.transform.localScale.x, BACKGROUND_SIZE_Y, notifyBackground.transform.localScale.z);
            pushNotifyButton.gameObject.SetActive(false);
        } else {
            notifyLabel.text = Main.instance.myPlayerDataManager.playerData.basicData.notifyMessage;
            notifyBackground.transform.localScale = new Vector3(notifyBackground.transform.localScale.x, BACKGROUND_SIZE_Y + notifyLabel.relativeSize.y * notifyLabel.maxFontSize, notifyBackground.transform.localScale.z);
            pushNotifyButton.gameObject.SetActive(Main.instance.myPlayerDataManager.playerData.basicData.isMaster);
        }
    }

    #endregion

    /// <summary>
    /// Uses the same blank and unchanged-prompt checks as the other tabs, then sends the filtered
    /// text as a chat message, with GuildMsgType.CHAT sent as its lower-case name.
    /// </summary>
    private void OnClickGuildMsgSendButton() {

		if(string.IsNullOrEmpty(InputGuildMessageLabel.text.Trim()) || string.Equals(InputGuildMessageLabel.text, _defaultInputText)) {  // 빈 문자열일 때.
			NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.GuildJoinUserWindow_MessageGuide), 5.0f);
			return;
		}
		string msg = InputGuildMessageLabel.text;
        msg = BanWordsTable.instance.FilterBanMsg(msg);
        msg = msg.Replace("\n", " ");

        Dictionary<string, object> reqParam = new Dictionary<string, object>();
        reqParam.Add("guild_uid", Main.instance.myPlayerDataManager.playerData.basicData.guildUid);
        reqParam.Add("msg_text", msg);
		reqParam.Add("msg_type", GuildMsgType.CHAT.ToString().ToLower());
		NetworkManager.instance.RequestGuildChatSend(reqParam, DidOnClickMsgSendButton);
	}
	
	/// <summary>
	/// A not-a-member error is dropped silently here, and other errors show a message. On success,
	/// the cached chat time is reset before RefreshGuildChatList, whose branch depends on that
	/// time.
	/// </summary>
	private void DidOnClickMsgSendButton(ServerErrorType errorType, object data) {
		if(errorType != ServerErrorType.NO_ERROR) {
			if(errorType == ServerErrorType.GuildNotInMember) {
                return;
			}
            NetworkManager.instance.ShowSystemMessageServerError(errorType);
			return;
		}

        Main.instance.myPlayerDataManager.playerData.basicData.ResetChatConnectedTime();

		ResetInputMsgLabel(InputGuildMessageLabel, LocalizationTable.instance.GetString(LocalizationType.GuildJoinUserWindow_MessageGuide));

		RefreshGuildChatList();
    }

    /// <summary>
    /// While the push cooldown runs, only a message appears. Otherwise a two-button popup asks to
    /// spend the configured gem amount, which is shown as the confirm button's text.
    /// </summary>
    private void OnClickPushSendButton() {

        long remainingTime = JWWW.instance.serverTimestamp.GetRemainingTime(Main.instance.myPlayerDataManager.playerData.basicData.pushNotifyCoolTime);

        if(remainingTime > 0) {
            NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.GuildNotification_PushCoolTimeSysmessage), 5.0f);
        }
        else {
			TwoButtonPopup.InitArguments initArgs = new TwoButtonPopup.InitArguments();
			initArgs.resourceType = BasePopup.ResourceType.GEM;
			initArgs.titleText = LocalizationTable.instance.GetString(LocalizationType.GuildNotification_PopUpTitle);
			initArgs.descText = LocalizationTable.instance.GetString(LocalizationType.GuildNotification_UesGemDesc);
			initArgs.firstButtonClickHandler = OnClickYesButton;
			initArgs.firstButtonText = ConfigDataTable.instance.guildPushGem.ToString();
			initArgs.secondButtonClickHandler = OnClickNoButton;
			initArgs.secondButtonText = LocalizationTable.instance.GetString(LocalizationType.GuildNotification_PopupNo);
			PopupManager.instance.Enqueue<TwoButtonPopup>(initArgs);       
		}
    }

    /// <summary>
    /// The gems are taken through UseGem before the request is sent. When UseGem returns false, the
    /// popup stays open and a need-gem message is shown.
    /// </summary>
    private void OnClickYesButton(object obj) {

        if(Main.instance.myPlayerDataManager.playerData.basicData.UseGem(ConfigDataTable.instance.guildPushGem))
        {
            NetworkManager.instance.RequestGuildNotifyPush(DidSendPushGuildNotify);
            PopupManager.instance.Dequeue();
        }
        else {
            NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.Popup_NeedGem), 5.0f);
        }
    }

    /// <summary>
    /// On error the push button is hidden. On success the new cooldown from push_cooltime is stored
    /// and the countdown loop started, so the label shows the remaining time.
    /// </summary>
    private void DidSendPushGuildNotify(ServerErrorType errorType, object data) {
        if(errorType != ServerErrorType.NO_ERROR) {
            pushNotifyButton.gameObject.SetActive(false);
            return;
        }

        Dictionary<string, object> objectToDictionary = data as Dictionary<string, object>;
        Main.instance.myPlayerDataManager.playerData.basicData.SetPushNotifyCoolTime(objectToDictionary.GetLong("push_cooltime"));

        FiveRocksManager.instance.TrackUsedGemToSendPush(ConfigDataTable.instance.guildPushGem);

        StartCoroutine(UpdateRemainingPushButton());
    }

    private void OnClickNoButton(object obj) {
        PopupManager.instance.Dequeue();
    }

    #region Ban List

    /// <summary>
    /// Reopening the ban list while it is shown does nothing, so users blocked during that time
    /// appear only when a later open rebuilds the list.
    /// </summary>
    public void OnClickBanListButton() {
        if(banListGo.activeSelf == true) {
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
	/// Builds one row per blocked user from the BLOCK pool, reusing rows like the chat lists do;
	/// the pool then becomes the rows used. The count only numbers the row names.
	/// </summary>
	private void CreateBanList() {
		int count = 0;
		List<GameObject> tempBanListComponentGo = new List<GameObject>();
		foreach(var tempUser in _blockUserDic) {
			GameObject prefabGo = null;
			GlobalChattingBlockUserComponent globalChattingBlockUser = GetChashedComponent<GlobalChattingBlockUserComponent>(ChattingTabType.BLOCK);
			if(globalChattingBlockUser == null) {
				prefabGo = Instantiate(globalChatBlockUserComponent) as GameObject;
				globalChattingBlockUser = prefabGo.GetComponent<GlobalChattingBlockUserComponent>();
			}

			globalChattingBlockUser.Init(tempUser.Value);
			globalChattingBlockUser.transform.parent = globalChatBlockUserListTable.transform;
			globalChattingBlockUser.transform.localPosition = Vector3.zero;
			globalChattingBlockUser.transform.localScale = Vector3.one;
			globalChattingBlockUser.name = string.Format("{0}_blockUser", count);
			tempBanListComponentGo.Add(globalChattingBlockUser.gameObject);

			++count;	// 카운트 증가.
		}

		_blockUserListComponentGo.Clear();
		for(int i = 0; i < tempBanListComponentGo.Count; i++) {
			_blockUserListComponentGo.Add(tempBanListComponentGo[i]);
		}
		globalChatBlockUserListTable.repositionNow = true;

	}

	/// <summary>
	/// Destroys the first row whose component reports a match for uid and then stops, so removing
	/// from the list inside the loop cannot skip entries.
	/// </summary>
	private void RemoveBanList(long uid) {

		for(int i = 0; i < _blockUserListComponentGo.Count; i++) {
			GameObject blockUserComponent = _blockUserListComponentGo[i];
			GlobalChattingBlockUserComponent globalChattingBlockUser = blockUserComponent.GetComponent<GlobalChattingBlockUserComponent>();
			if(globalChattingBlockUser.isRemoveBanUser(uid) == true) {
				blockUserComponent.transform.parent = null;
				_blockUserListComponentGo.Remove(blockUserComponent);
				DestroyObject(blockUserComponent);
				break;
			}
		}
		globalChatBlockUserListTable.repositionNow = true;
	}

	/// <summary>
	/// A duplicate uid is ignored without a message. The row list is not rebuilt here, and this
	/// method does not check the block limit that isEnableBlock() reports.
	/// </summary>
	public void AddBanUser(ChattingUserInfo banUser) {
		if(_blockUserDic.ContainsKey(banUser.uid) == false) {
			NguiController.instance.SystemMessage(string.Format(LocalizationTable.instance.GetString(LocalizationType.GlobalChattingWindow_Blockmessage), banUser.nickname), 5.0f);
			_blockUserDic.Add(banUser.uid, banUser);
		}
	}

	/// <summary>
	/// Unknown uids are ignored. Otherwise the nickname is read for the message before the entry is
	/// removed, and then the matching row is destroyed.
	/// </summary>
	public void RemoveBanUser(long uid) {
		if(_blockUserDic.ContainsKey(uid) == true) {
			string nickName = _blockUserDic[uid].nickname;
			NguiController.instance.SystemMessage(string.Format(LocalizationTable.instance.GetString(LocalizationType.GlobalChattingWindow_UnBlockMessage), nickName), 5.0f);
			_blockUserDic.Remove(uid);
			RemoveBanList(uid);
		}
	}


	/// <summary>
	/// True only when this uid is in the block dictionary; an empty dictionary gives false.
	/// </summary>
	public bool isEnableBlock(long id) {
		if(_blockUserDic.Count != 0) {
			if(_blockUserDic.ContainsKey(id) == true) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// True while fewer users are blocked than the configured maximum: with a maximum of 50, 49
	/// blocked gives true and 50 gives false.
	/// </summary>
	public bool isEnableBlock() {
		if(_blockUserDic.Count < ConfigDataTable.instance.globalChatBanListMaxCount) {
			return true;
		}
		return false;
	}

	#endregion

}
