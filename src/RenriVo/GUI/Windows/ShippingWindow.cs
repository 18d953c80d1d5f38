/*
 * Drives the window that shows a trojan horse building, passed in as the Init argument, and moves
 * troops between the army ships and it. Init caches the building, sets the state panels, fills
 * both troop button grids, puts the two scroll panels back where they were first seen and looks up
 * the instant-complete discount event. Update then polls the building each frame while it is
 * upgrading or rebuilding, refreshing timers, progress bars and gem prices. Troop buttons move one
 * unit at a time through the player's troop data. The rebuild and finish-now handlers check nectar
 * or gems, send a building action log request and refresh the state panels.
 */
using Beebyte.Obfuscator;
using RenriVo.Controller;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.BaseSystem.Ship;
using RenriVo.GUI.Popup;
using RenriVo.Manager;
using Player;
using Player.Bg;
using Player.Boosting;
using Player.Troop;
using UnityEngine;
using System.Linq;
using Player.Bg.Interface;

namespace RenriVo.GUI.Windows
{
    /// <summary>
    /// 함선 관리창.
    /// </summary>
    public class ShippingWindow : BaseWindow
    {
        #region Game Objects
	
        /// <summary>
        /// Status panels for the trojan horse; SetShippingState turns them on and off so that at
        /// most one of ready, upgrading/rebuilding, need-rebuild or need-repair is meant to show.
        /// </summary>
        public GameObject trojanIsBeingUpgraded;
        public GameObject trojanIsReady;
        public GameObject trojanIsRebuilding;
        public GameObject trojanNeedRebuild;
        public GameObject trojanNeedRepair;

        /// <summary>
        /// Shows the rebuild nectar price; Init colours it red when the price exceeds the player's
        /// current nectar total.
        /// </summary>
        public UILabel trojanRebuildPriceLabelUi;

        public UILabel rebuildFinishNowLabelUi;
        public UILabel upgradeFinishNowLabelUi;

        public UISlider rebuildProgressBarUi;
        public UILabel rebuildRemainedTimeLabelUi;
        public UISlider upgradeProgressBarUi;
        public UILabel upgradeRemainedTimeLabelUi;

        /// <summary>
        /// Indexed by the integer value of TroopType, so slot order must match the enum order.
        /// </summary>
        public ShipButton[] shipButtons;
        public UIGrid shipGrid;

        /// <summary>
        /// Same TroopType indexing as shipButtons, but for troops already loaded on the trojan
        /// horse.
        /// </summary>
        public ShipButton[] trojanButtons;
        public UIGrid trojanGrid;

        public UILabel troopOnShipscount;
        public UISlider totalTroopBar;
        public UISlider trojanTroopBar;
        public Transform troopConnect;
        public Transform trojanConnect;

        public UILabel trojanTroopLabel;
        public UILabel totalTroopLabel;

        /// <summary>
        /// Ship icons shown one per owned army ship of level 1 or more; ArmyShipTroopUpdate hides
        /// the remaining slots up to index 2.
        /// </summary>
        public GameObject[] shipSprites;

        /// <summary>
        /// Panel position and first two clip-range components captured on the first Init, so every
        /// later Init can scroll the panels back to their start.
        /// </summary>
        private Vector3 _orgShipPanelPos = Vector3.zero;
        private Vector2 _orgShipClipSize = Vector2.zero;
        private Vector3 _orgTrojanPanelPos = Vector3.zero;
        private Vector2 _orgTrojanClipSize = Vector2.zero;

        private BgTrojanHorse _bgTrojanHorse;
        private UIPanel _shipPanel;
        private UIPanel _trojanPanel;

        /// <summary>
        /// Discount event for instantly completing a trojan horse; its rate reduces the upgrade
        /// finish-now price and its id and boosting type go with the upgrade request.
        /// </summary>
        EventManager.appliedEventInfo _eventInfo;
		
        #endregion
		
        #region Properties

        public PlayerData myPlayerData
        {
            get { return Main.instance.myPlayerDataManager.playerData; }
        }
		
        #endregion
	
        #region Public
	
        public override void Init(object windowInitArg)
        {
            // The state panels and troop updates below all read _bgTrojanHorse, so it is assigned
            // before any of them run.
            base.Init(windowInitArg);

            _bgTrojanHorse = windowInitArg as BgTrojanHorse;

            SetShippingState();
            TrojanTroopUpdate();
            ArmyShipTroopUpdate();

            // 원래 위치 기억
            if (_shipPanel == null)
            {
                // The panel is found only on the first Init, when _shipPanel is still null; later
                // Inits reuse the cached originals and only reset.
                _shipPanel = shipGrid.transform.parent.GetComponent<UIPanel>();
                _orgShipPanelPos = _shipPanel.transform.localPosition;
                _orgShipClipSize = new Vector2(_shipPanel.clipRange.x, _shipPanel.clipRange.y);
            }

            // 리셋
            _shipPanel.transform.localPosition = _orgShipPanelPos;
            // Only the first two clip components are restored; the last two are kept as they are.
            _shipPanel.clipRange = new Vector4(_orgShipClipSize.x, _orgShipClipSize.y, _shipPanel.clipRange.z, _shipPanel.clipRange.w);

            // 원래 위치 기억
            if (_trojanPanel == null)
            {
                _trojanPanel = trojanGrid.transform.parent.GetComponent<UIPanel>();
                _orgTrojanPanelPos = _trojanPanel.transform.localPosition;
                _orgTrojanClipSize = new Vector2(_trojanPanel.clipRange.x, _trojanPanel.clipRange.y);
            }

            // 리셋
            _trojanPanel.transform.localPosition = _orgTrojanPanelPos;
            _trojanPanel.clipRange = new Vector4(_orgTrojanClipSize.x, _orgTrojanClipSize.y, _trojanPanel.clipRange.z, _trojanPanel.clipRange.w);

            if (trojanRebuildPriceLabelUi != null)
            {
                // The price comes from the troop product table that the building reports for a
                // rebuild; when that table is null the label keeps its previous text.
                var iBgRebuildable = (IBgRebuildable)_bgTrojanHorse;
                var troopProductTable = iBgRebuildable.GetTroopProductTableForRebuild();

                if (troopProductTable != null)
                {
                    trojanRebuildPriceLabelUi.text = troopProductTable.trainNectar.ToString();
                    trojanRebuildPriceLabelUi.color = troopProductTable.trainNectar > Main.instance.myPlayerDataManager.playerData.bgData.totalNectar ? Color.red : Color.white;
                }
            }

            // Fetched on every Init so the upgrade price in Update and OnClickUpgradeFinish uses
            // the event that applies when the window opens.
            _eventInfo = EventManager.instance.GetAppliedEvent(RenriVo.Base.Event.BaseEvent.EventType.DISCOUNT_BGINSTANTCOMPLETE, false, BgType.TROJANHORSE.ToString());
        }

        /// <summary>
        /// Adds nothing beyond the base window's close.
        /// </summary>
        public override void Close()
        {
            base.Close();
        }

        protected override void Update()
        {
            // Once the building is ready or waiting for a rebuild, polling stops; those states
            // only change through Init or the click handlers. A need-repair state still falls
            // through to SetShippingState every frame.
            if (trojanIsReady.activeSelf || trojanNeedRebuild.activeSelf)
            {
                return;
            }

            if (_bgTrojanHorse.isBeingUpgraded)
            {
                UpdateRemainedUpgradeTime();
            }
            else if (_bgTrojanHorse.isRebuilding)
            {
                UpdateRemainedRebuildTime();
            }
            else
            {
                SetShippingState();
            }
        }
		
        #endregion

        #region Private

        /// <summary>
        /// Repair comes first: if the building is not repaired, every other panel is hidden.
        /// Otherwise an active upgrade or rebuild shows its own panel, and when neither is running
        /// the isRebuilt flag picks need-rebuild or ready.
        /// </summary>
        private void SetShippingState()
        {
            trojanNeedRepair.SetActive(!(_bgTrojanHorse.isRepaired));

            if (!trojanNeedRepair.activeSelf)
            {
                if (_bgTrojanHorse.isBeingUpgraded || _bgTrojanHorse.isRebuilding)
                {
                    trojanIsReady.SetActive(false);
                    trojanIsBeingUpgraded.SetActive(_bgTrojanHorse.isBeingUpgraded);
                    trojanIsRebuilding.SetActive(_bgTrojanHorse.isRebuilding);
                    trojanNeedRebuild.SetActive(false);
                }
                else
                {
                    trojanIsBeingUpgraded.SetActive(_bgTrojanHorse.isBeingUpgraded);
                    trojanIsRebuilding.SetActive(_bgTrojanHorse.isRebuilding);

                    if (!_bgTrojanHorse.isRebuilt)
                    {
                        trojanNeedRebuild.SetActive(true);
                        trojanIsReady.SetActive(false);
                    }
                    else
                    {
                        trojanNeedRebuild.SetActive(false);
                        trojanIsReady.SetActive(true);
                    }
                }
            }
            else
            {
                trojanIsReady.SetActive(false);
                trojanIsBeingUpgraded.SetActive(false);
                trojanIsRebuilding.SetActive(false);
                trojanNeedRebuild.SetActive(false);
            }
        }

        /// <summary>
        /// Each value is written only when it differs from what is shown, so the label and slider
        /// are not reassigned every frame. The finish-now price is the remaining build time
        /// converted to gems, with no discount applied.
        /// </summary>
        private void UpdateRemainedRebuildTime()
        {
            // remained uilabel
            if (rebuildRemainedTimeLabelUi.text != _bgTrojanHorse.remainingRebuildTimeString)
            {
                rebuildRemainedTimeLabelUi.text = _bgTrojanHorse.remainingRebuildTimeString;
            }

            // progressbar
            if (rebuildProgressBarUi.sliderValue != _bgTrojanHorse.progressRebuild)
            {
                rebuildProgressBarUi.sliderValue = _bgTrojanHorse.progressRebuild;
            }

            // finish now uilabel
            var gem =
                Main.instance.myPlayerDataManager.playerData.basicData.CalculateGemByTime(
                    ((IBgRebuildable)_bgTrojanHorse).remainingBuildTime).ToString();

            if (rebuildFinishNowLabelUi.text != gem)
            {
                rebuildFinishNowLabelUi.text = gem;
            }
        }

        /// <summary>
        /// Same as the rebuild refresh, except the gem price is passed through the discount event's
        /// rate before it is shown.
        /// </summary>
        private void UpdateRemainedUpgradeTime()
        {
            // remained uilabel
            if (upgradeRemainedTimeLabelUi.text != _bgTrojanHorse.remainingUpgradeTimeString)
            {
                upgradeRemainedTimeLabelUi.text = _bgTrojanHorse.remainingUpgradeTimeString;
            }

            // prgoressbar
            if (upgradeProgressBarUi.sliderValue != _bgTrojanHorse.progressUpgrade)
            {
                upgradeProgressBarUi.sliderValue = _bgTrojanHorse.progressUpgrade;
            }

            // finish now uilabel
            int price = Main.instance.myPlayerDataManager.playerData.basicData.CalculateGemByTime(((IBgUpgradable)_bgTrojanHorse).remainingUpgradeTime);
            price = EventManager.instance.CalcDiscountedValue(price, _eventInfo.rate);

            if (upgradeFinishNowLabelUi.text != price.ToString())
            {
                upgradeFinishNowLabelUi.text = price.ToString();
            }
        }

        /// <summary>
        /// Both bars are fractions of total troop capacity; for example 120 housed and 40 on the
        /// trojan horse out of 200 give 0.6 and 0.2.
        /// </summary>
        private void UpdateProgressBar()
        {
            float totalTroopPercent = (float)myPlayerData.troopData.totalTroopObjectHousingSpace / (float)myPlayerData.bgData.totalTroopCapacity;
            float trojanTroopPercent = (float)myPlayerData.troopData.trojanHorseHousingSpace / (float)myPlayerData.bgData.totalTroopCapacity;

            // 상단 출격 가능 병력 바 교체
            totalTroopBar.sliderValue = totalTroopPercent;
            trojanTroopBar.sliderValue = trojanTroopPercent;

            // 트로이 유닛 이동
            float totalBarLength = totalTroopBar.foreground.transform.localScale.x;
            float trojanBarLength = trojanTroopBar.foreground.transform.localScale.x;

            // A non-empty trojan bar is treated as at least 46 units long; an empty one stays 0 so
            // the connectors line up with the total bar alone.
            if (trojanBarLength != 0)
            {
                trojanBarLength = Mathf.Max(trojanBarLength, 46f);
            }

            // The trojan bar starts at the end of the total bar, but never closer than 46 to the
            // origin.
            trojanTroopBar.transform.localPosition = Vector3.right * Mathf.Max(totalBarLength, 46f);

            // 다리 위치 수정
            troopConnect.localPosition = new Vector3(Mathf.Clamp((totalBarLength - trojanBarLength) * 0.5f, 25f, 315f), troopConnect.localPosition.y, troopConnect.localPosition.z);
            // The trojan connector is hidden whenever no housing space is used on the trojan
            // horse.
            trojanConnect.gameObject.SetActive(myPlayerData.troopData.trojanHorseHousingSpace == 0 ? false : true);
            trojanConnect.localPosition = new Vector3(Mathf.Clamp(totalBarLength - Mathf.Max(trojanBarLength * 0.5f, 23f), 25f, 315f), trojanConnect.localPosition.y, trojanConnect.localPosition.z);
        }

        /// <summary>
        /// Refreshes the army-ship side: one button per troop type that has undeployed units, with
        /// every other button reset to zero count and level, then the grid, the total label, the
        /// bars and the ship icons.
        /// </summary>
        public void ArmyShipTroopUpdate()
        {
            var usedTypes = new bool[shipButtons.Length];

            // 데이터가 있는 타입
            foreach (var pair in myPlayerData.troopData.undeployedTroopTypeCounts)
            {
                // Troop types whose value is past the end of shipButtons are skipped, so data for
                // them never reaches a button.
                if ((int)pair.Key < shipButtons.Length)
                {
                    shipButtons[(int)pair.Key].Init(pair.Value, myPlayerData.troopData.troopLevels[pair.Key]);
                    // Each data-bearing button is given MoveArmyShipToTrojanHorse as its click
                    // action, so tapping it loads one unit of that type.
                    shipButtons[(int)pair.Key].Init(MoveArmyShipToTrojanHorse);
                    usedTypes[(int)pair.Key] = true;
                }
            }

            // 나머지 버튼 잠그기
            for (var i = 0; i < usedTypes.Length; i++)
            {
                if (!usedTypes[i])
                {
                    // Buttons without data are reset to zero so stale counts from an earlier Init
                    // do not remain.
                    shipButtons[i].Init(0, 0);
                }
            }

            // 그리드 재정렬
            shipGrid.repositionNow = true;

            // 표기
            totalTroopLabel.text = myPlayerData.troopData.totalTroopObjectHousingSpace + " / " + myPlayerData.bgData.totalTroopCapacity;
            UpdateProgressBar();

            // Only army ships whose product table level is at least 1 count toward the icons.
            int shipNum = Main.instance.myPlayerDataManager.playerData.bgData.GetBgObjectsByBgType(BgType.ARMYSHIP).Where(ships => ships.bgProductTable.level >= 1).Count();

            int load = 0;
            for (load = 0; load < shipNum; load++)
            {
                shipSprites[load].SetActive(true);
            }

            // Continues from where the first loop stopped and hides the rest of the slots through
            // index 2; when three or more ships are shown this loop does nothing.
            for (; load <= 2; load++)
            {
                shipSprites[load].SetActive(false);
            }
        }

        /// <summary>
        /// 주둔함에 타입의 유닛 하나를 태운다.
        /// 타입이 안태워지면 false를 반환한다.
        /// </summary>
        public bool MoveArmyShipToTrojanHorse(TroopType troopType)
        {
            // Used as the click action of the army-ship buttons; the move and its success check
            // happen in the player's troop data.
            return Main.instance.myPlayerDataManager.playerData.troopData.MoveArmyShipToTrojanHorse(troopType);
        }

        /// <summary>
        /// 함선 유닛 하나를 내린다.
        /// 타입이 안내려지면 false를 반환한다.
        /// </summary>
        public bool MoveTrojanHorseToArmyShip(TroopType troopType)
        {
            // Used as the click action of the trojan horse buttons, moving one unit back to the
            // army ships.
            return Main.instance.myPlayerDataManager.playerData.troopData.MoveTrojanHorseToArmyShip(troopType);
        }

        /// <summary>
        /// Mirrors ArmyShipTroopUpdate for the troops already on the trojan horse, then writes the
        /// localized label with used housing space over the building's troop capacity.
        /// </summary>
        public void TrojanTroopUpdate()
        {
            var usedTypes = new bool[trojanButtons.Length];

            foreach (var pair in myPlayerData.troopData.undeployedTroopTypeCountsInTrojanHorse)
            {
                // Unlike the army-ship side, there is no bounds check here: the TroopType value is
                // used directly as the button index.
                trojanButtons[(int)pair.Key].Init(pair.Value, myPlayerData.troopData.troopLevels[pair.Key]);
                trojanButtons[(int)pair.Key].Init(MoveTrojanHorseToArmyShip);
                usedTypes[(int)pair.Key] = true;
            }

            for (var i = 0; i < usedTypes.Length; i++)
            {
                if (!usedTypes[i])
                {
                    trojanButtons[i].Init(0, 0);
                }
            }

            trojanGrid.repositionNow = true;

            // The bars are redrawn here as well because loading or unloading changes the trojan
            // share of capacity.
            UpdateProgressBar();
            trojanTroopLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ShipWindow_TroopInHorse), myPlayerData.troopData.trojanHorseHousingSpace, _bgTrojanHorse.troopCapacity);
        }
        #endregion

        #region Event Handler

        /// <summary>
        /// 트로이 전함의 재건을 시작한다.
        /// </summary>
        [SkipRename]
        public void OnClickRebuild()
        {
            // The rebuild cost is the nectar training price from the building's rebuild troop
            // table.
            var iBgRebuildable= (IBgRebuildable)_bgTrojanHorse;
            var troopProductTable = iBgRebuildable.GetTroopProductTableForRebuild();

            // 총 저장 가능한 넥타 보다 많으면 리턴한다.
            if (troopProductTable.trainNectar > Main.instance.myPlayerDataManager.playerData.bgData.totalNectarCapacity)
            {
                NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_NotEnoughNectar), 5f);
                return;
            }

            // When the player can store the price but lacks it, the popup asks for the shortfall
            // against the player's nectar total and passes OnClickRebuild back in, so this check
            // runs again after resources are obtained.
            if (troopProductTable.trainNectar > _bgTrojanHorse.bgData.totalNectar)
            {
                PopupHelper.instance.NeedResourcePopup(
                    troopProductTable.trainNectar - Main.instance.myPlayerDataManager.playerData.bgData.totalNectar,
                    NguiController.CostType.NECTAR,
                    OnClickRebuild);
            }
            else
            {
                NetworkManager.instance.RequestBuildingActionLog(
                    _bgTrojanHorse,
                    ActionLogType.BUILDING_REBUILD,
                    eventId: null,
                    eventIdList: null,
                    boostingCouponType: BoostingCouponType.NONE);

                // The state is refreshed at once so the rebuilding panel replaces the need-rebuild
                // panel.
                SetShippingState();
            }
        }

        /// <summary>
        ///  트로이 전함을 완성시킨다.
        /// </summary>
        [SkipRename]
        public void OnClickRebuildFinish()
        {
            // The price is staged in tempGem before UseGem is called in RebuildFinishNow, which
            // takes no amount argument.
            int price = Main.instance.myPlayerDataManager.playerData.basicData.CalculateGemByTime(
                    ((IBgRebuildable)_bgTrojanHorse).remainingBuildTime);
            Main.instance.myPlayerDataManager.playerData.basicData.tempGem = price;
            
            // Before the tutorial is complete the confirmation popup is skipped and the rebuild
            // finishes at once.
            if (Main.instance.myPlayerDataManager.isTutorialComplete)
            {
                TwoButtonPopup.InitArguments popupInitArgs = new TwoButtonPopup.InitArguments();

                popupInitArgs.titleText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.FinishPopup_Title);
                popupInitArgs.descText = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.FinishPopup_Desc), LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.BuildHud_BgMenuRebuild), _bgTrojanHorse.bgProductTable.name, price.ToString());
                popupInitArgs.resourceType = BasePopup.ResourceType.GEM;
                popupInitArgs.firstButtonText = price.ToString();
                popupInitArgs.firstButtonClickHandler = RebuildFinishNow;
                popupInitArgs.secondButtonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Popup_Cancel);
                popupInitArgs.secondButtonClickHandler = ClosePopup;

                PopupManager.instance.Enqueue<TwoButtonPopup>(popupInitArgs, BasePopup.PopupType.NORMAL);
            }
            else
            { 
                // Called with null because the argument is not read.
                RebuildFinishNow(null);
            }
        }

        public void RebuildFinishNow(object arg)
        {
            // Dequeues the confirmation popup first; the direct tutorial path also goes through
            // this dequeue.
            PopupManager.instance.Dequeue();

            // 젬이 충분한지 확인한다.
            if (Main.instance.myPlayerDataManager.playerData.basicData.UseGem())
            {
                // Rebuild completion is sent with no event id and no boosting coupon, so no
                // discount is attached.
                NetworkManager.instance.RequestBuildingActionLog(
                    _bgTrojanHorse,
                    ActionLogType.BUILDING_REBUILD_IMMEDIATE,
                    eventId: null,
                    eventIdList: null,
                    boostingCouponType: BoostingCouponType.NONE);

                SetShippingState();
            }
            else
            {
                WindowManager.instance.PushWindow<ShopWindow>(null, true);
                WindowManager.instance.GetWindow<ShopWindow>().OpenGemShop();
            }
        }

        /// <summary>
        /// 트로이 전함의 업그레이드를 즉시 완료한다.
        /// </summary>
        [SkipRename]
        public void OnClickUpgradeFinish()
        {
            // Same flow as the rebuild finish, but the gem price is reduced by the discount
            // event's rate before it is staged and shown.
            int price = Main.instance.myPlayerDataManager.playerData.basicData.CalculateGemByTime(
                 ((IBgUpgradable)_bgTrojanHorse).remainingUpgradeTime);

            price = EventManager.instance.CalcDiscountedValue(price, _eventInfo.rate);

            Main.instance.myPlayerDataManager.playerData.basicData.tempGem = price;
            if (Main.instance.myPlayerDataManager.isTutorialComplete)
            {
                TwoButtonPopup.InitArguments popupInitArgs = new TwoButtonPopup.InitArguments();

                popupInitArgs.titleText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.FinishPopup_Title);
                popupInitArgs.descText = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.FinishPopup_Desc), LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.BuildHud_BgMenuUpgrade), _bgTrojanHorse.bgProductTable.name, price.ToString());
                popupInitArgs.resourceType = BasePopup.ResourceType.GEM;
                popupInitArgs.firstButtonText = price.ToString();
                popupInitArgs.firstButtonClickHandler = UpgradeFinishNow;
                popupInitArgs.secondButtonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Popup_Cancel);
                popupInitArgs.secondButtonClickHandler = ClosePopup;

                PopupManager.instance.Enqueue<TwoButtonPopup>(popupInitArgs, BasePopup.PopupType.NORMAL);
            }
            else
            {
                UpgradeFinishNow(null);
            }
        }

        public void UpgradeFinishNow(object arg)
        {
            PopupManager.instance.Dequeue();

            // 젬이 충분한지 확인한다.
            if (Main.instance.myPlayerDataManager.playerData.basicData.UseGem())
            {
                // The event id and boosting type from the discount event go with the request,
                // matching the discounted price already staged in tempGem.
                NetworkManager.instance.RequestBuildingActionLog(
                    _bgTrojanHorse,
                    ActionLogType.BUILDING_UPGRADE_IMMEDIATE,
                    _eventInfo.eventId,
                    eventIdList: null,
                    boostingCouponType: _eventInfo.boostingType);

                SetShippingState();
            }
            else
            {
                WindowManager.instance.PushWindow<ShopWindow>(null, true);
                WindowManager.instance.GetWindow<ShopWindow>().OpenGemShop();
            }
        }

        #endregion

        /// <summary>
        /// Cancel action of both confirmation popups; it only removes the popup and leaves tempGem
        /// as it is.
        /// </summary>
        private void ClosePopup(object arg)
        {
            PopupManager.instance.Dequeue();
        }

        [SkipRename]
        private void OnClickCloseButton()
        {
            // Pops this window off the window stack.
            WindowManager.instance.PopWindow();
        }
    }
}
