/*
 * Wraps Game Center (through Unity's Social API), Google Play Games and a Facebook wrapper behind
 * one enum-keyed interface. It covers sign-in, friends, leaderboards, achievements, sharing, app
 * requests, platform UIs and Facebook payments. Many public methods first pass CanUseThisManager
 * and GetAuthenticated, then switch on GameServiceType to pick the platform object, so an
 * unsupported or signed-out service falls through to an empty, null or false result. The static
 * instance and all wrapper fields are set up in Awake and dropped in OnDestroy. Callers that need
 * Game Center verification data must run RequestVerificationInformation as a coroutine before
 * reading GetVerificationInformation.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;
using GooglePlayGames;
public class GameServiceManager : MonoBehaviour {
    /// <summary>
    /// Singleton reference set by Awake and cleared by OnDestroy; GetAuthenticated reports false
    /// while it is null, which makes the methods it guards return early.
    /// </summary>
    public static GameServiceManager instance = null;
    /// <summary>
    /// Values run from None (0) to Facebook (3); MAX equals 4 and serves as the entry count when
    /// InitializeIntegratedList fills the integrated table, so a new service must be added before
    /// MAX.
    /// </summary>
    public enum GameServiceType
    {
        None,
        GameCenter,
        GooglePlay,
        Facebook,

        MAX
    }
    //---------------------------------------
    public FacebookPayReception lastPayReception { get { return _lastPayReception; } }
    /// <summary>
    /// True while GenerateGameCenterVerificationSignature is polling for a native response, so code
    /// outside the coroutine can see that a request is in flight.
    /// </summary>
    public bool WaitingForGameCenterVerificationValue { get { return _waitingForGameCenterVerificationValue; } }
    /// <summary>
    /// Creates the Facebook wrapper, takes the shared Play Games platform instance, maps the Trophy
    /// leaderboard to its ID, and seeds that ID's cached score with -1 so the first
    /// SetLeaderboardPoint for any other value is reported. The ID table must be filled before the
    /// score cache because the cache is keyed by the ID string.
    /// </summary>
    void Initialize()
    {
        _facebookWrapper = new FacebookWrapper();
        _googlePlayWrapper = PlayGamesPlatform.Instance;
        _leaderboardIDList = new Dictionary<LeaderboardType, string>();
        _leaderboardIDList[LeaderboardType.Trophy] = "YOUR_LEADERBOARD_ID";
        _lastLeaderboardScoreList = new Dictionary<string, long>();
        _lastLeaderboardScoreList[_leaderboardIDList[LeaderboardType.Trophy]] = -1L;
        InitializeIntegratedList();
    }
    /// <summary>
    /// Releases every reference Initialize created plus the cached verification data; OnDestroy
    /// clears instance first, so methods guarded by GetAuthenticated stop before touching the
    /// nulled fields.
    /// </summary>
    void Destroy()
    {
        _facebookWrapper = null;
        _googlePlayWrapper = null;
        _leaderboardIDList = null;
        _lastLeaderboardScoreList = null;
        _currentIntegratedServiceIDList = null;
        GCVerificationStructure = null;
    }
    //---------------------------------------
    /// <summary>
    /// 연동된 서비스들을 다시 초기화하는 함수.
    /// </summary>
    public void InitializeIntegratedList()
    {
        // Pre-sizes the table to MAX (4) and adds one empty entry for each value from None (0) to
        // Facebook (3); an empty string means not integrated, so after this call GetIntegrated is
        // false for every service.
        _currentIntegratedServiceIDList = new Dictionary<GameServiceType, string>((int)GameServiceType.MAX);
        for(int i=0; i < (int)GameServiceType.MAX; ++i)
        {
            _currentIntegratedServiceIDList.Add((GameServiceType)i, string.Empty);
        }
    }
    /// <summary>
    /// As written this returns true, so every CanUseThisManager guard in the class passes.
    /// </summary>
    bool CanUseThisManager()
    {
        bool use = true;
        return use;
    }
    #region Base
    /// <summary>
    /// Reads the authenticated flag from the local user of the chosen platform: Unity's
    /// Social.localUser for Game Center, the Play Games platform for Google Play, and the wrapper
    /// for Facebook; None and MAX give false.
    /// </summary>
    public bool GetAuthenticated(GameServiceType type)
    {
        if (!CanUseThisManager())
            return false;

        if (instance == null)
        {
            return false;
        }

        switch(type)
        {
            case GameServiceType.GameCenter:
                return Social.localUser.authenticated;
            case GameServiceType.GooglePlay:
                return _googlePlayWrapper.localUser.authenticated;
            case GameServiceType.Facebook:
                return _facebookWrapper.localUser.authenticated;
            default:
                return false;
        }
    }
    /// <summary>
    /// The names round-trip with GetGameServiceType; None and MAX give an empty string, which maps
    /// back to None, so MAX does not survive the round trip.
    /// </summary>
    public static string GetGameServiceNameString(GameServiceType type)
    {
        switch(type)
        {
            case GameServiceType.GameCenter:
                return "apple";
            case GameServiceType.GooglePlay:
                return "google";
            case GameServiceType.Facebook:
                return "facebook";
            default:
                return string.Empty;
        }
    }
    /// <summary>
    /// Matching is exact and case-sensitive, so "Apple" or " apple" yields None, as do null and
    /// empty input.
    /// </summary>
    public static GameServiceType GetGameServiceType(string serviceName)
    {
        if (string.IsNullOrEmpty(serviceName))
            return GameServiceType.None;

        switch(serviceName)
        {
            case "apple":
                return GameServiceType.GameCenter;
            case "google":
                return GameServiceType.GooglePlay;
            case "facebook":
                return GameServiceType.Facebook;
            default:
                return GameServiceType.None;
        }
    }
    /// <summary>
    /// Returns the platform's own local user ID only while signed in; this is separate from the
    /// integrated IDs stored by SetIntegrated.
    /// </summary>
    public string GetPlayerId(GameServiceType type)
    {
        if (!CanUseThisManager())
            return string.Empty;

        if (!GetAuthenticated(type))
            return string.Empty;

        switch(type)
        {
            case GameServiceType.GameCenter:
                return Social.localUser.id;
            case GameServiceType.GooglePlay:
                return _googlePlayWrapper.localUser.id;
            case GameServiceType.Facebook:
                return _facebookWrapper.localUser.id;
            default:
                return string.Empty;
        }
    }
    /// <summary>
    /// Same guard pattern as GetPlayerId; a signed-out or unsupported service yields an empty
    /// string rather than null.
    /// </summary>
    public string GetPlayerName(GameServiceType type)
    {
        if (!CanUseThisManager())
            return string.Empty;
        if (!GetAuthenticated(type))
            return string.Empty;

        switch(type)
        {
            case GameServiceType.GameCenter:
                return Social.localUser.userName;
            case GameServiceType.GooglePlay:
                return _googlePlayWrapper.localUser.userName;
            case GameServiceType.Facebook:
                return _facebookWrapper.localUser.userName;
            default:
                return string.Empty;
        }
    }
    /// <summary>
    /// Coroutine that only does work for Game Center: when no verification data is cached it waits
    /// for GenerateGameCenterVerificationSignature to finish. Other services need nothing here, so
    /// the coroutine ends at once. Run it with StartCoroutine and wait on it before calling
    /// GetVerificationInformation.
    /// </summary>
    public IEnumerator RequestVerificationInformation(GameServiceType type)
    {
        if (!CanUseThisManager())
            yield break;
        if (!GetAuthenticated(type))
            yield break;

        switch(type)
        {
            case GameServiceType.GameCenter:
            {
                // Cached data is reused, so a second call makes no native request; setting
                // GCVerificationStructure to null forces a fresh signature.
                if (GCVerificationStructure == null)
                {
                    yield return StartCoroutine(GenerateGameCenterVerificationSignature());
                }
                break;
            }
        }
    }
    /// <summary>
    /// Builds the payload for verification: Game Center gives the six signature fields, while
    /// Google Play and Facebook give a single access_token entry. It returns null when signed out,
    /// for None, and for Game Center before verification data exists.
    /// </summary>
    public Dictionary<string, object> GetVerificationInformation(GameServiceType type)
    {
        if (!CanUseThisManager())
            return null;
        if(!GetAuthenticated(type))
            return null;

        Dictionary<string, object> ret = null;
        switch(type)
        {
            case GameServiceType.GameCenter:
            {
                if (GCVerificationStructure != null)
                {
                    ret = new Dictionary<string, object>();
                    // The publicKey field is sent under the key "publicKeyUrl".
                    ret.Add("publicKeyUrl", GCVerificationStructure.publicKey);
                    ret.Add("signature", GCVerificationStructure.signature);
                    ret.Add("salt", GCVerificationStructure.salt);
                    ret.Add("timestamp", GCVerificationStructure.timestamp);
                    ret.Add("playerID", GCVerificationStructure.playerID);
                    ret.Add("bundleID", GCVerificationStructure.bundleID);
                }
                break;
            }
            case GameServiceType.GooglePlay:
            case GameServiceType.Facebook:
            {
                ret = new Dictionary<string, object>();
                // For Google Play this goes through GetGooglePlusToken, which can block the
                // calling thread while a Google API client connects.
                ret.Add("access_token", GetAccessToken(type));
                break;
            }
        }
        return ret;
    }
    /// <summary>
    /// Game Center has no token here and falls through to an empty string, as do None and MAX.
    /// </summary>
    string GetAccessToken(GameServiceType type)
    {
        if (!CanUseThisManager())
            return string.Empty;
        if (!GetAuthenticated(type))
            return string.Empty;

        switch(type)
        {
            case GameServiceType.Facebook:
                return _facebookWrapper.accessToken;
            case GameServiceType.GooglePlay:
            {
                return GetGooglePlusToken();
            }
        }
        return string.Empty;
    }

    /// <summary>
    /// Returns the friends array the platform's local user currently holds, which LoadFriends asks
    /// it to fill; signed-out or unsupported services get a new empty array.
    /// </summary>
    public IUserProfile[] GetFriends(GameServiceType type)
    {
        if (!CanUseThisManager())
            return new IUserProfile[0];
        if (!GetAuthenticated(type))
            return new IUserProfile[0];

        switch(type)
        {
            case GameServiceType.GameCenter:
                return Social.localUser.friends;
            case GameServiceType.GooglePlay:
                return _googlePlayWrapper.localUser.friends;
            case GameServiceType.Facebook:
                return _facebookWrapper.localUser.friends;
            default:
                return new IUserProfile[0];
        }
    }
    /// <summary>
    /// Searches the same arrays as GetFriends for an exact, case-sensitive ID match. It returns
    /// null when signed out, when there is no friends array, or when no friend matches, because
    /// Array.Find returns the default value in that case.
    /// </summary>
    public IUserProfile GetFriend(GameServiceType type, string id)
    {
        if (!CanUseThisManager())
            return null;
        if (!GetAuthenticated(type))
            return null;

        IUserProfile ret = null;
        IUserProfile[] friends = null;
        switch(type)
        {
            case GameServiceType.GameCenter:
                friends = Social.localUser.friends;
                break;
            case GameServiceType.GooglePlay:
                friends = _googlePlayWrapper.localUser.friends;
                break;
            case GameServiceType.Facebook:
                friends = _facebookWrapper.localUser.friends;
                break;
        }

        if (friends != null)
        {
            ret = System.Array.Find(friends, element =>
                                    {
                                        return element.id == id;
                                    });
        }

        return ret;
    }
    /// <summary>
    /// Calls back synchronously with true when the service is already signed in, and otherwise
    /// through ConnectComplete after the platform's Authenticate completes. None and MAX return
    /// without ever invoking the callback, so callers waiting on it must not pass those values.
    /// </summary>
    public void Connect(GameServiceType type, System.Action<bool, GameServiceType> callback)
    {
        if (!CanUseThisManager())
            return;
        if (type == GameServiceType.None || type == GameServiceType.MAX)
            return;

        switch(type)
        {
            case GameServiceType.GooglePlay:
            {
                if (_googlePlayWrapper.localUser.authenticated)
                {
                    if (callback != null)
                        callback(true, GameServiceType.GooglePlay);
                }
                else
                {
                    _googlePlayWrapper.localUser.Authenticate((bool success) =>
                                                              {
                        ConnectComplete(success, type, callback);
                    });
                }
                break;
            }
            case GameServiceType.GameCenter:
            {
                if (Social.localUser.authenticated)
                {
                    if (callback != null)
                        callback(true, GameServiceType.GameCenter);
                }
                else
                {
                    Social.localUser.Authenticate((bool success) =>
                                                  {
                        ConnectComplete(success, type, callback);
                    });
                }
                break;
            }
            case GameServiceType.Facebook:
            {
                if (_facebookWrapper.localUser.authenticated)
                {    
                    if (callback != null)
                        callback(true, GameServiceType.Facebook);
                }
                else
                {
                    _facebookWrapper.localUser.Authenticate((bool success) =>
                                                            {
                        ConnectComplete(success, type, callback);
                    });
                }
                break;
            }
        }
    }
    /// <summary>
    /// Only Facebook supports silent sign-in here, and any other type returns without calling back.
    /// forceLogin is passed unchanged to the wrapper's AutoLogin together with its local user.
    /// </summary>
    public void AutoConnect(GameServiceType type, bool forceLogin, System.Action<bool, GameServiceType> callback)
    {
        if (!CanUseThisManager())
            return;
        if (type != GameServiceType.Facebook)
            return;

        switch(type)
        {
            case GameServiceType.Facebook:
            {
                _facebookWrapper.AutoLogin(_facebookWrapper.localUser, forceLogin, (bool success) =>
                                           {
                    ConnectComplete(success, type, callback);
                });
                break;
            }
        }
    }
    /// <summary>
    /// The single place where sign-in results reach callers; a null callback is allowed.
    /// </summary>
    void ConnectComplete(bool success, GameServiceType type, System.Action<bool, GameServiceType> callback)
    {
        if (callback != null)
            callback(success, type);
    }
    public void Disconnect(GameServiceType type, System.Action<bool, GameServiceType> callback)
    {
        if (!CanUseThisManager())
            return;
        // A callback for a service that is not signed in is called here once, and the switch
        // below is skipped.
        if (!GetAuthenticated(type) && callback != null)
        {
            callback(true, type);
            return;
        }

        switch(type)
        {
            case GameServiceType.Facebook:
            {
                _facebookWrapper.Logout((bool success) =>
                                        {
                    if (callback != null)
                        callback(success, type);
                });
                break;
            }
            // Only Facebook supports sign-out; every other signed-in type reports false.
            default:
            {
                if (callback != null)
                {
                    callback(false, type);
                }
                break;
            }
        }
    }
    /// <summary>
    /// Makes sure the service is signed in first: when it is not, this calls Connect and, on
    /// success, calls itself again so the second pass finds the service authenticated and loads. A
    /// failed sign-in reports false. For None or MAX, Connect returns silently, so the callback
    /// never runs.
    /// </summary>
    public void LoadFriends(GameServiceType type, System.Action<bool, GameServiceType> callback)
    {
        if (!CanUseThisManager())
            return;
        if (!GetAuthenticated(type))
        {
            Connect(type, (bool success, GameServiceType type1) =>
                    {
                if (success)
                {
                    LoadFriends(type, callback);
                }
                else
                {
                    if (callback != null)
                        callback(false, type1);
                }
            });
            return;
        }

        ILocalUser user = null;
        switch(type)
        {
            case GameServiceType.GameCenter:
                user = Social.localUser;
                break;
            case GameServiceType.GooglePlay:
                user = _googlePlayWrapper.localUser;
                break;
            case GameServiceType.Facebook:
                user = _facebookWrapper.localUser;
                break;
        }

        if (user != null)
        {
            // The callback reports only whether loading succeeded; the loaded profiles are read
            // afterwards through GetFriends or GetFriend.
            user.LoadFriends((bool success)=>
                             {
                if (callback != null)
                    callback(success, type);
            });
        }
    }
    /// <summary>
    /// Uses the same connect-then-retry flow as LoadFriends. Only Facebook can list invitable
    /// friends; every other service, and a failed Facebook load, passes a new empty array rather
    /// than null.
    /// </summary>
    public void LoadInvitableFriends(GameServiceType type, System.Action<bool, GameServiceType, IUserProfile[]> callback)
    {
        if (!CanUseThisManager())
            return;
        if (!GetAuthenticated(type))
        {
            Connect(type, (bool success, GameServiceType type1) =>
                    {
                if (success)
                {
                    LoadInvitableFriends(type, callback);
                }
                else
                {
                    if (callback != null)
                        callback(false, type1, new IUserProfile[0]);
                }
            });
            return;
        }

        switch(type)
        {
            case GameServiceType.Facebook:
            {
                _facebookWrapper.LoadInvitableFriends((bool success) =>
                                                      {
                    IUserProfile[] friends = null;
                    if (success)
                    {
                        // On success the array is whatever the wrapper stored in invitableFriends
                        // after the load.
                        friends = _facebookWrapper.invitableFriends;
                    }
                    else
                    {
                        friends = new IUserProfile[0];
                    }
                    if (callback != null)
                        callback(success, type, friends);
                });
                break;
            }
            default:
            {
                if (callback != null)
                    callback(false, type, new IUserProfile[0]);
                break;
            }
        }
    }
    #endregion

    #region Leaderboard
    /// <summary>
    /// MAX marks the end of the list and is rejected by the leaderboard methods; each real value
    /// needs an entry in _leaderboardIDList, set in Initialize.
    /// </summary>
    public enum LeaderboardType
    {
        Trophy,

        MAX
    }
    /// <summary>
    /// Maps each leaderboard type to its leaderboard ID string; the same ID is used for every
    /// service.
    /// </summary>
    Dictionary<LeaderboardType, string> _leaderboardIDList;

    /// <summary>
    /// Fetches the signed-in player's score from the chosen service and, on success, stores it in
    /// _lastLeaderboardScoreList. Nothing is returned; the result only changes the cache that
    /// SetLeaderboardPoint compares against.
    /// </summary>
    public void LoadLeaderboardPoint(GameServiceType type, LeaderboardType leaderboardType)
    {
        if (!CanUseThisManager())
            return;
        if (!GetAuthenticated(type))
            return;
        if (leaderboardType == LeaderboardType.MAX)
            return;

        ILeaderboard leaderboard = null;
        switch(type)
        {
            case GameServiceType.GameCenter:
                leaderboard = Social.CreateLeaderboard();
                break;
            case GameServiceType.GooglePlay:
                leaderboard = _googlePlayWrapper.CreateLeaderboard();
                break;
            case GameServiceType.Facebook:
                leaderboard = _facebookWrapper.CreateLeaderboard();
                break;
        }
        if (leaderboard != null)
        {
            // The ID must be set before LoadScores, which loads the board the ID names.
            leaderboard.id = _leaderboardIDList[leaderboardType];
            leaderboard.LoadScores((bool success)=>
            {
                if (success && leaderboard.localUserScore != null)
                {
                    // Stored under the ID carried by the returned score; the key is only the
                    // leaderboard ID, so this cache is shared by all three services.
                    _lastLeaderboardScoreList[leaderboard.localUserScore.leaderboardID] = leaderboard.localUserScore.value;
                }
            });
        }
    }
    
    /// <summary>
    /// Reports point only when it differs from the cached score, and updates the cache only when
    /// the report succeeds, so a failed report is retried by the next call with the same value.
    /// Example: with 120 cached, a point of 120 returns at once; a point of 130 is reported and, on
    /// success, 130 is cached.
    /// </summary>
    public void SetLeaderboardPoint(GameServiceType type, LeaderboardType leaderboardType, long point)
    {
        if (!CanUseThisManager())
            return;
        if (!GetAuthenticated(type))
            return;
        if (leaderboardType == LeaderboardType.MAX)
            return;
        
        // Every leaderboard ID must already have an entry here, seeded in Initialize or stored by
        // a load or report, since the dictionary indexer throws KeyNotFoundException for a missing
        // key.
        if (_lastLeaderboardScoreList[_leaderboardIDList[leaderboardType]] == point)
            return;

        ISocialPlatform platform = null;
        switch(type)
        {
            case GameServiceType.GameCenter:
                // Social.Active is Unity's current social platform, used here for Game Center.
                platform = Social.Active;
                break;
            case GameServiceType.GooglePlay:
                platform = _googlePlayWrapper;
                break;
            case GameServiceType.Facebook:
                platform = _facebookWrapper;
                break;
        }
        if (platform != null)
        {
            platform.ReportScore(point, _leaderboardIDList[leaderboardType], (bool success) =>
                                 {
                if (success)
                    _lastLeaderboardScoreList[_leaderboardIDList[leaderboardType]] = point;
                                 });
        }
    }
    #endregion

    #region Achievement
    /// <summary>
    /// Passes progress to ReportProgress as a double with no callback, so success or failure is
    /// never reported back; an empty ID or a signed-out service is ignored silently.
    /// </summary>
    public void SetAchievementProgress(GameServiceType type, string id, float progress)
    {
        if (!CanUseThisManager())
            return;
        if (!GetAuthenticated(type))
            return;
        if (string.IsNullOrEmpty(id))
            return;

        ISocialPlatform platform = null;
        switch(type)
        {
            case GameServiceType.GameCenter:
                platform = Social.Active;
                break;
            case GameServiceType.GooglePlay:
                platform = _googlePlayWrapper;
                break;
            case GameServiceType.Facebook:
                platform = _facebookWrapper;
                break;
        }
        if (platform != null)
        {
            platform.ReportProgress(id, (double)progress, null);
        }
    }
    #endregion

    #region 공유, 초대
	/// <summary>
	/// Only Facebook can share, and every other type gets false at once. Unlike most methods here
	/// it has no GetAuthenticated check.
	/// </summary>
	public void Share(GameServiceType type, SocialShareArgs arg, System.Action<bool, GameServiceType> callback)
	{
		if (!CanUseThisManager())
			return;

		switch (type)
		{
		case GameServiceType.Facebook:
		{
			_facebookWrapper.Share(arg, (bool success) =>
			{
				if (callback != null)
					callback(success, type);
			});
			break;
		}
		default:
		{
			if (callback != null)
				callback(false, type);
			break;
		}
		}
	}
    /// <summary>
    /// App request를 발송.
    /// </summary>
    /// <param name="to">To.</param>
    public void AppRequest(GameServiceType type, System.Action<bool, GameServiceType> callback, string message, IUserProfile to, string title = "")
    {
        // A null recipient fails at once with false; otherwise the profile is wrapped in a
        // one-element array and the array overload does the work.
        if (to == null)
        {
            if (callback != null)
                callback(false, type);
            return;
        }

        IUserProfile[] list = new IUserProfile[]{to};
        AppRequest(type, callback, message, list, title);
    }
    /// <summary>
    /// Sends a Facebook app request to the IDs of the given profiles; when to is null, a null ID
    /// list is passed on. A signed-out service returns without calling back, while a signed-in
    /// non-Facebook service gets false.
    /// </summary>
    public void AppRequest(GameServiceType type, System.Action<bool, GameServiceType> callback, string message, IUserProfile[] to = null, string title = "")
    {
        if (!CanUseThisManager())
            return;
        if (!GetAuthenticated(type))
            return;

        switch(type)
        {
            case GameServiceType.Facebook:
            {
                string[] toIds = null;
                if (to != null)
                {
                    toIds = new string[to.Length];
                    for(int i=0; i < to.Length; ++i)
                    {
                        // Each profile must be non-null, since its id is read directly.
                        toIds[i] = to[i].id;
                    }
                }
                _facebookWrapper.AppRequest(message, (bool success) => 
                                            {
                    if (callback != null)
                        callback(success, type);
                }, toIds, title);
                break;
            }
            default:
            {
                if (callback != null)
                    callback(false, type);
                break;
            }
        }
    }
    #endregion

    #region UI
    /// <summary>
    /// 업적창을 연다.
    /// </summary>
    public void ShowAchievementsUI(GameServiceType type)
    {
        if (!CanUseThisManager())
            return;
        if (GetAuthenticated(type))
        {
            ISocialPlatform platform = null;
            switch(type)
            {
                case GameServiceType.GameCenter:
                    platform = Social.Active;
                    break;
                case GameServiceType.GooglePlay:
                    platform = _googlePlayWrapper;
                    break;
                case GameServiceType.Facebook:
                    platform = _facebookWrapper;
                    break;
            }
            if (platform != null)
            {
                platform.ShowAchievementsUI();
            }
        }
        else
        {
            switch((GameServiceType)type)
            {
                case GameServiceType.GameCenter:
                    Application.OpenURL("gamecenter://static.gc.apple.com/");
                    break;
                case GameServiceType.GooglePlay:
                {
                    Connect(type, (bool success, GameServiceType type1) =>
                            {
                        if (success)
                        {
                            ShowAchievementsUI(type);
                        }
                    });
                    break;
                }
                case GameServiceType.Facebook:
                    break;
            }
        }
    }

    /// <summary>
    /// 순위표를 연다.
    /// </summary>
    public void ShowLeaderboardUI(GameServiceType type)
    {
        if (!CanUseThisManager())
            return;
        // Same branches as ShowAchievementsUI but for the leaderboard UI; the Google Play retry
        // calls ShowLeaderboardUI again once Connect succeeds.
        if (GetAuthenticated(type))
        {
            ISocialPlatform platform = null;
            switch(type)
            {
                case GameServiceType.GameCenter:
                    platform = Social.Active;
                    break;
                case GameServiceType.GooglePlay:
                    platform = _googlePlayWrapper;
                    break;
                case GameServiceType.Facebook:
                    platform = _facebookWrapper;
                    break;
            }

            if( platform != null )
            {
                platform.ShowLeaderboardUI();
            }
        }
        else
        {
            switch((GameServiceType)type)
            {
                case GameServiceType.GameCenter:
                    Application.OpenURL("gamecenter://static.gc.apple.com/");
                    break;
                case GameServiceType.GooglePlay:
                {
                    Connect(type, (bool success, GameServiceType type1) =>
                            {
                        if (success)
                        {
                            ShowLeaderboardUI(type);
                        }
                    });
                    break;
                }
                case GameServiceType.Facebook:
                    break;
            }
        }
    }
    #endregion
    
    #region Integrated
    /// <summary>
    /// Maps each service to the account ID it is integrated with, where an empty string means not
    /// integrated; InitializeIntegratedList replaces it with a fresh table rather than clearing it.
    /// </summary>
    Dictionary<GameServiceType, string> _currentIntegratedServiceIDList;
    /// <summary>
    /// 연동된 값을 세팅함.
    /// </summary>
    /// <returns><c>true</c>, if integrated was set, <c>false</c> otherwise.</returns>
    /// <param name="type">Type.</param>
    /// <param name="serviceID">Service I.</param>
    /// <param name="setFalseOtherType">이 값을 true로 설정할 경우, 다른 서비스들을 모두 연결 끊어진 상태(= false)로 설정한다.</param>
    public bool SetIntegrated(GameServiceType type, string serviceID, bool setFalseOtherType = true)
    {
        if (!CanUseThisManager())
            return false;

        // With setFalseOtherType left true the whole table is rebuilt first, so only type keeps a
        // value. Example: after SetIntegrated(Facebook, "f1") only Facebook is integrated;
        // SetIntegrated(GooglePlay, "g1", false) then keeps both.
        if (_currentIntegratedServiceIDList == null || setFalseOtherType) 
            InitializeIntegratedList();

        bool ret = false;
        string inputValue = string.Empty;
        // A null or empty serviceID stores an empty string, which marks type as not integrated and
        // makes the method return false.
        if (!string.IsNullOrEmpty(serviceID))
        {
            ret = true;
            inputValue = serviceID;
        }

        // The Add branch is reached only for a key InitializeIntegratedList did not create, such
        // as MAX.
        if (_currentIntegratedServiceIDList.ContainsKey(type))
        {
            _currentIntegratedServiceIDList[type] = inputValue;
        }
        else
        {
            _currentIntegratedServiceIDList.Add(type, inputValue);
        }

        return ret;
    }
    /// <summary>
    /// 연동된 값을 가져옴.
    /// </summary>
    /// <returns><c>true</c>, if integrated was gotten, <c>false</c> otherwise.</returns>
    /// <param name="type">Type.</param>
    public bool GetIntegrated(GameServiceType type)
    {
        if (!CanUseThisManager())
            return false;

        // Builds the table lazily when it is missing, so reads never see a null table.
        if (_currentIntegratedServiceIDList == null)
            InitializeIntegratedList();

        bool ret = false;
        if (_currentIntegratedServiceIDList.ContainsKey(type))
        {
            // An entry counts as integrated only when its stored ID is non-empty.
            ret = ! string.IsNullOrEmpty(_currentIntegratedServiceIDList[type]);
        }
        return ret;
    }
    /// <summary>
    /// 현재 연결된 서비스의 ID값을 가져옴. 플레이어의 기본 ID가 아님에 유의!
    /// 즉 같은 ID라도 GameCenter나 GooglePlay, Facebook 등은 서로 다른 값이다.
    /// </summary>
    /// <returns>The current integrated service I.</returns>
    /// <param name="type">Type.</param>
    public string GetCurrentIntegratedServiceID(GameServiceType type)
    {
        if (!CanUseThisManager())
            return string.Empty;

        // Same lazy build as GetIntegrated.
        if (_currentIntegratedServiceIDList == null)
            InitializeIntegratedList();

        if (_currentIntegratedServiceIDList.ContainsKey(type))
        {
            // GetString is an extension method on the dictionary, called only after ContainsKey
            // succeeds; keys not in the table give an empty string.
            return _currentIntegratedServiceIDList.GetString(type);
        }
        return string.Empty;
    }
    #endregion

    #region 유니티 기본
    /// <summary>
    /// Claims the static instance before Initialize runs, so the manager that wakes last wins when
    /// several exist.
    /// </summary>
    void Awake()
    {
        instance = this;
        Initialize();
    }
    /// <summary>
    /// Clears instance even if another object has since taken it, then releases this object's
    /// references.
    /// </summary>
    void OnDestroy()
    {
        instance = null;
        Destroy();
    }
    #endregion

    #region Facebook
    FacebookWrapper _facebookWrapper;
    #endregion

    #region GooglePlay
    PlayGamesPlatform _googlePlayWrapper;
    private Dictionary<string, long> _lastLeaderboardScoreList;
    #endregion

    #region GameCenter
    bool _waitingForGameCenterVerificationValue = false;
    public GameCenterVerifValues GCVerificationStructure; //게임센터의 경우, 서버로 app request를 보내기 전에 verification signature(검증값)을 생성하는 작업이 앞서 있어야함.
    /// <summary>
    /// Holds the six values of one Game Center signature response, all kept as the strings
    /// received, in the order ResponseGenerateGameCenterVerificationSignature reads them.
    /// </summary>
    public class GameCenterVerifValues
    {
        public string publicKey;
        public string signature;
        public string salt;
        public string timestamp;
        public string playerID;
        public string bundleID;
    }
    /// <summary>
    /// Coroutine that asks native code for a signature, then polls once per frame until
    /// ResponseGenerateGameCenterVerificationSignature clears the waiting flag. It counts down 30
    /// seconds of frame time using Time.deltaTime. On timeout it clears the flag itself, shows the
    /// Game Center login failure popup with a fixed code, and ends. A failed or malformed response
    /// ends the loop with no popup and leaves GCVerificationStructure null.
    /// </summary>
    public IEnumerator GenerateGameCenterVerificationSignature()
    {
        if (!CanUseThisManager())
            yield break;
        if(!GetAuthenticated(GameServiceType.GameCenter))
            yield break;

        // The flag is raised before the native call so that a response delivered during that call
        // is not followed by setting the flag again, which would leave the loop waiting until the
        // timeout.
        _waitingForGameCenterVerificationValue = true;
        AppleNative.GenerateGameCenterVerificationSignature();
        // Example: at 60 frames per second each pass subtracts about 0.0167, so the timeout fires
        // after roughly 1800 frames.
        float waitingTimer = 30.0f;
        while(_waitingForGameCenterVerificationValue)
        {
            waitingTimer -= Time.deltaTime;
            if (waitingTimer <= 0.0f)
            {
                _waitingForGameCenterVerificationValue = false;
                Main.instance.ShowGameServiceLoginFailPopup(GameServiceType.GameCenter, "0x013", null);
                yield break;
            }
            yield return 0;
        }
    }
    /// <summary>
    /// Takes the native reply as one comma-separated string. Empty input, or any split other than
    /// exactly six parts, discards the cached data; six parts fill a new structure in order. Every
    /// path clears the waiting flag, which is what ends the polling loop.
    /// </summary>
    void ResponseGenerateGameCenterVerificationSignature(string value)
    {
        if (string.IsNullOrEmpty(value))
        {
            GCVerificationStructure = null;
            _waitingForGameCenterVerificationValue = false;
            return;
        }
        // Example: "a,b,c,d,e,f" gives six parts, while a value containing one extra comma gives
        // seven and is rejected.
        string[] values = value.Split(',');
        if (values.Length != 6) //6개가 아니면 문제 있는것
        {
            GCVerificationStructure = null;
            _waitingForGameCenterVerificationValue = false;
            return;
        }

        GCVerificationStructure = new GameCenterVerifValues();
        GCVerificationStructure.publicKey = values[0];
        GCVerificationStructure.signature = values[1];
        GCVerificationStructure.salt = values[2];
        GCVerificationStructure.timestamp = values[3];
        GCVerificationStructure.playerID = values[4];
        GCVerificationStructure.bundleID = values[5];

        _waitingForGameCenterVerificationValue = false;
    }
    #endregion

    #region GooglePlay
    /// <summary>
    /// Returns Unity's current Android activity; the UnityPlayer class wrapper is disposed on
    /// return, while the returned activity object belongs to the caller.
    /// </summary>
    private AndroidJavaObject GetCurrentActivity()
    {
        using (var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        {
            var activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
            return activity;
        }
    }
    /// <summary>
    /// Builds a GoogleApiClient with the Plus API and its login scope for the current activity,
    /// calls connect and polls isConnected. The activity, Plus class and builder wrappers are
    /// disposed on return, while the returned client is owned and disposed by the caller.
    /// </summary>
    private AndroidJavaObject GetApiClient()
    {
        using (var currentActivity = GetCurrentActivity())
        using (var googleApiClient = new AndroidJavaClass("com.google.android.gms.plus.Plus"))
        using (var builder = new AndroidJavaObject("com.google.android.gms.common.api.GoogleApiClient$Builder", currentActivity))
        {
            // The builder methods return the builder itself, so their results are discarded and
            // the same builder object is used until build.
            builder.Call<AndroidJavaObject>("addApi", googleApiClient.GetStatic<AndroidJavaObject>("API"));
            builder.Call<AndroidJavaObject>("addScope", googleApiClient.GetStatic<AndroidJavaObject>("SCOPE_PLUS_LOGIN"));
            var apiClient = builder.Call<AndroidJavaObject>("build");
            apiClient.Call("connect");
            // Waits on the calling thread in 100 ms steps for up to 30 seconds, the timeout of the
            // Game Center verification; a client not connected by then is returned unconnected.
            for (int waited = 0; waited < 300 && !apiClient.Call<bool>("isConnected"); waited++) 
            { 
                System.Threading.Thread.Sleep(100); 
            }
            return apiClient;
        }
    }
    
    /// <summary>
    /// Asks Plus.AccountApi for the signed-in account name using a newly connected client, which is
    /// disposed right afterwards; it inherits GetApiClient's blocking wait.
    /// </summary>
    private string RetrieveUserEmail()
    {
        string email = string.Empty;
        using (var plusClass = new AndroidJavaClass("com.google.android.gms.plus.Plus"))
        using (var accountApi = plusClass.GetStatic<AndroidJavaObject>("AccountApi"))
        using (var apiClient = GetApiClient())
        {
            email = accountApi.Call<string>("getAccountName", apiClient);
        }
        return email;
    }
    /// <summary>
    /// Gets a Play Games token from GoogleNative for the account email; if the email comes back
    /// null, the literal string "NULL" is passed instead. It is called from GetAccessToken, so
    /// GetVerificationInformation for Google Play can block for as long as GetApiClient waits.
    /// </summary>
    public string GetGooglePlusToken()
    {
        string accessToken = string.Empty;
        string email = RetrieveUserEmail() ?? "NULL";

        accessToken = GoogleNative.GetGooglePlayGameServiceToken(email);

        return accessToken;
    }
    #endregion

    #region Payment
    /// <summary>
    /// Parsed Facebook payment result: each string field is copied from the JSON reply, while
    /// success and error tell whether the payment and the parsing both succeeded.
    /// </summary>
    public class FacebookPayReception
    {
        public string payment_id;
        public string amount;
        public string currency;
        public string quantity;
        public string request_id;
        public string status;
        public string signed_request;
        public bool success;
        public string error;
        /// <summary>
        /// Resets every field so that a partly filled reply leaves nothing behind when an error is
        /// recorded.
        /// </summary>
        public void Clear()
        {
            payment_id = null;
            amount = null;
            currency = null;
            quantity = null;
            request_id = null;
            status = null;
            signed_request = null;
            success = false;
            error = null;
        }
    }
    FacebookPayReception _lastPayReception;
    /// <summary>
    /// Runs only in the OS X or Windows web player; on any other platform it returns at once
    /// without calling back. Only Facebook payments are handled, and other signed-in types also
    /// return silently.
    /// </summary>
    public void Pay(GameServiceType type, string productId, string requestId, System.Action<FacebookPayReception> callback)
    {
        if (Application.platform != RuntimePlatform.OSXWebPlayer && Application.platform != RuntimePlatform.WindowsWebPlayer)
            return;

        if (!CanUseThisManager())
            return;
        if (!GetAuthenticated(type))
            return;

        switch(type)
        {
            case GameServiceType.Facebook:
            {
                _facebookWrapper.Pay(productId, requestId, (bool success, string result) =>
                                     {
                    // The previous result is dropped first; with a null callback the reply is
                    // never parsed, so lastPayReception stays null.
                    _lastPayReception = null;
                    if (callback != null)
                    {
                        ParsePayResult(success, result);
                        callback(_lastPayReception);
                    }
                });
                break;
            }
        }
    }
    /// <summary>
    /// Always replaces _lastPayReception with a new object. A failed payment stores the raw result
    /// as its error. A success must deserialize to a JSON object holding all seven keys, read in a
    /// fixed order, and the first missing key turns it into a failure. Example: a reply with
    /// payment_id, amount and currency but no quantity ends with success false and every field
    /// cleared.
    /// </summary>
    void ParsePayResult(bool success, string result)
    {
        _lastPayReception = new FacebookPayReception();
        _lastPayReception.success = success;
        if(! _lastPayReception.success)
        {
            _lastPayReception.error = result;
            return;
        }

        // The as cast yields null both when deserialization gives null and when the JSON is not an
        // object, such as an array.
        Dictionary<string, object> resultData = MiniJSON.Json.Deserialize(result) as Dictionary<string, object>;
        if (resultData == null)
        {
            _lastPayReception.success = false;
            _lastPayReception.error = "Facebook purchase result string(json) is broken!";
            return;
        }

        string keyName = string.Empty;
        keyName = "payment_id";
        if(resultData.ContainsKey(keyName))
        {
            // Values are stored through ToString, so numbers in the JSON are kept in their string
            // form.
            _lastPayReception.payment_id = resultData.GetObject(keyName).ToString();
        }
        else
        {
            CreatePayErrorWithKeyName(keyName);
            return;
        }

        keyName = "amount";
        if(resultData.ContainsKey(keyName))
        {
            _lastPayReception.amount = resultData.GetObject(keyName).ToString();
        }
        else
        {
            CreatePayErrorWithKeyName(keyName);
            return;
        }

        keyName = "currency";
        if(resultData.ContainsKey(keyName))
        {
            _lastPayReception.currency = resultData.GetObject(keyName).ToString();
        }
        else
        {
            CreatePayErrorWithKeyName(keyName);
            return;
        }

        keyName = "quantity";
        if(resultData.ContainsKey(keyName))
        {
            _lastPayReception.quantity = resultData.GetObject(keyName).ToString();
        }
        else
        {
            CreatePayErrorWithKeyName(keyName);
            return;
        }

        keyName = "request_id";
        if(resultData.ContainsKey(keyName))
        {
            _lastPayReception.request_id = resultData.GetObject(keyName).ToString();
        }
        else
        {
            CreatePayErrorWithKeyName(keyName);
            return;
        }

        keyName = "status";
        if(resultData.ContainsKey(keyName))
        {
            _lastPayReception.status = resultData.GetObject(keyName).ToString();
        }
        else
        {
            CreatePayErrorWithKeyName(keyName);
            return;
        }

        keyName = "signed_request";
        if(resultData.ContainsKey(keyName))
        {
            _lastPayReception.signed_request = resultData.GetObject(keyName).ToString();
        }
        else
        {
            CreatePayErrorWithKeyName(keyName);
            return;
        }
    }
    /// <summary>
    /// Builds the missing-key message, creates the reception object if none exists, clears any
    /// fields already copied from the reply, and marks the result failed.
    /// </summary>
    void CreatePayErrorWithKeyName(string keyName)
    {
        System.Text.StringBuilder errorLog = new System.Text.StringBuilder();
        errorLog.AppendFormat("Facebook purchase result json does not contain key \"{0}\"!", keyName);
        if (_lastPayReception == null)
        {
            _lastPayReception = new FacebookPayReception();
        }
        _lastPayReception.Clear();
        _lastPayReception.success = false;
        _lastPayReception.error = errorLog.ToString();
    }
    #endregion
}
