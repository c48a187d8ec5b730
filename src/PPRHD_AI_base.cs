/*
 * Runs an enemy agent as a state machine on top of a NavMeshAgent and a Rigidbody. RunState is the
 * single transition path: it calls the End handler of the state being left, then the Start handler
 * of the new one, records it in CurrentState and notifies the states observer. Each frame, Update
 * calls StateHandler to run the current state's Update handler. On the ground the body is
 * kinematic and driven by the NavMeshAgent. Off-mesh-link jumps and falls disable the agent and
 * hand the body to physics until it lands. FixedUpdate turns the body toward its air velocity, or
 * toward the agent velocity in the moving states.
 */
using DG.Tweening;
using Sigtrap.Relays;
using UnityEngine;
using UnityEngine.AI;

public class PPRHD_AI_base : MonoBehaviour {
    public float MovingSpeed = 4f;
    public float RotationSpeed = 10f;
    public bool IsTryingToDetecPlayer = true;

    //Pain

    [Header("Pain")]
    public bool PainControlledByAnimation = true;
    /// <summary>
    /// Seconds spent in Pain before NextStateAfterPain. This is used only when
    /// PainControlledByAnimation is false, and the switch also waits until the agent is grounded.
    /// </summary>
    public float PainTime = 1f;

    //Fall

    [Header("Fall")]
    public bool FallAfterBeingMeleed = true;
    /// <summary>
    /// Seconds the agent must lie grounded and nearly still before AfterGetUpTime starts counting.
    /// The total downtime after settling is FallTime plus AfterGetUpTime, e.g. 3 + 1 = 4 s.
    /// </summary>
    public float FallTime = 3f;
    public float AfterGetUpTime = 1f;
    public bool IsFallByExplosion = true;
    /// <summary>
    /// Seconds in Taunt before NextStateAfterTaunt, used only when TauntControlledByAnimation is
    /// false.
    /// </summary>
    public float TauntTime = 1f;

    // Wander
    [Header("Wander")]
    private float WanderWaitTimeAtPoint = 0.2f;

    public float WanderMovingSpeed = 2f;
    /// <summary>
    /// Wander targets are picked 1.5 to this many units from startPosition. The same radius is
    /// drawn as a gizmo sphere while wandering.
    /// </summary>
    public float WanderRadius = 10f;
    /// <summary>
    /// Upper bound of the random pause at each wander point; WanderWaitTimeMin is the lower bound.
    /// A new pause is rolled for every new point.
    /// </summary>
    public float WanderWaitTimeMax = 1f;

    //Patrol
    [Header("Patrol")] public float patrolWaitTimeAtPoint = 1f;

    public float PatrolMovingSpeed = 2f;
    /// <summary>
    /// Visited in list order, wrapping back to the first. Patrol indexes this list directly, so it
    /// must hold at least one point while in Patrol.
    /// </summary>
    public System.Collections.Generic.List<Transform> CurrentPatrolPoints = new();

    [HideInInspector] public PPRHD_AI_Health _health;

    public Animator _animator;

    public MELDEVO_AI_Sensor _sensor;

    public NavMeshAgent _navMeshAgent;
    private AI.PathFinding.NavMeshWrapper navMeshWrapper;

    public PPRHD_AI_State CurrentState;

    [Header("DEBUG")]
    public bool DebugMessages;

    [Header("Basic")]
    public PPRHD_EnemyType EnemyType;

    public PPRHD_AI_State NextStateAfterPain;
    public PPRHD_AI_State NextStateAfterFall;

    [Header("Taunt")]
    public bool TauntControlledByAnimation;

    public PPRHD_AI_State NextStateAfterTaunt;

    public float WanderWaitTimeMin;

    [Header("Jump")]
    public float heightFromEnd = 1.5f;

    /// <summary>
    /// Minimum airborne time before a jump can end, so a grounded ray at take-off does not end it
    /// on the first frames.
    /// </summary>
    internal float protectedJumpTime = 1f;
    /// <summary>
    /// Layers the IsGrounded ray accepts as ground.
    /// </summary>
    public LayerMask groundMask;
    /// <summary>
    /// Turn rate in degrees per second toward the horizontal velocity while jumping (see
    /// FixedUpdate).
    /// </summary>
    public float airAngularSpeed = 360f;
    /// <summary>
    /// Per-agent multiplier rolled in Awake between 1 and 1.5 and applied in GoToPosition. For
    /// example, a speed of 4 becomes 4 to 6.
    /// </summary>
    private float MovingSpeedRandom = 1f;

    [Header("Sounds")]
    public PPRHD_Data_EnemySoundPack SoundPack;

    [Header("Graphics")]
    public Transform GraphicsTransform;

    public GameObject FallIndicator;

    /// <summary>
    /// Local position captured in Awake; during Fall it is re-applied in world space each frame,
    /// one unit higher.
    /// </summary>
    private Vector3 FallIndicatorTrasformPosOg;

    /// <summary>
    /// Told about every transition at the end of RunState.
    /// </summary>
    [System.NonSerialized] AI.AgentStatesObserver statesObserver = new();
    /// <summary>
    /// Refreshed by every IsGrounded read; Update uses its point to place the graphics on the
    /// ground.
    /// </summary>
    private RaycastHit groundedHit;
    [HideInInspector] public PPRHD_player_locomotion_rb player;

    /// <summary>
    /// Spawn position recorded in Awake. Wander targets are chosen around it, not around the
    /// current position.
    /// </summary>
    private Vector3 startPosition;

    public Sigtrap.Relays.Relay OnFall = new();

    public Rigidbody Rigidbody { get; private set; }

    /// <summary>
    /// Expects PPRHD_AI_Health, NavMeshAgent, Rigidbody and MELDEVO_AI_Sensor on this object, plus
    /// an Animator and a FallIndicator, both of which are dereferenced here.
    /// </summary>
    protected virtual void Awake() {
        _health = GetComponent<PPRHD_AI_Health>();
        _navMeshAgent = GetComponent<NavMeshAgent>();
        navMeshWrapper = new AI.PathFinding.NavMeshWrapper(_navMeshAgent);
        Rigidbody = GetComponent<Rigidbody>();

        // Keeps the inspector-assigned _animator unless a child Animator exists.
        if (GetComponentInChildren<Animator>()) {
            _animator = GetComponentInChildren<Animator>();
        }

        player = DALDELOR.Scripts.ToolsEngine.Singleton<PPRHD_player_locomotion_rb>.Instance;

        _sensor = GetComponent<MELDEVO_AI_Sensor>();

        startPosition = transform.position;
        // Damage taken while airborne and not already falling switches the agent to Fall.
        _health.OnDamaged.AddListener(damage => {
            if (!IsGrounded && CurrentState != PPRHD_AI_State.Fall) {
                RunState(PPRHD_AI_State.Fall);
                return;
            }
        });

        MovingSpeedRandom = Random.Range(1f, 1.5f);

        // Rotation is applied by hand in FixedUpdate instead of by the agent.
        _navMeshAgent.updateRotation = false;

        var animatorStateInfo = _animator.GetCurrentAnimatorStateInfo(0);
        // Restarts the current clip at a random normalized time so that agents spawned together do
        // not animate in sync.
        _animator.Play(animatorStateInfo.fullPathHash, -1, Random.Range(0f, 1f));


        FallIndicatorTrasformPosOg = FallIndicator.transform.localPosition;
    }

    private void Update() {
        _animator.SetFloat("velocity", _navMeshAgent.velocity.magnitude);
        if (DebugMessages) {
            Debug.Log(_navMeshAgent.velocity.magnitude);
        }

        //grounded
        _animator.SetBool("grounded", IsGrounded);
        // While grounded and kinematic, only the graphics' height is moved to the ground hit from
        // the IsGrounded ray.
        if (IsGrounded && Rigidbody.isKinematic)
            GraphicsTransform.position = new Vector3(GraphicsTransform.position.x, groundedHit.point.y,
                GraphicsTransform.position.z);

        StateHandler();
    }

    protected virtual void FixedUpdate() {
        // While jumping, the body faces its horizontal Rigidbody velocity. The Slerp factor
        // (1/angle)·airAngularSpeed·dt turns about airAngularSpeed degrees per second: at 90° off,
        // 360°/s and dt 0.02, t = 0.08, or 7.2°.
        if (isJumping) {
            lookDirection = new Vector3(Rigidbody.linearVelocity.x, 0, Rigidbody.linearVelocity.z);
            if (lookDirection.sqrMagnitude > 0) {
                Quaternion lookRotation = Quaternion.LookRotation(lookDirection);
                float rotationAngle = Quaternion.Angle(transform.rotation, lookRotation);
                transform.rotation = Quaternion.Slerp(transform.rotation, lookRotation,
                    (1f / rotationAngle) * airAngularSpeed * Time.deltaTime);
                // An airborne body with horizontal motion skips the ground facing below.
                return;
            }
        }

        // At agent speeds of 1 or less the current facing is kept.
        if (!(_navMeshAgent.velocity.magnitude > 1f)) {
            return;
        }

        // Only Chase, Patrol and WanderAround turn toward the agent velocity; every other state
        // keeps its rotation here.
        if (CurrentState != PPRHD_AI_State.Chase && CurrentState != PPRHD_AI_State.Patrol &&
            CurrentState != PPRHD_AI_State.WanderAround) {
            return;
        }

        lookDirection = new Vector3(_navMeshAgent.velocity.normalized.x, 0, _navMeshAgent.velocity.normalized.z);
        if (!(lookDirection.sqrMagnitude > 0)) {
            return;
        }

        Quaternion lookRotation2 = Quaternion.LookRotation(lookDirection, Vector3.up);
        // Eases toward the movement direction at RotationSpeed·dt per frame instead of snapping.
        transform.rotation = Quaternion.Lerp(transform.rotation, lookRotation2, Time.deltaTime * RotationSpeed);
    }

    /// <summary>
    /// Runs the Update handler of CurrentState. States without a case here, such as Chase, do
    /// nothing in this class; the method is virtual so derived classes can add them.
    /// </summary>
    protected virtual void StateHandler() {
        switch (CurrentState) {
            case PPRHD_AI_State.Idle:
                STATE_Idle_Update();
                break;
            case PPRHD_AI_State.WalkToPos:
                STATE_WalkToPosition_Update();
                break;
            case PPRHD_AI_State.Taunt:
                STATE_Taunt_Update();
                break;
            case PPRHD_AI_State.Pain:
                STATE_Pain_Update();
                break;
            case PPRHD_AI_State.Patrol:
                STATE_Patrol_Update(CurrentPatrolPoints, PatrolMovingSpeed);
                break;
            case PPRHD_AI_State.WanderAround:
                STATE_WanderAround_Update(WanderRadius, WanderMovingSpeed);
                break;
            case PPRHD_AI_State.Fall:
                STATE_Fall_Update();
                break;
            case PPRHD_AI_State.Animation:
                STATE_Animation_Update();
                break;
        }
    }

    /// <summary>
    /// End runs while CurrentState still holds the old state, and CurrentState is set only after
    /// Start. A Start handler that calls RunState is therefore overwritten by this assignment.
    /// Entering the current state again runs its End and then its Start.
    /// </summary>
    public virtual void RunState(PPRHD_AI_State state, params object[] args) {
        EndStates(state);
        StartStates(state);
        CurrentState = state;
        statesObserver
            .OnStateChanged(state); //Изменения состояний агента ИИ в зависимости от того в какое состояние переключился агент.
    }

    /// <summary>
    /// Selects by CurrentState, the state being left, not by the argument.
    /// </summary>
    protected virtual void EndStates(PPRHD_AI_State state) {
        switch (CurrentState) {
            case PPRHD_AI_State.Idle:
                STATE_Idle_End();
                break;
            case PPRHD_AI_State.WalkToPos:
                STATE_WalkToPosition_End();
                break;
            case PPRHD_AI_State.Taunt:
                STATE_Taunt_End();
                break;
            case PPRHD_AI_State.Pain:
                STATE_Pain_End();
                break;
            case PPRHD_AI_State.Patrol:
                STATE_Patrol_End();
                break;
            case PPRHD_AI_State.WanderAround:
                STATE_WanderAround_End();
                break;
            case PPRHD_AI_State.Fall:
                STATE_Fall_End();
                break;
            case PPRHD_AI_State.Animation:
                STATE_Animation_End();
                break;
        }
    }

    /// <summary>
    /// Selects by the incoming state.
    /// </summary>
    protected virtual void StartStates(PPRHD_AI_State state) {
        switch (state) {
            case PPRHD_AI_State.Idle:
                STATE_Idle_Start();
                break;
            case PPRHD_AI_State.WalkToPos:
                STATE_WalkToPosition_Start();
                break;
            case PPRHD_AI_State.Taunt:
                STATE_Taunt_Start();
                break;
            case PPRHD_AI_State.Pain:
                STATE_Pain_Start();
                break;
            case PPRHD_AI_State.Patrol:
                STATE_Patrol_Start();
                break;
            case PPRHD_AI_State.WanderAround:
                STATE_WanderAround_Start();
                break;
            case PPRHD_AI_State.Fall:
                STATE_Fall_Start();
                break;
            case PPRHD_AI_State.Animation:
                STATE_Animation_Start();
                break;
        }
    }

    /// <summary>
    /// Called every frame by the moving states. The target is snapped to the NavMesh within 10
    /// units, and the destination and speed are pushed at most every 0.2 s. Off-mesh links are
    /// never crossed by the agent itself: at a link it jumps with physics and stays disabled until
    /// it lands.
    /// </summary>
    protected void GoToPosition(Vector3 position, float speed) {
        NavMeshHit hit;
        NavMesh.SamplePosition(position, out hit, 10f, NavMesh.AllAreas);

        // Обновляем destination с ограничением частоты
        destinationUpdateTimer += Time.deltaTime;
        if (destinationUpdateTimer > 0.2f) {
            // Subtracting rather than zeroing keeps the overshoot, e.g. 0.25 leaves 0.05, so
            // updates average five per second.
            destinationUpdateTimer -= 0.2f;

            if (_navMeshAgent.enabled) {
                // Links are crossed by Jump below instead of the agent's own traversal.
                _navMeshAgent.autoTraverseOffMeshLink = false;
                _navMeshAgent.speed = speed * MovingSpeedRandom;
                _navMeshAgent.destination = hit.position;
            }
        }

        // Проверяем, находится ли агент на OffMeshLink и активируем прыжок при необходимости
        if (!isJumping && _navMeshAgent.isOnOffMeshLink) {
            Jump(_navMeshAgent.currentOffMeshLinkData.endPos); // Если нужно, вызываем метод Jump
            // The agent is off for the whole flight so that it does not move the body while
            // physics does.
            _navMeshAgent.enabled = false;
        }

        if (isJumping) {
            jumpTimer += Time.deltaTime;
            // Landing needs ground contact and protectedJumpTime to have passed, and it is only
            // checked here. It therefore relies on the current state still calling GoToPosition.
            if (IsGrounded && jumpTimer > protectedJumpTime) {
                jumpTimer = 0;
                isJumping = false;
                Rigidbody.isKinematic = true;
                _navMeshAgent.enabled = true;
            }
        }
    }

    /// <summary>
    /// Snaps the target to the NavMesh within 5 units (area mask 1), stores it and enters
    /// WalkToPos.
    /// </summary>
    protected virtual void StartJustMovingToPosition(Vector3 position) {
        Vector3 randomPoint = SampleNavMeshPoint(5f, position);
        WalkPosition = randomPoint;
        RunState(PPRHD_AI_State.WalkToPos);
    }

    /// <summary>
    /// Casts down from just above the centre of mass for half the agent height plus 0.2 against
    /// groundMask, e.g. height 2 gives a 1.2 ray. Each read casts again and overwrites groundedHit.
    /// </summary>
    public bool IsGrounded {
        get {
            groundedHit = EasyRaycastVisualizer3D.Raycast(Rigidbody.worldCenterOfMass + Vector3.up * 0.01f,
                Vector3.down, _navMeshAgent.height * 0.5f + 0.2f, groundMask, QueryTriggerInteraction.UseGlobal,
                true);
            return groundedHit.collider;
        }
    }

    public bool IsDebugging { get; set; }

    protected virtual void OnDrawGizmosSelected() {
        if (CurrentState == PPRHD_AI_State.WanderAround) {
            Gizmos.DrawWireSphere(startPosition, WanderRadius);
            Gizmos.color = Color.blue;
            Gizmos.DrawCube(startPosition, Vector3.one * 0.25f);
        }
    }

    /// <summary>
    /// Drop example: start y 5, end y 2 and heightFromEnd 1.5 give 4.5, while a start below the end
    /// gives 1.5. The body becomes non-kinematic, is zeroed, then receives one velocity change
    /// toward the link end raised by half the agent height.
    /// </summary>
    void Jump(Vector3 targetPos) {
        float heightRelativeToTarget = transform.position.y > targetPos.y
            ? transform.position.y - targetPos.y + heightFromEnd
            : heightFromEnd;

        Rigidbody.isKinematic = false;
        Rigidbody.linearVelocity = Vector3.zero;

        Vector3 velocity = Blobcreate.ProjectileToolkit.Projectile.VelocityByHeight(transform.position,
            targetPos + _navMeshAgent.height * 0.5f * Vector3.up, heightRelativeToTarget);

        Rigidbody.AddForce(velocity, ForceMode.VelocityChange);
        isJumping = true;
    }

    protected Vector3 FindRandomPositionInRadius(Vector3 startPos, float MinRadius, float MaxRadius,
        bool OnlyCanReachNavmesh = false) {
        // The direction comes from a normalized insideUnitSphere point, so it can point up or down
        // before the result is snapped to the NavMesh within 2 units.
        var randomPoint = startPos + Random.insideUnitSphere.normalized * Random.Range(MinRadius, MaxRadius);

        randomPoint = SampleNavMeshPoint(2f, randomPoint);
        return randomPoint;
    }

    protected static Vector3 SampleNavMeshPoint(float radius, Vector3 randomPoint) {
        // The bool result is not checked and hit2.position is returned as is; WanderAround guards
        // against an infinite x coordinate.
        NavMesh.SamplePosition(randomPoint, out var hit2, radius, 1);
        randomPoint = hit2.position;
        return randomPoint;
    }

    private void TryDetectPlayer() {
        if (_sensor.IsPlayerDetected) AfterDetectionPlayerActions();
    }

    /// <summary>
    /// Runs on every frame the sensor reports the player, so OnPlayerDetected is dispatched every
    /// such frame unless IgnoreEverything is set.
    /// </summary>
    protected virtual void AfterDetectionPlayerActions() {
        if (_sensor.IgnoreEverything) return;
        _sensor.OnPlayerDetected?.Dispatch();

        // Never reset in this class, so the Warn sound plays at most once per agent.
        if (!isPlayerDetectedFirstTime) {
            isPlayerDetectedFirstTime = true;
            GameSounds.Instance.PlayOneShot(SoundPack.TryGetSound(PPRHD_Data_EnemySoundPack.SoundType.Warn),
                transform.position);
        }
    }

    private float painTimer;

    protected Vector3 lookDirection;

    protected bool isPlayerDetectedFirstTime;


    private Vector3 WalkPosition;

    protected void STATE_WalkToPosition_Start() {
    }

    protected void STATE_WalkToPosition_Update() {
        GoToPosition(WalkPosition, MovingSpeed);
        // Within 0.25 units the agent stops by targeting its own position, then enters Chase if
        // the player is detected and Idle otherwise.
        if (Vector3.Distance(transform.position, WalkPosition) <= 0.25f) {
            _navMeshAgent.destination = transform.position;
            if (_sensor.IsPlayerDetected)
                RunState(PPRHD_AI_State.Chase);
            else
                RunState(PPRHD_AI_State.Idle);
        }
    }

    protected void STATE_WalkToPosition_End() {
    }

    /// <summary>
    /// Not reset when Patrol is entered, so a resumed patrol continues from the last point.
    /// </summary>
    int patrolPointIndex;
    float patrolWaitTimer;

    private void STATE_Patrol_Start() {
    }

    private void STATE_Patrol_Update(System.Collections.Generic.List<Transform> patrolPoints, float speed) {
        _navMeshAgent.speed = speed;
        GoToPosition(patrolPoints[patrolPointIndex].position, speed);
        TryDetectPlayer();
        // Arrival tolerance is 0.1 units. After patrolWaitTimeAtPoint the index advances; with 3
        // points it runs 0, 1, 2, 0.
        if (Vector3.Distance(_navMeshAgent.transform.position, patrolPoints[patrolPointIndex].position) <= 0.1f) {
            patrolWaitTimer += Time.deltaTime;
            if (patrolWaitTimer >= patrolWaitTimeAtPoint) {
                patrolWaitTimer = 0f;

                // Wraps by CurrentPatrolPoints.Count, which matches because StateHandler passes
                // that same list.
                if (patrolPointIndex + 1 <= CurrentPatrolPoints.Count - 1) {
                    patrolPointIndex++;
                }
                else {
                    patrolPointIndex = 0;
                }
            }
        }
    }

    private void STATE_Patrol_End() {
    }

    private Vector3 wanderAroundRandomPoint;

    private float wanderWaitTimer;

    private void STATE_WanderAround_Start() {
        // Rolls the first pause and target on entry.
        WanderWaitTimeAtPoint = Random.Range(WanderWaitTimeMin, WanderWaitTimeMax);
        wanderAroundRandomPoint = FindRandomPositionInRadius(startPosition, 1.5f, WanderRadius);
    }

    private void STATE_WanderAround_Update(float radius, float speed) {
        _navMeshAgent.speed = speed;
        // Moves while farther than 0.1 from a valid target. Once there, or when sampling gave an
        // infinite x, it waits out the pause, then rolls a new target and pause.
        if (Vector3.Distance(_navMeshAgent.transform.position, wanderAroundRandomPoint) > 0.1f &&
            wanderAroundRandomPoint.x != Mathf.Infinity) {
            GoToPosition(wanderAroundRandomPoint, speed);
        }
        else {
            wanderWaitTimer += Time.deltaTime;
            if (wanderWaitTimer >= WanderWaitTimeAtPoint) {
                wanderWaitTimer = 0f;
                wanderAroundRandomPoint = FindRandomPositionInRadius(startPosition, 1.5f, radius);
                WanderWaitTimeAtPoint = Random.Range(WanderWaitTimeMin, WanderWaitTimeMax);
            }
        }

        TryDetectPlayer();
        DebugPlus.DrawSphere(wanderAroundRandomPoint, 0.1f);
    }


    private void STATE_WanderAround_End() {
    }

    protected virtual void STATE_Taunt_Start() {
        _animator.SetTrigger("Taunt");
        // Stops the agent in place by targeting its own position.
        _navMeshAgent.destination = transform.position;
    }

    private void STATE_Taunt_Update() {
        // Reset only on the timer-driven exit, so under animation control the timer keeps growing.
        tauntTimer += Time.deltaTime;
        if (!TauntControlledByAnimation && tauntTimer >= TauntTime) {
            tauntTimer = 0;
            RunState(NextStateAfterTaunt);
        }
    }

    public void STATE_Taunt_End() {
    }

    protected virtual void STATE_Animation_Start() {
    }

    protected virtual void STATE_Animation_Update() {
        if (IsTryingToDetecPlayer) TryDetectPlayer();
    }

    protected virtual void STATE_Animation_End() {
        // Tells the animator to leave the animation on any exit from Animation.
        _animator.SetTrigger("animationStop");
    }

    protected virtual void STATE_Pain_Start() {
        _animator.SetTrigger("Pain");
        // Guarded because the agent may be disabled or off the mesh, e.g. after a jump or fall.
        if (_navMeshAgent.isOnNavMesh) _navMeshAgent.destination = transform.position;
    }

    private void STATE_Pain_Update() {
        painTimer += Time.deltaTime;
        // The timer exit also waits for IsGrounded, so the agent stays in Pain until it lands.
        if (!PainControlledByAnimation && painTimer >= PainTime && IsGrounded) {
            painTimer = 0;
            RunState(NextStateAfterPain);
        }
    }

    protected virtual void STATE_Pain_End() {
    }

    #region falltime test

    /// <summary>
    /// Cancels any jump and hands the body to physics until Fall ends.
    /// </summary>
    protected void STATE_Fall_Start() {
        _animator.Play("Idle");
        jumpTimer = 0f;
        isJumping = false;
        _navMeshAgent.enabled = false;
        Rigidbody.isKinematic = false;

        OnFall?.Dispatch();
    }

    protected bool isJumping;
    private float jumpTimer;
    private float destinationUpdateTimer;

    private float tauntTimer;

    private float fallTimer;

    private float afterGetUpTimer;

    private void STATE_Fall_Update() {
        // Dereferences FallIndicator even though the lines below check it for null.
        FallIndicator.transform.position = transform.TransformPoint(FallIndicatorTrasformPosOg) + Vector3.up;

        // Counts only while grounded and slower than 1. Bouncing or sliding pauses the count
        // without resetting it.
        if (IsGrounded && Rigidbody.linearVelocity.magnitude < 1f) {
            fallTimer += Time.deltaTime;
            if (fallTimer >= FallTime) {
                afterGetUpTimer += Time.deltaTime;
                if (afterGetUpTimer >= AfterGetUpTime) {
                    // Called once both timers are full; Fall's End then resets them.
                    RunState(NextStateAfterFall);
                }
            }

            // The indicator appears after 0.2 s settled and hides whenever the body is airborne or
            // moving.
            if (fallTimer >= .2f && FallIndicator) {
                FallIndicator.SetActive(true);
            }
        }
        else {
            if (FallIndicator) {
                FallIndicator.SetActive(false);
            }
        }
    }

    private void STATE_Fall_End() {
        if (FallIndicator) {
            FallIndicator.SetActive(false);
        }

        fallTimer = 0f;
        afterGetUpTimer = 0f;

        // Gives control back to the NavMesh and moves every collider in _health.MyColliders to
        // layer PPRHD_AI.
        _navMeshAgent.enabled = true;
        Rigidbody.isKinematic = true;
        _animator.SetTrigger("GetUp");
        foreach (var VARIABLE in _health.MyColliders) {
            VARIABLE.gameObject.layer = LayerMask.NameToLayer("PPRHD_AI");
        }
    }

    #endregion

    private void STATE_Idle_Start() {
    }

    private void STATE_Idle_Update() {
        if (IsTryingToDetecPlayer) TryDetectPlayer();
    }

    private void STATE_Idle_End() {
    }
}
