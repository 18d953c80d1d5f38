/*
 * Runs the wing summon screen. Init reads hero, VIP, inventory and event state from the shared
 * player data and sets up labels, event banners, guarantee markers and card slots. Update keeps
 * the normal-summon recharge countdown current, reveals card slots when the remaining count
 * changes, and counts down the wing event timers, hiding each banner when its time runs out. A
 * premium summon goes from the click handler to a confirmation popup, then to ProceedPremiumSummon
 * and HeroWing.RequestSummon, and finally to WingSummonCallback, which queues a result popup.
 * _isSummonAllowed is cleared while a request is pending, so further clicks are ignored until the
 * callback or a cancel sets it again.
 */
using LocalizationSystem;
using Player;
using Player.Hero;
using Player.Vip;
using System;
using UnityEngine;
using RenriVo.AssistantSystem.J;
using RenriVo.Base;
using RenriVo.Base.Event;
using RenriVo.Controller;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Popup;
using RenriVo.Manager;


namespace RenriVo.GUI.Windows
{
    public class HeroWingWindow : BaseWindow
    {
        /// <summary>
        /// The new modifier hides a member named SummonType that is inherited from BaseWindow.
        /// </summary>
        [Beebyte.Obfuscator.Skip]
        public new enum SummonType
        {
            NORMAL = 0,
            PREMIUM = 1,
            PREMIUM10 = 2,
            VOUCHER = 3,
            TERMHERO = 4,
            TERM_GROWTH_HERO = 5
        }

        public GameObject helpButton;

        /// <summary>
        /// The count badges are shown only when their count is above zero, and the label text is
        /// written only in that case.
        /// </summary>
        public GameObject remainingSummonCount = null;
        public UILabel remainingSummonCountLabel = null;
        public GameObject remainingRewardCount = null;
        public UILabel remainingRewardCountLabel = null;

        public UILabel premiumSummonPriceLabel = null;
        public UILabel summonTimeLeftLabel = null;
        public UILabel optainedGemCountLabel = null;
        public UIGrid optainedCardGrid = null;
        public UISprite optainedCardBg = null;
        public GameObject vipBonusCardLockMarkGo = null;

        public UIImageButton normalSummonButton = null;
        public GameObject summonEventGo = null;

        public GameObject summonWingEventGo = null;
        public GameObject probabilityEventGo = null;
        public UILabel probabilityEventLabel = null;
        public UILabel probabilityRemainingTimeLabel = null;

        public GameObject discountEventGo = null;
        public UILabel discountEventLabel = null;
        public UILabel discountRemainingTimeLabel = null;
        public UILabel vipLabel;

        public UILabel heroNumberLabel = null;
        public UILabel premiumSummonDesc = null;

        /// <summary>
        /// Each marker is shown only when the matching fixed summon point equals the guarantee
        /// threshold in the config table.
        /// </summary>
        public GameObject[] guarantee5GradeGo = null;
        public GameObject[] guarantee6GradeGo = null;

        /// <summary>
        /// Holds the remaining normal summon count that Update last saw, so Update can detect a
        /// change and reveal grid slots.
        /// </summary>
        private int _prevNormalSummonCount = 0;
        /// <summary>
        /// Cached by Init so Update can count down to this event's endTime; it stays null when no
        /// discount event applies or the cast fails.
        /// </summary>
        private DiscountWingSummon _discountEvent = null;
        /// <summary>
        /// Holds the last remaining time written to the label, so the label text is rebuilt only
        /// when the value changes.
        /// </summary>
        private long _oldDiscountRemainingTime = 0L;
        /// <summary>
        /// Holds the applied discount event info; its rate is formatted into the discount label.
        /// </summary>
        private EventManager.appliedEventInfo _discountEventInfo;
        private ProbabilitySummonWing _probabilityEvent = null;
        private long _oldProbabilitytRemainingTime = 0L;

        /// <summary>
        /// Set to false once a summon request is accepted, and back to true by WingSummonCallback
        /// or CancelPremiumSummon; the premium click handler returns early while it is false.
        /// </summary>
        private bool _isSummonAllowed = true;

        public override void Init(object windowInitArg)
        {
            base.Init(windowInitArg);

            helpButton.SetActive(false);
            HeroData heroData;

            heroData = Main.instance.myPlayerDataManager.playerData.heroData;

            // Each time the window is initialised, the premium summon count on the shared hero
            // data is reset to zero.
            heroData.premiumSummonCount = 0;
            long remainTimeToChargeNormalHeroSummonCount;

            remainTimeToChargeNormalHeroSummonCount = heroData.GetRemainingTimeToNextNormalSummonCountCharge();
            // This string supplies the first countdown text at the summonTimeLeftLabel assignment
            // below; Update then rewrites it every frame while the count is below its cap.
            string sRemainingTime = JWWW.instance.serverTimestamp.GetRemainingTimeToString(remainTimeToChargeNormalHeroSummonCount);

            // The cached events and banners are cleared first, so nothing from an earlier Init
            // stays visible if no event applies now.
            _discountEvent = null;
            _probabilityEvent = null;
            summonWingEventGo.SetActive(false);
            discountEventGo.SetActive(false);
            probabilityEventGo.SetActive(false);
            _discountEventInfo = EventManager.instance.GetAppliedEvent(BaseEvent.EventType.DISCOUNT_WINGSUMMONPRICE);
            // A null eventId means no discount wing summon event is applied, so both banners stay
            // hidden.
            if (_discountEventInfo.eventId != null)
            {
                _discountEvent = EventManager.instance.heroEvent[_discountEventInfo.eventId] as DiscountWingSummon;
                summonWingEventGo.SetActive(true);
                discountEventGo.SetActive(true);
                discountEventLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.DiscountEvent_Discount), _discountEventInfo.rate);
            }
            // A probability event counts only while the current server time lies strictly between
            // its start and end; if several match, the last one enumerated becomes
            // _probabilityEvent.
            foreach (var item in EventManager.instance.heroEvent)
            {
                if(item.Value.startTime < JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() && item.Value.endTime > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() && item.Value.eventType == BaseEvent.EventType.PROBABILITY_WINGSUMMON)
                {
                    _probabilityEvent = item.Value as ProbabilitySummonWing;
                    summonWingEventGo.SetActive(true);
                    probabilityEventGo.SetActive(true);
                    probabilityEventLabel.text = LocalizationTable.instance.GetString(LocalizationType.Equip_Lv3) + ' ' + LocalizationTable.instance.GetString(LocalizationType.Item_Wing) + ' ' + LocalizationTable.instance.GetString(LocalizationType.SummonEvent_Probability);
                }
            }

            summonEventGo.SetActive(false);
            // The summon event marker is shown when any hero summon discount or probability event
            // is currently running.
            foreach (var item in EventManager.instance.heroEvent)
            {
                if(item.Value.eventType == BaseEvent.EventType.DISCOUNT_HEROSUMMON || item.Value.eventType == BaseEvent.EventType.PROBABILITY_SUMMON)
                {
                    if (item.Value.startTime < JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() && item.Value.endTime > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
                    {
                        summonEventGo.SetActive(true);
                    }
                }
            }
            _prevNormalSummonCount = heroData.remainingSummonCount;

            // activeSelf reflects the SetActive call just made, so the label is written only when
            // the badge is visible.
            remainingSummonCount.SetActive(_prevNormalSummonCount > 0);
            if (remainingSummonCount.activeSelf)
            {
                remainingSummonCountLabel.text = _prevNormalSummonCount.ToString();
            }
            remainingRewardCount.SetActive(heroData.heroCollectionRewardCount > 0);
            if (remainingRewardCount.activeSelf)
            {
                remainingRewardCountLabel.text = heroData.heroCollectionRewardCount.ToString();
            }

            PlayerData playerData = Main.instance.myPlayerDataManager.playerData;

            // The VIP label needs all three conditions: the VIP effect is on, a reward table
            // exists for the grade, and that table grants a premium wing summon bonus above zero.
            VipRewardTable vipRewardTable = VipTable.instance.GetVipRewardTable(playerData.vipData.grade);
            if (playerData.vipData.isVipEffectOn && vipRewardTable != null && vipRewardTable.premiumWingSummonCountBonus > 0)
            {
                vipLabel.gameObject.SetActive(true);
            }
            else
            {
                vipLabel.gameObject.SetActive(false);
            }
            normalSummonButton.isEnabled = true;

            summonTimeLeftLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.HeroSummonWindow_TimeLeft), sRemainingTime);

            // Turns on the first remainingSummonCount children of the grid; the grid must have at
            // least that many children or GetChild throws.
            for (int i = 0; i < heroData.remainingSummonCount; i++)
            {
                optainedCardGrid.transform.GetChild(i).gameObject.SetActive(true);
            }

            if (playerData.vipData.normalHeroSummonCardBonus > 0)
            {
                optainedCardBg.gameObject.SetActive(true);
            }
            else
            {
                optainedCardBg.gameObject.SetActive(false);
            }

            int vipGrade = Main.instance.myPlayerDataManager.playerData.vipData.grade;
            // The lock mark shows for VIP grades below 3, so grade 2 shows it and grade 3 hides
            // it.
            vipBonusCardLockMarkGo.SetActive(vipGrade < 3);

            _isSummonAllowed = true;
            //Term_GrowthHero Expired Check
            bool isTempHeroList = heroData.isTermGrowthHeroList();
            if (isTempHeroList == false) { heroData.CheckExpiredTermHero(); }

            // The default description can be replaced by the 5-star guarantee text and then by the
            // 6-star text; when both thresholds are met, the 6-star text wins because it is
            // written last.
            premiumSummonDesc.text = LocalizationTable.instance.GetString(LocalizationType.HeroSummon_Once);

            for (int i = 0; i < guarantee5GradeGo.Length; i++)
            {
                guarantee5GradeGo[i].SetActive(heroData.grade_5_fixed_summon_point == ConfigDataTable.instance.summonGuarantee_5star);
            }
            if (heroData.grade_5_fixed_summon_point == ConfigDataTable.instance.summonGuarantee_5star)
            {
                premiumSummonDesc.text = LocalizationTable.instance.GetString(LocalizationType.HeroSummonWindow_SummonGuarantee_5star);
            }
            for (int i = 0; i < guarantee6GradeGo.Length; i++)
            {
                guarantee6GradeGo[i].SetActive(heroData.grade_6_fixed_summon_point == ConfigDataTable.instance.summonGuarantee_6star);
            }
            if (heroData.grade_6_fixed_summon_point == ConfigDataTable.instance.summonGuarantee_6star)
            {
                premiumSummonDesc.text = LocalizationTable.instance.GetString(LocalizationType.HeroSummonWindow_SummonGuarantee_6star);
            }
          // Runs last, so the inventory count, price colour and gem balance reflect the data as it
          // stands after setup.
          RefreshEquipCount();
        }

        public override void Close()
        {
            base.Close();

            // Close turns off the first three grid children that Init and Update may have turned
            // on.
            for (int i = 0; i < 3; i++)
            {
                optainedCardGrid.transform.GetChild(i).gameObject.SetActive(false);
            }

        }

#pragma warning disable 612
        [Beebyte.Obfuscator.SkipRename]
        private void OnClickPremiumHeroSummonButton()
        {
            // Ignores clicks while a summon request is waiting for WingSummonCallback.
            if (!_isSummonAllowed)
            {
                return;
            }

            // Refreshes the price and balance labels before the gem check below, so the window
            // matches the values being compared.
            RefreshEquipCount();
            PlayerData playerData;

            playerData = Main.instance.myPlayerDataManager.playerData;

            // A summon needs at least one free inventory space.
            if (playerData.inventoryData.availableSpace > 0)
            {
                int gemCost;

                gemCost = HeroWing.GetSummonCost();

                // For example, a cost of 300 against a balance of 299 falls to the else branch,
                // which shows a message and the need-gem popup instead of the confirmation.
                if (playerData.basicData.gem >= gemCost)
                {
                    string confirmMessageText = string.Empty;
                    int vipGrade = playerData.vipData.grade;
                    confirmMessageText = LocalizationTable.instance.GetString(LocalizationType.SummonWing_Ask);
                    TwoButtonPopup.InitArguments confirmPopupInitArg;

                    confirmPopupInitArg = new TwoButtonPopup.InitArguments();
                    confirmPopupInitArg.titleText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationType.SummonWing_Title);
                    confirmPopupInitArg.descText = confirmMessageText;
                    confirmPopupInitArg.resourceType = BasePopup.ResourceType.NONE;

                    confirmPopupInitArg.firstButtonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Popup_Confirm);
                    // The confirm button goes to ProceedPremiumSummon, which does not read the
                    // true argument; the cancel button goes to CancelPremiumSummon.
                    confirmPopupInitArg.firstButtonClickHandler = ProceedPremiumSummon;
                    confirmPopupInitArg.firstButtonArg = true;
                    confirmPopupInitArg.secondButtonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Popup_Cancel);
                    confirmPopupInitArg.secondButtonClickHandler = CancelPremiumSummon;
                    confirmPopupInitArg.secondButtonArg = null;

                    PopupManager.instance.Enqueue<TwoButtonPopup>(confirmPopupInitArg, BasePopup.PopupType.NORMAL);
                }
                else
                {
                    NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationType.Popup_NeedGem), 5f);
                    PopupHelper.instance.NeedGemPopup();

                }
            }
            else
            {
                // When the slot count has already reached the equipment limit, only a warning is
                // shown; otherwise a popup offers one more slot, with this handler passed as its
                // callback.
                if (playerData.inventoryData.inventorySlotCount >= ConfigDataTable.instance.equipmentLimitMaxCount)
                {
                    NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SummonWing_PurchaseWingSlotWarning), 5f);
                }
                else
                {
                    _isSummonAllowed = true;
                    NguiController.instance.ShowNotEnoughInvenSlotPopup(1, OnClickPremiumHeroSummonButton);
                }
            }
        }

        [Beebyte.Obfuscator.SkipRename]
        private void OnClickCloseButton()
        {
            // Closing pops every window on the stack, not only this one.
            WindowManager.instance.PopAllWindow();
        }

        [Beebyte.Obfuscator.SkipRename]
        private void OnClickMyHeroTabButton()
        {
            // Tab buttons pop this window before pushing the target window, so switching tabs
            // replaces the window instead of stacking it.
            WindowManager.instance.PopWindow();
            WindowManager.instance.PushWindow<MyHeroWindow>();
        }

        [Beebyte.Obfuscator.SkipRename]
        private void OnClickWingTabButton()
        {
            // The wing tab is the current window, so the click only refreshes its panel.
            gameObject.GetComponent<UIPanel>().Refresh();
        }

        [Beebyte.Obfuscator.SkipRename]
        private void OnClickSummonTabButton()
        {
            WindowManager.instance.PopWindow();
            WindowManager.instance.PushWindow<HeroSummonWindow>();
        }

        [Beebyte.Obfuscator.SkipRename]
        private void OnClickCollectionTabButton()
        {
            WindowManager.instance.PopWindow();
            WindowManager.instance.PushWindow<HeroCollectionWindow>();
        }

        [Beebyte.Obfuscator.SkipRename]
        private void OnClickEquipSlotButton()
        {
            // Offers to buy one slot and passes RefreshEquipCount as the callback, so the
            // inventory count label can be updated.
            NguiController.instance.ShowPurchaseInventorySlotPopup(1, RefreshEquipCount);
        }

        [Beebyte.Obfuscator.SkipRename]
        private void OnClickVipBonusCardLockMark()
        {
            SystemOneButtonPopup.InitArguments initArgs = new SystemOneButtonPopup.InitArguments();
            initArgs.resourceType = BasePopup.ResourceType.NONE;

            initArgs.titleText = LocalizationTable.instance.GetString(LocalizationType.VipInfo_HeroSummon_LockCard_Box_Title);
            initArgs.descText = LocalizationTable.instance.GetString(LocalizationType.VipInfo_HeroSummon_LockCard_Box_Desc);

            initArgs.resourceType = BasePopup.ResourceType.NONE;
            initArgs.buttonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Confirm);
            // The popup's only button removes it from the popup queue.
            initArgs.buttonClickHandler = (arg) =>
            {
                PopupManager.instance.Dequeue();
            };

            PopupManager.instance.Enqueue<SystemOneButtonPopup>(initArgs, BasePopup.PopupType.SYSTEM);
        }

        private void WingSummonCallback(Player.Inventory.InventoryItem summonedInventoryItem)
        {
            // The flag is restored before the null check, so a summon that returns no item still
            // unblocks the summon button.
            _isSummonAllowed = true;
            if (null == summonedInventoryItem)
            {
                return;
            }
         RefreshEquipCount();
         // The product table supplies the id shown in the result popup, and the inventory item
         // supplies the equipment object and uid.
         HeroEquipmentProductTable heroEquipmentProductTable = HeroTable.instance.GetEquipmentProductTable(summonedInventoryItem.productTableId);

            HeroWingSummonResultPopup.InitArguments initArgs = new HeroWingSummonResultPopup.InitArguments();
            initArgs.heroEquipmentObject = summonedInventoryItem.heroEquipmentObject;
            initArgs.heroId = heroEquipmentProductTable.id;
            initArgs.itemId = summonedInventoryItem.uid;
            initArgs.isVoucher = true;
            PopupManager.instance.Enqueue<HeroWingSummonResultPopup>(initArgs, BasePopup.PopupType.NORMAL);
        }

        private void CancelPremiumSummon(object arg)
        {
            _isSummonAllowed = true;
            PopupManager.instance.Dequeue();
        }

        private void ProceedPremiumSummon(object arg)
        {
            // The confirmation popup is removed first, whether or not the request below is
            // accepted.
            PopupManager.instance.Dequeue();

            // When RequestSummon returns false, the flag is left as it was and no callback is
            // awaited; otherwise the flag is cleared so further clicks are ignored.
            if (!HeroWing.RequestSummon(WingSummonCallback))
            {
                return;
            }
            _isSummonAllowed = false;

        }

        protected override void Update()
        {
            base.Update();

            int remainingSummonCount;

            remainingSummonCount = Main.instance.myPlayerDataManager.playerData.heroData.remainingSummonCount;

            // The countdown is shown while the count is below the cap of summonMaxCount plus the
            // VIP card bonus; with a max of 3 and a bonus of 1, it shows while the count is 3 or
            // less.
            if (remainingSummonCount < ConfigDataTable.instance.summonMaxCount + Main.instance.myPlayerDataManager.playerData.vipData.normalHeroSummonCardBonus)
            {
                HeroData heroData;
                long remainTimeToChargeNormalHeroSummonCount;
                string sRemainingTime;

                heroData = Main.instance.myPlayerDataManager.playerData.heroData;
                remainTimeToChargeNormalHeroSummonCount = heroData.GetRemainingTimeToNextNormalSummonCountCharge();
                sRemainingTime = JWWW.instance.serverTimestamp.GetRemainingTimeToString(remainTimeToChargeNormalHeroSummonCount);

                summonTimeLeftLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.HeroSummonWindow_TimeLeft), sRemainingTime);
                summonTimeLeftLabel.enabled = true;
            }
            else
            {
                summonTimeLeftLabel.enabled = false;
            }

            // Grid slots are touched only when the count differs from the last frame, which avoids
            // SetActive calls on every frame.
            if (_prevNormalSummonCount != remainingSummonCount)
            {
                _prevNormalSummonCount = remainingSummonCount;

                for (int i = 0; i < remainingSummonCount; i++)
                {
                    optainedCardGrid.transform.GetChild(i).gameObject.SetActive(true);
                }
            }
            // Runs only while the banner is visible; when the remaining time reaches zero, the
            // banner is hidden, which also stops this check on later frames.
            if(_probabilityEvent != null && probabilityEventGo.activeSelf)
            {
                long remainingTime = JWWW.instance.serverTimestamp.GetRemainingTime(_probabilityEvent.endTime);
                if (remainingTime > 0L)
                {
                    // The label is formatted only when the remaining value changes, not on every
                    // frame.
                    if (_oldProbabilitytRemainingTime != remainingTime)
                    {
                        _oldProbabilitytRemainingTime = remainingTime;
                        probabilityRemainingTimeLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.Event_Remain), JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(_oldProbabilitytRemainingTime));
                    }
                }
                else
                {
                    probabilityEventGo.SetActive(false);
                }
            }
            // This mirrors the probability countdown for the discount banner, driven by the cached
            // discount event's endTime.
            if (_discountEvent != null && discountEventGo.activeSelf)
            {
                long remainingTime = JWWW.instance.serverTimestamp.GetRemainingTime(_discountEvent.endTime);
                if (remainingTime > 0L)
                {
                    if (_oldDiscountRemainingTime != remainingTime)
                    {
                        _oldDiscountRemainingTime = remainingTime;
                        discountRemainingTimeLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.Event_Remain), JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(_oldDiscountRemainingTime));
                    }
                }
                else
                {
                    discountEventGo.SetActive(false);
                }
            }

        }

        /// <summary>
        /// Updates the equipment-to-slot count label, the premium price and the gem balance; Init,
        /// the premium click handler, WingSummonCallback and the slot purchase callback call it.
        /// </summary>
        public void RefreshEquipCount()
        {
            Player.Inventory.InventoryData inventoryData;
            inventoryData = Main.instance.myPlayerDataManager.playerData.inventoryData;

            heroNumberLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.EquipmentManageWindow_InventoryCount),
                 Main.instance.myPlayerDataManager.playerData.inventoryData.equipments.Count,
                 inventoryData.inventorySlotCount);

            PlayerData playerData;

            playerData = Main.instance.myPlayerDataManager.playerData;
            int costGem = HeroWing.GetSummonCost();
            // The price appears plain when affordable; otherwise it is wrapped in NGUI colour
            // markup so it renders in red.
            if (playerData.basicData.gem >= costGem)
            {
                premiumSummonPriceLabel.text = costGem.ToString();
            }
            else
            {
                premiumSummonPriceLabel.text = string.Format("[FF0000]{0}[-]", costGem);
            }

            // The format "#,0" adds group separators, so 12345 becomes "12,345" under a culture
            // that uses commas.
            optainedGemCountLabel.text = Main.instance.myPlayerDataManager.playerData.basicData.gem.ToString("#,0");
        }
    }
}
