/*
 * Idle-style state that plays a named animator state, watches for the player and switches to Chase
 * on detection. The animation name is also what it saves and loads.
 */
using System;
using Extensions;
using UnityEngine;

namespace AI.States
{
    [Serializable]
    public class AnimationState : AIState
    {
        private string _playedAnimation;

        public bool IsTryingToDetectPlayer = true;
        
        public override PPRHD_AI_State Type => PPRHD_AI_State.Animation;

        public override void OnEnter(params object[] args)
        {
            // Replays the animation stored by PlayAnimation or Load, so re-entering or restoring
            // the state resumes the same clip.
            if (!_playedAnimation.IsNullOrEmpty())
                PlayAnimation(_playedAnimation);
        }

        public override void OnUpdate(float deltaTime)
        {
            if (IsTryingToDetectPlayer)
            {
                Agent.TryDetectPlayer();
            }
            
            // This is checked even when detection is off here, so a detection made by other means
            // still starts the chase.
            if (Agent.Sensor.IsPlayerDetected)
            {
                RunState(PPRHD_AI_State.Chase);
            }
        }

        public override void OnExit()
        {
            Animator.SetTrigger("animationStop");
        }

        public void PlayAnimation(string animationName)
        {
            _playedAnimation = animationName;
            // Layer -1 with a random normalized time starts the clip at a random point in its
            // cycle.
            Animator.Play(animationName, -1, UnityEngine.Random.value);
        }

        public override object Save() => _playedAnimation;
        public override void Load(string raw) => _playedAnimation = raw;
    }
}
