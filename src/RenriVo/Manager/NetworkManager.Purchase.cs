/*
 * Sends shop, purchase and account-related requests to the game server and handles each reply. The
 * six store-specific purchase methods build a common payload with GetPurchaseDicData and add that
 * store's proof fields. They then pick an endpoint from the product type and route every reply to
 * ResponsePurchase. ResponsePurchase writes the summon base time and term-offer expiry into the
 * local player data. The resource, emblem, shield and nickname requests are held back while
 * isActionLog is set, parked in the shared temp fields behind an action-log sync. Most reply
 * handlers check CheckServerError, unload the item, pass the error code to the caller's delegate
 * and hide the progress dialog.
 */
using UnityEngine;
using System.Collections.Generic;
using RenriVo.AssistantSystem.J;
using RenriVo.Controller;
using RenriVo.GUI;
using RenriVo.Base;
using Facebook.Unity;
using Player;

namespace RenriVo.Manager
{
	/// <summary>
	/// 네트워크 매니져.
	/// </summary>
	public partial class NetworkManager : MonoBehaviour 
	{
#region 구글 스토어 결제
		/// <summary>
		/// 결제 요청. (구글 플레이 스토어)
		/// </summary>
		public void RequestPurchaseGoogle( InAppPurchaseTable.ProductType productType, string packageName, int productId, string service, string tid , string token , string signature, string signedData, string eventId, DelegateCallbackObjectData callback = null, bool isTest = false)
		{
			// The last argument is the isAlwaysFail flag, as the Windows variant shows, so Google
			// purchases never set it. The keys added after this call are the part of the payload
			// that differs from store to store.
			Dictionary<string, object> dicData = GetPurchaseDicData( packageName, productId, service, tid, eventId, isTest, false );
			dicData.Add( "token", token );
			dicData.Add( "signature", signature );
			dicData.Add( "signedData", signedData );

			// The switch has no default, so a product type not listed here sends nothing and the
			// callback is never invoked. BOOSTERPACK and HEROPACK fall through to the same
			// one-time-offer endpoint.
			switch( productType )
			{
			case InAppPurchaseTable.ProductType.GEM :
				// WWWCallback pairs the shared handler with the caller's delegate, and
				// ResponsePurchase later receives that delegate as its untyped callbackObject.
				Request( "/shop/purchase/gem", new WWWCallback( ResponsePurchase, callback), dicData );
				break;
			case InAppPurchaseTable.ProductType.SPECIALOFFER :
				Request( "/special_offer/purchase/gem", new WWWCallback( ResponsePurchase, callback), dicData );
				break;
			case InAppPurchaseTable.ProductType.BOOSTERPACK :
			case InAppPurchaseTable.ProductType.HEROPACK :
				Request( "/one_time_offer/purchase", new WWWCallback( ResponsePurchase, callback), dicData );
				break;
			case InAppPurchaseTable.ProductType.MONTHLYCARD :
				Request( "/term_offer/purchase", new WWWCallback( ResponsePurchase, callback), dicData );
				break;
			}
		}
#endregion///

#region 티 스토어 결제
		/// <summary>
		/// 결제 요청 (T store)
		/// </summary>
		public void RequestPurchaseTStore( InAppPurchaseTable.ProductType productType, string packageName, int productId, string service, string tid, string txid, string eventId, string signdata, DelegateCallbackObjectData callback = null, bool isTest = false)
		{
			// T store proof is sent as txid and signdata, with a lowercase d, instead of Google's
			// token and signedData, so the key spelling is store-specific.
			Dictionary<string, object> dicData = GetPurchaseDicData( packageName, productId, service, tid, eventId, isTest, false );
			dicData.Add( "txid", txid );
			dicData.Add( "signdata", signdata );

			switch( productType )
			{
			case InAppPurchaseTable.ProductType.GEM :
				Request( "/shop/purchase/gem", new WWWCallback( ResponsePurchase, callback), dicData );
				break;
			case InAppPurchaseTable.ProductType.SPECIALOFFER :
				Request( "/special_offer/purchase/gem", new WWWCallback( ResponsePurchase, callback), dicData );
				break;
			case InAppPurchaseTable.ProductType.BOOSTERPACK :
			case InAppPurchaseTable.ProductType.HEROPACK :
				Request( "/one_time_offer/purchase", new WWWCallback( ResponsePurchase, callback), dicData );
				break;
			case InAppPurchaseTable.ProductType.MONTHLYCARD :
				Request( "/term_offer/purchase", new WWWCallback( ResponsePurchase, callback), dicData );
				break;
			}
		}
#endregion///

#region 원빌 결제
		/// <summary>
		/// 결제 요청. (원빌 스토어)
		/// </summary>
		public void RequestPurchaseNStore( InAppPurchaseTable.ProductType productType, string packageName, int productId, string service, string tid, string eventId, string signature, string signedData, DelegateCallbackObjectData callback = null, bool isTest = false)
		{
			// This store sends the signature and signedData keys like Google, but without a token.
			Dictionary<string, object> dicData = GetPurchaseDicData( packageName, productId, service, tid, eventId, isTest, false );
			dicData.Add( "signature", signature );
			dicData.Add( "signedData", signedData );

			switch( productType )
			{
			case InAppPurchaseTable.ProductType.GEM :
				Request( "/shop/purchase/gem", new WWWCallback( ResponsePurchase, callback), dicData );
				break;
			case InAppPurchaseTable.ProductType.SPECIALOFFER :
				Request( "/special_offer/purchase/gem", new WWWCallback( ResponsePurchase, callback), dicData );
				break;
			case InAppPurchaseTable.ProductType.BOOSTERPACK :
			case InAppPurchaseTable.ProductType.HEROPACK :
				Request( "/one_time_offer/purchase", new WWWCallback( ResponsePurchase, callback), dicData );
				break;
			case InAppPurchaseTable.ProductType.MONTHLYCARD :
				Request( "/term_offer/purchase", new WWWCallback( ResponsePurchase, callback), dicData );
				break;
			}
		}
#endregion///

#region apple 결제
		/// <summary>
		/// 결제 요청. (애플 스토어)
		/// </summary>
		public void RequestPurchaseApple( InAppPurchaseTable.ProductType productType, string packageName, int productId, string service, string tid, string receiptData, string eventId, DelegateCallbackObjectData callback = null, bool isTest = false )
		{
			// Apple proof is a single receiptData string. The endpoint routing below is identical
			// to the other stores.
			Dictionary<string, object> dicData = GetPurchaseDicData( packageName, productId, service, tid, eventId, isTest, false );
			dicData.Add( "receiptData", receiptData );

			switch( productType )
			{
			case InAppPurchaseTable.ProductType.GEM :
				Request( "/shop/purchase/gem", new WWWCallback( ResponsePurchase, callback), dicData );
				break;
			case InAppPurchaseTable.ProductType.SPECIALOFFER :
				Request( "/special_offer/purchase/gem", new WWWCallback( ResponsePurchase, callback), dicData );
				break;
			case InAppPurchaseTable.ProductType.BOOSTERPACK :
			case InAppPurchaseTable.ProductType.HEROPACK :
				Request( "/one_time_offer/purchase", new WWWCallback( ResponsePurchase, callback), dicData );
				break;
			case InAppPurchaseTable.ProductType.MONTHLYCARD :
				Request( "/term_offer/purchase", new WWWCallback( ResponsePurchase, callback), dicData );
				break;
			}
		}
#endregion///

#region facebook 결제
		/// <summary>
		/// 결제 요청. (페이스북 스토어)
		/// </summary>
		public void RequestPurchaseFacebook( InAppPurchaseTable.ProductType productType, string packageName, int productId, string service, string tid, string receiptData, string eventId, DelegateCallbackObjectData callback = null, bool isTest = false )
		{
			// The Facebook payload has the same shape as Apple's, with only receiptData added to
			// the common fields.
			Dictionary<string, object> dicData = GetPurchaseDicData( packageName, productId, service, tid, eventId, isTest, false );
			dicData.Add( "receiptData", receiptData );
						
			// 서버 통신.
			switch( productType )
			{
			case InAppPurchaseTable.ProductType.GEM :
				Request( "/shop/purchase/gem", new WWWCallback( ResponsePurchase, callback), dicData );
				break;
			case InAppPurchaseTable.ProductType.SPECIALOFFER :
				Request( "/special_offer/purchase/gem", new WWWCallback( ResponsePurchase, callback), dicData );
				break;
			case InAppPurchaseTable.ProductType.BOOSTERPACK :
			case InAppPurchaseTable.ProductType.HEROPACK :
				Request( "/one_time_offer/purchase", new WWWCallback( ResponsePurchase, callback), dicData );
				break;
			case InAppPurchaseTable.ProductType.MONTHLYCARD :
				Request( "/term_offer/purchase", new WWWCallback( ResponsePurchase, callback), dicData );
				break;
			}
		}
#endregion

#region Windows 결제
		/// <summary>
		/// This is the only purchase method that exposes isAlwaysFail. It passes the flag straight
		/// into GetPurchaseDicData, where every other store passes false.
		/// </summary>
		public void RequestPurchaseWindows( InAppPurchaseTable.ProductType productType, string packageName, int productId, string service, string tid, string receiptData, string eventId, DelegateCallbackObjectData callback = null, bool isTest = false, bool isAlwaysFail = false)
		{
			Dictionary<string, object> dicData = GetPurchaseDicData( packageName, productId, service, tid, eventId, isTest, isAlwaysFail );
			dicData.Add( "receiptData", receiptData );

			switch( productType )
			{
			case InAppPurchaseTable.ProductType.GEM :
				Request( "/shop/purchase/gem", new WWWCallback( ResponsePurchase, callback), dicData );
				break;
			case InAppPurchaseTable.ProductType.SPECIALOFFER :
				Request( "/special_offer/purchase/gem", new WWWCallback( ResponsePurchase, callback), dicData );
				break;
			case InAppPurchaseTable.ProductType.BOOSTERPACK :
			case InAppPurchaseTable.ProductType.HEROPACK :
				Request( "/one_time_offer/purchase", new WWWCallback( ResponsePurchase, callback), dicData );
				break;
			case InAppPurchaseTable.ProductType.MONTHLYCARD :
				Request( "/term_offer/purchase", new WWWCallback( ResponsePurchase, callback), dicData );
				break;
			}
		}
#endregion

#region 결제 취소
		/// <summary>
		/// A cancel carries only the transaction id and goes to one endpoint, whatever the product
		/// type.
		/// </summary>
		public void RequestCancelPurchase( string tid, DelegateCallbackObjectData callback)
		{
			Dictionary<string, object> dicData = new Dictionary<string, object>();
			dicData.Add( "tid", tid );
			Request( "/shop/purchase/cancel", new WWWCallback(ResponseCancelPurchase, callback), dicData);
		}

		/// <summary>
		/// In both branches the delegate is invoked with true as its data argument, so callers can
		/// tell success from failure only by the error code.
		/// </summary>
		public void ResponseCancelPurchase( WWWItem item, object callbackObject )
		{
			if( !CheckServerError( item ) ) {
				if( callbackObject != null ) {
					(callbackObject as DelegateCallbackObjectData ).Invoke( ( ServerErrorType )item.gameServerResponseError, true );
				}
				return;
			}

			// The error code is read from the item after Unload, so Unload must leave
			// gameServerResponseError readable.
			item.Unload( true );

			if( callbackObject != null ) {
				(callbackObject as DelegateCallbackObjectData ).Invoke( ( ServerErrorType )item.gameServerResponseError, true );
			}
			NguiController.instance.HideProgressDialog();
		}
#endregion

#region 결제 공통 응답
		/// <summary>
		/// This is the shared reply for all six store purchase methods. On a server error the
		/// delegate gets false and the method returns at once, skipping the player-data updates
		/// below.
		/// </summary>
		public void ResponsePurchase( WWWItem item, object callbackObject)
		{
			if( !CheckServerError( item ) ) {
				if( callbackObject != null ) {
					(callbackObject as DelegateCallbackObjectData).Invoke( ( ServerErrorType )item.gameServerResponseError, false );
				}
				return;
			}

			// Every field read below is optional, and each is tested with ContainsKey before it is
			// read.
			Dictionary<string, object> dicDownload = item.objDownloaded as Dictionary<string, object>;
			PlayerData myData = Main.instance.myPlayerDataManager.playerData;

			// 일반 소환 시간.
			if( dicDownload.ContainsKey("normal_summon_basetime") ) {
				// The summon base time is written only when the key is present and player data has
				// been loaded. Otherwise the stored value is left as it was.
				long summonBaseTime = dicDownload.GetLong("normal_summon_basetime");

				if( myData != null ) {
					myData.heroData.summonBaseTime = summonBaseTime;
				}
			}

			// The expiry defaults to 0 when the server omits it.
			long termOfferExpiredTime = 0;			
			if( dicDownload.ContainsKey("term_offer_expired_time") )
			{
				termOfferExpiredTime = dicDownload.GetLong("term_offer_expired_time");
			}

			// The event id defaults to an empty string. SetTermOfferEventExpiredTime below is
			// still called whenever player data exists, so a reply with only
			// term_offer_expired_time 5000 results in SetTermOfferEventExpiredTime("", 5000).
			string eventId = string.Empty;
			if( dicDownload.ContainsKey("event_id") ) {
				eventId = dicDownload.GetString("event_id");
			}

			if( myData != null ) {
				myData.eventProgressData.SetTermOfferEventExpiredTime( eventId, termOfferExpiredTime );
			}	

			// Unload comes only after every read from dicDownload is finished.
			item.Unload( true );
			if( callbackObject != null ) {
				(callbackObject as DelegateCallbackObjectData).Invoke( ( ServerErrorType )item.gameServerResponseError, true );
			}
			// The progress dialog is hidden only on the success path, after the delegate has run.
			NguiController.instance.HideProgressDialog();
		}
#endregion

#region 리소스 구매
		/// <summary>
		/// 리소스 구매 요청.
		/// </summary>
		public void RequestPurchaseResource( string productId, DelegateCallbackObjectData callbackFunction, string eventId = null)
		{
			// A null eventId leaves the event_id key out, but an empty string is still sent.
			Dictionary<string, object> dicData = new Dictionary<string, object>();
			dicData.Add( "productId", productId );

			if( eventId != null ) {
				dicData.Add( "event_id", eventId );
			}

			// While action logging is on, nothing is sent here. The protocol name, delegate and
			// payload are stored in shared fields and a sync starts with ResponseActionLogSync as
			// its handler. The pairing with ResponsePurchaseResource is not stored, and a second
			// deferred call before the sync finishes overwrites these fields.
			if( isActionLog ) { // 로그 기록 중.
				tempProtocalName = "/shop/purchase/resource";
				tempCallbackObjectData = callbackFunction;
				tempDicData = dicData;
				SyncActionLogData( ResponseActionLogSync, true, false, true );
			} else {
				// The direct path sends the request now and routes the reply to
				// ResponsePurchaseResource.
				Request( "/shop/purchase/resource", new WWWCallback( ResponsePurchaseResource, callbackFunction ), dicData);
			}
		}
		/// <summary>
		/// On success the delegate receives true and no downloaded data, so the caller has to
		/// refresh any resource state itself.
		/// </summary>
		public void ResponsePurchaseResource( WWWItem item, object callbackObject)
		{
			// 정보.
			if( !CheckServerError( item ) ) {
				if( callbackObject != null ) {
					(callbackObject as DelegateCallbackObjectData).Invoke( ( ServerErrorType )item.gameServerResponseError, false );
				}
				return;
			}

			item.Unload( true );
			if( callbackObject != null ) {
				(callbackObject as DelegateCallbackObjectData).Invoke( ( ServerErrorType )item.gameServerResponseError, true );
			}
			NguiController.instance.HideProgressDialog();
		}
#endregion

#region 각인(엠블렘) 구매
		/// <summary>
		/// 각인(엠블렘) 구매 요청.
		/// </summary>
		public void RequestPurchaseEmblem( string productId, DelegateCallbackObjectData callbackFunction, string eventId = null)
		{
			// The emblem request follows the resource request exactly: an optional event_id, and
			// deferral through the same shared temp fields while isActionLog is set.
			Dictionary<string, object> dicData = new Dictionary<string, object>();
			dicData.Add( "productId", productId );
			if( eventId != null ) {
				dicData.Add( "event_id", eventId );
			}

			// While logging is active, this parks the request in the same shared temp fields the
			// resource, shield and nickname requests use.
			if( isActionLog ) { // 로그 기록 중.
				tempProtocalName = "/shop/purchase/emblem";
				tempCallbackObjectData = callbackFunction;
				tempDicData = dicData;
				SyncActionLogData( ResponseActionLogSync, true, false, true );
			} else {
				Request( "/shop/purchase/emblem", new WWWCallback( ResponsePurchaseEmblem, callbackFunction ), dicData);
			}
		}
		public void ResponsePurchaseEmblem( WWWItem item, object callbackObject)
		{
			// 정보.
			if( !CheckServerError( item ) ) {
				if( callbackObject != null ) {
					(callbackObject as DelegateCallbackObjectData).Invoke( ( ServerErrorType )item.gameServerResponseError, false );
				}
				return;
			}

			item.Unload( true );
			if( callbackObject != null ) {
				(callbackObject as DelegateCallbackObjectData).Invoke( ( ServerErrorType )item.gameServerResponseError, true );
			}
			NguiController.instance.HideProgressDialog();
		}
#endregion

#region 실드 구매
		/// <summary>
		/// 실드 구매 요청.
		/// </summary>
		public void RequestPurchaseShield(string productId, DelegateCallbackObjectData callbackFunction)
		{
			// A shield purchase takes no event id, so its payload is only productId.
			Dictionary<string, object> dicData = new Dictionary<string, object>();
			dicData.Add( "productId", productId );

			// This uses the same deferral as the other shop purchases, sharing one set of temp
			// fields.
			if( isActionLog ) { // 로그 기록 중.
				tempProtocalName = "/shop/purchase/shield";
				tempCallbackObjectData = callbackFunction;
				tempDicData = dicData;
				SyncActionLogData( ResponseActionLogSync, true, false, true );
			} else {
				Request( "/shop/purchase/shield", new WWWCallback( ResponsePurchaseShield, callbackFunction ), dicData);
			}
		}
		public void ResponsePurchaseShield( WWWItem item, object callbackObject)
		{
			// 정보.
			if( !CheckServerError( item ) ) {
				if( callbackObject != null ) {
					(callbackObject as DelegateCallbackObjectData).Invoke( ( ServerErrorType )item.gameServerResponseError, false );
				}
				return;
			}

			item.Unload( true );
			if( callbackObject != null ) {
				(callbackObject as DelegateCallbackObjectData).Invoke( ( ServerErrorType )item.gameServerResponseError, true );
			}
			NguiController.instance.HideProgressDialog();
		}
#endregion

#region 닉네임 변경 (유료)
		/// <summary>
		/// This is the paid rename. Its payload is only the new nickname.
		/// </summary>
		public void RequestPurchaseChangeNickname( string nickname, DelegateCallbackObjectData callbackFunction)
		{
			Dictionary<string, object> dicData = new Dictionary<string, object>();
			dicData.Add( "nickname", nickname );

			if( isActionLog ) {
				tempProtocalName = "/game/change/nick";
				tempCallbackObjectData = callbackFunction;
				tempDicData = dicData;
				SyncActionLogData( ResponseActionLogSync, true, false, true );
			} else {
				Request( "/game/change/nick", new WWWCallback( ResponsePurchaseChangeNickname, callbackFunction ), dicData);
			}
		}

		// inbox 닉네임 변경권 사용.
		public void RequestPurchaseChangeNickname( string nickname, string inboxId, DelegateCallbackObjectData callbackFunction)
		{
			// This is the inbox-ticket rename. It adds inbox_item_id and sends is_ingame_inbox as
			// false, then uses the same endpoint, deferral and reply handler as the paid overload.
			Dictionary<string, object> dicData = new Dictionary<string, object>();
			dicData.Add( "nickname", nickname );
			dicData.Add( "inbox_item_id", inboxId);
			dicData.Add( "is_ingame_inbox", false);

			if( isActionLog ) {
				tempProtocalName = "/game/change/nick";
				tempCallbackObjectData = callbackFunction;
				tempDicData = dicData;
				SyncActionLogData( ResponseActionLogSync, true, false, true );
			} else {
				Request( "/game/change/nick", new WWWCallback( ResponsePurchaseChangeNickname, callbackFunction ), dicData);
			}
		}

		/// <summary>
		/// Both rename overloads end here, and the delegate gets only a true or false success flag.
		/// </summary>
		public void ResponsePurchaseChangeNickname( WWWItem item, object callbackObject)
		{
			// 정보.
			if( !CheckServerError( item ) ) {
				if( callbackObject != null ) {
					(callbackObject as DelegateCallbackObjectData).Invoke( ( ServerErrorType )item.gameServerResponseError, false );
				}
				return;
			}

			item.Unload( true );
			if( callbackObject != null ) {
				(callbackObject as DelegateCallbackObjectData).Invoke( ( ServerErrorType )item.gameServerResponseError, true );
			}
			NguiController.instance.HideProgressDialog();
		}
#endregion

#region 무작위 닉네임 요청
		/// <summary> 무작위 닉네임 요청. </summary>
		public void RequestDefualtNickname( DelegateCallbackDictionary callbackFunction )
		{
			// The request body is null, and the reply goes to a dictionary-typed delegate rather
			// than DelegateCallbackObjectData.
			Request( "/game/defaultnick", new WWWCallback( ResponseDefaultNickname, callbackFunction ), null);
		}

		public void ResponseDefaultNickname( WWWItem item, object callbackObject )
		{
			// 정보.
			if( !CheckServerError( item ) ) {
				if( callbackObject != null ) {
					(callbackObject as DelegateCallbackDictionary).Invoke( ( ServerErrorType )item.gameServerResponseError, null );
				}
				return;
			}

			// The dictionary reference is taken before Unload and handed to the delegate
			// afterwards, so the caller receives the server's nickname data.
			Dictionary<string, object> nickname = item.objDownloaded as Dictionary<string, object>;

			item.Unload( true );
			if( callbackObject != null ) {
				(callbackObject as DelegateCallbackDictionary).Invoke( ( ServerErrorType )item.gameServerResponseError, nickname );
			}
			NguiController.instance.HideProgressDialog();
		}
#endregion

#region 이벤트 확인
		/// <summary> 이벤트 확인. </summary>
		public void RequestEventCheck( DelegateCallbackObjectData callbackFunction )
		{
			// An empty dictionary is sent here instead of null, unlike the random-nickname
			// request.
			Dictionary<string, object> dicData = new Dictionary<string, object>();

			Request( "/game/events", new WWWCallback( ResponseEventCheck, callbackFunction ), dicData);
		}

		public void ResponseEventCheck( WWWItem item, object callbackObject )
		{
			// 정보.
			if( !CheckServerError( item ) ) {
				if( callbackObject != null ) {
					(callbackObject as DelegateCallbackObjectData).Invoke( ( ServerErrorType )item.gameServerResponseError, null );
				}
				return;
			}

			// The whole downloaded dictionary goes to the caller, with no local state updated.
			Dictionary<string, object> dicData = item.objDownloaded as Dictionary<string, object>;

			item.Unload( true );
			if( callbackObject != null ) {
				(callbackObject as DelegateCallbackObjectData).Invoke( ( ServerErrorType )item.gameServerResponseError, dicData );
			}
			NguiController.instance.HideProgressDialog();		
		}
#endregion

#region 이벤트 제한 정보 확인
		/// <summary> 이벤트 제한 정보 확인. </summary>
		public void RequestCheckCountableEvent( DelegateCallbackObjectData callbackFunction )
		{
			Dictionary<string, object> dicData = new Dictionary<string, object>();

			// The body is empty, and the caller interprets the whole reply.
			Request( "/game/events/limited_count", new WWWCallback( ResponseCheckCountableEvent, callbackFunction ), dicData);
		}

		public void ResponseCheckCountableEvent( WWWItem item, object callbackObject )
		{
			
			// 정보.
			if( !CheckServerError( item ) ) {
				( callbackObject as DelegateCallbackObjectData ).Invoke( ( ServerErrorType )item.gameServerResponseError, null );
				return;
			}

			Dictionary<string, object> dicData = item.objDownloaded as Dictionary<string, object>;


			item.Unload( true );
			if( callbackObject != null ) {
				(callbackObject as DelegateCallbackObjectData).Invoke( ( ServerErrorType )item.gameServerResponseError, dicData );
			}
			NguiController.instance.HideProgressDialog();		
		}
#endregion

#region 한정 히어로 구매
		/// <summary>
		/// 한정 히어로 구매.
		/// </summary>
		public void RequestPurchaseLimitedHero( string eventId, DelegateCallbackObjectData callbackFunction)
		{
			Dictionary<string, object> dicData = new Dictionary<string, object>();

			// The only payload field is the event id that identifies the limited-time hero offer.
			dicData.Add( "event_id", eventId );

			Request( "/shop/purchase/limited_hero", new WWWCallback( ResponsePurchaseLimitedHero, callbackFunction ), dicData);
		}
		public void ResponsePurchaseLimitedHero( WWWItem item, object callbackObject)
		{
			// 정보.
			if( !CheckServerError( item ) ) {
			}

			// The downloaded data and error code reach the delegate whatever CheckServerError
			// returned, so the caller has to check the code before using the data.
			Dictionary<string, object> dicDownload = item.objDownloaded as Dictionary<string, object>;

			item.Unload( true );
			if( callbackObject != null ) {
				(callbackObject as DelegateCallbackObjectData).Invoke( ( ServerErrorType )item.gameServerResponseError, dicDownload );
			}
			NguiController.instance.HideProgressDialog();
		}
#endregion

#region 스페셜 오퍼 신청
		/// <summary>
		/// 스페셜 오퍼 신청.
		/// </summary>
		public void RequestSpecialOfferRegister( string eventId, DelegateCallbackObjectData callbackFunction)
		{
			Dictionary<string, object> dicData = new Dictionary<string, object>();

			dicData.Add( "event_id", eventId );

			// The reply handler for this request calls no CheckServerError.
			Request( "/special_offer/register", new WWWCallback( ResponseSpecialOfferRegister, callbackFunction ), dicData);
		}
		public void ResponseSpecialOfferRegister( WWWItem item, object callbackObject)
		{
			// The error code is passed through unchanged, so the caller must tell failure apart by
			// it.
			Dictionary<string, object> dicData = item.objDownloaded as Dictionary<string, object>;

			item.Unload( true );
			if( callbackObject != null ) {
				(callbackObject as DelegateCallbackObjectData).Invoke( ( ServerErrorType )item.gameServerResponseError, dicData );
			}
			NguiController.instance.HideProgressDialog();
		}
#endregion

#region 기프트코드 사용
		/// <summary>
		/// 기프트 코드 사용.
		/// </summary>
		public void RequestGiftCodeUse( string giftcode, DelegateCallbackObjectData callbackFunction)
		{
			Dictionary<string, object> dicData = new Dictionary<string, object>();

			// The gift code is sent under the couponId key.
			dicData.Add( "couponId", giftcode );
		
			Request( "/coupon/use", new WWWCallback( ResponseGiftCodeUse, callbackFunction ), dicData);

		}

		public void ResponseGiftCodeUse( WWWItem item, object callbackObject)
		{
			// Both paths hand the delegate a dictionary carrying an errorcode entry, so callers
			// can read it from the data as well as from the first argument.
			Dictionary<string, object> dicData = null;
		
			if( !CheckServerError( item ) ) {
				// On failure a fresh dictionary holds only the server's error code.
				dicData = new Dictionary<string, object>();
				dicData.Add( "errorcode", item.gameServerResponseError );
				if( callbackObject != null ) {
					(callbackObject as DelegateCallbackObjectData).Invoke( ( ServerErrorType )item.gameServerResponseError, dicData );
				}
				return;
			}
			dicData = item.objDownloaded as Dictionary<string, object>;
			// On success errorcode is added to the downloaded dictionary as 0. Dictionary.Add
			// throws if the server already returned an errorcode key.
			dicData.Add( "errorcode", 0 );

			item.Unload( true );
			if( callbackObject != null ) {
				(callbackObject as DelegateCallbackObjectData).Invoke( ( ServerErrorType )item.gameServerResponseError, dicData );
			}
			NguiController.instance.HideProgressDialog();
		}

#endregion

#region 추천인 입력
		/// <summary>
		/// 추천인 입력.
		/// </summary>
		public void RequestInputRecommendation( string nickname, DelegateCallbackObjectData callbackFunction)
		{
			Dictionary<string, object> dicData = new Dictionary<string, object>();

			// The recommender is identified by nickname only.
			dicData.Add( "nickname", nickname );
		
			Request( "/game/recommendation", new WWWCallback( ResponseInputRecommendation, callbackFunction ), dicData);

		}

		public void ResponseInputRecommendation( WWWItem item, object callbackObject)
		{
			// This follows the gift-code pattern: failure yields a new dictionary with the server
			// error code, and success yields the downloaded data with errorcode set to 0.
			Dictionary<string, object> dicData = null;
			if( !CheckServerError( item ) ) {
				dicData = new Dictionary<string, object>();
				dicData.Add( "errorcode", item.gameServerResponseError );
				if( callbackObject != null ) {
					(callbackObject as DelegateCallbackObjectData).Invoke( ( ServerErrorType )item.gameServerResponseError, dicData );
				}
				return;
			}
		
			dicData = item.objDownloaded as Dictionary<string, object>;
			// Add writes the success marker straight into the server's dictionary, and it would
			// throw if that key were already present.
			dicData.Add( "errorcode", 0 );

			item.Unload( true );
			if( callbackObject != null ) {
				(callbackObject as DelegateCallbackObjectData).Invoke( ( ServerErrorType )item.gameServerResponseError, dicData );
			}
			NguiController.instance.HideProgressDialog();
		}

#endregion

	}
}
