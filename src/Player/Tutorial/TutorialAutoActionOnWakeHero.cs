/*
 * Tutorial step that ends sleep at once for every hero in the player's hero data, then completes.
 */
using UnityEngine;

using RenriVo.Controller;

using Player;
using Player.Hero;

namespace Player.Tutorial
{
	public class TutorialAutoActionOnWakeHero : TutorialAction 
	{
	    public override void TutorialStart()
		{
			base.TutorialStart();
			
			foreach (HeroObject ho in Main.instance.myPlayerDataManager.playerData.heroData.heroObjects)
			{
				// 튜토리얼에서 잠에서 깨우기위해서
				ho.FinishSleepNow();	
			}
			
			Main.instance.tutorialController.TutorialActionComplete();			
		}
	}	
}
