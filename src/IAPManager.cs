/*
 * Runs in-app purchases of gems and special offers for the editor, Google Play, the App Store and
 * the Facebook canvas, and recovers purchases that were paid for but never confirmed by the game
 * server. At startup GetProductItem copies store prices into ShopTable and then hands off to the
 * Google or Apple recovery path: DidUndoneListGoogle and CheckUndoneListGoogle for Google,
 * PrePurchasedProductAppleStore for Apple. Both paths end in DidPrePurchasedProduct, which
 * consumes or clears the recovered item and calls the stored callback. A new purchase starts in
 * OnClickGemProductButton and gets a transaction id from the server in DidReadyPurchase, which
 * also saves a "savePurchasedItem" record in PlayerPrefs before the store is opened. ReadyPurchase
 * then sends the store's proof to the server, and DidPurchase grants the goods, consumes the store
 * item and deletes the record. The purchase fields are kept between these asynchronous callbacks,
 * so each step reads what the step before it stored.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using MiniJSON;

public class IAPManager : MonoBehaviour
{
	/// <summary>
	/// Singleton reference that other code uses to reach the manager; set in Awake and cleared in
	/// OnDestroy, so it is null before the component wakes and after it is destroyed.
	/// </summary>
	public static IAPManager instance = null;
	
	/// <summary>
	/// Product of the purchase in progress. OnClickGemProductButton assigns it, and SetEvent,
	/// DidReadyPurchase, InAppPurchase, ReadyPurchase and DidPurchase read it, so it must be set
	/// before any of those run.
	/// </summary>
	private InAppPurchaseTable _inAppPurchaseTable;
	/// <summary>
	/// Set by SetEvent when an active first-purchase bonus event covers the product; DidPurchase
	/// uses it to show the bonus message and refresh the inbox.
	/// </summary>
	private bool _isFirstBonus;
	/// <summary>
	/// Set by SetEvent when an active bonus-treasure event covers the product; DidPurchase uses it
	/// the same way as _isFirstBonus.
	/// </summary>
	private bool _isBonusGem;
	/// <summary>
	/// Key of the matching first-bonus event; DidPurchase removes that event from the local shop
	/// events after a successful purchase.
	/// </summary>
	private string _firstBonusId;
	/// <summary>
	/// Key of the matching bonus-treasure event; DidPurchase may remove this product from that
	/// event's product list.
	/// </summary>
	private string _bonusGemId;
	
	/// <summary>
	/// Comma-joined keys of every shop event that matched in SetEvent, for example "e1,e2". For
	/// special offers it is replaced by _bundleCashId. It is sent with the ready and purchase
	/// requests and saved in the PlayerPrefs record.
	/// </summary>
	private string _eventId;
	
	/// <summary>
	/// Callback handed to GetProductItem. It is invoked when product loading and pending-purchase
	/// recovery reach their end.
	/// </summary>
	private JWWW.DelegateCallbackNoParam _callbackFunction;
	/// <summary>
	/// A non-null value marks the current purchase as a special offer. SetEvent then skips events,
	/// the record stores specialOffer as true, and DidPurchase calls this callback instead of
	/// granting gems.
	/// </summary>
	private JWWW.DelegateCallbackNoParam _callbackPurchaseSpecialOffer;
	
    /// <summary>
    /// Transaction id returned by the server's ready step. It goes to the store purchase, the
    /// verification request and the cancel request.
    /// </summary>
    private string _tid = string.Empty;
    private List<string> _products = new List<string>();
	/// <summary>
	/// Pending Google purchases to resend. DidUndoneListGoogle builds the list;
	/// CheckUndoneListGoogle sends entry 0, and DidPrePurchasedProduct removes it after success, so
	/// entries are handled one at a time from the front.
	/// </summary>
	private List<TransactionProduct> transactionProductList;
	
	/// <summary>
	/// Saved App Store transaction whose receipt was used for recovery; assigned in
	/// PrePurchasedProductAppleStore.
	/// </summary>
	private StoreKitTransaction storeKitTransaction;
	
	/// <summary>
	/// Bundle id passed with a special-offer purchase; it is used as the event id for that
	/// purchase.
	/// </summary>
	private string _bundleCashId;
	
	/// <summary>
	/// Result of the last recovery request. DidPrePurchasedProduct sets it from the success flag,
	/// and forces it to true on AlreadyPurchasedItem.
	/// </summary>
	private bool _isTransaction;
    public bool IsTransaction {
        get { return _isTransaction; }
        set { _isTransaction = value; }
    }

	private void Awake()
	{
		instance = this;	
	}
	
	private void OnDestroy()
	{
		instance = null;
	}
	
	/// <summary>
	/// Editor and Facebook canvas call back at once. For Google and Apple, a null cached list means
	/// the store has not been queried yet: the store is asked for all gem product ids, and the work
	/// continues in DidGetProductItemGoogle or DidGetProductItemAppleStore, which also run
	/// recovery. With a cached list, prices are copied and the callback runs directly, with no
	/// recovery on that path.
	/// </summary>
	public void GetProductItem(JWWW.DelegateCallbackNoParam callbackFunction)
	{
		_callbackFunction = callbackFunction;
		
		switch(JWWW.instance.myIni.marketType)
		{
            case JWWW.MyIni.MarketType.EDITOR:
            case JWWW.MyIni.MarketType.FACEBOOK_CANVAS:
                if(_callbackFunction != null)
                    _callbackFunction();
                break;
            case JWWW.MyIni.MarketType.GOOGLE_GLOBAL:
            {
                // OnClickGemProductButton sets skuList to null before each Google purchase, so the
                // next call here queries the store again.
                List<GoogleSkuInfo> list = UnityPluginManager.instance.skuList;
                if (list == null)
                {
                    string[] pidList = ShopTable.instance.GetGemTablePidList();
                    // showError is false, so ResponseGetInventory shows no popup and still invokes
                    // DidGetProductItemGoogle, even when the query failed.
                    UnityPluginManager.instance.GetInventory(pidList, ResponseGetInventory, false, DidGetProductItemGoogle);
                }
                else
                {
                    for (int i = 0; i < list.Count; ++i)
						ShopTable.instance.SetGemTablePidList(list[i].productId, list[i].price, list[i].priceCurrencyCode);
                    
                    if (_callbackFunction != null)
                        _callbackFunction();
                }
                
                break;
            }
            case JWWW.MyIni.MarketType.APPSTORE_GLOBAL:
            {
                // Same caching rule as the Google branch, using the App Store product list that is
                // nulled when a pending record blocks a purchase.
                List<StoreKitProduct> list = UnityPluginManager.instance.productList;
                if (list == null)
                {
                	string[] pidList = ShopTable.instance.GetGemTablePidList();
                    UnityPluginManager.instance.GetInventory(pidList, ResponseGetInventory, false, DidGetProductItemAppleStore);
                }
                else
                {
                    for (int i = 0; i < list.Count; ++i)
                        ShopTable.instance.SetGemTablePidList(list[i].productIdentifier, list[i].formattedPrice, list[i].currencyCode);
                    
                    if (_callbackFunction != null)
                        _callbackFunction();
                }

                break;
            }
		}
	}
	
	/// <summary>
	/// Copies the queried prices into ShopTable, skipping null entries. If the plugin still holds
	/// purchases that were never consumed, it asks the server which transactions are still undone,
	/// and the reply goes to DidUndoneListGoogle; otherwise it goes straight to the callback.
	/// </summary>
	public void DidGetProductItemGoogle()
	{
		List<GoogleSkuInfo> list = UnityPluginManager.instance.skuList;
        if (list != null)
        {
        	for (int i = 0; i < list.Count; ++i)
        	{
				 if (list[i] != null)
                     ShopTable.instance.SetGemTablePidList(list[i].productId, list[i].price, list[i].priceCurrencyCode);
        	}
        }
        
		// 구매해놓고 토큰 소비못한 상품이 있는지 검사
        if(UnityPluginManager.instance.purchaseDataList != null)
        {
			// An empty list and a null list both skip the server request and end in the callback.
			if(UnityPluginManager.instance.purchaseDataList.Count > 0)
            	NetworkManager.instance.RequestProcessUndoneList("google", DidUndoneListGoogle);
            else 
            	if (_callbackFunction != null)
                    _callbackFunction();
        }
        else 
	       	if(_callbackFunction != null)
	      	  _callbackFunction();	        
	}
	
	/// <summary>
	/// Rebuilds transactionProductList from the server's undone transactions and resolves each
	/// productId to its Google id through ShopTable. It then attaches the token, signature and JSON
	/// from the device purchase with the same Google id, and drops entries that got no signature.
	/// Example: the server reports three undone transactions but the device holds purchases for two
	/// of them, so two entries remain to be resent.
	/// </summary>
	public void DidUndoneListGoogle(ServerErrorType errorType, Dictionary<string, object> p_Dic)
	{
		if(errorType == ServerErrorType.OK)
		{
			if(p_Dic != null)
			{
				// The keys read from p_Dic and from each transaction must exist, because the
				// Dictionary indexer throws on a missing key.
				int count = Convert.ToInt32(p_Dic["transaction_count"]);
				if(count > 0)
				{
					List<object> transactions = p_Dic["transactions"] as List<object>;
					// Replaced on every call, so entries left from an earlier run are discarded.
					transactionProductList = new List<TransactionProduct>();
					
					if(transactions != null)
					{
						for(int i = 0; i < transactions.Count; i++)
						{
							Dictionary<string, object> transaction = transactions[i] as Dictionary<string, object>;
							if(transaction != null)
							{
								TransactionProduct transactionProduct = new TransactionProduct();
								transactionProduct.tid = Convert.ToString(transaction["tid"]);
								transactionProduct.event_id = Convert.ToString(transaction["event_id"]);
								transactionProduct.isSpecialOffer = Convert.ToBoolean(transaction["is_special_offer"]);
								transactionProduct.productId = Convert.ToInt32(transaction["productId"]);
								
								// When the product id is not in the gem table, androidId stays
								// null, no device purchase matches it, and the entry is removed by
								// the signature filter below.
								InAppPurchaseTable data = ShopTable.instance.GetGemTable(transactionProduct.productId);
								if(data != null)
									transactionProduct.androidId = data.androidId;
								
								transactionProductList.Add(transactionProduct);
							}
						}
						
					}
					
					// This handler is only requested when purchaseDataList was non-empty, so the
					// list is read here without a null check.
					if(UnityPluginManager.instance.purchaseDataList.Count > 0)
					{
		        		foreach(GooglePurchase purchaseData in UnityPluginManager.instance.purchaseDataList)
		        		{
		        			for(int i = 0; i < transactionProductList.Count; i++)
		        			{
		        				TransactionProduct transactionProduct = transactionProductList[i];
		        				// If several device purchases share a product id, each matching
		        				// entry ends up with the data of the last one in the plugin list.
		        				if(purchaseData.productId == transactionProduct.androidId)
		        				{
		        					transactionProduct.purchaseToken = purchaseData.purchaseToken;
		        					transactionProduct.signature = purchaseData.signature;
		        					transactionProduct.originalJson = purchaseData.originalJson;
		        				}
		        			}
		        		}
					}

					//반드시 아래서 index 순방향으로 돌리면 리스트 index가 꼬여서 반드시 역방향 루프로 돌리도록 한다.
					for(int i = transactionProductList.Count - 1; i >= 0; i--)
					{
    					// An empty signature means the server listed a transaction that the device
    					// holds no purchase for; removing it in a backward loop keeps the indexes
    					// still to visit valid.
    					if(string.IsNullOrEmpty(transactionProductList[i].signature))
    					{
    						transactionProductList.RemoveAt(i);
    					}
					}
				}
			}
			
			// This check also runs when the count was zero or p_Dic was null. When errorType is
			// not OK nothing runs here, so _callbackFunction is not invoked on that path.
			if(transactionProductList != null && transactionProductList.Count > 0)
				CheckUndoneListGoogle();
			else 
			{
				if (_callbackFunction != null)
                    _callbackFunction();
			}
		}
	}
	
	/// <summary>
	/// Only sends a request on an Android device. It resends the first pending entry with its
	/// stored token and signature; DidPrePurchasedProduct handles the reply and calls back here
	/// while entries remain.
	/// </summary>
	public void CheckUndoneListGoogle()
	{
		if(Application.platform == RuntimePlatform.Android)
		{
			if(transactionProductList.Count > 0)
			{
				TransactionProduct transaction = transactionProductList[0];
				NetworkManager.instance.RequestPurchaseGoogle(transaction.isSpecialOffer, JWWW.instance.myIni.bundleId, transaction.productId, "google", transaction.tid, transaction.purchaseToken, transaction.signature, transaction.originalJson, transaction.event_id, DidPrePurchasedProduct, false);
			}
		}
	}
	
	/// <summary>
	/// Copies App Store prices into ShopTable, then always moves on to Apple recovery, whether or
	/// not the list loaded.
	/// </summary>
	public void DidGetProductItemAppleStore()
	{
		List<StoreKitProduct> list = UnityPluginManager.instance.productList;
        if (list != null)
        {
            for (int i = 0; i < list.Count; ++i)
                ShopTable.instance.SetGemTablePidList(list[i].productIdentifier, list[i].formattedPrice, list[i].currencyCode);
        }

        PrePurchasedProductAppleStore();
	}
	
	/// <summary>
	/// A saved record means DidReadyPurchase started a purchase that the server never confirmed.
	/// The record is read, its product is mapped to the App Store id, a Purchased saved transaction
	/// for that id is looked up, and its receipt is sent for verification. If no transaction
	/// matches, the receipt stays empty and the request is still sent.
	/// </summary>
	public void PrePurchasedProductAppleStore()
	{
		//트랜잭션 남아있으면 구매요청하지말고 바로 서버에다가 영수증 검증 호출하도록 한다.
		if(PlayerPrefs.HasKey("savePurchasedItem"))
		{
			string serializedObject = PlayerPrefs.GetString("savePurchasedItem");
			// The keys TID, specialOffer, productId and eventId are the ones DidReadyPurchase
			// writes.
			Dictionary<string, object> deserializedDic = Json.Deserialize(serializedObject) as Dictionary<string, object>;
			string tid = Convert.ToString(deserializedDic["TID"]);
			bool isSpecialOffer = Convert.ToBoolean(deserializedDic["specialOffer"]);
			int productId = Convert.ToInt32(deserializedDic["productId"]);
			string eventId = Convert.ToString(deserializedDic["eventId"]);
			
			string transactionRecipt = string.Empty;
			string appstoreId = string.Empty;
			
			InAppPurchaseTable data = ShopTable.instance.GetGemTable(productId);
			if(data != null)
				appstoreId = data.appstoreId;

			List<StoreKitTransaction> storeKitTransactionList = UnityPluginManager.instance.GetAllSavedTransactions();
			if(storeKitTransactionList != null)
			foreach(StoreKitTransaction transaction in storeKitTransactionList)
			{
			}
			
			if(storeKitTransactionList != null)
			{
				// The scan runs from the end, so if several transactions match, the last one in
				// the list is used.
				for(int i = storeKitTransactionList.Count - 1; i >= 0; i--)
				{
					if(storeKitTransactionList[i] != null && 
						storeKitTransactionList[i].transactionState == StoreKitTransactionState.Purchased && 
						storeKitTransactionList[i].productIdentifier == appstoreId)
		            {
		                storeKitTransaction = storeKitTransactionList[i];

		                transactionRecipt = storeKitTransactionList[i].base64EncodedTransactionReceipt;
		                break;
		            }
				}
			}
			
			// The reply goes to DidPrePurchasedProduct, which deletes the record whether
			// verification succeeded or failed.
			NetworkManager.instance.RequestPurchaseApple(isSpecialOffer, JWWW.instance.myIni.bundleId, productId, "apple", tid, transactionRecipt, eventId, DidPrePurchasedProduct, false);
		}
		else 
		{
			// With no record there is nothing to recover, so startup finishes here.
			if (_callbackFunction != null)
                _callbackFunction();
		}
	}
	
	/// <summary>
	/// param is the server's success flag. On success, Google consumes and removes the front entry
	/// and continues with the next one, while Apple deletes the record; both call back once done.
	/// On failure, Google and Apple delete the record, consume everything the plugin holds and call
	/// back, so any Google entries still queued are not sent in this run.
	/// </summary>
	void DidPrePurchasedProduct(ServerErrorType errorType, object param)
	{
        NguiController.instance.HideProgressDialog(false);
        bool isPurchase = (bool)param;
		_isTransaction = isPurchase;
			
        // An already-purchased answer counts as a completed transaction for IsTransaction, even
        // when isPurchase is false.
        if(errorType == ServerErrorType.AlreadyPurchasedItem)
    	{
    		_isTransaction = true;
    	}
    	
    	if(isPurchase)
		{
			switch(JWWW.instance.myIni.marketType)
			{
				case JWWW.MyIni.MarketType.GOOGLE_GLOBAL:
					if(transactionProductList.Count > 0)
					{
						TransactionProduct transaction = transactionProductList[0];
						// Consuming by Google id releases the store item, so it stops appearing
						// among the device's unconsumed purchases.
						UnityPluginManager.instance.Consume(null, transaction.androidId);
						transactionProductList.RemoveAt(0);

						if(transactionProductList.Count > 0)
                            CheckUndoneListGoogle();
						else 
						{
							if (_callbackFunction != null)
                                _callbackFunction();
						}
					}
					break;
				case JWWW.MyIni.MarketType.APPSTORE_GLOBAL:
					// The record was the only Apple recovery state, so removing it stops recovery
					// from running again.
					if(PlayerPrefs.HasKey("savePurchasedItem"))
						PlayerPrefs.DeleteKey("savePurchasedItem");
					
					if (_callbackFunction != null)
                        _callbackFunction();
					break;
				case JWWW.MyIni.MarketType.FACEBOOK_CANVAS:
					break;
			}
		}
		else
		{
			switch(JWWW.instance.myIni.marketType)
			{
				case JWWW.MyIni.MarketType.APPSTORE_GLOBAL:
				case JWWW.MyIni.MarketType.GOOGLE_GLOBAL:
					// A failed recovery also drops the saved record, so a rejected purchase does
					// not block new App Store purchases.
					if(PlayerPrefs.HasKey("savePurchasedItem"))
						PlayerPrefs.DeleteKey("savePurchasedItem");
					
					UnityPluginManager.instance.ConsumeAll();
					
					if (_callbackFunction != null)
                        _callbackFunction();
						
					break;
				case JWWW.MyIni.MarketType.FACEBOOK_CANVAS:
					break;
			}
		}
	}
	
	/// <summary>
	/// Clears the previous purchase's bonus state first. Special offers return right after, so they
	/// never pick up shop events. For other products, each shop event active now whose products
	/// contain "ALL" or this product id sets the matching flag and id and is appended to _eventId
	/// in enumeration order. If two events of the same type match, the id field keeps the last one,
	/// while _eventId lists both.
	/// </summary>
	void SetEvent()
	{
		_isBonusGem = false;
		_bonusGemId = null;
		_isFirstBonus = false;
		_firstBonusId = null;
		_eventId = null;

		if (_callbackPurchaseSpecialOffer != null)
			return;			
			
		foreach(KeyValuePair<string, BaseEvent> pair in EventManager.instance.shopEvent)
		{
			// Both bounds are strict, so an event whose start or end equals the current server
			// time is not active.
			if(pair.Value.startTime < JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() && pair.Value.endTime > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
			{
				if(pair.Value.eventType == BaseEvent.EventType.BONUS_TREASURE)
				{
					// _inAppPurchaseTable must be assigned before SetEvent is called;
					// OnClickGemProductButton assigns it first.
					if((pair.Value as BonusTreasure).products.ContainsKey("ALL") || (pair.Value as BonusTreasure).products.ContainsKey(_inAppPurchaseTable.productId.ToString()))
					{
						_isBonusGem = true;
						_bonusGemId = pair.Key;
						
						if(_eventId == null)
						{
							_eventId = pair.Key;
						}
						else
						{
							_eventId += string.Format(",{0}", pair.Key);
						}
					}
				}
				
				if(pair.Value.eventType == BaseEvent.EventType.FIRSTBONUS_TREASURE)
				{
					// Events of this type that do not cover the product skip to the next event.
					if(!(pair.Value as FirstBonusTreasure).products.ContainsKey("ALL") && !(pair.Value as FirstBonusTreasure).products.ContainsKey(_inAppPurchaseTable.productId.ToString()))
						continue;
					
					_isFirstBonus = true;
					_firstBonusId = pair.Key;
					
					if(_eventId == null)
					{
						_eventId = pair.Key;
					}
					else
					{
						_eventId += string.Format(",{0}", pair.Key);
					}
				}
			}
		}
		
	}
	
	/// <summary>
	/// Handler for the link-account button of the guest purchase popups. It closes the popup and,
	/// on mobile stores, opens the login window with guest login disabled. A successful login is
	/// followed by an integration request, and the result is shown as a message. The purchase is
	/// not resumed here.
	/// </summary>
	public void OnClickAccountLinked(object arg)
	{
		PopupManager.instance.Dequeue();
        switch (JWWW.instance.myIni.marketType)
        {
            case JWWW.MyIni.MarketType.APPSTORE_GLOBAL:
            case JWWW.MyIni.MarketType.GOOGLE_GLOBAL:
                GlobalLoginWindow.InitArguments loginArguments = new GlobalLoginWindow.InitArguments();
                loginArguments.cannotChoiceGuest = true;
                loginArguments.cannotChoiceFacebook = false;
                loginArguments.cannotClose = false;
                loginArguments.loginCallback = (type, success) =>
                {
                    if (success)
                    {
						// GID보내주게 됨
                        StartCoroutine(Main.instance.RequestIntegrateGID(type, (errType, dic) =>
                        {
                            // Cleared before HideProgressDialog on both the success and failure
                            // paths of the login.
                            NguiController.instance.skipHideProgressDialog = false;
                            NguiController.instance.HideProgressDialog(false);
                            
                            Main.instance.ResponseIntegrateGID(errType, dic);
                            
                            if (errType == ServerErrorType.OK)
                            {
                                NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.AuthIntegration_Succeed), 5f);
                                WindowManager.instance.PopWindow(null);
                            }
                            else
                            {
                                NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ServerError_AuthIntegrationFail), 5f);
                            }
                        }));
                    }
                    else
                    {	// 구글은 계정 연동시 한번 실패하면 이렇게 동작함. (ERROR_GOOGLE_LOGIN_FAILED) 
						NguiController.instance.skipHideProgressDialog = false;
                       	NguiController.instance.HideProgressDialog(false);
                        NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GameCenter_LoginFail), 5f);
                    }
                };
                	
                // Any open popups are cleared before the login window is pushed.
                if (PopupManager.instance.IsPopupActive())
                    PopupManager.instance.Clear();
                
                GlobalLoginWindow window = WindowManager.instance.PushWindow<GlobalLoginWindow>(loginArguments, true);
                break;
            case JWWW.MyIni.MarketType.FACEBOOK_CANVAS:
            	break;
        }
    }

    /// <summary>
    /// Shows the same success message used after an integration succeeds in OnClickAccountLinked.
    /// </summary>
    public void DidAccountLinked()
    {
        NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.AuthIntegration_Succeed), 5f);
    }
    
    /// <summary>
    /// Second button of the App Store guest popup. It replays the purchase from the fields saved
    /// before that popup opened, with guestPass true so the guest prompt is skipped this time.
    /// </summary>
    public void OnClickPurchase(object arg)
    {
    	PopupManager.instance.Dequeue();
    	OnClickGemProductButton(_inAppPurchaseTable, _callbackPurchaseSpecialOffer, _bundleCashId, true);
    }
	
	/// <summary>
	/// Entry point for buying a gem product or special offer. Google guests only get a popup to
	/// link their account or cancel, and guestPass does not bypass this. App Store guests may link
	/// or buy anyway. Otherwise the purchase state is stored, events are resolved, and the server
	/// is asked for a transaction id for the current market.
	/// </summary>
	public void OnClickGemProductButton(InAppPurchaseTable inAppPurchaseTable, JWWW.DelegateCallbackNoParam callbackPurchaseSpecialOffer = null, string bundleCashId = "", bool guestPass = false)
	{
        if(JWWW.instance.myIni.marketType == JWWW.MyIni.MarketType.GOOGLE_GLOBAL && !Main.instance.IntegrationOK)
        {
            SystemTwoButtonPopup.InitArguments arguments = new SystemTwoButtonPopup.InitArguments();
			arguments.resourceType = BasePopup.ResourceType.NONE;
			arguments.titleText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuestPurchasePopup_Title);
			arguments.descText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuestPurchasePopup_Desc);
			arguments.firstButtonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuestPurchasePopup_accountRink);
            arguments.firstButtonClickHandler = new SystemTwoButtonPopup.FirstButtonClickDelegate(OnClickAccountLinked);
			arguments.secondButtonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuestPurchasePopup_Cancel);
            arguments.secondButtonClickHandler = (arg) =>
            {
            	PopupManager.instance.Dequeue();
            };
        	
			PopupManager.instance.Enqueue<SystemTwoButtonPopup>(arguments, BasePopup.PopupType.SYSTEM);
			return;
        }
        
        // Stored before the App Store guest check so OnClickPurchase can reuse them after the
        // popup.
        _inAppPurchaseTable = inAppPurchaseTable;
        _callbackPurchaseSpecialOffer = callbackPurchaseSpecialOffer;
		_bundleCashId = bundleCashId;

        if (JWWW.instance.myIni.marketType == JWWW.MyIni.MarketType.APPSTORE_GLOBAL && !Main.instance.IntegrationOK && !guestPass)
        {
            TwoButtonPopup.InitArguments arguments = new TwoButtonPopup.InitArguments();
            arguments.resourceType = BasePopup.ResourceType.NONE;
            arguments.titleText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuestPurchasePopupIOS_Title);
            arguments.descText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuestPurchasePopupIOS_Desc);
            arguments.firstButtonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuestPurchasePopupIOS_accountRink);
            arguments.firstButtonClickHandler = new TwoButtonPopup.FirstButtonClickDelegate(OnClickAccountLinked);
            arguments.secondButtonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuestPurchasePopupIOS_Purchase);
            arguments.secondButtonClickHandler = new TwoButtonPopup.SecondButtonClickDelegate(OnClickPurchase);
            
            PopupManager.instance.Enqueue<TwoButtonPopup>(arguments, BasePopup.PopupType.NORMAL);
			return;
        }

		SetEvent();

		// SetEvent has already cleared _eventId, so for special offers the bundle id is the only
		// event id sent.
		if (_callbackPurchaseSpecialOffer != null)
			_eventId = _bundleCashId;
		
		switch(JWWW.instance.myIni.marketType)
		{
			case JWWW.MyIni.MarketType.EDITOR:
				// The editor goes through the same server ready step, using the Google market
				// name.
				NetworkManager.instance.RequestReadyPurchaseGem(_inAppPurchaseTable.productId , "google", _eventId, DidReadyPurchase);
				break;
			case JWWW.MyIni.MarketType.GOOGLE_GLOBAL:
			{
				// Dropping the cached Google list makes the next GetProductItem query the store
				// again, which also reruns Google recovery.
				if (UnityPluginManager.instance.skuList != null)
				{
		            UnityPluginManager.instance.skuList.Clear();
		            UnityPluginManager.instance.skuList = null;
				}

				NetworkManager.instance.RequestReadyPurchaseGem(_inAppPurchaseTable.productId, "google", _eventId, DidReadyPurchase);				
				break;
			}
			case JWWW.MyIni.MarketType.APPSTORE_GLOBAL:
			{
				// An unresolved App Store record blocks a new purchase. The product list is nulled
				// so a later GetProductItem queries the store and reaches
				// DidGetProductItemAppleStore, which runs recovery; the popup's button calls
				// Main.instance.Reload.
				if(PlayerPrefs.HasKey("savePurchasedItem"))
				{
					if(UnityPluginManager.instance.productList != null)
					{
		            	UnityPluginManager.instance.productList.Clear();
		            	UnityPluginManager.instance.productList = null;
					}
					
					SystemOneButtonPopup.InitArguments optionalArguments = new SystemOneButtonPopup.InitArguments();
			        optionalArguments.titleText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Purchase_Error);
			        optionalArguments.resourceType = BasePopup.ResourceType.NONE;
					optionalArguments.buttonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Popup_Confirm);
					optionalArguments.buttonArg = true;
					optionalArguments.descText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Purchase_Reload);
					optionalArguments.buttonClickHandler = (arg) =>
					{
						Main.instance.Reload();
					};
					
					PopupManager.instance.Enqueue<SystemOneButtonPopup>(optionalArguments, BasePopup.PopupType.SYSTEM);
					return;
				}
				else 
					NetworkManager.instance.RequestReadyPurchaseGem(_inAppPurchaseTable.productId, "apple", _eventId, DidReadyPurchase);
					
				break;
			}
			case JWWW.MyIni.MarketType.FACEBOOK_CANVAS:
				// On the Facebook canvas no purchase is started from here; only a message is
				// shown.
				NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_UseMobilePlease), 5f);
				break;
		}
    }

    /// <summary>
    /// Continues after the server's ready step. A non-OK answer or an empty transaction id stops
    /// silently. The record is saved and flushed before the store opens, so an interrupted purchase
    /// can be found at the next start. Each market then leads into the store purchase or straight
    /// into ReadyPurchase.
    /// </summary>
    public void DidReadyPurchase(ServerErrorType errorType, object param)
    {
        if (errorType != ServerErrorType.OK)
        	return;
    
    	_tid = (string)param;

        if (string.IsNullOrEmpty(_tid))
        {
            return;
        }
        
        Dictionary<string, object> serializeDic = new Dictionary<string, object>();
        bool isSpecialOffer = false;
        
        if(_callbackPurchaseSpecialOffer != null)
        	isSpecialOffer = true;
        
        // These four keys are what PrePurchasedProductAppleStore reads back.
        serializeDic.Add("TID", (object)_tid);
        serializeDic.Add("specialOffer", (object)isSpecialOffer);
        serializeDic.Add("productId", (object)(_inAppPurchaseTable.productId));
        serializeDic.Add("eventId", (object)(_eventId));
        
        string serializedObject = Json.Serialize(serializeDic);
		PlayerPrefs.SetString("savePurchasedItem", serializedObject);
		PlayerPrefs.Save();
        
        switch(JWWW.instance.myIni.marketType)
        {
            case JWWW.MyIni.MarketType.EDITOR:
                {
                    // The editor has no store, so it reports success with no error and goes
                    // straight to server verification.
                    ReadyPurchase(true, string.Empty);
                    break;
                }
	        case JWWW.MyIni.MarketType.GOOGLE_GLOBAL:
	        	{
	        		InAppPurchase();
	        		break;
	        	}
	        case JWWW.MyIni.MarketType.APPSTORE_GLOBAL:
	        {
	        	List<StoreKitProduct> list = UnityPluginManager.instance.productList;
	        	
	        	// A null or empty App Store list is loaded first. Errors show a popup, since
	        	// showError is true, and InAppPurchase still runs afterwards.
	        	if ((list == null) || (list != null && list.Count == 0))
	        	{
                    UnityPluginManager.instance.GetInventory(ShopTable.instance.GetGemTablePidList(), ResponseGetInventory, true, InAppPurchase);
	        	}
	        	else
	            {
	            	InAppPurchase();
	            }

                break;
	        }
	        case JWWW.MyIni.MarketType.FACEBOOK_CANVAS:
	        {
	        	InAppPurchase();
	        	
	        	break;
	        }
            default:
                {
                    // For an unlisted market, ReadyPurchase gets false with an empty error, which
                    // does not contain the response-7 text, so the transaction is cancelled on the
                    // server.
                    ReadyPurchase(false, string.Empty);
                    break;
                }

        }
    }
    
    /// <summary>
    /// The popup appears only when showError is set and error is non-null. The callback runs in
    /// every case, so callers continue after a failed inventory query.
    /// </summary>
    public void ResponseGetInventory(bool showError, string error, JWWW.DelegateCallbackNoParam callback)
    {
        if (showError && error != null)
        {
            SystemOneButtonPopup.InitArguments arguments = new SystemOneButtonPopup.InitArguments();
            arguments.titleText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ServerSystemMessage_Waiting_Title);
            arguments.descText = error;
            arguments.buttonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Popup_Confirm);
            arguments.buttonClickHandler = (arg) =>
            {
                PopupManager.instance.Dequeue();
            };

            PopupManager.instance.Enqueue<SystemOneButtonPopup>(arguments, BasePopup.PopupType.SYSTEM);
        }

        if (callback != null)
            callback();
    }

    /// <summary>
    /// Opens the store purchase for the current product, using the store's own id and the server
    /// transaction id; each store reports back through ReadyPurchase. For other market types
    /// nothing happens.
    /// </summary>
    public void InAppPurchase()
    {
        switch (JWWW.instance.myIni.marketType)
        {
            case JWWW.MyIni.MarketType.GOOGLE_GLOBAL:
                UnityPluginManager.instance.Purchase(_inAppPurchaseTable.androidId, _tid, ReadyPurchase);
                break;
            case JWWW.MyIni.MarketType.APPSTORE_GLOBAL:
                UnityPluginManager.instance.Purchase(_inAppPurchaseTable.appstoreId, _tid, ReadyPurchase);
                break;
            case JWWW.MyIni.MarketType.FACEBOOK_CANVAS:
                GameServiceManager.instance.Pay(GameServiceManager.GameServiceType.Facebook, _inAppPurchaseTable.facebookId, _tid, (reception) =>
                {
                    ReadyPurchase(reception.success, reception.error);
                });
				
                break;
        }
    }

    /// <summary>
    /// After GetInventory works, then came here.
    /// </summary>    
    public void ReadyPurchase(bool isOk, string error)
    {
        // Cleared at the start of every outcome. On failure, a response-7 error on Android drops
        // the Google cache and asks for a reload; the same error elsewhere does nothing, and any
        // other error cancels the transaction on the server. On success, the store's proof and the
        // transaction id go to the server, with DidPurchase as the handler.
        NguiController.instance.skipHideProgressDialog = false;
        if (!isOk)
        {
            // Matching is a substring search, so any error text containing "(response: 7" takes
            // this branch.
            if(error.IndexOf("(response: 7") != -1)
            {	//faile to get inventory : Inventory refresh failed: response: 7:Error	//android
            	
            	if(Application.platform == RuntimePlatform.Android)	//android
            	{
            		//아안드로이드의 경우 상품구매할 수 없었을 경우, 흔한 원인은 구글상품리스트를 로컬에 캐싱해놓은 상태에서 서버에 업데이트된 것이 전달되지 않았을 경우이다. 
					if (UnityPluginManager.instance.skuList != null)
					{
			            UnityPluginManager.instance.skuList.Clear();
			            UnityPluginManager.instance.skuList = null;
			        }
            	
					//강제로 프로그램을 재접속하도록 유도한다.
					SystemOneButtonPopup.InitArguments optionalArguments = new SystemOneButtonPopup.InitArguments();
			        optionalArguments.titleText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Purchase_Error);
			        optionalArguments.resourceType = BasePopup.ResourceType.NONE;
					optionalArguments.buttonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Popup_Confirm);
					optionalArguments.buttonArg = true;
					optionalArguments.descText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Purchase_Reload);
					optionalArguments.buttonClickHandler = (arg) =>
					{
						Main.instance.Reload();
					};
					
					PopupManager.instance.Enqueue<SystemOneButtonPopup>(optionalArguments, BasePopup.PopupType.SYSTEM);
            	}
            }
            else
            {
                NetworkManager.instance.RequestCancelPurchase(_tid, CancelPurchase);
            }
        }
        else
        {
            bool isSpecialOffer = false;

            // The special-offer event id is applied again here because the purchase can also be
            // resumed through OnClickPurchase.
            if (_callbackPurchaseSpecialOffer != null)
            {
            	isSpecialOffer = true;
                _eventId = _bundleCashId;
            }

            switch (JWWW.instance.myIni.marketType)
            {
                case JWWW.MyIni.MarketType.EDITOR:
                    NetworkManager.instance.RequestPurchaseGoogle(isSpecialOffer, JWWW.instance.myIni.bundleId, _inAppPurchaseTable.productId, "google", _tid, string.Empty, string.Empty, string.Empty, _eventId, DidPurchase, true);
                    break;
                case JWWW.MyIni.MarketType.GOOGLE_GLOBAL:
                {
                    GooglePurchase tmpPurchase = UnityPluginManager.instance.currentPurchaseData;
                    // With no current Google purchase data, no request is sent, so neither
                    // DidPurchase nor CancelPurchase runs and the saved record stays in
                    // PlayerPrefs.
                    if (null != tmpPurchase)        // Case Success.
                    {
                        NetworkManager.instance.RequestPurchaseGoogle(isSpecialOffer, JWWW.instance.myIni.bundleId, _inAppPurchaseTable.productId, "google", _tid, tmpPurchase.purchaseToken, tmpPurchase.signature, tmpPurchase.originalJson, _eventId, DidPurchase, false);
                    }

                    break;
                }
                case JWWW.MyIni.MarketType.APPSTORE_GLOBAL:
                {
	                if(UnityPluginManager.instance.transactionData != null)
	                {
						// The App Store receipt from the finished transaction is the proof; if
						// there is no transaction, the server transaction is cancelled instead.
						NetworkManager.instance.RequestPurchaseApple(isSpecialOffer, JWWW.instance.myIni.bundleId, _inAppPurchaseTable.productId, "apple", _tid, UnityPluginManager.instance.transactionData.base64EncodedTransactionReceipt, _eventId, DidPurchase, false);
	                }
					else 
						NetworkManager.instance.RequestCancelPurchase(_tid, CancelPurchase);
	                    
                    break;
                }
                case JWWW.MyIni.MarketType.FACEBOOK_CANVAS:
                {
                    // The Facebook signed request from the last payment is the proof; if there is
                    // none, the transaction is cancelled.
                    if (GameServiceManager.instance.lastPayReception != null)
                        NetworkManager.instance.RequestPurchaseFacebook(isSpecialOffer, JWWW.instance.myIni.bundleId, _inAppPurchaseTable.productId, "facebook", _tid, GameServiceManager.instance.lastPayReception.signed_request, _eventId, DidPurchase, false);
                    else
                        NetworkManager.instance.RequestCancelPurchase(_tid, CancelPurchase);
                    
                    break;
                }
            }
        }
    }
    
    /// <summary>
    /// Handles the server's cancel reply, and only the boolean param decides the outcome. On
    /// success it deletes the record on iPhone, shows the cancel message and re-enables touch on an
    /// open special-offer popup or shop window. On failure nothing happens.
    /// </summary>
    void CancelPurchase(ServerErrorType errorType, object param)
    {
    	bool isSuccess = (bool)param;
    	
    	if(isSuccess)
    	{
    		// Only iPhone deletes the record here; a record left on other platforms is overwritten
    		// by the next DidReadyPurchase.
    		if(Application.platform == RuntimePlatform.IPhonePlayer && PlayerPrefs.HasKey("savePurchasedItem"))
			{
				PlayerPrefs.DeleteKey("savePurchasedItem");
			}
			
			NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_PurchaseCancel), 5f);
			
			if(PopupManager.instance.IsPopupActive() && PopupManager.instance.curPopup is SpecialOfferPopup)
			{
				(PopupManager.instance.curPopup as SpecialOfferPopup).SetTouchEnable(true);
			}
			
			if(WindowManager.instance.IsWindowActive() && WindowManager.instance.curWindow is ShopWindow)
			{
				WindowManager.instance.GetWindow<ShopWindow>().SetTouchEnable(true);
			}
    	}
    }

    /// <summary>
    /// Handles the server's final verification. The record is deleted first, whatever the outcome.
    /// On success the goods are granted, bonuses and analytics are handled, the shop is refreshed,
    /// and the store item is consumed. On failure the UI is re-enabled and the server's error
    /// message is shown.
    /// </summary>
    void DidPurchase(ServerErrorType errorType, object param)
    {
        NguiController.instance.HideProgressDialog(false);

		if(PlayerPrefs.HasKey("savePurchasedItem"))
		{
			PlayerPrefs.DeleteKey("savePurchasedItem");
		}

        // Success or Fail.
        bool isPurchase = (bool)param;
        if (isPurchase)
        {
			// VIP points are added only when the product carries a positive amount.
			if (_inAppPurchaseTable != null && _inAppPurchaseTable.vipPoint > 0)
				Main.instance.myPlayerDataManager.playerData.vipData.AddVipPoint(_inAppPurchaseTable.vipPoint);
			
			if(_inAppPurchaseTable != null && JWWW.instance.myIni.useStatistic)
			{	//구매완료한 Gem의 가격단위와 지급된 Gem수량을 이벤트화 하여 마케팅 통계 분석하는데 활용한다.
				// The table's price text, trimmed of spaces, is passed as the value of the tracked
				// purchase event.
				string priceWon = _inAppPurchaseTable.price.Trim();
				
				//Gem구매금액이 한 트랙킹 키값의 허용범위를 초과할 경우 새로운 키값으로 전환이 필요하다.
				Main.instance.myPlayerDataManager.userGemTrackingCount = FiveRocksManager.instance.GetUsedGemTrackingCount();
				
				FiveRocksManager.instance.TrackPurchase(_inAppPurchaseTable);

				AppsFlyer.setCurrencyCode(_inAppPurchaseTable.currencyCode);
			
				AppsFlyer.trackEvent("purchase", priceWon);

				GoogleConversionTracking.reportWithConversionId("YOUR_CONVERSION_ID", priceWon);
				
			}
			
            // Special offers leave the granting to their own callback; gems and event bookkeeping
            // below apply only to gem products.
            if (_callbackPurchaseSpecialOffer != null)
            {
                NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_GiveItem), 5f);
                _callbackPurchaseSpecialOffer();
            }
            else
            {
                // Gems are added locally only after the server confirmed the purchase.
                Main.instance.myPlayerDataManager.playerData.basicData.AddGems(_inAppPurchaseTable.gems);
                
                FiveRocksManager.instance.TrackEarnGem(FiveRocksManager.GEM_EARN_TYPE.PURCHASE, _inAppPurchaseTable.gems, _eventId);

                NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_GiveGem), 5f);

                // Removing the first-bonus event means SetEvent cannot match it again in this
                // session.
                if (_firstBonusId != null)
                    EventManager.instance.shopEvent.Remove(_firstBonusId);
                
                if (_bonusGemId != null)
                {
                	// Only bonus events whose type is "discount" lose this product's key. An event
                	// that covers the product through "ALL" still matches it on the next purchase.
                	if (EventManager.instance.shopEvent.ContainsKey(_bonusGemId) && EventManager.instance.shopEvent[_bonusGemId].type == "discount")
						(EventManager.instance.shopEvent[_bonusGemId] as BonusTreasure).products.Remove(_inAppPurchaseTable.productId.ToString());
                }

                // Either bonus flag from SetEvent updates the event mark, shows the bonus message
                // and refreshes the inbox at once.
                if (_isFirstBonus || _isBonusGem)
                {
                    NguiController.instance.buildHud.GetComponent<BuildHud>().CheckEventMark();
                    NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_BonusGem), 5f);

					//보너스젬 증정일 경우 우편함 즉시 갱신
					Main.instance.myPlayerDataManager.playerData.inboxData.RefreshServerInboxData(NguiController.instance.buildHud.GetComponent<BuildHud>().CheckInboxCount, true);
				}

				//월정액 젬 샵은 리프레쉬하지 않고, 팝업창을 닫고, 샵창상단을 갱신해준다.
				if(_inAppPurchaseTable.productId == 100000000 ||
					_inAppPurchaseTable.productId == 100000030)
				{	
					// For these two product ids, the card's end time is also requested from the
					// server, and that reply later refetches limited events and refreshes the shop
					// once more.
					ShopWindow shopWindow = WindowManager.instance.GetWindow<ShopWindow>();
					shopWindow.CloseMonthlySubWindow();	//월정액 서브창 닫기
					shopWindow.SetResources();			//탭 AP/GEM 텍스트 갱신
					shopWindow.ResetShopList();			//상점메뉴 스팀 갱신
					RequestMonthlyCardRemainTime();
				}
                else
                {	//일반적인 젬 상품의 경우
					// Other gem products refresh resources, the VIP frame, the list and the
					// current category's sub-window.
					ShopWindow shopWindow = WindowManager.instance.GetWindow<ShopWindow>();
					shopWindow.SetResources();
					shopWindow.SetVipFrame();
					shopWindow.ResetShopList();
					shopWindow.SetSubWindow(shopWindow.curCategory);
                }
            }

            // Consumption runs after the grant for gem products and special offers alike: Google
            // by the purchase's product id, Apple by the transaction identifier, and Facebook
            // needs none.
            switch(JWWW.instance.myIni.marketType)
            {
                case JWWW.MyIni.MarketType.GOOGLE_GLOBAL:
                {
                    GooglePurchase tmpPurchase = UnityPluginManager.instance.currentPurchaseData;
                    if (tmpPurchase != null)
                        UnityPluginManager.instance.Consume(null, tmpPurchase.productId);

                    break;
                }
                
                case JWWW.MyIni.MarketType.APPSTORE_GLOBAL:
                {
	                if(UnityPluginManager.instance.transactionData != null)
	                {
						UnityPluginManager.instance.Consume(null, UnityPluginManager.instance.transactionData.transactionIdentifier);
	                }
                    break;
                }
                case JWWW.MyIni.MarketType.FACEBOOK_CANVAS:
                    break;
            }
        }
        else
        {
        	// A failed special offer re-enables and then closes its popup; otherwise the shop
        	// window's touch is restored.
        	if (_callbackPurchaseSpecialOffer != null)
			{			
				if(PopupManager.instance.IsPopupActive())
				{
					if(PopupManager.instance.curPopup is SpecialOfferPopup)
					{	
						(PopupManager.instance.curPopup as SpecialOfferPopup).SetTouchEnable(true);
					}
				}
				
				PopupManager.instance.Dequeue();
			}
			else if(WindowManager.instance.IsWindowActive())
			{
				if(WindowManager.instance.curWindow is ShopWindow)
				{	
					WindowManager.instance.GetWindow<ShopWindow>().SetTouchEnable(true);
				}
			}
			
            // The error popup's text comes from the server error type, so each failure code shows
            // its own message.
            SystemOneButtonPopup.InitArguments optionalArguments = new SystemOneButtonPopup.InitArguments();
	        optionalArguments.titleText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Purchase_Error);
	        optionalArguments.resourceType = BasePopup.ResourceType.NONE;
			optionalArguments.buttonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Popup_Confirm);
			optionalArguments.buttonArg = true;
            optionalArguments.descText = NetworkManager.instance.GetErrorMessage(errorType);
            optionalArguments.buttonClickHandler = (arg) =>
            {
            	PopupManager.instance.Dequeue();
            };
			
			PopupManager.instance.Enqueue<SystemOneButtonPopup>(optionalArguments, BasePopup.PopupType.SYSTEM);
        }
    }
    
    /// <summary>
    /// Asks the server for purchase info; the reply goes to ResponseMonthlyCardRemainTime.
    /// </summary>
    void RequestMonthlyCardRemainTime()
    {
		NetworkManager.instance.RequestPurchaseInfo(ResponseMonthlyCardRemainTime);
    }
    
    /// <summary>
    /// On an error the server message is shown and nothing more is refreshed. Otherwise the card
    /// end time is stored in the player data, and the limited event list is fetched again, with
    /// RefreshEventShopWindow called when it arrives.
    /// </summary>
    void ResponseMonthlyCardRemainTime(ServerErrorType errorType, object p_dic)
    {
        if (errorType != ServerErrorType.OK)
        {
            NetworkManager.instance.ShowSystemMessageServerError(errorType, 5f);
            return;
        }

        Dictionary<string, object> dic = p_dic as Dictionary<string, object>;
		long endTime = dic.GetLong("MONTHLYCARD_END_TIME");
		Main.instance.myPlayerDataManager.playerData.basicData.monthlyCardEndTime = endTime;
		
		//구매를 하면 다시 새로운 급부품이미지를 가져와야 하므로 처리해준다.
		EventManager.instance.FetchLimitedEventList(RefreshEventShopWindow);
    }
    
    /// <summary>
    /// Refreshes the shop's resources, list and current category, updates the event mark and
    /// reloads the inbox after the limited events were fetched again.
    /// </summary>
    void RefreshEventShopWindow()
    {
    	ShopWindow shopWindow = WindowManager.instance.GetWindow<ShopWindow>();
		shopWindow.SetResources();
		shopWindow.ResetShopList();
		shopWindow.SetSubWindow(shopWindow.curCategory);
		NguiController.instance.buildHud.GetComponent<BuildHud>().CheckEventMark();

		//우편함 즉시 갱신
		Main.instance.myPlayerDataManager.playerData.inboxData.RefreshServerInboxData(NguiController.instance.buildHud.GetComponent<BuildHud>().CheckInboxCount, true);
    }
    
    /// <summary>
    /// One pending Google purchase to resend: the server supplies tid, event_id, isSpecialOffer and
    /// productId, ShopTable supplies androidId, and the device purchase supplies the token,
    /// signature and original JSON. Only the Google recovery path fills it in this class.
    /// </summary>
    public class TransactionProduct
    {
        public string tid { get; set; }
        public string event_id { get; set; }
        public bool isSpecialOffer { get; set; }
        public int productId { get; set; }
        public string androidId { get; set; }
        public string appstoreId { get; set; }
        public string purchaseToken { get; set; }
        public string signature { get; set; }
        public string originalJson { get; set; }
        public string transactionIdentifier { get; set; }
        public string transactionReceipt { get; set; }
    }
    
    public class StroeSkuInfo
    {
        public string productId { get; set; }
        public int price { get; set; }
    }
}
