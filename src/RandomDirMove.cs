/*
 * Makes the agent wander toward random points, choosing a new one each time a timer of
 * minDirMoveTime runs out. Each update moves the agent toward the current point at MovingSpeed
 * times speedMp. When the timer finishes, it plays a sound, sets IsDirReached and either picks a
 * new point or switches to NextState. The agent can optionally stop while the player dashes and
 * keep facing its target.
 */
using AI;
using AI.Agents;
using AI.Behaviours;
using AI.States;
using DG.Tweening;
using UnityEngine;
using UnityEngine.AI;
using Assets.Scripts.Utils;
using Extensions;
using UnityEngine.Serialization;

public class RandomDirMove : AIState
{
    public float speedMp = 1f;
    public float minDirMoveTime = 2.2f;
    public float maxDistanceFromTarget = 50;
    

    public bool StopWhenPlayerDashing = true;
    public bool AlwaysLookAtTarget;

    public bool IsDirReached { get; private set; }
    public string dirChangeSound;
    private ManualTimer _moveDirTimer;
    protected Transform TargetTransform => Agent.TargetTransform;

    private Vector3 _movingPosition;
    public bool SwitchStateOnDirectionChange;
    public PPRHD_AI_State NextState;

    private AggroEnemy Agent => base.Agent as AggroEnemy;
    public override PPRHD_AI_State Type => PPRHD_AI_State.RandomDirMove;

    public override void Construct(AIAgent agent)
    {
        base.Construct(agent);
        // The timer is created once here; ChangeMovingPosition restarts it for each new point.
        _moveDirTimer = new ManualTimer(minDirMoveTime, false);
    }

    public override void OnEnter(params object[] args)
    {
        ChangeMovingPosition();
    }

    public override void OnUpdate(float deltaTime)
    {
        if (StopWhenPlayerDashing && Agent.Player.IsDashing)
            Agent.Stop();

        // IsDirReached is true only for the update in which the timer finishes, since the new
        // point restarts the timer and the next update clears it.
        if (!_moveDirTimer.IsFinished.Value)
        {
            IsDirReached = false;
            _moveDirTimer.Update();
            Agent.GoToPosition(_movingPosition, Agent.MovingSpeed * speedMp, false);
        }
        else
        {
            GameSounds.Instance.PlayOneShot(dirChangeSound, Agent.transform.position);

            IsDirReached = true;

            if (!SwitchStateOnDirectionChange)
            {
                ChangeMovingPosition();
            }
            else
            {
                RunState(NextState);
            }
        }

        if (AlwaysLookAtTarget && Agent.TargetTransform)
        {
            Agent.RotateAgentInstant(Agent.TargetTransform);
        }
    }

    public override void OnExit()
    {
        IsDirReached = false;
        base.OnExit();
    }

    private void ChangeMovingPosition()
    {
        // Past maxDistanceFromTarget the new point is 10 units from the target in a random flat
        // direction, pulling the agent back; otherwise it is 50 units from the agent itself.
        if (Agent.TargetTransform != null &&
            Vector3.Distance(Agent.transform.position, Agent.TargetTransform.position) > maxDistanceFromTarget)
        {
            _movingPosition = Agent.TargetTransform.position + RandomUtil.NextDirectionV3().WithY(0).normalized * 10;
        }
        else
        {
            _movingPosition = Agent.transform.position + RandomUtil.NextDirectionV3().WithY(0).normalized * 50;
        }

        // The point is snapped through the path controller before the agent turns to face it and
        // the timer restarts.
        PathController.TrySamplePosition(_movingPosition, out _movingPosition);
        Agent.RotateAgentInstant(_movingPosition);
        _moveDirTimer.Restart();
    }
}
