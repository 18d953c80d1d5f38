/*
 * Connects the game client to its game server. Update sends a heartbeat on a timer, and a
 * repeating Unity invoke syncs the action log. After the app resumes, it decides whether to
 * reload, retreat or carry on. Request sends every outgoing call through JWWW after it checks the
 * product tables, and CheckServerError turns a nonzero server error code into a system popup. The
 * action-log region builds a string-keyed dictionary for each player action, often after it
 * applies the action to local state, and passes it with a data version to the private
 * ActionLogManager.
 */
using UnityEngine;
using System.Collections.Generic;
using Player;
using Player.Bg;
using Player.Bg.Interface;
using Player.Troop;
using Player.Hero;
using Player.Inventory;
using Player.Inbox;
using Player.Battle;
using Player.Achievement;
using LocalizationSystem;
using CrashKing;
using GameSettings;
using RenriVo.Base;

public partial class NetworkManager : MonoBehaviour 
{
	public static NetworkManager instance;
	/// <summary>
	/// Seconds of real time between heartbeats. Update compares it with Time.realtimeSinceStartup,
	/// which ignores Time.timeScale, so slowed or paused game time does not stretch the interval.
	/// </summary>
	public float heartBeatCycle = 60.0f;
	/// <summary>
	/// Used as both the first delay and the repeat interval of SendActionLog. The value is read
	/// only when InvokeRepeating is called, so a change takes effect at the next Start or resume.
	/// </summary>
	public float actionLogCycle = 30.0f;
	private string tempProtocalName = string.Empty;
	/// <summary>
	/// Created in Awake. Every action-log method below passes its work to this object, so none of
	/// them may run before Awake.
	/// </summary>
	private ActionLogManager _actionLogManager;
	private long _lastTimestamp = 0;
	private long _lastBroadcastingTimestamp = 0;
	public List<UIBroadcastingInfo.BroadcastingMsg> broadcastingMsg = new List<UIBroadcastingInfo.BroadcastingMsg>();
	private Dictionary<string, object> tempDicData = null;
	private JWWW.DelegateCallbackDictionary tempCallbackDictionary = null;
	private JWWW.DelegateCallbackObjectData tempCallbackObjectData = null;
	private AvailableTimeDelegate _availableTimeCallback;
	private NoticeListDelegate _noticeListCallback;

	void Awake()
	{
		instance = this;
		_actionLogManager = new ActionLogManager();
	}
	
	// Use this for initialization
	void Start () 
	{
		// Seeding with the current time holds off the first heartbeat for a full heartBeatCycle.
		// Starting from 0 would fire one on the first Update whenever the app has already run
		// longer than the cycle.
		_lastHeartBeatTime = Time.realtimeSinceStartup;
		// The invoke is found by method name, so renaming SendActionLog stops the timer without
		// any compile error. OnApplicationPause cancels and restarts this same invoke.
		InvokeRepeating("SendActionLog", actionLogCycle, actionLogCycle);
	}

	private float _lastHeartBeatTime = 0.0f;
	void Update()
	{
		// With a cycle of 60 and a last beat at 100.0, the next beat fires on the first frame
		// after 160.0, because the test is strictly greater. The timer resets to the current time
		// rather than last plus cycle, so a long frame gaps the beats instead of firing several to
		// catch up.
		if (Time.realtimeSinceStartup - _lastHeartBeatTime > heartBeatCycle)
		{
			_lastHeartBeatTime = Time.realtimeSinceStartup;
			SendHeartBeat();
		}
	}

	void OnDestroy()
	{
		instance = null;
	}

	/// <summary>
	/// Returns false only when it has called Main.Reload, which tells the caller not to restart the
	/// action-log timer. It weighs two durations: how far the server timestamp moved when it was
	/// refreshed, and the time since the last successful network call.
	/// </summary>
	bool ChooseActionAfterPause()
	{
		// The timestamp is read before and after UpdateServerTimestamp, so timeDuration is the
		// jump caused by the refresh. Swapping these lines would make it zero.
		long oldTimestamp = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();
		JWWW.instance.serverTimestamp.UpdateServerTimestamp();
		long newTimestamp = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();

		long timeDuration = newTimestamp - oldTimestamp;
		long lastSucceededTimeDuration= JWWW.instance.serverTimestamp.GetDuration(JWWW.instance.lastNetworkSuceededTime);

		// Once the time since the last success reaches pauseActionTimeForGoingBuildMode, the else
		// branch reloads whatever the game mode. Below it, the mode decides, and modes with no
		// case here, such as GUILD_WAR, continue.
		if (lastSucceededTimeDuration < ConfigDataTable.instance.pauseActionTimeForGoingBuildMode)
		{

			switch (Main.instance.gameMode)
			{

			// While loading, the game reloads only when the pause was longer than
			// pauseActionTimeForContinuing. Shorter pauses continue.
			case Main.GameModeType.LOADING:
				if(timeDuration > ConfigDataTable.instance.pauseActionTimeForContinuing)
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

				// These modes reload only when the current controller already shows its reloading
				// popup. A null controller falls through and the game continues.
				if (Main.instance.currentController != null && Main.instance.currentController.showReloadingPopup)
				{
					Main.instance.Reload();
					return false;
				}
				break;
			// Missions, training, replays and visits resume with no action after any pause below
			// the build-mode limit.
			case Main.GameModeType.ATTACK_MISSION:
			case Main.GameModeType.TRAINING:
			case Main.GameModeType.DEFENSE_MISSION:
			case Main.GameModeType.REPLAY:
			case Main.GameModeType.VISIT:
				
				break;
			// A long pause in an attack forces a retreat, but the method still returns true, so
			// the action-log timer restarts.
			case Main.GameModeType.ATTACK:
				if(timeDuration > ConfigDataTable.instance.pauseActionTimeForContinuing)
				{
					Main.instance.attackController.Retreat();
				}
				break;
			case Main.GameModeType.DEFENSE:
				// Same as the attack case, but for the defense mission controller.
				if(timeDuration > ConfigDataTable.instance.pauseActionTimeForContinuing)
				{	
					Main.instance.defenseMissionController.Retreat();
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

	void OnApplicationPause(bool pauseStatus)
	{
		// On resume, a uid of 0 skips ChooseActionAfterPause through the short-circuit, and the
		// timer cancelled on pause stays off.
		if (pauseStatus == false)
		{
			if (JWWW.instance.uid != 0 && ChooseActionAfterPause())
			{
				// The restarted invoke waits a full actionLogCycle before the first sync after
				// resume.
				InvokeRepeating("SendActionLog", actionLogCycle, actionLogCycle);
			}
		}
		else
		{
			// Going to the background stops periodic syncing, so no action-log sync is attempted
			// while paused.
			CancelInvoke("SendActionLog");
		}

	}

	void SendHeartBeat()
	{
		// Update has already reset the heartbeat timer, so a skipped beat is not retried until a
		// full cycle later.
		if (JWWW.instance.uid == 0)
			return;

		if (Main.instance.buildController.showReloadingPopup)
		{
			return;
		}

		// A player who has not finished the tutorial gets heartbeats in every mode. Otherwise they
		// are sent only in the listed base, edit, guild and visit modes, not during attacks,
		// defense, training or replays.
		if (!Main.instance.myPlayerDataManager.isTutorialComplete ||
		    Main.instance.gameMode == Main.GameModeType.BUILD ||       
		    Main.instance.gameMode == Main.GameModeType.EDIT ||
		    Main.instance.gameMode == Main.GameModeType.EDIT_GUILD ||
		    Main.instance.gameMode == Main.GameModeType.GUILD || 
		    Main.instance.gameMode == Main.GameModeType.GUILD_WAR ||
		    Main.instance.gameMode == Main.GameModeType.GUILD_FORT || 
		    Main.instance.gameMode == Main.GameModeType.VISIT )
		{
			RequestHeartBeat(null);
		}
	}

	/// <summary>
	/// Passing any non-null options replaces both defaults, the exclusive channel and logging,
	/// since nothing is merged. A null dicData becomes an empty dictionary, so JWWW always gets a
	/// body. protocolName is appended directly to gameServerUrl with no separator.
	/// </summary>
	public void Request(string protocolName, JWWW.WWWCallback wwwCallback, Dictionary<string, object> dicData = null, bool showProgressDialog = true, Dictionary<JWWW.OptionType, object> options = null)
	{
        // The table checks run only once the tables exist, so requests made before they load skip
        // them.
        if (BgTable.instance != null)
        {
            foreach (var pair in BgTable.instance.bgProductTables)
            {
                // A mismatch between the two copies of a product table sets RenriVoUtility.hp to
                // 1; the request is still sent either way. Every key in bgProductTables must also
                // exist in bgProductTables2, or the indexer throws before any request goes out.
                if (!BgSecure.Check(pair.Value, BgTable.instance.bgProductTables2[pair.Key]))
                {
                    RenriVoUtility.hp = 1;
                }
            }
        }

        if (TroopTable.instance != null)
        {
            foreach (var pair in TroopTable.instance.troopProductTables)
            {
                // Same rule as the building tables: each key in troopProductTables must be present
                // in troopProductTables2, and a mismatch sets RenriVoUtility.hp to 1 without
                // stopping the request.
                if (!TroopSecure.Check(pair.Value, TroopTable.instance.troopProductTables2[pair.Key]))
                {
                    RenriVoUtility.hp = 1;
                }
            }
        }

		// CheckServerError hides this dialog when an error comes back.
		if (showProgressDialog) 
		{
			NguiController.instance.ShowProgressDialog();
		}

		JWWW.WWWType wwwType = JWWW.WWWType.GAMESERVER;
		if (options == null)
		{
			options = JWWW.Options(JWWW.OptionType.USE_EXCLUSIVE_CHANNEL, true, JWWW.OptionType.SHOW_LOG, true);
		}

		if (dicData == null)
			dicData = new Dictionary<string, object>();
		
		JWWW.instance.Add(wwwType, JWWW.instance.serverMessage.gameServerUrl + protocolName, dicData, options, wwwCallback);
	}

	/// <summary>
	/// Checks the server error.
	/// </summary>
	/// <returns><c>true</c>, if the response has no server error, <c>false</c> otherwise.</returns>
	/// <param name="item">Item.</param>
	public bool CheckServerError(JWWW.WWWItem item)
	{
		// An error code of 0 means success, and the method returns true with no side effects. Any
		// nonzero code unloads the item, hides the progress dialog and returns false. A popup
		// appears only for the reset codes listed in the switch, so other nonzero codes fail
		// silently and leave the handling to the caller.
		int errorType = item.gameServerResponseError;
		bool isReset = false;

		if (errorType != 0)
		{
			item.Unload();
			if (NguiController.instance != null) 
			{
				NguiController.instance.HideProgressDialog (true);
			}
		}

		// Codes with no case here leave isReset false. InvalidActionLog also drops every pending
		// action log before the reset popup.
		switch ((ServerErrorType)errorType)
		{
            case ServerErrorType.MongoDBFailed:
		    case ServerErrorType.MongoDBReadFailed:
		    case ServerErrorType.MongoDBWriteFailed:
		    case ServerErrorType.CannotFindGamedata:
            case ServerErrorType.SeesionFailed:
		    case ServerErrorType.InvalidSession:
		    case ServerErrorType.ExpiredSession:
            case ServerErrorType.OtherSession:
            case ServerErrorType.SynchronizeFailed:
            case ServerErrorType.ComparingGamedataFailed:
            case ServerErrorType.InvalidUid:
            case ServerErrorType.InvalidParameter:
				isReset = true;
				break;
		    case ServerErrorType.InvalidActionLog:
		    	DeleteAllActionLog();
		    	isReset = true;
		    	break;
		}

		if (errorType != 0)
		{

			ServerErrorType serverErrorType = (ServerErrorType)errorType;

        // For a value with no named enum member, ToString returns the number, so the key becomes
        // "ServerError_" followed by the digits.
        string strMessage = GetErrorMessage(serverErrorType);

        if(isReset)
        {
            SystemOneButtonPopup.InitArguments initArg;
            initArg = new SystemOneButtonPopup.InitArguments();
            initArg.titleText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationType.ServerError_Title);
            initArg.resourceType = BasePopup.ResourceType.NONE;

            initArg.buttonText = LocalizationSystem.LocalizationTable.instance.GetString (LocalizationType.Popup_Confirm);
            initArg.buttonArg = true;
        	
            // This branch runs only when 3003 is one of the reset codes above. It shows the bare
            // message and quits on confirm, while every other reset code appends the restart text
            // and reloads.
            if (errorType == 3003)
            {
                initArg.descText = strMessage;

                initArg.buttonClickHandler = (object arg) =>
                {
                    QuitApplication();
                };
            }
            else
            {
                strMessage += LocalizationSystem.LocalizationTable.instance.GetString (LocalizationType.ServerError_Append_RestartGameMsg);
                initArg.descText = strMessage;

                initArg.buttonClickHandler = (object arg) =>
                {
                    Main.instance.Reload();
                };
            }

            // With no PopupManager the popup is dropped, but the method still returns false.
            if (PopupManager.instance != null) 
            {
                PopupManager.instance.Enqueue<SystemOneButtonPopup> (initArg, BasePopup.PopupType.SYSTEM);
            }
		}

			return false;
		}

		return true;
	}

	private void QuitApplication()
	{
		// The open system popup is dequeued before Application.Quit is called.
		PopupManager.instance.Dequeue();
		Application.Quit();
	}

	public string GetErrorMessage(ServerErrorType errorType)
	{
		// For example, ServerErrorType.InvalidSession looks up the key
		// "ServerError_InvalidSession".
		return LocalizationTable.instance.GetString("ServerError_" + errorType.ToString());
	}

	public void ShowSystemMessageServerError(ServerErrorType error, float duration = 5.0f)
	{
		// Shows a timed message, five seconds by default, with no reload or quit, unlike the reset
		// popup.
		NguiController.instance.SystemMessage(GetErrorMessage(error), duration);
	}

	void SendActionLog()
	{
		// A sync starts only in BUILD mode, after the tutorial or with skipTutorial set, when
		// useWriteAll is off and no reloading popup is showing. Otherwise the tick does nothing.
		if (Main.instance != null && Main.instance.gameMode == Main.GameModeType.BUILD)
		{
			if (Main.instance.myPlayerDataManager.isTutorialComplete ||
				Settings.instance.renriVoSettings.skipTutorial)
			{
				if (! Settings.instance.renriVoSettings.useWriteAll && 
				    !Main.instance.buildController.showReloadingPopup)
				{
					Main.instance.myPlayerDataManager.SyncActionLogData(new JWWW.DelegateCallback(SyncActionLogDataDelegate), false, true, false);

				}
			}
		}
	}

	void SyncActionLogDataDelegate(JWWW.WWWItem item)
	{
		if (_actionLogManager.isActionLog)
		{
		}
	}

	#region ActionLog

	/* PUBLIIC_METHOD */

	public long lastSeq
	{
		get
		{
			return _actionLogManager.lastSeq;
		}
		set
		{
			_actionLogManager.lastSeq = value;
		}
	}

	public bool isActionLog
	{
		get
		{
			return _actionLogManager.isActionLog;
		}
	}

	/// <summary>
	/// Always forwards the call, whereas DeleteActionLog below does nothing when isActionLog is
	/// false.
	/// </summary>
	public void DeleteAllActionLog()
	{
		_actionLogManager.DeleteAllActionLog();
	}

	public void DeleteActionLog(long timestamp)
	{
		if (isActionLog)
		{
			_actionLogManager.DeleteActionLog(timestamp);
		}
	}

	/// <summary>
	/// Applies the action to bgObject locally through a direct interface cast, then serializes it
	/// and queues the log. An object that lacks the interface throws InvalidCastException before
	/// anything is logged. bgObject may be null only for the action types with no local step, which
	/// then log an empty dictionary.
	/// </summary>
	public void RequestBuildingActionLog(BgObject bgObject, ActionLogType actionLogType, string eventId = null, List<string> eventIdList = null, string boostingCouponType = null)
	{
		switch (actionLogType)
		{
		case ActionLogType.BUILDING:
			// A building at level 0 is started with Upgrade. At any higher level, BUILDING is
			// logged with no local change.
			if (bgObject.bgProductTable.level == 0)
			{
				((IBgUpgradable)bgObject).Upgrade();
			}
			break;
		case ActionLogType.BUILDING_CANCEL:
			((IBgUpgradable)bgObject).CancelUpgrade();
			break;
		case ActionLogType.BUILDING_OBSTACLE_REMOVE:
			((IBgRemovable)bgObject).Remove();
			break;
		case ActionLogType.BUILDING_OBSTACLE_REMOVE_CANCEL:
			((IBgRemovable)bgObject).CancelRemove();
			break;
		case ActionLogType.BUILDING_OBSTACLE_REMOVE_IMMEDIATE:
			((IBgRemovable)bgObject).FinishRemoveNow();
			break;
		case ActionLogType.BUILDING_REBUILD:
			((IBgRebuildable)bgObject).Rebuild();
			break;
		case ActionLogType.BUILDING_REBUILD_CANCEL:
			((IBgRebuildable)bgObject).CancelRebuild();
			break;
		case ActionLogType.BUILDING_REBUILD_IMMEDIATE:
			((IBgRebuildable)bgObject).FinishRebuildNow();
			break;
		case ActionLogType.BUILDING_REPAIR:
			((IBgRepairable)bgObject).Repair();
			break;
		case ActionLogType.BUILDING_REPAIR_CANCEL:
			((IBgRepairable)bgObject).CancelRepair();
			break;
		case ActionLogType.BUILDING_REPAIR_IMMEDIATE:
			((IBgRepairable)bgObject).FinishRepairNow();
			break;
		// These types are serialized and queued with no local state change here.
		case ActionLogType.BUILDING_SELL:
		case ActionLogType.BUILDING_OBSTACLE_REMOVE_COMPLETE:
		case ActionLogType.BUILDING_TRAP_RECHARGE:
		case ActionLogType.BUILDING_TRAP_RECHARGE_ALL:
		case ActionLogType.BUILDING_OBSTACLE_CREATE:
		case ActionLogType.BUILDING_TOMB_REWARD:
			break;
		case ActionLogType.BUILDING_UPGRADE:
			((IBgUpgradable)bgObject).Upgrade();
			break;
		case ActionLogType.BUILDING_UPGRADE_CANCEL:
			((IBgUpgradable)bgObject).CancelUpgrade();
			break;
		case ActionLogType.BUILDING_UPGRADE_IMMEDIATE:
			((IBgUpgradable)bgObject).FinishUpgradeNow();
			break;
		// Starts and finishes the upgrade in one step, with explicit arguments that the plain
		// upgrade cases do not pass.
		case ActionLogType.BUILDING_UPGRADE_AND_FINISH:
			((IBgUpgradable)bgObject).Upgrade(0, false);
			((IBgUpgradable)bgObject).FinishUpgradeNow(false);
			break;
		}

		Dictionary<string, object> saveActionLog = null;

		if (bgObject != null)
		{
			saveActionLog = bgObject.SerializeActionLog(actionLogType);
		}
		else
		{
			saveActionLog = new Dictionary<string, object>();
		}

		// BUILDING_UPGRADE_AND_FINISH records eventIdList and ignores eventId. Every other type
		// does the reverse.
		if (actionLogType == ActionLogType.BUILDING_UPGRADE_AND_FINISH)
		{
			if (eventIdList != null)
			{
				saveActionLog.Add("EVENT_ID_LIST", eventIdList);
			}
		}
		else if (eventId != null)
		{
			// Dictionary.Add throws ArgumentException if SerializeActionLog already produced this
			// key, and the same holds for BOOST_TYPE.
			saveActionLog.Add("EVENT_ID", eventId);
		}

		if (boostingCouponType != null)
		{
			saveActionLog.Add("BOOST_TYPE", boostingCouponType);
		}

		_actionLogManager.RequestActionLog(actionLogType, saveActionLog, Main.instance.myPlayerDataManager.playerData.bgData.version);
	}

	public void RequestActionLogBuildingHarvest(BgObject bgObject, ActionLogType actionLogType)
	{		
		Dictionary<string, object> saveActionLog = new Dictionary<string, object>();
		// BG_UID is always sent. The harvest fields are added only when the object's runtime type
		// matches the action type, so a mismatch logs the id alone.
		saveActionLog.Add("BG_UID", bgObject.id);

		switch (actionLogType)
		{
		case ActionLogType.BUILDING_HARVEST_GOLD:
			BgGoldMine goldmine = bgObject as BgGoldMine;
			if (goldmine != null)
			{
				// Only the timestamp key goes through OptimizationKeyTable.GetReplaceKey. The
				// amount keys are literal.
				saveActionLog.Add(OptimizationKeyTable.instance.GetReplaceKey("LASTTIME_HARVEST"), goldmine.lastTimeHarvest);
				saveActionLog.Add("HARVESTED_GOLD", goldmine.resourcesCnt);
			}
			break;
		case ActionLogType.BUILDING_HARVEST_NECTAR:
			BgFarm farm = bgObject as BgFarm;
			if (farm != null)
			{
				saveActionLog.Add(OptimizationKeyTable.instance.GetReplaceKey("LASTTIME_HARVEST"), farm.lastTimeHarvest);
				saveActionLog.Add("HARVESTED_NECTAR", farm.resourcesCnt);
			}
			break;
		case ActionLogType.BUILDING_HARVEST_AETHER:
			BgAetherSpring aetherSpring = bgObject as BgAetherSpring;
			if (aetherSpring != null)
			{
				saveActionLog.Add(OptimizationKeyTable.instance.GetReplaceKey("LASTTIME_HARVEST"), aetherSpring.lastTimeHarvest);
				saveActionLog.Add("HARVESTED_AETHER", aetherSpring.resourcesCnt);
			}
			break;
		}

		_actionLogManager.RequestActionLog(actionLogType, saveActionLog, Main.instance.myPlayerDataManager.playerData.bgData.version);
	}

	/// <summary>
	/// Merges successive moves into one stored log. The first move wraps the serialized building in
	/// PLACED_STATE. Later moves remove the entry keyed by bgObject.id and add every serialized
	/// pair. If the serialized dictionary is keyed by building id, then stored {b1, b2} plus moved
	/// b1 gives {b1 new, b2}.
	/// </summary>
	public void RequestActionLogBuildingMove(BgObject bgObject)
	{
		Dictionary<string, object> prevActionLog = _actionLogManager.LoadActionLog(ActionLogType.BUILDING_MOVE);
		Dictionary<string, object> updateActionLog = bgObject.SerializeActionLog(ActionLogType.BUILDING_MOVE);
		
		if (prevActionLog == null)
		{
			prevActionLog = new Dictionary<string, object>();
			prevActionLog.Add("PLACED_STATE", updateActionLog);

			_actionLogManager.RequestActionLog(ActionLogType.BUILDING_MOVE, prevActionLog, Main.instance.myPlayerDataManager.playerData.bgData.version);
		}
		else
		{
			// A stored move log without PLACED_STATE results in nothing being queued.
			if (prevActionLog.ContainsKey("PLACED_STATE"))
			{
				// The stored value must be a Dictionary<string, object>, or placeState is null and
				// the next line throws. Any serialized key other than bgObject.id that is already
				// present makes Add throw.
				Dictionary<string, object> placeState = prevActionLog["PLACED_STATE"] as Dictionary<string, object>;
				if (placeState.ContainsKey(bgObject.id))
				{
					placeState.Remove(bgObject.id);
				}
				
				foreach (KeyValuePair<string, object> pair in updateActionLog)
				{
					placeState.Add(pair.Key, pair.Value);
				}
			
				Dictionary<string, object> saveActionLog = new Dictionary<string, object>();
				saveActionLog.Add("PLACED_STATE", placeState);
						
				_actionLogManager.RequestActionLog(ActionLogType.BUILDING_MOVE, saveActionLog,  Main.instance.myPlayerDataManager.playerData.bgData.version, true);
			}
		}
	}

	public void RequestActionLogHero(HeroObject heroObject, ActionLogType actionLogType)
	{
		switch (actionLogType)
		{
		// Only the immediate cooldown finish changes the hero locally before it is serialized.
		case ActionLogType.HERO_COOLTIME_IMMEDIATE:
			heroObject.FinishSleepNow();
			break;
		}

		Dictionary<string, object> saveActionLog = heroObject.SerializeActionLog(actionLogType);
				
		_actionLogManager.RequestActionLog(actionLogType, saveActionLog, Main.instance.myPlayerDataManager.playerData.heroData.version);
	}

	public void RequestActionLogHeroTemplePlaced(List<BgHeroTemple> bgHeroTempleList)
	{
		Dictionary<string, object> saveActionLog = new Dictionary<string, object>();
		Dictionary<string, object> heroTempleObject;

		saveActionLog = new Dictionary<string, object>();
		heroTempleObject = new Dictionary<string, object>();
		
		// Maps each temple id to its current hero id. A repeated temple id throws on Add, and an
		// empty list sends an empty PLACED_STATE.
		for (int i = 0; i < bgHeroTempleList.Count; ++i)
		{
			heroTempleObject.Add(bgHeroTempleList[i].id, bgHeroTempleList[i].currentHeroId);
		}
		
		saveActionLog.Add("PLACED_STATE", heroTempleObject);
		
		_actionLogManager.RequestActionLog(ActionLogType.HERO_TEMPLE_PLACED, saveActionLog, Main.instance.myPlayerDataManager.playerData.heroData.version, true);
	}

	public void RequestActionLogHeroEquipmentBuy(HeroObject heroObject, string equipmentId, string eventId = null)
	{
		Dictionary<string, object> saveActionLog = heroObject.SerializeActionLog(ActionLogType.HERO_EQUIPMENT_BUY);
		saveActionLog.Add("EQUIP_PRODUCTTABLE_ID", equipmentId);
		if (eventId != null)
		{
			saveActionLog.Add("EVENT_ID", eventId);
		}
		_actionLogManager.RequestActionLog(ActionLogType.HERO_EQUIPMENT_BUY, saveActionLog, Main.instance.myPlayerDataManager.playerData.heroData.version);
	}

	public void RequestActionLogHeroEquipmentSell(string equipmentId)
	{
		Dictionary<string, object> saveActionLog = new Dictionary<string, object>();
		saveActionLog.Add("INVENTORY_EQUIP_UID", equipmentId);

		_actionLogManager.RequestActionLog(ActionLogType.HERO_EQUIPMENT_SELL, saveActionLog, Main.instance.myPlayerDataManager.playerData.heroData.version);
	}

	public void RequestActionLogHeroEquipmentEquip(HeroObject heroObject, string equipmentId)
	{
		Dictionary<string, object> saveActionLog = heroObject.SerializeActionLog(ActionLogType.HERO_EQUIPMENT_EQUIP);
		saveActionLog.Add("INVENTORY_EQUIP_UID", equipmentId);

		_actionLogManager.RequestActionLog(ActionLogType.HERO_EQUIPMENT_EQUIP, saveActionLog, Main.instance.myPlayerDataManager.playerData.heroData.version);
	}

	public void RequestActionLogHeroCollectionReward(string heroType, string rewardType)
	{
		Dictionary<string, object> saveActionLog = new Dictionary<string, object>();
		saveActionLog.Add("FLAG", rewardType);
		saveActionLog.Add("HERO_TYPE", heroType);

		_actionLogManager.RequestActionLog(ActionLogType.HERO_COLLECTION_REWARD, saveActionLog, Main.instance.myPlayerDataManager.playerData.heroData.version);
	} 

	public void RequestActionLogTroopState(TroopData troopData, BgData bgData, long totalTrainingTime = 0, string eventId = null, string couponType = null)
	{
		// A null on either side returns without logging anything.
		if (troopData == null || bgData == null)
		{
			return;
		}

		Dictionary<string, object> saveActionLog = new Dictionary<string, object>();
		
		Dictionary<string, object> troopActionLog = troopData.SerializeActionLog(ActionLogType.TROOP_CURRNET_STATE);
		// Troop and building fields are merged into one flat dictionary, so a key that both
		// serializers emit throws ArgumentException.
		foreach (var pair in troopActionLog)
		{
			saveActionLog.Add(pair.Key, pair.Value); 
		}
		
		Dictionary<string, object> bgActionLog = bgData.SerializeActionLog(ActionLogType.TROOP_CURRNET_STATE);
		foreach (var pair in bgActionLog)
		{
			saveActionLog.Add(pair.Key, pair.Value); 
		}

		// Always present, and 0 when the caller passes no training time.
		saveActionLog.Add("REDUCED_TIME", totalTrainingTime);

		if(eventId != null)
		{
			saveActionLog.Add("EVENT_ID", eventId);
		}

		if(couponType != null)
		{
			saveActionLog.Add("BOOST_TYPE", couponType);
		}

		// NECTAR_OVERFLOW is added only when overflowedNectar is positive. The logged value comes
		// from GetOverflowedNectar rather than the field itself.
		if (bgData.overflowedNectar > 0)
		{
			saveActionLog.Add("NECTAR_OVERFLOW", bgData.GetOverflowedNectar());	
		}
		
		_actionLogManager.RequestActionLog(ActionLogType.TROOP_CURRNET_STATE, saveActionLog, Main.instance.myPlayerDataManager.playerData.troopData.version);
	}

	public void RequestActionLogTroopResearchStart(TroopType troopType, string eventId = null)
	{
		Dictionary<string, object> saveActionLog = new Dictionary<string, object>();
		saveActionLog.Add("TROOPTYPE", troopType);
		if (eventId != null)
		{
			saveActionLog.Add("EVENT_ID", eventId);
		}
		_actionLogManager.RequestActionLog(ActionLogType.TROOP_RESEARCH_START, saveActionLog, Main.instance.myPlayerDataManager.playerData.troopData.version);
	}

	public void RequestActionLogTroopResearchImmediate()
	{
		Dictionary<string, object> saveActionLog = new Dictionary<string, object>();
		_actionLogManager.RequestActionLog(ActionLogType.TROOP_RESEARCH_IMMEDIATE, saveActionLog, Main.instance.myPlayerDataManager.playerData.troopData.version);
	}

	public void RequestActionLogTroopTransferImmediate()
	{
		Dictionary<string, object> saveActionLog = new Dictionary<string, object>();
		_actionLogManager.RequestActionLog(ActionLogType.TROOP_TRANSFER_IMMEDIATE, saveActionLog, Main.instance.myPlayerDataManager.playerData.troopData.version);
	}

	public void RequestActionLogGemToGold(int gold)
	{
		int remainResource;
		// The gold is stored locally before logging. The value reported through remainResource is
		// dropped, and PURCHASED_GOLD records the full gold argument.
		Main.instance.myPlayerDataManager.playerData.bgData.StoreGold(gold, out remainResource);

		Dictionary<string, object> saveActionLog = new Dictionary<string, object>();
		saveActionLog.Add("PURCHASED_GOLD", gold);

		_actionLogManager.RequestActionLog(ActionLogType.GEM_TO_GOLD, saveActionLog, Main.instance.myPlayerDataManager.playerData.heroData.version);
	}
	
	public void RequestActionLogGemToNectar(int nectar)
	{
		int remainResource;
		// As with gold, the full nectar argument is logged whatever StoreNectar reports back.
		Main.instance.myPlayerDataManager.playerData.bgData.StoreNectar(nectar, out remainResource);

		Dictionary<string, object> saveActionLog = new Dictionary<string, object>();
		saveActionLog.Add("PURCHASED_NECTAR", nectar);

		_actionLogManager.RequestActionLog(ActionLogType.GEM_TO_NECTAR, saveActionLog, Main.instance.myPlayerDataManager.playerData.heroData.version);
	}
	
	public void RequestActionLogGuideCompleteNoticeViewed()
	{
		Dictionary<string, object> saveActionLog = new Dictionary<string, object>();
		
		_actionLogManager.RequestActionLog(ActionLogType.GUIDE_COMPLETE_NOTICE_VIEWED, saveActionLog, Main.instance.myPlayerDataManager.playerData.basicData.version);
	}

	public void RequestActionLogBattleReward()
	{
		Dictionary<string, object> saveActionLog = new Dictionary<string, object>();
		
		_actionLogManager.RequestActionLog(ActionLogType.BATTLE_REWARD, saveActionLog, Main.instance.myPlayerDataManager.playerData.heroData.version);
	}

	public void RequestActionLogRewardAchievement(string subId)
	{
		Dictionary<string, object> saveActionLog = new Dictionary<string, object>();
		
		saveActionLog.Add("ACHIEVEMENT_ID", subId);
		
		_actionLogManager.RequestActionLog(ActionLogType.REWARD_ACHIEVEMENT, saveActionLog, Main.instance.myPlayerDataManager.playerData.achievementData.version);
	}

	public void RequestActionLogRewardDailyBox()
	{
		Dictionary<string, object> saveActionLog = new Dictionary<string, object>();
		
		_actionLogManager.RequestActionLog(ActionLogType.REWARD_DAILYBOX, saveActionLog, Main.instance.myPlayerDataManager.playerData.inboxData.version);
	}
	
	public void RequestActionLogUserLevelUp(int rewardGem)
	{
		// Gems are credited locally first, and the log carries no amount.
		Main.instance.myPlayerDataManager.playerData.basicData.AddGems(rewardGem);

		Dictionary<string, object> saveActionLog = new Dictionary<string, object>();
			
		_actionLogManager.RequestActionLog(ActionLogType.REWARD_LEVELUP, saveActionLog, Main.instance.myPlayerDataManager.playerData.basicData.version);
	}

	public void RequestActionLogAchievementComplete(AchievementProgressData achievementProgressData)
	{
		AchievementItem achievementItem = achievementProgressData.GetCurrentAchievement();
		
		// Reward values come from the current achievement before ReceiveReward. The earned gems
		// are also reported to the tracking manager as achievement earnings.
		Main.instance.myPlayerDataManager.playerData.basicData.AddGems(achievementItem.gemReward);
		FiveRocksManager.instance.TrackEarnGem(FiveRocksManager.GEM_EARN_TYPE.ACHIEVEMENT, achievementItem.gemReward);
		
		Main.instance.myPlayerDataManager.playerData.basicData.AddPlayerExp(achievementItem.expReward);	
		
		achievementProgressData.ReceiveReward();
		
		Dictionary<string, object> saveActionLog = new Dictionary<string, object>();

		// Read again after ReceiveReward, so the id is that of whatever achievement ReceiveReward
		// leaves current.
		saveActionLog.Add("ACHIEVEMENT_ID", achievementProgressData.GetCurrentAchievement().subId);
			
		_actionLogManager.RequestActionLog(ActionLogType.REWARD_ACHIEVEMENT, saveActionLog, Main.instance.myPlayerDataManager.playerData.achievementData.version);
	}

	public void RequestActionLogImmediateBattle(bool reviveItemUsed, string eventId = null)
	{
		Dictionary<string, object> saveActionLog = new Dictionary<string, object>();
			
		saveActionLog.Add("REVIVE_ITEM_USED", reviveItemUsed);
		if (eventId != null)
		{
			saveActionLog.Add("EVENT_ID", eventId);
		}
		_actionLogManager.RequestActionLog(ActionLogType.BATTLE_IMMEDIATE, saveActionLog, Main.instance.myPlayerDataManager.playerData.battleLogData.version);
	}

	public void RequestActionLogRewardInbox(string inboxUid)
	{
		Dictionary<string, object> saveActionLog = new Dictionary<string, object>();
			
		saveActionLog.Add("INBOX_UID", inboxUid);

		_actionLogManager.RequestActionLog(ActionLogType.REWARD_INBOX, saveActionLog, Main.instance.myPlayerDataManager.playerData.battleLogData.version);
	}
	
	public void RequestActionLogReviewReward()
	{
		Dictionary<string, object> saveActionLog = new Dictionary<string, object>();

		// The "reward" key holds reviewFlag, whether or not an inbox reward is created.
		saveActionLog.Add("reward", JWWW.instance.serverMessage.reviewFlag);

		if (JWWW.instance.serverMessage.reviewRewardFlag)
		{
			// A null inbox item returns early, so no REWARD_REVIEW log is queued at all.
			InboxItem inboxItem = Main.instance.myPlayerDataManager.playerData.inboxData.CreateInboxItem(Player.Inbox.InboxItemType.GEM, false, true, ConfigDataTable.instance.reviewRewardGem);
			if (inboxItem == null)
			{
				return;
			}
			
			// Title and message hold the names of the localization keys, not translated text.
			inboxItem.title = LocalizationType.Review_Title.ToString();
			inboxItem.message = LocalizationType.Review_Message.ToString();
			// The reward expires reviewRewardTime after the current server timestamp.
			inboxItem.expirationTime = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() + ConfigDataTable.instance.reviewRewardTime;
		}
		
		_actionLogManager.RequestActionLog(ActionLogType.REWARD_REVIEW, saveActionLog, Main.instance.myPlayerDataManager.playerData.basicData.version);
	}
	#endregion
}
