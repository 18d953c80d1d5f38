// Stand-in for the Unity engine (a host program, not rebuilt): player preferences, a key-value store kept in memory,
// loaded on first use from and written on Save to the file PlayerPrefs.json under Application.persistentDataPath.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static Dictionary<string, string> strings;
        static Dictionary<string, int> ints;

        sealed class Store
        {
            public Dictionary<string, string> strings { get; set; }
            public Dictionary<string, int> ints { get; set; }
        }

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

        static void Load()
        {
            if (strings != null) return;
            strings = new Dictionary<string, string>();
            ints = new Dictionary<string, int>();
            if (!File.Exists(FilePath)) return;
            Store s = JsonSerializer.Deserialize<Store>(File.ReadAllText(FilePath));
            if (s == null) return;
            if (s.strings != null) strings = s.strings;
            if (s.ints != null) ints = s.ints;
        }

        /// <summary>
        /// This stub writes the file in Save; Unity also writes preferences on its own when the
        /// application quits.
        /// </summary>
        public static void Save()
        {
            Load();
            File.WriteAllText(FilePath, JsonSerializer.Serialize(new Store { strings = strings, ints = ints }));
        }

        public static bool HasKey(string key)
        {
            Load();
            return strings.ContainsKey(key) || ints.ContainsKey(key);
        }

        public static void DeleteKey(string key)
        {
            Load();
            strings.Remove(key);
            ints.Remove(key);
        }

        public static void SetString(string key, string value)
        {
            Load();
            ints.Remove(key);
            strings[key] = value;
        }

        public static string GetString(string key) { return GetString(key, ""); }

        public static string GetString(string key, string defaultValue)
        {
            Load();
            string v;
            return strings.TryGetValue(key, out v) ? v : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            Load();
            strings.Remove(key);
            ints[key] = value;
        }

        public static int GetInt(string key) { return GetInt(key, 0); }

        public static int GetInt(string key, int defaultValue)
        {
            Load();
            int v;
            return ints.TryGetValue(key, out v) ? v : defaultValue;
        }
    }
}
