// Stand-in for engine namespaces the game names in usings but takes no type from (UnityEngine.Audio, UnityEngine.Playables, UnityEngine.Pool, UnityEngine.UIElements, UnityEngine.Windows): each holds one internal marker so the namespace exists.
namespace UnityEngine.Audio
{
    internal static class NamespaceMarker
    {
    }
}

namespace UnityEngine.Playables
{
    internal static class NamespaceMarker
    {
    }
}

namespace UnityEngine.Pool
{
    internal static class NamespaceMarker
    {
    }
}

namespace UnityEngine.UIElements
{
    internal static class NamespaceMarker
    {
    }
}

namespace UnityEngine.Windows
{
    internal static class NamespaceMarker
    {
    }
}
