/*
 * Shows one barrack's troop training queue and lets the player queue and cancel troops, open troop
 * info, finish the whole queue with gems and step to neighbouring barracks. Init binds the window
 * to the BgBarrack passed in and draws the static parts: troop levels, nectar costs, which troops
 * are unlocked and the event banner. Update polls every frame. When the barrack's dirty flag is
 * set it repaints the whole queue, and every frame it refreshes timers, the progress bar and the
 * countdown labels. SetGameObject recomputes _trainningHousingSpace, which SetButtonState reads to
 * set _canFinishAll, which FinishAllTraining checks. Init must have set _bgBarrack before Start or
 * Update run, since both read it without a null check.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

using Player.Bg;
using Player.Troop;

public class BarrackWindow : BaseWindow
{
    private const int HOUR = 60 * 60;
    private const int MINUTE = 60;

    #region Member Variables
    //Current init widnow obj in play
    private BgBarrack _bgBarrack;

    private CompBgBarrack _compBgBarrack;

    /// <summary>
    /// Maps each troop type to the child of gridGo with the same name. SetQueueButton fills it once
    /// and it is kept across Init calls. SetGameObject looks it up by (TroopType)i for i from 0 to
    /// Count-1, so the enum values must run over exactly these ten keys.
    /// </summary>
    public Dictionary<TroopType, GameObject> queueButtons = new Dictionary<TroopType, GameObject>();

    /// <summary>
    /// Total housing space of every queued troop. SetGameObject recomputes it and Init resets it to
    /// 0. SetButtonState adds it to the army's current housing space to decide whether finishing
    /// everything would exceed total troop capacity.
    /// </summary>
    private int _trainningHousingSpace;
    #endregion

    #region Unity UI Objects
    //UIs
    public GameObject gridGo;
    public GameObject helpButton;
    public GameObject beforeTrainGo;
    public GameObject canTrainDesc;
    public GameObject cannotTrainDesc;

    public UILabel trainTitleCapacity;
    public UILabel totalTime;
    
    public GameObject finishButton;
    public UILabel finishCost;
    public UILabel totalCapacity;

    public GameObject nextButtons;
    
    public GameObject trainingGo;
    /// <summary>
    /// These arrays are indexed by (int)TroopType, so each needs one slot per troop type, in enum
    /// order.
    /// </summary>
    public UILabel[] trainingCountByTroop;
    public UISlider trainingProgressbar;
    public UILabel trainingRemainTime;
    public UILabel[] troopLevelByTroop;
    
    /// <summary>
    /// Four parallel per-troop variants of each troop button. SetButtonState and Init switch them
    /// between locked (dot), full (gray) and trainable (normal).
    /// </summary>
    public GameObject[] trainableTroopGo;
    public GameObject[] normalTroopGo;
    public GameObject[] grayTroopGo;
    public GameObject[] dotTroopGo;
    
    public UILabel[] trainingCostByTroop;
    public UISprite[] trainingCostTypeByTroop;
    public UILabel[] dotTroopDesc;

    /// <summary>
    /// Filled by CheckDiscountEvent during Init. Its rate discounts every gem price shown or
    /// charged, and its eventId and boostingType go into the troop-state action logs.
    /// </summary>
    private EventManager.appliedEventInfo _eventInfo;

    public GameObject discountEventGo;
    public UILabel discountEventLabel;
    public UILabel discountRemainingTimeLabel;
    private DiscountTroopInstantComplete _discountEvent;
    /// <summary>
    /// Last remaining time written to a countdown label, so the label text is only rebuilt when the
    /// value changes.
    /// </summary>
    private long _oldRemainingTime;

    public GameObject boostingCouponGo;
    public UILabel boostingCouponLabel;
    public UILabel boostingCouponRemainingTimeLabel;
    #endregion

    private Animator _windowAnimator;
    /// <summary>
    /// Set by SetButtonState. When it is false, FinishAllTraining shows the army camp message
    /// instead of charging gems.
    /// </summary>
    private bool _canFinishAll;

    #region Properties
    public Player.Bg.BgData bgData { get; private set; }
    public TroopData troopData { get; private set; }
    #endregion

    #region MonoBehaviour Functions
    /// <summary>
    /// Paints the finish button and the troop buttons once after the base window starts.
    /// </summary>
    protected override void Start()
    {
        base.Start();

        SetButtonState();
    }

    private void OnDestroy()
    {
        _windowAnimator = null;
    }

    private void Update()
    {
        // These two run every frame, not only when the queue is dirty, because the timer and the
        // stopped state change without the dirty flag being set.
        SetTrainingRemainTime();
        SetTrainDesc();

        if (_bgBarrack.isDirtyBarrack)
        {
            // The flag is cleared before repainting, so one change causes exactly one repaint.
            // SetGameObject must run before SetButtonState, because it recomputes
            // _trainningHousingSpace, which SetButtonState uses for the finish button.
            _bgBarrack.isDirtyBarrack = false;

            SetGameObject(_bgBarrack.trainningTroopTypeInfos);
            SetProgressBar(_bgBarrack.hasTroopsInQueue);
            SetTotalCapacity(
                _bgBarrack.totalHousingSpace,
                _bgBarrack.troopData.totalTroopObjectHousingSpace,
                _bgBarrack.bgData.totalTroopCapacity);
            SetTrainTitle(_bgBarrack.currentHousingSpace, _bgBarrack.bgProductTable.capacity);
            SetTotalTime(_bgBarrack.GetTotalTrainingTime());
            SetFinishCost((int)_bgBarrack.GetTotalTrainingTime());
            SetButtonState();

            trainingGo.SetActive(_bgBarrack.hasTroopsInQueue);
            beforeTrainGo.SetActive(!_bgBarrack.hasTroopsInQueue);
        }

        // Counts down the discount banner from the event's end time and hides the banner once the
        // remaining time reaches zero.
        if (_discountEvent != null && discountEventGo.activeSelf == true)
        {
            long remainTime = JWWW.instance.serverTimestamp.GetRemainingTime(_discountEvent.endTime);
            if (remainTime > 0)
            {
                if (_oldRemainingTime != remainTime)
                {
                    _oldRemainingTime = remainTime;
                    discountRemainingTimeLabel.text = string.Format(
                        LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Event_Remain), 
                        JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(_oldRemainingTime));
                }
            }
            else discountEventGo.SetActive(false);

        }

        // Counts down the boosting coupon banner against the player's troop boosting expiry time,
        // in the same way as the discount banner.
        if (boostingCouponGo.activeSelf == true)
        {
            long remainTime = JWWW.instance.serverTimestamp.GetRemainingTime(Main.instance.myPlayerDataManager.playerData.boostingData.troopBoostingData.expiredTime);
            if (remainTime > 0)
            {
                if (_oldRemainingTime != remainTime)
                {
                    _oldRemainingTime = remainTime;
                    boostingCouponRemainingTimeLabel.text = string.Format(
                        LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Event_Remain), 
                        JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(_oldRemainingTime));
                }
            }
            else boostingCouponGo.SetActive(false);
        }

        //Check timer
        if (_bgBarrack.hasTroopsInQueue == false)
        {
            // With an empty queue, the title, finish cost and total time are reset every frame and
            // the timer handling below is skipped.
            SetTrainTitle(_bgBarrack.currentHousingSpace, _bgBarrack.bgProductTable.capacity);
            SetFinishCost(0);
            SetTotalTime(0);

            return;
        }

        // While training runs, the remaining time comes from the barrack's timer. If no timer
        // exists yet, the rest of the frame's work is skipped.
        if (_bgBarrack.isStoped == false)
        {
            if (TimerManager.instance.IsTimerExist(_bgBarrack.GetTimerID()) == false) return;

            _bgBarrack.remainingTrainTime = TimerManager.instance.GetRemainingTime(_bgBarrack.GetTimerID());
            long totalTime = _bgBarrack.GetTotalTrainingTime();

            if (_bgBarrack.remainingTrainTime > 0)
            {
                // Total time and finish cost are relabelled only when the remaining time changes.
                // The progress bar is updated every frame the remaining time is positive.
                if(_bgBarrack.oldRemainTrainTime != _bgBarrack.remainingTrainTime)
                {
                    SetTotalTime(totalTime);
                    SetFinishCost((int)totalTime);
                    _bgBarrack.oldRemainTrainTime = _bgBarrack.remainingTrainTime;
                }

                SetTrainingProgressBar();
            }
        }
        else
        {
            //Check current housing space
            if (_bgBarrack.currentHousingSpace != _bgBarrack.oldHousingSpace)
            {
                // While the barrack is stopped, only housing space changes are tracked, and
                // firstTroopToTrain is kept in step with the barrack's current troopType.
                if (_bgBarrack.troopType != _bgBarrack.firstTroopToTrain)
                {
                    _bgBarrack.firstTroopToTrain = _bgBarrack.troopType;
                }

                //This line is for checking lazy building add skip.
                //When you already have 9 barracks and one of them with 1 barbarian, some troops training will have no time to training.
                //Checking change of troop training will not work, so checking is added by queue.sliderValue.
                _bgBarrack.oldHousingSpace = _bgBarrack.currentHousingSpace;
            }
        }
    }
    #endregion

    #region Override Functions
    //GameObject's windows
    public override void Init(object windowInitArg)
    {
        // Init is also re-entered by BeforeBgObject, NextBgObject and the event-ended popup to
        // rebind the window to a barrack.
        base.Init(windowInitArg);

        helpButton.SetActive(false);

        //if popup is active when barrack window is opened, dequeue popup
        if (PopupManager.instance.IsPopupActive())
        {
            PopupManager.instance.Dequeue();
        }

        //Wrong case
        if (windowInitArg is BgObject == false)
        {
            return;
        }

        // Per-barrack state is reset here because the same window instance is reused for different
        // barracks.
        _trainningHousingSpace = 0;  
        _canFinishAll = true;
        BgObject bgObj = windowInitArg as BgObject;
        
        troopData = Main.instance.myPlayerDataManager.playerData.troopData;
        bgData = Main.instance.myPlayerDataManager.playerData.bgData;

        CheckDiscountEvent();

        //Cast BgObject to BgBarrack
        _bgBarrack = bgObj as BgBarrack;
        _bgBarrack.InitWindowData();
        // Housing space is recomputed from the queue before the title label is drawn. For example,
        // 3 troops of housing 2 plus 1 of housing 5 gives 11.
        _bgBarrack.currentHousingSpace = CalcTrainingCostSum(_bgBarrack.trainningTroopTypeInfos);

        SetTrainTitle(_bgBarrack.currentHousingSpace, _bgBarrack.bgProductTable.capacity);
        SetProgressBar(_bgBarrack.hasTroopsInQueue);
        SetTrainDesc();

        SetQueueButton();

        // When the window has an Animator, the later assignment based on barrackLinkedList
        // overrides this one.
        nextButtons.SetActive(bgData.cachedBgBarracks.Count > 1);

        // Each troop's level is drawn as a row of stars; level 3 becomes "***". troopLevels must
        // hold a key for every index below troopLevelByTroop.Length.
        for (int i = 0; i < troopLevelByTroop.Length; i++)
        {
            string str = string.Empty;

            for (int j = 0; j < troopData.troopLevels[(TroopType)i]; j++)
            {
                str = str + "*";
            }

            troopLevelByTroop[i].text = str;
        }

        if (_bgBarrack.hasTroopsInQueue)
        {
            // The queue buttons and counts are drawn here only when something is queued.
            // BeforeBgObject and NextBgObject call SetGameObject themselves to clear an empty
            // queue.
            SetGameObject(_bgBarrack.trainningTroopTypeInfos);

            foreach (BgBarrack.TrainningTroopTypeInfo troop in _bgBarrack.trainningTroopTypeInfos)
            {
                SetTrainingCount(troop.troopType, troop.count, false);
            }
        }

        // Fills each troop's nectar cost and shows it either as trainable or behind the locked
        // dot. The gray variant stays off here; SetButtonState applies the capacity check
        // afterwards.
        for (int i = 0; i < trainableTroopGo.Count(); i++)
        {
            SetCostUi(Main.instance.myPlayerDataManager.playerData.troopData.GetCurrentLevelTroopProductTable((TroopType)i),
                      NguiController.CostType.NECTAR,
                      trainingCostTypeByTroop[i], 
                      trainingCostByTroop[i]);

            if (Main.instance.myPlayerDataManager.playerData.bgData.IsTroopTypeAvailableForTraining(_bgBarrack.bgProductTable.level, (TroopType)i))
            {
                trainableTroopGo[i].SetActive(true);
                grayTroopGo[i].SetActive(false);
                dotTroopGo[i].SetActive(false);
            }
            else
            {
                trainableTroopGo[i].SetActive(false);
                grayTroopGo[i].SetActive(false);
                dotTroopGo[i].SetActive(true);
            }
        }

        trainingGo.SetActive(_bgBarrack.trainningTroopTypeInfos.Count == 0 ? false : true);

        // Switching between barracks plays triggers on this Animator. Without one, Init stops here
        // and nextButtons keeps the value set from cachedBgBarracks.
        _windowAnimator = gameObject.GetComponent<Animator>();
        if (_windowAnimator == null) return;

        nextButtons.SetActive(Main.instance.myPlayerDataManager.playerData.bgData.barrackLinkedList.Count == 1 ? false : true);
    }

    /// <summary>
    /// This function has to be overriden to add special things after Close function call
    /// </summary>
    public override void Close()
    {
        base.Close();

        // In build mode, closing logs the troop state with 0 as the finished time.
        if (Main.instance.gameMode == Main.GameModeType.BUILD)
        {
            NetworkManager.instance.RequestActionLogTroopState(
                Main.instance.myPlayerDataManager.playerData.troopData,
                Main.instance.myPlayerDataManager.playerData.bgData,
                0, 
                _eventInfo.eventId, 
                _eventInfo.boostingType);
        }
    }
    #endregion

    #region Button CallBack
    private void OnClickCloseButton()
    {
        WindowManager.instance.PopWindow(null);
    }

    #region Trainning
    /// <summary>
    /// Only buttons that are active in the hierarchy are touched. This is passed as the second
    /// callback of the resource popup, so repeat-firing comes back after the popup.
    /// </summary>
    private void EnableAllRepeatingTrainButton()
    {
        for (int i = 0; i < normalTroopGo.Length; ++i)
        {
            if (normalTroopGo[i].activeInHierarchy)
            {
                UIButtonRepeatMessage repeatButton = normalTroopGo[i].GetComponent<UIButtonRepeatMessage>();
                if (repeatButton != null) repeatButton.enabled = true;
            }
        }
    }

    private void DisableRepeatingTrainButton(TroopType troopType)
    {
        // No null check, so the normal button for this troop type must carry a
        // UIButtonRepeatMessage.
        UIButtonRepeatMessage repeatButton = normalTroopGo[(int)troopType].GetComponent<UIButtonRepeatMessage>();
        repeatButton.enabled = false;
    }

    private void DisableAllRepeatingTrainButton()
    {
        for (int i = 0; i < normalTroopGo.Length; ++i)
        {
            if (normalTroopGo[i].activeInHierarchy)
            {
                UIButtonRepeatMessage repeatButton = normalTroopGo[i].GetComponent<UIButtonRepeatMessage>();
                if (repeatButton != null) repeatButton.enabled = false;
            }
        }
    }

    private void TrainTroops(TroopType troopType, TrainResultType trainResultType, JWWW.DelegateCallbackNoParam callbackFunction1, JWWW.DelegateCallbackNoParam callbackFunction2)
    {
        // Only SUCCESS adds to the queue. INSUFFICIENT_CAPACITY leaves the queue and buttons
        // unchanged. INSUFFICIENT_RESOURCE stops every repeating button, so a held button stops
        // firing, and then opens the resource popup with both callbacks.
        switch (trainResultType)
        {
            case Player.Bg.TrainResultType.SUCCESS:
                _bgBarrack.EnqueueTroopTypeForTraining(troopType);
                break;
            case Player.Bg.TrainResultType.INSUFFICIENT_CAPACITY:
                break;
            case Player.Bg.TrainResultType.INSUFFICIENT_RESOURCE:
                DisableAllRepeatingTrainButton();
                PopupHelper.instance.NeedResourcePopup(troopData.GetCurrentLevelTroopProductTable(troopType), NguiController.CostType.NECTAR, callbackFunction1, callbackFunction2, true);
                break;
        }
    }

    //For Train Troop Button
    private void TrainBarbarian()
    {
        // Every Train method follows this pattern: ask the barrack whether the troop can be
        // enqueued, then pass the result to TrainTroops, with the method itself as the first
        // callback and EnableAllRepeatingTrainButton as the second.
        TrainResultType trainResultType = _bgBarrack.CanEnqueue(TroopType.BARBARIAN);
        TrainTroops(
            TroopType.BARBARIAN,
            trainResultType,
            new JWWW.DelegateCallbackNoParam(TrainBarbarian),
            new JWWW.DelegateCallbackNoParam(EnableAllRepeatingTrainButton)
        );
    }

    private void TrainArcher()
    {
        TrainResultType trainResultType = _bgBarrack.CanEnqueue(TroopType.ARCHER);
        TrainTroops(
            TroopType.ARCHER,
            trainResultType,
            new JWWW.DelegateCallbackNoParam(TrainArcher),
            new JWWW.DelegateCallbackNoParam(EnableAllRepeatingTrainButton)
        );
    }

    private void TrainGoblin()
    {
        TrainResultType trainResultType = _bgBarrack.CanEnqueue(TroopType.GOBLIN);
        TrainTroops(
            TroopType.GOBLIN,
            trainResultType,
            new JWWW.DelegateCallbackNoParam(TrainGoblin),
            new JWWW.DelegateCallbackNoParam(EnableAllRepeatingTrainButton)
        );
    }

    private void TrainGiant()
    {
        TrainResultType trainResultType = _bgBarrack.CanEnqueue(TroopType.GIANT);
        TrainTroops(
            TroopType.GIANT,
            trainResultType,
            new JWWW.DelegateCallbackNoParam(TrainGiant),
            new JWWW.DelegateCallbackNoParam(EnableAllRepeatingTrainButton)
        );
    }

    private void TrainWallBreaker()
    {
        TrainResultType trainResultType = _bgBarrack.CanEnqueue(TroopType.WALLBREAKER);
        TrainTroops(
            TroopType.WALLBREAKER,
            trainResultType,
            new JWWW.DelegateCallbackNoParam(TrainWallBreaker),
            new JWWW.DelegateCallbackNoParam(EnableAllRepeatingTrainButton)
        );

    }
    private void TrainBalloon()
    {
        TrainResultType trainResultType = _bgBarrack.CanEnqueue(TroopType.BALLOON);
        TrainTroops(
            TroopType.BALLOON,
            trainResultType,
            new JWWW.DelegateCallbackNoParam(TrainBalloon),
            new JWWW.DelegateCallbackNoParam(EnableAllRepeatingTrainButton)
        );

    }
    private void TrainFairy()
    {
        TrainResultType trainResultType = _bgBarrack.CanEnqueue(TroopType.FAIRY);
        TrainTroops(
            TroopType.FAIRY,
            trainResultType,
            new JWWW.DelegateCallbackNoParam(TrainFairy),
            new JWWW.DelegateCallbackNoParam(EnableAllRepeatingTrainButton)
        );

    }
    private void TrainBomber()
    {
        TrainResultType trainResultType = _bgBarrack.CanEnqueue(TroopType.BOMBER);
        TrainTroops(
            TroopType.BOMBER,
            trainResultType,
            new JWWW.DelegateCallbackNoParam(TrainBomber),
            new JWWW.DelegateCallbackNoParam(EnableAllRepeatingTrainButton)
        );

    }
    private void TrainGolem()
    {
        TrainResultType trainResultType = _bgBarrack.CanEnqueue(TroopType.GOLEM);
        TrainTroops(
            TroopType.GOLEM,
            trainResultType,
            new JWWW.DelegateCallbackNoParam(TrainGolem),
            new JWWW.DelegateCallbackNoParam(EnableAllRepeatingTrainButton)
        );

    }
    private void TrainGriffin()
    {
        TrainResultType trainResultType = _bgBarrack.CanEnqueue(TroopType.GRIFFIN);
        TrainTroops(
            TroopType.GRIFFIN,
            trainResultType,
            new JWWW.DelegateCallbackNoParam(TrainGriffin),
            new JWWW.DelegateCallbackNoParam(EnableAllRepeatingTrainButton)
        );

    }

    //For Cancle Training Button
    private void CancelArcher()
    {
        // Each Cancel method forwards its troop type to the barrack's CancelTrain.
        _bgBarrack.CancelTrain(TroopType.ARCHER);
    }

    private void CancelBarbarian()
    {
        _bgBarrack.CancelTrain(TroopType.BARBARIAN);
    }

    private void CancelBalloon()
    {
        _bgBarrack.CancelTrain(TroopType.BALLOON);
    }

    private void CancelGiant()
    {
        _bgBarrack.CancelTrain(TroopType.GIANT);
    }

    private void CancelGoblin()
    {
        _bgBarrack.CancelTrain(TroopType.GOBLIN);
    }

    private void CancelWallbreaker()
    {
        _bgBarrack.CancelTrain(TroopType.WALLBREAKER);
    }

    private void CancelFairy()
    {
        _bgBarrack.CancelTrain(TroopType.FAIRY);
    }

    private void CancelBomber()
    {
        _bgBarrack.CancelTrain(TroopType.BOMBER);
    }

    private void CancelGolem()
    {
        _bgBarrack.CancelTrain(TroopType.GOLEM);
    }

    private void CancelGriffin()
    {
        _bgBarrack.CancelTrain(TroopType.GRIFFIN);
    }

    //Button callbacks for Troop Info
    private void BarbarianInfo()
    {
        // Each Info method reads the troop's current-level product table, pushes a TroopInfoWindow
        // and hands the table to it.
        TroopProductTable table = troopData.GetCurrentLevelTroopProductTable(TroopType.BARBARIAN);

        WindowManager.instance.PushWindow<TroopInfoWindow>();
        WindowManager.instance.GetWindow<TroopInfoWindow>().SetTroopInfo(table);
    }

    private void ArcherInfo()
    {
        TroopProductTable table = troopData.GetCurrentLevelTroopProductTable(TroopType.ARCHER);

        WindowManager.instance.PushWindow<TroopInfoWindow>();
        WindowManager.instance.GetWindow<TroopInfoWindow>().SetTroopInfo(table);
    }

    private void GiantInfo()
    {
        TroopProductTable table = troopData.GetCurrentLevelTroopProductTable(TroopType.GIANT);

        WindowManager.instance.PushWindow<TroopInfoWindow>();
        WindowManager.instance.GetWindow<TroopInfoWindow>().SetTroopInfo(table);
    }

    private void GoblinInfo()
    {
        TroopProductTable table = troopData.GetCurrentLevelTroopProductTable(TroopType.GOBLIN);

        WindowManager.instance.PushWindow<TroopInfoWindow>();
        WindowManager.instance.GetWindow<TroopInfoWindow>().SetTroopInfo(table);
    }

    private void WallBreakerInfo()
    {
        TroopProductTable table = troopData.GetCurrentLevelTroopProductTable(TroopType.WALLBREAKER);

        WindowManager.instance.PushWindow<TroopInfoWindow>();
        WindowManager.instance.GetWindow<TroopInfoWindow>().SetTroopInfo(table);
    }

    private void BalloonInfo()
    {
        TroopProductTable table = troopData.GetCurrentLevelTroopProductTable(TroopType.BALLOON);

        WindowManager.instance.PushWindow<TroopInfoWindow>();
        WindowManager.instance.GetWindow<TroopInfoWindow>().SetTroopInfo(table);
    }

    private void FairyInfo()
    {
        TroopProductTable table = troopData.GetCurrentLevelTroopProductTable(TroopType.FAIRY);

        WindowManager.instance.PushWindow<TroopInfoWindow>();
        WindowManager.instance.GetWindow<TroopInfoWindow>().SetTroopInfo(table);
    }

    private void BomberInfo()
    {
        TroopProductTable table = troopData.GetCurrentLevelTroopProductTable(TroopType.BOMBER);

        WindowManager.instance.PushWindow<TroopInfoWindow>();
        WindowManager.instance.GetWindow<TroopInfoWindow>().SetTroopInfo(table);
    }

    private void GolemInfo()
    {
        TroopProductTable table = troopData.GetCurrentLevelTroopProductTable(TroopType.GOLEM);

        WindowManager.instance.PushWindow<TroopInfoWindow>();
        WindowManager.instance.GetWindow<TroopInfoWindow>().SetTroopInfo(table);
    }

    private void GriffinInfo()
    {
        TroopProductTable table = troopData.GetCurrentLevelTroopProductTable(TroopType.GRIFFIN);

        WindowManager.instance.PushWindow<TroopInfoWindow>();
        WindowManager.instance.GetWindow<TroopInfoWindow>().SetTroopInfo(table);
    }
    #endregion

    private void FinishAllTraining()
    {
        // If the discount event recorded at Init has ended by server time, a popup is shown whose
        // confirm button re-runs Init with this barrack. That refreshes _eventInfo, so the next
        // price is computed without the expired rate.
        if (_eventInfo.eventId != null && JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() > EventManager.instance.buildModeEvent[_eventInfo.eventId].endTime)
        {
            OneButtonPopup.InitArguments buttonArgs;
            buttonArgs = new OneButtonPopup.InitArguments();
            buttonArgs.titleText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.EventEndPopup_Title);
            buttonArgs.descText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.EventEndPopup_Desc);
            buttonArgs.resourceType = BasePopup.ResourceType.NONE;
            buttonArgs.buttonClickHandler = new OneButtonPopup.OneButtonClickDelegate(this.Init);
            buttonArgs.buttonArg = _bgBarrack;
            buttonArgs.buttonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Popup_Confirm);
            PopupManager.instance.Enqueue<OneButtonPopup>(buttonArgs, BasePopup.PopupType.NORMAL);
            return;
        }

        // A stopped barrack, or a queue whose troops cannot deploy, gets the army camp message and
        // nothing is charged.
        if (_bgBarrack.isStoped || (_bgBarrack.hasTroopsInQueue == true && _bgBarrack.canDeploy == false))
        {
            NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_NeedArmyCamp), 5.0f);
            return;
        }

        if (_canFinishAll == false)
        {
            NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_NeedArmyCamp), 5.0f);
            return;
        }

        // Seconds are rounded up before pricing; 12.3 becomes 13. The gem price is then discounted
        // by the event rate and compared with the player's gem balance.
        long totalTime = (long)Mathf.CeilToInt(_bgBarrack.GetTotalTrainingTimeBelowCapacity());
        int gemPrice = Main.instance.myPlayerDataManager.playerData.basicData.CalculateGemByTime(totalTime);

        gemPrice = EventManager.instance.CalcDiscountedValue(gemPrice, _eventInfo.rate);
        if (gemPrice <= Main.instance.myPlayerDataManager.playerData.basicData.gem)
        {
            // The price is staged in tempGem before UseGem is called. The spend is recorded with
            // the tracking manager, and then the barrack finishes its queue.
            Main.instance.myPlayerDataManager.playerData.basicData.tempGem = gemPrice;
            Main.instance.myPlayerDataManager.playerData.basicData.UseGem();
            FiveRocksManager.instance.TrackUseGem(FiveRocksManager.GEM_USE_TYPE.TROOP_TRAIN_FINISH_NOW, gemPrice);

            _bgBarrack.FinishNow();

            // Notify log.
            if (Main.instance.gameMode == Main.GameModeType.BUILD)
            {
                // This log carries the finished time, unlike the 0 logged by Close.
                NetworkManager.instance.RequestActionLogTroopState(
                    Main.instance.myPlayerDataManager.playerData.troopData,
                    Main.instance.myPlayerDataManager.playerData.bgData,
                    totalTime,
                    _eventInfo.eventId, 
                    _eventInfo.boostingType);
            }
        }
        else
        {
            // With too few gems nothing is spent and the need-gem popup opens.
            PopupHelper.instance.NeedGemPopup();
        }
    }
    #endregion

    #region UI Settings
    private void SetQueueButton()
    {
        // The guard stops repeated Init calls from adding the same keys again, which
        // Dictionary.Add would reject with an exception.
        if (queueButtons.Count > 0)
            return;

        queueButtons.Add(TroopType.BARBARIAN, gridGo.transform.FindChild("BARBARIAN").gameObject);
        queueButtons.Add(TroopType.ARCHER, gridGo.transform.FindChild("ARCHER").gameObject);
        queueButtons.Add(TroopType.GIANT, gridGo.transform.FindChild("GIANT").gameObject);
        queueButtons.Add(TroopType.GOBLIN, gridGo.transform.FindChild("GOBLIN").gameObject);
        queueButtons.Add(TroopType.WALLBREAKER, gridGo.transform.FindChild("WALLBREAKER").gameObject);
        queueButtons.Add(TroopType.FAIRY, gridGo.transform.FindChild("FAIRY").gameObject);
        queueButtons.Add(TroopType.BALLOON, gridGo.transform.FindChild("BALLOON").gameObject);
        queueButtons.Add(TroopType.BOMBER, gridGo.transform.FindChild("BOMBER").gameObject);
        queueButtons.Add(TroopType.GOLEM, gridGo.transform.FindChild("GOLEM").gameObject);
        queueButtons.Add(TroopType.GRIFFIN, gridGo.transform.FindChild("GRIFFIN").gameObject);
    }

    public void SetGameObject(List<BgBarrack.TrainningTroopTypeInfo> troopQueueList)
    {
        bool isExist = false;
        _trainningHousingSpace = 0;

        // For each troop index, the queue is scanned for a matching entry. count ends up as that
        // entry's position in the queue and is passed to the button, and the flag is true for the
        // first five positions. For example, an entry at position 5 (the sixth) gets false.
        for (int i = 0; i < queueButtons.Count; i++)
        {
            int count = 0;
            foreach (BgBarrack.TrainningTroopTypeInfo troop in troopQueueList)
            {
                if ((int)troop.troopType == i)
                {
                    // Adds this entry's housing space to the running total; 4 troops of housing 3
                    // add 12.
                    _trainningHousingSpace += (troop.count * Main.instance.myPlayerDataManager.playerData.troopData.GetCurrentLevelTroopProductTable(troop.troopType).housingSpace);
                    
                    queueButtons[troop.troopType].GetComponent<BarrackQueueButton>().SettingButtonInfo(count, troop.count, count<5 ? true : false);
                    SetTrainingCount(troop.troopType, troop.count);

                    isExist = true;
                    break;
                }
                count++;
            }

            if (!isExist)
            {
                // A troop type that is not in the queue gets an empty button and a blank count
                // label.
                queueButtons[(TroopType)i].GetComponent<BarrackQueueButton>().SettingButtonInfo(0, 0, false);
                SetTrainingCount((TroopType)i, 0, false);
            }

            isExist = false;
        }
    }

    public void SetProgressBar(bool isSomethingInQueue)
    {
        //Hack : Always show queue remaining time when it is stopped
        if (_bgBarrack.isStoped)
            isSomethingInQueue = false;

        trainingProgressbar.gameObject.SetActive(isSomethingInQueue);
    }

    /// <summary>
    /// The finish button is greyed to half brightness when the army's housing space plus the queued
    /// housing space exceeds total troop capacity. For example, 180 + 30 &gt; 200 greys it and sets
    /// _canFinishAll to false.
    /// </summary>
    public void SetButtonState()
    {
        //Finish All Button Set
        if ((Main.instance.myPlayerDataManager.playerData.troopData.totalTroopObjectHousingSpace + _trainningHousingSpace) > Main.instance.myPlayerDataManager.playerData.bgData.totalTroopCapacity)
        {
            _canFinishAll = false;

            UISprite[] sprites = finishButton.GetComponentsInChildren<UISprite>(true);
            foreach (UISprite sprite in sprites) sprite.color = new Color(0.5f, 0.5f, 0.5f);

            UILabel[] labels = finishButton.GetComponentsInChildren<UILabel>(true);
            foreach (UILabel label in labels) label.color = new Color(0.5f, 0.5f, 0.5f);
        }
        else
        {
            _canFinishAll = true;

            UISprite[] sprites = finishButton.GetComponentsInChildren<UISprite>(true);
            foreach (UISprite sprite in sprites) sprite.color = new Color(1, 1, 1);

            UILabel[] labels = finishButton.GetComponentsInChildren<UILabel>(true);
            foreach (UILabel label in labels) label.color = new Color(1, 1, 1);
        }

        //BarrackItemButton Set
        for (int i = 0; i < trainableTroopGo.Count(); i++)
        {
            // The level lock is checked first, so a troop that needs a higher barrack level shows
            // the dot and the required level even if space is free.
            if (_bgBarrack.bgProductTable.level < _bgBarrack.troopData.GetCurrentLevelTroopProductTable((TroopType)i).requiredBarrackLevel)
            {
                dotTroopGo[i].SetActive(true);
                trainableTroopGo[i].SetActive(false);
                normalTroopGo[i].SetActive(false);
                grayTroopGo[i].SetActive(false);

                dotTroopDesc[i].text = string.Format(
                    LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_UpgradeBarrack), 
                    _bgBarrack.troopData.GetCurrentLevelTroopProductTable((TroopType)i).requiredBarrackLevel);
            }

            //no housing space
            else if (_bgBarrack.bgProductTable.capacity < (_bgBarrack.currentHousingSpace + _bgBarrack.troopData.GetCurrentLevelTroopProductTable((TroopType)i).housingSpace))
            {
                trainableTroopGo[i].SetActive(true);
                grayTroopGo[i].SetActive(true);
                normalTroopGo[i].SetActive(false);
                dotTroopGo[i].SetActive(false);
            }
            else
            {
                trainableTroopGo[i].SetActive(true);
                normalTroopGo[i].SetActive(true);
                grayTroopGo[i].SetActive(false);
                dotTroopGo[i].SetActive(false);
            }
        }

        //Hackyday
        GetComponent<UIPanel>().Refresh();
    }

    public void SetTotalCapacity(int totalTrainingCostSum, int totalTroopHousingSpace, int totalTroopCapacity)
    {
        // The figure on the left is the queued housing space plus the army's housing space; the
        // figure on the right is total troop capacity.
        totalCapacity.text = string.Format("{0} / {1}", totalTrainingCostSum + totalTroopHousingSpace, totalTroopCapacity);
    }

    public void SetTrainDesc()
    {
        // Full only when the barrack is stopped, the army exactly equals total capacity and troops
        // are still queued.
        bool isFull = _bgBarrack.isStoped && _bgBarrack.troopData.totalTroopObjectHousingSpace == _bgBarrack.bgData.totalTroopCapacity && _bgBarrack.hasTroopsInQueue;

        canTrainDesc.SetActive(!isFull);
        cannotTrainDesc.SetActive(isFull);
    }

    public void SetTrainTitle(int currentQueueCostSum, int barrackCapacity)
    {
        trainTitleCapacity.text = string.Format("{0} / {1}", currentQueueCostSum, barrackCapacity);
    }

    public void SetTrainingCount(Player.Troop.TroopType troopType, int count, bool isExist = true)
    {
        if (isExist)
        {
            // A count of 3 is shown as "x3". When isExist is false the label is blanked instead.
            trainingCountByTroop[(int)troopType].text = string.Format("x{0}", count);
        }
        else
        {
            trainingCountByTroop[(int)troopType].text = string.Empty;
        }
    }

    public void SetTrainingRemainTime()
    {
        // An empty queue clears the label. A stopped barrack shows the stopped text. Otherwise the
        // timer's remaining time is formatted, when a timer exists.
        if (_bgBarrack.hasTroopsInQueue == false)
        {
            trainingRemainTime.text = string.Empty;
            return;
        }

        if (_bgBarrack.hasTroopsInQueue == false && _bgBarrack.isTraining == false)
        {
            trainingRemainTime.text = string.Empty;
            return;
        }

        if (_bgBarrack.hasTroopsInQueue == true && _bgBarrack.isStoped)
        {
            trainingRemainTime.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.BuildHud_BarrackStopped);
            return;
        }

        if (TimerManager.instance.IsTimerExist(_bgBarrack.GetTimerID()))
        {
            trainingRemainTime.text = JWWW.instance.serverTimestamp.GetRemainingTimeToString(TimerManager.instance.GetRemainingTime(_bgBarrack.GetTimerID()));
        }
    }

    public void SetTotalTime(long currentTotalTime)
    {
        totalTime.text = JWWW.instance.serverTimestamp.GetRemainingTimeToString(currentTotalTime);
    }

    public void SetFinishCost(int time)
    {
        // The time is in seconds. The gem price is discounted by the current event rate before it
        // is shown.
        int gem = Main.instance.myPlayerDataManager.playerData.basicData.CalculateGemByTime(time);
        finishCost.text = EventManager.instance.CalcDiscountedValue(gem, _eventInfo.rate).ToString();
    }

    public void SetTrainingProgressBar()
    {
        // progressTrain is used directly as the slider's fill value.
        trainingProgressbar.sliderValue = _bgBarrack.progressTrain;
    }
    #endregion
    //Get

    public int CalcTrainingCostSum(List<BgBarrack.TrainningTroopTypeInfo> troopQueueList)
    {
        // Sums count times current-level housing space over the queue. For example, 2 troops of
        // housing 5 and 4 of housing 1 give 14.
        int sum = 0;

        foreach (BgBarrack.TrainningTroopTypeInfo troop in troopQueueList)
        {
            sum += troop.count * _bgBarrack.troopData.GetCurrentLevelTroopProductTable(troop.troopType).housingSpace;
        }

        return sum;
    }

    #region DiscountEvent
    private void SetCostUi(TroopProductTable productTable, NguiController.CostType costType, UISprite costImage, UILabel costLabel)
    {
        string cost = string.Empty;

        // Only NECTAR sets the label and icon; any other cost type leaves the label empty.
        switch (costType)
        {
            case NguiController.CostType.NECTAR:
                cost = productTable.trainNectar.ToString();
                costImage.spriteName = "CommonIcon_Resource_Nectar";
                break;
        }

        costLabel.text = cost;
    }

    private void CheckDiscountEvent()
    {
        // A discount event takes precedence over a boosting coupon. When neither applies, both
        // banners keep whatever state they had, and _discountEvent stays null, which stops the
        // discount countdown in Update.
        _eventInfo = EventManager.instance.GetAppliedEvent(BaseEvent.EventType.DISCOUNT_TROOPINSTANTCOMPLETE);
        _discountEvent = null;
        if (_eventInfo.eventId != null)
        {
            boostingCouponGo.SetActive(false);
            discountEventGo.SetActive(true);
            _discountEvent = EventManager.instance.buildModeEvent[_eventInfo.eventId] as DiscountTroopInstantComplete;
            discountEventLabel.text = string.Format(
                LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.DiscountEvent_DiscountGem), _eventInfo.rate);
        }
        else if (_eventInfo.boostingType != null)
        {
            boostingCouponGo.SetActive(true);
            discountEventGo.SetActive(false);
            boostingCouponLabel.text = string.Format(
                LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.DiscountEvent_DiscountGem), _eventInfo.rate);
        }
    }
    #endregion

    public void BeforeBgObject()
    {
        // Picks the previous barrack in the linked list and slides the window left, so Init must
        // have found an Animator. SetGameObject is called after Init because Init only redraws the
        // queue buttons when the new barrack has troops queued.
        BgData.LinkedWindows linkedWindows = bgData.GetBeforeBgObjectsInList(
            Main.instance.myPlayerDataManager.playerData.bgData.barrackLinkedList,
            gameObject.name,
            _bgBarrack);

        _windowAnimator.SetTrigger("Left");
        Init(linkedWindows.param as BgObject);
        SetGameObject((linkedWindows.param as BgBarrack).trainningTroopTypeInfos);
    }

    public void NextBgObject()
    {
        // Same as BeforeBgObject but moves to the next barrack and slides right.
        BgData.LinkedWindows linkedWindows = bgData.GetNextBgObjectsInList(
            Main.instance.myPlayerDataManager.playerData.bgData.barrackLinkedList,
            gameObject.name,
            _bgBarrack);

        _windowAnimator.SetTrigger("Right");
        Init(linkedWindows.param as BgObject);
        SetGameObject((linkedWindows.param as BgBarrack).trainningTroopTypeInfos);
    }
}
