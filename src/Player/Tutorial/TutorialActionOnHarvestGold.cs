/*
 * Completes when gold is harvested in BUILD mode. The handler is added at start and removed both
 * on completion and at TutorialEnd; removing a handler that is no longer attached does nothing.
 */
using UnityEngine;
using RenriVo.Controller;

namespace Player.Tutorial {
public class TutorialActionOnHarvestGold : TutorialAction
{
	public TutorialActionOnHarvestGold ()
	{
	}
	
	public override void 
	
	TutorialStart ()
	{
		base.TutorialStart ();
		Main.instance.myPlayerDataManager.playerData.bgData.harvestGoldHandler += OnHarvest;
	}

	public override void 

	TutorialEnd ()
	{
		base.TutorialEnd ();
		Main.instance.myPlayerDataManager.playerData.bgData.harvestGoldHandler -= OnHarvest;
	}
	
	void 
	
	OnHarvest ()
	{
		if (Main.instance.gameMode == Main.GameModeType.BUILD)
		{
			Main.instance.myPlayerDataManager.playerData.bgData.harvestGoldHandler -= OnHarvest;
			Main.instance.tutorialController.TutorialActionComplete();
		} // end if
	}
}

}
