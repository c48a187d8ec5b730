// Stand-in for UnityEngine.Scripting.PreserveAttribute (Unity engine): a marker for code stripping; nothing is stripped here.
using System;

namespace UnityEngine.Scripting
{
    [AttributeUsage(AttributeTargets.All, Inherited = false)]
    public class PreserveAttribute : Attribute
    {
    }
}
