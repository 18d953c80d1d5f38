/*
 * Shows the results of a multi-search for enemy users and lets the player open one user's details,
 * pay gold to search again, pay gems for the Eye of Hermes request, or leave. Init takes the
 * result list and calls RefreshData, which fills the cost labels, the five result slots and the
 * fever and VIP decorations. The network callbacks feed new lists back through Init or
 * RefreshData. Two click flags block duplicate requests while a request or popup is pending and
 * are cleared again in each callback. Island objects are switched to play intro or change
 * animations, and Update in attack mode shows a reload popup once after a long idle time.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

// GUI
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Popup;

// Assistant
using RenriVo.AssistantSystem.J;

// Logic Controller
using RenriVo.Manager;

// Controller
using RenriVo.Controller;
using RenriVo.GUI.Components;
using Player;

namespace RenriVo.GUI.Windows {
    public class MultiSearchResultWindow : BaseWindow {
        /// <summary>
        /// Init only proceeds for this type; any other argument gets base initialization only.
        /// isRefresh defaults to true, so callers get the intro island state unless they clear it.
        /// </summary>
        public class InitArguments {
            public List<MultiSearchUserInfo> userInfoList;
            public bool isRefresh = true;
        }

        public GameObject EnemyUserInfoListGo;
        public GameObject EnemyuserDetailedInfoGo;
        public MultiSearchDetailedUserInfo detailedUserInfo;
        public GameObject EyeOfHermesButtonGo;
        public UILabel MultiSearchCostLabel;
        public UILabel EyeOfHermesCostLabel;
        public List<EnemyUserInfoComponent> EnemyUserInfoComponentList;
        public GameObject feverEffectGo;
        public UISprite imageAttack;
        public GameObject vipGo;
        public GameObject UIGo;
        public GameObject isLandList1;
        public GameObject isLandList2;
        public GameObject isLandList3;
        public Animation ani;
        public Transform[] DetailedInfoTransList;
        /// <summary>
        /// Set once the idle reload popup has been shown, so Update syncs and shows the popup a
        /// single time; no code here sets it back to false.
        /// </summary>
        protected bool _showReloadingPopup = false;
        /// <summary>
        /// Holds the current results; Init and the Eye of Hermes callback replace it.
        /// </summary>
        private List<MultiSearchUserInfo> _searchResultUserDataList = new List<MultiSearchUserInfo>();
        /// <summary>
        /// Set when a search starts, and cleared when gold runs short or the search callback runs,
        /// so repeated clicks send only one request.
        /// </summary>
        bool isClickedMultiSearch = false;
        /// <summary>
        /// Set when the confirm popup is queued, and cleared on cancel, on close or in the server
        /// callback.
        /// </summary>
        bool isClickedEyeOfHermes = false;

        Player.PlayerData _myPlayerData;

        public bool showReloadingPopup {
            get {
                return _showReloadingPopup;
            }
        }

        /// <summary>
        /// base.Init runs first, and the back button is restricted before the null-list check, so
        /// the restriction applies even when no list is given.
        /// </summary>
        public override void Init(object windowInitArg) {
            base.Init(windowInitArg);

            if (!(windowInitArg is InitArguments)) {
                return;
            }
            restrictBackButton = true;
            Main.instance.backButtonAction = null;

            InitArguments param = windowInitArg as InitArguments;
            _searchResultUserDataList = param.userInfoList;

            bool isRefresh = param.isRefresh;

            if (_searchResultUserDataList == null) {
                return;
            }

            RefreshData();
            // Runs after RefreshData so every detail panel starts hidden, whatever state it was
            // left in.
            ResetDetailedInfoScale();

            // The intro state shows only island 3 and hides the UI; EndAnimationMultiSearchStart
            // later shows island 1 and the UI again.
            if (isRefresh) {
                isLandList1.SetActive(false);
                isLandList2.SetActive(false);
                isLandList3.SetActive(true);
                UIGo.SetActive(false);
            }
        }

        /// <summary>
        /// Scaling to zero hides each detail transform without deactivating it; the array must have
        /// no null entries.
        /// </summary>
        void ResetDetailedInfoScale() {
            for (int i = 0; i < DetailedInfoTransList.Length; i++) {
                DetailedInfoTransList[i].localScale = Vector3.zero;
            }
        }

        void RefreshData() {
            _myPlayerData = Main.instance.myPlayerDataManager.playerData;

            // The track starts only when music is on and not already playing, so repeated
            // refreshes don't restart it.
            if (Base.Settings.instance.music && !AudioController.IsPlaying("BattleLobby")) {
                AudioController.PlayMusic("BattleLobby", Base.Settings.instance.musicVolume);
            }

            EnemyUserInfoListGo.SetActive(true);

            // isCDAll stays true unless some entry has status 0; for example statuses [1,2] give
            // true and hide the button, while [1,0] give false. An empty list also gives true.
            bool isCDAll = true;
            for (int i = 0; i < _searchResultUserDataList.Count; i++) {
                if (_searchResultUserDataList[i].status == 0) {
                    isCDAll = false;
                    break;
                }
            }

            if (Main.instance.myPlayerDataManager.multiSearchInsight_applied || isCDAll) {
                EyeOfHermesButtonGo.SetActive(false);
            } else {
                EyeOfHermesButtonGo.SetActive(true);
            }

            // A cost above the gem count gets a red NGUI color tag; for example cost 50 with 30
            // gems shows "[FF0000]50".
            int insightCost = Base.ConfigDataTable.instance.multiSearchEyeOfHermesCost;
            string strInsightCost = insightCost.ToString();
            if (insightCost > _myPlayerData.basicData.gem) {
                strInsightCost = "[FF0000]" + strInsightCost;
            }

            EyeOfHermesCostLabel.text = strInsightCost;
            MultiSearchCostLabel.text = _myPlayerData.researchData.GetStrMultiSearchCost();

            // All five slots are initialized every time; slots past the list's end get a
            // placeholder with status -1. EnemyUserInfoComponentList needs at least five entries,
            // and results past the fifth are not shown.
            for (int i = 0; i < 5; i++) {
                if (i < _searchResultUserDataList.Count) {
                    EnemyUserInfoComponentList[i].Init(this, _searchResultUserDataList[i], i);
                } else {
                    MultiSearchUserInfo emptyData = new MultiSearchUserInfo();
                    emptyData.status = -1;
                    EnemyUserInfoComponentList[i].Init(this, emptyData, i);
                }
            }

            // The fever look shows when either fever mode is on or a battle fever coupon is
            // applied.
            if (_myPlayerData.basicData.feverMode || _myPlayerData.boostingData.CheckBoostingCouponAppliedByType(Player.Boosting.BoostingCouponType.BATTLE_FEVER)) {
                feverEffectGo.SetActive(true);
                imageAttack.spriteName = "HudIcon_Big_AttackFever";
            } else {
                feverEffectGo.SetActive(false);
                imageAttack.spriteName = "HudIcon_Big_MultiSearch";
            }

            // Only VIP grade 3 shows this object.
            if (_myPlayerData.vipData.grade == 3) {
                vipGo.SetActive(true);
            } else {
                vipGo.SetActive(false);
            }

            // Clearing both flags here lets the buttons work again after any refresh.
            isClickedMultiSearch = false;
            isClickedEyeOfHermes = false;
        }

        public override void Close() {
            base.Close();
        }

        #region Action Handlers

        /// <summary>
        /// Swaps the list for the detail view; ShowMultiSearchResult brings the list back.
        /// </summary>
        public void ShowDetailedUserInfo(MultiSearchUserInfo userInfo) {
            EnemyUserInfoListGo.SetActive(false);
            EnemyuserDetailedInfoGo.SetActive(true);

            detailedUserInfo.Init(this, userInfo);
        }

        [Beebyte.Obfuscator.SkipRenameAttribute]
        void OnClickCloseButton() {
            // In build mode the window is popped and peace music resumes; in any other mode the
            // attack controller's Exit handles leaving.
            if (Main.instance.gameMode == Main.GameModeType.BUILD) {
                WindowManager.instance.PopWindow();
                if (Base.Settings.instance.music && !AudioController.IsPlaying("PeaceMusic")) {
                    AudioController.PlayMusic("PeaceMusic", Base.Settings.instance.musicVolume);
                }
            } else {
                Main.instance.attackController.Exit();
            }
        }

        public void StartAttackMultiSearch() {
            // Revenge is cleared before scouting, and the mode decides which controller starts it.
            Main.instance.myPlayerDataManager.revengeAttack = false;
            if (Main.instance.gameMode == Main.GameModeType.ATTACK) {
                Main.instance.attackController.OnClickMultiSearchScout();
            } else {
                Main.instance.buildController.OnClickMultiSearchScout();
            }
        }

        public void ShowMultiSearchResult() {
            ResetDetailedInfoScale();
            EnemyUserInfoListGo.SetActive(true);
        }

        #endregion

        [Beebyte.Obfuscator.SkipRenameAttribute]
        void OnClickMultiSearchButton() {
            if (isClickedMultiSearch) {
                return;
            }
            isClickedMultiSearch = true;

            int requireGold = _myPlayerData.researchData.GetMultiSearchCost();
            // A successful SpendGold sends the request, with the enemy uid forced from settings or
            // -1 when it is not forced.
            if (_myPlayerData.bgData.SpendGold(requireGold)) {
                if (Base.Settings.instance.isForceEnemyUid) {
                    NetworkManager.instance.RequestMultiSearch(DidOnClickMultiSearchButton, needProgressDialog: true, uid: Base.Settings.instance.enemyUid);
                } else {
                    NetworkManager.instance.RequestMultiSearch(DidOnClickMultiSearchButton, needProgressDialog: true, uid: -1);
                }

                // Analytics only; any exception is swallowed so tracking cannot disturb the search
                // already requested. Each level stays 0 when no table exists for that research
                // type.
                try {
                    int findCountLevel = 0;
                    int userGoldLevel = 0;
                    int userNectarLevel = 0;

                    Player.Bg.BgMultiSearchTable findCountResearch = Main.instance.myPlayerDataManager.playerData.researchData.GetCurrentLevelMultiSearchTable(MultiSearchResearchType.FINDCOUNT);
                    if (findCountResearch != null) {
                        findCountLevel = findCountResearch.level;
                    }

                    Player.Bg.BgMultiSearchTable userGoldResearch = Main.instance.myPlayerDataManager.playerData.researchData.GetCurrentLevelMultiSearchTable(MultiSearchResearchType.USERGOLD);
                    if (userGoldResearch != null) {
                        userGoldLevel = userGoldResearch.level;
                    }

                    Player.Bg.BgMultiSearchTable userNectarResearch = Main.instance.myPlayerDataManager.playerData.researchData.GetCurrentLevelMultiSearchTable(MultiSearchResearchType.USERNECTAR);
                    if (userNectarResearch != null) {
                        userNectarLevel = userNectarResearch.level;
                    }

                    FiveRocksManager.instance.TrackMultiSearchAgain(
                        Main.instance.myPlayerDataManager.multiSearchInsight_applied,
                        Main.instance.myPlayerDataManager.playerData.basicData.trophy,
                        findCountLevel,
                        userGoldLevel,
                        userNectarLevel
                        );
                } catch(Exception) {
                }
            } else {
                // The shortage is the cost minus total gold; for example a cost of 1000 with 700
                // gold asks for 300. The callback retries this method.
                PopupHelper.instance.NeedResourcePopup(
                     requireGold - _myPlayerData.bgData.totalGold,
                     NguiController.CostType.GOLD,
                     () => {
                         OnClickMultiSearchButton();
                     }
                 );

                // Cleared so the retry from the popup is not blocked by the guard.
                isClickedMultiSearch = false;
            }
        }

        void DidOnClickMultiSearchButton(ServerErrorType errorType, object p_object) {
            // Cleared before the error check so a failed request also frees the button.
            isClickedMultiSearch = false;
            if (errorType != ServerErrorType.None) {
                PopupHelper.instance.ShowReloadPopUp();
                return;
            }

            List<MultiSearchUserInfo> userInfoList = p_object as List<MultiSearchUserInfo>;

            InitArguments arg = new InitArguments();
            arg.userInfoList = userInfoList;
            arg.isRefresh = true;
            // Init sets the intro islands, and the lines after it switch to island 2 for the
            // change animation.
            Init(arg);
            NguiController.instance.HideProgressDialog();
            isLandList1.SetActive(false);
            isLandList2.SetActive(true);
            isLandList3.SetActive(false);
            UIGo.SetActive(false);
        }

        /// <summary>
        /// Restores island 1 and the UI after the change animation, hiding island 2.
        /// </summary>
        public void EndAnimationMultiSearchChange() {
            isLandList1.SetActive(true);
            isLandList2.SetActive(false);
            UIGo.SetActive(true);
        }

        /// <summary>
        /// Restores island 1 and the UI after the intro animation, hiding island 3.
        /// </summary>
        public void EndAnimationMultiSearchStart() {
            isLandList1.SetActive(true);
            isLandList3.SetActive(false);
            UIGo.SetActive(true);
        }

        [Beebyte.Obfuscator.SkipRenameAttribute]
        void OnClickEyeOfHermesButton() {
            // The gem check comes before the guard flag, so a short balance shows a five second
            // message without locking the button.
            if (_myPlayerData.basicData.gem < Base.ConfigDataTable.instance.multiSearchEyeOfHermesCost) {
                NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Popup_NeedGem), 5f);
                return;
            }

            if (isClickedEyeOfHermes) {
                return;
            }
            isClickedEyeOfHermes = true;

            string costString = Base.ConfigDataTable.instance.multiSearchEyeOfHermesCost.ToString();

            TwoButtonPopup.InitArguments popupInitArgs = new TwoButtonPopup.InitArguments();
            popupInitArgs.titleText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.BattleWindow_MultiAttack_EyeOfHermes);
            popupInitArgs.descText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.BattleWindow_MultiAttack_EyeOfHermesCheck);
            popupInitArgs.resourceType = BasePopup.ResourceType.GEM;
            popupInitArgs.firstButtonText = costString;
            // Confirm sends the request; the cancel button and the close button both go to
            // CancelEyeOfHeremesButton, which clears the flag.
            popupInitArgs.firstButtonClickHandler = ConfirmEyeOfHermesButton;
            popupInitArgs.firstButtonArg = null;
            popupInitArgs.secondButtonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Popup_Cancel);
            popupInitArgs.secondButtonClickHandler = CancelEyeOfHeremesButton;
            popupInitArgs.secondButtonArg = null;
            popupInitArgs.closeButtonClilckHandler = CancelEyeOfHeremesButton;
            PopupManager.instance.Enqueue<TwoButtonPopup>(popupInitArgs);
        }

        /// <summary>
        /// The flag stays set until DidOnClickEyeOfHermesButton runs.
        /// </summary>
        void ConfirmEyeOfHermesButton(object arg) {
            PopupManager.instance.Dequeue();
            NetworkManager.instance.RequestMultiSearchUseInsight(DidOnClickEyeOfHermesButton);
        }

        void CancelEyeOfHeremesButton(object arg) {
            PopupManager.instance.Dequeue();
            isClickedEyeOfHermes = false;
        }

        void DidOnClickEyeOfHermesButton(ServerErrorType errorType, object p_object) {
            isClickedEyeOfHermes = false;
            if (errorType != ServerErrorType.None) {
                PopupHelper.instance.ShowReloadPopUp();
                return;
            }

            // Gems are deducted locally only after the server reports success.
            _myPlayerData.basicData.UseGem(Base.ConfigDataTable.instance.multiSearchEyeOfHermesCost);
            _searchResultUserDataList = p_object as List<MultiSearchUserInfo>;
            RefreshData();
            // This runs after RefreshData and decides the button from the insight flag alone,
            // overriding RefreshData's all-on-cooldown rule.
            if (Main.instance.myPlayerDataManager.multiSearchInsight_applied) {
                EyeOfHermesButtonGo.SetActive(false);
            } else {
                EyeOfHermesButtonGo.SetActive(true);
            }

            NguiController.instance.HideProgressDialog();
        }

        /// <summary>
        /// The name must match a clip in ani; it plays at 1.5 times normal speed.
        /// </summary>
        public void OnClickIsland(string name) {
            ani[name].speed = 1.5f;
            ani.Play(name);
        }

        protected override void Update() {

            // Only attack mode checks for idleness, and nothing is checked once the reload popup
            // has been shown.
            if (Main.instance.gameMode == Main.GameModeType.ATTACK) {
                if (_showReloadingPopup) return;

                // Idle means a recorded input time (nonzero), a finished tutorial, and more than
                // reloadTimeWhenNoInput elapsed since the last input by server time.
                if (JGUI.instance.lastInputedTime != 0 &&
                    Main.instance.myPlayerDataManager.isTutorialComplete &&
                JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() - JGUI.instance.lastInputedTime > Base.ConfigDataTable.instance.reloadTimeWhenNoInput) {
                    // 세션 갱신 안내
                    NetworkManager.instance.SyncActionLogData(null, true, false, true);

                    // The popup's only button reloads the game.
                    PopupManager.instance.ShowMessageOK(
                        LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SessionPopup_Title),
                        LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SessionPopup_Desc),
                        // 확인
                        (arg) => {
                            Main.instance.Reload();
                        }, BasePopup.PopupType.SYSTEM, false, true);

                    // Returns the screen timeout to the system setting while the popup waits.
                    Screen.sleepTimeout = SleepTimeout.SystemSetting;

                    // Set after the popup is queued so later frames skip the whole check.
                    _showReloadingPopup = true;

                    AdMobManager.instance.RequestBanner(AdMobManager.BannerType.WHERE_ARE_YOU);
                }
            }
        }
    }
}
