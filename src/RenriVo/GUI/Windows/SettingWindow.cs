/*
 * Sets up the settings screen. Init shows the default-account object outside the editor market,
 * shows the gift-code button only when the server's coupon flag is set, and fills the account-link
 * reward text. The buttons open the gift-code or recommender window, open the community page, or
 * start leaving the social service. Leaving goes through a two-button popup, and an action log is
 * sent after a successful unregister. The account-link reward callback refreshes the inbox on
 * success and updates the gem, message and account label in every case.
 */
using UnityEngine;
using RenriVo.AssistantSystem.J;
using RenriVo.Base;
using RenriVo.Controller;
using RenriVo.GUI;
using RenriVo.Manager;
using RenriVo.GUI.Popup;
using RenriVo.GUI.BaseSystem;
using LocalizationSystem;

namespace RenriVo.GUI.Windows
{
	public class SettingWindow : BaseSettingWindow
	{
		public GameObject giftCodeButtonGo;
		public UILabel accountLabel;
		public UILabel npsnLabel;
		public UILabel accountLinkRewardGemLabel;
		public UISprite loginSprite;
		public GameObject gemObj;

		public GameObject defaultAccountGo;

		public override void Init (object windowInitArg)
		{
			base.Init (windowInitArg);

			if (JWWW.instance.myIni.marketType == JWWW.MyIni.MarketType.EDITOR)
				defaultAccountGo.SetActive(false);
			else
				defaultAccountGo.SetActive(true);

			if (JWWW.instance.serverMessage.couponFlag)
				giftCodeButtonGo.SetActive(true);
			else
				giftCodeButtonGo.SetActive(false);
			
			// The localized description receives the configured gem reward as its single argument.
			accountLinkRewardGemLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.AccountLinkPopUp_SubDesc3),
			                                               ConfigDataTable.instance.accountLinkRewardGem);

			CheckGooglePlus();
		}

		public void CheckGooglePlus()
		{
		}

		[Beebyte.Obfuscator.SkipRename]
        private void OnClickGiftCodeButton()
        {
			WindowManager.instance.PushWindow<GiftCodeInputWindow>(null, true);
		}

		[Beebyte.Obfuscator.SkipRename]
		private void OnClickRecommenderButton()
		{
			WindowManager.instance.PushWindow<RecommenderWindow>(null, true);
		}

		[Beebyte.Obfuscator.SkipRename]
		protected override void OnCafe()
		{
			string url = "http://community.example/game";
			// The editor opens the page in the system browser and the two global markets use an
			// in-app webview. Any other market type opens nothing.
			switch (JWWW.instance.myIni.marketType)
			{
			case JWWW.MyIni.MarketType.EDITOR:
				Application.OpenURL(url);
				break;
			case JWWW.MyIni.MarketType.APPSTORE_GLOBAL:
			case JWWW.MyIni.MarketType.GOOGLE_GLOBAL:
				// The webview reports its closing to this object's name, calling CloseWebView below.
				UnityPluginManager.instance.ShowWebview(url, LocalizationTable.instance.GetString(LocalizationType.WebView_CafeTitle), this.name, "CloseWebView");
				break;
			}
		}

		[Beebyte.Obfuscator.SkipRename]
		public override void CloseWebView(string msg)
		{
			// Clears the base window's isAnyButtonClicked flag once the webview reports that it
			// closed.
			isAnyButtonClicked = false;
		}

		private void OnClickNotice()
        {
        }
		
		private void SendActionLog()
		{
			// The log is synced only when action logging is enabled.
			if (NetworkManager.instance.isActionLog)
			{
				NetworkManager.instance.SyncActionLogData(null, true, false, true);
			}
		}

		[Beebyte.Obfuscator.SkipRename]
		private void OnClickLeave()
		{
			TwoButtonPopup.InitArguments initArg;
			
			initArg = new TwoButtonPopup.InitArguments();
			initArg.titleText = LocalizationTable.instance.GetString(LocalizationType.Kakao_Leave);
			initArg.descText = LocalizationTable.instance.GetString(LocalizationType.Kakao_LeaveDecs);
			initArg.firstButtonText = LocalizationTable.instance.GetString(LocalizationType.Kakao_OK);
			initArg.firstButtonClickHandler = LeaveConfirm;
			initArg.firstButtonArg = null;
			initArg.secondButtonText = LocalizationTable.instance.GetString(LocalizationType.Kakao_Cancel);
			initArg.secondButtonClickHandler = LeaveCancel;
			initArg.secondButtonArg = null;
			
			// Both popup handlers dequeue the popup themselves.
			RenriVo.GUI.BaseSystem.PopupManager.instance.Enqueue<TwoButtonPopup>(initArg, BasePopup.PopupType.NORMAL);
		}

		private void LeaveConfirm(object arg)
		{
			// The popup is removed before the unregister request, so it is gone whatever the
			// result.
			PopupManager.instance.Dequeue();
			Main.instance.iSocialFriends.Unregister(DidUnregister);
		}

		private void DidUnregister(bool result, string error)
		{
			// A failed unregister is ignored here and sends no log.
			if (result)
				SendActionLog();
		}
		
		private void LeaveCancel(object arg)
		{
			PopupManager.instance.Dequeue();
		}

		private void AccountLinked()
		{
			// DidAccountLinkedReward handles the reply.
			NetworkManager.instance.RequestAccountLinkedReward(DidAccountLinkedReward, null);
		}

		private void DidAccountLinkedReward(bool result)
		{
			// Only a successful result refreshes the inbox. The gem object is hidden and the
			// success message and sign-out label are shown even when the result is false.
			if (result)
				Main.instance.myPlayerDataManager.playerData.inboxData.OnServerInboxRefreshTimer(null);

			gemObj.SetActive(false);
			NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.AuthIntegration_Succeed), 5f);
			accountLabel.text = LocalizationTable.instance.GetString(LocalizationType.SettingWindow_SignOut);
		}
	}
}
