/*
 * Animates the object into place from an offset or absolute position using iTween MoveFrom, and
 * can fade a material color at the same time. With autoPlay set, enabling the object caches its
 * current position and starts the tween, either at once or after autoPlayAfter seconds. On
 * completion iTween sends End_PositionFrom, which restores the cached position and replays while
 * loop is set. Play, the completion handler and the caching method all share _startPosition, so it
 * must be set before Play runs.
 */
using UnityEngine;

public class JTransform_PositionFrom : MonoBehaviour {
	public Vector3 positionFrom;
	
	public bool isFromLocalPosition = true;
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
	
	/// <summary>
	/// Play reads this value and it stays Vector3.zero until Cache_CurrentStartPosition runs.
	/// </summary>
	private Vector3 _startPosition;
	
	Transform _transform;
	Renderer _renderer;
	
	// Use this for initialization
	void Awake () {
		_transform = transform;
		_renderer = renderer;
		
	}
	
	public void Play(){
		if(isFromLocalPosition){
			// In local mode positionFrom is an offset from the cached start: start (0,2,0) and
			// positionFrom (0,5,0) jump to (0,7,0) and ease back to (0,2,0).
			iTween.MoveFrom(gameObject, iTween.Hash("x", positionFrom.x + _startPosition.x, "y", positionFrom.y + _startPosition.y, "z", positionFrom.z + _startPosition.z, "islocal", true,
			                                        "easeType", easeType, "time", tweenTime, "oncompletetarget", gameObject, "oncomplete", "End_PositionFrom"));
			
		}else {
			iTween.MoveFrom(gameObject, iTween.Hash("x", positionFrom.x, "y", positionFrom.y, "z", positionFrom.z, 
			                                        "easeType", easeType, "time", tweenTime, "oncompletetarget", gameObject, "oncomplete", "End_PositionFrom"));
			
		}
		// use only when renderer is exist
		if(useColorTweenAtStart && _renderer != null){
			_renderer.material.SetColor (colorParameterName, colorFrom);
			// ValueTo passes each interpolated Color to Update_ColorTween by method name.
			iTween.ValueTo (gameObject, iTween.Hash("from", colorFrom, "to", colorTo, "time", colorTweenTime, "onupdatetarget", gameObject, "onupdate", "Update_ColorTween"));
		}
	}
	
	void Update_ColorTween (Color color) {
		if(_renderer != null){
			_renderer.material.SetColor (colorParameterName, color);
		}
	}
	
	void Start () {
		
	}
	
	void OnEnable () {
		if(autoPlay){
			if(autoPlayAfter != 0){
				// Invoke finds the method by its string name, so the name must match the method
				// exactly.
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
	
	public void End_PositionFrom(){
		if(loop){
			if(isFromLocalPosition){
				_transform.localPosition = _startPosition;
			}else{
				_transform.position = _startPosition;
			}
			Play();
		}
	}
	
	public void Cache_CurrentStartPosition(){
		if(isFromLocalPosition){
			_startPosition = _transform.localPosition;
		}else{
			_startPosition = _transform.position;
		}
	}
	
	void OnDestroy () {
		iTween.Stop(gameObject);
	}
}
