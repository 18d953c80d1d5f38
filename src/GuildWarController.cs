/*
 * Runs the guild war lobby screen. Activate, directly or through ReadyParam, registers the
 * controller and starts ActivateInterval, which frees unused assets, rebuilds player data, makes
 * sure the player's guild data exists, installs placeholder enemy guild data, shows the HUD and
 * fades in with lobby music. Exit runs ExitInterval, which closes windows, deactivates, and hands
 * off to the build, guild attack, visit or replay controller depending on the target mode.
 * _GuildWarUI is assigned by NormalUI during activation and is read again in ExitInterval. While
 * enabled, Update watches for idle time and shows a reload popup once.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Random = UnityEngine.Random;

using Player;
using JWWW;

public class GuildWarController : BaseController
{
	/// <summary>
	/// Carries the player data dictionary for the Activate overload that takes it.
	/// </summary>
	public class ReadyParam
	{
		public Dictionary<string, object> playerData { get; set; }
	}
	/// <summary>
	/// Assigned in NormalUI; ExitInterval sets its replayComebackHudType.
	/// </summary>
	private GuildWarHud _GuildWarUI;
	
	public GuildWarController()
	{
	}

	public override void Init()
	{
	}
	
	/// <summary>
	/// Setting enabled to false stops Update's idle check, and all timers are cleared before the
	/// audio controller is destroyed.
	/// </summary>
	public override void Deactivate()
	{
		enabled = false;
		TimerManager.instance.Clear();
		
		DestroyAudioController();
	}
	
	public override void Exit(Main.GameModeType gameMode, object argument)
	{
		StartCoroutine(ExitInterval(gameMode, argument));
	}

	public void Activate(ReadyParam param)
	{
		if (param == null)
			return;
		
		Activate(param.playerData);
	}

	public void Activate(Dictionary<string, object> myPlayerDataDic)
	{
		if (myPlayerDataDic == null)
			return;
		
		Main.instance.backButtonAction = null;
		Main.instance.currentController = this;
		
		// Input is blocked while loading only after the tutorial is complete, and it is re-enabled
		// at the end under the same condition, so tutorial input handling stays as it was.
		if (Main.instance.myPlayerDataManager.isTutorialComplete == true)
			JGUI.instance.isGameInputAllowed = false;
		
		StartCoroutine(ActivateInterval(myPlayerDataDic));
	}
	
	private IEnumerator ActivateInterval(Dictionary<string, object> myPlayerDataDic)
	{
		// 이전 화면에서 사용한 리소스를 정리하는 중에 화면이 멈추는 것을 방지하기 위해서 한 프레임 대기합니다.
		if (JWWW.instance.myIni.lowSpec == true)
		{
			PopupManager.instance.DestroyInvisibleWindows();
			WindowManager.instance.DestroyInvisibleWindows();
		}
		
		yield return null;
		
		yield return StartCoroutine(ResourceManager.instance.UnloadUnusedAssets());
		yield return StartCoroutine(NguiController.instance.SetLoadingProgress(50f));
		
		CreateAudioController();
		Init();
		
		Main.instance.gameMode = Main.GameModeType.GUILD_WAR;
		
		if (myPlayerDataDic != null)
		{
			myPlayerData = new PlayerData(Main.instance.myPlayerDataManager.userId, true);
			myPlayerData.Deserialize(myPlayerDataDic);
			myPlayerData.ArrangeData();
			
			Main.instance.myPlayerDataManager.playerData = myPlayerData;
		}
		
		GuildData myGuildData = Main.instance.guildDataManager.myGuildData;
		if (myGuildData == null)
		{
			myGuildData = new GuildData(myPlayerData);
			Main.instance.guildDataManager.myGuildData = myGuildData;
			myGuildData.Deserialize(myPlayerDataDic);
			myGuildData.ArrangeData();
		}
		
		myPlayerData.SetGuildData(myGuildData);
		
		// The enemy guild is built with no player and round-trips its own serialized form before
		// arranging, replacing any previously stored enemy guild data.
		GuildData tempEnemyGuildData = new GuildData(null);
		tempEnemyGuildData.Deserialize(tempEnemyGuildData.Serialize());
		tempEnemyGuildData.ArrangeData();
		Main.instance.guildDataManager.enemyGuildData = tempEnemyGuildData;
		
		yield return StartCoroutine(NguiController.instance.SetLoadingProgress(100f));
		
		// Enabling the component starts Update's idle check.
		enabled = true;
		
		yield return null;
		
		NormalUI();

		Main.instance.gameModeLoadingState = Main.GameModeLoadingState.LOAD_COMPLETE;
		// The 0.5 second fade is given 0.51 seconds, so it finishes before the loading HUD is
		// removed.
		WhiteInOut.instance.WhiteOut(0.5f);
		
		yield return new UnityEngine.WaitForSeconds(0.51f);
		
		yield return StartCoroutine(NguiController.instance.DeactivateLoadingHud());
		
		// Lobby music starts only if it is enabled, the audio ID exists and it is not already
		// playing, so an ongoing track is not restarted.
		if (Settings.instance.music == true && AudioController.IsValidAudioID("BattleLobby") == true && AudioController.IsPlaying("BattleLobby") == false)
			AudioController.PlayMusic("BattleLobby", Settings.instance.musicVolume);
		
		// With sound turned off, the SFX category is muted at volume 0 instead of being left at
		// its last volume.
		if (Settings.instance.sound == true)
			AudioController.SetCategoryVolume("SFX", Settings.instance.soundVolume);
		else
			AudioController.SetCategoryVolume("SFX", 0f);
		
		WhiteInOut.instance.WhiteIn();
		
		if (Main.instance.myPlayerDataManager.isTutorialComplete == true)
			JGUI.instance.isGameInputAllowed = true;
	}
	
	private IEnumerator ExitInterval(Main.GameModeType gameMode, object argument)
	{
		WindowManager.instance.PopAllWindow();
		Deactivate();
		// The comeback HUD type is cleared on every exit; only the REPLAY branch sets it again.
		_GuildWarUI.replayComebackHudType = GuildWarHud.GuildWarHudType.NONE;
		
		switch (gameMode)
		{
		// Shows the build loading HUD at 10%, then requests all data; ResponseReadAll finishes the
		// switch to build mode.
		case Main.GameModeType.BUILD:
			yield return StartCoroutine(NguiController.instance.ActivateLoadingHud(NguiController.LoadingType.BUILD));
			yield return StartCoroutine(NguiController.instance.SetLoadingProgress(10f));
			NetworkManager.instance.RequestReadAll(ResponseReadAll);
			break;
		case Main.GameModeType.GUILD_ATTACK:
			if (argument != null)
			{
				Dictionary<string, object> playerData = Main.instance.myPlayerDataManager.playerData.Serialize();
				Dictionary<string, object> enemyPlayerDataDic = argument as Dictionary<string, object>;
				Dictionary<string, object> enemyData = null;
				
				// ENEMY_DATA is optional, and without it the battle starts with null enemy data.
				if (enemyPlayerDataDic.ContainsKey("ENEMY_DATA") == true)
					enemyData = enemyPlayerDataDic.GetObject("ENEMY_DATA") as Dictionary<string, object>;
				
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

				// Without FRIEND_PLAYER_DATA, nothing is activated for the visit.
				if (args.ContainsKey("FRIEND_PLAYER_DATA") == true)
				{
					object friendPlayerDataDic = args.GetObject("FRIEND_PLAYER_DATA");
					Main.instance.visitController.Activate(null, friendPlayerDataDic as Dictionary<string, object>);
				}
			}
			
			break;
		case Main.GameModeType.REPLAY:
			if (argument != null)
			{
				// Remembers the current HUD so the lobby can come back to it after the replay.
				_GuildWarUI.replayComebackHudType = _GuildWarUI.currentHudType;

				PopupManager.instance.Dequeue();
				yield return StartCoroutine(NguiController.instance.ActivateLoadingHud(NguiController.LoadingType.ATTACK));
				Player.BattleLog.GuildAttackLog battleLog = argument as Player.BattleLog.GuildAttackLog;
				Main.instance.replayGuildAttackController.Activate((Dictionary<string, object>)null, (object)battleLog);
			}
			
			break;
		}
	}

	/// <summary>
	/// Any error other than OK returns without hiding the progress dialog or activating build mode.
	/// </summary>
	public void ResponseReadAll(ServerErrorType errorType, Dictionary<string, object> myPlayerDataDic)
	{
		if (errorType != ServerErrorType.OK)
			return;

		NguiController.instance.HideProgressDialog(false);
		Main.instance.buildController.Activate(myPlayerDataDic, true);
	}
	
	private void NormalUI()
	{
		NguiController.instance.ActivateHud(NguiController.HudType.GuildWar);

		_GuildWarUI = NguiController.instance.guildWarHud.GetComponent<GuildWarHud>();
		_GuildWarUI.Init();
	}
	
	protected override void CreateAudioController()
	{
		base.CreateAudioController();
	}
	
	/// <summary>
	/// Compares the time since the last input with reloadTimeWhenNoInput. For example, with a limit
	/// of 600 and a last input at 1000, a timestamp of 1601 triggers the check. The action log is
	/// synced, the session popup's OK button reloads the game, and the flag makes sure this happens
	/// only once.
	/// </summary>
	void Update()
	{
		if (_showReloadingPopup == true)
			return;

		// A last input time of 0 skips the check.
		if (JGUI.instance.lastInputedTime != 0 &&
		    Main.instance.myPlayerDataManager.isTutorialComplete == true &&
		    (JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() - JGUI.instance.lastInputedTime) > ConfigDataTable.instance.reloadTimeWhenNoInput)
		{
			Main.instance.myPlayerDataManager.SyncActionLogData(null, true, false, true);
			
			PopupManager.instance.ShowMessageOK(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SessionPopup_Title), LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SessionPopup_Desc), delegate(object arg)
			                                    {
				Main.instance.Reload();
			}
				, BasePopup.PopupType.SYSTEM, false, true);

			// Restores the system sleep timeout while the popup waits.
			UnityEngine.Screen.sleepTimeout = UnityEngine.SleepTimeout.SystemSetting;
			_showReloadingPopup = true;
			return;
		}
	}

	/// <summary>
	/// Queues a system popup whose button closes it and exits to build mode.
	/// </summary>
	public void ShowGuildWarErrorPopup()
	{
		SystemOneButtonPopup.InitArguments args = new SystemOneButtonPopup.InitArguments();
		args.titleText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ServerError_ProgressNotTitle);
		args.descText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ServerError_ProgressNotDesc);
		args.buttonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ServerError_ReturnButton);
		
		args.buttonClickHandler = delegate(object arg)
		{
			PopupManager.instance.Dequeue();
			Exit(Main.GameModeType.BUILD, null);
		};
		
		PopupManager.instance.Enqueue<SystemOneButtonPopup>(args, BasePopup.PopupType.SYSTEM);
	}
}
