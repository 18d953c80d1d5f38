/*
 * Runs in-app purchases for the active market type: it loads store prices, replays purchases the
 * server still lists as unfinished, starts new purchases and grants their rewards once the server
 * confirms them. A new purchase moves from OnClickGemProductButton to a server ready request, then
 * to DidReadyPurchase, which keeps the transaction id, then InAppPurchase to the store, then
 * ReadyPurchase with the store's answer, and finally to DidPurchase or CancelPurchase with the
 * server's verdict. The product, bonus-event ids, special-offer callback and transaction id are
 * kept in fields between these steps, and each new call overwrites them. Before the store step a
 * JSON record of the purchase is saved in PlayerPrefs under "savePurchasedItem", and DidPurchase
 * removes it whatever the outcome. GetProductItem shares _callbackFunction with the
 * unfinished-purchase chain, which runs it when that chain ends.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using RenriVo.AssistantSystem.J;
using RenriVo.Controller;
using RenriVo.GUI;

namespace RenriVo
{
	namespace Manager
	{
		public class IAPManager : MonoBehaviour
		{
			/// <summary>
			/// Awake publishes the component here and OnDestroy clears it, so other code reaches it
			/// through instance only while the object exists.
			/// </summary>
			public static IAPManager instance = null;
			/// <summary>
			/// One unfinished purchase rebuilt from the server's undone list; the ids come from the
			/// server entry and the local gem table, and the token, signature and original JSON are
			/// filled from the matching Google purchase.
			/// </summary>
			public class TransactionProduct
			{
				public string tid { get; set; }
				public string event_id { get; set; }
				public int productId { get; set; }
				public Base.InAppPurchaseTable.ProductType productType {get; set;}
				public  string androidId { get; set; }
				public string appstoreId { get; set;}
				public string windowsStoreId { get; set; }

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
			/// <summary>
			/// Product row of the purchase in progress, set by OnClickGemProductButton and read by
			/// SetEvent, InAppPurchase, ReadyPurchase and DidPurchase.
			/// </summary>
			Base.InAppPurchaseTable _inAppPurchaseTable = null;
			/// <summary>
			/// Bonus-event flags and ids for the current product, cleared and refilled by SetEvent
			/// before each purchase request.
			/// </summary>
			bool _isFirstBonus = false;
			bool _isBonusGem = false;
			string _firstBonusId = null;
			string _bonusGemId = null;
			/// <summary>
			/// Comma-separated list of matching event keys; for example, keys "a" then "b" give
			/// "a,b". Bundle-type products replace it with _bundleCashId.
			/// </summary>
			string _eventId = null;

			/// <summary>
			/// Run once the product-list load has finished, including any replay of unfinished
			/// purchases that the load starts.
			/// </summary>
			Action _callbackFunction = null;
			/// <summary>
			/// Non-null only during a special-offer purchase; it skips the bonus-event lookup in
			/// SetEvent, sets specialOffer in the saved record, and in DidPurchase takes the place
			/// of the direct gem grant.
			/// </summary>
			Action _callbackPurchaseSpecialOffer = null;

			/// <summary>
			/// Queue of unfinished purchases to replay; its head is sent to the server and removed
			/// after a successful reply, so entries go one at a time in server order.
			/// </summary>
			List<TransactionProduct> transactionProductList = null;
			/// <summary>
			/// Used as the event id for special offer, booster pack, hero pack and monthly card
			/// products instead of the bonus-event list.
			/// </summary>
			string _bundleCashId = null;

			/// <summary>
			/// Transaction id issued by the server's ready request; it is passed to the store
			/// purchase and to the confirm and cancel requests.
			/// </summary>
			string _tid = string.Empty;
			List<string> _products = new List<string> ();
			
			/// <summary>
			/// Set from the outcome of each replayed purchase; an already-purchased error from the
			/// server also counts as done.
			/// </summary>
			bool _isTransaction = false;
			public bool IsTransaction{
				set{_isTransaction = value;}
				get{return _isTransaction;}
			}

			void Awake()
			{
				instance = this;
			}

			void OnDestroy()
			{
				instance = null;
			}
			
			/// <summary>
			/// Loads store prices for the market, then runs callbackFunction. On Google with no
			/// cached SKU list it asks the plugin for the inventory of the gem table's pids, and
			/// DidGetProductItemGoogle continues from there, possibly replaying unfinished
			/// purchases before the callback. With a cached list the prices go straight into the
			/// shop table. The App Store branch returns without running the callback.
			/// </summary>
			public void GetProductItem(Action callbackFunction)
			{
				_callbackFunction = callbackFunction;
				switch(JWWW.instance.myIni.marketType)
				{
				case JWWW.MyIni.MarketType.GOOGLE_GLOBAL:
				{
					var skuList = UnityPluginManager.instance.skuList;
					if(skuList == null)
					{
						var array = Base.ShopTable.instance.GetGemTablePidList();
						// Both handlers go to the plugin; ResponseGetInventory shows an error
						// popup when told to and then runs the callback it is given.
						UnityPluginManager.instance.GetInventory(array, ResponseGetInventory, false, DidGetProductItemGoogle);
					}
					else
					{
						// A cached list means prices were already fetched, so they are copied into
						// the shop table without a new store query.
						for(int i=0; i<skuList.Count; ++i)
						{
							Base.ShopTable.instance.SetGemTablePidList(skuList[i].productId, skuList[i].price, skuList[i].priceCurrencyCode);
						}
						if(_callbackFunction != null)
						{	
							_callbackFunction();
						}
					}

					break;
				}
				case JWWW.MyIni.MarketType.APPSTORE_GLOBAL:
				{ 
					break;
				}
				case JWWW.MyIni.MarketType.WINDOWS_STORE:
				{
					DidGetProductItemWindowsStore();
					break;
				}
				case JWWW.MyIni.MarketType.FACEBOOK_CANVAS:
				case JWWW.MyIni.MarketType.EDITOR:
				{
					if(_callbackFunction != null)
					{	
						_callbackFunction();
					}
					break;
				}
				}
			}

			public void DidGetProductItemWindowsStore()
			{
				if(_callbackFunction != null)
				{	
					_callbackFunction();
				}
			}
			
			/// <summary>
			/// Copies the fetched prices into the shop table, skipping null entries, then checks
			/// the plugin's owned-purchase list. If that list holds any purchase, the server is
			/// asked for its unfinished transactions, which continue in
			/// DidUndoneListGoogleAndWindowsStore; otherwise the callback runs at once.
			/// </summary>
			public void DidGetProductItemGoogle()
			{
				var skuList = UnityPluginManager.instance.skuList;
				if(skuList != null)
				{
					for(int i=0; i<skuList.Count; ++i)
					{
						if(skuList[i] != null) Base.ShopTable.instance.SetGemTablePidList(skuList[i].productId, skuList[i].price, skuList[i].priceCurrencyCode);
						
					}
				}
				
				if(UnityPluginManager.instance.purchaseDataList != null)
				{
					if(UnityPluginManager.instance.purchaseDataList.Count > 0)
					{
						// The callback is not run here; the undone-list reply decides when it
						// runs.
						NetworkManager.instance.RequestProcessUndoneList("google", DidUndoneListGoogleAndWindowsStore);
					}
					else
					{
						if(_callbackFunction != null)
						{	
							_callbackFunction();
						}
					}
				}
				else
				{
					if(_callbackFunction != null)
					{	
						_callbackFunction();
					}
				}
			}

			/// <summary>
			/// Rebuilds the replay queue from the server's unfinished transactions and matches each
			/// one to an owned Google purchase by androidId, copying the purchase's token,
			/// signature and original JSON. Entries with no match keep an empty signature and are
			/// removed, so only purchases the device still owns are replayed. On a server error
			/// nothing happens, and the callback does not run either.
			/// </summary>
			public void DidUndoneListGoogleAndWindowsStore(ServerErrorType errorType, Dictionary<string, object> p_Dic)
			{
				if(errorType == ServerErrorType.NONE)
				{
					if(p_Dic != null)
					{
						// transaction_count must be present in the reply. A count of zero means
						// the server has nothing pending, and every owned purchase is consumed
						// instead of replayed.
						int transactionCount = Convert.ToInt32(p_Dic["transaction_count"]);
						if(transactionCount > 0)
						{
							var listData = p_Dic["transactions"] as List<object>;
							// The queue is replaced only when the count is positive.
							transactionProductList = new List<TransactionProduct>();
							if(listData != null)
							{
								for(int i=0; i<listData.Count; ++i)
								{
									var items = listData[i] as Dictionary<string, object>;
									if(items != null)
									{
										var transitionProd = new TransactionProduct();
										if(items.ContainsKey("tid"))
											transitionProd.tid = Convert.ToString(items["tid"]);
										if(items.ContainsKey("event_id"))
											transitionProd.event_id = Convert.ToString(items["event_id"]);
										if(items.ContainsKey("productType"))
											transitionProd.productType = (Base.InAppPurchaseTable.ProductType)Enum.Parse(typeof(Base.InAppPurchaseTable.ProductType), items["productType"].ToString());
											if(items.ContainsKey("productId"))
											transitionProd.productId = Convert.ToInt32(items["productId"]);
										
										// androidId comes from the local gem table, not from the
										// server; if the table has no row for the id it stays null
										// and the entry cannot match any purchase.
										var table = Base.ShopTable.instance.GetGemTable(transitionProd.productId);
										if(table != null)
										{
											transitionProd.androidId = table.androidId;	
										}
										
										transactionProductList.Add(transitionProd);
									}
								}
							}
							
							if(UnityPluginManager.instance.purchaseDataList.Count > 0)
							{
								foreach(GooglePurchase value in UnityPluginManager.instance.purchaseDataList)
								{
									for(int i=0;i<transactionProductList.Count;++i)
									{
										var prod = transactionProductList[i];
										// Several server entries with the same androidId all
										// receive the same purchase data.
										if(value.productId == prod.androidId)
										{
											prod.purchaseToken = value.purchaseToken;
											prod.signature = value.signature;
											prod.originalJson = value.originalJson;
										}
									}
								}	
							}

							// Walks backwards so that RemoveAt doesn't shift entries that have not
							// been checked yet.
							for(int i=transactionProductList.Count-1;i>=0;--i){
								if(string.IsNullOrEmpty(transactionProductList[i].signature)){
									transactionProductList.RemoveAt(i);
								}
							}
						}
						else
						{
							// Owned purchases are consumed, so they no longer appear in
							// purchaseDataList and the next load won't ask the server again.
							UnityPluginManager.instance.ConsumeAll();
						}
					}
					
					// A non-empty queue starts the replay, and the callback then runs only when
					// DidPrePurchasedProduct drains it.
					if(transactionProductList != null && transactionProductList.Count > 0)
					{
						CheckUndoneListGoogle();
					}
					else
					{
						if(_callbackFunction != null)
						{	
							_callbackFunction();
						}
					}
				}
			}


			/// <summary>
			/// Sends the head of the queue to the server as a Google purchase with its stored token
			/// and signature. It only does so on an Android device; elsewhere the chain stops here
			/// and the callback does not run.
			/// </summary>
			void CheckUndoneListGoogle()
			{
				if(UnityEngine.Application.platform == RuntimePlatform.Android)
				{
					if(transactionProductList.Count > 0)
					{
						var product = transactionProductList[0];
						// The reply goes to DidPrePurchasedProduct, which removes this head and
						// calls back here for the next one.
						NetworkManager.instance.RequestPurchaseGoogle(product.productType, JWWW.instance.myIni.bundleId, product.productId, "google", product.tid, 
                            product.purchaseToken, product.signature, product.originalJson, product.event_id, DidPrePurchasedProduct);
					}
				}
			}

			/// <summary>
			/// Windows counterpart that sends the head's receipt, only on the three WSA player
			/// platforms; it is reached from DidPrePurchasedProduct after a Windows entry has been
			/// removed.
			/// </summary>
			void CheckUndoneListWindowsStore()
			{
				switch(UnityEngine.Application.platform)
				{
				case RuntimePlatform.WSAPlayerARM:
				case RuntimePlatform.WSAPlayerX64:
				case RuntimePlatform.WSAPlayerX86: 
				{
					if(transactionProductList.Count > 0)
					{
						var product = transactionProductList[0];
						NetworkManager.instance.RequestPurchaseWindows(product.productType, JWWW.instance.myIni.bundleId, product.productId, "windowsstore", product.tid, 
							                                               product.transactionReceipt, product.event_id, DidPrePurchasedProduct);
					}
					break;
				}
				}
			}
			public void DidGetProductItemAppleStore()
			{
			}
			
			public void PrePurchasedProductAppleStore()
			{
			}

			/// <summary>
			/// Reply to one replayed purchase. On success the Google or Windows head is consumed in
			/// the store and removed, and the next head is sent until the queue is empty, when the
			/// callback runs; for example, three queued entries give three server round trips and
			/// one callback. On failure every owned purchase is consumed and the callback runs,
			/// which ends the replay.
			/// </summary>
			void DidPrePurchasedProduct(ServerErrorType errorType, object param)
			{
				NguiController.instance.HideProgressDialog();
				// param must be a boxed bool; any other value makes this cast throw.
				bool success = (bool)param;
				_isTransaction = success;
				
				// An already-purchased error marks IsTransaction as done, but the branch below
				// follows param alone.
				if(errorType == ServerErrorType.AlreadyPurchasedItem)
				{
					_isTransaction = true;
				}
				if(success)
				{
					switch(JWWW.instance.myIni.marketType)
					{
					case JWWW.MyIni.MarketType.GOOGLE_GLOBAL:
					{
						if(transactionProductList.Count > 0)
						{
							var product = transactionProductList[0];
							// Consume gets the androidId taken from the gem table, and the entry
							// leaves the queue before the next request is sent.
							UnityPluginManager.instance.Consume(null, product.androidId);
							transactionProductList.RemoveAt(0);
							if(transactionProductList.Count > 0)
							{
								CheckUndoneListGoogle();
							}
							else
							{
								if(_callbackFunction != null)
								{	
									_callbackFunction();
								}
							}
						}
						break;
					}
					case JWWW.MyIni.MarketType.APPSTORE_GLOBAL:
					{
						// On the App Store, success only drops the saved record and runs the
						// callback.
						if(PlayerPrefs.HasKey("savePurchasedItem"))
						{
							PlayerPrefs.DeleteKey("savePurchasedItem");
						}

						if(_callbackFunction != null)
						{	
							_callbackFunction();
						}
						
						break;
					}
					case JWWW.MyIni.MarketType.WINDOWS_STORE:
					{
						if(transactionProductList.Count > 0)
						{
							var product = transactionProductList[0];
							UnityPluginManager.instance.Consume(null, product.windowsStoreId);
							transactionProductList.RemoveAt(0);
							if(transactionProductList.Count > 0)
							{
								CheckUndoneListWindowsStore();
							}
							else
							{
								if(_callbackFunction != null)
								{	
									_callbackFunction();
								}
							}
						}
						break;
					}
					case JWWW.MyIni.MarketType.FACEBOOK_CANVAS:
						break;
					}

				}
				else
				{
					switch(JWWW.instance.myIni.marketType)
					{
					case JWWW.MyIni.MarketType.GOOGLE_GLOBAL:
					case JWWW.MyIni.MarketType.APPSTORE_GLOBAL:
					{
						if(PlayerPrefs.HasKey("savePurchasedItem"))
						{
							PlayerPrefs.DeleteKey("savePurchasedItem");
						}
						// Consuming every owned purchase means a rejected transaction is not
						// offered for replay on the next load.
						UnityPluginManager.instance.ConsumeAll();	
						
						if(_callbackFunction != null)
						{	
							_callbackFunction();
						}
						break;
					}
					case JWWW.MyIni.MarketType.WINDOWS_STORE:
					{
						UnityPluginManager.instance.ConsumeAll();
						
						if(_callbackFunction != null)
						{	
							_callbackFunction();
						}
						break;
					}
					}
				}
			}

			/// <summary>
			/// Works out which running shop events apply to the chosen product. An event applies
			/// when its start is before the current server time, its end is after it, and its
			/// product map contains "ALL" or the product id as a string. Special-offer purchases
			/// skip the lookup and keep all flags cleared. It must run after _inAppPurchaseTable is
			/// set, because the lookup reads its productId.
			/// </summary>
			void SetEvent()
			{
				_isBonusGem = false;
				_bonusGemId = null;
				_isFirstBonus = false;
				_firstBonusId = null;
				_eventId = null;

				if(_callbackPurchaseSpecialOffer != null)
					return;

				foreach(var shopBonusEvent in EventManager.instance.shopEvent)
				{
					// Both bounds are strict, so an event is not active at exactly its start or
					// end timestamp.
					if(shopBonusEvent.Value.startTime < JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() && shopBonusEvent.Value.endTime > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
					{
						if(shopBonusEvent.Value.eventType == Base.Event.BaseEvent.EventType.BONUS_TREASURE)
						{
							if((shopBonusEvent.Value as Base.Event.BonusTreasure).products.ContainsKey("ALL") || (shopBonusEvent.Value as Base.Event.BonusTreasure).products.ContainsKey(_inAppPurchaseTable.productId.ToString()))
							{
								_isBonusGem 	= true;
								// With several matching bonus events, the last one met in the
								// dictionary becomes _bonusGemId, while every one is appended to
								// _eventId.
								_bonusGemId 	= shopBonusEvent.Key;
								if(_eventId == null)
								{
									_eventId = shopBonusEvent.Key;
								}
								else
								{
									_eventId += string.Format(",{0}", shopBonusEvent.Key);
								}
							}
						}
						if(shopBonusEvent.Value.eventType == Base.Event.BaseEvent.EventType.FIRSTBONUS_TREASURE)
						{
							if((shopBonusEvent.Value as Base.Event.FirstBonusTreasure).products.ContainsKey("ALL") || (shopBonusEvent.Value as Base.Event.FirstBonusTreasure).products.ContainsKey(_inAppPurchaseTable.productId.ToString()))
							{
								_isFirstBonus 	= true;
								_firstBonusId 	= shopBonusEvent.Key;
								if(_eventId == null)
								{
									_eventId = shopBonusEvent.Key;
								}
								else
								{
									_eventId += string.Format(",{0}", shopBonusEvent.Key);
								}
							}
						}
					}
				}
			}
			
			/// <summary>
			/// First button of the guest-purchase popup. It closes the popup and, on Google or the
			/// App Store, opens the login window with guest login disabled so that the account can
			/// be linked; the login result goes to GameServiceLoginResultCallback.
			/// </summary>
			public void OnClickAccountLinked(object arg)
			{
				GUI.BaseSystem.PopupManager.instance.Dequeue ();
				switch(JWWW.instance.myIni.marketType)
				{
				case JWWW.MyIni.MarketType.GOOGLE_GLOBAL:
				case JWWW.MyIni.MarketType.APPSTORE_GLOBAL:
				{
					// Any popup still shown after the dequeue is cleared before the login window
					// is pushed.
					if(GUI.BaseSystem.PopupManager.instance.IsPopupActive())
					{
						GUI.BaseSystem.PopupManager.instance.Clear();
					}

					GUI.Windows.GlobalLoginWindow.InitArguments arguments = new GUI.Windows.GlobalLoginWindow.InitArguments ();
					arguments.cannotChoiceGuest = true;
					arguments.cannotChoiceFacebook = false;
					arguments.cannotClose = false;
					arguments.showTermOfService = false;
					arguments.loginCallback = GameServiceLoginResultCallback;
					GUI.BaseSystem.WindowManager.instance.PushWindow<GUI.Windows.GlobalLoginWindow> (arguments, true);
					break;
				}
				case JWWW.MyIni.MarketType.FACEBOOK_CANVAS:
				case JWWW.MyIni.MarketType.WINDOWS_STORE:
					break;
				}	
			}

			/// <summary>
			/// On login success it runs the integration coroutine, whose reply hides the progress
			/// dialog, hands the result to Main, and on success shows a message and pops the login
			/// window. On login failure it only hides the dialog and shows a login-failure message.
			/// In each path skipHideProgressDialog is reset before the dialog is hidden.
			/// </summary>
			void GameServiceLoginResultCallback(GameService.GameServiceManager.GameServiceType type, bool success){
				if (success) {
					StartCoroutine (Controller.Main.instance.RequestIntegrateGID (type, delegate(ServerErrorType errType, Dictionary<string, object> dic) {
						NguiController.instance.skipHideProgressDialog = false;
						NguiController.instance.HideProgressDialog ();

						Controller.Main.instance.ResponseIntegrateGID (errType, dic);
						if(errType == ServerErrorType.NONE)
						{
							NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.AuthIntegration_Succeed), 5f);

							GUI.BaseSystem.WindowManager.instance.PopWindow(null);

						}
						else
						{
							NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ServerError_AuthIntegrationFail), 5f);
						}
					}));
				}
				else {
					NguiController.instance.skipHideProgressDialog = false;
					NguiController.instance.HideProgressDialog ();
					NguiController.instance.SystemMessage (LocalizationSystem.LocalizationTable.instance.GetString (LocalizationSystem.LocalizationType.GameCenter_LoginFail), 5f);
				}
			}

			public void DidAccountLinked()
			{
				NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.AuthIntegration_Succeed), 5f);
			}

			/// <summary>
			/// Second button of the App Store guest popup: it reruns the purchase with the stored
			/// product, bundle id and offer callback and with guestPass set to true, which skips
			/// the guest check that showed the popup.
			/// </summary>
			public void OnClickPurchase(object arg)
			{
				GUI.BaseSystem.PopupManager.instance.Dequeue ();
				OnClickGemProductButton(_inAppPurchaseTable, _bundleCashId, _callbackPurchaseSpecialOffer, guestPass:true);
			}
			
			/// <summary>
			/// Entry point of a purchase. It stores the product, offer callback and bundle id, then
			/// checks for guests: on Google an unlinked account only gets a popup offering to link
			/// it, while on the App Store the guest may still go on by choosing purchase, which
			/// calls back here with guestPass. After that check it resolves the event ids and asks
			/// the server for a transaction id, and the reply goes to DidReadyPurchase. guestPass
			/// has no effect on Google.
			/// </summary>
			public void OnClickGemProductButton(Base.InAppPurchaseTable inAppPurchaseTable, string bundleCashId = "", Action callbackPurchaseSpecialOffer = null, bool guestPass = false)
			{
				_inAppPurchaseTable = inAppPurchaseTable;
				_callbackPurchaseSpecialOffer = callbackPurchaseSpecialOffer;
				_bundleCashId = bundleCashId;

				switch(JWWW.instance.myIni.marketType)
				{
				case JWWW.MyIni.MarketType.GOOGLE_GLOBAL:
				{
					// When IntegrationOK is false the account is not linked, and Google purchases
					// stop here until it is.
					if(!Controller.Main.instance.IntegrationOK)
					{
						GUI.Popup.SystemTwoButtonPopup.InitArguments popArguments;
						popArguments = new GUI.Popup.SystemTwoButtonPopup.InitArguments {
							resourceType = GUI.BaseSystem.BasePopup.ResourceType.NONE,
							titleText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuestPurchasePopup_Title),
							descText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuestPurchasePopup_Desc),
							firstButtonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuestPurchasePopup_accountRink),
							firstButtonClickHandler = OnClickAccountLinked,
							secondButtonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuestPurchasePopup_Cancel),
							secondButtonClickHandler = delegate(object arg) 
							{
								GUI.BaseSystem.PopupManager.instance.Dequeue ();
							}
						};

						// Returning here comes before SetEvent and any server request, so no
						// transaction id is issued for a guest on Google.
						GUI.BaseSystem.PopupManager.instance.Enqueue<GUI.Popup.SystemTwoButtonPopup>((object)popArguments, GUI.BaseSystem.BasePopup.PopupType.SYSTEM);
						return;
					}
					break;
					
				}
				case JWWW.MyIni.MarketType.APPSTORE_GLOBAL:
				{
					if(!Controller.Main.instance.IntegrationOK && !guestPass)
					{
						GUI.Popup.TwoButtonPopup.InitArguments popArguments;
						popArguments = new GUI.Popup.TwoButtonPopup.InitArguments {
							resourceType = GUI.BaseSystem.BasePopup.ResourceType.NONE,
							titleText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuestPurchasePopupIOS_Title),
							descText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuestPurchasePopupIOS_Desc),
							firstButtonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuestPurchasePopupIOS_accountRink),
							firstButtonClickHandler = OnClickAccountLinked,
							secondButtonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuestPurchasePopupIOS_Purchase),
							secondButtonClickHandler = OnClickPurchase
						};

						GUI.BaseSystem.PopupManager.instance.Enqueue<GUI.Popup.TwoButtonPopup>((object)popArguments, GUI.BaseSystem.BasePopup.PopupType.NORMAL);
						return;
					}
					break;
				}
				case JWWW.MyIni.MarketType.WINDOWS_STORE:
				{
					break;
				}
				}
				
				// SetEvent refills the bonus fields; bundle-type products then overwrite _eventId
				// with the bundle id, so their bonus flags can stay set while the server sees only
				// the bundle id.
				SetEvent();
				if(_inAppPurchaseTable.productType == Base.InAppPurchaseTable.ProductType.SPECIALOFFER ||
				   _inAppPurchaseTable.productType == Base.InAppPurchaseTable.ProductType.BOOSTERPACK ||
				   _inAppPurchaseTable.productType == Base.InAppPurchaseTable.ProductType.HEROPACK ||
				   _inAppPurchaseTable.productType == Base.InAppPurchaseTable.ProductType.MONTHLYCARD)
				{
					_eventId = _bundleCashId;
				}
				
				switch(JWWW.instance.myIni.marketType)
				{
				case JWWW.MyIni.MarketType.GOOGLE_GLOBAL:
				{
					// The cached SKU list is dropped so that the next GetProductItem fetches fresh
					// inventory.
					if(UnityPluginManager.instance.skuList != null)
					{
						UnityPluginManager.instance.skuList.Clear();
						UnityPluginManager.instance.skuList = null;
					}
					NetworkManager.instance.RequestReadyPurchaseGem(_inAppPurchaseTable.productId, "google", _eventId, DidReadyPurchase);			
					break;
				}
				case JWWW.MyIni.MarketType.WINDOWS_STORE:
				{
					break;
				}
				case JWWW.MyIni.MarketType.APPSTORE_GLOBAL:
				{
					break;
				}
				case JWWW.MyIni.MarketType.EDITOR:
				{
					// The editor uses the Google server path, and DidReadyPurchase then skips the
					// store with a simulated success.
					NetworkManager.instance.RequestReadyPurchaseGem(_inAppPurchaseTable.productId, "google", _eventId, DidReadyPurchase);	
					break;
				}
				case JWWW.MyIni.MarketType.FACEBOOK_CANVAS:
				{
					NetworkManager.instance.RequestReadyPurchaseGem(_inAppPurchaseTable.productId, "facebook", _eventId, DidReadyPurchase);	
					break;
				}
				}
			}
			
			/// <summary>
			/// Keeps the server's transaction id, saves a JSON record of the pending purchase to
			/// PlayerPrefs and then starts the store step. A server error or an empty id ends the
			/// flow here with no message. The editor goes straight to ReadyPurchase with success,
			/// and the App Store goes no further.
			/// </summary>
			public void DidReadyPurchase(ServerErrorType errorType, object param)
			{
				if(errorType != ServerErrorType.NONE)
					return;
				
				// param must be a string or null; null is treated like an empty id.
				_tid = (string)param;
				if(string.IsNullOrEmpty(_tid))
					return;
				
				string json = "";
				Dictionary<string,object> purchasedInfo = new Dictionary<string,object>();
				
				bool isSpecialOffer = false;
				if(_callbackPurchaseSpecialOffer != null)
					isSpecialOffer = true;
				
				purchasedInfo.Add("TID", _tid);
				purchasedInfo.Add("specialOffer", isSpecialOffer);
				purchasedInfo.Add("productType", _inAppPurchaseTable.productType.ToString());
				purchasedInfo.Add("productId", _inAppPurchaseTable.productId);
				purchasedInfo.Add("eventId", _eventId);
				// The record holds TID, specialOffer, the productType name, productId and eventId.
				json = MiniJSON.Json.Serialize(purchasedInfo);	
				// PlayerPrefs.Save writes the record to disk at once instead of waiting for the
				// application to quit.
				PlayerPrefs.SetString("savePurchasedItem", json);
				PlayerPrefs.Save();
				
				switch(JWWW.instance.myIni.marketType)
				{
				case JWWW.MyIni.MarketType.EDITOR:
				{
					ReadyPurchase(true, string.Empty);
					break;
				}
				case JWWW.MyIni.MarketType.GOOGLE_GLOBAL:
				case JWWW.MyIni.MarketType.FACEBOOK_CANVAS:
				case JWWW.MyIni.MarketType.WINDOWS_STORE:
				{
					InAppPurchase();
					
					break;
				}
				case JWWW.MyIni.MarketType.APPSTORE_GLOBAL:
				{
					break;
				}
				// Any other market type reports a failed store step, which cancels the transaction
				// on the server.
				default:
				{
					ReadyPurchase(false, string.Empty);
					break;
				}
				}
			}
			
			/// <summary>
			/// Shows a one-button system popup with the error text only when showError is set and
			/// error is non-null, then runs callback whenever one is given.
			/// </summary>
			public void ResponseGetInventory(bool showError, string error, Action callback)
			{
				if(showError)
				{
					if(error != null)
					{
						GUI.Popup.SystemOneButtonPopup.InitArguments popArguments;
						popArguments = new GUI.Popup.SystemOneButtonPopup.InitArguments {
							titleText = LocalizationSystem.LocalizationTable.instance.GetString (LocalizationSystem.LocalizationType.ServerSystemMessage_Waiting_Title),
							descText = error,
							buttonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Popup_Confirm),
							buttonClickHandler = delegate(object arg) 
							{
								GUI.BaseSystem.PopupManager.instance.Dequeue ();
							}};

						GUI.BaseSystem.PopupManager.instance.Enqueue<GUI.Popup.SystemOneButtonPopup>((object)popArguments, GUI.BaseSystem.BasePopup.PopupType.SYSTEM);
					}
				}
				
				if(callback != null)
					callback();
			}
			
			#region InAppPruchase
			/// <summary>
			/// Starts the store purchase with the product's id for the current market and the
			/// server's transaction id. Each path answers through ReadyPurchase, and the Facebook
			/// path does so through its pay reception's success and error.
			/// </summary>
			public void InAppPurchase()
			{
				switch(JWWW.instance.myIni.marketType)
				{
				case JWWW.MyIni.MarketType.GOOGLE_GLOBAL:
				{
					UnityPluginManager.instance.Purchase(_inAppPurchaseTable.androidId, _tid, ReadyPurchase);
					break;
				}
				case JWWW.MyIni.MarketType.APPSTORE_GLOBAL:
				{
					UnityPluginManager.instance.Purchase(_inAppPurchaseTable.appstoreId, _tid, ReadyPurchase);
					break;
				}
				case JWWW.MyIni.MarketType.FACEBOOK_CANVAS:
				{
					GameService.GameServiceManager.instance.Pay(GameService.GameServiceManager.GameServiceType.Facebook, _inAppPurchaseTable.facebookId, _tid, 
                        delegate(GameService.GameServiceManager.FacebookPayReception reception) {
						ReadyPurchase(reception.success, reception.error);
					});
					break;
				}
				case JWWW.MyIni.MarketType.WINDOWS_STORE:
				{
					UnityPluginManager.instance.Purchase(_inAppPurchaseTable.windowsStoreId, _tid, ReadyPurchase);
					break;
				}
				}
			}
			
			/// <summary>
			/// Handles the store result. On failure the server transaction is cancelled; on
			/// Android, when the error text contains "(response: 7", the cached SKU list is also
			/// dropped and a popup offers a reload. On success, bundle types reuse the bundle id as
			/// the event id and the purchase proof is sent to the server, which answers in
			/// DidPurchase; the editor sends empty proof, and Facebook with no pay reception
			/// cancels instead.
			/// </summary>
			public void ReadyPurchase(bool isOk, string error)
			{
				NguiController.instance.skipHideProgressDialog = false;
				
				if(!isOk)
				{
					// error must be non-null when isOk is false, since IndexOf is called on it;
					// string.Empty finds no match and falls to the plain cancel.
					if(error.IndexOf("(response: 7") != -1)
					{
						if(UnityEngine.Application.platform == RuntimePlatform.Android)
						{
							if(UnityPluginManager.instance.skuList != null)
							{
								UnityPluginManager.instance.skuList.Clear();
								UnityPluginManager.instance.skuList = null;
							}
							
							NetworkManager.instance.RequestCancelPurchase(_tid, CancelPurchase);
							
							GUI.Popup.SystemOneButtonPopup.InitArguments popArguments;
							popArguments = new GUI.Popup.SystemOneButtonPopup.InitArguments {
								titleText = LocalizationSystem.LocalizationTable.instance.GetString (LocalizationSystem.LocalizationType.Purchase_Error),
								resourceType = GUI.BaseSystem.BasePopup.ResourceType.NONE,
								buttonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Popup_Confirm),
								buttonArg = true,
								descText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Purchase_Reload),
								buttonClickHandler = delegate(object arg) 
								{
									// Confirming reloads the game through Main rather than only
									// closing the popup.
									Controller.Main.instance.Reload();
								}};

							GUI.BaseSystem.PopupManager.instance.Enqueue<GUI.Popup.SystemOneButtonPopup>((object)popArguments, GUI.BaseSystem.BasePopup.PopupType.SYSTEM);
						}
					}
					else
					{
						
						NetworkManager.instance.RequestCancelPurchase(_tid, CancelPurchase);
					}
				}
				else
				{
					
					if(_inAppPurchaseTable.productType == Base.InAppPurchaseTable.ProductType.SPECIALOFFER ||
					   _inAppPurchaseTable.productType == Base.InAppPurchaseTable.ProductType.BOOSTERPACK ||
					   _inAppPurchaseTable.productType == Base.InAppPurchaseTable.ProductType.HEROPACK ||
					   _inAppPurchaseTable.productType == Base.InAppPurchaseTable.ProductType.MONTHLYCARD)
					{
						_eventId = _bundleCashId;
					}
					
					switch(JWWW.instance.myIni.marketType)
					{
					case JWWW.MyIni.MarketType.EDITOR:
					{
						NetworkManager.instance.RequestPurchaseGoogle(_inAppPurchaseTable.productType, JWWW.instance.myIni.bundleId, _inAppPurchaseTable.productId, "google", _tid,  string.Empty, 
                                                                      string.Empty, string.Empty, _eventId, DidPurchase, true);
						break;
					}
					case JWWW.MyIni.MarketType.GOOGLE_GLOBAL:
					{
						// If the plugin holds no current purchase, no request is sent and
						// DidPurchase never runs for this transaction.
						GooglePurchase googlePurchase = UnityPluginManager.instance.currentPurchaseData;
						if(googlePurchase != null)
						{
							NetworkManager.instance.RequestPurchaseGoogle(_inAppPurchaseTable.productType, JWWW.instance.myIni.bundleId, _inAppPurchaseTable.productId, "google", _tid,  
                                                                          googlePurchase.purchaseToken, googlePurchase.signature, googlePurchase.originalJson, _eventId, DidPurchase);
						}
						break;
					}
					case JWWW.MyIni.MarketType.APPSTORE_GLOBAL:
					{
						break;
					}
					case JWWW.MyIni.MarketType.FACEBOOK_CANVAS:
					{
						if(GameService.GameServiceManager.instance.lastPayReception != null)
						{
							NetworkManager.instance.RequestPurchaseFacebook(_inAppPurchaseTable.productType, JWWW.instance.myIni.bundleId, _inAppPurchaseTable.productId, "facebook", _tid,  
                                                                            GameService.GameServiceManager.instance.lastPayReception.signed_request, _eventId, DidPurchase);
						}
						else
						{
							NetworkManager.instance.RequestCancelPurchase(_tid, CancelPurchase);
						}
						break;
					}
					case JWWW.MyIni.MarketType.WINDOWS_STORE:
					{
						break;
					}
					}
				}
			}
			
			/// <summary>
			/// Server reply to a cancel. Only when param is true does it drop the saved record on
			/// iPhone, show a cancel message and re-enable touch on an open special-offer popup or
			/// shop window. param must be a boxed bool.
			/// </summary>
			void CancelPurchase(ServerErrorType errorType, object param)
			{
				bool isSuccess = (bool)param;
				if(isSuccess)
				{
					if(UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer && PlayerPrefs.HasKey("savePurchasedItem"))
					{
						PlayerPrefs.DeleteKey("savePurchasedItem");
					}
					NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_PurchaseCancel), 5f);
					if(GUI.BaseSystem.PopupManager.instance.IsPopupActive() && GUI.BaseSystem.PopupManager.instance.curPopup is GUI.Popup.SpecialOfferPopup)
					{
						(GUI.BaseSystem.PopupManager.instance.curPopup as GUI.Popup.SpecialOfferPopup).SetTouchEnable(true);
					}
					
					if(GUI.BaseSystem.WindowManager.instance.IsWindowActive() && GUI.BaseSystem.WindowManager.instance.curWindow is GUI.Windows.ShopWindow)
					{
						GUI.BaseSystem.WindowManager.instance.GetWindow<GUI.Windows.ShopWindow>().SetTouchEnable(true);
					}
				}
			}
			
			/// <summary>
			/// Server verdict on a purchase. The saved record is removed in both outcomes. On
			/// success it records analytics and adds VIP points, then either runs the special-offer
			/// callback or grants gems, uses up the matching bonus events and refreshes the shop;
			/// on Google the store purchase is then consumed. On failure it re-enables touch on the
			/// shop UI and shows the server's error message.
			/// </summary>
			void DidPurchase(ServerErrorType errorType, object param)
			{
				NguiController.instance.HideProgressDialog();
				if(PlayerPrefs.HasKey("savePurchasedItem"))
				{
					PlayerPrefs.DeleteKey("savePurchasedItem");
				}
				bool isSuccess = (bool)param;
				if(isSuccess)
				{
					if(_inAppPurchaseTable != null && JWWW.instance.myIni.useStatistic)
					{
						string casting = _inAppPurchaseTable.price.Trim();
						// price must parse as a float in the current culture and is rounded to the
						// nearest integer; for example, "4.99" gives 5.
						float price = Convert.ToSingle(_inAppPurchaseTable.price);
						int currency = Mathf.RoundToInt(price);
						if(_callbackPurchaseSpecialOffer != null)
							casting += "_S";
						
						

						Controller.Main.instance.myPlayerDataManager.userGemTrackingCount = FiveRocksManager.instance.GetUsedGemTrackingCount();
						FiveRocksManager.instance.TrackPurchase(_inAppPurchaseTable);
						
						var countryCode = Controller.Main.instance.myPlayerDataManager.playerData.basicData.countryCode;
						// A missing country code becomes "UNKNOWN", and any code outside the
						// listed set becomes "ETC".
						if(string.IsNullOrEmpty(countryCode))
						{
							countryCode = "UNKNOWN";	
						}
						else if(countryCode == "US" || countryCode == "KR" || countryCode == "JP" || countryCode == "FR" || countryCode == "IT" || countryCode == "DE" 
						        || countryCode == "UK" || countryCode == "GB" || countryCode == "ID" || countryCode == "AU" || countryCode == "CH" || countryCode == "TW" 
						        || countryCode == "HK" || countryCode == "VN" || countryCode == "IN" || countryCode == "BR"|| countryCode == "MY"|| countryCode == "KH")
						{
						}
						else
						{
							countryCode = "ETC";	
						}
						
						// A vipPointAdded of zero is treated as the first purchase; this check
						// runs before this purchase's VIP points are added below.
						if(Controller.Main.instance.myPlayerDataManager.playerData.vipData.vipPointAdded == 0)
						{	
							FiveRocksManager.instance.TrackFirstPurchaseGem(casting, countryCode, currency, _inAppPurchaseTable.gems);
						}
						else
						{
							FiveRocksManager.instance.TrackRepurchaseGem(casting, countryCode, currency, _inAppPurchaseTable.gems);	
						}
						
						// AppsFlyer 
						AppsFlyer.setCurrencyCode( _inAppPurchaseTable.currencyCode );
						
						// Revenue is sent as the trimmed price string together with the product's
						// currency code.
						Dictionary<string, object> afProperties = new Dictionary<string, object>();
						afProperties.Add ("af_revenue", _inAppPurchaseTable.price.Trim());
						afProperties.Add ("af_currency", _inAppPurchaseTable.currencyCode);
						AppsFlyer.trackRichEvent ("af_purchase", afProperties);
						
						GoogleConversionTracking.reportWithConversionId("YOUR_CONVERSION_ID", _inAppPurchaseTable.price.Trim());
					}
					
					if(_inAppPurchaseTable != null && _inAppPurchaseTable.vipPoint > 0)
					{
						Controller.Main.instance.myPlayerDataManager.playerData.vipData.AddVipPoint(_inAppPurchaseTable.vipPoint);
					}
					
					if(_callbackPurchaseSpecialOffer != null)
					{
						NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_GiveItem), 5f);
						_callbackPurchaseSpecialOffer();
					}
					else
					{
						Controller.Main.instance.myPlayerDataManager.playerData.basicData.lastPurchasedPid = _inAppPurchaseTable.productId.ToString();
						// Gems are granted locally only after the server confirms; special offers
						// take the callback branch and receive no gems from this method.
						Controller.Main.instance.myPlayerDataManager.playerData.basicData.AddGems(_inAppPurchaseTable.gems);
						FiveRocksManager.instance.TrackEarnGem(FiveRocksManager.GEM_EARN_TYPE.PURCHASE, _inAppPurchaseTable.gems, _eventId);
						NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_GiveGem), 5f);
						
						// The first-purchase bonus event is removed entirely, so it no longer
						// applies to any product.
						if(_firstBonusId != null)
						{
							EventManager.instance.shopEvent.Remove(_firstBonusId);
						}
						
						// A bonus event whose type is "discount" only loses this product from its
						// map, and other products stay eligible.
						if(_bonusGemId != null && EventManager.instance.shopEvent.ContainsKey(_bonusGemId) && EventManager.instance.shopEvent[_bonusGemId].type == "discount")
						{
							(EventManager.instance.shopEvent[_bonusGemId] as Base.Event.BonusTreasure).products.Remove(_inAppPurchaseTable.productId.ToString());
						}
						
						if(_isFirstBonus || _isBonusGem)
						{
							// BuildHud is looked up on the HUD object; without it the bonus
							// message and the inbox refresh are skipped.
							GUI.Hud.BuildHud popup = NguiController.instance.buildHud.GetComponent<GUI.Hud.BuildHud>();
							if(popup != null)
							{
								popup.CheckEventMark();
								NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_BonusGem), 5f);
								Controller.Main.instance.myPlayerDataManager.playerData.inboxData.RefreshServerInboxData(popup.CheckInboxCount);
							}
						}

						// For these two product ids the monthly sub-window closes and the card's
						// end time is fetched from the server, and that reply refreshes the shop
						// again later.
						if(_inAppPurchaseTable.productId == 100000000 || _inAppPurchaseTable.productId == 100000030)
						{
							GUI.Windows.ShopWindow window = GUI.BaseSystem.WindowManager.instance.GetWindow<GUI.Windows.ShopWindow>();
							window.CloseMonthlySubWindow();
							window.SetResources();
							window.ResetShopList();
							RequestMonthlyCardRemainTime();
						}
						else
						{
							GUI.Windows.ShopWindow window = GUI.BaseSystem.WindowManager.instance.GetWindow<GUI.Windows.ShopWindow>();
							window.SetResources();
							window.SetVipFrame();
							window.ResetShopList();
							window.SetSubWindow(window.curCategory);
						}
					}
					
					switch(JWWW.instance.myIni.marketType)
					{
					case JWWW.MyIni.MarketType.GOOGLE_GLOBAL:
					{
						GooglePurchase googlePurchase = UnityPluginManager.instance.currentPurchaseData;
						if(googlePurchase != null)
						{
							// Consuming after the server confirms lets the same Google product be
							// bought again.
							UnityPluginManager.instance.Consume(null, googlePurchase.productId);	
						}
						break;
					}
					case JWWW.MyIni.MarketType.APPSTORE_GLOBAL:
					{
						break;
					}
					case JWWW.MyIni.MarketType.FACEBOOK_CANVAS:
					{
						break;
					}
					case JWWW.MyIni.MarketType.WINDOWS_STORE:
					{
						break;
					}
					}
					
					
					
				}
				else
				{
					// For special offers the offer popup is dequeued after its touch is
					// re-enabled; otherwise only the shop window is unlocked.
					if(_callbackPurchaseSpecialOffer != null)
					{
						if(GUI.BaseSystem.PopupManager.instance.IsPopupActive() && GUI.BaseSystem.PopupManager.instance.curPopup is GUI.Popup.SpecialOfferPopup)
						{
							(GUI.BaseSystem.PopupManager.instance.curPopup as GUI.Popup.SpecialOfferPopup).SetTouchEnable(true);
						}
						GUI.BaseSystem.PopupManager.instance.Dequeue();
					}
					else
					{
						if(GUI.BaseSystem.WindowManager.instance.IsWindowActive() && GUI.BaseSystem.WindowManager.instance.curWindow is GUI.Windows.ShopWindow)
						{
							GUI.BaseSystem.WindowManager.instance.GetWindow<GUI.Windows.ShopWindow>().SetTouchEnable(true);
						}
					}

					GUI.Popup.SystemOneButtonPopup.InitArguments popArguments;
					popArguments = new GUI.Popup.SystemOneButtonPopup.InitArguments {
						titleText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Purchase_Error),
						resourceType = GUI.BaseSystem.BasePopup.ResourceType.NONE,
						buttonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Popup_Confirm),
						buttonArg = true,
						descText = NetworkManager.instance.GetErrorMessage(errorType),
						buttonClickHandler = delegate(object arg) 
						{
							GUI.BaseSystem.PopupManager.instance.Dequeue ();
						}};

					GUI.BaseSystem.PopupManager.instance.Enqueue<GUI.Popup.SystemOneButtonPopup>((object)popArguments, GUI.BaseSystem.BasePopup.PopupType.SYSTEM);		
				}
			}
			
			/// <summary>
			/// Asks the server for purchase info; the reply is handled in
			/// ResponseMonthlyCardRemainTime.
			/// </summary>
			void RequestMonthlyCardRemainTime()
			{
				NetworkManager.instance.RequestPurchaseInfo(ResponseMonthlyCardRemainTime);
			}
			
			/// <summary>
			/// On error it shows the server message and stops. On success it stores
			/// MONTHLYCARD_END_TIME in the player's basic data, refetches the limited events and
			/// then refreshes the shop and HUD in RefreshEventShopWindow.
			/// </summary>
			void ResponseMonthlyCardRemainTime(ServerErrorType errorType, object p_dic)
			{
				if(errorType != ServerErrorType.NONE)
				{
					NetworkManager.instance.ShowSystemMessageServerError(errorType, 5.0f);
					return;
				}
				
				Dictionary<string, object> dic = p_dic as Dictionary<string, object>;
				
				long monthlycard_end_time = dic.GetLong("MONTHLYCARD_END_TIME");
				Controller.Main.instance.myPlayerDataManager.playerData.basicData.monthlyCardEndTime = monthlycard_end_time;
				EventManager.instance.FetchLimitedEventList(RefreshEventShopWindow);
			}
			
			/// <summary>
			/// Refreshes the shop's resources, list and current category, updates the HUD event
			/// mark, and reloads inbox data from the server with the HUD's inbox-count check as the
			/// callback.
			/// </summary>
			void RefreshEventShopWindow()
			{
				GUI.Windows.ShopWindow window = GUI.BaseSystem.WindowManager.instance.GetWindow<GUI.Windows.ShopWindow>();
				window.SetResources();
				window.ResetShopList();
				window.SetSubWindow(window.curCategory);
				NguiController.instance.buildHud.GetComponent<GUI.Hud.BuildHud>().CheckEventMark();
				Controller.Main.instance.myPlayerDataManager.playerData.inboxData.RefreshServerInboxData(NguiController.instance.buildHud.GetComponent<GUI.Hud.BuildHud>().CheckInboxCount);
			}
			#endregion
		}

	}
}
