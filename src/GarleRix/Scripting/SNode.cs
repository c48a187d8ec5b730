using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace GarleRix.Scripting
{
    public enum SNodeKind
    {
        /// <summary>
        /// Runs when one of its exec inputs is fired.
        /// </summary>
        Action,
        /// <summary>
        /// Starts flows by itself, from something that happens in the game.
        /// </summary>
        Event
    }

    public enum SPortKind
    {
        ExecIn,
        ExecOut,
        In,
        Out
    }

    public sealed class SPort
    {
        public string Name;
        public string Label;
        public SPortKind Kind;
        public Type Type;
        public SValue Default;
        public string Tooltip;
        public string Hint;
    }

    /// <summary>
    /// Declares a node's ports. Each call returns the new port's index, which the node keeps to
    /// tell its ports apart; Tooltip and Hint apply to the port declared last.
    /// </summary>
    public sealed class SPortBuilder
    {
        internal readonly List<SPort> Ports = new List<SPort>();

        public int ExecIn(string name, string label = null) => Add(new SPort { Name = name, Label = label ?? name, Kind = SPortKind.ExecIn });

        public int ExecOut(string name, string label = null) => Add(new SPort { Name = name, Label = label ?? name, Kind = SPortKind.ExecOut });

        public int In(string name, Type type, SValue defaultValue = default) => Add(new SPort { Name = name, Label = name, Kind = SPortKind.In, Type = type, Default = defaultValue });

        public int In(string name, SValue defaultValue) => In(name, null, defaultValue);

        public int Out<T>(string name) => Out(name, typeof(T));

        public int Out(string name, Type type) => Add(new SPort { Name = name, Label = name, Kind = SPortKind.Out, Type = type });

        public void Tooltip(string text) => Ports[Ports.Count - 1].Tooltip = text;

        public void Hint(string hint) => Ports[Ports.Count - 1].Hint = hint;

        private int Add(SPort port)
        {
            Ports.Add(port);
            return Ports.Count - 1;
        }
    }

    /// <summary>
    /// A node of a level script. The runtime calls Begin on every node when the script starts,
    /// then Bind; exec inputs arrive in Execute, value outputs are read through Evaluate, and
    /// timers end in OnTimer. SaveState and LoadState carry the node's state through a save.
    /// </summary>
    [Serializable]
    public abstract class SNode
    {
        [SerializeField] private string _id = Guid.NewGuid().ToString("N");

        [NonSerialized] private List<SPort> _ports;

        public string Id => _id;

        /// <summary>
        /// Defined on first use, so nodes whose ports depend on their settings see them set.
        /// </summary>
        public IReadOnlyList<SPort> Ports
        {
            get
            {
                if (_ports == null)
                {
                    var builder = new SPortBuilder();
                    Define(builder);
                    _ports = builder.Ports;
                }
                return _ports;
            }
        }

        public int PortIndex(string name)
        {
            for (int i = 0; i < Ports.Count; i++)
            {
                if (Ports[i].Name == name)
                    return i;
            }
            return -1;
        }

        protected abstract void Define(SPortBuilder b);

        public virtual string Title
        {
            get
            {
                var menu = (SNodeMenuAttribute)Attribute.GetCustomAttribute(GetType(), typeof(SNodeMenuAttribute));
                return menu != null ? menu.Path.Substring(menu.Path.LastIndexOf('/') + 1) : SNames.Nicify(GetType().Name);
            }
        }

        public virtual SNodeKind Kind => SNodeKind.Action;

        public virtual void Begin(SRuntime rt) { }

        public virtual void Execute(SRuntime rt, int port) { }

        public virtual SValue Evaluate(SRuntime rt, int port) => default;

        public virtual void OnTimer(SRuntime rt, int tag) { }

        public virtual void Bind(SRuntime rt) { }

        public virtual void Unbind(SRuntime rt) { }

        /// <summary>
        /// The objects the node refers to, with the name of the setting that holds each.
        /// </summary>
        public virtual void CollectObjects(List<KeyValuePair<string, Object>> into) { }

        public virtual void SaveState(SStateWriter w) { }

        public virtual void LoadState(SStateReader r) { }

        public virtual void OnRestored(SRuntime rt) { }
    }
}
