// Level scripts on the GarleRix.Scripting runtime (SLevelScript, SRuntime, the binding nodes).
using System.Linq;
using GarleRix.Scripting;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class LevelScriptTests : GameTest
    {
        private readonly GameObject _image;
        private readonly PPRHD_Monitor_Switcher _monitor;
        private readonly TapePlayer _tape;

        public LevelScriptTests()
        {
            // The catalog registers the bindings at start-up, as the start does.
            Engine.RunRuntimeInitializers(typeof(SLevelScript).Assembly);

            var monitor = new GameObject("Monitor");
            _image = new GameObject("Image");
            _image.transform.SetParent(monitor.transform);
            _monitor = monitor.AddComponent<PPRHD_Monitor_Switcher>();
            SetField(_monitor, "_image", _image);
            _tape = new GameObject("Tape").AddComponent<TapePlayer>();
        }

        private static SLevelScript Script(SGraph graph = null)
        {
            var script = new GameObject("LevelScript").AddComponent<SLevelScript>();
            if (graph != null)
                SetField(script, "_graph", graph);
            return script;
        }

        // On Start -> Turn Image Off(start = true) on the monitor: the flow runs once the script starts, with the typed value.
        private SGraph StartTurnsImageOff(SGraph graph)
        {
            SStartNode start = graph.Add(new SStartNode());
            SCallNode off = graph.Add(new SCallNode("PPRHD_Monitor_Switcher.TurnImageOff", _monitor));
            graph.Connect(start, "Start", off, "In");
            graph.Set(off, "start", SValue.Bool(true));
            return graph;
        }

        [Fact]
        public void Script_RunsStartFlowAndEvents_UntilDestroyed()
        {
            SLevelScript script = Script();
            SGraph graph = StartTurnsImageOff(script.Graph);
            SEventNode finished = graph.Add(new SEventNode("TapePlayer.TapeFinished", _tape));
            SCallNode on = graph.Add(new SCallNode("PPRHD_Monitor_Switcher.TurnImageOn", _monitor.gameObject));
            graph.Connect(finished, "Out", on, "In");

            Assert.True(_image.activeSelf);
            Engine.Step();
            Assert.False(_image.activeSelf);
            Assert.Same(script, SLevelScript.Main);

            _tape.TapeFinished.Invoke();
            Assert.True(_image.activeSelf);

            Object.Destroy(script.gameObject);
            Engine.Step();
            _image.SetActive(false);
            _tape.TapeFinished.Invoke();
            Assert.False(_image.activeSelf);
            Assert.Null(SLevelScript.Main);
        }

        // A node whose binding is unknown or whose target lacks the component warns once and the flow goes on past it.
        [Fact]
        public void Script_SkipsBrokenNodesWithOneWarning()
        {
            SLevelScript script = Script();
            SGraph graph = script.Graph;
            SStartNode start = graph.Add(new SStartNode());
            SCallNode unknown = graph.Add(new SCallNode("Nothing.Here", _monitor));
            SCallNode wrongTarget = graph.Add(new SCallNode("PPRHD_Monitor_Switcher.TurnImageOff", _tape));
            SCallNode off = graph.Add(new SCallNode("PPRHD_Monitor_Switcher.TurnImageOff", _monitor));
            // Linked twice, so the flow passes the broken nodes twice and they still warn once.
            graph.Connect(start, "Start", unknown, "In");
            graph.Connect(start, "Start", unknown, "In");
            graph.Connect(unknown, "Out", wrongTarget, "In");
            graph.Connect(wrongTarget, "Out", off, "In");

            Engine.Step();

            Assert.False(_image.activeSelf);
            Assert.Single(Logged, l => l == "Warning: [Level script] Nothing.Here: No binding Nothing.Here is registered");
            Assert.Single(Logged, l => l == "Warning: [Level script] Turn Image Off: The target has no PPRHD_Monitor_Switcher");
        }

        // A level loaded from a save takes the script's captured state and does not replay its Start flow; a state
        // captured from another graph is refused and the script starts as new.
        [Fact]
        public void Script_RestoredFromSave_DoesNotRunStartAgain()
        {
            SLevelScript played = Script();
            StartTurnsImageOff(played.Graph);
            Engine.Step();
            SLevelScriptState state = played.Capture();
            Assert.Equal(played.Graph.Nodes.Select(n => n.Id), state.Nodes.Select(n => n.Id));
            Object.Destroy(played.gameObject);
            Engine.Step();

            _image.SetActive(true);
            SLevelScript reloaded = Script(played.Graph);
            Assert.True(reloaded.BeginRestore(state));
            reloaded.FinishRestore();
            Engine.Step();
            Assert.True(_image.activeSelf);

            SLevelScript other = Script(StartTurnsImageOff(new SGraph()));
            Assert.False(other.BeginRestore(state));
            Assert.Contains(Logged, l => l.Contains("the saved state is of another graph"));
            Engine.Step();
            Assert.False(_image.activeSelf);
        }
    }
}
