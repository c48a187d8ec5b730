// Stand-in for engine namespaces the game names in usings but takes no type from (UnityEngine.Playables,
// UnityEngine.Windows): each holds one internal marker so the namespace exists.
namespace UnityEngine.Playables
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
