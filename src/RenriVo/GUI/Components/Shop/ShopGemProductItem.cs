/*
 * Displays one gem pack with any active shop bonus events and keeps a bonus countdown running.
 * Init looks up the pack by product id and fills the name, price and gem labels. It then scans the
 * shop events that are live at the current server time and adds each matching bonus to the gem
 * label. The last matching bonus-treasure event is kept in _bonusEvent, which Update watches to
 * refresh or hide that event's countdown. Finally the gem label's parent is shifted so that the
 * label group is centred.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using RenriVo;

namespace RenriVo.GUI.Components.Shop
{
	public class ShopGemProductItem : MonoBehaviour
	{
		public UILabel[] productFrontLabels;
		
		public ShopGemProductButton productButton;
		
		public UITexture productImage;
		
		public GameObject bonusTreasureEventGo;
		
		public UILabel bonusTreasureEventLabel;
		
		public UISprite bonusTreasureEventImage;
		
		public UILabel bonusTreasureRemainingTimeLabel;
		
		/// <summary>
		/// Last remaining time written to the label; -1 can never equal a positive remaining time,
		/// so the first tick always writes the text.
		/// </summary>
		long _oldRemainingTime = -1;
		
		public GameObject firstBonusEventGo;
		
		public UILabel firstBonusEventLabel;
		
		public UISprite firstBonusEventImage;
		
		Base.InAppPurchaseTable _inAppPurchaseProductTable;
		
		private Base.Event.BonusTreasure _bonusEvent;
		
		void Update()
		{
			if (_bonusEvent != null)
			{
				CheckBonusEvent();
			}
		}
		
		void CheckBonusEvent()
		{
			// Once the badge is hidden, either by Init or when time runs out, the countdown stops
			// updating.
			if (bonusTreasureEventGo.activeSelf)
			{
				long remainingTime = AssistantSystem.J.JWWW.instance.serverTimestamp.GetRemainingTime(_bonusEvent.endTime);
				if (remainingTime > 0)
				{
					// The label is rebuilt only when the value changes, not on every frame.
					if (_oldRemainingTime != remainingTime)
					{
						_oldRemainingTime = remainingTime;
						bonusTreasureRemainingTimeLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Event_Remain), AssistantSystem.J.JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(_oldRemainingTime, false));
					}
				}
				else
				{
					bonusTreasureEventGo.SetActive(false);
				}
			}
		}
		
		public void Init(Base.ShopTable.ShopItem shopItem)
		{
			_inAppPurchaseProductTable = Base.ShopTable.instance.GetGemTable(shopItem.productId);
			
			if (_inAppPurchaseProductTable == null)
			{
				// With no matching gem table, the method returns before touching any label and
				// leaves the item as it was.
				return;
			}
			
			// Cleared so that the countdown in Update runs only if this call finds a live
			// bonus-treasure event.
			_bonusEvent = null;
			productButton.Init(_inAppPurchaseProductTable);
			productImage.mainTexture = _inAppPurchaseProductTable.thumbnail;
			productImage.MakePixelPerfect();
			productImage.transform.localPosition = productImage.transform.localPosition + Vector3.back * 0.5f;
			productFrontLabels[0].text = _inAppPurchaseProductTable.name;
			productFrontLabels[1].text = _inAppPurchaseProductTable.formattedPrice;
			productFrontLabels[2].text = _inAppPurchaseProductTable.gems.ToString("#,0");
			
			bonusTreasureEventGo.SetActive(false);
			firstBonusEventGo.SetActive(false);
			if (Manager.EventManager.instance.shopEvent != null)
			{
				int bonusValue = 0;
				
				foreach(System.Collections.Generic.KeyValuePair<string, Base.Event.BaseEvent> item in Manager.EventManager.instance.shopEvent)
				{	
					// Both bounds are strict, so an event whose start or end equals the current
					// timestamp is skipped.
					if (item.Value.startTime < AssistantSystem.J.JWWW.instance.serverTimestamp.GetCurrentServerTimestamp()
							&& item.Value.endTime > AssistantSystem.J.JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
					{
						if (item.Value.eventType == Base.Event.BaseEvent.EventType.BONUS_TREASURE)
						{
							// An "ALL" entry takes precedence: when it is present, any entry for
							// this product id in the same event is ignored.
							if ((item.Value as Base.Event.BonusTreasure).products.ContainsKey("ALL"))
							{
								// If several bonus-treasure events match, each one adds to
								// bonusValue, but the last one sets the badge text and the
								// countdown.
								_bonusEvent = item.Value as Base.Event.BonusTreasure;
								bonusValue += Manager.EventManager.instance.CalcMultipliedValue(System.Convert.ToInt32(_inAppPurchaseProductTable.gems), _bonusEvent.products["ALL"]);
								bonusTreasureEventGo.SetActive(true);
								bonusTreasureEventLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.BonusEvent_Bonus), _bonusEvent.products["ALL"]);
							}
							else if ((item.Value as Base.Event.BonusTreasure).products.ContainsKey(_inAppPurchaseProductTable.productId.ToString()))
							{
								_bonusEvent = item.Value as Base.Event.BonusTreasure;
								bonusValue += Manager.EventManager.instance.CalcMultipliedValue(System.Convert.ToInt32(_inAppPurchaseProductTable.gems), _bonusEvent.products[_inAppPurchaseProductTable.productId.ToString()]);
								bonusTreasureEventGo.SetActive(true);
								bonusTreasureEventLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.BonusEvent_Bonus), _bonusEvent.products[_inAppPurchaseProductTable.productId.ToString()]);
							}
						}
						else if (item.Value.eventType == Base.Event.BaseEvent.EventType.FIRSTBONUS_TREASURE)
						{
							// First-bonus events do not set _bonusEvent, so their badge has no
							// countdown.
							if ((item.Value as Base.Event.FirstBonusTreasure).products.ContainsKey("ALL"))
							{
								bonusValue += Manager.EventManager.instance.CalcMultipliedValue(System.Convert.ToInt32(_inAppPurchaseProductTable.gems), (item.Value as Base.Event.FirstBonusTreasure).products["ALL"]);
								firstBonusEventGo.SetActive(true);
								firstBonusEventLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.BonusEvent_FirstBonus), (item.Value as Base.Event.FirstBonusTreasure).products["ALL"]);
							}
							else if ((item.Value as Base.Event.FirstBonusTreasure).products.ContainsKey(_inAppPurchaseProductTable.productId.ToString()))
							{
								bonusValue += Manager.EventManager.instance.CalcMultipliedValue(System.Convert.ToInt32(_inAppPurchaseProductTable.gems), (item.Value as Base.Event.FirstBonusTreasure).products[_inAppPurchaseProductTable.productId.ToString()]);
								firstBonusEventGo.SetActive(true);
								firstBonusEventLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.BonusEvent_FirstBonus), (item.Value as Base.Event.FirstBonusTreasure).products[_inAppPurchaseProductTable.productId.ToString()]);
							}
						}
					}
				}
				
				// Bonuses are summed across events: with 1000 gems and matches contributing 100
				// and 50, the label reads "1,000 + 150".
				if (bonusValue > 0)
				{
					productFrontLabels[2].text += string.Format(" + {0}", bonusValue.ToString("#,0"));
				}
			}
			
			// Width is the label's relative width times its x scale plus its x offset, e.g. 4 × 20
			// + 30 = 110. The parent then moves to x = -55, so the span from the parent's origin
			// to the label's right edge is centred.
			float parentWidth = productFrontLabels[2].relativeSize.x * productFrontLabels[2].transform.localScale.x + productFrontLabels[2].transform.localPosition.x;
			productFrontLabels[2].transform.parent.localPosition = new Vector3(-parentWidth * 0.5f, productFrontLabels[2].transform.parent.localPosition.y, productFrontLabels[2].transform.parent.localPosition.z);
			
		}
	}
}
