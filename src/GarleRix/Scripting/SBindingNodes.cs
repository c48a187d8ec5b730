using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

namespace GarleRix.Scripting
{
    /// <summary>
    /// Fires Start when the script starts, unless the script is restored from a save.
    /// </summary>
    [Serializable]
    [SNodeMenu("Flow/On Start", Tooltip = "Fires once when the level script starts")]
    public sealed class SStartNode : SNode
    {
        [NonSerialized] private int _start;

        public override SNodeKind Kind => SNodeKind.Event;

        protected override void Define(SPortBuilder b)
        {
            _start = b.ExecOut("Start");
        }

        internal void Fire(SRuntime rt) => rt.Raise(this, _start);
    }

    /// <summary>
    /// A node over one bound member of the game, on a target object: a component of the
    /// binding's type on the target, or none for static members.
    /// </summary>
    [Serializable]
    public abstract class SBindingNode : SNode
    {
        [SerializeField] private string _binding = "";
        [SerializeField] private Object _target;

        protected SBindingNode(string binding, Object target)
        {
            _binding = binding;
            _target = target;
        }

        protected SBinding Binding => SBindings.TryGet(_binding, out SBinding binding) ? binding : null;

        public override string Title => Binding?.DisplayName ?? _binding;

        public override void CollectObjects(List<KeyValuePair<string, Object>> into)
        {
            if (_target != null)
                into.Add(new KeyValuePair<string, Object>("Target", _target));
        }

        /// <summary>
        /// False, with a warning, when the binding is not registered or the target is missing.
        /// </summary>
        protected bool TryGetTarget(SRuntime rt, out SBinding binding, out object target)
        {
            binding = Binding;
            target = null;
            if (binding == null)
            {
                rt.WarnOnce(this, $"No binding {_binding} is registered");
                return false;
            }
            Type type = binding.TargetType;
            if (type.IsAbstract && type.IsSealed)
                return true;
            if (type.IsInstanceOfType(_target) && (Object)_target)
            {
                target = _target;
                return true;
            }
            GameObject go = SObjects.GameObjectOf(_target);
            Component component = go != null && typeof(Component).IsAssignableFrom(type) ? go.GetComponent(type) : null;
            if (component == null)
            {
                rt.WarnOnce(this, $"The target has no {type.Name}");
                return false;
            }
            target = component;
            return true;
        }

        protected SValue[] Arguments(SRuntime rt, int[] ports) => ports.Select(p => rt.In(this, p)).ToArray();
    }

    /// <summary>
    /// Calls a bound method when In fires, then fires Out; its result is on Result. A call that
    /// no exec output leads into is made each time its result is read.
    /// </summary>
    [Serializable]
    public sealed class SCallNode : SBindingNode
    {
        [NonSerialized] private int _out = -1, _result = -1;
        [NonSerialized] private int[] _params = new int[0];
        [NonSerialized] private SValue _last;

        public SCallNode(string binding, Object target = null) : base(binding, target)
        {
        }

        protected override void Define(SPortBuilder b)
        {
            b.ExecIn("In", "");
            SBinding binding = Binding;
            SParam[] parameters = binding?.Parameters ?? SBindings.NoParams;
            _params = new int[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
            {
                _params[i] = b.In(parameters[i].Name, parameters[i].Type, parameters[i].Default);
                if (parameters[i].Hint != null)
                    b.Hint(parameters[i].Hint);
            }
            _out = b.ExecOut("Out", "");
            _result = binding?.ValueType != null ? b.Out("Result", binding.ValueType) : -1;
        }

        public override void Execute(SRuntime rt, int port)
        {
            Call(rt);
            rt.Fire(this, _out);
        }

        public override SValue Evaluate(SRuntime rt, int port)
        {
            if (port == _result && !rt.IsExecuted(this))
                Call(rt);
            return _last;
        }

        private void Call(SRuntime rt)
        {
            if (TryGetTarget(rt, out SBinding binding, out object target))
                _last = binding.Invoke(target, Arguments(rt, _params));
        }
    }

    /// <summary>
    /// Listens to a bound event of the target while the script is bound, and fires Out each time
    /// it is raised, with the event's arguments on the outputs after Out.
    /// </summary>
    [Serializable]
    public sealed class SEventNode : SBindingNode
    {
        [NonSerialized] private int _out;
        [NonSerialized] private int[] _payloadPorts = new int[0];
        [NonSerialized] private SValue[] _payload = new SValue[0];
        [NonSerialized] private Action _unsubscribe;

        public SEventNode(string binding, Object target = null) : base(binding, target)
        {
        }

        public override SNodeKind Kind => SNodeKind.Event;

        protected override void Define(SPortBuilder b)
        {
            _out = b.ExecOut("Out", "");
            SParam[] parameters = Binding?.Parameters ?? SBindings.NoParams;
            _payloadPorts = parameters.Select(p => b.Out(p.Name, p.Type)).ToArray();
        }

        public override void Bind(SRuntime rt)
        {
            if (!TryGetTarget(rt, out SBinding binding, out object target))
                return;
            var sink = new SEventSink { Payload = new SValue[binding.Parameters.Length] };
            sink.Raise = () =>
            {
                _payload = sink.Payload.ToArray();
                rt.Raise(this, _out);
            };
            _unsubscribe = binding.Subscribe(target, sink);
        }

        public override void Unbind(SRuntime rt)
        {
            _unsubscribe?.Invoke();
            _unsubscribe = null;
        }

        public override SValue Evaluate(SRuntime rt, int port)
        {
            int slot = Array.IndexOf(_payloadPorts, port);
            return slot >= 0 && slot < _payload.Length ? _payload[slot] : default;
        }
    }
}
