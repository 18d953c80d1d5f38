/*
 * Drives the laboratory window. Init binds it to a laboratory building, picks an active
 * troop-upgrade discount event and lays out one panel per troop type through SetButtonState. While
 * research runs, Update polls the laboratory timer each frame but rewrites the countdown and the
 * gem price to finish only when the remaining seconds change, and it also counts down the discount
 * event. A troop click checks the laboratory level and the highest barrack level before pushing
 * the research window. Finishing early goes FinishNow, FinishNowPopup, then FinishNowInPopup, with
 * the gem price carried in basicData.tempGem; FinishResearch re-runs Init to rebuild everything.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;

using Player.Bg;
using Player.Bg.Interface;
using Player.Troop;
using UnityEngine.UI;

public class LaboratoryWindow : BaseWindow
{
    /// <summary>
    /// The four troop GameObject arrays and the per-troop label and sprite arrays are indexed in
    /// parallel by the integer value of TroopType; SetButtonState walks indices up to
    /// researchableTroopGo's length, so the others need at least that many entries.
    /// </summary>
    public GameObject[] researchableTroopGo; // 연구 가능한 troop panel.
    public GameObject[] normalTroopGo; // 레벨이 있고 연구 가능한 상태.
    public GameObject[] grayTroopGo; // 더이상 레벨업 할 수 없는 상태.
    public GameObject[] dotTroopGo;

    /// <summary>
    /// Set in Init from the window argument, and read by Update, the troop checks and finish-now,
    /// so Init must have run with a laboratory before Update does.
    /// </summary>
    private BgLaboratory _bgLaboratory;

    public UIGrid laboratoryGrid;
    public GameObject researchingGo;
    public GameObject beforeResearchGo;
    public UILabel researchingTroopName;
    public UILabel researchingTotalTime;
    public UILabel researchingFinishCost;
    public UITexture researchingThumbnail;

    private long _researchingStartTime;
    /// <summary>
    /// Seconds left on the laboratory timer, refreshed every frame by Update while research runs.
    /// </summary>
    private long _remainTime;

    /// <summary>
    /// Gem price to finish now, recomputed from the remaining time whenever the countdown label
    /// changes; FinishNow reads it.
    /// </summary>
    private int _researchFinishGem;

    /// <summary>
    /// Seconds per day (86400), per hour (3600) and per minute (60).
    /// </summary>
    private const int DAY = 60 * 60 * 24;
    private const int HOUR = 60 * 60;
    private const int MINUTE = 60;

    public GameObject[] labelsByTroop;
    public UILabel[] troopLevelByTroop;
    public UILabel[] researchCostByTroop;
    public UILabel[] grayRequierLevelDescByTroop;
    public UISprite[] researchCostTypeByTroop;

    /// <summary>
    /// Troop under research; SetButtonState uses its int value to force that troop's panel into the
    /// normal state.
    /// </summary>
    private TroopType _researchingTroopType;


    // 할인 이벤트
    public GameObject discountResearchEventGo;
    public UILabel discountResearchEventLabel;
    public UILabel eventRemainingTimeLabel;
    /// <summary>
    /// A null event and a rate of 0 mean no discount; SetCostUi discounts only when the rate is
    /// above 0.
    /// </summary>
    private DiscountTroopUpgrade _discountEvent;
    private int _discountRate;

    /// <summary>
    /// Last remaining time drawn; starting at -1 means the first positive value always differs and
    /// is drawn.
    /// </summary>
    private long _oldTime = -1;
    /// <summary>
    /// Last event time shown; the event label is rewritten only when this changes.
    /// </summary>
    private long _oldRemainingTime = 0;

    public override void Init(object windowInitArg)
    {
        base.Init(windowInitArg);

        // An argument that is not a BgObject leaves the window set up only by the base call.
        if (windowInitArg is BgObject == false)
            return;

        BgObject bgObject = (BgObject)windowInitArg;

        // 연구실.
        _bgLaboratory = bgObject as BgLaboratory;

        researchingGo.SetActive(_bgLaboratory.isResearching);
        beforeResearchGo.SetActive(!_bgLaboratory.isResearching);

        if (_bgLaboratory.isResearching)
            SetResearchingStatus(_bgLaboratory.researchingTroopType);

        // 할인 이벤트
        _discountEvent = null;
        _discountRate = 0;
        discountResearchEventGo.SetActive(false);
        // Discount state is reset just above so a repeated Init from FinishResearch drops an event
        // that has ended. Only events strictly between start and end count, and the first active
        // troop-upgrade discount found wins because of the break.
        foreach (KeyValuePair<string, BaseEvent> pair in EventManager.instance.buildModeEvent)
        {
            if (pair.Value.startTime < JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() &&
                pair.Value.endTime > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
            {
                if (pair.Value.eventType.Equals(BaseEvent.EventType.DISCOUNT_TROOPUPGRADE))
                {
                    _discountEvent = pair.Value as DiscountTroopUpgrade;
                    discountResearchEventGo.SetActive(true);
                    _discountRate = _discountEvent.rate;
                    discountResearchEventLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.DiscountEvent_Discount), _discountRate);
                    break;
                }
            }
        }

        // 버튼 상태 설정.
        SetButtonState();
    }

    public override void Close()
    {
        base.Close();
    }

    private void OnClickCloseButton()
    {
        WindowManager.instance.PopWindow(null);
    }

    void Update()
    {
        // When the timer reports 0 or less, the whole Update returns, so the discount countdown
        // below is not refreshed in that frame.
        if (_bgLaboratory.isResearching == true)
        {
            _remainTime = TimerManager.instance.GetRemainingTime(_bgLaboratory.GetTimerID());

            if (_remainTime > 0)
            {                
                // Labels and the gem price are rebuilt only when the remaining seconds change, not
                // on every frame.
                if (_oldTime != _remainTime)
                {                    
                    SetResearcingText(_remainTime);
                    _oldTime = _remainTime;                    
                }
            }
            else
                return;
        }

        // The banner hides itself once the event ends; after that this block stops running because
        // activeSelf is false.
        if (_discountEvent != null && discountResearchEventGo.activeSelf == true)
        {
            long remainingTime = JWWW.instance.serverTimestamp.GetRemainingTime(_discountEvent.endTime);
            if (remainingTime > 0)
            {
                if (_oldRemainingTime != remainingTime)
                {
                    _oldRemainingTime = remainingTime;
                    eventRemainingTimeLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Event_Remain), JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(_oldRemainingTime));
                }
            }
            else
                discountResearchEventGo.SetActive(false);
        }
    }

    /// <summary>
    /// Checks run in order: no next upgrade level, then laboratory level, then highest barrack
    /// level. TroopResearchWindow opens with the troop type only when all three pass.
    /// </summary>
    public void OnClickTroopButton(TroopType troopType)
    {
        TroopProductTable oneLevelUpgradeTable = Main.instance.myPlayerDataManager.playerData.troopData.GetNextUpgradeTroopProductTable(troopType);
        List<BgBarrack> bgBarracks = Main.instance.myPlayerDataManager.playerData.bgData.cachedBgBarracks;
        // Sorting ascending by level puts the highest barrack last; the list must hold at least
        // one barrack, and the sort reorders the cached list in place.
        bgBarracks.Sort(delegate(BgBarrack cmp1, BgBarrack cmp2)
        {
            return cmp1.bgProductTable.level.CompareTo(cmp2.bgProductTable.level);
        });
        int barrackLevel = bgBarracks[bgBarracks.Count - 1].bgProductTable.level;

        if (_bgLaboratory.troopData.GetNextUpgradeTroopProductTable(troopType) != null)
        {
            if (oneLevelUpgradeTable.upgradeRequiredLaboratoryLevel > _bgLaboratory.bgProductTable.level)
            {
                NguiController.instance.SystemMessage(string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.LaboratoryWindow_RequiredLevel), oneLevelUpgradeTable.upgradeRequiredLaboratoryLevel), 5f);
            }
            else if (barrackLevel < oneLevelUpgradeTable.requiredBarrackLevel)
            {
                NguiController.instance.SystemMessage(string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.LaboratoryWindow_RequiredBarrackLevel), oneLevelUpgradeTable.requiredBarrackLevel), 5f);
            }
            else
            {
                WindowManager.instance.PushWindow<TroopResearchWindow>(troopType);
            }
        }
        else
        {
            NguiController.instance.SystemMessage(string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_DevelopedToTheMaximum), new object[0]), 5f);
        }

    }

    public void SetResearchingStatus(TroopType troopType) // 연구 시작 할 때나 questLoad 시.
    {
        _researchingTroopType = troopType;

        // Builds the localisation key by keeping the first character and lowercasing the rest, so
        // an enum name ABC_DEF becomes Abc_def and the key TroopName_Abc_def.
        string troopTypeString = troopType.ToString().Substring(0,1);
        troopTypeString += troopType.ToString().Substring(1).ToLower();

        // Shows the level being researched, so a current level of 2 displays as 3.
        researchingTroopName.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Title_NameLevel), LocalizationSystem.LocalizationTable.instance.GetString("TroopName_" + troopTypeString), _bgLaboratory.levelList[troopType] + 1);
        researchingThumbnail.mainTexture = Main.instance.myPlayerDataManager.playerData.troopData.GetNextUpgradeTroopProductTable(troopType).troopPose;

        _researchingStartTime = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();

        // Seeds _oldTime from the duration since the start time stamped just above.
        _oldTime = JWWW.instance.serverTimestamp.GetDuration(_researchingStartTime);

        // 연구 시작 하자마자 바로 내려오겠지만. 혹시 모르니 해주기.

        _bgLaboratory.isResearching = true;
        researchingGo.SetActive(_bgLaboratory.isResearching);
        beforeResearchGo.SetActive(!_bgLaboratory.isResearching);

        SetButtonState();
    }

    /// <summary>
    /// Called when research completes. The panels follow the laboratory's current isResearching
    /// flag, then Init rebuilds the discount state and every troop panel.
    /// </summary>
    public void FinishResearch()
    {
        researchingTotalTime.text = string.Empty;
        researchingFinishCost.text = string.Empty;

        researchingGo.SetActive(_bgLaboratory.isResearching);
        beforeResearchGo.SetActive(!_bgLaboratory.isResearching);

        Init(_bgLaboratory);
    }

    public void FinishNow()
    {
        FinishNowPopup(_researchFinishGem);
    }

    /// <summary>
    /// Turns remaining seconds into display text and into a gem price via CalculateGemByTime,
    /// keeping the price for FinishNow.
    /// </summary>
    void SetResearcingText(long remainTime)
    {
        researchingTotalTime.text = JWWW.instance.serverTimestamp.GetRemainingTimeToString(remainTime);
        _researchFinishGem = Main.instance.myPlayerDataManager.playerData.basicData.CalculateGemByTime(remainTime);
        researchingFinishCost.text = _researchFinishGem.ToString();
    }

    /// <summary>
    /// Only NECTAR has a case, so any other cost type shows 0 and leaves the sprite unchanged. The
    /// discount is applied before the affordability check, so the red or white colour compares the
    /// discounted price with totalNectar.
    /// </summary>
    public void SetCostUi(TroopProductTable productTable, NguiController.CostType costType, UISprite costImage, UILabel costLabel)
    {
        int cost = 0;

        switch (costType)
        {
            case NguiController.CostType.NECTAR:
                cost = productTable.upgradeNectar;
                costImage.spriteName = "CommonIcon_Resource_Nectar";
                break;                
            default:
                break;
        }

        // 할인 이벤트.
        if (_discountRate > 0)
            cost = EventManager.instance.CalcDiscountedValue(cost, _discountRate);

        costLabel.text = cost.ToString();

        if (cost > Main.instance.myPlayerDataManager.playerData.bgData.totalNectar)
        {
            costLabel.color = Color.red;
        }
        else
        {
            costLabel.color = Color.white;
        }
    }

    /// <summary>
    /// Each troop index ends in one of four states: maxed (gray with the max text), barrack too low
    /// (only the dot shown), laboratory too low (gray with stars, cost and required level) or
    /// researchable (normal with stars and cost).
    /// </summary>
    void SetButtonState()
    {
        TroopProductTable oneLevelUpgradeTable = null;

        List<BgBarrack> bgBarracks = Main.instance.myPlayerDataManager.playerData.bgData.cachedBgBarracks;
        bgBarracks.Sort(delegate (BgBarrack cmp1, BgBarrack cmp2)
        {
            return cmp1.bgProductTable.level.CompareTo(cmp2.bgProductTable.level);
        });
        int barrackLevel = bgBarracks[bgBarracks.Count - 1].bgProductTable.level;

        for (int i = 0; i < researchableTroopGo.Count(); ++i)
        {
            // The max-level test comes first, so this table's fields are read only in the later
            // branches, for troops that can still be upgraded.
            oneLevelUpgradeTable = Main.instance.myPlayerDataManager.playerData.troopData.GetNextUpgradeTroopProductTable((TroopType)i);

            // 더 이상 업그레이드 할 수 없는 상태.        
            if (Main.instance.myPlayerDataManager.playerData.troopData.isTroopMaxLevel((TroopType)i) == true)
            {                
                researchableTroopGo[i].SetActive(true);
                grayTroopGo[i].SetActive(true);
                normalTroopGo[i].SetActive(false);
                dotTroopGo[i].SetActive(false); 

                labelsByTroop[i].SetActive(false);
                grayRequierLevelDescByTroop[i].text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_DevelopedToTheMaximum);
            }
            else if (barrackLevel < oneLevelUpgradeTable.requiredBarrackLevel)
            {
                dotTroopGo[i].SetActive(true);
                researchableTroopGo[i].SetActive(false);
                normalTroopGo[i].SetActive(false);
                grayTroopGo[i].SetActive(false);
            }
            else if (_bgLaboratory.bgProductTable.level < oneLevelUpgradeTable.upgradeRequiredLaboratoryLevel)
            {                
                researchableTroopGo[i].SetActive(true);
                grayTroopGo[i].SetActive(true);
                labelsByTroop[i].SetActive(true);

                normalTroopGo[i].SetActive(false);
                dotTroopGo[i].SetActive(false);

                string troopLevelString = "";

                // One star per current level, so level 3 gives ***.
                for (int j = 0; j < _bgLaboratory.troopData.troopLevels[(TroopType)i]; ++j)
                {
                    troopLevelString += "*";
                }

                troopLevelByTroop[i].text = troopLevelString;

                SetCostUi(_bgLaboratory.troopData.GetNextUpgradeTroopProductTable((TroopType)i), NguiController.CostType.NECTAR, researchCostTypeByTroop[i], researchCostByTroop[i]);

                grayRequierLevelDescByTroop[i].text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.LaboratoryWindow_RequiredLevel), oneLevelUpgradeTable.upgradeRequiredLaboratoryLevel);
            }
            else
            {
                researchableTroopGo[i].SetActive(true);
                normalTroopGo[i].SetActive(true);
                labelsByTroop[i].SetActive(true);

                grayTroopGo[i].SetActive(false);
                dotTroopGo[i].SetActive(false);

                string troopLevelString = "";

                for (int j = 0; j < _bgLaboratory.troopData.troopLevels[(TroopType)i]; ++j)
                {
                    troopLevelString += "*";
                }

                troopLevelByTroop[i].text = troopLevelString;

                SetCostUi(_bgLaboratory.troopData.GetNextUpgradeTroopProductTable((TroopType)i), NguiController.CostType.NECTAR, researchCostTypeByTroop[i], researchCostByTroop[i]);

                grayRequierLevelDescByTroop[i].text = string.Empty;
            }
        }

        // 연구 중일시 연구 가능한 모든 타입 중에서.
        if (_bgLaboratory.isResearching)
        {
            // The troop under research is shown as normal, whichever branch it took above.
            researchableTroopGo[(int)_researchingTroopType].SetActive(true);
            normalTroopGo[(int)_researchingTroopType].SetActive(true);
            grayTroopGo[(int)_researchingTroopType].SetActive(false);
        }

        // Grid and panel are refreshed so the toggled panels are laid out again.
        laboratoryGrid.repositionNow = true;

        this.GetComponent<UIPanel>().Refresh();
    }

    // 지금 완료.
    void FinishNowPopup(int costGem)
    {
        // With too few gems, a need-gem popup opens instead of the confirmation.
        bool isNecessaryGemEnough = Main.instance.myPlayerDataManager.playerData.basicData.gem >= costGem;

        if (isNecessaryGemEnough == true)
        {
            // 젬을 소모해서 완료하시겠습니까?.
            TwoButtonPopup.InitArguments initArguments = new TwoButtonPopup.InitArguments();

            initArguments.titleText = LocalizationSystem.LocalizationTable.instance.GetString((LocalizationSystem.LocalizationType.FinishPopup_Title));
            initArguments.descText = string.Format(LocalizationSystem.LocalizationTable.instance.GetString((LocalizationSystem.LocalizationType.FinishPopup_Desc)), LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.BuildHud_BgMenuResearch), researchingTroopName.text, costGem.ToString());
            initArguments.resourceType = BasePopup.ResourceType.GEM;
            initArguments.firstButtonText = costGem.ToString();
            initArguments.firstButtonClickHandler = FinishNowInPopup;
            initArguments.secondButtonText = LocalizationSystem.LocalizationTable.instance.GetString((LocalizationSystem.LocalizationType.Popup_Cancel));
            initArguments.secondButtonClickHandler = FinishCancel;
            // The price is parked in tempGem because the confirm handler takes no amount; the
            // tracking call and UseGem there rely on it.
            Main.instance.myPlayerDataManager.playerData.basicData.tempGem = costGem;

            PopupManager.instance.Enqueue<TwoButtonPopup>(initArguments, BasePopup.PopupType.NORMAL);
        }
        else
        {
            PopupHelper.instance.NeedGemPopup();
        }
    }

    void FinishNowInPopup(object arg)
    {
        // If research ended while the popup was open, nothing is done here.
        if (_bgLaboratory.isResearching)
        {
            ((IBgResearchable)_bgLaboratory).FinishResearchNow();
            // Main.instance.myPlayerDataManager.playerData.basicData.tempGem 에 가격 들어가있음.
            NetworkManager.instance.RequestActionLogTroopResearchImmediate();
            // The event id goes with the gem-use tracking only while a discount event is set.
            if (_discountEvent != null)
                FiveRocksManager.instance.TrackUseGem(FiveRocksManager.GEM_USE_TYPE.TROOP_RESEARCH_FINISH_NOW, Main.instance.myPlayerDataManager.playerData.basicData.tempGem, _discountEvent.id);
            else
                FiveRocksManager.instance.TrackUseGem(FiveRocksManager.GEM_USE_TYPE.TROOP_RESEARCH_FINISH_NOW, Main.instance.myPlayerDataManager.playerData.basicData.tempGem);

            // Gems are spent after the finish and logging calls, and just before the popup is
            // removed from the queue.
            Main.instance.myPlayerDataManager.playerData.basicData.UseGem();
            PopupManager.instance.Dequeue();
        }
    }

    void FinishCancel(object arg)
    {
        PopupManager.instance.Dequeue();
    }
}
