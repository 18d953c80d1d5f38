// Stand-in for the Kakao SDK for Unity (outside SDK): a sign-in and messaging service that is not
// rebuilt. It initialises, but nobody is signed in: there is no token, no local user and no friend,
// and log-in, user, friend, unregister and message requests answer with an error.
using System;
using System.Collections.Generic;

public static class KakaoStringKeys
{
    public static class Commons
    {
        public const string accessTokenKeyForPlayerPrefs = "kakao.accessToken";
        public const string refreshTokenKeyForPlayerPrefs = "kakao.refreshToken";
    }
}

public class KakaoNativeExtension
{
    const string NotSignedInStatus = "-1";
    const string NotSignedIn = "Kakao: not signed in";

    static KakaoNativeExtension instance;

    public static KakaoNativeExtension Instance
    {
        get { return instance ?? (instance = new KakaoNativeExtension()); }
    }

    // No tokens come, as nobody signs in.
    public void Init(Action onInitComplete, Action<string, string> onTokens)
    {
        if (onInitComplete != null)
            onInitComplete();
    }

    public void Authorized(Action<bool> callback)
    {
        if (callback != null)
            callback(false);
    }

    public void Login(Action onComplete, Action<string, string> onError) { Refuse(onError); }

    // Nobody stays signed in, which is what a log-out asks for.
    public void Logout(Action onComplete, Action<string, string> onError)
    {
        if (onComplete != null)
            onComplete();
    }

    public void LocalUser(Action onComplete, Action<string, string> onError) { Refuse(onError); }

    public void Friends(Action onComplete, Action<string, string> onError) { Refuse(onError); }

    public void Unregister(Action onComplete, Action<string, string> onError) { Refuse(onError); }

    public void sendInviteGameMessage(string receiverId, string message, Dictionary<string, string> metaInfo, Action onComplete, Action<string, string> onError)
    {
        Refuse(onError);
    }

    public void SendLinkMessage(string templateId, string receiverId, string imagePath, string executeUrl, Dictionary<string, string> metaInfo, Action onComplete, Action<string, string> onError)
    {
        Refuse(onError);
    }

    // A device alert; nothing is shown here.
    public void ShowAlertMessage(string message) { }

    public void updateTokenCache(string accessToken, string refreshToken) { }

    public bool hasValidTokenCache() { return false; }

    static void Refuse(Action<string, string> onError)
    {
        if (onError != null)
            onError(NotSignedInStatus, NotSignedIn);
    }
}

public class KakaoLocalUser
{
    static KakaoLocalUser instance;

    public static KakaoLocalUser Instance
    {
        get { return instance ?? (instance = new KakaoLocalUser()); }
    }

    public string userId = string.Empty;
    public string nickName = string.Empty;
    public string profileImageUrl = string.Empty;
}

public class KakaoFriends
{
    public class Friend
    {
        public string userid;
        public string nickname;
        public string profileImageUrl;
        public bool messageBlocked;
    }

    static KakaoFriends instance;

    public static KakaoFriends Instance
    {
        get { return instance ?? (instance = new KakaoFriends()); }
    }

    public readonly List<Friend> friends = new List<Friend>();
    public readonly List<Friend> appFriends = new List<Friend>();
}
