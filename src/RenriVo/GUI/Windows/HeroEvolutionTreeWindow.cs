/*
 * Shows a hero's evolution line, along with the stats, skills and top equipment of the selected
 * entry. Init takes a HeroObject and fills heroListGrid with one button per entry: the hero's own
 * product table first, then the tables returned by GetEvolveHeroProductTableList. Each button gets
 * the max-level product table for its type and grade, and Init ends by calling SetHeroInfo for the
 * starting hero. SetHeroInfo redraws every panel from _selectedHeroProductTable, and the Show*
 * click handlers read the skill and equipment tables that the last SetHeroInfo call cached.
 */
using UnityEngine;
using Player.Hero;
using Player.Skill;
using System;
using LocalizationSystem;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Components;
using RenriVo.Controller;
using System.Collections.Generic;
using RenriVo.GUI.Popup;
using RenriVo.GUI.Components.ListComponentUtility;
using RenriVo.Base;
using RenriVo.GUI.Components.ListComponent;
using Beebyte.Obfuscator;

namespace RenriVo.GUI.Windows
{
    public class HeroEvolutionTreeWindow : BaseWindow
    {
        /// <summary>
        /// Cloned once per evolution entry. The clone must carry a HeroListComponent, because Init
        /// and HeroAllSelectedEffect read it without a null check.
        /// </summary>
        public GameObject heroListComponentPrefab;
        public UIGrid heroListGrid;

        public HeroGradeComponent heroGradeComponent;

        public GameObject firstActiveSkill;

        public GameObject passiveSkill;

        public GameObject defenseSkill;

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
        public UITexture defenseSkillIcon;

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

        /// <summary>
        /// Hero passed to Init. Its own product table becomes the first list entry and the first
        /// table displayed.
        /// </summary>
        HeroObject _cachedSelectedHero;
        HeroProductTable _selectedHeroProductTable;
        /// <summary>
        /// Write-only and redraws nothing by itself: a new value only shows up after the next
        /// SetHeroInfo call.
        /// </summary>
        public HeroProductTable selectedheroProductTable { set { _selectedHeroProductTable = value; } }

        /// <summary>
        /// Cached by SetMiniInfoSkills for the tooltip handlers. Null hides the matching icon and
        /// makes the matching Show* handler do nothing.
        /// </summary>
        SkillCommonTable heroPassiveSkillTable;
        /// <summary>
        /// Only assigned when the active list is non-empty, so a hero with no active skills keeps
        /// the table from the previous SetMiniInfoSkills call.
        /// </summary>
        SkillCommonTable heroActiveSkillTable = null;
        SkillCommonTable heroDefenseSkillTable;

        /// <summary>
        /// Set by SetEquipments for the tooltip handlers. Null when the slot's equipment list has
        /// fewer than three entries.
        /// </summary>
        HeroEquipmentProductTable _weaponProductTable;
        HeroEquipmentProductTable _firstArmorProductTable;
        HeroEquipmentProductTable _secondArmorProductTable;
        HeroEquipmentProductTable _thirdArmorProductTable;

        public override void Init (object windowInitArg)
        {
            base.Init (windowInitArg);

            // Any other argument returns here, so the grid keeps its previous children and no info
            // is redrawn.
            if (!(windowInitArg is HeroObject))
                return;

            // Clears the old entries first so that reopening the window does not stack new buttons
            // on top of them.
            RenriVoUtility.DeleteChildObject (heroListGrid.gameObject, false);

            _cachedSelectedHero = windowInitArg as HeroObject;
            _selectedHeroProductTable = _cachedSelectedHero.heroProductTable;

            string heroType = _selectedHeroProductTable.heroType;
            List<HeroProductTable> evolveHeroProductTableList = HeroTable.instance.GetEvolveHeroProductTableList (heroType);
            // Puts the current hero at index 0. For example, if the evolve lookup returns [B, C]
            // for hero A, the grid gets A, B, C in that order.
            evolveHeroProductTableList.Insert (0, _cachedSelectedHero.heroProductTable);

            for (int i = 0; i < evolveHeroProductTableList.Count; i++) {
                GameObject obj = UnityEngine.Object.Instantiate (heroListComponentPrefab) as GameObject;

                EvolveHeroListButtonMsgHandler btnMsg = obj.AddComponent<EvolveHeroListButtonMsgHandler> ();
                HeroListComponent heroListComponent = obj.GetComponent<HeroListComponent> ();

                // Only the first entry, the current hero, starts highlighted.
                if (i == 0) {
                    heroListComponent.selectedEffectGo.SetActive (true);
                } else {
                    heroListComponent.selectedEffectGo.SetActive (false);
                }

                // Each button gets the max-level table for that entry's type and grade, not the
                // list entry itself, which fits the "MAX" experience display in
                // SetMiniInfoNameLevel.
                HeroProductTable product = HeroTable.instance.GetHeroMaxLevelProductTable (evolveHeroProductTableList [i].heroType, evolveHeroProductTableList [i].grade);

                // The flag is true only for the final entry. With three entries the buttons get
                // false, false, true.
                if (i == evolveHeroProductTableList.Count - 1) {
                    btnMsg.Init (this, product, true);
                } else {
                    btnMsg.Init (this, product, false);                
                }

                // Setting transform.parent keeps the world scale, which would change the local
                // scale under a scaled grid. So the prefab's local scale is saved here and put
                // back after reparenting.
                Vector3 temp = obj.transform.localScale;

                obj.transform.parent = heroListGrid.transform;
                obj.transform.localScale = temp;
                obj.transform.localPosition = Vector3.zero;
                // Names each entry by its grade padded to two digits (grade 3 gives "03"), so name
                // order matches grade order, e.g. "09" before "10".
                obj.gameObject.name = evolveHeroProductTableList [i].grade.ToString ("D2");
            }

            // Makes the grid lay out the new children on its next update.
            heroListGrid.repositionNow = true;

            // Scrolls the list back to its start. The grid's parent must hold a UIDraggablePanel
            // or this line throws.
            heroListGrid.transform.parent.GetComponent<UIDraggablePanel> ().SetDragAmount (0f, 0f, false);

            // The first display uses the hero's own product table, while its list button holds the
            // max-level table for the same type and grade.
            SetHeroInfo ();
        }

        /// <summary>
        /// The order matters: SetMiniInfoProperty rewrites the damage and hp text, and
        /// SetEquipments then appends equipment bonuses to it. Calling SetEquipments again without
        /// the property step would append the bonuses twice.
        /// </summary>
        public void SetHeroInfo ()
        {
            SetMiniInfoNameLevel ();
            SetMiniInfoProperty ();
            SetMiniInfoSkills ();
            SetEquipments ();
        }

        void SetMiniInfoNameLevel ()
        {
            heroName.text = _selectedHeroProductTable.name;

            int selectedLevel = _selectedHeroProductTable.level;
            // For example, level 30 gives "Lv.30".
            heroLevel.text = string.Format ("Lv.{0}", selectedLevel);

            // The bar is full and the text reads "MAX" at every level.
            expSlider.sliderValue = 1f;
            heroExp.text = "MAX";
                                
            // The false argument is passed through to HeroGradeComponent.Init unchanged.
            heroGradeComponent.Init (_selectedHeroProductTable, false);
        }

        void SetMiniInfoProperty ()
        {
            // attackRange above 1 counts as ranged, and exactly 1 counts as melee. Any nonzero
            // splashDamageRange counts as splash.
            string strAttackType = (_selectedHeroProductTable.attackRange > 1f) ? LocalizationTable.instance.GetString (LocalizationType.TroopInfo_AttackType_Range) : LocalizationTable.instance.GetString (LocalizationType.TroopInfo_AttackType_Melee);
            string strDamageType = (_selectedHeroProductTable.splashDamageRange != 0f) ? LocalizationTable.instance.GetString (LocalizationType.InfoWindow_TypeSplash) : LocalizationTable.instance.GetString (LocalizationType.InfoWindow_TypeSingle);
            attackType.text = string.Format (LocalizationTable.instance.GetString (LocalizationType.HeroManageWindow_HeroAttackType), strAttackType, strDamageType);
            // These assignments replace the text outright, which gives SetEquipments a clean base
            // to append its bonuses to.
            hp.text = string.Format (LocalizationTable.instance.GetString (LocalizationType.HeroManageWindow_HeroHp), _selectedHeroProductTable.hp);
            damage.text = string.Format (LocalizationTable.instance.GetString (LocalizationType.HeroManageWindow_HeroDamage), _selectedHeroProductTable.attackDamage);
            speed.text = string.Format (LocalizationTable.instance.GetString (LocalizationType.HeroManageWindow_HeroSpeed), _selectedHeroProductTable.movementSpeed);
        }

        void SetMiniInfoSkills ()
        {
            // Collects every active skill found, although only the last one is displayed.
            List<SkillCommonTable> activeSkillList = new List<SkillCommonTable> ();

            HeroTypeInfoTable heroTypeTable = HeroTable.instance.GetHeroTypeInfoTable (_selectedHeroProductTable.heroType);

            // Reset so that a hero with no matching passive or defense skill hides that icon.
            heroPassiveSkillTable = null;
            heroDefenseSkillTable = null;
            // A missing type table leaves the passive and defense slots hidden.
            if (heroTypeTable != null) {
                // The first passive name found in SkillTable wins. Names missing from the table
                // are skipped, and later matches are ignored.
                foreach (string skillName in heroTypeTable.passiveSkillList) {
                    if (SkillTable.instance.skillTableList.ContainsKey (skillName)) {
                        SkillCommonTable skillInfoTable = SkillTable.instance.skillTableList [skillName];
                        heroPassiveSkillTable = skillInfoTable;
                        break;
                    }
                }

                foreach (string skillName in heroTypeTable.activeSkillList) {
                    if (SkillTable.instance.skillTableList.ContainsKey (skillName)) {
                        SkillCommonTable skillInfoTable = SkillTable.instance.skillTableList [skillName];
                        activeSkillList.Add (skillInfoTable);
                    }
                }

                // The defense skill needs a non-empty name that also exists in SkillTable.
                if (!string.IsNullOrEmpty (heroTypeTable.defenseSkill) && SkillTable.instance.skillTableList.ContainsKey (heroTypeTable.defenseSkill)) {
                    heroDefenseSkillTable = SkillTable.instance.skillTableList [heroTypeTable.defenseSkill];
                }
            }

            // set thumbnails
            if (heroPassiveSkillTable != null) {
                // The icon's parent is toggled so that its frame hides along with the texture.
                passiveSkillIcon.transform.parent.gameObject.SetActive (true);
                passiveSkillIcon.mainTexture = heroPassiveSkillTable.iconTexture;
            } else {
                passiveSkillIcon.transform.parent.gameObject.SetActive (false);
            }

            if (activeSkillList.Count > 0) {
                // Takes the last active skill found. For example, matches [S1, S2, S3] display S3.
                heroActiveSkillTable = activeSkillList [activeSkillList.Count - 1];

                if (heroActiveSkillTable != null) {
                    activeSkillIcon.transform.parent.gameObject.SetActive (true);
                    activeSkillIcon.mainTexture = heroActiveSkillTable.iconTexture;
                }
            } else {
                activeSkillIcon.transform.parent.gameObject.SetActive (false);
            }

            if (heroDefenseSkillTable != null) {
                defenseSkillIcon.transform.parent.gameObject.SetActive (true);
                defenseSkillIcon.mainTexture = heroDefenseSkillTable.iconTexture;
            } else {
                defenseSkillIcon.transform.parent.gameObject.SetActive (false);
            }
        }

        void SetEquipments ()
        {
            // Unlike SetMiniInfoSkills, this method does not null-check heroTypeTable, so an
            // unknown heroType throws on the first list access.
            HeroTypeInfoTable heroTypeTable = HeroTable.instance.GetHeroTypeInfoTable (_selectedHeroProductTable.heroType);

            // 무기는 최대 값
            if (heroTypeTable.heroEquipmentList1.Count > 2) {
                // A list is read at index 2 only when it has at least three entries; a shorter
                // one leaves its slot hidden.
                HeroEquipmentProductTable productTable = HeroTable.instance.GetEquipmentProductTable (heroTypeTable.heroEquipmentList1 [2]);
                // The returned table is not null-checked before its attackDamage is read below.
                SetEquippedThumbnail (productTable, weaponIcon, weaponBack);

                _weaponProductTable = productTable;

                weaponGo.SetActive (true);
                weaponText.gameObject.SetActive (true);

                // Re-enables click messages so that the weapon slot can trigger ShowWeaponInfo.
                weaponGo.GetComponent<UIButtonMessage> ().enabled = true;
                // Appends the bonus in NGUI color markup, where [FF0000] starts red text and [-]
                // ends it. For example, a weapon with 30 damage adds " +30" in red.
                damage.text += string.Format (" [FF0000]+{0}[-]", productTable.attackDamage);
            } else {
                weaponGo.SetActive (false);
                weaponText.gameObject.SetActive (false);

                _weaponProductTable = null;
            }

            // The placeholder sprite shows exactly when the slot is hidden.
            weaponDefault.gameObject.SetActive (!weaponGo.activeSelf);

            // Sums hp across the three armor slots. For example, bonuses of 50, 0 and 30 append
            // "+80" to the hp text.
            int hpBonus = 0;

            if (heroTypeTable.heroEquipmentList2.Count > 2) {
                HeroEquipmentProductTable productTable = HeroTable.instance.GetEquipmentProductTable (heroTypeTable.heroEquipmentList2 [2]);
                SetEquippedThumbnail (productTable, armorFirstIcon, armorFirstBack);
                armorFirstGo.SetActive (true);
                // armorText follows the first armor slot only; the second and third slots do not
                // touch it.
                armorText.gameObject.SetActive (true);

                _firstArmorProductTable = productTable;

                armorFirstGo.GetComponent<UIButtonMessage> ().enabled = true;
                hpBonus += productTable.hp;
            } else {
                armorFirstGo.SetActive (false);
                armorText.gameObject.SetActive (false);

                _firstArmorProductTable = null;
            }

            armorFirstDefault.gameObject.SetActive (!armorFirstGo.activeSelf);

            if (heroTypeTable.heroEquipmentList3.Count > 2) {
                HeroEquipmentProductTable productTable = HeroTable.instance.GetEquipmentProductTable (heroTypeTable.heroEquipmentList3 [2]);
                SetEquippedThumbnail (productTable, armorSecondIcon, armorSecondBack);
                armorSecondGo.SetActive (true);

                _secondArmorProductTable = productTable;

                armorSecondGo.GetComponent<UIButtonMessage> ().enabled = true;
                hpBonus += productTable.hp;
            } else {
                armorSecondGo.SetActive (false);

                _secondArmorProductTable = null;
            }

            armorSecondDefault.gameObject.SetActive (!armorSecondGo.activeSelf);

            if (heroTypeTable.heroEquipmentList4.Count > 2) {
                HeroEquipmentProductTable productTable = HeroTable.instance.GetEquipmentProductTable (heroTypeTable.heroEquipmentList4 [2]);
                SetEquippedThumbnail (productTable, armorThirdIcon, armorThirdBack);
                armorThirdGo.SetActive (true);

                _thirdArmorProductTable = productTable;

                armorThirdGo.GetComponent<UIButtonMessage> ().enabled = true;
                hpBonus += productTable.hp;
            } else {
                armorThirdGo.SetActive (false);

                _thirdArmorProductTable = null;
            }

            armorThirdDefault.gameObject.SetActive (!armorThirdGo.activeSelf);

            // Nothing is appended when no armor adds hp.
            if (hpBonus > 0) {
                hp.text += string.Format (" [FF0000]+{0}[-]", hpBonus.ToString ());
            }

            // Makes the panel rebuild its widgets so the appended text and toggled slots are
            // drawn.
            GetComponent<UIPanel> ().Refresh ();
        }

        /// <summary>
        /// A null table leaves the icon and background unchanged. Otherwise the background is set
        /// to the same sprite name for every slot.
        /// </summary>
        void SetEquippedThumbnail (HeroEquipmentProductTable equipmentProductTable, UITexture equipmentIcon, UISprite background)
        {
            if (equipmentProductTable != null) {
                equipmentIcon.mainTexture = equipmentProductTable.thumbnail;
                background.spriteName = "TicketBaseBig_Best";
            }
        }

        /// <summary>
        /// Turns off the highlight on every grid child. Each child must hold a HeroListComponent.
        /// </summary>
        public void HideAllSelectedEffect ()
        {
            for (int i = 0; i < heroListGrid.transform.childCount; ++i) {
                GameObject evolveHeroObj = heroListGrid.transform.GetChild (i).gameObject;

                HeroListComponent heroListComponent = evolveHeroObj.GetComponent<HeroListComponent> ();

                heroListComponent.selectedEffectGo.SetActive (false);
            }
        }

        #region Callback Funcs

        [SkipRename]
        void OnClickCloseButton ()
        {
            // Passing null pops the window without handing anything back.
            WindowManager.instance.PopWindow (null);
        }

        void ShowTooltip (string tooltipText)
        {
            // Every tooltip in this window is anchored at its top-left pivot.
            Tooltip.ShowTooltip (tooltipText, Tooltip.TooltipPivot.TOP_LEFT);
        }

        // passiveSkill, activeSkill, defenseSkill button's click msg
        [SkipRename]
        void ShowPassiveSkill ()
        {
            // Format: name, then level in parentheses, then the description on a new line.
            if (heroPassiveSkillTable != null) {
                ShowTooltip (string.Format ("{0} (Lv{1})\n{2}",
                    heroPassiveSkillTable.name,
                    heroPassiveSkillTable.level,
                    heroPassiveSkillTable.desc));
            }
        }

        [SkipRename]
        void ShowFirstActiveSkill ()
        {
            if (heroActiveSkillTable != null) {
                int nextLevel = 0;
                int nextSkillChangedLevel = 0;

                string levelUpText = null;

                // Below level 4, the tooltip shows the next level and the hero level that unlocks
                // it, read from changeActiveSkillByHeroLevelList at the current level. For
                // example, level 2 reads index 2 and shows next level 3. The list therefore needs
                // at least four entries to cover levels 0 to 3.
                if (heroActiveSkillTable.level < 4) {
                    nextLevel = heroActiveSkillTable.level + 1;
                    nextSkillChangedLevel = ConfigDataTable.instance.changeActiveSkillByHeroLevelList [heroActiveSkillTable.level];

                    levelUpText = string.Format (LocalizationTable.instance.GetString (LocalizationType.Skill_NextLevel), nextLevel, nextSkillChangedLevel);
                } else {
                    // Level 4 and above shows the last-level text instead.
                    levelUpText = string.Format (LocalizationTable.instance.GetString (LocalizationType.Skill_LastLevel), heroActiveSkillTable.level);
                }
                ShowTooltip (string.Format ("{0} (Lv{1})\n{2}\n{3}",
                    heroActiveSkillTable.name,
                    heroActiveSkillTable.level,
                    heroActiveSkillTable.desc,
                    levelUpText));
            }
        }

        [SkipRename]
        void ShowDefenseSkill ()
        {
            if (heroDefenseSkillTable != null) {
                SkillCommonTable skillInfoTable = heroDefenseSkillTable;

                ShowTooltip (string.Format ("{0} (Lv{1})\n{2}",
                    skillInfoTable.name,
                    skillInfoTable.level,
                    skillInfoTable.desc));
            }
        }

        [SkipRename]
        void ShowWeaponInfo ()
        {
            if (_weaponProductTable != null) {
                // The name is cut at the first backslash, so "Sword\extra" shows as "Sword". The
                // grade label key is "Equip_Lv" plus the grade, e.g. grade 3 gives "Equip_Lv3".
                string temp = string.Format ("{0} ({1})\n{2}",
                                  _weaponProductTable.name.Split ('\\') [0],
                                  LocalizationTable.instance.GetString ("Equip_Lv" + _weaponProductTable.grade.ToString ()),
                                  string.Format (LocalizationTable.instance.GetString (LocalizationType.ItemInfoWindow_Damage), _weaponProductTable.attackDamage));

                ShowTooltip (string.Format ("{0}", temp));
            } else {
                return;
            }
        }

        [SkipRename]
        void ShowFirstArmorInfo ()
        {
            if (_firstArmorProductTable != null) {
                // Same layout as the weapon tooltip, but the last line shows hp instead of damage.
                ShowTooltip (string.Format ("{0} ({1})\n{2}",
                    _firstArmorProductTable.name.Split ('\\') [0],
                    LocalizationTable.instance.GetString ("Equip_Lv" + _firstArmorProductTable.grade.ToString ()),
                    string.Format (LocalizationTable.instance.GetString (LocalizationType.ItemInfoWindow_Hp), _firstArmorProductTable.hp)));
            } else {
                return;
            }
        }

        [SkipRename]
        void ShowSecondArmorInfo ()
        {
            if (_secondArmorProductTable != null) {
                ShowTooltip (string.Format ("{0} ({1})\n{2}",
                    _secondArmorProductTable.name.Split ('\\') [0],
                    LocalizationTable.instance.GetString ("Equip_Lv" + _secondArmorProductTable.grade.ToString ()),
                    string.Format (LocalizationTable.instance.GetString (LocalizationType.ItemInfoWindow_Hp), _secondArmorProductTable.hp)));
            } else {
                return;
            }
        }

        [SkipRename]
        void ShowThirdArmorInfo ()
        {
            if (_thirdArmorProductTable != null) {
                ShowTooltip (string.Format ("{0} ({1})\n{2}",
                    _thirdArmorProductTable.name.Split ('\\') [0],
                    LocalizationTable.instance.GetString ("Equip_Lv" + _thirdArmorProductTable.grade.ToString ()),
                    string.Format (LocalizationTable.instance.GetString (LocalizationType.ItemInfoWindow_Hp), _thirdArmorProductTable.hp)));
            } else {
                return;
            }
        }
        #endregion
    }
}
