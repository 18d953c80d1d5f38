/*
 * Fills the hero detail panel of the hero management window with the chosen hero's name, level and
 * experience, combat stats, skill icons, equipment slots and 3D model. Init must run first,
 * because it caches the player's hero data and the window that the other methods read and write.
 * It also clears the labels and shows the enhance-bonus and equipment-discount markers for applied
 * events. SetInfoSummaryUI is the main entry point: it records the previous and new selection,
 * hides the combine summaries, refreshes the texts through SetHeroMiniInfo and swaps the model
 * through ChangeHero. The selected heroes and the matched equipment tables are stored on
 * HeroManageWindow rather than here.
 */
using UnityEngine;
using System.Collections.Generic;
using Player.Hero;
using Player.Skill;

public class HeroManageInfoComponent : MonoBehaviour 
{ 
    private HeroData _heroData;
    private HeroManageWindow _heroManageWindow;

    public HeroGradeComponent heroGradeComponent;
    public GameObject firstActiveSkill;
    public GameObject passiveSkill;
    public GameObject expProgressbarGo;

    public UILabel heroName;    
    public UILabel heroLevel;
    public UILabel heroExp;
    public UILabel attackType;
    public UILabel hp;
    public UILabel damage;
    public UILabel speed;
    
    public UITexture heroCardImage;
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
    
    public GameObject bonusHeroEnhanceEventGo;
    public GameObject discountHeroEquipmentEventGo;

    public GameObject heroModel;    
    
    /// <summary>
    /// Reads and writes go through WindowManager on every access, so the value lives on
    /// HeroManageWindow and is shared with anything else that reads it there.
    /// </summary>
    public HeroObject cachedPrevHero
    {
        get
        {
            return WindowManager.instance.GetWindow<HeroManageWindow>().cachedPrevHero;
        }
        private set
        {
            WindowManager.instance.GetWindow<HeroManageWindow>().cachedPrevHero = value;
        }
    }
    
    /// <summary>
    /// Backed by HeroManageWindow in the same way as cachedPrevHero; SetMiniInfoSkills and
    /// SetEquipments read it, so it must be set before they run.
    /// </summary>
    public HeroObject cachedSelectedHero
    {
        get
        {
            return WindowManager.instance.GetWindow<HeroManageWindow>().cachedSelectedHero;
        }
        private set
        {
            WindowManager.instance.GetWindow<HeroManageWindow>().cachedSelectedHero = value;
        }
    }
    
    /// <summary>
    /// Must run before the other methods: _heroManageWindow is used by SetInfoSummaryUI,
    /// SetHeroMiniInfo and SetEquipments, and _heroData is used by SetMiniInfoNameLevel.
    /// </summary>
    public void Init()
    {
        _heroData = Main.instance.myPlayerDataManager.playerData.heroData;
        _heroManageWindow = WindowManager.instance.GetWindow<HeroManageWindow>();
        
        // Blanks every stat label so no text from an earlier hero shows before a hero is chosen.
        heroName.text = null;
        heroLevel.text = null;
        heroExp.text = null;
        attackType.text = null;
        hp.text = null;
        damage.text = null;
        speed.text = null;
        
        EventManager.appliedEventInfo appliedEvent = new EventManager.appliedEventInfo();

        appliedEvent = EventManager.instance.GetAppliedEvent(BaseEvent.EventType.BONUS_HEROENCHANTBONUS, null);
        // An event counts as applied when the returned eventId is non-null; otherwise its marker
        // is hidden.
        if (appliedEvent.eventId != null)
            bonusHeroEnhanceEventGo.SetActive(true);
        else
            bonusHeroEnhanceEventGo.SetActive(false);

        appliedEvent = EventManager.instance.GetAppliedEvent(BaseEvent.EventType.DISCOUNT_HEROEQUIPDISCOUNT, null);
        if (appliedEvent.eventId != null)
            discountHeroEquipmentEventGo.SetActive(true);
        else
            discountHeroEquipmentEventGo.SetActive(false);
    }

    /// <summary>
    /// Fetches the hero by id and selects it. If the id is unknown, null becomes the selection and
    /// both calls below return without changing anything.
    /// </summary>
    public void SetInfoSummaryUI(string heroObjectId)
    {
        HeroData heroData = Main.instance.myPlayerDataManager.playerData.heroData;
        HeroObject targetHero = heroData.GetHeroObjectByHeroID(heroObjectId);

        // The old selection must move to cachedPrevHero before ChangeHero runs, because ChangeHero
        // destroys that hero's model. Example: selecting A and then B leaves prev = A and selected
        // = B.
        cachedPrevHero = cachedSelectedHero;
        cachedSelectedHero = targetHero;

        _heroManageWindow.heroCombineSummaryGo.SetActive(false);
        _heroManageWindow.heroCombineDoneSummaryGo.SetActive(false);

        // The texts are refreshed before the model is replaced. SetMiniInfoSkills reads
        // cachedSelectedHero, which at this point holds the hero-data object for the target.
        SetHeroMiniInfo(heroObjectId);
        ChangeHero(heroObjectId);
    }    
    
    /// <summary>
    /// Does nothing if the id is unknown. Otherwise it stores the hero's type table on the window
    /// and hides the experience bar at max level.
    /// </summary>
    public void SetHeroMiniInfo(string heroObjectId)
    {
        HeroData heroData = Main.instance.myPlayerDataManager.playerData.heroData;
        HeroObject heroObject = heroData.GetHeroObjectByHeroID(heroObjectId);

        if (heroObject == null)
            return;
        
        _heroManageWindow.heroTypeInfoTable = HeroTable.instance.GetHeroTypeInfoTable(heroObject.heroProductTable.heroType);
        expProgressbarGo.SetActive(!heroObject.isMaxLevel);
        
        SetMiniInfoNameLevel(heroObject);
        // Must come before SetEquipments, which appends the equipment bonuses to the hp and damage
        // texts written here; reversing the order would overwrite those suffixes.
        SetMiniInfoProperty(heroObject.heroProductTable);       
        SetMiniInfoSkills(heroObject.heroPassiveSkillTableList, heroObject.heroActiveSkillTableList);
        SetEquipments(heroObject); 
    }    
        
    /// <summary>
    /// Builds or swaps the hero's 3D model under heroModel, and replaces cachedSelectedHero with
    /// the hero object that CreateUIHero returns.
    /// </summary>
    public void ChangeHero(string heroObjectId)
    {
        HeroData heroData = Main.instance.myPlayerDataManager.playerData.heroData;
        HeroObject targetHero = heroData.GetHeroObjectByHeroID(heroObjectId);
        
        if (targetHero == null)
            return;

        // The casts to object force a reference comparison, bypassing any == overload on
        // HeroObject. The method returns when the target is already the previous hero and
        // heroModel has no children.
        if ((object)cachedPrevHero == (object)targetHero && heroModel.transform.childCount == 0)
            return;

        // With no previous hero, a model is created directly and no model is destroyed.
        if (cachedPrevHero == null)
        {
            cachedSelectedHero = Main.instance.myPlayerDataManager.playerData.heroData.CreateUIHero(heroModel.gameObject, targetHero.heroProductTable, targetHero.id, true);
        }
        else
        {
            // Otherwise the previous model is destroyed and the previous slot is cleared. A new
            // model is created unless the selected hero is in the COMBINING or
            // COMBINE_COMPLETE_AND_STANDBY state, in which case none is created.
            cachedPrevHero.DestroyHeroGo();
            cachedPrevHero = null;
            if (cachedSelectedHero.state == HeroState.COMBINING || cachedSelectedHero.state == HeroState.COMBINE_COMPLETE_AND_STANDBY) { }
            else cachedSelectedHero = Main.instance.myPlayerDataManager.playerData.heroData.CreateUIHero(heroModel.gameObject, targetHero.heroProductTable, targetHero.id, true);
        }
    }

    /// <summary>
    /// Shows or hides only the selected hero's model object. It does nothing if there is no
    /// selected hero or the hero has no model component.
    /// </summary>
    public void SetActive(bool isActive)
    {
        if (cachedSelectedHero != null && cachedSelectedHero.compHeroObject != null)
            cachedSelectedHero.compHeroObject.gameObject.SetActive(isActive);
    }
    
    /// <summary>
    /// The level format gets the level (or a marker) as {0} and the grade's level cap as {1}. At
    /// max level, a level above the cap is shown in red; otherwise a red MAX is shown. Example:
    /// level 32 with cap 30 shows a red 32, and level 30 shows MAX.
    /// </summary>
    private void SetMiniInfoNameLevel(HeroObject heroObject)
    {
        heroName.text = heroObject.heroProductTable.name;
        
        int maxHeroLevel = HeroTable.instance.GetHeroMaxLevel(heroObject.heroProductTable.grade);
        
        if (heroObject.isMaxLevel)
        {
            if (heroObject.heroProductTable.level > maxHeroLevel)
                heroLevel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.HeroManageWindow_HeroLevel), "[ff0000]" + heroObject.heroProductTable.level + "[-]" , maxHeroLevel);
            else
                heroLevel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.HeroManageWindow_HeroLevel), "[ff0000]MAX[-]", maxHeroLevel);
    
            expSlider.sliderValue = 1f;
            heroExp.text = "MAX";
        }
        else
        {
            heroLevel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.HeroManageWindow_HeroLevel), heroObject.heroProductTable.level, maxHeroLevel);
            expSlider.sliderValue = _heroData.GetHeroCurrentExpPercentage(heroObject);
            // Truncates to two decimals instead of rounding. Example: 0.45678 → Floor(4567.8) =
            // 4567 → 45.67 → "45.67%".
            heroExp.text = string.Format("{0}%" , Mathf.Floor(expSlider.sliderValue * 10000)/100);
        }
        heroGradeComponent.Init(heroObject.heroProductTable, false);

        // The card frame is chosen by grade: 6 is gold, 5 silver, 4 copper, and any other grade
        // uses the normal frame.
        switch (heroObject.heroProductTable.grade)
        {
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
    /// Shows the passive and active skill icons of cachedSelectedHero. It dereferences that hero,
    /// so it must be non-null when this is called.
    /// </summary>
    private void SetMiniInfoSkills(List<SkillCommonTable> passiveSkillTables, List<SkillCommonTable> activeSkillTables)
    {
        List<SkillCommonTable> effectiveSkillList = new List<SkillCommonTable>();
        effectiveSkillList.Clear();

        HeroTypeInfoTable heroTypeInfoTable = HeroTable.instance.GetHeroTypeInfoTable(cachedSelectedHero.heroProductTable.heroType);
        if (heroTypeInfoTable != null)
        {
            foreach (string skillId in heroTypeInfoTable.passiveSkillList)
            {
                // Skill ids from the hero type table that are missing from SkillTable are skipped.
                if (SkillTable.instance.skillTableList.ContainsKey(skillId))
                {
                    SkillCommonTable skillTable = SkillTable.instance.skillTableList[skillId];
                    effectiveSkillList.Add(skillTable);
                }
                else
                { 
                }
            }
            foreach (string skillId in heroTypeInfoTable.activeSkillList)
            {
                if (SkillTable.instance.skillTableList.ContainsKey(skillId))
                {
                    SkillCommonTable skillTable = SkillTable.instance.skillTableList[skillId];
                    effectiveSkillList.Add(skillTable);
                }
                else
                { }
            }
        }
        
        // The icon's parent object is shown, with the icon texture, only when the hero has a
        // current passive skill table; otherwise the whole parent is hidden.
        if (cachedSelectedHero.currentHeroPassiveSkillTable != null)
        {
            passiveSkillIcon.transform.parent.gameObject.SetActive(true);
            passiveSkillIcon.mainTexture = cachedSelectedHero.currentHeroPassiveSkillTable.iconTexture;
        }
        else passiveSkillIcon.transform.parent.gameObject.SetActive(false);


        // Same rule as the passive icon, using the current active skill table.
        if (cachedSelectedHero.currentHeroActiveSkillTable != null)
        {
            activeSkillIcon.transform.parent.gameObject.SetActive(true);
            activeSkillIcon.mainTexture = cachedSelectedHero.currentHeroActiveSkillTable.iconTexture;
        }
        else activeSkillIcon.transform.parent.gameObject.SetActive(false);    
    }
    
    /// <summary>
    /// An attack range above 1 counts as ranged, and 1 or less as melee; for example, 1.0 is melee
    /// and 1.5 is ranged. Any non-zero splash range counts as splash damage, and zero as
    /// single-target.
    /// </summary>
    private void SetMiniInfoProperty(HeroProductTable productTable)
    {
        var attackTypeStr = (productTable.attackRange > 1f) ? 
                LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.TroopInfo_AttackType_Range) : 
                LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.TroopInfo_AttackType_Melee);

        var damageTypeStr = (productTable.splashDamageRange != 0f) ? 
                LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.InfoWindow_TypeSplash) :
                LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.InfoWindow_TypeSingle);
        
        attackType.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.HeroManageWindow_HeroAttackType), attackTypeStr, damageTypeStr);        
        // The hp and damage texts set here are the base values that SetEquipments extends with red
        // bonus suffixes.
        hp.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.HeroManageWindow_HeroHp), productTable.hp);      
        damage.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.HeroManageWindow_HeroDamage), productTable.attackDamage);
        speed.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.HeroManageWindow_HeroSpeed), productTable.movementSpeed);    
    }
    
    /// <summary>
    /// Each equipment slot unlocks by grade: the weapon from grade 2, the first armor from 3, the
    /// second from 5 and the third from 6. For each unlocked slot, three candidate ids from the
    /// matching heroEquipmentList are checked. The first candidate whose id equals what the hero
    /// has in that slot type is stored on the window, its stats are added, and the loop stops.
    /// Example: a grade-5 hero shows the weapon and the first two armor slots, and the third armor
    /// slot shows its default sprite.
    /// </summary>
    private void SetEquipments(HeroObject heroObject)
    {
        //vars
        HeroTypeInfoTable heroTypeInfoTable = HeroTable.instance.heroTypeInfoTables[heroObject.heroProductTable.heroType];
        
        //weapon
        weaponGo.SetActive(heroObject.heroProductTable.grade >=2);
        // The weapon label follows the weapon slot's visibility; the armor label follows only the
        // first armor slot.
        weaponText.gameObject.SetActive(weaponGo.activeSelf);
        if (weaponGo.activeSelf)
        {   
            // SetEquippedThumbnail runs for each candidate, so the icon ends up showing the last
            // non-null candidate handled, which is the matched one when the loop breaks.
            for (int i = 0; i < 3; i++)
            {
                HeroEquipmentProductTable equipmentProductTable = HeroTable.instance.GetEquipmentProductTable(heroTypeInfoTable.heroEquipmentList1[i]);
                    
                SetEquippedThumbnail(heroObject, equipmentProductTable, weaponIcon, weaponBack);
                
                // A match needs a non-null table, an item equipped in that table's slot type, and
                // the same id.
                if (equipmentProductTable != null && heroObject.slotEquipmentList.ContainsKey(equipmentProductTable.heroEquipmentResourceTable.slotType) && 
                    equipmentProductTable.id == heroObject.slotEquipmentList[equipmentProductTable.heroEquipmentResourceTable.slotType].id)
                {
                    _heroManageWindow.weaponProductTable = equipmentProductTable;
                    // The slot's button message is enabled when cachedSelectedHero also has an
                    // item in this slot type.
                    weaponGo.GetComponent<UIButtonMessage>().enabled = cachedSelectedHero.slotEquipmentList.ContainsKey(equipmentProductTable.heroEquipmentResourceTable.slotType);
                    // The weapon's attack bonus is appended in red, e.g. "+15" after the base
                    // damage.
                    damage.text += string.Format(" [FF0000]+{0}[-]", equipmentProductTable.attackDamage);
                    break;
                }
                else
                {
                    // A non-matching candidate clears the window's weapon table; a later match
                    // overwrites it, so after the loop it is set only if some candidate matched.
                    _heroManageWindow.weaponProductTable = null;
                }
            }
        }
        // The default sprite shows exactly when the weapon slot is locked.
        weaponDefault.gameObject.SetActive(!weaponGo.activeSelf);

        // Sums HP from the armor slots so it can be appended to the hp label once at the end; for
        // example, 40 + 60 gives " +100".
        var totalHp = 0;
        
        //armor_first
        armorFirstGo.SetActive(heroObject.heroProductTable.grade >=3);
        // The armor label depends only on the first armor slot, which is the first armor slot to
        // unlock.
        armorText.gameObject.SetActive(armorFirstGo.activeSelf);
        if(armorFirstGo.activeSelf)
        {
            for (int i = 0; i < 3; i++)
            {
                HeroEquipmentProductTable equipmentProductTable = HeroTable.instance.GetEquipmentProductTable(heroTypeInfoTable.heroEquipmentList2[i]);
                SetEquippedThumbnail(heroObject, equipmentProductTable, armorFirstIcon, armorFirstBack);
                
                if (equipmentProductTable != null && heroObject.slotEquipmentList.ContainsKey(equipmentProductTable.heroEquipmentResourceTable.slotType) && 
                    equipmentProductTable.id == heroObject.slotEquipmentList[equipmentProductTable.heroEquipmentResourceTable.slotType].id)
                {
                    _heroManageWindow.firstArmorProductTable = equipmentProductTable;
                    armorFirstGo.GetComponent<UIButtonMessage>().enabled = cachedSelectedHero.slotEquipmentList.ContainsKey(equipmentProductTable.heroEquipmentResourceTable.slotType);
                    // Armor adds HP, while the weapon adds damage.
                    totalHp += equipmentProductTable.hp;
                    break;
                }
                else
                {
                    _heroManageWindow.firstArmorProductTable = null;
                }
                
            }
        }
        armorFirstDefault.gameObject.SetActive(!armorFirstGo.activeSelf); 

        //armor_second
        armorSecondGo.SetActive(heroObject.heroProductTable.grade >=5);
        // Same candidate search as the first armor, over the third equipment list.
        if(armorSecondGo.activeSelf)
        {
            for (int i = 0; i < 3; i++)
            {
                HeroEquipmentProductTable equipmentProductTable = HeroTable.instance.GetEquipmentProductTable(heroTypeInfoTable.heroEquipmentList3[i]);
                SetEquippedThumbnail(heroObject, equipmentProductTable, armorSecondIcon, armorSecondBack);
                
                if (equipmentProductTable != null && heroObject.slotEquipmentList.ContainsKey(equipmentProductTable.heroEquipmentResourceTable.slotType) && 
                    equipmentProductTable.id == heroObject.slotEquipmentList[equipmentProductTable.heroEquipmentResourceTable.slotType].id)
                {
                    _heroManageWindow.secondArmorProductTable = equipmentProductTable;
                    armorSecondGo.GetComponent<UIButtonMessage>().enabled = cachedSelectedHero.slotEquipmentList.ContainsKey(equipmentProductTable.heroEquipmentResourceTable.slotType);
                    totalHp += equipmentProductTable.hp;
                    break;
                }
                else
                {
                    _heroManageWindow.secondArmorProductTable = null;
                }
                
            }
        }
        armorSecondDefault.gameObject.SetActive(!armorSecondGo.activeSelf);
        
        //armor_third      
        armorThirdGo.SetActive(heroObject.heroProductTable.grade >=6);      
        // Same candidate search, over the fourth equipment list; it unlocks only at grade 6.
        if(armorThirdGo.activeSelf)
        {
            for (int i = 0; i < 3; i++)
            {
                HeroEquipmentProductTable equipmentProductTable = HeroTable.instance.GetEquipmentProductTable(heroTypeInfoTable.heroEquipmentList4[i]);
                SetEquippedThumbnail(heroObject, equipmentProductTable, armorThirdIcon, armorThirdBack);
                
                if (equipmentProductTable != null && heroObject.slotEquipmentList.ContainsKey(equipmentProductTable.heroEquipmentResourceTable.slotType) && 
                    equipmentProductTable.id == heroObject.slotEquipmentList[equipmentProductTable.heroEquipmentResourceTable.slotType].id)
                {
                    _heroManageWindow.thirdArmorProductTable = equipmentProductTable;
                    armorThirdGo.GetComponent<UIButtonMessage>().enabled = cachedSelectedHero.slotEquipmentList.ContainsKey(equipmentProductTable.heroEquipmentResourceTable.slotType);
                    totalHp += equipmentProductTable.hp;
                    break;
                }
                else
                {
                    _heroManageWindow.thirdArmorProductTable = null;
                }
                
            }
        } 
        armorThirdDefault.gameObject.SetActive(!armorThirdGo.activeSelf);
        
        //refresh - hp
        if (totalHp > 0)
        { 
            // The HP bonus is appended only when it is positive, so a hero with no matched armor
            // shows only its base HP.
            hp.text += string.Format(" [FF0000]+{0}[-]", totalHp.ToString());
        }
        // Refreshes the window's UIPanel after the label, texture and sprite changes above.
        _heroManageWindow.GetComponent<UIPanel>().Refresh();
    }
    
    /// <summary>
    /// Does nothing for a null table. If the hero has an item in the table's slot type, it shows
    /// the table's thumbnail on a background chosen by that item's grade. Otherwise it shows a
    /// generic icon, whose path ends with the slot type's enum name in lower case, on a plain
    /// frame.
    /// </summary>
    private void SetEquippedThumbnail(HeroObject currentHeroObject, HeroEquipmentProductTable equipmentProductTable, UITexture equipmentIcon, UISprite background)
    {
        if (equipmentProductTable == null)
            return;

        HeroEquipSlotType slotType = equipmentProductTable.heroEquipmentResourceTable.slotType;
        
        if(currentHeroObject.slotEquipmentList.ContainsKey(slotType))
        {
            // The thumbnail comes from the candidate table, while the background grade comes from
            // the item actually equipped in that slot.
            equipmentIcon.mainTexture = equipmentProductTable.thumbnail;
            
            string grade = string.Empty;
            // Grades 1, 2 and 3 map to three sprites; any other grade leaves the sprite name
            // empty.
            if (currentHeroObject.slotEquipmentList[slotType].grade == 1)
                grade = "TicketBaseBig_Bad";
            else if (currentHeroObject.slotEquipmentList[slotType].grade == 2)
                grade = "TicketBaseBig_Good";
            else if (currentHeroObject.slotEquipmentList[slotType].grade == 3)
                grade = "TicketBaseBig_Best";
            
            background.spriteName = grade;
        }
        else
        {
            equipmentIcon.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("hero/texture/CommonIcon_HeroParts_" + slotType.ToString().ToLower());
            background.spriteName = "CommonButton_BigBase_BigStroke2";
        }
    }
}
