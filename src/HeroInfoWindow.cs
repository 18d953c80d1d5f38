/*
 * Shows a read-only info panel for the one hero passed in as the window argument. Init caches that
 * hero and then fills the title, the grade stars and the stat lines, the two skill icons and up to
 * four equipment slots. The stat lines are measured against the highest-level table of the same
 * hero type. Last, it spawns a 0.7-scale model under heroModel. Each equipment field holds the
 * matched product table for its slot, or null, and the hover handlers read these fields later to
 * build tooltips. OnClickCloseButton hides the tooltip and destroys the spawned model before it
 * pops the window.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Player.Hero;
using Player.Skill;
using LocalizationSystem;

public class HeroInfoWindow : BaseWindow
{
    /// <summary>
    /// Model spawned at the end of Init. DeleteTempHero destroys it, so Init must have finished
    /// before that runs.
    /// </summary>
    public HeroObject tempHero;
    /// <summary>
    /// Hero the window was opened for. The skill tooltip handlers read its current skill tables.
    /// </summary>
    public HeroObject cachedInfoHeroObject;

    #region EquipmentTables
    /// <summary>
    /// Highest-level table of the shown hero's type, used as the right-hand side of each current /
    /// max stat line.
    /// </summary>
    private Player.Hero.HeroProductTable _maxLevelTable;
    /// <summary>
    /// Holds the product table of the item equipped in this slot, or null when no candidate in the
    /// slot's list matches. The Show*Info handlers show a tooltip only when their field is
    /// non-null.
    /// </summary>
    private Player.Hero.HeroEquipmentProductTable _weaponProductTable;
    private Player.Hero.HeroEquipmentProductTable _firstArmorProductTable;
    private Player.Hero.HeroEquipmentProductTable _secondArmorProductTable;
    private Player.Hero.HeroEquipmentProductTable _thirdArmorProductTable;
    #endregion
    #region UIValues
    public GameObject closeButtonGo;
    public GameObject heroModel;
    public GameObject heroGradePrefab;
    public GameObject weaponGo;
    public GameObject armorFirstGo;
    public GameObject armorSecondGo;
    public GameObject armorThirdGo;

    public UIGrid heroGrade;
    public UILabel infoTitle;
    public UILabel heroLevel;
    public UILabel heroHp;
    public UILabel heroDps;
    public UILabel attackType;
    public UILabel damageType;
    public UILabel favoriteTarget;
    public UILabel movementSpeed;
    public UITexture passiveSkillIcon;
    public UITexture activeSkillIcon;
    public UITexture weaponIcon;
    public UITexture armorFirstIcon;
    public UITexture armorSecondIcon;
    public UITexture armorThirdIcon;
    #endregion

    /// <summary>
    /// An argument that is not a HeroObject leaves the window unfilled. SetMaxLevelTable must run
    /// before SetProperty, which reads _maxLevelTable. SetHeroEquipments can return early, but that
    /// return only leaves that method, so the model is still created afterwards.
    /// </summary>
    public override void Init(object windowInitArg)
    {
        base.Init(windowInitArg);
        if (!(windowInitArg is HeroObject))
            return;

        var heroObject = windowInitArg as HeroObject;

        cachedInfoHeroObject = heroObject;
        SetMaxLevelTable(cachedInfoHeroObject);
        SetTitle(cachedInfoHeroObject.heroProductTable);
        SetProperty(cachedInfoHeroObject.heroProductTable);
        SetHeroSkills();
        SetHeroEquipments(cachedInfoHeroObject);
        tempHero = Main.instance.myPlayerDataManager.playerData.heroData.CreateUIHero(heroModel.gameObject, cachedInfoHeroObject.heroProductTable, new Vector3(0.7f, 0.7f, 0.7f), cachedInfoHeroObject.id);

    }

    public override void Close()
    {
        base.Close();
    }

    /// <summary>
    /// Collects every table with the same heroType and sorts them by level ascending, so the last
    /// element is the top level. For example, levels 3, 1 and 5 sort to 1, 3, 5 and the level-5
    /// table is kept. At least one table must share the type, or indexing Count - 1 throws.
    /// </summary>
    void SetMaxLevelTable(HeroObject heroObject)
    {
        List<HeroProductTable> table;

        table = HeroTable.instance.heroProductTables.Where(heroProductTables => heroObject.heroProductTable.heroType == heroProductTables.Value.heroType).Select(heroProductTables => heroProductTables.Value).ToList();

        table.Sort(delegate (HeroProductTable cmp1, HeroProductTable cmp2)
        {
            return cmp1.level.CompareTo(cmp2.level);
        });

        _maxLevelTable = table[table.Count - 1];

    }

    void SetTitle(HeroProductTable productTable)
    {
        infoTitle.text = productTable.name;
    }

    void SetProperty(HeroProductTable productTable)
    {
        // GetComponentsInChildren returns the grid's own transform first, so the counter skips it
        // and only the old star objects are removed. Each child is detached before Destroy because
        // Destroy only takes effect at the end of the frame. Without the detach, the reposition
        // below would still count the old stars.
        Transform[] childTransforms = heroGrade.GetComponentsInChildren<Transform>(true);
        var i = 0;
        foreach (Transform child in childTransforms)
        {
            i++;
            if (i == 1) continue;
            child.parent = null;
            Destroy(child.gameObject);
        }

        // One star prefab per grade point, so a grade-3 hero gets three stars. repositionNow lays
        // them out on the grid's next update.
        for (int section = 0; section < productTable.grade; section++)
        {
            var grade = Instantiate(heroGradePrefab) as GameObject;
            grade.transform.parent = heroGrade.transform;
            grade.transform.localScale = new Vector3(24, 22, 0);
            grade.transform.localPosition = Vector3.zero;
        }
        heroGrade.repositionNow = true;
        // Level, HP and damage each show the current value against the top-level table. For
        // example, HP 120 at a level whose max-level HP is 480 reads "120 / 480".
        heroLevel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.HeroInfoWindow_Level), productTable.level) + string.Format(" / {0}", _maxLevelTable.level);
        heroHp.text = string.Format("{0} / {1}", productTable.hp, _maxLevelTable.hp);
        heroDps.text = string.Format("{0} / {1}", productTable.attackDamage, _maxLevelTable.attackDamage);
        movementSpeed.text = productTable.movementSpeed.ToString();
        // An attack range above 1.0 counts as ranged, and 1.0 or less as melee. A splash range of
        // exactly 0 counts as single-target, and any other value as splash.
        attackType.text = productTable.attackRange > 1.0f ? LocalizationTable.instance.GetString(LocalizationType.TroopInfo_AttackType_Range) : LocalizationTable.instance.GetString(LocalizationType.TroopInfo_AttackType_Melee);
        damageType.text = productTable.splashDamageRange == 0.0f ? LocalizationTable.instance.GetString(LocalizationType.InfoWindow_TypeSingle) : LocalizationTable.instance.GetString(LocalizationType.InfoWindow_TypeSplash);

        // The favorite target is always the localized any-target text, whatever the table holds.
        favoriteTarget.text = LocalizationTable.instance.GetString(LocalizationType.InfoWindow_TypeAny);
    }

    void SetHeroSkills()
    {
        // UpdateSkillInfo fills the current passive and active skill tables that the checks below
        // and both skill tooltips read. A null table leaves that icon's previous texture in place.
        cachedInfoHeroObject.UpdateSkillInfo();
        if (cachedInfoHeroObject.currentHeroPassiveSkillTable != null)
            passiveSkillIcon.mainTexture = cachedInfoHeroObject.currentHeroPassiveSkillTable.iconTexture;
        if (cachedInfoHeroObject.currentHeroActiveSkillTable != null)
            activeSkillIcon.mainTexture = cachedInfoHeroObject.currentHeroActiveSkillTable.iconTexture;
    }

    /// <summary>
    /// Handles four slots the same way. The weapon shows from grade 2 and the three armors from
    /// grades 3, 5 and 6, so a grade-4 hero shows only the weapon and the first armor. Each slot's
    /// type comes from the first entry of its equipment list. If that entry has no product table,
    /// the whole method returns and the later slots keep whatever active state they had. Each list
    /// must hold at least three ids.
    /// </summary>
    void SetHeroEquipments(HeroObject heroObject)
    {
        var heroType = HeroTable.instance.heroTypeInfoTables[heroObject.heroProductTable.heroType];

        weaponGo.gameObject.SetActive(heroObject.heroProductTable.grade >= 2);

        if (weaponGo.activeSelf)
        {
            if (HeroTable.instance.GetEquipmentProductTable(heroType.heroEquipmentList1[0]) == null)
                return;

            var equipmentSlotType = HeroTable.instance.GetEquipmentProductTable(heroType.heroEquipmentList1[0]).heroEquipmentResourceTable.slotType;

            // Tries the slot's three candidate items in order. When a candidate matches the item
            // equipped in that slot type, its thumbnail is shown and break keeps the table in the
            // field. Each miss sets the placeholder icon, named from the lowercased slot type, and
            // clears the field. After three misses the field stays null, so no weapon tooltip is
            // shown.
            for (var i = 0; i < 3; i++)
            {
                _weaponProductTable = HeroTable.instance.GetEquipmentProductTable(heroType.heroEquipmentList1[i]);
                if (_weaponProductTable != null)
                {
                    if (heroObject.slotEquipmentList.ContainsKey(equipmentSlotType) && _weaponProductTable.id == heroObject.slotEquipmentList[equipmentSlotType].id)
                    {
                        weaponIcon.mainTexture = _weaponProductTable.thumbnail;
                        break;
                    }
                }
                weaponIcon.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("hero/texture/CommonIcon_HeroParts_" + equipmentSlotType.ToString().ToLower());
                _weaponProductTable = null;
            }
        }
        // Same matching as the weapon slot, using the second equipment list and grade threshold 3.
        armorFirstGo.SetActive(heroObject.heroProductTable.grade >= 3);

        if (armorFirstGo.activeSelf)
        {
            if (HeroTable.instance.GetEquipmentProductTable(heroType.heroEquipmentList2[0]) == null)
                return;

            var equipmentSlotType = HeroTable.instance.GetEquipmentProductTable(heroType.heroEquipmentList2[0]).heroEquipmentResourceTable.slotType;

            for (var i = 0; i < 3; i++)
            {
                _firstArmorProductTable = HeroTable.instance.GetEquipmentProductTable(heroType.heroEquipmentList2[i]);
                if (_firstArmorProductTable != null)
                {
                    if (heroObject.slotEquipmentList.ContainsKey(equipmentSlotType) && _firstArmorProductTable.id == heroObject.slotEquipmentList[equipmentSlotType].id)
                    {
                        armorFirstIcon.mainTexture = _firstArmorProductTable.thumbnail;
                        break;
                    }
                }
                armorFirstIcon.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("hero/texture/CommonIcon_HeroParts_" + equipmentSlotType.ToString().ToLower());
                _firstArmorProductTable = null;
            }
        }
        // Same pattern with the third list, shown from grade 5.
        armorSecondGo.SetActive(heroObject.heroProductTable.grade >= 5);

        if (armorSecondGo.activeSelf)
        {
            if (HeroTable.instance.GetEquipmentProductTable(heroType.heroEquipmentList3[0]) == null)
                return;

            var equipmentSlotType = HeroTable.instance.GetEquipmentProductTable(heroType.heroEquipmentList3[0]).heroEquipmentResourceTable.slotType;

            for (var i = 0; i < 3; i++)
            {
                _secondArmorProductTable = HeroTable.instance.GetEquipmentProductTable(heroType.heroEquipmentList3[i]);
                if (_secondArmorProductTable != null)
                {
                    if (heroObject.slotEquipmentList.ContainsKey(equipmentSlotType) && _secondArmorProductTable.id == heroObject.slotEquipmentList[equipmentSlotType].id)
                    {
                        armorSecondIcon.mainTexture = _secondArmorProductTable.thumbnail;
                        break;
                    }
                }
                armorSecondIcon.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("hero/texture/CommonIcon_HeroParts_" + equipmentSlotType.ToString().ToLower());
                _secondArmorProductTable = null;
            }
        }
        // Same pattern with the fourth list, shown from grade 6.
        armorThirdGo.SetActive(heroObject.heroProductTable.grade >= 6);

        if (armorThirdGo.activeSelf)
        {
            if (HeroTable.instance.GetEquipmentProductTable(heroType.heroEquipmentList4[0]) == null)
                return;

            var equipmentSlotType = HeroTable.instance.GetEquipmentProductTable(heroType.heroEquipmentList4[0]).heroEquipmentResourceTable.slotType;

            for (var i = 0; i < 3; i++)
            {
                _thirdArmorProductTable = HeroTable.instance.GetEquipmentProductTable(heroType.heroEquipmentList4[i]);
                if (_thirdArmorProductTable != null)
                {
                    if (heroObject.slotEquipmentList.ContainsKey(equipmentSlotType) && _thirdArmorProductTable.id == heroObject.slotEquipmentList[equipmentSlotType].id)
                    {
                        armorThirdIcon.mainTexture = _thirdArmorProductTable.thumbnail;
                        break;
                    }
                }
                armorThirdIcon.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("hero/texture/CommonIcon_HeroParts_" + equipmentSlotType.ToString().ToLower());
                _thirdArmorProductTable = null;
            }
        }
    }

    void OnClick()
    {

    }

    /// <summary>
    /// Every tooltip in this window opens at the top-left pivot. The close handler passes null here
    /// before teardown.
    /// </summary>
    void ShowTooltip(string tooltipText)
    {
        Tooltip.ShowTooltip(tooltipText, Tooltip.TooltipPivot.TOP_LEFT);
    }

    void ShowPassiveSkill()
    {
        // Shows the name, level and description. Nothing appears when the hero has no passive
        // skill.
        if (cachedInfoHeroObject.currentHeroPassiveSkillTable != null)
            ShowTooltip(string.Format("{0} (*{1})\n{2}", cachedInfoHeroObject.currentHeroPassiveSkillTable.name, cachedInfoHeroObject.currentHeroPassiveSkillTable.level, cachedInfoHeroObject.currentHeroPassiveSkillTable.desc));
    }

    /// <summary>
    /// The skill's desc is a format string whose placeholders depend on the skill type. Most types
    /// take the localized damage text, while the other types pass lifetime, damage rate or healing
    /// per pulse. If a table is not of the subclass its type expects, no tooltip is shown. A type
    /// not listed leaves desc null, so only the name and level line appears.
    /// </summary>
    void ShowActiveSkill()
    {
        if (cachedInfoHeroObject.currentHeroActiveSkillTable != null)
        {
            string desc = null;
            var skillTable = cachedInfoHeroObject.currentHeroActiveSkillTable;
            switch (skillTable.skillType)
            {
                case SkillType.DAMAGEONEFFECT:
                    desc = string.Format(skillTable.desc, LocalizationTable.instance.GetString(skillTable.skillDamageDesc));
                    break;
                case SkillType.RADIALRANDOMSAMPLEDAMAGE:
                    desc = string.Format(skillTable.desc, LocalizationTable.instance.GetString(skillTable.skillDamageDesc));
                    break;
                case SkillType.RANDOM_AXE:
                    desc = string.Format(skillTable.desc, LocalizationTable.instance.GetString(skillTable.skillDamageDesc));
                    break;
                case SkillType.DOTDAMAGEONEFFECT:
                    {
                        var dotSkillTable = skillTable as SkillDotDamageOnEffectTable;
                        if (dotSkillTable == null)
                            return;
                        desc = string.Format(dotSkillTable.desc, dotSkillTable.lifeTime, LocalizationTable.instance.GetString(dotSkillTable.skillDamageDesc));
                        break;
                    }
                case SkillType.HERODAMAGEONEFFECT:
                    desc = string.Format(skillTable.desc, LocalizationTable.instance.GetString(skillTable.skillDamageDesc));
                    break;
                case SkillType.RADIALDAMAGEUP:
                    {
                        var radialTable = skillTable as SkillRadialDamageUpTable;
                        if (radialTable == null)
                            return;
                        // The rate is shown as a percent, so 0.25 becomes 25.
                        desc = string.Format(radialTable.desc, radialTable.lifeTime, radialTable.damageIncreaseRate * 100);
                        break;
                    }
                case SkillType.RADIALFREEZE:
                    {
                        var radialFreezeTable = skillTable as SkillRadialFreezeTable;
                        if (radialFreezeTable == null)
                            return;
                        desc = string.Format(radialFreezeTable.desc, radialFreezeTable.lifeTime);
                        break;
                    }
                case SkillType.RADIALHEAL:
                    {
                        var radialHealTable = skillTable as SkillRadialHealTable;
                        if (radialHealTable == null)
                            return;
                        desc = string.Format(skillTable.desc, radialHealTable.healingPerPulse);
                        break;
                    }
            }
            ShowTooltip(string.Format("{0} (Lv{1})\n{2}", skillTable.name, skillTable.level, desc));
        }
    }

    void ShowWeaponInfo()
    {
        if (_weaponProductTable != null)
        {
            var desc = string.Format("{0} (*{1})\n{2}", _weaponProductTable.name, _weaponProductTable.grade, string.Format(LocalizationTable.instance.GetString(LocalizationType.ItemInfoWindow_Damage), _weaponProductTable.attackDamage));
            // The hero type is recovered from the weapon id, and the weapon's grade indexes that
            // type's activeSkillList. For example, a grade-2 weapon names activeSkillList[2], so
            // the grade must be a valid index into that list.
            var skillDesc = string.Format(LocalizationTable.instance.GetString(LocalizationType.Tooltip_ActiveSkillDesc), SkillTable.instance.skillTableList[HeroTable.instance.GetHeroTypeInfoTable(HeroTable.instance.GetHeroType(_weaponProductTable.id)).activeSkillList[_weaponProductTable.grade]].name);
            ShowTooltip(string.Format("{0}\n{1}", desc, skillDesc));
        }
    }
    /// <summary>
    /// All three armor tooltips share one layout: name, star grade and the localized HP line filled
    /// with the armor's hp. Each one needs its slot field set by a match in SetHeroEquipments.
    /// </summary>
    void ShowFirstArmorInfo()
    {
        if (_firstArmorProductTable != null)
            ShowTooltip(string.Format("{0} (★{1})\n{2}", _firstArmorProductTable.name, _firstArmorProductTable.grade, string.Format(LocalizationTable.instance.GetString(LocalizationType.ItemInfoWindow_Hp), _firstArmorProductTable.hp)));
    }
    void ShowSecondArmorInfo()
    {
        if (_secondArmorProductTable != null)
            ShowTooltip(string.Format("{0} (★{1})\n{2}", _secondArmorProductTable.name, _secondArmorProductTable.grade, string.Format(LocalizationTable.instance.GetString(LocalizationType.ItemInfoWindow_Hp), _secondArmorProductTable.hp)));
    }
    void ShowThirdArmorInfo()
    {
        if (_thirdArmorProductTable != null)
            ShowTooltip(string.Format("{0} (★{1})\n{2}", _thirdArmorProductTable.name, _thirdArmorProductTable.grade, string.Format(LocalizationTable.instance.GetString(LocalizationType.ItemInfoWindow_Hp), _thirdArmorProductTable.hp)));
    }

    /// <summary>
    /// Clears the tooltip and destroys the spawned model before popping the window, so neither is
    /// left behind after the window closes.
    /// </summary>
    public void OnClickCloseButton()
    {
        ShowTooltip(null);
        DeleteTempHero();
        ShowTooltip(null);
        WindowManager.instance.PopWindow();
    }

    /// <summary>
    /// Destroys the hero's own objects and then its root heroObjectGo. It needs tempHero from a
    /// completed Init.
    /// </summary>
    public void DeleteTempHero()
    {
        tempHero.DestroyHeroGo();
        DestroyObject(tempHero.heroObjectGo);
    }

}
