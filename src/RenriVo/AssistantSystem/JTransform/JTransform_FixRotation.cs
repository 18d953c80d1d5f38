/*
 * Forces the object's world rotation to a fixed Euler value every frame.
 */
namespace RenriVo.AssistantSystem.JTransform
{
    using UnityEngine;

    public class JTransform_FixRotation : MonoBehaviour
    {
        public Vector3 rotation;

        private Transform _transform;

        private void Awake()
        {
            _transform = transform;
        }

        private void LateUpdate()
        {
            // LateUpdate runs after every Update, so this overrides rotation changes made during
            // Update that frame.
            _transform.eulerAngles = rotation;
        }
    }
}
