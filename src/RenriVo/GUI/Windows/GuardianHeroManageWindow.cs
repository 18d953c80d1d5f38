/*
 * Shows the player's guardian heroes as a scrolling list next to a detail panel for one selected
 * guardian, with its model, stats, experience bar and skill icons. Init picks the selected
 * guardian, either from the id in the init argument or the first guardian owned, then fills the
 * details with InitGuardianInfo and builds the list with CreateGuardianList. The circular grid
 * gets only as many entry objects as fit its panel, and OnItemChangeHandler binds an entry to a
 * list index. Clicking an entry destroys the previous model, switches the selection and redraws
 * the details; other buttons open the enhance window or skill tooltips.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using RenriVo.Controller;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Components;
using RenriVo.GUI.Components.ListComponentUtility;
using Player.Hero;
using Beebyte.Obfuscator;
using RenriVo.Base;

namespace RenriVo.GUI.Windows
{
    public class GuardianHeroManageWindow : BaseWindow
    {
        /// <summary>
        /// Argument passed to Init; a null or empty id makes Init fall back to the first guardian
        /// owned.
        /// </summary>
        public class InitArgument
        {
            /// <summary>
            /// Resolved through GetGuardianHeroObjectByHeroID; if no guardian matches, Init returns
            /// without drawing details or building the list.
            /// </summary>
            public string selectedGuardianObjectId;
        }

        public GameObject infoWithListGo;
        public GameObject infoWithoutListGo;

        /// <summary>
        /// Anchor passed to CreateUIGuardianHero, under which the selected guardian's model is
        /// created.
        /// </summary>
        public GameObject heroModel;

        public UIDraggablePanel draggablePanel;
        /// <summary>
        /// Parent of the list entries; its panel capacity caps how many entries are instantiated.
        /// </summary>
        public UICircularGrid circularGrid;

        public UILabel nameLabel;
        public UILabel lvLabel;
        public UILabel hpLabel;
        /// <summary>
        /// Shown only when no id was given and the player owns no guardians.
        /// </summary>
        public UILabel noGuardianHeroLabel;
        public UILabel attackDamageLabel;
        public UILabel expPercentLabel;
        public UISlider expSlider;
        public UILabel countLabel;

        public GameObject moveButtons;

        /// <summary>
        /// Cloned once per instantiated list entry; the click handler component is added to each
        /// clone at runtime.
        /// </summary>
        public GameObject heroListComponentPrefab;

        public UITexture passiveSkillIcon;
        public UITexture activeSkillIcon;

        /// <summary>
        /// After InitGuardianInfo this holds the object returned by CreateUIGuardianHero, whose
        /// heroObjectGo is the displayed model that Close and a list click destroy.
        /// </summary>
        private GuardianHeroObject _selectedGuardianHeroObject = null;

        /// <summary>
        /// Snapshot of the guardians in list order; OnItemChangeHandler reads it by grid index.
        /// </summary>
        private List<GuardianHeroObject> _guardianHeroObjectList = new List<GuardianHeroObject>();
        /// <summary>
        /// Only entries whose Init succeeded; the click handler walks these to move the selection
        /// highlight.
        /// </summary>
        private List<ManageListButtonMsgHandler> _btnMsgHandlerList = new List<ManageListButtonMsgHandler>();

        public override void Init(object windowInitArg)
        {
            base.Init(windowInitArg);

            // Any argument that is not an InitArgument, null included, leaves the window as
            // base.Init left it.
            InitArgument initArgs = windowInitArg as InitArgument;
            if (initArgs == null) return;

            _guardianHeroObjectList.Clear();
            _btnMsgHandlerList.Clear();

            var guildData = Main.instance.myPlayerDataManager.playerData.guildData;
            // A guild with 3 of 5 guardian slots used shows "(3/5)".
            countLabel.text = "(" + guildData.curGuardianCount + "/" + guildData.maxGuardianCount + ")";

            HeroData heroData = Main.instance.myPlayerDataManager.playerData.heroData;

            noGuardianHeroLabel.gameObject.SetActive(false);

            List<GuardianHeroObject> guardianObjectList = heroData.guardianHeroObjects.ToList();

            string selectedGuardianObjectId = initArgs.selectedGuardianObjectId;

            if (string.IsNullOrEmpty(selectedGuardianObjectId))
            {
                if (guardianObjectList.Count == 0)
                {
                    infoWithListGo.SetActive(false);
                    noGuardianHeroLabel.gameObject.SetActive(true);
                }
                else
                {
                    infoWithListGo.SetActive(true);
                    noGuardianHeroLabel.gameObject.SetActive(false);

                    _selectedGuardianHeroObject = guardianObjectList[0];
                }
            }
            else
            {
                infoWithListGo.SetActive(true);
                // An explicit id always shows the info panel and never the empty-list label.
                _selectedGuardianHeroObject = heroData.GetGuardianHeroObjectByHeroID(selectedGuardianObjectId);

                if (_selectedGuardianHeroObject == null) return;
            }

            // Still null only in the empty case, so nothing is drawn when there are no guardians.
            if (_selectedGuardianHeroObject != null)
            {
                // Details come first because InitGuardianInfo replaces the selected object, and
                // the list entries are then built against that new reference.
                InitGuardianInfo();
                CreateGuardianList();
            }
        }

        public override void Close()
        {
            base.Close();

            // The reference is cleared only together with the model, so a second Close does not
            // destroy it again.
            if (_selectedGuardianHeroObject != null && _selectedGuardianHeroObject.heroObjectGo != null)
            {
                _selectedGuardianHeroObject.DestroyHeroGo();
                _selectedGuardianHeroObject = null;
            }
        }

        public override void BackButton()
        {
            base.BackButton();
        }

        private void CreateGuardianList()
        {
            // Old entries are removed first so rebuilding does not stack new entries on top of
            // them.
            RenriVoUtility.DeleteChildObject(circularGrid.gameObject, true);

            HeroData heroData = Main.instance.myPlayerDataManager.playerData.heroData;

            _guardianHeroObjectList = new List<GuardianHeroObject>(heroData.guardianHeroObjects);

            int maxObjCountInPanel = circularGrid.GetMaxObjectCountIndPanel();

            // With room for 6 entries, 4 guardians give 4 entries and 10 guardians give 6, while
            // ArrangeChildObjects still receives the full count of 10.
            if (_guardianHeroObjectList.Count <= maxObjCountInPanel)
            {
                maxObjCountInPanel = _guardianHeroObjectList.Count;
            }

            for (int i = 0; i < maxObjCountInPanel; i++)
            {
                GuardianHeroObject guardianHeroObject = _guardianHeroObjectList[i];

                GameObject heroListComponentGo = (GameObject)Instantiate(heroListComponentPrefab);
                ManageListButtonMsgHandler btnMsgHandler = heroListComponentGo.AddComponent<ManageListButtonMsgHandler>();
                // Returning here skips the remaining entries and also the grid handler and
                // arrangement below.
                if (btnMsgHandler == null) return;

                // Scale and position are reset after reparenting so the grid's arrangement alone
                // decides placement.
                heroListComponentGo.transform.parent = circularGrid.transform;
                heroListComponentGo.transform.localScale = Vector3.one;
                heroListComponentGo.transform.localPosition = Vector3.zero;

                // Level is zero-padded to two digits, so grade 3 and level 7 give the name "3_07".
                heroListComponentGo.gameObject.name = guardianHeroObject.heroProductTable.grade + "_" +
                                                guardianHeroObject.heroProductTable.level.ToString("D2");

                // When Init reports false the entry is destroyed and left out of the handler list.
                if (btnMsgHandler.Init(guardianHeroObject, circularGrid, _selectedGuardianHeroObject, OnClickGuardianListButton))
                {
                    _btnMsgHandlerList.Add(btnMsgHandler);
                }
                else
                {
                    Destroy(heroListComponentGo);
                    heroListComponentGo = null;
                }
            }

            // Set before arranging so the grid can bind entries to indices.
            circularGrid.onItemChangeHandler = OnItemChangeHandler;

            circularGrid.ArrangeChildObjects(_guardianHeroObjectList.Count,true);
        }

        private void InitGuardianInfo()
        {
            HeroData heroData = Main.instance.myPlayerDataManager.playerData.heroData;

            // Builds a model under heroModel from the current table and id and makes the returned
            // object the selection, so heroObjectGo refers to the new model.
            _selectedGuardianHeroObject = heroData.CreateUIGuardianHero(heroModel, _selectedGuardianHeroObject.heroProductTable, _selectedGuardianHeroObject.id,true);

            HeroProductTable heroProductTable = _selectedGuardianHeroObject.heroProductTable;

            nameLabel.text = heroProductTable.name;
            hpLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.HeroManageWindow_HeroHp), heroProductTable.hp);
            attackDamageLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.HeroManageWindow_HeroDamage), heroProductTable.attackDamage);

            int maxLevel = _selectedGuardianHeroObject.maxLevel;

            // At max level the level shows in red, as the actual number if it exceeds maxLevel or
            // as "MAX" otherwise, and the bar is drawn full.
            if (_selectedGuardianHeroObject.isMaxLevel)
            {
                if (heroProductTable.level > maxLevel)
                {
                    lvLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.HeroManageWindow_HeroLevel), "[ff0000]" + heroProductTable.level + "[-]", maxLevel);
                }
                else
                {
                    lvLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.HeroManageWindow_HeroLevel), "[ff0000]MAX[-]", maxLevel);
                }

                expSlider.sliderValue = 1;
                expPercentLabel.text = "MAX";
            }
            else
            {
                lvLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.HeroManageWindow_HeroLevel), heroProductTable.level, maxLevel);

                expSlider.sliderValue = heroData.GetHeroCurrentExpPercentage(_selectedGuardianHeroObject);
                // Truncates to two decimals: 0.12345 becomes Floor(1234.5) = 1234, then 12.34,
                // shown as "12.34%".
                expPercentLabel.text = Mathf.Floor(expSlider.sliderValue * 10000f) / 100f + "%";
            }

            // With no skill the icon's whole parent is hidden rather than only the texture.
            if (_selectedGuardianHeroObject.currentHeroPassiveSkillTable != null)
            {
                passiveSkillIcon.transform.parent.gameObject.SetActive(true);
                passiveSkillIcon.mainTexture = _selectedGuardianHeroObject.currentHeroPassiveSkillTable.iconTexture;
            }
            else
            {
                passiveSkillIcon.transform.parent.gameObject.SetActive(false);
            }

            if (_selectedGuardianHeroObject.currentHeroActiveSkillTable != null)
            {
                activeSkillIcon.transform.parent.gameObject.SetActive(true);
                activeSkillIcon.mainTexture = _selectedGuardianHeroObject.currentHeroActiveSkillTable.iconTexture;
            }
            else
            {
                activeSkillIcon.transform.parent.gameObject.SetActive(false);
            }
        }

        private void InitSkillInfo()
        {
            
        }

        [SkipRename]
        void OnClickCloseButton()
        {
            WindowManager.instance.PopWindow(null);
        }

        [SkipRename]
        void OnClickGuardianEnhanceButton()
        {
            var initArgs = new GuardianHeroEnhanceWindow.InitArguments();
            // The enhance window receives only the id and looks up the guardian itself.
            initArgs.targetGuardianObjectId = _selectedGuardianHeroObject.id;

            WindowManager.instance.PushWindow<GuardianHeroEnhanceWindow>(initArgs, true);
        }

        [SkipRename]
        void OnClickGuardianListButton(ManageListButtonMsgHandler handler)
        {
            // Clicking the entry that is already selected does nothing, so its model is not
            // rebuilt.
            if (_selectedGuardianHeroObject.id == handler.buttonHeroObject.id)
                return;

            // The old model is destroyed before the selection changes, since the object holding
            // heroObjectGo is about to be replaced.
            if (_selectedGuardianHeroObject.heroObjectGo != null)
            {
                _selectedGuardianHeroObject.DestroyHeroGo();
                _selectedGuardianHeroObject = null;
            }

            _selectedGuardianHeroObject = handler.buttonHeroObject as GuardianHeroObject;

            // Compares by id so that exactly the entries for the new selection show the highlight.
            foreach (var btnMsgHandler in _btnMsgHandlerList)
            {
                if (_selectedGuardianHeroObject.id == btnMsgHandler.buttonHeroObject.id)
                {
                    btnMsgHandler.heroListComponent.selectedEffectGo.SetActive(true);
                }
                else
                {
                    btnMsgHandler.heroListComponent.selectedEffectGo.SetActive(false);
                }
            }

            // The first view clears the new flag on the hero object and hides the entry's badge.
            if (handler.buttonHeroObject.isNewHero)
            {
                handler.buttonHeroObject.isNewHero = false;

                handler.heroListComponent.newOrPlacedSprite.gameObject.SetActive(false);
            }

            // Rebuilds the model and all labels for the new selection.
            InitGuardianInfo();
        }

        [SkipRename]
        void OnClickFirstSkillButton()
        {
            // The first button shows the active skill even though the first icon set in
            // InitGuardianInfo is the passive one.
            if (_selectedGuardianHeroObject.currentHeroActiveSkillTable != null)
            {
                var heroSkillTable = _selectedGuardianHeroObject.currentHeroActiveSkillTable;

                ShowTooltip(string.Format("{0}\n{1}", heroSkillTable.name, heroSkillTable.desc));
            }
        }

        [SkipRename]
        void OnClickSecondSkillButton()
        {
            if (_selectedGuardianHeroObject.currentHeroPassiveSkillTable != null)
            {
                var heroSkillTable = _selectedGuardianHeroObject.currentHeroPassiveSkillTable;

                ShowTooltip(string.Format("{0}\n{1}", heroSkillTable.name, heroSkillTable.desc));
            }
        }

        private bool OnItemChangeHandler(GameObject obj, int index)
        {
            // Indices past the snapshot return false without binding anything.
            if (index < _guardianHeroObjectList.Count)
            {
                // Rebinds a grid entry to another guardian, passing the current selection so it
                // can show its selected state.
                obj.GetComponent<ManageListButtonMsgHandler>().Init(_guardianHeroObjectList[index], circularGrid, _selectedGuardianHeroObject, OnClickGuardianListButton);

                return true;
            }

            return false;
        }

        private void ShowTooltip(string tooltipText)
        {
            // Every skill tooltip is anchored at its top-left corner.
            Tooltip.ShowTooltip(tooltipText, Tooltip.TooltipPivot.TOP_LEFT);
        }
    }
}
