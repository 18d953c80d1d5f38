/*
 * Lets the user spin a model about its vertical axis by dragging horizontally over a box collider,
 * then lets it coast with decaying inertia after release. Each frame, Update reads the pointer in
 * logical units (screen pixels divided by the GUI scale) and compares it with the previous frame's
 * position in _logicalLastPosition. _isMousePressed marks the drag phase and _isMouseSwiped marks
 * the coasting phase. Reset runs on enable and disable; it clears this state and restores the
 * model's rotation.
 */
using UnityEngine;

public class ControlModel : MonoBehaviour
{
    private const float ROTATION_SPEED = 20f;
    private const float MAXIMUM_SPEED = 500f;
    private const float MINIMUM_ROTATION = 5f;
    private const float MAXIMUM_ROTATION = 50f;
    public BoxCollider boxCollider;

    private Camera _uiCamera;
    public Transform modelTransform;

    private bool _isMousePressed = false;
    private bool _isMouseSwiped = false;
    private int _rotationDirection = -1;
    private float _swipeVelocity;
    private Vector3 _logicalCurrPosition;
    private Vector3 _logicalLastPosition;

    public void OnEnable()
    {
        Reset();
    }

    public void OnDisable()
    {
        Reset();
    }

    void Start()
    {
        _uiCamera = NguiController.instance.uiCamera.camera;
    }

    void Update()
    {
        Vector3 mousePosition = Input.mousePosition;
        _logicalCurrPosition = new Vector3(mousePosition.x / JGUI.instance.guiScale, mousePosition.y / JGUI.instance.guiScale, 0f);

        if (Input.GetMouseButtonDown(0))
        {
            RaycastHit hitInfo;
            Ray ray = _uiCamera.ScreenPointToRay(mousePosition);
            // A drag starts only when the press ray from the UI camera hits this collider; presses
            // elsewhere are ignored.
            if (boxCollider.Raycast(ray, out hitInfo, Mathf.Infinity) == true)
            {
                _isMousePressed = true;
            }
        }

        if (_isMouseSwiped == true)
        {
            if (_isMousePressed == false)
            {
                // Each frame the velocity loses a twentieth of itself, i.e. it is scaled by 0.95;
                // from the 500 cap it takes about 90 frames to fall to 5 or below, at which point
                // coasting stops.
                _swipeVelocity = _swipeVelocity - (_swipeVelocity / ROTATION_SPEED);

                if (_swipeVelocity <= MINIMUM_ROTATION)
                {
                    _swipeVelocity = 0f;
                    _isMouseSwiped = false;
                }

                modelTransform.Rotate(0f, _rotationDirection * _swipeVelocity * Time.deltaTime, 0f);
            }
        }

        if (_isMousePressed == true)
        {
            // The frame-to-frame horizontal delta drives rotation: moving right gives direction
            // -1, moving left gives 1, and no movement keeps the previous direction. A delta of 8
            // in a 0.016 s frame turns the model 8 × 20 × 0.016 = 2.56 degrees.
            float rotateValue = _logicalCurrPosition.x - _logicalLastPosition.x;
            if (rotateValue > 0f)
            {
                _rotationDirection = -1;
            }
            else if (rotateValue < 0f)
            {
                _rotationDirection = 1;
            }

            rotateValue = Mathf.Abs(rotateValue);
            if (rotateValue > MAXIMUM_ROTATION)
            {
                rotateValue = MAXIMUM_ROTATION;
            }

            modelTransform.Rotate(0f, _rotationDirection * rotateValue * ROTATION_SPEED * Time.deltaTime, 0f);

            if (Input.GetMouseButtonUp(0))
            {
                float distance = Mathf.Abs(_logicalLastPosition.x - _logicalCurrPosition.x);
                if (distance < MINIMUM_ROTATION)
                {
                    distance = 0f;
                }

                // Release speed is the last frame's distance per second: 8 units in 0.016 s gives
                // 500, the cap. A distance below 5 was zeroed, so no coasting starts.
                _swipeVelocity = distance / Time.deltaTime;

                _logicalCurrPosition = Vector3.zero;
                _logicalLastPosition = Vector3.zero;

                if (_swipeVelocity > MAXIMUM_SPEED)
                {
                    _swipeVelocity = MAXIMUM_SPEED;
                }

                if (distance > 0f)
                {
                    _isMouseSwiped = true;
                }

                _isMousePressed = false;
            }
        }

        // Updated every frame, pressed or not, so the first drag frame measures from the pointer's
        // previous position.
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
