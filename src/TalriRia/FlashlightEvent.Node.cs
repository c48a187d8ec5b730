/*
 * Event node that relays the player's flashlight ability to the graph. On Bind it looks up the
 * ability and attaches its started and ended events to the On and Off outputs. Unbind detaches
 * them.
 */
using GarleRix.Scripting;
using DALDELOR.Scripts.ToolsEngine;

namespace TalriRia {
    [System.Serializable]
    [SNodeMenu("Game/Player/On Flashlight", Tooltip = "Fires when the player turns the flashlight on or off", Keywords = "flashlight torch light ability")]
    public sealed class MELDEVO_SFlashlightEventNode : SNode {
        [System.NonSerialized] int _on, _off;

        protected override void Define(SPortBuilder b) {
            _on = b.ExecOut("On");
            _off = b.ExecOut("Off");
        }

        public override SNodeKind Kind => SNodeKind.Event;

        [System.NonSerialized] PPRHD_ability_base _ability;
        [System.NonSerialized] System.Action _onStarted, _onEnded;
        [System.NonSerialized] SRuntime _rt;

        public override void Bind(SRuntime rt) {
            _rt = rt;
            PPRHD_player_ability_manager manager = PPRHD_player_ability_manager.Instance;
            _ability = manager != null ? manager.Get(AbilityType.Flashlight) : null;
            // Without the ability it warns once and attaches nothing, so On and Off never fire for
            // this binding.
            if (_ability == null) {
                rt.WarnOnce(this, "The player has no flashlight ability yet");
                return;
            }
            // ??= keeps the same lambda instances across rebinds, so the RemoveListener calls in
            // Unbind match what was added.
            _onStarted ??= () => _rt?.Raise(this, _on);
            _onEnded ??= () => _rt?.Raise(this, _off);
            _ability.OnAbilityStarted.AddListener(_onStarted);
            _ability.OnAbilityEnded.AddListener(_onEnded);
        }

        public override void Unbind(SRuntime rt) {
            if (_ability != null) {
                if (_onStarted != null) _ability.OnAbilityStarted.RemoveListener(_onStarted);
                if (_onEnded != null) _ability.OnAbilityEnded.RemoveListener(_onEnded);
            }
            // Cleared so the next Bind looks the ability up again.
            _ability = null;
            _rt = null;
        }
    }
}
