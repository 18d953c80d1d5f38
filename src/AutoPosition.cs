/*
 * Pins a UI element to a chosen corner by offsetting its local position when the screen aspect
 * differs from the BaseSizeX by BaseSizeY reference. Awake stores the start position once, and
 * each adjustment is added to that stored value, so repeated calls from Update while bAlwaysUpdate
 * is set never accumulate.
 */
using UnityEngine;

namespace RenriVo.GUI.BaseSystem;

public class AutoPosition : MonoBehaviour
{
    private Vector2 originalPosition;
    public bool bAlwaysUpdate = false;
    public EAutoResizeFitPosition eType;
    public float BaseSizeX = 960f;
    public float BaseSizeY = 640f;

    private void Awake()
    {
        this.originalPosition = new Vector2(base.transform.localPosition.x, base.transform.localPosition.y);
        this.ResizeScale();
    }

    private void ResizeScale()
    {
        float screenAspect = ((float) Screen.width) / ((float) Screen.height);
        float baseAspect = this.BaseSizeX / this.BaseSizeY;
        // Narrower screens shift only y, and wider or equal ones shift only x; a corner not listed
        // in a branch leaves the position as it is.
        if (screenAspect < baseAspect)
        {
            switch (this.eType)
            {
                case EAutoResizeFitPosition.TOP_LEFT:
                case EAutoResizeFitPosition.TOP_RIGHT:
                    // With 960x640 and a 4:3 screen, 960 / 1.333 = 720, so (720 - 640) / 2 = 40 is
                    // added to y; bottom corners get -40.
                    base.transform.localPosition = new Vector3(this.originalPosition.x, (((this.BaseSizeX / screenAspect) - this.BaseSizeY) / 2f) + this.originalPosition.y, base.transform.localPosition.z);
                    break;

                case EAutoResizeFitPosition.BOTTOM_LEFT:
                case EAutoResizeFitPosition.BOTTOM_RIGHT:
                    base.transform.localPosition = new Vector3(this.originalPosition.x, ((this.BaseSizeY - (this.BaseSizeX / screenAspect)) / 2f) + this.originalPosition.y, base.transform.localPosition.z);
                    break;
            }
        }
        else
        {
            switch (this.eType)
            {
                case EAutoResizeFitPosition.TOP_LEFT:
                case EAutoResizeFitPosition.BOTTOM_LEFT:
                    // With 960x640 and a 16:9 screen, 640 * 1.778 ≈ 1137.8, so left corners move x
                    // by about -88.9 and right corners by +88.9.
                    base.transform.localPosition = new Vector3((((this.BaseSizeX - (this.BaseSizeY * screenAspect)) / 2f) + this.originalPosition.x), this.originalPosition.y, base.transform.localPosition.z);
                    break;

                case EAutoResizeFitPosition.TOP_RIGHT:
                case EAutoResizeFitPosition.BOTTOM_RIGHT:
                    base.transform.localPosition = new Vector3((((this.BaseSizeY * screenAspect) - this.BaseSizeX) / 2f) + this.originalPosition.x, this.originalPosition.y, base.transform.localPosition.z);
                    break;
            }
        }
    }

    private void Update()
    {
        if (this.bAlwaysUpdate)
        {
            this.ResizeScale();
        }
    }
}
