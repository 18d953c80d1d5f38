/*
 * Represents one step of a guide: it locates what to point at and keeps an arrow over it while the
 * step's GameObject is active. FindGuideTarget resolves the target from a cached static UI path,
 * from a dynamic UI path looked up on each call, or from the first owned bg object of a named
 * type, and UI targets can also require a matching build selection or open mission. OnEnable finds
 * the target, sets the arrow text and shows the arrow. LateUpdate repositions the arrow every
 * frame and hides it when it leaves a clipped panel's visible area, while Deactivate and OnDisable
 * hide it.
 */
using System;
using Player.Bg;
using System.Collections.Generic;
using UnityEngine;
using RenriVo.Base;

public class GuideConfiguration : MonoBehaviour
{
    /// <summary>
    /// Sort key used by GuideBase; lower values come first.
    /// </summary>
    public int order;
    /// <summary>
    /// Path below the NGUI controller, resolved once and cached in _staticGui.
    /// </summary>
    [HierarchyWeakRef]
    public string staticGuiPath;
    /// <summary>
    /// Looked up again on every FindGuideTarget call; the enclosing UIPanel of the found element is
    /// remembered for clipping checks.
    /// </summary>
    public string dynamicGuiPath;
    /// <summary>
    /// Bg type name, consulted only when dynamicGuiPath is empty and no static object was found.
    /// </summary>
    public string targetBgTypeToSelect;
    /// <summary>
    /// When either of these two fields is set, UI targets are returned only while
    /// IsTargetContextMatch holds; the bg type takes precedence over the mission id.
    /// </summary>
    public string missionIdRelatedToUI;
    public string targetBgTypeRelatedToUI;

    public GameObject arrow;
    public Vector3 guideArrowOffset = new Vector3(0, 0, -1); // 선택된 타켓(GameObject) 아래에 화살표가 표시되기 때문에 depth가 -1이 되도록 한다.
    public string guideArrowTextKey;

    public GameObject guideTarget { get; private set; }
    /// <summary>
    /// Set only for bg-object targets; it switches arrow placement to world-to-NGUI conversion and
    /// lets LateUpdate retry a lost target.
    /// </summary>
    private CompBgObject _targetCompBg;

    private GameObject _staticGui;
    private UIPanel _uiPanel;

    /// <summary>
    /// Priority runs from a cached static object, to the dynamic path, to a bg object; once a
    /// static object exists, the other sources are never consulted, even when its context check
    /// fails.
    /// </summary>
    public GameObject FindGuideTarget()
    {
        GameObject nguiController = NguiController.instance.gameObject;
        if (nguiController == null) return null;

        if (_staticGui == null && !string.IsNullOrEmpty(staticGuiPath))
        {
            Transform findTransform = nguiController.transform.FindChild(staticGuiPath);
            if (findTransform != null)
            {
                _staticGui = findTransform.gameObject;
            }
        }

        if (_staticGui != null)
        {
            if (IsGuideTargetRelationCheckRequired())
            {
                if (IsTargetContextMatch())
                {
                    return _staticGui;
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return _staticGui;
            }
        }

        if (!string.IsNullOrEmpty(dynamicGuiPath))
        {
            if (IsGuideTargetRelationCheckRequired())
            {
                if (IsTargetContextMatch())
                {
                    // A dynamic path with a context filter is looked up only while the context matches.
                    Transform findTransform = nguiController.transform.FindChild(dynamicGuiPath);
                    if (findTransform != null)
                    {
                        _uiPanel = RenriVoUtility.GetComponentInParents<UIPanel>(findTransform);
                        return findTransform.gameObject;
                    }
                }
                else
                {
                    return null;
                }
            }
            else
            {
                Transform findTransform = nguiController.transform.FindChild(dynamicGuiPath);
                if (findTransform != null)
                {
                    _uiPanel = RenriVoUtility.GetComponentInParents<UIPanel>(findTransform);
                    return findTransform.gameObject;
                }
            }
        }
        else if (!string.IsNullOrEmpty(targetBgTypeToSelect))
        {
            // Takes the first object of the type in list order; an object without a spawned
            // component gives no target.
            List<BgObject> truqueBgObjects = Main.instance.myPlayerDataManager.playerData.bgData.GetBgObjectsByBgType((BgType)Enum.Parse(typeof(BgType), targetBgTypeToSelect.ToUpper()));

            if (truqueBgObjects.Count > 0)
            {
                BgObject truqueBgObject = truqueBgObjects[0];
                if (truqueBgObject.compBgObject != null)
                {
                    _targetCompBg = truqueBgObject.compBgObject;
                    return truqueBgObject.compBgObject.gameObject;
                }
            }
        }

        return null;
    }

    private bool IsGuideTargetRelationCheckRequired()
    {
        if (!string.IsNullOrEmpty(targetBgTypeRelatedToUI) || !string.IsNullOrEmpty(missionIdRelatedToUI))
        {
            return true;
        }

        return false;
    }

    private bool IsTargetContextMatch()
    {
        if (!string.IsNullOrEmpty(targetBgTypeRelatedToUI))
        {
            // The bg being moved wins over the product being tried for placement; with neither,
            // the type stays NONE and matches only a field value of "none" in any case.
            BgType bgType = BgType.NONE;
            if (Main.instance.buildController.selectedMoveBgObject != null)
            {
                bgType = Main.instance.buildController.selectedMoveBgObject.bgType;
            }
            else if (Main.instance.buildController.triedBgProductTable != null)
            {
                bgType = Main.instance.buildController.triedBgProductTable.bgType;
            }

            if (bgType.ToString() == targetBgTypeRelatedToUI.ToUpper())
                return true;
            return false;
        }
        else if (!string.IsNullOrEmpty(missionIdRelatedToUI))
        {
            // Matches only while the mission window is open on the mission button with this id.
            MissionWindow missionWindow = WindowManager.instance.GetWindow<MissionWindow>();
            if (missionWindow != null
             && missionWindow.curMissionButton != null
             && missionWindow.curMissionButton.missionId == missionIdRelatedToUI)
            {
                return true;
            }

            return false;
        }

        return false;
    }

    private void UpdateGuideArrowTransform()
    {
        if (_targetCompBg != null)
        {
            // Bg targets place the arrow at the touch-action button position plus the offset,
            // converted into NGUI space, and z is then forced to 1.
            Vector3 pos = _targetCompBg.touchActionButtonPos + guideArrowOffset;
            NguiController.instance.TransformWorldToNGUI(arrow.transform, pos);

            arrow.transform.localPosition = new Vector3(arrow.transform.localPosition.x, arrow.transform.localPosition.y, 1);
        }
        else
        {
            // UI targets give the arrow the target's world position; the offset is then added in
            // local space and the scale is reset to one.
            arrow.transform.position = guideTarget.transform.position;
            arrow.transform.localPosition += guideArrowOffset;
            arrow.transform.localScale = Vector3.one;
        }
    }

    public void Deactivate()
    {
        guideTarget = null;
        if (arrow != null)
            arrow.SetActive(false);

        gameObject.SetActive(false);
    }

    void OnDestroy()
    {
        _uiPanel = null;
    }

    void OnEnable()
    {
        if (arrow == null) return;

        guideTarget = FindGuideTarget();

        if (guideTarget == null) return;

        if (!string.IsNullOrEmpty(guideArrowTextKey))
        {
            UILabel guideText = null;
            // Only the first UILabel under the arrow, inactive ones included, receives the
            // localized text.
            UILabel[] texts = arrow.GetComponentsInChildren<UILabel>(true);
            foreach (UILabel text in texts)
            {
                guideText = text;
                break;
            }

            if (guideText != null)
                guideText.text = LocalizationSystem.LocalizationTable.instance.GetString(guideArrowTextKey);
        }

        UpdateGuideArrowTransform();
        arrow.SetActive(true);
    }

    void LateUpdate()
    {
        // When the target is lost, only bg-object steps try to find it again here; UI steps return
        // and leave the arrow where it is.
        if (arrow == null || guideTarget == null || !gameObject.activeSelf)
        {
            if (guideTarget == null && _targetCompBg != null)
            {
                guideTarget = FindGuideTarget();

                if (guideTarget == null) return;
            }
            else
            {
                return;
            }
        }

        Vector3 worldPos = arrow.transform.position;
        // The arrow's position is tested before it is moved this frame, so the visibility check
        // uses last frame's placement; panels without clipping never hide it.
        if (_uiPanel != null && _uiPanel.clipping != UIDrawCall.Clipping.None && !_uiPanel.IsVisible(worldPos))
        {
            if (arrow.activeSelf)
                arrow.SetActive(false);
        }
        else
        {
            if (!arrow.activeSelf)
                arrow.SetActive(true);
        }

        UpdateGuideArrowTransform();
    }

    void OnDisable()
    {
        if (arrow != null)
            arrow.SetActive(false);
    }
}
