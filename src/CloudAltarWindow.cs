/*
 * Summons a reward from the cloud altar. Init reads the altar's level from the cached building
 * data, looks up that level's table for charge count, cooldown and nectar cost, applies any active
 * nectar discount, and fills a grid with the level's possible items. Update recomputes the
 * available charges from the server time since a base time, and counts down the discount event
 * until it expires. A summon first checks charges and nectar, spends the nectar locally and syncs
 * the action log. The sync callback then requests the summon, and that response replaces the base
 * time and queues the result popup.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Player.Bg;

public class CloudAltarWindow : BaseWindow
{
    public UILabel requiredNectarlabel;
    public UILabel summonCountLabel;
    public UILabel coolTimelabel;
    public UIGrid cloudAltarGrid;
    public GameObject cloudAltarItemComponentPrefab;
    public UIImageButton uiButtonSummon;

    public GameObject discountEventGo;
    public UILabel discountEventLabel;
    public UILabel discountRemainingTimeLabel;
    /// <summary>
    /// Starts at -1 so the first Update with a positive remaining time always writes the label;
    /// after that, the label is reformatted only when the value changes.
    /// </summary>
    long _oldDiscountRemainingTime = -1;

    protected DiscountCloudAltarNectar discountEvent;
    protected int _discountRate = 0;

    int _level;
    /// <summary>
    /// Stays null when no table exists for the altar level. RefreshCoolTime then does nothing and
    /// _remainedSummonCount stays 0, so OnClickSummonButton stops at the charge check;
    /// _summonCost's int.MaxValue default also blocks the capacity check.
    /// </summary>
    BgCloudAltarTable _currentTable = null;
    BgCloudAltar _cachedCloudAltar;

    int _remainedSummonCount = 0;
    int _summonCost = int.MaxValue;

    UIDraggablePanel _uiDraggablePanel;
    
    void Update()
    {
        RefreshCoolTime();

        if (discountEventGo.activeSelf)
        {
            long remainTime = JWWW.instance.serverTimestamp.GetRemainingTime(discountEvent.endTime);
            if (remainTime > 0)
            {
                if (_oldDiscountRemainingTime != remainTime)
                {
                    _oldDiscountRemainingTime = remainTime;
                    discountRemainingTimeLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Event_Remain), JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(_oldDiscountRemainingTime));
                }
            }
            else
            {
                // Once the event's end time has passed, the banner is hidden, and later frames
                // skip this block.
                discountEventGo.SetActive(false);
            }
        }
    }

    void OnDestroy()
    {
        _uiDraggablePanel = null;
    }

    /// <summary>
    /// Charges regenerate one per summonCooltime from summonCloudAltarBaseTime, capped at
    /// summonCount, and a base time of 0 means full. Example: summonCount 3, cooltime 100, duration
    /// 250 gives 250/100 = 2 charges. The next charge arrives at base + 3*100, so with now = base +
    /// 250 the timer shows 50.
    /// </summary>
    void RefreshCoolTime()
    {
        if (_currentTable != null)
        { 
            if (Main.instance.myPlayerDataManager.playerData.basicData.summonCloudAltarBaseTime == 0)
            {
                _remainedSummonCount = _currentTable.summonCount;
            }
            else
            {
                _remainedSummonCount = (int)(JWWW.instance.serverTimestamp.GetDuration(Main.instance.myPlayerDataManager.playerData.basicData.summonCloudAltarBaseTime) / _currentTable.summonCooltime);
                _remainedSummonCount = Mathf.Clamp(_remainedSummonCount, 0, _currentTable.summonCount);
            }

            summonCountLabel.text = string.Format("{0} / {1}", _remainedSummonCount, _currentTable.summonCount);

            // At full charges there is nothing to count down, so the timer label is hidden.
            // SetActive is called only when the state changes.
            if (_remainedSummonCount == _currentTable.summonCount)
            {
                if (coolTimelabel.gameObject.activeSelf)
                {
                    coolTimelabel.gameObject.SetActive(false);
                }
            }
            else
            {
                if (!coolTimelabel.gameObject.activeSelf)
                {
                    coolTimelabel.gameObject.SetActive(true);
                }

                long remainTime = Main.instance.myPlayerDataManager.playerData.basicData.summonCloudAltarBaseTime + (_remainedSummonCount + 1) * _currentTable.summonCooltime - JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();
                coolTimelabel.text = string.Format("{0}", JWWW.instance.serverTimestamp.GetRemainingTimeToString(remainTime));
            }
        }
    }
    
    /// <summary>
    /// Order matters: the discount rate must be known before the cost is computed, and the table
    /// must be resolved before RefreshCoolTime and the grid build use it.
    /// </summary>
    public override void Init(object windowInitArg)
    {
        base.Init(windowInitArg);

        EventManager.appliedEventInfo appliedEventInfo = EventManager.instance.GetAppliedEvent(BaseEvent.EventType.DISCOUNT_CLOUDALTARNECTAR);
        // A null eventId means no discount event applies. If the id is missing from
        // buildModeEvent, the banner is hidden again.
        discountEventGo.SetActive(appliedEventInfo.eventId != null);
        if (discountEventGo.activeSelf)
        {
            if (EventManager.instance.buildModeEvent.ContainsKey(appliedEventInfo.eventId))
            {
                discountEvent = EventManager.instance.buildModeEvent[appliedEventInfo.eventId] as DiscountCloudAltarNectar;
                discountEventLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.DiscountEvent_Discount), appliedEventInfo.rate);
            }
            else
            {
                discountEventGo.SetActive(false);
            }
        }

        _cachedCloudAltar = Main.instance.myPlayerDataManager.playerData.bgData.cachedCloudAltar;
        _level = _cachedCloudAltar.bgProductTable.level;

        if (BgTable.instance.bgCloudAltarTables.ContainsKey(_level))
        {
            _currentTable = BgTable.instance.bgCloudAltarTables[_level];
        }
        else
        {
            _currentTable = null;
        }

        if (_currentTable != null)
        {
            // The displayed and charged cost both come from the table's nectar cost, discounted by
            // the applied event's rate.
            _summonCost = EventManager.instance.CalcDiscountedValue(_currentTable.requiredNectar, appliedEventInfo.rate);
            requiredNectarlabel.text = string.Format("{0}", _summonCost);
        }

        _uiDraggablePanel = GetComponentInChildren<UIDraggablePanel>();
        RefreshCoolTime();

        // Existing item components are destroyed first, so calling Init again does not duplicate
        // the list.
        RenriVo.Base.RenriVoUtility.DeleteChildObject(cloudAltarGrid.gameObject, true);
        List<BgCloudAltarItemListTable> cloudAltarItemListTableList = BgTable.instance.GetCloudAltarItemListTableList(_level);
        foreach (BgCloudAltarItemListTable bgItemTable in cloudAltarItemListTableList)
        {
            GameObject cloudAltarItemComponentGo = Instantiate(cloudAltarItemComponentPrefab) as GameObject;
            CloudAltarItemComponent cloudAltarItemComponent = cloudAltarItemComponentGo.GetComponent<CloudAltarItemComponent>();
            cloudAltarItemComponent.Init(bgItemTable.id);

            cloudAltarItemComponent.transform.parent = cloudAltarGrid.gameObject.transform;
            cloudAltarItemComponent.transform.localScale = Vector3.one;
            cloudAltarItemComponent.transform.localPosition = Vector3.zero;
        }
        cloudAltarGrid.repositionNow = true;

        if (_uiDraggablePanel != null)
        {
            // Scrolls the item list back to its start.
            _uiDraggablePanel.SetDragAmount(0f, 0f, false);
        }
    }

    IEnumerator InitDrag()
    {
        // Performs the same scroll reset as Init, but only after yielding one frame.
        yield return null;

        if (_uiDraggablePanel != null)
        {
            _uiDraggablePanel.SetDragAmount(0f, 0f, false);
        }
    }

    public override void Close()
    {
        base.Close();
    }

    public void OnClickSummonButton()
    {
        // The button is disabled at once so repeated taps cannot start a second summon. Each
        // rejection path below re-enables it, and success re-enables it in DidSummonCloudAltar.
        uiButtonSummon.isEnabled = false;

        if (_remainedSummonCount <= 0)
        {
            NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.CloudAltarWindow_NeedSummonCount), 5.0f);
            uiButtonSummon.isEnabled = true;
            return;
        }

        // A cost above the storage capacity can never be paid, so no top-up popup is offered.
        if (_summonCost > Main.instance.myPlayerDataManager.playerData.bgData.totalNectarCapacity)
        {
            NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_NotEnoughNectar), 5.0f);
            uiButtonSummon.isEnabled = true;
            return;
        }

        if (_summonCost > Main.instance.myPlayerDataManager.playerData.bgData.totalNectar)
        {
            // 화수분 부족 경고 팝업
            PopupHelper.instance.NeedResourcePopup(_summonCost - Main.instance.myPlayerDataManager.playerData.bgData.totalNectar, NguiController.CostType.NECTAR, OnClickSummonButton);
            uiButtonSummon.isEnabled = true;
            return;
        }

        // Nectar is deducted locally, then the action log is synced. The summon request is sent
        // only from the sync callback, so the spend is synced before the server summons.
        Main.instance.myPlayerDataManager.playerData.bgData.SpendNectar(_summonCost);
        Main.instance.myPlayerDataManager.SyncActionLogData(DidActionLogSync, true, false, true);
    }

    public void DidActionLogSync(JWWW.WWWItem item)
    {
        // The sync result is not inspected; the summon request is sent whenever the callback runs.
        NetworkManager.instance.RequestCloudAltarSummon(DidSummonCloudAltar);
    }

    public void DidSummonCloudAltar(ServerErrorType errorType, Dictionary<string, object> dicData)
    {
        // Re-enabled before the error check, so the button works again whatever the result.
        uiButtonSummon.isEnabled = true;

        if (errorType != ServerErrorType.SUCCESS)
        {
            return;
        }

        if (dicData != null)
        {
            string summonedItemId = string.Empty;
            if (dicData.ContainsKey("cloudaltar_item_id"))
            {
                summonedItemId = dicData.GetString("cloudaltar_item_id");
            }

            if (dicData.ContainsKey("last_summon_time"))
            {
                long lastSummonTime = dicData.GetLong("last_summon_time");
                // The server's last summon time becomes the new base time, and RefreshCoolTime
                // derives the charge count from it on the next frame.
                Main.instance.myPlayerDataManager.playerData.basicData.summonCloudAltarBaseTime = lastSummonTime;
            }

            // Queued even when the response has no item id, in which case the popup gets an empty
            // string.
            PopupManager.instance.Enqueue<CloudAltarResultPopup>(summonedItemId);
        }

        NguiController.instance.HideProgressDialog(false);
    }

    private void OnClickCloseButton()
    {
        WindowManager.instance.PopWindow();
    }
}
