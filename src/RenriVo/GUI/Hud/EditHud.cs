/*
 * Drives the edit-mode HUD for arranging background objects in either town or guild editing. The
 * inventory strip keeps one BgListComponent per (bg type, level) pair and counts duplicates
 * instead of spawning new entries, and AddBgListComponent and DestroyBgListComponent keep that
 * dictionary and the grid's children in step. Button handlers forward to whichever edit controller
 * matches the current game mode. They then bring the remove-mode checkbox, the preset checkboxes
 * and the preset animator back in line. Init must run before use, because it clears the strip and
 * resets the preset and exit state that later handlers rely on.
 */
using UnityEngine;
using System.Collections.Generic;
using Player;
using Player.Bg;
using RenriVo.GUI.BaseSystem;
using RenriVo.GUI;
using RenriVo.GUI.Popup;
using RenriVo.GUI.Components;
using RenriVo.Base;
using RenriVo.Controller;
using RenriVo.AssistantSystem.J;
using RenriVo.Manager;

namespace RenriVo.GUI.Hud {
	public class EditHud : Hud {
		public UIDraggablePanel bgDraggablePanel;
		public UIGrid bgDraggableGrid;
		public GameObject bgListComponentPrefab;
		public UILabel selectedBgNameLabel;
		public UILabel removeModeLabel;
		public UICheckbox removeModeCheckbox;
		public UIImageButton undoButton;
		public Animator presetAnimator;
		public Transform bgListTransform;
		public List<UICheckbox> presetCheckboxList;

		/// <summary>
		/// Reads straight from the checkbox, so a click on it is already reflected. The setter
		/// writes the checkbox and swaps the label between the two eraser-mode strings, so callers
		/// should set this property rather than the checkbox to keep both in step.
		/// </summary>
		public bool isRemoveMode
		{
			get { return removeModeCheckbox.isChecked; }
			set
			{
				if(value) removeModeLabel.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.EditMode_EraserModeOff);
				else removeModeLabel.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.EditMode_EraserModeOn);
				removeModeCheckbox.isChecked = value;
			}
		}
		
		/// <summary>
		/// Track the selected preset toggle and the one before it, so a refused slot change can
		/// re-check the toggle still in use.
		/// </summary>
		private UICheckbox _curPresetCheckbox;
		private UICheckbox _lastPresetCheckBox;
		/// <summary>
		/// Trigger names last sent to presetAnimator; PlayPresetAnimation compares them so it does
		/// not re-fire the trigger for the slot already shown.
		/// </summary>
		private string _lastPresetTrigger;
		private string _curPresetTrigger;
		/// <summary>
		/// Cleared once a direct exit starts, so repeated exit taps cannot call ExitToBuildMode
		/// again; only Init sets it back to true.
		/// </summary>
		private bool _isExitAllowed = true;
		
		/// <summary>
		/// Keyed by bg type and product level, so one type at two levels gets two entries, while
		/// identical objects share one entry whose count is raised.
		/// </summary>
		private Dictionary<KeyValuePair<Player.Bg.BgType, int>, BgListComponent> _bgListComponents = new Dictionary<KeyValuePair<Player.Bg.BgType, int>, BgListComponent>();

		/// <summary>
		/// Resolved on every access: the town controller in EDIT mode, the guild controller in any
		/// other mode.
		/// </summary>
		private RenriVo.Controller.MainController.EditController _editController
		{
			get
			{
				if(Main.instance.gameMode == Main.GameModeType.EDIT) return Main.instance.townEditController;
				return Main.instance.guildEditController;
			}
		}
		
		public void Init()
		{
			// The preset switcher is shown only for town editing and hidden in every other mode.
			if(Main.instance.gameMode == Main.GameModeType.EDIT) presetAnimator.gameObject.SetActive(true);
			else presetAnimator.gameObject.SetActive(false);
			
			_isExitAllowed = true;
			_lastPresetCheckBox = null;
			// Starts on the first preset slot with no trigger remembered, so the first
			// PlayPresetAnimation call always fires its trigger.
			_curPresetCheckbox = presetCheckboxList[0];
			_curPresetTrigger = null;
			_lastPresetTrigger = null;
		  
			// Rebuilds only when a previous session left entries, clearing the dictionary and the
			// grid children together so neither refers to the other's stale objects.
			if(_bgListComponents.Count > 0) 
			{
				_bgListComponents.Clear();
				RenriVoUtility.DeleteChildObject(bgDraggableGrid.gameObject, false);
			}
		
			isRemoveMode = false;
		  
			// Stretches the list horizontally to the width reported by JGUI while keeping its
			// authored height scale.
			float tempInitialHeightScale = bgListTransform.localScale.y;
			bgListTransform.localScale = new Vector3(JGUI.instance.width, tempInitialHeightScale, 1f);
			bgDraggableGrid.repositionNow = true;
			
			selectedBgNameLabel.gameObject.SetActive(false);
		}
		
		public void ActivateSlot(int slot)
		{
			// Only slots 0 to 2 are valid, matching the three preset checkboxes; any other value
			// returns without touching state.
			if(slot < 0 || slot > 2) return;

			isRemoveMode = false;
			_lastPresetCheckBox = _curPresetCheckbox;
			_curPresetCheckbox = presetCheckboxList[slot];
			_curPresetCheckbox.isChecked = true;
			PlayPresetAnimation(slot);
		}
		private void OnEnable()
		{
		}
		
		public void AddBgListComponent(BgObject bgObject)
		{
			BgListComponent bgListComponent;
			// The lookup key includes the level, so a hit already means the same level, and it
			// only raises the count on the existing entry.
			bool isAlreadyExisted = _bgListComponents.TryGetValue(new KeyValuePair<Player.Bg.BgType, int>(bgObject.bgProductTable.bgType, bgObject.bgProductTable.level), out bgListComponent);
			if(isAlreadyExisted)
			{
				if(bgObject.bgProductTable.level == bgListComponent.bgObject.bgProductTable.level)
				{
					bgListComponent.count++;
				}
				else
				{
					CreateBgListComponent(bgObject);
				}
			}
			else
			{
				CreateBgListComponent(bgObject);
			}
		}

		/// <summary>
		/// Spawns an entry under the grid and registers it. If the prefab lacks a BgListComponent,
		/// or its Init returns false, the object is destroyed and nothing is registered, so the
		/// dictionary holds only working entries. Calling this for a key already present makes
		/// Dictionary.Add throw, so AddBgListComponent checks the dictionary first.
		/// </summary>
		public void CreateBgListComponent(BgObject bgObject)
		{
			GameObject bgListComponentObject = GameObject.Instantiate(bgListComponentPrefab) as GameObject;
			if(bgListComponentObject == null) return;
			
			// Local position and scale are reset after parenting so the grid lays the entry out at
			// the prefab's own size.
			bgListComponentObject.transform.parent = bgDraggableGrid.transform;
			bgListComponentObject.transform.localPosition = Vector3.zero;
			bgListComponentObject.transform.localScale = Vector3.one;
	
			BgListComponent bgListComponent = bgListComponentObject.GetComponent<BgListComponent>();
			if(bgListComponent == null)
			{
				Destroy(bgListComponentObject);
				return;
			}
			
			bool isInitSuccessful = bgListComponent.Init(bgObject);
			if(!isInitSuccessful) 
			{
				Destroy(bgListComponentObject);
				return;
			}
	
			_bgListComponents.Add(new KeyValuePair<Player.Bg.BgType, int>(bgObject.bgProductTable.bgType, bgObject.bgProductTable.level), bgListComponent);
			bgDraggableGrid.repositionNow = true;
		}
		
		public void DestroyBgListComponent(BgObject bgObject)
		{
			BgListComponent bgListComponent;
			bool isExisted = _bgListComponents.TryGetValue(new KeyValuePair<Player.Bg.BgType, int>(bgObject.bgProductTable.bgType, bgObject.bgProductTable.level), out bgListComponent);
			if(isExisted)
			{
				// A duplicate only lowers the count, and the last copy removes the entry: a count
				// of 2 becomes 1 and stays listed, while a count of 1 is destroyed.
				if(bgListComponent.count > 1) 
				{
					bgListComponent.count--;
				}
				else
				{
					// Detached before Destroy, which takes effect only at the end of the frame, so
					// the reposition requested below lays out the grid without the dying entry.
					bgListComponent.transform.parent = null;
					Destroy(bgListComponent.gameObject);
					bgListComponent = null;
					_bgListComponents.Remove(new KeyValuePair<Player.Bg.BgType, int>(bgObject.bgProductTable.bgType, bgObject.bgProductTable.level));
					bgDraggableGrid.repositionNow = true;
				}
			}
		}
		
		public void OnClickBgListComponent(BgListComponent bgListComponent)
		{
			isRemoveMode = false;
			// The object is placed back from inventory first, then one copy is dropped from the
			// list so the strip's count matches what remains.
			_editController.MoveFromInventory(bgListComponent.bgObject.bgType, bgListComponent.bgObject.bgProductTable.level, true);
			DestroyBgListComponent(bgListComponent.bgObject);
		}

		[Beebyte.Obfuscator.SkipRename]
		private void OnClickLoadButton()
		{
			TwoButtonPopup.InitArguments tempArgument = new TwoButtonPopup.InitArguments();
			
			tempArgument.titleText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ServerSystemMessage_Waiting_Title);
			tempArgument.descText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.EditMode_LoadMyVillage);
			tempArgument.resourceType = BasePopup.ResourceType.NONE;
			tempArgument.firstButtonArg = null;
			// OK reloads the stored layout through the controller; Cancel only dequeues the popup.
			tempArgument.firstButtonClickHandler = _editController.LoadFromOriginalBgData;
			tempArgument.firstButtonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.AttackHud_OK);
			tempArgument.secondButtonArg = null;
			tempArgument.secondButtonClickHandler = _editController.DequeuePopup;
			tempArgument.secondButtonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Popup_Cancel);
			
			PopupManager.instance.Enqueue<TwoButtonPopup>(tempArgument, BasePopup.PopupType.NORMAL);
		}
	
		[Beebyte.Obfuscator.SkipRename]
		private void OnClickApplyButton()
		{
			// When the controller refuses, a system message shows for 5 seconds and the success
			// popup is skipped.
			bool isApplyPossible = _editController.ApplyToMyBgData();
			if(!isApplyPossible)
			{
				NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.EditModeSystemmessage_CannotApply), 5.0f);
				return;
			}
	
			OneButtonPopup.InitArguments args = new OneButtonPopup.InitArguments();
			args.titleText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.ServerSystemMessage_Waiting_Title);
			args.descText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.EditMode_ApplySucceed);
			args.resourceType = BasePopup.ResourceType.NONE;
			args.buttonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.AttackHud_OK);
			args.buttonClickHandler = _editController.DequeuePopup;
			args.buttonArg = null;
			
			PopupManager.instance.Enqueue<OneButtonPopup>(args, BasePopup.PopupType.NORMAL);
		}

		[Beebyte.Obfuscator.SkipRename]
		private void OnClickExitButton()
		{
			if(!_isExitAllowed) return;

			// Modes other than EDIT and EDIT_GUILD match no case and do nothing.
			switch(Main.instance.gameMode)
			{
				case Main.GameModeType.EDIT:
				{
					// Unsaved changes prompt a choice. Both buttons call ExitToBuildMode, passing
					// true to save or false to discard.
					if(!_editController.savedCurrentStatus)
					{
						TwoButtonPopup.InitArguments tempArgument = new TwoButtonPopup.InitArguments();
						
						tempArgument.titleText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.EditMode_ExitEditTitle);
						tempArgument.descText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.EditMode_ExitEditDesc);
						tempArgument.resourceType = BasePopup.ResourceType.NONE;
						tempArgument.firstButtonArg = true;
						tempArgument.firstButtonClickHandler = _editController.ExitToBuildMode;
						tempArgument.firstButtonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.EditMode_SaveEdit);
						tempArgument.secondButtonArg = false;
						tempArgument.secondButtonClickHandler = _editController.ExitToBuildMode;
						tempArgument.secondButtonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.EditMode_NoSaveEdit);
						
						PopupManager.instance.Enqueue<TwoButtonPopup>(tempArgument, BasePopup.PopupType.NORMAL);
					}
					else
					{
						// With changes already saved, the HUD exits at once without saving again
						// and locks further exit taps.
						_isExitAllowed = false;
						_editController.ExitToBuildMode(false);
					}
				}
				break;
		
				case Main.GameModeType.EDIT_GUILD:
				{
					// Guild editing first warns when objects remain in the inventory and returns
					// there; the save check below runs only once the inventory is empty.
					if(!_editController.IsInventoryEmpty())
					{
						PopupManager.instance.ShowMessageYesNo(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.EditMode_ExitEditTitle), LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildEditMode_NotPlacedBuilding), _editController.ExitToBuildMode, _editController.DequeuePopup);

						return;
					}
					
					if(!_editController.savedCurrentStatus)
					{
						TwoButtonPopup.InitArguments tempArgument = new TwoButtonPopup.InitArguments();
						
						tempArgument.titleText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.EditMode_ExitEditTitle);
						tempArgument.descText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GuildEditMode_ExitEditDesc);
						tempArgument.resourceType = BasePopup.ResourceType.NONE;
						tempArgument.firstButtonArg = true;
						tempArgument.firstButtonClickHandler = _editController.ExitToBuildMode;
						tempArgument.firstButtonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GlobalLanguagePopupYesNo_Yes);
						tempArgument.secondButtonArg = false;
						tempArgument.secondButtonClickHandler = _editController.ExitToBuildMode;
						tempArgument.secondButtonText = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.GlobalLanguagePopupYesNo_No);
						
						PopupManager.instance.Enqueue<TwoButtonPopup>(tempArgument, BasePopup.PopupType.NORMAL);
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

		[Beebyte.Obfuscator.SkipRename]
		private void OnClickUndoButton()
		{
			// Undo can add or remove list entries, so eraser mode is turned off and the grid is
			// laid out again.
			_editController.Undo(true, false);
			isRemoveMode = false;
			bgDraggableGrid.repositionNow = true;
		}
	
		[Beebyte.Obfuscator.SkipRename]
		private void OnClickRemoveAllButton()
		{
			_editController.MoveToInventoryAll(true);
			isRemoveMode = false;
		}
	
		[Beebyte.Obfuscator.SkipRename]
		private void OnClickRemoveModeButton()
		{
			// The click has already toggled the checkbox, so assigning its value back runs the
			// setter to update the label. The controller is then told the new mode.
			isRemoveMode = removeModeCheckbox.isChecked;
			_editController.ChangeRemoveMode(isRemoveMode);
		}

		[Beebyte.Obfuscator.SkipRename]
		private void OnClickPreset1Button()
		{
			// If the controller refuses the change, the current checkbox is re-checked so the
			// displayed selection returns to the slot still in use.
			bool isPresetChanged = _editController.ChangeSlot(0, true);
			if(isPresetChanged)
			{
				PlayPresetAnimation(0);
				_lastPresetCheckBox = _curPresetCheckbox;
				_curPresetCheckbox = presetCheckboxList[0];
			}
			else
			{
				if(_curPresetCheckbox != null) _curPresetCheckbox.isChecked = true;
			}
		}

		[Beebyte.Obfuscator.SkipRename]
		private void OnClickPreset2Button()
		{
			// Same flow as the first preset, for slot 1.
			bool isPresetChanged = _editController.ChangeSlot(1, true);
			if(isPresetChanged)
			{
				PlayPresetAnimation(1);
				_lastPresetCheckBox = _curPresetCheckbox;
				_curPresetCheckbox = presetCheckboxList[1];
			}
			else
			{
				if(_curPresetCheckbox != null) _curPresetCheckbox.isChecked = true;
			}
		}

		[Beebyte.Obfuscator.SkipRename]
		private void OnClickPreset3Button()
		{
			// Same flow as the first preset, for slot 2.
			bool isPresetChanged = _editController.ChangeSlot(2, true);
			if(isPresetChanged)
			{
				PlayPresetAnimation(2);
				_lastPresetCheckBox = _curPresetCheckbox;
				_curPresetCheckbox = presetCheckboxList[2];
			}
			else
			{
				if(_curPresetCheckbox != null) _curPresetCheckbox.isChecked = true;
			}
		}

		public void OpenBgNameLabel(BgObject bg)
		{
			// A level of 0 or below is shown as level 1. An upgradable object shows its level when
			// that level is above 1 or a next level exists, and anything else shows the bare name.
			// For example, an upgradable object at level 1 with no next level shows only its name,
			// while one at level 1 with a next level shows level 1.
			if(bg.bgProductTable.level <= 0)
			{
				selectedBgNameLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.BuildHud_NameLevel), bg.bgProductTable.name, 1);
			}
			else if(bg.bgProductTable.level != 0 && bg is Player.Bg.Interface.IBgUpgradable && (bg.bgProductTable.level > 1 || (bg as Player.Bg.Interface.IBgUpgradable).nextLevelBgProductTable != null))
			{
				selectedBgNameLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.BuildHud_NameLevel), bg.bgProductTable.name, bg.bgProductTable.level);
			}
			else
			{
				selectedBgNameLabel.text = bg.bgProductTable.name;
			}
			
			selectedBgNameLabel.gameObject.SetActive(true);
		}
		
		public void CloseBgNameLabel()
		{
			selectedBgNameLabel.gameObject.SetActive(false);
		}

		/// <summary>
		/// Unlike ActivateSlot, this neither range-checks slotNum nor turns eraser mode off, so
		/// slotNum must be a valid index into presetCheckboxList.
		/// </summary>
		public void CheckPresetButton(int slotNum)
		{
			_lastPresetCheckBox = _curPresetCheckbox;
			_curPresetCheckbox = presetCheckboxList[slotNum];
			_curPresetCheckbox.isChecked = true;
			PlayPresetAnimation(slotNum);
		}
		
		public void PlayPresetAnimation(int activateNum)
		{
			// The slot index maps to a one-based trigger name: slot 0 gives EditHud_s1, and slot 2
			// gives EditHud_s3.
			string triggerName = "EditHud_s" + (activateNum + 1);
			
			_lastPresetTrigger = _curPresetTrigger;
			_curPresetTrigger = triggerName;
			
			// Re-selecting the slot already shown sends no trigger, so the animator does not
			// replay the transition.
			if(_lastPresetTrigger != _curPresetTrigger) presetAnimator.SetTrigger(triggerName);
		}
	}
}
