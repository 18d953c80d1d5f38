// Stand-in for the Unity engine (a host program, not rebuilt): coroutine handles and the things a coroutine can yield.
// Plain but real behaviour so the game's code can run: EngineLoop resumes a coroutine when its yield is satisfied.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object wait;
        internal float waitUntil;
        internal int lastFrame;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    // Waits while keepWaiting is true (the frame loop runs it as a nested routine that yields null each frame).
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current { get { return null; } }

        public bool MoveNext() { return keepWaiting; }

        public virtual void Reset() { }
    }

    // An operation that finishes over later frames; a coroutine yielding it resumes once isDone.
    public class AsyncOperation : YieldInstruction
    {
        public virtual bool isDone { get { return true; } }

        public virtual float progress { get { return isDone ? 1f : 0f; } }
    }
}
