/*
 * Lets the player pick which hero stands in one selected hero temple, and shows a panel of details
 * for that hero. Init reads the temple from its arguments and builds a sorted, scrolling list of
 * hero buttons. It then finds the hero already placed there and fills the panel with level,
 * experience, skills, stats and equipment. A click goes to OnClickPlaceListButton, which asks for
 * confirmation when the hero sits in another temple, and then to PlaceHeroFromAnotherTemple. That
 * method toggles or swaps selectedHero, refreshes the panel, rebuilds the model through ChangeHero
 * and informs the build controller. Each frame, Update polls the selected hero's sleep timer and
 * hides the comment bubble two seconds after a change.
 */
using UnityEngine;
using Player.Hero;
using Player.Skill;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using HeroEnhance;
using LocalizationSystem;

/// <summary>
/// Window built on BaseWindow; Init only populates it when handed an InitArguments value, and
/// RefreshWindow re-runs Init with the stored copy.
/// </summary>
public class PlaceHeroWindow : BaseWindow
{
	/// <summary>
	/// Signature of the callback that Close invokes once and then clears.
	/// </summary>
	public delegate void CloseButtonClickDelegate();

	private const float _scrollViewItemLimit = 6f;

	public UnityEngine.GameObject helpButton;

	public UnityEngine.GameObject nextButtons;

	public UnityEngine.GameObject moveButtons;

	public UICircularContents heroListGrid;

	public UIPanel heroListPanel;

	public UIDraggablePanel heroDraggablePanel;

	/// <summary>
	/// Hero placed in this temple and shown in the panel; null means the temple is empty.
	/// FindBgTempleHero and ChangeHero replace it with a UI hero created under heroModel.
	/// </summary>
	public Player.Hero.HeroObject selectedHero;

	/// <summary>
	/// Hero selected before the latest click; ChangeHero unlinks it from the temple and destroys
	/// its model when it differs from selectedHero.
	/// </summary>
	public Player.Hero.HeroObject prevHero;

	private Player.Hero.HeroData _heroData;

	public Player.Bg.BgHeroTemple heroTemple;

	/// <summary>
	/// Sorted copy of the player's heroes; grid indices handed to OnItemChangeHandler index into
	/// this list.
	/// </summary>
	private List<Player.Hero.HeroObject> _heroObjects = new List<Player.Hero.HeroObject>();

	/// <summary>
	/// Only buttons whose Init succeeded; there are at most as many as the panel can show, so it
	/// can be shorter than _heroObjects.
	/// </summary>
	private List<PlaceListButtonMsgHandler> _buttonMsgHandlerList = new List<PlaceListButtonMsgHandler>();

	/// <summary>
	/// Previously selected button, used to stop that hero's comment audio when another is chosen.
	/// </summary>
	private PlaceListButtonMsgHandler _oldSelectedMsgHandler;

	/// <summary>
	/// Button of the hero currently placed; PlaceHeroFromAnotherTemple shifts it into
	/// _oldSelectedMsgHandler before replacing it.
	/// </summary>
	private PlaceListButtonMsgHandler _curSelectedMsgHandler;

	/// <summary>
	/// Last clicked button, kept here because the yes/no popup callback does not receive it.
	/// </summary>
	private PlaceListButtonMsgHandler _btnMsgHandler;

	private string _oldCommentAudioId;

	private string _curCommentAudioId;

	/// <summary>
	/// Gem price last computed by SetFinishCost; FinishSleepNow charges exactly this amount.
	/// </summary>
	private int _currentFinishCost;

	/// <summary>
	/// True while the comment bubble is counting down; Update clears it once _heroCommentTimer
	/// reaches 2 seconds.
	/// </summary>
	private bool _heroChanged;

	private float _heroCommentTimer;

	/// <summary>
	/// Reset to 0 by Init and otherwise only read or written through currCheckCount.
	/// </summary>
	private int _currCheckCount;

	/// <summary>
	/// Drag amount from 0 to 1 set by SetHeroMiniInfo; MoveHeroPos applies it once and resets it to
	/// 0.
	/// </summary>
	private float _selectHeroPosX;

	public Transform heroModel;

	public UISlider expSlider;

	public HeroGradeComponent heroGradeComponent;

	public UnityEngine.GameObject heroListComponentPrefab;

	public UnityEngine.GameObject weaponGo;

	public UnityEngine.GameObject armorsGo;

	public UIGrid armorGrid;

	public UnityEngine.GameObject armorFirstGo;

	public UnityEngine.GameObject armorSecondGo;

	public UnityEngine.GameObject armorThirdGo;

	public UnityEngine.GameObject sleepingGo;

	public UILabel remainingTimeLabel;

	/// <summary>
	/// Remaining sleep time last shown; the label and cost are rebuilt only when the timer reports
	/// a different value.
	/// </summary>
	private long _oldSleepRemainingTime;

	public UnityEngine.GameObject afterSelect;

	public UnityEngine.GameObject beforeSelect;

	public UILabel title;

	public UILabel heroName;

	public UILabel heroLevel;

	public UILabel heroExp;

	public UILabel heroAttackType;

	public UILabel heroHp;

	public UILabel heroDamage;

	public UILabel heroSpeed;

	public UILabel finishCost;

	public UITexture passiveSkillIcon;

	public UITexture activeSkillIcon;

	public UITexture weaponIcon;

	public UITexture armorFirstIcon;

	public UITexture armorSecondIcon;

	public UITexture armorThirdIcon;

	public UISprite weaponBackground;

	public UISprite armorFirstBackground;

	public UISprite armorSecondBackground;

	public UISprite armorThirdBackground;

	public UnityEngine.GameObject heroCommentGo;

	public UILabel heroCommentLabel;

	public UnityEngine.GameObject particleCompleteSleep;

	/// <summary>
	/// Equipped item shown in each slot, or null for an empty slot; SetEquipments fills these and
	/// the tooltip methods read them.
	/// </summary>
	private HeroEquipmentProductTable _weaponProductTable;

	private HeroEquipmentProductTable _firstArmorProductTable;

	private HeroEquipmentProductTable _secondArmorProductTable;

	private HeroEquipmentProductTable _thirdArmorProductTable;

	/// <summary>
	/// Kept so Close can run the callback and RefreshWindow can call Init again.
	/// </summary>
	private PlaceHeroWindow.InitArguments _initArgs;

	public int currCheckCount
	{
		get { return _currCheckCount; }
		set { _currCheckCount = value; }
	}

	/// <summary>
	/// selectedBgObject is cast to BgHeroTemple in Init; callbackObject runs when the window
	/// closes.
	/// </summary>
	public struct InitArguments
	{
		public Player.Bg.BgObject selectedBgObject;

		public PlaceHeroWindow.CloseButtonClickDelegate callbackObject;
	}

	/// <summary>
	/// Returns early, with only the help button hidden, when the argument is not InitArguments. The
	/// buttons must exist before FindBgTempleHero searches them, and SetHeroMiniInfo sets
	/// _selectHeroPosX before the coroutine applies it one frame later.
	/// </summary>
	public override void Init(System.Object windowInitArg)
	{
		base.Init(windowInitArg);
		helpButton.SetActive (false);

		if (windowInitArg is PlaceHeroWindow.InitArguments)
		{
			_initArgs = (InitArguments)windowInitArg;
		}
		else
		{
			return;
		}

		// The as cast yields null when the selected background object is not a hero temple.
		heroTemple = _initArgs.selectedBgObject as Player.Bg.BgHeroTemple;

		_heroData = Main.instance.myPlayerDataManager.playerData.heroData;
		title.text = LocalizationTable.instance.GetString(LocalizationType.PlaceHeroWindow_Title);
		_currCheckCount = 0;

		this.InitHeroListButtons();
		this.FindBgTempleHero();
		this.SetHeroMiniInfo();
		StartCoroutine(this.MoveHeroPos());
	}

	/// <summary>
	/// Clears isNewHero on every listed hero, so none of them sorts first or counts as new after
	/// the window closes. The callback is nulled after use, so a second Close does not repeat it.
	/// </summary>
	public override void Close()
	{
		base.Close();

		for(int i = 0 ; i < _heroObjects.Count ; ++i)
		{
			_heroObjects[i].isNewHero = false;
		}

		this.DestroyUIHero();
		if (_initArgs.callbackObject != null)
		{
			_initArgs.callbackObject();
			_initArgs.callbackObject = null;
		}

	}

	/// <summary>
	/// Rebuilds the list and the panel but keeps selectedHero; unlike RefreshWindow, it does not
	/// look up the temple's hero again.
	/// </summary>
	public void RefreshHero()
	{
		this.InitHeroListButtons();
		this.SetHeroMiniInfo();
	}

	/// <summary>
	/// Destroys all grid children and recreates one button per visible slot from a fresh, sorted
	/// copy of the player's heroes.
	/// </summary>
	public void InitHeroListButtons()
	{
		this._heroObjects.Clear();
		this._buttonMsgHandlerList.Clear();

		RenriVo.Base.RenriVoUtility.DeleteChildObject(this.heroListGrid.gameObject, true);

		// Copying into a new list lets the sort reorder this window's view without reordering the
		// player data's list.
		this._heroObjects = new List<HeroObject> (Main.instance.myPlayerDataManager.playerData.heroData.heroObjects);
		
		// The lambda's first argument is cmp2, so comparing cmp1 against cmp2 gives descending
		// order. A new hero comes first, then higher grade, then higher level, then higher
		// heroType. Example: a grade 3 hero compared with a grade 5 hero gives 5.CompareTo(3) > 0,
		// so the grade 3 hero goes after.
		this._heroObjects.Sort((cmp2, cmp1) =>
		                       {
			// XOR is true only when exactly one of the two heroes is new; when both or neither are
			// new, the grade and level keys decide.
			if(cmp1.isNewHero ^ cmp2.isNewHero)
			{
				if(cmp1.isNewHero) return 1;
				if(cmp2.isNewHero) return -1;
			}
			
			var h1 = cmp1.heroProductTable;
			var h2 = cmp2.heroProductTable;
			if (h1.grade == h2.grade)
			{
				if (h1.level == h2.level)
				{
					return h1.heroType.CompareTo(h2.heroType);
				}
				else
				{
					return h1.level.CompareTo(h2.level);
				}
			}
			else
			{
				return h1.grade.CompareTo(h2.grade);
			}
		});
		
		// The grid only gets as many button objects as fit in its panel. For example, 20 heroes
		// with room for 8 create 8 buttons and show the move buttons, while 5 heroes create 5
		// buttons and hide them.
		int maxCount = this.heroListGrid.GetMaxObjectCountIndPanel ();
		
		if (_heroObjects.Count > maxCount)
		{
			this.moveButtons.SetActive(true);
		}
		else
		{
			maxCount = _heroObjects.Count;
			this.moveButtons.SetActive(false);
		}
		
		for(int i = 0 ; i < maxCount ; ++i)
		{
			UnityEngine.GameObject listButtonGo = UnityEngine.Object.Instantiate(this.heroListComponentPrefab) as UnityEngine.GameObject;
			PlaceListButtonMsgHandler btnMsgHandler = listButtonGo.AddComponent<PlaceListButtonMsgHandler>();
			btnMsgHandler.gameObject.transform.parent = this.heroListGrid.gameObject.transform;
			btnMsgHandler.gameObject.transform.localScale = new Vector3 (0.8f, 0.8f, 0.8f);
			btnMsgHandler.gameObject.transform.localPosition = UnityEngine.Vector3.zero;
			// A button whose Init returns false is destroyed at once and never enters
			// _buttonMsgHandlerList.
			if (btnMsgHandler.Init(this._heroObjects [i], this.heroListGrid, this.selectedHero))
			{
				this._buttonMsgHandlerList.Add(btnMsgHandler);
			}
			else
			{
				UnityEngine.Object.Destroy(listButtonGo);
				listButtonGo = null;
			}
		}
		
		// ArrangeChildObjects receives the full hero count rather than the button count, so the
		// scroll range covers every hero and OnItemChangeHandler refills buttons as they scroll.
		this.heroListGrid.onItemChangeHandler = OnItemChangeHandler;
		
		this.heroListGrid.ArrangeChildObjects (_heroObjects.Count);
	}

	/// <summary>
	/// Returns true when player data has a hero in this temple, creates its UI model under
	/// heroModel and links it to this temple. prevHero is set to the same object so a later
	/// ChangeHero sees no change until another hero is picked. Only buttons that currently exist
	/// are searched for the checkbox to uncheck.
	/// </summary>
	public bool FindBgTempleHero()
	{
		Player.Hero.HeroObject heroObjectInBgTemple = Main.instance.myPlayerDataManager.playerData.heroData.GetHeroObjectInTempHero (this.heroTemple.id);

		if (heroObjectInBgTemple != null)
		{
			this.selectedHero = Main.instance.myPlayerDataManager.playerData.heroData.CreateUIHero(this.heroModel.gameObject, heroObjectInBgTemple.heroProductTable, heroObjectInBgTemple.id, false);
			this.selectedHero.currentBgHeroTemple = this.heroTemple;
			this.prevHero = this.selectedHero;

			for (int i = 0; i < this._buttonMsgHandlerList.Count; ++i)
			{
				if (heroObjectInBgTemple.id == this._buttonMsgHandlerList[i].buttonHeroObject.id)
				{
					this._curSelectedMsgHandler = this._buttonMsgHandlerList[i];
					this._curSelectedMsgHandler.heroListComponent.checkboxGo.GetComponent<UICheckbox>().isChecked = false;
				}
			}

			return true;
		}

		this.selectedHero = null;
		this.prevHero = null;

		return false;
	}

	/// <summary>
	/// Runs every frame to keep the sleep display, the comment bubble and the list panel position
	/// up to date.
	/// </summary>
	private void Update()
	{
		if (this.selectedHero != null)
		{
			HeroObject heroObject = _heroData.GetHeroObjectByHeroID(this.selectedHero.id);
			// A nonzero sleepStartTime means the hero is asleep; SetFinishCost runs every frame
			// but rewrites labels only when the timer changes.
			if (heroObject.sleepStartTime != 0)
			{
				if (this.sleepingGo.activeSelf == false)
				{
					sleepingGo.SetActive(true);
				}


				SetFinishCost(heroObject);
			}
			else if (this.sleepingGo.activeSelf) 
			{
				selectedHero.FinishSleepNow();
				heroObject.FinishSleepNow();
				
				sleepingGo.SetActive(false);		
				RefreshHero();


			}
		}
			

		if (_heroChanged)
		{
			this._heroCommentTimer += Time.deltaTime;

			// Subtracting 2 rather than zeroing keeps the frame's overshoot, though _heroChanged
			// is cleared anyway.
			if (_heroCommentTimer >= 2.0f)
			{
				if (this.heroCommentGo.activeSelf)
				{
					this.heroCommentGo.SetActive(false);
				}
				
				this._heroCommentTimer -= 2.0f;
				_heroChanged = false;
			}
		}




		// Forces the clip center's y and the panel's local y back to 0 every frame, so only the
		// horizontal scroll offset survives.
		Vector4 clipRange = this.heroListPanel.clipRange;
		this.heroListPanel.clipRange = new Vector4 (clipRange.x, 0, clipRange.z, clipRange.w);
		Vector3 clipPos = this.heroListPanel.gameObject.transform.localPosition;
		this.heroListPanel.gameObject.transform.localPosition = new Vector3 (clipPos.x, 0, clipPos.z);
	}

	/// <summary>
	/// Waits one frame before scrolling to the selected hero's position, then resets the stored
	/// amount so a later run starts at the beginning.
	/// </summary>
	private IEnumerator MoveHeroPos()
	{
		yield return null;

		this.heroDraggablePanel.SetDragAmount(this._selectHeroPosX, 0, false);

		this._selectHeroPosX = 0.0f;
	}

	public void DestroyUIHero()
	{
		if (this.selectedHero != null)
		{
			this.selectedHero.DestroyHeroGo();
			this.selectedHero = null;
		}
	}

	/// <summary>
	/// Highlights the selected hero's button, shows the first comment line from its type table and
	/// starts the 2-second bubble timer. It then fills either the detail panel or the empty-temple
	/// panel.
	/// </summary>
	public void SetHeroMiniInfo()
	{
		if (this.selectedHero != null)
		{
			for (int i = 0; i < this._buttonMsgHandlerList.Count(); ++i)
			{
				Player.Hero.HeroObject heroListHeroObject = this._buttonMsgHandlerList[i].buttonHeroObject;

				if (heroListHeroObject == null)
				{
					// A button without a hero object ends the whole method, so the panel below is
					// not refreshed on that call.
					return;
				}
				if (heroListHeroObject.id == this.selectedHero.id )
				{
					this._buttonMsgHandlerList[i].GetComponent<HeroListComponent>().selectedEffectGo.SetActive(true);
					this.heroCommentGo.SetActive(true);
					HeroTypeInfoTable heroTable = HeroTable.instance.GetHeroTypeInfoTable(this.selectedHero.heroProductTable.heroType);
					this.heroCommentLabel.text = LocalizationTable.instance.GetString(heroTable.heroCommentList.ElementAt(0));
					this._heroChanged = true;
					this._heroCommentTimer = 0f;
					
					// Buttons 0 to 4 keep the list at its start; beyond that, the drag amount is
					// index over button count, e.g. index 6 of 8 buttons gives 0.75.
					if (i < 5f)
					{
						this._selectHeroPosX = 0.0f;
					}
					else
					{
						this._selectHeroPosX = (float)i / (float)this._buttonMsgHandlerList.Count();
					}
					break;
				}
			}
		}

		// afterSelect and beforeSelect are mutually exclusive, and the local SetActive shows or
		// hides the hero's 3D model to match.
		if (this.selectedHero != null)
		{
			HeroObject heroObject = _heroData.GetHeroObjectByHeroID(this.selectedHero.id);
			if(heroObject.sleepStartTime != 0)
			{
				this.sleepingGo.SetActive(true);
				SetFinishCost(heroObject);
			}
			else if (this.sleepingGo.activeSelf) 
			{
				this.sleepingGo.SetActive(false);		
			}
			
			this.SetMiniInfoNameLevel(this.selectedHero);
			this.SetMiniInfoSkills();
			this.SetMiniInfoProperty(this.selectedHero.heroProductTable);
			// Equipment is read from the player-data hero with the same id, not from the UI hero
			// object.
			this.SetEquipments(_heroData.GetHeroObjectByHeroID(this.selectedHero.id));
			this.afterSelect.SetActive(true);
			this.beforeSelect.SetActive(false);
			SetActive(true);
		}
		else
		{
			this.afterSelect.SetActive(false);
			this.beforeSelect.SetActive(true);
			SetActive(false);
		}
	}

	/// <summary>
	/// Hides the model before pushing the hero info window so it does not show through.
	/// </summary>
	public void SetHeroInformationWindow(Player.Hero.HeroObject heroObject)
	{
		this.SetActive(false);
		WindowManager.instance.PushWindow<HeroInfoWindow>(heroObject, true);
	}

	/// <summary>
	/// Only toggles the model object; does nothing when no hero is selected or the hero has no
	/// model.
	/// </summary>
	public void SetActive(bool isActive)
	{
		if (selectedHero != null && selectedHero.compHeroObject != null)
			selectedHero.compHeroObject.gameObject.SetActive(isActive);
	}

	/// <summary>
	/// Commits the current selection to the temple and the displayed model, and always sends the
	/// cached temple list to the action log.
	/// </summary>
	public void ChangeHero()
	{
		if (this.selectedHero != null)
		{
			if (this.prevHero != null && prevHero.id != selectedHero.id)
			{
				this.prevHero.currentBgHeroTemple = null;
				if (prevHero.compHeroObject != null) 
				{
					this.prevHero.DestroyHeroGo ();
				}
			}

			// If the chosen hero is linked to a temple, that temple is passed to
			// ChangeHeroInTemple with null before the hero is linked to this temple.
			if (this.selectedHero.currentBgHeroTemple != null) 
			{
				Main.instance.myPlayerDataManager.playerData.bgData.ChangeHeroInTemple(this.selectedHero.currentBgHeroTemple, null);
			}

			// Replaces the selected data hero with a newly created UI hero for the same product
			// table and id; from here on selectedHero is that UI object.
			this.selectedHero = Main.instance.myPlayerDataManager.playerData.heroData.CreateUIHero(this.heroModel.gameObject, this.selectedHero.heroProductTable, this.selectedHero.id, false);
			this.selectedHero.currentBgHeroTemple = this.heroTemple;
		}
		else if (this.prevHero != null)
		{
			this.prevHero.currentBgHeroTemple = null;
			this.prevHero.DestroyHeroGo();
		}

		List<Player.Bg.BgHeroTemple> cacheTemple = Main.instance.myPlayerDataManager.playerData.bgData.cachedBgHeroTemple;
		NetworkManager.instance.RequestActionLogHeroTemplePlaced (cacheTemple);
	}

	/// <summary>
	/// Shows the placed marker on the list component of the given enhance material.
	/// </summary>
	public void SetPlacedSpriteActive(HeroEnhanceMaterial clickedHeroEnhanceMaterial)
	{
		clickedHeroEnhanceMaterial.heroListComponent.newOrPlacedSprite.gameObject.SetActive(true);
		clickedHeroEnhanceMaterial.heroListComponent.newOrPlacedSprite.spriteName = "CommonButton_PlaceButton_Normal";
	}

	/// <summary>
	/// Spends the gem cost last computed by SetFinishCost and ends sleep at once, or shows the
	/// need-gem popup when the player has too few gems. Hiding sleepingGo here keeps Update's
	/// sleep-ended branch from firing a second time.
	/// </summary>
	private void FinishSleepNow()
	{
		if(Main.instance.myPlayerDataManager.playerData.basicData.gem >= _currentFinishCost)
		{
			FiveRocksManager.instance.TrackUseGem (FiveRocksManager.GEM_USE_TYPE.HERO_COOLTIME_FINISH_NOW, _currentFinishCost, null);

			Main.instance.myPlayerDataManager.playerData.basicData.UseGem(_currentFinishCost);
			selectedHero.FinishSleepNow();
			HeroObject heroObject = Main.instance.myPlayerDataManager.playerData.heroData.GetHeroObjectByHeroID(this.selectedHero.id);
			NetworkManager.instance.RequestActionLogHero(heroObject, ActionLogType.HERO_COOLTIME_IMMEDIATE);
			sleepingGo.SetActive(false);

			particleCompleteSleep.SetActive(true);
			RefreshHero();
		}
		else
		{
			PopupHelper.instance.NeedGemPopup();
		}
	}

	private void FinishCancel()
	{
	}

	/// <summary>
	/// Fills name, level over the max level for the grade, the experience bar and the grade
	/// display.
	/// </summary>
	private void SetMiniInfoNameLevel(HeroObject heroObject)
	{
		this.heroName.text = heroObject.heroProductTable.name;
		this.heroLevel.text = string.Format(LocalizationTable.instance.GetString (LocalizationType.HeroManageWindow_HeroLevel), heroObject.heroProductTable.level, HeroTable.instance.GetHeroMaxLevel(heroObject.heroProductTable.grade));
	
		if (heroObject.isMaxLevel)
		{
			this.expSlider.sliderValue = 1.0f;
			this.heroExp.text = "MAX";
		}
		else
		{
			this.expSlider.sliderValue = this._heroData.GetHeroCurrentExpPercentage(heroObject);
			// Floors the percentage to two decimals: a slider value of 0.12345 gives 1234.5,
			// floored to 1234, shown as 12.34%.
			this.heroExp.text = string.Format("{0}%", Mathf.Floor(this.expSlider.sliderValue * 10000f) / 100f);
		}


		heroGradeComponent.Init (heroObject.heroProductTable, false);
	}

	/// <summary>
	/// Both skill panels start hidden, and each one is shown when the hero type lists at least one
	/// skill of that category found in SkillTable. The icon itself comes from the hero's current
	/// skill table, not from the list entry.
	/// </summary>
	private void SetMiniInfoSkills()
	{
		List<SkillCommonTable> skillList = new List<SkillCommonTable>();
		skillList.Clear();

		HeroTypeInfoTable heroTypeInfoTable = HeroTable.instance.GetHeroTypeInfoTable(this.selectedHero.heroProductTable.heroType);

		if (heroTypeInfoTable != null)
		{
			foreach(string skillId in heroTypeInfoTable.passiveSkillList)
			{
				if (SkillTable.instance.skillTableList.ContainsKey(skillId))
				{
					SkillCommonTable skillCommonTable = SkillTable.instance.skillTableList[skillId];
					skillList.Add(skillCommonTable);
				}
			}
			
			foreach(string skillId in heroTypeInfoTable.activeSkillList)
			{
				if (SkillTable.instance.skillTableList.ContainsKey(skillId))
				{
					SkillCommonTable skillCommonTable = SkillTable.instance.skillTableList[skillId];
					skillList.Add(skillCommonTable);
				}
			}
			
		}

		this.passiveSkillIcon.transform.parent.gameObject.SetActive(false);
		this.activeSkillIcon.transform.parent.gameObject.SetActive(false);

		for(int i = 0 ; i < skillList.Count ; ++i)
		{
			if (skillList[i].skillCategory == SkillCategoryType.PASSIVE)
			{
				this.passiveSkillIcon.transform.parent.gameObject.SetActive(true);
				this.passiveSkillIcon.mainTexture = this.selectedHero.currentHeroPassiveSkillTable.iconTexture;
			}
			else
			{
				this.activeSkillIcon.transform.parent.gameObject.SetActive(true);
				this.activeSkillIcon.mainTexture = this.selectedHero.currentHeroActiveSkillTable.iconTexture;
			}
		}
	}

	private void SetMiniInfoProperty(HeroProductTable productTable)
	{
		// An attackRange above 1 counts as ranged, and any nonzero splashDamageRange counts as
		// splash.
		string attackTypeValue = productTable.attackRange > 1.0f ? LocalizationTable.instance.GetString(LocalizationType.TroopInfo_AttackType_Range) : LocalizationTable.instance.GetString(LocalizationType.TroopInfo_AttackType_Melee);
		string damageTypeValue = productTable.splashDamageRange != 0 ? LocalizationTable.instance.GetString(LocalizationType.InfoWindow_TypeSplash) : LocalizationTable.instance.GetString(LocalizationType.InfoWindow_TypeSingle);
		this.heroAttackType.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.HeroManageWindow_HeroAttackType), attackTypeValue, damageTypeValue);
		this.heroHp.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.HeroManageWindow_HeroHp), productTable.hp);
		this.heroDamage.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.HeroManageWindow_HeroDamage), productTable.attackDamage);
		this.heroSpeed.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.HeroManageWindow_HeroSpeed), productTable.movementSpeed);
	}

	/// <summary>
	/// Slots unlock by grade: weapon from 2, first armor and the armor group from 3, second armor
	/// from 5, third from 6. Each slot checks the first three candidate ids and shows the first one
	/// the hero has equipped in its slot type; otherwise it shows a placeholder icon named after
	/// the slot type.
	/// </summary>
	private void SetEquipments(HeroObject heroObject)
	{
		HeroTypeInfoTable heroTypeInfoTable = HeroTable.instance.heroTypeInfoTables[heroObject.heroProductTable.heroType];
		// Slot type names for the placeholder icons come from the first candidate of each list.
		this.weaponGo.SetActive(heroObject.heroProductTable.grade >= 2);

		if (this.weaponGo.activeSelf)
		{
			// If the first weapon candidate has no table, the method returns here and leaves the
			// armor slots and the HP bonus as they were.
			if(HeroTable.instance.GetEquipmentProductTable(heroTypeInfoTable.heroEquipmentList1[0]) == null)
			{
				return;
			}
			HeroEquipSlotType equipSlotType = HeroTable.instance.GetEquipmentProductTable(heroTypeInfoTable.heroEquipmentList1[0]).heroEquipmentResourceTable.slotType;
			for (int i = 0; i < 3; i++)
			{
				this._weaponProductTable = HeroTable.instance.GetEquipmentProductTable(heroTypeInfoTable.heroEquipmentList1[i]);
				if (this._weaponProductTable != null && heroObject.slotEquipmentList.ContainsKey(this._weaponProductTable.heroEquipmentResourceTable.slotType) && this._weaponProductTable.id == heroObject.slotEquipmentList[this._weaponProductTable.heroEquipmentResourceTable.slotType].id)
				{
					this.weaponIcon.mainTexture = this._weaponProductTable.thumbnail;
					this.SetEquipmentBackground(this.weaponBackground, this._weaponProductTable.grade);
					
					// Appends the weapon damage in red to the text SetMiniInfoProperty just wrote,
					// so that method must run first on each refresh.
					this.heroDamage.text += string.Format("[FF0000] +{0}[-]", this._weaponProductTable.attackDamage);
					break;
				}
				else
				{
					this.weaponIcon.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("hero/texture/CommonIcon_HeroParts_" + equipSlotType.ToString().ToLower ());
					this.SetEquipmentBackground(this.weaponBackground, 0);
					this._weaponProductTable = null;
				}
			}
		}

		int tempHp = 0;
		
		// The armor grid is reset to x = 0 and then shifted 37.5 left for each of the second and
		// third slots shown; grade 6 ends at -75.
		this.armorGrid.gameObject.transform.localPosition = Vector3.zero;
		this.armorFirstGo.SetActive(heroObject.heroProductTable.grade >= 3);

		this.armorsGo.SetActive(heroObject.heroProductTable.grade >= 3);

		if (this.armorFirstGo.activeSelf)
		{
			if(HeroTable.instance.GetEquipmentProductTable(heroTypeInfoTable.heroEquipmentList2[0]) == null)
			{
				return;
			}
			HeroEquipSlotType equipSlotType = HeroTable.instance.GetEquipmentProductTable(heroTypeInfoTable.heroEquipmentList2[0]).heroEquipmentResourceTable.slotType;
			for (int i = 0; i < 3; i++)
			{
				this._firstArmorProductTable = HeroTable.instance.GetEquipmentProductTable(heroTypeInfoTable.heroEquipmentList2[i]);
				if (this._firstArmorProductTable != null && heroObject.slotEquipmentList.ContainsKey(_firstArmorProductTable.heroEquipmentResourceTable.slotType) && this._firstArmorProductTable.id == heroObject.slotEquipmentList[_firstArmorProductTable.heroEquipmentResourceTable.slotType].id)
				{
					this.armorFirstIcon.mainTexture = this._firstArmorProductTable.thumbnail;
					this.SetEquipmentBackground(this.armorFirstBackground, this._firstArmorProductTable.grade);
					
					tempHp += this._firstArmorProductTable.hp;
					break;
				}
				else
				{
					this.armorFirstIcon.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("hero/texture/CommonIcon_HeroParts_" + equipSlotType.ToString().ToLower ());
					this.SetEquipmentBackground(this.armorFirstBackground, 0);
					this._firstArmorProductTable = null;
				}
			}
		}

		this.armorSecondGo.SetActive(heroObject.heroProductTable.grade >= 5);

		if (this.armorSecondGo.activeSelf)
		{
			this.armorGrid.gameObject.transform.localPosition -= new Vector3(37.5f, 0, 0);
			if(HeroTable.instance.GetEquipmentProductTable(heroTypeInfoTable.heroEquipmentList3[0]) == null)
			{
				return;
			}
			HeroEquipSlotType equipSlotType = HeroTable.instance.GetEquipmentProductTable(heroTypeInfoTable.heroEquipmentList3[0]).heroEquipmentResourceTable.slotType;
			for (int i = 0; i < 3; i++)
			{
				this._secondArmorProductTable = HeroTable.instance.GetEquipmentProductTable(heroTypeInfoTable.heroEquipmentList3[i]);
				if (this._secondArmorProductTable != null && heroObject.slotEquipmentList.ContainsKey(_secondArmorProductTable.heroEquipmentResourceTable.slotType) && this._secondArmorProductTable.id == heroObject.slotEquipmentList[_secondArmorProductTable.heroEquipmentResourceTable.slotType].id)
				{
					this.armorSecondIcon.mainTexture = this._secondArmorProductTable.thumbnail;
					this.SetEquipmentBackground(this.armorSecondBackground, this._secondArmorProductTable.grade);
					
					tempHp += this._secondArmorProductTable.hp;
					break;
				}
				else
				{
					this.armorSecondIcon.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("hero/texture/CommonIcon_HeroParts_" + equipSlotType.ToString().ToLower ());
					this.SetEquipmentBackground(this.armorSecondBackground, 0);
					this._secondArmorProductTable = null;
				}
			}
		}

		this.armorThirdGo.SetActive(heroObject.heroProductTable.grade >= 6);

		if (this.armorThirdGo.activeSelf)
		{
			this.armorGrid.gameObject.transform.localPosition -= new Vector3(37.5f, 0, 0);
			if(HeroTable.instance.GetEquipmentProductTable(heroTypeInfoTable.heroEquipmentList4[0]) == null)
			{
				return;
			}
			HeroEquipSlotType equipSlotType = HeroTable.instance.GetEquipmentProductTable(heroTypeInfoTable.heroEquipmentList4[0]).heroEquipmentResourceTable.slotType;
			for (int i = 0; i < 3; i++)
			{
				this._thirdArmorProductTable = HeroTable.instance.GetEquipmentProductTable(heroTypeInfoTable.heroEquipmentList4[i]);
				if (this._thirdArmorProductTable != null && heroObject.slotEquipmentList.ContainsKey(_thirdArmorProductTable.heroEquipmentResourceTable.slotType) && this._thirdArmorProductTable.id == heroObject.slotEquipmentList[_thirdArmorProductTable.heroEquipmentResourceTable.slotType].id)
				{
					this.armorThirdIcon.mainTexture = this._thirdArmorProductTable.thumbnail;
					this.SetEquipmentBackground(this.armorThirdBackground, this._thirdArmorProductTable.grade);
					
					tempHp += this._thirdArmorProductTable.hp;
					break;
				}
				else
				{
					this.armorThirdIcon.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("hero/texture/CommonIcon_HeroParts_" + equipSlotType.ToString().ToLower ());
					this.SetEquipmentBackground(this.armorThirdBackground, 0);
					this._thirdArmorProductTable = null;
				}
			}
		}

		// The HP bonus is the sum of all equipped armor HP and is appended only when positive.
		if (tempHp > 0)
		{
			this.heroHp.text += string.Format("[FF0000] +{0}[-]", tempHp);
		}
	}

	/// <summary>
	/// Grades 1 to 3 each get their own background; any other value, including the 0 used for empty
	/// slots, gets the default frame.
	/// </summary>
	private void SetEquipmentBackground(UISprite sprite, int grade)
	{
		string tempStr = string.Empty;

		switch(grade)
		{
			case 1:
				tempStr = "TicketBaseBig_Bad";
				break;
			case 2:
				tempStr = "TicketBaseBig_Good";
				break;
			case 3:
				tempStr = "TicketBaseBig_Best";
				break;
			default:
				tempStr = "CommonButton_BigBase_BigStroke2";
				break;
		}

		sprite.spriteName = tempStr;
	}

	/// <summary>
	/// Reads the sleep timer's remaining time and, only when it changed, rewrites the countdown
	/// label and recomputes the gem price from it.
	/// </summary>
	private void SetFinishCost(HeroObject realHeroObject)
	{
		long sleepTime = TimerManager.instance.GetRemainingTime (realHeroObject.GetSleepTimerID());

		if (_oldSleepRemainingTime != sleepTime)
		{
			_oldSleepRemainingTime = sleepTime;
			remainingTimeLabel.text = JWWW.instance.serverTimestamp.GetRemainingTimeToString(sleepTime);
			
			_currentFinishCost = Main.instance.myPlayerDataManager.playerData.basicData.CalculateGemByTime(sleepTime);
			finishCost.text = _currentFinishCost.ToString();
		}
	}
	
	private void ShowTooltip (string tooltipText)
	{
		Tooltip.ShowTooltip(tooltipText, Tooltip.TooltipPivot.TOP_LEFT);
	}

	/// <summary>
	/// Tooltip text is the name, "(LvN)", then the description on a new line.
	/// </summary>
	private void ShowPassiveSkill ()
	{
		if (this.selectedHero.currentHeroPassiveSkillTable != null)
		{
			SkillCommonTable heroPassiveSkillTable = this.selectedHero.currentHeroPassiveSkillTable;
			
			ShowTooltip(heroPassiveSkillTable.name + " (Lv" + heroPassiveSkillTable.level + ")" + "\n" + heroPassiveSkillTable.desc);
		}
	}
	
	/// <summary>
	/// Below level 4 the tooltip adds the next level and the hero level it needs, read from the
	/// config list at the current level. For example, skill level 2 reads index 2 for level 3's
	/// requirement. Level 4 or more shows the last-level text instead.
	/// </summary>
	private void ShowFirstActiveSkill ()
	{
		if (this.selectedHero.currentHeroActiveSkillTable != null)
		{
			SkillCommonTable heroActiveSkillTable = this.selectedHero.currentHeroActiveSkillTable;
			int nextLevel = 0;
			int nextActiveSkillMinHeroLevel = 0;
			string nextLevelString = null;
			
			if (heroActiveSkillTable.level < 4)
			{
				nextLevel = heroActiveSkillTable.level + 1;
				nextActiveSkillMinHeroLevel = ConfigDataTable.instance.changeActiveSkillByHeroLevelList[heroActiveSkillTable.level];
				
				nextLevelString = string.Format(LocalizationTable.instance.GetString(LocalizationType.Skill_NextLevel) , nextLevel, nextActiveSkillMinHeroLevel);
			}
			else
			{
				nextLevelString = string.Format(LocalizationTable.instance.GetString(LocalizationType.Skill_LastLevel) , heroActiveSkillTable.level);
			}
			
			ShowTooltip(heroActiveSkillTable.name + " (Lv" + heroActiveSkillTable.level + ")" + "\n" + heroActiveSkillTable.desc + "\n" + nextLevelString);
		}
	}
	
	/// <summary>
	/// The name is cut at the first backslash, and the grade text comes from the localization key
	/// "Equip_Lv" plus the grade.
	/// </summary>
	private void ShowWeaponInfo ()
	{
		if (this._weaponProductTable != null)
		{
			string equipmentInfo = this._weaponProductTable.name.Split('\\')[0] + " (" + LocalizationTable.instance.GetString("Equip_Lv" + this._weaponProductTable.grade.ToString()) + ")" + "\n" + string.Format(LocalizationTable.instance.GetString(LocalizationType.ItemInfoWindow_Damage), this._weaponProductTable.attackDamage);
			ShowTooltip(equipmentInfo);
		}
	}
	
	private void ShowFirstArmorInfo ()
	{
		if (this._firstArmorProductTable != null)
		{
			ShowTooltip(this._firstArmorProductTable.name.Split('\\')[0] + " (" + LocalizationTable.instance.GetString("Equip_Lv" + this._firstArmorProductTable.grade.ToString()) + ")" + "\n" + string.Format(LocalizationTable.instance.GetString(LocalizationType.ItemInfoWindow_Hp), this._firstArmorProductTable.hp));
		}
	}
	
	private void ShowSecondArmorInfo ()
	{
		if (this._secondArmorProductTable != null)
		{
			ShowTooltip(this._secondArmorProductTable.name.Split('\\')[0] + " (" + LocalizationTable.instance.GetString("Equip_Lv" + this._secondArmorProductTable.grade.ToString()) + ")" + "\n" + string.Format(LocalizationTable.instance.GetString(LocalizationType.ItemInfoWindow_Hp), this._secondArmorProductTable.hp));
		}
	}
	
	private void ShowThirdArmorInfo ()
	{
		if (this._thirdArmorProductTable != null)
		{
			ShowTooltip(this._thirdArmorProductTable.name.Split('\\')[0] + " (" + LocalizationTable.instance.GetString("Equip_Lv" + this._thirdArmorProductTable.grade.ToString()) + ")" + "\n" + string.Format(LocalizationTable.instance.GetString(LocalizationType.ItemInfoWindow_Hp), this._thirdArmorProductTable.hp));
		}
	}

	/// <summary>
	/// A drag amount of 0 scrolls the list to its start and 1 to its end.
	/// </summary>
	private void MoveToFirst()
	{
		this.heroDraggablePanel.SetDragAmount(0, 0, false);
	}

	private void MoveToLast()
	{
		this.heroDraggablePanel.SetDragAmount(1, 0, false);
	}

	/// <summary>
	/// Popping the window lets the window manager close it, which runs Close and its callback.
	/// </summary>
	public void OnClickCloseButton()
	{
		WindowManager.instance.PopWindow(null);
	}

	
	/// <summary>
	/// Clears the new flag, then asks for confirmation only when the hero sits in a different
	/// temple; otherwise it places the hero directly.
	/// </summary>
	public void OnClickPlaceListButton(PlaceListButtonMsgHandler btnMsgHandler)
	{
		if (btnMsgHandler == null)
		{
			return;
		}
		
		this._btnMsgHandler = btnMsgHandler;
		
		btnMsgHandler.buttonHeroObject.isNewHero = false;
			
		if (this._btnMsgHandler.buttonHeroObject.currentBgHeroTemple != null && this._btnMsgHandler.buttonHeroObject.currentBgHeroTemple.id != this.heroTemple.id)
		{
			PopupManager.instance.ShowMessageYesNo (LocalizationTable.instance.GetString(LocalizationType.PlaceHeroPopup_Title), LocalizationTable.instance.GetString(LocalizationType.PlaceHeroPopup_Desc), PlaceHeroFromAnotherTemple, CancelPlaceHeroFromAnotherTemple, BasePopup.PopupType.NORMAL, true, false);
		}
		else
		{
			PlaceHeroFromAnotherTemple (null);
		}
	}

	private void OnClickHeroManageButton()
	{
		HeroManageWindow.InitArguments uiWindowInitArgument = new HeroManageWindow.InitArguments();
		uiWindowInitArgument.selectedHeroObjectId = this.selectedHero.id;
		uiWindowInitArgument.isWindowWithList = false;
		WindowManager.instance.PushWindow<HeroManageWindow>(uiWindowInitArgument, true);
	}

	/// <summary>
	/// Applies a list click; the popup argument is ignored. Clicking the hero already placed here
	/// deselects it. Any other click selects that hero, resets the model control and posts a
	/// 5-second system message.
	/// </summary>
	private void PlaceHeroFromAnotherTemple(System.Object arg)
	{
		// Before the first selection there is no current button, so nothing moves into
		// _oldSelectedMsgHandler.
		if (this._curSelectedMsgHandler == null)
		{
			this._curSelectedMsgHandler = this._btnMsgHandler;
		}
		else
		{
			this._oldSelectedMsgHandler = this._curSelectedMsgHandler;
			this._curSelectedMsgHandler = this._btnMsgHandler;
		}

		UISprite nowBtnSprite = null;
		UnityEngine.GameObject selectedEffectGo = null;

		if(_curSelectedMsgHandler != null)
		{
			nowBtnSprite =
				_curSelectedMsgHandler.heroListComponent.newOrPlacedSprite;

			nowBtnSprite.gameObject.SetActive(true);

			nowBtnSprite.spriteName = "CommonButton_PlaceButton_Normal";

			selectedEffectGo = _curSelectedMsgHandler.heroListComponent.selectedEffectGo;
			selectedEffectGo.SetActive(true);
		}
		
		if (this.selectedHero != null)
		{
			this.prevHero = this.selectedHero;
			// The same id means the player clicked the placed hero again, so the temple is emptied
			// and its marker, effect and comment are hidden.
			if (this.selectedHero.id == this._curSelectedMsgHandler.buttonHeroObject.id)
			{
				this.selectedHero = null;

				this.heroCommentLabel.text = null;
				
				selectedEffectGo.SetActive(false);
				nowBtnSprite.gameObject.SetActive(false);
				this.heroCommentGo.SetActive(false);
				this._heroChanged = false;
				this._heroCommentTimer = 0;
			}
			else
			{
				selectedHero = this._btnMsgHandler.buttonHeroObject;
				this._heroChanged = true;
				this._heroCommentTimer = 0;

				gameObject.GetComponent<ControlModel>().Reset();
				NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_HeroPalced), 5);
			}
		}
		else
		{
			this.prevHero = null;
			this.selectedHero = this._btnMsgHandler.buttonHeroObject;
			this._heroChanged = true;
			this._heroCommentTimer = 0;

			gameObject.GetComponent<ControlModel>().Reset();

			NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_HeroPalced), 5);
		}

		if (this.selectedHero != null)
		{
			// Turning the bubble off and on makes Unity run its components' disable and enable
			// callbacks even when it was already visible.
			this.heroCommentGo.SetActive(false);
			this.heroCommentGo.SetActive(true);

			Player.Hero.HeroTypeInfoTable oldHeroTypeInfo = null;
			Player.Hero.HeroTypeInfoTable curHeroTypeInfo = null;

			if (_oldSelectedMsgHandler != null)
			{
				oldHeroTypeInfo = Player.Hero.HeroTable.instance.GetHeroTypeInfoTable(_oldSelectedMsgHandler.buttonHeroObject.heroProductTable.heroType);

				// Comment audio is only stopped or played when the market type is NONE; the old
				// clip fades over 0.2 seconds only if sound is on and it is playing.
				if ((int)JWWW.instance.myIni.marketType == (int)JWWW.MarketType.NONE)
				{
					if (Settings.instance.sound && AudioController.IsPlaying(oldHeroTypeInfo.commentAudioId)) AudioController.Stop(oldHeroTypeInfo.commentAudioId, 0.2f);
				}
			}

			if (_curSelectedMsgHandler != null)
			{
				curHeroTypeInfo = Player.Hero.HeroTable.instance.GetHeroTypeInfoTable(_curSelectedMsgHandler.buttonHeroObject.heroProductTable.heroType);

				heroCommentLabel.text = LocalizationTable.instance.GetString(curHeroTypeInfo.heroCommentList.ElementAt(0));
				if ((int)JWWW.instance.myIni.marketType == (int)JWWW.MarketType.NONE)
				{
					if (AudioController.IsValidAudioID(curHeroTypeInfo.commentAudioId)) AudioController.Play(curHeroTypeInfo.commentAudioId);
				}
			}
		}

		// SetHeroMiniInfo runs on the chosen data hero first, then ChangeHero swaps in the UI
		// hero, and that result, or null, goes to the build controller.
		this.SetHeroMiniInfo();
		this.ChangeHero();		
		Main.instance.buildController.SetHeroTemple(selectedHero, heroTemple);

		// For every other button, shows the placed marker if its hero is in any temple and hides
		// its selected effect. When no hero is in a temple, the inner loop never runs and those
		// buttons stay as they were.
		for (int i = 0; i < this._buttonMsgHandlerList.Count; ++i)
		{
			if (this._buttonMsgHandlerList[i] == this._curSelectedMsgHandler)
			{
				continue;
			}

			List<Player.Hero.HeroObject> heroesInBgTemples = this._heroData.GetHeroObjectListInTemple();
			for (int j = 0; j < heroesInBgTemples.Count; ++j)
			{
				if (heroesInBgTemples[j].id != this._buttonMsgHandlerList[i].buttonHeroObject.id)
				{
					this._buttonMsgHandlerList[i].heroListComponent.newOrPlacedSprite.gameObject.SetActive(false);
					this._buttonMsgHandlerList[i].heroListComponent.selectedEffectGo.SetActive(false);
				}
				else
				{
					this._buttonMsgHandlerList[i].heroListComponent.newOrPlacedSprite.gameObject.SetActive(true);
					this._buttonMsgHandlerList[i].heroListComponent.selectedEffectGo.SetActive(false);
					break;
				}
			}
		}
	}

	/// <summary>
	/// Dismissing the popup leaves the selection unchanged.
	/// </summary>
	private void CancelPlaceHeroFromAnotherTemple(System.Object arg)
	{
		PopupManager.instance.Dequeue();
	}

	/// <summary>
	/// Grid callback for reusing a button at a scrolled index; returns false past the end of the
	/// list so the grid stops filling.
	/// </summary>
	private bool OnItemChangeHandler(UnityEngine.GameObject obj, int index)
	{
		if (index < this._heroObjects.Count)
		{
			PlaceListButtonMsgHandler btnMsgHandler = obj.GetComponent<PlaceListButtonMsgHandler>();
			btnMsgHandler.Init(this._heroObjects[index], this.heroListGrid, this.selectedHero);
			return true;
		}

		return false;
	}

	/// <summary>
	/// Rebuilds the whole window from the stored arguments, including the temple hero lookup and
	/// the scroll position.
	/// </summary>
	public void RefreshWindow()
	{
		this.Init(this._initArgs);
	}
	
	private void InActiveParticleCompleteSleep()
	{
		particleCompleteSleep.SetActive(false);
	}
}
