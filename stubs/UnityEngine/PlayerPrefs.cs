// Stand-in for the Unity engine: PlayerPrefs, kept in a JSON file (FilePath, from PLAYERPREFS_FILE, default PlayerPrefs.json).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        class Store
        {
            public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, float> floats { get; set; } = new Dictionary<string, float>();
            public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
        }

        static string s_Path = Environment.GetEnvironmentVariable("PLAYERPREFS_FILE") ?? "PlayerPrefs.json";
        static Store s_Store;

        // Setting the path drops the values in memory; they are read again from the new file.
        public static string FilePath { get => s_Path; set { s_Path = value; s_Store = null; } }

        static Store Data => s_Store ??= File.Exists(s_Path) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(s_Path)) : new Store();

        public static int GetInt(string key, int defaultValue = 0) => Data.ints.TryGetValue(key, out int v) ? v : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => Data.floats.TryGetValue(key, out float v) ? v : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Data.strings.TryGetValue(key, out string v) ? v : defaultValue;
        public static bool HasKey(string key) => Data.ints.ContainsKey(key) || Data.floats.ContainsKey(key) || Data.strings.ContainsKey(key);

        /// <summary>
        /// Each Set rewrites the whole file at once here, while Unity keeps changes in memory until
        /// Save or quit.
        /// </summary>
        public static void SetInt(string key, int value) { DeleteKey(key); Data.ints[key] = value; Save(); }
        public static void SetFloat(string key, float value) { DeleteKey(key); Data.floats[key] = value; Save(); }
        public static void SetString(string key, string value) { DeleteKey(key); Data.strings[key] = value; Save(); }

        static void DeleteKey(string key) { Data.ints.Remove(key); Data.floats.Remove(key); Data.strings.Remove(key); }
        public static void Save() => File.WriteAllText(s_Path, JsonSerializer.Serialize(Data));
    }
}
