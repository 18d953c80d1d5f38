// Stand-in for NGUI (outside UI plug-in, 2.x API), written from the calls of the game's scripts: grid and table layout.
// Reposition places the active children in one row (the default arrangement), in name order when sorted is set;
// repositionNow asks for that on the next frame.
using System.Collections.Generic;
using UnityEngine;

public class UIGrid : MonoBehaviour
{
    public float cellWidth = 200f;
    public float cellHeight = 200f;
    public bool sorted;
    public bool repositionNow;

    void Start() { Reposition(); }

    void Update()
    {
        if (!repositionNow) return;
        repositionNow = false;
        Reposition();
    }

    public void Reposition()
    {
        List<Transform> children = NGUITools.ActiveChildren(transform, sorted);
        for (int i = 0; i < children.Count; i++)
        {
            Transform t = children[i];
            t.localPosition = new Vector3(cellWidth * i, 0f, t.localPosition.z);
        }
    }
}

public class UITable : MonoBehaviour
{
    public bool sorted;
    public bool repositionNow;

    void Start() { Reposition(); }

    void Update()
    {
        if (!repositionNow) return;
        repositionNow = false;
        Reposition();
    }

    // Puts each child right after the previous one by the width of its widgets, tops aligned.
    public void Reposition()
    {
        float x = 0f;
        foreach (Transform t in NGUITools.ActiveChildren(transform, sorted))
        {
            Vector3 min, max;
            if (!NGUITools.WidgetBounds(t, t, out min, out max)) min = max = Vector3.zero;
            Vector3 s = t.localScale;
            t.localPosition = new Vector3(x - min.x * s.x, -max.y * s.y, t.localPosition.z);
            x += (max.x - min.x) * s.x;
        }
    }
}
