/*
 * Tutorial step that tweens the quarter-map camera's position and zoom together, from a start
 * setting to an end setting over timeInSecond seconds. It reports completion when the tween's
 * callback fires. The inspector values are copied into private fields just before the tween
 * starts.
 */
using UnityEngine;
using RenriVo.Controller;

namespace Player.Tutorial
{
	public class TutorialAutoActionCameraTweenZoom : TutorialAction 
	{
		public float startZoom;
		public float endZoom;
		public float timeInSecond;
		public Vector3 startPos;
		public Vector3 destPos;
		
		private Vector3 _from;
		private Vector3 _to;
		private float _fromZoom;
		private float _toZoom;
		private float _tweenTime;

		public override void TutorialStart()
		{
			base.TutorialStart();
			
			if (Main.instance.quarterMapSubController == null || Main.instance.quarterMapSubController.quarterMapCameraParentGo == null)
			{
				return;
			}
			
			_fromZoom = startZoom;
			_toZoom = endZoom;
			// A startPos of Vector3.zero means the tween starts from the camera parent's current
			// position, so the origin itself cannot be given as an explicit start.
			_from = (startPos == Vector3.zero) ? Main.instance.quarterMapSubController.quarterMapCameraParentGo.transform.position : startPos;
			_to = destPos;
			_tweenTime = timeInSecond;

			Main.instance.quarterMapSubController.TweenZoom(_from, _fromZoom, _to, _toZoom, _tweenTime, OnTweenZoomComplete);
		}
		
		private void OnTweenZoomComplete()
		{
			Main.instance.tutorialController.TutorialActionComplete();
		}
	}
}
