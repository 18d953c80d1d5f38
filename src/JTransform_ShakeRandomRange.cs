/*
 * Keeps the object jittering around a base local position. Each Play uses iTween to ease to a
 * random point within ±_axisRange of the base, over a random time between _minTimeRange and
 * _maxTimeRange. Completion sends End_ShakeRandomRange, which picks the next point, so the chain
 * continues until the tweens stop. The base is captured in Awake, in Start and again in
 * PlayFromCurrentPosition.
 */
using UnityEngine;

namespace RenriVo.AssistantSystem.JTransform;

public class JTransform_ShakeRandomRange : MonoBehaviour {
	public Vector3 _axisRange;
	
	public float _minTimeRange;
	public float _maxTimeRange;
	
	public iTween.EaseType easeType = iTween.EaseType.easeInOutCubic;
	public float autoPlayAfter = 0.0f;
	
	public bool autoPlay = true;

	Transform _transform;
	
	private Vector3 _localPosition;

	// Use this for initialization
	void Awake () {
		_transform = transform;
		_localPosition = _transform.localPosition;
	}
	
	public void Play(){
		Vector3 upp = new Vector3(Random.Range(-_axisRange.x, _axisRange.x), Random.Range(-_axisRange.y, _axisRange.y), Random.Range(-_axisRange.z, _axisRange.z) );
		
		float tweenTime = Random.Range(_minTimeRange, _maxTimeRange);
		
		iTween.MoveTo(gameObject, iTween.Hash("x", upp.x + _localPosition.x, "y", upp.y + _localPosition.y, "z", upp.z + _localPosition.z, "islocal", true,
			                                        "easeType", easeType, "time", tweenTime, "oncompletetarget", gameObject, "oncomplete", "End_ShakeRandomRange"));
	}
	
	void Start () {
		_localPosition = _transform.localPosition;
	}
	
	void OnEnable () {
		if(autoPlay){
			if(autoPlayAfter != 0){
				// Only the delayed start recaptures the base position.
				Invoke("PlayFromCurrentPosition", autoPlayAfter);
			}else{
				Play();	
			}
		}
	}
	
	public void PlayFromCurrentPosition(){
		_localPosition = _transform.localPosition;
		
		Play();
	}
	
	public void End_ShakeRandomRange(){
		Play();
	}
}
