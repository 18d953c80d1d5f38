/*
 * Shows a limited-time gem bundle offer and drives its purchase. Init resolves the offer from the
 * event manager's active offers or from the stored personal offer, then looks up its store
 * product. It closes itself on any failure and, on first display, stores the offer with an expiry
 * time. Purchase checks that expiry, disables the buttons and hands off to the purchase manager.
 * Its callback refreshes inbox data, after which RefreshInboxCount removes the offer, updates the
 * HUD, re-enables the buttons and closes.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using RenriVo;


public class SpecialOfferPopup : BasePopup {
	public UITexture maidSprite;
	public UILabel maidText;
	public UILabel specialOfferTypeLabel;

	public GameObject specialOfferProductParent;
	public GameObject[] specialOfferProductsPrefab;

	public UILabel sellPrice;
	public GameObject policyButtonGo;

	private InitArg _initArg;
	private long _expiredTime;
	
	public struct InitArg {
		public string eventId;
		public string eventTitle;
		public string eventDesc;
	}

	private SpecialOfferBundleCash _bundleCash;
	private InAppPurchaseTable _inAppPurchaseTable;

	public override void Init (object uiData) {
		// Every failed check below closes the popup, if one is active, and returns, so the popup
		// does not stay open without an offer and a product.
		if (!(uiData is InitArg)) {
			if (PopupManager.instance.IsPopupActive()) {
				PopupManager.instance.Dequeue();
			}
			return;
		}
		_bundleCash = null;
		_initArg = (InitArg)uiData;
		// An active offer of any type other than bundle cash is rejected. Only when the id is
		// absent is the stored personal offer tried, matched by its eventId entry.
		if (EventManager.instance.specialOffer.ContainsKey(_initArg.eventId)) {
			if (EventManager.instance.specialOffer[_initArg.eventId].eventType == BaseEvent.EventType.SPECIALOFFER_BUNDLECASH) {
				_bundleCash = EventManager.instance.specialOffer[_initArg.eventId] as SpecialOfferBundleCash;
			} else {
				if (PopupManager.instance.IsPopupActive()) {
					PopupManager.instance.Dequeue();
				}
				return;
			}
		} else if (EventManager.instance.mySpecialOffer.ContainsKey("eventId") &&
			Convert.ToString(EventManager.instance.mySpecialOffer["eventId"]) == _initArg.eventId) {
			_bundleCash = EventManager.instance.mySpecialOffer["event"] as SpecialOfferBundleCash;
		}
		if (_bundleCash == null) {
			if (PopupManager.instance.IsPopupActive()) {
				PopupManager.instance.Dequeue();
			}
			return;
		}
		_inAppPurchaseTable = ShopTable.instance.GetGemTable(Convert.ToInt32(_bundleCash.productId));
		if (_inAppPurchaseTable == null) {
			if (PopupManager.instance.IsPopupActive()) {
				PopupManager.instance.Dequeue();
			}
			return;
		}
		sellPrice.text = _inAppPurchaseTable.formattedPrice;
		SetBundleCashPopup();
		specialOfferTypeLabel.text = _initArg.eventTitle;
		maidText.text = _initArg.eventDesc;

		SetTouchEnable(true);

		// The offer is recorded only when no personal offer is stored, so reopening keeps the
		// first expiry. For example, an offer shown at server time 1000 with duration 3600 expires
		// at 4600.
		if (EventManager.instance.mySpecialOffer == null || EventManager.instance.mySpecialOffer.Count == 0) {
			EventManager.instance.ResetMySpecialOffer();
			EventManager.instance.mySpecialOffer.Add("eventId", _bundleCash.id);
			EventManager.instance.mySpecialOffer.Add("buy", false);
			EventManager.instance.mySpecialOffer.Add("event", _bundleCash);
			EventManager.instance.mySpecialOffer.Add("expiredTime", JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() + _bundleCash.duration);
			NguiController.instance.buildHud.GetComponent<BuildHud> ().CheckEventMark ();
		}
		// _expiredTime is not reset in Init. Without this key it keeps its earlier value, 0 on a
		// new instance, which OnClickPurchase treats as expired.
		if (EventManager.instance.mySpecialOffer.ContainsKey("expiredTime")) {
			_expiredTime = Convert.ToInt64(EventManager.instance.mySpecialOffer["expiredTime"]);
		}

		policyButtonGo.SetActive (false);
	}

	public override void Close () {
		base.Close();
	}

	public override void BackButton() {
		OnClickCloseButton();
	}

	/// <summary>
	/// Builds the bundle view only when there are at most five products. The prefab index is
	/// productCount capped at 4, e.g. 2 products use prefab 2 and 7 use prefab 4. Slot 0 shows the
	/// gem count with thousands separators, such as 12,500.
	/// </summary>
	private void SetBundleCashPopup() {
		if (_bundleCash.products.Count > 5) {
			return;
		}
		RenriVo.Base.RenriVoUtility.DeleteChildObject(specialOfferProductParent, false);

		GameObject specialOfferBundleCash = GameObject.Instantiate(specialOfferProductsPrefab[Mathf.Min(_bundleCash.productCount, 4)]) as GameObject;
		specialOfferBundleCash.transform.parent = specialOfferProductParent.transform;
		specialOfferBundleCash.transform.localPosition = Vector3.zero;
		specialOfferBundleCash.transform.localScale = Vector3.one;
		specialOfferBundleCash.GetComponent<SpecialOfferComponent>().productLabel[0].text = 
			string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.OfferResource_Gem), _inAppPurchaseTable.gems.ToString("#,0"));
		specialOfferBundleCash.GetComponent<SpecialOfferComponent>().productTextures[0].mainTexture = ResourceManager.instance.LoadResource<Texture2D>("Icon/Result/GemNoTrim");

		// Further product slots are filled only when productCount is positive.
		if (_bundleCash.productCount > 0) {
			specialOfferBundleCash.GetComponent<SpecialOfferComponent>().Init(_bundleCash.products, _bundleCash.productCount);
		}
	}
	
	private void OnClickCloseButton() {
		PopupManager.instance.Dequeue();
	}

	private void OnClickPolicyButton() {
		// Only the global App Store and Google markets open the terms webview, which reports back
		// by calling CloseWebview on this object by name; the other markets do nothing.
		switch (JWWW.instance.myIni.marketType) {
		case JWWW.MyIni.MarketType.EDITOR:
			break;
		case JWWW.MyIni.MarketType.APPSTORE_GLOBAL:
		case JWWW.MyIni.MarketType.GOOGLE_GLOBAL:
			UnityPluginManager.instance.ShowWebview("https://terms.example/Terms_of_Service.html", LocalizationSystem.LocalizationTable.instance.
			                                        GetString(LocalizationSystem.LocalizationType.GlobalSettingWindow_AgreementTitle), this.gameObject.name, "CloseWebview");
			break;
		case JWWW.MyIni.MarketType.FACEBOOK_CANVAS:
			break;
		}
	}

	private void RefreshInboxCount() {
		if (EventManager.instance.specialOffer.ContainsKey(_bundleCash.id)) {
			EventManager.instance.specialOffer.Remove(_bundleCash.id);
		}
		string firstBonusEventId = null;
		// The id is collected and removed after the loop because a Dictionary cannot be modified
		// while it is enumerated. Only the first matching first-bonus event is removed.
		foreach (KeyValuePair<string, BaseEvent> shopEvent in EventManager.instance.shopEvent) {
			if (shopEvent.Value.eventType == BaseEvent.EventType.FIRSTBONUS_TREASURE) {
				firstBonusEventId = shopEvent.Value.id;
				break;
			}
		}
		if (firstBonusEventId != null) {
			EventManager.instance.shopEvent.Remove(firstBonusEventId);
		}
		NguiController.instance.buildHud.GetComponent<BuildHud> ().CheckInboxCount ();
		EventManager.instance.ResetMySpecialOffer();
		NguiController.instance.buildHud.GetComponent<BuildHud> ().CheckEventMark ();
		SetTouchEnable(true);
		PopupManager.instance.Dequeue();
	}

	private void OnClickPurchase() {
		// An expired offer pops the window instead of starting a purchase.
		if (_expiredTime < JWWW.instance.serverTimestamp.GetCurrentServerTimestamp()) {
			WindowManager.instance.PopWindow(null);
			return;
		}
		if (_inAppPurchaseTable != null) {
			// On the global App Store market the popup is dequeued before the purchase starts.
			// Elsewhere it stays open with its buttons disabled; RefreshInboxCount, reached
			// through PurchaseSpecialOffer, re-enables them.
			if (JWWW.instance.myIni.marketType == JWWW.MyIni.MarketType.APPSTORE_GLOBAL) {
				PopupManager.instance.Dequeue();
			}
			SetTouchEnable(false);
			IAPManager.instance.OnClickGemProductButton (_inAppPurchaseTable, this.PurchaseSpecialOffer, _bundleCash.id, false);
		}
	}
	public void PurchaseSpecialOffer() {
		Main.instance.myPlayerDataManager.playerData.inboxData.RefreshServerInboxData(RefreshInboxCount, true);
	}

	public void SetTouchEnable(bool isEnable) {
		// Passing true includes inactive children, so hidden buttons are switched as well.
		UIImageButton[] imageButtons = gameObject.GetComponentsInChildren<UIImageButton>(true);
		foreach (UIImageButton imageButton in imageButtons) {
			imageButton.isEnabled = isEnable;
		}
	}
}
