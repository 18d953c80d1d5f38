/*
 * Pans the quarter-map camera to a configured position over a configured number of seconds and
 * completes the step from the tween's callback. The camera's current orthographic size is passed
 * as the target zoom, so only position changes.
 */
using UnityEngine;

public class TutorialAutoActionCameraPan : TutorialAction
{
   #region Properties
   public Vector3 destPos;
   public float timeInSecond;
   #endregion

   #region Private variables
   private Vector3 _to;
   private float _panTime;
   #endregion

   #region Life cycle
   public void Init(Vector3 to, float panTime)
   {
      _to = to;
      _panTime = panTime;
   }

   public override void TutorialStart()
   {
      base.TutorialStart();
      
      Init(destPos, timeInSecond);
      
      // Without the map controller or its camera parent the step returns without ever completing.
      if (Main.instance.quarterMapSubController == null || Main.instance.quarterMapSubController.quarterMapCameraParentGo == null)
      {
         return;
      }
      
      // May come into conflict with other action which also pan camera to center at the same time.
      
      // Pan camera
      QuarterMapSubController quarterMapSubController = Main.instance.quarterMapSubController;
      Main.instance.quarterMapSubController.TweenZoom(_to, quarterMapSubController.quarterMapCamera.orthographicSize, _panTime, OnPanComplete, false);
   }
   #endregion
   
   #region Private
   /// <summary>
   /// Called by TweenZoom when the pan finishes. This is the only place the step completes.
   /// </summary>
   void OnPanComplete()
   {
      Main.instance.tutorialController.TutorialActionComplete();
   }
   #endregion
}
