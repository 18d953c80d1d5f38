/*
 * Adapts the Facebook Unity SDK to Unity's ISocialPlatform interface so the game can log in, read
 * the player's profile, load friends and invitable friends, share posts, send app requests and
 * start Canvas payments. Most public methods start an asynchronous FB SDK call and report the
 * outcome through an Action<bool> callback. They also write the SDK error text, or a message of
 * their own, into GameServiceManager.instance.lastErrorMessage. Login runs Authenticate, then
 * LoginCallback, then LoadAccount. Sharing runs Share, then CheckPublishPermission, then
 * LoadAccount when needed, then GetCurrentPermissions, then ShareAfterCheckPermission. The cached
 * token, permissions, friend dictionaries and account flag are reset by ClearVariables on
 * construction and on logout.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using MiniJSON;
using Facebook.Unity;

namespace RenriVo.Manager.GameService.Facebook
{
	/// <summary>
	/// The only constructor is internal, so instances are created from inside this assembly, and
	/// each creation clears the cached state and may start SDK initialization.
	/// </summary>
	public class FacebookWrapper : ISocialPlatform
	{	
		private const string redirectURL = "https://contents.game.example";
		private const string facebookVersion = "v2.6";

		// Not a SNS attribute variables
		private FacebookLocalUser _localUser = null;
		/// <summary>
		/// Set only by GetCurrentPermissions when publish_actions is reported as granted, and reset
		/// only by ClearVariables. CheckPublishPermission reads it to skip the publish-permission
		/// login.
		/// </summary>
		private bool _hasPublishPermission = false;      // 앱에서 게시권한(publish_actions)이 부여되었는가?
		/// <summary>
		/// True once LoadAccount has parsed the /me response. Later LoadAccount calls then succeed
		/// at once without a request. LoginCallback sets it back to false so a fresh login always
		/// reloads the profile.
		/// </summary>
		private bool _LoadedAccount = false;			 // 이 SNS로그인에 대한 서버인증을 끝낸 기록이 있는가?

		//variables for SNS attribute
		private Dictionary<string, FacebookUserProfile> _friendsDic = new Dictionary<string, FacebookUserProfile>();       
		/// <summary>
		/// Both friend dictionaries are keyed by Facebook id and are filled by
		/// LoadFriendsCoroutine. Dictionary.Add throws if one response repeats an id.
		/// </summary>
		private Dictionary<string, FacebookUserProfile> _invitableFriendsDic = new Dictionary<string, FacebookUserProfile>();  
		private string _accessToken = string.Empty;
		private List<string> _grantedPermissions = new List<string>();

		// Constructor
		internal FacebookWrapper() {
			_localUser = new FacebookLocalUser(this);
			Initialize();
		}

		/// <summary>
		/// Static, so it is shared by every instance, and FB.ActivateApp runs at most once per
		/// process even if the wrapper is rebuilt.
		/// </summary>
		private static bool _isFirst = true;		// 이 객체가 최초 생성중이면 true

		// ILocalUser 인터페이스의 프롭퍼티
		public string userID { get; private set; }
		public string userName { get; private set; }
		public ILocalUser localUser { get { return _localUser; } }

		/// <summary>
		/// Returns a new array copied from the dictionary on each read, so callers can keep or
		/// change it without touching the cache.
		/// </summary>
		public FacebookUserProfile[] friends
		{
			get {
				FacebookUserProfile[] array = new FacebookUserProfile[_friendsDic.Count];
				_friendsDic.Values.CopyTo(array, 0);
				return array;
			}
		}
		
		public FacebookUserProfile[] invitableFriends
		{
			get {
				FacebookUserProfile[] array = new FacebookUserProfile[_invitableFriendsDic.Count];
				_invitableFriendsDic.Values.CopyTo(array, 0);
				return array;
			}
		}
		
		public string[] permissions
		{
			get { return _grantedPermissions.ToArray(); }
		}
		
		public string accessToken
		{
			get { return _accessToken; }
		}
		
		/// <summary>
		/// Reads the SDK's live login state, not the cached token, so it can be true while
		/// accessToken is still empty.
		/// </summary>
		public bool authenticated
		{
			get { return FB.IsLoggedIn; }
		}

		// 이 상태변수는 페이징 이동을 위한 서버 응답 쿠키 정보이므로 Facebook인증에 대한 변수들과는 멀리 떨어져있다!!
		private string pagingInviteCursorBefore { get; set; }
		/// <summary>
		/// The paging cursors are written only by invitable-friends loads and are not reset by
		/// ClearVariables, so they survive a logout.
		/// </summary>
		public bool existPagingInviteCursorBefore { get { return !string.IsNullOrEmpty(pagingInviteCursorBefore); } }
		private string pagingInviteCursorAfter { get; set; }
		public bool existPagingInviteCursorAfter { get { return !string.IsNullOrEmpty(pagingInviteCursorAfter); } }

		/// <summary>
		/// Clears cached state, then calls FB.Init only if the SDK is not yet initialized. Inside
		/// the init callback an existing session restores the token and refreshes permissions. If
		/// the SDK was already initialized, the token stays empty until Authenticate or AutoLogin
		/// runs.
		/// </summary>
		private void Initialize()
		{
			ClearVariables();

			if (!FB.IsInitialized)
			{
				FB.Init(() => 
				{
					if (_isFirst)
					{
						FB.ActivateApp();
						_isFirst = false;
					}
					
					if (FB.IsLoggedIn)
					{
						_accessToken = global::Facebook.Unity.AccessToken.CurrentAccessToken.TokenString;
						GetCurrentPermissions(false);
					}
				});
			}
		}
		
		private void ClearVariables()
		{
			_friendsDic.Clear();
			_invitableFriendsDic.Clear();
			_hasPublishPermission = false;
			_grantedPermissions.Clear();
			_LoadedAccount = false;
			_accessToken = string.Empty;
			userID = string.Empty;
			userName = string.Empty;
		}

		// ISocialPlatform 인터페이스 메서드
		public void Authenticate(ILocalUser unused, Action<bool> callback)
		{
			// An already-authenticated user reuses the session. The permission refresh is started
			// but not awaited, and callback(true) fires before it finishes, without loading the
			// account.
			if( unused != null && unused.authenticated == true )
			{
				GetCurrentPermissions(false);
				_accessToken = global::Facebook.Unity.AccessToken.CurrentAccessToken.TokenString;
				if( callback != null ) callback (true);	// 페이스북 인증은 기존 그대로 유지된 상태 
			}
			else
			{
				List<string> permissions = new List<string>();
				
				// Only read permissions are asked for here; publish_actions is requested
				// separately when a share needs it.
				permissions.Add("public_profile");
				permissions.Add("email");
				permissions.Add("user_friends");
				
				FB.LogInWithReadPermissions(permissions, ((result) => {
					LoginCallback(result, callback);
				}));	// 페이스북 로그인 요청
			}
		}

		// 현재 페메 앱의 권한정보를 확인 (여러번 공유요청 시 불편할 수 있으므로 앱권한을 체크하는 전략)
		private void GetCurrentPermissions(bool haveToShare, SocialShareArgs args = null, Action<bool> callback = null)
		{
			// Rebuilds _grantedPermissions from me/permissions, keeping only entries whose status
			// is "granted". For example, email granted and publish_actions declined gives
			// ["email"] and leaves the publish flag unchanged. When haveToShare is true, the share
			// goes ahead only if publish permission is held; otherwise callback(false). Without
			// haveToShare the callback is never used.
			FB.API("me/permissions", HttpMethod.GET, (result) => {
				// Assigned on success too, so a null error clears any earlier message.
				GameServiceManager.instance.lastErrorMessage = result.Error;
				if( result.Error == null )
				{
					// 파싱
					Dictionary<string,object> resultData = result.ResultDictionary as Dictionary<string, object>;
					List<object> data = resultData.GetObject("data") as List<object>;
					if( data != null )
					{
						_grantedPermissions.Clear();	// 기존 내역 클리어 후 채운다
						for (int i = 0; i < data.Count; i ++)
						{
							Dictionary<string,object> permissionItem = data[i] as Dictionary<string, object>;
							if( permissionItem != null )
							{
								string permissionName = permissionItem.GetString("permission");
								string permissionStatus = permissionItem.GetString ("status");
								
								if( permissionStatus == "granted" )
								{
									_grantedPermissions.Add (permissionName);	// 허용된 권한만 넣는다
									
									if( permissionName == "publish_actions" ) _hasPublishPermission = true;	// 이 권한은 바로 체크
								}
							}
						}
					}
					
					if( haveToShare == true )
					{
						if( _hasPublishPermission == true ) ShareAfterCheckPermission(args, callback);
						else if( callback != null ) callback(false);
					}
				}
				else if( haveToShare == true && callback != null ) callback(false);
				
			});	// FB 서버에서 유저 권한을 받음
		}

		// Share기능 사용 시, 게시권한(publish_actions)을 체크하는 메서드
		private void CheckPublishPermission(bool haveToShare, SocialShareArgs arg = null, Action<bool> callback = null)
		{
			// When publish permission is already known, posting starts at once. Otherwise a
			// publish-permission login is shown. After that login the permissions are read again
			// with haveToShare=true, so the post happens only if publish_actions was really
			// granted.
			if( _hasPublishPermission == true )
			{
				ShareAfterCheckPermission(arg, callback);
				return;
			}
			
			List<string> permissions = new List<string>();
			
			permissions.Add("publish_actions");
			
			FB.LogInWithPublishPermissions(permissions, (result) => {
				if( result.Error != null )
				{
					// 처리하기
					GameServiceManager.instance.lastErrorMessage = result.Error;
					if( callback != null ) callback(false);
				}
				else if( !FB.IsLoggedIn )
				{
					// 처리하기
					GameServiceManager.instance.lastErrorMessage = "Facebook login cancelled for publish permission.";
					if( callback != null ) callback(false);
				}
				else
				{
					// 유니티 샘플코드에서 참조. 여러번 공유요청 시 권한획득한 AccessToken이 다를 수 있으므로 갱신
					Dictionary<string, object> resultData = result.ResultDictionary as Dictionary<string, object>;
					// The token from this login result replaces the cached one, because the
					// publish login can issue a different token.
					string token = resultData.GetString ("access_token");
					_accessToken = token;
					
					// The account must be loaded before sharing. If that load fails, the share is
					// reported as failed and no post is made.
					if( _LoadedAccount == false )
					{
						LoadAccount((bool isLoggedIn) => {
							if( isLoggedIn == true ) GetCurrentPermissions(true, arg, callback);
							else if( callback != null ) callback(false);
						});	// 공유 이전이지만 게시권한 획득 후 서버에서 계정관련해서 인증절차 요청
					}
					else
					{
						GetCurrentPermissions(true, arg, callback);		
					}
				}
			});
		}

		// 미리 인증을 수행하는 메서드
		public void AutoLogin(ILocalUser unused, bool forceLogin, Action<bool> callback)
		{
			// Unlike Authenticate, an existing session also runs LoadAccount, so the callback
			// reports whether the profile loaded. With no session and forceLogin false it answers
			// false without showing a login dialog.
			if( unused != null && unused.authenticated == true )
			{
				// 어차피 FB인증은 자동 로그인에서 마쳤다!
				GetCurrentPermissions(false);
				_accessToken = global::Facebook.Unity.AccessToken.CurrentAccessToken.TokenString;
				LoadAccount(callback);
			}
			else
			{
				if (forceLogin == true) Authenticate(unused, callback);
				else if( callback != null ) callback(false);
			}
		}
		
		/// <summary>
		/// State is cleared before FB.LogOut, and the callback always gets true synchronously.
		/// </summary>
		public void Logout(Action<bool> callback)
		{
			ClearVariables();
			FB.LogOut();
			
			GameServiceManager.instance.lastErrorMessage = string.Empty;
			
			if( callback != null ) callback(true);
		}

		// 사용자에 대한 인증을 시도하는 메서드로서 성공 시 서버에서 캐릭터 등록 절차가 세팅됨
		private void LoadAccount (Action<bool> callback)
		{
			// Cached accounts succeed immediately and clear the error text.
			if( _LoadedAccount == true )
			{
				GameServiceManager.instance.lastErrorMessage = string.Empty;
				if( callback != null ) callback(true);
				return;
			}
			
			// Any non-null result dictionary counts as success, even one without an id. userName
			// prefers first_name over name; for example {"id":"123","name":"A B"} gives userID
			// "123" and userName "A B".
			FB.API ("/me?locale=en_US",HttpMethod.GET, (result) => {			
				GameServiceManager.instance.lastErrorMessage = result.Error;
				if( result.Error != null )
				{
					// 처리하기
					if( callback != null ) callback(false);
				}
				else
				{
					bool isLoggedIn = false;
					
					Dictionary<string,object> resultData = result.ResultDictionary as Dictionary<string, object>;
					if( resultData != null )
					{							
						if( resultData.ContainsKey("id") ) userID = resultData.GetString("id");
						if( resultData.ContainsKey("first_name") ) userName = resultData.GetString("first_name");
						else if( resultData.ContainsKey("name") ) userName = resultData.GetString ("name");	// locale parameter contain first name
						
						_LoadedAccount = isLoggedIn = true;
					}
					
					if( isLoggedIn == false ) GameServiceManager.instance.lastErrorMessage = "Cannot parse facebook account data.";
					
					if( callback != null ) callback(isLoggedIn);
				}
			});
		}

		// 현재 서비스 진입 유저와 친구인 사람들의 UID를 불러옴(받아온 fb uid리스트를 이용해 heroname등을 읽어와야함)
		public void LoadFriends(ILocalUser unused, Action<bool> callback)
		{
			// Asks for up to 10000 friends in one request and does not follow paging. Parsing is
			// handed to a coroutine started on GameServiceManager.instance.
			FB.API ("/me/friends?limit=10000&locale=en_US", HttpMethod.GET, (result) =>
			{
				if( result.Error != null )
				{
					// 처리하기
					GameServiceManager.instance.lastErrorMessage = result.Error;
					if( callback != null ) callback(false);
				}
				else
				{
					Dictionary<string,object> friendsData = result.ResultDictionary as Dictionary<string, object>;
					GameServiceManager.instance.StartCoroutine(LoadFriendsCoroutine(friendsData, false, callback));
				}
			});
		}

		// 프로필 데이터 처리 코루틴(유저의 Client에 필요한 프로필 데이터만 추림)
		private IEnumerator LoadFriendsCoroutine(Dictionary<string, object> friendsData, bool bInvitableFriends, Action<bool> callback)
		{
			// Yields one frame first and again after each friend, so a list of N friends takes N+1
			// frames to parse. Because the target dictionary is cleared first, the friends
			// properties show a partial list until the loop ends.
			yield return 0;	// wait one frame time
			
			if( friendsData != null )
			{
				// If the dictionary has no "data" key, neither branch below runs and the callback
				// is not invoked.
				if( friendsData.ContainsKey("data") )
				{
					List<object> friendList = friendsData.GetObject ("data") as List<object>;
					
					if( bInvitableFriends == true ) _invitableFriendsDic.Clear();
					else _friendsDic.Clear();
					
					for (int i = 0; i < friendList.Count; ++i)
					{
						Dictionary<string, object> oneFriend = friendList[i] as Dictionary<string, object>;
						string fName = oneFriend.GetString ("name");
						string fId = oneFriend.GetString ("id");
						FacebookUserProfile profile = new FacebookUserProfile(fId, fName);
						
						if( bInvitableFriends == true )
						{
							// Facebook Account 정보가 없는(등록안한) 친구들은 사진URL이 존재하지 않을 수 있음
							Dictionary<string, object> picData = oneFriend.GetObject ("picture") as Dictionary<string, object>;
							// Invitable entries take the picture URL from picture.data.url when
							// present. Otherwise imageUrl keeps whatever FacebookUserProfile gives
							// it.
							if( picData != null )
							{
								Dictionary<string, object> inData = picData.GetObject ("data") as Dictionary<string, object>;
								if( inData != null )
								{
									string picUrl = inData.GetString ("url");
									profile.imageUrl = picUrl;
								}
							}

							_invitableFriendsDic.Add(fId, profile);
						}
						else
						{
							// 일단 Key에 제대로 된 fId가 들어있고 imageUrl정보만 불완전한데, 다음과 비슷한 URL을 통해 얻으면 됨							
							string picUrl = string.Format("https://graph.facebook.com/{0}/picture?fields=picture&type=small", fId);
							// Friend picture URLs are not read from the response; they are built
							// from the friend's id using the Graph picture endpoint.
							profile.imageUrl = picUrl;

							_friendsDic.Add(fId, profile);
						}

						yield return 0;	// wait one frame time

					}	// end of for statement

					// Only invitable loads store cursors, and only keys that are present
					// overwrite. A page without "before" keeps the previous before-cursor.
					if( bInvitableFriends == true && friendsData.ContainsKey("paging") )
					{
						// 페이징 데이터
						Dictionary<string,object> pagingData = friendsData.GetObject("paging") as Dictionary<string,object>;
						Dictionary<string,object> cursorsData = pagingData.GetObject("cursors") as Dictionary<string,object>;
						if( cursorsData.ContainsKey("after") ) pagingInviteCursorAfter = cursorsData.GetString("after");
						if( cursorsData.ContainsKey("before") ) pagingInviteCursorBefore = cursorsData.GetString("before");
					}

					GameServiceManager.instance.lastErrorMessage = string.Empty;
					if( callback != null ) callback(true);
				}
			}
			else
			{
				// 처리하기
				GameServiceManager.instance.lastErrorMessage = "Facebook friends data parsing error.";
				if( callback != null ) callback(false);
			}			
		}


		// 현재 서비스 진입 유저가 친구를 초대가능한 사람들의 UID를 불러옴(받아온 fb uid리스트를 이용해 heroname등을 읽어와야함)
		public void LoadInvitableFriends(Action<bool> callback, int limitCount, 
		                                 GameServiceManager.PagingCursor cursor = GameServiceManager.PagingCursor.FIRST)
		{
			// Builds the request path. For example, limitCount 25 with NEXT and a stored
			// after-cursor X gives "/me/invitable_friends?limit=25&locale=en_US&after=X". If no
			// cursor is stored, NEXT or PREVIOUS fetches the first page again.
			StringBuilder sb = new StringBuilder();
			sb.Append("/me/invitable_friends?limit=");
			sb.Append(limitCount);
			sb.Append("&locale=en_US");

			switch(cursor)
			{
			case GameServiceManager.PagingCursor.NEXT:
				if( string.IsNullOrEmpty(pagingInviteCursorAfter) == false ) { sb.Append("&after="); sb.Append(pagingInviteCursorAfter); }
				break;

			case GameServiceManager.PagingCursor.PREVIOUS:
				if( string.IsNullOrEmpty(pagingInviteCursorBefore) == false ) { sb.Append("&before="); sb.Append(pagingInviteCursorBefore); }
				break;

			default:
				break;
			}

			string apiStr = sb.ToString();
			FB.API (apiStr, HttpMethod.GET, (result) =>
			{
				if( result.Error != null )
				{
					// 처리하기
					GameServiceManager.instance.lastErrorMessage = result.Error;
					if( callback != null ) callback(false);
				}
				else
				{
					Dictionary<string,object> friendsData = result.ResultDictionary as Dictionary<string, object>;
					
                    GameServiceManager.instance.StartCoroutine(LoadFriendsCoroutine(friendsData, true, callback));
				}
			});
		}

		// Share 구현
		public void Share(SocialShareArgs arg, Action<bool> callback)
		{
			// Share always goes through the publish-permission check, so the first share may show
			// a login dialog.
			CheckPublishPermission(true, arg, callback);
		}

		// AppRequest 구현
		public void AppRequest(string message, Action<bool> callback, string[] toID = null, string title = null)
		{
			// Passes only the message, recipient ids and title; the other AppRequest options are
			// left null or empty.
			FB.AppRequest(message, toID, null, null, null, String.Empty, title, (result) => {
				
				GameServiceManager.instance.lastErrorMessage = result.Error;
				
				if( result.Error != null )
				{
					if( callback != null ) callback(false);
				}
				else
				{
					// A null error does not mean the request was sent. A cancelled dialog is
					// detected from the raw JSON, and the callback gets the inverse.
					bool isCancel = this.isCancelled(result.RawResult);
					
					if( callback != null ) callback(!isCancel);	// isCancel가 _false_면 AppRequest 성공
				}
			});
		}
		
		// 게시권한이 확보된 상태에서 실제 Share 구현
		private void ShareAfterCheckPermission(SocialShareArgs arg, Action<bool> callback)
		{
			// A null arg reaches no branch, so the callback is not invoked. Without pictureSrc a
			// link post goes to /me/feed; with it the bytes are uploaded to /me/photos along with
			// only the message.
			if( arg != null )
			{
				if( arg.pictureSrc == null )
				{
					// 이미지가 없을 때
					WWWForm w = new WWWForm();
					
					w.AddField("message", arg.message);
					w.AddField("link", arg.linkUrl);
					w.AddField("picture",arg.pictureUrl);
					w.AddField("name",arg.title);
					w.AddField("caption",arg.caption);
					w.AddField("description",arg.description);
					
					FB.API("/me/feed", HttpMethod.POST, (result) => {
						GameServiceManager.instance.lastErrorMessage = result.Error;
						if( result.Error == null )
						{
							if( callback != null ) callback(true);
						}
						else
						{
							if( callback != null ) callback(false);
						}
					}, w);
				}
				else
				{
					// 이미지가 있을 때
					WWWForm w = new WWWForm();

					w.AddBinaryData("image", arg.pictureSrc);
					w.AddField("message", arg.message);

					FB.API ("/me/photos", HttpMethod.POST, (result) => {
						GameServiceManager.instance.lastErrorMessage = result.Error;
						
						if( result.Error == null )
						{
							if( callback != null ) callback(true);
						}
						else
						{
							if( callback != null ) callback(false);
						}
					}, w);
				}
			}
		}

		// SNS 결재 구현
		public void Pay(string productId, string requestId, Action<bool, string> callback)
		{
			// An empty or null product id is rejected synchronously without calling the SDK.
			if( String.IsNullOrEmpty(productId) == true )
			{
				if( callback != null ) callback(false, "Invaild product id!");
				return;
			}
			
			// On success the callback receives the raw result text; on failure it receives the
			// error text.
			FacebookDelegate<IPayResult> OnGetPayResult = delegate(IPayResult result) {
				GameServiceManager.instance.lastErrorMessage = result.Error;
				
				if( result.Error == null )
				{
					if( callback != null ) callback(true, result.RawResult);
				}
				else
				{
					if( callback != null ) callback(false, result.Error);
				}
			};
			
			//소모성 인앱결재를 진행한다!
			string productID = productId;
			// Always buys quantity 1 with the "purchaseitem" action, forwarding requestId.
			FB.Canvas.Pay (productID, "purchaseitem", 1, null, null, requestId, null, null, OnGetPayResult);
		}

		// 페메 로그인 시의 callback 메서드
		private void LoginCallback(ILoginResult result, Action<bool> callback)
		{
			// On success the token is cached, permissions refresh in the background, and the
			// callback receives LoadAccount's result. A null error with no session is treated as a
			// user cancel and given its own message.
			GameServiceManager.instance.lastErrorMessage = result.Error;

			if (result.Error == null && FB.IsLoggedIn == true)
			{
				// 로그인 성공 시
				_accessToken = global::Facebook.Unity.AccessToken.CurrentAccessToken.TokenString;
				GetCurrentPermissions(false);
				
				_LoadedAccount = false;
				LoadAccount (callback);
			}
			else
			{
				if (result.Error != null)
				{
					if( callback != null ) callback(false);
				}
				else if (FB.IsLoggedIn == false)
				{
					// 로그인실패
					GameServiceManager.instance.lastErrorMessage = "Facebook login cancelled by user.";
					if( callback != null ) callback(false);
				}
			}

		}

		// 취소여부 확인
		private bool isCancelled(string resultText)
		{
			// Returns true only for "cancelled": true or error_code 4201, as in the examples
			// below. Empty text, non-object JSON or any other code gives false. Int32.Parse throws
			// if error_code is not numeric.
			if( string.IsNullOrEmpty(resultText) == true ) return false;
			
			Dictionary<string,object> resultJSON = Json.Deserialize(resultText) as Dictionary<string, object>;
			
			if( resultJSON == null ) return false;
			
			if( resultJSON.ContainsKey("cancelled") )
			{
				// {"cancelled":true}
				bool cancelled = resultJSON.GetBool("cancelled");
				return cancelled;
			}
			else if( resultJSON.ContainsKey("error_code") )
			{
				// {"error_code":"4201","error_message":"User canceled the appRequest."}
				int errorCode = Int32.Parse(resultJSON.GetString("error_code"));
				if( errorCode == 4201 ) return true;	// app request canceled
			}
			
			return false;
		}

		/* ISocialPlatform 인터페이스에서 쓰지 않는(사용하지 않기로 결정된) API */
		public void LoadUsers(string[] userIDs, Action<IUserProfile[]> callback)
		{
		}
		/// <summary>
		/// These ISocialPlatform members are no-ops: their callbacks are never invoked, the
		/// factories return null and GetLoading is always false.
		/// </summary>
		public void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
		}
		public void LoadAchievementDescriptions(Action<IAchievementDescription[]> callback)
		{
		}
		public void LoadAchievements(Action<IAchievement[]> callback)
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
		public void ReportScore(long score, string board, Action<bool> callback)
		{
		}
		public void LoadScores(ILeaderboard board, Action<bool> callback)
		{
		}
		public void LoadScores(string leaderboardID, Action<IScore[]> callback)
		{
		}
		public void ShowAchievementsUI()
		{
		}
		public void ShowLeaderboardUI()
		{
		}
		public bool GetLoading(ILeaderboard board)
		{
			return false;
		}
	}
}
