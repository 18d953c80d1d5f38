/*
 * Drives the barrack screen, where troops are queued for training, training is finished early for
 * gems, and the army's current troops are shown and removed in an edit mode. Init binds the window
 * to one barrack and the player's troop and building data. It builds the queue, train and
 * army-count button grids, and checks which gem discount or boosting coupon applies. Update runs
 * every frame: it redraws labels and buttons when the barrack sets its isDirtyBarrack flag, and it
 * tracks the training timer and the discount's remaining time. Training requests go through
 * CanEnqueue and TrainTroops, while edit mode collects removals in removedList until
 * DidConfirmEdit applies them to the troop data.
 */
using System;
using System.Collections.Generic;
using RenriVo.AssistantSystem.J;
using Beebyte.Obfuscator;
using RenriVo.Controller;
using RenriVo.Base;
using RenriVo.Base.Event;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.BaseSystem.Buttons;
using RenriVo.GUI.Components;
using RenriVo.GUI.Popup;
using RenriVo.Manager;
using LocalizationSystem;
using Player.Boosting;
using Player.Troop;
using Player.Bg;
using Player.Bg.Interface;
using UnityEngine;

namespace RenriVo.GUI.Windows
{
    /// <summary>
    /// Window bound to one barrack at a time; BeforeBgObject and NextBgObject rebind it to
    /// neighbouring barracks by calling Init again.
    /// </summary>
    public class BarrackWindow : BaseWindow
    {

        #region Private Fields


        const int HOUR = 3600;
        const int MINUTE = 60;

        /// <summary>
        /// Barrack this window currently shows, taken from the Init argument; almost every method
        /// reads its queue, capacity and timer state.
        /// </summary>
        private BgBarrack _bgBarrack;

        private CompBgBarrack _compBgBarrack;

        /// <summary>
        /// Housing space of everything queued, recomputed in SetQueueButtons and compared in
        /// SetButtonState against free army capacity.
        /// </summary>
        private int _trainningHousingSpace;

        public GameObject queueGridGo;
        public UIGrid totalTroopInfoGrid;
        public UIGrid trainButtonGrid;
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
        public GameObject queueComponentPrefab;
        public GameObject TroopTrainComponentPrefab;
        public UISlider trainingProgressbar;
        public UILabel trainingRemainTime;
        public UILabel totalTroopCountLabel;

        public GameObject normalModeButtons;
        public GameObject editModeButtons;

        /// <summary>
        /// Discount or coupon info from CheckDiscountEvent; its rate scales every gem cost and its
        /// eventId and boostingType go into action logs.
        /// </summary>
        private EventManager.appliedEventInfo _eventInfo;

        public GameObject discountEventGo;
        public UILabel discountEventLabel;
        public UILabel discountRemainingTimeLabel;
        private DiscountTroopInstantComplete _discountEvent;
        /// <summary>
        /// Last remaining discount time shown, so the label is only reformatted when the value
        /// changes.
        /// </summary>
        private long _oldRemainingTime;
        public UILabel boostingCouponLabel;

        /// <summary>
        /// Queue buttons keyed by troop type; built once by InitQueueButton and kept on later Init
        /// calls because that method returns early when this is not empty.
        /// </summary>
        public Dictionary<TroopType, GameObject> queueButtons = new Dictionary<TroopType, GameObject>();
        private Dictionary<TroopType, BarrackQueueButton> _totalTroopInfoButtons = new Dictionary<TroopType, BarrackQueueButton>();
        /// <summary>
        /// Train buttons keyed by troop type, rebuilt on every Init; SetTrainingCount and the
        /// repeat-button helpers look buttons up here.
        /// </summary>
        private Dictionary<TroopType, TroopTrainComponent> _troopTrainComponentList = new Dictionary<TroopType, TroopTrainComponent>();

        private Animator _windowAnimator;

        /// <summary>
        /// Set by SetButtonState; false when army troops plus queued troops exceed total troop
        /// capacity, which blocks FinishAllTraining.
        /// </summary>
        private bool _canFinishAll;

        /// <summary>
        /// Cached army housing total; -1 never equals a real total, so the first
        /// RefreshTotalTroopObjectHousingSpace after Init always redraws.
        /// </summary>
        private int _lastTotalTroopObjectHousingSpace = -1;

        /// <summary>
        /// Troop type of the last train click, kept so RetryTrainTroop can repeat the same request
        /// after the resource popup.
        /// </summary>
        private TroopType _lastTriedTroopType = TroopType.NONE;

        private bool _isEditMode;

        /// <summary>
        /// Pending removals in edit mode, troop type to count; applied in DidConfirmEdit and
        /// discarded on cancel.
        /// </summary>
        private Dictionary<TroopType, int> removedList = new Dictionary<TroopType, int>();

        #endregion


        #region Public Fields


        public BgData bgData
        {
            get;
            private set;
        }

        public TroopData troopData
        {
            get;
            private set;
        }


        #endregion


        #region Public Functions


        /// <summary>
        /// Argument must be a BgObject, and it is then cast to BgBarrack; any other argument leaves
        /// the window untouched apart from the reset buttons above.
        /// </summary>
        public override void Init(object windowInitArg)
        {
            base.Init (windowInitArg);

            helpButton.SetActive(false);
            normalModeButtons.SetActive(true);
            editModeButtons.SetActive(false);

            // Dequeues an active popup first, for example the event-ended popup whose button calls
            // this method again.
            if (PopupManager.instance.IsPopupActive() == true)
                PopupManager.instance.Dequeue ();
            if(windowInitArg is BgObject) 
            {
                _lastTriedTroopType = TroopType.NONE;
                _trainningHousingSpace = 0;
                _lastTotalTroopObjectHousingSpace = -1;
                _canFinishAll = true;
                _isEditMode = false;

                var bgObject = windowInitArg as BgObject;

                troopData = Main.instance.myPlayerDataManager.playerData.troopData;
                bgData = Main.instance.myPlayerDataManager.playerData.bgData;

                CheckDiscountEvent();

                _troopTrainComponentList.Clear ();
                _bgBarrack = bgObject as BgBarrack;

                // InitWindowData must run before the housing sum and buttons below, which read the
                // barrack's queue and tables.
                _bgBarrack.InitWindowData ();

                // Recomputes the queued housing space from the queue itself; CheckButtonState,
                // called by InitTrainingButtons, needs this value.
                _bgBarrack.currentHousingSpace = CalcTrainingCostSum(_bgBarrack.trainningTroopTypeInfos);
                SetTrainTitle (_bgBarrack.currentHousingSpace, _bgBarrack.bgProductTable.capacity);
                SetProgressBar (_bgBarrack.hasTroopsInQueue);
                SetTrainDesc ();
                InitQueueButton ();
                InitTrainingButtons ();
                InitTotalTroopCountInfo();
                // Only a non-empty queue needs counts copied onto the queue and train buttons;
                // otherwise they keep the zeros set when built.
                if(_bgBarrack.hasTroopsInQueue == true)
                {
                    SetQueueButtons (_bgBarrack.trainningTroopTypeInfos);
                    foreach(var item in _bgBarrack.trainningTroopTypeInfos)
                        SetTrainingCount (item.troopType , item.count , false);
                }
                trainingGo.SetActive(!(_bgBarrack.trainningTroopTypeInfos.Count == 0));

                // Without an Animator the method returns here, so nextButtons keeps whatever state
                // it had.
                _windowAnimator = gameObject.GetComponent<Animator>();		
                if (_windowAnimator == null) 
                    return;
                // Hides the previous/next arrows when the barrack list has exactly one entry.
                nextButtons.SetActive(!(bgData.barrackLinkedList.Count == 1));
            }
        }

        /// <summary>
        /// In build mode, logs the troop state on close with a time of 0 and the current event
        /// info.
        /// </summary>
        public override void Close ()
        {
            base.Close();

            if (Main.instance.gameMode == Main.GameModeType.BUILD)
                NetworkManager.instance.RequestActionLogTroopState(troopData, bgData, 0, _eventInfo.eventId, _eventInfo.boostingType);
        }


        #endregion


        #region Private Functions

        /// <summary>
        /// Colours the train and finish buttons once before the first Update.
        /// </summary>
        protected override void Start ()
        {
            base.Start();
            SetButtonState ();
        }

        void OnDestroy ()
        {
            _windowAnimator = null;
        }

        protected override BoostingCouponType GetBoostingCouponType()
        {
            return BoostingCouponType.TROOP_QC;
        }

        /// <summary>
        /// Runs each frame: the labels refresh first, a dirty barrack then redraws everything, and
        /// then the discount countdown and training timer are handled.
        /// </summary>
        protected override void Update()
        {
            base.Update ();

            SetTrainingRemainTime ();
            SetTrainDesc();
            RefreshTotalTroopObjectHousingSpace();

            // The flag is cleared before redrawing, so one change to the barrack produces one full
            // redraw; the edit-mode handlers set it to force one.
            if (_bgBarrack.isDirtyBarrack == true) {
                _bgBarrack.isDirtyBarrack = false;

                SetQueueButtons (_bgBarrack.trainningTroopTypeInfos);
                SetProgressBar (_bgBarrack.hasTroopsInQueue);
                SetTotalCapacity (_bgBarrack.totalHousingSpace, _bgBarrack.troopData.totalTroopObjectHousingSpace, _bgBarrack.bgData.totalTroopCapacity );

                SetTrainTitle (_bgBarrack.currentHousingSpace, _bgBarrack.bgProductTable.capacity);
                SetTotalTime (_bgBarrack.GetTotalTrainingTime ());
                // Finish cost is priced from the full training time; the cast to int truncates it.
                SetFinishCost ((int)_bgBarrack.GetTotalTrainingTime ());
                SetButtonState ();
                trainingGo.SetActive (_bgBarrack.hasTroopsInQueue);
                beforeTrainGo.SetActive(!_bgBarrack.hasTroopsInQueue);
            }

            // Counts down the discount banner each frame and hides it once the event end time has
            // passed.
            if(_discountEvent != null && discountEventGo.activeSelf == true)
            {
                var remainingDel = JWWW.instance.serverTimestamp.GetRemainingTime(_discountEvent.endTime);
                if (remainingDel > 0)
                {
                    if (_oldRemainingTime != remainingDel)
                    {
                        _oldRemainingTime = remainingDel;
                        discountRemainingTimeLabel.text =
                            string.Format(
                                LocalizationTable.instance.GetString(LocalizationType.Event_Remain),
                                JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(_oldRemainingTime, false));
                    }                    
                }
                else
                    discountEventGo.SetActive(false);
            }

            // With a running queue the training timer drives the labels; a stopped queue only
            // tracks which troop trains first; an empty queue resets the title, cost and time.
            if (_bgBarrack.hasTroopsInQueue == true) {
                if ( _bgBarrack.isStoped == false) {

                    // No timer for this barrack yet means nothing to read this frame, so the rest
                    // of Update is skipped.
                    if (TimerManager.instance.IsTimerExist (_bgBarrack.GetTimerID ()) == false)
                        return;
                    _bgBarrack.remainingTrainTime = TimerManager.instance.GetRemainingTime (_bgBarrack.GetTimerID ());

                    var totalTime = _bgBarrack.GetTotalTrainingTime();
                    if (_bgBarrack.remainingTrainTime > 0) {
                        // Total time and cost are rewritten only when the timer value moves, but
                        // the progress bar updates every frame.
                        if (_bgBarrack.oldRemainTrainTime != _bgBarrack.remainingTrainTime) {
                            SetTotalTime (totalTime);
                            SetFinishCost ((int)totalTime);
                            _bgBarrack.oldRemainTrainTime = _bgBarrack.remainingTrainTime;
                        }
                         
                        SetTrainingProgressBar();
                    } 					
                } else {
                    // While stopped, a change in queued housing space makes the current troopType
                    // the barrack's firstTroopToTrain.
                    if(_bgBarrack.currentHousingSpace != _bgBarrack.oldHousingSpace) {
                        if (_bgBarrack.troopType != _bgBarrack.firstTroopToTrain) {
                            _bgBarrack.firstTroopToTrain = _bgBarrack.troopType;
                        }
                        _bgBarrack.oldHousingSpace = _bgBarrack.currentHousingSpace;
                    }

                        
                }
            } else {
                SetTrainTitle (_bgBarrack.currentHousingSpace, _bgBarrack.bgProductTable.capacity);
                SetFinishCost (0);
                SetTotalTime (0);
            }

        }

        [SkipRename]
        private void OnClickCloseButton()
        {
            WindowManager.instance.PopWindow (null);
        }

        /// <summary>
        /// Restores hold-to-repeat on every train button; passed as the cancel callback of the
        /// resource popup.
        /// </summary>
        private void EnableAllRepeatingTrainButton()
        {
            foreach (var trainComponent in _troopTrainComponentList.Values) {
                var repeator = trainComponent.gameObject.GetComponent<UIButtonRepeatMessage>();
                if (repeator != null)
                    repeator.enabled = true;
            }
        }

        /// <summary>
        /// Throws KeyNotFoundException if no train button exists for the type.
        /// </summary>
        private void DisableRepeatingTrainButton(TroopType troopType)
        {
            var repeator = _troopTrainComponentList [troopType].gameObject.GetComponent<UIButtonRepeatMessage>();
            if (repeator != null)
                repeator.enabled = false;
        }

        private void DisableAllRepeatingTrainButton()
        {
            foreach (var trainComponent in _troopTrainComponentList.Values) {
                var repeator = trainComponent.gameObject.GetComponent<UIButtonRepeatMessage>();
                if (repeator != null)
                    repeator.enabled = false;
            }
        }

        /// <summary>
        /// Acts on the result of CanEnqueue: success queues the troop and bumps its button count,
        /// and each failure shows a message or popup. callbackFunction1 and callbackFunction2 are
        /// the resource popup's retry and cancel actions.
        /// </summary>
        private void TrainTroops(TroopType troopType, TrainResultType trainResultType, DelegateCallbackNoParam callbackFunction1, DelegateCallbackNoParam callbackFunction2)
        {
            switch(trainResultType)
            {
                case TrainResultType.SUCCESS:
                    _bgBarrack.EnqueueTroopTypeForTraining (troopType);
                    _troopTrainComponentList [troopType].AddTroopCount ();										
                    break;
                // Barrack is full, so the click is ignored without any message.
                case TrainResultType.INSUFFICIENT_CAPACITY:
                    //Can't train any more
                    break;
                case TrainResultType.INSUFFICIENT_RESOURCECAPACITY:
                    // Message depends on whether the troop costs nectar (trainNectar above 0) or
                    // the other currency.
                    if (troopData.GetCurrentLevelTroopProductTable(troopType).trainNectar > 0)
                        NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_NotEnoughNectar2), 5.0f);
                    else
                        NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.BarrackWindow_PurchaseAetherTroopWarning), 5.0f);
                    break;
                case TrainResultType.INSUFFICIENT_RESOURCE:
                    // Stops hold-to-repeat first, so repeated presses don't open more popups while
                    // this one is up.
                    DisableAllRepeatingTrainButton();
                    PopupHelper.instance.NeedResourcePopup(troopData.GetCurrentLevelTroopProductTable(troopType), troopData.GetCurrentLevelTroopProductTable(troopType).trainNectar > 0 ? NguiController.CostType.NECTAR : NguiController.CostType.AETHER, callbackFunction1, callbackFunction2, true);
                    break;
            }
        }

        /// <summary>
        /// The parameter is unboxed as int and then converted, so it must box an int-sized value;
        /// any other boxed type throws InvalidCastException.
        /// </summary>
        public void TrainTroop(object troopTypeParam)
        {
            _lastTriedTroopType = (TroopType)(int)troopTypeParam;

            var resultType = _bgBarrack.CanEnqueue(_lastTriedTroopType);

            TrainTroops (_lastTriedTroopType, resultType, RetryTrainTroop, EnableAllRepeatingTrainButton);
        }

        /// <summary>
        /// Re-checks CanEnqueue for the stored troop type, since resources may have changed after
        /// the popup, and passes itself again so a second shortfall can retry.
        /// </summary>
        private void RetryTrainTroop()
        {
            var resultType = _bgBarrack.CanEnqueue(_lastTriedTroopType);

            TrainTroops (_lastTriedTroopType, resultType, RetryTrainTroop, EnableAllRepeatingTrainButton);
        }

        public void CancelTrain(TroopType troopType)
        {
            _bgBarrack.CancelTrain (troopType);
        }

        public void ShowTroopInfo(TroopProductTable productTable)
        {
            // The window is pushed before GetWindow is called, so the lookup finds the instance
            // that receives the troop info.
            WindowManager.instance.PushWindow<TroopInfoWindow>(null,true);		
            WindowManager.instance.GetWindow<TroopInfoWindow>().SetTroopInfo(productTable);
        }


        /// <summary>
        /// Pays gems to finish the whole queue at once, after several checks in order: event
        /// expiry, stopped barrack or no deploy room, then the capacity flag from SetButtonState.
        /// </summary>
        [SkipRename]
        private void FinishAllTraining()
        {
            // If the applied discount event has ended, the price shown is stale; the popup's
            // confirm re-runs Init with this barrack, which re-reads the event before any gems are
            // spent.
            if (_eventInfo.eventId != null && JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() > EventManager.instance.buildModeEvent[_eventInfo.eventId].endTime)
            {
                PopupManager.instance.Enqueue<OneButtonPopup>(new OneButtonPopup.InitArguments
                {
                    titleText = LocalizationTable.instance.GetString(LocalizationType.EventEndPopup_Title),
                    descText = LocalizationTable.instance.GetString(LocalizationType.EventEndPopup_Desc),
                    resourceType = BasePopup.ResourceType.NONE,
                    buttonClickHandler = this.Init,
                    buttonArg = _bgBarrack,
                    buttonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Confirm)
                }, BasePopup.PopupType.NORMAL);
                return;
            }

            // A stopped barrack, or a non-empty queue that can't deploy, means there is no room in
            // the army camp.
            if (_bgBarrack.isStoped == true || (_bgBarrack.hasTroopsInQueue == true && _bgBarrack.canDeploy == false))
            {
                NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_NeedArmyCamp), 5.0f);
                return;
            }

            if (_canFinishAll == false)
            {
                NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_NeedArmyCamp), 5.0f);
                return;
            }

            // Prices only the training time that fits below capacity, rounded up; for example 90.2
            // seconds becomes 91.
            long time = Mathf.CeilToInt((float)_bgBarrack.GetTotalTrainingTimeBelowCapacity());
            int gem = Main.instance.myPlayerDataManager.playerData.basicData.CalculateGemByTime(time);

            // Applies the event's discount rate to the gem price, so it matches the cost
            // SetFinishCost shows.
            gem = EventManager.instance.CalcDiscountedValue (gem, _eventInfo.rate);

            if(gem <= Main.instance.myPlayerDataManager.playerData.basicData.gem)
            {
                // tempGem is set to the price just before UseGem, which takes no argument.
                Main.instance.myPlayerDataManager.playerData.basicData.tempGem = gem;
                Main.instance.myPlayerDataManager.playerData.basicData.UseGem();
                FiveRocksManager.instance.TrackUseGem(FiveRocksManager.GEM_USE_TYPE.TROOP_TRAIN_FINISH_NOW, gem, null);

                _bgBarrack.FinishNow();

                if(Main.instance.gameMode == Main.GameModeType.BUILD)
                    NetworkManager.instance.RequestActionLogTroopState (troopData, bgData, time, _eventInfo.eventId, _eventInfo.boostingType);
            }
            else
            {
                PopupHelper.instance.NeedGemPopup();
            }
        }

        /// <summary>
        /// Builds one queue button per troop type index from 0 to troopLevels.Count minus 2; with 6
        /// levels that is types 0 to 4.
        /// </summary>
        private void InitQueueButton()
        {
            if (queueButtons.Count > 0)
                return;

            RenriVoUtility.DeleteChildObject(queueGridGo, true);

            for (var i = 0; i < troopData.troopLevels.Count - 1; i++)
            {
                GameObject newButton = (GameObject)Instantiate(queueComponentPrefab);
                var button = newButton.GetComponent<BarrackQueueButton>();
                button.transform.parent = queueGridGo.transform;
                button.transform.localPosition = Vector3.zero;
                button.transform.localScale = Vector3.one;
                button.gameObject.name = ((TroopType)i).ToString();
                button.SetButtonInfo(BarrackQueueButton.ButtonState.QUEUE, (TroopType)i, 0, false);
                queueButtons.Add((TroopType)i, button.gameObject);
            }

            queueGridGo.GetComponent<UIGrid>().repositionNow = true;
        }

        /// <summary>
        /// Writes each queue entry's count onto the button for its troop type, zeros the others,
        /// and totals the queued housing space along the way.
        /// </summary>
        public void SetQueueButtons(List<BgBarrack.TrainningTroopTypeInfo> troopQueueList)
        {
            var didAdd = false;

            _trainningHousingSpace = 0;

            // Set buttons
            for (var i=0; i<queueButtons.Count; i++)
            {
                for (var j=0; j<troopQueueList.Count; j++)
                {
                    // The queue contains this troop type
                    if ((int)troopQueueList[j].troopType == i)
                    {
                        // For example, 3 troops of housing space 2 add 6.
                        _trainningHousingSpace += troopQueueList[j].count * troopData.GetCurrentLevelTroopProductTable(troopQueueList[j].troopType).housingSpace;
                        queueButtons[troopQueueList[j].troopType].GetComponent<BarrackQueueButton>()
                            .SetButtonInfo(BarrackQueueButton.ButtonState.QUEUE, troopQueueList[j].troopType, troopQueueList[j].count, j < 5 ? true : false);
                        SetTrainingCount(troopQueueList[j].troopType, troopQueueList[j].count, true);
                        // Renames the button with a two-digit queue position; position 3 of ARCHER
                        // gives "03_ARCHER".
                        queueButtons[troopQueueList[j].troopType].gameObject.name = j.ToString("D2") + "_" + troopQueueList[j].troopType.ToString();
                        didAdd = true;
                        break;
                    }
                }
                if (!didAdd)
                {
                    queueButtons[(TroopType)i].GetComponent<BarrackQueueButton>()
                        .SetButtonInfo (BarrackQueueButton.ButtonState.QUEUE, (TroopType)i, 0, false);

                    SetTrainingCount((TroopType)i, 0, false);
                }
                // Reset for the next type; without it one match would skip zeroing every later
                // button.
                didAdd = false;
            }

            queueGridGo.GetComponent<UIGrid>().repositionNow = true;
        }

        public void SetProgressBar(bool isSomethingInQueue)
        {
            // A stopped barrack hides the bar even when troops are queued.
            if (_bgBarrack.isStoped == true)
                isSomethingInQueue = false;

            trainingProgressbar.gameObject.SetActive(isSomethingInQueue);
        }

        /// <summary>
        /// Rebuilds the train buttons for types 0 to troopLevels.Count minus 2, skipping types with
        /// no current-level product table.
        /// </summary>
        private void InitTrainingButtons()
        {
            _troopTrainComponentList.Clear();
            RenriVoUtility.DeleteChildObject(trainButtonGrid.gameObject, true);

            var productTables = new List<TroopProductTable>();
            for (var i = 0; i < troopData.troopLevels.Count - 1; i++)
            {
                var productTable = troopData.GetCurrentLevelTroopProductTable((TroopType) i);
                if(productTable != null)
                    productTables.Add(productTable);
            }

            for (int i = 0; i < productTables.Count; i++)
            {
                GameObject newButton = (GameObject)Instantiate(TroopTrainComponentPrefab);
                var button = newButton.GetComponent<TroopTrainComponent>();
                button.Init(productTables[i], CheckButtonState(productTables[i]));

                // Name combines the sort order, padded to two digits, and the troop type.
                button.gameObject.name = productTables[i].troopSortingOrder.ToString("D2") + "_" + productTables[i].troopResourceTable.troopType;

                button.transform.parent = trainButtonGrid.transform;
                button.transform.localPosition = Vector3.zero;
                button.transform.localScale = Vector3.one;

                _troopTrainComponentList.Add(productTables[i].troopResourceTable.troopType, button);
            }

            trainButtonGrid.repositionNow = true;

            // Refreshes the parent UIPanel after the children are rebuilt.
            trainButtonGrid.transform.parent.GetComponent<UIPanel>().Refresh();
        }


        /// <summary>
        /// DOT when the barrack level is below the troop's required level, checked first; GRAY when
        /// the troop won't fit; otherwise NORMAL. For example, capacity 20, 18 queued and housing 5
        /// gives 23, which is more than 20, so GRAY.
        /// </summary>
        public TroopTrainComponent.ButtonState CheckButtonState(TroopProductTable troopProductTable)
        {
            if (_bgBarrack.bgProductTable.level < troopProductTable.requiredBarrackLevel)
            {
                return TroopTrainComponent.ButtonState.DOT;
            }
            if (_bgBarrack.bgProductTable.capacity < _bgBarrack.currentHousingSpace + troopProductTable.housingSpace)
            {
                return TroopTrainComponent.ButtonState.GRAY;
            }
            return TroopTrainComponent.ButtonState.NORMAL;
        }

        /// <summary>
        /// Recolours the train buttons from CheckButtonState, then greys or restores the finish
        /// button and sets _canFinishAll.
        /// </summary>
        public void SetButtonState()
        {
            foreach (var trainComponent in _troopTrainComponentList.Values)
            {
                trainComponent.SetButtonState(CheckButtonState(trainComponent.cachedProductTable));
            }

            // For example, 40 in the army plus 15 queued is 55, which exceeds a capacity of 50, so
            // finishing is blocked.
            if (troopData.totalTroopObjectHousingSpace + _trainningHousingSpace > bgData.totalTroopCapacity)
            {
                _canFinishAll = false;
                var spriteList = finishButton.GetComponentsInChildren<UISprite>(true);
                foreach (var sprite in spriteList)
                {
                    // Half-bright grey marks the finish button as unavailable; the else branch
                    // resets it to white.
                    sprite.color = new Color(0.5f, 0.5f, 0.5f);
                }

                var labelList = finishButton.GetComponentsInChildren<UILabel>(true);
                foreach (var label in labelList)
                {
                    label.color = new Color(0.5f, 0.5f, 0.5f);
                }
            }
            else
            {
                _canFinishAll = true;
                var spriteList = finishButton.GetComponentsInChildren<UISprite>(true);
                foreach (var sprite in spriteList)
                {
                    sprite.color = new Color(1, 1, 1);
                }

                var labelList = finishButton.GetComponentsInChildren<UILabel>(true);
                foreach (var label in labelList)
                {
                    label.color = new Color(1, 1, 1);
                }
            }

            GetComponent<UIPanel>().Refresh();
        }

        /// <summary>
        /// Shows queued plus army housing space against total troop capacity.
        /// </summary>
        public void SetTotalCapacity (int totalTrainingCostSum, int totalTroopHousingSpace, int totalTroopCapacity)
        {
            totalCapacity.text = string.Format("{0} / {1}", totalTrainingCostSum + totalTroopHousingSpace, totalTroopCapacity);
        }

        public void SetTrainDesc()
        {
            // Counts as full only when the barrack is stopped, the army exactly fills total
            // capacity and troops are still queued.
            bool playerFull = _bgBarrack.isStoped && _bgBarrack.troopData.totalTroopObjectHousingSpace == _bgBarrack.bgData.totalTroopCapacity && _bgBarrack.hasTroopsInQueue;
            canTrainDesc.SetActive(!playerFull);
            cannotTrainDesc.SetActive(playerFull);
        }

        public void SetTrainTitle(int currentQueueCostSum, int barrackCapacity)
        {
            trainTitleCapacity.text = string.Format("{0} / {1}", currentQueueCostSum, barrackCapacity);
        }

        /// <summary>
        /// isExist is not read; the count is set only if a train button exists for the type.
        /// </summary>
        public void SetTrainingCount(TroopType troopType, int count, bool isExist = true)
        {
            TroopTrainComponent trainComponent;
            if (_troopTrainComponentList.TryGetValue(troopType, out trainComponent))
                trainComponent.SetTroopCount(count);
        }

        /// <summary>
        /// Shows nothing for an empty queue and a stopped text for a stopped one; otherwise it
        /// shows the barrack timer's remaining time if that timer exists.
        /// </summary>
        public void SetTrainingRemainTime ()
        {
            if (_bgBarrack.hasTroopsInQueue == false) {
                trainingRemainTime.text = string.Empty;
            } else if (_bgBarrack.hasTroopsInQueue == false && _bgBarrack.isTraining == false) {
                trainingRemainTime.text = string.Empty;
            } else if (_bgBarrack.hasTroopsInQueue == true && _bgBarrack.isStoped == true) {
                trainingRemainTime.text = LocalizationTable.instance.GetString (LocalizationType.BuildHud_BarrackStopped);
            } else if (TimerManager.instance.IsTimerExist(_bgBarrack.GetTimerID()) == true)
                trainingRemainTime.text = JWWW.instance.serverTimestamp.GetRemainingTimeToString(TimerManager.instance.GetRemainingTime (_bgBarrack.GetTimerID()), false);
        }

        public void SetTotalTime (long currentTotalTime)
        {
            totalTime.text = JWWW.instance.serverTimestamp.GetRemainingTimeToString(currentTotalTime, false);
        }

        /// <summary>
        /// Converts seconds to gems with CalculateGemByTime and then applies the current discount
        /// rate.
        /// </summary>
        public void SetFinishCost (int time)
        {
            int gem = Main.instance.myPlayerDataManager.playerData.basicData.CalculateGemByTime(time);
            finishCost.text = EventManager.instance.CalcDiscountedValue(gem, _eventInfo.rate).ToString();
        }

        public void SetTrainingProgressBar()
        {
            trainingProgressbar.sliderValue = _bgBarrack.progressTrain;
        }

        /// <summary>
        /// Sums count times current-level housing space over the queue; for example 3 × 1 plus 2 ×
        /// 5 gives 13. An empty list gives 0.
        /// </summary>
        public int CalcTrainingCostSum (List<BgBarrack.TrainningTroopTypeInfo> troopQueueList)
        {
            var result = 0;
            foreach (var queue in troopQueueList) {
                result += queue.count * _bgBarrack.troopData.GetCurrentLevelTroopProductTable (queue.troopType).housingSpace;
            }
            return result;
        }



	    /// <summary>
	    /// Builds one army-count button for every troop type index, including the last, all hidden
	    /// at first; RefreshTotalTroopCountInfo fills in the ones to show.
	    /// </summary>
	    private void InitTotalTroopCountInfo()
        {
	        _totalTroopInfoButtons.Clear();

            RenriVoUtility.DeleteChildObject(totalTroopInfoGrid.gameObject, true);

	        for (var i = 0; i < troopData.troopLevels.Count; i++)
	        {
                GameObject newButton = (GameObject)Instantiate(queueComponentPrefab);
                var button = newButton.GetComponent<BarrackQueueButton>();
	            button.transform.parent = totalTroopInfoGrid.transform;
	            button.transform.localPosition = Vector3.zero;
	            button.transform.localScale = Vector3.one;	

	            button.SetButtonInfo(BarrackQueueButton.ButtonState.QUEUE, (TroopType)i, 0, false);
	            // Name uses the level 1 table's sort order.
	            button.gameObject.name = TroopTable.instance.GetTroopProductTable((TroopType)i, 1).troopSortingOrder.ToString("D2") + "_" + ((TroopType)i).ToString();
                button.gameObject.SetActive(false);

	            _totalTroopInfoButtons.Add((TroopType)i, button);
	        }

	        RefreshTotalTroopObjectHousingSpace();
	    }

	    /// <summary>
	    /// Edit mode returns early so pending removals on the buttons aren't overwritten.
	    /// </summary>
	    private void RefreshTotalTroopCountInfo()
	    {
	        if (_isEditMode || troopData == null)
	            return;
	        for (var i = 0; i < troopData.troopLevels.Count; i++)
	        {
	            // Types with no current-level table are skipped and keep their earlier state.
	            if (troopData.GetCurrentLevelTroopProductTable((TroopType)i) == null)
	                continue;

	            _totalTroopInfoButtons[(TroopType)i].SetButtonInfo (BarrackQueueButton.ButtonState.ARMYSHIP, (TroopType)i, troopData.GetTroopObjectCountByTroopType((TroopType) i), true, troopData.GetCurrentLevelTroopProductTable((TroopType)i).level);
	        }
            // The trojan horse shows a count of 1 only if it is rebuilt and troops are inside it.
            if(bgData.cachedTrojanHorse != null && ((IBgRebuildable)bgData.cachedTrojanHorse).isRebuilt == true && troopData.isTroopObjectsInTrojanHorse == true)
                _totalTroopInfoButtons[TroopType.TROJANHORSE].SetButtonInfo(BarrackQueueButton.ButtonState.ARMYSHIP, TroopType.TROJANHORSE, 1, true, bgData.cachedTrojanHorse.bgProductTable.level);
	        totalTroopInfoGrid.repositionNow = true;
	    }

	    /// <summary>
	    /// Called every frame but redraws only when the army housing total changes, using the
	    /// cached value.
	    /// </summary>
	    private void RefreshTotalTroopObjectHousingSpace()
	    {
	        if (_isEditMode)
	            return;
	        if (_lastTotalTroopObjectHousingSpace != troopData.totalTroopObjectHousingSpace)
	        {
	            totalTroopCountLabel.text =
	                string.Format(
	                    LocalizationTable.instance.GetString(LocalizationType.BarrackWindow_TroopCount),
	                    troopData.totalTroopObjectHousingSpace, _bgBarrack.bgData.totalTroopCapacity);
	            _lastTotalTroopObjectHousingSpace = troopData.totalTroopObjectHousingSpace;
                RefreshTotalTroopCountInfo();
	        }
	    }

        /// <summary>
        /// Only after the tutorial is complete: switches every army button to EDIT and clears
        /// earlier pending removals.
        /// </summary>
        [SkipRename]
        private void OnClickEditButton()
	    {
	        if (Main.instance.myPlayerDataManager.isTutorialComplete == true)
	        {
	            // Keys are made by casting indexes 0 to Count minus 1 to TroopType, which matches
	            // how InitTotalTroopCountInfo filled the dictionary.
	            for (var i = 0; i < _totalTroopInfoButtons.Count; i++)
	            {
	                _totalTroopInfoButtons[(TroopType)i].ChangeButtonState(BarrackQueueButton.ButtonState.EDIT, 0);
	            }

	            removedList.Clear();
	            normalModeButtons.SetActive(false);
	            editModeButtons.SetActive(true);
	            _isEditMode = true;
	        }
	    }

        [SkipRename]
	    private void OnClickEditConfirmButton()
	    {
	        // Confirm applies the removals through DidConfirmEdit; cancel only closes the popup
	        // and stays in edit mode.
	        PopupManager.instance.Enqueue<TwoButtonPopup>(new TwoButtonPopup.InitArguments
	        {
	            titleText = LocalizationTable.instance.GetString(LocalizationType.BarrackWindow_EditTitle),
	            descText = LocalizationTable.instance.GetString(LocalizationType.BarrackWindow_EditDesc),
	            resourceType = BasePopup.ResourceType.NONE,
	            firstButtonArg = null,
	            firstButtonClickHandler = DidConfirmEdit,
	            firstButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Confirm),
	            secondButtonArg = null,
	            secondButtonClickHandler = ClosePopup,
                secondButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Cancel)
            },
	        BasePopup.PopupType.NORMAL);
	    }

        /// <summary>
        /// Drops the pending removals and restores the label to the real total, since
        /// AddToRemovedTroopList lowered it.
        /// </summary>
        [SkipRename]
	    private void OnClickEditCancelButton()
	    {
	        removedList.Clear();
	        _isEditMode = false;
	        for (var i = 0; i < _totalTroopInfoButtons.Count; i++)
	        {
	            _totalTroopInfoButtons[(TroopType)i].ChangeButtonState(BarrackQueueButton.ButtonState.ARMYSHIP, 0);
	        }

	        normalModeButtons.SetActive(true);
	        editModeButtons.SetActive(false);

	        totalTroopCountLabel.text =
	            string.Format(LocalizationTable.instance.GetString(LocalizationType.BarrackWindow_TroopCount),
	                troopData.totalTroopObjectHousingSpace, _bgBarrack.bgData.totalTroopCapacity);

	        // Marks the barrack dirty so the next Update redraws the queue, capacity and buttons.
	        _bgBarrack.isDirtyBarrack = true;
	    }

	    /// <summary>
	    /// Closes the popup, removes the listed troops from the troop data, then leaves edit mode
	    /// and marks the barrack dirty for a redraw.
	    /// </summary>
	    private void DidConfirmEdit (object arg)
	    {
	        PopupManager.instance.Dequeue();
	        troopData.RemoveTroopObjects(removedList);

	        for (var i = 0; i < _totalTroopInfoButtons.Count; i++)
	        {
	            _totalTroopInfoButtons[(TroopType)i].ChangeButtonState(BarrackQueueButton.ButtonState.ARMYSHIP, 0);
	        }
	        removedList.Clear();

	        normalModeButtons.SetActive(true);
	        editModeButtons.SetActive(false);
	        _isEditMode = false;
	        _bgBarrack.isDirtyBarrack = true;
	    }

	    private void ClosePopup (object arg)
	    {
	        PopupManager.instance.Dequeue();
	    }

	    /// <summary>
	    /// Adds one removal for the type, recomputes the housing space of all pending removals, and
	    /// shows the army total minus that amount. For example, removing 2 troops of housing 3 from
	    /// 50 shows 44.
	    /// </summary>
	    public void AddToRemovedTroopList (TroopType troopType)
	    {
	        if (removedList.ContainsKey(troopType))
	        {
	            removedList[troopType]++;
	        }
	        else
	        {
	            removedList.Add(troopType, 1);
	        }

	        int housingSpace = 0;
	        foreach (var pair in removedList)
	        {
	            housingSpace += (troopData.GetCurrentLevelTroopProductTable(pair.Key).housingSpace * pair.Value);
	        }

	        totalTroopCountLabel.text =
	            string.Format(
	                LocalizationTable.instance.GetString(LocalizationType.BarrackWindow_TroopCount),
	                troopData.totalTroopObjectHousingSpace - housingSpace, _bgBarrack.bgData.totalTroopCapacity);
	    }

        /// <summary>
        /// Shows the discount banner when a troop instant-complete discount is active; otherwise
        /// shows the coupon banner if a boosting coupon applies. When neither applies, both banners
        /// keep their state.
        /// </summary>
        private void CheckDiscountEvent()
        {
            _eventInfo = EventManager.instance.GetAppliedEvent(BaseEvent.EventType.DISCOUNT_TROOPINSTANTCOMPLETE, false, null, 1);
            _discountEvent = null;
            if (_eventInfo.eventId != null)
            {
                boostingCouponGo.SetActive(false);
                discountEventGo.SetActive(true);
                // The event is looked up by id and cast; a null result leaves _discountEvent null,
                // which stops the countdown in Update.
                _discountEvent = EventManager.instance.buildModeEvent[_eventInfo.eventId] as DiscountTroopInstantComplete; 

                discountEventLabel.text = string.Format(
                            LocalizationTable.instance.GetString(LocalizationType.DiscountEvent_DiscountGem),
                            _eventInfo.rate);
            }
            else if(_eventInfo.boostingType != BoostingCouponType.NONE)
            {

                boostingCouponGo.SetActive(true);
                discountEventGo.SetActive(false);

                boostingCouponLabel.text = string.Format(
                            LocalizationTable.instance.GetString(LocalizationType.DiscountEvent_DiscountGem),
                            _eventInfo.rate);

            }
        }

        /// <summary>
        /// Finds the previous barrack in the barrack list, plays the left animation and rebinds the
        /// window to it. Any exception along the way is caught and ignored.
        /// </summary>
        [SkipRename]
        public void BeforeBgObject()
        {
            try
            {
                var linkedWindow = bgData.GetBeforeBgObjectsInList(bgData.barrackLinkedList,gameObject.name,
                        _bgBarrack);
                _windowAnimator.SetTrigger("Left");
                Init(linkedWindow.param as BgObject);
                // Copies the new barrack's queue onto the queue buttons, since Init keeps the
                // existing ones.
                SetQueueButtons((linkedWindow.param as BgBarrack).trainningTroopTypeInfos);
            }
            catch (Exception)
            {

            }		
        }

        /// <summary>
        /// Same as BeforeBgObject, but moves to the next barrack with the right animation.
        /// </summary>
        [SkipRename]
        public void NextBgObject()
        {
            try
            {
                var linkedWindow = bgData.GetNextBgObjectsInList(bgData.barrackLinkedList,gameObject.name,
                    _bgBarrack);
                _windowAnimator.SetTrigger("Right");
                Init(linkedWindow.param as BgObject);
                SetQueueButtons((linkedWindow.param as BgBarrack).trainningTroopTypeInfos);
            }
            catch (Exception)
            {

            }
        }

        #endregion
    }
}
