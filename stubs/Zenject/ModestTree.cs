// Stand-in for Zenject's ModestTree namespace: two game files import it without using any of its members.
namespace ModestTree
{
    internal static class NamespaceAnchor
    {
    }
}
