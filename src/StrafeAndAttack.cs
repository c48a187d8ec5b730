/*
 * Each frame, an AggroEnemy moves relative to its target, turns to face it, and runs Attack1 every
 * timeBetweenAttacks seconds. If the target faces the agent, the agent sidesteps out of its line
 * of sight. Otherwise it weaves side to side at strafeDistance behind the target. For a player
 * target, facing comes from the player's orientation transform instead of the root transform.
 */
using AI;
using AI.Behaviours;
using DALDELOR.Scripts.ToolsEngine;
using UnityEngine;

public class StrafeAndAttack : AIState
{
    public float timeBetweenAttacks = 0.5f;
    public float strafeSpeed = 1f;
    public float strafeAmplitude = 3f;
    public float strafeDistance = 5f;
    public float dodgeDecisionInterval = 1f;
    
    public override PPRHD_AI_State Type => PPRHD_AI_State.StrafeAndAttack;

    private float strafeAngle;
    private bool isStopped;
    private ManualTimer _shootTimer;
    private float dodgeDecisionTimer;
    private float dodgeDirection;

    /// <summary>
    /// The agent is cast to AggroEnemy, which gives access to the target, movement speed and
    /// GoToPosition.
    /// </summary>
    protected AggroEnemy Agent => base.Agent as AggroEnemy;

    public override void Construct(AI.Agents.AIAgent agent)
    {
        base.Construct(agent);
        // The interval is read only here, so changing timeBetweenAttacks after Construct has no
        // effect on this timer.
        _shootTimer = new ManualTimer(timeBetweenAttacks);
    }

    public override void OnUpdate(float deltaTime)
    {
        // With no target, nothing moves and the attack timer does not advance.
        if (Agent.TargetTransform == null)
        {
            return; 
        }
        
        var player = PPRHD_player_locomotion_rb.Instance.gameObject;
        var targetIsPlayer = Agent.TargetTransform == player.transform;
        // This phase keeps growing while a target exists. With strafeSpeed 1, one full
        // side-to-side cycle takes about 6.28 seconds.
        strafeAngle += strafeSpeed * deltaTime;

        var directionToAgent = (Agent.transform.position - Agent.TargetTransform.position).normalized;
        var dotProduct = Vector3.Dot(targetIsPlayer ? 
            PPRHD_player_locomotion_rb.Instance.Orientation.forward : 
            Agent.TargetTransform.forward, directionToAgent);

        Vector3 targetPosition;
    
        // A dot product above 0.5 means the agent lies within 60 degrees of the target's facing.
        if (dotProduct > 0.5f)
        {
            dodgeDecisionTimer += deltaTime;
            
            // The side is chosen on the first frame inside the cone and then again every
            // dodgeDecisionInterval seconds. The sign of the cross product's y shows which side of
            // the facing the agent is on. An agent on the right gets +1 and moves further right.
            if (Mathf.Abs(dodgeDirection) < 0.01f || dodgeDecisionTimer >= dodgeDecisionInterval)
            {
                var newDodgeDirection = Mathf.Sign(Vector3.Cross(targetIsPlayer ?
                    PPRHD_player_locomotion_rb.Instance.Orientation.forward : 
                    Agent.TargetTransform.forward, directionToAgent).y);
            
                if (Mathf.Abs(newDodgeDirection) < 0.01f)
                {
                    newDodgeDirection = 1f;
                }
                
                dodgeDirection = newDodgeDirection;
                dodgeDecisionTimer = 0f;
            }
            
            // The goal is strafeAmplitude units sideways from the agent's own position, along the
            // target's right axis.
            targetPosition = Agent.transform.position + (targetIsPlayer ? 
                PPRHD_player_locomotion_rb.Instance.Orientation.right : 
                Agent.TargetTransform.right) * dodgeDirection * strafeAmplitude;
        }
        else
        {
            // Resetting here means the next time the agent is inside the cone, a side is chosen at
            // once.
            dodgeDirection = 0f;
            dodgeDecisionTimer = 0f;
            // Subtracting the forward vector puts the base point behind the target, and the sine
            // offset sways around it.
            var basePosition = Agent.TargetTransform.position - (targetIsPlayer ? 
                PPRHD_player_locomotion_rb.Instance.Orientation.forward : 
                Agent.TargetTransform.forward) * strafeDistance;
            
            var strafeOffset = Mathf.Sin(strafeAngle) * strafeAmplitude;
            var strafeVector = (targetIsPlayer ? 
                PPRHD_player_locomotion_rb.Instance.Orientation.right : 
                Agent.TargetTransform.right) * strafeOffset;
            targetPosition = basePosition + strafeVector;
        }

        Agent.GoToPosition(targetPosition, Agent.MovingSpeed);

        var lookDirection = Agent.TargetTransform.position - Agent.transform.position;
        lookDirection.y = 0;
        if (lookDirection != Vector3.zero)
        {
            var targetRotation = Quaternion.LookRotation(lookDirection);
            // The Lerp factor is 360 times deltaTime and clamps at 1. At 60 fps it is about 6, so
            // the rotation snaps straight to the target direction.
            Agent.transform.rotation = Quaternion.Lerp(Agent.transform.rotation, targetRotation, 360 * deltaTime);
        }
        
        _shootTimer.Update();

        if (_shootTimer.IsFinished.Value)
        {
            // The attack state is run through the agent, and the timer restarts so the next attack
            // waits a full interval.
            Agent.RunState(PPRHD_AI_State.Attack1);
            Debug.Log("test");
            _shootTimer.Restart();
        }
        
        Debug.Log("TEST");
    }
}
