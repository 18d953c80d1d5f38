/*
 * Completes once the configured mode has loaded, but in BUILD it first empties the hero temple. On
 * the first frame at LOAD_COMPLETE, each temple hero with a temple building is unassigned and its
 * hero object destroyed; completion then waits for ZOOM_COMPLETE.
 */
using UnityEngine;
using System;
using RenriVo.Controller;

namespace Player.Tutorial {
public class TutorialActionOnEnterModeAndRemoveHeroFromTemple : TutorialAction
{
	public string mode;

	private Main.GameModeType _mode;

	private bool isHeroExist = true;
	
	public void 
	
	
	
	Init (Main.GameModeType mode)
	{
		_mode = mode;
	}
	
	public override void
	
	
	
	TutorialStart ()
	{
		base.TutorialStart ();
		
		if (!string.IsNullOrEmpty(mode))
		{
			_mode = (Main.GameModeType)System.Enum.Parse(typeof(Main.GameModeType), mode.ToUpper());
		}
		else
		{
		}
	}
	
	void
	
	
	
	Update ()
	{
		if (_mode == Main.instance.gameMode)
		{
			if (_mode == Main.GameModeType.BUILD)
			{
				if (Main.instance.gameModeLoadingState == Main.GameModeLoadingState.LOAD_COMPLETE && isHeroExist)
				{
					// Cleared before the loop so the removal runs only once, even when the list is
					// empty.
					isHeroExist = false;
					System.Collections.Generic.List<Player.Hero.HeroObject> heroTempleList = Main.instance.myPlayerDataManager.playerData.heroData.GetHeroObjectListInTemple();
					if(heroTempleList.Count > 0)
					{
						for(int i = 0; i < heroTempleList.Count; i++)
						{
							// Heroes without a temple building are left in place.
							if(heroTempleList[i].currentBgHeroTemple != null)
							{
								Main.instance.buildController.SetHeroTemple(null, heroTempleList[i].currentBgHeroTemple);
								Main.instance.myPlayerDataManager.playerData.heroData.DestroyHeroObject(heroTempleList[i].id);
							}
						}
					}
				}
				if (Main.instance.gameModeLoadingState == Main.GameModeLoadingState.ZOOM_COMPLETE)
				{
					Main.instance.tutorialController.TutorialActionComplete();
				}
			}
			else
			{
				if (Main.instance.gameModeLoadingState == Main.GameModeLoadingState.LOAD_COMPLETE)
				{
					Main.instance.tutorialController.TutorialActionComplete();
				}
			} // end if
		} // end if
	}
}

}
