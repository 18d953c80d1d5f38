/*
 * Builds, caches and switches the game's NGUI screens through the static instance that Awake sets.
 * This covers the mode HUDs, loading screens, guide and hint panels, pooled system messages,
 * per-object progress bars, floating info widgets and the screenshot overlay. Most pieces follow
 * one pattern: look for a named child first, otherwise load the prefab by its resource path
 * through ResourceManager, instantiate it, reparent it and reset its local position and scale,
 * then cache it in a field or keyed dictionary. Awake must run before any HUD or loading getter,
 * and LoadResources must run once before system messages, try-action buttons or the log panel are
 * used. Purchase flows chain a queued popup, a network request and a response handler that updates
 * player data, hides the progress dialog and runs a stored callback.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

using RenriVo.AssistantSystem.J;
using RenriVo.Base;
using RenriVo.Controller;
using RenriVo.GUI.Hud;
using RenriVo.GUI.Components;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Popup;
using RenriVo.Manager;
using Player.Bg;
using Player.Boosting.Tables;
using Player.Hero;
using Player.Inbox;
using Player.Troop;
using Player.Bg.Interface;
using RenriVo.GUI.Components.TryActionOnBg;
using RenriVo.GUI.BuildingMenu;

using Beebyte.Obfuscator;

namespace RenriVo.GUI
{
	/// <summary>
	/// Awake overwrites the static instance and OnDestroy clears it, so with two controllers in a
	/// scene the one that woke last is the one every caller reaches through instance.
	/// </summary>
	public class NguiController : MonoBehaviour
	{
		#region Constant
		public const int DAY = 86400;	// 1day = 1day * 24 * 60 * 60 ( 90days => 7776000 )
		public const int HOUR = 3600;	// 1hour = 1hour * 60 * 60 ( 1 hours => 3600 )
		public const int MINUTE = 60;	// 1min = 1sec * 60 ( 1min => 60 )
		#endregion



		/// <summary>
		/// ActivateHud shows the HUD that matches the value and hides every other HUD already
		/// created; None therefore hides them all. GuildWarAttack drives guildAttackHud, and
		/// ReplayGuildAttack drives replayGuildAttackHud.
		/// </summary>
		[Skip]
		public enum HudType
		{
			None,
			Build,
			Edit,
			Attack,
			Training,
			Defense,
			Visit,
			Replay,
			ReplayGuildAttack,
			SpecialDefense,
			GuildTown,
			GuildWarAttack,
			GuildWar,
			HadesMission
		}

		/// <summary>
		/// The two cost checks below return this type; the shown code only ever produces GOLD,
		/// NECTAR, GEM or STAR.
		/// </summary>
		[Skip]
		public enum CostType
		{
			NONE,
			GOLD,
			NECTAR,
			GEM,
			SELLGOLD,
			SELLNECTAR,
			STAR,
			AETHER,
		}

		/// <summary>
		/// NONE means no loading screen is up: ActivateLoadingHud compares against it and
		/// DeactivateLoadingHud resets to it. ChangeLoadingGo gives FIRST, BUILD and ATTACK their
		/// own prefabs and sends anything else to LoadingBuild.
		/// </summary>
		[Skip]
		public enum LoadingType
		{
			FIRST,
			BUILD,
			ATTACK,
			NONE,
		}

		public UnityEngine.GameObject windowCollider;
		/// <summary>
		/// TransformWorldToNGUI uses this camera to turn map-camera viewport coordinates back into
		/// UI world space.
		/// </summary>
		public UICamera uiCamera;

		/// <summary>
		/// LoadResources creates one instance of each of these four button prefabs under
		/// tryActionButtonParent. It registers the Ok prefab under TryActionType.BUILD.
		/// </summary>
		[GameObjectWeakRefAttribute]
		public string	tryActionButtonCancelRes;
		[GameObjectWeakRefAttribute]
		public string	tryActionButtonOkRes;
		[GameObjectWeakRefAttribute]
		public string	tryActionButtonRotateRes;
		[GameObjectWeakRefAttribute]
		public string	tryActionButtonRemoveRes;
		public Transform tryActionButtonParent;
		/// <summary>
		/// Holds only the CANCEL, BUILD, ROTATE and REMOVE entries that LoadResources adds, and
		/// stays empty until then. Dictionary.Add rejects duplicate keys, so a second LoadResources
		/// call throws at those adds.
		/// </summary>
		public Dictionary<BaseTryActionOnBgButton.TryActionType, Transform> tryActionButtons
		{
			get { return _tryActionButtons; }
			private set { _tryActionButtons = value; }
		}

		[GameObjectWeakRefAttribute]
		public string	tooltipRes;

		[GameObjectWeakRefAttribute]
		public string	guideRes;

		[GameObjectWeakRefAttribute]
		public string	menuHudRes;
		/// <summary>
		/// Resolves the menu component from the "Menu Hud" child on first read. LoadResources
		/// creates that child when the scene lacks it, so the property must not be read before that
		/// has happened.
		/// </summary>
		public BuildingMenuUi bgMenuUi
		{
			get
			{
				if( _bgMenuUi == null )
				{
					_bgMenuUi = transform.FindChild( "Menu Hud" ).GetComponent<BuildingMenuUi>();
				}
				return _bgMenuUi;
			}
			private set
			{
				_bgMenuUi = value;
			}
		}

		[GameObjectWeakRefAttribute]
		public string	logsRes;

		/// <summary>
		/// Awake sets this and OnDestroy clears it. Some members in this class call through it
		/// instead of this, which is the same object while only one controller exists.
		/// </summary>
		public static NguiController	instance;

		private BuildingMenuUi _bgMenuUi;

		/// <summary>
		/// Both stay null until CreateGuideUi or CreateHintUi runs. screenshotMode and
		/// SetGuideHintUIPanelAlpha check for null, so those calls do nothing harmful before
		/// creation.
		/// </summary>
		private Transform _guideInfoUIParent;
		private Transform _hintInfoUIParent;

		/// <summary>
		/// Each field is found on first use under the "Screenshot" child that CreateScreenshotUi
		/// adds, then kept for later calls.
		/// </summary>
		private GameObject _screenshotWatermark;
		private GameObject _screenshotShutterImage;
		private GameObject _screenshotShutterAnimator;
		
		/// <summary>
		/// These are the UIPanels of the guide and hint roots, cached at creation so
		/// SetGuideHintUIPanelAlpha can set both panels together.
		/// </summary>
		private UIPanel guideUIPanel;
		private UIPanel hintUIPanel;
		private Dictionary<BaseTryActionOnBgButton.TryActionType, Transform> _tryActionButtons = new Dictionary<BaseTryActionOnBgButton.TryActionType, Transform>();


		#region GUI Interface
		/// <summary>
		/// While true, HideProgressDialog ignores every call made without force, so a sequence of
		/// steps that each call it leaves the dialog showing.
		/// </summary>
		public bool	skipHideProgressDialog;

		public Transform tutorialHudParent;

		/// <summary>
		/// When true, SetLoadingProgress and ActivateLoadingHud return at once and leave the
		/// loading screen alone. DeactivateLoadingHud does not check this flag and still runs.
		/// </summary>
		public bool ignoreLoading;

		/// <summary>
		/// Registers the singleton and caches the "Hud" child. Every HUD getter and loadingGo
		/// search under _hud, so they need Awake to have run on a hierarchy that has that child.
		/// </summary>
		void Awake()
		{
			instance = this;
			_hud = transform.Find( "Hud" );
		}

		/// <summary>
		/// Drops the log labels, the menu component and the static instance so that instance no
		/// longer points at the destroyed controller.
		/// </summary>
		void OnDestroy()
		{
			_systemMemory = null;
			_usedHeapMemory = null;
			fps = null;
			_bgMenuUi = null;
			instance = null;
		}
		/// <summary>
		/// Each call adds another copy of the overlay, named "Screenshot", at this transform's
		/// origin. The lazy lookups in the Screenshot UI region find it by that name, so this must
		/// run before any of them.
		/// </summary>
		public void CreateScreenshotUi()
		{
			GameObject screenshotPrefab = ResourceManager.instance.LoadResource<GameObject>( screenshotRes );
			GameObject screenshotGo = (GameObject)GameObject.Instantiate( screenshotPrefab );
			screenshotGo.name = "Screenshot";
			screenshotGo.transform.parent = transform;
			screenshotGo.transform.localPosition = Vector3.zero;
			screenshotGo.transform.localScale = Vector3.one;
		}


		/// <summary>
		/// Only the first call does any work: once the cached root exists, later calls return at
		/// once. The root sits 23 units right of this transform, and its UIPanel is kept for alpha
		/// changes.
		/// </summary>
		public void CreateGuideUi()
		{
			if( _guideInfoUIParent == null )
			{
				GameObject guideGo = ResourceManager.instance.LoadResource<GameObject>(guideRes);
				
				_guideInfoUIParent = ((GameObject)GameObject.Instantiate( guideGo )).transform;
				_guideInfoUIParent.name = "Guide";
				_guideInfoUIParent.parent = this.transform;
				_guideInfoUIParent.localPosition = new Vector3(23f, 0f, 0f);
				_guideInfoUIParent.localScale = Vector3.one;
				
				guideUIPanel = _guideInfoUIParent.GetComponent<UIPanel>();
			}
		}

		/// <summary>
		/// Uses the same one-time pattern and the same 23-unit offset as CreateGuideUi, but loads
		/// the prefab named in hintRes.
		/// </summary>
		public void CreateHintUi()
		{
			if( _hintInfoUIParent == null )
			{
				GameObject hintGo = ResourceManager.instance.LoadResource<GameObject>(hintRes);
				
				_hintInfoUIParent = ((GameObject)GameObject.Instantiate( hintGo )).transform;
				_hintInfoUIParent.name = "Hint";
				_hintInfoUIParent.parent = this.transform;
				_hintInfoUIParent.localPosition = new Vector3(23f, 0f, 0f);
				_hintInfoUIParent.localScale = Vector3.one;
				
				hintUIPanel = _hintInfoUIParent.GetComponent<UIPanel>();
			}
		}

		/// <summary>
		/// Writes a panel only after it has been created and only when its alpha differs. Calling
		/// this before the panels exist, or repeatedly with the same value, changes nothing.
		/// </summary>
		public void SetGuideHintUIPanelAlpha(float alpha)
		{
			if( guideUIPanel != null && guideUIPanel.alpha != alpha )
			{
				guideUIPanel.alpha = alpha;
			}

			if( hintUIPanel != null && hintUIPanel.alpha != alpha )
			{
				hintUIPanel.alpha = alpha;
			}
		}

		/// <summary>
		/// Sets up the shared UI once. The menu HUD and the tooltip are created only when no child
		/// of that name exists. The system messages and the four try-action buttons are
		/// instantiated on every call, and the dictionary adds at the end throw on a repeat call.
		/// Run it exactly once, after Awake.
		/// </summary>
		public void LoadResources()
		{
			Transform bgMenuUITransform = transform.Find( "Menu Hud" );
			if( bgMenuUITransform == null )
			{
				GameObject menuHudPrefab = ResourceManager.instance.LoadResource<GameObject>( menuHudRes );
				bgMenuUITransform = ( (GameObject)GameObject.Instantiate( menuHudPrefab ) ).transform;
				bgMenuUITransform.name = "Menu Hud";
				bgMenuUITransform.parent = this.transform;
				bgMenuUITransform.localPosition = Vector3.zero;
				bgMenuUITransform.localScale = Vector3.one;
			}		

			// Builds the whole message pool up front, four objects by default, named
			// SystemMessage1 upward. SystemMessage() only recycles these objects and never creates
			// more.
			for( int i = 0; i < systemMessagePoolCount; i++ )
			{
				GameObject systemMessagePrefab = ResourceManager.instance.LoadResource<GameObject>( systemMessageRes );
				Transform systemMessageTrans = ((GameObject)GameObject.Instantiate( systemMessagePrefab )).transform;
				systemMessageTrans.name = "SystemMessage" + (i+1);
				systemMessageTrans.parent = systemMessageParent;
				systemMessageTrans.localPosition = Vector3.zero;
				systemMessageTrans.localScale = Vector3.one;
				
				// Passing true to GetComponentsInChildren also searches inactive children. The
				// prefab must contain at least one SystemMessage, because index 0 is read without
				// a check.
				_systemMessagePool.Add( systemMessageTrans.GetComponentsInChildren<SystemMessage>( true )[0] );
			}
			
			Transform tooltipTrans = transform.Find( "Tooltip" );
			if( tooltipTrans == null )
			{
				GameObject tooltipPrefab = ResourceManager.instance.LoadResource<GameObject>( tooltipRes );
				tooltipTrans = ( (GameObject)GameObject.Instantiate( tooltipPrefab ) ).transform;	
				tooltipTrans.name = "Tooltip";
				tooltipTrans.parent = this.transform;
				tooltipTrans.localPosition = Vector3.zero;
				tooltipTrans.localScale = Vector3.one;
			}
			
			// All four buttons begin at the parent's origin with unit scale.
			GameObject tryActionButtonCancelPrefab = ResourceManager.instance.LoadResource<GameObject>( tryActionButtonCancelRes );
			Transform tryActionButtonCancelTrans = ((GameObject)GameObject.Instantiate( tryActionButtonCancelPrefab )).transform;
			tryActionButtonCancelTrans.name = "TryProductButtonCancel";
			tryActionButtonCancelTrans.parent = tryActionButtonParent;
			tryActionButtonCancelTrans.localPosition = Vector3.zero;
			tryActionButtonCancelTrans.localScale = Vector3.one;
			
			GameObject tryActionButtonOkPrefab = ResourceManager.instance.LoadResource<GameObject>( tryActionButtonOkRes );
			Transform tryActionButtonOkTrans = ((GameObject)GameObject.Instantiate( tryActionButtonOkPrefab )).transform;
			tryActionButtonOkTrans.name = "TryProductButtonOk";
			tryActionButtonOkTrans.parent = tryActionButtonParent;
			tryActionButtonOkTrans.localPosition = Vector3.zero;
			tryActionButtonOkTrans.localScale = Vector3.one;
			
			GameObject tryActionButtonRotatePrefab = ResourceManager.instance.LoadResource<GameObject>( tryActionButtonRotateRes );
			Transform tryActionButtonRotateTrans = ((GameObject)GameObject.Instantiate( tryActionButtonRotatePrefab )).transform;
			tryActionButtonRotateTrans.name = "TryActionOnBgButtonRotate";
			tryActionButtonRotateTrans.parent = tryActionButtonParent;
			tryActionButtonRotateTrans.localPosition = Vector3.zero;
			tryActionButtonRotateTrans.localScale = Vector3.one;

			GameObject tryActionButtonRemovePrefab = ResourceManager.instance.LoadResource<GameObject>( tryActionButtonRemoveRes );
			Transform tryActionButtonRemoveTrans = ((GameObject)GameObject.Instantiate( tryActionButtonRemovePrefab )).transform;
			tryActionButtonRemoveTrans.name = "TryActionOnBgButtonRemove";
			tryActionButtonRemoveTrans.parent = tryActionButtonParent;
			tryActionButtonRemoveTrans.localPosition = Vector3.zero;
			tryActionButtonRemoveTrans.localScale = Vector3.one;
			
			// The confirm button is stored under the BUILD action type, so code that looks up the
			// Ok button must ask for BUILD.
			_tryActionButtons.Add(BaseTryActionOnBgButton.TryActionType.CANCEL, tryActionButtonCancelTrans);
			_tryActionButtons.Add(BaseTryActionOnBgButton.TryActionType.BUILD, tryActionButtonOkTrans);
			_tryActionButtons.Add(BaseTryActionOnBgButton.TryActionType.ROTATE, tryActionButtonRotateTrans);
			_tryActionButtons.Add(BaseTryActionOnBgButton.TryActionType.REMOVE, tryActionButtonRemoveTrans);
			
			//-- Display Memory
			if( JWWW.instance.myIni.displayLogs )
			{
				// This runs only when the ini's displayLogs flag is set. The panel is parented to
				// _hud and placed at x = -width/2, for example -640 for a UI width of 1280, with z
				// at -1500.
				_memoryTrans = ((GameObject)GameObject.Instantiate( ResourceManager.instance.LoadResource<GameObject>( logsRes ) )).transform;
				_memoryTrans.parent = _hud;
				_memoryTrans.localPosition = new Vector3( -JGUI.instance.width / 2f, 0, -1500 );
				_memoryTrans.localScale = Vector3.one;
				// The logs prefab must contain children with these four names. _etc is assigned
				// only here, so SetEtcText depends on this branch having run.
				_systemMemory = _memoryTrans.Find( "System Memory" ).GetComponent<UILabel>();
				_usedHeapMemory = _memoryTrans.Find( "Used Heap Memory" ).GetComponent<UILabel>();
				_etc = _memoryTrans.Find( "Etc" ).GetComponent<UILabel>();
				fps = _memoryTrans.Find( "FPS" ).GetComponent<UILabel>();
				
				StartCoroutine( DisplayMemory() );
			}
		}
		#endregion
		
		#region Hud
		[GameObjectWeakRefAttribute]
		public string	buildHudRes;
		[GameObjectWeakRefAttribute]
		public string	editHudRes;
		[GameObjectWeakRefAttribute]
		public string	attackHudRes;
		[GameObjectWeakRefAttribute]
		public string	trainingHudRes;
		[GameObjectWeakRefAttribute]
		public string	replayHudRes;
		[GameObjectWeakRefAttribute]
		public string	replayGuildAttackHudRes;
		[GameObjectWeakRefAttribute]
		public string	defenseHudRes;
		[GameObjectWeakRefAttribute]
		public string	specialDefenseHudRes;
		[GameObjectWeakRefAttribute]
		public string	visitHudRes;
		[GameObjectWeakRefAttribute]
		public string	guildTownHudRes;
		[GameObjectWeakRefAttribute]
		public string	guildAttackHudRes;
		[GameObjectWeakRefAttribute]
		public string	guildWarHudRes;
		[GameObjectWeakRefAttribute]
		public string	screenshotRes;
		[GameObjectWeakRefAttribute]
		public string	hadesMissionHudRes;
		
		private GameObject _buildHud;
		private GameObject _editHud;
		private GameObject _attackHud;
		private GameObject _trainingHud;
		private GameObject _guildAttackHud;
		private GameObject _guildWarHud;
		private GameObject _defenseHud;
		private GameObject _specialDefenseHud;
		private GameObject _visitHud;
		private GameObject _replayHud;
		private GameObject _replayGuildAttackHud;
		private GameObject _guildTownHud;
		private GameObject _hadesMissionHud;
		
		
		/// <summary>
		/// Every HUD getter below has this shape. It returns the cached object if there is one.
		/// Otherwise it adopts a child of _hud with the fixed name, or instantiates the prefab from
		/// the resource field, names it, and parents it under _hud at z -3 with unit scale. Unity's
		/// == treats a destroyed object as null, so a destroyed HUD is found again or rebuilt on
		/// the next read.
		/// </summary>
		public GameObject buildHud
		{
			get
			{
				if( _buildHud == null )
				{
					Transform buildHudTransform = _hud.Find("BuildHud");
					if( buildHudTransform != null )
					{
						_buildHud = buildHudTransform.gameObject;
					}
					else
					{
						GameObject bhprf = ResourceManager.instance.LoadResource<GameObject>( buildHudRes );
						_buildHud = (GameObject)GameObject.Instantiate( bhprf );
						_buildHud.name = "BuildHud";
						_buildHud.transform.parent = _hud;
						_buildHud.transform.localPosition = new Vector3(0f, 0f , -3f);
						_buildHud.transform.localScale = Vector3.one;
					}
				}
				return _buildHud;
			}
		}
		
		public GameObject editHud
		{
			get
			{
				if( _editHud == null )
				{
					Transform editHudTransform = _hud.Find("EditHud");
					if( editHudTransform != null )
					{
						_editHud = editHudTransform.gameObject;
					}
					else
					{
						GameObject ehprf = ResourceManager.instance.LoadResource<GameObject>( editHudRes );
						_editHud = (GameObject)GameObject.Instantiate( ehprf );
						_editHud.name = "EditHud";
						_editHud.transform.parent = _hud;
						_editHud.transform.localPosition = new Vector3(0f, 0f , -3f);
						_editHud.transform.localScale = Vector3.one;
					}
				}
				return _editHud;
			}
		}

		public GameObject attackHud
		{
			get
			{
				if( _attackHud == null )
				{
					Transform attackHudTransform = _hud.Find("AttackHud");
					if( attackHudTransform != null )
					{
						_attackHud = attackHudTransform.gameObject;
					}
					else
					{
						GameObject ahprf = ResourceManager.instance.LoadResource<GameObject>( attackHudRes );
						_attackHud = (GameObject)GameObject.Instantiate( ahprf );
						_attackHud.name = "AttackHud";
						_attackHud.transform.parent = _hud;
						_attackHud.transform.localPosition = new Vector3(0f, 0f , -3f);
						_attackHud.transform.localScale = Vector3.one;
					}
				}
				return _attackHud;
			}
		}

		public GameObject trainingHud
		{
			get
			{
				if( _trainingHud == null )
				{
					Transform trainingHudTransform = _hud.Find("TrainingHud");
					if( trainingHudTransform != null )
					{
						_trainingHud = trainingHudTransform.gameObject;
					}
					else
					{
						GameObject thprf = ResourceManager.instance.LoadResource<GameObject>( trainingHudRes );
						_trainingHud = (GameObject)GameObject.Instantiate( thprf );
						_trainingHud.name = "TrainingHud";
						_trainingHud.transform.parent = _hud;
						_trainingHud.transform.localPosition = new Vector3(0f, 0f , -3f);
						_trainingHud.transform.localScale = Vector3.one;
					}
				}
				return _trainingHud;
			}
		}

		/// <summary>
		/// ActivateHud drives this getter through HudType.GuildWarAttack. It looks for and names
		/// the child "GuildAttackHud".
		/// </summary>
		public GameObject guildAttackHud
		{
			get
			{
				if( _guildAttackHud == null )
				{
					Transform trainingHudTransform = _hud.Find("GuildAttackHud");
					if( trainingHudTransform != null )
					{
						_guildAttackHud = trainingHudTransform.gameObject;
					}
					else
					{
						GameObject thprf = ResourceManager.instance.LoadResource<GameObject>( guildAttackHudRes );
						_guildAttackHud = (GameObject)GameObject.Instantiate( thprf );
						_guildAttackHud.name = "GuildAttackHud";
						_guildAttackHud.transform.parent = _hud;
						_guildAttackHud.transform.localPosition = new Vector3(0f, 0f , -3f);
						_guildAttackHud.transform.localScale = Vector3.one;
					}
				}
				return _guildAttackHud;
			}
		}

		/// <summary>
		/// ActivateHud drives this getter through HudType.GuildWar.
		/// </summary>
		public GameObject guildWarHud
		{
			get
			{
				if( _guildWarHud == null )
				{
					Transform trainingHudTransform = _hud.Find("GuildWarHud");
					if( trainingHudTransform != null )
					{
						_guildWarHud = trainingHudTransform.gameObject;
					}
					else
					{
						GameObject thprf = ResourceManager.instance.LoadResource<GameObject>( guildWarHudRes );
						_guildWarHud = (GameObject)GameObject.Instantiate( thprf );
						_guildWarHud.name = "GuildWarHud";
						_guildWarHud.transform.parent = _hud;
						_guildWarHud.transform.localPosition = new Vector3(0f, 0f , -3f);
						_guildWarHud.transform.localScale = Vector3.one;
					}
				}
				return _guildWarHud;
			}
		}
		
		/// <summary>
		/// The lookup string and the assigned name must match exactly, spaces included. If they
		/// differ, every read made while the cache is empty instantiates another copy.
		/// </summary>
		public GameObject defenseHud
		{
			get
			{
				if( _defenseHud == null )
				{
					Transform defenseHudTransform = _hud.Find("Defense Hud");
					if( defenseHudTransform != null )
					{
						_defenseHud = defenseHudTransform.gameObject;
					}
					else
					{
						GameObject dhprf = ResourceManager.instance.LoadResource<GameObject>( defenseHudRes );
						_defenseHud = (GameObject)GameObject.Instantiate( dhprf );
						_defenseHud.name = "Defense Hud";
						_defenseHud.transform.parent = _hud;
						_defenseHud.transform.localPosition = new Vector3(0f, 0f , -3f);
						_defenseHud.transform.localScale = Vector3.one;
					}
				}
				return _defenseHud;
			}
		}

		public GameObject specialDefenseHud
		{
			get
			{
				if( _specialDefenseHud == null )
				{
					Transform specialDefenseHudTransform = _hud.Find("Special Defense Hud");
					if( specialDefenseHudTransform != null )
					{
						_specialDefenseHud = specialDefenseHudTransform.gameObject;
					}
					else
					{
						GameObject dhprf = ResourceManager.instance.LoadResource<GameObject>( specialDefenseHudRes );
						_specialDefenseHud = (GameObject)GameObject.Instantiate( dhprf );
						_specialDefenseHud.name = "Special Defense Hud";
						_specialDefenseHud.transform.parent = _hud;
						_specialDefenseHud.transform.localPosition = new Vector3(0f, 0f , -3f);
						_specialDefenseHud.transform.localScale = Vector3.one;
					}
				}
				return _specialDefenseHud;
			}
		}
		
		public GameObject visitHud
		{
			get
			{
				if( _visitHud == null )
				{
					Transform guestHudTransform = _hud.Find("Visit Hud");
					if( guestHudTransform != null )
					{
						_visitHud = guestHudTransform.gameObject;
					}
					else
					{
						GameObject ghprf = ResourceManager.instance.LoadResource<GameObject>( visitHudRes );
						_visitHud = (GameObject)GameObject.Instantiate( ghprf );
						_visitHud.name = "Visit Hud";
						_visitHud.transform.parent = _hud;
						_visitHud.transform.localPosition = new Vector3(0f, 0f , -3f);
						_visitHud.transform.localScale = Vector3.one;
					}
				}
				return _visitHud;
			}
		}
		
		public GameObject replayHud
		{
			get
			{
				if( _replayHud == null )
				{
					Transform replayUiHud = _hud.Find("Replay Hud");
					if( replayUiHud != null )
					{
						_replayHud = replayUiHud.gameObject;
					}
					else
					{
						GameObject ghprf = ResourceManager.instance.LoadResource<GameObject>( replayHudRes );
						_replayHud = (GameObject)GameObject.Instantiate( ghprf );
						_replayHud.name = "Replay Hud";
						_replayHud.transform.parent = _hud;
						_replayHud.transform.localPosition = new Vector3(0f, 0f , -3f);
						_replayHud.transform.localScale = Vector3.one;
					}
				}
				return _replayHud;
			}
		}

		/// <summary>
		/// ActivateHud drives this getter through HudType.ReplayGuildAttack. It uses the child name
		/// "Replay GuildAttack Hud".
		/// </summary>
		public GameObject replayGuildAttackHud
		{
			get
			{
				if( _replayGuildAttackHud == null )
				{
					Transform replayUiHud = _hud.Find("Replay GuildAttack Hud");
					if( replayUiHud != null )
					{
						_replayGuildAttackHud = replayUiHud.gameObject;
					}
					else
					{
						GameObject ghprf = ResourceManager.instance.LoadResource<GameObject>( replayGuildAttackHudRes );
						_replayGuildAttackHud = (GameObject)GameObject.Instantiate( ghprf );
						_replayGuildAttackHud.name = "Replay GuildAttack Hud";
						_replayGuildAttackHud.transform.parent = _hud;
						_replayGuildAttackHud.transform.localPosition = new Vector3(0f, 0f , -3f);
						_replayGuildAttackHud.transform.localScale = Vector3.one;
					}
				}
				return _replayGuildAttackHud;
			}
		}

		public GameObject guildTownHud
		{
			get
			{
				if( _guildTownHud == null )
				{
					Transform replayUiHud = _hud.Find("Guild Town Hud");
					if( replayUiHud != null )
					{
						_guildTownHud = replayUiHud.gameObject;
					}
					else
					{
						GameObject ghprf = ResourceManager.instance.LoadResource<GameObject>( guildTownHudRes );
						_guildTownHud = (GameObject)GameObject.Instantiate( ghprf );
						_guildTownHud.name = "Guild Town Hud";
						_guildTownHud.transform.parent = _hud;
						_guildTownHud.transform.localPosition = new Vector3(0f, 0f , -3f);
						_guildTownHud.transform.localScale = Vector3.one;
					}
				}
				return _guildTownHud;
			}
		}

		/// <summary>
		/// The child name begins with a lower-case letter, "hadesMission Hud", and both the lookup
		/// and the assignment must keep that spelling.
		/// </summary>
		public GameObject hadesMissionHud
		{
			get
			{
				if( _hadesMissionHud == null )
				{
					Transform hadesMissionHudTransform = _hud.Find("hadesMission Hud");
					if( hadesMissionHudTransform != null )
					{
						_hadesMissionHud = hadesMissionHudTransform.gameObject;
					}
					else
					{
						GameObject ghprf = ResourceManager.instance.LoadResource<GameObject>( hadesMissionHudRes );
						_hadesMissionHud = (GameObject)GameObject.Instantiate( ghprf );
						_hadesMissionHud.name = "hadesMission Hud";
						_hadesMissionHud.transform.parent = _hud;
						_hadesMissionHud.transform.localPosition = new Vector3(0f, 0f , -3f);
						_hadesMissionHud.transform.localScale = Vector3.one;
					}
				}
				return _hadesMissionHud;
			}
		}

		/// <summary>
		/// Shows the HUD for hudType and hides every other HUD that has been created. Example:
		/// Attack creates attackHud if needed and activates it, while HUDs that were never created
		/// stay uncreated. The calls run in a fixed order, so within one call the new HUD may turn
		/// on before later HUDs turn off.
		/// </summary>
		public void ActivateHud(HudType hudType)
		{
			ActivateBuildHud( hudType == HudType.Build );
			ActivateEditHud( hudType == HudType.Edit );
			ActivateAttackHud( hudType == HudType.Attack );
			ActivateTrainingHud( hudType == HudType.Training );
			ActivateGuildAttackHud( hudType == HudType.GuildWarAttack );
			ActivateDefenseHud( hudType == HudType.Defense );
			ActivateVisitHud( hudType == HudType.Visit );
			ActivateReplayHud( hudType == HudType.Replay );
			ActivateSpecialDefenseHud( hudType == HudType.SpecialDefense );
			ActivateGuildTownHud(hudType == HudType.GuildTown);
			ActivateGuildWarHud( hudType == HudType.GuildWar);
			ActivateReplayGuildAttackHud( hudType == HudType.ReplayGuildAttack );
			ActivateHadesMissionHud(hudType == HudType.HadesMission);
		}
		
		/// <summary>
		/// The early return keeps a HUD from being instantiated just to be hidden: hiding reads the
		/// field directly, while showing goes through the lazy getter. Every Activate* helper below
		/// follows the same rule.
		/// </summary>
		private void ActivateBuildHud(bool doActive = true)
		{
			if( !doActive && _buildHud == null )
			{
				return;
			}
			buildHud.SetActive( doActive );
		}
		
		private void ActivateEditHud(bool doActive = true)
		{
			if( !doActive && _editHud == null )
			{
				return;
			}
			editHud.SetActive( doActive );
		}
		
		private void ActivateAttackHud(bool doActive = true)
		{
			if( !doActive && _attackHud == null )
			{
				return;
			}
			attackHud.SetActive( doActive );
		}
		
		private void ActivateTrainingHud(bool doActive = true)
		{
			if( !doActive && _trainingHud == null )
			{
				return;
			}
			trainingHud.SetActive( doActive );
		}

		private void ActivateGuildAttackHud(bool doActive = true)
		{
			if( !doActive && _guildAttackHud == null )
			{
				return;
			}
			guildAttackHud.SetActive( doActive );
		}

		private void ActivateGuildWarHud(bool doActive = true)
		{
			if( !doActive && _guildWarHud == null )
			{
				return;
			}
			guildWarHud.SetActive( doActive );
		}
		
		private void ActivateDefenseHud(bool doActive = true)
		{		
			if( !doActive && _defenseHud == null )
			{
				return;
			}
			defenseHud.SetActive( doActive );
		}

		private void ActivateSpecialDefenseHud(bool doActive = true)
		{		
			if( !doActive && _specialDefenseHud == null )
			{
				return;
			}
			specialDefenseHud.SetActive( doActive );
		}
		
		private void ActivateVisitHud(bool doActive = true)
		{
			if( !doActive && _visitHud == null )
			{
				return;
			}
			visitHud.SetActive( doActive );
		}
		
		private void ActivateReplayHud(bool doActive = true)
		{
			if( !doActive && _replayHud == null )
			{
				return;
			}
			replayHud.SetActive( doActive );
		}

		private void ActivateReplayGuildAttackHud(bool doActive = true)
		{
			if( !doActive && _replayGuildAttackHud == null )
			{
				return;
			}
			replayGuildAttackHud.SetActive( doActive );
		}

		private void ActivateGuildTownHud(bool doActive = true)
		{
			if( !doActive && _guildTownHud == null )
			{
				return;
			}
			guildTownHud.SetActive( doActive );
		}

		private void ActivateHadesMissionHud(bool doActive = true)
		{
			if( !doActive && _hadesMissionHud == null )
			{
				return;
			}
			hadesMissionHud.SetActive( doActive );
		}
		#endregion

		#region System Message
		/// <summary>
		/// This sets how many simultaneous messages can show. LoadResources builds this many
		/// objects, and once all are active, each new message reuses the oldest one.
		/// </summary>
		public int systemMessagePoolCount	= 4;

		[GameObjectWeakRefAttribute]
		public string systemMessageRes;
		public Transform systemMessageParent;

		private List<SystemMessage>	_systemMessagePool	= new List<SystemMessage>();
		private List<SystemMessage> _activedSystemMessages	= new List<SystemMessage>();
		
		/// <summary>
		/// Takes a free message from the pool when there is one; otherwise it recycles the oldest
		/// visible message, the first entry in the active list. Once the message is set up, every
		/// active message is placed by age. With three active messages, the newest goes to slot 0
		/// and the oldest to slot 2.
		/// </summary>
		public void SystemMessage( string message, float duration = 5f )
		{
			SystemMessage systemMessage = null;
			
			if( _systemMessagePool.Count > 0 )
			{
				systemMessage = _systemMessagePool[0];
				_systemMessagePool.Remove(systemMessage);
				_activedSystemMessages.Add(systemMessage);
			}
			else
			{
				systemMessage = _activedSystemMessages[0];
				// DeactiveSystemMessage hides the message and puts it back in the pool. It is
				// taken out of the pool again here, then appended as the newest active entry.
				DeactiveSystemMessage(systemMessage);
				_systemMessagePool.Remove(systemMessage);
				_activedSystemMessages.Add(systemMessage);
			}
			
			systemMessage.Init(message, duration, new Color());
			
			for( int i = 0; i < _activedSystemMessages.Count; i++ )
			{
				_activedSystemMessages[i].Arrange( _activedSystemMessages.Count- i-1 );
			}
		}
		
		/// <summary>
		/// Hides the message and returns it to the pool. List.Add does not check for duplicates, so
		/// calling this on a message already in the pool would add a second pool entry for the same
		/// object.
		/// </summary>
		public void DeactiveSystemMessage( SystemMessage popup )
		{
			popup.go.SetActive( false );
			_activedSystemMessages.Remove( popup );
			_systemMessagePool.Add(popup);	
		}
		#endregion

		#region ProgressDialog
		public GameObject progressDialog;

		/// <summary>
		/// Does nothing when no dialog object is assigned. Otherwise it activates the object if
		/// needed, then looks up the ProgressDialog below it on each call and tells it to show.
		/// </summary>
		public void ShowProgressDialog()
		{
			if( progressDialog != null )
			{
				if( progressDialog.activeSelf == false )
				{
					progressDialog.SetActive(true);
				}

				progressDialog.GetComponentInChildren<ProgressDialog>().ShowProgressDialog();
			}
		}

		/// <summary>
		/// force bypasses skipHideProgressDialog. The purchase handlers call this without force, so
		/// while the skip flag is set, their success paths leave the dialog up. The dialog object
		/// stays active; only the component's own hide method runs.
		/// </summary>
		public void HideProgressDialog(bool force = false)
		{
			if( !force )
			{
				if( skipHideProgressDialog == true )
				{
					return;
				}
			}

			if( progressDialog != null )
			{
				ProgressDialog pd = progressDialog.GetComponentInChildren<ProgressDialog>();

				if( pd != null )
				{
					pd.HideProgressDialog();
				}
			}
		}
		#endregion
		
		#region Loading
		[GameObjectWeakRefAttribute]
		public string	hintRes;

		
		/// <summary>
		/// _loadingGo is the screen ChangeLoadingGo last chose, and _loadingType is the kind of
		/// screen showing. DeactivateLoadingHud resets both, and it nulls _loadingGo when the
		/// screen destroys itself.
		/// </summary>
		private Transform _hud;
		private GameObject _loadingGo = null;
		private LoadingType _loadingType = LoadingType.NONE;
		
		/// <summary>
		/// Returns an existing child of _hud with this name. Otherwise it instantiates
		/// "GUIPrefabs/Loadings/" + name under _hud at z -1000; "LoadingAttack", for example, loads
		/// GUIPrefabs/Loadings/LoadingAttack. The object comes back in whatever active state it
		/// has, and callers activate it.
		/// </summary>
		public GameObject loadingGo( string name)
		{
			GameObject currentLoadingGo = null;
			Transform loadTrans = _hud.Find(name);
			if( loadTrans != null )
			{
				currentLoadingGo = loadTrans.gameObject;
			}
			else
			{
				GameObject loadPrf = ResourceManager.instance.LoadResource<GameObject>("GUIPrefabs/Loadings/" + name);
				currentLoadingGo = (GameObject)GameObject.Instantiate( loadPrf );
				currentLoadingGo.name = name;
				currentLoadingGo.transform.parent = _hud;
				currentLoadingGo.transform.localPosition = new Vector3( 0f, 0f, -1000f );
				currentLoadingGo.transform.localScale = Vector3.one;
			}
			
			return currentLoadingGo;
		}

		/// <summary>
		/// Returns null when no loading screen has been chosen, or when a self-destroying screen
		/// has been deactivated.
		/// </summary>
		public LoadingUI GetCurrentLoadingUI()
		{
			if( _loadingGo != null )
			{
				return _loadingGo.GetComponentInChildren<LoadingUI>();
			}

			return null;
		}
		
		/// <summary>
		/// Animates the bar toward progressValue. It starts from the UI's current targetValue. Each
		/// step adds 400 times the frame time, truncates the sum to an integer, and caps it at
		/// progressValue. At 60 fps, going from 10 toward 50 gives 16, 22, 28, 34, 40, 46, 50:
		/// seven steps.
		/// </summary>
		public IEnumerator SetLoadingProgress(float progressValue = 0, string text = "")
		{
			if( ignoreLoading )
			{
				yield break;
			}

			if( _loadingGo == null )
			{
				yield break;
			}

			// If the screen is hidden, this shows it and re-initializes it at 0 with the progress
			// bar before the LoadingUI is read below.
			if( !_loadingGo.gameObject.activeSelf )
			{
				_loadingGo.SetActive( true );
				_loadingGo.GetComponentInChildren<LoadingUI>().Init(_loadingType, text, 0, true);
			}
			
			LoadingUI loadingUI = _loadingGo.GetComponentInChildren<LoadingUI>();
			float prevTargetValue = loadingUI.targetValue;
			
			// Going backwards skips the animation: the loop sets progressValue once, and the while
			// test then fails.
			if( progressValue < loadingUI.targetValue )
			{
				prevTargetValue = progressValue;
			}
			
			do
			{
				prevTargetValue = Mathf.Min((int)(prevTargetValue + 400f * Time.deltaTime), progressValue);
				loadingUI.SetProgress( _loadingType, text, prevTargetValue );
				yield return null;
				// With two yields per step, the bar advances only every second frame. That makes
				// the effective speed about 200 units per second rather than 400.
				yield return null;
			} while( prevTargetValue < progressValue );
		}
		
		/// <summary>
		/// Does nothing when asked for the type already showing. Any other visible type is first
		/// torn down through DeactivateLoadingHud, and this coroutine waits for that to finish.
		/// </summary>
		public IEnumerator ActivateLoadingHud( LoadingType loadingType, int percentage = 0, bool showProgressbar = true)
		{
			if( ignoreLoading )
			{
				yield break;
			}

			if( _loadingType == loadingType )
			{
				yield break;
			}

			if( _loadingType != LoadingType.NONE )
			{
				yield return StartCoroutine( DeactivateLoadingHud() );
			}

			// This must be set before ChangeLoadingGo runs, because that method picks the prefab
			// from this field rather than from a parameter.
			_loadingType = loadingType;
			
			string hints = string.Empty;
			int randNumber = 0;
			switch( loadingType )
			{
				// Build loadings pick a random tip screen only after the tutorial is complete.
				// During the tutorial randNumber stays 0, which gives
				// LoadingStrategyForVictoryInfo1.
				case LoadingType.BUILD:
				{
					if( Main.instance.myPlayerDataManager.isTutorialComplete == false )
					{
						break;
					}
					
					int combineTownHallLevel = Player.Bg.BgTownHall.LoadMyTownHallLevel();
					// Random.Range with int arguments excludes its upper bound. Town hall level 6
					// and above picks 0 to 10, which covers every tip screen in ChangeLoadingGo.
					// Levels 4 and 5 pick 0 to 3, and lower levels pick 0 to 2, the first three
					// strategy screens.
					if( combineTownHallLevel >= 6 )
					{
						randNumber = UnityEngine.Random.Range(0, 11 );				//-- 기능 설명
					}
					else if( combineTownHallLevel >= 4 )
					{
						randNumber = UnityEngine.Random.Range(0, 4);						//-- 전투력
					}
					else
					{
						randNumber = UnityEngine.Random.Range(0, 3);
					}	
				}
				break;
			}
			
			// For types other than BUILD, randNumber is 0 and ChangeLoadingGo ignores it. hints is
			// never changed, so Init receives an empty hint string here.
			ChangeLoadingGo( randNumber );
			
			_loadingGo.SetActive( true );
			LoadingUI loadingUi = _loadingGo.GetComponentInChildren<LoadingUI>();
			loadingUi.Init(_loadingType, hints, percentage, showProgressbar);
			
			yield return null;
		}
		
		/// <summary>
		/// Screens flagged destroyWhenDeactive are destroyed and forgotten, so the next activation
		/// builds them again through loadingGo. Other screens are only hidden and kept.
		/// _loadingType returns to NONE in every case, even when no screen exists.
		/// </summary>
		public IEnumerator DeactivateLoadingHud()
		{
			if( _loadingGo != null )
			{
				LoadingUI loadingUi = _loadingGo.GetComponentInChildren<LoadingUI>();
				
				if( loadingUi.destroyWhenDeactive )
				{
					GameObject.Destroy( _loadingGo );
					_loadingGo = null;
				}
				else if( _loadingGo.activeSelf )
				{
					_loadingGo.SetActive(false);
				}
			}
			
			_loadingType = LoadingType.NONE;
			yield return null;
		}
		
		/// <summary>
		/// Fetches the loading prefab for the current _loadingType; loadingNumber matters only for
		/// BUILD. Example: BUILD with 2 fetches LoadingStrategyForVictoryInfo3, and with 7 fetches
		/// LoadingMultiselectInfo. A number outside 0 to 10 leaves _loadingGo as it was.
		/// </summary>
		public void ChangeLoadingGo(int loadingNumber)
		{
			switch (this._loadingType)
			{
				case LoadingType.FIRST:
				{
					// loadingGo reuses an existing screen object, but every FIRST selection also
					// instantiates a new logo effect under it at 360× scale.
					this._loadingGo = this.loadingGo("LoadingFirst");
					GameObject loadingFirstEffect = GameObject.Instantiate(ResourceManager.instance.LoadResource<GameObject>("FirstPassEffect/Logo_UVanimation/Logo_UVanimation")) as GameObject;
					loadingFirstEffect.transform.SetParent(_loadingGo.transform);
					loadingFirstEffect.transform.localPosition = new Vector3(0f, 0f, 0f);
					loadingFirstEffect.transform.localScale = new Vector3(360f, 360f, 360f);
					break;
				}
				
				case LoadingType.BUILD:
				{
					switch (loadingNumber)
					{
						case 0:
						case 1:
						case 2:
						case 3:
							this._loadingGo = loadingGo("LoadingStrategyForVictoryInfo" + (loadingNumber + 1));
							break;
						case 4:
							this._loadingGo = loadingGo("LoadingCombineInfo");
							break;
						case 5:
							this._loadingGo = loadingGo("LoadingEnhanceInfo");
							break;
						case 6:
							this._loadingGo = loadingGo("LoadingEquipmentInfo");
							break;
						case 7:
							this._loadingGo = loadingGo("LoadingMultiselectInfo");
							break;
						case 8:
							this._loadingGo = loadingGo("LoadingCollectionbookInfo");
							break;
						case 9:
							this._loadingGo = loadingGo("LoadingTrojanhorseInfo");
							break;
						case 10:
							this._loadingGo = loadingGo("LoadingNectarInfo");
							break;
							
					}

					break;
				}
				
				case LoadingType.ATTACK:
				{
					this._loadingGo = loadingGo("LoadingAttack");
					break;
				}
				
				default:
				{
					this._loadingGo = loadingGo("LoadingBuild");
					break;
				}
			}

		}
		#endregion

		#region Information UI
		public Transform informationUiParent;
		public Transform progressbarUIParent;
		public Transform guildHeroInfoUIParent;
		private Dictionary<string, TouchActionButton> _touchActionButtons = new Dictionary<string, TouchActionButton>();
		private Dictionary<string, InformationIcon> _informationIcons = new Dictionary<string, InformationIcon>();

		[GameObjectWeakRefAttribute]
		public string touchActionButtonRes;

		[GameObjectWeakRefAttribute]
		public string informationIconRes;

		/// <summary>
		/// Inverse of the map camera's zoom. An orthographic size of 10 gives 1 and a size of 20
		/// gives 0.5, so floating widgets shrink as the view widens.
		/// </summary>
		public float GetInformationUiScale()
		{
			return 10f/RenriVo.Controller.Main.instance.quarterMapSubController.quarterMapCamera.orthographicSize;
		}

		/// <summary>
		/// Places a widget over a world point by mapping it to the viewport through the map camera,
		/// then back to world space through the UI camera. If the map camera is null, the widget is
		/// left untouched.
		/// </summary>
		public void TransformWorldToNGUI(Transform nguiTransform, Vector3 worldPos)
		{
			Camera currentCamera = RenriVo.Controller.Main.instance.quarterMapSubController.quarterMapCamera;

			if( currentCamera == null )
			{
				return;
			}

			Vector3 position = uiCamera.cachedCamera.ViewportToWorldPoint(currentCamera.WorldToViewportPoint(worldPos) );
			
			Vector3 prevNguiPosition = nguiTransform.position;
			// The position is written only when x or y moved by more than 0.0001. Local z is then
			// forced to 0 so the widget stays on the UI plane.
			if( Mathf.Abs( prevNguiPosition.x - position.x) > 0.0001f || Mathf.Abs(prevNguiPosition.y - position.y) > 0.0001f )
			{
				nguiTransform.position = position;
				nguiTransform.localPosition = new Vector3( nguiTransform.localPosition.x, nguiTransform.localPosition.y, 0);
			}

			// The scale is 0.8 times GetInformationUiScale, for example 0.8 at orthographic size
			// 10. It is rewritten only when the x scale differs.
			float scale = GetInformationUiScale()*0.8f;
			if( nguiTransform.localScale.x != scale )
			{
				nguiTransform.localScale = new Vector3(scale, scale, 1);
			}
		}

		/// <summary>
		/// Keeps one button per id, created from touchActionButtonRes under informationUiParent on
		/// first request. If buttons are currently disabled, the disable is applied again so the
		/// new button's collider starts off too.
		/// </summary>
		public TouchActionButton GetTouchActionButton(string id)
		{
			TouchActionButton data;
			if( _touchActionButtons.TryGetValue(id, out data) )
			{
				return data;
			}

			GameObject prefab = Instantiate( ResourceManager.instance.LoadResource<GameObject>(touchActionButtonRes)) as GameObject;
			data = prefab.GetComponent<TouchActionButton>();
			data.transform.parent = informationUiParent;
			_touchActionButtons.Add(id, data);

			if( _disableTouchActionButton )
			{
				DisableTouchActionButton(true, false);
			}

			return data;
		}

		/// <summary>
		/// Caches icons by id in a dictionary separate from the buttons', so a button and an icon
		/// can share one id. DestroyInformationUi acts on both.
		/// </summary>
		public InformationIcon GetInfomationIcon(string id)
		{
			InformationIcon data;
			if( _informationIcons.TryGetValue(id, out data) )
			{
				return data;
			}

			GameObject prefab = Instantiate( ResourceManager.instance.LoadResource<GameObject>(informationIconRes)) as GameObject;
			data = prefab.GetComponent<InformationIcon>();
			data.transform.parent = informationUiParent;
			_informationIcons.Add(id, data);

			if( _disableTouchActionButton )
			{
				DisableTouchActionButton(true, false);
			}

			return data;
		}

		/// <summary>
		/// Without isDestroy the widgets are only deactivated and stay cached, so the getters
		/// return them again. With isDestroy they are destroyed and their ids removed. An id found
		/// in neither dictionary is ignored.
		/// </summary>
		public void DestroyInformationUi(string id, bool isDestroy=false)
		{
			if( _touchActionButtons.ContainsKey(id) )
			{
				TouchActionButton data = _touchActionButtons[id];
				if( data != null )
				{
					if( !isDestroy )
					{
						data.Activate(false);
					}
					else
					{
						GameObject.Destroy(data.gameObject);
						_touchActionButtons.Remove(id);
					}
				}
			}

			if( _informationIcons.ContainsKey(id) )
			{
				InformationIcon data = _informationIcons[id];
				if( data != null )
				{
					if( !isDestroy )
					{
						data.Activate(false);
					}
					else
					{
						GameObject.Destroy(data.gameObject);
						_informationIcons.Remove(id);
					}
				}
			}
		}

		/// <summary>
		/// Remembers the last requested state, so buttons created later can be disabled to match
		/// and a running fade can detect a change of direction.
		/// </summary>
		private bool _disableTouchActionButton = false;
		/// <summary>
		/// Re-enabling is refused while the build controller is in TRY_PRODUCT, so the buttons stay
		/// off during placement. Otherwise every button collider follows the flag. The panel alpha
		/// then either snaps to 0 or 1, or fades through ChangeTouchActionButtonsPanelColor, with
		/// only one fade running at a time.
		/// </summary>
		public void DisableTouchActionButton(bool disable, bool instantly = false)
		{
			if( Main.instance.buildController.state == RenriVo.Controller.MainController.BaseController.StateType.TRY_PRODUCT && disable == false )
			{
				return;
			}
			
			foreach( TouchActionButton item in _touchActionButtons.Values)
			{
				Collider collider = item.GetComponent<Collider>();
				if( collider != null )
				{
					collider.enabled = !disable;
				}
			}

			_disableTouchActionButton = disable;

			if( instantly )
			{
				UIPanel panel = informationUiParent.GetComponent<UIPanel>();

				if( _disableTouchActionButton )
				{
					panel.alpha = 0;
				}
				else
				{
					panel.alpha = 1;
				}
			}
			else
			{
				if( !_disableFuncIsRunning )
				{
					_disableFuncIsRunning = true;
					StartCoroutine(ChangeTouchActionButtonsPanelColor());
				}
			}
		}

		private bool _disableFuncIsRunning = false;
		/// <summary>
		/// Fades the panel alpha toward 0 when disabling and toward 1 when enabling. t grows by 5
		/// per second, so a full fade takes 0.2 seconds, about 12 frames at 60 fps. The fade starts
		/// from the fully opposite value, but restarts from the current alpha if the flag flips
		/// midway.
		/// </summary>
		private IEnumerator ChangeTouchActionButtonsPanelColor()
		{
			UIPanel touchActionButtonsPanel = informationUiParent.GetComponent<UIPanel>();
			float alpha = _disableTouchActionButton ? 1: 0;
			float t = 0;

			bool prevdoDisable = _disableTouchActionButton;
			float targetAlpha = _disableTouchActionButton ? 0: 1;

			while(true)
			{
				if(prevdoDisable != _disableTouchActionButton)
				{
					prevdoDisable = _disableTouchActionButton;
					alpha = touchActionButtonsPanel.alpha;
					targetAlpha = _disableTouchActionButton ? 0: 1;
					t = 0;
				}

				t += Time.deltaTime * 5;
				// Mathf.Lerp clamps t at 1, so the alpha lands exactly on the target and the
				// equality test below can end the loop.
				touchActionButtonsPanel.alpha = Mathf.Lerp(alpha, targetAlpha, t);

				if(touchActionButtonsPanel.alpha == targetAlpha )
				{
					break;
				}

				yield return null;
			}

			// Cleared here so the next call that is not instant can start a new fade.
			_disableFuncIsRunning = false;
		}
		#endregion

		#region Hero-Slot UI
		[GameObjectWeakRefAttribute]
		public string uiHeroSkillInfoRes;
		[GameObjectWeakRefAttribute]
		public string uiHeroInfoRes;
		[GameObjectWeakRefAttribute]
		public string uiGuildInfoRes;
		[GameObjectWeakRefAttribute]
		public string guildWarEffectRes;
		
		/// <summary>
		/// Each call instantiates a new widget at (-1000, -1000, 0) and parents it under
		/// guildHeroInfoUIParent before Init. Nothing here caches or removes it; the returned
		/// component is the only handle.
		/// </summary>
		public UIHeroSkillInfo CreateUIHeroSkillInfo(Player.Hero.BaseHeroObject baseHeroObject)
		{
			GameObject heroInfoParent = Instantiate(ResourceManager.instance.LoadResource<GameObject>(uiHeroSkillInfoRes), new Vector3(-1000f, -1000f, 0f), Quaternion.identity) as GameObject;
			heroInfoParent.transform.parent = guildHeroInfoUIParent;
			UIHeroSkillInfo heroInfoUI = heroInfoParent.GetComponentInChildren<UIHeroSkillInfo>();
			heroInfoUI.Init(baseHeroObject);
			return heroInfoUI;
		}

		/// <summary>
		/// Follows the same create-and-Init pattern for a HeroObject, using uiHeroInfoRes.
		/// </summary>
		public UIHeroInfo CreateUIHeroInfo(Player.Hero.HeroObject heroObject)
		{
			GameObject heroInfoParent = Instantiate(ResourceManager.instance.LoadResource<GameObject>(uiHeroInfoRes), new Vector3(-1000f, -1000f, 0f), Quaternion.identity) as GameObject;
			heroInfoParent.transform.parent = guildHeroInfoUIParent;
			UIHeroInfo heroInfoUI = heroInfoParent.GetComponentInChildren<UIHeroInfo>();
			heroInfoUI.Init(heroObject);
			return heroInfoUI;
		}

		/// <summary>
		/// Returns null for a null building; otherwise follows the same create-and-Init pattern
		/// with uiGuildInfoRes.
		/// </summary>
		public UIGuildInfo CreateUIGuildInfo(BgObject bgObject)
		{
			if(bgObject == null)
			{
				return null;
			}

			GameObject guildInfoParent = Instantiate(ResourceManager.instance.LoadResource<GameObject>(uiGuildInfoRes), new Vector3(-1000f, -1000f, 0f), Quaternion.identity) as GameObject;
			guildInfoParent.transform.parent = guildHeroInfoUIParent;
			UIGuildInfo guildInfoUI = guildInfoParent.GetComponentInChildren<UIGuildInfo>();
			guildInfoUI.Init(bgObject);
			return guildInfoUI;
		}

		/// <summary>
		/// Does not touch widgets from CreateUIGuildInfo directly; it asks the player's cached
		/// guild hall component to remove its hall mark. Nothing happens when there is no cached
		/// guild hall or it has no component.
		/// </summary>
		public void RemoveUIGuildInfo()
		{
			Player.PlayerData playerData = Main.instance.myPlayerDataManager.playerData;
			if( playerData.bgData.cachedGuildHall != null && playerData.bgData.cachedGuildHall.compBgGuildHall != null)
			{
				playerData.bgData.cachedGuildHall.compBgGuildHall.RemoveGuildHallMark();
			}
		}

		/// <summary>
		/// Parents the effect to the building's component transform at local (3, 4.5, -1), so it
		/// moves with the building. A null building gives null.
		/// </summary>
		public GameObject CreateGuildWarEffect(BgObject bgObject)
		{
			if(bgObject == null)
			{
				return null;
			}

			GameObject guildWarEffectParent = Instantiate(ResourceManager.instance.LoadResource<GameObject>(guildWarEffectRes), Vector3.zero, Quaternion.identity) as GameObject;
			guildWarEffectParent.transform.parent = bgObject.compBgObject.transform;
			guildWarEffectParent.transform.localPosition = new Vector3(3f, 4.5f, -1f);
			return guildWarEffectParent;
		}

		/// <summary>
		/// Works through the cached guild hall in the same way as RemoveUIGuildInfo, calling
		/// RemoveGuildWarMark.
		/// </summary>
		public void RemoveGuildWarEffect()
		{
			Player.PlayerData playerData = Main.instance.myPlayerDataManager.playerData;
			if( playerData.bgData.cachedGuildHall != null && playerData.bgData.cachedGuildHall.compBgGuildHall != null)
			{
				playerData.bgData.cachedGuildHall.compBgGuildHall.RemoveGuildWarMark();
			}
		}
		#endregion

		#region Gold / Nectar Number
		[GameObjectWeakRefAttribute]
		public string uiGoldNectarRes;

		/// <summary>
		/// Each call instantiates one floating number from uiGoldNectarRes under
		/// guildHeroInfoUIParent and hands it the building, text and colour. The component is not
		/// kept here.
		/// </summary>
		public void CreateUIGoldNectarGem(BgObject bgObject, string text, Color32 color)
		{

			GameObject uiGoldNectarGo = Instantiate(ResourceManager.instance.LoadResource<GameObject>(uiGoldNectarRes), new Vector3(-1000f, -1000f, 0f), Quaternion.identity) as GameObject;
			uiGoldNectarGo.transform.parent = guildHeroInfoUIParent;
			UIGoldNectarNumber uiGoldNectarNumber = uiGoldNectarGo.GetComponentInChildren<UIGoldNectarNumber>();
			uiGoldNectarNumber.Init(bgObject, text, color);
		}

		/// <summary>
		/// This overload also passes pos to Init; what pos controls is decided by
		/// UIGoldNectarNumber.
		/// </summary>
		public void CreateUIGoldNectarGem(BgObject bgObject, string text, Color32 color, Vector3 pos)
		{

			GameObject uiGoldNectarGo = Instantiate(ResourceManager.instance.LoadResource<GameObject>(uiGoldNectarRes), new Vector3(-1000f, -1000f, 0f), Quaternion.identity) as GameObject;
			uiGoldNectarGo.transform.parent = guildHeroInfoUIParent;
			UIGoldNectarNumber uiGoldNectarNumber = uiGoldNectarGo.GetComponentInChildren<UIGoldNectarNumber>();
			uiGoldNectarNumber.Init(bgObject, text, color, pos);
		}
		#endregion

		[GameObjectWeakRefAttribute]
		public string uiProgressbarRes;

		#region Create / Remove Progressbar
		/// <summary>
		/// Holds every live bar by key. Each Create* overload returns the existing entry for its
		/// key, and each Remove* method takes the entry out and then calls Remove on the bar.
		/// </summary>
		private Dictionary<string, UIProgressInfo> progressbars = new Dictionary<string, UIProgressInfo>();

		/// <summary>
		/// Needs a hero with a live compHeroObject; otherwise it returns null. The key is per hero,
		/// not per type, so an HP bar and a cooldown bar for one hero share a slot, and the second
		/// request returns the first bar. Only HP and COOLTIME create a bar; any other type returns
		/// null.
		/// </summary>
		public UIProgressInfo CreateUIProgressBar(UIProgressInfo.ProgressType type, BaseHeroObject baseHeroObject )
		{
			UIProgressInfo info = null;

			if(baseHeroObject != null && baseHeroObject.compHeroObject != null)
			{
				string key = GetProgressBarKey(baseHeroObject);
				if( progressbars.TryGetValue(key, out info)) 
				{
					return info;
				}

				UIProgressInfo.progressInfoData data = new UIProgressInfo.progressInfoData();
				data.baseHeroObject = baseHeroObject;

				if( type == UIProgressInfo.ProgressType.HP )
				{
					info = CreateUIProgressBarGo(key);
					info.Init(type, data);
					
					if( progressbars.ContainsKey(key) == false )
					{
						progressbars.Add(key, info);
					}
				}

				if( type == UIProgressInfo.ProgressType.COOLTIME )
				{
					info = CreateUIProgressBarGo(key);
					info.Init(type, data);
					
					if( progressbars.ContainsKey(key) == false )
					{
						progressbars.Add(key, info);
					}
				}
			}
			
			return info;
		}

		/// <summary>
		/// Outside the BUILD, GUILD and GUILD_FORT modes only HP and DURATION bars are allowed. The
		/// key is the type plus the building id, so one building can carry bars of several types at
		/// once.
		/// </summary>
		public UIProgressInfo CreateUIProgressBar(UIProgressInfo.ProgressType type, BgObject bgObject, string imageName="")
		{
			UIProgressInfo info = null;

			if( Main.instance.gameMode != Main.GameModeType.BUILD && Main.instance.gameMode != Main.GameModeType.GUILD && Main.instance.gameMode != Main.GameModeType.GUILD_FORT
			   && type != UIProgressInfo.ProgressType.HP && type != UIProgressInfo.ProgressType.DURATION)
			{
				return null;
			}

			if(bgObject != null)
			{
				string key = GetProgressBarKey(type, bgObject.id);
				if( progressbars.TryGetValue(key, out info)) 
				{
					// An existing bar only changes its image, and it receives the raw imageName
					// because the "Small" suffix below is added only when a bar is created.
					info.ChangeImage(imageName);
					return info;
				}
				else
				{
					// No upgrade bar is made when there is no next upgrade level. It is also
					// skipped when that level's upgradeTime is 0, for any building except the
					// builder's hut.
					if( (int)type == (int)UIProgressInfo.ProgressType.UPGRADE )
					{
						BgProductTable productTable = bgObject.bgData.GetNextUpgradeBgProductTable(bgObject.bgProductTable);
						if( productTable != null )
						{
							if( bgObject.bgType != BgType.BUILDERSHUT && productTable.upgradeTime == 0 )
							{
								return null;
							}
						}
						else
						{
							return null;
						}
					}
				}
				
				if( !string.IsNullOrEmpty( imageName ) )
				{
					// Example: "Gold" becomes "GoldSmall", while an empty or null name is left as
					// it is.
					imageName += "Small";
				}

				UIProgressInfo.progressInfoData data = new UIProgressInfo.progressInfoData();
				data.bgObject = bgObject;
				data.imageName = imageName;


				info = CreateUIProgressBarGo(key);
				info.Init(type, data);

				// Add cannot meet a duplicate here, because TryGetValue above found no entry for
				// this key.
				progressbars.Add(key, info);
			}
			
			return info;
		}

		/// <summary>
		/// Uses the same mode gate and type-plus-id key as the building overload, without any image
		/// handling.
		/// </summary>
		public UIProgressInfo CreateUIProgressBar(UIProgressInfo.ProgressType type, TroopObject troopObject )
		{
			UIProgressInfo info = null;

			if( Main.instance.gameMode != Main.GameModeType.BUILD && Main.instance.gameMode != Main.GameModeType.GUILD && Main.instance.gameMode != Main.GameModeType.GUILD_FORT
			   && type != UIProgressInfo.ProgressType.HP && type != UIProgressInfo.ProgressType.DURATION)
			{
				return null;
			}

			if(troopObject != null)
			{
				string key = GetProgressBarKey(type, troopObject.id);
				if( progressbars.TryGetValue(key, out info)) 
				{
					return info;
				}
				
				UIProgressInfo.progressInfoData data = new UIProgressInfo.progressInfoData();
				data.troopObject = troopObject;

				info = CreateUIProgressBarGo(key);
				info.Init(type, data);
				
				if( progressbars.ContainsKey(key) == false )
				{
					progressbars.Add(key, info);
				}
			}
			
			return info;
		}

		/// <summary>
		/// Setting the component's name renames its GameObject to the key. RemoveProgressBar(ref)
		/// later finds the dictionary entry by that name, so renaming the object elsewhere would
		/// stop that removal from finding it.
		/// </summary>
		private UIProgressInfo CreateUIProgressBarGo(string name)
		{
			GameObject go = Instantiate(ResourceManager.instance.LoadResource<GameObject>(uiProgressbarRes), new Vector3(-1000f, -1000f, 0f), Quaternion.identity) as GameObject;
			go.transform.parent = progressbarUIParent;
			UIProgressInfo info = go.GetComponentInChildren<UIProgressInfo>();
			info.name = name;
			return info;
		}

		/// <summary>
		/// Builds the key from "Hero" and the hero GameObject's instance id. Unity instance ids are
		/// unique only while the objects exist, so these keys hold within a session, not across
		/// sessions. A hero without a component gives an empty key.
		/// </summary>
		private string GetProgressBarKey(BaseHeroObject baseHeroObject)
		{
			if(baseHeroObject.compHeroObject != null)
			{
				return "Hero" + baseHeroObject.compHeroObject.gameObject.GetInstanceID().ToString();
			}
			else
			{
				return string.Empty;
			}
		}

		/// <summary>
		/// Joins the enum name and the id; UPGRADE with id "42" gives "UPGRADE42".
		/// </summary>
		private string GetProgressBarKey(UIProgressInfo.ProgressType type, string id)
		{
			return type.ToString() + id;
		}
		
		/// <summary>
		/// Null heroes are ignored. The entry is removed from the dictionary before Remove is
		/// called on the bar.
		/// </summary>
		public void RemoveProgressBar(BaseHeroObject heroObject)
		{
			if(heroObject == null)
				return;

			string key = GetProgressBarKey(heroObject);
			
			UIProgressInfo ac = null;
			if( progressbars.TryGetValue(key, out ac))
			{
				progressbars.Remove(key);
				ac.Remove();
			}
		}
		
		public void RemoveProgressBar(UIProgressInfo.ProgressType type, string id)
		{
			string key = GetProgressBarKey(type, id);
			
			UIProgressInfo ac = null;
			if( progressbars.TryGetValue(key, out ac))
			{
				progressbars.Remove(key);
				ac.Remove();
			}
		}
	
		/// <summary>
		/// Removes the entry by the bar's object name, which is its key, then sets the caller's
		/// variable to null. A null reference is ignored.
		/// </summary>
		public void RemoveProgressBar(ref UIProgressInfo info)
		{
			if( info == null )
			{
				return;
			}
			
			progressbars.Remove(info.name);
			info.Remove();
			info = null;
		}
		
		/// <summary>
		/// Calls Remove on each bar that still exists, then clears the dictionary in one step.
		/// Removing entries inside the foreach would make the enumerator throw.
		/// </summary>
		public void RemoveProgressBarAll()
		{
			foreach(KeyValuePair<string, UIProgressInfo> item in progressbars)
			{
				if( item.Value != null )
				{
					item.Value.Remove();
				}
			}
			
			progressbars.Clear();
		}

		/// <summary>
		/// Shows the bar for the first matching activity in this order: removal, upgrade, repair,
		/// rebuild, research, training. Once one matches, the later states are not checked. Nothing
		/// happens when the matching bar was never created.
		/// </summary>
		public void ShowBgProgressbar(BgObject bgObject)
		{
			string key = string.Empty;

			if( bgObject is IBgRemovable && (bgObject as IBgRemovable).isBeingRemove == true )
			{
				key = GetProgressBarKey(UIProgressInfo.ProgressType.REMOVE, bgObject.id);
			}
			else if( bgObject is IBgUpgradable && (bgObject as IBgUpgradable).isBeingUpgraded == true )
			{
				key = GetProgressBarKey(UIProgressInfo.ProgressType.UPGRADE, bgObject.id);
			}
			else if( bgObject is IBgRepairable && (bgObject as IBgRepairable).isBeingRepaired == true )
			{
				key = GetProgressBarKey(UIProgressInfo.ProgressType.REPAIR, bgObject.id);
			}
			else if( bgObject is IBgRebuildable && (bgObject as IBgRebuildable).isRebuilding == true )
			{
				key = GetProgressBarKey(UIProgressInfo.ProgressType.REBUILD, bgObject.id);
			}
			else if( bgObject is BgLaboratory && (bgObject as BgLaboratory).isResearching == true )
			{
				// A researching laboratory has both a troop research bar and a multisearch
				// research bar, and both are shown.
				key = GetProgressBarKey(UIProgressInfo.ProgressType.RESEARCH_TROOP, bgObject.id);
				if( string.IsNullOrEmpty(key) == false )
				{
					if( progressbars.ContainsKey(key) && progressbars[key] != null )
					{
						progressbars[key].Show();
					}
				}

				key = GetProgressBarKey(UIProgressInfo.ProgressType.RESEARCH_MULTISEARCH, bgObject.id);
				if( string.IsNullOrEmpty(key) == false )
				{
					if( progressbars.ContainsKey(key) && progressbars[key] != null )
					{
						progressbars[key].Show();
					}
				}
			}
			else if( bgObject is IBgTrainable && (bgObject as IBgTrainable).isTraining == true )
			{
				key = GetProgressBarKey(UIProgressInfo.ProgressType.TRAIN, bgObject.id);
			}

			if( string.IsNullOrEmpty(key) == false )
			{
				if( progressbars.ContainsKey(key) && progressbars[key] != null )
				{
					progressbars[key].Show();
				}
			}
		}
		#endregion
		
		/// <summary>
		/// Picks the first non-zero price in this order: gold (buy or sell), nectar (buy or sell),
		/// gem, star. A null table or all-zero prices give GEM. Example: both gold prices 0 and
		/// priceNectar 300 gives NECTAR.
		/// </summary>
		public CostType CheckCostTypeByBg(BgProductTable productTable)
		{
			CostType costType = CostType.GEM;
			if( productTable != null )
			{
				if( productTable.priceGold != 0 || productTable.sellPriceGold != 0 )
					costType = CostType.GOLD;
				else if( productTable.priceNectar != 0 || productTable.sellPriceNectar != 0 )
					costType = CostType.NECTAR;
				else if( productTable.priceGem != 0 )
					costType = CostType.GEM;
				else if( productTable.priceStar != 0 )
					costType = CostType.STAR;
			}
			return costType;
		}
		
		/// <summary>
		/// Every branch returns GOLD, including the listed bomb and campfire types and a null
		/// table.
		/// </summary>
		public CostType CheckRechargeCostTypeByBg(BgProductTable productTable)
		{
			CostType costType = CostType.GOLD;
			if( productTable != null )
			{
				switch( productTable.bgType )
				{
					case BgType.BOMB:
					case BgType.BIGBOMB:
					case BgType.AIRBOMB:
					case BgType.AIRBIGBOMB:
					case BgType.CAMPFIRE:
						costType = CostType.GOLD;
						break;
					default:
						costType = CostType.GOLD;
						break;
				}
			}
			return costType;
		}

		/// <summary>
		/// These are set only when LoadResources runs with displayLogs on; otherwise they stay
		/// null.
		/// </summary>
		private Transform _memoryTrans;
		
		private UILabel _systemMemory;
		private UILabel _usedHeapMemory;
		private UILabel _etc;
		public UILabel fps
		{
			get;
			private set;
		}

		/// <summary>
		/// Runs for the life of the controller and refreshes once per second. The system memory
		/// line is written once, because that value does not change at runtime.
		/// </summary>
		private IEnumerator DisplayMemory()
		{
			_memoryTrans.gameObject.SetActive( true );
			_systemMemory.text = "System memory : " + SystemInfo.systemMemorySize + " MB";
			
			string etcText = string.Empty;

			while(true)
			{
				fps.text = "[FPS] : " + Kernel.instance.fps;
				// Byte counts are integer-divided by 1024 twice, so 52,428,800 bytes shows as 50MB
				// and any fraction of a megabyte is dropped.
				_usedHeapMemory.text = "UsedHeapSize : " + (Profiler.usedHeapSize/1024/1024).ToString() + "MB\nMonoUsedSize : " + (Profiler.GetMonoUsedSize()/1024/1024).ToString() + "/" +  (Profiler.GetMonoHeapSize()/1024/1024).ToString() + "MB\nTotalAllocatedMemory : " + (Profiler.GetTotalAllocatedMemory()/1024/1024).ToString() + "/" + Profiler.GetTotalReservedMemory()/1024/1024 + "MB";

				yield return new WaitForSeconds( 1f );
			}
		}
		
		/// <summary>
		/// Writes the free-form Etc line of the log panel. _etc exists only after LoadResources has
		/// run with displayLogs on.
		/// </summary>
		public void SetEtcText( string text )
		{
			_etc.text = text;
		}

		#region Screenshot UI
		/// <summary>
		/// true hides the build HUD, guide, hint and information widgets and shows the shutter
		/// focus frame; false restores them and hides the frame. buildHud is read through its
		/// getter, so this may instantiate the build HUD. showScreenshotFocus needs the overlay
		/// from CreateScreenshotUi. Other HUDs are not touched.
		/// </summary>
		public bool screenshotMode
		{
			set
			{
				if( buildHud != null ) buildHud.SetActive( !value );
				if( _guideInfoUIParent != null ) _guideInfoUIParent.gameObject.SetActive( !value );
				if( _hintInfoUIParent != null ) _hintInfoUIParent.gameObject.SetActive( !value );

				if( informationUiParent != null ) informationUiParent.gameObject.SetActive( !value );

				showScreenshotFocus = value;
			}
		}

		/// <summary>
		/// isEnable true prepares the capture: it hides the focus frame, shows the watermark and
		/// fires the "shot" trigger. false undoes all of that and fires "default". With useFocus
		/// false, the focus frame is left as it is.
		/// </summary>
		public void ReadyScreenshot(bool isEnable, bool useFocus = true)
		{
			if( isEnable )
			{
				if( useFocus )
				{
					showScreenshotFocus = false;
				}

				showScreenshotWatermark = true;
				ScreenshotShutterTriggerShot();
			}
			else
			{
				if( useFocus )
				{
					showScreenshotFocus = true;
				}

				showScreenshotWatermark = false;
				ScreenshotShutterTriggerDefault();
			}
		}

		/// <summary>
		/// Finds Screenshot/Anchor TopRight/Watermark once and keeps it. The path must match the
		/// screenshot prefab's hierarchy.
		/// </summary>
		public bool showScreenshotWatermark
		{
			set
			{
				if( _screenshotWatermark == null )
				{
					_screenshotWatermark = transform.Find( "Screenshot/Anchor TopRight/Watermark" ).gameObject;
				}
				
				_screenshotWatermark.SetActive( value );
			}
		}
		
		/// <summary>
		/// Finds Screenshot/Shutter/Frame once and keeps it, with the same dependence on
		/// CreateScreenshotUi as the watermark.
		/// </summary>
		public bool showScreenshotFocus
		{
			set
			{
				if( _screenshotShutterImage == null )
				{
					_screenshotShutterImage = transform.Find( "Screenshot/Shutter/Frame" ).gameObject;
				}
				
				_screenshotShutterImage.SetActive( value );
			}
		}
		
		/// <summary>
		/// Caches the Shutter object on first use. ScreenshotShutterTriggerDefault fires only once
		/// this has run, so a reset before any shot does nothing.
		/// </summary>
		public void ScreenshotShutterTriggerShot()
		{
			if( _screenshotShutterAnimator == null )
			{
				_screenshotShutterAnimator = transform.Find( "Screenshot/Shutter" ).gameObject;
			}
			_screenshotShutterAnimator.GetComponent<Animator>().SetTrigger( "shot" );
		}
		
		public void ScreenshotShutterTriggerDefault()
		{
			if( _screenshotShutterAnimator != null )
			{
				_screenshotShutterAnimator.GetComponent<Animator>().SetTrigger( "default" );
			}
		}
		#endregion Screenshot UI

		#region Disable UI
		private bool _hideBuildHud = false;
		/// <summary>
		/// Setting is ignored while a hint or guide is visible, and the old value is kept. Hiding
		/// pushes the flag to BuildHud.hideHudAll and sets the guide and hint panels' alpha to 0.
		/// Showing restores their alpha only if the build HUD is not partly hidden.
		/// </summary>
		public bool hideBuildHudAll
		{
			get { return _hideBuildHud; }
			set
			{
				if( RenriVo.Controller.Main.instance.hintSubController.isHintVisible == true )	
					return;
				if( RenriVo.Controller.Main.instance.guideSubController.isGuideVisible == true )	
					return;
				
				_hideBuildHud = value;
				NguiController.instance.buildHud.GetComponent<RenriVo.GUI.Hud.BuildHud>().hideHudAll = value;
				
				if( value == true )
				{
					SetGuideHintUIPanelAlpha( 0f );
				}
				else
				{
					if( NguiController.instance.buildHud.GetComponent<RenriVo.GUI.Hud.BuildHud>().hideHudPartial == false )
					{
						SetGuideHintUIPanelAlpha( 1f );
					}
				}
			}
		}
		#endregion Disable UI

		#region Purchase Hero/Inventory Slot
		/// <summary>
		/// Each field holds the callback from the latest matching Show* call and runs after a
		/// successful server response. It is not cleared afterwards; only a newer Show* call
		/// replaces it.
		/// </summary>
		private Action _callbackPurchaseHeroSlot = null;
		private Action _callbackPurchaseInventorySlot = null;
		private Action _callbackPurchaseTrapAutoRefill = null;

		/// <summary>
		/// Stores the callback first, even when the request is refused. Once the current count
		/// reaches heroLimitMaxCount, a system message is shown instead of a popup. Otherwise it
		/// queues a gem popup whose confirm button carries nextHeroCount. With 20 slots, 5 more and
		/// 30 gems each, the description reads 20 to 25 and the button reads 150.
		/// </summary>
		public void ShowPurchaseHeroSlotPopup(int nextHeroCount, Action callBackFunction)
		{
			_callbackPurchaseHeroSlot = callBackFunction;
			
			int currHeroSlotCount = RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.heroData.heroSlotCount;
			
			if( currHeroSlotCount >= RenriVo.Base.ConfigDataTable.instance.heroLimitMaxCount)
			{
				this.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.MyHeroWindow_PurchaseHeroSlotMaxWarning), 5f);
				return;
			}
			
			var initArgs = new HeroSlotPurchasePopup.InitArguments();
			initArgs.titleText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.MyHeroWindow_PurchaseHeroSlotTitle);
			initArgs.descText1 = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.MyHeroWindow_PurchaseheroSlotDesc1);
			initArgs.descText2 = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.MyHeroWindow_PurchaseheroSlotExtendDesc), currHeroSlotCount, currHeroSlotCount+nextHeroCount);

			initArgs.firstButtonArg = nextHeroCount;
			initArgs.firstButtonText = string.Format("{0}", RenriVo.Base.ConfigDataTable.instance.purchaseHeroSlotGem * nextHeroCount);
			initArgs.firstButtonClickHandler = PurchaseHeroSlot;
			initArgs.secondButtonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Popup_Cancel);
			initArgs.secondButtonClickHandler = PurchaseCancelHeroSlot;
			initArgs.resourceType = BasePopup.ResourceType.GEM;
			PopupManager.instance.Enqueue<HeroSlotPurchasePopup>(initArgs, BasePopup.PopupType.NORMAL);
		}

		/// <summary>
		/// Queues the same popup with a different description and no max-count check, for when an
		/// action needs more hero slots than the player has.
		/// </summary>
		public void ShowNotEnoughHeroSlotPopup(int nextHeroCount, Action callBackFunction)
		{
			_callbackPurchaseHeroSlot = callBackFunction;

			int currHeroSlotCount = RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.heroData.heroSlotCount;

			var initArgs = new HeroSlotPurchasePopup.InitArguments();
			initArgs.titleText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.MyHeroWindow_PurchaseHeroSlotTitle);
			initArgs.descText1 = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.MyHeroWindow_PurchaseheroSlotDesc2);
			initArgs.descText2 = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.MyHeroWindow_PurchaseheroSlotExtendDesc), currHeroSlotCount, currHeroSlotCount+nextHeroCount);
			
			initArgs.firstButtonArg = nextHeroCount;
			initArgs.firstButtonText = string.Format("{0}", RenriVo.Base.ConfigDataTable.instance.purchaseHeroSlotGem * nextHeroCount);
			initArgs.firstButtonClickHandler = PurchaseHeroSlot;
			initArgs.secondButtonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Popup_Cancel);
			initArgs.secondButtonClickHandler = PurchaseCancelHeroSlot;
			initArgs.resourceType = BasePopup.ResourceType.GEM;
			PopupManager.instance.Enqueue<HeroSlotPurchasePopup>(initArgs, BasePopup.PopupType.NORMAL);
		}

		/// <summary>
		/// Closes the popup first, then unboxes the int that was set as firstButtonArg and sends
		/// the purchase request with it.
		/// </summary>
		private void PurchaseHeroSlot(System.Object arg)
		{
			PopupManager.instance.Dequeue();

			int count = (int)arg;
			NetworkManager.instance.RequestPurchaseHeroSlot(DidRequestPurchaseHeroSlot, count);
		}

		/// <summary>
		/// On any error, only a system message appears; the progress dialog and the callback are
		/// left alone. On success, limit_count becomes the new slot count, and the tracker gets the
		/// difference: going from 20 to 25 reports 5. UseGem then runs whether or not limit_count
		/// was present, followed by hiding the progress dialog and running the callback.
		/// </summary>
		public void DidRequestPurchaseHeroSlot(ServerErrorType errorType, Dictionary<string, object> dicData)
		{
			if( errorType != ServerErrorType.NONE )
			{
				string errorMessage = NetworkManager.instance.GetErrorMessage(errorType);
				this.SystemMessage(errorMessage);
				return;
			}
			
			if( dicData.ContainsKey("limit_count") )
			{
				int limitCount = DictionaryExtension.GetInt(dicData, "limit_count");
				int beforeCount = RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.heroData.heroSlotCount;
				
				FiveRocksManager.instance.TrackBuyHeroSlot( limitCount - beforeCount,
				                                           Main.instance.myPlayerDataManager.playerData.bgData.GetTownHallLevel(),
				                                           Main.instance.myPlayerDataManager.playerData.basicData.tempGem);
				
				RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.heroData.heroSlotCount = limitCount;
			}
			
			RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.basicData.UseGem();
			
			NguiController.instance.HideProgressDialog();
			
			if( _callbackPurchaseHeroSlot != null )
			{
				_callbackPurchaseHeroSlot();
			}
		}
		
		private void PurchaseCancelHeroSlot(System.Object arg)
		{
			PopupManager.instance.Dequeue();
		}

		/// <summary>
		/// This is the inventory version of ShowPurchaseHeroSlotPopup: it checks
		/// equipmentLimitMaxCount and prices with purchaseInvenSlotGem times the requested count.
		/// </summary>
		public void ShowPurchaseInventorySlotPopup(int nextInventoryCount, Action callBackFunction)
		{
			_callbackPurchaseInventorySlot = callBackFunction;
			
			int currInventorySlotCount = Main.instance.myPlayerDataManager.playerData.inventoryData.inventorySlotCount;
			
			if( currInventorySlotCount >= RenriVo.Base.ConfigDataTable.instance.equipmentLimitMaxCount )
			{
				NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.MyHeroWindow_PurchaseInventorySlotMaxWarning),5f);
				return;
			}

			InventorySlotPurchasePopup.InitArguments initArgs = new InventorySlotPurchasePopup.InitArguments();
			initArgs.titleText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Equipment_AddSlotTitle);
			initArgs.descText1 = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Equipment_AskAddSlot);
			initArgs.descText2 = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.MyHeroWindow_PurchaseheroSlotExtendDesc), currInventorySlotCount, currInventorySlotCount+nextInventoryCount);
			
			initArgs.firstButtonArg = nextInventoryCount;
			initArgs.firstButtonText = string.Format("{0}", RenriVo.Base.ConfigDataTable.instance.purchaseInvenSlotGem * nextInventoryCount);
			initArgs.firstButtonClickHandler = PurchaseInvenSlot;
			initArgs.secondButtonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Popup_Cancel);
			initArgs.secondButtonClickHandler = PurchaseCancelInvenSlot;
			initArgs.resourceType = BasePopup.ResourceType.GEM;
			PopupManager.instance.Enqueue<InventorySlotPurchasePopup>(initArgs, BasePopup.PopupType.NORMAL);
		}

		/// <summary>
		/// Same inventory popup with a different description and no max-count check.
		/// </summary>
		public void ShowNotEnoughInvenSlotPopup(int nextInventoryCount, Action callBackFunction)
		{
			_callbackPurchaseInventorySlot = callBackFunction;
			
			int currInventorySlotCount = RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.inventoryData.inventorySlotCount;

			InventorySlotPurchasePopup.InitArguments initArgs = new InventorySlotPurchasePopup.InitArguments();
			initArgs.titleText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Equipment_AddSlotTitle);
			initArgs.descText1 = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Equipment_AskAddSlot2);
			initArgs.descText2 = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.MyHeroWindow_PurchaseheroSlotExtendDesc), currInventorySlotCount, currInventorySlotCount+nextInventoryCount);
			
			initArgs.firstButtonArg = nextInventoryCount;
			initArgs.firstButtonText = string.Format("{0}", RenriVo.Base.ConfigDataTable.instance.purchaseInvenSlotGem * nextInventoryCount);
			initArgs.firstButtonClickHandler = PurchaseInvenSlot;
			initArgs.secondButtonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Popup_Cancel);
			initArgs.secondButtonClickHandler = PurchaseCancelInvenSlot;
			initArgs.resourceType = BasePopup.ResourceType.GEM;
			PopupManager.instance.Enqueue<InventorySlotPurchasePopup>(initArgs, BasePopup.PopupType.NORMAL);
		}
		
		/// <summary>
		/// Closes the popup, unboxes the int from firstButtonArg and sends the inventory slot
		/// request.
		/// </summary>
		private void PurchaseInvenSlot(System.Object arg)
		{
			PopupManager.instance.Dequeue();

			int count = (int)arg;
			NetworkManager.instance.RequestPurchaseInvenSlot(DidRequestPurchaseInvenSlot, count);
		}
		
		/// <summary>
		/// Works like DidRequestPurchaseHeroSlot but for inventory slots; its tracking call also
		/// receives the slot count from before the purchase.
		/// </summary>
		public void DidRequestPurchaseInvenSlot(ServerErrorType errorType, Dictionary<string, object> dicData)
		{
			if( errorType != ServerErrorType.NONE )
			{
				string errorMessage = NetworkManager.instance.GetErrorMessage(errorType);
				this.SystemMessage(errorMessage);
				return;
			}
			
			if( dicData.ContainsKey("limit_count") )
			{
				int limitCount = DictionaryExtension.GetInt(dicData, "limit_count");
				
				int beforeCount = RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.inventoryData.inventorySlotCount;
				
				FiveRocksManager.instance.TrackBuyInventorySlot(limitCount - beforeCount,
				                                                beforeCount,
				                                                Main.instance.myPlayerDataManager.playerData.bgData.GetTownHallLevel(),
				                                                Main.instance.myPlayerDataManager.playerData.basicData.tempGem);
				
				RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.inventoryData.inventorySlotCount = limitCount;
			}
			
			RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.basicData.UseGem();
			
			NguiController.instance.HideProgressDialog();
			
			if( _callbackPurchaseInventorySlot != null )
			{
				_callbackPurchaseInventorySlot();
			}
		}
		
		private void PurchaseCancelInvenSlot(System.Object arg)
		{
			PopupManager.instance.Dequeue();
		}
		#endregion Purchase Hero/Inventory Slot

		#region TrapAutoRefill
		/// <summary>
		/// Shows renewal texts with the remaining time when auto refill is on, and first-purchase
		/// texts when it is off. The confirm argument records whether auto refill was on when the
		/// popup opened.
		/// </summary>
		public void ShowTrapAutoRefillPopup(Action callBackFunction)
		{
			_callbackPurchaseTrapAutoRefill = callBackFunction;

			RenriVo.GUI.Popup.TrapAutoRefillPopup.InitArguments initArgs = new RenriVo.GUI.Popup.TrapAutoRefillPopup.InitArguments();
			initArgs.titleText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.AutoRefill_PopupTitle);
			if( RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.basicData.IsTrapAutoRefillOn() == true )
			{
				// The remaining time is the stored end time minus the current server time, passed
				// on in whatever unit trapAutoRefillEndTime uses.
				string remainTime = RenriVo.AssistantSystem.J.JWWW.instance.serverTimestamp.GetRemainingTimeToString( RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.basicData.trapAutoRefillEndTime - RenriVo.AssistantSystem.J.JWWW.instance.serverTimestamp.GetCurrentServerTimestamp(), false );

				initArgs.descText1 = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.AutoRefill_RenewalPopupDesc1);
				initArgs.descText2 = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.AutoRefill_RenewalPopupDesc2), remainTime);
				initArgs.descText3 = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.AutoRefill_RenewalPopupDesc3);
			}
			else
			{
				initArgs.descText1 = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.AutoRefill_PopupDesc1);
				initArgs.descText2 = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.AutoRefill_PopupDesc2);
				initArgs.descText3 = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.AutoRefill_PopupDesc3);
			}

			initArgs.firstButtonArg = RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.basicData.IsTrapAutoRefillOn();
			initArgs.firstButtonClickHandler = BuyTrapAutoRefill;
			initArgs.secondButtonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Popup_Cancel);
			initArgs.secondButtonClickHandler = CloseTrapAutoRefillPopup;
			initArgs.resourceType = BasePopup.ResourceType.GEM;
			PopupManager.instance.Enqueue<RenriVo.GUI.Popup.TrapAutoRefillPopup>(initArgs, BasePopup.PopupType.NORMAL);
		}

		public void ShowTrapAutoRefillBuySuccessPopup(Player.Bg.BgTrapAutoRefillProductTable purchasedProduct)
		{
			if( purchasedProduct != null )
			{
				RenriVo.GUI.Popup.TrapAutoRefillBuySuccessPopup.InitArguments initArgs = new RenriVo.GUI.Popup.TrapAutoRefillBuySuccessPopup.InitArguments();
				initArgs.titleText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.AutoRefill_ConfirmPopupTitle);
				initArgs.descText = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.AutoRefill_ConfirmPopupDesc1), purchasedProduct.term);
				initArgs.remainingTimeText = string.Format( LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.AutoRefill_ConfirmPopupDesc2), RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.basicData.GetTrapAutoRefillRemainTimeInString());
				initArgs.buttonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Popup_Confirm);
				PopupManager.instance.Enqueue<RenriVo.GUI.Popup.TrapAutoRefillBuySuccessPopup>(initArgs, BasePopup.PopupType.NORMAL);
			}
		}

		private string _trapAutoRefillProductID = string.Empty;
		/// <summary>
		/// Stores the product id so that the response handler can track it and look up the product
		/// for the success popup.
		/// </summary>
		private void BuyTrapAutoRefill(System.Object arg)
		{
			PopupManager.instance.Dequeue();
			_trapAutoRefillProductID = (string)arg;
			NetworkManager.instance.RequestBuyTrapAutoRefill( _trapAutoRefillProductID, ResponseBuyTrapAutoRefill);

		}

		/// <summary>
		/// On error, only a message is shown. When trap_refill_ts is present, the end time is
		/// stored, tracking runs, and every trap is recharged. Gems, the progress dialog, the
		/// callback and the success popup then follow in that order.
		/// </summary>
		private void ResponseBuyTrapAutoRefill(ServerErrorType errorType, Dictionary<string, object> dicData)
		{
			if( errorType != ServerErrorType.NONE )
			{
				string errorMessage = NetworkManager.instance.GetErrorMessage(errorType);
				this.SystemMessage(errorMessage,5f);
				return;
			}

			// Read before the end time is overwritten, so tracking gets the on/off state from
			// before this purchase.
			bool prevTrapAutoRefillOn = RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.basicData.IsTrapAutoRefillOn();
			if( dicData.ContainsKey("trap_refill_ts") )
			{
				RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.basicData.trapAutoRefillEndTime = DictionaryExtension.GetLong(dicData, "trap_refill_ts");
				
				FiveRocksManager.instance.TrackBuyTrapAutoRefill( _trapAutoRefillProductID,
				                                                 Main.instance.myPlayerDataManager.playerData.basicData.tempGem,
				                                                 Main.instance.myPlayerDataManager.playerData.basicData.trophy,
				                                                 prevTrapAutoRefillOn );
				
				FiveRocksManager.instance.TrackUseGem(FiveRocksManager.GEM_USE_TYPE.BUY_TRAP_AUTO_REFILL,
				                                      Main.instance.myPlayerDataManager.playerData.basicData.tempGem);
				RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.bgData.RechargeAll( true );
			}
			
			RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.basicData.UseGem();

			NguiController.instance.HideProgressDialog();

			if( _callbackPurchaseTrapAutoRefill != null )
			{
				_callbackPurchaseTrapAutoRefill();
			}

			ShowTrapAutoRefillBuySuccessPopup(Player.Bg.BgTable.instance.bgTrapAutoRefillProductTable[_trapAutoRefillProductID]);

			// Cleared only after the success popup has looked up the product, because that lookup
			// uses this id.
			_trapAutoRefillProductID = null;
		}

		private void CloseTrapAutoRefillPopup(System.Object arg)
		{
			PopupManager.instance.Dequeue();
		}
		#endregion TrapAutoRefill

		#region HeroButtons
		/// <summary>
		/// Returns without change when the sprite or table is null. The grade and epic flag come
		/// from the table, with epic false when there is no type info, and the grade overload does
		/// the rest.
		/// </summary>
		public void ChangeHeroButton(UISprite backgroundSprite, Player.Hero.HeroProductTable heroProductTable, bool makePixelperfect=true)
		{
			int typeGrade = 0;
			bool isEpicHero = false;
			string epicName = string.Empty;
			
			if( backgroundSprite == null || heroProductTable == null )
			{
				return;
			}
			
			if( heroProductTable != null )
			{
				typeGrade = heroProductTable.grade;
			}
			
			if( heroProductTable.heroTypeInfoTable != null )
			{
				isEpicHero = heroProductTable.heroTypeInfoTable.isEpicHero;
			}

			ChangeHeroButton( backgroundSprite, typeGrade, isEpicHero, makePixelperfect );
		}

		/// <summary>
		/// Grades 4 to 7 map to CommonButton_BigBase_HeroGrade{n}, plus "_Epic" for epic heroes;
		/// grade 6 epic gives CommonButton_BigBase_HeroGrade6_Epic. Any other grade uses the plain
		/// rimless sprite without the epic suffix. SetItemInfo passes false for makePixelperfect,
		/// so its backgrounds keep their set size.
		/// </summary>
		public void ChangeHeroButton(UISprite backgroundSprite, int grade, bool isEpicHero=false, bool makePixelperfect=true)
		{
			string epicName = string.Empty;
			
			if( isEpicHero )
			{
				epicName = "_Epic";
			}
			
			switch( grade )
			{
			case 7:
				backgroundSprite.spriteName = "CommonButton_BigBase_HeroGrade7" + epicName;
				break;
			case 6:
				backgroundSprite.spriteName = "CommonButton_BigBase_HeroGrade6" + epicName;
				break;
			case 5:
				backgroundSprite.spriteName = "CommonButton_BigBase_HeroGrade5" + epicName;
				break;
			case 4:
				backgroundSprite.spriteName = "CommonButton_BigBase_HeroGrade4" + epicName;
				break;
			default:
				backgroundSprite.spriteName = "CommonButton_BigBase_NoRim_normal";
				break;
			}

			// isValid is false when the atlas has no sprite with that name, and in that case the
			// resource ticket background is used.
			if( backgroundSprite.isValid == false )
			{
				backgroundSprite.spriteName = "TicketBaseBig_Resource";
			}
			
			if( makePixelperfect )
			{
				backgroundSprite.MakePixelPerfect();
			}
		}
		
		/// <summary>
		/// The pressed sprite puts "_Pressed" before the epic suffix, so grade 5 epic gives
		/// CommonButton_BigBase_HeroGrade5_Pressed_Epic. Unlike the overload above, its default
		/// case appends the epic suffix, there is no atlas fallback, and both sprites are always
		/// made pixel-perfect.
		/// </summary>
		public void ChangeHeroButton(UISprite backgroundSprite, UISprite pressedSprite, Player.Hero.HeroProductTable heroProductTable)
		{
			int typeGrade = 0;
			bool isEpicHero = false;
			string epicName = string.Empty;
			
			if( backgroundSprite == null || pressedSprite == null || heroProductTable == null )
			{
				return;
			}
			
			if( heroProductTable != null )
			{
				typeGrade = heroProductTable.grade;
			}
			
			if( heroProductTable.heroTypeInfoTable != null )
			{
				isEpicHero = heroProductTable.heroTypeInfoTable.isEpicHero;
			}
			
			if( isEpicHero )
			{
				epicName = "_Epic";
			}
			
			switch( typeGrade )
			{
			case 7:
				backgroundSprite.spriteName = "CommonButton_BigBase_HeroGrade7" + epicName;
				pressedSprite.spriteName = "CommonButton_BigBase_HeroGrade7_Pressed" + epicName;
				break;
			case 6:
				backgroundSprite.spriteName = "CommonButton_BigBase_HeroGrade6" + epicName;
				pressedSprite.spriteName = "CommonButton_BigBase_HeroGrade6_Pressed" + epicName;
				break;
			case 5:
				backgroundSprite.spriteName = "CommonButton_BigBase_HeroGrade5" + epicName;
				pressedSprite.spriteName = "CommonButton_BigBase_HeroGrade5_Pressed" + epicName;
				break;
			case 4:
				backgroundSprite.spriteName = "CommonButton_BigBase_HeroGrade4" + epicName;
				pressedSprite.spriteName = "CommonButton_BigBase_HeroGrade4_Pressed" + epicName;
				break;
			default:
				backgroundSprite.spriteName = "CommonButton_BigBase_NoRim_normal" + epicName;
				pressedSprite.spriteName = "CommonButton_BigBase_NoShadow_Pressed" + epicName;
				break;
			}
			
			backgroundSprite.MakePixelPerfect();
			pressedSprite.MakePixelPerfect();
		}

		/// <summary>
		/// A null table gives grade 0 and not epic, so the default rimless sprites are used. Only a
		/// null button stops the call.
		/// </summary>
		public void ChangeHeroImageButton(UIImageButton imageButton, Player.Hero.HeroProductTable heroProductTable)
		{
			int typeGrade = 0;
			bool isEpicHero = false;
			
			if( imageButton == null )
			{
				return;
			}
			
			if( heroProductTable != null )
			{
				typeGrade = heroProductTable.grade;
			}
			
			if( heroProductTable != null && heroProductTable.heroTypeInfoTable != null )
			{
				isEpicHero = heroProductTable.heroTypeInfoTable.isEpicHero;
			}
			
			ChangeHeroImageButton(imageButton, typeGrade, isEpicHero);
		}

		/// <summary>
		/// Normal, hover and disabled share one sprite, and only grades 4 to 7 get a distinct
		/// _Pressed sprite. The target is switched to the normal sprite and resized at once.
		/// </summary>
		public void ChangeHeroImageButton(UIImageButton imageButton, int grade, bool isEpicHero=false)
		{
			string epicName = string.Empty;
			
			if( isEpicHero )
			{
				epicName = "_Epic";
			}
			switch( grade )
			{
			case 7:
				imageButton.normalSprite = "CommonButton_BigBase_HeroGrade7" + epicName;
				imageButton.hoverSprite = "CommonButton_BigBase_HeroGrade7" + epicName;
				imageButton.pressedSprite = "CommonButton_BigBase_HeroGrade7_Pressed" + epicName;
				imageButton.disabledSprite = "CommonButton_BigBase_HeroGrade7" + epicName;
				break;
			case 6:
				imageButton.normalSprite = "CommonButton_BigBase_HeroGrade6" + epicName;
				imageButton.hoverSprite = "CommonButton_BigBase_HeroGrade6" + epicName;
				imageButton.pressedSprite = "CommonButton_BigBase_HeroGrade6_Pressed" + epicName;
				imageButton.disabledSprite = "CommonButton_BigBase_HeroGrade6" + epicName;
				break;
			case 5:
				imageButton.normalSprite = "CommonButton_BigBase_HeroGrade5" + epicName;
				imageButton.hoverSprite = "CommonButton_BigBase_HeroGrade5" + epicName;
				imageButton.pressedSprite = "CommonButton_BigBase_HeroGrade5_Pressed" + epicName;
				imageButton.disabledSprite = "CommonButton_BigBase_HeroGrade5" + epicName;
				break;
			case 4:
				imageButton.normalSprite = "CommonButton_BigBase_HeroGrade4" + epicName;
				imageButton.hoverSprite = "CommonButton_BigBase_HeroGrade4" + epicName;
				imageButton.pressedSprite = "CommonButton_BigBase_HeroGrade4_Pressed" + epicName;
				imageButton.disabledSprite = "CommonButton_BigBase_HeroGrade4" + epicName;
				break;
			default:
				imageButton.normalSprite = "CommonButton_BigBase_NoRim_normal" + epicName;
				imageButton.hoverSprite = "CommonButton_BigBase_NoRim_normal" + epicName;
				imageButton.pressedSprite = "CommonButton_BigBase_NoRim_normal" + epicName;
				imageButton.disabledSprite = "CommonButton_BigBase_NoRim_normal" + epicName;
				break;
			}
			imageButton.target.spriteName = imageButton.normalSprite;
			imageButton.target.MakePixelPerfect();
		}
		#endregion

		#region Guarrison Effect
		[GameObjectWeakRefAttribute]
		public string	garrisonEffectRes;
		
		private List<GameObject> _garrisonEffects = new List<GameObject>();

		/// <summary>
		/// The effect has no parent, so its localPosition is set to hpPos plus one unit on y. Every
		/// effect created is tracked until RemoveGarrisonEffect runs.
		/// </summary>
		public GameObject CreateGarrisonEffect(BgObject bgObject)
		{
			if(bgObject == null)
			{
				return null;
			}

			GameObject go = Instantiate(ResourceManager.instance.LoadResource<GameObject>(garrisonEffectRes), Vector3.zero, Quaternion.identity) as GameObject;
			go.transform.localPosition = bgObject.compBgObject.hpPos + new Vector3( 0, 1, 0 );
			_garrisonEffects.Add(go);
			return go;
		}
		
		/// <summary>
		/// Destroys every tracked effect that still exists and empties the list. Unity's null check
		/// skips effects that were already destroyed elsewhere.
		/// </summary>
		public void RemoveGarrisonEffect()
		{
			for( int i = 0 ; i <_garrisonEffects.Count;i++ )
			{
				if( _garrisonEffects[i] != null )
				{
					Destroy(_garrisonEffects[i]);
					_garrisonEffects[i] = null;
				}
			}

			_garrisonEffects.Clear();
		}
		#endregion
		
		#region ItemAcquire
		/// <summary>
		/// Fills an item slot's texture, background and label from an inbox item by type. Counts
		/// use the "#,0" format, so 1234567 shows as 1,234,567. Types with no case, NONE, and
		/// failed lookups leave desc empty, and the empty string still overwrites the label. Hero
		/// cases size their background without pixel-perfect and initialize the grade component
		/// when one is given.
		/// </summary>
		public void SetItemInfo(UITexture itemTexture, UISprite itemBackgroundSprite, UILabel itemLabel, Player.Inbox.ProductItemInfo item, RenriVo.GUI.Components.HeroGradeComponent heroGraedeComponent=null)
		{
			string desc = string.Empty;
			switch(item.inboxItemType)
			{
			case Player.Inbox.InboxItemType.GOLD:
				{
					itemTexture.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("Icon/Result/GoldNoTrim");
					itemBackgroundSprite.spriteName = "TicketBaseBig_Resource";
					desc = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.HudResource_Gold), item.itemCount.ToString( "#,0" ));
					break;
				}
			case Player.Inbox.InboxItemType.NECTAR:
				{
					itemTexture.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("Icon/Result/NectarNoTrim");
					itemBackgroundSprite.spriteName = "TicketBaseBig_Resource";
					desc = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.HudResource_Nectar), item.itemCount.ToString( "#,0" ));
					break;
				}
			case Player.Inbox.InboxItemType.AETHER:
				{
					itemTexture.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("Icon/Result/AetherNoTrim");
					itemBackgroundSprite.spriteName = "TicketBaseBig_Resource";
					desc = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.HudResource_Aether), item.itemCount.ToString( "#,0" ));
					break;
				} 
			case Player.Inbox.InboxItemType.EXP_STONE:
				{
					Player.Hero.HeroExpStoneTable table = Player.Hero.HeroTable.instance.GetHeroExpStoneTable( item.tid );
					if( table != null )
					{
						itemTexture.mainTexture = table.thumbnail;
					}
					itemBackgroundSprite.spriteName = "TicketBaseBig_Resource";

					string expStoneString = null;
					// The tid is converted to an integer, and ids 1 to 6 pick the matching grade
					// string.
					switch(System.Convert.ToInt32(item.tid))
					{
						case 1:
							expStoneString = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.HudResource_ExpStoneGrade1);
							break;
						case 2:
							expStoneString = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.HudResource_ExpStoneGrade2);
							break;
						case 3:
							expStoneString = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.HudResource_ExpStoneGrade3);
							break;
						case 4:
							expStoneString = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.HudResource_ExpStoneGrade4);
							break;
						case 5:
							expStoneString = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.HudResource_ExpStoneGrade5);
							break;
						case 6:
							expStoneString = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.HudResource_ExpStoneGrade6);
							break;
					}
					desc = string.Format(expStoneString, item.itemCount.ToString( "#,0" ));
					break;
				}
			case Player.Inbox.InboxItemType.GEM:
				{
					itemTexture.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("Icon/Result/GemNoTrim");
					itemBackgroundSprite.spriteName = "TicketBaseBig_Resource";
					desc = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.HudResource_Gem), item.itemCount.ToString( "#,0" ));
					break;
				}
			case Player.Inbox.InboxItemType.EQUIPMENT:
				{
					if( Player.Hero.HeroTable.instance.heroEquipmentProductTables.ContainsKey(item.tid) )
					{
						SetEquipmentThumbnail( itemTexture, itemBackgroundSprite, item.tid);
						Player.Hero.HeroEquipmentProductTable equipmentProduct = Player.Hero.HeroTable.instance.GetHeroEquipmentProductTable(item.tid);
						if(equipmentProduct != null)
						{
							desc = equipmentProduct.inboxName;
						}
					}
					break;
				}
			case Player.Inbox.InboxItemType.WEAPON_VOUCHER:
				{
					if( Player.Hero.HeroTable.instance.heroEquipmentVoucherTables.ContainsKey(item.tid) )
					{
						SetEquipmentVoucherThumbnail( itemTexture, itemBackgroundSprite, item.tid);
						
						Player.Hero.HeroEquipmentVoucherTable equipmentVoucher = Player.Hero.HeroTable.instance.GetHeroEquipmentVoucherTable(item.tid);
						if(equipmentVoucher != null)
						{
							desc = equipmentVoucher.inboxName;
						}
					}
					break;
				}
			case Player.Inbox.InboxItemType.ARMOR_VOUCHER:
				{
					if( Player.Hero.HeroTable.instance.heroEquipmentVoucherTables.ContainsKey(item.tid) )
					{
						SetEquipmentVoucherThumbnail( itemTexture, itemBackgroundSprite, item.tid);
						
						Player.Hero.HeroEquipmentVoucherTable equipmentVoucher = Player.Hero.HeroTable.instance.GetHeroEquipmentVoucherTable(item.tid);
						if(equipmentVoucher != null)
						{
							desc = equipmentVoucher.inboxName;
						}
					}
					break;
				}
			case Player.Inbox.InboxItemType.HERO_VOUCHER:
				{
					Player.Hero.HeroSummonVoucherTable summonVoucher = Player.Hero.HeroTable.instance.GetHeroSummonVoucherTable(item.tid);
					
					if( summonVoucher == null )
					{
						break;
					}
					
					itemTexture.mainTexture = summonVoucher.thumbnail;
					itemBackgroundSprite.spriteName = "TicketBaseBig_Resource";
					desc = summonVoucher.inboxName;
					break;
				}
			case Player.Inbox.InboxItemType.TERM_HERO_VOUCHER:
				{
					Player.Hero.HeroSummonVoucherTable summonVoucher = Player.Hero.HeroTable.instance.GetHeroSummonVoucherTable(item.tid);
					
					if( summonVoucher == null )
					{
						break;
					}
					
					itemTexture.mainTexture = summonVoucher.thumbnail;
					itemBackgroundSprite.spriteName = "TicketBaseBig_Resource";

					string remainTime = string.Empty;
					// A positive period is multiplied by 1000 and shown in the single-unit form.
					// Otherwise the config value is multiplied by 60000L: 30 gives 1,800,000. The
					// L suffix makes the product a long, so large config values do not overflow
					// int.
					if( item.period > 0 )
					{
						remainTime = JWWW.instance.serverTimestamp.GetRemainingTimeToOneString(item.period * 1000, true);
					}
					else
					{
						remainTime =JWWW.instance.serverTimestamp.GetRemainingTimeToString(ConfigDataTable.instance.altarTermHeroTime * 60000L, false);	
					}

					desc = string.Format(summonVoucher.inboxName, remainTime);
					break;
				}
			case Player.Inbox.InboxItemType.BOOSTING:
				{
					Player.Boosting.Tables.BoostingCouponTable couponTable = Player.Boosting.Tables.BoostingTable.instance.GetBoostingTable(item.tid);

					itemTexture.mainTexture = Player.Boosting.Tables.BoostingTable.instance.GetThumbnail(couponTable.type);
					itemBackgroundSprite.spriteName = "TicketBaseBig_Resource";
					desc = couponTable.inboxName;
					break;
				}
			case Player.Inbox.InboxItemType.HERO_GIFT:
				{
					Player.Hero.HeroProductTable heroTable = Player.Hero.HeroTable.instance.GetHeroProductTableFromId( item.tid );
					
					if(heroTable == null)
					{
						break;
					}
					
					if(heroTable.heroResourceTable != null)
					{
						if( heroTable.heroResourceTable.heroFaceTexture != null )
						{
							itemTexture.mainTexture = heroTable.heroResourceTable.heroFaceTexture;
							
							// A transcend name N at level 30 gives "N(Lv.30)", which is inserted
							// with the grade into the voucher string.
							string heroName = string.Format("{0}(Lv.{1})", heroTable.GetTranscendName(item.transcend), heroTable.level);
							desc = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SpecialHero_Voucher), heroTable.grade, heroName);
							ChangeHeroButton(itemBackgroundSprite, heroTable, false);
							
							if( heroGraedeComponent != null )
							{
								heroGraedeComponent.Init(heroTable, true);
							}
						}
					}
					break;
				}
			case Player.Inbox.InboxItemType.SPMISSION_TICKET:
				{
					itemTexture.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("Icon/Result/HudBgMenuIcon_Key");
					itemBackgroundSprite.spriteName = "TicketBaseBig_Resource";
					desc = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Hellgate_Key);
					break;
				}
			case Player.Inbox.InboxItemType.TERM_HERO:
				{
					Player.Hero.HeroTypeInfoTable typeTable = null;
					typeTable = Player.Hero.HeroTable.instance.GetHeroTypeInfoTable( item.tid );
					
					if(typeTable == null)
					{
						break;
					}

					// Looks up the product by the type info's hero type, with its grade passed as
					// the level. The description is set only when a face texture exists.
					Player.Hero.HeroProductTable heroTable = Player.Hero.HeroTable.instance.GetHeroProductTableFromTypeAndLevel( typeTable.heroType, typeTable.grade );

					if(heroTable == null)
					{
						break;
					}
					
					if(heroTable.heroResourceTable != null)
					{
						if( heroTable.heroResourceTable.heroFaceTexture != null )
						{
							itemTexture.mainTexture = heroTable.heroResourceTable.heroFaceTexture;
							ChangeHeroButton(itemBackgroundSprite, heroTable, false);

							desc = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.TimeLimitHero_InboxDesc), heroTable.grade, heroTable.GetTranscendName(item.transcend), JWWW.instance.serverTimestamp.GetRemainingTimeToOneString(item.period * 1000, false));

							if( heroGraedeComponent != null )
							{
								heroGraedeComponent.Init(heroTable, true);
							}
						}
					}
					break;
				}
			case Player.Inbox.InboxItemType.TERM_GROWTH_HERO:
				{
					Player.Hero.HeroTypeInfoTable typeTable = null;
					typeTable = Player.Hero.HeroTable.instance.GetHeroTypeInfoTable( item.tid );
					
					if(typeTable == null)
					{
						break;
					}
					
					Player.Hero.HeroProductTable heroTable = Player.Hero.HeroTable.instance.GetHeroProductTableFromTypeAndLevel( typeTable.heroType, typeTable.grade );
					
					if(heroTable == null)
					{
						break;
					}
					
					if(heroTable.heroResourceTable != null)
					{
						if( heroTable.heroResourceTable.heroFaceTexture != null )
						{
							itemTexture.mainTexture = heroTable.heroResourceTable.heroFaceTexture;
							ChangeHeroButton(itemBackgroundSprite, heroTable, false);
							
							if( heroGraedeComponent != null )
							{
								heroGraedeComponent.Init(heroTable, true);
							}
						}
					}
					
					// Unlike TERM_HERO, the description is built outside the texture check, so it
					// is set even without a face texture; it also includes item.needLevel.
					desc = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.TermGrowthHero_InboxDesc), heroTable.grade, heroTable.GetTranscendName(item.transcend), JWWW.instance.serverTimestamp.GetRemainingTimeToOneString(item.period * 1000, false), item.needLevel);
					break;
				}
			case Player.Inbox.InboxItemType.TRAP_REFILL:
				{
					itemTexture.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("Icon/Result/Ticket_TrapRefill");
					itemBackgroundSprite.spriteName = "TicketBaseBig_Resource";

					// Indexes the product table directly by tid, then puts the product's term into
					// its inbox name.
					Player.Bg.BgTrapAutoRefillProductTable trapAutoRefillProduct = Player.Bg.BgTable.instance.bgTrapAutoRefillProductTable[item.tid];
					if( trapAutoRefillProduct != null )
					{
						desc = string.Format(trapAutoRefillProduct.inboxName, trapAutoRefillProduct.term);
					}
					break;
				}
			case Player.Inbox.InboxItemType.CHANGE_NICK:
				{
					if( RenriVo.Base.ShopTable.instance.changeNicknameTables.ContainsKey(item.tid) )
					{
						RenriVo.Base.ChangeNicknameTable changeNicknameTbl = RenriVo.Base.ShopTable.instance.changeNicknameTables[item.tid];
						itemTexture.mainTexture = changeNicknameTbl.thumbnail;
						itemBackgroundSprite.spriteName = "TicketBaseBig_Resource";
						desc = changeNicknameTbl.name;
					}
					break;
				}
			case Player.Inbox.InboxItemType.NONE:
				break;
			case Player.Inbox.InboxItemType.EMBLEM:
				{
					Player.Hero.EmblemTable emblemTable = Player.Hero.HeroTable.instance.GetEmblemTable(item.tid);
					if( emblemTable != null )
					{
						itemTexture.mainTexture = emblemTable.thumbnailTexture;
					}
					
					itemBackgroundSprite.spriteName = "TicketBaseBig_Resource";
					if( emblemTable != null )
					{
						desc = string.Format(emblemTable.inboxName, item.itemCount.ToString( "#,0" ));
					}
					break;
				}

			case Player.Inbox.InboxItemType.WING:
				{
					if( Player.Hero.HeroTable.instance.heroEquipmentProductTables.ContainsKey(item.tid) )
					{
						SetEquipmentThumbnail( itemTexture, itemBackgroundSprite, item.tid);
						Player.Hero.HeroEquipmentProductTable equipmentProduct = Player.Hero.HeroTable.instance.GetHeroEquipmentProductTable(item.tid);

						desc = string.Format(equipmentProduct.inboxName, item.itemCount.ToString( "#,0" ));
					}
					break;
				}
			case Player.Inbox.InboxItemType.WING_VOUCHER:
				{
					SetEquipmentVoucherThumbnail( itemTexture, itemBackgroundSprite, item.tid);
					
					Player.Hero.HeroEquipmentVoucherTable equipmentVoucher = Player.Hero.HeroTable.instance.GetHeroEquipmentVoucherTable(item.tid);
					
					desc = string.Format(equipmentVoucher.inboxName, item.itemCount.ToString( "#,0" ));
					break;
				}
			}
			
			if( itemLabel != null )
			{
				itemLabel.text = desc;
			}
		}
		
		/// <summary>
		/// Unknown ids leave the texture and the sprite unchanged. BAD, GOOD and BEST each get
		/// their own ticket background, and any other grade uses the resource background.
		/// </summary>
		private void SetEquipmentThumbnail(UITexture itemTexture, UISprite itemBackgroundSprite, string id)
		{
			if( !Player.Hero.HeroTable.instance.heroEquipmentProductTables.ContainsKey(id) )
			{
				return;
			}
			
			Player.Hero.HeroEquipmentProductTable equipmentProduct = Player.Hero.HeroTable.instance.heroEquipmentProductTables[id];
			
			itemTexture.mainTexture = equipmentProduct.thumbnail;
			switch( equipmentProduct.grade )
			{
			case HeroEquipmentData.EquipmentGrade.BAD:
				itemBackgroundSprite.spriteName = "TicketBaseBig_Bad";
				break;
			case HeroEquipmentData.EquipmentGrade.GOOD:
				itemBackgroundSprite.spriteName = "TicketBaseBig_Good";
				break;
			case HeroEquipmentData.EquipmentGrade.BEST:
				itemBackgroundSprite.spriteName = "TicketBaseBig_Best";
				break;
			default:
				itemBackgroundSprite.spriteName = "TicketBaseBig_Resource";
				break;
			}
		}
		
		/// <summary>
		/// Applies the same grade-to-background mapping, using the voucher's equipmentGrade field.
		/// </summary>
		private void SetEquipmentVoucherThumbnail(UITexture itemTexture, UISprite itemBackgroundSprite, string id)
		{
			if( !Player.Hero.HeroTable.instance.heroEquipmentVoucherTables.ContainsKey(id) )
			{
				return;
			}
			
			Player.Hero.HeroEquipmentVoucherTable equipmentVoucher = Player.Hero.HeroTable.instance.heroEquipmentVoucherTables[id];
			
			itemTexture.mainTexture = equipmentVoucher.thumbnail;
			switch( equipmentVoucher.equipmentGrade )
			{
			case HeroEquipmentData.EquipmentGrade.BAD:
				itemBackgroundSprite.spriteName = "TicketBaseBig_Bad";
				break;
			case HeroEquipmentData.EquipmentGrade.GOOD:
				itemBackgroundSprite.spriteName = "TicketBaseBig_Good";
				break;
			case HeroEquipmentData.EquipmentGrade.BEST:
				itemBackgroundSprite.spriteName = "TicketBaseBig_Best";
				break;
			default:
				itemBackgroundSprite.spriteName = "TicketBaseBig_Resource";
				break;
			}
		}
		#endregion
	}
}
