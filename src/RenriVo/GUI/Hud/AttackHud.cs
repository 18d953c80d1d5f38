/*
 * Drives the heads-up display during an attack or attack mission. It sets which panels show for
 * the game mode, lays out the hero and troop deploy rows, shows boosting coupons and bonus
 * notices, and passes hero skill clicks and end-battle requests to the attack controller. Init
 * runs as a coroutine from Start and again on every later enable, and it positions the rows one
 * frame later in WaitForRefresh. InitAttackUI is called separately to switch between the normal
 * layout and the battle layout. The lists heroDeployButtons, heroSkillButtons, skillIconSprite and
 * heroDeadImages are indexed in step with the controller's heroObjectsInHeroTemple.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using RenriVo.GUI;
using RenriVo.GUI.Components;
using RenriVo.GUI.BaseSystem;
using RenriVo.Base.Event;
using RenriVo.Controller;
using RenriVo.Controller.MainController;
using RenriVo.AssistantSystem;
using Player.Troop;
using Player.Mission;
using Player.Hero;
using Player.Skill;
using Player.Boosting;
using RenriVo.Base;
using RenriVo.Manager;
using Player.Social;
using Beebyte.Obfuscator;
using RenriVo.GUI.Popup;

namespace RenriVo.GUI.Hud
{
public class AttackHud : Hud 
{
    /// <summary>
    /// Sprite names swapped onto the selected skill button; the chosen sprite's outer rect also
    /// sets the button's scale.
    /// </summary>
    private const string BUTTON_PRESSED_NAME = "HudIcon_Medium_Base_pressed";
    private const string BUTTON_NAME = "HudIcon_Medium_Base_normal";

    public GameObject battleDeployButtonPrefab;
	public GameObject myInfo;
	public GameObject enemyInfo;
    public UILabel missionTitleLabel;

    public GameObject userInfoGo;
    public GameObject trophyInfoGo;
    public GameObject guildInfoGo;

    public UIGrid boostingCouponGrid;
    public GameObject plunderCouponGo;
    public UILabel plunderCouponRate;
    public GameObject feverCouponGo;
    public UILabel feverTimeLeftLabel;

    public GameObject speedUpButton;

    // On/Off troopSlots
    public Transform bottomRightAnchor;
    public Transform troopBarLeft;
    /// <summary>
    /// Computed in WaitForRefresh from the anchor and the troop list position, then used to size
    /// the troop panel's clip range.
    /// </summary>
    private float screenRightEnd;

    public GameObject missionStartGo;
    public GameObject resourcesBonusNotification;
    public GameObject winConditionNotification;
    /// <summary>
    /// Init hides every star, then in a plain ATTACK shows the first
    /// winningStreakWinConditionStarCount of them, so that count must not exceed this list's
    /// length.
    /// </summary>
    public List<GameObject> winStarGoLisit;

    public Player.MissionTalking missionTalking;

    public GameObject endBattleButtonGo;
    public GameObject backMultiSearchButtonGo;

    // skill info
    public GameObject skillInfoGo;
    public UILabel skillNameLabel;
    public UILabel skillDescLabel;
    public UITexture skillInfoTexture;

    // mission start desc
    public UILabel missionStartTitleLabel;
    public UILabel missionStartDescLabel;

    public UILabel bonusNotificationTitleLabel;
    public UILabel bonusNotificationDescLabel;
    
    // fever effect
    public GameObject feverEffectGo;

    /// <summary>
    /// Init touches indices 0 to 2 whatever the hero count, so this list needs at least three
    /// entries; Update and the skill methods index it by hero position.
    /// </summary>
    public List<AttackDeployButton> heroDeployButtons = new List<AttackDeployButton>();
    public GameObject heroList;
    public UIGrid heroGrid;
    public List<UIImageButton> heroSkillButtons = new List<UIImageButton>();
    public List<UITexture> skillIconSprite = new List<UITexture>();
    public UISprite heroButtonBackground;
    /// <summary>
    /// Set by OnClickActiveSkill; until then the isPressedSkillButton setter does nothing.
    /// </summary>
    private UIImageButton _pressedSkillButton;
    public GameObject[] heroDeadImages;

    public GameObject troopList;
    public UIGrid deploybuttonsUiGrid;
    public UIPanel troopListPanel;
    
    private List<AttackDeployButton> _attackDeploybuttons = new List<AttackDeployButton>();

    public UILabel costLabel;
    public UILabel destroyedRateLabel;
    public UISlider destroyedRateBar;
    public UILabel remainTimeLabel;
    public UILabel remainTimeStateLabel;

    // SearchingAttack
    public GameObject normalUI;
    public GameObject overallDamageGo;
    public GameObject everyPlayHud;

    public GameObject leagueBonusGo;
    public GameObject winningStreakGo;
    public GameObject winningStreakNumberGo;

    public UINumber currentWinCount;

    /// <summary>
    /// Starts false, so the first InitAttackUI(true) goes past the early return and applies the
    /// full normal layout.
    /// </summary>
    private bool _isNormalMode = false;

    /// <summary>
    /// The setter first clears the SelectedRing on every hero skill button. It then restyles only
    /// the last clicked button, and it stores nothing while no button has been clicked, so the
    /// getter keeps its old value.
    /// </summary>
    public bool isPressedSkillButton
    {
        get { return _isPressedSkillButton; }
        set
        {
            if (_pressedSkillButton == null)
                return;
            
            // 효과 초기화
            InitSkillEffect();

            _isPressedSkillButton = value;
            _pressedSkillButton.target.spriteName = (value ? BUTTON_PRESSED_NAME : BUTTON_NAME);
            _pressedSkillButton.normalSprite = _pressedSkillButton.hoverSprite = _pressedSkillButton.pressedSprite = (value ? BUTTON_PRESSED_NAME : BUTTON_NAME);
            // The sprite's outer rect becomes the scale, so a 96 by 96 sprite yields a local scale
            // of (96, 96, 1) and is drawn at its own pixel size.
            Rect rect = _pressedSkillButton.target.atlas.GetSprite(value ? BUTTON_PRESSED_NAME : BUTTON_NAME).outer;
            _pressedSkillButton.target.transform.localScale = new Vector3(rect.width, rect.height, 1.0f);
            // The ring is re-enabled only on the selected button after InitSkillEffect cleared
            // them all.
            _pressedSkillButton.transform.FindChild("SelectedRing").gameObject.SetActive( value );

            // on일때는 AttackController에서 하게함.
            if( value == false) {
                // Only heroes that have a compHeroObject are asked to hide their skill info, so
                // heroes without one are skipped.
                for( int i = 0; i < RenriVo.Controller.Main.instance.attackController.heroObjectsInHeroTemple.Count; ++i ) {
                    if( RenriVo.Controller.Main.instance.attackController.heroObjectsInHeroTemple[i].compHeroObject != null )
                        RenriVo.Controller.Main.instance.attackController.heroObjectsInHeroTemple[i].compHeroObject.HideSkillInfo();
                }
            }
        }
    }
    private bool _isPressedSkillButton = false;

    /// <summary>
    /// Set from outside once a hero is placed; Update consumes it and clears it after graying that
    /// hero's thumbnail.
    /// </summary>
    public bool isHeroDeployed = false;

    public delegate void OnFinishInitialization();
    /// <summary>
    /// Init calls this at once in ATTACK mode; in ATTACK_MISSION it is called only after mission
    /// talking ends, so Init does not call it for missions 101 and 102.
    /// </summary>
    public OnFinishInitialization onInitFinishedHandler = null;
	
	public void SortAttackDeploybuttons()
	{
	}
	
	public void ControlKeyboard()
	{
	}
	
	#region BaseMethod
    /// <summary>
    /// _isStarted is set here because Unity calls OnEnable before Start on the first enable;
    /// without the flag Init would start twice.
    /// </summary>
    void Start()
    {
        StartCoroutine( Init() );
        _isStarted = true;
    }

    private bool _isStarted = false;

    private void OnEnable()
    {
        if(_isStarted)
            StartCoroutine(Init());
    }

    void Awake()
    {
    }

    /// <summary>
    /// While isHeroDeployed is set, this finds the button for myDeployedHero and loads the same
    /// thumbnail name with "_Gray" from hero/texture/. If no button matches, the flag stays set and
    /// the search repeats next frame, and ControlKeyboard is skipped on those frames.
    /// </summary>
    void Update()
    {
        if (isHeroDeployed)
        {
            for (int i = 0; i < Main.instance.attackController.heroObjectsInHeroTemple.Count; i++)
            {
                if (Main.instance.attackController.myDeployedHero.id == heroDeployButtons[i].currentHeroObject.id)
                {
                    heroDeployButtons[i].heroThumb.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("hero/texture/" + heroDeployButtons[i].heroThumb.mainTexture.name + "_Gray");
                    isHeroDeployed = false;
                    return;
                }
            }
            return;
        }
        ControlKeyboard();
    }
	
	private bool hideHud = false;
	
	private UIPanel[] _uiPanels;
	#endregion
	
	/// <summary>
	/// Resets every notice and hero slot, then branches on the game mode. In mission mode it pauses
	/// for a second, so the cost label at the end is filled only after that wait.
	/// </summary>
	public IEnumerator Init()
    {
        AttackController attackController = Main.instance.attackController;
		int heroCount = attackController.heroObjectsInHeroTemple.Count;

        // refresh
        isHeroDeployed = false;
		
		// mode
        remainTimeStateLabel.gameObject.SetActive(RenriVo.Controller.Main.instance.gameMode == Main.GameModeType.ATTACK);
		// The remaining-time labels show only in ATTACK, not in ATTACK_MISSION.
		remainTimeLabel.gameObject.SetActive(RenriVo.Controller.Main.instance.gameMode == Main.GameModeType.ATTACK);
		// Everything below is hidden first so the mode branches can show only what applies on this
		// run, including after a re-enable.
		heroList.gameObject.SetActive(false);
        skillInfoGo.SetActive(false);
        missionStartGo.SetActive(false);
        resourcesBonusNotification.SetActive(false);
        winConditionNotification.SetActive(false);
        for( int i = 0; i < winStarGoLisit.Count; ++i )
        {
            winStarGoLisit[i].SetActive(false);
        }
        
        feverCouponGo.SetActive(false);
        feverEffectGo.SetActive(attackController.IsFeverMode());

        // boosting
        BoostingData boostingData = RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.boostingData;
        ActivatePlunderBoostCoupon(boostingData.CheckBoostingCouponAppliedByType(BoostingCouponType.PLUNDER_UP));

		// hero
		if (heroCount > 0)
		{
			heroList.gameObject.SetActive(true);
			// There are three fixed hero slots. With heroCount 2, slots 0 and 1 are initialized
			// and slot 2's grandparent container is hidden. With zero heroes the loop is skipped
			// and heroList stays hidden.
			for (int i = 0; i < 3; i++)
			{
	            if (i < heroCount)
	            {
					heroDeployButtons[i].transform.parent.parent.gameObject.SetActive(true);
					heroDeployButtons[i].GetComponent<AttackDeployButton>().Init(Main.instance.attackController.heroObjectsInHeroTemple[i]);
	                heroDeadImages[i].SetActive(false);
				}
				else
				heroDeployButtons[i].transform.parent.parent.gameObject.SetActive(false);
			}        
		}

        // Layout waits a frame so the slots enabled above are active before positions are
        // computed.
        StartCoroutine(WaitForRefresh());
		
		switch (Main.instance.gameMode)
		{
		    // 공격
			case Main.GameModeType.ATTACK:
			// Multi-search attacks swap end battle for a back-to-search button and show no
			// win-condition stars.
			if (Main.instance.myPlayerDataManager.isMultiSearchAttack)
			{
				endBattleButtonGo.SetActive(false);
				backMultiSearchButtonGo.SetActive(true);
			}
			else
			{
				endBattleButtonGo.SetActive(true);
				backMultiSearchButtonGo.SetActive(false);

                int starCount = Main.instance.myPlayerDataManager.playerData.battleData.winningStreakWinConditionStarCount;
                for( int i = 0; i < starCount; ++ i )
                {
                    winStarGoLisit[i].SetActive(true);
                }
                winConditionNotification.SetActive(true);
				
			}

            trophyInfoGo.SetActive(true);
            guildInfoGo.SetActive(true);
            userInfoGo.SetActive(true);
            missionTitleLabel.gameObject.SetActive(false);
						
			// Only the two resource bonus types get a filled description; any other event uses its
			// enum name as the localization key and hides the description.
			BattleController.EventType bonusEventType = attackController.bonusEventType;
			if (bonusEventType != BattleController.EventType.NONE)
			{
				if (bonusEventType == BattleController.EventType.AttackEndBonus_Resource1Half)
				{
					// Remaining loot is plunderable minus plundered, floored at zero. With 1000
					// gold plunderable and 300 taken, the half bonus shows 350, and the int cast
					// truncates 701 to 350.
					int gold = Mathf.Max( Main.instance.myPlayerDataManager.playerData.enemyPlayerData.bgData.totalPlunderableGold - Main.instance.myPlayerDataManager.playerData.enemyPlayerData.bgData.totalPlunderedGold, 0 );							
					int nectar = Mathf.Max( Main.instance.myPlayerDataManager.playerData.enemyPlayerData.bgData.totalPlunderableNectar - Main.instance.myPlayerDataManager.playerData.enemyPlayerData.bgData.totalPlunderedNectar, 0 );
					bonusNotificationDescLabel.gameObject.SetActive(true);
					bonusNotificationDescLabel.text = string.Format( LocalizationSystem.LocalizationTable.instance.GetString( LocalizationSystem.LocalizationType.AttackStartBonus_ResourcePlus ), (int)(gold * 0.5f), (int)(nectar * 0.5f) );    
					bonusNotificationTitleLabel.text = LocalizationSystem.LocalizationTable.instance.GetString( LocalizationSystem.LocalizationType.AttackStartBonus_Resource1Half );    
				}
				else if (bonusEventType == BattleController.EventType.AttackEndBonus_Resource2)
				{
					// The same remaining amounts, shown whole instead of halved.
					int gold = Mathf.Max( Main.instance.myPlayerDataManager.playerData.enemyPlayerData.bgData.totalPlunderableGold - Main.instance.myPlayerDataManager.playerData.enemyPlayerData.bgData.totalPlunderedGold, 0 );							
					int nectar = Mathf.Max( Main.instance.myPlayerDataManager.playerData.enemyPlayerData.bgData.totalPlunderableNectar - Main.instance.myPlayerDataManager.playerData.enemyPlayerData.bgData.totalPlunderedNectar, 0 );
					bonusNotificationDescLabel.gameObject.SetActive(true);
					bonusNotificationDescLabel.text = string.Format( LocalizationSystem.LocalizationTable.instance.GetString( LocalizationSystem.LocalizationType.AttackStartBonus_ResourcePlus ), gold, nectar );
					bonusNotificationTitleLabel.text = LocalizationSystem.LocalizationTable.instance.GetString( LocalizationSystem.LocalizationType.AttackStartBonus_Resource2 );    
				}
				else
				{
					bonusNotificationTitleLabel.text = LocalizationSystem.LocalizationTable.instance.GetString( bonusEventType.ToString() );
					bonusNotificationDescLabel.gameObject.SetActive(false);	
				}				
				resourcesBonusNotification.SetActive(true);
			}

            // 시작 컷씬 불러오기
            if (onInitFinishedHandler != null)
            {
                onInitFinishedHandler();
            }

			// The device back button now opens the end-battle confirmation.
			Main.instance.backButtonAction = OnClickEndBattleButton;
			
			break;
		
			case Main.GameModeType.ATTACK_MISSION:
			// The "as" cast gives null for another table type, and the next lines would then
			// throw.
			MissionInfoTable currentMissionInfoTable = Main.instance.attackController.currentMissionTable as MissionInfoTable;
				
            trophyInfoGo.SetActive(false);
            userInfoGo.SetActive(false);
            guildInfoGo.SetActive(false);						
            missionTitleLabel.gameObject.SetActive(true);
            missionTitleLabel.text = currentMissionInfoTable.missionTitle;
			
			if (backMultiSearchButtonGo != null)
				backMultiSearchButtonGo.SetActive(false);			
				
				// 튜토리얼(101, 102는 게임타입만 attack missiohn)
				if (currentMissionInfoTable.id != "101" && currentMissionInfoTable.id != "102")
				{
					missionStartTitleLabel.text = currentMissionInfoTable.missionTitle;
		            missionStartDescLabel.text = currentMissionInfoTable.descSubTitle;

                    // The coroutine suspends here, so the mission title is set before the talk
                    // starts one second later.
                    yield return new WaitForSeconds( 1.0f );

					// The callback is attached before starting so it is in place whenever the talk
					// finishes.
					missionTalking.onFinishedMissionTalking = OnFinishMissionTalking;
                    missionTalking.StartMissionTalking(currentMissionInfoTable.missionTalkingList);
				}
				
			break;
		}
		
		// baseResource
		costLabel.text = RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.bgData.cachedBgTownHall.bgProductTable.produce.ToString();
	}

    /// <summary>
    /// The mission start panel shows only when a handler is registered. The back button is bound in
    /// either case, so in missions it opens the end-battle popup only after the talk ends.
    /// </summary>
    private void OnFinishMissionTalking()
    {
        // 시작 컷씬 불러오기
        if (onInitFinishedHandler != null)
        {
            if (Main.instance.gameMode == Main.GameModeType.ATTACK_MISSION)
                missionStartGo.SetActive(true);
            onInitFinishedHandler();
        }
        Main.instance.backButtonAction = OnClickEndBattleButton;
    }

    /// <summary>
    /// Positions run one frame after Init so the grid has its cells.
    /// </summary>
    IEnumerator WaitForRefresh()
    {
        yield return null;

        int heroCount = Main.instance.attackController.heroObjectsInHeroTemple.Count;
        if (heroCount > 0)
        {
            float gridSize = -heroGrid.cellWidth;
            // gridSize is negative, so the list moves left by half a cell plus a cell per extra
            // hero; with cellWidth 100 and three heroes x becomes -50 - 200 = -250.
            heroList.transform.localPosition = new Vector3(gridSize * 0.5f + (heroCount - 1) * gridSize, heroList.transform.localPosition.y, heroList.transform.localPosition.z);
            // The troop row starts 600 units to the right of the hero list, so -250 yields 350.
            troopList.transform.localPosition = new Vector3(heroList.transform.localPosition.x + 600.0f, troopList.transform.localPosition.y, troopList.transform.localPosition.z);
            troopListPanel.transform.localPosition = new Vector3(0, 0, -1);

            // Twice the anchor's x minus the troop row's x; with the anchor at 500 and the row at
            // 350, this gives 650.
            screenRightEnd = bottomRightAnchor.localPosition.x * 2.0f - troopList.transform.localPosition.x;

            // The clip centre is midway between screenRightEnd and the left bar edge, and the
            // width is their gap plus the horizontal softness, so troop buttons past the right
            // edge are clipped.
            troopListPanel.clipRange = new Vector4((screenRightEnd + troopBarLeft.localPosition.x) * 0.5f, 0.0f,
                          screenRightEnd - troopBarLeft.localPosition.x + troopListPanel.clipSoftness.x, 0.0f);
        }
        else
        {
            heroList.gameObject.SetActive(false);            

            // With no heroes the troop row goes to a fixed x and the clip is computed the same
            // way.
            troopList.transform.localPosition = new Vector3(493.5f, troopList.transform.localPosition.y, troopList.transform.localPosition.z);
            troopListPanel.transform.localPosition = new Vector3(0, 0, -1);

            screenRightEnd = bottomRightAnchor.localPosition.x * 2.0f - troopList.transform.localPosition.x;

            troopListPanel.clipRange = new Vector4((screenRightEnd + troopBarLeft.localPosition.x) * 0.5f, 0.0f,
                          screenRightEnd - troopBarLeft.localPosition.x + troopListPanel.clipSoftness.x, 0.0f);
        }
    }

    
	#region UIClickEvent
	
	[SkipRename]
	public void OnClickNextButton()
	{	
		// A refresh needs gold at least equal to the town hall's produce value shown in costLabel;
		// otherwise a message shows for 5 seconds.
		if (Main.instance.myPlayerDataManager.playerData.bgData.totalGold >= Main.instance.myPlayerDataManager.playerData.bgData.cachedBgTownHall.bgProductTable.produce)
		{	
			Main.instance.attackController.Refresh();
		}
		else
		{
			NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_NeedGold), 5.0f );
		}		
	}
	#endregion

	/// <summary>
	/// The win-streak and coupon display are recomputed on every call, but the layout switch below
	/// runs only when the requested mode differs from the stored one.
	/// </summary>
	public void InitAttackUI(bool isNormalMode = true )
	{
        leagueBonusGo.SetActive(false);
        winningStreakGo.SetActive(false);

		int winCount = Main.instance.myPlayerDataManager.playerData.battleData.winningStreakBattleInfo.cnt;
		currentWinCount.number = winCount;
		// A streak of zero hides the number and still sets the counter.
		if (winCount == 0)
		{
			winningStreakNumberGo.SetActive(false);
		}
		else
		{
			winningStreakNumberGo.SetActive(true);
		}
		
		if (Main.instance.gameMode == Main.GameModeType.ATTACK)
		{
			// In ATTACK the streak shows only for ordinary attacks, not for multi-search or
			// revenge.
			winningStreakGo.SetActive( !Main.instance.myPlayerDataManager.isMultiSearchAttack && !Main.instance.myPlayerDataManager.revengeAttack );
		}
		
		// Repeating the current mode stops here, leaving the panels below as they were.
		if (_isNormalMode == isNormalMode)
			return;

		if (!isNormalMode)
			winningStreakGo.SetActive(false);
			
		_isNormalMode = isNormalMode;
		normalUI.SetActive(isNormalMode);

        // The recording HUD is only switched on here, never off.
        if (everyPlayHud != null &&
		    EveryPlayManager.instance.IsRecordingModeEnabled())
			everyPlayHud.SetActive(true);
		
		// spped up
		speedUpButton.SetActive(!isNormalMode);
		
		// overall damage
		overallDamageGo.SetActive(true);

		if (Main.instance.gameMode == Main.GameModeType.ATTACK)
		{
			// league bonus
			LeagueTable myLeagueTable = Main.instance.myPlayerDataManager.playerData.basicData.GetMyLeagueTable();
			// The league bonus shows only when all three star bonus lists are non-empty, and only
			// in normal mode.
			if (myLeagueTable.star1BonusList.Count != 0 && myLeagueTable.star2BonusList.Count != 0 && myLeagueTable.star3BonusList.Count != 0)
			{
				leagueBonusGo.SetActive(isNormalMode);
			}
			else
			{
				leagueBonusGo.SetActive(false);
			}

			// Leaving normal mode during a multi-search restores the end-battle button that Init
			// replaced.
			if (!_isNormalMode && Main.instance.myPlayerDataManager.isMultiSearchAttack)
			{
				backMultiSearchButtonGo.SetActive(false);
				endBattleButtonGo.SetActive(true);
			}
		}
					
		// coupon		
		if (Main.instance.gameMode == Main.GameModeType.ATTACK)
		{
	    	BoostingData boostingData = Main.instance.myPlayerDataManager.playerData.boostingData;
	        if (boostingData.CheckBoostingCouponAppliedByType(BoostingCouponType.PLUNDER_UP))
	        {
                BoostingData.BoostingCoupon boostingCoupon = boostingData.GetBoostInfo(BoostingCouponType.PLUNDER_UP);
                // The shown rate adds the coupon's rate to the active gold attack event's rate; a
                // 50 percent coupon plus a 10 percent event shows "+60%".
                EventManager.appliedEventInfo appliedEventInfo = EventManager.instance.GetAppliedEvent(BaseEvent.EventType.BONUS_ATTACK, true, "GOLD", 1);
                int percentage = appliedEventInfo.rate;
                ActivatePlunderBoostCoupon(true);
                if (plunderCouponRate != null)
                    plunderCouponRate.text = "+" + (boostingCoupon.rate + percentage) + "%";
	        }
		}

        // skill button
        InitSkillButton();
        // InitSkillButton hides the skill buttons and their rings; InitSkillEffect then clears the
        // rings again.
        InitSkillEffect();

        bool isFever = Main.instance.myPlayerDataManager.playerData.boostingData.CheckBoostingCouponAppliedByType(BoostingCouponType.BATTLE_FEVER);
        // The countdown runs only outside normal mode with a fever coupon applied; each such call
        // starts another coroutine.
        if (isNormalMode == false && isFever == true)
        {
            StartCoroutine(UpdateFeverMode());
        }			
	}

    /// <summary>
    /// Once a second it drops expired coupons and shows the fever coupon's expiry minus the current
    /// server time. It turns the coupon icon on when fever mode is active but never turns it off.
    /// </summary>
    private IEnumerator UpdateFeverMode()
    {
        BoostingData boostingData = Main.instance.myPlayerDataManager.playerData.boostingData;
        while (true)
        {
            boostingData.RemoveExpiredBoostingCoupon();

            long timeLeft = boostingData.GetBoostingCouponExpiredTimeByType(BoostingCouponType.BATTLE_FEVER) - AssistantSystem.J.JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();
            feverTimeLeftLabel.text = AssistantSystem.J.JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(timeLeft, false);
	
	        bool fever = Main.instance.attackController.IsFeverMode();
	        if (!feverCouponGo.activeSelf)
	            feverCouponGo.SetActive(fever);

            yield return new WaitForSeconds(1.0f);        
        }
    }

    /// <summary>
    /// Reuses the existing button at heroNum rather than creating one, and returns null when that
    /// button's Init fails; heroNum must be within the list.
    /// </summary>
    public AttackDeployButton CreateHeroDeployButton(int heroNum, bool isPresetTroop, HeroObject heroObject)
    {
        if (!heroDeployButtons[heroNum].Init(heroObject))
		{
            return null;
		}

        return heroDeployButtons[heroNum];
    }

	/// <summary>
	/// The prefab copy is parented to the grid at zero offset and 0.8 scale; the grid places it
	/// once ArrangeDeployButtons asks for a reposition.
	/// </summary>
	public AttackDeployButton CreateDeployButton(TroopType deployTroopType, int troopCount, int level, bool isPresetTroop)
	{
		GameObject buttonObject = Instantiate(battleDeployButtonPrefab) as GameObject;
		AttackDeployButton deployButton = buttonObject.GetComponent<AttackDeployButton>();
        deployButton.transform.parent = deploybuttonsUiGrid.transform;
        deployButton.transform.localPosition = Vector3.zero;
        deployButton.transform.localScale = Vector3.one * 0.8f;

		deployButton.Init(troopCount, level, isPresetTroop, deployTroopType);
		
		return deployButton;
	}

	public void RemoveButtons()
	{
        // Removes every troop deploy button under the grid before a new set is built.
        RenriVoUtility.DeleteChildObject(deploybuttonsUiGrid.gameObject,true);
	}
	
	/// <summary>
	/// After requesting a grid reposition, it selects the first active child as the current troop
	/// type and marks it pressed; later children are left untouched.
	/// </summary>
	public void ArrangeDeployButtons(int troopDeployButtonCount)
	{		
        deploybuttonsUiGrid.repositionNow = true;

        for (int i = 0; i < deploybuttonsUiGrid.transform.childCount; i++)
        {
            if (deploybuttonsUiGrid.transform.GetChild(i).gameObject.activeSelf)
            {
                Main.instance.attackController.SetDeployTroopType(deploybuttonsUiGrid.transform.GetChild(i).GetComponent<AttackDeployButton>().deployTroopType);
                deploybuttonsUiGrid.transform.GetChild(i).GetComponent<AttackDeployButton>().isPressed = true;
                break;
            }            
        }
	}

    #region SKILL_BUTTONS

    /// <summary>
    /// Hides each hero's skill button and ring for as many heroes as the temple holds.
    /// </summary>
    public void InitSkillButton()
    {
        for (int i = 0; i < Main.instance.attackController.heroObjectsInHeroTemple.Count; i++)
        {
            heroSkillButtons[i].transform.FindChild("SelectedRing").gameObject.SetActive(false);
            heroSkillButtons[i].gameObject.SetActive(false);						    
        }
    }

    /// <summary>
    /// Clears only the selection rings and leaves the buttons visible.
    /// </summary>
    public void InitSkillEffect()
    {
        for (int i = 0; i < Main.instance.attackController.heroObjectsInHeroTemple.Count; i++)
        {
            heroSkillButtons[i].transform.FindChild("SelectedRing").gameObject.SetActive(false);         
        }
    }

    /// <summary>
    /// Order matters: _pressedSkillButton is stored before IsPressActiveSkill, because the
    /// isPressedSkillButton setter does nothing while it is null. Other buttons get the normal
    /// sprite name but keep their current scale.
    /// </summary>
    private void OnClickActiveSkill( int heroIndex)
    {
        // 다른 스킬버튼 off
        for (int i = 0; i < Main.instance.attackController.heroObjectsInHeroTemple.Count; ++i)
        {
            if (i != heroIndex)
            {
                heroSkillButtons[i].target.spriteName = BUTTON_NAME;
                heroSkillButtons[i].normalSprite = heroSkillButtons[i].hoverSprite = heroSkillButtons[i].pressedSprite = BUTTON_NAME;
            }
        }

        // 용병 설정
        HeroObject heroObject = Main.instance.attackController.heroObjectsInHeroTemple[heroIndex];
        Main.instance.attackController.myDeployedHero = heroObject;
        Main.instance.attackController.SetHeroSelectEffect(heroObject, true);


        // 용병 스킬정보 보이기
        for (int i = 0; i < Main.instance.attackController.heroObjectsInHeroTemple.Count; ++i)
        {
            if (Main.instance.attackController.heroObjectsInHeroTemple[i].compHeroObject != null)
                Main.instance.attackController.heroObjectsInHeroTemple[i].compHeroObject.HideSkillInfo();
        }
        // Every hero's skill info is hidden first, so only the selected hero's info stays visible.
        Main.instance.attackController.myDeployedHero.compHeroObject.ShowSkillInfo();
        _pressedSkillButton = heroSkillButtons[heroIndex];


        // 액티브스킬 발동버튼 온
        IsPressActiveSkill(true, heroIndex);

        if (heroObject.currentHeroActiveSkillTable != null)
        {
            heroObject.UpdateSkillInfo();
            SkillCommonTable skillInfoTable = heroObject.currentHeroActiveSkillTable;
            string skillIconPath;
            skillIconPath = skillInfoTable.texturePath;
            skillInfoTexture.mainTexture = ResourceManager.instance.LoadResource<Texture2D>(skillIconPath);
            skillNameLabel.text = string.Format("{0} (Lv{1})", skillInfoTable.name, skillInfoTable.level);
            skillDescLabel.text = string.Format("{0}", skillInfoTable.shortDesc);
            // Turning the panel off then on reruns its enable callbacks even when it was already
            // visible.
            skillInfoGo.SetActive(false);
            skillInfoGo.SetActive(true);
        }
    }

    /// <summary>
    /// Each handler maps to a fixed slot, 0 to 2, matching the three hero slots.
    /// </summary>
    [SkipRename]
    private void OnClickFirstHeroSkill()
    {
        OnClickActiveSkill(0);
    }

    [SkipRename]
    private void OnClickSecondHeroSkill()
    {
        OnClickActiveSkill(1);
    }

    [SkipRename]
    private void OnClickThirdHeroSkill()
    {
        OnClickActiveSkill(2);
    }

    /// <summary>
    /// Only the first hero with a matching id is handled. Its skill button sits 126 units above its
    /// deploy button at z -0.5, and the pressed state is reset.
    /// </summary>
    public void ShowSkillButtons(string heroId, bool isShow)
    {
        for (int i = 0; i < Main.instance.attackController.heroObjectsInHeroTemple.Count; i++)
        {
            if (heroDeployButtons[i].currentHeroObject.id == heroId)
            {
                heroSkillButtons[i].transform.localPosition = new Vector3(heroDeployButtons[i].transform.localPosition.x, heroDeployButtons[i].transform.localPosition.y + 126, -0.5f);
                heroSkillButtons[i].gameObject.SetActive(isShow);
                isPressedSkillButton = false;
                break;
            }
        }	
    }

    /// <summary>
    /// If the hero is not found, i stays 0 and the first slot's icon is replaced.
    /// </summary>
    public void ChangeActiveSkillButton(HeroObject heroObject)
    {
        int i = 0;
        List<HeroObject> heroList = Main.instance.attackController.heroObjectsInHeroTemple;
        for (int j = 0; j < heroList.Count; ++j)
        {
            if (heroObject.id == heroList[j].id)
            {
                i = j;
                break;
            }
        }

        if (skillIconSprite[i] != null)
        {
            skillIconSprite[i].mainTexture = heroObject.currentHeroActiveSkillTable.iconTexture;
            skillIconSprite[i].transform.localPosition = new Vector3(0,0,-1);
            // Sizes the icon to its new texture after it is recentred at z -1.
            skillIconSprite[i].MakePixelPerfect();
        }
    }

    /// <summary>
    /// Clears any troop selection through OnDeployButtonClick(NONE). The deployed hero's skill
    /// input mode then follows isPressedSkillButton, which keeps its old value when no button was
    /// ever clicked.
    /// </summary>
    public void IsPressActiveSkill(bool pressed, int heroIndex)
    {
        isPressedSkillButton = pressed;
        Main.instance.attackController.OnDeployButtonClick(TroopType.NONE);
        if (isPressedSkillButton)
        {
            Main.instance.attackController.myDeployedHero.isHeroSkillInputMode = true;
        }
        else
        {
            Main.instance.attackController.myDeployedHero.isHeroSkillInputMode = false;
        }
    }

    /// <summary>
    /// Hides only the first matching hero's skill button.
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
    /// Shows the dead marker for every slot whose hero id matches.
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
    #endregion	

    #region EndBattle
    /// <summary>
    /// Before the battle starts it retreats at once, with a warning popup only when fever mode is
    /// active without a fever coupon outside multi-search. During battle it always asks; ordinary
    /// attacks with zero stars get the win-streak warning text.
    /// </summary>
    [SkipRename]
    public void OnClickEndBattleButton()
	{
        TwoButtonPopup.InitArguments args = new TwoButtonPopup.InitArguments();
        args.titleText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.EndBattlePopup_Title);
		args.resourceType = BasePopup.ResourceType.NONE;
        args.firstButtonArg = null;
        args.firstButtonClickHandler = RequestEndBattle;
        args.firstButtonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Popup_Confirm);
        args.secondButtonArg = null;
        args.secondButtonClickHandler = DequeuePopup;
        args.secondButtonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Popup_Cancel);
        args.closeButtonArg = null;
        args.closeButtonClilckHandler = DequeuePopup;
        args.dontApplyTargetFrame = true;
        
        if (Main.instance.attackController.IsDuringBattle() == false)
        {
            // 피버모드 종료시 한번 더 경고.
            if (Main.instance.attackController.IsFeverMode() && !Main.instance.myPlayerDataManager.playerData.boostingData.CheckBoostingCouponAppliedByType(BoostingCouponType.BATTLE_FEVER) && !Main.instance.myPlayerDataManager.isMultiSearchAttack)
            {
                args.descText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Popup_EndFeverDesc);
                PopupManager.instance.Enqueue<TwoButtonPopup>(args , BasePopup.PopupType.NORMAL);
            }else
                RequestEndBattle(null);
        }
        else
        {
            if (!Main.instance.myPlayerDataManager.isMultiSearchAttack && Main.instance.gameMode == Main.GameModeType.ATTACK && Main.instance.myPlayerDataManager.playerData.enemyPlayerData.bgData.starsFromBattle == 0 )
            {                
                args.descText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.EndBattlePopup_WinningStreakForgive);
            }
            else
            {
                args.descText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.EndBattlePopup_Desc);  
            }
            
            PopupManager.instance.Enqueue<TwoButtonPopup>(args , BasePopup.PopupType.NORMAL);
        }
	}
	
	/// <summary>
	/// Closes the popup, skips any mission talk, then retreats; the direct call without a popup
	/// also runs the Dequeue.
	/// </summary>
	private void RequestEndBattle(object args)
	{
        PopupManager.instance.Dequeue();
        missionTalking.SkipTalk();
        Main.instance.attackController.Retreat();
	}

	/// <summary>
	/// Cancel and close both restore the end-battle button and hide the back-to-search button.
	/// </summary>
	private void DequeuePopup(object arg) {
        PopupManager.instance.Dequeue();
		if (endBattleButtonGo != null)
			endBattleButtonGo.SetActive(true);						

		if (backMultiSearchButtonGo != null)
			backMultiSearchButtonGo.SetActive(false);
	}
	#endregion		

	#region Coupon
	/// <summary>
	/// A missing coupon object is skipped, so a scene without one still initializes.
	/// </summary>
	public void ActivatePlunderBoostCoupon(bool isActive)
	{
		if (plunderCouponGo != null)
		{
			plunderCouponGo.SetActive(isActive);
		}
	}

    /// <summary>
    /// The tooltip appears only when the coupon yields a non-empty notice.
    /// </summary>
    [SkipRename]
    private void OnClickPlunderUpCouponButton()
    {		
		string useNotice = RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.boostingData.GetUseNotice(BoostingCouponType.PLUNDER_UP);
		if (!string.IsNullOrEmpty(useNotice))
		{
			Tooltip.ShowTooltip(useNotice);
		}		
    }
	
    [SkipRename]
    private void OnClickFeverCouponButton()
    {
		string useNotice = RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.boostingData.GetUseNotice(BoostingCouponType.BATTLE_FEVER);
		if (!string.IsNullOrEmpty(useNotice))
		{
			Tooltip.ShowTooltip(useNotice);
		}
    }
	#endregion
}
}
