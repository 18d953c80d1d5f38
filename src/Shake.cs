using UnityEngine;

namespace RenriVo.AssistantSystem.JTransform;

public class Shake : MonoBehaviour {

	bool _isShaking = false;
	float _fShakeValue = 0.3f;

	float _fSpeed = 10f;

	Vector3 _vBasePos;

	public void DoShake () {
		if (!_isShaking) {
			_vBasePos = transform.position;
		}
		_isShaking = true;
		_fShakeValue = 0.3f;
	}

	// Update is called once per frame
	void Update () {
		if (!_isShaking) {
			return;
		}


		float offset = Mathf.Sin (Time.time*_fSpeed)*_fShakeValue;
		// Offsets are applied to the position held when the shake began.
		transform.position = new Vector3 (_vBasePos.x, _vBasePos.y + offset, _vBasePos.z);
		// Fades 0.2 per second, so a shake from 0.3 lasts 1.5 seconds.
		_fShakeValue -= Time.deltaTime * 0.2f;

		if (_fShakeValue < 0f) {
			_isShaking = false;
			transform.position = _vBasePos;
		}
	}
}
