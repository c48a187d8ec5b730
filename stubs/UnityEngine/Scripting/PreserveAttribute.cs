// Stand-in for UnityEngine.Scripting.PreserveAttribute (Unity engine): keeps code from being stripped; nothing strips here.
namespace UnityEngine.Scripting
{
    [System.AttributeUsage(System.AttributeTargets.All, Inherited = false)]
    public sealed class PreserveAttribute : System.Attribute
    {
    }
}
