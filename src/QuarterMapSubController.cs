/*
 * Runs a quarter-view map: an orthographic camera rig, the island background prefab, a ground tile
 * quad framed by four border strips, a trigger floor for ground picking, and a pathfinder object.
 * Init must run first because it creates the pathfinder that Activate switches on.
 * LoadBgIslandMaterials must run before Activate, because CreateBaseTileObject reads the loaded
 * materials. Activate stores the scroll bounds, resets the guide grid, and builds the camera
 * before the map and island. Repeated calls to UpdateCamera pick between tweened zoom, tweened
 * pan, drag panning with swipe inertia, and pinch zoom. Every camera move passes through
 * ClampCameraPosition.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using Player;
using Player.Bg;
using Player.Guild;
using AI;

#region Refactoring_Renamer
public class QuarterMapSubController : MonoBehaviour
{
    #region For Dummy / Instance Function FromBuilderDataIterator

    /// <summary>
    /// Offset used twice. Each camera sits at 25 times this vector from the rig origin, giving
    /// (-18.7085, 29.99975, -18.7085). The base tile parent and the border strips are shifted
    /// against it.
    /// </summary>
    public static UnityEngine.Vector3 QUATER_CAMERA_POS = new Vector3(-0.74834f, 1.19999f, -0.74834f);
    public static UnityEngine.Color AndroidGreenColor = new Color32(255, 250, 255, 255);

    public const int ORTHOGRAPHIC_DEFAULT_SIZE = 10;
    public const int ORTHOGRAPHIC_GUILDMAP_SIZE = 28;
    public const float DragThreshold = 0.007f;
    public const float HERO_SIZE = 1.5f;

    /// <summary>
    /// Both flags are read only by UpdateCamera, and only while no tween zoom is running; a tween
    /// zoom ignores them.
    /// </summary>
    public bool disableScroll { get; set; }
    public bool disableZoom { get; set; }
    /// <summary>
    /// Set to true by UpdateCameraZoom whenever a pinch changes the size.
    /// </summary>
    public bool isCameraZoomed { get; set; }

    /// <summary>
    /// Creates the pathfinder. It must run before Activate, which calls SetActive on it. Each call
    /// instantiates a fresh pathfinder object.
    /// </summary>
    public void Init()
    {
        CreatePathFinder();
        disableScroll = false;
        disableZoom = false;
    }

    // <Resource Loading 텀 길어지는거 방지> [Bg Tile Map Islnad Material Loading]
    public void LoadBgIslandMaterials()
    {
        // These materials are assigned in CreateBaseTileObject. If this has not run before
        // Activate, the tiles are built while these fields are still null.
        _baseTileMaterial = ResourceManager.instance.LoadResource<Material>(baseTileMaterialRes);
        _baseTileMaterialForEditMode = ResourceManager.instance.LoadResource<Material>(baseTileMaterialForEditModeRes);
        _baseTileMaterialForEditGuildMode = ResourceManager.instance.LoadResource<Material>(baseTileMaterialForEditGuildModeRes);
        _baseTileBorderLMaterial = ResourceManager.instance.LoadResource<Material>(baseTileBorderLMaterialRes);
        _baseTileBorderRMaterial = ResourceManager.instance.LoadResource<Material>(baseTileBorderRMaterialRes);
        _baseTileGuildEditBorderMaterial = ResourceManager.instance.LoadResource<Material>(baseTileGuildEditBorderMaterialRes);
    }

    /// <summary>
    /// The scroll bounds are set first, because CreateQuarterMapCamera derives orthographicSizeMax
    /// from them. The camera is created before the island, because CreateIsland in EDIT_GUILD
    /// places the island along the camera's forward axis.
    /// </summary>
    public void Activate(string islandResourcePath,
                         float scrollMinX, float scrollMaxX,
                         float scrollMinZ, float scrollMaxZ)
    {
        this.scrollMinX = scrollMinX;
        this.scrollMaxX = scrollMaxX;
        this.scrollMinZ = scrollMinZ;
        this.scrollMaxZ = scrollMaxZ;

        // Refills the whole guide grid on every activation, so placeable areas do not carry over
        // from an earlier session.
        InitGuideTile();

        CreateQuarterMapCamera();
        
        CreateQuarterMap();
        CreateIsland(islandResourcePath);
        
        ActivePathFinder();
        
        Mode = EMode.NORMAL;

        enabled = true;
    }

    /// <summary>
    /// Tears down the camera, map and island but keeps the pathfinder and the loaded materials, so
    /// Activate can run again without Init or LoadBgIslandMaterials.
    /// </summary>
    public void Deactivate()
    {
        DestroyQuarterMapCamera();
        DestroyQuarterMap();
        DestroyIsland();
        HideCanDeployArea();

        enabled = false;
    }

    /// <summary>
    /// Drops the material and undeployable-area references, then runs the same teardown as
    /// Deactivate. The camera and island teardown methods null-check first, so running this after
    /// Deactivate is harmless.
    /// </summary>
    void OnDestroy()
    {
        _baseTileMaterial = null;
        _baseTileMaterialForEditMode = null;
        _baseTileMaterialForEditGuildMode = null;
        _baseTileBorderLMaterial = null;
        _baseTileBorderRMaterial = null;
        _baseTileGuildEditBorderMaterial = null;

        _undeployableArea = null;

        DestroyQuarterMapCamera();
        DestroyQuarterMap();
        DestroyIsland();
    }

    #endregion
    
    #region Mode

    /// <summary>
    /// Plain storage with no side effects. Activate sets NORMAL; before that the default enum value
    /// NONE applies.
    /// </summary>
    public EMode Mode
    {
        get { return _eMode; }
        set
        {
            _eMode = value;
        }
    }

    #endregion

    #region pathfinder

    public GameObject pathFinderPrefab;

    public AI.PathFinder pathFinder { get; private set; }

    void CreatePathFinder()
    {
        // The prefab must carry an AI.PathFinder component on its root, or pathFinder ends up
        // null.
        pathFinder = (Instantiate(pathFinderPrefab) as GameObject).GetComponent<AI.PathFinder>();
    }

    void ActivePathFinder()
    {
        pathFinder.gameObject.SetActive(true);
    }

    void DestroyAstarPath()
    {
        Destroy(pathFinder.gameObject);
    }

    #endregion

    #region camera

    /// <summary>
    /// The rig prefab must contain at least one Camera among its children. The first camera found
    /// becomes quarterMapCamera.
    /// </summary>
    public GameObject quarterMapCameraParentPrefab;

    public GameObject quarterMapCameraParentGo { get; private set; }

    public Camera quarterMapCamera { get; private set; }
    public Camera[] quarterMapCameras { get; private set; }

    /// <summary>
    /// The pinch zoom and the clamping TweenZoom overload keep the size between these limits.
    /// CreateQuarterMapCamera overwrites the maximum.
    /// </summary>
    public float orthographicSizeMin = 4f;
    public float orthographicSizeMax = 27f;
    
    /// <summary>
    /// The bounds are measured along the flattened camera right and up axes, not along world x and
    /// z. ClampCameraPosition keeps the visible ground rectangle inside them. Activate overwrites
    /// these defaults.
    /// </summary>
    public float scrollMinX = -19f;
    public float scrollMaxX = 77f;
    public float scrollMinZ = -70f;
    public float scrollMaxZ = 42f;

    /// <summary>
    /// Written by ClampCameraPosition from the position before clamping, so they can lie outside
    /// the scroll bounds.
    /// </summary>
    public float currentScrollMinX;
    public float currentScrollMaxX;
    public float currentScrollMinZ;
    public float currentScrollMaxZ;


    /// <summary>
    /// Returns early when no rig exists. It centres the rig at (22,0,-22), the middle of the 44×44
    /// tile grid, which spans x 0..44 and z 0..-44 in the tile helpers. It then resets every
    /// camera's size and offset. Null entries are skipped.
    /// </summary>
    public void ResetCameraTransform()
    {
        if (null == quarterMapCameraParentGo ||
            quarterMapCameras == null)
            return;

        quarterMapCameraParentGo.transform.localPosition = new Vector3(22f, 0f, -22f);
        for (int i = 0; i < quarterMapCameras.Length; ++i)
        {
            if (quarterMapCameras[i] != null)
            {
                quarterMapCameras[i].transparencySortMode = TransparencySortMode.Orthographic;
                quarterMapCameras[i].orthographicSize = ORTHOGRAPHIC_DEFAULT_SIZE;
                quarterMapCameras[i].transform.localPosition = QUATER_CAMERA_POS * 25f;
            }
        }
        if (quarterMapCameras.Length > 0)
        {
            // Picks the first camera again, in case quarterMapCamera still points at an older
            // object.
            quarterMapCamera = quarterMapCameras[ 0 ];
        }
    }

    /// <summary>
    /// The rig is instantiated only once; later calls just reset it. The camera also becomes the
    /// raycast camera for input. It must exist before any pan, zoom, clamp or ground-projection
    /// helper runs.
    /// </summary>
    public void CreateQuarterMapCamera()
    {
        if (quarterMapCameraParentGo == null)
        {
            quarterMapCameraParentGo = Instantiate(quarterMapCameraParentPrefab) as GameObject;
            quarterMapCameras = quarterMapCameraParentGo.GetComponentsInChildren<Camera>();
            for (int i = 0; i < quarterMapCameras.Length; ++i)
            {
                quarterMapCameras[i].transparencySortMode = TransparencySortMode.Orthographic;
                quarterMapCameras[i].orthographicSize = ORTHOGRAPHIC_DEFAULT_SIZE;
                quarterMapCameras[i].transform.localPosition = QUATER_CAMERA_POS * 25f;
            }
            quarterMapCamera = quarterMapCameras[ 0 ];
            
        }
        ResetCameraTransform();

        JGUI.instance.RaycastCamera = quarterMapCamera;

        _shakeCameraAni = quarterMapCameraParentGo.GetComponentInChildren<Animation>();

        // Flattens the camera's right vector onto the ground plane. Panning adds multiples of this
        // vector to the rig position.
        _axisRight = quarterMapCamera.transform.right;        _axisRight.y = 0;        _axisRight.Normalize();
        // Flattens the camera's up vector onto the ground. _invAxisUp is that ground direction
        // expressed in camera space; its y part converts a camera-space vertical distance back
        // into a distance along _axisUp in ClampCameraPosition.
        _axisUp = quarterMapCamera.transform.up;              _axisUp.y = 0;           _axisUp.Normalize();        _invAxisUp = quarterMapCamera.transform.InverseTransformDirection(_axisUp);
        // Factor that stretches the vertical view extent and the vertical drag distance into
        // ground distance along _axisUp.
        _upLength = 1.333341f;

        // Half the scroll width divided by the screen ratio gives the size at which the view is
        // exactly as wide as the scroll area. With the defaults -19..77 (half width 48) and a
        // ratio of 16/9, the maximum is 27.
        float scrollAreaWidth = (scrollMaxX - scrollMinX) * 0.5f;

        // this calculates the size of the orthographic camera.
        orthographicSizeMax = scrollAreaWidth / JGUI.instance.screenRatio;
    }

    /// <summary>
    /// Turns the rig position into camera space. The x part is the distance along _axisRight.
    /// Dividing the y part by _invAxisUp.y recovers the distance along _axisUp, because _axisRight
    /// has no camera-space y. The half extents of the view are the size times the screen ratio
    /// across, and the size times _upLength up. Each axis is clamped on its own, and the minimum
    /// side wins when the view is wider than the bounds. Example: size 10 and ratio 1.5 give a half
    /// width of 15; a centre at -10 makes the left edge -25, below -19, so the centre moves to -4.
    /// </summary>
    public Vector3 ClampCameraPosition(Vector3 cameraPos)
    {
        float cameraGroundSizeZ = quarterMapCamera.orthographicSize;
        float cameraGroundSizeX = JGUI.instance.screenRatio * cameraGroundSizeZ;
        cameraGroundSizeZ *= _upLength;

        Vector3 adjustPositionByxzAxis = quarterMapCamera.transform.InverseTransformDirection(cameraPos);
        float screenCenterX = adjustPositionByxzAxis.x,
              screenCenterZ = adjustPositionByxzAxis.y / _invAxisUp.y;

        this.currentScrollMinX = (screenCenterX - cameraGroundSizeX);
        this.currentScrollMaxX = (screenCenterX + cameraGroundSizeX);
        this.currentScrollMinZ = (screenCenterZ - cameraGroundSizeZ);
        this.currentScrollMaxZ = (screenCenterZ + cameraGroundSizeZ);

        bool isOver = false;
        if (this.currentScrollMinX < scrollMinX)
        {
            screenCenterX = scrollMinX + cameraGroundSizeX;
            isOver |= true;
        }
        else if (this.currentScrollMaxX > scrollMaxX)
        {
            screenCenterX = scrollMaxX - cameraGroundSizeX;
            isOver |= true;
        }

        if (this.currentScrollMinZ < scrollMinZ)
        {
            screenCenterZ = scrollMinZ + cameraGroundSizeZ;
            isOver |= true;
        }
        else if (this.currentScrollMaxZ > scrollMaxZ)
        {
            screenCenterZ = scrollMaxZ - cameraGroundSizeZ;
            isOver |= true;
        }

        // The position is rebuilt only when an axis was clamped. Otherwise the input, including
        // its y, is returned unchanged. A rebuilt position has y 0, because both axes are flat.
        if (isOver)
        {
            cameraPos = (this._axisRight * screenCenterX) + (this._axisUp * screenCenterZ);
        }
        return cameraPos;
    }

    /// <summary>
    /// All cameras share one size. The rig is clamped again afterwards, because zooming out widens
    /// the view and can push an edge past the bounds.
    /// </summary>
    public void ApplyOrthographicSize(float orthographicSize)
    {
        for (int i = 0; i < quarterMapCameras.Length; ++i)
        {
            quarterMapCameras[i].orthographicSize = orthographicSize;
        }
        quarterMapCameraParentGo.transform.localPosition = ClampCameraPosition(quarterMapCameraParentGo.transform.localPosition);
    }

    // destroy

    public void DestroyQuarterMapCamera()
    {
        if (quarterMapCameraParentGo != null)
        {
            // quarterMapCamera and quarterMapCameras still refer to the destroyed cameras. The
            // null checks elsewhere rely on Unity's == treating destroyed objects as null.
            Destroy(quarterMapCameraParentGo);
            quarterMapCameraParentGo = null;
        }
    }

    // camera effect

    private Animation _shakeCameraAni;
    private float _lastShakeTime;

    /// <summary>
    /// A running shake is stopped and restarted from the beginning. The time check lets only one
    /// restart happen per frame, even if several callers ask.
    /// </summary>
    public void ShakeCamera()
    {
        if( _shakeCameraAni != null && _lastShakeTime != Time.time)
        {
            if(_shakeCameraAni.isPlaying)
            {
                _shakeCameraAni.Stop();
            }

            _shakeCameraAni.wrapMode = WrapMode.Once;
            _shakeCameraAni.Play();

            _lastShakeTime = Time.time;
        }
    }

    private bool _isSwipeCamera;
    private float _fSwipeCameraStartTime;
    private Vector3 _deltaCameraHitPos;

    /// <summary>
    /// During a tween zoom the disable flags are ignored and pinch zoom never runs. Pan and tween
    /// pan run only for the size-only TweenZoom overloads, which set _enablePanDuringTweenZoom.
    /// </summary>
    public void UpdateCamera()
    {
        if(_isTweenZoom)
        {
            if(_enablePanDuringTweenZoom)
            {
                if(_isTweenPan)
                {
                    UpdateCameraTweenPan();
                }

                UpdateCameraPan();
            }

            UpdateCameraTweenZoom();
        }
        else
        {
            if(disableScroll == false)
            {
                if(_isTweenPan)
                {
                    UpdateCameraTweenPan();
                }

                UpdateCameraPan();
            }

            if(disableZoom == false)
            {
                UpdateCameraZoom();
            }
        }
    }
    
    /// <summary>
    /// With one finger dragging, the drag is measured from the touch's start point.
    /// _oldDragDeltaPos holds the offset already applied, so each frame moves the rig only by the
    /// increment.
    /// </summary>
    public void UpdateCameraPan()
    {
        if (!JGUI.instance.isGameInputAllowed)
            return;

        if (quarterMapCamera == null)
            return;

        bool isChangedCameraPos = false;
        Vector3 cameraParentGoPosition = Vector3.zero;

        if (JGUI.instance.fingerInputs.Count == 1)
        {
            if (JGUI.instance.isInputDrag)
            {
                JGUI.FingerInput fingerInput = JGUI.instance.fingerInputs.ElementAt(0).Value;

                if (fingerInput.touchPhase == TouchPhase.Moved &&
                    fingerInput.isRayhit == true)
                {
                    float height = quarterMapCamera.orthographicSize * 2.0f;
                    float width = height * JGUI.instance.screenRatio;

                    // Pixels become world units through the visible width. Example: size 10 and
                    // ratio 1.5 give a 30-unit width; on a 1500-pixel screen, moving the finger
                    // 100 pixels left moves the rig 2 units along _axisRight, so the ground
                    // follows the finger.
                    float axisRightMove = (fingerInput.beganPoint.x - fingerInput.currentPoint.x) * width / Screen.width;
                    float axisUpMove = (fingerInput.currentPoint.y - fingerInput.beganPoint.y) * height * _upLength / Screen.height;

                    Vector3 travelOffset = (_axisRight * axisRightMove) + (_axisUp * axisUpMove);

                    // This increment is also kept for swipe inertia after release.
                    _deltaCameraHitPos = travelOffset - _oldDragDeltaPos;

                    cameraParentGoPosition = quarterMapCameraParentGo.transform.localPosition + _deltaCameraHitPos;

                    isChangedCameraPos = true;

                    _oldDragDeltaPos = travelOffset;
                }
                else
                {
                    // Release starts the inertia timer and clears the accumulated offset, so the
                    // next drag measures from its own start point.
                    if (fingerInput.touchPhase == TouchPhase.Ended ||
                        fingerInput.touchPhase == TouchPhase.Canceled)
                    {
                        _isSwipeCamera = true;
                        _fSwipeCameraStartTime = Time.time;
                        _oldDragDeltaPos = Vector3.zero;
                    }
                }
            }
        }
        else if (JGUI.instance.fingerInputs.Count == 0)
        {
            // With no fingers down, the last per-frame increment decays. Each frame it is
            // multiplied by Lerp(0.8, 0, seconds since release). The effect compounds, and after
            // one second the factor is 0 and inertia stops. Example: at 0.5 s the factor is 0.4.
            if (_isSwipeCamera)
            {
                float gainDelta = 1.0f;
                float fLifeTime = ((Time.time - _fSwipeCameraStartTime) * gainDelta);
                if( fLifeTime >= 1.0f)
                {
                    fLifeTime = 1.0f;
                    _isSwipeCamera = false;
                }

                _deltaCameraHitPos *= Mathf.Lerp(0.8f, 0.0f, fLifeTime);

                cameraParentGoPosition = quarterMapCameraParentGo.transform.localPosition + _deltaCameraHitPos;
                isChangedCameraPos = true;
            }
        }

        if (isChangedCameraPos)
        {
            quarterMapCameraParentGo.transform.localPosition = ClampCameraPosition(cameraParentGoPosition);
        }
    }

    Vector3 _oldDragDeltaPos = Vector3.zero;

    /// <summary>
    /// Pinch state from the moment a second touch began: finger distance, camera size, screen
    /// midpoint and rig position. Each pinch frame is computed from this snapshot, not from the
    /// previous frame.
    /// </summary>
    float prevDist;
    float prevOrthographicSize;
    Vector3 prevCenterPos;
    Vector3 prevCameraPos;
    float curDist;

    /// <summary>
    /// Needs at least two touches and reads only the first two. Spreading the fingers reduces the
    /// size, which zooms in. Example: size 10 at a distance of 200, fingers now 400 apart, gives
    /// size 5.
    /// </summary>
    public void UpdateCameraZoom()
    {
        if (!JGUI.instance.isGameInputAllowed)
            return;

        if (JGUI.instance.fingerInputs.Count >= 2)
        {
            JGUI.FingerInput touch0 = JGUI.instance.fingerInputs.ElementAt(0).Value;
            JGUI.FingerInput touch1 = JGUI.instance.fingerInputs.ElementAt(1).Value;

            if (touch0.touchPhase == TouchPhase.Began || touch1.touchPhase == TouchPhase.Began)
            {

                touch0.beganRayhitPosition = touch0.currentRayhitPosition;
                touch1.beganRayhitPosition = touch1.currentRayhitPosition;
                touch0.beganMatrixPoint = touch0.currentMatrixPoint;
                touch1.beganMatrixPoint = touch1.currentMatrixPoint;
                touch0.beganPoint = touch0.currentPoint;
                touch1.beganPoint = touch1.currentPoint;

                // At least 1 pixel, so touches at the same point cannot give a zero denominator.
                prevDist = Mathf.Max(Vector3.Distance(touch0.beganPoint, touch1.beganPoint), 1f);


                prevOrthographicSize = quarterMapCamera.orthographicSize;


                prevCenterPos = touch0.currentPoint + (touch1.currentPoint - touch0.currentPoint) * 0.5f;

                prevCameraPos = quarterMapCameraParentGo.transform.localPosition;
            }

            curDist = Mathf.Max(Vector3.Distance(touch0.currentPoint, touch1.currentPoint), 1f);

            // Only true before any snapshot was taken, for example when the pinch started before
            // input was allowed.
            if (prevOrthographicSize == 0)
            {
                prevOrthographicSize = quarterMapCamera.orthographicSize;
            }

            float destOrthographicSize = prevOrthographicSize * prevDist / curDist;
            
            if (destOrthographicSize < orthographicSizeMin)
            {
                destOrthographicSize = orthographicSizeMin;
                // When clamped, the stored start distance is rescaled so the limit matches the
                // current spread, and reversing the pinch leaves the limit at once. Example: min
                // 4, snapshot size 10, spread 600 gives a stored distance of 240; at a spread of
                // 500 the size becomes 4.8.
                prevDist = orthographicSizeMin * curDist / prevOrthographicSize;
            }
            else if (destOrthographicSize > orthographicSizeMax)
            {
                destOrthographicSize = orthographicSizeMax;
                prevDist = orthographicSizeMax * curDist / prevOrthographicSize;
            }

            ApplyOrthographicSize(destOrthographicSize);

            isCameraZoomed = true;

            // Moving the midpoint pans the rig relative to its snapshot position, using the new
            // size, so the spot between the fingers tracks them.
            Vector3 curCenterPos = touch0.currentPoint + (touch1.currentPoint - touch0.currentPoint) * 0.5f;

            float height = quarterMapCamera.orthographicSize * 2.0f;
            float width = height * JGUI.instance.screenRatio;

            float axisRightMove = (prevCenterPos.x - curCenterPos.x) * width / Screen.width;
            float axisUpMove = (curCenterPos.y - prevCenterPos.y) * height * _upLength / Screen.height;

            Vector3 travelOffset = (this._axisRight * axisRightMove) + (_axisUp * axisUpMove);

            quarterMapCameraParentGo.transform.localPosition = ClampCameraPosition(prevCameraPos + travelOffset);

            // When either finger lifts, the start points are moved to the current ones. A
            // remaining single-finger drag then measures from here and does not jump back to where
            // it first touched.
            if (touch0.touchPhase == TouchPhase.Canceled || touch0.touchPhase == TouchPhase.Ended ||
                touch1.touchPhase == TouchPhase.Canceled || touch1.touchPhase == TouchPhase.Ended)
            {
                touch0.beganRayhitPosition = touch0.currentRayhitPosition;
                touch1.beganRayhitPosition = touch1.currentRayhitPosition;

                touch0.beganMatrixPoint = touch0.currentMatrixPoint;
                touch1.beganMatrixPoint = touch1.currentMatrixPoint;

                touch0.beganPoint = touch0.currentPoint;
                touch1.beganPoint = touch1.currentPoint;

                _oldDragDeltaPos = Vector3.zero;
            }
        }
    }
    

    #region TweenPan

    bool _isTweenPan;
    float _tweenPanStartTime;
    float _tweenPanTime;
    Vector3 _TweenPanFromPosition;
    Vector3 _TweenPanToPosition;

    /// <summary>
    /// Only starts the tween. UpdateCamera moves the rig when scrolling is allowed, or during a
    /// pan-enabled tween zoom. The input flag stays as set here; the end of the pan does not change
    /// it.
    /// </summary>
    public void TweenPan(Vector3 toPosition, float tweenTime, bool inputAllowed = true)
    {
        _isTweenPan = true;
        _tweenPanStartTime = Time.time;
        _tweenPanTime = tweenTime;
        _TweenPanFromPosition = quarterMapCameraParentGo.transform.localPosition;
        _TweenPanToPosition = toPosition;

        JGUI.instance.isGameInputAllowed = inputAllowed;
    }

    public void UpdateCameraTweenPan()
    {
        // Normalized time, passed through the shared ease curve. The tween ends once the eased
        // value reaches 1, and the rig then snaps exactly to the target. The drag pan still runs
        // after this in the same frame.
        float t = (Time.time - _tweenPanStartTime) / _tweenPanTime;
        t = JCurve.GetCurve("EaseInOut").Evaluate(t);

        if(t >= 1.0f)
        {
            quarterMapCameraParentGo.transform.localPosition = _TweenPanToPosition;
            _isTweenPan = false;
        }
        else
        {
            Vector3 pos = Vector3.Lerp(_TweenPanFromPosition, _TweenPanToPosition, t);
            quarterMapCameraParentGo.transform.localPosition = pos;
        }
    }

    #endregion

    #region TweenZoom

    /// <summary>
    /// Called once, when a tween zoom completes.
    /// </summary>
    public delegate void TweenZoomDelegate();

    TweenZoomDelegate _tweenZoomCallback;

    bool _isTweenZoom;
    float _tweenZoomStartTime;
    float _tweenZoomTime;
    float _TweenZoomFromSize;
    float _TweenZoomToSize;
    Vector3 _TweenZoomFromPosition;
    Vector3 _TweenZoomToPosition;
    bool _enablePanDuringTweenZoom;

    /// <summary>
    /// Tweens the position and size from their current values. The target size is not clamped here,
    /// and the rig position is clamped again on each step through ApplyOrthographicSize. Input
    /// stays as given until the tween ends.
    /// </summary>
    public void TweenZoom(Vector3 toPosition, float toZoomSize, float tweenTime, TweenZoomDelegate callback = null, bool inputAllowed = false)
    {
        _tweenZoomCallback = callback;

        _isTweenZoom = true;
        _enablePanDuringTweenZoom = false;
        _tweenZoomStartTime = Time.time;
        _tweenZoomTime = tweenTime;

        _TweenZoomFromPosition = quarterMapCameraParentGo.transform.localPosition;
        _TweenZoomToPosition = toPosition;
        _TweenZoomFromSize = quarterMapCamera.orthographicSize;
        _TweenZoomToSize = toZoomSize;

        JGUI.instance.isGameInputAllowed = inputAllowed;
    }

    public void TweenZoom(Vector3 fromPosition, float fromZoomSize, 
                          Vector3 toPosition, float toZoomSize, float tweenTime, 
                          TweenZoomDelegate callback = null)
    {
        _tweenZoomCallback = callback;

        _isTweenZoom = true;
        _enablePanDuringTweenZoom = false;
        _tweenZoomStartTime = Time.time;
        _tweenZoomTime = tweenTime;

        _TweenZoomFromPosition = fromPosition;
        _TweenZoomToPosition = toPosition;
        _TweenZoomFromSize = fromZoomSize;
        _TweenZoomToSize = toZoomSize;
        
        // Both sizes are clamped to the zoom limits, replacing the raw values set just above.
        // Example: limits 4..27 and a requested 30 tween to 27.
        _TweenZoomFromSize = Mathf.Clamp(fromZoomSize, orthographicSizeMin, orthographicSizeMax);
        _TweenZoomToSize = Mathf.Clamp(toZoomSize, orthographicSizeMin, orthographicSizeMax);

        // The camera jumps to the start state immediately, so the first tween frame does not flash
        // from the old view.
        ApplyOrthographicSize(_TweenZoomFromSize);

        // Always taken here, because the flag was set false above. Input is blocked until the
        // tween finishes.
        if(!_enablePanDuringTweenZoom)
        {
            quarterMapCameraParentGo.transform.localPosition = _TweenZoomFromPosition;
            JGUI.instance.isGameInputAllowed = false;
        }
    }

    /// <summary>
    /// Zooms only. The rig position is left to user panning, the input flag is not changed, and the
    /// sizes are not clamped.
    /// </summary>
    public void TweenZoom(float fromZoomSize, float toZoomSize, float tweenTime)
    {
        _tweenZoomCallback = null;
        _isTweenZoom = true;
        _enablePanDuringTweenZoom = true;
        _tweenZoomStartTime = Time.time;
        _tweenZoomTime = tweenTime;

        _TweenZoomFromSize = fromZoomSize;
        _TweenZoomToSize = toZoomSize;

        ApplyOrthographicSize(_TweenZoomFromSize);
    }

    /// <summary>
    /// Same as the overload before it, starting from the current size.
    /// </summary>
    public void TweenZoom(float toZoomSize, float tweenTime)
    {
        _tweenZoomCallback = null;
        _isTweenZoom = true;
        _enablePanDuringTweenZoom = true;
        _tweenZoomStartTime = Time.time;
        _tweenZoomTime = tweenTime;

        _TweenZoomFromSize = quarterMapCamera.orthographicSize;
        _TweenZoomToSize = toZoomSize;

        ApplyOrthographicSize(_TweenZoomFromSize);
    }


    /// <summary>
    /// On completion the final size is applied. In the position-tween modes, finger inputs are
    /// cleared so touches made during the tween cannot start a drag or pinch, and input is enabled
    /// again only once the tutorial is complete. The flag is cleared before the callback runs, so
    /// the callback can start a new tween without it being cancelled.
    /// </summary>
    public void UpdateCameraTweenZoom()
    {
        float t = (Time.time - _tweenZoomStartTime) / _tweenZoomTime;
        t = JCurve.GetCurve("EaseInOut").Evaluate(t);

        if(t >= 1.0f)
        {
            ApplyOrthographicSize(_TweenZoomToSize);

            if(!_enablePanDuringTweenZoom)
            {
                JGUI.instance.fingerInputs.Clear();
                if( Main.instance.myPlayerDataManager.isTutorialComplete == true)
                    JGUI.instance.isGameInputAllowed = true;
            }
            _isTweenZoom = false;

            if(_tweenZoomCallback != null)
            {
                _tweenZoomCallback();
            }
        }
        else
        {
            if(!_enablePanDuringTweenZoom)
            {
                // The lerped position is clamped by the ApplyOrthographicSize call that follows.
                Vector3 deltaPos = Vector3.Lerp(_TweenZoomFromPosition, _TweenZoomToPosition, t);

                quarterMapCameraParentGo.transform.localPosition = deltaPos;
            }

            float deltaSize = Mathf.Lerp(_TweenZoomFromSize, _TweenZoomToSize, t);
            ApplyOrthographicSize(deltaSize);
        }

    }
    #endregion


    #endregion

    #region helpers

    /// <summary>
    /// Ground point (x,0,z) pushed depth units along the camera's view direction. A camera must
    /// exist.
    /// </summary>
    public Vector3 GetPositionFromLayer(float x, float z, float depth)
    {
        return new Vector3(x, 0, z) + quarterMapCamera.transform.forward * depth;
    }

    /// <summary>
    /// Slides the point along the camera forward until y is 0, using t = y / -forward.y. Example: y
    /// 3 and forward.y -0.6 give t = 5, ending at y 0. Returns the zero vector when there is no
    /// camera.
    /// </summary>
    public UnityEngine.Vector3 GetGroundPosition(UnityEngine.Vector3 position)
    {
        if (quarterMapCamera == null)
            return UnityEngine.Vector3.zero;

        UnityEngine.Vector3 camFwd = quarterMapCamera.transform.forward;

        float denominator = ((position.y) / (-camFwd.y));
        return position + (camFwd * denominator);
    }

    #endregion

    #region island

    /// <summary>
    /// These hold resource paths that CreateIsland loads through ResourceManager.
    /// </summary>
    [GameObjectWeakRef] public string islandInspectorGo;
    GameObject islandGo;

    [GameObjectWeakRef] public string missionIslandInspectorGo;

    [GameObjectWeakRef] public string guildIslandInspectorGo;
    [GameObjectWeakRef] public string guildFortAIslandGo;
    [GameObjectWeakRef] public string guildFortBIslandGo;
    [GameObjectWeakRef] public string guildFortCIslandGo;

    /// <summary>
    /// A bridge root together with a snapshot of its direct children, taken when the island is
    /// built.
    /// </summary>
    public class Bridge
    {
        public Transform transParent;
        public Transform[] transChilds;
    }    

    /// <summary>
    /// Has one entry for each index 0..11 in order, including nulls for missing Dock children, so
    /// list position matches the dock number. BridgeList skips missing bridges, so its indices do
    /// not match bridge numbers.
    /// </summary>
    private List<Transform> _docks = new List<Transform>();
    public List<Transform> docks { get { return _docks; } }

    private List<Transform> _builderPos = new List<Transform>();
    public List<Transform> builderPos { get { return _builderPos; } }
    public List<Bridge> BridgeList = new List<Bridge>();
    private const int NUM_DOCKS = 12;
    GameObject _cloudGo;
    /// <summary>
    /// Setter only. It does nothing when the island had no cloud child.
    /// </summary>
    public bool activeCloudGo
    {
        set
        {
            if (_cloudGo != null)
            {
                _cloudGo.SetActive(value);
            }
        }
    }

    /// <summary>
    /// 島の背景を表示する。
    /// intro.sceneのように背景の形状が普通と異なる場合はislandResourcePathで形状を指定することができる。
    /// 普通の背景の場合はislandResourcePathにnullを入れる。
    /// </summary>
    public void CreateIsland(string islandResourcePath = null)
    {
        // Does nothing when an island already exists, so a second Activate keeps the first island
        // and its lookup lists.
        if (islandGo)
        {
            // do alreay created.
        }
        else
        {
            _docks.Clear();
            BridgeList.Clear();
            _builderPos.Clear();

            // Mission islands come from the given path or the mission prefab. This branch skips
            // extension stripping, the low-spec variant, and the dock, builder, bridge and cloud
            // lookups, so those lists stay empty.
            if (Main.instance.gameMode == Main.GameModeType.ATTACK_MISSION)
            {
                if (!string.IsNullOrEmpty(islandResourcePath))
                {
                    GameObject prefab = ResourceManager.instance.LoadResource<GameObject>(islandResourcePath);
                    islandGo = Instantiate(prefab) as GameObject;
                }
                else
                {
                    GameObject prefab = ResourceManager.instance.LoadResource<GameObject>(missionIslandInspectorGo);
                    islandGo = Instantiate(prefab) as GameObject;
                }
            }
            else
            {
                string islandPrefabName = islandInspectorGo;

                if (Main.instance.gameMode == Main.GameModeType.GUILD)
                {
                    islandPrefabName = guildIslandInspectorGo;
                }
                else if (Main.instance.gameMode == Main.GameModeType.GUILD_FORT ||
                    Main.instance.gameMode == Main.GameModeType.GUILD_ATTACK ||
                    Main.instance.gameMode == Main.GameModeType.EDIT_GUILD ||
                    Main.instance.gameMode == Main.GameModeType.REPLAY)
                {
                    GuildTownType guildTownType = GuildTownType.NONE;

                    if (Main.instance.gameMode == Main.GameModeType.GUILD_FORT)
                    {
                        guildTownType = Main.instance.guildController.townType;
                    }
                    else if (Main.instance.gameMode == Main.GameModeType.GUILD_ATTACK)
                    {
                        guildTownType = Main.instance.guildAttackController.guildTownType;
                    }
                    else if (Main.instance.gameMode == Main.GameModeType.EDIT_GUILD)
                    {
                        guildTownType = Main.instance.guildController.townType;
                    }
                    else if (Main.instance.gameMode == Main.GameModeType.REPLAY)
                    {
                        guildTownType = Main.instance.currentReplayController.guildTownType;
                    }

                    // Any other town type, including NONE, keeps the name chosen above: the guild
                    // island or the default one.
                    switch (guildTownType)
                    {
                        case GuildTownType.FORT_A:
                            {
                                islandPrefabName = guildFortAIslandGo;
                            }
                            break;
                        case GuildTownType.FORT_B:
                            {
                                islandPrefabName = guildFortBIslandGo;
                            }
                            break;

                        case GuildTownType.FORT_C:
                            {
                                islandPrefabName = guildFortCIslandGo;
                            }
                            break;
                    }
                }

                // remove the extention
                int id;
                // Cuts from the last '.' onwards, so "name.prefab" becomes "name". Names without a
                // dot are kept whole.
                id = islandPrefabName.LastIndexOf('.');

                if (id >= 0)
                {
                    islandPrefabName = islandPrefabName.Substring(0, id);
                }

                // The suffix is added after stripping, so a "_halftexture" variant of each island
                // prefab must exist under the same path.
                if (JWWW.instance.myIni.lowSpec)
                {
                    islandPrefabName += "_halftexture";
                }

                GameObject prefab = ResourceManager.instance.LoadResource<GameObject>(islandPrefabName);
                islandGo = Instantiate(prefab) as GameObject;

                // 배경 맵이 길드전 구간일 경우에 위치 수정이 필요하다
                if (Main.instance.gameMode == Main.GameModeType.EDIT_GUILD)
                {
                    // Relies on the camera from Activate, since the offset follows the camera's
                    // forward direction.
                    islandGo.transform.localPosition = GetPositionFromLayer(0f, 0f, 10f);
                }

                // In these modes decorative children are hidden when present; missing ones are
                // skipped.
                if (Main.instance.gameMode == Main.GameModeType.ATTACK ||
                     Main.instance.gameMode == Main.GameModeType.TRAINING ||
                     Main.instance.gameMode == Main.GameModeType.GUILD_ATTACK ||
                    Main.instance.gameMode == Main.GameModeType.DEFENSE_MISSION ||
                    Main.instance.gameMode == Main.GameModeType.REPLAY)
                {
                    Transform waterfallall = islandGo.transform.Find("waterfallall");
                    if (waterfallall != null)
                    {
                        waterfallall.gameObject.SetActive(false);
                    }

                    Transform faceeffect = islandGo.transform.Find("faceeffect");
                    if (faceeffect != null)
                    {
                        faceeffect.gameObject.SetActive(false);
                    }

                    Transform eagle = islandGo.transform.Find("eagle");
                    if( eagle != null)
                    {
                        eagle.gameObject.SetActive(false);
                    }
                }

                // Probes Dock, Builder and Bridge children with indices 0 to NUM_DOCKS-1.
                for (int i = 0; i < NUM_DOCKS; i++)
                {
                    _docks.Add(islandGo.transform.FindChild("Dock" + i.ToString()));
                    _builderPos.Add(islandGo.transform.FindChild("Builder" + i.ToString()));
                    Transform bridgeTrans = islandGo.transform.FindChild("Bridge" + i.ToString());
                    if (bridgeTrans != null)
                    {
                        Bridge bridge = new Bridge();
                        bridge.transParent = bridgeTrans;
                        Transform[] parts = new Transform[bridge.transParent.childCount];

                        for (int index = 0; index < bridge.transParent.childCount; index++)
                        {
                            parts[index] = bridge.transParent.GetChild(index);
                        }

                        bridge.transChilds = parts;
                        BridgeList.Add(bridge);
                    }
                }

                Transform cloudTransform = islandGo.transform.FindChild("bgisland_raincloud_Prefab");
                if (cloudTransform != null)
                {
                    _cloudGo = cloudTransform.gameObject;
                }
            }
        }
    }

    /// <summary>
    /// Nulls the field before Destroy, because Destroy is deferred to the end of the frame and
    /// checks must see no island straight away. Only _docks is cleared here; the builder and bridge
    /// lists are cleared when the next island is built.
    /// </summary>
    public void DestroyIsland()
    {
        if (islandGo != null)
        {
            _docks.Clear();
            GameObject go = islandGo;
            islandGo = null;
            Destroy(go);
        }
    }

    #endregion

    #region quartermap

    public const float BASE_TILE_U = 4f;
    public const float BASE_TILE_V = 4f;

    public GameObject quarterMapGo { get; private set; }

    /// <summary>
    /// Builds once. Later calls keep the existing map until DestroyQuarterMap runs.
    /// </summary>
    public void CreateQuarterMap()
    {
        if (quarterMapGo == null)
        {
            CreateBaseTileObject();
        }
    }

    Mesh _mesh1;
    Mesh _meshGB;

    /// <summary>
    /// The meshes from MeshFilter.mesh are destroyed explicitly, because destroying their game
    /// objects does not release them.
    /// </summary>
    public void DestroyQuarterMap()
    {
        RenriVo.Base.RenriVoUtility.DestroyImmediate(_meshGB);
        RenriVo.Base.RenriVoUtility.DestroyImmediate(_mesh1);

        if (quarterMapGo != null)
        {
            Destroy(quarterMapGo);
            quarterMapGo = null;
        }
    }

    /// <summary>
    /// Each role has a resource path and a material loaded from it by LoadBgIslandMaterials.
    /// </summary>
    [MaterialWeakRef]
    public string baseTileMaterialRes;
    private Material _baseTileMaterial = null;
    [MaterialWeakRef]
    public string baseTileMaterialForEditModeRes;
    private Material _baseTileMaterialForEditMode = null;
    [MaterialWeakRef]
    public string baseTileMaterialForEditGuildModeRes;
    private Material _baseTileMaterialForEditGuildMode = null;
    [MaterialWeakRef]
    public string baseTileBorderLMaterialRes;
    private Material _baseTileBorderLMaterial = null;
    [MaterialWeakRef]
    public string baseTileBorderRMaterialRes;
    private Material _baseTileBorderRMaterial = null;
    [MaterialWeakRef]
    public string baseTileGuildEditBorderMaterialRes;
    private Material _baseTileGuildEditBorderMaterial = null;

    /// <summary>
    /// The parent is always created and owns the pick floor. The tile quad and borders are built in
    /// every mode except ATTACK_MISSION, GUILD and GUILD_FORT. In GUILD_ATTACK and REPLAY they are
    /// built only when there is no guild town type.
    /// </summary>
    void CreateBaseTileObject()
    {
        Main.GameModeType gameMode = Main.instance.gameMode;

        GameObject parentGo = new GameObject("BaseTileParent");
        if (gameMode == Main.GameModeType.EDIT_GUILD)
        {
            parentGo.layer = LayerMask.NameToLayer("Island");
        }
        else
        {
            parentGo.layer = LayerMask.NameToLayer("Water");
        }

        quarterMapGo = parentGo;

        if ((gameMode != Main.GameModeType.ATTACK_MISSION &&
            gameMode != Main.GameModeType.GUILD &&
            gameMode != Main.GameModeType.GUILD_FORT &&
            gameMode != Main.GameModeType.GUILD_ATTACK &&
            gameMode != Main.GameModeType.REPLAY) ||
            (gameMode == Main.GameModeType.GUILD_ATTACK &&
            Main.instance.guildAttackController.guildTownType == GuildTownType.NONE) ||
              (gameMode == Main.GameModeType.REPLAY &&
            Main.instance.currentReplayController.guildTownType == GuildTownType.NONE))
        {
            GameObject tile = new GameObject("BaseTile");

            if (gameMode == Main.GameModeType.EDIT_GUILD)
            {
                tile.layer = LayerMask.NameToLayer("Island");
            }
            else
            {
                tile.layer = LayerMask.NameToLayer("Water");
            }

            tile.transform.position = new Vector3(0f, 0.0f, 0f);
            tile.gameObject.AddComponent<MeshFilter>();
            tile.gameObject.AddComponent<MeshRenderer>();


            _mesh1 = tile.GetComponent<MeshFilter>().mesh;
            // A 40×40 quad covering x 0..40 and z 0..-40. UV 0..10 repeats a tiling texture ten
            // times, once every 4 units. The triangles wind clockwise seen from above, which Unity
            // draws as the front face, matching the up normals.
            _mesh1.vertices = new Vector3[]{  new Vector3(0, 0, -40),
                                            	new Vector3(0, 0, 0),
                                            	new Vector3(40, 0, 0),
                                            	new Vector3(40, 0, -40)};
            _mesh1.uv = new Vector2[]{        new Vector2 (0, 0),
                                            	new Vector2 (0, 10),
                                            	new Vector2 (10, 10),
                                            	new Vector2 (10, 0) };
            _mesh1.triangles = new int[]{ 0, 1, 2, 2, 3, 0 };
            _mesh1.normals = new Vector3[]{   new Vector3(0, 1, 0),
                                            	new Vector3(0, 1, 0),
                                            	new Vector3(0, 1, 0),
                                            	new Vector3(0, 1, 0) };
            _mesh1.RecalculateBounds();


            switch (Main.instance.gameMode)
            {
                case Main.GameModeType.EDIT:
                    tile.renderer.material = _baseTileMaterialForEditMode;
                    break;
                case Main.GameModeType.EDIT_GUILD:
                    tile.renderer.material = _baseTileMaterialForEditGuildMode;
                    break;
                default:
                    tile.renderer.material = _baseTileMaterial;
                    break;
            }

            tile.transform.parent = parentGo.transform;

            GameObject tile_guildborder = new GameObject("BaseTileBorder");
            tile_guildborder.layer = LayerMask.NameToLayer("Island");
            tile_guildborder.transform.position = new Vector3(0.0f, 0.0f, 0f);


            tile_guildborder.gameObject.AddComponent<MeshFilter>();
            tile_guildborder.gameObject.AddComponent<MeshRenderer>();

            _meshGB = tile_guildborder.GetComponent<MeshFilter>().mesh;
            // A strip 1 unit wide, ±0.5 around the edge, running 40 units. U runs 0..20, so a
            // repeating dash texture repeats twice per 4 units. V stops at 0.95.
            float borderline = 0.5f;
            float dotw = 2.0f;
            _meshGB.vertices = new Vector3[]{
											    new Vector3(0, 0, -borderline),
												    new Vector3(0, 0, borderline),
												    new Vector3(40, 0, borderline),
												    new Vector3(40, 0, -borderline)};
            _meshGB.uv = new Vector2[]{
											    new Vector2 (0, 0),
												    new Vector2 (0, 0.95f),
												    new Vector2 (Convert.ToInt32(10 * dotw), 0.95f),
												    new Vector2 (Convert.ToInt32(10 * dotw), 0)	};
            _meshGB.triangles = new int[]{ 0, 1, 2, 2, 3, 0 };
            _meshGB.normals = new Vector3[]{
                                                new Vector3(0, 1, 0),
												    new Vector3(0, 1, 0),
												    new Vector3(0, 1, 0),
												    new Vector3(0, 1, 0) };
            _meshGB.RecalculateBounds();

            if (gameMode == Main.GameModeType.EDIT_GUILD)
            {
                tile_guildborder.renderer.material = _baseTileGuildEditBorderMaterial;
            }
            else
            {
                tile_guildborder.renderer.material = _baseTileBorderLMaterial;
            }

            // Three copies frame the quad. At 90° from (40,0,0) a copy runs down the right edge,
            // at -90° from (0,0,-40) up the left edge, and at 180° from (40,0,-40) along the
            // bottom. The original lies on the top edge. The original and the right copy keep the
            // L material; the other two get R.
            GameObject tile_guildborder01 = Instantiate(tile_guildborder, new Vector3(40.0f, 0, 0f), Quaternion.Euler(0, 90, 0)) as GameObject;

            GameObject tile_guildborder12 = Instantiate(tile_guildborder, new Vector3(0.0f, 0, -40f), Quaternion.Euler(0, -90, 0)) as GameObject;

            Renderer[] renderer12 = tile_guildborder12.GetComponentsInChildren<Renderer>();
            foreach (Renderer r in renderer12)
            {
                if (gameMode == Main.GameModeType.EDIT_GUILD)
                {
                    r.material = _baseTileGuildEditBorderMaterial;
                }
                else
                {
                    r.material = _baseTileBorderRMaterial;
                }
            }

            GameObject tile_guildborder23 = Instantiate(tile_guildborder, new Vector3(40.0f, 0, -40f), Quaternion.Euler(0, 180, 0)) as GameObject;

            Renderer[] renderer23 = tile_guildborder23.GetComponentsInChildren<Renderer>();
            foreach (Renderer r in renderer23)
            {
                if (gameMode == Main.GameModeType.EDIT_GUILD)
                {
                    r.material = _baseTileGuildEditBorderMaterial;
                }
                else
                {
                    r.material = _baseTileBorderRMaterial;
                }
            }

            // Each strip is shifted before parenting. The parent is still at the origin then, so
            // world positions are kept.
            tile_guildborder.transform.position -= QUATER_CAMERA_POS;
            tile_guildborder.transform.parent = parentGo.transform;

            tile_guildborder23.transform.position -= QUATER_CAMERA_POS;
            tile_guildborder23.transform.parent = parentGo.transform;

            tile_guildborder01.transform.position -= QUATER_CAMERA_POS;
            tile_guildborder01.transform.parent = parentGo.transform;

            tile_guildborder12.transform.position -= QUATER_CAMERA_POS;
            tile_guildborder12.transform.parent = parentGo.transform;

            // Moving the parent carries the tile and borders with it. Apart from the
            // QUATER_CAMERA_POS shift, the offset (2,0,-2) lines the 40-unit quad up with the
            // placeable guide tiles 2..41.
            parentGo.transform.position = new Vector3(2.0f, 0.0f, -2f) - QUATER_CAMERA_POS * 2.0f;
        }

        // we should know ground position even if nothing is there
        GameObject pickFloor = new GameObject("PickFloor");
        pickFloor.transform.position = new Vector3(0, 0, 0);
        pickFloor.layer = LayerMask.NameToLayer("PickFloor");
        BoxCollider collider = pickFloor.AddComponent<BoxCollider>();
        collider.center = new Vector3(20.0f, -0.5f, -20.0f);
        collider.size = new Vector3(160, 1, 160);
        collider.isTrigger = true;
        pickFloor.transform.parent = parentGo.transform;
    }

    /// <summary>
    /// Reads the tile under pos, clamped with tile size 1 to 2..41. In replays it reads the
    /// defender's map; otherwise isMine picks the player's map or the enemy's. Only tiles whose
    /// resource has a collider move the point, through ClampInnerTile.
    /// </summary>
    public Vector3 GetWalkablePos(Vector3 pos, bool isMine)
    {
        IntVector2 tileCoord = ConvertToTileCoord(pos, 1);
        BgData bgData = null;
        if(Main.instance.gameMode == Main.GameModeType.REPLAY)
        {
            bgData = Main.instance.currentReplayController.defenderPlayerData.bgData;
        }
        else
        {
            bgData = isMine ? Main.instance.myPlayerDataManager.playerData.bgData : Main.instance.myPlayerDataManager.playerData.enemyPlayerData.bgData;
        }
        BgTileObject tileObject = bgData.GetTile(tileCoord.x, tileCoord.y);
        if (tileObject == null)
            return pos;

        if (tileObject.bgResourceTable.hasCollider == false)
            return pos;

        return tileObject.compBgTileObject.ClampInnerTile(pos);
    }

    /// <summary>
    /// Searches outward in square rings around the clamped start. The first pass checks only the
    /// start tile; each later pass grows the square by 2 and moves its corner out by 1. Ring cells
    /// are sorted by Manhattan distance to the unclamped request, and the first one
    /// CheckAvailableTile accepts is returned. Example: tileSize 3 from (10,10) checks (10,10),
    /// then the 8 cells around 9..11, then the 16 cells around 8..12.
    /// </summary>
    public IntVector2 GetAvailableTile(IntVector2 firstTileCoord, int tileSize)
    {
        BgData bgData = Main.instance.myPlayerDataManager.playerData.bgData;
        
        int first_x = Mathf.Clamp(firstTileCoord.x, 2, 42 - tileSize);
        int first_y = Mathf.Clamp(firstTileCoord.y, 2, 42 - tileSize);
        int offset = 1;

        int start_x = first_x + offset;
        int start_y = first_y + offset;
        List<IntVector2> tileCoordList = new List<IntVector2>();
        while (true)
        {
            tileCoordList.Clear();
            for (int x = first_x; x < start_x; ++x)
            {
                for (int y = first_y; y < start_y; ++y)
                {
                    if (x == first_x || x == start_x - 1
                        || y == first_y || y == start_y - 1)
                    {
                        // Keeps only corners where a tileSize-wide object still fits inside the
                        // margin, from 2 to 42-tileSize.
                        if (2 <= x && x <= 42 - tileSize && 2 <= y && y <= 42 - tileSize)
                        {
                            tileCoordList.Add(new IntVector2(x, y));
                        }
                    }
                }
            }
            // An empty ring means the square now encloses the whole valid area without a match, so
            // the search ends and returns the original request unchanged.
            if (tileCoordList.Count == 0)
                return firstTileCoord;
            tileCoordList.Sort((IntVector2 cmp1, IntVector2 cmp2) =>
            {
                int dist1 = Math.Abs(cmp1.x - firstTileCoord.x) + Math.Abs(cmp1.y - firstTileCoord.y);
                int dist2 = Math.Abs(cmp2.x - firstTileCoord.x) + Math.Abs(cmp2.y - firstTileCoord.y);
                return dist1.CompareTo(dist2);
            });

            for (int i = 0; i < tileCoordList.Count; ++i)
            {
                IntVector2 tileCoord = tileCoordList[i];
                if (bgData.CheckAvailableTile(tileCoord.x, tileCoord.y, tileSize, tileSize, null))
                    return tileCoord;
            }
            offset += 2;
            first_x--;
            first_y--;
            start_x = first_x + offset;
            start_y = first_y + offset;
        }
    }

    public IntVector2 GetAvailableTile(Vector3 pos, int tileSize)
    {
        IntVector2 firstTileCoord = ConvertToTileCoord(pos, tileSize);
        return GetAvailableTile(firstTileCoord, tileSize);
    }
    /// <summary>
    /// Continuous form of ConvertToTileCoord: x and -z are clamped to margin..44-tileSize-margin
    /// and returned as (x, -z).
    /// </summary>
    public Vector2 GetClampedPos(Vector3 pos, int tileSize, int margin = 2)
    {
        return new Vector2(Mathf.Clamp(pos.x, margin, 44 - tileSize - margin), Mathf.Clamp(-pos.z, margin, 44 - tileSize - margin));
    }
    /// <summary>
    /// World x and -z become grid x and y, floored and then clamped so the object stays inside the
    /// margin. Example: tileSize 2 maps (5.7,0,-12.2) to (5,12), and maps x 50 to 40.
    /// </summary>
    public IntVector2 ConvertToTileCoord(Vector3 pos, int tileSize, int margin=2)
    {
        return new IntVector2(Mathf.Clamp(Mathf.FloorToInt(pos.x), margin, 44 - tileSize - margin),
                             Mathf.Clamp(Mathf.FloorToInt(-pos.z), margin, 44 - tileSize - margin));
    }
    /// <summary>
    /// No margin or size: clamps to the full 0..43 grid.
    /// </summary>
    public IntVector2 ConvertToTileCoord(Vector3 p_v3)
    {
        return new IntVector2(Mathf.Clamp(Mathf.FloorToInt(p_v3.x), 0, 43), Mathf.Clamp(Mathf.FloorToInt(-p_v3.z), 0, 43));
    }
    #endregion

    #region 배치 가능 타일 / 불가능 타일 정의

    // 배치 불가능 영역을 보여준다.
    public enum GuideTileType
    {
        PLACEABLE = 0, // 배치 가능
        MARGIN, // 배치 불가능
        OUT_OF_BOUND
    }

    /// <summary>
    /// Indexed [x, y] over the same 44×44 grid the tile helpers use.
    /// </summary>
    GuideTileType[,] _guideTile = new GuideTileType[44, 44];
    void InitGuideTile()
    {
        // Marks everything as margin, then opens 2..41 on both axes, leaving a 2-tile border of
        // MARGIN.
        SetGuideTile(0, 0, 44, 44, GuideTileType.MARGIN);
        SetGuideTile(2, 2, 40, 40, GuideTileType.PLACEABLE);
    }
    /// <summary>
    /// Performs no bounds check; a rectangle reaching past 44 throws IndexOutOfRangeException.
    /// </summary>
    void SetGuideTile(int p_x, int p_y, int p_width, int p_height, GuideTileType p_value)
    {
        for (int y = 0; y < p_height; y++)
        {
            for (int x = 0; x < p_width; x++)
            {
                _guideTile[p_x + x, p_y + y] = p_value;
            }
        }
    }

    /// <summary>
    /// Coordinates outside 0..43 return OUT_OF_BOUND instead of indexing the grid.
    /// </summary>
    public GuideTileType IsPlaceableTile(int x, int y)
    {
        if (x < 0 || x >= 44 || y < 0 || y >= 44)
            return GuideTileType.OUT_OF_BOUND;
        return _guideTile[x, y];
    }

    /// <summary>
    /// Derived from the camera in CreateQuarterMapCamera and used by clamping, panning and pinch
    /// panning.
    /// </summary>
    Vector3 _axisRight;
    Vector3 _axisUp;
    Vector3 _invAxisUp;
    float _upLength;

    /// <summary>
    /// Created on the first InitTileCanDeploy call and reused afterwards.
    /// </summary>
    UndeployableArea _undeployableArea;

    /// <summary>
    /// Loads and instantiates the prefab only the first time. Later calls just reinitialize it with
    /// the new colour.
    /// </summary>
    public void InitTileCanDeploy(Color tileColor)
    {
        if (_undeployableArea != null)
        {
            _undeployableArea.InitTileCanDeploy(tileColor);
        }
        else
        {
            GameObject prefab = ResourceManager.instance.LoadResource<GameObject>("deploy/UndeployableArea");
            _undeployableArea = (Instantiate(prefab) as GameObject).GetComponent<UndeployableArea>();
            _undeployableArea.InitTileCanDeploy(tileColor);
        }
        
    }

    /// <summary>
    /// Hiding and updating do nothing until InitTileCanDeploy has created the area.
    /// </summary>
    public void HideCanDeployArea()
    {
        if (_undeployableArea != null)
        {
            _undeployableArea.HideCanDeployArea();
        }
    }

    public void UpdateCanDeployArea(bool setUnHideable, bool[,] tileCanDeploy)
    {
        if (_undeployableArea != null)
        {
            _undeployableArea.UpdateCanDeployArea(setUnHideable, tileCanDeploy);
        }
    }

    #endregion

    /// <summary>
    /// 카메라 타입 열거형
    /// </summary>
    public enum EMode
    {
        NONE,
        NORMAL
    }

    EMode _eMode;
}
#endregion
