/*
 * Plays the UI psycho mode screen effect in the way chosen by the serialized mode. Define builds
 * ports by mode: Seconds only for the switch and timed kinds, and no Done for Start. Execute calls
 * the UI and fires Out at once. For modes with Done, it also subscribes once to the UI's ended
 * relay and raises Done when that relay fires. Only the waiting flag is saved. After a restore,
 * Done fires through a zero-second timer instead of waiting for the relay.
 */
using System.Collections.Generic;
using DALDELOR.Scripts.ToolsEngine;
using GarleRix.Scripting;
using UnityEngine;

namespace TalriRia {
    public enum MELDEVO_SPsychoMode {
        [SLabel("Start (Needs Stop)")] Start,
        [SLabel("Single Switch (Background Sprites)")] SingleSwitch,
        [SLabel("Single Switch Fast (Background Sprites)")] SingleSwitchFast,
        [SLabel("Timed")] Timed,
        [SLabel("Stop")] Stop
    }

    [System.Serializable]
    [SNodeMenu("Game/Effects/Psycho Mode", Tooltip = "Starts or stops the psycho mode screen effect and fires Done once it ended", Keywords = "psycho sprites screen effect")]
    public sealed class MELDEVO_SPsychoModeNode : SNode {
        [SerializeField] private MELDEVO_SPsychoMode mode = MELDEVO_SPsychoMode.Timed;
        [SerializeField] private List<Sprite> startSprites = new List<Sprite>();
        [SerializeField] private List<Sprite> stopSprites = new List<Sprite>();

        /// <summary>
        /// -1 marks a port that this mode does not define.
        /// </summary>
        [System.NonSerialized] int _seconds = -1;
        [System.NonSerialized] int _out, _done = -1;
        [System.NonSerialized] bool _waiting;

        protected override void Define(SPortBuilder b) {
            b.ExecIn("In", "");
            bool hasSeconds = mode != MELDEVO_SPsychoMode.Start && mode != MELDEVO_SPsychoMode.Stop;
            // Start and Stop take no Seconds input.
            _seconds = hasSeconds ? b.In("Seconds", SValue.Float(1f)) : -1;
            _out = b.ExecOut("Out", "");
            // Start has no Done, because the effect keeps running until a Stop node ends it.
            _done = mode != MELDEVO_SPsychoMode.Start ? b.ExecOut("Done") : -1;
        }

        public override string Title => $"Psycho Mode {GarleRix.Scripting.SNames.Nicify(mode.ToString())}";

        [System.NonSerialized] SRuntime _rt;

        public override void Begin(SRuntime rt) {
            _rt = rt;
            _waiting = false;
        }

        public override void Execute(SRuntime rt, int port) {
            PPRHD_UI ui = PPRHD_UI.Instance;
            // Without the UI only Out fires, and Done never comes for this run.
            if (ui == null) {
                rt.Fire(this, _out);
                return;
            }

            // Modes without a Seconds port use 0. Start passes -1 instead and does not wait.
            float seconds = _seconds >= 0 ? rt.In(this, _seconds).AsFloat : 0f;
            switch (mode) {
                case MELDEVO_SPsychoMode.Start:
                    ui.StartPsychoMode(-1f, startSprites, null);
                    break;
                case MELDEVO_SPsychoMode.Stop:
                    ui.StopPsychoMode(stopSprites, false, false);
                    Wait(ui);
                    break;
                case MELDEVO_SPsychoMode.SingleSwitch:
                    ui.StartPsychoMode(seconds, startSprites, stopSprites, false, true);
                    Wait(ui);
                    break;
                case MELDEVO_SPsychoMode.SingleSwitchFast:
                    ui.StartPsychoMode(seconds, startSprites, stopSprites, true, true);
                    Wait(ui);
                    break;
                default:
                    // Timed reuses the start sprites for the ending when the stop list is empty.
                    ui.StartPsychoMode(seconds, startSprites, stopSprites.Count == 0 ? startSprites : stopSprites, true, false);
                    Wait(ui);
                    break;
            }
            // Out fires right after the effect starts, before it ends. Done comes later through
            // OnEnded.
            rt.Fire(this, _out);
        }

        [System.NonSerialized] System.Action _ended;

        void Wait(PPRHD_UI ui) {
            // A cached delegate, so Unbind removes the same instance that was added.
            _ended ??= OnEnded;
            _waiting = true;
            ui.OnPsycoModeEndedRelay.AddOnce(_ended);
        }

        void OnEnded() {
            // The flag drops relay calls that come after the wait already finished or was taken
            // over by a restore.
            if (!_waiting) return;
            _waiting = false;
            // After Unbind _rt is null, so Done is not raised.
            _rt?.Raise(this, _done);
        }

        public override void Unbind(SRuntime rt) {
            if (_ended != null && PPRHD_UI.Instance != null) PPRHD_UI.Instance.OnPsycoModeEndedRelay.RemoveListener(_ended);
            _rt = null;
        }

        public override void SaveState(SStateWriter w) {
            w.Bool(_waiting);
        }

        public override void LoadState(SStateReader r) {
            _waiting = r.Bool();
        }

        public override void OnRestored(SRuntime rt) {
            // The relay subscription is not saved, so a node that was waiting fires Done through a
            // zero-second timer right after the restore.
            if (!_waiting) return;
            _waiting = false;
            rt.StartTimer(this, 0f, 0);
        }

        public override void OnTimer(SRuntime rt, int tag) {
            rt.Fire(this, _done);
        }

        /// <summary>
        /// Lists every sprite under the label of the list it belongs to.
        /// </summary>
        public override void CollectObjects(List<KeyValuePair<string, Object>> into) {
            foreach (Sprite sprite in startSprites) into.Add(new KeyValuePair<string, Object>("Start Sprites", sprite));
            foreach (Sprite sprite in stopSprites) into.Add(new KeyValuePair<string, Object>("Stop Sprites", sprite));
        }
    }
}
