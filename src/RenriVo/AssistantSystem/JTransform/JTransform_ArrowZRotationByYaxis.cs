/*
 * Each frame after Update, keeps the object's x and y rotation and sets its z roll from a curve
 * sampled at its yaw relative to cameraYAxis.
 */
namespace RenriVo.AssistantSystem.JTransform
{
	using UnityEngine;
	
	public class JTransform_ArrowZRotationByYaxis : MonoBehaviour 
	{
		public AnimationCurve zRotationByYaxis;

		public float cameraYAxis = 45f;

		private Transform _transform;
		
		private void Awake()
		{
			_transform = transform;
		}
		
		private void LateUpdate()
		{
			// eulerAngles.y lies in 0 to 360 and C# % keeps the sign, so with the default 45 the
			// curve is sampled from -45 up to below 315 (yaw 10 gives -35).
			float yAxis = (_transform.eulerAngles.y - cameraYAxis) % 360;
			
			_transform.rotation = Quaternion.Euler(
				_transform.eulerAngles.x,
				_transform.eulerAngles.y,
				zRotationByYaxis.Evaluate(yAxis)
				);
		}
	}
}
