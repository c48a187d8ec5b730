/*
 * Shows a story message through the player feedback system and fires Out at once. A timer of the
 * same length later fires Done.
 */
using DALDELOR.Scripts.ToolsEngine;
using GarleRix.Scripting;

namespace TalriRia {
    [System.Serializable]
    [SNodeMenu("Game/Messages/Story Message", Tooltip = "Shows a story message and fires Done once it was on screen long enough", Keywords = "text feedback story print", Hotkey = 4)]
    public sealed class MELDEVO_SStoryMessageNode : SNode {
        [System.NonSerialized] int _text, _shake, _seconds;
        [System.NonSerialized] int _out, _done;

        protected override void Define(SPortBuilder b) {
            b.ExecIn("In", "");
            _text = b.In("Text", SValue.Str(""));
            b.Hint("loc");
            _shake = b.In("Shake", SValue.Bool(false));
            _seconds = b.In("Seconds", SValue.Float(4.5f));
            _out = b.ExecOut("Out", "");
            _done = b.ExecOut("Done");
        }

        public override void Execute(SRuntime rt, int port) {
            float seconds = rt.In(this, _seconds).AsFloat;
            // A non-positive value becomes 1, so 0 gives a one-second message and timer.
            if (seconds <= 0f) seconds = 1f;

            // With no feedback instance nothing is shown, but the timer still runs and Done still
            // fires.
            if (PPRHD_player_feedback.Instance != null)
                PPRHD_player_feedback.Instance.DrawMessageStory(rt.In(this, _text).AsString, rt.In(this, _shake).AsBool, seconds);

            rt.StartTimer(this, seconds, 0);
            rt.Fire(this, _out);
        }

        /// <summary>
        /// Only one timer is started, with tag 0, so any tick means the message time is over.
        /// </summary>
        public override void OnTimer(SRuntime rt, int tag) {
            rt.Fire(this, _done);
        }
    }
}
