/*
 * Drives the setup window for a training attack. The player picks troops into an army ship grid
 * and can move some of them into a trojan horse grid. Heroes from hero temples are seated in the
 * battle slots, and the player then pays nectar or gems to start. Init resets the shared state
 * (two dictionaries from troop type to grid entry, and the housing space used in each container)
 * and rebuilds the troop and hero lists, so it must run before any click handler. Troop clicks are
 * routed by isArmyShipOnBoard, which OnClickChangeButton flips while it tweens the troop bar. The
 * attack button opens a confirmation popup whose handler spends the cost, calls the network layer,
 * and in the callback serializes player data with the chosen troops and exits to the training game
 * mode.
 */
using UnityEngine;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using Player;
using Player.Troop;
using Player.Hero;
using LocalizationSystem;
using RenriVo.AssistantSystem.J;
using RenriVo.Controller;
using RenriVo.Base;
using RenriVo.Manager;
using RenriVo.GUI.Components;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Windows;
using RenriVo.GUI.Popup;
using RenriVo.GUI.Components.ListComponentUtility;
using Beebyte.Obfuscator;

namespace RenriVo.GUI.Windows
{
    /// <summary>
    /// Which of the three TrainingType flows runs is fixed by each Init call. The flow selects the
    /// title, the header image, the price and the network path used at attack time.
    /// </summary>
    public class TrainingBattleWindow : BattleReadyWindow
    {
        /// <summary>
        /// Three flows. An own-base attack is paid with the town hall capacity value in nectar.
        /// Sparring against a guild member is paid with a configured nectar amount. A retry is paid
        /// with gems and reuses enemy data passed in at Init.
        /// </summary>
        [Skip]
        public enum TrainingType {
            SELF_ATTACK, GUILD_MEMBER_ATTACK, RETRY_ATTACK}

        private const int fixedUiSize = 127;
        /// <summary>
        /// Grid of units loaded into the trojan horse; its entries are created by
        /// OnClickArmyShipTroopButton in trojan mode.
        /// </summary>
        public UIGrid trojanHorseTroopsGrid;
        /// <summary>
        /// Grid of units loaded into the army ship; its entries are created by
        /// OnClickTrainingTroopButton and by units returning from the trojan horse.
        /// </summary>
        public UIGrid armyShipTroopsGrid;
        /// <summary>
        /// Grid of selectable troop types built by InitTroopList; its entries act as add buttons.
        /// </summary>
        public UIGrid selectTroopsGrid;
        public GameObject troopGridContentPrefab;
        public UILabel armyShipTroopCountLabel;
        public UILabel trojanHorseTroopCountLabel;
        public GameObject troopCountLabelSetNormal;
        public UICircularGrid heroCircularGrid;
        public GameObject heroGridContentPrefab;
        /// <summary>
        /// Hero seats in the battle layout. Only the first _heroTempleCount seats receive heroes;
        /// the rest are initialized with true as the second Init argument.
        /// </summary>
        public BattleWindowHeroComponent [] battleWindowHeroComponents;

        /// <summary>
        /// Bar holding both troop panels. Its local y is 0 in army ship mode and -100 in trojan
        /// horse mode, and OnMoveUpdate derives the panel clip ranges from it.
        /// </summary>
        public GameObject troopBarGo;
        public UIPanel trojanBarPanel;
        public UIPanel troopsBarPanel;
        public UILabel windowTitleLabel;
        public GameObject SelfAttackImageGo;
        public GameObject RetryAttackImageGo;

        /// <summary>
        /// Player data captured in Init; every capacity check and nectar deduction in this window
        /// reads it.
        /// </summary>
        private PlayerData _myPlayerData;

        /// <summary>
        /// One grid entry per troop type currently loaded in the trojan horse. The unit count lives
        /// in the entry's TroopComponent.count, and the entry is destroyed and removed when that
        /// count reaches zero.
        /// </summary>
        private Dictionary<TroopType, GameObject> _trojanHorseTroopObject = new Dictionary<TroopType, GameObject>();
        /// <summary>
        /// Same scheme for the army ship grid. ChangeHerolistAndSerializedTroopData turns both
        /// dictionaries into the troop counts sent to the training mode.
        /// </summary>
        private Dictionary<TroopType, GameObject> _armyShipTroopObject = new Dictionary<TroopType, GameObject>();

        /// <summary>
        /// Number of hero temples, used as the number of usable hero seats.
        /// </summary>
        private int _heroTempleCount;
        /// <summary>
        /// True while the bar is in its upper position: select entries add units to the ship and
        /// ship entries remove them. False sends ship clicks to the trojan horse and enables trojan
        /// clicks.
        /// </summary>
        private bool isArmyShipOnBoard = true;
        /// <summary>
        /// Housing space used by units in the army ship, kept at or below bgData.totalTroopCapacity
        /// by OnClickTrainingTroopButton.
        /// </summary>
        private int armyShipCapacity;
        /// <summary>
        /// Housing space used by units in the trojan horse, kept at or below
        /// cachedTrojanHorse.troopCapacity by OnClickArmyShipTroopButton.
        /// </summary>
        private int trojanHorseCapacity;
        /// <summary>
        /// Set while the bar tween runs; OnClickChangeButton ignores clicks until OnMoveComplete
        /// clears it.
        /// </summary>
        private bool _isPanelMove;
        /// <summary>
        /// Guild member to spar against; only the GUILD_MEMBER_ATTACK path sends it to the server.
        /// </summary>
        private long _targetUID;

        private TrainingType _trainingType;

        /// <summary>
        /// Handlers of the select entries built in InitTroopList; CheckTrainingTroopButtons
        /// re-evaluates each one against the remaining ship capacity.
        /// </summary>
        private List<SelectTroopListButtonMsgHandler> _bottomTroopMsgComponentList = new List<SelectTroopListButtonMsgHandler>();
        /// <summary>
        /// One entry per owned hero in display order. A position in this list is the index the
        /// circular grid asks for, and isChecked marks heroes that are already seated.
        /// </summary>
        private List<BattleHeroInfo> _trainingBattleHeroList = new List<BattleHeroInfo> ();

        /// <summary>
        /// Copy of the enemy data from InitArguments, read only by MoveToRrtryMode.
        /// </summary>
        private Dictionary<string, object> _enemyDataDic;

        /// <summary>
        /// Argument object that Init casts windowInitArg to; enemyDataDic may be null and is copied
        /// when present.
        /// </summary>
        public class InitArguments {
            public TrainingType trainingType;
            public long targetUID;
            public Dictionary<string, object> enemyDataDic;
        }

        /// <summary>
        /// Sets up the window for one training flow. _myPlayerData must be assigned before
        /// InitTroopList and InitHeroList run. The bar is put back at y 0, isArmyShipOnBoard is set
        /// true and both capacities are zeroed before the lists and labels are built, so a reused
        /// window starts in army ship mode with empty containers.
        /// </summary>
        public override void Init (object windowInitArg)
        {
            base.Init (windowInitArg);

            // Passing an object of any other type makes this cast throw InvalidCastException.
            InitArguments initArgs = (InitArguments)windowInitArg;
            _targetUID = initArgs.targetUID;
            _trainingType = initArgs.trainingType;
            if (initArgs.enemyDataDic != null) {
                // A new dictionary is made, so later changes to the caller's top-level entries do
                // not reach the stored copy; nested values are still shared.
                _enemyDataDic = new Dictionary<string, object> (initArgs.enemyDataDic);
            }
            // Guild member sparring reuses the self attack image; only the retry flow shows the
            // retry image.
            switch (_trainingType) {
            case TrainingType.SELF_ATTACK:
                windowTitleLabel.text = LocalizationTable.instance.GetString(LocalizationType.SelfAttackPopup_Title);
                SelfAttackImageGo.SetActive (true);
                RetryAttackImageGo.SetActive (false);
                break;
            case TrainingType.RETRY_ATTACK:
                SelfAttackImageGo.SetActive (false);
                RetryAttackImageGo.SetActive (true);
                windowTitleLabel.text = LocalizationTable.instance.GetString(LocalizationType.RetryWindow_Title);
                break;
            case TrainingType.GUILD_MEMBER_ATTACK:
                SelfAttackImageGo.SetActive (true);
                RetryAttackImageGo.SetActive (false);
                windowTitleLabel.text = LocalizationTable.instance.GetString(LocalizationType.GuildMemberSparringWindow_ReadyTitle);
                break;
            }

            _myPlayerData = Main.instance.myPlayerDataManager.playerData;

            // Entries left from an earlier use of the window are dropped here; InitTroopList
            // deletes the GameObjects themselves.
            _trojanHorseTroopObject.Clear ();
            _armyShipTroopObject.Clear ();
            _bottomTroopMsgComponentList.Clear ();

            _isPanelMove = false;

            isArmyShipOnBoard = true;
            troopBarGo.transform.localPosition = Vector3.zero;

            armyShipCapacity = 0;
            trojanHorseCapacity = 0;
            
            // Applies the clip ranges for bar y 0 right away, because no tween update runs until
            // the change button is pressed.
            OnMoveUpdate ();

            InitTroopList ();
            InitHeroList ();
        }

        public override void Close () 
        {
            base.Close ();
        }

        /// <summary>
        /// Seated hero models are cleared before the window is popped off the window stack.
        /// </summary>
        [SkipRename]
        void OnClickCloseButton ()
        {
            DestroyHeroModel ();
            WindowManager.instance.PopWindow (null);
        }

        /// <summary>
        /// Same steps as OnClickCloseButton, in the object-argument shape used by popup and network
        /// callbacks.
        /// </summary>
        void DidOnClickCloseButton (object arg)
        {
            DestroyHeroModel ();
            WindowManager.instance.PopWindow (null);
        }

        /// <summary>
        /// Rebuilds the select grid with one entry per troop type the player can field, and empties
        /// the ship and trojan grids. A type is listed only if it has a current-level product table
        /// and its requiredBarrackLevel is at most the highest barrack level owned. With no
        /// barracks, that level stays 0.
        /// </summary>
        void InitTroopList()
        {
            RenriVoUtility.DeleteChildObject(selectTroopsGrid.gameObject, true);
            RenriVoUtility.DeleteChildObject(armyShipTroopsGrid.gameObject, true);
            RenriVoUtility.DeleteChildObject(trojanHorseTroopsGrid.gameObject, true);

            // Highest level among the cached barracks; for example, barracks at levels 3 and 5
            // give 5.
            int activateTroopBarrackLevel = 0;
            for (int i = 0; i < _myPlayerData.bgData.cachedBgBarracks.Count; i++) {
                if (_myPlayerData.bgData.cachedBgBarracks [i].bgProductTable.level > activateTroopBarrackLevel) {
                    activateTroopBarrackLevel = _myPlayerData.bgData.cachedBgBarracks [i].bgProductTable.level;
                }
            }

            // Types are visited by underlying value starting at 0, and the loop stops at
            // TROJANHORSE, so types whose values come after it are never listed.
            int troopTypeCount = System.Enum.GetValues(typeof(TroopType)).Length;
            for (int troopTypeIndex = 0; troopTypeIndex < troopTypeCount; troopTypeIndex++)
            {
                TroopType troopType = (TroopType)troopTypeIndex;
                if (troopType == TroopType.TROJANHORSE) {
                    break;
                }
                TroopProductTable troopProductTable = _myPlayerData.troopData.GetCurrentLevelTroopProductTable(troopType);
                if (troopProductTable == null || troopProductTable.requiredBarrackLevel > activateTroopBarrackLevel) {
                    continue;
                }

                GameObject troopComponentObject = (GameObject)Instantiate(troopGridContentPrefab);
                TroopComponent troopComponent = troopComponentObject.GetComponent<TroopComponent>();
                // Select entries start at count 0 and hide their count label and background,
                // because they act as add buttons rather than holders.
                troopComponent.Init(0, _myPlayerData.troopData.troopLevels[troopType]);
                troopComponent.troopImage.spriteName = troopProductTable.iconName;

                // The two-digit sorting order makes names sort as text in troopSortingOrder order.
                // For example, order 3 gives '03_', which comes before '12_'.
                troopComponentObject.name = troopProductTable.troopSortingOrder.ToString("D2") + "_" + troopProductTable.troopResourceTable.troopType;
                troopComponent.troopCountLabel.gameObject.SetActive(false);
                troopComponent.troopCountBackgroundImg.gameObject.SetActive(false);
                troopComponent.transform.parent = selectTroopsGrid.transform;
                troopComponent.transform.localScale = new Vector3(0.7f, 0.7f, 1.0f);
                troopComponent.transform.localPosition = Vector3.zero;

                SelectTroopListButtonMsgHandler selectTroopListButtonMsgHandler = troopComponentObject.GetComponent<SelectTroopListButtonMsgHandler> ();
                // Select entries call OnClickTrainingTroopButton, which adds one unit of troopType
                // to the ship.
                selectTroopListButtonMsgHandler.Init (OnClickTrainingTroopButton, troopType);
                _bottomTroopMsgComponentList.Add (selectTroopListButtonMsgHandler);
            }

            selectTroopsGrid.repositionNow = true;
            // Puts the scroll position back at the start of the list.
            selectTroopsGrid.transform.parent.GetComponent<UIDraggablePanel>().SetDragAmount(0.0f, 0.0f, false);

            // Both containers start empty, so the ship label shows 0 of the total capacity and the
            // trojan label shows trojanHorseCapacity, which Init has just set to 0.
            string troopCountLabelString = string.Format ("{0}/{1}", 0, RenriVo.Controller.Main.instance.buildController.myPlayerData.bgData.totalTroopCapacity);
            armyShipTroopCountLabel.text = troopCountLabelString;

            troopCountLabelString = string.Format ("{0}/{1}", trojanHorseCapacity, RenriVo.Controller.Main.instance.buildController.myPlayerData.bgData.cachedTrojanHorse.troopCapacity);
            trojanHorseTroopCountLabel.text = troopCountLabelString;

            // Disables select entries whose housing space alone is larger than the ship capacity.
            CheckTrainingTroopButtons ();
        }

        /// <summary>
        /// Seats heroes and fills the circular hero list. Heroes in temples are moved to the front
        /// of the grade-and-level order. The first _heroTempleCount heroes in that order are seated
        /// and marked checked, and the rest are listed unchecked.
        /// </summary>
        void InitHeroList()
        {
            _heroTempleCount = _myPlayerData.bgData.cachedBgHeroTemple.Count;
            RenriVoUtility.DeleteChildObject(heroCircularGrid.gameObject, true);

            // Runs after _heroTempleCount is updated, so it clears the seats counted for the
            // current temple count.
            DestroyHeroModel();

            // 앉을 자리에 hire된 영웅을 deploy
            List<HeroObject> heroObjectList = _myPlayerData.heroData.GetHerosOrderByGradeAndLevel ();
            int deployHeroCount = 0;
            List<HeroObject> templeHeroObjectList = new List<HeroObject> ();
            templeHeroObjectList = _myPlayerData.heroData.GetHeroObjectListInTemple ();

            for(int i = 0; i < battleWindowHeroComponents.Length; i++)
            {
                // Seats at index _heroTempleCount and above get true as the second argument. For
                // example, with 2 temples, seats 0 and 1 get false and seats 2 onward get true.
                battleWindowHeroComponents[i].Init(null, (i > _heroTempleCount - 1)? true : false);
            }
            deployHeroCount = _heroTempleCount;

            // Walking the temple list backwards and inserting each hero at index 0 keeps the
            // temple order. For temple heroes [A, B], B goes to the front first, then A, giving
            // [A, B, ...]. Removing first keeps a hero already in the ordered list from appearing
            // twice.
            if (templeHeroObjectList.Count > 0) {
                for (int i = templeHeroObjectList.Count - 1; i >= 0; i--) {
                    if (templeHeroObjectList [i] != null) {
                        heroObjectList.Remove (templeHeroObjectList [i]);
                        heroObjectList.Insert (0, templeHeroObjectList [i]);
                    }
                }
            }

            _trainingBattleHeroList.Clear ();
            BattleHeroInfo battleHeroInfo = null;

            for(int i = 0; i < heroObjectList.Count; i++)
            {
                battleHeroInfo = new BattleHeroInfo ();
                battleHeroInfo.heroObject = heroObjectList [i];
                _trainingBattleHeroList.Add (battleHeroInfo);
            }

            // If there are fewer heroes than temples, this loop stops at the list length and the
            // extra seats stay empty.
            for(int i = 0; i < _trainingBattleHeroList.Count; i++)
            {
                if (i < deployHeroCount) {
                    battleWindowHeroComponents [i].ChangeHero (_trainingBattleHeroList [i].heroObject);
                    _trainingBattleHeroList [i].isChecked = true;
                } else {
                    _trainingBattleHeroList [i].isChecked = false;
                }
            }

            // Only as many objects as fit in one panel are created; the circular grid reuses them
            // for later indexes through OnTrainingBattleHeroChangeHandler.
            int maxObjectCount = Mathf.Min(_trainingBattleHeroList.Count,
                                           heroCircularGrid.GetMaxObjectCountIndPanel());
            
            for( int i = 0; i < maxObjectCount; ++i )
            {
                CreateHeroComponent(i, _trainingBattleHeroList[i]);
            }
            heroCircularGrid.onItemChangeHandler = OnTrainingBattleHeroChangeHandler;
            heroCircularGrid.ArrangeChildObjects(0, true);
        }

        /// <summary>
        /// Called by the circular grid when it reuses obj for a list position. It rebinds the
        /// handler to that hero and renames the object with three digits, so index 7 gives '007'.
        /// Returns false when index is past the end of _trainingBattleHeroList, meaning there is no
        /// hero to show there.
        /// </summary>
        public bool OnTrainingBattleHeroChangeHandler(GameObject obj, int index)
        {
            if( index < _trainingBattleHeroList.Count)
            {
                HeroListButtonMsgHandler heroListButtonMsgHandler = obj.GetComponent<HeroListButtonMsgHandler> ();
                heroListButtonMsgHandler.Init (this, _trainingBattleHeroList [index]);
                heroListButtonMsgHandler.name = index.ToString("D3");

                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Builds one list object for a hero. The handler is attached here with AddComponent, and
        /// OnTrainingBattleHeroChangeHandler later finds that same component with GetComponent when
        /// the object is reused.
        /// </summary>
        private void CreateHeroComponent(int index, BattleHeroInfo battleHeroInfo)
        {
            GameObject heroComponentObject = (GameObject)Instantiate(heroGridContentPrefab);
            HeroListButtonMsgHandler heroComponent = heroComponentObject.AddComponent<HeroListButtonMsgHandler>();
            heroComponent.Init (this, battleHeroInfo);
            heroComponentObject.transform.parent = heroCircularGrid.transform;
            heroComponentObject.transform.localScale = new Vector3(0.6f, 0.6f, 1.0f);
            heroComponentObject.transform.localPosition = Vector3.zero;
            heroComponentObject.name = index.ToString("D3");
        }

        #region button
        /// <summary>
        /// Validates the seated heroes and the cost for the current flow, then queues a two-button
        /// confirmation popup. Every early return shows a system message or a resource popup and
        /// queues nothing.
        /// </summary>
        [SkipRename]
        void OnClickAttackButton()
        {
            TwoButtonPopup.InitArguments arg = new TwoButtonPopup.InitArguments ();

            // A seated expired hero stops the attack with the deploy-hero message.
            for(int i = 0; i < battleWindowHeroComponents.Count(); i++)
            {
                if (battleWindowHeroComponents [i].isExpiredHero)
                {

                    NguiController.instance.SystemMessage (LocalizationTable.instance.GetString(LocalizationType.SystemMessage_DeployHero), 5f);
                    return;
                }
            }

            for(int i = 0; i < battleWindowHeroComponents.Count(); i++)
            {
                if (battleWindowHeroComponents [i].isExpiredHero)
                {

                    NguiController.instance.SystemMessage (LocalizationTable.instance.GetString(LocalizationType.SystemMessage_DeployHero), 5f);
                    return;
                }
            }

            // Each case fills the popup arguments. The first button starts the flow; the second
            // button and the close button only dequeue the popup.
            switch (_trainingType) {
            case TrainingType.GUILD_MEMBER_ATTACK:
                {
                    // If the price is above total nectar storage the player can never hold enough,
                    // so storage is checked before the amount currently held.
                    if (ConfigDataTable.instance.guildTraningNectar > Main.instance.myPlayerDataManager.playerData.bgData.totalNectarCapacity) {
                        NguiController.instance.SystemMessage (LocalizationTable.instance.GetString (LocalizationType.SystemMessage_NeedNectarStorage), 5f);
                        return;
                    }
                    if (ConfigDataTable.instance.guildTraningNectar > Main.instance.myPlayerDataManager.playerData.bgData.totalNectar) {
                        // The resource popup gets the shortfall; a price of 500 with 320 nectar
                        // asks for 180. Its callback syncs the action log and then calls
                        // OnClickGuildUserAttackStart.
                        PopupHelper.instance.NeedResourcePopup (ConfigDataTable.instance.guildTraningNectar - Main.instance.myPlayerDataManager.playerData.bgData.totalNectar,
                            NguiController.CostType.NECTAR, delegate {
                                NetworkManager.instance.SyncActionLogData (this.OnClickGuildUserAttackStart, true, false, true);
                            });
                        return;
                    }

                    arg.titleText = LocalizationTable.instance.GetString (LocalizationType.GuildMemberSparringPopup_Title);
                    arg.descText = LocalizationTable.instance.GetString (LocalizationType.GuildMemberSparringPopup_Desc);
                    arg.firstButtonArg = null;
                    arg.firstButtonClickHandler = (object arg1) => {
                        OnClickGuildUserAttackStart (null);
                    };
                    // The button text is the configured nectar price; the nectar icon comes from
                    // resourceType below.
                    arg.firstButtonText = ConfigDataTable.instance.guildTraningNectar.ToString ();
                    arg.secondButtonArg = null;
                    arg.secondButtonClickHandler = ClosePopup;
                    arg.secondButtonText = LocalizationTable.instance.GetString (LocalizationType.Popup_Cancel);
                    arg.resourceType = BasePopup.ResourceType.NECTAR;
                    arg.disableClose = false;
                    arg.closeButtonArg = null;
                    arg.closeButtonClilckHandler = ClosePopup;
                }
                break;
            case TrainingType.SELF_ATTACK:
                {
                    // For a self attack the price is the town hall's capacity value from its
                    // product table. It is checked against storage first and then against the
                    // nectar held.
                    if (_myPlayerData.bgData.cachedBgTownHall.bgProductTable.capacity > Main.instance.myPlayerDataManager.playerData.bgData.totalNectarCapacity) {
                        NguiController.instance.SystemMessage (LocalizationTable.instance.GetString (LocalizationType.SystemMessage_NeedNectarStorage), 5f);
                        return;
                    }
                    if (_myPlayerData.bgData.cachedBgTownHall.bgProductTable.capacity > Main.instance.myPlayerDataManager.playerData.bgData.totalNectar) {
                        PopupHelper.instance.NeedResourcePopup (_myPlayerData.bgData.cachedBgTownHall.bgProductTable.capacity - Main.instance.myPlayerDataManager.playerData.bgData.totalNectar,
                            NguiController.CostType.NECTAR, OnClickSelfAttackStart);
                        return;
                    }
                    arg.titleText = LocalizationTable.instance.GetString (LocalizationType.SelfAttackPopup_Title);
                    arg.descText = LocalizationTable.instance.GetString (LocalizationType.SelfAttackPopup_Desc);
                    arg.firstButtonArg = null;
                    arg.firstButtonClickHandler = (object arg1) => {
                        OnClickSelfAttackStart ();
                    };
                    if (_myPlayerData.bgData.totalNectar < _myPlayerData.bgData.cachedBgTownHall.bgProductTable.capacity) {
                        // '[FF0000]' is an NGUI color tag that draws the price in red when the
                        // player holds less nectar than the price. '#,0' adds group separators
                        // according to the current culture.
                        arg.firstButtonText = "[FF0000]" + _myPlayerData.bgData.cachedBgTownHall.bgProductTable.capacity.ToString ("#,0");
                    } else {
                        arg.firstButtonText = _myPlayerData.bgData.cachedBgTownHall.bgProductTable.capacity.ToString ("#,0");
                    }
                    arg.secondButtonArg = null;
                    arg.secondButtonClickHandler = ClosePopup;
                    arg.secondButtonText = LocalizationTable.instance.GetString (LocalizationType.Popup_Cancel);
                    arg.resourceType = BasePopup.ResourceType.NECTAR;
                    arg.disableClose = false;
                    arg.closeButtonArg = null;
                    arg.closeButtonClilckHandler = ClosePopup;
                }
                break;
            case TrainingType.RETRY_ATTACK:
                {
                    arg.titleText = LocalizationTable.instance.GetString (LocalizationType.RetryWindow_PopupTitle);
                    arg.descText = LocalizationTable.instance.GetString (LocalizationType.RetryWindow_PopupDesc);
                    arg.firstButtonArg = null;
                    // The gem balance is checked again at press time, not only when the label is
                    // built. The retry purchase is then logged before the action log sync, whose
                    // callback starts the retry.
                    arg.firstButtonClickHandler = (object arg1) => {
                        PopupManager.instance.Dequeue();
                        if (Main.instance.myPlayerDataManager.playerData.basicData.gem < ConfigDataTable.instance.retryAttackPrice)
                        {
                            NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.ServerError_NotEnoughGem), 5f);
                            return;
                        }

                        NetworkManager.instance.RequestActionLogTrainingRetryGem ();
                        NetworkManager.instance.SyncActionLogData (DidLoadTrainingRetryAttackPlayerData, true, false, true);
                    };
                    // The price turns red when gems are below retryAttackPrice; the popup still
                    // opens, and the press handler refuses.
                    if (Main.instance.myPlayerDataManager.playerData.basicData.gem < ConfigDataTable.instance.retryAttackPrice) {
                        arg.firstButtonText = "[FF0000]" + ConfigDataTable.instance.retryAttackPrice.ToString ("#,0");
                    } else {
                        arg.firstButtonText = ConfigDataTable.instance.retryAttackPrice.ToString ("#,0");
                    }
                    arg.secondButtonArg = null;
                    arg.secondButtonClickHandler = ClosePopup;
                    arg.secondButtonText = LocalizationTable.instance.GetString (LocalizationType.Popup_Cancel);
                    arg.resourceType = BasePopup.ResourceType.GEM;
                    arg.disableClose = false;
                    arg.closeButtonArg = null;
                    arg.closeButtonClilckHandler = ClosePopup;
                }
                break;
            }

            // Reached only when no check above returned early.
            PopupManager.instance.Enqueue<TwoButtonPopup> (arg, BasePopup.PopupType.NORMAL);
        }

        /// <summary>
        /// Confirms guild sparring: closes the popup, deducts the nectar price from local data, and
        /// asks the server for the target's data. DidLoadTrainingGuildUserPlayerData receives the
        /// reply.
        /// </summary>
        void OnClickGuildUserAttackStart (object obj)
        {
            PopupManager.instance.Dequeue();

            _myPlayerData.bgData.SpendNectar(ConfigDataTable.instance.guildTraningNectar);

            NetworkManager.instance.RequestTrainingMatchingRead(DidLoadTrainingGuildUserPlayerData, _targetUID);
        }

        /// <summary>
        /// Confirms a self attack: closes the popup, deducts the town hall capacity value in
        /// nectar, logs the training action and syncs the log. DidLoadTrainingSelfAttackPlayerData
        /// runs after the sync.
        /// </summary>
        void OnClickSelfAttackStart ()
        {
            PopupManager.instance.Dequeue();

            _myPlayerData.bgData.SpendNectar(_myPlayerData.bgData.cachedBgTownHall.bgProductTable.capacity);

            NetworkManager.instance.RequestActionLogTrainingMode();
            NetworkManager.instance.SyncActionLogData (DidLoadTrainingSelfAttackPlayerData, true, false, true);
        }

        /// <summary>
        /// Switches between army ship and trojan horse mode by tweening the bar. Clicks during a
        /// tween, or with troopBarGo missing, are ignored, and an unrepaired trojan horse blocks
        /// both directions with a message.
        /// </summary>
        [SkipRename]
        void OnClickChangeButton()
        {
            if (!_isPanelMove && troopBarGo != null)
            {
                if (! _myPlayerData.bgData.cachedTrojanHorse.isRepaired) {
                    NguiController.instance.SystemMessage (LocalizationTable.instance.GetString(LocalizationType.ShippingWindow_TrojanNeedRepairDesc), 5f);
                    return;
                }
                // Any y at or above -90 counts as the upper position, so the bar moves down to
                // -100 and trojan mode starts; otherwise it moves back up to 0 and ship mode
                // starts.
                if (troopBarGo.transform.localPosition.y >= -90f)
                {
                    isArmyShipOnBoard = false;
                    // In trojan mode ship entries become move buttons, so each one is enabled only
                    // if one more unit of its type fits in the trojan horse.
                    CheckArmyShipTroopButtons ();

                    iTween.MoveTo(troopBarGo, iTween.Hash("position", new Vector3(0.0f, -100.0f, 0.0f),
                                                          "islocal", true, "time", 0.3f,
                                                          "oncomplete", "OnMoveComplete", "oncompletetarget", gameObject,
                                                          "easetype", iTween.EaseType.easeOutBack,
                                                          "onupdate", "OnMoveUpdate", "onupdatetarget", gameObject));
                }
                else
                {
                    isArmyShipOnBoard = true;
                    // Back in ship mode, select entries are re-checked against ship capacity and
                    // every ship entry is enabled again as a remove button.
                    CheckTrainingTroopButtons ();
                    CheckArmyShipTroopButtons ();

                    iTween.MoveTo(troopBarGo, iTween.Hash("position", new Vector3(0.0f, 0.0f, 0.0f),
                                                          "islocal", true, "time", 0.3f,
                                                          "oncomplete", "OnMoveComplete", "oncompletetarget", gameObject,
                                                          "easetype", iTween.EaseType.easeOutBack,
                                                          "onupdate", "OnMoveUpdate", "onupdatetarget", gameObject));
                }

                // Set once the tween has started; OnMoveComplete, named as the oncomplete handler,
                // clears it.
                _isPanelMove = true;
            }
        }
        #endregion

        [SkipRename]
        void OnMoveComplete()
        {
            _isPanelMove = false;
        }

        /// <summary>
        /// Keeps both panel clip centers at the negative of the bar's y, with the trojan panel 100
        /// lower. Bar y 0 gives trojan -100 and troops 0; bar y -100 gives trojan 0 and troops 100.
        /// iTween calls this on each tween update, and Init calls it once for the start position.
        /// </summary>
        [SkipRename]
        void OnMoveUpdate()
        {
            trojanBarPanel.clipRange = new Vector4(trojanBarPanel.clipRange.x, -troopBarGo.transform.localPosition.y - 100f, 
                                                   trojanBarPanel.clipRange.z, trojanBarPanel.clipRange.w);
            troopsBarPanel.clipRange = new Vector4(troopsBarPanel.clipRange.x, -troopBarGo.transform.localPosition.y, 
                                                   troopsBarPanel.clipRange.z, troopsBarPanel.clipRange.w);
        }

        /// <summary>
        /// Popup button handler that only removes the current popup.
        /// </summary>
        private void ClosePopup(object obj)
        {
            PopupManager.instance.Dequeue();
        }

        /// <summary>
        /// Builds the PLAYER_DATA payload. Seated heroes are appended to heroData.attackHeroList
        /// and the player data is serialized. In its troopData entry, the troop counts are replaced
        /// by the ones chosen here: ship entries under TROOPOBJECTS and trojan entries under
        /// TROOPOBJECTS_IN_TROJANHORSE, keyed by troop type name. Any TROOPOBJECTS_IN_GUILDHALL
        /// entry is dropped, so only units picked in this window go to the training battle.
        /// </summary>
        private Dictionary<string, object> ChangeHerolistAndSerializedTroopData()
        {
            for (int i = 0; i < battleWindowHeroComponents.Length; i++) {
                if (battleWindowHeroComponents [i].heroObject != null) {
                    // Appends to the list already held in heroData; the list is not cleared here.
                    _myPlayerData.heroData.attackHeroList.Add (battleWindowHeroComponents [i].heroObject);
                }
            }

            Dictionary<string, object> playerDataDic = _myPlayerData.Serialize();
            //
            // TROJANHORSE TROOP 수정
            //
            Dictionary<string, object> troopDataDic = playerDataDic["troopData"] as Dictionary<string, object>;
            Dictionary<string, object> troopObjectDic = new Dictionary<string, object>();
            foreach(KeyValuePair<TroopType, GameObject> troopObjectKeyValue in _armyShipTroopObject)
            {
                troopObjectDic.Add(troopObjectKeyValue.Key.ToString(), troopObjectKeyValue.Value.GetComponent<TroopComponent>().count);
            }
            // Replaces the serialized troop objects with this window's ship selection; a type with
            // no ship entry is absent from the map.
            troopDataDic["TROOPOBJECTS"] = troopObjectDic;

            Dictionary<string, object> trojanHorseTroopObjectDic = new Dictionary<string, object>();
            foreach (KeyValuePair<TroopType, GameObject> troopObjectKeyValue in _trojanHorseTroopObject)
            {
                trojanHorseTroopObjectDic.Add(troopObjectKeyValue.Key.ToString(), troopObjectKeyValue.Value.GetComponent<TroopComponent>().count);
            }
            troopDataDic["TROOPOBJECTS_IN_TROJANHORSE"] = trojanHorseTroopObjectDic;
            if (troopDataDic.ContainsKey ("TROOPOBJECTS_IN_GUILDHALL")) {
                troopDataDic.Remove ("TROOPOBJECTS_IN_GUILDHALL");
            }
            return playerDataDic;
        }

        /// <summary>
        /// Network callback for guild sparring. A server error ends the flow here with nothing
        /// further done. On success the sparring is tracked with the town hall level, and the
        /// returned enemy data is passed on as ENEMY_DATA.
        /// </summary>
        private void DidLoadTrainingGuildUserPlayerData (ServerErrorType errorType, object enemyPlayerData)
        {
            if (errorType != ServerErrorType.NO_ERROR) {
                return;
            }

            FiveRocksManager.instance.TrackGuildMemberSparring (Main.instance.myPlayerDataManager.playerData.bgData.GetTownHallLevel ());

            StartCoroutine (MoveToTrainingMode (enemyPlayerData as Dictionary<string, object>));
        }

        private void DidLoadTrainingSelfAttackPlayerData (object obj)
        {
            // Tracking needs the town hall's level and capacity, so it is skipped when no town
            // hall is cached.
            if (_myPlayerData.bgData.cachedBgTownHall != null) {
                FiveRocksManager.instance.TrackTryTrainingMode(_myPlayerData.bgData.cachedBgTownHall.bgProductTable.level, _myPlayerData.bgData.cachedBgTownHall.bgProductTable.capacity);
            }
            // In a self attack the enemy is the player's own base: enemyData carries the player's
            // serialized data under 'enemyData', and myData carries only guild buffs.
            Dictionary<string, object> enemyData = new Dictionary<string, object> ();
            Dictionary<string, object> myData = new Dictionary<string, object> ();

            Dictionary<string, object> playerDataDic = _myPlayerData.Serialize();
            // With a guild, both sides get the guild buff data and the enemy copy gets uid 0;
            // without one, myData stays empty.
            if (Main.instance.guildDataManager.myGuildData != null) {
                playerDataDic.Add ("guildBuffData", Main.instance.guildDataManager.myGuildData.SerializeBuffData ());
                playerDataDic.Add ("uid", 0);
                myData.Add ("guildBuffData", Main.instance.guildDataManager.myGuildData.SerializeBuffData ());
            }

            enemyData.Add ("enemyData", playerDataDic);
            enemyData.Add ("myData", myData);

            StartCoroutine (MoveToTrainingMode (enemyData));
        }

        /// <summary>
        /// Ignores obj and starts the retry coroutine.
        /// </summary>
        private void DidLoadTrainingRetryAttackPlayerData (object obj)
        {
            StartCoroutine (MoveToRrtryMode ());
        }

        /// <summary>
        /// Builds the payload from the current selection and the enemy data stored at Init, waits
        /// one frame, then leaves through attackController into TRAINING mode. No loading HUD is
        /// shown on this path.
        /// </summary>
        private IEnumerator MoveToRrtryMode ()
        {
            Dictionary<string, object> param = new Dictionary<string, object> ();
            param.Add ("PLAYER_DATA", ChangeHerolistAndSerializedTroopData ());
            param.Add ("ENEMY_DATA", _enemyDataDic);

            yield return null;

            Main.instance.attackController.Exit (Main.GameModeType.TRAINING, param);
        }

        /// <summary>
        /// Waits until the attack loading HUD coroutine has finished, then builds PLAYER_DATA from
        /// the current selection. It then leaves through buildController into TRAINING mode.
        /// </summary>
        private IEnumerator MoveToTrainingMode (Dictionary<string, object> enemyData)
        {
            yield return StartCoroutine (NguiController.instance.ActivateLoadingHud (NguiController.LoadingType.ATTACK, 0, true));
            Dictionary<string, object> param = new Dictionary<string, object> ();
            param.Add ("PLAYER_DATA", ChangeHerolistAndSerializedTroopData ());
            param.Add ("ENEMY_DATA", enemyData);

            Main.instance.buildController.Exit (Main.GameModeType.TRAINING, param);
        }

        /// <summary>
        /// Popup handler that only removes the current popup.
        /// </summary>
        private void CancelGuildAttack(object arg)
        {
            PopupManager.instance.Dequeue();
        }

        /// <summary>
        /// Empties each existing seat among the first _heroTempleCount by passing null to
        /// ChangeHero.
        /// </summary>
        void DestroyHeroModel()
        {
            for( int heroTempleIndex = 0; heroTempleIndex < _heroTempleCount; ++heroTempleIndex)
            {
                if(battleWindowHeroComponents[heroTempleIndex] != null)
                {
                    battleWindowHeroComponents[heroTempleIndex].ChangeHero(null);
                }
            }
        }
        /// <summary>
        /// Called when a hero in the list is checked or unchecked; the result tells the caller
        /// whether the change took effect. Checking seats the hero in the first empty temple seat,
        /// and returns false if the hero is expired or every seat is taken. Unchecking asks every
        /// temple seat to drop that hero's model and always returns true.
        /// </summary>
        public override bool ChangeBattleHero(HeroObject heroObject, bool isChecked)
        {
            bool isChanged = false;

            if (isChecked) {
                // isChanged == false 반환 시 스크롤한 영웅을 다시 원 위치시본다
                if (heroObject.state == HeroState.EXPIRED_HERO) {
                    NguiController.instance.SystemMessage (LocalizationTable.instance.GetString(LocalizationType.SystemMessage_ExpireHero), 5f);
                    return false;
                }

                // isChanged takes the emptiness of each existing seat in turn, so it ends true
                // only when an empty seat was found and filled.
                for( int heroTempleIndex = 0; heroTempleIndex < _heroTempleCount; ++heroTempleIndex)
                {
                    if(battleWindowHeroComponents[heroTempleIndex] != null)
                    {
                        isChanged = battleWindowHeroComponents [heroTempleIndex].isEmptyHeroObject;
                        if (isChanged) {
                            battleWindowHeroComponents [heroTempleIndex].ChangeHero (heroObject);
                            break;
                        }
                    }
                }
            }
            else {
                for( int heroTempleIndex = 0; heroTempleIndex < _heroTempleCount; ++heroTempleIndex)
                {
                    if(battleWindowHeroComponents[heroTempleIndex] != null)
                    {
                        // Every temple seat is asked, not only the one holding the hero.
                        battleWindowHeroComponents [heroTempleIndex].DestroyHeroModel (heroObject);
                    }
                }
                isChanged = true;
            }

            return isChanged;
        }

        /// <summary>
        /// Moves one unit of troopType from the trojan horse back to the ship; ignored in ship
        /// mode. The trojan entry is destroyed when its count reaches zero, and trojanHorseCapacity
        /// drops by the type's housing space.
        /// </summary>
        public void OnClickTrojanHorseTroopButton(GameObject obj, TroopType troopType)
        {
            if (isArmyShipOnBoard)
            {
                return;
            }

            if (_trojanHorseTroopObject.ContainsKey (troopType)) {
                // TROJAN 있던 병사 감소
                TroopComponent trainingTroopComponent = _trojanHorseTroopObject [troopType].GetComponent<TroopComponent> ();
                trainingTroopComponent.count --;
                trainingTroopComponent.troopCountLabel.text = "x" + trainingTroopComponent.count.ToString();
                if (trainingTroopComponent.count == 0) {

                    // Unity destroys the object only at the end of the frame, so it is also
                    // detached now and stops counting as a child of the grid at once.
                    Destroy (trainingTroopComponent.gameObject);
                    trainingTroopComponent.gameObject.transform.parent = null;
                    _trojanHorseTroopObject.Remove (troopType);

                    trojanHorseTroopsGrid.repositionNow = true;
                }
            } else {
                // Do nothing
            }

            TroopProductTable troopProductTable = _myPlayerData.troopData.GetCurrentLevelTroopProductTable(troopType);

            // Returning units go back into the ship grid, and a new entry there must call the
            // ship handler to match the entries made in OnClickTrainingTroopButton.
            if (_armyShipTroopObject.ContainsKey (troopType)) {
                // SELF 있던 와꾸 증가
                TroopComponent trainingTroopComponent = _armyShipTroopObject [troopType].GetComponent<TroopComponent> ();
                trainingTroopComponent.count ++;
                trainingTroopComponent.troopCountLabel.text = "x" + trainingTroopComponent.count.ToString();
            } else {

                GameObject troopComponentObject = (GameObject)Instantiate(troopGridContentPrefab);
                TroopComponent troopComponent = troopComponentObject.GetComponent<TroopComponent>();
                // A new ship entry starts at count 1 for the returned unit.
                troopComponent.Init(1, _myPlayerData.troopData.troopLevels[troopType]);
                troopComponent.troopImage.spriteName = troopProductTable.iconName;

                troopComponentObject.name = troopProductTable.troopSortingOrder.ToString("D2") + "_" + troopProductTable.troopResourceTable.troopType;
                troopComponent.transform.parent = armyShipTroopsGrid.transform;
                troopComponent.transform.localScale = new Vector3(0.7f, 0.7f, 1.0f);
                troopComponent.transform.localPosition = Vector3.zero;

                _armyShipTroopObject.Add (troopType, troopComponentObject);

                SelectTroopListButtonMsgHandler selectTroopListButtonMsgHandler = troopComponentObject.GetComponent<SelectTroopListButtonMsgHandler> ();
                // A ship entry created on this path is wired to OnClickArmyShipTroopButton, like
                // entries made in OnClickTrainingTroopButton.
                selectTroopListButtonMsgHandler.Init (OnClickArmyShipTroopButton, troopType);

                armyShipTroopsGrid.repositionNow = true;
            }

            // 각 타입별 인구수 처리
            this.trojanHorseCapacity -= troopProductTable.housingSpace;
            // Ship entries are re-checked against the lower trojan load. For example, a load of 8
            // minus housing space 3 leaves 5, so types up to space 5 fit again in a trojan
            // capacity of 10.
            CheckArmyShipTroopButtons ();

            string troopCountLabelString = string.Format("{0}/{1}", this.trojanHorseCapacity, RenriVo.Controller.Main.instance.buildController.myPlayerData.bgData.cachedTrojanHorse.troopCapacity);
            trojanHorseTroopCountLabel.text = troopCountLabelString;
        }

        /// <summary>
        /// Click on a ship entry. In ship mode it removes one unit and frees its housing space,
        /// with the used space floored at 0. In trojan mode it moves one unit into the trojan horse
        /// if it fits: with capacity 10 and 8 used, a type of housing space 3 is refused since 8 +
        /// 3 = 11.
        /// </summary>
        public void OnClickArmyShipTroopButton(GameObject obj, TroopType troopType)
        {
            TroopProductTable troopProductTable = _myPlayerData.troopData.GetCurrentLevelTroopProductTable(troopType);

            if (isArmyShipOnBoard) {

                // The freed space is subtracted before the entry lookup; the floor keeps the label
                // from showing a negative load.
                this.armyShipCapacity -= troopProductTable.housingSpace;
                if (this.armyShipCapacity < 0) {
                    this.armyShipCapacity = 0;
                }

                string troopCountLabelString = string.Format("{0}/{1}", this.armyShipCapacity, _myPlayerData.bgData.totalTroopCapacity);
                armyShipTroopCountLabel.text = troopCountLabelString;

                if (_armyShipTroopObject.ContainsKey (troopType)) {

                    TroopComponent trainingTroopComponent = _armyShipTroopObject [troopType].GetComponent<TroopComponent> ();
                    trainingTroopComponent.count --;
                    trainingTroopComponent.troopCountLabel.text = "x" + trainingTroopComponent.count.ToString ();
                    if (trainingTroopComponent.count == 0) {

                        Destroy (trainingTroopComponent.gameObject);
                        trainingTroopComponent.gameObject.transform.parent = null;
                        _armyShipTroopObject.Remove (troopType);

                        armyShipTroopsGrid.repositionNow = true;
                    }

                } else {
                    // DO NOTHING
                }
                // 편집 후 selectTroop 버튼 disable
                CheckTrainingTroopButtons ();

            } else {
                if (_myPlayerData.bgData.cachedTrojanHorse.troopCapacity < this.trojanHorseCapacity + troopProductTable.housingSpace) {
                    return;
                }
                // Space is reserved before the ship entry is decremented and the trojan entry is
                // added or incremented.
                this.trojanHorseCapacity += troopProductTable.housingSpace;
            
                if (_armyShipTroopObject.ContainsKey (troopType)) {
                    TroopComponent trainingTroopComponent = _armyShipTroopObject [troopType].GetComponent<TroopComponent> ();
                    trainingTroopComponent.count --;
                    trainingTroopComponent.troopCountLabel.text = "x" + trainingTroopComponent.count.ToString ();
                    if (trainingTroopComponent.count == 0) {

                        Destroy (trainingTroopComponent.gameObject);
                        trainingTroopComponent.gameObject.transform.parent = null;
                        _armyShipTroopObject.Remove (troopType);

                        armyShipTroopsGrid.repositionNow = true;
                    }

                } else {
                    // DO NOTHING
                }
            
                if (_trojanHorseTroopObject.ContainsKey (troopType)) {

                    TroopComponent trainingTroopComponent = _trojanHorseTroopObject [troopType].GetComponent<TroopComponent> ();
                    trainingTroopComponent.count ++;
                    trainingTroopComponent.troopCountLabel.text = "x" + trainingTroopComponent.count.ToString ();

                } else {

                    // First unit of this type in the trojan horse: its entry is wired to
                    // OnClickTrojanHorseTroopButton, which moves units back to the ship.
                    GameObject troopComponentObject = (GameObject)Instantiate(troopGridContentPrefab);
                    TroopComponent troopComponent = troopComponentObject.GetComponent<TroopComponent>();
                    troopComponent.Init(1, _myPlayerData.troopData.troopLevels[troopType]);
                    troopComponent.troopImage.spriteName = troopProductTable.iconName;

                    troopComponentObject.name = troopProductTable.troopSortingOrder.ToString("D2") + "_" + troopProductTable.troopResourceTable.troopType;
                    troopComponent.transform.parent = trojanHorseTroopsGrid.transform;
                    troopComponent.transform.localScale = new Vector3(0.7f, 0.7f, 1.0f);
                    troopComponent.transform.localPosition = Vector3.zero;

                    _trojanHorseTroopObject.Add (troopType, troopComponentObject);

                    SelectTroopListButtonMsgHandler selectTroopListButtonMsgHandler = troopComponentObject.GetComponent<SelectTroopListButtonMsgHandler> ();
                    selectTroopListButtonMsgHandler.Init (OnClickTrojanHorseTroopButton, troopType);

                    trojanHorseTroopsGrid.repositionNow = true;
                }

                // The trojan label shows the used space over the trojan horse capacity, for
                // example '8/10'.
                string troopCountLabelString = string.Format("{0}/{1}", this.trojanHorseCapacity, RenriVo.Controller.Main.instance.buildController.myPlayerData.bgData.cachedTrojanHorse.troopCapacity);
                trojanHorseTroopCountLabel.text = troopCountLabelString;
               
                // 편집 후 selectTroop 버튼 disable
                CheckArmyShipTroopButtons ();
            }
        }

        /// <summary>
        /// Click on a select entry: adds one unit of troopType to the ship if its housing space
        /// still fits; ignored in trojan mode. With total capacity 20 and 18 used, a type of space
        /// 3 is refused, and a refused click changes nothing.
        /// </summary>
        public void OnClickTrainingTroopButton(GameObject obj, TroopType troopType)
        {
            if (!isArmyShipOnBoard)
            {
                return;
            }
            TroopProductTable troopProductTable = _myPlayerData.troopData.GetCurrentLevelTroopProductTable(troopType);

            // 처리 안된 troopObject 새로 생성
            if (_myPlayerData.bgData.totalTroopCapacity >= this.armyShipCapacity + troopProductTable.housingSpace) {
                this.armyShipCapacity += troopProductTable.housingSpace;

                if (_armyShipTroopObject.ContainsKey (troopType)) {

                    TroopComponent trainingTroopComponent = _armyShipTroopObject [troopType].GetComponent<TroopComponent> ();
                    trainingTroopComponent.count ++;
                    trainingTroopComponent.troopCountLabel.text = "x" + trainingTroopComponent.count.ToString ();

                } else {

                    // First unit of this type in the ship: its entry is wired to
                    // OnClickArmyShipTroopButton, so clicking it later removes or moves units.
                    GameObject troopComponentObject = (GameObject)Instantiate(troopGridContentPrefab);
                    TroopComponent troopComponent = troopComponentObject.GetComponent<TroopComponent>();
                    troopComponent.Init(1, _myPlayerData.troopData.troopLevels[troopType]);
                    troopComponent.troopImage.spriteName = troopProductTable.iconName;

                    troopComponentObject.name = troopProductTable.troopSortingOrder.ToString("D2") + "_" + troopProductTable.troopResourceTable.troopType;
                    troopComponent.transform.parent = armyShipTroopsGrid.transform;
                    troopComponent.transform.localScale = new Vector3(0.7f, 0.7f, 1.0f);
                    troopComponent.transform.localPosition = Vector3.zero;

                    _armyShipTroopObject.Add (troopType, troopComponentObject);

                    SelectTroopListButtonMsgHandler selectTroopListButtonMsgHandler = troopComponentObject.GetComponent<SelectTroopListButtonMsgHandler> ();
                    selectTroopListButtonMsgHandler.Init (OnClickArmyShipTroopButton, troopType);

                    armyShipTroopsGrid.repositionNow = true;
                }

                // The ship label shows the used space over the total troop capacity, for example
                // '18/20'.
                string troopCountLabelString = string.Format("{0}/{1}", this.armyShipCapacity, _myPlayerData.bgData.totalTroopCapacity);
                armyShipTroopCountLabel.text = troopCountLabelString;

                // 편집 후 selectTroop 버튼 disable
                CheckTrainingTroopButtons ();
            }
        }

        /// <summary>
        /// Refreshes the enabled state of every ship entry, inactive ones included. In ship mode
        /// each entry is a remove button and is enabled. In trojan mode each entry is enabled only
        /// if one more unit of its type fits in the trojan horse.
        /// </summary>
        private void CheckArmyShipTroopButtons()
        {
            SelectTroopListButtonMsgHandler[] troopComponents = armyShipTroopsGrid.GetComponentsInChildren<SelectTroopListButtonMsgHandler>(true);

            if (isArmyShipOnBoard) {
                for (int i = 0; i < troopComponents.Count (); i++) {
                    if (troopComponents [i].IsButtonEnable == false) {
                        SetTrainingButtonEnable (troopComponents [i]);
                    }
                }
            } else {
                for (int i = 0; i < troopComponents.Count (); i++) {
                    TroopProductTable troopProductTable = _myPlayerData.troopData.GetCurrentLevelTroopProductTable (troopComponents [i].troopType);
                    if (_myPlayerData.bgData.cachedTrojanHorse.troopCapacity < this.trojanHorseCapacity + troopProductTable.housingSpace) {
                        if (troopComponents [i].IsButtonEnable) {
                            SetTrainingButtonDisable (troopComponents [i]);
                        }
                    } else if (troopComponents [i].IsButtonEnable == false) {
                        SetTrainingButtonEnable (troopComponents [i]);
                    }
                }
            }

        }
        
        /// <summary>
        /// Enables each select entry whose housing space fits in the remaining ship capacity and
        /// disables the rest. With total 20 and 18 used, types of space 1 or 2 stay enabled and
        /// larger ones are disabled.
        /// </summary>
        private void CheckTrainingTroopButtons()
        {
            for (int i = 0; i < _bottomTroopMsgComponentList.Count (); i++) {
                TroopProductTable troopProductTable =
                    _myPlayerData.troopData.GetCurrentLevelTroopProductTable (_bottomTroopMsgComponentList [i].troopType);
                if (_myPlayerData.bgData.totalTroopCapacity < this.armyShipCapacity + troopProductTable.housingSpace) {

                    if (_bottomTroopMsgComponentList [i].IsButtonEnable) {
                        SetTrainingButtonDisable (_bottomTroopMsgComponentList [i]);
                    }
                } else {
                    if (_bottomTroopMsgComponentList [i].IsButtonEnable == false) {
                        SetTrainingButtonEnable (_bottomTroopMsgComponentList [i]);
                    }
                }
            }
        }

        /// <summary>
        /// Clears the entry's enable flag and switches its icon to the sprite named
        /// 'TroopCircleButton_' plus the lowercased troop type name plus 'B', replacing the icon
        /// set from iconName.
        /// </summary>
        private void SetTrainingButtonDisable (SelectTroopListButtonMsgHandler troopMsgComponent)
        {
            troopMsgComponent.IsButtonEnable = false;
            TroopComponent troopComponent = troopMsgComponent.GetComponent<TroopComponent>();
            if (troopComponent != null)
            {
                troopComponent.troopImage.spriteName = "TroopCircleButton_"+ troopMsgComponent.troopType.ToString().ToLower() + "B";
            }
        }

        /// <summary>
        /// Reverse of SetTrainingButtonDisable: sets the flag and uses the same sprite name without
        /// the trailing 'B'.
        /// </summary>
        private void SetTrainingButtonEnable (SelectTroopListButtonMsgHandler troopMsgComponent)
        {
            troopMsgComponent.IsButtonEnable = true;
            TroopComponent troopComponent = troopMsgComponent.GetComponent<TroopComponent>();
            if (troopComponent != null)
            {
                troopComponent.troopImage.spriteName = "TroopCircleButton_"+ troopMsgComponent.troopType.ToString().ToLower();
            }
        }
    }
}
