/*
 * Plays a taunt. On entry it stops the agent, turns it toward the target override or the player,
 * fires the animation trigger and plays a sound. It switches to NextState when the timer expires,
 * or, with ControlledByAnimation set, only when FinishTaunt is called. The taunt modifier
 * stretches the duration and slows the animator to match: Time 1 with a modifier of 2 lasts 2 and
 * sets animator speed to 0.5. Exit or death restores speed 1.
 */
using System;
using AI.Agents;
using AI.Behaviours;
using UnityEngine;
using UnityEngine.Serialization;

namespace AI.States
{
    [Serializable]
    public class TauntState : AIState
    {
        public int chanceToStart = 50;
        [FormerlySerializedAs("animationName")] public string triggerName = "Taunt";
        public bool ControlledByAnimation;
        public float Time = 1f;
        public PPRHD_AI_State NextState;
        public string taunSound;
        
        private ManualTimer _tauntTimer;
        private bool _isAnimatorSpeedSet;
        public override PPRHD_AI_State Type => PPRHD_AI_State.Taunt;

        /// <summary>
        /// Pain and Fall can always interrupt a taunt; other states follow the base rule.
        /// </summary>
        public override bool CanBeInterrupted(AIState other)
        {
            if (other.Type == PPRHD_AI_State.Pain || other.Type == PPRHD_AI_State.Fall)
            {
                return true;
            }
            return base.CanBeInterrupted(other);
        }

        public override void Construct(AIAgent agent)
        {
            base.Construct(agent);
            // The duration set here is replaced on every entry by the modified one.
            _tauntTimer = new ManualTimer(Time);
        }

        public override void OnEnter(params object[] args)
        {
            float tauntTimeMp = Agent.Modifiers.TauntTimeMp;
            _tauntTimer.TotalDuration = Time * tauntTimeMp;
            SetAnimatorSpeed(tauntTimeMp);
            Agent.RotateAgentInstant((Agent as AggroEnemy)?.TargetOverride?.Position ?? Agent.PlayerBodyPosition);
            Animator.SetTrigger(triggerName);
            Agent.Stop();

            // An empty taunSound falls back to the sound pack's Warn sound.
            if (taunSound != "")
            {
                GameSounds.Instance.PlayOneShot(taunSound, Agent.transform.position);
            }
            else
            {
                GameSounds.Instance.PlayOneShot(Agent.SoundPack.TryGetSound(PPRHD_Data_EnemySoundPack.SoundType.Warn), Agent.transform.position);
                
            }
        }

        public override void OnUpdate(float deltaTime)
        {
            _tauntTimer.Update();
            if (!ControlledByAnimation && _tauntTimer.IsFinished.Value)
            {
                _tauntTimer.Restart();
                RunState(NextState);
            }
        }

        public void FinishTaunt()
        {
            _tauntTimer.Restart();
            RunState(NextState);
        }

        public override void OnExit()
        {
            ResetAnimatorSpeed();
            base.OnExit();
        }

        public override void OnAgentDied()
        {
            ResetAnimatorSpeed();
            base.OnAgentDied();
        }

        private void SetAnimatorSpeed(float tauntTimeMp)
        {
            // A zero or negative multiplier would give an infinite or negative speed, and one of
            // about 1 needs no change, so both leave the animator alone.
            if (tauntTimeMp <= 0f || Mathf.Approximately(tauntTimeMp, 1f))
            {
                return;
            }

            Animator.speed = 1f / tauntTimeMp;
            _isAnimatorSpeedSet = true;
        }

        private void ResetAnimatorSpeed()
        {
            // Only a speed that this state changed is reset. The Animator check skips a destroyed
            // or missing component.
            if (!_isAnimatorSpeedSet)
            {
                return;
            }

            _isAnimatorSpeedSet = false;
            if (Animator)
            {
                Animator.speed = 1f;
            }
        }

    }
}
