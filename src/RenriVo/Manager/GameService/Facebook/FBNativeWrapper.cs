/*
 * Wraps Facebook login, app invites and Graph API queries for Android builds, reporting every
 * outcome through a typed callback. Login and invites open a Facebook dialog in a native web view
 * through GoogleNative.ShowWebViewForFacebook, which calls back into this component by game object
 * name and method name; LoginSuccess stores the returned access token in a static field. The Graph
 * calls (Me, Permissions, the two friend loads and ShareToPhotos) run as coroutines that check
 * that token, build the URL with GetGraphApiUrl, wait on a WWW request and parse the JSON with
 * MiniJSON into BaseResult subclasses. On any other platform each dialog and Graph entry point
 * calls back at once with an error instead. ApiVersion goes into every URL, and AppID and
 * RedirectURLForDialog into the dialog URLs, so they need setting first.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;

using System;
using MiniJSON;
namespace RenriVo.Manager.GameService.Facebook {
	public class FBNativeWrapper : MonoBehaviour {
		/// <summary>
		/// Points at the most recently awakened component; OnDestroy clears it, so it is null once
		/// that object is gone.
		/// </summary>
		public static FBNativeWrapper instance;
		public string ApiVersion { get; set; }
		public string AppID { get; set; }
		public string RedirectURLForDialog { get; set; }
		public string LoginPermissions { get; set; }
		/// <summary>
		/// Shared by all instances and written only by LoginSuccess; an empty value means not
		/// logged in, which every Graph coroutine checks before sending a request.
		/// </summary>
		private static string _accessToken = string.Empty;
		public static string AccessToken { get { return _accessToken; } }
		public static bool IsLoggedIn { get { return !string.IsNullOrEmpty (_accessToken); } }
		private void Awake ()
		{
			instance = this;
		}
		private void OnDestroy ()
		{
			instance = null;
		}
		private string FB_GRAPH_API_BASE = "https://graph.facebook.com/";
		public string GetGraphApiUrl (string api)
		{
			// Only one leading slash is removed, so the version and path are joined by exactly one
			// slash.
			if (api.StartsWith ("/")) {
				api = api.Substring (1);
			}
			// Adds the token as a further query parameter when the path already has a query
			// string.
			string surfix = "?";
			if (api.Contains ("?")) {
				surfix = "&";
			}
			StringBuilder sb = new StringBuilder ();
			sb.Append (FB_GRAPH_API_BASE).Append (ApiVersion).Append ("/").Append (api);
			sb.Append (surfix).Append ("access_token=").Append (_accessToken);
			return sb.ToString ();
		}
		/// <summary>
		/// Reads the nested "error" object of a Graph response; keys it lacks keep the ErrorResult
		/// defaults of "", "" and -1. A null argument gives a null result.
		/// </summary>
		private ErrorResult ParseErrorResult (Dictionary<string, object> error)
		{
			if (error == null) {
				return null;
			}
			ErrorResult result = new ErrorResult ();
			Dictionary<string, object> data = error.GetObject ("error") as Dictionary<string, object>;
			if (data.ContainsKey ("message")) {
				result.Message = data.GetString ("message");
			}
			if (data.ContainsKey ("type")) {
				result.Type = data.GetString ("type");
			}
			if (data.ContainsKey ("code")) {
				result.Code = data.GetInt ("code");
			}
			return result;
		}



		public delegate void LoginCallback (LoginResult result);
		/// <summary>
		/// Holds only one pending login; a second ShowLogin before the first reply replaces the
		/// callback, so the earlier caller is never answered.
		/// </summary>
		private LoginCallback _loginCallback;
		
		public void ShowLogin (string permissions, LoginCallback callback)
		{
			if (Application.platform != RuntimePlatform.Android) {
				if (callback != null) {
					callback (new LoginResult (new ErrorResult ("You can't use this in Non-AndroidPlayer.")));
				}
				return;
			}
			_loginCallback = callback;

			StringBuilder sb = new StringBuilder ();
			sb.Append ("https://m.facebook.com/").Append (ApiVersion).Append ("/dialog/oauth?");

			// Each key and value is URL-escaped; response_type=token asks the dialog to return the
			// access token itself to the redirect URI.
			sb.Append (WWW.EscapeURL ("client_id", Encoding.UTF8)).Append ("=").Append (WWW.EscapeURL (AppID, Encoding.UTF8)).Append ("&");
			sb.Append (WWW.EscapeURL ("redirect_uri", Encoding.UTF8)).Append ("=").Append (WWW.EscapeURL (RedirectURLForDialog, Encoding.UTF8)).Append ("&");
			sb.Append (WWW.EscapeURL ("scope", Encoding.UTF8)).Append ("=").Append (WWW.EscapeURL (permissions, Encoding.UTF8)).Append ("&");
			sb.Append ("display=popup&response_type=token");
			// The game object name and the two method names tell the native view where to send the
			// result, so renaming LoginSuccess, LoginFail or the game object stops these replies
			// arriving.
			GoogleNative.ShowWebViewForFacebook (sb.ToString (), "Facebook Login", RedirectURLForDialog,
			                                     gameObject.name, "LoginSuccess", "LoginFail","FB_LOGIN");
		}
		/// <summary>
		/// The string received is the access token; it is stored before the callback runs so the
		/// callback can start Graph calls straight away.
		/// </summary>
		[Beebyte.Obfuscator.SkipRenameAttribute]
		public void LoginSuccess (string result)
		{
			_accessToken = result;
			if (_loginCallback != null) {
				_loginCallback (new LoginResult (result));
			}
		}
		/// <summary>
		/// Leaves any previously stored token in place.
		/// </summary>
		[Beebyte.Obfuscator.SkipRenameAttribute]
		public void LoginFail (string result)
		{
			if (_loginCallback != null) {
				_loginCallback (new LoginResult (new ErrorResult (result)));
			}
		}
		public delegate void AppRequestCallback (BaseResult result);
		private AppRequestCallback _appRequestCallback;
		public void ShowAppRequest (string title, string message, string[] toID, AppRequestCallback callback)
		{
			if (Application.platform != RuntimePlatform.Android) {
				if (callback != null) {
					callback (new BaseResult (new ErrorResult ("You can't use this in Non-AndroidPlayer.")));
				}
				return;
			}
			_appRequestCallback = callback;

			// Joins the recipient IDs with commas: each is prefixed with one and the first is then
			// removed, so {"1","2"} gives ",1,2" and then "1,2"; an empty array gives "".
			StringBuilder sbToID = new StringBuilder ();
			for (int i=0; i<toID.Length; i++) {
				sbToID.Append (",").Append (toID [i]);
			}
			if (sbToID.Length > 0) {
				sbToID = sbToID.Remove (0, 1);
			}

			StringBuilder sb = new StringBuilder ();
			sb.Append ("https://m.facebook.com/").Append (ApiVersion).Append ("/dialog/apprequests?");
			sb.Append (WWW.EscapeURL ("app_id", Encoding.UTF8)).Append ("=").Append (WWW.EscapeURL (AppID, Encoding.UTF8)).Append ("&");
			// Sends the token stored at that moment; the joined "to" list is escaped as a whole,
			// so its commas are encoded too.
			sb.Append (WWW.EscapeURL ("access_token", Encoding.UTF8)).Append ("=").Append (WWW.EscapeURL (AccessToken, Encoding.UTF8)).Append ("&");
			sb.Append (WWW.EscapeURL ("title", Encoding.UTF8)).Append ("=").Append (WWW.EscapeURL (title, Encoding.UTF8)).Append ("&");
			sb.Append (WWW.EscapeURL ("message", Encoding.UTF8)).Append ("=").Append (WWW.EscapeURL (message, Encoding.UTF8)).Append ("&");
			sb.Append (WWW.EscapeURL ("redirect_uri", Encoding.UTF8)).Append ("=").Append (WWW.EscapeURL (RedirectURLForDialog, Encoding.UTF8)).Append ("&");
			sb.Append (WWW.EscapeURL ("to", Encoding.UTF8)).Append ("=").Append (WWW.EscapeURL (sbToID.ToString (), Encoding.UTF8)).Append ("&");
			sb.Append ("display=popup");

			GoogleNative.ShowWebViewForFacebook (sb.ToString (), "Facebook Invites", RedirectURLForDialog,
			                                     gameObject.name, "InviteSuccess", "InviteFail","FB_INVITE");
		}
		/// <summary>
		/// The string from the native side is ignored; any success report has Success true and
		/// Error null.
		/// </summary>
		[Beebyte.Obfuscator.SkipRenameAttribute]
		public void InviteSuccess (string result)
		{
			if (_appRequestCallback != null) {
				_appRequestCallback (new BaseResult (true, "", "", -1));
			}
		}
		[Beebyte.Obfuscator.SkipRenameAttribute]
		public void InviteFail (string result)
		{
			if (_appRequestCallback != null) {
				_appRequestCallback (new BaseResult (new ErrorResult (result)));
			}
		}
		public delegate void MeCallback (MeResult result);
		public void Me (MeCallback callback)
		{
			if (Application.platform != RuntimePlatform.Android) {
				if (callback != null) {
					callback (new MeResult (new ErrorResult ("You can't use this in Non-AndroidPlayer.")));
				}
				return;
			}
			StartCoroutine (MeInternal (callback));
		}
		/// <summary>
		/// The first yield defers the token check and the callback to a later frame, so the
		/// callback never runs inside the Me call itself.
		/// </summary>
		private IEnumerator MeInternal (MeCallback callback)
		{
			yield return null;
			if (string.IsNullOrEmpty (_accessToken)) {
				if (callback != null) {
					callback (new MeResult (new ErrorResult ("You have to login first.")));
				}
				yield break;
			}
			string url = GetGraphApiUrl ("/me?locale=en_US");
			WWW www = new WWW (url);
			yield return www;

			string resultText = www.text;
			Dictionary<string, object> data = Json.Deserialize (resultText) as Dictionary<string, object>;
			if (data != null) {
				if (data.ContainsKey ("error")) {
					if (callback != null) {
						callback (new MeResult (ParseErrorResult (data)));
					}
				} else {
					string id = string.Empty;
					string name = string.Empty;
					if (data.ContainsKey ("id")) {
						id = data.GetString ("id");
					}
					// first_name is preferred over name; keys missing from the response leave Id
					// or Name as empty strings.
					if (data.ContainsKey ("first_name")) {
						name = data.GetString ("first_name");
					} else if (data.ContainsKey ("name")) {
						name = data.GetString ("name");
					}
					if (callback != null) {
						callback (new MeResult (id, name));
					}
				}
			} else {
				if (callback != null) {
					callback (new MeResult (new ErrorResult ("Deserialize failed..(FB Account)")));
				}
			}
		}
		
		public delegate void PermissionsCallback (PermissionsResult result);
		public void Permissions (PermissionsCallback callback)
		{
			if (Application.platform != RuntimePlatform.Android) {
				if (callback != null) {
					callback (new PermissionsResult (new ErrorResult ("You can't use this in Non-AndroidPlayer.")));
				}
				return;
			}
			StartCoroutine (PermissionsInternal (callback));
		}
		/// <summary>
		/// Only permissions whose status is "granted" are kept. Example: email granted and
		/// publish_actions declined gives permissions ["email"] with hasPublishPermission false.
		/// </summary>
		private IEnumerator PermissionsInternal (PermissionsCallback callback)
		{
			yield return null;
			if (string.IsNullOrEmpty (_accessToken)) {
				if (callback != null) {
					callback (new PermissionsResult (new ErrorResult ("You have to login first.")));
				}
				yield break;
			}
			string url = GetGraphApiUrl ("/me/permissions");
			WWW www = new WWW (url);
			yield return www;

			string resultText = www.text;
			Dictionary<string, object> data = Json.Deserialize (resultText) as Dictionary<string, object>;
			if (data != null) {
				if (data.ContainsKey ("error")) {
					if (callback != null) {
						callback (new PermissionsResult (ParseErrorResult (data)));
					}
				} else if (data.ContainsKey ("data")) {
					PermissionsResult result = new PermissionsResult ();
					List<object> list = data.GetObject ("data") as List<object>;
					for (int i=0; i<list.Count; i++) {
						Dictionary<string, object> item = list [i] as Dictionary<string, object>;
						string permission = item.GetString ("permission");
						string status = item.GetString ("status");
						if (status == "granted") {
							if (permission == "publish_actions") {
								result.hasPublishPermission = true;
							}
							result.permissions.Add (permission);
						}
					}
					if (callback != null) {
						callback (result);
					}
				} else {
					if (callback != null) {
						callback (new PermissionsResult (new ErrorResult ("FB Permissions : There is no data.")));
					}
				}
			} else {
				if (callback != null) {
					callback (new PermissionsResult (new ErrorResult ("FB Permissions : Deserialize failed.")));
				}
			}
		}
		

		public delegate void FriendsCallback (FriendsResult result);
		public void LoadGameFriends (FriendsCallback callback)
		{
			if (Application.platform != RuntimePlatform.Android) {
				if (callback != null) {
					callback (new FriendsResult (new ErrorResult ("You can't use this in Non-AndroidPlayer.")));
				}
				return;
			}
			StartCoroutine (LoadGameFriendsInternal (callback));
		}
		/// <summary>
		/// The whole parsed response, including any paging data, is handed to FriendsResult without
		/// further reading; limit=10000 asks for the list in one response.
		/// </summary>
		private IEnumerator LoadGameFriendsInternal (FriendsCallback callback)
		{
			yield return null;
			if (string.IsNullOrEmpty (_accessToken)) {
				if (callback != null) {
					callback (new FriendsResult (new ErrorResult ("You have to login first.")));
				}
				yield break;
			}
			string url = GetGraphApiUrl ("/me/friends?limit=10000&locale=en_US");
			WWW www = new WWW (url);
			yield return www;

			string resultText = www.text;
			Dictionary<string, object> data = Json.Deserialize (resultText) as Dictionary<string, object>;
			if (data != null) {
				if (data.ContainsKey ("error")) {
					if (callback != null) {
						callback (new FriendsResult (ParseErrorResult (data)));
					}
				} else {
					if (callback != null) {
						callback (new FriendsResult (data));
					}
				}
			}
		}
		/// <summary>
		/// The caller supplies the Graph path, optionally with its own query; GetGraphApiUrl adds
		/// the version, base URL and token.
		/// </summary>
		public void LoadInvitableFriends (string api, FriendsCallback callback)
		{
			if (Application.platform != RuntimePlatform.Android) {
				if (callback != null) {
					callback (new FriendsResult (new ErrorResult ("You can't use this in Non-AndroidPlayer.")));
				}
				return;
			}
			StartCoroutine (LoadInvitableFriendsInternal (api, callback));
		}
		private IEnumerator LoadInvitableFriendsInternal (string api, FriendsCallback callback)
		{
			yield return null;
			if (string.IsNullOrEmpty (_accessToken)) {
				if (callback != null) {
					callback (new FriendsResult (new ErrorResult ("You have to login first.")));
				}
				yield break;
			}
			string url = GetGraphApiUrl (api);
			WWW www = new WWW (url);
			yield return www;

			string resultText = www.text;
			Dictionary<string, object> data = Json.Deserialize (resultText) as Dictionary<string, object>;
			if (data != null) {
				if (data.ContainsKey ("error")) {
					if (callback != null) {
						callback (new FriendsResult (ParseErrorResult (data)));
					}
				} else {
					if (callback != null) {
						callback (new FriendsResult (data));
					}
				}
			}
		}

		public delegate void BaseCallback (BaseResult result);
		public void ShareToPhotos (string message, byte[] image, BaseCallback callback)
		{
			if (Application.platform != RuntimePlatform.Android) {
				if (callback != null) {
					callback (new BaseResult (new ErrorResult ("You can't use this in Non-AndroidPlayer.")));
				}
				return;
			}
			StartCoroutine (ShareToPhotosInternal (message, image, callback));
		}
		/// <summary>
		/// Posts a multipart form with the image bytes and the message; any parsed JSON reply
		/// without an "error" key counts as success.
		/// </summary>
		private IEnumerator ShareToPhotosInternal (string message, byte[] image, BaseCallback callback)
		{
			yield return null;
			if (string.IsNullOrEmpty (_accessToken)) {
				if (callback != null) {
					callback (new BaseResult (new ErrorResult ("You have to login first.")));
				}
				yield break;
			}
			string url = GetGraphApiUrl ("/me/photos");
			WWWForm form = new WWWForm ();
			form.AddBinaryData ("image", image);
			form.AddField ("message", message);
			WWW www = new WWW (url, form);
			yield return www;

			string resultText = www.text;
			Dictionary<string, object> data = Json.Deserialize (resultText) as Dictionary<string, object>;
			if (data != null) {   
				if (data.ContainsKey ("error")) {
					if (callback != null) {
						callback (new BaseResult (ParseErrorResult (data)));
					}
				} else {
					if (callback != null) {
						callback (new BaseResult (true, "", "", -1));
					}
				}
			}
		}

	}
	/// <summary>
	/// Error is null exactly when Success is true for the two typed constructors; the parameterless
	/// one leaves Success false and Error null.
	/// </summary>
	public class BaseResult
	{
		public bool Success;
		public ErrorResult Error;


		public BaseResult ()
		{
		}

		/// <summary>
		/// A false success_ builds an ErrorResult from the remaining arguments, so callers can
		/// report a failure without building one themselves.
		/// </summary>
		public BaseResult (bool success_, string message_ = "", string type_ = "", int code_ = -1)
		{
			Success = success_;
			if (Success) {
				Error = null;
			} else {
				Error = new ErrorResult (message_, type_, code_);
			}
		}
		public BaseResult (ErrorResult error_)
		{
			Success = false;
			Error = error_;
		}
		
	}
	public class ErrorResult
	{
		public string Message;
		public string Type;
		public int Code;
		public ErrorResult (string message_ = "", string type_ = "", int code_ = -1)
		{
			Message = message_;
			Type = type_;
			Code = code_;
		}
	}
	
	/// <summary>
	/// Every subclass below has a success constructor that sets the payload and an error
	/// constructor that leaves it at its default.
	/// </summary>
	public class LoginResult : BaseResult
	{
		public string AccessToken;
		public LoginResult (string accessToken) : base (true)
		{
			AccessToken = accessToken;
		}
		public LoginResult (ErrorResult error) : base (error)
		{
		}
	}
	
	public class MeResult : BaseResult
	{
		public string Id;
		public string Name;
		public MeResult (string id, string name) : base (true)
		{
			Id = id;
			Name = name;
		}
		public MeResult (ErrorResult error) : base (error)
		{
		}
	}

	public class PermissionsResult : BaseResult
	{
		/// <summary>
		/// Stays null when the error constructor is used, so readers must check Success first.
		/// </summary>
		public List<string> permissions;
		public bool hasPublishPermission;
		public PermissionsResult () : base (true)
		{
			permissions = new List<string> ();
			hasPublishPermission = false;
		}
		public PermissionsResult (ErrorResult error) : base (error)
		{
		}
	}
	
	public class FriendsResult : BaseResult
	{
		/// <summary>
		/// Raw dictionary from MiniJSON for the Graph friends response.
		/// </summary>
		public IDictionary<string, object> resultDic;
		public FriendsResult (IDictionary<string, object> dic) : base (true)
		{
			resultDic = dic;
		}
		public FriendsResult (ErrorResult error) : base (error)
		{
		}
	}

}
