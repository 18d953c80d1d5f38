/*
 * Shows one friend row and runs the per-friend actions: a friend request, an info popup with a
 * visit button, and resource boosting. Init fills labels, profile image and guild info, hides the
 * boost buttons, and shows the add-friend button only for users who are neither friends nor
 * already requested. Boosting first checks the player's boost counters in CheckCanProduce, then
 * asks the server. A true reply makes SetBoostingTime stamp the server time and start a one-second
 * repeating CheckTime, which shows a countdown until the limit passes, then restores the buttons
 * and stops itself.
 */
using UnityEngine;
using Player.Building;
using Player;
using Player.Hero;
using Player.Conditions;
using Player.Growth;
using Player.Quest;
using Player.Billing;
using Player.Achievement;
using Player.Inventory;
using Player.Notice;
using Player.Inbox;
using Player.Tutorial;
using Player.UserData;
using Player.Troop;
using Player.Quest.HeroQuest;
using Player.Worldmap;
using Player.Story;
using Player.Client;
using Player.Social;


public class KakaoFriendListComponent : MonoBehaviour {

	public GameObject infoButton;
	public UITexture profileImage;
	public UILabel levelLabel;
	public GameObject friendAddBtn;


	public GameObject boostingGoldBtn;
	public GameObject boostingNectarBtn;
	public GameObject boostingInfo;
	public UILabel remainedTimeLabel;

	public UILabel nicknameLabel;
	public UILabel guildnameLabel;
	public UITexture guildSymbol;
	public UILabel trophyLabel;
	public UILabel goldLabel;
	public UILabel nectarLabel;


	FriendInfo _friendInfo;
	/// <summary>
	/// Server timestamp of the last boost; CheckTime measures elapsed time from it.
	/// </summary>
	long _boostingTime;

	void OnDestroy()
	{
		// Cancelling the repeating CheckTime here and in OnDisable stops it from updating the row
		// once it is disabled or destroyed.
		CancelInvoke("CheckTime");
	}

	void OnDisable()
	{
		CancelInvoke("CheckTime");
	}
	
	public void Init(FriendInfo info) {
		_friendInfo = info;
		
		boostingGoldBtn.SetActive(false);
		boostingNectarBtn.SetActive(false);
		
		bool alreadyRequest = Main.instance.myPlayerDataManager.isAlreadyRequestFriend(_friendInfo.uid);
		bool isFriend = Main.instance.myPlayerDataManager.playerData.socialData.IsFriend(_friendInfo.uid);
		// The add button shows only when no request is pending and the user isn't already a
		// friend.
		friendAddBtn.SetActive(!alreadyRequest && !isFriend);
		
		DownloadUtility.DownloadProfileImageToUITexture(profileImage, _friendInfo.kakaoInfo.profileImageUrl);

				string nickName = string.Empty;
				if(_friendInfo.nick.Length > 8)
				{
					nickName = _friendInfo.nick.Substring(0, 8);
					nickName += "..";
				}else{
					nickName = _friendInfo.nick;
				}
		
				string kakaoName = string.Empty;
				if(_friendInfo.kakaoInfo.nickName.Length > 8)
				{
				}
		
		// The label shows the game nick followed by the other nickname in parentheses, for example
		// "Alpha(Beta)".
		nicknameLabel.text = string.Format("{0}({1})", _friendInfo.nick, _friendInfo.kakaoInfo.nickName);
		
		levelLabel.text = info.level.ToString();
		goldLabel.text = _friendInfo.resourceGold.ToString();
		nectarLabel.text = _friendInfo.resourceNectar.ToString();
		trophyLabel.text = _friendInfo.trophy.ToString();
		_boostingTime = _friendInfo.boostingTime;
		
		// The info button's width is its own x scale times its first child's x scale.
		float infoScaleX = infoButton.transform.localScale.x * infoButton.transform.GetChild(0).transform.localScale.x;
		
		// Places the info button just after the nickname text: label x plus button width plus
		// scaled text width. For example, x 10, width 30, scale 20 and relativeSize.x 5 give 10 +
		// 30 + 100 = 140.
		float infoXPos = nicknameLabel.transform.localPosition.x + infoScaleX + (nicknameLabel.transform.localScale.x * nicknameLabel.relativeSize.x);
		infoButton.transform.localPosition = new Vector3(infoXPos, infoButton.transform.localPosition.y, infoButton.transform.localPosition.z);
		
		// Guild
		if (info.guildUid > 0)
		{
			// A positive guildUid shows the guild name and symbol texture. Otherwise basicData
			// fills in the no-guild placeholders.
			guildnameLabel.text = info.guildName;
			Main.instance.myPlayerDataManager.playerData.basicData.OutGuildTextureImage(guildSymbol, info.guildTextureId);
		}
		else
		{
			Main.instance.myPlayerDataManager.playerData.basicData.SetNoGuildUserInfo(guildSymbol, guildnameLabel);
		}
	}
	
	void CheckTime()
	{
		// Remaining time is the configured limit minus the time elapsed since _boostingTime. For
		// example, a limit of 3600 with 600 elapsed leaves 3000 for the countdown.
		long remainTime = ConfigDataTable.instance.boostingLimitTime - JWWW.instance.serverTimestamp.GetDuration(_boostingTime);
		
		// While the remaining time is zero or more, the boost buttons stay hidden and the
		// countdown shows. Once it turns negative, the buttons return and the repeat stops.
		if(remainTime >= 0)
		{
			// The activeSelf checks skip SetActive calls when the state already matches, since
			// this runs every second.
			if(boostingGoldBtn.activeSelf)
				boostingGoldBtn.SetActive(false);
			if(boostingNectarBtn.activeSelf)
				boostingNectarBtn.SetActive(false);
			if(!boostingInfo.activeSelf)
				boostingInfo.SetActive(true);

			remainedTimeLabel.text = JWWW.instance.serverTimestamp.GetRemainingTimeToString(remainTime);
		}else{
			if(!boostingGoldBtn.activeSelf)
				boostingGoldBtn.SetActive(true);
			if(!boostingNectarBtn.activeSelf)
				boostingNectarBtn.SetActive(true);
			if(boostingInfo.activeSelf)
				boostingInfo.SetActive(false);
			
			CancelInvoke("CheckTime");
		}
	}
	
	void SetBoostingTime()
	{
		// Stores the current server time in the shared FriendInfo and locally, sets the
		// social-connecting flag, and starts CheckTime every second with no delay.
		_friendInfo.boostingTime = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();
		_boostingTime = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();
		Main.instance.myPlayerDataManager.playerData.socialData.isSocialConnecting = true;
		InvokeRepeating("CheckTime", 0f, 1);
	}
	
	void OnClickProduceGold()
	{
		// Both buttons are hidden before the request goes out. The reply handler shows them again
		// on an error or a non-bool reply.
		if(CheckCanProduce()){
			boostingGoldBtn.SetActive(false);
			boostingNectarBtn.SetActive(false);
			NetworkManager.instance.RequestKakaoFriendBoosting(_friendInfo.uid,"gold", _friendInfo.resourceGold, DidOnClickProduceGoldNectar);
		}
	}
	void OnClickProduceNectar()
	{

		if(CheckCanProduce()){
			boostingGoldBtn.SetActive(false);
			boostingNectarBtn.SetActive(false);
			NetworkManager.instance.RequestKakaoFriendBoosting(_friendInfo.uid,"nectar", _friendInfo.resourceNectar, DidOnClickProduceGoldNectar);
		}
	}

	void OnClickFriendAdd()
	{
		//친구추가.
		TwoButtonPopup.InitArguments arguments = new TwoButtonPopup.InitArguments();
		arguments.titleText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.FriendPopup_RequestSendTitle);
		arguments.descText = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.FriendPopup_RequestSendDesc), _friendInfo.nick);
		arguments.resourceType = BasePopup.ResourceType.NONE;
		arguments.firstButtonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Popup_Confirm);
		// Confirm closes this popup and sends the friend request, and DidFriendRequest handles the
		// reply.
		arguments.firstButtonClickHandler = (object arg)=>{
			
			//popup 없앰.
			DequeuePopup(null);
			//서버로 친구 메시지 보냄.
			NetworkManager.instance.RequestFriendRequest(_friendInfo.uid, DidFriendRequest);
			
		};
		arguments.firstButtonArg = null;
		arguments.secondButtonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Popup_Cancel);
		arguments.secondButtonClickHandler = DequeuePopup;
		arguments.secondButtonArg = null;
		
		PopupManager.instance.Enqueue<TwoButtonPopup>(arguments, BasePopup.PopupType.NORMAL);
	}

	public void DidFriendRequest(ServerErrorType errorType, object data) {
		if(errorType != ServerErrorType.NONE)
		{
			// On error only the server message is shown and the request is not recorded.
			NetworkManager.instance.ShowSystemMessageServerError(errorType);
			return;
		}
		
		// Records the pending request in the player data manager before the confirmation popup.
		Main.instance.myPlayerDataManager.AddRequestFriendList(_friendInfo.uid);
		
		OneButtonPopup.InitArguments arguments = new OneButtonPopup.InitArguments();
		arguments.titleText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.FriendPopup_RequestSentTitle);
		arguments.descText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.FriendPopup_RequestSentDesc);
		arguments.resourceType = BasePopup.ResourceType.NONE;
		arguments.buttonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Popup_Confirm);
		arguments.buttonClickHandler = ClosePopupAndRefreshList;
		arguments.closeButtonClilckHandler = ClosePopupAndRefreshList;
		
		PopupManager.instance.Enqueue<OneButtonPopup>(arguments, BasePopup.PopupType.NORMAL);
		
	}

	void ClosePopupAndRefreshList(object arg)
	{

		// The friends window is refreshed only when it is the current window; the popup is
		// dequeued in either case.
		bool isFriendsWindow = WindowManager.instance.curWindow is FriendsWindow;
		
		if(isFriendsWindow)
		{
			FriendsWindow friendWindow = WindowManager.instance.GetWindow<FriendsWindow>();
			friendWindow.needRefresh = true;
			friendWindow.RefreshLastOpenedTab();
		}
		
		PopupManager.instance.Dequeue();
	}

	bool CheckCanProduce()
	{
		// Two caps are checked in order: the total boost count against socialBoostingListCount,
		// then the player's own count against socialBoostingRequestMaxCount. Reaching either shows
		// the same popup and refuses, so a total of 5 against a limit of 5 is refused.
		if(Main.instance.myPlayerDataManager.playerData.socialData.totalSocialBoostingCount >= ConfigDataTable.instance.socialBoostingListCount)
		{
			OneButtonPopup.InitArguments arguments = new OneButtonPopup.InitArguments();
			arguments.titleText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SocialResourceEnoughPopup_Title);
			arguments.descText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SocialResourceEnoughPopup_Desc);
			arguments.buttonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SocialResourceEnoughPopup_Button);
			arguments.resourceType = BasePopup.ResourceType.NONE;
			arguments.buttonClickHandler = DequeuePopup;
			arguments.closeButtonClilckHandler = DequeuePopup;
			PopupManager.instance.Enqueue<OneButtonPopup>(arguments, BasePopup.PopupType.NORMAL);
			
			return false;
		}
		else if(Main.instance.myPlayerDataManager.playerData.socialData.mySocialBoostingCount >= ConfigDataTable.instance.socialBoostingRequestMaxCount){
			
			OneButtonPopup.InitArguments arguments = new OneButtonPopup.InitArguments();
			arguments.titleText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SocialResourceEnoughPopup_Title);
			arguments.descText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SocialResourceEnoughPopup_Desc);
			arguments.buttonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SocialResourceEnoughPopup_Button);
			arguments.resourceType = BasePopup.ResourceType.NONE;
			arguments.buttonClickHandler = DequeuePopup;
			arguments.closeButtonClilckHandler = DequeuePopup;
			PopupManager.instance.Enqueue<OneButtonPopup>(arguments, BasePopup.PopupType.NORMAL);
			
			return false;
		}
		
		return true;
	}

	void DequeuePopup(object arg)
	{
		PopupManager.instance.Dequeue();
	}

	/// <summary>
	/// data is cast to bool only when errorType is NONE and data is a bool; otherwise the boost buttons return.
	/// </summary>
	void DidOnClickProduceGoldNectar(ServerErrorType errorType, object data)
	{
		if(errorType != ServerErrorType.NONE || !(data is bool))
		{
			if(errorType != ServerErrorType.NONE)
				NetworkManager.instance.ShowSystemMessageServerError(errorType);
			boostingGoldBtn.SetActive(true);
			boostingNectarBtn.SetActive(true);
			return;
		}
		bool success = (bool)data;
		
		// A false reply keeps both buttons hidden and changes no counters.
		if(success)
		{
			success = false;
			
			NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.FriendWindow_BoostingMessage), 5f);
			
			//Boosting Time 수정.
			SetBoostingTime();
			//친구에게 보낸 자원리셋.
			Main.instance.myPlayerDataManager.playerData.socialData.ResetsocialResourceReceivedTime();
			// Spawns the social effect at the town hall's scene object transform.
			Main.instance.myPlayerDataManager.playerData.socialData.CreateSocialFreindEffect(Main.instance.myPlayerDataManager.playerData.bgData.cachedBgTownHall.compBgObject.transform);
			// Adds one to the "boost_socialResource" achievement target, then runs the achievement
			// check.
			Main.instance.myPlayerDataManager.playerData.achievementData.AccumulateAchievementTargetCount("boost_socialResource",1);
			Main.instance.myPlayerDataManager.playerData.achievementData.IsAchieve();
			
			// Both counters rise by one, so the next CheckCanProduce compares the new values.
			Main.instance.myPlayerDataManager.playerData.socialData.mySocialBoostingCount++;
			Main.instance.myPlayerDataManager.playerData.socialData.totalSocialBoostingCount++;
		}
	}

	void OnClickFriendlyMatch()
	{
	}

	void OnClickVisitButtonInPopup(object arg)
	{
		// arg is the friend uid boxed by OnClickInfoButton. The visit coroutine starts before the
		// popup is dequeued.
		StartCoroutine(Main.instance.buildController.OnClickFriendVisit((long)arg));

		PopupManager.instance.Dequeue();
	}

	void OnClickInfoButton()
	{
		UserInfoPopup.InitArguments arguments = new UserInfoPopup.InitArguments();
		arguments.visitUserButtonClickHandler = OnClickVisitButtonInPopup;
		// The uid travels boxed. The (long) cast in OnClickVisitButtonInPopup succeeds only when
		// the boxed value is a long.
		arguments.visitButtonArg = _friendInfo.uid;
		
		PopupManager.instance.Enqueue<UserInfoPopup>(arguments, BasePopup.PopupType.NORMAL);
	}

	void CloseCurrentPopup(object needRefreshWindow)
	{
		PopupManager.instance.Dequeue();
		
		// needRefreshWindow must be a boxed bool; true marks the friends window for refresh and
		// reloads its last tab.
		if((bool)needRefreshWindow)
		{
			WindowManager.instance.GetWindow<FriendsWindow>().needRefresh = true;
			WindowManager.instance.GetWindow<FriendsWindow>().RefreshLastOpenedTab();
		}
	}
	
}
