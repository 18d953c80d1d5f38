/*
 * Each frame, keeps the object no farther than maximumDistance from the parent object, optionally
 * restarting from startPoint first, which SetStartPoint can change at runtime.
 */
namespace RenriVo.AssistantSystem.JTransform
{
	using UnityEngine;
	
	public class JTransform_FollowPosition : MonoBehaviour 
	{
		public GameObject parent;
		
		public bool isCalcuatedFromStartPoint;

		public bool isLateUpdate;
		
		public float maximumDistance = 1f;

		public Vector3 startPoint = Vector3.zero;

		private Transform _transform;

        private void Awake()
        {
            _transform = transform;
        }
        
		private void Update()
		{
			// When set, the object is reset to startPoint every frame, so the result is startPoint
			// clamped toward the parent, not the previous position.
			if (isCalcuatedFromStartPoint)
			{
				_transform.position = startPoint;
			}
			
			Vector3 offSet = _transform.position - parent.transform.position;
			
			if (offSet.magnitude > maximumDistance)
			{
				float rate = maximumDistance / offSet.magnitude;
				
				_transform.position -= offSet;
				_transform.position += offSet * rate;
			}
		}
		
		public void SetStartPoint(Vector3 p_v3StartPoint)
		{
			startPoint = p_v3StartPoint;
		}
	}
}
