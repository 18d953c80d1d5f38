/*
 * Adds resources to the player's data when GetResource runs. GOLD and NECTAR store an amount equal
 * to the total storage capacity and discard the leftover amount, and GEM adds 1000 gems. Any other
 * string, including a different letter case, does nothing.
 */
using UnityEngine;

public class GetResourceButton : MonoBehaviour 
{
	public string resourceType = string.Empty;
	
	void GetResource()
	{
		int remainAmount = 0;

			if(resourceType == "GOLD")
			{
				int amount =  Main.instance.myPlayerDataManager.playerData.bgData.totalGoldCapacity;
				Main.instance.myPlayerDataManager.playerData.bgData.StoreGold(amount, out remainAmount);
			}
			else if(resourceType == "NECTAR")
			{
				int amount =  Main.instance.myPlayerDataManager.playerData.bgData.totalNectarCapacity;
				Main.instance.myPlayerDataManager.playerData.bgData.StoreNectar(amount, out remainAmount);
			}
			else if(resourceType == "GEM")
			{
				Main.instance.myPlayerDataManager.playerData.basicData.AddGems(1000);
			}			
	}
}
