/*
 * Tutorial step that empties every hero temple: each hero listed as being in a temple is
 * unassigned from it and then deleted from the hero data, and the step completes. Heroes whose
 * temple reference is null are left untouched.
 */
using UnityEngine;
using System.Linq;

using RenriVo.Controller;

using Player.Hero;

namespace Player.Tutorial
{
	public class TutorialAutoActionRemoveHeroFromTemple : TutorialAction 
	{
	    public override void TutorialStart()
		{
			
			base.TutorialStart();
			
			System.Collections.Generic.List<HeroObject> heroObjectList = Main.instance.myPlayerDataManager.playerData.heroData.GetHeroObjectListInTemple();
			if (heroObjectList.Count <= 0)
			{
				Main.instance.tutorialController.TutorialActionComplete();
				return;
			}
			
			for (int i = 0; i < heroObjectList.Count; i++)
			{
				if (heroObjectList[i].currentBgHeroTemple != null)
				{
					// The temple is cleared while the hero object still exists, because the call
					// reads the hero's temple reference.
					Main.instance.buildController.SetHeroTemple(null, heroObjectList[i].currentBgHeroTemple);
					Main.instance.myPlayerDataManager.playerData.heroData.DestroyHeroObject(heroObjectList[i].id);
				}
			}
			
			Main.instance.tutorialController.TutorialActionComplete();
			
		}
	}
}
