/*
 * Each Update optionally resets to startPoint, then pulls the object back to maximumDistance from
 * parent along the same direction when it is farther.
 */
using UnityEngine;


public class JTransform_FollowPosition : MonoBehaviour {
	public float maximumDistance = 1f;
	public bool isCalcuatedFromStartPoint = false;
	public bool isLateUpdate = false;
	public Vector3 startPoint = Vector3.zero;
	public GameObject parent;
	
	private Transform _transform;
	
	void Awake ()
	{
		_transform = transform;
	}
	
	void Update()
	{
		if(isCalcuatedFromStartPoint)
		{
			_transform.position = startPoint;
		}
		
		Vector3 temp = _transform.position - parent.transform.position;
		if(temp.magnitude > maximumDistance)
		{
			// Example: parent at the origin, object at (3,0,4), maximumDistance 1: ratio 0.2 moves
			// it to (0.6,0,0.8).
			float ratio = maximumDistance/temp.magnitude;

			_transform.position = _transform.position - temp;
			_transform.position = _transform.position + temp*ratio;
		}
	}

	public void SetStartPoint(Vector3 p_v3StartPoint)
	{
		startPoint = p_v3StartPoint;
	}
}
