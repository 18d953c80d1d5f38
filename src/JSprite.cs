/*
 * Displays one rectangle of a texture atlas on a mesh by rewriting the mesh UVs, and animates by
 * switching rectangles over time. Awake turns the serialized sprite and animation lists into id
 * dictionaries, then calls Init, which takes the mesh and snapshots its UVs and vertex colors.
 * OnEnable picks the starting sprite. Each Update pushes color edits, reacts to the playMainAnim
 * toggle, and advances the running animation by scaled time. Every sprite change ends in
 * SetSpriteInfo, and OnDestroy writes the snapshotted UVs and colors back to the mesh.
 */
using UnityEngine;
using System.Collections.Generic; 

public delegate void NotifyAnimationFinishedDelegate();

[ExecuteInEditMode]
public class JSprite : MonoBehaviour {

	#region component
    public TextAsset texturePackerXml;
	/// <summary>
	/// Pixel width of the whole atlas; SetSpriteInfo divides sprite x and width by it to get UVs,
	/// so it must be nonzero. height plays the same role for y.
	/// </summary>
	public int  width;      // Mix between texturePackwerXml or manual input
	public int  height;
    public string mainSpriteId;
	public bool showSprites;
	
	#region sprite info
	/// <summary>
	/// Order matters: animation frames refer to entries by position (EachAnimSprite.index), and
	/// entry 0 is the fallback sprite.
	/// </summary>
	public List<JSpriteInfo> listJSpriteInfo = new List<JSpriteInfo>();
    /// <summary>
    /// Built once in Awake from listJSpriteInfo; SetSprite looks ids up here, so entries added to
    /// the list later are not found.
    /// </summary>
    private Dictionary<string, JSpriteInfo> _cachedSpriteInfo;
    #endregion sprite info	
	
	#region globaloverride
	/// <summary>
	/// Multiplies every animation's own speed when Update accumulates time; 0 freezes playback much
	/// as paused does.
	/// </summary>
	public float globalSpeed =1.0f;

	private bool _paused;
	/// <summary>
	/// Only stops _accTime from growing; color updates and the playMainAnim toggle still run while
	/// paused.
	/// </summary>
	public bool paused
	{
		get { 
			return _paused; 
		}
		set {
			_paused = value;
		}
	}
	#endregion globaloverride		


	#region animation info
    public bool autoPlayAnimation;
    public bool destroyWhenFinishAnimation;
    public string mainAnimationId;
    public List<JSpriteAnimationInfo> listJSpriteAnimationInfo = new List<JSpriteAnimationInfo>();
    private Dictionary<string, JSpriteAnimationInfo> _cacheSpriteAnimationInfos;
    public bool showMirrorSprite;
    /// <summary>
    /// Compared each Update with _lastPlayerMainAnim, so flipping it starts (true) or stops (false)
    /// the main animation once per change.
    /// </summary>
    public bool playMainAnim;
    private bool _lastPlayerMainAnim;
    #endregion animation info
    
	#region color
    public Color color = Color.white;
    protected Color _oldColor = Color.white;
	#endregion	
	
    #endregion

    #region variable
    /// <summary>
    /// Scaled time spent on the current frame; Play resets it to 0, and it carries leftover time
    /// over when frames advance.
    /// </summary>
    protected float _accTime;
    private int _indexCurrentEachAnimationSprite;
    protected JSpriteAnimationInfo _currentJSpriteAnimationInfo;
    protected JSpriteInfo _currentJSpriteInfo;
    protected Transform _transform;
    protected Renderer _renderer;
    private NotifyAnimationFinishedDelegate _notifyAnimationFinishedDelegate;
    /// <summary>
    /// The original arrays hold the mesh data as Init found it and are written back in OnDestroy;
    /// the current arrays are working buffers rewritten on each sprite or color change.
    /// </summary>
    protected Vector2[] _originalUvs;
    protected Vector2[] _currentUvs;
    protected Color[] _originalColors;
    protected Color[] _currentColors;
    protected Mesh _mesh;
    #endregion variable

    #region main function
    void Awake()
    {
        _transform = transform;
        _renderer = renderer;
        // Dictionary.Add throws ArgumentException on a repeated id, so sprite ids, and the
        // animation ids below, must be unique.
        _cachedSpriteInfo = new Dictionary<string, JSpriteInfo>(listJSpriteInfo.Count);

        // convert to dictionary for quick search
        for (int i = 0; i < listJSpriteInfo.Count; i++)
        {
            JSpriteInfo info = listJSpriteInfo[i];
            _cachedSpriteInfo.Add(info.id, info);
        }

        _cacheSpriteAnimationInfos = new Dictionary<string, JSpriteAnimationInfo>(listJSpriteAnimationInfo.Count);
        for (int i = 0; i < listJSpriteAnimationInfo.Count; i++)
        {
            JSpriteAnimationInfo info = listJSpriteAnimationInfo[i];
            _cacheSpriteAnimationInfos.Add(info.id, info);
        }
        Init();
    }

    protected virtual void Init()
    {
        if (Application.isPlaying)
        {
            // In play mode MeshFilter.mesh hands back a per-object copy, so UV edits don't touch
            // the shared asset; in edit mode the shared mesh itself is edited, which is why
            // OnDestroy restores it.
            _mesh = GetComponent<MeshFilter>().mesh;
        }
        else
        {
            _mesh = GetComponent<MeshFilter>().sharedMesh;
        }

		if (_mesh!=null) {
			_originalUvs = _mesh.uv;
			// _currentUvs is a separate buffer so SetSpriteInfo can keep mapping from the
			// untouched originals.
			_currentUvs = new Vector2[_originalUvs.Length];
			_originalUvs.CopyTo(_currentUvs, 0);

			_originalColors = _mesh.colors;
			if (_mesh.colors.Length > 0) {
				_currentColors = (Color[])_originalColors.Clone();
			} else {
            	// A mesh without vertex colors gives an empty array; the new buffer holds default
            	// Color values (0,0,0,0), so color and _oldColor start as transparent black.
            	_currentColors = new Color[_mesh.vertexCount];
			}
			color = _currentColors[0];
			_oldColor = _currentColors[0];
		}
    }

    void OnDestroy()
    {
        if (_mesh != null)
        {
			
            _mesh.uv = _originalUvs;
            
            _mesh.colors = _originalColors;
            // Unity will auto destroy this when leaving play mode
            // we only need to clean the material
            _mesh = null;
        }

        // clean the material generated
        if (materialForInspector != null)
        {
            RenriVo.Base.RenriVoUtility.DestroyImmediate(materialForInspector);
            materialForInspector = null;
        }

        texturePackerXml = null;
    }

    public Material materialForInspector { get; set; }

    void OnEnable()
    {
        if (Application.isPlaying)
        {
            // An empty mainSpriteId means the first list entry, so the list must not be empty in
            // play mode.
            if (string.IsNullOrEmpty(mainSpriteId))
            {
                SetSpriteInfo(listJSpriteInfo[0]);
            }
            else
            {
                SetSprite(mainSpriteId);
            }

            //animation
            if (autoPlayAnimation && mainAnimationId != string.Empty)
            {
                // The animation is not started here; the next Update sees playMainAnim differ from
                // _lastPlayerMainAnim and calls Play with rewind.
                playMainAnim = true;
                _lastPlayerMainAnim = false;
            }
        }
        else // in editor mode
        {
            // only run this code look like it is running in play mode, we will create a new material
            if (materialForInspector == null)
            {
                // Runs only while no inspector material exists; the copy made here is destroyed in
                // OnDestroy.
                materialForInspector = new Material(renderer.sharedMaterial);

                // just init first sprite
                if (listJSpriteInfo.Count > 0)
                {
                    if (string.IsNullOrEmpty(mainSpriteId))
                    {
                        SetSpriteInfo(listJSpriteInfo[0]);
                    }
                    else
                    {
                        SetSprite(mainSpriteId);
                    }
                }
            }
        }
    }

	// Update is called once per frame
	public void Update () {
		
        // Only RGB is compared, so a change to alpha alone does not reach the mesh.
        if (_oldColor.r != color.r || _oldColor.g != color.g || _oldColor.b != color.b)
        {
			SetColor(color);
            _oldColor = color;
        }

        if (playMainAnim != _lastPlayerMainAnim)
        {
            if (playMainAnim)
            {
                if (mainAnimationId != string.Empty)
                {
                    Play(mainAnimationId, true);
                }
            }
            else
            {
                Stop();
            }
            _lastPlayerMainAnim = playMainAnim;
        }

        // playing animation
        if (_currentJSpriteAnimationInfo == null
            || _indexCurrentEachAnimationSprite < 0
            || _currentJSpriteAnimationInfo.listEachAnimSprite.Count == 0) return;

        // Reached only with an active animation that has frames; Stop, an unknown id in Play, or a
        // finished non-looping animation sets the info to null and makes Update return above.
        EachAnimSprite eachAnimSprite = _currentJSpriteAnimationInfo.listEachAnimSprite[_indexCurrentEachAnimationSprite];

        if (!_paused) {
            // Example: delta 0.1 s, animation speed 2 and globalSpeed 0.5 add 0.1 to _accTime.
            _accTime += Time.deltaTime * _currentJSpriteAnimationInfo.speed * globalSpeed;
        }
        if (_accTime >= eachAnimSprite.lifetime)
        {
            // if _accTime < 2 (ex: lag 2 frame)
            // we must change sprite with _accTime: 0 frame - 2 frame
            float remainingTime = _accTime - eachAnimSprite.lifetime;

            // update animSprite to _accTime between eachAnimSprite.lifetime -> eachAnimSprite.lifetime * 2
            int tmpIndexCurrentEachAnimationSprite = _indexCurrentEachAnimationSprite;
            // Skips as many frames as the leftover time covers. Example with three 0.2 frames,
            // index 0 and _accTime 0.5: leftover is 0.3; the step to 1 leaves 0.1 and the step to
            // 2 leaves -0.1 and stops; _accTime becomes 0.1 and the index 2.
            do
            {
                // Wraps with modulo; landing on 0 means a full pass has been played.
                tmpIndexCurrentEachAnimationSprite = (tmpIndexCurrentEachAnimationSprite + 1) % _currentJSpriteAnimationInfo.listEachAnimSprite.Count;
                // finish animation
                if (tmpIndexCurrentEachAnimationSprite == 0 && !_currentJSpriteAnimationInfo.loop)
                {
                    // destroy this object when finish its animation
                    if (destroyWhenFinishAnimation)
                    {
                        // Destroy takes effect after the current frame, so the finish callback
                        // below still runs.
                        Destroy(gameObject);
                    }
                    // Clearing the info makes later Updates return early; the last shown frame
                    // stays on screen.
                    _currentJSpriteAnimationInfo = null;
                    if (_notifyAnimationFinishedDelegate != null)
                    {
                        _notifyAnimationFinishedDelegate();
                        // Cleared after firing, so a callback runs at most once per Play.
                        _notifyAnimationFinishedDelegate = null;
                    }
                    return;
                }
                remainingTime -= _currentJSpriteAnimationInfo.listEachAnimSprite[tmpIndexCurrentEachAnimationSprite].lifetime;
            }
            while (remainingTime > 0);
            // _accTime after finish loop: -eachAnimSprite_currentAnim.xxx < remainingTime < 0
            _accTime = remainingTime + _currentJSpriteAnimationInfo.listEachAnimSprite[tmpIndexCurrentEachAnimationSprite].lifetime;
            _indexCurrentEachAnimationSprite = tmpIndexCurrentEachAnimationSprite;
            // The frame's index is a position in listJSpriteInfo, not a sprite id.
            SetSpriteInfo(listJSpriteInfo[_currentJSpriteAnimationInfo.listEachAnimSprite[_indexCurrentEachAnimationSprite].index]);
        }	
	
	
	}
    #endregion main function

    #region sprite function
    public bool SetSprite(string spriteId)
    {
        // Asking for the sprite already shown does nothing and reports success.
        if (_currentJSpriteInfo != null && _currentJSpriteInfo.id == spriteId) return true;
        JSpriteInfo info;
        // get info from cache
        if (_cachedSpriteInfo.TryGetValue(spriteId, out info))
        {
            _currentJSpriteInfo = info;
            SetSpriteInfo(_currentJSpriteInfo);
            return true;
        }
        else
        {
            // Unknown ids fall back to the first entry and return false.
            SetSpriteInfo(listJSpriteInfo[0]);
            return false;
        }
    }

    public void SetColor(Color color)
    {
        // Every vertex gets the same color; _currentColors and _mesh must already be set by Init.
        for (int i = 0; i < _currentColors.Length; i++)
        {
            _currentColors[i] = color;
        }

        _mesh.colors = _currentColors;
    }

    public void SetSpriteInspector(string p_strName)
    {
        // Linear search by id, so it works without the dictionary Awake builds; unknown names
        // change nothing.
        foreach (JSpriteInfo info in listJSpriteInfo)
        {
            if (info.id == p_strName)
            {
                SetSpriteInfo(info);
                break;
            }
        }
    }

    public virtual void SetSpriteInfo (JSpriteInfo spriteInfo) {
		_currentJSpriteInfo = spriteInfo;
		float x = spriteInfo.x;
		float y = spriteInfo.y;
		float w = spriteInfo.width;
		float h = spriteInfo.height;


		// Mirroring starts at the right edge with a negative width, so U runs right to left across
		// the mesh.
		if( spriteInfo.mirror ) {
            x = x + w;
			w = w*(-1);
		}

		// Maps each original UV (taken as 0..1) into the atlas rectangle, flipping Y because atlas
		// y counts from the top. Example: atlas 512x256 and sprite x 128, y 0, 64x64 give U
		// 0.25..0.375 and V 0.75..1.
		for( int i=0; i < _originalUvs.Length; i++ ) {
            _currentUvs[i].x = _originalUvs[i].x * (w / width) + x / width;
            _currentUvs[i].y = _originalUvs[i].y * (h / height) + (-(y / height) + 1 - h / height);
		}
        _mesh.uv = _currentUvs;
    }
    #endregion sprite function

    #region animation function
    public void Play(string animationName, bool forceRewind = false)
    {
        // Passing no callback also clears any callback set by an earlier Play.
        Play(animationName, null, forceRewind);
    }

    public void Play(string animationId, NotifyAnimationFinishedDelegate finishCallback, bool forceRewind = false)
    {
        // The callback is replaced before the same-animation check, so it changes even when
        // playback carries on untouched.
        _notifyAnimationFinishedDelegate = finishCallback;

        // already playing this animation
        if (_currentJSpriteAnimationInfo != null && _currentJSpriteAnimationInfo.id == animationId && !forceRewind) return;

        JSpriteAnimationInfo animationInfo;
        // An unknown id stops playback instead of keeping the previous animation.
        if (!_cacheSpriteAnimationInfos.TryGetValue(animationId, out animationInfo))
        {
            _currentJSpriteAnimationInfo = null;
            return;
        }
        _currentJSpriteAnimationInfo = animationInfo;
        _accTime = 0;

		if (_currentJSpriteAnimationInfo.listEachAnimSprite.Count > 0) {
			if (_currentJSpriteAnimationInfo.isStartRandomIndex)
			{
				// Random.Range with int arguments excludes the upper bound, so any existing frame
				// can be chosen.
				_indexCurrentEachAnimationSprite = Random.Range(0, _currentJSpriteAnimationInfo.listEachAnimSprite.Count);
			}
			else
			{
				_indexCurrentEachAnimationSprite = _currentJSpriteAnimationInfo.startSpriteIndex;
			}
			SetSpriteInfo(listJSpriteInfo[_currentJSpriteAnimationInfo.listEachAnimSprite[_indexCurrentEachAnimationSprite].index]);
		}
    }

    /// <summary>
    /// Leaves the current sprite on screen; _accTime and the frame index stay until the next Play
    /// resets them.
    /// </summary>
    public void Stop()
    {
        _currentJSpriteAnimationInfo = null;
    }
    #endregion animation function

    #region struct
    /// <summary>
    /// Pixel rectangle of one sprite in the atlas, with y counted from the top. JSpritePlane reads
    /// the oX..oHeight, rotate and trim fields to rebuild trimmed or rotated quads; mirror flips
    /// the sprite horizontally.
    /// </summary>
    [System.Serializable]
    public class JSpriteInfo
    {
        public string id;
        public string name;
        public int x;
        public int y;
        public int width;
        public int height;
        public int oX;
        public int oY;
        public int oWidth;
        public int oHeight;
        public bool rotate;
        public bool trim;
        public bool mirror;
    }

    /// <summary>
    /// Named frame sequence. speed scales time for this animation only, and startSpriteIndex is the
    /// first frame unless isStartRandomIndex is set.
    /// </summary>
    [System.Serializable]
    public class JSpriteAnimationInfo
    {
        public string id;
        public bool loop;
        public int startSpriteIndex;
        public bool isStartRandomIndex;
        public float speed = 1.0f;
        public List<EachAnimSprite> listEachAnimSprite = new List<EachAnimSprite>();
        public bool showEachAnimSprite = true;
    }

    /// <summary>
    /// One frame: a position in listJSpriteInfo and how long the frame lasts in scaled seconds.
    /// </summary>
    [System.Serializable]
    public class EachAnimSprite
    {
        public string id;
        public int index;
        public float lifetime = 0.2f;
    }
    #endregion struct
}
