/*
 * Drives the guild war attack HUD from the state on Main.instance.guildAttackController. Init runs
 * on Start and on each later re-enable: it binds every hero in heroObjectsInHeroTemple to the
 * deploy button at the same index, lets WaitForRefresh lay out the hero and troop lists, then
 * fires onInitFinishedHandler and takes the back button. The hero button, skill button, dead image
 * and skill icon lists are indexed in parallel with that hero list. A skill click goes
 * OnClickActiveSkill, IsPressActiveSkill, isPressedSkillButton setter; a battle start goes popup,
 * network request, response, EnterAttackMode.
 */
using UnityEngine;
using System.Collections;
using Player.Guild;
using System.Collections.Generic;
using Player.Hero;
using Player.Skill;

public class GuildAttackHud : Hud
{
    /// <summary>
    /// Pressed and normal base sprites swapped onto a hero skill button to show whether its skill
    /// is selected.
    /// </summary>
    const string BUTTON_PRESSED_NAME = "HudIcon_Medium_Base_pressed";
    const string BUTTON_NAME = "HudIcon_Medium_Base_normal";

	public GameObject myInfo;
	public GameObject enemyInfo;
	public GameObject speedUpButton;
    public Transform bottomRightAnchor;
    public Transform troopBarLeft;
	/// <summary>
	/// Set in WaitForRefresh and used there to size the troop list clip range.
	/// </summary>
	private float screenRightEnd;

	//UIHeroButton
	public GameObject endBattleButtonGo;
    public GameObject skillInfoGo;
    public UILabel skillNameLabel;
    public UILabel skillDescLabel;
    public UITexture skillInfoTexture;
    /// <summary>
    /// Index i holds the button for heroObjectsInHeroTemple[i]; Update, ShowSkillButtons and Init
    /// rely on that pairing.
    /// </summary>
    public List<AttackDeployButton> heroDeployButtons = new List<AttackDeployButton>();
    public GameObject heroList;
    public UIGrid heroGrid;
    public List<UIImageButton> heroSkillButtons = new List<UIImageButton>();
    public UISprite heroButtonBackground;
    /// <summary>
    /// Last skill button clicked, set in OnClickActiveSkill; until then the isPressedSkillButton
    /// setter does nothing.
    /// </summary>
    private UIImageButton _pressedSkillButton;
    public List<UITexture> skillIconSprite = new List<UITexture>();
    public GameObject[] heroDeadImages;
	
	//UIAttackButton
    public GameObject troopList;

	public List<AttackDeployButton> attackDeploybuttons;
	public List<AttackDeployButton> attackDeploybuttonsForPreset;
	public UIGrid troopDeploybuttonsUiGrid;
    public UIPanel troopListPanel;

	public UILabel destroyedRateLabel;
	public UISlider destroyedRateBar;
    public UILabel remainTimeLabel;
    public UILabel remainTimeStateLabel;
    public UILabel remainReconTimeLabel;
    public UILabel remainReconTimeStateLabel;
    public UILabel remainReconDesc;

	public GameObject normalUIGo;
	public GameObject attackUIGo;
    public GameObject overallDamageGo;
    public GameObject everyPlayHud;
    public GameObject attackBtnGo;

	/// <summary>
	/// With no pressed button the setter returns before storing the value, so the getter keeps its
	/// old value. Otherwise it clears every ring, writes the chosen sprite name to the target and
	/// all three button states, rescales the target and toggles this button's ring; releasing also
	/// hides the skill info of every hero with a compHeroObject.
	/// </summary>
	public bool isPressedSkillButton 
    {
        get { return _isPressedSkillButton; }
        set 
        {
            if (_pressedSkillButton == null)
            {
                return;
            }
            InitSkillEffect();
            _isPressedSkillButton = value;
            _pressedSkillButton.target.spriteName = value ? BUTTON_PRESSED_NAME : BUTTON_NAME;
            _pressedSkillButton.normalSprite = _pressedSkillButton.hoverSprite = _pressedSkillButton.pressedSprite = value ? BUTTON_PRESSED_NAME : BUTTON_NAME;
            // The target's scale becomes the sprite's outer pixel size, so an outer rect of 80 by
            // 60 gives a local scale of (80, 60, 1).
            Rect rect = _pressedSkillButton.target.atlas.GetSprite(value ? BUTTON_PRESSED_NAME : BUTTON_NAME).outer;
            _pressedSkillButton.target.transform.localScale = new Vector3(rect.width, rect.height, 1);
            _pressedSkillButton.transform.FindChild("SelectedRing").gameObject.SetActive(value);
            if (!value)
            {
                for (int i = 0; i < guildAttackController.heroObjectsInHeroTemple.Count; i++)
                {
                    if (guildAttackController.heroObjectsInHeroTemple[i].compHeroObject != null)
                    {
                        guildAttackController.heroObjectsInHeroTemple[i].compHeroObject.HideSkillInfo();
                    }
                }
            }
        }
    }
    private bool _isPressedSkillButton;
    private UIPanel[] _uiPanels;
    private bool hideHud;
    private GuildAttackController _guildAttackController;
    private bool _isNormalMode;
    private List<AttackDeployButton> _attackDeploybuttons = new List<AttackDeployButton>();

    /// <summary>
    /// Fetched lazily from Main on first use; Init also reassigns it directly on each run.
    /// </summary>
    private GuildAttackController guildAttackController
    {
        get
        {
            if (_guildAttackController == null)
            {
                _guildAttackController = Main.instance.guildAttackController;
            }
            return _guildAttackController;
        }
    }

	public delegate void OnFinishInitialization();
	public OnFinishInitialization onInitFinishedHandler;
    public bool isHeroDeployed = false;
    /// <summary>
    /// Unity calls OnEnable before Start on the first activation, so this flag leaves the first
    /// Init to Start and lets OnEnable handle only later re-enables.
    /// </summary>
    bool _isStarted = false;

    void Start()
    {
        StartCoroutine(Init());
        _isStarted = true;
    }

    void OnEnable()
    {
        if (_isStarted)
        {
            StartCoroutine(Init());
        }
    }

    void Awake()
    {

    }

    void Update()
    {
        // Once a hero is deployed, the matching deploy button gets the gray variant of its current
        // thumbnail: a texture named "abc" loads "hero/texture/abc_Gray". The flag is cleared only
        // on a match, so without one the search repeats each frame.
        if (isHeroDeployed)
        {
            for (int i = 0; i < guildAttackController.heroObjectsInHeroTemple.Count; i++)
            {
                if (guildAttackController.myDeployedHero.id == heroDeployButtons[i].currentHeroObject.id)
                {
                    heroDeployButtons[i].heroThumb.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("hero/texture/" + heroDeployButtons[i].heroThumb.mainTexture.name + "_Gray");
                    isHeroDeployed = false;
                    break;
                }
            }
        }
    }

    public IEnumerator Init()
    {
		_guildAttackController = Main.instance.guildAttackController;
        isHeroDeployed = false;

        // The remaining time labels appear only in the GUILD_ATTACK game mode.
        remainTimeStateLabel.gameObject.SetActive(Main.instance.gameMode == Main.GameModeType.GUILD_ATTACK);
		remainTimeLabel.gameObject.SetActive(Main.instance.gameMode == Main.GameModeType.GUILD_ATTACK);
        endBattleButtonGo.SetActive(true);
        skillInfoGo.SetActive(false);
        
        int heroCount = 0;
        heroCount = guildAttackController.heroObjectsInHeroTemple.Count;
        if (heroCount > 0)
        {
            heroList.gameObject.SetActive(true);
            for (int i = 0; i < heroCount; i++)
            {
                // Each hero slot is reset, bound to its hero, and its dead image cleared, so a
                // re-enable starts from a clean hero row.
                heroDeployButtons[i].GetComponent<AttackDeployButton>().Init(i, 0);
                heroDeployButtons[i].currentHeroObject = guildAttackController.heroObjectsInHeroTemple[i];
                heroDeadImages[i].SetActive(false);
            }            
        }
        // The handler and back button hookup wait until the layout coroutine has finished.
        yield return StartCoroutine(WaitForRefresh());
        if (onInitFinishedHandler != null)
        {
            onInitFinishedHandler();
        }
		Main.instance.backButtonAction = OnClickBackButton;
    }

    public void SortAttackDeploybuttons()
    {

    }

    IEnumerator WaitForRefresh()
    {
        // Waits one frame before reading the anchor and grid positions used for the layout.
        yield return null;
        int heroCount = guildAttackController.heroObjectsInHeroTemple.Count;
        if (heroCount > 0)
        {
            // The hero list is pushed left by half a cell plus one cell per extra hero: with a
            // cell width of 100 and three heroes, x = -50 + 2 * -100 = -250, and the troop list
            // follows at 600 to its right, at 350.
            float gridSize = -heroGrid.cellWidth;
            heroList.transform.localPosition = new Vector3(gridSize * 0.5f + (heroCount - 1) * gridSize, heroList.transform.localPosition.y, heroList.transform.localPosition.z);
            
            troopList.transform.localPosition = new Vector3(heroList.transform.localPosition.x + 600, troopList.transform.localPosition.y, troopList.transform.localPosition.z);
            troopListPanel.transform.localPosition = new Vector3(0, 0, -1);
            // The right edge is twice the anchor x minus the troop list x. The clip centre lies
            // midway between it and troopBarLeft, and the width is their distance plus the soft
            // edge: anchor 500 and list 350 give 650; with troopBarLeft 50 and softness 10 the
            // centre is 350 and the width 610.
            screenRightEnd = bottomRightAnchor.localPosition.x * 2 - troopList.transform.localPosition.x;
            troopListPanel.clipRange = new Vector4((screenRightEnd + troopBarLeft.localPosition.x) * 0.5f, 0, screenRightEnd - troopBarLeft.localPosition.x + troopListPanel.clipSoftness.x, 0);
        }
        else
        {
            // Without heroes the hero row is hidden and the troop list sits at a fixed x; the clip
            // range is then computed the same way.
            heroList.gameObject.SetActive(false);
            troopList.transform.localPosition = new Vector3(493.5f, troopList.transform.localPosition.y, troopList.transform.localPosition.z);
            troopListPanel.transform.localPosition = new Vector3(0, 0, -1);
            screenRightEnd = bottomRightAnchor.localPosition.x * 2 - troopList.transform.localPosition.x;
            troopListPanel.clipRange = new Vector4((screenRightEnd + troopBarLeft.localPosition.x) * 0.5f, 0, screenRightEnd - troopBarLeft.localPosition.x + troopListPanel.clipSoftness.x, 0);
        }
    }

    public void InitAttackUI(bool isNormalMode = true)
    {
		// The attack button is hidden against a fully destroyed base or one's own guild, and
		// otherwise shown only in war status WAR1 or WAR2; this part runs on every call.
		if(Main.instance.myPlayerDataManager.playerData.enemyPlayerData.bgData.destroyedRate == 100 || Main.instance.myPlayerDataManager.playerData.enemyPlayerData.basicData.isMyGuild)
		{
			attackBtnGo.SetActive(false);
		}
		else
		{
			GuildWarStatus warStatus = Main.instance.guildDataManager.guildWarStatus;
			attackBtnGo.SetActive(warStatus == GuildWarStatus.WAR1 || warStatus == GuildWarStatus.WAR2);
		}

        // The layout switch runs only when the mode changes. _isNormalMode starts false, so a
        // first call with false returns here and one with true applies the normal layout.
        if (_isNormalMode == isNormalMode)
            return;
        _isNormalMode = isNormalMode;

        normalUIGo.SetActive(isNormalMode);
        attackUIGo.SetActive(!isNormalMode);		

        // The recording HUD is only switched on here, never off.
        if (everyPlayHud != null && EveryPlayManager.instance.IsRecordingModeEnabled())
		{
			everyPlayHud.SetActive(true);
		}

        speedUpButton.SetActive(!isNormalMode);
        overallDamageGo.SetActive(true);

        InitSkillButton();
        InitSkillEffect();
    }

	public AttackDeployButton CreateHeroDeployButton(int heroNum, bool isPresetTroop, HeroObject heroObject)
    {
		// Reuses the preset button at heroNum instead of creating one; null means its Init
		// returned false.
		if(!heroDeployButtons[heroNum].Init(heroNum, 0, false, heroObject))
        {
            return null;
        }
		return heroDeployButtons[heroNum];
	}

	public AttackDeployButton CreateDeployButton(Player.Troop.TroopType deployTroopType, int troopCount, int level, bool isPresetTroop)
    {
        // Buttons are looked up by casting the troop type to an index, with separate lists for
        // preset and normal troops.
        if (!isPresetTroop)
        {
            if (!attackDeploybuttons[(int)deployTroopType].Init(troopCount, level))
            {
                return null;
            }
            return attackDeploybuttons[(int)deployTroopType];
        }
        else
        {
            if (!attackDeploybuttonsForPreset[(int)deployTroopType].Init(troopCount, level, isPresetTroop))
            {
                return null;
            }
            return attackDeploybuttonsForPreset[(int)deployTroopType];
        }
	}

    /// <summary>
    /// Resets every normal and preset troop button with zero count and level.
    /// </summary>
    public void InitDeployButtons()
    {
        foreach (AttackDeployButton attackDeployButton in attackDeploybuttons)
        {
            attackDeployButton.Init(0, 0);
        }

        foreach (AttackDeployButton attackDeployButton in attackDeploybuttonsForPreset)
		{
            attackDeployButton.Init(0, 0, true);
        }
    }

    public void ArrangeDeployButtons(int troopDeployButtonCount)
    {
        // The grid repositions, then the first active troop button in list order becomes the
        // selected deploy type.
        troopDeploybuttonsUiGrid.repositionNow = true;

        for (int i = 0; i < attackDeploybuttons.Count; i++)
        {
            if (!attackDeploybuttons[i].gameObject.activeSelf)
            {
                continue;
            }
            guildAttackController.SetDeployTroopType(attackDeploybuttons[i].deployTroopType);
            attackDeploybuttons[i].isPressed = true;
            break;
        }
    }

	#region 영웅버튼 클릭 함수
    /// <summary>
    /// Hides each hero's skill button and its ring.
    /// </summary>
    public void InitSkillButton()
    {
        // 스킬버튼 초기화
        for (int i = 0; i < guildAttackController.heroObjectsInHeroTemple.Count; i++)
        {
            heroSkillButtons[i].transform.FindChild("SelectedRing").gameObject.SetActive(false);
            heroSkillButtons[i].gameObject.SetActive(false);
        }
    }
    /// <summary>
    /// Clears only the selection rings and leaves the skill buttons visible.
    /// </summary>
    public void InitSkillEffect()
    {
        for (int i = 0; i < guildAttackController.heroObjectsInHeroTemple.Count; i++)
        {
            heroSkillButtons[i].transform.FindChild("SelectedRing").gameObject.SetActive(false);
        }
    }
	void OnClickActiveSkill(int heroIndex)
    {
        // Other heroes' skill buttons are reset to the normal sprite before the selected hero
        // becomes myDeployedHero.
        for (int i = 0; i < guildAttackController.heroObjectsInHeroTemple.Count; i++)
        {
            if (i != heroIndex)
            {
                heroSkillButtons[i].target.spriteName = BUTTON_NAME;
                heroSkillButtons[i].normalSprite = heroSkillButtons[i].hoverSprite = heroSkillButtons[i].pressedSprite = BUTTON_NAME;
            }
        }
        Player.Hero.HeroObject heroObject = guildAttackController.heroObjectsInHeroTemple[heroIndex];
        guildAttackController.myDeployedHero = heroObject;
        guildAttackController.SetHeroSelectEffect(heroObject, true);
        // Every hero's skill info is hidden first, so only the selected hero's info is left
        // showing.
        for (int i = 0; i < guildAttackController.heroObjectsInHeroTemple.Count; i++)
        {
            if (guildAttackController.heroObjectsInHeroTemple[i].compHeroObject != null)
            {
                guildAttackController.heroObjectsInHeroTemple[i].compHeroObject.HideSkillInfo();
            }
        }
        guildAttackController.myDeployedHero.compHeroObject.ShowSkillInfo();
        // The pressed button must be stored before IsPressActiveSkill, since the
        // isPressedSkillButton setter ignores writes while it is null.
        _pressedSkillButton = heroSkillButtons[heroIndex];
        IsPressActiveSkill(true, heroIndex);

        if (heroObject.currentHeroActiveSkillTable != null)
        {
            heroObject.UpdateSkillInfo();
            SkillCommonTable skillTable = heroObject.currentHeroActiveSkillTable;
            string texturePath = skillTable.texturePath;
            skillInfoTexture.mainTexture = ResourceManager.instance.LoadResource<Texture2D>(texturePath);
            // A skill named "Fire" at level 3 shows as "Fire (Lv3)".
            skillNameLabel.text = string.Format("{0} (Lv{1})", skillTable.name, skillTable.level);
            skillDescLabel.text = string.Format("{0}", skillTable.shortDesc);
            // Switching the panel off and on again makes Unity run its disable and enable
            // callbacks even when it was already showing.
            skillInfoGo.SetActive(false);
            skillInfoGo.SetActive(true);
        }
	}
	
    /// <summary>
    /// The three skill handlers map to fixed hero slots 0, 1 and 2.
    /// </summary>
    void OnClickFirstHeroSkill()
    {
        OnClickActiveSkill(0);
    }
	
    void OnClickSecondHeroSkill()
    {
        OnClickActiveSkill(1);
    }
	
    void OnClickThirdHeroSkill()
    {
        OnClickActiveSkill(2);
    }

    public void ShowSkillButtons(string heroId, bool isShow)
    {
        for (int i = 0; i < guildAttackController.heroObjectsInHeroTemple.Count; i++)
        {
            if (heroDeployButtons[i].currentHeroObject.id == heroId)
            {
                // Places the skill button 126 units above its hero's deploy button, at z -0.5.
                heroSkillButtons[i].transform.localPosition = new Vector3(heroDeployButtons[i].transform.localPosition.x, heroDeployButtons[i].transform.localPosition.y + 126, -0.5f);
                heroSkillButtons[i].gameObject.SetActive(isShow);
                // Shown or hidden, the skill button starts unpressed.
                isPressedSkillButton = false;
                break;
            }
        }

    }

    public void ChangeActiveSkillButton(HeroObject heroObject)
    {
        // If no hero id matches, num stays 0 and slot 0's icon is replaced.
        int num = 0;
        List<HeroObject> heroObjects = guildAttackController.heroObjectsInHeroTemple;
        for (int i = 0; i < heroObjects.Count; i++)
        {
            if (heroObject.id == heroObjects[i].id)
            {
                num = i;
                break;
            }
        }

        if (skillIconSprite[num] != null)
        {
            skillIconSprite[num].mainTexture = heroObject.currentHeroActiveSkillTable.iconTexture;
            // The icon is recentred at z -1 and resized to its texture's pixel size.
            skillIconSprite[num].transform.localPosition = new Vector3(0, 0, -1);
            skillIconSprite[num].MakePixelPerfect();
        }
        else
        {

        }
    }

    public void IsPressActiveSkill(bool pressed, int heroIndex)
    {
        // The setter runs first, so the getter read below reflects whatever the setter stored.
        isPressedSkillButton = pressed;
        // Passing TroopType.NONE clears the troop selection while a hero skill is being aimed.
        guildAttackController.OnDeployButtonClick(Player.Troop.TroopType.NONE);
        
        if (isPressedSkillButton)
        {
			guildAttackController.myDeployedHero.isHeroSkillInputMode = true;
        }
        else
        {
			guildAttackController.myDeployedHero.isHeroSkillInputMode = false;
        }
    }

    /// <summary>
    /// Hides the skill button of the first hero whose id matches.
    /// </summary>
    public void DeactiveSkillButton(string heroObjectId)
    {
        for (int i = 0; i < guildAttackController.heroObjectsInHeroTemple.Count; i++)
        {
            if (heroObjectId == guildAttackController.heroObjectsInHeroTemple[i].id)
            {
                heroSkillButtons[i].gameObject.SetActive(false);
                return;
            }
        }
    }

    /// <summary>
    /// Shows the dead image at every index whose hero id matches.
    /// </summary>
    public void SetHeroDeadImage(string heroId)
    {
        for (int i = 0; i < guildAttackController.heroObjectsInHeroTemple.Count; i++)
        {
            if (heroId == guildAttackController.heroObjectsInHeroTemple[i].id)
                heroDeadImages[i].SetActive(true);
        }
    }
    #endregion

    public void OnClickBattleButton()
    {
        // After the recon ends, the map popup is shown instead of the battle confirmation.
        if(guildAttackController.isEndRecon)
        {
            guildAttackController.ShowMoveToGuildWarMapPopup();
            return;
        }
        
        // With no tickets left, an error message shows for 5 seconds and no popup opens.
        if(Main.instance.guildDataManager.currentGuildWarTicketCount <= 0)
        {
            NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ServerError_GuildWarAllUsedTicket), 5f);
            return;
        }

        TwoButtonPopup.InitArguments initArgs = new TwoButtonPopup.InitArguments();

        initArgs.titleText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarHud_StartGuildWarTitle);
        // The description shows the current ticket count.
        initArgs.descText = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarHud_StartGuildWarDesc), Main.instance.guildDataManager.currentGuildWarTicketCount);
        initArgs.resourceType = BasePopup.ResourceType.NONE;
        initArgs.firstButtonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarHud_StartGuildWarYes);
        initArgs.firstButtonClickHandler = ProceedGuildBattle;
        initArgs.firstButtonArg = null;
        initArgs.secondButtonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildWarHud_StartGuildWarNo);
        initArgs.secondButtonClickHandler = CancelGuildBattle;
        initArgs.secondButtonArg = null;

        PopupManager.instance.Enqueue<TwoButtonPopup>(initArgs, BasePopup.PopupType.NORMAL);
    }

    void ProceedGuildBattle(object arg)
    {
        PopupManager.instance.Dequeue();

        // Rechecked because the recon can end while the confirmation popup is open.
        if (guildAttackController.isEndRecon)
        {
            guildAttackController.ShowMoveToGuildWarMapPopup();
            return;
        }

        long forstID = guildAttackController.guildUid;
        int protectorSlot = 0;

        // A protector slot takes priority over a town type; with neither, slot 0 is sent. The enum
        // value is sent as an int.
        if (guildAttackController.guildProtectorSlot != ProtectorSlot.NONE)
        {
            protectorSlot = (int)guildAttackController.guildProtectorSlot;
        }
        else if (guildAttackController.guildTownType != GuildTownType.NONE)
        {
            protectorSlot = (int)guildAttackController.guildTownType;
        }

        NetworkManager.instance.RequestGuildWarAttackStart(forstID, protectorSlot, ResponseGuildWarFortAttackStart);
    }

    void CancelGuildBattle(object arg)
    {
        PopupManager.instance.Dequeue();
    }

    public void ResponseGuildWarFortAttackStart(int errorCode, bool bResult)
    {
        // Membership errors open the guild war error popup; any other nonzero code shows the
        // generic server error message.
        if(errorCode != 0)
        {
            ServerErrorType errorType = (ServerErrorType)errorCode;
            if(errorType == ServerErrorType.GuildWarNonGuildMember || errorType == ServerErrorType.GuildNotInMember)
            {
                Main.instance.guildAttackController.ShowGuildWarErrorPopup();
            }
            else
            {
                NetworkManager.instance.ShowSystemMessageServerError(errorType);
            }
            return;
        }

        // With no error but a false result, the HUD stays as it is.
        if(bResult)
        {
            guildAttackController.EnterAttackMode();
        }
    }

	public void OnClickBackButton()
	{
		// The back button ends the visit in NORMAL state and asks to end the battle in BATTLE
		// state; other states ignore it.
		if(guildAttackController.state == BattleController.StateType.NORMAL)
		{
			guildAttackController.GuildWarAttackVisitEnd();
		}
		else if(guildAttackController.state == BattleController.StateType.BATTLE)
		{
			OnClickEndBattleButton();
		}
	}

    public void OnClickEndBattleButton()
    {
        TwoButtonPopup.InitArguments initArgs = new TwoButtonPopup.InitArguments();

        initArgs.titleText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.EndBattlePopup_Title);
        initArgs.resourceType = BasePopup.ResourceType.NONE;
        initArgs.firstButtonArg = null;
        initArgs.firstButtonClickHandler = RequestEndBattle;
        initArgs.firstButtonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Popup_Confirm);
        initArgs.secondButtonArg = null;
        // Cancel and the close button share DequeuePopup, which also makes sure the end battle
        // button is visible.
        initArgs.secondButtonClickHandler = DequeuePopup;
        initArgs.secondButtonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Popup_Cancel);
        initArgs.closeButtonArg = null;
        initArgs.closeButtonClilckHandler = DequeuePopup;
        initArgs.dontApplyTargetFrame = true;
        initArgs.descText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.EndBattlePopup_Desc);

        PopupManager.instance.Enqueue<TwoButtonPopup>(initArgs, BasePopup.PopupType.NORMAL);
    }

    void RequestEndBattle(object args)
    {
        // The popup is closed before Retreat runs.
        PopupManager.instance.Dequeue();
        
        guildAttackController.Retreat();
    }

    void DequeuePopup(object arg)
    {
        PopupManager.instance.Dequeue();

        if (endBattleButtonGo != null)
        {
            endBattleButtonGo.SetActive(true);
        }
    }
}
