/*
 * Handles the game client's traffic with the game server. A 60-second heartbeat is driven from
 * Update, and an action-log sync repeats every 30 seconds through Unity's InvokeRepeating; the
 * sync stops while the app is paused and restarts on resume, after ChooseActionAfterPause decides
 * whether to reload, retreat or continue. Request wraps every call into JWWW, and CheckServerError
 * turns server error codes into system popups. The RequestActionLog* methods first apply a
 * building or hero change locally, then serialize the result and hand it to the ActionLogManager
 * created in Awake, tagged with the bg or hero data version.
 */
namespace RenriVo.Manager {
    using RenriVo.AssistantSystem.J;
    using RenriVo.Base;
    using RenriVo.Controller;
    using RenriVo.GUI;
    using RenriVo.GUI.BaseSystem;
    using RenriVo.GUI.Popup;
    using RenriVo.GUI.Windows;
    using LocalizationSystem;
    using Player;
    using Player.Bg;
    using Player.Bg.Interface;
    using Player.Boosting;
    using Player.Hero;
    using Player.Troop;
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using UnityEngine;

    public partial class NetworkManager : MonoBehaviour
    {
        /// <summary>
        /// Created in Awake and used by every action-log method and by the lastSeq and isActionLog
        /// properties, so it must exist before any other object calls into this manager.
        /// </summary>
        private ActionLogManager _actionLogManager;
        /// <summary>
        /// Backing field for isCheckLatency; its setter also clears the latency counters.
        /// </summary>
        private bool _isCheckLatency;
        private float _averageLatency;
        private int _latencyCheckCount;
        private float _accumLatency;
        private long _lastTimestamp;
        private long _lastBroadcastingTimestamp;
        /// <summary>
        /// Seconds between heartbeats, compared in Update against Time.realtimeSinceStartup, so
        /// time spent paused also counts.
        /// </summary>
        public float heartBeatCycle = 60f;
        /// <summary>
        /// Seconds used both as the first delay and as the repeat interval for SendActionLog in
        /// Start and after resuming from pause.
        /// </summary>
        public float actionLogCycle = 30f;
        public List<UIBroadcastingInfo.BroadcastingMsg> broadcastingMsg = new List<UIBroadcastingInfo.BroadcastingMsg>();
        private const int NUM_OF_LATENCY_CHECKS = 4;
        /// <summary>
        /// Set in Awake and cleared in OnDestroy; if several instances exist, the one whose Awake
        /// ran last wins.
        /// </summary>
        public static NetworkManager instance;
        private Dictionary<string, object> tempDicData;
        private JWWW.DelegateCallbackDictionary tempCallbackDictionary;
        private JWWW.DelegateCallbackObjectData tempCallbackObjectData;
        private string tempProtocalName = string.Empty;
        /// <summary>
        /// Real-time mark of the last heartbeat attempt, set in Start and whenever Update fires the
        /// heartbeat.
        /// </summary>
        private float _lastHeartBeatTime;
        private AvailableTimeDelegate _availableTimeCallback;
        private NoticeListDelegate _noticeListCallback;

        /// <summary>
        /// Sets the static instance and creates the action log manager here rather than in Start,
        /// so other components can use both from their own Start.
        /// </summary>
        private void Awake()
        {
            instance = this;
            this._actionLogManager = new ActionLogManager();
        }

        /// <summary>
        /// The repeating call is registered by method name, so renaming SendActionLog without
        /// updating this string and the strings in OnApplicationPause would silently stop the
        /// periodic sync.
        /// </summary>
        private void Start()
        {
            this._lastHeartBeatTime = Time.realtimeSinceStartup;
            this._latencyCheckCount = 0;
            this._averageLatency = 0f;
            this.isCheckLatency = false;
            base.InvokeRepeating("SendActionLog", this.actionLogCycle, this.actionLogCycle);
        }

        /// <summary>
        /// Checks the heartbeat timer every frame. With the default 60-second cycle, a heartbeat
        /// fires on the first frame after more than 60 seconds have passed since the last one.
        /// </summary>
        private void Update()
        {
            if ((Time.realtimeSinceStartup - this._lastHeartBeatTime) > this.heartBeatCycle)
            {
                // The timer is reset before SendHeartBeat runs, so a heartbeat that SendHeartBeat
                // skips still waits a whole cycle before the next try.
                this._lastHeartBeatTime = Time.realtimeSinceStartup;
                this.SendHeartBeat();
            }
        }

        private void OnDestroy()
        {
            instance = null;
        }

        /// <summary>
        /// Decides what to do after the app comes back from pause. Returns false whenever it starts
        /// a reload, and true otherwise, including when it only orders a retreat.
        /// </summary>
        private bool ChooseActionAfterPause()
        {
            // Reads the server time before and after UpdateServerTimestamp, so elapsedTime is how
            // far that clock moved across the update.
            long serverTimestamp = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();
            JWWW.instance.serverTimestamp.UpdateServerTimestamp();
            long elapsedTime = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() - serverTimestamp;
            // Time since the last successful network call. At or above
            // pauseActionTimeForGoingBuildMode, every mode goes to the reload in the else branch.
            long duration = JWWW.instance.serverTimestamp.GetDuration(JWWW.instance.lastNetworkSuceededTime);
            if (duration < ConfigDataTable.instance.pauseActionTimeForGoingBuildMode)
            {
                switch (Main.instance.gameMode)
                {
                    case Main.GameModeType.LOADING:
                        // While loading, a pause longer than pauseActionTimeForContinuing reloads;
                        // a shorter one lets loading continue.
                        if (elapsedTime > ConfigDataTable.instance.pauseActionTimeForContinuing)
                        {
                            Main.instance.Reload();
                            return false;
                        }
                        break;

                    case Main.GameModeType.BUILD:
                    case Main.GameModeType.EDIT:
                    case Main.GameModeType.EDIT_GUILD:
                    case Main.GameModeType.GUILD:
                    case Main.GameModeType.GUILD_FORT:
                        // In the building and guild modes, elapsed time is not checked here; a
                        // reload happens only if the current controller already shows its
                        // reloading popup.
                        if ((Main.instance.currentController != null) && Main.instance.currentController.showReloadingPopup)
                        {
                            Main.instance.Reload();
                            return false;
                        }
                        break;

                    case Main.GameModeType.ATTACK:
                        // During a multi-search attack on the results window, only that window's
                        // reloading popup causes a reload. Any other attack that was paused too
                        // long retreats instead, and the method still returns true.
                        if (Main.instance.myPlayerDataManager.isMultiSearchAttack && (WindowManager.instance.curWindow is MultiSearchResultWindow))
                        {
                            MultiSearchResultWindow window = WindowManager.instance.curWindow as MultiSearchResultWindow;
                            if (window.showReloadingPopup)
                            {
                                Main.instance.Reload();
                                return false;
                            }
                        }
                        else if (elapsedTime > ConfigDataTable.instance.pauseActionTimeForContinuing)
                        {
                            Main.instance.attackController.Retreat();
                        }
                        break;

                    // Defense and Hades missions retreat after a long pause but are not reloaded.
                    // Modes not listed keep running unchanged.
                    case Main.GameModeType.DEFENSE:
                        if (elapsedTime > ConfigDataTable.instance.pauseActionTimeForContinuing)
                        {
                            Main.instance.defenseMissionController.Retreat();
                        }
                        break;

                    case Main.GameModeType.HADES_MISSION:
                        if (elapsedTime > ConfigDataTable.instance.pauseActionTimeForContinuing)
                        {
                            Main.instance.hadesMissionController.Retreat();
                        }
                        break;
                }
            }
            else
            {
                Main.instance.Reload();
                return false;
            }
            return true;
        }

        /// <summary>
        /// On pause, the periodic action-log sync is cancelled. On resume, it is started again only
        /// if a user id is set and ChooseActionAfterPause did not reload; with uid 0 it stays off.
        /// </summary>
        private void OnApplicationPause(bool pauseStatus)
        {
            if (!pauseStatus)
            {
                if ((JWWW.instance.uid != 0L) && this.ChooseActionAfterPause())
                {
                    base.InvokeRepeating("SendActionLog", this.actionLogCycle, this.actionLogCycle);
                }
            }
            else
            {
                base.CancelInvoke("SendActionLog");
            }
        }

        /// <summary>
        /// Sends a heartbeat only when logged in and no reload popup is shown. It also needs either
        /// an unfinished tutorial or one of the building, editing, guild or visit modes, so attack,
        /// defense and loading never send one once the tutorial is done.
        /// </summary>
        private void SendHeartBeat()
        {
            if ((JWWW.instance.uid == 0L) || Main.instance.buildController.showReloadingPopup)
            {
                return;
            }
            Main.GameModeType gameMode = Main.instance.gameMode;
            if (!Main.instance.myPlayerDataManager.isTutorialComplete
                || (gameMode == Main.GameModeType.BUILD)
                || (gameMode == Main.GameModeType.EDIT)
                || (gameMode == Main.GameModeType.EDIT_GUILD)
                || (gameMode == Main.GameModeType.GUILD)
                || (gameMode == Main.GameModeType.GUILD_WAR)
                || (gameMode == Main.GameModeType.GUILD_FORT)
                || (gameMode == Main.GameModeType.VISIT))
            {
                this.RequestHeartBeat(null);
            }
        }

        public void DeleteAllActionLog()
        {
            this._actionLogManager.DeleteAllActionLog();
        }

        /// <summary>
        /// Single deletions are ignored unless the manager reports isActionLog, while
        /// DeleteAllActionLog always forwards.
        /// </summary>
        public void DeleteActionLog(long timestamp)
        {
            if (this.isActionLog)
            {
                this._actionLogManager.DeleteActionLog(timestamp);
            }
        }

        /// <summary>
        /// Builds the localization key from the enum name, so ServerErrorType.InvalidSession looks
        /// up "ServerError_InvalidSession"; renaming an enum member needs a matching localization
        /// key.
        /// </summary>
        public string GetErrorMessage(ServerErrorType errorType) =>
            LocalizationTable.instance.GetString("ServerError_" + errorType.ToString());

        public void ShowSystemMessageServerError(ServerErrorType error, float duration = 5f)
        {
            NguiController.instance.SystemMessage(this.GetErrorMessage(error), duration);
        }

        /// <summary>
        /// Every game-server call goes through here. It runs the table integrity checks first, then
        /// queues the call on JWWW against gameServerUrl with protocolName appended.
        /// </summary>
        public void Request(string protocolName, JWWW.WWWCallback wwwCallback, Dictionary<string, object> dicData = null, bool showProgressDialog = true, Dictionary<JWWW.OptionType, object> options = null)
        {
            // TrimEnd with an empty array strips trailing whitespace, so "Login " becomes "Login"
            // before it is appended to the URL.
            protocolName = protocolName.TrimEnd(new char[0]);
            if (BgTable.instance != null)
            {
                // Each bg product table is compared with the entry under the same key in
                // bgProductTables2; every pair that fails the check calls SaveHp, and the request
                // still goes ahead.
                foreach (KeyValuePair<int, BgProductTable> pair in BgTable.instance.bgProductTables)
                {
                    if (!BgSecure.Check(pair.Value, BgTable.instance.bgProductTables2[pair.Key]))
                    {
                        RenriVoUtility.SaveHp(11, false);
                    }
                }
            }
            if (TroopTable.instance != null)
            {
                // Same pairwise check for troop product tables against troopProductTables2,
                // reporting through SaveHp with its own code.
                foreach (KeyValuePair<int, TroopProductTable> troopPair in TroopTable.instance.troopProductTables)
                {
                    if (!TroopSecure.Check(troopPair.Value, TroopTable.instance.troopProductTables2[troopPair.Key]))
                    {
                        RenriVoUtility.SaveHp(12, false);
                    }
                }
            }
            if (showProgressDialog)
            {
                NguiController.instance.ShowProgressDialog();
            }
            JWWW.WWWType requestType = JWWW.WWWType.GAMESERVER;
            // Callers that pass no options get an exclusive channel with logging; a caller's
            // options replace these defaults entirely rather than being merged.
            if (options == null)
            {
                options = JWWW.Options(new object[] { JWWW.OptionType.USE_EXCLUSIVE_CHANNEL, true, JWWW.OptionType.SHOW_LOG, true });
            }
            // An empty payload is sent instead of null, so JWWW always receives a dictionary.
            if (dicData == null)
            {
                dicData = new Dictionary<string, object>();
            }
            JWWW.instance.Add(requestType, JWWW.instance.serverMessage.gameServerUrl + protocolName, dicData, options, wwwCallback, showProgressDialog);
        }

        /// <summary>
        /// Returns true only when the response carries ServerErrorType.NONE. Any other code unloads
        /// the item, hides the progress dialog and returns false, whether or not a popup is shown.
        /// </summary>
        public bool CheckServerError(JWWW.WWWItem item)
        {
            int gameServerResponseError = item.gameServerResponseError;
            bool showErrorPopup = false;
            if (gameServerResponseError != (int)ServerErrorType.NONE)
            {
                item.Unload(true);
                if (NguiController.instance != null)
                {
                    NguiController.instance.HideProgressDialog(true);
                }
            }
            // Codes the enum does not define always get a popup. Defined codes get one only if
            // they appear in the switch below; other defined errors just return false silently.
            if (!Enum.IsDefined(typeof(ServerErrorType), gameServerResponseError))
            {
                showErrorPopup = true;
            }
            else
            {
                switch ((ServerErrorType) gameServerResponseError)
                {
                    case ServerErrorType.SessionFailed:
                    case ServerErrorType.InvalidSession:
                    case ServerErrorType.ExpiredSession:
                    case ServerErrorType.OtherSession:
                    case ServerErrorType.SessionExpiredPg:
                    case ServerErrorType.MongoDBFailed:
                    case ServerErrorType.MongoDBReadFailed:
                    case ServerErrorType.MongoDBWriteFailed:
                    case ServerErrorType.CannotFindGamedata:
                    case ServerErrorType.SynchronizeFailed:
                    case ServerErrorType.ComparingGamedataFailed:
                    case ServerErrorType.InvalidUid:
                    case ServerErrorType.InvalidParameter:
                    case ServerErrorType.GameDataDiff:
                        showErrorPopup = true;
                        break;

                    // An invalid action log also drops every stored log, so the bad entries are
                    // not sent again.
                    case ServerErrorType.InvalidActionLog:
                        this.DeleteAllActionLog();
                        showErrorPopup = true;
                        break;
                }
            }
            if (gameServerResponseError != (int)ServerErrorType.NONE)
            {
                ServerErrorType errorType = (ServerErrorType) gameServerResponseError;
                string errorMessage = string.Empty;
                // An undefined code uses the Unknown message text but still shows the raw number,
                // so an undefined code N gives the Unknown text, the restart note and "\n Code :
                // N".
                if (!Enum.IsDefined(typeof(ServerErrorType), gameServerResponseError))
                {
                    errorMessage = this.GetErrorMessage(ServerErrorType.Unknown);
                    showErrorPopup = true;
                }
                else
                {
                    errorMessage = this.GetErrorMessage(errorType);
                }
                if (showErrorPopup)
                {
                    SystemOneButtonPopup.InitArguments initArgument = new SystemOneButtonPopup.InitArguments();
                    initArgument.titleText = LocalizationTable.instance.GetString(LocalizationType.ServerError_Title);
                    initArgument.resourceType = BasePopup.ResourceType.NONE;
                    initArgument.buttonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Confirm);
                    initArgument.buttonArg = true;
                    // Another session took over: the popup shows the code and its button quits the
                    // app instead of reloading.
                    if (gameServerResponseError == (int)ServerErrorType.OtherSession)
                    {
                        initArgument.descText = errorMessage + "\n Code : " + gameServerResponseError.ToString();
                        initArgument.buttonClickHandler = new SystemOneButtonPopup.OneButtonClickDelegate(arg => this.QuitApplication());
                    }
                    else if (gameServerResponseError == (int)ServerErrorType.SessionExpiredPg)
                    {
                        initArgument.titleText = LocalizationTable.instance.GetString(LocalizationType.PGNotice_PopupTitle);
                        errorMessage = LocalizationTable.instance.GetString(LocalizationType.PGNotice_PopupDesc);
                        initArgument.descText = errorMessage;
                        initArgument.buttonClickHandler = new SystemOneButtonPopup.OneButtonClickDelegate(arg => Main.instance.Reload());
                    }
                    else
                    {
                        // All remaining popup cases add the restart note and the numeric code,
                        // then reload the game when confirmed.
                        errorMessage = errorMessage + LocalizationTable.instance.GetString(LocalizationType.ServerError_Append_RestartGameMsg);
                        errorMessage = errorMessage + "\n Code : " + gameServerResponseError.ToString();
                        initArgument.descText = errorMessage;
                        initArgument.buttonClickHandler = new SystemOneButtonPopup.OneButtonClickDelegate(arg => Main.instance.Reload());
                    }
                    // Without a PopupManager, no popup is queued, but the method still reports the
                    // error by returning false.
                    if (PopupManager.instance != null)
                    {
                        PopupManager.instance.Enqueue<SystemOneButtonPopup>(initArgument, BasePopup.PopupType.SYSTEM);
                    }
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Removes the current popup before quitting; it is used only as the button handler for the
        /// OtherSession popup.
        /// </summary>
        private void QuitApplication()
        {
            PopupManager.instance.Dequeue();
            Application.Quit();
        }

        /// <summary>
        /// Logs a harvest with the building id. For gold, nectar and aether it adds the last
        /// harvest time, under a key mapped through OptimizationKeyTable, and the harvested amount.
        /// If the object is not the type the log type expects, only the id is sent.
        /// </summary>
        public void RequestActionLogBuildingHarvest(BgObject bgObject, ActionLogType actionLogType)
        {
            Dictionary<string, object> data = new Dictionary<string, object> {
                { "BG_UID", bgObject.id }
            };
            switch (actionLogType)
            {
                case ActionLogType.BUILDING_HARVEST_GOLD:
                {
                    BgGoldMine mine = bgObject as BgGoldMine;
                    if (mine != null)
                    {
                        data.Add(OptimizationKeyTable.instance.GetReplaceKey("LASTTIME_HARVEST"), mine.lastTimeHarvest);
                        data.Add("HARVESTED_GOLD", mine.resourcesCnt);
                    }
                    break;
                }
                case ActionLogType.BUILDING_HARVEST_NECTAR:
                {
                    BgFarm farm = bgObject as BgFarm;
                    if (farm != null)
                    {
                        data.Add(OptimizationKeyTable.instance.GetReplaceKey("LASTTIME_HARVEST"), farm.lastTimeHarvest);
                        data.Add("HARVESTED_NECTAR", farm.resourcesCnt);
                    }
                    break;
                }
                case ActionLogType.BUILDING_HARVEST_AETHER:
                {
                    BgAetherSpring spring = bgObject as BgAetherSpring;
                    if (spring != null)
                    {
                        data.Add(OptimizationKeyTable.instance.GetReplaceKey("LASTTIME_HARVEST"), spring.lastTimeHarvest);
                        data.Add("HARVESTED_AETHER", spring.resourcesCnt);
                    }
                    break;
                }
            }
            this._actionLogManager.RequestActionLog(actionLogType, data, Main.instance.myPlayerDataManager.playerData.bgData.version, false);
        }

        /// <summary>
        /// Keeps one pending BUILDING_MOVE log and merges each new move into it instead of queueing
        /// one log per move.
        /// </summary>
        public void RequestActionLogBuildingMove(BgObject bgObject)
        {
            Dictionary<string, object> addValues = this._actionLogManager.LoadActionLog(ActionLogType.BUILDING_MOVE);
            Dictionary<string, object> moveState = bgObject.SerializeActionLog(ActionLogType.BUILDING_MOVE);
            // With no stored move log, a fresh PLACED_STATE holding this object's state is
            // requested; the last argument is false only on this first entry.
            if (addValues == null)
            {
                addValues = new Dictionary<string, object>();
                addValues.Add("PLACED_STATE", moveState);
                this._actionLogManager.RequestActionLog(ActionLogType.BUILDING_MOVE, addValues, Main.instance.myPlayerDataManager.playerData.bgData.version, false);
            }
            else if (addValues.ContainsKey("PLACED_STATE") && (addValues.GetObject<string, object>("PLACED_STATE") is Dictionary<string, object>))
            {
                Dictionary<string, object> placedState = addValues.GetObject<string, object>("PLACED_STATE") as Dictionary<string, object>;
                // The old entry under this object's id is removed first, because Dictionary.Add
                // throws on a key that already exists; any other key from moveState already
                // present in placedState would still throw.
                if (placedState.ContainsKey(bgObject.id))
                {
                    placedState.Remove(bgObject.id);
                }
                foreach (KeyValuePair<string, object> pair in moveState)
                {
                    placedState.Add(pair.Key, pair.Value);
                }
                Dictionary<string, object> data = new Dictionary<string, object> {
                    { "PLACED_STATE", placedState }
                };
                this._actionLogManager.RequestActionLog(ActionLogType.BUILDING_MOVE, data, Main.instance.myPlayerDataManager.playerData.bgData.version, true);
            }
        }

        /// <summary>
        /// The instant cooldown finish is applied to the hero before serializing, so the log
        /// carries the state after the change. Hero logs are tagged with the hero data version, not
        /// the bg version.
        /// </summary>
        public void RequestActionLogHero(HeroObject heroObject, ActionLogType actionLogType)
        {
            if (actionLogType == ActionLogType.HERO_COOLTIME_IMMEDIATE)
            {
                heroObject.FinishSleepNow();
            }
            Dictionary<string, object> data = heroObject.SerializeActionLog(actionLogType);
            this._actionLogManager.RequestActionLog(actionLogType, data, Main.instance.myPlayerDataManager.playerData.heroData.version, false);
        }

        /// <summary>
        /// Sends the whole temple-to-hero mapping at once, keyed by temple id. Two temples with the
        /// same id would make Add throw.
        /// </summary>
        public void RequestActionLogHeroTemplePlaced(List<BgHeroTemple> bgHeroTempleList)
        {
            Dictionary<string, object> data = new Dictionary<string, object>();
            Dictionary<string, object> state = new Dictionary<string, object>();
            for (int i = 0; i < bgHeroTempleList.Count; i++)
            {
                state.Add(bgHeroTempleList[i].id, bgHeroTempleList[i].currentHeroId);
            }
            data.Add("PLACED_STATE", state);
            this._actionLogManager.RequestActionLog(ActionLogType.HERO_TEMPLE_PLACED, data, Main.instance.myPlayerDataManager.playerData.heroData.version, true);
        }

        /// <summary>
        /// Records the hero ids picked for a mission. The list is passed by reference, so changing
        /// it before the log is sent could change what is sent.
        /// </summary>
        public void RequestActionLogMissionSelectedHero(List<string> selectedHeroList)
        {
            Dictionary<string, object> data = new Dictionary<string, object> {
                { "SELECTED_LIST", selectedHeroList }
            };
            this._actionLogManager.RequestActionLog(ActionLogType.HERO_SELECTED_MISSION, data, Main.instance.myPlayerDataManager.playerData.heroData.version, true);
        }

        public void RequestActionLogMultiSearchSelectedHero(List<string> selectedHeroList)
        {
            Dictionary<string, object> data = new Dictionary<string, object> {
                { "SELECTED_LIST", selectedHeroList }
            };
            this._actionLogManager.RequestActionLog(ActionLogType.HERO_SELECTED_MS, data, Main.instance.myPlayerDataManager.playerData.heroData.version, true);
        }

        public void RequestActionLogWinningStreakRevivedHero(string revivedHeroUid)
        {
            Dictionary<string, object> data = new Dictionary<string, object> {
                { "HERO_UID", revivedHeroUid }
            };
            this._actionLogManager.RequestActionLog(ActionLogType.HERO_REVIVE_IMMEDIATE, data, Main.instance.myPlayerDataManager.playerData.heroData.version, false);
        }

        public void RequestActionLogWinningStreakSelectedHero(List<string> selectedHeroList)
        {
            Dictionary<string, object> data = new Dictionary<string, object> {
                { "SELECTED_LIST", selectedHeroList }
            };
            this._actionLogManager.RequestActionLog(ActionLogType.HERO_SELECTED_WS, data, Main.instance.myPlayerDataManager.playerData.heroData.version, true);
        }

        /// <summary>
        /// Applies the building change locally first and serializes afterwards, so the log records
        /// the state after the action. For example, BUILDING_UPGRADE_AND_FINISH starts the upgrade
        /// without the flag the plain upgrade passes and then completes it.
        /// </summary>
        public void RequestBuildingActionLog(BgObject bgObject, ActionLogType actionLogType, [Optional, DefaultParameterValue(null)] string eventId, [Optional, DefaultParameterValue(null)] List<string> eventIdList, [Optional, DefaultParameterValue(BoostingCouponType.NONE)] BoostingCouponType boostingCouponType)
        {
            switch (actionLogType)
            {
                case ActionLogType.BUILDING:
                    // A plain BUILDING log starts the level-0 upgrade, which appears to place the
                    // building; buildings above level 0 are only serialized.
                    if (bgObject.bgProductTable.level == 0)
                    {
                        (bgObject as IBgUpgradable).Upgrade(0L, true, false);
                    }
                    break;

                case ActionLogType.BUILDING_CANCEL:
                    (bgObject as IBgUpgradable).CancelUpgrade();
                    break;

                case ActionLogType.BUILDING_UPGRADE:
                    (bgObject as IBgUpgradable).Upgrade(0L, true, false);
                    break;

                case ActionLogType.BUILDING_UPGRADE_CANCEL:
                    (bgObject as IBgUpgradable).CancelUpgrade();
                    break;

                case ActionLogType.BUILDING_UPGRADE_IMMEDIATE:
                    (bgObject as IBgUpgradable).FinishUpgradeNow(true);
                    break;

                case ActionLogType.BUILDING_UPGRADE_AND_FINISH:
                    (bgObject as IBgUpgradable).Upgrade(0L, false, false);
                    (bgObject as IBgUpgradable).FinishUpgradeNow(false);
                    break;

                case ActionLogType.BUILDING_OBSTACLE_REMOVE:
                    (bgObject as IBgRemovable).Remove();
                    break;

                case ActionLogType.BUILDING_OBSTACLE_REMOVE_CANCEL:
                    (bgObject as IBgRemovable).CancelRemove();
                    break;

                case ActionLogType.BUILDING_OBSTACLE_REMOVE_IMMEDIATE:
                    (bgObject as IBgRemovable).FinishRemoveNow();
                    break;

                case ActionLogType.BUILDING_REBUILD:
                    (bgObject as IBgRebuildable).Rebuild();
                    break;

                case ActionLogType.BUILDING_REBUILD_CANCEL:
                    (bgObject as IBgRebuildable).CancelRebuild();
                    break;

                case ActionLogType.BUILDING_REBUILD_IMMEDIATE:
                    (bgObject as IBgRebuildable).FinishRebuildNow();
                    break;

                case ActionLogType.BUILDING_REPAIR:
                    (bgObject as IBgRepairable).Repair(0L);
                    break;

                case ActionLogType.BUILDING_REPAIR_CANCEL:
                    (bgObject as IBgRepairable).CancelRepair();
                    break;

                case ActionLogType.BUILDING_REPAIR_IMMEDIATE:
                    (bgObject as IBgRepairable).FinishRepairNow();
                    break;
            }
            Dictionary<string, object> data = null;
            // A null bgObject can only reach here with a log type the switch does not handle, and
            // then an empty payload is sent.
            if (bgObject != null)
            {
                data = bgObject.SerializeActionLog(actionLogType);
            }
            else
            {
                data = new Dictionary<string, object>();
            }
            // Upgrade-and-finish carries the list of event ids and ignores eventId. All other
            // types carry the single eventId and ignore the list.
            if (actionLogType == ActionLogType.BUILDING_UPGRADE_AND_FINISH)
            {
                if (eventIdList != null)
                {
                    data.Add("EVENT_ID_LIST", eventIdList);
                }
            }
            else if (eventId != null)
            {
                data.Add("EVENT_ID", eventId);
            }
            if (boostingCouponType != BoostingCouponType.NONE)
            {
                // The coupon type is sent as its upper-cased enum name and left out entirely for
                // NONE.
                data.Add("BOOST_TYPE", boostingCouponType.ToString().ToUpper());
            }
            this._actionLogManager.RequestActionLog(actionLogType, data, Main.instance.myPlayerDataManager.playerData.bgData.version, false);
        }

        /// <summary>
        /// Upgrades many buildings under one log. Only BUILDING_UPGRADE and
        /// BUILDING_UPGRADE_AND_FINISH change local state; any other type just logs the ids in the
        /// order given.
        /// </summary>
        public void RequestBuildingMultiUpgradeActionLog(List<BgObject> bgObjectList, ActionLogType actionLogType, [Optional, DefaultParameterValue(null)] string eventId, [Optional, DefaultParameterValue(null)] List<string> eventIdList, [Optional, DefaultParameterValue(BoostingCouponType.NONE)] BoostingCouponType boostingCouponType)
        {
            // The gem cost for finishing everything is worked out once for the whole list and
            // spent before any building is touched. An empty list throws on the index 0 access.
            if (actionLogType == ActionLogType.BUILDING_UPGRADE_AND_FINISH)
            {
                NguiController.CostType standard = NguiController.CostType.NECTAR;
                // The first building's prices pick the cost basis: nectar if it has a nectar
                // price, else gold if it has a gold price, else NONE. The NECTAR default above is
                // always overwritten.
                if (bgObjectList[0].bgProductTable.priceNectar > 0)
                {
                    standard = NguiController.CostType.NECTAR;
                }
                else if (bgObjectList[0].bgProductTable.priceGold > 0)
                {
                    standard = NguiController.CostType.GOLD;
                }
                else
                {
                    standard = NguiController.CostType.NONE;
                }
                int upgradeAndFinishCost = bgObjectList[0].bgData.GetUpgradeAndFinishCost(standard, bgObjectList);
                Main.instance.myPlayerDataManager.playerData.basicData.UseGem(upgradeAndFinishCost);
            }
            Dictionary<string, object> data = new Dictionary<string, object>();
            List<object> list = new List<object>();
            for (int i = 0; i < bgObjectList.Count; i++)
            {
                switch (actionLogType)
                {
                    case ActionLogType.BUILDING_UPGRADE:
                        (bgObjectList[i] as IBgUpgradable).Upgrade(0L, true, true);
                        break;

                    case ActionLogType.BUILDING_UPGRADE_AND_FINISH:
                        (bgObjectList[i] as IBgUpgradable).Upgrade(0L, false, true);
                        (bgObjectList[i] as IBgUpgradable).FinishUpgradeNow(false);
                        break;
                }
                list.Add(bgObjectList[i].id);
            }
            // BG_UID holds a list of ids, whereas the single-building logs carry whatever
            // SerializeActionLog produces.
            data.Add("BG_UID", list);
            if (actionLogType == ActionLogType.BUILDING_UPGRADE_AND_FINISH)
            {
                if (eventIdList != null)
                {
                    data.Add("EVENT_ID_LIST", eventIdList);
                }
            }
            else if (eventId != null)
            {
                data.Add("EVENT_ID", eventId);
            }
            if (boostingCouponType != BoostingCouponType.NONE)
            {
                data.Add("BOOST_TYPE", boostingCouponType.ToString().ToUpper());
            }
            this._actionLogManager.RequestActionLog(actionLogType, data, Main.instance.myPlayerDataManager.playerData.bgData.version, false);
        }

        /// <summary>
        /// Optionally logs the troop state first, but only in BUILD mode with player data loaded,
        /// then requests a game-data sync.
        /// </summary>
        public void SyncActionLogData(JWWW.DelegateCallback delegateFunction = null, bool saveTroopState = true, bool silent = false, bool resetInvoke = true)
        {
            PlayerData playerData = Main.instance.myPlayerDataManager.playerData;
            if (((playerData != null) && (Main.instance.gameMode == Main.GameModeType.BUILD)) && saveTroopState)
            {
                this.RequestActionLogTroopState(playerData.troopData, playerData.bgData, 0L, null, BoostingCouponType.NONE);
            }
            // A silent sync ignores failures, hides the log and honours resetInvoke. A normal sync
            // uses the default options and always passes true for resetInvoke, whatever the caller
            // gave.
            if (silent)
            {
                this.RequestSyncGameData(delegateFunction, false, resetInvoke, JWWW.Options(new object[] { JWWW.OptionType.IGNORE_FAIL, true, JWWW.OptionType.USE_EXCLUSIVE_CHANNEL, true, JWWW.OptionType.SHOW_LOG, false }));
            }
            else
            {
                this.RequestSyncGameData(delegateFunction, true, true, null);
            }
        }

        /// <summary>
        /// Called by name from InvokeRepeating. It syncs only in BUILD mode when the mission shop
        /// is off, the tutorial is done or skipped, and no reload popup is showing.
        /// </summary>
        private void SendActionLog()
        {
            if ((Main.instance != null) && (Main.instance.gameMode == Main.GameModeType.BUILD))
            {
                if (Settings.instance.renriVoSettings.showMissionShop)
                {
                    return;
                }
                if (Main.instance.myPlayerDataManager.isTutorialComplete || Settings.instance.renriVoSettings.skipTutorial)
                {
                    if (!Main.instance.buildController.showReloadingPopup)
                    {
                        // A silent sync that skips the troop state and does not reset the
                        // repeating call, so the timer set in Start or on resume keeps its rhythm.
                        this.SyncActionLogData(new JWWW.DelegateCallback(this.SyncActionLogDataDelegate), false, true, false);
                    }
                }
            }
        }

        /// <summary>
        /// The periodic sync needs no result, so its callback just releases the response item.
        /// </summary>
        private void SyncActionLogDataDelegate(JWWW.WWWItem item)
        {
            if (item != null)
            {
                item.Unload(true);
            }
        }

        /// <summary>
        /// Keeps a running total and sets the average as total divided by _latencyCheckCount; this
        /// method does not change the count.
        /// </summary>
        public void UpdateLatency(float latency)
        {
            this._accumLatency += latency;
            this._averageLatency = this._accumLatency / this._latencyCheckCount;
        }

        /// <summary>
        /// Reads and writes the sequence value held by the action log manager.
        /// </summary>
        public long lastSeq
        {
            get => 
                this._actionLogManager.lastSeq;
            set
            {
                this._actionLogManager.lastSeq = value;
            }
        }

        public bool isActionLog =>
            this._actionLogManager.isActionLog;

        /// <summary>
        /// Turning checking on resets the count, total and average to zero, so a new measurement
        /// starts from scratch; turning it off keeps the last values.
        /// </summary>
        public bool isCheckLatency
        {
            get => 
                this._isCheckLatency;
            set
            {
                this._isCheckLatency = value;
                if (value)
                {
                    this._latencyCheckCount = 0;
                    this._averageLatency = 0f;
                    this._accumLatency = 0f;
                }
            }
        }
    }
}
