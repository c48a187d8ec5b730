/*
 * Drives the UI boss health bar from a graph. The Init input reads a boss name and a list of
 * health components, resets the threshold flags, hands both to the bar and subscribes to the bar's
 * died and damaged events, then fires Out. Each damage event raises Damaged, and it raises HP 75,
 * HP 50 and HP 25 at most once per Init as the bar's value over its max drops past each mark. Died
 * is raised once. The flags, name and list are saved and loaded, and after a restore the bar is
 * shown again unless the boss was already dead.
 */
using System.Collections.Generic;
using DALDELOR.Scripts.ToolsEngine;
using GarleRix.Scripting;

namespace TalriRia {
    [System.Serializable]
    [SNodeMenu("Game/Boss/Boss Health", Tooltip = "Shows the boss health bar for some enemies and fires when the boss is hurt, below 75 50 and 25 percent and dead", Keywords = "boss health bar hp")]
    public sealed class MELDEVO_SBossHealthNode : SNode {
        /// <summary>
        /// Port indices are handed out by Define and are not serialized, so they are rebuilt every
        /// time the ports are defined.
        /// </summary>
        [System.NonSerialized] int _init, _healths, _name;
        [System.NonSerialized] int _out, _died, _damaged, _hp75, _hp50, _hp25, _hpOut;

        protected override void Define(SPortBuilder b) {
            _init = b.ExecIn("Init");
            _healths = b.In("Healths", typeof(List<PPRHD_Health_Base>), default(SValue));
            b.Tooltip("Healths of the boss enemies for example from Spawn Enemies");
            _name = b.In("Boss Name", SValue.Str(""));
            _out = b.ExecOut("Out", "");
            _died = b.ExecOut("Died");
            _damaged = b.ExecOut("Damaged");
            _hp75 = b.ExecOut("HP 75");
            _hp50 = b.ExecOut("HP 50");
            _hp25 = b.ExecOut("HP 25");
            _hpOut = b.Out<float>("HP");
            b.Out<PPRHD_AI_Health>("Boss");
        }

        [System.NonSerialized] bool _inited, _dead, _fired75, _fired50, _fired25;
        [System.NonSerialized] string _bossName;
        [System.NonSerialized] List<PPRHD_Health_Base> _bosses;

        public override void Begin(SRuntime rt) {
            _rt = rt;
            _inited = false;
            _dead = false;
            _fired75 = _fired50 = _fired25 = false;
            _bossName = "";
            _bosses = new List<PPRHD_Health_Base>();
        }

        public override void Execute(SRuntime rt, int port) {
            if (port != _init) return;

            // Resetting here lets a later Init re-arm the three thresholds and Died for a new
            // fight.
            _fired75 = _fired50 = _fired25 = false;
            _dead = false;
            _bossName = rt.In(this, _name).AsString;
            // A null conversion becomes an empty list, so the bar and Evaluate get a list rather
            // than null here.
            _bosses = rt.In(this, _healths).ToList<PPRHD_Health_Base>() ?? new List<PPRHD_Health_Base>();
            _inited = true;

            Show();
            rt.Fire(this, _out);
        }

        void Show() {
            BossHealth bar = PPRHD_UI.Instance != null ? PPRHD_UI.Instance.bossHealth : null;
            if (bar == null) return;
            // The delegates are created once and kept, so the same instances are passed to both
            // the Add calls and the Remove calls.
            if (_onDied == null) _onDied = OnDied;
            if (_onDamaged == null) _onDamaged = OnDamaged;
            // Removing before adding keeps a repeated Init or a restore from stacking duplicate
            // listeners on the bar.
            bar.bossDied.RemoveListener(_onDied);
            bar.bossDamaged.RemoveListener(_onDamaged);
            bar.bossDied.AddOnce(_onDied);
            bar.bossDamaged.AddListener(_onDamaged);
            bar.InitBossHealth(_bossName, _bosses);
        }

        void OnDied() {
            // Guards against a second Died until the next Init clears the flag.
            if (_dead) return;
            _dead = true;
            _rt?.Raise(this, _died);
        }

        void OnDamaged() {
            SRuntime rt = _rt;
            // Unbind clears _rt, so damage events that arrive after it do nothing.
            if (rt == null) return;
            rt.Raise(this, _damaged);

            // Example: max 200 and value 90 give 45 percent, so one hit raises HP 75 and then HP
            // 50 in that order, while HP 25 waits for a later hit.
            float percent = Percent();
            if (!_fired75 && percent <= 75f) {
                _fired75 = true;
                rt.Raise(this, _hp75);
            }
            if (!_fired50 && percent <= 50f) {
                _fired50 = true;
                rt.Raise(this, _hp50);
            }
            if (!_fired25 && percent <= 25f) {
                _fired25 = true;
                rt.Raise(this, _hp25);
            }
        }

        static float Percent() {
            BossHealth bar = PPRHD_UI.Instance != null ? PPRHD_UI.Instance.bossHealth : null;
            // Returns 0 when there is no bar, the bar is not ready or its max is not positive,
            // which avoids a division by zero. A 0 here makes OnDamaged treat every threshold as
            // crossed.
            if (bar == null || !bar.IsInited || bar.bar == null || bar.bar.maxValue <= 0f) return 0f;
            return bar.bar.value / bar.bar.maxValue * 100f;
        }

        public override SValue Evaluate(SRuntime rt, int port) {
            if (port == _hpOut)
                return SValue.Float(Percent());
            // any port other than HP is Boss, which is only the first entry and is null when that
            // entry is not a PPRHD_AI_Health
            return SValue.Obj(_bosses != null && _bosses.Count > 0 ? _bosses[0] as PPRHD_AI_Health : null);
        }

        /// <summary>
        /// Detaches both callbacks from the bar and drops the runtime, so stray events cannot raise
        /// ports.
        /// </summary>
        public override void Unbind(SRuntime rt) {
            BossHealth bar = PPRHD_UI.Instance != null ? PPRHD_UI.Instance.bossHealth : null;
            if (bar != null) {
                if (_onDied != null) bar.bossDied.RemoveListener(_onDied);
                if (_onDamaged != null) bar.bossDamaged.RemoveListener(_onDamaged);
            }
            _rt = null;
        }

        /// <summary>
        /// The write order must match the read order in LoadState.
        /// </summary>
        public override void SaveState(SStateWriter w) {
            w.Bool(_inited);
            w.Bool(_dead);
            w.Bool(_fired75);
            w.Bool(_fired50);
            w.Bool(_fired25);
            w.String(_bossName);
            w.Objects(_bosses);
        }

        public override void LoadState(SStateReader r) {
            _inited = r.Bool();
            _dead = r.Bool();
            _fired75 = r.Bool();
            _fired50 = r.Bool();
            _fired25 = r.Bool();
            _bossName = r.String();
            _bosses = r.Objects<PPRHD_Health_Base>();
        }

        public override void OnRestored(SRuntime rt) {
            // Listeners are not saved, so Show re-attaches them and re-inits the bar with the
            // loaded name and list. This is skipped before any Init and after death.
            if (_inited && !_dead) Show();
        }

        [System.NonSerialized] System.Action _onDied, _onDamaged;
        [System.NonSerialized] SRuntime _rt;
    }
}
