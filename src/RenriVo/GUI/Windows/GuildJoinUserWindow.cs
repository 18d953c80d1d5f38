/*
 * Drives the guild member window and its four tabs: chat, guild info, guild town and guild search.
 * Each tab handler checks its own box, unchecks the others and activates one tab object. Most tabs
 * then fetch data through NetworkManager and rebuild their lists in a matching Did... callback.
 * The chat and info tabs first re-read the player's guild fields, then run a one-shot handler
 * stored in _refreshMyGuildDataHandler. Connected-time stamps in the player's basic data are
 * compared with caching times from ConfigDataTable, so a tab reuses cached data until it expires.
 * Flags set before the edit or ranking windows open tell Init which tab to show when it runs
 * again.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using RenriVo.AssistantSystem.J;
using RenriVo.Base;
using RenriVo.Controller;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Components;
using RenriVo.GUI.Components.Guild;
using RenriVo.GUI.Hud;
using RenriVo.GUI.Popup;
using RenriVo.GUI.Windows;
using RenriVo.Manager;
using LocalizationSystem;
using Player;
using Player.BanWords;
using Player.Basic;
using static Player.Basic.BasicData;
using Player.Guild;
using Player.Bg;

namespace RenriVo.GUI.Windows
{
	public class GuildJoinUserWindow : BaseWindow
	{
		/// <summary>
		/// Base Y scale of the notice background; CreateNotifyMessage adds the label's text height
		/// on top of it.
		/// </summary>
		const float BACKGROUND_SIZE_Y = 200f;
		const int REFRESH_BUTTON_COOLTIME = 3;

		/// <summary>
		/// Passed to Init; any other argument type makes Init return right after base.Init.
		/// </summary>
		public struct InitArguments
		{
			/// <summary>
			/// Forces the chat tab and resets the chat and guild info timestamps, so both tabs
			/// fetch fresh data.
			/// </summary>
			public bool isNew;
			public bool setFirstTab;
			/// <summary>
			/// Opens the info tab directly, taking precedence over the chat and town tabs.
			/// </summary>
			public bool setGuildInfoTab;
		}

		delegate void RefreshMyGuildDataCallback();
		public delegate void RefreshMyGuildTownDataCallback();

		public GameObject scoreHelpTooltip;
		public GameObject helpButton;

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
		public UICircularGrid guildJoinUserListCircular;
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
		/// Newest chat message id; RequestChatNews uses it as the cursor for messages after it.
		/// Mirrored in PlayerPrefs under "MSG_OID" so it survives between sessions.
		/// </summary>
		private string _msg_oid;
		long _lastRefreshChatTime = -1;
		/// <summary>
		/// Set before EditGuildWindow opens; Init uses it to reload the info tab when the edit was
		/// completed.
		/// </summary>
		bool _isTryingEditGuild = false;
		/// <summary>
		/// Set before the leaderboard window opens so the next Init unchecks the chat tab.
		/// </summary>
		bool _isOpenRankingWindow = false;
		bool _isEditComplete = false;
		bool _isScoreHelpWindowHelpOn = false;
		List<GuildListComponent.GuildListInfo> _guildSearchList = new List<GuildListComponent.GuildListInfo>();
		List<MsgInfo> _guildChatList = new List<MsgInfo>();
		List<GuildUserInfo> _guildUserInfoList = new List<GuildUserInfo>();
		/// <summary>
		/// Placeholder text of whichever input field was set up last: the chat input or the search
		/// input. Send and search compare against it to reject an untouched field.
		/// </summary>
		string _defaultInputText = string.Empty;
		/// <summary>
		/// One-shot continuation run after DidOnRequestReadSelect refreshes the player's guild
		/// fields. It is then cleared, so each tab click triggers its refresh once.
		/// </summary>
		event RefreshMyGuildDataCallback _refreshMyGuildDataHandler;
		public RefreshMyGuildTownDataCallback _refreshMyGuildTownDataHandler;
		Dictionary<string, object> _tempMyPlayerDataDic = new Dictionary<string, object>();
		/// <summary>
		/// Guards against overlapping chat requests. Set when a list or news request is sent,
		/// cleared in both response callbacks.
		/// </summary>
		bool _isRefreshingChat = false;

		/// <summary>
		/// Cleared while a guild town read is in flight so repeated taps send only one request.
		/// </summary>
		bool _isVisitGuildTownAllowed = true;
		/// <summary>
		/// True while UpdateRemainingPushButton is looping; setting it false ends the loop on its
		/// next one-second tick.
		/// </summary>
		bool _isStartCoroutine = false;
		bool _isRefreshInfo = false;

		/// <summary>
		/// Pool of row GameObjects under the chat table. CreateChatList takes rows from it through
		/// GetChashedComponent before instantiating new ones.
		/// </summary>
		List<GameObject> _chatListComponentGo = new List<GameObject>();

		protected override void Update()
		{
			// Polls every frame while the chat tab is open. Once the cached chat is older than
			// chatListCachingTime it refreshes. Example: connected at 1000 with caching time 30
			// refreshes once the server clock passes 1030. The zero check skips the poll until a
			// first load has stamped the time.
			if (this.chatTab.activeSelf
			    && Main.instance.myPlayerDataManager.playerData.basicData.chatListConnectedTime > 0
			    && JWWW.instance.serverTimestamp.GetDuration(Main.instance.myPlayerDataManager.playerData.basicData.chatListConnectedTime
				                                             + ConfigDataTable.instance.chatListCachingTime) > 0)
			{
				this.RefreshChatList();
			}
		}

		/// <summary>
		/// Runs on each open of the window. It resets the per-open guards, then applies any pending
		/// edit or ranking outcome. It shows or hides the mode-dependent buttons, then opens the
		/// tab chosen by the arguments or by the checkbox state left from the last open.
		/// </summary>
		public override void Init(object windowInitArg)
		{
			base.Init(windowInitArg);

			if (!(windowInitArg is InitArguments)) return;
			InitArguments args = (InitArguments)windowInitArg;

			this._isVisitGuildTownAllowed = true;
			this._isRefreshingChat = false;

			// Returning from EditGuildWindow: a completed edit invalidates the guild info cache.
			// The info tab is hidden first so OnClickInfoTabButton does not return early on its
			// activeSelf check.
			if (this._isTryingEditGuild)
			{
				this._isTryingEditGuild = false;
				this.chatTabButton.isChecked = false;

				if (this._isEditComplete)
				{
					this._isEditComplete = false;
					Main.instance.myPlayerDataManager.playerData.basicData.ResetGuildInfoConnectedTime();
					this.infoTab.SetActive(false);
					this.OnClickInfoTabButton();
					return;
				}
			}

			if (this._isOpenRankingWindow)
			{
				this._isOpenRankingWindow = false;
				this.chatTabButton.isChecked = false;
			}

			// Leave, visit-town and donate buttons are hidden while the game is already in GUILD
			// or GUILD_FORT mode.
			bool isLeaveGuildShow = Main.instance.gameMode != Main.GameModeType.GUILD && Main.instance.gameMode != Main.GameModeType.GUILD_FORT;
			bool isDonationGoldWindowShow = Main.instance.gameMode != Main.GameModeType.GUILD && Main.instance.gameMode != Main.GameModeType.GUILD_FORT;

			if (leaveGuildButton != null)
			{
				leaveGuildButton.SetActive(isLeaveGuildShow);
			}

			if (gotoGuildVillageButton != null)
			{
				gotoGuildVillageButton.SetActive(isDonationGoldWindowShow);
			}

			if (donateResourceButton != null)
			{
				donateResourceButton.SetActive(isDonationGoldWindowShow);
			}

			if (args.isNew)
			{
				this.chatTabButton.isChecked = true;
				Main.instance.myPlayerDataManager.playerData.basicData.ResetChatConnectedTime();
				Main.instance.myPlayerDataManager.playerData.basicData.ResetGuildInfoConnectedTime();
			}

			// The info tab wins over the chat and town checks. This holds even when isNew has just
			// checked the chat box, because OnClickInfoTabButton unchecks it.
			if (args.setGuildInfoTab || this.infoTabButton.isChecked)
			{
				this.OnClickInfoTabButton();
				return;
			}

			if (this.chatTabButton.isChecked)
			{
				// With no chat loaded yet, the tab is hidden so OnClickChatTabButton does not stop
				// at its activeSelf check and runs the full setup.
				if (Main.instance.myPlayerDataManager.playerData.basicData.chatListConnectedTime == 0)
				{
					this.chatTab.SetActive(false);
				}
				this.OnClickChatTabButton();
			}

			if (this.townTabButton.isChecked)
			{
				this.OnClickTownTabButton();
			}

			DeactivateScoreHelpWindow();
		}

		public override void Close()
		{
			base.Close();
			this._isStartCoroutine = false;
			DeactivateScoreHelpWindow();
		}

		#region Handle Method

		[Beebyte.Obfuscator.SkipRename]
		void OnClickCloseButton()
		{
			WindowManager.instance.PopWindow(null);
		}

		[Beebyte.Obfuscator.SkipRename]
		void OnClickMsgSendButton()
		{
			// Rejects a blank message or the untouched placeholder. The trimmed text is checked
			// for blankness, but the untrimmed text is what gets sent.
			if (string.IsNullOrEmpty(this.InputMessageLabel.text.Trim()) || string.Equals(this.InputMessageLabel.text, this._defaultInputText))
			{
				NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.GuildJoinUserWindow_MessageGuide), 5f);
				return;
			}

			var msg_text = this.InputMessageLabel.text;
			// Banned words are filtered and newlines flattened to spaces before sending. msg_type
			// is the lower-cased enum name, "chat".
			msg_text = BanWordsTable.instance.FilterBanMsg(msg_text);
			msg_text = msg_text.Replace("\n", " ");

			Dictionary<string, object> dic = new Dictionary<string, object>();
			dic.Add("guild_uid", Main.instance.myPlayerDataManager.playerData.basicData.guildUid);
			dic.Add("msg_text", msg_text);
			dic.Add("msg_type", GuildMsgType.CHAT.ToString().ToLower());

			NetworkManager.instance.RequestGuildChatSend(dic, DidOnClickMsgSendButton);
		}

		/// <summary>
		/// On success the input is reset to the placeholder and the chat list is reloaded. The busy
		/// flag is cleared first so RefreshChatList is not skipped. The panel is then scrolled back
		/// to the top, where the newest messages sit. A not-a-member error re-reads the player's
		/// guild fields instead of showing an error.
		/// </summary>
		void DidOnClickMsgSendButton(ServerErrorType errorType, object data)
		{
			if (errorType == ServerErrorType.SUCCESS)
			{
				Main.instance.myPlayerDataManager.playerData.basicData.ResetChatConnectedTime();

				this.InputMessageLabel.text = LocalizationTable.instance.GetString(LocalizationType.GuildJoinUserWindow_MessageGuide);
				this._defaultInputText = this.InputMessageLabel.text;
				this._isRefreshingChat = false;
				this.RefreshChatList();

				UIDraggablePanel draggablePanel = this.guildChatListTable.transform.parent.GetComponent<UIDraggablePanel>();
				if (draggablePanel != null)
				{
					draggablePanel.SetDragAmount(0,0,false);
				}
			}
			else if (errorType == ServerErrorType.GuildNotInMember)
			{
				RefreshMyGuildData();
			}
			else
			{
				NetworkManager.instance.ShowSystemMessageServerError(errorType);
			}
		}

		[Beebyte.Obfuscator.SkipRename]
		void OnClickRegisterNotificationButton()
		{

		}

		#endregion


		#region Chat Tab Button Handle Method

		[Beebyte.Obfuscator.SkipRename]
		public void OnClickChatTabButton()
		{
			// Starts the push-cooldown countdown only when one is not already running, so
			// reopening the chat tab does not stack loops.
			if (!this._isStartCoroutine)
			{
				StartCoroutine(UpdateRemainingPushButton());
			}

			if (chatTab.activeSelf)
			{
				return;
			}

			this.helpButton.SetActive(false);

			DeactivateWindowHelp();
			DeactivateScoreHelpWindow();

			this.chatTabButton.isChecked = true;
			this.infoTabButton.isChecked = false;
			this.townTabButton.isChecked = false;
			this.searchTabButton.isChecked = false;

			this.chatTab.SetActive(true);
			this.infoTab.SetActive(false);
			this.townTab.SetActive(false);
			this.searchTab.SetActive(false);

			this.InputMessageLabel.text = LocalizationTable.instance.GetString(LocalizationType.GuildJoinUserWindow_MessageGuide);
			this._defaultInputText = this.InputMessageLabel.text;

			// Compares the server notice id held by guildDataManager with the one stored locally
			// and shows the notice if it changed.
			ChackNotifyMsg(Main.instance.guildDataManager.notifyOid);

			// The chat list is loaded only after the player's guild fields are re-read, so
			// guildUid and isMaster are current when rows are built.
			this._refreshMyGuildDataHandler = this.RefreshChatList;
			RefreshMyGuildData();
		}

		public void RefreshMyGuildData()
		{
			NetworkManager.instance.RequestReadSelect(this.DidOnRequestReadSelect);
		}

		/// <summary>
		/// Copies whichever guild keys the server returned into the player's basic data; missing
		/// keys leave the old values. On failure it returns before the pending handler, which stays
		/// set until a later successful read.
		/// </summary>
		public void DidOnRequestReadSelect(ServerErrorType errorType, Dictionary<string, object> dic)
		{
			if (errorType != ServerErrorType.SUCCESS)
			{
				return;
			}

			var basicDataDic = dic.GetObject("basicData") as Dictionary<string, object>;
			if (basicDataDic != null)
			{
				if (basicDataDic.ContainsKey("guildUid"))
				{
					Main.instance.myPlayerDataManager.playerData.basicData.guildUid = basicDataDic.GetLong("guildUid");
				}

				if (basicDataDic.ContainsKey("isMaster"))
				{
					Main.instance.myPlayerDataManager.playerData.basicData.isMaster = basicDataDic.GetBool("isMaster");
				}

				if (basicDataDic.ContainsKey("GUILD_ROLE"))
				{
					Main.instance.myPlayerDataManager.playerData.basicData.guildRole = basicDataDic.GetString("GUILD_ROLE");
				}

				if (basicDataDic.ContainsKey("GUILD_NAME"))
				{
					Main.instance.myPlayerDataManager.playerData.basicData.guildName = basicDataDic.GetString("GUILD_NAME");
				}

				if (basicDataDic.ContainsKey("GUILD_SYMBOL"))
				{
					Main.instance.myPlayerDataManager.playerData.basicData.guildSymbol = basicDataDic.GetString("GUILD_SYMBOL");
				}
			}

			if (this._refreshMyGuildDataHandler != null)
			{
				this._refreshMyGuildDataHandler();
				this._refreshMyGuildDataHandler = null;
			}
		}

		/// <summary>
		/// Handles the server saying the player is no longer a member. Local guild state, the chat
		/// cursor, the notice id, the cached timestamps and the guild war status are cleared only
		/// when a guild hall is cached. The message and closing every window happen in all cases.
		/// </summary>
		public void BanGuildUser()
		{
			if (Main.instance.myPlayerDataManager.playerData.bgData.cachedGuildHall != null)
			{
				NguiController.instance.RemoveUIGuildInfo();
				NguiController.instance.RemoveGuildWarEffect();

				Main.instance.myPlayerDataManager.playerData.basicData.guildUid = -1;
				Main.instance.myPlayerDataManager.playerData.troopData.ResetDonationData();

				PlayerPrefs.SetString("MSG_OID", string.Empty);
				this._msg_oid = string.Empty;
				Main.instance.guildDataManager.SetNotifyOid(string.Empty);
				PlayerPrefs.Save();

				Main.instance.myPlayerDataManager.playerData.basicData.ResetUserRankingListConnectedTime();
				Main.instance.myPlayerDataManager.playerData.basicData.ResetGuildRankingListConnectedTime();
				Main.instance.myPlayerDataManager.playerData.basicData.ResetGuildInfoTownConnectedTime();
				Main.instance.myPlayerDataManager.playerData.basicData.ResetGuildInfoConnectedTime();

				Main.instance.guildDataManager.guildWarNextTimestamp = 0;
				Main.instance.guildDataManager.isGuildWarRewardGet = false;
				Main.instance.guildDataManager.guildWarStatus = GuildWarStatus.NONE;
				Main.instance.guildDataManager.guildWarGuildStatus = GuildWarGuildStatus.STANDARD;

				var buildHud = NguiController.instance.buildHud.GetComponent<BuildHud>();
				if (buildHud != null)
				{
					buildHud.SetGuildWarIcon();
				}
			}

			NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.GuildJoinUserWindow_BanUserMessage));
			WindowManager.instance.PopAllWindow();
		}

		/// <summary>
		/// Chooses how to reload chat. With no timestamp it fetches the full list. With an expired
		/// cache it asks for news after the stored message id, or for the full list when no id is
		/// known. A fresh cache sends nothing.
		/// </summary>
		public void RefreshChatList()
		{
			if (this._isRefreshingChat)
			{
				return;
			}

			if (Main.instance.myPlayerDataManager.playerData.basicData.chatListConnectedTime == 0)
			{
				this._isRefreshingChat = true;
				NetworkManager.instance.RequestGuildChatList(Main.instance.myPlayerDataManager.playerData.basicData.guildUid, DidOnChatList);

			}
			else
			{
				long duration = JWWW.instance.serverTimestamp.GetDuration(Main.instance.myPlayerDataManager.playerData.basicData.chatListConnectedTime);
				if (duration > ConfigDataTable.instance.chatListCachingTime)
				{
					this._isRefreshingChat = true;

					// Falls back to the id saved in PlayerPrefs when the in-memory cursor is
					// empty, for example after a restart.
					if (string.IsNullOrEmpty(this._msg_oid))
					{
						this._msg_oid = PlayerPrefs.GetString("MSG_OID");
					}

					if (!string.IsNullOrEmpty(this._msg_oid))
					{
						Dictionary<string, object> dic = new Dictionary<string, object>();
						dic.Add("msg_oid", this._msg_oid);
						dic.Add("guild_uid", Main.instance.myPlayerDataManager.playerData.basicData.guildUid);
						NetworkManager.instance.RequestChatNews(dic, DidGetChatNews);
					}
					else
					{
						NetworkManager.instance.RequestGuildChatList(Main.instance.myPlayerDataManager.playerData.basicData.guildUid, DidOnChatList);
					}
				}
			}

			this._lastRefreshChatTime = JWWW.instance.serverTimestamp.GetCurrerntTimestamp();
		}

		/// <summary>
		/// Rebuilds the chat table from _guildChatList, reusing pooled row objects where possible.
		/// Rows are named by list index with two digits, for example index 3 becomes "03", and the
		/// table is sorted. HERO and unknown message types get no row.
		/// </summary>
		void CreateChatList()
		{
			CreateNotifyMessage();

			if (this._guildChatList.Count == 0)
			{
				this.nothingLabel.SetActive(true);
				this._chatListComponentGo.Clear();
				return;
			}

			this.nothingLabel.SetActive(false);

			GameObject chatListComponentInstance = null;
			ChatListComponent chatListComponent = null;
			ReplayComponent replayComponent = null;

			bool isFirst = true;

			for (int i = 0; i < this._guildChatList.Count; ++i)
			{
				switch (this._guildChatList[i].type)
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
							chatListComponentInstance = Instantiate(this.guildChatListComponent) as GameObject;
							chatListComponent = chatListComponentInstance.GetComponent<ChatListComponent>();
						}

						chatListComponent.Init(this._guildChatList[i], CreateNotifyMessage);
						chatListComponent.transform.parent = this.guildChatListTable.transform;
						chatListComponent.transform.localPosition = Vector3.zero;
						chatListComponent.transform.localScale = Vector3.one;
						chatListComponent.name = string.Format("{0:D2}", i);

						chatListComponent.notifyButtonGo.SetActive(false);

						// Because the list is sorted newest first, this finds the master's newest
						// own chat message. That row alone offers the notify button, unless it is
						// already the current notice.
						if (this._guildChatList[i].type == GuildMsgType.CHAT && isFirst)
						{
							if (this._guildChatList[i].userInfo.uid == Main.instance.myPlayerDataManager.playerData.userId
							    && Main.instance.myPlayerDataManager.playerData.basicData.isMaster)
							{
								isFirst = false;
								if (this._guildChatList[i].msg_oid != Main.instance.guildDataManager.notifyOid)
								{
									chatListComponent.notifyButtonGo.SetActive(true);
								}
							}
						}
						break;

					case GuildMsgType.HISTORY:
						chatListComponent = GetChashedComponent<ChatListComponent>();
						if (chatListComponent == null)
						{
							chatListComponentInstance = Instantiate(this.guildChatListComponent) as GameObject;
							chatListComponent = chatListComponentInstance.GetComponent<ChatListComponent>();
						}

						chatListComponent.Init(this._guildChatList[i], CreateNotifyMessage);
						chatListComponent.transform.parent = this.guildChatListTable.transform;
						chatListComponent.transform.localPosition = Vector3.zero;
						chatListComponent.transform.localScale = Vector3.one;
						chatListComponent.name = string.Format("{0:D2}", i);

						chatListComponent.notifyButtonGo.SetActive(false);
						break;

					case GuildMsgType.BATTLELOG:
						replayComponent = GetChashedComponent<ReplayComponent>();
						if (replayComponent == null)
						{
							chatListComponentInstance = Instantiate(this.guildReplayComponent) as GameObject;
							replayComponent = chatListComponentInstance.GetComponent<ReplayComponent>();
						}
						// BATTLELOG entries are expected to be ReplayMsgInfo instances; the cast
						// fails for any other MsgInfo.
						replayComponent.Init((ReplayMsgInfo)this._guildChatList[i]);
						replayComponent.transform.parent = this.guildChatListTable.transform;
						replayComponent.transform.localPosition = Vector3.zero;
						replayComponent.transform.localScale = Vector3.one;
						replayComponent.name = string.Format("{0:D2}", i);
						break;
					case GuildMsgType.HERO:
						break;

					default:
						break;
				}
			}

			// Pooled rows not taken by the loop above are hidden. The pool is then rebuilt from
			// every child of the table, active or not, so the next rebuild can reuse them all.
			for (int j = 0; j < this._chatListComponentGo.Count; ++j)
			{
				this._chatListComponentGo[j].SetActive(false);
			}

			this._chatListComponentGo.Clear();

			for (int k = 0; k < this.guildChatListTable.transform.childCount; ++k)
			{
				this._chatListComponentGo.Add(this.guildChatListTable.transform.GetChild(k).gameObject);
			}

			this.guildChatListTable.sorted = true;
			this.guildChatListTable.repositionNow = true;
			this.guildChatListTable.transform.localPosition = new Vector3(this.guildChatListTable.transform.localPosition.x, this.guildChatListTable.transform.localPosition.y, this.guildChatListTable.transform.localPosition.z);
		}

		/// <summary>
		/// Takes the first pooled object that carries a T component, activates it and removes it
		/// from the pool so it cannot be handed out twice. Returns null when none has T.
		/// </summary>
		T GetChashedComponent<T>() where T : Component
		{
			T componentResults = null;

			for (int i = 0; i < this._chatListComponentGo.Count; ++i)
			{
				componentResults = this._chatListComponentGo[i].GetComponent<T>();
				if (componentResults != null)
				{
					componentResults.gameObject.SetActive(true);
					this._chatListComponentGo.Remove(componentResults.gameObject);
					return componentResults;
				}
			}

			return componentResults;
		}

		/// <summary>
		/// Acts only when the server id is non-empty and differs from the one stored under
		/// "NOTIFY_OID". It then stores the new id, redraws the notice and calls OnClickHelpButton
		/// unless currentAnimatorTriggerName is already "on".
		/// </summary>
		void ChackNotifyMsg(string serverNotifyOID)
		{
			var notifyOid = PlayerPrefs.GetString("NOTIFY_OID");
			if (notifyOid != serverNotifyOID && !string.IsNullOrEmpty(serverNotifyOID))
			{
				Main.instance.guildDataManager.SetNotifyOid(serverNotifyOID);
				CreateNotifyMessage();

				if (currentAnimatorTriggerName != "on")
				{
					OnClickHelpButton();
				}
			}
		}

		/// <summary>
		/// The busy flag is cleared before any early return, so a failed request does not block
		/// later refreshes. On success the chat time is stamped and any notice is applied. The full
		/// list is fetched only when there are new messages or the table has no rows yet.
		/// </summary>
		void DidGetChatNews(ServerErrorType errorType, object data)
		{
			this._isRefreshingChat = false;

			if (errorType != ServerErrorType.SUCCESS || data == null)
			{
				return;
			}

			Main.instance.myPlayerDataManager.playerData.basicData.SetChatConnectedTime(JWWW.instance.serverTimestamp.GetCurrentServerTimestamp());
			var dic = data as Dictionary<string, object>;

			var messageCount = dic.GetInt("new_msg_count");

			string notifyOid = string.Empty;
			string notifyMessage = string.Empty;
			if (dic.ContainsKey("notify_id"))
			{
				notifyOid = dic.GetString("notify_id");
			}

			if (dic.ContainsKey("notify_message"))
			{
				notifyMessage = dic.GetString("notify_message");
				Main.instance.guildDataManager.SetNotifyMessage(notifyMessage);
			}

			ChackNotifyMsg(notifyOid);

			if (messageCount > 0 || this.guildChatListTable.transform.childCount == 0)
			{
				NetworkManager.instance.RequestGuildChatList(Main.instance.myPlayerDataManager.playerData.basicData.guildUid, DidOnChatList);
			}
		}

		/// <summary>
		/// On success it replaces the list, saves the newest message id as the news cursor and
		/// clears the HUD's new-message count. It then stamps the chat time and rebuilds the table.
		/// An empty list clears the cursor and the notice id as well.
		/// </summary>
		void DidOnChatList(ServerErrorType errorType, object data)
		{
			this._isRefreshingChat = false;

			if (errorType != ServerErrorType.SUCCESS)
			{
				if (errorType == ServerErrorType.GuildNotInMember)
				{
					this.BanGuildUser();
				}
				else
				{
					NetworkManager.instance.ShowSystemMessageServerError(errorType);
				}

				return;
			}

			this._guildChatList = data as List<MsgInfo>;

			// Comparator arguments are swapped to sort newest first. Example: created times 10,
			// 30, 20 become 30, 20, 10, so index 0 is the newest message.
			this._guildChatList.Sort((cmp2, cmp1) => cmp1.createdTime.CompareTo(cmp2.createdTime));

			if (this._guildChatList.Count > 0)
			{
				this._msg_oid = this._guildChatList[0].msg_oid;
				PlayerPrefs.SetString("MSG_OID", this._msg_oid);
				PlayerPrefs.Save();

				if (NguiController.instance.buildHud != null)
				{
					var buildHud = NguiController.instance.buildHud.GetComponent<BuildHud>();

					buildHud.CheckNewGuildMsg(0);
				}
			}
			else
			{
				PlayerPrefs.SetString("MSG_OID", string.Empty);
				this._msg_oid = string.Empty;
				Main.instance.guildDataManager.SetNotifyOid(string.Empty);
				PlayerPrefs.Save();
			}

			Main.instance.myPlayerDataManager.playerData.basicData.SetChatConnectedTime(JWWW.instance.serverTimestamp.GetCurrentServerTimestamp());

			this.CreateChatList();
		}



		/// <summary>
		/// Shows the guild notice or the default text and sizes the background to fit. The push
		/// button appears only for the master and only when a notice exists.
		/// </summary>
		public void CreateNotifyMessage()
		{
			var guildDataMananger = Main.instance.guildDataManager;


			if (string.IsNullOrEmpty(guildDataMananger.notifyMessage))
			{
				notifyLabel.text = LocalizationTable.instance.GetString(LocalizationType.GuildNotification_DefaultValue);
				notifyBackground.transform.localScale = new Vector3(notifyBackground.transform.localScale.x, BACKGROUND_SIZE_Y, notifyBackground.transform.localScale.z);
				this.pushNotifyButton.gameObject.SetActive(false);
			}
			else
			{
				notifyLabel.text = guildDataMananger.notifyMessage;
				// Height grows with the label's line count. Example: relativeSize.y 2 and
				// maxFontSize 20 give 200 + 40 = 240.
				notifyBackground.transform.localScale = new Vector3(notifyBackground.transform.localScale.x
					                                           , BACKGROUND_SIZE_Y + notifyLabel.relativeSize.y * notifyLabel.maxFontSize
					                                           , notifyBackground.transform.localScale.z);
				this.pushNotifyButton.gameObject.SetActive(Main.instance.myPlayerDataManager.playerData.basicData.isMaster);
			}
		}

		#endregion


		#region Push Button

		[Beebyte.Obfuscator.SkipRename]
		void OnClickPushSendButton()
		{
			// While the server cooldown is still running, only a message is shown and no popup
			// opens.
			long time = JWWW.instance.serverTimestamp.GetRemainingTime(Main.instance.guildDataManager.pushNotifyCoolTime);

			if (time > 0)
			{
				NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.GuildNotification_PushCoolTimeSysmessage), 5F);
				return;
			}

			TwoButtonPopup.InitArguments args;
			args = new TwoButtonPopup.InitArguments();
			args.resourceType = BasePopup.ResourceType.GEM;
			args.titleText = LocalizationTable.instance.GetString(LocalizationType.GuildNotification_PopUpTitle);
			args.descText = LocalizationTable.instance.GetString(LocalizationType.GuildNotification_UesGemDesc);
			args.firstButtonClickHandler = OnClickYesButton;
			args.firstButtonText = ConfigDataTable.instance.guildPushGem.ToString();
			args.secondButtonClickHandler = OnClickNoButton;
			args.secondButtonText = LocalizationTable.instance.GetString(LocalizationType.GuildNotification_PopupNo);

			PopupManager.instance.Enqueue<TwoButtonPopup>(args, BasePopup.PopupType.NORMAL);
		}

		[Beebyte.Obfuscator.SkipRename]
		void OnClickYesButton(object obj)
		{
			// The gem cost is deducted locally first. The push request is sent and the popup
			// closed only if the deduction succeeds; otherwise the popup stays open behind the
			// warning.
			if (Main.instance.myPlayerDataManager.playerData.basicData.UseGem(ConfigDataTable.instance.guildPushGem))
			{
				NetworkManager.instance.RequestGuildNotifyPush(DidSendPushGuildNotify);
				PopupManager.instance.Dequeue();
			}
			else
			{
				NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.Popup_NeedGem), 5F);
			}
		}

		[Beebyte.Obfuscator.SkipRename]
		void OnClickNoButton(object obj)
		{
			PopupManager.instance.Dequeue();
		}

		/// <summary>
		/// Any failure hides the push button. On success the server's cooldown is stored and a
		/// countdown loop starts to show it on the button.
		/// </summary>
		void DidSendPushGuildNotify(ServerErrorType errorType, object data)
		{
			if (errorType != ServerErrorType.SUCCESS)
			{
				this.pushNotifyButton.gameObject.SetActive(false);
				return;
			}

			var resultDic = data as Dictionary<string, object>;
			var guild = Main.instance.guildDataManager;
			guild.SetPushNotifyCoolTime(resultDic.GetLong("push_cooltime"));
			FiveRocksManager.instance.TrackUsedGemToSendPush(ConfigDataTable.instance.guildPushGem);
			StartCoroutine(UpdateRemainingPushButton());
		}

		/// <summary>
		/// Shows the push button only to the master; for others the flag is cleared so the loop
		/// never runs. Every second the label shows the remaining cooldown. When it hits zero, the
		/// label returns to the push text and the loop ends. Close also ends it by clearing the
		/// flag.
		/// </summary>
		IEnumerator UpdateRemainingPushButton()
		{
			this._isStartCoroutine = true;

			if (Main.instance.myPlayerDataManager.playerData.basicData.isMaster)
			{
				this.pushNotifyButton.gameObject.SetActive(true);
			}
			else
			{
				this.pushNotifyButton.gameObject.SetActive(false);
				this._isStartCoroutine = false;
			}

			while (this._isStartCoroutine)
			{
				yield return new WaitForSeconds(1f);

				long remaining = JWWW.instance.serverTimestamp.GetRemainingTime(Main.instance.guildDataManager.pushNotifyCoolTime);

				if (remaining > 0)
				{
					this.pushNotifyLabel.text = JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(remaining);
				}
				else
				{
					this._isStartCoroutine = false;
					this.pushNotifyLabel.text = LocalizationTable.instance.GetString(LocalizationType.GuildNotification_Push);
				}
			}
		}

		#endregion


		#region Info Tab Button Handle Method

		/// <summary>
		/// All four tabs are hidden here, including info. CreateGuildInfoList shows the info tab
		/// once the data is ready, and only if the info box is still checked.
		/// </summary>
		[Beebyte.Obfuscator.SkipRename]
		public void OnClickInfoTabButton()
		{
			this.helpButton.SetActive(true);
			DeactivateWindowHelp();
			DeactivateScoreHelpWindow();

			if (infoTab.activeSelf)
			{
				return;
			}

			this.chatTabButton.isChecked = false;
			this.infoTabButton.isChecked = true;
			this.townTabButton.isChecked = false;
			this.searchTabButton.isChecked = false;

			this.chatTab.SetActive(false);
			this.infoTab.SetActive(false);
			this.townTab.SetActive(false);
			this.searchTab.SetActive(false);

			bool isLeaveGuildShow = Main.instance.gameMode != Main.GameModeType.GUILD && Main.instance.gameMode != Main.GameModeType.GUILD_FORT;

			if (leaveGuildButton != null)
			{
				leaveGuildButton.SetActive(isLeaveGuildShow);
			}

			this._refreshMyGuildDataHandler = this.RefreshGuildInfo;
			RefreshMyGuildData();
		}

		/// <summary>
		/// Reuses cached guild data while it is fresh and fetches otherwise. Example: with a
		/// caching time of 60, an age of 45 rebuilds from myGuildData and an age of 75 requests
		/// again.
		/// </summary>
		public void RefreshGuildInfo()
		{
			if (Main.instance.myPlayerDataManager.playerData.basicData.guildInfoConnectedTime == 0L)
			{
				NetworkManager.instance.RequestGuildInfo(Main.instance.myPlayerDataManager.playerData.basicData.guildUid, DidOnRequestGuildInfo);
			}
			else
			{
				var duration = JWWW.instance.serverTimestamp.GetDuration(Main.instance.myPlayerDataManager.playerData.basicData.guildInfoConnectedTime);
				if (duration > ConfigDataTable.instance.guildInfoCachingTime)
				{
					NetworkManager.instance.RequestGuildInfo(Main.instance.myPlayerDataManager.playerData.basicData.guildUid, DidOnRequestGuildInfo);
				}
				else
				{
					this.CreateGuildInfoList();
				}
			}
		}

		/// <summary>
		/// Stores the fetched guild into myGuildData and stamps the info time before building the
		/// tab. A not-a-member error drops the guild locally.
		/// </summary>
		public void DidOnRequestGuildInfo(ServerErrorType errorType, object data)
		{
			if (errorType != ServerErrorType.SUCCESS)
			{
				if (errorType == ServerErrorType.GuildNotInMember)
				{
					this.BanGuildUser();
				}
				else
				{
					NetworkManager.instance.ShowSystemMessageServerError(errorType);
				}
				return;
			}

			var resultDic = data as Dictionary<string, object>;

			Main.instance.guildDataManager.myGuildData.DeserializeGuildInfo(resultDic);
			Main.instance.myPlayerDataManager.playerData.basicData.SetGuildInfoConnectedTime(JWWW.instance.serverTimestamp.GetCurrentServerTimestamp());

			this.CreateGuildInfoList();
		}

		/// <summary>
		/// Creates only as many member rows as the circular panel can show. OnItemChangeHandler
		/// rebinds those rows to other members while scrolling. Example: 30 members in a panel
		/// fitting 8 gives 8 rows, and a recycled row moved to index 12 shows member 12.
		/// </summary>
		public void CreateGuildInfoList()
		{
			RenriVoUtility.DeleteChildObject(this.guildJoinUserListCircular.gameObject, true);

			this.SetGuildDesc();

			this.editButton.SetActive(false);

			if (this.infoTabButton.isChecked)
			{
				this.infoTab.SetActive(true);
			}

			if (Main.instance.myPlayerDataManager.playerData.basicData.isMaster)
			{
				this.editButton.SetActive(true);
				guildRankingText.text = LocalizationTable.instance.GetString(LocalizationType.GuildInfoWindow_AdTitle);
			}
			else
			{
				guildRankingText.text = LocalizationTable.instance.GetString(LocalizationType.GuildJoinUserWindow_LeaderBoard);
			}

			// A null member list keeps the previous list rather than clearing it.
			if (Main.instance.guildDataManager.myGuildData.memberList != null)
			{
				this._guildUserInfoList = Main.instance.guildDataManager.myGuildData.memberList;
			}

			// 사용할 수 있는 아템 갯수만큼 스크롤에 아이템 생성
			int maxCount = Mathf.Min(this._guildUserInfoList.Count, this.guildJoinUserListCircular.GetMaxObjectCountIndPanel());
			for (int i = 0; i < maxCount; ++i)
			{
				// 길드원 리스트 추가
				var userInfoInstance = Instantiate(this.joinUserListComponent) as GameObject;
				GuildJoinUserListComponent userInfoscript = userInfoInstance.GetComponent<GuildJoinUserListComponent>();
				userInfoscript.Init(this._guildUserInfoList[i]);
				userInfoscript.transform.parent = this.guildJoinUserListCircular.transform;
				userInfoscript.transform.localPosition = Vector3.zero;
				userInfoscript.transform.localScale = Vector3.one;
			}

			if (this.guildInfoTabButtonGrid != null)
			{
				this.guildInfoTabButtonGrid.repositionNow = true;
			}

			this.guildJoinUserListCircular.onItemChangeHandler = this.OnItemChangeHandler;
			this.guildJoinUserListCircular.ArrangeChildObjects(0);
		}

		/// <summary>
		/// Returns false, leaving the row unbound, for indexes past the member list or for inactive
		/// rows.
		/// </summary>
		bool OnItemChangeHandler(GameObject obj, int index)
		{
			if (index < this._guildUserInfoList.Count)
			{
				if (obj.activeSelf)
				{
					var userInfoscript = obj.GetComponent<GuildJoinUserListComponent>();
					userInfoscript.Init(this._guildUserInfoList[index]);
					return true;
				}
			}
			return false;
		}

		void SetGuildDesc()
		{
			GuildData guildData = Main.instance.guildDataManager.myGuildData;

			// A rank of zero or below, or a null name, leaves the label's previous text in place.
			if (guildData.guildRank > 0)
			{
				this.guildRank.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.GuildJoinUserWindow_RankText), guildData.guildRank);
			}

			if (guildData.guildName != null)
			{
				this.guildName.text = guildData.guildName;
			}

			SetDetailGuildDesc(this.guildDetailDesc, Main.instance.guildDataManager.myGuildData.guildDesc);
			this.guildRequiredTrophy.text = Main.instance.guildDataManager.myGuildData.requiredTrophy.ToString();

			// Any guild type other than PUBLIC is shown as closed.
			if (guildData.guildType == GuildType.PUBLIC)
			{
				this.guildType.text = LocalizationTable.instance.GetString(LocalizationType.GuildGuestWindow_GuildType_Open);
			}
			else
			{
				this.guildType.text = LocalizationTable.instance.GetString(LocalizationType.GuildGuestWindow_GuildType_Closed);
			}

			this.guildTotalUser.text = string.Format("{0}/{1}", guildData.memberCount, 50);
			this.guildScore.text = guildData.totalTrophy.ToString();
			this.guildImage.mainTexture = guildData.guildSymbolTexture as Texture;
		}

		/// <summary>
		/// An empty or null description falls back to the localized default text.
		/// </summary>
		void SetDetailGuildDesc(UILabel desclabel, string descText)
		{
			string convertText = descText;
			if (string.IsNullOrEmpty(descText))
			{
				convertText = LocalizationTable.instance.GetString(LocalizationType.GuildInfoWindow_GuildDefaultDesc);
			}

			if (desclabel != null)
			{
				desclabel.text = convertText;
			}

		}

		#endregion


		#region Edit Button Method

		[Beebyte.Obfuscator.SkipRename]
		public void OnClickEditButton()
		{
			// Read by Init when this window comes back after EditGuildWindow. DidEditGuildComplete
			// marks whether the edit actually finished.
			this._isTryingEditGuild = true;

			EditGuildWindow.InitArguments args;
			args = new EditGuildWindow.InitArguments();
			args.editCompleteCallback = DidEditGuildComplete;
			WindowManager.instance.PushWindow<EditGuildWindow>(args, true);
		}

		public void DidEditGuildComplete()
		{
			this._isEditComplete = true;
		}

		#endregion


		#region Rank Button Method

		[Beebyte.Obfuscator.SkipRename]
		public void OnClickShowRankButton()
		{
			// The master gets the promotion popup, which is allowed only for public guilds. Other
			// members open the leaderboard.
			if (Main.instance.myPlayerDataManager.playerData.basicData.isMaster)
			{
				if (Main.instance.guildDataManager.myGuildData.guildType == GuildType.PUBLIC)
				{
					PopupManager.instance.Enqueue<GuildPromotionPopup>(null, BasePopup.PopupType.NORMAL);
				}
				else
				{
					NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_AdImpossible), 5F);
				}
			}
			else
			{
				var info = new GuildLeaderBoardWindow.InitArguments();
				info.tabType = GuildLeaderBoardWindow.TabType.GUILD_RANKING;

				this._isOpenRankingWindow = true;
				WindowManager.instance.PushWindow<GuildLeaderBoardWindow>(info);
			}
		}

		#endregion


		#region Leave Button Method

		[Beebyte.Obfuscator.SkipRename]
		public void OnClickLeaveButton()
		{
			PopupManager.instance.ShowMessageYesNo(LocalizationType.GuildJoinUserWindow_LeavePopup_Title, LocalizationType.GuildJoinUserWindow_LeavePopup_Desc, RequestLeaveGuild);
		}

		/// <summary>
		/// Closes the confirmation popup before sending the leave request.
		/// </summary>
		public void RequestLeaveGuild(object arg)
		{
			PopupManager.instance.Dequeue();
			NetworkManager.instance.RequestGuildLeave(Main.instance.guildDataManager.myGuildData.guildUid, DidOnRequestGuildLeave);
		}

		/// <summary>
		/// On success it clears cached rankings and guild timestamps, removes the guild HUD and
		/// donation data, and resets guild war state. It also swaps this window for the guest
		/// window.
		/// </summary>
		public void DidOnRequestGuildLeave(ServerErrorType errorType, object data)
		{
			if (errorType != ServerErrorType.SUCCESS)
			{
				NetworkManager.instance.ShowSystemMessageServerError(errorType);
				return;
			}

			NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.Guild_GuildLeaveMessage));

			Main.instance.myPlayerDataManager.playerData.basicData.ResetUserRankingListConnectedTime();
			Main.instance.myPlayerDataManager.playerData.basicData.ResetGuildRankingListConnectedTime();
			Main.instance.myPlayerDataManager.playerData.basicData.ResetGuildInfoTownConnectedTime();
			Main.instance.myPlayerDataManager.playerData.basicData.ResetGuildInfoConnectedTime();

			Main.instance.myPlayerDataManager.playerData.basicData.guildUid = -1;

			NguiController.instance.RemoveUIGuildInfo();
			NguiController.instance.RemoveGuildWarEffect();

			Main.instance.myPlayerDataManager.playerData.troopData.ResetDonationData();

			OnClickCloseButton();
			WindowManager.instance.PushWindow<GuildGuestWindow>(null, true);

			Main.instance.guildDataManager.guildWarNextTimestamp = 0;
			Main.instance.guildDataManager.isGuildWarRewardGet = false;
			Main.instance.guildDataManager.guildWarStatus = GuildWarStatus.NONE;
			Main.instance.guildDataManager.guildWarGuildStatus = GuildWarGuildStatus.STANDARD;

			var buildHud = NguiController.instance.buildHud.GetComponent<BuildHud>();
			if (buildHud != null)
			{
				buildHud.SetGuildWarIcon();
			}
		}

		/// <summary>
		/// Both paths re-enable the visit button. On success it syncs the action log, starts the
		/// loading HUD, clears timers and exits the build controller into GUILD mode with the town
		/// data.
		/// </summary>
		void ResponseGuildTownRead(ServerErrorType errorType, Dictionary<string, object> data)
		{
			if (errorType != ServerErrorType.SUCCESS)
			{
				this._isVisitGuildTownAllowed = true;
				NetworkManager.instance.ShowSystemMessageServerError(errorType);
				return;
			}

			NetworkManager.instance.SyncActionLogData(null, true, false);

			StartCoroutine(NguiController.instance.ActivateLoadingHud(NguiController.LoadingType.BUILD, 0, true));
			TimerManager.instance.Clear();

			Main.instance.buildController.Exit(Main.GameModeType.GUILD, data);
			this._isVisitGuildTownAllowed = true;
		}

		#endregion


		#region Town Button Method

		[Beebyte.Obfuscator.SkipRename]
		public void OnClickTownTabButton()
		{
			// Requested before the activeSelf check, so clicking an already open town tab still
			// refreshes it once the cache has expired.
			RequestGuildTownInfo();

			if (this.townTab.activeSelf)
			{
				return;
			}

			this.helpButton.SetActive(true);
			DeactivateWindowHelp();
			DeactivateScoreHelpWindow();

			this.chatTabButton.isChecked = false;
			this.infoTabButton.isChecked = false;
			this.townTabButton.isChecked = true;
			this.searchTabButton.isChecked = false;

			this.chatTab.SetActive(false);
			this.infoTab.SetActive(false);
			this.townTab.SetActive(true);
			this.searchTab.SetActive(false);
		}

		/// <summary>
		/// Uses its own town timestamp but the same caching time and the same guild info request as
		/// the info tab.
		/// </summary>
		void RequestGuildTownInfo()
		{
			if (Main.instance.myPlayerDataManager.playerData.basicData.guildInfoTownConnectedTime == 0L)
			{
				NetworkManager.instance.RequestGuildInfo(Main.instance.myPlayerDataManager.playerData.basicData.guildUid, DidOnRequestGuildTownInfo);
			}
			else
			{
				var duration = JWWW.instance.serverTimestamp.GetDuration(Main.instance.myPlayerDataManager.playerData.basicData.guildInfoTownConnectedTime);
				if (duration > ConfigDataTable.instance.guildInfoCachingTime)
				{
					NetworkManager.instance.RequestGuildInfo(Main.instance.myPlayerDataManager.playerData.basicData.guildUid, DidOnRequestGuildTownInfo);
				}
				else
				{
					this.CreateGuildTownInfo();
				}
			}
		}

		public void DidOnRequestGuildTownInfo(ServerErrorType errorType, object data)
		{
			if (errorType != ServerErrorType.SUCCESS)
			{
				if (errorType == ServerErrorType.GuildNotInMember)
				{
					this.BanGuildUser();
				}
				else
				{
					NetworkManager.instance.ShowSystemMessageServerError(errorType);
				}
				return;
			}

			var resultDic = data as Dictionary<string, object>;

			Main.instance.guildDataManager.myGuildData.DeserializeGuildInfo(resultDic);
			Main.instance.myPlayerDataManager.playerData.basicData.SetGuildInfoTownConnectedTime(JWWW.instance.serverTimestamp.GetCurrentServerTimestamp());

			this.CreateGuildTownInfo();
		}

		/// <summary>
		/// Rebuilds the town hall thumbnail, the labels and the buff rows from myGuildData. The
		/// thumbnail table is indexed by level minus one, so level 1 reads entry 0.
		/// </summary>
		void CreateGuildTownInfo()
		{
			RenriVoUtility.DeleteChildObject(this.guildThumbnail, true);
			GuildData guildData = Main.instance.guildDataManager.myGuildData;

			var thumbnailObj = Instantiate(BgTable.instance.bgProductTablesForSearch[BgType.GUILDTOWNHALL][guildData.guildTownhallLevel - 1].thumbnailPrefab) as GameObject;
			if (thumbnailObj != null)
			{
				thumbnailObj.transform.parent = this.guildThumbnail.transform;
				thumbnailObj.transform.localScale = Vector3.one;
				thumbnailObj.transform.localPosition = Vector3.one;
			}

			this.guildTownLevelLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.GuildTownInfo_Level), guildData.guildTownhallLevel);
			this.guildTownStarLabel.text = guildData.guildStar.ToString();
			this.guildTownGemLabel.text = guildData.guildGem.ToString();
			this.guildTownAccumulationUsedGem.text = guildData.usedGuildGem.ToString();
			// Gold and nectar are shown as one total, for example 1200 + 300 shows "1500".
			this.guildTownResourcesAmount.text = (guildData.guildGold + guildData.guildNectar).ToString();

			RenriVoUtility.DeleteChildObject(this.troopBuffInfoGrid.gameObject, true);
			foreach (var tempBuff in guildData.activeBuffList)
			{
				var instance = Instantiate(ResourceManager.instance.LoadResource<GameObject>("GUIPrefabs/GuildBuffTroopInfoButton")) as GameObject;
				instance.transform.parent = this.troopBuffInfoGrid.transform;
				instance.transform.localPosition = Vector3.one;
				instance.transform.localScale = Vector3.one;
				instance.GetComponent<GuildBuffTroopInfoComponent>().Init(tempBuff);
			}
			this.troopBuffInfoGrid.repositionNow = true;
			this._isRefreshInfo = false;
			// Resets the buff panel's scroll after the grid has had time to reposition.
			StartCoroutine(this.RefreshList(this.troopBuffInfoGrid.transform.parent));
		}

		[Beebyte.Obfuscator.SkipRename]
		void OnClickGuildTownButton()
		{
			if (!this._isVisitGuildTownAllowed)
			{
				return;
			}

			this._isVisitGuildTownAllowed = false;

			NetworkManager.instance.RequestMyGuildTownRead(GuildTownType.TOWN, ResponseGuildTownRead);
		}

		[Beebyte.Obfuscator.SkipRename]
		void OnClickDonationResourcesButton()
		{
			// Donation needs the player's town hall at least at minDonateTownHallLevel. The popup
			// calls RequestGuildTownInfo afterwards so the town tab can reload.
			if(Main.instance.myPlayerDataManager.playerData.bgData.GetTownHallLevel() >= ConfigDataTable.instance.minDonateTownHallLevel)
			{
				ResourcesDonationPopup.InitArguments args;
				args.callback = RequestGuildTownInfo;
				PopupManager.instance.Enqueue<ResourcesDonationPopup>(args, BasePopup.PopupType.NORMAL);
			}
			else
			{
				NguiController.instance.SystemMessage(string.Format(LocalizationTable.instance.GetString(LocalizationType.GuildTownInfo_CanNotDonate), ConfigDataTable.instance.minDonateTownHallLevel));
			}
		}

		#endregion


		#region Search Button Method

		[Beebyte.Obfuscator.SkipRename]
		public void OnClickSearchTabButton()
		{
			if (this.searchTab.activeSelf)
			{
				return;
			}

			this.helpButton.SetActive(false);
			DeactivateWindowHelp();
			DeactivateScoreHelpWindow();

			this.chatTabButton.isChecked = false;
			this.infoTabButton.isChecked = false;
			this.townTabButton.isChecked = false;
			this.searchTabButton.isChecked = true;

			this.chatTab.SetActive(false);
			this.infoTab.SetActive(false);
			this.townTab.SetActive(false);
			this.searchTab.SetActive(true);

			// The search placeholder becomes _defaultInputText, and results from any earlier
			// search are removed.
			this.searchInputNameLabel.text = LocalizationTable.instance.GetString(LocalizationType.GuildUnrepairedWindow_FindGuildName);
			this._defaultInputText = this.searchInputNameLabel.text;
			RenriVoUtility.DeleteChildObject(this.guildSearchListGrid.gameObject);
		}

		[Beebyte.Obfuscator.SkipRename]
		void OnClickSearchButton()
		{
			// Rejects blank input, the placeholder or text shorter than 2 characters. Example: "A"
			// is rejected and "Ab" is sent.
			if (string.IsNullOrEmpty(this.searchInputNameLabel.text.Trim()) || string.Equals(this.searchInputNameLabel.text, this._defaultInputText) || this.searchInputNameLabel.text.Length < 2)
			{
				NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.Guild_GuildNameLengthError));
				return;
			}

			NetworkManager.instance.RequestFindGuild(this.searchInputNameLabel.text, this.DidOnClickSearchButton);
		}

		/// <summary>
		/// Clears old result rows before checking the new list, so an empty or null result leaves
		/// the grid empty. For each result one row is added, then the grid is repositioned and
		/// scrolled to the top.
		/// </summary>
		void DidOnClickSearchButton(ServerErrorType errorType, object data)
		{
			if (errorType != ServerErrorType.SUCCESS)
			{
				NetworkManager.instance.ShowSystemMessageServerError(errorType);
				return;
			}

			RenriVoUtility.DeleteChildObject(this.guildSearchListGrid.gameObject);

			if (this._guildSearchList != null) this._guildSearchList.Clear();
			this._guildSearchList = data as List<GuildListComponent.GuildListInfo>;

			if (this._guildSearchList == null || this._guildSearchList.Count == 0)
			{
				NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.Guild_SearchErrorNoname));
				return;
			}

			for (int i = 0; i < this._guildSearchList.Count; i++)
			{
				var instance = Instantiate(this.guildSearchListComponent) as GameObject;
				GuildListComponent script = instance.GetComponent<GuildListComponent>();
				script.Init(this._guildSearchList[i]);
				script.transform.parent = this.guildSearchListGrid.transform;
				script.transform.localPosition = Vector3.zero;
				script.transform.localScale = Vector3.one;
			}

			this.guildSearchListGrid.repositionNow = true;
			StartCoroutine(this.RefreshList(this.guildSearchListGrid.transform.parent));
		}

		#endregion


		#region ScoreHelp

		[Beebyte.Obfuscator.SkipRename]
		void OnClickScoreHelpButton()
		{
			// Toggles the tooltip between its "on" and "off" triggers. The state flag flips only
			// when an Animator is present.
			var animator = this.scoreHelpTooltip.GetComponent<Animator>();
			if (animator != null)
			{
				if (this._isScoreHelpWindowHelpOn)
				{
					animator.SetTrigger("off");
				}
				else
				{
					animator.SetTrigger("on");
				}

				this._isScoreHelpWindowHelpOn = !this._isScoreHelpWindowHelpOn;
			}
		}

		#endregion


		#region Guild Battle Method
		[Beebyte.Obfuscator.SkipRename]
		void OnClickGuildWarApplyButton()
		{
			WindowManager.instance.PushWindow<GuildWarSelectUserWindow>(null, true);
		}
		#endregion

		#region Guild Protector
		[Beebyte.Obfuscator.SkipRename]
		void OnClickUpdateProtector()
		{
		}
		#endregion

		/// <summary>
		/// Snaps the tooltip to the end of its "off" state at once. Playing at normalized time 1
		/// and updating the animator applies the final pose without waiting a frame. It then marks
		/// the tooltip as hidden.
		/// </summary>
		private void DeactivateScoreHelpWindow()
		{
			var scoreHelpAnimator = this.scoreHelpTooltip.GetComponent<Animator>();
			if (scoreHelpAnimator != null)
			{
				this.scoreHelpTooltip.SetActive(true);
				scoreHelpAnimator.Play("off", 0, 1);
				scoreHelpAnimator.Update(Time.deltaTime);
				this._isScoreHelpWindowHelpOn = false;
			}
		}

		/// <summary>
		/// Waits two frames so the grid reposition requested by the caller has run. It then scrolls
		/// the panel to the top, skipping a destroyed or inactive target.
		/// </summary>
		public IEnumerator RefreshList(Transform targetTrans)
		{
			yield return null;
			yield return null;

			if (targetTrans != null && targetTrans.gameObject.activeInHierarchy)
			{
				targetTrans.GetComponent<UIDraggablePanel>().SetDragAmount(0, 0, false);
			}
		}

		/// <summary>
		/// Dismisses the front popup; the popup's callback argument is ignored.
		/// </summary>
		private void ClosePopupHandler(object arg)
		{
			PopupManager.instance.Dequeue();
		}
	}
}
