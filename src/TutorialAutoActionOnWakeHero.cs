using UnityEngine;
using Player;
using Player.Hero;

/// <summary>
/// Ends the sleep of every hero the player owns, then completes.
/// </summary>
public class TutorialAutoActionOnWakeHero : TutorialAction
{
   #region Overrided methods
   public override void TutorialStart()
   {
      base.TutorialStart();

      foreach (HeroObject heroObject in Main.instance.myPlayerDataManager.playerData.heroData.heroObjects)
      {
         heroObject.FinishSleepNow();
      }
      Main.instance.tutorialController.TutorialActionComplete();
   }
   #endregion
}
