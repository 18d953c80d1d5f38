// Stand-in for the Unity engine (a host program, not rebuilt): the screen, input, device information and the
// immediate-mode GUI. This host has no window and no touch screen: there is no input, and nothing is drawn.
using System;
using System.Diagnostics;

namespace UnityEngine
{
    // A fixed landscape phone-sized screen.
    public static class Screen
    {
        public static int width { get { return 1280; } }

        public static int height { get { return 720; } }

        public static bool fullScreen = true;

        public static int sleepTimeout = SleepTimeout.SystemSetting;
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public enum TouchPhase
    {
        Began,
        Moved,
        Stationary,
        Ended,
        Canceled,
    }

    public struct Touch
    {
        public int fingerId;
        public Vector2 position;
        public TouchPhase phase;
        public float pressure;
        public float maximumPossiblePressure;
    }

    public enum KeyCode
    {
        Escape = 27,
    }

    public static class Input
    {
        public static int touchCount { get { return 0; } }

        public static Touch[] touches { get { return new Touch[0]; } }

        public static Vector3 mousePosition { get { return Vector3.zero; } }

        public static bool GetMouseButton(int button) { return false; }

        public static bool GetMouseButtonDown(int button) { return false; }

        public static bool GetMouseButtonUp(int button) { return false; }

        public static bool GetKeyUp(KeyCode key) { return false; }
    }

    public static class SystemInfo
    {
        /// <summary>
        /// Gives the memory the .NET garbage collector had available at its last collection, in
        /// megabytes, not the device's installed RAM that Unity reports.
        /// </summary>
        public static int systemMemorySize { get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); } }

        public static string deviceModel { get { return Environment.MachineName; } }

        public static string operatingSystem { get { return Environment.OSVersion.VersionString; } }

        /// <summary>
        /// Built from the machine name and the user name. Unity's value comes from the device
        /// itself, not from who is logged in.
        /// </summary>
        public static string deviceUniqueIdentifier { get { return Environment.MachineName + "-" + Environment.UserName; } }
    }

    public static class Profiler
    {
        public static uint usedHeapSize { get { return (uint)Math.Min(GC.GetTotalMemory(false), uint.MaxValue); } }

        public static long GetMonoHeapSize() { return GC.GetGCMemoryInfo().HeapSizeBytes; }

        public static long GetMonoUsedSize() { return GC.GetTotalMemory(false); }

        public static long GetTotalAllocatedMemory() { return GC.GetTotalMemory(false); }

        public static long GetTotalReservedMemory() { return Process.GetCurrentProcess().WorkingSet64; }

        public static long GetTotalUnusedReservedMemory() { return Math.Max(0, GetTotalReservedMemory() - GetTotalAllocatedMemory()); }
    }

    public static class GUI
    {
        public static int depth;

        public static bool Button(Rect position, string text) { return false; }

        public static void Label(Rect position, string text) { }

        public static void Box(Rect position, string text) { }
    }
}
