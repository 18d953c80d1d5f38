/*
 * Caches each name of enum T with its integer value so text can be mapped back to T. Init fills
 * the cache once per closed type and must run before Parse or TryParse; otherwise Parse throws
 * KeyNotFoundException and TryParse returns false. Lookups are case-sensitive.
 */
using System;
using System.Collections.Generic;

namespace RenriVo.Base
{
	public static class EnumParser<T> where T : struct, IConvertible
	{
		private static Dictionary<string, int> _dict = new Dictionary<string, int>();

		public static void Init()
		{
			if (_dict.Count > 0)
				return;

			foreach (var item in Enum.GetValues(typeof(T)))
			{
				// Unboxing to int requires T's underlying type to be int.
				_dict[item.ToString()] = (int)item;
			}
		}

		public static T Parse(string text)
		{
			return (T)Enum.ToObject(typeof(T), _dict[text]);
		}

		public static bool TryParse(string text, out T value)
		{
			int intValue;

			if (_dict.TryGetValue(text, out intValue))
			{
				value = (T)Enum.ToObject(typeof(T), intValue);
				return true;
			}

			// On a miss the out value is default(T), which is the enum's zero value.
			value = new T ();
			return false;
		}
	}
}
