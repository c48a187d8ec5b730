using System;

namespace GarleRix.Scripting
{
    /// <summary>
    /// Marks a member that level scripts can call, read or listen to. The generated catalog
    /// registers each marked member with SBindings; the attribute itself only carries the names.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event)]
    public sealed class SLevelScriptAttribute : Attribute
    {
        public SLevelScriptAttribute(string name = null)
        {
            Name = name;
        }

        public string Name { get; }
        public string Category { get; set; }
        public string Tooltip { get; set; }
        public bool Setter { get; set; }
        public bool Pure { get; set; }
    }

    /// <summary>
    /// A hint for a parameter's pin, such as "loc" for a localization key or "fmod" for an event path.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class SLevelScriptPinAttribute : Attribute
    {
        public SLevelScriptPinAttribute(string hint)
        {
            Hint = hint;
        }

        public string Hint { get; }
    }

    /// <summary>
    /// Where a node type is found in the node menu.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class SNodeMenuAttribute : Attribute
    {
        public SNodeMenuAttribute(string path)
        {
            Path = path;
        }

        public string Path { get; }
        public string Tooltip { get; set; }
        public string Keywords { get; set; }
        public int Hotkey { get; set; }
    }

    /// <summary>
    /// The label an enum value shows instead of its name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SLabelAttribute : Attribute
    {
        public SLabelAttribute(string label)
        {
            Label = label;
        }

        public string Label { get; }
    }
}
