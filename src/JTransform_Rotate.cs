/*
 * Spins the object around axis in local space by speed times 10 degrees per second.
 */
using UnityEngine;

namespace RenriVo.AssistantSystem.JTransform;

public class JTransform_Rotate : MonoBehaviour {
	Transform _transform;
	public Vector3 axis = Vector3.up;
	public float speed = 10.0f;
	// Use this for initialization
	void Awake () {
		_transform = transform;
	}
	
	void Update () {
		_transform.Rotate(axis, Time.deltaTime * speed * 10);
	}
}
