/*
 * Plays back a recorded guild attack. Activate takes the GuildAttackLog argument, keeps the
 * attacker and defender info, the score and the replay URL, switches the game to replay mode and
 * starts the inherited ActivateInterval coroutine. ReplayBegin loads the map and effects, then
 * calls SetupReplay, which rebuilds both players' data from the parsed replay and registers every
 * troop, hero and building by id. After that it raises the guild-attack HUD and starts the
 * recorded-command timer. When the replay ends, CreateReplayResultUI fills the result window from
 * the log, and ExitInterval tears everything down and hands control to the guild war controller.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Player;
using Player.Troop;
using Player.Skill;
using Player.Hero;
using Player.Bg;
using Player.Bg.Tower;
using Player.Effect.Ground;
using Player.Effect.Shot;
using Player.BattleLog;
using Player.Guild;
using Player.Replay;
using LocalizationSystem;

public class ReplayGuildAttackController : ReplayController
{
	/// <summary>
	/// Stays null until ReplayBegin activates the ReplayGuildAttack HUD and fetches the component
	/// after loading finishes.
	/// </summary>
	protected ReplayGuildAttackHud _replayGuildAttackHud;
	/// <summary>
	/// Created at most once by CreateBgIslandCoverCloud, and only for guild-town replays;
	/// DestroyBgIslandCoverCloud resets it to null.
	/// </summary>
	GameObject _bgIslandCoverCloudGo;
	
	#region Property
	/// <summary>
	/// Set from the log in Activate and copied into attackerPlayerUserInfo by SetupReplay, which
	/// then builds the attacker's PlayerData from its id and nickname.
	/// </summary>
	protected Player.BattleLog.BattleLog.ReplayUserInfo	_attackerInfo	{ get; set; }
	protected Player.BattleLog.BattleLog.ReplayUserInfo	_defenderInfo	{ get; set; }
	/// <summary>
	/// Shown in the result window as the attacker's changed trophy value.
	/// </summary>
	protected int										_acquiredScore	{ get; set; }
	#endregion
	
	#region Activate, Deactivate
	// Activate, Deactivate
	public override void Activate(Dictionary<string, object> myPlayerDataDic, object argument)
	{
		// Clears the back-button handler and registers this controller as the current replay
		// before anything else is loaded.
		Main.instance.backButtonAction = null;
		Main.instance.currentReplayController = this;

		// This backup is what ExitInterval passes to the guild war controller; with no dictionary
		// given, the current player data is serialized instead.
		if (myPlayerDataDic != null) {
			_myPlayerDataDicBackup = myPlayerDataDic;
		} else {
			_myPlayerDataDicBackup = Main.instance.myPlayerDataManager.playerData.Serialize();
		}

		// Input is blocked only once the tutorial is done; ReplayBegin re-enables it under the
		// same condition after loading.
		if (Main.instance.myPlayerDataManager.isTutorialComplete) {
			JGUI.instance.isGameInputAllowed = false;		
		}

		Init();

		// With no argument, Init still runs, but the game mode is not changed and no loading
		// coroutine starts.
		if (argument == null) {
			return;
		}
		
		// The argument must be a GuildAttackLog, because its fields are read right after the cast.
		GuildAttackLog castedArgument = argument as GuildAttackLog;
		guildTownType = castedArgument.guildTownType;
		_attackerInfo = castedArgument.publisherInfo;
		_defenderInfo = castedArgument.defenderInfo;
		_acquiredScore = castedArgument.acquiredScore;
		_battleLog = castedArgument;
		// A non-empty replay URL in the ini overrides the log's own URL and is written back into
		// the log.
		if (!string.IsNullOrEmpty(JWWW.instance.myIni.replayUrl)) _battleLog.replayURL = JWWW.instance.myIni.replayUrl;
		_replayUrl = _battleLog.replayURL;
		Main.instance.gameMode = Main.GameModeType.REPLAY;
		Main.instance.gameModeLoadingState = Main.GameModeLoadingState.LOADING;
		trackMap.Init();
		WindowManager.instance.PopAllWindow();
		StartCoroutine(ActivateInterval());		
	}
	#endregion
	
	#region Replay
	// Replay
	protected override IEnumerator ReplayBegin()
	{	
		// On low-spec devices, hidden popups and windows are destroyed before loading to free
		// memory.
		if (JWWW.instance.myIni.lowSpec) {
			PopupManager.instance.DestroyInvisibleWindows();
			WindowManager.instance.DestroyInvisibleWindows();
		}
		
		yield return null;		
		yield return StartCoroutine(ResourceManager.instance.UnloadUnusedAssets()); // API 레벨에 따른 Garbage Collection 문제를 해결하기 위해 여기에 이 함수를 놓는다. 다만, 메모리 해제 시간이 길어진다는 단점 있음.
		CreateAudioController();

		if (Settings.instance.music && AudioController.IsValidAudioID("BattleLobby")) {
			AudioController.PlayMusic("BattleLobby", Settings.instance.musicVolume, 2f, 0f);
		}
		AudioController.SetCategoryVolume("SFX", Settings.instance.soundVolume);
		
		// The loading bar moves in fixed steps of 20, 40, 60 and 100 around the main setup stages.
		yield return StartCoroutine(NguiController.instance.SetLoadingProgress(20f)); // 프로그레스 임의 설정
		
		// NONE means a normal base: it uses the standard scroll bounds and the scenery prefab. Any
		// guild town uses the guild-fort bounds and the cloud cover instead of scenery.
		if (guildTownType == GuildTownType.NONE) {
			Main.instance.quarterMapSubController.Activate(null, ConfigDataTable.instance.scrollMinX, ConfigDataTable.instance.scrollMaxX, ConfigDataTable.instance.scrollMinZ, ConfigDataTable.instance.scrollMaxZ);
			CreateScenery(sceneryResourcePath);
		} else {
			Main.instance.quarterMapSubController.Activate(null, ConfigDataTable.instance.guildFortScrollMinX, ConfigDataTable.instance.guildFortScrollMaxX, ConfigDataTable.instance.guildFortScrollMinZ, ConfigDataTable.instance.guildFortScrollMaxZ);
			CreateBgIslandCoverCloud();
		}

		CreateJEffect();
		
		yield return StartCoroutine(NguiController.instance.SetLoadingProgress(40f)); // 프로그레스 임의 설정		
		
		// On failure the coroutine stops with the load state still LOADING; the popup raised by
		// SetupReplay handles the way out.
		if (SetupReplay(_parsedReplayData) == false) { 
			yield break;
		}
		
		yield return StartCoroutine(NguiController.instance.SetLoadingProgress(60f)); // 프로그레스 임의 설정
		
		CreateHeroShot();
		CreateTroopShot();
		CreateBgShot();
		CreateGuildMarkMaterial();
		
		yield return StartCoroutine(NguiController.instance.SetLoadingProgress(100f)); // 프로그레스 임의 설정
		
		Main.instance.gameModeLoadingState = Main.GameModeLoadingState.LOAD_COMPLETE;
		
		// The wait is 0.51s, slightly longer than the 0.5s fade, so the screen is fully white
		// before the component is enabled and the loading HUD is removed.
		WhiteInOut.instance.WhiteOut(0.5f);
		yield return new WaitForSeconds(0.51f);
		enabled = true;

		yield return StartCoroutine(NguiController.instance.DeactivateLoadingHud());		
		yield return StartCoroutine(ResourceManager.instance.UnloadUnusedAssets());
		
		// The replay HUD is shown only after the loading HUD is gone and assets are unloaded
		// again.
		NguiController.instance.ActivateHud(NguiController.HudType.ReplayGuildAttack);
		_replayGuildAttackHud = NguiController.instance.replayGuildAttackHud.GetComponent<ReplayGuildAttackHud>();
		_replayGuildAttackHud.Init();

		WhiteInOut.instance.WhiteIn(2.0f);
		
		if (Main.instance.myPlayerDataManager.isTutorialComplete) {
			JGUI.instance.isGameInputAllowed = true;
		}
		
		// Replaying is flagged before the recorded-command timer starts, which is the last setup
		// step.
		_isReplaying = true;
		
		if (Settings.instance.music && AudioController.IsValidAudioID("AttackMusic")) {
			AudioController.PlayMusic("AttackMusic", Settings.instance.musicVolume);
		}
		SetupRecordedCommandsTimer();
		
		if (Main.instance.myPlayerDataManager.isTutorialComplete) {
			JGUI.instance.isGameInputAllowed = true;
		}
	}
	
	protected override bool SetupReplay(ReplayData parsedReplayData)
	{
		// Time is frozen by setting the timer speed to 0. Confirming the popup calls
		// ReturnToBuildMode.
		if (parsedReplayData == null) { // parsedReplayData가 null인 경우(아직 MongoDB에 리플레이 데이터가 복사되지 않은 상황 등)
			TimerManager.instance.speed = 0.0f;
			
			SystemOneButtonPopup.InitArguments popupArgumentReplayFailed;
			popupArgumentReplayFailed = new SystemOneButtonPopup.InitArguments();
			
			popupArgumentReplayFailed.resourceType		= BasePopup.ResourceType.NONE;
			popupArgumentReplayFailed.titleText			= LocalizationTable.instance.GetString(LocalizationType.ServerError_Title);
			popupArgumentReplayFailed.descText			= LocalizationTable.instance.GetString(LocalizationType.ServerError_MongoDBReadFailed);
			popupArgumentReplayFailed.resourceType		= BasePopup.ResourceType.NONE;
			popupArgumentReplayFailed.buttonText		= LocalizationTable.instance.GetString(LocalizationType.Popup_Confirm);
			popupArgumentReplayFailed.buttonClickHandler= ReturnToBuildMode;
			
			PopupManager.instance.Enqueue<SystemOneButtonPopup>(popupArgumentReplayFailed, BasePopup.PopupType.SYSTEM);
			
			return false;
		}
		
		// Remaining time starts equal to the recorded battle length in seconds.
		replayTotalTime = parsedReplayData.battleTimeInSeconds;
		replayRemainedTime = replayTotalTime;		
		
		attackerPlayerUserInfo = _attackerInfo;
		defenderPlayerUserInfo = _defenderInfo;
		
		// The boolean passed here is false for the defender and true for the attacker.
		defenderPlayerData = new PlayerData(defenderPlayerUserInfo.id, false);
		defenderPlayerData.basicData.nickname = defenderPlayerUserInfo.nickName;
		
		// Only the sections present in the replay go into the dictionary, so DeserializeReplay
		// sees only recorded data.
		Dictionary<string, object> defenderPlayerDataDic = new Dictionary<string, object>();
		
		if (parsedReplayData.defenderHeroData != null) {
			defenderPlayerDataDic["heroData"] = parsedReplayData.defenderHeroData;
		}
		
		if (parsedReplayData.defenderBgData != null) {
			defenderPlayerDataDic["bgData"] = parsedReplayData.defenderBgData;
		}
		
		if (parsedReplayData.defenderTroopData != null) {
			defenderPlayerDataDic["troopData"] = parsedReplayData.defenderTroopData;
		}
		
		// Seeds level 1 for each of the sixteen troop type values 0 to 15 before deserialization.
		for (int i = 0; i < 16; i++) {
			defenderPlayerData.troopData.troopLevels.Add((TroopType)i, 1);
		}

		defenderPlayerData.DeserializeReplay(defenderPlayerDataDic);
		
		// Game-play state is reset before ArrangeData runs, and the attacker side below follows
		// the same order.
		defenderPlayerData.heroData.ResetGamePlayData();
		defenderPlayerData.bgData.ResetGamePlayData();
		
		defenderPlayerData.heroData.ArrangeData();
		defenderPlayerData.bgData.ArrangeData();
		
		GuildData defenderGuildData = new GuildData(defenderPlayerData);
		defenderPlayerData.SetGuildData(defenderGuildData);
		// The defender's plunderable totals come from the battle log, not from the replay data.
		defenderPlayerData.guildData.guildWarTotalPlunderableGold = _battleLog.plunderableGold;
		defenderPlayerData.guildData.guildWarTotalPlunderableNectar = _battleLog.plunderableNectar;
		
		attackerPlayerData = new PlayerData(attackerPlayerUserInfo.id, true);
		attackerPlayerData.basicData.nickname = attackerPlayerUserInfo.nickName;
		
		Dictionary<string, object> attackerPlayerDataDic = new Dictionary<string, object>();
		
		if (parsedReplayData.attackerTroopData != null) {
			attackerPlayerDataDic["troopData"] = parsedReplayData.attackerTroopData;
		}
		
		if (parsedReplayData.attackerHeroData != null) {
			attackerPlayerDataDic["heroData"] = parsedReplayData.attackerHeroData;
		}
		
		attackerPlayerData.DeserializeReplay(attackerPlayerDataDic);
		
		GuildData attackerGuildData = new GuildData(attackerPlayerData);
		// The attacker's guild data is deserialized from the same dictionary, which holds only the
		// troop and hero entries.
		attackerGuildData.Deserialize(attackerPlayerDataDic);
		attackerGuildData.ArrangeData();
		attackerPlayerData.SetGuildData(attackerGuildData);
		
		// Guild buffs are applied only when the replay recorded them.
		if (parsedReplayData.attackerGuildBuffData != null) {
			SetupGuildDataWithGuildBuff(attackerPlayerData.guildData, parsedReplayData.attackerGuildBuffData);
		}
		
		attackerPlayerData.troopData.ResetGamePlayData();
		attackerPlayerData.heroData.ResetGamePlayData();
		
		attackerPlayerData.troopData.ArrangeData();
		attackerPlayerData.heroData.ArrangeData();
		
		// Each side points at the other as its enemy before any game objects are created.
		defenderPlayerData.enemyPlayerData = attackerPlayerData;
		attackerPlayerData.enemyPlayerData = defenderPlayerData;
				
		SetupTrojanHorse();
		
		// Attacker troops are created at the origin with CheckGameOver as their callback. The
		// regular troops, those inside the trojan horse and the donation troops are then each
		// registered.
		attackerPlayerData.troopData.CreateAllTroopGo(Vector3.zero, CheckGameOver, TroopRaceType.HUMAN, false);
		foreach (TroopObject each in attackerPlayerData.troopData.troopObjects) {
			RegisterEntity(each);
		}
		foreach (TroopObject each in attackerPlayerData.troopData.troopObjectsInTrojanHorse) {
			RegisterEntity(each);
		}
		foreach (TroopObject each in attackerPlayerData.troopData.troopObjectsListInDonation) {
			RegisterEntity(each);
		}
		
		// Only the defender's donation troops are created here. They get a null callback, so they
		// do not trigger CheckGameOver.
		defenderPlayerData.troopData.CreateDonationTroopGo(Vector3.zero, null, TroopRaceType.HUMAN, false, true);
		foreach (TroopObject each in defenderPlayerData.troopData.troopObjectsListInDonation) {
			RegisterEntity(each);
		}
		
		// Only heroes whose id appears in deployedHeroObjectIds get a game object. Every attacker
		// hero is still added to _replayEntity, which throws if two heroes share an id.
		foreach (HeroObject each in attackerPlayerData.heroData.heroObjects) {
			bool flag = false;
			for (int i = 0; i < parsedReplayData.deployedHeroObjectIds.Count; ++i) {
				if (each.id == parsedReplayData.deployedHeroObjectIds[i]) {
					flag = true;
					break;
				}
			}
			if (flag) {
				CreateHeroObjectGo(each);
			}
			_replayEntity.Add(each.id, each.compHeroObject);
		}
		
		// Buildings are created except for the excluded types. Each alive building is then mapped
		// by id as a destructible.
		CreateAllBgObjectGo();
		foreach (BgObject each in defenderPlayerData.bgData.GetAliveBgObjectsOrderByDistance(BgType.NONE, Vector3.zero)) {
			_replayEntity.Add(each.id, each as Player.Common.Interface.IDestructible);
		}

		// Defender heroes are created last, after all buildings exist.
		CreateDefenderHeroObjectGo();
		
		return true;
	}
	
	#endregion
	
	#region Create, Destroy
	protected void CreateScenery(string resourcePath)
	{
		// The scenery is placed 35 times QUATER_CAMERA_POS away from the map point (22, 0, -22),
		// on the opposite side from the camera offset.
		_goScenery = Instantiate(ResourceManager.instance.LoadResource<GameObject>(resourcePath),
            new Vector3(22.0f, 0.0f, -22.0f) - QuarterMapSubController.QUATER_CAMERA_POS * 35.0f,
			Quaternion.Euler(0.0f, 0.0f, 0.0f)) as GameObject;

        // Each moving plane receives the camera's zoom range and the camera itself, then rescales
        // to match.
        Effect_MovingPlaneForOrthoCamera[] movingPlane = _goScenery.GetComponentsInChildren<Effect_MovingPlaneForOrthoCamera>();
		foreach (Effect_MovingPlaneForOrthoCamera each in movingPlane) {
			each.minOrthographicSize = Main.instance.quarterMapSubController.orthographicSizeMin;
			each.maxOrthographicSize = Main.instance.quarterMapSubController.orthographicSizeMax;
			each.lookAtCamera = Main.instance.quarterMapSubController.quarterMapCamera;
			each.UpdateScale();
		}
	}
	
	protected override void DestroyScenery()
	{
		// The null check lets this run more than once; the field is cleared so a later create can
		// start fresh.
		if (_goScenery != null) {
			GameObject go = _goScenery;
			Destroy(go);
			_goScenery = null;
		}
	}

	protected override void CreateBgIslandCoverCloud()
	{
		// Nothing is created if a cloud already exists or the resource path is empty. Unlike the
		// scenery, the cloud is offset 4.4 times QUATER_CAMERA_POS toward the camera side.
		if (_bgIslandCoverCloudGo == null && !string.IsNullOrEmpty(bgIslandCoverCloudResourcePath) == true) {
			_bgIslandCoverCloudGo = Instantiate(ResourceManager.instance.LoadResource<GameObject>(bgIslandCoverCloudResourcePath),
			                                    new Vector3(22.0f, 0.0f, -22.0f) + QuarterMapSubController.QUATER_CAMERA_POS * 4.4f,
			                                    Quaternion.Euler(0.0f, 0.0f, 0.0f)) as GameObject;
			Effect_MovingPlaneForOrthoCamera[] movingPlane = _bgIslandCoverCloudGo.GetComponentsInChildren<Effect_MovingPlaneForOrthoCamera>();
			foreach (Effect_MovingPlaneForOrthoCamera each in movingPlane) {
				each.minOrthographicSize = Main.instance.quarterMapSubController.orthographicSizeMin;
				each.maxOrthographicSize = Main.instance.quarterMapSubController.orthographicSizeMax;
				each.lookAtCamera = Main.instance.quarterMapSubController.quarterMapCamera;
				each.UpdateScale();
			}
		}
	}
	
	protected override void DestroyBgIslandCoverCloud()
	{
		if (_bgIslandCoverCloudGo != null) {
			GameObject go = _bgIslandCoverCloudGo;
			Destroy(go);
			_bgIslandCoverCloudGo = null;
		}
	}
	
	#endregion
	
	#region Notification, UserInterface
	protected override void CreateReplayResultUI()
	{
		AudioController.StopMusic();

		// The Win or Lose track plays only when music is on and the audio id exists.
		if (_winBattle == true) {
			if (Settings.instance.music && AudioController.IsValidAudioID("Win")) {
				AudioController.PlayMusic("Win", Settings.instance.musicVolume);
			}
		} else {
			if (Settings.instance.music && AudioController.IsValidAudioID("Lose")) {
				AudioController.PlayMusic("Lose", Settings.instance.musicVolume);
			}
		}
		
		ReplayResultWindow.InitArguments resultUIArguments;
		resultUIArguments = new ReplayResultWindow.InitArguments();

		// Without a log, the window gets default arguments.
		if (_battleLog != null) {
			resultUIArguments.alreadyWin = _battleLog.isWon;

			// Absolute values are used, so negative loot figures still subtract correctly. For
			// example, plunderable 1000 and plundered -300 leave 1000 - 300 = 700 available.
			int totalPlunderableGold   = Mathf.Abs(_battleLog.plunderableGold);
			int totalPlunderableNectar = Mathf.Abs(_battleLog.plunderableNectar);
			int totalPlunderdGold      = Mathf.Abs(_battleLog.plunderedGold);
			int totalPlunderedNectar   = Mathf.Abs(_battleLog.plunderedNectar);

			
			resultUIArguments.attackUserName			= attackerPlayerUserInfo.nickName;
			resultUIArguments.attackUserLevel			= attackerPlayerUserInfo.level;
			resultUIArguments.attackUserChangedTrophy	= _acquiredScore;
			resultUIArguments.obtainedGold				= totalPlunderdGold;
			resultUIArguments.obtainedNectar			= totalPlunderedNectar;
			resultUIArguments.attackUserGuildUid		= attackerPlayerUserInfo.guildUid;
			resultUIArguments.attackUserGuildName		= attackerPlayerUserInfo.guildName;
			resultUIArguments.attackUserGuildSymbol		= attackerPlayerUserInfo.guildSymbol;

			resultUIArguments.defenceUserName			= defenderPlayerUserInfo.nickName;
			resultUIArguments.defenceUserLevel			= defenderPlayerUserInfo.level;
			resultUIArguments.defenceUserChangedTrophy	= defenderPlayerUserInfo.changedTrophy;
			resultUIArguments.availableLootGold			= totalPlunderableGold - totalPlunderdGold;
			resultUIArguments.availableLootNectar		= totalPlunderableNectar - totalPlunderedNectar;
			resultUIArguments.defenceUserGuildUid		= defenderPlayerUserInfo.guildUid;
			resultUIArguments.defenceUserGuildName		= defenderPlayerUserInfo.guildName;
			resultUIArguments.defenceUserGuildSymbol	= defenderPlayerUserInfo.guildSymbol;

			resultUIArguments.deployedTroopObjectsCountByTroopType = _battleLog.deployedTroopObjectsCountByTroopType;
			resultUIArguments.deployedHeroInfoList = _battleLog.deployedHeroInfoList;
			resultUIArguments.destroyedRate = _battleLog.destroyedRate;
		}

		// The HUD is hidden before the result window is pushed.
		NguiController.instance.ActivateHud(NguiController.HudType.None);

		WindowManager.instance.PushWindow<ReplayGuildAttackResultWindow>(resultUIArguments, true);
	}
	
	protected override IEnumerator ExitInterval()
	{         
		// The build loading screen covers the teardown. Windows are popped, objects destroyed and
		// the controller deactivated, and after one frame the guild war controller resumes with
		// the backed-up player data.
		yield return StartCoroutine(NguiController.instance.ActivateLoadingHud(NguiController.LoadingType.BUILD, 0, true));
		WindowManager.instance.PopAllWindow();
		DestroyAll();
		Deactivate();		
		yield return null;
		
		Main.instance.guildWarController.Activate(_myPlayerDataDicBackup);
	}
	#endregion
	
	#region Object
	protected override void CreateAllBgObjectGo()
	{
		// These bg types are skipped when creating the defender's building objects; every other
		// type is created with CheckGameOver.
		List<BgType> withOutBgTypeList = new List<BgType>();				
		withOutBgTypeList.Add(BgType.ARMYSHIP);
		withOutBgTypeList.Add(BgType.TROJANHORSE);
		withOutBgTypeList.Add(BgType.HEROHIGHALTAR);
		withOutBgTypeList.Add(BgType.HEROALTAR);
		withOutBgTypeList.Add(BgType.CLOUDALTAR);
		defenderPlayerData.bgData.CreateAllBgObjectGoExceptBgType(withOutBgTypeList, CheckGameOver);
	}
	#endregion
}
