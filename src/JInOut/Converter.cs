/*
 * Converts between DateTime and Unix epoch time in milliseconds, and wraps or unwraps that number
 * in a dictionary keyed "$date", the form extended JSON uses for dates.
 */
using System;
using System.Collections.Generic;

namespace JInOut {
    public class Converter {
        /// <summary>
        /// Input is milliseconds, not seconds: 86,400,000 gives one day after the epoch, with Kind
        /// Utc.
        /// </summary>
        public static DateTime FromUnixTime(long unixTime) {
            return new DateTime( 1970, 1, 1, 0, 0, 0, DateTimeKind.Utc ).AddMilliseconds( unixTime );
        }

        public static long ToUnixTime(DateTime date) {
            // ToUniversalTime treats Local and Unspecified kinds as local time; Convert.ToInt64
            // rounds fractional milliseconds.
            return System.Convert.ToInt64( (date.ToUniversalTime() - new DateTime( 1970, 1, 1, 0, 0, 0, DateTimeKind.Utc )).TotalMilliseconds ); 
        }

        public static long GetUnixTimeNow() {
            return System.Convert.ToInt64( (DateTime.UtcNow - new DateTime( 1970, 1, 1, 0, 0, 0, DateTimeKind.Utc )).TotalMilliseconds ); 
        }

		public static DateTime FromExtendedJSONDate(Dictionary<string, object> p_dic)
		{
			if (p_dic.ContainsKey("$date") == true)
			{
				long unixTime = p_dic.GetLong ("$date");
				return Converter.FromUnixTime (unixTime);
			}
			else
			{
				// A missing key yields DateTime.MinValue rather than an exception.
				return DateTime.MinValue;
			}
		}
		
		public static Dictionary<string, object> ToExtendedJSONDate(DateTime p_datetime)
		{
			return new Dictionary<string, object>()
			{
				{"$date", ToUnixTime(p_datetime)}
			};
		}

    }
}
