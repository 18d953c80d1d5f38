// The reads below are called on dictionaries all over the program, in files of every namespace, most
// of which import none: the namespace is imported for the whole project here.
global using RenriVo.AssistantSystem.DataUtility;

using System;
using System.Collections.Generic;
using System.Globalization;

namespace RenriVo.AssistantSystem.DataUtility
{
    /// <summary>
    /// Typed reads of one entry of a dictionary, mostly one parsed from JSON (numbers arrive as long or
    /// double, or as text). A missing key, or a null value, reads as the type's empty value: "", 0,
    /// false or null; a value that does not convert throws.
    /// </summary>
    public static class DictionaryExtension
    {
        public static object GetObject<TKey, TValue>(this Dictionary<TKey, TValue> dic, TKey key)
        {
            TValue value;
            if (key == null || !dic.TryGetValue(key, out value))
            {
                return null;
            }
            return value;
        }

        public static string GetString<TKey, TValue>(this Dictionary<TKey, TValue> dic, TKey key)
        {
            object value = dic.GetObject(key);
            return value == null ? string.Empty : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public static int GetInt<TKey, TValue>(this Dictionary<TKey, TValue> dic, TKey key)
        {
            object value = dic.GetObject(key);
            return value == null ? 0 : Convert.ToInt32(value, CultureInfo.InvariantCulture);
        }

        public static uint GetUint<TKey, TValue>(this Dictionary<TKey, TValue> dic, TKey key)
        {
            object value = dic.GetObject(key);
            return value == null ? 0u : Convert.ToUInt32(value, CultureInfo.InvariantCulture);
        }

        public static long GetLong<TKey, TValue>(this Dictionary<TKey, TValue> dic, TKey key)
        {
            object value = dic.GetObject(key);
            return value == null ? 0L : Convert.ToInt64(value, CultureInfo.InvariantCulture);
        }

        public static float GetFloat<TKey, TValue>(this Dictionary<TKey, TValue> dic, TKey key)
        {
            object value = dic.GetObject(key);
            return value == null ? 0f : Convert.ToSingle(value, CultureInfo.InvariantCulture);
        }

        public static bool GetBool<TKey, TValue>(this Dictionary<TKey, TValue> dic, TKey key)
        {
            object value = dic.GetObject(key);
            return value != null && Convert.ToBoolean(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Converts the entry to the type of value and stores it there. Returns false, leaving value as
        /// it was, when the key is missing or its value is null.
        /// </summary>
        public static bool TryGetValue<TKey, TValue, T>(this Dictionary<TKey, TValue> dic, TKey key, ref T value)
        {
            object entry = dic.GetObject(key);
            if (entry == null)
            {
                return false;
            }
            value = (T)Convert.ChangeType(entry, typeof(T), CultureInfo.InvariantCulture);
            return true;
        }

        /// <summary>
        /// The reverse read: the first key, in the dictionary's order, whose value equals value.
        /// </summary>
        public static bool TryGetKey<TKey, TValue>(this Dictionary<TKey, TValue> dic, TValue value, out TKey key)
        {
            foreach (KeyValuePair<TKey, TValue> entry in dic)
            {
                if (EqualityComparer<TValue>.Default.Equals(entry.Value, value))
                {
                    key = entry.Key;
                    return true;
                }
            }
            key = default(TKey);
            return false;
        }
    }
}
