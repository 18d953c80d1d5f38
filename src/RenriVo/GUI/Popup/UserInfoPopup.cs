/*
 * Shows another player's profile in a popup and offers the friend, guild, chat-block and training
 * actions the local player may take on them. Init stores the InitArguments and hides the frame. It
 * then starts a chain of callbacks: a read of the local player's basic data, a friend-list
 * refresh, and a cache lookup or server request for the target profile, which ends in
 * CreateUserInfo filling labels and choosing visible buttons. Button handlers queue confirmation
 * popups through PopupManager, send server requests, and on success update caches, local guild
 * fields or the current window. Most handlers read the shared _userInfo and _initArgs, so they
 * depend on the chain having completed.
 */
using UnityEngine;
using System.Collections.Generic;
using Player.Guild;
using Player.Social;
using RenriVo.AssistantSystem.J;
using LocalizationSystem;
using RenriVo.Base;
using RenriVo.Controller;
using RenriVo.Manager;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Windows;

namespace RenriVo.GUI.Popup
{
	/// <summary>
	/// Popup for one user's profile; the frame stays hidden until CreateUserInfo has a loaded
	/// _userInfo to show.
	/// </summary>
	public class UserInfoPopup : BasePopup 
	{
	#region Fields
		/// <summary>
		/// Thirty days in milliseconds; CreateUserInfo adds it to lastInteractionTime and compares
		/// the sum with the current server timestamp, so older interactions show the "none" text.
		/// </summary>
		private const long Month = 2592000000L; // 60 * 60 * 24 * 30 * 1000
		/// <summary>
		/// Callback type for the visit button; its argument is whatever
		/// InitArguments.visitButtonArg held.
		/// </summary>
		public delegate void VisitUserDelegate(object arg);
		/// <summary>
		/// Copied from InitArguments in CreateUserInfo, only when visitButton exists;
		/// OnClickVisitButton invokes it.
		/// </summary>
		public event VisitUserDelegate visitUserButtonClickHandler;
		
		/// <summary>
		/// Cleared by Init and set after the first visit callback, so further taps in the same
		/// opening do nothing.
		/// </summary>
		bool _visitButtonClicked = false;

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
		/// <summary>
		/// Init moves it to x = -120 when opened from chat, where the block button is also shown,
		/// and back to the origin otherwise.
		/// </summary>
		public GameObject buttonGo; //{원정대원}{직위}{인사하기} 버튼들이 붙어있는 오브젝트
		public GameObject blockChatUserButtonGo; // 유저채팅차단버튼
		/// <summary>
		/// Shown only when the target belongs to the local player's guild and the game is in BUILD
		/// mode.
		/// </summary>
		public GameObject traniningButtonGo;

		/// <summary>
		/// Argument handed to the visit callback; it is the same value the rest of the class
		/// unboxes as the target's uid.
		/// </summary>
		object _visitDelegateParam;
		/// <summary>
		/// Copied from InitArguments.isWaitingFriend; when true, UpdateFriendButtonUI shows the
		/// disabled waiting button instead of the friend button.
		/// </summary>
		bool _isWaitingFriend = false;
	#endregion
		/// <summary>
		/// Target profile, taken from the social cache or built from a server response; handlers
		/// that read it rely on the load chain having finished.
		/// </summary>
		Player.Guild.GuildUserInfo _userInfo;
		/// <summary>
		/// Arguments from the last successful Init; later steps read the target uid and the opening
		/// context from here.
		/// </summary>
		InitArguments _initArgs;

		/// <summary>
		/// Passed to Init as its object argument; any other argument makes Init stop right after
		/// the base call.
		/// </summary>
		public struct InitArguments
		{
			public VisitUserDelegate visitUserButtonClickHandler;
			/// <summary>
			/// Must be a boxed long: GetUserInfoData and the success handlers unbox it with (long),
			/// which throws for a boxed int or any other type.
			/// </summary>
			public object visitButtonArg;
			public bool isWaitingFriend;
			public bool isOpenedGuildInfoWindow; //닉네임을 누른곳이 원정대 정보 창인지 확인
			/// <summary>
			/// When true, Init shows the chat-block button and CreateUserInfo checks the block
			/// state in the current GlobalChattingWindow.
			/// </summary>
			public bool isOpenedChattingWindow;	
		}

		#region Init & Refresh Functions
		/// <summary>
		/// Resets per-opening state and starts the load chain; nothing is shown until that chain
		/// reaches CreateUserInfo.
		/// </summary>
		public override void Init(object arg)
		{
			base.Init(arg);
			// A null or non-InitArguments arg returns here without hiding the frame or loading
			// anything.
			if(!(arg is InitArguments)){
				return;
			}

			// Kept hidden while requests are pending, so labels from a previous opening or
			// half-filled content are not shown.
			frame.SetActive(false);

			_initArgs =(InitArguments) arg;
			// Re-arms the visit button for this opening.
			_visitButtonClicked = false;

			if(_initArgs.isOpenedChattingWindow){
				buttonGo.transform.localPosition = new Vector3(-120f,0,0);
				blockChatUserButtonGo.SetActive(true);
			}else{
				buttonGo.transform.localPosition = Vector3.zero;
				blockChatUserButtonGo.SetActive(false);
			}
			// First link of the chain: own basic data, then friend list, then target profile, each
			// step started from the previous step's callback.
			RefreshMyBasicData();
		}

		/// <summary>
		/// Fetches the local player's basic data so the guild fields used by the button logic are
		/// current; DidOnRequestReadSelect continues the chain.
		/// </summary>
		public void RefreshMyBasicData(){
			NetworkManager.instance.RequestReadSelect(DidOnRequestReadSelect);
		}

		public void DidOnRequestReadSelect(ServerErrorType errorType, Dictionary<string, object> dic){

			// On a failed read the chain stops here with no message, and the frame stays hidden.
			if(errorType != ServerErrorType.DONE){
				return;
			}
			
			// Each field below is copied only when its key is present, so a missing key leaves the
			// previous local value unchanged.
			Dictionary<string, object> basicDataDictionary = dic.GetObject<string, object>("basicData") as Dictionary<string, object>;
			
			if(basicDataDictionary != null){
				
				if(basicDataDictionary.ContainsKey("guildUid")){ 
					// Stored as a long; CreateUserInfo and the guild handlers compare it with the
					// target's guildUid to decide same-guild actions.
					Controller.Main.instance.myPlayerDataManager.playerData.basicData.guildUid = System.Convert.ToInt64(basicDataDictionary.GetLong<string, object>("guildUid")); 				
				}
				
				if(basicDataDictionary.ContainsKey("isMaster")){
					Controller.Main.instance.myPlayerDataManager.playerData.basicData.isMaster = basicDataDictionary.GetBool<string, object>("isMaster");					
				}
				if(basicDataDictionary.ContainsKey("GUILD_ROLE")){
					Controller.Main.instance.myPlayerDataManager.playerData.basicData.guildRole = basicDataDictionary.GetString<string, object>("GUILD_ROLE");
				}
				if(basicDataDictionary.ContainsKey("GUILD_NAME")){
					Controller.Main.instance.myPlayerDataManager.playerData.basicData.guildName = basicDataDictionary.GetString<string, object>("GUILD_NAME");
				}
				if(basicDataDictionary.ContainsKey("GUILD_SYMBOL")){
					Controller.Main.instance.myPlayerDataManager.playerData.basicData.guildSymbol = basicDataDictionary.GetString<string, object>("GUILD_SYMBOL");
				}
			}
			// Runs whenever the request succeeded, even if basicData was absent from the response.
			GetFriendList();
		}

		/// <summary>
		/// Refreshes the friend list so IsFriend in UpdateFriendButtonUI reflects the server, then
		/// continues with GetUserInfoData as the refresh callback.
		/// </summary>
		public void GetFriendList(){
			Main.instance.myPlayerDataManager.playerData.socialData.RefreshFriendList(GetUserInfoData); 
		}

		/// <summary>
		/// Uses the cached profile when it is younger than ConfigDataTable.userInfoCachingTime,
		/// otherwise asks the server; both paths end in CreateUserInfo.
		/// </summary>
		public void GetUserInfoData()
		{
			// Unboxing throws here if visitButtonArg is not a boxed long.
			long userUid = (long)_initArgs.visitButtonArg;

			// Age is the server-time duration since lastCachedTime, compared in the same units as
			// the config value; for example, with a caching time of 60000, an entry aged 30000 is
			// reused and one aged 90000 is fetched again.
			if(Main.instance.myPlayerDataManager.playerData.socialData.isExistCachingUser(userUid) &&
					JWWW.instance.serverTimestamp.GetDuration(Main.instance.myPlayerDataManager.playerData.socialData.GetCachingUser(userUid).lastCachedTime) < ConfigDataTable.instance.userInfoCachingTime){
					_userInfo = Main.instance.myPlayerDataManager.playerData.socialData.GetCachingUser(userUid);
					CreateUserInfo();
			}else{
				NetworkManager.instance.RequestUserInfo(userUid, DidOnRequestUserInfo);
			}
		}

		/// <summary>
		/// Shows the frame and fills labels and button visibility from _userInfo, the local
		/// player's guild data and the opening context, then delegates guild and friend buttons to
		/// the two Update methods.
		/// </summary>
		public void CreateUserInfo()
		{ 
			frame.SetActive(true);

			_isWaitingFriend = _initArgs.isWaitingFriend;

			if(nicknameLabel != null){
				nicknameLabel.text = _userInfo.nickName;
			}
			
			if(levelLabel != null){
				levelLabel.text = _userInfo.level.ToString();
			}
			
			if(trophyLabel != null){
				trophyLabel.text = _userInfo.trophy.ToString();
			}
			
			if(guildnameLabel != null){
				// A guildUid of 0 or below means no guild; SetNoGuildUserInfo then fills both the
				// symbol and the name label.
				if(_userInfo.guildUid > 0){
					guildnameLabel.text = _userInfo.guildName;

					Controller.Main.instance.myPlayerDataManager.playerData.basicData.OutGuildTextureImage(guildSymbol, _userInfo.guildIconName);
				}else{			
					Controller.Main.instance.myPlayerDataManager.playerData.basicData.SetNoGuildUserInfo(guildSymbol, guildnameLabel);
				}
			}
			
			if(lastVisitTimeLabel != null){
				// For example, with a last interaction at T, the elapsed text is shown at T plus
				// 10 days, and at T plus 31 days the "none" text is shown.
				if (_userInfo.lastInteractionTime + Month > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
				{
					// GetDuration gives the time elapsed since the interaction, formatted as a
					// short string; an empty result also falls back to the "none" text.
					string remainingTime = JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(JWWW.instance.serverTimestamp.GetDuration(_userInfo.lastInteractionTime), false);
					
					if(string.IsNullOrEmpty(remainingTime)){
						lastVisitTimeLabel.text = LocalizationTable.instance.GetString(LocalizationType.FriendWindow_LastInteractionNone);
					}else{
						lastVisitTimeLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.FriendWindow_LastInteraction), remainingTime);
					}
					
				}else{
					lastVisitTimeLabel.text = LocalizationTable.instance.GetString(LocalizationType.FriendWindow_LastInteractionNone);
				}
			}
			
			// Callback and argument are stored only when the visit button exists; otherwise
			// OnClickVisitButton finds no handler.
			if(visitButton != null){
				_visitDelegateParam = _initArgs.visitButtonArg;
				visitUserButtonClickHandler = _initArgs.visitUserButtonClickHandler;
			}

			// GuildInfoButton
			if(guildInfoButton != null){
				long guildUid = _userInfo.guildUid;

				if(guildUid > 0){ // if guildUid is bigger than 0, Active GuildInfoButton
					// A master viewing a member of their own guild gets the position-change button
					// in place of guild info.
					if(Controller.Main.instance.myPlayerDataManager.playerData.basicData.isMaster == true && guildUid == Controller.Main.instance.myPlayerDataManager.playerData.basicData.guildUid){
						changePositionButton.gameObject.SetActive(true);
						guildInfoButton.gameObject.SetActive(false);
						guildInfoButtonDisabled.gameObject.SetActive(false);
					}else{
						changePositionButton.gameObject.SetActive(false);
						guildInfoButton.gameObject.SetActive(true);
						guildInfoButtonDisabled.gameObject.SetActive(false);
					}
				}else{ // else, Disabled Button
					changePositionButton.gameObject.SetActive(false);
					guildInfoButton.gameObject.SetActive(false);
					guildInfoButtonDisabled.gameObject.SetActive(true);
					guildInfoButtonDisabled.enabled = false;
				}
			}

				// 채팅 중인경우에는 차단버튼을 넣음.
			if(_initArgs.isOpenedChattingWindow){
				// 만약 글로벌 채팅창인 경우라면 차단 유저인지 확인해서 구별.
				GlobalChattingWindow window = WindowManager.instance.curWindow as GlobalChattingWindow;
				// When the current window is not a GlobalChattingWindow, the block button keeps
				// whatever enabled state it had before.
				if(window != null){
					if(window.isEnableBlock(_userInfo.uid)){
						blockChatUserButtonGo.GetComponent<UIImageButton>().isEnabled = false;
					}else{
						blockChatUserButtonGo.GetComponent<UIImageButton>().isEnabled = true;
					}
				}
			}

			// Training needs the target in the local player's own guild, as held by
			// guildDataManager, and BUILD mode; otherwise the button is hidden.
			if(_userInfo.guildUid > 0 && _userInfo.guildUid == Main.instance.guildDataManager.myGuildData.guildUid && Controller.Main.instance.gameMode == Controller.Main.GameModeType.BUILD){
				traniningButtonGo.SetActive(true);
			}else{
				traniningButtonGo.SetActive(false);
			}

			
			// The target's role is parsed from guildStatus, a localized string, while the local
			// role is parsed from the server string in basicData.
			GuildUserRoleType userRole = Main.instance.myPlayerDataManager.playerData.basicData.GetGuildRoleFromLocalizationString(_userInfo.guildStatus);
			UpdateGuildActionButtonUI(userRole);

			// Friend buttons are set last, independently of the guild buttons.
			UpdateFriendButtonUI();
		}

		/// <summary>
		/// A pending request, from the InitArguments flag or the requested list, shows the disabled
		/// waiting button. Otherwise a single button reads as delete for friends and as request for
		/// others, and OnClickManageFriendButton uses the same IsFriend test.
		/// </summary>
		public void UpdateFriendButtonUI()
		{
			if(_isWaitingFriend == true ||
					Main.instance.myPlayerDataManager.isAlreadyRequestFriend(_userInfo.uid)){
				manageFriendButton.gameObject.SetActive(false);
				manageFriendWaitingButton.gameObject.SetActive(true);
				manageFriendWaitingButton.enabled = false;
			}else{
				manageFriendButton.gameObject.SetActive(true);
				manageFriendWaitingButton.gameObject.SetActive(false);

				if(Main.instance.myPlayerDataManager.playerData.socialData.IsFriend(_userInfo.uid)){
					manageFriendButtonLabel.text = LocalizationTable.instance.GetString(LocalizationType.FriendDeletePopup_Title);
				}else{
					manageFriendButtonLabel.text = LocalizationTable.instance.GetString(LocalizationType.FriendWindow_RequestButton);
				}
			}
		}

		/// <summary>
		/// Picks invite and ban buttons by local role. NEWBIE and MEMBER get neither. ELITE, VICE
		/// and MASTER can invite repaired users without a guild. VICE can ban same-guild MEMBER or
		/// NONE targets, and MASTER can ban anyone else in the guild; any other role leaves the
		/// buttons unchanged.
		/// </summary>
		public void UpdateGuildActionButtonUI(GuildUserRoleType targetUserRole)
		{
			// The local role comes from the server string copied by DidOnRequestReadSelect, so it
			// reflects the latest read.
			GuildUserRoleType myRole = Main.instance.myPlayerDataManager.playerData.basicData.GetGuildRoleFromServerString(Main.instance.myPlayerDataManager.playerData.basicData.guildRole);

			switch(myRole){
				case GuildUserRoleType.NEWBIE:
				case GuildUserRoleType.MEMBER:
					banButton.gameObject.SetActive(false);
					inviteButton.gameObject.SetActive(false);
					inviteButtonDisabled.gameObject.SetActive(false);
				break;

				case GuildUserRoleType.ELITE:
					// An unrepaired target gets the disabled invite button, whose handler then
					// shows the reason.
					if(_userInfo.isRepaired){
						if(_userInfo.guildUid <= 0 ){ // Invite
							inviteButton.gameObject.SetActive(true);
							inviteButtonDisabled.gameObject.SetActive(false);
							banButton.gameObject.SetActive(false);
						}else{// 이미 가입된 경우는 버튼 표시 안함
							inviteButton.gameObject.SetActive(false);
							inviteButtonDisabled.gameObject.SetActive(true);
							banButton.gameObject.SetActive(false);
						}
					}else{ // Not Repaired Case
						// 수락 받을 필요가 없으니 버튼 표시는 하지 않지만, 눌러보게 함.
						inviteButton.gameObject.SetActive(false);
						inviteButtonDisabled.gameObject.SetActive(true);
						banButton.gameObject.SetActive(false);
					}
					
					break;
								
				case GuildUserRoleType.VICE:
					if(_userInfo.isRepaired){
						if(_userInfo.guildUid <= 0){ // Invite
							inviteButton.gameObject.SetActive(true);
							inviteButtonDisabled.gameObject.SetActive(false);
							banButton.gameObject.SetActive(false);
						}else{// 이미 가입된 경우는 버튼 표시 안함
							// The ban needs the same guild and a target role of MEMBER or NONE, so
							// a vice cannot ban elites, other vices or the master.
							if(Main.instance.myPlayerDataManager.playerData.basicData.guildUid == _userInfo.guildUid && (targetUserRole == GuildUserRoleType.MEMBER || targetUserRole == GuildUserRoleType.NONE)){
								// 부단장인 경우 밴버튼 활성화. 대상이 같은 길드원이고, 길드원이거나 직위가 없는 경우
								banButton.gameObject.SetActive(true);
								inviteButton.gameObject.SetActive(false);
								inviteButtonDisabled.gameObject.SetActive(false);
							}else{
								inviteButton.gameObject.SetActive(false);
								inviteButtonDisabled.gameObject.SetActive(true);
								banButton.gameObject.SetActive(false);
							}				
						}
					}else{ // Not Repaired Case
						// 수락 받을 필요가 없으니 버튼 표시는 하지 않지만, 눌러보게 함.
						inviteButton.gameObject.SetActive(false);
						inviteButtonDisabled.gameObject.SetActive(true);
						banButton.gameObject.SetActive(false);
					}					
				break;
				
				case GuildUserRoleType.MASTER:
					if(_userInfo.isRepaired){	
						if(_userInfo.guildUid <= 0){ // Invite
							inviteButton.gameObject.SetActive(true);
							inviteButtonDisabled.gameObject.SetActive(false);
							banButton.gameObject.SetActive(false);
						}else if(Main.instance.myPlayerDataManager.playerData.basicData.guildUid == _userInfo.guildUid && Main.instance.myPlayerDataManager.playerData.userId != _userInfo.uid){
							banButton.gameObject.SetActive(true);
							inviteButton.gameObject.SetActive(false);
							inviteButtonDisabled.gameObject.SetActive(false);
						}else{
							inviteButton.gameObject.SetActive(false);
							inviteButtonDisabled.gameObject.SetActive(true);
							banButton.gameObject.SetActive(false);
						}
					}else{ // Not Repaired Case
						// 수락 받을 필요가 없으니 버튼 표시는 하지 않지만, 눌러보게 함.
						inviteButton.gameObject.SetActive(false);
						inviteButtonDisabled.gameObject.SetActive(true);
						banButton.gameObject.SetActive(false);
					}
					break;
				default:
					break;
			}

			// GUILD and GUILD_FORT modes hide every guild action button, and the guild info
			// buttons set earlier in CreateUserInfo, whatever the role logic chose.
			if(Controller.Main.instance.gameMode == Controller.Main.GameModeType.GUILD || Controller.Main.instance.gameMode == Controller.Main.GameModeType.GUILD_FORT){
				inviteButton.gameObject.SetActive(false);
				inviteButtonDisabled.gameObject.SetActive(false);
				banButton.gameObject.SetActive(false);
				changePositionButton.gameObject.SetActive(false);
				guildInfoButton.gameObject.SetActive(false);
				guildInfoButtonDisabled.gameObject.SetActive(false);
			}
		}
		#endregion



		/// <summary>
		/// Clears the text labels so the next opening does not show the previous user; button
		/// visibility stays until the next CreateUserInfo.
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
		/// The back button closes the popup the same way the close button does.
		/// </summary>
		public override void BackButton()
		{
			OnClickCloseButton();
		}
		
		#region Handler Functions
		[Beebyte.Obfuscator.SkipRename]
		void OnClickVisitButton()
		{
			// Fires once per Init, and only after CreateUserInfo has stored a handler.
			if (visitUserButtonClickHandler != null && _visitButtonClicked == false) {
				visitUserButtonClickHandler(_visitDelegateParam);
				this._visitButtonClicked = true;
			}
		}

		/// <summary>
		/// Closes this popup before queuing the delete or request confirmation; the follow-up
		/// handlers still read _userInfo from this instance.
		/// </summary>
		[Beebyte.Obfuscator.SkipRename]
		void OnClickManageFriendButton()
		{
			OnClickCloseButton();
			if(Main.instance.myPlayerDataManager.playerData.socialData.IsFriend(_userInfo.uid)){
				OnClickDeleteButton();
			}else{
				OnClickRequestButton();
			}
		}

		#region OnClickRequestButton
		/// <summary>
		/// Queues a confirm and cancel popup naming the target; confirming sends the friend
		/// request, and cancel just dequeues.
		/// </summary>
		[Beebyte.Obfuscator.SkipRename]
		void OnClickRequestButton()
		{
			TwoButtonPopup.InitArguments args;
			args = new TwoButtonPopup.InitArguments();
			args.titleText = LocalizationTable.instance.GetString (LocalizationType.FriendPopup_RequestSendTitle);
			args.descText = string.Format(LocalizationTable.instance.GetString (LocalizationType.FriendPopup_RequestSendDesc),_userInfo.nickName);
			args.resourceType = BasePopup.ResourceType.NONE;
			args.firstButtonText = LocalizationTable.instance.GetString (LocalizationType.Popup_Confirm);
			args.firstButtonClickHandler = ConfirmRequest;
			args.firstButtonArg = null;
			args.secondButtonText = LocalizationTable.instance.GetString (LocalizationType.Popup_Cancel);
			args.secondButtonClickHandler = ClosePopup;
			args.secondButtonArg = null;
			PopupManager.instance.Enqueue<TwoButtonPopup>(args);
		}

		void ConfirmRequest(object arg)
		{
			// Removes the confirmation popup before the request goes out.
			PopupManager.instance.Dequeue();
			NetworkManager.instance.RequestFriendRequest(_userInfo.uid, DidFriendRequest);
		}

		/// <summary>
		/// On success adds the uid to the requested list, so the next opening shows the waiting
		/// button, calls ResetRecommendFriendConnectedTime, and queues a result popup whose buttons
		/// drop the user from an open friends window's recommend list.
		/// </summary>
		public void DidFriendRequest(ServerErrorType errorType, object data)
		{
			if(errorType != ServerErrorType.DONE){
				NetworkManager.instance.ShowSystemMessageServerError(errorType);
				return;
			}

			Main.instance.myPlayerDataManager.AddRequestFriendList(_userInfo.uid);
			Main.instance.myPlayerDataManager.playerData.socialData.ResetRecommendFriendConnectedTime();
			OneButtonPopup.InitArguments args;
			args = new OneButtonPopup.InitArguments();
			args.titleText = LocalizationTable.instance.GetString (LocalizationType.FriendPopup_RequestSentTitle);
			args.descText =  LocalizationTable.instance.GetString (LocalizationType.FriendPopup_RequestSentDesc);
			args.resourceType =  BasePopup.ResourceType.NONE;
			args.buttonText =  LocalizationTable.instance.GetString (LocalizationType.Popup_Confirm);
			args.buttonClickHandler = ClosePopupAndRefreshFriendRecommendList;
			args.closeButtonClilckHandler = ClosePopupAndRefreshFriendRecommendList;
			PopupManager.instance.Enqueue<OneButtonPopup>(args);
		}
		#endregion

		#region OnClickDeleteButton
		/// <summary>
		/// Same shape as the request flow: confirmation popup first, then OnClickDeleteConfirm
		/// sends the delete.
		/// </summary>
		[Beebyte.Obfuscator.SkipRename]
		void OnClickDeleteButton()
		{
			TwoButtonPopup.InitArguments args;
			args = new TwoButtonPopup.InitArguments();
			args.titleText = LocalizationTable.instance.GetString (LocalizationType.FriendDeletePopup_Title);
			args.descText = string.Format(LocalizationTable.instance.GetString (LocalizationType.FriendDeletePopup_Desc),_userInfo.nickName);
			args.resourceType = BasePopup.ResourceType.NONE;
			args.firstButtonText = LocalizationTable.instance.GetString (LocalizationType.FriendDeletePopup_Delete);
			args.firstButtonArg = null;
			args.firstButtonClickHandler = OnClickDeleteConfirm;
			args.secondButtonText = LocalizationTable.instance.GetString (LocalizationType.Popup_Cancel);
			args.secondButtonArg = null;
			args.secondButtonClickHandler = ClosePopup;
			PopupManager.instance.Enqueue<TwoButtonPopup>(args);
		}
		
		[Beebyte.Obfuscator.SkipRename]
		void OnClickDeleteConfirm(object arg)
		{
			PopupManager.instance.Dequeue();
			NetworkManager.instance.RequestFriendDelete(_userInfo.uid, DidOnClickDeleteButton);
		}

		/// <summary>
		/// On success resets the friend timing and removes the cached profile, so the next opening
		/// fetches it again; the result popup refreshes an open friends window.
		/// </summary>
		public void DidOnClickDeleteButton(ServerErrorType errorType, object data)
		{
			if(errorType != ServerErrorType.DONE){
				NetworkManager.instance.ShowSystemMessageServerError( errorType);
				return;
			}
			
			#region FIX_CONNECTED_USER_INFO
			// Uses the same uid key that GetUserInfoData looked up in the cache.
			long userUid = (long)_initArgs.visitButtonArg;
			Main.instance.myPlayerDataManager.playerData.socialData.ResetFriendConnectedTime();
			Main.instance.myPlayerDataManager.playerData.socialData.RemoveUserInfoFromCache(userUid);
			#endregion
		
			OneButtonPopup.InitArguments args;
			args = new OneButtonPopup.InitArguments();
			args.titleText = LocalizationTable.instance.GetString (LocalizationType.FriendPopup_RequestDeletedTitle);
			args.descText =  LocalizationTable.instance.GetString (LocalizationType.FriendPopup_RequestDeletedDesc);
			args.resourceType =  BasePopup.ResourceType.NONE;
			args.buttonText =  LocalizationTable.instance.GetString (LocalizationType.Popup_Confirm);
			args.buttonClickHandler = ClosePopupAndRefreshFriendList;
			args.closeButtonClilckHandler = ClosePopupAndRefreshFriendList;
			PopupManager.instance.Enqueue<OneButtonPopup>(args);
		}
		#endregion
		
		/// <summary>
		/// A target in the local player's guild opens GuildJoinUserWindow on its info tab; any
		/// other guild opens GuildInfoWindow for that guildUid; a target without a guild does
		/// nothing.
		/// </summary>
		[Beebyte.Obfuscator.SkipRename]
		void OnClickGuildInfoButton()
		{
			long guildUid = _userInfo.guildUid;
			if(guildUid > 0){
				// Closes this popup before pushing the window.
				PopupManager.instance.Dequeue();

				if(Main.instance.myPlayerDataManager.playerData.basicData.guildUid > 0 && guildUid == Main.instance.myPlayerDataManager.playerData.basicData.guildUid){
					GuildJoinUserWindow.InitArguments args = new GuildJoinUserWindow.InitArguments();
					args.setGuildInfoTab = true;
					WindowManager.instance.PushWindow<GuildJoinUserWindow>(args, true);
				}else{
					WindowManager.instance.PushWindow<GuildInfoWindow>(guildUid, true);
				}
			}
		}

		#region ChangePosition
		/// <summary>
		/// Closes this popup, then asks yes or no; yes calls RequestBanUser, which still reads
		/// _userInfo.
		/// </summary>
		[Beebyte.Obfuscator.SkipRename]
		void OnClickBanButton()
		{
			PopupManager.instance.Dequeue();
			PopupManager.instance.ShowMessageYesNo(LocalizationType.UserInfoPopup_BanPopup_Title, LocalizationType.UserInfoPopup_BanPopup_Desc, RequestBanUser, null);
		}

		/// <summary>
		/// Sends the target's own guildUid and uid; the button logic shows ban only when that guild
		/// matches the local player's.
		/// </summary>
		void RequestBanUser(object arg)
		{
			Dictionary<string, object> dic = new Dictionary<string, object>();
			dic.Add("guild_uid", _userInfo.guildUid);
			dic.Add("member_uid", _userInfo.uid);
			
			NetworkManager.instance.RequestGuildUserBan(dic, DidOnRequestBanUser);
		}

		/// <summary>
		/// On success resets chat and guild-info timing and drops the cached profile, then
		/// refreshes whichever guild window is current before showing a confirmation message.
		/// </summary>
		public void DidOnRequestBanUser(ServerErrorType errorType, object data)
		{
			if(errorType != ServerErrorType.DONE){
				NetworkManager.instance.ShowSystemMessageServerError( errorType);
				return;
			}

			#region FIX_CONNECTED_USER_INFO
			long userUid = (long)_initArgs.visitButtonArg;
			Main.instance.myPlayerDataManager.playerData.basicData.ResetChatConnectedTime();
			Main.instance.myPlayerDataManager.playerData.basicData.ResetGuildInfoConnectedTime();
			Main.instance.myPlayerDataManager.playerData.socialData.RemoveUserInfoFromCache(userUid);
			#endregion

			bool isOpenedGuildJoinUserWindow = WindowManager.instance.curWindow is GuildJoinUserWindow;
			if(isOpenedGuildJoinUserWindow){
				GuildJoinUserWindow guildJoinUserWindow = WindowManager.instance.GetWindow<GuildJoinUserWindow>();
				
				// Reloads the tab that is checked; the info tab is deactivated first and then
				// reopened.
				if(guildJoinUserWindow.chatTabButton.isChecked){
					guildJoinUserWindow.OnClickChatTabButton();
				}else{
					guildJoinUserWindow.infoTab.SetActive(false);
					guildJoinUserWindow.OnClickInfoTabButton();	
				}
			}
			
			bool isOpenedGuildInfoWindow = WindowManager.instance.curWindow is GuildInfoWindow;
			if(isOpenedGuildInfoWindow){
				GuildInfoWindow guildInfoWindow = WindowManager.instance.GetWindow<GuildInfoWindow>();
				guildInfoWindow.RefreshGuildInfo();
			}
	
			NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.Guild_GuildBanMessage));
		}


		#region InviteButton
		/// <summary>
		/// Sends an invite only to a target without a guild and only for ELITE, VICE or MASTER;
		/// otherwise the tap does nothing.
		/// </summary>
		[Beebyte.Obfuscator.SkipRename]
		void OnClickInviteButton(object arg)
		{
			GuildUserRoleType myRole = Main.instance.myPlayerDataManager.playerData.basicData.GetGuildRoleFromServerString(Main.instance.myPlayerDataManager.playerData.basicData.guildRole);

			if(_userInfo.guildUid <= 0 && (myRole == GuildUserRoleType.MASTER || myRole == GuildUserRoleType.VICE || myRole == GuildUserRoleType.ELITE)){
				NetworkManager.instance.RequestGuildInvite(_userInfo.uid, DidOnRequestInvitation);
			}

		}

		public void DidOnRequestInvitation(ServerErrorType errorType, object data)
		{
			// Dequeues before checking the result, so the top popup closes whether or not the
			// invite succeeded.
			PopupManager.instance.Dequeue();

			if(errorType != ServerErrorType.DONE){
				NetworkManager.instance.ShowSystemMessageServerError( errorType);
				return;
			}		
			
			NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_InviteDone));
		}

		/// <summary>
		/// Explains why invite is unavailable; the repair check runs first, so a target that is
		/// both unrepaired and in a guild gets the repair message.
		/// </summary>
		[Beebyte.Obfuscator.SkipRename]
		void OnClickGuildInviteDisabledButton(object arg)
		{
			GuildUserRoleType myRole = Main.instance.myPlayerDataManager.playerData.basicData.GetGuildRoleFromServerString(Main.instance.myPlayerDataManager.playerData.basicData.guildRole);

			if(myRole == GuildUserRoleType.MASTER || myRole == GuildUserRoleType.VICE || myRole == GuildUserRoleType.ELITE){
				if(_userInfo.isRepaired == false){
					NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.UserInfoPopup_InviteErrorMessageByNotFixGuildhall));
				}else if(_userInfo.guildUid > 0){
					NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.UserInfoPopup_InviteErrorMessageByAlreadyJoin));
				}
			}
		}

		#endregion
		
		/// <summary>
		/// Closes this popup and opens position settings with the target's role as a localized
		/// string, showing NONE as MEMBER; confirming calls OnClickConfirmPosition with the chosen
		/// localized role.
		/// </summary>
		[Beebyte.Obfuscator.SkipRename]
		void OnClickChangePositionButton(object arg)
		{
			PopupManager.instance.Dequeue();

			GuildPositionSettingPopup.InitArguments args = new GuildPositionSettingPopup.InitArguments();
			args.confirmPositionClickHandler = OnClickConfirmPosition;
			args.userInfo = _userInfo;
			args.confirmButtonArg = _userInfo.uid;
			GuildUserRoleType currentRole = Main.instance.myPlayerDataManager.playerData.basicData.GetGuildRoleFromLocalizationString(_userInfo.guildStatus);

			if(currentRole == GuildUserRoleType.NONE){
				currentRole = GuildUserRoleType.MEMBER;
				args.currentRole = Main.instance.myPlayerDataManager.playerData.basicData.ConvertRoleTypeToLocalizationString(currentRole);
			}else{
				args.currentRole = _userInfo.guildStatus;
			}

			PopupManager.instance.Enqueue<GuildPositionSettingPopup>(args);
		}

		/// <summary>
		/// Handing over MASTER asks for an extra confirmation that cannot be closed; any other role
		/// is sent at once.
		/// </summary>
		[Beebyte.Obfuscator.SkipRename]
		void OnClickConfirmPosition(object arg)
		{
			PopupManager.instance.Dequeue();

			// arg is the localized role string chosen in GuildPositionSettingPopup.
			string localizationRole = (string)arg;
			GuildUserRoleType type = Main.instance.myPlayerDataManager.playerData.basicData.GetGuildRoleFromLocalizationString(localizationRole);

			if(type == GuildUserRoleType.MASTER){
				TwoButtonPopup.InitArguments args;
				args = new TwoButtonPopup.InitArguments();
				args.titleText = LocalizationTable.instance.GetString(LocalizationType.GuildHandOverPopup_Title);
				args.descText = string.Format(LocalizationTable.instance.GetString(LocalizationType.GuildHandOverPopup_Desc), _userInfo.nickName, Main.instance.myPlayerDataManager.playerData.basicData.guildName);
				args.disableClose = true;
				args.resourceType = BasePopup.ResourceType.NONE;
				args.firstButtonArg = arg;
				args.firstButtonText = LocalizationTable.instance.GetString(LocalizationType.GuildJoinUserWindow_LeavePopup_Yes);
				args.firstButtonClickHandler = RequestGuildRoleChange;
				args.secondButtonClickHandler = ClosePopup;
				args.secondButtonText = LocalizationTable.instance.GetString(LocalizationType.GuildJoinUserWindow_LeavePopup_No);

				PopupManager.instance.Enqueue<TwoButtonPopup>(args);
			}else{
				RequestGuildRoleChange(arg);
			}
		}

		/// <summary>
		/// Converts the localized role to its enum, then to the server string, and sends it with
		/// the local player's guildUid and the target uid.
		/// </summary>
		void RequestGuildRoleChange(object arg)
		{
			// Dequeues the top popup, whether it is the handover confirmation or, for other roles,
			// whatever is on top after OnClickConfirmPosition's dequeue.
			PopupManager.instance.Dequeue();

			string localizationRole = (string)arg;
			
			Dictionary<string, object> dic = new Dictionary<string, object>();
			dic.Add("guild_uid", Main.instance.myPlayerDataManager.playerData.basicData.guildUid);
			dic.Add("user_uid", _userInfo.uid);

			GuildUserRoleType type = Main.instance.myPlayerDataManager.playerData.basicData.GetGuildRoleFromLocalizationString(localizationRole);
			dic.Add("new_role", Main.instance.myPlayerDataManager.playerData.basicData.ConvertRoleTypeToServerString(type));
		
			NetworkManager.instance.RequestGuildRoleChange(dic, DidOnRequestGuildRoleChange);
		}

		/// <summary>
		/// Reads is_master_switched and prev_master_role, defaulting to false and "member". When
		/// the master role moved, the local player stops being master and takes the returned role;
		/// guild timing is then reset and the current GuildJoinUserWindow tab is reloaded.
		/// </summary>
		public void DidOnRequestGuildRoleChange(ServerErrorType errorType, object data)
		{
			if(errorType != ServerErrorType.DONE){
				NetworkManager.instance.ShowSystemMessageServerError( errorType);
				return;
			}

			Dictionary<string, object> dic = data as Dictionary<string, object>;
			
			bool isMasterSwitched = false;
			string oldRole = "member";
			if (dic.ContainsKey("is_master_switched"))
				isMasterSwitched = dic.GetBool<string, object>("is_master_switched");
			
			if (dic.ContainsKey("prev_master_role"))
				oldRole = dic.GetString<string, object>("prev_master_role");

			if(isMasterSwitched){
				Main.instance.myPlayerDataManager.playerData.basicData.isMaster = isMasterSwitched ? false : true;
				Main.instance.myPlayerDataManager.playerData.basicData.guildRole = oldRole;
			}

			#region FIX_CONNECTED_USER_INFO
			Main.instance.myPlayerDataManager.playerData.basicData.ResetGuildInfoConnectedTime();
			Main.instance.myPlayerDataManager.playerData.basicData.ResetChatConnectedTime();
			#endregion

			bool isOpenedGuildJoinUserWindow = WindowManager.instance.curWindow is GuildJoinUserWindow;
			if(isOpenedGuildJoinUserWindow){
				GuildJoinUserWindow guildJoinUserWindow = WindowManager.instance.GetWindow<GuildJoinUserWindow>();

				if(guildJoinUserWindow.infoTabButton){
					guildJoinUserWindow.OnClickInfoTabButton();
				}else if(guildJoinUserWindow.chatTabButton){
					guildJoinUserWindow.OnClickChatTabButton();
				}
			}
		}
		#endregion

		#region GlobalChattingUserBlock
		/// <summary>
		/// Blocking a member of one's own guild is refused with a message, and so is blocking when
		/// the current global chat window reports isEnableBlock() as false.
		/// </summary>
		[Beebyte.Obfuscator.SkipRename]
		void OnClickBlockChatUserButton(){
			if(_userInfo.guildUid > 0 && Main.instance.myPlayerDataManager.playerData.basicData.guildUid == _userInfo.guildUid){
				NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.GlobalChattingWindow_BanGuildUserError));
				return;
			}

			GlobalChattingWindow window = WindowManager.instance.curWindow as GlobalChattingWindow;
			if(window != null){
				if(window.isEnableBlock() == false){
					NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.GlobalChattingWindow_BanError));
					return;
				}
			}


			// 네트워크로 친구 차단을 하면, 친구 삭제도 진행함. 이후에 DB에서 값을 업데이트 함.
			NetworkManager.instance.RequestGlobalChattingBanUser(_userInfo.uid, DidOnClickBlockChatuserButton);
		}

		/// <summary>
		/// With a non-null result, adds the user to the current global chat window's ban list and
		/// closes this popup; with null, nothing happens.
		/// </summary>
		void DidOnClickBlockChatuserButton(object obj){
			if(obj != null){  
				GlobalChattingWindow.ChattingUserInfo userInfo = obj as GlobalChattingWindow.ChattingUserInfo;

				GlobalChattingWindow window = WindowManager.instance.curWindow as GlobalChattingWindow;
				if(window != null){
					window.AddBanUser(userInfo);
				}
				
				OnClickCloseButton();
			}

		}

		#endregion

		/// <summary>
		/// Needs a guild role for the local player; then opens the training window against this
		/// user and closes the popup after the push.
		/// </summary>
		[Beebyte.Obfuscator.SkipRename]
		void OnClickTrainButton()
		{
			GuildUserRoleType userRole = Main.instance.myPlayerDataManager.playerData.basicData.GetGuildRoleFromServerString(Main.instance.myPlayerDataManager.playerData.basicData.guildRole);
			if(userRole == GuildUserRoleType.NONE){
				NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_NotAvailable));
				return;
			}

			TrainingBattleWindow.InitArguments initArgs = new TrainingBattleWindow.InitArguments();
			initArgs.targetUID = _userInfo.uid;
			initArgs.trainingType = TrainingBattleWindow.TrainingType.GUILD_MEMBER_ATTACK;
			initArgs.enemyDataDic = null;
			WindowManager.instance.PushWindow<TrainingBattleWindow>(initArgs, true);
			PopupManager.instance.Dequeue();
		}


		[Beebyte.Obfuscator.SkipRename]
		void OnClickCloseButton()
		{
			PopupManager.instance.Dequeue();
		}

		/// <summary>
		/// Popup button handler signature; just closes the top popup.
		/// </summary>
		void ClosePopup(object arg)
		{
			PopupManager.instance.Dequeue();
		}

		/// <summary>
		/// Marks the friends window for refresh and reloads its last tab when it is current, then
		/// closes the result popup.
		/// </summary>
		void ClosePopupAndRefreshFriendList(object arg)
		{
			bool isOpenedFriendsWindow = WindowManager.instance.curWindow is FriendsWindow;
			if(isOpenedFriendsWindow){
				FriendsWindow friendsWindow = WindowManager.instance.GetWindow<FriendsWindow>();
				friendsWindow.needRefresh = true;
				friendsWindow.RefreshLastOpenedTab();
			}
			PopupManager.instance.Dequeue();
		}

		/// <summary>
		/// Removes this user from an open friends window's recommend list, then closes the result
		/// popup.
		/// </summary>
		void ClosePopupAndRefreshFriendRecommendList(object arg)
		{
			bool isOpenedFriendsWindow = WindowManager.instance.curWindow is FriendsWindow;
			if(isOpenedFriendsWindow){
				FriendsWindow friendsWindow = WindowManager.instance.GetWindow<FriendsWindow>();	
				friendsWindow.RemoveFriendRecommend(_userInfo.uid);
			}
			PopupManager.instance.Dequeue();
		}
		#endregion

		#region Network Functions
		/// <summary>
		/// Builds a new profile from the response, caches it by uid and shows it; on error it shows
		/// a message and the frame stays hidden.
		/// </summary>
		public void DidOnRequestUserInfo(ServerErrorType errorType, object data)
		{
			if(errorType != ServerErrorType.DONE){
				NetworkManager.instance.ShowSystemMessageServerError(errorType);
				return;
			}

			Dictionary<string, object> dic = data as Dictionary<string, object>;
			_userInfo = new GuildUserInfo();
			_userInfo.loadFromDictionary(dic);

			Main.instance.myPlayerDataManager.playerData.socialData.AddUserInfoToCache((int)_userInfo.uid, _userInfo);
			CreateUserInfo();
		}
		#endregion
	}
}
