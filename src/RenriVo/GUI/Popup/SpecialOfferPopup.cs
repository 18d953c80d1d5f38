/*
 * Shows a time-limited bundle offer and starts its in-app purchase. Init looks the offer up by
 * event id in EventManager.specialOffer, or else in the saved deal in mySpecialOffer, then finds
 * its price row, and closes itself when any step fails. The first time an offer is shown it is
 * saved with an expiry of now plus its duration, and purchase is refused after that time. After a
 * purchase the inbox is refreshed, then RefreshInboxCount removes the offer and one first-purchase
 * bonus event, clears the saved deal, updates the HUD and closes.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using RenriVo.AssistantSystem.J;
using RenriVo.Base;
using RenriVo.Base.Event;
using RenriVo.Controller;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Components;
using RenriVo.GUI.Components.ListComponent;
using RenriVo.GUI.Hud;
using RenriVo.Manager;
using Player.Inbox;
using LocalizationSystem;


namespace RenriVo.GUI.Popup
{
    public class SpecialOfferPopup : BasePopup
    {
        public struct InitArg
        {
            public string eventId;
            public string eventTitle;
            public string eventDesc;
        }

        public UILabel specialOfferTypeLabel;

        public GameObject productListGo;

        public UILabel orgPrice;

        public UILabel sellPrice;

        public GameObject policyButtonGo;

        public List<PackageItemComponent> ImmediateBoosterHeroProuctList;


        private InitArg _initArg;
        private long _expiredTime = 0;

        private SpecialOfferBundleCash _bundleCash;
        private InAppPurchaseTable _inAppPurchaseTable;


        /// <summary>
        /// Every failure path dequeues only when a popup is active, then returns without filling
        /// the UI.
        /// </summary>
        public override void Init(object uiData)
        {
            if (uiData is InitArg == false)
            {
                if (PopupManager.instance.IsPopupActive())
                {
                    PopupManager.instance.Dequeue();
                }
                return;
            }

            // Cleared so that a bundle from an earlier opening can't pass the null check below.
            _bundleCash = null;

            _initArg = (InitArg)uiData;
            // An id found among the live offers must be a bundle-cash event; any other type closes
            // the popup even if the saved deal matches.
            if (EventManager.instance.specialOffer.ContainsKey(_initArg.eventId) == true)
            {
                if (EventManager.instance.specialOffer[_initArg.eventId].eventType == BaseEvent.EventType.SPECIALOFFER_BUNDLECASH)
                {
                    _bundleCash = EventManager.instance.specialOffer[_initArg.eventId] as SpecialOfferBundleCash;
                }
                else
                {
                    if (PopupManager.instance.IsPopupActive())
                    {
                        PopupManager.instance.Dequeue();
                    }
                    return;
                }
            }
            else if (EventManager.instance.mySpecialOffer.ContainsKey("eventId")
                && Convert.ToString(EventManager.instance.mySpecialOffer["eventId"]) == _initArg.eventId)
            {
                // Fallback to the saved deal, matched by its stored "eventId" entry.
                _bundleCash = EventManager.instance.mySpecialOffer["event"] as SpecialOfferBundleCash;
            }

            if (_bundleCash == null)
            {
                if (PopupManager.instance.IsPopupActive())
                {
                    PopupManager.instance.Dequeue();
                }
                return;
            }

            // productId is converted to int to find the gem shop row, which supplies the sell
            // price and is passed to the purchase.
            _inAppPurchaseTable = ShopTable.instance.GetGemTable(Convert.ToInt32(_bundleCash.productId));
            if (_inAppPurchaseTable == null)
            {
                if (PopupManager.instance.IsPopupActive())
                {
                    PopupManager.instance.Dequeue();
                }
                return;
            }

            if (orgPrice != null)
            {
				// Prices are shown with a leading dollar sign. The original price is written only
				// when it is above zero; otherwise the label keeps its previous text.
				if(_bundleCash.orgPrice > 0f) orgPrice.text = string.Format("${0}", _bundleCash.orgPrice);
            }
            sellPrice.text = string.Format("${0}", _inAppPurchaseTable.price);
            specialOfferTypeLabel.text = _initArg.eventTitle;

            SetTouchEnable(true);

            //  특별 할인 딜 이벤트 저장
            if (EventManager.instance.mySpecialOffer == null || EventManager.instance.mySpecialOffer.Count == 0)
            {
                // Runs only when no deal is saved. The expiry is fixed here as the current server
                // time plus the bundle duration, so reopening the popup keeps the first expiry
                // instead of restarting it.
                EventManager.instance.ResetMySpecialOffer();
                EventManager.instance.mySpecialOffer.Add("eventId", _bundleCash.id);
                EventManager.instance.mySpecialOffer.Add("buy", false);
                EventManager.instance.mySpecialOffer.Add("event", _bundleCash);
                EventManager.instance.mySpecialOffer.Add("expiredTime", JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() + _bundleCash.duration);

                NguiController.instance.buildHud.GetComponent<BuildHud>().CheckEventMark();
            }

            if (EventManager.instance.mySpecialOffer.ContainsKey("expiredTime"))
            {
                // _expiredTime comes from whatever deal is saved, and OnClickPurchase compares it
                // against the server time.
                _expiredTime = Convert.ToInt64(EventManager.instance.mySpecialOffer["expiredTime"]);
            }

            // 리스트 활성화
            int maxCount = Mathf.Max(ImmediateBoosterHeroProuctList.Count, _bundleCash.productList.Count);
            // Slots pair with products by index: a slot with a product is shown and filled, a slot
            // beyond the product count is hidden, and products beyond the slot count are not
            // shown.
            for (int i = 0; i < maxCount; ++i)
            {
                if (i < _bundleCash.productList.Count && i < ImmediateBoosterHeroProuctList.Count)
                {
                    ImmediateBoosterHeroProuctList[i].gameObject.SetActive(true);
                    ImmediateBoosterHeroProuctList[i].Init(_bundleCash.productList[i]);
                }
                else if (i < ImmediateBoosterHeroProuctList.Count)
                {
                    ImmediateBoosterHeroProuctList[i].gameObject.SetActive(false);
                }
            }
            int enableCount = Mathf.Min(ImmediateBoosterHeroProuctList.Count, _bundleCash.productList.Count);
            var tempV3 = productListGo.transform.localPosition;
            // The list moves up by 30 per shown slot, e.g. 3 slots give y = 60 * 3 / 2 = 90; the
            // other axes keep their position.
            productListGo.transform.localPosition = new Vector3(tempV3.x, 60 * enableCount / 2, tempV3.z);


            policyButtonGo.SetActive(false);
        }

        public override void Close()
        {
            base.Close();
        }

        public override void BackButton()
        {
            OnClickCloseButton();
        }

        [Beebyte.Obfuscator.SkipRenameAttribute]
        void OnClickCloseButton()
        {
            PopupManager.instance.Dequeue();
        }

        [Beebyte.Obfuscator.SkipRenameAttribute]
        void OnClickPolicyButton()
        {
            UnityPluginManager.instance.ShowWebview("https://terms.example/Terms_of_Service.html", LocalizationTable.instance.GetString(LocalizationType.GlobalSettingWindow_AgreementTitle), name, "CloseWebview");
        }

        /// <summary>
        /// Runs after the inbox refresh that follows a purchase, starting by dropping the bought
        /// offer from the live offers.
        /// </summary>
        void RefreshInboxCount()
        {
            if (EventManager.instance.specialOffer.ContainsKey(_bundleCash.id) == true)
            {
                EventManager.instance.specialOffer.Remove(_bundleCash.id);
            }

            // 첫구매 체크 하위호환 이벤트
            string firstBonusTreasureKey = null;
            // Only the first FIRSTBONUS_TREASURE event is found. It is removed after the loop
            // because removing a key while enumerating a Dictionary throws.
            foreach (KeyValuePair<string, BaseEvent> item in EventManager.instance.shopEvent)
            {
                if (item.Value.eventType == BaseEvent.EventType.FIRSTBONUS_TREASURE)
                {
                    firstBonusTreasureKey = item.Value.id;
                    break;
                }
            }

            if (firstBonusTreasureKey != null)
            {
                EventManager.instance.shopEvent.Remove(firstBonusTreasureKey);
            }

            // UI 초기화
            NguiController.instance.buildHud.GetComponent<BuildHud>().CheckInboxCount();

            // The saved deal is cleared after the HUD inbox update, then the event mark is
            // rechecked and the buttons are re-enabled before the popup closes.
            EventManager.instance.ResetMySpecialOffer();
            NguiController.instance.buildHud.GetComponent<BuildHud>().CheckEventMark();
            SetTouchEnable(true);
            PopupManager.instance.Dequeue();
        }

        [Beebyte.Obfuscator.SkipRenameAttribute]
        void OnClickPurchase()
        {
            // Once the saved expiry has passed, the purchase is not started and a window is popped
            // instead.
            if (_expiredTime < JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
            {
                WindowManager.instance.PopWindow(null);
                return;
            }

            if (_inAppPurchaseTable != null)
            {
				// On the global App Store market the popup is dequeued before the purchase starts.
				// On other markets it stays open with its buttons disabled until RefreshInboxCount
				// re-enables them.
				if (JWWW.instance.myIni.marketType == JWWW.MyIni.MarketType.APPSTORE_GLOBAL)
                {
                    PopupManager.instance.Dequeue();
                }

                SetTouchEnable(false);
                IAPManager.instance.OnClickGemProductButton(_inAppPurchaseTable, _bundleCash.id, PurchaseSpecialOffer);
            }
        }

        public void PurchaseSpecialOffer()
        {
            Main.instance.myPlayerDataManager.playerData.inboxData.RefreshServerInboxData(RefreshInboxCount);
        }

        /// <summary>
        /// Passing true includes inactive children, so buttons in hidden slots are switched too.
        /// </summary>
        public void SetTouchEnable(bool isEnable)
        {
            UIImageButton[] buttons = GetComponentsInChildren<UIImageButton>(true);
            foreach (UIImageButton eachButton in buttons)
            {
                eachButton.isEnabled = isEnable;
            }
        }
    }
}
