/*
 * Runs the mode for visiting another player's base. Activate builds or reuses the visitor's own
 * PlayerData, builds the friend's PlayerData from a dictionary and links the two as each other's
 * enemyPlayerData. ActivateInterval then creates the friend's scene objects while stepping the
 * loading bar, fades, and shows the Visit HUD. While enabled, Update watches for an idle timeout
 * and turns taps on the friend's tiles into building-menu selections. Exit reverses this behind
 * the loading HUD and hands control to buildController, and FriendRequest sends a request to the
 * visited user and reports the result in a popup.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RenriVo.Base;
using RenriVo.Manager;
using RenriVo.GUI;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Hud;
using RenriVo.GUI.Popup;
using RenriVo.GUI.WhiteInOut;
using RenriVo.AssistantSystem.J;
using RenriVo.AssistantSystem.JTransform;
using RenriVo.Controller.SubController;
using LocalizationSystem;
using Player;
using Player.Bg;
using Player.Troop;
using Player.Hero;
using Player.Mission;
using Player.Component;
using Player.Vip;
using Player.Component.Effect;
using Player.Guild;
using Player.Guide;

namespace RenriVo.Controller.MainController
{
	public class VisitController : MonoBehaviour
	{
		[GameObjectWeakRef]
		public string sceneryResourcePath = "System/Bg/Scenery/Scenery_NormalSky" ;
		[GameObjectWeakRef]
		public string jEffectResourcePath = "Effect/JEffect_Build_Prefab";
		[GameObjectWeakRef]
		public string audioResourcePath = "Audio/AudioController_Build_Prefab";
		
		/// <summary>
		/// Objects made by the Create* methods and released by the matching Destroy* methods; each
		/// is null when not instantiated.
		/// </summary>
		GameObject _goScenery = null;
		JEffect _compJEffect = null;
		GameObject _goAudioController = null;
		
		
		/// <summary>
		/// Set to null when the visit activates and when it deactivates.
		/// </summary>
		public HeroObject selectedHero = null;
		
		/// <summary>
		/// Heroes in the friend's temples, keeping only those whose sleepStartTime is 0.
		/// </summary>
		public List<HeroObject> heroObjectsInHeroTemple = new List<HeroObject>();		
		
		/// <summary>
		/// Once Update sets this, every later Update returns at once; nothing in this class clears
		/// it.
		/// </summary>
		protected bool _showReloadingPopup = false;
		
		
		PlayerData _myPlayerData
		{
			get; set;
		}
		
		PlayerData _friendPlayerData
		{
			get; set;
		}
		
		/// <summary>
		/// Tile under the finger at TouchPhase.Began; UpdateNormalMode reads and clears it on
		/// TouchPhase.Ended.
		/// </summary>
		BgTileObject _selectedBgTileObject = null;
		/// <summary>
		/// Tile last passed to ClickBgObject, or null after a click on nothing.
		/// </summary>
		public BgTileObject selectedMoveBgObject = null;

		public void Exit()
		{
			TimerManager.instance.speed = 1;
			StartCoroutine( ExitInterval() );
		}
		
		/// <summary>
		/// The loading HUD comes up first so the teardown happens out of sight. DestroyAll must run
		/// before Deactivate, because Deactivate nulls playerData.enemyPlayerData, and the Destroy*
		/// methods read the friend's data through that link.
		/// </summary>
		IEnumerator ExitInterval()
		{
			yield return StartCoroutine( NguiController.instance.ActivateLoadingHud(NguiController.LoadingType.BUILD) );
			
			DestroyAll();
			Deactivate();
			
			yield return StartCoroutine( NguiController.instance.SetLoadingProgress(10, string.Empty ) );			
			// The build mode is rebuilt from a serialized copy of the visitor's own data.
			Main.instance.buildController.Activate( Main.instance.myPlayerDataManager.playerData.Serialize(), true );
		}
		
		public void FriendRequest()
		{
			NetworkManager.instance.RequestFriendRequest( _myPlayerData.enemyPlayerData.userId, DidFriendRequest );
		}
		
		/// <summary>
		/// Dequeue closes the popup at the front of the queue before the result is shown. data must
		/// be a boxed bool: true queues a confirmation popup, false shows the server error for 5
		/// seconds. In both cases the user id is added to the requested-friend list and the HUD is
		/// re-initialised, so it reflects the new list.
		/// </summary>
		public void DidFriendRequest( ServerErrorType errorType, object data )
		{
			PopupManager.instance.Dequeue();
			
			bool rewardComplete = (bool)data;
			if( rewardComplete )
			{
				OneButtonPopup.InitArguments arguments = new OneButtonPopup.InitArguments();
				arguments.titleText = LocalizationTable.instance.GetString( LocalizationType.FriendPopup_RequestSentTitle );
				arguments.descText = LocalizationTable.instance.GetString( LocalizationType.FriendPopup_RequestSentDesc );
				arguments.resourceType = BasePopup.ResourceType.NONE;
				arguments.buttonText = LocalizationTable.instance.GetString( LocalizationType.Popup_Confirm );
				arguments.buttonClickHandler = CancelRequest;
				arguments.buttonArg = null;
				PopupManager.instance.Enqueue<OneButtonPopup>( arguments, BasePopup.PopupType.NORMAL );
			}
			else
			{
				NetworkManager.instance.ShowSystemMessageServerError( errorType, 5f );
			}
			
			Main.instance.myPlayerDataManager.playerData.socialData.ResetRecommendFriendConnectedTime();
			Main.instance.myPlayerDataManager.AddRequestFriendList( _myPlayerData.enemyPlayerData.userId );
			NguiController.instance.visitHud.GetComponent<VisitHud>().Init();
		}
		
		void CancelRequest( object arg )
		{
			PopupManager.instance.Dequeue();
		}
		
		/// <summary>
		/// Clears only _myPlayerData; the friend data and scene objects are left alone.
		/// </summary>
		public void Init()
		{
			_myPlayerData = null;
		}
		
		/// <summary>
		/// Game input is blocked only once the tutorial is complete, and ActivateInterval
		/// re-enables it under the same condition. A null myPlayerDataDic reuses the current player
		/// data instead of deserializing a new one.
		/// </summary>
		public void Activate( Dictionary<string,object> myPlayerDataDic, Dictionary<string,object> friendPlayerDataDic, MissionInfoTable missionTable )
		{
			JGUI.instance.lastInputedTime = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();
			Main.instance.backButtonAction = null;
			if( Main.instance.myPlayerDataManager.isTutorialComplete ) JGUI.instance.isGameInputAllowed = false;

			Main.instance.gameMode = Main.GameModeType.VISIT;
			Main.instance.gameModeLoadingState = Main.GameModeLoadingState.LOADING;
			
			if( myPlayerDataDic != null )
			{
				_myPlayerData = new PlayerData( Main.instance.myPlayerDataManager.userId, true );
				Main.instance.myPlayerDataManager.playerData = _myPlayerData;
				_myPlayerData.Deserialize( myPlayerDataDic );
				_myPlayerData.ArrangeData();
			}
			else
			{
				_myPlayerData = Main.instance.myPlayerDataManager.playerData;
			}
			
			GuildData guildData = Main.instance.guildDataManager.myGuildData;
			// Guild data is built only when none exists. It is deserialized from myPlayerDataDic,
			// which is null when the current player data was reused.
			if(guildData == null) 
			{
				guildData = new GuildData(_myPlayerData);	
				Main.instance.guildDataManager.myGuildData = guildData;
				guildData.Deserialize( myPlayerDataDic );
				guildData.ArrangeData();
			}
			_myPlayerData.SetGuildData(guildData);
			
			// friendPlayerDataDic must carry the friend's user id under "uid".
			long userId = friendPlayerDataDic.GetLong( "uid" );
			_friendPlayerData = new PlayerData( userId, false );
			_friendPlayerData.Deserialize( friendPlayerDataDic );
			_friendPlayerData.ArrangeData();
			_friendPlayerData.ResetGamePlayData();
			
			heroObjectsInHeroTemple = _friendPlayerData.heroData.GetHeroObjectListInTemple();
			// The loop runs backwards so RemoveAt does not skip entries. With [A(0), B(sleeping),
			// C(0)], i=2 keeps C, i=1 removes B and i=0 keeps A.
			for (int i = heroObjectsInHeroTemple.Count - 1; i >= 0; i--)
			{
				if(heroObjectsInHeroTemple[i].sleepStartTime != 0)
				{
					heroObjectsInHeroTemple.RemoveAt(i);
				}
			}
			
			// Links the two players both ways; Deactivate later breaks only the visitor's side.
			_myPlayerData.enemyPlayerData = _friendPlayerData;
			_myPlayerData.enemyPlayerData.enemyPlayerData = _myPlayerData;

			StartCoroutine( ActivateInterval() );
		}
		
		IEnumerator ActivateInterval()
		{
			GameQualityTable.GameQuailityRecord gameQuality = GameQualityTable.instance.GetGameQualityRecordByType( Settings.instance.gameQualityType );
			// On low-spec devices, or when the quality setting or Main asks for it, hidden popups
			// and windows are destroyed before unused assets are unloaded.
			if( JWWW.instance.myIni.lowSpec || gameQuality.clearWindowPopup || Main.instance.clearWindowPopup )
			{
				PopupManager.instance.DestroyInvisibleWindows();
				WindowManager.instance.DestroyInvisibleWindows();
			}
			
			yield return null;
			yield return StartCoroutine( ResourceManager.instance.UnloadUnusedAssets() );

			yield return StartCoroutine( NguiController.instance.SetLoadingProgress(40, string.Empty ) );

			selectedHero = null;
			
			// Marks deployable tiles in red before the map is activated.
			Main.instance.quarterMapSubController.InitTileCanDeploy( Color.red );
			
			yield return null;

			yield return StartCoroutine( NguiController.instance.SetLoadingProgress(60, string.Empty ) );
			
			// Camera scrolling is limited to the configured X/Z bounds.
			Main.instance.quarterMapSubController.Activate( null, ConfigDataTable.instance.scrollMinX, ConfigDataTable.instance.scrollMaxX, ConfigDataTable.instance.scrollMinZ, ConfigDataTable.instance.scrollMaxZ );			
			CreateScenery();
			CreateJEffect();
			CreateAllBgObjectGo();
			CreateTroopObjectGo();
			CreateAudioController();
			// Heroes are created last because each one is placed at its temple's
			// compBgObject.centerPoint, from the bg objects created just above.
			CreateEnemyHeroObjectGo();
			
			
			yield return StartCoroutine( NguiController.instance.SetLoadingProgress(70, string.Empty ) );

			// Enables Update, and with it idle checking and tap handling.
			enabled = true;
			
			yield return StartCoroutine( NguiController.instance.SetLoadingProgress(80, string.Empty ) );

			yield return StartCoroutine( NguiController.instance.SetLoadingProgress(100, string.Empty ) );
			
			NguiController.instance.visitHud.GetComponent<VisitHud>().Init();
			
			Main.instance.gameModeLoadingState = Main.GameModeLoadingState.LOAD_COMPLETE;
			WhiteInOut.instance.WhiteOut( 0.5f );
			// Waits 0.51 s, just past the 0.5 s white-out, so the fade finishes before the loading
			// HUD is removed.
			yield return new WaitForSeconds( 0.51f );
			
			yield return StartCoroutine( NguiController.instance.DeactivateLoadingHud() );
			
			yield return StartCoroutine( ResourceManager.instance.UnloadUnusedAssets() );
			
			NguiController.instance.ActivateHud( NguiController.HudType.Visit );
			WhiteInOut.instance.WhiteIn();
			if( Main.instance.myPlayerDataManager.isTutorialComplete ) JGUI.instance.isGameInputAllowed = true;
		}
		
		/// <summary>
		/// Breaks the visitor-to-friend link, stops Update and clears timers. The visit HUD is
		/// destroyed only when the quality record or Main requests clearing HUDs.
		/// </summary>
		public void Deactivate()
		{
			selectedHero = null;
			Main.instance.buildController.CloseBgMenu();
			Main.instance.gameModeLoadingState = Main.GameModeLoadingState.NONE;
			Main.instance.myPlayerDataManager.playerData.enemyPlayerData = null;
			Main.instance.quarterMapSubController.Deactivate();
			this.enabled = false;
			TimerManager.instance.Clear();

			GameQualityTable.GameQuailityRecord gameQuality = GameQualityTable.instance.GetGameQualityRecordByType( Settings.instance.gameQualityType );
			if( gameQuality.clearHud || Main.instance.clearHud ) Object.Destroy( NguiController.instance.visitHud.gameObject );
		}
		
		/// <summary>
		/// Destroys every object the Create* methods made, then pops all windows, removes progress
		/// bars and hides the HUD.
		/// </summary>
		public void DestroyAll()
		{
			DestroyScenery();
			DestroyHeroGo();
			DestroyAllBgObjectGo();
			DestroyTroopObjectGo();
			DestroyJEffect();
			DestroyAudioController();

			WindowManager.instance.PopAllWindow();
			NguiController.instance.RemoveProgressBarAll();
			NguiController.instance.ActivateHud( NguiController.HudType.None );
		}
		
		void CreateScenery()
		{
			// Places the scenery at the map centre, (MAP_WIDTH/2, 0, -MAP_HEIGHT/2), then pulls it
			// back 35 units along QUATER_CAMERA_POS. For a 100×100 map that is (50, 0, -50) minus
			// 35 × QUATER_CAMERA_POS.
			_goScenery = Instantiate( ResourceManager.instance.LoadResource<GameObject>(sceneryResourcePath), new Vector3(BgData.MAP_WIDTH * 0.5f, 0, -BgData.MAP_HEIGHT * 0.5f) - 
			                          QuarterMapSubController.QUATER_CAMERA_POS * 35, Quaternion.Euler(0,0,0) ) as GameObject;
			Effect_MovingPlaneForOrthoCamera[] orthoPlanes = _goScenery.GetComponentsInChildren<Effect_MovingPlaneForOrthoCamera>();
			// Each moving plane gets the camera's zoom range and camera, then UpdateScale applies
			// them at once.
			foreach(Effect_MovingPlaneForOrthoCamera orthoPlane in orthoPlanes)
			{
				orthoPlane.minOrthographicSize = Main.instance.quarterMapSubController.orthographicSizeMin;
				orthoPlane.maxOrthographicSize = Main.instance.quarterMapSubController.orthographicSizeMax;
				orthoPlane.lookAtCamera = Main.instance.quarterMapSubController.quarterMapCamera;
				orthoPlane.UpdateScale();
			}
		}

		void DestroyScenery()
		{
			GameObject go = _goScenery;
			Object.Destroy( go );
			_goScenery = null;
		}
		
		void CreateJEffect()
		{
			GameObject audioObject = ResourceManager.instance.LoadResource<GameObject>( jEffectResourcePath );
			// If the prefab does not load, _compJEffect stays null, which DestroyJEffect checks
			// for.
			if( !audioObject ) return;
			
			GameObject go = (GameObject) Instantiate( audioObject, new Vector3(0, 0, 0), Quaternion.Euler(0,0,0) );
			_compJEffect = go.GetComponent<JEffect>();
		}
		
		
		void DestroyJEffect()
		{
			if( _compJEffect != null )
			{
				Object.Destroy( _compJEffect.gameObject );
				_compJEffect = null;
			}
		}
		void CreateAudioController()
		{
			GameObject originalAudioController = ResourceManager.instance.LoadResource<GameObject>( audioResourcePath );
			if( !originalAudioController ) return;
			
			_goAudioController = Instantiate( originalAudioController ) as GameObject;
		}
		
		void DestroyAudioController()
		{
			// Stops every playing sound before the controller object is destroyed.
			AudioController.StopAll();
			Object.Destroy( _goAudioController );
			_goAudioController = null;
		}
		
		void DestroyHeroGo()
		{
			// Covers every hero of the friend, not only those that got objects in
			// CreateEnemyHeroObjectGo.
			foreach( HeroObject heroData in _myPlayerData.enemyPlayerData.heroData.heroObjects )
			{
				if( heroData.compHeroObject != null ) heroData.compHeroObject.DestroyAllSkill(true);
				heroData.DestroyHeroGo();
			}
		}
		
		void CreateEnemyHeroObjectGo()
		{
			var heroObjects = _myPlayerData.enemyPlayerData.heroData.heroObjects;
			if( heroObjects != null && heroObjects.Count() > 0 )
			{
				foreach( var heroObject in heroObjects )
				{
					// Only heroes with a non-empty temple id whose temple is found in the friend's
					// bg data get an object and are deployed; the rest are skipped.
					if( heroObject.currentBgHeroTempleId != null && heroObject.currentBgHeroTempleId != string.Empty )
					{
						heroObject.currentBgHeroTemple = _myPlayerData.enemyPlayerData.bgData.GetBgObject(heroObject.currentBgHeroTempleId) as BgHeroTemple;
						if( heroObject.currentBgHeroTemple != null )
						{
							heroObject.CreateHeroGo( heroObject.currentBgHeroTemple.compBgObject.centerPoint );
							heroObject.compHeroObject.cachedTempleCenterPoint = heroObject.currentBgHeroTemple.compBgObject.centerPoint;
							_myPlayerData.enemyPlayerData.heroData.DeployHero( heroObject );
						}
					}
				}
			}
		}

		void CreateAllBgObjectGo()
		{	
			// Marks every bg object alive, then creates objects for all types except ARMYSHIP and
			// TROJANHORSE.
			_myPlayerData.enemyPlayerData.bgData.SetAllBgAlive();
			List<BgType> excludeBgType = new List<BgType>();
			excludeBgType.Add( BgType.ARMYSHIP );
			excludeBgType.Add( BgType.TROJANHORSE );
			_myPlayerData.enemyPlayerData.bgData.CreateAllBgObjectGoExceptBgType( excludeBgType, null );
		}
		

		
		void DestroyAllBgObjectGo()
		{
			_myPlayerData.enemyPlayerData.bgData.DestroyAllBgObjectGo();
			// Also clears the path finder's current path along with the bg objects.
			Main.instance.quarterMapSubController.pathFinder.ClearPath();
		}
		
		void CreateTroopObjectGo()
		{
			// Spawns seven villager objects into the friend's troop data, all with the same fixed
			// arguments.
			for( int i = 0; i < 7; i++ )
			{
				_myPlayerData.enemyPlayerData.troopData.CreateNewVillgerObject( false, true, TroopRaceType.HUMAN, 1 );
			}
		}
		
		void DestroyTroopObjectGo()
		{
			_myPlayerData.enemyPlayerData.troopData.DestroyAllTroopGo();
		}
		
		public bool showReloadingPopup { get { return _showReloadingPopup; } }
		
		/// <summary>
		/// The idle check runs only after the first recorded input and once the tutorial is
		/// complete. With reloadTimeWhenNoInput 600 and lastInputedTime 1000, a server time of 1601
		/// triggers it: the action log is synced, a system popup whose button reloads Main is
		/// shown, the screen sleep timeout goes back to the system setting, and the flag freezes
		/// Update.
		/// </summary>
		void Update()
		{
			if( _showReloadingPopup )
			{
				return;
			}
			if( JGUI.instance.lastInputedTime != 0 && Main.instance.myPlayerDataManager.isTutorialComplete )
			{
				if( JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() - JGUI.instance.lastInputedTime > ConfigDataTable.instance.reloadTimeWhenNoInput )
				{
					NetworkManager.instance.SyncActionLogData( null, true, false, true );
					PopupManager.instance.ShowMessageOK( LocalizationTable.instance.GetString(LocalizationType.SessionPopup_Title),
														 LocalizationTable.instance.GetString(LocalizationType.SessionPopup_Desc),
														 delegate( object arg ) { Main.instance.Reload(); }, BasePopup.PopupType.SYSTEM );
					UnityEngine.Screen.sleepTimeout = SleepTimeout.SystemSetting;
					_showReloadingPopup = true;
					return;
				}
			}
			Main.instance.quarterMapSubController.UpdateCamera();
			
			UpdateNormalMode();
		}
		
		/// <summary>
		/// Records the selection. A tile plays the select sound if sound is on, plays its scale
		/// curve, and closes then reopens the menu so it shows this tile; null only closes the
		/// menu.
		/// </summary>
		void ClickBgObject( BgTileObject selectedBgObject )
		{
			selectedMoveBgObject = selectedBgObject;
			if( selectedBgObject != null )
			{
				if( Settings.instance.sound ) AudioController.Play( "BgSelect" );
				JTransform_ScaleCurve scaleCurve = selectedBgObject.compBgObject.centerGo.GetComponent<JTransform_ScaleCurve>();
				scaleCurve.Play();
				
				NguiController.instance.bgMenuUi.CloseBgMenu();
				NguiController.instance.bgMenuUi.OpenBgMenu(selectedBgObject);
			}
			else
			{
				NguiController.instance.bgMenuUi.CloseBgMenu();
			}
		}
		
		/// <summary>
		/// Reads only the first finger entry. On Began, the tile under the ray is remembered. On
		/// Ended, with a remembered tile, the ray still hitting and no drag, the tile under the
		/// finger's current position is clicked. Otherwise the menu closes, except when the ray
		/// misses, which clears the remembered tile without touching the menu.
		/// </summary>
		void UpdateNormalMode()
		{
			if( !JGUI.instance.isGameInputAllowed ) return;
			if( JGUI.instance.fingerInputs.Count > 0 )
			{
				JGUI.FingerInput firstInput = JGUI.instance.fingerInputs.ElementAt(0).Value;
				if( firstInput.touchPhase == TouchPhase.Ended )
				{
					if( _selectedBgTileObject != null )
					{
						// Click
						if( firstInput.isRayhit )
						{
							BgTileObject testSelectedBgTileObject = _myPlayerData.enemyPlayerData.bgData.GetBgTileObject( Main.instance.quarterMapSubController.ConvertToTileCoord(firstInput.currentRayhitPosition) );
							if( testSelectedBgTileObject != null && firstInput.isDragging == false )
							{
								ClickBgObject( testSelectedBgTileObject );
							}
							else
							{
								ClickBgObject( null );
							}
						}
						_selectedBgTileObject = null;
					}
					else
					{
						ClickBgObject( null );
					}
				}
				else if( firstInput.touchPhase == TouchPhase.Began )
				{
					if( firstInput.isRayhit )
					{
						BgTileObject testSelectedBgTileObject = _myPlayerData.enemyPlayerData.bgData.GetBgTileObject( Main.instance.quarterMapSubController.ConvertToTileCoord(firstInput.currentRayhitPosition) );
						if( testSelectedBgTileObject != null )
						{
							_selectedBgTileObject = testSelectedBgTileObject;
						}	
					}
				}
			}
		}
	}
}
