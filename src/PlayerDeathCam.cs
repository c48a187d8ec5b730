/*
 * Runs the player's death sequence. Spawn creates a physics body at the render camera and launches
 * it away from the hit, and each LateUpdate shifts the camera root so the render camera rides that
 * tumbling body. Init first finds a killer, builds the collider and rigidbody, and then starts an
 * impact phase that holds time scale at zero while a death image shows two frames. Release ends
 * that phase with shake, on-screen blood and slow motion. After that the slow motion eases back to
 * 1, a screen tint flashes and pulses, and after tumbleTime the camera turns toward the killer.
 * Normal time returns and onFinished fires once duration passes or a skip key is pressed after
 * skipDelay.
 */
using CameraShake;
using UnityEngine;
using UnityEngine.SceneManagement;
using DALDELOR.Scripts.ToolsEngine;

public class PlayerDeathCam : MonoBehaviour {
    private PlayerDeathCamSettings _settings;

    private Controls.IInput _input;
    private StateMachine.IGameStateMachine _gameStateMachine;

    private Transform _cameraRoot;
    private Transform _renderCamera;
    /// <summary>
    /// Invoked once, from UpdateFinish, when the sequence ends.
    /// </summary>
    private System.Action _onFinished;

    /// <summary>
    /// _killer is followed while it is active, and _killerPosition keeps the last seen position, so
    /// the camera still looks there after the killer is disabled or destroyed.
    /// </summary>
    private Transform _killer;
    private Vector3 _killerPosition;
    private bool _hasKiller;
    /// <summary>
    /// The camera root's forward at spawn. It is the look target when there is no killer and the
    /// last fallback for push direction.
    /// </summary>
    private Vector3 _fallbackForward;

    /// <summary>
    /// Carries the camera orientation between frames, so the look-at can slerp from the previous
    /// frame's value.
    /// </summary>
    private Quaternion _rotation;
    private float _roll;

    private bool _inImpact;
    private float _impactTime;
    private bool _tintDone;
    private float _pulseTime;
    private float _time;
    private bool _slowMoDone;
    private bool _finished;

    /// <summary>
    /// Any of these keys ends the sequence early, but only after skipDelay.
    /// </summary>
    private static readonly Controls.GameKey[] SkipKeys = {
        Controls.GameKey.FirePrimary,
        Controls.GameKey.Jump,
        Controls.GameKey.Use,
        Controls.GameKey.Ok,
    };

    /// <summary>
    /// A null damage is replaced with a default instance, so later field reads never hit null. The
    /// body starts at the render camera's position with the root's rotation, so the first frame
    /// shows no jump.
    /// </summary>
    public static PlayerDeathCam Spawn(PlayerDeathCamSettings settings,
                                       Transform cameraRoot, Transform renderCamera,
                                       GameObject player, PPRHD_Damage damage,
                                       Vector3 playerVelocity,
                                       Controls.IInput input,
                                       StateMachine.IGameStateMachine gameStateMachine,
                                       System.Action onFinished) {
        if (damage == null) {
            damage = new PPRHD_Damage();
        }

        GameObject go = new GameObject("PlayerDeathBody");
        SceneManager.MoveGameObjectToScene(go, cameraRoot.gameObject.scene);
        go.layer = LayerMask.NameToLayer("PPRHD_Debris");
        go.transform.SetPositionAndRotation(renderCamera.position, cameraRoot.rotation);

        var deathCam = go.AddComponent<PlayerDeathCam>();
        deathCam.Init(settings, cameraRoot, renderCamera, player, damage, playerVelocity,
                      input, gameStateMachine, onFinished);
        return deathCam;
    }

    private void Init(PlayerDeathCamSettings settings,
                      Transform cameraRoot, Transform renderCamera, GameObject player,
                      PPRHD_Damage damage, Vector3 playerVelocity,
                      Controls.IInput input, StateMachine.IGameStateMachine gameStateMachine,
                      System.Action onFinished) {
        _settings = settings;
        _cameraRoot = cameraRoot;
        _renderCamera = renderCamera;
        _input = input;
        _gameStateMachine = gameStateMachine;
        _onFinished = onFinished;
        _rotation = cameraRoot.rotation;
        _fallbackForward = cameraRoot.forward;
        // Roll magnitude comes from settings, and its sign is chosen once per death with even
        // odds.
        _roll = (Random.value < 0.5f ? -1f : 1f) * settings.roll;

        // Must run before GetPushDirection, which reads _hasKiller and _killerPosition.
        FindKiller(damage, player);

        var mat = new PhysicsMaterial("PlayerDeathBody") {
            dynamicFriction = 0.6f,
            staticFriction = 0.8f,
            bounciness = 0.2f,
            frictionCombine = PhysicsMaterialCombine.Average,
            bounceCombine = PhysicsMaterialCombine.Average,
        };
        var col = gameObject.AddComponent<BoxCollider>();
        col.size = Vector3.one * settings.size;
        col.sharedMaterial = mat;
        // The body spawns inside the player, so it ignores every collider under the player and the
        // camera rig, inactive ones included.
        IgnoreCollisions(col, player);
        IgnoreCollisions(col, cameraRoot.gameObject);

        var rb = gameObject.AddComponent<Rigidbody>();
        rb.mass = settings.mass;
        rb.linearDamping = 0.1f;
        rb.angularDamping = 0.8f;
        rb.interpolation = RigidbodyInterpolation.Interpolate;
        rb.collisionDetectionMode = CollisionDetectionMode.ContinuousSpeculative;

        // push is flat, while launchDirection may tilt upward when a damage point is known.
        var push = GetPushDirection(damage);
        var launchDirection = GetLaunchDirection(damage, push, settings);
        // Blood sprays along -push, back toward where the hit came from.
        PPRHD_VFX_tools.SpawnParticles(PPRHD_VFX_tools.Data.ParticlesBloodHitBig,
                                       player.transform.position, -push);

        // Mass is floored at 0.01 so the division below cannot blow up. With no rigidbody, 1 is
        // used.
        float playerMass = player.TryGetComponent<Rigidbody>(out var playerRb)
                               ? Mathf.Max(0.01f, playerRb.mass)
                               : 1f;
        // Example: HitForce 20, mass 2, attackImpulse 0.5 gives 5.
        float attackSpeed = damage.HitForce / playerMass * settings.attackImpulse;
        // DamageAmount 10 or less gives hitPush, 60 or more gives 2×hitPush, and 35 gives
        // 1.5×hitPush. The larger of the two speeds wins.
        float hitSpeed = settings.hitPush * Mathf.Lerp(1f, 2f, Mathf.InverseLerp(10f, 60f, damage.DamageAmount));
        float pushSpeed = Mathf.Max(attackSpeed, hitSpeed);

        // The player's velocity is clamped first, and the sum is clamped again, so the launch
        // never exceeds maxSpeed.
        var speed = Vector3.ClampMagnitude(playerVelocity, settings.maxSpeed)
                    + launchDirection * pushSpeed
                    + Vector3.up * settings.upPush;
        rb.linearVelocity = Vector3.ClampMagnitude(speed, settings.maxSpeed);

        // Goes from 1 to 2 as pushSpeed nears maxSpeed. Lerp clamps t, so anything faster stays at
        // 2.
        float spinScale = Mathf.Lerp(1f, 2f, pushSpeed / Mathf.Max(0.01f, settings.maxSpeed));
        // Raises Unity's angular velocity cap so spins up to 4×spin are not clipped.
        rb.maxAngularVelocity = Mathf.Max(rb.maxAngularVelocity, settings.spin * 4f);
        // Spins about the horizontal axis perpendicular to push, so the body tips over along the
        // push, plus a random wobble of up to half the spin.
        rb.angularVelocity = Vector3.Cross(Vector3.up, push) * (settings.spin * spinScale)
                             + Random.insideUnitSphere * (settings.spin * 0.5f);

        _tintDone = Singleton<PPRHD_UI>.Instance == null; // без UI Update не крутится

        StartImpact();
    }

    private void StartImpact() {
        _inImpact = _settings.impactFirstTime + _settings.impactSecondTime > 0f;
        if (!_inImpact) {
            Release(); // фазы нет — сразу тряска/кровь + slowmo
            return;
        }

        var ui = Singleton<MELDEVO_UI_DeathImage>.Instance;
        if (ui != null) {
            ui.PickSprite();
        }
        // Applies the zero time scale and the first frame on the spawn frame itself.
        UpdateImpact(0f);
    }

    /// <summary>
    /// Advanced with unscaled time, since scaled time is frozen. Example: with first 0.1 and second
    /// 0.2, time 0.05 shows frame one, 0.15 shows frame two, and 0.3 releases.
    /// </summary>
    private void UpdateImpact(float deltaTime) {
        _impactTime += deltaTime;
        if (_impactTime >= _settings.impactFirstTime + _settings.impactSecondTime) {
            Release();
            return;
        }

        // Re-applied every impact frame, so time stays frozen for the whole phase.
        _gameStateMachine.ChangeTimeScale(0f, false);

        var ui = Singleton<MELDEVO_UI_DeathImage>.Instance;
        if (ui == null) {
            return;
        }
        if (_impactTime < _settings.impactFirstTime) {
            ui.ShowFrame(_settings.impactFirstBackground, _settings.impactFirstPicture);
        } else {
            ui.ShowFrame(_settings.impactSecondBackground, _settings.impactSecondPicture);
        }
    }

    /// <summary>
    /// _time is still 0 here, so UpdateSlowMo later lerps from slowMoScale back to 1. UpdateTint
    /// runs now so the flash appears on the release frame.
    /// </summary>
    private void Release() {
        _inImpact = false;

        var ui = Singleton<MELDEVO_UI_DeathImage>.Instance;
        if (ui != null) {
            ui.Hide();
        }
        _gameStateMachine.ChangeTimeScale(_settings.slowMoScale, false);
        UpdateTint();
        Shake(_settings);
        DrawBlood(_settings);
    }

    private static void DrawBlood(PlayerDeathCamSettings settings) {
        var feedback = Singleton<PPRHD_player_feedback>.Instance;
        if (feedback == null || settings.bloodMax <= 0) {
            return;
        }

        // The integer Random.Range excludes its max, hence +1. Example: min 2 and max 4 give 2, 3
        // or 4. A negative min is treated as 0.
        int count = Random.Range(Mathf.Max(0, settings.bloodMin), settings.bloodMax + 1);
        feedback.DrawBloodOnScreen(count, settings.bloodColor);
    }

    private static void Shake(PlayerDeathCamSettings settings) {
        if (CameraShaker.Instance == null) {
            return;
        }

        // Rotation-only bounce. The multiplier damps the z axis to 0.7.
        var bounce = new BounceShake.Params {
            positionStrength = 0f,
            rotationStrength = settings.shakeKick,
            axesMultiplier = new Displacement(Vector3.zero, new Vector3(1f, 1f, 0.7f)),
            freq = settings.shakeFreq,
            numBounces = settings.shakeBounces,
        };
        // The kick always has -1 on x, with random y and z in ±0.6.
        var direction = new Displacement(Vector3.zero, new Vector3(-1f, Random.Range(-0.6f, 0.6f), Random.Range(-0.6f, 0.6f)));

        CameraShaker.Shake(new BounceShake(bounce, direction));
        if (settings.shakeRumble > 0f) {
            CameraShaker.Presets.Explosion3D(settings.shakeRumble, settings.shakeRumbleTime);
        }
    }

    private void FindKiller(PPRHD_Damage damage, GameObject player) {
        var attacker = damage.Attacker;
        // Self-damage, or damage flagged as from the player, leaves no killer.
        if (attacker == null || attacker == player || damage.AttackerIsPlayer) {
            return;
        }

        var ai = attacker.GetComponentInParent<AI.Agents.AIAgent>();
        // If the attacker belongs to an AI agent, the agent's CenterTransform is tracked instead
        // of the hit object.
        _killer = ai != null ? ai.CenterTransform : attacker.transform;
        _killerPosition = _killer.position;
        _hasKiller = true;
    }

    /// <summary>
    /// A zero vector means "unset" for both damage fields. The priority is damage point, then
    /// killer, then hit direction, then backward. The result is flattened, and a nearly vertical
    /// source, such as a point right below, falls back to -FlatForward.
    /// </summary>
    private Vector3 GetPushDirection(PPRHD_Damage damage) {
        Vector3 position = transform.position;
        Vector3 direction;
        if (damage.PositionOfGettingDamage != Vector3.zero) {
            direction = position - damage.PositionOfGettingDamage;
        } else if (_hasKiller) {
            direction = position - _killerPosition;
        } else if (damage.HitDirection != Vector3.zero) {
            direction = damage.HitDirection;
        } else {
            direction = -_fallbackForward;
        }

        direction.y = 0f;
        if (direction.sqrMagnitude <= 0.0001f) {
            return -FlatForward();
        }

        return direction.normalized;
    }

    /// <summary>
    /// Only a known damage point adds lift: y is raised to at least explosionMinUp before
    /// normalizing. Example: flight (1,0,0) with minUp 0.5 becomes about (0.894, 0.447, 0).
    /// </summary>
    private Vector3 GetLaunchDirection(PPRHD_Damage damage, Vector3 flatPush, PlayerDeathCamSettings settings) {
        if (damage.PositionOfGettingDamage == Vector3.zero) {
            return flatPush;
        }

        var direction = transform.position - damage.PositionOfGettingDamage;
        var flight = direction.sqrMagnitude > 0.0001f ? direction.normalized : flatPush;
        flight.y = Mathf.Max(flight.y, settings.explosionMinUp);
        return flight.normalized;
    }

    private Vector3 FlatForward() {
        var forward = _fallbackForward;
        forward.y = 0f;
        // If the spawn forward was nearly vertical, world forward is used.
        return forward.sqrMagnitude > 0.0001f ? forward.normalized : Vector3.forward;
    }

    private static void IgnoreCollisions(Collider body, GameObject root) {
        foreach (var collider in root.GetComponentsInChildren<Collider>(true)) {
            Physics.IgnoreCollision(body, collider);
        }
    }

    /// <summary>
    /// During impact the camera follows with zero delta. _time is still 0, so it copies the body's
    /// rotation.
    /// </summary>
    private void LateUpdate() {
        if (_inImpact) {
            UpdateImpact(Time.unscaledDeltaTime);
            UpdateCamera(0f);
            return;
        }

        // While paused, _time stops, so the timeline, the tint phases and the finish all wait.
        // Slow motion does not stretch the timeline, because it advances on unscaled time.
        bool paused = Time.timeScale <= 0f;
        if (paused) {
            _lastPausedFrame = Time.frameCount;
        }

        float deltaTime = paused ? 0f : Time.unscaledDeltaTime;
        _time += deltaTime;

        UpdateSlowMo();
        UpdateTint();
        UpdateCamera(deltaTime);

        if (!paused) {
            UpdateFinish();
        }
    }

    /// <summary>
    /// Example: scale 0.2 with restore 1 s gives 0.6 at 0.5 s. A restore of 0 or less snaps
    /// straight to 1.
    /// </summary>
    private void UpdateSlowMo() {
        if (_slowMoDone) {
            return;
        }

        float t = _settings.slowMoRestore > 0f ? Mathf.Clamp01(_time / _settings.slowMoRestore) : 1f;
        _gameStateMachine.ChangeTimeScale(Mathf.Lerp(_settings.slowMoScale, 1f, t), false);
        _slowMoDone = t >= 1f;
    }

    /// <summary>
    /// Phases: the flash colour is held for flashHold, then eased into the tint over flashTime,
    /// then the tint pulses while fading out.
    /// </summary>
    private void UpdateTint() {
        if (_tintDone) {
            return;
        }

        var ui = Singleton<PPRHD_UI>.Instance;
        if (ui == null) {
            _tintDone = true;
            return;
        }

        Color color;
        float fade = 0f;

        if (_time < _settings.flashHold) {
            color = _settings.flashColor;
        } else if (_time < _settings.flashHold + _settings.flashTime) {
            float t = (_time - _settings.flashHold) / _settings.flashTime;
            // Ease-out: t 0.5 maps to 0.75 of the way to the tint.
            color = Color.Lerp(_settings.flashColor, _settings.tintColor, 1f - (1f - t) * (1f - t));
        } else {
            // Fade is measured from tintHold, not from the end of the flash, so it can already be
            // partway through when this branch begins.
            fade = _settings.tintFade > 0f
                       ? Mathf.Clamp01((_time - _settings.tintHold) / _settings.tintFade)
                       : (_time >= _settings.tintHold ? 1f : 0f);

            _pulseTime += Time.unscaledDeltaTime;
            // The cosine maps to 0..1 and is squared, so the pulse dwells near pulseMinAlpha.
            // Alpha swings between pulseMinAlpha and the tint's own alpha, times (1 - fade).
            float pulse = 0.5f + 0.5f * Mathf.Cos(_pulseTime * _settings.pulseRate * 2f * Mathf.PI);
            pulse *= pulse;

            color = _settings.tintColor;
            color.a = Mathf.Lerp(_settings.pulseMinAlpha, _settings.tintColor.a, pulse) * (1f - fade);
        }

        ui.SetTint(color);
        _tintDone = fade >= 1f; // дальше здесь делать нечего — Redraw на каждый кадр ни к чему
    }

    private void UpdateCamera(float deltaTime) {
        // Unity's null check also covers a destroyed killer.
        if (_killer != null && _killer.gameObject.activeInHierarchy) {
            _killerPosition = _killer.position;
        }

        var cameraPosition = transform.position;
        if (_time < _settings.tumbleTime) {
            _rotation = transform.rotation; // смотрит, куда лежит
        } else {
            // After the tumble, the camera looks at the killer if there is one; otherwise it looks
            // along the spawn forward.
            var toKiller = _hasKiller
                               ? _killerPosition - cameraPosition
                               : _fallbackForward;

            if (toKiller.sqrMagnitude > 0.0001f) {
                var target = Quaternion.LookRotation(toKiller, Vector3.up) * Quaternion.Euler(0f, 0f, _roll);
                // gaze ramps 0→1 over lookBlendIn so the turn starts gently. 1 - exp(-k·gaze·dt)
                // keeps the smoothing frame-rate independent. Example: k 5, gaze 1 and dt 0.016
                // move about 7.7% per frame. A zero dt, as during impact, holds the rotation.
                float gaze = _settings.lookBlendIn > 0f
                                 ? Mathf.Clamp01((_time - _settings.tumbleTime) / _settings.lookBlendIn)
                                 : 1f;
                _rotation = Quaternion.Slerp(_rotation, target,
                                             1f - Mathf.Exp(-_settings.lookSharpness * gaze * deltaTime));
            }
        }

        _cameraRoot.rotation = _rotation;
        // Shifts the root by the render camera's offset from the body, which puts the render
        // camera at the body's centre.
        _cameraRoot.position += cameraPosition - _renderCamera.position;
    }

    /// <summary>
    /// Checked only while unpaused. Setting _slowMoDone stops UpdateSlowMo from overriding the
    /// restored time scale of 1.
    /// </summary>
    private void UpdateFinish() {
        if (_finished) {
            return;
        }

        if (_time < _settings.duration && !IsSkipPressed()) {
            return;
        }

        _finished = true;
        _slowMoDone = true;
        _gameStateMachine.ChangeTimeScale(1f, false);
        _onFinished?.Invoke();
    }

    private bool IsSkipPressed() {
        // With no input, the sequence can only end by duration.
        if (_time < _settings.skipDelay || _input == null) {
            return false;
        }
        // Input is ignored on the last paused frame and on the frame right after it.
        if (Time.frameCount <= _lastPausedFrame + 1) {
            return false;
        }

        foreach (var key in SkipKeys) {
            if (_input.GetKeyDownIgnoringCategory(key)) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// -1 means no pause has been seen yet, so only frame 0 is blocked.
    /// </summary>
    private int _lastPausedFrame = -1;
}
