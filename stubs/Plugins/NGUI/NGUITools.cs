// Stand-in for NGUI (outside UI plug-in, 2.x API), written from the calls of the game's scripts: helper functions.
using System.Collections.Generic;
using UnityEngine;

public static class NGUITools
{
    public static T FindInParents<T>(GameObject go) where T : Component
    {
        if (go == null) return null;
        for (Transform t = go.transform; t != null; t = t.parent)
        {
            T found = t.GetComponent<T>();
            if (found != null) return found;
        }
        return null;
    }

    // The active children of parent, in name order when sorted.
    internal static List<Transform> ActiveChildren(Transform parent, bool sorted)
    {
        List<Transform> list = new List<Transform>();
        foreach (Transform child in parent) if (child.gameObject.activeSelf) list.Add(child);
        if (sorted) list.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
        return list;
    }

    // Box around the active widgets under content, in relativeTo's space (each widget centred on its transform).
    internal static bool WidgetBounds(Transform relativeTo, Transform content, out Vector3 min, out Vector3 max)
    {
        min = new Vector3(float.MaxValue, float.MaxValue, 0f);
        max = new Vector3(float.MinValue, float.MinValue, 0f);
        UIWidget[] widgets = content.GetComponentsInChildren<UIWidget>(false);
        foreach (UIWidget w in widgets)
        {
            Vector2 size = w.relativeSize;
            for (int corner = 0; corner < 4; corner++)
            {
                Vector3 local = new Vector3((corner & 1) == 0 ? -size.x * 0.5f : size.x * 0.5f, (corner & 2) == 0 ? -size.y * 0.5f : size.y * 0.5f, 0f);
                Vector3 p = relativeTo.InverseTransformPoint(w.transform.TransformPoint(local));
                min = new Vector3(Mathf.Min(min.x, p.x), Mathf.Min(min.y, p.y), 0f);
                max = new Vector3(Mathf.Max(max.x, p.x), Mathf.Max(max.y, p.y), 0f);
            }
        }
        return widgets.Length > 0;
    }
}
