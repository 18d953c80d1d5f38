/*
 * Runs the layout editing HUD for town and guild modes, passing button actions to whichever
 * EditController the current game mode selects. An inventory list of BgListComponent entries is
 * keyed by object type and level, and each entry counts how many such objects are stored. The grid
 * grows or shrinks as objects go into or come out of inventory. Preset slot checkboxes and
 * animator triggers track the selected slot, while the controller's ChangeSlot decides whether a
 * switch succeeds. Init must run first to reset the list, presets and remove mode.
 */
using System.Collections.Generic;
using UnityEngine;

public class EditHud : Hud
{
    public UIDraggablePanel    bgDraggablePanel;
    public UIGrid              bgDraggableGrid;
    public GameObject          bgListComponentPrefab;

    public UILabel             selectedBgNameLabel;
    public UILabel             removeModeLabel;
    public UICheckbox          removeModeCheckbox;
    public UIImageButton       undoButton;

    public Animator            presetAnimator;
    public Transform           bgListTransform;

    public List<UICheckbox>    presetCheckboxList;

    UICheckbox                 _curPresetCheckbox;
    UICheckbox                 _lastPresetCheckBox;
    string                     _lastPresetTrigger;
    string                     _curPresetTrigger;

    /// <summary>
    /// Cleared once a direct exit begins, so later Exit clicks are ignored; Init sets it back to
    /// true.
    /// </summary>
    bool                       _isExitAllowed = true;

    /// <summary>
    /// One list entry per (bg type, level) pair: repeated objects raise the entry's count rather
    /// than adding another entry.
    /// </summary>
    Dictionary<KeyValuePair<Player.Bg.BgType, int>, BgListComponent> _bgListComponents = new Dictionary<KeyValuePair<Player.Bg.BgType, int>, BgListComponent>();
    
    /// <summary>
    /// Reads straight from the checkbox. Setting it updates the label first: with remove mode on,
    /// the label takes the EraserModeOff string, and with it off, EraserModeOn. The checkbox is
    /// then set to match.
    /// </summary>
    public bool isRemoveMode
    {
        get
        {
            return removeModeCheckbox.isChecked;
        }
        
        set
        {
            if (value == true)
                removeModeLabel.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.EditMode_EraserModeOff);
            else
                removeModeLabel.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.EditMode_EraserModeOn);

            removeModeCheckbox.isChecked = value;
        }
    }

    /// <summary>
    /// EDIT mode uses the town controller; every other mode gets the guild controller.
    /// </summary>
    EditController _editController
    {
        get
        {
            return Main.instance.gameMode == Main.GameModeType.EDIT ? Main.instance.townEditController : Main.instance.guildEditController as EditController;
        }
    }

    /// <summary>
    /// Presets are shown only in EDIT mode. Exit is re-allowed and both preset triggers are
    /// cleared, so the next PlayPresetAnimation always fires. The first preset checkbox is treated
    /// as current.
    /// </summary>
    public void Init()
    {
        //Guild Hall은 편집 모드에 프리셋 없음
        if (Main.instance.gameMode == Main.GameModeType.EDIT)
            presetAnimator.gameObject.SetActive(true);
        else
            presetAnimator.gameObject.SetActive(false);

        _isExitAllowed = true;

        _lastPresetCheckBox = null;

        _curPresetCheckbox = presetCheckboxList[0];
        _curPresetTrigger = null;
        _lastPresetTrigger = null;

        // Entries from an earlier session are dropped and the grid's children deleted, so the
        // dictionary and the grid start out matching.
        if (_bgListComponents.Count > 0)
        {
            _bgListComponents.Clear();

            RenriVo.Base.RenriVoUtility.DeleteChildObject(bgDraggableGrid.gameObject, false);
        }

        isRemoveMode = false;

        //트윈과 충돌을 않기 위해서 Scale로 양옆으로 늘림
        float origScale = bgListTransform.localScale.y;
        // The width becomes the UI screen width while the y scale is kept.
        bgListTransform.localScale = new Vector3(JGUI.instance.width, origScale, 1);
        bgDraggableGrid.repositionNow = true;

        selectedBgNameLabel.gameObject.SetActive(false);
    }

    /// <summary>
    /// Slots outside 0–2 are ignored. Only the checkbox and animation are updated here; the
    /// controller's slot is not changed.
    /// </summary>
    public void ActivateSlot(int slot)
    {
        if (slot < 0 || slot > 2) return;
        
        isRemoveMode = false;

        _lastPresetCheckBox = _curPresetCheckbox;
        _curPresetCheckbox = presetCheckboxList[slot];
        _curPresetCheckbox.isChecked = true;

        PlayPresetAnimation(slot);
    }

    void OnEnable()
    {
    }

    /// <summary>
    /// An existing entry for the same type and level has its count raised by one; with no entry, a
    /// new one is created.
    /// </summary>
    public void AddBgListComponent(Player.Bg.BgObject bgObject)
    {
        BgListComponent bgListComponent;
        if (_bgListComponents.TryGetValue(new KeyValuePair<Player.Bg.BgType, int>(bgObject.bgProductTable.bgType, bgObject.bgProductTable.level), out bgListComponent))
        {
            if (bgObject.bgProductTable.level == bgListComponent.bgObject.bgProductTable.level)
                bgListComponent.count++;
            else
                CreateBgListComponent(bgObject);
        }
        else
        {
                CreateBgListComponent(bgObject);
        }
    }

    public void CreateBgListComponent(Player.Bg.BgObject bgObject)
    {
        // If any step fails (no instance, no BgListComponent, or Init returning false), the object
        // is discarded and nothing is registered. The dictionary therefore only holds initialised
        // entries.
        GameObject newBgListComponent = Instantiate(bgListComponentPrefab) as GameObject;

        if (newBgListComponent == null)
            return;

        // Assigning transform.parent keeps the world transform, so local position and scale are
        // reset afterwards to sit correctly in the grid.
        newBgListComponent.transform.parent = bgDraggableGrid.transform;
        newBgListComponent.transform.localPosition = Vector3.zero;
        newBgListComponent.transform.localScale = Vector3.one;

        BgListComponent bgListComponent = newBgListComponent.GetComponent<BgListComponent>();
        if(bgListComponent == null)
        {
            Destroy(newBgListComponent);
            return;
        }
        if(!bgListComponent.Init(bgObject))
        {
            Destroy(newBgListComponent);
            return;
        }
       
        // Dictionary.Add throws if an entry for this (type, level) already exists.
        _bgListComponents.Add(new KeyValuePair<Player.Bg.BgType, int>(bgObject.bgProductTable.bgType, bgObject.bgProductTable.level), bgListComponent);
        bgDraggableGrid.repositionNow = true;
    }

    /// <summary>
    /// Counts down the matching entry, and the last copy removes the entry and its object. Objects
    /// with no entry are ignored.
    /// </summary>
    public void DestroyBgListComponent(Player.Bg.BgObject bgObject)
    {
        BgListComponent bgListComponent;
        if (_bgListComponents.TryGetValue(new KeyValuePair<Player.Bg.BgType, int>(bgObject.bgProductTable.bgType, bgObject.bgProductTable.level), out bgListComponent))
        {
            if (bgListComponent.count > 1)
            {
                bgListComponent.count--;
            }
            else
            {
                // Destroy only takes effect later in the frame, so unparenting first takes the
                // object out of the grid at once. This keeps the reposition below from laying it
                // out.
                bgListComponent.transform.parent = null;
                Destroy(bgListComponent.gameObject);
                bgListComponent = null;
                _bgListComponents.Remove(new KeyValuePair<Player.Bg.BgType, int>(bgObject.bgProductTable.bgType, bgObject.bgProductTable.level));
                bgDraggableGrid.repositionNow = true;
            }
        }
    }

    /// <summary>
    /// Takes one object of this type and level out of inventory through the controller, then counts
    /// the list entry down, removing it at zero.
    /// </summary>
    public void OnClickBgListComponent(BgListComponent bgListComponent)
    {
        isRemoveMode = false;
        _editController.MoveFromInventory(bgListComponent.bgObject.bgType, bgListComponent.bgObject.bgProductTable.level);

        DestroyBgListComponent(bgListComponent.bgObject);
    }

    /// <summary>
    /// Asks for confirmation before reloading: OK calls LoadFromOriginalBgData and Cancel only
    /// dequeues the popup, both with a null argument.
    /// </summary>
    void OnClickLoadButton()
    {
        //초기화하시겠습니까? 예/아니요

        TwoButtonPopup.InitArguments initArguments = new TwoButtonPopup.InitArguments();
        initArguments.titleText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ServerSystemMessage_Waiting_Title);
	    
		initArguments.descText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.EditMode_LoadMyVillage);
        initArguments.resourceType = BasePopup.ResourceType.NONE;

        initArguments.firstButtonArg = null;
        initArguments.firstButtonClickHandler = _editController.LoadFromOriginalBgData;
        initArguments.firstButtonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.AttackHud_OK);

        initArguments.secondButtonArg = null;
        initArguments.secondButtonClickHandler = _editController.DequeuePopup;
        initArguments.secondButtonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Popup_Cancel);

        PopupManager.instance.Enqueue<TwoButtonPopup>(initArguments, BasePopup.PopupType.NORMAL);


    }

    void OnClickApplyButton()
    {
        // A failed apply shows a five-second system message; success shows a one-button popup
        // whose button just closes it.
        if (!_editController.ApplyToMyBgData())
        {
            NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.EditModeSystemmessage_CannotApply), 5f);
        }
        else
        {
            //적용완료되었습니다.
            
            OneButtonPopup.InitArguments initArguments = new OneButtonPopup.InitArguments();
            initArguments.titleText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ServerSystemMessage_Waiting_Title);
            
            initArguments.descText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.EditMode_ApplySucceed);
            initArguments.resourceType = BasePopup.ResourceType.NONE;
            initArguments.buttonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.AttackHud_OK);
            initArguments.buttonClickHandler = _editController.DequeuePopup;
            initArguments.buttonArg = null;
            PopupManager.instance.Enqueue<OneButtonPopup>(initArguments, BasePopup.PopupType.NORMAL);
        }
    }
   
    /// <summary>
    /// Modes other than EDIT and EDIT_GUILD do nothing here.
    /// </summary>
    void OnClickExitButton()
    {
        if (!_isExitAllowed)
            return;

        switch (Main.instance.gameMode)
        {
            case Main.GameModeType.EDIT:
                // With unsaved changes, a popup asks whether to save: both buttons call
                // ExitToBuildMode, the first with true and the second with false. If already
                // saved, the exit happens at once with false.
                if (!_editController.savedCurrentStatus)
                {
                    TwoButtonPopup.InitArguments initArguments = new TwoButtonPopup.InitArguments();
                    initArguments.titleText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.EditMode_ExitEditTitle);
                    
                    initArguments.descText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.EditMode_ExitEditDesc);
                    initArguments.resourceType = BasePopup.ResourceType.NONE;
                    initArguments.firstButtonArg = true;
                    
                    initArguments.firstButtonClickHandler = _editController.ExitToBuildMode;
                    
                    initArguments.firstButtonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.EditMode_SaveEdit);
                    
                    initArguments.secondButtonArg = false;
                    
                    initArguments.secondButtonClickHandler = _editController.ExitToBuildMode;
                    
                    initArguments.secondButtonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.EditMode_NoSaveEdit);

                    PopupManager.instance.Enqueue<TwoButtonPopup>(initArguments, BasePopup.PopupType.NORMAL);
                }
                else
                {
                    _isExitAllowed = false;
                    _editController.ExitToBuildMode(false);
                }
                break;

            case Main.GameModeType.EDIT_GUILD:
                // Guild editing first warns if objects are still in inventory, offering to exit or
                // just close the warning. With an empty inventory, it follows the same
                // save-or-exit flow as EDIT, using guild text and Yes/No labels.
                if (!_editController.IsInventoryEmpty())
                {
                    PopupManager.instance.ShowMessageYesNo(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.EditMode_ExitEditTitle),
                                                           LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildEditMode_NotPlacedBuilding),
                                                           _editController.ExitToBuildMode,
                                                           _editController.DequeuePopup, BasePopup.PopupType.NORMAL);
                }
                else
                {
                    if (!_editController.savedCurrentStatus)
                    {
                        TwoButtonPopup.InitArguments initArguments = new TwoButtonPopup.InitArguments();
                        initArguments.titleText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.EditMode_ExitEditTitle);
                        
                        initArguments.descText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildEditMode_ExitEditDesc);
                        initArguments.resourceType = BasePopup.ResourceType.NONE;
                        initArguments.firstButtonArg = true;
                        
                        initArguments.firstButtonClickHandler = _editController.ExitToBuildMode;
                        
                        initArguments.firstButtonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GlobalLanguagePopupYesNo_Yes);
                        
                        initArguments.secondButtonArg = false;

                        initArguments.secondButtonClickHandler = _editController.ExitToBuildMode;
                    
                        initArguments.secondButtonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GlobalLanguagePopupYesNo_No);

                        PopupManager.instance.Enqueue<TwoButtonPopup>(initArguments, BasePopup.PopupType.NORMAL);
                    }
                    else
                    {
                        _isExitAllowed = false;
                        _editController.ExitToBuildMode(false);
                    }
                }
                break;
        }
    }

    /// <summary>
    /// After the undo, remove mode is switched off and the grid is repositioned so its layout is
    /// refreshed.
    /// </summary>
    void OnClickUndoButton()
    {
        _editController.Undo();
        isRemoveMode = false;
        bgDraggableGrid.repositionNow = true;
    }

    void OnClickRemoveAllButton()
    {
        // Moves every placed object into inventory and leaves remove mode.
        _editController.MoveToInventoryAll();
        isRemoveMode = false;
    }

    void OnClickRemoveModeButton()
    {
        // The click has already toggled the checkbox. Writing the value back through the property
        // refreshes the label before the controller is told.
        isRemoveMode = removeModeCheckbox.isChecked;
        _editController.ChangeRemoveMode(isRemoveMode);

    }

    /// <summary>
    /// The controller decides whether the slot can change. On success, the animation plays and the
    /// new checkbox is recorded as current. On failure, the previous checkbox is checked again so
    /// the UI goes back to the slot still in use.
    /// </summary>
    void OnClickPreset1Button()
    {
        if (_editController.ChangeSlot(0))
        {
            PlayPresetAnimation(0);
            _lastPresetCheckBox = _curPresetCheckbox;
            _curPresetCheckbox = presetCheckboxList[0];
        }
        else if( _curPresetCheckbox != null)
            _curPresetCheckbox.isChecked = true;
    }

    /// <summary>
    /// Same flow as preset 1, for slot index 1.
    /// </summary>
    void OnClickPreset2Button()
    {
        if (_editController.ChangeSlot(1))
        {
            PlayPresetAnimation(1);
            _lastPresetCheckBox = _curPresetCheckbox;
            _curPresetCheckbox = presetCheckboxList[1];
        }
        else if (_curPresetCheckbox != null)
            _curPresetCheckbox.isChecked = true;
    }

    /// <summary>
    /// Same flow as preset 1, for slot index 2.
    /// </summary>
    void OnClickPreset3Button()
    {
        if (_editController.ChangeSlot(2))
        {
            PlayPresetAnimation(2);
            _lastPresetCheckBox = _curPresetCheckbox;
            _curPresetCheckbox = presetCheckboxList[2];
        }
        else if (_curPresetCheckbox != null)
            _curPresetCheckbox.isChecked = true;
    }

    /// <summary>
    /// Level 0 or below is shown as level 1. Objects that can't be upgraded, or that are level 1
    /// with no next level, show only the name. All others use the BuildHud_NameLevel format: an
    /// upgradable level 3 object is shown with 3.
    /// </summary>
    public void OpenBgNameLabel(Player.Bg.BgObject bg)
    {
        if(bg.bgProductTable.level <= 0)
        {
            selectedBgNameLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.BuildHud_NameLevel), 
                bg.bgProductTable.name, 1);
        }
        else if (bg.bgProductTable.level == 0 || !(bg is Player.Bg.Interface.IBgUpgradable) || (bg.bgProductTable.level == 1 && (bg as Player.Bg.Interface.IBgUpgradable).nextLevelBgProductTable == null))
        {
            selectedBgNameLabel.text = bg.bgProductTable.name;
        }
        else
        {
            selectedBgNameLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.BuildHud_NameLevel), 
                bg.bgProductTable.name, bg.bgProductTable.level);
        }
        selectedBgNameLabel.gameObject.SetActive(true);
    }

    public void CloseBgNameLabel()
    {
        selectedBgNameLabel.gameObject.SetActive(false);
    }
    /// <summary>
    /// Works like ActivateSlot but without the range check or the remove mode reset, so slotNum
    /// must be a valid index into presetCheckboxList.
    /// </summary>
    public void CheckPresetButton(int slotNum)
    {
        _lastPresetCheckBox = _curPresetCheckbox;
        _curPresetCheckbox = presetCheckboxList[slotNum];
        _curPresetCheckbox.isChecked = true;

        PlayPresetAnimation(slotNum);
    }

    /// <summary>
    /// Slot n maps to the trigger EditHud_s(n+1), so 0 gives EditHud_s1. The trigger fires only
    /// when it differs from the previous one, so choosing the same slot again does not replay the
    /// animation.
    /// </summary>
    public void PlayPresetAnimation(int activateNum)
    {
        string presetTriggerName = "EditHud_s" + (activateNum + 1);
        _lastPresetTrigger = _curPresetTrigger;
        _curPresetTrigger = presetTriggerName;
        
        if(_lastPresetTrigger != _curPresetTrigger)
            presetAnimator.SetTrigger(presetTriggerName);
    }
}
