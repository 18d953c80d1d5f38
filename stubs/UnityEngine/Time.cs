// Stand-in for the Unity engine (a host program, not rebuilt): the frame clock.
// Plain but real behaviour so the game's code can run: EngineLoop advances it by a fixed step each frame, scaled by timeScale.
namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; private set; }

        public static float deltaTime { get; private set; }

        public static float realtimeSinceStartup { get; private set; }

        internal static int frameCount;

        public static float timeScale = 1f;

        internal static void Advance(float step)
        {
            frameCount++;
            deltaTime = step * timeScale;
            time += deltaTime;
            realtimeSinceStartup += step;
        }
    }
}
