/*
 * Drives one enemy. Construct gathers its components (health, sensor, path controller, animator,
 * weak points) and subscribes to damage, death and detection. Each frame it picks a triggerable AI
 * state, feeds animator parameters, smooths the graphics onto the ground and ticks the current
 * state. Movement goes through GoToPosition and SetPathDestination on the nav-mesh path
 * controller; an off-mesh link becomes a tweened jump under the Jumping flag. Once the player is
 * dead, requested states are redirected to a PlayerDeadState. Load stores _lastSaved, and OnStart
 * later reads it to restore health and re-run the saved state, so Load must come before OnStart.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AI.States;
using Assets.Scripts.Utils;
using DG.Tweening;
using FlowCanvas;
using FMODUnity;
using ModestTree;
using NavMeshComponents;
using DALDELOR.Scripts.ToolsEngine;
using Pathfinding;
using Sigtrap.Relays;
using UniRx;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Serialization;
using Zenject;
using Random = UnityEngine.Random;
using Sirenix.Utilities;
using URuntimeGizmos;
using SWS;
using Extensions;
using Saves;

namespace AI.Agents
{
    /// <summary>
    /// Serves as an IAgent for code that only needs state, speed, sounds and transform, and as an
    /// ISavable through Save, Load and SaveId.
    /// </summary>
    public class AIAgent : AIAgentBase, IAgent, ISavable
    {
        /// <summary>
        /// Construct also assigns this from the PPRHD_player_locomotion_rb singleton, so after
        /// Construct the singleton instance is what the agent uses.
        /// </summary>
        [Inject]
        public PPRHD_player_locomotion_rb Player { get;  private set; }

        /// <summary>
        /// Holds runtime flags such as Jumping and PlayerWasDetected; SubscribeFlags resets
        /// jumpTimer whenever Jumping is cleared.
        /// </summary>
        [field: SerializeField]
        public AgentFlags Flags { get; private set; } = new AgentFlags();

        /// <summary>
        /// RunState writes this from CurrentStateType just before the base switches state, so it
        /// holds the state that was running before the latest switch.
        /// </summary>
        public PPRHD_AI_State LastState { get; private set; }

        /// <summary>
        /// When non-empty, the death listener in Construct unlocks this lore node.
        /// </summary>
        [Header("Lore")]
        public string loreNode = "";

        /// <summary>
        /// Percent chance, checked each time the idle sound timer finishes, of playing an idle
        /// sound while in Idle, WanderAround, StareAt or Patrol.
        /// </summary>
        public int talkChancePercent = 25;

        [Inject]
        private Storage.IJsonSerializer _jsonSerializer;

        private ToBeSaved _toBeSaved;
        /// <summary>
        /// Caches the ToBeSaved component on first use; its Guid identifies this agent's entry in
        /// save data.
        /// </summary>
        public string SaveId => (_toBeSaved ??= GetComponent<ToBeSaved>()).Guid;
        /// <summary>
        /// When set, damage never turns an in-air jump into a Fall through the generic branch in
        /// Construct, and flee-on-damage is skipped.
        /// </summary>
        [Header("Boss")]
        public bool IsMeLastBoss;
        public PPRHD_AI_Health Health { get; private set; }
        public MELDEVO_AI_Sensor Sensor { get; private set; }
        public PPRHD_TokenBankUser TokenBankUser { get; private set; }
        public Animator Animator { get; private set; }
        /// <summary>
        /// Created in Construct as a NavMeshWrapper over the NavMeshAgent; the movement, grounding
        /// and nav-mesh recovery code all go through it.
        /// </summary>
        public AI.PathFinding.IPathController PathController { get; private set; }

        public Gameplay.Armor Armor { get; private set; }
        public PPRHD_BossStages BossStages { get; private set; }

        public Transform Transform => transform;
        /// <summary>
        /// Degrees per second for RotateTowardsLookDirection; at a 0.02 s step the body turns at
        /// most 7.2 degrees.
        /// </summary>
        public const float ROTATION_SPEED = 360f;
        /// <summary>
        /// Horizontal facing direction. It is set from velocity in FixedUpdate, from the target in
        /// RotateAgentInstant, or from outside, and RotateAgent turns toward it.
        /// </summary>
        public Vector3 LookDirection { get; set; }

        public Quaternion Rotation {
            get => transform.rotation;
            set => transform.rotation = value;
        }

        public Vector3 Position {
            get => transform.position;
            set => transform.position = value;
        }

        public GameObject GameObject => gameObject;

        public int Tier => Proto.Tier.Get(EnemyType, 1);

        /// <summary>
        /// Reports None when no state is running, so callers never need a null check.
        /// </summary>
        public PPRHD_AI_State CurrentStateType => CurrentState.Value?.Type ?? PPRHD_AI_State.None;

        /// <summary>
        /// A single instance that ResolveModifiers fills in place; UpdateWalkTimeScale reads it
        /// directly without triggering a re-resolve.
        /// </summary>
        private readonly Difficulties.EnemyModifiers _modifiers = new Difficulties.EnemyModifiers();

        /// <summary>
        /// These explicit IAgent members forward to the public members; MovingSpeed reads and
        /// writes the same field that Construct randomizes.
        /// </summary>
        PPRHD_AI_State IAgent.CurrentState => CurrentStateType;
        PPRHD_Data_EnemySoundPack IAgent.SoundPack => SoundPack;
        float IAgent.MovingSpeed
        {
            get => MovingSpeed;
            set => MovingSpeed = value;
        }

        private PPRHD_EnemyType _enemyType = PPRHD_EnemyType.Empty;
        public bool IsDebugging
        {
            get => _isDebugging;
            set => _isDebugging = value;
        }

        public PPRHD_EnemyType EnemyType { get => _enemyType; set => _enemyType = value; }


        /// <summary>
        /// Construct sets both to the initial position. Load sets StartPosition to the sampled
        /// saved position and SpawnPosition to the saved spawn. OnStart sets SpawnPosition only
        /// when nothing set it earlier.
        /// </summary>
        public Vector3 StartPosition { get; private set; }
        public Vector3 SpawnPosition { get; private set; }

        public Rigidbody Rigidbody { get; private set; }

        private PPRHD_AI_AnimatorMethodsReplicator _pprhdAIAnimatorMethodsReplicator;
        public PPRHD_AI_AnimatorMethodsReplicator AnimatorMethodsReplicator => _pprhdAIAnimatorMethodsReplicator;
        
        private DontGoThroughThings _dontGoThroughThings;

        public DontGoThroughThings DontGoThroughThings => _dontGoThroughThings;

        public List<WeakPoint> WeakPoints { get; private set; }

        /// <summary>
        /// OnWeakPointDestroyed fires for each weak point death. OnAllWeakPointsDestroyed fires
        /// when a death leaves every weak point dead.
        /// </summary>
        public Relay<WeakPoint> OnWeakPointDestroyed = new Relay<WeakPoint>();
        public Relay OnAllWeakPointsDestroyed = new Relay();

        /// <summary>
        /// Entries whose objects were destroyed are removed at the start of every Update.
        /// </summary>
        public List<PPRHD_PRJ_base> _projectiles = new List<PPRHD_PRJ_base>();

        [Header("Sounds")]
        public PPRHD_Data_EnemySoundPack SoundPack;
        public readonly Relay OnFall = new Relay();
        public Relay<GameObject> OnSomethingWasTargeted { get; } = new Relay<GameObject>();
        
        [Header("Move")]
        public float MovingSpeed = 4f;
        /// <summary>
        /// Used as the approximate degrees per second of the in-air turn in FixedUpdate.
        /// </summary>
        public float airAngularSpeed = 360f;

        /// <summary>
        /// When set, IsGrounded always reports true and Construct disables the path controller.
        /// </summary>
        public bool ignoreGround;
        public bool everyAxisRotation;
        /// <summary>
        /// Layers hit by the sphere cast and ray in IsGrounded.
        /// </summary>
        public LayerMask groundMask;
        /// <summary>
        /// Visual child that Update eases toward the ground hit height, or back to local zero.
        /// </summary>
        public Transform GraphicsTransform;
        public GameObject FallIndicator;
        public GameObject FinalBlowIndicator;
        
        [Header("Jump")]
        public float heightFromEnd = 1.5f;
        internal float protectedJumpTime = 1f;
        /// <summary>
        /// Written as a side effect of every IsGrounded read; Update reads IsGrounded first and
        /// then uses this hit's point.
        /// </summary>
        private RaycastHit groundedHit;
        private float jumpTimer;

        [Header("DEBUG")]
        public bool DebugMessages;
        /// <summary>
        /// Makes the first non-straight GoToPosition call choose an intermediate point even before
        /// the direction timer finishes.
        /// </summary>
        private bool firstTimeMovingNonStraight = true;
        private Vector3 _currentMovementPosition;
        /// <summary>
        /// Load sets this so that OnStart keeps the saved spawn position instead of overwriting it
        /// with the current position.
        /// </summary>
        private bool _isSpawnPositionSet;
        /// <summary>
        /// Ensures the animation phase is randomized only once; OnEnable retries when the animator
        /// was inactive during Construct.
        /// </summary>
        private bool _isAnimationStartRandomized;

        /// <summary>
        /// Cache keys for Modifiers: the difficulty config object and enemy type the current
        /// _modifiers were resolved for.
        /// </summary>
        private Configs.Difficulty _modifiersDifficulty;
        private PPRHD_EnemyType _modifiersEnemyType;
        private bool _isModifiersResolved;
        /// <summary>
        /// Set by ResolveModifiers and consumed by UpdateWalkTimeScale, so the animator TimeScale
        /// is written once per resolve rather than every frame.
        /// </summary>
        private bool _isWalkTimeScaleDirty;

        private ManualTimer _idleSoundTimer;

        /// <summary>
        /// Re-resolves lazily when first read, when the difficulty service hands out a different
        /// config object (an identity check, not a content check), or when EnemyType has changed
        /// since the last resolve. Switching difficulty therefore takes effect on the next read.
        /// </summary>
        public Difficulties.EnemyModifiers Modifiers
        {
            get
            {
                var difficulty = Difficulties.DifficultiesService.Instance?.CurrentDifficultyConfig;
                if (!_isModifiersResolved
                    || !ReferenceEquals(difficulty, _modifiersDifficulty)
                    || EnemyType != _modifiersEnemyType)
                {
                    ResolveModifiers(difficulty);
                }

                return _modifiers;
            }
        }

        /// <summary>
        /// The order of steps matters: Health must exist before the damage and death listeners are
        /// added, and the Animator must be found before RandomizeAnimationStart. The path
        /// controller must exist before rotation is disabled and before ignoreGround can turn it
        /// off.
        /// </summary>
        protected override void Construct()
        {
            base.Construct();

            Health = GetComponent<PPRHD_AI_Health>();
            // AddOnce makes OnDied run for the first death notification only.
            Health.OnDied.AddOnce(_ => OnDied());

            PathController = new AI.PathFinding.NavMeshWrapper(GetComponent<NavMeshAgent>());
            Rigidbody = GetComponent<Rigidbody>();

            // Animator stays null when no child Animator exists. RandomizeAnimationStart and
            // UpdateWalkTimeScale check for that case.
            if (GetComponentInChildren<Animator>())
            {
                Animator = GetComponentInChildren<Animator>();
            }

            Player = Singleton<PPRHD_player_locomotion_rb>.Instance;
            Sensor = GetComponent<MELDEVO_AI_Sensor>();
            TokenBankUser = GetComponent<PPRHD_TokenBankUser>();

            StartPosition = SpawnPosition = transform.position;
            // A random initial phase spreads the agents' 0.5 s nav-mesh validity checks across
            // frames instead of running them all on the same frame.
            _validPositionTimer = Random.Range(0f, VALID_POSITION_CHECK_INTERVAL);

            _pprhdAIAnimatorMethodsReplicator =
                GetComponentInChildren<PPRHD_AI_AnimatorMethodsReplicator>();

            // For every hit, the shot-based fall check runs first. Then, except for the excluded
            // types, an airborne jumping agent is knocked into Fall by any damage other than
            // BulletGeneric. Finally any flee-on-damage state is pointed away from the hit.
            Health.OnDamaged.AddListener(damage =>
            {
                TryFallFromJumpByShot(damage);

                // These enemy types return here, but TryFallFromJumpByShot above has already run
                // for them.
                if (IsMeLastBoss || EnemyType is PPRHD_EnemyType.Berserker or PPRHD_EnemyType.Mancubus or PPRHD_EnemyType.Brute or PPRHD_EnemyType.CryingMan) return;
                
                if (!IsGrounded
                    && Flags.Has(AgentFlag.Jumping)
                    && CurrentStateType != PPRHD_AI_State.Fall
                    && CurrentStateType != PPRHD_AI_State.JumpAttack
                    && damage.DamageType != PPRHD_damage_type.BulletGeneric)
                {
                    // Cancelling first disables the path controller and kills the jump tween, so
                    // the Fall state and the impulse, 1.5 times the hit force along the hit
                    // direction, are not overridden by the tween.
                    CancelJump();
                    RunState(PPRHD_AI_State.Fall);
                    Rigidbody.AddForce(damage.HitDirection * damage.HitForce * 1.5f, ForceMode.Impulse);
                }
                
                var fleeState = GetState<FleeState>();
                if (fleeState is not null && fleeState.fleeOnDamage)
                {
                    fleeState.SetFleeFromPosition(damage.HitPosition);
                }
            });

            Health.OnDied.AddListener(damage =>
            {
                if (loreNode != "")
                {
                    Singleton<PPRHD_Game>.Instance.UnlockLore(loreNode);
                }
                    
            });

            // On detection, a flee-from-shot state is set to flee from the agent's current
            // position.
            Sensor.OnPlayerDetected.AddListener(() =>
            {
                var fleeState = GetState<FleeState>();
                if (fleeState is not null && fleeState.fleeFromShot)
                {
                    fleeState.SetFleeFromPosition(transform.position);
                }
            });

            MovingSpeed *= Random.Range(0.7f, 1.3f);

            // Facing is handled by FixedUpdate and RotateAgent, so the nav agent must not rotate
            // the transform itself.
            PathController.UpdateRotation = false;

            RandomizeAnimationStart();

            SubscribeFlags();
            
            if (ignoreGround)
            {
                PathController.Enabled = false;
            }

            _idleSoundTimer = new ManualTimer(1.5f);

            // DontGoThroughThings, when present, starts disabled.
            if (TryGetComponent(out _dontGoThroughThings))
            {
                _dontGoThroughThings.enabled = false;
            }

            Armor = GetComponent<Gameplay.Armor>();
            BossStages = GetComponent<PPRHD_BossStages>();

            InitializeWeakPoints();
        }

        /// <summary>
        /// Collects child weak points once at construction, so weak points added later are not
        /// tracked. With none, neither relay ever fires. Each point subscribes once, and the
        /// foreach variable is fresh per iteration, so each callback reports its own point.
        /// </summary>
        private void InitializeWeakPoints()
        {
            WeakPoints = GetComponentsInChildren<WeakPoint>().ToList();

            foreach (var weakPoint in WeakPoints)
            {
                weakPoint.OnDied.AddOnce(_ => OnWeakPointDestroySubscribe(weakPoint));
            }

            void OnWeakPointDestroySubscribe(WeakPoint weakPoint)
            {
                OnWeakPointDestroyed.Dispatch(weakPoint);

                if (WeakPoints.All(w => w.IsDead))
                {
                    OnAllWeakPointsDestroyed.Dispatch();
                }
            }
        }

        private void SubscribeFlags()
        {
            Flags.OnClear(AgentFlag.Jumping, () => jumpTimer = 0);
        }

        /// <summary>
        /// Empty hook for subclasses; nothing in this class calls it.
        /// </summary>
        public virtual void ApplyTier(Proto.Tier tier) { }

        /// <summary>
        /// Disabling the loot dropper before dying keeps this death from dropping loot; DieSimple
        /// runs with damage set to false.
        /// </summary>
        public void SilentKill()
        {
            if (TryGetComponent<PPRHD_LootDropper_base>(out var lootDropper))
            {
                lootDropper.enabled = false;
            }
            
            Health.DieSimple(damage: false);
        }

        protected virtual void OnEnable()
        {
            RandomizeAnimationStart();
        }

        /// <summary>
        /// Restarts the current layer-0 animation at a random normalized time in 0 to 1, so
        /// identical agents do not animate in lockstep.
        /// </summary>
        private void RandomizeAnimationStart()
        {
            if (_isAnimationStartRandomized || Animator == null || !Animator.isActiveAndEnabled) return;

            _isAnimationStartRandomized = true;
            var animatorStateInfo = Animator.GetCurrentAnimatorStateInfo(0);
            Animator.Play(animatorStateInfo.fullPathHash, -1, Random.Range(0f, 1f));
        }
        /// <summary>
        /// ApplyHealthModifier depends on _lastSaved, so Load must already have run. A saved state
        /// of None leaves the base's start state in place.
        /// </summary>
        protected override void OnStart()
        {
            base.OnStart();
            ApplyHealthModifier();

            if (!_isSpawnPositionSet)
            {
                SpawnPosition = Position;
                _isSpawnPositionSet = true;
            }

            if (_lastSaved is not null && _lastSaved.State != PPRHD_AI_State.None)
            {
                LastState = PPRHD_AI_State.None;
                RunState(_lastSaved.State);
            }
        }

        /// <summary>
        /// A missing difficulty service or config resets _modifiers to defaults. Either way the
        /// walk time scale is marked dirty so the next Update pushes the new speed multiplier to
        /// the animator.
        /// </summary>
        private void ResolveModifiers(Configs.Difficulty difficulty)
        {
            _isModifiersResolved = true;
            _modifiersDifficulty = difficulty;
            _modifiersEnemyType = EnemyType;

            if (difficulty != null)
            {
                difficulty.GetEnemyModifiers(EnemyType, _modifiers);
            }
            else
            {
                _modifiers.Reset();
            }

            _isWalkTimeScaleDirty = true;
        }

        /// <summary>
        /// Runs once from OnStart. Example with multiplier 1.5: max health 100 becomes 150; current
        /// health becomes 150 without a save, or the saved value with one. A multiplier of about 1,
        /// or a dead agent, leaves health unchanged.
        /// </summary>
        private void ApplyHealthModifier()
        {
            var mp = Modifiers.HealthMp;
            
            if (Mathf.Approximately(mp, 1f) || Health.IsDead)
            {
                return;
            }

            Health.HealthAmountMax *= mp;
            Health.HealthAmount = _lastSaved is not null
                ? _lastSaved.Health
                : Health.HealthAmount * mp;
        }

        /// <summary>
        /// Writes MoveSpeedMp to the animator's TimeScale parameter only when one exists; an
        /// inactive animator keeps the flag dirty until it is active.
        /// </summary>
        private void UpdateWalkTimeScale()
        {
            if (!_isWalkTimeScaleDirty || Animator == null || !Animator.isActiveAndEnabled) return;
            _isWalkTimeScaleDirty = false;
            Animator.SetFloatIfExists("TimeScale", _modifiers.MoveSpeedMp);
        }

        /// <summary>
        /// Reused every frame so state selection allocates no new list.
        /// </summary>
        private readonly List<IRandomizedByWeight> _triggeredStatesBuffer = new List<IRandomizedByWeight>();

        /// <summary>
        /// Builds the list of triggerable states that may start now and runs one chosen by
        /// RandomItem over these RandomWeight carriers. When nothing qualifies, the type test below
        /// fails and the current state continues.
        /// </summary>
        private void UpdateTriggerableStates()
        {
            _triggeredStatesBuffer.Clear();

            var currentState = CurrentState.Value;
            foreach (var aiState in States)
            {
                // IsTriggered is evaluated last, so it is skipped for non-triggerable, zero-weight
                // or cooling-down states.
                if (aiState is not TriggerableAIState triggerableState || aiState.RandomWeight <= 0 || triggerableState.IsInCooldownState ||
                    !triggerableState.IsTriggered())
                {
                    continue;
                }

                if (!aiState.IsArmorStateCorrect || !aiState.IsWeakPointsStateCorrect || !aiState.IsHealthStateCorrect || !aiState.IsBossStateCorrect)
                {
                    continue;
                }

                // && binds tighter than ||: during Pain only another Pain may trigger, and during
                // Stun only another Stun.
                if (CurrentStateType is PPRHD_AI_State.Pain && triggerableState.Type is not PPRHD_AI_State.Pain ||
                    CurrentStateType is PPRHD_AI_State.Stun && triggerableState.Type is not PPRHD_AI_State.Stun)
                {
                    continue;
                }

                // The running state gets a veto over each candidate.
                if (currentState is not null && !currentState.CanBeInterrupted(aiState))
                {
                    continue;
                }

                _triggeredStatesBuffer.Add(aiState);
            }

            if (_triggeredStatesBuffer.RandomItem() is TriggerableAIState state)
            {
                RunState(state);
            }
        }
        /// <summary>
        /// Every state switch passes through here: a taunt may be swapped for its follow-up, and
        /// while the player is dead the request is filtered, possibly into PlayerDeadState or null.
        /// </summary>
        protected override AIState RunState(AIState state, params object[] args)
        {
            state = SkipTauntIfNeeded(state);

            if (IsPlayerDead)
            {
                state = FilterStateWhilePlayerDead(state, args);
            }

            LastState = CurrentStateType;
            return base.RunState(state, args);
        }

        /// <summary>
        /// Reports false when there is no player or no player health, so no dead-player filtering
        /// happens then.
        /// </summary>
        private bool IsPlayerDead =>
            Player != null
            && Player.Health != null
            && Player.Health.IsDead;

        // Player position; once the player is dead, the camera position is used when available.
        public Vector3 PlayerBodyPosition => IsPlayerDead && Player.PlayerCamera != null
            ? Player.PlayerCamera.transform.position
            : Player.transform.position;

        /// <summary>
        /// Created lazily and added to the state list the first time any path asks for it.
        /// </summary>
        private PlayerDeadState _playerDeadState;

        /// <summary>
        /// Set on the first request for the dead state and never cleared in this class; from then
        /// on calm states are redirected too.
        /// </summary>
        private bool _reactedToPlayerDeath;

        private PlayerDeadState GetPlayerDeadState()
        {
            _reactedToPlayerDeath = true;
            if (_playerDeadState is null)
            {
                _playerDeadState = new PlayerDeadState();
                AddState(_playerDeadState);
            }

            return _playerDeadState;
        }

        /// <summary>
        /// Runs every frame while the player is dead. An agent that has not reacted, has not
        /// detected the player and is busy in a non-calm state keeps its behaviour. Otherwise it
        /// switches once interruptible, passing the previous state as an argument.
        /// </summary>
        private void UpdatePlayerDeadReaction()
        {
            var currentState = CurrentState.Value;
            if (currentState is PlayerDeadState)
            {
                return;
            }

            if (!_reactedToPlayerDeath && !Sensor.IsPlayerDetected && !IsCalmState(CurrentStateType))
            {
                return;
            }

            if (!CanBeInterruptedByPlayerDeath())
            {
                return;
            }

            RunState(GetPlayerDeadState(), currentState);
        }

        /// <summary>
        /// Jumps and the listed states finish uninterrupted; since UpdatePlayerDeadReaction retries
        /// each frame, the switch happens as soon as they end.
        /// </summary>
        private bool CanBeInterruptedByPlayerDeath()
        {
            if (Flags.Has(AgentFlag.Jumping))
            {
                return false;
            }

            switch (CurrentStateType)
            {
                case PPRHD_AI_State.Pain:
                case PPRHD_AI_State.Taunt:
                case PPRHD_AI_State.Fall:
                case PPRHD_AI_State.Stun:
                case PPRHD_AI_State.Animation:
                case PPRHD_AI_State.JumpToPositionState:
                case PPRHD_AI_State.JumpAttack:
                case PPRHD_AI_State.FinalBlow:
                    return false;
                default:
                    return true;
            }
        }

        private static bool IsCalmState(PPRHD_AI_State state) =>
            state is PPRHD_AI_State.Idle
                or PPRHD_AI_State.Patrol
                or PPRHD_AI_State.WanderAround
                or PPRHD_AI_State.WalkToPos
                or PPRHD_AI_State.Animation;

        /// <summary>
        /// Pain, Fall, Stun and PlayerDead always pass. Taunt passes only when the first argument
        /// is a PlayerDeadState. Calm states pass until the agent has reacted. Anything else
        /// becomes PlayerDeadState; for example, a Chase request returns the dead state.
        /// </summary>
        private AIState FilterStateWhilePlayerDead(AIState state, object[] args)
        {
            if (state is null) return null;

            switch (state.Type)
            {
                case PPRHD_AI_State.Pain:
                case PPRHD_AI_State.Fall:
                case PPRHD_AI_State.Stun:
                case PPRHD_AI_State.PlayerDead:
                    return state;

                // Taunt is allowed through only while transitioning into the dead state.
                case PPRHD_AI_State.Taunt
                    when args.Length > 0 && args[0] is PlayerDeadState:
                    return state;

                default:
                    if (_reactedToPlayerDeath || !IsCalmState(state.Type))
                    {
                        return GetPlayerDeadState();
                    }

                    return state;
            }
        }

        /// <summary>
        /// When the difficulty modifiers skip taunts, the taunt's NextState runs instead; if no
        /// such state exists, the taunt runs anyway.
        /// </summary>
        private AIState SkipTauntIfNeeded(AIState state)
        {
            if (state is not TauntState tauntState || !Modifiers.IsTauntSkipped) return state;
            return GetState(tauntState.NextState) ?? state;
        }

        /// <summary>
        /// Projectiles are pruned even before start. After that: state selection or the dead-player
        /// reaction, nav-mesh tracking, animator parameters, graphics grounding, the current
        /// state's update, and idle chatter.
        /// </summary>
        protected virtual void Update()
        {
            _projectiles.RemoveAll(item => item == null);

            if (!IsStarted)
            {
                return;
            }

            if (IsPlayerDead)
            {
                UpdatePlayerDeadReaction();
            }
            else
            {
                UpdateTriggerableStates();
            }

            UpdateLastValidNavMeshPosition();
            UpdateWalkTimeScale();
            Animator.SetFloat("velocity", PathController.Velocity.magnitude);
            var rigidbodySpeed = Rigidbody.linearVelocity.magnitude;
            // Vertical share of the speed, clamped to -1 to 1; a velocity of (3, 4, 0) gives 4/5 =
            // 0.8. Zero speed gives 0 and avoids dividing by zero.
            var upVelocity = rigidbodySpeed > 0f
                ? Mathf.Clamp(Rigidbody.linearVelocity.y / rigidbodySpeed, -1f, 1f)
                : 0f;
            Animator.SetFloatIfExists("upVelocity", upVelocity);
            
            if (DebugMessages)
            {
                Debug.Log(PathController.Velocity.magnitude);
            }

            // Reading IsGrounded also refreshes groundedHit, which the branch below uses.
            var isGrounded = IsGrounded;
            Animator.SetBool("grounded", isGrounded);
            
            // A factor of deltaTime times 25 moves about 40 percent of the remaining gap per frame
            // at 60 fps. A nav-driven grounded body is pulled to the ground hit height; anything
            // else eases back to local zero.
            if (isGrounded && Rigidbody.isKinematic && PathController.Enabled)
            {
                GraphicsTransform.position = Vector3.Lerp(GraphicsTransform.position, GraphicsTransform.position.WithY(groundedHit.point.y), Time.deltaTime * 25);
            }
            else
            {
                GraphicsTransform.localPosition = Vector3.Lerp(GraphicsTransform.localPosition, Vector3.zero, Time.deltaTime * 25);
            }
            
            // State time is added before OnUpdate, so the state sees a time that includes this
            // frame.
            if (CurrentState.Value is not null)
            {
                CurrentState.Value.IncreaseStateTime(Time.deltaTime);
                CurrentState.Value.OnUpdate(Time.deltaTime);
            }

            // The inner IsAmbush check means idle sounds never play during an ambush. The timer
            // advances only in the four listed states and restarts after each 1.5 s check; at 25
            // percent, about one sound per 6 s.
            if (!Sensor.IsAmbush || !Sensor.SpookAttack)
            {
                if (CurrentStateType is PPRHD_AI_State.Idle 
                    or PPRHD_AI_State.WanderAround 
                    or PPRHD_AI_State.StareAt 
                    or PPRHD_AI_State.Patrol)
                {
                    _idleSoundTimer.Update();
                    if (_idleSoundTimer.IsFinished.Value && !Sensor.IsAmbush)
                    {
                        if (RandomUtil.GetChance(talkChancePercent))
                        {
                            GameSounds.Instance.PlayOneShot(SoundPack.TryGetSound(PPRHD_Data_EnemySoundPack.SoundType.Idle), transform.position);
                        }

                        _idleSoundTimer.Restart();
                    }
                }
            }
        }

        /// <summary>
        /// Airborne facing takes priority and returns early. On the ground, only Chase, Patrol and
        /// WanderAround turn the body by path velocity, and only above 1 unit/s; other states
        /// handle facing themselves.
        /// </summary>
        protected virtual void FixedUpdate()
        {
            if (Flags.Has(AgentFlag.Jumping))
            {
                LookDirection = Rigidbody.linearVelocity.WithY(0);

                if (LookDirection.sqrMagnitude > 0f)
                {
                    var targetLookRotation = Quaternion.LookRotation(LookDirection);
                    var rotationAngle = Quaternion.Angle(Rotation, targetLookRotation);
                    // The factor airAngularSpeed / angle * dt gives a roughly constant turn rate:
                    // 90 degrees off at 360 degrees/s with dt 0.02 gives t = 0.08, about 7.2
                    // degrees. Slerp clamps t to 1, so a tiny or zero angle just snaps.
                    Rotation = Quaternion.Slerp(Rotation, targetLookRotation, 1 / rotationAngle * airAngularSpeed * Time.deltaTime);
                    return;
                }
            }

            if (PathController.Velocity.magnitude > 1)
            {
                if (CurrentStateType == PPRHD_AI_State.Chase || CurrentStateType == PPRHD_AI_State.Patrol || CurrentStateType == PPRHD_AI_State.WanderAround)
                {
                    LookDirection = PathController.Velocity.normalized.WithY(0);
                    
                    if (LookDirection.sqrMagnitude <= 0f)
                    {
                        return;
                    }
                    
                    Rotation = RotateTowardsLookDirection(transform, LookDirection, ROTATION_SPEED);
                }
            }
        }

        /// <summary>
        /// Speed is scaled by the difficulty's move multiplier before use. Straight mode paths
        /// directly to the target. Otherwise the agent heads for an intermediate point along a
        /// rounded direction. After either, reaching an off-mesh link starts a tweened jump.
        /// </summary>
        public void GoToPosition(Vector3 position, float speed, bool straightForward = false, bool rotateTowardsPath = false)
        {
            speed *= Modifiers.MoveSpeedMp;

            if (straightForward)
            {
                if (PathController.Enabled)
                {
                    SetPathDestination(position, speed);
                    _currentMovementPosition = PathController.Destination;

                    if (rotateTowardsPath)
                    {
                        RotateAgentInstant(_currentMovementPosition);
                    }
                }
            }
            else
            {
                _movementChangeDirTimer.Update();
                var timerFinished = _movementChangeDirTimer.IsFinished.Value;

                var agentPosition = transform.position;
                var currToDestinationDir = _currentMovementPosition - agentPosition;
                var deltaAngle = Vector3.Angle(
                    (position - agentPosition).WithY(0),
                    currToDestinationDir.WithY(0));
                // Speed 4 at a 0.02 s frame covers 0.08 units, so an intermediate point nearer
                // than that is replaced before it is reached.
                var isWillReachDestinationNextFrame = currToDestinationDir.magnitude <= speed * Time.deltaTime;
                // A new intermediate point is chosen on the first call, every 1 s, just before
                // arrival, or when the target's horizontal direction differs from the current
                // heading by more than 45 degrees.
                if (timerFinished || firstTimeMovingNonStraight || isWillReachDestinationNextFrame || deltaAngle > 45f)
                {
                    if (firstTimeMovingNonStraight)
                    {
                        firstTimeMovingNonStraight = false;
                    }

                    _currentMovementPosition = GetMovingPosition(position);

                    if (rotateTowardsPath)
                    {
                        RotateAgentInstant(_currentMovementPosition);
                    }

                    _movementChangeDirTimer.Restart();
                }

                if (!_movementChangeDirTimer.IsFinished.Value && PathController.Enabled)
                {
                    SetPathDestination(_currentMovementPosition, speed);
                }
            }

            // SetPathDestination turns off automatic link traversal, so the agent halts on links.
            // The jump tween then carries it to the link end while the path controller stays
            // disabled until the tween completes.
            if (!Flags.Has(AgentFlag.Jumping) && PathController.IsOnOffMeshLink)
            {
                var endPos = PathController.CurrentOffMeshLinkData.endPos;
                Jump(endPos);
                PathController.Enabled = false;
            }
        }

        /// <summary>
        /// When the target is closer than one frame's travel, the agent is placed on it and stopped
        /// instead of pathing. Otherwise the destination is the nearest nav-mesh point within 10
        /// units.
        /// </summary>
        private void SetPathDestination(Vector3 position, float speed)
        {
            var agentToDestinationDir = position - transform.position;
            if (agentToDestinationDir.magnitude < speed * Time.deltaTime)
            {
                Position = position;
                Stop();
                return;
            }

            PathController.AutoTraverseOffMeshLink = false;

            PathController.Speed = speed;
            PathController.TrySamplePosition(position, out var destination, 10f);
            PathController.Destination = destination;
        }

        /// <summary>
        /// Stops by making the current position the destination; with no path controller, or a
        /// disabled one, it does nothing.
        /// </summary>
        public void Stop()
        {
            if (PathController != null && PathController.Enabled)
            {
                PathController.Destination = transform.position;
            }
        }

        public bool IsAtDestinationPosition()
        {
            return (PathController.Destination - transform.position).sqrMagnitude.EqualsTo(0);
        }

        public void RotateAgent()
        {
            Rotation = RotateTowardsLookDirection(transform, LookDirection, ROTATION_SPEED);
        }

        /// <summary>
        /// Turns at most rotationSpeed * deltaTime degrees; a larger gap takes several calls to
        /// close.
        /// </summary>
        private static Quaternion RotateTowardsLookDirection(Transform transform, Vector3 lookDirection, float rotationSpeed)
        {
            var targetRotation = Quaternion.LookRotation(lookDirection, Vector3.up);
            return Quaternion.RotateTowards(transform.rotation, targetRotation, rotationSpeed * Time.deltaTime);
        }

        /// <summary>
        /// Keeps the full distance to the destination, vertical part included, but moves along the
        /// rounded direction at the agent's own height. The result can therefore lie off the
        /// straight line to the target.
        /// </summary>
        private Vector3 GetMovingPosition(Vector3 destination)
        {
            var currentPosition = transform.position;
            var distanceToDestination = Vector3.Distance(currentPosition, destination);
            var roundedDirection =
                PPRHD_static_tools.RoundDirection(
                    PPRHD_static_tools.GetDirectionAtoB(currentPosition, destination.WithY(currentPosition.y)));

            return currentPosition + roundedDirection * distanceToDestination;
        }


        /// <summary>
        /// Starts the WalkToPos state with an empty string and the position as arguments.
        /// </summary>
        protected virtual void StartJustMovingToPosition(Vector3 position)
        {
            RunState(PPRHD_AI_State.WalkToPos, "", position);
        }

        private readonly ManualTimer _movementChangeDirTimer = new ManualTimer(1.0f);

        private ObjectCenter _objectCenter;

        /// <summary>
        /// The ObjectCenter lookup is cached on first use; without one, the agent's own transform
        /// is the center.
        /// </summary>
        public Transform CenterTransform => (_objectCenter ??= GetComponentInChildren<ObjectCenter>())?.transform ?? transform;
        public Vector3 CenterPosition => CenterTransform.position;

        /// <summary>
        /// The ObjectCenter height is used only after CenterTransform has cached it; until then the
        /// path controller's height is returned.
        /// </summary>
        public float Height
        {
            get
            {
                if (_objectCenter != null)
                    return _objectCenter.Height;
                return PathController.Height;
            }
        }

        // NavMeshAgent radius scaled by the larger horizontal scale of the agent.
        public float BodyRadius
        {
            // For example, radius 0.5 with lossy scale (2, 1, -3) gives 0.5 * 3 = 1.5. Without a
            // NavMeshAgent the result is 0.
            get
            {
                var navMeshAgent = PathController?.NavMeshAgent;
                if (!navMeshAgent)
                {
                    return 0f;
                }

                var baseScale = transform.lossyScale;
                return navMeshAgent.radius *
                       Mathf.Max(Mathf.Abs(baseScale.x), Mathf.Abs(baseScale.z));
            }
        }

        /// <summary>
        /// Casts down from 0.26 above the center: a 0.25-radius sphere first, then, on a miss, a
        /// ray 0.25 longer. Distances use ObjectCenter height + 0.8 when cached, else half the nav
        /// height + 0.2.
        /// </summary>
        public bool IsGrounded
        {
            get
            {
                if (ignoreGround)
                {
                    return true;
                }
                
                var start = CenterPosition + Vector3.up * 0.01f + Vector3.up * 0.25f;
                var dist = _objectCenter != null
                    ? _objectCenter.Height + 0.8f
                    : PathController.Height / 2 + 0.2f;

                bool isSphereCastHit = false;
                bool isRaycastHit = false;

                if (EasyRaycastVisualizer3D.SphereCast(start, 0.25f, Vector3.down, ref groundedHit, dist, groundMask))
                {
                    isSphereCastHit = groundedHit.collider;
                }

                if (!isSphereCastHit)
                {
                    groundedHit =
                        EasyRaycastVisualizer3D.Raycast(start, Vector3.down, dist + 0.25f, groundMask);
                    isRaycastHit = groundedHit.collider;
                }

                return isSphereCastHit || isRaycastHit;
            }
        }

        public bool IsMeLastBossPublic => IsMeLastBoss;

        /// <summary>
        /// Builds a new list on every call, so callers may change it freely.
        /// </summary>
        public List<AIState> AllStates => States.ToList();

        public const string IS_DEBUGGING_TOOLTIP = "Флаг для того, чтобы во время отладки находить конкретного тестируемого агента";

        [SerializeField]
        [Tooltip(IS_DEBUGGING_TOOLTIP)]
        private bool _isDebugging;

        /// <summary>
        /// Linear extrapolation: a velocity of (2, 0, 0) over 0.5 s predicts a point 1 unit ahead
        /// of the center.
        /// </summary>
        public Vector3 GetPredictedCenterPosition(float duration)
        {
            var velocity = PathController?.Velocity ?? Rigidbody?.linearVelocity ?? Vector3.zero;
            return CenterPosition + velocity * duration;
        }

        /// <summary>
        /// Unlike the center prediction, only nav-mesh velocity counts here, so a physics-driven
        /// fall predicts no motion.
        /// </summary>
        public Vector3 GetPredictedPosition(float duration)
        {
            var velocity = PathController != null
                ? PathController.Velocity
                : Vector3.zero;
            return Position + velocity * duration;
        }

        /// <summary>
        /// Calls OnExit on the running state directly, without switching to another state.
        /// </summary>
        public void EndCurrentState() => CurrentState.Value.OnExit();

        private Sequence _jumpingTween;
        /// <summary>
        /// The tween's duration is distance / 10 and its arc height is the vertical difference. A
        /// link 5 across and 3 up gives about 5.83 / 10 = 0.58 s with height 3. SetLink ties the
        /// tween to this GameObject. Completion re-enables the path controller and clears Jumping.
        /// </summary>
        private void Jump(Vector3 targetPos)
        {
            float walkSpeed = 10f;
            var jumpHeight = Mathf.Abs(targetPos.y - transform.position.y);
            float jumpDuration = Vector3.Distance(transform.position, targetPos) / walkSpeed;
            Flags.Set(AgentFlag.Jumping);
            _jumpingTween = transform
                .DOJump(targetPos, jumpHeight, 1, jumpDuration)
                .SetEase(Ease.Linear)
                .SetLink(gameObject)
                .OnComplete(() =>
                {
                    PathController.Enabled = true;
                    Flags.Clear(AgentFlag.Jumping);
                });
        }

        /// <summary>
        /// Picks a point in a sphere of maxRadius around center, so height varies too, and pushes
        /// points nearer than minRadius out to it: a point 1 from center with minRadius 2 moves to
        /// distance 2. Returns center when no nav-mesh point lies within maxRadius.
        /// </summary>
        public Vector3 FindRandomPositionInRadius(Vector3 center, float minRadius, float maxRadius, bool OnlyCanReachNavmesh = false)
        {
            var randomPosition = UnityEngine.Random.insideUnitSphere * maxRadius;

            randomPosition += center;

            if (Vector3.Distance(center, randomPosition) < minRadius)
            {
                randomPosition = (randomPosition - center).normalized * minRadius + center;
            }

            if (!PathController.TrySamplePosition(randomPosition, out var result, maxRadius))
            {
                return center;
            }

            return result;
        }

        /// <summary>
        /// Returns the sampled point whether or not sampling succeeded.
        /// </summary>
        public Vector3 SampleNavMeshPoint(float radius, Vector3 sourcePoint)
        {
            PathController.TrySamplePosition(sourcePoint, out var targetPos, radius, 1);
            sourcePoint = targetPos;
            return sourcePoint;
        }

        /// <summary>
        /// Samples a navmesh point with a path near the source point; failing that, retries from
        /// the "Default" layer surface found below it.
        /// </summary>
        public bool TrySampleNavMeshPointAlsoGrounded(float radius, Vector3 sourcePoint, out Vector3 sampledPoint)
        {
            if (PathController.TrySamplePositionPath(sourcePoint, out sampledPoint, radius))
            {
                return true;
            }

            // Casts a 0.1-radius sphere up to 100 units down, against the Default layer only.
            if (Physics.SphereCast(new Ray(sourcePoint, Vector3.down), 0.1f, out var hit,
                    100f, LayerMask.GetMask("Default")))
            {
                if (PathController.TrySamplePositionPath(hit.point, out sampledPoint, radius))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Samples the navmesh at our position and then on a ring of points around it, and returns
        /// the first point that has a complete path to the player or the spawn point.
        /// </summary>
        private bool TryFindReachableNavMeshPoint(float radius, int samples, out Vector3 point)
        {
            // Sample 0 is the agent's own position; samples 1 to n lie on a ring of radius/2. With
            // radius 5 and 8 samples: 9 probes, the ring 2.5 units out at 45-degree steps.
            point = default;
            var origin = Position;

            for (var i = 0; i <= samples; i++)
            {
                var sample = origin;
                if (i > 0)
                {
                    var angle = (i - 1) * Mathf.PI * 2f / samples;
                    sample += new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle)) * (radius * 0.5f);
                }

                if (!NavMesh.SamplePosition(sample, out var hit, radius, NavMesh.AllAreas))
                {
                    continue;
                }

                if (!IsConnectedNavMeshPoint(hit.position))
                {
                    continue;
                }

                point = hit.position;
                return true;
            }

            return false;
        }

        /// <summary>
        /// True when a navmesh point forms a complete path to the player or to the spawn point.
        /// </summary>
        private bool IsConnectedNavMeshPoint(Vector3 navMeshPoint)
        {
            if (TryGetPlayerNavMeshPoint(out var playerPoint) && HasCompletePath(navMeshPoint, playerPoint))
            {
                return true;
            }

            return TryGetSpawnNavMeshPoint(out var spawnPoint) && HasCompletePath(navMeshPoint, spawnPoint);
        }

        private bool CanCheckConnectivity => TryGetPlayerNavMeshPoint(out _) || TryGetSpawnNavMeshPoint(out _);

        private NavMeshPath _snapPath;

        /// <summary>
        /// Reuses one NavMeshPath between calls to avoid an allocation per check.
        /// </summary>
        private bool HasCompletePath(Vector3 from, Vector3 to)
        {
            _snapPath ??= new NavMeshPath();
            return NavMesh.CalculatePath(from, to, NavMesh.AllAreas, _snapPath)
                   && _snapPath.status == NavMeshPathStatus.PathComplete;
        }

        private Vector3 _lastPlayerNavMeshPoint;

        private bool _hasLastPlayerNavMeshPoint;

        /// <summary>
        /// Keeps the last successful player sample, so connectivity can still be checked while the
        /// player is off the nav mesh. Returns false only until a first sample succeeds.
        /// </summary>
        private bool TryGetPlayerNavMeshPoint(out Vector3 point)
        {
            if (Player && NavMesh.SamplePosition(Player.transform.position, out var hit, 3f, NavMesh.AllAreas))
            {
                _lastPlayerNavMeshPoint = hit.position;
                _hasLastPlayerNavMeshPoint = true;
            }

            point = _lastPlayerNavMeshPoint;
            return _hasLastPlayerNavMeshPoint;
        }

        /// <summary>
        /// On failure the raw spawn position is still returned, which RespawnAtSpawnPosition uses.
        /// </summary>
        private bool TryGetSpawnNavMeshPoint(out Vector3 point)
        {
            var ok = NavMesh.SamplePosition(SpawnPosition, out var hit, 3f, NavMesh.AllAreas);
            point = ok ? hit.position : SpawnPosition;
            return ok;
        }

        private const float VALID_POSITION_CHECK_INTERVAL = 0.5f;

        private float _validPositionTimer;

        private Vector3 _lastValidNavMeshPosition;

        private bool _hasLastValidNavMeshPosition;

        /// <summary>
        /// Every 0.5 s, records where the nav-driven, kinematic, non-jumping agent stands. A new
        /// point is stored only after moving at least 1 unit, and only when it connects to the
        /// player or spawn.
        /// </summary>
        private void UpdateLastValidNavMeshPosition()
        {
            _validPositionTimer -= Time.deltaTime;
            if (_validPositionTimer > 0f)
            {
                return;
            }

            _validPositionTimer = VALID_POSITION_CHECK_INTERVAL;

            if (!PathController.Enabled
                || !PathController.IsOnNavMesh
                || PathController.IsOnOffMeshLink
                || !Rigidbody.isKinematic
                || Flags.Has(AgentFlag.Jumping))
            {
                return;
            }

            if (_hasLastValidNavMeshPosition && (Position - _lastValidNavMeshPosition).sqrMagnitude < 1f)
            {
                return;
            }

            if (!NavMesh.SamplePosition(Position, out var hit, 1f, NavMesh.AllAreas))
            {
                return;
            }

            if (!IsConnectedNavMeshPoint(hit.position))
            {
                return;
            }

            _lastValidNavMeshPosition = hit.position;
            _hasLastValidNavMeshPosition = true;
        }

        /// <summary>
        /// Connectivity is re-checked because the player may have moved since the point was
        /// recorded.
        /// </summary>
        private bool TryGetLastValidNavMeshPosition(out Vector3 point)
        {
            point = _lastValidNavMeshPosition;
            return _hasLastValidNavMeshPosition
                   && IsConnectedNavMeshPoint(point);
        }

        /// <summary>
        /// Plays spawn particles at both the old and the new position.
        /// </summary>
        private Vector3 RespawnAtSpawnPosition()
        {
            PPRHD_VFX_tools.SpawnParticles(PPRHD_VFX_tools.Data.SpawnLong, Position + Vector3.up, Vector3.up);

            TryGetSpawnNavMeshPoint(out var point);
            SnapToPosition(point);

            PPRHD_VFX_tools.SpawnParticles(PPRHD_VFX_tools.Data.SpawnLong, point + Vector3.up, Vector3.up);
            return point;
        }

        // Moves the agent and its rigidbody to a point, clearing velocity when it is not kinematic.
        public void SnapToPosition(Vector3 position)
        {
            if (!Rigidbody.isKinematic)
            {
                Rigidbody.linearVelocity = Vector3.zero;
                Rigidbody.angularVelocity = Vector3.zero;
            }

            Rigidbody.position = position;
            Position = position;
            
            // Tunneling tracking restarts from the new point.
            if (TryGetComponent(out PPRHD_AntiTunneling antiTunneling))
            {
                antiTunneling.ResetTracking();
            }
        }
        
        /// <summary>
        /// Rotation is unfrozen before control returns to the nav mesh.
        /// </summary>
        public void RestoreNavMeshControl(float radius = 5f, int samples = 8)
        {
            Rigidbody.freezeRotation = false;
            ReturnToNavMesh(radius, samples);
        }

        private const float UNDER_FLOOR_DEPTH = 3f;

        private static int _underFloorMask;

        // True when the agent has sunk below the floor it last stood on.
        public bool IsUnderFloor()
        {
            // Example: floor y 10 and center y 6.5 lies below 7, so the probe casts from y 11 down
            // 4.5 units. It must hit a surface tilted less than 60 degrees with nav mesh within 1
            // unit.
            var floorY = _hasLastValidNavMeshPosition ? _lastValidNavMeshPosition.y : SpawnPosition.y;
            var center = Rigidbody.worldCenterOfMass;
            if (center.y > floorY - UNDER_FLOOR_DEPTH)
            {
                return false;
            }

            // The mask is cached in a static shared by all agents; 0 means it has not been built
            // yet.
            if (_underFloorMask == 0)
            {
                _underFloorMask = LayerMask.GetMask("Default", "PPRHD_Static", "MovingPlatform", "PPRHD_Doors");
            }

            var probeOrigin = new Vector3(center.x, floorY + 1f, center.z);
            if (!Physics.Raycast(probeOrigin, Vector3.down, out var hit,
                    probeOrigin.y - center.y, _underFloorMask, QueryTriggerInteraction.Ignore)
                || hit.normal.y < 0.5f)
            {
                return false;
            }

            return NavMesh.SamplePosition(hit.point, out _, 1f, NavMesh.AllAreas);
        }

        // Makes the agent kinematic, enables nav-mesh control and warps it onto a return point.
        public void ReturnToNavMesh(float radius = 5f, int samples = 8)
        {
            // FindReturnPoint may already have snapped or respawned the agent. The warp then
            // happens only if the re-enabled agent sits on the nav mesh.
            var returnPoint = FindReturnPoint(radius, samples);

            Rigidbody.isKinematic = true;
            PathController.Enabled = true;
            if (PathController.IsOnNavMesh)
            {
                PathController.Warp(returnPoint);
            }
        }

        // Looks for a navmesh point that forms a complete path to the player/spawn, stepping outward
        // over wider radii, then the last valid navmesh position. Otherwise the agent is sent back
        // to its spawn point.
        private Vector3 FindReturnPoint(float radius, int samples)
        {
            // With neither the player nor the spawn reachable for path checks, the agent stays
            // where it is.
            if (!CanCheckConnectivity)
            {
                return Position;
            }

            // Widens the search in three steps: with defaults 5 and 8, radii 5, 10 and 20 with 8,
            // 16 and 16 samples. Then it tries the last valid position before respawning.
            if (TryFindReachableNavMeshPoint(radius, samples, out var point)
                || TryFindReachableNavMeshPoint(radius * 2f, samples * 2, out point)
                || TryFindReachableNavMeshPoint(radius * 4f, samples * 2, out point)
                || TryGetLastValidNavMeshPosition(out point))
            {
                SnapToPosition(point);
                return point;
            }

            return RespawnAtSpawnPosition();
        }

        public bool IsWallBlocks(Vector3 position)
        {
            // Starts 0.25 behind the center and sweeps a 0.25 sphere toward the target, stopping
            // 0.5 short of it. At distance 3 the sweep covers 2.5 units. Only the Default layer
            // counts as wall.
            var lastBlockPos = CenterPosition - (position - CenterPosition).normalized * 0.25f;

            RaycastHit hit = default;
            if (EasyRaycastVisualizer3D.SphereCast(lastBlockPos, 0.25f, position - CenterPosition, ref hit,
                    Vector3.Distance(position, CenterPosition) - 0.5f, LayerMask.GetMask("Default")))
            {
                return true;
            }

            return false;
        }

        public void TryDetectPlayer()
        {
            if (Sensor.IsPlayerDetected)
            {
                OnPlayerDetected();
            }
        }

        public void RotateAgentInstant(Transform TargetTransform)
        {
            LookDirection = PPRHD_static_tools
                .GetDirectionAtoB(Position, TargetTransform.position)
                .WithY(0);

            var rot = Quaternion.LookRotation(LookDirection, Vector3.up);

            Rotation = rot;
        }

        public void RotateAgentInstant(Vector3 position)
        {
            LookDirection = PPRHD_static_tools
                .GetDirectionAtoB(Position, position)
                .WithY(0);

            var rot = Quaternion.LookRotation(LookDirection, Vector3.up);

            Rotation = rot;
        }

        /// <summary>
        /// Kill does not complete the tween, so the OnComplete in Jump that re-enables the path
        /// controller never runs.
        /// </summary>
        public void CancelJump()
        {
            PathController.Enabled = false;
            _jumpingTween?.Kill();
        }

        /// <summary>
        /// Only damage types listed in FallWhenInJumpByShot count, and only while airborne. The
        /// state is re-checked after RunState because the switch can be refused or redirected, for
        /// example into PlayerDeadState; the jump is kept in that case.
        /// </summary>
        private void TryFallFromJumpByShot(PPRHD_Damage damage)
        {
            var damageModifier = Health.DamageModifiers;
            if (!damageModifier || !damageModifier.FallWhenInJumpByShot.Contains(damage.DamageType))
            {
                return;
            }

            if (CurrentStateType == PPRHD_AI_State.Fall || IsGrounded)
            {
                return;
            }

            RunState(PPRHD_AI_State.Fall);
            if (CurrentStateType != PPRHD_AI_State.Fall)
            {
                return;
            }

            CancelJump();
            Rigidbody.AddForce(damage.HitDirection * (damage.HitForce * 1.5f), ForceMode.Impulse);
        }

        /// <summary>
        /// The warning sound plays only on the first detection; PlayerWasDetected blocks repeats.
        /// With IgnoreEverything set, nothing happens.
        /// </summary>
        protected virtual void OnPlayerDetected()
        {
            if (Sensor.IgnoreEverything)
            {
                return;
            }

            if (Flags.Has(AgentFlag.PlayerWasDetected))
            {
                return;
            }

            Flags.Set(AgentFlag.PlayerWasDetected);
            GameSounds.Instance.PlayOneShot(SoundPack.TryGetSound(PPRHD_Data_EnemySoundPack.SoundType.Warn), transform.position);
        }

        protected virtual bool IsPlayerATarget => this is IAggroAgent agent && agent.TargetTransform == Player.transform;

        public Type SavedDataType => typeof(Saved);
        public bool DontSave => false;

        /// <summary>
        /// Only states whose Save returns data are stored, serialized to JSON with their name and
        /// type so Load can match them.
        /// </summary>
        public object Save()
        {
            var savedStates = AllStates
                .Select(s =>
                {
                    var save = s.Save();
                    if (save is not null)
                    {
                        return new SavedState
                        {
                            Name = s.Name,
                            State = s.Type,
                            Json = _jsonSerializer.ToJson(save, true),
                        };
                    }

                    return null;
                })
                .Where(s => s is not null);
            var isPlayerATarget = IsPlayerATarget;

            return new Saved
            {
                Position = Position,
                Rotation = transform.eulerAngles,
                Health = Health.HealthAmount,
                State = CurrentStateType,
                IsPlayerDetected = Sensor.IsPlayerDetected,
                Ambush = Sensor.IsAmbush,
                SpookAttack = Sensor.SpookAttack,
                PlayerIsATarget = isPlayerATarget,
                SavedStates = savedStates.ToArray(),
                HasSpawnPosition = true,
                SpawnPosition = SpawnPosition,
            };
        }

        /// <summary>
        /// Reports being stuck once per StuckTime spent within MoveThreshold of the anchor. With
        /// the defaults, staying within 0.3 units for 1.5 s returns true once, then the timer
        /// starts over. Moving further re-anchors and starts over.
        /// </summary>
        public class AirStuckDetector
        {
            public float StuckTime = 1.5f;
            public float MoveThreshold = 0.3f;

            private float _timer;
            private Vector3 _checkPosition;

            public void Reset(Vector3 position)
            {
                _timer = 0f;
                _checkPosition = position;
            }

            public bool Update(Vector3 position, float deltaTime)
            {
                if ((position - _checkPosition).sqrMagnitude > MoveThreshold * MoveThreshold)
                {
                    Reset(position);
                    return false;
                }

                _timer += deltaTime;
                if (_timer < StuckTime)
                {
                    return false;
                }

                _timer = 0f;
                return true;
            }
        }

        /// <summary>
        /// Load falls back to StartPosition when HasSpawnPosition is false.
        /// </summary>
        [Serializable]
        public class Saved
        {
            public Vector3 Position;
            public Vector3 Rotation;

            public float Health;
            public PPRHD_AI_State State;
            public bool IsPlayerDetected;
            public bool PlayerIsATarget;
            public bool Ambush;
            public bool SpookAttack;
            public SavedState[] SavedStates;
            public bool HasSpawnPosition;
            public Vector3 SpawnPosition;
        }

        [Serializable]
        public class SavedState
        {
            public string Name;
            public PPRHD_AI_State State;
            public string Json;

            public override string ToString() => "Saved " + Name;
        }

        private Saved _lastSaved;
        /// <summary>
        /// Snaps the saved position to the nav mesh within 1 unit before warping there, then resets
        /// position-dependent helpers. States are matched by saved name, falling back to
        /// CheckSpawnState by type; unmatched entries are skipped. _lastSaved stays stored for
        /// OnStart.
        /// </summary>
        public void Load(object data)
        {
            _lastSaved = (Saved)data;
            
            Position = StartPosition = SampleNavMeshPoint(1f, _lastSaved.Position);
            PathController.NavMeshAgent.Warp(StartPosition);
            SpawnPosition = _lastSaved.HasSpawnPosition ? _lastSaved.SpawnPosition : StartPosition;
            _isSpawnPositionSet = true;
            transform.eulerAngles = _lastSaved.Rotation;
            
            if (TryGetComponent(out PPRHD_AntiTunneling antiTunneling))
            {
                antiTunneling.ResetTracking();
            }
            if (TryGetComponent(out PPRHD_AI_PositionLock positionLock))
            {
                positionLock.Anchor();
            }
            
            Health.HealthAmount = _lastSaved.Health;

            foreach (var savedState in _lastSaved.SavedStates)
            {
                var state = AllStates.Find(s => s.Name == savedState.Name)
                            ?? CheckSpawnState(savedState.State);

                if (state is null)
                {
                    continue;
                }

                state.Load(savedState.Json);
            }

            if (_lastSaved.PlayerIsATarget && this is IAggroAgent agent)
            {
                agent.TargetTransform = Player.transform;
            }

            
            Sensor.IsAmbush = _lastSaved.Ambush;
            Sensor.SpookAttack = _lastSaved.SpookAttack;

            if (_lastSaved.IsPlayerDetected)
            {
                Sensor.DetectPlayerOnLoad();
            }
        }

        /// <summary>
        /// Emits the other object's transform for both trigger entries and collisions.
        /// </summary>
        private readonly Subject<Transform> _onCollision = new Subject<Transform>();
        public IObservable<Transform> OnCollision => _onCollision;

        private void OnTriggerEnter(Collider other) => _onCollision.OnNext(other.transform);
        private void OnCollisionEnter(Collision other) => _onCollision.OnNext(other.transform);
    }
}
