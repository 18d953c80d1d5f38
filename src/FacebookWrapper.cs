/*
 * Implements Unity's ISocialPlatform on the Facebook SDK, covering SDK start-up, login, profile
 * and friend loading, feed or photo sharing, app requests and canvas payments. Results come back
 * through optional callbacks, which are skipped when null and mostly run from the SDK's
 * asynchronous response handlers. After a login, LoginCallback refreshes the permission list and
 * then LoadAccount fills userID and userName. Sharing first makes sure publish_actions is granted,
 * logging in for it if needed, then re-reads permissions and only then posts. Friend lists are
 * parsed by a coroutine on GameServiceManager that rebuilds a dictionary one entry per frame.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;

using System;
using System.Collections;
using System.Collections.Generic;
using Facebook;
using MiniJSON;

public class FacebookWrapper : ISocialPlatform
{
    /// <summary>
    /// Created in the constructor with this wrapper, so the local user's Authenticate and
    /// LoadFriends calls come back to this instance.
    /// </summary>
    private FacebookLocalUser _localUser;

    /// <summary>
    /// Set when a permission read finds publish_actions granted, and reset only by ClearVariables.
    /// It lets CheckPublishPermission skip the extra publish login.
    /// </summary>
    private bool _hasPublishPermission = false;
    /// <summary>
    /// Set when LoadAccount parses /me, after which later LoadAccount calls return true at once.
    /// LoginCallback resets it so each new login loads the account again.
    /// </summary>
    private bool _LoadedAccount = false;

    private string _accessToken = string.Empty;
    /// <summary>
    /// Names of the permissions whose status was "granted" in the latest successful me/permissions
    /// response.
    /// </summary>
    private List<string> _grantedPermissions = new List<string>();

    /// <summary>
    /// Friends keyed by Facebook id and rebuilt by LoadFriendsCoroutine; Dictionary.Add throws if
    /// one response repeats an id.
    /// </summary>
    private Dictionary<string, FacebookUserProfile> _friendsDic = new Dictionary<string, FacebookUserProfile>();
    private Dictionary<string, FacebookUserProfile> _invitableFriendsDic = new Dictionary<string, FacebookUserProfile>();

    /// <summary>
    /// Initialize clears the state and starts FB.Init only when the SDK is not yet initialized, so
    /// construction returns before the init callback runs.
    /// </summary>
    internal FacebookWrapper()
    {
        _localUser = new FacebookLocalUser(this);

        Initialize();
    }
	
    /// <summary>
    /// Static, so it is shared by all instances and FB.ActivateApp runs at most once per process.
    /// </summary>
    private static Boolean _isFirst = true;
    
    public string userID
    {
        get;
        private set;
    }
    public string userName
    {
        get;
        private set;
    }
    public ILocalUser localUser
    {
        get { return _localUser; }
    }
    public FacebookUserProfile[] friends
    {
        get
        {
            // Copies the values into a new array on each read, so a caller's array is not changed
            // by a later reload; the order follows the dictionary's enumeration.
            FacebookUserProfile[] profileArray = new FacebookUserProfile[_friendsDic.Count];
            _friendsDic.Values.CopyTo(profileArray, 0);
            return profileArray;
        }
    }
    public FacebookUserProfile[] invitableFriends
    {
        get
        {
            // Same snapshot copy as friends, taken from the invitable-friends dictionary.
            FacebookUserProfile[] profileArray = new FacebookUserProfile[_invitableFriendsDic.Count];
            _invitableFriendsDic.Values.CopyTo(profileArray, 0);
            return profileArray;
        }
    }
    public string[] permissions
    {
        // Returns a new array, so callers cannot change the stored list.
        get { return _grantedPermissions.ToArray(); }
    }
    public string accessToken
    {
        // Reads the SDK's current token on each access.
        get { return FB.AccessToken; }
    }
    private void Initialize()
    {
        ClearVariables();

        if (!FB.IsInitialized)
        {
            FB.Init(()=>
            {
             	if (_isFirst) 
                {
       				FB.ActivateApp();
       				_isFirst = false;
       			}
      
    			// Initialize has no callback to notify, so a session restored during init only
    			// gets its permission list refreshed here; the account details are not loaded.
    			if (FB.IsLoggedIn) 
                {
                    _accessToken = FB.AccessToken;
    				 			
                    GetCurrentPermissions(false, null, null);
                    
    			}
            });
        }
    }
    /// <summary>
    /// Called on construction and on logout, so one session's friends, permissions and identity do
    /// not carry into the next.
    /// </summary>
    private void ClearVariables()
    {
        _friendsDic.Clear();
        _invitableFriendsDic.Clear();
        _hasPublishPermission = false;
        _grantedPermissions.Clear();
        _accessToken = string.Empty;
        userID = string.Empty;
        userName = string.Empty;
    }
    /// <summary>
    /// If the passed user is already logged in, permissions are refreshed in the background and
    /// success is reported at once, without loading the account. Otherwise the read permissions are
    /// requested and the flow continues in LoginCallback.
    /// </summary>
    public void Authenticate(ILocalUser unused, Action<bool> callback)
    {
        if (unused != null && unused.authenticated)
        {
            GetCurrentPermissions(false, null, null);
            
            if (callback != null) callback(true);
            return;
        }

        FB.Login("public_profile,email,user_friends",
        (result) =>
        {
            LoginCallback(result, callback);
        });
    }
    /// <summary>
    /// Reads me/permissions and rebuilds the granted list. With haveToShare true this is the last
    /// check of the share chain: it posts through ShareAfterCheckPermission when publish_actions is
    /// granted and reports false otherwise. With haveToShare false the callback is never invoked,
    /// so those callers pass null.
    /// </summary>
    private void GetCurrentPermissions(bool haveToShare, SocialShareArgs args, Action<bool> callback)
    {
        FB.API("me/permissions", HttpMethod.GET, (result) =>
        {
            // On error a share caller gets false.
            if (result.Error != null)
            {
                if (haveToShare && callback != null) callback(false);
                return;
            }
            if (result.Error == null)
            {
                // Example:
                // {"data":[{"permission":"email","status":"granted"},{"permission":"publish_actions","status":"declined"}]}
                // leaves only email in the list and does not set _hasPublishPermission.
                var jsonObj = Json.Deserialize(result.Text) as Dictionary<string, object>;
                var dataList = jsonObj.GetObject("data") as List<object>;
                
                var permissionLog = new System.Text.StringBuilder("Current Permissions\n");
                permissionLog.Append("===================================\n");
                
                // The list is cleared only after a successful response, so a failed read keeps the
                // previous list.
                _grantedPermissions.Clear();

                for (int i = 0; i < dataList.Count; ++i)
                {
                    var dicPerm = dataList[i] as Dictionary<string, object>;

                    string perm = dicPerm.GetString("permission");
                    string status = dicPerm.GetString("status");

                    permissionLog.Append(perm).Append(" : ").Append(status).Append("\n");

                    if (status == "granted")
                    {
                        _grantedPermissions.Add(perm);

                        if (perm == "publish_actions")
                        {
                            _hasPublishPermission = true;
                        }
                    }
                }
                
                permissionLog.Append("===================================");

                if (haveToShare) 
                {
                   
                    if (_hasPublishPermission)
                        ShareAfterCheckPermission(args, callback);
                    else if (callback != null)
                        callback(false);
                }
                
            }
        });
    }
    /// <summary>
    /// When publish_actions is already known, it shares at once. Otherwise it logs in asking for
    /// publish_actions, stores the returned token, makes sure the account is loaded, and re-reads
    /// permissions with haveToShare true, so the post happens only if the grant took effect.
    /// </summary>
    private void CheckPublishPermission(bool haveToShare, SocialShareArgs arg, Action<bool> callback)
    {
        if (_hasPublishPermission)
        {
            ShareAfterCheckPermission(arg, callback);
        }
        else
        {
            FB.Login("publish_actions", (result) =>
            {
                if (result.Error != null)
                {
                    if (callback != null) callback(false);
                    return;
                }

                // Checked separately because a result without an error does not by itself mean a
                // session exists.
                if (!FB.IsLoggedIn)
                {
                    if (callback != null) callback(false);
                    return;
                }

                // update access token
                var jsonObj = Json.Deserialize(result.Text) as Dictionary<string, object>;
                string token = jsonObj.GetString("access_token");
                _accessToken = token;

                // Loads the account first if needed; if that load fails the callback gets
                // false.
                if (!_LoadedAccount)
                {
                    LoadAccount((success) =>
                    {
                        if (success)
                            GetCurrentPermissions(true, arg, callback);
                        else if (callback != null)
                            callback(false);
                    });
                }else
                {
                    GetCurrentPermissions(true, arg, callback);
                }            

            });
        }
    }
    /// <summary>
    /// Restores a session without a dialog when possible. An already logged-in user gets a
    /// background permission refresh and an account load, whose result goes to the callback.
    /// Otherwise Authenticate runs only when forceLogin is true, and the callback gets false
    /// without any login attempt when it is false.
    /// </summary>
    public void AutoLogin(ILocalUser unused, bool forceLogin, Action<bool> callback) 
    {
        if (unused != null && unused.authenticated)
        {
            GetCurrentPermissions(false, null, null);
            LoadAccount(callback);
            return;
        }

        if (forceLogin)
        {
            Authenticate(unused, callback);
        }else
            if (callback != null) callback(false);
    }
    /// <summary>
    /// Clears local state before FB.Logout and reports true synchronously, without waiting for any
    /// SDK result.
    /// </summary>
    public void Logout(Action<bool> callback)
    {
        ClearVariables();
        FB.Logout();
        
        if (callback != null) callback(true);
    }
    /// <summary>
    /// Loads the logged-in user's id and first name at most once per successful load. A response
    /// that parses to an object counts as success even without id or first_name, and leaves those
    /// properties unchanged. An unparsable or non-object body reports false.
    /// </summary>
    private void LoadAccount(Action<bool> callback)
    {
        if (_LoadedAccount)
        {
            if (callback != null) callback (true);
            return;
        }    
            
        FB.API("/me?locale=en_US", HttpMethod.GET, (result) =>
        {
            if (result.Error != null)
            {                                                                                    
                if (callback != null) callback(false);
                return;
            }

            bool success = false;            
            var jsonObj = Json.Deserialize(result.Text) as Dictionary<string, object>;
            if (jsonObj != null)
            {
                if (jsonObj.ContainsKey("id"))
                    userID = jsonObj.GetString("id");
                if (jsonObj.ContainsKey("first_name"))
                    userName = jsonObj.GetString("first_name");
                
                success = _LoadedAccount = true;
            }
           
            if (callback != null) callback (success);
        });
    }
	/// <summary>
	/// Requests friends with a limit of 10000 in one call, then passes the parsed body to
	/// LoadFriendsCoroutine on GameServiceManager, so the dictionary rebuild is spread over frames.
	/// </summary>
	public void LoadFriends(ILocalUser unused, Action<bool> callback)
    {
       FB.API("/me/friends?limit=10000&locale=en_US", HttpMethod.GET, (result) =>
       {
            if (result.Error != null)
            {
                if (callback != null) callback(false);
                return;
            }

            // parse the friends data
            var friendsData = Json.Deserialize(result.Text) as Dictionary<string, object>;
            GameServiceManager.instance.StartCoroutine(LoadFriendsCoroutine(friendsData, false, callback));
       });
    }
    /// <summary>
    /// The first yield moves all work to the next frame. A null body reports false. When a data
    /// list is present, the target dictionary is cleared and refilled with one profile per entry,
    /// and true is reported at the end; readers of friends or invitableFriends before then see a
    /// partial list.
    /// </summary>
    private IEnumerator LoadFriendsCoroutine(Dictionary<string, object> friendsData, bool bInvitableFriends, Action<bool> callback)
    {
        yield return null;

        if (friendsData == null) {
            if (callback != null) callback(false);
            yield break;
        }

       if(friendsData.ContainsKey("data"))
       {
            if (bInvitableFriends)
                _invitableFriendsDic.Clear();
            else
                _friendsDic.Clear();

            var friendList = friendsData.GetObject("data") as List<object>;

            for (int i = 0; i < friendList.Count; ++i)
            {
                var oneFriend = friendList[i] as Dictionary<string, object>;
                string fName = oneFriend.GetString("name");
                string fId = oneFriend.GetString("id");

                FacebookUserProfile userProfile = new FacebookUserProfile(fId, fName);
                // Invitable friends carry their own picture URL under picture.data.url; if the
                // picture or data object is missing, imageUrl stays null.
                if (bInvitableFriends)
                {
                    var pictureObj = oneFriend.GetObject("picture") as Dictionary<string, object>;
                    if (pictureObj != null)
                    {
                        var pictureDataObj = pictureObj.GetObject("data") as Dictionary<string, object>;
                        if (pictureDataObj != null)
                        {
                            string picUrl = pictureDataObj.GetString("url");
                            userProfile.imageUrl = picUrl;
                        }
                    }

                    _invitableFriendsDic.Add(fId, userProfile);
                }else{
                    // A regular friend's picture URL is built from the id rather than read from
                    // the response; for id 42, "42" becomes the path segment before /picture.
                    string picUrl = string.Format("http://graph.facebook.com/{0}/picture?fields=picture&type=large", fId);
                    userProfile.imageUrl = picUrl;

                    _friendsDic.Add(fId, userProfile);
                }

                // One friend per frame: a list of 300 friends takes about 300 frames to finish
                // before the callback fires.
                yield return null;
            }

            if (callback != null) callback(true); 
       }
    }

    /// <summary>
    /// Same flow as LoadFriends, but against the invitable_friends edge; the coroutine fills the
    /// invitable dictionary and takes pictures from the response.
    /// </summary>
    public void LoadInvitableFriends(Action<bool> callback)
    {
        FB.API("/me/invitable_friends?limit=10000&locale=en_US", HttpMethod.GET, (result) =>
        {
            if (result.Error != null)
            {
                if (callback != null) callback(false);
                return;
            }
            
            // parse the friends data
            var friendsData = Json.Deserialize(result.Text) as Dictionary<string, object>;
            GameServiceManager.instance.StartCoroutine(LoadFriendsCoroutine(friendsData, true, callback));
        });
    }
    
    
    /// <summary>
    /// Starts the share chain; the callback is reached through CheckPublishPermission,
    /// GetCurrentPermissions and ShareAfterCheckPermission.
    /// </summary>
    public void Share(SocialShareArgs arg, Action<bool> callback)
    {        
       CheckPublishPermission(true, arg, callback);
    }

    /// <summary>
    /// Sends an app request to the given ids with empty data. The callback gets false on an SDK
    /// error or when isCancelled reports the dialog as cancelled, and true otherwise.
    /// </summary>
    public void AppRequest(string message, Action<bool> callback, string[] toID, string title)
    {
        FB.AppRequest(
            message: message,
            to: toID,
            data: string.Empty,
            title: title,
            callback: (result) => 
            {
                if (result.Error != null)
                {
                    if (callback != null) callback(false);
                    return;
                }

                bool isCanceled = isCancelled(result.Text);
                if (callback != null) callback(!isCanceled);
        });
    }
    /// <summary>
    /// With no image bytes, it posts a link story to /me/feed from the text and URL fields. With
    /// pictureSrc set, it uploads the bytes with only the message to /me/photos, so link, title,
    /// caption and description are not sent.
    /// </summary>
    private void ShareAfterCheckPermission(SocialShareArgs arg, Action<bool> callback)
    {
        if (arg == null) return;
        
        if (arg.pictureSrc == null)
        {
            WWWForm feedForm = new WWWForm();
            feedForm.AddField("message", arg.message);
            feedForm.AddField("link", arg.linkUrl);
            feedForm.AddField("picture", arg.pictureUrl);
            feedForm.AddField("name", arg.title);
            feedForm.AddField("caption", arg.caption);
            feedForm.AddField("description", arg.description);
            
            FB.API("/me/feed", HttpMethod.POST, (result) =>{
                if (result.Error == null)
                {
                    if (callback != null)
                        callback(true);
                    return;
                }
                
                
                if (callback != null)
                    callback(false);
                
            }, feedForm);
        }else{
            WWWForm feedForm = new WWWForm();
            feedForm.AddBinaryData("image", arg.pictureSrc);
            feedForm.AddField("message", arg.message);
            
            FB.API("/me/photos", HttpMethod.POST, (result) =>{
                if (result.Error == null)
                {
                    if (callback != null)
                        callback(true);
                    return;
                }
                
                
                if (callback != null)
                    callback(false);
                
            }, feedForm);
        }
    }

    /// <summary>
    /// Starts a canvas purchase of one unit of productId; a null or empty id fails at once without
    /// calling the SDK. On success the callback gets the raw result text, and on failure the error
    /// string.
    /// </summary>
    public void Pay(string productId, string requestId, Action<bool, string> callback)
    {
        if (string.IsNullOrEmpty(productId))
        {
            if (callback != null) callback(false, "Invaild product id!");
            return;
        }

        FacebookDelegate payDelegate = (result) => 
        {
            if (result.Error == null)
            {
                if (callback != null) callback(true, result.Text);
                return;
            }

            if (callback != null) callback(false, result.Error);
        };

        FB.Canvas.Pay(productId: productId,
                      action: "purchaseitem",
                      quantity: 1,
                      requestId: requestId, 
                      callback: payDelegate);
    }
    /// <summary>
    /// Fails on an SDK error or when no session resulted. On success it refreshes permissions in
    /// the background and forces a new LoadAccount, whose result becomes the login result, so
    /// userID and userName are set before the callback sees true.
    /// </summary>
    private void LoginCallback(FBResult result, Action<bool> callback)
    {
        if (result.Error != null)
        {
            if (callback != null) callback(false);
            return;
        }

        if (!FB.IsLoggedIn)
        {       
            if (callback != null) callback(false);
            return;
        }

        _accessToken = FB.AccessToken;

        GetCurrentPermissions(false, null, null);
        
        _LoadedAccount = false;
        LoadAccount(callback);
    }
    /// <summary>
    /// Reads a dialog result: an explicit "cancelled" value decides when present, otherwise the
    /// error code checked below counts as cancelled. Empty, unparsable or other responses count as
    /// not cancelled.
    /// </summary>
    private bool isCancelled(string resultText)
    {
        if (string.IsNullOrEmpty(resultText)) return false;

        var jsonObj = Json.Deserialize(resultText) as Dictionary<string, object>;
        if (jsonObj == null) return false;

        if (jsonObj.ContainsKey("cancelled"))
        {
            bool isCanceled = jsonObj.GetBool("cancelled");
            return isCanceled;
        }

        if (jsonObj.ContainsKey("error_code"))
        {
            // int.Parse throws if error_code does not hold a numeric string.
            int errorCode = int.Parse(jsonObj.GetString("error_code"));
            if (errorCode == 4201)    // App Request Dialog was closed without sending a request.
            {
                return true;
            }
        }

        return false;
    }

    #region Unregistered APIs

    /// <summary>
    /// These achievement, leaderboard and user-lookup members satisfy ISocialPlatform; their bodies
    /// return without invoking callbacks, and the factory methods return null.
    /// </summary>
    public void LoadUsers(string[] userIDs, System.Action<IUserProfile[]> callback)
    {
    }
    public void ReportProgress(string achievementID, double progress, System.Action<bool> callback)
    {
    } 
    public void LoadAchievementDescriptions(System.Action<IAchievementDescription[]> callback)
    {
    }
    public void LoadAchievements(System.Action<IAchievement[]> callback)
    {
    }
    public IAchievement CreateAchievement()
    {
        return null;
    }
    public ILeaderboard CreateLeaderboard()
    {
        return null;
    }
    public void ReportScore (long score, string board, System.Action<bool> callback)
    {
    }
    public void LoadScores (ILeaderboard board, System.Action<bool> callback)
    {
    }
    public void LoadScores(string leaderboardID, System.Action<IScore[]> callback)
    {

    }
    public void ShowAchievementsUI ()
    {
    }
    public void ShowLeaderboardUI ()
    {
    }
    public bool GetLoading(ILeaderboard board)
    {
        return false;
    }

    #endregion    
}
