using UnityEngine;

// Fix rotation - always set rotation to default
public class JTransform_FixRotation : MonoBehaviour
{
    public Vector3 rotation;
    Transform _transform;

    void Awake()
    {
        _transform = transform;
    }

    void LateUpdate()
    {
        // Runs in LateUpdate so it overrides rotations set earlier in the frame.
        _transform.eulerAngles = rotation;
    }
}
