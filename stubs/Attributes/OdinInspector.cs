// Stand-in for Sirenix.OdinInspector (Odin Inspector): inspector attributes and dropdown items are
// markers for the editor; the serialized base classes are plain Unity ones here, but for the part
// of Odin's serialization the game's assets hold: a SerializedScriptableObject's dictionaries.
using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Sirenix.OdinInspector
{
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class OnValueChangedAttribute : Attribute
    {
        public string Action;

        public OnValueChangedAttribute(string action)
        {
            Action = action;
        }
    }

    public class SerializedScriptableObject : ScriptableObject
    {
        // Stand-in: what Odin serializes that Unity can't (dictionaries), read from the asset's data file when it loads;
        // a dictionary is a JSON object (enum keys by name).
        internal void ReadOdinFields(string json)
        {
            JObject data = JObject.Parse(json);
            for (Type t = GetType(); t != typeof(SerializedScriptableObject); t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if ((field.IsPublic || field.IsDefined(typeof(SerializeField), true)) && field.FieldType.IsGenericType
                        && field.FieldType.GetGenericTypeDefinition() == typeof(Dictionary<,>) && data.TryGetValue(field.Name, out JToken value))
                    {
                        field.SetValue(this, value.ToObject(field.FieldType));
                    }
                }
            }
        }
    }

    public struct ValueDropdownItem
    {
        public string Text;
        public object Value;

        public ValueDropdownItem(string text, object value)
        {
            Text = text;
            Value = value;
        }

        public override string ToString() => Text ?? Value?.ToString() ?? "";
    }
}
