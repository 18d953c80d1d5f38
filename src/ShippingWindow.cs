/*
 * Shows the state of a trojan horse building and lets the player move troops between army ships
 * and the trojan horse. Init receives the building, picks the state panel, fills both troop button
 * grids, restores the scroll panels to their first-seen layout, prices the rebuild and looks up an
 * instant-complete discount event. Update then refreshes the upgrade or rebuild timer every frame,
 * or re-evaluates the state when neither is running. The rebuild and finish-now handlers check
 * nectar or gems, send an action log request and refresh the state panels. The troop buttons call
 * back into troopData to move one troop type at a time.
 */
using UnityEngine;

using System;
using System.Collections.Generic;
using Player;
using LocalizationSystem;
using Player.Bg;
using Player.Bg.Interface;
using Player.Troop;
using System.Linq;
using UnityEngine.SocialPlatforms;

/// <summary>
/// Window for a single trojan horse building; every state and cost read goes through
/// _bgTrojanHorse, so Init must run before Update.
/// </summary>
public class ShippingWindow : BaseWindow
{
    #region Inspector

    /// <summary>
    /// These five panels are switched by SetShippingState: the need-repair panel hides the other
    /// four, and otherwise ready and need-rebuild are only shown when neither upgrading nor
    /// rebuilding is true.
    /// </summary>
    public GameObject trojanIsBeingUpgraded;
    public GameObject trojanIsReady;
    public GameObject trojanIsRebuilding;
    public GameObject trojanNeedRebuild;
    public GameObject trojanNeedRepair;
    public UILabel trojanRebuildPriceLabelUi;
    public UILabel rebuildFinishNowLabelUi;
    public UILabel upgradeFinishNowLabelUi;
    public UISlider rebuildProgressBarUi;
    public UILabel rebuildRemainedTimeLabelUi;
    public UISlider upgradeProgressBarUi;
    public UILabel upgradeRemainedTimeLabelUi;

    /// <summary>
    /// Indexed by the integer value of TroopType, so button order must match the enum order.
    /// </summary>
    public ShipButton[] shipButtons;
    public UIGrid shipGrid;

    public ShipButton[] trojanButtons;
    public UIGrid trojanGrid;

    public UILabel troopOnShipscount;
    public UISlider totalTroopBar;
    public UISlider trojanTroopBar;
    /// <summary>
    /// Both connectors are moved along x by UpdateProgressBar and clamped to the range 25 to 315.
    /// </summary>
    public Transform troopConnect;
    public Transform trojanConnect;


    public UILabel trojanTroopLabel;
    public UILabel totalTroopLabel;

    /// <summary>
    /// ArmyShipTroopUpdate toggles indices 0 through 2, so at least three entries are needed.
    /// </summary>
    public GameObject[] shipSprites;

    #endregion

    #region Property & Var

    /// <summary>
    /// Read through Main on every access rather than cached, so it always reflects the current
    /// player data.
    /// </summary>
    public PlayerData myPlayerData
    {
        get
        {
            return Main.instance.myPlayerDataManager.playerData;
        }
    }
    /// <summary>
    /// Set in Init by an as-cast; any other argument type leaves it null, and the first state check
    /// that follows would then fail.
    /// </summary>
    private BgTrojanHorse _bgTrojanHorse;

    /// <summary>
    /// 스크롤바 넘쳐서 근본원인을 못찾아서 어쩔수없이 추가한 코드
    /// anchor값을 매일 0으로 만드는건 좀 과하니 초기에 이 값을 캐쉬하자.
    /// </summary>
    private Vector3 _orgShipPanelPos = Vector3.zero;
    /// <summary>
    /// Only clipRange x and y are stored here; z and w are taken from the live panel whenever the
    /// clip is restored.
    /// </summary>
    private Vector2 _orgShipClipSize = Vector2.zero;
    private Vector3 _orgTrojanPanelPos = Vector3.zero;
    private Vector2 _orgTrojanClipSize = Vector2.zero;
    private UIPanel _shipPanel;
    private UIPanel _trojanPanel;

    /// <summary>
    /// The discount event for instantly completing a trojan horse; its rate lowers the upgrade
    /// finish cost, and its id and boosting type go with the upgrade request, but the rebuild cost
    /// does not use it.
    /// </summary>
    private EventManager.appliedEventInfo _eventInfo;

    #endregion

    /// <summary>
    /// The state and the troop grids are set before the panel reset, and the event lookup comes
    /// last; the upgrade timer in Update reads _eventInfo on the next frame.
    /// </summary>
    public override void Init(object windowInitArg)
    {
        base.Init(windowInitArg);

        _bgTrojanHorse = windowInitArg as BgTrojanHorse;

        SetShippingState();
        TrojanTroopUpdate();
        ArmyShipTroopUpdate();

        #region UIPanel Clip fix
        // The first Init caches the layout; each later Init puts the panel back there, so a scroll
        // offset left from the previous opening does not carry over.
        if (_shipPanel == null)
        {
            _shipPanel = shipGrid.transform.parent.GetComponent<UIPanel>();
            _orgShipPanelPos = _shipPanel.transform.localPosition;
            _orgShipClipSize = new Vector2(_shipPanel.clipRange.x, _shipPanel.clipRange.y);
        }

        _shipPanel.transform.localPosition = _orgShipPanelPos;
        // Only the offset is reset; the clip size in z and w is kept as it is now.
        _shipPanel.clipRange = new Vector4(_orgShipClipSize.x, _orgShipClipSize.y,
            _shipPanel.clipRange.z, _shipPanel.clipRange.w);

        if (_trojanPanel == null)
        {
            _trojanPanel = trojanGrid.transform.parent.GetComponent<UIPanel>();
            _orgTrojanPanelPos = _trojanPanel.transform.localPosition;
            _orgTrojanClipSize = new Vector2(_trojanPanel.clipRange.x, _trojanPanel.clipRange.y);
        }

        _trojanPanel.transform.localPosition = _orgTrojanPanelPos;
        _trojanPanel.clipRange = new Vector4(_orgTrojanClipSize.x, _orgTrojanClipSize.y,
            _trojanPanel.clipRange.z, _trojanPanel.clipRange.w);
        #endregion

        // The rebuild price turns red when it exceeds the player's current nectar; if no rebuild
        // table is found, the label keeps its old text.
        if (trojanRebuildPriceLabelUi != null)
        {
            IBgRebuildable bgRebuildable = _bgTrojanHorse as IBgRebuildable;
            TroopProductTable troopProductTable = bgRebuildable.GetTroopProductTableForRebuild();
            if (troopProductTable != null)
            {
                trojanRebuildPriceLabelUi.text = troopProductTable.trainNectar.ToString();
                trojanRebuildPriceLabelUi.color = troopProductTable.trainNectar > Main.instance.myPlayerDataManager.playerData.bgData.totalNectar ? Color.red : Color.white;
            }
        }

        // The event is looked up by type and by the TROJANHORSE building type name.
        _eventInfo = EventManager.instance.GetAppliedEvent(BaseEvent.EventType.DISCOUNT_BGINSTANTCOMPLETE, BgType.TROJANHORSE.ToString());
    }
    public override void Close()
    {
        base.Close();
    }

    /// <summary>
    /// Runs every frame. While the ready or need-rebuild panel is shown it does nothing, so leaving
    /// those states depends on other calls to SetShippingState.
    /// </summary>
    void Update()
    {
        if (trojanIsReady.activeSelf == true || trojanNeedRebuild.activeSelf == true)
        {
            return;
        }

        // Upgrading is checked before rebuilding, so only the upgrade timer is refreshed if both
        // flags are set.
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
            // With no timer running, the state is re-evaluated each frame, so a finished upgrade
            // or rebuild switches panels on the next frame.
            SetShippingState();
        }
    }

    /// <summary>
    /// Priority order: repair first, then a running upgrade or rebuild, then isRebuilt decides
    /// between need-rebuild and ready.
    /// </summary>
    private void SetShippingState()
    {
        trojanNeedRepair.SetActive(!_bgTrojanHorse.isRepaired);

        if (trojanNeedRepair.activeSelf == false)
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

                if (_bgTrojanHorse.isRebuilt == false)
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
    /// Each label and slider is only written when its value changed, because this runs every frame.
    /// </summary>
    private void UpdateRemainedRebuildTime()
    {
        if (rebuildRemainedTimeLabelUi.text != _bgTrojanHorse.remainingRebuildTimeString)
        {
            rebuildRemainedTimeLabelUi.text = _bgTrojanHorse.remainingRebuildTimeString;
        }

        if (rebuildProgressBarUi.sliderValue != _bgTrojanHorse.progressRebuild)
        {
            rebuildProgressBarUi.sliderValue = _bgTrojanHorse.progressRebuild;
        }

        // The gem cost comes from the remaining build time with no event discount, unlike the
        // upgrade cost.
        string newVal = Main.instance.myPlayerDataManager.playerData.basicData.CalculateGemByTime(((IBgRebuildable)_bgTrojanHorse).remainingBuildTime).ToString();
        if (rebuildFinishNowLabelUi.text != newVal)
        {
           rebuildFinishNowLabelUi.text = newVal;
        }
        
    }

    private void UpdateRemainedUpgradeTime()
    {
        if (upgradeRemainedTimeLabelUi.text != _bgTrojanHorse.remainingUpgradeTimeString)
        {
            upgradeRemainedTimeLabelUi.text = _bgTrojanHorse.remainingUpgradeTimeString;
        }

        if (upgradeProgressBarUi.sliderValue != _bgTrojanHorse.progressUpgrade)
        {
            upgradeProgressBarUi.sliderValue = _bgTrojanHorse.progressUpgrade;
        }

        // The time-based gem cost is passed through the event discount rate before display,
        // matching the price OnClickUpgradeFinish charges.
        int newVal = Main.instance.myPlayerDataManager.playerData.basicData.CalculateGemByTime(((IBgUpgradable)_bgTrojanHorse).remainingUpgradeTime);

        newVal = EventManager.instance.CalcDiscountedValue(newVal, _eventInfo.rate);

        if (upgradeFinishNowLabelUi.text != newVal.ToString())
        {
            upgradeFinishNowLabelUi.text = newVal.ToString();
        }
    }


    /// <summary>
    /// Both ratios use the same total capacity; for example, 60 troops in total and 20 on the
    /// trojan with capacity 200 give sliders of 0.3 and 0.1.
    /// </summary>
    private void UpdateProgressBar()
    {
        float totalTroopDeployed = (float)myPlayerData.troopData.totalTroopObjectHousingSpace / (float)myPlayerData.bgData.totalTroopCapacity;
        float totalTroopOnTrojan = (float)myPlayerData.troopData.trojanHorseHousingSpace / (float)myPlayerData.bgData.totalTroopCapacity;

        totalTroopBar.sliderValue = totalTroopDeployed;
        trojanTroopBar.sliderValue = totalTroopOnTrojan;

        float totalTroopBarScale = totalTroopBar.foreground.transform.localScale.x;
        float trojanTroopBarScale = trojanTroopBar.foreground.transform.localScale.x;

        // A non-empty trojan bar is treated as at least 46 wide; an empty one stays 0.
        if (trojanTroopBarScale != 0)
        {
            trojanTroopBarScale = Mathf.Max(trojanTroopBarScale , 46);
        }
        
        // The trojan bar starts where the total bar's foreground ends, and never closer than 46
        // from the origin.
        trojanTroopBar.transform.localPosition = Vector3.right * Mathf.Max(totalTroopBarScale, 46);

        // Example: a total width of 200 and a trojan width of 30 (raised to 46) place troopConnect
        // at (200 - 46) * 0.5 = 77.
        troopConnect.localPosition = new Vector3(Mathf.Clamp((totalTroopBarScale - trojanTroopBarScale) * 0.5f, 25f, 315f), troopConnect.localPosition.y, troopConnect.localPosition.z);
        trojanConnect.gameObject.SetActive(myPlayerData.troopData.trojanHorseHousingSpace == 0 ? false : true);
        // With the same numbers, trojanConnect sits at 200 - max(23, 23) = 177, inside the clamp
        // range.
        trojanConnect.localPosition = new Vector3(Mathf.Clamp(totalTroopBarScale - Mathf.Max(trojanTroopBarScale * 0.5f, 23), 25f, 315f), trojanConnect.localPosition.y, trojanConnect.localPosition.z);
    }

    #region Method
    //함선 내리기
    public void ArmyShipTroopUpdate()
    {
        // 카운트 확인을 위해 bool을 사용합니다.

        bool[] buttonCheck = new bool[shipButtons.Length];

        // Troop types whose enum value has no button are skipped; each shown button gets its
        // count, its level and the move-to-trojan callback.
        foreach (KeyValuePair<TroopType, int> trooptypeCount in myPlayerData.troopData.undeployedTroopTypeCounts)
        {
            if ((int)trooptypeCount.Key < (int)(shipButtons.Length))
            {
                shipButtons[(int)trooptypeCount.Key].Init(trooptypeCount.Value, myPlayerData.troopData.troopLevels[trooptypeCount.Key]);
                shipButtons[(int)trooptypeCount.Key].Init(MoveArmyShipToTrojanHorse);

                buttonCheck[(int)trooptypeCount.Key] = true;
            }
        }

        //수량확인 하고 0인 값을 강제로 지움
        for (int i = 0; i < buttonCheck.Length; i++)
        {
            // Troop types missing from the dictionary have no troops left on the ships, so their
            // buttons are reset to count 0 and level 0.
            if (buttonCheck[i] == false)
            {
                shipButtons[i].Init(0, 0);
            }
        }

        // Makes the grid re-lay out its children on its next update after the counts change.
        shipGrid.repositionNow = true;
        totalTroopLabel.text = myPlayerData.troopData.totalTroopObjectHousingSpace + " / " + myPlayerData.bgData.totalTroopCapacity;

        UpdateProgressBar();

        // Only army ship buildings at level 1 or higher count as ships.
        int buildingCnt = Main.instance.myPlayerDataManager.playerData.bgData.GetBgObjectsByBgType(BgType.ARMYSHIP).Where(ships => ships.bgProductTable.level>=1).Count();
        int cnt = 0;
        // The first cnt sprites are shown and the rest up to index 2 are hidden; for example, two
        // ships show sprites 0 and 1 and hide 2.
        for( ;cnt<buildingCnt;cnt++)
        {
            shipSprites[cnt].SetActive(true);
        }
        for( ;cnt<=2;cnt++)
        {
            shipSprites[cnt].SetActive(false);
        }
    }

    //함선내리기 버튼 클릭시
    public bool MoveArmyShipToTrojanHorse(TroopType troopType)
    {
        // Used as a ship button callback; the returned bool is troopData's result for the move.
        return Main.instance.myPlayerDataManager.playerData.troopData.MoveArmyShipToTrojanHorse(troopType);
    }

    //함선탑승시키기 클릭시
    public bool MoveTrojanHorseToArmyShip(TroopType troopType)
    {
        return Main.instance.myPlayerDataManager.playerData.troopData.MoveTrojanHorseToArmyShip(troopType);
    }

    //목마지정하기
    public void TrojanTroopUpdate()
    {
        // 카운트 확인을 위해 bool을 사용합니다.
        bool[] buttonCheck = new bool[trojanButtons.Length];

        // Every troop type in this dictionary must have a button at its enum index.
        foreach (KeyValuePair<TroopType, int> trooptypeCount in myPlayerData.troopData.undeployedTroopTypeCountsInTrojanHorse)
        {
            trojanButtons[(int)trooptypeCount.Key].Init(trooptypeCount.Value, myPlayerData.troopData.troopLevels[trooptypeCount.Key]);
            trojanButtons[(int)trooptypeCount.Key].Init(MoveTrojanHorseToArmyShip);

            buttonCheck[(int)trooptypeCount.Key] = true;
        } 

        //수량확인 하고 0인 값을 강제로 지움
        for(int i=0; i<buttonCheck.Length ; i++)
        {
            if (buttonCheck[i] == false)
            {
                trojanButtons[i].Init(0, 0);
            }
        }

        trojanGrid.repositionNow = true;

        UpdateProgressBar();

        // This label counts against the trojan horse's own capacity, while the bars count against
        // the total capacity.
        trojanTroopLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.ShipWindow_TroopInHorse), myPlayerData.troopData.trojanHorseHousingSpace, _bgTrojanHorse.troopCapacity);
    }
    #endregion

    #region Callback Method : Rebuild/Upgrade

    /// <summary>
    /// Two nectar checks in order: a cost above the storage capacity can never be met and only
    /// shows a message; a cost above the current nectar opens a purchase popup for the shortfall.
    /// </summary>
    public void OnClickRebuild()
    {
        IBgRebuildable bgRebuildable = _bgTrojanHorse as IBgRebuildable;
        TroopProductTable troopProductTable = bgRebuildable.GetTroopProductTableForRebuild();

        if (troopProductTable.trainNectar > Main.instance.myPlayerDataManager.playerData.bgData.totalNectarCapacity)
        {
            NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_NotEnoughNectar), 5.0f);
            return;
        }
        if (troopProductTable.trainNectar > _bgTrojanHorse.bgData.totalNectar)
        {
            // 화밀이 부족하므로 부족구매 팝업을 띄운다.
            PopupHelper.instance.NeedResourcePopup(troopProductTable.trainNectar - Main.instance.myPlayerDataManager.playerData.bgData.totalNectar, NguiController.CostType.NECTAR, OnClickRebuild);
            return;
        }

        NetworkManager.instance.RequestBuildingActionLog(_bgTrojanHorse, ActionLogType.BUILDING_REBUILD, null, null, null);
        SetShippingState();
    }

    /// <summary>
    /// The gem cost is stored in tempGem before any popup, since RebuildFinishNow calls UseGem
    /// after it is set; before the tutorial is complete the confirmation is skipped.
    /// </summary>
    public void OnClickRebuildFinish()
    {
        int tempGem = Main.instance.myPlayerDataManager.playerData.basicData.CalculateGemByTime(((IBgRebuildable)_bgTrojanHorse).remainingBuildTime);
        Main.instance.myPlayerDataManager.playerData.basicData.tempGem = tempGem;

        if (Main.instance.myPlayerDataManager.isTutorialComplete)
        {
            TwoButtonPopup.InitArguments arg = new TwoButtonPopup.InitArguments();
            arg.titleText = LocalizationTable.instance.GetString(LocalizationType.FinishPopup_Title);
            arg.descText = string.Format(LocalizationTable.instance.GetString(LocalizationType.FinishPopup_Desc), LocalizationTable.instance.GetString(LocalizationType.BuildHud_BgMenuRebuild), _bgTrojanHorse.bgProductTable.name, tempGem.ToString());
            arg.resourceType = BasePopup.ResourceType.GEM;
            arg.firstButtonText = tempGem.ToString();
            arg.firstButtonClickHandler = RebuildFinishNow;
            arg.secondButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Cancel);
            arg.secondButtonClickHandler = ClosePopup;

            PopupManager.instance.Enqueue<TwoButtonPopup>(arg);
        }
        else
        {
            RebuildFinishNow(null);
        }
    }

    public void RebuildFinishNow(object arg)
    {
        // Dequeue runs on both paths, including the direct tutorial call with a null argument.
        PopupManager.instance.Dequeue();
        // If UseGem fails, the shop opens on its gem tab and no request is sent.
        if (Main.instance.myPlayerDataManager.playerData.basicData.UseGem() == false)
        {
            // 젬이 모자를 경우 상점창을 호출한다.
            WindowManager.instance.PushWindow<ShopWindow>(null, true);
            WindowManager.instance.GetWindow<ShopWindow>().OpenGemShop();
            return;
        }
        NetworkManager.instance.RequestBuildingActionLog(_bgTrojanHorse, ActionLogType.BUILDING_REBUILD_IMMEDIATE, null, null, null);

        SetShippingState();
    }

    /// <summary>
    /// Same flow as OnClickRebuildFinish, but the gem cost is lowered by the event discount rate
    /// first.
    /// </summary>
    public void OnClickUpgradeFinish()
    {
        int tempGem = Main.instance.myPlayerDataManager.playerData.basicData.CalculateGemByTime(((IBgUpgradable)_bgTrojanHorse).remainingUpgradeTime);
        tempGem = EventManager.instance.CalcDiscountedValue(tempGem, _eventInfo.rate);

        Main.instance.myPlayerDataManager.playerData.basicData.tempGem = tempGem;

        if (Main.instance.myPlayerDataManager.isTutorialComplete)
        {
            TwoButtonPopup.InitArguments arg = new TwoButtonPopup.InitArguments();
            arg.titleText = LocalizationTable.instance.GetString(LocalizationType.FinishPopup_Title);
            arg.descText = string.Format(LocalizationTable.instance.GetString(LocalizationType.FinishPopup_Desc), LocalizationTable.instance.GetString(LocalizationType.BuildHud_BgMenuUpgrade), _bgTrojanHorse.bgProductTable.name, tempGem.ToString());
            arg.resourceType = BasePopup.ResourceType.GEM;
            arg.firstButtonText = tempGem.ToString();
            arg.firstButtonClickHandler = UpgradeFinishNow;
            arg.secondButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Cancel);
            arg.secondButtonClickHandler = ClosePopup;

            PopupManager.instance.Enqueue<TwoButtonPopup>(arg);
        }
        else
        {
            UpgradeFinishNow(null);
        }
    }

    public void UpgradeFinishNow(object arg)
    {
        PopupManager.instance.Dequeue();
        if (Main.instance.myPlayerDataManager.playerData.basicData.UseGem() == false)
        {
            // 젬이 모자를 경우 상점창을 호출한다.
            WindowManager.instance.PushWindow<ShopWindow>(null, true);
            WindowManager.instance.GetWindow<ShopWindow>().OpenGemShop();
            return;
        }
        // The event id and boosting type are sent with the request, tying the discounted price to
        // the active event.
        NetworkManager.instance.RequestBuildingActionLog(_bgTrojanHorse, ActionLogType.BUILDING_UPGRADE_IMMEDIATE, _eventInfo.eventId, null, _eventInfo.boostingType);

        SetShippingState();
    }

    /// <summary>
    /// Cancel handler for both finish-now popups; it only removes the popup.
    /// </summary>
    private void ClosePopup(object arg)
    {
        PopupManager.instance.Dequeue();
    }

    /// <summary>
    /// Pops this window off the window stack with no argument.
    /// </summary>
    private void OnClickCloseButton()
    {
        WindowManager.instance.PopWindow(null);
    }

    #endregion
}
