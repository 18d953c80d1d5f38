/*
 * Pulses the local scale along scaleCurve over tweenTime seconds. Start caches the original scale
 * and the ratio of the curve's last key time to tweenTime, so the whole curve fits into the tween.
 * SetCurve recomputes that ratio, and the curve needs at least one key. Play starts the pulse and
 * enables the component, and Stop restores the original scale.
 */
using UnityEngine;

namespace RenriVo.AssistantSystem.JTransform;

public class JTransform_ScaleCurve : MonoBehaviour {
	
	public Vector3 applyScaleMask;
	public AnimationCurve scaleCurve;
	public float multiply = 1;
	public float tweenTime = 1;
	public bool loop = true;
	public bool autoPlay = false;
	
	Transform _transform;
	
	private Vector3 _originalScale = new Vector3();
	private float _startTime;
	private float _endTimeOfCurve;
	private float _ratioTimeOfCurve;
	
	private bool _isPlay;
	// Use this for initialization
	void Awake () {
		_transform = transform;
	}
	
	void Start () {
		_originalScale = _transform.localScale;
		_endTimeOfCurve = scaleCurve.keys[scaleCurve.keys.Length-1].time;
		
		_ratioTimeOfCurve = _endTimeOfCurve/tweenTime;
	}
	
	void OnEnable () {
		if(autoPlay){
			Play ();
		}
	}
	
	void Update () {
		
		if(!_isPlay){
			return;	
		}
		
		float curveLerpValue = scaleCurve.Evaluate((Time.time-_startTime) * _ratioTimeOfCurve);
		
		// The factor is 1+(v-1)*multiply on each masked axis: v 1.5 with multiply 2 gives 2, and a
		// mask component of 0 collapses that axis.
		_transform.localScale = Vector3.Scale(_originalScale, applyScaleMask*(1+((curveLerpValue-1)*multiply)) );
		
		if( (Time.time-_startTime)> tweenTime ){
			if(loop){
				_startTime = Time.time + ( (Time.time-_startTime) - tweenTime);
			}else{
				// Without loop the component disables itself and restores the original scale.
				_isPlay = false;
				
				enabled = false;
				_transform.localScale = _originalScale;
			}
		}
	}
	
	public void Play(){
		_startTime = Time.time;
		_isPlay = true;
		if(!enabled) enabled = true;
	}
	
	public void Stop(){
		if(enabled) enabled = false;
		_transform.localScale = _originalScale;
	}
	
	public void SetCurve(AnimationCurve c){
		scaleCurve = c;
		_endTimeOfCurve = scaleCurve.keys[scaleCurve.keys.Length-1].time;
		
		_ratioTimeOfCurve = _endTimeOfCurve/tweenTime;
	}
}
