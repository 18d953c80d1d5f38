/*
 * Each LateUpdate keeps X and Y rotation and sets Z from a curve sampled at yaw minus cameraYAxis,
 * modulo 360 (negative when yaw is below cameraYAxis).
 */
using UnityEngine;


public class JTransform_ArrowZRotationByYaxis : MonoBehaviour {
	public float cameraYAxis = 45f;
	public AnimationCurve zRotationByYaxis;
	private Transform _transform;
	
	void  Awake ()
	{
		_transform = transform;
	}

	void  LateUpdate ()
	{
		float yAxis = (_transform.eulerAngles.y - cameraYAxis) % 360;
		_transform.rotation = Quaternion.Euler(_transform.eulerAngles.x, _transform.eulerAngles.y, zRotationByYaxis.Evaluate(yAxis));
	}
}
