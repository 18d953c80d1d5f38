/*
 * Guide step that is satisfied once a UI object, found by path under the NGUI controller, is
 * itself inactive; it also reports IsUseNextGuideForConditionCheck as true for GuideBase callers.
 */
using UnityEngine;

public class GuideOnTargetGameObjectDeactivated : GuideBase
{
    [HierarchyWeakRef]
    public string staticGameObjectPath;

    private GameObject _staticGameObject;

    public override void GuideStart()
    {
        base.GuideStart();
    }

    public override void GuideEnd()
    {
        base.GuideEnd();
    }

    public override bool IsUseNextGuideForConditionCheck()
    {
        return true;
    }

    public override bool IsGuideConditionSatisfied()
    {
        // The object is cached after the first successful lookup; while the path finds nothing,
        // the condition stays false.
        if (_staticGameObject == null)
        {
            GameObject nguiController = NguiController.instance.gameObject;
            if (nguiController == null) return false;

            if (!string.IsNullOrEmpty(staticGameObjectPath))
            {
                Transform findTransform = nguiController.transform.FindChild(staticGameObjectPath);
                if (findTransform != null)
                {
                    _staticGameObject = findTransform.gameObject;
                }
                else
                {
                    return false;
                }
            }
        }

        // Uses activeSelf rather than activeInHierarchy, so hiding only a parent does not count.
        if (!_staticGameObject.activeSelf)
            return true;

        return false;
    }
}
