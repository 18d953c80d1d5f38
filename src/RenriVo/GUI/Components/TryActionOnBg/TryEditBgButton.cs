/*
 * Sends two background-edit button clicks to the edit controller that matches the game mode: EDIT
 * mode uses the town controller and every other mode uses the guild controller. Activate has an
 * empty body, so activation never changes how the button looks.
 */
using UnityEngine;

using RenriVo.Controller;
using Beebyte.Obfuscator;

namespace RenriVo.GUI.Components.TryActionOnBg
{
	public class TryEditBgButton : BaseTryActionOnBgButton
	{
		public override void Activate(bool isActivated, bool force = false)
		{
		}
		
		/// <summary>
		/// Passes true to MoveToInventory for whichever controller is picked.
		/// </summary>
		[SkipRename]
		private void OnClickRemoveBgButton()
		{
			if (Main.instance.gameMode == Main.GameModeType.EDIT)
			{
				Main.instance.townEditController.MoveToInventory(true);
			}
			else
			{
				Main.instance.guildEditController.MoveToInventory(true);
			}
		}
		
		[SkipRename]
		private void OnClickRotateWallButton()
		{
			if (Main.instance.gameMode == Main.GameModeType.EDIT)
			{
				Main.instance.townEditController.RotateMultipleObject(false);
			}
			else
			{
				Main.instance.guildEditController.RotateMultipleObject(false);
			}
		}
	}
}
