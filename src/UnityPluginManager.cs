/*
 * Wraps native store and device plugins behind one scene singleton: Google in-app billing on
 * Android, StoreKit on iOS, plugin dialog and photo album events, screen capture, crash reporting,
 * web views and notifications. Requests store the caller's callback in a field and return at once,
 * and the plugin event handlers answer through that field later, so a new request replaces any
 * callback still waiting. Awake sets instance, starts the stores and subscribes to static plugin
 * events, and OnDestroy undoes both. A screenshot is captured at end of frame, written as a PNG
 * and handed to the album or gallery before the caller's callback runs.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using LocalizationSystem;
using System.IO;

public class UnityPluginManager : MonoBehaviour {

	/// <summary>
	/// Set in Awake and cleared in OnDestroy; null before Awake or after destruction.
	/// </summary>
	public static UnityPluginManager instance;
	public GameObject hockeyAppCrashReportForAndroid;
	public GameObject hockeyAppCrashReportForIOS;

	/// <summary>
	/// Invoked by both the Android inventory query events and the iOS product list events as
	/// (showError flag, error text or null on success, inner callback).
	/// </summary>
	private JWWW.DelegateCallbackDic<bool, string, JWWW.DelegateCallbackNoParam> _callbackInventroy;
	private JWWW.DelegateCallbackNoParam _innerCallbackInventory;
	private bool _showInventoryError = false;
	/// <summary>
	/// Receives (success, error text) from the Android purchase events and the iOS purchase
	/// handlers.
	/// </summary>
	private JWWW.DelegateCallbackDic<bool, string> _callbackPurchase;
	private JWWW.DelegateCallbackNoParam _callbackPurchaseRestore;
	// screenshot
	private string _screenshotFilePath = string.Empty;
	/// <summary>
	/// Bytes of the last encoded PNG, returned by GetScreenshotByte; null until a capture finishes.
	/// </summary>
	private byte[] screenshotBytes;

	// google iab
	private const string androidAppId = "YOUR_GCM_SENDER_ID";
	private const string IN_APP_BILLING_PUBLIC_KEY_GLOBAL = "YOUR_GOOGLE_PLAY_LICENSE_KEY";

	public GooglePurchase currentPurchaseData = null;
	/// <summary>
	/// Replaced wholesale by each successful Android inventory query; Consume and ConsumeAll take
	/// product ids from it.
	/// </summary>
	public List<GooglePurchase> purchaseDataList;	
	public List<GoogleSkuInfo> skuList;
	private JWWW.DelegateCallbackNoParam _completeTakeScreenshotCallbackFunction;
	/// <summary>
	/// Created once at the screen size of the first capture and reused for later captures.
	/// </summary>
	private Texture2D _screenshotTexture = null;

	/// <summary>
	/// Set only in Init on Android with the Google global market; null elsewhere.
	/// </summary>
	public string pushToken { get; private set; }

	public Texture2D screenshotTexture
	{
		get { return _screenshotTexture; }
	}

	void Awake () {
		instance = this;
		Init();
		RegistEventPlugin();
		InitHockeyAppCrashReport();
	}

	/// <summary>
	/// The plugin events are static, so without unsubscribing they would keep calling into this
	/// destroyed object.
	/// </summary>
	void OnDestroy() {
		UnregistEventPlugin();
		instance = null;
	}

	/// <summary>
	/// Each subscription here has a matching removal in UnregistEventPlugin, so add or remove both
	/// together.
	/// </summary>
	private void RegistEventPlugin() {
		// google iab listeners
		GoogleIABManager.billingSupportedEvent += billingSupportedEvent;
		GoogleIABManager.billingNotSupportedEvent += billingNotSupportedEvent;
		GoogleIABManager.queryInventorySucceededEvent += queryInventorySucceededEvent;
		GoogleIABManager.queryInventoryFailedEvent += queryInventoryFailedEvent;
		GoogleIABManager.purchaseCompleteAwaitingVerificationEvent += purchaseCompleteAwaitingVerificationEvent;
		GoogleIABManager.purchaseSucceededEvent += purchaseSucceededEvent;
		GoogleIABManager.purchaseFailedEvent += purchaseFailedEvent;
		GoogleIABManager.consumePurchaseSucceededEvent += consumePurchaseSucceededEvent;
		GoogleIABManager.consumePurchaseFailedEvent += consumePurchaseFailedEvent;
		
		// easy plgin listeners
		// Alert Dialog
		EtceteraAndroidManager.alertButtonClickedEvent += AlertButtonClickedEvent;
		EtceteraAndroidManager.alertCancelledEvent += AlertCancelledEvent;
		
		// Prompt
		EtceteraAndroidManager.promptFinishedWithTextEvent += PromptFinishedWithTextEvent;
		EtceteraAndroidManager.promptCancelledEvent += PromptCancelledEvent;
		
		// Two Field Prompt
		EtceteraAndroidManager.twoFieldPromptFinishedWithTextEvent += TwoFieldPromptFinishedWithTextEvent;
		EtceteraAndroidManager.twoFieldPromptCancelledEvent += TwoFieldPromptCancelledEvent;
		
		// WebView
		EtceteraAndroidManager.webViewCancelledEvent += WebViewCancelledEvent;
		EtceteraAndroidManager.inlineWebViewJSCallbackEvent += InlineWebViewJSCallbackEvent;
		
		// Album & Photo Chooser
		EtceteraAndroidManager.albumChooserCancelledEvent += AlbumChooserCancelledEvent;
		EtceteraAndroidManager.albumChooserSucceededEvent += AlbumChooserSucceededEvent;
		EtceteraAndroidManager.photoChooserCancelledEvent += PhotoChooserCancelledEvent;
		EtceteraAndroidManager.photoChooserSucceededEvent += PhotoChooserSucceededEvent;
		
		// Video Recording
		EtceteraAndroidManager.videoRecordingCancelledEvent += VideoRecordingCancelledEvent;
		EtceteraAndroidManager.videoRecordingSucceededEvent += VideoRecordingSucceededEvent;
		
		// native TTS
		EtceteraAndroidManager.ttsInitializedEvent += TtsInitializedEvent;
		EtceteraAndroidManager.ttsFailedToInitializeEvent += TtsFailedToInitializeEvent;
		
		// ask for review
		EtceteraAndroidManager.askForReviewDontAskAgainEvent += AskForReviewDontAskAgainEvent;
		EtceteraAndroidManager.askForReviewRemindMeLaterEvent += AskForReviewRemindMeLaterEvent;
		EtceteraAndroidManager.askForReviewWillOpenMarketEvent += AskForReviewWillOpenMarketEvent;
		
		// notifcation
		EtceteraAndroidManager.notificationReceivedEvent += NotificationReceivedEvent;

		// iOS photo album
		EtceteraManager.saveImageToPhotoAlbumSucceededEvent += saveImageToPhotoAlbumSucceededEvent;
		EtceteraManager.saveImageToPhotoAlbumFailedEvent += saveImageToPhotoAlbumFailedEvent;
	}
	
	private void UnregistEventPlugin() {
		// iab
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
		
		// Prompt
		EtceteraAndroidManager.promptFinishedWithTextEvent -= PromptFinishedWithTextEvent;
		EtceteraAndroidManager.promptCancelledEvent -= PromptCancelledEvent;
		
		// Two Field Prompt
		EtceteraAndroidManager.twoFieldPromptFinishedWithTextEvent -= TwoFieldPromptFinishedWithTextEvent;
		EtceteraAndroidManager.twoFieldPromptCancelledEvent -= TwoFieldPromptCancelledEvent;
		
		// WebView
		EtceteraAndroidManager.webViewCancelledEvent -= WebViewCancelledEvent;
		EtceteraAndroidManager.inlineWebViewJSCallbackEvent -= InlineWebViewJSCallbackEvent;
		
		// Album & Photo Chooser
		EtceteraAndroidManager.albumChooserCancelledEvent -= AlbumChooserCancelledEvent;
		EtceteraAndroidManager.albumChooserSucceededEvent -= AlbumChooserSucceededEvent;
		EtceteraAndroidManager.photoChooserCancelledEvent -= PhotoChooserCancelledEvent;
		EtceteraAndroidManager.photoChooserSucceededEvent -= PhotoChooserSucceededEvent;
		
		// Video Recording
		EtceteraAndroidManager.videoRecordingCancelledEvent -= VideoRecordingCancelledEvent;
		EtceteraAndroidManager.videoRecordingSucceededEvent -= VideoRecordingSucceededEvent;
		
		// native TTS
		EtceteraAndroidManager.ttsInitializedEvent -= TtsInitializedEvent;
		EtceteraAndroidManager.ttsFailedToInitializeEvent -= TtsFailedToInitializeEvent;
		
		// ask for review
		EtceteraAndroidManager.askForReviewDontAskAgainEvent -= AskForReviewDontAskAgainEvent;
		EtceteraAndroidManager.askForReviewRemindMeLaterEvent -= AskForReviewRemindMeLaterEvent;
		EtceteraAndroidManager.askForReviewWillOpenMarketEvent -= AskForReviewWillOpenMarketEvent;
		
		// notifcation
		EtceteraAndroidManager.notificationReceivedEvent -= NotificationReceivedEvent;

		// iOS photo album
		EtceteraManager.saveImageToPhotoAlbumSucceededEvent -= saveImageToPhotoAlbumSucceededEvent;
		EtceteraManager.saveImageToPhotoAlbumFailedEvent -= saveImageToPhotoAlbumFailedEvent;
	}

	public void Init() {
		// Billing and the push token need both Android and the Google global market; other Android
		// markets skip them.
		if(Application.platform == RuntimePlatform.Android && JWWW.instance.myIni.marketType == JWWW.MyIni.MarketType.GOOGLE_GLOBAL) {
			bool enablePromotion = false;
			GoogleIAB.init(IN_APP_BILLING_PUBLIC_KEY_GLOBAL, enablePromotion);
			pushToken = GoogleNative.GetGCMRegistrationId(androidAppId);
		}

		if(Application.platform == RuntimePlatform.IPhonePlayer) {
			// initializes the StoreKit so transaction updates will start flowing in the app
			StoreKitBinding.setShouldSendTransactionUpdateEvents(true);
		}
	}
	
	/// <summary>
	/// The callback is stored before the store call because the result arrives later through the
	/// purchase events. On other platforms no store is called and the callback is never invoked.
	/// </summary>
	public void Purchase(string sku, string developerPayload, JWWW.DelegateCallbackDic<bool, string> callBackPurchase) {
		_callbackPurchase = callBackPurchase;
		if (Application.platform == RuntimePlatform.Android) {
			NguiController.instance.skipHideProgressDialog = true;
			GoogleIAB.purchaseProduct(sku, developerPayload);
		} else if (Application.platform == RuntimePlatform.IPhonePlayer) {
			// check if user can make purchase
			if (StoreKitBinding.canMakePayments()) {
				// Remembers the requested product id while the StoreKit purchase runs.
				_skuID = sku;
				
				NguiController.instance.skipHideProgressDialog = true;
				// we want to show progress dialog maunally while in IAP sequential process
				NguiController.instance.ShowProgressDialog();
				// The quantity is always 1.
				StoreKitBinding.purchaseProduct(sku, 1);
			} else if (_callbackPurchase != null) {
				_callbackPurchase(true, string.Empty);
			}
		}
	}
	
	public List<StoreKitTransaction> GetAllSavedTransactions()
	{
		// Asks StoreKit directly on each call instead of returning a cached list.
		return StoreKitBinding.getAllSavedTransactions();
	}
	
	/// <summary>
	/// showError is not used here. It is stored and handed back as the first callback argument,
	/// together with innerCallbackInventory, when the query answers.
	/// </summary>
	public void GetInventory(string[] skus, JWWW.DelegateCallbackDic<bool, string, JWWW.DelegateCallbackNoParam> callBackInventroy, bool showError, JWWW.DelegateCallbackNoParam innerCallbackInventory) {
		_callbackInventroy = callBackInventroy;
		_innerCallbackInventory = innerCallbackInventory;
		_showInventoryError = showError;
		if (Application.platform == RuntimePlatform.Android) {
			// Answers through queryInventorySucceededEvent or queryInventoryFailedEvent; the iOS
			// request answers through productListReceivedEvent or productListRequestFailedEvent.
			GoogleIAB.queryInventory(skus);
		} else if (Application.platform == RuntimePlatform.IPhonePlayer) {
			StoreKitBinding.requestProductData(skus);
		}
	}

	public void RegistPurchaseRestoreCallback(JWWW.DelegateCallbackNoParam callBackPurchaseRestore) {
		_callbackPurchaseRestore = callBackPurchaseRestore;
	}

	public void ConsumeAll() {
		if (Application.platform == RuntimePlatform.Android) {
			// Android only; with no cached purchases nothing is consumed.
			if(instance.purchaseDataList.Count <= 0) {
				return;
			}
			// All cached product ids go out in one call, e.g. three purchases give a three-element
			// array. The cache is cleared straight away, not on the consume events.
			string[] productIds = new string[purchaseDataList.Count];
			for(int i=0; i<purchaseDataList.Count; i++) {
				productIds[i] = purchaseDataList[i].productId;
			}
			GoogleIAB.consumeProducts(productIds);
			purchaseDataList.Clear();
		}
	}
	
	public void Consume(JWWW.DelegateCallbackNoParam callBackFunction, string productId = "") {
		if (Application.platform == RuntimePlatform.Android) {
			// An empty productId consumes the oldest cached purchase and drops it from the list; a
			// given id is consumed without touching the list.
			if(string.IsNullOrEmpty(productId)) {
				if (purchaseDataList != null && purchaseDataList.Count > 0)
				{
					GooglePurchase purchase = purchaseDataList[0];
					if (purchase != null)
					{
						GoogleIAB.consumeProduct(purchase.productId);
						purchaseDataList.RemoveAt(0);
					}
				}
			}
			else {
				GoogleIAB.consumeProduct(productId);
			}
		}
		// On iOS the productId, empty or not, names the pending transaction to finish.
		if (Application.platform == RuntimePlatform.IPhonePlayer) {
			StoreKitBinding.finishPendingTransaction(productId);
		}

		// Runs right after the consume request is sent, not when the store confirms it; the
		// consume result handlers are empty.
		if(callBackFunction != null) {
			callBackFunction();
		}
	}
	
	void billingSupportedEvent() {
	}
	
	void billingNotSupportedEvent( string error ) {
	}
	
	private void queryInventorySucceededEvent(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus) {
		// The cached purchases and sku details are replaced before the callback so it can read
		// them; a null error means success.
		purchaseDataList = purchases;
		skuList = skus;
		if (_callbackInventroy != null) {
			_callbackInventroy(_showInventoryError, null, _innerCallbackInventory);
		}
	}
	
	/// <summary>
	/// Passes the plugin's error text where the success path passes null.
	/// </summary>
	private void queryInventoryFailedEvent(string error) {
		if (_callbackInventroy != null) {
			_callbackInventroy(_showInventoryError, error, _innerCallbackInventory);
		}
	}
	
	private void purchaseCompleteAwaitingVerificationEvent(string purchaseData, string signature) {
	}
	
	private void purchaseSucceededEvent(GooglePurchase purchase) {
		// Kept for callers to read after the callback reports success.
		currentPurchaseData = purchase;
		if (_callbackPurchase != null) {
			_callbackPurchase(true, string.Empty);
		}
	}
	
	/// <summary>
	/// Reports false with the plugin's error text; the success path above reports an empty message.
	/// </summary>
	private void purchaseFailedEvent(string error) {
		if (_callbackPurchase != null) {
			_callbackPurchase(false, error);
		}
	}
	
	private void consumePurchaseSucceededEvent (GooglePurchase purchase) {
	}
	
	private void consumePurchaseFailedEvent (string error) {
	}

	#region EtceteraPlugin
	void AlertButtonClickedEvent( string positiveButton )
	{}
	
	
	void AlertCancelledEvent()
	{}
	
	
	void PromptFinishedWithTextEvent( string param )
	{
	}

	
	void PromptCancelledEvent()
	{}


	void TwoFieldPromptFinishedWithTextEvent( string firstFieldText, string secondFieldText )
	{
	}
	
	
	void TwoFieldPromptCancelledEvent()
	{
	}

	
	void WebViewCancelledEvent()
	{}


	void InlineWebViewJSCallbackEvent( string message )
	{
	}


	void AlbumChooserCancelledEvent()
	{}
	
	
	void AlbumChooserSucceededEvent( string imagePath )
	{}
	
	
	void PhotoChooserCancelledEvent()
	{}
	
	
	void PhotoChooserSucceededEvent( string imagePath )
	{}
	
	
	void VideoRecordingCancelledEvent()
	{}
	
	
	void VideoRecordingSucceededEvent( string path )
	{}
	
	
	void TtsInitializedEvent()
	{}
	
	
	void TtsFailedToInitializeEvent()
	{}
	
	
	void AskForReviewDontAskAgainEvent()
	{}
	
	
	void AskForReviewRemindMeLaterEvent()
	{}
	
	
	void AskForReviewWillOpenMarketEvent()
	{}

	void NotificationReceivedEvent(string extraData)
	{}
	#endregion

	public void TakeScreenshot(JWWW.DelegateCallbackNoParam callbackFunction) {
		// Ticks of the current time keep the file names of successive captures distinct.
		string screenshotFilename = "Renrivo_" + System.DateTime.Now.Ticks + ".png";
		_screenshotFilePath = Path.Combine(Application.persistentDataPath, screenshotFilename);
		// Kept in a field because on iOS the photo album events, not this method, run it; a second
		// capture before the first finishes replaces it.
		_completeTakeScreenshotCallbackFunction = callbackFunction;
		StartCoroutine(saveScreenshot(delegate(string path) {
			if (Application.platform == RuntimePlatform.IPhonePlayer) {
				// The photo album events run the callback and remove the temporary file.
				EtceteraBinding.saveImageToPhotoAlbum(path);
				return;
			}
			// Saves to the Android gallery; the result is not checked and
			// the callback runs either way.
			bool succeed = EtceteraAndroid.saveImageToGallery(path, "RenriVo");
			if (_completeTakeScreenshotCallbackFunction != null) {
				_completeTakeScreenshotCallbackFunction();
			}
		}));
	}

	private IEnumerator saveScreenshot(Action<string> completionHandler) {
		// ReadPixels must wait until the frame has finished rendering, or it would read an
		// incomplete buffer.
		yield return new WaitForEndOfFrame();

		if (_screenshotTexture == null) {
			// RGB24 without mipmaps, sized to the full screen.
			_screenshotTexture = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
		}
		// Reads the whole screen into the texture, starting at its origin (0,0).
		_screenshotTexture.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0, false);
		// Apply uploads the read pixels so that screenshotTexture can be displayed.
		_screenshotTexture.Apply();

		screenshotBytes = _screenshotTexture.EncodeToPNG();

		// Written synchronously, so the file exists before completionHandler receives its path.
		File.WriteAllBytes(_screenshotFilePath, screenshotBytes);

		completionHandler(_screenshotFilePath);
	}
	
	void saveImageToPhotoAlbumSucceededEvent()
	{
		// The temporary file is deleted only after an iOS success; on failure below it stays and
		// the callback still runs.
		if(Application.platform == RuntimePlatform.IPhonePlayer && File.Exists(_screenshotFilePath)) {
			File.Delete(_screenshotFilePath);
		}
		if (_completeTakeScreenshotCallbackFunction != null) {
			_completeTakeScreenshotCallbackFunction();
		}
	}
	
	void saveImageToPhotoAlbumFailedEvent( string error )
	{
		if (_completeTakeScreenshotCallbackFunction != null) {
			_completeTakeScreenshotCallbackFunction();
		}
	}

	public byte[] GetScreenshotByte() {
		return screenshotBytes;
	}

	/// <summary>
	/// The field keeps the destroyed texture, but Unity's null check treats it as null, so the next
	/// capture builds a new one.
	/// </summary>
	public void DestroyScreenshotTexture() {
		if (_screenshotTexture != null) {
			Destroy(_screenshotTexture);
		}
	}
	#region AppStore

	/// <summary>
	/// Set by the StoreKit success handler and cleared on failure or cancellation.
	/// </summary>
	public StoreKitTransaction transactionData { get; private set; }
	private string _skuID;
	
	/// <summary>
	/// Filled by productListReceivedEvent; null until a product list arrives.
	/// </summary>
	public List<StoreKitProduct> productList { get; set; }
	public List<StoreKitTransaction> transactionList { get; set; }
	
	void transactionUpdatedEvent( StoreKitTransaction transaction )
	{
	}
	
	/// <summary>
	/// Stores the StoreKit product list and answers the inventory callback with a null error, as
	/// the Android success path does.
	/// </summary>
	void productListReceivedEvent( List<StoreKitProduct> productList )
	{
		this.productList = productList;
		if (_callbackInventroy != null) {
			_callbackInventroy(_showInventoryError, null, _innerCallbackInventory);
		}
	}
	
	void productListRequestFailedEvent( string error )
	{
		if (_callbackInventroy != null) {
			_callbackInventroy(_showInventoryError, error, _innerCallbackInventory);
		}
	}

	/// <summary>
	/// Failure here and cancellation below both clear the last transaction and report false with
	/// the store's message.
	/// </summary>
	void AppleStorePurchaseFailedEvent( string error )
	{
		transactionData = null;
		if (_callbackPurchase != null) {
			_callbackPurchase(false, error);
		}
	}

	void AppleStorePurchaseCancelledEvent( string error )
	{
		transactionData = null;
		if (_callbackPurchase != null) {
			_callbackPurchase(false, error);
		}
	}
	
	void AppleStorePurchaseSuccessfulEvent( StoreKitTransaction transaction )
	{
		// The transaction is stored only when a purchase callback is registered; a null
		// transaction is reported as a failure.
		if (_callbackPurchase != null) {
			transactionData = transaction;
			if (transactionData != null) {
				_callbackPurchase(true, string.Empty);
			} else {
				_callbackPurchase(false, "invalid pruduct id");
			}
		}
	}
	
	void productPurchaseAwaitingConfirmationEvent( StoreKitTransaction transaction )
	{

	}
	
	
	void restoreTransactionsFailedEvent( string error )
	{
	}
	
	
	void restoreTransactionsFinishedEvent()
	{
	}

	#endregion
	
	#region iOS device token
	public void DetermindDeviceTokenForiOS()
	{
	}
	#endregion
	// end determine

	public string GetCountryCode() {
		// Upper-cased so both platforms return codes in the same case; other platforms such as the
		// editor get an empty string.
		if (Application.platform == RuntimePlatform.Android) {
			return GoogleNative.GetCountryCode().ToUpper();
		}
		if (Application.platform == RuntimePlatform.IPhonePlayer) {
			return AppleNative.GetCountryCode().ToUpper();
		}
		return string.Empty;
	}

	// HockeyApp Crash Report
	void InitHockeyAppCrashReport() {
		if (Application.platform == RuntimePlatform.Android) {
			// Instantiate gives the copy a clone suffix, so it is renamed to let this Find see it
			// and skip a second copy when another manager wakes.
			if (GameObject.Find("hockeyAppCrashReport") == null) {
				GameObject go = Instantiate(hockeyAppCrashReportForAndroid) as GameObject;
				go.name = "hockeyAppCrashReport";
			}
		} else if (Application.platform == RuntimePlatform.IPhonePlayer) {
			if (GameObject.Find("hockeyAppCrashReport") == null) {
				GameObject go = Instantiate(hockeyAppCrashReportForIOS) as GameObject;
				go.name = "hockeyAppCrashReport";
			}
		}
	}

	// Service & Policy Webview
	public void ShowWebview(string url, string title, string objectName, string cbFuction) {
		// objectName and cbFuction are passed through to the native view; on other platforms
		// nothing is shown.
		if (Application.platform == RuntimePlatform.Android) {
			GoogleNative.ShowWebviewAOS(url, title, objectName, cbFuction);
		} else if (Application.platform == RuntimePlatform.IPhonePlayer) {
			AppleNative.ShowWebViewIOS(true, url, title, objectName, cbFuction);
		}
	}

	/// <summary>
	/// Android and iPhone each get their own native call, and other platforms do nothing.
	/// </summary>
	public void ShowNoticeBanner(string serverUrl, string languageCode, string doNotShowText, string objectName, string cbFuction) {
		if (Application.platform == RuntimePlatform.Android) {
			GoogleNative.ShowNoticeBanner(serverUrl, languageCode, doNotShowText, objectName, cbFuction);
		} else if (Application.platform == RuntimePlatform.IPhonePlayer) {
			AppleNative.ShowNoticeBanner(serverUrl, languageCode, doNotShowText, objectName, cbFuction);
		}
	}

	// smart bulletin
	public void SendLocalNotification(long secondsFromNow, string title, string subtitle, string tickerText, string extraData, int requestCode) {
		// Android only; on iOS and elsewhere the notification is not scheduled.
		if (Application.platform == RuntimePlatform.Android) {
			GoogleNative.SendLocalNotificationToSmartBulletin(secondsFromNow, title, subtitle, tickerText, extraData, requestCode);
		}
	}

	/// <summary>
	/// Android only; other platforms ignore the id.
	/// </summary>
	public void CancelLocalNotification(int notificationId) {
		if (Application.platform == RuntimePlatform.Android) {
			GoogleNative.CancelLocalNotificationToSmartBulletin(notificationId);
		}
	}

	/// <summary>
	/// Android only; the values are handed unchanged to the native side.
	/// </summary>
	public void SendUserInfoToSmartBulletin(string nickname, int level, int trophy, string guildName, int currentGold, int currentNectar, int currentGem) {
		if (Application.platform == RuntimePlatform.Android) {
			GoogleNative.SendUserInfoToSmartBulletin(nickname, level, trophy, guildName, currentGold, currentNectar, currentGem);
		}
	}
}
