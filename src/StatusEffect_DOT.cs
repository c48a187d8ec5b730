/*
 * Deals damage over time to one health component, either on each period or only when the effect
 * expires, and for fire overlays drives how burning looks and sounds. StartStatusEffect deals the
 * first tick and sets up pooled fire particles, a player light, a looping sound and an optional
 * contact-spread timer. UpdateStatusEffect keeps a third-person copy of the player's fire in sync,
 * spreads fire on a timer and plays warning sounds before a delayed tick. StopStatusEffect tears
 * all of this down, with a steam-and-hiss ending when a player's fire is extinguished.
 * OnCarrierDied can spread fire when the carrier dies.
 */
using System.Collections.Generic;
using FMOD.Studio;
using FMODUnity;
using DALDELOR.Scripts.ToolsEngine;
using UI.Navigation;
using UnityEngine;
using UnityTimer;

public class StatusEffect_DOT : MELDEVO_StatusEffect
{
    public PPRHD_Health_Base HealthBase;
    public float Damage = 1;
    public PPRHD_damage_type DamageType = PPRHD_damage_type.Fire;
    public bool DamageOnlyOnExpire;

    /// <summary>
    /// Two warning sounds are spread evenly over the expiry timer; the check is in
    /// UpdateStatusEffect.
    /// </summary>
    private const int ExpireWarningSounds = 2;
    private int _expireWarningsPlayed;

    /// <summary>
    /// The main pooled fire object; it stays null unless a fire-overlay effect starts.
    /// </summary>
    private GameObject fireEffectParticles;

    #region weird code because of shitty unity limits

    private bool _isPlayerFire;
    /// <summary>
    /// A player-only copy of the fire, parented under the third-person body. The anchor it was
    /// spawned on is kept for the removal checks.
    /// </summary>
    private GameObject _thirdPersonFire;
    private Transform _thirdPersonAnchor;
    /// <summary>
    /// True while the main fire's renderers are switched off because the third-person copy is
    /// showing.
    /// </summary>
    private bool _firstPersonFireHidden;
    /// <summary>
    /// Holds exactly the renderers this class switched off, so unhiding never enables one that was
    /// off for another reason.
    /// </summary>
    private List<Renderer> _hiddenFireRenderers;
    private PPRHD_PlayerFireLight _playerFireLight;
    /// <summary>
    /// Created only when the source preset spreads on contact.
    /// </summary>
    private ManualTimer _spreadTimer;               // ticking spread while a carrier is on fire

    #endregion


    public StatusEffect_DOT(PPRHD_Health_Base healthBase)
    {
        HealthBase = healthBase;
    }

    public override void StartStatusEffect()
    {
        base.StartStatusEffect();
        if (SourcePreset != null && SourcePreset.SpreadOnContact)
            _spreadTimer = new ManualTimer(Mathf.Max(0.05f, SourcePreset.ContactSpreadInterval));

        // Deals the first tick at once instead of after a full period, unless damage is held until
        // expiry.
        EffectAppliedOnPeriod();
        if (myOverlayStyle == OverlayStyle.Fire)
        {
            PPRHD_VFX_tools.SpawnParticles(PPRHD_VFX_tools.Data.StatusEffectFireEnd, myManager.CarrierCenter.position, Vector3.up);
            GameSounds.Instance.PlayOneShot(FireDamageSound, myManager.CarrierCenter.position);

            GameObject fireEffect = HealthBase is PPRHD_Player_Health
                ? PPRHD_VFX_tools.Data.FireStatusEffect_Player
                : PPRHD_VFX_tools.Data.FireStatusEffect;

            // Spawned at the origin, then placed below once its parent is known.
            fireEffectParticles = Pool.Instance.Spawn(fireEffect, Vector3.zero, Quaternion.identity, true);
            Transform parent = myManager.PlayerLocomotion ? myManager.PlayerLocomotion.Orientation : null;
            if (HealthBase is PPRHD_Player_Health && parent)
            {
                // The player's fire follows the orientation transform. Its local spot is the
                // carrier centre expressed in that frame, pushed forward by the configured offset.
                Vector3 localOffset = parent.InverseTransformPoint(myManager.CarrierCenter.position) + Vector3.forward * PPRHD_VFX_tools.Data.FireStatusEffect_PlayerForwardOffset;
                fireEffectParticles.transform.parent = parent;
                fireEffectParticles.transform.localPosition = localOffset;
                GameObject lightPrefab = PPRHD_VFX_tools.Data.FireStatusEffect_PlayerLight;
                if (lightPrefab)
                {
                    // The light gets the same parent and offset so it sits with the particles;
                    // StopStatusEffect removes this source again.
                    _playerFireLight = PPRHD_PlayerFireLight.GetOrCreate(lightPrefab, parent, localOffset);
                    _playerFireLight.AddSource();
                }
            }
            else
            {
                fireEffectParticles.transform.parent = myManager.CarrierCenter;
                fireEffectParticles.transform.localPosition = Vector3.zero;
            }
            fireEffectParticles.transform.localRotation = Quaternion.identity;
            ScaleToCarrier(fireEffectParticles.transform);

            // The loop exists only for fire overlays, which is why StopStatusEffect checks the
            // handle before stopping it.
            _fireLoopInstance = GameSounds.Instance.CreateInstanceAndAttachToObject(FireLoopSound, myManager);
            _fireLoopInstance.start();

            // Set last, so third-person syncing in UpdateStatusEffect begins only after the main
            // fire exists.
            _isPlayerFire = HealthBase is PPRHD_Player_Health;
            if (_isPlayerFire)
                SyncThirdPersonFire();
        }
    }

    /// <summary>
    /// Scales the fire only when the first collider's bounds diagonal exceeds 2, and in that case
    /// the clamp always gives 2. A diagonal of 1.5 leaves the fire as it is; 3.4 doubles it. The
    /// factor multiplies the current scale.
    /// </summary>
    private void ScaleToCarrier(Transform fire)
    {
        var colliders = myManager.CarrierColliders;
        if (colliders is { Count: > 0 } && colliders[0].bounds.size.magnitude > 2f)
            fire.localScale *= Mathf.Clamp(colliders[0].bounds.size.magnitude, 1, 2);
    }

    /// <summary>
    /// Called every update while a player fire runs. The anchor is the third-person body middle, or
    /// null when that view is absent. A copy under any other parent is dropped at once and a new
    /// one is spawned on the current anchor. The first-person fire is hidden exactly while an
    /// anchor exists.
    /// </summary>
    private void SyncThirdPersonFire()
    {
        var cameraSystem = Singleton<PPRHD_player_camera>.Instance;
        var thirdPerson = cameraSystem ? cameraSystem.ThirdPerson : null;
        var anchor = thirdPerson ? thirdPerson.ShownBodyMiddle : null;

        if (_thirdPersonFire && _thirdPersonFire.transform.parent != anchor)
            RemoveThirdPersonFire(ThirdPersonFireEnd.Instant);

        if (anchor && !_thirdPersonFire)
        {
            _thirdPersonFire = Pool.Instance.Spawn(PPRHD_VFX_tools.Data.FireStatusEffect, anchor);
            _thirdPersonAnchor = anchor;
            Transform fire = _thirdPersonFire.transform;
            fire.SetLocalPositionAndRotation(Vector3.zero, Quaternion.identity);
            ScaleToCarrier(fire);
            // After carrier scaling, the copy is scaled per axis by the configured third-person
            // vector.
            fire.localScale = Vector3.Scale(fire.localScale, PPRHD_VFX_tools.Data.FireStatusEffect_ThirdPersonScale);
        }

        SetFirstPersonFireHidden(anchor != null);
    }

    /// <summary>
    /// Clears the field before any check, so the copy counts as gone even when it is left alone. A
    /// copy that is destroyed or no longer under its anchor is not touched. Shrink hands the copy
    /// to a timed shrink, Tail detaches its particles before despawning, and Instant despawns at
    /// once. An inactive copy is despawned plainly in every mode.
    /// </summary>
    private void RemoveThirdPersonFire(ThirdPersonFireEnd end)
    {
        GameObject fire = _thirdPersonFire;
        Transform anchor = _thirdPersonAnchor;
        _thirdPersonFire = null;
        if (!fire || fire.transform.parent != anchor) return;

        if (end == ThirdPersonFireEnd.Shrink && fire.activeInHierarchy)
        {
            ShrinkThirdPersonFire(fire, anchor);
            return;
        }
        if (end == ThirdPersonFireEnd.Tail && fire.activeInHierarchy &&
            fire.TryGetComponent(out ParticleDetacher detacher))
        {
            detacher.Detach();
        }

        if (fire.TryGetComponent(out PoolEntry entry))
            entry.Despawn();
    }

    /// <summary>
    /// Scales the copy by 1 − t² over the configured time, so it shrinks slowly at first and then
    /// fast: halfway, t is 0.5 and the scale is 0.75 of the start. The update value is treated as
    /// elapsed seconds, and the 0.01 floor keeps the division finite. Each step and the final
    /// despawn first check that the copy still hangs under the same anchor, so an object reused
    /// elsewhere is left alone.
    /// </summary>
    private static void ShrinkThirdPersonFire(GameObject fire, Transform anchor)
    {
        Transform fireTransform = fire.transform;
        Vector3 startScale = fireTransform.localScale;
        float duration = Mathf.Max(0.01f, PPRHD_VFX_tools.Data.FireStatusEffect_ThirdPersonShrinkTime);
        Timer.Register(duration, Done, progress => {
            if (!fire || fireTransform.parent != anchor) return;
            float t = Mathf.Clamp01(progress / duration);
            fireTransform.localScale = startScale * (1 - t * t);
        });

        void Done()
        {
            if (fire && fireTransform.parent == anchor && fire.TryGetComponent(out PoolEntry entry))
                entry.Despawn();
        }
    }

    /// <summary>
    /// Does nothing when the state is unchanged or when there is no main fire. Hiding walks the
    /// renderers backwards, switching off enabled ones and dropping from the list those already
    /// off; the backward walk keeps RemoveAt from skipping entries. Showing enables only the listed
    /// renderers that still exist, then empties the list.
    /// </summary>
    private void SetFirstPersonFireHidden(bool hidden)
    {
        if (hidden == _firstPersonFireHidden || !fireEffectParticles) return;
        _firstPersonFireHidden = hidden;

        if (hidden)
        {
            _hiddenFireRenderers ??= new List<Renderer>();
            fireEffectParticles.GetComponentsInChildren(true, _hiddenFireRenderers);
            for (int i = _hiddenFireRenderers.Count - 1; i >= 0; i--)
            {
                if (_hiddenFireRenderers[i].enabled)
                    _hiddenFireRenderers[i].enabled = false;
                else
                    _hiddenFireRenderers.RemoveAt(i);
            }
            return;
        }

        foreach (Renderer renderer in _hiddenFireRenderers)
        {
            if (renderer) renderer.enabled = true;
        }
        _hiddenFireRenderers.Clear();
    }

    public override void StopStatusEffect()
    {
        base.StopStatusEffect();
        if (_fireLoopInstance.isValid())
        {
            _fireLoopInstance.stop(STOP_MODE.ALLOWFADEOUT);
            _fireLoopInstance.release();
        }
        // Only an extinguished player fire counts as timed out. That choice selects the light
        // fade, the shrink and the steam ending below.
        bool timedOut = IsExtinguished && HealthBase is PPRHD_Player_Health;
        if (_playerFireLight)
        {
            _playerFireLight.RemoveSource(timedOut);
            _playerFireLight = null;
        }
        // Read before unhiding, because SetFirstPersonFireHidden(false) resets the flag.
        bool hadFirstPersonFire = _firstPersonFireHidden;
        SetFirstPersonFireHidden(false);
        RemoveThirdPersonFire(timedOut
            ? ThirdPersonFireEnd.Shrink
            : ThirdPersonFireEnd.Tail);

        if (fireEffectParticles)
        {
            if (timedOut)
            {
                PlayPlayerExtinguish();
            }
            else
            {
                PPRHD_VFX_tools.SpawnParticles(PPRHD_VFX_tools.Data.StatusEffectFireEnd, myManager.CarrierCenter.position, Vector3.up);
                GameSounds.Instance.PlayOneShot(FireDamageSound, myManager.CarrierCenter.position);
            }

            // A tail is left only on a normal ending where the first-person fire was visible. When
            // it was hidden, the third-person copy already produced its own tail.
            if (!timedOut && !hadFirstPersonFire && fireEffectParticles.TryGetComponent(out ParticleDetacher detacher))
                detacher.Detach();

            // The main fire is despawned in every case, after any detach.
            if (fireEffectParticles.TryGetComponent(out PoolEntry entry))
                entry.Despawn();
        }
    }

    // Camera-space steam mustn't drag detached world particles into the weapon viewport.
    private static void SetSteamFollowsPlayer(GameObject steam, GameObject prefab, bool follows)
    {
        // Both the spawned object and the prefab need a root ParticleSystem; otherwise nothing is
        // changed.
        if (!steam.TryGetComponent(out ParticleSystem root) ||
            !prefab.TryGetComponent(out ParticleSystem source)) return;

        ParticleSystem.MainModule main = root.main;
        ParticleSystem.MainModule source_main = source.main;

        // With follows false, each setting is copied back from the prefab, so a pooled instance
        // last set up for third person returns to the prefab's values. With true, the steam
        // simulates in world space, is capped at 80 particles, has a scaled start size, emits per
        // metre moved and inherits the current velocity.
        main.simulationSpace = follows
            ? ParticleSystemSimulationSpace.World
            : source_main.simulationSpace;
        main.scalingMode = follows
            ? ParticleSystemScalingMode.Shape
            : source_main.scalingMode;
        main.maxParticles = follows
            ? ThirdPersonSteamMaxParticles
            : source_main.maxParticles;
        main.startSize = follows ? Scaled(source_main.startSize, PPRHD_VFX_tools.Data.FireExtinguish_ThirdPersonParticleSize) : source_main.startSize;

        ParticleSystem.EmissionModule emission = root.emission;
        emission.rateOverDistance = follows
            ? new ParticleSystem.MinMaxCurve(PPRHD_VFX_tools.Data.FireExtinguish_ThirdPersonPerMeter)
            : source.emission.rateOverDistance;

        ParticleSystem.InheritVelocityModule inheritance = root.inheritVelocity;
        ParticleSystem.InheritVelocityModule source_inheritance = source.inheritVelocity;
        inheritance.enabled = follows || source_inheritance.enabled;
        inheritance.mode = follows
            ? ParticleSystemInheritVelocityMode.Current
            : source_inheritance.mode;
        inheritance.curve = follows
            ? new ParticleSystem.MinMaxCurve(PPRHD_VFX_tools.Data.FireExtinguish_ThirdPersonInheritVelocity)
            : source_inheritance.curve;
    }

    /// <summary>
    /// Scales both constants and the curve multiplier, so the size grows whatever mode the curve
    /// uses; constants of 0.2 to 0.4 at scale 1.5 become 0.3 to 0.6. The struct is a copy, so the
    /// prefab's curve stays as it was.
    /// </summary>
    private static ParticleSystem.MinMaxCurve Scaled(ParticleSystem.MinMaxCurve curve, float scale)
    {
        curve.constantMin *= scale;
        curve.constantMax *= scale;
        curve.curveMultiplier *= scale;
        return curve;
    }

    private enum ThirdPersonFireEnd
    {
        Instant,
        Tail,
        Shrink
    }

    private void PlayPlayerExtinguish()
    {
        GameObject steam = PPRHD_VFX_tools.Data.FireExtinguish_Player;
        PPRHD_player_camera cameraSystem = Singleton<PPRHD_player_camera>.Instance;
        Camera fpCamera = cameraSystem ? cameraSystem.FPSCamera : null;
        MELDEVO_ThirdPersonView thirdPerson = cameraSystem ? cameraSystem.ThirdPerson : null;
        Transform anchor = thirdPerson ? thirdPerson.ShownBodyMiddle : null;
        // When both exist, the third-person anchor wins over the first-person camera.
        if (steam && anchor)
        {
            // Push it toward the current camera.
            Vector3 awayFromBody = Vector3.zero;
            Camera currentCamera = cameraSystem.Camera;
            if (currentCamera)
                awayFromBody = (currentCamera.transform.position - anchor.position).normalized *
                               PPRHD_VFX_tools.Data.FireExtinguish_ThirdPersonTowardCamera;

            // In third person the steam hangs off the carrier's manager. It is placed at the body
            // middle, moved toward the current camera by the configured distance, and put on layer
            // 0.
            GameObject steamEffect = Pool.Instance.Spawn(steam, myManager.transform, false);
            steamEffect.transform.SetPositionAndRotation(anchor.position + awayFromBody, anchor.rotation);
            steamEffect.transform.localScale *= PPRHD_VFX_tools.Data.FireExtinguish_ThirdPersonScale;
            steamEffect.layer = 0;
            SetSteamFollowsPlayer(steamEffect, steam, true);
            steamEffect.SetActive(true);
        }
        else if (steam && fpCamera)
        {
            // In first person the steam is a child of the FPS camera at a fixed offset and keeps
            // the prefab's layer.
            GameObject steamEffect = Pool.Instance.Spawn(steam, fpCamera.transform, false);
            steamEffect.layer = steam.layer;
            SetSteamFollowsPlayer(steamEffect, steam, false);
            steamEffect.transform.localPosition = PPRHD_VFX_tools.Data.FireExtinguish_PlayerOffset;
            steamEffect.transform.localRotation = Quaternion.identity;
            steamEffect.SetActive(true);
        }

        FMOD.Studio.EventInstance hiss = GameSounds.Instance.CreateInstanceAndAttachToObject(ExtinguishSound, myManager);
        hiss.start();
        // Volume stays at 1 for the hiss time, then falls linearly. With both times at 0.5 s,
        // volume is 1 − 0.5 = 0.5 at 0.75 s, and at 1 s Stop cuts and releases the sound.
        Timer.Register(ExtinguishHissTime + ExtinguishHissFadeTime, Stop, elapsed => {
            if (hiss.isValid()) hiss.setVolume(1 - Mathf.Clamp01((elapsed - ExtinguishHissTime) / ExtinguishHissFadeTime));
        });

        void Stop()
        {
            // The handle may already be invalid, so it is checked before stopping.
            if (!hiss.isValid()) return;
            hiss.stop(STOP_MODE.IMMEDIATE);
            hiss.release();
        }
    }

    #region damage ticks

    public override void EffectAppliedOnPeriod()
    {
        base.EffectAppliedOnPeriod();
        // Only one of the two paths deals damage: every period, or once on expiry.
        if (!DamageOnlyOnExpire) ApplyTickDamage();
    }

    public override void OnExpired()
    {
        base.OnExpired();
        if (DamageOnlyOnExpire) ApplyTickDamage();
    }

    private void ApplyTickDamage()
    {
        // Without a health component, a tick does nothing.
        if (HealthBase)
        {
            if (myOverlayStyle == OverlayStyle.Toxic)
                GameSounds.Instance.PlayOneShot(AcidDamageSound, myManager.CarrierCenter.position);

            // A lethal tick on the player sends the plain Damage, with no damage type, combo or
            // shake.
            if (HealthBase is PPRHD_Player_Health && HealthBase.HealthAmount - Damage <= 0)
            {
                HealthBase.Damage(new PPRHD_Damage(Damage));
            }
            else
            {
                if (HealthBase is PPRHD_AI_Health)
                    Singleton<PPRHD_Game>.Instance.UpdateComboMeter(PPRHD_Combos.FireDot, false, 1, PPRHD_weapon_type.None);

                PPRHD_Damage dotDamage = new PPRHD_Damage(Damage);
                dotDamage.DamageType = DamageType;
                // A tick that would finish a non-player carrier adds a small shake at its centre.
                // With 1 health and Damage 1 the shake plays; with 3 health it does not.
                if (HealthBase.HealthAmount - Damage <= 0)
                    Singleton<PPRHD_player_feedback>.Instance.ShakeSmall(HealthBase.CenterTransform.position);

                HealthBase.Damage(dotDamage);
            }
        }
    }

    #endregion

    public override void OnCarrierDied(PPRHD_Damage damage)
    {
        if (SourcePreset != null && SourcePreset.SpreadOnGibDeath && HealthBase != null)
        {
            // A preset radius of 4 and a first collider whose extents measure 2.2 give 8.8.
            // Extents outside 1 to 3 are clamped.
            float radius = SourcePreset.GibDeathSpreadRadius;
            if (HealthBase.MyColliders != null && HealthBase.MyColliders.Count > 0)
                radius *= Mathf.Clamp(HealthBase.MyColliders[0].bounds.extents.magnitude, 1f, 3f);

            // Enemies queue the spread on themselves. Other carriers burst and spread at once, and
            // only when they were overdamaged.
            if (HealthBase is PPRHD_AI_Health enemy)
                enemy.QueueFireDeathSpread(SourcePreset, radius);
            else if (HealthBase.WasOverdamaged)
                MELDEVO_StatusEffectSpread.FireDeathBurstAndSpread(
                    myManager.CarrierCenter.position, myManager.CarrierColliders, radius, SourcePreset, myManager);
        }

        // The base runs only after the spread above has read the carrier's data.
        base.OnCarrierDied(damage);
    }

    #region soundz

    private const string FireLoopSound = "event:/SFX/Level/Fire/FireLoop";
    private const string FireDamageSound = "event:/SFX/Level/Fire/FireDamage";
    private const string AcidDamageSound = "event:/SFX/Level/Acid/AcidDamage";
    private const string ExtinguishSound = "event:/SFX/Level/Acid/AcidBurnLoop";
    // Slightly prolonged in-player hiss, then a fast tiny fade.
    private const float ExtinguishHissTime = 0.5f;
    private const float ExtinguishHissFadeTime = 0.5f;
    private const int ThirdPersonSteamMaxParticles = 80;
    private FMOD.Studio.EventInstance _fireLoopInstance;

    #endregion


    public override void UpdateStatusEffect()
    {
        base.UpdateStatusEffect();
        // Third-person syncing and spreading both run only while the effect is running.
        if (_isPlayerFire && IsRunning()) SyncThirdPersonFire();

        if (_spreadTimer != null && IsRunning())
        {
            _spreadTimer.Update();
            if (_spreadTimer.IsFinished.Value)
            {
                TrySpreadOnContact();
                // Restarted after each spread, so spreads come one interval apart.
                _spreadTimer.Restart();
            }
        }

        // With two warnings the thresholds are (0+1)/3 and (1+1)/3, so one sound plays at a third
        // of the expiry timer and one at two thirds. The counter lets each play only once.
        if (DamageOnlyOnExpire && EndAuto && IsRunning()
            && _expireWarningsPlayed < ExpireWarningSounds
            && (float)EndStatusTimer.GetProgress() >= (_expireWarningsPlayed + 1f) / (ExpireWarningSounds + 1))
        {
            _expireWarningsPlayed++;
            GameSounds.Instance.PlayOneShot(FireDamageSound, myManager.CarrierCenter.position);
        }
    }

    private void TrySpreadOnContact()
    {
        if (SourcePreset == null || !SourcePreset.SpreadOnContact) return;
        if (HealthBase != null && HealthBase.IsDead) return;  // dead sources don't spread on contact
        if (myManager == null) return;

        Transform center = myManager.CarrierCenter;
        if (center == null) return;

        var cols = myManager.CarrierColliders;
        // The contact radius is the first collider's extents plus the preset gap, or 0.5 plus the
        // gap when there are no colliders; extents of 0.9 and a gap of 0.3 give 1.2.
        float extent = cols != null && cols.Count > 0 ? cols[0].bounds.extents.magnitude : 0.5f;
        float radius = extent + SourcePreset.ContactSpreadGap;

        MELDEVO_StatusEffectSpread.SpreadInRadius(
            center.position, radius, SourcePreset, SourcePreset.SpreadTargetMask, myManager);
    }
}
