using System;
using System.Text;

using UnityEngine;

using RenriVo.AssistantSystem.J.JInOut;

namespace RenriVo.AssistantSystem.J
{
    public partial class JWWW
    {
        public const long TIME_VALUE_MILLISECOND_HOUR = 60L * 60L * 1000L;
        public const long TIME_VALUE_MILLISECOND_HALF_DAY = 12L * TIME_VALUE_MILLISECOND_HOUR;
        public const long TIME_VALUE_MILLISECOND_DAY = 24L * TIME_VALUE_MILLISECOND_HOUR;

        /// <summary>
        /// The server's clock, in Unix milliseconds. It runs on from the last time the server gave
        /// (SetServerTimestamp) with the engine's real time; until then it is the device's clock.
        /// Durations are in milliseconds too, and are shown with the units d, h, m and s.
        /// </summary>
        public class ServerTimestamp
        {
            private long _serverTimestamp;
            private float _realtimeAtSet;
            private long _deviceTimeAtSet;

            public ServerTimestamp()
            {
                SetServerTimestamp(Converter.GetUnixTimeNow());
            }

            public void SetServerTimestamp(long timestamp)
            {
                _serverTimestamp = timestamp;
                _realtimeAtSet = Time.realtimeSinceStartup;
                _deviceTimeAtSet = Converter.GetUnixTimeNow();
            }

            /// <summary>
            /// Moves the clock on by the time the device's clock has moved since the last set, which
            /// also counts time the program spent paused.
            /// </summary>
            public void UpdateServerTimestamp()
            {
                SetServerTimestamp(_serverTimestamp + (Converter.GetUnixTimeNow() - _deviceTimeAtSet));
            }

            public long GetCurrentServerTimestamp()
            {
                return _serverTimestamp + (long)((Time.realtimeSinceStartup - _realtimeAtSet) * 1000f);
            }

            public long GetCurrerntTimestamp()
            {
                return GetCurrentServerTimestamp();
            }

            public long GetElapsedServerTimestamp()
            {
                return GetCurrentServerTimestamp();
            }

            /// <summary>
            /// Time since timestamp: negative for a time still to come.
            /// </summary>
            public long GetDuration(long timestamp)
            {
                return GetCurrentServerTimestamp() - timestamp;
            }

            /// <summary>
            /// Time left until timestamp: zero or negative once it has passed.
            /// </summary>
            public long GetRemainingTime(long timestamp)
            {
                return timestamp - GetCurrentServerTimestamp();
            }

            public int GetElapsedDayFromTimestamp(long timestamp)
            {
                return (int)(GetDuration(timestamp) / TIME_VALUE_MILLISECOND_DAY);
            }

            public int GetElapsedHourFromTimestamp(long timestamp)
            {
                return (int)(GetDuration(timestamp) / TIME_VALUE_MILLISECOND_HOUR);
            }

            /// <summary>
            /// Time left until the next midnight of the server's time on the device's calendar.
            /// </summary>
            public long GetRemainingMidnightTimestamp()
            {
                DateTime now = GetCurrentServerTimeToLocalTime();
                return (long)(now.Date.AddDays(1) - now).TotalMilliseconds;
            }

            public DateTime GetCurrentServerTimeToLocalTime()
            {
                return GetLocalTime(GetCurrentServerTimestamp());
            }

            public static DateTime GetLocalTime(long timestamp)
            {
                return Converter.FromUnixTime(timestamp).ToLocalTime();
            }

            // The text forms of a duration. A negative one shows as zero; roundUp counts a part of the
            // smallest unit shown as a whole one (90 minutes show as "2h" in one unit, "1h" without).

            public string GetRemainingTimeToString(long milliseconds, bool roundUp = false)
            {
                return ToUnitString(milliseconds, 4, roundUp);
            }

            public string GetRemainingTimeToShortString(long milliseconds, bool roundUp = false)
            {
                return ToUnitString(milliseconds, 2, roundUp);
            }

            public string GetRemainingTimeToOneString(long milliseconds, bool roundUp = false)
            {
                return ToUnitString(milliseconds, 1, roundUp);
            }

            public string GetRemainingTimeToDayString(long milliseconds, bool roundUp = false)
            {
                return CountOf(milliseconds, TIME_VALUE_MILLISECOND_DAY, roundUp) + "d";
            }

            public string GetRemainingTimeToHourString(long milliseconds, bool roundUp = false)
            {
                return CountOf(milliseconds, TIME_VALUE_MILLISECOND_HOUR, roundUp) + "h";
            }

            private static readonly long[] UNIT_MILLISECONDS = { TIME_VALUE_MILLISECOND_DAY, TIME_VALUE_MILLISECOND_HOUR, 60L * 1000L, 1000L };
            private static readonly string[] UNIT_NAMES = { "d", "h", "m", "s" };

            private static long CountOf(long milliseconds, long unit, bool roundUp)
            {
                milliseconds = Math.Max(0L, milliseconds);
                return roundUp ? (milliseconds + unit - 1) / unit : milliseconds / unit;
            }

            /// <summary>
            /// Up to maxUnits units, from the largest one that is not zero: "1d 2h", "5m 0s", "0s".
            /// </summary>
            private static string ToUnitString(long milliseconds, int maxUnits, bool roundUp)
            {
                int first = 0;
                while (first < UNIT_MILLISECONDS.Length - 1 && Math.Max(0L, milliseconds) < UNIT_MILLISECONDS[first])
                {
                    first++;
                }
                int last = Math.Min(first + maxUnits, UNIT_MILLISECONDS.Length) - 1;

                long rest = CountOf(milliseconds, UNIT_MILLISECONDS[last], roundUp) * UNIT_MILLISECONDS[last];
                StringBuilder text = new StringBuilder();
                for (int i = first; i <= last; i++)
                {
                    if (i > first)
                    {
                        text.Append(' ');
                    }
                    text.Append(rest / UNIT_MILLISECONDS[i]).Append(UNIT_NAMES[i]);
                    rest %= UNIT_MILLISECONDS[i];
                }
                return text.ToString();
            }
        }
    }
}
