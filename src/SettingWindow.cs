/*
 * Settings screen that extends BaseSettingWindow with gift code and recommender entry points, a
 * community page button, account leave and account link reward handling. Init shows the default
 * account display according to market type and the gift code button according to a server flag,
 * then fills the link reward text. Leaving goes through a confirm popup, then the social
 * unregister call, then an action log sync on success. Account linking requests a reward and then
 * updates the label, gem display and inbox.
 */
using UnityEngine;
using Player;

public class SettingWindow : BaseSettingWindow
{
	public GameObject giftCodeButtonGo;		///< 기프트 코드 버튼
	public UILabel accountLabel;
	public UILabel npsnLabel;
	public UILabel accountLinkRewardGemLabel;
	public UISprite loginSprite;
	public GameObject gemObj;

	/// <summary>
	/// 기본 계정 코드 노출 위치
	/// </summary>
	public GameObject defaultAccountGo;

	public override void Init(object windowInitArg)
	{
		base.Init(windowInitArg);

		// The default account display is hidden only for the editor market type.
		if (JWWW.JWWW.instance.myIni.marketType == JWWW.MyIni.MarketType.EDITOR)
		{
			defaultAccountGo.SetActive(false);
		}
		else
		{
			defaultAccountGo.SetActive(true);
		}

		// 기프트코드 서버 작업 사전 분리를 위한 조건 추가
		if (JWWW.JWWW.instance.serverMessage.couponFlag)
		{
			// The gift code button appears only while the server message's coupon flag is set.
			giftCodeButtonGo.SetActive(true);
		}
		else
		{
			giftCodeButtonGo.SetActive(false);
		}

		// The {0} receives the configured gem reward for linking an account.
		accountLinkRewardGemLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.AccountLinkPopUp_SubDesc3), ConfigDataTable.instance.accountLinkRewardGem); 

		CheckGooglePlus();
	}

	public void CheckGooglePlus()
	{
    }

	private void OnClickGiftCodeButton()
	{
		WindowManager.instance.PushWindow<GiftCodeInputWindow>(null);
	}

	private void OnClickRecommenderButton()
	{
		WindowManager.instance.PushWindow<RecommenderWindow>(null);
	}

	// 공지사항 버튼
	protected override void OnCafe()
	{
		string cafeUrl = "http://cafe.example/gamecommunity";

		// The editor opens the page in the external browser, the two global markets open an in-app
		// web view that calls CloseWebView on this object's name when done, and other markets do
		// nothing.
		switch (JWWW.JWWW.instance.myIni.marketType)
		{
			case JWWW.MyIni.MarketType.EDITOR:
				Application.OpenURL(cafeUrl);
				break;
			case JWWW.MyIni.MarketType.APPSTORE_GLOBAL:
			case JWWW.MyIni.MarketType.GOOGLE_GLOBAL:
				UnityPluginManager.instance.ShowWebview(cafeUrl, LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.WebView_CafeTitle),
					this.name, "CloseWebView");
				break;
			case JWWW.MyIni.MarketType.FACEBOOK_CANVAS:
				break;
			default:
				break;
		}
	}

	public override void CloseWebView(string msg)
	{
		// Resets the inherited isAnyButtonClicked flag once the web view closes.
		isAnyButtonClicked = false;
	}

	private void OnClickNotice()
	{
	}

    private void SendActionLog()
    {
        // Syncs only when action logging is enabled on the network manager.
        if (NetworkManager.instance.isActionLog)
        {
            Main.instance.myPlayerDataManager.SyncActionLogData(null, true, false, true);
        }
    }

	private void OnClickLeave()
	{
		TwoButtonPopup.InitArguments nextPopupArg = new TwoButtonPopup.InitArguments();

		nextPopupArg.titleText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Kakao_Leave);
		nextPopupArg.descText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Kakao_LeaveDecs);

		nextPopupArg.firstButtonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Kakao_OK);
		// Confirm leads to LeaveConfirm and cancel to LeaveCancel; both first dequeue this popup.
		nextPopupArg.firstButtonClickHandler = LeaveConfirm;
		nextPopupArg.firstButtonArg = null;

		nextPopupArg.secondButtonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Kakao_Cancel);
		nextPopupArg.secondButtonClickHandler = LeaveCancel;
		nextPopupArg.secondButtonArg = null;

		PopupManager.instance.Enqueue<TwoButtonPopup>(nextPopupArg);
	}

	private void LeaveConfirm(object arg)
	{
		PopupManager.instance.Dequeue();

		// DidUnregister receives the unregister result.
		Main.instance.iSocialFriends.Unregister(DidUnregister);
	}

	private void DidUnregister(bool result, string error)
	{
		// Only a successful unregister sends the action log; a failure does nothing.
		if (result)
		{
			// 액션로그 혹시몰라 추가
			// 경험치, 젬은 결제도 연관되어 있어서 일단 하지 않았다.
			SendActionLog();
		}
		else
		{

		}
	}

	private void LeaveCancel(object arg)
	{
		PopupManager.instance.Dequeue();
	}

	/// <summary>
	/// Requests the link reward; DidAccountLinkedReward handles the outcome.
	/// </summary>
	private void AccountLinked()
	{
		// 보상 요청, 팝업 보내기
		NetworkManager.instance.RequestAccountLinkedReward(DidAccountLinkedReward, null);
	}

	private void DidAccountLinkedReward(bool result)
	{
		// 인박스 가져오기
		if (result)
		{
			// A successful reward request triggers an inbox refresh so the reward mail arrives.
			Main.instance.myPlayerDataManager.playerData.inboxData.OnServerInboxRefreshTimer(null);
		}

		// 밸런스팀 - 본문창에 간결하게! '보상은 편지함을 확인해주세요' 후 -젬 UI 숨김 처리 요청
		gemObj.SetActive(false);
		// The gem display is hidden and the success message and sign-out label are set whether or
		// not result is true.
		NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.AuthIntegration_Succeed), 5);
		accountLabel.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SettingWindow_SignOut);
	}
}
