/*
 * Shows the monthly card offer and starts its purchase. Init stores the product id and purchase
 * table and fills the labels from config values. Update then re-reads the event entry under that
 * id on every frame and keeps it as a first-sale event or a repurchase event. PurchaseMonthlyCard
 * uses whichever is set to choose between a message, a blocking popup or the store purchase.
 * Update does nothing until Init has set the product id.
 */
using UnityEngine;

public class MonthlyCardSubwindow : MonoBehaviour {
	public UILabel monthlyCardGem;
	public UILabel monthlyCardDailyReward;
	public UILabel monthlyCardTotalGemDetail;
	public UILabel monthlyCardTotalGem;
	public UILabel dailyBonusGemTitle;
	public UILabel remainingCount;
	public UILabel purchaseDescLabel;
	public UILabel purchaseDescLabel2;
	public UILabel priceLabel;
	
	public GameObject policyButtonGo;
	
	private InAppPurchaseTable _inAppPurchaseTable;
	private MonthlyCardFirst _monthlyCardFirstEvent;
	private MonthlyCardRepurchase _monthlyCardRepurchaseEvent;
	private string _shopProductId;
	
	void Update() {
		if (_shopProductId == null) {
			return;
		}
		
		// Both lookups read the same entry. The as casts leave a field null when the entry is not
		// of that type, so the purchase path can branch on which field is set.
		_monthlyCardFirstEvent = EventManager.instance.limitedHeroEvent[_shopProductId] as MonthlyCardFirst;
		_monthlyCardRepurchaseEvent = EventManager.instance.limitedHeroEvent[_shopProductId] as MonthlyCardRepurchase;
	}
	
	public void Init(string shopProductId, InAppPurchaseTable table) {
		_shopProductId = shopProductId;
		
		int monthlyCardBonusGem = ConfigDataTable.instance.monthlyCardBonusGem;
		int monthlyCardReward = ConfigDataTable.instance.monthlyCardReward;
		int monthlyCardRemain = ConfigDataTable.instance.monthlyCardRemain;
		
		dailyBonusGemTitle.text = string.Format(
			LocalizationSystem.LocalizationTable.instance.GetString(
				LocalizationSystem.LocalizationType.MonthlyCardPurchasePopup_DailyGemTitle
			), ConfigDataTable.instance.monthlyCardRemain
		);
		
		priceLabel.text = table.formattedPrice;
		monthlyCardGem.text = monthlyCardBonusGem.ToString();
		monthlyCardTotalGemDetail.text = string.Format(ConfigDataTable.instance.monthlyCardShopGem);
		monthlyCardDailyReward.text = string.Format("[FF4040]{0}[-]", monthlyCardReward);
		// Total gems over the card period is the daily reward times the number of days plus the
		// one-off bonus, e.g. 100 * 30 + 300 = 3300. The guide text below repeats the same sum.
		monthlyCardTotalGem.text = (monthlyCardReward * monthlyCardRemain + monthlyCardBonusGem).ToString();
		purchaseDescLabel2.text = string.Format(
			LocalizationSystem.LocalizationTable.instance.GetString(
				LocalizationSystem.LocalizationType.ShopWindow_MonthlyCardWindow_PurchaseGuideText
			),
			monthlyCardReward * monthlyCardRemain + monthlyCardBonusGem);
		
		_inAppPurchaseTable = table;
		policyButtonGo.SetActive(false);
	}
	
	/// <summary>
	/// Repurchase rules are checked before first-sale rules. For a repurchase, a stopped sale shows
	/// a message. Before prePeriodLong a popup shows prePeriodDay. Up to and including
	/// postPeriodLong the purchase starts, and after that nothing happens. For a first sale, a
	/// server time outside startTime to endTime or a count of zero or less shows a message;
	/// otherwise the purchase starts.
	/// </summary>
	private void PurchaseMonthlyCard() {
		if (_monthlyCardRepurchaseEvent != null) {
			if (_monthlyCardRepurchaseEvent.stopPurchase == true) {
				NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(
					LocalizationSystem.LocalizationType.SystemMessage_MonthlyCardFinishSale
				), 5.0f);
				return;
			}
			
			if (JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() < _monthlyCardRepurchaseEvent.prePeriodLong) {
				OneButtonPopup.InitArguments arguments;
				arguments = new OneButtonPopup.InitArguments();
				arguments.titleText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.MonthlyCardDoNotPurcahsePopup_Title);
				arguments.descText = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.MonthlyCardDoNotPurcahsePopup_Desc), _monthlyCardRepurchaseEvent.prePeriodDay);
				arguments.buttonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.FriendWindow_ConfirmButton);
				arguments.resourceType = BasePopup.ResourceType.NONE;
				// The confirm handler and the close handler both only dequeue the popup, so either
				// way of dismissing it just removes it from the queue.
				arguments.buttonClickHandler = new OneButtonPopup.OneButtonClickDelegate(DequeuePopup);
				arguments.closeButtonClilckHandler = new OneButtonPopup.CloseButtonClickDelegate(DequeuePopup);

				PopupManager.instance.Enqueue<OneButtonPopup>(arguments, BasePopup.PopupType.NORMAL);
				return;
			} else if (JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() <= _monthlyCardRepurchaseEvent.postPeriodLong) {
				if (_inAppPurchaseTable != null) {
					// Input on the shop window is switched off before the store purchase begins.
					WindowManager.instance.GetWindow<ShopWindow>().SetTouchEnable(false);
					IAPManager.instance.OnClickGemProductButton(_inAppPurchaseTable, null, string.Empty, false);
				} else { 
					
				}
			} else {
				return;
			}
		} else if (_monthlyCardFirstEvent != null) {
			if (_monthlyCardFirstEvent.startTime > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() ||
				_monthlyCardFirstEvent.endTime < JWWW.instance.serverTimestamp.GetCurrentServerTimestamp()) {
				NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(
					LocalizationSystem.LocalizationType.SystemMessage_Expiration
				), 5.0f);
			} else if (_monthlyCardFirstEvent.count <= 0) {
				NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(
					LocalizationSystem.LocalizationType.SystemMessage_SoldOut
				), 5.0f);
			} else {
				if (_inAppPurchaseTable != null) {
					WindowManager.instance.GetWindow<ShopWindow>().SetTouchEnable(false);
					IAPManager.instance.OnClickGemProductButton(_inAppPurchaseTable, null, string.Empty, false);
				} else { 
					
				}
			}
		}
	}
	
	private void DequeuePopup(object arg) {
		PopupManager.instance.Dequeue();
	}
}
