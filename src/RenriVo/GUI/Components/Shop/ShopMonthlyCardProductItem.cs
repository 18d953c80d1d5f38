/*
 * Shows the monthly-card product in one of two modes, chosen by the type of the shop event stored
 * under the item's shop id. One mode is a first-purchase event with limited stock and duration;
 * the other is a repurchase event tied to the player's current card. Init fills the static labels
 * and records the shop id. Update then re-reads both events every frame and rewrites the countdown
 * and guide texts from the server clock. A click opens the monthly-card subwindow, and for a
 * first-purchase event it first checks the sale window and the stock.
 */
using UnityEngine;

using RenriVo;

namespace RenriVo.GUI.Components.Shop
{
	public class ShopMonthlyCardProductItem : MonoBehaviour
	{
		public UILabel productNameLabel;
		
		public UILabel repurchaseGuideLabel;
		
		public UILabel productRemainingTimeLabel;
		
		public UILabel limitDurationLabel;
		
		public GameObject limitedDurationDescGo;
		
		public GameObject eventImage;
		
		public UILabel remainingCountLabel;
		
		public UILabel infoButtonLabel;
		
		public GameObject limitedDescGo;
		
		Base.InAppPurchaseTable _inAppPurchaseProductTable;
		
		Base.Event.MonthlyCardFirst _monthlyCardFirstEvent;
		
		Base.Event.MonthlyCardRepurchase _monthlyCardRepurchaseEvent;
		
		/// <summary>
		/// Stays null until Init finds the product's gem table, which keeps Update idle.
		/// </summary>
		string _shopId;
		
		void Update()
		{
			if (_shopId == null)
				return;
			
			// Looked up again on each frame, so a changed entry in the event table is picked up
			// without another Init.
			_monthlyCardFirstEvent = Manager.EventManager.instance.eventShopProducts[_shopId] as Base.Event.MonthlyCardFirst;
			_monthlyCardRepurchaseEvent = Manager.EventManager.instance.eventShopProducts[_shopId] as Base.Event.MonthlyCardRepurchase;
			
			// The repurchase branch needs a recorded card end time above zero; without one, the
			// frame only updates the first-purchase texts, if that event exists.
			if (Controller.Main.instance.myPlayerDataManager.playerData.basicData.monthlyCardEndTime > 0 && _monthlyCardRepurchaseEvent != null)
			{
				long remainingTime = AssistantSystem.J.JWWW.instance.serverTimestamp.GetRemainingTime(Controller.Main.instance.myPlayerDataManager.playerData.basicData.monthlyCardEndTime);
				if (remainingTime > 0)
				{
					long time = AssistantSystem.J.JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();
					// prePeriodLong is compared with the current timestamp, so it is an absolute
					// time: before it, only the card's remaining time shows and the guide is
					// hidden.
					if (time < _monthlyCardRepurchaseEvent.prePeriodLong)
					{
						productRemainingTimeLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Event_Remain), AssistantSystem.J.JWWW.instance.serverTimestamp.GetRemainingTimeToOneString(remainingTime, false));
						repurchaseGuideLabel.gameObject.SetActive(false);
					}
					else if (_monthlyCardRepurchaseEvent.stopPurchase == true)
					{
						productRemainingTimeLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Event_Remain), AssistantSystem.J.JWWW.instance.serverTimestamp.GetRemainingTimeToOneString(remainingTime, false));
						repurchaseGuideLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.MonthlyCardGridContent_CannotRepurchase));
						repurchaseGuideLabel.gameObject.SetActive(true);
					}
					else
					{
						// The [00FF00] prefix is an NGUI colour tag that turns the remaining time
						// green while repurchase is recommended.
						productRemainingTimeLabel.text = string.Format("[00FF00]{0}", string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Event_Remain), AssistantSystem.J.JWWW.instance.serverTimestamp.GetRemainingTimeToOneString(remainingTime, false)));
						repurchaseGuideLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.MonthlyCardGridContent_RecommendRepurchase));
						repurchaseGuideLabel.gameObject.SetActive(true);
					}
					productRemainingTimeLabel.gameObject.SetActive(true);
				}
				else
				{
					// After the card has ended, the repurchase notice and its countdown to
					// postPeriodLong show until that time; after that, the labels keep their last
					// text.
					if (AssistantSystem.J.JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() < _monthlyCardRepurchaseEvent.postPeriodLong)
					{
						productRemainingTimeLabel.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.MonthlyCardGridContent_Repurchase);
						
						long repurchaseRemainingTime = AssistantSystem.J.JWWW.instance.serverTimestamp.GetRemainingTime(_monthlyCardRepurchaseEvent.postPeriodLong);
						repurchaseGuideLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.MonthlyCardGridContent_RepurchaseRemainingTime), AssistantSystem.J.JWWW.instance.serverTimestamp.GetRemainingTimeToOneString(repurchaseRemainingTime, false));
						repurchaseGuideLabel.gameObject.SetActive(true);
					}
					
				}
			}
			else if (_monthlyCardFirstEvent != null)
			{
				long remainingTime = AssistantSystem.J.JWWW.instance.serverTimestamp.GetRemainingTime(_monthlyCardFirstEvent.endTime);
				if (remainingTime > 0)
				{
					// The duration countdown hides once the first-purchase event's end time
					// passes, while the stock count keeps refreshing.
					limitDurationLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Event_Remain), AssistantSystem.J.JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(remainingTime, false));
					limitedDurationDescGo.SetActive(true);
				}
				else
				{
					limitedDurationDescGo.SetActive(false);
				}
				
				remainingCountLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Event_Remain), _monthlyCardFirstEvent.count);
			}
		}
		
		public void Init(Base.ShopTable.ShopItem shopItem)
		{
			_inAppPurchaseProductTable = Base.ShopTable.instance.GetGemTable(shopItem.productId);
			if (_inAppPurchaseProductTable == null)
			{
				// On a fresh item, returning here leaves _shopId and both events null, so Update
				// and clicks do nothing.
				return;
			}
			
			_shopId = shopItem.shopId;
			
			_monthlyCardFirstEvent = Manager.EventManager.instance.eventShopProducts[shopItem.shopId] as Base.Event.MonthlyCardFirst;
			_monthlyCardRepurchaseEvent = Manager.EventManager.instance.eventShopProducts[shopItem.shopId] as Base.Event.MonthlyCardRepurchase;
			
			productNameLabel.text = _inAppPurchaseProductTable.name;
			
			// The guide starts hidden, and Update shows it only in the repurchase branch.
			repurchaseGuideLabel.gameObject.SetActive(false);
			// The first-purchase check comes first, so when the entry is of that type the
			// repurchase setup is skipped.
			if (_monthlyCardFirstEvent != null)
			{
				remainingCountLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Event_Remain), _monthlyCardFirstEvent.count);
				eventImage.SetActive(true);
				productRemainingTimeLabel.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.LimitedCountEvent_DetailView);
				limitedDescGo.SetActive(true);
				
				long remainingTime = AssistantSystem.J.JWWW.instance.serverTimestamp.GetRemainingTime(_monthlyCardFirstEvent.endTime);
				limitDurationLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Event_Remain), AssistantSystem.J.JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(remainingTime, false));
				limitedDurationDescGo.SetActive(true);
			}
			else if (_monthlyCardRepurchaseEvent != null)
			{
				remainingCountLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Event_Remain), _monthlyCardRepurchaseEvent.count);
				eventImage.SetActive(false);
				// The remaining card time comes from the player's own card end time, not from the
				// event.
				long remainingTime = AssistantSystem.J.JWWW.instance.serverTimestamp.GetRemainingTime(Controller.Main.instance.myPlayerDataManager.playerData.basicData.monthlyCardEndTime);
				productRemainingTimeLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Event_Remain), AssistantSystem.J.JWWW.instance.serverTimestamp.GetRemainingTimeToOneString(remainingTime, false));
				limitedDescGo.SetActive(false);
				limitedDurationDescGo.SetActive(false);
			}
		}
		
		[Beebyte.Obfuscator.SkipRenameAttribute]
		void OnClickShopProductButton()
		{
			// Repurchase mode opens the subwindow with no time or stock checks here.
			if (_monthlyCardRepurchaseEvent != null)
			{
				GUI.BaseSystem.WindowManager.instance.GetWindow<GUI.Windows.ShopWindow>().ShowMonthlyCardSubwindow(_shopId, _inAppPurchaseProductTable);
			}
			else if (_monthlyCardFirstEvent == null)
			{
				return;
			}
			else if (_monthlyCardFirstEvent.startTime > AssistantSystem.J.JWWW.instance.serverTimestamp.GetCurrentServerTimestamp()
				 		|| _monthlyCardFirstEvent.endTime < AssistantSystem.J.JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
			{
				// Reached when the start is after now or the end is before now; a click at exactly
				// endTime still goes through.
				NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_Expiration));
				
				GUI.Windows.ShopWindow w = GUI.BaseSystem.WindowManager.instance.GetWindow<GUI.Windows.ShopWindow>();
				// An expired event closes the monthly subwindow and calls the shop's OnClickHero.
				w.CloseMonthlySubWindow();
				w.OnClickHero();
			}
			else if (_monthlyCardFirstEvent.count <= 0)
			{
				// A stock count of zero or below counts as sold out.
				NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_SoldOut));
			}
			else
			{
				GUI.BaseSystem.WindowManager.instance.GetWindow<GUI.Windows.ShopWindow>().ShowMonthlyCardSubwindow(_shopId, _inAppPurchaseProductTable);
			}
		}
		
		/// <summary>
		/// Takes an object argument like the popup button handlers in the emblem item and simply
		/// closes the current popup.
		/// </summary>
		void DequeuePopup(object arg)
		{
			GUI.BaseSystem.PopupManager.instance.Dequeue();
		}
	}
}
