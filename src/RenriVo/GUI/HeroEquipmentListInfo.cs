/*
 * Fills a five-slot equipment strip for one hero and shows a tooltip for a slot's item when one of
 * the Show methods runs. SetEquipments first clears the five cached item fields, then handles each
 * slot in turn. It gates slots by the hero's grade and hides every slot for joker heroes. For each
 * open slot it looks up the slot type from the hero type's equipment lists, then shows either the
 * equipped item's thumbnail, background and upgrade level or a generic empty-slot icon. The Show
 * methods only read the item fields that SetEquipments last cached, so they show nothing until it
 * has run.
 */
using UnityEngine;

using Player.Hero;
using RenriVo.Controller;
using RenriVo.Manager;
using RenriVo.GUI.BaseSystem;

namespace RenriVo.GUI
{
	public class HeroEquipmentListInfo : MonoBehaviour 
	{
        public HeroObject _heroObject;
        /// <summary>
        /// Index 0 to 4 means the same slot in this array and the four below: 0 is the weapon
        /// section, 1 to 3 the armor sections and 4 the BACK2 slot. Each array needs five elements
        /// for SetEquipments to reach its last section.
        /// </summary>
        public GameObject[] equippedList;
        public UITexture[] equipmentTextureList;
        public UISprite[] equipmentSpriteBgList;
        public HeroEquipmentLevelInfo[] equipmentLevelList;
        public UISprite[] equipmentDefaultSpriteList;

        /// <summary>
        /// Items cached per slot by the last SetEquipments call. A field that stays null makes its
        /// matching Show method do nothing.
        /// </summary>
        private HeroEquipmentObject _weaponObject = null;
        private HeroEquipmentObject _firstArmorObject = null;
        private HeroEquipmentObject _secondArmorObject = null;
        private HeroEquipmentObject _thirdArmorObject = null;
        private HeroEquipmentObject _fourthWingObject = null;
        /// <summary>
        /// Sections run in order 0 to 4, and each one writes only its own index in the parallel
        /// arrays. A section can return early, and then the later sections are not updated in this
        /// call.
        /// </summary>
        public void SetEquipments(HeroObject heroObject)
        {
            // Cleared first so a slot that is closed or empty for this hero does not keep the
            // previous hero's item for the tooltip methods.
            _weaponObject = null;
            _firstArmorObject = null;
            _secondArmorObject = null;
            _thirdArmorObject = null;
            _fourthWingObject = null;

            _heroObject = heroObject;

            // isJoker comes from the product table's own type info, while the local below is
            // looked up in HeroTable by heroType and supplies the per-section equipment lists.
            bool isJoker = _heroObject.heroProductTable.heroTypeInfoTable.isJoker;
            HeroTypeInfoTable heroTypeInfoTable = HeroTable.instance.heroTypeInfoTables[_heroObject.heroProductTable.heroType];

            //1section
            equippedList[0].SetActive(_heroObject.heroProductTable.grade >= 2 && !isJoker);
            // The default sprite marks a slot that is closed by grade. For a joker hero both
            // objects are hidden.
            equipmentDefaultSpriteList[0].gameObject.SetActive(!equippedList[0].activeSelf && !isJoker);
            int upgradeLevel = 0;
            
            if (equippedList[0].activeSelf)
            {
                // The table lookup is repeated for each check. A missing first list entry, product
                // table or resource table ends the whole method here, so sections 1 to 4 keep
                // whatever they showed before.
                if (heroTypeInfoTable.heroEquipmentList1[0] == null || HeroTable.instance.GetEquipmentProductTable(heroTypeInfoTable.heroEquipmentList1[0]) == null || HeroTable.instance.GetEquipmentProductTable(heroTypeInfoTable.heroEquipmentList1[0]).heroEquipmentResourceTable == null)
                {
                    return;
                }

                // The slot type is taken from the first entry of this section's list. It is used
                // both as the key into the hero's equipped items and to build the empty-slot icon
                // path.
                HeroEquipSlotType slotType = HeroTable.instance.GetEquipmentProductTable(heroTypeInfoTable.heroEquipmentList1[0]).heroEquipmentResourceTable.slotType;

                if (_heroObject.slotEquipmentList.ContainsKey(slotType))
                {
                    _weaponObject = _heroObject.slotEquipmentList[slotType];
                    // The key can exist with a null value. The slot then shows the empty-slot icon
                    // below and level 0.
                    if (_weaponObject != null)
                    {
                        equipmentTextureList[0].mainTexture = _weaponObject.heroEquipmentProductTable.thumbnail;
                        equipmentSpriteBgList[0].spriteName = _weaponObject.heroEquipmentProductTable.equipmentBgName;
                        upgradeLevel = _weaponObject.upgradeLevel;
                    }
                }
                // Reached when the key is absent or its value is null. The icon path appends the
                // slot type's enum name in lower case to the fixed prefix.
                if (_weaponObject == null)
                {
                    equipmentTextureList[0].mainTexture = ResourceManager.instance.LoadResource<Texture2D>("hero/texture/CommonIcon_HeroParts_" + slotType.ToString().ToLower());
                    equipmentSpriteBgList[0].spriteName = "CommonButton_BigBase_BigStroke2";
                }

                // upgradeLevel stays 0 unless an equipped item set it above.
                equipmentLevelList[0].Init(upgradeLevel);
            }

            

            //2section
            equippedList[1].SetActive(_heroObject.heroProductTable.grade >= 3  && !isJoker);
            equipmentDefaultSpriteList[1].gameObject.SetActive(!equippedList[1].activeSelf && !isJoker);
            int upgradeLevel2 = 0;
            if (equippedList[1].activeSelf)
            {
                // A failure here leaves sections 2 to 4 as they were.
                if (heroTypeInfoTable.heroEquipmentList2[0] == null || HeroTable.instance.GetEquipmentProductTable(heroTypeInfoTable.heroEquipmentList2[0]) == null || HeroTable.instance.GetEquipmentProductTable(heroTypeInfoTable.heroEquipmentList2[0]).heroEquipmentResourceTable == null)
                {
                    return;
                }

                HeroEquipSlotType slotType = HeroTable.instance.GetEquipmentProductTable(heroTypeInfoTable.heroEquipmentList2[0]).heroEquipmentResourceTable.slotType;

                // Only the item for this slot type goes into _firstArmorObject. ShowFirstArmorInfo
                // reads it later.
                if (_heroObject.slotEquipmentList.ContainsKey(slotType))
                {
                    _firstArmorObject = _heroObject.slotEquipmentList[slotType];
                    if (_firstArmorObject != null)
                    {
                        equipmentTextureList[1].mainTexture = _firstArmorObject.heroEquipmentProductTable.thumbnail;
                        equipmentSpriteBgList[1].spriteName = _firstArmorObject.heroEquipmentProductTable.equipmentBgName;
                        upgradeLevel2 = _firstArmorObject.upgradeLevel;
                    }
                }
                if (_firstArmorObject == null)
                {
                    equipmentTextureList[1].mainTexture = ResourceManager.instance.LoadResource<Texture2D>("hero/texture/CommonIcon_HeroParts_" + slotType.ToString().ToLower());
                    equipmentSpriteBgList[1].spriteName = "CommonButton_BigBase_BigStroke2";
                }

                // Level 0 when the slot is empty.
                equipmentLevelList[1].Init(upgradeLevel2);
            }
            

            //3section
            equippedList[2].SetActive(_heroObject.heroProductTable.grade >= 5 && !isJoker);
            equipmentDefaultSpriteList[2].gameObject.SetActive(!equippedList[2].activeSelf && !isJoker);
            int upgradeLevel3 = 0;
            if (equippedList[2].activeSelf)
            {
                // A failure here leaves sections 3 and 4 unchanged.
                if (heroTypeInfoTable.heroEquipmentList3[0] == null || HeroTable.instance.GetEquipmentProductTable(heroTypeInfoTable.heroEquipmentList3[0]) == null || HeroTable.instance.GetEquipmentProductTable(heroTypeInfoTable.heroEquipmentList3[0]).heroEquipmentResourceTable == null)
                {
                    return;
                }

                HeroEquipSlotType slotType = HeroTable.instance.GetEquipmentProductTable(heroTypeInfoTable.heroEquipmentList3[0]).heroEquipmentResourceTable.slotType;

                if (_heroObject.slotEquipmentList.ContainsKey(slotType))
                {
                    _secondArmorObject = _heroObject.slotEquipmentList[slotType];
                    if (_secondArmorObject != null)
                    {
                        equipmentTextureList[2].mainTexture = _secondArmorObject.heroEquipmentProductTable.thumbnail;
                        equipmentSpriteBgList[2].spriteName = _secondArmorObject.heroEquipmentProductTable.equipmentBgName;
                        upgradeLevel3 = _secondArmorObject.upgradeLevel;
                    }
                }
                if (_secondArmorObject == null)
                {
                    equipmentTextureList[2].mainTexture = ResourceManager.instance.LoadResource<Texture2D>("hero/texture/CommonIcon_HeroParts_" + slotType.ToString().ToLower());
                    equipmentSpriteBgList[2].spriteName = "CommonButton_BigBase_BigStroke2";
                }
                // Level 0 unless _secondArmorObject was found and set it.
                equipmentLevelList[2].Init(upgradeLevel3);
            }
            
            
            //4section
            equippedList[3].SetActive(_heroObject.heroProductTable.grade >= 6 && !isJoker);
            equipmentDefaultSpriteList[3].gameObject.SetActive(!equippedList[3].activeSelf && !isJoker);
            int upgradeLevel4 = 0;
            if (equippedList[3].activeSelf)
            {
                // A failure here leaves section 4 unchanged.
                if (heroTypeInfoTable.heroEquipmentList4[0] == null || HeroTable.instance.GetEquipmentProductTable(heroTypeInfoTable.heroEquipmentList4[0]) == null || HeroTable.instance.GetEquipmentProductTable(heroTypeInfoTable.heroEquipmentList4[0]).heroEquipmentResourceTable == null)
                {
                    return;
                }

                HeroEquipSlotType slotType = HeroTable.instance.GetEquipmentProductTable(heroTypeInfoTable.heroEquipmentList4[0]).heroEquipmentResourceTable.slotType;

                if (_heroObject.slotEquipmentList.ContainsKey(slotType))
                {
                    _thirdArmorObject = _heroObject.slotEquipmentList[slotType];
                    if (_thirdArmorObject != null)
                    {
                        equipmentTextureList[3].mainTexture = _thirdArmorObject.heroEquipmentProductTable.thumbnail;
                        equipmentSpriteBgList[3].spriteName = _thirdArmorObject.heroEquipmentProductTable.equipmentBgName;
                        upgradeLevel4 = _thirdArmorObject.upgradeLevel;
                    }
                }
                if (_thirdArmorObject == null)
                {
                    equipmentTextureList[3].mainTexture = ResourceManager.instance.LoadResource<Texture2D>("hero/texture/CommonIcon_HeroParts_" + slotType.ToString().ToLower());
                    equipmentSpriteBgList[3].spriteName = "CommonButton_BigBase_BigStroke2";
                }
                // Level 0 unless _thirdArmorObject was found and set it.
                equipmentLevelList[3].Init(upgradeLevel4);
            }
            

            //5section
            equippedList[4].SetActive(!isJoker);
            equipmentDefaultSpriteList[4].gameObject.SetActive(!isJoker);
            int upgradeLevel5 = 0;
            bool hasFourthEquip = false;
            // This slot does not read the type tables. It always uses the BACK2 key, so it runs
            // even when the hero type's lists are empty.
            if (_heroObject.slotEquipmentList.ContainsKey(HeroEquipSlotType.BACK2))
            {
                _fourthWingObject = _heroObject.slotEquipmentList[HeroEquipSlotType.BACK2];
                if (_fourthWingObject != null)
                {
                    equipmentTextureList[4].mainTexture = _fourthWingObject.heroEquipmentProductTable.thumbnail;
                    // The background name comes from the item's wingBgName, not from the product
                    // table as in the other sections.
                    equipmentSpriteBgList[4].spriteName = _fourthWingObject.wingBgName;
                    upgradeLevel5 = _fourthWingObject.upgradeLevel;
                    hasFourthEquip = true;
                }
            }

            // hasFourthEquip is needed because the key can be present with a null value. Either
            // case falls back to the fixed back-slot icon.
            if (!hasFourthEquip)
            {
                equipmentTextureList[4].mainTexture = ResourceManager.instance.LoadResource<Texture2D>("hero/texture/CommonIcon_HeroParts_back");
                equipmentSpriteBgList[4].spriteName = "CommonButton_BigBase_BigStroke2";
            }
            // Level 0 when no BACK2 item was found.
            equipmentLevelList[4].Init(upgradeLevel5);
		}


        #region click fucntion

        [Beebyte.Obfuscator.SkipRenameAttribute]
        void ShowWeaponInfo()
        {
            // Does nothing when section 0 was closed or empty, or when SetEquipments returned
            // before caching an item.
            if (_weaponObject != null)
            {
                string bodyMessage = "";
                HeroEquipmentProductTable productTable = _weaponObject.heroEquipmentProductTable;
                if (productTable != null)
                {                    
                    // The tooltip has two lines. The first is the name up to its first backslash,
                    // followed by the grade text in brackets. For example, grade 3 reads the
                    // localization key "Equip_Lv3". The second line is the localized damage format
                    // filled with GetFinalDamage(false).
                    bodyMessage = string.Format("{0} ({1})\n{2}", productTable.name.Split('\\')[0], LocalizationSystem.LocalizationTable.instance.GetString("Equip_Lv" + productTable.grade.ToString()), string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ItemInfoWindow_Damage), _weaponObject.GetFinalDamage(false)));                    
                }
                else
                {
                    // Without a product table no tooltip is shown.
                    return;
                }

                // The outer "{0}" format passes bodyMessage through unchanged.
                Tooltip.ShowTooltip(string.Format("{0}", bodyMessage), Tooltip.TooltipPivot.TOP_LEFT);

            }
        }

        [Beebyte.Obfuscator.SkipRenameAttribute]
        void ShowFirstArmorInfo()
        {
            // Reads the item cached by section 1.
            if (_firstArmorObject != null)
            {
                string bodyMessage = "";
                HeroEquipmentProductTable productTable = _firstArmorObject.heroEquipmentProductTable;
                if (productTable != null)
                {                    
                    // Same layout as the weapon tooltip, but the stat line uses the HP format and
                    // GetFinalHp(false).
                    bodyMessage = string.Format("{0} ({1})\n{2}", productTable.name.Split('\\')[0], LocalizationSystem.LocalizationTable.instance.GetString("Equip_Lv" + productTable.grade.ToString()), string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ItemInfoWindow_Hp), _firstArmorObject.GetFinalHp(false)));                  
                }
                else
                {
                    return;
                }

                Tooltip.ShowTooltip(string.Format("{0}", bodyMessage), Tooltip.TooltipPivot.TOP_LEFT);

            }
        }

        [Beebyte.Obfuscator.SkipRenameAttribute]
        void ShowSecondArmorInfo()
        {
            // Reads the item cached by section 2. It uses the same HP layout as the first armor.
            if (_secondArmorObject != null)
            {
                string bodyMessage = "";
                HeroEquipmentProductTable productTable = _secondArmorObject.heroEquipmentProductTable;
                if (productTable != null)
                {                    
                    bodyMessage = string.Format("{0} ({1})\n{2}", productTable.name.Split('\\')[0], LocalizationSystem.LocalizationTable.instance.GetString("Equip_Lv" + productTable.grade.ToString()), string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ItemInfoWindow_Hp), _secondArmorObject.GetFinalHp(false)));                 
                }
                else
                {
                    return;
                }

                Tooltip.ShowTooltip(string.Format("{0}", bodyMessage), Tooltip.TooltipPivot.TOP_LEFT);
            }
        }

        [Beebyte.Obfuscator.SkipRenameAttribute]
        void ShowThirdArmorInfo()
        {
            // Reads the item cached by section 3. It uses the same HP layout.
            if (_thirdArmorObject != null)
            {
                string bodyMessage = "";
                HeroEquipmentProductTable productTable = _thirdArmorObject.heroEquipmentProductTable;
                if (productTable != null)
                {                  
                    bodyMessage = string.Format("{0} ({1})\n{2}", productTable.name.Split('\\')[0], LocalizationSystem.LocalizationTable.instance.GetString("Equip_Lv" + productTable.grade.ToString()), string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ItemInfoWindow_Hp), _thirdArmorObject.GetFinalHp(false)));                   
                }
                else
                {
                    return;
                }

                Tooltip.ShowTooltip(string.Format("{0}", bodyMessage), Tooltip.TooltipPivot.TOP_LEFT);
            }
        }

        [Beebyte.Obfuscator.SkipRenameAttribute]
        void ShowForuthArmorInfo()
        {
            // Reads the BACK2 item cached by the last section.
            if (_fourthWingObject != null)
            {
                // The grade key uses wingGrade instead of the product table grade. The second line
                // is the item's ready-made currentWingStatText, not a localized format.
                string bodyMessage = string.Format("{0} ({1})\n{2}", _fourthWingObject.heroEquipmentProductTable.name.Split('\\')[0], LocalizationSystem.LocalizationTable.instance.GetString("Equip_Lv" + _fourthWingObject.wingGrade.ToString()), _fourthWingObject.currentWingStatText);
                Tooltip.ShowTooltip(string.Format("{0}", bodyMessage), Tooltip.TooltipPivot.TOP_LEFT);
            }
        }
        #endregion
	}
}
