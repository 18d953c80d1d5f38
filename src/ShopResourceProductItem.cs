/*
 * Builds the card for one gold or nectar exchange product and keeps its discount countdown live.
 * Init resolves the exchange row from the shop item, passes it to the attached button, and fills
 * the thumbnail, icon, name, price and amount. It then looks for an active discount covering the
 * product type; a match shows the discount badge and replaces the price text. Update counts the
 * discount down and, once it ends, hides the badge and restores the table price. Init also shifts
 * the amount label's parent left by half the label's extent.
 */
using System;
using Common.Table;
using Common.Table.Shop;
using LocalizationSystem;
using Player;
using Player.Basic;
using UnityEngine;

public class ShopResourceProductItem : UnityEngine.MonoBehaviour
{
    /// <summary>
    /// Index 0 is the name, 1 the price and 2 the resource amount, so the array needs at least
    /// three entries.
    /// </summary>
    public UILabel[] productFrontLabels;
    public ShopResourceProductButton productButton;
    public UITexture productImage;
	public UISprite resourceTypeIcon;
	
	public GameObject discountShopGo;
	public UILabel discountShopLabel;
	
	public GameObject remainingTimeGo;
	public UILabel remainingTimeLabel;

    private ResourceExchangeTable _resourceExchangeProductTable;
	private DiscountShop _discountEvent;
	
	/// <summary>
	/// Last countdown value written to the label. Its start value of -1 differs from any positive
	/// time, so the first counting frame always writes.
	/// </summary>
	private long _oldRemainingTime = -1;

    void Update()
    {
        // Runs only while an event is held and its badge is visible. Init can leave _discountEvent
        // set with the badge hidden when the event does not cover this product type.
        if(_discountEvent != null && discountShopGo.activeSelf)
        {
            long remainingTime = JWWW.instance.serverTimestamp.GetRemainingTime(_discountEvent.endTime);
            if (remainingTime > 0)
            {
                // The label is rebuilt only when the remaining time changes.
                if (_oldRemainingTime != remainingTime)
                {
                    _oldRemainingTime = remainingTime;
                    remainingTimeLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.Event_Remain), JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(_oldRemainingTime));
                }
            }
            else
            {
                // On expiry the event is cleared and the undiscounted table price restored, so
                // Update stops checking from the next frame on.
                _discountEvent = null;
                discountShopGo.SetActive(false);
                
				productFrontLabels[1].text = _resourceExchangeProductTable.price;
            }
        }
    }

    public void Init(ShopTable.ShopItem shopItem)
    {
        _resourceExchangeProductTable = ShopTable.instance.GetResourceExchangeTable(shopItem.productId);
        
		// An unknown product id returns before the button is initialised, so the button keeps
		// whatever row it had before.
		if(_resourceExchangeProductTable == null) return;
		
		_discountEvent = null;
		productButton.Init(_resourceExchangeProductTable);
        productImage.mainTexture = _resourceExchangeProductTable.thumbnail;
        productImage.MakePixelPerfect();
        // Shifts the thumbnail 0.5 units along negative local z, relative to its current position.
        productImage.transform.localPosition = productImage.transform.localPosition + (Vector3.back*0.5f); 
        
		// Any type other than GOLD gets the nectar icon.
		if(_resourceExchangeProductTable.productType == NguiController.CostType.GOLD)
			resourceTypeIcon.spriteName = "CommonIcon_Resource_Gold";
		else
			resourceTypeIcon.spriteName = "CommonIcon_Resource_Nectar";

        productFrontLabels[0].text = _resourceExchangeProductTable.name;
        productFrontLabels[1].text = _resourceExchangeProductTable.price;

        productFrontLabels[2].text = _resourceExchangeProductTable.resourceToGain.ToString("#,0");
		
		discountShopGo.SetActive(false);
		remainingTimeGo.SetActive(false);
        // The badge and timer start hidden and are turned on only by a matching active discount.
        if(EventManager.instance.shopEvent != null)
        {
            int discountedPrice = 0;
            // Every active discount event is assigned to _discountEvent, matching or not, so it
            // ends as the last active one enumerated. discountedPrice comes only from matching
            // events.
            foreach(var kv in EventManager.instance.shopEvent)
            {
                var value = kv.Value;
                if(value.startTime < JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() && value.endTime > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() && value.eventType == BaseEvent.EventType.DISCOUNT_SHOP)
                {
                    _discountEvent = value as DiscountShop;
                    // Matching pairs the fixed strings GOLD and NECTAR in the event's product list
                    // with the row's product type.
                    if(_discountEvent.products.Contains("GOLD") && _resourceExchangeProductTable.productType == NguiController.CostType.GOLD)
                    {
                        discountedPrice = EventManager.instance.CalcDiscountedValue(Convert.ToInt32(_resourceExchangeProductTable.price), (value as DiscountShop).rate);

                        discountShopGo.SetActive(true);
                        remainingTimeGo.gameObject.SetActive(true);
                        discountShopLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.DiscountEvent_Discount), (value as DiscountShop).rate);
                    }
                    else if(_discountEvent.products.Contains("NECTAR") && _resourceExchangeProductTable.productType == NguiController.CostType.NECTAR)
                    {
                        discountedPrice = EventManager.instance.CalcDiscountedValue(Convert.ToInt32(_resourceExchangeProductTable.price), (value as DiscountShop).rate);

                        discountShopGo.SetActive(true);
                        remainingTimeGo.SetActive(true);
                        discountShopLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.DiscountEvent_Discount), _discountEvent.rate);
                    }
                }
            }
			
			// A discounted price of zero keeps the table price text, as happens when no discount
			// matched.
			if(discountedPrice > 0)
            	productFrontLabels[1].text = discountedPrice.ToString("#,0");
        }
		
		// Right edge of the amount label: relativeSize.x times localScale.x, plus localPosition.x.
		// For example, a relative width of 3 at scale 20 with offset 10 gives 70, so the parent
		// moves to x = -35.
		float relativeSize = productFrontLabels[2].relativeSize.x * productFrontLabels[2].transform.localScale.x + productFrontLabels[2].transform.localPosition.x;
        productFrontLabels[2].transform.parent.localPosition = new Vector3(-(relativeSize*0.5f), productFrontLabels[2].transform.parent.localPosition.y, productFrontLabels[2].transform.parent.localPosition.z);
    }
}
