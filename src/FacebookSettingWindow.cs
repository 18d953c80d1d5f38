/*
 * Settings window that shows the flag of the current language and shows or hides the gift-code
 * button according to a server flag. Its buttons push the gift-code or language windows or pass a
 * page address to OpenURLforWebPlayer.
 */
using UnityEngine;
using System.Collections.Generic;
using Utility;
using Cache;
using Player.Language;
using LocalizationSystem;

public class FacebookSettingWindow : BaseSettingWindow
{
    public GameObject giftCodeButtonGo;

    public UITexture  nationFlagTexture;

    public override void Init(System.Object windowInitArg)
    {
        base.Init(windowInitArg);

        string languageCode = LocalizationTable.instance.languageCode.ToString();

        // The first table whose code equals the current language code as a string gives the flag;
        // if none matches, the texture is left unchanged.
        foreach (KeyValuePair<string, GlobalLanguageInfoTable> entry in GlobalLanguageTable.instance.globalLanguageInfoTables)
        {
            GlobalLanguageInfoTable languageInfoTable = entry.Value;
            if (languageInfoTable.languageCode == languageCode)
            {
                nationFlagTexture.mainTexture = languageInfoTable.languageTexture;
                break;
            }
        }

        // The server message's coupon flag alone decides whether gift codes can be entered here.
        if (JWWW.instance.serverMessage.couponFlag)
        {
            giftCodeButtonGo.SetActive(true);
        }
        else
        {
            giftCodeButtonGo.SetActive(false);
        }
    }

    protected override void OnCafe()
    {
        string url = "http://fanpage.example/game-official";

        OpenURLforWebPlayer(url);
    }

	void OnClickAgreementButton()
	{
		string url = "https://support.example/a/game/?s=terms-of-service-and-privacy-policy&f=terms-of-service-and-privacy-policy";
		OpenURLforWebPlayer (url);
	}

	void OnClickQuestionButton()
	{
        string url = "http://support.example/a/game/";
        OpenURLforWebPlayer(url);
	}

    void OnClickGiftCodeButton() 
    {
        WindowManager.instance.PushWindow<GiftCodeInputWindow>();
    }

    void OnClickLanguageButton()
    {
        WindowManager.instance.PushWindow<GlobalLanguageWindow>();
    }

    void OpenURLforWebPlayer(string url)
    {
        if (JWWW.instance.myIni.marketType == JWWW.MyIni.MarketType.FACEBOOK_CANVAS)
        {
        }
    }

    /// <summary>
    /// Clears the base window's button-click flag when the web view closes; the message is not
    /// used.
    /// </summary>
    public override void CloseWebView(string msg)
    {
        isAnyButtonClicked = false;
    }
}
