/*
 * Runs a training battle in which the local player attacks an enemy base, both built from server
 * dictionaries, and then reports the result. Activate runs ActivateInterval, which rebuilds both
 * players' data, links each as the other's enemy, creates the map objects, and opens the training
 * HUD with a scout countdown. Attack mode starts on the first successful deploy or when that
 * countdown's timer fires. From then on, CheckGameOver (the destruction callback given to every
 * created object), the battle timer or Retreat calls EndBattle. EndBattle then leads through the
 * result coroutines to a result window chosen by TraingModeResultType. Refresh reloads the same
 * battle from the stored parameters, while Exit and Close return to build mode after a server
 * read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using RenriVo.AssistantSystem.J;
using RenriVo.Base;
using RenriVo.GUI;
using RenriVo.GUI.Components;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Hud;
using RenriVo.GUI.Popup;
using RenriVo.GUI.Windows;
using RenriVo.GUI.WhiteInOut;
using RenriVo.Manager;
using Player;
using Player.Bg;
using Player.Hero;
using Player.Product;
using Player.Troop;
using Player.Troop.FSM;
using BattleLog = Player.BattleLog;
using LocalizationSystem;

namespace RenriVo.Controller.MainController
{
	using Beebyte.Obfuscator;
	
	public class TrainingController : BattleController
	{
		/// <summary>
		/// Adds to the base battle parameters the choice of which result window
		/// ActivateResultWindow pushes when the battle ends.
		/// </summary>
		public class TrainingBattleParam : BattleParam
		{
			public TraingModeResultType traingModeResultType;
		}

		[Skip]
		public enum TraingModeResultType
		{
			SELF_ATTACK_RESULT,
			RETRY_ATTACK_RESULT
		}

		/// <summary>
		/// Troop type of the last deploy button that could actually deploy, or NONE; only
		/// OnDeployButtonClick writes it.
		/// </summary>
		TroopType _selectedButtonTroopType = TroopType.NONE;
		/// <summary>
		/// Value GetDeployTroopType hands to the base deploy logic; written by OnDeployButtonClick
		/// and SetDeployTroopType, reset to NONE in Init.
		/// </summary>
		TroopType _toBeDeployTroopType = TroopType.NONE;
		/// <summary>
		/// Regular troop buttons keyed by troop type; preset groups get their own map so
		/// OnDeployButtonClick can release every button of the other kind, and UpdateTroopUI
		/// refreshes both.
		/// </summary>
		Dictionary<TroopType, AttackDeployButton> _deployButtons = new Dictionary<TroopType, AttackDeployButton>();
		Dictionary<TroopType, AttackDeployButton> _presetDeploybuttons = new Dictionary<TroopType, AttackDeployButton>();
		/// <summary>
		/// One button per hero, at the same index as heroObjectsInHeroTemple, so index loops over
		/// either list stay in step.
		/// </summary>
		List<AttackDeployButton> _heroDeployButton = new List<AttackDeployButton>();
		[GameObjectWeakRef]
		public string heroSelectionPrefabRes;
		/// <summary>
		/// Created hidden in NormalUI or lazily in SetHeroSelectEffect; OnDisable drops the
		/// reference and DestroyAll destroys the object.
		/// </summary>
		GameObject _heroSelectionEffect;
		ProductType _toBeDeployProductType;
		TrainingHud _trainingUI;
		PlayerData _enemyPlayerData;

		/// <summary>
		/// One-shot latch: Retreat and Refresh clear it before acting, so repeated taps do nothing
		/// until Init sets it again on the next load.
		/// </summary>
		bool _isSceneChangeAllowed;
		/// <summary>
		/// True only while Refresh reloads; ActivateInterval then keeps the audio controller, map
		/// and scenery and only resets the camera.
		/// </summary>
		bool _isNextMode;
		/// <summary>
		/// Kept so that Refresh can re-run Activate with the same dictionaries and
		/// ActivateResultWindow can pick the result window.
		/// </summary>
		TrainingBattleParam _initArg;
		
		string attackStartTimerKey = "AttackStart";
		string attackEndTimerKey = "AttackEnd";
		/// <summary>
		/// Seconds ActivateResultWindow waits before building the result window.
		/// </summary>
		float _delayTime = 0.1f;

		/// <summary>
		/// Deploying is allowed in every state; where troops may land is limited by the position
		/// and tile checks below.
		/// </summary>
		protected override bool IsDeployAllowed()
		{
			return true;
		}

		/// <summary>
		/// Troops land in the enemy base, so deploy checks use the defender's map data.
		/// </summary>
		protected override bool IsDeployAllowedAtPos(Vector3 worldPos)
		{
			return GetDefender().bgData.CanDeploy(worldPos);
		}
		
		protected override bool IsDeployAllowedAtTile(IntVector2 tilePos)
		{
			return GetDefender().bgData.CanDeploy(tilePos);
		}
		
		protected override TroopType GetDeployTroopType()
		{
			return _toBeDeployTroopType;
		}

		protected override ProductType GetDeployProductType()
		{
			return _toBeDeployProductType;
		}

		/// <summary>
		/// Defender is the enemy linked in ActivateInterval; Deactivate clears that link on the
		/// manager's player data.
		/// </summary>
		public override PlayerData GetDefender()
		{
			return myPlayerData.enemyPlayerData;
		}

		protected override PlayerData GetAttacker()
		{
			return myPlayerData;
		}
		
		/// <summary>
		/// Adjusts a touch position into a landing point on the defender's map; Trojan horses skip
		/// the tile correction.
		/// </summary>
		protected override Vector3 GetDeployablePosFromPos(TroopType deployTroopType, Vector3 pos)
		{
			// Stays the raw position unless the drag correction below applies.
			var deployablePos = pos;
			var enemyData = GetDefender();
			// Without an enemy there is no map to test against, so the origin is returned.
			if(enemyData == null)
				return Vector3.zero;

			var tilePos = enemyData.bgData.ConvertPosToTilePos(pos);
			if(!IsDeployAllowedAtTile(tilePos) && deployTroopType != TroopType.TROJANHORSE)
			{
				// The corrected point is used only while the finger is dragging and the shifted
				// point itself allows deploying; otherwise the raw position is kept.
				var fixedPos = pos + enemyData.bgData.GetFixedPosition(tilePos);
				/*당기고놓기이고 배치가능지역일 경우*/
				if(_fingerInput.isDragging && IsDeployAllowedAtPos(fixedPos))
					deployablePos = fixedPos;
			}
			// On an obstacle tile the point is pushed one unit straight away from the obstacle
			// centre; e.g. point (5,0,5) with centre (5,0,4) gives direction (0,0,1) and result
			// (5,0,6). The tile is the one from the raw position, not the corrected one.
			if(enemyData.bgData.GetTile(tilePos.x, tilePos.y) is BgObstacle)
				deployablePos += (deployablePos - enemyData.bgData.GetTile(tilePos.x, tilePos.y).compBgTileObject.centerPoint).normalized;
			return deployablePos;
		}
		
		protected override Vector3 GetWalkablePos(Vector3 pos)
		{
			return pos;
		}
		
		/// <summary>
		/// True only when every troop object has been deployed and as many heroes are deployed as
		/// the attack hero list holds.
		/// </summary>
		protected override bool IsAllDeployed()
		{
			return myPlayerData.troopData.isAllTroopObjectsDeployed
					&& myPlayerData.heroData.deployedHeroObjectCount == heroObjectsInHeroTemple.Count;
		}

		/// <summary>
		/// Reset to false in Init and Deactivate; OnDeployButtonClick reads it to decide whether a
		/// hero press selects a hero for deploying.
		/// </summary>
		public bool isHeroDeployed { get; private set; }
		/// <summary>
		/// When set, EndBattleCoroutine skips its one-second wait; Retreat sets it when leaving
		/// before any deploy.
		/// </summary>
		public bool isEndImmediately { get; set; }

		public bool isSceneChangeAllowed
		{
			get {
				return _isSceneChangeAllowed;
			}
			set {
				_isSceneChangeAllowed = value;
			}
		}

		/// <summary>
		/// Before the attack starts (NORMAL), the battle ends at once with no delay. During BATTLE
		/// it ends with the usual delay. In any other state only the latch is spent.
		/// </summary>
		public void Retreat()
		{
			if(_isSceneChangeAllowed == false)
				return;
			_isSceneChangeAllowed = false;
			if(state == StateType.NORMAL)
			{
				Main.instance.backButtonAction = null;
				isEndImmediately = true;
				EndBattle(null);
			}
			else if(state == StateType.BATTLE)
			{
				EndBattle(null);
			}
		}

		/// <summary>
		/// Takes an object argument so it can also serve as the battle timer's callback. The base
		/// flag _endBattleInvoked turns calls from the timer, CheckGameOver or Retreat after the
		/// first into no-ops. An open popup is dequeued before the result sequence starts.
		/// </summary>
		public void EndBattle(object args)
		{
			if(_endBattleInvoked == false)
			{
				if(PopupManager.instance.IsPopupActive())
				{
					PopupManager.instance.Dequeue();
				}
				
				_endBattleInvoked = true;
				Main.instance.backButtonAction = null;
				StartCoroutine(EndBattleCoroutine());
			}
		}

		/// <summary>
		/// Order matters: play the end animation, stop the start timer, restore normal speed,
		/// optionally wait so the last hits show, record the result, open the result UI, and only
		/// then destroy the shot objects.
		/// </summary>
		IEnumerator EndBattleCoroutine()
		{
			ChangeAniStateBattleEnd(true);

			if(TimerManager.instance.IsTimerExist(GetAttackStartTimerKey ()))
			{
				TimerManager.instance.RemoveTimerItem(GetAttackStartTimerKey());
			}
			
			TimerManager.instance.speed = 1f;

			if(!isEndImmediately)
				yield return new WaitForSeconds(1f);
			
			if(_winBattle)
			{
				EventManager.instance.battleResult = EventManager.battleResultState.WIN;
			}
			else
			{
				EventManager.instance.battleResult = EventManager.battleResultState.LOSE;
			}
			
			CreateBattleResultUI(_winBattle);

			DestroyBgShot();
			DestroyTroopShot();
			
			yield return null;
		}

		/// <summary>
		/// Clears popups, windows and progress bars first so that nothing covers the result. The
		/// ENTERING mode is then replaced by WIN or LOSE in the interval coroutine, and leaving
		/// BATTLE mode ends the battle countdown loop.
		/// </summary>
		void CreateBattleResultUI(bool isWon)
		{
			PopupManager.instance.Clear( );
			WindowManager.instance.PopWindow(null);
			NguiController.instance.RemoveProgressBarAll();
			
			if(isWon)
			{
				state = StateType.WIN;
				uiMode = UIModeType.WIN_ENTERING;
				StartCoroutine(WinInterval());
			}
			else
			{
				state = StateType.LOSE;
				uiMode = UIModeType.LOSE_ENTERING;
				StartCoroutine(LoseInterval());
			}
		}

		/// <summary>
		/// Music is switched to the lose track only when music is enabled and that track is not
		/// already playing.
		/// </summary>
		IEnumerator LoseInterval()
		{
			AudioController.StopMusic( );
			
			if( true == Settings.instance.music
			   && AudioController.IsPlaying("Lose") == false )
			{
				AudioController.PlayMusic("Lose", Settings.instance.musicVolume);
			}
			
			uiMode = UIModeType.LOSE;
			UIResult();
			
			yield break;
		}
		
		/// <summary>
		/// Same sequence as LoseInterval, with the win track and WIN mode.
		/// </summary>
		IEnumerator WinInterval()
		{
			AudioController.StopMusic( );
			
			if( true == Settings.instance.music
			   && AudioController.IsPlaying("Win") == false )
			{
				AudioController.PlayMusic("Win", Settings.instance.musicVolume);
			}
			
			uiMode = UIModeType.WIN;
			UIResult();
			
			yield break;
		}
		
		/// <summary>
		/// Reached either as the scout timer's callback (args from the timer) or from the first
		/// successful deploy. Setting uiMode to BATTLE ends the ShowRemainStartBattleTime loop,
		/// which then removes the scout timer. Enemy villagers evacuate, and AttackUI starts the
		/// battle countdown.
		/// </summary>
		void EnterAttackMode(object args = null)
		{
			if( true == Settings.instance.music
			   && AudioController.IsPlaying("AttackMusic") == false )
			{
				AudioController.PlayMusic("AttackMusic", Settings.instance.musicVolume);
			}
			uiMode = UIModeType.BATTLE;
			state = StateType.BATTLE;
			_trainingUI.InitAttackUI();
			myPlayerData.enemyPlayerData.troopData.TransitionVillager(TroopTransitionType.EVACUATE);
			myPlayerData.enemyPlayerData.troopData.EvacuateBuilders();
			AttackUI();
		}

		/// <summary>
		/// Key that EndBattleCoroutine checks and removes if a timer is registered under it.
		/// </summary>
		string GetAttackStartTimerKey()
		{
			return "ATTACK_START_TIMER_KEY";
		}

		/// <summary>
		/// Ignores the game mode and argument and runs the common exit path.
		/// </summary>
		public override void Exit(Main.GameModeType gameMode, object argument)
		{
			Exit(null);
		}

		/// <summary>
		/// All timers are cleared first so that neither EnterAttackMode nor EndBattle can fire
		/// during teardown. EXITING mode also ends whichever countdown loop is running.
		/// </summary>
		public void Exit(object argument = null)
		{
			TimerManager.instance.Clear();
			TimerManager.instance.speed = 1f;
			uiMode = UIModeType.EXITING;
			StartCoroutine(ExitInterval(argument));
		}

		/// <summary>
		/// The loading HUD is raised before teardown so the user never sees a half-destroyed scene.
		/// The server read starts only if the game is still in TRAINING mode.
		/// </summary>
		IEnumerator ExitInterval(object argument = null)
		{
			yield return StartCoroutine(NguiController.instance.ActivateLoadingHud(NguiController.LoadingType.BUILD, 0, true));
			
			WindowManager.instance.PopAllWindow();
			DestroyAll();
			Deactivate();

			yield return StartCoroutine(NguiController.instance.SetLoadingProgress(10, string.Empty));

			if(Main.instance.gameMode == Main.GameModeType.TRAINING)
			{
				NetworkManager.instance.RequestReadAll(ResponseReadAll);
			}
		}

		/// <summary>
		/// On any server error it returns without hiding the progress dialog or starting build
		/// mode.
		/// </summary>
		public void ResponseReadAll(ServerErrorType errorType, Dictionary<string, object> myPlayerDataDic)
		{
			if(errorType != ServerErrorType.NONE)
				return;
			NguiController.instance.HideProgressDialog(false);
			Main.instance.buildController.Activate(myPlayerDataDic, true);
		}

		
		/// <summary>
		/// Resets the per-battle flags; ActivateInterval calls it on every load, including
		/// refreshes.
		/// </summary>
		public override void Init()
		{
			base.Init();
			
			_isSceneChangeAllowed = true;
			isHeroDeployed = false;
			_toBeDeployTroopType = TroopType.NONE;
			_winBattle = false;
			isEndImmediately = false;
		}

		/// <summary>
		/// A null parameter performs only the base activation; otherwise the parameter is expected
		/// to be a TrainingBattleParam, whose dictionaries drive the load.
		/// </summary>
		public override void Activate(BattleParam param)
		{
			base.Activate(param);
			
			if(param == null)
			{
				return;
			}

			_initArg = param as TrainingBattleParam;
			
			Activate(_initArg.playerData, _initArg.enemyPlayerData);
		}
		
		void Activate(Dictionary<string, object> myPlayerDataDic, Dictionary<string, object> enemyPlayerDataDic)
		{
			// Game input is turned off during loading only once the tutorial is complete; the end
			// of ActivateInterval turns it back on under the same condition.
			Main.instance.backButtonAction = null;
			Main.instance.currentBattleController = this;
			
			if(Main.instance.myPlayerDataManager.isTutorialComplete == true)
				JGUI.instance.isGameInputAllowed = false;
			
			StartCoroutine(ActivateInterval(myPlayerDataDic, enemyPlayerDataDic));
		}

		/// <summary>
		/// The order matters: my data must be built before CreateEnemyPlayerData, which reads my
		/// troop counts. Both players must be linked before any object creation, which goes through
		/// myPlayerData.enemyPlayerData. The progress steps run from 10 to 100.
		/// </summary>
		IEnumerator ActivateInterval(Dictionary<string, object> myPlayerDataDic, Dictionary<string, object> enemyPlayerDataDic)
		{
			var gameQuality = GameQualityTable.instance.GetGameQualityRecordByType(Settings.instance.gameQualityType);
			// On low-spec devices or when a quality setting asks for it, hidden windows are
			// destroyed before unused assets are unloaded, so their memory can be freed.
			if(JWWW.instance.myIni.lowSpec == true || gameQuality.clearWindowPopup == true || Main.instance.clearWindowPopup == true)
			{
				PopupManager.instance.DestroyInvisibleWindows();
				WindowManager.instance.DestroyInvisibleWindows();
			}

			yield return null;
			
			yield return StartCoroutine(ResourceManager.instance.UnloadUnusedAssets());

			Init();
			
			yield return StartCoroutine(NguiController.instance.SetLoadingProgress(10, string.Empty));
			
			Main.instance.gameMode = Main.GameModeType.TRAINING;

			// With no dictionary for my player, the existing myPlayerData is reused; my own guild
			// buffs come from the "myData" entry of the enemy dictionary.
			if(myPlayerDataDic != null)
			{
				myPlayerData = new PlayerData (Main.instance.myPlayerDataManager.userId, true);
				myPlayerData.Deserialize (myPlayerDataDic);
				
				var myGuildData = myPlayerData.SetGuildData (Main.instance.guildDataManager.myGuildData);

				if(enemyPlayerDataDic != null && enemyPlayerDataDic.ContainsKey ("myData") == true)
				{
					var myData = enemyPlayerDataDic.GetObject("myData") as Dictionary<string, object>;
					if(myData.ContainsKey ("guildBuffData") == true)
					{
						myGuildData.DeserializeBuffData(myData.GetObject("guildBuffData") as Dictionary<string, object>);
					}
				}
				
				myPlayerData.ArrangeData ();
				Main.instance.myPlayerDataManager.playerData = myPlayerData;
			}

			_enemyPlayerData = CreateEnemyPlayerData(enemyPlayerDataDic);
			_enemyPlayerData.ResetGamePlayData();

			yield return StartCoroutine(NguiController.instance.SetLoadingProgress(15, string.Empty));
			
			myPlayerData.ResetGamePlayData();
			
			// Takes a snapshot of troop data before any deployment changes it.
			Main.instance.myPlayerDataManager.playerData.troopData.SaveSnapshot();	
			
			// Every later hero count check compares against this list.
			heroObjectsInHeroTemple = myPlayerData.heroData.attackHeroList;
			
			SetupTrojanHorse(null);
			SetupDonationTroops();
			isDeployedDonationTroops = false;
			
			myPlayerData.enemyPlayerData = _enemyPlayerData;
			myPlayerData.enemyPlayerData.enemyPlayerData = myPlayerData;

			Main.instance.gameModeLoadingState = Main.GameModeLoadingState.LOADING;

			// On a refresh the audio controller, map and scenery already exist and are kept.
			if(_isNextMode == false)
			{
				CreateAudioController();
			}
			
			selectedHero = null;
			
			yield return StartCoroutine(NguiController.instance.SetLoadingProgress(20, string.Empty));

			if(_isNextMode == false)
			{
				Main.instance.quarterMapSubController.Activate(null, ConfigDataTable.instance.scrollMinX, ConfigDataTable.instance.scrollMaxX, ConfigDataTable.instance.scrollMinZ, ConfigDataTable.instance.scrollMaxZ);
				CreateScenery(sceneryResourcePath);
			}
			else
			{
				Main.instance.quarterMapSubController.ResetCameraTransform();
			}

			CreateJEffect();

			yield return StartCoroutine(NguiController.instance.SetLoadingProgress(30, string.Empty));
			
			CreateAllBgObjectGo();

			yield return StartCoroutine(NguiController.instance.SetLoadingProgress(50, string.Empty));

			// CheckGameOver is passed as the death callback, so each destroyed object re-checks
			// the end conditions.
			CreateTroopObjectGo(CheckGameOver, null);

			yield return StartCoroutine(NguiController.instance.SetLoadingProgress(60, string.Empty));

			// My heroes are created hidden at the origin until deployed; enemy heroes are placed
			// at their temples.
			CreateHeroObjectGo(true);
			CreateHeroAudio(true);
			
			CreateHeroObjectGo(false);
			CreateHeroAudio(false);

			// Deployable tiles are tinted red for the battle; ActivateResultWindow resets the tint
			// to white.
			Main.instance.quarterMapSubController.InitTileCanDeploy(Color.red);
			
			yield return StartCoroutine(NguiController.instance.SetLoadingProgress(70, string.Empty));

			CreateHeroShot();
			CreateTroopShot();
			CreateBgShot();

			CreateGuildMarkMaterial();
			
			yield return StartCoroutine(NguiController.instance.SetLoadingProgress(80, string.Empty));
			
			myPlayerData.enemyPlayerData.bgData.UpdateCanDeployArea(true);
			
			yield return StartCoroutine(NguiController.instance.SetLoadingProgress(100, string.Empty));

			// Enabled only after everything exists, so per-frame updates never see a half-built
			// scene.
			this.enabled = true;
			
			yield return null;
			
			uiMode = UIModeType.NORMAL;
			state = StateType.NORMAL;
			NormalUI();

			Main.instance.gameModeLoadingState = Main.GameModeLoadingState.LOAD_COMPLETE;
			
			// The 0.51 second wait lets the 0.5 second fade finish before the loading HUD is
			// removed.
			WhiteInOut.instance.WhiteOut(0.5f);
			yield return new WaitForSeconds(0.51f);
			
			yield return StartCoroutine(NguiController.instance.DeactivateLoadingHud());
			yield return StartCoroutine(ResourceManager.instance.UnloadUnusedAssets());
			
			if( true == Settings.instance.music
			   && AudioController.IsPlaying("BattleLobby") == false )
			{
				AudioController.PlayMusic("BattleLobby", Settings.instance.musicVolume);
			}
			
			// SFX volume follows the sound setting, and is zero when sound is off.
			if( true == Settings.instance.sound )
			{
				AudioController.SetCategoryVolume("SFX", Settings.instance.soundVolume);
			}
			else
			{
				AudioController.SetCategoryVolume("SFX", 0);
			}
			
			WhiteInOut.instance.WhiteIn(1f);
			
			if(Main.instance.myPlayerDataManager.isTutorialComplete == true)
				JGUI.instance.isGameInputAllowed = true;
			
		}

		/// <summary>
		/// Builds the enemy from the "enemyData" entry. It returns null, without touching
		/// troopCounts, when that entry or its "uid" is missing. It also fills troopCounts and
		/// troopLevels from my undeployed troops, skipping DONATION; e.g. 20 undeployed of one type
		/// yields count 20 with that type's current level, which CreateTroopDeployUI later turns
		/// into a button.
		/// </summary>
		PlayerData CreateEnemyPlayerData (Dictionary<string, object> enemyPlayerDataDic)
		{
			Dictionary<string, object> enemyData = null;
			
			if (enemyPlayerDataDic.ContainsKey ("enemyData") == true)
				enemyData = enemyPlayerDataDic.GetObject ("enemyData") as Dictionary<string, object>;

			PlayerData result = null;
			if(enemyData != null && enemyData.ContainsKey ("uid"))
			{
				var uid = enemyData.GetInt ("uid");
				result = new PlayerData (uid, false);
				result.Deserialize (enemyData);
				
				var guildData = result.SetGuildData (Main.instance.guildDataManager.enemyGuildData);

				if(enemyData.ContainsKey ("guildBuffData") == true)
				{
					guildData.DeserializeBuffData(enemyData.GetObject ("guildBuffData") as Dictionary<string, object>);
				}
				
				result.ArrangeData ();
			}
			else
			{
				return null;
			}
			
			foreach(var troopType in myPlayerData.troopData.undeployedTroopTypeCounts)
			{
				if(troopType.Key == TroopType.DONATION)
					continue;
				troopCounts.Add(troopType.Key, troopType.Value);
				troopLevels.Add(troopType.Key, myPlayerData.troopData.GetCurrentLevelTroopProductTable(troopType.Key).level);
			}
			return result;
		}
		
		/// <summary>
		/// Clears the controller's links on Main and on the manager's player data, then stops
		/// updates and timers. Setting enabled to false triggers OnDisable. The HUD object is
		/// destroyed only when the quality record or Main asks for it.
		/// </summary>
		public void Deactivate( )
		{
			currentMissionTable = null;
			selectedHero = null;
			
			Main.instance.gameModeLoadingState = Main.GameModeLoadingState.NONE;
			Main.instance.currentBattleController = null;
			isHeroDeployed = false;
			
			Main.instance.myPlayerDataManager.playerData.enemyPlayerData = null;

			this.enabled = false;
			TimerManager.instance.Clear();

			var gameQuality = GameQualityTable.instance.GetGameQualityRecordByType(Settings.instance.gameQualityType);
			if(gameQuality.clearHud == true ||
			   Main.instance.clearHud == true)
			{
				/*Hud 없어지는 모드일 경우 Hud를 제거함*/
				RenriVo.GUI.Hud.Hud hud = GetHud ();
				if (hud != null) 
				{
					if(hud.gameObject != null)
						Destroy(hud.gameObject);
				}
			}
			
		}

		/// <summary>
		/// Adds enemy heroes and the selection effect to the base teardown; NONE mode ends any
		/// running countdown loop.
		/// </summary>
		public override void DestroyAll( bool refreshMode = false)
		{
			base.DestroyAll( refreshMode );
			DestroyEnemyHeroGo();
			DestroyHeroSelectionEffect();

			uiMode = UIModeType.NONE;
		}
		#region GameObject 생성
		void CreateHeroObjectGo(bool isMine)
		{
			// True builds my attack heroes; false builds the heroes stationed in the enemy base.
			var targetPlayerData = isMine ? myPlayerData : myPlayerData.enemyPlayerData;
			if(isMine)
			{
				foreach(var heroObject in targetPlayerData.heroData.attackHeroList)
				{
					heroObject.CreateHeroGo(Vector3.zero, false, CheckGameOver);
					heroObject.compHeroObject.gameObject.SetActive(false);
				}
			}
			else
			{
				foreach(var heroObject in targetPlayerData.heroData.heroObjects)
				{
					if(heroObject != null && string.IsNullOrEmpty(heroObject.currentBgHeroTempleId) == false)
					{
						// Only heroes whose temple id resolves to a temple are created, each 2
						// units toward negative z from the temple centre. The centre is cached on
						// the hero, which is then marked deployed and registered with the track
						// map.
						heroObject.currentBgHeroTemple = targetPlayerData.bgData.GetBgObject(heroObject.currentBgHeroTempleId) as BgHeroTemple;
						if(heroObject.currentBgHeroTemple != null)
						{
							heroObject.CreateHeroGo(heroObject.currentBgHeroTemple.compBgObject.centerPoint - Vector3.forward * 2f, false, CheckGameOver);
							heroObject.compHeroObject.cachedTempleCenterPoint = heroObject.currentBgHeroTemple.compBgObject.centerPoint;
							targetPlayerData.heroData.DeployHero(heroObject);
							trackMap.RegisterUnit(heroObject.compHeroObject, false);
						}
					}
				}
			}
		}

		void CreateAllBgObjectGo()
		{
			// Every building is marked alive before creation; army ships and Trojan horses are
			// left out of this pass.
			myPlayerData.enemyPlayerData.bgData.SetAllBgAlive();
			var exceptedBgTypeList = new List<BgType>();
			exceptedBgTypeList.Add(BgType.ARMYSHIP);
			exceptedBgTypeList.Add(BgType.TROJANHORSE);
			myPlayerData.enemyPlayerData.bgData.CreateAllBgObjectGoExceptBgType(exceptedBgTypeList, CheckGameOver, true);
		}
		#endregion
		
		/// <summary>
		/// Uses the same latch as Retreat, so only one of the two can start per load.
		/// </summary>
		public void Refresh()
		{
			if(_isSceneChangeAllowed == false)
				return;
			_isSceneChangeAllowed = false;			
			StartCoroutine(RefreshInterval());
		}

		/// <summary>
		/// Stops timers and destroys the scene under a loading HUD, and waits a frame so destroyed
		/// objects are gone. _isNextMode must be set after Deactivate, because disabling the
		/// component runs OnDisable, which resets it to false.
		/// </summary>
		public IEnumerator RefreshInterval()
		{			
			yield return StartCoroutine(NguiController.instance.ActivateLoadingHud(NguiController.LoadingType.ATTACK, 0, true));
			
			uiMode = UIModeType.NONE;
			TimerManager.instance.Clear();
			TimerManager.instance.speed = 1f;
			DestroyAll( true );
			yield return null;

			Deactivate();
			_isNextMode = true;
			Activate(_initArg.playerData, _initArg.enemyPlayerData);
		}

		/// <summary>
		/// Skill targeting takes priority, so a tap used for a skill is not also treated as a
		/// deploy.
		/// </summary>
		protected override void UpdateNormalMode()
		{
			if(ProcessSkill() == true)
				return;
			
			/*배치 패킷 처리 */
			if(ProcessDeploy() == true)
				return;
		}

		/// <summary>
		/// Checks for a star each call, and returns true while game input is disallowed.
		/// </summary>
		protected override bool UpdatePreBattleMode()
		{
			IsWin();
			
			if(JGUI.instance.isGameInputAllowed == false)
				return true;

			return false;
		}

		new void OnDestroy()
		{
			_trainingUI = null;
		}

		/// <summary>
		/// Runs when Deactivate disables the component; it drops the effect reference and ends
		/// refresh mode.
		/// </summary>
		void OnDisable()
		{
			_heroSelectionEffect = null;
			_isNextMode = false;
		}

		#region Skill Deploy

		/// <summary>
		/// A skill tap counts only when a deployed hero exists, is in skill input mode and is
		/// deployed, and the HUD skill button is pressed.
		/// </summary>
		protected override bool IsReadyToUseSkill()
		{
			if(myDeployedHero != null && myDeployedHero.isHeroSkillInputMode && myDeployedHero.isDeployed && _trainingUI.isPressedSkillButton)
				return true;
			return false;
		}

		/// <summary>
		/// Turns the controller toward the target, hides that hero's skill buttons, fires the skill
		/// and leaves skill input mode, so the next tap is a normal one.
		/// </summary>
		public override void UseSkill(Vector3 worldPos)
		{
			var dir = worldPos - transform.position;
			transform.rotation = Quaternion.LookRotation(dir);
			
			_trainingUI.ShowSkillButtons(myDeployedHero.id, false);
			myDeployedHero.compHeroObject.UseActiveSkill(worldPos);
			myDeployedHero.isHeroSkillInputMode = false;
			
			Main.instance.quarterMapSubController.ShakeCamera(true, WrapMode.Clamp);
		}

		/// <summary>
		/// Any type set here is deployed as a troop, never as a hero.
		/// </summary>
		public override void SetDeployTroopType(TroopType troopType)
		{
			_toBeDeployProductType = ProductType.TROOP;
			_toBeDeployTroopType = troopType;
		}

		/// <summary>
		/// Write-only; forwards the pressed state to the HUD, which IsReadyToUseSkill reads.
		/// </summary>
		public bool isPressActiveButton { set { _trainingUI.isPressedSkillButton = value; } }
		#endregion

		#region 공격 모드 시작

		/// <summary>
		/// The first successful deploy while still scouting starts attack mode; the button counts
		/// are refreshed after every deploy.
		/// </summary>
		protected override bool Deploy(Vector3 worldPos)
		{
			if(base.Deploy(worldPos))
			{
				if(uiMode != UIModeType.BATTLE)
				{
					EnterAttackMode();
				}
				UpdateTroopUI();
				return true;
			}
			return false;
		}

		/// <summary>
		/// After a hero deploy the skill buttons appear for the selected hero, and the HUD is told
		/// a hero is out.
		/// </summary>
		public override bool DeployHero(Vector3 worldPos)
		{
			if(base.DeployHero(worldPos))
			{
				if(uiMode != UIModeType.BATTLE)
				{
					EnterAttackMode();
				}
				if(myDeployedHero != null)
				{
					_trainingUI.ShowSkillButtons(selectedHero.id, true);
					_trainingUI.ChangeActiveSkillButton(myDeployedHero);
					
					_trainingUI.isHeroDeployed = true;
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Set by IsWin once any star is earned, or by CheckGameOver when every building falls.
		/// Result windows read it as alreadyWin; Init and NormalUI reset it.
		/// </summary>
		bool _winBattle;
		/// <summary>
		/// Latches a win on the first star and relabels the HUD's end battle button, but does not
		/// itself end the battle.
		/// </summary>
		void IsWin()
		{
			if(_winBattle == true)
				return;
			if(myPlayerData.enemyPlayerData.bgData.starsFromBattle == 0)
				return;

			_winBattle = true;

			if(_trainingUI != null && _trainingUI.endBattleButtonGo.gameObject.activeInHierarchy == true)
			{
				_trainingUI.endBattleButtonGo.GetComponentInChildren<UILabel>().text = LocalizationTable.instance.GetString(LocalizationType.AttackHud_EndBattle);
			}
		}
		#endregion

		/// <summary>
		/// Called on every destruction. A building ends the battle as a win once all buildings are
		/// gone, walls are rearranged, and it returns before the attacker checks. External troops
		/// are dropped from my deployed list so the counts below ignore them.
		/// </summary>
		void CheckGameOver(object destroyedObject)
		{
			var bgObject = destroyedObject as BgObject;

			if(bgObject != null)
			{
				if(myPlayerData.enemyPlayerData.bgData.IsAllBgObjectsDestroyed)
				{
					_winBattle = true;
					EndBattle(null);
				}
				if(bgObject.bgType == BgType.WALL)
				{
					ArrangeDestroyedWall(bgObject as BgWall);
				}
				return;
			}
			else if(destroyedObject is TroopObject)
			{
				var victim = destroyedObject as TroopObject;
				if(victim.isExternal)
				{
					myPlayerData.troopData.deployedTroopObjects.Remove(victim);
				}
			}
			
			// Ends the battle when every troop, every preset troop and every hero is deployed, and
			// all deployed troops and heroes are dead.
			if(myPlayerData.troopData.isAllTroopObjectsDeployed
			   && myPlayerData.troopData.isAllDeployedTroopObjectsDead
			   && totalPresetTroopCount == _deployedPresetTroopObjects.Count
			   && myPlayerData.heroData.deployedHeroObjectCount == heroObjectsInHeroTemple.Count
			   && myPlayerData.heroData.deadHeroObjectCount == myPlayerData.heroData.deployedHeroObjectCount)
			{
				EndBattle(null);
			}
			else if(myPlayerData.troopData.isAllTroopObjectsDeployed
			        && totalPresetTroopCount == _deployedPresetTroopObjects.Count)
			{
				var aliveObject = myPlayerData.troopData.GetAliveDeployedTroopObject();
				if(aliveObject.Count() == 1
				   && aliveObject[0].troopType == TroopType.TROJANHORSE
				   && myPlayerData.heroData.deployedHeroObjectCount == heroObjectsInHeroTemple.Count
				   && myPlayerData.heroData.deadHeroObjectCount == myPlayerData.heroData.deployedHeroObjectCount)
				{
					EndBattle(null);
				}
			}
		}
		
		public override bool IsFeverMode( )
		{
			if( Main.instance.gameMode == Main.GameModeType.TRAINING )
				return false;

			return false;
		}

		public override void OnDeathMyTroop(object destroyedObject)
		{
			CheckGameOver(destroyedObject);
		}
		
		/// <summary>
		/// Enemy troop deaths do not affect the outcome in training.
		/// </summary>
		public override void OnDeathEnemyTroop(object destroyedObject)
		{
		}
		
		protected override void CreateEnemyTroop(CallbackTroopObjectDelegate cbEnemyTroopDeath)
		{
			// Donation troops are created only when the enemy actually holds some; audio is set up
			// for all enemy troop types.
			if(myPlayerData.enemyPlayerData.troopData != null)
			{
				if(myPlayerData.enemyPlayerData.troopData.totalTroopObjectCountInDonation > 0)
				{
					myPlayerData.enemyPlayerData.troopData.CreateDonationTroopGo(Vector3.zero, cbEnemyTroopDeath, TroopRaceType.HUMAN, false, true);
				}
				
				CreateTroopAudioController(myPlayerData.enemyPlayerData.troopData.troopTypes);
			}
		}

		protected override void CreateVillagers ()
		{
			// Seven villager creation calls, each asking for one villager.
			const int villagerNum = 1;
			for (int i = 0; i < 7; i++)
				myPlayerData.enemyPlayerData.troopData.CreateNewVillgerObject (false, true, TroopRaceType.HUMAN, villagerNum);
		}

		protected override void CreateBuilders ()
		{
			// Builders are refreshed only while the game mode is TRAINING.
			if(Main.instance.gameMode == Main.GameModeType.TRAINING)
				myPlayerData.enemyPlayerData.bgData.RefreshBuilders(false);
		}

		protected override RenriVo.GUI.Hud.Hud GetHud( )
		{
			return _trainingUI;
		}

		#region 초기 UI들 세팅
		/// <summary>
		/// Resets the win flag, opens the training HUD and builds hero and troop buttons. The first
		/// hero button is pressed, or else the first troop button, or else the first preset button.
		/// The selection effect is created hidden, and the scout countdown starts.
		/// </summary>
		void NormalUI()
		{
			_winBattle = false;
			NguiController.instance.ActivateHud(NguiController.HudType.Training);
			_trainingUI = NguiController.instance.trainingHud.GetComponent<TrainingHud>();
			_trainingUI.onInitFinishedHandler = OnInitFinish;
			_trainingUI.InitAttackUI(true);
			CreateHeroUI();
			CreateTroopDeployUI();
			UpdateTroopUI();
			
			if(heroObjectsInHeroTemple.Count > 0)
				_heroDeployButton.ElementAt(0).Process();
			else if (_deployButtons.Count > 0)
				_deployButtons.ElementAt(0).Value.Process();
			else if (_presetDeploybuttons.Count > 0)
				_presetDeploybuttons.ElementAt(0).Value.Process();

			if (!string.IsNullOrEmpty (heroSelectionPrefabRes)) {
				_heroSelectionEffect = Instantiate (ResourceManager.instance.LoadResource<GameObject> (heroSelectionPrefabRes), Vector3.zero, Quaternion.identity) as GameObject;
				if (_heroSelectionEffect != null) {
					_heroSelectionEffect.SetActive (false);
				}
			}		
			StartCoroutine(ShowRemainStartBattleTime());
		}
		void OnInitFinish()
		{
		}
		/// <summary>
		/// Refreshes the deploy area for battle; the battle countdown starts only in TRAINING mode.
		/// </summary>
		void AttackUI()
		{
			myPlayerData.enemyPlayerData.bgData.UpdateCanDeployArea ();
			if(Main.instance.gameMode == Main.GameModeType.TRAINING)
				StartCoroutine (ShowRemainEndBattleTime());
		}
		#region 공격버튼 생성
		/// <summary>
		/// Trojan horse and donation buttons appear only when their count is exactly 1, with levels
		/// from the cached buildings. Other types need a count above zero. index counts only
		/// regular buttons and is passed to ArrangeDeployButtons. Preset groups with no objects are
		/// skipped, and each group's level comes from its first object.
		/// </summary>
		void CreateTroopDeployUI()
		{
			_deployButtons.Clear();
			_presetDeploybuttons.Clear();
			_trainingUI.DeleteOldButtons();
			var index = 0;
			foreach(var troopType in troopCounts)
			{
				AttackDeployButton deployButton = null;
				if(troopType.Key == TroopType.TROJANHORSE
				   && troopType.Value == 1)
				{
					deployButton = _trainingUI.CreateDeployButton(troopType.Key, troopType.Value, myPlayerData.bgData.cachedTrojanHorse.bgProductTable.level, false);
				}
				else if(troopType.Key ==TroopType.DONATION
				        && troopType.Value == 1)
				{
					deployButton = _trainingUI.CreateDeployButton(troopType.Key, troopType.Value, myPlayerData.bgData.cachedGuildHall.bgProductTable.level, false);
				}
				else if(troopType.Value > 0)
				{
					deployButton = _trainingUI.CreateDeployButton(troopType.Key, troopType.Value, troopLevels[troopType.Key], false);
				}
				
				if(deployButton != null)
				{
					index ++;
					_deployButtons.Add(troopType.Key, deployButton);
					deployButton.isPressed = false;
				}
			}
			
			foreach(var preset in _presetTroopObjects)
			{
				AttackDeployButton deployButton = null;
				if(preset.Value.Count == 0)
					continue;
				
				var firstObject = preset.Value.ElementAt(0);
				var level = firstObject.troopProductTable.level;
				deployButton = _trainingUI.CreateDeployButton(preset.Key, preset.Value.Count, level, true);
				
				if(deployButton != null)
				{
					_presetDeploybuttons.Add(preset.Key, deployButton);
					deployButton.isPressed = false;
				}
			}
			_trainingUI.ArrangeDeployButtons(index);
		}
		/// <summary>
		/// One hero button per attack hero by index, followed by skill button and effect setup on
		/// the training HUD.
		/// </summary>
		void CreateHeroUI()
		{
			var heroCount = heroObjectsInHeroTemple.Count;

			_heroDeployButton = new List<AttackDeployButton>();

			for (int i = 0; i < heroCount; i++)
				_heroDeployButton.Add(_trainingUI.CreateHeroDeployButton(i, false, heroObjectsInHeroTemple[i]));
			NguiController.instance.trainingHud.GetComponent<TrainingHud>().InitSkillButton();
			NguiController.instance.trainingHud.GetComponent<TrainingHud>().InitSkillEffect();
		}
		
		#endregion

		/// <summary>
		/// Only troop types and preset groups that own a button are updated.
		/// </summary>
		void UpdateTroopUI()
		{
			foreach(var troopType in troopCounts)
			{
				AttackDeployButton deployButton;
				if(_deployButtons.TryGetValue(troopType.Key, out deployButton))
				{
					deployButton.UpdateTroopCount(troopType.Value);
				}
			}
			
			foreach(var preset in _presetTroopObjects)
			{
				AttackDeployButton deployButton = null;
				if(_presetDeploybuttons.TryGetValue(preset.Key, out deployButton))
				{
					deployButton.UpdateTroopCount(preset.Value.Count);
				}
			}
		}

		/// <summary>
		/// Pressing a troop type releases every other button of the same kind and every button of
		/// the other kind, and leaves hero skill input mode.
		/// </summary>
		public void OnDeployButtonClick (TroopType selectedButtonTroopType, bool isSelectedPresetTroop)
		{
			if (myDeployedHero != null && selectedButtonTroopType != TroopType.NONE)
				myDeployedHero.isHeroSkillInputMode = false;

			if(isSelectedPresetTroop != isPresetTroop)
				isPresetTroop = isSelectedPresetTroop;

			foreach(var attackButton in isSelectedPresetTroop ? _presetDeploybuttons.Values : _deployButtons.Values)
			{
				if(attackButton.deployTroopType != selectedButtonTroopType)
				{
					attackButton.isPressed = false;
				}
			}
			foreach(var attackButton in !isSelectedPresetTroop ? _presetDeploybuttons.Values : _deployButtons.Values)
			{
				attackButton.isPressed = false;
			}
			// Releases the other hero buttons and moves the selection effect to the selected hero,
			// or hides it if that hero is dead.
			if(selectedButtonTroopType == TroopType.HERO)
			{
				for (int i = 0; i < heroObjectsInHeroTemple.Count; i++)
				{
					var heroDeployButton = _trainingUI.heroDeployButtons[i];
					if(heroDeployButton.currentHeroObject != selectedHero)
					{
						heroDeployButton.isPressed = false;
					}
				}
				if(_heroSelectionEffect != null)
				{	
					if(selectedHero.isAlive == true)
					{
						SetHeroSelectEffect(selectedHero, true);
					}
					else
					{
						SetHeroSelectEffect(null, false);
					}
				}
				
				// Before any hero is deployed, the press arms a hero deploy. Afterwards no troop
				// type is armed, and the product stays HERO only while some hero is still
				// undeployed.
				if(isHeroDeployed == false)
				{
					_toBeDeployTroopType = TroopType.HERO;
					_selectedButtonTroopType = TroopType.HERO;
					_toBeDeployProductType = ProductType.HERO;
				}
				else
				{
					_toBeDeployTroopType = TroopType.NONE;
					_selectedButtonTroopType = TroopType.NONE;
					bool isAllDeployed = true;
					foreach(var hero in heroObjectsInHeroTemple)
					{
						if(hero.isDeployed == false)
						{
							isAllDeployed = false;
							break;
						}
					}
					if(isAllDeployed)
					{
						_toBeDeployProductType = ProductType.NONE;
					}
					else
					{
						_toBeDeployProductType = ProductType.HERO;	
					}
				}
				return;
			}
			
			// A troop press releases all hero buttons; the type is armed only if it still has
			// deployable objects, otherwise everything is set to NONE.
			var heroCount = heroObjectsInHeroTemple.Count;
			for (int i = 0; i < heroCount; i++)
				_heroDeployButton[i].isPressed = false;
			
			var deployableTroopObjectCount = GetDeployableTroopObjectCount (selectedButtonTroopType, isSelectedPresetTroop);
			if (deployableTroopObjectCount > 0)
			{
				_selectedButtonTroopType = selectedButtonTroopType;
				_toBeDeployProductType = ProductType.TROOP;
				_toBeDeployTroopType = selectedButtonTroopType;
			}
			else
			{
				_selectedButtonTroopType = TroopType.NONE;
				_toBeDeployProductType = ProductType.NONE;
				_toBeDeployTroopType = TroopType.NONE;
			}
		}
		#endregion
		
		/*영웅 선택 이펙트 생성 */
		public override void SetHeroSelectEffect(HeroObject selectedHero, bool activate)
		{
			// Creates the effect lazily; if the resource fails to load, it returns without doing
			// anything.
			if (_heroSelectionEffect == null && !string.IsNullOrEmpty (heroSelectionPrefabRes)) {
				_heroSelectionEffect = Instantiate (ResourceManager.instance.LoadResource<GameObject> (heroSelectionPrefabRes), Vector3.zero, Quaternion.identity) as GameObject;
				if (_heroSelectionEffect != null) {
					_heroSelectionEffect.SetActive (false);
				} else {
					return;
				}
			}
			if(!activate)
			{
				_heroSelectionEffect.SetActive(false);
				return;
			}
			if(selectedHero == null)	return;

			// The effect is placed at the hero and shown only if the hero is deployed.
			_heroSelectionEffect.transform.position = selectedHero.position;
			_heroSelectionEffect.transform.localScale = Vector3.one;
			if(selectedHero.isDeployed)
			{
				_heroSelectionEffect.SetActive(true);
			}
			else
			{
				_heroSelectionEffect.SetActive(false);
			}
			
			/*Hero Go가 존재할 경우에만 파티클을 활성화 시킨다*/
			if(selectedHero.compHeroObject != null  && selectedHero.compHeroObject.gameObject.activeSelf)
			{
				_heroSelectionEffect.transform.parent = selectedHero.compHeroObject.transform;
				selectedHero.compHeroObject.StartCoroutine (HeroSelectionEffectFixedRotation());
			}
		}

		/// <summary>
		/// Resets the effect's world rotation every frame so it does not turn with its parent, and
		/// stops once the effect is inactive or destroyed.
		/// </summary>
		IEnumerator HeroSelectionEffectFixedRotation() {
			while (_heroSelectionEffect != null && _heroSelectionEffect.activeSelf) {
				_heroSelectionEffect.transform.rotation = Quaternion.identity;
				yield return null;
			}
		}
		
		void DestroyHeroSelectionEffect()
		{
			if(_heroSelectionEffect != null)
				Destroy(_heroSelectionEffect);
		}

		/// <summary>
		/// Adds the scout timer only if it is missing; when it expires it calls EnterAttackMode.
		/// The label is rewritten only when the remaining time changes. The timer is removed once
		/// the loop ends, so it cannot fire after attack mode has started some other way.
		/// </summary>
		IEnumerator ShowRemainStartBattleTime()
		{
			/*남은 공격시간체크*/
			if(!TimerManager.instance.IsTimerExist(attackStartTimerKey))
			{
				TimerManager.instance.AddTimerItem(TimerManager.TimerType.LocalGameTime, attackStartTimerKey, EnterAttackMode, null, ConfigDataTable.instance.attackScoutTime);
			}
			
			_trainingUI.remainTimeStateLabel.text = LocalizationTable.instance.GetString (LocalizationType.AttackHud_RemainStartBattleTime);

			var oldRemainedTime = 0L;
			while(uiMode == UIModeType.NORMAL)
			{
				var currentRemainedTime = TimerManager.instance.GetRemainingTime(attackStartTimerKey);
				if(currentRemainedTime != oldRemainedTime)
				{
					oldRemainedTime = currentRemainedTime;
					_trainingUI.remainTimeLabel.text = JWWW.instance.serverTimestamp.GetRemainingTimeToString(currentRemainedTime);
				}
				yield return null;
			}
			/*혹시모르니 리무브해줍니다*/
			TimerManager.instance.RemoveTimerItem(attackStartTimerKey);
		}

		/// <summary>
		/// Same pattern as the scout countdown, with the battle timer calling EndBattle and the
		/// loop running while in BATTLE mode.
		/// </summary>
		IEnumerator ShowRemainEndBattleTime()
		{
			if(!TimerManager.instance.IsTimerExist(attackEndTimerKey))
			{
				TimerManager.instance.AddTimerItem(TimerManager.TimerType.LocalGameTime, attackEndTimerKey, EndBattle, null, ConfigDataTable.instance.attackTime);
			}
			
			_trainingUI.remainTimeStateLabel.text = LocalizationTable.instance.GetString (LocalizationType.AttackHud_RemainEndBattleTime);
			var oldRemainedTime = 0L;
			while(uiMode == UIModeType.BATTLE)
			{
				var currentRemainingTime = TimerManager.instance.GetRemainingTime(attackEndTimerKey);
				if(currentRemainingTime != oldRemainedTime)
				{
					oldRemainedTime = currentRemainingTime;
					_trainingUI.remainTimeLabel.text = JWWW.instance.serverTimestamp.GetRemainingTimeToString(currentRemainingTime);
				}
				yield return null;
			}
			/*혹시모르니 리무브해줍니다*/
			TimerManager.instance.RemoveTimerItem(attackEndTimerKey);
		}

		void UIResult()
		{
			StartCoroutine (ActivateResultWindow());
		}
		
		/// <summary>
		/// Summarises my deployed heroes and counts deployed troops per type, e.g. three of one
		/// type give one entry with count 3 and the first one's level. The window shows guild
		/// training mode whenever the enemy's userId is not zero. Finally the deploy tile tint is
		/// reset to white.
		/// </summary>
		IEnumerator ActivateResultWindow()
		{
			TimerManager.instance.speed = 1f;

			yield return new WaitForSeconds(_delayTime);
			
			
			if(Main.instance.gameMode == Main.GameModeType.TRAINING)
			{
				var deployedHeroInfo = new List<BattleLog.DeployedHeroInfo>();
				var deployedTroopInfo = new Dictionary<TroopType, BattleLog.DeployedTroopInfo>();

				foreach(var heroObject in Main.instance.myPlayerDataManager.playerData.heroData.deployedHeroObjects)
				{
					var hero = new BattleLog.DeployedHeroInfo();
					hero.heroProductTableID = heroObject.heroProductTable.id;
					hero.ownerID = Main.instance.myPlayerDataManager.userId.ToString();
					deployedHeroInfo.Add(hero);
				}

				foreach(var troopObject in Main.instance.myPlayerDataManager.playerData.troopData.deployedTroopObjects)
				{
					if(deployedTroopInfo.ContainsKey(troopObject.troopType))
						deployedTroopInfo[troopObject.troopType].deployedCount++;
					else
					{
						var troopInfo = new BattleLog.DeployedTroopInfo();
						troopInfo.deployedCount = 1;
						troopInfo.level = troopObject.troopProductTable.level;
						troopInfo.troopType =  troopObject.troopType;
						deployedTroopInfo.Add(troopInfo.troopType, troopInfo);
					}
				}

				switch(_initArg.traingModeResultType)
				{
					case TraingModeResultType.SELF_ATTACK_RESULT:
						var arguments = new TrainingResultWindow.InitArguments();
						arguments.alreadyWin = _winBattle;
						arguments.deployedHeroInfoList = deployedHeroInfo;
						arguments.deployedTroopObjectsCountByTroopType = deployedTroopInfo;
						arguments.destroyedRate = Main.instance.myPlayerDataManager.playerData.enemyPlayerData.bgData.destroyedRate;
						arguments.starCount = Main.instance.myPlayerDataManager.playerData.enemyPlayerData.bgData.starsFromBattle;
						arguments.isGuildTrainingMode = (_enemyPlayerData.userId == 0? false : true);
						WindowManager.instance.PushWindow<TrainingResultWindow>(arguments, true);
						break;
					case TraingModeResultType.RETRY_ATTACK_RESULT:
						var retryAttackResultArguments = new TrainingRetryAttackResultWindow.InitArguments();
						retryAttackResultArguments.alreadyWin = _winBattle;
						retryAttackResultArguments.deployedHeroInfoList = deployedHeroInfo;
						retryAttackResultArguments.deployedTroopObjectsCountByTroopType = deployedTroopInfo;
						retryAttackResultArguments.destroyedRate = Main.instance.myPlayerDataManager.playerData.enemyPlayerData.bgData.destroyedRate;
						retryAttackResultArguments.starCount = Main.instance.myPlayerDataManager.playerData.enemyPlayerData.bgData.starsFromBattle;
						retryAttackResultArguments.isGuildTrainingMode = (_enemyPlayerData.userId == 0? false : true);
						WindowManager.instance.PushWindow<TrainingRetryAttackResultWindow>(retryAttackResultArguments, true);
						break;
				}
			}
			Main.instance.quarterMapSubController.InitTileCanDeploy(Color.white);
		}
		/// <summary>
		/// Runs the same teardown and server read as Exit, but without clearing timers first.
		/// </summary>
		public override void Close()
		{
			StartCoroutine(ExitInterval());
		}
	}
}
