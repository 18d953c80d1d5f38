/*
 * Runs the guild war lobby mode. Activate checks its input, becomes Main's current controller and
 * starts ActivateInterval, which frees memory, rebuilds player and guild data, installs an empty
 * enemy guild, shows the GuildWar HUD and fades in with lobby audio. Exit runs ExitInterval, which
 * pops windows, deactivates, and switches on the target mode. BUILD reloads all player data from
 * the server and reaches buildController through ResponseReadAll, while GUILD_ATTACK, VISIT and
 * REPLAY pass the exit argument to their own controllers. While the component is enabled, Update
 * shows a reload popup after a long stretch with no input.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;

using UnityEngine;

using LocalizationSystem;
using RenriVo.AssistantSystem.J;
using RenriVo.Base;
using RenriVo.GUI;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Hud;
using RenriVo.GUI.Popup;
using RenriVo.GUI.WhiteInOut;
using RenriVo.Manager;

using Player;
using Player.Achievement;
using Player.BattleLog;
using Player.Guild;

namespace RenriVo.Controller.MainController
{
    public class GuildWarController : BaseController
    {
        public GuildWarController()
        {
        }

        /// <summary>
        /// Cached by NormalUI; ExitInterval writes replayComebackHudType on it, so Exit relies on
        /// NormalUI having already run.
        /// </summary>
        private GuildWarHud _GuildWarUI;

        #region INIT
        public override void Init()
        {
            base.Init();
        }
        #endregion

        #region DEACTIVATE
        public override void Deactivate()
        {
            // Disabling the component stops Update, so the idle reload check ends here.
            enabled = false;
            RenriVo.Base.TimerManager.instance.Clear();
            DestroyAudioController();
        }
        #endregion        

        #region EXIT
        public override void Exit(Main.GameModeType gameMode, object argument = null)
        {
            StartCoroutine(ExitInterval(gameMode, argument));
        }

        /// <summary>
        /// Carries the player dictionary for the Activate overload below.
        /// </summary>
        public class ReadyParam
        {
            public ReadyParam()
            {
            }

            public Dictionary<string, object> playerData { get; set; }
        }

        public void Activate(ReadyParam param)
        {
            // A null param returns without changing any state.
            if (param == null)
                return;

            Activate(param.playerData);
        }

        public void Activate(Dictionary<string, object> myPlayerDataDic)
        {
            // On a null dictionary nothing is set, not even the current controller.
            if (myPlayerDataDic == null)
                return;

            Main.instance.backButtonAction = null;
            Main.instance.currentController = this;

            // Input is blocked only for players who have finished the tutorial, and it is
            // re-enabled at the end of ActivateInterval under the same condition.
            if (Main.instance.myPlayerDataManager.isTutorialComplete)
            {
                JGUI.instance.isGameInputAllowed = false;
            }

            StartCoroutine(ActivateInterval(myPlayerDataDic));
        }

        private IEnumerator ActivateInterval(Dictionary<string, object> myPlayerDataDic)
        {
            GameQualityTable.GameQuailityRecord gameQuality = GameQualityTable.instance.GetGameQualityRecordByType(Settings.instance.gameQualityType);
            // Invisible windows are destroyed when the ini marks the device as low spec, when the
            // quality record asks for it, or when Main's flag is set.
            if (JWWW.instance.myIni.lowSpec || gameQuality.clearWindowPopup || Main.instance.clearWindowPopup)
            {
                PopupManager.instance.DestroyInvisibleWindows();
                WindowManager.instance.DestroyInvisibleWindows();
            }

            // Waits one frame before unloading unused assets; the loading bar then reaches 50.
            yield return null;

            yield return StartCoroutine(ResourceManager.instance.UnloadUnusedAssets());
            yield return StartCoroutine(NguiController.instance.SetLoadingProgress(50f));                       

            CreateAudioController();
            Init();

            Main.instance.gameMode = Main.GameModeType.GUILD_WAR;

            #region MYPLAYER                
            if (myPlayerDataDic != null)
            {
                // A fresh PlayerData is built from the dictionary and replaces the manager's
                // player data.
                myPlayerData = new PlayerData(Main.instance.myPlayerDataManager.userId, true);
                myPlayerData.Deserialize(myPlayerDataDic);
                myPlayerData.ArrangeData();

                Main.instance.myPlayerDataManager.playerData = myPlayerData;
            }

            GuildData guildData = Main.instance.guildDataManager.myGuildData;
            if (guildData == null)
            {
                guildData = new GuildData(myPlayerData);
                Main.instance.guildDataManager.myGuildData = guildData;

                guildData.Deserialize(myPlayerDataDic);
                guildData.ArrangeData();
            }
            myPlayerData.SetGuildData(guildData);
            #endregion

            // The enemy guild starts as a GuildData made with a null owner and arranged without
            // any deserialized data.
            GuildData tempEnemyGuildData = new GuildData(null);
            tempEnemyGuildData.ArrangeData();
            Main.instance.guildDataManager.enemyGuildData = tempEnemyGuildData;

            yield return StartCoroutine(NguiController.instance.SetLoadingProgress(100f));
            
            // Enabling the component here means the idle check in Update runs only once loading
            // has reached this point.
            enabled = true;

            yield return null;

            NormalUI();

            Main.instance.gameModeLoadingState = Main.GameModeLoadingState.LOAD_COMPLETE;

            // The wait of 0.51 s is slightly longer than the 0.5 s fade, so the loading HUD is
            // removed only after the screen has fully faded out.
            WhiteInOut.instance.WhiteOut(0.5f);
            yield return new WaitForSeconds(0.51f);

            yield return StartCoroutine(NguiController.instance.DeactivateLoadingHud());

            // Lobby music starts only when it is not already playing, so a track that is still
            // running does not restart.
            if (Settings.instance.music == true && AudioController.IsPlaying("BattleLobby") == false)
            {
                AudioController.PlayMusic("BattleLobby", Settings.instance.musicVolume);
            }

            // When sound is off, the SFX category is muted by setting its volume to 0 rather than
            // being left at its old level.
            if (Settings.instance.sound == true)
            {
                AudioController.SetCategoryVolume("SFX", Settings.instance.soundVolume);
            }
            else
            {
                AudioController.SetCategoryVolume("SFX", 0f);
            }

            WhiteInOut.instance.WhiteIn(1f);

            if (Main.instance.myPlayerDataManager.isTutorialComplete)
            {
                JGUI.instance.isGameInputAllowed = true;
            }
        }

        private IEnumerator ExitInterval(Main.GameModeType gameMode, object argument)
        {
            // Windows are popped and the controller is deactivated before any branch starts the
            // next mode.
            WindowManager.instance.PopAllWindow();
            Deactivate();

            // The field is cleared for every exit; only the REPLAY branch then stores the current
            // HUD type in it.
            _GuildWarUI.replayComebackHudType = GuildWarHud.GuildWarHudType.NONE;

            switch (gameMode)
            {
                case Main.GameModeType.BUILD:
                    // The loading HUD is shown at 10 percent, and the flow continues in
                    // ResponseReadAll once the read-all response arrives.
                    yield return StartCoroutine(NguiController.instance.ActivateLoadingHud(NguiController.LoadingType.BUILD));
                    yield return StartCoroutine(NguiController.instance.SetLoadingProgress(10f));
                    NetworkManager.instance.RequestReadAll(new JWWW.DelegateCallbackDictionary(this.ResponseReadAll));
                    break;

                case Main.GameModeType.GUILD_ATTACK:
                    if (argument != null)
                    {
                        // The player side is serialized from the manager's current player data;
                        // when the argument has no ENEMY_DATA key, enemyPlayerData stays null.
                        Dictionary<string, object> playerData = Main.instance.myPlayerDataManager.playerData.Serialize();

                        Dictionary<string, object> enemyPlayerDataDic = argument as Dictionary<string, object>;
                        Dictionary<string, object> enemyData = null;
                        if (enemyPlayerDataDic.ContainsKey(GameEnum.GuildAttackEnum.GuildAttackParam.ENEMY_DATA.ToString()))
                        {
                           enemyData = DictionaryExtension.GetObject<string, object>(enemyPlayerDataDic, GameEnum.GuildAttackEnum.GuildAttackParam.ENEMY_DATA.ToString()) as Dictionary<string, object>;
                        }

                        BattleController.BattleParam param = new BattleController.BattleParam();
                        param.playerData = playerData;
                        param.enemyPlayerData = enemyData;

                        Main.instance.guildAttackController.Activate(param);
                    }
                    break;

                case Main.GameModeType.VISIT:
                    if (argument != null)
                    {
                        Dictionary<string, object> args = argument as Dictionary<string, object>;
                        // The visit controller is started only when the FRIEND_PLAYER_DATA key is
                        // present.
                        if (args.ContainsKey(GameEnum.GameEnum.GameReadyParam.FRIEND_PLAYER_DATA.ToString()))
                        {
                            object friendPlayerDataDic = DictionaryExtension.GetObject<string, object>(args, GameEnum.GameEnum.GameReadyParam.FRIEND_PLAYER_DATA.ToString());
                            Main.instance.visitController.Activate(null, friendPlayerDataDic as Dictionary<string, object>, null);
                        }
                    }
                    break;

                case Main.GameModeType.REPLAY:
                    if (argument != null)
                    {
                        // Records which HUD was showing before the replay starts.
                        _GuildWarUI.replayComebackHudType = _GuildWarUI.currentHudType;
                        PopupManager.instance.Dequeue();
                        yield return StartCoroutine(NguiController.instance.ActivateLoadingHud(NguiController.LoadingType.ATTACK));

                        BattleLog battleLog = argument as BattleLog;
                        // NORMAL_ATTACK logs go to the normal replay controller. Anything else is treated
                        // as a GuildAttackLog.
                        if (battleLog != null && battleLog.battleLogType == BattleLog.BattleLogType.NORMAL_ATTACK)
                        {
                            Main.instance.replayController.Activate(null, battleLog);
                        }
                        else
                        {
                            GuildAttackLog guildAttackLog = argument as GuildAttackLog;
                            Main.instance.replayGuildAttackController.Activate(null, guildAttackLog);                            
                        }
                    }
                    break;
            }
        }

        public void ResponseReadAll(ServerErrorType errorType, Dictionary<string, object> myPlayerDataDic)
        {
            // On any server error it returns here and does nothing more.
            if (errorType != ServerErrorType.NONE)
                return;

            NguiController.instance.HideProgressDialog(false);

            // The fresh dictionary is handed to the build controller, with true as its second
            // argument.
            Main.instance.buildController.Activate(myPlayerDataDic, true);
        }
        #endregion

        private void NormalUI()
        {
            // The GuildWar HUD is activated first, and its GuildWarHud component is then cached
            // and initialised.
            NguiController.instance.ActivateHud(NguiController.HudType.GuildWar);

            _GuildWarUI = NguiController.instance.guildWarHud.GetComponent<GuildWarHud>();
            _GuildWarUI.Init();
        }

        #region AUDIO
        protected override void CreateAudioController()
        {
            // Adds nothing to the base implementation.
            base.CreateAudioController();
        }
        #endregion


        #region RELOAD_WHEN_NO_INPUT
        void Update()
        {
            // Once the popup has been shown, the flag stops any further checks and a second popup.
            if (_showReloadingPopup == true)
                return;

            if (JGUI.instance.lastInputedTime != 0 &&
                Main.instance.myPlayerDataManager.isTutorialComplete)
            {
                // A last input time of 0 skips the check. For example, with the last input at 1000
                // and reloadTimeWhenNoInput at 600, the server time 1600 gives 600, which does not
                // trigger, while 1601 gives 601, which does.
                if (JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() - JGUI.instance.lastInputedTime > ConfigDataTable.instance.reloadTimeWhenNoInput)
                {
                    // Action log data is synced before the popup, whose OK button reloads the
                    // whole game through Main.Reload.
                    NetworkManager.instance.SyncActionLogData(null, true, false, true);

                    // 재접속 팝업
                    PopupManager.instance.ShowMessageOK(LocalizationTable.instance.GetString(LocalizationType.SessionPopup_Title),
                                                        LocalizationTable.instance.GetString(LocalizationType.SessionPopup_Desc),
                                                        delegate(object arg)
                                                        {
                                                            Main.instance.Reload();
                                                        }, BasePopup.PopupType.SYSTEM, false);

                    // Returns the screen timeout to the system setting, so the device may sleep
                    // while the popup waits.
                    Screen.sleepTimeout = SleepTimeout.SystemSetting;
                    _showReloadingPopup = true;
                }
            }
        }

        public void ShowGuildWarErrorPopup()
        {
            SystemOneButtonPopup.InitArguments args = new SystemOneButtonPopup.InitArguments();
            args.titleText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationType.ServerError_ProgressNotTitle);
            args.descText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationType.ServerError_ProgressNotDesc);
            args.buttonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationType.ServerError_ReturnButton);
            // The button removes this popup and exits to BUILD, which reloads all player data
            // through ExitInterval.
            args.buttonClickHandler = delegate(object arg)
            {
                PopupManager.instance.Dequeue();
                Exit(Main.GameModeType.BUILD, null);
            };
            PopupManager.instance.Enqueue<SystemOneButtonPopup>(args, BasePopup.PopupType.SYSTEM);
        }
        #endregion

    }
}
