using System.Collections.Generic;
using AI.Agents;
using AI.States;
using Player;
using UnityEngine;
using UnityEngine.Serialization;

namespace AI.Behaviours
{
    public class AggroEnemy : AIAgent, IAggroAgent
    {
        private const float MAD_RETARGET_INTERVAL = 0.5f;
        private const float MAD_HUNT_RADIUS = 40f;

        /// <summary>
        /// Registry of every enabled AggroEnemy and subclass, shared by all of them. Mad enemies
        /// scan it to choose their prey.
        /// </summary>
        private static readonly List<AggroEnemy> Enemies = new List<AggroEnemy>();
        [System.Serializable]
        public class AggroSetup
        {
            public bool StandStillOnAggro;
            public GameObject Projectile1;
            public List<GameObject> projectiles;
        }
        private Transform _targetTransform;
        private AIAgent _targetOverride;
        private float _madRetargetTimer;
        public Transform TargetTransform
        {
            // The override wins while it is alive. A mad enemy without one gets null here, so
            // TargetAimPosition and DistanceToTarget need a live override or a player target
            // first.
            get => HasTargetOverride ? _targetOverride.transform : (IsMad ? null : _targetTransform);
            set => _targetTransform = value;
        }

        /// <summary>
        /// Unity's bool check treats a destroyed agent as false, so a dead or despawned override
        /// counts as absent.
        /// </summary>
        public bool HasTargetOverride => _targetOverride && !_targetOverride.Health.IsDead;

        public AIAgent TargetOverride => HasTargetOverride ? _targetOverride : null;

        public bool IsMad { get; private set; }

        /// <summary>
        /// Enemies with bossHealth set can never go mad.
        /// </summary>
        public bool CanGoMad => !IsMad && !Health.IsDead && !Health.bossHealth;

        public Vector3 TargetAimPosition =>
            HasTargetOverride ? _targetOverride.CenterPosition : TargetTransform.position;
        protected override bool IsPlayerATarget => base.IsPlayerATarget || HasTargetOverride || IsMad;

        [FormerlySerializedAs("attackSetup")] [SerializeField]
        private AggroSetup aggroSetup;
        public AggroSetup Aggro => aggroSetup;
        
        
        
        protected override void Construct()
        {
            base.Construct();
            Health.OnDamaged.AddListener(RetaliateAgainstMad, false);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // Only enabled enemies are in the registry, so disabled ones are never hunted.
            Enemies.Add(this);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            Enemies.Remove(this);
        }

        public float DistanceToTarget()
        {
            float distance = Vector3.Distance(Position, TargetTransform.position);
            // An override is measured to its body surface: 5 to its centre with radius 1 gives 4.
            // The player is measured centre to centre.
            return HasTargetOverride ? distance - _targetOverride.BodyRadius : distance;
        }

        // Engage the agent instead of (or before) the player. Overrides replace the
        // player temporarily and cease once the target dies or despawns.
        public void SetTargetOverride(AIAgent target)
        {
            // Null, self and dead targets are ignored, and so is every call on a dead enemy.
            if (!target || target == this || target.Health.IsDead || Health.IsDead) return;
            _targetOverride = target;
            
                // Only passive states are switched to Chase. An enemy already attacking, hurt or
                // stunned keeps its current state.
                var inert = CurrentStateType is PPRHD_AI_State.Idle or PPRHD_AI_State.Patrol
                    or PPRHD_AI_State.WanderAround or PPRHD_AI_State.StareAt or PPRHD_AI_State.WalkToPos;
                if (inert) RunState(PPRHD_AI_State.Chase, "");
            
        }

        public void ClearTargetOverride()
        {
            if (_targetOverride is null) return;
            _targetOverride = null;
            // A mad enemy already hunts on its own — its nulled target will be
            // re-acquired by the next hunt pass, so the player target stays cleared.
            if (Player && !IsMad) _targetTransform = Player.transform;
        }

        // Point both at each other — a one-sided pair only resolves when the GoMad
        // side happens to be the one that finds the other first, so mutual bites
        // make the pairing deterministic.
        public static void PitAgainstEachOther(AggroEnemy first, AggroEnemy second)
        {
            first.SetTargetOverride(second);
            second.SetTargetOverride(first);
        }

        // Frenzies the enemy: drops whatever it was targeting and hunts down any
        // enemy it sees until it dies. "Go mad" is a dead-end state — nothing
        // raises or lowers it afterwards.
        public void GoMad()
        {
            if (!CanGoMad) return;
            // IsMad must be set before ClearTargetOverride so that the player target is not
            // restored.
            IsMad = true;
            // A zero timer makes the first hunt run on the next Update.
            _madRetargetTimer = 0f;
            ClearTargetOverride();
        }

        protected override void Update()
        {
            base.Update();
            // AI-vs-AI pairs drop themselves once either side is gone; the enemy then
            // falls back to the player (once that one dies or despawns, the usual wait).
            if (_targetOverride is not null && !HasTargetOverride) ClearTargetOverride();
            if (IsMad && !HasTargetOverride) HuntNextEnemy();
        }

        private void HuntNextEnemy()
        {
            _madRetargetTimer -= Time.deltaTime;
            // Scans at most once every MAD_RETARGET_INTERVAL (0.5 s) rather than every frame.
            if (_madRetargetTimer > 0f) return;
            _madRetargetTimer = MAD_RETARGET_INTERVAL;

            var enemy = FindNearestEnemy();
            if (enemy) SetTargetOverride(enemy);
        }

        private AggroEnemy FindNearestEnemy()
        {
            AggroEnemy nearest = null;
            var reach = MAD_HUNT_RADIUS;
            // Distances are compared squared: 40 becomes 1600. An enemy exactly 40 away is out of
            // reach, and on equal distances the earlier registry entry wins.
            var bestDistanceSqr = reach * reach;
            foreach (var enemy in Enemies)
            {
                // Destroyed entries are skipped along with self and the dead. Other mad enemies
                // remain valid prey.
                if (!enemy || enemy == this || enemy.Health.IsDead) continue;
                var distanceSqr = (enemy.Position - Position).sqrMagnitude;
                if (distanceSqr >= bestDistanceSqr) continue;
                nearest = enemy;
                bestDistanceSqr = distanceSqr;
            }
            return nearest;
        }

        private void RetaliateAgainstMad(PPRHD_Damage damage)
        {
            // Only a sane enemy with no live override fights back, and only against a mad
            // AggroEnemy.
            if (IsMad || HasTargetOverride || !damage.Attacker) return;
            if (!damage.Attacker.TryGetComponent(out AggroEnemy attacker)) return;
            if (attacker == this || !attacker.IsMad) return;
            SetTargetOverride(attacker);
        }

        protected override AIState RunState(AIState state, params object[] args)
        {
            // While no other enemy is in reach, a mad enemy only takes states that
            // keep it waiting; anything else becomes idle.
            if (IsMad && !HasTargetOverride && state != null
                      && !IsAllowedWhileWaiting(state.Type))
                state = CheckSpawnState(PPRHD_AI_State.Idle);
            return base.RunState(state, args);
        }

        private static bool IsAllowedWhileWaiting(PPRHD_AI_State state) =>
            state is PPRHD_AI_State.Idle or PPRHD_AI_State.Pain or PPRHD_AI_State.Fall or PPRHD_AI_State.Stun
                or PPRHD_AI_State.Animation or PPRHD_AI_State.JumpToPositionState or PPRHD_AI_State.FinalBlow
                or PPRHD_AI_State.PlayerDead;

        protected override void OnPlayerDetected()
        {
            // While the sensor ignores everything, neither the base reaction nor the player target
            // is applied.
            if (Sensor.IgnoreEverything) return;
            base.OnPlayerDetected();
            // This only sets the fallback. An override or madness still decides what the getter
            // returns.
            TargetTransform = Player.transform;
        }
    }
}
