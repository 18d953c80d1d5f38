/*
 * Reacts to clicks on a barracks troop button: a DOT button shows a five-second message naming the
 * barracks level required by the troop's current-level production table, while GRAY and NORMAL
 * buttons do nothing.
 */
using UnityEngine;
using LocalizationSystem;

public class BarrackTroopButton : MonoBehaviour 
{
	public enum ButtonType
	{
		NORMAL = 0,
		GRAY,
		DOT,
	}
	
	public ButtonType buttonType = ButtonType.NORMAL;
	public Player.Troop.TroopType troopType;

	void OnClick()
	{
		if(buttonType == ButtonType.DOT)
		{
			NguiController.instance.SystemMessage(string.Format(LocalizationTable.instance.GetString(LocalizationType.SystemMessage_UpgradeBarrack),
			                                                    Main.instance.myPlayerDataManager.playerData.troopData.GetCurrentLevelTroopProductTable(troopType).requiredBarrackLevel), 5);
		}
		
		else if(buttonType == ButtonType.GRAY)
		{
			return;
		}
		
	}
}
