/*
 * Bridges game code to native Android and iOS plugins: Google Play billing, the push token,
 * screenshots saved to the gallery or photo album, device information, web views and Android local
 * notifications. Awake publishes the static instance, initializes billing and the push token,
 * subscribes to the static plugin events and spawns the crash-report object; OnDestroy undoes the
 * subscriptions and clears the instance. Billing and screenshot requests store a single callback
 * in a field, and the plugin event handlers invoke that callback later. Because of this, only the
 * latest request's callback fires. Most methods switch on Application.platform and do nothing on
 * platforms they do not list.
 */
using System.Linq;
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using Prime31;
using System;
using Beebyte.Obfuscator;
using RenriVo.GUI;
using RenriVo.AssistantSystem.J;

namespace RenriVo.Controller
{
	/// <summary>
	/// Meant to exist once per scene; a second instance's Awake overwrites the static instance and
	/// subscribes its own handlers as well.
	/// </summary>
	public class UnityPluginManager : MonoBehaviour
	{
		/// <summary>
		/// Arguments for ShowAgreementWebView; gameObject and the two callback fields are names
		/// handed to the native call as plain strings.
		/// </summary>
		public struct AgreementWebViewParam
		{
			public string url;
			public string title;
			public string gameObject;
			public string callbackAgreeFunction;
			public string callbackDisagreeFunction;

			public string agreeText;
			public string disagreeText;
		}

		// The value is the count handed to GetNotificationData: at most one stored push entry is read.
		public enum NotificationType
		{
			PUSH = 1,
		}

		#region Constant
		/// <summary>
		/// Passed to GoogleNative.GetGCMRegistrationId in Init to obtain pushToken.
		/// </summary>
		private const string androidAppId = "YOUR_GCM_SENDER_ID";

		/// <summary>
		/// Given to GoogleIAB.init in Init, which Awake runs before any purchase or inventory call
		/// can be made.
		/// </summary>
		const string IN_APP_BILLING_PUBLIC_KEY = "YOUR_GOOGLE_PLAY_LICENSE_PUBLIC_KEY";
		#endregion

		#region Singleton instance
		public static UnityPluginManager instance;
		#endregion

		#region Property
		/// <summary>
		/// Assigned once in Init from the native registration call and not refreshed afterwards.
		/// </summary>
		public string pushToken { get; private set; }
		/// <summary>
		/// Null until GetAdvertisingID resolves; it then holds the id, or an empty string on
		/// failure; in the editor nothing assigns it.
		/// </summary>
		public string AdvertisingID { get; private set; }
		public Texture2D screenshotTexture
		{
			get { return _screenshotTexture; }
		}
		#endregion

		#region GameObject
		public GameObject hockeyAppCrashReportForAndroid;
		public GameObject hockeyAppCrashReportForIOS;
		#endregion

		#region private Field
		/// <summary>
		/// Callback for the pending inventory query; each GetInventory call replaces it, and both
		/// inventory events call it with the stored error flag and inner action.
		/// </summary>
		private DelegateCallbackDic<bool, string, Action> _callbackInventroy = null;
		private Action _innerCallbackInventory = null;
		private bool _showInventoryError = false;
		/// <summary>
		/// Set by Purchase and called by the purchase success and failure events; a second Purchase
		/// before the first finishes redirects the result of both to the newer callback.
		/// </summary>
		protected DelegateCallbackDic<bool, string> _callbackPurchase = null;
		private Action _callbackPurchaseRestore = null;

		/// <summary>
		/// PNG bytes of the most recent capture, returned by GetScreenshotByte; null before the
		/// first capture.
		/// </summary>
		private byte[] screenshotBytes;
		public GooglePurchase currentPurchaseData;
		/// <summary>
		/// Replaced wholesale by a successful inventory query; Consume removes from its front and
		/// ConsumeAll empties it.
		/// </summary>
		public List<GooglePurchase> purchaseDataList;
		public List<GoogleSkuInfo> skuList;

		private Action _completeTakeScreenshotCallbackFunction = null;
		/// <summary>
		/// Chosen by TakeScreenshot, written by saveScreenshot and deleted by the photo-album
		/// success event, so all three share one capture at a time.
		/// </summary>
		private string _screenshotFilePath = string.Empty;
		private Texture2D _screenshotTexture = null;
		#endregion

		#region Monobehaviour
		/// <summary>
		/// The static instance is set first so code run from Init or the plugins can already reach
		/// it; events are registered before any plugin result can arrive.
		/// </summary>
		private void Awake()
		{
			instance = this;

			Init();
			RegistEventPlugin();
			InitHockeyAppCrashReport();
		}

		/// <summary>
		/// Fetched in Start rather than Awake, so the Android reply can be routed back to this
		/// object by its gameObject name.
		/// </summary>
		private void Start()
		{
			GetAdvertisingID();
		}

		/// <summary>
		/// The plugin events are static; without unsubscribing, they would keep calling handlers on
		/// this destroyed component.
		/// </summary>
		private void OnDestroy()
		{
			UnregistEventPlugin();
			instance = null;
		}
		#endregion

		#region initialize
		/// <summary>
		/// Must stay a mirror of UnregistEventPlugin; a handler added here but not removed there
		/// stays attached after this object is destroyed.
		/// </summary>
		private void RegistEventPlugin()
		{
			// Listen to all events
			GoogleIABManager.billingSupportedEvent += billingSupportedEvent;
			GoogleIABManager.billingNotSupportedEvent += billingNotSupportedEvent;
			GoogleIABManager.queryInventorySucceededEvent += queryInventorySucceededEvent;
			GoogleIABManager.queryInventoryFailedEvent += queryInventoryFailedEvent;
			GoogleIABManager.purchaseCompleteAwaitingVerificationEvent += purchaseCompleteAwaitingVerificationEvent;
			GoogleIABManager.purchaseSucceededEvent += purchaseSucceededEvent;
			GoogleIABManager.purchaseFailedEvent += purchaseFailedEvent;
			GoogleIABManager.consumePurchaseSucceededEvent += consumePurchaseSucceededEvent;
			GoogleIABManager.consumePurchaseFailedEvent += consumePurchaseFailedEvent;
			EtceteraAndroidManager.alertButtonClickedEvent += AlertButtonClickedEvent;
			EtceteraAndroidManager.alertCancelledEvent += AlertCancelledEvent;
			EtceteraAndroidManager.promptFinishedWithTextEvent += PromptFinishedWithTextEvent;
			EtceteraAndroidManager.promptCancelledEvent += PromptCancelledEvent;
			EtceteraAndroidManager.twoFieldPromptFinishedWithTextEvent += TwoFieldPromptFinishedWithTextEvent;
			EtceteraAndroidManager.twoFieldPromptCancelledEvent += TwoFieldPromptCancelledEvent;
			EtceteraAndroidManager.webViewCancelledEvent += WebViewCancelledEvent;
			EtceteraAndroidManager.inlineWebViewJSCallbackEvent += InlineWebViewJSCallbackEvent;
			EtceteraAndroidManager.albumChooserCancelledEvent += AlbumChooserCancelledEvent;
			EtceteraAndroidManager.albumChooserSucceededEvent += AlbumChooserSucceededEvent;
			EtceteraAndroidManager.photoChooserCancelledEvent += PhotoChooserCancelledEvent;
			EtceteraAndroidManager.photoChooserSucceededEvent += PhotoChooserSucceededEvent;
			EtceteraAndroidManager.videoRecordingCancelledEvent += VideoRecordingCancelledEvent;
			EtceteraAndroidManager.videoRecordingSucceededEvent += VideoRecordingSucceededEvent;
			EtceteraAndroidManager.ttsInitializedEvent += TtsInitializedEvent;
			EtceteraAndroidManager.ttsFailedToInitializeEvent += TtsFailedToInitializeEvent;
			EtceteraAndroidManager.askForReviewDontAskAgainEvent += AskForReviewDontAskAgainEvent;
			EtceteraAndroidManager.askForReviewRemindMeLaterEvent += AskForReviewRemindMeLaterEvent;
			EtceteraAndroidManager.askForReviewWillOpenMarketEvent += AskForReviewWillOpenMarketEvent;
			EtceteraAndroidManager.notificationReceivedEvent += NotificationReceivedEvent;
			EtceteraManager.saveImageToPhotoAlbumSucceededEvent += saveImageToPhotoAlbumSucceededEvent;
			EtceteraManager.saveImageToPhotoAlbumFailedEvent += saveImageToPhotoAlbumFailedEvent;
		}

		private void UnregistEventPlugin()
		{
			// Remove all event handlers
			GoogleIABManager.billingSupportedEvent -= billingSupportedEvent;
			GoogleIABManager.billingNotSupportedEvent -= billingNotSupportedEvent;
			GoogleIABManager.queryInventorySucceededEvent -= queryInventorySucceededEvent;
			GoogleIABManager.queryInventoryFailedEvent -= queryInventoryFailedEvent;
			GoogleIABManager.purchaseCompleteAwaitingVerificationEvent -= purchaseCompleteAwaitingVerificationEvent;
			GoogleIABManager.purchaseSucceededEvent -= purchaseSucceededEvent;
			GoogleIABManager.purchaseFailedEvent -= purchaseFailedEvent;
			GoogleIABManager.consumePurchaseSucceededEvent -= consumePurchaseSucceededEvent;
			GoogleIABManager.consumePurchaseFailedEvent -= consumePurchaseFailedEvent;
			EtceteraAndroidManager.alertButtonClickedEvent -= AlertButtonClickedEvent;
			EtceteraAndroidManager.alertCancelledEvent -= AlertCancelledEvent;
			EtceteraAndroidManager.promptFinishedWithTextEvent -= PromptFinishedWithTextEvent;
			EtceteraAndroidManager.promptCancelledEvent -= PromptCancelledEvent;
			EtceteraAndroidManager.twoFieldPromptFinishedWithTextEvent -= TwoFieldPromptFinishedWithTextEvent;
			EtceteraAndroidManager.twoFieldPromptCancelledEvent -= TwoFieldPromptCancelledEvent;
			EtceteraAndroidManager.webViewCancelledEvent -= WebViewCancelledEvent;
			EtceteraAndroidManager.inlineWebViewJSCallbackEvent -= InlineWebViewJSCallbackEvent;
			EtceteraAndroidManager.albumChooserCancelledEvent -= AlbumChooserCancelledEvent;
			EtceteraAndroidManager.albumChooserSucceededEvent -= AlbumChooserSucceededEvent;
			EtceteraAndroidManager.photoChooserCancelledEvent -= PhotoChooserCancelledEvent;
			EtceteraAndroidManager.photoChooserSucceededEvent -= PhotoChooserSucceededEvent;
			EtceteraAndroidManager.videoRecordingCancelledEvent -= VideoRecordingCancelledEvent;
			EtceteraAndroidManager.videoRecordingSucceededEvent -= VideoRecordingSucceededEvent;
			EtceteraAndroidManager.ttsInitializedEvent -= TtsInitializedEvent;
			EtceteraAndroidManager.ttsFailedToInitializeEvent -= TtsFailedToInitializeEvent;
			EtceteraAndroidManager.askForReviewDontAskAgainEvent -= AskForReviewDontAskAgainEvent;
			EtceteraAndroidManager.askForReviewRemindMeLaterEvent -= AskForReviewRemindMeLaterEvent;
			EtceteraAndroidManager.askForReviewWillOpenMarketEvent -= AskForReviewWillOpenMarketEvent;
			EtceteraAndroidManager.notificationReceivedEvent -= NotificationReceivedEvent;
			EtceteraManager.saveImageToPhotoAlbumSucceededEvent -= saveImageToPhotoAlbumSucceededEvent;
			EtceteraManager.saveImageToPhotoAlbumFailedEvent -= saveImageToPhotoAlbumFailedEvent;
		}

		public void Init()
		{
			bool outAppSendBackgroundPush = false;

			// Set your public key from the Google Developer Portal.
			GoogleIAB.init(IN_APP_BILLING_PUBLIC_KEY, outAppSendBackgroundPush);

			// GCM Id 获取
			pushToken = GoogleNative.GetGCMRegistrationId(androidAppId);
		}

		public void RequestChannelURI()
		{

		}
		#endregion

		#region Smart Bulletin
		public void ClearAllLiveTile()
		{

		}

		public void UpdateLiveTileForTrophy(int trophyScore)
		{

		}

		public void UpdateLiveTileFreeBuilder(int freeBuilder)
		{

		}
		#endregion

		#region In-App Billing(Google Play)

		/// <summary>
		/// Only Android starts a purchase; on the other listed platforms the callback is stored but
		/// nothing ever calls it.
		/// </summary>
		public void Purchase(string sku, string developerPayload, DelegateCallbackDic<bool, string> callBackPurchase)
		{
			_callbackPurchase = callBackPurchase;

			switch (Application.platform)
			{
				case RuntimePlatform.Android:

					{
						NguiController.instance.skipHideProgressDialog = true;
						GoogleIAB.purchaseProduct(sku, developerPayload);
						break;
					}
				case RuntimePlatform.IPhonePlayer:
					{
						break;
					}
				case RuntimePlatform.WSAPlayerX86:
				case RuntimePlatform.WSAPlayerX64:
				case RuntimePlatform.WSAPlayerARM:
					{
						break;
					}
			}
		}

		/// <summary>
		/// Results come back asynchronously through queryInventorySucceededEvent or
		/// queryInventoryFailedEvent, which pass the stored flag and inner action back to the
		/// callback.
		/// </summary>
		public void GetInventory(string[] skus, DelegateCallbackDic<bool, string, Action> callBackInventroy, bool showError, Action innerCallbackInventory)
		{
			_callbackInventroy = callBackInventroy;
			_innerCallbackInventory = innerCallbackInventory;
			_showInventoryError = showError;

			switch (Application.platform)
			{
				case RuntimePlatform.WindowsEditor:
				case RuntimePlatform.OSXEditor:
					{
						// Editors report success immediately with a null error, so callers
						// continue without billing; purchaseDataList and skuList are left
						// untouched.
						if (_callbackInventroy != null)
							_callbackInventroy(_showInventoryError, null, _innerCallbackInventory);
						break;
					}
				case RuntimePlatform.Android:
					{
						GoogleIAB.queryInventory(skus);
						break;
					}
				case RuntimePlatform.IPhonePlayer:
					{
						break;
					}
				case RuntimePlatform.WSAPlayerX86:
				case RuntimePlatform.WSAPlayerX64:
				case RuntimePlatform.WSAPlayerARM:
					{
						break;
					}
			}
		}

		public void RegistPurchaseRestoreCallback(Action callBackPurchaseRestore)
		{
			_callbackPurchaseRestore = callBackPurchaseRestore;
		}

		/// <summary>
		/// Consumes every purchase from the last inventory query in one request; the list must have
		/// been filled by a successful query first.
		/// </summary>
		public void ConsumeAll()
		{
			if (0 < purchaseDataList.Count)
			{
				var skus = new string[purchaseDataList.Count];
				for (int i = 0; i < purchaseDataList.Count; i++)
				{
					skus[i] = purchaseDataList[i].productId;
				}


				switch (Application.platform)
				{
					case RuntimePlatform.Android:
						{
							GoogleIAB.consumeProducts(skus);
							break;
						}
				}
				// Cleared on every platform, so outside Android the entries are dropped without
				// any consume request being sent.
				purchaseDataList.Clear();
			}
		}


		/// <summary>
		/// With no productId, the oldest entry in purchaseDataList is consumed and removed; with an
		/// explicit id, the list is left as it is.
		/// </summary>
		public void Consume(Action callBackFunction, string productId = "")
		{
			switch (Application.platform)
			{
				case RuntimePlatform.Android:
					{

						if (string.IsNullOrEmpty(productId))
						{
							GooglePurchase temp = purchaseDataList.Count > 0 ? purchaseDataList[0] : null;
							if (temp != null)
							{
								GoogleIAB.consumeProduct(temp.productId);
								purchaseDataList.RemoveAt(0);
							}
						}
						else
						{
							GoogleIAB.consumeProduct(productId);
						}

						break;
					}
				case RuntimePlatform.IPhonePlayer:
					{
						break;
					}
				case RuntimePlatform.WSAPlayerX86:
				case RuntimePlatform.WSAPlayerX64:
				case RuntimePlatform.WSAPlayerARM:
					{
						break;
					}
			}

			// Runs right after the consume request is issued, on every platform, without waiting
			// for the consume result events.
			if (callBackFunction != null)
			{
				callBackFunction();
			}
		}



		#region InAppBillingEvent
		private void billingSupportedEvent()
		{
		}

		private void billingNotSupportedEvent(string error)
		{
		}

		/// <summary>
		/// The plugin's lists are stored as given, replacing any earlier results, before the
		/// caller's callback is told of success.
		/// </summary>
		private void queryInventorySucceededEvent(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus)
		{
			purchaseDataList = purchases;
			skuList = skus;

			if (_callbackInventroy != null)
				_callbackInventroy(_showInventoryError, null, _innerCallbackInventory);
		}

		private void queryInventoryFailedEvent(string error)
		{
			if (_callbackInventroy != null)
				_callbackInventroy(_showInventoryError, error, _innerCallbackInventory);
		}

		private void purchaseCompleteAwaitingVerificationEvent(string purchaseData, string signature)
		{
		}

		/// <summary>
		/// Stored so the success callback, which only receives true and an empty string, can read
		/// the purchase details from currentPurchaseData.
		/// </summary>
		private void purchaseSucceededEvent(GooglePurchase purchase)
		{
			currentPurchaseData = purchase;

			if (_callbackPurchase != null)
				_callbackPurchase(true, string.Empty);
		}

		private void purchaseFailedEvent(string error)
		{
			// Purchase failed event
			if (_callbackPurchase != null)
				_callbackPurchase(false, error);
		}

		private void consumePurchaseSucceededEvent(GooglePurchase purchase)
		{
		}

		private void consumePurchaseFailedEvent(string error)
		{
		}
		#endregion
		#endregion

		#region Etcetra Event
		#region EtceteraAndroidEvent
		private void AlertButtonClickedEvent(string positiveButton)
		{
		}
		private void AlertCancelledEvent()
		{
		}
		private void PromptFinishedWithTextEvent(string param)
		{
		}
		private void PromptCancelledEvent()
		{
		}
		private void TwoFieldPromptFinishedWithTextEvent(string text1, string text2)
		{
		}
		private void TwoFieldPromptCancelledEvent()
		{
		}
		private void WebViewCancelledEvent()
		{
		}
		private void InlineWebViewJSCallbackEvent(string message)
		{
		}
		private void AlbumChooserCancelledEvent()
		{
		}
		private void AlbumChooserSucceededEvent(string imagePath)
		{
		}
		private void PhotoChooserCancelledEvent()
		{
		}
		private void PhotoChooserSucceededEvent(string imagePath)
		{
		}
		private void VideoRecordingCancelledEvent()
		{
		}
		private void VideoRecordingSucceededEvent(string path)
		{
		}
		private void TtsInitializedEvent()
		{
		}
		private void TtsFailedToInitializeEvent()
		{
		}
		private void AskForReviewDontAskAgainEvent()
		{
		}
		private void AskForReviewRemindMeLaterEvent()
		{
		}
		private void AskForReviewWillOpenMarketEvent()
		{
		}
		private void NotificationReceivedEvent(string extraData)
		{
		}
		#endregion
		#endregion

		#region Screen Shot
		/// <summary>
		/// The path and callback are kept in fields, so a second call before the first finishes
		/// replaces both.
		/// </summary>
		public void TakeScreenshot(Action callbackFunction)
		{
			// Tick count makes the name differ between calls, so earlier captures in
			// persistentDataPath are not overwritten.
			string newFileName = "Renrivo_" + DateTime.Now.Ticks + ".png";
			_screenshotFilePath = Path.Combine(Application.persistentDataPath, newFileName);

			_completeTakeScreenshotCallbackFunction = callbackFunction;

			StartCoroutine(saveScreenshot(
				delegate (string path)
				{
					if (Application.platform == RuntimePlatform.IPhonePlayer)
					{
						// The photo album events run the callback and remove the temporary file.
						EtceteraBinding.saveImageToPhotoAlbum(path);
						return;
					}
					// Elsewhere the gallery save runs, then the caller is told it finished
					// without waiting for a result.
					EtceteraAndroid.saveImageToGallery(path, "RenriVo");
					if (_completeTakeScreenshotCallbackFunction != null)
					{
						_completeTakeScreenshotCallbackFunction();
					}
				}
				));

		}

		/// <summary>
		/// Captures the rendered frame into _screenshotTexture and screenshotBytes, writes the PNG
		/// to _screenshotFilePath, then hands that path to completionHandler.
		/// </summary>
		private IEnumerator saveScreenshot(Action<string> completionHandler)
		{
			// ReadPixels must run after rendering finishes, or it reads an incomplete frame.
			yield return new WaitForEndOfFrame();

			int width = Screen.width;
			int height = Screen.height;
			int startWidth = 0;
			int startHeight = 0;
			// Without cameras, the full screen is read from the origin.
			if (Camera.allCamerasCount > 0)
			{
				Camera cam = Camera.allCameras[Camera.allCamerasCount - 1];  // 가장 마지막에 렌더링 하는 카메라를 사용함
				width = cam.pixelWidth;
				height = cam.pixelHeight;

				// Centers the capture on one axis only; with a 1920x1080 screen and a 1440x1080
				// camera, startWidth = (1920-1440)*0.5 = 240. A narrower and shorter camera gets
				// only the horizontal offset.
				if (Screen.width > width)
					startWidth = (int)((Screen.width - width) * 0.5f);
				else if (Screen.height > height)
					startHeight = (int)((Screen.height - height) * 0.5f);
			}

			_screenshotTexture = null;
			// A new texture is made for each capture; DestroyScreenshotTexture frees only the one
			// currently held.
			_screenshotTexture = new Texture2D(width, height, TextureFormat.RGB24, false);
			_screenshotTexture.ReadPixels(new Rect(startWidth, startHeight, width, height), 0, 0, false);
			_screenshotTexture.Apply();

			screenshotBytes = _screenshotTexture.EncodeToPNG();
			File.WriteAllBytes(_screenshotFilePath, screenshotBytes);

			completionHandler(_screenshotFilePath);
		}

		/// <summary>
		/// The temporary PNG is deleted only on iPhone; on Android, TakeScreenshot runs the
		/// callback itself and the file stays.
		/// </summary>
		private void saveImageToPhotoAlbumSucceededEvent()
		{
			if ((Application.platform == RuntimePlatform.IPhonePlayer) && File.Exists(_screenshotFilePath))
			{
				File.Delete(_screenshotFilePath);
			}

			if (_completeTakeScreenshotCallbackFunction != null)
			{
				_completeTakeScreenshotCallbackFunction();
			}
		}

		/// <summary>
		/// Still runs the caller's callback so it is not left waiting; the PNG file is kept.
		/// </summary>
		private void saveImageToPhotoAlbumFailedEvent(string error)
		{
			if (_completeTakeScreenshotCallbackFunction != null)
			{
				_completeTakeScreenshotCallbackFunction();
			}
		}

		public byte[] GetScreenshotByte()
		{
			return screenshotBytes;
		}

		public void DestroyScreenshotTexture()
		{
			if (_screenshotTexture != null) 
				Destroy(_screenshotTexture);
		}
		#endregion






		#region iOS Device Token
		public void DetermindDeviceTokenForiOS()
		{
		}

		public void RegisterIOSDeviceToken()
		{
			AppleNative.RegisterRemoteNotification();
		}
		#endregion


		#region Country Code
		/// <summary>
		/// Native codes are upper-cased so callers compare one form; the editor returns fixed
		/// values, and any other platform returns an empty string.
		/// </summary>
		public string GetCountryCode()
		{
			switch (Application.platform)
			{
				case RuntimePlatform.Android:
					return GoogleNative.GetCountryCode().ToUpper();
				case RuntimePlatform.IPhonePlayer:
					return AppleNative.GetCountryCode().ToUpper();
				case RuntimePlatform.WindowsEditor:
				case RuntimePlatform.OSXEditor:
					return "KR";
				default:
					return string.Empty;
			}
		}
		#endregion


		#region Market Region
		public string GetMarketRegion()
		{
			return "global";
		}
		#endregion


		#region Free disk space Size
		/// <summary>
		/// Platforms without a native query report long.MaxValue, so free-space checks always pass
		/// there.
		/// </summary>
		public static long GetFreeDiskSpace()
		{
			switch (Application.platform)
			{
				case RuntimePlatform.Android:
					return GoogleNative.GetFreeDiskSpace();
				case RuntimePlatform.IPhonePlayer:
					return AppleNative.GetFreeDiskSpace();
				default:
					return long.MaxValue;
			}
		}
		#endregion


		#region HockeyApp CrashReport(only android, iOS)
		/// <summary>
		/// Looks up the object by name first so a second manager does not add another copy.
		/// </summary>
		private void InitHockeyAppCrashReport()
		{
			if (Application.platform == RuntimePlatform.Android)
			{
				// Instantiate names the copy with a "(Clone)" suffix, so renaming it is what lets
				// this Find match next time.
				if (GameObject.Find("HockeyAppUnityAndroid") == null)
				{
					GameObject hockeyAppObj = Instantiate(hockeyAppCrashReportForAndroid);
					hockeyAppObj.name = "HockeyAppUnityAndroid";
				}
			}
			else if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				if (GameObject.Find("HockeyAppUnityIOS") == null)
				{
					GameObject hockeyAppObj = Instantiate(hockeyAppCrashReportForIOS);
					hockeyAppObj.name = "HockeyAppUnityIOS";
				}
			}
		}
		#endregion

		/// <summary>
		/// Web players are sent to OpenURLforWebPlayer; editors and other platforms open the URL
		/// with Application.OpenURL, and title and callback arguments are ignored there.
		/// </summary>
		public void ShowWebview(string url, string title = "", string objectName = "", string cbFuction = "")
		{
			switch (Application.platform)
			{
				case RuntimePlatform.Android:
					{
						GoogleNative.ShowWebviewAOS(url, title, objectName, cbFuction);
						break;
					}
				case RuntimePlatform.IPhonePlayer:
					{
						AppleNative.ShowWebViewIOS(true, url, title, objectName, cbFuction);
						break;
					}
				case RuntimePlatform.WindowsWebPlayer:
				case RuntimePlatform.OSXWebPlayer:
					{
						OpenURLforWebPlayer(url);
						break;
					}
				default:
					{
						Application.OpenURL(url);
						break;
					}
			}

		}

		private void OpenURLforWebPlayer(string url)
		{
		}

		/// <summary>
		/// On platforms other than Android and iPhone nothing is shown, so neither named callback
		/// is ever called.
		/// </summary>
		public void ShowAgreementWebView(AgreementWebViewParam param)
		{
			switch (Application.platform)
			{
				case RuntimePlatform.Android:
					GoogleNative.ShowAgreementWebView(param.url, param.title, param.gameObject, param.callbackAgreeFunction, param.callbackDisagreeFunction, param.agreeText, param.disagreeText);
					break;
				case RuntimePlatform.IPhonePlayer:
					// The iOS call takes the two button texts before the object and callback
					// names, unlike the Android call above.
					AppleNative.ShowAgreementWebView(param.url, param.title, param.agreeText, param.disagreeText, param.gameObject, param.callbackAgreeFunction, param.callbackDisagreeFunction);
					break;
				default:
					{
						break;
					}
			}
		}

		/// <summary>
		/// The Java class wrapper is disposed when the using block ends; only the returned
		/// singleton object is used afterwards.
		/// </summary>
		private AndroidJavaObject GetSmartBulletinHandler()
		{
			using (AndroidJavaClass androidPluginClass = new AndroidJavaClass("com.talvotor.renrivo.SmartBulletinHandler"))
			{
				return androidPluginClass.CallStatic<AndroidJavaObject>("getInstance");
			}
		}

		/// <summary>
		/// Android only; elsewhere nothing is scheduled.
		/// </summary>
		public void SendLocalNotification(long secondsFromNow, string title, string subtitle, string tickerText, string extraData, int requestCode)
		{
			switch (Application.platform)
			{
				case RuntimePlatform.Android:
					{
						AndroidJavaObject androidPlugin = GetSmartBulletinHandler();
						androidPlugin.Call("setLocalPushToSmartBulletin", secondsFromNow,
																		 title,
																		 subtitle,
																		 tickerText,
																		 extraData,
																		 requestCode);
						break;
					}
			}
		}

		public void CancelLocalNotification(int notificationId)
		{
			switch (Application.platform)
			{
				case RuntimePlatform.Android:
					{
						AndroidJavaObject androidPlugin = GetSmartBulletinHandler();
						androidPlugin.Call("cancelNotification", notificationId);
						break;
					}
			}
		}

		public void SendUserInfoToSmartBulletin(string nickname, int level, int trophy, string guildName, int currentGold, int currentNectar, int currentGem)
		{
			switch (Application.platform)
			{
				case RuntimePlatform.Android:
					{
						AndroidJavaObject androidPlugin = GetSmartBulletinHandler();
						androidPlugin.Call("sendUserInfoToSmartBulletin", nickname,
																		  level,
																		  trophy,
																		  guildName,
																		  currentGold,
																		  currentNectar,
																		  currentGem);
						break;
					}
			}
		}

		/// <summary>
		/// Android answers asynchronously through the two method names passed as strings, while iOS
		/// answers synchronously; platforms not listed leave AdvertisingID unchanged.
		/// </summary>
		public void GetAdvertisingID()
		{
			switch (Application.platform)
			{
				case RuntimePlatform.Android:
					GoogleNative.GetAdvertisingID(gameObject.name, "SuccessGetAdvertisingID", "FailGetAdvertisingID");
					break;
				case RuntimePlatform.IPhonePlayer:
					{
						string resultId = AppleNative.GetAdvertisingID();
						if (string.IsNullOrEmpty(resultId))
						{
							FailGetAdvertisingID("result is Null or Empty.");
						}
						else
						{
							SuccessGetAdvertisingID(resultId);
						}
						break;
					}
				case RuntimePlatform.WSAPlayerX86:
				case RuntimePlatform.WSAPlayerX64:
				case RuntimePlatform.WSAPlayerARM:
					FailGetAdvertisingID("No supported platform");
					break;
			}
		}

		/// <summary>
		/// Named in the string GetAdvertisingID passes on Android, so this method has to keep
		/// exactly this name.
		/// </summary>
		[SkipRename]
		private void SuccessGetAdvertisingID(string idStr)
		{
			AdvertisingID = idStr;
		}

		/// <summary>
		/// Also named in GetAdvertisingID's Android call; an empty string marks failure, so callers
		/// can tell it apart from the null "not yet resolved" state.
		/// </summary>
		[SkipRename]
		private void FailGetAdvertisingID(string errMsg)
		{
			AdvertisingID = string.Empty;
		}

		/// <summary>
		/// Editors return a fixed zone name; unlisted platforms return an empty string.
		/// </summary>
		public string GetTimeZoneInfo()
		{
			switch (Application.platform)
			{
				case RuntimePlatform.Android:
					return GoogleNative.GetTimeZoneInfo();
				case RuntimePlatform.IPhonePlayer:
					return AppleNative.GetTimeZoneInfo();
				case RuntimePlatform.WindowsEditor:
				case RuntimePlatform.OSXEditor:
					return "Asia/Seoul";
				default:
					return string.Empty;
			}
		}

		/// <summary>
		/// Reads the comma-separated "NotiData" preference; empty pieces are skipped but still use
		/// up count, so "a,,b" with count 2 gives only ["a"]. Non-Android platforms return null,
		/// and an unset preference gives an empty array.
		/// </summary>
		public string[] GetNotificationData(int count)
		{
			string[] pushDataList = null;

			switch (Application.platform)
			{
				case RuntimePlatform.Android:
					string pushData = PlayerPrefs.GetString("NotiData", string.Empty);
					string[] strArr = pushData.Split(',');
					List<string> list = new List<string>(count);
					for (int i = 0; i < strArr.Length && count > 0; i++, count--)
					{
						if (!string.IsNullOrEmpty(strArr[i]))
						{
							list.Add(strArr[i]);
						}
					}
					pushDataList = list.ToArray();
					break;
			}

			return pushDataList;
		}

		/// <summary>
		/// Save writes the removal to storage at once instead of waiting for the application to
		/// quit.
		/// </summary>
		public void DeleteNotificationData()
		{
			PlayerPrefs.DeleteKey("NotiData");
			PlayerPrefs.Save();
		}
	}
}
