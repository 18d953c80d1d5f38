/*
 * Tutorial step that slides the quarter-map camera to destPos over timeInSecond seconds, keeps the
 * current orthographic size, and reports completion from the tween's callback. If the map
 * controller or its camera parent is absent, no tween starts and no completion is reported.
 */
using UnityEngine;

using RenriVo.Controller;

namespace Player.Tutorial
{
	public class TutorialAutoActionCameraPan : TutorialAction 
	{
		public Vector3 destPos;
		public float timeInSecond;
		
		private Vector3 _to;
		private float _panTime;
		
		public void Init (Vector3 to, float panTime)
		{
			_to = to;
			_panTime = panTime;
		}
		
		public override void TutorialStart()
		{
			base.TutorialStart();
			
			Init(destPos, timeInSecond);
			if (Main.instance.quarterMapSubController == null || Main.instance.quarterMapSubController.quarterMapCameraParentGo == null)
			{
				return;
			}

			RenriVo.Controller.SubController.QuarterMapSubController quarterMapSubController = Main.instance.quarterMapSubController;
			
			// Passing the current orthographicSize makes this a pure pan with no change in zoom.
			Main.instance.quarterMapSubController.TweenZoom(
					_to, quarterMapSubController.quarterMapCamera.orthographicSize, 
					_panTime, OnPanComplete, false);
		}
		
		private void OnPanComplete ()
		{
			Main.instance.tutorialController.TutorialActionComplete();
		}
	}
}
