/*
 * Drives a hero collection screen with two parts: a scrollable list of collectible heroes grouped
 * into grade sections, and a detail panel that shows the selected hero's model, card, gear, skills
 * and stats, all taken from its max-level product table. Init reads the player's hero data and
 * flattens it into _heroCollectionObjectList. That list holds rows of three cells, and each grade
 * starts with a row of nulls. A coroutine then builds the list cells and shows the empty detail
 * state. Clicking a cell runs OnClickCollectionListButton, which moves the selection ring and
 * calls SetHeroInformation. SetHeroInformation fills the panel in a fixed order, so
 * _equipTableList is ready before SetHeroStatus and the gear tooltips index into it. The grid
 * reuses a limited set of cells and refills them through OnItemChangeHandler. Close destroys the
 * model and empties the cached lists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RenriVo.AssistantSystem.J;
using RenriVo.Base;
using RenriVo.Base.Event;
using RenriVo.Controller;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Components;
using RenriVo.GUI.Components.ListComponent;
using RenriVo.GUI.Components.ListComponentUtility;
using RenriVo.GUI.Popup;
using RenriVo.Manager;
using Player.Hero;
using Player.Skill;
using UnityEngine;

namespace RenriVo.GUI.Windows
{
    public class HeroCollectionWindow : BaseWindow
    {
        public GameObject helpButton;
        public GameObject remainingSummonCount;
        public UILabel remainingSummonCountLabel;

        public GameObject remainingRewardCount;
        public UILabel remainingRewardCountLabel;

#region HeroAvatar Data
        public GameObject heroModel = null;
        public UITexture heroCardImage = null;
        public UILabel heroNameLabel = null;
        public HeroGradeComponent heroGradeComponent;
        public UILabel selectHeroLabel;

        public GameObject rewardButton;
        public GameObject rewardEffect;
        public UISprite rewardBackground;
#endregion

#region HeroEquipments Data
        public UITexture weaponIcon = null;
        public UITexture firstArmorIcon = null;
        public UITexture secondArmorIcon = null;
        public UITexture thirdArmorIcon = null;
        public GameObject weaponShadow;
        public GameObject firstArmorShadow;
        public GameObject secondArmorShadow;
        public GameObject thirdArmorShadow;
#endregion

#region HeroSkills Data
        public UITexture activeSkillTexture = null;
        public GameObject activeSkillShadow;
        public UITexture passiveSkillTexture = null;
        public GameObject passiveSkillShadow;
        public UITexture defenseSkillTexture = null;
        public GameObject defenseSkillShadow;
#endregion

#region HeroStatus Data
        public UILabel hpLabel = null;
        public UILabel dpsLabel = null;
        public UILabel movementSpeedLabel = null;
#endregion

        public GameObject heroCollectionComponentPrefab;
        public GameObject heroListComponentPrefab;
        public UICircularGrid heroListTable;
        public GameObject heroGradeGo;
        public UIDraggablePanel heroListDraggablePanel;

        /// <summary>
        /// The hero built under heroModel for the current selection. The skill icons, the skill
        /// tooltips, the reward popup and the equipment swaps all read from it, so it must exist
        /// before SetHeroEquips and SetHeroSkills run.
        /// </summary>
        private HeroObject _cachedheroObject = null;
        /// <summary>
        /// Holds the selection currently shown, or null when no hero is picked.
        /// </summary>
        private HeroCollectionObject _cachedHeroCollectionObject = null;
        /// <summary>
        /// Holds the selection shown before the latest SetHeroInformation call. ChangeHero compares
        /// it with the current one to decide whether the model must be rebuilt.
        /// </summary>
        private HeroCollectionObject _cachedPrevHeroCollectionObject = null;
        private HeroTypeInfoTable _heroTypeInfoTable = null;
        /// <summary>
        /// Holds the equipment tables unlocked for the shown hero, in slot order: weapon, first
        /// armor, second armor, third armor. Because each slot needs a higher grade than the one
        /// before, index 0 is the weapon only when grade is at least 2, and index 3 exists only
        /// from grade 6.
        /// </summary>
        private List<HeroEquipmentProductTable> _equipTableList = new List<HeroEquipmentProductTable>();
        /// <summary>
        /// Holds one handler for each instantiated list cell. UpdateRewardCount searches it by hero
        /// type to refresh the badge on one cell.
        /// </summary>
        private List<CollectionListButtonMsgHandler> _btnHandlerList = new List<CollectionListButtonMsgHandler> ();

        /// <summary>
        /// Holds the grid contents flattened into rows of three. A null entry is either an empty
        /// cell that pads out the last row of a grade, or one of the three cells of a grade header
        /// row.
        /// </summary>
        private List<HeroCollectionObject> _heroCollectionObjectList = null;

        /// <summary>
        /// The selection ring that is currently lit, kept so the next click can switch it off
        /// first.
        /// </summary>
        private GameObject _prevSelectRing = null;

        public GameObject summonEventGo;
        public GameObject summonWingEventGo;

        public HeroCollectionWindow()
        {

        }

        public override void Init(object windowInitArg)
        {
            base.Init(windowInitArg);

            helpButton.SetActive(false);

            // The summon badge shows only when summons remain, and its label is written only while
            // the badge is shown.
            remainingSummonCount.SetActive(Main.instance.myPlayerDataManager.playerData.heroData.remainingSummonCount > 0);
            if (remainingSummonCount.activeSelf == true)
            {
                remainingSummonCountLabel.text = Main.instance.myPlayerDataManager.playerData.heroData.remainingSummonCount.ToString();
            }

            remainingRewardCount.SetActive(Main.instance.myPlayerDataManager.playerData.heroData.heroCollectionRewardCount > 0);
            if (remainingRewardCount.activeSelf == true)
            {
                remainingRewardCountLabel.text = Main.instance.myPlayerDataManager.playerData.heroData.heroCollectionRewardCount.ToString();
            }

            // Hides the list until HeroPanelSetting has built it and one frame has passed, so the
            // half-arranged cells are never seen.
            heroListDraggablePanel.GetComponent<UIPanel>().alpha = 0f;

            // The list is rebuilt on every Init. Close sets it to null, which is why both the
            // create and the clear branch are needed.
            List<HeroCollectionObject> heroCollections = Main.instance.myPlayerDataManager.playerData.heroData.heroCollectionObjects.Values.ToList<HeroCollectionObject>();
            if (_heroCollectionObjectList == null)
                _heroCollectionObjectList = new List<HeroCollectionObject>();
            else
                _heroCollectionObjectList.Clear();

            // grade counts the grade sections opened so far, and count counts the heroes placed in
            // the current section. Each time a hero's grade differs from grade, grade steps up by
            // exactly one. The section walk therefore follows the order of heroCollections as it
            // comes from the dictionary values.
            int grade = 0;
            int count = 0;
            for (int i = 0; i < heroCollections.Count; ++i)
            {
                if (grade != heroCollections[i].heroCollectionTable.heroMaxLevelProductTable.grade)
                {
                    ++grade;
                    // Stops at the eighth section, so only grades 1 to 7 are laid out.
                    if (8 == grade)
                        break;
                    
                    // Pads the previous section's last row to three cells. For example, with 4
                    // heroes in grade 1, 3 - 4 % 3 = 2, so two nulls are added, making two full
                    // rows. With 0 or 3 heroes the expression equals 3, and no padding is added.
                    if (3 - count % 3 != 3)
                    {
                        for (int j = 0; j < 3 - count % 3; ++j)
                            _heroCollectionObjectList.Add (null);
                    }

                    // This step resets the per-section counter. The three nulls that follow form
                    // the header row for the new grade; SetHeroList detects this row by the null
                    // in its first cell.
                    count = 0;

                    _heroCollectionObjectList.Add (null);
                    _heroCollectionObjectList.Add (null);
                    _heroCollectionObjectList.Add (null);
                }

                // After the loop the last section is not padded, so the final row may hold fewer
                // than three entries.
                _heroCollectionObjectList.Add (heroCollections [i]);
                ++count;
            }

            // Every gear and skill slot starts shadowed. SetHeroEquips and SetHeroSkills clear the
            // shadow only for slots that the selected hero fills.
            weaponShadow.SetActive(true);
            firstArmorShadow.SetActive(true);
            secondArmorShadow.SetActive(true);
            thirdArmorShadow.SetActive(true);
            activeSkillShadow.SetActive(true);
            passiveSkillShadow.SetActive(true);
            defenseSkillShadow.SetActive(true);

            summonEventGo.SetActive (false);
            // The summon event marker turns on if any discount-summon or probability-summon hero
            // event is running. Running means the current server time lies strictly between the
            // event's start and end times. The loop stops at the first match.
            foreach (KeyValuePair<string, RenriVo.Base.Event.BaseEvent> et in RenriVo.Manager.EventManager.instance.heroEvent)
            {
                if (et.Value.eventType == RenriVo.Base.Event.BaseEvent.EventType.DISCOUNT_HEROSUMMON ||
                    et.Value.eventType == RenriVo.Base.Event.BaseEvent.EventType.PROBABILITY_SUMMON)
                {
                    if (et.Value.startTime < JWWW.instance.serverTimestamp.GetCurrentServerTimestamp () &&
                        et.Value.endTime > JWWW.instance.serverTimestamp.GetCurrentServerTimestamp ())
                    {
						summonEventGo.SetActive(true);
                        break;
                    }
                }
            }

            summonWingEventGo.SetActive (HeroWing.IsSummonEvent () || HeroWing.IsSummonProbabilityEvent ());

			StartCoroutine(HeroPanelSetting());
        }

        /// <summary>
        /// Builds the list and shows the empty detail panel, then waits one frame before making the
        /// list visible again.
        /// </summary>
        private IEnumerator HeroPanelSetting()
        {
			SetHeroList();
			SetHeroInformation(null);

            yield return null;

            heroListDraggablePanel.GetComponent<UIPanel>().alpha = 1f;
        }

        public override void Close()
        {
            base.Close();

            // Detaches the model before destroying it. GameObject.Destroy only takes effect at the
            // end of the frame, and detaching first makes heroModel's child count drop at once.
            if (heroModel.transform.childCount > 0)
            {
                Transform childTransform = heroModel.transform.GetChild(0);
                childTransform.parent = null;
                GameObject.Destroy(childTransform.gameObject);
            }

            if (_equipTableList != null)
                _equipTableList.Clear();

            if (_heroCollectionObjectList != null)
            {
                _heroCollectionObjectList.Clear();
                // Nulling the list, and not only clearing it, makes the next Init allocate a fresh
                // one.
                _heroCollectionObjectList = null;
            }

            if (_btnHandlerList != null)
                _btnHandlerList.Clear ();
        }

        [Beebyte.Obfuscator.SkipRename]
        private void OnClickCloseButton()
        {
            WindowManager.instance.PopAllWindow ();
        }

        [Beebyte.Obfuscator.SkipRename]
        private void OnClickMyHeroTabButton()
        {
            // Each tab button pops this window and pushes the sibling window, so the tabs replace
            // one another on the window stack.
            WindowManager.instance.PopWindow(null);
            WindowManager.instance.PushWindow<MyHeroWindow>(null, true);
        }

        [Beebyte.Obfuscator.SkipRename]
        private void OnClickWingTabButton()
        {
            WindowManager.instance.PopWindow(null);
            WindowManager.instance.PushWindow<HeroWingWindow>(null, true);
        }

        [Beebyte.Obfuscator.SkipRename]
        private void OnClickSummonTabButton()
        {
            WindowManager.instance.PopWindow(null);
            WindowManager.instance.PushWindow<HeroSummonWindow>(null, true);
        }

        [Beebyte.Obfuscator.SkipRename]
        private void OnClickCollectionButton()
        {
            GetComponent<UIPanel>().Refresh();
        }

        /// <summary>
        /// Keeps at most one selection ring lit. It switches off the ring remembered from the last
        /// click, stores the clicked cell's ring and lights it, then shows the clicked hero's
        /// details.
        /// </summary>
        public void OnClickCollectionListButton(CollectionListButtonMsgHandler msgHandler)
        {
            if (_prevSelectRing != null)
                _prevSelectRing.SetActive(false);
            _prevSelectRing = msgHandler.heroListComponent.selectedEffectGo;
            msgHandler.heroListComponent.selectedEffectGo.SetActive (true);
            SetHeroInformation (msgHandler.buttonHeroCollectionObject);
        }

        [Beebyte.Obfuscator.SkipRename]
        private void ShowRewardWindow()
        {
            // Requires a selected hero, because it reads _cachedheroObject and
            // _cachedHeroCollectionObject. The reward button that opens this popup is active only
            // after SetHeroInformation has received a non-null selection.
            HeroCollectionRewardPopup.InitArguments initArguments = new HeroCollectionRewardPopup.InitArguments();
            initArguments.heroName = _cachedheroObject.heroName;
            initArguments.heroCollection = _cachedHeroCollectionObject;
            initArguments.maxTranscendStep = HeroTranscend.GetMaxTranscendStep(_cachedheroObject);
            PopupManager.instance.Enqueue<HeroCollectionRewardPopup>(initArguments, RenriVo.GUI.BaseSystem.BasePopup.PopupType.NORMAL);
        }

        /// <summary>
        /// Shifts the current selection into the previous slot before storing the new one, so
        /// ChangeHero can tell whether the hero changed. A null argument shows the placeholder
        /// state: blank slots, the prompt label, no reward button and the gold card image.
        /// Otherwise the steps run in a fixed order. The card comes first because SetHeroCard calls
        /// ChangeHero, which builds the model that SetHeroEquips dresses and SetHeroSkills reads
        /// icons from. SetHeroEquips must come before SetHeroStatus, which reads _equipTableList.
        /// </summary>
        private void SetHeroInformation(HeroCollectionObject heroCollectionObject)
        {
            _cachedPrevHeroCollectionObject = _cachedHeroCollectionObject;
            _cachedHeroCollectionObject = heroCollectionObject;

            if (heroCollectionObject == null)
            {
                SetEmptyInfo();
                selectHeroLabel.gameObject.SetActive(true);
                rewardButton.SetActive(false);
                heroCardImage.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("GUIImages/Hero/HeroCard_gold");
                return;
            }
            rewardButton.SetActive(true);
            UpdateRewardCount(_cachedHeroCollectionObject.heroType);
            selectHeroLabel.gameObject.SetActive(false);
            // The type info table is looked up by the hero type stored on the max-level product
            // table, and SetHeroEquips and SetHeroSkills both take it as their argument.
            _heroTypeInfoTable = HeroTable.instance.heroTypeInfoTables[_cachedHeroCollectionObject.heroCollectionTable.heroMaxLevelProductTable.heroType];
            SetHeroCard();
            SetHeroEquips(_heroTypeInfoTable);
            SetHeroSkills(_heroTypeInfoTable);
            SetHeroStatus(_cachedHeroCollectionObject.heroCollectionTable.heroMaxLevelProductTable);
        }

        /// <summary>
        /// Hides the name, the grade, every gear and skill slot, and the stats block. The stats
        /// block is the grandparent of dpsLabel.
        /// </summary>
        private void SetEmptyInfo()
        {
            heroNameLabel.gameObject.SetActive(false);
            heroGradeComponent.gameObject.SetActive(false);

            weaponIcon.transform.parent.gameObject.SetActive(false);
            firstArmorIcon.transform.parent.gameObject.SetActive(false);
            secondArmorIcon.transform.parent.gameObject.SetActive(false);
            thirdArmorIcon.transform.parent.gameObject.SetActive(false);

            passiveSkillTexture.transform.parent.gameObject.SetActive(false);
            activeSkillTexture.transform.parent.gameObject.SetActive(false);
            defenseSkillTexture.transform.parent.gameObject.SetActive(false);

            dpsLabel.transform.parent.parent.gameObject.SetActive(false);
        }

        private void SetHeroCard()
        {
            ChangeHero();
            heroNameLabel.gameObject.SetActive(true);
            heroNameLabel.text = _cachedHeroCollectionObject.heroCollectionTable.heroMaxLevelProductTable.name;
            HeroTypeInfoTable heroTypeInfoTable = HeroTable.instance.GetHeroTypeInfoTable(_cachedHeroCollectionObject.heroCollectionTable.heroType);
            bool isEpicHero = heroTypeInfoTable.isEpicHero;
            heroGradeComponent.gameObject.SetActive(true);
            // The epic flag comes from the type info table for the collection's own heroType. The
            // grade comes from the max-level product table.
            heroGradeComponent.Init(_cachedHeroCollectionObject.heroCollectionTable.heroMaxLevelProductTable.grade, isEpicHero);
            // Picks the card frame by grade: gold for LEGEND and MYTHOLODY, silver for ELITE,
            // copper for NORMAL2, and the normal frame for any other grade.
            switch (_cachedHeroCollectionObject.heroCollectionTable.heroMaxLevelProductTable.grade)
            {
                case (int)HeroGrade.LEGEND:
                case (int)HeroGrade.MYTHOLODY:
                    heroCardImage.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("GUIImages/Hero/HeroCard_gold");
                    break;
                case (int)HeroGrade.ELITE:
                    heroCardImage.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("GUIImages/Hero/HeroCard_silver");
                    break;
                case (int)HeroGrade.NORMAL2:
                    heroCardImage.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("GUIImages/Hero/HeroCard_copper");
                    break;
                default:
                    heroCardImage.mainTexture = ResourceManager.instance.LoadResource<Texture2D>("GUIImages/Hero/HeroCard_normal");
                    break;
            }
        }

        /// <summary>
        /// Rebuilds the 3D hero only when the selection has changed. With no previous selection it
        /// simply creates one. Otherwise it destroys the old hero's objects first, then creates the
        /// new one under heroModel from the max-level table. It then resets the ControlModel
        /// component, if one is present.
        /// </summary>
        private void ChangeHero()
        {
            if (_cachedPrevHeroCollectionObject == _cachedHeroCollectionObject)
                return;

            if (_cachedPrevHeroCollectionObject == null)
            {
                _cachedheroObject = Main.instance.myPlayerDataManager.playerData.heroData.CreateUIHero(heroModel.gameObject,
                        _cachedHeroCollectionObject.heroCollectionTable.heroMaxLevelProductTable, _cachedHeroCollectionObject.heroType, true);
            }
            else
            {
                _cachedheroObject.DestroyHeroGo();
                _cachedheroObject = null;
                _cachedheroObject = Main.instance.myPlayerDataManager.playerData.heroData.CreateUIHero(heroModel.gameObject,
                        _cachedHeroCollectionObject.heroCollectionTable.heroMaxLevelProductTable, _cachedHeroCollectionObject.heroType, true);
            }
           

            ControlModel controlModel = gameObject.GetComponent<ControlModel>();
            if (controlModel != null)
                controlModel.Reset();
        }

        /// <summary>
        /// Unlocks the gear slots by grade thresholds: the weapon at 2, the first armor at 3, the
        /// second armor at 5 and the third armor at 6. Each slot's shadow is the opposite of the
        /// slot's visibility. For every unlocked slot it appends the entry at index 2 of that
        /// slot's equipment list to _equipTableList, shows that entry's thumbnail, and puts the
        /// part on the model in its slot. For example, at grade 5 the list ends as weapon, first
        /// armor and second armor, and the third slot stays shadowed.
        /// </summary>
        private void SetHeroEquips(HeroTypeInfoTable heroTypeInfoTable)
        {
            _equipTableList.Clear();

            weaponIcon.transform.parent.gameObject.SetActive(_cachedHeroCollectionObject.heroCollectionTable.heroMaxLevelProductTable.grade >= 2);
            weaponShadow.SetActive(!weaponIcon.transform.parent.gameObject.activeSelf);
            if (weaponIcon.transform.parent.gameObject.activeSelf == true)
            {
                _equipTableList.Add(HeroTable.instance.GetEquipmentProductTable(heroTypeInfoTable.heroEquipmentList1[2]));
                weaponIcon.mainTexture = _equipTableList.ElementAt(_equipTableList.Count - 1).thumbnail;

                if (_cachedheroObject != null)
                {
                    _cachedheroObject.compHeroObject.ChangeParts(_equipTableList.ElementAt(_equipTableList.Count - 1).heroEquipmentResourceTable.slotType,
                                                                 _cachedheroObject.GetEquipmentResourceTableByBodyType(_equipTableList.ElementAt(_equipTableList.Count - 1)));
                }
            }

            firstArmorIcon.transform.parent.gameObject.SetActive(_cachedHeroCollectionObject.heroCollectionTable.heroMaxLevelProductTable.grade >= 3);
            firstArmorShadow.SetActive(!firstArmorIcon.transform.parent.gameObject.activeSelf);
            if (firstArmorIcon.transform.parent.gameObject.activeSelf == true)
            {
                _equipTableList.Add(HeroTable.instance.GetEquipmentProductTable(heroTypeInfoTable.heroEquipmentList2[2]));
                firstArmorIcon.mainTexture = _equipTableList.ElementAt(_equipTableList.Count - 1).thumbnail;

                if (_cachedheroObject != null)
                {
                    _cachedheroObject.compHeroObject.ChangeParts(_equipTableList.ElementAt(_equipTableList.Count - 1).heroEquipmentResourceTable.slotType,
                                                                 _cachedheroObject.GetEquipmentResourceTableByBodyType(_equipTableList.ElementAt(_equipTableList.Count - 1)));
                }
            }

            secondArmorIcon.transform.parent.gameObject.SetActive(_cachedHeroCollectionObject.heroCollectionTable.heroMaxLevelProductTable.grade >= 5);
            secondArmorShadow.SetActive(!secondArmorIcon.transform.parent.gameObject.activeSelf);
            if (secondArmorIcon.transform.parent.gameObject.activeSelf == true)
            {
                _equipTableList.Add(HeroTable.instance.GetEquipmentProductTable(heroTypeInfoTable.heroEquipmentList3[2]));
                secondArmorIcon.mainTexture = _equipTableList.ElementAt(_equipTableList.Count - 1).thumbnail;

                if (_cachedheroObject != null)
                {
                    _cachedheroObject.compHeroObject.ChangeParts(_equipTableList.ElementAt(_equipTableList.Count - 1).heroEquipmentResourceTable.slotType,
                                                                 _cachedheroObject.GetEquipmentResourceTableByBodyType(_equipTableList.ElementAt(_equipTableList.Count - 1)));
                }
            }

            thirdArmorIcon.transform.parent.gameObject.SetActive(_cachedHeroCollectionObject.heroCollectionTable.heroMaxLevelProductTable.grade >= 6);
            thirdArmorShadow.SetActive(!thirdArmorIcon.transform.parent.gameObject.activeSelf);
            if (thirdArmorIcon.transform.parent.gameObject.activeSelf == true)
            {
                _equipTableList.Add(HeroTable.instance.GetEquipmentProductTable(heroTypeInfoTable.heroEquipmentList4[2]));
                thirdArmorIcon.mainTexture = _equipTableList.ElementAt(_equipTableList.Count - 1).thumbnail;

                if (_cachedheroObject != null)
                {
                    _cachedheroObject.compHeroObject.ChangeParts(_equipTableList.ElementAt(_equipTableList.Count - 1).heroEquipmentResourceTable.slotType,
                                                                 _cachedheroObject.GetEquipmentResourceTableByBodyType(_equipTableList.ElementAt(_equipTableList.Count - 1)));
                }
            }

            // Moves the whole model onto the 2DGUI layer after the parts are swapped, so the newly
            // attached parts are moved along with the rest.
            RenriVoUtility.SetLayerRecursively(_cachedheroObject.compHeroObject.gameObject, "2DGUI");
        }

        /// <summary>
        /// Hides and shadows all three skill slots. It then collects the tables for the passive
        /// ids, the active ids and the defense id, skipping any id that SkillTable does not
        /// contain; a missing defense skill is logged. Each collected table's category turns its
        /// slot on. The icon itself comes from _cachedheroObject and not from the collected table:
        /// the last entry of its passive or active list, or its current defense table.
        /// </summary>
        private void SetHeroSkills(HeroTypeInfoTable heroTypeInfoTable)
        {
            if (heroTypeInfoTable == null)
            {
                DebugUtils.LogError("heroTypeInfoTable is null");
            }

            List<SkillCommonTable> skillTables = new List<SkillCommonTable>();

            skillTables.Clear();
            passiveSkillTexture.transform.parent.gameObject.SetActive(false);
            activeSkillTexture.transform.parent.gameObject.SetActive(false);
            defenseSkillTexture.transform.parent.gameObject.SetActive(false);
            passiveSkillShadow.SetActive(true);
            activeSkillShadow.SetActive(true);
            defenseSkillShadow.SetActive(true);

            if (heroTypeInfoTable != null)
            {
                foreach (string passiveSkillId in heroTypeInfoTable.passiveSkillList)
                {
                    if (SkillTable.instance.skillTableList.ContainsKey(passiveSkillId) == true)
                    {
                        SkillCommonTable passiveSkillTable = SkillTable.instance.skillTableList[passiveSkillId];
                        skillTables.Add(passiveSkillTable);
                    }
                    else
                    {
                        continue;
                    }
                }
                foreach (string activeSkillId in heroTypeInfoTable.activeSkillList)
                {
                    if (SkillTable.instance.skillTableList.ContainsKey(activeSkillId) == true)
                    {
                        SkillCommonTable activeSkillTable = SkillTable.instance.skillTableList[activeSkillId];
                        skillTables.Add(activeSkillTable);
                    }
                    else
                    {
                        continue;
                    }
                }
                string defenseSkillId = heroTypeInfoTable.defenseSkill;
                if (string.IsNullOrEmpty(defenseSkillId) == false && SkillTable.instance.skillTableList.ContainsKey(defenseSkillId) == true)
                {
                    SkillCommonTable defenseSkillTable = SkillTable.instance.skillTableList[defenseSkillId];
                    skillTables.Add(defenseSkillTable);
                }
                else
                {
                    DebugUtils.LogError("There is no table for SkillTable. Key is : " + defenseSkillId);
                }
            }

            // A category that appears more than once simply turns the same slot on again with the
            // same icon, so the result depends only on which categories are present.
            for (int i = 0; i < skillTables.Count; ++i)
            {
                SkillCategoryType skillCategoryType = skillTables[i].skillCategory;
                switch (skillCategoryType)
                {
                    case SkillCategoryType.PASSIVE:
                        passiveSkillTexture.transform.parent.gameObject.SetActive(true);
                        passiveSkillTexture.mainTexture = _cachedheroObject.heroPassiveSkillTableList.ElementAt(_cachedheroObject.heroPassiveSkillTableList.Count - 1).iconTexture;
                        passiveSkillShadow.SetActive(false);
                        break;
                    case SkillCategoryType.ACTIVE:
                        activeSkillTexture.transform.parent.gameObject.SetActive(true);
                        activeSkillTexture.mainTexture = _cachedheroObject.heroActiveSkillTableList.ElementAt(_cachedheroObject.heroActiveSkillTableList.Count - 1).iconTexture;
                        activeSkillShadow.SetActive(false);
                        break;
                    case SkillCategoryType.DEFENSE:
                        defenseSkillTexture.transform.parent.gameObject.SetActive(true);
                        defenseSkillTexture.mainTexture = _cachedheroObject.currentHeroDefenseSkillTable.iconTexture;
                        defenseSkillShadow.SetActive(false);
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Shows the base attack damage and hp from the product table and adds the gear bonuses.
        /// The weapon's damage is added when the weapon slot is visible, which means index 0 of
        /// _equipTableList is the weapon. The hp of every entry from index 1 onward, the armors, is
        /// summed. For example, at grade 6 with armor hp of 10, 20 and 30, the hp text reads base +
        /// 60. Below grade 3 the sum is 0, and no suffix is added.
        /// </summary>
        private void SetHeroStatus(HeroProductTable heroProductTable)
        {
            dpsLabel.transform.parent.parent.gameObject.SetActive(true);
            dpsLabel.text = string.Format("{0} {1}",
                                          LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.HeroInfoWindow_DpsText),
                                          heroProductTable.attackDamage);
            if (weaponIcon.transform.parent.gameObject.activeSelf == true)
            {
                dpsLabel.text += string.Format(" + {0}", _equipTableList[0].attackDamage);
            }

            hpLabel.text = string.Format("{0} {1}",
                                         LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.HeroInfoWindow_HpText),
                                         heroProductTable.hp);
            int helmetHp = 0;
            for (int i = 1; i < _equipTableList.Count; ++i)
            {
                helmetHp += _equipTableList[i].hp;
            }
            if (helmetHp != 0)
            {
                hpLabel.text += string.Format(" + {0}", helmetHp);
            }

            movementSpeedLabel.text = string.Format("{0} {1}",
                                                    LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.TroopInfoWindow_MovementSpeedText),
                                                    heroProductTable.movementSpeed);
        }

        /// <summary>
        /// Clears the old cells and grade headers, then places one header object for each row whose
        /// first cell is null. A header is placed at row index times cellHeight, and the headers
        /// are numbered 1, 2, 3 and so on in list order. Integer division means a final partial row
        /// is not checked for a header; this is harmless because header rows are always full.
        /// </summary>
        private void SetHeroList ()
        {
			RenriVoUtility.DeleteChildObject (heroListTable.gameObject, true);
			RenriVoUtility.DeleteChildObject (heroGradeGo, true);
            _btnHandlerList.Clear ();

            int grade = 1;
            GameObject gradeGo = null;
            HeroCollectionComponent component = null;
			for (int i = 0; i < _heroCollectionObjectList.Count / 3; ++i)
			{
				if (_heroCollectionObjectList [i * 3] == null)
				{
					GameObject gradeGo2 = GameObject.Instantiate (heroCollectionComponentPrefab) as GameObject;
					gradeGo = gradeGo2;
					gradeGo.transform.parent = heroGradeGo.transform;
					gradeGo.transform.localPosition = -Vector3.up * heroListTable.cellHeight * i;
					gradeGo.transform.localScale = Vector3.one;
					component = gradeGo.GetComponent<HeroCollectionComponent> ();
					if (component != null)
						component.heroGradeComponent.Init (grade, false);
					++grade;
				} 
			}


            // Instantiates only as many cells as the grid can show at once. As the list scrolls,
            // the grid reuses these cells and refills them through OnItemChangeHandler by list
            // index. Both branches below initialise the handler in the same way; null entries
            // produce empty cells.
            for (int i = 0; i < Mathf.Min (_heroCollectionObjectList.Count, heroListTable.GetMaxObjectCountIndPanel ()); ++i)
            {
                HeroCollectionObject heroCollectionObject = _heroCollectionObjectList [i];

                GameObject heroListComponentGameObject = GameObject.Instantiate (heroListComponentPrefab) as GameObject;
                CollectionListButtonMsgHandler msgHandler = heroListComponentGameObject.AddComponent<CollectionListButtonMsgHandler> ();
                if (msgHandler == null)
                    return;
                heroListComponentGameObject.transform.parent = heroListTable.transform;
                heroListComponentGameObject.transform.localScale = new Vector3 (0.7f, 0.7f, 0.7f);
                heroListComponentGameObject.transform.localPosition = Vector3.zero;

                if (heroCollectionObject != null)
                {
                    msgHandler.Init (heroCollectionObject
                        , CollectionListButtonMsgHandler.ButtonType.NormalListButton);
                    _btnHandlerList.Add (msgHandler);
                } else
                {
                    msgHandler.Init (heroCollectionObject
                        , CollectionListButtonMsgHandler.ButtonType.NormalListButton);
                    _btnHandlerList.Add (msgHandler);
                }
            }

            heroListTable.onItemChangeHandler = OnItemChangeHandler;
            // The change handler is assigned before ArrangeChildObjects, so the arrangement can
            // call it to fill each cell by index.
            heroListTable.ArrangeChildObjects (0, true);

            StartCoroutine (SetDragAmount ());
        }

        /// <summary>
        /// Waits one frame after the cells are arranged, then resets the scroll position to the
        /// start.
        /// </summary>
        private IEnumerator SetDragAmount ()
        {
            yield return null;

			heroListDraggablePanel.SetDragAmount(0f, 0f, false); 
        }

        private void ShowTooltip(string tooltipText)
        {
            Tooltip.ShowTooltip(tooltipText, Tooltip.TooltipPivot.TOP_LEFT);
        }

        [Beebyte.Obfuscator.SkipRename]
        private void ShowPassiveSkill()
        {
            if (_cachedheroObject.currentHeroPassiveSkillTable != null)
            {
                SkillCommonTable passiveSkillTable = _cachedheroObject.currentHeroPassiveSkillTable;
                ShowTooltip(string.Format("{0} (Lv{1})\n{2}"
                                          , passiveSkillTable.name, passiveSkillTable.level, passiveSkillTable.desc));
            }
        }

        [Beebyte.Obfuscator.SkipRename]
        private void ShowActiveSkill()
        {
            if (_cachedheroObject.currentHeroActiveSkillTable != null)
            {
                SkillCommonTable activeSkillTable = _cachedheroObject.currentHeroActiveSkillTable;
                ShowTooltip(string.Format("{0} (Lv{1})\n{2}"
                                          , activeSkillTable.name, activeSkillTable.level, activeSkillTable.desc));
            }
        }


        [Beebyte.Obfuscator.SkipRename]
        private void ShowDefenseSkill()
        {
            if (_cachedheroObject.currentHeroDefenseSkillTable != null)
            {
                SkillCommonTable defenseSkillTable = _cachedheroObject.currentHeroDefenseSkillTable;
                ShowTooltip(string.Format("{0} (Lv{1})\n{2}"
                                          , defenseSkillTable.name, defenseSkillTable.level, defenseSkillTable.desc));
            }
        }

        [Beebyte.Obfuscator.SkipRename]
        private void ShowWeaponInfo()
        {
            // Index 0 is the weapon entry, which exists only when the hero's grade is at least 2.
            // The tooltip shows the part of the name before the first backslash, the localized
            // "Equip_Lv" text for the item's grade, and the localized damage line.
            if (_equipTableList[0] != null)
            {
                string tooltipText = string.Format("{0} ({1})\n{2}"
                                                   , _equipTableList[0].name.Split(new char[] { '\\' })[0]
                                                   , LocalizationSystem.LocalizationTable.instance.GetString("Equip_Lv" + _equipTableList[0].grade.ToString())
                                                   , (string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ItemInfoWindow_Damage)
                                                                    , _equipTableList[0].attackDamage)));
                ShowTooltip(tooltipText);
            }
            else
            {
                return;
            }
        }

        [Beebyte.Obfuscator.SkipRename]
        private void ShowFirstArmorInfo()
        {
            // Index 1 is the first armor, present from grade 3. The tooltip shows the hp line
            // instead of damage.
            if (_equipTableList[1] != null)
            {
                ShowTooltip(string.Format("{0} ({1})\n{2}"
                                          , _equipTableList[1].name.Split(new char[] { '\\' })[0]
                                          , LocalizationSystem.LocalizationTable.instance.GetString("Equip_Lv" + _equipTableList[1].grade.ToString())
                                          , (string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ItemInfoWindow_Hp)
                                                           , _equipTableList[1].hp))));
            }
            else
            {
                return;
            }
        }

        [Beebyte.Obfuscator.SkipRename]
        private void ShowSecondArmorInfo()
        {
            // Index 2 is the second armor, present from grade 5.
            if (_equipTableList[2] != null)
            {
                ShowTooltip(string.Format("{0} ({1})\n{2}"
                                          , _equipTableList[2].name.Split(new char[] { '\\' })[0]
                                          , LocalizationSystem.LocalizationTable.instance.GetString("Equip_Lv" + _equipTableList[2].grade.ToString())
                                          , (string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ItemInfoWindow_Hp)
                                                           , _equipTableList[2].hp))));
            }
            else
            {
                return;
            }
        }

        [Beebyte.Obfuscator.SkipRename]
        private void ShowThirdArmorInfo()
        {
            // Index 3 is the third armor, present only from grade 6.
            if (_equipTableList[3] != null)
            {
                ShowTooltip(string.Format("{0} ({1})\n{2}"
                                          , _equipTableList[3].name.Split(new char[] { '\\' })[0]
                                          , LocalizationSystem.LocalizationTable.instance.GetString("Equip_Lv" + _equipTableList[3].grade.ToString())
                                          , (string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ItemInfoWindow_Hp)
                                                           , _equipTableList[3].hp))));
            }
            else
            {
                return;
            }
        }

        /// <summary>
        /// Reads the pending reward count from the current selection, not from heroType. A positive
        /// count gives the button the red sprite and turns on its effect; otherwise the normal
        /// sprite is used. heroType only selects which list cell's badge to refresh, and the search
        /// stops at the first match. Finally it refreshes the window-wide counter of remaining
        /// rewards, in the same way Init does.
        /// </summary>
        public void UpdateRewardCount (string heroType)
        {
            int count = _cachedHeroCollectionObject.GetRewardCount();
            if (count > 0)
            {
                rewardBackground.spriteName = "CommonButton_Red_Base";
                rewardEffect.SetActive(true);
            } else {
                rewardBackground.spriteName = "CommonButton_BigBase_normal";
                rewardEffect.SetActive(false);
            }

            for (int i = 0; i < _btnHandlerList.Count; ++i)
            {
                if (_btnHandlerList [i].buttonHeroCollectionObject != null
                    && _btnHandlerList [i].buttonHeroCollectionObject.heroType == heroType)
                { 
                    _btnHandlerList [i].UpdateRewardCount (count);
                    break;
                }
            }

            remainingRewardCount.SetActive(Main.instance.myPlayerDataManager.playerData.heroData.heroCollectionRewardCount > 0);
            if (remainingRewardCount.activeSelf == true)
            {
                remainingRewardCountLabel.text = Main.instance.myPlayerDataManager.playerData.heroData.heroCollectionRewardCount.ToString();
            }
        }

        /// <summary>
        /// Called by the grid when a reused cell is shown at a new index. It returns false when the
        /// index is past the end of the list, so the grid knows there is no item there. For a hero
        /// entry it lights the ring only if that hero is the current selection, so the selection
        /// stays correct after scrolling. A null entry reinitialises the cell with null and leaves
        /// its ring alone.
        /// </summary>
        public bool OnItemChangeHandler (GameObject obj, int index)
        {
            if (index < this._heroCollectionObjectList.Count)
            {
                if (this._heroCollectionObjectList [index] != null)
                {
                    obj.GetComponent<CollectionListButtonMsgHandler> ().Init (this._heroCollectionObjectList [index],
                        CollectionListButtonMsgHandler.ButtonType.NormalListButton);
                    obj.GetComponent<HeroListComponent> ().selectedEffectGo.SetActive (this._heroCollectionObjectList [index] == this._cachedHeroCollectionObject);
                } else
                {
                    obj.GetComponent<CollectionListButtonMsgHandler> ().Init (this._heroCollectionObjectList [index],
                        CollectionListButtonMsgHandler.ButtonType.NormalListButton);
                }
                return true;
            }
            return false;
        }

    }
}
