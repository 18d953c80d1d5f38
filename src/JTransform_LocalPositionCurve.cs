/*
 * Offsets the local position from its rest value by per-axis curves over time, then stops, loops
 * or idles. Awake records the rest position and calls InitCurve, which turns off axes with empty
 * curves, takes the run length from the latest last key and places the object at the curves'
 * start. Play stamps the start time and enables the component; Update samples the curves, and
 * disabling the component puts the rest position back.
 */
using UnityEngine;

public class JTransform_LocalPositionCurve : MonoBehaviour {
	public bool x = true;
	public bool y = true;
	public bool z = true;
	public AnimationCurve curveX;
	public bool xInvese;
	public AnimationCurve curveY;
	public bool yInvese;
	public AnimationCurve curveZ;
	public bool zInvese;
	public float multiply = 1;
	public float speed = 1;
	public bool loop;
	public bool ignoreTimeScale;
	public bool playOnAwake;
	
	private float _lifeTime;
	private float _timeAnimationStarted;
	private Vector3 _orginalLocalPosition;
	private Transform _transform;

	void Awake () {
		_transform = transform;
		_orginalLocalPosition = _transform.localPosition;
		InitCurve();
		
		// Disabled here, Update doesn't run until Play enables the component.
		if(!playOnAwake)
			enabled = false;
	}
	
	// reCalculated _lifeTime to play animation
	void InitCurve()
	{
		float pos_x = _orginalLocalPosition.x;
		float pos_y = _orginalLocalPosition.y;
		float pos_z = _orginalLocalPosition.z;
		float lifeTimeX=0, lifeTimeY=0, lifeTimeZ=0;
		
		if (x && curveX != null)
		{
			if (curveX.keys.Length == 0)
				x = false;
			else
			{
				// Each axis's run length is the time of its last key; the longest axis decides
				// when the animation ends.
				lifeTimeX = curveX.keys[curveX.length-1].time;
				pos_x = _orginalLocalPosition.x + curveX.Evaluate(0);
			}
		}
		
		if (y && curveY != null)
		{
			if (curveY.keys.Length == 0)
				y = false;
			else
			{
				lifeTimeY = curveY.keys[curveY.length-1].time;
				pos_y = _orginalLocalPosition.y + curveY.Evaluate(0);
			}
		}
		
		if (z && curveZ != null)
		{
			if (curveZ.keys.Length == 0)
				z = false;
			else
			{
				lifeTimeZ = curveZ.keys[curveZ.length-1].time;
				pos_z = _orginalLocalPosition.z + curveZ.Evaluate(0);
			}
		}
		
		_lifeTime = Mathf.Max(lifeTimeX, lifeTimeY, lifeTimeZ);
		
		_transform.localPosition = new Vector3(pos_x, pos_y, pos_z);
	}
		
	public void Play()
	{
		float time;
		if(ignoreTimeScale)
		{	
			time = Time.realtimeSinceStartup;
		}else{
			time = Time.time;
		}
		
		_timeAnimationStarted = time;
		
		enabled = true;
	}
	
	/// <summary>
	/// Null arguments keep the current curve. InitCurve then recomputes the run length and start
	/// position, but axes it turned off earlier stay off.
	/// </summary>
	public void SetCurve(AnimationCurve p_CurveX, AnimationCurve p_CurveY, AnimationCurve p_CurveZ)
	{
		if(p_CurveX != null)
			curveX = p_CurveX;
		
		if(p_CurveY != null)
			curveY = p_CurveY;
		
		if(p_CurveZ != null)
			curveZ = p_CurveZ;
		
		InitCurve();
	}
	
	void OnEnable()
	{
		if(playOnAwake)
			Play();
	}
	
	void OnDisable()
	{
		_transform.localPosition = _orginalLocalPosition;
	}
	
	void Update () 
	{
		float pos_x,pos_y,pos_z;
		
		float elapsed;
		if(ignoreTimeScale)
		{
			elapsed = Time.realtimeSinceStartup;
			// Keeps elapsed from going negative when the stored start time is ahead of the
			// real-time clock.
			if(_timeAnimationStarted > Time.realtimeSinceStartup)
			{
				_timeAnimationStarted = elapsed;
			}
			
		}else{
			elapsed = Time.time;
		}
		
		// Playback lasts _lifeTime/speed seconds while the curves are read at elapsed*speed.
		// Example: a last key at 2 and speed 2 run for 1 second, and 0.5 seconds in samples t = 1.
		if (elapsed < _timeAnimationStarted+_lifeTime/speed)
		{
			if (x)
            { 
				// The curve value is negated when xInvese is set, scaled by multiply and added to
				// the rest x.
				pos_x = _orginalLocalPosition.x + curveX.Evaluate((elapsed-_timeAnimationStarted)*speed) * (xInvese?-1:1) * multiply; 
			}
			else { 
				pos_x = _orginalLocalPosition.x;
			}

			if (y)
            { 
				pos_y = _orginalLocalPosition.y + curveY.Evaluate((elapsed-_timeAnimationStarted)*speed) * (yInvese?-1:1) * multiply; 
			}
			else {
				
				pos_y = _orginalLocalPosition.y;
			}

			if (z)
            { 
				pos_z = _orginalLocalPosition.z + curveZ.Evaluate((elapsed-_timeAnimationStarted)*speed) * (zInvese?-1:1) * multiply; 
			}
			else {
				pos_z = _orginalLocalPosition.z;
			}
			
			_transform.localPosition = new Vector3(pos_x, pos_y, pos_z);
		}
		else 
		{
			if (loop)
            {
				// Looping restarts the clock; the frame that ends a pass doesn't move the object.
				_timeAnimationStarted = elapsed;	
			}
			else
            {
				// Disabling triggers OnDisable, which snaps back to the rest position; with
				// playOnAwake the component stays enabled and leaves the object at its last
				// sampled position.
				if (!playOnAwake)
					enabled = false;
			}

		}
	}
}
