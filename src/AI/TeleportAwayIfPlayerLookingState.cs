/*
 * When entered, the agent picks a random point in an arc behind the player, moves there, and then
 * hands control to nextState. It retries the point until the player is judged not to be looking at
 * it, up to 100 tries. The point is then snapped to a grounded navmesh position, and spawn
 * particles play at the old and new spots. IsTriggered never fires, so this state runs only when
 * another state calls RunState with its type. OnAgentStart caches the look-at trigger component
 * from the agent.
 */
using System;
using Options;
using UnityEngine;
using Zenject;
using Random = UnityEngine.Random;

namespace AI
{
    public class TeleportAwayIfPlayerLookingState : TriggerableAIState
    {
        [Inject] private IGameOptions _gameOptions;
        
        public PPRHD_AI_State nextState;
        public float tpAfterBeingLookedAtTime = 2.2f;
        public float maxRadius = 25f;
        public float arcWidth = 90f;

        private PPRHD_LookAtTrigger _lookAtTrigger;
        public override PPRHD_AI_State Type => PPRHD_AI_State.TpAfterBeingLookedAt;

        public override void OnAgentStart()
        {
            base.OnAgentStart();
            _lookAtTrigger = Agent.GetComponent<PPRHD_LookAtTrigger>();
        }

        public override void OnEnter(params object[] args)
        {
            base.OnEnter(args);
            
            Vector3 teleportPosition = Vector3.zero;

            PPRHD_VFX_tools.SpawnParticles(
                PPRHD_VFX_tools.Data.Spawn,
                Agent.Transform.position, Vector3.up,
                2f);

            // The loop is capped so it always ends. After 100 failed tries, the last sampled point
            // is used even if the player can see it.
            const int maxAttempts = 100;
            int attempts = 0;
            do
            {
                teleportPosition = GetRandomPointBehindPlayer();
                attempts++;
                if (attempts >= maxAttempts)
                {
                    Debug.LogWarning("Max attempts reached. Exiting loop.");
                    break;
                }
            } while (IsPlayerLookingAtPoint(teleportPosition));
            
            // The point is searched within 5 units for a grounded navmesh spot. If none is found,
            // the agent stays where it is and still moves on to nextState.
            if (Agent.TrySampleNavMeshPointAlsoGrounded(
                    5f, 
                    teleportPosition,
                    out teleportPosition
                ))
            {
                Agent.Position = teleportPosition;
                PPRHD_VFX_tools.SpawnParticles(
                    PPRHD_VFX_tools.Data.Spawn, 
                    Agent.Transform.position, Vector3.up, 
                    2f);
            }
            
            RunState(nextState);
        }
        
        /// <summary>
        /// Always false, so the agent's automatic trigger checks never select this state.
        /// </summary>
        public override bool IsTriggered()
        {
            return false;
        }
        
        /// <summary>
        /// Measures the angle between the player's facing and the direction from the player to the
        /// point. It compares that angle with the configured Fov value. For example, with Fov 60, a
        /// point 70 degrees off the facing counts as not looked at.
        /// </summary>
        private bool IsPlayerLookingAtPoint(Vector3 point)
        {
            var direction = point - Agent.Player.transform.position;
            var directionNormalized = direction.normalized;

            bool isLookingTowardsPoint = 
                Vector3.Angle(Agent.Player.Orientation.forward, 
                    directionNormalized) < _gameOptions.Fov.Value;

            if (isLookingTowardsPoint)
            {
                if (Physics.Linecast(
                        Player.transform.position + Vector3.up, 
                        point + Vector3.up, 
                        out var hit,
                        LayerMask.GetMask("Default")))
                {
                    Debug.Log("View to the point is blocked by: " + hit.collider.name);
                    return true;
                }
            }
           
            return isLookingTowardsPoint;
        }

        /// <summary>
        /// The arc is centred on the player's backward direction and rotated only around the
        /// vertical axis. With the defaults, the angle falls in -45..45 degrees and the distance in
        /// 12.5..25 units.
        /// </summary>
        private Vector3 GetRandomPointBehindPlayer()
        {
            float randomAngle = Random.Range(-arcWidth / 2, arcWidth / 2);
            Vector3 backwardDirection = Quaternion.Euler(0, randomAngle, 0) * -Player.Orientation.forward;
            float randomDistance = Random.Range(maxRadius / 2, maxRadius);
            
            return Player.transform.position + backwardDirection * randomDistance;
        }
    }
}
