// Stand-in for UnityEngine.PlayerPrefs (Unity engine): kept in memory and in "PlayerPrefs.json" in the data folder, written on every change.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private static readonly object _lock = new object();
        private static Dictionary<string, object> _values;

        public static int GetInt(string key, int defaultValue = 0)
        {
            lock (_lock)
            {
                return Values.TryGetValue(key, out object v) && v is int i ? i : defaultValue;
            }
        }

        public static float GetFloat(string key, float defaultValue = 0f)
        {
            lock (_lock)
            {
                return Values.TryGetValue(key, out object v) && v is float f ? f : defaultValue;
            }
        }

        public static string GetString(string key, string defaultValue = "")
        {
            lock (_lock)
            {
                return Values.TryGetValue(key, out object v) && v is string s ? s : defaultValue;
            }
        }

        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetFloat(string key, float value) => Set(key, value);
        public static void SetString(string key, string value) => Set(key, value ?? "");

        public static bool HasKey(string key)
        {
            lock (_lock)
            {
                return Values.ContainsKey(key);
            }
        }

        public static void Save()
        {
            lock (_lock)
            {
                if (_values != null)
                {
                    Write();
                }
            }
        }

        internal static void DataFolderChanged()
        {
            lock (_lock)
            {
                _values = null;
            }
        }

        private static void Set(string key, object value)
        {
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }
            lock (_lock)
            {
                Values[key] = value;
                // Every Set writes the whole file at once, unlike Unity, which keeps changes in
                // memory until Save is called or the application quits.
                Write();
            }
        }

        private static string FilePath => Path.Combine(Application.DataFolder, "PlayerPrefs.json");

        private static Dictionary<string, object> Values
        {
            get
            {
                if (_values == null)
                {
                    _values = Read();
                }
                return _values;
            }
        }

        // The file holds {"key": {"int": 1}} / {"float": 0.5} / {"string": "text"}, one entry per key.
        private static Dictionary<string, object> Read()
        {
            var values = new Dictionary<string, object>();
            string path = FilePath;
            if (!File.Exists(path))
            {
                return values;
            }
            JObject root;
            try
            {
                root = JObject.Parse(File.ReadAllText(path));
            }
            catch (JsonException e)
            {
                Debug.LogWarning("PlayerPrefs: unreadable file " + path + ": " + e.Message);
                return values;
            }
            foreach (KeyValuePair<string, JToken> entry in root)
            {
                if (entry.Value is not JObject typed)
                {
                    continue;
                }
                if (typed.TryGetValue("int", out JToken i))
                {
                    values[entry.Key] = i.Value<int>();
                }
                else if (typed.TryGetValue("float", out JToken f))
                {
                    values[entry.Key] = f.Value<float>();
                }
                else if (typed.TryGetValue("string", out JToken s))
                {
                    values[entry.Key] = s.Value<string>() ?? "";
                }
            }
            return values;
        }

        private static void Write()
        {
            var root = new JObject();
            foreach (KeyValuePair<string, object> entry in _values)
            {
                string kind = entry.Value switch
                {
                    int => "int",
                    float => "float",
                    _ => "string"
                };
                root[entry.Key] = new JObject { [kind] = JToken.FromObject(entry.Value) };
            }
            string path = FilePath;
            string temp = path + ".tmp";
            File.WriteAllText(temp, root.ToString(Formatting.Indented));
            File.Move(temp, path, true);
        }
    }
}
