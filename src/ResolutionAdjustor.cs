/*
 * Fixes the UIRoot's height once at startup so that a 1080 by 720 layout keeps its full width on
 * screens narrower than 3:2, then removes itself.
 */
using UnityEngine;

public class ResolutionAdjustor : MonoBehaviour
{
    ///////////////////////////////////////////////////////////////////////
    //// Constants                                                       //
    ///////////////////////////////////////////////////////////////////////
    private const float BASE_WIDTH = 1080f;
    private const float BASE_HEIGHT = 720f;

    ///////////////////////////////////////////////////////////////////////
    //// Unity Methods                                                   //
    ///////////////////////////////////////////////////////////////////////
    private void Awake()
    {
        const float targetAspectRatio = ResolutionAdjustor.BASE_WIDTH / ResolutionAdjustor.BASE_HEIGHT;
        int baseHeight = (int)ResolutionAdjustor.BASE_HEIGHT;
        float currentAspectRatio = (((float)Screen.width) * baseHeight) / (((float)Screen.height) * baseHeight);

        // The aspect is width/height, since the baseHeight factors cancel. E.g. 1024x768 gives
        // 1.333 < 1.5, so the height is (1.5/1.333)x720 = 810, while wider screens keep 720.
        // Manual, minimum and maximum are then set alike to pin it.
        if (currentAspectRatio < targetAspectRatio)
            baseHeight = (int)((targetAspectRatio / currentAspectRatio) * ResolutionAdjustor.BASE_HEIGHT);

        UIRoot root = GetComponent<UIRoot>();
        root.manualHeight = baseHeight;
        root.minimumHeight = baseHeight;
        root.maximumHeight = baseHeight;
    }

    private void Start()
    {
        // Only this component is destroyed, after Awake has done its work.
        Destroy(this);
    }
}
