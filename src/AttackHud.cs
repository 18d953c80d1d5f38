/*
 * Drives the battle HUD for attack and attack-mission modes, reading hero, troop and enemy
 * resource state from Main.instance.attackController and the player data manager. Init runs as a
 * coroutine from Start and on every later enable. It binds the hero deploy buttons and lets
 * WaitForRefresh lay out the hero and troop bars a frame later. In attack mode it fires
 * onInitFinishedHandler itself, while in mission mode it leaves that to OnFinishMissionTalking.
 * Hero skill buttons share one selection state: OnClickActiveSkill records _pressedSkillButton and
 * then sets isPressedSkillButton, whose setter swaps sprites and toggles rings. The end-battle
 * button goes through a two-button popup to Retreat on the attack controller.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LocalizationSystem;
using Player.Hero;
using Player.Skill;
using Player.Troop;
using Player;
using Player.Mission;

public class AttackHud : Hud
{
    /// <summary>
    /// Atlas sprite names swapped onto a hero skill button; the setter of isPressedSkillButton also
    /// resizes the button to the chosen sprite's outer rect.
    /// </summary>
    private const string BUTTON_PRESSED_NAME = "HudIcon_Medium_Base_pressed";
    private const string BUTTON_NAME = "HudIcon_Medium_Base_normal";

    public GameObject myInfo;
    public GameObject enemyInfo;
    public UILabel missionTitleLabel;
    public GameObject userInfoGo;
    public GameObject trophyInfoGo;
    public GameObject guildInfoGo;
    public GameObject speedUpButton;
    public Transform bottomRightAnchor;
    public Transform troopBarLeft;
    /// <summary>
    /// Computed in WaitForRefresh as twice the bottom-right anchor's x minus troopList's x, and
    /// used to set the clip range of troopListPanel.
    /// </summary>
    private float screenRightEnd;
    public GameObject nextButton;
    public GameObject missionStartGo;
    public GameObject resourcesBonusNotification;
    public MissionTalking missionTalking;
    public GameObject endBattleButtonGo;
    public GameObject skillInfoGo;
    public UILabel skillNameLabel;
    public UILabel skillDescLabel;
    public UITexture skillInfoTexture;
    public UILabel missionStartTitleLabel;
    public UILabel missionStartDescLabel;
    public UILabel bonusNotificationTitleLabel;
    public UILabel bonusNotificationDescLabel;
    public GameObject feverEffectGo;

    public GameObject heroList;
    public UIGrid heroGrid;
    /// <summary>
    /// Hero-indexed lists: entry i of heroDeployButtons, heroSkillButtons, skillIconSprite and
    /// heroDeadImages belongs to heroObjectsInHeroTemple[i], so each must hold at least as many
    /// entries as there are heroes in the temple.
    /// </summary>
    public List<AttackDeployButton> heroDeployButtons = new List<AttackDeployButton>();
    public List<UIImageButton> heroSkillButtons = new List<UIImageButton>();
    public List<UITexture> skillIconSprite = new List<UITexture>();
    public UISprite heroButtonBackground;
    /// <summary>
    /// Skill button last chosen in OnClickActiveSkill; while it is null the isPressedSkillButton
    /// setter does nothing, not even store the value.
    /// </summary>
    private UIImageButton _pressedSkillButton;
    public bool isPressedSkillButton
    {
        get
        {
            return _isPressedSkillButton;
        }
        // Clears every selected ring first through InitSkillEffect, then applies the pressed or
        // normal sprite to all three button states and to this button's ring, so at most one ring
        // stays lit.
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

            // The target sprite is rescaled to the atlas sprite's outer rect so the widget takes
            // that sprite's own pixel size; for example, a 90 by 90 outer rect sets localScale to
            // (90, 90, 1).
            Rect rect = _pressedSkillButton.target.atlas.GetSprite(value ? BUTTON_PRESSED_NAME : BUTTON_NAME).outer;
            _pressedSkillButton.target.transform.localScale = new Vector3(rect.width, rect.height, 1);
            _pressedSkillButton.transform.FindChild("SelectedRing").gameObject.SetActive(value);
            // Releasing the button also hides the skill info of every hero that has a component
            // object.
            if (!value)
            {
                for (int i = 0; i < Main.instance.attackController.heroObjectsInHeroTemple.Count; i++)
                {
                    if (Main.instance.attackController.heroObjectsInHeroTemple[i].compHeroObject != null)
                    {
                        Main.instance.attackController.heroObjectsInHeroTemple[i].compHeroObject.HideSkillInfo();
                    }
                }
            }
        }
    }
    public GameObject[] heroDeadImages;

    public GameObject troopList;
    /// <summary>
    /// Indexed by (int)Troop.TroopType in CreateDeployButton, so the order of entries must follow
    /// the enum values; the preset list is used instead when isPresetTroop is true.
    /// </summary>
    public List<AttackDeployButton> attackDeploybuttons;
    public List<AttackDeployButton> attackDeploybuttonsForPreset;
    private List<AttackDeployButton> _attackDeploybuttons = new List<AttackDeployButton>();
    public UIGrid deploybuttonsUiGrid;
    public UIPanel troopListPanel;

    public UILabel costLabel;

    public UILabel destroyedRateLabel;
    public UISlider destroyedRateBar;
    public UILabel remainTimeLabel; //분 초
    public UILabel remainTimeStateLabel;

    public GameObject normalUI;
    public GameObject overallDamageGo;
    public GameObject everyPlayHud;

    /// <summary>
    /// Starts false, so the first InitAttackUI() call with its default true applies the layout,
    /// while a first call with false returns at once.
    /// </summary>
    private bool _isNormalMode = false;
    private bool _isPressedSkillButton = false;

    /// <summary>
    /// Update consumes this flag once to gray out the thumbnail of the button whose hero is
    /// myDeployedHero.
    /// </summary>
    public bool isHeroDeployed = false;
    private UIPanel[] _uiPanels;
    private bool hideHud;
    private bool _isStarted;

    public delegate void OnFinishInitialization();
    public OnFinishInitialization onInitFinishedHandler;

    public void SortAttackDeploybuttons()
    {

    }

    public void ControlKeyboard()
    {
    }
    /// <summary>
    /// Unity calls OnEnable before Start on the first activation, so _isStarted keeps Init from
    /// running twice then; later re-enables rerun Init through OnEnable.
    /// </summary>
    private void Start() {
        StartCoroutine(Init());
        _isStarted = true;
    }

    private void OnEnable() {
        if (_isStarted)
        {
            StartCoroutine(Init());
        }
    }

    void Awake()
    {
    }


	// Update is called once per frame
	void Update () {
        // While isHeroDeployed is set, the matching button's thumbnail is replaced by a resource
        // named after its current texture plus "_Gray", and the flag is cleared so the swap
        // happens once; otherwise ControlKeyboard runs every frame.
        if (isHeroDeployed)
        {
            for (int i = 0; i < Main.instance.attackController.heroObjectsInHeroTemple.Count; i++)
            {
                if (Main.instance.attackController.myDeployedHero.id == heroDeployButtons[i].currentHeroObject.id)
                {
                    heroDeployButtons[i].heroThumb.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("hero/texture/" + heroDeployButtons[i].heroThumb.mainTexture.name + "_Gray");
                    isHeroDeployed = false;
                    break;
                }
            }
        }
        else
        {
            ControlKeyboard();
        }

        
	}

    /// <summary>
    /// Yields only in mission mode, for one second before the talking starts, so in attack mode
    /// everything down to costLabel runs in the first coroutine step. Each hero slot is reset with
    /// count 0, bound to its hero object, and has its dead image hidden.
    /// </summary>
    public IEnumerator Init()
    {
        AttackController attackController = Main.instance.attackController;
        int heroCount = attackController.heroObjectsInHeroTemple.Count;

        isHeroDeployed = false;

        remainTimeStateLabel.gameObject.SetActive(Main.instance.gameMode == Main.GameModeType.ATTACK);
        remainTimeLabel.gameObject.SetActive(Main.instance.gameMode == Main.GameModeType.ATTACK);
        endBattleButtonGo.SetActive(true);
        skillInfoGo.SetActive(false);
        missionStartGo.SetActive(false);
        resourcesBonusNotification.SetActive(false);

        if (heroCount > 0)
        {
            heroList.gameObject.SetActive(true);
            for (int i = 0; i < heroCount; i++)
            {
                heroDeployButtons[i].GetComponent<AttackDeployButton>().Init(i, 0, false, null);
                heroDeployButtons[i].currentHeroObject = Main.instance.attackController.heroObjectsInHeroTemple[i];

                heroDeadImages[i].SetActive(false);
            }
        }

        // Layout is left to WaitForRefresh, which waits one frame before reading grid and anchor
        // positions.
        StartCoroutine(WaitForRefresh());



        switch (Main.instance.gameMode)
        {
            case Main.GameModeType.ATTACK:
                // The next-opponent button shows only when revengeBattleId is -1.
                nextButton.SetActive(attackController.revengeBattleId == -1);
                trophyInfoGo.SetActive(true);
                guildInfoGo.SetActive(true);
                userInfoGo.SetActive(true);
              
                missionTitleLabel.gameObject.SetActive(false);

                if (attackController.bonusEventType != BattleController.EventType.NONE)
                {
                    if (attackController.bonusEventType == BattleController.EventType.AttackEndBonus_Resource1Half)
                    {
                        // Remaining plunder is clamped at 0: with 1000 plunderable and 300
                        // plundered gold, gold is 700 and the half bonus shows 350, with the int
                        // cast truncating any fraction.
                        int gold = Mathf.Max(Main.instance.myPlayerDataManager.playerData.enemyPlayerData.bgData.totalPlunderableGold - Main.instance.myPlayerDataManager.playerData.enemyPlayerData.bgData.totalPlunderedGold, 0);
                        int nectar = Mathf.Max(Main.instance.myPlayerDataManager.playerData.enemyPlayerData.bgData.totalPlunderableNectar - Main.instance.myPlayerDataManager.playerData.enemyPlayerData.bgData.totalPlunderedNectar, 0);

                        bonusNotificationDescLabel.gameObject.SetActive(true);
                        bonusNotificationDescLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.AttackStartBonus_ResourcePlus), (int)(gold * 0.5f), (int)(nectar * 0.5f));
                        bonusNotificationTitleLabel.text = LocalizationTable.instance.GetString(LocalizationType.AttackStartBonus_Resource1Half);
                    }
                    else if(attackController.bonusEventType == BattleController.EventType.AttackEndBonus_Resource2)
                    {
                        // Same clamped remainder as above but shown in full, so 700 stays 700.
                        int gold = Mathf.Max(Main.instance.myPlayerDataManager.playerData.enemyPlayerData.bgData.totalPlunderableGold - Main.instance.myPlayerDataManager.playerData.enemyPlayerData.bgData.totalPlunderedGold, 0);
                        int nectar = Mathf.Max(Main.instance.myPlayerDataManager.playerData.enemyPlayerData.bgData.totalPlunderableNectar - Main.instance.myPlayerDataManager.playerData.enemyPlayerData.bgData.totalPlunderedNectar, 0);

                        bonusNotificationDescLabel.gameObject.SetActive(true);
                        bonusNotificationDescLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.AttackStartBonus_ResourcePlus), gold, nectar);
                        bonusNotificationTitleLabel.text = LocalizationTable.instance.GetString(LocalizationType.AttackStartBonus_Resource2);
                    }
                    else
                    {
                        // Other event types use their enum name as the localization key and show
                        // no description.
                        bonusNotificationTitleLabel.text = LocalizationTable.instance.GetString(attackController.bonusEventType.ToString());
                        bonusNotificationDescLabel.gameObject.SetActive(false);
                    }

                    resourcesBonusNotification.SetActive(true);
                }

                // In attack mode the finished handler fires here, in the same step as the rest of
                // Init.
                if (onInitFinishedHandler != null)
                    onInitFinishedHandler();

                Main.instance.backButtonAction = OnClickEndBattleButton;

                break;
            case Main.GameModeType.ATTACK_MISSION:
                // The as cast yields null for any other table type, so the lines below need
                // currentMissionTable to be a MissionInfoTable.
                MissionInfoTable currentMissionInfoTable = Main.instance.attackController.currentMissionTable as MissionInfoTable;

                nextButton.SetActive(false);
                trophyInfoGo.SetActive(false);
                userInfoGo.SetActive(false);
                guildInfoGo.SetActive(false);
                missionTitleLabel.gameObject.SetActive(true);
                missionTitleLabel.text = currentMissionInfoTable.missionTitle;

                // 미션은 King Mission을 제외한 나머지 미션부터 나옴. 1번, 2번 미션은 전투 시작하면서 나옴.
                if ((currentMissionInfoTable.id != "101") && 
                    (currentMissionInfoTable.id != "102"))
                {
                    // Titles are filled before the one-second wait; missionStartGo, which holds
                    // them, is shown later by OnFinishMissionTalking.
                    missionStartTitleLabel.text = currentMissionInfoTable.missionTitle;
                    missionStartDescLabel.text = currentMissionInfoTable.descSubTitle;
                    yield return new WaitForSeconds(1.0f);

                    // The callback is attached before StartMissionTalking so it is in place when
                    // the talk ends.
                    missionTalking.onFinishedMissionTalking = OnFinishMissionTalking;
                    missionTalking.StartMissionTalking(currentMissionInfoTable.missionTalkingList);
                }

                break;
        }

        
        // The fever effect shows only when the player's feverMode flag is set and the mode is
        // neither attack mission nor defense mission.
        if (Main.instance.myPlayerDataManager.playerData.basicData.feverMode && Main.instance.gameMode != Main.GameModeType.ATTACK_MISSION && Main.instance.gameMode != Main.GameModeType.DEFENSE_MISSION)
        {
            feverEffectGo.SetActive(true);
        }
        else
        {
            feverEffectGo.SetActive(false);
        }
        
        // costLabel shows the town hall product value, the same amount OnClickNextButton requires
        // in gold.
        costLabel.text = Main.instance.myPlayerDataManager.playerData.bgData.cachedBgTownHall.bgProductTable.produce.ToString();
    }

    /// <summary>
    /// Shows missionStartGo only in attack-mission mode and only when a finished handler is
    /// attached, then fires that handler; the back button is bound to the end-battle flow either
    /// way.
    /// </summary>
    private void OnFinishMissionTalking()
    {
        if (onInitFinishedHandler != null)
        {
            if(Main.instance.gameMode == Main.GameModeType.ATTACK_MISSION)
            {
                missionStartGo.SetActive(true);
            }

            onInitFinishedHandler();
        }

        Main.instance.backButtonAction = OnClickEndBattleButton;
    }

    IEnumerator WaitForRefresh()
    {
        yield return null;
        int heroCount = Main.instance.attackController.heroObjectsInHeroTemple.Count; ;
        if (heroCount > 0)
        {
            // cellWidth is negated so heroes stack leftward: with cellWidth 100 and three heroes
            // the list sits at -50 + 2 * -100 = -250, and the troop list 600 units to its right at
            // 350.
            float gridSize = -heroGrid.cellWidth;
            heroList.transform.localPosition = new Vector3(gridSize * 0.5f + ((heroCount - 1) * gridSize), heroList.transform.localPosition.y, heroList.transform.localPosition.z);
            troopList.transform.localPosition = new Vector3(heroList.transform.localPosition.x + 600f, troopList.transform.localPosition.y, troopList.transform.localPosition.z);
            troopListPanel.transform.localPosition = new Vector3(0f, 0f, -1f);
        }
        else
        {
            // With no heroes the hero list is hidden and the troop list gets a fixed x instead.
            heroList.gameObject.SetActive(false);
            troopList.transform.localPosition = new Vector3(678f-184.5f, troopList.transform.localPosition.y, troopList.transform.localPosition.z);
            troopListPanel.transform.localPosition = new Vector3(0f, 0f, -1f);
        }

        // For example, an anchor x of 500 and a troop list x of 200 give screenRightEnd 800; with
        // troopBarLeft x at 0, the clip center is 400 and its width is 800 plus the horizontal
        // clip softness.
        screenRightEnd = (bottomRightAnchor.localPosition.x * 2) - troopList.transform.localPosition.x;
        troopListPanel.clipRange = new Vector4((screenRightEnd + troopBarLeft.localPosition.x) / 2, 0, (screenRightEnd - troopBarLeft.localPosition.x) + troopListPanel.clipSoftness.x, 0);
    }

    /// <summary>
    /// Refreshes to another opponent only when total gold is at least the town hall product value;
    /// otherwise a need-gold system message shows for 5 seconds.
    /// </summary>
    public void OnClickNextButton()
    {
        if (Main.instance.myPlayerDataManager.playerData.bgData.totalGold >= Main.instance.myPlayerDataManager.playerData.bgData.cachedBgTownHall.bgProductTable.produce)
        {
            Main.instance.attackController.Refresh(null);
        }
        else
        {
            NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_NeedGold), 5f);
        }
    }


    /// <summary>
    /// Returns early when the mode is unchanged; otherwise it shows normalUI and the speed-up
    /// button opposite to each other, shows the recording HUD when recording mode is enabled, and
    /// resets the skill buttons and rings.
    /// </summary>
    public void InitAttackUI(bool isNormalMode = true)
    {
        if(_isNormalMode == isNormalMode)
            return;
        
        _isNormalMode = isNormalMode;
        
        normalUI.SetActive(isNormalMode);

        if (everyPlayHud != null && EveryPlayManager.instance.IsRecordingModeEnabled())
        {
            everyPlayHud.SetActive(true);
        }

        speedUpButton.SetActive(!isNormalMode);

        overallDamageGo.SetActive(true);

        InitSkillButton();
        InitSkillEffect();
    }

    /// <summary>
    /// Returns null when the slot button's Init reports failure, otherwise the button for that hero
    /// slot.
    /// </summary>
    public AttackDeployButton CreateHeroDeployButton(int heroNum, bool isPresetTroop, Player.Hero.HeroObject heroObject)
    {
        if (heroDeployButtons[heroNum].Init(heroNum, 0, false, heroObject) == false)
        {
            return null;
        }

        return heroDeployButtons[heroNum];
    }

    /// <summary>
    /// Both branches return null on a failed Init; preset troops use the preset list and others the
    /// regular list, each indexed by the troop type's enum value.
    /// </summary>
    public AttackDeployButton CreateDeployButton(Troop.TroopType deployTroopType, int troopCount, int level, bool isPresetTroop)
    {
        if (!isPresetTroop)
        {
            if (attackDeploybuttons[(int)deployTroopType].Init(troopCount, level, isPresetTroop, null) == false)
            {
                return null;
            }
        }
        else
        {
            if (attackDeploybuttonsForPreset[(int)deployTroopType].Init(troopCount, level, isPresetTroop, null) == false)
            {
                return null;
            }

            return attackDeploybuttonsForPreset[(int)deployTroopType];
        }

        return attackDeploybuttons[(int)deployTroopType];
    }

    /// <summary>
    /// Resets every regular button with count 0, and every preset button with count 0 and the
    /// preset flag set.
    /// </summary>
    public void InitDeployButtons()
    {
        foreach (AttackDeployButton button in attackDeploybuttons)
        {
            button.Init(0, 0, false, null);
        }
        foreach (AttackDeployButton button in attackDeploybuttonsForPreset)
        {
            button.Init(0, 0, true, null);
        }
    }

    // 유닛을 2종류 이상 배치했을 때 아이콘 재배치
    public void ArrangeDeployButtons(int troopDeployButtonCount)
    {
        // repositionNow asks the NGUI grid to lay out its children again; then the first active
        // button in list order becomes the controller's current deploy type and shows as pressed.
        deploybuttonsUiGrid.repositionNow = true;
        for (int i = 0; i < attackDeploybuttons.Count; i++)
        {
            if (attackDeploybuttons[i].gameObject.activeSelf)
            {
                Main.instance.attackController.SetDeployTroopType(attackDeploybuttons[i].deployTroopType);
                attackDeploybuttons[i].isPressed = true;
                break;
            }
        }
    }

    /// <summary>
    /// Hides the skill button and its ring for each hero slot; ShowSkillButtons brings a button
    /// back.
    /// </summary>
    public void InitSkillButton()
    {
        for (int i = 0; i < Main.instance.attackController.heroObjectsInHeroTemple.Count; ++i)
        {
            heroSkillButtons[i].transform.FindChild("SelectedRing").gameObject.SetActive(false);
            heroSkillButtons[i].gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Turns off every selected ring without changing button visibility; the isPressedSkillButton
    /// setter calls it before lighting one ring.
    /// </summary>
    public void InitSkillEffect()
    {
        for (int i = 0; i < Main.instance.attackController.heroObjectsInHeroTemple.Count; ++i)
        {
            heroSkillButtons[i].transform.FindChild("SelectedRing").gameObject.SetActive(false);
        }
    }
    /// <summary>
    /// Other buttons get the normal sprite; this hero becomes myDeployedHero, gets the select
    /// effect, and is the only hero showing skill info. _pressedSkillButton must be set before
    /// IsPressActiveSkill, because the setter it reaches returns early on null.
    /// </summary>
    private void OnClickActiveSkill(int heroIndex)
    {
        for (int i = 0; i < Main.instance.attackController.heroObjectsInHeroTemple.Count; ++i)
        {
            if (i != heroIndex)
            {
                heroSkillButtons[i].target.spriteName = BUTTON_NAME;
                heroSkillButtons[i].normalSprite = heroSkillButtons[i].hoverSprite = heroSkillButtons[i].pressedSprite = BUTTON_NAME;
            }
        }

        HeroObject heroObj = Main.instance.attackController.heroObjectsInHeroTemple[heroIndex];
        Main.instance.attackController.myDeployedHero = heroObj;
        Main.instance.attackController.SetHeroSelectEffect(heroObj, true);

        for (int i = 0; i < Main.instance.attackController.heroObjectsInHeroTemple.Count; i++)
        {
            if (Main.instance.attackController.heroObjectsInHeroTemple[i].compHeroObject != null)
            {
                Main.instance.attackController.heroObjectsInHeroTemple[i].compHeroObject.HideSkillInfo();
            }
        }

        // Unlike the loop above, this line needs the chosen hero's compHeroObject to be non-null.
        Main.instance.attackController.myDeployedHero.compHeroObject.ShowSkillInfo();

        _pressedSkillButton = heroSkillButtons[heroIndex];
        IsPressActiveSkill(true, heroIndex);

        if (heroObj.currentHeroActiveSkillTable != null)
        {
            heroObj.UpdateSkillInfo();
            
            SkillCommonTable skillCommon = heroObj.currentHeroActiveSkillTable;
            string texturePath = skillCommon.texturePath;
            skillInfoTexture.mainTexture = ResourceManager.instance.LoadResource<Texture2D>(texturePath);
            skillNameLabel.text = string.Format("{0} (Lv{1})", skillCommon.name, skillCommon.level);
            skillDescLabel.text = string.Format("{0}", skillCommon.shortDesc);

            // Deactivating and then activating skillInfoGo makes Unity run its OnDisable and
            // OnEnable again, even when it was already showing.
            skillInfoGo.SetActive(false);
            skillInfoGo.SetActive(true);
        }
    }

    /// <summary>
    /// Fixed-index handlers for the first three hero skill buttons.
    /// </summary>
    private void OnClickFirstHeroSkill()
    {
        OnClickActiveSkill(0);
    }

    private void OnClickSecondHeroSkill()
    {
        OnClickActiveSkill(1);
    }

    private void OnClickThirdHeroSkill()
    {
        OnClickActiveSkill(2);
    }

    /// <summary>
    /// Finds the slot whose deploy button holds heroId and puts its skill button 126 units above
    /// that deploy button at z -0.5. It then shows or hides the button and resets the pressed
    /// state; only the first match is handled.
    /// </summary>
    public void ShowSkillButtons(string heroId, bool isShow)
    {
        for (int i = 0; i < Main.instance.attackController.heroObjectsInHeroTemple.Count; i++)
        {
            if(heroDeployButtons[i].currentHeroObject.id == heroId)
            {
                heroSkillButtons[i].transform.localPosition = new Vector3(heroDeployButtons[i].transform.localPosition.x, heroDeployButtons[i].transform.localPosition.y + 126.0f, -0.5f);
                heroSkillButtons[i].gameObject.SetActive(isShow);

                isPressedSkillButton = false;
                break;
            }
        }
    }

    /// <summary>
    /// If no hero in the temple matches, index stays 0 and the first slot's icon is changed. The
    /// icon is placed at z -1 and sized to its texture by MakePixelPerfect.
    /// </summary>
    public void ChangeActiveSkillButton(Player.Hero.HeroObject heroObject)
    {
        int index = 0;

        List<HeroObject> heroObjects = Main.instance.attackController.heroObjectsInHeroTemple;
        for (int i = 0; i < heroObjects.Count; i++)
        {
            if (heroObject.id == heroObjects[i].id)
            {
                index = i;
                break;
            }
        }

        if (skillIconSprite[index] != null)
        {
            skillIconSprite[index].mainTexture = heroObject.currentHeroActiveSkillTable.iconTexture;
            skillIconSprite[index].transform.localPosition = new Vector3(0, 0, -1);
            skillIconSprite[index].MakePixelPerfect();
        }
        else
        {
        }
    }

    /// <summary>
    /// Passes TroopType.NONE to the controller's deploy handler, then copies the pressed state into
    /// the deployed hero's skill input mode. That state stays unchanged if no skill button was
    /// chosen yet, and myDeployedHero must be non-null.
    /// </summary>
    public void IsPressActiveSkill(bool pressed, int heroIndex)
    {
        isPressedSkillButton = pressed;

        Main.instance.attackController.OnDeployButtonClick(Troop.TroopType.NONE, false);

        if (isPressedSkillButton)
            Main.instance.attackController.myDeployedHero.isHeroSkillInputMode = true;
        else
            Main.instance.attackController.myDeployedHero.isHeroSkillInputMode = false;
    }


    /// <summary>
    /// Hides only the first matching slot's skill button.
    /// </summary>
    public void DeactiveSkillButton(string heroObjectId)
    {
        for (int i = 0; i < Main.instance.attackController.heroObjectsInHeroTemple.Count; ++i)
        {
            if (heroObjectId == Main.instance.attackController.heroObjectsInHeroTemple[i].id)
            {
                heroSkillButtons[i].gameObject.SetActive(false);
                return;
            }
        }
    }

    /// <summary>
    /// Unlike DeactiveSkillButton, this keeps scanning and marks every slot whose hero id matches.
    /// </summary>
    public void SetHeroDeadImage(string heroId)
    {
        for (int i = 0; i < Main.instance.attackController.heroObjectsInHeroTemple.Count; ++i)
        {
            if (heroId == Main.instance.attackController.heroObjectsInHeroTemple[i].id)
            {
                heroDeadImages[i].SetActive(true);
            }
        }
    }

    /// <summary>
    /// Cancel and close both go to DequeuePopup, and confirm goes to RequestEndBattle. Outside
    /// battle, fever mode asks for confirmation with the fever text, and otherwise the battle ends
    /// at once; during battle the end-battle text is shown.
    /// </summary>
    public void OnClickEndBattleButton()
    {
        TwoButtonPopup.InitArguments initArgs = new TwoButtonPopup.InitArguments();
        initArgs.titleText = LocalizationTable.instance.GetString(LocalizationType.EndBattlePopup_Title);
        initArgs.resourceType = BasePopup.ResourceType.NONE;
        initArgs.firstButtonArg = null;
        initArgs.firstButtonClickHandler = RequestEndBattle;
        initArgs.firstButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Confirm);
        initArgs.secondButtonArg = null;
        initArgs.secondButtonClickHandler = DequeuePopup;
        initArgs.secondButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Cancel);
        initArgs.closeButtonArg = null;
        initArgs.closeButtonClilckHandler = DequeuePopup;
        initArgs.dontApplyTargetFrame = true;

        if (!Main.instance.attackController.IsDuringBattle())
        {
            if (Main.instance.attackController.IsFeverMode())
            {
                initArgs.descText = LocalizationTable.instance.GetString(LocalizationType.Popup_EndFeverDesc);
                PopupManager.instance.Enqueue<TwoButtonPopup>(initArgs, BasePopup.PopupType.NORMAL);
            }
            else
            {
                RequestEndBattle(null);
            }
        }
        else
        {
            initArgs.descText = LocalizationTable.instance.GetString(LocalizationType.EndBattlePopup_Desc);
            PopupManager.instance.Enqueue<TwoButtonPopup>(initArgs, BasePopup.PopupType.NORMAL);
        }
    }

    /// <summary>
    /// Removes the popup, skips any mission talk in progress, then asks the controller to retreat.
    /// </summary>
    private void RequestEndBattle(object args)
    {
        PopupManager.instance.Dequeue();
        missionTalking.SkipTalk();
        Main.instance.attackController.Retreat();
    }

    /// <summary>
    /// Closes the popup and shows the end-battle button again if it still exists.
    /// </summary>
    private void DequeuePopup(object arg)
    {
        PopupManager.instance.Dequeue();
        if (endBattleButtonGo != null)
        {
            endBattleButtonGo.SetActive(true);
        }
    }
    
}
