// Stand-in for FlowCanvas.Nodes (FlowCanvas): the node base classes the game derives from, and the
// CustomEvent node that FlowScriptController.SendEvent fires. The simplex nodes (CallableActionNode,
// CallableFunctionNode, PureFunctionNode) are flow nodes here; their ports are a flow input "In" and
// output "Out" (callable ones), one value input per Invoke parameter, named and defaulted like the
// parameter, and a value output "Value" (function ones).
using System;
using System.Reflection;

namespace FlowCanvas.Nodes
{
    public abstract class FlowControlNode : FlowNode
    {
    }

    public abstract class EventNode : FlowNode
    {
    }

    public class CustomEvent : EventNode
    {
        public string eventName = "";

        private FlowOutput _received;

        protected override void RegisterPorts()
        {
            _received = AddFlowOutput("Received");
        }

        internal void Fire()
        {
            _received.Call(new Flow());
        }
    }

    public abstract class SimplexNode : FlowNode
    {
        private ValueInput[] _inputs = new ValueInput[0];

        protected object[] ReadInputs()
        {
            var args = new object[_inputs.Length];
            for (var i = 0; i < args.Length; i++)
            {
                args[i] = _inputs[i].objectValue;
            }
            return args;
        }

        protected void RegisterParameterInputs(params Type[] types)
        {
            var parameters = FindInvoke(types)?.GetParameters() ?? new ParameterInfo[0];
            _inputs = new ValueInput[types.Length];
            for (var i = 0; i < types.Length; i++)
            {
                var name = i < parameters.Length ? parameters[i].Name : "Arg" + (i + 1);
                var add = typeof(FlowNode).GetMethod(nameof(AddValueInput)).MakeGenericMethod(types[i]);
                var port = (ValueInput)add.Invoke(this, new object[] { name, "" });
                if (i < parameters.Length && parameters[i].HasDefaultValue && parameters[i].DefaultValue != null)
                {
                    port.GetType().GetProperty("serializedValue").SetValue(port, parameters[i].DefaultValue);
                }
                _inputs[i] = port;
            }
        }

        private MethodInfo FindInvoke(Type[] types)
        {
            return GetType().GetMethod("Invoke", BindingFlags.Public | BindingFlags.Instance, null, types, null);
        }
    }

    public abstract class CallableActionNode<T1> : SimplexNode
    {
        public abstract void Invoke(T1 a);

        protected override void RegisterPorts()
        {
            var output = AddFlowOutput("Out");
            RegisterParameterInputs(typeof(T1));
            AddFlowInput("In", f =>
            {
                var args = ReadInputs();
                Invoke((T1)args[0]);
                output.Call(f);
            });
        }
    }

    public abstract class CallableActionNode<T1, T2, T3> : SimplexNode
    {
        public abstract void Invoke(T1 a, T2 b, T3 c);

        protected override void RegisterPorts()
        {
            var output = AddFlowOutput("Out");
            RegisterParameterInputs(typeof(T1), typeof(T2), typeof(T3));
            AddFlowInput("In", f =>
            {
                var args = ReadInputs();
                Invoke((T1)args[0], (T2)args[1], (T3)args[2]);
                output.Call(f);
            });
        }
    }

    public abstract class CallableFunctionNode<TResult> : SimplexNode
    {
        private TResult _result;

        public abstract TResult Invoke();

        protected override void RegisterPorts()
        {
            var output = AddFlowOutput("Out");
            AddValueOutput("Value", () => _result);
            AddFlowInput("In", f =>
            {
                _result = Invoke();
                output.Call(f);
            });
        }
    }

    public abstract class PureFunctionNode<TResult> : SimplexNode
    {
        public abstract TResult Invoke();

        protected override void RegisterPorts()
        {
            AddValueOutput("Value", () => Invoke());
        }
    }

    public abstract class PureFunctionNode<TResult, T1> : SimplexNode
    {
        public abstract TResult Invoke(T1 a);

        protected override void RegisterPorts()
        {
            RegisterParameterInputs(typeof(T1));
            AddValueOutput("Value", () => Invoke((T1)ReadInputs()[0]));
        }
    }
}
