/*
 * Shows the player's hero collection as a scrolling grid of heroes grouped under grade titles,
 * with a detail panel for the selected hero. Init reads the collection from player data and builds
 * a flat list in rows of three, where null entries mark padding and grade title rows. A coroutine
 * then builds the list and an empty detail panel, and reveals the list one frame later. Picking a
 * list button calls SetHeroInformation, which rebuilds the 3D model, equipment, skills and stats
 * for that hero. The shared _equipTableList connects equipment setup to the stat text and
 * tooltips.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RenriVo.Base;
using LocalizationSystem;
using Player.Hero;
using Player.Skill;

public class HeroCollectionWindow : BaseWindow {

	public GameObject helpButton;
	public GameObject remainingSummonCount;
	public UILabel remainingSummonCountLabel;
	public GameObject remainingRewardCount;
	public UILabel remainingRewardCountLabel;
	public GameObject heroModel;
	public UITexture heroCardImage;
	public UILabel heroNameLabel;
	public HeroGradeComponent heroGradeComponent;
	public UILabel selectHeroLabel;
	public GameObject rewardButton;
	public GameObject rewardEffect;
	public UISprite rewardBackground;
	public UITexture weaponIcon;
	public UITexture firstArmorIcon;
	public UITexture secondArmorIcon;
	public UITexture thirdArmorIcon;
	public GameObject weaponShadow;
	public GameObject firstArmorShadow;
	public GameObject secondArmorShadow;
	public GameObject thirdArmorShadow;
	public UITexture activeSkillTexture;
	public GameObject activeSkillShadow;
	public UITexture passiveSkillTexture;
	public GameObject passiveSkillShadow;
	public UILabel hpLabel;
	public UILabel dpsLabel;
	public UILabel movementSpeedLabel;
	public GameObject heroCollectionComponentPrefab;
	public GameObject heroListComponentPrefab;
	public UICircularContents heroListTable;
	public GameObject heroGradeGo;
	public UIDraggablePanel heroListDraggablePanel;

	/// <summary>
	/// Equipment tables for the selected hero, in unlock order (weapon, first, second, third
	/// armor). Slots unlock in that order, so index 0 is the weapon and indices 1 to 3 are armors
	/// whenever they are present.
	/// </summary>
	private List<HeroEquipmentProductTable> _equipTableList = new List<HeroEquipmentProductTable>();
	/// <summary>
	/// List button handlers created by SetHeroList; UpdateRewardCount searches them to update the
	/// matching button's badge.
	/// </summary>
	private List<CollectionListButtonMsgHandler> _btnHandlerList = new List<CollectionListButtonMsgHandler>();

	private HeroObject _cachedheroObject;
	private HeroCollectionObject _cachedHeroCollectionObject;
	/// <summary>
	/// Hero that was selected before the current one; ChangeHero compares it with
	/// _cachedHeroCollectionObject to decide whether to destroy the old model.
	/// </summary>
	private HeroCollectionObject _cachedPrevHeroCollectionObject;
	private HeroTypeInfoTable _heroTypeInfoTable;
	/// <summary>
	/// Flat list read in rows of three: a row that starts with null is a grade title, nulls after
	/// heroes pad a short row, and non-null entries are heroes.
	/// </summary>
	private List<HeroCollectionObject> _heroCollectionObjectList;
	private GameObject _prevSelectRing;

	public GameObject summonEventGo;

	/// <summary>
	/// Sets the badge counts, builds the grouped hero list, checks for running summon events and
	/// then starts the deferred panel setup.
	/// </summary>
	public override void Init(object windowInitArg) {
		base.Init(windowInitArg);

		this.helpButton.SetActive(false);

		//remainingSummonCount
		this.remainingSummonCount.SetActive(Main.instance.myPlayerDataManager.playerData.heroData.remainingSummonCount > 0);
		if (this.remainingSummonCount.activeSelf) {
			remainingSummonCountLabel.text = Main.instance.myPlayerDataManager.playerData.heroData.remainingSummonCount.ToString();
		}

		//remainingRewardCount
		this.remainingRewardCount.SetActive(Main.instance.myPlayerDataManager.playerData.heroData.heroCollectionRewardCount > 0);
		if (this.remainingRewardCount.activeSelf) {
			remainingRewardCountLabel.text = Main.instance.myPlayerDataManager.playerData.heroData.heroCollectionRewardCount.ToString();
		}

		// 히어로 리스트테이블을 리프레쉬하기 때문에 시간차를줘서 안보이게 (테이블 배치는 UICircularContents.ArrangeChildObjects에서 일단 강제함)
		heroListDraggablePanel.GetComponent<UIPanel>().alpha = 0;

		// Grade groups follow the order of this list, since a title row is added each time the
		// grade changes from one entry to the next.
		List<HeroCollectionObject> heroCollectionObjects = Main.instance.myPlayerDataManager.playerData.heroData.heroCollectionObjects.Values.ToList();

		// Init heroCollection List.
		_heroCollectionObjectList = new List<HeroCollectionObject>();

		// cacheGrade goes up by one on each grade change, whatever the new grade is, so it counts
		// sections rather than holding a grade. tableCount is the number of heroes in the current
		// section.
		int cacheGrade = 0;
		int tableCount = 0;
		for (int i = 0; i < heroCollectionObjects.Count; i++) {
			if (cacheGrade != heroCollectionObjects[i].heroCollectionTable.heroMaxLevelProductTable.grade) {
				cacheGrade++;

				// Stops at the seventh section, which leaves at most six titles; this matches the
				// six heroGrades children that SetHeroList switches between.
				if (cacheGrade == 7) break;

				// Pads the last row of the previous section to three slots. For example,
				// tableCount 4 gives 3 - 1 = 2 nulls. A count of 3 or 0 gives 3, which the test
				// skips, so a full row or an empty start gets no padding.
				if (3 - tableCount % 3 != 3) {
					for (int j = 0; j < 3 - tableCount % 3; j++) _heroCollectionObjectList.Add(null);
				}

				// Resets the count before the three title nulls so the new section starts a fresh
				// row.
				tableCount = 0;
				// Add empty _heroCollectionObjectList for grade title
				_heroCollectionObjectList.Add(null);
				_heroCollectionObjectList.Add(null);
				_heroCollectionObjectList.Add(null);
			}

			_heroCollectionObjectList.Add(heroCollectionObjects[i]);
			tableCount++;
		}

		// All shadows start visible; SetHeroEquips and SetHeroSkills hide the ones whose slot is
		// unlocked.
		weaponShadow.SetActive(true);
		firstArmorShadow.SetActive(true);
		secondArmorShadow.SetActive(true);
		thirdArmorShadow.SetActive(true);
		activeSkillShadow.SetActive(true);
		passiveSkillShadow.SetActive(true);

		summonEventGo.SetActive(false);

		// The event badge shows if any hero event of either summon type has started and not yet
		// ended. The bounds are exclusive, so an event is not counted at the exact start or end
		// timestamp.
		foreach (KeyValuePair<string, BaseEvent> eventList in EventManager.instance.heroEvent) {
			if (eventList.Value.eventType == BaseEvent.EventType.DISCOUNT_HEROSUMMON || eventList.Value.eventType == BaseEvent.EventType.PROBABILITY_SUMMON) {
				if (eventList.Value.startTime < JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() && eventList.Value.endTime > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp()) {
					summonEventGo.SetActive(true);
					break;
				}
			}
		}

		StartCoroutine(HeroPanelSetting());
	}

	/// <summary>
	/// Builds the list and the empty detail panel, then waits one frame before making the list
	/// visible again. This pairs with the alpha 0 set in Init.
	/// </summary>
	private IEnumerator HeroPanelSetting() {
		SetHeroList();
		SetHeroInformation(null);
		yield return null;

		heroListDraggablePanel.GetComponent<UIPanel>().alpha = 1;
	}

	/// <summary>
	/// Removes the displayed hero model when the window closes.
	/// </summary>
	public override void Close() {
		base.Close();

		if (heroModel.transform.childCount > 0) {
			Transform childTransform = heroModel.transform.GetChild(0);
			// Unparenting first takes the child out of heroModel at once, because Destroy only
			// takes effect at the end of the frame.
			childTransform.parent = null;
			Destroy(childTransform.gameObject);
		}
	}

	/// <summary>
	/// Closes every window on the stack, not just this one.
	/// </summary>
	private void OnClickCloseButton() {
		WindowManager.instance.PopAllWindow();
	}

	/// <summary>
	/// Replaces this window with the My Hero tab rather than stacking on top of it.
	/// </summary>
	private void OnClickMyHeroTabButton() {
		WindowManager.instance.PopWindow(null);
		WindowManager.instance.PushWindow<MyHeroWindow>(null, true);
	}

	private void OnClickSummonTabButton() {
		WindowManager.instance.PopWindow(null);
		WindowManager.instance.PushWindow<HeroSummonWindow>(null, true);
	}

	private void OnClickCollectionButton() {
		GetComponent<UIPanel>().Refresh();
	}

	/// <summary>
	/// Shifts the current selection into the previous slot before storing the new one, so
	/// ChangeHero can compare the two. Null resets the panel to its empty "select a hero" state
	/// with the gold card art.
	/// </summary>
	private void SetHeroInformation(HeroCollectionObject heroCollectionObject) {
		_cachedPrevHeroCollectionObject = _cachedHeroCollectionObject;
		_cachedHeroCollectionObject = heroCollectionObject;

		if (heroCollectionObject == null) {
			SetEmptyInfo();
			selectHeroLabel.gameObject.SetActive(true);
			rewardButton.SetActive(false);
			heroCardImage.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("GUIImages/Hero/HeroCard_gold");
		} else {
			// 각 영웅에 대한 정보 설정 및 3D모델 생성
			rewardButton.SetActive(true);
			UpdateRewardCount(_cachedHeroCollectionObject.heroType);
			selectHeroLabel.gameObject.SetActive(false);
			// The type info is looked up by the max-level product table's hero type and then
			// passed to the equipment and skill setup.
			_heroTypeInfoTable = HeroTable.instance.heroTypeInfoTables[_cachedHeroCollectionObject.heroCollectionTable.heroMaxLevelProductTable.heroType];

			// Hero Card
			SetHeroCard();

			// Equipments
			SetHeroEquips(_heroTypeInfoTable);

			// Skills
			SetHeroSkills(_heroTypeInfoTable);

			// Status
			SetHeroStatus(_cachedHeroCollectionObject.heroCollectionTable.heroMaxLevelProductTable);
		}
	}

	/// <summary>
	/// Hides each detail widget, including the whole stat block through the DPS label's
	/// grandparent.
	/// </summary>
	private void SetEmptyInfo() {
		// hero Name & star component
		heroNameLabel.gameObject.SetActive(false);
		heroGradeComponent.gameObject.SetActive(false);

		// weapon
		weaponIcon.transform.parent.gameObject.SetActive(false);
		firstArmorIcon.transform.parent.gameObject.SetActive(false);
		secondArmorIcon.transform.parent.gameObject.SetActive(false);
		thirdArmorIcon.transform.parent.gameObject.SetActive(false);

		// skill
		passiveSkillTexture.transform.parent.gameObject.SetActive(false);
		activeSkillTexture.transform.parent.gameObject.SetActive(false);

		// dps, hp, movementSpeed, levelAndSumGradeMainContainerGo,
		dpsLabel.transform.parent.parent.gameObject.SetActive(false);
	}

	/// <summary>
	/// Builds or swaps the model, then shows the name, the grade stars (with the epic flag) and a
	/// card frame picked by grade.
	/// </summary>
	private void SetHeroCard() {
		ChangeHero();

		heroNameLabel.gameObject.SetActive(true);
		heroNameLabel.text = _cachedHeroCollectionObject.heroCollectionTable.heroMaxLevelProductTable.name;

		HeroTypeInfoTable heroTypeInfoTable = HeroTable.instance.GetHeroTypeInfoTable(_cachedHeroCollectionObject.heroCollectionTable.heroType);
		bool isEpicHero = heroTypeInfoTable.isEpicHero;

		heroGradeComponent.gameObject.SetActive(true);
		heroGradeComponent.Init(_cachedHeroCollectionObject.heroCollectionTable.heroMaxLevelProductTable.grade, isEpicHero);

		// Grade 6 uses gold, 5 silver and 4 copper; any other grade, such as 3, falls to the
		// normal card.
		switch (_cachedHeroCollectionObject.heroCollectionTable.heroMaxLevelProductTable.grade) {
			case 6:
				heroCardImage.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("GUIImages/Hero/HeroCard_gold");
				break;
			case 5:
				heroCardImage.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("GUIImages/Hero/HeroCard_silver");
				break;
			case 4:
				heroCardImage.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("GUIImages/Hero/HeroCard_copper");
				break;
			default:
				heroCardImage.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("GUIImages/Hero/HeroCard_normal");
				break;
		}
	}

	/// <summary>
	/// Does nothing when the same hero is picked again. The first pick only creates a model; later
	/// picks destroy the old hero object before creating the new one under heroModel.
	/// </summary>
	private void ChangeHero() {
		if (_cachedPrevHeroCollectionObject == _cachedHeroCollectionObject) {
			return;
		}
		if (_cachedPrevHeroCollectionObject == null) {
			_cachedheroObject = Main.instance.myPlayerDataManager.playerData.heroData.CreateUIHero(heroModel.gameObject, _cachedHeroCollectionObject.heroCollectionTable.heroMaxLevelProductTable, _cachedHeroCollectionObject.heroType, true);
		}
		else {
			_cachedheroObject.DestroyHeroGo();
			_cachedheroObject = null;
			_cachedheroObject = Main.instance.myPlayerDataManager.playerData.heroData.CreateUIHero(heroModel.gameObject, _cachedHeroCollectionObject.heroCollectionTable.heroMaxLevelProductTable, _cachedHeroCollectionObject.heroType, true);
		}

		// Resets the ControlModel on this window, if there is one, when a new model is shown.
		ControlModel controlModel = gameObject.GetComponent<ControlModel>();
		if (controlModel != null) {
			controlModel.Reset();
		}
	}

	/// <summary>
	/// Unlocks equipment slots by grade: weapon from 2, first armor from 3, second from 5, third
	/// from 6. For example, grade 5 shows three slots and leaves three entries in _equipTableList.
	/// Each unlocked item's icon is set and, when a model exists, its part is swapped onto the
	/// model.
	/// </summary>
	private void SetHeroEquips(HeroTypeInfoTable heroTypeInfoTable) {
		_equipTableList.Clear();

		// weapon
		weaponIcon.transform.parent.gameObject.SetActive(_cachedHeroCollectionObject.heroCollectionTable.heroMaxLevelProductTable.grade >= 2);
		weaponShadow.SetActive(!weaponIcon.transform.parent.gameObject.activeSelf);
		if (weaponIcon.transform.parent.gameObject.activeSelf) {
			// Index 2 of each equipment list is the entry this window shows for that slot.
			_equipTableList.Add(HeroTable.instance.GetEquipmentProductTable(heroTypeInfoTable.heroEquipmentList1[2]));
			weaponIcon.mainTexture = _equipTableList.ElementAt(_equipTableList.Count - 1).thumbnail;
			if (_cachedheroObject != null) {
				_cachedheroObject.compHeroObject.ChangeParts(_equipTableList.ElementAt(_equipTableList.Count - 1).heroEquipmentResourceTable.slotType, _equipTableList.ElementAt(_equipTableList.Count - 1).heroEquipmentResourceTable);
			}
		}

		// firstArmor
		firstArmorIcon.transform.parent.gameObject.SetActive(_cachedHeroCollectionObject.heroCollectionTable.heroMaxLevelProductTable.grade >= 3);
		firstArmorShadow.SetActive(!firstArmorIcon.transform.parent.gameObject.activeSelf);
		if (firstArmorIcon.transform.parent.gameObject.activeSelf) {
			_equipTableList.Add(HeroTable.instance.GetEquipmentProductTable(heroTypeInfoTable.heroEquipmentList2[2]));
			firstArmorIcon.mainTexture = _equipTableList.ElementAt(_equipTableList.Count - 1).thumbnail;
			if (_cachedheroObject != null) {
				_cachedheroObject.compHeroObject.ChangeParts(_equipTableList.ElementAt(_equipTableList.Count - 1).heroEquipmentResourceTable.slotType, _equipTableList.ElementAt(_equipTableList.Count - 1).heroEquipmentResourceTable);
			}
		}

		// secondArmor
		secondArmorIcon.transform.parent.gameObject.SetActive(_cachedHeroCollectionObject.heroCollectionTable.heroMaxLevelProductTable.grade >= 5);
		secondArmorShadow.SetActive(!secondArmorIcon.transform.parent.gameObject.activeSelf);
		if (secondArmorIcon.transform.parent.gameObject.activeSelf) {
			_equipTableList.Add(HeroTable.instance.GetEquipmentProductTable(heroTypeInfoTable.heroEquipmentList3[2]));
			secondArmorIcon.mainTexture = _equipTableList.ElementAt(_equipTableList.Count - 1).thumbnail;
			if (_cachedheroObject != null) {
				_cachedheroObject.compHeroObject.ChangeParts(_equipTableList.ElementAt(_equipTableList.Count - 1).heroEquipmentResourceTable.slotType, _equipTableList.ElementAt(_equipTableList.Count - 1).heroEquipmentResourceTable);
			}
		}

		// thirdArmor
		thirdArmorIcon.transform.parent.gameObject.SetActive(_cachedHeroCollectionObject.heroCollectionTable.heroMaxLevelProductTable.grade >= 6);
		thirdArmorShadow.SetActive(!thirdArmorIcon.transform.parent.gameObject.activeSelf);
		if (thirdArmorIcon.transform.parent.gameObject.activeSelf) {
			_equipTableList.Add(HeroTable.instance.GetEquipmentProductTable(heroTypeInfoTable.heroEquipmentList4[2]));
			thirdArmorIcon.mainTexture = _equipTableList.ElementAt(_equipTableList.Count - 1).thumbnail;
			if (_cachedheroObject != null) {
				_cachedheroObject.compHeroObject.ChangeParts(_equipTableList.ElementAt(_equipTableList.Count - 1).heroEquipmentResourceTable.slotType, _equipTableList.ElementAt(_equipTableList.Count - 1).heroEquipmentResourceTable);
			}
		}

		// Moves the model and its new parts onto the 2DGUI layer so the GUI camera draws them.
		RenriVoUtility.SetLayerRecursively(_cachedheroObject.compHeroObject.gameObject, "2DGUI");
	}

	/// <summary>
	/// Gathers the passive and then the active skill tables whose keys exist in SkillTable and
	/// shows a slot for each category found. The icon comes from the last entry of the hero
	/// object's matching skill list, not from the collected table.
	/// </summary>
	private void SetHeroSkills(HeroTypeInfoTable heroTypeInfoTable) {
		List<SkillCommonTable> skillCommonTableList = new List<SkillCommonTable>();
		skillCommonTableList.Clear();

		passiveSkillTexture.transform.parent.gameObject.SetActive(false);
		activeSkillTexture.transform.parent.gameObject.SetActive(false);

		passiveSkillShadow.SetActive(true);
		activeSkillShadow.SetActive(true);

		if (heroTypeInfoTable != null) {
			foreach (string skillKey in heroTypeInfoTable.passiveSkillList) {
				if (SkillTable.instance.skillTableList.ContainsKey(skillKey)) {
					SkillCommonTable skillTable = SkillTable.instance.skillTableList[skillKey];
					skillCommonTableList.Add(skillTable);
				}
			}
			foreach (string skillKey in heroTypeInfoTable.activeSkillList) {
				if (SkillTable.instance.skillTableList.ContainsKey(skillKey)) {
					SkillCommonTable skillTable = SkillTable.instance.skillTableList[skillKey];
					skillCommonTableList.Add(skillTable);
				}
			}
		}

		for (int i = 0; i < skillCommonTableList.Count; ++i) {
			if (skillCommonTableList[i].skillCategory == SkillCategoryType.PASSIVE) {
				passiveSkillTexture.transform.parent.gameObject.SetActive(true);
				passiveSkillTexture.mainTexture = _cachedheroObject.heroPassiveSkillTableList.ElementAt(_cachedheroObject.heroPassiveSkillTableList.Count - 1).iconTexture;
				passiveSkillShadow.SetActive(false);
			}
			else {
				activeSkillTexture.transform.parent.gameObject.SetActive(true);
				activeSkillTexture.mainTexture = _cachedheroObject.heroActiveSkillTableList.ElementAt(_cachedheroObject.heroActiveSkillTableList.Count - 1).iconTexture;
				activeSkillShadow.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Shows the base stats, with equipment bonuses after a plus sign. DPS adds _equipTableList[0]
	/// only when the weapon slot is shown. HP adds indices 1 and up, so with grade 5 the bonus is
	/// [1].hp + [2].hp.
	/// </summary>
	private void SetHeroStatus(HeroProductTable heroProductTable) {
		dpsLabel.transform.parent.parent.gameObject.SetActive(true);
		dpsLabel.text = string.Format("{0} {1}", LocalizationTable.instance.GetString(LocalizationType.HeroInfoWindow_DpsText), heroProductTable.attackDamage);
		if (weaponIcon.transform.parent.gameObject.activeSelf) {
			dpsLabel.text += string.Format(" + {0}", _equipTableList[0].attackDamage);
		}
		hpLabel.text = LocalizationTable.instance.GetString(LocalizationType.HeroInfoWindow_HpText) + " " + heroProductTable.hp.ToString();
		int totalHp = 0;
		for (int i = 1; i < _equipTableList.Count; ++i) {
			totalHp += _equipTableList[i].hp;
		}
		// A zero HP sum, as with only a weapon, leaves the plus part off.
		if (totalHp != 0) hpLabel.text += " + " + totalHp;
		movementSpeedLabel.text = LocalizationTable.instance.GetString(LocalizationType.TroopInfoWindow_MovementSpeedText) + " " + heroProductTable.movementSpeed;
	}

	/// <summary>
	/// Rebuilds the grade titles and the recycled list objects from scratch.
	/// </summary>
	private void SetHeroList() {
		RenriVoUtility.DeleteChildObject(heroListTable.gameObject);
		RenriVoUtility.DeleteChildObject(heroGradeGo);
		_btnHandlerList.Clear();

		int gradeIndex = 0;
		GameObject gradeGameObject = null;
		HeroCollectionComponent heroCollectionComponent = null;


		// Init heroSelectTable
		for (int tableSortLength = 0; tableSortLength < _heroCollectionObjectList.Count / 3; tableSortLength++) {
			// Only title rows start with null: padding nulls always follow at least one hero in
			// their row. Each title is placed one cellHeight lower per row and shows the next
			// grade child in turn.
			if (_heroCollectionObjectList[tableSortLength * 3] == null) {
				gradeGameObject = Instantiate(heroCollectionComponentPrefab) as GameObject;
				gradeGameObject.transform.parent = heroGradeGo.transform;
				gradeGameObject.transform.localPosition = -Vector3.up * heroListTable.cellHeight * tableSortLength;
				gradeGameObject.transform.localScale = Vector3.one;
				heroCollectionComponent = gradeGameObject.GetComponent<HeroCollectionComponent>();
				for (int i = 0; i < 6; i++) {
					heroCollectionComponent.heroGrades[i].SetActive(i == gradeIndex);
				}
				gradeIndex++;
			}
			
		}

		// Creates only as many objects as the panel can show at once; UICircularContents reuses
		// them and fills each new index through OnItemChangeHandler.
		for (int i = 0, maxCount = Mathf.Min(_heroCollectionObjectList.Count, heroListTable.GetMaxObjectCountIndPanel()); i < maxCount; i++) {
			HeroCollectionObject heroCollectionObject = _heroCollectionObjectList[i];

			GameObject heroListComponentGameObject = Instantiate(heroListComponentPrefab) as GameObject;

			CollectionListButtonMsgHandler msgHandler = heroListComponentGameObject.AddComponent<CollectionListButtonMsgHandler>();
			if (msgHandler == null) return;

			heroListComponentGameObject.transform.parent = heroListTable.transform;
			heroListComponentGameObject.transform.localScale = new Vector3(0.7f, 0.7f, 0.7f);
			heroListComponentGameObject.transform.localPosition = Vector3.zero;
			if (heroCollectionObject != null) {
				msgHandler.Init(heroCollectionObject, CollectionListButtonMsgHandler.ButtonType.NormalListButton);
				_btnHandlerList.Add(msgHandler);
			}
			else {
				msgHandler.Init(heroCollectionObject, CollectionListButtonMsgHandler.ButtonType.NormalListButton);
				_btnHandlerList.Add(msgHandler);
			}
		}

		heroListTable.onItemChangeHandler = OnItemChangeHandler;
		heroListTable.ArrangeChildObjects();
		// Resets the scroll to the top one frame later, after ArrangeChildObjects has placed the
		// children.
		StartCoroutine(SetDragAmount());
	}

	private IEnumerator SetDragAmount() {
		yield return null;
		heroListDraggablePanel.SetDragAmount(0, 0, false);
	}

	private void ShowTooltip(string tooltipText) {
		Tooltip.ShowTooltip(tooltipText, Tooltip.TooltipPivot.TOP_LEFT);
	}

	/// <summary>
	/// The tooltip shows name, level and description of the hero object's current passive skill, if
	/// it has one.
	/// </summary>
	private void ShowPassiveSkill() {
		if (_cachedheroObject.currentHeroPassiveSkillTable != null) {
			SkillCommonTable skillCommonTable = _cachedheroObject.currentHeroPassiveSkillTable;
			ShowTooltip(string.Format("{0} (Lv{1})\n{2}", skillCommonTable.name, skillCommonTable.level, skillCommonTable.desc));
		}
	}

	private void ShowActiveSkill() {
		if (_cachedheroObject.currentHeroActiveSkillTable != null) {
			SkillCommonTable skillCommonTable = _cachedheroObject.currentHeroActiveSkillTable;
			ShowTooltip(string.Format("{0} (Lv{1})\n{2}", skillCommonTable.name, skillCommonTable.level, skillCommonTable.desc));
		}
	}

	/// <summary>
	/// The equipment tooltips read _equipTableList by fixed slot index. The name is cut at the
	/// first backslash, and the level text is localized with an "Equip_Lv" key plus the grade.
	/// </summary>
	private void ShowWeaponInfo() {
		if (_equipTableList[0] != null) {
			string tooltipText = string.Format("{0} ({1})\n{2}", _equipTableList[0].name.Split('\\')[0], LocalizationTable.instance.GetString("Equip_Lv" + _equipTableList[0].grade), 
				string.Format(LocalizationTable.instance.GetString(LocalizationType.ItemInfoWindow_Damage), _equipTableList[0].attackDamage));
			ShowTooltip(tooltipText);
		}
	}

	private void ShowFirstArmorInfo() {
		if (_equipTableList[1] != null) {
			ShowTooltip(string.Format("{0} ({1})\n{2}", _equipTableList[1].name.Split('\\')[0], LocalizationTable.instance.GetString("Equip_Lv" + _equipTableList[1].grade), 
				string.Format(LocalizationTable.instance.GetString(LocalizationType.ItemInfoWindow_Hp), _equipTableList[1].hp)));
		}
	}

	private void ShowSecondArmorInfo() {
		if (_equipTableList[2] != null) {
			ShowTooltip(string.Format("{0} ({1})\n{2}", _equipTableList[2].name.Split('\\')[0], LocalizationTable.instance.GetString("Equip_Lv" + _equipTableList[2].grade), 
				string.Format(LocalizationTable.instance.GetString(LocalizationType.ItemInfoWindow_Hp), _equipTableList[2].hp)));
		}
	}

	private void ShowThirdArmorInfo() {
		if (_equipTableList[3] != null) {
			ShowTooltip(string.Format("{0} ({1})\n{2}", _equipTableList[3].name.Split('\\')[0], LocalizationTable.instance.GetString("Equip_Lv" + _equipTableList[3].grade), 
				string.Format(LocalizationTable.instance.GetString(LocalizationType.ItemInfoWindow_Hp), _equipTableList[3].hp)));
		}
	}

	/// <summary>
	/// Moves the selection ring from the previously selected button to this one, then shows that
	/// button's hero in the panel.
	/// </summary>
	public void OnClickCollectionListButton(CollectionListButtonMsgHandler msgHandler) {
		if (_prevSelectRing != null) {
			_prevSelectRing.SetActive(false);
		}
		_prevSelectRing = msgHandler.heroListComponent.selectedEffectGo;
		msgHandler.heroListComponent.selectedEffectGo.SetActive(true);

		SetHeroInformation(msgHandler.buttonHeroCollectionObject);
	}

	/// <summary>
	/// Queues the reward popup with the model's hero name and the selected collection entry.
	/// </summary>
	private void ShowRewardWindow() {
		HeroCollectionRewardPopup.InitArguments initArguments = new HeroCollectionRewardPopup.InitArguments {
			heroName = _cachedheroObject.heroProductTable.name,
			heroCollection = _cachedHeroCollectionObject
		};
		PopupManager.instance.Enqueue<HeroCollectionRewardPopup>(initArguments, BasePopup.PopupType.NORMAL);
	}

	/// <summary>
	/// Update the remainingRewardCount.
	/// </summary>
	public void UpdateRewardCount(string heroType) {
		// Counts how many of the three reward states (get, full equipment, max level) are
		// Possible, giving 0 to 3. Any count above zero makes the button red and turns on its
		// effect.
		int rewardCount = 0;

		if (_cachedHeroCollectionObject.@get == HeroCollectionObject.CompensateState.Possible) rewardCount++;
		if (_cachedHeroCollectionObject.fullEquipment == HeroCollectionObject.CompensateState.Possible) rewardCount++;
		if (_cachedHeroCollectionObject.isMaxLevel == HeroCollectionObject.CompensateState.Possible) rewardCount++;

		if (rewardCount > 0) {
			rewardBackground.spriteName = "CommonButton_Red_Base";
			rewardEffect.SetActive(true);
		} else {
			rewardBackground.spriteName = "CommonButton_BigBase_normal";
			rewardEffect.SetActive(false);
		}

		// 상세정보에서 변경된 값을 리스트에도 적용 
		for (int i = 0; i < _btnHandlerList.Count; ++i) {
			if (_btnHandlerList[i].buttonHeroCollectionObject != null && _btnHandlerList[i].buttonHeroCollectionObject.heroType == heroType) {
				_btnHandlerList[i].UpdateRewardCount(rewardCount);
				break;
			}
		}

		//remainingRewardCount
		this.remainingRewardCount.SetActive(Main.instance.myPlayerDataManager.playerData.heroData.heroCollectionRewardCount > 0);
		if (this.remainingRewardCount.activeSelf) {
			remainingRewardCountLabel.text = Main.instance.myPlayerDataManager.playerData.heroData.heroCollectionRewardCount.ToString();
		}
	}

	/// <summary>
	/// Members the OnItemChangeHandler.
	/// </summary>
	/// <param name="obj">Object.</param>
	/// <param name="index">Index.</param>
	public bool OnItemChangeHandler(GameObject obj ,int index) {
		// Returns false for indices past the list end. For a hero, the button is filled and its
		// ring is set to match the current selection, because recycled objects may still show the
		// ring from an earlier hero.
		if (index < _heroCollectionObjectList.Count) {
			if (_heroCollectionObjectList[index] != null) {
				obj.GetComponent<CollectionListButtonMsgHandler>().Init(_heroCollectionObjectList[index], CollectionListButtonMsgHandler.ButtonType.NormalListButton);

				// 상세정보에 띄워져 있을 수도 있으므로 리스트 링 여부 확인 및 재설정
				obj.GetComponent<HeroListComponent>().selectedEffectGo.SetActive(_heroCollectionObjectList[index] == _cachedHeroCollectionObject);
			}
			else {
				// HeroCollectionObject가 없음. 제목 붙이기
				obj.GetComponent<CollectionListButtonMsgHandler>().Init(_heroCollectionObjectList[index], CollectionListButtonMsgHandler.ButtonType.NormalListButton);
			}

			return true;
		}
		else return false;
	}
}
