/*
 * Moves the object in a straight line from its cached position to targetPosition over tweenTime
 * seconds and adds yCurve, scaled by multiplyCurve, to the height to form an arc. The tween runs
 * by hand: Play resets the clocks, and Update advances progress, optionally paced by speedCurve.
 * When progress reaches 1, Update snaps the object to the target and calls Play again if loop is
 * set. targetPosition is absolute in both local and world modes.
 */
using UnityEngine;

namespace RenriVo.AssistantSystem.JTransform;

public class JTransform_PositionYCurve : MonoBehaviour {
	public AnimationCurve yCurve;
	public float multiplyCurve = 1f;
	public Vector3 targetPosition;
	
	public bool isTargetLocalPosition = true;
	public AnimationCurve speedCurve;
	public float tweenTime = 5.0f;
	public float autoPlayAfter = 0.0f;
	public bool autoPlay = true;
	public bool loop = false;
	
	public bool useColorTweenAtStart = false;
	
	public string colorParameterName = "_Color";
	public Color colorFrom = new Color(1,1,1,0);
	public Color colorTo = new Color(1,1,1,1);
	
	public float colorTweenTime = 1.0f;
	
	private Vector3 _startPosition;
	
	private float _startTime;
	private float _accTime;
	private bool _isPlay;
	private bool _useSpeedCurve;
	
	Transform _transform;
	// Use this for initialization
	void Awake () {
		_transform = transform;
	}
	
	public void Play(){
		_isPlay = true;
		_startTime = Time.time;
		_accTime = 0;

		// Pacing by speedCurve is switched on only when the curve has at least one key.
		if(speedCurve.keys.Length > 0){
			_useSpeedCurve = true;	
		}
		
		// use only when renderer is exist
		if(useColorTweenAtStart && renderer != null){
			renderer.material.SetColor (colorParameterName, colorFrom);
			iTween.ColorTo (gameObject, colorTo, colorTweenTime);
		}
	}

	void Update () {
		if(_isPlay){
			float curveTime = (Time.time - _startTime)/tweenTime;
			// speedCurve is sampled at the wall-clock fraction and multiplies the step, so a
			// constant value of 2 with tweenTime 5 finishes in about 2.5 seconds.
			_accTime += Time.deltaTime * (_useSpeedCurve ? speedCurve.Evaluate(curveTime) : 1);
			float time = _accTime/tweenTime;
			
			if(isTargetLocalPosition){
				if(time >= 1){
					time = 1;
					_transform.localPosition = targetPosition;
					_isPlay = false;
					if(loop){
						// Play does not re-cache _startPosition, so each loop starts again from
						// the first cached position.
						Play ();
					}
				}else{
					_transform.localPosition = Vector3.Lerp (_startPosition, targetPosition, time);
				}
				
				// The height offset is applied after the lerp or the snap, so the final frame also
				// gets yCurve(1) times multiplyCurve added.
				_transform.localPosition = new Vector3(_transform.localPosition.x, _transform.localPosition.y + yCurve.Evaluate(time) * multiplyCurve, _transform.localPosition.z);
			}else{
				if(time >= 1){
					time = 1;
					
					_transform.position = targetPosition;
					_isPlay = false;
					
					if(loop){
						Play ();
					}
				}else{
					_transform.position = Vector3.Lerp (_startPosition, targetPosition, time);
				}
				
				_transform.position = new Vector3(_transform.position.x, _transform.position.y + yCurve.Evaluate(time) * multiplyCurve, _transform.position.z);
			}
		}
	}
	
	void Start () {
		
	}
	
	void OnEnable () {
		if(autoPlay){
			if(autoPlayAfter != 0){
				Invoke("PlayFromCurrentPosition", autoPlayAfter);
			}else{
				PlayFromCurrentPosition();	
			}
		}
	}
	
	public void Cache_CurrentStartPosition(){
		if(isTargetLocalPosition){
			_startPosition = _transform.localPosition;
		}else{
			_startPosition = _transform.position;
		}
	}
	
	public void PlayFromCurrentPosition(){
		Cache_CurrentStartPosition();
		Play();
	}
}
