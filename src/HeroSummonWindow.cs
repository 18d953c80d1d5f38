/*
 * Builds and runs the hero summon screen. Init reads the player's hero data, the applied
 * summon-discount event and any running probability event, then fills the price, count and event
 * labels. The click handlers check free hero slots and gems. A premium summon asks for
 * confirmation first; a normal summon is sent straight away. Each summon goes through HeroData,
 * and its callback pushes a result window. Update keeps the recharge timer, the card grid and the
 * event countdowns current each frame, and _isSummonAllowed blocks a new summon while one is in
 * progress.
 */
using DG.Tweening;
using Facebook.MiniJSON;
using Player;
using Player.Hero;
using Player.Skill;
using Player.Vip;
using System.Collections.Generic;
using UnityEngine;




public class HeroSummonWindow : BaseWindow
{
    public GameObject helpButton;
    public GameObject remainingSummonCount;
    public UILabel remainingSummonCountLabel;
    public GameObject remainingRewardCount;
    public UILabel remainingRewardCountLabel;
    public UILabel premiumSummonPriceLabel;
    public UILabel premiumMultiSummonPriceLabel;
    public UILabel summonTimeLeftLabel;
    public UILabel optainedGemCountLabel;
    public UIGrid optainedCardGrid;
    public UISprite optainedCardBg;
    public UIImageButton normalSummonButton;
    public GameObject summonEventGo;
    public GameObject probabilityEventGo;
    public UILabel probabilityEventLabel;
    public UILabel probabilityRemainingTimeLabel;
    public GameObject discountEventGo;
    public UILabel discountEventLabel;
    public UILabel discountRemainingTimeLabel;
    public GameObject discountMultiSummonEventGo;
    public UILabel discountMultiSummonEventLabel;
    public UILabel discountMultiSummonRemainingTimeLabel;
    public UILabel vipLabel;

    public UILabel heroNumberLabel;

    private bool _isPremium;
    /// <summary>
    /// Last normal summon count drawn on the card grid; Update compares against it so the grid is
    /// only touched when the count changes.
    /// </summary>
    private int _prevNormalSummonCount;

    private DiscountHeroSummon _discountEvent;
    private long _oldDiscountRemainingTime;
    /// <summary>
    /// Discount event as reported by EventManager; when no discount applies its eventId is null,
    /// yet its rate is still cast to int and passed to every cost and summon call.
    /// </summary>
    private EventManager.appliedEventInfo _discountEventInfo;

    private ProbabilitySummon _probabilityEvent;
    private long _oldProbabilitytRemainingTime;

    /// <summary>
    /// Gate against double summons: set false once SummonHero or SummonMultiPremiumHero accepts a
    /// request, and set back to true by the result callbacks, by a cancelled confirmation and by
    /// Init.
    /// </summary>
    private bool _isSummonAllowed = true;

    /// <summary>
    /// Summon kind handed to the result windows; this class itself picks NORMAL, PREMIUM or
    /// PREMIUM10.
    /// </summary>
    public enum SummonType
    {
        NORMAL,
        PREMIUM,
        PREMIUM10,
        VOUCHER
    }

    /// <summary>
    /// Can run again while the window is open, because the event-ended popup in
    /// OnClickPremiumHeroSummonButton uses it as its button handler, so every field it sets is
    /// reset here rather than assumed.
    /// </summary>
    public override void Init(object windowInitArg)
    {
        base.Init(windowInitArg);

        helpButton.SetActive(false);

        var Temp = Main.instance.myPlayerDataManager.playerData.heroData;
        long remainingTime = Temp.GetRemainingTimeToNextNormalSummonCountCharge();
        string remainingTimeString = JWWW.instance.serverTimestamp.GetRemainingTimeToString(remainingTime);

        // Cleared before the lookups so a re-init after an event ends does not keep a stale event
        // that Update would keep counting down.
        _discountEvent = null;
        _probabilityEvent = null;

        summonEventGo.SetActive(false);
        discountEventGo.SetActive(false);
        discountMultiSummonEventGo.SetActive(false);
        probabilityEventGo.SetActive(false);

        // Hero Summon Discount Event
        _discountEventInfo = EventManager.instance.GetAppliedEvent(BaseEvent.EventType.DISCOUNT_HEROSUMMON, null);

        // Only a found discount event shows the event banner and the discount label, which is
        // formatted with the event's rate.
        if (_discountEventInfo.eventId != null)
        {
            _discountEvent = EventManager.instance.heroEvent[_discountEventInfo.eventId] as DiscountHeroSummon;

            summonEventGo.SetActive(true);
            discountEventGo.SetActive(true);
            discountEventLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.DiscountEvent_DiscountGem), _discountEventInfo.rate);
        }


        // Scans every hero event for a probability event whose start is strictly before and end
        // strictly after the current server time; if more than one matches, the last one in
        // enumeration order is kept.
        foreach (KeyValuePair<string, BaseEvent> ev in EventManager.instance.heroEvent)
        {
            if (ev.Value.startTime < JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() && ev.Value.endTime > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() && ev.Value.eventType == BaseEvent.EventType.PROBABILITY_SUMMON)
            {
                _probabilityEvent = ev.Value as ProbabilitySummon;

                summonEventGo.SetActive(true);
                probabilityEventGo.SetActive(true);
            }
        }

        _prevNormalSummonCount = Temp.remainingSummonCount;
        // The remaining-count badge appears only when at least one normal summon is left; a count
        // of 0 hides it and leaves the label untouched.
        remainingSummonCount.SetActive(_prevNormalSummonCount > 0);
        if (remainingSummonCount.activeSelf)
        {
            remainingSummonCountLabel.text = _prevNormalSummonCount.ToString();
        }


        remainingRewardCount.SetActive(Temp.heroCollectionRewardCount > 0);
        if (remainingRewardCount.activeSelf)
        {
            remainingRewardCountLabel.text = Temp.heroCollectionRewardCount.ToString();
        }

        PlayerData playerData = Main.instance.myPlayerDataManager.playerData;

        VipRewardTable vipRewardTable = VipTable.instance.GetVipRewardTable(playerData.vipData.grade);

        // The VIP label starts hidden and is shown only when a VIP premium-summon bonus changes
        // the shown price.
        vipLabel.gameObject.SetActive(false);
        // Affordability is checked against the base premium cost. When the VIP effect is on and
        // premiumHeroSummonCountBonus is above 0, the label is replaced by the cost computed with
        // bonus + 1 as the second argument, e.g. bonus 2 gives argument 3.
        if (Main.instance.myPlayerDataManager.playerData.basicData.gem >= Temp.GetHeroSummonCost(true, 0, (int)_discountEventInfo.rate))
        {
            premiumSummonPriceLabel.text = Temp.GetHeroSummonCost(true, 0, (int)_discountEventInfo.rate).ToString();
        
            if (playerData.vipData.isVipEffectOn && vipRewardTable != null)
            {
                if (vipRewardTable.premiumHeroSummonCountBonus > 0)
                {
                    premiumSummonPriceLabel.text = Temp.GetHeroSummonCost(true, vipRewardTable.premiumHeroSummonCountBonus + 1, (int)_discountEventInfo.rate).ToString();
                    vipLabel.gameObject.SetActive(true);

                }

            }
        }
        else
        {
            // Not enough gems: the same price is wrapped in NGUI color tags so it renders red; the
            // VIP adjustment below is applied the same way.
            premiumSummonPriceLabel.text = "[FF0000]" + Temp.GetHeroSummonCost(true, 0, (int)_discountEventInfo.rate) + "[-]";

            if (playerData.vipData.isVipEffectOn && vipRewardTable != null)
            {
                if (vipRewardTable.premiumHeroSummonCountBonus > 0)
                {
                    premiumSummonPriceLabel.text = "[FF0000]" + Temp.GetHeroSummonCost(true, (vipRewardTable.premiumHeroSummonCountBonus + 1), (int)_discountEventInfo.rate) + "[-]";
                    vipLabel.gameObject.SetActive(true);
                }
            }

        }


        // The ten-summon price is a flat config value with no discount or VIP adjustment, and it
        // is red when gems fall short.
        if (Main.instance.myPlayerDataManager.playerData.basicData.gem >= ConfigDataTable.instance.premium10Price)
        {
            premiumMultiSummonPriceLabel.text = ConfigDataTable.instance.premium10Price.ToString();
        }
        else
        {
            premiumMultiSummonPriceLabel.text = "[FF0000]" + ConfigDataTable.instance.premium10Price + "[-]";
        }

        normalSummonButton.isEnabled = true;
        summonTimeLeftLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.HeroSummonWindow_TimeLeft), remainingTimeString);


        // Turns on one grid child per remaining normal summon, so the grid needs at least that
        // many children.
        for (int i = 0; i < Temp.remainingSummonCount; i++)
        {
            optainedCardGrid.transform.GetChild(i).gameObject.SetActive(true);
        }

        // The card background appears only when the VIP data grants a normal-summon card bonus.
        if(playerData.vipData.normalHeroSummonCardBonus > 0)
        {
            optainedCardBg.gameObject.SetActive(true);
        }
        else
        {
            optainedCardBg.gameObject.SetActive(false);
        }

        _isPremium = false;
        _isSummonAllowed = true;

        RefreshHeroCount();
    }

    /// <summary>
    /// Hides the first three card grid children so the next Init starts from an empty grid and
    /// reveals only the current count.
    /// </summary>
    public override void Close()
    {
        base.Close();

        for (int i = 0; i < 3; i++)
        {
            optainedCardGrid.transform.GetChild(i).gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Ten-summon entry point: it needs at least 11 free hero slots and enough gems for the flat
    /// premium10Price before it shows the confirmation popup.
    /// </summary>
    private void OnClickMultiPremiumHeroSummonButton()
    {
        if (!_isSummonAllowed)
            return;

        _isPremium = true;

        PlayerData playerData = Main.instance.myPlayerDataManager.playerData;

        if (playerData.heroData.availableSpace >= 11)
        {
            if (playerData.basicData.gem >= ConfigDataTable.instance.premium10Price)
            {
                TwoButtonPopup.InitArguments initArguments = new TwoButtonPopup.InitArguments();
                initArguments.titleText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.HeroSummonWindow_PremiumHeroSummonTitle);
                initArguments.descText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.HeroSummonWindow_DescText);
                initArguments.resourceType = BasePopup.ResourceType.NONE;
                initArguments.firstButtonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Popup_Confirm);
                // Confirming runs ProceedMultiPremiumSummon; cancelling reopens the summon gate
                // through CancelPremiumSummon.
                initArguments.firstButtonClickHandler = ProceedMultiPremiumSummon;
                initArguments.firstButtonArg = null;
                initArguments.secondButtonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Popup_Cancel);
                initArguments.secondButtonClickHandler = CancelPremiumSummon;
                initArguments.secondButtonArg = null;
                PopupManager.instance.Enqueue<TwoButtonPopup>(initArguments);
            }
            else
            {
                //gem not enough!!
                NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Popup_NeedGem), 5.0f);
                PopupHelper.instance.NeedGemPopup();
            }
        }
        else
        {
            // Once the slot total has reached the configured maximum, only a warning is shown and
            // no slot purchase is offered.
            if (playerData.heroData.heroSlotCount >= ConfigDataTable.instance.heroLimitMaxCount)
            {
                //  Validation Check
                NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.MyHeroWindow_PurchaseHeroSlotWarning), 5.0f);
            }
            else
            {
                // Offers exactly the slots missing to reach 11 free, e.g. 4 free slots leads to an
                // offer of 7.
                int purchasableSlotCount = 11 - playerData.heroData.availableSpace;
                NguiController.instance.ShowNotEnoughHeroSlotPopup(purchasableSlotCount, OnClickPremiumHeroSummonButton);
            }
        }
    }


    /// <summary>
    /// Single premium summon. An expired discount event is checked before the summon gate, so the
    /// player is told the event ended and the window re-initialises to drop the discount, even
    /// while a summon is pending.
    /// </summary>
    private void OnClickPremiumHeroSummonButton()
    {
        if(_discountEvent != null && JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() > _discountEvent.endTime)
        {
            OneButtonPopup.InitArguments initArguments = new OneButtonPopup.InitArguments();
            initArguments.titleText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.EventEndPopup_Title);
            initArguments.descText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.EventEndPopup_Desc);
            initArguments.resourceType = BasePopup.ResourceType.NONE;
            // Init receives the popup's null buttonArg as its window argument.
            initArguments.buttonClickHandler = Init;
            initArguments.buttonArg = null;
            initArguments.buttonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Popup_Confirm);
            PopupManager.instance.Enqueue<OneButtonPopup>(initArguments);

            return;
        }

        if (!_isSummonAllowed)
            return;

        _isPremium = true;

        // Refreshes the slot and gem labels before the checks below so the popup is judged against
        // what the player sees.
        RefreshHeroCount();

        PlayerData playerData = Main.instance.myPlayerDataManager.playerData;

        if (playerData.heroData.availableSpace > 0)
        {
            // Cost here uses premiumSummonCount as the second argument, unlike Init, which shows
            // the cost for 0 or the VIP bonus + 1.
            if (playerData.basicData.gem >= playerData.heroData.GetHeroSummonCost(true, playerData.heroData.premiumSummonCount,(int)_discountEventInfo.rate))
            {
                TwoButtonPopup.InitArguments initArguments = new TwoButtonPopup.InitArguments();
                initArguments.titleText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.HeroSummonWindow_PremiumHeroSummonTitle);
                initArguments.descText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.HeroSummonWindow_DescText);
                initArguments.resourceType = BasePopup.ResourceType.NONE;
                initArguments.firstButtonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Popup_Confirm);
                initArguments.firstButtonClickHandler = ProceedPremiumSummon;
                // _isPremium is boxed as the popup argument, and ProceedPremiumSummon unboxes it
                // as the summon's premium flag.
                initArguments.firstButtonArg = _isPremium;
                initArguments.secondButtonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Popup_Cancel);
                initArguments.secondButtonClickHandler = CancelPremiumSummon;
                initArguments.secondButtonArg = null;
                PopupManager.instance.Enqueue<TwoButtonPopup>(initArguments);
            }
            else
            {
                //gem not enough!!
                NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Popup_NeedGem), 5.0f);
                PopupHelper.instance.NeedGemPopup();
            }
        }
        else
        {
            if (playerData.heroData.heroSlotCount >= ConfigDataTable.instance.heroLimitMaxCount)
            {
                //  Validation Check
                NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.MyHeroWindow_PurchaseHeroSlotWarning), 5.0f);
            }
            else
            {
                // A single summon needs one free slot, so one slot is offered; after a purchase
                // the popup calls this handler again to retry.
                int purchasableSlotCount = 1;
                _isSummonAllowed = true;
                NguiController.instance.ShowNotEnoughHeroSlotPopup(purchasableSlotCount, OnClickPremiumHeroSummonButton);
            }
        }
    }


    /// <summary>
    /// Normal summon: it has no confirmation or gem check here. SummonHero's own result decides
    /// whether anything was sent.
    /// </summary>
    private void OnClickNonpremiumHeroSummonButton()
    {
        if (!_isSummonAllowed)
            return;

        _isPremium = false;

        RefreshHeroCount();

        HeroData heroData = Main.instance.myPlayerDataManager.playerData.heroData;
        if (heroData.availableSpace > 0)
        {
            // A false return means the request was not started, so the gate stays open and no
            // callback is expected.
            if (!heroData.SummonHero(_isPremium, HeroSummonCallback,false,_discountEventInfo.eventId, (int)_discountEventInfo.rate)) 
                return;

            _isSummonAllowed = false;
        }
        else
        {
            if (heroData.heroSlotCount >= ConfigDataTable.instance.heroLimitMaxCount)
            {
                //  Validation Check
                NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.MyHeroWindow_PurchaseHeroSlotWarning), 5.0f);
            }
            else
            {
                int purchasableSlotCount = 1;
                _isSummonAllowed = true;
                NguiController.instance.ShowNotEnoughHeroSlotPopup(purchasableSlotCount, OnClickNonpremiumHeroSummonButton);
            }
        }
    }

    private void OnClickCloseButton()
    {
        WindowManager.instance.PopAllWindow();
    }

    private void OnClickMyHeroTabButton()
    {
        // Switches tabs by popping this window before pushing the hero list, so the two do not
        // stack.
        WindowManager.instance.PopWindow(default(object));
        WindowManager.instance.PushWindow<MyHeroWindow>();
    }

    private void OnClickSummonTabButton()
    {
        // Already on the summon tab, so it only redraws the panel.
        gameObject.GetComponent<UIPanel>().Refresh();
    }

    private void OnClickCollectionTabButton()
    {
        WindowManager.instance.PopWindow(default(object));
        WindowManager.instance.PushWindow<HeroCollectionWindow>(default(object),true);

    }

    private void OnClickHeroSlotButton()
    {
        // Buys one hero slot and refreshes the slot and gem labels when done.
        NguiController.instance.ShowPurchaseHeroSlotPopup(1, RefreshHeroCount);
    }

    /// <summary>
    /// Receives the single summon result. The gate is reopened before the null check, so a failed
    /// summon (null hero) still lets the player try again.
    /// </summary>
    private void HeroSummonCallback(HeroObject summonedHeroObject)
    {
        _isSummonAllowed = true;

        if (summonedHeroObject == null)
            return;

        SummonType heroSummonType;

        // _isPremium still holds the value set by the click that started this summon, and it
        // decides which result type is shown.
        if (_isPremium)
            heroSummonType = SummonType.PREMIUM;
        else
            heroSummonType = SummonType.NORMAL;

        HeroSummonResultWindow.InitArguments initArguments = new HeroSummonResultWindow.InitArguments();
        initArguments.heroSummonType = heroSummonType;
        initArguments.summonedHero = summonedHeroObject;
        WindowManager.instance.PushWindow<HeroSummonResultWindow>(initArguments);
    }

    /// <summary>
    /// Multi-summon result handler: a null list only reopens the gate; otherwise the list goes to
    /// the multi-result window as PREMIUM10.
    /// </summary>
    private void HeroMultiSummonCallback(List<HeroObject> summonedHeroObjects)
    {
        _isSummonAllowed = true;

        if (summonedHeroObjects == null)
            return;

        SummonType heroSummonType = SummonType.PREMIUM10;

        HeroMultiSummonResultWindow.InitArguments initArguments = new HeroMultiSummonResultWindow.InitArguments();
        initArguments.heroSummonType = heroSummonType;
        initArguments.summonedHeroList = summonedHeroObjects;
        WindowManager.instance.PushWindow<HeroMultiSummonResultWindow>(initArguments);
    }




    /// <summary>
    /// Shared cancel handler for both confirmation popups: it reopens the gate and closes the
    /// popup.
    /// </summary>
    private void CancelPremiumSummon(object arg)
    {
        _isSummonAllowed = true;

        PopupManager.instance.Dequeue();
    }


    /// <summary>
    /// Closes the confirmation popup before sending the summon, so a failed or declined request
    /// does not leave it on screen.
    /// </summary>
    private void ProceedPremiumSummon(object arg)
    {
        PopupManager.instance.Dequeue();
        HeroData heroData = Main.instance.myPlayerDataManager.playerData.heroData;

        // The third argument is true here and false in the normal summon path.
        if (!heroData.SummonHero((bool)arg, HeroSummonCallback, true, _discountEventInfo.eventId, (int)_discountEventInfo.rate))
            return;

        _isSummonAllowed = false;
    }

    private void ProceedMultiPremiumSummon(object arg)
    {
        PopupManager.instance.Dequeue();
        HeroData heroData = Main.instance.myPlayerDataManager.playerData.heroData;

        // The gate closes only if the request was accepted; HeroMultiSummonCallback reopens it.
        if (!heroData.SummonMultiPremiumHero(HeroMultiSummonCallback, _discountEventInfo.eventId))
            return;

        _isSummonAllowed = false;
    }


    /// <summary>
    /// Runs every frame, so the label work below is limited to changed values where possible.
    /// </summary>
    private void Update()
    {
        // Summon timer
        int remainingNormalSummonCount = Main.instance.myPlayerDataManager.playerData.heroData.remainingSummonCount;

        // The recharge timer shows only while the count is below the cap, which is summonMaxCount
        // plus the VIP card bonus, e.g. cap 3 + bonus 1 shows it at 0 to 3 remaining and hides it
        // at 4.
        if (remainingNormalSummonCount < ConfigDataTable.instance.summonMaxCount + Main.instance.myPlayerDataManager.playerData.vipData.normalHeroSummonCardBonus)
        {
            HeroData heroData = Main.instance.myPlayerDataManager.playerData.heroData;
            long remainingTime = heroData.GetRemainingTimeToNextNormalSummonCountCharge();
            string remainingTimeString = JWWW.instance.serverTimestamp.GetRemainingTimeToString(remainingTime);
            summonTimeLeftLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.HeroSummonWindow_TimeLeft), remainingTimeString);
            summonTimeLeftLabel.enabled = true;
        }
        else
        {
            summonTimeLeftLabel.enabled = false;
        }

        // When the count changes, grid children are switched on up to the new count; children
        // above it are left as they are.
        if (_prevNormalSummonCount != remainingNormalSummonCount)
        {
            _prevNormalSummonCount = remainingNormalSummonCount;

            for (int i = 0; i < remainingNormalSummonCount; i++)
            {
                optainedCardGrid.transform.GetChild(i).gameObject.SetActive(true);
            }
        }


        // The countdown text is rebuilt only when the remaining time value changes, and the banner
        // hides itself once the event's end time is reached.
        if (_probabilityEvent != null && probabilityEventGo.activeSelf == true)
        {
            long remainingTime = JWWW.instance.serverTimestamp.GetRemainingTime(_probabilityEvent.endTime);

            if (remainingTime > 0)
            {
                if (_oldProbabilitytRemainingTime != remainingTime)
                {
                    _oldProbabilitytRemainingTime = remainingTime;
                    probabilityRemainingTimeLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Event_Remain), JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(_oldProbabilitytRemainingTime));
                }
            }
            else
            {
                probabilityEventGo.SetActive(false);
            }
        }


        // Same countdown handling for the discount banner; hiding it here does not clear
        // _discountEvent, which OnClickPremiumHeroSummonButton still checks.
        if (_discountEvent != null && discountEventGo.activeSelf == true)
        {
            long remainingTime = JWWW.instance.serverTimestamp.GetRemainingTime(_discountEvent.endTime);

            if (remainingTime > 0)
            {
                if (_oldDiscountRemainingTime != remainingTime)
                {
                    _oldDiscountRemainingTime = remainingTime;
                    discountRemainingTimeLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Event_Remain), JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(_oldDiscountRemainingTime));
                }
            }
            else
            {
                discountEventGo.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Shows used/total hero slots and the gem count, e.g. 50 slots with 12 free gives "(38/50)",
    /// and 12345 gems shows as "12,345" with the "#,0" format.
    /// </summary>
    public void RefreshHeroCount()
    {
        HeroData heroData = Main.instance.myPlayerDataManager.playerData.heroData;
        heroNumberLabel.text = string.Format("({0}/{1})", (heroData.heroSlotCount - heroData.availableSpace), heroData.heroSlotCount);
        optainedGemCountLabel.text = Main.instance.myPlayerDataManager.playerData.basicData.gem.ToString("#,0");
    }
}
