/*
 * Moves this object by a fraction of how far a watched camera has travelled since Start, giving a
 * parallax-style offset, and optionally rescales it from the camera's orthographic size. Awake
 * caches the transform. Start picks the camera and records the original object position, scale and
 * camera position. LateUpdate then reapplies the offset each frame and calls UpdateScale.
 */
using UnityEngine;

namespace Player.Component.Effect;

public class Effect_MovingPlaneForOrthoCamera : MonoBehaviour {
	//==========================================================================
	public Camera lookAtCamera;
	//==========================================================================
	public Vector3 applyPositionMask = new Vector3(1f,1f,1f);
	/// <summary>
	/// This is the fraction of camera travel applied, scaled per axis by applyPositionMask, where a
	/// 0 freezes that axis.
	/// </summary>
	public float multiplyPosition = 0.5f;

	public bool isScale;

	public float multiplyScale = 1f;
	public float minOrthographicSize = 1f;
	public float maxOrthographicSize = 10f;
	//==========================================================================
	private Vector3 _originalPosition;
	private Transform _transform;
	//==========================================================================
	private Vector3 _originalScale = Vector3.zero;
	//==========================================================================
	private Transform _transformlookAtCamera;
	private Vector3 _originalCameraPosition;
	//==========================================================================
	void Awake () {
		_transform = transform;
	}

	// Use this for initialization
	void Start () {
		if (lookAtCamera == null) {
			// Falls back to the main camera when none is assigned, since everything below reads
			// the camera's transform.
			lookAtCamera = Camera.main;
		}
		_originalPosition = _transform.position;
		if (_originalScale == Vector3.zero) {
			_originalScale = _transform.localScale;
		}
		_originalCameraPosition = lookAtCamera.transform.position;
		_transformlookAtCamera = lookAtCamera.transform;

		// The camera position was captured just above, so this offset is zero and the object
		// starts at its original position.
		Vector3 distancePosition = _transformlookAtCamera.position - _originalCameraPosition;
		_transform.position = (_originalPosition + Vector3.Scale(distancePosition * multiplyPosition,applyPositionMask));
	}

	void LateUpdate () {
		// LateUpdate runs after the frame's Update calls, so camera moves made in this frame are
		// already in place.
		if (lookAtCamera != null) {

			// Example: the camera moved (4,0,-2), multiplyPosition is 0.5 and the mask is (1,0,1),
			// so the object is offset by (2,0,-1).
			Vector3 distancePosition = _transformlookAtCamera.position - _originalCameraPosition;
			_transform.position = (_originalPosition + Vector3.Scale(distancePosition * multiplyPosition,applyPositionMask));

			UpdateScale();
		}
	}

	public void UpdateScale() {
		if (isScale) {
			// A zero scale means the original was not captured yet, so it is taken on first use.
			if (_originalScale == Vector3.zero) {
				_originalScale = _transform.localScale;
			}
			// Example: size 5.5, min 1, max 10 and multiplyScale 1 give ratio 0.45, and Lerp(1,
			// 10, 0.45) is 5.05, so the scale becomes the original times 5.05. Lerp clamps the
			// ratio to the range 0 to 1.
			float ratio = (lookAtCamera.orthographicSize - minOrthographicSize) / maxOrthographicSize;
			_transform.localScale = (_originalScale * Mathf.Lerp(minOrthographicSize,maxOrthographicSize * multiplyScale,ratio));
		}
	}
}
