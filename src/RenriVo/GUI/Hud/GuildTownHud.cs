/*
 * Drives the heads-up display shown while the player is in a guild town or fort. It decides which
 * buttons and counters are visible from the player's guild data and master flag. It turns button
 * clicks into windows, popups, server requests or a mode exit through the guild controller. InitUI
 * sets the edit button, clears the click gate and the return latch, then calls InitHudUI, which
 * toggles the guild widgets, the shop button and the town-switch buttons. Moving between the town
 * and forts is a three-step chain: MoveToGuildTownByType queues a confirmation popup,
 * ProceedMoveToTownByType records the target mode and asks the server for that town, and
 * ResponseGuildTownRead exits into that mode with the returned data.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using RenriVo.AssistantSystem.J;
using RenriVo.Controller;
using static RenriVo.Controller.Main;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Popup;
using RenriVo.GUI.Windows;
using RenriVo.Manager;
using Player;
using Player.Guild;

namespace RenriVo.GUI.Hud {
    public class GuildTownHud : Hud {
        [SerializeField] public GameObject         shopButtonGo            = null;
        [SerializeField] public GameObject         editButtonGo            = null;
        [SerializeField] public GameObject         shopNewCountGo          = null;
        [SerializeField] public GameObject         guildJoinButtonGo       = null;
        [SerializeField] public UISprite            shopActiveImage         = null;
        [SerializeField] public UISprite            shopDeactiveImage       = null;
        [SerializeField] public GameObject         shopLockImageGo         = null;
        [SerializeField] public GameObject         guildButtonGo           = null;
        [SerializeField] public GameObject         guildTrophyGo           = null;
        [SerializeField] public GameObject         guildWarMapButtonGo     = null;
        [SerializeField] public GameObject         builderGo               = null;
        [SerializeField] public GameObject         starGo                  = null;
        [SerializeField] public GameObject         gemGo                   = null;
        [SerializeField] public GameObject         townButtonGroup         = null;
        [SerializeField] public UIImageButton       guildTownButton         = null;
        [SerializeField] public UIImageButton       guildFortAButton        = null;
        [SerializeField] public UIImageButton       guildFortBButton        = null;
        [SerializeField] public UIImageButton       guildFortCButton        = null;

        /// <summary>
        /// Latches after the first accepted return click, so repeated taps cannot call Exit twice;
        /// InitUI clears it each time the HUD is initialized.
        /// </summary>
        private bool                                _isReturnButtonPressed  = false;
        /// <summary>
        /// Holds the mode chosen in ProceedMoveToTownByType until ResponseGuildTownRead runs,
        /// because the server callback receives only the error and the data, not the town type.
        /// </summary>
        private GameModeType                        _gameModeToExit         = GameModeType.GUILD;
        [SerializeField] public GameObject         everyPlayHud            = null;

        /// <summary>
        /// Gate checked by the return, shop, guild, leaderboard and war map handlers. The join,
        /// edit and town-switch handlers do not check it.
        /// </summary>
        public bool                                interactionEnabled      { get; set; }

        /// <summary>
        /// Lets OnEnable skip the first activation: Unity calls OnEnable before Start, so without
        /// this flag the first showing would run InitUI twice. Later re-enables refresh the UI
        /// through OnEnable alone.
        /// </summary>
        private bool                                _isStarted              = false;

        void OnEnable() {

            if (_isStarted) {
                InitUI();
            }
        }

        void Start() {
            InitUI();
            
            _isStarted = true;
        }

        private void InitUI() {

            //如果是商会长
            if (Main.instance.myPlayerDataManager.playerData.basicData.isMaster && Main.instance.gameMode != GameModeType.GUILD) {
                // The edit button appears only for a master who is not already in GUILD mode.
                editButtonGo.SetActive(true);

                // During WAR1, WAR2 or SCORING, the master of a guild on OFFENSE loses the edit
                // button again; in any other war state, or with any other guild status, it stays
                // shown.
                if (Main.instance.guildDataManager.guildWarStatus == GuildWarStatus.WAR1 || Main.instance.guildDataManager.guildWarStatus == GuildWarStatus.WAR2 || Main.instance.guildDataManager.guildWarStatus == GuildWarStatus.SCORING) {
                        if (Main.instance.guildDataManager.guildWarGuildStatus == GuildWarGuildStatus.OFFENSE) {
                            editButtonGo.SetActive(false);
                        }
                }
            }
            else {
                // Non-masters, and masters already in GUILD mode, never see the edit button.
                editButtonGo.SetActive(false);
            }

            // Reset on every initialization, so the gated handlers ignore clicks until something
            // sets this back to true.
            interactionEnabled = false;

            InitHudUI();

            // Clearing the latch lets a re-shown HUD exit again.
            _isReturnButtonPressed = false;

            if (everyPlayHud !=  null && EveryPlayManager.instance.IsRecordingModeEnabled())
                everyPlayHud.SetActive(true);
        }

        private void InitHudUI() {
            // Every guild widget below keys off this flag; when it is false, the HUD is showing a
            // town that is not the player's own.
            bool isMyGuild  = Main.instance.guildDataManager.myGuildData.isMyGuild;

            builderGo.SetActive(isMyGuild);
            guildTrophyGo.SetActive(isMyGuild);
            starGo.SetActive(isMyGuild);
            gemGo.SetActive(isMyGuild);
            guildButtonGo.SetActive(isMyGuild);
            // The join button shows only when visiting another guild's town while the player has
            // no guild, meaning a guildUid of zero or less.
            guildJoinButtonGo.SetActive( !isMyGuild && Main.instance.myPlayerDataManager.playerData.basicData.guildUid <= 0);

            shopNewCountGo.SetActive(false);

            //상점 조작
            if (isMyGuild && Main.instance.myPlayerDataManager.playerData.basicData.isMaster) {
                // For the master of the shown guild, the shop is always drawn in its locked form:
                // the inactive image and the lock icon are on, and the active image is off.
                shopActiveImage.gameObject.SetActive(false);
                shopDeactiveImage.gameObject.SetActive(true);
                shopLockImageGo.SetActive(true);
                shopButtonGo.SetActive(true);
            }
            else {
                // Everyone else gets no shop button at all.
                shopButtonGo.SetActive(false);
            }

            //타운버튼 조작
            if(townButtonGroup != null) {
                // The town-switch row exists only on the player's own guild. The button for the
                // town currently loaded is disabled, so the player cannot pick the place they are
                // already in.
                if(Main.instance.guildDataManager.myGuildData.isMyGuild) {
                    townButtonGroup.SetActive(true);

                    GuildTownType townType = Main.instance.guildController.townType;
                    // Maps each town type to its button; the map is built fresh on every call.
                    Dictionary<GuildTownType, UIImageButton> buttonList = new Dictionary<GuildTownType, UIImageButton>();
                    buttonList.Add(GuildTownType.TOWN,      guildTownButton);
                    buttonList.Add(GuildTownType.FORT_A,    guildFortAButton);
                    buttonList.Add(GuildTownType.FORT_B,    guildFortBButton);
                    buttonList.Add(GuildTownType.FORT_C,    guildFortCButton);

                    // Enabling all buttons first restores one that an earlier call disabled, once
                    // the current town has changed.
                    foreach (KeyValuePair<GuildTownType, UIImageButton> button in buttonList) {
                        if(button.Value != null) {
                            button.Value.isEnabled = true;
                        }
                    }

                    // Disables only the button matching townType. For a type with no entry, such
                    // as NONE, every button stays enabled. Example: townType FORT_B disables
                    // guildFortBButton and leaves the other three clickable.
                    foreach (GuildTownType type in Enum.GetValues(typeof(GuildTownType))) {
                        if(buttonList.ContainsKey(type) && townType == type) {
                            UIImageButton button = buttonList.GetObject(type) as UIImageButton;
                            if (button != null) {
                                button.isEnabled = false;
                                break;
                            }
                        }
                    }
                }
                else {
                    townButtonGroup.SetActive(false);
                }
            }
        }

        [Beebyte.Obfuscator.SkipRename]
        private void OnClickReturnButton() {
            if (!interactionEnabled) {
                return;
            }

            if (_isReturnButtonPressed) {
                return;
            }
            
            // Set before calling Exit, so a second tap during the exit returns at the check above.
            _isReturnButtonPressed = true;
            // Leaves the guild town for BUILD mode with no extra data.
            Main.instance.guildController.Exit(GameModeType.BUILD, null);
            
        }

        [Beebyte.Obfuscator.SkipRename]
        private void OnClickShopButton() {
            if (!interactionEnabled) {
                return;
            }
            // The shop is never opened from here; every accepted click only shows the locked-shop
            // message for five seconds.
            NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_GuildShopLock), 5.0f);
            return;
        }

        [Beebyte.Obfuscator.SkipRename]
        private void OnClickGuildButton() {
            if (!interactionEnabled) {
                return;
            }
            //건물 이동 시점 땜에 추가했습니다.
            Main.instance.currentController.QuitSelectMoveMode(); //건물 잡고 있을때 이동하는 문제 수정.(GuildGuestWindow)
           
            // In the player's own guild this opens the member window without marking it new or
            // forcing the first tab; in any other guild it opens the guest window.
            if (Main.instance.guildDataManager.myGuildData.isMyGuild) {
                GuildJoinUserWindow.InitArguments initArguments = new GuildJoinUserWindow.InitArguments();
                initArguments.isNew         = false;
                initArguments.setFirstTab   = false;
                WindowManager.instance.PushWindow<GuildJoinUserWindow>(initArguments, true);
            }
            else {
                WindowManager.instance.PushWindow<GuildGuestWindow>(null, true);
            }
        }

        [Beebyte.Obfuscator.SkipRename]
        public void OnClickJoinButton() {

            // Joining is refused with an error message unless the guild hall has been repaired.
            if (!Main.instance.guildController.isRepairedGuildHall) {
                NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildJoin_Error), 5.0f);
                return;
            }

            // Requests to join the guild whose data is loaded in myGuildData; the result arrives
            // in DidOnRequestGuildJoin.
            NetworkManager.instance.RequestGuildJoin(Main.instance.guildDataManager.myGuildData.guildUid, DidOnRequestGuildJoin);
        }

        public void DidOnRequestGuildJoin(ServerErrorType errorType, object data) {

            // On failure, the server error is shown and the HUD is left unchanged.
            if (errorType != ServerErrorType.SUCCESS) {
                NetworkManager.instance.ShowSystemMessageServerError(errorType, 5.0f);
                return;
            }

            // After a successful join, both ranking-list connected times are reset. Only InitHudUI
            // reruns, so the edit button and interactionEnabled keep their current values.
            Main.instance.myPlayerDataManager.playerData.basicData.ResetUserRankingListConnectedTime();
            Main.instance.myPlayerDataManager.playerData.basicData.ResetGuildRankingListConnectedTime();
            
            // UI 재설정
            InitHudUI();
        }

        [Beebyte.Obfuscator.SkipRename]
        private void OnClickLeaderBoardButton() {
            if (!interactionEnabled) {
                return;
            }
            WindowManager.instance.PushWindow<GuildTownLeaderBoardWindow>(null, true);
        }

        private void OnClickGuildWarMap() {
            if (!interactionEnabled) {
                return;
            }
            WindowManager.instance.PushWindow<GuildWarBattleWindow>(null, true);
        }

        [Beebyte.Obfuscator.SkipRename]
        private void OnClickGuildTownButton() {
            // Each town button only opens the confirmation popup; nothing moves until the player
            // confirms.
            MoveToGuildTownByType(GuildTownType.TOWN);
        }

        [Beebyte.Obfuscator.SkipRename]
        private void OnClickGuildFortAButton() {
            MoveToGuildTownByType(GuildTownType.FORT_A);
        }

        [Beebyte.Obfuscator.SkipRename]
        private void OnClickGuildFortBButton() {
            MoveToGuildTownByType(GuildTownType.FORT_B);
        }

        [Beebyte.Obfuscator.SkipRename]
        private void OnClickGuildFortCButton() {
            MoveToGuildTownByType(GuildTownType.FORT_C);
        }

        [Beebyte.Obfuscator.SkipRename]
        private void OnClickEditModeButton() {
            // 수정 버튼 클릭시
            Dictionary<string, object> playerData = Main.instance.myPlayerDataManager.playerData.Serialize();

            // A townType of NONE exits to EDIT, and any town or fort type exits to EDIT_GUILD;
            // both carry the serialized player data.
            if (Main.instance.guildController.townType == GuildTownType.NONE)
            {
                Main.instance.guildController.Exit(GameModeType.EDIT, playerData);
            }
            else
            {
                Main.instance.guildController.Exit(GameModeType.EDIT_GUILD, playerData);
            }
        }

        private void MoveToGuildTownByType(GuildTownType townType) {
            // Builds a confirm/cancel popup whose description names the destination. The move
            // itself starts only from the confirm handler.
            TwoButtonPopup.InitArguments twoButtonPopupInitArgs = new TwoButtonPopup.InitArguments();
            twoButtonPopupInitArgs.titleText                    = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildFortMove_Title);
            
            string descFormat = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildFortMove_Explanation);
            string locationText = string.Empty;
            // Unlisted types leave locationText empty, so the description is formatted with an
            // empty location.
            switch(townType) {
                case GuildTownType.TOWN:    locationText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildFortMove_GuildTown);   break;
                case GuildTownType.FORT_A:  locationText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildFortMove_FortA);         break;
                case GuildTownType.FORT_B:  locationText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildFortMove_FortB);         break;
                case GuildTownType.FORT_C:  locationText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildFortMove_FortC);         break;
                default:    /*Do nothing*/  break;
            }

            twoButtonPopupInitArgs.descText                     = string.Format(descFormat, locationText);
            twoButtonPopupInitArgs.resourceType                 = RenriVo.GUI.BaseSystem.BasePopup.ResourceType.NONE;
            twoButtonPopupInitArgs.firstButtonText              = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Popup_Confirm);
            twoButtonPopupInitArgs.firstButtonClickHandler      = new TwoButtonPopup.ButtonClickDelegate(ProceedMoveToTownByType);
            // The destination travels to ProceedMoveToTownByType as the first button's argument.
            twoButtonPopupInitArgs.firstButtonArg               = townType;
            twoButtonPopupInitArgs.secondButtonText             = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Popup_Cancel);
            twoButtonPopupInitArgs.secondButtonClickHandler     = new TwoButtonPopup.ButtonClickDelegate(CancelMoveToTownByType);
            twoButtonPopupInitArgs.secondButtonArg              = null;
            
            // The popup is queued as NORMAL and shows whenever PopupManager reaches it.
            PopupManager.instance.Enqueue<TwoButtonPopup>(twoButtonPopupInitArgs, RenriVo.GUI.BaseSystem.BasePopup.PopupType.NORMAL);
        }

        private void ProceedMoveToTownByType(object arg) {
            // Both button handlers dequeue the popup first, so it closes whichever button was
            // pressed.
            PopupManager.instance.Dequeue();
            
            GuildTownType townType = (GuildTownType)arg;
            
            // TOWN maps to GUILD mode and every other type maps to GUILD_FORT. For example, FORT_C
            // stores GUILD_FORT before the request is sent.
            if(townType == GuildTownType.TOWN) {
                _gameModeToExit = GameModeType.GUILD;
            }
            else {
                _gameModeToExit = GameModeType.GUILD_FORT;
            }

            // The server reply goes to ResponseGuildTownRead, which uses the mode stored above.
            NetworkManager.instance.RequestMyGuildTownRead(townType, ResponseGuildTownRead);
        }

        private void CancelMoveToTownByType(object arg) {
            PopupManager.instance.Dequeue();
        }

        private void ResponseGuildTownRead(ServerErrorType errorType, Dictionary<string, object> data) {
            // On failure, the popup is already closed and the player stays in the current town.
            if (errorType != ServerErrorType.SUCCESS) {
                NetworkManager.instance.ShowSystemMessageServerError(errorType, 5.0f);
                return;
            }
            // Exits with the town data returned by the server.
            Main.instance.guildController.Exit(_gameModeToExit, data);
        }

        private Dictionary<string, object> GetFortData(int fortType) {

            string testStr = "Presets/Presets/GuildFortLevel1";
            if (fortType == (int)GuildTownType.FORT_A) {
                testStr = "Presets/Presets/GuildFortLevel1";
            }
            else if (fortType == (int)GuildTownType.FORT_B) {
                testStr = "Presets/Presets/GuildFortLevel2";
            }
            else if (fortType == (int)GuildTownType.FORT_C) {
                testStr = "Presets/Presets/GuildFortLevel3";
            }
            
            Dictionary<string, object> fortData = Main.instance.myPlayerDataManager.GetPlayerDataFromRes(testStr);
            if(fortData == null) {
                return null;
            }

            if (fortData.ContainsKey("bgData")) {
                Dictionary<string, object> testBgdat = fortData.GetObject("bgData") as Dictionary<string, object>;
                fortData.Remove("bgData");
                fortData.Add("guildtown", testBgdat);
            }
            
            return fortData;
        }
    }
}
