/*
 * Bounces the local position back and forth along an axis from the position captured in Start,
 * driven by the absolute value of a sine wave.
 */
namespace RenriVo.AssistantSystem.JTransform
{
	using UnityEngine;
	
	public class JTransform_PositionSinAnimation : MonoBehaviour 
	{
		public float from = 0f;
		
		public float to = 1f;
		
		public float speed = 1f;

		public Vector3 axis;

		public float y,z;
		
		private Vector3 initialPosition;
		
		private Transform _transform;
		
		private void Awake()
		{
			_transform = transform;
		}
		
		private void Start()
		{
			// Captured in Start, so offsets are added to the local position the object had then.
			initialPosition = _transform.localPosition;
		}

		private void Update()
		{
			// The absolute sine value stays between 0 and 1 and repeats every pi/speed seconds, so
			// the distance moves between from and to.
			float position = Mathf.Lerp(from, to, Mathf.Abs(Mathf.Sin(Time.time * speed)));

			_transform.localPosition =  initialPosition + axis * position;
		}

	}
}
