/*
 * Runs the heads-up display for a defense mission. It covers hero skill buttons with cooldown
 * overlays, troop deploy buttons (regular and preset) and the end-battle confirmation popup. Init
 * resets state, builds the troop buttons from the mission controller's troop counts, and binds
 * each hero in the hero temple to a slot index. That same index is used across heroDeployButtons,
 * skillButton, skillCooltimeImage, skillCooltimeLabels, heroDeadImages and cooltimeEffects. Using
 * a skill goes from a skill button click into skill input mode; Update then waits for a finished,
 * non-dragging touch on the map, fires the skill and starts a timer named by GetSkillTimerKey, and
 * the timer callback shows the button again. The current deploy choice lives in deployProductType
 * and deployTroopType, while subclasses supply the wave and hero-death reactions.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Player;
using UnityEngine;
using Player.Troop;

/// <summary>
/// Subclasses must implement the four wave, troop and hero callbacks declared at the bottom;
/// everything else here is shared behaviour that the virtual methods let them extend.
/// </summary>
public abstract class BaseDefenseHud : Hud
{
	public GameObject heroList;
	/// <summary>
	/// One entry per hero slot, switched on by SetHeroDeadImage and off by Init.
	/// </summary>
	public GameObject[] heroDeadImages;
	public GameObject endBattleButtonGo;
    public UIGrid heroGrid;
    public UISprite heroButtonBackground;
    /// <summary>
    /// These per-slot arrays are indexed by the hero's position in heroObjectsInHeroTemple, so each
    /// needs at least as many entries as there are heroes.
    /// </summary>
    public UITexture[] skillIconTexture;
    public UILabel[] skillCooltimeLabels;
    /// <summary>
    /// Update walks every entry of this array and reads the hero at the same index for any active
    /// image, so an image may only be active in a slot that has a hero.
    /// </summary>
    public UISprite[] skillCooltimeImage;
	public GameObject[] cooltimeEffects;

    public UILabel destroyedRateLabel;

    

    /// <summary>
    /// Slot i holds the deploy button bound to hero i by Init; ShowSkillButton places skill button
    /// i relative to it.
    /// </summary>
    public List<AttackDeployButton> heroDeployButtons = new List<AttackDeployButton>();

    /// <summary>
    /// The skill button whose sprite the isPressedSkillButton setter swaps; OnClickActiveSkill
    /// assigns it.
    /// </summary>
    protected UIImageButton _pressedSkillButton;


    public List<UIImageButton> skillButton = new List<UIImageButton>();

    /// <summary>
    /// Troop types seen while building regular buttons, replayed by UpdateTroopUI to refresh
    /// counts.
    /// </summary>
    private List<TroopType> _troopTypes = new List<TroopType>();

    /// <summary>
    /// Preset troop types in first-seen order, replayed by UpdateTroopUI with the preset flag.
    /// </summary>
    private List<TroopType> _presetTroopTypes = new List<TroopType>();

    /// <summary>
    /// Maps a hero id to that hero's cooldown overlay; StartSkillCoolTime expects each overlay's
    /// parent to be the skill button carrying an Animator.
    /// </summary>
    private Dictionary<string, UISprite> heroSkillCooltimeImagesDic = new Dictionary<string, UISprite>();

	public UILabel missionTitleLabel;
	public UISlider missionProgressBar;
    public GameObject troopList;

	public delegate void OnFinishInitialization();
	public OnFinishInitialization onInitFinishedHandler;

    /// <summary>
    /// Only buttons whose Init succeeded are stored here, so these maps hold exactly the buttons
    /// OnDeployButtonClick has to unpress.
    /// </summary>
    private Dictionary<TroopType, AttackDeployButton> _deployButtons = new Dictionary<TroopType, AttackDeployButton>();

    private Dictionary<TroopType, AttackDeployButton> _presetDeploybuttons = new Dictionary<TroopType, AttackDeployButton>();

    /// <summary>
    /// Both pools are indexed by (int)TroopType in CreateDeployButton, so their order must follow
    /// the enum values.
    /// </summary>
    public List<AttackDeployButton> defenseDeploybuttons;
    public List<AttackDeployButton> defenseDeploybuttonsForPreset;

    public UIGrid deploybuttonsUiGrid;

    public UIPanel troopListPanel;

    /// <summary>
    /// Right edge of the visible troop strip in troop-list space, recomputed by WaitForRefresh.
    /// </summary>
    private float screenRightEnd;

    /// <summary>
    /// The first finger input from JGUI, cached on each Update pass where a hero is in skill input
    /// mode.
    /// </summary>
    private JGUI.FingerInput _fingerInput;

    /// <summary>
    /// NONE when nothing can be deployed, TROOP once a troop button with units left is selected.
    /// </summary>
    public Product.ProductType deployProductType
    {
        get;
        private set;
    }
	
    public TroopType deployTroopType
    {
        get;
        private set;
    }

    public Hero.HeroObject currentHero;

    /// <summary>
    /// Protected slot with the same delegate type as the OnWaveEnd callback parameter.
    /// </summary>
    protected StartNextWaveDelegate _startNextWaveHandler;

    public Transform bottomRightAnchor;
    public Transform troopBarLeft;

    const string BUTTON_PRESSED_NAME = "HudIcon_Medium_Base_pressed";
    const string BUTTON_NAME = "HudIcon_Medium_Base_normal";
    private bool _isPressedSkillButton;
    /// <summary>
    /// The setter exits before storing anything when no skill button has been pressed yet, so the
    /// getter keeps its old value in that case.
    /// </summary>
    public bool isPressedSkillButton
    {
        get
        {
            return this._isPressedSkillButton;
        }
        set
        {
            if (_pressedSkillButton == null)
            {
                return;
            }
            this._isPressedSkillButton = value;
            // Every sprite state gets the same name, so hover or press effects cannot undo the
            // selected look.
            _pressedSkillButton.target.spriteName = value ? BUTTON_PRESSED_NAME : BUTTON_NAME;
            _pressedSkillButton.normalSprite = _pressedSkillButton.hoverSprite = _pressedSkillButton.pressedSprite = value ? BUTTON_PRESSED_NAME : BUTTON_NAME;
            // Rescales the widget to the chosen sprite's outer rect, so the pressed and normal art
            // each keep their own size.
            var outerRect = _pressedSkillButton.target.atlas.GetSprite(value ? BUTTON_PRESSED_NAME : BUTTON_NAME).outer;
            _pressedSkillButton.target.transform.localScale = new Vector3(outerRect.width, outerRect.height, 1f);

            if (_pressedSkillButton.transform.FindChild("SelectedRing") != null)
            {
                _pressedSkillButton.transform.FindChild("SelectedRing").gameObject.SetActive(value);
            }

            // Releasing the button hides the skill info of every spawned hero, because only one
            // hero can be aiming at a time.
            if (value == false)
            {
                for (int i = 0; i < Main.instance.defenseMissionController.heroObjectsInHeroTemple.Count; i++)
                {
                    if (Main.instance.defenseMissionController.heroObjectsInHeroTemple[i].compHeroObject != null)
                    {
                        Main.instance.defenseMissionController.heroObjectsInHeroTemple[i].compHeroObject.HideSkillInfo();
                    }
                }
            }
        }
    }

    #region BaseDefenseHudFunction

    /// <summary>
    /// Init must run before the HUD is used. It clears the lists and maps that later steps fill
    /// with Add, so calling it again starts clean instead of failing on duplicate keys.
    /// </summary>
    public virtual void Init()
    {
        _troopTypes.Clear();
        _presetTroopTypes.Clear();

        this.deployProductType = Product.ProductType.NONE;
        this.deployTroopType = TroopType.NONE;

        heroSkillCooltimeImagesDic.Clear();

        // Player forces set up layout for deploy troop and effects
        if (Main.instance.defenseMissionController.currentMissionTable.useTroop)
        {
            troopList.gameObject.SetActive(true);

            CreateTroopDeployUI();
            UpdateTroopUI();
        }
        else
        {
            troopList.gameObject.SetActive(false);
        }

        int heroCount = Main.instance.defenseMissionController.heroObjectsInHeroTemple.Count;

        // Every overlay and label is hidden first, including slots beyond the hero count, so
        // unused slots never show stale cooldowns.
        foreach (UISprite sprite in skillCooltimeImage)
        {
            sprite.gameObject.SetActive(false);
        }
        foreach (UILabel label in skillCooltimeLabels)
        {
            label.gameObject.SetActive(false);
        }

        if (heroCount > 0)
        {
            heroList.gameObject.SetActive(true);
            // The list is shifted left by one cell per hero; with a cellWidth of 100 and 3 heroes,
            // gridSize is -100 and x is -50 + 2 * -100 = -250.
            float gridSize = -heroGrid.cellWidth;
            heroList.transform.localPosition = new Vector3(gridSize * 0.5f + (heroCount-1) * gridSize, 67.7f, 0f);

            for (int i = 0; i < heroCount; i++)
            {
                heroDeployButtons[i].deployTroopType = TroopType.HERO;
                heroDeployButtons[i].GetComponent<AttackDeployButton>().Init(i, 0, false, Main.instance.defenseMissionController.heroObjectsInHeroTemple[i]);
                // Dictionary.Add throws if two heroes share an id.
                heroSkillCooltimeImagesDic.Add(Main.instance.defenseMissionController.heroObjectsInHeroTemple[i].id, skillCooltimeImage[i]);
                ShowSkillButton(Main.instance.defenseMissionController.heroObjectsInHeroTemple[i].id, true);
                ChangeActiveSkillButton(Main.instance.defenseMissionController.heroObjectsInHeroTemple[i]);
                heroDeadImages[i].SetActive(false);
                skillCooltimeImage[i].gameObject.SetActive(false);
                skillCooltimeLabels[i].gameObject.SetActive(false);
            }
        }
        else
        {
            heroList.gameObject.SetActive(false);
        }
    }

	/// <summary>
	/// Confirm routes to EndBattle, while cancel and close both route to DequeuePopup, which closes
	/// the popup and shows the end-battle button again.
	/// </summary>
	public virtual void OnClickEndBattleButton()
	{
        var args = new TwoButtonPopup.InitArguments();
        args.titleText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.EndBattlePopup_Title);
        args.descText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.EndBattlePopup_Desc);
        args.resourceType = BasePopup.ResourceType.NONE;
        args.firstButtonArg = null;
        args.firstButtonClickHandler = EndBattle;
        args.firstButtonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Popup_Confirm);
        args.secondButtonArg = null;
        args.secondButtonClickHandler = DequeuePopup;
        args.secondButtonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Popup_Cancel);
        args.closeButtonArg = null;
        args.closeButtonClilckHandler = DequeuePopup;
        // Passed through to the popup unchanged; its effect is handled inside the popup code.
        args.dontApplyTargetFrame = true;
        PopupManager.instance.Enqueue<TwoButtonPopup>(args, BasePopup.PopupType.NORMAL);
	}

	/// <summary>
	/// Hides the end-battle button so the player cannot trigger a second retreat, then tells the
	/// mission controller to retreat.
	/// </summary>
	protected virtual void EndBattle(object args)
	{
		endBattleButtonGo.SetActive(false);
		Main.instance.defenseMissionController.Retreat();
	}

	void DequeuePopup(object arg)
	{
        PopupManager.instance.Dequeue();
		endBattleButtonGo.SetActive(true);
	}

    /// <summary>
    /// Each frame this does two jobs: it turns a tap into a skill cast while a hero is aiming, and
    /// it refreshes every visible cooldown overlay.
    /// </summary>
    public virtual void Update()
    {
        if (Main.instance.defenseMissionController.heroObjectsInHeroTemple.Count != 0 && currentHero != null && currentHero.isHeroSkillInputMode)
        {
            if (JGUI.instance.fingerInputs.Count > 0)
            {
                // Only the first enumerated finger input is considered, so multi-touch taps beyond
                // the first are ignored here.
                _fingerInput = JGUI.instance.fingerInputs.ElementAt(0).Value;

                if (_fingerInput.touchPhase == TouchPhase.Ended && !_fingerInput.isDragging && isPressedSkillButton)
                {
                    // The tap must land on the map square from 0 to 44 on x and on negated z. For
                    // example, a hit at (10, 0, -20) passes, but (10, 0, 5) gives -z = -5 and is
                    // rejected. The early return keeps input mode on and also skips this frame's
                    // cooldown refresh.
                    if (_fingerInput.currentRayhitPosition.x < 0f || _fingerInput.currentRayhitPosition.x >= 44f ||
                        -_fingerInput.currentRayhitPosition.z < 0f || -_fingerInput.currentRayhitPosition.z >= 44f)
                    {
                        return;
                    }

                    currentHero.compHeroObject.UseActiveSkill(_fingerInput.currentRayhitPosition);
                    currentHero.isHeroSkillInputMode = false;

                    ShowSkillButton(currentHero.id, false);

                    Main.instance.quarterMapSubController.ShakeCamera();

                    // Any existing timer for this hero is removed before adding, so each hero has
                    // at most one cooldown timer.
                    string key = GetSkillTimerKey(currentHero.id);
                    if (TimerManager.instance.IsTimerExist(key))
                    {
                        TimerManager.instance.RemoveTimerItem(key);
                    }
                    // The table cooldown is in seconds and the timer takes milliseconds, so 12.5
                    // becomes 12500; OnSkillCoolTime fires when it runs out.
                    TimerManager.instance.AddTimerItem(TimerManager.TimerType.LocalGameTime, key, OnSkillCoolTime, currentHero, (long)(currentHero.currentHeroActiveSkillTable.coolTime * 1000));
                }
            }
        }

        for (int i = 0; i < skillCooltimeImage.Length; i++)
        {
            if (skillCooltimeImage[i].gameObject.activeSelf)
            {
                // Fill is remaining over total: with a coolTime of 20 the total is 20000, and 5000
                // left gives a fill of 0.25.
                long tableTime = (long)Main.instance.defenseMissionController.heroObjectsInHeroTemple[i].currentHeroActiveSkillTable.coolTime * 1000;
                long remainTime = TimerManager.instance.GetRemainingTime(GetSkillTimerKey(Main.instance.defenseMissionController.heroObjectsInHeroTemple[i].id));
                if (remainTime > 0)
                {
                    skillCooltimeImage[i].fillAmount = (float)remainTime / (float)tableTime;
                    skillCooltimeLabels[i].gameObject.SetActive(true);
                    skillCooltimeLabels[i].text = JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(remainTime);
                }
                else
                {
                    // When time has run out, the overlay and label go away, the skill button's
                    // Animator resumes, and the slot's ready effect is shown.
                    skillCooltimeImage[i].gameObject.SetActive(false);
                    skillButton[i].GetComponent<Animator>().enabled = true;

					cooltimeEffects[i].SetActive(true);

                    skillCooltimeLabels[i].gameObject.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Timer callback: the button is shown again only while this HUD is active, and only when the
    /// argument really is a hero object.
    /// </summary>
    void OnSkillCoolTime(object arg)
    {
        if (this.gameObject != null && this.gameObject.activeSelf)
        {
            Player.Hero.HeroObject hero = arg as Player.Hero.HeroObject;
            if (hero != null)
            {
                ShowSkillButton(hero.id, true);
            }
        }
    }

    /// <summary>
    /// Used when the skill was fired elsewhere. It leaves aiming mode, unpresses the button,
    /// restarts the hero's timer and shows the cooldown overlay.
    /// </summary>
    public virtual void OnUsedHeroSkill()
    {
        if (currentHero == null)
        {
            return;
        }

        currentHero.isHeroSkillInputMode = false;

        IsPressActiveSkill(false);
        string key = GetSkillTimerKey(currentHero.id);
        if (TimerManager.instance.IsTimerExist(key))
        {
            TimerManager.instance.RemoveTimerItem(key);
        }
        TimerManager.instance.AddTimerItem(TimerManager.TimerType.LocalGameTime, key, OnSkillCoolTime, currentHero, (long)(currentHero.currentHeroActiveSkillTable.coolTime * 1000));
        StartSkillCoolTime(currentHero.id);
    }

    /// <summary>
    /// The overlay is shown only when both the hero's overlay and its timer exist. The parent
    /// Animator is paused here and re-enabled by Update once the remaining time reaches zero.
    /// </summary>
    public void StartSkillCoolTime(string heroId)
    {
        // Cool Time Icon
        if (heroSkillCooltimeImagesDic.ContainsKey(heroId) && TimerManager.instance.IsTimerExist(GetSkillTimerKey(heroId)))
        {
            heroSkillCooltimeImagesDic[heroId].gameObject.SetActive(true);
            heroSkillCooltimeImagesDic[heroId].transform.parent.GetComponent<Animator>().enabled = false; // parent is skill button
        }
    }

    /// <summary>
    /// Finds the hero's slot by id and sets that slot's icon from the active skill table. An id not
    /// in the temple falls back to slot 0.
    /// </summary>
    public void ChangeActiveSkillButton(Hero.HeroObject heroObject)
    {
        if (heroObject == null)
        {
            return;
        }

        int heroNumber = 0;
        List<Hero.HeroObject> heroObjects = Main.instance.defenseMissionController.heroObjectsInHeroTemple;
        for (int i = 0; i < heroObjects.Count; i++)
        {
            if (heroObject.id == heroObjects[i].id)
            {
                heroNumber = i;
                break;
            }
        }
        skillIconTexture[heroNumber].mainTexture = heroObject.currentHeroActiveSkillTable.iconTexture;
        skillIconTexture[heroNumber].transform.localPosition = new Vector3(0f, 0f, -1f);
        skillIconTexture[heroNumber].MakePixelPerfect();
	}



    /// <summary>
    /// Matches the hero by the id bound to each deploy button. It puts the skill button 126 units
    /// above that button and slightly in front of it, clears any selection ring, then shows or
    /// hides it.
    /// </summary>
    public void ShowSkillButton(string heroObjectId, bool bShow)
    {
        for (int i = 0; i < Main.instance.defenseMissionController.heroObjectsInHeroTemple.Count; i++)
        {
            if (heroDeployButtons[i].currentHeroObject.id == heroObjectId)
            {
                skillButton[i].transform.localPosition =
                    new Vector3(heroDeployButtons[i].transform.localPosition.x,
                                heroDeployButtons[i].transform.localPosition.y + 126f, -0.5f);
                if (skillButton[i].transform.FindChild("SelectedRing") != null)
                {
                    skillButton[i].transform.FindChild("SelectedRing").gameObject.SetActive(false);
                }
                skillButton[i].gameObject.SetActive(bShow);
                break;
            }
        }
    }

    /// <summary>
    /// Hides the hero's skill button, drops aiming mode if that hero was the current one, and
    /// cancels its cooldown timer, so no callback shows the button again.
    /// </summary>
    public void DeactiveSkillButton(string heroObjectId)
    {
        for (int i = 0; i < Main.instance.defenseMissionController.heroObjectsInHeroTemple.Count; i++)
        {
            if (heroObjectId == Main.instance.defenseMissionController.heroObjectsInHeroTemple[i].id)
            {
                skillButton[i].gameObject.SetActive(false);
                if (currentHero != null)
                {
                    if (currentHero.id == heroObjectId)
                    {
                        currentHero.isHeroSkillInputMode = false;
                        currentHero = null;
                    }
                }
                string key = GetSkillTimerKey(heroObjectId);
                if (TimerManager.instance.IsTimerExist(key))
                {
                    TimerManager.instance.RemoveTimerItem(key);
                }
                break;
            }
        }
    }

    /// <summary>
    /// There is no break, so every slot whose hero matches the id is marked dead.
    /// </summary>
    public void SetHeroDeadImage(string heroId)
    {
        for (int i = 0; i < Main.instance.defenseMissionController.heroObjectsInHeroTemple.Count; i++)
        {
            if (heroId == Main.instance.defenseMissionController.heroObjectsInHeroTemple[i].id)
            {
                heroDeadImages[i].SetActive(true);
            }
        }
    }

    /// <summary>
    /// currentHero is set before the cooldown check, so a click on a cooling skill still changes
    /// the current hero even though aiming does not start.
    /// </summary>
    private void OnClickActiveSkill(int heroIndex)
    {        
        currentHero = Main.instance.defenseMissionController.heroObjectsInHeroTemple[heroIndex];
        if (TimerManager.instance.IsTimerExist(GetSkillTimerKey(currentHero.id)))
        {
            return;
        }

        currentHero.isHeroSkillInputMode = true;

        // Other skill buttons are reset to the normal sprite, so only the clicked one looks
        // pressed.
        for (int i = 0; i < Main.instance.defenseMissionController.heroObjectsInHeroTemple.Count; i++)
        {
            if (i != heroIndex)
            {
                skillButton[i].target.spriteName = BUTTON_NAME;
                skillButton[i].normalSprite = skillButton[i].hoverSprite = skillButton[i].pressedSprite = BUTTON_NAME;
            }
        }
        for (int i = 0; i < Main.instance.defenseMissionController.heroObjectsInHeroTemple.Count; i++)
        {
            if (Main.instance.defenseMissionController.heroObjectsInHeroTemple[i].compHeroObject != null)
            {
                Main.instance.defenseMissionController.heroObjectsInHeroTemple[i].compHeroObject.HideSkillInfo();
            }
        }

        currentHero.compHeroObject.ShowSkillInfo();

        // UI
        _pressedSkillButton = skillButton[heroIndex];

        IsPressActiveSkill(true);
    }

    /// <summary>
    /// Pressing also calls OnDeployButtonClick with NONE and the regular flag. That unpresses every
    /// troop button and sets the controller back to regular troops, so a skill and a troop are
    /// never selected together.
    /// </summary>
    public void IsPressActiveSkill(bool pressed)
    {
        this.isPressedSkillButton = pressed;

        if (pressed == true)
        {
            OnDeployButtonClick(TroopType.NONE, false);
        }
        if (currentHero != null)
        {
            currentHero.isHeroSkillInputMode = pressed;
        }
    }

    /// <summary>
    /// Timer key shared by every method that starts, checks or cancels a hero's cooldown.
    /// </summary>
    public string GetSkillTimerKey(string heroId)
    {
        return "SkillCoolTime_" + heroId;
    }

    /// <summary>
    /// Resets the pooled buttons, then fills one regular button per entry in troopCounts and one
    /// preset button per preset troop type that still has units.
    /// </summary>
    void CreateTroopDeployUI()
    {
        _deployButtons.Clear();
        _presetDeploybuttons.Clear();

        InitDeployButtons();

        // Create disposable uiElements
        int deployTroopsNum = 0;
        foreach (var troopCount in Main.instance.defenseMissionController.troopCounts)
        {
            _troopTypes.Add(troopCount.Key);

            AttackDeployButton attackDeployButton = null;

            // A lone trojan horse or donation troop takes its level from the matching cached
            // building; every other troop uses troopLevels.
            if (troopCount.Key == TroopType.TROJANHORSE && troopCount.Value == 1)
            {
                attackDeployButton = CreateDeployButton(troopCount.Key, troopCount.Value, Main.instance.defenseMissionController.myPlayerData.bgData.cachedTrojanHorse.bgProductTable.level, false);
            }
            else if (troopCount.Key == TroopType.DONATION && troopCount.Value == 1)
            {
                attackDeployButton = CreateDeployButton(troopCount.Key, troopCount.Value, Main.instance.defenseMissionController.myPlayerData.bgData.cachedGuildHall.bgProductTable.level, false);
            }
            else
            {
                attackDeployButton = CreateDeployButton(troopCount.Key, troopCount.Value, Main.instance.defenseMissionController.troopLevels[troopCount.Key], false);
            }

            if (attackDeployButton != null)
            {
                deployTroopsNum++;
                _deployButtons.Add(troopCount.Key, attackDeployButton);
                attackDeployButton.isPressed = false;
            }
        }

        // Create Preset Troops Deploy Buttons
        TroopType prevPresetTroopType = TroopType.NONE;
        foreach (TroopObject troopObj in Main.instance.defenseMissionController.presetTroopObjects)
        {
            AttackDeployButton attackDeployButton = null;
            if (troopObj.troopType != prevPresetTroopType)
            {
                prevPresetTroopType = troopObj.troopType;
                _presetTroopTypes.Add(prevPresetTroopType);
            }
            else
            {
                continue;
            }
            // A preset type with no units left gets no button, but it stays in _presetTroopTypes,
            // where UpdateTroopUI skips it because TryGetValue fails.
            var troopCountForDeploydButton = Main.instance.defenseMissionController.GetTroopObjectCount(prevPresetTroopType, true);
            if (troopCountForDeploydButton == 0)
            {
            }
            else
            {
                TroopObject createdTroopObject = troopObj;
                int level = createdTroopObject.troopProductTable.level;
                attackDeployButton = CreateDeployButton(prevPresetTroopType, troopCountForDeploydButton, level, true);

                if (attackDeployButton != null)
                {
                    _presetDeploybuttons.Add(prevPresetTroopType, attackDeployButton);
                    attackDeployButton.isPressed = false;
                }
            }
        }

        // Called after all buttons exist, so it can preselect the first active regular button.
        ArrangeDeployButtons(deployTroopsNum);
    }

    /// <summary>
    /// Pushes live unit counts from the mission controller into every built button, regular and
    /// preset alike.
    /// </summary>
    public void UpdateTroopUI()
    {
        foreach (TroopType troopType in _troopTypes)
        {
            AttackDeployButton uiButton;
            if (_deployButtons.TryGetValue(troopType, out uiButton))
            {
                uiButton.UpdateTroopCount(Main.instance.defenseMissionController.GetTroopObjectCount(troopType, false));
            }
        }

        foreach (TroopType troopType in _presetTroopTypes)
        {
            AttackDeployButton uiButton = null;
            if (_presetDeploybuttons.TryGetValue(troopType, out uiButton))
            {
                uiButton.UpdateTroopCount(Main.instance.defenseMissionController.GetTroopObjectCount(troopType, true));
            }
        }
    }

    /// <summary>
    /// Every pooled button is reset with a zero count, so buttons not rebuilt by CreateDeployButton
    /// carry no count from an earlier setup.
    /// </summary>
    public void InitDeployButtons()
    {
        foreach (AttackDeployButton attackDeployButton in defenseDeploybuttons)
        {
            attackDeployButton.Init(0, 0, false, null);
        }

        foreach (AttackDeployButton attackDeployButton in defenseDeploybuttonsForPreset)
        {
            attackDeployButton.Init(0, 0, true, null);
        }

    }

    /// <summary>
    /// Picks the pooled button at the troop type's enum index and returns it only when its Init
    /// accepts the count and level; otherwise it returns null and no button is recorded.
    /// </summary>
    public AttackDeployButton CreateDeployButton(TroopType deployTroopType, int troopCount, int level, bool isPresetTroop)
    {

        if (isPresetTroop)
        {
            if (defenseDeploybuttonsForPreset[(int)deployTroopType].Init(troopCount, level, isPresetTroop, null) == false)
            {
                return null;
            };
            return defenseDeploybuttonsForPreset[(int)deployTroopType];
        }
        else
        {
            if (defenseDeploybuttons[(int)deployTroopType].Init(troopCount, level, isPresetTroop, null) == false)
            {
               return null;
            };
            return defenseDeploybuttons[(int)deployTroopType];
        }
    }

    /// <summary>
    /// Requests a grid relayout, then selects the first active regular button and makes its troop
    /// type the current deploy choice.
    /// </summary>
    public void ArrangeDeployButtons(int troopDeployButtonCount)
    {
        deploybuttonsUiGrid.repositionNow = true;
        for (int i = 0; i < defenseDeploybuttons.Count; i++)
        {
            if (defenseDeploybuttons[i].gameObject.activeSelf)
            {
                deployTroopType = defenseDeploybuttons[i].deployTroopType;
                deployProductType = Product.ProductType.TROOP;

                defenseDeploybuttons[i].isPressed = true;
                break;
            }

        }
    }

    /// <summary>
    /// Waits one frame before positioning. For example, with a bottomRightAnchor x of 480 and a
    /// troop list x of 350, screenRightEnd is 960 - 350 = 610. With a troopBarLeft x of -100 and a
    /// clip softness of 20, the clip centre is (610 - 100) / 2 = 255 and the width is 610 + 100 +
    /// 20 = 730.
    /// </summary>
    protected IEnumerator WaitForRefresh()
    {
        yield return null;

        int heroCount = Main.instance.defenseMissionController.heroObjectsInHeroTemple.Count;

        if (heroCount > 0)
        {
            float gridSize = -heroGrid.cellWidth;
            heroList.transform.localPosition = new Vector3(gridSize*0.5f + (heroCount-1) * gridSize, heroList.transform.localPosition.y, heroList.transform.localPosition.z);
            troopList.transform.localPosition = new Vector3(heroList.transform.localPosition.x + 600f, troopList.transform.localPosition.y, troopList.transform.localPosition.z);
            troopListPanel.transform.localPosition = new Vector3(0f, 0f, -1f);
            screenRightEnd = bottomRightAnchor.localPosition.x * 2f - (troopList.transform.localPosition.x);
            troopListPanel.clipRange = new Vector4((screenRightEnd+troopBarLeft.localPosition.x)/2f, 0f, screenRightEnd - troopBarLeft.localPosition.x + troopListPanel.clipSoftness.x, 0f);
        }
        else
        {
            heroList.gameObject.SetActive(false);
            // With no heroes, the troop strip moves to a fixed x instead of following the hero
            // list.
            troopList.transform.localPosition = new Vector3(493.5f, troopList.transform.localPosition.y, troopList.transform.localPosition.z);
            troopListPanel.transform.localPosition = new Vector3(0f, 0f, -1f);
            screenRightEnd = bottomRightAnchor.localPosition.x * 2f - (troopList.transform.localPosition.x);
            troopListPanel.clipRange = new Vector4((screenRightEnd + troopBarLeft.localPosition.x) / 2f, 0f, screenRightEnd - troopBarLeft.localPosition.x + troopListPanel.clipSoftness.x, 0f);
        }

    }

    /// <summary>
    /// Switches the controller between preset and regular troops to match the clicked button. It
    /// unpresses every other button in that group and all buttons in the other group, then updates
    /// the deploy choice.
    /// </summary>
    public void OnDeployButtonClick(TroopType selectedButtonTroopType, bool isPresetTroop)
    {
        if (isPresetTroop != Main.instance.defenseMissionController.isPresetTroop)
        {
            Main.instance.defenseMissionController.isPresetTroop = isPresetTroop;
        }

        // IsPressed false
        foreach (var uiButton in isPresetTroop == true ? _presetDeploybuttons.Values : _deployButtons.Values)
        {
            if (uiButton.deployTroopType != selectedButtonTroopType)
            {
                uiButton.isPressed = false;
            }
        }

        foreach (var uiButton in isPresetTroop == false ? _presetDeploybuttons.Values : _deployButtons.Values)
        {
            uiButton.isPressed = false;
        }

        // A HERO selection leaves the current deploy choice untouched.
        if (selectedButtonTroopType != TroopType.HERO)
        {
            var count = Main.instance.defenseMissionController.GetTroopObjectCount(selectedButtonTroopType, isPresetTroop);
            // Only a type with units left becomes the deploy choice, and choosing it cancels any
            // pressed skill; an empty type clears the choice.
            if (count > 0)
            {
                deployProductType = Product.ProductType.TROOP;
                deployTroopType = selectedButtonTroopType;

                IsPressActiveSkill(false);
            }
            else
            {
                deployProductType = Product.ProductType.NONE;
                deployTroopType = TroopType.NONE;
            }
        }
    }

    /// <summary>
    /// These three clear the ready effect that Update turned on when the cooldown for slot 0, 1 or
    /// 2 ended.
    /// </summary>
    private void DisableFirstHeroCooltimeEffect()
    {
        cooltimeEffects[0].SetActive(false);
    }

    private void DisableSecondHeroCooltimeEffect()
    {
        cooltimeEffects[1].SetActive(false);
    }

    private void DisableThirdHeroCooltimeEffect()
    {
        cooltimeEffects[2].SetActive(false);
    }

    /// <summary>
    /// Entry points for the three skill buttons, passing a fixed slot index of 0, 1 or 2.
    /// </summary>
    public void OnClickFirstHeroSkill()
    {
		OnClickActiveSkill(0);
    }

    public void OnClickSecondHeroSkill()
    {
		OnClickActiveSkill(1);
    }

    public void OnClickThirdHeroSkill()
    {
		OnClickActiveSkill(2);
    }

    #endregion BaseDefenseHudFunction

    /// <summary>
    /// Subclasses receive the finished wave's table and a callback that starts the next wave.
    /// </summary>
    public abstract void OnWaveEnd(Player.Mission.DefenseMissionWave waveTable, StartNextWaveDelegate startNextWaveCallback);
    public abstract void OnWaveChanged(Player.Mission.DefenseMissionWave waveTable);
    public abstract void OnTroopInfoChanged(int aliveAttackerTroopCount);
    public abstract void OnHeroKilled(Player.Hero.HeroObject hero);
	/// <summary>
	/// Callback type that starts the next wave, as passed to OnWaveEnd.
	/// </summary>
	public delegate void StartNextWaveDelegate();
}
