/*
 * Shake starts a continuous camera shake with the given power for Seconds, plays an optional sound
 * at the player's position and restarts the node's timer. Stop ends the shake and the pending
 * timer. Done fires when the timer runs out.
 */
using DALDELOR.Scripts.ToolsEngine;
using GarleRix.Scripting;
using UnityEngine;

namespace TalriRia {
    [System.Serializable]
    [SNodeMenu("Game/Camera/Timed Shake", Tooltip = "Shakes the camera for some seconds with an optional sound and fires Done after", Keywords = "shake camera horde rumble")]
    public sealed class MELDEVO_STimedShakeNode : SNode {
        [System.NonSerialized] int _shakeIn, _stopIn;
        [System.NonSerialized] int _power, _seconds, _sound;
        [System.NonSerialized] int _out, _done;

        protected override void Define(SPortBuilder b) {
            _shakeIn = b.ExecIn("Shake");
            _stopIn = b.ExecIn("Stop");
            _power = b.In("Power", SValue.Float(1f));
            _seconds = b.In("Seconds", SValue.Float(2.2f));
            _sound = b.In("Sound", SValue.Str("event:/SFX/PROTOTYPE/Level/HordeSound"));
            b.Hint("fmod");
            _out = b.ExecOut("Out", "");
            _done = b.ExecOut("Done");
        }

        public override void Execute(SRuntime rt, int port) {
            PPRHD_player_feedback feedback = PPRHD_player_feedback.Instance;
            if (port == _stopIn) {
                if (feedback != null) feedback.ContShakeStop();
                // Ends the pending timer as a restart does, so Done does not follow a manual stop.
                rt.StopTimer(this, -1);
                rt.Fire(this, _out);
                return;
            }

            // A negative value is clamped, so -3 gives a 0-second shake and a 0-second timer.
            float seconds = Mathf.Max(0f, rt.In(this, _seconds).AsFloat);
            if (feedback != null) feedback.ContShakeStart(rt.In(this, _power).AsFloat, seconds);

            string sound = rt.In(this, _sound).AsString;
            PPRHD_player_locomotion_rb player = PPRHD_player_locomotion_rb.Instance;
            // The sound is skipped when it is empty or when there is no sound system or player.
            // The shake still runs.
            if (!string.IsNullOrEmpty(sound) && GameSounds.Instance != null && player != null)
                GameSounds.Instance.PlayOneShot(sound, player.transform.position);

            // restarting the shake replaces the previous timer
            rt.StopTimer(this, -1);
            rt.StartTimer(this, seconds, 0);
            rt.Fire(this, _out);
        }

        public override void OnTimer(SRuntime rt, int tag) {
            rt.Fire(this, _done);
        }
    }
}
