/*
 * Plays back a recorded battle. Activate stores the viewer's player data and the battle log, then
 * a coroutine downloads and parses the replay file. SetupReplay rebuilds both sides' player data
 * and game objects, and SetupRecordedCommandsTimer schedules each recorded command on the
 * TimerManager at its recorded delay. Recorded commands find their units by id through
 * _replayEntity, which SetupReplay fills. Update counts down from the recorded battle length and,
 * at zero, ends the battle and shows a result window. Exit and Repeat both tear down through
 * DestroyAll and Deactivate; Exit hands the backed-up player data to build or guild-war mode,
 * while Repeat rebuilds from the cached replay text without downloading again.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Popup;
using RenriVo.GUI.Windows;
using RenriVo.AssistantSystem.J;
using RenriVo.Base;
using RenriVo.Manager;
using RenriVo.Controller.SubController;
using RenriVo.GUI;
using RenriVo.GUI.Hud;
using RenriVo.GUI.WhiteInOut;
using Player;
using Player.Bg;
using Player.Common.Interface;
using Player.Component;
using Player.Component.Utilities;
using Player.Hero;
using Player.Hero.FSM;
using Player.Replay;
using Player.Skill;
using Player.Troop;
using Player.Troop.FSM;
using Player.BattleLog;
using LocalizationSystem;

namespace RenriVo.Controller.MainController
{
	public class ReplayController : MonoBehaviour
	{
		/// <summary>
		/// Path prefixes for per-type audio prefabs. The hero type, skill type or troop type value
		/// is appended to the prefix, followed by "_Prefab", to form the resource path.
		/// </summary>
		protected const string _heroAudioControllerPath = "Audio/HeroAudioController/AudioController_";
		protected const string _skillAudioControllerPath = @"Audio/SkillAudioController/AudioController_Skill";
		protected const string _troopAudioControllerPath = "Audio/TroopAudioController/AudioController_";
		/// <summary>
		/// Null until ParseReplayData succeeds. ReplayBegin passes it to SetupReplay, which treats
		/// null as invalid data and shows an error popup.
		/// </summary>
		protected ReplayData _parsedReplayData;
		private ReplayHud _replayHud;
		/// <summary>
		/// Serialized player data that ExitInterval hands back to build or guild-war mode when the
		/// replay ends.
		/// </summary>
		protected Dictionary<string, object> _myPlayerDataDicBackup;
		/// <summary>
		/// Both user infos are filled by SetupReplay. Which side comes from the log's publisher
		/// info depends on BattleLog.isDefenseLog.
		/// </summary>
		public BattleLog.ReplayUserInfo defenderPlayerUserInfo;
		public BattleLog.ReplayUserInfo attackerPlayerUserInfo;
		/// <summary>
		/// Counter behind GetTimerKey. Init does not reset it, so keys stay distinct across
		/// repeated playbacks.
		/// </summary>
		protected int _timerCount;
		/// <summary>
		/// Gates the countdown in Update. It is set only once ReplayBegin has finished loading, and
		/// it is cleared when the time runs out, on Exit and on Repeat.
		/// </summary>
		protected bool _isReplaying;
		protected bool _winBattle;
		/// <summary>
		/// The BattleLog passed as Activate's argument. It supplies the replay URL, the user infos
		/// and the result-window numbers.
		/// </summary>
		protected BattleLog _battleLog;
		[MaterialWeakRef]
		public string attackerGuildMarkMatrial;
		[MaterialWeakRef]
		public string defenderGuildMarkMatrial;
		/// <summary>
		/// Material whose main texture is set to a guild logo by CreateGuildMarkMaterial.
		/// DestoryGuildMarkMaterial clears it.
		/// </summary>
		protected Material _guildMarkMaterial;
		/// <summary>
		/// Maps a troop, hero or building id to its destructible so that recorded commands can
		/// address it. Init empties it before each rebuild.
		/// </summary>
		protected Dictionary<string, IDestructible> _replayEntity = new Dictionary<string, IDestructible>();
		/// <summary>
		/// Keys of every scheduled command timer, kept so that DestroyAll can remove pending timers
		/// by key.
		/// </summary>
		private List<string> _replayTimerKeys = new List<string>();
		public PlayerData defenderPlayerData { get; set; }
		public PlayerData attackerPlayerData { get; set; }
		private Player.Guild.GuildTownType _guildTownType = Player.Guild.GuildTownType.NONE;
		public Player.Guild.GuildTownType guildTownType
		{
			get
			{
				return _guildTownType;
			}
			set
			{
				_guildTownType = value;
			}
		}
		/// <summary>
		/// Times are in seconds. Total time comes from the replay data, start time is Time.time
		/// when commands are scheduled, and Update recomputes the remaining time each frame.
		/// </summary>
		public float replayTotalTime { get; set; }
		public float replayRemainedTime { get; set; }
		public float replayStartTime { get; set; }
		/// <summary>
		/// Units are registered here when they are deployed. Activate initializes the map, and
		/// EndBattleCoroutine clears it before the result window opens.
		/// </summary>
		public TrackingMap trackMap = new TrackingMap();
		protected GameObject _goScenery;
		[GameObjectWeakRef]
		public string sceneryResourcePath = @"System/Bg/Scenery/Scenery_EnemySky";
		[GameObjectWeakRef]
		public string bgIslandCoverCloudResourcePath = @"System/Bg/BgIslandCoverCloud/BgIslandCoverCloud_GuildCloud";
		protected JEffect _compJEffect;
		[GameObjectWeakRef]
		public string jEffectResourcePath = "Effect/JEffect_Attack_Prefab";
		protected GameObject _goAudioController;
		[GameObjectWeakRef]
		public string audioResourcePath = "Audio/AudioController_Attack_Prefab";
		/// <summary>
		/// One audio controller instance per hero type, troop type or skill type. Each Create
		/// method skips keys that are already present, and DestroyAll destroys the instances and
		/// empties all three maps.
		/// </summary>
		protected Dictionary<string, GameObject> _dicHeroAudioController = new Dictionary<string, GameObject>();
		protected Dictionary<TroopType, GameObject> _dicTroopAudioController = new Dictionary<TroopType, GameObject>();
		protected Dictionary<SkillType, GameObject> _dicSkillAudioController = new Dictionary<SkillType, GameObject>();
		protected string _replayUrl;
		/// <summary>
		/// Raw text of the last successful download. RepeatInterval re-parses it so that a repeat
		/// needs no new request.
		/// </summary>
		private string replayData = string.Empty;

		/// <summary>
		/// Returns null for an unknown id instead of throwing, unlike the direct indexer lookups in
		/// RunReplayCommand.
		/// </summary>
		public IDestructible GetReplayEntity(string entityId)
		{
			if (_replayEntity.ContainsKey (entityId))
			{
				return _replayEntity [entityId];
			}
			return null;
		}

		/// <summary>
		/// Empties the entity map and the timer key list. SetupReplay adds heroes and buildings
		/// with Dictionary.Add, which throws on a duplicate key, so this must run before every
		/// rebuild; Activate and Repeat both call it first.
		/// </summary>
		public void Init()
		{
			_replayEntity.Clear ();
			_replayTimerKeys.Clear ();
		}

		/// <summary>
		/// Entry point for replay mode. With a null argument it only stores the backup and calls
		/// Init, without changing the game mode or starting any loading. Otherwise the argument is
		/// taken as a BattleLog, and the rest of the loading runs in the ActivateInterval
		/// coroutine.
		/// </summary>
		public virtual void Activate(Dictionary<string, object> myPlayerDataDic, object argument)
		{
			Main.instance.backButtonAction = null;
			Main.instance.currentReplayController = this;
			if (myPlayerDataDic != null)
			{
				_myPlayerDataDicBackup = myPlayerDataDic;
			}
			else
			{
				// No data was handed in, so the current player's own data is serialized as the
				// backup to restore on exit.
				_myPlayerDataDicBackup = Main.instance.myPlayerDataManager.playerData.Serialize ();
			}
			// Input is locked during loading only after the tutorial is complete. ReplayBegin
			// unlocks it under the same condition.
			if (Main.instance.myPlayerDataManager.isTutorialComplete)
			{
				JGUI.instance.isGameInputAllowed = false;
			}
			Init ();
			if (argument == null)
			{
				return;
			}
			_battleLog = (argument as BattleLog);
			// A non-empty replay URL in the ini settings replaces the URL stored in the battle
			// log.
			if (!string.IsNullOrEmpty (JWWW.instance.myIni.replayUrl))
			{
				_battleLog.replayURL = JWWW.instance.myIni.replayUrl;
			}
			_replayUrl = _battleLog.replayURL;
			Main.instance.gameMode = Main.GameModeType.REPLAY;
			Main.instance.gameModeLoadingState = Main.GameModeLoadingState.LOADING;
			trackMap.Init ();
			WindowManager.instance.PopAllWindow ();
			StartCoroutine (ActivateInterval ());
		}

		protected IEnumerator ActivateInterval()
		{
			// Setup waits for the download to finish; on failure _parsedReplayData is null
			// and SetupReplay decides what happens.
			yield return StartCoroutine (ParseReplayData ());
			StartCoroutine (ReplayBegin ());
		}

		/// <summary>
		/// Loading sequence. It frees windows and assets, builds the audio, camera, scenery and
		/// effects, rebuilds the battle through SetupReplay, creates the shot pools and the guild
		/// mark, then fades in, shows the replay HUD and schedules the recorded commands. The
		/// loading bar reports 20, 40, 60 and 100 percent along the way. If SetupReplay fails, the
		/// coroutine stops with the loading state still at LOADING and the error popup queued.
		/// </summary>
		protected virtual IEnumerator ReplayBegin()
		{
			GameQualityTable.GameQuailityRecord gameQuality = GameQualityTable.instance.GetGameQualityRecordByType (Settings.instance.gameQualityType);
			// On low-spec devices, or when the quality record or Main asks for it, hidden popups
			// and windows are destroyed before loading.
			if (JWWW.instance.myIni.lowSpec || gameQuality.clearWindowPopup || Main.instance.clearWindowPopup)
			{
				PopupManager.instance.DestroyInvisibleWindows ();
				WindowManager.instance.DestroyInvisibleWindows ();
			}
			// Unity defers Destroy to the end of the frame, so waiting one frame lets the
			// destroyed windows go before unused assets are unloaded.
			yield return null;
			yield return StartCoroutine (ResourceManager.instance.UnloadUnusedAssets ());
			CreateAudioController ();
			if (Settings.instance.music)
			{
				AudioController.PlayMusic ("BattleLobby", Settings.instance.musicVolume, 2f, 0f);
			}
			AudioController.SetCategoryVolume ("SFX", Settings.instance.soundVolume);
			yield return StartCoroutine (NguiController.instance.SetLoadingProgress (20f, string.Empty));
			// Activates the quarter-view camera with the scroll bounds from the config table.
			// CreateScenery reads this camera's zoom limits, so this call must come first.
			Main.instance.quarterMapSubController.Activate (null, ConfigDataTable.instance.scrollMinX, ConfigDataTable.instance.scrollMaxX, ConfigDataTable.instance.scrollMinZ, ConfigDataTable.instance.scrollMaxZ);
			CreateScenery ();
			CreateJEffect ();
			yield return StartCoroutine (NguiController.instance.SetLoadingProgress (40f, string.Empty));
			if (!SetupReplay (_parsedReplayData))
			{
				yield break;
			}
			yield return StartCoroutine (NguiController.instance.SetLoadingProgress (60f, string.Empty));
			// The shot pools and the guild mark read attackerPlayerData and defenderPlayerData,
			// which exist only after SetupReplay has succeeded.
			CreateHeroShot ();
			CreateTroopShot ();
			CreateBgShot ();
			CreateGuildMarkMaterial ();
			yield return StartCoroutine (NguiController.instance.SetLoadingProgress (100f, string.Empty));
			Main.instance.gameModeLoadingState = Main.GameModeLoadingState.LOAD_COMPLETE;
			WhiteInOut.instance.WhiteOut (0.5f);
			// Waits a little longer than the 0.5 second fade so that the screen is fully covered
			// before Update is enabled and the HUD is swapped.
			yield return new WaitForSeconds (0.51f);
			// Setting enabled lets Unity call Update again. Deactivate turns it back off.
			enabled = true;
			yield return StartCoroutine (NguiController.instance.DeactivateLoadingHud ());
			yield return StartCoroutine (ResourceManager.instance.UnloadUnusedAssets ());
			NguiController.instance.ActivateHud (NguiController.HudType.Replay);
			_replayHud = NguiController.instance.replayHud.GetComponent<ReplayHud> ();
			_replayHud.Init ();
			WhiteInOut.instance.WhiteIn (2f);
			if (Main.instance.myPlayerDataManager.isTutorialComplete)
			{
				JGUI.instance.isGameInputAllowed = true;
			}
			// The countdown starts here. SetupRecordedCommandsTimer then sets replayStartTime in
			// the same frame, so Update's first subtraction starts near zero.
			_isReplaying = true;
			if (Settings.instance.music)
			{
				if (!AudioController.IsPlaying("AttackMusic"))
				{
					AudioController.PlayMusic("AttackMusic", Settings.instance.musicVolume);
				}
			}
			SetupRecordedCommandsTimer ();
			if (Main.instance.myPlayerDataManager.isTutorialComplete)
			{
				JGUI.instance.isGameInputAllowed = true;
			}
		}

		/// <summary>
		/// Called from Update when the time runs out. It restores normal timer speed before the end
		/// sequence runs.
		/// </summary>
		private void EndBattle(object args)
		{
			TimerManager.instance.speed = 1f;
			StartCoroutine (EndBattleCoroutine ());
		}

		/// <summary>
		/// Puts every unit in its idle state, waits one second, clears the track map, and then
		/// opens the result window.
		/// </summary>
		private IEnumerator EndBattleCoroutine()
		{
			ChangeAniStateBattleEnd (_winBattle);
			yield return new WaitForSeconds (1f);
			trackMap.Clear ();
			CreateReplayResultUI ();
		}

		/// <summary>
		/// Plays the win or lose music and pushes the result window. Plundered amounts are taken as
		/// absolute values, and the available loot is the defender's plunderable total minus that
		/// amount. For example, 5000 plunderable gold and a logged plunder of -1200 gives 1200
		/// obtained and 3800 available. Without a battle log, the window receives default
		/// arguments.
		/// </summary>
		protected virtual void CreateReplayResultUI()
		{
			AudioController.StopMusic ();
			if (this._winBattle)
			{
				if (Settings.instance.music)
				{
					if (!AudioController.IsPlaying("Win"))
					{
						AudioController.PlayMusic("Win", Settings.instance.musicVolume);
					}
				}
			}
			else
			{
				if (Settings.instance.music)
				{
					if (!AudioController.IsPlaying("Lose"))
					{
						AudioController.PlayMusic("Lose", Settings.instance.musicVolume);
					}
				}
			}
			ReplayResultWindow.InitArguments initArguments = new ReplayResultWindow.InitArguments ();
			if (_battleLog != null)
			{
				initArguments.alreadyWin = this._battleLog.isWon;
				int lootGold = this.defenderPlayerData.bgData.totalPlunderableGold;
				int lootNectar = this.defenderPlayerData.bgData.totalPlunderableNectar;
				int lootAether = this.defenderPlayerData.bgData.totalPlunderableAether;
				int obtainedGold = Mathf.Abs (this._battleLog.plunderedGold);
				int obtainedNectar = Mathf.Abs (this._battleLog.plunderedNectar);
				int obtainedAether = Mathf.Abs (this._battleLog.plunderedAether);
				initArguments.attackUserName = this.attackerPlayerUserInfo.nickName;
				initArguments.attackUserLevel = this.attackerPlayerUserInfo.level;
				initArguments.attackUserChangedTrophy = this.attackerPlayerUserInfo.changedTrophy;
				initArguments.obtainedGold = obtainedGold;
				initArguments.obtainedNectar = obtainedNectar;
				initArguments.obtainedAether = obtainedAether;
				initArguments.attackUserGuildUid = this.attackerPlayerUserInfo.guildUid;
				initArguments.attackUserGuildName = this.attackerPlayerUserInfo.guildName;
				initArguments.attackUserGuildSymbol = this.attackerPlayerUserInfo.guildSymbol;
				initArguments.defenceUserName = this.defenderPlayerUserInfo.nickName;
				initArguments.defenceUserLevel = this.defenderPlayerUserInfo.level;
				initArguments.defenceUserChangedTrophy = this.defenderPlayerUserInfo.changedTrophy;
				initArguments.availableLootGold = lootGold - obtainedGold;
				initArguments.availableLootNectar = lootNectar - obtainedNectar;
				initArguments.availableLootAether = lootAether - obtainedAether;
				initArguments.defenceUserGuildUid = this.defenderPlayerUserInfo.guildUid;
				initArguments.defenceUserGuildName = this.defenderPlayerUserInfo.guildName;
				initArguments.defenceUserGuildSymbol = this.defenderPlayerUserInfo.guildSymbol;
				initArguments.deployedTroopObjectsCountByTroopType = this._battleLog.deployedTroopObjectsCountByTroopType;
				initArguments.deployedHeroInfoList = this._battleLog.deployedHeroInfoList;
				initArguments.destroyedRate = this._battleLog.destroyedRate;
				initArguments.starCount = this._battleLog.starsFromBattle;
			}
			// Clears the HUD before pushing the result window over the battlefield.
			NguiController.instance.ActivateHud (NguiController.HudType.None);
			WindowManager.instance.PushWindow<ReplayResultWindow> (initArguments, true);
		}

		/// <summary>
		/// Leaves replay mode. Resetting the speed to 1 undoes the speed of 0 that SetupReplay sets
		/// when the replay data is invalid, because that error popup also leads here through
		/// ReturnToBuildMode.
		/// </summary>
		public void Exit()
		{
			_isReplaying = false;
			TimerManager.instance.speed = 1f;
			StartCoroutine (ExitInterval ());
		}

		/// <summary>
		/// Shows the loading HUD, tears down every replay object, and then hands the backed-up
		/// player data to guild-war mode if that was the previous mode, or to build mode otherwise.
		/// </summary>
		protected virtual IEnumerator ExitInterval()
		{
			yield return StartCoroutine (NguiController.instance.ActivateLoadingHud (NguiController.LoadingType.BUILD, 0, true));
			WindowManager.instance.PopAllWindow ();
			DestroyAll ();
			Deactivate ();
			yield return null;
			if (Main.instance.prevGameMode == Main.GameModeType.GUILD_WAR)
			{
				Main.instance.guildWarController.Activate (_myPlayerDataDicBackup);
			}
			else
			{
				Main.instance.buildController.Activate (_myPlayerDataDicBackup, true);
			}
		}

		/// <summary>
		/// Disables Update, clears all TimerManager timers, turns off the camera controller, and
		/// destroys the replay HUD object when the quality record or Main asks for it.
		/// </summary>
		public void Deactivate()
		{
			Main.instance.gameModeLoadingState = Main.GameModeLoadingState.NONE;
			enabled = false;
			TimerManager.instance.Clear ();
			Main.instance.quarterMapSubController.Deactivate ();
			GameQualityTable.GameQuailityRecord gameQuality = GameQualityTable.instance.GetGameQualityRecordByType (Settings.instance.gameQualityType);
			if (gameQuality.clearHud || Main.instance.clearHud)
			{
				GameObject.Destroy (NguiController.instance.replayHud.gameObject);
			}
		}
		/// <summary>
		/// Removes the pending command timers first so that no recorded command fires while the
		/// objects are being destroyed. Then it destroys the scenery, units, buildings, effects,
		/// audio, shot pools, guild material and temporary trojan horse, and finally resets windows
		/// and HUD. The steps that read player data check for null data first.
		/// </summary>
		public virtual void DestroyAll()
		{
			foreach (string current in _replayTimerKeys)
			{
				TimerManager.instance.RemoveTimerItem (current);
			}
			DestroyScenery ();
			DestroyBgIslandCoverCloud ();
			DestroyTroopObjectGo ();
			DestroyHeroGo ();
			DestroyAllBgObjectGo ();
			DestroyJEffect ();
			DestroyAudioController ();
			DestroyHeroAudioController ();
			DestroySkillAudioController ();
			DestroyTroopAudioController ();
			DestroyHeroShot ();
			DestroyTroopShot ();
			DestroyBgShot ();
			DestoryGuildMarkMaterial ();
			DestroyTemporaryTrojanHorseTroop ();
			WindowManager.instance.PopAllWindow ();
			NguiController.instance.RemoveProgressBarAll ();
			NguiController.instance.ActivateHud (NguiController.HudType.None);
		}

		/// <summary>
		/// Places the scenery at the map center (MAP_WIDTH/2, 0, -MAP_HEIGHT/2), pushed back 35
		/// times along the camera position vector. Each moving plane inside it is given the
		/// camera's zoom limits and the camera itself, then rescaled to match the current zoom.
		/// </summary>
		protected void CreateScenery()
		{
			this._goScenery = (GameObject.Instantiate (ResourceManager.instance.LoadResource<GameObject> (sceneryResourcePath), new Vector3 (BgData.MAP_WIDTH * 0.5f, 0f, -BgData.MAP_HEIGHT * 0.5f) - QuarterMapSubController.QUATER_CAMERA_POS * 35f, Quaternion.Euler (0f, 0f, 0f)) as GameObject);
			Player.Component.Effect.Effect_MovingPlaneForOrthoCamera[] movingPlanes = this._goScenery.GetComponentsInChildren<Player.Component.Effect.Effect_MovingPlaneForOrthoCamera> ();
			Player.Component.Effect.Effect_MovingPlaneForOrthoCamera[] array = movingPlanes;
			for (int i = 0; i < array.Length; i++)
			{
				Player.Component.Effect.Effect_MovingPlaneForOrthoCamera movingPlane = array [i];
				movingPlane.minOrthographicSize = Main.instance.quarterMapSubController.orthographicSizeMin;
				movingPlane.maxOrthographicSize = Main.instance.quarterMapSubController.orthographicSizeMax;
				movingPlane.lookAtCamera = Main.instance.quarterMapSubController.quarterMapCamera;
				movingPlane.UpdateScale ();
			}
		}

		protected virtual void DestroyScenery()
		{
			GameObject gameObject = _goScenery;
			Destroy (gameObject);
			_goScenery = null;
		}

		/// <summary>
		/// Empty hook in this class. DestroyAll calls the matching destroy hook, so a subclass that
		/// overrides one can manage the cloud's lifetime.
		/// </summary>
		protected virtual void CreateBgIslandCoverCloud()
		{
		}

		protected virtual void DestroyBgIslandCoverCloud()
		{
		}

		/// <summary>
		/// If the prefab fails to load, no effect is created and _compJEffect stays null.
		/// </summary>
		protected void CreateJEffect()
		{
			GameObject gameObject = ResourceManager.instance.LoadResource<GameObject> (jEffectResourcePath);
			if (!gameObject)
			{
				return;
			}
			GameObject effectGo = Instantiate<GameObject> (gameObject);
			_compJEffect = effectGo.GetComponent<JEffect> ();
		}

		private void DestroyJEffect()
		{
			if (_compJEffect != null)
			{
				Destroy (_compJEffect.gameObject);
				_compJEffect = null;
			}
		}

		protected void CreateAudioController()
		{
			GameObject gameObject = ResourceManager.instance.LoadResource<GameObject> (audioResourcePath);
			if (!gameObject)
			{
				return;
			}
			_goAudioController = Instantiate<GameObject> (gameObject);
		}

		/// <summary>
		/// Stops every playing sound before the controller object goes away.
		/// </summary>
		private void DestroyAudioController()
		{
			AudioController.StopAll ();
			Destroy (_goAudioController);
			_goAudioController = null;
		}

		/// <summary>
		/// Creates at most one audio controller per hero type. A prefab that fails to load is not
		/// cached, so the next call for that type tries again. The format call has no arguments, so
		/// the path is just prefix, hero type and "_Prefab".
		/// </summary>
		protected void CreateHeroAudioController(BaseHeroObject baseHeroObject)
		{
			if (_dicHeroAudioController.Keys.Contains (baseHeroObject.heroProductTable.heroType))
			{
				return;
			}
			GameObject gameObject = null;
			string path = string.Format (_heroAudioControllerPath + baseHeroObject.heroProductTable.heroType + "_Prefab", new object[0]);
			GameObject prefab = ResourceManager.instance.LoadResource<GameObject> (path);
			if (!prefab)
			{
				return;
			}
			gameObject = (GameObject)Instantiate (prefab, new Vector3 (0f, 0f, 0f), Quaternion.Euler (0f, 0f, 0f));
			if (!gameObject)
			{
				return;
			}
			_dicHeroAudioController.Add (baseHeroObject.heroProductTable.heroType, gameObject);
		}

		private void DestroyHeroAudioController()
		{
			foreach (GameObject current in _dicHeroAudioController.Values)
			{
				Destroy (current);
			}
			_dicHeroAudioController.Clear ();
		}

		/// <summary>
		/// Same caching as the hero version, keyed by the type of the hero's current active skill.
		/// </summary>
		private void CreateSkillAudioController(BaseHeroObject baseHeroObject)
		{
			if (_dicSkillAudioController.Keys.Contains (baseHeroObject.currentHeroActiveSkillTable.skillType))
			{
				return;
			}
			GameObject gameObject = null;
			string path = string.Format (_skillAudioControllerPath + baseHeroObject.currentHeroActiveSkillTable.skillType + "_Prefab", new object[0]);
			GameObject prefab = ResourceManager.instance.LoadResource<GameObject> (path);
			if (!prefab)
			{
				return;
			}
			gameObject = (GameObject)Instantiate (prefab, new Vector3 (0f, 0f, 0f), Quaternion.Euler (0f, 0f, 0f));
			if (!gameObject)
			{
				return;
			}
			_dicSkillAudioController.Add (baseHeroObject.currentHeroActiveSkillTable.skillType, gameObject);
		}

		private void DestroySkillAudioController()
		{
			foreach (GameObject current in _dicSkillAudioController.Values)
			{
				Destroy (current);
			}
			_dicSkillAudioController.Clear ();
		}

		/// <summary>
		/// Each element of the sequence must be a TroopType, because the foreach casts every item
		/// to that type. Types that already have a controller are skipped.
		/// </summary>
		private void CreateTroopAudioController(IEnumerable troopTypes)
		{
			foreach (TroopType troopType in troopTypes)
			{
				if (_dicTroopAudioController.ContainsKey (troopType))
				{
				}
				else
				{
					GameObject gameObject = null;
					string path = string.Format (_troopAudioControllerPath + troopType + "_Prefab", new object[0]);
					GameObject prefab = ResourceManager.instance.LoadResource<GameObject> (path);
					if (!prefab)
					{
						return;
					}
					gameObject = (GameObject)Instantiate (prefab, new Vector3 (0f, 0f, 0f), Quaternion.Euler (0f, 0f, 0f));
					if (!gameObject)
					{
						return;
					}
					_dicTroopAudioController.Add (troopType, gameObject);
				}
			}
		}

		/// <summary>
		/// Single-type version, called from CreateTroopGoWithEffect each time a troop is deployed.
		/// Repeated deploys of the same type reuse the first controller.
		/// </summary>
		public void CreateTroopAudioController(TroopType troopType)
		{
			if (_dicTroopAudioController.ContainsKey (troopType))
			{
				return;
			}
			GameObject gameObject = ResourceManager.instance.LoadResource<GameObject> (_troopAudioControllerPath + troopType + "_Prefab");
			if (gameObject == null)
			{
				return;
			}
			GameObject audioGo = (GameObject)Instantiate (gameObject, new Vector3 (0f, 0f, 0f), Quaternion.Euler (0f, 0f, 0f));
			if (audioGo == null)
			{
				return;
			}
			_dicTroopAudioController.Add (troopType, audioGo);
		}

		private void DestroyTroopAudioController()
		{
			foreach (GameObject current in _dicTroopAudioController.Values)
			{
				Destroy (current);
			}
			_dicTroopAudioController.Clear ();
		}

		/// <summary>
		/// Creates a pool of one projectile, keyed by shot name, for each attacker hero, defender
		/// hero and guardian whose product table has a shot prefab path. Both player datas must
		/// already exist.
		/// </summary>
		protected void CreateHeroShot()
		{
			foreach (HeroObject current in attackerPlayerData.heroData.heroObjects)
			{
				if (string.IsNullOrEmpty (current.heroProductTable.shotPrefabFullPath))
				{
				}
				else
				{
					JPool.instance.CreatePool (ResourceManager.instance.LoadResource<GameObject> (current.heroProductTable.shotPrefabFullPath), current.heroProductTable.shotName, 1, true, false);
				}
			}
			foreach (HeroObject defenderHero in defenderPlayerData.heroData.heroObjects)
			{
				if (string.IsNullOrEmpty (defenderHero.heroProductTable.shotPrefabFullPath))
				{
				}
				else
				{
					JPool.instance.CreatePool (ResourceManager.instance.LoadResource<GameObject> (defenderHero.heroProductTable.shotPrefabFullPath), defenderHero.heroProductTable.shotName, 1, true, false);
				}
			}
			foreach (GuardianHeroObject guardianHero in defenderPlayerData.heroData.guardianHeroObjects)
			{
				if (string.IsNullOrEmpty (guardianHero.heroProductTable.shotPrefabFullPath))
				{
				}
				else
				{
					JPool.instance.CreatePool (ResourceManager.instance.LoadResource<GameObject> (guardianHero.heroProductTable.shotPrefabFullPath), guardianHero.heroProductTable.shotName, 1, true, false);
				}
			}
		}

		/// <summary>
		/// Deletes the hero shot pools by shot name. Attacker heroes count only when they have a
		/// temple id and a sleepStartTime of zero, and defender heroes only when they have a temple
		/// id. Nothing happens unless both player datas exist.
		/// </summary>
		private void DestroyHeroShot()
		{
			if (attackerPlayerData == null || defenderPlayerData == null)
			{
				return;
			}
			foreach (HeroObject current in attackerPlayerData.heroData.heroObjects)
			{
				if (string.IsNullOrEmpty (current.heroProductTable.shotPrefabFullPath) || string.IsNullOrEmpty (current.currentBgHeroTempleId) || current.sleepStartTime != 0L)
				{
				}
				else
				{
					JPool.instance.DeletePool (current.heroProductTable.shotName);
				}
			}
			foreach (HeroObject defenderHero in defenderPlayerData.heroData.heroObjects)
			{
				if (string.IsNullOrEmpty (defenderHero.heroProductTable.shotPrefabFullPath) || string.IsNullOrEmpty (defenderHero.currentBgHeroTempleId))
				{
				}
				else
				{
					JPool.instance.DeletePool (defenderHero.heroProductTable.shotName);
				}
			}
			foreach (GuardianHeroObject guardianHero in defenderPlayerData.heroData.guardianHeroObjects)
			{
				if (guardianHero == null || string.IsNullOrEmpty (guardianHero.heroProductTable.shotPrefabFullPath))
				{
				}
				else
				{
					if (JPool.instance != null)
					{
						JPool.instance.DeletePool (guardianHero.heroProductTable.shotName);
					}
				}
			}
		}

		/// <summary>
		/// Gathers the attacker's regular, trojan-horse and donation troops plus the defender's
		/// donation troops, then creates a projectile pool of 20 for each one that has a shot
		/// prefab. Troops without a product table are skipped.
		/// </summary>
		protected void CreateTroopShot()
		{
			List<TroopObject> list = new List<TroopObject> ();
			foreach (TroopObject current in attackerPlayerData.troopData.troopObjects)
			{
				list.Add (current);
			}
			foreach (TroopObject trojanHorseTroop in attackerPlayerData.troopData.troopObjectsInTrojanHorse)
			{
				list.Add (trojanHorseTroop);
			}
			foreach (TroopObject attackerDonationTroop in attackerPlayerData.troopData.troopObjectsListInDonation)
			{
				list.Add (attackerDonationTroop);
			}
			foreach (TroopObject defenderDonationTroop in defenderPlayerData.troopData.troopObjectsListInDonation)
			{
				list.Add (defenderDonationTroop);
			}
			foreach (TroopObject troopObject in list)
			{
				if (troopObject.troopProductTable == null || string.IsNullOrEmpty (troopObject.troopProductTable.shotPrefabFullPath))
				{
				}
				else
				{
					JPool.instance.CreatePool (ResourceManager.instance.LoadResource<GameObject> (troopObject.troopProductTable.shotPrefabFullPath), troopObject.troopProductTable.shotName, 20, true, false);
				}
			}
		}

		/// <summary>
		/// Deletes shot pools for the attacker's troops and deployed troops. Each group is skipped
		/// when the attacker data is null.
		/// </summary>
		private void DestroyTroopShot()
		{
			if (this.attackerPlayerData != null)
			{
				foreach (TroopObject current in this.attackerPlayerData.troopData.troopObjects)
				{
					if (current.troopProductTable == null || string.IsNullOrEmpty (current.troopProductTable.shotPrefabFullPath))
					{
					}
					else
					{
						JPool.instance.DeletePool (current.troopProductTable.shotName);
					}
				}
			}
			if (this.attackerPlayerData != null)
			{
				foreach (TroopObject deployedTroop in this.attackerPlayerData.troopData.deployedTroopObjects)
				{
					if (deployedTroop.troopProductTable == null || string.IsNullOrEmpty (deployedTroop.troopProductTable.shotPrefabFullPath))
					{
					}
					else
					{
						JPool.instance.DeletePool (deployedTroop.troopProductTable.shotName);
					}
				}
			}
		}

		/// <summary>
		/// Every shootable defender building gets a projectile pool of 20, keyed by its shot name.
		/// </summary>
		protected void CreateBgShot()
		{
			List<BgObject> shootableBgObjects = defenderPlayerData.bgData.GetShootableBgObjects ();
			foreach (BgObject current in shootableBgObjects)
			{
				JPool.instance.CreatePool (ResourceManager.instance.LoadResource<GameObject> (current.bgProductTable.shotPrefabFullPath), current.bgProductTable.shotName, 20, true, false);
			}
		}

		private void DestroyBgShot()
		{
			if (defenderPlayerData != null)
			{
				List<BgObject> shootableBgObjects = this.defenderPlayerData.bgData.GetShootableBgObjects ();
				foreach (BgObject current in shootableBgObjects)
				{
					JPool.instance.DeletePool (current.bgProductTable.shotName);
				}
			}
		}

		/// <summary>
		/// Death callback handed to troop, hero and building creation. A non-external troop leaves
		/// a troop tomb and a hero leaves a hero tomb; any other object, such as a building, leaves
		/// nothing.
		/// </summary>
		protected void CheckGameOver(object destroyedObject)
		{
			if (destroyedObject is TroopObject && !(destroyedObject as TroopObject).isExternal)
			{
				this.CreateTomb ((destroyedObject as TroopObject).position, false);
				return;
			}
			if (destroyedObject is HeroObject)
			{
				this.CreateTomb ((destroyedObject as HeroObject).position, true);
				return;
			}
		}

		/// <summary>
		/// Uses the first level-1 entry in the tomb search list. The world position is converted to
		/// a tile, and a tomb is created only when that tile is empty, so a unit that dies on an
		/// occupied tile leaves no tomb. With no level-1 tomb entry, nothing is created.
		/// </summary>
		private void CreateTomb(Vector3 position, bool isTombForHero)
		{
			int tombLevel = 1;
			List<BgProductTable> bgProductTableListBySearchType = BgTable.instance.bgProductTablesForSearch[BgType.TOMB];
			BgProductTable bgProductTable = null;
			for (int i = 0; i < bgProductTableListBySearchType.Count; i++)
			{
				if (bgProductTableListBySearchType [i].level == tombLevel)
				{
					bgProductTable = bgProductTableListBySearchType [i];
					break;
				}
			}
			if (bgProductTable == null)
			{
				return;
			}
			IntVector2 tilePos = defenderPlayerData.bgData.ConvertPosToTilePos (position);
			BgTileObject tile = defenderPlayerData.bgData.GetTile (tilePos.x, tilePos.y);
			if (tile == null)
			{
				tile = defenderPlayerData.bgData.CreateNewBgTileObject (bgProductTable, tilePos, false, true);
				(tile as BgTomb).isTombOwnerHero = isTombForHero;
			}
		}

		/// <summary>
		/// Switches every attacker troop and hero, every defender hero and every attackable
		/// defender building to idle.
		/// </summary>
		private void ChangeAniStateBattleEnd(bool isDefenderWin)
		{
			attackerPlayerData.troopData.ChangeIdleAllTroop (true);
			attackerPlayerData.heroData.ChangAniStateIdleAllHero (true, true);
			defenderPlayerData.heroData.ChangAniStateIdleAllHero (false, true);
			defenderPlayerData.bgData.ChangeIdleAllAttackableBg (true);
		}

		/// <summary>
		/// Restarts the same replay. A heartbeat is sent, the countdown stops, and Init empties the
		/// entity map before the rebuild re-adds everything.
		/// </summary>
		public void Repeat()
		{
			NetworkManager.instance.RequestHeartBeat (null);
			this._isReplaying = false;
			this.Init ();
			base.StartCoroutine (RepeatInterval ());
		}

		/// <summary>
		/// Tears down like ExitInterval but stays in replay mode. If cached replay text exists it
		/// is parsed again; otherwise the previous parsed data is reused. ReplayBegin then rebuilds
		/// the battle from scratch.
		/// </summary>
		private IEnumerator RepeatInterval()
		{
			yield return base.StartCoroutine (NguiController.instance.ActivateLoadingHud (NguiController.LoadingType.ATTACK, 0, true));
			WindowManager.instance.PopAllWindow ();
			NguiController.instance.RemoveProgressBarAll ();
			NguiController.instance.ActivateHud (NguiController.HudType.None);
			DestroyAll ();
			Deactivate ();
			yield return null;
			if (!string.IsNullOrEmpty (this.replayData))
			{
				this._parsedReplayData = ReplayManager.instance.GetReplayData (this.replayData);
			}
			base.StartCoroutine (ReplayBegin ());
		}

		/// <summary>
		/// Calls ArrangeWall on the four orthogonal neighbours. For a wall at (10,5) that is
		/// (10,4), (11,5), (10,6) and (9,5).
		/// </summary>
		private void ArrangeDestroyedWall(BgWall bgWall)
		{
			ArrangeWall (bgWall.tileCoord.x, bgWall.tileCoord.y - 1);
			ArrangeWall (bgWall.tileCoord.x + 1, bgWall.tileCoord.y);
			ArrangeWall (bgWall.tileCoord.x, bgWall.tileCoord.y + 1);
			ArrangeWall (bgWall.tileCoord.x - 1, bgWall.tileCoord.y);
		}

		/// <summary>
		/// Empty tiles, tiles that aren't walls, dead walls and walls without a component are all
		/// skipped.
		/// </summary>
		private void ArrangeWall(int x, int y)
		{
			BgTileObject tile = this.defenderPlayerData.bgData.GetTile (x, y);
			if (tile == null)
			{
				return;
			}
			if (tile.bgType == BgType.WALL)
			{
				BgWall bgWall = tile as BgWall;
				if (bgWall.isAlive && !(bgWall.compBgWall == null))
				{
					bgWall.compBgWall.Arrange ();
				}
			}
		}

		/// <summary>
		/// _replayUrl must be non-null here, because Length is read on it directly. The WWW request
		/// is disposed by the using block on every exit path.
		/// </summary>
		private IEnumerator ParseReplayData()
		{
			// An empty URL or a download error ends without parsing. That leaves
			// _parsedReplayData null, which SetupReplay treats as invalid data.
			this._parsedReplayData = null;
			if (this._replayUrl.Length == 0)
			{
				yield break;
			}
			using (WWW www = new WWW (this._replayUrl))
			{
				yield return www;
				if (www.error != null)
				{
					yield break;
				}
				// The raw text is kept before parsing so that Repeat can parse it again later.
				this.replayData = www.text;
				this._parsedReplayData = ReplayManager.instance.GetReplayData (www.text);
			}
		}

		/// <summary>
		/// Button handler for the invalid-data popup. It removes the popup from the queue and then
		/// leaves replay mode.
		/// </summary>
		protected void ReturnToBuildMode(object arg)
		{
			PopupManager.instance.Dequeue ();
			this.Exit ();
		}

		/// <summary>
		/// With null data, it freezes TimerManager at speed 0, queues an error popup whose button
		/// exits, and returns false. Otherwise it builds attacker and defender user infos and
		/// player data from the log and the replay, links the two sides, creates and registers all
		/// units and buildings, and returns true.
		/// </summary>
		protected virtual bool SetupReplay(ReplayData parsedReplayData)
		{
			if (parsedReplayData == null)
			{
				TimerManager.instance.speed = 0f;
				SystemOneButtonPopup.InitArguments initArguments = new SystemOneButtonPopup.InitArguments ();
				initArguments.resourceType = BasePopup.ResourceType.NONE;
				initArguments.titleText = LocalizationSystem.LocalizationTable.instance.GetString (LocalizationSystem.LocalizationType.ReplayError_Title);
				initArguments.descText = LocalizationSystem.LocalizationTable.instance.GetString (LocalizationSystem.LocalizationType.ReplayError_InvalidReplayData);
				initArguments.resourceType = BasePopup.ResourceType.NONE;
				initArguments.buttonText = LocalizationSystem.LocalizationTable.instance.GetString (LocalizationSystem.LocalizationType.Popup_Confirm);
				initArguments.buttonClickHandler = new SystemOneButtonPopup.OneButtonClickDelegate (ReturnToBuildMode);
				PopupManager.instance.Enqueue<SystemOneButtonPopup> (initArguments, BasePopup.PopupType.SYSTEM);
				return false;
			}
			// Total playback length comes from the recorded battle time, and the remaining time
			// starts full.
			this.replayTotalTime = parsedReplayData.battleTimeInSeconds;
			this.replayRemainedTime = this.replayTotalTime;
			BattleLog.ReplayUserInfo defenderInfo;
			BattleLog.ReplayUserInfo attackerInfo;
			// The log's publisher is the defender on a defense log and the attacker otherwise. The
			// other side is built from the enemy fields with the trophy change negated. On a
			// defense log with an acquiredTrophy of 12, the defender shows +12 and the attacker
			// -12.
			if (this._battleLog.isDefenseLog)
			{
				attackerInfo = new BattleLog.ReplayUserInfo ();
				attackerInfo.nickName = this._battleLog.enemyNickname;
				attackerInfo.level = this._battleLog.enemyLevel;
				attackerInfo.id = this._battleLog.enemyUid;
				attackerInfo.trophy = this._battleLog.enemyTrohpy;
				attackerInfo.changedTrophy = -this._battleLog.acquiredTrophy;
				attackerInfo.guildUid = this._battleLog.enemyGuildUid;
				attackerInfo.guildName = this._battleLog.enemyGuildName;
				attackerInfo.guildSymbol = this._battleLog.enemyGuildSymbol;
				defenderInfo = this._battleLog.publisherInfo;
				defenderInfo.trophy = this._battleLog.myTrohpy;
				defenderInfo.changedTrophy = this._battleLog.acquiredTrophy;
			}
			else
			{
				attackerInfo = this._battleLog.publisherInfo;
				attackerInfo.trophy = this._battleLog.myTrohpy;
				attackerInfo.changedTrophy = this._battleLog.acquiredTrophy;
				defenderInfo = new BattleLog.ReplayUserInfo ();
				defenderInfo.nickName = this._battleLog.enemyNickname;
				defenderInfo.level = this._battleLog.enemyLevel;
				defenderInfo.id = this._battleLog.enemyUid;
				defenderInfo.trophy = this._battleLog.enemyTrohpy;
				defenderInfo.changedTrophy = -this._battleLog.acquiredTrophy;
				defenderInfo.guildUid = this._battleLog.enemyGuildUid;
				defenderInfo.guildName = this._battleLog.enemyGuildName;
				defenderInfo.guildSymbol = this._battleLog.enemyGuildSymbol;
			}
			this.attackerPlayerUserInfo = attackerInfo;
			this.defenderPlayerUserInfo = defenderInfo;
			this.defenderPlayerData = new PlayerData (this.defenderPlayerUserInfo.id, false);
			this.defenderPlayerData.basicData.nickname = this.defenderPlayerUserInfo.nickName;
			// Only the sections present in the replay are put into the dictionary passed to
			// DeserializeReplay.
			Dictionary<string, object> defenderDic = new Dictionary<string, object> ();
			if (parsedReplayData.defenderHeroData != null)
			{
				defenderDic ["heroData"] = parsedReplayData.defenderHeroData;
			}
			if (parsedReplayData.defenderBgData != null)
			{
				defenderDic ["bgData"] = parsedReplayData.defenderBgData;
			}
			if (parsedReplayData.defenderTroopData != null)
			{
				defenderDic ["troopData"] = parsedReplayData.defenderTroopData;
			}
			// Seeds a level of 1 for the first 18 TroopType values before the defender data is
			// deserialized.
			for (int i = 0; i < 18; i++)
			{
				this.defenderPlayerData.troopData.troopLevels.Add ((TroopType)(i), 1);
			}
			this.defenderPlayerData.DeserializeReplay (defenderDic);
			this.defenderPlayerData.heroData.ResetGamePlayData ();
			this.defenderPlayerData.bgData.ResetGamePlayData ();
			this.defenderPlayerData.heroData.ArrangeData ();
			// The plunder ratios and the resource calculation time are set before
			// bgData.ArrangeData runs, and only when a battle log exists.
			if (this._battleLog != null)
			{
				this.defenderPlayerData.bgData.SetPlunderableRatio (this._battleLog.resourcePlunderableRatio, this._battleLog.storagePlunderableRatio, this._battleLog.townhallPlunderableRatio);
				this.defenderPlayerData.bgData.SetResourceCalculationTime (this._battleLog.battleStartTime);
			}
			this.defenderPlayerData.bgData.ArrangeData ();
			this.attackerPlayerData = new PlayerData (this.attackerPlayerUserInfo.id, true);
			this.attackerPlayerData.basicData.nickname = this.attackerPlayerUserInfo.nickName;
			Dictionary<string, object> attackerDic = new Dictionary<string, object> ();
			if (parsedReplayData.attackerTroopData != null)
			{
				attackerDic ["troopData"] = parsedReplayData.attackerTroopData;
			}
			if (parsedReplayData.attackerHeroData != null)
			{
				attackerDic ["heroData"] = parsedReplayData.attackerHeroData;
			}
			this.attackerPlayerData.DeserializeReplay (attackerDic);
			this.attackerPlayerData.basicData.feverMode = parsedReplayData.feverMode;
			// Guild data is deserialized from the same attacker dictionary. Guild buffs are then
			// applied only when the replay includes them.
			Player.Guild.GuildData guildData = new Player.Guild.GuildData (this.attackerPlayerData);
			guildData.Deserialize (attackerDic);
			guildData.ArrangeData ();
			this.attackerPlayerData.SetGuildData (guildData);
			if (parsedReplayData.attackerGuildBuffData != null)
			{
				SetupGuildDataWithGuildBuff (this.attackerPlayerData.guildData, parsedReplayData.attackerGuildBuffData);
			}
			this.attackerPlayerData.troopData.ResetGamePlayData ();
			this.attackerPlayerData.heroData.ResetGamePlayData ();
			this.attackerPlayerData.troopData.ArrangeData ();
			this.attackerPlayerData.heroData.ArrangeData ();
			// Each side's enemyPlayerData points at the other before any unit game objects are
			// created.
			this.defenderPlayerData.enemyPlayerData = this.attackerPlayerData;
			this.attackerPlayerData.enemyPlayerData = this.defenderPlayerData;
			// A temporary trojan horse, if one is needed, is added before CreateAllTroopGo runs.
			SetupTrojanHorse ();
			// Attacker troops get CheckGameOver as their death callback. Every troop group is then
			// registered by id, and RegisterEntity ignores ids already present.
			this.attackerPlayerData.troopData.CreateAllTroopGo (Vector3.zero, new CallbackTroopObjectDelegate (this.CheckGameOver), TroopRaceType.HUMAN, false);
			foreach (TroopObject current in this.attackerPlayerData.troopData.troopObjects)
			{
				this.RegisterEntity (current);
			}
			foreach (TroopObject trojanHorseTroop in this.attackerPlayerData.troopData.troopObjectsInTrojanHorse)
			{
				this.RegisterEntity (trojanHorseTroop);
			}
			foreach (TroopObject attackerDonationTroop in this.attackerPlayerData.troopData.troopObjectsListInDonation)
			{
				this.RegisterEntity (attackerDonationTroop);
			}
			// Defender donation troops are created with no death callback, unlike the attacker's
			// troops.
			this.defenderPlayerData.troopData.CreateDonationTroopGo (Vector3.zero, null, TroopRaceType.HUMAN, false, true);
			foreach (TroopObject defenderDonationTroop in this.defenderPlayerData.troopData.troopObjectsListInDonation)
			{
				this.RegisterEntity (defenderDonationTroop);
			}
			// Only heroes whose ids appear in deployedHeroObjectIds get a game object. Every
			// attacker hero is still added to the entity map, possibly with a null component, and
			// a duplicate hero id makes Add throw.
			foreach (HeroObject attackerHero in this.attackerPlayerData.heroData.heroObjects)
			{
				bool isDeployed = false;
				for (int j = 0; j < parsedReplayData.deployedHeroObjectIds.Count; j++)
				{
					if (attackerHero.id == parsedReplayData.deployedHeroObjectIds [j])
					{
						isDeployed = true;
						break;
					}
				}
				if (isDeployed)
				{
					this.CreateHeroObjectGo (attackerHero);
				}
				this._replayEntity.Add (attackerHero.id, attackerHero.compHeroObject);
			}
			// Buildings are created first, then each is added by id. The as-cast stores null for a
			// building that doesn't implement IDestructible.
			this.CreateAllBgObjectGo ();
			foreach (BgObject bgObject in this.defenderPlayerData.bgData.GetAllBgObjectsToList())
			{
				this._replayEntity.Add (bgObject.id, bgObject as IDestructible);
			}
			// Defender heroes come last because they are placed at their temple building's center
			// point, which needs the building game objects.
			this.CreateDefenderHeroObjectGo ();
			return true;
		}

		/// <summary>
		/// Marks the playback start for Update, then schedules one timer per recorded command. The
		/// delay is converted to milliseconds and truncated, so 2.5015 seconds becomes 2501 ms.
		/// With no commands, only the start time is set.
		/// </summary>
		protected void SetupRecordedCommandsTimer()
		{
			this.replayStartTime = Time.time;
			if (this._parsedReplayData.replayCommands == null || this._parsedReplayData.replayCommands.Count == 0)
			{
				return;
			}
			foreach (ReplayCommandBase current in this._parsedReplayData.replayCommands)
			{
				string timerKey = this.GetTimerKey ();
				TimerManager.instance.AddTimerItem (TimerManager.TimerType.LocalGameTime, timerKey, new TimerManager.InvokeDelegate (this.OnRunReplayCommand), current, (int)(current.waitTimeInSeconds * 1000f));
				this._replayTimerKeys.Add (timerKey);
			}
		}

		/// <summary>
		/// Timer callback. Arguments that aren't a ReplayCommandBase are ignored.
		/// </summary>
		private void OnRunReplayCommand(object arg)
		{
			ReplayCommandBase replayCommandBase = arg as ReplayCommandBase;
			if (replayCommandBase != null)
			{
				replayCommandBase.Execute ();
			}
		}

		/// <summary>
		/// Produces "ReplayTimer_1", "ReplayTimer_2" and so on. The counter only ever increases, so
		/// keys never repeat within this controller.
		/// </summary>
		private string GetTimerKey()
		{
			string prefix = "ReplayTimer_";
			int timerCount = this._timerCount + 1;
			this._timerCount = timerCount;
			return prefix + timerCount;
		}

		/// <summary>
		/// The first registration of an id wins, and it maps the id to the troop's component.
		/// </summary>
		public void RegisterEntity(TroopObject troopObject)
		{
			if (this._replayEntity.ContainsKey (troopObject.id))
			{
				return;
			}
			this._replayEntity.Add (troopObject.id, troopObject.compTroopObject);
		}

		/// <summary>
		/// When the attacker has trojan horse housing space but no deployable trojan horse, one is
		/// created at the current level so that recorded commands can address it.
		/// DestroyTemporaryTrojanHorseTroop removes troops of that type during teardown.
		/// </summary>
		protected void SetupTrojanHorse()
		{
			if (this.attackerPlayerData.troopData.trojanHorseHousingSpace > 0 && this.attackerPlayerData.troopData.GetDeployableTroopObjectCount (TroopType.TROJANHORSE) <= 0)
			{
				TroopProductTable currentLevelTroopProductTable = this.attackerPlayerData.troopData.GetCurrentLevelTroopProductTable (TroopType.TROJANHORSE);
				if (currentLevelTroopProductTable != null)
				{
					this.attackerPlayerData.troopData.CreateNewTroopObject (currentLevelTroopProductTable, true, false, new Vector3 (0f, 0f, 0f), false, true);
				}
			}
		}

		private void DestroyTemporaryTrojanHorseTroop()
		{
			if (this.attackerPlayerData != null && this.attackerPlayerData.troopData.GetDeployableTroopObjectCount (TroopType.TROJANHORSE) > 0)
			{
				this.attackerPlayerData.troopData.DeleteTroopByType (TroopType.TROJANHORSE);
			}
		}

		/// <summary>
		/// Timer callback for a ReplayItem. The argument must be a ReplayItem, because its fields
		/// are read without a null check.
		/// </summary>
		private void OnStartReplayItem(object arg)
		{
			ReplayController.ReplayItem replayItem = arg as ReplayController.ReplayItem;
			this.RunReplayCommand (replayItem.command, replayItem.arg);
		}

		/// <summary>
		/// Dispatches a command by its argument dictionary. The dictionary indexer throws
		/// KeyNotFoundException for any id that was never registered, so every entityId, targetId
		/// and attackerId must be in _replayEntity. A command that matches no branch does nothing.
		/// </summary>
		private void RunReplayCommand(ReplayCommand command, Dictionary<string, object> arg)
		{
			string entityId = arg.GetString ("entityId");
			IDestructible destructible = this._replayEntity [entityId];
			// DEPLOY reads the x, y and z keys and chooses the troop or hero deploy path based on
			// the component type.
			if (command == ReplayCommand.DEPLOY)
			{
				Vector3 deployPosition = Vector3.zero;
				deployPosition.x = arg.GetFloat ("x");
				deployPosition.y = arg.GetFloat ("y");
				deployPosition.z = arg.GetFloat ("z");
				if (destructible is Player.Component.CompTroopObject)
				{
					this.DeployTroop (deployPosition, (destructible as Player.Component.CompTroopObject).troopObject);
					return;
				}
				if (destructible is Player.Component.CompHeroObject)
				{
					this.DeployHero (deployPosition, (destructible as Player.Component.CompHeroObject).baseHeroObject);
					return;
				}
			}
			else
			{
				// DESTRUCT destroys the entity directly, with no damage step.
				if (command == ReplayCommand.DESTRUCT)
				{
					destructible.Destruct ();
					return;
				}
				// MOVE forces the recorded path and target onto the unit, then fires FOUND_TARGET
				// so that its state machine follows that path instead of searching.
				if (command == ReplayCommand.MOVE)
				{
					string moveTargetId = arg.GetString ("targetId");
					IDestructible moveTarget = this._replayEntity [moveTargetId];
					// Buildings can't move, so a MOVE for one is dropped once the target lookup
					// has succeeded.
					if (destructible is BgObject)
					{
						return;
					}
					List<Vector3> list = arg.GetObject ("path") as List<Vector3>;
					(destructible as Player.Component.Interface.ICompMovable).ForcePath (list);
					(destructible as Player.Component.Interface.ICompFindTarget).SetTarget (moveTarget);
					if (destructible is Player.Component.CompTroopObject)
					{
						(destructible as Player.Component.CompTroopObject).fsm.PerformTransition (TroopTransitionType.FOUND_TARGET, true);
						return;
					}
					if (destructible is Player.Component.CompHeroObject)
					{
						(destructible as Player.Component.CompHeroObject).fsm.PerformTransition (HeroTransitionType.FOUND_TARGET, true);
						return;
					}
				}
				else
				{
					// ATTACK sets the target and fires REPLAY_ATTACK for units. A defense building
					// only gets the target set.
					if (command == ReplayCommand.ATTACK)
					{
						string attackTargetId = arg.GetString ("targetId");
						IDestructible target = this._replayEntity [attackTargetId];
						if (destructible is Player.Component.CompTroopObject)
						{
							(destructible as Player.Component.Interface.ICompFindTarget).SetTarget (target);
							(destructible as Player.Component.CompTroopObject).fsm.PerformTransition (TroopTransitionType.REPLAY_ATTACK, true);
							return;
						}
						if (destructible is Player.Component.CompHeroObject)
						{
							(destructible as Player.Component.Interface.ICompFindTarget).SetTarget (target);
							(destructible as Player.Component.CompHeroObject).fsm.PerformTransition (HeroTransitionType.REPLAY_ATTACK, true);
							return;
						}
						if (destructible is BgObject && (destructible as BgObject).compBgObject is Player.Bg.CompBgDefense)
						{
							((destructible as BgObject).compBgObject as Player.Bg.CompBgDefense).SetTarget (target);
							return;
						}
					}
					else
					{
						// DAMAGE applies the recorded amount at the recorded hit point, crediting
						// the registered attacker.
						if (command == ReplayCommand.DAMAGE)
						{
							string attackerId = arg.GetString ("attackerId");
							IDestructible attacker = this._replayEntity [attackerId];
							int damage = arg.GetInt ("damage");
							Vector3 hitPosition = Vector3.zero;
							hitPosition.x = arg.GetFloat ("x");
							hitPosition.y = arg.GetFloat ("y");
							hitPosition.z = arg.GetFloat ("z");
							destructible.Damage (damage, hitPosition, attacker);
							return;
						}
						// HEROSKILL applies only to hero components. It fires the skill with the
						// given index at the given point and then shakes the camera once.
						if (command == ReplayCommand.HEROSKILL && destructible is Player.Component.CompHeroObject)
						{
							Vector3 skillPosition = Vector3.zero;
							skillPosition.x = arg.GetFloat ("x");
							skillPosition.y = arg.GetFloat ("y");
							skillPosition.z = arg.GetFloat ("z");
							int skillIndex = arg.GetInt ("index");
							(destructible as Player.Component.CompHeroObject).UseActiveSkill (skillPosition, skillIndex);
							Main.instance.quarterMapSubController.ShakeCamera (true, WrapMode.Once);
							return;
						}
					}
				}
			}
		}

		/// <summary>
		/// A troop flagged isMine is deployed through the attacker's troop data and any other troop
		/// through the defender's. Its game object is then activated at the position with a zero
		/// facing direction.
		/// </summary>
		public void DeployTroop(Vector3 worldPos, TroopObject troopObject)
		{
			if (troopObject == null)
			{
				return;
			}
			Vector3 deployPos = worldPos;
			if (troopObject.isMine)
			{
				this.attackerPlayerData.troopData.DeployExternalTroopObject (troopObject);
			}
			else
			{
				this.defenderPlayerData.troopData.DeployExternalTroopObject (troopObject);
			}
			bool isCreated = this.CreateTroopGoWithEffect (troopObject, deployPos, Vector3.zero);
			if (!isCreated)
			{
				return;
			}
		}

		/// <summary>
		/// Same as the overload above, but the caller supplies the facing direction.
		/// </summary>
		public void DeployTroop(Vector3 position, Vector3 direction, TroopObject troopObject)
		{
			if (troopObject == null)
			{
				return;
			}
			if (troopObject.isMine)
			{
				this.attackerPlayerData.troopData.DeployExternalTroopObject (troopObject);
			}
			else
			{
				this.defenderPlayerData.troopData.DeployExternalTroopObject (troopObject);
			}
			bool isCreated = this.CreateTroopGoWithEffect (troopObject, position, direction);
			if (!isCreated)
			{
				return;
			}
		}

		/// <summary>
		/// Turns the hero toward the map center (MAP_WIDTH/2, 0, -MAP_HEIGHT/2) from the deploy
		/// point. The hero is shown, reset to LOST_TARGET and registered in the track map only if
		/// its game object exists. HeroData.DeployHero is called even without one, and a HeroObject
		/// always gets its sleepStartTime set to the current server time. The method returns true
		/// in every case.
		/// </summary>
		public bool DeployHero(Vector3 worldPos, BaseHeroObject baseHeroObject)
		{
			Vector3 deployPos = worldPos;
			Vector3 lookDirection = new Vector3 (BgData.MAP_WIDTH * 0.5f, 0f, -0.5f * BgData.MAP_HEIGHT) - deployPos;
			Quaternion rotation = Quaternion.LookRotation (lookDirection);
			this.attackerPlayerData.heroData.DeployHero (baseHeroObject);
			GameObject heroObjectGo = baseHeroObject.heroObjectGo;
			if (heroObjectGo != null)
			{
				heroObjectGo.SetActive (true);
				heroObjectGo.transform.position = deployPos;
				heroObjectGo.transform.rotation = rotation;
				baseHeroObject.isDeployed = true;
				CompHeroObject component = heroObjectGo.GetComponent<CompHeroObject> ();
				component.fsm.PerformTransition (HeroTransitionType.LOST_TARGET, true);
				component.ShowHeroInfo ();
				JEffect.instance.Play ("Hero_Spawn", deployPos, Quaternion.Euler (0f, 0f, 0f), new Vector3 (1f, 1f, 1f));
				if (Settings.instance.sound)
				{
					AudioController.Play ("DeployHero");
				}
				// The per-hero deploy voice plays only in the editor market type, in addition to
				// the generic deploy sound.
				if (JWWW.instance.myIni.marketType == JWWW.MyIni.MarketType.EDITOR)
				{
					HeroTypeInfoTable heroTypeInfoTable = HeroTable.instance.GetHeroTypeInfoTable (baseHeroObject.heroProductTable.heroType);
					if (Settings.instance.sound)
					{
						AudioController.Play (heroTypeInfoTable.deployAudioId);
					}
				}
				this.trackMap.RegisterUnit (component, true);
			}
			if (baseHeroObject is HeroObject)
			{
				HeroObject heroObject = baseHeroObject as HeroObject;
				heroObject.sleepStartTime = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp ();
			}
			return true;
		}

		/// <summary>
		/// Activates a troop's game object at the given position and direction, sets its deploy
		/// flag and resets it to LOST_TARGET, plays the spawn sound, shows the spawn effect except
		/// for donation troops, and registers it as an attacker in the track map. A null troop
		/// instead plays a warning and a system message and returns false.
		/// </summary>
		private bool CreateTroopGoWithEffect(TroopObject troopObject, Vector3 position, Vector3 direction)
		{
			bool result = true;
			if (troopObject != null)
			{
				this.CreateTroopAudioController (troopObject.troopType);
				troopObject.compTroopObject.gameObject.SetActive (true);
				troopObject.compTroopObject.moveHandler.targetDirection = direction;
				troopObject.transformTroop.position = position;
				troopObject.isDeploy = true;
				troopObject.compTroopObject.fsm.PerformTransition (TroopTransitionType.LOST_TARGET, true);
				if (Settings.instance.sound)
				{
					AudioController.Play ("TroopSpawn");
				}
				if (!troopObject.isDonationTroop)
				{
					JEffect.instance.Play ("Troop_Spawn", position, Quaternion.identity, Vector3.one);
				}
				troopObject.compTroopObject.isAttacker = true;
				this.trackMap.RegisterUnit (troopObject.compTroopObject, troopObject.compTroopObject.isAttacker);
			}
			else
			{
				if (Settings.instance.sound)
				{
					AudioController.Play ("Warning");
				}
				NguiController.instance.SystemMessage (LocalizationSystem.LocalizationTable.instance.GetString (LocalizationSystem.LocalizationType.SystemMessage_ChooseOtherTroop), 5f);
				result = false;
			}
			return result;
		}

		/// <summary>
		/// Destroys the troop game objects of each side that has data.
		/// </summary>
		private void DestroyTroopObjectGo()
		{
			if (this.attackerPlayerData != null)
			{
				this.attackerPlayerData.troopData.DestroyAllTroopGo ();
			}
			if (this.defenderPlayerData != null && this.defenderPlayerData.troopData != null)
			{
				this.defenderPlayerData.troopData.DestroyAllTroopGo ();
			}
		}

		/// <summary>
		/// Reuses the hero's existing component object or creates one at scale 1.5 with
		/// CheckGameOver as its death callback, together with its hero and skill audio. A hero with
		/// a component is marked as an attacker, gets its active and passive skills, and is hidden
		/// and deactivated until DeployHero shows it. The returned object may be null.
		/// </summary>
		public GameObject CreateHeroObjectGo(BaseHeroObject baseHeroObject)
		{
			GameObject gameObject = null;
			if (baseHeroObject.compHeroObject != null)
			{
				gameObject = baseHeroObject.compHeroObject.gameObject;
			}
			else
			{
				Vector3 scale = new Vector3 (1.5f, 1.5f, 1.5f);
				gameObject = baseHeroObject.CreateHeroGo (Vector3.zero, Quaternion.identity, scale, new CallbackHeroObjectDelegate (this.CheckGameOver), false, false);
				this.CreateHeroAudioController (baseHeroObject);
				this.CreateSkillAudioController (baseHeroObject);
			}
			if (baseHeroObject.compHeroObject != null)
			{
				baseHeroObject.compHeroObject.isAttacker = true;
				baseHeroObject.CreateActiveSkill ();
				baseHeroObject.CreatePassiveSkill ();
				baseHeroObject.compHeroObject.HideHeroInfo ();
				baseHeroObject.compHeroObject.gameObject.SetActive (false);
			}
			if (gameObject != null)
			{
				gameObject.GetComponent<CompHeroObject> ().HideHeroInfo ();
				gameObject.gameObject.SetActive (false);
			}
			return gameObject;
		}

		/// <summary>
		/// Only defender heroes with a temple id whose temple building exists are placed. Each is
		/// set two units toward -z from the temple center, so a center of (20,0,-30) gives
		/// (20,0,-32). The center is cached on the component, and the hero gets defense skills and
		/// starts in LOST_TARGET.
		/// </summary>
		protected virtual void CreateDefenderHeroObjectGo()
		{
			foreach (HeroObject current in this.defenderPlayerData.heroData.heroObjects)
			{
				if (!string.IsNullOrEmpty (current.currentBgHeroTempleId))
				{
					current.currentBgHeroTemple = (this.defenderPlayerData.bgData.GetBgObject (current.currentBgHeroTempleId) as BgHeroTemple);
					if (current.currentBgHeroTemple != null)
					{
						current.CreateHeroGo (current.currentBgHeroTemple.compBgObject.centerPoint - Vector3.forward * 2f, false, null);
						current.compHeroObject.cachedTempleCenterPoint = current.currentBgHeroTemple.compBgObject.centerPoint;
						current.compHeroObject.isAttacker = false;
						current.CreateDefenseSkill ();
						this.defenderPlayerData.heroData.DeployHero (current);
						current.compHeroObject.fsm.PerformTransition (HeroTransitionType.LOST_TARGET, true);
						current.compHeroObject.ShowHeroInfo ();
						this.CreateHeroAudioController (current);
						if (!this._replayEntity.ContainsKey (current.id))
						{
							this._replayEntity.Add (current.id, current.compHeroObject);
						}
					}
				}
			}
		}

		/// <summary>
		/// For each side's heroes, the skills are destroyed before the hero game object.
		/// </summary>
		protected virtual void DestroyHeroGo()
		{
			if (this.defenderPlayerData != null)
			{
				foreach (HeroObject current in this.defenderPlayerData.heroData.heroObjects)
				{
					if (current.compHeroObject != null)
					{
						current.compHeroObject.DestroyAllSkill (true);
					}
					current.DestroyHeroGo ();
				}
			}
			if (this.attackerPlayerData != null)
			{
				foreach (HeroObject attackerHero in this.attackerPlayerData.heroData.heroObjects)
				{
					if (attackerHero.compHeroObject != null)
					{
						attackerHero.compHeroObject.DestroyAllSkill (true);
					}
					attackerHero.DestroyHeroGo ();
				}
			}
		}

		/// <summary>
		/// Defender buildings get CheckGameOver as their destroy callback. The method is virtual so
		/// that a subclass can build them differently.
		/// </summary>
		protected virtual void CreateAllBgObjectGo()
		{
			this.defenderPlayerData.bgData.CreateAllBgObjectGo (new CallbackBgObjectDelegate (CheckGameOver));
		}

		/// <summary>
		/// The path finder's paths are cleared even when there is no defender data.
		/// </summary>
		private void DestroyAllBgObjectGo()
		{
			if (this.defenderPlayerData != null)
			{
				this.defenderPlayerData.bgData.DestroyAllBgObjectGo ();
			}
			Main.instance.quarterMapSubController.pathFinder.ClearPath ();
		}

		/// <summary>
		/// buffData maps troop type names to dictionaries that map buff type names to values, and
		/// both levels of keys are parsed with Enum.Parse, which also accepts numeric strings. An
		/// exception ends parsing, but the tables completed before it are still applied; the
		/// partial table that threw is not.
		/// </summary>
		protected void SetupGuildDataWithGuildBuff(Player.Guild.GuildData targetGuildData, Dictionary<string, object> buffData)
		{
			List<Player.Guild.GuildBuffTable> list = new List<Player.Guild.GuildBuffTable> ();
			try
			{
				foreach (KeyValuePair<string, object> current in buffData)
				{
					TroopType key = (TroopType)((int)System.Enum.Parse (typeof(TroopType), current.Key));
					Dictionary<string, object> dictionary = current.Value as Dictionary<string, object>;
					Player.Guild.GuildBuffTable guildBuffTable = new Player.Guild.GuildBuffTable ();
					guildBuffTable.troopType = key;
					foreach (KeyValuePair<string, object> buffEntry in dictionary)
					{
						Player.Guild.GuildBuffTable.GuildBuffType buffType = (Player.Guild.GuildBuffTable.GuildBuffType)((int)System.Enum.Parse (typeof(Player.Guild.GuildBuffTable.GuildBuffType), buffEntry.Key));
						int value = System.Convert.ToInt32 (buffEntry.Value);
						guildBuffTable.buffValues.Add (buffType, value);
					}
					list.Add (guildBuffTable);
				}
			}
			catch (System.Exception)
			{
			}
			foreach (Player.Guild.GuildBuffTable buffTable in list)
			{
				targetGuildData.SetBuffDataFromGuildBuffTable (buffTable);
			}
		}

		/// <summary>
		/// For each side whose guild symbol has an entry in the logo table, the configured material
		/// is loaded and its main texture is set to that logo. Nothing happens without attacker
		/// data, and the defender part also needs defender data.
		/// </summary>
		protected void CreateGuildMarkMaterial()
		{
			if (this.attackerPlayerData != null)
			{
				if (!string.IsNullOrEmpty (this.attackerGuildMarkMatrial) && !string.IsNullOrEmpty (this.attackerPlayerUserInfo.guildSymbol))
				{
					Player.Social.GuildLogoTable guildLogoTable = null;
					Player.Social.SocialTable.instance.guildLogoTables.TryGetValue (this.attackerPlayerUserInfo.guildSymbol, out guildLogoTable);
					if (guildLogoTable != null)
					{
						this._guildMarkMaterial = ResourceManager.instance.LoadResource<Material> (this.attackerGuildMarkMatrial);
						this._guildMarkMaterial.mainTexture = guildLogoTable.logoTexture;
					}
				}
				if (!string.IsNullOrEmpty (this.defenderGuildMarkMatrial) && this.defenderPlayerData != null)
				{
					if (!string.IsNullOrEmpty (this.defenderPlayerUserInfo.guildSymbol))
					{
						Player.Social.GuildLogoTable defenderLogoTable = null;
						Player.Social.SocialTable.instance.guildLogoTables.TryGetValue (this.defenderPlayerUserInfo.guildSymbol, out defenderLogoTable);
						if (defenderLogoTable != null)
						{
							this._guildMarkMaterial = ResourceManager.instance.LoadResource<Material> (this.defenderGuildMarkMatrial);
							this._guildMarkMaterial.mainTexture = defenderLogoTable.logoTexture;
						}
					}
				}
			}
		}

		/// <summary>
		/// Detaches the logo texture and drops the reference. The material asset itself is not
		/// destroyed here.
		/// </summary>
		protected void DestoryGuildMarkMaterial()
		{
			if (this._guildMarkMaterial != null)
			{
				this._guildMarkMaterial.mainTexture = null;
				this._guildMarkMaterial = null;
			}
		}

		private void OnDestroy()
		{
			this._replayHud = null;
		}

		/// <summary>
		/// While replaying, remaining time equals total minus time since start, clamped at zero.
		/// With a total of 180 and a start at t=100, t=250 leaves 30; at t=290 the clamp gives 0,
		/// and EndBattle runs once because _isReplaying is cleared first. The camera updates only
		/// while game input is allowed.
		/// </summary>
		private void Update()
		{
			if (this._isReplaying)
			{
				this.replayRemainedTime = this.replayTotalTime - (Time.time - this.replayStartTime);
				this.replayRemainedTime = System.Math.Max (this.replayRemainedTime, 0f);
				if (this.replayRemainedTime == 0f)
				{
					this._isReplaying = false;
					this.EndBattle (null);
				}
			}
			if (!JGUI.instance.isGameInputAllowed)
			{
				return;
			}
			Main.instance.quarterMapSubController.UpdateCamera ();
		}
		/// <summary>
		/// Pairs a command with its argument dictionary. That dictionary holds entityId plus the
		/// keys that RunReplayCommand reads for the command.
		/// </summary>
		public class ReplayItem
		{
			public ReplayCommand command;
			public Dictionary<string, object> arg;
		}
	}
}
