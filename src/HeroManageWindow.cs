/*
 * Shows the player's heroes as a scrollable list beside an info panel for one selected hero, and
 * routes the panel's buttons to other windows. Init reads hero data, lets SetHeroList build a
 * sorted copy and its list items, then picks the selection and ticks its item. List clicks go
 * through OnClickManageListButton, and Update polls hero combine states every frame to swap in the
 * combine summaries. The shared state is cachedSelectedHero, _currListButtonMsgHandler,
 * _btnHandlerList and targetInfoComponent. A confirmed sale re-runs Init with no hero id so the
 * list and selection are rebuilt.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using Player.Hero;
using RenriVo.Base;

public class HeroManageWindow : BaseWindow
{
    /// <summary>
    /// Passed to Init. The window keeps this same object and writes the current selection id and
    /// list visibility back into it, so it always reflects what is on screen.
    /// </summary>
    public class InitArguments
    {
        public string selectedHeroObjectId;
        public bool isWindowWithList;
    }
    //static variables and constants
    public const int MAX_COUNT = 1;

    /// <summary>
    /// Kept from Init so OnClickManageListButton and OnClickShowListButton can write state back
    /// into it.
    /// </summary>
    InitArguments _initArguments;

    /// <summary>
    /// The hero whose details are shown. Init sets it, the combine summaries replace it, and
    /// Confirm clears it to null before re-running Init. Most click handlers dereference it without
    /// a null check.
    /// </summary>
    public Player.Hero.HeroObject cachedSelectedHero = null;
    /// <summary>
    /// Holds the selection that a combine summary replaced.
    /// </summary>
    public Player.Hero.HeroObject cachedPrevHero = null;

    /// <summary>
    /// Sorted copy built by SetHeroList. OnItemChangeHandler indexes into it by list position, so
    /// its order must match the grid's order.
    /// </summary>
    List<Player.Hero.HeroObject> _heroObjectList = new List<Player.Hero.HeroObject>();
    /// <summary>
    /// Handlers for the list items actually instantiated, at most one per visible grid slot. Init,
    /// Update and the click handlers scan it.
    /// </summary>
    List<ManageListButtonMsgHandler> _btnHandlerList = new List<ManageListButtonMsgHandler>();

    //UI GameObjects
    public GameObject heroListGo;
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

    public Transform heroModel;
    public GameObject heroListComponentPrefab;
    public UIPanel heroListPanel;
    public UIDraggablePanel heroListDraggablePanel;
    public UICircularContents heroListGrid;

    /// <summary>
    /// Whichever of infoWithList or infoWithoutList is active. Every info update goes through it,
    /// so it must be switched together with the panels' active state.
    /// </summary>
    HeroManageInfoComponent targetInfoComponent;
    
    /// <summary>
    /// Init resets all four to null, and each Show…Info tooltip method does nothing while its table
    /// is null.
    /// </summary>
    public HeroEquipmentProductTable weaponProductTable;
    public HeroEquipmentProductTable firstArmorProductTable;
    public HeroEquipmentProductTable secondArmorProductTable;
    public HeroEquipmentProductTable thirdArmorProductTable;

    /// <summary>
    /// Looked up from the selected hero's type at the end of Init.
    /// </summary>
    public HeroTypeInfoTable heroTypeInfoTable;

    /// <summary>
    /// Handler of the list item currently selected. Init sets it to the item matching the selected
    /// hero, and clicks replace it. The combine buttons read it without a null check.
    /// </summary>
    ManageListButtonMsgHandler _currListButtonMsgHandler;
    /// <summary>
    /// Mirrors InitArguments.isWindowWithList and is flipped by OnClickShowListButton.
    /// </summary>
    bool _showHeroList;

    public override void Init(object windowInitArg)
    {
        base.Init(windowInitArg);
        // Any other argument type runs only the base Init and leaves this window's state as it
        // was.
        if(!(windowInitArg is InitArguments))
        {
            return;
        }
        _initArguments = windowInitArg as InitArguments;
        // The new-equipment marker depends only on whether the key exists, not on its value, and
        // is set on both panels.
        if (PlayerPrefs.HasKey("NewEquipment") == true)
        {
            heroEquipmentNewGoWithList.SetActive(true);
            heroEquipmentNewGoWithoutList.SetActive(true);
        }
        else
        {
            heroEquipmentNewGoWithList.SetActive(false);
            heroEquipmentNewGoWithoutList.SetActive(false);
        }

        InitArguments initArg = (InitArguments)windowInitArg;

        HeroData heroData = Main.instance.myPlayerDataManager.playerData.heroData;
        cachedSelectedHero = heroData.GetHeroObjectByHeroID(initArg.selectedHeroObjectId);

        // The with-list and without-list layouts each have their own info component; only the
        // chosen one is updated from here on.
        targetInfoComponent = initArg.isWindowWithList ? infoWithList : infoWithoutList;
        _showHeroList = initArg.isWindowWithList;
        
        // SetHeroList only appends to _btnHandlerList, so clearing it here keeps handlers of
        // destroyed items from a previous Init (for example before a sale's re-init) out of the
        // scans.
        _heroObjectList.Clear ();
        _btnHandlerList.Clear ();

        weaponProductTable = firstArmorProductTable = secondArmorProductTable = thirdArmorProductTable = null;
        // Returns the list to its starting scroll position; the clip range is NGUI's centre x,
        // centre y, width and height.
        heroListPanel.transform.localPosition = new Vector3(0, 0, 0);
        heroListPanel.clipRange = new Vector4(-5, 0, 840, 240);

        int maxHeroCount = heroData.heroSlotCount;
        // Example: 10 slots with 3 free gives 7 heroes, shown as "(7/10)".
        int currHeroCount = maxHeroCount - heroData.availableSpace;
        
        HeroNumberLabel.text = string.Format("({0}/{1})", currHeroCount, maxHeroCount);

        // With no hero collection the panels are left as they were and nothing is selected.
        if (heroData.heroObjects != null)
        {
            SetHeroList();
            
            infoWithList.gameObject.SetActive(_showHeroList);
            infoWithoutList.gameObject.SetActive(!_showHeroList);
            heroListGo.SetActive(_showHeroList);

            // With no hero id given, as after a sale, the first hero of the sorted list is
            // selected. An empty list ends Init here with no hero selected.
            if (cachedSelectedHero == null)
            {
                if (_heroObjectList.Count == 0)
                {
                    return;
                }
                cachedSelectedHero = _heroObjectList.ElementAt(0);
                // Init must run on the info component before ChangeHero and SetHeroMiniInfo fill
                // it for the chosen hero.
                targetInfoComponent.Init();
                targetInfoComponent.ChangeHero(cachedSelectedHero.id);
                targetInfoComponent.SetHeroMiniInfo(cachedSelectedHero.id);
            }
            else
            {
                targetInfoComponent.Init();
                targetInfoComponent.ChangeHero(cachedSelectedHero.id);
                targetInfoComponent.SetHeroMiniInfo(cachedSelectedHero.id);
            }

            // Only items built for the visible slots are searched, so a selection outside them
            // ticks nothing and leaves _currListButtonMsgHandler unchanged. An item without a hero
            // ends Init early and skips the type-table lookup.
            for (int i = 0; i < _btnHandlerList.Count; i++)
            {
                HeroObject targetObject = _btnHandlerList[i].buttonHeroObject;

                if (targetObject == null)
                {
                    return;
                }

                if (targetObject.id == cachedSelectedHero.id)
                {
                    _btnHandlerList[i].heroListComponent.checkboxGo.GetComponent<UICheckbox>().isChecked = true;
                    _btnHandlerList[i].heroListComponent.selectedEffectGo.SetActive(true);

                    _currListButtonMsgHandler = _btnHandlerList[i];
                    break;
                }
            }

            // Resolved from the final selection, which at this point is never null.
            heroTypeInfoTable = HeroTable.instance.GetHeroTypeInfoTable(cachedSelectedHero.heroProductTable.heroType);
        }
        else
        {
            return;
        }
    }

    /// <summary>
    /// After the base close, the hero temple building is refreshed, the selected hero's model is
    /// destroyed and the tooltip is given null text.
    /// </summary>
    public override void Close ()
    {
        base.Close ();
        Main.instance.buildController.RefreshHeroTemple ();
        DestroyUIHero();
        ShowTooltip(null);
    }

    /// <summary>
    /// Clears the grid, restores the normal info summary, copies and sorts the player's heroes,
    /// builds items for the visible slots only, and hands the rest to the grid's recycling
    /// callback.
    /// </summary>
    public void SetHeroList ()
    {
        RenriVoUtility.DeleteChildObject (heroListGrid.gameObject, true);

        heroInfoSummaryGo.SetActive (true);
        heroCombineSummaryGo.SetActive (false);
        heroCombineDoneSummaryGo.SetActive (false);

        HeroData heroData = Main.instance.myPlayerDataManager.playerData.heroData;
        _heroObjectList = new List<HeroObject>(heroData.heroObjects);
        // The first parameter is named cmp2. Heroes flagged new come first; otherwise cmp1 (the
        // second) is compared against cmp2, which sorts by descending grade, then descending
        // level. Example: first grade 3, second grade 5 gives 5.CompareTo(3) = 1, so the grade 5
        // hero is placed first.
        _heroObjectList.Sort((HeroObject cmp2, HeroObject cmp1) =>
        {
            if(cmp1.isNewHero ^ cmp2.isNewHero)
            {
                if(cmp1.isNewHero)
                    return 1;
                if(cmp2.isNewHero)
                    return -1;
            }
            HeroProductTable p1 = cmp1.heroProductTable;
            HeroProductTable p2 = cmp2.heroProductTable;
            if(p1.grade == p2.grade)
            {
                return p1.level.CompareTo(p2.level);
            }
            return p1.grade.CompareTo(p2.grade);
        } );

        // Example: 12 heroes with 8 visible slots builds 8 items and shows the move buttons. 5
        // heroes builds 5 items and hides them.
        int maxCount = heroListGrid.GetMaxObjectCountIndPanel ();
        if (_heroObjectList.Count > maxCount)
        {
            moveButtons.SetActive (true);
        }
        else
        {
            maxCount = _heroObjectList.Count;
            moveButtons.SetActive (false);
        }

        for (int i = 0; i < maxCount; i++)
        {
            HeroObject heroObject = _heroObjectList[i];
            GameObject newInst = (GameObject)GameObject.Instantiate (heroListComponentPrefab);
            ManageListButtonMsgHandler handler = newInst.AddComponent<ManageListButtonMsgHandler> ();

            // A null handler stops the build at this item, so the grid callback and the
            // arrangement below are not set either.
            if (handler == null)
            {
                return;
            }

            newInst.transform.parent = heroListGrid.transform;
            newInst.transform.localScale = Vector3.one;
            newInst.transform.localPosition = Vector3.zero;
            // Item name is grade, underscore and two-digit level; grade 3 level 7 gives "3_07".
            newInst.gameObject.name = heroObject.heroProductTable.grade+"_" + heroObject.heroProductTable.level.ToString ("D2");

            // Items whose handler rejects the hero are destroyed and never tracked.
            if (handler.Init(heroObject, heroListGrid, ManageListButtonMsgHandler.ButtonType.NormalListButton, cachedSelectedHero))
            {
                _btnHandlerList.Add (handler);
            }
            else
            {
                GameObject.Destroy (newInst);
                newInst = null;
            }
        }

        // The callback is registered before arranging, and the arrangement is given the full hero
        // count so the grid can reuse the built items for positions past the visible ones.
        heroListGrid.onItemChangeHandler = OnItemChangeHandler;

        heroListGrid.ArrangeChildObjects(_heroObjectList.Count);
    }

    /// <summary>
    /// Makes the combining hero the selection, shows the combine summary with one grade star per
    /// grade and the time left, and points the info panel at that hero.
    /// </summary>
    void SetCombineSummaryUI (HeroObject combinedHeroObject)
    {
        cachedPrevHero = cachedSelectedHero;
        cachedSelectedHero = combinedHeroObject;

        heroInfoSummaryGo.SetActive (false);
        heroCombineSummaryGo.SetActive (true);
        heroCombineDoneSummaryGo.SetActive (false);
        
        int currGrade = combinedHeroObject.heroProductTable.grade;
        // Only the first currGrade children are turned on, and none are turned off here, so the
        // grid needs at least that many children.
        for (int i=0;i<currGrade;i++)
        {
            heroGradeGrid.transform.GetChild (i).gameObject.SetActive (true);
        }
        // Shifts the grid left 24 units per star beyond the first; grade 3 gives x = -48.
        heroGradeGrid.transform.localPosition = new Vector3(-24 * (currGrade - 1), 0, 0);
        heroGradeGrid.repositionNow = true;

        // Remaining time runs from the server clock to the hero's combine completion time.
        long remainingTimestamp = JWWW.instance.serverTimestamp.GetRemainingTime (combinedHeroObject.heroCombineCompleteTime);
        timeLeftLabel.text = JWWW.instance.serverTimestamp.GetRemainingTimeToString (remainingTimestamp);

        targetInfoComponent.ChangeHero(combinedHeroObject.id);
    }

    /// <summary>
    /// Same as SetCombineSummaryUI for a finished combine, using its own star grid and showing no
    /// timer.
    /// </summary>
    void SetCombineDoneSummaryUI (HeroObject combineDoneHeroObject)
    {
        cachedPrevHero = cachedSelectedHero;
        cachedSelectedHero = combineDoneHeroObject;

        heroInfoSummaryGo.SetActive (false);
        heroCombineSummaryGo.SetActive (false);
        heroCombineDoneSummaryGo.SetActive (true);

        int currGrade = combineDoneHeroObject.heroProductTable.grade;
        for (int i=0;i<currGrade;i++)
        {
            combineDoneGradeGrid.transform.GetChild (i).gameObject.SetActive (true);
        }
        combineDoneGradeGrid.transform.localPosition = new Vector3(-24 * (currGrade - 1), 0, 0);
        combineDoneGradeGrid.repositionNow = true;

        targetInfoComponent.ChangeHero(combineDoneHeroObject.id);
    }

    /// <summary>
    /// Scans the whole list without stopping early and reports whether any hero is finished
    /// combining and on standby.
    /// </summary>
    bool CombineCompleteRemain()
    {
        bool retVal = false;

        for (int i = 0; i < _heroObjectList.Count; i++)
        {
            if (_heroObjectList[i].state == HeroState.COMBINE_COMPLETE_AND_STANDBY)
            {
                retVal = true;
            }
        }

        return retVal;
    }

    /// <summary>
    /// Every tooltip in this window is anchored at its top-left; Close passes null to it.
    /// </summary>
    void ShowTooltip(string tooltipText)
    {    
        Tooltip.ShowTooltip (tooltipText, Tooltip.TooltipPivot.TOP_LEFT);
    }

    /// <summary>
    /// Shows the passive skill's name, level and description, or nothing if the hero has no passive
    /// skill table.
    /// </summary>
    void ShowPassiveSkill ()
    {
        if (cachedSelectedHero.currentHeroPassiveSkillTable != null)
        {
            Player.Skill.SkillCommonTable playerPassiveSkill = cachedSelectedHero.currentHeroPassiveSkillTable;
            string skillName = playerPassiveSkill.name;
            int level = playerPassiveSkill.level;
            string levelDesc = playerPassiveSkill.desc;
          
            ShowTooltip (string.Format ("{0} (Lv{1})\n{2}", skillName, level, levelDesc));
        }
    }

    void ShowFirstActiveSkill ()
    {
        // Refreshes the hero's skill tables first so the tooltip reflects the current active
        // skill.
        cachedSelectedHero.UpdateSkillInfo ();
        if (cachedSelectedHero.currentHeroActiveSkillTable != null)
        {
            Player.Skill.SkillCommonTable playerActiveSkill = cachedSelectedHero.currentHeroActiveSkillTable;
            string skillName = playerActiveSkill.name;
            int level = playerActiveSkill.level;
            string levelDesc = playerActiveSkill.desc;
            string skillEndDesc;
            // Below level 4 a next-level line is added, using the config list indexed by the
            // current level. Level 2 shows level 3 with changeActiveSkillByHeroLevelList[2]. Level
            // 4 and up use the last-level text instead.
            if (playerActiveSkill.level < 4)
            {
                int nextSkillLevel = playerActiveSkill.level + 1;
                int nextLevelChanged = ConfigDataTable.instance.changeActiveSkillByHeroLevelList [playerActiveSkill.level];

                skillEndDesc = string.Format (LocalizationSystem.LocalizationTable.instance.GetString (LocalizationSystem.LocalizationType.Skill_NextLevel), nextSkillLevel, nextLevelChanged);
            } else
            {
                skillEndDesc = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Skill_LastLevel), playerActiveSkill.level);
            }

            ShowTooltip (string.Format ("{0} (Lv{1})\n{2}\n{3}", skillName, level, levelDesc, skillEndDesc));
        }
    }

    void ShowWeaponInfo ()
    {
        if (weaponProductTable != null)
        {
            // Only the part of the name before the first backslash is shown. The grade text comes
            // from a key such as "Equip_Lv3", followed by a localized damage line.
            string text = string.Format ("{0} ({1})\n{2}", (weaponProductTable.name.Split('\\'))[0],
                LocalizationSystem.LocalizationTable.instance.GetString("Equip_Lv" + weaponProductTable.grade.ToString()),
                                         string.Format (LocalizationSystem.LocalizationTable.instance.GetString (LocalizationSystem.LocalizationType.ItemInfoWindow_Damage), weaponProductTable.attackDamage)
            );
            ShowTooltip (string.Format ("{0}", text));
        }
    }
    
    /// <summary>
    /// Same layout as the weapon tooltip, with a localized HP line in place of damage.
    /// </summary>
    void ShowFirstArmorInfo ()
    {
        if (firstArmorProductTable != null)
        {
            ShowTooltip (string.Format ("{0} ({1})\n{2}", (firstArmorProductTable.name.Split ('\\'))[0], 
                LocalizationSystem.LocalizationTable.instance.GetString ("Equip_Lv" + firstArmorProductTable.grade.ToString ()),
                                        string.Format (LocalizationSystem.LocalizationTable.instance.GetString (LocalizationSystem.LocalizationType.ItemInfoWindow_Hp), firstArmorProductTable.hp)
            ));
        }
    }

    /// <summary>
    /// Same as ShowFirstArmorInfo for the second armor slot.
    /// </summary>
    void ShowSecondArmorInfo ()
    {
        if (secondArmorProductTable != null)
        {
            ShowTooltip (string.Format ("{0} ({1})\n{2}", (secondArmorProductTable.name.Split ('\\'))[0], 
                LocalizationSystem.LocalizationTable.instance.GetString ("Equip_Lv" + secondArmorProductTable.grade.ToString ()),
                                        string.Format (LocalizationSystem.LocalizationTable.instance.GetString (LocalizationSystem.LocalizationType.ItemInfoWindow_Hp), secondArmorProductTable.hp)
            ));
        }
    }

    /// <summary>
    /// Same as ShowFirstArmorInfo for the third armor slot.
    /// </summary>
    void ShowThirdArmorInfo ()
    {
        if (thirdArmorProductTable != null)
        {
            ShowTooltip (string.Format ("{0} ({1})\n{2}", (thirdArmorProductTable.name.Split ('\\'))[0], 
                LocalizationSystem.LocalizationTable.instance.GetString ("Equip_Lv" + thirdArmorProductTable.grade.ToString ()),
                                        string.Format (LocalizationSystem.LocalizationTable.instance.GetString (LocalizationSystem.LocalizationType.ItemInfoWindow_Hp), thirdArmorProductTable.hp)
            ));
        }
    }

    public void OnClickManageListButton (ManageListButtonMsgHandler msgHandler)
    {
        // Clicking the hero already held in cachedSelectedHero does nothing, not even the sound.
        if(cachedSelectedHero.id == msgHandler.buttonHeroObject.id)
        {
            return;
        }
        
        _currListButtonMsgHandler = msgHandler;

        // Combine items open the summary matching their state; in any other state only the current
        // handler changes.
        if (msgHandler.buttonType == ManageListButtonMsgHandler.ButtonType.CombineListButton)
        {
            if (msgHandler.buttonHeroObject.state == HeroState.COMBINING)
            {
                SetCombineSummaryUI (msgHandler.buttonHeroObject);
            }
            else if (msgHandler.buttonHeroObject.state == HeroState.COMBINE_COMPLETE_AND_STANDBY)
            {
                SetCombineDoneSummaryUI (msgHandler.buttonHeroObject);
            }
        }
        else if (msgHandler.buttonType == ManageListButtonMsgHandler.ButtonType.NormalListButton)
        {
            // All highlights are cleared before the clicked item's is set, so exactly one tracked
            // item shows as selected.
            for (int i = 0; i < _btnHandlerList.Count; i++)
            {
                _btnHandlerList[i].GetComponent<HeroListComponent>().selectedEffectGo.SetActive (false);
            }
            _currListButtonMsgHandler.GetComponent<HeroListComponent>().selectedEffectGo.SetActive(true);
            
            targetInfoComponent.SetInfoSummaryUI (msgHandler.buttonHeroObject.id);

            // Written back so a later re-init or list toggle keeps this hero.
            _initArguments.selectedHeroObjectId = msgHandler.buttonHeroObject.id;

            // Viewing a new hero clears its new flag and badge; the next SetHeroList then sorts it
            // with the other heroes.
            if (msgHandler.buttonHeroObject.isNewHero) {
                msgHandler.buttonHeroObject.isNewHero = false;
                msgHandler.heroListComponent.newOrPlacedSprite.gameObject.SetActive (false);
            }
        }

        // Plays only when sound is enabled and the clip id is registered.
        if (Settings.instance.sound && AudioController.IsValidAudioID ("BgSelect"))
        {
            AudioController.Play ("BgSelect");
        }
    }

    void OnClickEnhanceButton ()
    {
        if (cachedSelectedHero == null || _heroObjectList == null)
        {
            return;
        }

        // Maxed heroes get a system message instead of the enhance window.
        if (cachedSelectedHero.isMaxLevel)
        {
            NguiController.instance.SystemMessage (LocalizationSystem.LocalizationTable.instance.GetString (LocalizationSystem.LocalizationType.SystemMessage_CannotEnhance), 5);
            return;
        }
        
        HeroEnhanceWindow.InitArguments initArg = new HeroEnhanceWindow.InitArguments ();
        initArg.targetHeroObjectId = cachedSelectedHero.id;
        WindowManager.instance.PushWindow<HeroEnhanceWindow> (initArg, true);
    }

    void OnClickCombineButton ()
    {
        if (cachedSelectedHero == null || _heroObjectList == null)
        {
            return;
        }

        // Checks run in order: grade 6 or above, level below the hero's max level, then no
        // evolution target. Grade 3 at level 20 with max level 30 shows the evolution-unable
        // message with 30.
        if (cachedSelectedHero.heroProductTable.grade >= 6)
        {
            NguiController.instance.SystemMessage (LocalizationSystem.LocalizationTable.instance.GetString (LocalizationSystem.LocalizationType.SystemMessage_MaxGradeHero), 5);
            return;
        }
    
        if(cachedSelectedHero.heroProductTable.level < cachedSelectedHero.maxLevel)
        {
            NguiController.instance.SystemMessage(string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SystemMessage_HeroEvolutionUnable), cachedSelectedHero.maxLevel), 5);
            return;
        }

        // Both an empty value and the literal text "null" count as no evolution target.
        if (string.IsNullOrEmpty (cachedSelectedHero.heroProductTable.heroTypeInfoTable.evolveHero) || cachedSelectedHero.heroProductTable.heroTypeInfoTable.evolveHero == "null")
        {
            NguiController.instance.SystemMessage (LocalizationSystem.LocalizationTable.instance.GetString (LocalizationSystem.LocalizationType.SystemMessage_NoEvolution), 5);
            return;
        }

        HeroCombineWindow.InitArguments initArg = new HeroCombineWindow.InitArguments ();
        initArg.selectedHero = cachedSelectedHero;
        
        WindowManager.instance.PushWindow<HeroCombineWindow> (initArg, true);
    }

    void OnClickSell ()
    {
        HeroData heroData = Main.instance.myPlayerDataManager.playerData.heroData;

        // Selling goes to the confirm popup when the mission shop setting is on or more than one
        // hero exists; otherwise the last hero cannot be sold.
        if (Settings.instance.renriVoSettings.showMissionShop || heroData.heroObjects.Count() > 1)
        {
            SellPopup ();
        }
        else
        {
            NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.HeroManageWindow_SellHero), 5);
        }
    }

    void OnClickEquipmentManage ()
    {
        HeroData heroData = Main.instance.myPlayerDataManager.playerData.heroData;
        
        // Grade 1 heroes are refused first, then limited heroes, which are looked up again by id
        // in the player's hero data.
        if (cachedSelectedHero.heroProductTable.grade == 1)
        {
            NguiController.instance.SystemMessage (LocalizationSystem.LocalizationTable.instance.GetString (LocalizationSystem.LocalizationType.HeroManageWindow_EquipmentManageGrade), 5);
        }
        else if (heroData.GetHeroObjectByHeroID (cachedSelectedHero.id).isLimited)
        {
            NguiController.instance.SystemMessage (LocalizationSystem.LocalizationTable.instance.GetString (LocalizationSystem.LocalizationType.SystemMessage_CannotEquipment), 5);
        }
        else
        {
            WindowManager.instance.PushWindow<HeroEquipmentManageWindow> (cachedSelectedHero, true);
        }
    }
    
    void OnClickHeroEvolutionTree ()
    {
        HeroData heroData = Main.instance.myPlayerDataManager.playerData.heroData;

        // Grade 6 heroes get a path-end message instead of the evolution tree.
        if (cachedSelectedHero.heroProductTable.grade == 6)
        {
            NguiController.instance.SystemMessage (LocalizationSystem.LocalizationTable.instance.GetString (LocalizationSystem.LocalizationType.SystemMessage_HeroPathEnd), 5);
        }
        else
        {
            WindowManager.instance.PushWindow<HeroEvolutionTreeWindow> (cachedSelectedHero, true);
        }
    }

    void OnClickCombineFinishButton ()
    {
        // Acts only while the current item's hero is still combining.
        if (_currListButtonMsgHandler.buttonHeroObject.state != HeroState.COMBINING)
        {
            return;
        }
        HeroObject combineHero = _currListButtonMsgHandler.buttonHeroObject;
        // The gem cost is parsed from the label's text, so that label must hold a plain integer;
        // Convert.ToInt32 throws on any other text.
        int requiredGem = System.Convert.ToInt32(GemCostLabel.text);
        // Nothing happens unless the gems are spent; then the action is logged, the combine is
        // completed and the result window is pushed.
        if (Main.instance.myPlayerDataManager.playerData.basicData.UseGem(requiredGem))
        {

            NetworkManager.instance.RequestActionLogHero(combineHero, ActionLogType.HERO_COMBINE_IMMEDIATE);
            combineHero.CompleteHeroCombine();
            
            WindowManager.instance.PushWindow<HeroCombineResultWindow> (combineHero, true);
        }
    }

    void OnClickCombineDoneButton ()
    {
        // Completes the combine only for a standby hero; the result window is pushed either way.
        if (_currListButtonMsgHandler.buttonHeroObject.state == HeroState.COMBINE_COMPLETE_AND_STANDBY)
        {
            _currListButtonMsgHandler.buttonHeroObject.CompleteHeroCombine ();
        }

        ManageListButtonMsgHandler currListButtonMsgHandler = _currListButtonMsgHandler;
        HeroObject combinedHero = currListButtonMsgHandler.buttonHeroObject;

        // The item's object is destroyed and its handler dropped from _btnHandlerList so Update
        // stops polling it; _currListButtonMsgHandler itself is not cleared.
        Destroy(currListButtonMsgHandler.gameObject);
        currListButtonMsgHandler = null;
        _btnHandlerList.Remove (_currListButtonMsgHandler);

        WindowManager.instance.PushWindow<HeroCombineResultWindow> (combinedHero, true);
    }

    void OnClickCloseButton ()
    {
        WindowManager.instance.PopWindow (null);
    }

    void OnClickShowListButton ()
    {
        // The new visibility is also written into _initArguments so it is kept if the window is
        // re-initialised.
        _showHeroList = !_showHeroList;
        _initArguments.isWindowWithList = _showHeroList;

        // The shown hero model is moved from the old panel's model holder to the new one before
        // the switch completes, so it is reused rather than rebuilt.
        if (targetInfoComponent.heroModel.transform.childCount > 0)
        {
            Transform toAdopt = targetInfoComponent.heroModel.transform.GetChild (0);
            targetInfoComponent = _showHeroList ? infoWithList : infoWithoutList;
            toAdopt.parent = targetInfoComponent.heroModel.transform;
            toAdopt.localPosition = Vector3.zero;
        }

        infoWithList.gameObject.SetActive(_showHeroList);
        infoWithoutList.gameObject.SetActive(!_showHeroList);
        heroListGo.SetActive (_showHeroList);
        
        targetInfoComponent.Init();
        targetInfoComponent.SetInfoSummaryUI (cachedSelectedHero.id);

        // Refreshes this window's NGUI panel after the reparenting and active-state changes.
        GetComponent<UIPanel> ().Refresh ();
    }

    void MoveToFirst ()
    {
        // Drag amount 0 scrolls the list to its first item; MoveToLast uses 1 for the last.
        heroListDraggablePanel.SetDragAmount (0, 0, false);

    }

    void MoveToLast ()
    {
        heroListDraggablePanel.SetDragAmount (1, 0, false);
    }

    public void NextHeroAltarWindow ()
    {
        // Opens the summon window with no arguments.
        WindowManager.instance.PushWindow<HeroSummonWindow> (null, true);
    }

    //Next Button기능
    public void BeforeBgObject()
    {
        // Both the previous and next buttons lead to the summon window.
        NextHeroAltarWindow ();
    }

    public void NextBgObject()
    {
        NextHeroAltarWindow ();
    }
    
    /// <summary>
    /// Queues a confirm and cancel popup naming the hero and its sell price; the choice is handled
    /// by Confirm or SellCancel.
    /// </summary>
    public void SellPopup()
    {
        TwoButtonPopup.InitArguments initArg = new TwoButtonPopup.InitArguments();
        initArg.titleText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SellPopup_Title);
        initArg.descText = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.SellPopup_Desc), cachedSelectedHero.heroProductTable.name, cachedSelectedHero.heroProductTable.sellPriceNectar.ToString());
        initArg.resourceType = BasePopup.ResourceType.NONE;
		initArg.firstButtonText = LocalizationSystem.LocalizationTable.instance.GetString (LocalizationSystem.LocalizationType.Popup_Confirm);
        initArg.firstButtonClickHandler = Confirm;
		initArg.secondButtonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Popup_Cancel);
        initArg.secondButtonClickHandler = SellCancel;
        PopupManager.instance.Enqueue<TwoButtonPopup>(initArg, BasePopup.PopupType.NORMAL);
    }

    /// <summary>
    /// Order matters: the popup is dequeued, the sale is logged while the hero still exists, then
    /// sold, and its model destroyed. Init is then re-run with no hero id and the list shown, so
    /// the list is rebuilt and a new hero chosen.
    /// </summary>
    void Confirm(object arg)
    {
        HeroData heroData = Main.instance.myPlayerDataManager.playerData.heroData;

        PopupManager.instance.Dequeue();
        NetworkManager.instance.RequestActionLogHero(cachedSelectedHero, ActionLogType.HERO_SELL);
        heroData.Sell(cachedSelectedHero.id);
        cachedSelectedHero.DestroyHeroGo();
        cachedSelectedHero = null;
        
        InitArguments initArg = new InitArguments();
        initArg.selectedHeroObjectId = null;
        initArg.isWindowWithList = true;
        Init(initArg);
    }

    void SellCancel(object arg)
    {
        // Only closes the popup; nothing else changes.
        PopupManager.instance.Dequeue();
    }

    /// <summary>
    /// Polls every frame. The first tracked hero on combine standby takes over the summary and the
    /// checkbox tick, again each frame until it is collected. Otherwise the current item's combine
    /// summary is rebuilt while it is combining, which keeps its timer current.
    /// </summary>
    void Update ()
    {
        for (int i = 0; i < _btnHandlerList.Count; i++)
        {
            if (_btnHandlerList[i].buttonHeroObject.state == HeroState.COMBINE_COMPLETE_AND_STANDBY)
            {
                SetCombineDoneSummaryUI (_btnHandlerList[i].buttonHeroObject);
                if (_currListButtonMsgHandler != null)
                {
                    _currListButtonMsgHandler.heroListComponent.checkboxGo.GetComponent<UICheckbox> ().isChecked = false;
                }
                _btnHandlerList [i].heroListComponent.checkboxGo.GetComponent<UICheckbox> ().isChecked = true;
                break;
            }
            else if (_currListButtonMsgHandler == _btnHandlerList [i])
            {
                if (_btnHandlerList [i].buttonHeroObject.state == HeroState.COMBINING)
                {
                    SetCombineSummaryUI (_btnHandlerList [i].buttonHeroObject);
                }
            }
        }
    }

    /// <summary>
    /// Destroys only the model of the current selection, if any.
    /// </summary>
    public void DestroyUIHero()
    {
        if (cachedSelectedHero != null)
        {
            cachedSelectedHero.DestroyHeroGo();
        }
    }

    /// <summary>
    /// Called by the grid when it reuses a built item for another position; the item's handler is
    /// re-initialised with that hero. With 12 heroes, index 12 returns false.
    /// </summary>
    bool OnItemChangeHandler(GameObject obj, int index)
    {
        if(index<_heroObjectList.Count)
        {
            obj.GetComponent<ManageListButtonMsgHandler>().Init(_heroObjectList[index], heroListGrid, ManageListButtonMsgHandler.ButtonType.NormalListButton, cachedSelectedHero);
            return true;
        }
        return false;
    }
}
