/*
 * Builds a window showing a hero's evolution line and a detail panel for one grade of it. Init
 * takes the selected HeroObject and creates one list button per grade: the hero's current grade
 * first, then the grades HeroTable returns for its type. It then fills the panel from
 * _selectedHeroProductTable, which SetHeroInfo reads through four steps: name and level, stats,
 * skills and equipment. The skill and equipment tables picked during that fill are cached in
 * fields, so the tooltip methods can read them later without looking them up again.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Player;
using Player.Hero;
using Player.Skill;
using LocalizationSystem;

public class HeroEvolutionTreeWindow : BaseWindow
{			
	public GameObject heroListComponentPrefab;
	public UIGrid heroListGrid;
	public HeroGradeComponent heroGradeComponent;
	
	public GameObject firstActiveSkill;
	public GameObject passiveSkill;

	public UILabel heroName;
	public UILabel heroLevel;
	public UILabel heroExp;
	
	public UILabel attackType;
	public UILabel hp;
	public UILabel damage;
	public UILabel speed;
	public UISlider expSlider;
	
	public UITexture passiveSkillIcon;
	public UITexture activeSkillIcon;

	public GameObject weaponGo;
	public GameObject armorFirstGo;
	public GameObject armorSecondGo;
	public GameObject armorThirdGo;
	public UITexture weaponIcon;
	public UISprite weaponBack;
	public UISprite weaponDefault;
	public UITexture armorFirstIcon;
	public UISprite armorFirstBack;
	public UISprite armorFirstDefault;
	public UITexture armorSecondIcon;
	public UISprite armorSecondBack;
	public UISprite armorSecondDefault;
	public UITexture armorThirdIcon;
	public UISprite armorThirdBack;
	public UISprite armorThirdDefault;
	public UILabel weaponText;
	public UILabel armorText;

	//class field
	HeroObject _cachedSelectedHero;
	/// <summary>
	/// Table the detail panel is drawn from, set by Init or by the selectedheroProductTable setter.
	/// </summary>
	HeroProductTable _selectedHeroProductTable;
	/// <summary>
	/// Cached by SetMiniInfoSkills for the tooltip methods, and reset to null on each refill so a
	/// previous hero's skill is not shown.
	/// </summary>
	SkillCommonTable heroPassiveSkillTable;
	SkillCommonTable heroActiveSkillTable;
	/// <summary>
	/// Null when the matching equipment slot is empty; the tooltip methods then do nothing.
	/// </summary>
	HeroEquipmentProductTable _weaponProductTable;
	HeroEquipmentProductTable _firstArmorProductTable;
	HeroEquipmentProductTable _secondArmorProductTable;
	HeroEquipmentProductTable _thirdArmorProductTable;

	public HeroEvolutionTreeWindow ()
	{
	}

	/// <summary>
	/// Write-only, and it does not redraw anything; call SetHeroInfo afterwards to show the new
	/// table.
	/// </summary>
	public HeroProductTable selectedheroProductTable {
		set {
			_selectedHeroProductTable = value;	
		}
	}
	
	public override void Init(object windowInitArg)
	{
		base.Init(windowInitArg);

		// Any other argument type leaves the list and panel as they were after base
		// initialisation.
		if (windowInitArg is HeroObject) {
			// Clears the old buttons first, so calling Init again does not stack a second set into
			// the grid.
			RenriVo.Base.RenriVoUtility.DeleteChildObject(heroListGrid.gameObject, false);

			_cachedSelectedHero = windowInitArg as HeroObject;
			_selectedHeroProductTable = _cachedSelectedHero.heroProductTable;

			string type = _selectedHeroProductTable.heroType;
			List<HeroProductTable> itemList = HeroTable.instance.GetEvolveHeroProductTableList (type);
			// Putting the current grade at index 0 makes the first button the highlighted one
			// below.
			itemList.Insert (0, _cachedSelectedHero.heroProductTable);

			for (int index = 0; index < itemList.Count; index++) {
				GameObject obj = Instantiate(heroListComponentPrefab) as GameObject;
				EvolveHeroListButtonMsgHandler  msgHandler = obj.AddComponent <EvolveHeroListButtonMsgHandler>();
				HeroListComponent component = obj.GetComponent<HeroListComponent>();
				// Only the first button starts highlighted; HideAllSelectedEffect clears every
				// highlight.
				if(index == 0){
					component.selectedEffectGo.SetActive(true);
				} else {
					component.selectedEffectGo.SetActive(false);
				}

				// Each button gets the max-level table of its grade rather than the list entry
				// itself, which matches the panel always showing max level and a full bar.
				HeroProductTable heroMaxLevelProductTable = HeroTable.instance.GetHeroMaxLevelProductTable(itemList[index].heroType, itemList[index].grade);

				// Only the final grade in the chain is passed true.
				if(index == itemList.Count-1){
					msgHandler.Init(this, heroMaxLevelProductTable, true);
				} else {
					msgHandler.Init(this, heroMaxLevelProductTable, false);
				}

				// Reparenting in Unity keeps the world transform and so changes localScale;
				// restoring it keeps the prefab's size inside the grid.
				Vector3 originalSize = obj.transform.localScale;
				obj.transform.parent = heroListGrid.transform;
				obj.transform.localScale = originalSize;
				obj.transform.localPosition = Vector3.zero;
				// Zero-padded so name order matches grade order, e.g. grade 3 becomes "03" and
				// sorts before "10".
				obj.name = itemList[index].grade.ToString("D2");
			}		

			// Lets the grid lay out the new children instead of leaving them all at the origin.
			heroListGrid.repositionNow = true;

			SetHeroInfo();
		}
	}
	
	/// <summary>
	/// Order matters: SetMiniInfoProperty rewrites the hp and damage labels, and SetEquipments then
	/// appends the equipment bonuses to them, so SetEquipments must run after it.
	/// </summary>
	public void SetHeroInfo()
	{
		SetMiniInfoNameLevel ();
		SetMiniInfoProperty();
		SetMiniInfoSkills ();
		SetEquipments ();
	}
	
	private void SetMiniInfoNameLevel()
	{
		heroName.text = _selectedHeroProductTable.name;

		// Level is the cap for the grade, so the bar is set full and the text shows "MAX".
		int itemLevel = HeroTable.instance.GetHeroMaxLevel(_selectedHeroProductTable.grade);
		heroLevel.text = string.Format("Lv.{0}", itemLevel);

		expSlider.sliderValue = 1.0f;
		heroExp.text = "MAX";

		heroGradeComponent.Init(_selectedHeroProductTable, false);
	}
	
	private void SetMiniInfoProperty()
	{
		// attackRange above 1.0 counts as ranged, otherwise melee; any nonzero splashDamageRange
		// counts as splash, zero as single target.
		string typeStr = (_selectedHeroProductTable.attackRange > 1.0f) ? LocalizationSystem.LocalizationTable.instance.GetString (LocalizationType.TroopInfo_AttackType_Range) : LocalizationSystem.LocalizationTable.instance.GetString (LocalizationType.TroopInfo_AttackType_Melee);
		string atkType = (_selectedHeroProductTable.splashDamageRange != 0.0f) ? LocalizationSystem.LocalizationTable.instance.GetString (LocalizationType.InfoWindow_TypeSplash) : LocalizationSystem.LocalizationTable.instance.GetString (LocalizationType.InfoWindow_TypeSingle);
		attackType.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.HeroManageWindow_HeroAttackType), typeStr, atkType);	
		
		hp.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.HeroManageWindow_HeroHp), _selectedHeroProductTable.hp);
		damage.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.HeroManageWindow_HeroDamage), _selectedHeroProductTable.attackDamage);
		speed.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.HeroManageWindow_HeroSpeed), _selectedHeroProductTable.movementSpeed);
	}
	
	private void SetMiniInfoSkills()
	{
		List<SkillCommonTable> heroActiveSkillTableList = new List<SkillCommonTable>();
		HeroTypeInfoTable heroTypeInfoTable = HeroTable.instance.GetHeroTypeInfoTable(_selectedHeroProductTable.heroType);			
		heroPassiveSkillTable = null;
		heroActiveSkillTable = null;
		if(heroTypeInfoTable != null)
		{
			// The first passive id found in SkillTable wins; ids missing from the table are
			// skipped.
			foreach(string passiveId in heroTypeInfoTable.passiveSkillList)
			{
				if(SkillTable.instance.skillTableList.ContainsKey(passiveId))
				{
					SkillCommonTable skill = SkillTable.instance.skillTableList[passiveId];
					heroPassiveSkillTable = skill;
					break;
				}
			}
			
			// Collects every known active id and keeps the last one, e.g. ids A, B, C all present
			// gives C.
			foreach(string activeId in heroTypeInfoTable.activeSkillList)
			{
				if(SkillTable.instance.skillTableList.ContainsKey(activeId))
				{
					SkillCommonTable skill = SkillTable.instance.skillTableList[activeId];
					heroActiveSkillTableList.Add (skill);
				}
			}			
		}
		
		// Both icon containers are hidden first and shown again only when a skill was found, so a
		// hero without skills shows no stale icon.
		passiveSkillIcon.transform.parent.gameObject.SetActive(false);
		activeSkillIcon.transform.parent.gameObject.SetActive(false);
		
		if(heroPassiveSkillTable != null)
		{
			passiveSkillIcon.transform.parent.gameObject.SetActive(true);
			passiveSkillIcon.mainTexture = (Texture)heroPassiveSkillTable.iconTexture;
		}

		if(heroActiveSkillTableList.Count > 0)
		{
			heroActiveSkillTable = heroActiveSkillTableList[heroActiveSkillTableList.Count-1];
			
			if(heroActiveSkillTable!=null)
			{
				activeSkillIcon.transform.parent.gameObject.SetActive(true);
				activeSkillIcon.mainTexture = (Texture)heroActiveSkillTable.iconTexture;
			}
		}
	}

	private void SetEquipments()
	{
		// Unlike SetMiniInfoSkills, this reads heroTypeInfoTable without a null check, so the hero
		// type must have an entry.
		HeroTypeInfoTable heroTypeInfoTable = HeroTable.instance.GetHeroTypeInfoTable(_selectedHeroProductTable.heroType);
		
		// Each slot uses the entry at index 2 of its list, so a list needs at least three entries;
		// a shorter list hides the slot and shows its default sprite.
		if (heroTypeInfoTable.heroEquipmentList1.Count > 2) {
			HeroEquipmentProductTable weaponProductTable = HeroTable.instance.GetEquipmentProductTable(heroTypeInfoTable.heroEquipmentList1[2]);			
			SetEquippedThumbnail(weaponProductTable, weaponIcon, weaponBack);
			_weaponProductTable = weaponProductTable;
			weaponGo.SetActive(true);
			weaponText.gameObject.SetActive(true);
			weaponGo.GetComponent<UIButtonMessage>().enabled = true;
			// Appends the weapon bonus in NGUI red colour markup, e.g. "Damage 50" becomes "Damage
			// 50 [FF0000]+12[-]".
			damage.text += string.Format(" [FF0000]+{0}[-]", weaponProductTable.attackDamage);
		} else {
			weaponGo.SetActive(false);
			weaponText.gameObject.SetActive(false);
			_weaponProductTable = null;
		}
		weaponDefault.gameObject.SetActive(!weaponGo.activeSelf);
		
		// Sums the hp of the filled armor slots, e.g. 30 + 20 + an empty slot gives " +50" on the
		// hp label; a total of 0 adds nothing.
		int plusHp = 0;
		if (heroTypeInfoTable.heroEquipmentList2.Count > 2) {
			HeroEquipmentProductTable firstArmorProductTable = HeroTable.instance.GetEquipmentProductTable(heroTypeInfoTable.heroEquipmentList2[2]);
			SetEquippedThumbnail(firstArmorProductTable, armorFirstIcon, armorFirstBack);
			armorFirstGo.SetActive(true);
			// armorText is shown or hidden by the first armor slot only.
			armorText.gameObject.SetActive(true);
			_firstArmorProductTable = firstArmorProductTable;
			armorFirstGo.GetComponent<UIButtonMessage>().enabled = true;
			plusHp += firstArmorProductTable.hp;
		} else {
			armorFirstGo.SetActive(false);
			armorText.gameObject.SetActive(false);
			_firstArmorProductTable = null;
		}
		armorFirstDefault.gameObject.SetActive(!armorFirstGo.activeSelf);
		
		if (heroTypeInfoTable.heroEquipmentList3.Count > 2) {
			HeroEquipmentProductTable secondArmorProductTable = HeroTable.instance.GetEquipmentProductTable(heroTypeInfoTable.heroEquipmentList3[2]);
			SetEquippedThumbnail(secondArmorProductTable, armorSecondIcon, armorSecondBack);
			armorSecondGo.SetActive(true);
			_secondArmorProductTable = secondArmorProductTable;
			armorSecondGo.GetComponent<UIButtonMessage>().enabled = true;
			plusHp += secondArmorProductTable.hp;
		} else {
			armorSecondGo.SetActive(false);
			_secondArmorProductTable = null;
		}
		armorSecondDefault.gameObject.SetActive(!armorSecondGo.activeSelf);
		
		if (heroTypeInfoTable.heroEquipmentList4.Count > 2) {
			HeroEquipmentProductTable thirdArmorProductTable = HeroTable.instance.GetEquipmentProductTable(heroTypeInfoTable.heroEquipmentList4[2]);
			SetEquippedThumbnail(thirdArmorProductTable, armorThirdIcon, armorThirdBack);
			armorThirdGo.SetActive(true);
			_thirdArmorProductTable = thirdArmorProductTable;
			armorThirdGo.GetComponent<UIButtonMessage>().enabled = true;
			plusHp += thirdArmorProductTable.hp;
		} else {
			armorThirdGo.SetActive(false);
			_thirdArmorProductTable = null;
		}
		armorThirdDefault.gameObject.SetActive(!armorThirdGo.activeSelf);
		
		if (plusHp > 0) {
			hp.text += string.Format(" [FF0000]+{0}[-]", plusHp.ToString());
		}
		
		// Refreshes the panel once after all the widget changes above.
		base.GetComponent<UIPanel>().Refresh();
	}
	
	/// <summary>
	/// A null table leaves the icon and background as they were.
	/// </summary>
	private void SetEquippedThumbnail(HeroEquipmentProductTable equipmentProductTable, UITexture equipmentIcon, UISprite background) {
		if (equipmentProductTable != null) {
			equipmentIcon.mainTexture = (Texture)equipmentProductTable.thumbnail;
			background.spriteName = "TicketBaseBig_Best";
		}
	}

	/// <summary>
	/// Every grid child must carry a HeroListComponent, or GetComponent returns null here.
	/// </summary>
	public void HideAllSelectedEffect(){
		for(int index = 0; index < heroListGrid.transform.childCount; index++){
			GameObject obj = heroListGrid.transform.GetChild(index).gameObject;
			HeroListComponent component = obj.GetComponent<HeroListComponent>();
			component.selectedEffectGo.SetActive(false);
		}
	}

	private void OnClickCloseButton() {
		WindowManager.instance.PopWindow(null);
	}

	void ShowTooltip(string tooltipText) {
		Tooltip.ShowTooltip(tooltipText, Tooltip.TooltipPivot.TOP_LEFT);
	}
	
	void ShowPassiveSkill() {
		if (heroPassiveSkillTable != null) {
			ShowTooltip (string.Format ("{0} (Lv{1})\n{2}", heroPassiveSkillTable.name, heroPassiveSkillTable.level, heroPassiveSkillTable.desc));
		}
	}

	void ShowFirstActiveSkill() {
		if (heroActiveSkillTable != null) {
			int level = 0;
			int changeFirstSkillByHeroLevel = 0;
			string skillLevelString = null;
			// Below level 4 the tooltip shows the next level and the hero level it needs, read
			// from the config list at the current level, e.g. level 2 gives next level 3 at
			// list[2]; level 4 and up shows the last-level text.
			if (heroActiveSkillTable.level < 4) {
				level = heroActiveSkillTable.level + 1;
				changeFirstSkillByHeroLevel = ConfigDataTable.instance.changeActiveSkillByHeroLevelList[heroActiveSkillTable.level];
				skillLevelString = string.Format (LocalizationSystem.LocalizationTable.instance.GetString (LocalizationSystem.LocalizationType.Skill_NextLevel), level, changeFirstSkillByHeroLevel);
			} else {
				skillLevelString = string.Format (LocalizationSystem.LocalizationTable.instance.GetString (LocalizationSystem.LocalizationType.Skill_LastLevel), heroActiveSkillTable.level);
			}
			
			ShowTooltip (string.Format ("{0} (Lv{1})\n{2}\n{3}", heroActiveSkillTable.name, heroActiveSkillTable.level, heroActiveSkillTable.desc, skillLevelString));
		}
	}

	void ShowWeaponInfo() {
		if (_weaponProductTable != null) {
			// Only the part of the name before the first backslash is shown, and the grade picks a
			// localisation key, e.g. grade 3 reads "Equip_Lv3".
			string info = string.Format ("{0} ({1})\n{2}", _weaponProductTable.name.Split ('\\') [0], LocalizationSystem.LocalizationTable.instance.GetString ("Equip_Lv" + _weaponProductTable.grade.ToString ()), string.Format (LocalizationSystem.LocalizationTable.instance.GetString (LocalizationSystem.LocalizationType.ItemInfoWindow_Damage), _weaponProductTable.attackDamage));
			ShowTooltip (string.Format ("{0}", info));
		} else {
			return;
		}
	}
	
	/// <summary>
	/// Same layout as the weapon tooltip but shows the armor's hp instead of damage; the other two
	/// armor tooltips follow the same pattern.
	/// </summary>
	void ShowFirstArmorInfo() {
		if (_firstArmorProductTable != null) {
			ShowTooltip (string.Format ("{0} ({1})\n{2}", _firstArmorProductTable.name.Split ('\\') [0], LocalizationSystem.LocalizationTable.instance.GetString ("Equip_Lv" + _firstArmorProductTable.grade.ToString ()), string.Format (LocalizationSystem.LocalizationTable.instance.GetString (LocalizationSystem.LocalizationType.ItemInfoWindow_Hp), _firstArmorProductTable.hp)));
		} else {
			return;
		}
	}
	
	void ShowSecondArmorInfo() {
		if (_secondArmorProductTable != null) {
			ShowTooltip (string.Format ("{0} ({1})\n{2}", _secondArmorProductTable.name.Split ('\\') [0], LocalizationSystem.LocalizationTable.instance.GetString ("Equip_Lv" + _secondArmorProductTable.grade.ToString ()), string.Format (LocalizationSystem.LocalizationTable.instance.GetString (LocalizationSystem.LocalizationType.ItemInfoWindow_Hp), _secondArmorProductTable.hp)));
		} else {
			return;
		}
	}
	
	void ShowThirdArmorInfo() {
		if (_thirdArmorProductTable != null) {
			ShowTooltip (string.Format ("{0} ({1})\n{2}", _thirdArmorProductTable.name.Split ('\\') [0], LocalizationSystem.LocalizationTable.instance.GetString ("Equip_Lv" + _thirdArmorProductTable.grade.ToString ()), string.Format (LocalizationSystem.LocalizationTable.instance.GetString (LocalizationSystem.LocalizationType.ItemInfoWindow_Hp), _thirdArmorProductTable.hp)));
		} else {
			return;
		}
	}
}
