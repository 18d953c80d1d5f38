using UnityEngine;

namespace RenriVo.AssistantSystem.JTransform;

public class Shake : MonoBehaviour {

	bool _isShaking = false;
	float _fShakeValue = 0.3f;

	float _fSpeed = 10f;

	public void DoShake () {
		_isShaking = true;
		_fShakeValue = 0.3f;
	}

	// Update is called once per frame
	void Update () {
		if (!_isShaking) {
			return;
		}


		float offset = Mathf.Sin (Time.time*_fSpeed)*_fShakeValue;
		// Offsets build on the current position each frame.
		transform.position = new Vector3 (transform.position.x, transform.position.y + offset, transform.position.z);
		// Fades 0.2 per second, so a shake from 0.3 lasts 1.5 seconds.
		_fShakeValue -= Time.deltaTime * 0.2f;

		if (_fShakeValue < 0f) {
			_isShaking = false;
		}
	}
}
