/*
 * Fills one row of the guild chat list from a message record and wires up its buttons. Init
 * chooses the text by message type: player chat gets nickname, level and guild status, history
 * entries map a keyword to a localized line, and other system types are built from localized
 * templates and the message's option data. It then sets the post time, moves the user background
 * down by the message's extra height, and places the info button and guild status label after the
 * nickname. The info button opens a user popup whose visit action runs through the current
 * controller. The notify flow asks for confirmation, sends the message to the server as the guild
 * notification, then hides the notify button and runs the handler given to Init.
 */
using UnityEngine;
using RenriVo.AssistantSystem.J;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Popup;
using RenriVo.GUI.Windows;
using RenriVo.Controller;
using Player.Basic;
using LocalizationSystem;
using Player.Guild;
using RenriVo.Base;
using System.Collections.Generic;

namespace RenriVo.GUI.Components {
	public class ChatListComponent : MonoBehaviour {
		public GameObject frameGo;
		public GameObject infoButton;
		public UISprite userBackgroundImage;
		public UISprite myBackgroundImage;
		public UILabel nicknameLabel;
		public UILabel messageLabel;
		public UILabel posttimeLabel;
		public UILabel levelLabel;
		public GameObject levelGo;
		public UILabel guildStatusLabel;
		
		public GameObject notifyButtonGo;
		public UILabel notifyTimeLabel;
		
		/// <summary>
		/// Message shown by this row, set in Init; every click handler reads its user uid, text or
		/// oid from here, so the handlers depend on Init having run first.
		/// </summary>
		private BasicData.MsgInfo _chatInfo;
		/// <summary>
		/// Optional callback passed to Init, run only after the server accepts a notification
		/// request; null is allowed and simply skipped.
		/// </summary>
		private System.Action _creteNotifyHandler;
		/// <summary>
		/// Resting y of the user background; Awake replaces the -50 initializer with the prefab's
		/// value, and Init positions from it absolutely, so repeated Init calls don't accumulate
		/// offsets.
		/// </summary>
		private float _defaultHeight = -50;
		
		void Awake()
		{
			_defaultHeight = userBackgroundImage.transform.localPosition.y;
		}
		
		/// <summary>
		/// Optional parts are hidden first so nothing from a previous Init stays visible; each type
		/// branch then turns on only what it needs. The label text must be set before the layout
		/// code below, which measures the labels.
		/// </summary>
		public void Init(BasicData.MsgInfo info, System.Action creteNotifyHandler) {
			nicknameLabel.gameObject.SetActive(false);
			levelGo.SetActive(false);
			
			infoButton.SetActive(false);
			guildStatusLabel.gameObject.SetActive(false);
					
			_creteNotifyHandler = creteNotifyHandler;
			_chatInfo = info;
			
			if(_chatInfo.type == GuildMsgType.CHAT) {
				nicknameLabel.gameObject.SetActive(true);
				levelGo.SetActive(true);
				infoButton.SetActive(true);
				guildStatusLabel.gameObject.SetActive(true);
				nicknameLabel.text = _chatInfo.userInfo.nickName;
				levelLabel.text = _chatInfo.userInfo.level.ToString();
				guildStatusLabel.text = "(" + _chatInfo.userInfo.guildStatus +")";
				// The player message is used as typed, so any braces in it are shown literally.
				messageLabel.text = RenriVoUtility.regEx.Replace(_chatInfo.msg, string.Empty);
			}
			else 
			if(_chatInfo.type == GuildMsgType.HISTORY) {
				infoButton.SetActive(true);
				guildStatusLabel.gameObject.SetActive(true);
				setHistoryMessage();
			}
			else {
				// Every type other than chat and history goes through SetGuildMessage; types it
				// has no case for leave the message label as it was.
				SetGuildMessage();
			}	
			
			//  시간 세팅
			var posttime = _chatInfo.createdTime;
			// The creation time is turned into a duration against the server timestamp, and its
			// short string is inserted into a localized template; if that string is empty the time
			// label keeps its old text.
			string str = JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(JWWW.instance.serverTimestamp.GetDuration(posttime));
			if(!string.IsNullOrEmpty(str)) {
				posttimeLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.BattleLogWindow_BattleTime), str);
			}
			
			// Height the message adds beyond one line: label scale y times (relative height minus
			// one). E.g. scale 20 and relativeSize.y 3 give 40, so the background sits 40 below
			// its default y; a one-line message gives 0.
			float _itemHeight = messageLabel.transform.localScale.y * (messageLabel.relativeSize.y - 1);
			
			// Own messages are detected by comparing the sender uid with the local player's id;
			// for them the level shown is the player's current level rather than the one stored in
			// the message, and the nickname gets a separate color.
			if(info.userInfo.uid == Main.instance.myPlayerDataManager.playerData.userId)
			{
				levelLabel.text = Main.instance.myPlayerDataManager.playerData.basicData.level.ToString();
				userBackgroundImage.gameObject.SetActive(true);
				nicknameLabel.color = new Color(0.99607843f, 0.7490196f, 0);
			}
			else
			{
				userBackgroundImage.gameObject.SetActive(true);
				nicknameLabel.color = new Color(0.5921569f, 0.8f, 0.92941177f);
			}
				
			userBackgroundImage.transform.localPosition = new Vector3(0, _defaultHeight - _itemHeight);
			
			var infoButtonWidth = infoButton.transform.localScale.x * infoButton.transform.GetChild(0).localScale.x;
			// This check has the final say over the info button, overriding the toggles above
			// (HISTORY included): it is hidden for the player's own messages and every listed
			// system type, and shown otherwise.
			if(Main.instance.myPlayerDataManager.playerData.userId == _chatInfo.userInfo.uid || 
				_chatInfo.type == GuildMsgType.HISTORY ||
				_chatInfo.type == GuildMsgType.ROLE ||
				_chatInfo.type == GuildMsgType.HANDOVER ||
				_chatInfo.type == GuildMsgType.CREATE ||
				_chatInfo.type == GuildMsgType.JOIN ||
				_chatInfo.type == GuildMsgType.LEAVE ||
				_chatInfo.type == GuildMsgType.KICKOUT || 
				_chatInfo.type == GuildMsgType.DONATE ||
				_chatInfo.type == GuildMsgType.GUILDWAR
				) {
				infoButton.SetActive(false);
				// Without the button, the status label starts 10 units after the nickname's right
				// edge: x + scale.x × relativeSize.x + 10, e.g. 0 + 20 × 5 + 10 = 110.
				float guildLabelPos = nicknameLabel.transform.localPosition.x + nicknameLabel.transform.localScale.x * nicknameLabel.relativeSize.x + 10f;
				guildStatusLabel.transform.localPosition = new Vector3(guildLabelPos, guildStatusLabel.transform.localPosition.y, guildStatusLabel.transform.localPosition.z);
			}
			else {
				// With the button, it goes one button width past the nickname's right edge and the
				// status label 25 units past the button's x. With button scale 2 and child scale
				// 15 (width 30) and the nickname as above, the button sits at 0 + 30 + 100 = 130
				// and the label at 155.
				float infoButtonPos = nicknameLabel.transform.localPosition.x + infoButtonWidth + (nicknameLabel.transform.localScale.x * nicknameLabel.relativeSize.x);
				infoButton.transform.localPosition = new Vector3(infoButtonPos, infoButton.transform.localPosition.y, infoButton.transform.localPosition.z);
				
				infoButton.SetActive(true);
				float guildLabelPos = infoButton.transform.localPosition.x + 25f;
				guildStatusLabel.transform.localPosition = new Vector3(guildLabelPos, guildStatusLabel.transform.localPosition.y, guildStatusLabel.transform.localPosition.z);
				
				guildStatusLabel.gameObject.SetActive(true);
			}
		}
		
		[Beebyte.Obfuscator.SkipRename]
		void OnClickInfoButton() {
			// Opens the sender's user popup; its visit button calls OnClickVisitButton, which
			// ignores the argument and uses the stored uid.
			var initArg = new UserInfoPopup.InitArguments();
			initArg.visitButtonArg = _chatInfo.userInfo.uid;
			initArg.visitUserButtonClickHandler = OnClickVisitButton;
			PopupManager.instance.Enqueue<UserInfoPopup>(initArg);
		}
		
		[Beebyte.Obfuscator.SkipRename]
		void OnClickVisitButton(object arg) {
			// The coroutine runs on this component, so the visit stops if this row is deactivated
			// or destroyed; the top popup is closed right after starting it.
			StartCoroutine(Main.instance.currentController.OnClickFriendVisit(_chatInfo.userInfo.uid));
			PopupManager.instance.Dequeue();			
		}
		
		[Beebyte.Obfuscator.SkipRename]
		private void OnClickGuildInfoButton(object arg) {
			// Expects a boxed long; ids of zero or below do nothing. The argument only gates the
			// call: the window opens with the guild uid from the message's user info.
			var guildUid = (long)arg;
			if(guildUid > 0) {
				PopupManager.instance.Dequeue();
				WindowManager.instance.PushWindow<GuildInfoWindow>(_chatInfo.userInfo.guildUid, true);
			}
		}
		
		// NOTIFY
		[Beebyte.Obfuscator.SkipRename]
		void OnClickNotifyButton()
		{
			// Yes leads to OnClickYesButton and the server request; No just closes the popup.
			PopupManager.instance.ShowMessageYesNo(
				LocalizationTable.instance.GetString(LocalizationType.GuildNotification_PopUpTitle),
				LocalizationTable.instance.GetString(LocalizationType.GuildNotification_PopUpDesc),
				OnClickYesButton, OnClickNoButton);
		}
		
		[Beebyte.Obfuscator.SkipRename]
		void OnClickUseGemButton(object obj)
		{
			// obj must be a boxed int; unboxing any other type throws.
			Main.instance.myPlayerDataManager.playerData.basicData.UseGem((int)obj);
		}
		
		[Beebyte.Obfuscator.SkipRename]
		void OnClickYesButton(object obj)
		{
			// Text and oid are stored on the guild data manager before the request is sent,
			// independent of its result.
			Main.instance.guildDataManager.SetNotifyMessage(_chatInfo.msg);
			Main.instance.guildDataManager.SetNotifyOid(_chatInfo.msg_oid);
			
			Manager.NetworkManager.instance.RequestNotificationUpdate(_chatInfo.msg_oid, _chatInfo.msg, DidOnClickYesButton);
		}
		
		[Beebyte.Obfuscator.SkipRename]
		void OnClickNoButton(object obj)
		{
			PopupManager.instance.Dequeue();
		}
		
		void DidOnClickYesButton(ServerErrorType errorType, object data)
		{
			// On a server error only the error message is shown; the notify button, handler and
			// confirmation popup are left as they are.
			if(errorType != ServerErrorType.NONE) {
				Manager.NetworkManager.instance.ShowSystemMessageServerError(errorType);
				return;
			}
			
			// Success path in order: record the event, hide this row's notify button, run Init's
			// callback if any, close the confirmation popup.
			Manager.FiveRocksManager.instance.TrackNotifyingGuildMessage();
			
			notifyButtonGo.SetActive(false);
			
			if(_creteNotifyHandler != null) {
				_creteNotifyHandler();
			}
			PopupManager.instance.Dequeue();
		}
		
		void DidOnClickUseGemButton(ServerErrorType errorType, object data)
		{
			if(errorType != ServerErrorType.NONE)
			{
				return;
			}
			
			// After a successful gem use the same notification step as the Yes button runs; on
			// error nothing happens.
			OnClickYesButton(null);
		}
		
		void ArrageContentsPosition(float amount)
		{
			// Raises the frame by half the amount, e.g. 40 moves it up 20; x and z are kept.
			frameGo.transform.localPosition = new Vector3(frameGo.transform.localPosition.x, frameGo.transform.localPosition.y + amount/2, frameGo.transform.localPosition.z);
		}
		
		private void setHistoryMessage() {
			// The keyword match is exact and case-sensitive; the create line takes no nickname,
			// and any other keyword leaves the label text unchanged.
			var history = _chatInfo.msg;
			
			if(history.Equals("join") == true) {
				messageLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.GuildJoinUserWindow_JoinOnlyPresident), _chatInfo.userInfo.nickName);
			}
			else if(history.Equals("leave") == true) {
				messageLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.GuildJoinUserWindow_LeaveOnlyPresident), _chatInfo.userInfo.nickName);
			}
			else if(history.Equals("create") == true) {
				messageLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.GuildJoinUserWindow_CreateOnlyPresident));
			}
			else if(history.Equals("kickout") == true) {
				messageLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.GuildJoinUserWindow_KickoutOnlyPresident), _chatInfo.userInfo.nickName);
			}
		}
		
		private void SetGuildMessage() {
			switch(_chatInfo.type) {
				case GuildMsgType.ROLE:
					string nicknameParam = string.Empty;
					string guildNameParam = string.Empty;
					string roleParam = string.Empty;
					// Each option key is optional and falls back to an empty string; the server
					// role string becomes a role type, then its localized name, and the template
					// is filled as nickname, guild name, role.
					if(_chatInfo.optionData.ContainsKey("nickname") == true) {
						nicknameParam = _chatInfo.optionData.GetString("nickname");
					}
					if(_chatInfo.optionData.ContainsKey("guild_name") == true) {
						guildNameParam = _chatInfo.optionData.GetString("guild_name");
					}
					if(_chatInfo.optionData.ContainsKey("new_role") == true) {
						roleParam = _chatInfo.optionData.GetString("new_role");
					}
					GuildUserRoleType asignType = Main.instance.myPlayerDataManager.playerData.basicData.GetGuildRoleFromServerString(roleParam);
					string asignRole = Main.instance.myPlayerDataManager.playerData.basicData.ConvertRoleTypeToLocalizationString(asignType);
					
					messageLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.Guild_ChatMsgRoleChange),
					                                  nicknameParam, guildNameParam, asignRole);
					break;
				case GuildMsgType.HANDOVER:
					string curMasterNicknameParam = string.Empty;
					string guildNameParam2 = string.Empty;
					string oldMasterNicknameParam = string.Empty;
					if(_chatInfo.optionData.ContainsKey("cur_master_nickname") == true) {
						curMasterNicknameParam = _chatInfo.optionData.GetString("cur_master_nickname");
					}
					if(_chatInfo.optionData.ContainsKey("guild_name") == true) {
						guildNameParam2 = _chatInfo.optionData.GetString("guild_name");
					}
					if(_chatInfo.optionData.ContainsKey("old_master_nickname") == true) {
						oldMasterNicknameParam = _chatInfo.optionData.GetString("old_master_nickname");
					}
					
					// Template arguments are current master, previous master, then guild name,
					// which differs from the order the keys are read in.
					messageLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.Guild_ChatMsgMasterHandOver),
					                                  curMasterNicknameParam, oldMasterNicknameParam, guildNameParam2);
					break;
				case GuildMsgType.CREATE:
					messageLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.GuildJoinUserWindow_CreateOnlyPresident));
					break;
				case GuildMsgType.JOIN:
					messageLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.GuildJoinUserWindow_JoinOnlyPresident), _chatInfo.userInfo.nickName);
					break;
				case GuildMsgType.LEAVE:
					messageLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.GuildJoinUserWindow_LeaveOnlyPresident), _chatInfo.userInfo.nickName);
					break;
				case GuildMsgType.KICKOUT:
					messageLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.GuildJoinUserWindow_KickoutOnlyPresident), _chatInfo.userInfo.nickName);
					break;
				case GuildMsgType.DONATE:
					if(_chatInfo.optionData.ContainsKey("donation_list") == true) {
						// Each donation_list entry is a dictionary with a resource type and an
						// integer value, split into parallel type and value lists.
						var donationList = _chatInfo.optionData.GetObject("donation_list") as List<object>;
						var strList = new List<string>(donationList.Count);
						var valueList = new List<int>(donationList.Count);
						
						foreach(var tempObject in donationList) {
							var donationData = tempObject as Dictionary<string, object>;
							
							strList.Add(donationData.GetString("type"));
							valueList.Add(donationData.GetInt("value"));
						}
						
						// Only one or two entries produce text, using the one- or two-resource
						// template; with any other count the label keeps its text.
						if(strList.Count == 1) {
							var str = GetStringByResourceTypeAndValue(strList[0], valueList[0]);
							
							messageLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.GuildChatNotice_ResourceDonation1),
							                                  _chatInfo.userInfo.nickName,
							                                  str);
						}
						else if(strList.Count == 2) {
							var strFirst = GetStringByResourceTypeAndValue(strList[0], valueList[0]);
							var strSecond = GetStringByResourceTypeAndValue(strList[1], valueList[1]);
							
							messageLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.GuildChatNotice_ResourceDonation2),
							                                  _chatInfo.userInfo.nickName,
							                                  strFirst,
							                                  strSecond);
						}
					}
					break;
				case GuildMsgType.GUILDWAR:
					// parameter comes in two shapes, a list of rewards or a dictionary with role,
					// nickname and protector list; in both, the message text itself is the
					// localization key of the template.
					if(_chatInfo.optionData != null && _chatInfo.optionData.ContainsKey("parameter")) {
						List<object> paramList = _chatInfo.optionData.GetObject("parameter") as List<object>;
						
						string param = null;
						if(paramList != null) {
							param = string.Empty;
							// Reward strings are concatenated with no separator, so a gold and a
							// gem entry become their two formatted pieces back to back.
							for(int i=0; i<paramList.Count; i++) {
								var rewardData = paramList[i] as Dictionary<string, object>;
								param += GetStringByResourceTypeAndValue(rewardData.GetString("reward_type"), rewardData.GetInt("reward_value"));
							}
							
							messageLabel.text = string.Format(LocalizationTable.instance.GetString(_chatInfo.msg),
							                                  param);
						}
						else {
							var paramDic = _chatInfo.optionData.GetObject("parameter") as Dictionary<string, object>;
							if(paramDic != null) {
								var nickname = string.Empty;
								var protector = string.Empty;
								// Role defaults to NEWBIE when the key is absent.
								var role = GuildUserRoleType.NEWBIE;
								if(paramDic.ContainsKey("role")) {
									role = Main.instance.myPlayerDataManager.playerData.basicData.GetGuildRoleFromServerString(paramDic.GetString("role"));
								}
								if(paramDic.ContainsKey("nickname")) {
									nickname = paramDic.GetString("nickname");
								}
								if(paramDic.ContainsKey("protector")) {
									var data = paramDic.GetObject("protector") as List<object>;
									// Protector names are joined with a comma and space, e.g. A,
									// B, C from three entries; a missing or empty list leaves an
									// empty string.
									if(data != null && data.Count > 0) {
										protector += data[0] as string;
										for(int i=1; i<data.Count; i++) {
											protector += ", ";
											protector += data[i] as string;
										}
									}
								}
								
								messageLabel.text = string.Format(
									LocalizationTable.instance.GetString(_chatInfo.msg),
									Main.instance.myPlayerDataManager.playerData.basicData.ConvertRoleTypeToLocalizationString(role),
									nickname,
									protector);
							}
							else if(_chatInfo.msg != null) {
								// Neither shape matched, so the template is used with no
								// arguments.
								messageLabel.text = string.Format(LocalizationTable.instance.GetString(_chatInfo.msg));
							}
						}
					}
					break;
			}
		}
		
		private string GetStringByResourceTypeAndValue(string type, int value)
		{
			var str = string.Empty;
			// The type match ignores case, so gold and GOLD both work; the value gets group
			// separators, e.g. 12345 shows as 12,345 in cultures using commas. Unknown types
			// return an empty string.
			if(type.ToUpper().Equals("GOLD")) {
				str = string.Format(
					LocalizationTable.instance.GetString(LocalizationType.GuildChatNotice_Gold), value.ToString("#,0")
				);
			}
			else if(type.ToUpper().Equals("NECTAR")) {
				str = string.Format(
					LocalizationTable.instance.GetString(LocalizationType.GuildChatNotice_Nectar), value.ToString("#,0")
				);
			}
			else if(type.ToUpper().Equals("GEM")) {
				str = string.Format(
					LocalizationTable.instance.GetString(LocalizationType.GuildChatNotice_Gem), value.ToString("#,0")
				);
			}
			
			return str;
		}
	}
}
