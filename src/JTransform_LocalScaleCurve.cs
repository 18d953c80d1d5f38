/*
 * Scales the object's local scale by per-axis curves over time, then stops, loops or idles. Awake
 * records the rest scale and calls InitCurve, which turns off axes with empty curves, takes the
 * run length from the latest last key and sets the starting scale. Play stamps the start time and
 * enables the component; Update applies the curves each frame, and OnDisable restores the rest
 * scale.
 */
using UnityEngine;

public class JTransform_LocalScaleCurve : MonoBehaviour {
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
	private Vector3 _orginalLocalScale;
	private Transform _transform;
	
	void Awake () {
		_transform = transform;
		_orginalLocalScale = _transform.localScale;
		InitCurve();
		
		if(!playOnAwake)
		{
			// Update then runs only after Play enables the component.
			enabled = false;
		}
	}
	
	/// <summary>
	/// ReCalculated time life time of animation
	/// </summary>
	void InitCurve()
    {
		float localScaleX = _orginalLocalScale.x;
		float localScaleY = _orginalLocalScale.y;
		float localScaleZ = _orginalLocalScale.z;
		float lifeTimeX=0, lifeTimeY=0, lifeTimeZ=0;
		
		if (x && curveX != null)
		{
			if (curveX.keys.Length == 0)
				x = false;
			else
            {
				// The axis whose last key comes latest sets the run length.
				lifeTimeX = curveX.keys[curveX.length-1].time;
				// The start value here multiplies the rest scale by the curve, as Update does.
				localScaleX = _orginalLocalScale.x * curveX.Evaluate(0);
			}
		}
		
		if (y && curveY != null)
		{
			if (curveY.keys.Length == 0)
				y = false;
			else
            {
				lifeTimeY = curveY.keys[curveY.length-1].time;
				localScaleY = _orginalLocalScale.y * curveY.Evaluate(0);
			}
		}
		
		if (z && curveZ != null)
		{
			if (curveZ.keys.Length == 0)
				z = false;
			else
            {
				lifeTimeZ = curveZ.keys[curveZ.length-1].time;
				localScaleZ = _orginalLocalScale.z * curveZ.Evaluate(0);
			}
		}
		
		_lifeTime = Mathf.Max(lifeTimeX, lifeTimeY, lifeTimeZ);
		
		_transform.localScale = new Vector3(localScaleX, localScaleY, localScaleZ);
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
	/// scale, but axes it turned off earlier stay off.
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
	
	void  OnEnable()
    {
		if(playOnAwake)
			Play();
	}
	
	void  OnDisable()
	{
		_transform.localScale = _orginalLocalScale;
	}
	

	void  Update ()
	{
		float scale_x,scale_y,scale_z;
		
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
		
		// Runs for _lifeTime/speed seconds, reading the curves at elapsed*speed.
		if (elapsed < _timeAnimationStarted + _lifeTime/speed)
		{
			if (x) {
                // multiply scales the curve's distance from 1. A curve value of 1.5 with multiply
                // 2 gives (0.5*2+1) = 2, doubling the rest scale, and multiply 0 keeps the rest
                // scale. xInvese then negates the result, mirroring the axis.
                scale_x = _orginalLocalScale.x * (((curveX.Evaluate((elapsed - _timeAnimationStarted) * speed) - 1) * multiply + 1) * (xInvese ? -1 : 1));
			}
			else { 
				scale_x = _orginalLocalScale.x;
			}

			if (y) {
				scale_y =  _orginalLocalScale.y * (((curveY.Evaluate((elapsed-_timeAnimationStarted)*speed) - 1) * multiply + 1) * (yInvese?-1:1));
			}
			else {
				scale_y = _orginalLocalScale.y;
			}

			if (z) {
				scale_z = _orginalLocalScale.z * (((curveZ.Evaluate((elapsed-_timeAnimationStarted)*speed) - 1) * multiply + 1) * (zInvese?-1:1));
			}
			else {
				scale_z = _orginalLocalScale.z;
			}
			
			_transform.localScale = new Vector3(scale_x, scale_y, scale_z);
		}
		else {
			if (loop) {
				// Looping restarts the clock; this frame leaves the scale unchanged.
				_timeAnimationStarted = elapsed;	
			}
			else {
				// Disabling calls OnDisable, which restores the rest scale; with playOnAwake the
				// component stays enabled and holds the last sampled scale.
				if (!playOnAwake)
						enabled = false;
			}
		}
	}
}
