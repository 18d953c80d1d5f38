/*
 * Adds resources to the local player data: "GOLD" and "NECTAR" store an amount equal to the
 * player's total capacity, "GEM" adds 1000 gems, and any other resourceType does nothing.
 */
using RenriVo.Controller;
using UnityEngine;

namespace RenriVo.GUI.BaseSystem.Buttons
{
	public class GetResourceButton : MonoBehaviour
	{		
		public string resourceType = string.Empty;
		
		//------------------------------------------------------------
		// Ngui Methods
		//------------------------------------------------------------
		private void GetResource()
		{
			// Receives the leftover capacity from both store calls and is not read afterwards.
			int remainGoldCapacity;
			
			if (resourceType == "GOLD")
			{
				int totalGoldCapacity = Main.instance.myPlayerDataManager.playerData.bgData.totalGoldCapacity;
				Main.instance.myPlayerDataManager.playerData.bgData.StoreGold(totalGoldCapacity, out remainGoldCapacity);
			}
			else if (resourceType == "NECTAR")
			{
				int totalNectarCapacity = Main.instance.myPlayerDataManager.playerData.bgData.totalNectarCapacity;
				Main.instance.myPlayerDataManager.playerData.bgData.StoreNectar(totalNectarCapacity, out remainGoldCapacity);
			}
			else if (resourceType == "GEM")
			{
				Main.instance.myPlayerDataManager.playerData.basicData.AddGems(1000);
			}
		}
	}
}
