/*
 * Declares JSON serialization and deserialization, in-place overwrite variants, object copying,
 * and storing or loading objects through PlayerPrefs under a key.
 */
using System;

namespace Storage
{
    public interface IJsonSerializer
    {        
        string ToJson(object obj, bool prettyPrint = true);
        T FromJson<T>(string json);
        object FromJson(Type type, string json);
        void FromJsonOverwrite<T>(string json, T obj);

        T Copy<T>(T source);
        void CopyOverwrite<T>(T source, T destination);
        
        void SaveToPlayerPrefs(string key, object obj);
        void TryLoadOverwriteFromPlayerPrefs(string key, object obj);       
    }
}    
