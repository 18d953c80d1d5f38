/*
 * Replays a recorded guild attack from its battle log. Activate takes the log, keeps the attacker
 * and defender info, score and replay URL, switches the game to replay mode, clears windows and
 * starts the base class's ActivateInterval coroutine. ReplayBegin loads the scene in staged
 * progress steps and calls SetupReplay with the parsed replay data. SetupReplay rebuilds both
 * sides' PlayerData, creates their troops, heroes and buildings, and files each one in
 * _replayEntity by id. When the replay ends, CreateReplayResultUI fills the result window from the
 * same log, so _battleLog and both user-info fields must be set first.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using RenriVo.Base;
using RenriVo.Manager;
using RenriVo.Controller.SubController;
using RenriVo.GUI;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Hud;
using RenriVo.GUI.Popup;
using RenriVo.GUI.Windows;

using Player;

namespace RenriVo.Controller.MainController
{
	/// <summary>
	/// Replay controller for guild attacks. It differs from a plain replay in guild town scroll
	/// bounds, guild data on both sides, guardian heroes and the guild result window.
	/// </summary>
	public class ReplayGuildAttackController : ReplayController
	{
		#region Member Variables
		/// <summary>
		/// Attacker and defender info copied from the log in Activate. SetupReplay and
		/// CreateReplayResultUI read these values but do not check them for null.
		/// </summary>
		protected Player.BattleLog.BattleLog.ReplayUserInfo _attackerInfo { get; set; }
		protected Player.BattleLog.BattleLog.ReplayUserInfo _defenderInfo { get; set; }
		
		/// <summary>
		/// Score from the log. The result window shows it as the attacker's trophy change, while
		/// the defender's change comes from defenderInfo.
		/// </summary>
		protected int _acquiredScore { get; set; }
		
		/// <summary>
		/// Looked up and initialised in ReplayBegin only after the ReplayGuildAttack HUD has been
		/// activated.
		/// </summary>
		protected ReplayGuildAttackHud _replayGuildAttackHud;
		
		/// <summary>
		/// Cloud cover instance. ReplayBegin creates it only for guild towns, and it is set back to
		/// null when destroyed, so it can be created again.
		/// </summary>
		private GameObject _bgIslandCoverCloudGo;
		#endregion

        #region Constructs
        public ReplayGuildAttackController() : base() {}
		#endregion
		
		/// <summary>
		/// The order matters. Input and the back button are turned off before Init, and game mode,
		/// loading state and the coroutine are set only once the log has been read.
		/// </summary>
		public override void Activate ( Dictionary<string, object> myPlayerDataDic, object argument )
		{
			// Clearing the back action stops the back key from running a handler that belongs to
			// the previous mode while the replay loads.
			Main.instance.backButtonAction = null;
			
			Main.instance.currentReplayController = this;
			
			// Keeps the caller's player data if one was given. Otherwise it serialises the current
			// player's data, so a snapshot exists either way.
			if ( myPlayerDataDic != null )
			{
				_myPlayerDataDicBackup = myPlayerDataDic;
			}
			else
			{
				_myPlayerDataDicBackup = Main.instance.myPlayerDataManager.playerData.Serialize();
			}
			
			// Input is blocked only once the tutorial is complete. ReplayBegin re-enables it under
			// the same condition after the HUD is ready.
			if ( Main.instance.myPlayerDataManager.isTutorialComplete == true )
			{
				AssistantSystem.J.JGUI.instance.isGameInputAllowed = false;
			}
			
			// Init runs even when no log is given. A null argument therefore leaves the controller
			// initialised but with game mode unchanged and no loading started.
			Init ();
			
			if ( argument == null )
			{
				return ;
			}
	
			// A non-null argument must be a GuildAttackLog, because the following lines read its
			// fields directly.
			Player.BattleLog.GuildAttackLog tempGuildAttackLog = argument as Player.BattleLog.GuildAttackLog;
	
			guildTownType = tempGuildAttackLog.guildTownType;
	
			_attackerInfo = tempGuildAttackLog.publisherInfo;
			_defenderInfo = tempGuildAttackLog.defenderInfo;

			_acquiredScore = tempGuildAttackLog.acquiredScore;

			_battleLog = tempGuildAttackLog;

			// 인자에 リプレイ URL 이 있으면 설정하고 없으면 무시.
			if ( string.IsNullOrEmpty ( AssistantSystem.J.JWWW.instance.myIni.replayUrl ) == false )
			{
				// The URL from the ini file is written into the log itself, so _replayUrl and
				// anything else that reads _battleLog.replayURL sees the ini value.
				_battleLog.replayURL = AssistantSystem.J.JWWW.instance.myIni.replayUrl;
			}
			
			_replayUrl = _battleLog.replayURL;

			Main.instance.gameMode = Main.GameModeType.REPLAY ;
			
			Main.instance.gameModeLoadingState = Main.GameModeLoadingState.LOADING;
			
			trackMap.Init ();
			
			WindowManager.instance.PopAllWindow ();
			
			// Loading goes on as a coroutine, so Activate returns before any scene work is done.
			StartCoroutine ( ActivateInterval () );
		}

		/// <summary>
		/// Stages the load at 20, 40, 60 and 100 percent. Each stage is awaited, so the progress
		/// bar updates between the heavy steps.
		/// </summary>
		protected override IEnumerator ReplayBegin ()
		{
			// ローディング. 前バトルモードに作ったUIの削除
			GameQualityTable.GameQuailityRecord gameQuality = GameQualityTable.instance.GetGameQualityRecordByType ( Settings.instance.gameQualityType );
			
			// Hidden windows and popups are destroyed only on low-spec devices or when a quality
			// setting or Main asks for it, which frees memory before battle assets load.
			if ( AssistantSystem.J.JWWW.instance.myIni.lowSpec || gameQuality.clearWindowPopup || Main.instance.clearWindowPopup )
			{
				PopupManager.instance.DestroyInvisibleWindows ();
				WindowManager.instance.DestroyInvisibleWindows ();
			}
			
			// Waits one frame so the destroyed windows are actually removed before unused assets
			// are unloaded.
			yield return null;

			yield return StartCoroutine ( ResourceManager.instance.UnloadUnusedAssets () );
			
			CreateAudioController ();
			
			if ( Settings.instance.music == true )
			{
				AudioController.PlayMusic ( "BattleLobby" , Settings.instance.musicVolume , 2.0f , 0.0f );
			}
			
			AudioController.SetCategoryVolume ( "SFX" , Settings.instance.soundVolume );

			yield return StartCoroutine ( NguiController.instance.SetLoadingProgress ( 20.0f , string.Empty ) );
			
			// An ordinary town (NONE) uses the standard scroll bounds and scenery. A guild town
			// uses the fort bounds and the island cover cloud instead of scenery.
			if ( guildTownType == Player.Guild.GuildTownType.NONE )
			{
				Main.instance.quarterMapSubController.Activate ( null , ConfigDataTable.instance.scrollMinX , ConfigDataTable.instance.scrollMaxX , ConfigDataTable.instance.scrollMinZ , ConfigDataTable.instance.scrollMaxZ );
				
				CreateScenery ( sceneryResourcePath );
			}
			else
			{
				Main.instance.quarterMapSubController.Activate ( null , ConfigDataTable.instance.guildFortScrollMinX , ConfigDataTable.instance.guildFortScrollMaxX , ConfigDataTable.instance.guildFortScrollMinZ , ConfigDataTable.instance.guildFortScrollMaxZ );

				CreateBgIslandCoverCloud ();
			}

			CreateJEffect ();
			
			yield return StartCoroutine ( NguiController.instance.SetLoadingProgress ( 40.0f , string.Empty ) );
			
			// On failure SetupReplay has already queued the error popup. The coroutine stops here,
			// leaving the loading state at LOADING and the HUD inactive.
			if ( SetupReplay ( _parsedReplayData ) == false )
			{
				yield break;
			}
			
			yield return StartCoroutine ( NguiController.instance.SetLoadingProgress ( 60.0f , string.Empty ) );
			
			CreateHeroShot ();
			CreateTroopShot ();
			CreateBgShot ();
			CreateGuildMarkMaterial ();
			
			yield return StartCoroutine ( NguiController.instance.SetLoadingProgress ( 100.0f , string.Empty ) );
			
			Main.instance.gameModeLoadingState = Main.GameModeLoadingState.LOAD_COMPLETE;
			
			// WhiteOut takes 0.5 s and the wait is 0.51 s, so the screen is fully white before the
			// component is enabled and the loading HUD is removed.
			GUI.WhiteInOut.WhiteInOut.instance.WhiteOut ( 0.5f );
			
			yield return new WaitForSeconds ( 0.51f );
			
			// Enabling the component lets Unity call its per-frame updates from this point on.
			enabled = true;
					
			yield return StartCoroutine ( NguiController.instance.DeactivateLoadingHud () );
			
			yield return StartCoroutine ( ResourceManager.instance.UnloadUnusedAssets () );
			
			NguiController.instance.ActivateHud ( NguiController.HudType.ReplayGuildAttack );
			
			_replayGuildAttackHud = NguiController.instance.replayGuildAttackHud.GetComponent < ReplayGuildAttackHud > ();
			_replayGuildAttackHud.Init ();
			
			GUI.WhiteInOut.WhiteInOut.instance.WhiteIn ( 2.0f );
			
			if ( Main.instance.myPlayerDataManager.isTutorialComplete == true )
			{
				AssistantSystem.J.JGUI.instance.isGameInputAllowed = true;
			}
			
			// Marks playback as active just before the recorded command timer starts.
			_isReplaying = true;
			
			if ( Settings.instance.music == true )
			{
				if ( AudioController.IsPlaying ( "AttackMusic" ) == false )
				{
					AudioController.PlayMusic ( "AttackMusic" , Settings.instance.musicVolume );
				}
			}
			
			// Starts replaying the recorded commands last, once every entity they may refer to
			// exists.
			SetupRecordedCommandsTimer ();
			
			if ( Main.instance.myPlayerDataManager.isTutorialComplete == true )
			{
				AssistantSystem.J.JGUI.instance.isGameInputAllowed = true;
			}			
		}
		
		/// <summary>
		/// Builds both sides from the parsed data, creates their game objects and registers each
		/// one in _replayEntity by id. It returns false only when the data is null.
		/// </summary>
		protected override bool SetupReplay ( Player.Replay.ReplayData parsedReplayData )
		{
			if ( parsedReplayData == null )
			{
				// Stops the timer so nothing advances while the error popup is shown. Confirming
				// the popup goes back to build mode.
				TimerManager.instance.speed = 0.0f;
				
				SystemOneButtonPopup.InitArguments initArguments = new SystemOneButtonPopup.InitArguments();
				
				initArguments.resourceType = BasePopup.ResourceType.NONE;

				initArguments.titleText = LocalizationSystem.LocalizationTable.instance.GetString ( LocalizationSystem.LocalizationType.ReplayError_Title );
				initArguments.descText = LocalizationSystem.LocalizationTable.instance.GetString ( LocalizationSystem.LocalizationType.ReplayError_InvalidReplayData );
				
				initArguments.resourceType = BasePopup.ResourceType.NONE;
				initArguments.buttonText = LocalizationSystem.LocalizationTable.instance.GetString ( LocalizationSystem.LocalizationType.Popup_Confirm );
				
				initArguments.buttonClickHandler = ReturnToBuildMode;
				
				PopupManager.instance.Enqueue < SystemOneButtonPopup > ( initArguments , BasePopup.PopupType.SYSTEM );
				
				return false;
			}
			// place replay data pulled from parsedReplayData param to appropreate fields of respective controller objects
			replayTotalTime = parsedReplayData.battleTimeInSeconds;
			// Playback counts down from the full recorded battle length.
			replayRemainedTime = replayTotalTime;

			attackerPlayerUserInfo = _attackerInfo;
			defenderPlayerUserInfo = _defenderInfo;
			
			// Defender Player Data		
			defenderPlayerData = new PlayerData ( defenderPlayerUserInfo.id , false );
			defenderPlayerData.basicData.nickname = defenderPlayerUserInfo.nickName;
			
			// Only the parts present in the replay data are passed on, so a missing section is
			// left out instead of being deserialised as null.
			Dictionary < string , object > defenderDataToUse = new Dictionary < string , object > ();
			
			if ( parsedReplayData.defenderHeroData != null )
			{
				defenderDataToUse [ "heroData" ] = parsedReplayData.defenderHeroData;
			}
			
			if ( parsedReplayData.defenderBgData != null )
			{
				defenderDataToUse [ "bgData" ] = parsedReplayData.defenderBgData;
			}
			
			if ( parsedReplayData.defenderTroopData != null )
			{
				defenderDataToUse [ "troopData" ] = parsedReplayData.defenderTroopData;
			}

			// Sets a level of 1 for TroopType values 0 to 17 before deserialisation.
			for ( int j = 0 ; j < 18 ; j ++ )
			{
				defenderPlayerData.troopData.troopLevels.Add ( ( Player.Troop.TroopType ) j , 1 );
			}
			
			// The data is deserialised first, then gameplay state is reset, then it is arranged.
			// Arranging relies on the freshly reset state.
			defenderPlayerData.DeserializeReplay ( defenderDataToUse );
			defenderPlayerData.heroData.ResetGamePlayData ();
			defenderPlayerData.bgData.ResetGamePlayData ();
			
			defenderPlayerData.heroData.ArrangeData ();
			defenderPlayerData.bgData.ArrangeData ();

			// The defender gets a new guild data object whose plunderable totals come from the raw
			// log values, not the absolute values the result window uses.
			Player.Guild.GuildData defenderGuildData = new Player.Guild.GuildData ( defenderPlayerData );
			defenderPlayerData.SetGuildData ( defenderGuildData );

			defenderPlayerData.guildData.guildWarTotalPlunderableGold = _battleLog.plunderableGold;
			defenderPlayerData.guildData.guildWarTotalPlunderableNectar = _battleLog.plunderableNectar;
			
			// Attacker Player Data
			attackerPlayerData = new PlayerData ( attackerPlayerUserInfo.id , true );
			attackerPlayerData.basicData.nickname = attackerPlayerUserInfo.nickName;
			
			// The attacker's dictionary holds only troop and hero data. There is no building data
			// for the attacker side.
			Dictionary < string , object > attackerDataToUse = new Dictionary < string , object > ();
			
			if ( parsedReplayData.attackerTroopData != null )
			{
				attackerDataToUse [ "troopData" ] = parsedReplayData.attackerTroopData;
			}
			
			if ( parsedReplayData.attackerHeroData != null )
			{
				attackerDataToUse [ "heroData" ] = parsedReplayData.attackerHeroData;
			}

			attackerPlayerData.DeserializeReplay ( attackerDataToUse );
			attackerPlayerData.basicData.feverMode = parsedReplayData.feverMode;
			
			// The attacker's guild data is read from the same dictionary as the player data, then
			// arranged before being attached.
			Player.Guild.GuildData attackerGuildData = new Player.Guild.GuildData ( attackerPlayerData );
			attackerGuildData.Deserialize ( attackerDataToUse );
			attackerGuildData.ArrangeData ();
			attackerPlayerData.SetGuildData ( attackerGuildData );
			
			// Guild buffs are applied only when the replay recorded them. They go to the guild
			// data just attached.
			if ( parsedReplayData.attackerGuildBuffData != null )
			{
				SetupGuildDataWithGuildBuff ( attackerPlayerData.guildData , parsedReplayData.attackerGuildBuffData );
			}

			attackerPlayerData.troopData.ResetGamePlayData ();
			attackerPlayerData.heroData.ResetGamePlayData ();
			
			attackerPlayerData.troopData.ArrangeData ();
			attackerPlayerData.heroData.ArrangeData ();

			// Each side must point at the other before the Trojan horse and troop objects are
			// created.
			defenderPlayerData.enemyPlayerData = attackerPlayerData;
			attackerPlayerData.enemyPlayerData = defenderPlayerData;
			
			SetupTrojanHorse ();
	
			// Attacker troops report to CheckGameOver, so troop losses can end the replay.
			attackerPlayerData.troopData.CreateAllTroopGo ( Vector3.zero , CheckGameOver , Player.Troop.TroopRaceType.HUMAN , false );
			
			// Deployed troops, troops inside the Trojan horse and donation troops are each
			// registered so recorded commands can find them by id.
			foreach ( Player.Troop.TroopObject eachTroopObjectDeployed in attackerPlayerData.troopData.troopObjects )
			{
				RegisterEntity ( eachTroopObjectDeployed );
			}
			
			foreach ( Player.Troop.TroopObject eachTroopObjectInTrojanHorse in attackerPlayerData.troopData.troopObjectsInTrojanHorse )
			{
				RegisterEntity ( eachTroopObjectInTrojanHorse );
			}
			
			foreach ( Player.Troop.TroopObject eachTroopObjectInDonation in attackerPlayerData.troopData.troopObjectsListInDonation )
			{
				RegisterEntity ( eachTroopObjectInDonation );
			}
			
			// Defender donation troops get no game-over callback, so their deaths never end the
			// replay.
			defenderPlayerData.troopData.CreateDonationTroopGo ( Vector3.zero , null , Player.Troop.TroopRaceType.HUMAN , false , true );
			
			foreach ( Player.Troop.TroopObject eachTroopObjectInDonation in defenderPlayerData.troopData.troopObjectsListInDonation )
			{
				RegisterEntity ( eachTroopObjectInDonation );
			}
	
			// Every attacker hero is registered, but only heroes whose ids are in
			// deployedHeroObjectIds get a game object. The search is linear over that list for
			// each hero.
			foreach ( Player.Hero.HeroObject eachHeroObject in attackerPlayerData.heroData.heroObjects )
			{
				bool isDeployedHero = false;
				
				for ( int j = 0 ; j < parsedReplayData.deployedHeroObjectIds.Count ; j ++ )
				{
					if ( eachHeroObject.id == parsedReplayData.deployedHeroObjectIds [ j ] )
					{
						isDeployedHero = true;
						break;
					}
				}
				
				if ( isDeployedHero == true )
				{
					CreateHeroObjectGo ( eachHeroObject );
				}
				
				_replayEntity.Add ( eachHeroObject.id , eachHeroObject.compHeroObject );
			}
			
			// Buildings must exist before the defender heroes, whose placement reads their
			// temple's compBgObject.
			CreateAllBgObjectGo ();
			
			// Every building in the list is registered, including the types CreateAllBgObjectGo
			// skips. Any object that does not implement IDestructible is stored as null because of
			// the as cast.
			foreach ( Player.Bg.BgObject eachBgObject in defenderPlayerData.bgData.GetAllBgObjectsToList () )
			{
				_replayEntity.Add ( eachBgObject.id , ( object ) eachBgObject as Player.Common.Interface.IDestructible );
			}
			
			CreateDefenderHeroObjectGo ();

			return true;
		}
		
		/// <summary>
		/// Places the scenery at the map centre, at x = MAP_WIDTH / 2 and z = -MAP_HEIGHT / 2, then
		/// moves it back along the camera offset by 35 times QUATER_CAMERA_POS. Its planes are then
		/// scaled to the quarter map camera.
		/// </summary>
		protected void CreateScenery ( string resourcePath )
		{
			_goScenery = ( GameObject ) GameObject.Instantiate ( ResourceManager.instance.LoadResource < GameObject > ( resourcePath ) , new Vector3 ( Player.Bg.BgData.MAP_WIDTH * 0.5f , 0 , -Player.Bg.BgData.MAP_HEIGHT * 0.5f ) - QuarterMapSubController.QUATER_CAMERA_POS * 35.0f , Quaternion.Euler ( 0 , 0 , 0 ) );
			
			Player.Component.Effect.Effect_MovingPlaneForOrthoCamera [] effect_MovingPlaneForOrthoCameraArray = _goScenery.GetComponentsInChildren < Player.Component.Effect.Effect_MovingPlaneForOrthoCamera > ();
			
			foreach ( Player.Component.Effect.Effect_MovingPlaneForOrthoCamera eachEffect in effect_MovingPlaneForOrthoCameraArray )
			{
				// Each moving plane takes the camera's zoom range and the camera itself, and
				// UpdateScale applies them right away.
				eachEffect.minOrthographicSize = Main.instance.quarterMapSubController.orthographicSizeMin;
				eachEffect.maxOrthographicSize = Main.instance.quarterMapSubController.orthographicSizeMax;
				eachEffect.lookAtCamera = Main.instance.quarterMapSubController.quarterMapCamera;
				
				eachEffect.UpdateScale ();
			}
		}
		
		/// <summary>
		/// The field is cleared after Destroy so a later call does nothing.
		/// </summary>
		protected override void DestroyScenery ()
		{
			if ( _goScenery != null )
			{
				GameObject tempScenery = _goScenery;
			
				Destroy ( tempScenery );
				
				_goScenery = null;
			}
		}

		/// <summary>
		/// Guardian heroes are not covered by the base cleanup. Their skills are destroyed first,
		/// and only where a hero component exists.
		/// </summary>
		protected override void DestroyHeroGo ()
		{
			base.DestroyHeroGo ();

			if ( defenderPlayerData != null )
			{
				foreach ( Player.Hero.GuardianHeroObject eachGuardianHeroObject in defenderPlayerData.heroData.guardianHeroObjects )
				{
					if ( eachGuardianHeroObject.compHeroObject != null )
					{
						eachGuardianHeroObject.compHeroObject.DestroyAllSkill ( true );
					}
					
					eachGuardianHeroObject.DestroyHeroGo ();
				}
			}
		}
		
		/// <summary>
		/// Creates the cloud only once and only when a resource path is set. Unlike the scenery, it
		/// is offset toward the camera, by 4.4 times QUATER_CAMERA_POS.
		/// </summary>
		protected override void CreateBgIslandCoverCloud ()
		{
			if ( _bgIslandCoverCloudGo == null )
			{
				if ( string.IsNullOrEmpty ( bgIslandCoverCloudResourcePath ) == false )
				{
					_bgIslandCoverCloudGo = ( GameObject ) GameObject.Instantiate ( ResourceManager.instance.LoadResource < GameObject > ( bgIslandCoverCloudResourcePath ) , new Vector3 ( Player.Bg.BgData.MAP_WIDTH * 0.5f , 0 , -Player.Bg.BgData.MAP_HEIGHT * 0.5f ) + QuarterMapSubController.QUATER_CAMERA_POS * 4.4f, Quaternion.Euler ( 0 , 0 , 0 ) );
				
					Player.Component.Effect.Effect_MovingPlaneForOrthoCamera [] effect_MovingPlaneForOrthoCameraArray = _bgIslandCoverCloudGo.GetComponentsInChildren < Player.Component.Effect.Effect_MovingPlaneForOrthoCamera > ();
					
					foreach ( Player.Component.Effect.Effect_MovingPlaneForOrthoCamera eachEffect in effect_MovingPlaneForOrthoCameraArray )
					{
						eachEffect.minOrthographicSize = Main.instance.quarterMapSubController.orthographicSizeMin;
						eachEffect.maxOrthographicSize = Main.instance.quarterMapSubController.orthographicSizeMax;
						eachEffect.lookAtCamera = Main.instance.quarterMapSubController.quarterMapCamera;
						
						eachEffect.UpdateScale ();
					}
				}
			}
		}
		
		protected override void DestroyBgIslandCoverCloud ()
		{
			if ( _bgIslandCoverCloudGo != null )
			{
				GameObject tempLightFeatherIslandCoverCloud = _bgIslandCoverCloudGo;
			
				Destroy ( tempLightFeatherIslandCoverCloud );
				
				_bgIslandCoverCloudGo = null;
			}
		}
		
		/// <summary>
		/// Stops battle music, plays the win or lose track if it is not already playing, then opens
		/// the guild result window.
		/// </summary>
		protected override void CreateReplayResultUI ()
		{
			AudioController.StopMusic ();
			
			if ( _winBattle == true )
			{
				if ( Settings.instance.music == true )
				{
					if ( AudioController.IsPlaying ( "Win" ) == false )
					{
						AudioController.PlayMusic ( "Win" , Settings.instance.musicVolume );
					}
				}
			}
			else
			{
				if ( Settings.instance.music == true )
				{
					if ( AudioController.IsPlaying ( "Lose" ) == false )
					{
						AudioController.PlayMusic ( "Lose" , Settings.instance.musicVolume );
					}
				}
			}
			
			ReplayResultWindow.InitArguments initArguments = new ReplayResultWindow.InitArguments ();
			
			
			// Without a log, the window opens with default arguments.
			if ( _battleLog != null )
			{
				initArguments.alreadyWin = _battleLog.isWon;

				// Absolute values are used so the signs stored in the log do not affect what is
				// displayed.
				int plunderableGold = Mathf.Abs ( _battleLog.plunderableGold );
				int plunderableNectar = Mathf.Abs ( _battleLog.plunderableNectar );
				
				int plunderedGold = Mathf.Abs ( _battleLog.plunderedGold );
				int plunderedNectar = Mathf.Abs ( _battleLog.plunderedNectar );

				initArguments.attackUserName = attackerPlayerUserInfo.nickName;
				initArguments.attackUserLevel = attackerPlayerUserInfo.level;
				initArguments.attackUserChangedTrophy = _acquiredScore;
				initArguments.obtainedGold = plunderedGold;
				initArguments.obtainedNectar = plunderedNectar;

				initArguments.attackUserGuildUid = attackerPlayerUserInfo.guildUid;
				initArguments.attackUserGuildName = attackerPlayerUserInfo.guildName;
				initArguments.attackUserGuildSymbol = attackerPlayerUserInfo.guildSymbol;
				
				initArguments.defenceUserName = defenderPlayerUserInfo.nickName;
				initArguments.defenceUserLevel = defenderPlayerUserInfo.level;
				initArguments.defenceUserChangedTrophy = defenderPlayerUserInfo.changedTrophy;
				// What the defender had left. For example, plunderable gold of 1000 and plundered
				// gold of -300 become 1000 and 300, so 700 is shown.
				initArguments.availableLootGold = plunderableGold - plunderedGold;
				initArguments.availableLootNectar = plunderableNectar - plunderedNectar;

				initArguments.defenceUserGuildUid = defenderPlayerUserInfo.guildUid;
				initArguments.defenceUserGuildName = defenderPlayerUserInfo.guildName;
				initArguments.defenceUserGuildSymbol = defenderPlayerUserInfo.guildSymbol;

				initArguments.deployedTroopObjectsCountByTroopType = _battleLog.deployedTroopObjectsCountByTroopType;
				initArguments.deployedHeroInfoList = _battleLog.deployedHeroInfoList;
				initArguments.destroyedRate = _battleLog.destroyedRate;
			}
			
			// The HUD is switched off before the result window is pushed.
			NguiController.instance.ActivateHud ( NguiController.HudType.None );
			
			WindowManager.instance.PushWindow < ReplayGuildAttackResultWindow > ( initArguments , true );
		}
		
		/// <summary>
		/// These five building types get no game object in a guild attack replay. Every other
		/// defender building is created with CheckGameOver as its callback.
		/// </summary>
		protected override void CreateAllBgObjectGo ()
		{
			List < Player.Bg.BgType > excludeBgTypeList = new List < Player.Bg.BgType > ();
			
			excludeBgTypeList.Add ( Player.Bg.BgType.ARMYSHIP );
			excludeBgTypeList.Add ( Player.Bg.BgType.TROJANHORSE );
			excludeBgTypeList.Add ( Player.Bg.BgType.HEROHIGHALTAR );
			excludeBgTypeList.Add ( Player.Bg.BgType.HEROALTAR );
			excludeBgTypeList.Add ( Player.Bg.BgType.CLOUDALTAR );
			
			defenderPlayerData.bgData.CreateAllBgObjectGoExceptBgType ( excludeBgTypeList , CheckGameOver , true );
		}
		
		/// <summary>
		/// A defender hero appears only if it has a temple id and that temple is found and has hp
		/// above 0. It is placed 2 units along -forward from the temple's centre point.
		/// </summary>
		protected override void CreateDefenderHeroObjectGo ()
		{
			foreach ( Player.Hero.HeroObject eachHeroObject in defenderPlayerData.heroData.heroObjects )
			{
				if ( string.IsNullOrEmpty ( eachHeroObject.currentBgHeroTempleId ) == false )
				{
					eachHeroObject.currentBgHeroTemple = defenderPlayerData.bgData.GetBgObject ( eachHeroObject.currentBgHeroTempleId ) as Player.Bg.BgHeroTemple;

                    if (eachHeroObject.currentBgHeroTemple != null && eachHeroObject.currentBgHeroTemple.hp > 0)
					{
						eachHeroObject.CreateHeroGo ( eachHeroObject.currentBgHeroTemple.compBgObject.centerPoint - Vector3.forward * 2.0f, false );
						
						eachHeroObject.compHeroObject.cachedTempleCenterPoint = eachHeroObject.currentBgHeroTemple.compBgObject.centerPoint;
						eachHeroObject.compHeroObject.isAttacker = false ;
						
						eachHeroObject.CreateDefenseSkill ();
						
						defenderPlayerData.heroData.DeployHero ( eachHeroObject );
						
						// Forcing LOST_TARGET makes the hero's state machine begin by looking for
						// a target.
						eachHeroObject.compHeroObject.fsm.PerformTransition ( Player.Hero.FSM.HeroTransitionType.LOST_TARGET , true );
						eachHeroObject.compHeroObject.ShowHeroInfo ();
						
						CreateHeroAudioController ( eachHeroObject );
						
						// Heroes can already be registered from the attacker pass, so the id is
						// checked first.
						if ( _replayEntity.ContainsKey ( eachHeroObject.id ) == false )
						{
							_replayEntity.Add ( eachHeroObject.id , eachHeroObject.compHeroObject );
						}
					}
				}
			}
			
            // Guardians are created only when the defender has a guild hero temple. They start
            // hidden and inactive, with their executor skill ready.
            if (defenderPlayerData.bgData.cachedBgGuildHeroTemple != null)
			{
				foreach ( Player.Hero.GuardianHeroObject eachGuardianHeroObject in defenderPlayerData.heroData.guardianHeroObjects )
				{
					eachGuardianHeroObject.CreateHeroGo ( Vector3.zero , false );
					
					if ( eachGuardianHeroObject.compHeroObject != null )
					{
						eachGuardianHeroObject.compHeroObject.isAttacker = false ;
						
						eachGuardianHeroObject.CreateExecutorSkill ();
					
						eachGuardianHeroObject.compHeroObject.HideHeroInfo ();
						
						eachGuardianHeroObject.compHeroObject.gameObject.SetActive ( false );
					}
					
					// A guardian is registered even if CreateHeroGo left its compHeroObject null.
					if ( _replayEntity.ContainsKey ( eachGuardianHeroObject.id ) == false )
					{
						_replayEntity.Add ( eachGuardianHeroObject.id , eachGuardianHeroObject.compHeroObject );
					}
				}
			}
		}
	}
}
