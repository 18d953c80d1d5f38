/*
 * Wraps Unity's social platform API, Game Center, Google Play Games, a Facebook wrapper and a
 * Microsoft Live wrapper behind one MonoBehaviour singleton, so callers name a GameServiceType and
 * never touch a backend. Awake stores the instance and builds the wrappers and caches, and most
 * public methods then check GetAuthenticated before picking the backend with a switch. Callbacks
 * from backend sign-in, friend loading, sharing and app requests are usually passed through
 * Controller.Main.EnqueueMethodToMainThread before the caller is told the result. Verification
 * data for a server (Game Center signature fields, Google Play server auth code) is fetched by
 * coroutines that poll a shared waiting flag with a 30 second limit. GetVerificationInformation
 * later turns that data into a dictionary. Facebook purchase results are parsed from JSON into a
 * FacebookPayReception kept as the last reception.
 */
using Beebyte.Obfuscator;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.SocialPlatforms;
namespace RenriVo.Manager.GameService
{
    /// <summary>
    /// Holds one set of backend wrappers and caches for its lifetime; every method that reads
    /// _googlePlayWrapper, _facebookWrapper, _liveWrapper or the dictionaries needs Awake to have
    /// run first and OnDestroy not yet, because Destroy sets them all to null.
    /// </summary>
    public class GameServiceManager : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake and cleared in OnDestroy; GetAuthenticated reports false while it is null,
        /// which makes every gated method a no-op outside that window.
        /// </summary>
        public static GameServiceManager instance = null;

        /// <summary>
        /// A single pending callback for RequestGenerateGameCenterVerificationSignature;
        /// ResponseGenerateGameCenterVerificationSignature calls it once and then clears it, so
        /// only the most recent request is ever answered.
        /// </summary>
        private Action<bool> _responseGenerateGameCenterVerificationSignatureCallback;

        /// <summary>
        /// Maps each LeaderboardType to the ID string sent to the platforms; only Trophy has an
        /// entry, so any other value would throw KeyNotFoundException at the lookups in the
        /// leaderboard methods.
        /// </summary>
        private Dictionary<GameServiceManager.LeaderboardType, string> _leaderboardIDList;
        /// <summary>
        /// Replaced on each Facebook payment result and exposed through lastPayReception; it stays
        /// null when Pay was called with a null callback.
        /// </summary>
        private FacebookPayReception _lastPayReception = null;
        private GooglePlayGames.PlayGamesPlatform _googlePlayWrapper;
        private Facebook.FacebookWrapper _facebookWrapper;
        private MicrosoftLive.MicrosoftLiveWrapper _liveWrapper;
        /// <summary>
        /// Last known score per leaderboard ID, where -1 means not known yet; LoadLeaderboardPoint
        /// fills it from the server, and SetLeaderboardPoint reads it to skip reporting a value
        /// that is already there.
        /// </summary>
        private Dictionary<string, long> _lastLeaderboardScoreList;
        public GameServiceManager.FacebookPayReception lastPayReception
        {
            get
            {
                return this._lastPayReception;
            }
        }

        /// <summary>
        /// Backend selector used by every public method; MAX is a count and sentinel rather than a
        /// backend, and the order of the values matters because InitializeIntegratedList walks them
        /// by integer from None up to MAX.
        /// </summary>
        [Skip]
        public enum GameServiceType
        {
            None,
            GameCenter,
            GooglePlay,
            MicrosoftLive,
            Facebook,
            Line,
            MAX
        }

        /// <summary>
        /// Leaderboards known to _leaderboardIDList; MAX marks the end and is rejected by the
        /// leaderboard methods.
        /// </summary>
        [Skip]
        public enum LeaderboardType
        {
            Trophy,
            MAX
        }

        /// <summary>
        /// Passed on to the Facebook wrapper to choose which page of invitable friends to load.
        /// </summary>
        [Skip]
        public enum PagingCursor
        {
            FIRST,
            PREVIOUS,
            NEXT
        }
        /// <summary>
        /// Result of LoadInvitableFriends; the two paging flags are read from the Facebook
        /// wrapper's cursor state after a load and are always false when the load could not start.
        /// </summary>
        public delegate void InvitableFriendsCallback(bool success, GameServiceManager.GameServiceType type, IUserProfile[] result, bool existBeforePage, bool existAfterPage);

        /// <summary>
        /// Linked account ID per service, with an empty string meaning not linked; after
        /// InitializeIntegratedList it holds one entry for each value from None up to MAX excluded.
        /// </summary>
        private Dictionary<GameServiceManager.GameServiceType, string> _currentIntegratedServiceIDList;
        /// <summary>
        /// Service most recently given a non-empty ID through SetIntegrated, or None after a reset.
        /// </summary>
        private GameServiceManager.GameServiceType _currentIntegratedServiceType;
        public GameServiceManager.GameServiceType currentIntegratedServiceType
        {
            get
            {
                return this._currentIntegratedServiceType;
            }
        }
        /// <summary>
        /// Polled each frame by both verification coroutines and cleared by their responses or by
        /// their timeouts; the two coroutines share it, so one finishing also ends the wait of the
        /// other.
        /// </summary>
        private bool _waitingForGameServiceVerificationValue = false;

        /// <summary>
        /// Cached Game Center signature fields; null means no valid signature yet, which leads
        /// RequestVerificationInformation and RequestGenerateGameCenterVerificationSignature to ask
        /// the native side again.
        /// </summary>
        private GameServiceManager.GameCenterVerifValues _gcVerificationStructure;

        /// <summary>
        /// The six values filled from one comma-separated native response, in the order publicKey,
        /// signature, salt, timestamp, playerID, bundleID.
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
        /// Parsed Facebook purchase result; field names match the JSON keys read in ParsePayResult,
        /// and every value field holds the ToString of the JSON value.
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
            /// Resets every field so that a failed parse leaves no partly filled values behind;
            /// CreatePayErrorWithKeyName calls it before writing the error.
            /// </summary>
            public void Clear()
            {
                this.payment_id = null;
                this.amount = null;
                this.currency = null;
                this.quantity = null;
                this.request_id = null;
                this.status = null;
                this.signed_request = null;
                this.success = false;
                this.error = null;
            }
        }

        private string _lastErrorMessage;
        /// <summary>
        /// The setter turns null into an empty string, so readers never get null back once a value
        /// has been set.
        /// </summary>
        public string lastErrorMessage
        {
            get
            {
                return this._lastErrorMessage;
            }

            set
            {
                if (string.IsNullOrEmpty(value))
                    this._lastErrorMessage = string.Empty;
                else
                    this._lastErrorMessage = value;
            }
        }
        /// <summary>
        /// Server auth code from the last successful GetServerAuthCode, emptied again on failure;
        /// GetVerificationInformation sends it as "authcode" for Google Play.
        /// </summary>
        private string _googlePlayGamesServerAuthCode = string.Empty;

        #region | General |

        /// <summary>
        /// Creates the Facebook and Live wrappers, takes the shared PlayGamesPlatform instance,
        /// registers the Trophy leaderboard ID and resets the integration list; called only from
        /// Awake.
        /// </summary>
        private void Initialize()
        {
            if(!CanUseThisManager())
                return;
            
            this._facebookWrapper = new Facebook.FacebookWrapper();
            this._liveWrapper = new MicrosoftLive.MicrosoftLiveWrapper();
            this._googlePlayWrapper = GooglePlayGames.PlayGamesPlatform.Instance;

            this._leaderboardIDList = new Dictionary<LeaderboardType, string>();
            this._leaderboardIDList[LeaderboardType.Trophy] = "CgkIuJHYt4gJEAIQAg";

            this._lastLeaderboardScoreList = new Dictionary<string, long>();
            // Seeds the cache with -1 so the first SetLeaderboardPoint always reports, unless the
            // point passed in is itself -1.
            this._lastLeaderboardScoreList[this._leaderboardIDList[LeaderboardType.Trophy]] = -1;

            this.InitializeIntegratedList();
        }

        /// <summary>
        /// Drops every wrapper and cache; methods called after this will hit null references unless
        /// they return early because instance is null.
        /// </summary>
        private void Destroy()
        {
            this._facebookWrapper = null;
            this._googlePlayWrapper = null;
            this._liveWrapper = null;

            this._leaderboardIDList = null;
            this._lastLeaderboardScoreList = null;
            this._currentIntegratedServiceIDList = null;

            this._gcVerificationStructure = null;
        }

        /// <summary>
        /// Rebuilds the dictionary with capacity 6 (the integer value of MAX) and adds None,
        /// GameCenter, GooglePlay, MicrosoftLive, Facebook and Line, each with an empty ID, then
        /// sets the current type back to None.
        /// </summary>
        public void InitializeIntegratedList()
        {
            this._currentIntegratedServiceIDList = new Dictionary<GameServiceType, string>((int)GameServiceType.MAX);
            for(int i=0; i < (int)GameServiceType.MAX; i++)
                this._currentIntegratedServiceIDList.Add((GameServiceType)i, string.Empty);

            this._currentIntegratedServiceType = GameServiceType.None;
        }

        private bool CanUseThisManager()
        {
            return true;
        }

        /// <summary>
        /// Central sign-in check that gates almost every other method; Line, None and MAX fall to
        /// the default case and report false, so methods gated on it return early for those types.
        /// </summary>
        public bool GetAuthenticated(GameServiceManager.GameServiceType type)
        {
            if(!CanUseThisManager())
                return false;
            
            // Returns false once OnDestroy has cleared the singleton, so no wrapper set to null by
            // Destroy is touched.
            if(GameServiceManager.instance == null)
                return false;

            switch(type)
            {
                case GameServiceManager.GameServiceType.GameCenter:
                    return Social.localUser.authenticated;
                case GameServiceManager.GameServiceType.GooglePlay:
                    return this._googlePlayWrapper.localUser.authenticated;
                case GameServiceManager.GameServiceType.Facebook:
                    return this._facebookWrapper.localUser.authenticated;
                case GameServiceManager.GameServiceType.MicrosoftLive:
                    return this._liveWrapper.localUser.authenticated;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Maps a service to the short name used outside the app; GetGameServiceType is its
        /// inverse, so "google" round-trips to GooglePlay, while None and MAX give an empty string.
        /// </summary>
        public static string GetGameServiceNameString(GameServiceManager.GameServiceType type)
        {
            switch(type)
            {
                case GameServiceManager.GameServiceType.GameCenter:
                    return "apple";
                case GameServiceManager.GameServiceType.GooglePlay:
                    return "google";
                case GameServiceManager.GameServiceType.Facebook:
                    return "facebook";
                case GameServiceManager.GameServiceType.MicrosoftLive:
                    return "windows";
                case GameServiceManager.GameServiceType.Line:
                    return "line";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Null, empty or unknown names all give None; matching is exact and case-sensitive, so
        /// "Apple" also gives None.
        /// </summary>
        public static GameServiceManager.GameServiceType GetGameServiceType(string serviceName)
        {
            if(string.IsNullOrEmpty(serviceName))
                return GameServiceManager.GameServiceType.None;

            switch(serviceName)
            {
                case "apple":
                    return GameServiceManager.GameServiceType.GameCenter;
                case "google":
                    return GameServiceManager.GameServiceType.GooglePlay;
                case "facebook":
                    return GameServiceManager.GameServiceType.Facebook;
                case "windows":
                    return GameServiceManager.GameServiceType.MicrosoftLive;
                case "line":
                    return GameServiceManager.GameServiceType.Line;
                default:
                    return GameServiceManager.GameServiceType.None;
            }
        }

        /// <summary>
        /// Empty string when the service is not signed in, so callers can test for empty instead of
        /// null.
        /// </summary>
        public string GetPlayerId(GameServiceManager.GameServiceType type)
        {
            if(!CanUseThisManager())
                return string.Empty;
            
            if(!GetAuthenticated(type))
                return string.Empty;

            switch(type)
            {
                case GameServiceManager.GameServiceType.GameCenter:
                    return Social.localUser.id;
                case GameServiceManager.GameServiceType.GooglePlay:
                    return this._googlePlayWrapper.localUser.id;
                case GameServiceManager.GameServiceType.Facebook:
                    return this._facebookWrapper.localUser.id;
                case GameServiceManager.GameServiceType.MicrosoftLive:
                    return this._liveWrapper.localUser.id;
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Same gating as GetPlayerId: empty unless the chosen service is signed in.
        /// </summary>
        public string GetPlayerName(GameServiceManager.GameServiceType type)
        {
            if(!CanUseThisManager())
                return string.Empty;
            
            if(!GetAuthenticated(type))
                return string.Empty;

            switch(type)
            {
                case GameServiceManager.GameServiceType.GameCenter:
                    return Social.localUser.userName;
                case GameServiceManager.GameServiceType.GooglePlay:
                    return this._googlePlayWrapper.localUser.userName;
                case GameServiceManager.GameServiceType.Facebook:
                    return this._facebookWrapper.localUser.userName;
                case GameServiceManager.GameServiceType.MicrosoftLive:
                    return this._liveWrapper.localUser.userName;
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Coroutine that callers yield on before reading GetVerificationInformation; Game Center
        /// is fetched only when nothing is cached, Google Play asks again each time, and other
        /// types end at once.
        /// </summary>
        public IEnumerator RequestVerificationInformation(GameServiceType type)
        {
            if(!CanUseThisManager())
                yield break;
            
            if(!GetAuthenticated(type))
                yield break;

            switch(type)
            {
                case GameServiceManager.GameServiceType.GameCenter:
                {
                    // A cached signature is reused, so a new one comes only after a failed
                    // response has reset the cache to null.
                    if(this._gcVerificationStructure == null)
                        yield return StartCoroutine(this.GenerateGameCenterVerificationSignature());
                }
                break;
                case GameServiceManager.GameServiceType.GooglePlay:
                {
                    yield return StartCoroutine(this.GenerateGooglePlayGamesVerificationSignature());
                }
                break;
            }
        }

        /// <summary>
        /// Builds the payload for server-side verification: Game Center gives its six signature
        /// fields, with the public key under "publicKeyUrl", and null when no signature is cached,
        /// while token-based services give auth code and token keys; unauthenticated types,
        /// including Line, return null before the switch.
        /// </summary>
        public Dictionary<string, object> GetVerificationInformation(GameServiceManager.GameServiceType type)
        {
            if(!CanUseThisManager())
                return null;
            
            if(!GetAuthenticated(type))
                return null;

            Dictionary<string, object> result = null;
            switch(type)
            {
                case GameServiceManager.GameServiceType.GameCenter:
                {
                    // Stays null when RequestVerificationInformation did not produce a signature,
                    // for example after its 30 second timeout.
                    if(this._gcVerificationStructure != null)
                    {
                        result = new Dictionary<string, object>();
                        result.Add("publicKeyUrl", this._gcVerificationStructure.publicKey);
                        result.Add("signature", this._gcVerificationStructure.signature);
                        result.Add("salt", this._gcVerificationStructure.salt);
                        result.Add("timestamp", this._gcVerificationStructure.timestamp);
                        result.Add("playerID", this._gcVerificationStructure.playerID);
                        result.Add("bundleID", this._gcVerificationStructure.bundleID);
                    }
                }
                break;
                case GameServiceManager.GameServiceType.GooglePlay:
                
                case GameServiceManager.GameServiceType.MicrosoftLive:
                case GameServiceManager.GameServiceType.Facebook:
                case GameServiceManager.GameServiceType.Line:
                {
                    result = new Dictionary<string, object>();
                    // Only Google Play sends its server auth code; the other types send it empty.
                    // "authcode" is present even when empty. access_token is added only when that
                    // code is empty, for example after a failed GetServerAuthCode cleared it.
                    string authCode = (type == GameServiceManager.GameServiceType.GooglePlay) ? this._googlePlayGamesServerAuthCode : string.Empty;
                    result.Add("authcode", authCode);
                    if(string.IsNullOrEmpty(authCode))
                        result.Add("access_token", GetAccessToken(type));
                }
                break;
            }

            return result;
        }

        /// <summary>
        /// Game Center has no access token here, so it and any other unmatched type fall through to
        /// the empty string at the end.
        /// </summary>
        private string GetAccessToken(GameServiceManager.GameServiceType type)
        {
            if(!CanUseThisManager())
                return string.Empty;
            
            if(!GetAuthenticated(type))
                return string.Empty;

            switch(type)
            {
                case GameServiceManager.GameServiceType.Facebook:
                    return this._facebookWrapper.accessToken;
                case GameServiceManager.GameServiceType.GameCenter:
                    break;
                case GameServiceManager.GameServiceType.GooglePlay:
                    return this.GetGooglePlusToken();
                case GameServiceManager.GameServiceType.MicrosoftLive:
                    return this._liveWrapper.accessToken;
                default:
                    break;
            }

            return string.Empty;
        }

        #endregion
        #region | Authentication |

        /// <summary>
        /// Returns the friends already loaded on the local user; call LoadFriends first, since
        /// nothing here starts a load, and expect an empty array when not signed in.
        /// </summary>
        public IUserProfile[] GetFriends(GameServiceManager.GameServiceType type)
        {
            if(!CanUseThisManager())
                return new IUserProfile[0];
            
            if(!GetAuthenticated(type))
                return new IUserProfile[0];

            switch (type)
            {
                case GameServiceManager.GameServiceType.GameCenter:
                    return Social.localUser.friends;
                case GameServiceManager.GameServiceType.GooglePlay:
                    return this._googlePlayWrapper.localUser.friends;
                case GameServiceManager.GameServiceType.Facebook:
                    return this._facebookWrapper.localUser.friends;
                case GameServiceManager.GameServiceType.MicrosoftLive:
                    return this._liveWrapper.localUser.friends;
                default:
                    return new IUserProfile[0];
            }
        }

        /// <summary>
        /// Searches the friends already loaded for an exact id match; Array.Find gives null when
        /// nothing matches, as does an unauthenticated or unsupported type.
        /// </summary>
        public IUserProfile GetFriend(GameServiceManager.GameServiceType type, string id)
        {
            if(!CanUseThisManager())
                return null;

            if(!GetAuthenticated(type))
                return null;

            IUserProfile result = null;
            IUserProfile[] friends = null;
            switch (type)
            {
                case GameServiceManager.GameServiceType.GameCenter:
                    friends = Social.localUser.friends;
                    break;
                case GameServiceManager.GameServiceType.GooglePlay:
                    friends = this._googlePlayWrapper.localUser.friends;
                    break;
                case GameServiceManager.GameServiceType.Facebook:
                    friends = this._facebookWrapper.localUser.friends;
                    break;
                case GameServiceManager.GameServiceType.MicrosoftLive:
                    friends = this._liveWrapper.localUser.friends;
                    break;
                default:
                    break;
            }

            // Line and other unmatched types leave friends null, so the search is skipped and null
            // is returned.
            if(friends != null)
                result = Array.Find(friends, delegate(IUserProfile element)
                {
                    return element.id == id;
                });

            return result;
        }

        /// <summary>
        /// Signs in to the chosen service and reports through callback(success, type); the callback
        /// may run at once (already signed in), later on the main thread (after Authenticate), or
        /// not at all (None or MAX).
        /// </summary>
        public void Connect(GameServiceManager.GameServiceType type, Action<bool, GameServiceManager.GameServiceType> callback)
        {
            if(!CanUseThisManager())
                return;
            
            // The sentinel values have no backend, so they return without invoking the callback.
            if(type == GameServiceType.None ||
               type == GameServiceType.MAX)
                return;

            ILocalUser localUser = null;
            switch (type)
            {
                case GameServiceManager.GameServiceType.GooglePlay:
                {
                    localUser = this._googlePlayWrapper.localUser;

                    // On Android, Google Play sign-in waits for a runtime permission answer:
                    // granted continues into ConnectInternal, denied reports failure.
                    if(Application.platform == RuntimePlatform.Android)
                    {
                        bool request = GoogleNative.RequestPermissionsForGooglePlay(ClassName, PermissionGrantedMethodName, PermissionDeniedMethodName, () =>
                        {
                            ConnectInternal(localUser, type, callback);
                        }, () =>
                        {
                            ConnectComplete(false, type, callback);
                        });

                        // A true result means the permission callbacks will finish the flow, so
                        // the shared ConnectInternal call below must not also run; a false result
                        // falls through to it.
                        if(request)
                            return;
                    }
                }
                break;
                case GameServiceManager.GameServiceType.GameCenter:
                    localUser = Social.localUser;
                    break;
                case GameServiceManager.GameServiceType.Facebook:
                    localUser = this._facebookWrapper.localUser;
                    break;
                case GameServiceManager.GameServiceType.MicrosoftLive:
                    localUser = this._liveWrapper.localUser;
                    break;
                default:
                    break;
            }

            // Line reaches here with localUser still null, so ConnectInternal reports failure.
            ConnectInternal(localUser, type, callback);
        }

        /// <summary>
        /// Final step of Connect, shared by the direct path and the permission-granted path.
        /// </summary>
        private void ConnectInternal(ILocalUser localUser, GameServiceManager.GameServiceType type, Action<bool, GameServiceManager.GameServiceType> callback)
        {
            if(localUser != null)
            {
                // An already signed-in user is reported straight away on the calling thread,
                // without Authenticate being called again.
                if(localUser.authenticated)
                {
                    if(callback != null)
                        callback(true, type);
                }
                else
                {
                    // The Authenticate callback is passed to the main thread before
                    // ConnectComplete so that callers can touch Unity objects in their callback.
                    localUser.Authenticate((success) => {
                        Controller.Main.EnqueueMethodToMainThread(()=>{
                            ConnectComplete(success, type, callback);
                        });
                    });
                }
            }
            else
            {
                // A missing local user is reported as failure, also through the main-thread queue,
                // so this path reports later, as Authenticate does.
                Controller.Main.EnqueueMethodToMainThread(()=>{
                    ConnectComplete(false, type, callback);
                });
            }
        }

        /// <summary>
        /// The class and method names passed to GoogleNative.RequestPermissionsForGooglePlay; they
        /// must stay equal to the names of this class and of the two methods below, because those
        /// methods are identified by these strings.
        /// </summary>
        private const string ClassName = "GameServiceManager";
        private const string PermissionGrantedMethodName = "PermissionGranted";
        private const string PermissionDeniedMethodName = "PermissionDenied";
        /// <summary>
        /// Called by name with the permission result; it forwards the grant to GoogleNative, which
        /// then runs the granted callback given in Connect.
        /// </summary>
        [SkipRename]
        private void PermissionGranted(string permission)
        {
            GoogleNative.CallbackPermissionGranted();
        }

        /// <summary>
        /// A "NEVERASKAGAIN" value first shows a system popup with the localized Android permission
        /// notice and forwards the denial only once it is dismissed; any other value forwards the
        /// denial at once.
        /// </summary>
        [SkipRename]
        private void PermissionDenied(string permission)
        {
            if("NEVERASKAGAIN".CompareTo(permission) == 0)
            {
                RenriVo.GUI.BaseSystem.PopupManager.instance.ShowMessageOK(
                    LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.AndroidPermissionNotice_Title),
                    LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.AndroidPermissionNotice_Desc), (obj) =>
                    {
                        GoogleNative.CallbackPermissionDenied();
                    }, GUI.BaseSystem.BasePopup.PopupType.SYSTEM, true, true);
            }
            else
            {
                GoogleNative.CallbackPermissionDenied();
            }
        }

        /// <summary>
        /// Only Facebook supports silent sign-in here, with forceLogin passed to the wrapper; for
        /// every other type nothing happens and the callback is never invoked.
        /// </summary>
        public void AutoConnect(GameServiceManager.GameServiceType type, bool forceLogin, Action<bool, GameServiceManager.GameServiceType> callback)
        {
            if(!CanUseThisManager())
                return;
            
            switch (type)
            {
                case GameServiceManager.GameServiceType.Facebook:
                {
                    this._facebookWrapper.AutoLogin(this._facebookWrapper.localUser, forceLogin, (success) => {
                        Controller.Main.EnqueueMethodToMainThread(()=>{
                            ConnectComplete(success, type, callback);
                        });
                    });
                }
                break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Single place where connection results reach the caller; a null callback is ignored.
        /// </summary>
        private void ConnectComplete(bool success, GameServiceManager.GameServiceType type, Action<bool, GameServiceManager.GameServiceType> callback)
        {
            if(callback != null)
                callback(success, type);
        }

        /// <summary>
        /// Signs out of the chosen service; a service that is not signed in is already in the
        /// wanted state, so it reports success at once.
        /// </summary>
        public void Disconnect(GameServiceManager.GameServiceType type, Action<bool, GameServiceManager.GameServiceType> callback)
        {
            if(!CanUseThisManager())
                return;

            // Covers Line, None and MAX too, since GetAuthenticated is false for them, so they
            // report success without any sign-out call.
            if(!GetAuthenticated(type))
            {
                if(callback != null)
                    callback(true, type);
                return;
            }

            switch (type)
            {
                case GameServiceManager.GameServiceType.GooglePlay:
                {
                    this._googlePlayWrapper.SignOut();
                    if(callback != null)
                        callback(true, type);
                }
                break;
                case GameServiceManager.GameServiceType.Facebook:
                {
                    this._facebookWrapper.Logout((success) => {
                        Controller.Main.EnqueueMethodToMainThread(()=>{
                            if(callback != null)
                                callback(success, type);
                        });
                    });
                }
                break;
                case GameServiceManager.GameServiceType.MicrosoftLive:
                {
                    this._liveWrapper.Logout();
                    if(callback != null)
                        callback(true, type);
                }
                break;
                // Game Center is reached here when signed in, as there is no sign-out call for it,
                // so it reports false.
                default:
                {
                    if(callback != null)
                        callback(false, type);
                }
                break;
            }
        }
        #endregion
        #region | Friends |

        /// <summary>
        /// Refreshes the friend list held on the service's local user; results are read afterwards
        /// with GetFriends or GetFriend.
        /// </summary>
        public void LoadFriends(GameServiceManager.GameServiceType type, Action<bool, GameServiceManager.GameServiceType> callback)
        {
            if(!CanUseThisManager())
                return;
            
            if(!GetAuthenticated(type))
            {
                // When not signed in, it connects first and calls itself again on success; a
                // failed connect reports false with the type given back by Connect.
                Connect(type, (success, type1)=>{
                    Controller.Main.EnqueueMethodToMainThread(()=>{
                        if(success)
                            LoadFriends(type, callback);
                        else if(callback != null)
                            callback(false, type1);
                    });
                });
                return;
            }

            ILocalUser localUser = null;
            switch (type)
            {
                case GameServiceManager.GameServiceType.GameCenter:
                    localUser = Social.localUser;
                    break;
                case GameServiceManager.GameServiceType.GooglePlay:
                    localUser = this._googlePlayWrapper.localUser;
                    break;
                case GameServiceManager.GameServiceType.Facebook:
                    localUser = this._facebookWrapper.localUser;
                    break;
                case GameServiceManager.GameServiceType.MicrosoftLive:
                    localUser = this._liveWrapper.localUser;
                    break;
                default:
                    break;
            }

            if(localUser != null)
            {
                localUser.LoadFriends((success) =>{
                    Controller.Main.EnqueueMethodToMainThread(()=>{
                        if(callback != null)
                            callback(success, type);
                    });
                });
            }
            else
            {
                Controller.Main.EnqueueMethodToMainThread(()=>{
                    if(callback != null)
                        callback(false, type);
                });
            }
        }

        /// <summary>
        /// Loads one page of friends who can be invited; only Facebook is supported, and an
        /// authenticated non-Facebook type reports false with an empty array at once.
        /// </summary>
        public void LoadInvitableFriends(GameServiceManager.GameServiceType type, InvitableFriendsCallback callback, int limitCount, PagingCursor cursor)
        {
            if(!CanUseThisManager())
                return;
            
            if(!GetAuthenticated(type))
            {
                Connect(type, (success, type1)=>{
                    Controller.Main.EnqueueMethodToMainThread(()=>{
                        if(success)
                            LoadInvitableFriends(type, callback, limitCount, cursor);
                        else if(callback != null)
                            callback(false, type1, new IUserProfile[0], false, false);
                    });
                });
                return;
            }

            switch (type)
            {
                case GameServiceManager.GameServiceType.Facebook:
                {
                    // The page size for Facebook is always 25; the limitCount passed in is
                    // replaced before the wrapper call.
                    limitCount = 25;

                    this._facebookWrapper.LoadInvitableFriends((success) =>{
                        Controller.Main.EnqueueMethodToMainThread(()=>{
                            IUserProfile[] loadedFriends = null;
                            if(success)
                                loadedFriends = this._facebookWrapper.invitableFriends;
                            else
                                loadedFriends = new IUserProfile[0];

                            if(callback != null)
                                callback(success, type, loadedFriends, this._facebookWrapper.existPagingInviteCursorBefore, this._facebookWrapper.existPagingInviteCursorAfter);
                        });
                    }
                    , limitCount, cursor);      
                }
                break;
                default:
                {
                    if(callback != null)
                        callback(false, type, new IUserProfile[0], false, false);
                }
                break;
            }
        }
        #endregion
        #region | Leaderboard |

        /// <summary>
        /// Fetches the signed-in player's score for a leaderboard to fill
        /// _lastLeaderboardScoreList; nothing is reported back to the caller.
        /// </summary>
        public void LoadLeaderboardPoint(GameServiceManager.GameServiceType type, GameServiceManager.LeaderboardType leaderboardType)
        {
            if(!CanUseThisManager())
                return;
            
            if(!GetAuthenticated(type))
                return;

            if(leaderboardType == LeaderboardType.MAX)
                return;

            UnityEngine.SocialPlatforms.ILeaderboard lb = null;
            switch (type)
            {
            case GameServiceManager.GameServiceType.GameCenter:
                lb = Social.CreateLeaderboard();
                break;
            case GameServiceManager.GameServiceType.GooglePlay:
                lb = this._googlePlayWrapper.CreateLeaderboard();
                break;
            case GameServiceManager.GameServiceType.Facebook:
                lb = this._facebookWrapper.CreateLeaderboard();
                break;
            case GameServiceManager.GameServiceType.MicrosoftLive:
                lb = this._liveWrapper.CreateLeaderboard();
                break;
            default:
                break;
            }

            if(lb != null)
            {
                lb.id = this._leaderboardIDList[leaderboardType];
                // On success the score is stored under the leaderboard ID given by the returned
                // score, and a null localUserScore leaves the cache unchanged.
                lb.LoadScores((success)=>{
                    if(success)
                    {
                        if(lb.localUserScore != null)
                            this._lastLeaderboardScoreList[lb.localUserScore.leaderboardID] = lb.localUserScore.value;
                    }
                });
            }
        }

        /// <summary>
        /// Reports a score unless it equals the cached value; for example a cached 1200 makes
        /// SetLeaderboardPoint(..., 1200) return without a call, while 1300 is sent.
        /// </summary>
        public void SetLeaderboardPoint(GameServiceManager.GameServiceType type, GameServiceManager.LeaderboardType leaderboardType, long point)
        {
            if(!CanUseThisManager())
                return;

            if(!GetAuthenticated(type))
                return;

            if(leaderboardType == LeaderboardType.MAX)
                return;

            // The cache holds -1 until LoadLeaderboardPoint or a successful report sets it, so
            // early calls are not skipped.
            if(this._lastLeaderboardScoreList[this._leaderboardIDList[leaderboardType]] == point)
                return;

            ISocialPlatform platform = null;
            switch (type)
            {
                case GameServiceManager.GameServiceType.GameCenter:
                    platform = Social.Active;
                    break;
                case GameServiceManager.GameServiceType.GooglePlay:
                    platform = this._googlePlayWrapper;
                    break;
                case GameServiceManager.GameServiceType.Facebook:
                    platform = this._facebookWrapper;
                    break;
                case GameServiceManager.GameServiceType.MicrosoftLive:
                    platform = this._liveWrapper;
                    break;
                default:
                    break;
            }

            if(platform != null)
            {
                // The cache is updated only when the report succeeds, so a failed report is sent
                // again on the next call with the same point.
                platform.ReportScore(point, this._leaderboardIDList[leaderboardType], (success) => {
                    if(success)
                        this._lastLeaderboardScoreList[this._leaderboardIDList[leaderboardType]] = point;
                });
            }
        }
        #endregion

        #region | Achievements |
        /// <summary>
        /// Reports achievement progress as given; an empty id is ignored, and the platform decides
        /// how the float is read.
        /// </summary>
        public void SetAchievementProgress(GameServiceManager.GameServiceType type, string id, float progress)
        {
            if(!CanUseThisManager())
                return;
            
            if(!GetAuthenticated(type))
                return;

            if(string.IsNullOrEmpty(id))
                return;

            ISocialPlatform platform = null;
            switch (type)
            {
                case GameServiceManager.GameServiceType.GameCenter:
                    platform = Social.Active;
                    break;
                case GameServiceManager.GameServiceType.GooglePlay:
                    platform = this._googlePlayWrapper;
                    break;
                case GameServiceManager.GameServiceType.Facebook:
                    platform = this._facebookWrapper;
                    break;
                case GameServiceManager.GameServiceType.MicrosoftLive:
                    platform = this._liveWrapper;
                    break;
                default:
                    break;
            }

            // The null callback means the result of the report is never checked here.
            if(platform != null)
                platform.ReportProgress(id, progress, null);
        }
        #endregion
        #region | Share, Request UI |

        /// <summary>
        /// Only Facebook can share; it does not check sign-in first, and any other type reports
        /// false on the calling thread.
        /// </summary>
        public void Share(GameServiceManager.GameServiceType type, SocialShareArgs arg, Action<bool, GameServiceManager.GameServiceType> callback)
        {
            if(!CanUseThisManager())
                return;
            
            switch (type)
            {
                case GameServiceManager.GameServiceType.Facebook:
                {
                    this._facebookWrapper.Share(arg, (success) => {
                        Controller.Main.EnqueueMethodToMainThread(()=>{
                            if(callback != null)
                                callback(success, type);
                        });
                    });
                }
                break;
                default:
                {
                    if(callback != null)
                        callback(false, type);
                }
                break;
            }
        }

        /// <summary>
        /// Single-recipient form: a null recipient fails at once, before any sign-in check,
        /// otherwise the profile becomes a one-element array for the overload below.
        /// </summary>
        public void AppRequest(GameServiceManager.GameServiceType type, Action<bool, GameServiceManager.GameServiceType> callback, string message, IUserProfile to, string title = "", string templateId = "")
        {
            if(to == null)
            {
                if(callback != null)
                {
                    callback(false, type);
                }

                return;
            }

            IUserProfile[] requestToFriends = new IUserProfile[1];
            requestToFriends[0] = to;
            AppRequest(type, callback, message, requestToFriends, title, templateId);
        }

        /// <summary>
        /// Sends a Facebook app request; when not signed in it returns without calling the
        /// callback, and non-Facebook types report false at once.
        /// </summary>
        public void AppRequest(GameServiceManager.GameServiceType type, Action<bool, GameServiceManager.GameServiceType> callback, string message, IUserProfile[] to = null, string title = "", string templateId = "")
        {
            if(!CanUseThisManager())
                return;
            
            if(!GetAuthenticated(type))
                return;

            switch (type)
            {
                case GameServiceManager.GameServiceType.Facebook:
                {
                    string[] friends = null;
                    // Only profile ids are sent to Facebook; a null array leaves friends null,
                    // which is passed through as is.
                    if(to != null)
                    {
                        friends = new string[to.Length];
                        for(int i=0;i<to.Length;i++)
                            friends[i] = to[i].id;
                    }

                    this._facebookWrapper.AppRequest(message, (success) => {
                        Controller.Main.EnqueueMethodToMainThread(()=>{
                            if(callback != null)
                                callback(success, type);
                        });
                    },
                    friends, title);
                }
                break;
                default:
                {
                    if(callback != null)
                        callback(false, type);
                }
                break;
            }
        }

        /// <summary>
        /// Opens the platform achievements screen when signed in; otherwise Game Center opens its
        /// app by URL and Google Play connects and then calls this method again.
        /// </summary>
        public void ShowAchievementsUI(GameServiceManager.GameServiceType type)
        {
            if(!CanUseThisManager())
                return;
            
            if(GetAuthenticated(type))
            {
                ISocialPlatform platform = null;
                switch (type)
                {
                    case GameServiceManager.GameServiceType.GameCenter:
                        platform = Social.Active;
                        break;
                    case GameServiceManager.GameServiceType.GooglePlay:
                        platform = this._googlePlayWrapper;
                        break;
                    case GameServiceManager.GameServiceType.Facebook:
                        platform = this._facebookWrapper;
                        break;
                    case GameServiceManager.GameServiceType.MicrosoftLive:
                        platform = this._liveWrapper;
                        break;
                    default:
                        break;
                }

                if(platform != null)
                    platform.ShowAchievementsUI();
            }
            else
            {
                // Facebook, Microsoft Live and Line have no fallback when not signed in, so
                // nothing is shown.
                switch(type)
                {
                    case GameServiceManager.GameServiceType.GameCenter:
                        Application.OpenURL("gamecenter://static.gc.apple.com/");
                        break;
                    case GameServiceManager.GameServiceType.GooglePlay:
                        Connect(type, (success, type1) => {
                            if(success)
                                this.ShowAchievementsUI(type);
                        });
                        break;
                    case GameServiceManager.GameServiceType.Facebook:
                        break;
                    case GameServiceManager.GameServiceType.MicrosoftLive:
                        break;
                    case GameServiceManager.GameServiceType.Line:
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Same flow as ShowAchievementsUI, for the leaderboard screen.
        /// </summary>
        public void ShowLeaderboardUI(GameServiceManager.GameServiceType type)
        {
            if(!CanUseThisManager())
                return;
            
            if(GetAuthenticated(type))
            {
                ISocialPlatform platform = null;
                switch (type)
                {
                    case GameServiceManager.GameServiceType.GameCenter:
                        platform = Social.Active;
                        break;
                    case GameServiceManager.GameServiceType.GooglePlay:
                        platform = this._googlePlayWrapper;
                        break;
                    case GameServiceManager.GameServiceType.Facebook:
                        platform = this._facebookWrapper;
                        break;
                    case GameServiceManager.GameServiceType.MicrosoftLive:
                        platform = this._liveWrapper;
                        break;
                    default:
                        break;
                }

                if(platform != null)
                    platform.ShowLeaderboardUI();
            }
            else
            {
                switch(type)
                {
                    case GameServiceManager.GameServiceType.GameCenter:
                        Application.OpenURL("gamecenter://static.gc.apple.com/");
                        break;
                    case GameServiceManager.GameServiceType.GooglePlay:
                        Connect(type, (success, type1) => {
                            if(success)
                                this.ShowLeaderboardUI(type);
                        });
                        break;
                    case GameServiceManager.GameServiceType.Facebook:
                        break;
                    case GameServiceManager.GameServiceType.MicrosoftLive:
                        break;
                    case GameServiceManager.GameServiceType.Line:
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Unlocks on the platform each listed achievement that is still locked there; it needs a
        /// non-empty ID list and a signed-in service, and the coroutines run on
        /// Controller.Main.instance.
        /// </summary>
        public void SyncAchievements(GameServiceManager.GameServiceType type, List<string> achievementsIDs)
        {
            if(!CanUseThisManager())
                return;
            
            if(achievementsIDs == null || achievementsIDs.Count < 1)
                return;

            if(GetAuthenticated(type))
            {
                switch(type)
                {
                    case GameServiceManager.GameServiceType.GameCenter:
                    {
                        // Game Center first loads the player's achievements and hands them to the
                        // coroutine together with the wanted IDs.
                        Social.Active.LoadAchievements
                        (
                            achievements => {
                            RenriVo.Controller.Main.instance.StartCoroutine(SyncAchievementsGameCenter(achievements, achievementsIDs));
                            }
                        );
                    }
                    break;
                    case GameServiceManager.GameServiceType.GooglePlay:
                    {
                        RenriVo.Controller.Main.instance.StartCoroutine(SyncAchievementsGooglePlay(achievementsIDs));
                    }
                    break;

                    case GameServiceManager.GameServiceType.Facebook:
                    case GameServiceManager.GameServiceType.MicrosoftLive:
                    case GameServiceManager.GameServiceType.Line:
                    {
                        //Not yet implemented
                    }
                    break;
                    default:
                        break;
                }
            }
        }

        private IEnumerator SyncAchievementsGameCenter(IAchievement[] achievements, List<string> achievementsIDs)
        {
            yield return null;
        }

        /// <summary>
        /// Waits one frame, then walks the IDs in order; for example with ["a","b"], where "a" is
        /// already unlocked and "b" is not, only "b" is reported, at 100.
        /// </summary>
        private IEnumerator SyncAchievementsGooglePlay(List<string> achievementsIDs)
        {
            yield return null;
            for(int i=0; i < achievementsIDs.Count; i++)
            {
                GooglePlayGames.BasicApi.Achievement ach = this._googlePlayWrapper.GetAchievement(achievementsIDs[i]);
                if(ach == null)
                    continue;
                
                // Unknown IDs and unlocked achievements are skipped, and a frame passes after each
                // report so that many reports are spread across frames.
                if(!ach.IsUnlocked)
                {
                    this.SetAchievementProgress(GameServiceManager.GameServiceType.GooglePlay, ach.Id, 100f);
                    yield return null;
                }
            }
            
        }

        /// <summary>
        /// Records the linked account ID for a service and returns whether it was non-empty; with
        /// setFalseOtherType true (the default) all services are cleared first, so only this one
        /// stays linked.
        /// </summary>
        public bool SetIntegrated(GameServiceManager.GameServiceType type, string serviceID, bool setFalseOtherType = true)
        {
            if(!CanUseThisManager())
                return false;
            
            // The reset also sets the current type to None, so an empty serviceID here leaves no
            // service current.
            if(this._currentIntegratedServiceIDList == null || setFalseOtherType)
                this.InitializeIntegratedList();

            bool result = false;
            string tempServiceID = string.Empty;
            // Only a non-empty ID changes the current type; for example SetIntegrated(GooglePlay,
            // "", false) stores "" for GooglePlay, leaves the current type as it was, and returns
            // false.
            if(!string.IsNullOrEmpty(serviceID))
            {
                result = true;
                tempServiceID = serviceID;
                this._currentIntegratedServiceType = type;
            }

            if(this._currentIntegratedServiceIDList.ContainsKey(type))
                this._currentIntegratedServiceIDList[type] = tempServiceID;
            else
                this._currentIntegratedServiceIDList.Add(type, tempServiceID);

            return result;
        }

        /// <summary>
        /// True only when a non-empty ID is stored for the type; a missing list is built first, so
        /// this never throws on a null dictionary.
        /// </summary>
        public bool GetIntegrated(GameServiceManager.GameServiceType type)
        {
            if(!CanUseThisManager())
                return false;
            
            if(this._currentIntegratedServiceIDList == null)
                this.InitializeIntegratedList();

            bool result = false;
            if(this._currentIntegratedServiceIDList.ContainsKey(type))
                result = !string.IsNullOrEmpty(this._currentIntegratedServiceIDList[type]) ? true : false;

            return result;
        }

        /// <summary>
        /// Returns the stored ID through the dictionary's GetString extension, and an empty string
        /// for types that have no entry.
        /// </summary>
        public string GetCurrentIntegratedServiceID(GameServiceManager.GameServiceType type)
        {
            if(!CanUseThisManager())
                return string.Empty;
            
            if(this._currentIntegratedServiceIDList == null)
                this.InitializeIntegratedList();
            
            if(this._currentIntegratedServiceIDList.ContainsKey(type))
                return this._currentIntegratedServiceIDList.GetString(type);
            return string.Empty;
        }

        #endregion

        #region [- Unity's Life Circle -] 
        /// <summary>
        /// Publishes the singleton before Initialize, so other objects can find the instance during
        /// the same Awake pass.
        /// </summary>
        private void Awake()
        {
            GameServiceManager.instance = this;
            this.Initialize();
        }

        /// <summary>
        /// Clears the singleton first, so GetAuthenticated returns false before Destroy drops the
        /// wrappers.
        /// </summary>
        private void OnDestroy()
        {
            GameServiceManager.instance = null;
            this.Destroy();
        }

        private void OnApplicationPause(bool pauseStatus)
        {
        }
        #endregion

        #region [- Other Services (Game Center signature, Google Play Games auth code) -]

        /// <summary>
        /// Asks the native side for a Game Center signature and waits until
        /// ResponseGenerateGameCenterVerificationSignature clears the waiting flag.
        /// </summary>
        public IEnumerator GenerateGameCenterVerificationSignature()
        {
            if(!CanUseThisManager())
                yield break;
            
            if(!GetAuthenticated(GameServiceManager.GameServiceType.GameCenter))
                yield break;

            this._waitingForGameServiceVerificationValue = true;
            AppleNative.GenerateGameCenterVerificationSignature();

            // A 30 second budget reduced by Time.deltaTime each frame; at zero the wait ends and a
            // login-failure popup is started, with the cache left as it was.
            float waitingTimer = 30.0f;
            while(this._waitingForGameServiceVerificationValue)
            {
                waitingTimer -= Time.deltaTime;
                if(waitingTimer <= 0f)
                {
                    this._waitingForGameServiceVerificationValue = false;
                    StartCoroutine(Controller.Main.instance.ShowGameServiceLoginFailPopup(GameServiceType.GameCenter, "0x013", null));
                    yield break;
                }

                yield return 0;
            }
        }

        /// <summary>
        /// Callback form of the signature request: a cached signature answers true at once,
        /// otherwise the callback is stored and answered by the native response.
        /// </summary>
        public void RequestGenerateGameCenterVerificationSignature(Action<bool> callback)
        {
            // Clearing first drops any earlier callback that is still waiting, so only this caller
            // will be answered.
            this._responseGenerateGameCenterVerificationSignatureCallback = null;

            if(this._gcVerificationStructure == null)
            {
                this._responseGenerateGameCenterVerificationSignatureCallback = callback;
                AppleNative.GenerateGameCenterVerificationSignature();
            }
            else if(callback != null)
                callback(true);
        }

        /// <summary>
        /// Receives the native response, fills or clears the signature cache, ends the coroutine's
        /// wait, and answers any stored callback once.
        /// </summary>
        private void ResponseGenerateGameCenterVerificationSignature(string value)
        {
            if(string.IsNullOrEmpty(value))
            {
                this._gcVerificationStructure = null; // 처리가 실패하면 인증값을 NULL 로 초기화
                this._waitingForGameServiceVerificationValue = false;

                if(this._responseGenerateGameCenterVerificationSignatureCallback != null)
                {
                    this._responseGenerateGameCenterVerificationSignatureCallback(false);
                    this._responseGenerateGameCenterVerificationSignatureCallback = null;
                }
                return;
            }

            //Resolve Verification Value
            string[] values = value.Split(new char[]{','});
            // Exactly six comma-separated parts are required; for example "k,s,t,1,p,b" fills
            // every field, while five or seven parts, including a field that itself holds a comma,
            // fail.
            if(values.Length != 6)
            {
                this._gcVerificationStructure = null; // 처리가 실패하면 인증값을 NULL 로 초기화
                this._waitingForGameServiceVerificationValue = false;

                if(this._responseGenerateGameCenterVerificationSignatureCallback != null)
                {
                    this._responseGenerateGameCenterVerificationSignatureCallback(false);
                    this._responseGenerateGameCenterVerificationSignatureCallback = null;
                }
                return;
            }

            // A new object is created rather than the old one changed, so a reference taken
            // earlier keeps its values.
            this._gcVerificationStructure = new GameCenterVerifValues();
            this._gcVerificationStructure.publicKey = values[0];
            this._gcVerificationStructure.signature = values[1];
            this._gcVerificationStructure.salt = values[2];
            this._gcVerificationStructure.timestamp = values[3];
            this._gcVerificationStructure.playerID = values[4];
            this._gcVerificationStructure.bundleID = values[5];

            this._waitingForGameServiceVerificationValue = false;

            if(this._responseGenerateGameCenterVerificationSignatureCallback != null)
            {
                this._responseGenerateGameCenterVerificationSignatureCallback(true);
                this._responseGenerateGameCenterVerificationSignatureCallback = null;
            }
        }

        /// <summary>
        /// Asks Google Play Games for a server auth code and waits up to 30 seconds for the answer,
        /// storing the code for GetVerificationInformation.
        /// </summary>
        public IEnumerator GenerateGooglePlayGamesVerificationSignature()
        {
            if(!CanUseThisManager())
                yield break;
            if(!GetAuthenticated(GameServiceManager.GameServiceType.GooglePlay))
                yield break;

            // Set before GetServerAuthCode in case its callback runs at once, so that the
            // callback's reset is not overwritten.
            this._waitingForGameServiceVerificationValue = true;
            string accessToken = this._googlePlayWrapper.GetAccessToken();
            this._googlePlayWrapper.GetServerAuthCode((success, code)=>
            {
                this._waitingForGameServiceVerificationValue = false;
                // Both Success and SuccessCached keep the code; any other status empties it and
                // shows a popup whose text includes that status.
                switch(success)
                {
                    case GooglePlayGames.BasicApi.CommonStatusCodes.SuccessCached:
                    case GooglePlayGames.BasicApi.CommonStatusCodes.Success:
                    {
                        this._googlePlayGamesServerAuthCode = code;
                        accessToken = this._googlePlayWrapper.GetAccessToken();
                    }
                    break;
                    default:
                    {
                        this._googlePlayGamesServerAuthCode = string.Empty;
                        StartCoroutine(Controller.Main.instance.ShowGameServiceLoginFailPopup(GameServiceType.GooglePlay, "0x014 - " + success.ToString(), null));
                    }
                    break;
                }
            });

            // Polls the flag the callback resets; if the callback is late, the popup is shown and
            // the coroutine ends while the code stays as it was.
            float waitingTimer = 30.0f;
            while(this._waitingForGameServiceVerificationValue)
            {
                waitingTimer -= Time.deltaTime;
                if(waitingTimer <= 0f)
                {
                    this._waitingForGameServiceVerificationValue = false;
                    StartCoroutine(Controller.Main.instance.ShowGameServiceLoginFailPopup(GameServiceType.GooglePlay, "0x013", null));
                    yield break;
                }

                yield return 0;
            }
        }

        /// <summary>
        /// Google Play access token taken from the wrapper; it is sent as access_token when no
        /// server auth code is held.
        /// </summary>
        public string GetGooglePlusToken()
        {
            string accessToken = string.Empty;

            accessToken = this._googlePlayWrapper.GetAccessToken();

            return accessToken;
        }
        #endregion

        #region [- Facebook Purchase -]
        /// <summary>
        /// Starts a Facebook purchase and passes the parsed result to callback; it runs only on the
        /// OSX and Windows web player platforms, only for a signed-in Facebook session, and
        /// otherwise returns without calling back.
        /// </summary>
        public void Pay(GameServiceManager.GameServiceType type, string productId, string requestId, Action<FacebookPayReception> callback)
        {
            // The platform check comes first, so on every other platform the call does nothing,
            // whatever the service state.
            if(Application.platform != RuntimePlatform.OSXWebPlayer &&
               Application.platform != RuntimePlatform.WindowsWebPlayer)
                return;

            if(!CanUseThisManager())
                return;
            
            if(!GetAuthenticated(type))
                return;

            switch (type)
            {
                case GameServiceType.Facebook:
                {
                    this._facebookWrapper.Pay(productId, requestId, (success, result) =>
                    {
                        // The previous reception is cleared before parsing, so a null callback
                        // leaves lastPayReception null rather than holding an earlier result.
                        this._lastPayReception = null;

                        if(callback != null)
                        {
                            ParsePayResult(success, result);

                            callback(this._lastPayReception);
                        }
                    });
                }
                break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Fills a new FacebookPayReception; a failed call keeps the raw result as the error, while
        /// a successful one must be a JSON object whose "response" object holds all seven keys.
        /// </summary>
        private void ParsePayResult(bool success, string result)
        {
            this._lastPayReception = new FacebookPayReception();

            this._lastPayReception.success = success;
            if(!this._lastPayReception.success)
            {
                this._lastPayReception.error = result;
                return;
            }

            // A string that does not parse to a JSON object gives null here, and the reception is
            // turned into a failure.
            Dictionary<string, object> dic = MiniJSON.Json.Deserialize(result) as Dictionary<string, object>;
            if(dic == null)
            {
                this._lastPayReception.success = false;
                this._lastPayReception.error = "Facebook purchase result string(json) is broken!";
                return;
            }

            // The "response" value must itself be a JSON object; a missing key or any other kind
            // of value is treated the same way.
            Dictionary<string, object> response = null;
            if(dic.ContainsKey("response"))
                response = dic.GetObject("response") as Dictionary<string, object>;

            if(response == null)
            {
                this._lastPayReception.success = false;
                this._lastPayReception.error = "Facebook purchase result response does not exist!";
                return;
            }

            string languageName = string.Empty;

            // The keys are read in a fixed order and the first missing one stops parsing; for
            // example a response without "currency" fills payment_id and amount, then
            // CreatePayErrorWithKeyName clears them and names "currency".
            languageName = "payment_id";
            if(response.ContainsKey(languageName))
                this._lastPayReception.payment_id = response.GetObject(languageName).ToString();
            else
            {
                CreatePayErrorWithKeyName(languageName);
                return;
            }

            languageName = "amount";
            if(response.ContainsKey(languageName))
                this._lastPayReception.amount = response.GetObject(languageName).ToString();
            else
            {
                CreatePayErrorWithKeyName(languageName);
                return;
            }

            languageName = "currency";
            if(response.ContainsKey(languageName))
                this._lastPayReception.currency = response.GetObject(languageName).ToString();
            else
            {
                CreatePayErrorWithKeyName(languageName);
                return;
            }

            languageName = "quantity";
            if(response.ContainsKey(languageName))
                this._lastPayReception.quantity = response.GetObject(languageName).ToString();
            else
            {
                CreatePayErrorWithKeyName(languageName);
                return;
            }

            languageName = "request_id";
            if(response.ContainsKey(languageName))
                this._lastPayReception.request_id = response.GetObject(languageName).ToString();
            else
            {
                CreatePayErrorWithKeyName(languageName);
                return;
            }

            languageName = "status";
            if(response.ContainsKey(languageName))
                this._lastPayReception.status = response.GetObject(languageName).ToString();
            else
            {
                CreatePayErrorWithKeyName(languageName);
                return;
            }

            languageName = "signed_request";
            if(response.ContainsKey(languageName))
                this._lastPayReception.signed_request = response.GetObject(languageName).ToString();
            else
            {
                CreatePayErrorWithKeyName(languageName);
                return;
            }
        }

        /// <summary>
        /// Marks the reception as failed with a message that names the missing key, creating the
        /// reception if needed.
        /// </summary>
        private void CreatePayErrorWithKeyName(string keyName)
        {
            var sb = new StringBuilder();
            sb.AppendFormat("Facebook purchase result json does not contain key \"{0}\"!", keyName);

            if(this._lastPayReception == null)
                this._lastPayReception = new FacebookPayReception();

            // Clear drops the fields already copied from the JSON, so a failed reception holds
            // only success false and the error text.
            this._lastPayReception.Clear();
            this._lastPayReception.success = false;
            this._lastPayReception.error = sb.ToString();
        }
        #endregion
    }   
}
