/*
 * Lists the player's daily missions in a scrollable grid, shows rewarded-versus-total progress and
 * a countdown to the next daily refresh, and handles reward claims and a VIP-only reset. Init
 * syncs the action log and starts a coroutine that builds one component per mission.
 * RefreshDailyMissionWindow destroys the grid children, refreshes the data and rebuilds; it runs
 * after a reset and whenever the countdown reaches zero. A claim goes through DailyMissionData
 * with _isReceiveRewardAllowed blocking overlapping claims. The response updates the clicked
 * component and the counters, then creates inbox items for the experience-stone reward and, once
 * every mission is rewarded, a gem bonus.
 */
using UnityEngine;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

public class DailyMissionWindow : BaseWindow
{
    public UIDraggablePanel draggablePanel;
    public UIGrid componentGrid;
    public GameObject dailyMissionComponentPrefab;

    public GameObject resetButtonGo;

    public UISlider progressSlider;
    public UILabel processLabel;
    public UILabel timeLeftLabel;
    /// <summary>
    /// Local copy of dailyMissionData.localRefreshTime in server-timestamp units. Update adds
    /// 86400000 to both when the countdown runs out, so the window and the data stay in step.
    /// </summary>
    long _refreshTime;
    
    /// <summary>
    /// Component whose reward claim is in flight, read by ResponseDailyMissionReward.
    /// </summary>
    DailyMissionComponent _currDailyMissionComponent;
    /// <summary>
    /// False from the moment a claim is sent until its response is handled.
    /// </summary>
    bool _isReceiveRewardAllowed;

    List<DailyMissionComponent> _dailyMissionComponentList = new List<DailyMissionComponent>();

    #region BaseWindow
    public override void Init(object windowInitArg)
    {
        base.Init(windowInitArg);

        Player.DailyMission.DailyMissionData dailyMissionData = Main.instance.myPlayerDataManager.playerData.dailyMissionData;
        _refreshTime = dailyMissionData.localRefreshTime;

        Player.Vip.VipData vipData = Main.instance.myPlayerDataManager.playerData.vipData;
        int vipGrade = vipData.grade;
        // The reset button shows only while the VIP effect is on, the grade is 3 and no reset has
        // been used; RefreshDailyMissionWindow applies the same test after data changes.
        resetButtonGo.SetActive(vipData.isVipEffectOn && vipGrade == 3 && dailyMissionData.resetCount == 0);

        _isReceiveRewardAllowed = true;

        _currDailyMissionComponent = null;

        // Syncs the action log without a callback; the list below is built from the local data
        // right away.
        Main.instance.myPlayerDataManager.SyncActionLogData(null, true, false, true);

        StartCoroutine(CreateDailyMissionComponent());
    }

    public override void Close()
    {
        base.Close();

        // Destroys the mission components, so the next Init starts from an empty grid.
        RenriVo.Base.RenriVoUtility.DeleteChildObject(componentGrid.gameObject, false);
    }
    #endregion

    public IEnumerator CreateDailyMissionComponent()
    {
        // index is never incremented, so each component name is 0_, 1_ or 2_ according to the
        // mission's state.
        int index = 0;
        int doneCount = 0;

        Player.DailyMission.DailyMissionData dailyMissionData = Main.instance.myPlayerDataManager.playerData.dailyMissionData;

        List<Player.DailyMission.DailyMissionItem> tempList = dailyMissionData.dailyMissionItemList.Values.ToList();
        foreach (var dailyMissionItem in tempList)
        {
            GameObject dailyMissionComponentGo = Instantiate(dailyMissionComponentPrefab) as GameObject;
            // Claimable missions get 0, unfinished ones 1 and rewarded ones 2. A mission that is
            // rewarded but not complete matches no branch and keeps its instantiated name.
            if (dailyMissionItem.isComplete && dailyMissionItem.isRewarded)
            {
                dailyMissionComponentGo.gameObject.name = string.Format("{0}_dmCom", 2 + index);
            }
            else if (dailyMissionItem.isComplete && !dailyMissionItem.isRewarded)
            {
                dailyMissionComponentGo.gameObject.name = string.Format("{0}_dmCom", 0 + index);
            }
            else if (!dailyMissionItem.isComplete && !dailyMissionItem.isRewarded)
            {
                dailyMissionComponentGo.gameObject.name = string.Format("{0}_dmCom", 1 + index);
            }
            dailyMissionComponentGo.transform.parent = componentGrid.transform;
            dailyMissionComponentGo.transform.localPosition = Vector3.zero;
            dailyMissionComponentGo.transform.localScale = Vector3.one;

            DailyMissionComponent dmComponent = dailyMissionComponentGo.GetComponent<DailyMissionComponent>();
            dmComponent.Init(dailyMissionItem);

            if (dailyMissionItem.isRewarded)
            {
                // Progress counts rewarded missions, not merely completed ones. Example: 5
                // missions with 2 rewarded gives a slider value of 0.4 and the text "2/5".
                ++doneCount;
            }

            _dailyMissionComponentList.Add(dmComponent);
        }

        int totalCount = tempList.Count;
        if (totalCount > 0)
        {
            progressSlider.sliderValue = (float)doneCount / (float)totalCount;
            processLabel.text = doneCount + "/" + totalCount;
        }
        else
        {
            progressSlider.sliderValue = 0f;
            processLabel.text = "0/0";
        }

        // The grid is repositioned one frame after the components are instantiated and parented.
        yield return null;

        componentGrid.Reposition();
    }

    /// <summary>
    /// Recomputes the progress bar with the same rule as CreateDailyMissionComponent, without
    /// rebuilding components. An empty mission list leaves the slider and label unchanged.
    /// </summary>
    public void UpdateDoneCount()
    {
        Player.DailyMission.DailyMissionData dailyMissionData = Main.instance.myPlayerDataManager.playerData.dailyMissionData;

        List<Player.DailyMission.DailyMissionItem> tempList = dailyMissionData.dailyMissionItemList.Values.ToList();
        if (tempList.Count > 0)
        {
            int doneCount = 0;
            foreach (var dailyMissionItem in tempList)
            {           
                if (dailyMissionItem.isRewarded)
                {
                    ++doneCount;
                }
            }

            int totalCount = tempList.Count;
            if (totalCount > 0)
            {
                progressSlider.sliderValue = (float)doneCount / (float)tempList.Count;
                processLabel.text = doneCount + "/" + totalCount;
            }
            else
            {
                progressSlider.sliderValue = 0f;
                processLabel.text = "0/0";
            }
        }
    }

    public void RefreshDailyMissionWindow()
    {
        Player.DailyMission.DailyMissionData dailyMissionData = Main.instance.myPlayerDataManager.playerData.dailyMissionData;
        Player.Vip.VipData vipData = Main.instance.myPlayerDataManager.playerData.vipData;

        // Old components are destroyed before the data refresh, and a new set is built at the end.
        // The reset-done system message is shown on every call, including the daily rollover from
        // Update.
        RenriVo.Base.RenriVoUtility.DeleteChildObject(componentGrid.gameObject, false);
        dailyMissionData.RefreshDailyMissionData();

        int resetCount = dailyMissionData.resetCount;
        int vipGrade = vipData.grade;
        resetButtonGo.SetActive(vipData.isVipEffectOn && vipGrade == 3 && resetCount == 0);

        draggablePanel.SetDragAmount(0f, 0f, false);
        UpdateDoneCount();

        NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.DailyMissionWindow_ResetSystemMessage), 5.0f);

        StartCoroutine(CreateDailyMissionComponent());         
    }

    void Update()
    {
        // While time remains, the label shows the countdown. Once it reaches zero, both refresh
        // times move forward one period and the whole window is rebuilt.
        long remainTime = _refreshTime - JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();
        if (remainTime > 0)
        {
            timeLeftLabel.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildLeaderBoardWindow_RemainTime) +  " " +
                JWWW.instance.serverTimestamp.GetRemainingTimeToString(remainTime);
        }
        else
        {
            Player.DailyMission.DailyMissionData dailyMissionData = Main.instance.myPlayerDataManager.playerData.dailyMissionData;
            // If the stored time is more than one period behind, the remaining time stays
            // non-positive after this step, so the rebuild repeats on following frames until the
            // time is ahead of the server clock.
            _refreshTime += 86400000;
            dailyMissionData.localRefreshTime += 86400000;
            RefreshDailyMissionWindow();
        }
    }

    #region UI Event Callback
    void OnClickCloseButton()
    {
        WindowManager.instance.PopWindow();
    }

    void OnClickResetButton()
    {
        // The data layer performs the reset, and its callback rebuilds the window so the new
        // missions and the hidden reset button are shown.
        Main.instance.myPlayerDataManager.playerData.dailyMissionData.ResetDailyMission(ResponseDailyMission);
    }

    private void ResponseDailyMission()
    {
        RefreshDailyMissionWindow();
    }

    public void OnClickReceiveRewardButton(DailyMissionComponent dailyMissionComponent)
    {
        Player.DailyMission.DailyMissionData dailyMissionData = Main.instance.myPlayerDataManager.playerData.dailyMissionData;
        // Only completed missions can be claimed, and only when no other claim is waiting for its
        // response.
        if (_isReceiveRewardAllowed && dailyMissionComponent.dailyMissionItem.isComplete)
        {
            _isReceiveRewardAllowed = false;
            Player.DailyMission.DailyMissionType dailyMissionType = dailyMissionComponent.dailyMissionItem.dailyMissionType;
            dailyMissionData.RequestDailyMissionReward(dailyMissionType, ResponseDailyMissionReward);
            _currDailyMissionComponent = dailyMissionComponent;
        }
    }

    /// <summary>
    /// Marks the claimed component, updates progress, then creates inbox items locally for the
    /// rewards; a null component means there is no claim to finish.
    /// </summary>
    private void ResponseDailyMissionReward(Player.DailyMission.DailyMissionType dailyMissionType)
    {
        if (_currDailyMissionComponent == null)
        {
            return;
        }

        _currDailyMissionComponent.SetComponentState();

        UpdateDoneCount();
        Player.DailyMission.DailyMissionData dailyMissionData = Main.instance.myPlayerDataManager.playerData.dailyMissionData;
        
        Player.Inbox.InboxItem inboxItem =
            Main.instance.myPlayerDataManager.playerData.inboxData.CreateInboxItem(Player.Inbox.InboxItemType.EXP_STONE, false, true, 0);
        if (inboxItem != null)
        {
            // Title and message store the names of the localization enum values, not localized
            // text.
            inboxItem.title = LocalizationSystem.LocalizationType.DailyMission_RewardTitle.ToString();
            inboxItem.message = LocalizationSystem.LocalizationType.DailyMission_RewardDesc.ToString();
            // The mail expires the configured default time after the current server time.
            inboxItem.expirationTime = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() + ConfigDataTable.instance.defaultTime;

            int grade = 0;
            // Maps the reward type to an experience-stone grade of 1 to 6; any other type leaves
            // grade 0.
            switch (_currDailyMissionComponent.dailyMissionItem.dailyMissionRewardType)
            {
                case Player.DailyMission.DailyMissionRewardType.EXPSTONE_GRADE1:
                    grade = 1;
                    break;
                case Player.DailyMission.DailyMissionRewardType.EXPSTONE_GRADE2:
                    grade = 2;
                    break;
                case Player.DailyMission.DailyMissionRewardType.EXPSTONE_GRADE3:
                    grade = 3;
                    break;
                case Player.DailyMission.DailyMissionRewardType.EXPSTONE_GRADE4:
                    grade = 4;
                    break;
                case Player.DailyMission.DailyMissionRewardType.EXPSTONE_GRADE5:
                    grade = 5;
                    break;
                case Player.DailyMission.DailyMissionRewardType.EXPSTONE_GRADE6:
                    grade = 6;
                    break;
            }
            (inboxItem as Player.Inbox.InboxItemExpStone).grade = grade.ToString();
            (inboxItem as Player.Inbox.InboxItemExpStone).count = dailyMissionData.GetRewardCountByType(dailyMissionType);
        }

        // After the last mission is rewarded, a bonus gem mail with the configured gem count is
        // added on top of the experience stone.
        if (dailyMissionData.isRewardedAll)
        {
            int gemCount = ConfigDataTable.instance.dailyMissionCompleteRewardGem;
            inboxItem = Main.instance.myPlayerDataManager.playerData.inboxData.CreateInboxItem(Player.Inbox.InboxItemType.GEM, false, true, gemCount);
            if (inboxItem != null)
            {
                inboxItem.title = LocalizationSystem.LocalizationType.DailyMission_CompleteRewardTitle.ToString();
                inboxItem.message = LocalizationSystem.LocalizationType.DailyMission_CompleteRewardDesc.ToString();
                inboxItem.expirationTime = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() + ConfigDataTable.instance.defaultTime;
            }
        }


        // Claims are allowed again only after both inbox items are created.
        _isReceiveRewardAllowed = true;
        NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.DailyMissionWindow_ReceiveReward), 5.0f);
    }

    #endregion
}
