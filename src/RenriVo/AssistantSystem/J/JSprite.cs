/*
 * Shows one frame of a texture atlas on a quad mesh by rewriting the mesh UVs, and plays frame
 * animations made of timed sprite indices. Sprite and animation data come either from this
 * component's serialized lists (Inside) or, in play mode, from JSpriteDataMgr by file name
 * (Outside). Awake caches both lists by id, then snapshots the mesh's UVs and colors.
 * SetSpriteInfo maps the snapshot UVs onto the chosen frame's atlas rectangle, while Update pushes
 * color changes, starts or stops the main animation when playMainAnim flips, and advances frames
 * by scaled elapsed time. It also runs in edit mode, on the shared mesh and a copied material, and
 * OnDestroy puts the original UVs and colors back.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace RenriVo.AssistantSystem.J {
	//must input the slected sprit atlas and sprite name
	[ExecuteInEditMode]
	public class JSprite : MonoBehaviour
	{
		public TextAsset texturePackerXml;
		/// <summary>
		/// Atlas size in pixels; every UV computation divides by these, and Outside data overwrites
		/// them at play time.
		/// </summary>
		public int width;
		public int height;

		[Beebyte.Obfuscator.Skip]
		public enum DataManageType
		{
			/// <summary>
			/// Inside lists are serialized here and get vertices and UVs precomputed in Awake;
			/// Outside lists are loaded from JSpriteDataMgr in play mode and used as given.
			/// </summary>
			Inside,
			Outside,
		}
		public DataManageType _sprDataManageType = DataManageType.Inside;

		public string _sprDataFileName = string.Empty; //do not add extension name because of platforms
		public List<JSpriteInfo> listJSpriteInfo;
		
		public string mainSpriteId;
		public bool showSprites = false;
		
		/// <summary>
		/// Lookup by sprite id, built in SetupJspriteData; SetSprite depends on it being built.
		/// </summary>
		private Dictionary<string, JSpriteInfo> _cachedSpriteInfo;
		
		private bool _paused;
		public bool paused {
			get {
				return _paused;
			}
			set { 
				_paused = value;
			}
		}
		public float globalSpeed = 1f;
		public Color color = Color.white;
		protected Color _oldColor = Color.white;
		
		#region animation variables
		public bool autoPlayAnimation;
		public bool destroyWhenFinishAnimation;

		public string mainAnimationId;
		public List<JSpriteAnimationInfo> listJSpriteAnimationInfo;
		private Dictionary<string, JSpriteAnimationInfo> _cacheSpriteAnimationInfos;
		#endregion animation variables

		public bool showMirrorSprite;
		public bool playMainAnim = false;
		/// <summary>
		/// Last playMainAnim value Update acted on; a difference between the two is what triggers
		/// Play or Stop.
		/// </summary>
		private bool _lastPlayerMainAnim = false;
		
		/// <summary>
		/// Scaled time spent on the current frame; leftover time carries into the next frame
		/// instead of resetting to zero.
		/// </summary>
		protected float _accTime = 0;
		private int _indexCurrentEachAnimationSprite;
		protected JSpriteAnimationInfo _currentJSpriteAnimationInfo = null;
		protected JSpriteInfo _currentJSpriteInfo = null;
		protected Transform _transform;
		protected Renderer _renderer;

		/// <summary>
		/// Called once when a non-looping animation ends, then cleared; every Play call replaces
		/// it.
		/// </summary>
		private NotifyAnimationFinishedDelegate _notifyAnimationFinishedDelegate;

		public Material materialForInspector { get; set; }


		#region Unity functions

		/// <summary>
		/// Order matters: the caches must exist before Init and OnEnable, and OnEnable, which Unity
		/// runs after Awake, needs the UV snapshot from Init to show the first sprite.
		/// </summary>
		void Awake()
		{
			_transform = transform;
			_renderer = GetComponent<Renderer>();
			
			//set cached value
			SetupJspriteData();
			
			//init
			Init();
		}

		void SetupJspriteData()
		{
			// Outside data is only fetched while playing; in edit mode the serialized lists are
			// used as they are.
			if (Application.isPlaying)
			{
				if (_sprDataManageType == DataManageType.Outside)
				{
                    JSpriteDataInfo jSpriteTemplateData = JSpriteDataMgr.Instance.GetJSpriteData(_sprDataFileName);
                    width  = jSpriteTemplateData._width;
                    height = jSpriteTemplateData._height;

                    listJSpriteInfo = jSpriteTemplateData._listSpriteInfo;
                    listJSpriteAnimationInfo = jSpriteTemplateData._listAnimationInfo;
                    jSpriteTemplateData = null;
				}
			}
			
			// cache frameInfo
			if (_cachedSpriteInfo != null)
			{
				_cachedSpriteInfo.Clear();
			}
			// Rebuilt from scratch each call; a duplicate id in the list makes Dictionary.Add
			// throw.
			_cachedSpriteInfo = new Dictionary<string, JSpriteInfo>(listJSpriteInfo.Count);
			
			for (int i=0; i<listJSpriteInfo.Count; ++i)
			{
                JSpriteInfo jSpriteInfo = listJSpriteInfo[i];
                // Only Inside sprites get vertices and UVs computed here; Outside entries are
                // stored as loaded.
                if(_sprDataManageType == DataManageType.Inside)
    				PreSetSpriteInfo(jSpriteInfo);
                _cachedSpriteInfo.Add(jSpriteInfo.id, jSpriteInfo);
			}
			
			//cache avatarAnimationID
			if (_cacheSpriteAnimationInfos != null)
			{
				_cacheSpriteAnimationInfos.Clear();
			}
			_cacheSpriteAnimationInfos = new Dictionary<string, JSpriteAnimationInfo>(listJSpriteAnimationInfo.Count);

			for (int i=0; i<listJSpriteAnimationInfo.Count; ++i)
			{
				JSpriteAnimationInfo jSpriteAnimationInfo = listJSpriteAnimationInfo[i];
				_cacheSpriteAnimationInfos.Add(
					jSpriteAnimationInfo.id,
					jSpriteAnimationInfo
					);
			}
		}

		protected Vector2[] _originalUvs;
		protected Vector2[] _currentUvs;
		protected Color[] _originalColors;
		protected Color[] _currentColors;
		protected Mesh _mesh;
		
		protected virtual void Init()
		{
			if (Application.isPlaying)
            {
                // In play mode MeshFilter.mesh gives this object its own mesh instance, so UV
                // writes stay local; in edit mode the shared mesh is edited directly, which
                // OnDestroy undoes.
                _mesh = this.GetComponent<MeshFilter>().mesh;
            } else {
                _mesh = this.GetComponent<MeshFilter>().sharedMesh;
            }

            if(_mesh != null)
            {
                _originalUvs = _mesh.uv;
                // Kept apart from _currentUvs because SetSpriteInfo always derives new UVs from
                // these originals; overwriting them would compound each frame's mapping.
                _currentUvs = new Vector2[_originalUvs.Length];
                _originalUvs.CopyTo(_currentUvs, 0);
                _originalColors = _mesh.colors;
                if (_mesh.colors.Length > 0)
                {
                    _currentColors = (Color[])_originalColors.Clone();
                } else {
                    // A mesh without vertex colors gets a zeroed array, so color starts as
                    // transparent black rather than the Inspector value.
                    _currentColors = new Color[_mesh.vertexCount];
                }
                // Seeding both color and _oldColor from the mesh means Update sees no pending
                // color change right after Init.
                color = _currentColors[0];
                _oldColor = _currentColors[0];
            }
		}
		
		/// <summary>
		/// Restores the mesh data saved in Init, destroys the inspector material copy, then drops
		/// the sprite data.
		/// </summary>
		void OnDestroy()
		{
            if(_mesh != null)
            {
    			_mesh.uv = _originalUvs;
    			_mesh.colors = _originalColors;
                _mesh = null;
            }

            if (this.materialForInspector != null)
            {
                DestroyImmediate(this.materialForInspector);
                this.materialForInspector = null;
            }
			
			ReleaseSpriteInfo();
            texturePackerXml = null;
		}

        /// <summary>
        /// Inside data is emptied in place; Outside lists only lose this component's references,
        /// and their contents are left as they are.
        /// </summary>
        public void ReleaseSpriteInfo()
        {
            if ( _cachedSpriteInfo != null)
            {
                _cachedSpriteInfo.Clear();
            }
            if( _cacheSpriteAnimationInfos != null)
            {
                _cacheSpriteAnimationInfos.Clear();
            }
            if(_sprDataManageType == DataManageType.Inside) //Outside 데이터는 해제하지 않음
            {
                if(listJSpriteInfo != null)
                {
                    for(int i = 0; i < listJSpriteInfo.Count; i++)
                    {
                        listJSpriteInfo[i].arrVt2UV  = null;
                        listJSpriteInfo[i].arrVt3Vert = null;
                    }
                    listJSpriteInfo.Clear();
                }
                if(listJSpriteAnimationInfo != null)
                {
                    for(int i = 0; i < listJSpriteAnimationInfo.Count; i++)
                    {
                        if(listJSpriteAnimationInfo[i].listEachAnimSprite != null)
                        {
                            listJSpriteAnimationInfo[i].listEachAnimSprite.Clear();
                        }
                        listJSpriteAnimationInfo[i].listEachAnimSprite = null;
                    }
                    listJSpriteAnimationInfo.Clear();
                }
            }

            _cachedSpriteInfo = null;
            _cacheSpriteAnimationInfos = null;
            listJSpriteInfo = null;
            listJSpriteAnimationInfo = null;
        }

		/// <summary>
		/// In play mode, every enable shows mainSpriteId, or the first sprite when it is empty.
		/// </summary>
		void OnEnable()
		{
			if (Application.isPlaying)
			{
				if (string.IsNullOrEmpty (mainSpriteId))
				{
					SetSpriteInfo(listJSpriteInfo[0]);
				}
				else {
					SetSprite(mainSpriteId);
				}	
				
				// playMainAnim true with _lastPlayerMainAnim false makes the next Update start the
				// main animation with a forced rewind.
				if (true == this.autoPlayAnimation && mainAnimationId != string.Empty)
				{
					this.playMainAnim = true;
					this._lastPlayerMainAnim = false;
				}
			}
			else
			{
				// The inspector material copy is made only on the first enable in the editor, and
				// the preview sprite is set only then.
				if (null == this.materialForInspector)
				{
					this.materialForInspector = new Material(this.GetComponent<Renderer>().sharedMaterial);

					if (listJSpriteInfo.Count > 0)
					{
						if (string.IsNullOrEmpty (mainSpriteId))
						{
							SetSpriteInfo(listJSpriteInfo[0]);
						}
						else {
							SetSprite(mainSpriteId);
						}
					}
				}
			}
		}

		public void Update()
		{
			// Only red, green and blue are compared, so a change to alpha alone is not pushed to
			// the mesh.
			if ((_oldColor.r != this.color.r ) || (_oldColor.g != this.color.g) || (_oldColor.b != this.color.b) )
			{
				SetColor(color);
				_oldColor = color;
			}
			
			if (playMainAnim != _lastPlayerMainAnim)
			{
				if (playMainAnim)
				{
					if (this.mainAnimationId != string.Empty)
						this.Play(this.mainAnimationId, true);
				}
				else
				{
					this.Stop();
				}
				this._lastPlayerMainAnim = playMainAnim;
			}

			// animation
			if (null == _currentJSpriteAnimationInfo || null == _currentJSpriteAnimationInfo.listEachAnimSprite ||  _currentJSpriteAnimationInfo.listEachAnimSprite.Count == 0 || _indexCurrentEachAnimationSprite < 0) {
				return;	
			}
			
			// Reached only with an animation that has frames; Stop and a finished non-looping
			// animation are skipped above because both clear the current animation.
			EachAnimSprite eachAnimSprite = _currentJSpriteAnimationInfo.listEachAnimSprite[_indexCurrentEachAnimationSprite];
			if (!_paused)
			{
				// Frame time scales by the animation's speed and globalSpeed; while paused the
				// current frame stays.
				_accTime += Time.deltaTime * this._currentJSpriteAnimationInfo.speed * globalSpeed;
			}
			
			if (_accTime >= eachAnimSprite.lifetime)
			{
				// Leftover time past the frame's lifetime can skip several frames. E.g. lifetimes
				// of 0.2 at frame 0 with _accTime 0.5: leftover 0.3, move to frame 1 leaving 0.1,
				// move to frame 2 leaving -0.1, stop; _accTime becomes -0.1 + 0.2 = 0.1, i.e. 0.1
				// into frame 2.
				float nextStepTime = _accTime - eachAnimSprite.lifetime;
				// go to next frame
				int i = _indexCurrentEachAnimationSprite;
				
				do
				{
					// no next frame
					if (_currentJSpriteAnimationInfo.listEachAnimSprite.Count <= i + 1)
					{
						i = 0;
					}
					else
					{
						++i;
					}
	
					// if loop disabled, stop animation
					if (0 == i && false == this._currentJSpriteAnimationInfo.loop)
					{
						// Reaching index 0 without loop ends the animation here and the frame last
						// shown stays on the mesh; Destroy only takes effect at the end of the
						// frame, so the callback below still runs.
						if (this.destroyWhenFinishAnimation)
						{
							Destroy(this.gameObject);
						}
						this._currentJSpriteAnimationInfo = null;

						if (_notifyAnimationFinishedDelegate != null)
						{
							_notifyAnimationFinishedDelegate();
							_notifyAnimationFinishedDelegate = null;
						}
						return;
					}
	
					nextStepTime -= this._currentJSpriteAnimationInfo.listEachAnimSprite[i].lifetime;
				} while (nextStepTime > 0);
	
				this._accTime = nextStepTime + this._currentJSpriteAnimationInfo.listEachAnimSprite[i].lifetime;
				// The frame's EachAnimSprite.index is a position in listJSpriteInfo, not a sprite
				// id.
				this._indexCurrentEachAnimationSprite = i;
				
				//change sprite frame
				SetSpriteInfo(listJSpriteInfo[_currentJSpriteAnimationInfo.listEachAnimSprite[_indexCurrentEachAnimationSprite].index]);
			}
		}
		
		/// <summary>
		/// Returns true when the requested or derived id exists; an unknown id shows the first
		/// sprite and returns false.
		/// </summary>
		public bool SetSprite(string spriteId)
		{
			if (_currentJSpriteInfo != null && _currentJSpriteInfo.id == spriteId)
			{
				return true;
			}
			
			if (!_cachedSpriteInfo.ContainsKey(spriteId))
			{
				//shadow change
				if (name.Contains("shadow") && !string.IsNullOrEmpty(mainSpriteId))
				{
					// For objects whose name contains "shadow", an unknown id is prefixed with the
					// first two '_'-separated parts of mainSpriteId; e.g. mainSpriteId "a_b_c" and
					// spriteId "d" look up "a_b_d".
					string[] mainIds = mainSpriteId.Split( new char[] {'_'} );
					if (mainIds.Length >= 2)
					{
						spriteId = mainIds[0] + "_" + mainIds[1] + "_" + spriteId;
					}
				}
			}

			JSpriteInfo jsprInfo;
			if (_cachedSpriteInfo.TryGetValue(spriteId, out jsprInfo))
			{
				this._currentJSpriteInfo = jsprInfo;
				SetSpriteInfo(this._currentJSpriteInfo);
				return true;
			}

			//set first sprite if there is no matching sprite
			SetSpriteInfo(listJSpriteInfo[0]);
			return false;
		}
		
		public void SetColor(Color color)
		{
			// Every vertex gets the same color; assigning the array back to the mesh is what
			// updates it.
			for(int i=0; i<_currentColors.Length; i++)
			{
				this._currentColors[i] = color;
			}
			_mesh.colors = _currentColors;
		}
		
		/// <summary>
		/// Linear search over the list, so it works without the id cache; an unknown id leaves the
		/// sprite unchanged.
		/// </summary>
		public void SetSpriteInspector(string p_strName)
		{
			foreach (var jSpriteInfo in listJSpriteInfo)
			{
				if (jSpriteInfo.id == p_strName)
				{
					SetSpriteInfo (jSpriteInfo);
					return;
				}
			}
		}
		
		/// <summary>
		/// Computes a quad in the XZ plane and its four atlas UVs for one sprite and stores them on
		/// the JSpriteInfo. The longer side of the sprite, or of its untrimmed original when
		/// trimmed, spans one unit; e.g. an untrimmed 200x100 sprite gives vev 0.5 and corners at x
		/// ±0.5, z ±0.25.
		/// </summary>
		private void PreSetSpriteInfo(JSpriteInfo jSpriteInfo)
		{
			float w = jSpriteInfo.width;
			float h = jSpriteInfo.height;
			
			//origin sprite size
			float oW = jSpriteInfo.oWidth;
			float oH = jSpriteInfo.oHeight;
			
			//origin sprite x, y
			float oX = jSpriteInfo.oX;
			float oY = jSpriteInfo.oY;

			float vel=1;
			float vev=1;
			
			float w_;
			float h_;
			float per_x;
			float per_y;

			float x_;
			float y_;

			// A trimmed sprite is sized as its share of the original and offset to where it sat in
			// it. E.g. original 100x100, sprite 50x40 at oX 10, oY 5: w_ 0.5, h_ 0.4; x_ = 0.01 ×
			// ((10 − 40) × 0.5) = −0.15, the centre shift from uneven left and right margins; y_ =
			// 0.01 × (50 − 45) = 0.05, the bottom edge above the original centre, with oY counted
			// from the top.
			if (jSpriteInfo.trim)
			{
				if (oW > oH)
				{
					vev = oH / oW;
				}
				else if (oH > oW)
				{
					vel = oW / oH;
				}
				
				// A rotated sprite uses h for the width and w for the height.
				if (jSpriteInfo.rotate)
				{
					w_ = h / oW * vel;
					h_ = w / oH * vev;
					per_x = w_ / h;
					per_y = h_ / w;
					x_ = per_x *((oX - (oW - (oX + h  ))) * 0.5f          );
					y_ = per_y *((oH * 0.5f - (oY + w)));
				}
				else
				{
					w_ = w / oW * vel;
					h_ = h / oH * vev;
					per_x = w_ / w;
					per_y = h_ / h;
					x_ = per_x * ((oX-(oW-(oX+w))) * 0.5f);
					y_ = per_y * ((oH*0.5f - (oY+h)));
				}
				
				if (jSpriteInfo.mirror)
				{
					x_ = -x_;
				}
				
				jSpriteInfo.arrVt3Vert = new Vector3[]
				{
					new Vector3(x_ + (-w_ * 0.5f), 0f, y_		  ),
					new Vector3(x_ + (-w_ * 0.5f), 0f, y_ + h_),
					new Vector3(x_ + ( w_ * 0.5f), 0f, y_ + h_),
					new Vector3(x_ + ( w_ * 0.5f), 0f, y_		  )
				};
				
			}
			else
			{
				if (w > h)
				{
					vev = h / w;
				}
				else if (h > w)
				{
					vel = w / h;
				}
				jSpriteInfo.arrVt3Vert = new Vector3[]
				{
					new Vector3(-0.5f * vel, 0, -0.5f * vev),
					new Vector3(-0.5f * vel, 0,  0.5f * vev),
					new Vector3( 0.5f * vel, 0,  0.5f * vev),
					new Vector3( 0.5f * vel, 0, -0.5f * vev)
				};
			}
			
			// Atlas pixel positions become 0 to 1 UVs; y is counted from the top of the atlas,
			// hence 1 - y for Unity's bottom-up V.
			float x = (float)jSpriteInfo.x / width;
			float y = (float)jSpriteInfo.y / height;
			
			float w2 = w / width;
			float h2 = h / height;
			Vector2[] vt2UVs = new Vector2[4];
			
			if (jSpriteInfo.rotate)
			{
				vt2UVs[0] = new Vector2(x, 1 - y);
				vt2UVs[1] = new Vector2(x + w2, 1 - y);
				vt2UVs[2] = new Vector2(x + w2, 1 - (y + h2));
				vt2UVs[3] = new Vector2(x, 1 - (y + h2));
			}
			else
			{
				vt2UVs[0] = new Vector2(x, 1 - (y + h2));
				vt2UVs[1] = new Vector2(x, 1 - y);
				vt2UVs[2] = new Vector2(x + w2, 1 - y);
				vt2UVs[3] = new Vector2(x + w2, 1 - (y + h2));
			}
			
			// Swapping corners 0 with 3 and 1 with 2 flips the texture across the quad.
			if(jSpriteInfo.mirror) //mirror
			{
				Vector2 temp = vt2UVs[0];
				
				vt2UVs[0] = vt2UVs[3];
				vt2UVs[3] = temp;
				
				temp = vt2UVs[1];
				
				vt2UVs[1] = vt2UVs[2];
				vt2UVs[2] = temp;
			}
			
			
			jSpriteInfo.arrVt2UV = vt2UVs;
		}
		
		/// <summary>
		/// Maps each original UV into the frame's atlas rectangle. E.g. original UVs from 0 to 1, a
		/// 512x512 atlas and a 64x64 frame at x 128, y 0: u runs 0.25 to 0.375 and v runs 0.875 to
		/// 1.0, the top of the atlas. A mirrored frame starts at its right edge with negative
		/// width, so u runs backwards.
		/// </summary>
		public virtual void SetSpriteInfo(JSpriteInfo spriteInfo)
		{
			_currentJSpriteInfo = spriteInfo;
			float _x = spriteInfo.x;
			float _y = spriteInfo.y;
			float _w = spriteInfo.width;
			float _h = spriteInfo.height;
			if (spriteInfo.mirror == true)
			{
				_x = _x + _w;
				_w = _w * (-1);
			}
			for(int i=0; i<_originalUvs.Length; i++)
			{
				_currentUvs[i].x = _originalUvs[i].x * (_w / width) + (_x / width);
				_currentUvs[i].y = _originalUvs[i].y * (_h / height) + ((_y / (-(height))) +1 - (_h / height));
			}
			_mesh.uv = _currentUvs;
		}
		
		public void Play(string animationName, bool forceRewind = false)
		{
			Play (animationName, null, forceRewind);
		}
		
		/// <summary>
		/// The callback is replaced even when the call returns early. Restarting the current
		/// animation needs forceRewind; an unknown id stops playback, while an empty cache leaves
		/// the current animation running.
		/// </summary>
		public void Play(string animationId, NotifyAnimationFinishedDelegate finishCallback, bool forceRewind = false)
		{
			_notifyAnimationFinishedDelegate = finishCallback;
			
			if (_currentJSpriteAnimationInfo != null && _currentJSpriteAnimationInfo.id == animationId && forceRewind == false)
			{
				return;
			}
			// no animation cached
			if (null != _cacheSpriteAnimationInfos && 0 == _cacheSpriteAnimationInfos.Count)
			{
				return;
			}
			
			JSpriteAnimationInfo animationInfo;
			if (_cacheSpriteAnimationInfos.TryGetValue(animationId, out animationInfo) == false)
			{
				this._currentJSpriteAnimationInfo = null;
				return;
			}
			
			this._currentJSpriteAnimationInfo = animationInfo;
			this._accTime = 0;
			
			// set random sprite index
			if (_currentJSpriteAnimationInfo.listEachAnimSprite.Count > 0)
			{
				// The start index comes from a random pick or startSpriteIndex, and that frame is
				// shown at once rather than on the next Update.
				if( _currentJSpriteAnimationInfo.isStartRandomIndex )
				{
					this._indexCurrentEachAnimationSprite = UnityEngine.Random.Range( 0, _currentJSpriteAnimationInfo.listEachAnimSprite.Count) ;
				}
				else
				{
					this._indexCurrentEachAnimationSprite = _currentJSpriteAnimationInfo.startSpriteIndex ;
				}
				
				SetSpriteInfo(listJSpriteInfo[_currentJSpriteAnimationInfo.listEachAnimSprite[_indexCurrentEachAnimationSprite].index]);
			}
		}
		
		/// <summary>
		/// Leaves the current frame on the mesh and neither calls nor clears the finish callback.
		/// </summary>
		public void Stop()
		{
			this._currentJSpriteAnimationInfo = null;
		}
		#endregion Public Functions
		
		//frame position in atlas texture
		[Serializable]
		public class JSpriteInfo
		{
		    public string id;
		    public string name;
		    /// <summary>
		    /// Pixel position and size of the frame in the atlas, with y counted from the top.
		    /// </summary>
		    public int x;
		    public int y;
		    public int width;
		    public int height;

		    /// <summary>
		    /// Trim offset and size of the untrimmed original image in pixels; PreSetSpriteInfo
		    /// reads them only when trim is set.
		    /// </summary>
		    public int oX;
		    public int oY;
		    public int oWidth;
		    public int oHeight;

		    public bool rotate;
		    public bool trim;
		    public bool mirror;
		    
			/// <summary>
			/// Only the vertex array is left out of serialization; the UV array below is saved with
			/// the sprite.
			/// </summary>
			[NonSerialized] //quad
		    public	Vector3[]	arrVt3Vert;
		    public	Vector2[]	arrVt2UV;
		}
		
		// animation
		[Serializable]
		public class JSpriteAnimationInfo
		{
			public string id;
			public bool loop;
			/// <summary>
			/// Position in listEachAnimSprite where playback starts when isStartRandomIndex is off.
			/// </summary>
			public int startSpriteIndex;
			public bool isStartRandomIndex;
			/// <summary>
			/// Multiplied with globalSpeed when accumulating frame time.
			/// </summary>
			public float speed = 1f;
			public List<EachAnimSprite> listEachAnimSprite = new List<EachAnimSprite>();
			
			public bool showEachAnimSprite = true;
		}
		
		[Serializable]
		public class EachAnimSprite
		{
			public string id;
			public int index;
			/// <summary>
			/// Time on this frame before moving on, measured in time scaled by speed and
			/// globalSpeed; defaults to 0.2.
			/// </summary>
			public float lifetime = 2f / 10f;
		}
	}
}
