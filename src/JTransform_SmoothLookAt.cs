using UnityEngine;

namespace RenriVo.AssistantSystem.JTransform;


public class JTransform_SmoothLookAt : MonoBehaviour {
	public Transform target;
	Transform _transform;
	public float damping = 6.0f;
	public bool smooth = true;
	// Use this for initialization
	void Awake () {
		_transform = transform;
	}
	
	// Update is called once per frame
	void LateUpdate () {
		if(target){
			if (smooth){
				// Look at and dampen the rotation
				Quaternion rotation = Quaternion.LookRotation(target.position - _transform.position);
				// Slerp by deltaTime×damping closes a fixed share of the gap each frame, about 10%
				// at 60 fps with damping 6.
				_transform.rotation = Quaternion.Slerp(_transform.rotation, rotation, Time.deltaTime * damping);
			}else {
				// Just lookat
				_transform.LookAt(target);
			}
		}
	}
	
	void Start () {
		// Make the rigid body not change rotation
		if (rigidbody){
			rigidbody.freezeRotation = true;
		}
	}
}
