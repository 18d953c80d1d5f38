/*
 * Shows one monthly-card shop entry and keeps it current. Init looks up the in-app purchase row
 * and the event stored under the item's shop id, fills the static labels and stores the shop id.
 * After that, Update re-reads the same event every frame from the shared event map and refreshes
 * the countdowns. Update takes the repurchase path when the player has a card end time and a
 * repurchase event exists; otherwise it takes the first-purchase path. A click opens the monthly
 * card subwindow; for a first-purchase event it first checks the event's time window and remaining
 * count. Update does nothing until Init succeeds, because it returns while the shop id is null.
 */
using UnityEngine;
using LocalizationSystem;
using Player;
using Player.Basic;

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

    /// <summary>
    /// Purchase row resolved from the item's product id; it is handed to the subwindow when the
    /// entry is clicked.
    /// </summary>
    InAppPurchaseTable _inAppPurchaseProductTable;
    /// <summary>
    /// Both event fields are filled from the same map entry through as-casts, so each is null
    /// unless that entry is of its type.
    /// </summary>
    MonthlyCardFirst _monthlyCardFirstEvent;
	MonthlyCardRepurchase _monthlyCardRepurchaseEvent;
	/// <summary>
	/// Null until Init succeeds; Update treats a non-null value as the signal to start refreshing.
	/// </summary>
	string _shopId;

    void Update()
    {
        if(_shopId == null) return;
		// Re-reading the map each frame lets the entry follow whatever event is currently stored
		// under this shop id.
		_monthlyCardFirstEvent = EventManager.instance.limitedHeroEvent[_shopId] as MonthlyCardFirst;
		_monthlyCardRepurchaseEvent = EventManager.instance.limitedHeroEvent[_shopId] as MonthlyCardRepurchase;

		// The repurchase branch needs a stored card end time above zero and a repurchase event;
		// otherwise a first-purchase event, if present, drives the display.
		if(Main.instance.myPlayerDataManager.playerData.basicData.monthlyCardEndTime > 0 && _monthlyCardRepurchaseEvent != null && _monthlyCardRepurchaseEvent != null)
		{
			// Time left on the player's current card, measured against server time rather than the
			// device clock.
			long remainingTime = JWWW.instance.serverTimestamp.GetRemainingTime(Main.instance.myPlayerDataManager.playerData.basicData.monthlyCardEndTime);
			if(remainingTime > 0)
			{
				long currentTime = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();
				// Before the event's pre-period timestamp only the card countdown shows; from then
				// on a repurchase guide line is added.
				if(currentTime < _monthlyCardRepurchaseEvent.prePeriodLong)
				{
					productRemainingTimeLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.Event_Remain), JWWW.instance.serverTimestamp.GetRemainingTimeToOneString(remainingTime));
					repurchaseGuideLabel.gameObject.SetActive(false);
				}
				else
				{
					// stopPurchase switches the guide to the cannot-repurchase text; otherwise the
					// countdown is prefixed with an NGUI colour tag and the guide recommends
					// repurchasing.
					if(_monthlyCardRepurchaseEvent.stopPurchase)
					{
						productRemainingTimeLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.Event_Remain), JWWW.instance.serverTimestamp.GetRemainingTimeToOneString(remainingTime));
						repurchaseGuideLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.MonthlyCardGridContent_CannotRepurchase));
					}
					else
					{
						productRemainingTimeLabel.text = string.Format("[00FF00]{0}", string.Format(LocalizationTable.instance.GetString(LocalizationType.Event_Remain), JWWW.instance.serverTimestamp.GetRemainingTimeToOneString(remainingTime)));
						repurchaseGuideLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.MonthlyCardGridContent_RecommendRepurchase));
					}
					repurchaseGuideLabel.gameObject.SetActive(true);
				}
				productRemainingTimeLabel.gameObject.SetActive(true);
			}
			else
			{
				// The card has run out. While server time is before the post-period timestamp, the
				// entry offers repurchase and counts down to that timestamp; after it, the labels
				// keep whatever they last showed.
				if(JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() < _monthlyCardRepurchaseEvent.postPeriodLong)
				{
					productRemainingTimeLabel.text = LocalizationTable.instance.GetString(LocalizationType.MonthlyCardGridContent_Repurchase);
					var remainingPostPeriodTime = JWWW.instance.serverTimestamp.GetRemainingTime(_monthlyCardRepurchaseEvent.postPeriodLong);
					repurchaseGuideLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.MonthlyCardGridContent_RepurchaseRemainingTime), JWWW.instance.serverTimestamp.GetRemainingTimeToOneString(remainingPostPeriodTime));
					repurchaseGuideLabel.gameObject.SetActive(true);
				}
			}
		}
		else if(_monthlyCardFirstEvent != null)
        {
            // First-purchase path: the duration badge is shown only while the event's end time is
            // still ahead.
            long eventRemainingTime = JWWW.instance.serverTimestamp.GetRemainingTime(_monthlyCardFirstEvent.endTime);
            if (eventRemainingTime > 0)
            {
                limitDurationLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.Event_Remain), JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(eventRemainingTime));
                limitedDurationDescGo.SetActive(true);
            }
            else
            {
                limitedDurationDescGo.SetActive(false);
            }

            // Refreshed every frame so the shown count follows the event object's current count.
            remainingCountLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.Event_Remain), _monthlyCardFirstEvent.count);
        }
    }

	public void Init(ShopTable.ShopItem shopItem)
    {
        // A product id with no purchase row returns before the shop id is stored, so Update stays
        // idle and the labels keep their prefab text.
        _inAppPurchaseProductTable = ShopTable.instance.GetGemTable(shopItem.productId);
		
        if (_inAppPurchaseProductTable == null)
            return;
		
		_shopId = shopItem.shopId;
		_monthlyCardFirstEvent = EventManager.instance.limitedHeroEvent[shopItem.shopId] as MonthlyCardFirst;
		_monthlyCardRepurchaseEvent = EventManager.instance.limitedHeroEvent[shopItem.shopId] as MonthlyCardRepurchase;

        productNameLabel.text = _inAppPurchaseProductTable.name;
		// The guide line starts hidden; only Update's repurchase path turns it on.
		repurchaseGuideLabel.gameObject.SetActive(false);
        
		// First-purchase entries show the event image, the limited description and the duration
		// badge; repurchase entries hide them and show the player's card time instead.
		if(_monthlyCardFirstEvent != null)
	        {
	            remainingCountLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.Event_Remain), _monthlyCardFirstEvent.count);
				eventImage.SetActive(true);
				productRemainingTimeLabel.text = LocalizationTable.instance.GetString(LocalizationType.LimitedCountEvent_DetailView);
				limitedDescGo.SetActive(true);
				
				// Update replaces this text each frame and hides the badge once the event end time
				// has passed.
				var eventRemainingTime = JWWW.instance.serverTimestamp.GetRemainingTime(_monthlyCardFirstEvent.endTime);
	            limitDurationLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.Event_Remain), JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(eventRemainingTime));
	            limitedDurationDescGo.SetActive(true);
	        }
		else if(_monthlyCardRepurchaseEvent != null)
		{
			remainingCountLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.Event_Remain), _monthlyCardRepurchaseEvent.count);
			eventImage.SetActive(false);
			var remainingTime = JWWW.instance.serverTimestamp.GetRemainingTime(Main.instance.myPlayerDataManager.playerData.basicData.monthlyCardEndTime);
			productRemainingTimeLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.Event_Remain), JWWW.instance.serverTimestamp.GetRemainingTimeToOneString(remainingTime));
			limitedDescGo.SetActive(false);
            limitedDurationDescGo.SetActive(false);
		}
    }

    void OnClickShopProductButton()
    {
		// Repurchase entries open the subwindow directly, with no time or count check.
		if(_monthlyCardRepurchaseEvent != null)
		{
			WindowManager.instance.GetWindow<ShopWindow>().ShowMonthlyCardSubwindow(_shopId, _inAppPurchaseProductTable);
            return;
		}
		
        // Outside the first-purchase event's start-to-end window, the player sees an expiry
        // message, the monthly subwindow closes and the shop window's OnClickHero runs.
        if (_monthlyCardFirstEvent.startTime > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp()
            || _monthlyCardFirstEvent.endTime < JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
        {
            NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_Expiration), 5);
            var shopWindow = WindowManager.instance.GetWindow<ShopWindow>();
            shopWindow.CloseMonthlySubWindow();
            shopWindow.OnClickHero();
            return;
        }

        // A count of zero or below shows the sold-out message, and no subwindow opens.
        if (_monthlyCardFirstEvent.count <= 0)
        {
            NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_SoldOut), 5);
            return;
        }
        WindowManager.instance.GetWindow<ShopWindow>().ShowMonthlyCardSubwindow(_shopId, _inAppPurchaseProductTable);
    }

    /// <summary>
    /// Removes the front popup from the queue; the argument is ignored.
    /// </summary>
    void DequeuePopup(object arg)
    {
        PopupManager.instance.Dequeue();
    }
}
