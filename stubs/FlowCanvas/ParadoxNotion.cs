// Stand-in for ParadoxNotion (NodeCanvas/FlowCanvas common library): the editor Color attribute and
// the namespaces the game names in `using` lines only.
using System;

namespace ParadoxNotion
{
    internal static class Placeholder
    {
    }
}

namespace ParadoxNotion.Services
{
    internal static class Placeholder
    {
    }
}

namespace ParadoxNotion.Serialization
{
    internal static class Placeholder
    {
    }
}

namespace ParadoxNotion.Design
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ColorAttribute : Attribute
    {
        public readonly string hexColor;

        public ColorAttribute(string hexColor)
        {
            this.hexColor = hexColor;
        }
    }
}

namespace NodeCanvas.DialogueTrees
{
    internal static class Placeholder
    {
    }
}

namespace NodeCanvas.StateMachines
{
    internal static class Placeholder
    {
    }
}

namespace NodeCanvas.Framework.Internal
{
    internal static class Placeholder
    {
    }
}
