using UnityEngine;

namespace RenriVo.Base
{
    /// <summary>
    /// Writes the program's diagnostics to the engine log.
    /// </summary>
    public static class DebugUtils
    {
        public static void LogError(string message)
        {
            Debug.LogError(message);
        }
    }
}
