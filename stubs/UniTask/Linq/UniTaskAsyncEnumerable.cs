// Stand-in for Cysharp.Threading.Tasks.Linq (UniTask): the game only imports this namespace, so it holds no members.
namespace Cysharp.Threading.Tasks.Linq
{
    public static class UniTaskAsyncEnumerable
    {
    }
}
