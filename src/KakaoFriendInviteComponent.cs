/*
 * Shows one social user who can be invited and sends the invite. Init fills the name and profile
 * image and marks the entry invited when FriendsWindow already lists the user id. A click sends an
 * app request through GameServiceManager. On success the server is told of the invite, and its
 * reply updates the player's total invite count, shows a message and, when a bonus is present,
 * raises the inbox count.
 */
using UnityEngine;
using System.Collections.Generic;

public class KakaoFriendInviteComponent : MonoBehaviour {

	public UITexture profileImage;
	public UILabel nameLabel;
	public UILabel inviteRewardLabel;
	public GameObject inviteRewardObject;

	FriendsWindow _friendsWindow;

	/// <summary>
	/// Set to true in Init when the user id is already in FriendsWindow.alreadyInvitedUserIdList.
	/// </summary>
	bool _invited = false;

	/// <summary>
	/// Write-only through the property below; InviteFriend passes it to AppRequest as the recipient
	/// profile.
	/// </summary>
	UnityEngine.SocialPlatforms.IUserProfile _iUserProfile;

	public UnityEngine.SocialPlatforms.IUserProfile IUserProfile{
		set{
			_iUserProfile = value;
		}
	}

	/// <summary>
	/// Starts as an empty SocialUserInfo, so OnClickInviteButton still has an object when Init
	/// received null.
	/// </summary>
	SocialUserInfo _userInfo = new SocialUserInfo();

	public void Init(SocialUserInfo userInfo)
	{
		// The window is fetched first because the invited-list check below reads it.
		_friendsWindow = WindowManager.instance.GetWindow<FriendsWindow>();

		if(userInfo != null)
		{
			_userInfo = userInfo;
			nameLabel.text = _userInfo.nickName;

			inviteRewardObject.SetActive(false);

			DownloadUtility.DownloadProfileImageToUITexture(profileImage, userInfo.profileImageUrl);

			if(_friendsWindow.alreadyInvitedUserIdList.ContainsKey(_userInfo.userId))
			{
				_invited = true;
			}

		}else{

		}

		SetInviteButton();
	}

	void OnClickInviteButton()
	{
		InviteFriend(_userInfo);


	}

	void InviteFriend(object arg)
	{
		// Closes any popup already showing before the request starts.
		if(PopupManager.instance.IsPopupActive())
		{
			PopupManager.instance.Dequeue();
		}

		string title = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.FacebookInvite_Title);
		string message = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.FacebookInvite_Desc);

		// The callback reports only success. On failure a 5-second system message is shown and the
		// server is not contacted.
		GameServiceManager.instance.AppRequest(GameServiceManager.GameServiceType.Facebook, (bool success, GameServiceManager.GameServiceType type)=>{

			if(success){
				// The error text is empty because only the false branch of CompleteInviteFriend
				// shows it.
				CompleteInviteFriend(success, string.Empty);
			}else{
				NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_FacebookInviteFail), 5f);
			}
			
		}, message, _iUserProfile, title);
		
		
	}

	public void CompleteInviteFriend(bool result, string error)
	{
		if(result)
		{
			// Reports the invite to the server, and DidInviteFriend handles the reply.
			NetworkManager.instance.RequestFriendInviteFacebook(new JWWW.DelegateCallbackDictionary(DidInviteFriend));
		}else{
			OneButtonPopup.InitArguments arguments = new OneButtonPopup.InitArguments();
			arguments.titleText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.KakaoInvitePopup_FailTitle);
			arguments.descText = error;
			arguments.buttonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.KakaoInvitePopup_Ok);
			arguments.buttonClickHandler = InviteFail;
			arguments.buttonArg = null;
			
			PopupManager.instance.Enqueue<OneButtonPopup>(arguments, BasePopup.PopupType.NORMAL);
		}
		
	}

	void DidInviteFriend(ServerErrorType errorType, System.Collections.Generic.Dictionary<string, object> dic)
	{
		// A server error or a null reply leaves player data and UI unchanged.
		if(errorType == ServerErrorType.NONE && dic != null)
		{
			bool increaseInboxCount = false;
			string successMessage = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_FacebookInviteSuccess);
			
			//save totalInvitedCount
			Main.instance.myPlayerDataManager.playerData.socialData.totalInviteCount =  dic.GetInt("total_invite");
			
			//주어질 보상이 있다면 메시지 추가 및 inbox 카운트 추가.
			if(dic.ContainsKey("bonus"))
			{
				// A "bonus" key, whatever its value, appends the reward text and sets the flag
				// that later raises the inbox count.
				successMessage = successMessage + " "+LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Facebook_InviteSuccessReward);
				increaseInboxCount = true;
			}
			
			NguiController.instance.SystemMessage(successMessage, 5f);
			
			//유저 리스트 새로고침.
			WindowManager.instance.GetWindow<FriendsWindow>().RefreshInvitedUserId();
			
			InviteComplete(increaseInboxCount);

		}else{
		}
	}
	
	void InviteComplete(bool increaseInboxCount)
	{
		//inbox uncheck. refresh.
		if(increaseInboxCount)
		{
			// Raises the HUD inbox badge by one, then calls the inbox data's refresh timer handler
			// with a null argument.
			NguiController.instance.buildHud.GetComponent<BuildHud>().UpdateInboxCount(1);
			Main.instance.myPlayerDataManager.playerData.inboxData.OnServerInboxRefreshTimer(null);
		}
	}

	void InviteFail(object arg)
	{
		//No Action
		if(PopupManager.instance.IsPopupActive())
		{
			// Dequeues only when a popup is active, so an empty popup queue is left alone.
			PopupManager.instance.Dequeue();
		}
	}

	void CheckInvitedList()
	{
	}

	void SetInviteButton()
	{
	}

	void ClosePopup(object arg)
	{
		if(PopupManager.instance.IsPopupActive())
		{
			PopupManager.instance.Dequeue();
		}
	}
}
