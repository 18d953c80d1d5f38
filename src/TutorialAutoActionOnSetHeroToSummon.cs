/*
 * Stores the trimmed heroProductId in the player's hero data as the hero to summon during the
 * tutorial, then completes the step immediately.
 */
using UnityEngine;
using System;
using Player;

public class TutorialAutoActionOnSetHeroToSummon : TutorialAction
{
   public string heroProductId;

   #region Overrided methods
   public override void TutorialStart()
   {
      base.TutorialStart();
      Main.instance.myPlayerDataManager.playerData.heroData.heroIdToSummonDuringTutorial = heroProductId.Trim();
      Main.instance.tutorialController.TutorialActionComplete();
   }
   #endregion
}
