/*
 * Spins a model around its vertical axis while the user drags sideways after pressing on a box
 * collider, then lets it coast to a stop. Each frame, Update scales the mouse position by the GUI
 * scale and, while pressed, rotates the model by that frame's horizontal movement. On release, the
 * last frame's movement becomes a speed that decays each frame. Reset runs on enable and disable,
 * clearing the drag state and returning the model to its rest rotation.
 */
using UnityEngine;

namespace RenriVo.GUI.BaseSystem
{
    public class ControlModel : MonoBehaviour
    {
        public BoxCollider boxCollider;

        private Camera _uiCamera;

        public Transform modelTransform;

        const float ROTATION_SPEED = 20.0f;
        const float MAXIMUM_SPEED = 500.0f;
        const float MINIMUM_ROTATION = 5.0f;
        const float MAXIMUM_ROTATION = 50.0f;

        private bool _isMousePressed = false;
        private bool _isMouseSwiped = false;
        /// <summary>
        /// -1 when the pointer moves right and 1 when it moves left; the value from the last
        /// nonzero movement is kept.
        /// </summary>
        private int _rotationDirection = -1;
        /// <summary>
        /// Coasting speed in degrees per second, set on release and capped at MAXIMUM_SPEED.
        /// </summary>
        private float _swipeVelocity = 0f;

        private Vector3 _logicalCurrPosition = Vector3.zero;
        private Vector3 _logicalLastPosition = Vector3.zero;

        public void OnEnable()
        {
            Reset();
        }

        public void OnDisable()
        {
            Reset();
        }

        // Use this for initialization
        void Start()
        {
            // Cached once for the raycasts in Update; Start runs before the first Update.
            _uiCamera = NguiController.instance.uiCamera.GetComponent<Camera>();
        }

        // Update is called once per frame
        void Update()
        {
            Vector3 touchPosition = Input.mousePosition;
            _logicalCurrPosition = new Vector3(touchPosition.x / RenriVo.AssistantSystem.J.JGUI.instance.guiScale, touchPosition.y / RenriVo.AssistantSystem.J.JGUI.instance.guiScale, 0f);

            if (Input.GetMouseButtonDown(0))
            {
                RaycastHit pressedHit;
                Ray ray = _uiCamera.ScreenPointToRay(touchPosition);

                // A press starts a drag only if it hits the collider.
                if (boxCollider.Raycast(ray, out pressedHit, Mathf.Infinity) == true)
                {
                    _isMousePressed = true;
                }
            }

            if (_isMouseSwiped == true && _isMousePressed == false)
            {
                // Each frame removes 1/20 of the speed. From 500, it takes 90 frames to reach 5 or
                // below, where coasting stops.
                _swipeVelocity -= (_swipeVelocity / ROTATION_SPEED);

                if (_swipeVelocity <= MINIMUM_ROTATION)
                {
                    _swipeVelocity = 0f;
                    _isMouseSwiped = false;
                }
    
                modelTransform.Rotate(0f, _rotationDirection * _swipeVelocity * Time.deltaTime, 0f);
            }

            if (_isMousePressed == true)
            {
                float delta = _logicalCurrPosition.x - _logicalLastPosition.x;

                if (delta > 0f)
                {
                    _rotationDirection = -1;
                }
                else if (delta < 0f)
                {
                    _rotationDirection = 1;
                }

                delta = Mathf.Abs(delta);

                // Per-frame movement is capped at 50 units. With 8 units and a 0.016 s frame, the
                // model turns 8 * 20 * 0.016 = 2.56 degrees.
                if (delta > MAXIMUM_ROTATION)
                {
                    delta = MAXIMUM_ROTATION;
                }
    
                modelTransform.Rotate(0f, _rotationDirection * delta * ROTATION_SPEED * Time.deltaTime, 0f);

                if (Input.GetMouseButtonUp(0) == true)
                {
                    // Only the movement in the release frame counts, not the whole drag. Under 5
                    // units there is no coasting.
                    float totalDelta = Mathf.Abs(_logicalLastPosition.x - _logicalCurrPosition.x);

                    if (totalDelta < MINIMUM_ROTATION)
                    {
                        totalDelta = 0;
                    }

                    // For example, 8 units in a 0.016 s frame gives 500, which is exactly the cap.
                    _swipeVelocity = totalDelta / (Time.deltaTime);

                    _logicalCurrPosition = Vector3.zero;
                    _logicalLastPosition = Vector3.zero;

                    if (_swipeVelocity > MAXIMUM_SPEED)
                    {
                        _swipeVelocity = MAXIMUM_SPEED;
                    }

                    if (totalDelta > 0)
                    {
                        _isMouseSwiped = true;
                    }

                    _isMousePressed = false;
                }
            }

            // Updated every frame, pressed or not, so the first drag frame measures movement from
            // the previous frame's pointer.
            _logicalLastPosition = _logicalCurrPosition;
        }

        public void Reset()
        {
            _logicalCurrPosition = Vector3.zero;
            _logicalLastPosition = Vector3.zero;
            _rotationDirection = -1;
            _swipeVelocity = 0f;
            _isMousePressed = false;
            _isMouseSwiped = false;

            if (modelTransform != null)
            {
                modelTransform.localRotation = Quaternion.identity;
            }
        }
    }
}
