/*
 * Completes a tutorial step the first time gold is harvested while in build mode. OnHarvest is
 * subscribed at start and unsubscribed at end, and it also unsubscribes itself before reporting
 * completion, so a later harvest does not complete the step again.
 */
using UnityEngine;

public class TutorialActionOnHarvestGold : TutorialAction
{
	public override void TutorialStart ()
	{
		base.TutorialStart ();
		Main.instance.myPlayerDataManager.playerData.bgData.harvestGoldHandler += new Player.Bg.BgData.HarvestGoldHandler(OnHarvest);
	}

	public override void TutorialEnd ()
	{
		base.TutorialEnd ();
		Main.instance.myPlayerDataManager.playerData.bgData.harvestGoldHandler -= new Player.Bg.BgData.HarvestGoldHandler(OnHarvest);
	}

	void OnHarvest()
	{
		// Harvests in other modes are ignored and the handler stays subscribed.
		if (Main.instance.gameMode == Main.GameModeType.BUILD)
		{
			Main.instance.myPlayerDataManager.playerData.bgData.harvestGoldHandler -= new Player.Bg.BgData.HarvestGoldHandler(OnHarvest);
			Main.instance.tutorialController.TutorialActionComplete();
		}
	}
}
