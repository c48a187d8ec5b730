/*
 * Moves the agent away from a remembered threat position. IsTriggered records the player's
 * position as the threat when the player is within safeDistance, and SetFleeFromPosition lets
 * other code set a threat and repath at once. While fleeing, a new destination is chosen every
 * timeToRecalculatePath seconds or on arrival, until minDuration has passed and the agent is at
 * least safeDistance from the threat; then it stops and runs nextState. The threat position is
 * kept after exit; only the destination is cleared.
 */
using System;
using AI;
using AI.Agents;
using UnityEngine;
using FMODUnity;

public class FleeState : TriggerableAIState
{
    public bool fleeFromPlayer = true;
    public bool fleeFromShot;
    public bool fleeOnDamage;
    public bool onlyWhenPlayerDetected;
    public float safeDistance = 10;
    public float fleeDistance = 10;
    public float timeToRecalculatePath = 0.5f;
    public PPRHD_AI_State nextState;
    public float minDuration = 1f;
    [EventRef] public string OnFleeSound;

    private Vector3 _fleeFromPosition;
    private Vector3 _fleeToPosition;
    private ManualTimer _fleeRecalculatePathTimer;

    protected override bool IsCooldownScaledByTempo => false;
    public override PPRHD_AI_State Type => PPRHD_AI_State.Flee;

    public override void Construct(AI.Agents.AIAgent agent)
    {
        base.Construct(agent);
        // Built from the inspector value at construction.
        _fleeRecalculatePathTimer = new ManualTimer(timeToRecalculatePath);
    }

    public void SetFleeFromPosition(Vector3 target)
    {
        _fleeFromPosition = target;
        FindFleeDestinationAndGo();
    }

    public override void OnEnter(params object[] args)
    {
        base.OnEnter(args);
        FindFleeDestinationAndGo();
        _fleeRecalculatePathTimer.Restart();
        if (OnFleeSound != "")
        {
            GameSounds.Instance.PlayOneShot(OnFleeSound, Agent.transform.position);
        }
    }

    public override void OnUpdate(float deltaTime)
    {
        base.OnUpdate(deltaTime);
        _fleeRecalculatePathTimer.Update();
        bool isDistanceSafe = Vector3.Distance(Agent.transform.position, _fleeFromPosition) >= safeDistance;
        // Example: minDuration 1 and safeDistance 10; at 0.5 s the agent keeps fleeing even if
        // already safe, and at 1.2 s and 12 units away it stops.
        if ((minDuration > 0f && StateTime < minDuration) || !isDistanceSafe)
        {
            if (_fleeRecalculatePathTimer.IsFinished.Value || Agent.IsAtDestinationPosition())
            {
                FindFleeDestinationAndGo();
                _fleeRecalculatePathTimer.Restart();
            }
        }
        else
        {
            Agent.Stop();
            RunState(nextState);
        }
    }

    public override void OnExit()
    {
        _fleeToPosition = default;
        base.OnExit();
    }

    private void FindFleeDestinationAndGo()
    {
        Agent.Stop();
        // If the agent stands on the threat position this vector is zero, normalizes to zero, and
        // the search centres on the agent itself.
        Vector3 fleeDir = Agent.transform.position - _fleeFromPosition;

        // Searches within fleeDistance around a point fleeDistance away along the flee direction,
        // e.g. agent at origin, threat at (-5,0,0), fleeDistance 10, centre (10,0,0).
        var randDestination = Agent.FindRandomPositionInRadius(Agent.transform.position + fleeDir.normalized * fleeDistance,
            0f, fleeDistance);
        // The candidate is snapped to the navmesh within fleeDistance; if that fails, a point is
        // picked around the current position with minimum and maximum radius both fleeDistance.
        _fleeToPosition = PathController.TrySamplePosition(randDestination, out var sampledPosition, fleeDistance)
            ? sampledPosition
            : Agent.FindRandomPositionInRadius(Position, fleeDistance, fleeDistance);

        Agent.GoToPosition(_fleeToPosition, speed: Agent.MovingSpeed);
        Agent.RotateAgentInstant(_fleeToPosition);
    }

    public override bool IsTriggered()
    {
        if (onlyWhenPlayerDetected)
        {
            if (!Sensor.IsPlayerDetected || Sensor.IgnoreEverything)
            {
                return false;
            }
        }
        // This records the threat even when the method later returns false.
        if (fleeFromPlayer && Vector3.Distance(Agent.transform.position, Player.transform.position) <= safeDistance)
            _fleeFromPosition = Player.transform.position;

        if (Agent.CurrentStateType == PPRHD_AI_State.Flee) return false;
        // A zero vector is read as no threat, so a threat exactly at the world origin never
        // triggers.
        if (_fleeFromPosition == default) return false;
        
        if (Agent.Flags.Has(AgentFlag.IsFall)) return false;
        if (Agent.Flags.Has(AgentFlag.InPain)) return false;
        if (Agent.Flags.Has(AgentFlag.IsAttacking)) return false;
        if (Agent.Flags.Has(AgentFlag.Jumping)) return false;
        if (Vector3.Distance(Agent.transform.position, _fleeFromPosition) <= safeDistance) 
            return true;

        return false;
    }
}
