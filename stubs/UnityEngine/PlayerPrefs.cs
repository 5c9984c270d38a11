// Stand-in for Unity's UnityEngine.PlayerPrefs (engine key-value store, kept as one JSON file; not the real Unity code).
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static string folder;
        static string loadedFrom;
        static Dictionary<string, object> values;

        // Stand-in only: the folder holding PlayerPrefs.json, set by the host; Application.persistentDataPath by default.
        public static string Folder
        {
            get { return folder ?? Application.persistentDataPath; }
            set { folder = value; }
        }

        static string FilePath => Path.Combine(Folder, "PlayerPrefs.json");

        static Dictionary<string, object> Values
        {
            get
            {
                string path = FilePath;
                if (values == null || loadedFrom != path)
                {
                    loadedFrom = path;
                    values = File.Exists(path)
                        ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(path)) ?? new Dictionary<string, object>()
                        : new Dictionary<string, object>();
                }
                return values;
            }
        }

        static void Set(string key, object value)
        {
            Values[key] = value;
            Directory.CreateDirectory(Folder);
            // Each Set writes the whole file at once, whereas Unity keeps changes in memory until
            // PlayerPrefs.Save or the application quits.
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(values, Formatting.Indented));
        }

        public static void SetInt(string key, int value) => Set(key, value);

        public static void SetString(string key, string value) => Set(key, value);

        public static string GetString(string key) => Values.TryGetValue(key, out var value) && value is string s ? s : "";
    }
}
