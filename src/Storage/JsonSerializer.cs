/*
 * Wraps Unity's JsonUtility behind IJsonSerializer and builds two more services on it. Copy and
 * CopyOverwrite make deep copies by writing the source to compact JSON and reading it back, so a
 * copy keeps only the fields JsonUtility serializes. The PlayerPrefs methods store an object as a
 * JSON string under a key and later overwrite an existing object from it.
 */
using Extensions;
using UnityEngine;

namespace Storage
{
    public class JsonSerializer : IJsonSerializer
    {
        public string ToJson(object obj, bool prettyPrint = true)
        {
            return JsonUtility.ToJson(obj, prettyPrint);
        }

        public T FromJson<T>(string json)
        {
            return JsonUtility.FromJson<T>(json);
        }

        public object FromJson(System.Type type, string json)
        {
            return JsonUtility.FromJson(json, type);
        }

        public void FromJsonOverwrite<T>(string json, T obj)
        {
            JsonUtility.FromJsonOverwrite(json, obj);
        }

        public T Copy<T>(T source)
        {
            var json = ToJson(source, false);
            return this.FromJson<T>(json);
        }

        public void CopyOverwrite<T>(T source, T destination)
        {
            var json = ToJson(source, false);
            this.FromJsonOverwrite(json, destination);
        }

        public void SaveToPlayerPrefs(string key, object obj)
        {
            var json = ToJson(obj, false);
            PlayerPrefs.SetString(key, json);
            // Writes the stored string to disk now rather than waiting for the application to
            // quit.
            PlayerPrefs.Save();
        }

        public void TryLoadOverwriteFromPlayerPrefs(string key, object obj)
        {
            var json = PlayerPrefs.GetString(key);
            // GetString yields an empty string for an absent key; obj is overwritten only when
            // this check passes and otherwise keeps its current field values.
            if (!json.IsNullOrEmpty())
            {
                this.FromJsonOverwrite(json, obj);
            }
        }
    }
}
