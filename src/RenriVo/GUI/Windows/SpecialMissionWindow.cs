/*
 * Runs the special mission portal window tied to the player's hell gate building. It shows a
 * category frame of portals, a hero-experience portal with selectable mission buttons, and a
 * Hades-attack portal whose mission id and rankings come from the server. It also sells keys for
 * gems. Init reads the player's special mission data and the first hell gate building, lays out
 * key slots by the building's capacity and resets to the category frame. Update then refreshes the
 * key timer, the key icons and the discount countdown every frame, and calls Init again when the
 * rotation time passes. Entering a subcategory points the close button at the back handler, so
 * closing returns to the category through Init. The three key-purchase popups share PurchaseKey,
 * ResponsePurchaseKey and ClosePopup, with _purchaseCallback holding the action to retry after a
 * successful purchase.
 */
using System;
using System.Collections.Generic;
using System.Linq;


using Player;
using Player.Guild;
using Player.Mission;
using Player.Skill;
using Player.Hero;
using Player.Bg;
using RenriVo.AssistantSystem.J;

using UnityEngine;

using Object = UnityEngine.Object;

namespace RenriVo.GUI.Windows
{
    public class SpecialMissionWindow : BaseSystem.BaseWindow
    {
        /// <summary>
        /// Portal kinds passed through the subcategory and activation switches; NONE reaches the
        /// default branch, which only shows the under-construction message.
        /// </summary>
        [Beebyte.Obfuscator.Skip]
        public enum PortalType
        {
            HEROEXP = 0,
            HADES_ATTACK,
            NONE
        }

        public class HadesMissionRanking
        {
            public string nickname = null;
        }

        /// <summary>
        /// Argument object for Init; any other argument type, null included, makes Init stop right
        /// after hiding the help button.
        /// </summary>
        public class InitArguments
        {
            public Dictionary<string, long> myClearTimeList = null;

            /// <summary>
            /// When true, Init opens the Hades subcategory directly, then clears the flag so later
            /// re-inits through the back button land on the category frame.
            /// </summary>
            public bool isHadesAttackBattleWindow = false;

            public InitArguments()
            {
            }
        }

        public delegate void PurchaseKeyDelegate();

        /// <summary>
        /// Indexed in step with the name-sorted mission buttons in ActivateSpecialMission, so each
        /// array needs at least as many entries as buttons that get a table.
        /// </summary>
        public UILabel[] missionTitleLabel = new UILabel[5];
        public UILabel[] recommendedLevelLabel = new UILabel[5];

        /// <summary>
        /// Parallel per key slot: Init hides both entries for slots at or past the hell gate
        /// capacity, and Update shows an image only for slots below the current key count.
        /// </summary>
        public GameObject[] keyImages = new GameObject[5];
        public GameObject[] keyBackgrounds = new GameObject[5];

        public GameObject helpButton = null;
        public GameObject closeButton = null;

        public GameObject specialMissionCategoryGo = null;
        /// <summary>
        /// One texture and effect per portal in the category frame, lit or greyed by
        /// InitSpecialMissionCategoryFrame according to the hell gate level.
        /// </summary>
        public UITexture[] specialMissionCategoryTextureList = null;
        public GameObject[] specialMissionCategoryEffectList = null;

        public GameObject HeroPotalSubcategoryGo = null;

        public GameObject HadesAttackSubcategoryGo = null;

        public UILabel keyRemainingTimeLabel = null;

        public GameObject missionStartButtonGo = null;

        public UILabel portalTitleLabel = null;

        public UILabel remainingResetTimeLabel = null;

        public GameObject purchaseKeyPopupGo = null;

        public UICircularGrid uiCircularRankingContents = null;

        public GameObject RankingComponent = null;

        public GameObject myRankingListComponent = null;

        public UILabel remainingHadesResetTimeLabel = null;

        public UILabel recommendHadesMissionLevel = null;

        public UIImageButton hadesMissionStartButton = null;

        public UIImageButton lastRankingButton = null;

        public UIImageButton recentRankingButton = null;

        public GameObject hadesMissionGo = null;

        /// <summary>
        /// Tracks whether the Hades help panel was last triggered on or off, so each help click
        /// sends the opposite trigger.
        /// </summary>
        private bool _isHadesMissionOn = false;

        /// <summary>
        /// Cached rankings per tab; an empty list makes the tab refetch from the server instead of
        /// drawing from cache.
        /// </summary>
        private List<GuildUserInfo> _hadesMissionRecentRankingList = new List<GuildUserInfo>();

        private List<GuildUserInfo> _hadesMissionLastRankingList = new List<GuildUserInfo>();

        /// <summary>
        /// Points at whichever list was drawn last, because the circular grid's item callback reads
        /// entries from here by index.
        /// </summary>
        private List<GuildUserInfo> _hadesMissionCurrentRankingList = new List<GuildUserInfo>();

        private long _nextRotateTime = 0;

        /// <summary>
        /// The player's own row for each tab, overwritten in place by ParseHadesMissionRanking and
        /// drawn in the separate my-ranking component.
        /// </summary>
        private GuildUserInfo _myRecentRankingInfo = new GuildUserInfo();

        private GuildUserInfo _myLastRankingInfo = new GuildUserInfo();

        public GameObject discountEventGo = null;
        public UILabel discountEventLabel = null;
        public UILabel discountRemainingTimeLabel = null;

        protected Base.Event.DiscountMissionGem discountEvent;

        /// <summary>
        /// Discount event applied to gem key prices; its rate feeds every CalcDiscountedValue call
        /// here, and its eventId goes with purchase requests and gem tracking.
        /// </summary>
        private Manager.EventManager.appliedEventInfo eventInfo = new Manager.EventManager.appliedEventInfo();
        protected int _discountRate = 0;

        public RenriVo.GUI.Components.SpecialMissionButton curMissionButton { get; private set; }

        /// <summary>
        /// Action rerun after a successful key purchase, set just before a no-key popup is shown;
        /// ClosePopup clears it.
        /// </summary>
        private PurchaseKeyDelegate _purchaseCallback = null;

        /// <summary>
        /// Last countdown value written to the discount label, so the label is reformatted only
        /// when the value changes; -1 makes the first real value count as a change.
        /// </summary>
        private long _oldDiscountRemainingTime = -1;

        private RenriVo.GUI.Components.SpecialMissionButton _oldMissionButton = null;
        /// <summary>
        /// Button whose mission id equals the data's next available mission id, or the last
        /// name-sorted button when none matches.
        /// </summary>
        private RenriVo.GUI.Components.SpecialMissionButton _availableMissionButton = null;

        private SpecialMissionData _specialMissionData = null;

        private List<SpecialMissionInfoTable> _missionTables = new List<SpecialMissionInfoTable>();

        private SpecialMissionInfoTable _missionTable = null;

        private string _missionId = null;

        /// <summary>
        /// Guard against reentering the start handler; each exit path of that handler resets it,
        /// because the key popup it may open finishes asynchronously.
        /// </summary>
        private bool _isStartMissionButtonPressed = false;

        private BgHellGate _bgHellGate = null;

        private InitArguments _initArguments = new InitArguments();

        private bool _isKeyFull = false;

        /// <summary>
        /// Init sets -1 so the first Update redraws the key icons instead of keeping icons from an
        /// earlier opening.
        /// </summary>
        private int _prevKeyCount = -1;

        private int _cachedTempleHeroCount = 0;

        /// <summary>
        /// Resets the whole window; OnClickBackButton and the rotation check in Update also call it
        /// to return to the category frame.
        /// </summary>
        public override void Init(object windowInitArg)
        {
            base.Init(windowInitArg);

            helpButton.SetActive(false);

            if (windowInitArg is InitArguments == false)
                return;

            purchaseKeyPopupGo.SetActive(false);

            _oldMissionButton = null;
            curMissionButton = null;

            if (discountEventGo != null)
            {
                discountEventGo.SetActive(false);
            }

            // The event is looked up even when the banner stays hidden, because key prices in the
            // popups are discounted by eventInfo.rate either way.
            eventInfo = Manager.EventManager.instance.GetAppliedEvent(Base.Event.BaseEvent.EventType.DISCOUNT_MISSIONGEM, false, null, 1);
            // The banner shows only when the hell gate key discount coupon is not applied; with
            // the coupon, it stays hidden as set just above.
            if (Controller.Main.instance.myPlayerDataManager.playerData.boostingData.CheckBoostingCouponAppliedByType(Player.Boosting.BoostingCouponType.HELLGATE_KEY_DC) == false)
            {
                discountEventGo.SetActive(eventInfo.eventId != null);
                if (discountEventGo.activeSelf == true)
                {
                    // The event must also exist in buildModeEvent, since Update reads
                    // discountEvent.endTime whenever the banner is active; otherwise the banner is
                    // hidden again.
                    if (Manager.EventManager.instance.buildModeEvent.ContainsKey(eventInfo.eventId))
                    {
                        discountEvent = Manager.EventManager.instance.buildModeEvent[eventInfo.eventId] as Base.Event.DiscountMissionGem;
                        discountEventLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.DiscountEvent_Discount), eventInfo.rate);
                    }
                    else
                    {
                        discountEventGo.SetActive(false);
                    }
                }
            }
            _initArguments = (InitArguments)windowInitArg;

            _specialMissionData = Controller.Main.instance.myPlayerDataManager.playerData.specialMissionData;

            // Uses the first hell gate building; its product table's capacity sets the key slots
            // and its level unlocks portals. ElementAt throws when the player has no hell gate.
            _bgHellGate = Controller.Main.instance.myPlayerDataManager.playerData.bgData.GetBgObjectsByBgType(BgType.HELLGATE).ElementAt(0) as BgHellGate;

            // Example: capacity 3 with five slots shows backgrounds 0 to 2 and hides both image
            // and background for slots 3 and 4; images of visible slots are left to Update.
            for (int i = 0; i < keyBackgrounds.Length; i++)
            {
                if (i >= _bgHellGate.bgProductTable.capacity)
                {
                    keyImages[i].SetActive(false);
                    keyBackgrounds[i].SetActive(false);
                }
                else
                {
                    keyBackgrounds[i].SetActive(true);
                }
            }

            _prevKeyCount = -1;

            // Key count at or above capacity shows MAX. Otherwise the time to the next charge
            // appears in the short format, which Update replaces with the long format on the next
            // frame.
            _isKeyFull = _specialMissionData.remainingKeyCount >= _bgHellGate.bgProductTable.capacity;

            if (_isKeyFull)
            {
                keyRemainingTimeLabel.text = "MAX";
            }
            else
            {
                long remainingTime = _specialMissionData.GetRemainingTimeToNextTicketCountCharge();

                string remainingTimeStr = JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(remainingTime);

                keyRemainingTimeLabel.text = remainingTimeStr;
            }

            InitSpecialMissionCategoryFrame();

            // Subcategory frames point the close button at OnClickBackButton, so each Init points
            // it back at closing the window.
            closeButton.GetComponent<UIButtonMessage>().functionName = "OnClickCloseButton";

            _cachedTempleHeroCount = Controller.Main.instance.myPlayerDataManager.playerData.heroData.GetHeroObjectListInTemple().Count;

            // The flag is cleared before opening, because OnClickBackButton passes this same
            // object to Init and must not reopen the Hades frame.
            if (_initArguments.isHadesAttackBattleWindow == true)
            {
                _initArguments.isHadesAttackBattleWindow = false;

                // Same level-2 gate as OnClickSecondPortal; below it, the window stays on the
                // category frame.
                if (_bgHellGate.bgProductTable.level >= 2)
                {
                    InitSpecialMissionSubcategoryFrame(PortalType.HADES_ATTACK);
                }
            }
        }

        /// <summary>
        /// Hides both subcategory frames and unchecks the selected mission button's checkbox and
        /// ring; curMissionButton itself is cleared only on the next Init.
        /// </summary>
        public override void Close()
        {
            base.Close();

            HeroPotalSubcategoryGo.SetActive(false);
            HadesAttackSubcategoryGo.SetActive(false);

            if (curMissionButton != null)
            {
                UICheckbox curMissionButtonCheckBox = curMissionButton.gameObject.GetComponent<UICheckbox>();
                curMissionButtonCheckBox.isChecked = false;

                curMissionButton.selectedRingGo.SetActive(false);
            }
        }

        /// <summary>
        /// Reports the hell gate key discount coupon to the base window, the same coupon Init
        /// checks before showing the discount banner.
        /// </summary>
        protected override Player.Boosting.BoostingCouponType GetBoostingCouponType()
        {
            return Player.Boosting.BoostingCouponType.HELLGATE_KEY_DC;
        }

        /// <summary>
        /// Per-frame refresh of the key timer and icons, the rotation check and the discount
        /// countdown.
        /// </summary>
        protected override void Update()
        {
            base.Update();

            int keyCount = _specialMissionData.remainingKeyCount;

            //-- key remaining time
            if (keyCount < _bgHellGate.bgProductTable.capacity)
            {
                long remainingTime = _specialMissionData.GetRemainingTimeToNextTicketCountCharge();

                string remainingTimeStr = JWWW.instance.serverTimestamp.GetRemainingTimeToString(remainingTime);

                keyRemainingTimeLabel.text = remainingTimeStr;
            }
            else
            {
                keyRemainingTimeLabel.text = "MAX";
            }

            // Icons are rewritten only when the count changes. Example: a count of 2 turns on
            // images 0 and 1 and turns off the rest.
            if (_prevKeyCount != keyCount)
            {
                _prevKeyCount = keyCount;
                for (int i = 0; i < keyImages.Length; i++)
                {
                    if (i < _prevKeyCount)
                    {
                        keyImages[i].SetActive(true);
                    }
                    else
                    {
                        keyImages[i].SetActive(false);
                    }
                }
            }

            // Once server time reaches the data's rotation time, the window is reset through Init,
            // so a rotated mission list is not left on screen.
            if (JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() >= _specialMissionData.nextRotateBaseTime)
            {
                //-- force return to category
                OnClickBackButton();
            }

            // Counts down to the discount event's end time; when no time remains, the banner is
            // hidden and the countdown stops.
            if (discountEventGo.activeSelf == true)
            {
                long remainingTime = JWWW.instance.serverTimestamp.GetRemainingTime(discountEvent.endTime);
                if (remainingTime > 0)
                {
                    if (_oldDiscountRemainingTime != remainingTime)
                    {
                        _oldDiscountRemainingTime = remainingTime;
                        discountRemainingTimeLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Event_Remain), JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(_oldDiscountRemainingTime));
                    }
                }
                else
                {
                    discountEventGo.SetActive(false);
                }
            }
            
        }

        /// <summary>
        /// Lights each portal whose index is below the hell gate level, except index 2, which is
        /// always grey. Example: level 2 lights portals 0 and 1, and level 3 still leaves portal 2
        /// grey.
        /// </summary>
        private void InitSpecialMissionCategoryFrame()
        {
            for (int i = 0; i < specialMissionCategoryTextureList.Length; i++)
            {
                if (_bgHellGate.bgProductTable.level > i && i != 2)
                {
                    specialMissionCategoryTextureList[i].color = Color.white;

                    specialMissionCategoryEffectList[i].SetActive(true);
                }
                else
                {
                    specialMissionCategoryTextureList[i].color = Color.grey;

                    specialMissionCategoryEffectList[i].SetActive(false);
                }
            }

            specialMissionCategoryGo.SetActive(true);

            HeroPotalSubcategoryGo.SetActive(false);

            HadesAttackSubcategoryGo.SetActive(false);

            closeButton.GetComponent<UIButtonMessage>().functionName = "OnClickCloseButton";
        }

        /// <summary>
        /// Switches from the category frame to one portal's subcategory and fills it through
        /// ActivateSpecialMission.
        /// </summary>
        private void InitSpecialMissionSubcategoryFrame(PortalType portalType)
        {
            switch (portalType)
            {
                case PortalType.HEROEXP:
                    specialMissionCategoryGo.SetActive(false);

                    HeroPotalSubcategoryGo.SetActive(true);

                    // The start button stays hidden until a mission button is picked, since
                    // OnClickMissionButton is what shows it.
                    missionStartButtonGo.SetActive(false);

                    closeButton.GetComponent<UIButtonMessage>().functionName = "OnClickBackButton";

                    ActivateSpecialMission(portalType);
                    break;

                case PortalType.HADES_ATTACK:
                    specialMissionCategoryGo.SetActive(false);

                    HadesAttackSubcategoryGo.SetActive(true);

                    closeButton.GetComponent<UIButtonMessage>().functionName = "OnClickBackButton";

                    ActivateSpecialMission(portalType);

                    // Opening Hades snaps the help panel closed and hides the discount banner,
                    // even if Init had shown it.
                    DeactivateHadesHelpWindow();

                    if (discountEventGo != null)
                    {
                        discountEventGo.SetActive(false);
                    }
                    break;

                // NONE, and any other value, shows a five-second under-construction message and
                // keeps the category frame.
                default:
                    NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_UnderConstruction), 5.0f);
                    break;
            }
        }

        /// <summary>
        /// Fills the chosen portal: the hero-experience portal is set up synchronously from local
        /// tables, while Hades is filled later by a server callback.
        /// </summary>
        private void ActivateSpecialMission(PortalType portalType)
        {
            switch (portalType)
            {
                case PortalType.HEROEXP:
                    // Reset time is the data's rotation base time minus the current server time,
                    // shown in the short format.
                    remainingResetTimeLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.HellPortalWindow_StageResetTimeTitle), JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(_specialMissionData.nextRotateBaseTime - JWWW.instance.serverTimestamp.GetCurrentServerTimestamp()));

                    var missionButtonList = HeroPotalSubcategoryGo.transform.GetComponentsInChildren<RenriVo.GUI.Components.SpecialMissionButton>(true).ToList();

                    // Buttons are ordered by GameObject name so they line up with table order and
                    // the label arrays. Plain string comparison puts a name ending in 10 before
                    // one ending in 2.
                    missionButtonList.Sort(delegate(RenriVo.GUI.Components.SpecialMissionButton cmp1, RenriVo.GUI.Components.SpecialMissionButton cmp2)
                    {
                        return cmp1.gameObject.name.CompareTo(cmp2.gameObject.name);
                    });

                    string nextAvailableMissionId = Controller.Main.instance.myPlayerDataManager.playerData.specialMissionData.nextAvailableMissionId;

                    List<SpecialMissionInfoTable> _missionTables = MissionTable.instance.GetSpecialMissionInfoTablesByMissionEventId(_specialMissionData.GetSpecialMissionEventId(portalType));

                    if (_missionTables.Count > 0)
                    {
                        // Only the smaller of the two counts is configured. Example: five buttons
                        // and three tables set up buttons 0 to 2; buttons 3 and 4 are not touched
                        // here.
                        for (int i = 0; i < Mathf.Min(missionButtonList.Count, _missionTables.Count); i++)
                        {
                            missionButtonList[i].gameObject.SetActive(true);

                            UIButtonMessage uiButtonMessage = missionButtonList[i].gameObject.GetComponent<UIButtonMessage>();

                            uiButtonMessage.target = missionButtonList[i].gameObject;
                            uiButtonMessage.functionName = "OnClickMissionButton";

                            missionButtonList[i].Init(_missionTables.ElementAt(i).id);

                            missionTitleLabel[i].text = _missionTables.ElementAt(i).missionTitle;
                            recommendedLevelLabel[i].text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.HellPortalWindow_RecommendTHWLv), _missionTables.ElementAt(i).recommendedLevel);

                            string missionId = missionButtonList[i].missionId;

                            if (nextAvailableMissionId == missionId)
                            {
                                _availableMissionButton = missionButtonList[i];
                            }
                        }
                    }
                    // Fallback to the last sorted button; with no buttons at all, the index -1
                    // throws.
                    if (_availableMissionButton == null)
                    {
                        _availableMissionButton = missionButtonList[missionButtonList.Count - 1];
                    }
                    break;

                case PortalType.HADES_ATTACK:
                    GetHadesMissionData();
                    break;
                default:
                    break;
            }
        }

        private void GetHadesMissionData()
        {
            Manager.NetworkManager.instance.RequestHadesMissionStartData(DidGeHadesMissionData);
        }

        /// <summary>
        /// Server reply for the Hades portal. On any error it returns without touching the labels
        /// or the start button.
        /// </summary>
        private void DidGeHadesMissionData(ServerErrorType error, object p_Object)
        {
            if (error != ServerErrorType.SUCCESS)
            {
                return;
            }

            Dictionary<string, object> dicRes = p_Object as Dictionary<string, object>;

            _nextRotateTime = dicRes.GetLong("next_rotate_ts");
            // Mission id later handed to HadesMissionBattleWindow when the battle button is
            // pressed with a key available.
            _missionId = dicRes.GetString("hadesMID");

            hadesMissionStartButton.gameObject.SetActive(true);

            recommendHadesMissionLevel.text = string.Format(string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.HellPortalWindow_HadesStageRequireTWH), Base.ConfigDataTable.instance.hadesMissionRequireTownHallLevel));

            remainingHadesResetTimeLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.HellPortalWindow_HadesStageReset), JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(_nextRotateTime - JWWW.instance.serverTimestamp.GetCurrentServerTimestamp()));

            // The recent-ranking tab is the default view each time Hades data arrives.
            OnClickRecentRankingButton();
        }

        /// <summary>
        /// Fills the given own-ranking object in place and appends the top entries to the given
        /// list; callers clear the list first. A null payload returns before the connected time is
        /// stamped.
        /// </summary>
        private void ParseHadesMissionRanking(GuildUserInfo myRenkingInfo, List<GuildUserInfo> rankingList, Dictionary<string, object> dicRankData)
        {
            if (dicRankData == null)
            {
                return;
            }

            string countryCode = Controller.Main.instance.myPlayerDataManager.playerData.basicData.countryCode;

            if (dicRankData.ContainsKey("my_rank") == true)
            {
                Dictionary<string, object> dicMyRank = dicRankData.GetObject("my_rank") as Dictionary<string, object>;

                // The own row takes name, id, level and country from local player data; only rank
                // and score come from the server.
                myRenkingInfo.nickName = Controller.Main.instance.myPlayerDataManager.playerData.basicData.nickname;
                myRenkingInfo.rank = dicMyRank.GetInt("num");
                myRenkingInfo.trophy = dicMyRank.GetInt("score");
                myRenkingInfo.uid = Controller.Main.instance.myPlayerDataManager.userId;
                myRenkingInfo.level = Controller.Main.instance.myPlayerDataManager.playerData.basicData.level;
                myRenkingInfo.countryCode = countryCode;

                // Guild fields are set only for a positive guild uid; otherwise only the icon name
                // is emptied, and guild name and uid keep their earlier values.
                if (Controller.Main.instance.myPlayerDataManager.playerData.basicData.guildUid > 0L)
                {
                    myRenkingInfo.guildUid = Controller.Main.instance.myPlayerDataManager.playerData.basicData.guildUid;
                    myRenkingInfo.guildIconName = Controller.Main.instance.myPlayerDataManager.playerData.basicData.guildSymbol;
                    myRenkingInfo.guildName = Controller.Main.instance.myPlayerDataManager.playerData.basicData.guildName;
                }
                else
                {
                    myRenkingInfo.guildIconName = string.Empty;
                }
            }
            if (dicRankData.ContainsKey("top") == true)
            {
                List<object> topRankList = dicRankData.GetObject("top") as List<object>;

                for (int i = 0; i < topRankList.Count; i++)
                {
                    Dictionary<string, object> dicRankInfo = topRankList[i] as Dictionary<string, object>;

                    GuildUserInfo hadesMissionRanking = new GuildUserInfo();

                    hadesMissionRanking.nickName = dicRankInfo.GetString("nick");
                    hadesMissionRanking.guildName = dicRankInfo.GetString("guild_name");
                    hadesMissionRanking.guildUid = dicRankInfo.GetLong("guild_uid");
                    hadesMissionRanking.guildIconName = dicRankInfo.GetString("guild_symbol");

                    hadesMissionRanking.rank = dicRankInfo.GetInt("num");
                    hadesMissionRanking.trophy = dicRankInfo.GetInt("score");
                    hadesMissionRanking.uid = dicRankInfo.GetInt("uid");
                    hadesMissionRanking.level = dicRankInfo.GetInt("lv");

                    // Entries without a "cn" key fall back to the local player's country code.
                    if (dicRankInfo.ContainsKey("cn") == true)
                    {
                        hadesMissionRanking.countryCode = dicRankInfo.GetString("cn");
                    }
                    else
                    {
                        hadesMissionRanking.countryCode = countryCode;
                    }
                    
                    rankingList.Add(hadesMissionRanking);
                }
            }

            // Stamps the connected time that both ranking tab handlers check; while it is zero,
            // they refetch even when a cached list exists.
            Controller.Main.instance.myPlayerDataManager.playerData.basicData.SetUserRankingListConnectedTime(JWWW.instance.serverTimestamp.GetCurrentServerTimestamp());
        }

        /// <summary>
        /// Rebuilds the ranking grid. It deletes old rows, fills the own row, and creates only as
        /// many rows as the panel holds. Example: 100 entries and a panel of 8 create 8 rows that
        /// the grid recycles.
        /// </summary>
        private void CreateHadesMissionRankingList(GuildUserInfo myRenkingInfo, List<GuildUserInfo> rankingList)
        {
            Base.RenriVoUtility.DeleteChildObject(uiCircularRankingContents.gameObject, true);

            RenriVo.GUI.Components.UserRankingListComponent myRankComponent = myRankingListComponent.GetComponent<RenriVo.GUI.Components.UserRankingListComponent>();

            myRankComponent.Init(myRenkingInfo, isDailyRanking: false);

            int count = Mathf.Min(rankingList.Count, uiCircularRankingContents.GetMaxObjectCountIndPanel());

            for (int i = 0; i < count; i++)
            {
                GameObject ranking = (GameObject)Instantiate(RankingComponent);
                ranking.transform.parent = uiCircularRankingContents.transform;
                ranking.transform.localPosition = Vector3.zero;
                ranking.transform.localScale = Vector3.one;

                RenriVo.GUI.Components.UserRankingListComponent rankComponent = ranking.GetComponent<RenriVo.GUI.Components.UserRankingListComponent>();

                rankComponent.Init(rankingList[i], isDailyRanking: false);
            }

            // Must be set before ArrangeChildObjects, because the item callback reads entries from
            // this list by index.
            _hadesMissionCurrentRankingList = rankingList;

            uiCircularRankingContents.onItemChangeHandler = OnContentChangeHandler;
            uiCircularRankingContents.ArrangeChildObjects(0);
        }

        /// <summary>
        /// Fills a recycled row for an index; it returns false when the index is past the list's
        /// end or the row is inactive, and true after filling.
        /// </summary>
        private bool OnContentChangeHandler(GameObject obj, int index)
        {
            if (index < _hadesMissionCurrentRankingList.Count && obj.activeSelf == true)
            {
                obj.GetComponent<RenriVo.GUI.Components.UserRankingListComponent>().Init(_hadesMissionCurrentRankingList[index], isDailyRanking: false);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Offers a key purchase only below capacity; at or above capacity it shows the key-full
        /// message instead.
        /// </summary>
        [Beebyte.Obfuscator.SkipRename]
        private void OnClickPurchaseKey()
        {
            purchaseKeyPopupGo.SetActive(false);

            if (_specialMissionData.remainingKeyCount < _bgHellGate.bgProductTable.capacity)
            {
                GUI.Popup.TwoButtonPopup.InitArguments args = new GUI.Popup.TwoButtonPopup.InitArguments
                {
                    titleText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.HellPortalKeyPopup_Title),
                    descText = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.HellPortalKeyPopup_BuyKeyDesc), Manager.EventManager.instance.CalcDiscountedValue(_specialMissionData.nextKeyPrice, eventInfo.rate)),
                    resourceType = GUI.BaseSystem.BasePopup.ResourceType.GEM,
                    firstButtonText = Manager.EventManager.instance.CalcDiscountedValue(_specialMissionData.nextKeyPrice, eventInfo.rate).ToString(),
                    firstButtonClickHandler = PurchaseKey,
                    firstButtonArg = null,
                    secondButtonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.HellPortalKeyPopup_Cancel),
                    secondButtonClickHandler = ClosePopup,
                    secondButtonArg = null,
                    closeButtonClilckHandler = ClosePopup,
                    closeButtonArg = null
                };

                GUI.BaseSystem.PopupManager.instance.Enqueue<GUI.Popup.TwoButtonPopup>(args, RenriVo.GUI.BaseSystem.BasePopup.PopupType.NORMAL);
            }
            else
            {
                NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_HellPortalKeyFull));
            }
        }

        /// <summary>
        /// Checks the discounted price against local gems before asking the server. When short, it
        /// drops the confirm popup and opens the need-gem popup instead.
        /// </summary>
        private void PurchaseKey(object arg)
        {
            if (Manager.EventManager.instance.CalcDiscountedValue(_specialMissionData.nextKeyPrice, eventInfo.rate) <= Controller.Main.instance.myPlayerDataManager.playerData.basicData.gem)
            {
                _specialMissionData.RequestPurchaseKey(ResponsePurchaseKey, eventInfo.eventId);
            }
            else
            {
                GUI.BaseSystem.PopupManager.instance.Dequeue();
                Popup.PopupHelper.instance.NeedGemPopup();
            }
        }

        /// <summary>
        /// On a server error it shows the error and leaves the popup open. On success it records
        /// the gem spend, deducts gems locally, then runs and clears the callback.
        /// </summary>
        private void ResponsePurchaseKey(ServerErrorType error)
        {
            if (error != ServerErrorType.SUCCESS)
            {
                Manager.NetworkManager.instance.ShowSystemMessageServerError(error);
            }
            else
            {
                // Gems are charged from keyPrice with the event rate, while the popup and the
                // PurchaseKey check use nextKeyPrice.
                int gemUsed = Manager.EventManager.instance.CalcDiscountedValue(_specialMissionData.keyPrice, eventInfo.rate);
                Manager.FiveRocksManager.instance.TrackUsedGemInBuyingKey(gemUsed);
                Manager.FiveRocksManager.instance.TrackUseGem(Manager.FiveRocksManager.GEM_USE_TYPE.BUY_HELLGATE_KEY, gemUsed, eventInfo.eventId);
                Controller.Main.instance.myPlayerDataManager.playerData.basicData.UseGem(gemUsed);

                // The callback must run before ClosePopup, which nulls it. For the start handlers
                // this rerun finds a key and opens the battle window.
                if (_purchaseCallback != null)
                {
                    _purchaseCallback();
                }
                ClosePopup(null);
            }
        }

        /// <summary>
        /// Clears the retry action so a later purchase from OnClickPurchaseKey does not rerun an
        /// old handler, then removes the top popup.
        /// </summary>
        private void ClosePopup(object arg)
        {
            _purchaseCallback = null;

            GUI.BaseSystem.PopupManager.instance.Dequeue();
        }

        [Beebyte.Obfuscator.SkipRename]
        private void OnClickFirstPortal()
        {
            InitSpecialMissionSubcategoryFrame(PortalType.HEROEXP);

            portalTitleLabel.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.HellPortalWindow_HeroExpPortalName);
        }

        /// <summary>
        /// The Hades portal needs hell gate level 2; the message is formatted with that required
        /// level.
        /// </summary>
        [Beebyte.Obfuscator.SkipRename]
        private void OnClickSecondPortal()
        {
            if (_bgHellGate.bgProductTable.level >= 2)
            {
                InitSpecialMissionSubcategoryFrame(PortalType.HADES_ATTACK);
            }
            else
            {
                NguiController.instance.SystemMessage(string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_HadesPortalNotOpen), 2), 5.0f);
            }
        }

        [Beebyte.Obfuscator.SkipRename]
        private void OnClickThirdPortal()
        {
            InitSpecialMissionSubcategoryFrame(PortalType.NONE);
        }

        /// <summary>
        /// Moves the selection ring from the previous button to the new one. Clicking the same
        /// button twice deselects it and then selects it again, so it ends selected.
        /// </summary>
        [Beebyte.Obfuscator.SkipRename]
        public void OnClickMissionButton(RenriVo.GUI.Components.SpecialMissionButton missionButton)
        {
            _oldMissionButton = curMissionButton;

            curMissionButton = missionButton;

            if (_oldMissionButton != null)
            {
                _oldMissionButton.SetSelected(false);
            }

            if (curMissionButton != null)
            {
                curMissionButton.SetSelected(true);
                missionStartButtonGo.SetActive(true);
            }
        }

        /// <summary>
        /// Tries to start the selected hero-experience mission. It checks a selection exists, then
        /// the lock, then the mission type, then the key count, and stops at the first failure with
        /// a message.
        /// </summary>
        [Beebyte.Obfuscator.SkipRename]
        private void OnClickActivateMissionButton()
        {
            if (_isStartMissionButtonPressed == true)
                return;

            _isStartMissionButtonPressed = true;

            if (curMissionButton == null)
            {
                NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SpecialMissionWindow_CannotPlayMissionNoSelect));

                _isStartMissionButtonPressed = false;

                return;
            }

            if (curMissionButton.locked == true)
            {
                NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SpecialMissionWindow_CannotPlayMissionLocked));

                _isStartMissionButtonPressed = false;

                return;
            }

            if (IsPreparedForMission(curMissionButton.missionId) == false)
            {
                NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.MissionWindow_CannotPlayMission));

                _isStartMissionButtonPressed = false;

                return;
            }

            // With a key, it pushes the battle window with the mission id. Without one, it sets
            // itself as the retry action and offers a key purchase.
            if (_specialMissionData.remainingKeyCount > 0)
            {
                RenriVo.GUI.BaseSystem.WindowManager.instance.PushWindow<HellPortalBattleWindow>(curMissionButton.missionId);

                _isStartMissionButtonPressed = false;
            }
            else
            {
                _purchaseCallback = OnClickActivateMissionButton;

                GUI.Popup.TwoButtonPopup.InitArguments args = new GUI.Popup.TwoButtonPopup.InitArguments
                {
                    titleText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.HellPortalKeyPopup_BuyKey),
                    descText = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.HellPortalKeyPopup_NoKeyDesc), Manager.EventManager.instance.CalcDiscountedValue(_specialMissionData.nextKeyPrice, eventInfo.rate)),
                    resourceType = GUI.BaseSystem.BasePopup.ResourceType.GEM,
                    firstButtonText = Manager.EventManager.instance.CalcDiscountedValue(_specialMissionData.nextKeyPrice, eventInfo.rate).ToString(),
                    firstButtonClickHandler = PurchaseKey,
                    firstButtonArg = null,
                    secondButtonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.HellPortalKeyPopup_Cancel),
                    secondButtonClickHandler = ClosePopup,
                    secondButtonArg = null,
                    closeButtonClilckHandler = ClosePopup,
                    closeButtonArg = null
                };

                GUI.BaseSystem.PopupManager.instance.Enqueue<GUI.Popup.TwoButtonPopup>(args, RenriVo.GUI.BaseSystem.BasePopup.PopupType.NORMAL);

                _isStartMissionButtonPressed = false;
            }
        }

        private void OnHeroPrepareCancel(object arg)
        {
            _isStartMissionButtonPressed = false;
        }

        /// <summary>
        /// True only when the mission id is in the special mission tables and its type is
        /// SPECIAL_DEFENSE; unknown ids give false.
        /// </summary>
        private bool IsPreparedForMission(string missionId)
        {
            SpecialMissionInfoTable missionTable = null;

            if(MissionTable.instance.specialMissionInfoTables.ContainsKey(missionId))
            {
                missionTable = MissionTable.instance.specialMissionInfoTables[missionId];
            }
            else
            {
                return false;
            }

            if (missionTable.missionType == MissionType.SPECIAL_DEFENSE)
            {
                return true;
            }

            return false;
        }
        [Beebyte.Obfuscator.SkipRename]
        private void OnClickCloseButton()
        {
            RenriVo.GUI.BaseSystem.WindowManager.instance.PopWindow();
        }

        /// <summary>
        /// Going back reruns Init with the stored arguments, which restores the category frame and
        /// the close button's close handler.
        /// </summary>
        [Beebyte.Obfuscator.SkipRename] 
        private void OnClickBackButton()
        {
            Init(_initArguments);
        }

        /// <summary>
        /// Disables the pressed tab's button and enables the other. It draws from cache unless the
        /// cached list is empty or the connected time is zero.
        /// </summary>
        [Beebyte.Obfuscator.SkipRename]
        private void OnClickLastRankingButton()
        {
            recentRankingButton.isEnabled = true;
            lastRankingButton.isEnabled = false;

            if (_hadesMissionLastRankingList.Count == 0 || Controller.Main.instance.myPlayerDataManager.playerData.basicData.userRankingConnectedTime == 0)
            {
                Manager.NetworkManager.instance.RequestHadesMissionLastRanking(callbackHadesMissionLastRankingList);
            }
            else
            {
                CreateHadesMissionRankingList(_myLastRankingInfo, _hadesMissionLastRankingList);
            }
        }

        /// <summary>
        /// Clears the cache before parsing so a refetch does not append to old rows; a payload that
        /// is not a dictionary leaves an empty list.
        /// </summary>
        private void callbackHadesMissionLastRankingList(ServerErrorType errorType, object p_object)
        {
            _hadesMissionLastRankingList.Clear();
            ParseHadesMissionRanking(_myLastRankingInfo, _hadesMissionLastRankingList, p_object as Dictionary<string, object>);

            CreateHadesMissionRankingList(_myLastRankingInfo, _hadesMissionLastRankingList);
        }

        [Beebyte.Obfuscator.SkipRename]
        private void OnClickRecentRankingButton()
        {
            recentRankingButton.isEnabled = false;
            lastRankingButton.isEnabled = true;

            if (_hadesMissionRecentRankingList.Count == 0 || Controller.Main.instance.myPlayerDataManager.playerData.basicData.userRankingConnectedTime == 0)
            {
                Manager.NetworkManager.instance.RequestHadesMissionRecentRanking(callbackHadesMissionRecentRankingList);
            }
            else
            {
                CreateHadesMissionRankingList(_myRecentRankingInfo, _hadesMissionRecentRankingList);
            }
        }

        private void callbackHadesMissionRecentRankingList(ServerErrorType errorType, object p_object)
        {
            _hadesMissionRecentRankingList.Clear();
            ParseHadesMissionRanking(_myRecentRankingInfo, _hadesMissionRecentRankingList, p_object as Dictionary<string, object>);

            CreateHadesMissionRankingList(_myRecentRankingInfo, _hadesMissionRecentRankingList);
        }

        /// <summary>
        /// Toggles the help panel, activating its object before sending the on or off animator
        /// trigger.
        /// </summary>
        [Beebyte.Obfuscator.SkipRename]
        private void OnClickHadesHelpButton()
        {
            _isHadesMissionOn = !_isHadesMissionOn;

            if (hadesMissionGo.activeSelf == false)
            {
                hadesMissionGo.SetActive(true);
            }

            Animator animator = hadesMissionGo.GetComponent<Animator>();

            if (animator != null)
            {
                if (_isHadesMissionOn == true)
                {
                    animator.SetTrigger("on");
                }
                else
                {
                    animator.SetTrigger("off");
                }
            }
        }

        /// <summary>
        /// Jumps the animator to the end of the "off" state, at normalized time 1, and applies one
        /// update, so the panel shows closed at once rather than animating. It also resets the
        /// toggle so the next help click sends "on".
        /// </summary>
        private void DeactivateHadesHelpWindow()
        {
            Animator animator = hadesMissionGo.GetComponent<Animator>();

            if (animator != null)
            {
                hadesMissionGo.SetActive(true);
                animator.Play("off", 0, 1.0f);
                animator.Update(Time.deltaTime);
                _isHadesMissionOn = false;
            }
        }

        /// <summary>
        /// With zero keys it offers a purchase and sets itself as the retry action. Otherwise it
        /// opens the Hades battle window with the mission id from the last server reply.
        /// </summary>
        [Beebyte.Obfuscator.SkipRename]
        private void OnClickHadesBattleWindowButton()
        {
            if (_specialMissionData.remainingKeyCount == 0)
            {
                _purchaseCallback = OnClickHadesBattleWindowButton;

                GUI.Popup.TwoButtonPopup.InitArguments args = new GUI.Popup.TwoButtonPopup.InitArguments
                {
                    titleText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.HellPortalKeyPopup_BuyKey),
                    descText = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.HellPortalKeyPopup_NoKeyDesc), Manager.EventManager.instance.CalcDiscountedValue(_specialMissionData.nextKeyPrice, eventInfo.rate)),
                    resourceType = GUI.BaseSystem.BasePopup.ResourceType.GEM,
                    firstButtonText = Manager.EventManager.instance.CalcDiscountedValue(_specialMissionData.nextKeyPrice, eventInfo.rate).ToString(),
                    firstButtonClickHandler = PurchaseKey,
                    firstButtonArg = null,
                    secondButtonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.HellPortalKeyPopup_Cancel),
                    secondButtonClickHandler = ClosePopup,
                    secondButtonArg = null,
                    closeButtonClilckHandler = ClosePopup,
                    closeButtonArg = null
                };

                GUI.BaseSystem.PopupManager.instance.Enqueue<GUI.Popup.TwoButtonPopup>(args, RenriVo.GUI.BaseSystem.BasePopup.PopupType.NORMAL);
            }
            else
            {
                RenriVo.GUI.BaseSystem.WindowManager.instance.PushWindow<HadesMissionBattleWindow>(_missionId);
            }
        }
    }
}
