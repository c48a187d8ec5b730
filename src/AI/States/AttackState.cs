/*
 * Runs an aggro enemy's attack. On entry it either stops or keeps closing in, turns to the target
 * and plays a warning sound. The first update that has a target starts a coroutine. That coroutine
 * fires the set number of attack animations and waits after each one, with every wait scaled by
 * the agent's attack tempo. When the series ends it hands over to a taunt or to nextState. The
 * coroutine handle, the animator speed and the attack hold are shared state, so OnExit and
 * OnAgentDied stop the coroutine and put the animator speed back before control moves on.
 * AttackAction plays the strike sound and can spawn a death wave.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using AI.Agents;
using AI.Behaviours;
using Assets.Scripts.Utils;
using Extensions;
using DALDELOR.Scripts.ToolsEngine;
using UnityEngine;

namespace AI.States
{
    /// <summary>
    /// Type reports Attack1, and both Construct (through PainState) and AttackActionCancelCheck
    /// compare the agent's state against that value.
    /// </summary>
    [Serializable]
    public class AttackState : TriggerableAIState
    {
        // Constants
        private const string DEFAULT_ATTACK_TRIGGER = "Attack";

        [Header("Attack")]
        public bool CanBeTriggeredOnAuto = true;
        /// <summary>
        /// Base seconds waited after each attack in a series. It is divided by the tempo, so 0.5 at
        /// tempo 2 waits 0.25 s, and the countdown stops while the attack is held.
        /// </summary>
        public float attackingTime = 0.5f;
        /// <summary>
        /// Number of attacks per series. A value of 0 or less skips the loop and goes straight to
        /// choosing the follow-up state, and a value above 1 enables the pause after the series.
        /// </summary>
        public int attackRepeatingAmount = 1;
        [Tooltip("WORKS ONLY WHEN STAND STILL ON AGRRO!")]
        public float timeAfterSeriesFinished = 3;
        /// <summary>
        /// State run after a series when no taunt is chosen. After the agent falls, Construct also
        /// makes it the state that follows pain.
        /// </summary>
        public PPRHD_AI_State nextState = PPRHD_AI_State.Chase;
        public bool stopOnAttack = true;
        /// <summary>
        /// Distance at or under which the agent stops moving toward the target. It applies on entry
        /// when stopOnAttack is off and during updates while a series runs.
        /// </summary>
        public float minimalStoppingDistance = 2f;
        /// <summary>
        /// When this list is not empty, each attack plays a random animator state named in it, and
        /// attackAnimations and the trigger are ignored.
        /// </summary>
        public List<string> attackAnimationsList = new List<string>();
        /// <summary>
        /// Supplies the attackNumber float set before each trigger. An empty list gets a single 0
        /// added the first time it is used.
        /// </summary>
        public List<int> attackAnimations;
        public bool destroyItSelfOnHit;
        /// <summary>
        /// Resolved through GetAttackTrigger, which uses the default whenever this value is empty
        /// or names a parameter the animator does not have.
        /// </summary>
        public string attackTrigger = DEFAULT_ATTACK_TRIGGER;
        public bool RotateOnAttack = true;
        /// <summary>
        /// Chance passed to RandomUtil.GetChance after each series to pick Taunt instead of
        /// nextState. It is ignored when the agent's modifiers skip taunts.
        /// </summary>
        public float TauntChance = 0.25f;

        [Header("Jumpscares")]
        public bool playJumpscareOnHit;
        public PPRHD_player_camera.JumpScareType JumpScareType;
        public string attackWarnSound;
        /// <summary>
        /// When this is the empty string, AttackAction plays the Attack sound from the agent's
        /// sound pack instead.
        /// </summary>
        public string attackActionSound;

        [Header("DeathWaveOnAttack")]
        public bool spawnDeathWaveOnAttack;
        public float maxRadius = 50f;
        public float speed = 15f;
        public float damage = 10;

        // Fields
        protected bool _isAttackingAlready;
        private int _attacksCounted;
        /// <summary>
        /// Kept so that OnExit and OnAgentDied can stop a series partway through.
        /// </summary>
        private Coroutine _attackCoroutine;

        // Animator tempo
        private bool _isAnimatorTempoSet;

        // Attack hold
        private float _heldAnimatorSpeed;

        // Properties

        public bool IsAttackingAlready => _isAttackingAlready;

        public override PPRHD_AI_State Type => PPRHD_AI_State.Attack1;
        protected AggroEnemy Agent => base.Agent as AggroEnemy;
        /// <summary>
        /// True while HoldAttack has frozen the animator. WaitAttackTime does not count down during
        /// that time.
        /// </summary>
        protected bool IsAttackHeld { get; private set; }

        /// <summary>
        /// Only series of more than one attack get the pause afterwards.
        /// </summary>
        private bool _multipleAttacks => attackRepeatingAmount > 1;

        public override void Construct(AIAgent agent)
        {
            base.Construct(agent);

            // An agent that stands still on aggro goes from pain straight back to Attack1, so it
            // keeps attacking where it is.
            if (Agent.Aggro.StandStillOnAggro)
            {
                Agent.GetState<PainState>().NextState = PPRHD_AI_State.Attack1;
            }
            // This callback, added once, undoes the stand-still setup after a fall: the agent may
            // move again and pain leads to nextState.
            Agent.OnFall.AddOnce(() =>
            {
                Agent.Aggro.StandStillOnAggro = false;
                Agent.GetState<PainState>().NextState = nextState;
            });
        }
        /// <summary>
        /// Resets the series state on every entry. The attack coroutine is started by the first
        /// OnUpdate, not here.
        /// </summary>
        public override void OnEnter(params object[] args)
        {
            SetFlag(AgentFlag.IsAttacking);
            Agent.AnimatorMethodsReplicator.lastAttackState = this;
            _attacksCounted = 0;
            _isAttackingAlready = false;

            if (stopOnAttack)
            {
                Agent.Stop();
            }
            else
            {
                // When the agent is allowed to move, it keeps closing in only while farther than
                // minimalStoppingDistance. For example, a target 5 m away with the default 2 makes
                // it head straight for the target.
                if (Vector3.Distance(Agent.TargetTransform.position, Agent.transform.position) > minimalStoppingDistance)
                    Agent.GoToPosition(Agent.TargetTransform.position, Agent.MovingSpeed, straightForward: true);
            }

            // Snaps the agent to face the target at once. The null check is needed because the
            // target can be missing on entry.
            if (RotateOnAttack)
                if (Agent.TargetTransform)
                {
                    Agent.RotateAgentInstant(Agent.TargetTransform);
                }


            GameSounds.Instance.PlayOneShot(attackWarnSound, Agent.transform.position);
        }

        public override void OnUpdate(float deltaTime)
        {
            // Without a target the state switches to Idle before any code below reads the target.
            if (Agent.TargetTransform == null)
            {
                Agent.RunState(PPRHD_AI_State.Idle);
                return;
            }
            var targetPositionForAttack = Agent.TargetAimPosition;

            if(RotateOnAttack)
            {
                // everyAxisRotation lets the agent pitch toward the aim point. Otherwise Y is
                // zeroed, so it only turns on the horizontal plane.
                if (Agent.everyAxisRotation)
                {
                    Agent.LookDirection = PPRHD_static_tools.GetDirectionAtoB(Position, targetPositionForAttack);
                }
                else
                {
                    Agent.LookDirection = PPRHD_static_tools.GetDirectionAtoB(Position, targetPositionForAttack).WithY(0);
                }

                var targetRotation = Quaternion.LookRotation(Agent.LookDirection, Vector3.up);
                Rotation = targetRotation;
            }

            if(Agent.Aggro.StandStillOnAggro)
            {
                // Agents that stand still on aggro also turn through RotateAgent every frame.
                Agent.RotateAgent();
            }

            // StartCoroutine runs the coroutine up to its first yield right away, so
            // _isAttackingAlready is already true on the next frame and only one series is
            // started.
            if (!IsAttackingAlready)
            {
                _attackCoroutine = Agent.StartCoroutine(AttackCoroutine());
                return;
            }

            // While a series runs, the agent is halted once it is within minimalStoppingDistance.
            // This matters when stopOnAttack was off and the agent is still moving.
            if(Vector3.Distance(Agent.TargetTransform.position, Agent.transform.position) <= minimalStoppingDistance)
            {
                Agent.Stop();
            }
        }
        private IEnumerator AttackCoroutine()
        {
            _isAttackingAlready = true;

            // The tempo scales both the animator speed and every wait. A tempo of 2 plays the
            // animations twice as fast and halves each wait.
            var tempo = Agent.Modifiers.AttackTempoMp;
            SetAnimatorTempo(tempo);

            for (var i = 0; i < attackRepeatingAmount; i++)
            {
                // There are two animation paths: a named state from attackAnimationsList, or the
                // trigger plus attackNumber when that list is empty.
                if (attackAnimationsList.Count <= 0)
                {
                    if(attackAnimations.Count <= 0)
                    {
                        attackAnimations.Add(0);
                    }
                    Animator.SetFloatIfExists("attackNumber", attackAnimations.NextItem());
                    Animator.SetTrigger(GetAttackTrigger());
                }
                else
                {
                    Animator.Play(attackAnimationsList.GetRandomItem());
                }

                // OnSeriesStarted runs once per series, right after the first animation has been
                // started.
                if (i == 0)
                {
                    OnSeriesStarted(tempo);
                }

                // Wait per attack is attackingTime / tempo, for example 0.5 / 1 = 0.5 s, extended
                // by any time the attack is held.
                yield return WaitAttackTime(attackingTime / tempo);
            }

            if (Agent.Aggro.StandStillOnAggro && _multipleAttacks)
            {
                // With the defaults this is 3 / tempo seconds, and it applies only when the agent
                // stands still on aggro and the series has more than one attack.
                yield return new WaitForSeconds(timeAfterSeriesFinished / tempo);
            }

            // Cleared before the state switch, so OnUpdate can start a new series if this state
            // runs again.
            _isAttackingAlready = false;
            if (!Agent.Modifiers.IsTauntSkipped && RandomUtil.GetChance(TauntChance))
            {
                RunState(PPRHD_AI_State.Taunt);
            }
            else
            {
                RunState(nextState);
            }
        }

        /// <summary>
        /// Returns attackTrigger only when it is a non-default name the animator actually has. For
        /// example, "Slash" on an animator without that parameter gives "Attack".
        /// </summary>
        private string GetAttackTrigger()
        {
            if (string.IsNullOrEmpty(attackTrigger) || attackTrigger == DEFAULT_ATTACK_TRIGGER)
            {
                return DEFAULT_ATTACK_TRIGGER;
            }

            return Animator.HasParameter(attackTrigger) ? attackTrigger : DEFAULT_ATTACK_TRIGGER;
        }
        /// <summary>
        /// Hook for subclasses, called once per series with the tempo in use.
        /// </summary>
        protected virtual void OnSeriesStarted(float tempo) { }
        /// <summary>
        /// Decreases the remaining time by Time.deltaTime after each frame, except on frames where
        /// IsAttackHeld is true, so a hold lengthens the wait by its own duration.
        /// </summary>
        private IEnumerator WaitAttackTime(float duration)
        {
            while(duration > 0)
            {
                yield return null;
                if (!IsAttackHeld)
                    duration -= Time.deltaTime;
            }
        }
        /// <summary>
        /// Saves the current animator speed, then sets it to 0. A repeated call returns early so
        /// the saved speed is not overwritten with 0.
        /// </summary>
        protected void HoldAttack()
        {
            if (IsAttackHeld)
                return;

            IsAttackHeld = true;
            _heldAnimatorSpeed = Animator.speed;
            Animator.speed = 0;
        }
        /// <summary>
        /// Does nothing unless the attack is held. Unity's bool check on Animator skips the restore
        /// when the animator is missing or destroyed.
        /// </summary>
        protected void ReleaseAttack()
        {
            if (!IsAttackHeld)
                return;

            IsAttackHeld = false;
            if (Animator)
            {
                Animator.speed = _heldAnimatorSpeed;
            }
        }
        /// <summary>
        /// Stops the coroutine so it cannot switch state later, then restores the held speed and
        /// finally the tempo. For example, an attack held at tempo 1.5 is first restored to 1.5 and
        /// then reset to 1.
        /// </summary>
        public override void OnExit()
        {
            ClearFlag(AgentFlag.IsAttacking);
            if (_attackCoroutine != null)
            {
                Agent.StopCoroutine(_attackCoroutine);
            }
            ReleaseAttack();
            ResetAnimatorTempo();
            base.OnExit();
        }
        /// <summary>
        /// A tempo approximately equal to 1 leaves the animator speed alone and the flag unset, so
        /// ResetAnimatorTempo will not write to it either.
        /// </summary>
        private void SetAnimatorTempo(float tempo)
        {
            if(Mathf.Approximately(tempo, 1))
            {
                return;
            }

            Animator.speed = tempo;
            _isAnimatorTempoSet = true;
        }
        /// <summary>
        /// Sets the speed back to 1 only if SetAnimatorTempo changed it during this attack.
        /// </summary>
        private void ResetAnimatorTempo()
        {
            if (!_isAnimatorTempoSet)
            {
                return;
            }

            _isAnimatorTempoSet = false;
            if (Animator)
            {
                Animator.speed = 1;
            }
        }
        /// <summary>
        /// Plays the strike sound at the agent's position. When spawnDeathWaveOnAttack is on and
        /// the agent is not mad, it also spawns a death wave half a unit above the agent.
        /// </summary>
        public virtual void AttackAction()
        {
            if (attackActionSound != "")
                GameSounds.Instance.PlayOneShot(attackActionSound, Agent.transform.position);
            else
                GameSounds.Instance.PlayOneShot(Agent.SoundPack.TryGetSound(PPRHD_Data_EnemySoundPack.SoundType.Attack), Agent.transform.position);

            if(spawnDeathWaveOnAttack)
            if(!Agent.IsMad)
            {
                Singleton<PPRHD_Game>.Instance.SpawnDeathWave(Agent.transform.position + Vector3.up * 0.5f, maxRadius, speed, damage * Agent.Modifiers.DamageOverrideRatio);
            }
        }
        /// <summary>
        /// True whenever the agent's current state is anything other than Attack1.
        /// </summary>
        protected bool AttackActionCancelCheck()
        {
            if (Agent.CurrentStateType == PPRHD_AI_State.Attack1)
            {
                return false;
            }
            return true;
        }
        public void FlashBeforeAttack()
        {
        }
        /// <summary>
        /// Same cleanup as OnExit except for clearing the IsAttacking flag.
        /// </summary>
        public override void OnAgentDied()
        {
            if (_attackCoroutine != null)
            {
                Agent.StopCoroutine(_attackCoroutine);
            }
            ReleaseAttack();
            ResetAnimatorTempo();
            base.OnAgentDied();
        }
        public override bool IsTriggered()
        {
            return false;
        }
    }
}
