/*
 * Keeps a per-finger record of touch input, and of the left mouse button as finger 0, in
 * fingerInputs. Each screen position is converted into top-left-origin pixels, into GUI units
 * divided by guiScale, and into a world point hit on the floor layer. Awake publishes the static
 * instance and computes guiScale, both of which FingerInput.SetCurrentPoint reads. Each Update
 * first drops fingers whose stored phase was Ended or Canceled, so other scripts can still read a
 * finger's final phase until then. It next creates entries only for touches that begin over empty
 * space or over the 3DGUI layer, then refreshes phase, position and drag state, with
 * isGameInputAllowed gating creation and updating.
 */
using UnityEngine;

using System.Linq;
using System.Collections.Generic;

public class JGUI : MonoBehaviour {

    public float width { get; private set; }
    public float height { get; private set; }
    /// <summary>
    /// Reference virtual resolution; CalcResolution keeps one of these two fixed and stretches the
    /// other to the screen's aspect ratio.
    /// </summary>
    public const float ORIGINAL_WIDTH = 1080f; // 1080 는 태블릿기준, 모바일은 1280이 기준이 되면 좋을 것 같다.
    public const float ORIGINAL_HEIGHT = 720f;
    /// <summary>
    /// Measured in GUI units, not pixels, and compared with the began-to-current distance rather
    /// than the per-frame delta, so the same finger travel counts as a drag at any resolution.
    /// </summary>
    public const float DRAG_THRESHOLD = 15f;

    public int rayHitLayer; // 땅에서만 레이캐스트 충돌하도록 한다. 
    private bool _isGameInputAllowed = false;

	/// <summary>
	/// Input state for one finger, kept as began, current and per-frame delta values in three
	/// spaces: screen pixels with y flipped, GUI units, and the world point of the floor raycast.
	/// </summary>
	public class FingerInput {
		public int fingerId = -1;

        public Vector2 beganPoint;
        public Vector2 beganMatrixPoint;
        public Vector3 beganRayhitPosition;

        public Vector2 currentPoint;
        public Vector2 currentMatrixPoint;
        public Vector3 currentRayhitPosition;

        public Vector2 deltaPoint;
        public Vector2 deltaMatrixPoint;
        public Vector2 deltaMatrixPointAvg;
        public Vector3 deltaRayhitPosition;

        public TouchPhase touchPhase;
        public bool isDragging;
        public bool isRayhit;
        public bool isHoveringUI; // 3DGUI 위에서 발생하는 터치는 false처리하고 싶은 경우에 사용하자.

        /// <summary>
        /// Advances the finger by one sample: old current values are parked in the delta fields,
        /// new current values are computed, then deltas are finished as new minus old. touchPhase
        /// must be set before calling, since Began resets the baselines.
        /// </summary>
        public void SetCurrentPoint(Vector2 pos) {
            deltaPoint = currentPoint;
            deltaMatrixPointAvg = deltaMatrixPoint;
            deltaMatrixPoint = currentMatrixPoint;
            deltaRayhitPosition = currentRayhitPosition;

            // Unity screen coordinates start at the bottom-left; subtracting from Screen.height
            // gives a top-left origin, e.g. y 100 on a 1080-pixel-high screen becomes 980.
            currentPoint = new Vector2(pos.x, Screen.height - pos.y);
            // GUI units: with guiScale 1.5, pixel x 300 becomes 200.
            currentMatrixPoint = new Vector2(currentPoint.x / JGUI.instance.guiScale, currentPoint.y / JGUI.instance.guiScale);

            if (JGUI.instance.RaycastCamera != null) {
                RaycastHit hit;
                Ray ray = JGUI.instance.RaycastCamera.ScreenPointToRay(new Vector3(pos.x, pos.y, 0f));
                // Only the single layer index in rayHitLayer is tested, turned into a one-bit
                // mask, with unlimited distance.
                if (Physics.Raycast(ray, out hit, Mathf.Infinity, 1<<JGUI.instance.rayHitLayer)) {
                    isRayhit = true;
                    currentRayhitPosition = hit.point;   
                } else {
                    // On a miss currentRayhitPosition keeps the last hit point, so
                    // deltaRayhitPosition comes out zero for this sample.
                    isRayhit = false;
                }
            }
            
            // A new touch has no previous sample, so the began values and delta baselines are set
            // to this point, making every delta and the averaged delta zero on the first sample.
            if (touchPhase == TouchPhase.Began) {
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
            // Two-sample running average of the GUI delta: a previous delta of (4,0) and a new one
            // of (2,0) give (3,0).
            deltaMatrixPointAvg = (deltaMatrixPointAvg + deltaMatrixPoint) * 0.5f;
            deltaRayhitPosition = currentRayhitPosition - deltaRayhitPosition;
        }       
    }

    public bool isGameInputAllowed {
        get { return _isGameInputAllowed; }
        set { _isGameInputAllowed = value; }
    }

    public static JGUI instance;

    public Dictionary<int, FingerInput> fingerInputs = new Dictionary<int, FingerInput>(); // fingerId, input
    /// <summary>
    /// Ids are collected first and removed afterwards because removing from a Dictionary while
    /// enumerating it throws.
    /// </summary>
    private List<int> _fingerIdsToDelete = new List<int>();

    public int layerFor3dGui { get; set; }
    public Camera RaycastCamera { get; set; }

    /// <summary>
    /// Two or more active fingers always count as a drag; a single finger reports its own
    /// isDragging; no fingers means false.
    /// </summary>
    public bool isInputDrag {
        get {
            if (fingerInputs.Count >= 2) return true;
            if (fingerInputs.Count == 1) {
                var firstInput = fingerInputs.ElementAt(0);
                return firstInput.Value.isDragging;
            } 
            return false;
        }
    }
    public int lastTouchCount { get; set; }
    public float screenRatio { get; private set; }
    public float guiScale { get; private set; }

    /// <summary>
    /// Example: 1920x1080 has ratio about 1.78, at or above 1.5, so height stays 720, width becomes
    /// 1280 and guiScale is 1.5; 1024x768 (ratio about 1.33) keeps width 1080, gets height 810 and
    /// guiScale about 0.95.
    /// </summary>
    public void CalcResolution() {
        // height를 작게 잡는 현재 리소스에서는 2.1/1 비율의 화면에서 대략 308 정도의 세로 여분 픽셀이 생긴다.
        // 원래 비율로 맞추게 되면 자연스러워 보이지 않기에 가로 비율을 키우는 방향으로 처리하는 방법을 채용했다.
        float heightFixRatio = 1.5f;
        
        screenRatio = (float)Screen.width / (float)Screen.height;
        if (screenRatio >= heightFixRatio) {
            height = ORIGINAL_HEIGHT;
            width = screenRatio * ORIGINAL_HEIGHT;
        } else {
            width = ORIGINAL_WIDTH;
            height = ORIGINAL_WIDTH / screenRatio;
        }
        guiScale = (float)Screen.width / width;
    }

	void Awake () {
	    instance = this;
        lastInputedTime = 0;
	    rayHitLayer = LayerMask.NameToLayer("PickFloor");

	    CalcResolution();
	    layerFor3dGui = LayerMask.NameToLayer("3DGUI");
    }

    void OnDestroy() {
        instance = null;
    }
	
	/// <summary>
	/// Refreshed from the server timestamp on any touch frame and on a mouse press; mouse release
	/// and hold do not update it.
	/// </summary>
	public long lastInputedTime { get; set; }

    private void Update() {
        // Counted before finished fingers are removed, so it still includes fingers that ended
        // last frame.
        lastTouchCount = fingerInputs.Count;
        _fingerIdsToDelete.Clear();
        foreach (var fingerInput in fingerInputs) {
            if (fingerInput.Value.touchPhase == TouchPhase.Ended || fingerInput.Value.touchPhase == TouchPhase.Canceled) {
                _fingerIdsToDelete.Add(fingerInput.Key);
            }
        }
        foreach (var fingerIdToDelete in _fingerIdsToDelete) {
            fingerInputs.Remove(fingerIdToDelete);
        }

        // Touches take priority; the mouse branches run only when no finger is on the screen.
        if ( Input.touchCount > 0) {
            lastInputedTime = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();
            var touches = Input.touches;
            foreach (Touch t in touches) {
                FingerInput fingerInput;
                var isContainsFingerId = fingerInputs.TryGetValue(t.fingerId, out fingerInput);

                // Unknown ids are accepted only on Began, so a touch that started while input was
                // blocked or over other UI is ignored for its whole life.
                if (!isContainsFingerId) {
                    if (t.phase == TouchPhase.Began) {
                        bool hoveringUI = false;
                        // UICamera's touch record tells whether this finger landed on a UI object;
                        // touches on UI outside the 3DGUI layer are skipped entirely.
                        var uiTouch = UICamera.GetTouch(t.fingerId);
                        if (uiTouch.current != null) {
                            if (uiTouch.current.layer != layerFor3dGui) {
                                continue;
                            }
                            hoveringUI = true; // 3DGUI를 터치한 상태에서 touch.current를 확인하면, 터치한 uiButton이나, 해당 UI에 collider부분으로 나오게 된다.
                        } 

                        // Returning here also leaves the rest of this frame's touches unprocessed.
                        if (!_isGameInputAllowed) return;

                        fingerInput = new FingerInput();
                        fingerInput.isHoveringUI = hoveringUI;
                        fingerInput.beganPoint = fingerInput.currentPoint;
                        fingerInput.beganMatrixPoint = fingerInput.currentMatrixPoint;
                        fingerInput.beganRayhitPosition = fingerInput.currentRayhitPosition;
                        fingerInputs.Add(t.fingerId, fingerInput);
                    } else {
                        // TouchPhasea가 Malformed인 경우 등이 있는 것 같다.
                        continue;
                    }
                }

			    fingerInput.touchPhase = t.phase;
			    fingerInput.SetCurrentPoint(t.position);

			    // Phase and position of known fingers are recorded even when game input is
			    // disallowed, but drag state is not.
			    if (!_isGameInputAllowed) return;

                switch (t.phase) {
                    case TouchPhase.Moved: {
                        if (_isGameInputAllowed) {
                            // From a start of (100,100), a move to (110,110) is about 14.1 units
                            // and not a drag, while (112,110) is about 15.6 and is.
                            var distance = Vector2.Distance(fingerInput.beganMatrixPoint, fingerInput.currentMatrixPoint);
                            fingerInput.isDragging = distance > DRAG_THRESHOLD ? true : false;
                        }
                    }
                    break;

                    case TouchPhase.Canceled:
                    case TouchPhase.Ended: {
					    if (_isGameInputAllowed) {
                            var distance = Vector2.Distance(fingerInput.beganMatrixPoint, fingerInput.currentMatrixPoint);
                            fingerInput.isDragging = distance > DRAG_THRESHOLD ? true : false;
					    }
                    }
                    break;
                }
            }
		} else if (Input.GetMouseButtonDown(0)) {
            lastInputedTime = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp();
			bool hoveringUI = false;
            // The mouse uses hoveredObject the same way touches use their UI record: other UI
            // blocks the press, the 3DGUI layer only marks it.
            if (UICamera.hoveredObject != null) {
                if (UICamera.hoveredObject.layer != layerFor3dGui) {
                    return;
                }
                hoveringUI = true; // 3DGUI를 터치한 상태에서 touch.current를 확인하면, 터치한 uiButton이나, 해당 UI에 collider부분으로 나오게 된다.
            } 
			if (!_isGameInputAllowed) return;
			// The mouse always occupies id 0; a fresh press replaces whatever entry is there.
			if (fingerInputs.ContainsKey(0)) {
				fingerInputs.Remove(0);
			}
		    var fingerInput = new FingerInput();
		    fingerInputs.Add(0, fingerInput);
            fingerInput.fingerId = 0;
			// Phase is set to Began before SetCurrentPoint so that call resets the began and delta
			// values.
			fingerInput.touchPhase = TouchPhase.Began;
			fingerInput.SetCurrentPoint(Input.mousePosition);
			fingerInput.beganPoint = fingerInput.currentPoint;
			fingerInput.beganMatrixPoint = fingerInput.currentMatrixPoint;
			fingerInput.beganRayhitPosition = fingerInput.currentRayhitPosition;
			fingerInput.isHoveringUI = hoveringUI;
		} else if (Input.GetMouseButtonUp(0)) {
			if (!_isGameInputAllowed) return;
			if (fingerInputs.ContainsKey(0)) {
				var fingerInput = fingerInputs.ElementAt(0).Value;
				// Marked Ended rather than removed; the next Update drops it.
				fingerInput.touchPhase = TouchPhase.Ended;
				fingerInput.SetCurrentPoint(Input.mousePosition);
				var distance = Vector2.Distance(fingerInput.beganMatrixPoint, fingerInput.currentMatrixPoint);
				fingerInput.isDragging = distance > DRAG_THRESHOLD ? true : false;
			}
		} else if (Input.GetMouseButton(0)) {
			// While the button is held the entry is refreshed every frame as Moved, even if the
			// mouse has not moved.
			if (fingerInputs.ContainsKey(0)) {
				var fingerInput = fingerInputs.ElementAt(0).Value;
				fingerInput.touchPhase = TouchPhase.Moved;
				fingerInput.SetCurrentPoint(Input.mousePosition);
				var distance = Vector2.Distance(fingerInput.beganMatrixPoint, fingerInput.currentMatrixPoint);
				fingerInput.isDragging = distance > DRAG_THRESHOLD ? true : false;
			}
        } else { // iOS에서 실제 UIView가 건드려서 입력이 막히고, 알림 배너를 상단으로 내렸을 때 ended 메시지를 받았으나, Input.touchCount는 0이고, getmousebuttondown 메소드는 호출되지 않는다.
            fingerInputs.Clear(); // 1을 입력가능한 상태로 만들기 위함.
        }
	}
}
