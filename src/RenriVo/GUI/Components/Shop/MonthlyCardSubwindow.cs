/*
 * Shows the monthly card offer and starts its in-app purchase. Init fills the labels from config
 * values and the store's formatted price, and stores the shop product id. After that, Update
 * fetches that product from the event manager every frame and casts it to the first-purchase and
 * repurchase event types. PurchaseMonthlyCard acts on whichever cast succeeded. It checks sale
 * state, time windows and stock against server time before passing the purchase table to the
 * purchase manager.
 */
using UnityEngine;

using RenriVo.AssistantSystem.J;
using RenriVo.Base;
using RenriVo.Base.Event;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Popup;
using RenriVo.GUI.Windows;
using RenriVo.Manager;

namespace RenriVo.GUI.Components.Shop
{
	public class MonthlyCardSubwindow : MonoBehaviour
	{
		
		#region component
		public UILabel monthlyCardGem;
		public UILabel monthlyCardDailyReward;
		public UILabel monthlyCardTotalGemDetail; // 1,000 Gem 지급 이후 30일간 기간 내 ~에 접속하면 매일 1,000 Gem 추가 지급 (최대 30,000 Gem 지급)
		public UILabel monthlyCardTotalGem;
		public UILabel dailyBonusGemTitle;
		
		public UILabel remainingCount;
		public UILabel purchaseDescLabel; // 이전 특가상품
		public UILabel purchaseDescLabel2; // 30일 동안 만나는 행운의 보금 (
		public UILabel priceLabel;

		public GameObject policyButtonGo;
		#endregion

		#region field
		/// <summary>
		/// Set by Init; a purchase starts only when this is not null.
		/// </summary>
		private InAppPurchaseTable _inAppPurchaseTable;
		/// <summary>
		/// Each of the two event fields is null unless the current event product has that type.
		/// PurchaseMonthlyCard checks the repurchase event first.
		/// </summary>
		private MonthlyCardFirst _monthlyCardFirstEvent;
		private MonthlyCardRepurchase _monthlyCardRepurchaseEvent;
		private string _shopProductId;
		#endregion

		/// <summary>
		/// Does nothing before Init, while the id is null. After Init, each frame looks the product
		/// up again, so the purchase checks see the current event object.
		/// </summary>
		private void Update()
		{
			if(_shopProductId == null)
				return;
			_monthlyCardFirstEvent = EventManager.instance.eventShopProducts[_shopProductId] as MonthlyCardFirst;
			_monthlyCardRepurchaseEvent = EventManager.instance.eventShopProducts[_shopProductId] as MonthlyCardRepurchase;
		}
		
		#region initialize
		public void Init(string shopProductId, InAppPurchaseTable table)
		{
			_shopProductId = shopProductId;
			// The total is reward times remain plus the bonus gem; reward 100, remain 30 and gem
			// 1000 give 4000. The same total fills the purchase guide text.
			int gem = ConfigDataTable.instance.monthlyCardBonusGem;
			int reward = ConfigDataTable.instance.monthlyCardReward;
			int remain = ConfigDataTable.instance.monthlyCardRemain;
			dailyBonusGemTitle.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.MonthlyCardPurchasePopup_DailyGemTitle), ConfigDataTable.instance.monthlyCardRemain);
			priceLabel.text = table.formattedPrice;
			monthlyCardGem.text = gem.ToString();
			// The detail line takes its text from config.
			monthlyCardTotalGemDetail.text = string.Format(ConfigDataTable.instance.monthlyCardShopGem);
			monthlyCardDailyReward.text = string.Format("[FF4040]{0}[-]", reward);
			monthlyCardTotalGem.text = (reward * remain + gem).ToString();
			purchaseDescLabel2.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ShopWindow_MonthlyCardWindow_PurchaseGuideText), reward * remain + gem);
			_inAppPurchaseTable = table;
			// Each Init hides the policy button.
			policyButtonGo.SetActive(false);
		}
		#endregion // initialize
		#region purchase
		/// <summary>
		/// Repurchase events: a stopped sale shows the finished-sale message. Before prePeriodLong,
		/// a popup naming prePeriodDay asks the player to wait. From then up to postPeriodLong, if
		/// a table is set, shop touches are disabled and the purchase starts. Later than that,
		/// nothing happens.
		/// </summary>
		[Beebyte.Obfuscator.SkipRename] 
		private void PurchaseMonthlyCard()
		{
			if(_monthlyCardRepurchaseEvent != null)
			{
				if(_monthlyCardRepurchaseEvent.stopPurchase)
				{
					NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_MonthlyCardFinishSale), 5f);
				}
				else if(JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() < _monthlyCardRepurchaseEvent.prePeriodLong)
				{
					OneButtonPopup.InitArguments args = new OneButtonPopup.InitArguments();
					args.titleText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.MonthlyCardDoNotPurcahsePopup_Title);
					args.descText = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.MonthlyCardDoNotPurcahsePopup_Desc), _monthlyCardRepurchaseEvent.prePeriodDay);
					args.buttonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.FriendWindow_ConfirmButton);
					args.resourceType = BasePopup.ResourceType.NONE;
					args.buttonClickHandler = DequeuePopup;
					args.closeButtonClilckHandler = DequeuePopup;
					PopupManager.instance.Enqueue<OneButtonPopup>(args, BasePopup.PopupType.NORMAL);
				}
				else if(JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() <= _monthlyCardRepurchaseEvent.postPeriodLong && _inAppPurchaseTable != null)
				{
					// Touch on the shop window is turned off before the purchase manager is
					// called.
					WindowManager.instance.GetWindow<ShopWindow>().SetTouchEnable(false);
					IAPManager.instance.OnClickGemProductButton(_inAppPurchaseTable, string.Empty, null, false);
				}
			}
			else if(_monthlyCardFirstEvent != null)
			{
				if(_monthlyCardFirstEvent.startTime > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() || _monthlyCardFirstEvent.endTime < JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
				{
					NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_Expiration), 5f);
				}
				else if(_monthlyCardFirstEvent.count <= 0)
				{
					NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_SoldOut), 5f);
				}
				else if(_inAppPurchaseTable != null)
				{
					WindowManager.instance.GetWindow<ShopWindow>().SetTouchEnable(false);
					IAPManager.instance.OnClickGemProductButton(_inAppPurchaseTable, string.Empty, null, false);
				}
			}
		}
		/// <summary>
		/// Both popup buttons use this to dequeue the popup; the argument is not used.
		/// </summary>
		private void DequeuePopup(object arg)
		{
			PopupManager.instance.Dequeue();
		}
		#endregion //purchase
	}
}
