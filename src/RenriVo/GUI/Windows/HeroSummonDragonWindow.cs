/*
 * Runs the dragon-awakening screen. It spawns a sleeping dragon model, builds one charge gauge per
 * emblem point, shows emblem inventory counts, and enables waking only when every emblem progress
 * value has reached the configured maximum and InitArgs carries a sacrificing hero UID. Init must
 * run first, because it sets initArgs, dragonObject and the gauge list that the click handlers,
 * Update and the server responses all read; Close tears them down. A charge request's response
 * adds the returned amount to the shared progress dictionary in player data, capped at the
 * maximum, then refreshes the gauge and counts and queues any reward popup. A wake request's
 * response registers the dragon, removes the sacrificed hero, zeroes all progress and replaces
 * this window with the summon result window.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using Beebyte.Obfuscator;
using RenriVo.AssistantSystem.J;
using RenriVo.Base;
using RenriVo.Base.Event;
using RenriVo.Controller;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Components;
using RenriVo.GUI.Popup;
using RenriVo.Manager;
using LocalizationSystem;
using MiniJSON;
using Player;
using Player.Hero;
using Player.Inbox;
using UnityEngine;

#endregion

namespace RenriVo.GUI.Windows
{
    public class HeroSummonDragonWindow : BaseWindow
    {
        #region Variables

        /// <summary>
        /// Shown only outside the dragon wake event period; InitEvent hides it while
        /// CheckDragonWakeEvent is true.
        /// </summary>
        public GameObject maidGo;

        /// <summary>
        /// Parent for the UI dragon model that InitDragon creates from the product named by
        /// dragonProductId.
        /// </summary>
        public GameObject dragonSpawnPoint;
        public string dragonProductId;

        /// <summary>
        /// InitWakePanel always sets this and wakePanelGo to opposite states.
        /// </summary>
        public GameObject wakeLockGo;
        public GameObject heroLockGo;
        public GameObject heroBackgroundGo;
        /// <summary>
        /// Shows the sacrificing hero's face texture, but only when that hero resolves from
        /// initArgs.
        /// </summary>
        public UITexture heroTexture;
        public GameObject heroButtonEffectGo;
        public Behaviour heroButtonTween;
        public UILabel sacrificingLabel;

        /// <summary>
        /// Template cloned once per entry in dragonEmblemUIPoints and hidden afterwards; point
        /// index i stands for EmblemType (i + 1).
        /// </summary>
        public GameObject dragonEmblemUISource;
        public GameObject[] dragonEmblemUIPoints;
        /// <summary>
        /// Label i shows the inventory count of EmblemType (i + 1), matching the gauge indexing.
        /// </summary>
        public UILabel[] emblemCountLabels;
        /// <summary>
        /// Clones are kept in point order, so ResponseChargeMaterial can find a gauge by emblem
        /// type minus one; Close destroys and clears them.
        /// </summary>
        private List<GameObject> dragonEmblemUIList = new List<GameObject>();

        public GameObject wakePanelGo;

        public GameObject emblemChargeEventGo;
        public UILabel emblemChargeEventLabel;
        public UILabel emblemChargeRemainingTimeLabel;

        /// <summary>
        /// Filled by an "as" cast in Init, which yields null for any other argument type, yet
        /// InitWakePanel reads its field right away, so callers must pass an InitArgs.
        /// </summary>
        public InitArgs initArgs;

        private HeroObject dragonObject;

        /// <summary>
        /// Non-null only while both the wake event and an emblem charge event are active; Update
        /// uses it to count down.
        /// </summary>
        private BonusEmblemChargeBonus emblemChargeBonusEvent;

        /// <summary>
        /// Last remaining time written to the label, so the string is rebuilt only when the value
        /// changes rather than every frame.
        /// </summary>
        private long oldEmblemChargeBonusRemainingTime;

        #endregion

        #region Functions

        /// <summary>
        /// 모든 소환석 충전이 100%가 되었는가?
        /// </summary>
        private bool isMaxProgress
        {
            get
            {
                // Every progress value must reach dragonMaxCharge; with a max of 100, values {100,
                // 100, 80} give false. LINQ All returns true for an empty collection.
                return Main.instance.myPlayerDataManager.playerData.heroData.dragonSummonEmblemProgress.Values
                                        .All(progress => ConfigDataTable.instance.dragonMaxCharge <= progress);
            }
        }

        public override void Init(object windowInitArg)
        {
            base.Init(windowInitArg);

            // Assigned before the Init calls below because InitWakePanel and InitSacrificingHero
            // read initArgs.sacrificingHeroUID.
            initArgs = windowInitArg as InitArgs;

            InitDragon();
            InitWakePanel();
            InitSacrificingHero();
            InitDragonEmblemUIs();
            InitEmblemCountUIs();
            InitEvent();
        }

        protected override void Update()
        {
            base.Update();

            if (emblemChargeBonusEvent != null && emblemChargeRemainingTimeLabel.gameObject.activeSelf)
            {
                // Remaining time is measured against the server timestamp rather than the device
                // clock.
                long remainingTime = JWWW.instance.serverTimestamp.GetRemainingTime(emblemChargeBonusEvent.endTime);

                if (0 < remainingTime)
                {
                    if (oldEmblemChargeBonusRemainingTime != remainingTime)
                    {
                        oldEmblemChargeBonusRemainingTime = remainingTime;

                        emblemChargeRemainingTimeLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.Event_Remain),
                                                                            JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(oldEmblemChargeBonusRemainingTime, false));
                    }
                }
                else
                {
                    // Hiding the label ends the countdown, because the check above requires
                    // activeSelf.
                    emblemChargeRemainingTimeLabel.gameObject.SetActive(false);
                }
            }
        }

        public override void Close()
        {
            base.Close();

            // Destroys the UI dragon model made in InitDragon; the emblem template is only
            // deactivated, so a later Init can clone it again.
            dragonObject.DestroyHeroGo();
            dragonObject = null;

            foreach (GameObject emblemUI in dragonEmblemUIList)
            {
                Destroy(emblemUI);
            }

            dragonEmblemUIList.Clear();
        }

        #region Event

        [SkipRename]
        private void OnClickCloseButton()
        {
            // The close button pops this window off the window stack.
            WindowManager.instance.PopWindow();
        }

        [SkipRename]
        private void OnClickWakeDragonButton()
        {
            // 모든 소환석 충전이 100%가 되지 않았거나, 소환석 재료로 사용될 신의 자력이 없는체로 깨우기 버튼을 누르는경우 경고 메세지 띄우고 막기
            if (!isMaxProgress || string.IsNullOrEmpty(initArgs.sacrificingHeroUID))
            {
                // Blocks the request and shows the locked message with a duration of 5.0 without
                // contacting the server.
                NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_DragonWakeLocked), 5.0f);
                return;
            }

            // Reached only when the same condition InitWakePanel uses to show the wake panel
            // holds.
            SummonDragon();
        }

        [SkipRename]
        private void OnClickSelectHeroButton()
        {
            // The hero picker opens only once every emblem is fully charged; before that a popup
            // lists the configured grade and level requirements.
            if (isMaxProgress)
            {
                WindowManager.instance.PushWindow<HeroSacrificingWindow>(default(HeroSacrificingWindow.InitArguments));
            }
            else
            {
                OneButtonPopup.InitArguments initArguments = new OneButtonPopup.InitArguments();
                initArguments.titleText = LocalizationTable.instance.GetString(LocalizationType.DragonWake_WarningTitle);
                // The description is the locked text, a blank line, then the grade requirement
                // line and the level requirement line.
                initArguments.descText = string.Format("{0}\n\n{1}\n{2}",
                                                       LocalizationTable.instance.GetString(LocalizationType.DragonWake_HeroLocked),
                                                       string.Format(LocalizationTable.instance.GetString(LocalizationType.DragonWake_RequiredHeroGrade), ConfigDataTable.instance.dragonRequiredHeroGrade),
                                                       string.Format(LocalizationTable.instance.GetString(LocalizationType.DragonWake_RequiredHeroLevel), ConfigDataTable.instance.dragonRequiredHeroLevel));
                // disableClose is set, and the popup is dismissed by its single confirm button,
                // whose handler dequeues it.
                initArguments.disableClose = true;
                initArguments.resourceType = BasePopup.ResourceType.NONE;
                initArguments.buttonClickHandler = arg =>
                {
                    PopupManager.instance.Dequeue();
                };
                initArguments.buttonArg = null;
                initArguments.buttonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Confirm);

                PopupManager.instance.Enqueue<OneButtonPopup>(initArguments, BasePopup.PopupType.NORMAL);
            }
        }

        #endregion

        #region Emblem Count Event

        [SkipRename]
        private void OnClickEmblemCountButton()
        {
            // 엠블럼 상점으로 이동
            WindowManager.instance.PushWindow<ShopWindow>();
            // The shop must be pushed first so that GetWindow returns the instance on which
            // OpenEmblemShop is called.
            WindowManager.instance.GetWindow<ShopWindow>().OpenEmblemShop();
        }

        #endregion

        private void InitDragon()
        {
            HeroProductTable heroProductTable = HeroTable.instance.GetHeroProductTableFromId(dragonProductId);

            // The dragon is built as a UI hero under dragonSpawnPoint from the product table, with
            // an empty string as the last argument.
            dragonObject = Main.instance.myPlayerDataManager.playerData.heroData.CreateUIHero(dragonSpawnPoint,
                                                                                                           heroProductTable,
                                                                                                           String.Empty);
            // The model starts asleep; this window never wakes it, and a successful summon leaves
            // for the result window instead.
            dragonObject.compHeroObject.Sleep();
        }

        private void InitWakePanel()
        {
            // If canWake is true, the wake panel is shown and the lock is hidden; otherwise the lock
            // is shown. This mirrors the check in OnClickWakeDragonButton.
            bool canWake = isMaxProgress && !string.IsNullOrEmpty(initArgs.sacrificingHeroUID);

            wakeLockGo.SetActive(!canWake);
            wakePanelGo.SetActive(canWake);
        }

        private void InitSacrificingHero()
        {
            // Besides running from Init, this runs again after each charge response, so the hero
            // slot unlocks as soon as the last emblem reaches the maximum.
            if (isMaxProgress)
            {
                // 신의 소환석 다 차면 신 소환석 재료 신이 나오도록 한다.
                heroLockGo.SetActive(false);
                heroButtonEffectGo.SetActive(true);
                heroButtonTween.enabled = true;

                // With no UID there is no lookup; a UID that resolves to no hero also falls
                // through to the placeholder label below.
                HeroObject heroObject = !string.IsNullOrEmpty(initArgs.sacrificingHeroUID) ? Main.instance.myPlayerDataManager.playerData.heroData.GetHeroObjectByHeroID(initArgs.sacrificingHeroUID) : null;

                if (heroObject != null)
                {
                    heroBackgroundGo.SetActive(true);
                    heroTexture.gameObject.SetActive(true);
                    heroTexture.mainTexture = heroObject.heroResourceTable.heroFaceTexture;
                    sacrificingLabel.gameObject.SetActive(false);
                }
                else
                {
                    heroBackgroundGo.SetActive(false);
                    heroTexture.gameObject.SetActive(false);
                    sacrificingLabel.gameObject.SetActive(true);
                }
            }
            else
            {
                // Locked state: no face, effect or tween, only the lock and the placeholder label.
                heroLockGo.SetActive(true);
                heroBackgroundGo.SetActive(false);
                heroTexture.gameObject.SetActive(false);
                heroButtonEffectGo.SetActive(false);
                heroButtonTween.enabled = false;
                sacrificingLabel.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// 신의 소환석 종류별 UI를 만들고, 현재 값을 세팅해준다.
        /// </summary>
        private void InitDragonEmblemUIs()
        {
            // For each point the gauge shows progress / dragonMaxCharge * 100; for example
            // progress 45 with a max of 120 gives 37.5.
            for (int i = 0; i < dragonEmblemUIPoints.Length; ++i)
            {
                GameObject go = Instantiate(dragonEmblemUISource);
                // Needed because the clone copies the template's active flag, and the template is
                // left inactive at the end of this method.
                go.SetActive(true);
                // Reparenting with worldPositionStays false keeps local values; the world position
                // is then copied from the matching point.
                go.transform.SetParent(dragonEmblemUISource.transform.parent, false);
                go.transform.position = dragonEmblemUIPoints[i].transform.position;
                go.GetComponent<HeroSummonDragonEmblemComponent>().Init(i);
                // Expects the progress dictionary to hold an entry for EmblemType (i + 1) for
                // every point index.
                go.GetComponent<HeroSummonDragonEmblemComponent>().percentage = Main.instance.myPlayerDataManager.playerData.heroData.dragonSummonEmblemProgress[(EmblemTable.EmblemType)(i + 1)] / (float)ConfigDataTable.instance.dragonMaxCharge * 100.0f;
                dragonEmblemUIList.Add(go);
            }

            dragonEmblemUISource.SetActive(false);
        }

        private void InitEmblemCountUIs()
        {
            for (int i = 0; i < emblemCountLabels.Length; ++i)
            {
                EmblemTable emblemTable = HeroTable.instance.GetEmblemTable((EmblemTable.EmblemType)(i + 1));
                // The count is read from inventory by the emblem table id, not by the enum value.
                emblemCountLabels[i].text = Main.instance.myPlayerDataManager.playerData.inventoryData.GetEmblemCount(emblemTable.id).ToString();
            }
        }

        private void InitEvent()
        {
            // The charge bonus event is checked only inside the wake event period; outside it,
            // emblemChargeBonusEvent stays unassigned and the countdown never runs.
            if (EventManager.instance.CheckDragonWakeEvent()) // 메이드가 깨울수 없는 이벤트 기간중
            {
                maidGo.SetActive(false);
                emblemChargeBonusEvent = EventManager.instance.GetEmblemChargeEvent();

                if (emblemChargeBonusEvent != null) // 신의 소환석 충전 이벤트 기간
                {
                    emblemChargeEventGo.SetActive(true);
                    // The event's rate is inserted into the localized bonus template.
                    emblemChargeEventLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.DragonEvent_ChargeBonus), emblemChargeBonusEvent.rate);
                }
                else // 신의 소환석 충전 이벤트 기간 X
                {
                    emblemChargeEventGo.SetActive(false);
                }
            }
            else // 메이드가 깨울수 있는 이벤트 기간중
            {
                maidGo.SetActive(true);
            }
        }

        #region Summon Dragon

        /// <summary>
        /// Request summon dragon
        /// </summary>
        public void SummonDragon()
        {
            // The response callback hides the progress dialog and does the rest of the work.
            NetworkManager.instance.RequestSummonDragon(initArgs.sacrificingHeroUID, ResponseSummonDragon);
        }

        /// <summary>
        /// Response summon dragon
        /// </summary>
        private void ResponseSummonDragon(ServerErrorType errorType,
                                          Dictionary<string, object> dicData)
        {
            // Hidden before any check, so the dialog also clears on failed responses.
            NguiController.instance.HideProgressDialog();

            // On error or missing data the window stays open and nothing changes locally.
            if (errorType != ServerErrorType.OK ||
                dicData == null)
            {
                return;
            }

            string dragonPid = null;
            string dragonUid = null;

            if (dicData != null)
            {
                if (dicData.ContainsKey("dragon_uid"))
                {
                    dragonUid = Convert.ToString(dicData["dragon_uid"]);
                }

                if (dicData.ContainsKey("dragon_pid"))
                {
                    dragonPid = Convert.ToString(dicData["dragon_pid"]);
                }

                if (dicData.ContainsKey("dragon_wake_count"))
                {
                    // The wake count from the server overwrites the local value.
                    Main.instance.myPlayerDataManager.playerData.heroData.dragonSummonCount = Convert.ToInt32(dicData["dragon_wake_count"]);
                }
            }

            HeroObject dragonHeroObject = null;

            HeroData heroData = Main.instance.myPlayerDataManager.playerData.heroData;

            // When a product id is returned, a new hero object is created and initialised;
            // otherwise the dragon is looked up by its UID among existing heroes.
            if (!string.IsNullOrEmpty(dragonPid))
            {
                dragonHeroObject = heroData.CreateNewHeroById(dragonUid, dragonPid);
                dragonHeroObject.Init(dragonUid, heroData, dragonHeroObject.heroProductTable, null, string.Empty);

                dragonPid = null;
            }
            else
            {
                dragonHeroObject = heroData.GetHeroObjectByHeroID(dragonUid);
            }

            if (dragonHeroObject == null)
            {
                // Without a dragon the method stops before the sacrificed hero is removed or
                // progress is reset.
                return;
            }

            // The sacrificed hero is read for tracking before DestroyHeroObject is called with its
            // UID.
            HeroObject sacrificingHero = Main.instance.myPlayerDataManager.playerData.heroData.GetHeroObjectByHeroID(this.initArgs.sacrificingHeroUID);
            FiveRocksManager.instance.TrackDragonWake(sacrificingHero.heroProductTable.heroTypeInfoTable.heroType,
                                                      Main.instance.myPlayerDataManager.playerData.basicData.level);

            heroData.DestroyHeroObject(this.initArgs.sacrificingHeroUID);
            // Refreshes the hero temple building after the hero roster has changed.
            Main.instance.buildController.RefreshHeroTemple();

            Dictionary<EmblemTable.EmblemType, int> dragonSummonEmblemProgress = Main.instance.myPlayerDataManager.playerData.heroData.dragonSummonEmblemProgress;

            // Walks every EmblemType value but zeroes only keys already present, so no new entries
            // are added to the dictionary.
            foreach (EmblemTable.EmblemType emblemType in Enum.GetValues(typeof(EmblemTable.EmblemType)))
            {
                if (dragonSummonEmblemProgress.ContainsKey(emblemType))
                {
                    dragonSummonEmblemProgress[emblemType] = 0;
                }
            }

            string heroType = dragonHeroObject.heroProductTable.heroType;
            HeroProductTable heroProductTable = HeroTable.instance.GetHeroProductTable(heroType, 1);

            HeroSummonResultWindow.InitArguments initArgs = new HeroSummonResultWindow.InitArguments();
            // The result window gets the VOUCHER summon type, the new dragon and the firework
            // effect.
            initArgs.heroSummonType = HeroSummonWindow.SummonType.VOUCHER;
            initArgs.summonedHero = dragonHeroObject;
            initArgs.showFireworkEffect = true;

            // This window is popped first so the result window replaces it rather than stacking on
            // top.
            WindowManager.instance.PopWindow();
            WindowManager.instance.PushWindow<HeroSummonResultWindow>(initArgs);
        }

        #endregion

        #region Charge Material

        /// <summary>
        /// Charges one emblem type; an unknown type with no table does nothing.
        /// </summary>
        public void ChargeMaterial(EmblemTable.EmblemType emblemType)
        {
            EmblemTable emblemTable = HeroTable.instance.GetEmblemTable(emblemType);

            if (emblemTable != null)
            {
                int emblemCount = Main.instance.myPlayerDataManager.playerData.inventoryData.GetEmblemCount(emblemTable.id);

                // With no emblems in stock no request is sent; the popup's confirm button dequeues
                // it and opens the emblem shop, and cancel only dequeues it.
                if (emblemCount < 1)
                {
                    TwoButtonPopup.InitArguments initArguments = new TwoButtonPopup.InitArguments();
                    initArguments.titleText = LocalizationTable.instance.GetString(LocalizationType.Popup_InsufficientEmblem);
                    initArguments.descText = LocalizationTable.instance.GetString(LocalizationType.Emblem_InsufficientPurchase);
                    initArguments.resourceType = BasePopup.ResourceType.NONE;
                    initArguments.firstButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Confirm);
                    initArguments.firstButtonClickHandler = arg =>
                    {
                        PopupManager.instance.Dequeue();
                        WindowManager.instance.PushWindow<ShopWindow>();
                        WindowManager.instance.GetWindow<ShopWindow>().OpenEmblemShop();
                    };
                    initArguments.secondButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Cancel);
                    initArguments.secondButtonClickHandler = arg => { PopupManager.instance.Dequeue(); };
                    initArguments.dontApplyTargetFrame = true;

                    PopupManager.instance.Enqueue<TwoButtonPopup>(initArguments, BasePopup.PopupType.NORMAL);
                }
                else
                {
                    NetworkManager.instance.RequestSummonDragonChargeMaterial(emblemTable.id, ResponseChargeMaterial);
                }
            }
        }

        private void ResponseChargeMaterial(ServerErrorType errorType, Dictionary<string, object> dicData)
        {
            NguiController.instance.HideProgressDialog();

            if (errorType != ServerErrorType.OK || dicData == null)
            {
                // Only the NotEnoughEmblem error gets a message; other failures return silently.
                if (errorType == ServerErrorType.NotEnoughEmblem)
                {
                    NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.Popup_InsufficientEmblem), 5.0f);
                }

                return;
            }

            // These defaults stand when a key is absent; an empty emblemTid skips the progress
            // update, but rewards are still handled below.
            int chargePercent = 0;
            string jackpotID = string.Empty;
            string emblemTid = string.Empty;
            int currEmblemCount = 0;

            if (dicData.ContainsKey("charge_percent"))
            {
                chargePercent = dicData.GetInt("charge_percent");
            }

            if (dicData.ContainsKey("jackpot_id"))
            {
                jackpotID = dicData.GetString("jackpot_id");
            }

            if (dicData.ContainsKey("emblem_tid"))
            {
                emblemTid = dicData.GetString("emblem_tid");
            }

            if (dicData.ContainsKey("curr_emblem_cnt"))
            {
                currEmblemCount = dicData.GetInt("curr_emblem_cnt");
            }

            if (!string.IsNullOrEmpty(emblemTid))
            {
                EmblemTable emblemTable = HeroTable.instance.GetEmblemTable(emblemTid);
                PlayerData playerData = Main.instance.myPlayerDataManager.playerData;
                // The server amount is added to stored progress and capped; for example 90 + 25
                // with a max of 100 stores 100.
                int currentChargePercent = playerData.heroData.dragonSummonEmblemProgress[emblemTable.type] + chargePercent;
                currentChargePercent = Mathf.Min(currentChargePercent, ConfigDataTable.instance.dragonMaxCharge);
                playerData.heroData.dragonSummonEmblemProgress[emblemTable.type] = currentChargePercent;
                // The count is set to the server's value instead of being decremented locally.
                playerData.inventoryData.SetEmblemCount(emblemTid, currEmblemCount);

                // Type minus one matches the (i + 1) mapping used when the gauges were built.
                HeroSummonDragonEmblemComponent heroSummonDragonEmblemComponent = dragonEmblemUIList[(int)emblemTable.type - 1].GetComponent<HeroSummonDragonEmblemComponent>();
                heroSummonDragonEmblemComponent.percentage = currentChargePercent / (float)ConfigDataTable.instance.dragonMaxCharge * 100.0f;

                // A jackpot plays one sound and a normal charge plays another, both only when
                // sound is enabled.
                if (!string.IsNullOrEmpty(jackpotID))
                {
                    if (Settings.instance.sound)
                    {
                        AudioController.Play("CollectAether");
                    }
                }
                else
                {
                    if (Settings.instance.sound)
                    {
                        AudioController.Play("BgSelect_Townhall");
                    }
                }

                // The jackpot effect plays only while the gauge is still under 100 after this
                // charge; without a jackpot the id passed is an empty string.
                if (heroSummonDragonEmblemComponent.percentage < 100f)
                {
                    heroSummonDragonEmblemComponent.ShowJackpotEffect(HeroDragonChargeJackpotTable.JackpotIdToType(jackpotID));
                }

                // Refreshes the hero slot lock and the inventory counts to reflect the new
                // progress and stock.
                InitSacrificingHero();
                InitEmblemCountUIs();

                FiveRocksManager.EMBLEM_TYPE fiveRocksEmblemType;
                // Maps the emblem type for tracking; any type not listed is reported as the
                // adventure emblem.
                switch (emblemTable.type)
                {
                    case EmblemTable.EmblemType.EMBLEM_GLORY:
                        fiveRocksEmblemType = FiveRocksManager.EMBLEM_TYPE.EMBLEM_GLORY;
                        break;
                    case EmblemTable.EmblemType.EMBLEM_FIRE:
                        fiveRocksEmblemType = FiveRocksManager.EMBLEM_TYPE.EMBLEM_FIRE;
                        break;
                    case EmblemTable.EmblemType.EMBLEM_WISDOM:
                        fiveRocksEmblemType = FiveRocksManager.EMBLEM_TYPE.EMBLEM_WISDOM;
                        break;
                    case EmblemTable.EmblemType.EMBLEM_GREED:
                        fiveRocksEmblemType = FiveRocksManager.EMBLEM_TYPE.EMBLEM_GREED;
                        break;
                    default:
                        fiveRocksEmblemType = FiveRocksManager.EMBLEM_TYPE.EMBLEM_ADVENTURE;
                        break;
                }

                FiveRocksManager.instance.TrackDragonChargeEmblem(fiveRocksEmblemType, playerData.basicData.level);
            }

            // 추가로 지급된 보상
            if (dicData.ContainsKey("rewards"))
            {
                // Each reward is a dictionary with upper-case keys, read into a ProductItemInfo.
                List<object> rewards = dicData.GetObject("rewards") as List<object>;

                if (0 < rewards.Count)
                {
                    List<ProductItemInfo> productItemInfoList = new List<ProductItemInfo>();

                    for (int i = 0; i < rewards.Count; ++i)
                    {
                        Dictionary<string, object> reward = rewards[i] as Dictionary<string, object>;
                        ProductItemInfo productItemInfo = new ProductItemInfo();

                        if (reward.ContainsKey("TYPE"))
                        {
                            var itemType = reward.GetString("TYPE");

                            try
                            {
                                // TYPE is parsed by enum name; a value that fails to parse skips
                                // that reward, while a reward with no TYPE is still added with the
                                // default type.
                                productItemInfo.inboxItemType = (InboxItemType)Enum.Parse(typeof(InboxItemType), itemType);
                            }
                            catch (Exception e)
                            {
                                continue;
                            }
                        }

                        if (reward.ContainsKey("TID"))
                        {
                            productItemInfo.tid = reward.GetString("TID");
                        }

                        if (reward.ContainsKey("CNT"))
                        {
                            productItemInfo.itemCount = reward.GetInt("CNT");
                        }

                        if (reward.ContainsKey("PERIOD"))
                        {
                            productItemInfo.period = reward.GetLong("PERIOD");
                        }

                        if (reward.ContainsKey("START_LEVEL"))
                        {
                            productItemInfo.startLevel = reward.GetInt("START_LEVEL");
                        }

                        if (reward.ContainsKey("NEED_LEVEL"))
                        {
                            productItemInfo.needLevel = reward.GetInt("NEED_LEVEL");
                        }

                        if (reward.ContainsKey("GT"))
                        {
                            productItemInfo.gt = reward.GetInt("GT");
                        }

                        productItemInfoList.Add(productItemInfo);
                    }

                    // All parsed rewards are shown together in one queued popup.
                    HeroSummonDragonEmblemRewardPopup.InitArguments initArguments = new HeroSummonDragonEmblemRewardPopup.InitArguments();
                    initArguments.productItemInfoArray = productItemInfoList.ToArray();
                    PopupManager.instance.Enqueue<HeroSummonDragonEmblemRewardPopup>(initArguments);
                }
            }
        }

        #endregion

        #endregion

        #region Classes

        /// <summary>
        /// Carries the UID of the hero chosen for sacrifice; a null or empty UID keeps waking
        /// locked.
        /// </summary>
        public class InitArgs
        {
            public string sacrificingHeroUID;
        }

        #endregion
    }
}
