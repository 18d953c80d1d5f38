/*
 * Holds login and notice state for a platform service as a Unity singleton and records the results
 * of the service's callbacks. Login, LoginForKakao and LoginGuest store a completion callback, and
 * only Login also records whether an account link is in progress. FailedLogin later reads that
 * stored state to decide whether to call the callback or reload the game. The notification and
 * banner handlers keep their latest payload in _msg, and the ending-banner exit handler quits the
 * application.
 */
using NetServ.Net.Json;
using UnityEngine;
using RenriVo.AssistantSystem.J;
using RenriVo.Controller;

namespace RenriVo.Manager.GameService;

public class NPAUnitySDK : MonoBehaviour
{
    private const string SENDER_ID = "YOUR_GCM_SENDER_ID";
    
    private string			_msg;

    public long npSn;
    public long nexonSN;

    public string npToken;
    public bool showNPAUI;


    JWWW.DelegateCallbackNoParam _callbackFunction = null;

    bool _accountLinked;

    public string npaCode;
	
    bool _isReload = true;
	
    #region Singleton
    public static NPAUnitySDK instance = null;

    void Awake()
    {
        instance = this;
    }

    void OnDestroy()
    {
        instance = null;
    }

    // Use this for initialization
    void Start()
    {
    }
    #endregion

    #region Public Methods

    public void Login(JWWW.DelegateCallbackNoParam callbackFunction, bool accountLinked = false)
    {
        _callbackFunction = callbackFunction;
        _accountLinked = accountLinked;
		
        // An account-link login also sets showNPAUI to true. A plain login leaves showNPAUI as it
        // was.
        if (accountLinked == true)
        {
            showNPAUI = true;
        }
    }
	
	void Login()
	{
		if (JWWW.instance.myIni.marketType == JWWW.MyIni.MarketType.GOOGLE_KAKAO)
		{
		}
	}

    public void LoginForKakao(JWWW.DelegateCallbackNoParam callbackFunction, string kakaoId, string accessToken)
    {
        _callbackFunction = callbackFunction;
    }

    public void LoginGuest(JWWW.DelegateCallbackNoParam callbackFunction)
    {
        _callbackFunction = callbackFunction;
    }

    public void Logout(bool isReload = true)
    {
		
        _isReload = isReload;
    }

    public void FailedLogin()
    {
		
		// On the GOOGLE_KAKAO market the stored callback is invoked. On other markets a failed
		// plain login reloads the game, while a failed account link does not. The link flag is
		// cleared either way, so the next failure reloads.
		if(JWWW.instance.myIni.marketType == JWWW.MyIni.MarketType.GOOGLE_KAKAO)
		{
			if (_callbackFunction != null)
				_callbackFunction();
		}
		else
		{
			if (_accountLinked == false)
			{
				Main.instance.Reload();
			}
			
			_accountLinked = false;
		}
    }

    public void ShowService()
    {
        // Puts nickname, user id and bundle version in that order into an array under
        // "questionInfos". This requires Main's player data and JWWW's ini to be loaded.
        JsonArray questionInfos = new JsonArray();

        questionInfos.Add(Main.instance.myPlayerDataManager.playerData.basicData.nickname);
        questionInfos.Add(Main.instance.myPlayerDataManager.userId.ToString());
        questionInfos.Add(JWWW.instance.myIni.bundleVersion);

        JsonObject args = new JsonObject();
        args.Add("questionInfos", questionInfos);
    }

    public void ShowFAQ()
    {
    }

    public void ShowBanner()
    {
    }

    public void ShowNotice()
    {
    }

    public void OnRecvNotification(JsonObject recvNotification)
    {
        JsonWriter Serialized = new JsonWriter();
		
        // The notification is serialized to JSON text and kept in _msg, replacing any earlier
        // banner message.
        recvNotification.Write(Serialized);

        _msg = Serialized.ToString();
    }

    public void OnEndingBannerClick(string landInfo)
    {
        _msg = "OnEndingBannerClick = " +  landInfo;
    }
	
    public void OnEndingBannerDismiss()
    {

    }
	
    public void OnEndingBannerExit()
    {
        Application.Quit();
    }

    public void OnBannerClick(string landInfo)
    {
        _msg = "OnBannerClick = " + landInfo;
    }
	
    public void OnBannerDismiss()
    {
        _msg = "OnBannerDismiss";
    }
    #endregion
}
