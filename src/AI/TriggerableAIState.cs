/*
 * Base for states that fire on a condition. It adds an optional cooldown that starts when the
 * state exits and, if StartCooldowned is set, also when the agent starts.
 */
using UnityTimer;

namespace AI
{
    public abstract class TriggerableAIState : AIState
    {
        public bool HasCooldown;
        public float CooldownTime = 1;

        public bool StartCooldowned;
        private Timer _cooldownTimer;
        
        public abstract bool IsTriggered();
        
        public bool IsInCooldownState { get; private set; }

        protected virtual bool IsCooldownScaledByTempo => true;
        
        /// <summary>
        /// Scaled by attack tempo: CooldownTime 2 with AttackTempoMp 2 gives a 1 second cooldown.
        /// </summary>
        private float CooldownDuration => IsCooldownScaledByTempo 
            ? CooldownTime / Agent.Modifiers.AttackTempoMp 
            : CooldownTime;
        
        public override void OnAgentStart()
        {
            base.OnAgentStart();
            
            if (HasCooldown && StartCooldowned)
            {
                IsInCooldownState = true;
                
                // Cancelling the previous timer stops an older timer from clearing the flag early.
                _cooldownTimer?.Cancel();
                _cooldownTimer = Timer.Register(CooldownDuration, () =>
                {
                    IsInCooldownState = false;
                });
            }
        }

        public override void OnExit()
        {
            base.OnExit();
            if (HasCooldown)
            {
                IsInCooldownState = true;
                
                _cooldownTimer?.Cancel();
                _cooldownTimer = Timer.Register(CooldownDuration, () =>
                {
                    IsInCooldownState = false;
                });
            }
        }

        public override void OnAgentDestroy()
        {
            // The timer is cancelled first so its callback cannot fire after the agent is gone.
            _cooldownTimer?.Cancel();
            base.OnAgentDestroy();
        }
    }
}
