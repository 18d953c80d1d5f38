/*
 * One troop entry in the barrack window, in queue, army-ship or edit mode. SetButtonInfo fills the
 * thumbnail, count and star level, and sets the delete button and level label for the mode.
 * ChangeButtonState switches mode, adds a count delta and clears pending removals. A click in
 * queue mode cancels training through BarrackWindow. A click in edit mode marks one more troop for
 * removal, except trojan horses.
 */
#region	Includes

using UnityEngine;

using RenriVo.GUI.BaseSystem;
using RenriVo.GUI.Windows;
using RenriVo.Manager;

using Player.Troop;

#endregion Includes



namespace RenriVo.GUI.Components
{
	public class BarrackQueueButton : MonoBehaviour
	{
		[Beebyte.Obfuscator.Skip]
		public enum ButtonState
		{
			QUEUE,
			ARMYSHIP,
			EDIT
		}
		
		#region	Attribute

		public UISprite troopThumbnail;
		public UILabel troopLevelLabel;
		public UILabel troopCountLabel;
		public TroopType troopType { get; set; }
		public GameObject deleteButton;
		
		public ButtonState currentState { get; set; }

		private int _troopCount;
		private int _removeCount;

		private float BUTTON_WIDTH = -100.0f;

		#endregion Attribute



		#region	Public Function

		public void SetButtonInfo(ButtonState state, TroopType troopType, int count, bool isActivate, int troopLevel = 0)
		{
			this.troopType = troopType;
			currentState = state;
			_troopCount = count;
			
			// A zero or negative count hides the button and returns before the thumbnail and
			// labels are set.
			if (_troopCount <= 0)
			{
				gameObject.SetActive(false);
				return;
			}
			else if (!gameObject.activeSelf)
			{
				gameObject.SetActive(true);
			}

			troopThumbnail.spriteName	= TroopTable.instance.GetTroopProductTable(troopType, 1).troopResourceTable.thumnailName;
			troopCountLabel.text		= string.Format("x{0}", _troopCount);
			// isActivate can hide the button again right after it was shown.
			this.transform.gameObject.SetActive(isActivate);
			
			string unitLevel = string.Empty;
			
			// One star per level, e.g. level 3 gives "***".
			for (int index = 0; index < troopLevel; index++)
			{
				unitLevel += "*";
			}

			troopLevelLabel.text		= unitLevel;
			
			switch (state)
			{
				case ButtonState.QUEUE:
				{
					deleteButton.SetActive(true);
				
					troopLevelLabel.gameObject.SetActive(false);
					break;
				}
					
				case ButtonState.ARMYSHIP:
				{
					deleteButton.SetActive(false);
				
					troopLevelLabel.gameObject.SetActive(true);
					break;
				}
					
				case ButtonState.EDIT:
				{
					// For trojan horses the delete button is not touched, so it keeps its previous
					// visibility.
					if (troopType != TroopType.TROJANHORSE)
					{
						deleteButton.SetActive(true);
					}
				
					troopLevelLabel.gameObject.SetActive(true);
					break;
				}
			}
		}
		
		public void ChangeButtonState(ButtonState state, int changedCount = 0)
		{
			switch (state)
			{
				case ButtonState.QUEUE:
				{
					deleteButton.SetActive(true);
					troopLevelLabel.gameObject.SetActive(false);
					break;
				}
					
				case ButtonState.ARMYSHIP:
				{
					deleteButton.SetActive(false);
					troopLevelLabel.gameObject.SetActive(true);
					break;
				}
					
				case ButtonState.EDIT:
				{
					if (troopType != TroopType.TROJANHORSE)
					{
						deleteButton.SetActive(true);
					}

					troopLevelLabel.gameObject.SetActive(true);
					break;
				}
			}

			_troopCount += changedCount;
			// Resetting _removeCount discards pending removals, and the label goes back to the
			// full count.
			_removeCount = 0;
			troopCountLabel.text = string.Format("x{0}", _troopCount);
			
			currentState = state;
		}
		
		[Beebyte.Obfuscator.SkipRenameAttribute]
		private void OnClickTroopButton()
		{
		    if (currentState == ButtonState.QUEUE)
		    {
		        WindowManager.instance.GetWindow<BarrackWindow>().CancelTrain(troopType);
		    }
		    else if (currentState == ButtonState.ARMYSHIP)
		    {
		        return;
		    }
		    else if (currentState == ButtonState.EDIT)
		    {
                if (troopType == TroopType.TROJANHORSE)
                {
                    return;
                }

                // Removal stops when the shown count reaches zero: with 5 troops and 2 removed,
                // the label reads x3.
                if (_troopCount - _removeCount > 0)
				{
					_removeCount++;
					troopCountLabel.text = string.Format("x{0}", _troopCount - _removeCount);
					WindowManager.instance.GetWindow<BarrackWindow>().AddToRemovedTroopList(troopType);
				}
		    }
		}

		#endregion Public Function
	}
}
