/*
 * Handles the buy action for one gold or nectar exchange product paid in gems. Init stores the
 * table row and scans the shop events for an active discount whose product list names the product
 * type, recording that event's id and the discounted price. A click checks the gem balance and
 * queues a two-button confirm popup. Confirming sends a purchase request that carries the discount
 * id. The server callback then deducts gems, stores the gained resource, closes the popup and
 * refreshes the shop window.
 */
using System;
using Common.Table;
using Common.Table.Shop;
using LocalizationSystem;
using Player;
using Player.Basic;

public class ShopResourceProductButton : UnityEngine.MonoBehaviour
{
    ResourceExchangeTable _resourceExchangeTable;
	/// <summary>
	/// Null when no active discount applies; it is sent with the purchase request and with the gem
	/// tracking call.
	/// </summary>
	string discountEventId;
	/// <summary>
	/// The price actually charged. The balance check, the button text and the gem deduction all use
	/// it, so the three agree.
	/// </summary>
	int discountedPrice;

    public void Init(ResourceExchangeTable shopProductTable)
    {
        if (shopProductTable != null)
        {
            _resourceExchangeTable = shopProductTable;
			discountEventId = null;
			// price is held as text and converted to an int; a non-numeric value makes
			// Convert.ToInt32 throw.
			discountedPrice = Convert.ToInt32(_resourceExchangeTable.price);
			
			// Every event is checked and later matches overwrite earlier ones, so when several
			// active discounts list this product the last one enumerated wins.
			foreach(var kv in EventManager.instance.shopEvent)
			{
				var value = kv.Value;
				// An event is active only when now lies strictly between its start and end. The
				// enum name is upper-cased to compare against the discount's product list, for
				// example GOLD.
				if(value.startTime < JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() && value.endTime > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() 
					&& value.eventType == BaseEvent.EventType.DISCOUNT_SHOP 
					&& (value as DiscountShop).products.Contains(_resourceExchangeTable.productType.ToString().ToUpper()))
				{
					discountEventId = value.id;
					discountedPrice = EventManager.instance.CalcDiscountedValue(Convert.ToInt32(_resourceExchangeTable.price), (value as DiscountShop).rate);
				}
			}
        }
    }

    void OnClickShopProductButton()
    {
        if (_resourceExchangeTable != null)
        {
            this.ResourceExchangeButton();
        }
    }

    private void ResourceExchangeButton()
    {
        // The balance check uses the discounted price; if the balance is short, the need-gem popup
        // appears instead of the confirm popup.
        if (discountedPrice <= Main.instance.myPlayerDataManager.playerData.basicData.gem)
        {
            var initArgs = new TwoButtonPopup.InitArguments();
            initArgs.titleText = LocalizationTable.instance.GetString(LocalizationType.BuyResourcePopup_Tiltle);

            // Any product type other than GOLD gets the nectar description.
            if (_resourceExchangeTable.productType == NguiController.CostType.GOLD)
            {
                // The format "#,0" adds group separators and drops decimals, so for example 15000
                // shows as 15,000.
                initArgs.descText = string.Format(LocalizationTable.instance.GetString(LocalizationType.BuyResourcePopup_GoldDesc), _resourceExchangeTable.resourceToGain.ToString("#,0"));
            }
            else
            {
                initArgs.descText = string.Format(LocalizationTable.instance.GetString(LocalizationType.BuyResourcePopup_NectarDesc), _resourceExchangeTable.resourceToGain.ToString("#,0"));
            }

            initArgs.resourceType = BasePopup.ResourceType.GEM;
            initArgs.firstButtonText = discountedPrice.ToString();
            initArgs.firstButtonClickHandler = ConfirmResourceExchange;
            initArgs.secondButtonText = LocalizationTable.instance.GetString(LocalizationType.BuildHud_BgMenuCancel);
            initArgs.secondButtonClickHandler = CancelResourceExchange;

            PopupManager.instance.Enqueue<TwoButtonPopup>(initArgs);
        }
        else
        {
            PopupHelper.instance.NeedGemPopup();
        }
    }

    private void ConfirmResourceExchange(object price)
    {
        // The price argument from the popup is ignored; the discount id found in Init travels with
        // the request.
        NetworkManager.instance.RequestPurchaseResource(_resourceExchangeTable.productId.ToString(), DidPurchaseResource, discountEventId);
    }

    private void DidPurchaseResource(ServerErrorType errorType, object param)
    {
        // The result object is cast to bool; on false this method neither deducts gems nor
        // dequeues the confirm popup.
        var _isSuccessPurchase = (bool)param;
        if (_isSuccessPurchase)
        {
			// The local balance drops by the same discounted price that passed the balance check.
			Main.instance.myPlayerDataManager.playerData.basicData.UseGem(discountedPrice);
			if(_resourceExchangeTable.productType == NguiController.CostType.GOLD) {
				FiveRocksManager.instance.TrackUseGem(FiveRocksManager.GEM_USE_TYPE.BUY_GOLD, discountedPrice, discountEventId);
			}
			else {
				FiveRocksManager.instance.TrackUseGem(FiveRocksManager.GEM_USE_TYPE.BUY_NECTAR, discountedPrice, discountEventId);
			}
						
			int acquiredResource;
			int resourceCount = _resourceExchangeTable.resourceToGain;
			// Only GOLD and NECTAR store anything; any other product type adds nothing locally.
			if(_resourceExchangeTable.productType == NguiController.CostType.GOLD)
				Main.instance.myPlayerDataManager.playerData.bgData.StoreGold(resourceCount, out acquiredResource);
			else if(_resourceExchangeTable.productType == NguiController.CostType.NECTAR)
				Main.instance.myPlayerDataManager.playerData.bgData.StoreNectar(resourceCount, out acquiredResource);
			
			PopupManager.instance.Dequeue();
			
			// Resource totals are updated before the list and the current category's subwindow are
			// rebuilt.
			ShopWindow shopWindow = WindowManager.instance.GetWindow<ShopWindow>();
			shopWindow.SetResources();
			shopWindow.ResetShopList();
			shopWindow.SetSubWindow(shopWindow.curCategory);
        }
    }

    /// <summary>
    /// Closes the confirm popup without sending any request.
    /// </summary>
    private void CancelResourceExchange(object price)
    {
        PopupManager.instance.Dequeue();
    }
}
