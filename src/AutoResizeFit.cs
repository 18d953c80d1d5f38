/*
 * Stretches the object's local scale once, in Awake, to match the screen aspect against the
 * BaseSizeX by BaseSizeY reference, keeping one axis at its original value.
 */
using UnityEngine;

namespace RenriVo.GUI.BaseSystem;

public class AutoResizeFit : MonoBehaviour
{
    private float fOrginalSizeX;
    private float fOrginalSizeY;
    public float BaseSizeX = 960f;
    public float BaseSizeY = 640f;

    void Awake()
    {
        this.fOrginalSizeX = base.transform.localScale.x;
        this.fOrginalSizeY = base.transform.localScale.y;
        this.ResizeScale();
    }

    private void ResizeScale()
    {
        float screenAspect = 1f * ((float)Screen.width) / (1f * ((float)Screen.height));
        float baseAspect = 1f * this.BaseSizeX / (1f * this.BaseSizeY);
        if (screenAspect < baseAspect)
        {
            // The y scale derives from the original x scale: with x at 1 on a 4:3 screen, y
            // becomes 1 / 1.333 = 0.75.
            base.transform.localScale = new Vector3(this.fOrginalSizeX, this.fOrginalSizeX / screenAspect, base.transform.localScale.z);
        }
        else
        {
            base.transform.localScale = new Vector3(this.fOrginalSizeY * screenAspect, this.fOrginalSizeY, base.transform.localScale.z);
        }
    }
}
