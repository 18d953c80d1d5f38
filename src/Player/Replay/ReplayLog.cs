namespace Player.Replay
{
    using System.Diagnostics;

    /// <summary>
    /// 리플레이 로그 클래스
    /// </summary>
    public class ReplayLog
    {
        /// <summary>
        /// Calls are removed from builds where UNITY_EDITOR is not defined, so argument expressions
        /// are not evaluated there either.
        /// </summary>
        [Conditional("UNITY_EDITOR")]
        public static void Log(string message)
        {
        }
    }
}
