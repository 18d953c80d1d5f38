/*
 * Handles the buy action for one shield product paid in gems. Init keeps the row only when it is a
 * ShieldTable. A click is refused while the cooldown that matches the shield's duration (one, two
 * or seven days) is running; otherwise the gem balance is checked and a confirm popup is queued.
 * Confirming sends the purchase request. The callback deducts gems, extends the shield end time,
 * starts the matching cooldown, closes the popup and refreshes both the shop tab and the build
 * HUD's shield time.
 */
using System;
using Common.Table;
using Common.Table.Shop;
using LocalizationSystem;
using Player;
using Player.Basic;

public class ShopShieldProductButton : UnityEngine.MonoBehaviour
{
    /// <summary>
    /// Equals 86,400,000; shield durations are compared against exact multiples of it.
    /// </summary>
    private const long DAY = 24 * 60 * 60 * 1000; // milliseconds
    ShieldTable _shieldTable;

    public void Init(object shopProductTable)
    {
        // Any other object leaves _shieldTable as it was, so clicks do nothing while it has never
        // been set.
        if (shopProductTable is ShieldTable)
        {
            _shieldTable = shopProductTable as ShieldTable;
        }
    }

    void OnClickShopProductButton()
    {
        if (_shieldTable != null)
        {
            this.ShieldButton();
        }
    }

    private void ShieldButton()
    {
        // Each duration has its own cooldown timestamp; a duration that is not exactly 1, 2 or 7
        // days skips every cooldown check.
        if (_shieldTable.duration == DAY
            && Main.instance.myPlayerDataManager.playerData.basicData.shieldCoolTime1 > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
        {
            NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_ShieldCoolTime), 5);
            return;
        }
        else if (_shieldTable.duration == 2 * DAY
            && Main.instance.myPlayerDataManager.playerData.basicData.shieldCoolTime2 > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
        {
            NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_ShieldCoolTime), 5);
            return;
        }
        else if (_shieldTable.duration == 7 * DAY
            && Main.instance.myPlayerDataManager.playerData.basicData.shieldCoolTime7 > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
        {
            NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_ShieldCoolTime), 5);
            return;
        }

        // The price text is converted to an int for the balance check; shields are charged the
        // full table price, with no discount lookup.
        if (Convert.ToInt32(_shieldTable.price) <= Main.instance.myPlayerDataManager.playerData.basicData.gem)
        {
            var initArgs = new TwoButtonPopup.InitArguments();
            initArgs.titleText = LocalizationTable.instance.GetString(LocalizationType.BuyShieldPopup_Tiltle);
            initArgs.descText = string.Format(LocalizationTable.instance.GetString(LocalizationType.BuyShieldPopup_ShieldDesc), _shieldTable.price);
            initArgs.resourceType = BasePopup.ResourceType.GEM;
            initArgs.firstButtonText = _shieldTable.price.ToString();
            initArgs.firstButtonClickHandler = ConfirmPurchaseShield;
            initArgs.secondButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Cancel);
            initArgs.secondButtonClickHandler = CancelPurchaseShield;

            PopupManager.instance.Enqueue<TwoButtonPopup>(initArgs);
        }
        else
        {
            PopupHelper.instance.NeedGemPopup();
        }
    }

    void ConfirmPurchaseShield(object param)
    {
        // The request carries only the product id, with no discount id.
        NetworkManager.instance.RequestPurchaseShield(_shieldTable.productId.ToString(), DidConfirmPurchaseShield);
    }

    void DidConfirmPurchaseShield(ServerErrorType errorType, object result)
    {
        // The result is cast to bool. On false the popup still closes and the views refresh, but
        // gems, shield time and cooldowns are left unchanged.
        var success = (bool)result;

        var myBasicData = Main.instance.myPlayerDataManager.playerData.basicData;
        if (success)
        {
            myBasicData.UseGem(Convert.ToInt32(_shieldTable.price));
            FiveRocksManager.instance.TrackUseGem(FiveRocksManager.GEM_USE_TYPE.BUY_SHIELD, Convert.ToInt32(_shieldTable.price));
			
			// An expired shield restarts from now and an active one is extended. For example, a
			// shield ending 1 hour from now plus a 1-day shield ends 25 hours from now.
			if(myBasicData.shieldEndTime < JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
				myBasicData.shieldEndTime = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() + _shieldTable.duration;
            else
				myBasicData.shieldEndTime += _shieldTable.duration;

            // The cooldown runs from the moment of purchase, not from the shield's end, and uses
            // the table's cooldown length.
            if (_shieldTable.duration == DAY)
                myBasicData.shieldCoolTime1 = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() + _shieldTable.cooldown;
            else if (_shieldTable.duration == (DAY * 2))
                myBasicData.shieldCoolTime2 = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() + _shieldTable.cooldown;
            else if (_shieldTable.duration == (DAY * 7))
                myBasicData.shieldCoolTime7 = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() + _shieldTable.cooldown;

            // Flags the build HUD that the shield time has changed.
            NguiController.instance.buildHud.GetComponent<BuildHud>().isChangedShieldTime = true;
        }

        PopupManager.instance.Dequeue();

        var shopWindow = WindowManager.instance.GetWindow<ShopWindow>();
        shopWindow.RefreshCurrentTab();

        var buildHud = NguiController.instance.buildHud.GetComponent<BuildHud>();
        // The HUD text is also written directly, so it shows the new end time at once, whether or
        // not the purchase succeeded.
        buildHud.remainShieldTime.text = JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(JWWW.instance.serverTimestamp.GetRemainingTime(myBasicData.shieldEndTime));
    }

    void CancelPurchaseShield(object result)
    {
        PopupManager.instance.Dequeue();
    }
}
