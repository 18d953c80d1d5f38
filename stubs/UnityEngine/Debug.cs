// Stand-in for the Unity engine (a host program, not rebuilt): the log console.
// Plain but real behaviour so the game's code can run: log lines go to stdout (errors to stderr); drawing does nothing.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) { Console.Out.WriteLine(message); }

        public static void LogError(object message) { Console.Error.WriteLine("Error: " + message); }

        public static void Assert(bool condition, object message)
        {
            if (!condition) Console.Error.WriteLine("Assertion failed: " + message);
        }

        public static void LogException(Exception exception) { Console.Error.WriteLine("Exception: " + exception); }
    }
}
