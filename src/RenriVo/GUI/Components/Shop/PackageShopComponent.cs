/*
 * Fills one package shop entry from an event, choosing the layout by the event's runtime type:
 * starter pack, hero pack or monthly term offer. Init must run before any click. It stores the
 * window and event, hides the time labels, both item views and the disabled background, and then
 * turns on only what the matching branch needs. Price and thumbnail come from the in-app purchase
 * table row found by the event's product id. The click handler hands the stored event back to the
 * window.
 */
using UnityEngine;
using System;
using RenriVo.Base;
using RenriVo.Base.Event;
using RenriVo.AssistantSystem.J;
using RenriVo.Controller;
using RenriVo.GUI.Windows;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Popup;
using RenriVo.Manager;
using LocalizationSystem;
using Player.Bg;

namespace RenriVo.GUI.Components.Shop
{
	public class PackageShopComponent : MonoBehaviour
	{
		public UILabel titleLabel;
		public UILabel costLabel;
		public UILabel remainTime;
		public UILabel nextRemainTime;

		public GameObject heroItemGo;
		public GameObject itemGo;

		public UISprite heroitemBackgroundSprite;
		public UITexture heroItemTexture;
		public HeroGradeComponent heroGradeComponent;

		public UITexture itemTexture;

		public GameObject disableBgGo;

		PackageShopWindow _packageShopWindow;
		BaseEvent _baseEvent;
		/// <summary>
		/// Reset to false on every Init and set true only in the monthly-pack branch, when the
		/// player's event progress records that term offer.
		/// </summary>
		bool _alreadyPurchased;


		public void Init (PackageShopWindow packageShopWindow, BaseEvent baseEvent)
		{
			_packageShopWindow = packageShopWindow;
			_baseEvent = baseEvent;
			_alreadyPurchased = false;

			// Everything is hidden first so a reused entry does not keep views from an earlier
			// event type. An event that matches none of the three types stays fully hidden, and
			// its labels keep their old text.
			remainTime.gameObject.SetActive (false);
			nextRemainTime.gameObject.SetActive (false);
			heroItemGo.SetActive (false);
			itemGo.SetActive (false);
			disableBgGo.SetActive (false);

			OneTimeOfferStarterPack oneTimeOfferStarterPack = null;
			OneTimeOfferHeroPack oneTimeOfferHeroPack = null;
			TermOfferMonthlyPack termOfferEventItem = null;

			if (baseEvent is OneTimeOfferStarterPack) {
				oneTimeOfferStarterPack = baseEvent as OneTimeOfferStarterPack;
				if (oneTimeOfferStarterPack != null) {
					itemGo.SetActive (true);
					titleLabel.text = oneTimeOfferStarterPack.title;

					// initialize thumb image path as default
					string path = "Icon/ShopThumb/booster1";

					// If the product id cannot be converted to an int, Convert.ToInt32 throws and
					// the rest of Init is skipped.
					InAppPurchaseTable inAppPurchaseTable = ShopTable.instance.GetGemTable (System.Convert.ToInt32 (oneTimeOfferStarterPack.productId));
					// With no table row, the cost label keeps its previous text and the default
					// thumbnail path is used.
					if (inAppPurchaseTable != null) {
						costLabel.text = inAppPurchaseTable.formattedPrice;

						if (!string.IsNullOrEmpty (inAppPurchaseTable.imagePath)) {
							// if inAppPurchaseTable.imagePath is valid, overwrite to its value
							path = inAppPurchaseTable.imagePath.Trim ();
						}
					}

					itemTexture.mainTexture = ResourceManager.instance.LoadResource<Texture2D> (path);
				}
			} else if (baseEvent is OneTimeOfferHeroPack) {
				oneTimeOfferHeroPack = baseEvent as OneTimeOfferHeroPack;

				if (oneTimeOfferHeroPack != null) {
					heroItemGo.SetActive (true);
					titleLabel.text = oneTimeOfferHeroPack.title;

					InAppPurchaseTable inAppPurchaseTable = ShopTable.instance.GetGemTable (System.Convert.ToInt32 (oneTimeOfferHeroPack.productId));
					if (inAppPurchaseTable != null) {
						costLabel.text = inAppPurchaseTable.formattedPrice;
					}

					// Only the first product in the list is drawn. An empty list leaves the hero
					// texture as it was.
					if (oneTimeOfferHeroPack.productList.Count > 0) {
						Player.Inbox.ProductItemInfo productItemInfo = oneTimeOfferHeroPack.productList[0];
						NguiController.instance.SetItemInfo (heroItemTexture, heroitemBackgroundSprite, null, productItemInfo, heroGradeComponent);
					}
						
					// GetRemainingTime turns the offer's end timestamp into a remaining duration,
					// which is then formatted as a short string inside the Event_Remain text.
					long endTime = JWWW.instance.serverTimestamp.GetRemainingTime (oneTimeOfferHeroPack.endTime);
					remainTime.gameObject.SetActive (true);
					remainTime.text = string.Format (LocalizationTable.instance.GetString(LocalizationType.Event_Remain), JWWW.instance.serverTimestamp.GetRemainingTimeToShortString (endTime, false));
				}
			} else if (baseEvent is TermOfferMonthlyPack) {
				termOfferEventItem = baseEvent as TermOfferMonthlyPack;
				if (termOfferEventItem != null) {
					itemGo.SetActive (true);
					titleLabel.text = termOfferEventItem.title;

					// initialize thumb image path as default
					string path = "Icon/ShopThumb/daily1";

					InAppPurchaseTable inAppPurchaseTable = ShopTable.instance.GetGemTable (System.Convert.ToInt32 (termOfferEventItem.productId));
					if (inAppPurchaseTable != null) {
						costLabel.text = inAppPurchaseTable.formattedPrice;

						if (!string.IsNullOrEmpty (inAppPurchaseTable.imagePath)) {
							// if inAppPurchaseTable.imagePath is valid, overwrite to its value
							path = inAppPurchaseTable.imagePath.Trim ();
						}
					}

					itemTexture.mainTexture = ResourceManager.instance.LoadResource<Texture2D> (path);

					// A term offer counts as bought when the player's event progress holds an
					// entry for this event id.
					if (Controller.Main.instance.myPlayerDataManager.playerData.eventProgressData.CheckTermOfferItem (termOfferEventItem.id)) {
						long purchasedTime = Controller.Main.instance.myPlayerDataManager.playerData.eventProgressData.GetPurchasedTermOffItemRemainTime (termOfferEventItem.id);
						long remainTime = JWWW.instance.serverTimestamp.GetRemainingTime (purchasedTime);

						// a pack was already purchased but it 's not yet expired.
						if (remainTime > 0) {
							this.remainTime.gameObject.SetActive (true);
							this.remainTime.text = string.Format (LocalizationTable.instance.GetString(LocalizationType.PkgShop_RemainTime), string.Format (LocalizationTable.instance.GetString(LocalizationType.Event_Remain), JWWW.instance.serverTimestamp.GetRemainingTimeToDayString (remainTime, false)));
							nextRemainTime.gameObject.SetActive (true);
							// The same remaining duration is formatted in hours, after the
							// localized Next text and ": ".
							nextRemainTime.text = string.Format (LocalizationTable.instance.GetString(LocalizationType.PkgShop_Next) + ": {0}", string.Format (LocalizationTable.instance.GetString(LocalizationType.Event_Remain), JWWW.instance.serverTimestamp.GetRemainingTimeToHourString (remainTime, true)));
						}

						// The background is disabled and the flag set even when the remaining time
						// is zero or below. In that case both time labels stay hidden.
						disableBgGo.SetActive (true);
						_alreadyPurchased = true;
					}
				}
			}
		}


		/// <summary>
		/// Bound to the package button's click. It does nothing until Init has stored a window, and
		/// otherwise forwards the stored event to the window.
		/// </summary>
		[Beebyte.Obfuscator.SkipRenameAttribute]
		void OnClickPackageButton ()
		{
			if (_packageShopWindow != null) {
				_packageShopWindow.ShowItemInfo (_baseEvent);
			}
		}
	}
}
