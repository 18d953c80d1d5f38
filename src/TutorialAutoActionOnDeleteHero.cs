/*
 * Destroys every hero object whose type matches the trimmed heroType, then completes the step.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;
using Player;
using Player.Hero;

public class TutorialAutoActionOnDeleteHero : TutorialAction
{
   public string heroType;

   #region Overrided methods
   public override void TutorialStart()
   {
      base.TutorialStart();
      // Matches are copied into a list first, so the loop does not enumerate the query while
      // heroes are being destroyed. A null heroType throws at Trim.
      List<HeroObject> heroObjects = Main.instance.myPlayerDataManager.playerData.heroData.GetHeroObjectsByHeroType(heroType.Trim()).ToList();

      for(int index = 0; index < heroObjects.Count; ++index)
      {
         HeroObject heroObject = heroObjects[index];
         Main.instance.myPlayerDataManager.playerData.heroData.DestroyHeroObject(heroObject.id);
      }
      
      Main.instance.tutorialController.TutorialActionComplete();
   }
   #endregion
}
