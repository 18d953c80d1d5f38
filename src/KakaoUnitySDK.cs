/*
 * Connects the game's social-friends interface to the Kakao native extension, storing one pending
 * callback per operation and answering it from the native success or error handler. Start reads
 * the cached tokens from PlayerPrefs and initializes the extension, after which the authorization
 * flag is fetched. Login chains its steps: if already authorized it goes straight to LocalUser;
 * otherwise it runs a native login first. A successful LocalUser step then runs Friends, and the
 * caller's single callback is passed down the chain, so it fires once with true at the end, or
 * with false and a message at the step that failed. Each callback field keeps only the latest
 * caller, so a second request of the same kind before the first finishes replaces the first
 * callback.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using RenriVo.AssistantSystem.J;
using RenriVo.Controller;

namespace RenriVo.Manager.GameService;

public class KakaoUnitySDK : MonoBehaviour, ISocialFriends
{
    #region Singleton
    /// <summary>
    /// Set in Awake and cleared in OnDestroy, so it is null before this component wakes and after
    /// it is destroyed.
    /// </summary>
    public static KakaoUnitySDK instance;

    private string _accessToken;
    private string _refreshToken;

    private bool _kakaoAuthorized;

    // DelegateCallBack
    JWWW.DelegateCallbackDic<bool, string> _callbackCompleteLogin = null;
    JWWW.DelegateCallbackDic<bool, string> _callbackCompleteLogout = null;
    JWWW.DelegateCallbackDic<bool, string> _callbackCompleteLocalUser = null;
    JWWW.DelegateCallbackDic<bool, string> _callbackCompleteFriends = null;
    JWWW.DelegateCallbackDic<bool, string> _callbackCompleteUnregister = null;
    JWWW.DelegateCallbackDic<bool, string> _callbackCompleteSendMessage = null;
    #endregion

    #region properties
    /// <summary>
    /// Holds the refresh token read from PlayerPrefs in Start, or the one accepted by OnTokens.
    /// </summary>
    public string kakaoRefreshToken
    {
        get { return _refreshToken; }
    }
    #endregion properties

    #region MonoBehaviour Methods
    void Awake()
    {
        instance = this;
    }

    void OnDestroy()
    {
        // Clearing the callbacks here means the handlers that null-check them do nothing if a
        // native response arrives after destruction.
        instance = null;

        _callbackCompleteLogin = null;
        _callbackCompleteLogout = null;
        _callbackCompleteLocalUser = null;
        _callbackCompleteFriends = null;
        _callbackCompleteUnregister = null;
        _callbackCompleteSendMessage = null;
    }

    void Start()
    {
        _accessToken = PlayerPrefs.GetString(KakaoStringKeys.Commons.accessTokenKeyForPlayerPrefs);
        _refreshToken = PlayerPrefs.GetString(KakaoStringKeys.Commons.refreshTokenKeyForPlayerPrefs);

        // onInitComplete runs once initialization finishes and requests authorization. OnTokens
        // receives the token pair from the native side.
        KakaoNativeExtension.Instance.Init(onInitComplete, OnTokens);
    }

    void onInitComplete()
    {
        //Getting Authorized
        KakaoNativeExtension.Instance.Authorized(onAuthorized);
    }

    void onAuthorized(bool _authorized)
    {
        // Login reads this flag, so a Login call made before the native reply arrives takes the
        // full native login path.
        _kakaoAuthorized = _authorized;
    }
    #endregion MonoBehaviour Methods

    #region properties interface ISocialFriends
    public bool IsAuthorized
    {
        get { return _kakaoAuthorized; }
    }

    public string socialId
    {
        get
        {
            return KakaoLocalUser.Instance.userId;
        }
    }

    public string socialAccessToken
    {
        get
        {
            // Only an empty string triggers a reread from PlayerPrefs. A null value, which is what
            // the field holds before Start runs, is returned unchanged.
            if (_accessToken == string.Empty)
                _accessToken = PlayerPrefs.GetString(KakaoStringKeys.Commons.accessTokenKeyForPlayerPrefs);

            return _accessToken;
        }
    }

    /// <summary>
    /// Builds a new list of copies on each read, so changes to the returned list do not affect
    /// KakaoFriends.
    /// </summary>
    public List<SocialUserInfo> socialFriendsInfoList
    {
        get
        {
            List<SocialUserInfo> socialUserInfoList = new List<SocialUserInfo>();
                        
            for (int i = 0; i < KakaoFriends.Instance.friends.Count; ++i)
            {
                SocialUserInfo userInfo = new SocialUserInfo();
                userInfo.nickName = KakaoFriends.Instance.friends[i].nickname;
                userInfo.userId = KakaoFriends.Instance.friends[i].userid;
                userInfo.profileImageUrl = KakaoFriends.Instance.friends[i].profileImageUrl;
                userInfo.messageBlocked = KakaoFriends.Instance.friends[i].messageBlocked;

                socialUserInfoList.Add(userInfo);
            }

            return socialUserInfoList;
        }
    }

    /// <summary>
    /// Keyed by userid. Dictionary.Add throws if two entries in appFriends share a userid.
    /// </summary>
    public Dictionary<string, SocialUserInfo> socialGameFriendsInfoList
    {
        get
        {
            Dictionary<string, SocialUserInfo> socialUserInfoList = new Dictionary<string, SocialUserInfo>();

            for (int i = 0; i < KakaoFriends.Instance.appFriends.Count; ++i)
            {
                SocialUserInfo userInfo = new SocialUserInfo();
                userInfo.nickName = KakaoFriends.Instance.appFriends[i].nickname;
                userInfo.userId = KakaoFriends.Instance.appFriends[i].userid;
                userInfo.profileImageUrl = KakaoFriends.Instance.appFriends[i].profileImageUrl;
                userInfo.messageBlocked = KakaoFriends.Instance.appFriends[i].messageBlocked;

                socialUserInfoList.Add(userInfo.userId, userInfo);
            }

            return socialUserInfoList;
        }
    }

    /// <summary>
    /// messageBlocked is never set here, so it keeps its default value.
    /// </summary>
    public SocialUserInfo socialMyInfo
    {
        get
        {
            SocialUserInfo userInfo = new SocialUserInfo();
            userInfo.nickName = KakaoLocalUser.Instance.nickName;
            userInfo.userId = KakaoLocalUser.Instance.userId;
            userInfo.profileImageUrl = KakaoLocalUser.Instance.profileImageUrl;

            return userInfo;
        }
    }
    #endregion properties

    #region Methods interface ISocialFriends
    public void Login(JWWW.DelegateCallbackDic<bool, string> callbackFunction)
    {
        _callbackCompleteLogin = callbackFunction;
        
        // An authorized session skips the native login and goes straight to fetching the local
        // user. The login callback is forwarded there.
        if (_kakaoAuthorized)
        {
            LocalUser(_callbackCompleteLogin);
        }
        else
        {
            KakaoNativeExtension.Instance.Login(OnLoginComplete, OnLoginError);
        }
    }

	public void Logout(JWWW.DelegateCallbackDic<bool, string> callbackFunction)
    {
        _callbackCompleteLogout = callbackFunction;
        KakaoNativeExtension.Instance.Logout(OnLogoutComplete, OnLogoutError);
    }

	public void LocalUser(JWWW.DelegateCallbackDic<bool, string> callbackFunction)
    {
        _callbackCompleteLocalUser = callbackFunction;
        KakaoNativeExtension.Instance.LocalUser(OnLocalUserComplete, OnLocalUserError);
    }
	
	public void Friends(JWWW.DelegateCallbackDic<bool, string> callbackFunction)
    {
        _callbackCompleteFriends = callbackFunction;

        // The native friend list is queried only on Android and iOS. On other platforms the
        // callback gets success with an empty message at once, and the KakaoFriends lists are left
        // as they are.
        if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
            KakaoNativeExtension.Instance.Friends(OnFriendsComplete, OnFriendsError);
        else if (_callbackCompleteFriends != null)
            _callbackCompleteFriends(true, string.Empty);
    }

    public void Unregister(JWWW.DelegateCallbackDic<bool, string> callbackFunction)
    {
        _callbackCompleteUnregister = callbackFunction;
        KakaoNativeExtension.Instance.Unregister(OnUnregisterComplete, OnUnregisterError);
    }

    public static void DownloadProfileImage(UITexture texture, string profileImageUrl)
    {
        // The static method borrows Main.instance to host the coroutine, so Main.instance must
        // exist when it is called.
        Main.instance.StartCoroutine(DownloadProfileImageCoroutine(texture, profileImageUrl));
    }

	public void SendInviteGameMessage(JWWW.DelegateCallbackDic<bool, string> callbackFunction, string receiverId, string message)
	{
		_callbackCompleteSendMessage = callbackFunction;

        // Reports through the same send-message field as the link-message overload. The two share
        // one pending callback, so the later of the two calls wins.
        KakaoNativeExtension.Instance.sendInviteGameMessage(receiverId, message, null, OnSendInviteGameMessageComplete, OnSendInviteGameMessageError);
	}
	
    public void SendInviteGameMessage(JWWW.DelegateCallbackDic<bool, string> callbackFunction, string templateId, string receiverId, string imagePath, string message)
    {
        _callbackCompleteSendMessage = callbackFunction;

        // The message text goes to the native call inside a dictionary under the key "message".
        Dictionary<string, string> dicInputArgs = new Dictionary<string, string>();
        dicInputArgs.Add("message", message);

        KakaoNativeExtension.Instance.SendLinkMessage("113",
                                                      receiverId,
                                                      imagePath,
                                                      "itemid=01&count=1",
                                                      dicInputArgs,
                                                      OnSendImageMessageComplete,
                                                      OnSendImageMessageError);
    }
    #endregion Methods interface ISocialFriends

    #region Private Methods
    void OnSendImageMessageComplete()
    {
        if (_callbackCompleteSendMessage != null)
            _callbackCompleteSendMessage(true, string.Empty);
    }

    void OnSendImageMessageError(string status, string message)
    {
        if (_callbackCompleteSendMessage != null)
            _callbackCompleteSendMessage(false, message);
    }

    void OnSendInviteGameMessageComplete()
	{
		if (_callbackCompleteSendMessage != null)
			_callbackCompleteSendMessage(true, string.Empty);
	}
	
	void OnSendInviteGameMessageError(string status, string message)
	{
		if (_callbackCompleteSendMessage != null)
			_callbackCompleteSendMessage(false, message);
	}

    void OnUnregisterComplete()
    {
        if (_callbackCompleteUnregister != null)
            _callbackCompleteUnregister(true, string.Empty);
    }

    void OnUnregisterError(string status, string message)
    {
        if (_callbackCompleteUnregister != null)
            _callbackCompleteUnregister(false, message);
    }

    void OnLogoutComplete()
    {
        if (_callbackCompleteLogout != null)
            _callbackCompleteLogout(true, string.Empty);
    }

    void OnLogoutError(string status, string message)
    {
        if (_callbackCompleteLogout != null)
            _callbackCompleteLogout(false, message);
    }

    /// <summary>
    /// Login success is not reported directly. It continues the chain with LocalUser, passing the
    /// original login callback along.
    /// </summary>
    void OnLoginComplete()
    {
        LocalUser(_callbackCompleteLogin);
    }

    void OnLoginError(string status, string message)
    {
        if (_callbackCompleteLogin != null)
            _callbackCompleteLogin(false, message);
    }

    void OnLocalUserComplete()
    {
        // The callback passed to LocalUser is forwarded to Friends, so success is reported only
        // after the friend step.
        Friends(_callbackCompleteLocalUser);
    }

    void OnLocalUserError(string status, string message)
    {
        if (_callbackCompleteLocalUser != null)
            _callbackCompleteLocalUser(false, message);
    }

    void OnFriendsComplete()
    {
        if (_callbackCompleteFriends != null)
            _callbackCompleteFriends(true, string.Empty);
    }

    void OnFriendsError(string status, string message)
    {
        if (_callbackCompleteFriends != null)
            _callbackCompleteFriends(false, message);
    }

    protected void ShowAlertErrorMessage(string code, string message)
    {
        string globalErrorMessage = string.Empty;

        // With code "E1" and message "bad", the text is "Error Code : E1" plus a newline plus
        // "Error Message : bad". With a null code, the text starts with the newline.
        if (code != null)
        {
            globalErrorMessage = globalErrorMessage + "Error Code : " + code;
        }

        if (message != null)
        {
            globalErrorMessage += "\n";
            globalErrorMessage = globalErrorMessage + "Error Message : " + message;
        }

        KakaoNativeExtension.Instance.ShowAlertMessage(globalErrorMessage);
    }

    private void OnTokens(string accessToken, string refreshToken)
    {
        // The pair always goes to the native token cache. The local fields take the new values
        // only if the cache then reports valid tokens. Nothing is written back to PlayerPrefs
        // here.
        KakaoNativeExtension.Instance.updateTokenCache(accessToken, refreshToken);

        if (KakaoNativeExtension.Instance.hasValidTokenCache())
        {
            _accessToken = accessToken;
            _refreshToken = refreshToken;
        }
    }

    public static IEnumerator DownloadProfileImageCoroutine(UITexture uiTexture, string profileImageUrl)
    {
        WWW download = new WWW(profileImageUrl);
        yield return download;

        if (download.error != null)
        {

        }
        else
        {
            Texture2D downloadedTexture = download.texture;
            if (downloadedTexture != null)
            {
                // The texture is applied only when neither dimension is 8. An image with width or
                // height 8 is destroyed instead.
                if (downloadedTexture.width != 8 && downloadedTexture.height != 8)
                {
                    if (uiTexture != null)
                    {
                        uiTexture.mainTexture = downloadedTexture;
                        // Nulling the local reference transfers ownership to the UITexture, so the
                        // Destroy below only frees textures that were not applied.
                        downloadedTexture = null;
                    }
                }

                if (downloadedTexture != null)
                    Destroy(downloadedTexture);

                download.Dispose();
                download = null;
            }
        }
    }

    /// <summary>
    /// Builds an entry from the given id, nickname and image URL and appends it to the caller's
    /// list.
    /// </summary>
    void AddDummyKakaoUser(List<SocialUserInfo> socialUserInfoList, string userId, string nickName, string profileImageUrl)
    {
        SocialUserInfo userInfo = new SocialUserInfo();
        userInfo.userId = userId;
        userInfo.nickName = nickName;
        userInfo.profileImageUrl = profileImageUrl;

        socialUserInfoList.Add(userInfo);
    }
    #endregion Private Methods
}
