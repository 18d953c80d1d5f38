/*
 * Tests whether a finger's screen point hits the first box collider found under this object, which
 * is cached in Start; IsHit returns false until Start has run or when there is no collider.
 */
using UnityEngine;
using Player.Bg;
using Player;

public class CompExternalBgOnClick : MonoBehaviour
{
    private BoxCollider _cacheBoxCollider;
    public BoxCollider cacheBoxCollider { get { return _cacheBoxCollider; } }

    public void Init(BgExternalObject bgExternalObject)
    {

    }

    void Start()
    {
        _cacheBoxCollider = GetComponentInChildren<BoxCollider>();
    }

    public bool IsHit(JGUI.FingerInput fingerInput)
    {
        RaycastHit rayHit;
        // The finger's y is flipped against Screen.height before the ray is built, and the ray is
        // tested against this collider only, at unlimited distance.
        if (_cacheBoxCollider != null &&
            _cacheBoxCollider.Raycast(JGUI.instance.RaycastCamera.ScreenPointToRay(new Vector3(fingerInput.currentPoint.x, Screen.height - fingerInput.currentPoint.y, 0)), out rayHit, float.MaxValue))
        {
            return true;
        }

        return false;
    }
}
