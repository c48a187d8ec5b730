/*
 * Resolves the graph once, in the constructor, into lookups keyed by node and port index. Exec
 * outputs map to a fan-out list, inputs map to one source output, and literals map to their
 * values. Fire pushes control along exec links, while In pulls values on demand by calling
 * Evaluate on the source node at each read. _flowDepth counts the nested Fire calls and timer
 * callbacks, and AfterFlow uses it to decide whether to run an action now or queue it. Timers keep
 * an absolute game-time due, which is turned into remaining seconds for saves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace GarleRix.Scripting
{
    /// <summary>
    /// Runs one script's graph. Firing an exec output executes every input linked to it, in link
    /// order; reading a value input evaluates the linked output, or takes the typed value or the
    /// port's default. A flow is everything one Fire or Raise sets off; AfterFlow work waits until
    /// the outermost flow ends. Timers run on game time.
    /// </summary>
    public sealed class SRuntime
    {
        /// <summary>
        /// Due is an absolute Time.time value, not a duration.
        /// </summary>
        private sealed class STimer
        {
            public SNode Node;
            public int Tag;
            public float Due;
        }

        private readonly SGraph _graph;
        /// <summary>
        /// One exec output may feed several inputs; each list keeps the order the links have in
        /// graph.Links.
        /// </summary>
        private readonly Dictionary<(SNode, int), List<(SNode, int)>> _execLinks = new Dictionary<(SNode, int), List<(SNode, int)>>();
        /// <summary>
        /// Keyed by the input, so a later link into the same input replaces an earlier one and each
        /// input has at most one source.
        /// </summary>
        private readonly Dictionary<(SNode, int), (SNode, int)> _valueLinks = new Dictionary<(SNode, int), (SNode, int)>();
        private readonly Dictionary<(SNode, int), SValue> _literals = new Dictionary<(SNode, int), SValue>();
        private readonly HashSet<SNode> _execTargets = new HashSet<SNode>();
        private readonly List<STimer> _timers = new List<STimer>();
        private readonly List<Action> _afterFlow = new List<Action>();
        private readonly HashSet<string> _warned = new HashSet<string>();
        /// <summary>
        /// Zero means no flow is running; Fire and Tick raise it around node callbacks.
        /// </summary>
        private int _flowDepth;

        internal SRuntime(SGraph graph)
        {
            _graph = graph;
            // Node ids must be unique, since ToDictionary throws on a duplicate key.
            Dictionary<string, SNode> byId = graph.Nodes.ToDictionary(n => n.Id);
            // Every node defines its ports now, so the port numbers it keeps are set before it runs.
            foreach (SNode node in graph.Nodes)
                _ = node.Ports;
            foreach (SLink link in graph.Links)
            {
                // Links to missing nodes are skipped, so the rest of the graph still runs.
                if (!byId.TryGetValue(link.From, out SNode from) || !byId.TryGetValue(link.To, out SNode to))
                {
                    Debug.LogWarning($"[Level script] A link names a node the graph lacks: {link.From} -> {link.To}");
                    continue;
                }
                int output = from.PortIndex(link.Output);
                int input = to.PortIndex(link.Input);
                if (output < 0 || input < 0)
                {
                    Debug.LogWarning($"[Level script] A link names a port that is gone: {from.Title}.{link.Output} -> {to.Title}.{link.Input}");
                    continue;
                }
                // The output port's kind picks the table: exec outputs fan out, and every other
                // kind is treated as a value link.
                if (from.Ports[output].Kind == SPortKind.ExecOut)
                {
                    if (!_execLinks.TryGetValue((from, output), out List<(SNode, int)> targets))
                        _execLinks[(from, output)] = targets = new List<(SNode, int)>();
                    targets.Add((to, input));
                    _execTargets.Add(to);
                }
                else
                {
                    _valueLinks[(to, input)] = (from, output);
                }
            }
            foreach (SLiteral literal in graph.Literals)
            {
                // Literals for unknown nodes or ports are dropped without a warning.
                if (byId.TryGetValue(literal.Node, out SNode node) && node.PortIndex(literal.Input) >= 0)
                    _literals[(node, node.PortIndex(literal.Input))] = literal.Value;
            }
        }

        public void Fire(SNode node, int port)
        {
            // A negative port or an output with no links executes nothing, but at depth zero the
            // AfterFlow queue is still drained.
            if (port < 0 || !_execLinks.TryGetValue((node, port), out List<(SNode, int)> targets))
            {
                if (_flowDepth == 0)
                    RunAfterFlow();
                return;
            }
            // Raising the depth first makes AfterFlow calls made by the targets wait.
            _flowDepth++;
            try
            {
                foreach ((SNode target, int input) in targets.ToList())
                {
                    // Each target gets its own try, so a throwing node is logged and the remaining
                    // targets still run.
                    try
                    {
                        target.Execute(this, input);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
            finally
            {
                // Suppose A's target fires B, which queues work: B returns at depth 1, so nothing
                // runs, and only A's return to 0 drains the queue.
                _flowDepth--;
                if (_flowDepth == 0)
                    RunAfterFlow();
            }
        }

        /// <summary>
        /// Fires an output from outside a flow, such as a game event or a callback.
        /// </summary>
        public void Raise(SNode node, int port) => Fire(node, port);

        public SValue In(SNode node, int port)
        {
            // Nothing is cached, so a linked output is evaluated again on every read; after that
            // come the literal, then the port default.
            if (_valueLinks.TryGetValue((node, port), out (SNode, int) source))
                return source.Item1.Evaluate(this, source.Item2);
            if (_literals.TryGetValue((node, port), out SValue literal))
                return literal;
            return port >= 0 && port < node.Ports.Count ? node.Ports[port].Default : default;
        }

        /// <summary>
        /// Whether any exec output leads into the node.
        /// </summary>
        public bool IsExecuted(SNode node) => _execTargets.Contains(node);

        public void StartTimer(SNode node, float seconds, int tag)
        {
            // Starting a 2-second timer at Time.time 10 gives Due 12; zero or negative seconds
            // make it due at the next Tick.
            _timers.Add(new STimer { Node = node, Tag = tag, Due = Time.time + seconds });
        }

        /// <summary>
        /// A negative tag stops all of the node's timers.
        /// </summary>
        public void StopTimer(SNode node, int tag)
        {
            // A tag of zero or more removes only that node's timers with that tag.
            _timers.RemoveAll(t => t.Node == node && (tag < 0 || t.Tag == tag));
        }

        public void AfterFlow(Action action)
        {
            if (_flowDepth == 0)
                action();
            else
                _afterFlow.Add(action);
        }

        public void WarnOnce(SNode node, string message)
        {
            // The key joins the node id and the message, so each pair is logged once for the life
            // of this runtime.
            if (_warned.Add(node.Id + "\n" + message))
                Debug.LogWarning($"[Level script] {node.Title}: {message}");
        }

        /// <summary>
        /// Ends every timer that is due, earliest first.
        /// </summary>
        internal void Tick()
        {
            while (true)
            {
                // The query runs again on each pass, so a timer started inside OnTimer that is
                // already due also ends in this same Tick.
                STimer due = _timers.Where(t => t.Due <= Time.time).OrderBy(t => t.Due).FirstOrDefault();
                if (due == null)
                    return;
                // The timer is removed before OnTimer, so the node can restart the same tag from
                // inside the callback.
                _timers.Remove(due);
                _flowDepth++;
                try
                {
                    due.Node.OnTimer(this, due.Tag);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
                finally
                {
                    _flowDepth--;
                    if (_flowDepth == 0)
                        RunAfterFlow();
                }
            }
        }

        internal void Begin()
        {
            foreach (SNode node in _graph.Nodes)
                node.Begin(this);
        }

        internal void Bind()
        {
            foreach (SNode node in _graph.Nodes)
                node.Bind(this);
        }

        internal void Unbind()
        {
            foreach (SNode node in _graph.Nodes)
                node.Unbind(this);
            // Clearing here means no timer reaches OnTimer after the nodes have unbound.
            _timers.Clear();
        }

        internal void SaveTimers(SLevelScriptState state)
        {
            foreach (STimer timer in _timers)
                state.Timers.Add(new STimerState { Node = timer.Node.Id, Tag = timer.Tag, Remaining = timer.Due - Time.time });
        }

        internal void LoadTimers(SLevelScriptState state)
        {
            // Clearing first makes loading replace the running timers rather than add to them.
            _timers.Clear();
            foreach (STimerState saved in state.Timers)
            {
                // Timers whose node id is no longer in the graph are dropped.
                SNode node = _graph.Nodes.FirstOrDefault(n => n.Id == saved.Node);
                if (node != null)
                    StartTimer(node, saved.Remaining, saved.Tag);
            }
        }

        private void RunAfterFlow()
        {
            while (_afterFlow.Count > 0)
            {
                // Actions run first in, first out; any action queued while draining is appended
                // and runs in this same loop.
                Action action = _afterFlow[0];
                _afterFlow.RemoveAt(0);
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }
}
