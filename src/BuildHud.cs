/*
 * Runs the HUD for town-building mode. On start and on every re-enable, Init hides the short-lived
 * badges and timers, then works out each icon's state again from player data, event lists and
 * server time. Check methods called from elsewhere only store counts and dirty flags, and Update
 * applies them to widgets on the next frame. Update also ticks the countdown labels for shield,
 * special offer, boosting coupons and special defense, hides each one and clears its data once it
 * expires, and polls guild war status. Click handlers leave move mode and open windows or popups;
 * the guild war path reloads troop data and then exits to guild war mode.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Facebook;
using LocalizationSystem;
using Player;
using Player.Bg;
using Player.Boosting;
using Player.Boosting.Tables;
using Player.Guild;
using Player.Inbox;
using Player.Mission;
using Player.Vip;
using UnityEngine;

public class BuildHud : Hud
{
    /// <summary>
    /// Seconds of accumulated Time.deltaTime between guild war status polls while the status is
    /// NONE.
    /// </summary>
    private const float ONE_MINUTE = 60f;

    public GameObject specialDefenseEffect;
    public GameObject specialDefenseGo;
    public UILabel specialDefenseRemainingLabel;
    public UILabel specialDefenseLabel;
    public GameObject specialOfferButton;
    public UILabel specialOfferRemaningTimeLabel;
    public GameObject shopEventIcon;
    public GameObject gemEventIcon;
    public GameObject builderEventIcon;
    public GameObject shieldEventIcon;
    public GameObject battleEventIcon;
    public UILabel battleEventLabel;
    public GameObject heroEventIcon;
    public UIGrid boostingGrid;
    public GameObject bgBoostingGo;
    public UILabel bgBoostingRemaningTimeLabel;
    public GameObject troopBoostingGo;
    public UILabel troopBoostingRemaningTimeLabel;
    public GameObject everyPlayHud;
    public GameObject newBattleLogIcon;
    public GameObject guildIconButton;
    public GameObject guildWarIconButtonGo;
    public GameObject guildWarIconEffectGo;
    public GameObject newGuildMsgCountGo;
    public GameObject monthlyCardIcon;
    public UILabel remainShieldTime;
    public GameObject dailyRewardButton;
    public GameObject newBgCountGo;
    public GameObject achievementBarGo;
    public UILabel newBgCountLabel;
    public GameObject inboxCountGo;
    public UILabel inboxCountLabel;
    public GameObject newAchievementGo;
    public UILabel newAchievementLabel;
    public GameObject remainingSummonCount;
    public UILabel remainingSummonCountLabel;
    public GameObject vipWarnGo;

    /// <summary>
    /// The mission defense event chosen by SetSpecialMissionIcon. Update reads its closeTime for
    /// the countdown and its endTime to retire the icon; while it is null, that whole Update block
    /// is skipped.
    /// </summary>
    private MissionDefense _missionDefenseEvent;

    /// <summary>
    /// Update compares each fresh shield reading with the previous one and rewrites the label only
    /// when the value differs.
    /// </summary>
    private long _curShieldRemainedTime = -1;
    private long _prevShieldRemainedTime;
    /// <summary>
    /// -1 means nothing is pending. CheckAvailableBgCount sets a value of zero or more, and Update
    /// shows or hides the badge, then sets it back to -1.
    /// </summary>
    private int _newBgObjectCount;

    /// <summary>
    /// Each count is paired with a dirty flag. Writers set both, and Update refreshes the badge
    /// once and clears the flag.
    /// </summary>
    private int _inboxCount;
    private bool _updateInboxCount;
    private int _achievementCount;
    private bool _updateAchievementCount;

    /// <summary>
    /// When true, Update reads the shield time even if shieldEndTime is 0, so the label can show
    /// the "no shield" text. It is cleared once a changed value has been written.
    /// </summary>
    public bool isChangedShieldTime = true;
    /// <summary>
    /// Maps shop category to the summed number of buildings that can still be placed, rebuilt from
    /// scratch by CheckAvailableBgCount.
    /// </summary>
    public Dictionary<ShopTable.ShopCategory, int> buyableBgTypes = new Dictionary<ShopTable.ShopCategory, int>();
    public GameObject feverEffectGo;
    public GameObject hideBtnGo;
    JSpritePlane jSpritePlaneFeverEffect;
    public UISprite imageAttack;
    public string imageAttackNormal = "HudIcon_Big_Attack";
    public string imageAttackFever = "HudIcon_Big_AttackFever";

    /// <summary>
    /// Last remaining times written to each label, in the units GetRemainingTime returns. Init sets
    /// three of them to -1 so the first Update after enabling always rewrites those labels.
    /// </summary>
    private long _oldBgBoostingRemainingTime;
    private long _oldTroopBoostingRemainingTime;
    private long _oldSpecialOfferRemainingTime;
    private long _oldSpecialDefenseRemainingTime;

    public UIBroadcastingInfo uiBroadcastingInfo;
    /// <summary>
    /// List1 is played only by hideHudAll; list2 is played by both hideHudPartial and hideHudAll.
    /// </summary>
    public TweenPosition[] tweenPositionList1;
    public TweenPosition[] tweenPositionList2;

    /// <summary>
    /// Guards Update so only one status request is sent after guildWarNextTimestamp passes. Only
    /// the end of a successful ResponseGuildWarStatus clears it.
    /// </summary>
    private bool _isGuildWarStatusReceiving;
    private float _elapsedTime;
    /// <summary>
    /// Unity calls OnEnable before Start on first activation, so this flag stops Init from running
    /// twice on that first frame.
    /// </summary>
    private bool _isStarted;
    private bool _hideHudpartial;

    /// <summary>
    /// Puts the HUD into a known state: it hides the timers and badges, resets the change trackers,
    /// then calls every Check and Set method so that only currently valid items are shown again.
    /// </summary>
    private void Init()
    {
        // Drops any back-button action installed earlier, so none carries over into this HUD.
        Main.instance.backButtonAction = null;
        // These are hidden first so the Check and Set calls below are the only thing that turns
        // them back on.
        specialDefenseGo.SetActive(false);
        specialOfferButton.SetActive(false);
        newBgCountGo.SetActive(false);
        inboxCountGo.SetActive(false);
        newAchievementGo.SetActive(false);
        bgBoostingGo.SetActive(false);
        troopBoostingGo.SetActive(false);
        shopEventIcon.SetActive(false);
        heroEventIcon.SetActive(false);
        battleEventIcon.SetActive(false);

        if (Main.instance.myPlayerDataManager.hudToggle) {
            hideBtnGo.SetActive(true);
        } else {
            hideBtnGo.SetActive(false);
        }
        // The daily reward button appears only when the player data flags it and recording mode is
        // off.
        dailyRewardButton.SetActive(Main.instance.myPlayerDataManager.showDailyReward && !EveryPlayManager.instance.IsRecordingModeEnabled());

        // Forcing the shield refresh and resetting the old times makes the next Update rewrite the
        // shield, offer and boosting labels.
        isChangedShieldTime = true;
        _newBgObjectCount = 0;
        _oldBgBoostingRemainingTime = -1;
        _oldTroopBoostingRemainingTime = -1;
        _oldSpecialOfferRemainingTime = -1;
        // Clears any in-flight guard and restarts the one-minute poll timer from zero.
        _isGuildWarStatusReceiving = false;
        _elapsedTime = 0f;
        // These run after the resets above because they set the counts and visibility that Update
        // then relies on.
        CheckAvailableBgCount();
        CheckInboxCount();
        CheckEventMark();
        CheckBoostingCoupon();
        CheckSummonCount();
        SetGuildIcon();
        SetGuildWarIcon();
        SetSpecialMissionIcon();
        SetFeverMode();
        SetBroadcasting();
        SetEveryPlayUI();
    }

    private void Start()
    {
        // Sets _isStarted only after the first Init, so that later OnEnable calls redo Init on
        // every reactivation.
        Init();
        _isStarted = true;
    }

    private void OnEnable()
    {
        if (_isStarted) {
            Init();
        }
    }
    
    private void OnDisable()
    {
        // Stops the broadcast loop while the HUD is inactive; SetBroadcasting restarts it through
        // Init on the next enable.
        StopShowBroadcasting();
    }

    // Update is called once per frame
    private void Update()
    {
        // Counts above 99 are shown as "!", so 150 shows "!" and 7 shows "7". A count of 0 hides
        // the badge.
        if (_updateInboxCount)
        {
            if (_inboxCount == 0)
            {
                if (inboxCountGo != null) inboxCountGo.SetActive(false);
            }
            else
            {
                if (inboxCountGo != null && !inboxCountGo.activeSelf) inboxCountGo.SetActive(true);
                if (inboxCountLabel != null) inboxCountLabel.text = _inboxCount > 99 ? "!" : _inboxCount.ToString();
            }
            _updateInboxCount = false;
        }
        if (_updateAchievementCount)
         {
            if (_achievementCount == 0 && newAchievementGo != null)
            {
                newAchievementGo.SetActive(false);
            }
            else
            {
                if (newAchievementGo != null) newAchievementGo.SetActive(true);
                if (newAchievementLabel != null) newAchievementLabel.text = _achievementCount > 99 ? "!" : _achievementCount.ToString();
            }
            _updateAchievementCount = false;
        }
        // Recomputed every frame while a shield end time is set, or once when a refresh is forced.
        if (isChangedShieldTime || Main.instance.myPlayerDataManager.playerData.basicData.shieldEndTime != 0)
        {
            _curShieldRemainedTime = JWWW.instance.serverTimestamp.GetRemainingTime(Main.instance.myPlayerDataManager.playerData.basicData.shieldEndTime);
            if (_curShieldRemainedTime != _prevShieldRemainedTime)
            {
                _prevShieldRemainedTime = _curShieldRemainedTime;
                isChangedShieldTime = false;
                // On expiry the value is clamped to 0 and shieldEndTime is zeroed, so later frames
                // skip this block until isChangedShieldTime is set again.
                if (_curShieldRemainedTime <= 0)
                {
                    _curShieldRemainedTime = 0;
                    Main.instance.myPlayerDataManager.playerData.basicData.shieldEndTime = 0;
                    if (remainShieldTime != null) {
                        remainShieldTime.text = LocalizationTable.instance.GetString(LocalizationType.BuildHud_ShieldNone);
                    }
                }
                else if (remainShieldTime != null) {
                    remainShieldTime.text = JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(_prevShieldRemainedTime);
                }
            }
        }
        // Runs only on the frame after CheckAvailableBgCount; resetting to -1 below stops the
        // widget from being set again every frame.
        if (_newBgObjectCount > -1)
        {
            if (_newBgObjectCount == 0)
            {
                if (newBgCountGo != null) newBgCountGo.SetActive(false);
            }
            else
            {
                if (newBgCountGo != null) newBgCountGo.SetActive(true);
                if (newBgCountLabel != null) newBgCountLabel.text = _newBgObjectCount > 99 ? "!" : _newBgObjectCount.ToString();
            }
            _newBgObjectCount = -1;
        }

        // Ticks only while the button is visible. The stored expiredTime must be a boxed long,
        // because the cast is an unboxing.
        if (specialOfferButton != null && specialOfferButton.activeSelf)
        {
            long remainingTime = JWWW.instance.serverTimestamp.GetRemainingTime((long)EventManager.instance.mySpecialOffer["expiredTime"]);
            if (remainingTime > 0)
            {
                // The label is rebuilt only when the remaining value changes, not on every frame.
                if (_oldSpecialOfferRemainingTime != remainingTime)
                {
                    _oldSpecialOfferRemainingTime = remainingTime;
                    if (specialOfferRemaningTimeLabel != null)
                    {
                        specialOfferRemaningTimeLabel.text = JWWW.instance.serverTimestamp.GetRemainingTimeToOneString(_oldSpecialOfferRemainingTime);
                    }
                }
            }
            else
            {
                // On expiry the button is hidden, the local offer is reset and the event list is
                // fetched again; CheckEventMark decides on the next Init whether a new offer
                // should show.
                if (specialOfferButton != null)
                {
                    specialOfferButton.SetActive(false);
                }

                if (EventManager.instance != null)
                {
                    EventManager.instance.ResetMySpecialOffer();
                    EventManager.instance.FetchEventList(null, true);
                }
            }
        }


        // The building-boost coupon countdown. On expiry the icon hides, the grid is flagged to
        // reposition so the other icons close the gap, and the BG_QC coupon is reset in player
        // data.
        if (bgBoostingGo != null && bgBoostingGo.activeSelf)
        {
            long remainingTime = JWWW.instance.serverTimestamp.GetRemainingTime(Main.instance.myPlayerDataManager.playerData.boostingData.bgBoostingData.expiredTime);
            if (remainingTime > 0)
            {
                if (_oldBgBoostingRemainingTime != remainingTime)
                {
                    _oldBgBoostingRemainingTime = remainingTime;
                    if (bgBoostingRemaningTimeLabel != null)
                    {
                        bgBoostingRemaningTimeLabel.text = JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(_oldBgBoostingRemainingTime);
                    }
                }
            }
            else
            {
                bgBoostingGo.SetActive(false);
                if (boostingGrid != null)
                {
                    boostingGrid.repositionNow = true;
                }
                Main.instance.myPlayerDataManager.playerData.boostingData.ResetBoostingCoupon(BoostingCouponTable.BoostingCouponType.BG_QC);
            }
        }
        // Same flow as the building coupon, but for the troop coupon, TROOP_QC.
        if(troopBoostingGo != null && troopBoostingGo.activeSelf)
        {
            long remainingTime = JWWW.instance.serverTimestamp.GetRemainingTime(Main.instance.myPlayerDataManager.playerData.boostingData.troopBoostingData.expiredTime);
            if (remainingTime > 0)
            {
                if (_oldTroopBoostingRemainingTime != remainingTime)
                {
                    _oldTroopBoostingRemainingTime = remainingTime;
                    if (troopBoostingRemaningTimeLabel != null)
                    {
                        troopBoostingRemaningTimeLabel.text = JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(_oldTroopBoostingRemainingTime);
                    }
                }
                    }
            else
            {
                troopBoostingGo.SetActive(false);
                if (boostingGrid != null)
                {
                    boostingGrid.repositionNow = true;
                }
                Main.instance.myPlayerDataManager.playerData.boostingData.ResetBoostingCoupon(BoostingCouponTable.BoostingCouponType.TROOP_QC);
            }
        }

        // Two deadlines apply. After closeTime the countdown labels and effect are turned off but
        // the icon stays; after endTime the icon is hidden and the event is removed from
        // buildModeEvent.
        if (specialDefenseGo != null && specialDefenseGo.activeSelf && _missionDefenseEvent != null)
        {
            long remainingTime = JWWW.instance.serverTimestamp.GetRemainingTime( _missionDefenseEvent.closeTime);
            if (remainingTime > 0)
            {
                if (_oldSpecialDefenseRemainingTime != remainingTime)
                {
                    _oldSpecialDefenseRemainingTime = remainingTime;
                    if (specialDefenseRemainingLabel != null)
                    {
                        specialDefenseRemainingLabel.text = JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(_oldSpecialDefenseRemainingTime);
                    }
                }
            }
            else
            {
                if (specialDefenseRemainingLabel != null && specialDefenseLabel != null)
                {
                    // The check on enabled makes the shutdown happen once instead of on every
                    // frame after closeTime.
                    if (specialDefenseRemainingLabel.enabled || specialDefenseLabel.enabled)
                    {
                        specialDefenseRemainingLabel.enabled = false;
                        specialDefenseLabel.enabled = false;
                        if (specialDefenseEffect != null)
                        {
                            specialDefenseEffect.SetActive(false);
                        }
                    }
                }
            }

            if (_missionDefenseEvent != null)
            {
                remainingTime = JWWW.instance.serverTimestamp.GetRemainingTime(_missionDefenseEvent.endTime);
                if (remainingTime <= 0)
                {
                    if(specialDefenseGo != null)
                    {
                        specialDefenseGo.SetActive(false);
                    }

                    // Removing the event keeps SetSpecialMissionIcon from picking the expired
                    // mission again on a later Init.
                    if (EventManager.instance.buildModeEvent.ContainsKey(_missionDefenseEvent.id))
                    {
                        EventManager.instance.buildModeEvent.Remove(_missionDefenseEvent.id);
                    }
                }
            }
        }

        // Estimates the days left before a VIP downgrade. For example, vipPoint 1000,
        // downgradePoint 400 and deductPoint 100 give 6 days; with vipWarningDay 7, the warning
        // shows. Grade 0 leaves the warning untouched.
        VipData vipData = Main.instance.myPlayerDataManager.playerData.vipData;
        if (vipData.grade > 0)
        {
            VipPointTable vipPointTable = VipTable.instance.GetVipPointTableByGrade(vipData.grade);
            VipPointTable nextVipPointTable = VipTable.instance.GetVipPointTableByGrade(vipData.grade + 1);

            int _remain_time = Mathf.FloorToInt((vipData.vipPoint - vipPointTable.downgradePoint) / vipPointTable.deductPoint); //일단위 차감
            if (_remain_time <= ConfigDataTable.instance.vipWarningDay) // n일 이내
            {
                vipWarnGo.SetActive(true);
            }
            else
            {
                if (vipWarnGo.activeSelf)
                {
                    vipWarnGo.SetActive(false);
                }
            }
        }


        // The monthly card icon is evaluated only while an end time is recorded, and it is shown
        // for as long as time remains.
        if (Main.instance.myPlayerDataManager.playerData.basicData.monthlyCardEndTime > 0)
        {
            long eTime =
                JWWW.instance.serverTimestamp.GetRemainingTime(Main.instance.myPlayerDataManager.playerData.basicData
                    .monthlyCardEndTime);
            if (eTime > 0)
            {
                monthlyCardIcon.SetActive(true);
            }
            else
            {
                if ( monthlyCardIcon.activeSelf)
                {
                    monthlyCardIcon.SetActive(false);
                }
            }
        }


        // Guild members only. During an active war phase, one request is sent once the server's
        // next timestamp has passed. With status NONE, the server is polled every minute instead.
        if (Main.instance.myPlayerDataManager.playerData.basicData.guildUid > 0)
        {
            if (Main.instance.guildDataManager.guildWarStatus != GuildWarStatus.NONE)
            {
                long nextTimestamp = Main.instance.guildDataManager.guildWarNextTimestamp - JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();
                if (nextTimestamp <= 0)
                {
                    if(_isGuildWarStatusReceiving == false)
                    {
                        NetworkManager.instance.RequestGuildWarStatus(ResponseGuildWarStatus);
                        _isGuildWarStatusReceiving = true;
                    }
                }
            }
            else
            {
                _elapsedTime += Time.deltaTime;
                if (_elapsedTime >= ONE_MINUTE)
                {
                    NetworkManager.instance.RequestGuildWarStatus(ResponseGuildWarStatus);
                    // Subtracting rather than zeroing keeps the overshoot: 59.98 plus a 0.05 frame
                    // gives 60.03, so a request is sent and 0.03 carries into the next minute.
                    _elapsedTime -= ONE_MINUTE;
                }
            }
        }
    }

    private void OnClickShopButton()
    {
         // Leaves building move mode and reactivates the build HUD before the shop window is
         // pushed.
         Main.instance.buildController.QuitSelectMoveMode();
        NguiController.instance.ActivateHud(NguiController.HudType.Build);
        WindowManager.instance.PushWindow<ShopWindow>();
    }

    private void OnClickBattleLogButton()
    {
        BattlelogWindow.InitArguments initArguments = new BattlelogWindow.InitArguments();
        // Opens the battle log with isCloseAll set to false.
        initArguments.isCloseAll = false;
        WindowManager.instance.PushWindow<BattlelogWindow>(initArguments);
    }

    private void OnClickInboxButton()
    {
        // The inbox window opens only after the server inbox is refreshed, through
        // OnRefreshServerInboxData.
        Main.instance.myPlayerDataManager.playerData.inboxData.RefreshServerInboxData(OnRefreshServerInboxData, false);
    }


    private void OnRefreshServerInboxData()
    {
        // Recounts the badge from the refreshed inbox list before showing the window.
        NguiController.instance.buildHud.GetComponent<BuildHud>().CheckInboxCount();
        WindowManager.instance.PushWindow<InboxWindow>();
    }

    private void OnClickDailyRewardButton()
    {
        // Only sends the request; this handler changes no HUD state itself.
        NetworkManager.instance.RequestDailyReward();
    }

    /// <summary>
    /// Toggles the partial HUD hide. It does nothing while a hint or guide is on screen.
    /// </summary>
    public void OnClickHideHudButton()
    {
        //guide & hint
        if (Main.instance.hintSubController.isHintVisible)
        {
            return;
        }

        if (Main.instance.guideSubController.isGuideVisible)
        {
            return;
        }

        hideHudPartial = !hideHudPartial;
    }

    /// <summary>
    /// Setting this also sets the guide and hint panel alpha to 0 when hiding and to 1 when
    /// showing. Each list2 tween plays forward for true and in reverse for false.
    /// </summary>
    public bool hideHudPartial
    {
        get { return _hideHudpartial; }
        set
        {
            _hideHudpartial = value;

            if (_hideHudpartial)
            {
                //잠시 끔
                NguiController.instance.SetGuideHintUIPanelAlpha(0);
            }
            else
            {
                NguiController.instance.SetGuideHintUIPanelAlpha(1);
            }

            foreach (var item in tweenPositionList2)
            {
                item.Play(value);
            }
        }
    }

    /// <summary>
    /// Write-only. List1 tweens always follow the value, but list2 is left alone while a partial
    /// hide is active, so that hide survives a full show or hide.
    /// </summary>
    public bool hideHudAll
    {
        set
        {
            foreach (var item in tweenPositionList1)
            {
                item.Play(value);
            }
            if (!_hideHudpartial)
            {
                foreach (var item in tweenPositionList2)
                {
                    item.Play(value);
                }
            }
        }
    }

    private void OnClickEditButton()
    {
        Main.instance.buildController.EnterEditMode();
    }

    private void OnClickBattleWindowButton()
    {
        Main.instance.buildController.QuitSelectMoveMode();
        WindowManager.instance.PushWindow<BattleWindow>();
    }

    private void OnClickMyHeroButton()
    {
        WindowManager.instance.PushWindow<MyHeroWindow>();
    }

    private void OnClickFriendButton()
    {
        FriendsWindow.InitArguments initArguments = new FriendsWindow.InitArguments();
        initArguments.cannotChoiceFacebookorKakaoFriends = false;
        WindowManager.instance.PushWindow<FriendsWindow>(initArguments);
    }

    /// <summary>
    /// Masters and vices, during registration with their guild still unregistered, first ask the
    /// server for the pending join-request count. Every other case goes straight to the guild
    /// window path.
    /// </summary>
    public void OnClickGuildButton()
    {
        string guildRoleString = Main.instance.myPlayerDataManager.playerData.basicData.guildRole;
        GuildUserRoleType roleType =
            Main.instance.myPlayerDataManager.playerData.basicData.GetGuildRoleFromServerString(guildRoleString);

        if (roleType == GuildUserRoleType.MASTER || roleType == GuildUserRoleType.VICE)
        {
            if (Main.instance.guildDataManager.guildWarStatus == GuildWarStatus.REGISTER
                && Main.instance.guildDataManager.guildWarGuildStatus == GuildWarGuildStatus.UNREGISTERED)
            {
                NetworkManager.instance.RequestGuildWarRegisterRequestCount(ResponseGuildWarRegisterRequestCount);
            }
            else
            {
                Main.instance.buildController.QuitSelectMoveMode();
                // Without a cached guild hall, or with one that is not repaired, the click does
                // nothing.
                if (Main.instance.myPlayerDataManager.playerData.bgData.cachedGuildHall == null)
                {
                    return;
                }
                if (Main.instance.myPlayerDataManager.playerData.bgData.cachedGuildHall.isRepaired == false)
                {
                    return;
                }
                // A positive guildUid means the player is in a guild and gets the member window;
                // otherwise the guest window opens.
                if (Main.instance.myPlayerDataManager.playerData.basicData.guildUid > 0)
                {
                    GuildJoinUserWindow.InitArguments guildJoinUserWindowArguments = new GuildJoinUserWindow.InitArguments();
                    guildJoinUserWindowArguments.isNew = false;
                    guildJoinUserWindowArguments.setFirstTab = false;

                    WindowManager.instance.PushWindow<GuildJoinUserWindow>(guildJoinUserWindowArguments);
                }
                else
                {
                    WindowManager.instance.PushWindow<GuildGuestWindow>();
                }
            }
        }
        else
        {
            Main.instance.buildController.QuitSelectMoveMode();
            if (Main.instance.myPlayerDataManager.playerData.bgData.cachedGuildHall == null)
            {
                return;
            }
            if (Main.instance.myPlayerDataManager.playerData.bgData.cachedGuildHall.isRepaired == false)
            {
                return;
            }
            if (Main.instance.myPlayerDataManager.playerData.basicData.guildUid > 0)
            {
                GuildJoinUserWindow.InitArguments guildJoinUserWindowArguments = new GuildJoinUserWindow.InitArguments();
                guildJoinUserWindowArguments.isNew = false;
                guildJoinUserWindowArguments.setFirstTab = false;
                WindowManager.instance.PushWindow<GuildJoinUserWindow>(guildJoinUserWindowArguments);
            }
            else
            {
                WindowManager.instance.PushWindow<GuildGuestWindow>();
            }
        }
    }

    /// <summary>
    /// Handles the register-request count. On error it shows a system message and opens nothing.
    /// </summary>
    private void ResponseGuildWarRegisterRequestCount(ServerErrorType error, object data)
    {
        if (error != ServerErrorType.OK)
        {
            NetworkManager.instance.ShowSystemMessageServerError(error, 5);
            return;
        }

        Main.instance.buildController.QuitSelectMoveMode();

        // If the data is not a dictionary, nothing opens. A missing "request" key counts as 0.
        var dic = data as Dictionary<string, object>;
        if (dic != null)
        {
            int count = 0;
            if (dic.ContainsKey("request"))
            {
                count = dic.GetInt("request");
            }

            //길드대항전 준비중이고 요청이 있으면 요청 팝업을 띄운다.
            if (Main.instance.guildDataManager.guildWarStatus == GuildWarStatus.REGISTER
                    && count > 0)
            {
                // A positive count during registration opens the join-request popup instead of the
                // guild window.
                PopupManager.instance.Enqueue<GuildWarJoinRequestPopup>(count);
            }
            else
            {
                // Otherwise it falls back to the same hall checks and window choice as
                // OnClickGuildButton.
                if (Main.instance.myPlayerDataManager.playerData.bgData.cachedGuildHall == null)
                {
                    return;
                }
                if (Main.instance.myPlayerDataManager.playerData.bgData.cachedGuildHall.isRepaired == false)
                {
                    return;
                }
                if (Main.instance.myPlayerDataManager.playerData.basicData.guildUid > 0)
                {
                    GuildJoinUserWindow.InitArguments guildJoinUserWindowArguments = new GuildJoinUserWindow.InitArguments();
                    guildJoinUserWindowArguments.isNew = false;
                    guildJoinUserWindowArguments.setFirstTab = false;

                    WindowManager.instance.PushWindow<GuildJoinUserWindow>(guildJoinUserWindowArguments);
                }
                else
                {
                    WindowManager.instance.PushWindow<GuildGuestWindow>();
                }
            }
        }
    }


    /// <summary>
    /// Clears queued popups and leaves move mode. It then pushes the shop and switches it to the
    /// gold tab through GetWindow.
    /// </summary>
    public void OnClickGoldStore()
    {
        PopupManager.instance.Clear();
        Main.instance.buildController.QuitSelectMoveMode();

        WindowManager.instance.PushWindow<ShopWindow>();
        WindowManager.instance.GetWindow<ShopWindow>().OpenGoldShop();
    }

    public void OnClickNectarStore()
    {
        PopupManager.instance.Clear();
        Main.instance.buildController.QuitSelectMoveMode();

        WindowManager.instance.PushWindow<ShopWindow>();
        WindowManager.instance.GetWindow<ShopWindow>().OpenNectarShop();
    }

    /// <summary>
    /// The argument is not read; the flow matches the gold and nectar store handlers.
    /// </summary>
    public void OnClickGemStore(object arg)
    {
        PopupManager.instance.Clear();
        Main.instance.buildController.QuitSelectMoveMode();

        WindowManager.instance.PushWindow<ShopWindow>();
        WindowManager.instance.GetWindow<ShopWindow>().OpenGemShop();
    }

    private void OnClickBgBoostingButton()
    {
        // Fills the building coupon's discount rate into the localized template for the tooltip.
        string str = string.Format(LocalizationTable.instance.GetString(LocalizationType.BuildHud_UpgradeInstantCompleteDiscountVoucher), Main.instance.myPlayerDataManager.playerData.boostingData.bgBoostingData.rate);
        Tooltip.ShowTooltip(str, Tooltip.TooltipPivot.TOP_RIGHT);
    }


    private void OnClickTroopBoostingButton()
    {
        string str = string.Format(LocalizationTable.instance.GetString(LocalizationType.BuildHud_TroopInstantCompleteDiscountVoucher), Main.instance.myPlayerDataManager.playerData.boostingData.troopBoostingData.rate);
        Tooltip.ShowTooltip(str, Tooltip.TooltipPivot.TOP_RIGHT);
    }
    
    public void OnClickSpecialDefense()
    {
        // The window opens only from the response callback, once the clear times arrive.
        Main.instance.myPlayerDataManager.playerData.specialMissionData.GetSpecialMissionData(ResponseGetSpecialMissionData);
    }

    private void ResponseGetSpecialMissionData(ServerErrorType error, Dictionary<string, long> clearTimeList)
    {
        if (error != ServerErrorType.OK)
        {
            // On failure an OK popup is shown and move mode is left unchanged.
            PopupManager.instance.ShowMessageOK(LocalizationType.SpecialMission_MissionInfoFailedTitle, LocalizationType.SpecialMission_MissionInfoFailedDesc, null);
            return;
        }

        Main.instance.buildController.QuitSelectMoveMode();
        SpecialMissionWindow.InitArguments initArguments = new SpecialMissionWindow.InitArguments();
        initArguments.myClearTimeList = clearTimeList;
        WindowManager.instance.PushWindow<SpecialMissionWindow>(initArguments);
    }

    public void OnClickGuildWarMap()
    {
        MoveToGuildWar();
    }

    /// <summary>
    /// Clears timers and shows the attack loading HUD, then syncs the action log. Once the sync is
    /// done, RequestPartialReadTroopData continues the chain.
    /// </summary>
    private void MoveToGuildWar()
    {
        TimerManager.instance.Clear();
        StartCoroutine(NguiController.instance.ActivateLoadingHud(NguiController.LoadingType.ATTACK, 0));
        Main.instance.myPlayerDataManager.SyncActionLogData(RequestPartialReadTroopData, true, false, true);
    }

    private void RequestPartialReadTroopData(JWWW.WWWItem p_item)
    {
        // Trooper table 정보를 가져오기 위해 partial read.
        List<string> partialRead = new List<string>();
        partialRead.Add("troopData");
        // Asks only for the "troopData" key; the response merges it into the temp player data.
        NetworkManager.instance.RequestPartialRead(ResponsePartialReadTroopData, partialRead);
    }

    private void ResponsePartialReadTroopData(ServerErrorType errorType, Dictionary<string, object> paritialPlayerData)
    {
        // On failure the error is shown and the town is rebuilt from a fresh snapshot, which takes
        // the loading HUD down.
        if (errorType != ServerErrorType.OK)
        {
            NetworkManager.instance.ShowSystemMessageServerError(errorType, 5);
            Main.instance.buildController.SaveMyTempPlayerData();
            Main.instance.buildController.Activate(Main.instance.buildController.tempMyPlayerDataDic);
            return;
        }
        // Snapshots the player data, replaces its troop section with the fresh copy, and wraps the
        // whole dictionary under "PLAYER_DATA" for the guild war mode switch.
        Main.instance.buildController.SaveMyTempPlayerData();
        Main.instance.buildController.ChangeMyTempPlayerData("troopData", paritialPlayerData["troopData"]);
        Dictionary<string, object> temp_data = new Dictionary<string, object>();
        temp_data.Add("PLAYER_DATA", Main.instance.buildController.tempMyPlayerDataDic);

        Main.instance.buildController.Exit(Main.GameModeType.GUILD_WAR, temp_data);
    }

    private void OnClickShieldShop()
    {
        Main.instance.buildController.QuitSelectMoveMode();
        // PushWindow returns the window here, so the shield tab is opened on the same call.
        WindowManager.instance.PushWindow<ShopWindow>().OpenShieldShop();
    }

    public void OnClickBuilderShop()
    {
        Main.instance.buildController.QuitSelectMoveMode();
        WindowManager.instance.PushWindow<ShopWindow>();
        WindowManager.instance.GetWindow<ShopWindow>().OpenBuilderShop();
    }

    public void OnClickShipButton()
    {
        // Uses the first Trojan horse building and opens the donation window on its shipping tab.
        BgObject bgObject = Main.instance.myPlayerDataManager.playerData.bgData.GetBgObjectsByBgType(BgType.TROJANHORSE).ElementAt(0);
        if (bgObject != null)
        {
            DonationWindow.InitArguments initArguments = new DonationWindow.InitArguments();
            initArguments.trojanHorse = bgObject;
            initArguments.startWithShippingWindowTab = true;
            WindowManager.instance.PushWindow<DonationWindow>(initArguments);
        }
    }

    private void OnClickSettingButton()
    {
        Main.instance.buildController.QuitSelectMoveMode();
        // The editor and the two global markets get the global settings window with the Facebook
        // choice allowed; the Facebook canvas market gets its own window; every other market gets
        // the default SettingWindow.
        switch (JWWW.instance.myIni.marketType)
        {
            case JWWW.MyIni.MarketType.EDITOR:
            case JWWW.MyIni.MarketType.APPSTORE_GLOBAL:
            case JWWW.MyIni.MarketType.GOOGLE_GLOBAL:
                GlobalSettingWindow.InitArguments globalSettingWindowArg = new GlobalSettingWindow.InitArguments();
                globalSettingWindowArg.cannotChoiceFacebook = false;
                WindowManager.instance.PushWindow<GlobalSettingWindow>(globalSettingWindowArg);
                break;
            case JWWW.MyIni.MarketType.FACEBOOK_CANVAS:
                WindowManager.instance.PushWindow<FacebookSettingWindow>();
                break;
            default:
                WindowManager.instance.PushWindow<SettingWindow>();
                break;
        }
    }

    private void OnClickLeaderBoardButton()
    {
        GuildLeaderBoardWindow.InitArguments leaderBoardWindowArguments = new GuildLeaderBoardWindow.InitArguments();
        leaderBoardWindowArguments.tabType = GuildLeaderBoardWindow.TabType.USER_RANKING;
        WindowManager.instance.PushWindow<GuildLeaderBoardWindow>(leaderBoardWindowArguments);
    }

    private void OnClickLeagueMarkButton()
    {
        WindowManager.instance.PushWindow<MyLeagueWindow>();
    }

    private void OnClickAchievementButton()
    {
        WindowManager.instance.PushWindow<AchievementWindow>();
    }

    public delegate void AchievementAnimationDelegate(string AnimationName);

    public void PlayAchievementAnimation()
    {
        // Plays the queued achievement animations one at a time.
        StartCoroutine(AchievementAnimationInterval());
    }

    /// <summary>
    /// Every 1.5 seconds it takes the first entry, fires trigger "star" plus step+1 (step 2 gives
    /// "star3"), and removes it. When the list is empty, it hides the bar and ends.
    /// </summary>
    private IEnumerator AchievementAnimationInterval()
    {
        List<AchievementProgressData> achievementProgressDataList = Main.instance.myPlayerDataManager.playerData.achievementData.achievementProgressDataListForAnimation;
        while (true)
        {
            yield return new WaitForSeconds(1.5f);

            if (achievementProgressDataList.Count == 0)
            {
                achievementBarGo.SetActive(false);
                break;
            }

            // The upgrade sound plays only if sound is on, "LevelUp" isn't already playing and the
            // "BgUpgrade" id exists.
            if (Settings.instance.sound)
            {
                if (AudioController.IsPlaying("LevelUp") == false)
                {
                    if (AudioController.IsValidAudioID("BgUpgrade"))
                        AudioController.Play("BgUpgrade");
                        
                }
            }

            string animationName = string.Format("star{0}", achievementProgressDataList.ElementAt(0).step + 1);
            achievementBarGo.SetActive(true);
            Animator achievementBarAnimator = achievementBarGo.GetComponent<Animator>();
            if (achievementBarAnimator != null)
            {
                achievementBarAnimator.SetTrigger(animationName);
            }
            achievementProgressDataList.RemoveAt(0);
        }
    }

    private void OnClickSpecialOfferButton()
    {
        // Needs both "eventId" and "event". The event object is cast to SpecialOfferBundleCash to
        // get its title and description.
        if (EventManager.instance.mySpecialOffer.ContainsKey("eventId") 
            && EventManager.instance.mySpecialOffer.ContainsKey("event") )
        {
            SpecialOfferPopup.InitArg initArg = new SpecialOfferPopup.InitArg()
            {
                eventId = EventManager.instance.mySpecialOffer["eventId"].ToString(),
                eventTitle = (EventManager.instance.mySpecialOffer["event"] as SpecialOfferBundleCash).title,
                eventDesc = (EventManager.instance.mySpecialOffer["event"] as SpecialOfferBundleCash).desc,
            };

            PopupManager.instance.Enqueue<SpecialOfferPopup>(initArg);
        }
    }

    private void OnClickProfileButton()
    {
        // Shows the under-construction system message instead of opening a screen.
        NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_UnderConstruction), 5);
    }

    private void OnClickQuestButton()
    {
        NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_UnderConstruction), 5f);
    }

    /// <summary>
    /// For each BG shop item with shopCode 1, outside the mission and decoration categories, it
    /// adds the town hall level's allowed count minus the owned count. For example, 3 allowed and 1
    /// owned adds 2. The badge shows the total on the next Update.
    /// </summary>
    public void CheckAvailableBgCount()
    {
        BgData myBgData = Main.instance.myPlayerDataManager.playerData.bgData;
        BgCountTable bgCountTable = BgTable.instance.bgCountTables[myBgData.GetTownHallLevel()];
        _newBgObjectCount = 0;
        // A new dictionary replaces the old one, so categories no longer buildable disappear from
        // it.
        buyableBgTypes = new Dictionary<ShopTable.ShopCategory, int>();
        Dictionary<string, ShopTable.ShopItem> shopTableItems = ShopTable.instance.shopItems;
        foreach (var item in shopTableItems)
        {
            ShopTable.ShopCategory category = item.Value.category;
            if (item.Value.productType != ShopTable.ProductType.BG ||
                category == ShopTable.ShopCategory.MISSION || category == ShopTable.ShopCategory.DECORATION)
            {
                continue;
            }
            if (item.Value.shopCode != 1)
            {
                continue;
            }
            BgType bgType = BgTable.instance.bgProductTables[item.Value.productId].bgType;
            int count = bgCountTable.bgCount[(int)bgType] - myBgData.GetBgTypeCount(bgType);
            // A difference of zero adds nothing and does not create a category entry.
            if (count != 0)
            {
                if (buyableBgTypes.ContainsKey(category))
                {
                    buyableBgTypes[category] += count;
                    _newBgObjectCount += count;
                }
                else
                {
                    buyableBgTypes.Add(category, count);
                    _newBgObjectCount += count;
                }
            }
        }
    }

    public void CheckInboxCount()
    {
        _updateInboxCount = true;
        // Takes the exact count from the inbox list; Update shows it on the next frame.
        _inboxCount = Main.instance.myPlayerDataManager.playerData.inboxData.GetInboxItemList().Count;
    }

    /// <summary>
    /// Adjusts the stored count by the given amount, 1 by default; a negative value lowers it.
    /// </summary>
    public void UpdateInboxCount(int count = 1)
    {
        _updateInboxCount = true;
        _inboxCount += count;
    }

    public void CheckAchievementCount()
    {
        _updateAchievementCount = true;
        // Uses the rewardable achievement count; the badge refreshes on the next Update.
        _achievementCount = Main.instance.myPlayerDataManager.playerData.achievementData.GetRewardableCount();
    }

    /// <summary>
    /// Works out the event icons from EventManager. An event counts as running only when its start
    /// is strictly before the server's current time and its end is strictly after it.
    /// </summary>
    public void CheckEventMark()
    {
        // The offer button shows only when an offer exists with a "buy" flag that converts to
        // false.
        specialOfferButton.SetActive(EventManager.instance.mySpecialOffer != null && EventManager.instance.mySpecialOffer.ContainsKey("buy") && !Convert.ToBoolean(EventManager.instance.mySpecialOffer["buy"]));

        bool shopTrue = false;

        foreach (var item in EventManager.instance.shopEvent)
        {
            if (item.Value.startTime < JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() &&
                item.Value.endTime > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
            {
                // Repurchase monthly card events never light the shop icon, and first-purchase
                // events don't either once the player already has a card.
                if(item.Value.eventType == BaseEvent.EventType.MONTHLYCARD_MONTHLYCARDREPURCHASE)
                {
                    continue;
                }

                if (item.Value.eventType == BaseEvent.EventType.MONTHLYCARD_MONTHLYCARDFIRST &&
                    Main.instance.myPlayerDataManager.playerData.basicData.monthlyCardEndTime > 0)
                {
                    continue;
                }
                shopTrue = true;
                break;
            }
        }

        // Any shop item of type MONTHLYCARD_FIRST lights the shop icon, whatever the events say.
        foreach (ShopTable.ShopItem item in ShopTable.instance.shopItems.Values)
        {
            if (item.productType == ShopTable.ProductType.MONTHLYCARD_FIRST)
            {
                shopTrue = true; ;
                break;
            }
        }

        if (shopTrue)
        {
            shopEventIcon.SetActive(true);
        }
        else
        {
            shopEventIcon.SetActive(false);
        }

        // The battle and hero icons are only switched on here; Init hides them beforehand.
        foreach (var item in EventManager.instance.battleEvent)
        {
            if (item.Value.startTime < JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() &&
                item.Value.endTime > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
            {
                battleEventIcon.SetActive(true);
                break;
            }
        }

        foreach (var item in EventManager.instance.heroEvent)
        {
            // Hero enchant bonus events are excluded from the hero icon.
            if (item.Value.eventType != BaseEvent.EventType.BONUS_HEROENCHANTBONUS
                && item.Value.startTime < JWWW.instance.serverTimestamp.GetCurrentServerTimestamp()
                && item.Value.endTime > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
            {
                heroEventIcon.SetActive(true);
                break;
            }
        }

        // The sub-icons are reset every call, and then only the gem icon can be switched back on
        // below.
        builderEventIcon.SetActive(false);
        shieldEventIcon.SetActive(false);
        gemEventIcon.SetActive(false);

        // The gem icon needs both the shop icon and a running treasure bonus event.
        if (shopEventIcon.activeSelf)
        {
            foreach (var item in EventManager.instance.shopEvent)
            {
                if (item.Value.startTime < JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() &&
                    item.Value.endTime > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
                {
                    if (item.Value.eventType == BaseEvent.EventType.BONUS_TREASURE ||
                        item.Value.eventType == BaseEvent.EventType.FIRSTBONUS_TREASURE)
                    {
                        gemEventIcon.SetActive(true);
                    }
                }
            }
        }

        if (battleEventIcon.activeSelf)
        {
            foreach (var item in EventManager.instance.battleEvent)
            {
                if (item.Value.startTime < JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() &&
                    item.Value.endTime > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
                {
                    // The first running BONUS_ATTACK event sets the label and stops the loop. A
                    // DISCOUNT_INSTANTATTACK event sets it too but the loop keeps going, so a
                    // later bonus-attack event replaces that text.
                    if (item.Value.eventType == BaseEvent.EventType.BONUS_ATTACK)
                    {
                        BonusAttack bonusAttack = (BonusAttack)item.Value;
                        if (bonusAttack.products.ContainsKey("GOLD"))
                        {
                            if (bonusAttack.products.ContainsKey("NECTAR"))
                            {
                                // With both GOLD and NECTAR, only the GOLD value is formatted into
                                // the combined text.
                                battleEventLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.AttackEvent_GoldNectarBonus), bonusAttack.products["GOLD"]);
                            }
                            else
                            {
                                battleEventLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.AttackEvent_GoldBonus), bonusAttack.products["GOLD"]);
                            }
                        }
                        else if (bonusAttack.products.ContainsKey("NECTAR"))
                        {
                            battleEventLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.AttackEvent_NectarBonus), bonusAttack.products["NECTAR"]);
                        }
                        else if (bonusAttack.products.ContainsKey("HEROEXP"))
                        {
                            battleEventLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.AttackEvent_HeroExp), bonusAttack.products["HEROEXP"]);
                        }
                        break;
                    }
                    else if (item.Value.eventType == BaseEvent.EventType.DISCOUNT_INSTANTATTACK)
                    {
                        DiscountInstantAttack discountInstantAttack = (DiscountInstantAttack)item.Value;
                        battleEventLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.BattleResultWindow_instantCompleteDiscount), discountInstantAttack.rate);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Shows the guild button only when the cached guild hall is repaired. Without a hall, the
    /// button is left as it is.
    /// </summary>
    public void SetGuildIcon()
    {
        if (Main.instance.myPlayerDataManager.playerData.bgData.cachedGuildHall == null)
        {
            return;
        }
        if (Main.instance.myPlayerDataManager.playerData.bgData.cachedGuildHall.isRepaired)
        {
            guildIconButton.SetActive(true);
        }
        else
        {
            guildIconButton.SetActive(false);
        }
    }

    /// <summary>
    /// The war button needs a hall, guild membership, a repaired hall and a status other than NONE.
    /// The effect shows only in WAR1 or WAR2 while the guild is unregistered.
    /// </summary>
    public void SetGuildWarIcon()
    {
        if (Main.instance.myPlayerDataManager.playerData.bgData.cachedGuildHall == null)
        {
            return;
        }
        if(Main.instance.myPlayerDataManager.playerData.basicData.guildUid <= 0)
        {
            guildWarIconButtonGo.SetActive(false);
            return;
        }

        if (!Main.instance.myPlayerDataManager.playerData.bgData.cachedGuildHall.isRepaired ||
            Main.instance.guildDataManager.guildWarStatus == GuildWarStatus.NONE)
        {
            guildWarIconButtonGo.SetActive(false);
        }
        else
        {
            guildWarIconButtonGo.SetActive(true);
        }

        if (Main.instance.guildDataManager.guildWarStatus == GuildWarStatus.WAR1 || Main.instance.guildDataManager.guildWarStatus == GuildWarStatus.WAR2)
        {
            if (Main.instance.guildDataManager.guildWarGuildStatus == GuildWarGuildStatus.UNREGISTERED)
            {
                guildWarIconEffectGo.SetActive(true);
            }
            else
            {
                guildWarIconEffectGo.SetActive(false);
            }
        }
        else
        {
            guildWarIconEffectGo.SetActive(false);
        }
    }
    
    /// <summary>
    /// Picks the first running MISSION_DEFENSE event that has a special mission and enables its
    /// icon, labels and effect. If none is found, the widgets and _missionDefenseEvent are left
    /// unchanged.
    /// </summary>
    public void SetSpecialMissionIcon()
    {
        foreach (var item in EventManager.instance.buildModeEvent)
        {
            
            if (item.Value.eventType == BaseEvent.EventType.MISSION_DEFENSE)
            {
                MissionDefense missionDefense = (MissionDefense) item.Value;
                string missionEventId = missionDefense.missionEventId;
                if (MissionTable.instance.IsSpecialMissionExistsForMissionEventId(missionEventId) == false)
                {
                    continue;
                }
                if (item.Value.startTime < JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() &&
                    item.Value.endTime > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
                {
                    specialDefenseGo.SetActive(true);
                    specialDefenseEffect.SetActive(true);
                    specialDefenseRemainingLabel.enabled = true;
                    specialDefenseLabel.enabled = true;
                    // Storing the event here starts the countdown and expiry handling in Update.
                    _missionDefenseEvent = item.Value as MissionDefense;
                    break;
                }
            }
        }
    }
    
    public void CheckNewGuildMsg(int count)
    {
        if (count > 0)
        {
            newGuildMsgCountGo.SetActive(true);
        }
        else
        {
            newGuildMsgCountGo.SetActive(false);
        }
    }

    /// <summary>
    /// Shows the summon badge with the count when it is positive, and hides it otherwise.
    /// </summary>
    public void CheckSummonCount()
    {
        if(Main.instance.myPlayerDataManager.playerData.heroData.remainingSummonCount > 0)
        {
            remainingSummonCount.SetActive(true);
            remainingSummonCountLabel.text = Main.instance.myPlayerDataManager.playerData.heroData.remainingSummonCount.ToString();
        }
        else
        {
            remainingSummonCount.SetActive(false);
        }
    }
    
    public void SetNewBattleLogIcon(bool isNew)
    {
        newBattleLogIcon.SetActive(isNew);
    }

    /// <summary>
    /// Fever mode shows the effect, swaps the attack sprite to its fever name and resets the effect
    /// color to white; otherwise it hides the effect and restores the normal sprite.
    /// </summary>
    void SetFeverMode()
    {
        if (Main.instance.myPlayerDataManager.playerData.basicData.feverMode)
        {
            feverEffectGo.SetActive(true);
            imageAttack.spriteName = imageAttackFever;
            jSpritePlaneFeverEffect = feverEffectGo.GetComponentInChildren<JSpritePlane>();
            if (feverEffectGo.activeSelf)
            {
                jSpritePlaneFeverEffect.SetColor(Color.white);
            }
        }
        else
        {
            feverEffectGo.SetActive(false);
            imageAttack.spriteName = imageAttackNormal;
        }
    }
    
    /// <summary>
    /// Shows one broadcast and schedules the next. With an empty queue it waits the connecting time
    /// and requests messages, passing SetBroadcasting as the callback. Otherwise it shows and
    /// removes the first message, waits, and calls SetBroadcasting again, so the loop continues on
    /// its own.
    /// </summary>
    IEnumerator ShowBroadcasting()
    {
        // Unity's overloaded equality makes this true for a destroyed component, so the coroutine
        // ends without touching its fields.
        if (this == null)
        {
            yield break;
        }

        if(uiBroadcastingInfo != null)
        {
            int listCount = NetworkManager.instance.broadcastingMsg.Count;
            if (listCount == 0)
            {
                yield return new WaitForSeconds(ConfigDataTable.instance.broadcastingConnectingTime);
                NetworkManager.instance.RequestBroadcastingMsg(SetBroadcasting);
            }
            else
            {
                uiBroadcastingInfo.Show(NetworkManager.instance.broadcastingMsg[0]);
                NetworkManager.instance.broadcastingMsg.RemoveAt(0);
                yield return new WaitForSeconds(ConfigDataTable.instance.broadcastingWaitingTime);
                SetBroadcasting();
            }
        }
    }

    public void StopShowBroadcasting()
    {
        if (this.gameObject.activeSelf)
        {
            StopCoroutine(ShowBroadcasting());
        }
    }

    /// <summary>
    /// Starts the broadcast loop only after the tutorial, in BUILD mode, on an active object. When
    /// these fail, the loop stops at its next step.
    /// </summary>
    public void SetBroadcasting()
    {
        if (this == null)
        {
            return;
        }
        if (Main.instance.myPlayerDataManager.isTutorialComplete && Main.instance.gameMode == Main.GameModeType.BUILD && this.gameObject.activeSelf)
        {
            StartCoroutine(ShowBroadcasting());
        }
    }

    /// <summary>
    /// Only switches the recording HUD on, and only while recording mode is enabled.
    /// </summary>
    public void SetEveryPlayUI()
    {
        if (everyPlayHud != null)
        {
            if (EveryPlayManager.instance.IsRecordingModeEnabled())
            {
                everyPlayHud.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Shows each coupon icon while its expiry is later than the current server time. The grid is
    /// flagged to reposition so visible icons pack together.
    /// </summary>
    public void CheckBoostingCoupon()
    {
        BoostingData boostingData = Main.instance.myPlayerDataManager.playerData.boostingData;
        if (boostingData.bgBoostingData.expiredTime > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
        {
            bgBoostingGo.SetActive(true);
        }
        else
        {
            bgBoostingGo.SetActive(false);
        }

        if (boostingData.troopBoostingData.expiredTime > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp())
        {
            troopBoostingGo.SetActive(true);
        }
        else
        {
            troopBoostingGo.SetActive(false);
        }

        boostingGrid.repositionNow = true;
    }

    /// <summary>
    /// Lets other code set the war button's visibility directly, without the checks in the
    /// parameterless version.
    /// </summary>
    public void SetGuildWarIcon(bool enable)
    {
        guildWarIconButtonGo.SetActive(enable);
    }

    /// <summary>
    /// Updates only the fields whose keys are present. "war" and "guild" must hold enum names that
    /// Enum.Parse accepts, and "next" sets the timestamp Update counts down to.
    /// </summary>
    private void ResponseGuildWarStatus(ServerErrorType errorType, Dictionary<string, object> dic)
    {
        if(errorType != ServerErrorType.OK)
        {
            //상태 정보를 얻어올 수 없습니다. 네트쓰크 양호하지 않음/끊김.
            return;
        }


        if (dic.ContainsKey("war"))
        {
            Main.instance.guildDataManager.guildWarStatus = (GuildWarStatus)Enum.Parse(typeof(GuildWarStatus), dic.GetObject("war").ToString());
        }
        if (dic.ContainsKey("guild"))
        {
            Main.instance.guildDataManager.guildWarGuildStatus = (GuildWarGuildStatus)Enum.Parse(typeof(GuildWarGuildStatus), dic.GetObject("guild").ToString());
        }
        if (dic.ContainsKey("next"))
        {
            Main.instance.guildDataManager.guildWarNextTimestamp = dic.GetLong("next");
        }
        if (dic.ContainsKey("is_reward"))
        {
            Main.instance.guildDataManager.isGuildWarRewardGet = dic.GetBool("is_reward");
        }

        // 대항전을 준비하고 있지 않거나 길드에 가입하지 않았으면 대항전 아이콘을 보여주지 않는다.
        if (Main.instance.guildDataManager.guildWarStatus == GuildWarStatus.NONE)
        {
            if(guildWarIconButtonGo != null)
            {
                guildWarIconButtonGo.SetActive(false);
            }
        }
        else if (Main.instance.myPlayerDataManager.playerData.basicData.guildUid <= 0)
        {
            if (guildWarIconButtonGo != null)
            {
                guildWarIconButtonGo.SetActive(false);
            }
        }
        else
        {
            if (guildWarIconButtonGo != null)
            {
                guildWarIconButtonGo.SetActive(true);
            }
        }

        if (Main.instance.guildDataManager.guildWarStatus == GuildWarStatus.WAR1 || Main.instance.guildDataManager.guildWarStatus == GuildWarStatus.WAR2)
        {
            // An unregistered guild in a war phase also gets the war mark on the guild hall
            // building, if that building has its component.
            if (Main.instance.guildDataManager.guildWarGuildStatus == GuildWarGuildStatus.UNREGISTERED)
            {
                if (guildWarIconEffectGo != null)
                {
                    guildWarIconEffectGo.SetActive(true);
                }

                if (Main.instance.myPlayerDataManager.playerData.bgData.cachedGuildHall != null)
                {
                    Player.Bg.BgGuildHall cachedGuildHall = Main.instance.myPlayerDataManager.playerData.bgData.cachedGuildHall;
                    if (cachedGuildHall != null && cachedGuildHall.compBgGuildHall != null)
                    {
                        cachedGuildHall.compBgGuildHall.CreateGuildWarMark();
                    }
                }
            }
            else
            {
                if (guildWarIconEffectGo != null)
                {
                    guildWarIconEffectGo.SetActive(false);
                }
            }
        }
        else
        {
            if (guildWarIconEffectGo != null)
            {
                guildWarIconEffectGo.SetActive(false);
            }
        }

        // Clearing the guard lets Update send a new request once the new next timestamp passes.
        _isGuildWarStatusReceiving = false;
    }

    public void OnClickGolbalChatting()
    {
        WindowManager.instance.PushWindow<GlobalChattingWindow>();
    }
    private void OnClickHeroShopWindow()
    {
        // The hero shop opens only when running in the Windows editor; on other platforms the
        // click does nothing.
        if (Application.platform == RuntimePlatform.WindowsEditor)
            WindowManager.instance.PushWindow<HeroShopWindow>();
    }
}
