/*
 * Runs the in-battle training HUD: it lays out the hero and troop deploy bars, shows each hero's
 * active-skill button and info panel, and sends the end-battle request to the training controller.
 * The lists heroDeployButtons, heroSkillButtons, heroDeadImages and skillIconSprite are indexed in
 * parallel with the controller's heroObjectsInHeroTemple, so slot i belongs to hero i. Init runs
 * on the first Start and again on each later enable, and WaitForRefresh positions the bars one
 * frame later. A skill click sets myDeployedHero and _pressedSkillButton, and the
 * isPressedSkillButton setter then swaps sprites and selection rings.
 */
using Player.Hero;
using System.Collections;
using System.Collections.Generic;
using LocalizationSystem;
using Player;
using Player.Skill;

public class TrainingHud : Hud
{
	private const string BUTTON_PRESSED_NAME = "HudIcon_Medium_Base_pressed";
	private const string BUTTON_NAME = "HudIcon_Medium_Base_normal";
	public UnityEngine.GameObject myInfo;
	public UnityEngine.GameObject enemyInfo;
	public UnityEngine.GameObject userInfoGo;
	public UnityEngine.GameObject guildInfoGo;
	public UnityEngine.GameObject speedUpButton;
	public UnityEngine.Transform bottomRightAnchor;
	public UnityEngine.Transform troopBarLeft;
	/// <summary>
	/// Right edge used for the troop bar's clip range; WaitForRefresh recomputes it from the anchor
	/// and troop list positions.
	/// </summary>
	private float screenRightEnd;
	public UnityEngine.GameObject endBattleButtonGo;
	public UnityEngine.GameObject skillInfoGo;
	public UILabel skillNameLabel;
	public UILabel skillDescLabel;
	public UITexture skillInfoTexture;
	public UnityEngine.GameObject feverEffectGo;
	public UnityEngine.GameObject heroList;
	public UIGrid heroGrid;
	public UISprite heroButtonBackground;
	/// <summary>
	/// One entry per hero slot, matched by index to heroObjectsInHeroTemple, so it needs at least
	/// as many entries as there are heroes.
	/// </summary>
	public List<AttackDeployButton> heroDeployButtons = new List<AttackDeployButton>();
	public List<UIImageButton> heroSkillButtons = new List<UIImageButton>();
	/// <summary>
	/// Skill button of the hero clicked last. It stays null until the first OnClickActiveSkill, and
	/// while it is null the isPressedSkillButton setter does nothing.
	/// </summary>
	private UIImageButton _pressedSkillButton;
	public UnityEngine.GameObject[] heroDeadImages;
	public List<UITexture> skillIconSprite = new List<UITexture>();
	public UnityEngine.GameObject troopList;
	/// <summary>
	/// Indexed by the int value of Player.Troop.TroopType, so the list order must follow the enum;
	/// attackDeploybuttonsForPreset follows the same rule for preset troops.
	/// </summary>
	public List<AttackDeployButton> attackDeploybuttons;
	public List<AttackDeployButton> attackDeploybuttonsForPreset;
	private List<AttackDeployButton> _attackDeploybuttons = new List<AttackDeployButton>();
	public UIGrid deploybuttonsUiGrid;
	public UIPanel troopListPanel;
	public UILabel destroyedRateLabel;
	public UISlider destroyedRateBar;
	public UILabel remainTimeLabel;
	public UILabel remainTimeStateLabel;
	public UnityEngine.GameObject normalUI;
	public UnityEngine.GameObject overallDamageGo;
	public UnityEngine.GameObject everyPlayHud;
	private bool _isNormalMode;
	private bool _isPressedSkillButton;
	/// <summary>
	/// While true, Update looks for the deploy button of myDeployedHero, grays its thumbnail and
	/// clears the flag.
	/// </summary>
	public bool isHeroDeployed;
	/// <summary>
	/// Invoked at the end of Init's TRAINING branch, and only when a handler is set.
	/// </summary>
	public TrainingHud.OnFinishInitialization onInitFinishedHandler;

	private UIPanel[] _uiPanels;
	private bool hideHud;

	private bool _isStarted;

	public bool isPressedSkillButton
	{
		get
		{
			return this._isPressedSkillButton;
		}
		// Returns without storing the value when no skill button has been pressed yet, so the
		// getter keeps its old value. Otherwise InitSkillEffect first hides every ring, so
		// afterwards at most the pressed button's ring is shown.
		set
		{
			if (this._pressedSkillButton == null)
			{
				return;
			}
			this.InitSkillEffect();
			this._isPressedSkillButton = value;
			this._pressedSkillButton.target.spriteName = ((!value) ? "HudIcon_Medium_Base_normal" : "HudIcon_Medium_Base_pressed");
			this._pressedSkillButton.normalSprite = (this._pressedSkillButton.hoverSprite = (this._pressedSkillButton.pressedSprite = ((!value) ? "HudIcon_Medium_Base_normal" : "HudIcon_Medium_Base_pressed")));
			// The sprite's outer rect size becomes the widget's local scale, so the pressed and
			// normal bases each keep their own atlas dimensions.
			UnityEngine.Rect outer = this._pressedSkillButton.target.atlas.GetSprite((!value) ? "HudIcon_Medium_Base_normal" : "HudIcon_Medium_Base_pressed").outer;
			this._pressedSkillButton.target.transform.localScale = new UnityEngine.Vector3(outer.width, outer.height, 1f);
			this._pressedSkillButton.transform.FindChild("SelectedRing").gameObject.SetActive(value);
			// Releasing the button hides skill info on every hero that has a component object.
			if (!value)
			{
				for (int i = 0; i < Main.instance.trainingController.heroObjectsInHeroTemple.Count; i++)
				{
					if (Main.instance.trainingController.heroObjectsInHeroTemple[i].compHeroObject != null)
					{
						Main.instance.trainingController.heroObjectsInHeroTemple[i].compHeroObject.HideSkillInfo();
					}
				}
			}
		}
	}

	public void SortAttackDeploybuttons()
	{
	}

	public void ControlKeyboard()
	{
	}

	private void Start()
	{
		// Setting _isStarted here lets OnEnable, which Unity runs before the first Start, rerun
		// Init only on later re-enables, so Init runs once per activation.
		base.StartCoroutine(this.Init());
		_isStarted = true;
	}


	private void OnEnable()
	{
		if (_isStarted)
		{
			base.StartCoroutine(Init());
		}
	}

	private void Awake()
	{
	}

	private void Update()
	{
		if (this.isHeroDeployed)
		{
			for (int i = 0; i < Main.instance.trainingController.heroObjectsInHeroTemple.Count; i++)
			{
				// Stops at the first match. If nothing matches, the flag stays set and the search
				// repeats next frame. The gray texture is loaded from hero/texture/ by adding
				// _Gray to the current texture name.
				if (Main.instance.trainingController.myDeployedHero.id == this.heroDeployButtons[i].currentHeroObject.id)
				{
					this.heroDeployButtons[i].heroThumb.mainTexture = ResourceManager.instance.LoadResource<UnityEngine.Texture2D>("hero/texture/" + this.heroDeployButtons[i].heroThumb.mainTexture.name + "_Gray");
					this.isHeroDeployed = false;
					return;
				}
			}
		}
		else
		{
			this.ControlKeyboard();
		}
	}

	/// <summary>
	/// Resets the HUD for the current battle. heroDeployButtons and heroDeadImages must hold at
	/// least as many entries as heroObjectsInHeroTemple.
	/// </summary>
	public IEnumerator Init()
	{
		TrainingController trainingController = Main.instance.trainingController;
		int heroCount = trainingController.heroObjectsInHeroTemple.Count;
		this.isHeroDeployed = false;
		// The remaining-time labels are shown only in TRAINING mode.
		this.remainTimeStateLabel.gameObject.SetActive(Main.instance.gameMode == Main.GameModeType.TRAINING);
		this.remainTimeLabel.gameObject.SetActive(Main.instance.gameMode == Main.GameModeType.TRAINING);
		this.endBattleButtonGo.SetActive(true);
		this.skillInfoGo.SetActive(false);
		if (heroCount > 0)
		{
			this.heroList.gameObject.SetActive(true);
			for (int i = 0; i < heroCount; i++)
			{
				this.heroDeployButtons[i].GetComponent<AttackDeployButton>().Init(i, 0, false, null);
				this.heroDeployButtons[i].currentHeroObject = Main.instance.trainingController.heroObjectsInHeroTemple[i];
				this.heroDeadImages[i].SetActive(false);
			}
		}
		// Layout is left to WaitForRefresh, which waits a frame before it reads any positions.
		base.StartCoroutine(this.WaitForRefresh());
		switch (Main.instance.gameMode)
		{
		case Main.GameModeType.TRAINING:
			this.guildInfoGo.SetActive(true);
			this.userInfoGo.SetActive(true);
			if (this.onInitFinishedHandler != null)
			{
				this.onInitFinishedHandler();
			}
			// The device back button opens the same end-battle flow as the on-screen button.
			Main.instance.backButtonAction = new Main.BackButtonAction(this.OnClickEndBattleButton);
			break;
		}
		// The fever effect appears only when the player's fever flag is set and the mode is not
		// TRAINING.
		if (Main.instance.myPlayerDataManager.playerData.basicData.feverMode && Main.instance.gameMode != Main.GameModeType.TRAINING)
		{
			this.feverEffectGo.SetActive(true);
		}
		else
		{
			this.feverEffectGo.SetActive(false);
		}
		yield return null;
	}

	private IEnumerator WaitForRefresh()
	{
		// Waits one frame so that the anchor and grid positions read below are the ones after that
		// frame has run.
		yield return null;
		int heroCount = Main.instance.trainingController.heroObjectsInHeroTemple.Count;
		if (heroCount > 0)
		{
			// The hero bar shifts left by half a cell plus one cell for each extra hero. With
			// cellWidth 100 and three heroes, x = -50 + 2 * -100 = -250, and the troop list sits
			// 600 to its right at 350.
			float gridSize = -this.heroGrid.cellWidth;
			this.heroList.transform.localPosition = new UnityEngine.Vector3(gridSize * 0.5f + (float)(heroCount - 1) * gridSize, this.heroList.transform.localPosition.y, this.heroList.transform.localPosition.z);
			this.troopList.transform.localPosition = new UnityEngine.Vector3(this.heroList.transform.localPosition.x + 600f, this.troopList.transform.localPosition.y, this.troopList.transform.localPosition.z);
			this.troopListPanel.transform.localPosition = new UnityEngine.Vector3(0f, 0f, -1f);
			// NGUI's clipRange is center x, center y, width, height. With anchor x 500,
			// screenRightEnd is 1000 - 350 = 650; with troopBarLeft x 50, the center is 350 and
			// the width is 600 plus the clip softness.
			this.screenRightEnd = this.bottomRightAnchor.localPosition.x * 2f - this.troopList.transform.localPosition.x;
			this.troopListPanel.clipRange = new UnityEngine.Vector4((this.screenRightEnd + this.troopBarLeft.localPosition.x) / 2f, 0f, this.screenRightEnd - this.troopBarLeft.localPosition.x + this.troopListPanel.clipSoftness.x, 0f);
		}
		else
		{
			this.heroList.gameObject.SetActive(false);
			// With no heroes, the troop list goes to a fixed x and the clip range is computed the
			// same way.
			this.troopList.transform.localPosition = new UnityEngine.Vector3(493.5f, this.troopList.transform.localPosition.y, this.troopList.transform.localPosition.z);
			this.troopListPanel.transform.localPosition = new UnityEngine.Vector3(0f, 0f, -1f);
			this.screenRightEnd = this.bottomRightAnchor.localPosition.x * 2f - this.troopList.transform.localPosition.x;
			this.troopListPanel.clipRange = new UnityEngine.Vector4((this.screenRightEnd + this.troopBarLeft.localPosition.x) / 2f, 0f, this.screenRightEnd - this.troopBarLeft.localPosition.x + this.troopListPanel.clipSoftness.x, 0f);
		}
	}

	public void InitAttackUI(bool isNormalMode = true)
	{
		// Does nothing when the mode is unchanged. Because _isNormalMode starts false, a first
		// call with false changes nothing.
		if (this._isNormalMode == isNormalMode)
		{
			return;
		}
		this._isNormalMode = isNormalMode;
		this.normalUI.SetActive(isNormalMode);
		// The recording HUD is only ever switched on here, never off.
		if (this.everyPlayHud != null && EveryPlayManager.instance.IsRecordingModeEnabled())
		{
			this.everyPlayHud.SetActive(true);
		}
		// The speed-up button is shown only outside normal mode.
		this.speedUpButton.SetActive(!isNormalMode);
		this.overallDamageGo.SetActive(true);
		this.InitSkillButton();
		this.InitSkillEffect();
	}

	public AttackDeployButton CreateHeroDeployButton(int heroNum, bool isPresetTroop, HeroObject heroObject)
	{
		// Returns the slot's button only when its Init succeeds; otherwise returns null.
		if (!this.heroDeployButtons[heroNum].Init(heroNum, 0, false, heroObject))
		{
			return null;
		}
		return this.heroDeployButtons[heroNum];
	}

	public AttackDeployButton CreateDeployButton(Player.Troop.TroopType deployTroopType, int troopCount, int level, bool isPresetTroop)
	{
		// Preset and normal troops use separate button lists, each indexed by troop type.
		if (!isPresetTroop)
		{
			if (!this.attackDeploybuttons[(int)deployTroopType].Init(troopCount, level, isPresetTroop, null))
			{
				return null;
			}
			return this.attackDeploybuttons[(int)deployTroopType];
		}
		else
		{
			if (!this.attackDeploybuttonsForPreset[(int)deployTroopType].Init(troopCount, level, isPresetTroop, null))
			{
				return null;
			}
			return this.attackDeploybuttonsForPreset[(int)deployTroopType];
		}
	}

	public void InitDeployButtons()
	{
		// Clears every button to count and level 0, and marks the preset ones as preset.
		foreach (AttackDeployButton deployButton in this.attackDeploybuttons)
		{
			deployButton.Init(0, 0, false, null);
		}
		foreach (AttackDeployButton presetDeployButton in this.attackDeploybuttonsForPreset)
		{
			presetDeployButton.Init(0, 0, true, null);
		}
	}

	public void ArrangeDeployButtons(int troopDeployButtonCount)
	{
		// Asks the grid to reposition, then makes the first active normal troop button the
		// controller's deploy type and marks it pressed. If no button is active, nothing is
		// selected.
		this.deploybuttonsUiGrid.repositionNow = true;
		for (int i = 0; i < this.attackDeploybuttons.Count; i++)
		{
			if (this.attackDeploybuttons[i].gameObject.activeSelf)
			{
				Main.instance.trainingController.SetDeployTroopType(this.attackDeploybuttons[i].deployTroopType);
				this.attackDeploybuttons[i].isPressed = true;
				break;
			}
		}
	}

	public void InitSkillButton()
	{
		for (int i = 0; i < Main.instance.trainingController.heroObjectsInHeroTemple.Count; i++)
		{
			// Hides each hero's skill button together with its selection ring.
			this.heroSkillButtons[i].transform.FindChild("SelectedRing").gameObject.SetActive(false);
			this.heroSkillButtons[i].gameObject.SetActive(false);
		}
	}

	public void InitSkillEffect()
	{
		for (int i = 0; i < Main.instance.trainingController.heroObjectsInHeroTemple.Count; i++)
		{
			// Hides only the rings and leaves the buttons visible.
			this.heroSkillButtons[i].transform.FindChild("SelectedRing").gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Makes heroIndex the selected hero. The other buttons go back to the normal base sprite, the
	/// hero becomes myDeployedHero, only its skill info is shown, and its button becomes
	/// _pressedSkillButton before IsPressActiveSkill(true) marks it pressed. That hero's
	/// compHeroObject must not be null.
	/// </summary>
	private void OnClickActiveSkill(int heroIndex)
	{
		for (int i = 0; i < Main.instance.trainingController.heroObjectsInHeroTemple.Count; i++)
		{
			if (i != heroIndex)
			{
				this.heroSkillButtons[i].target.spriteName = "HudIcon_Medium_Base_normal";
				this.heroSkillButtons[i].normalSprite = (this.heroSkillButtons[i].hoverSprite = (this.heroSkillButtons[i].pressedSprite = "HudIcon_Medium_Base_normal"));
			}
		}
		HeroObject heroObject = Main.instance.trainingController.heroObjectsInHeroTemple[heroIndex];
		Main.instance.trainingController.myDeployedHero = heroObject;
		Main.instance.trainingController.SetHeroSelectEffect(heroObject, true);
		for (int i = 0; i < Main.instance.trainingController.heroObjectsInHeroTemple.Count; i++)
		{
			if (Main.instance.trainingController.heroObjectsInHeroTemple[i].compHeroObject != null)
			{
				Main.instance.trainingController.heroObjectsInHeroTemple[i].compHeroObject.HideSkillInfo();
			}
		}
		Main.instance.trainingController.myDeployedHero.compHeroObject.ShowSkillInfo();
		// Must be set before IsPressActiveSkill, because the isPressedSkillButton setter ignores
		// values while no button is recorded.
		this._pressedSkillButton = this.heroSkillButtons[heroIndex];
		this.IsPressActiveSkill(true, heroIndex);
		if (heroObject.currentHeroActiveSkillTable != null)
		{
			heroObject.UpdateSkillInfo();
			SkillCommonTable currentHeroActiveSkillTable = heroObject.currentHeroActiveSkillTable;
			string d = currentHeroActiveSkillTable.texturePath;
			this.skillInfoTexture.mainTexture = ResourceManager.instance.LoadResource<UnityEngine.Texture2D>(d);
			this.skillNameLabel.text = string.Format("{0} (Lv{1})", currentHeroActiveSkillTable.name, currentHeroActiveSkillTable.level);
			this.skillDescLabel.text = string.Format("{0}", currentHeroActiveSkillTable.shortDesc);
			// Turning the panel off and on again makes Unity run its components' OnDisable and
			// OnEnable even if the panel was already visible.
			this.skillInfoGo.SetActive(false);
			this.skillInfoGo.SetActive(true);
		}
	}

	/// <summary>
	/// Fixed handlers for the first three hero slots; each needs at least that many entries in
	/// heroObjectsInHeroTemple.
	/// </summary>
	private void OnClickFirstHeroSkill()
	{
		this.OnClickActiveSkill(0);
	}

	private void OnClickSecondHeroSkill()
	{
		this.OnClickActiveSkill(1);
	}

	private void OnClickThirdHeroSkill()
	{
		this.OnClickActiveSkill(2);
	}

	/// <summary>
	/// Places the matching hero's skill button 126 units above its deploy button at z -0.5, then
	/// shows or hides it; only the first match is handled. Resetting isPressedSkillButton to false
	/// has no effect until a skill button has been pressed.
	/// </summary>
	public void ShowSkillButtons(string heroId, bool isShow)
	{
		for (int i = 0; i < Main.instance.trainingController.heroObjectsInHeroTemple.Count; i++)
		{
			if (this.heroDeployButtons[i].currentHeroObject.id == heroId)
			{
				this.heroSkillButtons[i].transform.localPosition = new UnityEngine.Vector3(this.heroDeployButtons[i].transform.localPosition.x, this.heroDeployButtons[i].transform.localPosition.y + 126f, -0.5f);
				this.heroSkillButtons[i].gameObject.SetActive(isShow);
				this.isPressedSkillButton = false;
				break;
			}
		}
	}

	public void ChangeActiveSkillButton(HeroObject heroObject)
	{
		int index = 0;
		List<HeroObject> heroObjectsInHeroTemple = Main.instance.trainingController.heroObjectsInHeroTemple;
		for (int i = 0; i < heroObjectsInHeroTemple.Count; i++)
		{
			if (heroObject.id == heroObjectsInHeroTemple[i].id)
			{
				index = i;
				break;
			}
		}
		// If no hero id matches, index stays 0 and the first slot's icon is updated.
		// MakePixelPerfect then sizes the icon to its new texture.
		if (this.skillIconSprite[index] != null)
		{
			this.skillIconSprite[index].mainTexture = heroObject.currentHeroActiveSkillTable.iconTexture;
			this.skillIconSprite[index].transform.localPosition = new UnityEngine.Vector3(0f, 0f, -1f);
			this.skillIconSprite[index].MakePixelPerfect();
		}
	}

	public void IsPressActiveSkill(bool pressed, int heroIndex)
	{
		this.isPressedSkillButton = pressed;
		// Tells the controller that a deploy button with TroopType.NONE was clicked, before the
		// skill input mode is set.
		Main.instance.trainingController.OnDeployButtonClick(Player.Troop.TroopType.NONE, false);
		// Reads the property back instead of using pressed, so while no skill button is recorded
		// the input mode follows the stored value. myDeployedHero must be set.
		if (this.isPressedSkillButton)
		{
			Main.instance.trainingController.myDeployedHero.isHeroSkillInputMode = true;
		}
		else
		{
			Main.instance.trainingController.myDeployedHero.isHeroSkillInputMode = false;
		}
	}

	public void DeactiveSkillButton(string heroObjectId)
	{
		for (int i = 0; i < Main.instance.trainingController.heroObjectsInHeroTemple.Count; i++)
		{
			// Only the first hero with this id has its skill button hidden.
			if (heroObjectId == Main.instance.trainingController.heroObjectsInHeroTemple[i].id)
			{
				this.heroSkillButtons[i].gameObject.SetActive(false);
				return;
			}
		}
	}

	public void SetHeroDeadImage(string heroId)
	{
		for (int i = 0; i < Main.instance.trainingController.heroObjectsInHeroTemple.Count; i++)
		{
			// There is no early exit here, so every slot with this id shows its dead image.
			if (heroId == Main.instance.trainingController.heroObjectsInHeroTemple[i].id)
			{
				this.heroDeadImages[i].SetActive(true);
			}
		}
	}

	public void OnClickEndBattleButton()
	{
		TwoButtonPopup.InitArguments initArguments = new TwoButtonPopup.InitArguments();
		initArguments.titleText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.EndBattlePopup_Title);
		initArguments.resourceType = BasePopup.ResourceType.NONE;
		initArguments.firstButtonArg = null;
		// Confirm leads to RequestEndBattle; cancel and close both lead to DequeuePopup.
		initArguments.firstButtonClickHandler = new TwoButtonPopup.FirstButtonClickDelegate(this.RequestEndBattle);
		initArguments.firstButtonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Popup_Confirm);
		initArguments.secondButtonArg = null;
		initArguments.secondButtonClickHandler = new TwoButtonPopup.SecondButtonClickDelegate(this.DequeuePopup);
		initArguments.secondButtonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Popup_Cancel);
		initArguments.closeButtonArg = null;
		initArguments.closeButtonClilckHandler = new TwoButtonPopup.CloseButtonClickDelegate(this.DequeuePopup);
		initArguments.dontApplyTargetFrame = true;
		// Outside battle, the player is asked to confirm only in fever mode and otherwise the
		// retreat happens at once; during battle the player is always asked.
		if (!Main.instance.trainingController.IsDuringBattle())
		{
			if (Main.instance.trainingController.IsFeverMode())
			{
				initArguments.descText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Popup_EndFeverDesc);
				PopupManager.instance.Enqueue<TwoButtonPopup>(initArguments, BasePopup.PopupType.NORMAL);
			}
			else
			{
				this.RequestEndBattle(null);
			}
		}
		else
		{
			initArguments.descText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.EndBattlePopup_Desc);
			PopupManager.instance.Enqueue<TwoButtonPopup>(initArguments, BasePopup.PopupType.NORMAL);
		}
	}

	private void RequestEndBattle(object args)
	{
		// Removes the confirmation popup before the controller retreats.
		PopupManager.instance.Dequeue();
		Main.instance.trainingController.Retreat();
	}

	private void DequeuePopup(object arg)
	{
		PopupManager.instance.Dequeue();
		// Shows the end-battle button again after the popup closes, if the button still exists.
		if (this.endBattleButtonGo != null)
		{
			this.endBattleButtonGo.SetActive(true);
		}
	}

	/// <summary>
	/// Type of onInitFinishedHandler.
	/// </summary>
	public delegate void OnFinishInitialization();
}
