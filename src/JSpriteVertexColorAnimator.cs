/*
 * Ping-pongs the RGB colour of the first JSprite under this object between `from` and `to` over
 * `time` seconds per cycle. It repeats loopCount times, or forever at -1, then disables itself.
 * OnEnable rebuilds the curves and resets the counters, Start finds the sprite and saves its
 * colour once, and OnDisable restores that colour.
 */
using UnityEngine;
using RenriVo.AssistantSystem.J;

namespace Player.Component.Utilities;

public class JSpriteVertexColorAnimator : MonoBehaviour {
	
	public Vector3 from = new Vector3(0.0f,0.0f,0.0f);
	public Vector3 to = new Vector3(1f,1f,1f);
	public float time = 1f;
	public int loopCount = -1;
	
	JSprite _jSprite;
	Color _orignalColor;
	
	int _currentLoopCount = 0;
	
	float _accumTime = 0f;
	float _halfTime = 0f;
	
	AnimationCurve _linearInterpolationR;
	AnimationCurve _linearInterpolationG;
	AnimationCurve _linearInterpolationB;

	bool _inited;

	void Init() {
		// Inactive children are searched too. With no sprite, _jSprite stays null and Update only
		// advances time.
		JSprite[] sprites = GetComponentsInChildren<JSprite>(true);
		if(sprites != null && sprites.Length > 0)
		{
			_jSprite = sprites[0];
			_orignalColor = _jSprite.color;
		}
	}

	void Start() {
		if(!_inited) {
			Init();
			_inited = true ;
		}
	}

	void OnEnable()
	{
		// The curves cover 0 to 1, matching the 0 to 1 ratio they are evaluated with.
		_halfTime = time *0.5f;
		_linearInterpolationR = AnimationCurve.Linear(0.0f,from.x,1.0f,to.x);
		_linearInterpolationG = AnimationCurve.Linear(0.0f,from.y,1.0f,to.y);
		_linearInterpolationB = AnimationCurve.Linear(0.0f,from.z,1.0f,to.z);
		_currentLoopCount = 0;
		_accumTime = 0f;
	}

	void OnDisable()
	{
		if(_inited && _jSprite != null)
		{
			_jSprite.color = _orignalColor;
		}
	}

	// Update is called once per frame
	void Update () {
		// With loopCount 0, the component disables itself on its first Update.
		if(loopCount == -1 || _currentLoopCount < loopCount)
		{
			_accumTime += Time.deltaTime ;
			
			if(_accumTime < _halfTime)
			{
				float ratio = _accumTime / _halfTime;
				
				float curValueR = _linearInterpolationR.Evaluate(ratio);
				float curValueG = _linearInterpolationG.Evaluate(ratio);
				float curValueB = _linearInterpolationB.Evaluate(ratio);
				if(_jSprite != null)
				{
					_jSprite.color = new Color(curValueR,curValueG,curValueB);
				}
			}
			else
			{
				// Example: time 1 and _accumTime 0.75 give ratio 1 - 0.25/0.5 = 0.5. Past the full
				// cycle, the ratio turns negative.
				float ratio = 1f - ((_accumTime - _halfTime) / _halfTime);
				
				float curValueR = _linearInterpolationR.Evaluate(ratio);
				float curValueG = _linearInterpolationG.Evaluate(ratio);
				float curValueB = _linearInterpolationB.Evaluate(ratio);
				if(_jSprite != null)
				{
					_jSprite.color = new Color(curValueR,curValueG,curValueB);
				}
				
				if(ratio < 0f)
				{
					// The time is subtracted rather than zeroed, so leftover frame time carries
					// over. For example, 1.02 becomes 0.02 with a time of 1.
					_accumTime -= time;
					
					if(loopCount != -1)
					{
						++_currentLoopCount;
					}
				}
			}
		}
		else
		{
			enabled = false;
		}
	}
}
