// Stand-in for FlowCanvas (flow-graph scripting): nodes register flow and value ports; calling a
// flow output runs the connected flow input's handler, and reading a value input reads the connected
// value output (or the input's own default). Stand-in API for building a graph in code (the real one
// is made in the editor): graph.AddNode<T>() creates a node and registers its ports;
// node.GetInputPort(id) / GetOutputPort(id) find ports by id (the name when no id was given);
// flowGraph.ConnectPorts(source, target) connects a FlowOutput to a FlowInput or a ValueOutput to a
// ValueInput. FlowScriptController.SendEvent(name) fires the CustomEvent nodes with that name.
using System;
using System.Collections.Generic;
using NodeCanvas.Framework;

namespace FlowCanvas
{
    public delegate void FlowHandler(Flow f);

    public delegate T ValueHandler<T>();

    public struct Flow
    {
        public void Call(FlowOutput port)
        {
            port.Call(this);
        }
    }

    public abstract class Port
    {
        public FlowNode parent { get; internal set; }

        public string name { get; internal set; }

        public string ID { get; internal set; }
    }

    public class FlowInput : Port
    {
        internal FlowHandler pointer;

        internal int connections;

        public void Invoke(Flow f)
        {
            pointer?.Invoke(f);
        }
    }

    public class FlowOutput : Port
    {
        internal FlowInput target;

        public void Call(Flow f)
        {
            if (target != null && parent?.flowGraph != null && parent.flowGraph.isRunning)
            {
                target.Invoke(f);
            }
        }
    }

    public abstract class ValueOutput : Port
    {
        internal int connections;

        public abstract object GetObjectValue();
    }

    public class ValueOutput<T> : ValueOutput
    {
        internal ValueHandler<T> getter;

        public T GetValue() => getter != null ? getter() : default;

        public override object GetObjectValue() => GetValue();
    }

    public abstract class ValueInput : Port
    {
        internal ValueOutput source;

        public abstract object objectValue { get; }
    }

    public class ValueInput<T> : ValueInput
    {
        private T _value;

        public T value
        {
            get
            {
                if (source == null)
                {
                    return _value;
                }
                var v = source.GetObjectValue();
                if (v is T t)
                {
                    return t;
                }
                if (v == null)
                {
                    return default;
                }
                return (T)Convert.ChangeType(v, typeof(T));
            }
        }

        public T serializedValue
        {
            get => _value;
            set => _value = value;
        }

        public override object objectValue => value;

        // Not connected and still holding the type's default value.
        public bool isDefaultValue => source == null && EqualityComparer<T>.Default.Equals(_value, default);

        public ValueInput<T> SetDefaultAndSerializedValue(T defaultValue)
        {
            _value = defaultValue;
            return this;
        }
    }

    public abstract class FlowNode : Node
    {
        private readonly Dictionary<string, Port> _inputPorts = new Dictionary<string, Port>();
        private readonly Dictionary<string, Port> _outputPorts = new Dictionary<string, Port>();

        public FlowGraph flowGraph => graph as FlowGraph;

        public Port GetInputPort(string ID) => ID != null && _inputPorts.TryGetValue(ID, out var port) ? port : null;

        public Port GetOutputPort(string ID) => ID != null && _outputPorts.TryGetValue(ID, out var port) ? port : null;

        protected virtual void RegisterPorts()
        {
        }

        internal override void OnAddedToGraph()
        {
            _inputPorts.Clear();
            _outputPorts.Clear();
            RegisterPorts();
        }

        private T Add<T>(Dictionary<string, Port> ports, T port, string name, string ID) where T : Port
        {
            port.parent = this;
            port.name = name;
            port.ID = string.IsNullOrEmpty(ID) ? name : ID;
            ports[port.ID] = port;
            return port;
        }

        public FlowInput AddFlowInput(string name, FlowHandler pointer, string ID = "")
        {
            return Add(_inputPorts, new FlowInput { pointer = pointer }, name, ID);
        }

        public FlowOutput AddFlowOutput(string name, string ID = "")
        {
            return Add(_outputPorts, new FlowOutput(), name, ID);
        }

        public ValueInput<T> AddValueInput<T>(string name, string ID = "")
        {
            return Add(_inputPorts, new ValueInput<T>(), name, ID);
        }

        public ValueOutput<T> AddValueOutput<T>(string name, ValueHandler<T> getter, string ID = "")
        {
            return Add(_outputPorts, new ValueOutput<T> { getter = getter }, name, ID);
        }

        public ValueOutput<T> AddValueOutput<T>(string name, string ID, ValueHandler<T> getter)
        {
            return AddValueOutput(name, getter, ID);
        }
    }

    public class FlowGraph : Graph
    {
        public void ConnectPorts(Port source, Port target)
        {
            if (source == null || target == null)
            {
                throw new ArgumentNullException(source == null ? nameof(source) : nameof(target));
            }
            if (source.parent?.graph != this || target.parent?.graph != this)
            {
                throw new ArgumentException("Both ports must belong to nodes of this graph.");
            }
            if (source is FlowOutput flowOut && target is FlowInput flowIn)
            {
                if (flowOut.target != null)
                {
                    flowOut.target.connections--;
                }
                flowOut.target = flowIn;
                flowIn.connections++;
                return;
            }
            if (source is ValueOutput valueOut && target is ValueInput valueIn)
            {
                if (valueIn.source != null)
                {
                    valueIn.source.connections--;
                }
                valueIn.source = valueOut;
                valueOut.connections++;
                return;
            }
            throw new ArgumentException("Ports of kinds " + source.GetType().Name + " and " + target.GetType().Name + " cannot be connected.");
        }

        /// <summary>
        /// value and sender are ignored and the CustomEvent nodes fire without them, where
        /// FlowCanvas hands the value on to the event nodes.
        /// </summary>
        public override void SendEvent(string name, object value, object sender)
        {
            foreach (var node in allNodes.ToArray())
            {
                if (node is Nodes.CustomEvent customEvent && customEvent.eventName == name)
                {
                    customEvent.Fire();
                }
            }
        }
    }

    public class FlowScript : FlowGraph
    {
    }

    public class FlowScriptController : GraphOwner<FlowScript>
    {
    }
}
