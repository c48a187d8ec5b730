// Stand-in for NodeCanvas.Framework (NodeCanvas): a Graph holds nodes and runs them for an agent;
// a GraphOwner component starts its graph when enabled and stops it when disabled or destroyed.
// There are no graph assets here: a graph is built in code with the Graph.AddNode<T>() and
// FlowGraph.ConnectPorts(source, target) calls (see FlowCanvas.cs).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace NodeCanvas.Framework
{
    public abstract class Node
    {
        public Graph graph { get; internal set; }

        public Component graphAgent => graph != null ? graph.agent : null;

        // Coroutines run on the graph's agent, the behaviour that runs the graph.
        public Coroutine StartCoroutine(System.Collections.IEnumerator routine)
        {
            return ((MonoBehaviour)graphAgent).StartCoroutine(routine);
        }

        public void StopCoroutine(Coroutine routine)
        {
            ((MonoBehaviour)graphAgent).StopCoroutine(routine);
        }

        public virtual void OnGraphStarted()
        {
        }

        public virtual void OnPostGraphStarted()
        {
        }

        public virtual void OnGraphStoped()
        {
        }

        internal virtual void OnAddedToGraph()
        {
        }
    }

    public abstract class Graph : ScriptableObject
    {
        private readonly List<Node> _nodes = new List<Node>();

        public List<Node> allNodes => _nodes;

        public Component agent { get; private set; }

        public bool isRunning { get; private set; }

        public T AddNode<T>() where T : Node, new()
        {
            var node = new T();
            node.graph = this;
            _nodes.Add(node);
            node.OnAddedToGraph();
            return node;
        }

        public void StartGraph(Component newAgent)
        {
            if (isRunning)
            {
                return;
            }
            agent = newAgent;
            isRunning = true;
            foreach (var node in _nodes.ToArray())
            {
                node.OnGraphStarted();
            }
            foreach (var node in _nodes.ToArray())
            {
                node.OnPostGraphStarted();
            }
        }

        public void Stop()
        {
            if (!isRunning)
            {
                return;
            }
            isRunning = false;
            foreach (var node in _nodes.ToArray())
            {
                node.OnGraphStoped();
            }
        }

        public virtual void SendEvent(string name, object value, object sender)
        {
        }
    }

    public abstract class GraphOwner : MonoBehaviour
    {
        public event Action onMonoBehaviourStart;

        public bool startCalled { get; private set; }

        public abstract Graph graph { get; set; }

        public void StartBehaviour()
        {
            if (graph != null)
            {
                graph.StartGraph(this);
            }
        }

        public void StopBehaviour()
        {
            if (graph != null)
            {
                graph.Stop();
            }
        }

        public void SendEvent(string eventName)
        {
            SendEvent(eventName, null, null);
        }

        public void SendEvent(string eventName, object value, object sender)
        {
            if (graph != null && graph.isRunning)
            {
                graph.SendEvent(eventName, value, sender);
            }
        }

        protected virtual void OnEnable()
        {
            StartBehaviour();
        }

        protected virtual void Start()
        {
            startCalled = true;
            onMonoBehaviourStart?.Invoke();
        }

        protected virtual void OnDisable()
        {
            StopBehaviour();
        }

        protected virtual void OnDestroy()
        {
            StopBehaviour();
        }
    }

    public abstract class GraphOwner<T> : GraphOwner where T : Graph
    {
        [SerializeField]
        private T _graph;

        public override Graph graph
        {
            get => _graph;
            set => _graph = (T)value;
        }
    }
}
