/*
 * The agent jumps to a random grounded navmesh point around the player, then runs nextState. Sound
 * and long spawn particles play at both ends of the jump. The point must be at least half of
 * maxRadius from the player, measured as a projection, and at least 10 units from where the agent
 * stands. The state triggers automatically when the player comes within triggerTpRadius. If
 * teleportAwayOnDamage is set, it also triggers on non-lethal damage. Both routes are blocked
 * while the agent is falling or jumping.
 */
using AI.Agents;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.AI;

namespace AI
{
    [UsedImplicitly]
    public class TeleportRandomlyState : TriggerableAIState
    {
        public PPRHD_AI_State nextState;
        public string teleportSound;
        public float triggerTpRadius = 10f;
        public float maxRadius = 50f;
        public bool teleportAwayOnDamage = true;
        public bool CanBeTriggeredOnAuto = true;
        
        public override PPRHD_AI_State Type => PPRHD_AI_State.TeleportAround;

        public override void OnAgentStart()
        {
            base.OnAgentStart();

            if (teleportAwayOnDamage)
            {
                // Registered once per agent start. The damage checks run before the health change
                // is applied, which is why the remaining health is computed here.
                Agent.Health.OnDamaged.AddListener(damage =>
                {
                    if (Agent.CurrentStateType == PPRHD_AI_State.Fall)
                    {
                        return;
                    }
                    // Lethal hits never teleport. For example, with 30 health, a hit of 30 leaves
                    // 0, so the handler returns.
                    if (Agent.Health.HealthAmount - damage.DamageAmount <= 0)
                    {
                        return;
                    }
                    // Damage of the Eraser type never causes a teleport, and neither does any
                    // damage taken during the cooldown state.
                    if (!IsInCooldownState && 
                        !HasFlag(AgentFlag.IsFall) && 
                        !HasFlag(AgentFlag.Jumping) && 
                        damage.DamageType != PPRHD_damage_type.Eraser)
                    {
                        RunState(PPRHD_AI_State.TeleportAround);
                    }
                });
            }
        }

        public override void OnEnter(params object[] args)
        {
            base.OnEnter(args);

            bool found = false;
            var validPos = Vector3.zero;

            // Each attempt is independent. After 20 misses, the agent gives up for this entry.
            const int maxAttempts = 20;
            var playerPos = Player.transform.position;

            for (int i = 0; i < maxAttempts; i++)
            {
                // The sample is taken from a sphere, so it can lie above or below the player.
                // Navmesh sampling within 3 units decides whether the height is usable.
                var sampledPos = Random.insideUnitSphere * maxRadius;
                sampledPos += playerPos;

                // Samples too close to the player are pushed out along the same direction onto the
                // half-radius sphere. With maxRadius 50, a sample 10 units away is moved to 25
                // units away.
                if (Vector3.Distance(playerPos, sampledPos) < maxRadius / 2f)
                {
                    sampledPos = (sampledPos - playerPos).normalized * (maxRadius / 2f) + playerPos;
                }

                if (Agent.TrySampleNavMeshPointAlsoGrounded(3f, sampledPos, out validPos))
                {
                    // This rejects spots that would barely move the agent, even when they are
                    // valid navmesh points.
                    if (Vector3.Distance(Agent.Transform.position, validPos) >= 10f)
                    {
                        found = true;
                        GameSounds.Instance.PlayOneShot(teleportSound, Agent.Transform.position);

                        PPRHD_VFX_tools.SpawnParticles(
                            PPRHD_VFX_tools.Data.SpawnLong,
                            Agent.Transform.position, Vector3.up,
                            2f);

                        PPRHD_VFX_tools.SpawnParticles(
                            PPRHD_VFX_tools.Data.SpawnLong,
                            validPos, Vector3.up,
                            2f);
                        break;
                    }
                }
            }

            // Warp goes through the path controller, so navigation continues from the new spot. If
            // no attempt succeeded, the agent keeps its position.
            if (found)
            {
                PathController.Warp(validPos);
            }

            // Uses the agent's position after any warp, so the short spawn effect marks where the
            // agent now is.
            PPRHD_VFX_tools.SpawnParticles(
                PPRHD_VFX_tools.Data.Spawn,
                Agent.Transform.position, Vector3.up,
                2f);

            RunState(nextState);
        }

        public override bool IsTriggered()
        {
            if (!CanBeTriggeredOnAuto)
            {
                return false;
            }
            
            if (HasFlag(AgentFlag.IsFall) ||
                HasFlag(AgentFlag.Jumping) ||
                Agent.CurrentStateType == PPRHD_AI_State.JumpAttack)
            {
                return false;
            }

            // Notifying the sensor is a side effect of a successful check, done just before the
            // state reports itself as triggered.
            if (Vector3.Distance(Transform.position, Player.transform.position) < triggerTpRadius)
            {
                Agent.Sensor.NotifyMe();
                return true;
            }
            
            return false;
        }
    }
}
