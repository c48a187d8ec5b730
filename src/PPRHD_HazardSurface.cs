/*
 * Applies a status effect preset to whatever stays in its trigger. For objects tagged as the
 * player, each application waits for a difficulty-scaled delay and needs a clear line to the
 * surface. Player colliders inside are kept in a set: OnTriggerStay adds to it, and OnTriggerExit
 * and FixedUpdate remove from it. When the set empties, the acid burn loop fades out, the delay
 * timer restarts and this hazard leaves the static set behind IsPlayerInFire. Start fills in the
 * preset and creates the delay timer that the later callbacks use.
 */
using System.Collections.Generic;
using Difficulties;
using Extensions;
using UnityEngine;
using UnityTimer;

public class PPRHD_HazardSurface : MonoBehaviour
{
    public bool DelayOnEffect = true;
    public StatusEffectPreset EffectPreset;
    public bool DestroyDestructiblesOnCollision;
    public bool doNothingIfOnFire;

    private PPRHD_Entity_Health _entityHealth;
    private MELDEVO_StatusEffectManager _statusEffectManager;
    private Collider myCollider;
    private const float EffectDelay = 1f;
    private float _lastDelayTickTime = -1f;
    private ManualTimer _delayTimer;
    private FMOD.Studio.EventInstance _burnLoopInstance;
    private const string AcidBurnLoopSound = "event:/SFX/Level/Acid/AcidBurnLoop";
    private const float BurnLoopFadeOutTime = 1f;
    private readonly HashSet<Collider> _playerCollidersInside = new();
    /// <summary>
    /// Shared by all hazard instances: holds the fire-tagged hazards the player is inside now,
    /// added in OnTriggerStay and removed on exit, on emptying or on disable.
    /// </summary>
    private static readonly HashSet<PPRHD_HazardSurface> _firesWithPlayer = new();

    public static bool IsPlayerInFire => _firesWithPlayer.Count > 0 || MELDEVO_FireSpots.IsPlayerInFire;

    private void Start()
    {
        TryGetComponent(out _entityHealth);
        TryGetComponent(out _statusEffectManager);
        myCollider = GetComponent<Collider>();

        if (EffectPreset == null)
        {
            EffectPreset = PPRHD_VFX_tools.Data.lava;
        }

        _delayTimer = new ManualTimer(GetEffectDelay(), false);
    }

    private static float GetEffectDelay()
    {
        var difficulty = DifficultiesService.Instance?.CurrentDifficultyConfig;
        // With a HazardDelayMp of 1.5 the delay is 1.5 seconds; with no difficulty service or
        // config it stays at 1 second.
        return difficulty == null ? EffectDelay : EffectDelay * difficulty.HazardDelayMp;
    }

    private void FixedUpdate()
    {
        if (_playerCollidersInside.Count == 0) return;

        // Drops colliders that were destroyed, disabled or deactivated while inside, so the burn
        // loop and fire flag still end when a collider leaves that way rather than through
        // OnTriggerExit.
        _playerCollidersInside.RemoveWhere(c => c == null || !c.enabled || !c.gameObject.activeInHierarchy);
        if (_playerCollidersInside.Count == 0)
        {
            StopBurnLoop();
            _firesWithPlayer.Remove(this);
            _delayTimer.Restart();
        }
    }

    private void OnDisable()
    {
        // Stops the loop at once instead of handing it to a fade timer; the set of colliders
        // inside is left as it is.
        StopBurnLoop(fade: false);
        _firesWithPlayer.Remove(this);
    }

    private bool IsAcid()
    {
        return EffectPreset && EffectPreset.OverlayStyle == MELDEVO_StatusEffect.OverlayStyle.Toxic;
    }

    private bool IsFire()
    {
        return EffectPreset && EffectPreset.statusEffectTag == "fire";
    }

    private void StartBurnLoop(Component attachTo)
    {
        // The validity check keeps one loop per hazard, although this runs on every stay; only
        // hazards whose preset has the toxic overlay play it.
        if (_burnLoopInstance.isValid() || !enabled || !IsAcid()) return;

        _burnLoopInstance = GameSounds.Instance.CreateInstanceAndAttachToObject(AcidBurnLoopSound, attachTo);
        _burnLoopInstance.start();
    }

    private void StopBurnLoop(bool fade = true)
    {
        if (!_burnLoopInstance.isValid()) return;

        if (!fade)
        {
            _burnLoopInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
            _burnLoopInstance.release();
            _burnLoopInstance.clearHandle();
            return;
        }

        // The handle is copied and the field cleared before the fade, so a new loop can start
        // right away while the old instance fades out on its own.
        var burnLoopInstance = _burnLoopInstance;
        _burnLoopInstance.clearHandle();

        Timer.Register(
            BurnLoopFadeOutTime,
            onComplete: () =>
            {
                if (!burnLoopInstance.isValid()) return;

                burnLoopInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
                burnLoopInstance.release();
            },
            onUpdate: elapsed =>
            {
                if (burnLoopInstance.isValid())
                {
                    // Volume falls linearly over the fade time: at 0.25 s elapsed it is 0.75, at 1
                    // s it is 0.
                    burnLoopInstance.setVolume(1f - Mathf.Clamp01(elapsed / BurnLoopFadeOutTime));
                }
            }
        );
    }

    private void OnTriggerStay(Collider other)
    {
        // Kills any destructible or enemy touching the surface outright with 9999 damage, before
        // the player check below.
        if (DestroyDestructiblesOnCollision)
        {
            if (other.TryGetComponentInParent(out PPRHD_Destructible destructible))
            {
                destructible.Die(new PPRHD_Damage(9999));
            }

            if (other.TryGetComponentInParent(out PPRHD_AI_Health enemy))
            {
                enemy.Die(new PPRHD_Damage(9999));
            }
        }

        if (other.CompareTag("PPRHD_PlayerTag"))
        {
            _playerCollidersInside.Add(other);
            StartBurnLoop(other);
            if (enabled && IsFire())
            {
                _firesWithPlayer.Add(this);
            }

            if (DelayOnEffect)
            {
                // Stamping the physics time lets the delay timer advance at most once per physics
                // step, even when several player colliders report a stay in that step.
                if (!Mathf.Approximately(_lastDelayTickTime, Time.fixedTime))
                {
                    _lastDelayTickTime = Time.fixedTime;
                    _delayTimer.TotalDuration = GetEffectDelay();
                    _delayTimer.Update();
                }
                // Until the delay elapses the stay returns here, so neither the line check nor the
                // effect runs.
                if (!_delayTimer.IsFinished.Value) return;
            }
            // Casts a line from the player's position to the nearest point of this collider;
            // anything on the Default or PPRHD_Dynamic layers in between blocks the effect and
            // restarts the delay.
            var hitInfo =
            EasyRaycastVisualizer3D.Linecast(
                other.transform.position,
                myCollider.ClosestPoint(other.transform.position),
                LayerMask.GetMask("Default", "PPRHD_Dynamic")
            );
            if (hitInfo.collider != null)
            {
                _delayTimer.Restart();
                return;
            }

            // This reads the status manager on the hazard's own object, not the one on the player.
            if (_statusEffectManager && _statusEffectManager.IsStatusEffectRunning("fire") && doNothingIfOnFire)
            {
                _delayTimer.Restart();
                return;
            }

            if (other.GetComponentInParent<MELDEVO_StatusEffectManager>() && enabled)
            {
                other.GetComponentInParent<MELDEVO_StatusEffectManager>().AddStatusEffect(EffectPreset);
            }

            // With DelayOnEffect set, restarting here means the player is hit once per delay
            // period while standing inside.
            _delayTimer.Restart();
        }
        else
        {
            // Non-player objects get the effect on every stay, with no delay and no line check; a
            // status manager on the same object as PPRHD_Player_Health is skipped.
            var statusEffectManager = other.GetComponentInParent<MELDEVO_StatusEffectManager>();
            if (!statusEffectManager || !enabled) return;

            if (statusEffectManager.TryGetComponent(out PPRHD_Player_Health _)) return;

            statusEffectManager.AddStatusEffect(EffectPreset);
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (!other.CompareTag("PPRHD_PlayerTag")) return;

        _playerCollidersInside.Remove(other);
        // Removes the leaving collider and then the dead ones, so the loop stops only once no live
        // player collider is left inside.
        _playerCollidersInside.RemoveWhere(c => c == null || !c.enabled || !c.gameObject.activeInHierarchy);
        if (_playerCollidersInside.Count > 0) return;

        StopBurnLoop();
        _firesWithPlayer.Remove(this);
        _delayTimer.Restart();
    }
}
