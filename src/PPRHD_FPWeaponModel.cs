/*
 * Drives a first-person weapon model: it plays hand action clips on an Animator layer named Hands,
 * picks weighted random idle variant and standing-still calm clips on layer 0, spins the bone
 * named weapon while the emote is held, and shows or hides sprite wrapper bones by their scale.
 * Awake collects the wrapper groups, the hand bones, the spin bone with its rig ancestor and the
 * parent weapon. Each LateUpdate first fires an overdue hit, then runs UpdateIdle, then
 * UpdateEmote, then the hand layer and wrapper pass, so spin and wrapper scales are written over
 * the Animator's pose. The spin is a SpinMode state machine: a ramped steady spin, a cubic ease
 * onto a whole turn, and an optional damped-spring settle. A static field lets only one model play
 * the spin sound at a time.
 */
using System.Collections.Generic;
using FMOD.Studio;
using DALDELOR.Scripts.ToolsEngine;
using UnityEngine;
using Options;
using FMODUnity;

public class PPRHD_FPWeaponModel : MonoBehaviour {
    /// <summary>
    /// Bones whose name contains this text are grouped by the text before it, so hand_L.spr.open
    /// and hand_L.spr.fist share the group hand_L.
    /// </summary>
    private const string SpriteBoneTag = ".spr.";
    private const string HandsLayer = "Hands";
    public const string IdleTagName = "Idle";
    public const string IdleVariantTagName = "IdleVariant";
    //Idle_Calm names the standing still clips, looser rhythm and breaks the moment the player moves
    public const string IdleCalmTagName = "IdleCalm";
    /// <summary>
    /// IsIdleCalm expects this word right after Idle and one separator, as in Idle_Calm.
    /// </summary>
    private const string CalmWord = "Calm";
    /// <summary>
    /// The leading space is part of the suffix, so the weight of Idle_2 is read from the parameter
    /// Idle_2 Weight.
    /// </summary>
    private const string IdleWeightSuffix = " Weight";
    public const string SpinAxisParameter = "Spin Axis";
    private const string WeaponBone = "weapon";

    private static readonly int TagLeft = Animator.StringToHash("hand_L");
    private static readonly int TagRight = Animator.StringToHash("hand_R");
    /// <summary>
    /// Hands-layer states are matched by tag hash, so a state using both hands must carry exactly
    /// the tag hand_L,hand_R.
    /// </summary>
    private static readonly int TagBoth = Animator.StringToHash("hand_L,hand_R");
    private static readonly int EquipState = Animator.StringToHash("Equip");
    private static readonly int IdleTag = Animator.StringToHash("Idle");
    private static readonly int IdleVariantTag = Animator.StringToHash("IdleVariant");
    private static readonly int IdleCalmTag = Animator.StringToHash("IdleCalm");

    /// <summary>Handle pivot axes as FloatParameters, order x, y, z</summary>
    public static readonly string[] SpinPivotParameters = { "Spin Pivot X", "Spin Pivot Y", "Spin Pivot Z" };

    /// <summary>
    /// While false, PlayHands returns false and LateUpdate scales every sprite wrapper to zero.
    /// </summary>
    public static bool HandsEnabled = false; //Weather changes this, if hands are disabled then the weather animation controller can do its thing

    /// <summary>
    /// _hands[f] holds the wrappers of the group named _handNames[f]; both arrays share the index
    /// order Awake builds.
    /// </summary>
    private Transform[][] _hands;
    private string[] _handNames;
    private Animator _animator;
    /// <summary>
    /// Besides caching trigger hashes, a null set marks that PlayHands has not yet read the
    /// controller; it is read once and not rebuilt.
    /// </summary>
    private HashSet<int> _triggers;
    private Dictionary<string, float> _clipLengths;
    /// <summary>
    /// The hit action waits here until the animation event, the next PlayHands call, OnDisable or
    /// the deadline fires it, whichever comes first.
    /// </summary>
    private System.Action _pendingHit;
    private float _pendingDeadline;
    private System.Func<float> _handScaleSource;
    private ScaledHand _handL;
    private ScaledHand _handR;
    /// <summary>
    /// Stays -1 until PlayHands finds a Hands layer; while -1, LateUpdate skips the hand layer and
    /// hand scaling.
    /// </summary>
    private int _handsLayer = -1;
    private float _handScale = 1f;

    /// <summary>
    /// _handsOn is set by PlayHands, _handsStarted once a hand-tagged state has shown, and
    /// _handsTag remembers that tag for the frame the layer is turned off.
    /// </summary>
    private bool _handsOn;
    private bool _handsStarted;
    private int _handsTag;

    //The idle clips the controller has, with how often each plays
    private int[] _idleVariants;
    /// <summary>
    /// Weights run parallel to the state hash arrays, and each sum feeds PickIdleClip.
    /// </summary>
    private float[] _idleWeights;
    private float _idleWeightSum;
    private int[] _calmClips;
    private float[] _calmWeights;
    private float _calmWeightSum;

    /// <summary>
    /// _idleTime keeps last frame's normalized time so a loop wrap can be spotted; _stillSince
    /// restarts whenever the player moves or is busy.
    /// </summary>
    private bool _inIdle;
    private float _idleVariantAt;
    private float _idleTime;
    private float _stillSince;
    //Weapons are held in use for a short time after their last shot
    private const float WeaponUseHold = 0.25f;
    /// <summary>
    /// ShotCount seen at the last check; a change means the weapon fired.
    /// </summary>
    private int _idleShotCount;
    private int _idleState;
    /// <summary>
    /// Negative infinity makes WeaponInUse false before the first shot.
    /// </summary>
    private float _weaponUsedAt = float.NegativeInfinity;

    private Transform _spinBone;
    private Transform _spinRig; //The rig folder the spin bone hangs under, reads are mirrored into the left-handed rig space
    private PPRHD_WPN_Base _weapon;
    private bool _spinRead;
    private Vector3 _spinAxis;
    private Vector3 _spinPivot; //Handle pivot in the Z-down read space, as animated
    private SpinMode _spinMode;
    private PPRHD_EmoteSpinConfig.Settings _spinSettings;
    /// <summary>
    /// _shotTime is unscaled time, matching EmoteAllowed, and starts at negative infinity so the
    /// first emote is not held back.
    /// </summary>
    private int _shotCount;
    private float _shotTime = float.NegativeInfinity;
    private float _spinTurns; //Turns of the current cycle
    private float _spinVelocity; //Current turn rate, abs turns per second
    private float _spinSign = 1f;
    private bool _spinSteady; //Entered while in third person, spins at its speed until the view is back
    private float _spinLanding; //Absolute turn count to land at, 0 while none is set
    private float _spinBrakeAt; //Turn count to begin the brake at: landing minus its distance
    /// <summary>
    /// Cubic ease state: turn counts at both ends, turn rates at both ends in turns per second, and
    /// the elapsed and total seconds.
    /// </summary>
    private float _easeFrom;
    private float _easeTo;
    private float _easeVelocity;
    private float _easeTime;
    private float _easeDuration;
    private float _easeEndVelocity;
    /// <summary>
    /// Spring state: seconds since the settle began, its length, starting turn rate, damped angular
    /// frequency and exponential decay rate.
    /// </summary>
    private float _settleTime;
    private float _settleDuration;
    private float _settleVelocity;
    private float _settleOmega;
    private float _settleDecay;
    private bool _spinWritten; //A spin wrote its last pose
    /// <summary>
    /// Base is the pose the Animator gave; Written is what ApplySpin last set, so a difference
    /// shows the Animator has posed the bone again.
    /// </summary>
    private Vector3 _spinBasePosition;
    private Quaternion _spinBaseRotation;
    private Vector3 _spinWrittenPosition;
    private Quaternion _spinWrittenRotation;

    private const string SpinStartSound = "event:/SFX/Weapons/WeaponSpinStartRealistic";
    private const string SpinLoopSound = "event:/SFX/Weapons/WeaponSpinLoopRealistic";
    private const string SpinStopSound = "event:/SFX/Weapons/WeaponSpinStopRealistic";
    private const string EpicSpinStartSound = "event:/SFX/Weapons/WeaponSpinStart";
    private const string EpicSpinLoopSound = "event:/SFX/Weapons/WeaponSpinLoop";
    private const string EpicSpinStopSound = "event:/SFX/Weapons/WeaponSpinStop";

    //Only one model plays the spin sound at a time
    private static PPRHD_FPWeaponModel _spinSoundModel;

    /// <summary>
    /// The loop instance is kept between spins and rebuilt only when the epic sound choice changes.
    /// </summary>
    private FMOD.Studio.EventInstance _spinLoop;
    private bool _spinLoopEpic;
    private bool _spinSoundEpic;
    private bool _spinSounding;
    private bool _spinLoopPaused;

    [Tooltip("seconds Idle plays before a random Idle_ variant clip, a looping Idle also waits for its loop end")]
    public Vector2 idleVariantDelay = new Vector2(3f, 7f);

    [Tooltip("seconds the player stands still without using the weapon before an Idle_Calm clip, counted again after each one")]
    public float idleCalmDelay = 10f;

    [Tooltip("chance an Idle_Calm clip plays once the delay is over, otherwise the player waits the delay again")]
    [Range(0f, 1f)]
    public float idleCalmChance = 0.5f;

    [Tooltip("ground speed below which the player counts as standing still")]
    public float idleCalmMaxSpeed = 0.5f;

    [Tooltip("seconds of the blend back to Idle when the player moves during Idle_Calm")]
    public float idleCalmBreak = 0.15f;

    /// <summary>
    /// True in every mode but Off, so braking, settling and cancelling also count as spinning for
    /// the idle logic.
    /// </summary>
    public bool EmoteSpinning {
        get { return _spinMode != SpinMode.Off; }
    }

    /// <summary>Turn fraction of the current spin cycle, 0 while not spinning</summary>
    public float SpinTurns {
        get { return _spinMode == SpinMode.Off ? 0f : _spinTurns; }
    }

    //Plays the weapons Equip clip, skip jumps to its end, false without an active Animator or an Equip state
    public bool PlayEquip(bool skip = false) {
        if (_animator == null) _animator = GetComponent<Animator>();
        if (_animator == null || !_animator.isActiveAndEnabled || _animator.runtimeAnimatorController == null) {
            return false;
        }
        if (!_animator.HasState(0, EquipState)) {
            return false;
        }
        // A skip starts the state at normalized time 0.9999, the end of the clip, so its final
        // pose shows at once.
        _animator.Play(EquipState, 0, skip ? 0.9999f : 0f);
        return true;
    }

	//Plays a weapon action clip on the Hands layer, onHit fires at the clips hit event. handScale reads the hand scale to apply during the clip. returns false while hands are off or when the controller has no trigger for the clip
    public bool PlayHands(string clip, System.Action onHit = null, System.Func<float> handScale = null) {
        if (!HandsEnabled) {
            return false;
        }
        // First call caches the trigger hashes, every clip length by clip name, and the Hands
        // layer index.
        if (_triggers == null) {
            _animator = GetComponent<Animator>();
            _triggers = new HashSet<int>();
            _clipLengths = new Dictionary<string, float>();
            if (_animator != null && _animator.runtimeAnimatorController != null) {
                foreach (var p in _animator.parameters)
                    if (p.type == AnimatorControllerParameterType.Trigger) _triggers.Add(p.nameHash);
                foreach (var c in _animator.runtimeAnimatorController.animationClips)
                    _clipLengths[c.name] = c.length;
                _handsLayer = _animator.GetLayerIndex(HandsLayer);
            }
        }
        // The clip name must equal a trigger parameter name, as triggers are found by name hash.
        int hash = Animator.StringToHash(clip);
        if (!_triggers.Contains(hash)) {
            return false;
        }
        // A hit still waiting from an earlier action fires before being replaced, so no caller
        // loses its callback.
        FirePendingHit();
        _pendingHit = onHit;
        // Fallback deadline: for clip Reload with a controller clip Pistol_Reload of 1.2 seconds,
        // the hit fires 1.2 seconds later if no event arrives.
        _pendingDeadline = Time.time + ClipLength(clip);
        _handScaleSource = handScale;
        // Scale stays 1 until LateUpdate reads the source during a hand-tagged state.
        _handScale = 1f;
        if (_handsLayer >= 0) {
            _animator.SetLayerWeight(_handsLayer, 1f);
            _handsOn = true;
            // Cleared so LateUpdate waits for a hand-tagged state before it may turn the layer
            // back off.
            _handsStarted = false;
        }
        _animator.SetTrigger(hash);
        return true;
    }

    //Plays a weapon action clip on the equipped weapons model, false when nothing is equipped
    public static bool PlayHandsOnEquipped(string clip, System.Action onHit = null, System.Func<float> handScale = null) {
        // Finds the model under the equipped weapon, so callers need no reference to it.
        var wpnManager = Singleton<PPRHD_player_weapon_manager>.Instance;
        var weapon = wpnManager != null ? wpnManager.EquippedWeapon : null;
        if (weapon == null) return false;
        var model = weapon.GetComponentInChildren<PPRHD_FPWeaponModel>();
        return model != null && model.PlayHands(clip, onHit, handScale);
    }

    //Animation event at the clips hit frame, the hit fires once
    private void HandUseAnimationEvent() {
        FirePendingHit();
    }

    /// <summary>
    /// The field is cleared before the call, so an action that starts another PlayHands inside the
    /// callback keeps its new pending hit.
    /// </summary>
    private void FirePendingHit() {
        var hit = _pendingHit;
        _pendingHit = null;
        hit?.Invoke();
    }

    //Length of the first clip whose name ends in _ and the clip, 1 second when none does
    private float ClipLength(string clip) {
        // Ordinal suffix match; when several clips match, dictionary order picks one.
        foreach (var kvp in _clipLengths) {
            if (kvp.Key.EndsWith("_" + clip, System.StringComparison.Ordinal)) return kvp.Value;
        }
        return 1f;
    }

    /// <summary>
    /// Re-enabling restarts the standing-still clock for calm clips.
    /// </summary>
    private void OnEnable() {
        _stillSince = Time.time;
    }

    /// <summary>
    /// A pending hit fires rather than being dropped, the idle state is forgotten and the spin bone
    /// gets its base pose back.
    /// </summary>
    private void OnDisable() {
        FirePendingHit();
        _inIdle = false;
        ResetSpin();
    }

    //Idle name continued by a separator and a variant, Idle_Calm never counts
    public static bool IsIdleVariant(string clip) {
        // Idle_2 and Idle2 count, as the character after Idle is not a letter; Idle, IdleRun and
        // Idle_Calm do not.
        return clip.Length > IdleTagName.Length
               && clip.StartsWith(IdleTagName, System.StringComparison.OrdinalIgnoreCase)
               && !char.IsLetter(clip[IdleTagName.Length])
               && !IsIdleCalm(clip);
    }

    //Standing still set, Idle_Calm and any variant of it
    public static bool IsIdleCalm(string clip) {
        // calmEnd is 4 + 1 + 4 = 9: Idle_Calm and Idle_Calm_2 match, Idle_Calmer and IdleCalm do
        // not.
        int calmEnd = IdleTagName.Length + 1 + CalmWord.Length;
        return clip.Length >= calmEnd
               && clip.StartsWith(IdleTagName, System.StringComparison.OrdinalIgnoreCase)
               && !char.IsLetter(clip[IdleTagName.Length])
               && string.Compare(clip, IdleTagName.Length + 1, CalmWord, 0, CalmWord.Length, System.StringComparison.OrdinalIgnoreCase) == 0
               && (clip.Length == calmEnd || !char.IsLetter(clip[calmEnd]));
    }

    //Parameter naming how often a clip plays, at 1, 2 is twice, the clip name with Weight on it
    public static string IdleWeightParameter(string clip) {
        // Idle_2 gives Idle_2 Weight; at weight 2 the clip is picked twice as often as one at 1.
        return clip + IdleWeightSuffix;
    }

    //Clip behind a weight parameter, null when the parameter is no idle clips weight
    public static string IdleWeightClip(string parameter) {
        // Idle_2 Weight gives Idle_2, while Speed Weight gives null because Speed is no idle clip.
        if (!parameter.EndsWith(IdleWeightSuffix, System.StringComparison.Ordinal)) return null;
        var clip = parameter.Substring(0, parameter.Length - IdleWeightSuffix.Length);
        return IsIdleVariant(clip) || IsIdleCalm(clip) ? clip : null;
    }

	//Reads the idle clips and how often each plays, a clips weight is its parameter definition, absent is 1
    private void ReadIdleClips() {
        // Weights come from parameter default values, so setting the parameter at run time does
        // not change them.
        var weights = new Dictionary<string, float>();
        foreach (var p in _animator.parameters) {
            if (p.type == AnimatorControllerParameterType.Float && IdleWeightClip(p.name) != null)
                weights[p.name] = p.defaultFloat;
        }
        _idleVariants = FindIdleClips(false, weights, out _idleWeights, out _idleWeightSum);
        _calmClips = FindIdleClips(true, weights, out _calmWeights, out _calmWeightSum);
    }

    /// <summary>
    /// A clip counts only if layer 0 has a state of the same name; repeated names are taken once
    /// and negative weights become 0.
    /// </summary>
    private int[] FindIdleClips(bool calm, Dictionary<string, float> weights, out float[] clipWeights, out float sum) {
        var hashes = new List<int>();
        var clipList = new List<float>();
        sum = 0f;
        foreach (var clip in _animator.runtimeAnimatorController.animationClips) {
            if (calm ? !IsIdleCalm(clip.name) : !IsIdleVariant(clip.name)) continue;
            int hash = Animator.StringToHash(clip.name);
            if (hashes.Contains(hash) || !_animator.HasState(0, hash)) continue;
            float weight = weights.TryGetValue(IdleWeightParameter(clip.name), out var value) ? Mathf.Max(0f, value) : 1f;
            hashes.Add(hash);
            clipList.Add(weight);
            sum += weight;
        }
        clipWeights = clipList.ToArray();
        return hashes.ToArray();
    }

	//Random pick by weight of the clips, -1 when the pick lands past them
    private static int PickIdleClip(float[] weights, float sum) {
        // The sum is floored at 1, so weights below 1 leave room to pick nothing: weights 0.2 and
        // 0.3 give -1 for any pick of 0.5 or more, about half the time; weights 1 and 2 with pick
        // 1.5 give index 1.
        float pick = Random.value * Mathf.Max(1f, sum);
        for (int i = 0; i < weights.Length; i++) {
            if (pick < weights[i]) return i;
            pick -= weights[i];
        }
        return -1;
    }

    /// <summary>
    /// Any of the three idle tags lets the idle logic run.
    /// </summary>
    private static bool IsIdleLike(int tag) {
        return tag == IdleTag || tag == IdleVariantTag || tag == IdleCalmTag;
    }

    /// <summary>
    /// Also updates the shot tracking, so it must run each frame to see shots; true for
    /// WeaponUseHold seconds after a shot.
    /// </summary>
    private bool WeaponInUse() {
        if (_weapon == null) return false;
        if (_weapon.ShotCount != _idleShotCount) {
            _idleShotCount = _weapon.ShotCount;
            _weaponUsedAt = Time.time;
        }
        return Time.time - _weaponUsedAt < WeaponUseHold;
    }

    /// <summary>
    /// False without a locomotion singleton, off the ground, on a ladder, or at ground speed at or
    /// above idleCalmMaxSpeed.
    /// </summary>
    private bool PlayerStill() {
        var locomotion = Singleton<PPRHD_player_locomotion_rb>.Instance;
        return locomotion != null && locomotion.IsRealGrounded && !locomotion.IsOnLadder && locomotion.rbVelnoY < idleCalmMaxSpeed;
    }

    //Runs the weapons Idle animation whenever the player isnt using it, independent of the hands
    private void UpdateIdle() {
        // Without an active Animator and controller nothing is chosen.
        if (_animator == null) _animator = GetComponent<Animator>();
        if (_animator == null || !_animator.isActiveAndEnabled || _animator.runtimeAnimatorController == null) {
            return;
        }
        // Both clip lists are read together, so one null check covers them.
        if (_idleVariants == null) ReadIdleClips();
        if (_idleVariants.Length == 0 && _calmClips.Length == 0) return;

        var state = _animator.GetCurrentAnimatorStateInfo(0);
        bool transition = _animator.IsInTransition(0);
        bool still = PlayerStill();
        bool inUse = WeaponInUse();
        // Busy means hands playing, a spin, a recent shot, a non-idle state, or a transition
        // heading to a non-idle state.
        bool busy = _handsOn || EmoteSpinning || inUse || !IsIdleLike(state.tagHash)
                    || (transition && !IsIdleLike(_animator.GetNextAnimatorStateInfo(0).tagHash));
        // The clock also restarts during Idle_Calm, so the next calm delay counts from its end.
        if (!still || busy || state.tagHash == IdleCalmTag) {
            _stillSince = Time.time;
        }
        //Moving or using the weapon during Idle_Calm blends back to Idle
        if (state.tagHash == IdleCalmTag && !transition) {
            // _idleState is 0 until an Idle state has been seen; the blend lasts idleCalmBreak
            // seconds and starts Idle from its beginning.
            if ((!still || _handsOn || EmoteSpinning || inUse) && _idleState != 0) {
                _animator.CrossFadeInFixedTime(_idleState, idleCalmBreak, 0, 0f);
                return;
            }
        }
        // Nothing is chosen mid-transition.
        if (transition) return;
        // Only the Idle-tagged state picks clips; leaving it clears _inIdle so entering again
        // restarts the variant delay.
        if (state.tagHash != IdleTag) {
            _inIdle = false;
            return;
        }
        _idleState = state.shortNameHash;
        float time = state.normalizedTime;
        // First frame in Idle records the time and schedules a variant, for example 3 to 7 seconds
        // ahead with the default delay.
        if (!_inIdle) {
            _inIdle = true;
            _idleTime = time;
            _idleVariantAt = Time.time + Random.Range(idleVariantDelay.x, idleVariantDelay.y);
            return;
        }
        // A looping clip has looped when the whole part grows, as from 2.97 to 3.02; a one-shot
        // clip counts once it reaches its end.
        bool looped = state.loop ? Mathf.Floor(time) > Mathf.Floor(_idleTime) : time >= 1f;
        _idleTime = time;
        // Clips change only at a loop end, so Idle is not cut mid-cycle.
        if (!looped || _handsOn || EmoteSpinning || inUse) return;

        // Calm clips take priority; a failed chance roll or a pick of -1 restarts the clock, so
        // the whole delay is waited again.
        if (_calmClips.Length != 0 && Time.time - _stillSince >= idleCalmDelay) {
            int calm = Random.value < idleCalmChance ? PickIdleClip(_calmWeights, _calmWeightSum) : -1;
            if (calm >= 0) {
                _inIdle = false;
                _animator.Play(_calmClips[calm], 0, 0f);
                return;
            }
            _stillSince = Time.time;
        }
        // A pick of -1 schedules a new variant time rather than retrying next loop.
        if (_idleVariants.Length == 0 || Time.time < _idleVariantAt) return;
        int variant = PickIdleClip(_idleWeights, _idleWeightSum);
        if (variant < 0) {
            _idleVariantAt = Time.time + Random.Range(idleVariantDelay.x, idleVariantDelay.y);
            return;
        }
        _inIdle = false;
        _animator.Play(_idleVariants[variant], 0, 0f);
    }

    //Emote held while this models weapon is the equipped one
    private bool EmoteHeldHere() {
        // False while another weapon is equipped, even if the emote is held.
        var manager = Singleton<PPRHD_player_weapon_manager>.Instance;
        return manager != null && manager.EmoteHeld && manager.EquippedWeapon == _weapon;
    }

    //A shot within AfterShot seconds or a hands clip keeps the spin from running
    private bool EmoteAllowed() {
        // Also fills the spin settings cache; uses unscaled time to match _shotTime.
        if (_spinSettings == null) _spinSettings = PPRHD_EmoteSpinConfig.For(_weapon.myWeaponType);
        return Time.unscaledTime - _shotTime >= _spinSettings.AfterShot && !_handsOn;
    }

    /// <summary>
    /// Axis and pivot come from parameter default values, read once per model.
    /// </summary>
    private void ReadSpin() {
        _spinRead = true;
        int axis = 1;
        var pivot = Vector3.zero;
        foreach (var param in _animator.parameters) {
            if (param.type != AnimatorControllerParameterType.Float) continue;
            if (param.name == SpinAxisParameter) axis = Mathf.RoundToInt(param.defaultFloat);
            for (int i = 0; i < SpinPivotParameters.Length; i++) {
                if (param.name == SpinPivotParameters[i]) pivot[i] = param.defaultFloat;
            }
        }
        // Axis 0 is x, 2 is z, any other value y, which is also used when the parameter is absent.
        _spinAxis = axis == 2 ? Vector3.forward : axis == 0 ? Vector3.right : Vector3.up;
        // Z is negated into the Z-down read space, so an authored pivot of (0.1, 0, 0.3) becomes
        // (0.1, 0, -0.3).
        _spinPivot = new Vector3(pivot.x, pivot.y, -pivot.z);
    }

    //Sign of the dominant spin axis in the rig space, z mirrored
    private float SpinSign() {
        // The bone axis is taken to world space, then into rig space, and its z flipped; the
        // largest component wins, with y kept on ties. Example: (0.2, -0.9, 0.3) gives -1.
        var worldAxis = _spinBone.rotation * _spinAxis;
        if (_spinRig != null) worldAxis = Quaternion.Inverse(_spinRig.rotation) * worldAxis;
        float x = worldAxis.x, y = worldAxis.y, z = -worldAxis.z;
        float dominant = y;
        if (Mathf.Abs(x) > Mathf.Abs(dominant)) dominant = x;
        if (Mathf.Abs(z) > Mathf.Abs(dominant)) dominant = z;
        return dominant < 0f ? -1f : 1f;
    }

    //Entering spin: fresh start from rest, or a take over from a spin down at the velocity it had
    private void StartSpin() {
        // A fresh start reads settings and sign; a Speed of 0 or less leaves the spin off.
        if (_spinMode == SpinMode.Off) {
            if (!_spinRead) ReadSpin();
            _spinSettings = PPRHD_EmoteSpinConfig.For(_weapon.myWeaponType);
            if (_spinSettings.Speed <= 0f) return;
            _spinSign = SpinSign() * (_spinSettings.Reverse ? -1f : 1f);
            _spinTurns = 0f;
            _spinVelocity = 0f;
        } else {
            // A takeover keeps turns and sign and continues from the current turn rate.
            _spinVelocity = CurrentSpinVelocity();
        }
        // In third person the spin runs at full Speed at once and ends only on a whole turn.
        _spinSteady = ThirdPersonShown();
        if (_spinSteady) _spinVelocity = _spinSettings.Speed;
        _spinMode = SpinMode.Spin;
        _spinLanding = 0f;
        StartSpinSound();
    }

    private static bool ThirdPersonShown() {
        var cam = Singleton<PPRHD_player_camera>.Instance;
        return cam != null && cam.ThirdPerson != null && cam.ThirdPerson.IsActive;
    }

    //Steady spin ends at the next full turn
    private void BeginSteadyLanding() {
        // Open-ended spin turns stay in [0, 1), so turns 0.3 set a landing at 1.
        _spinLanding = Mathf.Floor(_spinTurns) + 1f;
    }

    //Equip flourish: the emote spin at top speed through the requested turns, double barrel adds its own count
    public void PlayEquipSpin(bool doubleBarrel, int minTurns) {
        // Needs a spin bone, weapon and controller; otherwise nothing happens.
        if (_spinBone == null || _weapon == null) return;
        if (_animator == null) _animator = GetComponent<Animator>();
        if (_animator == null || _animator.runtimeAnimatorController == null) return;

        var settings = PPRHD_EmoteSpinConfig.For(_weapon.myWeaponType);
        // A double barrel with DoubleEquipTurns 2 and minTurns 1 spins 2 turns; other weapons spin
        // minTurns.
        int turns = Mathf.Max(doubleBarrel ? settings.DoubleEquipTurns : 0, minTurns);
        if (turns <= 0 || settings.Speed <= 0f) return;

        // Clears any earlier spin, giving the bone its base pose back and stopping its sound.
        ResetSpin();
        if (!_spinRead) ReadSpin();
        _spinSettings = settings;
        _spinSign = SpinSign() * (settings.Reverse ? -1f : 1f);
        // Syncing the shot count keeps an earlier shot from being seen as new and cancelling the
        // flourish.
        _shotCount = _weapon.ShotCount;
        _shotTime = float.NegativeInfinity;
        _spinMode = SpinMode.Spin;
        _spinVelocity = settings.Speed;
        // The landing is an absolute turn count, so turns are not wrapped while it is set.
        _spinLanding = turns;
        // Braking starts early enough to reach the landing: a landing at 2 with a braking distance
        // of 0.6 brakes at 1.4.
        _spinBrakeAt = Mathf.Max(turns - BrakeDistance(settings.Speed), 0f);
        _spinSteady = ThirdPersonShown();
        StartSpinSound();
    }

    private void StartSpinSound() {
        // Returns when this model already sounds or another model owns the sound.
        if (_spinSounding || _spinSoundModel != null) return;
        _spinSoundModel = this;
        _spinSounding = true;
        var options = Options.GameOptions.Instance;
        _spinSoundEpic = options != null && options.EpicSpinSounds;
        var sounds = GameSounds.Instance;
        sounds.PlayOneShot(_spinSoundEpic ? EpicSpinStartSound : SpinStartSound, default);
        // The loop is rebuilt only if the epic option changed since it was made.
        if (_spinLoop.isValid() && _spinLoopEpic != _spinSoundEpic) {
            _spinLoop.release();
            _spinLoop.clearHandle();
        }
        if (!_spinLoop.isValid()) {
            _spinLoop = sounds.CreateInstance(_spinSoundEpic ? EpicSpinLoopSound : SpinLoopSound);
            _spinLoopEpic = _spinSoundEpic;
        }
        _spinLoop.start();
    }

    /// <summary>
    /// A caught stop plays the stop one-shot; ResetSpin passes false, so a forced reset plays no
    /// stop sound.
    /// </summary>
    private void StopSpinSound(bool caught) {
        if (!_spinSounding) return;
        _spinSounding = false;
        if (_spinSoundModel == this) _spinSoundModel = null;
        if (_spinLoop.isValid()) {
            // Unpausing first lets the fade-out run.
            if (_spinLoopPaused) _spinLoop.setPaused(false);
            _spinLoop.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        }
        _spinLoopPaused = false;
        if (caught) GameSounds.Instance.PlayOneShot(_spinSoundEpic ? EpicSpinStopSound : SpinStopSound, default);
    }

    private void BeginLanding() {
        // Duration is distance over mean speed: 0.5 turns left, v 2 and out0 0.5 give 2 × 0.5 /
        // 2.5 = 0.4 seconds.
        float v = _spinVelocity;
        float out0 = LandingSpeed(v);
        float travel = _spinLanding;
        BeginEase(SpinMode.Stop, travel, 2f * Mathf.Max(travel - _spinTurns, 0f) / (v + out0), v, out0);
    }

    /// <summary>
    /// Clears the landing; the floor on duration keeps the ease formulas from dividing by zero.
    /// </summary>
    private void BeginEase(SpinMode mode, float to, float duration, float velocity, float endVelocity = 0f) {
        _spinMode = mode;
        _spinLanding = 0f;
        _easeFrom = _spinTurns;
        _easeTo = to;
        _easeVelocity = velocity;
        _easeEndVelocity = endVelocity;
        _easeTime = 0f;
        _easeDuration = Mathf.Max(duration, 0.0001f);
    }

    /// <summary>
    /// Cubic Hermite curve over s in [0, 1]: s 0 gives _easeFrom and s 1 gives _easeTo, with slopes
    /// set by the start and end rates times the duration.
    /// </summary>
    private float EaseTurns(float s) {
        float s2 = s * s;
        float s3 = s2 * s;
        return (2f * s3 - 3f * s2 + 1f) * _easeFrom
            + (s3 - 2f * s2 + s) * _easeDuration * _easeVelocity
            + (3f * s2 - 2f * s3) * _easeTo
            + (s3 - s2) * _easeDuration * _easeEndVelocity;
    }

    /// <summary>
    /// Time derivative of EaseTurns: s 0 gives _easeVelocity and s 1 gives _easeEndVelocity, so
    /// rates match at both ends.
    /// </summary>
    private float EaseVelocity(float s) {
        float s2 = s * s;
        return ((6f * s2 - 6f * s) * _easeFrom + (6f * s - 6f * s2) * _easeTo) / _easeDuration
            + (3f * s2 - 4f * s + 1f) * _easeVelocity
            + (3f * s2 - 2f * s) * _easeEndVelocity;
    }

    private float SettleTurns(float t) {
        // Damped sine about the landing: at t 0 it is at _easeTo moving at _settleVelocity, then
        // overshoots and decays.
        return _easeTo + _settleVelocity / _settleOmega * Mathf.Exp(-_settleDecay * t) * Mathf.Sin(_settleOmega * t);
    }

    private float SettleVelocity(float t) {
        return _settleVelocity / _settleOmega * Mathf.Exp(-_settleDecay * t)
            * (_settleOmega * Mathf.Cos(_settleOmega * t) - _settleDecay * Mathf.Sin(_settleOmega * t));
    }

    /// <summary>
    /// Stop and Cancel report the ease slope, so a takeover continues from the real rate.
    /// </summary>
    private float CurrentSpinVelocity() {
        switch (_spinMode) {
            case SpinMode.Off: return 0f;
            case SpinMode.Spin: return _spinVelocity;
            case SpinMode.Settle: return SettleVelocity(_settleTime);
            default: return EaseVelocity(_easeTime / _easeDuration);
        }
    }

    /// <summary>
    /// Clamping zeta to 0.05–0.95 keeps the spring underdamped; omega is the damped frequency and
    /// natural the undamped one, so 0.5 and 2 Hz give 12.57 and 14.51.
    /// </summary>
    private void SpringOf(out float zeta, out float omega, out float natural) {
        zeta = Mathf.Clamp(_spinSettings.WobbleDamping, 0.05f, 0.95f);
        omega = 2f * Mathf.PI * Mathf.Max(_spinSettings.WobbleFrequency, 0.01f);
        natural = omega / Mathf.Sqrt(1f - zeta * zeta);
    }

    /// <summary>
    /// Overshoot is in degrees, so 36 gives 0.1 turns; the result is the start rate whose first
    /// settle peak reaches that distance.
    /// </summary>
    private float OvershootSpeed() {
        float radius = Mathf.Max(_spinSettings.Overshoot, 0f) / 360f;
        if (radius <= 0f) return 0f;
        SpringOf(out var zeta, out var omega, out var natural);
        return radius * natural * Mathf.Exp(zeta * Mathf.Acos(zeta) / Mathf.Sqrt(1f - zeta * zeta));
    }

    /// <summary>
    /// The time argument carries the ease's leftover seconds into the spring.
    /// </summary>
    private void BeginSettle(float time) {
        SpringOf(out var zeta, out var omega, out var natural);
        _settleOmega = omega;
        _settleDecay = zeta * natural;
        _settleVelocity = _easeEndVelocity;
        _settleTime = time;
        // Lasts until the envelope falls below 0.0005 turns; it is 0 when it already starts below.
        _settleDuration = Mathf.Log(Mathf.Max(Mathf.Abs(_settleVelocity) / omega / 0.0005f, 1f)) / _settleDecay;
        _spinMode = SpinMode.Settle;
    }

    private float Deceleration(float stopTime) {
        // Turns per second squared that stop full Speed in stopTime, so Speed 3 and 1.5 seconds
        // give 2.
        return _spinSettings.Speed / Mathf.Max(stopTime, 0.0001f);
    }

    /// <summary>
    /// True at full speed or when braking covers at least WeaponUseHold turns; while false the spin
    /// keeps ramping and the check repeats next frame.
    /// </summary>
    private bool CanStop() {
        float v = _spinVelocity;
        return v > 0f && (v >= _spinSettings.Speed * 0.999f || v * v / (2f * Deceleration(_spinSettings.Stop)) >= WeaponUseHold);
    }

    /// <summary>
    /// Lands on the next whole turn past the braking distance: turns 0.4, v 3, out0 0.6 and decel 2
    /// give 0.4 + 2.16, rounded up to 3, over 2 × 2.6 / 3.6 ≈ 1.44 seconds.
    /// </summary>
    private void BeginStop(SpinMode mode, float stopTime, float v) {
        float decel = Deceleration(stopTime);
        float out0 = LandingSpeed(v);
        float to = Mathf.Ceil(_spinTurns + (v * v - out0 * out0) / (2f * decel));
        BeginEase(mode, to, 2f * (to - _spinTurns) / (v + out0), v, out0);
    }

    /// <summary>
    /// Overshoot rate scaled by the share of full speed and capped at 0.75 v, so landing is slower
    /// than entry.
    /// </summary>
    private float LandingSpeed(float v) {
        return Mathf.Min(OvershootSpeed() * Mathf.Clamp01(v / _spinSettings.Speed), 0.75f * v);
    }

    /// <summary>
    /// Turns needed to brake from v to the landing rate at the Stop deceleration.
    /// </summary>
    private float BrakeDistance(float v) {
        float out0 = LandingSpeed(v);
        return (v * v - out0 * out0) / (2f * Deceleration(_spinSettings.Stop));
    }

    /// <summary>
    /// A shot either eases to the nearest whole turn without overshoot or brakes onto one, both
    /// within the Cancel time.
    /// </summary>
    private void BeginShotStop() {
        float v = CurrentSpinVelocity();
        float frac = _spinTurns - Mathf.Floor(_spinTurns);
        // At rest, or slow and at most 0.2 past a whole turn, it returns to the nearest turn:
        // turns 3.15 ease back to 3.
        if (v <= 0.0001f || (v < 0.5f * _spinSettings.Speed && frac <= 0.2f)) {
            BeginEase(SpinMode.Cancel, Mathf.Floor(_spinTurns + 0.5f), _spinSettings.Cancel, v);
        } else {
            BeginStop(SpinMode.Cancel, _spinSettings.Cancel, v);
        }
    }

    //The player letting go lands a steady spin on its next turn or brakes a normal one, a shot cancels the spin
    private void UpdateEmote() {
        // Shot tracking runs even when not spinning, so EmoteAllowed sees recent shots.
        if (_spinBone == null || _weapon == null) return;
        if (_weapon.ShotCount != _shotCount) {
            _shotCount = _weapon.ShotCount;
            _shotTime = Time.unscaledTime;
        }

        bool held = EmoteHeldHere();
        // Not held and not spinning leaves nothing to do.
        if (!held && _spinMode == SpinMode.Off) return;
        if (_animator == null) _animator = GetComponent<Animator>();

        if (EmoteAllowed()) {
            // Held starts or takes over unless a plain spin is already running without a landing;
            // a set landing is taken over so holding again resumes the spin.
            if ((held && (_spinMode != SpinMode.Spin || _spinLanding > 0f))
                && !(_spinSettings.WaitFireRelease && Singleton<PPRHD_player_weapon_manager>.Instance.FireHeld)) {
                StartSpin();
            }
            // Release lands a steady spin on its next turn or brakes a normal one once CanStop
            // allows.
            if (!held && _spinMode == SpinMode.Spin && _spinLanding <= 0f && CanStop()) {
                if (_spinSteady) BeginSteadyLanding();
                else BeginStop(SpinMode.Stop, _spinSettings.Stop, _spinVelocity);
            }
        } else {
            // A shot or hands clip lands a steady spin at its next turn; Spin and Stop are
            // cancelled, while Settle and Cancel run on.
            if (_spinSteady) {
                if (_spinMode == SpinMode.Spin && _spinLanding <= 0f) BeginSteadyLanding();
            } else if (_spinMode == SpinMode.Spin || _spinMode == SpinMode.Stop) {
                BeginShotStop();
            }
        }

        // Uses unscaled time clamped to maximumDeltaTime and becomes 0 while time scale is 0,
        // which freezes the spin; the loop sound pauses in step.
        float dt = Time.timeScale > 0f ? Mathf.Min(Time.unscaledDeltaTime, Time.maximumDeltaTime) : 0f;
        if (_spinSounding && (dt <= 0f) != _spinLoopPaused && _spinLoop.isValid()) {
            _spinLoopPaused = dt <= 0f;
            _spinLoop.setPaused(_spinLoopPaused);
        }
        bool finished = false;
        if (_spinMode == SpinMode.Spin) {
            // Ramps at Speed / RampUp per second, so RampUp 0.5 and Speed 3 add 6 turns per second
            // each second.
            _spinVelocity = _spinSteady ? _spinSettings.Speed : Mathf.MoveTowards(_spinVelocity, _spinSettings.Speed, _spinSettings.Speed / Mathf.Max(_spinSettings.RampUp, 0.0001f) * dt);
            _spinTurns += _spinVelocity * dt;
            if (_spinLanding > 0f) {
                if (_spinSteady) {
                    // A steady landing snaps turns to 0 at the landing, which is the same pose as
                    // a whole turn.
                    if (_spinTurns >= _spinLanding) {
                        StopSpinSound(true);
                        _spinTurns = 0f;
                        finished = true;
                    }
                } else if (_spinTurns >= _spinBrakeAt) {
                    BeginLanding();
                }
            } else {
                // Open-ended spin wraps turns into [0, 1), so SpinTurns reports the cycle
                // fraction.
                _spinTurns -= Mathf.Floor(_spinTurns);
            }
        } else if (_spinMode != SpinMode.Off) {
            if (_spinMode == SpinMode.Settle) {
                _settleTime += dt;
            } else {
                _easeTime += dt;
                if (_easeTime < _easeDuration) {
                    _spinTurns = EaseTurns(_easeTime / _easeDuration);
                } else {
                    // A landing with speed left hands over to the spring; without it the spin is
                    // done.
                    StopSpinSound(true);
                    if (_easeEndVelocity != 0f) BeginSettle(_easeTime - _easeDuration);
                    else finished = true;
                }
            }
            if (_spinMode == SpinMode.Settle) {
                finished = _settleTime >= _settleDuration;
                _spinTurns = SettleTurns(_settleTime);
            }
            // A finished spin writes 0 turns, the same pose as the whole turn it landed on.
            if (finished) _spinTurns = 0f;
        }

        // The last pose is applied before ResetSpin restores the base pose.
        ApplySpin();
        if (finished) ResetSpin();
    }

    //Turns the weapon bone about its pivot on top of the pose the animation gave it
    private void ApplySpin() {
        // Pose detection and pivot math keep the Animator pose as the base under the spin.
        var bone = _spinBone;
        // A pose that differs from what was last written came from the Animator, so it becomes the
        // new base.
        if (!_spinWritten || bone.localPosition != _spinWrittenPosition || bone.localRotation != _spinWrittenRotation) {
            _spinBasePosition = bone.localPosition;
            _spinBaseRotation = bone.localRotation;
        }
        var turn = Quaternion.AngleAxis(_spinSign * _spinTurns * 360f, _spinAxis);
        bone.localRotation = _spinBaseRotation * turn;
        // Offsets by pivot minus the turned pivot, scaled and in the base frame, so the pivot
        // stays put: half a turn about y with pivot (0.1, 0, 0) shifts by (0.2, 0, 0).
        bone.localPosition = _spinBasePosition + _spinBaseRotation * Vector3.Scale(bone.localScale, _spinPivot - turn * _spinPivot);
        _spinWrittenPosition = bone.localPosition;
        _spinWrittenRotation = bone.localRotation;
        _spinWritten = true;
    }

    private void ResetSpin() {
        // The base pose is written back only if the bone still holds the spin pose, so a pose the
        // Animator already set is kept.
        if (_spinWritten && _spinBone != null && _spinBone.localPosition == _spinWrittenPosition && _spinBone.localRotation == _spinWrittenRotation) {
            _spinBone.localPosition = _spinBasePosition;
            _spinBone.localRotation = _spinBaseRotation;
        }
        _spinMode = SpinMode.Off;
        _spinTurns = 0f;
        _spinVelocity = 0f;
        _spinLanding = 0f;
        _spinSteady = false;
        _spinWritten = false;
        StopSpinSound(false);
    }

    /// <summary>
    /// The loop instance is kept between spins, so it is released here.
    /// </summary>
    private void OnDestroy() {
        if (_spinLoop.isValid()) _spinLoop.release();
    }

    /// <summary>
    /// Renderers on layer 0 take the model's layer and cast no shadows; skinned meshes update off
    /// screen.
    /// </summary>
    void Awake() {
        int layer = gameObject.layer;
        foreach (var renderer in GetComponentsInChildren<Renderer>(true)) {
            if (renderer is SkinnedMeshRenderer skin) skin.updateWhenOffscreen = true;
            if (renderer.gameObject.layer == 0) {
                renderer.gameObject.layer = layer;
                renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            }
        }
        var hands = new Dictionary<string, List<Transform>>();
        foreach (var bone in GetComponentsInChildren<Transform>(true)) {
            if (bone.gameObject.layer == 0) bone.gameObject.layer = layer;
            // Bones on layer 0 are moved too, and bones holding the sprite tag are grouped.
            int tag = bone.name.IndexOf(SpriteBoneTag, System.StringComparison.Ordinal);
            if (tag < 0) continue;
            var group = bone.name.Substring(0, tag);
            if (!hands.TryGetValue(group, out var wrappers)) hands[group] = wrappers = new List<Transform>();
            wrappers.Add(bone);
        }
        foreach (var bone in GetComponentsInChildren<Transform>(true)) {
            // If several bones share a name, the last one found is kept.
            if (bone.name == "hand_L") _handL.Bone = bone;
            else if (bone.name == "hand_R") _handR.Bone = bone;
            else if (bone.name == WeaponBone && bone.parent != null && bone.parent.parent != null && bone.parent.parent.parent != null) {
                _spinBone = bone;
                _spinRig = bone.parent.parent.parent;
            }
        }
        // Inactive parents count, and both shot trackers start at the current count so no old shot
        // is seen as new.
        _weapon = GetComponentInParent<PPRHD_WPN_Base>(true);
        if (_weapon != null) {
            _shotCount = _weapon.ShotCount;
            _idleShotCount = _weapon.ShotCount;
        }
        // Dictionary order sets the group indices used by LateUpdate.
        _hands = new Transform[hands.Count][];
        _handNames = new string[hands.Count];
        int n = 0;
        foreach (var kvp in hands) {
            _handNames[n] = kvp.Key;
            _hands[n++] = kvp.Value.ToArray();
        }
    }

    /// <summary>
    /// hand_L matches hand_L and hand_L.x, not hand_Lx.
    /// </summary>
    private static bool OfHand(string group, string hand) {
        return group == hand || group.StartsWith(hand + ".", System.StringComparison.Ordinal);
    }

    /// <summary>
    /// Multiplies the hand bone scale by _handScale while on and restores it when off or back at 1.
    /// </summary>
    private void ScaleHand(ref ScaledHand hand, bool on) {
        if (hand.Bone == null || (!on && !hand.Active)) return;
        var scale = hand.Bone.localScale;
        // If the bone still holds the written scale, the old factor is divided out first so scales
        // don't compound: base 1 and factor 1.2 rewrite 1.2 each frame.
        var decanned = hand.Active && scale == hand.Written ? scale / hand.Factor : scale;
        if (on && _handScale != 1f) {
            hand.Written = decanned * _handScale;
            hand.Factor = _handScale;
            hand.Active = true;
            hand.Bone.localScale = hand.Written;
        } else if (hand.Active) {
            hand.Bone.localScale = decanned;
            hand.Active = false;
        }
    }

    void LateUpdate() {
        // Fallback for clips without a hit event, once the clip length has passed.
        if (_pendingHit != null && Time.time >= _pendingDeadline) FirePendingHit();
        UpdateIdle();
        UpdateEmote();
        int handsTag = 0;
        if (_handsLayer >= 0) {
            // Left and right follow the hands-layer state tag each frame.
            int tag = _animator.GetCurrentAnimatorStateInfo(_handsLayer).tagHash;
            bool left = tag == TagLeft || tag == TagBoth;
            bool right = tag == TagRight || tag == TagBoth;
            if (left || right) {
                _handsTag = tag;
                _handsStarted = true;
            } else if (_handsOn && _handsStarted && !_animator.IsInTransition(_handsLayer)) {
                _animator.SetLayerWeight(_handsLayer, 0f);
                _handsOn = false;
                handsTag = _handsTag;
            }
            // The scale source is read only during hand-tagged states.
            if ((left || right) && _handScaleSource != null) _handScale = _handScaleSource();
            ScaleHand(ref _handL, left);
            ScaleHand(ref _handR, right);
        }
        for (int f = 0; f < _hands.Length; f++) {
            var wrappers = _hands[f];
            //The wrapper scaled up the most, above half, is the one shown
            int wrapper = -1;
            // Scales 0.3, 0.8 and 0.6 show index 1; if all are at or below 0.5 none shows.
            float most = 0.5f;
            for (int i = 0; i < wrappers.Length; i++) {
                float scale = wrappers[i].localScale.x;
                if (scale > most) {
                    most = scale;
                    wrapper = i;
                }
            }
            // Wrappers of the hand just released are hidden, and all are hidden while hands are
            // disabled.
            bool forced = (OfHand(_handNames[f], "hand_L") && (handsTag == TagLeft || handsTag == TagBoth)) ||
                          (OfHand(_handNames[f], "hand_R") && (handsTag == TagRight || handsTag == TagBoth)) ||
                          !HandsEnabled;
            if (forced) wrapper = -1;
            // Scales snap to 1 or 0, so animated scale only selects which wrapper shows.
            for (int i = 0; i < wrappers.Length; i++) wrappers[i].localScale = i == wrapper ? Vector3.one : Vector3.zero;
        }
    }

    /// <summary>
    /// Written is the last scale set, Factor the multiplier in it, Active whether the bone carries
    /// it.
    /// </summary>
    private struct ScaledHand {
        public Transform Bone;
        public Vector3 Written;
        public float Factor;
        public bool Active;
    }

    /// <summary>
    /// Stop brakes after release, Cancel after a shot, Settle runs the spring after an ease with
    /// speed left.
    /// </summary>
    private enum SpinMode {
        Off = 0,
        Spin = 1,
        Stop = 2,
        Settle = 3,
        Cancel = 4,
    }
}
