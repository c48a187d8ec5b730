/*
 * A physics-driven knockdown. On entry the agent leaves navmesh control, its rigidbody stops being
 * kinematic, its body can damage things on collision, and a looping stunned sound starts. Each
 * update runs one of two paths. While grounded and slower than 25 units/s, it counts FallDuration
 * and then AfterGetUpDuration before running NextState. Otherwise it hides the indicator and
 * leaves early if the agent is under the floor or stuck in place. OnExit resets the timers, snaps
 * the agent back onto the navmesh, restores the collider layers, triggers the get-up animation and
 * stops the loop; the sound instance is released only on death.
 */
namespace AI.States
{
    using System;
    using AI.Agents;
    using FMOD.Studio;
    using FMODUnity;
    using UnityEngine;
    using Random = UnityEngine.Random;

    [Serializable]
    public class FallState : AIState
    {
        public bool FallAfterBeingMeleed = true;
        public float FallDuration = 3f;
        public float AfterGetUpDuration = 1f;
        public float StuckTime = 1.5f;
        public float StuckMoveThreshold = 0.3f;
        public float StuckSnapRadius = 5f;
        public int StuckSnapSamples = 8;
        public PPRHD_AI_State NextState;
        public override PPRHD_AI_State Type => PPRHD_AI_State.Fall;
        public bool IsFallByExplosion => true;
        public override bool CanBeRestarted => true;

        private float _fallTimer;
        private float _afterGetUpTimer;
        private float _stuckTimer;
        private Vector3 _stuckCheckPosition;
        /// <summary>
        /// Local offset of the indicator, captured once so that OnUpdate can keep it above
        /// CenterTransform as the body tumbles.
        /// </summary>
        private Vector3 _fallIndicatorOriginalPosition;
        private EventInstance _stunnedSoundInstance;
        private MELDEVO_Rigidbody _meldevoRB;

        public override void Construct(AIAgent agent)
        {
            base.Construct(agent);

            if (Agent.FallIndicator)
                _fallIndicatorOriginalPosition = Agent.FallIndicator.transform.localPosition;

            Agent.TryGetComponent(out _meldevoRB);
        }

        /// <summary>
        /// No other state can interrupt a fall; it ends only through its own RunState calls.
        /// </summary>
        public override bool CanBeInterrupted(AIState other) => false;

        public override void OnAgentStart()
        {
            base.OnAgentStart();

            var sound = Agent.SoundPack.TryGetSound(PPRHD_Data_EnemySoundPack.SoundType.Stunned);
            // Without a stunned sound the instance stays unset, and every later use is guarded by
            // isValid.
            if (sound != String.Empty)
                _stunnedSoundInstance = GameSounds.Instance.CreateInstance(sound);
        }

        public override void OnEnter(params object[] args)
        {
            SetFlag(AgentFlag.IsFall);
            Animator.SetBool("IsFall", true);
            _stuckTimer = 0f;
            _stuckCheckPosition = Agent.Position;

            GameSounds.Instance.PlayOneShot("event:/SFX/Enemies/Stunn", Agent.transform.position);
            TryClearFlag(AgentFlag.Jumping);

            PathController.Enabled = false;
            Rigidbody.isKinematic = false;
            if (_meldevoRB)
                _meldevoRB.CanDamageOnCollision = true;

            Agent.OnFall?.Dispatch();

            if (_stunnedSoundInstance.isValid())
                _stunnedSoundInstance.start();

            if (Agent.DontGoThroughThings)
                Agent.DontGoThroughThings.enabled = true;
        }

        public override void OnUpdate(float deltaTime)
        {
            if (Agent.FallIndicator)
                Agent.FallIndicator.transform.position = Agent.CenterTransform.TransformPoint(_fallIndicatorOriginalPosition) + Vector3.up;

            if (Agent.IsGrounded && Rigidbody.linearVelocity.magnitude < 25f)
            {
                _stuckTimer = 0f;
                // The fall timers are cleared only in OnExit, so grounded time builds up across
                // bounces. Example: with FallDuration 3 and AfterGetUpDuration 1, about 4 s of
                // total grounded-and-slow time pass before NextState runs.
                _fallTimer += Time.deltaTime;
                if (_fallTimer >= FallDuration)
                {
                    _afterGetUpTimer += Time.deltaTime;
                    if (_afterGetUpTimer >= AfterGetUpDuration)
                    {
                        RunState(NextState);
                        return;
                    }
                }

                // The indicator appears only after 0.2 s of settled time, so brief touchdowns
                // mid-tumble do not flash it.
                if (_fallTimer >= 0.2f)
                {
                    if (Agent.FallIndicator)
                        Agent.FallIndicator.SetActive(true);
                }
            }
            else
            {
                if (Agent.FallIndicator)
                    Agent.FallIndicator.SetActive(false);

                // when agent below floor
                if (Agent.IsUnderFloor())
                {
                    RunState(NextState);
                    return;
                }

                // Stuck detection runs only on this branch, and the grounded branch resets its
                // timer.
                UpdateStuck(deltaTime);
            }
        }

        private void UpdateStuck(float deltaTime)
        {
            // The threshold is compared squared (0.3 → 0.09), which avoids a square root. Any
            // larger move re-anchors the check and restarts the timer; staying inside for
            // StuckTime (1.5 s) ends the fall.
            if ((Agent.Position - _stuckCheckPosition).sqrMagnitude > StuckMoveThreshold * StuckMoveThreshold)
            {
                _stuckCheckPosition = Agent.Position;
                _stuckTimer = 0f;
                return;
            }

            _stuckTimer += deltaTime;
            if (_stuckTimer < StuckTime)
                return;

            _stuckTimer = 0f;
            RunState(NextState);
        }

        public override void OnExit()
        {
            if (Agent.FallIndicator)
                Agent.FallIndicator.SetActive(false);

            _fallTimer = 0f;
            _afterGetUpTimer = 0f;

            // Puts the agent back onto the navmesh, searching within StuckSnapRadius with
            // StuckSnapSamples samples, since physics may have left it off the mesh.
            Agent.ReturnToNavMesh(StuckSnapRadius, StuckSnapSamples);

            if (_meldevoRB)
                _meldevoRB.CanDamageOnCollision = false;
            Animator.SetBool("IsFall", false);
            Animator.SetTrigger("GetUp");

            GameSounds.Instance.PlayOneShot("SFX/Enemies/GetUp", Agent.transform.position);

            if (_stunnedSoundInstance.isValid())
                _stunnedSoundInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);

            // Every collider of the body goes back onto the AI layer on the way out.
            foreach (var col in Health.MyColliders)
            {
                col.gameObject.layer = LayerMask.NameToLayer("MELDEVO_AI");
            }

            ClearFlag(AgentFlag.IsFall);

            if (Agent.DontGoThroughThings)
                Agent.DontGoThroughThings.enabled = false;

        }

        public override void OnAgentDied()
        {
            base.OnAgentDied();

            if (_stunnedSoundInstance.isValid())
            {
                _stunnedSoundInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
                // The stunned loop is released only here, so a living agent reuses the one
                // instance across falls.
                _stunnedSoundInstance.release();
            }
        }
    }
}
