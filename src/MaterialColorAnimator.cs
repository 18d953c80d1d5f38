/*
 * Ping-pongs a grey level on a named colour property of every material on the first Renderer under
 * this object, between `from` and `to`. It uses the same half-cycle timing and loop counting as
 * JSpriteVertexColorAnimator. Start caches the renderer and the original colours once, and
 * OnDisable writes those colours back. OnDestroy destroys the renderer's material instances.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Player.Component.Utilities;

public class MaterialColorAnimator : MonoBehaviour {
	
	public float from = 0.0f;
	public float to = 1f;
	public float time = 1f;
	public int loopCount = -1;
	public string colorPropertyName = "_Color";
	
	private List<Color> _originalColors = new List<Color>();
	int _currentLoopCount = 0;
	
	float _accumTime = 0f;
	float _halfTime = 0f;
	
	AnimationCurve _linearInterpolation;
	Renderer _cachedRenderer;
	int _countMaterials;

	bool _inited;

	void Init() {
		// Inactive children are included. With no Renderer at all, indexing [0] throws.
		_cachedRenderer = GetComponentsInChildren<Renderer>(true)[0];
		// Reading Renderer.materials yields per-renderer material instances, which OnDestroy later
		// destroys.
		_countMaterials = _cachedRenderer.materials.Length;
		_originalColors.Clear();
		for(int i=0;i<_countMaterials;++i)
		{
			// Original colours are stored by material index, and OnDisable restores them by the
			// same index.
			_originalColors.Add(_cachedRenderer.materials[i].GetColor(colorPropertyName));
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
		// Each half of the cycle lasts time/2, one rising and one falling.
		_halfTime = time *0.5f;
		// The curve spans 0 to 1 and is sampled with a 0 to 1 ratio.
		_linearInterpolation = AnimationCurve.Linear(0.0f,from,1f,to);
		_currentLoopCount = 0;
		_accumTime = 0f;
	}
	
	void OnDestroy()
	{
		if(_inited) {
			for(int i=0;i<_countMaterials;++i)
			{
				RenriVo.Base.RenriVoUtility.DestroyImmediate(_cachedRenderer.materials[i]);
			}
		}
		_cachedRenderer = null;
	}
	
	void OnDisable()
	{
		if(_inited) {
			Material[] _cachedMaterials = _cachedRenderer.materials;
			for(int i=0;i<_countMaterials;++i)
			{
				_cachedMaterials[i].SetColor(colorPropertyName,_originalColors[i]);
			}
			// Renderer.materials hands back an array, so the edited array is assigned back to the
			// renderer.
			_cachedRenderer.materials = _cachedMaterials;
		}
	}
	// Update is called once per frame
	void Update () {
		// loopCount -1 loops forever, and any other count stops after that many full cycles.
		if(loopCount == -1 || _currentLoopCount < loopCount)
		{
			_accumTime += Time.deltaTime ;
			
			if(_accumTime < _halfTime)
			{
				float ratio = _accumTime / _halfTime;
				
				float curValue = _linearInterpolation.Evaluate(ratio);
				Material[] _cachedMaterials = _cachedRenderer.materials;
				for(int i=0;i<_countMaterials;++i)
				{
					// The three-argument Color constructor sets alpha to 1, so the property's
					// alpha is 1 while animating.
					_cachedMaterials[i].SetColor(colorPropertyName,new Color(curValue,curValue,curValue));
				}
				_cachedRenderer.materials = _cachedMaterials;
			}
			else
			{
				// Example: time 2 and _accumTime 1.5 give ratio 1 - 0.5/1 = 0.5, which is halfway
				// back toward `from`.
				float ratio = 1f - ((_accumTime - _halfTime) / _halfTime);
				float curValue = _linearInterpolation.Evaluate(ratio);
				Material[] _cachedMaterials = _cachedRenderer.materials;
				for(int i=0;i<_countMaterials;++i)
				{
					_cachedMaterials[i].SetColor(colorPropertyName,new Color(curValue,curValue,curValue));
				}
				_cachedRenderer.materials = _cachedMaterials;
				
				if(ratio < 0f)
				{
					// Subtracting a full cycle keeps the frame time past the cycle end, rather
					// than resetting to zero.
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
