/*
 * Runs a hero management window over the player's hero data. Init builds a filtered, sorted,
 * scrollable hero list, picks a selected hero, and shows it in one of two info layouts, with or
 * without the list. The button handlers check the selected hero's state, then open enhance,
 * transcend, combine, evolution, equipment, evolution-tree or summon windows, or a sale or renewal
 * popup. Init must run first, because the handlers read cachedSelectedHero, targetInfoComponent
 * and _initArguments without further setup. A confirmed sale calls Init again, and Update
 * refreshes the time-limited hero countdown every frame.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;
using Player.Hero;
using Player.Skill;
using LocalizationSystem;
using RenriVo.Base;
using RenriVo.Manager;
using RenriVo.AssistantSystem.J;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Popup;
using RenriVo.GUI.Components;
using RenriVo.GUI.Components.ListComponent;
using RenriVo.GUI.Components.ListComponentUtility;

namespace RenriVo.GUI.Windows
{
    public class HeroManageWindow : BaseWindow
    {
        public const int MAX_COUNT = 1;

        /// <summary>
        /// The argument object passed to Init, kept by reference. OnClickManageListButton writes
        /// the clicked hero id into it, and OnClickShowListButton writes the layout flag, so the
        /// object always holds the latest selection and layout.
        /// </summary>
        InitArguments _initArguments;

        /// <summary>
        /// Hero shown in the active info component. Init resolves it from the argument id or from
        /// the list, and Confirm sets it to null until Init picks another. Most button handlers use
        /// it without a null check.
        /// </summary>
        public HeroObject cachedSelectedHero;
        /// <summary>
        /// Holds the hero that was selected before one of the combine summary methods switched the
        /// selection to a combined hero.
        /// </summary>
        public HeroObject cachedPrevHero;

        public GameObject heroListGo;
        /// <summary>
        /// Two info layouts: one placed beside the hero list and one used when the list is hidden.
        /// targetInfoComponent points at whichever is active.
        /// </summary>
        public HeroManageInfoComponent infoWithList;
        public HeroManageInfoComponent infoWithoutList;
        public GameObject nextButtons;
        public GameObject heroInfoSummaryGo;
        public GameObject heroCombineSummaryGo;
        public GameObject heroCombineDoneSummaryGo;
        public UILabel timeLeftLabel;
        public UILabel GemCostLabel;
        public UILabel HeroNumberLabel;
        public UIGrid heroGradeGrid;
        public UIGrid combineDoneGradeGrid;
        public GameObject moveButtons;
        public GameObject heroEquipmentNewGoWithList;
        public GameObject heroEquipmentNewGoWithoutList;
        public UILabel termGrowthHeroDescLabel1;
        public UILabel termGrowthHeroDescLabel2;
        public Transform heroModel;
        public GameObject heroListComponentPrefab;
        public UIPanel heroListPanel;
        public UIDraggablePanel heroListDraggablePanel;
        public UICircularGrid heroListGrid;
        public GameObject termGrowthHeroInfoGo;
        public GameObject termGrowthHeroTimeGo;
        public UILabel termHeroRemainingTimeLabel;

        /// <summary>
        /// The info component that currently shows the selected hero. Init sets it, and
        /// OnClickShowListButton switches it when the layout toggles.
        /// </summary>
        HeroManageInfoComponent targetInfoComponent;

        /// <summary>
        /// Equipment shown in tooltips. Init resets all of them and wingEquipmentObject to null,
        /// and each equipment tooltip method shows nothing while its field is null.
        /// </summary>
        public HeroEquipmentProductTable weaponProductTable;
        public HeroEquipmentProductTable firstArmorProductTable;
        public HeroEquipmentProductTable secondArmorProductTable;
        public HeroEquipmentProductTable thirdArmorProductTable;
        public HeroEquipmentObject wingEquipmentObject;

        /// <summary>
        /// Row handler of the highlighted list entry. It is set when Init finds the selected hero's
        /// row or when a row is clicked.
        /// </summary>
        ManageListButtonMsgHandler _currListButtonMsgHandler;
        /// <summary>
        /// Whether the list layout is visible. For a time-limited growth hero, Init first forces it
        /// to true to pick the list-style info component, then sets it to false to hide the list
        /// itself.
        /// </summary>
        bool _showHeroList;
        bool _termGrowthHero;

        public HeroTypeInfoTable heroTypeInfoTable;

        /// <summary>
        /// Filtered, sorted copy of the player's heroes. Its index matches the data index that the
        /// circular grid passes to OnItemChangeHandler.
        /// </summary>
        List<HeroObject> _heroObjectList = new List<HeroObject>();
        /// <summary>
        /// Handlers only for rows actually instantiated, at most one panel's worth. It is not one
        /// entry per hero, because the grid recycles rows while scrolling.
        /// </summary>
        List<ManageListButtonMsgHandler> _btnHandlerList = new List<ManageListButtonMsgHandler>();

        #region Window
        public override void Init(object windowInitArg)
        {
            base.Init(windowInitArg);

            // Any other argument type stops after the base Init and leaves the previous window
            // state in place.
            if(!(windowInitArg is InitArguments)) return;

            _initArguments = windowInitArg as InitArguments;

            // The badge depends only on whether the preference key exists. Its stored value is
            // never read.
            if(PlayerPrefs.HasKey("NewEquipment"))
            {
                heroEquipmentNewGoWithList.SetActive(true);
                heroEquipmentNewGoWithoutList.SetActive(true);
            }
            else
            {
                heroEquipmentNewGoWithList.SetActive(false);
                heroEquipmentNewGoWithoutList.SetActive(false);
            }

            InitArguments initArguments = (InitArguments)windowInitArg;
            HeroData heroData = RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.heroData;

            cachedSelectedHero = heroData.GetHeroObjectByHeroID(initArguments.selectedHeroObjectId);
            _showHeroList = initArguments.isWindowWithList;

            // A time-limited growth hero always gets the list-style info component and its
            // description labels. The second label is formatted with the hero's level.
            if(cachedSelectedHero != null && cachedSelectedHero.termHeroType == TermHeroType.TERM_GROWTH)
            {
                _termGrowthHero = true;
                _showHeroList = true;
                termGrowthHeroDescLabel1.text = LocalizationTable.instance.GetString(LocalizationType.TermGrowthHero_InfoPopupDesc1);
                termGrowthHeroDescLabel2.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.TermGrowthHero_InfoPopupDesc2), cachedSelectedHero.getHeroLevel);
            }
            else
            {
                _termGrowthHero = false;
            }

            // Clears the lists and equipment references so that a second Init, for example after a
            // sale, starts from empty state.
            _heroObjectList.Clear();
            _btnHandlerList.Clear();

            thirdArmorProductTable = null;
            weaponProductTable = firstArmorProductTable = secondArmorProductTable = null;
            wingEquipmentObject = null;

            // Resets the list panel to its start position and clip rectangle, so the list is not
            // left scrolled from an earlier use.
            heroListPanel.transform.localPosition = new Vector3(0f, 0f, 0f);
            heroListPanel.clipRange = new Vector4(-5f, 0f, 840f, 240f);

            int slotCount = heroData.heroSlotCount;
            // Used slots are total slots minus free space. For example, 10 slots with 3 free gives
            // the label "(7/10)".
            int usedCount = slotCount - heroData.availableSpace;
            HeroNumberLabel.text = string.Format("({0}/{1})", usedCount, slotCount);

            // With no hero collection at all, Init ends before building the list or touching
            // either info component.
            if(heroData.heroObjects == null) return;

            SetHeroList();

            // The layouts are chosen from _showHeroList before it is cleared below for growth
            // heroes. A growth hero therefore keeps the list-style info component, with the list
            // hidden and the timer and info panels shown.
            infoWithList.gameObject.SetActive(_showHeroList);
            infoWithoutList.gameObject.SetActive(!_showHeroList);

            if(_termGrowthHero)
            {
                _showHeroList = false;
                heroListGo.SetActive(_showHeroList);
                termGrowthHeroTimeGo.SetActive(true);
                termGrowthHeroInfoGo.SetActive(true);
                targetInfoComponent = infoWithList;
            }
            else
            {
                heroListGo.SetActive(_showHeroList);
                termGrowthHeroTimeGo.SetActive(false);
                termGrowthHeroInfoGo.SetActive(false);
                // Outside the growth case, the layout follows the caller's flag, which here equals
                // _showHeroList.
                targetInfoComponent = initArguments.isWindowWithList ? infoWithList : infoWithoutList;
            }

            // With no selected hero, for example after a sale, the first hero in sort order is
            // selected. An empty filtered list ends Init here with no hero selected.
            if(cachedSelectedHero == null)
            {
                if(_heroObjectList.Count == 0) return;
                cachedSelectedHero = _heroObjectList.ElementAt(0);
                targetInfoComponent.Init();
                targetInfoComponent.ChangeHero(cachedSelectedHero.id);
                targetInfoComponent.SetHeroMiniInfo(cachedSelectedHero.id, false);
            }
            else
            {
                targetInfoComponent.Init();
                targetInfoComponent.ChangeHero(cachedSelectedHero.id);
                targetInfoComponent.SetHeroMiniInfo(cachedSelectedHero.id, false);
            }

            // Marks the selected hero's row as checked and highlighted and remembers its handler.
            // Only instantiated rows are searched, so a hero beyond the first page gets no
            // highlight here.
            for(int i = 0; i < _btnHandlerList.Count; i++)
            {
                HeroObject buttonHero = _btnHandlerList[i].buttonHeroObject as HeroObject;

                // A row with no hero object returns from Init entirely, which also skips the hero
                // type table lookup below.
                if(buttonHero == null) return;

                if(buttonHero.id == cachedSelectedHero.id)
                {
                    _btnHandlerList[i].heroListComponent.checkboxGo.GetComponent<UICheckbox>().isChecked = true;
                    _btnHandlerList[i].heroListComponent.selectedEffectGo.SetActive(true);
                    _currListButtonMsgHandler = _btnHandlerList[i];
                    break;
                }
            }

            // Looks up type information for the selected hero. This runs only when every row
            // scanned before the match had a hero.
            heroTypeInfoTable = HeroTable.instance.GetHeroTypeInfoTable(cachedSelectedHero.heroProductTable.heroType);
        }

        public override void Close()
        {
            // After the base close, it refreshes the temple building, removes the selected hero's
            // model and clears the tooltip by passing null text.
            base.Close();
            RenriVo.Controller.Main.instance.buildController.RefreshHeroTemple();
            DestroyUIHero();
            ShowTooltip(null);
        }
        #endregion

        #region Hero list
        public void SetHeroList()
        {
            // Removes the rows of any earlier build before new rows are instantiated.
            RenriVoUtility.DeleteChildObject(heroListGrid.gameObject, true);

            heroInfoSummaryGo.SetActive(true);
            heroCombineSummaryGo.SetActive(false);
            heroCombineDoneSummaryGo.SetActive(false);

            HeroData heroData = RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.heroData;

            // Copies the collection so that removing time-limited heroes below does not change the
            // player's hero data.
            _heroObjectList = new List<HeroObject>(heroData.heroObjects);

            // Walks backwards so that RemoveAt does not shift the indices still to be visited.
            for(int i = _heroObjectList.Count - 1; i >= 0; i--)
            {
                if(_heroObjectList[i].isOnlyTermHeroType)
                    _heroObjectList.RemoveAt(i);
            }

            // Order: new heroes first, then higher grade, then higher level. For example, grade 5
            // level 10 comes before grade 5 level 3, because second.level.CompareTo(first.level)
            // with 10 against 3 is positive, which puts the level 3 hero after it.
            _heroObjectList.Sort((first, second) =>
            {
                // The XOR is true only when exactly one of the two heroes is new. Two new or two
                // old heroes fall through to the grade and level comparison.
                if(second.isNewHero ^ first.isNewHero)
                {
                    if(second.isNewHero) return 1;
                    if(first.isNewHero) return -1;
                }

                HeroProductTable secondTable = second.heroProductTable;
                HeroProductTable firstTable = first.heroProductTable;

                if(secondTable.grade == firstTable.grade)
                    return secondTable.level.CompareTo(firstTable.level);

                return secondTable.grade.CompareTo(firstTable.grade);
            });

            // Number of rows the panel can show at once. A longer list shows the move buttons and
            // creates only that many rows, and the grid recycles them.
            int count = heroListGrid.GetMaxObjectCountIndPanel();

            if(_heroObjectList.Count > count)
            {
                moveButtons.SetActive(true);
            }
            else
            {
                count = _heroObjectList.Count;
                moveButtons.SetActive(false);
            }

            for(int i = 0; i < count; i++)
            {
                HeroObject heroObject = _heroObjectList[i];

                GameObject go = Instantiate<GameObject>(heroListComponentPrefab);
                ManageListButtonMsgHandler msgHandler = go.AddComponent<ManageListButtonMsgHandler>();

                // A missing handler returns from the method, which leaves the remaining rows
                // uncreated and the grid callback unassigned.
                if(msgHandler == null) return;

                go.transform.parent = heroListGrid.transform;
                go.transform.localScale = Vector3.one;
                go.transform.localPosition = Vector3.zero;
                // Names the row from grade and two-digit level, so grade 5 level 3 becomes "5_03".
                go.name = string.Format("{0}_{1}", heroObject.heroProductTable.grade, heroObject.heroProductTable.level.ToString("D2"));

                // A row whose handler fails to initialise is destroyed and not tracked in
                // _btnHandlerList.
                if(msgHandler.Init(heroObject, heroListGrid, cachedSelectedHero, OnClickManageListButton))
                {
                    _btnHandlerList.Add(msgHandler);
                }
                else
                {
                    Destroy(go);
                }
            }

            // The grid is arranged for the full hero count, so it can scroll through every hero
            // while reusing the few instantiated rows through OnItemChangeHandler.
            heroListGrid.onItemChangeHandler = OnItemChangeHandler;
            heroListGrid.ArrangeChildObjects(_heroObjectList.Count, true);
        }

        /// <summary>
        /// Called by the circular grid when it reuses a row for a new data index. It rebinds the
        /// row to that hero and returns false when the index is past the end of the list.
        /// </summary>
        bool OnItemChangeHandler(GameObject obj, int index)
        {
            if(index < _heroObjectList.Count)
            {
                obj.GetComponent<ManageListButtonMsgHandler>().Init(_heroObjectList[index], heroListGrid, cachedSelectedHero, OnClickManageListButton);
                return true;
            }

            return false;
        }
        #endregion

        #region Combine summary
        /// <summary>
        /// Makes the combined hero the selection, keeping the old one in cachedPrevHero, and shows
        /// only the combine summary panel with grade stars and the time left.
        /// </summary>
        void SetCombineSummaryUI(HeroObject combinedHeroObject)
        {
            cachedPrevHero = cachedSelectedHero;
            cachedSelectedHero = combinedHeroObject;

            heroInfoSummaryGo.SetActive(false);
            heroCombineSummaryGo.SetActive(true);
            heroCombineDoneSummaryGo.SetActive(false);

            int grade = combinedHeroObject.heroProductTable.grade;

            // Turns on one grade icon per grade. The grid needs at least as many children as the
            // highest grade.
            for(int i = 0; i < grade; i++)
            {
                heroGradeGrid.transform.GetChild(i).gameObject.SetActive(true);
            }

            // Shifts the grid left by 24 units per extra icon to center the row. For example,
            // grade 3 gives an x of -48.
            heroGradeGrid.transform.localPosition = new Vector3(-24f * (grade - 1), 0f, 0f);
            heroGradeGrid.repositionNow = true;

            // Time left until the combine completes, measured against the server timestamp rather
            // than the device clock.
            long remainingTime = JWWW.instance.serverTimestamp.GetRemainingTime(combinedHeroObject.heroCombineCompleteTime);
            timeLeftLabel.text = JWWW.instance.serverTimestamp.GetRemainingTimeToString(remainingTime, false);

            targetInfoComponent.ChangeHero(combinedHeroObject.id);
        }

        /// <summary>
        /// Same flow as SetCombineSummaryUI, but it shows the combine-done panel and its own grade
        /// grid, without a timer.
        /// </summary>
        void SetCombineDoneSummaryUI(HeroObject combineDoneHeroObject)
        {
            cachedPrevHero = cachedSelectedHero;
            cachedSelectedHero = combineDoneHeroObject;

            heroInfoSummaryGo.SetActive(false);
            heroCombineSummaryGo.SetActive(false);
            heroCombineDoneSummaryGo.SetActive(true);

            int grade = combineDoneHeroObject.heroProductTable.grade;

            for(int i = 0; i < grade; i++)
            {
                combineDoneGradeGrid.transform.GetChild(i).gameObject.SetActive(true);
            }

            combineDoneGradeGrid.transform.localPosition = new Vector3(-24f * (grade - 1), 0f, 0f);
            combineDoneGradeGrid.repositionNow = true;

            targetInfoComponent.ChangeHero(combineDoneHeroObject.id);
        }

        /// <summary>
        /// True when any listed hero is in the COMBINE_COMPLETE_AND_STANDBY state. The loop checks
        /// the whole list, and an empty list gives false.
        /// </summary>
        bool CombineCompleteRemain()
        {
            bool remain = false;

            for(int i = 0; i < _heroObjectList.Count; i++)
            {
                if(_heroObjectList[i].state == HeroState.COMBINE_COMPLETE_AND_STANDBY)
                    remain = true;
            }

            return remain;
        }
        #endregion

        #region Tooltip
        void ShowTooltip(string tooltipText)
        {
            // Every tooltip in this window anchors at the top-left pivot.
            Tooltip.ShowTooltip(tooltipText, Tooltip.TooltipPivot.TOP_LEFT);
        }

        [Beebyte.Obfuscator.SkipRename]
        void ShowPassiveSkill()
        {
            if(cachedSelectedHero.currentHeroPassiveSkillTable != null)
            {
                SkillCommonTable skill = cachedSelectedHero.currentHeroPassiveSkillTable;
                // Tooltip layout: the name with the level in brackets, then the description on the
                // next line.
                ShowTooltip(string.Format("{0} (Lv{1})\n{2}", skill.name, skill.level, skill.desc));
            }
        }

        [Beebyte.Obfuscator.SkipRename]
        void ShowFirstActiveSkill()
        {
            // Refreshes the hero's skill data first, so the active skill table matches the hero's
            // current level before it is read.
            cachedSelectedHero.UpdateSkillInfo();

            if(cachedSelectedHero.currentHeroActiveSkillTable != null)
            {
                SkillCommonTable skill = cachedSelectedHero.currentHeroActiveSkillTable;
                string levelText = null;

                // Below skill level 4, the tooltip shows the next level and the hero level it
                // needs. The list is indexed by the current skill level, so skill level 2 reads
                // entry 2 as the requirement for level 3. From level 4 up it shows the last-level
                // text.
                if(skill.level < 4)
                {
                    int nextSkillLevel = skill.level + 1;
                    int requiredHeroLevel = ConfigDataTable.instance.changeActiveSkillByHeroLevelList[skill.level];
                    levelText = string.Format(LocalizationTable.instance.GetString(LocalizationType.Skill_NextLevel), nextSkillLevel, requiredHeroLevel);
                }
                else
                {
                    levelText = string.Format(LocalizationTable.instance.GetString(LocalizationType.Skill_LastLevel), skill.level);
                }

                ShowTooltip(string.Format("{0} (Lv{1})\n{2}\n{3}", skill.name, skill.level, skill.desc, levelText));
            }
        }

        [Beebyte.Obfuscator.SkipRename]
        void ShowDefenseSkill()
        {
            if(cachedSelectedHero.currentHeroDefenseSkillTable != null)
            {
                SkillCommonTable skill = cachedSelectedHero.currentHeroDefenseSkillTable;
                ShowTooltip(string.Format("{0} (Lv{1})\n{2}", skill.name, skill.level, skill.desc));
            }
        }

        [Beebyte.Obfuscator.SkipRename]
        void ShowWeaponInfo()
        {
            if(weaponProductTable == null) return;

            // Keeps only the name part before the first backslash and builds the grade text key
            // from "Equip_Lv" plus the grade number. The third line shows attack damage.
            string text = string.Format("{0} ({1})\n{2}",
                weaponProductTable.name.Split('\\')[0],
                LocalizationTable.instance.GetString("Equip_Lv" + weaponProductTable.grade.ToString()),
                string.Format(LocalizationTable.instance.GetString(LocalizationType.ItemInfoWindow_Damage), weaponProductTable.attackDamage));

            ShowTooltip(string.Format("{0}", text));
        }

        [Beebyte.Obfuscator.SkipRename]
        void ShowFirstArmorInfo()
        {
            if(firstArmorProductTable == null) return;

            // Same layout as the weapon tooltip, but the third line shows the armor's hp.
            ShowTooltip(string.Format("{0} ({1})\n{2}",
                firstArmorProductTable.name.Split('\\')[0],
                LocalizationTable.instance.GetString("Equip_Lv" + firstArmorProductTable.grade.ToString()),
                string.Format(LocalizationTable.instance.GetString(LocalizationType.ItemInfoWindow_Hp), firstArmorProductTable.hp)));
        }

        [Beebyte.Obfuscator.SkipRename]
        void ShowSecondArmorInfo()
        {
            if(secondArmorProductTable == null) return;

            ShowTooltip(string.Format("{0} ({1})\n{2}",
                secondArmorProductTable.name.Split('\\')[0],
                LocalizationTable.instance.GetString("Equip_Lv" + secondArmorProductTable.grade.ToString()),
                string.Format(LocalizationTable.instance.GetString(LocalizationType.ItemInfoWindow_Hp), secondArmorProductTable.hp)));
        }

        [Beebyte.Obfuscator.SkipRename]
        void ShowThirdArmorInfo()
        {
            if(thirdArmorProductTable == null) return;

            ShowTooltip(string.Format("{0} ({1})\n{2}",
                thirdArmorProductTable.name.Split('\\')[0],
                LocalizationTable.instance.GetString("Equip_Lv" + thirdArmorProductTable.grade.ToString()),
                string.Format(LocalizationTable.instance.GetString(LocalizationType.ItemInfoWindow_Hp), thirdArmorProductTable.hp)));
        }

        [Beebyte.Obfuscator.SkipRename]
        void ShowWingInfo()
        {
            if(wingEquipmentObject == null) return;

            // The wing's grade and stat text come from HeroWing rather than from the product table
            // fields the other equipment tooltips use.
            string text = string.Format("{0} ({1})\n{2}",
                wingEquipmentObject.heroEquipmentProductTable.name.Split('\\')[0],
                LocalizationTable.instance.GetString("Equip_Lv" + HeroWing.GetGrade(wingEquipmentObject).ToString()),
                HeroWing.GetLocalizedStatText(wingEquipmentObject));

            ShowTooltip(string.Format("{0}", text));
        }
        #endregion

        #region Button handlers
        /// <summary>
        /// Only time-limited growth heroes can fail this check. When their server-time remainder is
        /// zero or less, it shows the expiry message and returns false. Null and other heroes pass.
        /// </summary>
        bool CheckTermGrowthHero(HeroObject heroObject)
        {
            if(heroObject != null && heroObject.isOnlyTermGrowthHeroType)
            {
                long remainingTime = JWWW.instance.serverTimestamp.GetRemainingTime(heroObject.term_end_ts);

                if(remainingTime <= 0L)
                {
                    NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_ExpireHero1), 5f);
                    return false;
                }
            }

            return true;
        }

        public void OnClickManageListButton(ManageListButtonMsgHandler msgHandler)
        {
            // Clicking the row of the hero already selected does nothing, so no sound plays and
            // nothing refreshes.
            if(cachedSelectedHero.id == msgHandler.buttonHeroObject.id) return;

            _currListButtonMsgHandler = msgHandler;

            // Clears the highlight on every tracked row, then highlights the clicked row, so only
            // one row is lit at a time.
            for(int i = 0; i < _btnHandlerList.Count; i++)
            {
                _btnHandlerList[i].GetComponent<HeroListComponent>().selectedEffectGo.SetActive(false);
            }

            _currListButtonMsgHandler.GetComponent<HeroListComponent>().selectedEffectGo.SetActive(true);

            targetInfoComponent.SetInfoSummaryUI(msgHandler.buttonHeroObject.id, false);
            // Stores the clicked id in the shared argument object so that the selection is kept
            // with it.
            _initArguments.selectedHeroObjectId = msgHandler.buttonHeroObject.id;

            // The first click on a new hero clears its new flag and badge. That also moves it out
            // of the new-first group the next time the list is sorted.
            if(msgHandler.buttonHeroObject.isNewHero)
            {
                msgHandler.buttonHeroObject.isNewHero = false;
                msgHandler.heroListComponent.newOrPlacedSprite.gameObject.SetActive(false);
            }

            if(Settings.instance.sound)
                AudioController.Play("BgSelect");
        }

        [Beebyte.Obfuscator.SkipRename]
        void OnClickEnhanceButton()
        {
            if(cachedSelectedHero == null || _heroObjectList == null) return;

            // Reads the hero's state from the stored player data rather than from the cached
            // object. A hero in the HERO_SHIP state is refused.
            if(RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.heroData.GetHeroObjectByHeroID(cachedSelectedHero.id).state == HeroState.HERO_SHIP)
            {
                NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_CantSelectHero), 5f);
                return;
            }

            if(!CheckTermGrowthHero(cachedSelectedHero)) return;

            List<HeroObject> otherHeroList = new List<HeroObject>();

            foreach(var heroObject in _heroObjectList)
            {
                if(cachedSelectedHero.id != heroObject.id)
                    otherHeroList.Add(heroObject);
            }

            // Transcending is checked before the max-level check. A transcendable hero opens the
            // transcend window whatever its level, and only the other heroes are blocked at max
            // level.
            if(HeroTranscend.CanTranscendHero(cachedSelectedHero))
            {
                HeroTranscendWindow.InitArguments transcendArguments = new HeroTranscendWindow.InitArguments();
                transcendArguments.selectedHero = cachedSelectedHero;
                WindowManager.instance.PushWindow<HeroTranscendWindow>(transcendArguments, true);
            }
            else
            {
                if(cachedSelectedHero.isMaxLevel)
                {
                    NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_CannotEnhance), 5f);
                    return;
                }

                HeroEnhanceWindow.InitArguments enhanceArguments = new HeroEnhanceWindow.InitArguments();
                enhanceArguments.targetHeroObjectId = cachedSelectedHero.id;
                WindowManager.instance.PushWindow<HeroEnhanceWindow>(enhanceArguments, true);
            }
        }

        [Beebyte.Obfuscator.SkipRename]
        void OnClickCombineButton()
        {
            if(cachedSelectedHero == null || _heroObjectList == null) return;

            // Checks run in this order: grade 7 or higher, HERO_SHIP state, below the max level
            // for its grade, then no evolve target. The first check that fails shows its message
            // and stops.
            if(cachedSelectedHero.heroProductTable.grade >= 7)
            {
                NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_MaxGradeHero), 5f);
                return;
            }

            if(RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.heroData.GetHeroObjectByHeroID(cachedSelectedHero.id).state == HeroState.HERO_SHIP)
            {
                NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_CantSelectHero), 5f);
                return;
            }

            if(cachedSelectedHero.heroProductTable.level < HeroTable.instance.GetHeroMaxLevel(cachedSelectedHero.heroProductTable.grade))
            {
                NguiController.instance.SystemMessage(string.Format(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_HeroEvolutionUnable), cachedSelectedHero.maxLevel), 5f);
                return;
            }

            // An evolve target that is empty, or the literal text "null", counts as having no
            // evolution.
            if(string.IsNullOrEmpty(cachedSelectedHero.heroProductTable.heroTypeInfoTable.evolveHero) || cachedSelectedHero.heroProductTable.heroTypeInfoTable.evolveHero == "null")
            {
                NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_NoEvolution), 5f);
                return;
            }

            HeroCombineWindow.InitArguments combineArguments = new HeroCombineWindow.InitArguments();
            combineArguments.selectedHero = cachedSelectedHero;

            HeroProductTable evolveProductTable = HeroTable.instance.GetEvolveHeroProductTable(cachedSelectedHero.heroProductTable.heroType);

            // When the evolved form reaches grade 7 or higher, the evolution window opens instead
            // of the combine window, with the same arguments.
            if(evolveProductTable.grade >= 7)
                WindowManager.instance.PushWindow<HeroEvolutionWindow>(combineArguments, true);
            else
                WindowManager.instance.PushWindow<HeroCombineWindow>(combineArguments, true);
        }

        [Beebyte.Obfuscator.SkipRename]
        void OnClickRenewalButton()
        {
            if(!CheckTermGrowthHero(cachedSelectedHero)) return;

            // Opens the purchase popup for extending a growth hero and passes the hero id as the
            // argument that RenewalCallback receives.
            PopupHelper.instance.PurchaseTermGrowthHero(cachedSelectedHero, RenewalCallback, cachedSelectedHero.id);
        }

        /// <summary>
        /// Copies the renewal count and end timestamp from the stored hero record into the cached
        /// selected hero, so Update's countdown uses the new end time. A null argument changes
        /// nothing.
        /// </summary>
        void RenewalCallback(object arg)
        {
            if(arg == null) return;

            string heroObjectId = (string)arg;
            HeroObject renewedHero = RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.heroData.GetHeroObjectByHeroID(heroObjectId);

            if(renewedHero != null)
            {
                cachedSelectedHero.termRenewalCount = renewedHero.termRenewalCount;
                cachedSelectedHero.term_end_ts = renewedHero.term_end_ts;
            }
        }

        [Beebyte.Obfuscator.SkipRename]
        void OnClickSell()
        {
            HeroData heroData = RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.heroData;

            // Selling is allowed when the mission shop setting is on or the player owns more than
            // one hero. The count includes time-limited heroes, because it reads the full
            // collection.
            if(Settings.instance.renriVoSettings.showMissionShop || heroData.heroObjects.Count() > 1)
                SellPopup();
            else
                NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.HeroManageWindow_SellHero), 5f);
        }

        [Beebyte.Obfuscator.SkipRename]
        void OnClickEquipmentManage()
        {
            HeroData heroData = RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.heroData;

            // Limited and time-limited heroes are refused first, then heroes in the HERO_SHIP
            // state, then expired growth heroes, each with its own message.
            if(heroData.GetHeroObjectByHeroID(cachedSelectedHero.id).isLimited || heroData.GetHeroObjectByHeroID(cachedSelectedHero.id).isOnlyTermHeroType)
            {
                NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_CannotEquipment), 5f);
                return;
            }

            if(heroData.GetHeroObjectByHeroID(cachedSelectedHero.id).state == HeroState.HERO_SHIP)
            {
                NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_CantSelectHero), 5f);
                return;
            }

            if(cachedSelectedHero.isOnlyTermGrowthHeroType)
            {
                long remainingTime = JWWW.instance.serverTimestamp.GetRemainingTime(cachedSelectedHero.term_end_ts);

                if(remainingTime <= 0L)
                {
                    NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_ExpireHero1), 5f);
                    return;
                }
            }

            WindowManager.instance.PushWindow<HeroEquipmentManageWindow>(cachedSelectedHero, true);
        }

        [Beebyte.Obfuscator.SkipRename]
        void OnClickHeroEvolutionTree()
        {
            // Only grade exactly 7 counts as the end of the evolution path here.
            if(cachedSelectedHero.heroProductTable.grade == 7)
            {
                NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_HeroPathEnd), 5f);
                return;
            }

            WindowManager.instance.PushWindow<HeroEvolutionTreeWindow>(cachedSelectedHero, true);
        }

        [Beebyte.Obfuscator.SkipRename]
        void OnClickCloseButton()
        {
            WindowManager.instance.PopWindow(null);
        }

        [Beebyte.Obfuscator.SkipRename]
        void OnClickShowListButton()
        {
            // For a growth hero, the toggle only swaps the list with the growth info panel and
            // keeps the info component.
            _showHeroList = !_showHeroList;

            if(cachedSelectedHero != null && cachedSelectedHero.isOnlyTermGrowthHeroType)
            {
                heroListGo.SetActive(_showHeroList);
                termGrowthHeroInfoGo.SetActive(!_showHeroList);
            }
            else
            {
                _initArguments.isWindowWithList = _showHeroList;

                // Moves the existing hero model under the other layout's model anchor and resets
                // its position, so the model is reused rather than rebuilt when the layout
                // switches.
                if(targetInfoComponent.heroModel.transform.childCount > 0)
                {
                    Transform model = targetInfoComponent.heroModel.transform.GetChild(0);
                    targetInfoComponent = _showHeroList ? infoWithList : infoWithoutList;
                    model.parent = targetInfoComponent.heroModel.transform;
                    model.localPosition = Vector3.zero;
                }

                infoWithList.gameObject.SetActive(_showHeroList);
                infoWithoutList.gameObject.SetActive(!_showHeroList);
                heroListGo.SetActive(_showHeroList);

                targetInfoComponent.Init();
                targetInfoComponent.SetInfoSummaryUI(cachedSelectedHero.id, false);

                // Refreshes this window's panel after both layouts have changed visibility.
                GetComponent<UIPanel>().Refresh();
            }
        }

        [Beebyte.Obfuscator.SkipRename]
        void MoveToFirst()
        {
            // Scrolls the list to its start. A drag amount of 1 in MoveToLast scrolls it to its
            // end.
            heroListDraggablePanel.SetDragAmount(0f, 0f, false);
        }

        [Beebyte.Obfuscator.SkipRename]
        void MoveToLast()
        {
            heroListDraggablePanel.SetDragAmount(1f, 0f, false);
        }

        public void NextHeroAltarWindow()
        {
            WindowManager.instance.PushWindow<HeroSummonWindow>(null, true);
        }

        /// <summary>
        /// Both background arrows open the summon window, so they behave the same.
        /// </summary>
        [Beebyte.Obfuscator.SkipRename]
        public void BeforeBgObject()
        {
            NextHeroAltarWindow();
        }

        [Beebyte.Obfuscator.SkipRename]
        public void NextBgObject()
        {
            NextHeroAltarWindow();
        }
        #endregion

        #region Sell
        public void SellPopup()
        {
            TwoButtonPopup.InitArguments popupArguments = new TwoButtonPopup.InitArguments();
            popupArguments.titleText = LocalizationTable.instance.GetString(LocalizationType.SellPopup_Title);
            // The description is formatted with the hero's name and its sell price in nectar.
            // Confirm handles the first button and SellCancel the second.
            popupArguments.descText = string.Format(LocalizationTable.instance.GetString(LocalizationType.SellPopup_Desc), cachedSelectedHero.heroName, cachedSelectedHero.heroProductTable.sellPriceNectar.ToString());
            popupArguments.resourceType = BasePopup.ResourceType.NONE;
            popupArguments.firstButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Confirm);
            popupArguments.firstButtonClickHandler = Confirm;
            popupArguments.secondButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Cancel);
            popupArguments.secondButtonClickHandler = SellCancel;

            PopupManager.instance.Enqueue<TwoButtonPopup>(popupArguments, BasePopup.PopupType.NORMAL);
        }

        void Confirm(object arg)
        {
            HeroData heroData = RenriVo.Controller.Main.instance.myPlayerDataManager.playerData.heroData;

            // The popup is dequeued and the sale logged while cachedSelectedHero still refers to
            // the sold hero. Only then is the hero sold, its model destroyed and the reference
            // cleared.
            PopupManager.instance.Dequeue();
            NetworkManager.instance.RequestActionLogHero(cachedSelectedHero, ActionLogType.HERO_SELL);

            heroData.Sell(cachedSelectedHero.id);
            cachedSelectedHero.DestroyHeroGo();
            cachedSelectedHero = null;

            // Init runs again with no selected id and the list shown, so the first hero in sort
            // order becomes the new selection.
            InitArguments initArguments = new InitArguments();
            initArguments.selectedHeroObjectId = null;
            initArguments.isWindowWithList = true;
            Init(initArguments);
        }

        void SellCancel(object arg)
        {
            PopupManager.instance.Dequeue();
        }
        #endregion

        #region Unity methods
        protected override void Update()
        {
            // Runs every frame. With no selected hero, for example after a sale that emptied the
            // list, it does nothing.
            if(cachedSelectedHero == null) return;

            if(cachedSelectedHero.isOnlyTermGrowthHeroType)
            {
                if(!termGrowthHeroTimeGo.activeSelf)
                    termGrowthHeroTimeGo.SetActive(true);

                long remainingTime = JWWW.instance.serverTimestamp.GetRemainingTime(cachedSelectedHero.term_end_ts);

                // Shows the short remaining-time text while time is left. Once expired, it formats
                // the same label with 0.
                if(remainingTime > 0L)
                    termHeroRemainingTimeLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.DeployHeroWindow_CheckTime), JWWW.instance.serverTimestamp.GetRemainingTimeToShortString(Math.Max(0L, remainingTime), false));
                else
                    termHeroRemainingTimeLabel.text = string.Format(LocalizationTable.instance.GetString(LocalizationType.DeployHeroWindow_CheckTime), 0);
            }
            else if(termGrowthHeroTimeGo.activeSelf)
            {
                termGrowthHeroTimeGo.SetActive(false);
            }
        }
        #endregion

        public void DestroyUIHero()
        {
            // Only destroys a model when a hero is selected. Close relies on this when nothing was
            // ever selected.
            if(cachedSelectedHero != null) cachedSelectedHero.DestroyHeroGo();
        }

        /// <summary>
        /// Arguments for Init. A null id selects the first hero in sort order, and isWindowWithList
        /// picks the layout unless the hero is a growth hero, which always uses the list-style
        /// layout.
        /// </summary>
        public class InitArguments
        {
            public string selectedHeroObjectId;
            public bool isWindowWithList;
        }
    }
}
