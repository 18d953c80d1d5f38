/*
 * Runs the global settings screen. On Init it shows the player's user id, checks the current
 * graphics quality, and lays out the account-link and bottom buttons from the integrated game
 * service and the server's coupon flag. Buttons open web views, the FAQ, sub-windows, or
 * two-button confirmation popups queued through PopupManager. A quality change is saved to
 * PlayerPrefs and followed by a full reload. Linking, detaching and logging out go through Main
 * and NetworkManager requests whose callbacks refresh this UI, pop windows or end the session.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using RenriVo.AssistantSystem.J;
using LocalizationSystem;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Popup;
using RenriVo.Manager.GameService;
using RenriVo.Manager;
using RenriVo.Controller;
using Beebyte.Obfuscator;
using RenriVo.Base;

namespace RenriVo.GUI.Windows
{
	/// <summary>
	/// Settings window built on BaseSettingWindow. Each popup button handler dequeues its own popup
	/// before acting, because PopupManager does not close it for them.
	/// </summary>
	public class GlobalSettingWindow : BaseSettingWindow
	{
		public GameObject connectButton;
		public GameObject disconnectButton;
		public UISprite disconnectIcon;
		public UILabel userIdLabel;
		public GameObject bottomButtonsGo;
		public GameObject bottomButtonsWithCouponButtonGo;
		public GameObject logoutButton;
		public UILabel logoutWarningLabel;

		public GameObject qualityCheckMarkGo;
		public GameObject standardCheckMarkGo;
		public GameObject fastCheckMarkGo;

		/// <summary>
		/// When true, UpdateBottomButton shows the coupon layout even without the server coupon
		/// flag and relabels its gift code button with account-link text. In that state
		/// OnClickGiftCodeButton does not open GiftCodeInputWindow.
		/// </summary>
		bool _useCouponButtonToLoadGameCenterData = false;

		/// <summary>
		/// Sprite names that UpdateUIByCurrentGameServiceType assigns to disconnectIcon, one for
		/// each linked service type.
		/// </summary>
		static string GAMECENTER_ICON_NAME = "GameCenter";
		static string GOOGLEPLUS_ICON_NAME = "googleplaygames";
		static string FACEBOOK_ICON_NAME = "facebookicon";
		static string MICROSOFT_ICON_NAME = "microsofticon";
		static string LINE_ICON_NAME = "lineicon";

		public override void Init(object windowInitArg)
		{
			// The base setup runs first, before any field here is read or UI is changed.
			base.Init(windowInitArg);

			userIdLabel.text = Main.instance.myPlayerDataManager.playerData.userId.ToString();

			SetCheckMark(Settings.instance.gameQualityType);

			// Both layout refreshes read live state: GameServiceManager and the market type for
			// the account buttons, and JWWW.serverMessage for the bottom row.
			UpdateUIByCurrentGameServiceType();
			UpdateBottomButton();
		}

		// Unity.onClick 호출함수에서 오버라이딩하기 위한 함수
		[SkipRename]
		protected override void OnCafe ()
		{
			string url = "https://community.example/official";
			SetGlobalSettingUrl(url, LocalizationSystem.LocalizationType.WebView_CafeTitle);
		}
		[SkipRename]
		public override void CloseWebView(string msg)
		{
			isAnyButtonClicked = false;
		}
	
		/// <summary>
		/// Turns on exactly one of the three check marks for a listed quality type. Any other value
		/// leaves all three as they were.
		/// </summary>
		void SetCheckMark(GameQualityType gameQualityType)
		{
			switch(gameQualityType)
			{
			case GameQualityType.QUALITY:
				qualityCheckMarkGo.SetActive(true);
				standardCheckMarkGo.SetActive(false);
				fastCheckMarkGo.SetActive(false);
				break;
			case GameQualityType.STANDARD:
				qualityCheckMarkGo.SetActive(false);
				standardCheckMarkGo.SetActive(true);
				fastCheckMarkGo.SetActive(false);
				break;
			case GameQualityType.FAST:
				qualityCheckMarkGo.SetActive(false);
				standardCheckMarkGo.SetActive(false);
				fastCheckMarkGo.SetActive(true);
				break;
			}
		}

		[SkipRename]
		void OnClickFastButton()
		{
			// Picking the quality already in use opens no popup. The same guard holds in the other
			// two quality handlers.
			if(Settings.instance.gameQualityType != GameQualityType.FAST)
			{
				ShowConfirmPopup(GameQualityType.FAST);
			}
		}

		[SkipRename]
		void OnClickStandardButton()
		{
			if(Settings.instance.gameQualityType != GameQualityType.STANDARD)
			{
				ShowConfirmPopup(GameQualityType.STANDARD);
			}
		}

		[SkipRename]
		void OnClickQualityButton()
		{
			if(Settings.instance.gameQualityType != GameQualityType.QUALITY)
			{
				ShowConfirmPopup(GameQualityType.QUALITY);
			}
		}

		/// <summary>
		/// Builds the Yes/No popup for a quality change. Nothing is saved unless the first button
		/// is pressed.
		/// </summary>
		void ShowConfirmPopup(GameQualityType gameQualityType)
		{
			var initArguments = new SystemTwoButtonPopup.InitArguments();
			initArguments.titleText = LocalizationTable.instance.GetString(LocalizationType.GameQualitySettingPopup_Title);

			string typeString = string.Empty;
			switch(gameQualityType)
			{
			case GameQualityType.QUALITY:
				typeString = LocalizationTable.instance.GetString(LocalizationType.GameQualitySettingPopup_QualityMode);
				break;
			case GameQualityType.STANDARD:
				typeString = LocalizationTable.instance.GetString(LocalizationType.GameQualitySettingPopup_StandardMode);
				break;
			case GameQualityType.FAST:
				typeString = LocalizationTable.instance.GetString(LocalizationType.GameQualitySettingPopup_FastMode);
				break;
			}

			// The localized description is formatted with the mode name. A type not listed in the
			// switch above leaves typeString empty.
			initArguments.descText = string.Format(LocalizationTable.instance.GetString(LocalizationType.GameQualitySettingPopup_Desc), typeString);
			initArguments.firstButtonText = LocalizationTable.instance.GetString(LocalizationType.GlobalLanguagePopupYesNo_Yes);
			initArguments.firstButtonClickHandler = delegate(object arg) {
				// Saves the enum name in lower case, so FAST is stored as "fast". The asset
				// variant follows from it: "sd" for FAST and "hd" for the other two.
				PlayerPrefs.SetString("gamequality", gameQualityType.ToString().ToLower());
				if(gameQualityType == GameQualityType.FAST)
				{
					PlayerPrefs.SetString("variant", "sd");
				}
				else
				{
					PlayerPrefs.SetString("variant", "hd");
				}
				// The whole game reloads so the new quality and variant are applied. This handler
				// does not dequeue the popup.
				Main.instance.Reload();
			};
			initArguments.secondButtonText = LocalizationTable.instance.GetString(LocalizationType.GlobalLanguagePopupYesNo_No);
			initArguments.secondButtonClickHandler = delegate (object arg) {
				PopupManager.instance.Dequeue();
			};

			// Queued as a SYSTEM popup, unlike the logout and disconnect popups, which use the
			// default type.
			PopupManager.instance.Enqueue<SystemTwoButtonPopup>(initArguments,BasePopup.PopupType.SYSTEM);
		}

		public void UpdateBottomButton()
		{
			// Shows one of two bottom rows, with or without the coupon button. Exactly one is
			// active after this call.
			if(JWWW.instance.serverMessage.couponFlag || _useCouponButtonToLoadGameCenterData)
			{
				bottomButtonsWithCouponButtonGo.SetActive(true);
				bottomButtonsGo.SetActive(false);

				if(_useCouponButtonToLoadGameCenterData)
				{
					// The label is found by the child path "GiftCode/s_Label" under the coupon
					// row, so renaming that hierarchy breaks this lookup.
					UILabel label = bottomButtonsWithCouponButtonGo.transform.FindChild("GiftCode/s_Label").GetComponent<UILabel>();
					label.text = LocalizationTable.instance.GetString(LocalizationType.GameCenterAccountLink_Tite);
				}
			}
			else
			{
				bottomButtonsWithCouponButtonGo.SetActive(false);
				bottomButtonsGo.SetActive(true);
			}
		}

		void GameServiceIntegratedDelegate(GameServiceManager.GameServiceType type, bool success)
		{
		}

		void UpdateUIByCurrentGameServiceType()
		{
			// In the editor market the connect button is shown but disabled and disconnect is
			// hidden. The logout button and warning label are not touched in this branch.
			if(JWWW.instance.myIni.marketType == JWWW.MyIni.MarketType.EDITOR)
			{
				connectButton.SetActive(true);
				connectButton.GetComponent<UIImageButton>().isEnabled = false;
				disconnectButton.SetActive(false);
			}
			else
			{
				// A linked service hides connect and shows disconnect with that service's icon.
				// Logout stays visible for every type.
				switch(GameServiceManager.instance.currentIntegratedServiceType)
				{
				case GameServiceManager.GameServiceType.GameCenter:
					connectButton.SetActive(false);
					disconnectButton.SetActive(true);
					logoutButton.SetActive(true);		
					logoutWarningLabel.gameObject.SetActive(true);
					disconnectIcon.spriteName = GAMECENTER_ICON_NAME;
					break;
				case GameServiceManager.GameServiceType.GooglePlay:
					connectButton.SetActive(false);
					disconnectButton.SetActive(true);
					logoutButton.SetActive(true);
					logoutWarningLabel.gameObject.SetActive(true);
					disconnectIcon.spriteName = GOOGLEPLUS_ICON_NAME;
					break;
				case GameServiceManager.GameServiceType.Facebook:
					connectButton.SetActive(false);
					disconnectButton.SetActive(true);
					logoutButton.SetActive(true);
					logoutWarningLabel.gameObject.SetActive(true);
					disconnectIcon.spriteName = FACEBOOK_ICON_NAME;
					break;
				case GameServiceManager.GameServiceType.MicrosoftLive:
					connectButton.SetActive(false);
					disconnectButton.SetActive(true);
					logoutButton.SetActive(true);
					logoutWarningLabel.gameObject.SetActive(true);
					disconnectIcon.spriteName = MICROSOFT_ICON_NAME;
					break;
				case GameServiceManager.GameServiceType.Line:
					connectButton.SetActive(false);
					disconnectButton.SetActive(true);
					logoutButton.SetActive(true);
					// Line is the only linked type that hides the logout warning label.
					logoutWarningLabel.gameObject.SetActive(false);
					disconnectIcon.spriteName = LINE_ICON_NAME;
					break;
				default:
					// Covers None and any type not listed above: the player can connect, and the
					// logout warning is shown.
					connectButton.SetActive(true);
					disconnectButton.SetActive(false);
					logoutButton.SetActive(true);
					logoutWarningLabel.gameObject.SetActive(true);
					break;
				}
			}
		}		
		
		[SkipRename]
		void OnClickAgreementButton()
		{
			string url = "https://support.example/a/game/?s=term-of-service-and-privacy-policy&f=terms-of-service-and-privacy-policy";
			SetGlobalSettingUrl(url, LocalizationType.GlobalSettingWindow_AgreementTitle);
		}
		
		[SkipRename]
		void OnClickQuestionButton()
		{
			HelpShiftManager.instance.ShowFAQs();
		}
		
		[SkipRename]
		void OnClickGiftCodeButton()
		{
			if(_useCouponButtonToLoadGameCenterData)
			{
			}
			else
			{
				WindowManager.instance.PushWindow<GiftCodeInputWindow>(null);
			}			
		}
		
		void SetGlobalSettingUrl(string url, LocalizationSystem.LocalizationType iosWebViewTitle)
		{
			// Passing this object's name and "CloseWebView" lets the plugin call CloseWebView on
			// this window when the view closes.
			UnityPluginManager.instance.ShowWebview(url, LocalizationSystem.LocalizationTable.instance.GetString(iosWebViewTitle), this.name, "CloseWebView");
		}

		[SkipRename]
		void OnClickConnectButton()
		{	
			// Opens the login window in linking mode. Guest cannot be chosen, Facebook can, the
			// window may be closed, and terms are not shown. The result comes back through
			// GameServiceLoginResultCallback.
			var initArgument = new GlobalLoginWindow.InitArguments();
			initArgument.cannotChoiceGuest = true;
			initArgument.cannotChoiceFacebook = false;
			initArgument.cannotClose = false;
			initArgument.showTermOfService = false;
			initArgument.loginCallback = new GlobalLoginWindow.LoginCallbackFunction(GameServiceLoginResultCallback);

			WindowManager.instance.PushWindow<GlobalLoginWindow>(initArgument);		
		}

		void GameServiceLoginResultCallback(GameServiceManager.GameServiceType type, bool success)
		{
			if(success)
			{
				// A successful platform login still has to be tied to the game account on the
				// server. RequestIntegrateGID runs as a coroutine on Main.
				Main.instance.StartCoroutine(Main.instance.RequestIntegrateGID(type, (ServerErrorType errType, Dictionary<string, object> dic) => {

					// Both the success and failure paths clear skipHideProgressDialog before
					// calling HideProgressDialog.
					NguiController.instance.skipHideProgressDialog = false;
					NguiController.instance.HideProgressDialog();

					// Main handles the response before the result is shown, whatever the error
					// type.
					Main.instance.ResponseIntegrateGID(errType, dic);

					if(errType == ServerErrorType.NETWORK_OK)
					{
						NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.AuthIntegration_Succeed), 5f);
						// On success the top window is popped and FriendsWindow is told that the
						// social platform changed.
						WindowManager.instance.PopWindow();
						WindowManager.instance.GetWindow<FriendsWindow>().SocialPlatformChanged();
					}
					else
					{
						NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.ServerError_AuthIntegrationFail), 5f);
					}

				}));
			}
			else
			{
				NguiController.instance.skipHideProgressDialog = false;
				NguiController.instance.HideProgressDialog();
				NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.GameCenter_LoginFail), 5f);
			}
		}

		[SkipRename]
		void OnClickDisconnectButton()
		{
			// Uses the service linked right now, so the popup names that service.
			ShowGuestWarningPopup(GameServiceManager.instance.currentIntegratedServiceType);
		}

		[SkipRename]
		void OnClickLogoutButton()
		{
			// Logout asks for confirmation in two stages. A player with no linked service gets a
			// second warning popup before SendActionLog runs.
			var initArguments = new SystemTwoButtonPopup.InitArguments();
			initArguments.titleText = LocalizationTable.instance.GetString(LocalizationType.LogoutPopup_Title);
			initArguments.descText = LocalizationTable.instance.GetString(LocalizationType.LogoutPopup_Desc);
			initArguments.resourceType = BasePopup.ResourceType.NONE;
			initArguments.firstButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Confirm);
			initArguments.firstButtonClickHandler = delegate(object arg) {

				// 현재 게임서비스에 연동하지 않은 상태이면. 비연동의 경우 계정복구가 안되므로 경고메시지 노출. 
				if(GameServiceManager.instance.currentIntegratedServiceType == GameServiceManager.GameServiceType.None)
				{
					// The first popup is dequeued before the guest warning is queued, so the two
					// never show at once.
					PopupManager.instance.Dequeue();
					var confirmArg = new SystemTwoButtonPopup.InitArguments();

					confirmArg.titleText = LocalizationTable.instance.GetString(LocalizationType.LogoutPopup_Title);
					confirmArg.descText = LocalizationTable.instance.GetString(LocalizationType.LogoutPopup_DescGuestWarning);
					confirmArg.resourceType = BasePopup.ResourceType.NONE;
					confirmArg.firstButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Confirm);
					confirmArg.firstButtonClickHandler = delegate(object arg1) {
						PopupManager.instance.Dequeue();
						SendActionLog();
					};
					confirmArg.secondButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Cancel);
					confirmArg.secondButtonClickHandler = delegate(object arg1) {
						PopupManager.instance.Dequeue();
					};

					PopupManager.instance.Enqueue<SystemTwoButtonPopup>(confirmArg);
				}
				else
				{
					PopupManager.instance.Dequeue();
					SendActionLog();
				}
			}; 
			initArguments.secondButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Cancel);
			initArguments.secondButtonClickHandler = delegate(object arg) {
				PopupManager.instance.Dequeue();
			};

			PopupManager.instance.Enqueue<SystemTwoButtonPopup>(initArguments);
		}

		[SkipRename]
		void OnClickLanguageButton()
		{
			WindowManager.instance.PushWindow<GlobalLanguageWindow>(null);
		}
		
		[SkipRename]
		void OnClickGameQualityButton()
		{
			PopupManager.instance.Enqueue<GameQualitySettingPopup>(null);
		}

		/// <summary>
		/// When action logging is on, pending log data is synced first and RequestGameLogoutGlobal
		/// runs as its callback. Otherwise logout is requested at once with a null item.
		/// </summary>
		void SendActionLog()
		{
			if(NetworkManager.instance.isActionLog)
			{
				NetworkManager.instance.SyncActionLogData(new JWWW.DelegateCallback(RequestGameLogoutGlobal), true);
			}
			else
			{
				RequestGameLogoutGlobal(null);
			}
		}

		void GameLogout(JWWW.WWWItem item)
		{
			Main.instance.DidLogout(true, string.Empty);
		}

		void RequestGameLogoutGlobal(JWWW.WWWItem item)
		{
			// The local logout in GameLogout runs whatever errorType the server returns. The push
			// token is sent with the request.
			NetworkManager.instance.RequestLogoutGlobal(delegate(ServerErrorType errorType, Dictionary<string, object> dic) {
				GameLogout(null);
			}, UnityPluginManager.instance.pushToken);
		}


		/// <summary>
		/// Builds the confirmation for detaching the given service. Title and description are
		/// formatted with its localized name, which is empty for an unlisted type.
		/// </summary>
		void ShowGuestWarningPopup(GameServiceManager.GameServiceType type)
		{
			string serviceTypeText = string.Empty;
			switch(type)
			{
			case GameServiceManager.GameServiceType.GameCenter:
				serviceTypeText = LocalizationTable.instance.GetString(LocalizationType.SettingWindow_GameCenterText);
				break;
			case GameServiceManager.GameServiceType.GooglePlay:
				serviceTypeText = LocalizationTable.instance.GetString(LocalizationType.SettingWindow_GooglePlusText);
				break;
			case GameServiceManager.GameServiceType.Facebook:
				serviceTypeText = LocalizationTable.instance.GetString(LocalizationType.SettingWindow_FaceBookText);
				break;
			case GameServiceManager.GameServiceType.MicrosoftLive:
				serviceTypeText = LocalizationTable.instance.GetString(LocalizationType.SettingWindow_MicrosoftText);
				break;
			case GameServiceManager.GameServiceType.Line:
				serviceTypeText = LocalizationTable.instance.GetString(LocalizationType.SettingWindow_LineText);
				break;
			default:
				break;
			}

			var confirmArg = new SystemTwoButtonPopup.InitArguments();
			string fullTitleText = string.Format(LocalizationTable.instance.GetString(LocalizationType.GameServiceDisconncetPopup_Title), serviceTypeText);
			string fullDescText = string.Format(LocalizationTable.instance.GetString(LocalizationType.GameServiceDisconncetPopup_Desc), serviceTypeText);

			confirmArg.titleText = fullTitleText;
			confirmArg.descText =  fullDescText;
			confirmArg.resourceType = BasePopup.ResourceType.NONE;
			confirmArg.firstButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Confirm);
			confirmArg.firstButtonClickHandler = delegate(object arg) {
				PopupManager.instance.Dequeue();	

				// The detach request runs as a coroutine on this component, and
				// ResponseDetachinSettingWindow handles the reply.
				StartCoroutine(Main.instance.RequestDetach(type, new JWWW.DelegateCallbackDictionary(ResponseDetachinSettingWindow)));

				// Facebook and Line are also disconnected in GameServiceManager, with a callback
				// that does nothing. Other types are only detached through the server request.
				if(type == GameServiceManager.GameServiceType.Facebook || type == GameServiceManager.GameServiceType.Line)
				{
					GameServiceManager.instance.Disconnect(type ,(bool success, GameServiceManager.GameServiceType type1) => {});
				}
			}; 
			confirmArg.secondButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Cancel);
			confirmArg.secondButtonClickHandler = delegate(object arg) {
				PopupManager.instance.Dequeue();
			};

			PopupManager.instance.Enqueue<SystemTwoButtonPopup>(confirmArg);			
		}

		/// <summary>
		/// Lets Main process the detach result first, then redraws the account buttons from the
		/// updated service type.
		/// </summary>
		void ResponseDetachinSettingWindow(ServerErrorType errorType, Dictionary<string, object> data)
		{
			Main.instance.ResponseDetach(errorType, data);
			UpdateUIByCurrentGameServiceType();
		}
	}
}
