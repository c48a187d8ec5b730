// Stand-in for TMPro.TMPro_EventManager and FastAction (TextMesh Pro): TEXT_CHANGED_EVENT is raised whenever a text rebuilds its layout.
using System;
using System.Collections.Generic;
using Object = UnityEngine.Object;

namespace TMPro
{
    public class FastAction<A>
    {
        private readonly List<Action<A>> _delegates = new List<Action<A>>();

        public void Add(Action<A> rhs)
        {
            if (!_delegates.Contains(rhs))
            {
                _delegates.Add(rhs);
            }
        }

        public void Remove(Action<A> rhs)
        {
            _delegates.Remove(rhs);
        }

        public void Call(A a)
        {
            // Calls a copy of the list; TextMesh Pro walks its live linked list instead.
            foreach (var action in _delegates.ToArray())
            {
                action(a);
            }
        }
    }

    public static class TMPro_EventManager
    {
        public static readonly FastAction<Object> TEXT_CHANGED_EVENT = new FastAction<Object>();
    }
}
