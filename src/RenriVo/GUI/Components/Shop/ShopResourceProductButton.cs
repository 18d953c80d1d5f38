/*
 * Turns a resource exchange row into a gem purchase flow. Init copies the row and fixes the gem
 * price, lowered by the last active discount-shop event that lists this product type. A click
 * checks the player's gems, then queues either a two-button confirm popup or the need-gem popup.
 * Confirming sends the purchase request with the product id and discount event id. The reply
 * handler deducts gems, stores the gained resource locally and rebuilds the shop window, and every
 * price it checks, shows or deducts is the discountedPrice fixed at the last Init.
 */
using System;
using System.Collections.Generic;
using Beebyte.Obfuscator;
using RenriVo;
using RenriVo.AssistantSystem.J;
using RenriVo.Base;
using RenriVo.Base.Event;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Popup;
using RenriVo.GUI.Windows;
using RenriVo.Manager;
using UnityEngine;

namespace RenriVo.GUI.Components.Shop
{
	public class ShopResourceProductButton : MonoBehaviour
	{
		/// <summary>
		/// Set only by Init with a non-null row; while it is null, clicks do nothing.
		/// </summary>
		private ResourceExchangeTable _resourceExchangeTable;

		/// <summary>
		/// Id of the event whose rate set discountedPrice, sent along with the purchase request;
		/// null when no event applies.
		/// </summary>
		private string discountEventId;

		private int discountedPrice;

		public void Init(ResourceExchangeTable shopProductTable)
		{
			if (shopProductTable != null)
			{
				_resourceExchangeTable = shopProductTable;
				discountEventId = null;
				// Start from the full price so it stands when no event matches; the price string
				// is parsed here, and a non-numeric value throws FormatException.
				discountedPrice = Convert.ToInt32(_resourceExchangeTable.price);
				// Each matching event overwrites both fields, so with several matches the last one
				// enumerated wins.
				foreach (KeyValuePair<string, BaseEvent> item in EventManager.instance.shopEvent)
				{
					// An event counts only while now lies strictly between its start and end, and
					// only if its product list holds the upper-cased enum name of this type, e.g.
					// GOLD.
					if (item.Value.startTime < JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() && item.Value.endTime > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() && item.Value.eventType == BaseEvent.EventType.DISCOUNT_SHOP && (item.Value as DiscountShop).products.Contains(_resourceExchangeTable.productType.ToString().ToUpper()))
					{
						discountEventId = item.Value.id;
						discountedPrice = EventManager.instance.CalcDiscountedValue(Convert.ToInt32(_resourceExchangeTable.price), (item.Value as DiscountShop).rate);
					}
				}
			}
		}

		[SkipRename]
		private void OnClickShopProductButton()
		{
			if (_resourceExchangeTable != null)
			{
				ResourceExchangeButton();
			}
		}

		private void ResourceExchangeButton()
		{
			// Having exactly as many gems as the price counts as affordable.
			if (discountedPrice <= Controller.Main.instance.myPlayerDataManager.playerData.basicData.gem)
			{
				TwoButtonPopup.InitArguments initArguments = new TwoButtonPopup.InitArguments();
				initArguments.titleText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.BuyResourcePopup_Tiltle);
				// A product type other than these three leaves descText unset.
				switch (_resourceExchangeTable.productType)
				{
				case NguiController.CostType.GOLD:
					initArguments.descText = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.BuyResourcePopup_GoldDesc), _resourceExchangeTable.resourceToGain.ToString("#,0"));
					break;
				case NguiController.CostType.NECTAR:
					initArguments.descText = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.BuyResourcePopup_NectarDesc), _resourceExchangeTable.resourceToGain.ToString("#,0"));
					break;
				case NguiController.CostType.AETHER:
					initArguments.descText = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.BuyResourcePopup_AetherDesc), _resourceExchangeTable.resourceToGain.ToString("#,0"));
					break;
				}
				initArguments.resourceType = BasePopup.ResourceType.GEM;
				initArguments.firstButtonText = discountedPrice.ToString();
				initArguments.firstButtonClickHandler = ConfirmResourceExchange;
				initArguments.secondButtonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.BuildHud_BgMenuCancel);
				initArguments.secondButtonClickHandler = CancelResourceExchange;
				PopupManager.instance.Enqueue<TwoButtonPopup>(initArguments, BasePopup.PopupType.NORMAL);
			}
			else
			{
				Popup.PopupHelper.instance.NeedGemPopup();
			}
		}

		private void ConfirmResourceExchange(object price)
		{
			NetworkManager.instance.RequestPurchaseResource(_resourceExchangeTable.productId.ToString(), DidPurchaseResource, discountEventId);
		}

		/// <summary>
		/// param must be a boxed bool. Only true changes anything; on false, the data and the
		/// queued popup stay as they are.
		/// </summary>
		private void DidPurchaseResource(ServerErrorType errorType, object param)
		{
			bool isPurchased = (bool)param;
			if (isPurchased)
			{
				// Gems are deducted locally at the same discountedPrice shown in the popup, and
				// the gem use is tracked with the discount event id.
				Controller.Main.instance.myPlayerDataManager.playerData.basicData.UseGem(discountedPrice);
				if (_resourceExchangeTable.productType == NguiController.CostType.GOLD)
				{
					FiveRocksManager.instance.TrackUseGem(FiveRocksManager.GEM_USE_TYPE.BUY_GOLD, discountedPrice, discountEventId);
				}
				else if (_resourceExchangeTable.productType == NguiController.CostType.NECTAR)
				{
					FiveRocksManager.instance.TrackUseGem(FiveRocksManager.GEM_USE_TYPE.BUY_NECTAR, discountedPrice, discountEventId);
				}
				else if (_resourceExchangeTable.productType == NguiController.CostType.AETHER)
				{
					FiveRocksManager.instance.TrackUseGem(FiveRocksManager.GEM_USE_TYPE.BUY_AETHER, discountedPrice, discountEventId);
				}
				int curStorableRes = default(int);
				int gainAmount = _resourceExchangeTable.resourceToGain;
				if (_resourceExchangeTable.productType == NguiController.CostType.GOLD)
				{
					Controller.Main.instance.myPlayerDataManager.playerData.bgData.StoreGold(gainAmount, out curStorableRes);
				}
				else if (_resourceExchangeTable.productType == NguiController.CostType.NECTAR)
				{
					Controller.Main.instance.myPlayerDataManager.playerData.bgData.StoreNectar(gainAmount, out curStorableRes);
				}
				else if (_resourceExchangeTable.productType == NguiController.CostType.AETHER)
				{
					Controller.Main.instance.myPlayerDataManager.playerData.bgData.StoreAether(gainAmount, out curStorableRes);
				}
				// Once local data is updated, close the confirm popup and redraw the resources,
				// the product list and the current category of the shop window.
				PopupManager.instance.Dequeue();
				ShopWindow window = WindowManager.instance.GetWindow<ShopWindow>();
				window.SetResources();
				window.ResetShopList();
				window.SetSubWindow(window.curCategory);
			}
		}

		private void CancelResourceExchange(object price)
		{
			PopupManager.instance.Dequeue();
		}
	}
}
