// A button's or toggle's event entry as a scene or prefab holds it (what the inspector's onClick list keeps): a component
// and its public method, with a fixed argument where one is set; a toggle passes its value to a method taking one. Unity
// keeps such calls with the object, so each copy of a prefab calls its own copy of the component: the call joins the
// event when the object is built (Listen) and again on each copy, once its fields are copied (OnAfterDeserialize).
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine;
using UnityEngine.UI;

namespace Start
{
    public class PersistentCall : MonoBehaviour, ISerializationCallbackReceiver
    {
        public Component Target;
        public string Method;
        public string Argument;

        public void OnBeforeSerialize()
        {
        }

        public void OnAfterDeserialize() => Listen();

        public void Listen()
        {
            // No argument set: a toggle's method takes the toggle's value, a button's takes nothing.
            bool fixedArgument = !string.IsNullOrEmpty(Argument);
            bool toggled = TryGetComponent(out Toggle toggle);
            int count = fixedArgument || toggled ? 1 : 0;
            MethodInfo m = Target == null ? null : Target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)
                .FirstOrDefault(x => x.Name == Method && x.GetParameters().Length == count);
            if (m == null)
            {
                return;
            }

            object value = fixedArgument ? Convert.ChangeType(Argument, m.GetParameters()[0].ParameterType, CultureInfo.InvariantCulture) : null;
            if (toggled)
            {
                toggle.onValueChanged.AddListener(on => Call(m, new[] { fixedArgument ? value : on }));
            }
            else if (TryGetComponent(out Button button))
            {
                button.onClick.AddListener(() => Call(m, fixedArgument ? new[] { value } : null));
            }
        }

        // As the engine's event does: the method's own exception, not the reflection wrapper.
        private void Call(MethodInfo m, object[] args)
        {
            try
            {
                m.Invoke(Target, args);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }
    }
}
