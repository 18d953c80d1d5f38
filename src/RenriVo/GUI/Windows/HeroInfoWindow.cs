/*
 * Fills a hero detail window from the HeroObject passed to Init. It shows the title, grade icons,
 * and level, hp and damage measured against the highest-level table of the same hero type. It also
 * shows skill icons, equipment slot icons and a 3D model of the hero built under heroModel. Init
 * must run first, because it caches the hero and the max-level table that the other methods read.
 * SetHeroEquipments leaves one matching equipment table (or null) per slot in four fields, and the
 * tooltip handlers only build text from non-null ones. OnClickCloseButton destroys the model made
 * in Init and pops the window.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using RenriVo.Controller;
using RenriVo.GUI.BaseSystem;
using Player.Hero;
using Player.Skill;
using LocalizationSystem;
using RenriVo.Manager;

namespace RenriVo.GUI.Windows
{
    public class HeroInfoWindow : BaseWindow
    {
        public GameObject closeButtonGo;
        public GameObject heroModel;
        public GameObject heroGradePrefab;
        /// <summary>
        /// The weapon object and the three armor objects are shown or hidden by hero grade in
        /// SetHeroEquipments: the weapon from grade 2, and the armors from grades 3, 5 and 6.
        /// </summary>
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

        /// <summary>
        /// The display model created by CreateUIHero at the end of Init; DeleteTempHero destroys
        /// it, so it must be set before the close button is used.
        /// </summary>
        public HeroObject tempHero;
        /// <summary>
        /// The hero this window describes, cached in Init and read by the skill and tooltip methods
        /// afterwards.
        /// </summary>
        public HeroObject cachedInfoHeroObject;

        /// <summary>
        /// Highest-level product table for the cached hero's type, used as the right-hand side of
        /// the "current / max" labels.
        /// </summary>
        HeroProductTable _maxLevelTable;
        /// <summary>
        /// Each of these four holds the equipment table whose id matches what the hero has in that
        /// slot, or null when nothing matched; the Show*Info tooltip handlers read them.
        /// </summary>
        HeroEquipmentProductTable _weaponProductTable;
        HeroEquipmentProductTable _firstArmorProductTable;
        HeroEquipmentProductTable _secondArmorProductTable;
        HeroEquipmentProductTable _thirdArmorProductTable;

        public override void Init(object windowInitArg)
        {
            base.Init(windowInitArg);
            // A non-HeroObject argument only runs the base init and leaves every label, icon and
            // cached field as it was.
            if (!(windowInitArg is HeroObject))
                return;

			HeroObject tempHeroObject = windowInitArg as HeroObject;
			cachedInfoHeroObject = tempHeroObject;

            // Must come before SetProperty, which reads _maxLevelTable for the max-level, max-hp
            // and max-damage values.
            SetMaxLevelTable(cachedInfoHeroObject);
            SetTitle(cachedInfoHeroObject.heroName);
            HeroProductTable _productTable = cachedInfoHeroObject.heroProductTable;
            SetProperty(_productTable);
            SetHeroSkills();
            SetHeroEquipments(cachedInfoHeroObject);
            // Builds the hero model as a child of heroModel at 0.7 scale and keeps it in tempHero
            // so DeleteTempHero can remove it on close.
            tempHero = Main.instance.myPlayerDataManager.playerData.heroData.CreateUIHero(heroModel.gameObject, cachedInfoHeroObject.heroProductTable, new Vector3(0.7f, 0.7f, 0.7f), cachedInfoHeroObject.id);
        }
        public override void Close()
        {
            base.Close();
        }

        private void SetMaxLevelTable(HeroObject heroObject)
        {
            // Collects every product table of the same heroType and sorts it by level ascending,
            // so the last entry is the highest level. At least one table of that type must exist,
            // otherwise the index below is -1.
            List<HeroProductTable> _maxLevelList = HeroTable.instance.heroProductTables.Where((KeyValuePair<string, HeroProductTable> heroProductTables) => { return heroObject.heroProductTable.heroType == heroProductTables.Value.heroType; }).Select((KeyValuePair<string, HeroProductTable> heroProductTables) => { return heroProductTables.Value; }).ToList();
            _maxLevelList.Sort(new System.Comparison<HeroProductTable>((HeroProductTable cmp1, HeroProductTable cmp2) => { return cmp1.level.CompareTo(cmp2.level); }));
            _maxLevelTable = _maxLevelList[_maxLevelList.Count - 1];
        }
        private void SetTitle(string heroName)
        {
            infoTitle.text = heroName;
        }
        private void SetProperty(HeroProductTable productTable)
        {
            // GetComponentsInChildren also returns the grid's own transform as the first element;
            // the counter skips it so only the old grade icons are detached and destroyed.
            Transform[] _refreshGridChildRemoveList = heroGrade.GetComponentsInChildren<Transform>(true);
            int y = 0;
            foreach (Transform _child in _refreshGridChildRemoveList)
            {
                y++;
                if (y == 1)
                    continue;
                // Detaching before Destroy keeps the grid from repositioning objects that are only
                // queued for destruction this frame.
                _child.parent = null;
                GameObject.Destroy(_child.gameObject);
            }
            // One grade icon per grade point, so a grade-3 hero gets three icons laid out by the
            // grid on its next reposition.
            for (int i = 0; i < productTable.grade; ++i)
            {
                GameObject createdListHeroGradePrefab = (GameObject)Instantiate(heroGradePrefab);
                createdListHeroGradePrefab.transform.parent = heroGrade.transform;
                createdListHeroGradePrefab.transform.localScale = new Vector3(24, 22, 0);
                createdListHeroGradePrefab.transform.localPosition = Vector3.zero;
            }
            heroGrade.repositionNow = true;

            // The localized format receives the current level, then " / " and the max level is
            // appended. A level-4 hero whose type tops out at 10 ends with " / 10".
            heroLevel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.HeroInfoWindow_Level), productTable.level) + string.Format(" / {0}", _maxLevelTable.level);
            heroHp.text = string.Format("{0} / {1}",productTable.hp, _maxLevelTable.hp);
            heroDps.text = string.Format("{0} / {1}", productTable.attackDamage, _maxLevelTable.attackDamage);
            movementSpeed.text = productTable.movementSpeed.ToString();

            // Any attackRange above 1 counts as ranged; exactly 1 or less shows melee.
            attackType.text = productTable.attackRange > 1 ? LocalizationTable.instance.GetString(LocalizationType.TroopInfo_AttackType_Range) : LocalizationTable.instance.GetString(LocalizationType.TroopInfo_AttackType_Melee);
            // Only a splash range of exactly 0 counts as single-target; any other value, including
            // tiny ones, shows splash.
            damageType.text = (productTable.splashDamageRange == 0.0f) ? LocalizationTable.instance.GetString(LocalizationType.InfoWindow_TypeSingle) : LocalizationTable.instance.GetString(LocalizationType.InfoWindow_TypeSplash);
            favoriteTarget.text = LocalizationTable.instance.GetString(LocalizationType.InfoWindow_TypeAny);
        }
        private void SetHeroSkills()
        {
            // Refreshes the hero's current skill tables first; a null table leaves that icon
            // texture unchanged.
            cachedInfoHeroObject.UpdateSkillInfo();
            if (cachedInfoHeroObject.currentHeroPassiveSkillTable != null)
                passiveSkillIcon.mainTexture = cachedInfoHeroObject.currentHeroPassiveSkillTable.iconTexture;
            if (cachedInfoHeroObject.currentHeroActiveSkillTable != null)
                activeSkillIcon.mainTexture = cachedInfoHeroObject.currentHeroActiveSkillTable.iconTexture;
        }
        private void SetHeroEquipments(HeroObject heroObject)
        {
            // The hero type's info table supplies four equipment lists, one per slot, and each is
            // scanned over its first three entries.
            var equipmentInfo =  HeroTable.instance.heroTypeInfoTables[heroObject.heroProductTable.heroType];
            weaponGo.SetActive(heroObject.heroProductTable.grade >= 2);

            // activeSelf reflects the SetActive call just above, so this block runs only for
            // heroes of grade 2 or higher.
            if(weaponGo.activeSelf)
            {
                // If the first entry has no equipment table, the whole method returns here,
                // leaving this slot's icon and all later slots unchanged.
                if(HeroTable.instance.GetEquipmentProductTable(equipmentInfo.heroEquipmentList1[0]) == null) return;
                // The slot key comes from the first entry's resource table and is used for all
                // three candidates in this list.
                HeroEquipSlotType currentKey = HeroTable.instance.GetEquipmentProductTable(equipmentInfo.heroEquipmentList1[0]).heroEquipmentResourceTable.slotType;
                for(int i = 0; i < 3; i++)
                {
                    // Each candidate's id is compared with what the hero has equipped in that
                    // slot. On a match the thumbnail is used and the field keeps the table;
                    // otherwise the default slot icon is set and the field is cleared. If
                    // candidate 1 matches, for example, candidate 0 sets the default icon first
                    // and candidate 1 then overwrites it.
                    _weaponProductTable = HeroTable.instance.GetEquipmentProductTable(equipmentInfo.heroEquipmentList1[i]);

                    if(_weaponProductTable != null && heroObject.slotEquipmentList.ContainsKey(currentKey))
                        if(_weaponProductTable.id == heroObject.slotEquipmentList[currentKey].heroEquipmentProductTable.id)
                        {
                            weaponIcon.mainTexture = _weaponProductTable.thumbnail;
                            break;
                        }

                    //# slot에 아무것도 없을 시(default image 사용)
                    weaponIcon.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("hero/texture/CommonIcon_HeroParts_" + currentKey.ToString().ToLower());
                    _weaponProductTable = null;
                }
            }

            // Same scan as the weapon slot, for the first armor slot, from grade 3 upward.
            armorFirstGo.SetActive(heroObject.heroProductTable.grade >= 3);
            if(armorFirstGo.activeSelf)
            {
                if(HeroTable.instance.GetEquipmentProductTable(equipmentInfo.heroEquipmentList2[0]) == null) return;
                HeroEquipSlotType firstKey = HeroTable.instance.GetEquipmentProductTable(equipmentInfo.heroEquipmentList2[0]).heroEquipmentResourceTable.slotType;

                for(int i = 0; i < 3; i++)
                {
                    _firstArmorProductTable = HeroTable.instance.GetEquipmentProductTable(equipmentInfo.heroEquipmentList2[i]);
                    if(_firstArmorProductTable != null && heroObject.slotEquipmentList.ContainsKey(firstKey))
                        if(_firstArmorProductTable.id == heroObject.slotEquipmentList[firstKey].heroEquipmentProductTable.id)
                        {
                            armorFirstIcon.mainTexture = _firstArmorProductTable.thumbnail;
                            break;
                        }

                    //# slot에 아무것도 없을 시(default image 사용)
                    armorFirstIcon.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("hero/texture/CommonIcon_HeroParts_" + firstKey.ToString().ToLower());
                    _firstArmorProductTable = null;
                }
            }

            // Same scan for the second armor slot, from grade 5 upward.
            armorSecondGo.SetActive(heroObject.heroProductTable.grade >= 5);
            if(armorSecondGo.activeSelf)
            {
                if(HeroTable.instance.GetEquipmentProductTable(equipmentInfo.heroEquipmentList3[0]) == null) return;
                HeroEquipSlotType secondKey = HeroTable.instance.GetEquipmentProductTable(equipmentInfo.heroEquipmentList3[0]).heroEquipmentResourceTable.slotType;
                for(int i = 0; i < 3; i++)
                {
                    _secondArmorProductTable = HeroTable.instance.GetEquipmentProductTable(equipmentInfo.heroEquipmentList3[i]);
                    if(_secondArmorProductTable != null && heroObject.slotEquipmentList.ContainsKey(secondKey))
                        if(_secondArmorProductTable.id == heroObject.slotEquipmentList[secondKey].heroEquipmentProductTable.id)
                        {
                            armorSecondIcon.mainTexture = _secondArmorProductTable.thumbnail;
                            break;
                        }

                    //# slot에 아무것도 없을 시(default image 사용)
                    armorSecondIcon.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("hero/texture/CommonIcon_HeroParts_" + secondKey.ToString().ToLower());
                    _secondArmorProductTable = null;
                }
            }

            // Same scan for the third armor slot, from grade 6 upward.
            armorThirdGo.SetActive(heroObject.heroProductTable.grade >= 6);
            if(armorThirdGo.activeSelf)
            {
                if(HeroTable.instance.GetEquipmentProductTable(equipmentInfo.heroEquipmentList4[0]) == null) return;
                HeroEquipSlotType thirdKey = HeroTable.instance.GetEquipmentProductTable(equipmentInfo.heroEquipmentList4[0]).heroEquipmentResourceTable.slotType;
                for(int i = 0; i < 3; i++)
                {
                    _thirdArmorProductTable = HeroTable.instance.GetEquipmentProductTable(equipmentInfo.heroEquipmentList4[i]);
                    if(_thirdArmorProductTable != null && heroObject.slotEquipmentList.ContainsKey(thirdKey))
                        if(_thirdArmorProductTable.id == heroObject.slotEquipmentList[thirdKey].heroEquipmentProductTable.id)
                        {
                            armorThirdIcon.mainTexture = _thirdArmorProductTable.thumbnail;
                            break;
                        }

                    //# slot에 아무것도 없을 시(default image 사용)
                    armorThirdIcon.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("hero/texture/CommonIcon_HeroParts_" + thirdKey.ToString().ToLower());
                    _thirdArmorProductTable = null;
                }
            }
        }

        void OnClick()
        {
        }

        /// <summary>
        /// All tooltips in this window go through here with a top-left pivot.
        /// </summary>
        void ShowTooltip(string tooltipText)
        {
            Tooltip.ShowTooltip(tooltipText, Tooltip.TooltipPivot.TOP_LEFT);
        }
        /// <summary>
        /// Tooltip text is the passive skill's name, its level in parentheses after an asterisk,
        /// and its description on a second line; nothing is shown when the hero has no passive
        /// table.
        /// </summary>
        [Beebyte.Obfuscator.SkipRename]
        void ShowPassiveSkill()
        {
            if(cachedInfoHeroObject.currentHeroPassiveSkillTable != null)
                ShowTooltip(string.Format("{0} (*{1})\n{2}", cachedInfoHeroObject.currentHeroPassiveSkillTable.name, cachedInfoHeroObject.currentHeroPassiveSkillTable.level, cachedInfoHeroObject.currentHeroPassiveSkillTable.desc));
        }
        /// <summary>
        /// Builds the active skill's tooltip by filling its desc format string with values that
        /// depend on skillType, then prefixes name and level.
        /// </summary>
        [Beebyte.Obfuscator.SkipRename]
        void ShowActiveSkill()
        {
            if(cachedInfoHeroObject.currentHeroActiveSkillTable != null)
            {
                string _info = null;
                SkillCommonTable _skillInfo = cachedInfoHeroObject.currentHeroActiveSkillTable;

                // Five of the types fill placeholder {0} with the localized damage description.
                // The others cast to their specific table for lifetime, damage rate or healing
                // values, and return without a tooltip if the cast fails. An unlisted type leaves
                // _info null, which string.Format renders as an empty second line.
                switch(_skillInfo.skillType)
                {
                    case SkillType.DAMAGEONEFFECT:
                        _info = string.Format(_skillInfo.desc, LocalizationTable.instance.GetString(_skillInfo.skillDamageDesc));
                        break;
                    case SkillType.RADIALRANDOMSAMPLEDAMAGE:
                        _info = string.Format(_skillInfo.desc, LocalizationTable.instance.GetString(_skillInfo.skillDamageDesc));
                        break;
                    case SkillType.RANDOM_AXE:
                        _info = string.Format(_skillInfo.desc, LocalizationTable.instance.GetString(_skillInfo.skillDamageDesc));
                        break;
                    case SkillType.DOTDAMAGEONEFFECT:
                        SkillDotDamageOnEffectTable prod1 = (_skillInfo as SkillDotDamageOnEffectTable);
                        if (prod1 == null)
                            return;

                        _info = string.Format(prod1.desc, prod1.lifeTime, LocalizationTable.instance.GetString(prod1.skillDamageDesc));
                        break;
                    case SkillType.HERODAMAGEONEFFECT:
                        _info = string.Format(_skillInfo.desc, LocalizationTable.instance.GetString(_skillInfo.skillDamageDesc));
                        break;
                    case SkillType.RADIALDAMAGEUP:
                        SkillRadialDamageUpTable prod2 = (_skillInfo as SkillRadialDamageUpTable);
                        if (prod2 == null)
                            return;

                        // The rate is scaled to a percentage, so a damageIncreaseRate of 0.25 is
                        // shown as 25.
                        _info = string.Format(prod2.desc, prod2.lifeTime, prod2.damageIncreaseRate * 100f);
                        break;
                    case SkillType.RADIALFREEZE:
                        SkillRadialFreezeTable prod3 = (_skillInfo as SkillRadialFreezeTable);
                        if (prod3 == null)
                            return;
                        
                        _info = string.Format(prod3.desc, prod3.lifeTime);
                        break;
                    case SkillType.RADIALHEAL:
                        SkillRadialHealTable prod4 = (_skillInfo as SkillRadialHealTable);
                        if (prod4 == null)
                            return;

                        _info = string.Format(_skillInfo.desc, prod4.healingPerPulse);
                        break;

                    default:
                    break;
                }
                ShowTooltip(string.Format("{0} (Lv{1})\n{2}", _skillInfo.name, _skillInfo.level, _info));
            }
        }
        /// <summary>
        /// Shows weapon name, grade and localized damage, and on a second line the name of the
        /// active skill tied to the weapon's grade. The skill is found by going from the weapon id
        /// to its hero type, then to that type's activeSkillList indexed by the weapon grade, then
        /// to the skill table entry. A grade-2 weapon reads activeSkillList[2]. Nothing is shown if
        /// no weapon matched.
        /// </summary>
        [Beebyte.Obfuscator.SkipRename]
        void ShowWeaponInfo()
        {
            if(_weaponProductTable != null)
            {
                string _info = string.Format("{0} (*{1})\n{2}", _weaponProductTable.name, _weaponProductTable.grade,( string.Format(LocalizationTable.instance.GetString(LocalizationType.ItemInfoWindow_Damage), _weaponProductTable.attackDamage)));
                string _info1 = string.Format(LocalizationTable.instance.GetString(LocalizationType.Tooltip_ActiveSkillDesc), SkillTable.instance.skillTableList[HeroTable.instance.GetHeroTypeInfoTable(HeroTable.instance.GetHeroType(_weaponProductTable.id)).activeSkillList[_weaponProductTable.grade]].name);
                ShowTooltip(string.Format("{0}\n{1}", _info, _info1));
            }
            else
                return;
        }
        /// <summary>
        /// The armor tooltips show name, star grade and the localized hp line, and only when the
        /// matching armor table was found in SetHeroEquipments.
        /// </summary>
        [Beebyte.Obfuscator.SkipRename]
        void ShowFirstArmorInfo()
        {
            if(_firstArmorProductTable != null)
            {
                string _info = string.Format("{0} (★{1})\n{2}", _firstArmorProductTable.name, _firstArmorProductTable.grade, string.Format(LocalizationTable.instance.GetString(LocalizationType.ItemInfoWindow_Hp), _firstArmorProductTable.hp));
                ShowTooltip(_info);
            }
            else
                return;
        }
        [Beebyte.Obfuscator.SkipRename]
        void ShowSecondArmorInfo()
        {
            if(_secondArmorProductTable != null)
            {
                string _info = string.Format("{0} (★{1})\n{2}", _secondArmorProductTable.name, _secondArmorProductTable.grade, string.Format(LocalizationTable.instance.GetString(LocalizationType.ItemInfoWindow_Hp), _secondArmorProductTable.hp));
                ShowTooltip(_info);
            }
            else
                return;
        }
        [Beebyte.Obfuscator.SkipRename]
        void ShowThirdArmorInfo()
        {
            if(_thirdArmorProductTable != null)
            {
                string _info = string.Format("{0} (★{1})\n{2}", _thirdArmorProductTable.name, _thirdArmorProductTable.grade, string.Format(LocalizationTable.instance.GetString(LocalizationType.ItemInfoWindow_Hp), _thirdArmorProductTable.hp));
                ShowTooltip(_info);
            }
            else
                return;
        }

        /// <summary>
        /// Calls ShowTooltip with null before and after removing the model, then pops this window
        /// from the window manager's stack.
        /// </summary>
        [Beebyte.Obfuscator.SkipRename]
        public void OnClickCloseButton()
        {
            ShowTooltip(null);
            DeleteTempHero();
            ShowTooltip(null);
            WindowManager.instance.PopWindow();
        }

		/// <summary>
		/// Relies on tempHero having been created in Init. It lets the hero object tear down its
		/// own objects first, then destroys the hero's root object.
		/// </summary>
		public void DeleteTempHero()
		{
			tempHero.DestroyHeroGo ();
			GameObject.DestroyObject(tempHero.heroObjectGo);
		}
    }
}
