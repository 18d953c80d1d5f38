// Stand-in for NGUI (outside UI plug-in, 2.x API), written from the calls of the game's scripts: panels, root, camera and
// the draggable panel. Panels hold their alpha and clip area; nothing is drawn and no pointer input is read
// (the engine stand-in has none), so a click reaches a control only by its OnClick message.
using System.Collections.Generic;
using UnityEngine;

public class UIDrawCall
{
    public enum Clipping { None, SoftClip }
}

public class UIPanel : MonoBehaviour
{
    float mAlpha = 1f;

    public UIDrawCall.Clipping clipping = UIDrawCall.Clipping.None;
    // Centre (x, y) and size (z, w) of the clip area in the panel's space; a size of 0 leaves that axis unclipped.
    public Vector4 clipRange;
    public Vector2 clipSoftness;

    public float alpha { get { return mAlpha; } set { mAlpha = Mathf.Clamp01(value); } }

    public bool IsVisible(Vector3 worldPos)
    {
        if (clipping == UIDrawCall.Clipping.None) return true;
        Vector3 p = transform.InverseTransformPoint(worldPos);
        if (clipRange.z > 0f && Mathf.Abs(p.x - clipRange.x) > clipRange.z * 0.5f) return false;
        if (clipRange.w > 0f && Mathf.Abs(p.y - clipRange.y) > clipRange.w * 0.5f) return false;
        return true;
    }

    // Rebuilds the panel's draw calls in NGUI; the stand-in draws nothing, so there is nothing to rebuild.
    public void Refresh() { }
}

public class UIRoot : MonoBehaviour
{
    readonly List<MonoBehaviour> adjustors = new List<MonoBehaviour>();

    // Virtual screen height: the root is scaled by 2 / manualHeight so the UI spans that many units.
    public int manualHeight = 720;
    public int minimumHeight;
    public int maximumHeight;

    // Objects told the new root scale (by their CheckScaleFactor method) whenever it changes.
    public void AddScaleFactorAdjustorToList(MonoBehaviour adjustor) { if (!adjustors.Contains(adjustor)) adjustors.Add(adjustor); }

    public void RemoveScaleFactorAdjustorFromList(MonoBehaviour adjustor) { adjustors.Remove(adjustor); }

    void Awake() { UpdateScale(); }

    void Update() { UpdateScale(); }

    void UpdateScale()
    {
        if (manualHeight <= 0) return;
        float s = 2f / manualHeight;
        if (transform.localScale.x == s && transform.localScale.y == s) return;
        transform.localScale = new Vector3(s, s, s);
        foreach (MonoBehaviour a in adjustors.ToArray()) if (a != null) a.gameObject.SendMessage("CheckScaleFactor", s, SendMessageOptions.DontRequireReceiver);
    }
}

public class UICamera : MonoBehaviour
{
    public class MouseOrTouch
    {
        public GameObject current;
    }

    static readonly List<UICamera> list = new List<UICamera>();
    static readonly Dictionary<int, MouseOrTouch> touches = new Dictionary<int, MouseOrTouch>();

    // The camera of the UICamera handling events this frame, and the object under the pointer (none without input).
    public static Camera currentCamera;
    public static GameObject hoveredObject;

    public LayerMask eventReceiverMask = -1;
    public bool useMouse = true;
    public bool useTouch = true;
    public bool allowMultiTouch = true;

    Camera mCam;

    public Camera cachedCamera { get { if (mCam == null) mCam = GetComponent<Camera>(); return mCam; } }

    public static Camera mainCamera { get { return list.Count > 0 ? list[0].cachedCamera : null; } }

    public static MouseOrTouch GetTouch(int id)
    {
        MouseOrTouch t;
        if (!touches.TryGetValue(id, out t)) touches[id] = t = new MouseOrTouch();
        return t;
    }

    public static bool IsHighlighted(GameObject go) { return hoveredObject != null && hoveredObject == go; }

    void OnEnable() { list.Add(this); }

    void OnDisable() { list.Remove(this); }

    void Update() { currentCamera = cachedCamera; }
}

public class UIAnchor : MonoBehaviour
{
    public Camera uiCamera;
}

public class UIDragPanelContents : MonoBehaviour
{
    public UIDraggablePanel draggablePanel;
}

public class UIDraggablePanel : MonoBehaviour
{
    // Axes along which the contents may be dragged.
    public Vector3 scale;

    // Scrolls the contents so the clip area shows the given part of them: 0 the left/top end, 1 the right/bottom end.
    public void SetDragAmount(float x, float y, bool updateScrollbars) { Scroll(x, y, false); }

    // Scrolls the contents x units right and y units down from their left/top end, as far as they reach.
    public void SetDragAmount(float x, float y) { Scroll(x, y, true); }

    void Scroll(float x, float y, bool inUnits)
    {
        UIPanel panel = GetComponent<UIPanel>();
        Vector3 min, max;
        if (panel == null || !NGUITools.WidgetBounds(transform, transform, out min, out max)) return;
        Vector4 clip = panel.clipRange;
        float cx = clip.x, cy = clip.y;
        float hiddenX = (max.x - min.x) - clip.z, hiddenY = (max.y - min.y) - clip.w;
        if (hiddenX > 0f) cx = min.x + clip.z * 0.5f + (inUnits ? Mathf.Clamp(x, 0f, hiddenX) : hiddenX * x);
        if (hiddenY > 0f) cy = max.y - clip.w * 0.5f - (inUnits ? Mathf.Clamp(y, 0f, hiddenY) : hiddenY * y);
        float dx = cx - clip.x, dy = cy - clip.y;
        Vector3 p = transform.localPosition;
        transform.localPosition = new Vector3(p.x - dx, p.y - dy, p.z);
        panel.clipRange = new Vector4(cx, cy, clip.z, clip.w);
    }

    public void ResetPosition() { SetDragAmount(0f, 0f, false); }

    // Stops the spring that eases the contents back after a drag; the stand-in has no dragging, so none runs.
    public void DisableSpring() { }
}
