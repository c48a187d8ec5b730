/*
 * Reads a Tag and schedules an autosave with it for when the current flow ends, then fires Out at
 * once. The save is skipped when there is no game instance.
 */
using GarleRix.Scripting;
using Core;

namespace TalriRia {
    [System.Serializable]
    [SNodeMenu("Game/Level/Save Checkpoint", Tooltip = "Saves the game once the current chain of nodes ended so the save sees what the rest of the chain did", Keywords = "save autosave checkpoint")]
    public sealed class MELDEVO_SSaveCheckpointNode : SNode {
        [System.NonSerialized] int _tag, _out;

        protected override void Define(SPortBuilder b) {
            b.ExecIn("In", "");
            _tag = b.In("Tag", SValue.Str("checkpoint"));
            _out = b.ExecOut("Out", "");
        }

        public override void Execute(SRuntime rt, int port) {
            // The tag is read now and captured, so the save uses the value it has at this point.
            string tag = rt.In(this, _tag).AsString;
            // the saved state has to see what the rest of the chain did
            rt.AfterFlow(() => GameGlobal.Instance?.AutoSave(tag));
            rt.Fire(this, _out);
        }
    }
}
