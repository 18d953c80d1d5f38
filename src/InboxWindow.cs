/*
 * Drives a window with three tabs: the player's inbox of claimable rewards, a list of event and
 * notice banners, and a recommendation panel where a player enters another player's nickname and
 * sees reward tiers. Only one tab is shown at a time. Each tab handler returns early if its own
 * panel is already active, hides the others, then rebuilds its content from player data, the event
 * manager or a server call. Claiming an inbox item goes from OnClickReceiveButton through
 * AddInboxItemToPlayerData, which either opens the item at once or queues a confirmation popup,
 * and ends in OnInboxOpen, which removes the row or reports the error. Each row's completion
 * callback is kept in a dictionary keyed by row, and both Init and Close clear it so callbacks
 * from one opening do not carry into the next.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using RenriVo.GUI.Components.ListComponent;
using RenriVo.GUI.BaseSystem;
using RenriVo.Manager;
using RenriVo.Base.Event;
using RenriVo.AssistantSystem.J;
using RenriVo.Base;
using RenriVo.Controller;
using RenriVo.GUI.Components;
using RenriVo.GUI.Hud;
using RenriVo.GUI.Popup;

namespace RenriVo.GUI.Windows;

public class InboxWindow : BaseWindow {
    /// <summary>
    /// Minimum number of rows the inbox grid shows. With fewer real items the rest are filled with
    /// empty placeholder rows: 2 items give 2 real rows plus 2 placeholders, while 6 items give 6
    /// rows and no placeholders.
    /// </summary>
    private const int MAX_COUNT = 4;

    public UICheckbox InboxTabButton;
    public UICheckbox RecommendTabButton;

    public GameObject inboxTab;
    public GameObject eventTab;
    public GameObject newEventIcon;
    public GameObject recommenderTab;

    public UIDraggablePanel inboxItemDraggablePanel;
    public UIGrid inboxItemListGrid;
    public GameObject inboxListComponentPrefab;
    public GameObject emptyNoticeLabelGo;
    public GameObject emptyEventLabelGo;

    public GameObject eventListComponent;
    public UIGrid eventItemListGrid;

    public GameObject RenaPanel;
    public GameObject InputPanel;
    public GameObject ResultPanel;

    public UILabel recommendationCount;
    public UILabel defaultRewardDesc;
    public UILabel bonusRewardDesc;
    public UIInput inputNickName;
    public UILabel inputRewardGemCount;
    public GameObject submitButton;
    public GameObject nicknameInputGo;
    public GameObject rewardCompleteTextGo;
    /// <summary>
    /// The reward-tier arrays below are indexed in step with the "recommendGrade{n}" keys read in
    /// InitInputField, with index 0 holding grade 1.
    /// </summary>
    public GameObject[] rewardsCompleteImageGo;
    public UILabel[] rewardsConditionLabel;
    public GameObject[] rewardGemGo;
    public UILabel[] rewardsGemCountLabel;
    public GameObject[] rewardVoucherGo;
    public GameObject[] progressbarRewardGemGo;
    public GameObject[] progressbarHeroVoucherGo;
    public UILabel[] rewardsHeroLabel;
    public UISlider AchievementProgressBar;
    public UILabel[] progressBarRewardsConditionLabel;
    
    /// <summary>
    /// Server timestamp of the last successful recommendation fetch. A value of 0 means nothing has
    /// been fetched yet or a submit has cleared the cache, and either case forces a new request
    /// when the recommender tab opens.
    /// </summary>
    private long _recommenderConnectedTime = 0;
    private List<InboxListComponent> _inboxComponentList = new List<InboxListComponent>();
    /// <summary>
    /// Snapshot of inbox items taken from player data each time the inbox tab is built. If it is
    /// null, the tab is shown without its rows being rebuilt.
    /// </summary>
    private List<Player.Inbox.InboxItem> _inboxItemList;

    private List<EventItem> _eventItemList = new List<EventItem>();
    /// <summary>
    /// One banner in the event tab. It holds the image to show, the market-specific link from
    /// GetEventLink (which may be null) and the sort key used to order banners ascending.
    /// </summary>
    public struct EventItem
    {
        public string imageUrl;
        public string link;
        public int order;
    }

    //Each Open callback to 1 inbox item
    private Dictionary<InboxListComponent, InboxOpenCompleteDelegate> _inboxComponentCallbackList = new Dictionary<InboxListComponent, InboxOpenCompleteDelegate>();
    /// <summary>
    /// Signature of the per-row callback. A row passes it to OnClickReceiveButton, and it is
    /// invoked once handling of that row's claim has finished.
    /// </summary>
    public delegate void InboxOpenCompleteDelegate();
    /// <summary>
    /// Hides the recommender tab and its button when the server message turns recommendations off.
    /// It then empties the callback dictionary before any row exists, shows the inbox tab and sets
    /// the new-event marker.
    /// </summary>
    public override void Init(object windowInitArg) {
        base.Init(windowInitArg);

        if (!JWWW.instance.serverMessage.recommendFlag) {
            recommenderTab.SetActive(false);
            RecommendTabButton.gameObject.SetActive(false);
        }

        _inboxComponentCallbackList.Clear();

        OnClickInboxTabButton();
        // The marker reflects whether the event manager reports a new event at the moment the
        // window opens.
        SetNewEventFlag(EventManager.instance.isNewEventExist);
    }

    /// <summary>
    /// Destroys all rows, deactivates the inbox and event tabs, resets the scroll and drops pending
    /// row callbacks. Deactivating the inbox tab matters, because the guard in
    /// OnClickInboxTabButton would otherwise make the next Init skip rebuilding the rows.
    /// </summary>
    public override void Close() {
        base.Close();

        DestroyAllInboxComponent();
        inboxTab.SetActive(false);
        eventTab.SetActive(false);
        // The scroll is reset so the next opening starts at the top of the list.
        inboxItemDraggablePanel.SetDragAmount(0f, 0f, false);
        _inboxComponentCallbackList.Clear();
    }

    /// <summary>
    /// Builds the inbox rows from player data. Existing rows are destroyed first and the scroll is
    /// reset. Real rows are then created in list order and padded with placeholder rows up to
    /// MAX_COUNT, and the grid is repositioned only when there is at least one item.
    /// </summary>
    public void OnClickInboxTabButton() {
        //To prevent calling function from checkbox logic itself when opened window. If Don't do this, It will get infinite loop since
        //the checkbox triggers this function.
        if(inboxTab.activeInHierarchy) {
            return;
        }

        // Setting isChecked in code keeps the checkbox in step when the tab is opened from Init
        // rather than by a click.
        InboxTabButton.isChecked    = true;
        inboxTab.SetActive(true);
        eventTab.SetActive(false);
        recommenderTab.SetActive(false);

        _inboxItemList = Main.instance.myPlayerDataManager.playerData.inboxData.GetInboxItemList();
        // Returning here leaves the tab active but keeps whatever rows were already there; the
        // empty label is not touched.
        if(_inboxItemList == null) {
            return;
        }

        DestroyAllInboxComponent();
        inboxItemDraggablePanel.SetDragAmount(0f, 0f, false);

        if(_inboxItemList.Count == 0) {
            emptyNoticeLabelGo.SetActive(true);
        }
        else {
            emptyNoticeLabelGo.SetActive(false);

            if(_inboxItemList.Count < MAX_COUNT) {
                //Create Inbox Component
                for(int i = 0; i < _inboxItemList.Count; ++i) {
                    CreateInboxComponent(_inboxItemList[i]);
                }

                //Create Empty Inbox Component
                for(int i = _inboxItemList.Count; i < MAX_COUNT; ++i) {
                    CreateInboxComponent(null);
                }
            }
            else {
                //Create Inbox Component
                for(int i = 0; i < _inboxItemList.Count; ++i) {
                    CreateInboxComponent(_inboxItemList[i]);
                }
            }

            // Reposition lays the newly parented rows out in grid cells. Without it they would all
            // sit at the position set in CreateInboxComponent.
            inboxItemListGrid.Reposition();
        }
    }

    /// <summary>
    /// Instantiates one row under the grid and keeps it only if its Init accepts the item. A null
    /// item produces a placeholder row when Init accepts it, and a rejected row is destroyed at
    /// once. If the prefab has no InboxListComponent, the object stays in the grid but is not
    /// tracked in _inboxComponentList.
    /// </summary>
    private void CreateInboxComponent(Player.Inbox.InboxItem inboxItem) {
        GameObject go = Instantiate(inboxListComponentPrefab) as GameObject;
        go.transform.parent = inboxItemListGrid.transform;
        // Scale and position are set after parenting, so they are expressed in the grid's local
        // space.
        go.transform.localScale = Vector3.one;
        go.transform.localPosition = new Vector3(0.0f, 0.0f, -1.0f);

        InboxListComponent componentController = go.GetComponent<InboxListComponent>();
        if(componentController == null) {
            return;
        }

        if (componentController.Init(inboxItem)) {
            _inboxComponentList.Add(componentController);
        }
        else {
            Destroy(go);
            go = null;
        }
    }

    /// <summary>
    /// Checks storage-bound items before opening them and sends every item type to its Open call,
    /// with OnInboxOpen as the result handler. Paths that show a popup instead of opening call
    /// NotifyOpenCompleteToInboxComponent immediately, so the row's callback runs before the player
    /// answers; confirming later opens the item through OnClickOkButton. Null items and the NONE
    /// type do nothing, and the row's callback stays registered.
    /// </summary>
    private void AddInboxItemToPlayerData(Player.Inbox.InboxItem inboxItem) {
        if(inboxItem == null) return;

        //Check Storage Limit
        switch(inboxItem.type) {
            case Player.Inbox.InboxItemType.GOLD:
                Player.Inbox.InboxItemGold goldItem = inboxItem as Player.Inbox.InboxItemGold;

                int totalGOldCapacity = Main.instance.myPlayerDataManager.playerData.bgData.totalGoldCapacity;
                int currentProductionTotalGold = Main.instance.myPlayerDataManager.playerData.bgData.totalGold;
                // This is free storage space: a capacity of 10000 with 9000 held gives 1000.
                int currentDailyTotalGold = totalGOldCapacity - currentProductionTotalGold;

                // A full store shows a message and does not open the item. The row is notified
                // first so it stops waiting.
                if (Main.instance.myPlayerDataManager.playerData.bgData.isGoldStorageFull) {
                    NotifyOpenCompleteToInboxComponent(inboxItem);
                    
                    PopupManager.instance.ShowMessageOK(
                        LocalizationSystem.LocalizationType.InboxPopup_Title ,
                        LocalizationSystem.LocalizationType.InboxPopup_GoldStorageMax);
                }
                else if(currentDailyTotalGold < goldItem.count) {
                    // The item is larger than the free space, for example 1,500 gold against 1,000
                    // free. The popup shows 1,500 and the overflow of 500 with thousands
                    // separators, and passes the item as the confirm argument so OnClickOkButton
                    // can open it anyway.
                    TwoButtonPopup.InitArguments data = new TwoButtonPopup.InitArguments();
                    data.titleText = LocalizationSystem.LocalizationTable.instance.GetString (LocalizationSystem.LocalizationType.InboxPopup_Title);
                    data.descText = string.Format (LocalizationSystem.LocalizationTable.instance.GetString (LocalizationSystem.LocalizationType.InboxPopup_NoGoldStorage), goldItem.count.ToString("#,0"), (goldItem.count - currentDailyTotalGold).ToString("#,0"));
                    data.resourceType = BasePopup.ResourceType.NONE;
                    data.firstButtonArg = goldItem;
                    data.firstButtonText = LocalizationSystem.LocalizationTable.instance.GetString (LocalizationSystem.LocalizationType.Popup_Confirm);
                    data.firstButtonClickHandler = OnClickOkButton;
                    data.secondButtonText = LocalizationSystem.LocalizationTable.instance.GetString (LocalizationSystem.LocalizationType.Popup_Cancel);
                    data.secondButtonClickHandler = OnClickCancelButton;
                    
                    PopupManager.instance.Enqueue<TwoButtonPopup> (data, BasePopup.PopupType.NORMAL);
                    NotifyOpenCompleteToInboxComponent(inboxItem);
                }
                else {
                    // The item fits in the free space, so it is opened straight away and
                    // OnInboxOpen handles the result.
                    goldItem.Open(OnInboxOpen);
                }
                break;
            // Nectar goes through the same three-way check as gold, using nectar capacity, amount
            // and the full flag.
            case Player.Inbox.InboxItemType.NECTAR:
                Player.Inbox.InboxItemNectar nectarItem = inboxItem as Player.Inbox.InboxItemNectar;

                int totalNectarCapacity = Main.instance.myPlayerDataManager.playerData.bgData.totalNectarCapacity;
                int currentTotalNectar = Main.instance.myPlayerDataManager.playerData.bgData.totalNectar;
                int currentDailyTotalNectar = totalNectarCapacity - currentTotalNectar;

                if (Main.instance.myPlayerDataManager.playerData.bgData.isNectarStorageFull) {
                    NotifyOpenCompleteToInboxComponent(inboxItem);

                    PopupManager.instance.ShowMessageOK(
                        LocalizationSystem.LocalizationType.InboxPopup_Title ,
                        LocalizationSystem.LocalizationType.InboxPopup_NectarStorageMax);
                }
                else if(currentDailyTotalNectar < nectarItem.count) {
                    TwoButtonPopup.InitArguments data = new TwoButtonPopup.InitArguments();
                    data.titleText = LocalizationSystem.LocalizationTable.instance.GetString (LocalizationSystem.LocalizationType.InboxPopup_Title);
                    data.descText = string.Format (LocalizationSystem.LocalizationTable.instance.GetString (LocalizationSystem.LocalizationType.InboxPopup_NoNectarStorage), nectarItem.count.ToString("#,0"), (nectarItem.count - currentDailyTotalNectar).ToString("#,0"));
                    data.resourceType = BasePopup.ResourceType.NONE;
                    data.firstButtonArg = nectarItem;
                    data.firstButtonText = LocalizationSystem.LocalizationTable.instance.GetString (LocalizationSystem.LocalizationType.Popup_Confirm);
                    data.firstButtonClickHandler = OnClickOkButton;
                    data.secondButtonText = LocalizationSystem.LocalizationTable.instance.GetString (LocalizationSystem.LocalizationType.Popup_Cancel);
                    data.secondButtonClickHandler = OnClickCancelButton;

                    PopupManager.instance.Enqueue<TwoButtonPopup> (data, BasePopup.PopupType.NORMAL);
                    NotifyOpenCompleteToInboxComponent(inboxItem);
                }
                else {
                    nectarItem.Open(OnInboxOpen);
                }
                break;
            case Player.Inbox.InboxItemType.GEM:
                Player.Inbox.InboxItemGem gemItem = inboxItem as Player.Inbox.InboxItemGem;

                gemItem.Open(OnInboxOpen);
                break;
            case Player.Inbox.InboxItemType.EXP_STONE:
                Player.Inbox.InboxItemExpStone expStoneItem = inboxItem as Player.Inbox.InboxItemExpStone;

                expStoneItem.Open(OnInboxOpen);
                break;
            case Player.Inbox.InboxItemType.EQUIPMENT:
                Player.Inbox.InboxItemEquipment equipItem = inboxItem as Player.Inbox.InboxItemEquipment;

                // Equipment and both voucher types record their tid in PlayerPrefs before opening,
                // so the id is listed as new equipment. SetPlayerPrefs skips this while the
                // inventory is full.
                SetPlayerPrefs(equipItem.tid);
                equipItem.Open(OnInboxOpen);
                break;
            case Player.Inbox.InboxItemType.WEAPON_VOUCHER:
                Player.Inbox.InboxItemWeaponVoucher weaponVoucherItem = inboxItem as Player.Inbox.InboxItemWeaponVoucher;

                SetPlayerPrefs(weaponVoucherItem.tid);

                weaponVoucherItem.Open(OnInboxOpen);
                break;
            case Player.Inbox.InboxItemType.ARMOR_VOUCHER:
                Player.Inbox.InboxItemArmorVoucher armorVoucherItem = inboxItem as Player.Inbox.InboxItemArmorVoucher;

                SetPlayerPrefs(armorVoucherItem.tid);

                armorVoucherItem.Open(OnInboxOpen);
                break;
            case Player.Inbox.InboxItemType.TROOP_PACKAGE:
                Player.Inbox.InboxItemTroopPackage troopPackageItem = inboxItem as Player.Inbox.InboxItemTroopPackage;

                troopPackageItem.Open(OnInboxOpen);
                break;
            case Player.Inbox.InboxItemType.HERO_VOUCHER:
                Player.Inbox.InboxItemHeroVoucher heroVoucherItem = inboxItem as Player.Inbox.InboxItemHeroVoucher;

                heroVoucherItem.Open(OnInboxOpen);
                break;
            case Player.Inbox.InboxItemType.BOOSTING:
                Player.Inbox.InboxItemBoosting boostingItem = inboxItem as Player.Inbox.InboxItemBoosting;

                TwoButtonPopup.InitArguments data1 = new TwoButtonPopup.InitArguments();
                // The coupon duration is formatted as a short remaining-time string for the popup
                // text.
                string hms = JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(boostingItem.boostingTable.duration);

                // A building or troop coupon gets its own text only when the player's current
                // coupon of that type has already expired, meaning its expiry is before the
                // server's current time. Every other case, including an active coupon of the same
                // type, uses the duplicate text. In all cases the same confirm/cancel popup is
                // queued.
                if(boostingItem.boostingTable.type == Player.Boosting.BoostingCouponType.BG_QC 
                    && Main.instance.myPlayerDataManager.playerData.boostingData.GetBoostingCouponExpiredTimeByType(Player.Boosting.BoostingCouponType.BG_QC) < JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
                {
                    data1.titleText = LocalizationSystem.LocalizationTable.instance.GetString (LocalizationSystem.LocalizationType.VoucherPopup_Building_Title);
                    data1.descText = string.Format (LocalizationSystem.LocalizationTable.instance.GetString (LocalizationSystem.LocalizationType.VoucherPopup_Building_Desc), hms, boostingItem.boostingTable.rate);
                }
                else if(boostingItem.boostingTable.type == Player.Boosting.BoostingCouponType.TROOP_QC 
                    && Main.instance.myPlayerDataManager.playerData.boostingData.GetBoostingCouponExpiredTimeByType(Player.Boosting.BoostingCouponType.TROOP_QC) < JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
                {
                    data1.titleText = LocalizationSystem.LocalizationTable.instance.GetString (LocalizationSystem.LocalizationType.VoucherPopup_Troop_Title);
                    data1.descText = string.Format (LocalizationSystem.LocalizationTable.instance.GetString (LocalizationSystem.LocalizationType.VoucherPopup_Troop_Desc), hms, boostingItem.boostingTable.rate);
                }
                else {
                    data1.titleText = LocalizationSystem.LocalizationTable.instance.GetString (LocalizationSystem.LocalizationType.VoucherPopup_Duplicate_Title);
                    data1.descText = LocalizationSystem.LocalizationTable.instance.GetString (LocalizationSystem.LocalizationType.VoucherPopup_Duplicate_Desc);
                }

                data1.resourceType = BasePopup.ResourceType.NONE;
                // Confirming opens the coupon through OnClickOkButton. Cancelling only closes the
                // popup and leaves the item in the inbox.
                data1.firstButtonArg = boostingItem;
                data1.firstButtonText = LocalizationSystem.LocalizationTable.instance.GetString (LocalizationSystem.LocalizationType.Popup_Confirm);
                data1.firstButtonClickHandler = OnClickOkButton;
                data1.secondButtonText = LocalizationSystem.LocalizationTable.instance.GetString (LocalizationSystem.LocalizationType.Popup_Cancel);
                data1.secondButtonClickHandler = OnClickCancelButton;

                PopupManager.instance.Enqueue<TwoButtonPopup> (data1, BasePopup.PopupType.NORMAL);
                // As with the storage popups, the row is notified right away so it does not wait
                // for the popup answer.
                NotifyOpenCompleteToInboxComponent(inboxItem);
                break;
            case Player.Inbox.InboxItemType.HERO_GIFT:
                Player.Inbox.InboxItemHeroGift heroGiftItem = inboxItem as Player.Inbox.InboxItemHeroGift;

                heroGiftItem.Open(OnInboxOpen);
                break;
            case Player.Inbox.InboxItemType.SPMISSION_TICKET:
                Player.Inbox.InboxItemSpMissionTicket spMissionTicketItem = inboxItem as Player.Inbox.InboxItemSpMissionTicket;

                spMissionTicketItem.Open(OnInboxOpen);
                break;
            case Player.Inbox.InboxItemType.NONE:
            default:
                break;
        }
    }

    /// <summary>
    /// Result handler for every Open call. On success it shows a receive message and destroys the
    /// item's row without running the row's callback. On failure it maps the error to a message, or
    /// to the hero slot popup for a failed summon, and then notifies the row so it can reset.
    /// </summary>
    private void OnInboxOpen(Player.Inbox.InboxItem inboxItem, bool isOpenSuccess, Player.Inbox.InboxItemOpenError errorType) {
        if(isOpenSuccess) {
            NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_InboxItemReceive));
            DeleteInboxComponent(inboxItem);
        }
        else {
            switch(errorType) {
                case Player.Inbox.InboxItemOpenError.INSUFFICIENT_GOLD_STORAGE:
                    NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.InboxPopup_GoldStorageMax));
                    break;
                case Player.Inbox.InboxItemOpenError.INSUFFICIENT_NECTAR_STORAGE:
                    NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.InboxPopup_NectarStorageMax));
                    break;
                case Player.Inbox.InboxItemOpenError.INVALID_INBOX_ITEM:
                    NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_InboxObjectNotFound));
                    break;
                case Player.Inbox.InboxItemOpenError.EXPIRED:
                    NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_InboxObjectExpired));
                    break;
                case Player.Inbox.InboxItemOpenError.HERO_SUMMON_FAILED:
                    NguiController.instance.ShowNotEnoughHeroSlotPopup(1,null);
                    break;
                case Player.Inbox.InboxItemOpenError.INSUFFICIENT_SPMISSION_KEY:
                    // This message and the hero slot warning below pass 5.0 as an extra duration
                    // argument; the other messages pass none.
                    NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ServerError_SpecialMissionTicketFull),5.0f);
                    break;
                case Player.Inbox.InboxItemOpenError.HERO_SUMMON_FAILED_MAX:
                    NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.MyHeroWindow_PurchaseHeroSlotWarning), 5.0f);
                    break;
                default:
                    NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_InboxOpenFailed));
                    break;
            }

            NotifyOpenCompleteToInboxComponent(inboxItem);
        }
    }

    /// <summary>
    /// Finds the row for the item by id, runs its registered callback and removes it, so a second
    /// notification for the same row does nothing. A matching row without a registered callback is
    /// skipped and the search goes on. Only the first matching row with a callback is handled.
    /// </summary>
    private void NotifyOpenCompleteToInboxComponent(Player.Inbox.InboxItem inboxItem) {
        if(inboxItem == null) return;

        for(int i = 0; i < _inboxComponentList.Count; ++i) {
            if(_inboxComponentList[i].cachedInboxItem.id == inboxItem.id) {
                InboxListComponent target = _inboxComponentList[i];
                if(_inboxComponentCallbackList.ContainsKey(target)) {
                    _inboxComponentCallbackList[target]();

                    _inboxComponentCallbackList.Remove(target);

                    break;
                }
            }
        }
    }

    /// <summary>
    /// Removes the row for a claimed item and closes the gap without rebuilding the grid. If fewer
    /// than 4 rows remain, a placeholder is appended and the grid repositions. Otherwise, if the
    /// removed index was below MAX_COUNT, each later row moves up one cell; if not, each earlier
    /// row moves down one cell. For example, 6 rows with index 1 removed leaves 5, and rows from
    /// index 1 on move up; removing index 5 instead moves rows 0 to 4 down.
    /// </summary>
    private void DeleteInboxComponent(Player.Inbox.InboxItem inboxItem)
    {
        InboxListComponent target = null;
        int targetIndex = 0;

        for (; targetIndex < _inboxComponentList.Count; ++targetIndex)
        {
            if (_inboxComponentList[targetIndex].cachedInboxItem.id == inboxItem.id)
            {
                target = _inboxComponentList[targetIndex];
                break;
            }
        }

        // Row spacing, so rows shift by exactly one cell.
        float height = inboxItemListGrid.cellHeight;

        if (target != null)
        {
            // Detaching before Destroy takes the row out of the grid's children right away, since
            // Unity applies Destroy only at the end of the frame.
            target.transform.parent = null;
            Destroy(target.gameObject);

            _inboxComponentList.Remove(target);
        }

        if (_inboxComponentList.Count < 4)
        {
            CreateInboxComponent(null);
            inboxItemListGrid.repositionNow = true;
            inboxItemDraggablePanel.ResetPosition();
        }
        else if (targetIndex >= 0 && targetIndex < MAX_COUNT)
        {
            for (int i = targetIndex; i < _inboxComponentList.Count; i++)
            {
                _inboxComponentList[i].transform.localPosition += new Vector3(0, height, 0);
            }
        }
        else
        {
            for (int i = 0; i < targetIndex; i++)
            {
                _inboxComponentList[i].transform.localPosition -= new Vector3(0, height, 0);
            }
        }
          
        // The HUD inbox counter is refreshed after each removal. The empty label comes back once
        // no rows, placeholders included, are left.
        NguiController.instance.buildHud.GetComponent<BuildHud>().CheckInboxCount();
        if (_inboxComponentList.Count == 0)
        {
            emptyNoticeLabelGo.SetActive(true);
        }
    }

    /// <summary>
    /// Deletes every child of the grid, not only the tracked rows, empties the list and flags the
    /// grid to lay out again on its next update.
    /// </summary>
    private void DestroyAllInboxComponent() {
        RenriVo.Base.RenriVoUtility.DeleteChildObject(inboxItemListGrid.gameObject, true);

        _inboxComponentList.Clear();

        inboxItemListGrid.repositionNow = true;
    }

    /// <summary>
    /// Switches to the event tab and asks the event manager for notices. The list is built in
    /// CreateNoticeEventList once the fetch calls back.
    /// </summary>
    public void OnClickEventTabButton() {
        //To prevent calling function from checkbox logic itself when opened window. If Don't do this, It will get infinite loop since
        //the checkbox triggers this function.
        if(eventTab.activeInHierarchy) {
            return;
        }

        // Only the inbox checkbox is cleared here.
        InboxTabButton.isChecked = false;

        inboxTab.SetActive(false);
        eventTab.SetActive(true);
        recommenderTab.SetActive(false);

        EventManager.instance.FetchNoticeList(CreateNoticeEventList);
    }

    /// <summary>
    /// Shows the new-event marker exactly when the flag is true.
    /// </summary>
    public void SetNewEventFlag(bool isNewEvent) {
        if (isNewEvent) {
            newEventIcon.SetActive(true);
        }
        else {
            newEventIcon.SetActive(false);
        }
    }

    /// <summary>
    /// Collects banners from the shop, build-mode, battle, hero and special-offer event tables,
    /// skipping any event whose image URL is null or empty. It sorts them by order ascending and
    /// builds the event list from them. List.Sort is not stable, so banners with equal order can
    /// appear in any relative order.
    /// </summary>
    public void GetImageListFromEventManager () {
        // The list is cleared first so repeated calls do not duplicate banners.
        _eventItemList.Clear ();
        // shop
        foreach (KeyValuePair<string, BaseEvent> item in EventManager.instance.shopEvent) {
            string imgUrl = item.Value.img;
            // The link depends on the market type and can be null; the banner is still added.
            string link = GetEventLink (item.Value);
            int order = item.Value.order;
            if (imgUrl != null && imgUrl.Length > 0)
            {
                EventItem eventItem = new EventItem ();
                eventItem.imageUrl = imgUrl;
                eventItem.link = link;
                eventItem.order = order;
                _eventItemList.Add (eventItem);
            }
        }
        //buildMode
        foreach (KeyValuePair<string, BaseEvent> item in EventManager.instance.buildModeEvent) {
            string imgUrl = item.Value.img;
            string link = GetEventLink (item.Value);
            int order = item.Value.order;
            if (imgUrl != null && imgUrl.Length > 0)
            {
                EventItem eventItem = new EventItem ();
                eventItem.imageUrl = imgUrl;
                eventItem.link = link;
                eventItem.order = order;
                _eventItemList.Add (eventItem);
            }
        }     
        //battle
        foreach (KeyValuePair<string, BaseEvent> item in EventManager.instance.battleEvent) {
            string imgUrl = item.Value.img;
            string link = GetEventLink (item.Value);
            int order = item.Value.order;
            if (imgUrl != null && imgUrl.Length > 0)
            {
                EventItem eventItem = new EventItem ();
                eventItem.imageUrl = imgUrl;
                eventItem.link = link; 
                eventItem.order = order;
                _eventItemList.Add (eventItem);
            }
        }         
        //hero
        foreach (KeyValuePair<string, BaseEvent> item in EventManager.instance.heroEvent) {
            string imgUrl = item.Value.img;
            string link = GetEventLink (item.Value);
            int order = item.Value.order;
            if (imgUrl != null && imgUrl.Length > 0)
            {
                EventItem eventItem = new EventItem ();
                eventItem.imageUrl = imgUrl;
                eventItem.link = link;
                eventItem.order = order;
                _eventItemList.Add (eventItem);
            }
        }
        //Special Offers
        foreach (KeyValuePair<string, BaseEvent> item in EventManager.instance.specialOffer) {
            string imgUrl = item.Value.img;
            string link = GetEventLink (item.Value);
            int order = item.Value.order;
            if (imgUrl != null && imgUrl.Length > 0)
            {
                EventItem eventItem = new EventItem ();
                eventItem.imageUrl = imgUrl;
                eventItem.link = link;
                eventItem.order = order;
                _eventItemList.Add (eventItem);
            }
        }

        //sort
        if(_eventItemList.Count > 0)
        {
            // The sort is ascending: orders 3, 1, 2 become 1, 2, 3.
            _eventItemList.Sort((EventItem cmp1, EventItem cmp2)=>{ return cmp1.order.CompareTo(cmp2.order); } );
        }

        CreateEventList ();
    }

    /// <summary>
    /// Callback for FetchNoticeList, also called from Update when notices expire. It clears the
    /// grid's children and shows the empty label when there are no notices; otherwise it creates
    /// one component per notice in list order.
    /// </summary>
    private void CreateNoticeEventList() {
        RenriVo.Base.RenriVoUtility.DeleteChildObject(eventItemListGrid.gameObject, false);

        if(EventManager.instance.noticeList.Count == 0) {
            emptyEventLabelGo.SetActive(true);
            return;
        }
        emptyEventLabelGo.SetActive(false);
        
        for(int i = 0; i < EventManager.instance.noticeList.Count; ++i) {
            CreateNoticeEventComponent(EventManager.instance.noticeList[i]);
        }
        
        eventItemListGrid.repositionNow = true;
        // The scroll is reset one frame later through RefreshList, after the grid has had a chance
        // to reposition.
        StartCoroutine(RefreshList(eventItemListGrid.transform.parent));
    }

    /// <summary>
    /// Creates a notice row from the shared event prefab. The row is initialised before parenting,
    /// then placed at the grid origin with unit scale so the grid can lay it out.
    /// </summary>
    private void CreateNoticeEventComponent(EventManager.NoticeEvent notice)
    {
        GameObject eventGameObject = Instantiate(eventListComponent) as GameObject;
        NoticeEventListComponent controller = eventGameObject.GetComponent<NoticeEventListComponent>();
        controller.Init(notice);
        
        controller.transform.parent = eventItemListGrid.transform;
        controller.transform.localPosition = Vector3.zero;
        controller.transform.localScale = Vector3.one;
    }
    
    /// <summary>
    /// Same rebuild as CreateNoticeEventList, but it uses the sorted banner list filled by
    /// GetImageListFromEventManager.
    /// </summary>
    private void CreateEventList () {
        RenriVo.Base.RenriVoUtility.DeleteChildObject(eventItemListGrid.gameObject , false);

        if(_eventItemList.Count == 0) {
            emptyEventLabelGo.SetActive(true);
            return;
        }
        emptyEventLabelGo.SetActive(false);
        
        for(int i = 0; i < _eventItemList.Count; ++i) {
            CreateEventComponent (_eventItemList [i]);
        }
        
        eventItemListGrid.repositionNow = true;
        StartCoroutine(RefreshList (eventItemListGrid.transform.parent));
    }

    /// <summary>
    /// Banner counterpart of CreateNoticeEventComponent, using EventListComponent on the same
    /// prefab.
    /// </summary>
    private void CreateEventComponent(EventItem eventItem) {
        GameObject eventGameObject = Instantiate(eventListComponent) as GameObject;
        EventListComponent controller = eventGameObject.GetComponent<EventListComponent> ();
        controller.Init(eventItem);
        
        controller.transform.parent = eventItemListGrid.transform;
        controller.transform.localPosition = Vector3.zero;
        controller.transform.localScale = Vector3.one;
    }

    /// <summary>
    /// Opens the recommender tab with its three panels hidden until data is ready. A server request
    /// is made when nothing is cached or the cache is older than recommenderCachingTime. Otherwise
    /// the panels are filled from the basic data already held and shown at once.
    /// </summary>
    public void OnClickRecommenderTabButton() {
        //To prevent calling function from checkbox logic itself when opened window. If Don't do this, It will get infinite loop since
        //the checkbox triggers this function.
        if(recommenderTab.activeInHierarchy) {
            return;
        }
        
        InboxTabButton.isChecked    = false;
        inboxTab.SetActive(false);
        eventTab.SetActive(false);
        recommenderTab.SetActive(true);
        
        // The panels stay hidden while a request is pending, so older values are not shown in the
        // meantime.
        RenaPanel.SetActive(false);
        InputPanel.SetActive(false);
        ResultPanel.SetActive(false);

        // Time elapsed since the last fetch. Its value is not used when the timestamp is 0.
        long elapsed = JWWW.instance.serverTimestamp.GetDuration(_recommenderConnectedTime);
        if(_recommenderConnectedTime == 0 || elapsed > ConfigDataTable.instance.recommenderCachingTime)
        {
            NetworkManager.instance.RequestGetMyRecommendation(DidGetMyRecommendation);
        }
        else
        {
            InitInputField();

            inputRewardGemCount.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.RecommederWindow_GemRewardUnit), ConfigDataTable.instance.inputRecommendReward);

            RenaPanel.SetActive(true);
            InputPanel.SetActive(true);
            ResultPanel.SetActive(true);   
        }
    }

    /// <summary>
    /// Handles the server response with the player's recommendation data. If the response contains
    /// basic data, it replaces the player's basic data. The panels are then filled and shown, and
    /// the fetch time is stored for caching. errorType is not read here.
    /// </summary>
    private void DidGetMyRecommendation(ServerErrorType errorType, object param)
    {
        Dictionary<string, object> dics = param as Dictionary<string, object>;
        Dictionary<string, object> basicDic = dics.GetObject("basicData") as Dictionary<string, object>;
        if(basicDic != null) {
            Main.instance.myPlayerDataManager.playerData.basicData.Deserialize(basicDic);
        }

        InitInputField();

        inputRewardGemCount.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.RecommederWindow_GemRewardUnit), ConfigDataTable.instance.inputRecommendReward);

        RenaPanel.SetActive(true);
        InputPanel.SetActive(true);
        ResultPanel.SetActive(true);   

        _recommenderConnectedTime = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();
    }

    /// <summary>
    /// Fills the recommender panels from the player's basic data and the reward table. Grade keys
    /// run "recommendGrade1", "recommendGrade2" and so on, one per table entry. Each grade shows
    /// its condition and either a gem reward, when gemReward is above 0, or a hero voucher text
    /// built from its string id and voucher count.
    /// </summary>
    public void InitInputField()
    {
        // A player who has already entered a recommender sees the completion text instead of the
        // nickname input.
        if(Main.instance.myPlayerDataManager.playerData.basicData.recommended)
        {
            rewardCompleteTextGo.SetActive(true);
            nicknameInputGo.SetActive(false);
        }
        else
        {
            rewardCompleteTextGo.SetActive(false);
            nicknameInputGo.SetActive(true);
        }

        // Holds each grade's condition for the bonus description below.
        int[] recommendTable = new int[Player.Basic.BasicTable.instance.recommendRewardTable.Count];

        for(int i = 0; i < Player.Basic.BasicTable.instance.recommendRewardTable.Count; ++i)
        {
            string key = string.Format("recommendGrade{0}", i + 1);

            rewardsConditionLabel[i].text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.RecommederWindow_ConditionUnit), Player.Basic.BasicTable.instance.recommendRewardTable[key].condition);
            recommendTable[i] = Player.Basic.BasicTable.instance.recommendRewardTable[key].condition;

            if(Player.Basic.BasicTable.instance.recommendRewardTable[key].gemReward > 0)
            {
                rewardGemGo[i].SetActive(true);
                rewardVoucherGo[i].SetActive(false);
                rewardsGemCountLabel[i].text = string.Format("+{0}", Player.Basic.BasicTable.instance.recommendRewardTable[key].gemReward);
            }
            else
            {
                rewardGemGo[i].SetActive(false);
                rewardVoucherGo[i].SetActive(true);
                rewardsHeroLabel[i].text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString( Player.Basic.BasicTable.instance.recommendRewardTable[key].stringId), Player.Basic.BasicTable.instance.recommendRewardTable[key].heroVoucherCount);
            }
        }

        // The bonus description uses the first six grade conditions in order.
        bonusRewardDesc.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.RecommederWindow_BonusRewardDesc), 
                                             recommendTable[0], 
                                             recommendTable[1], 
                                             recommendTable[2], 
                                             recommendTable[3], 
                                             recommendTable[4], 
                                             recommendTable[5]);

        // Clearing the text lets the localized placeholder show. OnClickSubmitButton also rejects
        // input equal to this placeholder.
        inputNickName.text = string.Empty;
        inputNickName.defaultText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.RecommederWindow_InputNickname);
        defaultRewardDesc.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.RecommederWindow_DefaultRewardDesc),  ConfigDataTable.instance.recommendedReward);

        int myRecommendationCnt = Main.instance.myPlayerDataManager.playerData.basicData.recommendation;
        recommendationCount.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.RecommederWindow_AchievementProgress), myRecommendationCnt, ConfigDataTable.instance.maxRecommendationCount);

        // A grade is marked as reached when its condition is at or below the player's count. With
        // conditions 1, 3 and 5 and a count of 3, the first two are marked.
        for(int i = 0; i < rewardsCompleteImageGo.Length; ++i)
        {
            string key = string.Format("recommendGrade{0}", i + 1);
            if(Player.Basic.BasicTable.instance.recommendRewardTable[key].condition <= myRecommendationCnt)
            {
                rewardsCompleteImageGo[i].SetActive(true);
            }
            else
            {
                rewardsCompleteImageGo[i].SetActive(false);
            }   
        }
    }

    /// <summary>
    /// Handles the server response to a nickname submit. On error it shows a popup with the
    /// server's message. On success it refreshes the inbox from the server, queues a success popup,
    /// takes the recommended flag from the response's RECOMMENDATION field and resets the cache
    /// time to 0, so the next tab opening fetches fresh data.
    /// </summary>
    private void DidOnClickSubmitButton(ServerErrorType errorType, object param)
    {
        string failString = null;

        Dictionary<string, object> dic = param as Dictionary<string, object>;

        OneButtonPopup.InitArguments data = new OneButtonPopup.InitArguments();

        if(errorType != ServerErrorType.COMMON_NONE)
        {
            failString = NetworkManager.instance.GetErrorMessage(errorType);
                        
            data.titleText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.RecommederWindow_Fail);
            data.descText = failString;
            data.resourceType = BasePopup.ResourceType.NONE;
            data.buttonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.LevelUpPopup_Ok);
            data.buttonClickHandler = OnClickPopupOk;
            PopupManager.instance.Enqueue<OneButtonPopup>(data, BasePopup.PopupType.NORMAL);
        }
        else 
        {
            // The server inbox is refreshed, and its callback updates the HUD counter.
            Main.instance.myPlayerDataManager.playerData.inboxData.RefreshServerInboxData(OnRefreshServerInboxData, true);
            data.titleText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.RecommederWindow_Succeed);
            data.descText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.RecommederWindow_SucceedMessage);
            data.resourceType = BasePopup.ResourceType.NONE;
            data.buttonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.LevelUpPopup_Ok);
            data.buttonClickHandler = OnClickPopupOk;
            PopupManager.instance.Enqueue<OneButtonPopup>(data, BasePopup.PopupType.NORMAL);

            Dictionary<string, object> basicDic = dic.GetObject("basicData") as Dictionary<string, object>;
            Main.instance.myPlayerDataManager.playerData.basicData.recommended = basicDic.GetBool("RECOMMENDATION");

            _recommenderConnectedTime = 0;
            // Redraws right away, so the nickname input gives way to the completion text.
            InitInputField();
        }
    }

    /// <summary>
    /// Updates the HUD inbox counter after the server inbox refresh.
    /// </summary>
    private void OnRefreshServerInboxData(
        )
    {
        NguiController.instance.buildHud.GetComponent<BuildHud>().CheckInboxCount();
    }

    /// <summary>
    /// Closes the popup. It is the only button handler for both submit result popups.
    /// </summary>
    private void OnClickPopupOk(object arg) {
        PopupManager.instance.Dequeue ();
    }

    /// <summary>
    /// Redraws the recommender panels through InitInputField; the passed data is not read.
    /// </summary>
    private void ResponseReadAllForAttack(Dictionary<string, object> myPlayerDataDic) {
        InitInputField();
    }

    /// <summary>
    /// Asks the window manager to pop the current window, passing null.
    /// </summary>
    private void OnClickCloseButton() {
        WindowManager.instance.PopWindow (null);
    }

    /// <summary>
    /// Entry point for a row's receive button. The row's callback replaces any earlier one for the
    /// same row, so only the latest is kept. The item is then sent through AddInboxItemToPlayerData
    /// and the HUD counter is refreshed.
    /// </summary>
    public void OnClickReceiveButton(InboxListComponent inboxListComponent, InboxOpenCompleteDelegate callback) {
        Player.Inbox.InboxItem inboxItem = inboxListComponent.cachedInboxItem;

        if(_inboxComponentCallbackList.ContainsKey(inboxListComponent)) {
            _inboxComponentCallbackList.Remove(inboxListComponent);
        }

        _inboxComponentCallbackList.Add(inboxListComponent, callback);

        AddInboxItemToPlayerData(inboxItem);

        NguiController.instance.buildHud.GetComponent<BuildHud>().CheckInboxCount();
    }

    /// <summary>
    /// Confirm handler for the storage and coupon popups. It closes the popup, then opens the item
    /// passed as the button argument, with OnInboxOpen handling the result.
    /// </summary>
    public void OnClickOkButton(object arg) {
        PopupManager.instance.Dequeue ();
        
        (arg as Player.Inbox.InboxItem).Open(OnInboxOpen);
    }

    /// <summary>
    /// Checks the nickname before sending it. Blank or whitespace-only input and the placeholder
    /// text are rejected, and so is the player's own nickname. Players without integration get a
    /// guest error. The request goes out only after all three checks pass.
    /// </summary>
    private void OnClickSubmitButton() {
        string inputNickNameStr = inputNickName.text;

        if (string.IsNullOrEmpty (inputNickNameStr.Trim ()) || string.Equals(inputNickNameStr, inputNickName.defaultText))
        {
            NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.RecommederWindow_InputNickname));
            return;
        }
        
        // string.Equals compares ordinally, so a name that differs from the player's own only in
        // case passes this check.
        if(string.Equals(inputNickNameStr, Main.instance.myPlayerDataManager.playerData.basicData.nickname))
        {
            NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.RecommederWindow_MyNickname));
            return;
        }

        // When IntegrationOK is false the request is never sent.
        if(!Main.instance.IntegrationOK)
        {
            NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.RecommederWindow_ErrorGuestUser));
            return;
        }

        NetworkManager.instance.RequestInputRecommendation(inputNickNameStr, DidOnClickSubmitButton);
    }

    /// <summary>
    /// Cancel handler: it closes the popup and leaves the item unclaimed.
    /// </summary>
    public void OnClickCancelButton(object arg) {
        PopupManager.instance.Dequeue ();
    }

    /// <summary>
    /// While the event tab is open, drops notices whose end time is before the server's current
    /// time and rebuilds the notice list if any were dropped. Looping from the end keeps RemoveAt
    /// from shifting elements that have not been checked yet.
    /// </summary>
    private void Update()
	{
		if(eventTab.activeInHierarchy)
		{
			if(EventManager.instance.noticeList == null)
				return;

			int cnt = EventManager.instance.noticeList.Count;
			for(int i = cnt - 1; i >= 0; --i)
			{
				EventManager.NoticeEvent eventElement = EventManager.instance.noticeList[i];
				
				if(eventElement.endTime < JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
				{
					EventManager.instance.noticeList.RemoveAt(i);
				}
			}
			
			int maxCnt = EventManager.instance.noticeList.Count;
			// Only a change in count triggers a rebuild, so frames with no expired notices cost
			// just the scan.
			if(cnt != maxCnt)
			{
				CreateNoticeEventList();
			}
		}
	}

    /// <summary>
    /// Waits one frame, then resets the draggable panel on the given transform to the top. Callers
    /// pass the grid's parent, which is expected to hold a UIDraggablePanel.
    /// </summary>
    public IEnumerator RefreshList(Transform targetTrans) {
        yield return null;
        targetTrans.GetComponent<UIDraggablePanel>().SetDragAmount(0.0f, 0.0f, false);
    }

    // set NewEquipment data to PlayerPrefs
    private void SetPlayerPrefs(string productID)
    {
        // Appends the id to a comma-separated list under "NewEquipment", so ids "A" then "B" give
        // "A,B". Nothing is written while the inventory is full, and an id already in the list is
        // appended again.
        if (Main.instance.myPlayerDataManager.playerData.inventoryData.isFull)
            return;

        if (PlayerPrefs.HasKey("NewEquipment"))
        {                           
            string tempString = PlayerPrefs.GetString("NewEquipment");
            tempString = tempString + "," + productID;
            PlayerPrefs.SetString("NewEquipment", tempString);
        }
        else
        {
            PlayerPrefs.SetString("NewEquipment", productID);
        }
    }

    /// <summary>
    /// Picks the link for the current market type. Editor and Google builds use link, App Store
    /// builds use iosLink, and Facebook canvas and any other type return null.
    /// </summary>
    private string GetEventLink(BaseEvent aEvent)
    {
        string link = null;
        switch(JWWW.instance.myIni.marketType)
        {
            case JWWW.MyIni.MarketType.EDITOR:
            case JWWW.MyIni.MarketType.GOOGLE_GLOBAL:
                link = aEvent.link;
                break;
            
            case JWWW.MyIni.MarketType.APPSTORE_GLOBAL:
                link = aEvent.iosLink;
                break;
            
            case JWWW.MyIni.MarketType.FACEBOOK_CANVAS:
                break;
            
            default:
                break;
        }
        
        return link;
    }
}
