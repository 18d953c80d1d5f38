/*
 * Drives the on-screen controls of a training battle, reading the hero list from the training
 * controller's heroObjectsInHeroTemple. The index in that list is used as the slot index into
 * heroDeployButtons, heroSkillButtons, heroDeadImages and skillIconSprite, so those lists must be
 * at least as long. Init runs on Start and on every later enable and sets up the hero buttons and
 * the mode-specific widgets; a frame later, WaitForRefresh lays out the hero and troop bars.
 * Clicking a hero skill button makes that hero myDeployedHero, styles its button through the
 * isPressedSkillButton setter and shows its skill card. The end-battle button either retreats at
 * once or queues a confirm popup whose buttons lead to RequestEndBattle or DequeuePopup.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using RenriVo.GUI.Popup;
using RenriVo.GUI.BaseSystem;
using Beebyte.Obfuscator;
using Player.Hero;
using RenriVo.GUI.Components;
using Player;
using Player.Bg;

namespace RenriVo.GUI.Hud
{
	public class TrainingHud : Hud 
	{
		/// <summary>
		/// Atlas sprite names for a skill button's pressed and normal looks; the
		/// isPressedSkillButton setter also sizes the button from the outer rect of these sprites.
		/// </summary>
		private const string BUTTON_PRESSED_NAME = "HudIcon_Medium_Base_pressed";
		private const string BUTTON_NAME = "HudIcon_Medium_Base_normal";

		public GameObject battleDeployButtonPrefab;

		public GameObject myInfo;
		public GameObject enemyInfo;

		public GameObject userInfoGo;				
		public GameObject guildInfoGo;

		public GameObject speedUpButton;

		public Transform bottomRightAnchor;
		public Transform troopBarLeft;
		private float screenRightEnd;

		public GameObject endBattleButtonGo;

		public GameObject skillInfoGo;
		public UILabel skillNameLabel;
		public UILabel skillDescLabel;
		public UITexture skillInfoTexture;

		public GameObject feverEffectGo;

		public GameObject heroList;
		public UIGrid heroGrid;
		public UISprite heroButtonBackground;

		/// <summary>
		/// The skill button clicked last, set by OnClickActiveSkill; the isPressedSkillButton
		/// setter styles this button and does nothing while it is null.
		/// </summary>
		private UIImageButton _pressedSkillButton;
		public List<UIImageButton> heroSkillButtons = new List<UIImageButton>();

		public List<UITexture> skillIconSprite = new List<UITexture>();

		/// <summary>
		/// One marker per hero slot: Init hides each one, and SetHeroDeadImage shows the one whose
		/// hero id matches.
		/// </summary>
		public GameObject[] heroDeadImages;

		public GameObject troopList;
		public List<AttackDeployButton> attackDeploybuttons;
		public List<AttackDeployButton> attackDeploybuttonsForPreset;
		public UIGrid deploybuttonsUiGrid;
		public UIPanel troopListPanel;

		public UILabel destroyedRateLabel;
		public UISlider destroyedRateBar;

		public UILabel remainTimeLabel;
        public UILabel remainTimeStateLabel;

		public GameObject normalUI;
		public GameObject overallDamageGo;

		public GameObject everyPlayHud;

		private List<RenriVo.GUI.Components.AttackDeployButton> _attackDeploybuttons = new List<RenriVo.GUI.Components.AttackDeployButton>();
		public List<AttackDeployButton> heroDeployButtons = new List<AttackDeployButton>();

		private UIPanel[] _uiPanels;
		private bool hideHud;

		public void SortAttackDeploybuttons()
		{
		}

		private bool _isPressedSkillButton;
		public bool isPressedSkillButton
		{
			get { return _isPressedSkillButton; }
			// While no skill button has been clicked, the early return drops the value, so the
			// getter keeps returning the old one.
			set
			{
				if (_pressedSkillButton == null) return;
				
				// Turns off every hero's SelectedRing first, so after the lines below at most the
				// pressed button shows its ring.
				InitSkillEffect();
				
				_isPressedSkillButton = value;
				_pressedSkillButton.target.spriteName = (value ? BUTTON_PRESSED_NAME : BUTTON_NAME);
				_pressedSkillButton.normalSprite = _pressedSkillButton.hoverSprite = _pressedSkillButton.pressedSprite = (value ? BUTTON_PRESSED_NAME : BUTTON_NAME);
				
				// The button's scale is set to the sprite's outer width and height, so switching
				// between the pressed and normal sprites also resizes the button.
				Rect rect = _pressedSkillButton.target.atlas.GetSprite(value ? BUTTON_PRESSED_NAME : BUTTON_NAME).outer;
				_pressedSkillButton.target.transform.localScale = new Vector3(rect.width, rect.height, 1);
				
				// Requires a child named SelectedRing; if there is none, FindChild returns null
				// and the access throws.
				_pressedSkillButton.transform.FindChild("SelectedRing").gameObject.SetActive(value);
				
				// Releasing the button also hides the skill info of every hero that has a
				// compHeroObject.
				if (! value)
                {
                    for(int heroDeployButtonIndex = 0;heroDeployButtonIndex < RenriVo.Controller.Main.instance.trainingController.heroObjectsInHeroTemple.Count;heroDeployButtonIndex++)
                    {
						if(RenriVo.Controller.Main.instance.trainingController.heroObjectsInHeroTemple[heroDeployButtonIndex].compHeroObject != null)
                        {
							RenriVo.Controller.Main.instance.trainingController.heroObjectsInHeroTemple[heroDeployButtonIndex].compHeroObject.HideSkillInfo();
                        }
                    }
                }
			}
		}
		/// <summary>
		/// Update consumes this flag: when it is set, Update grays the deployed hero's thumbnail
		/// and then clears the flag.
		/// </summary>
		public bool isHeroDeployed = false;

		public void ControlKeyboard()
		{
		}

		public delegate void OnFinishInitialization();
		/// <summary>
		/// Init invokes this only in TRAINING mode, after the user and guild info are shown.
		/// </summary>
		public OnFinishInitialization onInitFinishedHandler = null;
		
		void Start()
        {
            StartCoroutine(Init());

            _isStarted = true;
        }

		/// <summary>
		/// Unity calls OnEnable before Start, so this flag keeps the first enable from starting a
		/// second Init; every later re-enable runs Init again.
		/// </summary>
		private bool _isStarted = false;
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
			// The loop is bounded by the hero count but indexes heroDeployButtons. If no button
			// matches myDeployedHero, the flag stays set and the search repeats on the next frame.
			if (isHeroDeployed)
			{
				for (int heroDeployButtonIndex = 0; heroDeployButtonIndex < RenriVo.Controller.Main.instance.trainingController.heroObjectsInHeroTemple.Count; heroDeployButtonIndex++)
				{
					if(RenriVo.Controller.Main.instance.trainingController.myDeployedHero.id == heroDeployButtons[heroDeployButtonIndex].currentHeroObject.id)
					{
						// The path is built from the current thumbnail's name plus _Gray; for
						// example, a thumbnail named H becomes hero/texture/H_Gray.
						heroDeployButtons[heroDeployButtonIndex].heroThumb.mainTexture = RenriVo.Manager.ResourceManager.instance.LoadResource<Texture2D>("hero/texture/" + heroDeployButtons[heroDeployButtonIndex].heroThumb.mainTexture.name + "_Gray");
						isHeroDeployed = false;
						return;
					}
				}
			}
			else
			{
				ControlKeyboard();
			}
        }
		
		/// <summary>
		/// Everything before the final yield runs in the coroutine's first step, so the HUD is set
		/// up in the same frame that StartCoroutine is called; only the trailing yield delays
		/// completion by one frame.
		/// </summary>
		public IEnumerator Init()
		{
			RenriVo.Controller.MainController.TrainingController trainingController = RenriVo.Controller.Main.instance.trainingController;

			int heroCount = trainingController.heroObjectsInHeroTemple.Count;

			isHeroDeployed = false;

            // The remaining-time labels are visible only in TRAINING mode.
            remainTimeStateLabel.gameObject.SetActive(RenriVo.Controller.Main.instance.gameMode == RenriVo.Controller.Main.GameModeType.TRAINING);
            remainTimeLabel.gameObject.SetActive(RenriVo.Controller.Main.instance.gameMode == RenriVo.Controller.Main.GameModeType.TRAINING);

			endBattleButtonGo.SetActive(true);

			skillInfoGo.SetActive(false);
			
			if (heroCount > 0)
			{
				heroList.gameObject.SetActive(true);
				
				for (int heroDeployButtonIndex = 0; heroDeployButtonIndex < heroCount; heroDeployButtonIndex++)
				{
					// Binds each slot's deploy button to the hero at the same index and clears any
					// dead marker left over from an earlier run.
					heroDeployButtons[heroDeployButtonIndex].GetComponent<AttackDeployButton>().Init(RenriVo.Controller.Main.instance.trainingController.heroObjectsInHeroTemple[heroDeployButtonIndex]);
					heroDeadImages[heroDeployButtonIndex].SetActive(false);
				}
			}

			// This starts before the mode switch, but it waits one frame before it positions the
			// bars.
			StartCoroutine(WaitForRefresh());
				
			// Only TRAINING has a case, so in any other mode the info panels, the init handler and
			// the back-button binding are left as they were.
			switch (RenriVo.Controller.Main.instance.gameMode)
			{
			case RenriVo.Controller.Main.GameModeType.TRAINING:
				guildInfoGo.SetActive(true);
				userInfoGo.SetActive(true);
			
				if (null != onInitFinishedHandler)
					onInitFinishedHandler();
		
				// The device back button then opens the same end-battle flow as the on-screen
				// button.
				RenriVo.Controller.Main.instance.backButtonAction = OnClickEndBattleButton;
				
				break;
			}

			feverEffectGo.SetActive(false);
			
			yield return null;
		}

		/// <summary>
		/// Runs one frame after it starts, then moves the hero bar left by whole grid cells and
		/// places the troop bar 600 units to its right. With cellWidth 100 and 3 heroes, heroList x
		/// = -50 + 2 * -100 = -250 and troopList x = 350.
		/// </summary>
		IEnumerator WaitForRefresh()
		{
			yield return null;
			
			int heroCount = RenriVo.Controller.Main.instance.trainingController.heroObjectsInHeroTemple.Count;
			
			if (heroCount > 0)
			{
				float gridSize = -heroGrid.cellWidth;
				
				heroList.transform.localPosition = new Vector3(gridSize * .5f + (heroCount - 1) * gridSize, heroList.transform.localPosition.y, heroList.transform.localPosition.z);
				
				troopList.transform.localPosition = new Vector3(heroList.transform.localPosition.x + 600, troopList.transform.localPosition.y, troopList.transform.localPosition.z);
				
				troopListPanel.transform.localPosition = new Vector3(0, 0, -1);
				// The troop panel's clip region spans from troopBarLeft to screenRightEnd. With
				// bottomRightAnchor x 480 and troopList x 350, screenRightEnd = 610; with
				// troopBarLeft x -300, the center is 155 and the width is 910 plus the clip
				// softness.
				screenRightEnd = bottomRightAnchor.localPosition.x * 2 - troopList.transform.localPosition.x;
				troopListPanel.clipRange = new Vector4((screenRightEnd + troopBarLeft.localPosition.x) / 2, 0, screenRightEnd - troopBarLeft.localPosition.x + troopListPanel.clipSoftness.x, 0);
			}
			else
			{
				heroList.gameObject.SetActive(false);
				
				// Without heroes, the troop bar sits at a fixed x of 493.5 and the clip range is
				// worked out in the same way.
				troopList.transform.localPosition = new Vector3(493.5f, troopList.transform.localPosition.y, troopList.transform.localPosition.z);
				
				troopListPanel.transform.localPosition = new Vector3(0, 0, -1);
				screenRightEnd = bottomRightAnchor.localPosition.x * 2 - troopList.transform.localPosition.x;
				troopListPanel.clipRange = new Vector4((screenRightEnd + troopBarLeft.localPosition.x) / 2, 0, screenRightEnd - troopBarLeft.localPosition.x + troopListPanel.clipSoftness.x, 0);
			}
		}
		
		private bool _isNormalMode = false;
		public void InitAttackUI(bool isNormalMode = true)
		{
			// The field starts false, so a first call with isNormalMode false returns at once;
			// only a change of mode does any work.
			if (_isNormalMode == isNormalMode) return;
			_isNormalMode = isNormalMode;
			
			normalUI.SetActive(isNormalMode);
			
			if(everyPlayHud != null && Manager.EveryPlayManager.instance.IsRecordingModeEnabled())
				everyPlayHud.SetActive(true);
			
			// The speed-up button appears only outside normal mode, while the damage readout is
			// shown in both modes.
			speedUpButton.SetActive(! isNormalMode);
			
			overallDamageGo.SetActive(true);
			
			// Hides every skill button and its ring; a skill button reappears only through
			// ShowSkillButtons.
			InitSkillButton();
			InitSkillEffect();
		}
		
		/// <summary>
		/// Reuses the existing slot button at heroNum instead of creating one, and returns null
		/// when that button's Init reports failure.
		/// </summary>
		public RenriVo.GUI.Components.AttackDeployButton CreateHeroDeployButton(int heroNum, bool isPresetTroop, HeroObject heroObject)
		{
			if (! heroDeployButtons[heroNum].Init(heroObject))
				return null;
			return heroDeployButtons[heroNum];
		}
		
		/// <summary>
		/// Instantiates a new troop button under the deploy grid at 0.8 scale and initializes it
		/// with the count, level, preset flag and troop type.
		/// </summary>
		public RenriVo.GUI.Components.AttackDeployButton CreateDeployButton(Player.Troop.TroopType deployTroopType, int troopCount, int level, bool isPresetTroop)
		{
			GameObject createButton = GameObject.Instantiate(battleDeployButtonPrefab) as GameObject;
			RenriVo.GUI.Components.AttackDeployButton deployButton = createButton.GetComponent<RenriVo.GUI.Components.AttackDeployButton>();
			deployButton.transform.parent = deploybuttonsUiGrid.transform;
			deployButton.transform.localPosition = Vector3.zero;
			deployButton.transform.localScale = Vector3.one * 0.8f;
			deployButton.Init(troopCount, level, isPresetTroop, deployTroopType);

			return deployButton;
		}
		
		public void DeleteOldButtons()
		{
			Base.RenriVoUtility.DeleteChildObject(deploybuttonsUiGrid.gameObject, true);
		}
		
		public void ArrangeDeployButtons(int troopDeployButtonCount)
		{

			// Asks the UIGrid to lay out its children again, then makes the first active button
			// the selected troop type and marks it pressed; if no child is active, nothing is
			// selected.
			deploybuttonsUiGrid.repositionNow = true;
			
			for (int childIndex = 0; childIndex < deploybuttonsUiGrid.transform.childCount; childIndex++)
			{
				if (deploybuttonsUiGrid.transform.GetChild(childIndex).gameObject.activeSelf)
				{
					RenriVo.Controller.Main.instance.trainingController.SetDeployTroopType(deploybuttonsUiGrid.transform.GetChild(childIndex).GetComponent<RenriVo.GUI.Components.AttackDeployButton>().deployTroopType);
					deploybuttonsUiGrid.transform.GetChild(childIndex).GetComponent<RenriVo.GUI.Components.AttackDeployButton>().isPressed = true;
					break;
				}
			}
		}

		public void InitSkillButton()
		{
			// Each skill button must have a SelectedRing child; both the ring and the button are
			// hidden for every hero slot.
			for (int heroIndex = 0; heroIndex < RenriVo.Controller.Main.instance.trainingController.heroObjectsInHeroTemple.Count; heroIndex++)
            {
				heroSkillButtons[heroIndex].transform.FindChild("SelectedRing").gameObject.SetActive(false);
				heroSkillButtons[heroIndex].gameObject.SetActive(false);
			}
		}
		
		public void InitSkillEffect()
		{
			for (int heroIndex = 0; heroIndex < RenriVo.Controller.Main.instance.trainingController.heroObjectsInHeroTemple.Count; heroIndex++)
            {
				heroSkillButtons[heroIndex].transform.FindChild("SelectedRing").gameObject.SetActive(false);
            }
		}
		
		/// <summary>
		/// Order matters here: myDeployedHero is set before IsPressActiveSkill sets its input mode,
		/// and _pressedSkillButton is set before the setter styles it, because the setter ignores
		/// calls while that field is null.
		/// </summary>
		private void OnClickActiveSkill(int heroIndex)
		{
			int heroCount = RenriVo.Controller.Main.instance.trainingController.heroObjectsInHeroTemple.Count;

		
			// 다른 타 heroSkillButtions 꺼주는 부분.
			for(int i = 0 ; i < heroCount; i++)
            {
				if(i!= heroIndex)
                {
                    heroSkillButtons [i].target.spriteName = BUTTON_NAME;
                    heroSkillButtons [i].normalSprite = heroSkillButtons [i].hoverSprite = heroSkillButtons [i].pressedSprite = BUTTON_NAME;
                }
            }
			
			HeroObject clickHero = RenriVo.Controller.Main.instance.trainingController.heroObjectsInHeroTemple[heroIndex];
			RenriVo.Controller.Main.instance.trainingController.myDeployedHero = clickHero;
			RenriVo.Controller.Main.instance.trainingController.SetHeroSelectEffect(clickHero, true);

			// Hides every hero's skill info, then shows only the clicked hero's; this expects the
			// clicked hero to have a compHeroObject.
			for (int heroObjectIndex=0; heroObjectIndex < RenriVo.Controller.Main.instance.trainingController.heroObjectsInHeroTemple.Count;heroObjectIndex++)
			{
				if(RenriVo.Controller.Main.instance.trainingController.heroObjectsInHeroTemple[heroObjectIndex].compHeroObject != null)
				{
					RenriVo.Controller.Main.instance.trainingController.heroObjectsInHeroTemple[heroObjectIndex].compHeroObject.HideSkillInfo();
				}
			}

			RenriVo.Controller.Main.instance.trainingController.myDeployedHero.compHeroObject.ShowSkillInfo();

			_pressedSkillButton = heroSkillButtons[heroIndex];
			IsPressActiveSkill(true, heroIndex);
			
			if (clickHero.currentHeroActiveSkillTable != null)
			{
				// UpdateSkillInfo runs before the table's texture, name, level and description are
				// read.
				clickHero.UpdateSkillInfo();
				
				Player.Skill.SkillCommonTable skillInfo = clickHero.currentHeroActiveSkillTable;
				
				string spriteName = skillInfo.texturePath;
				skillInfoTexture.mainTexture = RenriVo.Manager.ResourceManager.instance.LoadResource<Texture2D>((spriteName));
				// For example, name X at level 3 gives X (Lv3).
				skillNameLabel.text = string.Format("{0}{1}", skillInfo.name, " (Lv" + skillInfo.level + ")");
				skillDescLabel.text = string.Format("{0}", skillInfo.shortDesc);
				
				// Switching the panel off and then on makes its components receive OnDisable and
				// OnEnable even when it was already visible.
				skillInfoGo.SetActive(false);
				skillInfoGo.SetActive(true);
			}
		}
		
		/// <summary>
		/// Each of these handlers passes a fixed slot index from 0 to 2.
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
		/// Uses only the first deploy button whose hero id matches and places its skill button 126
		/// units above it at z -0.5.
		/// </summary>
		public void ShowSkillButtons(string heroId, bool isShow)
		{
			for(int heroObjectIndex= 0;heroObjectIndex < RenriVo.Controller.Main.instance.trainingController.heroObjectsInHeroTemple.Count; heroObjectIndex++)
            {
				if(heroDeployButtons[heroObjectIndex].currentHeroObject.id == heroId)
                {
                    heroSkillButtons[heroObjectIndex].transform.localPosition = new Vector3(heroDeployButtons[heroObjectIndex].transform.localPosition.x, heroDeployButtons[heroObjectIndex].transform.localPosition.y + 126f, -0.5f);
					heroSkillButtons[heroObjectIndex].gameObject.SetActive(isShow);
					// Clears the pressed look of the last clicked skill button, which also hides
					// all skill info.
					isPressedSkillButton = false;
					break;
                }
            }
		}

		public void ChangeActiveSkillButton(HeroObject heroObject)
		{
			// If no hero id matches, the index stays 0 and slot 0's icon is the one updated.
			int heroObjectIndex = 0;
			List<HeroObject> heroList = RenriVo.Controller.Main.instance.trainingController.heroObjectsInHeroTemple;

			for(int heroListIndex = 0; heroListIndex < heroList.Count; heroListIndex ++)
			{
				if(heroObject.id == heroList[heroListIndex].id)
				{
					heroObjectIndex = heroListIndex;
					break;
				}
			}

			if(skillIconSprite[heroObjectIndex]!= null)
			{
				skillIconSprite[heroObjectIndex].mainTexture = heroObject.currentHeroActiveSkillTable.iconTexture;
				skillIconSprite[heroObjectIndex].transform.localPosition = new Vector3(0, 0, -1f);
				// MakePixelPerfect sizes the icon to its texture's pixel dimensions.
				skillIconSprite[heroObjectIndex].MakePixelPerfect();
			}
		}
		
		/// <summary>
		/// Because the setter can drop the value, input mode follows isPressedSkillButton as
		/// stored, not the pressed argument.
		/// </summary>
		public void IsPressActiveSkill(bool pressed, int heroIndex)
		{
			isPressedSkillButton = pressed;
			
			// Reports a deploy click with TroopType.NONE to the controller before skill input is
			// turned on or off.
			RenriVo.Controller.Main.instance.trainingController.OnDeployButtonClick(Player.Troop.TroopType.NONE, false);
			
			if (isPressedSkillButton)
				RenriVo.Controller.Main.instance.trainingController.myDeployedHero.isHeroSkillInputMode = true;
			else
				RenriVo.Controller.Main.instance.trainingController.myDeployedHero.isHeroSkillInputMode = false;
		}
		
		/// <summary>
		/// Hides only the skill button of the first matching hero.
		/// </summary>
		public void DeactiveSkillButton(string heroObjectId)
		{
			int heroCount = RenriVo.Controller.Main.instance.trainingController.heroObjectsInHeroTemple.Count;
			
			for (int heroIndex = 0; heroIndex < heroCount; heroIndex++)
			{
				if (heroObjectId == RenriVo.Controller.Main.instance.trainingController.heroObjectsInHeroTemple[heroIndex].id)
				{
					heroSkillButtons[heroIndex].gameObject.SetActive(false);
					return;
				}
			}
		}
		
		public void SetHeroDeadImage(string heroId)
		{
			int heroCount = RenriVo.Controller.Main.instance.trainingController.heroObjectsInHeroTemple.Count;

			// Unlike DeactiveSkillButton, this does not stop at the first match, so every slot
			// with that id is marked dead.
			for (int heroIndex = 0; heroIndex < heroCount; heroIndex++)
			{
				if (heroId == RenriVo.Controller.Main.instance.trainingController.heroObjectsInHeroTemple[heroIndex].id)
					heroDeadImages[heroIndex].SetActive(true);
			}
		}

		#region 종료 버튼 처리

		[SkipRename]
		public void OnClickEndBattleButton()
		{
			TwoButtonPopup.InitArguments popupInit = new TwoButtonPopup.InitArguments();
			popupInit.titleText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.EndBattlePopup_Title);
			popupInit.resourceType = BasePopup.ResourceType.NONE;
			popupInit.firstButtonArg = null;
			popupInit.firstButtonClickHandler = RequestEndBattle;
			popupInit.firstButtonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Popup_Confirm);
			popupInit.secondButtonArg = null;
			popupInit.secondButtonClickHandler = DequeuePopup;
			popupInit.secondButtonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Popup_Cancel);

			popupInit.closeButtonArg = null;
			popupInit.closeButtonClilckHandler = DequeuePopup;

			popupInit.dontApplyTargetFrame = true;

			if (! RenriVo.Controller.Main.instance.trainingController.IsDuringBattle())
			{
				if (RenriVo.Controller.Main.instance.trainingController.IsFeverMode())
				{
					popupInit.descText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Popup_EndFeverDesc);
					PopupManager.instance.Enqueue<TwoButtonPopup>(popupInit);
				}
				else
				{
					RequestEndBattle(null);
				}
			}
			else
			{
				popupInit.descText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.EndBattlePopup_Desc);
				PopupManager.instance.Enqueue<TwoButtonPopup>(popupInit);
			}
		}
		
		private void RequestEndBattle(object args)
		{
			// This is reached from the popup's confirm button and is also called with null
			// directly from OnClickEndBattleButton.
			PopupManager.instance.Dequeue();
			RenriVo.Controller.Main.instance.trainingController.Retreat();
		}
		
		private void DequeuePopup(object arg)
		{
			PopupManager.instance.Dequeue();
			// Shows the end-battle button again if it still exists.
			if (endBattleButtonGo != null)
			{
				endBattleButtonGo.SetActive(true);
			}
		}
		#endregion
	}
}
