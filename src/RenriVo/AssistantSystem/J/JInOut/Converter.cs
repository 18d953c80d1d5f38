/*
 * Converts between DateTime and Unix time in milliseconds since the Unix epoch in UTC. It also
 * wraps a date in the extended-JSON form, a dictionary with a single "$date" key.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RenriVo.AssistantSystem.J.JInOut
{
	public class Converter
	{
		//Converting from Unix time into System.DateTime.
		public static DateTime FromUnixTime (long unixTime)
		{
			// The result has Utc kind, e.g. 1500 gives 1.5 seconds past the epoch.
			return (new DateTime (1970, 1, 1, 0, 0, 0, DateTimeKind.Utc ))
				.AddMilliseconds (unixTime);
		}
		//converting from System.DateTime into Unix time
		public static long ToUnixTime (DateTime date)
		{
			// A Local or Unspecified date is treated as local time and shifted to UTC before the
			// subtraction.
			TimeSpan timeSpan = date.ToUniversalTime () - (new DateTime (1970, 1, 1, 0, 0, 0, DateTimeKind.Utc ));
			// Convert.ToInt64 rounds fractional milliseconds to the nearest whole value.
			return Convert.ToInt64 (timeSpan.TotalMilliseconds);
		}

		public static long GetUnixTimeNow(){
			TimeSpan timeSpan = DateTime.UtcNow - (new DateTime (1970, 1, 1, 0, 0, 0, DateTimeKind.Utc ));
			return Convert.ToInt64 (timeSpan.TotalMilliseconds);
		}
		
		public static DateTime FromExtendedJSONDate (Dictionary<string, object> p_dic)
		{
			// A dictionary without a "$date" key yields DateTime.MinValue.
			if (p_dic.ContainsKey ("$date")) {
				long t = p_dic.GetLong ("$date");
				return FromUnixTime (t);
			} else
				return DateTime.MinValue;
		}
		
		public static Dictionary<string, object> ToExtendedJSONDate (DateTime p_datetime)
		{
			return new Dictionary<string, object> { {
					"$date",
					ToUnixTime (p_datetime)
				}
			};
		}
	}
}
