/*
 * Moves the object from its cached position to a target with iTween MoveTo, and can also tween the
 * material color with ColorTo. With autoPlay set, enabling the object caches the current position
 * and starts the tween, either immediately or after autoPlayAfter seconds. On completion iTween
 * sends End_PositionTo, which jumps back to the cached start and replays while loop is set.
 */
using UnityEngine;

namespace RenriVo.AssistantSystem.JTransform;

public class JTransform_PositionTo : MonoBehaviour {
	public Vector3 to;
	
	public bool isTargetLocalPosition = true;
	public iTween.EaseType easeType = iTween.EaseType.easeInOutCubic;
	public float tweenTime = 5.0f;
	public float autoPlayAfter = 0.0f;
	public bool autoPlay = true;
	public bool loop = true;
	
	public bool useColorTweenAtStart = false;
	
	public string colorParameterName = "_Color";
	public Color colorFrom = new Color(1,1,1,0);
	public Color colorTo = new Color(1,1,1,1);
	
	public float colorTweenTime = 1.0f;
	
	private Vector3 _startPosition;
	
	public void Play(){
		if(isTargetLocalPosition){
			// In local mode to is an offset: start (1,0,0) and to (0,3,0) end at (1,3,0).
			iTween.MoveTo(gameObject, iTween.Hash("x", to.x + _startPosition.x, "y", to.y + _startPosition.y, "z", to.z + _startPosition.z, "islocal", true,
			                                        "easeType", easeType, "time", tweenTime, "oncompletetarget", gameObject, "oncomplete", "End_PositionTo"));
			
		}else {
			iTween.MoveTo(gameObject, iTween.Hash("x", to.x, "y", to.y, "z", to.z, 
			                                        "easeType", easeType, "time", tweenTime, "oncompletetarget", gameObject, "oncomplete", "End_PositionTo"));
			
		}
		// use only when renderer is exist
		if(useColorTweenAtStart && renderer != null){
			// Setting colorFrom first makes ColorTo fade from that color instead of the current
			// one.
			renderer.material.SetColor (colorParameterName, colorFrom);
			iTween.ColorTo (gameObject, colorTo, colorTweenTime);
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
	
	public void PlayFromCurrentPosition(){
		Cache_CurrentStartPosition();
		Play();
	}
	
	public void End_PositionTo(){
		if(loop){
			if(isTargetLocalPosition){
				// Jumping back to the start lets each loop repeat the same travel.
				transform.localPosition = _startPosition;
			}else{
				transform.position = _startPosition;
			}
			Play();
		}
	}
	
	public void Cache_CurrentStartPosition(){
		if(isTargetLocalPosition){
			_startPosition = transform.localPosition;
		}else{
			_startPosition = transform.position;
		}
	}
}
