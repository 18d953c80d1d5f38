/*
 * Builds, caches and toggles the NGUI layer of the game as a singleton MonoBehaviour, turning
 * resource paths into instantiated prefabs parented under this object or its "Hud" child. Awake
 * must run first, because it publishes the instance and finds "Hud", which every lazy HUD getter
 * and the loading-screen lookup search. LoadResources then fills the system-message pool and the
 * try-action button map, and must run only once. Several fields carry state between methods: the
 * loading type and object are shared by the three loading coroutines, the touch-button disable
 * flag is shared by the get-or-create methods and the fade, and the string-keyed progress-bar
 * dictionary is shared by the create, remove and show calls. The hero-slot purchase flow goes from
 * a popup to a network request and then to the stored callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Player;
using Player.Troop;
using Player.Bg;
using Player.Hero;
using LocalizationSystem;
using FiveRocksSDK;

/// <summary>
/// Reached through the static instance field. Most members instantiate a prefab on first use and
/// then reuse it, either from a cache field or from a child found by name.
/// </summary>
public class NguiController : MonoBehaviour
{
	/// <summary>
	/// Seconds in a day: 24 × 3600 = 86400.
	/// </summary>
	public const int DAY = 86400;
	/// <summary>
	/// Seconds in an hour: 60 × 60.
	/// </summary>
	public const int HOUR = 3600;
	/// <summary>
	/// Seconds in a minute.
	/// </summary>
	public const int MINUTE = 60;
	
	/// <summary>
	/// ActivateHud maps each value except None to exactly one HUD object; None turns off every HUD
	/// that has already been created.
	/// </summary>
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
	}
	
	// Singelton.
	public static NguiController	instance;
	
	// Refs.
	public GameObject windowCollider;
	/// <summary>
	/// Used by TransformWorldToNGUI to turn viewport coordinates from the map camera into UI world
	/// positions.
	/// </summary>
	public UICamera uiCamera;
	
	// Refs > Prefabs
	[GameObjectWeakRefAttribute] public string	tryActionButtonCancelRes;
	/// <summary>
	/// Resource paths for the try-action buttons. LoadResources loads and instantiates each of them
	/// once under tryActionButtonParent.
	/// </summary>
	[GameObjectWeakRefAttribute] public string	tryActionButtonOkRes;
	[GameObjectWeakRefAttribute] public string	tryActionButtonRotateRes;
	[GameObjectWeakRefAttribute] public string	tryActionButtonRemoveRes;
	/// <summary>
	/// Parent for the four try-action buttons; each one is placed at local zero with unit scale.
	/// </summary>
	public Transform							tryActionButtonParent;
	[GameObjectWeakRefAttribute] public string	tooltipRes;
	[GameObjectWeakRefAttribute] public string	guideRes;
	[GameObjectWeakRefAttribute] public string	menuHudRes;
	[GameObjectWeakRefAttribute] public string	logsRes;
	
	// Members.
	private							BuildingMenuUi _bgMenuUi;
	/// <summary>
	/// Stays null until CreateGuideUi runs. screenshotMode and SetGuideHintUIPanelAlpha skip the
	/// guide while it is null.
	/// </summary>
	private							Transform	_guideInfoUIParent;
	/// <summary>
	/// Stays null until CreateHintUi runs, and is checked the same way as the guide parent.
	/// </summary>
	private							Transform	_hintInfoUIParent;
	/// <summary>
	/// Cached on first use by showScreenshotWatermark, found by a path under the "Screenshot"
	/// child.
	/// </summary>
	private							GameObject	_screenshotWatermark;
	/// <summary>
	/// Cached on first use by showScreenshotFocus.
	/// </summary>
	private							GameObject	_screenshotShutterImage;
	/// <summary>
	/// Set only by ScreenshotShutterTriggerShot; ScreenshotShutterTriggerDefault does nothing while
	/// it is null.
	/// </summary>
	private							GameObject	_screenshotShutterAnimator;
	/// <summary>
	/// Panel of the guide UI, whose alpha SetGuideHintUIPanelAlpha fades.
	/// </summary>
	private							UIPanel		guideUIPanel;
	private							UIPanel		hintUIPanel;
	/// <summary>
	/// While true, HideProgressDialog returns early unless it is called with force set to true.
	/// </summary>
	public							bool		skipHideProgressDialog = false;
	
	/// <summary>
	/// Filled by LoadResources with one entry for each of CANCEL, BUILD, ROTATE and REMOVE.
	/// </summary>
	private Dictionary<BaseTryActionOnBgButton.TryActionType, Transform> _tryActionButtons = new Dictionary<BaseTryActionOnBgButton.TryActionType, Transform>();
	
	// Form inspector.
	public Dictionary<BaseTryActionOnBgButton.TryActionType, Transform> tryActionButtons {
		get {
			return this._tryActionButtons;
		}
		
		private set {
			this._tryActionButtons = value;
		}
	}
	/// <summary>
	/// Looks up the "Menu Hud" child on first read and caches its BuildingMenuUi. That child has to
	/// exist already, either in the scene or created by LoadResources; otherwise FindChild yields
	/// null and GetComponent throws.
	/// </summary>
	public BuildingMenuUi bgMenuUi {
		get {
			if (this._bgMenuUi == null) {
				this._bgMenuUi = this.transform.FindChild("Menu Hud").GetComponent<BuildingMenuUi>();
			}
			
			return this._bgMenuUi;
		}
		
		private set {
			this._bgMenuUi = value;
		}
	}
	
	
	#region [serialize in inspector]
	public Transform tutorialHudParent;
	/// <summary>
	/// When true, SetLoadingProgress and ActivateLoadingHud exit at once without touching the
	/// loading state.
	/// </summary>
	public bool ignoreLoading = false;
	
	// Refs > Merged HUD
	[GameObjectWeakRefAttribute] public string	buildHudRes;
	/// <summary>
	/// HUD resource paths. Each is loaded only when its matching property is first read and no
	/// child with that HUD's name already exists under _hud.
	/// </summary>
	[GameObjectWeakRefAttribute] public string	editHudRes;
	[GameObjectWeakRefAttribute] public string	attackHudRes;
	[GameObjectWeakRefAttribute] public string	trainingHudRes;
	[GameObjectWeakRefAttribute] public string	replayHudRes;
	[GameObjectWeakRefAttribute] public string	replayGuildAttackHudRes;
	[GameObjectWeakRefAttribute] public string	defenseHudRes;
	[GameObjectWeakRefAttribute] public string	specialDefenseHudRes;
	[GameObjectWeakRefAttribute] public string	visitHudRes;
	[GameObjectWeakRefAttribute] public string 	guildTownHudRes;
	[GameObjectWeakRefAttribute] public string 	guildAttackHudRes;
	[GameObjectWeakRefAttribute] public string 	guildWarHudRes;
	
	[GameObjectWeakRefAttribute] public string 	screenshotRes;
	
	/// <summary>
	/// HUD caches stay null until their property is read. The Activate methods test these fields
	/// rather than the properties, so hiding a HUD never instantiates it.
	/// </summary>
	private							GameObject	_buildHud;
	private							GameObject	_editHud;
	private							GameObject	_attackHud;
	private							GameObject	_trainingHud;
	private							GameObject	_guildAttackHud;
	private							GameObject	_guildWarHud;
	private							GameObject	_defenseHud;
	private							GameObject	_specialDefenseHud;
	private							GameObject	_visitHud;
	private							GameObject	_replayHud;
	private							GameObject	_replayGuildAttackHud;
	private							GameObject	_guildTownHud;
	
	// Refs > Singles.
	public							GameObject	progressDialog;
	/// <summary>
	/// Instantiated systemMessagePoolCount times by LoadResources to fill the message pool.
	/// </summary>
	[GameObjectWeakRefAttribute] public string	systemMessageRes;
	public							Transform	systemMessageParent;
	[GameObjectWeakRefAttribute] public string	hintRes;
	
	// Members.
	private							Transform	_hud;
	/// <summary>
	/// The loading screen currently chosen by ChangeLoadingGo. It is set to null only when a
	/// low-spec device destroys it.
	/// </summary>
	private							GameObject	_loadingGo;
	
	// Information UI
	public Transform informationUiParent;
	/// <summary>
	/// Parent for every progress bar created through CreateUIProgressBar(string).
	/// </summary>
	public Transform progressbarUIParent;
	/// <summary>
	/// Parent for hero, skill, guild and gold/nectar number widgets.
	/// </summary>
	public Transform guildHeroInfoUIParent;
	
	//- resources
	[GameObjectWeakRefAttribute] public string touchActionButtonRes;
	[GameObjectWeakRefAttribute] public string informationIconRes;
	
	// members
	private bool _disableTouchActionButton = false;
	/// <summary>
	/// Ensures only one ChangeTouchActionButtonsPanelColor coroutine runs at a time. The running
	/// coroutine picks up later changes to the disable flag itself.
	/// </summary>
	private bool _disableFuncIsRunning = false;
	
	[GameObjectWeakRefAttribute] public string uiHeroSkillInfoRes;
	[GameObjectWeakRefAttribute] public string uiHeroInfoRes;
	[GameObjectWeakRefAttribute] public string uiGuildInfoRes;
	
	[GameObjectWeakRefAttribute] public string guildWarEffectRes;
	
	[GameObjectWeakRefAttribute] public string uiGoldNectarRes;
	
	[GameObjectWeakRefAttribute] public string uiProgressbarRes;
	#endregion
	
	#region [logs]
	/// <summary>
	/// The log widgets are assigned only when displayLogs is set in LoadResources, so SetEtcText
	/// and DisplayMemory rely on that setting.
	/// </summary>
	private Transform _memoryTrans;
	private UILabel _systemMemory;
	private UILabel _usedHeapMemory;
	private UILabel _etc;
	public UILabel fps { get; private set; }
	#endregion
	
	/// <summary>
	/// Backing field of hideBuildHudAll.
	/// </summary>
	private bool _hideBuildHud = false;
	
	/// <summary>
	/// Must run before any HUD getter or loadingGo, because they all search and parent under _hud.
	/// </summary>
	void Awake()
	{
		instance = this;
		
		this._hud = this.transform.Find("Hud");
	}
	
	/// <summary>
	/// Clears the static instance and cached widget references so nothing keeps pointing at the
	/// destroyed controller.
	/// </summary>
	void OnDestroy()
	{
		this._systemMemory = null;
		this._usedHeapMemory = null;
		this.fps = null;
		this._bgMenuUi = null;
		instance = null;
	}
	
	/// <summary>
	/// Creates the "Screenshot" child that the watermark, focus and shutter lookups reach by path.
	/// Unlike the guide and hint methods, it does not check whether one already exists.
	/// </summary>
	public void CreateScreenshotUi() {
		GameObject screenshot = Instantiate(ResourceManager.instance.LoadResource<GameObject>(this.screenshotRes)) as GameObject;
		screenshot.name = "Screenshot";
		screenshot.transform.parent = this.transform;
		screenshot.transform.localPosition = Vector3.zero;
		screenshot.transform.localScale = Vector3.one;
	}
	
	/// <summary>
	/// Does nothing once the guide exists, so repeated calls are harmless. The guide sits 23 units
	/// right of this object's origin.
	/// </summary>
	public void CreateGuideUi()
	{
		if (this._guideInfoUIParent == null) {
			GameObject go = ResourceManager.instance.LoadResource<GameObject>(this.guideRes);
			this._guideInfoUIParent = (Instantiate(go) as GameObject).transform;
			this._guideInfoUIParent.name = "Guide";
			this._guideInfoUIParent.parent = this.transform;
			this._guideInfoUIParent.localPosition = new Vector3(23, 0, 0);
			this._guideInfoUIParent.localScale = Vector3.one;
			this.guideUIPanel = this._guideInfoUIParent.GetComponent<UIPanel>();
		}
	}
	
	/// <summary>
	/// Mirrors CreateGuideUi for the hint UI, with the same 23-unit offset.
	/// </summary>
	public void CreateHintUi()
	{
		if (this._hintInfoUIParent == null) {
			GameObject go = ResourceManager.instance.LoadResource<GameObject>(this.hintRes);
			this._hintInfoUIParent = (Instantiate(go) as GameObject).transform;
			this._hintInfoUIParent.name = "Hint";
			this._hintInfoUIParent.parent = this.transform;
			this._hintInfoUIParent.localPosition = new Vector3(23, 0, 0);
			this._hintInfoUIParent.localScale = Vector3.one;
			this.hintUIPanel = this._hintInfoUIParent.GetComponent<UIPanel>();
		}
	}
	
	/// <summary>
	/// Leaves alone any panel that has not been created, and writes alpha only when it differs from
	/// the current value.
	/// </summary>
	public void SetGuideHintUIPanelAlpha(float alpha)
	{
		if (this.guideUIPanel != null && this.guideUIPanel.alpha != alpha) {
			this.guideUIPanel.alpha = alpha;
		}
		if (this.hintUIPanel != null && this.hintUIPanel.alpha != alpha) {
			this.hintUIPanel.alpha = alpha;
		}
	}
	
	/// <summary>
	/// Call this once. "Menu Hud" and "Tooltip" are reused when they are already present, but the
	/// pool and the buttons are always created anew, and a second call would throw
	/// ArgumentException on the four dictionary Adds.
	/// </summary>
	public void LoadResources()
	{
		// Menu Hud.
		Transform menuHudTrans = transform.Find("Menu Hud");
		if (menuHudTrans == null) {
			menuHudTrans = (Instantiate(ResourceManager.instance.LoadResource<GameObject>(this.menuHudRes)) as GameObject).transform;
			menuHudTrans.name = "Menu Hud";
			menuHudTrans.parent = this.transform;
			menuHudTrans.localPosition = Vector3.zero;
			menuHudTrans.localScale = Vector3.one;
		}
		
		// SystemMessage.
		for (int i = 0; i < this.systemMessagePoolCount; i++) {
			Transform trans = (Instantiate(ResourceManager.instance.LoadResource<GameObject>(this.systemMessageRes)) as GameObject).transform;
			trans.name = "SystemMessage" + (i + 1).ToString();
			trans.parent = this.systemMessageParent;
			trans.localPosition = Vector3.zero;
			trans.localScale = Vector3.one;
			
			// Passing true includes inactive children, so the component is found even if the
			// prefab has it disabled.
			this._systemMessagePool.Add(trans.GetComponentsInChildren<SystemMessage>(true)[0]);
		}
		
		// Tooltip.
		Transform tooltipTrans = transform.Find("Tooltip");
		if (tooltipTrans == null) {
			tooltipTrans = (Instantiate(ResourceManager.instance.LoadResource<GameObject>(this.tooltipRes)) as GameObject).transform;
			tooltipTrans.name = "Tooltip";
			tooltipTrans.parent = this.transform;
			tooltipTrans.localPosition = Vector3.zero;
			tooltipTrans.localScale = Vector3.one;
		}
		
		// TryProductButtons.
		Transform trynCancelTrans = (Instantiate(ResourceManager.instance.LoadResource<GameObject>(this.tryActionButtonCancelRes)) as GameObject).transform;
		trynCancelTrans.name = "TryProductButtonCancel";
		trynCancelTrans.parent = this.tryActionButtonParent;
		trynCancelTrans.localPosition = Vector3.zero;
		trynCancelTrans.localScale = Vector3.one;
		
		Transform trynOkTrans = (Instantiate(ResourceManager.instance.LoadResource<GameObject>(this.tryActionButtonOkRes)) as GameObject).transform;
		trynOkTrans.name = "TryProductButtonOk";
		trynOkTrans.parent = this.tryActionButtonParent;
		trynOkTrans.localPosition = Vector3.zero;
		trynOkTrans.localScale = Vector3.one;
		
		Transform trynRotateTrans = (Instantiate(ResourceManager.instance.LoadResource<GameObject>(this.tryActionButtonRotateRes)) as GameObject).transform;
		trynRotateTrans.name = "TryActionOnBgButtonRotate";
		trynRotateTrans.parent = this.tryActionButtonParent;
		trynRotateTrans.localPosition = Vector3.zero;
		trynRotateTrans.localScale = Vector3.one;
		
		Transform trynRemoveTrans = (Instantiate(ResourceManager.instance.LoadResource<GameObject>(this.tryActionButtonRemoveRes)) as GameObject).transform;
		trynRemoveTrans.name = "TryActionOnBgButtonRemove";
		trynRemoveTrans.parent = this.tryActionButtonParent;
		trynRemoveTrans.localPosition = Vector3.zero;
		trynRemoveTrans.localScale = Vector3.one;
		
		this.tryActionButtons.Add(BaseTryActionOnBgButton.TryActionType.CANCEL, trynCancelTrans);
		// The OK button is registered under the BUILD action type.
		this.tryActionButtons.Add(BaseTryActionOnBgButton.TryActionType.BUILD, trynOkTrans);
		this.tryActionButtons.Add(BaseTryActionOnBgButton.TryActionType.ROTATE, trynRotateTrans);
		this.tryActionButtons.Add(BaseTryActionOnBgButton.TryActionType.REMOVE, trynRemoveTrans);
		
		// 메모리.
		if (JWWW.instance.myIni.displayLogs) {
			this._memoryTrans = (Instantiate(ResourceManager.instance.LoadResource<GameObject>(this.logsRes)) as GameObject).transform;
			this._memoryTrans.parent = this._hud;
			this._memoryTrans.localPosition = new Vector3(-JGUI.instance.width / 2f, 0, -1500);
			this._memoryTrans.localScale = Vector3.one;
			this._systemMemory = this._memoryTrans.Find("System Memory").GetComponent<UILabel>();
			this._usedHeapMemory = this._memoryTrans.Find("Used Heap Memory").GetComponent<UILabel>();
			this._etc = this._memoryTrans.Find("Etc").GetComponent<UILabel>();
			this.fps = this._memoryTrans.Find("FPS").GetComponent<UILabel>();
			StartCoroutine(this.DisplayMemory());
		}
	}
	
	/// <summary>
	/// Reuses a "BuildHud" child already under _hud when one exists; otherwise it instantiates the
	/// prefab at local z -3 with unit scale. Every HUD getter below follows this same pattern with
	/// its own child name.
	/// </summary>
	public GameObject buildHud
	{
		get {
			if (this._buildHud == null) {
				var trans = this._hud.Find("BuildHud");
				if (trans != null) {
					this._buildHud = trans.gameObject;
					return this._buildHud;
				}
				this._buildHud = Instantiate(ResourceManager.instance.LoadResource<GameObject>(this.buildHudRes)) as GameObject;
				this._buildHud.name = "BuildHud";
				this._buildHud.transform.parent = this._hud;
				this._buildHud.transform.localPosition = new Vector3(0f, 0f, -3);
				this._buildHud.transform.localScale = Vector3.one;
			}
			
			return this._buildHud;
		}
	}
	
	
	// Edit Hud.
	public GameObject editHud {
		get {
			if (this._editHud == null) {
				Transform trans = this._hud.Find("EditHud");
				if (trans != null) {
					this._editHud = trans.gameObject;
					return this._editHud;
				}
				this._editHud = Instantiate(ResourceManager.instance.LoadResource<GameObject>(this.editHudRes)) as GameObject;
				this._editHud.name = "EditHud";
				this._editHud.transform.parent = this._hud;
				this._editHud.transform.localPosition = new Vector3(0f, 0f, -3);
				this._editHud.transform.localScale = Vector3.one;
			}
			
			return this._editHud;
		}
	}
	
	// Attack Hud.
	public GameObject attackHud {
		get {
			if (this._attackHud == null) {
				Transform trans = this._hud.Find("AttackHud");
				if (trans != null) {
					this._attackHud = trans.gameObject;
					return this._attackHud;
				}
				this._attackHud = Instantiate(ResourceManager.instance.LoadResource<GameObject>(this.attackHudRes)) as GameObject;
				this._attackHud.name = "AttackHud";
				this._attackHud.transform.parent = this._hud;
				this._attackHud.transform.localPosition = new Vector3(0f, 0f, -3);
				this._attackHud.transform.localScale = Vector3.one;
			}
			
			return this._attackHud;
		}
	}
	
	// Training Hud.
	public GameObject trainingHud {
		get {
			if (this._trainingHud == null) {
				Transform trans = this._hud.Find("TrainingHud");
				if (trans != null) {
					this._trainingHud = trans.gameObject;
					return this._trainingHud;
				}
				this._trainingHud = Instantiate(ResourceManager.instance.LoadResource<GameObject>(this.trainingHudRes)) as GameObject;
				this._trainingHud.name = "TrainingHud";
				this._trainingHud.transform.parent = this._hud;
				this._trainingHud.transform.localPosition = new Vector3(0f, 0f, -3);
				this._trainingHud.transform.localScale = Vector3.one;
			}
			
			return this._trainingHud;
		}
	}
	
	// Guild Attack Hud.
	public GameObject guildAttackHud {
		get {
			if (this._guildAttackHud == null) {
				Transform trans = this._hud.Find("GuildAttackHud");
				if (trans != null) {
					this._guildAttackHud = trans.gameObject;
					return this._guildAttackHud;
				}
				this._guildAttackHud = Instantiate(ResourceManager.instance.LoadResource<GameObject>(this.guildAttackHudRes)) as GameObject;
				this._guildAttackHud.name = "GuildAttackHud";
				this._guildAttackHud.transform.parent = this._hud;
				this._guildAttackHud.transform.localPosition = new Vector3(0f, 0f, -3);
				this._guildAttackHud.transform.localScale = Vector3.one;
			}
			
			return this._guildAttackHud;
		}
	}
	
	// Guild War Hud
	public GameObject guildWarHud {
		get {
			if (this._guildWarHud == null) {
				Transform trans = this._hud.Find("GuildWarHud");
				if (trans != null) {
					this._guildWarHud = trans.gameObject;
					return this._guildWarHud;
				}
				this._guildWarHud = Instantiate(ResourceManager.instance.LoadResource<GameObject>(this.guildWarHudRes)) as GameObject;
				this._guildWarHud.name = "GuildWarHud";
				this._guildWarHud.transform.parent = this._hud;
				this._guildWarHud.transform.localPosition = new Vector3(0f, 0f, -3);
				this._guildWarHud.transform.localScale = Vector3.one;
			}
			
			return this._guildWarHud;
		}
	}
	
	// Defense Hud.
	public GameObject defenseHud {
		get {
			if (this._defenseHud == null) {
				// The lookup name contains a space ("Defense Hud"), so a scene child must use that
				// exact name to be reused.
				Transform trans = this._hud.Find("Defense Hud");
				if (trans != null) {
					this._defenseHud = trans.gameObject;
					return this._defenseHud;
				}
				this._defenseHud = Instantiate(ResourceManager.instance.LoadResource<GameObject>(this.defenseHudRes)) as GameObject;
				this._defenseHud.name = "Defense Hud";
				this._defenseHud.transform.parent = this._hud;
				this._defenseHud.transform.localPosition = new Vector3(0f, 0f, -3);
				this._defenseHud.transform.localScale = Vector3.one;
			}
			
			return this._defenseHud;
		}
	}
	
	// Special Defense Hud.
	public GameObject specialDefenseHud {
		get {
			if (this._specialDefenseHud == null) {
				Transform trans = this._hud.Find("Special Defense Hud");
				if (trans != null) {
					this._specialDefenseHud = trans.gameObject;
					return this._specialDefenseHud;
				}
				this._specialDefenseHud = Instantiate(ResourceManager.instance.LoadResource<GameObject>(this.specialDefenseHudRes)) as GameObject;
				this._specialDefenseHud.name = "Special Defense Hud";
				this._specialDefenseHud.transform.parent = this._hud;
				this._specialDefenseHud.transform.localPosition = new Vector3(0f, 0f, -3);
				this._specialDefenseHud.transform.localScale = Vector3.one;
			}
			
			return this._specialDefenseHud;
		}
	}
	
	// Visit Hud.
	public GameObject visitHud {
		get {
			if (this._visitHud == null) {
				Transform trans = this._hud.Find("Visit Hud");
				if (trans != null) {
					this._visitHud = trans.gameObject;
					return this._visitHud;
				}
				this._visitHud = Instantiate(ResourceManager.instance.LoadResource<GameObject>(this.visitHudRes)) as GameObject;
				this._visitHud.name = "Visit Hud";
				this._visitHud.transform.parent = this._hud;
				this._visitHud.transform.localPosition = new Vector3(0f, 0f, -3);
				this._visitHud.transform.localScale = Vector3.one;
			}
			
			return this._visitHud;
		}
	}
	
	// Replay Hud.
	public GameObject replayHud {
		get {
			if (this._replayHud == null) {
				Transform trans = this._hud.Find("Replay Hud");
				if (trans != null) {
					this._replayHud = trans.gameObject;
					return this._replayHud;
				}
				this._replayHud = Instantiate(ResourceManager.instance.LoadResource<GameObject>(this.replayHudRes)) as GameObject;
				this._replayHud.name = "Replay Hud";
				this._replayHud.transform.parent = this._hud;
				this._replayHud.transform.localPosition = new Vector3(0f, 0f, -3);
				this._replayHud.transform.localScale = Vector3.one;
			}
			
			return this._replayHud;
		}
	}
	
	// Replay GuildAttack Hud.
	public GameObject replayGuildAttackHud {
		get {
			if (this._replayGuildAttackHud == null) {
				Transform trans = this._hud.Find("Replay GuildAttack Hud");
				if (trans != null) {
					this._replayGuildAttackHud = trans.gameObject;
					return this._replayGuildAttackHud;
				}
				this._replayGuildAttackHud = Instantiate(ResourceManager.instance.LoadResource<GameObject>(this.replayGuildAttackHudRes)) as GameObject;
				this._replayGuildAttackHud.name = "Replay GuildAttack Hud";
				this._replayGuildAttackHud.transform.parent = this._hud;
				this._replayGuildAttackHud.transform.localPosition = new Vector3(0f, 0f, -3);
				this._replayGuildAttackHud.transform.localScale = Vector3.one;
			}
			
			return this._replayGuildAttackHud;
		}
	}
	
	// Guild Town Hud.
	public GameObject guildTownHud {
		get {
			if (this._guildTownHud == null) {
				Transform trans = this._hud.Find("Guild Town Hud");
				if (trans != null) {
					this._guildTownHud = trans.gameObject;
					return this._guildTownHud;
				}
				this._guildTownHud = Instantiate(ResourceManager.instance.LoadResource<GameObject>(this.guildTownHudRes)) as GameObject;
				this._guildTownHud.name = "Guild Town Hud";
				this._guildTownHud.transform.parent = this._hud;
				this._guildTownHud.transform.localPosition = new Vector3(0f, 0f, -3);
				this._guildTownHud.transform.localScale = Vector3.one;
			}
			
			return this._guildTownHud;
		}
	}
	
	/// <summary>
	/// Passes true for at most one HUD and false for all the others, so only the requested HUD
	/// stays visible. The requested HUD is instantiated on demand, and GuildWarAttack selects
	/// guildAttackHud.
	/// </summary>
	public void ActivateHud(HudType hudType)
	{
		this.ActivateBuildHud(hudType == HudType.Build);
		this.ActivateEditHud(hudType == HudType.Edit);
		this.ActivateAttackHud(hudType == HudType.Attack);
		this.ActivateTrainingHud(hudType == HudType.Training);
		this.ActivateGuildAttackHud(hudType == HudType.GuildWarAttack);
		this.ActivateDefenseHud(hudType == HudType.Defense);
		this.ActivateVisitHud(hudType == HudType.Visit);
		this.ActivateReplayHud(hudType == HudType.Replay);
		this.ActivateSpecialDefenseHud(hudType == HudType.SpecialDefense);
		this.ActivateGuildTownHud(hudType == HudType.GuildTown);
		this.ActivateGuildWarHud(hudType == HudType.GuildWar);
		this.ActivateReplayGuildAttackHud(hudType == HudType.ReplayGuildAttack);
	}
	
	// Build Hud.
	private void ActivateBuildHud(bool doActive = true)
	{
		// Hiding a HUD that was never created would otherwise instantiate it through the property.
		if (doActive == false && this._buildHud == null) {
			return;
		}
		this.buildHud.SetActive(doActive);
	}
	
	// Edit Hud.
	private void ActivateEditHud(bool doActive = true)
	{
		if (doActive == false && this._editHud == null) {
			return;
		}
		this.editHud.SetActive(doActive);
	}
	
	// Attack Hud.
	private void ActivateAttackHud(bool doActive = true)
	{
		if (doActive == false && this._attackHud == null) {
			return;
		}
		this.attackHud.SetActive(doActive);
	}
	
	// Training Hud.
	private void ActivateTrainingHud(bool doActive = true)
	{
		if (doActive == false && this._trainingHud == null) {
			return;
		}
		this.trainingHud.SetActive(doActive);
	}
	
	// Guild Attack Hdu.
	private void ActivateGuildAttackHud(bool doActive = true)
	{
		if (doActive == false && this._guildAttackHud == null) {
			return;
		}
		
		this.guildAttackHud.SetActive(doActive);
	}
	
	// Guild War Hdu.
	private void ActivateGuildWarHud(bool doActive = true)
	{
		if (doActive == false && this._guildWarHud == null) {
			return;
		}
		
		this.guildWarHud.SetActive(doActive);
	}
	
	// Defense Hud.
	private void ActivateDefenseHud(bool doActive = true)
	{
		if (doActive == false && this._defenseHud == null) {
			return;
		}
		this.defenseHud.SetActive(doActive);
	}
	
	// Special Defense Hud.
	private void ActivateSpecialDefenseHud(bool doActive = true)
	{
		if (doActive == false && this._specialDefenseHud == null) {
			return;
		}
		this.specialDefenseHud.SetActive(doActive);
	}
	
	// Visit Hud.
	private void ActivateVisitHud(bool doActive = true)
	{
		if (doActive == false && this._visitHud == null) {
			return;
		}
		this.visitHud.SetActive(doActive);
	}
	
	// Replay Hud.
	private void ActivateReplayHud(bool doActive = true)
	{
		if (doActive == false && this._replayHud == null) {
			return;
		}
		
		this.replayHud.SetActive(doActive);
	}
	
	// Replay GuildAttack Hud.
	private void ActivateReplayGuildAttackHud(bool doActive = true)
	{
		if (doActive == false && this._replayGuildAttackHud == null) {
			return;
		}
		
		this.replayGuildAttackHud.SetActive(doActive);
	}
	
	// Guild Town Hud.
	private void ActivateGuildTownHud(bool doActive = true)
	{
		if (doActive == false && this._guildTownHud == null) {
			return;
		}
		
		this.guildTownHud.SetActive(doActive);
	}
	
	//
	// SystemMessage.
	//
	public int systemMessagePoolCount = 4;
	/// <summary>
	/// Idle messages waiting to be reused.
	/// </summary>
	private List<SystemMessage> _systemMessagePool = new List<SystemMessage>();
	/// <summary>
	/// Visible messages, oldest first.
	/// </summary>
	private List<SystemMessage> _activedSystemMessages = new List<SystemMessage>();
	
	/// <summary>
	/// Takes an idle message if there is one. When every message is showing, the oldest is hidden,
	/// returned to the pool, then taken back out and appended as the newest. Needs a filled pool,
	/// or the [0] index throws when both lists are empty.
	/// </summary>
	public void SystemMessage(string message, float duration = 5f)
	{
		SystemMessage systemMessage = null;
		if (this._systemMessagePool.Count > 0) {
			systemMessage = this._systemMessagePool[0];
			this._systemMessagePool.Remove(systemMessage);
			this._activedSystemMessages.Add(systemMessage);
		} else {
			systemMessage = this._activedSystemMessages[0];
			this.DeactiveSystemMessage(systemMessage);
			this._systemMessagePool.Remove(systemMessage);
			this._activedSystemMessages.Add(systemMessage);
		}
		systemMessage.Init(message, duration, new Color());
		
		// Passes the newest message slot 0 and older ones higher numbers. With three active
		// messages, the oldest gets 2, the middle one 1 and the newest 0.
		for (int i = 0; i < this._activedSystemMessages.Count; i++) {
			this._activedSystemMessages[i].Arrange(this._activedSystemMessages.Count - i - 1);
		}
	}
	
	/// <summary>
	/// Hides the message and moves it from the active list back into the pool, ready for reuse by
	/// SystemMessage.
	/// </summary>
	public void DeactiveSystemMessage(SystemMessage popup)
	{
		popup.go.SetActive(false);
		this._activedSystemMessages.Remove(popup);
		this._systemMessagePool.Add(popup);
	}
	
	/// <summary>
	/// Activates the dialog container first if it is inactive, then asks its ProgressDialog child
	/// to show itself.
	/// </summary>
	public void ShowProgressDialog()
	{
		if (this.progressDialog != null) {
			if (this.progressDialog.activeSelf == false) {
				this.progressDialog.SetActive(true);
			}
			this.progressDialog.GetComponentInChildren<ProgressDialog>().ShowProgressDialog();
		}
	}
	
	/// <summary>
	/// Hides only through the ProgressDialog component and leaves the container active. Pass force
	/// to bypass skipHideProgressDialog.
	/// </summary>
	public void HideProgressDialog(bool force = false)
	{
		// 진행창 숨김을 건너 뛰라는 요청이 있다.
		if (force == false && this.skipHideProgressDialog) {
			return;
		}
		
		if (this.progressDialog != null) {
			ProgressDialog progressDialog = this.progressDialog.GetComponentInChildren<ProgressDialog>();
			if (progressDialog != null) {
				progressDialog.HideProgressDialog();
			}
		}
	}
	
	/// <summary>
	/// Returns an existing child with this name under _hud. Otherwise it loads
	/// "GUIPrefabs/Loadings/" plus the name and places it at local z -1000, compared with -3 for
	/// the HUDs.
	/// </summary>
	public GameObject loadingGo(string name)
	{
		GameObject go = null;
		Transform trans = this._hud.Find(name);
		if (trans != null) {
			go = trans.gameObject;
			return go;
		}
		go = Instantiate(ResourceManager.instance.LoadResource<GameObject>("GUIPrefabs/Loadings/" + name)) as GameObject;
		go.name = name;
		go.transform.parent = this._hud;
		go.transform.localPosition = new Vector3(0f, 0f, -1000);
		go.transform.localScale = Vector3.one;
		
		return go;
	}
	
	/// <summary>
	/// Returns null when no loading screen has been chosen yet or it was destroyed.
	/// </summary>
	public LoadingUI GetCurrentLoadingUI()
	{
		if (this._loadingGo != null) {
			return this._loadingGo.GetComponentInChildren<LoadingUI>();
		}
		return null;
	}
	
	/// <summary>
	/// Coroutine that animates the bar toward progressValue, adding 400 × deltaTime each frame and
	/// truncating to int. From 20 toward 60 at deltaTime 0.016, the steps are 26, 32 and so on,
	/// ending capped at 60. It does nothing without a current loading object.
	/// </summary>
	public IEnumerator SetLoadingProgress(float progressValue = 0, string text = "")
	{
		// 로딩을 사용하지 않기로 설정되어 있다면, 진행하지 않는다.
		if (ignoreLoading) {
			yield break;
		}

		// 오브젝트가 없는 것인지 확인한다.
		if (_loadingGo == null){
			yield break;
		}
		
		// A hidden loading screen is reactivated and reinitialised at 0 before animating.
		if (this._loadingGo.gameObject.activeSelf == false) {
			this._loadingGo.SetActive(true);
			this._loadingGo.GetComponentInChildren<LoadingUI>().Init(this._loadingType, text, 0, true);
		}
		
		LoadingUI loadingUI = this._loadingGo.GetComponentInChildren<LoadingUI>();
		float prevTargetValue = loadingUI.targetValue;
		// A lower target skips the animation. The loop then runs once, Min returns progressValue,
		// and the bar is set directly.
		if (progressValue < loadingUI.targetValue) {
			// 되는 방향으로 진행할 경우 즉시 터지게 한다.
			prevTargetValue = progressValue;
		}
		do {
			prevTargetValue = Mathf.Min((int)(prevTargetValue + (400f * Time.deltaTime)), progressValue);
			loadingUI.SetProgress(this._loadingType, text, prevTargetValue);
			yield return null;
		} while (prevTargetValue < progressValue);
	}
	
	/// <summary>
	/// NONE means no loading screen is active; it is also the state after DeactivateLoadingHud.
	/// </summary>
	public enum LoadingType
	{
		FIRST,
		BUILD,
		ATTACK,
		NONE,
	}
	
	/// <summary>
	/// Shared with ChangeLoadingGo, which reads it to choose the prefab, so it must be set first.
	/// </summary>
	private LoadingType _loadingType = LoadingType.NONE;
	/// <summary>
	/// Requesting the type already showing is a no-op. A different active type is fully deactivated
	/// first, then the new object is chosen, activated and initialised with empty text.
	/// </summary>
	public IEnumerator ActivateLoadingHud(LoadingType loadingType, int percentage = 0, bool showProgressbar = true)
	{
		// 로딩을 사용하지 않기로 설정되어 있다면, 진행하지 않는다.
		if (ignoreLoading) {
			yield break;
		}

		if (this._loadingType == loadingType) {
			yield break;
		}
		if (this._loadingType != LoadingType.NONE) {
			yield return StartCoroutine(this.DeactivateLoadingHud());
		}
		
		this._loadingType = loadingType;
		string text = string.Empty;
		int loadingNumber = 0;
		
		switch (loadingType) {
		case LoadingType.BUILD:
			// 튜토리얼 진행중일 때 여부를 판단한다.
			if (Main.instance.myPlayerDataManager.isTutorialComplete) {
				// Range with int bounds excludes 8, giving 0 to 7. Before the tutorial is complete
				// the number stays 0, which always selects LoadingCombineInfo.
				loadingNumber = UnityEngine.Random.Range(0, 8);
			}
			break;
		}
		
		this.ChangeLoadingGo(loadingNumber);
		this._loadingGo.SetActive(true);
		LoadingUI loadingUi = this._loadingGo.GetComponentInChildren<LoadingUI>();
		loadingUi.Init(this._loadingType, text, percentage, showProgressbar);
		yield return null;
	}
	
	/// <summary>
	/// On low-spec devices the screen is destroyed, so the next activation loads the prefab again.
	/// Otherwise it is only hidden and loadingGo finds it again by name. The type always resets to
	/// NONE.
	/// </summary>
	public IEnumerator DeactivateLoadingHud()
	{
		if (this._loadingGo != null) {
			if (JWWW.instance.myIni.lowSpec) {
				// Destroy.
				Destroy(this._loadingGo);
				this._loadingGo = null;
			} else {
				// Active false.
				if (this._loadingGo.activeSelf) {
					this._loadingGo.SetActive(false);
				}
			}
		}
		this._loadingType = LoadingType.NONE;
		yield return null;
	}
	
	/// <summary>
	/// Selects the loading object from _loadingType. Both 0 and 1 map to LoadingCombineInfo, so
	/// with a random 0 to 7 it has a 2 in 8 chance. NONE falls through to LoadingBuild, and a BUILD
	/// number outside 0 to 7 leaves _loadingGo unchanged.
	/// </summary>
	public void ChangeLoadingGo(int loadingNumber)
	{
		switch (this._loadingType) {
		case LoadingType.FIRST:
			this._loadingGo = this.loadingGo("LoadingFirst");
			break;
		case LoadingType.BUILD:
			switch (loadingNumber) {
			case 0:
			case 1:
				this._loadingGo = this.loadingGo("LoadingCombineInfo");
				break;
			case 2:
				this._loadingGo = this.loadingGo("LoadingEnhanceInfo");
				break;
			case 3:
				this._loadingGo = this.loadingGo("LoadingEquipmentInfo");
				break;
			case 4:
				this._loadingGo = this.loadingGo("LoadingMultiselectInfo");
				break;
			case 5:
				this._loadingGo = this.loadingGo("LoadingCollectionbookInfo");
				break;
			case 6:
				this._loadingGo = this.loadingGo("LoadingTrojanhorseInfo");
				break;
			case 7:
				this._loadingGo = this.loadingGo("LoadingNectarInfo");
				break;
			}
			break;
		case LoadingType.ATTACK:
			this._loadingGo = this.loadingGo("LoadingAttack");
			break;
		default:
			this._loadingGo = this.loadingGo("LoadingBuild");
			break;
		}
	}
	
	#region [informationUi]
	/// <summary>
	/// Scales inversely with map zoom: an orthographic size of 5 gives 2, and 20 gives 0.5.
	/// </summary>
	public float GetInformationUiScale() {
		return 10f / Main.instance.quarterMapSubController.quarterMapCamera.orthographicSize;
	}
	
	/// <summary>
	/// Projects a world point through the map camera's viewport into UI-camera world space. The
	/// transform is written only when it moved more than 0.0001 in x or y, and local z is forced to
	/// 0. Scale is 0.8 × the information scale, so size 10 gives 0.8.
	/// </summary>
	public void TransformWorldToNGUI(Transform nguiTransform, Vector3 worldPos) {
		Camera camera = Main.instance.quarterMapSubController.quarterMapCamera;
		if (camera == null) {
			return;
		}
		Vector3 pos = this.uiCamera.cachedCamera.ViewportToWorldPoint(camera.WorldToViewportPoint(worldPos));
		Vector3 curPos = nguiTransform.position;
		if (Mathf.Abs(curPos.x - pos.x) > 0.0001f || Mathf.Abs(curPos.y - pos.y) > 0.0001f) {
			nguiTransform.position = pos;
			nguiTransform.localPosition = new Vector3(nguiTransform.localPosition.x, nguiTransform.localPosition.y, 0f);
		}

		float scale = GetInformationUiScale() * 0.8f;
		if (nguiTransform.localScale.x != scale) {
			nguiTransform.localScale = new Vector3(scale, scale, 1f);
		}
	}
	
	/// <summary>
	/// Keyed by caller-chosen ids. The two dictionaries are separate, so one id can own both a
	/// button and an icon.
	/// </summary>
	private Dictionary<string, TouchActionButton> _touchActionButtons = new Dictionary<string, TouchActionButton>();
	private Dictionary<string, InformationIcon> _informationIcons = new Dictionary<string, InformationIcon>();
	
	/// <summary>
	/// Get-or-create by id. A new button is parented under informationUiParent and, if buttons are
	/// currently disabled, the disable is reapplied so its collider is off too.
	/// </summary>
	public TouchActionButton GetTouchActionButton(string id) {
		TouchActionButton go;
		if (this._touchActionButtons.TryGetValue(id, out go)) {
			return go;
		}
		
		GameObject obj = Instantiate(ResourceManager.instance.LoadResource<GameObject>(this.touchActionButtonRes)) as GameObject;
		go = obj.GetComponent<TouchActionButton>();
		go.transform.parent = this.informationUiParent;
		
		this._touchActionButtons.Add(id, go);
		
		if (this._disableTouchActionButton) {
			this.DisableTouchActionButton(true, false);
		}
		
		return go;
	}
	
	/// <summary>
	/// Same get-or-create as GetTouchActionButton, for icons. The disable call it makes affects
	/// only the touch buttons' colliders and the shared panel fade.
	/// </summary>
	public InformationIcon GetInfomationIcon(string id) {
		InformationIcon go;
		if (this._informationIcons.TryGetValue(id, out go)) {
			return go;
		}
		
		GameObject obj = Instantiate(ResourceManager.instance.LoadResource<GameObject>(this.informationIconRes)) as GameObject;
		go = obj.GetComponent<InformationIcon>();
		go.transform.parent = this.informationUiParent;
		
		this._informationIcons.Add(id, go);
		
		if (this._disableTouchActionButton) {
			this.DisableTouchActionButton(true, false);
		}
		
		return go;
	}
	
	/// <summary>
	/// By default this only deactivates the widgets and keeps them in the dictionaries for reuse.
	/// With isDestroy set, each one is destroyed and its entry removed. Entries whose objects Unity
	/// already destroyed compare as null and are left in place.
	/// </summary>
	public void DestroyInformationUi(string id, bool isDestroy = false) {
		if (this._touchActionButtons.ContainsKey(id)) {
			TouchActionButton tab = this._touchActionButtons[id];
			if (tab != null) {
				if (isDestroy == false) {
					tab.Activate(false);
				} else {
					Destroy(tab.gameObject);
					this._touchActionButtons.Remove(id);
				}
			}
		}
		
		if (this._informationIcons.ContainsKey(id)) {
			InformationIcon ii = this._informationIcons[id];
			if (ii != null) {
				if (isDestroy == false) {
					ii.Activate(false);
				} else {
					Destroy(ii.gameObject);
					this._informationIcons.Remove(id);
				}
			}
		}
	}
	
	public void DisableTouchActionButton(bool disable, bool instantly = false) {
		// While the build controller is in TRY_PRODUCT, re-enable requests are ignored but disable
		// requests still apply.
		if (Main.instance.buildController.state == BaseController.StateType.TRY_PRODUCT) {
			if (disable == false) {
				return;
			}
		}
		// Toggles every touch button's collider so disabled buttons stop receiving touches.
		foreach (TouchActionButton tab in this._touchActionButtons.Values) {
			Collider co = tab.GetComponent<Collider>();
			if (co != null) {
				co.enabled = !disable;
			}
		}
		
		this._disableTouchActionButton = disable;
		// instantly snaps the shared panel alpha to 0 or 1. Otherwise a fade starts, or an already
		// running fade retargets itself from the flag.
		if (instantly) {
			UIPanel infoUIPanel = this.informationUiParent.GetComponent<UIPanel>();
			if (this._disableTouchActionButton) {
				infoUIPanel.alpha = 0f;
			} else {
				infoUIPanel.alpha = 1f;
			}
		} else if (_disableFuncIsRunning == false) {
			this._disableFuncIsRunning = true;
			StartCoroutine(this.ChangeTouchActionButtonsPanelColor());
		}
	}
	
	/// <summary>
	/// Fades the information panel at 5 × deltaTime per second, so a full fade takes 0.2 s. The
	/// first fade starts from the opposite extreme rather than the current alpha. If the flag flips
	/// midway, the fade restarts from the current alpha. The loop exits once Lerp, clamped at t ≥
	/// 1, reaches the target.
	/// </summary>
	private IEnumerator ChangeTouchActionButtonsPanelColor() {
		UIPanel touchActionButtonsPanel = this.informationUiParent.GetComponent<UIPanel>();
		float alpha = this._disableTouchActionButton ? 1f : 0f;
		float t = 0f;
		
		bool prevdoDisable = this._disableTouchActionButton;
		float targetAlpha = this._disableTouchActionButton ? 0f : 1f;
		while (true) {
			if (prevdoDisable != this._disableTouchActionButton) {
				prevdoDisable = this._disableTouchActionButton;
				alpha = touchActionButtonsPanel.alpha;
				targetAlpha = this._disableTouchActionButton ? 0f : 1f;
				t = 0f;
			}
			
			t += Time.deltaTime * 5;
			touchActionButtonsPanel.alpha = Mathf.Lerp(alpha, targetAlpha, t);
			
			if (touchActionButtonsPanel.alpha == targetAlpha) {
				break;
			}
			yield return null;
		}
		
		this._disableFuncIsRunning = false;
	}
	#endregion
	
	#region [guildHeroInfoUi]
	/// <summary>
	/// Spawns the widget at (-1000, -1000), then reparents and initialises it. The result is not
	/// tracked here, so the caller owns it.
	/// </summary>
	public UIHeroSkillInfo CreateUIHeroSkillInfo(HeroObject heroObject)
	{
		GameObject go = Instantiate(ResourceManager.instance.LoadResource<GameObject>(this.uiHeroSkillInfoRes), new Vector3(-1000f, -1000f, 0f), Quaternion.identity) as GameObject;
		go.transform.parent = this.guildHeroInfoUIParent;
		
		UIHeroSkillInfo info = go.GetComponentInChildren<UIHeroSkillInfo>();
		info.Init(heroObject);
		
		return info;
	}
	
	public UIHeroInfo CreateUIHeroInfo(HeroObject heroObject)
	{
		GameObject go = Instantiate(ResourceManager.instance.LoadResource<GameObject>(this.uiHeroInfoRes), new Vector3(-1000f, -1000f, 0f), Quaternion.identity) as GameObject;
		go.transform.parent = this.guildHeroInfoUIParent;
		
		UIHeroInfo info = go.GetComponentInChildren<UIHeroInfo>();
		info.Init(heroObject);
		
		return info;
	}
	
	/// <summary>
	/// Returns null for a null building; otherwise creates the widget the same way as the hero
	/// info.
	/// </summary>
	public UIGuildInfo CreateUIGuildInfo(BgObject bgObject)
	{
		if (bgObject == null) {
			return null;
		}
		
		GameObject go = Instantiate(ResourceManager.instance.LoadResource<GameObject>(this.uiGuildInfoRes), new Vector3(-1000f, -1000f, 0f), Quaternion.identity) as GameObject;
		go.transform.parent = this.guildHeroInfoUIParent;
		
		UIGuildInfo info = go.GetComponentInChildren<UIGuildInfo>();
		info.Init(bgObject);
		
		return info;
	}
	
	/// <summary>
	/// Does not touch widgets made by CreateUIGuildInfo. It asks the cached guild hall's component
	/// to remove its mark, when both exist.
	/// </summary>
	public void RemoveUIGuildInfo()
	{
		PlayerData playerData = Main.instance.myPlayerDataManager.playerData;
		if (playerData.bgData.cachedGuildHall != null && playerData.bgData.cachedGuildHall.compBgGuildHall != null) {
			playerData.bgData.cachedGuildHall.compBgGuildHall.RemoveGuildHallMark();
		}
	}
	
	/// <summary>
	/// Parents the effect to the building's own transform at local (3, 4.5, -1), so it follows the
	/// building.
	/// </summary>
	public GameObject CreateGuildWarEffect(BgObject bgObject)
	{
		if (bgObject == null) {
			return null;
		}
		
		GameObject go = Instantiate(ResourceManager.instance.LoadResource<GameObject>(this.guildWarEffectRes), Vector3.zero, Quaternion.identity) as GameObject;
		go.transform.parent = bgObject.compBgObject.transform;
		go.transform.localPosition = new Vector3(3f, 4.5f, -1f);
		
		return go;
	}
	
	public void RemoveGuildWarEffect()
	{
		PlayerData playerData = Main.instance.myPlayerDataManager.playerData;
		if (playerData.bgData.cachedGuildHall != null && playerData.bgData.cachedGuildHall.compBgGuildHall != null) {
			playerData.bgData.cachedGuildHall.compBgGuildHall.RemoveGuildWarMark();
		}
	}
	#endregion
	
	/// <summary>
	/// Creates an untracked number widget under guildHeroInfoUIParent. The overload below also
	/// passes an explicit position to Init.
	/// </summary>
	public void CreateUIGoldNectarGem(BgObject bgObject, string text, Color32 color)
	{
		GameObject go = Instantiate(ResourceManager.instance.LoadResource<GameObject>(this.uiGoldNectarRes), new Vector3(-1000f, -1000f, 0f), Quaternion.identity) as GameObject;
		go.transform.parent = this.guildHeroInfoUIParent;
		
		UIGoldNectarNumber results = go.GetComponentInChildren<UIGoldNectarNumber>();
		results.Init(bgObject, text, color);
	}
	
	public void CreateUIGoldNectarGem(BgObject bgObject, string text, Color32 color, Vector3 pos)
	{
		GameObject go = Instantiate(ResourceManager.instance.LoadResource<GameObject>(this.uiGoldNectarRes), new Vector3(-1000f, -1000f, 0f), Quaternion.identity) as GameObject;
		go.transform.parent = this.guildHeroInfoUIParent;
		
		UIGoldNectarNumber results = go.GetComponentInChildren<UIGoldNectarNumber>();
		results.Init(bgObject, text, color, pos);
	}
	
	#region [progressbar]
	/// <summary>
	/// Keys are "Hero" plus the hero object's instance ID, or the progress type name plus an id,
	/// for example "Upgrade42". Each bar's object is also named with its key.
	/// </summary>
	private Dictionary<string, UIProgressInfo> progressbars = new Dictionary<string, UIProgressInfo>();
	
	/// <summary>
	/// Returns an existing bar for the hero whatever type is asked. HP and CoolTime share one key,
	/// so a hero has at most one bar. Other types, a null hero, or a hero without a component
	/// return null.
	/// </summary>
	public UIProgressInfo CreateUIProgressBar(UIProgressInfo.ProgressType type, HeroObject heroObject)
	{
		UIProgressInfo info = null;
		
		if (heroObject != null) {
			if (heroObject.compHeroObject != null) {
				string key = this.GetProgressBarKey(heroObject);
				
				if (this.progressbars.TryGetValue(key, out info)) {
					return info;
				}
				
				if (type == UIProgressInfo.ProgressType.HP) {
					info = this.CreateUIProgressBar(key);
					info.Init(type, null, TroopType.HERO, null, heroObject);
					
					if (this.progressbars.ContainsKey(key) == false) {
						this.progressbars.Add(key, info);
					}
				}
				
				if (type == UIProgressInfo.ProgressType.CoolTime) {
					info = this.CreateUIProgressBar(key);
					info.Init(type, null, TroopType.HERO, null, heroObject);
					if (this.progressbars.ContainsKey(key) == false) {
						this.progressbars.Add(key, info);
					}
				}
			}
		}
		
		return info;
	}
	
	public UIProgressInfo CreateUIProgressBar(UIProgressInfo.ProgressType type, BgObject bgObject, TroopType troopType = TroopType.NONE, TroopObject troopObject = null) {
		// Outside the BUILD, GUILD and GUILD_FORT modes, only HP and Duration bars are created.
		if (Main.instance.gameMode != Main.GameModeType.BUILD && Main.instance.gameMode != Main.GameModeType.GUILD && Main.instance.gameMode != Main.GameModeType.GUILD_FORT && type != UIProgressInfo.ProgressType.HP && type != UIProgressInfo.ProgressType.Duration) {
			return null;
		}

		UIProgressInfo info = null;

		// A building takes precedence: troopObject is used only when bgObject is null, and with
		// both null the result is null.
		if (bgObject != null) {
			string key = this.GetProgressBarKey(type, bgObject.id);

			if (this.progressbars.TryGetValue(key, out info)) {
				return info;
			}

			// Upgrading, but no work no progressbar
			if (type == UIProgressInfo.ProgressType.Upgrade) {
				BgProductTable nextProductTable = bgObject.bgData.GetNextUpgradeBgProductTable(bgObject.bgProductTable);
				if (nextProductTable != null) {
					if (bgObject.bgType != BgType.BUILDERSHUT && nextProductTable.upgradeTime == 0) {
						// Clear progress bar if there is no work need to be done
						return null;
					}
				} else {
					return null;
				}
			}
			
			if (type == UIProgressInfo.ProgressType.Repair) {
			}
			
			if (type == UIProgressInfo.ProgressType.GemStatue) {
				
			}
			
			info = this.CreateUIProgressBar(key);
			info.Init(type, bgObject, troopType, null, null);
			
			// A plain Add cannot collide here, because TryGetValue above already missed for this
			// key.
			this.progressbars.Add(key, info);
		} else if (troopObject != null) {
			string key = this.GetProgressBarKey(type, troopObject.id);

			if (this.progressbars.TryGetValue(key, out info)) {
				return info;
			}

			info = this.CreateUIProgressBar(key);
			info.Init(type, null, troopType, troopObject, null);
			
			if (this.progressbars.ContainsKey(key) == false) {
				this.progressbars.Add(key, info);
			}
		}
		
		return info;
	}
	
	/// <summary>
	/// Names the bar's object after its key, which lets RemoveProgressBar(ref) find the dictionary
	/// entry from the bar alone.
	/// </summary>
	private UIProgressInfo CreateUIProgressBar(string name)
	{
		GameObject go = Instantiate(ResourceManager.instance.LoadResource<GameObject>(this.uiProgressbarRes), new Vector3(-1000f, -1000f, 0f), Quaternion.identity) as GameObject;
		go.transform.parent = this.progressbarUIParent;
		UIProgressInfo info = go.GetComponentInChildren<UIProgressInfo>();
		info.name = name;
		
		return info;
	}
	
	/// <summary>
	/// Uses the Unity instance ID of the hero's component object, so the key lasts only as long as
	/// that object.
	/// </summary>
	private string GetProgressBarKey(HeroObject heroObject)
	{
		if (heroObject.compHeroObject != null) {
			return "Hero" + heroObject.compHeroObject.gameObject.GetInstanceID();
		}
		
		return string.Empty;
	}
	
	/// <summary>
	/// Concatenates with no separator, e.g. type Train and id "7" give "Train7".
	/// </summary>
	private string GetProgressBarKey(UIProgressInfo.ProgressType type, string id)
	{
		return type.ToString() + id;
	}
	
	/// <summary>
	/// Removes the entry before calling Remove on the bar; an unknown hero is ignored.
	/// </summary>
	public void RemoveProgressBar(HeroObject heroObject)
	{
		if (heroObject == null) {
			return;
		}
		
		string key = this.GetProgressBarKey(heroObject);
		UIProgressInfo info = null;
		if (this.progressbars.TryGetValue(key, out info)) {
			this.progressbars.Remove(key);
			info.Remove();
		}
	}
	
	public void RemoveProgressBar(UIProgressInfo.ProgressType type, string id){
		string key = this.GetProgressBarKey(type, id);
		UIProgressInfo info = null;
		if (this.progressbars.TryGetValue(key, out info)) {
			this.progressbars.Remove(key);
			
			info.Remove();
		}
	}

	/// <summary>
	/// Relies on the bar's name being its key. The caller's variable is set to null through ref.
	/// </summary>
	public void RemoveProgressBar(ref UIProgressInfo info) {
		if (info == null) {
			return;
		}

		this.progressbars.Remove(info.name);
		info.Remove();
		info = null;
	}
	
	/// <summary>
	/// Calls Remove on each non-null bar, then empties the dictionary in one step, so nothing is
	/// modified during the enumeration.
	/// </summary>
	public void RemoveProgressBarAll()
	{
		foreach (KeyValuePair<string, UIProgressInfo> item in this.progressbars) {
			if (item.Value != null) {
				item.Value.Remove();
			}
		}
		this.progressbars.Clear();
	}
	
	/// <summary>
	/// Picks the first active work state, in the order remove, upgrade, repair, rebuild, research,
	/// train. The matching bar is shown only if one is registered under that key.
	/// </summary>
	public void ShowBgProgressbar(BgObject bgObject)
	{
		string id = string.Empty;
		
		if (bgObject is Player.Bg.Interface.IBgRemovable && (bgObject as Player.Bg.Interface.IBgRemovable).isBeingRemove) {
			id = GetProgressBarKey(UIProgressInfo.ProgressType.Remove, bgObject.id);
		} else if (bgObject is Player.Bg.Interface.IBgUpgradable && (bgObject as Player.Bg.Interface.IBgUpgradable).isBeingUpgraded) {
			id = GetProgressBarKey(UIProgressInfo.ProgressType.Upgrade, bgObject.id);
		} else if (bgObject is Player.Bg.Interface.IBgRepairable && (bgObject as Player.Bg.Interface.IBgRepairable).isBeingRepaired) {
			id = GetProgressBarKey(UIProgressInfo.ProgressType.Repair, bgObject.id);
		} else if (bgObject is Player.Bg.Interface.IBgRebuildable && (bgObject as Player.Bg.Interface.IBgRebuildable).isRebuilding) {
			id = GetProgressBarKey(UIProgressInfo.ProgressType.Rebuild, bgObject.id);
		} else if (bgObject is Player.Bg.Interface.IBgResearchable && (bgObject as Player.Bg.Interface.IBgResearchable).isResearching) {
			id = GetProgressBarKey(UIProgressInfo.ProgressType.Research, bgObject.id);
		} else if (bgObject is Player.Bg.Interface.IBgTrainable && (bgObject as Player.Bg.Interface.IBgTrainable).isTraining) {
			id = GetProgressBarKey(UIProgressInfo.ProgressType.Train, bgObject.id);
		}
		if (string.IsNullOrEmpty(id) == false && this.progressbars.ContainsKey(id) && this.progressbars[id] != null) {
			this.progressbars[id].Show();
		}
	}
	#endregion
	
	#region [cost type]
	public enum CostType
	{
		NONE,
		GOLD,
		NECTAR,
		GEM,
		SELLGOLD, // 판매용 표기.
		SELLNECTAR, // 판매용 표기.
		STAR,
	}
	
	/// <summary>
	/// Null or all-zero prices give GOLD. Nectar, whether buying or selling, beats gem, which beats
	/// star. For example priceGem 5 with priceStar 3 gives GEM.
	/// </summary>
	public CostType CheckCostTypeByBg(BgProductTable productTable)
	{
		CostType costType = CostType.GOLD;
		if (productTable == null) {
			return costType;
		}
		
		if (productTable.priceNectar != 0 || productTable.sellPriceNectar != 0) {
			costType = CostType.NECTAR;
		} else if (productTable.priceGem != 0) {
			costType = CostType.GEM;
		} else if (productTable.priceStar != 0) {
			costType = CostType.STAR;
		}
		
		return costType;
	}
	
	/// <summary>
	/// Every case, including null, yields GOLD.
	/// </summary>
	public CostType CheckRechargeCostTypeByBg(BgProductTable productTable)
	{
		CostType result = CostType.GOLD;
		if (productTable == null) {
			return result;
		}
		
		switch (productTable.bgType) {
		case BgType.BOMB:
		case BgType.BIGBOMB:
		case BgType.AIRBOMB:
		case BgType.AIRBIGBOMB:
		case BgType.CAMPFIRE:
			result = CostType.GOLD;
			break;
		default:
			result = CostType.GOLD;
			break;
		}
		
		return result;
	}
	#endregion
	
	#region [logs]
	/// <summary>
	/// Writes system memory once, then updates FPS and the managed heap every second, using integer
	/// MB: 52,428,800 bytes gives 50 MB. It loops until the coroutine is stopped.
	/// </summary>
	private IEnumerator DisplayMemory() {
		this._memoryTrans.gameObject.SetActive(true);
		
		this._systemMemory.text = "system memory : " + SystemInfo.systemMemorySize + " MB";
		while (true) {
			this.fps.text = "[FPS] : " + Kernel.instance.fps;
			this._usedHeapMemory.text = "used heap memory : " + GC.GetTotalMemory(false) / 1024 / 1024 + " MB";
			
			yield return new WaitForSeconds(1f);
		}
	}
	/// <summary>
	/// Only works after LoadResources created the log panel with displayLogs on.
	/// </summary>
	public void SetEtcText(string text) {
		this._etc.text = text;
	}
	#endregion
	
	#region [screenshot]
	/// <summary>
	/// Reading buildHud here creates the build HUD if it does not exist. Showing the focus frame
	/// needs the "Screenshot" child from CreateScreenshotUi, because its path lookup is
	/// dereferenced directly.
	/// </summary>
	public bool screenshotMode {
		set {
			if (this.buildHud != null) {
				this.buildHud.SetActive(!value);
			}
			if (this._guideInfoUIParent != null) {
				this._guideInfoUIParent.gameObject.SetActive(!value);
			}
			if (this._hintInfoUIParent != null) {
				this._hintInfoUIParent.gameObject.SetActive(!value);
			}
			if (this.informationUiParent != null) {
				this.informationUiParent.gameObject.SetActive(!value);
			}
			
			this.showScreenshotFocus = value;
		}
	}
	
	/// <summary>
	/// Enabling hides the focus frame when useFocus is set, shows the watermark and fires the
	/// "shot" trigger. Disabling reverses these and fires "default".
	/// </summary>
	public void ReadyScreenshot(bool isEnable, bool useFocus = true) {
		// 화면 캡쳐를 위해 준비 또는 해제 한다.
		if (isEnable == true) {
			// ready.
			if (useFocus) {
				this.showScreenshotFocus = false;
			}
			this.showScreenshotWatermark = true;
			this.ScreenshotShutterTriggerShot();
		} else {
			// released.
			if (useFocus) {
				this.showScreenshotFocus = true;
			}
			this.showScreenshotWatermark = false;
			this.ScreenshotShutterTriggerDefault();
		}
	}
	
	/// <summary>
	/// The watermark is found on first use and cached; the "Screenshot" child must already exist.
	/// </summary>
	public bool showScreenshotWatermark {
		set {
			if (this._screenshotWatermark == null) {
				this._screenshotWatermark = transform.Find("Screenshot/Anchor TopRight/Watermark").gameObject;
			}
			
			this._screenshotWatermark.SetActive(value);
		}
	}
	
	public bool showScreenshotFocus {
		set {
			if (this._screenshotShutterImage == null) {
				this._screenshotShutterImage = transform.Find("Screenshot/Shutter/Frame").gameObject;
			}
			
			this._screenshotShutterImage.SetActive(value);
		}
	}
	
	/// <summary>
	/// Caches the shutter on first use, which is the only place the field that
	/// ScreenshotShutterTriggerDefault checks gets set.
	/// </summary>
	public void ScreenshotShutterTriggerShot() {
		if (this._screenshotShutterAnimator == null) {
			this._screenshotShutterAnimator = transform.Find("Screenshot/Shutter").gameObject;
		}
		
		this._screenshotShutterAnimator.GetComponent<Animator>().SetTrigger("shot");
	}
	
	public void ScreenshotShutterTriggerDefault() {
		if (this._screenshotShutterAnimator != null) {
			this._screenshotShutterAnimator.GetComponent<Animator>().SetTrigger("default");
		}
	}
	#endregion
	
	/// <summary>
	/// Ignored while a hint or guide is visible. Hiding drops the guide and hint alpha to 0.
	/// Showing restores it to 1 only when the build HUD is not partially hidden.
	/// </summary>
	public bool hideBuildHudAll {
		get {
			return this._hideBuildHud;
		}
		
		set {
			if (Main.instance.hintSubController.isHintVisible) {
				return;
			}
			if (Main.instance.guideSubController.isGuideVisible) {
				return;
			}
			
			this._hideBuildHud = value;
			NguiController.instance.buildHud.GetComponent<BuildHud>().hideHudAll = value;
			if (value) {
				this.SetGuideHintUIPanelAlpha(0f);
			} else if (NguiController.instance.buildHud.GetComponent<BuildHud>().hideHudPartial == false) {
				this.SetGuideHintUIPanelAlpha(1f);
			}
		}
	}
	
	/// <summary>
	/// HeroSlotCount 를 늘리기 전에 저장된 함수 포인터
	/// </summary>
	private JWWW.DelegateCallbackNoParam _callbackPurchaseHeroSlot;
	
	/// <summary>
	/// 영웅 슬롯 구매 팝업을 꺼낸다.
	/// </summary>
	public void ShowPurchaseHeroSlotPopup(int nextHeroCount, JWWW.DelegateCallbackNoParam callBackFunction) {
		// The callback is stored before the limit check, so it is replaced even when no popup
		// opens.
		this._callbackPurchaseHeroSlot = callBackFunction;
		
		int currentHeroCount = Main.instance.myPlayerDataManager.playerData.heroData.heroSlotCount;
		
		// At or above the configured maximum, only a system message is shown. Otherwise the price
		// is purchaseHeroSlotGem × nextHeroCount, for example 50 × 2 = 100, and the text shows
		// current to current + next, for example 10 to 12.
		if (currentHeroCount >= ConfigDataTable.instance.heroLimitMaxCount) {
			NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.MyHeroWindow_PurchaseHeroSlotMaxWarning), 5f);
			return;
		}
		
		// set init arguments
		HeroSlotPurchasePopup.InitArguments iargs;
		iargs = new HeroSlotPurchasePopup.InitArguments();
		iargs.titleText = LocalizationTable.instance.GetString(LocalizationType.MyHeroWindow_PurchaseHeroSlotTitle);
		iargs.descText1 = LocalizationTable.instance.GetString(LocalizationType.MyHeroWindow_PurchaseheroSlotDesc1);
		iargs.descText2 = string.Format(LocalizationTable.instance.GetString(LocalizationType.MyHeroWindow_PurchaseheroSlotExtendDesc), currentHeroCount, currentHeroCount + nextHeroCount);
		iargs.firstButtonArg = nextHeroCount;
		iargs.firstButtonText = string.Format("{0}", ConfigDataTable.instance.purchaseHeroSlotGem * nextHeroCount);
		iargs.firstButtonClickHandler = new HeroSlotPurchasePopup.FirstButtonClickDelegate(this.PurchaseHeroSlot);
		iargs.secondButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Cancel);
		iargs.secondButtonClickHandler = new HeroSlotPurchasePopup.SecondButtonClickDelegate(this.PurchaseCancelHeroSlot);
		iargs.resourceType = BasePopup.ResourceType.GEM;
		
		// enqueue popup
		PopupManager.instance.Enqueue<HeroSlotPurchasePopup>(iargs, BasePopup.PopupType.NORMAL);
	}
	
	/// <summary>
	/// Same popup as ShowPurchaseHeroSlotPopup with a different description text, and with no
	/// maximum check.
	/// </summary>
	public void ShowNotEnoughHeroSlotPopup(int nextHeroCount, JWWW.DelegateCallbackNoParam callBackFunction) {
		this._callbackPurchaseHeroSlot = callBackFunction;
		
		int currentHeroCount = Main.instance.myPlayerDataManager.playerData.heroData.heroSlotCount;
		// set init arguments
		HeroSlotPurchasePopup.InitArguments iargs;
		iargs = new HeroSlotPurchasePopup.InitArguments();
		iargs.titleText = LocalizationTable.instance.GetString(LocalizationType.MyHeroWindow_PurchaseHeroSlotTitle);
		iargs.descText1 = LocalizationTable.instance.GetString(LocalizationType.MyHeroWindow_PurchaseheroSlotDesc2);
		iargs.descText2 = string.Format(LocalizationTable.instance.GetString(LocalizationType.MyHeroWindow_PurchaseheroSlotExtendDesc), currentHeroCount, currentHeroCount + nextHeroCount);
		iargs.firstButtonArg = nextHeroCount;
		iargs.firstButtonText = string.Format("{0}", ConfigDataTable.instance.purchaseHeroSlotGem * nextHeroCount);
		iargs.firstButtonClickHandler = new HeroSlotPurchasePopup.FirstButtonClickDelegate(this.PurchaseHeroSlot);
		iargs.secondButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Cancel);
		iargs.secondButtonClickHandler = new HeroSlotPurchasePopup.SecondButtonClickDelegate(this.PurchaseCancelHeroSlot);
		iargs.resourceType = BasePopup.ResourceType.GEM;
		
		// enqueue popup
		PopupManager.instance.Enqueue<HeroSlotPurchasePopup>(iargs, BasePopup.PopupType.NORMAL);
	}
	
	/// <summary>
	/// arg is the boxed int set as firstButtonArg, the number of slots to add. The popup is
	/// dequeued before the request is sent.
	/// </summary>
	private void PurchaseHeroSlot(object arg) {
		PopupManager.instance.Dequeue();
		
		int heroSlotCount = (int)arg;
		NetworkManager.instance.RequestPurchaseHeroSlot(this.DidRequestPurchaseHeroSlot, heroSlotCount);
	}
	
	public void DidRequestPurchaseHeroSlot(ServerErrorType errorType, Dictionary<string, object> dicData) {
		// On a server error, shows the message and returns without hiding the progress dialog or
		// running the callback.
		if (errorType != ServerErrorType.NONE) {
			string errorMsg = NetworkManager.instance.GetErrorMessage(errorType);
			this.SystemMessage(errorMsg, 5f);
			return;
		}
		
		// The server's limit_count becomes the new slot count. The analytics event gets the
		// increase, for example 12 - 10 = 2, together with the town hall level.
		if (dicData.ContainsKey("limit_count")) {
			int limitCount = dicData.GetInt("limit_count");
			int prevHeroSlotCount = Main.instance.myPlayerDataManager.playerData.heroData.heroSlotCount;			
			
			// FiveRocks.
			FiveRocksManager.instance.TrackBuyHeroSlot(limitCount - prevHeroSlotCount, Main.instance.myPlayerDataManager.playerData.bgData.GetTownHallLevel());
			
			Main.instance.myPlayerDataManager.playerData.heroData.heroSlotCount = limitCount;
		}
		
		// 재화 소진처리.
		Main.instance.myPlayerDataManager.playerData.basicData.UseGem();
		
		// 최우선으로 진행하던 서버 진행창을 숨긴다.
		instance.HideProgressDialog();
		
		// 영웅슬롯을 증가시켰을 경우 해당 팝업창을 닫은 다음 실행해야 하는 함수
		if (this._callbackPurchaseHeroSlot != null) {
			this._callbackPurchaseHeroSlot();
		}
	}
	
	/// <summary>
	/// Only closes the popup; the stored callback is kept and not run.
	/// </summary>
	private void PurchaseCancelHeroSlot(object arg) {
		PopupManager.instance.Dequeue();
	}
}
