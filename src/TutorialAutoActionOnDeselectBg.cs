/*
 * In build mode, leaves select-move mode and closes the building menu. In any mode it then
 * completes the step one frame later.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Player;

public class TutorialAutoActionOnDeselectBg : TutorialAction
{
   #region Overrided methods
   public override void TutorialStart()
   {
      base.TutorialStart();
      StartCoroutine(DeselectBg());
   }
   #endregion
   
   #region Private
   IEnumerator DeselectBg()
   {
      if(Main.instance.gameMode == Main.GameModeType.BUILD)
      {
         Main.instance.buildController.QuitSelectMoveMode();
         Main.instance.buildController.CloseBgMenu();
      }
      
      // Completion is deferred to the next frame, after the deselection calls have run.
      yield return null;
      
      Main.instance.tutorialController.TutorialActionComplete();
   }
   #endregion
}
