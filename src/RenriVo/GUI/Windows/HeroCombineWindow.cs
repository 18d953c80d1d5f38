/*
 * Lets the player pick a material hero to combine with a chosen target hero, then starts the
 * combine. Init builds a model for the target, picks card textures by grade and fills a scrollable
 * list with eligible material heroes. Each list button reports back through
 * OnClickCombineListButton, which shows or clears the material and result previews through
 * ProceedClickListButton and CancelClickListButton. OnClickCombineButton checks isEvolution and
 * asks heroData to combine. CombineResultCallback then opens HeroCombineResultWindow with the
 * three heroes. Close destroys the list buttons and all preview models.
 */
using System;
using System.Collections.Generic;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Components;
using RenriVo.GUI.Components.ListComponentUtility;
using RenriVo.GUI.Popup;
using LocalizationSystem;
using Player;
using Player.Hero;
using UnityEngine;

namespace RenriVo.GUI.Windows
{
    public class HeroCombineWindow : BaseWindow
    {
        // From Unity.
        protected const int MAX_COUNT = 1;
        public UIImageButton combineButton;
        public UITexture selectedHeroCardImage;
        public UITexture materialHeroCardImage;
        public UITexture resultHeroCardImage;
        public UILabel selectedHeroNameLabel;
        public UILabel materialHeroNameLabel;
        public UILabel resultHeroNameLabel;
        public UILabel costLabel;
        public UISprite costTypeSprite;
        public UIGrid availableHeroGrid;
        public HeroGradeComponent leftHeroGradeComponent;
        public HeroGradeComponent rightHeroGradeComponent;
        public HeroGradeComponent resultHeroGradeComponent;
        public UIDraggablePanel availableHeroGridPanel;
        public Transform selectedHeroModel;
        public Transform materialHeroModel;
        public Transform resultHeroModel;
        public GameObject heroListComponentPrefab;

        // Hero models.
        protected HeroObject _targetHero;
        protected HeroObject _materialHeroObject;
        protected HeroObject _resultHero;

        // Imbedded Struct.
        public struct InitArguments
        {
            public HeroObject selectedHero;
        }

        // Private members.
        protected List<CombineListButtonMsgHandler> _btnMsgHandlerList = new List<CombineListButtonMsgHandler>();
        /// <summary>
        /// The current and previous clicked handlers. Comparing them tells whether the same button
        /// was clicked again or a different one.
        /// </summary>
        protected CombineListButtonMsgHandler _currentListButtonMsgHandler;
        protected CombineListButtonMsgHandler _lastListButtonMsgHandler;

        protected HeroObject _selectedHero;

        /// <summary>
        /// Cleared while a combine request is pending and set back in CombineResultCallback, so
        /// isEvolution refuses repeat clicks in the meantime. Init resets it to true.
        /// </summary>
        protected bool _isCombineAllowed = true;

        // Public methods.
        public override void Init(object windowInitArg)
        {
            base.Init(windowInitArg);

            if ((windowInitArg is HeroCombineWindow.InitArguments) == false)
            {
                return;
            }

            InitArguments initArgs = (InitArguments)windowInitArg;
            _selectedHero = initArgs.selectedHero;

            // A null hero returns before the resets below, so the window keeps whatever selection
            // state it had.
            if (_selectedHero == null)
            {
                return;
            }

            // Clears any selection left from an earlier Init, so no stale material or handler
            // carries over.
            _isCombineAllowed = true;
            _materialHeroObject = null;
            _currentListButtonMsgHandler = null;
            _lastListButtonMsgHandler = null;

            PlayerData playerData = Controller.Main.instance.myPlayerDataManager.playerData;
            _targetHero = playerData.heroData.CreateUIHero(selectedHeroModel.gameObject, _selectedHero.heroProductTable, _selectedHero.id);

            leftHeroGradeComponent.Init(_targetHero.heroProductTable, true);
            rightHeroGradeComponent.gameObject.SetActive(false);
            resultHeroGradeComponent.gameObject.SetActive(false);

            // The result card is one tier above the source cards. For example, an ELITE target
            // gives silver source cards and a gold result card, and a NORMAL2 target gives copper
            // and silver. Any grade not listed gives normal and copper, and LEGEND or MYTHOLODY
            // stay gold throughout.
            switch (_targetHero.heroProductTable.grade)
            {
                case (int)HeroGrade.LEGEND:
                case (int)HeroGrade.MYTHOLODY:
                    selectedHeroCardImage.mainTexture = Manager.ResourceManager.instance.LoadResource<Texture2D>("GUIImages/Hero/HeroCard_gold");
                    materialHeroCardImage.mainTexture = Manager.ResourceManager.instance.LoadResource<Texture2D>("GUIImages/Hero/HeroCard_gold");
                    resultHeroCardImage.mainTexture = Manager.ResourceManager.instance.LoadResource<Texture2D>("GUIImages/Hero/HeroCard_gold");
                    break;
                case (int)HeroGrade.ELITE:
                    selectedHeroCardImage.mainTexture = Manager.ResourceManager.instance.LoadResource<Texture2D>("GUIImages/Hero/HeroCard_silver");
                    materialHeroCardImage.mainTexture = Manager.ResourceManager.instance.LoadResource<Texture2D>("GUIImages/Hero/HeroCard_silver");
                    resultHeroCardImage.mainTexture = Manager.ResourceManager.instance.LoadResource<Texture2D>("GUIImages/Hero/HeroCard_gold");
                    break;
                case (int)HeroGrade.NORMAL2:
                    selectedHeroCardImage.mainTexture = Manager.ResourceManager.instance.LoadResource<Texture2D>("GUIImages/Hero/HeroCard_copper");
                    materialHeroCardImage.mainTexture = Manager.ResourceManager.instance.LoadResource<Texture2D>("GUIImages/Hero/HeroCard_copper");
                    resultHeroCardImage.mainTexture = Manager.ResourceManager.instance.LoadResource<Texture2D>("GUIImages/Hero/HeroCard_silver");
                    break;
                default:
                    selectedHeroCardImage.mainTexture = Manager.ResourceManager.instance.LoadResource<Texture2D>("GUIImages/Hero/HeroCard_normal");
                    materialHeroCardImage.mainTexture = Manager.ResourceManager.instance.LoadResource<Texture2D>("GUIImages/Hero/HeroCard_normal");
                    resultHeroCardImage.mainTexture = Manager.ResourceManager.instance.LoadResource<Texture2D>("GUIImages/Hero/HeroCard_copper");
                    break;
            }

            selectedHeroNameLabel.text = string.Format("{0}(lv{1})", _targetHero.heroName, _targetHero.heroProductTable.level);
            materialHeroNameLabel.text = string.Empty;
            resultHeroNameLabel.text = string.Empty;
            costLabel.text = "0";
            
            // A hero qualifies as material only when it is not the target itself, is not limited,
            // is not a term hero type and is not in the HERO_SHIP state. It must also have the
            // target's grade and have reached that grade's max level. For example, if the grade's
            // max level were 30, a same-grade hero at level 29 would be left out and one at level
            // 30 would be listed.
            List<HeroObject> availableHeroObjects = new List<HeroObject>();
            foreach (HeroObject cmp1 in playerData.heroData.heroObjects)
            {
                HeroObject cmp2 = _targetHero;

                if (cmp2.id == cmp1.id)
                {
                    continue;
                }

                if (cmp1.isLimited || cmp1.isTermHeroType || cmp1.state == HeroState.HERO_SHIP)
                {
                    continue;
                }

                if (cmp2.heroProductTable.grade == cmp1.heroProductTable.grade && Player.Hero.HeroTable.instance.GetHeroMaxLevel(cmp1.heroProductTable.grade) <= cmp1.level)
                {
                    availableHeroObjects.Add(cmp1);
                }
            }

            // With no candidates, the combine button is disabled and no list is built. The window
            // stays open with only a system message shown for five seconds.
            if (availableHeroObjects.Count == 0)
            {
                NguiController.instance.SystemMessage(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_NoRevolutionHero), 5f);
                combineButton.isEnabled = false;
                return;
            }

            CreateHeroList(availableHeroObjects);
        }

        public override void Close()
        {
            base.Close();

            DestroyHeroList();
            DestroyHeroModel();
        }

        /// <summary>
        /// Sorts the candidates in place and creates one list button per hero under the grid. Each
        /// button gets a CombineListButtonMsgHandler added at runtime and initialised with this
        /// window, its hero and the grid panel.
        /// </summary>
        private void CreateHeroList(List<HeroObject> heroObjects)
        {
            // Create button objects with message receiver script.
            _btnMsgHandlerList.Clear();

            // Grade descent and level descent sort for list array.
            heroObjects.Sort((HeroObject cmp2, HeroObject cmp1) => {
                // a comes from the second argument and b from the first, which reverses the usual
                // order. Comparing a grade 3 hero with a grade 5 hero gives 5.CompareTo(3) = 1, so
                // the grade 5 hero comes first. Equal grades fall back to level in the same way,
                // so the list runs from highest grade, then highest level.
                HeroProductTable a = cmp1.heroProductTable;
                HeroProductTable b = cmp2.heroProductTable;
                if (a.grade == b.grade)
                {
                    return a.level.CompareTo(b.level);
                }
                return a.grade.CompareTo(b.grade);
            });
            
            for (int i = 0; i < heroObjects.Count; i++)
            {
                GameObject instObject = Instantiate(heroListComponentPrefab) as GameObject;
                
                // If instantiation or adding the handler fails, the loop stops early. Only the
                // buttons made so far remain, and the grid reposition below is skipped.
                if (instObject == null)
                {
                    return;
                }

                CombineListButtonMsgHandler msgHandler = instObject.AddComponent<CombineListButtonMsgHandler>();
                if (msgHandler == null)
                {
                    return;
                }

                msgHandler.transform.parent = availableHeroGrid.transform;
                msgHandler.transform.localScale = Vector3.one;
                msgHandler.transform.localPosition = new Vector3(0, 0, -1);
                msgHandler.Init(this, heroObjects[i], availableHeroGridPanel, availableHeroGrid);
                _btnMsgHandlerList.Add(msgHandler);
            }
           
            // Asks the grid to lay out the new children and resets the panel's drag position to
            // 0,0.
            availableHeroGrid.repositionNow = true;
            availableHeroGridPanel.SetDragAmount(0, 0, false);
        }

        /// <summary>
        /// Replaces any previous material preview with one for the given hero. It then enables the
        /// combine button, since a material is now chosen, and shows the material's grade.
        /// </summary>
        public void ShowMaterialHeroModel(HeroObject materialHero)
        {
            if (_materialHeroObject == null)
            {
                _materialHeroObject = Controller.Main.instance.myPlayerDataManager.playerData.heroData.CreateUIHero(materialHeroModel.gameObject, materialHero.heroProductTable, materialHero.id);
            }
            else
            {
                _materialHeroObject.DestroyHeroGo();
                _materialHeroObject = Controller.Main.instance.myPlayerDataManager.playerData.heroData.CreateUIHero(materialHeroModel.gameObject, materialHero.heroProductTable, materialHero.id);
            }
			
            materialHeroNameLabel.text = string.Format("{0}(lv{1})", materialHero.heroName, materialHero.heroProductTable.level);
            combineButton.isEnabled = true;

            rightHeroGradeComponent.Init(materialHero.heroProductTable, true);
            rightHeroGradeComponent.gameObject.SetActive(true);
        }

        public void ShowResultHeroModel(HeroProductTable heroProductTable)
        {
            // The result model is created only when none exists. A later call reuses it and only
            // updates the label with the new table's level, so a different result is built only
            // after CancelClickListButton has cleared _resultHero.
            if (_resultHero == null)
            {
                _resultHero = Controller.Main.instance.myPlayerDataManager.playerData.heroData.CreateUIHero(resultHeroModel.gameObject, heroProductTable, string.Empty);
            }

            resultHeroNameLabel.text = string.Format("{0}(lv{1})", _resultHero.heroName, heroProductTable.level);

            resultHeroGradeComponent.Init(_resultHero.heroProductTable, true);
            resultHeroGradeComponent.gameObject.SetActive(true);
        }

        private void DeleteMaterialHeroList()
        {
            CombineListButtonMsgHandler msgHandlerForDelete = null;

            for (int i = 0; i < _btnMsgHandlerList.Count; i++)
            {
                HeroObject _buttonHeroObject = _btnMsgHandlerList[i].buttonHeroObject;

                if (_buttonHeroObject == null)
                {
                    return;
                }

                if (_buttonHeroObject.id == _materialHeroObject.id)
                {
                    msgHandlerForDelete = _btnMsgHandlerList[i];
                }
            }

            msgHandlerForDelete.transform.parent = null;
            Destroy(msgHandlerForDelete.gameObject);
            _btnMsgHandlerList.Remove(msgHandlerForDelete);
            availableHeroGrid.repositionNow = true;
        }

        /// <summary>
        /// Destroys every list button object and empties the handler list. Close calls it.
        /// </summary>
        private void DestroyHeroList()
        {
            for (int i = 0; i < _btnMsgHandlerList.Count; i++)
            {
                Destroy(_btnMsgHandlerList[i].gameObject);
            }

            _btnMsgHandlerList.Clear();
        }
        
        /// <summary>
        /// Destroys each preview model that exists and nulls its field, so a later Init or
        /// ShowMaterialHeroModel starts from empty.
        /// </summary>
        private void DestroyHeroModel()
        {
            if (_targetHero != null)
            {
                _targetHero.DestroyHeroGo();
                _targetHero = null;
            }

            if (_materialHeroObject != null)
            {
                _materialHeroObject.DestroyHeroGo();
                _materialHeroObject = null;
            }

            if (_resultHero != null)
            {
                _resultHero.DestroyHeroGo();
                _resultHero = null;
            }
        }

        // From Unity.
        public void OnClickCombineListButton(CombineListButtonMsgHandler msgHandler)
        {
            if (msgHandler == null)
            {
                return;
            }

            // The handlers shift before any check, so from here on _lastListButtonMsgHandler holds
            // whatever was current before this click.
            _lastListButtonMsgHandler = _currentListButtonMsgHandler;
            _currentListButtonMsgHandler = msgHandler;

            // Same button clicked again. Its checkbox state decides the outcome: checked selects
            // the hero, unchecked clears the selection.
            if (_lastListButtonMsgHandler == _currentListButtonMsgHandler) // 끄는 경우.
            {
                HeroObject _currentHero = _currentListButtonMsgHandler.buttonHeroObject;
                if (_currentHero == null)
                {
                    return;
                }

                UICheckbox heroListItemCheckBox = _currentListButtonMsgHandler.heroListComponent.checkboxGo.GetComponent<UICheckbox>();
                if (heroListItemCheckBox == null)
                {
                    return;
                }

                if (heroListItemCheckBox.isChecked)
                {
                    // A hero with equipment needs confirmation. The popup's confirm button calls
                    // ProceedClickListButton with the hero. Cancel and close call
                    // CancelClickListButton with the handler, which unchecks the box and clears
                    // the previews.
                    if (_currentHero.isEquipmentExist == true)
                    {
                        TwoButtonPopup.InitArguments initArgs = new TwoButtonPopup.InitArguments();
                        initArgs.titleText = LocalizationTable.instance.GetString(LocalizationType.HeroCombineWindow_EquipmentPopupTitle);
                        initArgs.descText = LocalizationTable.instance.GetString(LocalizationType.HeroCombineWindow_EquipmentPopupDesc);
                        initArgs.resourceType = BasePopup.ResourceType.NONE;
                        initArgs.firstButtonArg = _currentHero;
                        initArgs.firstButtonClickHandler = ProceedClickListButton;
                        initArgs.firstButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Confirm);
                        initArgs.secondButtonArg = _currentListButtonMsgHandler;
                        initArgs.secondButtonClickHandler = CancelClickListButton;
                        initArgs.secondButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Cancel);
                        initArgs.closeButtonArg = _currentListButtonMsgHandler;
                        initArgs.closeButtonClilckHandler = CancelClickListButton;

                        PopupManager.instance.Enqueue<TwoButtonPopup>(initArgs, BasePopup.PopupType.NORMAL);
                    }
                    else
                    {
                        ProceedClickListButton(_currentHero);
                    }
                }
                else
                {
                    CancelClickListButton(_currentListButtonMsgHandler);
                }
            }
            else // 이전 선택 되었던 아이는 끄고 다른사람을 선택.
            {
                // Different button clicked. The previous button is unchecked and its previews
                // cleared first, so at most one material is selected at a time.
                if (_lastListButtonMsgHandler != null)
                {
                    UICheckbox heroListItemCheckBox = _lastListButtonMsgHandler.heroListComponent.checkboxGo.GetComponent<UICheckbox>();
                    if (heroListItemCheckBox == null)
                    {
                        return;
                    }

                    heroListItemCheckBox.isChecked = false;
                    CancelClickListButton(_lastListButtonMsgHandler);
                }

                // The new button then goes through the same checked, equipment and confirmation
                // logic as the same-button case.
                if (_currentListButtonMsgHandler != null)
                {
                    HeroObject _currentHero = _currentListButtonMsgHandler.buttonHeroObject;
                    if (_currentHero == null)
                    {
                        return;
                    }

                    UICheckbox heroListItemCheckBox = _currentListButtonMsgHandler.heroListComponent.checkboxGo.GetComponent<UICheckbox>();
                    if (heroListItemCheckBox == null)
                    {
                        return;
                    }

                    if (heroListItemCheckBox.isChecked)
                    {
                        if (_currentHero.isEquipmentExist == true)
                        {
                            TwoButtonPopup.InitArguments initArgs = new TwoButtonPopup.InitArguments();
                            initArgs.titleText = LocalizationTable.instance.GetString(LocalizationType.HeroCombineWindow_EquipmentPopupTitle);
                            initArgs.descText = LocalizationTable.instance.GetString(LocalizationType.HeroCombineWindow_EquipmentPopupDesc);
                            initArgs.resourceType = BasePopup.ResourceType.NONE;
                            initArgs.firstButtonArg = _currentHero;
                            initArgs.firstButtonClickHandler = ProceedClickListButton;
                            initArgs.firstButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Confirm);
                            initArgs.secondButtonArg = _currentListButtonMsgHandler;
                            initArgs.secondButtonClickHandler = CancelClickListButton;
                            initArgs.secondButtonText = LocalizationTable.instance.GetString(LocalizationType.Popup_Cancel);
                            initArgs.closeButtonArg = _currentListButtonMsgHandler;
                            initArgs.closeButtonClilckHandler = CancelClickListButton;

                            PopupManager.instance.Enqueue<TwoButtonPopup>(initArgs, BasePopup.PopupType.NORMAL);
                        }
                        else
                        {
                            ProceedClickListButton(_currentHero);
                        }
                    }
                    else
                    {
                        CancelClickListButton(_currentListButtonMsgHandler);
                    }
                }
            }

            // The selection sound plays after every click that gets this far when sound is on,
            // including clicks that only cleared a selection. The early returns above skip it.
            if (Base.Settings.instance.sound)
            {
                AudioController.Play("BgSelect");
            }
        }
        
        /// <summary>
        /// Dequeue is called first on every call, whether the call came from the confirmation popup
        /// or straight from a click. It then shows the material preview, and the result preview
        /// from the target's evolve table. With no evolve table, the material shows but no result
        /// preview appears.
        /// </summary>
        private void ProceedClickListButton(object arg)
        {
            PopupManager.instance.Dequeue();

            HeroObject heroObject = arg as HeroObject;

            if (heroObject == null)
            {
                return;
            }

            ShowMaterialHeroModel(heroObject);

            HeroObject targetHero = _targetHero;
            if (targetHero != null)
            {
                string heroType = targetHero.heroProductTable.heroType;
                HeroProductTable orgTargetHeroProductTable = HeroTable.instance.GetEvolveHeroProductTable(heroType);
                if (orgTargetHeroProductTable != null)
                {
                    ShowResultHeroModel(orgTargetHeroProductTable);
                }
            }
        }

        /// <summary>
        /// Undoes a selection. It unchecks the handler's checkbox, dequeues a popup and destroys
        /// the material and result previews. It also blanks their labels, hides both grade displays
        /// and disables the combine button. A missing handler or checkbox returns before any of
        /// this happens.
        /// </summary>
        private void CancelClickListButton(object arg)
        {
            CombineListButtonMsgHandler msgHandler = arg as CombineListButtonMsgHandler;
            if (msgHandler == null)
            {
                return;
            }

            UICheckbox heroListItemCheckBox = msgHandler.heroListComponent.checkboxGo.GetComponent<UICheckbox>();
            if (heroListItemCheckBox == null)
            {
                return;
            }

            heroListItemCheckBox.isChecked = false;

            PopupManager.instance.Dequeue();

            if (_materialHeroObject != null)
            {
                _materialHeroObject.DestroyHeroGo();
                _materialHeroObject = null;
            }
            materialHeroNameLabel.text = string.Empty;
            combineButton.isEnabled = false;

            rightHeroGradeComponent.gameObject.SetActive(false);

            if (_resultHero != null)
            {
                _resultHero.DestroyHeroGo();
                _resultHero = null;
            }

            resultHeroNameLabel.text = string.Empty;

            resultHeroGradeComponent.gameObject.SetActive(false);
        }

        [Beebyte.Obfuscator.SkipRename]
        private void OnClickCombineButton()
        {
			// The flag is cleared before the request, so further clicks fail isEvolution until
			// CombineResultCallback sets it back.
			if( isEvolution() )
			{	
				_isCombineAllowed = false;
				
                Controller.Main.instance.buildController.myPlayerData.heroData.CombineHero(
                    _targetHero, _materialHeroObject, CombineResultCallback
                );
			}				
        }

        /// <summary>
        /// A combine can start only when a target and a material are chosen, no request is pending
        /// and the target's type has a next-grade table. A missing table means the hero is at max
        /// grade, and a message shows for five seconds.
        /// </summary>
        protected virtual bool isEvolution()
		{
			if( _targetHero == null )
			{
				return false;
			}
	
			if( _materialHeroObject == null )
			{
				return false;
			}

			if( _isCombineAllowed == false )
			{
				return false;
			}

			HeroProductTable orgTargetHeroProductTable = Player.Hero.HeroTable.instance.GetEvolveHeroProductTable( _targetHero.heroProductTable.heroType );

			if( orgTargetHeroProductTable == null )
			{
				NguiController.instance.SystemMessage( LocalizationTable.instance.GetString( LocalizationType.SystemMessage_MaxGradeHero), 5f );
				
				return false;
			}

			return true;
		}

        private void CombineResultCallback(object param)
        {
            // The flag is restored before the null check, so a null result still re-enables
            // combining.
            _isCombineAllowed = true;

            HeroObject combinedHero = (HeroObject)param;
            if (combinedHero == null)
            {
                return;
            }

            // The result window gets the preview objects for target and material, not the list
            // heroes, plus the combined hero returned by the combine.
            if (_targetHero != null && _materialHeroObject != null)
            {
                HeroCombineResultWindow.InitArgument initArgs = new HeroCombineResultWindow.InitArgument();
                initArgs.targetHeroObject = _targetHero;
                initArgs.materialHeroObject = _materialHeroObject;
                initArgs.combinedHeroObject = combinedHero;
                WindowManager.instance.PushWindow<HeroCombineResultWindow>(initArgs);
            }
        }

        [Beebyte.Obfuscator.SkipRename]
        private void OnClickCloseButton()
        {
            WindowManager.instance.PopWindow(null);
        }
    }
}
