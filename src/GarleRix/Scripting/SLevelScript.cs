using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace GarleRix.Scripting
{
    /// <summary>
    /// The component that holds and runs a level's script. It starts in Start: every node
    /// begins and binds, then the Start nodes fire, unless a saved state is being restored.
    /// Capture and the restore pair carry the script through a save: BeginRestore takes the
    /// saved state while the level is rebuilt, and FinishRestore applies it once the level's
    /// objects are back.
    /// </summary>
    public sealed class SLevelScript : MonoBehaviour
    {
        /// <summary>
        /// The script of the level being played: the last one to wake, else the one the loaded scenes hold (a level
        /// being loaded asks for it before the script wakes).
        /// </summary>
        public static SLevelScript Main
        {
            get => _main != null ? _main : _main = FindAnyObjectByType<SLevelScript>();
            private set => _main = value;
        }

        private static SLevelScript _main;

        /// <summary>
        /// Makes the ids of a script's objects; the plain SObjectIds when unset.
        /// </summary>
        public static Func<SLevelScript, SObjectIds> IdsFactory;

        [SerializeField] private SGraph _graph = new SGraph();

        private SRuntime _runtime;
        private SLevelScriptState _pendingState;
        private bool _restoreOnStart;

        public SGraph Graph => _graph;

        private void Awake()
        {
            Main = this;
        }

        private void Start()
        {
            _runtime = new SRuntime(_graph);
            // A restore under way waits for FinishRestore, and then no Start node fires.
            if (_pendingState != null)
            {
                if (_restoreOnStart)
                    Restore();
                return;
            }
            _runtime.Begin();
            _runtime.Bind();
            foreach (SStartNode start in _graph.Nodes.OfType<SStartNode>().ToList())
                start.Fire(_runtime);
        }

        private void Update()
        {
            _runtime?.Tick();
        }

        private void OnDestroy()
        {
            _runtime?.Unbind();
            if (Main == this)
                Main = null;
        }

        public SLevelScriptState Capture()
        {
            var state = new SLevelScriptState();
            SObjectIds ids = Ids();
            foreach (SNode node in _graph.Nodes)
            {
                var writer = new SStateWriter(ids);
                node.SaveState(writer);
                state.Nodes.Add(new SNodeState { Id = node.Id, Data = writer.Values });
            }
            _runtime?.SaveTimers(state);
            return state;
        }

        /// <summary>
        /// Takes a saved state if it fits this script: false when the save holds no script state
        /// or one of another graph, and the script then goes on as it is.
        /// </summary>
        public bool BeginRestore(SLevelScriptState state)
        {
            if (state == null || state.Nodes.Count == 0)
                return false;
            HashSet<string> ids = new HashSet<string>(_graph.Nodes.Select(n => n.Id));
            if (state.Nodes.Count != ids.Count || state.Nodes.Any(n => !ids.Contains(n.Id)))
            {
                Debug.LogWarning($"[Level script] {name}: the saved state is of another graph and is not restored");
                return false;
            }
            _pendingState = state;
            _runtime?.Unbind();
            return true;
        }

        public void FinishRestore()
        {
            if (_pendingState == null)
                return;
            if (_runtime == null)
            {
                _restoreOnStart = true;
                return;
            }
            Restore();
        }

        private void Restore()
        {
            SLevelScriptState state = _pendingState;
            _pendingState = null;
            _restoreOnStart = false;
            SObjectIds ids = Ids();
            _runtime.Begin();
            foreach (SNode node in _graph.Nodes)
                node.LoadState(new SStateReader(ids, state.Nodes.First(n => n.Id == node.Id).Data));
            _runtime.LoadTimers(state);
            _runtime.Bind();
            foreach (SNode node in _graph.Nodes)
                node.OnRestored(_runtime);
        }

        private SObjectIds Ids() => IdsFactory?.Invoke(this) ?? new SObjectIds(_graph, gameObject.scene);
    }
}
