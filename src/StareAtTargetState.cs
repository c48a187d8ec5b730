/*
 * The agent holds a stare for a random time between timeToStareMinMax.x and .y, then runs
 * nextState. With stareForever, it uses a 100000000-second timer instead. By default, it turns
 * toward the target every frame. With RandomStareDirection, it acts on entry and then every 0.5
 * seconds, with a chanceToChangeDirection percent chance each time. When it acts, it either faces
 * the target or turns by a random yaw step, each with an even chance.
 */
using System;
using AI;
using AI.Agents;
using Assets.Scripts.Utils;
using JetBrains.Annotations;
using UnityEngine;
using Random = UnityEngine.Random;

public class StareAtTargetState : AIState
{
    public int chanceToChangeDirection = 25;
    public bool RandomStareDirection;
    public bool stareForever;
    public bool targetIsPlayer;
    public Vector2 timeToStareMinMax = Vector2.one;
    public PPRHD_AI_State nextState;
    public bool fullRotation;

    /// <summary>
    /// Set from the player in Construct when targetIsPlayer is on. Otherwise it is set through
    /// CustomTarget. If it is null, no target facing happens.
    /// </summary>
    private Transform _target;
    private ManualTimer _stareAtManualTimer;
    private ManualTimer _changeDirectionTimer;
    
    [CanBeNull]
    public Transform CustomTarget
    {
        get => _target;
        set => _target = value;
    }

    private AIAgent Agent => base.Agent;
    
    public override void Construct(AIAgent agent)
    {
        base.Construct(agent);

        if (targetIsPlayer)
        {
            _target = Agent.Player.transform;
        }
    }

    public override void OnEnter(params object[] args)
    {
        base.OnEnter(args);
        
        // A new timer is made on each entry, so the stare length is rolled again every time.
        _stareAtManualTimer = new ManualTimer(Random.Range(timeToStareMinMax.x, timeToStareMinMax.y));

        if (stareForever)
        {
            _stareAtManualTimer = new ManualTimer(100000000f);
        }

        _stareAtManualTimer.Restart();

        // This timer exists only when the chance is above zero, and OnUpdate checks the same
        // condition before using it.
        if (chanceToChangeDirection > 0)
        {
            _changeDirectionTimer = new ManualTimer(0.5f);
            _changeDirectionTimer.Restart();
        }

        if (RandomStareDirection)
        {
            RandomStare();
        }
    }

    private void RandomStare()
    {
        // On the other half of the rolls, the turn is relative to the current heading, so turns
        // add up. For example, two -45 steps give -90. With no target, the facing half does
        // nothing.
        if (RandomUtil.GetChance(50))
        {
            if (_target)
            {
                if (fullRotation)
                {
                    // Full rotation builds the rotation from the whole direction, so a target
                    // above or below the agent tilts it.
                    Agent.LookDirection = Position.GetDirectionAtoB(_target.position);
                    var lookRotation = Quaternion.LookRotation(Agent.LookDirection, Vector3.up);
                    Rotation = lookRotation;
                }
                else
                {
                    Agent.RotateAgentInstant(_target);
                }
            }
        }
        else
        {
            Agent.transform.Rotate(0, RandomUtil.NextItem(-90, -45, -15, 15, 45, 90), 0);
        }
    }

    public override void OnUpdate(float deltaTime)
    {
        base.OnUpdate(deltaTime);

        if (RandomStareDirection)
        {
            if (chanceToChangeDirection > 0)
            {
                _changeDirectionTimer.Update();

                if (_changeDirectionTimer.IsFinished.Value)
                {
                    if (RandomUtil.GetChance(chanceToChangeDirection))
                    {
                        RandomStare();
                    }

                    // A new half-second timer starts after every check, whatever the roll. With a
                    // chance of 25, a change happens on average once every 2 seconds.
                    _changeDirectionTimer = new ManualTimer(0.5f);
                    _changeDirectionTimer.Restart();
                }
            }
        }
        else
        {
            if (_target)
            {
                if (fullRotation)
                {
                    Agent.LookDirection = Position.GetDirectionAtoB(_target.position);
                    var lookRotation = Quaternion.LookRotation(Agent.LookDirection, Vector3.up);
                    Rotation = lookRotation;
                }
                else
                {
                    Agent.RotateAgentInstant(_target);
                }
            }
        }

        _stareAtManualTimer.Update();
        
        // The stare timer is checked after facing is updated for this frame, so the last facing
        // step still runs before nextState.
        if (_stareAtManualTimer.IsFinished.Value)
        {
            RunState(nextState);
        }
    }

    public override PPRHD_AI_State Type => PPRHD_AI_State.StareAt;
}
