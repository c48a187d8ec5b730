/*
 * Runs a ranged attack for an AI agent. When an attack series starts it can show a telegraph at
 * each fire-point locator, and when the animation's AttackAction event arrives it either fires at
 * once or holds the animation until the telegraph ends and then fires. Firing walks every locator,
 * pulls the fire point back from walls, builds the aim directions, can lead a moving target and
 * adds random spread before spawning a straight projectile, a hitscan ray, a thrown rigidbody or a
 * subclass hook. The telegraph fields are shared by OnSeriesStarted, the telegraph coroutine,
 * AttackAction and ReleaseHeldShot, and StopTelegraph resets them on exit and death.
 */
using Assets.Scripts.Utils;
using Extensions;
using FMODUnity;
using Rewired.Utils.Interfaces;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DALDELOR.Scripts.Weapons;

public class RangeAttackState : AI.States.AttackState {
    /// <summary>
    /// Values are explicit, so a serialized setting keeps the numbers here rather than the
    /// declaration order.
    /// </summary>
    public enum AIRangeAttackType {
        ProjectileDirect = 10,
        Hitscan = 30,
        ProjectilePorabola = 20,
        Custom = 9999
    }

    [Header("Range")]
    public float DamageAmount = 10f;
    /// <summary>
    /// IsTriggered refuses to attack while the target is this close or closer; zero or less turns
    /// the check off.
    /// </summary>
    public float NoAttackDistance = 5f;
    /// <summary>
    /// Shots per aim direction per locator, so one fire totals locators × directions × this value,
    /// e.g. 2 × 4 × 3 = 24.
    /// </summary>
    public int ShotsAmountPerOneFire = 1;
    /// <summary>
    /// Degrees of random spread, split evenly either side: x is yaw and y is pitch, so (10, 4)
    /// gives yaw in [-5, 5] and pitch in [-2, 2].
    /// </summary>
    public Vector2 spreadAngles = new Vector2(0f, 0f);
    /// <summary>
    /// Used only when manyDirections is set; gridDirections chooses the overload of
    /// GetRadialDirections, and only the non-grid one receives the agent's rotation and
    /// angleLimitForDirections.
    /// </summary>
    public int directionsAmount = 4;
    public bool gridDirections = true;
    public float angleLimitForDirections = 360f;
    /// <summary>
    /// Hitscan impulse on rigidbodies and the force passed in hitscan damage; the player always
    /// gets zero force.
    /// </summary>
    public float HitForce = 1f;
    public float DecalAndParticleScale = 1f;
    public bool RetireIfHurt = true;
    /// <summary>
    /// Copied onto spawned projectiles only when UseOppositeForce is set.
    /// </summary>
    public float OppositeForce = -1f;
    public float OppositeForceTime = 0.1f;
    /// <summary>
    /// Distance kept between a pulled-back fire point and the obstacle it would otherwise sit
    /// inside.
    /// </summary>
    public float FirePointWallOffset = 0.3f;
    public float ProjectileSpeed = 10f;
    /// <summary>
    /// Launch angle in degrees, used both for the parabola throw and for its flight-time
    /// prediction.
    /// </summary>
    public float ProjectileAngle = 45f;
    /// <summary>
    /// Blend weight from raw aim toward predicted aim; direct shots add a random -0.2 to 0.1, so
    /// 0.7 becomes 0.5 to 0.8, and zero or less turns direct prediction off.
    /// </summary>
    public float projectilePredictionAccuracy = 0.7f;
    /// <summary>
    /// -1 takes Aggro.Projectile1 when that is set; zero or more indexes Aggro.projectiles; other
    /// negative values leave the projectile unassigned.
    /// </summary>
    public int projectileNumber = -1;
    /// <summary>
    /// A positive value caps how many entries Agent._projectiles may hold before this attack is
    /// refused; zero or less means no cap.
    /// </summary>
    public int ProjectileLimit = -1;
    /// <summary>
    /// Each name is searched recursively under the agent; empty names are skipped, and a failed
    /// search adds a null entry.
    /// </summary>
    public List<string> firePointLocatorNames = new List<string> {
        "AI_FirePointLocator_1",
    };

    [Header("Shot Telegraph")]
    public bool shotTelegraph = true;
    public float shotTelegraphTime = 0.4f;
    public float shotTelegraphSize = 1f;
    public Color shotTelegraphColor = Color.white;

    /// <summary>
    /// May contain null entries, and muzzles and telegraphs are added only for non-null locators,
    /// so indices in these lists do not line up.
    /// </summary>
    private List<Transform> _firepointLocators = new();
    private List<ParticleSystem> _muzzleObjects = new();
    private readonly List<MELDEVO_AI_ShotTelegraph> _telegraphs = new();

    // Parameters used to "hold" the shot, pausing when the apex of the attack animation is reached
    private static readonly List<AnimatorClipInfo> ClipInfoBuffer = new();
    /// <summary>
    /// Static cache shared by all instances, keyed by clip; -1 marks a clip found to have no
    /// AttackAction event.
    /// </summary>
    private static readonly Dictionary<EntityId, float> AttackEventTimes = new();
    /// <summary>
    /// When less telegraph time than this remains, the shot fires without holding; it is also the
    /// shortest telegraph replayed after a hold.
    /// </summary>
    private const float MIN_SHOT_HOLD_TIME = 0.03f;
    /// <summary>
    /// True from series start until AttackAction consumes it or StopTelegraph clears it; only while
    /// it is set can a shot be held.
    /// </summary>
    private bool _isTelegraphPending;
    private float _telegraphEndTime;
    private float _heldShotReleaseTime;
    private Coroutine _telegraphCoroutine;
    private Coroutine _heldShotCoroutine;

    private float ScaledProjectileSpeed => ProjectileSpeed * Agent.Modifiers.ProjectileSpeedMp;

    /// <summary>
    /// projectileNumber -1 keeps the current projectile when Projectile1 is unset, and an index
    /// replaces it regardless of the first branch.
    /// </summary>
    public override void Construct(AI.Agents.AIAgent agent) {
        base.Construct(agent);
        if (projectileNumber == -1) {
            if (Agent.Aggro.Projectile1)
                projectile = Agent.Aggro.Projectile1;
        }
        if (projectileNumber > -1) {
            projectile = Agent.Aggro.projectiles[projectileNumber];
        }
    }

    /// <summary>
    /// Locators are resolved once here and must exist before CreateTelegraphs, which attaches
    /// telegraphs to them.
    /// </summary>
    public override void OnAgentStart() {
        base.OnAgentStart();

        if (firePointLocatorNames.Count > 0) {
            foreach (string str in firePointLocatorNames) {
                if (str != "")
                    _firepointLocators.Add(PPRHD_static_tools.FindChildRecursively(Agent.transform, str));
            }
        }
        // GetComponentInChildren can yield null, which is still appended; FireShot plays muzzles
        // with a null-conditional call.
        foreach (Transform firepointLocator in _firepointLocators)
            if (firepointLocator)
                _muzzleObjects.Add(firepointLocator.transform.GetComponentInChildren<ParticleSystem>());

        CreateTelegraphs();
    }

    private void CreateTelegraphs() {
        // With telegraphs off or no prefab, _telegraphs stays empty, OnSeriesStarted skips all
        // telegraph work and every AttackAction fires at once.
        if (!shotTelegraph)
            return;

        MELDEVO_AI_ShotTelegraph prefab = PPRHD_VFX_tools.Data.ShotTelegraph;
        if (prefab == null)
            return;

        // Reuse existing pooled objects from other enemies rather than creating a new one
        foreach (Transform firepointLocator in _firepointLocators) {
            if (firepointLocator)
                _telegraphs.Add(MELDEVO_AI_ShotTelegraph.GetOrCreate(prefab, firepointLocator));
        }
    }

    /// <summary>
    /// Telegraph time is divided by tempo, so 0.4 s at tempo 2 lasts 0.2 s; the end time set here
    /// is provisional and the coroutine recomputes it.
    /// </summary>
    protected override void OnSeriesStarted(float tempo) {
        base.OnSeriesStarted(tempo);

        if (_telegraphs.Count == 0)
            return;

        float duration = shotTelegraphTime / tempo;

        // Start the telegraph and shot release next frame, after the attack animation has been applied,
        // so the attack clip's progress can be used to calculate when the shot is fired
        _isTelegraphPending = true;
        _telegraphEndTime = Time.time + duration;
        _telegraphCoroutine = Agent.StartCoroutine(TelegraphCoroutine(duration));
    }

    /// <summary>
    /// After one frame there are three cases. If AttackAction already held the shot, the telegraph
    /// is shortened to end at the release time. If still pending, a hold time stretches it to meet
    /// the animation event: duration 0.4 with the event 0.6 s away gives hold 0.2 and an end 0.6 s
    /// from now. Otherwise no telegraph is shown.
    /// </summary>
    private IEnumerator TelegraphCoroutine(float duration) {
        // Wait a frame to let the attack animation proceed one frame, in case it immediately
        // transitions in rather than already being active
        yield return null;
        // Cleared here because the coroutine cannot be interrupted by StopTelegraph past this
        // point anyway, and a stale handle must not be stopped later.
        _telegraphCoroutine = null;

        float holdTime = 0f;
        if (_heldShotCoroutine != null) {
            // Attack animation already reached the shot, reset the telegraph to end when the shot is released
            duration = Mathf.Max(_heldShotReleaseTime - Time.time, MIN_SHOT_HOLD_TIME);
        } else if (_isTelegraphPending) {
            // Calculate how long until the attack event is reached to decide a hold time to match it
            if (TryGetTimeToAttackAction(out float timeToShot) && timeToShot > duration) {
                holdTime = timeToShot - duration;
            }
            _telegraphEndTime = Time.time + holdTime + duration;
        } else {
            yield break;
        }

        foreach (MELDEVO_AI_ShotTelegraph telegraph in _telegraphs) {
            if (telegraph)
                telegraph.Play(shotTelegraphColor, shotTelegraphSize, holdTime, duration);
        }
    }

    /// <summary>
    /// Returns the seconds until the AttackAction event from the first layer that has one still
    /// ahead. Example: event at 0.5 s in a 1 s clip, normalizedTime 0.2 puts playback at 0.2 s,
    /// leaving 0.3 s at speed 1 or 0.2 s at speed 1.5. An event already passed gives a negative
    /// time, and that layer is skipped.
    /// </summary>
    private bool TryGetTimeToAttackAction(out float timeToShot) {
        timeToShot = 0f;

        Animator animator = Animator;
        if (!animator)
            return false;

        for (int layer = 0; layer < animator.layerCount; layer++) {
            // When transitioning, use the next state and its clips rather than the current ones
            bool isTransitioning = animator.IsInTransition(layer);
            AnimatorStateInfo stateInfo = isTransitioning
                ? animator.GetNextAnimatorStateInfo(layer)
                : animator.GetCurrentAnimatorStateInfo(layer);
            // The static buffer is reused on every call to avoid allocating, so its contents are
            // only valid until the next fill.
            if (isTransitioning)
                animator.GetNextAnimatorClipInfo(layer, ClipInfoBuffer);
            else
                animator.GetCurrentAnimatorClipInfo(layer, ClipInfoBuffer);

            // Choose the weighted-most clip to calculate the timing from (typically just one clip, but blend trees may have more)
            AnimationClip bestClip = null;
            // Starting at zero means clips with zero weight are never chosen, and on equal weights
            // the first clip is kept.
            float bestClipWeight = 0f;
            float bestEventTime = 0f;
            foreach (AnimatorClipInfo clipInfo in ClipInfoBuffer) {
                // Skip lighter clips and clips without an AttackAction event
                if (clipInfo.weight <= bestClipWeight || !TryGetAttackEventTime(clipInfo.clip, out float eventTime))
                    continue;

                bestClip = clipInfo.clip;
                bestClipWeight = clipInfo.weight;
                bestEventTime = eventTime;
            }
            if (bestClip == null)
                continue;

            // Calculate the effective playback speed
            float effectiveSpeed = Mathf.Abs(stateInfo.speed * stateInfo.speedMultiplier) * animator.speed;
            if (effectiveSpeed < 0.0001f)
                continue;

            // If the event time is ahead (in progress) of the current progress, the shot is upcoming
            float remainingTime = (bestEventTime - (stateInfo.normalizedTime * bestClip.length)) / effectiveSpeed;
            if (remainingTime >= 0f) {
                timeToShot = remainingTime;
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Finds the first AttackAction event in the clip and caches the result, including a miss as
    /// -1; a null clip returns false without touching the cache.
    /// </summary>
    private static bool TryGetAttackEventTime(AnimationClip clip, out float time) {
        // If the clip doesn't exist or have an AttackAction event, don't hold
        if (clip == null) {
            time = -1f;
            return false;
        }

        // Use a cached value if one exists, otherwise search for an event and store the result
        // (even if nothing is found, in which case the cached value will be -1 and return false)
        EntityId id = clip.GetEntityId();
        if (!AttackEventTimes.TryGetValue(id, out time)) {
            time = -1f;
            foreach (AnimationEvent clipEvent in clip.events) {
                if (clipEvent.functionName != "AttackAction")
                    continue;

                time = clipEvent.time;
                break;
            }
            AttackEventTimes[id] = time;
        }

        return time >= 0f;
    }

    /// <summary>
    /// ReleaseAttack runs before the cancel check so the held animation resumes even when the shot
    /// is dropped.
    /// </summary>
    private IEnumerator ReleaseHeldShot(float holdTime) {
        yield return new WaitForSeconds(holdTime);
        _heldShotCoroutine = null;

        // Release the attack (animator speed) and fire the shot, unless the attack was interrupted
        // during the hold (staggered etc.), in which case AttackActionCancelCheck will return true
        ReleaseAttack();
        if (!AttackActionCancelCheck())
            FireShot();
    }

    /// <summary> Immediately stop/hide all telegraphs and stop any pending coroutines. </summary>
    private void StopTelegraph() {
        // Clearing this makes any later AttackAction in the series fire without holding.
        _isTelegraphPending = false;

        if (_telegraphCoroutine != null) {
            Agent.StopCoroutine(_telegraphCoroutine);
            _telegraphCoroutine = null;
        }
        if (_heldShotCoroutine != null) {
            Agent.StopCoroutine(_heldShotCoroutine);
            _heldShotCoroutine = null;
        }

        foreach (MELDEVO_AI_ShotTelegraph telegraph in _telegraphs) {
            if (telegraph)
                telegraph.Stop();
        }
    }

    /// <summary>
    /// Same projectile-limit test as IsTriggered; when the cap is met the agent is sent to Idle.
    /// </summary>
    public override void OnEnter(params object[] args) {
        if (ProjectileLimit > 0) {
            if (Agent._projectiles.Count >= ProjectileLimit)
                RunState(PPRHD_AI_State.Idle);
        }


        base.OnEnter(args);
    }

    public override void OnUpdate(float deltaTime) {
        base.OnUpdate(deltaTime);

        _ = Agent.Aggro.StandStillOnAggro;
    }

    /// <summary>
    /// Steps run in order: a cancelled attack does nothing, a second event during a hold is
    /// ignored, and the first event of a telegraphed series may hold. Example: with the telegraph
    /// ending 0.25 s from now the animation is held and the shot released after 0.25 s; with 0.02 s
    /// left it fires immediately.
    /// </summary>
    public override void AttackAction() {
        // Only attack if the state hasn't been interrupted
        if (AttackActionCancelCheck())
            return;

        // Already waiting to fire a held shot, ignore the duplicate attack action
        if (_heldShotCoroutine != null)
            return;

        // Wait to release the attack until the shot is scheduled to be fired, to match up with the muzzle flash/telegraph
        if (_isTelegraphPending) {
            _isTelegraphPending = false;

            float remainingTime = _telegraphEndTime - Time.time;
            if (remainingTime > MIN_SHOT_HOLD_TIME) {
                HoldAttack();
                _heldShotReleaseTime = _telegraphEndTime;
                _heldShotCoroutine = Agent.StartCoroutine(ReleaseHeldShot(remainingTime));
                return;
            }
        }

        // Otherwise fire the shot immediately
        FireShot();
    }

    /// <summary>
    /// base.AttackAction runs first, then every muzzle plays once, then each non-null locator fires
    /// its own set of shots.
    /// </summary>
    private void FireShot() {
        base.AttackAction();

        foreach (ParticleSystem particleSystem in _muzzleObjects)
            particleSystem?.Play();
        foreach (Transform locator in _firepointLocators) {
            if (!locator)
                continue;
            // The desired fire point is one unit ahead of the locator, pulled back if a wall lies
            // between it and the agent.
            Vector3 firePoint = GetSafeFirePoint(locator.position, locator.position + locator.forward);

            int dirAmount = 1;
            List<Vector3> dirs = new List<Vector3>();
            // Radial directions ignore the target; this is the only branch where dirAmount is
            // above one.
            if (manyDirections)
            {
                dirAmount = directionsAmount;
                if (gridDirections)
                    dirs.AddRange(PPRHD_static_tools.GetRadialDirections(dirAmount));
                else
                    dirs.AddRange(PPRHD_static_tools.GetRadialDirections(dirAmount, Agent.transform.rotation, angleLimitForDirections));
            }
            else if (AddAimVerticallyButNotHorizontally)
            {
                // Keeps the locator's horizontal heading but tilts it to the target's height: a
                // target 4 units ahead along that heading and 3 up gives a direction of 0.8
                // forward and 0.6 up.
                Vector3 start = locator.position;
                Vector3 forward = locator.forward;

                // === 直線（水平方向の正解）===
                Vector3 horizontalForward =
                    new Vector3(forward.x, 0, forward.z).normalized;

                // 水平距離
                Vector3 toTarget = Agent.TargetAimPosition - start;
                float horizontalDistance =
                    Vector3.Dot(toTarget, horizontalForward);

                // 垂直差
                float heightDiff = toTarget.y;

                // Clamping keeps the direction from pointing backward when the target is behind
                // the heading, leaving a near-vertical aim instead.
                float effectiveDistance = Mathf.Max(horizontalDistance, 0.01f);

                // 水平方向と垂直方向を合わせた方向
                Vector3 parabolaDir =
                    (horizontalForward * effectiveDistance +
                     Vector3.up * heightDiff).normalized;

                // Chooses between aiming straight at the target and the tilted heading built
                // above.
                if (RandomUtil.GetChance(50)) {
                    dirs.Add(PPRHD_static_tools.GetDirectionAtoB(
                        firePoint,
                        Agent.TargetAimPosition));
                }
                else
                {
                    dirs.Add(parabolaDir);
                }
                
            }
            else
            {
                dirs.Add(PPRHD_static_tools.GetDirectionAtoB(firePoint, Agent.TargetAimPosition));
            }

            
            for (int x = 0; x < dirAmount; x++)
            {
                for (int index = 0; index < ShotsAmountPerOneFire; ++index) {
                    Vector3 spreadDirection = Vector3.zero;

                    spreadDirection = dirs[x];
                    // Prediction only applies when the target is the player or an override target,
                    // and only for direct projectiles.
                    if (Agent.TargetTransform == Player.transform || Agent.HasTargetOverride) 
                    {
                        
                        if (AttackType == AIRangeAttackType.ProjectileDirect)
                        {
                            if (projectilePredictionAccuracy > 0)
                            {
                                Vector3 normalized = (PredictTargetPositionDirect(firePoint) - firePoint).normalized;
                                float random = UnityEngine.Random.Range(-0.2f, 0.1f);
                                float num = projectilePredictionAccuracy;
                                // Lerp of two unit vectors, so the result is not normalized; the
                                // weight is clamped to 0..1 by Vector3.Lerp.
                                spreadDirection = Vector3.Lerp(dirs[x], normalized, num + random);
                            }
                            if (onlyHorizontal)
                            {
                                // Flattening happens only on this prediction path, so other aims
                                // keep their vertical component.
                                spreadDirection.y = 0f;
                            }
                        }
                    }

                    //Add spread angles
                    float spreadX = UnityEngine.Random.Range(-spreadAngles.x / 2, spreadAngles.x / 2);
                    // The euler x (pitch) takes spreadAngles.y, while yaw takes spreadAngles.x.
                    Vector3 spreadRotation = Quaternion.Euler(UnityEngine.Random.Range(-spreadAngles.y / 2, spreadAngles.y / 2), spreadX, 0) * spreadDirection;

                    switch (AttackType) {
                        case AIRangeAttackType.ProjectileDirect:
                            FireProjectileDirect(firePoint, spreadRotation);
                            break;
                        case AIRangeAttackType.Hitscan:
                            FireHistscan(firePoint, spreadRotation);
                            break;
                        case AIRangeAttackType.ProjectilePorabola:
                            // Parabola shots ignore the computed direction and spread and aim at
                            // the target's position, adding their own offset.
                            FireProjectileParabola(firePoint, Agent.TargetTransform.position);
                            break;
                        case AIRangeAttackType.Custom:
                            FireCustom();
                            break;
                    }
                }
            }
            
        }
        
    }

    /// <summary>
    /// Casts from the agent's center at the locator's height toward the desired point; on a hit the
    /// point moves back by FirePointWallOffset, but never behind the source. Example: distance 1,
    /// wall at 0.5, offset 0.3 puts it 0.2 from the source; a wall at 0.2 puts it at the source.
    /// </summary>
    private Vector3 GetSafeFirePoint(Vector3 locatorPosition, Vector3 desiredPoint) {
        Vector3 source = Agent.transform.position.WithY(locatorPosition.y);
        Vector3 toDesired = desiredPoint - source;
        float distance = toDesired.magnitude;

        // If the desired point is at the agent's center, keep it in place.
        if (distance < 0.001f)
            return desiredPoint;

        Vector3 direction = toDesired / distance;
        if (Physics.Raycast(source, direction, out RaycastHit hit, distance, Sensor.obstaclesLayer, QueryTriggerInteraction.Ignore))
            return source + direction * Mathf.Max(0f, hit.distance - FirePointWallOffset);

        return desiredPoint;
    }

    /// <summary>
    /// Travel time is straight-line distance over the scaled projectile speed, and the override
    /// target predicts its own center; without an override the player prediction is used.
    /// </summary>
    private Vector3 PredictTargetPositionDirect(Vector3 startPosition) {
        AI.Agents.AIAgent targetOverride = Agent.TargetOverride;
        if (!targetOverride)
            return PredictPlayerPositionDirect(startPosition);

        float travelTime = Vector3.Distance(targetOverride.CenterPosition, startPosition) / ScaledProjectileSpeed;
        return targetOverride.GetPredictedCenterPosition(travelTime);
    }

    private Vector3 PredictTargetPositionParabolic(float launchAngle) {
        AI.Agents.AIAgent targetOverride = Agent.TargetOverride;
        if (!targetOverride)
            return PredictPlayerPositionParabolic(launchAngle);

        float horizontalDistance = (targetOverride.Position - Agent.transform.position).WithY(0f).magnitude;
        // Flight time is sqrt(2·d·tanθ / g): d = 10 at 45° with g = 9.81 gives about 1.43 s.
        float flightTime = Mathf.Sqrt((2 * horizontalDistance * Mathf.Tan(launchAngle * Mathf.Deg2Rad)) / -Physics.gravity.y); // Calculate the time based on the distance to the target and the angle and gravity
        return targetOverride.GetPredictedPosition(flightTime);
    }

    /// <summary>
    /// Extrapolates the player linearly by rigidbody velocity: 20 units at speed 10 gives 2 s, so a
    /// player moving 3 units per second is aimed 6 units ahead.
    /// </summary>
    private Vector3 PredictPlayerPositionDirect(Vector3? startPosition = null) {
        if (startPosition == null) startPosition = Agent.transform.position;

        Vector3 directionToPlayerStart = Player.transform.position - (Vector3)startPosition;
        float travelTime = directionToPlayerStart.magnitude / ScaledProjectileSpeed; // Calculate the time based on the distance to player and the speed of the projectile

        Vector3 playerVelocity = Player.rb.linearVelocity;

        Vector3 predictionPosition = Player.transform.position + playerVelocity * travelTime; // Calculate the player's future position based on his velocity and travel time

        return predictionPosition;
    }

    private Vector3 PredictPlayerPositionParabolic(float launchAngle, Vector3? startPosition = null) {
        if (startPosition == null) startPosition = Agent.transform.position;

        float gravity = Physics.gravity.y;

        Vector3 horizontalDirection = Player.transform.position - (Vector3)startPosition;
        
        // startPosition is reused here to hold the flattened offset to the player, not a position.
        startPosition = new Vector3(horizontalDirection.x, 0, horizontalDirection.z); // Don't use Y for horizontal direction calculation
        float horizontalDistance = ((Vector3)startPosition).magnitude; // Calculate the horizontal distance to the player (from the start position)

        float flightTime = Mathf.Sqrt((2 * horizontalDistance * Mathf.Tan(launchAngle * Mathf.Deg2Rad)) / -gravity); // Calculate the time based on the distance to player and the angle and gravity

        Vector3 playerVelocity = Player.rb.linearVelocity;

        Vector3 predictionPosition = Player.transform.position + playerVelocity * flightTime; // Calculate the player's future position based on his velocity and travel time

        // Gravity is negative, so this lowers the predicted point by g·t²/2, about 10 units for a
        // 1.43 s flight.
        float verticalOffset = (gravity / 2) * flightTime * flightTime;
        predictionPosition.y += verticalOffset;

        return predictionPosition;
    }

    /// <summary>
    /// Mad agents leave the player layer out of the mask. A miss draws a 1000-unit tracer and
    /// returns true; a hit returns false.
    /// </summary>
    private bool FireHistscan(Vector3 firePointPosition, Vector3 spreadDirection) {
        Ray ray = new(firePointPosition, spreadDirection);
        int layerMask = Agent.IsMad
            ? LayerMask.GetMask("PPRHD_AI", "Default")
            : LayerMask.GetMask("PPRHD_Player", "PPRHD_AI", "Default");
        RaycastHit raycastHit;
        Physics.Raycast(ray, out raycastHit, 1000f, layerMask);

        if (!raycastHit.collider) {
            PPRHD_VFX_tools.SpawnTracer(firePointPosition, firePointPosition + spreadDirection * 1000);
            return true;
        }

        PPRHD_VFX_tools.SpawnTracer(firePointPosition, raycastHit.point);
        SpawnHitEffects(raycastHit);

        PPRHD_Health_Base h;
        if (raycastHit.collider.TryGetComponentInParent(out h)) {
            hitObject = h.gameObject;
            // hitObject keeps the last object that took damage and is compared below when pushing
            // rigidbodies.
            float hitForceReal = hitObject == Player.gameObject ? 0 : HitForce;
            PPRHD_Damage damage =
                new PPRHD_Damage(DamageAmount * Agent.Modifiers.DamageMp, raycastHit.point, Agent.transform.forward,
                    hitForceReal,
                    Agent.gameObject, raycastHit.collider, false, PPRHD_damage_type.BulletGeneric);
            OnHitHealth(h, raycastHit, damage);
        }
        Rigidbody rb;
        // The impulse is skipped when the rigidbody belongs to the object held in hitObject.
        if (raycastHit.collider.TryGetComponentInParent(out rb)) {
            if (hitObject != rb.gameObject)
                OnHitRB(rb, raycastHit);
        }

        return false;
    }

    /// <summary>
    /// Each projectile is registered in Agent._projectiles, which ProjectileLimit counts. Opposite
    /// force is zeroed explicitly when unused, homing follows the override's center or the player,
    /// and a mob target is set whenever an override exists.
    /// </summary>
    private void FireProjectileDirect(Vector3 firePointPosition, Vector3 spreadDirection) {
        GameObject projectileObject =
            Instantiate(projectile.gameObject, firePointPosition, Quaternion.identity, null);
        MELDEVO_PRJ_AI_base aiProjectile = projectileObject.GetComponent<MELDEVO_PRJ_AI_base>();
        Agent._projectiles.Add(aiProjectile);

        aiProjectile.transform.forward = spreadDirection;

        aiProjectile.speed = ScaledProjectileSpeed;

        aiProjectile.damageAmount = DamageAmount * Agent.Modifiers.DamageMp;
        aiProjectile.owner = Agent.gameObject;
        if (UseOppositeForce)
        {
            aiProjectile.OppositeForce = OppositeForce;
            aiProjectile.OppositeForceTime = OppositeForceTime;
        }
        else
        {
            aiProjectile.OppositeForce = 0f;
            aiProjectile.OppositeForceTime = 0f;
        }

        AI.Agents.AIAgent targetOverride = Agent.TargetOverride;
        if (homingProjectile)
            aiProjectile.SetHomingTarget(targetOverride ? targetOverride.CenterTransform : Player.transform);
        if (targetOverride)
            aiProjectile.SetMobTarget(targetOverride.transform, Agent.IsMad);
    }

    /// <summary>
    /// The target is blended toward the parabolic prediction by projectilePredictionAccuracy and
    /// then offset at random on x and z by up to spreadAmountForParabola. A projectile without a
    /// rigidbody is only logged, yet it is still instantiated, given a mob target and registered.
    /// </summary>
    private void FireProjectileParabola(Vector3 firePointPosition, Vector3 targetPosition) {
        float spreadX = UnityEngine.Random.Range(-spreadAmountForParabola.x, spreadAmountForParabola.x);
        float spreadZ = UnityEngine.Random.Range(-spreadAmountForParabola.y, spreadAmountForParabola.y);
        Vector3 spreadDirection = new Vector3(spreadX, 0, spreadZ);
        targetPosition = Vector3.Lerp(targetPosition, PredictTargetPositionParabolic(ProjectileAngle), projectilePredictionAccuracy);

        GameObject projectileObject =
            Instantiate(projectile.gameObject, firePointPosition, Quaternion.identity, null);
        MELDEVO_PRJ_AI_base aiProjectile = projectileObject.GetComponent<MELDEVO_PRJ_AI_base>();
        if (UseOppositeForce)
        {
            aiProjectile.OppositeForce = OppositeForce;
        }

        if (aiProjectile.IsUsingRigidbody) {
            aiProjectile.speed = 0f;

            aiProjectile.damageAmount = DamageAmount * Agent.Modifiers.DamageMp;
            aiProjectile.owner = Agent.gameObject;
            aiProjectile.RigidBody.useGravity = true;
            PPRHD_static_tools.ThrowRigidbody(firePointPosition, targetPosition + spreadDirection, aiProjectile.RigidBody, ProjectileAngle);
        }
        else {
            Debug.Log("Can't fire projectile parabola because projectile is not using rigidbody");
        }

        AI.Agents.AIAgent targetOverride = Agent.TargetOverride;
        if (targetOverride != null)
            aiProjectile.SetMobTarget(targetOverride.transform, Agent.IsMad);

        Agent._projectiles.Add(aiProjectile);
    }

    /// <summary>
    /// Called once per shot in FireShot's loops; the default does nothing.
    /// </summary>
    protected virtual void FireCustom()
    {

    }

    /// <summary>
    /// Hook for hitscan hits on health components; the default applies the damage built in
    /// FireHistscan.
    /// </summary>
    protected virtual void OnHitHealth(PPRHD_Health_Base pprhdHealthBase, RaycastHit raycastHit, PPRHD_Damage damage) {
        pprhdHealthBase.Damage(damage);
    }

    /// <summary>
    /// Hook for hitscan hits on rigidbodies; the default pushes along the agent's forward with
    /// HitForce.
    /// </summary>
    protected virtual void OnHitRB(Rigidbody rb, RaycastHit raycastHit) {
        rb.AddForce(Agent.transform.forward * HitForce, ForceMode.Impulse);
    }

    /// <summary>
    /// Muzzle-hit particles always spawn. Colliders tagged "geo" add paper particles and a world
    /// decal. Entity health picks blood for flesh, or more particles and a decal parented to its
    /// Graphics so it moves with the entity; other health types get nothing extra.
    /// </summary>
    private void SpawnHitEffects(RaycastHit hitInfo) {
        PPRHD_VFX_tools.SpawnParticles(PPRHD_VFX_tools.Data.PariclesMuzzleHit, hitInfo, DecalAndParticleScale);
        if (hitInfo.collider.CompareTag("geo")) {
            PPRHD_VFX_tools.SpawnParticles(PPRHD_VFX_tools.Data.ParticlesPaperHit, hitInfo);
            PPRHD_VFX_tools.PrintDecal(PPRHD_VFX_tools.Data.BulletHitDecal, hitInfo.point, hitInfo.normal,
                DecalAndParticleScale, false);
        }
        else {
            PPRHD_Health_Base pprhdHealthBase = hitInfo.collider.GetComponentInParent<PPRHD_Health_Base>();
            if (pprhdHealthBase == null)
                return;
            List<GameObject> numArray = new List<GameObject>();
            switch (pprhdHealthBase) {
                case PPRHD_Entity_Health pprhdEntityHealth:
                {
                    if (pprhdEntityHealth.MyHitMaterial == PPRHD_Entity_Health.PPRHD_hit_material.Flesh) {
                        numArray.Add(PPRHD_VFX_tools.Data.ParticlesBloodHit);
                    }
                    else {
                        numArray.Add(PPRHD_VFX_tools.Data.PariclesMuzzleHit);
                        numArray.Add(PPRHD_VFX_tools.Data.ParticlesPaperHit);

                        GameObject gameObject = Instantiate(PPRHD_VFX_tools.Data.BulletHitDecal, hitInfo.point,
                            Quaternion.LookRotation(hitInfo.normal));
                        gameObject.transform.parent = pprhdEntityHealth.Graphics.transform;
                    }

                    break;
                }
            }

            
            foreach (GameObject gameObject in numArray)
                PPRHD_VFX_tools.SpawnParticles(gameObject, hitInfo, DecalAndParticleScale);
        }
    }

    /// <summary>
    /// Direct and hitscan attacks share a straight cast; parabola casts from the first non-null
    /// locator against the Default, PPRHD_Dynamic and doors layers.
    /// </summary>
    private bool CanHitTargetWithRangeAttack()
    {
        switch (AttackType)
        {
            case AIRangeAttackType.ProjectileDirect:
                return Sensor.CanHitPointCastDirect(Agent.TargetAimPosition, AttackDistance);
            case AIRangeAttackType.Hitscan:
                return Sensor.CanHitPointCastDirect(Agent.TargetAimPosition, AttackDistance);
            case AIRangeAttackType.ProjectilePorabola:
                // A parabola check needs at least one fire-point locator, because it casts from
                // the first one that was found.
                Transform firstLocator = _firepointLocators.Find(l => l);
                if (!firstLocator)
                    return false;
                return Sensor.CanHitObjectCastParabola(firstLocator.position, Agent.TargetTransform.position, ProjectileAngle, LayerMask.GetMask("Default", "PPRHD_Dynamic", "doors"));
            case AIRangeAttackType.Custom:
                return CustomCanHitTargetWithRangeAttack();
        }

        return false;
    }

    /// <summary>
    /// Returning false means a Custom attack never auto-triggers while the agent has a target
    /// unless a subclass overrides this.
    /// </summary>
    protected virtual bool CustomCanHitTargetWithRangeAttack()
    {
        return false;
    }

    /// <summary>
    /// Draws AttackDistance as a red wire sphere around the agent.
    /// </summary>
    public override void DrawGui(GameObject editorGameObject) {

        base.DrawGui(editorGameObject);
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(editorGameObject.transform.position, AttackDistance);
    }

    /// <summary>
    /// Telegraphs stop before the base exit, and the token for TokenType is handed back to the bank
    /// on every exit.
    /// </summary>
    public override void OnExit() {
        StopTelegraph();
        base.OnExit();
        PPRHD_TokenBank.Instance.ReturnToken(Agent.TokenBankUser, TokenType);
    }

    public override void OnAgentDied() {
        // Immediately stop any telegraphs so that they don't continue to show after the enemy has died
        StopTelegraph();
        base.OnAgentDied();
    }

    /// <summary>
    /// Vetoes run first: auto-trigger disabled, too close, projectile cap, no line of fire,
    /// jumping. Right after pain with RetireIfHurt it returns true at once, clearing the flag and
    /// skipping the token. Otherwise the agent's current state decides, and a token is requested
    /// only when triggered, needToken is set and there is no override.
    /// </summary>
    public override bool IsTriggered() {
        bool triggered = false;

        // If not available for random choice, no more actions required
        if (!CanBeTriggeredOnAuto) {
            return false;
        }

        // Don't attack if too close to target
        if (NoAttackDistance > 0
            && Agent.TargetTransform
            && Vector3.Distance(Agent.transform.position, Agent.TargetTransform.position) <= NoAttackDistance) {
            return false;
        }

        // Don't attack if over projectile limit
        if (ProjectileLimit > 0) {
            if (Agent._projectiles.Count >= ProjectileLimit)
                return false;
        }

        // Don't attack if the current target can't be hit from here
        if (Agent.TargetTransform && !CanHitTargetWithRangeAttack()) {
            return false;
        }

        if (Agent.Flags.Has(AI.Agents.AgentFlag.Jumping))
        {
            return false;
        }

        // Retaliate right after the pain state has ended
        if (Agent.Flags.Has(AI.Agents.AgentFlag.PainStateJustEnded) && RetireIfHurt) {
            Agent.Flags.Clear(AI.Agents.AgentFlag.PainStateJustEnded);
            return true;
        }

        // If possible to hit target and chase is finished, shoot
        if (Agent.CurrentStateType == PPRHD_AI_State.Chase)
            if (Agent.GetState<AI.States.ChaseState>().IsChaseFinished || Agent.GetState<AI.States.ChaseState>().IsAtMinDistance)
                triggered = true;

        // If chase is impossible and dir reached, shoot
        if (Agent.CurrentStateType == PPRHD_AI_State.RandomDirMove && Agent.GetState<RandomDirMove>().IsDirReached)
            triggered = true;

        // If wander is finished and there is a target, shoot
        if (Agent.CurrentStateType == PPRHD_AI_State.WanderAround && Agent.TargetTransform &&
            Agent.GetState<AI.States.WanderAroundState>().IsWanderFinished)
            triggered = true;

        if (Agent.CurrentStateType == PPRHD_AI_State.Idle && IdleHack && Agent.TargetTransform) {
            triggered = true;
        }

        // Only chose if able to take a token, and not overriding
        if (triggered && needToken && !Agent.HasTargetOverride) {
            return PPRHD_TokenBank.Instance.AskForToken(Agent.TokenBankUser, TokenType);
        }

        return triggered;
    }

    /// <summary>
    /// Range for the straight line-of-fire checks and the editor gizmo.
    /// </summary>
    public float AttackDistance;
    public bool onlyHorizontal;
    public bool manyDirections = false;
    public bool AddAimVerticallyButNotHorizontally = false;
    public AIRangeAttackType AttackType = AIRangeAttackType.ProjectileDirect;
    public bool UseOppositeForce;
    public Vector2 spreadAmountForParabola;
    public bool homingProjectile = false;
    /// <summary>
    /// Assigned in Construct from the agent's Aggro settings and instantiated for every projectile
    /// shot.
    /// </summary>
    GameObject projectile;
    GameObject hitObject;
    /// <summary>
    /// Lets the attack trigger from Idle whenever a target exists.
    /// </summary>
    public bool IdleHack = false;
}
