/*
 * A charge attack. It starts along the agent's flat facing direction and, during the first
 * HomeOnPlayerTime seconds, steers toward the target: the override mob if there is one, else the
 * player. It moves toward a point 5 units ahead at _speed each update. The first contact, or
 * proximity for a mob, deals one hit. The charge ends in Rest when Duration passes, when the point
 * ahead cannot be cast to directly, or when it slows to a stop after running far from the target.
 * Explosion, laser or detonation damage cuts it into Pain. OnExit removes the handlers and
 * restores the animator time scale.
 */
namespace AI.States
{
    using System;
    using AI.Agents;
    using AI.Behaviours;
    using Extensions;
    using DALDELOR.Scripts.ToolsEngine;
    using UniRx;
    using UnityEngine;
    using Random = UnityEngine.Random;

    public class RamState : AIState
    {
        private static readonly int _timeScale = Animator.StringToHash("TimeScale");

        public float Duration = 3f;
        public float Speed = 20f;
        public float Damage = 30f;
        public float HitForce = 25f;
        public float HomeOnPlayerTime = 0.5f;
        public float MaxFarDistance = 50f;
        public string chargeEndSound;
        
        private float _speed;
        private Vector3 _directionOnStart;
        private float _timeScaleOnStart;
        private IDisposable _collisionDisposable;
        private bool _targetDamaged;
        /// <summary>
        /// Kept in a field so that OnExit removes the same delegate instance that OnEnter added.
        /// </summary>
        private Action<PPRHD_Damage> _onDamagedHandler;
        
        private const float MOB_HIT_GAP = 0.5f;

        public override PPRHD_AI_State Type => PPRHD_AI_State.Ram;

        private AIAgent TargetMob => (Agent as AggroEnemy)?.TargetOverride;

        public override void OnAgentStart()
        {
            Agent.OnCollision.Subscribe(OnCollision);
        }

        public override void OnEnter(params object[] args)
        {
            _targetDamaged = false;
            _directionOnStart = Agent.Transform.forward.WithY(0f);
            // Saved so that OnExit can restore the playback speed that OnUpdate overrides.
            _timeScaleOnStart = Animator.GetFloat(_timeScale);
            _collisionDisposable = Agent.OnCollision.Subscribe(OnCollision);
            _speed = Speed;

            _onDamagedHandler = OnDamagedDuringRam;
            Health.OnDamaged.AddListener(_onDamagedHandler);
        }

        private void OnDamagedDuringRam(PPRHD_Damage damage)
        {
            var interruptDamage = damage.DamageType is PPRHD_damage_type.Explosion
                or PPRHD_damage_type.Lazer
                or PPRHD_damage_type.ExplosionDetonation;
            if (interruptDamage)
                RunState(PPRHD_AI_State.Pain);
        }

        private void OnCollision(Transform collision)
        {
            // Only one hit per charge, whether on the player or a mob, and none outside the ram:
            // the subscription made in OnAgentStart delivers collisions in every state.
            if (_targetDamaged || Agent.CurrentState.Value != this)
                return;

            var playerHealth = collision.GetComponentInParent<PPRHD_Player_Health>();
            // A mad AggroEnemy's charge passes through the player without hitting.
            if (playerHealth != null && Agent is AggroEnemy { IsMad: true })
                return;

            if (playerHealth != null)
            {
                playerHealth.Damage(new PPRHD_Damage(Damage * Agent.Modifiers.DamageOverrideRatio));
                _targetDamaged = true;
                // The knockback direction is the flat-ish vector to the player plus Vector3.up,
                // renormalized, so it rises at about 45° with magnitude HitForce.
                PPRHD_player_locomotion_rb.Instance.AddForceToPlayerNoControl(
                    (PPRHD_static_tools.GetDirectionAtoB(Agent.transform.position, Player.transform.position).normalized + Vector3.up).normalized
                    * HitForce, ForceMode.Impulse, 0f);
                return;
            }

            var mob = TargetMob;
            // Colliders count only if they belong to the current override mob; other mobs are
            // ignored.
            if (mob == null || !collision.IsChildOf(mob.transform))
                return;

            HitMob(mob);
        }

        private void HitMob(AIAgent mob)
        {
            // Setting the flag first ensures that the collision path and the proximity path can't
            // both hit in the same charge.
            _targetDamaged = true;
            var direction = (PPRHD_static_tools.GetDirectionAtoB(Transform.position, mob.Position).normalized + Vector3.up).normalized;
            mob.Health.Damage(new PPRHD_Damage(Damage * Agent.Modifiers.DamageOverrideRatio, Agent.CenterPosition, direction, HitForce,
                Agent.gameObject));
        }

        public override void OnUpdate(float deltaTime)
        {
            // Animation speed follows the charge speed; for example, Speed 20 over a MovingSpeed
            // of 5 plays at 4×.
            Animator.SetFloat(_timeScale, _speed / Agent.MovingSpeed);

            var mob = TargetMob;
            if (mob != null && !_targetDamaged)
            {
                var mobTargetDistance = (mob.Position - Transform.position).WithY(0f).magnitude;
                // Example: body radii of 1 and 1 plus the 0.5 gap give a hit at 2.5 units of
                // horizontal distance, even without a physics contact.
                var bodiesDistance = Agent.BodyRadius + mob.BodyRadius + MOB_HIT_GAP;
                if (mobTargetDistance <= bodiesDistance)
                {
                    HitMob(mob);
                }
            }

            var targetPos = mob != null ? mob.Position : Player.transform.position;
            var realDirection = (targetPos - Transform.position).normalized;
            var directionDelta = 0.15f;
            if (StateTime <= HomeOnPlayerTime && !_targetDamaged)
            {
                // Each update moves the heading 15% of the way toward the target, so the turn rate
                // depends on frame rate. Homing stops once a hit has landed.
                _directionOnStart = Vector3.Lerp(_directionOnStart, realDirection, directionDelta);
                _directionOnStart.Normalize();
            }

            var nextPointPosition = Transform.position + _directionOnStart * 5f;

            // After half of Duration (1.5 s by default), if the target is at least MaxFarDistance
            // away, speed drops by 100 per second; from 20 it reaches 0.5 in about 0.2 s and the
            // charge ends.
            if (StateTime / Duration >= 0.5f && Vector3.Distance(Agent.transform.position, targetPos) >= MaxFarDistance)
            {
                _speed -= Time.deltaTime * 100f;

                if (_speed <= 0.5f)
                {
                    if (!chargeEndSound.IsNullOrEmpty())
                    {
                        GameSounds.Instance.PlayOneShot(chargeEndSound, Agent.transform.position);
                    }

                    RunState(PPRHD_AI_State.Rest);
                    return;
                }

            }

            if (StateTime > Duration || !Agent.Sensor.CanHitPointCastDirect(nextPointPosition))
            {
                // The shake and end sound play only for the blocked case; a plain timeout goes to
                // Rest quietly.
                if (!Agent.Sensor.CanHitPointCastDirect(nextPointPosition))
                {
                    PPRHD_player_feedback.Instance.ShakeMid(Agent.transform.position);
                    if (!chargeEndSound.IsNullOrEmpty())
                    {
                        GameSounds.Instance.PlayOneShot(chargeEndSound, Agent.transform.position);
                    }
                }

                RunState(PPRHD_AI_State.Rest);
            }
            else
            {
                Agent.GoToPosition(nextPointPosition, _speed, straightForward: true);
            }
        }

        public override void OnExit()
        {
            // Disposing the subscription made in OnEnter stops collisions from reaching
            // OnCollision through it after the charge.
            _collisionDisposable?.Dispose();
            _collisionDisposable = null;

            if (_onDamagedHandler != null)
            {
                Health.OnDamaged.RemoveListener(_onDamagedHandler);
                _onDamagedHandler = null;
            }

            Animator.SetFloat(_timeScale, _timeScaleOnStart);
        }
    }
}
