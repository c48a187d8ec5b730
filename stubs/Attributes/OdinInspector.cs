// Stand-in for Sirenix.OdinInspector (Odin Inspector): inspector attributes and dropdown items are
// markers for the editor; the serialized base classes are plain Unity ones here.
using System;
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
