// Stand-in for the Unity engine (a host program, not rebuilt): animators, legacy animations, clips and curves.
// Plain holders: no pose is computed. Curves evaluate for real; a clip has no content, so its length is 0
// and a played clip is over at once unless it loops.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum WrapMode
    {
        Once = 1,
        Loop = 2,
        Clamp = 1,
    }

    public sealed class AnimationClip : Object { }

    public sealed class RuntimeAnimatorController : Object { }

    public struct Keyframe
    {
        public float time;
        public float value;
        public float inTangent;
        public float outTangent;

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time;
            this.value = value;
            this.inTangent = inTangent;
            this.outTangent = outTangent;
        }
    }

    public class AnimationCurve
    {
        public Keyframe[] keys;

        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

        public int length { get { return keys.Length; } }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            float slope = timeEnd == timeStart ? 0f : (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, slope), new Keyframe(timeEnd, valueEnd, slope, 0f));
        }

        // Cubic Hermite between the keys around time; held at the end values outside them.
        public float Evaluate(float time)
        {
            if (keys == null || keys.Length == 0) return 0f;
            if (time <= keys[0].time) return keys[0].value;
            Keyframe last = keys[keys.Length - 1];
            if (time >= last.time) return last.value;
            int i = 1;
            while (keys[i].time < time) i++;
            Keyframe a = keys[i - 1], b = keys[i];
            float dt = b.time - a.time;
            float t = (time - a.time) / dt;
            float t2 = t * t, t3 = t2 * t;
            return (2f * t3 - 3f * t2 + 1f) * a.value + (t3 - 2f * t2 + t) * dt * a.outTangent
                + (-2f * t3 + 3f * t2) * b.value + (t3 - t2) * dt * b.inTangent;
        }
    }

    public struct AnimatorStateInfo
    {
        internal string state;

        // A state matches by its full path ("Base Layer.Idle") or its own name.
        public bool IsName(string name) { return state == name || state.EndsWith("." + name) || name.EndsWith("." + state); }

        // Clips have no content here, so a state lasts no time.
        public float length { get { return 0f; } }
    }

    // Holds the parameters set on it and the state last asked for; with no controller graph, nothing moves on its own.
    public class Animator : Behaviour
    {
        readonly Dictionary<string, float> parameters = new Dictionary<string, float>();
        string state = "";

        public RuntimeAnimatorController runtimeAnimatorController;
        public bool applyRootMotion;
        public float speed = 1f;

        public void Play(string stateName) { state = stateName; }

        public void Play(string stateName, int layer, float normalizedTime) { state = stateName; }

        public void CrossFade(string stateName, float transitionDuration) { state = stateName; }

        public void Update(float deltaTime) { }

        public void SetTrigger(string name) { parameters[name] = 1f; }

        public void SetBool(string name, bool value) { parameters[name] = value ? 1f : 0f; }

        public float GetFloat(string name)
        {
            float v;
            return parameters.TryGetValue(name, out v) ? v : 0f;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo { state = state }; }
    }

    public sealed class AnimationState
    {
        public string name;
        public AnimationClip clip;
        public WrapMode wrapMode = WrapMode.Once;
        public float speed = 1f;
    }

    public sealed class Animation : Behaviour, IEnumerable
    {
        [SerializeField] List<AnimationState> states = new List<AnimationState>();
        [SerializeField] AnimationClip defaultClip;
        AnimationState playing;

        public bool playAutomatically = true;
        public WrapMode wrapMode = WrapMode.Once;

        public AnimationState this[string name] { get { return states.Find(s => s.name == name); } }

        public void AddClip(AnimationClip clip, string newName)
        {
            states.RemoveAll(s => s.name == newName);
            states.Add(new AnimationState { name = newName, clip = clip, wrapMode = wrapMode });
        }

        // Plays the default clip (none unless one was serialized with the object).
        public bool Play()
        {
            if (defaultClip == null) return false;
            return Begin(new AnimationState { name = defaultClip.name, clip = defaultClip, wrapMode = wrapMode });
        }

        public bool Play(string animation) { return Begin(this[animation]); }

        bool Begin(AnimationState state)
        {
            if (state == null) return false;
            playing = state;
            return true;
        }

        public void Stop() { playing = null; }

        // Clips have no content, so a played clip is over at once unless it loops.
        public bool isPlaying { get { return playing != null && playing.wrapMode == WrapMode.Loop; } }

        public IEnumerator GetEnumerator() { return new List<AnimationState>(states).GetEnumerator(); }
    }
}
