/*
 * Empties every hero temple that holds a hero by giving each temple a null hero through the build
 * controller, then completes the step. With no heroes in temples it completes at once.
 */
using UnityEngine;
using System.Collections.Generic;
using Player;
using Player.Hero;

public class TutorialAutoActionRemoveHeroFromTemple : TutorialAction
{
   #region Overrided methods
   public override void TutorialStart()
   {
      base.TutorialStart();
      
      List<HeroObject> heroObjects = Main.instance.myPlayerDataManager.playerData.heroData.GetHeroObjectListInTemple();

      if(heroObjects.Count <= 0)
      {
         Main.instance.tutorialController.TutorialActionComplete();
         return;
      }

      for(int index = 0; index < heroObjects.Count; ++index)
      {
         // Heroes whose temple reference is null are skipped.
         if (heroObjects[index].currentBgHeroTemple != null)
         {
            Main.instance.buildController.SetHeroTemple(null, heroObjects[index].currentBgHeroTemple);
         }
      }
      
      Main.instance.tutorialController.TutorialActionComplete();
   }
   #endregion
}
