// Stand-in for NGUI (outside UI plug-in, 2.x API), written from the calls of the game's scripts: tweens.
// An enabled tween moves its factor from 0 to 1 (or back, played in reverse) over duration seconds on the engine's
// frame loop (Update, Time.deltaTime), applies the value each frame, and turns itself off at the end.
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
    float mFactor;
    float mDirection = 1f;

    public float duration = 1f;

    public void Play(bool forward = true)
    {
        mDirection = forward ? 1f : -1f;
        enabled = true;
    }

    // Puts the tween back at its start for the current direction.
    public void Reset()
    {
        mFactor = mDirection > 0f ? 0f : 1f;
        Sample(mFactor);
    }

    void Update()
    {
        mFactor = duration > 0f ? Mathf.Clamp01(mFactor + mDirection * Time.deltaTime / duration) : (mDirection > 0f ? 1f : 0f);
        Sample(mFactor);
        if (mDirection > 0f ? mFactor >= 1f : mFactor <= 0f) enabled = false;
    }

    protected abstract void Sample(float factor);

    // Gets (or adds) the tween of type T on go and plays it from its start over the given time.
    protected static T Begin<T>(GameObject go, float time) where T : UITweener
    {
        T tween = go.GetComponent<T>();
        if (tween == null) tween = go.AddComponent<T>();
        tween.duration = time;
        tween.mDirection = 1f;
        tween.mFactor = 0f;
        tween.enabled = true;
        return tween;
    }
}

public class TweenPosition : UITweener
{
    public Vector3 from;
    public Vector3 to;

    protected override void Sample(float factor) { transform.localPosition = Vector3.Lerp(from, to, factor); }
}

public class TweenAlpha : UITweener
{
    public float from = 1f;
    public float to = 1f;

    protected override void Sample(float factor)
    {
        UIWidget w = GetComponent<UIWidget>();
        if (w != null) w.alpha = from + (to - from) * factor;
    }

    // Fades the widget on go from its current alpha to alpha.
    public static TweenAlpha Begin(GameObject go, float duration, float alpha)
    {
        TweenAlpha tween = Begin<TweenAlpha>(go, duration);
        UIWidget w = go.GetComponent<UIWidget>();
        tween.from = w != null ? w.alpha : 1f;
        tween.to = alpha;
        if (duration <= 0f)
        {
            tween.Sample(1f);
            tween.enabled = false;
        }
        return tween;
    }
}
