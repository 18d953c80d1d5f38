/*
 * Fills one resource exchange card from the shop table and keeps its discount display live. Init
 * looks up the row by product id and passes it to the paired button. It sets the image, type icon
 * and labels, then scans shop events for an active discount covering the product type so it can
 * show the reduced price, the rate and a countdown. Each frame, Update ticks the countdown; once
 * the event has ended, it hides the discount panel and restores the full price label.
 */
using System;
using System.Collections.Generic;
using RenriVo;
using RenriVo.AssistantSystem.J;
using RenriVo.Base;
using RenriVo.Base.Event;
using RenriVo.Manager;
using LocalizationSystem;
using UnityEngine;

namespace RenriVo.GUI.Components.Shop
{
	public class ShopResourceProductItem : MonoBehaviour
	{
		/// <summary>
		/// Index 0 is the name, 1 the price and 2 the gained amount; label 2 also drives the
		/// recentring of its parent.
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

		/// <summary>
		/// Last active discount-shop event seen by Init, kept even when it does not cover this
		/// product; Update acts on it only while the discount panel is shown.
		/// </summary>
		private DiscountShop _discountEvent;

		/// <summary>
		/// Last value written to the countdown label, so the text is rebuilt only on change; -1
		/// forces the first write.
		/// </summary>
		private long _oldRemainingTime = -1L;

		private void Update()
		{
			if (_discountEvent != null && discountShopGo.activeSelf)
			{
				long remainingTime = JWWW.instance.serverTimestamp.GetRemainingTime(_discountEvent.endTime);
				// At zero or below, drop the event so this branch stops running, and put back the
				// undiscounted price text.
				if (remainingTime > 0)
				{
					if (_oldRemainingTime != remainingTime)
					{
						_oldRemainingTime = remainingTime;
						remainingTimeLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.Event_Remain), JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(_oldRemainingTime, false));
					}
				}
				else
				{
					_discountEvent = null;
					discountShopGo.SetActive(false);
					productFrontLabels[1].text = _resourceExchangeProductTable.price;
				}
			}
		}

		public void Init(ShopTable.ShopItem shopItem)
		{
			_resourceExchangeProductTable = ShopTable.instance.GetResourceExchangeTable(shopItem.productId);
			// Unknown product id: every widget keeps its previous state and the button is not
			// re-initialised.
			if (_resourceExchangeProductTable == null)
			{
				return;
			}
			// Clear any event left from an earlier Init so a reused card starts without a
			// discount.
			_discountEvent = null;
			productButton.Init(_resourceExchangeProductTable);
			productImage.mainTexture = _resourceExchangeProductTable.thumbnail;
			productImage.MakePixelPerfect();
			productImage.transform.localPosition += Vector3.back * 0.5f;
			if (_resourceExchangeProductTable.productType == NguiController.CostType.GOLD)
			{
				resourceTypeIcon.spriteName = "CommonIcon_Resource_Gold";
			}
			else if (_resourceExchangeProductTable.productType == NguiController.CostType.NECTAR)
			{
				resourceTypeIcon.spriteName = "CommonIcon_Resource_Nectar";
			}
			else if (_resourceExchangeProductTable.productType == NguiController.CostType.AETHER)
			{
				resourceTypeIcon.spriteName = "CommonIcon_Resource_Aether";
			}
			productFrontLabels[0].text = _resourceExchangeProductTable.name;
			productFrontLabels[1].text = _resourceExchangeProductTable.price;
			productFrontLabels[2].text = _resourceExchangeProductTable.resourceToGain.ToString("#,0");
			// Hide the discount widgets first; only a matching event below turns them back on.
			discountShopGo.SetActive(false);
			remainingTimeGo.SetActive(false);
			if (EventManager.instance.shopEvent != null)
			{
				// Stays 0 unless a matching event sets it; while it is 0, the full price label is
				// kept.
				int discountedPrice = 0;
				foreach (KeyValuePair<string, BaseEvent> item in EventManager.instance.shopEvent)
				{
					if (item.Value.startTime < JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() && item.Value.endTime > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() && item.Value.eventType == BaseEvent.EventType.DISCOUNT_SHOP)
					{
						_discountEvent = item.Value as DiscountShop;
						// Products are matched by the literal names GOLD, NECTAR and AETHER, each
						// paired with its product type.
						if (_discountEvent.products.Contains("GOLD") && _resourceExchangeProductTable.productType == NguiController.CostType.GOLD)
						{
							discountedPrice = EventManager.instance.CalcDiscountedValue(Convert.ToInt32(_resourceExchangeProductTable.price), (item.Value as DiscountShop).rate);
							discountShopGo.SetActive(true);
							remainingTimeGo.gameObject.SetActive(true);
							discountShopLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.DiscountEvent_Discount), (item.Value as DiscountShop).rate);
						}
						else if (_discountEvent.products.Contains("NECTAR") && _resourceExchangeProductTable.productType == NguiController.CostType.NECTAR)
						{
							discountedPrice = EventManager.instance.CalcDiscountedValue(Convert.ToInt32(_resourceExchangeProductTable.price), (item.Value as DiscountShop).rate);
							discountShopGo.SetActive(true);
							remainingTimeGo.SetActive(true);
							discountShopLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.DiscountEvent_Discount), _discountEvent.rate);
						}
						else if (_discountEvent.products.Contains("AETHER") && _resourceExchangeProductTable.productType == NguiController.CostType.AETHER)
						{
							discountedPrice = EventManager.instance.CalcDiscountedValue(Convert.ToInt32(_resourceExchangeProductTable.price), (item.Value as DiscountShop).rate);
							discountShopGo.SetActive(true);
							remainingTimeGo.SetActive(true);
							discountShopLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.DiscountEvent_Discount), _discountEvent.rate);
						}
					}
				}
				if (discountedPrice > 0)
				{
					productFrontLabels[1].text = discountedPrice.ToString("#,0");
				}
			}
			// Right edge of the amount label in parent space: its width times its x scale plus its
			// x position. The parent is then moved left by half of that to centre the group. For
			// example, width 4, scale 20 and position 10 give 90 and a parent x of -45.
			float x = productFrontLabels[2].relativeSize.x * productFrontLabels[2].transform.localScale.x + productFrontLabels[2].transform.localPosition.x;
			productFrontLabels[2].transform.parent.localPosition = new Vector3((0f - x) * 0.5f, productFrontLabels[2].transform.parent.localPosition.y, productFrontLabels[2].transform.parent.localPosition.z);
		}
	}
}
