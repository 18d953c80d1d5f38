/*
 * Assigns the first hero of the trimmed heroType to the first hero temple through the build
 * controller, then completes the step.
 */
using UnityEngine;
using System.Collections.Generic;
using Player;
using Player.Bg;
using Player.Hero;
using System.Linq;

public class TutorialAutoActionOnPlaceHero : TutorialAction
{
   public string heroType;

   #region Overrided methods
   public override void TutorialStart()
   {
      base.TutorialStart();
      List<HeroObject> heroObjects = Main.instance.myPlayerDataManager.playerData.heroData.GetHeroObjectsByHeroType(heroType.Trim()).ToList();

      // With no matching hero, or with no temple below, the step completes without assigning
      // anything.
      if(heroObjects.Count <= 0)
      {
         Main.instance.tutorialController.TutorialActionComplete();
         return;
      }

      List<BgObject> bgHeroTemples = Main.instance.myPlayerDataManager.playerData.bgData.GetBgObjectsByBgType(BgType.HEROTEMPLE);
      
      if(bgHeroTemples.Count == 0)
      {
         Main.instance.tutorialController.TutorialActionComplete();
         return;
      }

      BgHeroTemple bgHeroTemple = bgHeroTemples[0] as BgHeroTemple;
      
      // Only the first hero and the first temple are used, and other matches are ignored.
      HeroObject heroObject = heroObjects[0];
      Main.instance.buildController.SetHeroTemple(heroObject, bgHeroTemple);
      
      Main.instance.tutorialController.TutorialActionComplete();
   }
   #endregion
}
