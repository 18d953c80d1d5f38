/*
 * Tracks touches and the left mouse button as per-finger records keyed by finger id. Each point is
 * stored in top-left screen space, in a virtual reference resolution and as a floor raycast hit.
 * Awake sets the static instance, the raycast layer and the scaling, and
 * FingerInput.SetCurrentPoint reads them back through that instance, so it must run after Awake.
 * Update first drops fingers that ended last frame, then adds or updates records, using the mouse
 * as finger 0 only when there are no touches. New input is tracked only while isGameInputAllowed
 * is true.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RenriVo.AssistantSystem.J
{
	public class JGUI : MonoBehaviour
	{
		/// <summary>
		/// Reference resolution. Its 1.5 aspect ratio is the threshold used in CalcResolution.
		/// </summary>
		public const float ORIGINAL_WIDTH = 1080;
		public const float ORIGINAL_HEIGHT = 720;

		/// <summary>
		/// Distance in reference-resolution units from the began point beyond which a finger counts
		/// as dragging.
		/// </summary>
		public const float DRAG_THRESHOLD = 15.0f;

		public int rayHitLayer = 0;

		public Dictionary<int, FingerInput> fingerInputs = new Dictionary<int, FingerInput>();
		List<int> _fingerIdsToDelete = new List<int>();

		public class FingerInput
		{
			public int fingerId = -1;
			public Vector2 beganPoint;
			public Vector2 beganMatrixPoint;
			public Vector3 beganRayhitPosition;
			public Vector2 currentPoint;
			public Vector2 currentMatrixPoint;
			public Vector3 currentRayhitPosition;
			public Vector2 deltaPoint;
			public Vector2 deltaMatrixPoint;
			/// <summary>
			/// Mean of the previous frame's deltaMatrixPoint and the current one.
			/// </summary>
			public Vector2 deltaMatrixPointAvg;
			public Vector3 deltaRayhitPosition;
			public TouchPhase touchPhase;
			public bool isDragging = false;
			public bool isRayhit = false;
			public bool isHoveringUI = false;
			public float pressure = 1.0f;
			public float maximumPossiblePressure = 1.0f;
			public bool pressureProcessed = false;

			public void SetCurrentPoint (Vector2 pos)
			{
				// Before the new point is read, each delta field briefly holds the previous
				// current value, so the subtractions below give the movement since the last call.
				deltaPoint = currentPoint;
				deltaMatrixPointAvg = deltaMatrixPoint;
				deltaMatrixPoint = currentMatrixPoint;
				deltaRayhitPosition = currentRayhitPosition;
				
				// Flips y so the origin is the top-left corner.
				currentPoint = new Vector2 (pos.x, Screen.height - pos.y);
				
				// Converts to reference-resolution units, e.g. x 960 with guiScale 1.5 gives 640.
				currentMatrixPoint = new Vector2 (currentPoint.x / JGUI.instance.guiScale, currentPoint.y / JGUI.instance.guiScale);
				
				if (JGUI.instance.RaycastCamera != null) {
					//Fire a ray
					Ray rayRay = JGUI.instance.RaycastCamera.ScreenPointToRay (new Vector3 (pos.x, pos.y, 0));
					// The ray uses the unflipped position, because ScreenPointToRay expects a
					// bottom-left origin, and it only hits the rayHitLayer layer.
					if (Physics.Raycast (rayRay, out RaycastHit rayHit, Mathf.Infinity, 1 << JGUI.instance.rayHitLayer)) {
						isRayhit = true;
						currentRayhitPosition = rayHit.point;
					} else {
						// On a miss the previous hit position is kept, so its delta becomes zero.
						isRayhit = false;
					}

				}
				
				// touchPhase must be set before this call so that a new finger starts with zero
				// deltas.
				if (touchPhase == TouchPhase.Began) {
					//Set beganPoints
					beganPoint = currentPoint;
					beganMatrixPoint = currentMatrixPoint;
					beganRayhitPosition = currentRayhitPosition;
					deltaPoint = currentPoint;
					deltaMatrixPoint = currentMatrixPoint;
					deltaMatrixPointAvg = Vector2.zero;
					deltaRayhitPosition = currentRayhitPosition;
				}
				
				
				deltaPoint = currentPoint - deltaPoint;
				
				deltaMatrixPoint = currentMatrixPoint - deltaMatrixPoint;
				// e.g. a previous delta of (4,0) and a new delta of (8,0) give (6,0).
				deltaMatrixPointAvg = (deltaMatrixPointAvg + deltaMatrixPoint) * 0.5f;
				
				
				deltaRayhitPosition = currentRayhitPosition - deltaRayhitPosition;
				
			}
		}

		bool _isGameInputAllowed = false;
		public bool isGameInputAllowed {
			get {
				return _isGameInputAllowed;
			}
			set {
				_isGameInputAllowed = value;
			}
		}

		//Singleton instance
		public static JGUI instance;
		
		public float width {get; private set;}
		public float height {get; private set;}

		public int layerFor3dGui {get; set;}

		public Camera RaycastCamera {get; set;}

		public bool isInputDrag {
			get {
				// Two or more fingers always count as a drag.
				if (fingerInputs.Count >= 2) {
					return true;
				}
				if (fingerInputs.Count == 1) {
					return fingerInputs.ElementAt(0).Value.isDragging;
				} else {
					return false;
				}
			}
		}

		public int lastTouchCount {get; set;}

		public float screenRatio {get; private set;}
		public float guiScale { get; private set; }

		/// <summary>
		/// Keeps the shorter side at the reference size. For example, 1920x1080 (ratio about 1.78)
		/// gives 1280x720 with guiScale 1.5, and 1024x768 (ratio about 1.33) gives 1080x810 with
		/// guiScale about 0.95.
		/// </summary>
		public void CalcResolution()
		{
			float threasholdRatio = 1.5f;
			screenRatio = (float)Screen.width / (float)Screen.height;
			if (screenRatio >= threasholdRatio)
			{
				height = ORIGINAL_HEIGHT;
				width = screenRatio * ORIGINAL_HEIGHT;
			}
			else
			{

				width = ORIGINAL_WIDTH;
				height = ORIGINAL_WIDTH / screenRatio;

			}
			guiScale = Screen.width / width;
		}

		public long lastInputedTime { get; set; }
		
		void Awake ()
		{
			instance = this;
			lastInputedTime = 0;
			
			rayHitLayer = LayerMask.NameToLayer ("PickFloor");
			CalcResolution ();
			
			layerFor3dGui = LayerMask.NameToLayer("3DGUI");
			
		}

		void OnDestroy ()
		{
			instance = null;
		}
		
		void Update ()
		{
			// Taken before pruning, so it still counts fingers that ended last frame.
			lastTouchCount = fingerInputs.Count;

			_fingerIdsToDelete.Clear();
			foreach (KeyValuePair<int, FingerInput> inputPair in fingerInputs) {
				// Ended and canceled fingers stay visible to readers for one frame before they are
				// removed.
				if (inputPair.Value.touchPhase == TouchPhase.Ended || inputPair.Value.touchPhase == TouchPhase.Canceled) {
					_fingerIdsToDelete.Add(inputPair.Key);
				}
			}
			foreach (int fingerId in _fingerIdsToDelete) {
				fingerInputs.Remove(fingerId);
			}

			if (Input.touchCount > 0) {
				lastInputedTime = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();
				//Touch Input
				foreach (Touch touch in Input.touches) {
					FingerInput input;
					if (!fingerInputs.TryGetValue (touch.fingerId, out input)) {
						// Only a touch that begins this frame starts a record. Other touches
						// without a record are ignored.
						if (touch.phase == TouchPhase.Began) {
							bool isHoveringUI = false;
							var mot = UICamera.GetTouch(touch.fingerId);
							
							if(mot.current != null)
							{
								// If UICamera reports an object under this touch on a layer other
								// than layerFor3dGui, the touch is left untracked. On that layer
								// it is tracked with isHoveringUI set.
								if(mot.current.layer != layerFor3dGui)
								{
									continue;
								}
								else
								{
									isHoveringUI = true;
								}
							}

							// Returns from Update, so the remaining touches are not processed this
							// frame.
							if (!_isGameInputAllowed) {
								return;
							}
							
							input = new FingerInput ();

							//set hoving
							input.isHoveringUI = isHoveringUI;
							
							input.beganPoint = input.currentPoint;
							input.beganMatrixPoint = input.currentMatrixPoint;
							input.beganRayhitPosition = input.currentRayhitPosition;

							//Pressure
							input.pressure = touch.pressure;
							input.maximumPossiblePressure = touch.maximumPossiblePressure;
							input.pressureProcessed = false;
							
							fingerInputs.Add (touch.fingerId, input);

													
						} else {
							continue;
						}
					}

					//Pressure
					input.pressure = touch.pressure;
					input.maximumPossiblePressure = touch.maximumPossiblePressure;

					input.touchPhase = touch.phase;
					
					// Called after touchPhase is set, so a Began touch gets its began points and
					// zero deltas.
					input.SetCurrentPoint (touch.position);
					
					if (!_isGameInputAllowed) {
						return;
					}
					//dragging threshold
					switch (touch.phase) {
					case TouchPhase.Moved:
						if (!_isGameInputAllowed) {
							return;
						}
						float distanceMoveSkipCount = Vector2.Distance (input.beganMatrixPoint, input.currentMatrixPoint);
						// Recomputed on every move, so coming back within the threshold clears the
						// flag. For example, moving from (100,100) to (110,112) is about 15.6
						// units, which is a drag.
						input.isDragging = distanceMoveSkipCount > DRAG_THRESHOLD ? true : false;
						break;
					case TouchPhase.Ended:
					case TouchPhase.Canceled:
						if (!_isGameInputAllowed) {
							return;
						}
						float distanceEndSkipCount = Vector2.Distance (input.beganMatrixPoint, input.currentMatrixPoint);
						input.isDragging = distanceEndSkipCount > DRAG_THRESHOLD ? true : false;
						break;
					}
				}
			} else if (Input.GetMouseButtonDown(0)) {
				// The mouse is read only when no touches exist, and a press replaces finger 0 with
				// a fresh record.
				lastInputedTime = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();

				bool isHoveringUI = false;
				if(UICamera.hoveredObject != null)
				{
					if(UICamera.hoveredObject.layer != layerFor3dGui)
					{
						return;
					}
					else
					{
						isHoveringUI = true;
					}
				}
				
				if (!_isGameInputAllowed) {
					return;
				}
				if(fingerInputs.ContainsKey(0))
				{
					fingerInputs.Remove (0);
				}
				
				FingerInput input = new FingerInput();
				fingerInputs.Add (0, input);
				input.fingerId = 0;
				// Set before SetCurrentPoint so the began points and zero deltas are taken.
				input.touchPhase = TouchPhase.Began;
				input.SetCurrentPoint (Input.mousePosition);

				input.beganPoint = input.currentPoint;
				input.beganMatrixPoint = input.currentMatrixPoint;
				input.beganRayhitPosition = input.currentRayhitPosition;
				input.isHoveringUI = isHoveringUI;
			}else if (Input.GetMouseButtonUp(0)) {
				
				if (!_isGameInputAllowed) {
					return;
				}

				if (fingerInputs.ContainsKey (0)) {
					FingerInput input = fingerInputs.ElementAt (0).Value;
					// Marked Ended here, then removed by the pruning at the start of the next
					// Update.
					input.touchPhase = TouchPhase.Ended;
					input.SetCurrentPoint (Input.mousePosition);
					
					float distanceEnd = Vector2.Distance (input.beganMatrixPoint, input.currentMatrixPoint);
					input.isDragging = distanceEnd > DRAG_THRESHOLD ? true : false;
				}
				
			}else if (Input.GetMouseButton (0)) {
				//Update point.
				if (fingerInputs.ContainsKey (0)) {
					FingerInput input = fingerInputs.ElementAt (0).Value;
					input.touchPhase = TouchPhase.Moved;
					input.SetCurrentPoint (Input.mousePosition);
					float distanceMove = Vector2.Distance (input.beganMatrixPoint, input.currentMatrixPoint);
					input.isDragging = distanceMove > DRAG_THRESHOLD ? true : false;
					
				}
			} else {
				// With no touches and the button not held, all records are dropped.
				fingerInputs.Clear ();
			}
		}
	}
}
