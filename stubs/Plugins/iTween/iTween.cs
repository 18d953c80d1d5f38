// Stand-in for iTween (outside plug-in): tweens a GameObject's position, scale or colour, or a colour value, over time.
// Each call adds an iTween component that the engine stand-in's frame loop updates; on the last frame
// it sends the "oncomplete" message and removes itself. Hash keys are read case-insensitively.
// "looktime" is not smoothed: with "orienttopath" the object faces the next point at once.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class iTween : MonoBehaviour
{
    public enum EaseType
    {
        easeInOutSine,
        easeInOutCubic,
        easeOutBack,
        easeInOutBounce
    }

    enum Kind { Move, Scale, Color, Value }

    public bool isPaused;

    Kind kind;
    Hashtable args;
    bool isLocal;
    bool orientToPath;
    float duration;
    float elapsed;
    bool running = true;
    EaseType? ease;
    Vector3[] points;    // position path (two points for a straight move) or start and end scale
    float[] lengths;     // path length up to each point
    Renderer colorRenderer;
    Color fromColor, toColor;
    Color currentValue;

    public static Hashtable Hash(params object[] args)
    {
        Hashtable table = new Hashtable(StringComparer.OrdinalIgnoreCase);
        for (int i = 0; i + 1 < args.Length; i += 2)
            table[args[i]] = args[i + 1];
        return table;
    }

    public static void MoveTo(GameObject target, Hashtable args)
    {
        iTween t = Launch(target, Kind.Move, args);
        Vector3 from = t.Position();
        List<Vector3> path = new List<Vector3>();
        path.Add(from);
        if (args.Contains("path"))
        {
            foreach (Transform node in (Transform[])args["path"])
                path.Add(t.isLocal && target.transform.parent != null ? target.transform.parent.InverseTransformPoint(node.position) : node.position);
        }
        else
        {
            path.Add(Target(args, from, "position"));
        }
        t.SetPoints(path.ToArray());
    }

    // Puts the object at the given point at once and moves it back to where it was.
    public static void MoveFrom(GameObject target, Hashtable args)
    {
        iTween t = Launch(target, Kind.Move, args);
        Vector3 back = t.Position();
        Vector3 from = Target(args, back, "position");
        t.SetPosition(from);
        t.SetPoints(new Vector3[] { from, back });
    }

    public static void ScaleTo(GameObject target, Hashtable args)
    {
        iTween t = Launch(target, Kind.Scale, args);
        Vector3 from = target.transform.localScale;
        t.SetPoints(new Vector3[] { from, Target(args, from, "scale") });
    }

    // Fades the colour of the object's own material copy.
    public static void ColorTo(GameObject target, Color color, float time)
    {
        iTween t = Launch(target, Kind.Color, Hash("time", time));
        t.colorRenderer = target.GetComponent<Renderer>();
        if (t.colorRenderer != null && t.colorRenderer.material != null)
            t.fromColor = t.colorRenderer.material.GetColor("_Color");
        t.toColor = color;
    }

    // Tweens a colour from "from" to "to" and hands each frame's value to the "onupdate" method.
    public static void ValueTo(GameObject target, Hashtable args)
    {
        iTween t = Launch(target, Kind.Value, args);
        t.fromColor = (Color)args["from"];
        t.toColor = (Color)args["to"];
    }

    public static void Stop(GameObject target)
    {
        foreach (iTween t in target.GetComponentsInChildren<iTween>(true))
        {
            if (t.gameObject != target)
                continue;
            t.running = false;
            Destroy(t);
        }
    }

    // Path gizmos are drawn only in the editor; nothing is drawn here.
    public static void DrawPath(Transform[] path) { }

    static iTween Launch(GameObject target, Kind kind, Hashtable args)
    {
        iTween t = target.AddComponent<iTween>();
        t.kind = kind;
        t.args = args;
        t.isLocal = args.Contains("islocal") && Convert.ToBoolean(args["islocal"]);
        t.orientToPath = args.Contains("orienttopath") && Convert.ToBoolean(args["orienttopath"]);
        t.duration = args.Contains("time") ? Convert.ToSingle(args["time"]) : 1f;
        if (args.Contains("easetype"))
            t.ease = (EaseType)args["easetype"];
        return t;
    }

    // The whole vector from vectorKey, else the current one with any of "x", "y", "z" replaced.
    static Vector3 Target(Hashtable args, Vector3 current, string vectorKey)
    {
        if (args.Contains(vectorKey))
            return (Vector3)args[vectorKey];
        if (args.Contains("x")) current.x = Convert.ToSingle(args["x"]);
        if (args.Contains("y")) current.y = Convert.ToSingle(args["y"]);
        if (args.Contains("z")) current.z = Convert.ToSingle(args["z"]);
        return current;
    }

    Vector3 Position() { return isLocal ? transform.localPosition : transform.position; }

    void SetPosition(Vector3 p)
    {
        if (isLocal)
            transform.localPosition = p;
        else
            transform.position = p;
    }

    void SetPoints(Vector3[] p)
    {
        if (p.Length == 1)
            p = new Vector3[] { p[0], p[0] };
        points = p;
        lengths = new float[p.Length];
        for (int i = 1; i < p.Length; i++)
            lengths[i] = lengths[i - 1] + Vector3.Distance(p[i - 1], p[i]);
    }

    void Update()
    {
        if (!running || isPaused)
            return;
        elapsed += Time.deltaTime;
        float progress = duration <= 0f ? 1f : Mathf.Clamp01(elapsed / duration);
        Apply(Ease(progress));
        Message("onupdate", "onupdatetarget", kind == Kind.Value ? (object)currentValue : null);
        if (progress < 1f)
            return;
        running = false;
        Message("oncomplete", "oncompletetarget", null);
        Destroy(this);
    }

    void Apply(float v)
    {
        if (kind == Kind.Value)
        {
            currentValue = Color.LerpUnclamped(fromColor, toColor, v);
            return;
        }
        if (kind == Kind.Color)
        {
            if (colorRenderer != null && colorRenderer.material != null)
                colorRenderer.material.SetColor("_Color", Color.LerpUnclamped(fromColor, toColor, v));
            return;
        }
        if (kind == Kind.Scale)
        {
            transform.localScale = Vector3.LerpUnclamped(points[0], points[1], v);
            return;
        }
        // Along the path by distance; beyond the ends (easeOutBack) the first or last leg goes on.
        float total = lengths[lengths.Length - 1];
        float at = v * total;
        int leg = 1;
        while (leg < points.Length - 1 && at > lengths[leg])
            leg++;
        float legLength = lengths[leg] - lengths[leg - 1];
        float f = legLength <= 0f ? 1f : (at - lengths[leg - 1]) / legLength;
        Vector3 p = Vector3.LerpUnclamped(points[leg - 1], points[leg], f);
        SetPosition(p);
        if (orientToPath && points[leg] != p)
            transform.LookAt(isLocal && transform.parent != null ? transform.parent.TransformPoint(points[leg]) : points[leg]);
    }

    void Message(string methodKey, string targetKey, object value)
    {
        if (!args.Contains(methodKey))
            return;
        GameObject target = args.Contains(targetKey) ? (GameObject)args[targetKey] : gameObject;
        if (target != null)
            target.SendMessage((string)args[methodKey], value, SendMessageOptions.DontRequireReceiver);
    }

    float Ease(float t)
    {
        if (ease == null)
            return t;
        switch (ease.Value)
        {
            case EaseType.easeInOutSine:
                return -(Mathf.Cos(Mathf.PI * t) - 1f) / 2f;
            case EaseType.easeInOutCubic:
                return t < 0.5f ? 4f * t * t * t : 1f - Mathf.Pow(-2f * t + 2f, 3f) / 2f;
            case EaseType.easeOutBack:
                const float c1 = 1.70158f;
                return 1f + (c1 + 1f) * Mathf.Pow(t - 1f, 3f) + c1 * Mathf.Pow(t - 1f, 2f);
            default:
                return t < 0.5f ? (1f - BounceOut(1f - 2f * t)) / 2f : (1f + BounceOut(2f * t - 1f)) / 2f;
        }
    }

    static float BounceOut(float t)
    {
        const float n = 7.5625f, d = 2.75f;
        if (t < 1f / d) return n * t * t;
        if (t < 2f / d) { t -= 1.5f / d; return n * t * t + 0.75f; }
        if (t < 2.5f / d) { t -= 2.25f / d; return n * t * t + 0.9375f; }
        t -= 2.625f / d;
        return n * t * t + 0.984375f;
    }
}
