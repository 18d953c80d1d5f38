/*
 * Fills a shop card for one gem product and keeps its bonus-event timer current. Init looks up the
 * purchase table and writes the name, price and gem count. It then walks the active shop events
 * and appends the summed bonus gems. The last matching timed bonus event is kept in _bonusEvent,
 * which Update reads each frame to refresh or hide the remaining-time line.
 */
using UnityEngine;
using RenriVo.Billing.Base;
using Player.Bg;
using Player.Hero;

public class ShopGemProductItem : MonoBehaviour {
	public UILabel[] productFrontLabels;
	public ShopGemProductButton productButton;
	public UITexture productImage;
	public GameObject bonusTreasureEventGo;
	public UILabel bonusTreasureEventLabel;
	public UISprite bonusTreasureEventImage;
	public UILabel bonusTreasureRemainingTimeLabel;
	public GameObject firstBonusEventGo;
	public UILabel firstBonusEventLabel;
	public UISprite firstBonusEventImage;

	private InAppPurchaseTable _inAppPurchaseProductTable;
	private BonusTreasure _bonusEvent = null;
	
	/// <summary>
	/// Last remaining time written to the label. Starting at -1 means the first positive value
	/// differs, so the label is set on the first frame.
	/// </summary>
	long _oldRemainingTime = -1;
	
	void Update() {
		if (_bonusEvent != null) {
			if (bonusTreasureEventGo.activeSelf) {
				long remainingTime = JWWW.instance.serverTimestamp.GetRemainingTime(_bonusEvent.endTime);
				if (remainingTime > 0) {
					// The label is rebuilt only when the value changes, not on every frame.
					if (_oldRemainingTime != remainingTime) {
						_oldRemainingTime = remainingTime;
						bonusTreasureRemainingTimeLabel.text = string.Format(
							LocalizationSystem.LocalizationTable.instance.GetString(
								LocalizationSystem.LocalizationType.Event_Remain
							),
							JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(_oldRemainingTime)
						);
					}
				} else {
					// At zero or below the event block is hidden, and the activeSelf check above
					// then stops further timer work.
					bonusTreasureEventGo.SetActive(false);
				}
			}
		}
	}
	
	public void Init(ShopTable.ShopItem shopItem) {
		_inAppPurchaseProductTable = ShopTable.instance.GetGemTable(shopItem.productId);
		
		if (_inAppPurchaseProductTable == null) {
			return;
		}

		// Cleared so a reused card does not keep the timer of an earlier product.
		_bonusEvent = null;
		productButton.Init(_inAppPurchaseProductTable);
		
		productImage.mainTexture = _inAppPurchaseProductTable.thumbnail;
		productImage.MakePixelPerfect();
		productImage.transform.localPosition += Vector3.back * 0.5f;
		
		productFrontLabels[0].text = _inAppPurchaseProductTable.name;
		productFrontLabels[1].text = _inAppPurchaseProductTable.formattedPrice;
		// "#,0" groups thousands, e.g. 12000 becomes "12,000" under a culture that uses commas.
		productFrontLabels[2].text = (_inAppPurchaseProductTable.gems.ToString("#,0"));
		
		bonusTreasureEventGo.SetActive(false);
		firstBonusEventGo.SetActive(false);
		if (EventManager.instance.shopEvent != null) {
			int bonusGemCounts = 0;
			foreach(var shopItemEvent in EventManager.instance.shopEvent) {
				// Only events strictly between their start and end time count.
				if (shopItemEvent.Value.startTime < JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() &&
					shopItemEvent.Value.endTime > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp()) {
					if (shopItemEvent.Value.eventType == BaseEvent.EventType.BONUS_TREASURE) {
						// An "ALL" entry applies to every product and is used instead of an entry
						// keyed by this product's id. The bonus is what CalcMultipliedValue
						// returns for the gem count and that entry, added to the running sum.
						if ((((BonusTreasure)shopItemEvent.Value).products.ContainsKey("ALL"))) {
							_bonusEvent = ((BonusTreasure)shopItemEvent.Value);
							
							bonusGemCounts += EventManager.instance.CalcMultipliedValue(
								System.Convert.ToInt32(_inAppPurchaseProductTable.gems),
								_bonusEvent.products["ALL"]
							);
							
							bonusTreasureEventGo.SetActive(true);
							bonusTreasureEventLabel.text = string.Format(
								LocalizationSystem.LocalizationTable.instance.GetString(
									LocalizationSystem.LocalizationType.BonusEvent_Bonus
								), ((BonusTreasure)shopItemEvent.Value).products["ALL"]
							);
						} else if ((((BonusTreasure)shopItemEvent.Value).products.ContainsKey(_inAppPurchaseProductTable.productId.ToString()))) {
							_bonusEvent = ((BonusTreasure)shopItemEvent.Value);
							
							bonusGemCounts += EventManager.instance.CalcMultipliedValue(
								System.Convert.ToInt32(_inAppPurchaseProductTable.gems),
								_bonusEvent.products[_inAppPurchaseProductTable.productId.ToString()]
							);
							
							bonusTreasureEventGo.SetActive(true);
							bonusTreasureEventLabel.text = string.Format(
								LocalizationSystem.LocalizationTable.instance.GetString(
									LocalizationSystem.LocalizationType.BonusEvent_Bonus
								), ((BonusTreasure)shopItemEvent.Value).products[_inAppPurchaseProductTable.productId.ToString()]
							);
						}
					} else if (shopItemEvent.Value.eventType == BaseEvent.EventType.FIRSTBONUS_TREASURE) {
						// First-purchase bonuses use the same key order and add to the same sum,
						// but are not tracked for the countdown.
						if ((((FirstBonusTreasure)shopItemEvent.Value).products.ContainsKey("ALL"))) {
							bonusGemCounts += EventManager.instance.CalcMultipliedValue(
								System.Convert.ToInt32(_inAppPurchaseProductTable.gems),
								((FirstBonusTreasure)shopItemEvent.Value).products["ALL"]
							);
							
							firstBonusEventGo.SetActive(true);
							firstBonusEventLabel.text = string.Format(
								LocalizationSystem.LocalizationTable.instance.GetString(
									LocalizationSystem.LocalizationType.BonusEvent_FirstBonus
								), ((FirstBonusTreasure)shopItemEvent.Value).products["ALL"]
							);
						} else if ((((FirstBonusTreasure)shopItemEvent.Value).products.ContainsKey(_inAppPurchaseProductTable.productId.ToString()))) {
							bonusGemCounts += EventManager.instance.CalcMultipliedValue(
								System.Convert.ToInt32(_inAppPurchaseProductTable.gems),
								((FirstBonusTreasure)shopItemEvent.Value).products[_inAppPurchaseProductTable.productId.ToString()]
							);
							
							firstBonusEventGo.SetActive(true);
							firstBonusEventLabel.text = string.Format(
								LocalizationSystem.LocalizationTable.instance.GetString(
									LocalizationSystem.LocalizationType.BonusEvent_FirstBonus
								), ((FirstBonusTreasure)shopItemEvent.Value).products[_inAppPurchaseProductTable.productId.ToString()]
							);
						}
					}
				}
			}
			// With 1200 gems and a 600 bonus the label reads "1,200 + 600". With no bonus the
			// label keeps the plain count.
			if (bonusGemCounts > 0) {
				productFrontLabels[2].text += string.Format(
					" + {0}",
					bonusGemCounts.ToString("#,0")
				);
			}
		}
		
		// This is the label's right edge in parent space: its relative width times its scale plus
		// its x offset. Moving the parent to minus half of that centres the row, e.g. width 200,
		// scale 1 and offset 40 put the parent at -120.
		float size = (productFrontLabels[2].relativeSize.x * productFrontLabels[2].transform.localScale.x +
					  productFrontLabels[2].transform.localPosition.x);
		
		productFrontLabels[2].transform.parent.localPosition = new Vector3(-size * 0.5f, 
							  											    productFrontLabels[2].transform.parent.localPosition.y,
		                                                                    productFrontLabels[2].transform.parent.localPosition.z);
	}
}
