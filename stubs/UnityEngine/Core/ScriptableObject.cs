// Stand-in for UnityEngine.ScriptableObject (Unity engine): data objects; CreateInstance runs Awake and OnEnable.
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        internal bool m_OnEnableCalled;

        public ScriptableObject()
        {
            // Plain new is accepted silently in this stub; Unity warns that a ScriptableObject
            // must be made through CreateInstance.
            Engine.RegisterScriptableObject(this);
        }

        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T)CreateInstance(typeof(T));
        }

        public static ScriptableObject CreateInstance(Type type)
        {
            if (type == null || type.IsAbstract || !typeof(ScriptableObject).IsAssignableFrom(type))
            {
                return null;
            }

            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            Engine.InitScriptableObject(so);
            return so;
        }
    }
}
