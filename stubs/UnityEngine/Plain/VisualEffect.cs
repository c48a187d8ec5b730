// Stand-in for UnityEngine.VFX.VisualEffect (Unity engine): keeps the exposed values it is given; simulates and draws nothing, and a property exists only once a value was set.
using System.Collections.Generic;

namespace UnityEngine.VFX
{
    public class VisualEffect : Behaviour
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        private T Get<T>(string name) => _values.TryGetValue(name, out var value) && value is T typed ? typed : default;
        private bool Has<T>(string name) => _values.TryGetValue(name, out var value) && value is T;

        public bool GetBool(string name) => Get<bool>(name);
        public float GetFloat(string name) => Get<float>(name);
        public Vector2 GetVector2(string name) => Get<Vector2>(name);
        public bool HasVector2(string name) => Has<Vector2>(name);
        public void SetFloat(string name, float f) => _values[name] = f;
        public void SetVector2(string name, Vector2 v) => _values[name] = v;
        public void SetVector3(string name, Vector3 v) => _values[name] = v;

        // No effect runs here, so an event changes nothing.
        public void SendEvent(string eventName)
        {
        }
    }
}
