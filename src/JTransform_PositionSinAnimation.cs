/*
 * Bobs the object along axis from the local position stored in Start by mapping |sin(Time.time ×
 * speed)| onto the from..to range each frame.
 */
using UnityEngine;

public class JTransform_PositionSinAnimation : MonoBehaviour {
	public float from = 0.0f;
	
	public float to = 1.0f;
	public float speed = 1.0f;
	
	public Vector3 axis;
	
	public float y = 0.0f;
	
	public float z = 0.0f;
	
	Vector3 initialPosition;
	
	Transform _transform;
	// Use this for initialization
	void Awake () {
		_transform = transform;
	}
	
	void Start () {
		initialPosition = _transform.localPosition;		
	}
	
	// Update is called once per frame
	void Update () {
		// With speed 1 the offset reaches to at about π/2 seconds and returns to from at π.
		float axisValue = Mathf.Lerp(from, to, Mathf.Abs( Mathf.Sin(Time.time * speed) ));
		
		_transform.localPosition = initialPosition + axis*axisValue;
	}
}
