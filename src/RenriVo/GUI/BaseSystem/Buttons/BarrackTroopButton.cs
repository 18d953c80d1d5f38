/*
 * Responds to clicks on a barrack troop slot: a DOT button shows a five-second system message with
 * the barrack level required by the troop's current-level product table, while GRAY and NORMAL
 * buttons do nothing on click.
 */
using RenriVo.Base;
using RenriVo.Controller;
using LocalizationSystem;
using Player.Troop;
using UnityEngine;

namespace RenriVo.GUI.BaseSystem.Buttons
{
	public class BarrackTroopButton : MonoBehaviour
	{
		[Beebyte.Obfuscator.Skip]
		public enum ButtonType
		{
			NORMAL = 0,
			GRAY = 1,
			DOT = 2
		}
		
		//------------------------------------------------------------
		// Member variables
		//------------------------------------------------------------
		public ButtonType buttonType;
		public TroopType troopType;
		
		//------------------------------------------------------------
		// Ngui Methods
		//------------------------------------------------------------
		private void OnClick()
		{
			if (buttonType == ButtonType.DOT)
			{
				NguiController.instance.SystemMessage(string.Format(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_UpgradeBarrack), Main.instance.myPlayerDataManager.playerData.troopData.GetCurrentLevelTroopProductTable(troopType).requiredBarrackLevel), 5.0f);
				
				return;
			}
			else if (buttonType == ButtonType.GRAY)
				return;
		}
	}
}
