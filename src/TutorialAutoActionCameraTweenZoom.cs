using UnityEngine;
using System.Linq;

/// <summary>
/// Pans and zooms the map camera between two set states, then completes.
/// </summary>
public class TutorialAutoActionCameraTweenZoom : TutorialAction
{
   #region Properties
   public float startZoom;
   public float endZoom;

   public float timeInSecond;

   public Vector3 startPos;
   public Vector3 destPos;
   #endregion

   #region Private variables
   private Vector3 _from;
   private Vector3 _to;
   private float _fromZoom;
   private float _toZoom;
   private float _tweenTime;
   #endregion

   #region Life cycle
   public override void TutorialStart()
   {
      base.TutorialStart();
      
      // Without a map camera the step never completes.
      if (Main.instance.quarterMapSubController == null || Main.instance.quarterMapSubController.quarterMapCameraParentGo == null)
      {
         return;
      }

      _fromZoom = startZoom;
      _toZoom = endZoom;
      
      // If startPos is Vector3.zero then start from the current camera position.
      // Otherwise Camera move from start to center then zoom to somewhere.
      _from = startPos == Vector3.zero ? Main.instance.quarterMapSubController.quarterMapCameraParentGo.transform.position : startPos;
      _to = destPos;
      
      // May come into conflict with other action which also pan camera to center at the same time.
      _tweenTime = timeInSecond;

      // Pan and zoom camera
      Main.instance.quarterMapSubController.TweenZoom(_from, _fromZoom, _to, _toZoom, _tweenTime, OnTweenZoomComplete);
   }
   #endregion

   #region Private
   void OnTweenZoomComplete()
   {
      Main.instance.tutorialController.TutorialActionComplete();
   }
   #endregion
}
