/*
 * Runs the quarter-view map scene: it builds and moves an orthographic camera rig, loads the
 * island prefab for the current game mode, builds the base-tile and border meshes plus a pick
 * collider, and turns world positions into tile coordinates. Camera motion comes from JGUI finger
 * input or from pan/zoom tweens, and every user move passes through ClampCameraPosition so the
 * view stays inside the scroll bounds. The required order is Init, then LoadBgIslandMaterials,
 * then Activate. Init creates the pathfinder that Activate switches on, and the materials must
 * exist before Activate builds the tile renderers. After that a caller must call UpdateCamera each
 * frame, and Deactivate undoes Activate.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Beebyte.Obfuscator;
using Player.Bg;
using RenriVo.AssistantSystem;
using RenriVo.AssistantSystem.J;
using RenriVo.AssistantSystem.PathFinder;
using RenriVo.Manager;
using Player;
using RenriVo.Base;
using Player.Component.Utilities;
using Player.Guild;

namespace RenriVo.Controller.SubController
{
	/// <summary>
	/// Activate sets the enabled flag and Deactivate clears it; camera motion only advances when a
	/// caller invokes UpdateCamera.
	/// </summary>
	public class QuarterMapSubController  : MonoBehaviour
	{
		/// <summary>
		/// Holds one "Bridge&lt;i&gt;" child of the island and a snapshot of its direct children,
		/// taken when CreateIsland runs.
		/// </summary>
		public class Bridge
		{
			public Transform transParent;
			/// <summary>
			/// Sized to childCount at creation time, so children added to the bridge later are not
			/// in this array.
			/// </summary>
			public Transform[] transChilds;
		};
		
		/// <summary>
		/// Activate sets NORMAL; within this class the value is only stored and returned through
		/// Mode.
		/// </summary>
		[SkipAttribute]
		public enum EMode
		{
			NONE,
			NORMAL,
		}
		

		/// <summary>
		/// Kinds of cell stored in _guideTile. OUT_OF_BOUND is never stored; IsPlaceableTile
		/// returns it for coordinates outside the grid.
		/// </summary>
		[SkipAttribute]
		public enum GuideTileType : int
		{
			PLACEABLE,
			MARGIN,
			OUT_OF_BOUND,
		}
		
		/// <summary>
		/// World units per texture repeat on the base tile. CreateBaseTileObject divides the
		/// placeable area by these, so a width of 40 gives 10 repeats along U.
		/// </summary>
		public const float BASE_TILE_U = 4.0f;
		public const float BASE_TILE_V = 4.0f;

		/// <summary>
		/// Size given to every camera when the rig is created and whenever ResetCameraTransform
		/// runs.
		/// </summary>
		public const int ORTHOGRAPHIC_DEFAULT_SIZE = 10;
		
		public const int ORTHOGRAPHIC_GUILDMAP_SIZE = 28;
		/// <summary>
		/// Hard cap applied by ReCalcOrthographicSize, however wide the scroll range is.
		/// </summary>
		public const float ORTHOGRAPHIC_MAX_SIZE = 42.5f;

		/// <summary>
		/// CreateIsland looks up Dock0..Dock11, Builder0..Builder11 and Bridge0..Bridge11 using
		/// this count.
		/// </summary>
		private const int NUM_DOCKS = 12;
		
		/// <summary>
		/// Pinch zoom and the clamped TweenZoom overload keep the size inside [min, max].
		/// ReCalcOrthographicSize overwrites the max whenever the camera is set up.
		/// </summary>
		public float orthographicSizeMin = 4f;
		public float orthographicSizeMax = 27f;
		
		/// <summary>
		/// Only used to detect whether ReCalcOrthographicSize changed the max.
		/// </summary>
		private float prevOrthographicSizeMax = 27f;
		
		/// <summary>
		/// Bounds measured along the flattened camera axes, the cx/cy space of ClampCameraPosition,
		/// not world x/z. Activate replaces them.
		/// </summary>
		public float scrollMinX = -19f;
		public float scrollMaxX = 77f; 
		public float scrollMinZ = -70f; 
		public float scrollMaxZ = 42f;

		/// <summary>
		/// Visible extents in the same space, written by the last ClampCameraPosition call before
		/// any clamping is applied.
		/// </summary>
		public float currentScrollMinX = 0.0f;
		public float currentScrollMaxX = 0.0f;
		public float currentScrollMinZ = 0.0f;
		public float currentScrollMaxZ = 0.0f;

		/// <summary>
		/// Camera direction offset. Each camera sits at this vector times 25 relative to the rig,
		/// and the border meshes and tile parent are shifted by it.
		/// </summary>
		public static Vector3 QUATER_CAMERA_POS = new Vector3(-0.74834f, 1.19999f, -0.74834f);

		public const float DragThreshold = 0.007f;

		/// <summary>
		/// Camera right and up with y removed and then normalized. Pan, zoom and clamping move the
		/// rig along these two ground directions.
		/// </summary>
		private Vector3 _axisRight = Vector3.zero;
		private Vector3 _axisUp = Vector3.zero;
		/// <summary>
		/// _axisUp expressed in camera-local space. Its y component converts a camera-space y back
		/// into a distance along _axisUp.
		/// </summary>
		private Vector3 _invAxisUp = Vector3.zero;
		/// <summary>
		/// Vertical stretch factor applied to the vertical screen span by pan, zoom and clamping
		/// alike, so the three agree. It stays zero until CreateQuarterMapCamera sets it.
		/// </summary>
		private float _upLength = 0.0f;
		
		/// <summary>
		/// Called once when a zoom tween finishes. The overloads that take no callback reset it to
		/// null.
		/// </summary>
		private TweenZoomDelegate _tweenZoomCallback;

		public const float HERO_SIZE = 1.5f;

		public static Color AndroidGreenColor = new Color32 (0xFF, 0xFA, 0xFF, 0xFF);

		/// <summary>
		/// Both flags are checked only while no zoom tween is running.
		/// </summary>
		public bool disableScroll { get; set; }
		public bool disableZoom { get; set; }
		/// <summary>
		/// Set true by pinch zoom; nothing in this class sets it back to false.
		/// </summary>
		public bool isCameraZoomed { get; set; }

		private EMode _eMode = EMode.NONE;

		/// <summary>
		/// Must run before Activate, because ActivePathFinder uses the pathFinder created here.
		/// </summary>
		public void Init()
		{
			CreatePathFinder();
			disableScroll = false;
			disableZoom = false;
		}
		
		/// <summary>
		/// 최초 게임 시작시 한번 호출될 필요가 있음.
		/// </summary>
		public void LoadBgIslandMaterials()
		{
			// Must run before Activate. CreateBaseTileObject assigns these fields straight to
			// renderers, so they would be null otherwise.
			_baseTileMaterial = ResourceManager.instance.LoadResource<Material> (baseTileMaterialRes);
			_baseTileMaterialForEditMode = ResourceManager.instance.LoadResource<Material> (baseTileMaterialForEditModeRes);
			_baseTileMaterialForEditGuildMode = 
				ResourceManager.instance.LoadResource<Material> (baseTileMaterialForEditGuildModeRes);
			_baseTileBorderLMaterial = ResourceManager.instance.LoadResource<Material> (baseTileBorderLMaterialRes);
			_baseTileBorderRMaterial = ResourceManager.instance.LoadResource<Material> (baseTileBorderRMaterialRes);
			_baseTileGuildEditBorderMaterial = ResourceManager.instance.LoadResource<Material>(baseTileGuildEditBorderMaterialRes);
		}

		// load assets
		public void Activate(string islandResourcePath, float scrollMinX, float scrollMaxX, float scrollMinZ, float scrollMaxZ)
		{
			// The bounds are stored first because CreateQuarterMapCamera, through
			// ReCalcOrthographicSize, derives orthographicSizeMax from them.
			this.scrollMinX = scrollMinX;
			this.scrollMaxX = scrollMaxX;
			this.scrollMinZ = scrollMinZ;
			this.scrollMaxZ = scrollMaxZ;
			
			// Rebuilds the guide grid from scratch on every activation.
			InitGuideTile();
			// The camera is created before the island because CreateIsland, in EDIT_GUILD mode,
			// positions the island with GetPositionFromLayer, which reads quarterMapCamera.
			CreateQuarterMapCamera();
			CreateQuarterMap();
			CreateIsland(islandResourcePath);
            ActivePathFinder();
			Mode = EMode.NORMAL;
			
			enabled = true;
		}
		// destroy assets
		public void Deactivate()
		{
			// Destroys the rig, the tile meshes and the island. pathFinder and the loaded
			// materials are kept, so Activate can run again without Init or LoadBgIslandMaterials.
			DestroyQuarterMapCamera();
			DestroyQuarterMap();
			DestroyIsland();
			HideCanDeployArea();
			enabled = false;
		}

		/// <summary>
		/// Releases the material references and destroys the runtime objects. The camera and island
		/// helpers check for null, so a Deactivate before this causes no double destroy there.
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

		public EMode Mode
		{
			get
			{
				return this._eMode;
			}
			set
			{
				this._eMode = value;
			}
		}

		public PathFinder pathFinder
		{
			get;
			private set;
		}

        public GameObject pathFinderPrefab;
        void CreatePathFinder()
        {
            // Assumes pathFinderPrefab carries a PathFinder component on its root.
            pathFinder = Object.Instantiate(pathFinderPrefab).GetComponent<PathFinder>();
        }

        void ActivePathFinder()
        {
            pathFinder.gameObject.SetActive(true);
        }

        void DestroyAstarPath()
        {
            // Removes the whole pathfinder object; after this, ActivePathFinder cannot work until
            // CreatePathFinder runs again.
            Object.Destroy(pathFinder.gameObject);
        }

		public GameObject quarterMapCameraParentGo
		{
			get;
			private set;
		}

		public Camera quarterMapCamera { get; private set; }
		public Camera[] quarterMapCameras { get; private set; }

		public GameObject quarterMapCameraParentPrefab;

		/// <summary>
		/// Centres the rig over the middle of the map and restores each camera's defaults. Z is
		/// negated because map rows run along negative z, as in ConvertToTileCoord.
		/// </summary>
		public void ResetCameraTransform()
		{
			if (quarterMapCameraParentGo == null || quarterMapCameras == null)
			{
				return;
			}
			quarterMapCameraParentGo.transform.localPosition = new Vector3(BgData.MAP_WIDTH * 0.5f, 0, -BgData.MAP_HEIGHT * 0.5f);
			for (int index = 0; index < quarterMapCameras.Length; ++index)
			{
				if (quarterMapCameras[index] != null)
				{
					quarterMapCameras[index].transparencySortMode = TransparencySortMode.Orthographic;
					quarterMapCameras[index].orthographicSize = ORTHOGRAPHIC_DEFAULT_SIZE;
					quarterMapCameras[index].transform.localPosition = QUATER_CAMERA_POS * 25.0f;
				}
			}
			// The first camera becomes the primary one that pan, zoom and clamping read from.
			if (quarterMapCameras.Length > 0)
			{
				quarterMapCamera = quarterMapCameras[0];
			}
		}

		public void CreateQuarterMapCamera()
		{
			// The rig is instantiated only once; later calls just reset it and recompute the axes.
			if (quarterMapCameraParentGo == null)
			{
				quarterMapCameraParentGo = Object.Instantiate(quarterMapCameraParentPrefab) as GameObject;
				// Every camera under the prefab is driven together. The prefab needs at least one
				// camera, or indexing element 0 fails.
				quarterMapCameras = quarterMapCameraParentGo.GetComponentsInChildren<Camera>();
				for (int index = 0; index < quarterMapCameras.Length; ++index)
				{
					quarterMapCameras[index].transparencySortMode = TransparencySortMode.Orthographic;
					quarterMapCameras[index].orthographicSize = ORTHOGRAPHIC_DEFAULT_SIZE;
					quarterMapCameras[index].transform.localPosition = QUATER_CAMERA_POS * 25.0f;
				}
				quarterMapCamera = quarterMapCameras[0];
			}
			ResetCameraTransform();
			// JGUI raycasts through the primary camera from now on.
			JGUI.instance.RaycastCamera = quarterMapCamera;
			// The first Animation under the rig plays the shake effect; it may be null, which
			// ShakeCamera tolerates.
			_shakeCameraAni = quarterMapCameraParentGo.GetComponentInChildren<Animation>();
			
			// Flattening right and up onto the ground plane lets drags move the rig horizontally
			// while the camera keeps its tilt.
			_axisRight = quarterMapCamera.transform.right;
			_axisRight.y = 0;
			_axisRight.Normalize();
			_axisUp = quarterMapCamera.transform.up;
			_axisUp.y = 0;
			_axisUp.Normalize();
			_invAxisUp = quarterMapCamera.transform.InverseTransformDirection(_axisUp);
			
			_upLength = 1.333341f;
			
			// Recomputed because the scroll bounds may have changed since the last activation.
			ReCalcOrthographicSize();
		}
		
		/// <summary>
		/// The max size is half the horizontal scroll span divided by screenRatio, clamped to
		/// [orthographicSizeMin, 42.5]. For example, bounds -19..77 give 48; with a screen ratio of
		/// 1.5 that is 32. Only when the max changes is the current size clamped to the new range
		/// and reapplied, which also re-clamps the rig position.
		/// </summary>
		public void ReCalcOrthographicSize()
		{
			prevOrthographicSizeMax = orthographicSizeMax;
			
			float x = (scrollMaxX - scrollMinX) * 0.5f;
			orthographicSizeMax = Mathf.Clamp(x / JGUI.instance.screenRatio, orthographicSizeMin, ORTHOGRAPHIC_MAX_SIZE);
			if (prevOrthographicSizeMax != orthographicSizeMax)
			{
				ApplyOrthographicSize(Mathf.Clamp(quarterMapCamera.orthographicSize, orthographicSizeMin, orthographicSizeMax));
			}
		}

		/// <summary>
		/// Keeps the view inside the scroll bounds and returns the position, corrected only if it
		/// had to be. The half-extents are screenRatio*size across and size*_upLength up. For
		/// example, with size 10 and ratio 1.5 the half-width is 15. If cx is -10 and scrollMinX is
		/// -19, the left edge -25 is too far out, so cx becomes -4.
		/// </summary>
		public Vector3 ClampCameraPosition (Vector3 cameraPos)
		{
			float curSize = quarterMapCamera.orthographicSize;
			float x = JGUI.instance.screenRatio * curSize;
			curSize *= _upLength;
			
			// Rotating the position into camera space gives cx as its projection on the camera's
			// right. Dividing the camera-space y by _invAxisUp.y turns it into a distance along
			// _axisUp, which holds for positions on the ground plane.
			var c = quarterMapCamera.transform.InverseTransformDirection(cameraPos);
			float cx = c.x;
			float cy = c.y/_invAxisUp.y;
			
			currentScrollMinX = cx - x;
			currentScrollMaxX = cx + x;
			currentScrollMinZ = cy - curSize;
			currentScrollMaxZ = cy + curSize;
			
			bool clamped = false;
			
			// Because of else-if, when the view is wider than the whole range only the minimum
			// edge is enforced.
			if (currentScrollMinX < scrollMinX)
			{
				cx = scrollMinX + x;
				clamped = true;
			}
			else if (currentScrollMaxX > scrollMaxX)
			{
				cx = scrollMaxX - x;
				clamped = true;
			}
				
			
			if (currentScrollMinZ < scrollMinZ)
			{
				cy = scrollMinZ + curSize;
				clamped = true;
			}
			else if (currentScrollMaxZ > scrollMaxZ)
			{
				cy = scrollMaxZ - curSize;
				clamped = true;
			}
			
			if (clamped == true)
			{
				// Rebuilt from the flattened axes, so a clamped result has y = 0. An unclamped
				// input is returned untouched.
				cameraPos = _axisRight*cx+_axisUp*cy;
			}
			
			return cameraPos;
		}
		
		/// <summary>
		/// Changing the size changes how much is visible, so the rig is re-clamped at once to keep
		/// the larger view inside the bounds.
		/// </summary>
		public void ApplyOrthographicSize(float orthographicSize)
		{
			for (int index = 0; index < quarterMapCameras.Length; ++index)
			{
				quarterMapCameras[index].orthographicSize = orthographicSize;
			}
			quarterMapCameraParentGo.transform.localPosition = ClampCameraPosition(quarterMapCameraParentGo.transform.localPosition);
		}

		/// <summary>
		/// The camera array and quarterMapCamera still point at the destroyed cameras. Because the
		/// parent is now null, the next CreateQuarterMapCamera instantiates a new rig and replaces
		/// them.
		/// </summary>
		public void DestroyQuarterMapCamera()
		{
			if (quarterMapCameraParentGo != null)
			{
				Object.Destroy(quarterMapCameraParentGo);
				quarterMapCameraParentGo = null;
			}
		}

		private Animation _shakeCameraAni;
		/// <summary>
		/// Time of the last accepted call. Time.time does not change within a frame, so a second
		/// call in the same frame, even a stop after a play, is ignored.
		/// </summary>
		private float _lastShakeTime;

		public void ShakeCamera(bool isPlay = true, WrapMode wrapMode = WrapMode.Once)
		{
			if (_shakeCameraAni != null && _lastShakeTime != Time.time)
			{
				_shakeCameraAni.wrapMode = wrapMode;

				if (isPlay)
				{
					// Stopping first makes a new play restart the clip from its beginning instead
					// of continuing.
					if (_shakeCameraAni.isPlaying == true)
					{
						_shakeCameraAni.Stop();
					}
					_shakeCameraAni.Play();
				}
				else
				{
					if (_shakeCameraAni.isPlaying == true)
					{
						_shakeCameraAni.Stop();
					}
				}

				_lastShakeTime = Time.time;
			}
		}

		/// <summary>
		/// Per-frame dispatch. During a zoom tween, pinch zoom is off and user pan runs only for
		/// the size-only tweens; the disable flags are ignored. Otherwise each flag gates its own
		/// input path.
		/// </summary>
		public void UpdateCamera()
		{
			if (_isTweenZoom == true)
			{
				if (_enablePanDuringTweenZoom == true)
				{
					if (this._isTweenPan == true)
					{
						this.UpdateCameraTweenPan();
					}
					this.UpdateCameraPan();
				}
				this.UpdateCameraTweenZoom();
			}
			else
			{
                if (disableScroll == false)
                {
                    if (this._isTweenPan == true)
                    {
                        this.UpdateCameraTweenPan();
                    }
                    this.UpdateCameraPan();
                }
                if (disableZoom == false)
                {
                    this.UpdateCameraZoom();
                }
			}
		}

		/// <summary>
		/// Total drag offset already applied during the current drag, so each frame adds only the
		/// change since the last frame.
		/// </summary>
		private Vector3 _oldDragDeltaPos = Vector3.zero;

		/// <summary>
		/// Last frame's pan step. After the finger lifts it is reused as the coasting step and
		/// decays.
		/// </summary>
		private Vector3 _deltaCameraHitPos;

		/// <summary>
		/// Set when a one-finger drag ends, and cleared once the coasting lasts a full second.
		/// </summary>
		private bool _isSwipeCamera = false;
		private float _fSwipeCameraStartTime;

		/// <summary>
		/// Pinch baseline captured when either finger begins: finger distance, camera size, finger
		/// midpoint and rig position.
		/// </summary>
		private float prevDist;
		private float prevOrthographicSize;
		private Vector3 prevCenterPos;
		private Vector3 prevCameraPos;
		private float curDist;
		
		/// <summary>
		/// One finger dragging over a hit moves the rig by the drag converted to world units.
		/// Lifting the finger starts inertia, which runs only while no finger touches.
		/// </summary>
		public void UpdateCameraPan()
		{
			if (JGUI.instance.isGameInputAllowed == false)
			{
				return;
			}

			if (quarterMapCamera == null)
			{
				return;
			}

			bool apply = false;
			Vector3 position = Vector3.zero;

			if (JGUI.instance.fingerInputs.Count == 1)
			{
				if (JGUI.instance.isInputDrag == true)
				{
					JGUI.FingerInput finger = JGUI.instance.fingerInputs.ElementAt(0).Value;
					if (finger.touchPhase == TouchPhase.Moved)
					{
						if (finger.isRayhit == true)
						{
							// A screen fraction is turned into world units over the visible span.
							// For example, size 10 gives a span of 20, and a drag of a tenth of
							// the screen width at ratio 1.5 moves the rig 3 units. The x term is
							// began minus current, so the view follows the finger.
							var size = this.quarterMapCamera.orthographicSize * 2.0f;
							float x = (finger.beganPoint.x - finger.currentPoint.x) / Screen.width * size * JGUI.instance.screenRatio;
							float y = (finger.currentPoint.y - finger.beganPoint.y) / Screen.height * size * _upLength;

							Vector3 offsetVec = _axisRight*x+_axisUp*y;
							
							this._deltaCameraHitPos = offsetVec - this._oldDragDeltaPos;
							// 카메라가 항상 위치해야 하는 곳에 위치해 있도록 하자.
							position = this.quarterMapCameraParentGo.transform.localPosition + this._deltaCameraHitPos; 
							
							apply = true;
							this._oldDragDeltaPos = offsetVec;
						}
					}
					else if (finger.touchPhase == TouchPhase.Ended ||
							 finger.touchPhase == TouchPhase.Canceled)
					{
						// The offset is reset so the next drag measures from zero instead of
						// adding to the old offset.
						this._isSwipeCamera = true;
						this._fSwipeCameraStartTime = Time.time;
						this._oldDragDeltaPos = Vector3.zero;
					}
				}
			}
			else if (JGUI.instance.fingerInputs.Count == 0)
			{
				if (this._isSwipeCamera == true)
				{
					var tweenTime = 1.0f;
					// Inertia lasts one second of game time.
					float t = (Time.time - this._fSwipeCameraStartTime) * (1.0f / tweenTime);
					if (t >= 1.0f)
					{
						t = 1.0f;
						this._isSwipeCamera = false;
					}

					// The stored step is multiplied again every frame by a factor falling from 0.8
					// to 0. Because it compounds, the motion fades well before the second ends;
					// for example, the first frame keeps 80 percent. At t = 1 the factor is 0,
					// which stops it.
					this._deltaCameraHitPos *= Mathf.Lerp (0.8f, 0.0f, t);

					position = this.quarterMapCameraParentGo.transform.localPosition + this._deltaCameraHitPos;
					apply = true;
				}
			}

			if (apply == true)
			{
				quarterMapCameraParentGo.transform.localPosition = this.ClampCameraPosition(position);
			}
		}
		
		/// <summary>
		/// Uses the first two fingers. The size is the baseline size times the baseline distance
		/// over the current distance, so spreading the fingers to twice the distance halves the
		/// size and zooms in.
		/// </summary>
		public void UpdateCameraZoom()
		{
			if (JGUI.instance.isGameInputAllowed == false)
			{
				return;
			}

			if (JGUI.instance.fingerInputs.Count >= 2)
			{
				JGUI.FingerInput finger1 = JGUI.instance.fingerInputs.ElementAt(0).Value;
				JGUI.FingerInput finger2 = JGUI.instance.fingerInputs.ElementAt(1).Value;
				
				if (finger1.touchPhase == TouchPhase.Began || finger2.touchPhase == TouchPhase.Began)
				{
					finger1.beganRayhitPosition = finger1.currentRayhitPosition;
					finger2.beganRayhitPosition = finger2.currentRayhitPosition;

					finger1.beganMatrixPoint = finger1.currentMatrixPoint;
					finger2.beganMatrixPoint = finger2.currentMatrixPoint;

					finger1.beganPoint = finger1.currentPoint;
					finger2.beganPoint = finger2.currentPoint;

					// The floor of 1 pixel prevents a division by zero when both fingers sit on
					// the same point.
					this.prevDist = Mathf.Max(Vector3.Distance(finger1.beganPoint, finger2.beganPoint), 1);
					
					this.prevOrthographicSize = quarterMapCamera.orthographicSize;
					
					this.prevCenterPos = finger1.currentPoint + (finger2.currentPoint - finger1.currentPoint) * 0.5f;
					this.prevCameraPos = quarterMapCameraParentGo.transform.localPosition;
				}

				this.curDist = Mathf.Max(Vector3.Distance(finger1.currentPoint, finger2.currentPoint), 1);

				// Covers a pinch whose baseline was never captured, for example when neither
				// finger reported Began.
				if (prevOrthographicSize == 0) 
				{
					prevOrthographicSize = quarterMapCamera.orthographicSize;
				}
				
				float orthographicSize = prevOrthographicSize * prevDist / curDist;
				// When the size hits a limit, prevDist is rebased so zooming reverses the moment
				// the fingers move back. For example, baseline size 10, min 4 and distance 300
				// give prevDist 120; at distance 250 the size is then 10*120/250 = 4.8 straight
				// away.
				if (orthographicSize < orthographicSizeMin)
				{
					orthographicSize = orthographicSizeMin;
					prevDist = orthographicSizeMin * curDist / prevOrthographicSize;
				}
				else if (orthographicSize > orthographicSizeMax)
				{
					orthographicSize = orthographicSizeMax;
					prevDist = orthographicSizeMax * curDist / prevOrthographicSize;
				}

				this.ApplyOrthographicSize(orthographicSize);
				isCameraZoomed = true;

				// The finger midpoint pans the rig from the position captured at Began, using the
				// new size, so the pinch centre drifts with the fingers.
				Vector3 centerPos = finger1.currentPoint + (finger2.currentPoint - finger1.currentPoint) * 0.5f;
				
				var size = this.quarterMapCamera.orthographicSize * 2.0f;
				float x = (this.prevCenterPos.x - centerPos.x) / Screen.width * size * JGUI.instance.screenRatio;
				float y = (centerPos.y - this.prevCenterPos.y) / Screen.height * size * _upLength;
				
				Vector3 offsetVec = _axisRight*x+_axisUp*y;
				quarterMapCameraParentGo.transform.localPosition = ClampCameraPosition(prevCameraPos + offsetVec);

				// When either finger lifts, all baselines are reset to the current values, so a
				// remaining finger's one-finger drag starts from where it is now.
				if (finger1.touchPhase == TouchPhase.Ended ||
				    finger1.touchPhase == TouchPhase.Canceled ||
				    finger2.touchPhase == TouchPhase.Ended ||
				    finger2.touchPhase == TouchPhase.Canceled)
				{
					finger1.beganRayhitPosition = finger1.currentRayhitPosition;
					finger2.beganRayhitPosition = finger2.currentRayhitPosition;

					finger1.beganMatrixPoint = finger1.currentMatrixPoint;
					finger2.beganMatrixPoint = finger2.currentMatrixPoint;

					finger1.beganPoint = finger1.currentPoint;
					finger2.beganPoint = finger2.currentPoint;
					this._oldDragDeltaPos = Vector3.zero;
				}
			}
		}

		bool _isTweenPan = false;
		float _tweenPanStartTime;
		float _tweenPanTime;
		Vector3 _TweenPanFromPosition;
		Vector3 _TweenPanToPosition;
		
		/// <summary>
		/// Starts from the rig's current position. The input flag set here stays as set after the
		/// tween ends, because UpdateCameraTweenPan does not touch it.
		/// </summary>
		public void TweenPan(Vector3 toPosition, float tweenTime, bool inputAllowed = true)
		{
			this._isTweenPan = true;
			this._tweenPanStartTime = Time.time;
			this._tweenPanTime = tweenTime;
			this._TweenPanFromPosition = quarterMapCameraParentGo.transform.localPosition;
			this._TweenPanToPosition = toPosition;
			JGUI.instance.isGameInputAllowed = inputAllowed;
		}

		/// <summary>
		/// Moves the rig along an eased line. The result does not go through ClampCameraPosition,
		/// so the target is reached exactly even if it lies outside the scroll bounds.
		/// </summary>
		public void UpdateCameraTweenPan()
		{
			float t = (Time.time - this._tweenPanStartTime) / this._tweenPanTime;
			t = JCurve.GetCurve("EaseInOut").Evaluate(t);
			// The end test uses the eased value, so the tween finishes only once the curve output
			// reaches 1.
			if (t >= 1.0f)
			{
				quarterMapCameraParentGo.transform.localPosition = this._TweenPanToPosition;
				this._isTweenPan = false;
			}
			else
			{
				Vector3 position = Vector3.Lerp(this._TweenPanFromPosition, this._TweenPanToPosition, t);
				quarterMapCameraParentGo.transform.localPosition = position;
			}
		}

		bool _isTweenZoom = false;
		float _tweenZoomStartTime;
		float _tweenZoomTime;
		float _TweenZoomFromSize;
		float _TweenZoomToSize;
		Vector3 _TweenZoomFromPosition;
		Vector3 _TweenZoomToPosition;
		/// <summary>
		/// False for the position-driven overloads, where the tween moves the rig and input is
		/// blocked. True for the size-only overloads, which leave the rig alone and let the user
		/// pan.
		/// </summary>
		bool _enablePanDuringTweenZoom = false;
		

		public delegate void TweenZoomDelegate();

		/// <summary>
		/// Starts from the current position and size. The target size is not clamped here, but
		/// ApplyOrthographicSize re-clamps the rig each frame.
		/// </summary>
		public void TweenZoom(Vector3 toPosition, float toZoomSize, float tweenTime,
			TweenZoomDelegate callback = null, bool inputAllowed = false)
		{
			_tweenZoomCallback = callback;

			this._isTweenZoom = true;
			this._enablePanDuringTweenZoom = false;
			this._tweenZoomStartTime = Time.time;
			this._tweenZoomTime = tweenTime;
			this._TweenZoomFromPosition = quarterMapCameraParentGo.transform.localPosition;
			this._TweenZoomToPosition = toPosition;
			this._TweenZoomFromSize = quarterMapCamera.orthographicSize;
			this._TweenZoomToSize = toZoomSize;

			JGUI.instance.isGameInputAllowed = inputAllowed;
		}

		/// <summary>
		/// Starts from an explicit state that is applied at once. Both sizes are clamped to the
		/// zoom range, the rig jumps to fromPosition, and input is blocked until the tween ends.
		/// </summary>
		public void TweenZoom(Vector3 fromPosition, float fromZoomSize, Vector3 toPosition, float toZoomSize, float tweenTime, 
			TweenZoomDelegate callback = null)
		{
			_tweenZoomCallback = callback;

			this._isTweenZoom = true;
			this._enablePanDuringTweenZoom = false;
			this._tweenZoomStartTime = Time.time;
			this._tweenZoomTime = tweenTime;
			this._TweenZoomFromPosition = fromPosition;
			this._TweenZoomToPosition = toPosition;
			this._TweenZoomFromSize = fromZoomSize;
			this._TweenZoomToSize = toZoomSize;
			
			_TweenZoomFromSize = Mathf.Clamp (fromZoomSize, orthographicSizeMin, orthographicSizeMax);
			_TweenZoomToSize = Mathf.Clamp (toZoomSize, orthographicSizeMin, orthographicSizeMax);
			ApplyOrthographicSize(_TweenZoomFromSize);
			
			if (_enablePanDuringTweenZoom == false)
			{
				quarterMapCameraParentGo.transform.localPosition = _TweenZoomFromPosition;
				JGUI.instance.isGameInputAllowed = false;
			}
		}

		/// <summary>
		/// Changes size only and starts from the given size. Neither size is clamped, no callback
		/// runs, and the input flag is left unchanged.
		/// </summary>
		public void TweenZoom(float fromZoomSize, float toZoomSize, float tweenTime)
		{
			_tweenZoomCallback = null;

			this._isTweenZoom = true;
			this._enablePanDuringTweenZoom = true;
			this._tweenZoomStartTime = Time.time;
			this._tweenZoomTime = tweenTime;
			this._TweenZoomFromSize = fromZoomSize;
			this._TweenZoomToSize = toZoomSize;
			ApplyOrthographicSize(_TweenZoomFromSize);
		}

		/// <summary>
		/// Same as the overload above, but starts from the camera's current size.
		/// </summary>
		public void TweenZoom(float toZoomSize, float tweenTime)
		{
			_tweenZoomCallback = null;
			
			this._isTweenZoom = true;
			this._enablePanDuringTweenZoom = true;
			this._tweenZoomStartTime = Time.time;
			this._tweenZoomTime = tweenTime;
			this._TweenZoomFromSize = quarterMapCamera.orthographicSize;
			this._TweenZoomToSize = toZoomSize;
			ApplyOrthographicSize(_TweenZoomFromSize);
		}

		/// <summary>
		/// Once the eased t reaches 1, the final size is applied. In position-driven mode the
		/// finger inputs are cleared, so touches made during the tween are dropped, and input is
		/// restored only if the tutorial is complete. The busy flag is cleared before the callback,
		/// so the callback can start a new tween without it being cancelled.
		/// </summary>
		public void UpdateCameraTweenZoom()
		{
			float t = (Time.time - this._tweenZoomStartTime) / this._tweenZoomTime;
			t = JCurve.GetCurve("EaseInOut").Evaluate(t);
			if (t >= 1.0f)
			{
				this.ApplyOrthographicSize (_TweenZoomToSize);
				
				if (_enablePanDuringTweenZoom == false)
				{
					JGUI.instance.fingerInputs.Clear ();
					if (Main.instance.myPlayerDataManager.isTutorialComplete == true)
					{
						JGUI.instance.isGameInputAllowed = true;
					}
				}
				
				this._isTweenZoom = false;
				if (_tweenZoomCallback != null)
				{
					_tweenZoomCallback();
				}
			}
			else
			{
				if (_enablePanDuringTweenZoom == false)
				{
					// In position-driven mode the rig follows the lerp, and the
					// ApplyOrthographicSize call below then re-clamps it to the bounds.
					Vector3 position = Vector3.Lerp (this._TweenZoomFromPosition, this._TweenZoomToPosition, t);
					quarterMapCameraParentGo.transform.localPosition = position;
				}
				
				float orthographicSize = Mathf.Lerp(_TweenZoomFromSize, _TweenZoomToSize, t);
				ApplyOrthographicSize(orthographicSize);
			}
		}

		/// <summary>
		/// Moves a ground point (x, 0, z) along the camera's view direction by depth. Under an
		/// orthographic camera this changes only draw depth, not where the point appears on screen.
		/// </summary>
		public Vector3 GetPositionFromLayer(float x, float z, float depth)
		{
			return new Vector3(x, 0.0f, z) + quarterMapCamera.transform.forward * depth;
		}
		
		/// <summary>
		/// Slides a point along the view direction down to y = 0. For example, y = 2 with a forward
		/// y of -0.5 gives a distance of 4. Returns the origin when there is no camera.
		/// </summary>
		public Vector3 GetGroundPosition(Vector3 position)
		{
			if (quarterMapCamera == null)
			{
				return Vector3.zero;
			}

			Vector3 direction = quarterMapCamera.transform.forward;
			
			float distance = position.y / -direction.y;
			
			return position + direction * distance;
		}

		/// <summary>
		/// Rebuilt by each CreateIsland that instantiates a new island.
		/// </summary>
		private List<Transform> _docks = new List<Transform> ();
		private List<Transform> _builderPos = new List<Transform> ();
		public List<Bridge> BridgeList = new List<Bridge>();
		
		public List<Transform> docks
		{ 
			get
			{
				return _docks;
			}
		}
		
		public List<Transform> builderPos
		{
			get
			{
				return _builderPos;
			}
		}
		
		/// <summary>
		/// Resource paths for each island variant. CreateIsland cuts everything from the last '.'
		/// before loading, except in ATTACK_MISSION.
		/// </summary>
		[GameObjectWeakRef]
		public string islandInspectorGo;
		public GameObject quarterMapGo
		{
			get;
			private set;
		}

		[GameObjectWeakRef]
		public string missionIslandInspectorGo;
		[GameObjectWeakRef]
		public string guildIslandInspectorGo;
		[GameObjectWeakRef]
		public string guildFortAIslandGo, guildFortBIslandGo, guildFortCIslandGo;
		[GameObjectWeakRef]
		public string hadesMissionIslandInspectorGo;
		GameObject islandGo;
		GameObject _cloudGo;
		/// <summary>
		/// Set only in ATTACK_MISSION when an explicit path is given. CreateIsland compares it with
		/// the requested path to decide whether to rebuild.
		/// </summary>
		string _islandResourcePath;
        /// <summary>
        /// Write-only; does nothing when the last island had no raincloud child.
        /// </summary>
        public bool activeCloudGo { set { if(_cloudGo != null) _cloudGo.SetActive(value); } }
		/// <summary>
		/// World position of the island's HadesPos child. It is written only in HADES_MISSION and
		/// keeps its old value if that child is missing.
		/// </summary>
		public Vector3 hadesPos { get; private set; }

		/// <summary>
		/// Keeps an existing island whose stored path matches the request. Otherwise it destroys
		/// the island and loads the prefab chosen by game mode and quality settings.
		/// </summary>
		public void CreateIsland(string islandResourcePath = null)
		{
			// Example: an island built with a null path followed by a call with "x" is destroyed
			// and rebuilt, while a repeated null call keeps it.
			if (islandGo != null && _islandResourcePath != islandResourcePath)
			{
				DestroyIsland();
			}
			
			if (!islandGo)
			{
				// The lists are cleared before branching, so the two mission branches below return
				// with empty dock, builder and bridge lists.
				_docks.Clear();
				BridgeList.Clear();
				_builderPos.Clear();

				string islandInspectorGo = this.islandInspectorGo;
				// Uses the path exactly as given, with no extension cut and no quality suffix, and
				// returns before any eagle, dock or cloud handling.
				if (Main.instance.gameMode == Main.GameModeType.ATTACK_MISSION)
				{
					if (string.IsNullOrEmpty(islandResourcePath) == false)
					{
						this._islandResourcePath = islandResourcePath;
						var prefab = ResourceManager.instance.LoadResource<GameObject>(islandResourcePath);
						this.islandGo = Object.Instantiate(prefab) as GameObject;
					}
					else
					{
						var prefab = ResourceManager.instance.LoadResource<GameObject>(this.missionIslandInspectorGo);
						this.islandGo = Object.Instantiate(prefab) as GameObject;
					}

					return;
				}
				else if (Main.instance.gameMode == Main.GameModeType.HADES_MISSION)
				{
					islandInspectorGo = this.hadesMissionIslandInspectorGo;
					// The path is cut at its last '.' and then the quality suffix is added, so
					// "a/b.prefab" becomes "a/b", then "a/b_halftexture" when halfIsland is set.
					int hadesExtentionIndex = islandInspectorGo.LastIndexOf ('.');
					if (hadesExtentionIndex >= 0)
					{
						islandInspectorGo = islandInspectorGo.Substring(0, hadesExtentionIndex);
					}
					GameQualityTable.GameQuailityRecord hadesRecord = GameQualityTable.instance.GetGameQualityRecordByType(Settings.instance.gameQualityType);
					if (hadesRecord.halfIsland)
					{
						islandInspectorGo += "_halftexture";
					}

					if (string.IsNullOrEmpty(islandInspectorGo) == false)
					{
						var prefab = ResourceManager.instance.LoadResource<GameObject>(islandInspectorGo);
						this.islandGo = Instantiate(prefab) as GameObject;

						Transform hadesPosTransform = this.islandGo.transform.FindChild ("HadesPos");
						if (hadesPosTransform != null)
						{
							this.hadesPos = hadesPosTransform.position;
						}
					}

					return;
				}
				else if (Main.instance.gameMode == Main.GameModeType.GUILD)
				{
					islandInspectorGo = this.guildIslandInspectorGo;
				}
				else if (Main.instance.gameMode == Main.GameModeType.GUILD_FORT ||
						 Main.instance.gameMode == Main.GameModeType.GUILD_ATTACK || 
						 Main.instance.gameMode == Main.GameModeType.EDIT_GUILD ||
						 	Main.instance.gameMode == Main.GameModeType.REPLAY)
				{
					// Each guild-style mode reads its town type from a different controller. NONE,
					// or a type not matched below, keeps the default island path.
					GuildTownType guildTownType = GuildTownType.NONE;
					if (Main.instance.gameMode == Main.GameModeType.GUILD_FORT)
						guildTownType = Main.instance.guildController.townType;
					else if (Main.instance.gameMode == Main.GameModeType.GUILD_ATTACK)
						guildTownType = Main.instance.guildAttackController.guildTownType;
					else if (Main.instance.gameMode == Main.GameModeType.EDIT_GUILD)
						guildTownType = Main.instance.guildController.townType;
					else if (Main.instance.gameMode == Main.GameModeType.REPLAY)
						guildTownType = Main.instance.currentReplayController.guildTownType;

					switch (guildTownType)
					{
						case GuildTownType.FORT_A:
							islandInspectorGo = this.guildFortAIslandGo;
							break;
						case GuildTownType.FORT_B: 
							islandInspectorGo = this.guildFortBIslandGo;
							break;
						case GuildTownType.FORT_C: 
							islandInspectorGo = this.guildFortCIslandGo;
							break;
					}
				}

				// Shared normalisation for the non-mission modes: the extension is cut, then the
				// half-texture suffix is added if quality asks for it.
				int extentionIndex = islandInspectorGo.LastIndexOf ('.');
				if (extentionIndex >= 0)
				{
					islandInspectorGo = islandInspectorGo.Substring(0, extentionIndex);
				}
				GameQualityTable.GameQuailityRecord record = GameQualityTable.instance.GetGameQualityRecordByType(Settings.instance.gameQualityType);
				if (record.halfIsland)
				{
					islandInspectorGo += "_halftexture";
				}

				var islandPrefab = ResourceManager.instance.LoadResource<GameObject>(islandInspectorGo);
				this.islandGo = Object.Instantiate(islandPrefab) as GameObject;
				
				// Destroy is deferred to the end of the frame, so eagle still compares non-null
				// below and may also be deactivated there.
				Transform eagle = islandGo.transform.Find ("eagle");
				if (eagle != null && record.hideEagle)
				{
					Destroy(eagle.gameObject);
				}
				
				// Pushes the guild edit island 10 units back along the view direction, deeper in
				// draw order but at the same screen position.
				if (Main.instance.gameMode == Main.GameModeType.EDIT_GUILD)
				{
					islandGo.transform.localPosition = GetPositionFromLayer (0, 0, 10);
				}

				// Decorative children are switched off in the battle and replay modes listed here.
				if (Main.instance.gameMode == Main.GameModeType.ATTACK ||
				    Main.instance.gameMode == Main.GameModeType.TRAINING||
				    Main.instance.gameMode == Main.GameModeType.GUILD_ATTACK ||
				    Main.instance.gameMode == Main.GameModeType.DEFENSE_MISSION ||
					Main.instance.gameMode == Main.GameModeType.REPLAY)
				{
					Transform waterfallTransform = islandGo.transform.Find ("waterfallall");
					if (waterfallTransform != null)
					{
						waterfallTransform.gameObject.SetActive(false);
					}
					Transform faceEffectTransform = islandGo.transform.Find ("faceeffect");
					if (faceEffectTransform != null)
					{
						faceEffectTransform.gameObject.SetActive(false);
					}
					
					//Eagle Eye
					if (eagle != null)
					{
						eagle.gameObject.SetActive (false);
					}
				}
				
				// docks and builderPos always receive 12 entries, null where a child is missing,
				// so index i matches Dock i. BridgeList gets only the bridges that exist, so its
				// indices can differ from i.
				for(int i = 0; i < NUM_DOCKS; i++)
				{
					_docks.Add(islandGo.transform.FindChild("Dock"+i));
					_builderPos.Add(islandGo.transform.FindChild("Builder"+i));
					
					Transform bridge = islandGo.transform.FindChild("Bridge"+i);
					if(bridge != null)
					{
						Bridge b = new Bridge();
						b.transParent = bridge;
						
						Transform[] temp = new Transform[b.transParent.childCount];

						for(int index = 0; index < b.transParent.childCount; index++)
						{
							temp[index] = b.transParent.GetChild(index);
						}
						
						b.transChilds = temp;
						
						BridgeList.Add(b);
					}
				}

				// Kept so activeCloudGo can toggle it. It stays unset when the island has no such
				// child.
				Transform raincloudTransform = islandGo.transform.FindChild ("bgisland_raincloud_Prefab");
				if (raincloudTransform != null)
				{
					this._cloudGo = raincloudTransform.gameObject;
				}
			}
		}
		
		public void DestroyIsland()
		{
			// The field is cleared before the deferred Destroy, so a CreateIsland in the same
			// frame builds a new island instead of reusing the dying one.
			if (this.islandGo != null)
			{
				_docks.Clear();
				GameObject go = islandGo;
				this.islandGo = null;
				Destroy(go);
			}
		}
		
		
		
		[MaterialWeakRef]
		public string baseTileMaterialRes;
		/// <summary>
		/// Loaded by LoadBgIslandMaterials from the path string above each field.
		/// </summary>
		Material _baseTileMaterial;
		
		[MaterialWeakRef]
		public string baseTileMaterialForEditModeRes;
		Material _baseTileMaterialForEditMode;
		
		[MaterialWeakRef]
		public string baseTileMaterialForEditGuildModeRes;
		Material _baseTileMaterialForEditGuildMode;
		
		[MaterialWeakRef]
		public string baseTileBorderLMaterialRes;
		Material _baseTileBorderLMaterial;
		[MaterialWeakRef]
		public string baseTileBorderRMaterialRes;
		Material _baseTileBorderRMaterial;
		[MaterialWeakRef]
		public string baseTileGuildEditBorderMaterialRes;
		Material _baseTileGuildEditBorderMaterial;

		/// <summary>
		/// Instances obtained through MeshFilter.mesh are not freed with their GameObject, so
		/// DestroyQuarterMap destroys them explicitly.
		/// </summary>
		Mesh _mesh1;
		Mesh _meshGB;

		public void CreateQuarterMap()
		{
			// Builds only when no map exists; an existing map is kept even if the game mode has
			// changed since it was built.
			if (quarterMapGo == null)
			{
				CreateBaseTileObject ();
			}
			else
			{
			}
		}
		
		/// <summary>
		/// Indexed [x, y] over the full map size, filled by InitGuideTile.
		/// </summary>
		private GuideTileType[, ] _guideTile;

		public void DestroyQuarterMap()
		{
			RenriVo.Base.RenriVoUtility.DestroyImmediate(this._meshGB);
			RenriVo.Base.RenriVoUtility.DestroyImmediate(this._mesh1);

			if (quarterMapGo != null)
			{
				Destroy(quarterMapGo);
				quarterMapGo = null;
			}
		}

		/// <summary>
		/// Creates the tile parent. The base tile and its four borders are built only for modes
		/// outside the list below, or for GUILD_ATTACK and REPLAY with no town type. The pick floor
		/// is always built.
		/// </summary>
		private void CreateBaseTileObject()
		{
			Main.GameModeType gameMode = Main.instance.gameMode;

			GameObject quarterMapGo = new GameObject("BaseTileParent");
			if (gameMode == Main.GameModeType.EDIT_GUILD)
			{
				quarterMapGo.layer = LayerMask.NameToLayer("Island");
			}
			else
			{
				quarterMapGo.layer = LayerMask.NameToLayer("Water");
			}
			this.quarterMapGo = quarterMapGo;
			
			// Example: GUILD_ATTACK on FORT_A gets only the pick floor, while GUILD_ATTACK with
			// town type NONE also gets the tiles.
			if ((gameMode != Main.GameModeType.ATTACK_MISSION &&
				gameMode != Main.GameModeType.GUILD &&
				gameMode != Main.GameModeType.GUILD_FORT &&
				gameMode != Main.GameModeType.GUILD_ATTACK &&
				gameMode != Main.GameModeType.REPLAY &&
				gameMode != Main.GameModeType.HADES_MISSION) ||
				
				(gameMode == Main.GameModeType.GUILD_ATTACK && Main.instance.guildAttackController.guildTownType == GuildTownType.NONE) ||
				(gameMode == Main.GameModeType.REPLAY && Main.instance.currentReplayController.guildTownType == GuildTownType.NONE))
				
			{
				// BaseTile
				GameObject baseTileGo = new GameObject("BaseTile");
				if (gameMode == Main.GameModeType.EDIT_GUILD)
				{
					baseTileGo.layer = LayerMask.NameToLayer("Island");
				}
				else
				{
					baseTileGo.layer = LayerMask.NameToLayer("Water");
				}

				baseTileGo.transform.position = new Vector3(0.0f, 0.0f, 0.0f);
				
				baseTileGo.gameObject.AddComponent<MeshFilter>();
				baseTileGo.gameObject.AddComponent<MeshRenderer>();
				
				this._mesh1 = baseTileGo.GetComponent<MeshFilter>().mesh;
				// The quad runs from (0, 0, 0) to (W, 0, -H), since tile rows extend along
				// negative z.
				this._mesh1.vertices = new Vector3[] {
					new Vector3 (0, 0, -BgData.MAP_PLACEABLE_AREA_HEIGHT),
					new Vector3 (0, 0, 0),
					new Vector3 (BgData.MAP_PLACEABLE_AREA_WIDTH, 0, 0),
					new Vector3 (BgData.MAP_PLACEABLE_AREA_WIDTH, 0, -BgData.MAP_PLACEABLE_AREA_HEIGHT)};
				
				this._mesh1.uv = new Vector2[] {
					new Vector2 (0, 0),
					new Vector2 (0, BgData.MAP_PLACEABLE_AREA_HEIGHT / BASE_TILE_V),
					new Vector2 (BgData.MAP_PLACEABLE_AREA_WIDTH / BASE_TILE_U, BgData.MAP_PLACEABLE_AREA_HEIGHT / BASE_TILE_V),
					new Vector2 (BgData.MAP_PLACEABLE_AREA_WIDTH / BASE_TILE_U, 0)};

				// The winding is clockwise seen from above, so the face points up toward the
				// camera.
				this._mesh1.triangles = new int[] {0, 1, 2, 2, 3, 0};
				
				this._mesh1.normals = new Vector3[] {
					new Vector3(0, 1, 0),
					new Vector3(0, 1, 0),
					new Vector3(0, 1, 0),
					new Vector3(0, 1, 0)};
				this._mesh1.RecalculateBounds();
				
					switch (Main.instance.gameMode)
					{
						case Main.GameModeType.EDIT:
						baseTileGo.GetComponent<Renderer>().material = _baseTileMaterialForEditMode;
						break;
						case Main.GameModeType.EDIT_GUILD:
						baseTileGo.GetComponent<Renderer>().material = _baseTileMaterialForEditGuildMode;
						break;
						default:
						baseTileGo.GetComponent<Renderer>().material = _baseTileMaterial;
						break;
					}
				
				baseTileGo.transform.parent = quarterMapGo.transform;
				
				// BaseTile Border
				GameObject borderGo = new GameObject("BaseTileBorder");
				borderGo.layer = LayerMask.NameToLayer("Island");
				borderGo.transform.position = new Vector3(0.0f, 0.0f, 0.0f);
				
				borderGo.gameObject.AddComponent<MeshFilter>();
				borderGo.gameObject.AddComponent<MeshRenderer>();
				
				this._meshGB = borderGo.GetComponent<MeshFilter>().mesh;
				
				// A border strip 1 unit deep centred on z = 0. Its U repeat count is W/4*2 rounded
				// to a whole number, so a width of 40 gives 20 and the texture ends on a full
				// repeat.
				float scaleY = 0.5f;
				float rightScaleV = 2.0f;
				this._meshGB.vertices = new Vector3[] {
					new Vector3 (0, 0, -scaleY),
					new Vector3 (0, 0, scaleY),
					new Vector3 (BgData.MAP_PLACEABLE_AREA_WIDTH, 0, scaleY),
					new Vector3 (BgData.MAP_PLACEABLE_AREA_WIDTH, 0, -scaleY)};
				
				this._meshGB.uv = new Vector2[] {
					new Vector2 (0, 0),
					new Vector2 (0, 0.95f),
					new Vector2 (System.Convert.ToInt32((BgData.MAP_PLACEABLE_AREA_WIDTH / BASE_TILE_U) * rightScaleV), 0.95f),
					new Vector2 (System.Convert.ToInt32((BgData.MAP_PLACEABLE_AREA_WIDTH / BASE_TILE_U) * rightScaleV), 0)};
				this._meshGB.triangles = new int[] {0, 1, 2, 2, 3, 0};
				
				this._meshGB.normals = new Vector3[] {
					new Vector3(0, 1, 0),
					new Vector3(0, 1, 0),
					new Vector3(0, 1, 0),
					new Vector3(0, 1, 0)};
				this._meshGB.RecalculateBounds();
				
					if (gameMode == Main.GameModeType.EDIT_GUILD)
					{
						borderGo.GetComponent<Renderer>().material = _baseTileGuildEditBorderMaterial;
					}
					else
					{
						borderGo.GetComponent<Renderer>().material = _baseTileBorderLMaterial;
					}
				
				// X axis border instantiate
				GameObject otherBorderGo = Instantiate(
					borderGo,
					new Vector3((float)BgData.MAP_PLACEABLE_AREA_WIDTH, 0, 0),
					Quaternion.Euler(0, 90, 0)) as GameObject;

				// Z axis border
				GameObject otherBorderG1 = Instantiate(
					borderGo,
					new Vector3(0, 0, (float)-BgData.MAP_PLACEABLE_AREA_HEIGHT),
					Quaternion.Euler(0, -90, 0)) as GameObject;

				Renderer[] rList = otherBorderG1.GetComponentsInChildren<Renderer>();

				foreach(Renderer r in rList) 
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

				GameObject otherBorderG2 = Instantiate(
					borderGo,
					new Vector3(BgData.MAP_PLACEABLE_AREA_WIDTH, 0, -BgData.MAP_PLACEABLE_AREA_HEIGHT),
					Quaternion.Euler(0, 180, 0)) as GameObject;

				Renderer[] rList2 = otherBorderG2.GetComponentsInChildren<Renderer>();

				foreach(Renderer r in rList2) 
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
				
				// Each border is shifted by the camera offset before it is attached to the parent.
				borderGo.transform.position = borderGo.transform.position - QUATER_CAMERA_POS;
				borderGo.transform.parent = quarterMapGo.transform;
				otherBorderG2.transform.position = otherBorderG2.transform.position - QUATER_CAMERA_POS;
				otherBorderG2.transform.parent = quarterMapGo.transform;
				otherBorderGo.transform.position = otherBorderGo.transform.position - QUATER_CAMERA_POS;
				otherBorderGo.transform.parent = quarterMapGo.transform;
				otherBorderG1.transform.position = otherBorderG1.transform.position - QUATER_CAMERA_POS;
				otherBorderG1.transform.parent = quarterMapGo.transform;
				
				
				// Moving the parent carries every attached child with it. The (2, 0, -2) shift
				// matches the two-tile margin where InitGuideTile starts the placeable block.
				quarterMapGo.transform.position = 
					new Vector3(2, 0, -2) - QUATER_CAMERA_POS * 2;
			}
			
			// PickFloor
			GameObject pickFloorGo = new GameObject("PickFloor");
			
			pickFloorGo.transform.position = new Vector3(0.0f, 0.0f, 0.0f);
			
			pickFloorGo.layer = LayerMask.NameToLayer("PickFloor");
			// A trigger box whose top face sits at y = 0, spanning four times the placeable area
			// and centred on it, so picks just outside the area still hit.
			BoxCollider pickCollider = pickFloorGo.AddComponent<BoxCollider>();
			pickCollider.center = new Vector3 (BgData.MAP_PLACEABLE_AREA_WIDTH / 2f, -0.5f,
			                                   -BgData.MAP_PLACEABLE_AREA_HEIGHT / 2f);
			pickCollider.size = new Vector3 (BgData.MAP_PLACEABLE_AREA_WIDTH * 4, 1, BgData.MAP_PLACEABLE_AREA_HEIGHT * 4);
			pickCollider.isTrigger = true;
			

			// It is attached after the parent has moved. Assigning transform.parent keeps world
			// position, so the floor stays at the world origin.
			pickFloorGo.transform.parent = quarterMapGo.transform;
		}
		
		/// <summary>
		/// Requires MAP_WIDTH and MAP_HEIGHT to be at least the placeable size plus 2, or the
		/// second fill writes past the grid.
		/// </summary>
		private void InitGuideTile()
		{
			// map init
			this._guideTile = new GuideTileType[BgData.MAP_WIDTH, BgData.MAP_HEIGHT];
			
			// set margin
			SetGuideTile (0, 0, BgData.MAP_WIDTH, BgData.MAP_HEIGHT, GuideTileType.MARGIN);
			SetGuideTile (2, 2, BgData.MAP_PLACEABLE_AREA_WIDTH, BgData.MAP_PLACEABLE_AREA_HEIGHT, GuideTileType.PLACEABLE);
		}
		
		/// <summary>
		/// Fills a rectangle with no bounds check; callers must keep it inside the grid.
		/// </summary>
		private void SetGuideTile(int p_x, int p_y, int p_width, int p_height, GuideTileType p_value)
		{
			for (int i = 0; i < p_height; ++i)
			{
				for (int j = 0; j < p_width; ++j)
				{
					this._guideTile[p_x + j, p_y + i] = p_value;
				}
			}
		}
		
		/// <summary>
		/// Returns the cell's type rather than a bool.
		/// </summary>
		public GuideTileType IsPlaceableTile(int x, int y)
		{
			if (x < 0 || x >= BgData.MAP_WIDTH || y < 0 || y >= BgData.MAP_HEIGHT)
			{
				return GuideTileType.OUT_OF_BOUND;
			}
			
			return this._guideTile[x, y];
		}
		
		// 모든 상황에 대비한 타일 위치 조정 함수
		public Vector3 GetWalkablePos(Vector3 pos, bool isMine)
		{
			// Converted with tile size 1 and margin 2, so the lookup stays out of the outer
			// two-tile ring. The position is returned unchanged for an empty tile or one without a
			// collider; otherwise the tile's ClampInnerTile decides it.
			IntVector2 tileCoord = ConvertToTileCoord(pos, 1, 2);
			BgData bgData = null;
			// In replay the defender's map is used whatever isMine says.
			if (Main.instance.gameMode == Main.GameModeType.REPLAY)
			{
				bgData = Main.instance.currentReplayController.defenderPlayerData.bgData;
			}
			else
			{
				bgData = isMine ? Main.instance.myPlayerDataManager.playerData.bgData 
				       : Main.instance.myPlayerDataManager.playerData.enemyPlayerData.bgData;
			}
			BgTileObject bgTileObject = bgData.GetTile(tileCoord.x, tileCoord.y);
			if (bgTileObject == null)
			{
				return pos;
			}
			else if (bgTileObject.bgResourceTable.hasCollider == false)
			{
				return pos;
			}
			
			return bgTileObject.compBgTileObject.ClampInnerTile(pos);
		}
		
		/// <summary>
		/// Searches square rings around the clamped start, from the 1x1 start cell outward. Each
		/// ring's in-range border cells are sorted by Manhattan distance to the requested
		/// coordinate, and the first one CheckAvailableTile accepts is returned. For example, from
		/// (5,5) the first ring is (5,5) alone, and the next covers 4..6, giving 8 border cells.
		/// </summary>
		public IntVector2 GetAvailableTile(IntVector2 firstTileCoord, int tileSize)
		{
			BgData bgData = Main.instance.myPlayerDataManager.playerData.bgData;
			
			int startX = Mathf.Clamp(firstTileCoord.x, 2, 2 + BgData.MAP_PLACEABLE_AREA_WIDTH - tileSize);
			int startY = Mathf.Clamp(firstTileCoord.y, 2, 2 + BgData.MAP_PLACEABLE_AREA_WIDTH - tileSize);
			
			int distance = 1;
			
			int endX = startX + distance;
			int endY = startY + distance;
			
			List<IntVector2> coordList = new List<IntVector2>();
			while (true)
			{
				coordList.Clear();
				
				// find spawn position
				for (int row = startX; row < endX; ++row)
				{
					for (int col = startY; col < endY; ++col)
					{
						// filter a certain size bound
						if ((row == startX ||
						     row == endX - 1 ||
						     col == startY ||
						     col == endY - 1) == true)
						{
							if (row < 2 ||
							    col < 2 ||
							    row > 2 + BgData.MAP_PLACEABLE_AREA_WIDTH - tileSize ||
							    col > 2 + BgData.MAP_PLACEABLE_AREA_HEIGHT - tileSize)
							{
								continue;
							}
							
							coordList.Add(new IntVector2(row, col));
						}
					}
				}
				
				// A ring with no in-range cells means the square has grown past the area, so the
				// search gives up and returns the unclamped request.
				if (coordList.Count == 0)
				{
					return firstTileCoord;
				}
				
				// List.Sort is not stable, so cells at equal distance may be tried in any order.
				coordList.Sort(delegate(IntVector2 cmp1, IntVector2 cmp2)
				               {
					int d1 = System.Math.Abs(cmp1.x - firstTileCoord.x) + System.Math.Abs(cmp1.y - firstTileCoord.y);
					int d2 = System.Math.Abs(cmp2.x - firstTileCoord.x) + System.Math.Abs(cmp2.y - firstTileCoord.y);
					return d1.CompareTo(d2);
				});
				
				for (int i = 0; i < coordList.Count; ++i)
				{
					IntVector2 coord = coordList[i];
					if (bgData.CheckAvailableTile(coord.x, coord.y, tileSize, tileSize, null))
					{
						return coord;
					}
				}
				
				// increase distance
				distance += 2;
				
				// get ready to next range
				--startX;
				--startY;
				endX = startX + distance;
				endY = startY + distance;
			}
		}
		
		public IntVector2 GetAvailableTile(Vector3 pos, int tileSize)
		{
			// slide within the range
			IntVector2 firstTileCoord = ConvertToTileCoord (pos, tileSize);		
			return GetAvailableTile(firstTileCoord, tileSize);
		}
		
		
		// Clamp within the range
		public Vector2 GetClampedPos(Vector3 pos, int tileSize, int margin = 2)
		{
			return new Vector2(Mathf.Clamp(pos.x, margin, (BgData.MAP_WIDTH - tileSize - margin)),
			                   Mathf.Clamp(-pos.z, margin, (BgData.MAP_HEIGHT - tileSize - margin)));
		}
		
		/// <summary>
		/// Floors, then clamps so a tileSize footprint fits inside the margin. For example, z =
		/// -3.2 gives row 3.
		/// </summary>
		public IntVector2 ConvertToTileCoord(Vector3 pos, int tileSize, int margin = 2)
		{			
			return new IntVector2(Mathf.Clamp(Mathf.FloorToInt(pos.x),
			                                  margin,
			                                  BgData.MAP_WIDTH - tileSize - margin),
			                      Mathf.Clamp(Mathf.FloorToInt(-pos.z),
			                                  margin,
			                                  BgData.MAP_HEIGHT - tileSize - margin));
		}
		
		/// <summary>
		/// Clamps to the whole grid with no margin, so any position maps to a valid cell.
		/// </summary>
		public IntVector2 ConvertToTileCoord(Vector3 p_v3)
		{
			return new IntVector2(Mathf.Clamp(Mathf.FloorToInt(p_v3.x), 
			                                  0, 
			                                  BgData.MAP_WIDTH - 1),
			                      Mathf.Clamp(Mathf.FloorToInt(-p_v3.z),
			                                  0,
			                                  BgData.MAP_HEIGHT - 1));
		}

		/// <summary>
		/// Tile that can be deployed
		/// </summary>
		private UndeployableArea _undeployableArea;

		/// <summary>
		/// Instantiates the deploy overlay on first use and reuses it afterwards.
		/// </summary>
		public void InitTileCanDeploy(Color tileColor)
		{
			if (this._undeployableArea != null)
			{
				this._undeployableArea.InitTileCanDeploy(tileColor);
				return;
			}

			var obj = Object.Instantiate(ResourceManager.instance.LoadResource<GameObject>("deploy/UndeployableArea")) as GameObject;
			this._undeployableArea = obj.GetComponent<UndeployableArea>();
			this._undeployableArea.InitTileCanDeploy(tileColor);
		}

		/// <summary>
		/// Does nothing until InitTileCanDeploy has created the overlay; UpdateCanDeployArea below
		/// behaves the same way.
		/// </summary>
		public void HideCanDeployArea ()
		{
			if (this._undeployableArea != null)
			{
				this._undeployableArea.HideCanDeployArea();
			}
		}

		public void UpdateCanDeployArea(bool setUnHideable, bool[,] tileCanDeploy)
		{
			if (this._undeployableArea != null)
			{
				this._undeployableArea.UpdateCanDeployArea (setUnHideable, tileCanDeploy);
			}
		}
	}
}
